/*
 * Exercises the outbound store bill logic of OparateOutStore against the database that the Db
 * fixture supplies through DbTest. Most tests build a bill with AddRow, add detail lines and
 * persist them through the SavedBill helper, then check the result through RetrieveRow or a raw
 * query via Value. Static session settings such as BaseOp.Datarang, BaseOp.Username,
 * GetBaseData.UserCs and PubVar.VarStoreBillno are changed inside tests and alter what later calls
 * return, so their order within a test matters. Other tests seed tables with SQL first and then
 * check lookups, lists, prints, exports, split worksheets and daily storage fees.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using BaseClient;
using StoreLogic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own OparateOutStore while
    /// the database comes from the shared fixture.
    /// </summary>
    public class OutStoreTests : DbTest
    {
        private readonly OparateOutStore store = new OparateOutStore();

        public OutStoreTests(Db db) : base(db)
        {
        }

        /// <summary>A new bill with one line, saved as a screen saves it.</summary>
        private DataSet SavedBill(string billno)
        {
            // AddRow returns a dataset whose first table already holds one head row with a
            // generated STORE_ID; the detail line copies that id so it belongs to this head.
            DataSet bill = store.AddRow("I");
            DataRow head = bill.Tables[0].Rows[0];
            head["BILLNO"] = billno;
            DataRow line = bill.Tables[1].NewRow();
            // The detail key comes from the id generator for T_Om_StoreDetail, so repeated calls
            // never collide.
            line["STOREDET_ID"] = BaseOp.GetTableId("T_Om_StoreDetail");
            line["STORE_ID"] = head["STORE_ID"];
            // The item number is derived from the head id so every saved bill gets its own item,
            // e.g. STORE_ID 5 gives ITEMNO 105; the print test recomputes 100 + id to match this
            // line.
            line["ITEMNO"] = 100 + Convert.ToInt64(head["STORE_ID"]);
            // Six boards is the quantity the save test later expects to find rebuilt in
            // t_se_storedetail.
            line["BOARDQTY"] = 6;
            line["CS_ID"] = 1;
            bill.Tables[1].Rows.Add(line);
            // The save must report at least one written row, otherwise the helper fails the
            // calling test at once.
            Assert.True(store.SaveData(bill) > 0);
            return bill;
        }

        private static long Id(DataSet bill)
        {
            return Convert.ToInt64(bill.Tables[0].Rows[0]["STORE_ID"]);
        }

        [Fact]
        public void AddRowAndAddHeadStartANewBillOfTheSignedInUser()
        {
            // AddRow reads this static bill number for the new head, so it has to be set before
            // the call.
            PubVar.VarStoreBillno = "OUT-NEW";
            DataSet bill = store.AddRow("I");
            // AddHead appends a second head row to the same table, with its own STORE_ID, INTYPE
            // "Q" instead of the "I" passed to AddRow, and the session user as MAKER.
            DataRow head = store.AddHead(bill.Tables[0]);

            // The tests use the first table as the head, the second as detail lines and the third
            // as fee lines.
            Assert.Equal(4, bill.Tables.Count);
            Assert.Equal("OUT-NEW", bill.Tables[0].Rows[0]["BILLNO"]);
            Assert.Equal("I", bill.Tables[0].Rows[0]["INTYPE"]);
            Assert.Equal("Q", head["INTYPE"]);
            Assert.Equal("alice", head["MAKER"]);
            Assert.NotEqual(bill.Tables[0].Rows[0]["STORE_ID"], head["STORE_ID"]);
        }

        [Fact]
        public void ChecksReadTheBillAndItsLines()
        {
            // Bill 801 carries one value per existence check below, plus APPROVE 'N' and STATU 'Y'
            // for the status reads.
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, BILLNO, SEALNO, ORDERNO, CARRYNO, SWITCHID, STATU, APPROVE) VALUES (801, 1, 'K-1', 'S-1', 'O-1', 'C-1', '1', 'Y', 'N')");
            Exec("INSERT INTO T_Om_StoreDetail (STOREDET_ID, STORE_ID, CS_ID) VALUES (802, 801, 4)");
            Exec("INSERT INTO t_se_storedetail (STOREID, BANQTY) VALUES (801, 2)");

            Assert.Equal(1, store.IsExistbillno("K-1"));
            Assert.Equal(1, store.IsExistsealno("S-1"));
            // The checks match columns unlike their names suggest: IsExistCarriageno finds the
            // ORDERNO value and IsExistinstoreno the CARRYNO value.
            Assert.Equal(1, store.IsExistCarriageno("O-1"));
            Assert.Equal(1, store.IsExistinstoreno("C-1"));
            Assert.Equal(0, store.IsExistinstoreno("C-2"));
            Assert.Equal(1, store.IsExistStoredetail(801));
            Assert.Equal(1, store.IsBH("801"));
            Assert.Equal("N", store.isApprove(801));
            Assert.Equal(1, store.isAffirm(801));
            Assert.Equal("Y", store.isOffStatu(801));
            Assert.Equal("Y", store.GetInstatus(801));
        }

        [Fact]
        public void ApproveSetsTheApproverAndTheDateAndNClearsTheApprover()
        {
            long id = Id(SavedBill("OUT-APP"));
            // A name with an apostrophe checks that Approve stores the user name intact.
            BaseOp.Username = "O'Neil";

            Assert.Equal(1, store.Approve(id, "Y"));
            DataRow row = store.RetrieveRow(id).Tables[0].Rows[0];
            Assert.Equal("O'Neil", row["APPROVER"]);
            // Only the date part is compared, so any time of day stored in APPROVED is ignored.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(row["APPROVED"]).Date);
            store.Approve(id, "N");
            // After approval is withdrawn with "N", the approver column reads back empty.
            Assert.Equal("", Value("SELECT APPROVER FROM T_OM_STORE WHERE STORE_ID=" + id));
        }

        [Fact]
        public void SaveDataWritesTheBillAndRebuildsItsStock()
        {
            DataSet bill = SavedBill("OUT-SAVE");
            long id = Id(bill);
            // Only the new fee row is pending on this already saved dataset, so the second save is
            // expected to report exactly one row.
            bill.Tables[2].Rows.Add()["INSID"] = id;
            Assert.Equal(1, store.SaveData(bill));

            DataSet back = store.RetrieveRow(id);
            Assert.Equal(4, back.Tables.Count);
            Assert.Equal("OUT-SAVE", back.Tables[0].Rows[0]["BILLNO"]);
            Assert.Single(back.Tables[1].Rows);
            // Editing the fee amount on a read-back dataset and saving it updates the existing fee
            // row to 7.
            back.Tables[2].Rows[0]["AMOUNT"] = 7;
            Assert.Equal(1, store.SaveData(back));
            Assert.Equal("7", Value("SELECT CAST(AMOUNT AS int) FROM T_OM_STOREFEEDETAIL WHERE INSID=" + id));
            // Saving also rebuilt stock: the helper's line of six boards is now in
            // t_se_storedetail.
            Assert.Equal("6", Value("SELECT CAST(BOARDQTY AS int) FROM t_se_storedetail WHERE STOREID=" + id));

            bill.Tables[1].Rows[0]["BOARDQTY"] = 9;
            // SaveSendData on the original dataset rebuilds the stock row from the changed line,
            // so 6 becomes 9.
            Assert.Equal(1, store.SaveSendData(bill));
            Assert.Equal("9", Value("SELECT CAST(BOARDQTY AS int) FROM t_se_storedetail WHERE STOREID=" + id));
        }

        [Fact]
        public void DelBillIsRefusedForABillOfAPickingBillAndOtherwiseRemovesItsStock()
        {
            long id = Id(SavedBill("OUT-DEL"));
            // A picking-bill line with MBQTY 0 does not block deletion, so IsCanDele returns an
            // empty string.
            Exec("INSERT INTO T_OM_OUTSTOREDETAIL (STORET_ID, STORE_ID, MBQTY) VALUES (811, " + id + ", 0)");
            Assert.Equal("", store.IsCanDele(id));
            Exec("UPDATE T_OM_OUTSTOREDETAIL SET MBQTY=1 WHERE STORET_ID=811");
            // Once the picking line has a quantity, IsCanDele returns its refusal message.
            Assert.Equal("该单已被拣货单使用，不能删除", store.IsCanDele(id));

            // IsCanDele only reports; DelBill still runs here, returns 2 and removes the bill and
            // its stock.
            Assert.Equal(2, store.DelBill(id));

            Assert.Equal("0", Value("SELECT COUNT(*) FROM t_se_storedetail WHERE STOREID=" + id));
            Assert.Equal(0, store.IsExistbillno("OUT-DEL"));
        }

        [Fact]
        public void ListsShowTheBillsWithinTheUsersDataRange()
        {
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, CS_ID, ATTACH, STATU, APPROVE, ESCAPEMARK, REMARK1, REMARK2, WEIGHT, STORETYPE, SWITCHID, MAKER) VALUES (821, 1, 5, 'Y', 'Y', 'Y', '2', 'Y', 'Y', 1, 'O', '0', 'alice')");
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, CS_ID, ATTACH, STATU, APPROVE, ESCAPEMARK, REMARK1, REMARK2, WEIGHT, STORETYPE, SWITCHID, MAKER) VALUES (822, 2, 6, 'Y', 'Y', 'Y', '2', 'Y', 'Y', 1, 'O', '0', 'bob')");
            Exec("INSERT INTO T_OM_STOREFEEDETAIL (FEEDETAIL_ID, INSID, ORGID, CS_ID) VALUES (823, 821, 1, 5)");
            // The fragment is appended to each list query, refers to the head through alias a and
            // must start with " and ".
            const string where = " and a.STORE_ID in (821, 822)";

            // With the default data range both bills, from two organisations, are listed.
            Assert.Equal(2, store.InformList(where).Rows.Count);
            BaseOp.Datarang = "1";
            // With Datarang "1" bill 821 comes first, and the affirm, return and fee lists each
            // return a single row.
            Assert.Equal(821L, Convert.ToInt64(store.InformList(where).Rows[0]["STORE_ID"]));
            Assert.Single(store.AffirmList(where).Rows);
            Assert.Single(store.ReturnList(where).Rows);
            // An empty filter still returns only the one seeded fee line.
            Assert.Single(store.StoreFeeList("").Rows);
            Assert.Single(store.StorageFeeList(" and a.CS_ID=5").Rows);
            BaseOp.Datarang = "0";
            // Datarang "0" narrows InformList to one bill.
            Assert.Single(store.InformList(where).Rows);
            Assert.Single(store.StorageFeeList(" and a.CS_ID=5").Rows);
            // Once UserCs is set, the list depends on t_bi_currentsituation: it is empty until
            // user 7 is linked to customer 5, the CS_ID of bill 821.
            GetBaseData.UserCs = OneRow();
            Assert.Empty(store.InformList(where).Rows);
            Exec("INSERT INTO t_bi_currentsituation (USERID, CS_ID) VALUES (7, 5)");
            Assert.Single(store.InformList(where).Rows);
        }

        [Fact]
        public void SelectPdListReadsEachOfItsSources()
        {
            long id = Id(SavedBill("OUT-SRC"));
            Exec("INSERT INTO V_AssetsListSub (STORE_ID, ORGID, CSNO, F_NO) VALUES (" + id + ", 1, 'ABCDEF', 'ABC.D.EF')");
            // Two asset rows exist for the bill, yet only one of them is expected back from the
            // V_AssetsListSub source.
            Exec("INSERT INTO V_AssetsListSub (STORE_ID, ORGID, CSNO, F_NO) VALUES (" + id + ", 1, 'ABCDEF', 'X')");
            Exec("INSERT INTO T_OM_SPLITWORKSHEET (SPLITSHEET_ID, STORE_ID, ORGID) VALUES (832, " + id + ", 1)");

            // Each source name makes SelectPdList read a different table or view, and every one
            // must yield exactly the one bill.
            foreach (string source in new[] { "T_OM_STORE", "V_AssetsList", "V_AssetsListSub", "T_OM_SPLITWORKSHEET", "V_SUBSTORAGE" })
                Assert.Single(store.SelectPdList(" and a.STORE_ID=" + id, source).Rows);
        }

        [Fact]
        public void HistoricalDailyCountsReadTheCustomersDays()
        {
            DataSet bill = SavedBill("OUT-HIS");
            DataRow first = bill.Tables[1].Rows[0];
            // The first line now belongs to customer 41, holds 2 units and leaves the day after it
            // arrives.
            first["CS_ID"] = 41;
            first["QTY"] = 2;
            first["INDATE"] = new DateTime(2026, 2, 1);
            first["OUTDATE"] = new DateTime(2026, 2, 2);
            // The second line arrives on the same day with 3 units and has no out date, so it
            // stays in stock.
            DataRow second = bill.Tables[1].Rows.Add();
            second["STOREDET_ID"] = BaseOp.GetTableId("T_Om_StoreDetail");
            second["STORE_ID"] = Id(bill);
            second["CS_ID"] = 41;
            second["QTY"] = 3;
            second["INDATE"] = new DateTime(2026, 2, 1);
            Assert.True(store.SaveData(bill) > 0);

            Assert.Equal(2, store.HisStorageFeeList(41, "2026-02-01", "2").Rows.Count);
            // One row per day is expected: on the start day both lines count, 2 + 3 = 5; on the
            // next day the first line has left, leaving 3.
            DataTable days = store.HisStorageFeeShowList(41, "2026-02-01", "3");
            Assert.Equal(3, days.Rows.Count);
            Assert.Equal(5m, Convert.ToDecimal(days.Rows[0]["QTY"]));
            Assert.Equal(3m, Convert.ToDecimal(days.Rows[1]["QTY"]));
            // The filter overload is expected to return three rows for customer 41.
            Assert.Equal(3, store.HisStorageFeeList(" and a.CS_ID=41").Rows.Count);
        }

        [Fact]
        public void SelectPdAndAddOutPdCopyLinesFromEarlierBills()
        {
            // A system parameter set to 'Y' lets SelectPd match customer 8; after it is switched
            // to 'N', a customer argument of 0 still finds the bill.
            Exec("INSERT INTO Syspara (ParaCode, ParaValue) VALUES ('487E99CAEE0F49E39C1E1B45A86C424F', 'Y')");
            // SelectPd receives the warehouse by name, so the name must map to the bill's WHS_ID
            // through t_bi_whs.
            Exec("INSERT INTO t_bi_whs (WHS_ID, WHSNAME) VALUES ('W1', 'North')");
            DataSet earlier = SavedBill("SP-1");
            long id = Id(earlier);
            DataRow head = earlier.Tables[0].Rows[0];
            head["WHS_ID"] = "W1";
            head["CARRIER"] = "Truck";
            head["BGDATE"] = new DateTime(2026, 1, 5);
            earlier.Tables[1].Rows[0]["BOARDQTY"] = 2.5m;
            earlier.Tables[1].Rows[0]["REMARK"] = "fragile";
            DataRow second = earlier.Tables[1].Rows.Add();
            second["STOREDET_ID"] = BaseOp.GetTableId("T_Om_StoreDetail");
            second["STORE_ID"] = id;
            second["ITEMNO"] = 843;
            Assert.True(store.SaveData(earlier) > 0);
            // The customer is set by SQL after the save, so the saved dataset itself still holds
            // the old CS_ID.
            Exec("UPDATE T_OM_STORE SET CS_ID=8 WHERE STORE_ID=" + id);

            // Searching the bill number column for "SP" finds the bill numbered SP-1, with an
            // empty CHOOSE column.
            DataTable found = store.SelectPd("North", "billno", "SP", 8);
            Assert.Single(found.Rows);
            Assert.Equal(DBNull.Value, found.Rows[0]["CHOOSE"]);
            Exec("UPDATE Syspara SET ParaValue='N'");
            Assert.Single(store.SelectPd("North", "billno", "SP", 0).Rows);

            DataSet bill = store.AddRow("I");
            DataRow current = bill.Tables[1].NewRow();
            current["STORE_ID"] = bill.Tables[0].Rows[0]["STORE_ID"];
            bill.Tables[1].Rows.Add(current);
            DataRow[] lines = store.SelectPdList(" and a.STORE_ID=" + id, "V_AssetsList").Select();
            // Given a current row, AddOutPd fills it from the first earlier line, head carrier and
            // head BGDATE as INDATE, and adds the second line as a new row, hence 2.
            Assert.Equal(2, store.AddOutPd(bill.Tables[1], current, 0, lines));
            Assert.Equal(2.5m, current["BOARDQTY"]);
            Assert.Equal("Truck", current["CARRIERNAME"]);
            Assert.Equal("fragile", current["REMARK"]);
            Assert.Equal(new DateTime(2026, 1, 5), current["INDATE"]);
            // Repeating the same call adds nothing and returns 0.
            Assert.Equal(0, store.AddOutPd(bill.Tables[1], current, 0, lines));
            // The overload taking the bill id adds both lines again, so the table ends with 1 + 1
            // + 2 = 4 rows.
            Assert.Equal(2, store.AddOutPd(bill.Tables[1], (int)id, lines));
            Assert.Equal(4, bill.Tables[1].Rows.Count);
        }

        [Fact]
        public void StorageQtyFillsALineFromTheStock()
        {
            Exec("INSERT INTO t_se_storedetail (STOREID, ITEMNO, CS_ID, BOARDQTY, TRAYQTY) VALUES (851, 852, 3, 1.5, 4)");
            var table = new DataTable();
            // IniStoredetail gives the empty table the detail columns that StorageQty fills.
            store.IniStoredetail(table);
            DataRow line = table.Rows.Add();
            line["ITEMNO"] = 852;

            // StorageQty copies customer, board and tray quantities of the matching stock row into
            // the line as decimals.
            store.StorageQty(line);

            Assert.Equal(3m, line["CS_ID"]);
            Assert.Equal(1.5m, line["BOARDQTY"]);
            Assert.Equal(4m, line["TRAYQTY"]);
            line["ITEMNO"] = 853;
            store.StorageQty(line);
            // For an item without stock the board quantity becomes 0 instead of keeping the
            // previous 1.5.
            Assert.Equal(0m, line["BOARDQTY"]);
        }

        [Fact]
        public void PrintsReadTheBillForTheReports()
        {
            long id = Id(SavedBill("OUT-PRT"));
            // Report 7 holds a query whose {0} takes the bill id, and BillPrint with that report
            // number runs it.
            Exec("INSERT INTO BillReport (T_BI_BILLREPORT_ID, T_BI_SONBILLREPORT_ID, STAT, FORMULA) VALUES (7, 1, 'Y', 'select BILLNO from T_OM_STORE where STORE_ID={0}')");
            // The worksheet line uses 100 + id, the item number the SavedBill helper gave the
            // bill's line.
            Exec("INSERT INTO T_OM_SPLITWORKSHEET (SPLITSHEET_ID, STORE_ID, PICK_ID, ITEMNO) VALUES (861, " + id + ", 862, " + (100 + id) + ")");
            Exec("INSERT INTO t_se_storedetail (STOREID, pick_num, undertype) VALUES (0, 862, 'I')");

            Assert.Equal("OUT-PRT", store.BillPrint(id.ToString()).Tables[0].Rows[0]["BILLNO"]);
            // The overload taking a name writes the print data as that name plus ".xml" in the
            // default directory.
            store.BillPrint(id.ToString(), "outstore");
            Assert.Contains("OUT-PRT", File.ReadAllText(Path.Combine(PublicClass.GetDefaultDir(), "outstore.xml")));
            store.SplitPrint(id.ToString(), "split");
            Assert.Contains("<STOREDET_ID>", File.ReadAllText(Path.Combine(PublicClass.GetDefaultDir(), "split.xml")));
            Assert.Equal("OUT-PRT", store.BillPrint(id.ToString(), 7).Tables[0].Rows[0][0]);
            Assert.Single(store.WorksheetPrint(id).Tables[0].Rows);
            Assert.Equal("手工部", store.WhsWorkPrint(id).Tables[0].Rows[0]["wtype"]);
            Assert.Single(store.SendReport(id).Tables[0].Rows);
        }

        [Fact]
        public void StatFeeFiltersTheFeesByEachGivenArgument()
        {
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, ORDERNO, STYPE) VALUES (871, 1, 'SF-1', 'A')");
            Exec("INSERT INTO T_OM_STOREFEEDETAIL (FEEDETAIL_ID, INSID, FEETYPE, AMOUNT) VALUES (872, 871, 'F1', 5)");
            Exec("INSERT INTO T_OM_STOREFEEDETAIL (FEEDETAIL_ID, INSID, FEETYPE, AMOUNT) VALUES (873, 871, 'F2', 6)");

            // The third argument matches ORDERNO, the seventh STYPE and the eighth FEETYPE, and
            // empty arguments do not filter: STYPE A gives both fees, F2 one and STYPE B none.
            Assert.Equal(2, store.StatFee("", "", "SF-1", "", "", "", "A", "", "").Tables[0].Rows.Count);
            Assert.Single(store.StatFee("", "", "SF-1", "", "", "", "", "F2", "").Tables[0].Rows);
            Assert.Empty(store.StatFee("", "", "SF-1", "", "", "", "B", "", "").Tables[0].Rows);
        }

        [Fact]
        public void SmallJobsReadAndMarkTheBills()
        {
            // Two bills of one customer name and PRE_ID 9, differing in date and REMARK1.
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, CSNAME, STATU, BGDATE, PRE_ID, REMARK1) VALUES (881, 1, 'Acme', 'Y', '2026-04-01', 9, 'Y')");
            Exec("INSERT INTO T_OM_STORE (STORE_ID, ORGID, CSNAME, STATU, BGDATE, PRE_ID, REMARK1) VALUES (882, 1, 'Acme', 'Y', '2026-05-01', 9, 'N')");
            Exec("INSERT INTO T_Om_StoreDetail (STOREDET_ID, STORE_ID, TRACKID) VALUES (883, 881, 884)");
            Exec("INSERT INTO T_BAS_UNUSUALTIPS (ARRIVEID, INDATE, OUTDATE, REMARK) VALUES ('5', '2000-01-01', '2999-01-01', 'late')");
            var lines = new DataTable();
            store.IniStoredetail(lines);
            lines.Rows.Add()["USERDEFINED1"] = "late";

            Assert.Equal(1, store.Refered(881, "Y"));
            Assert.Equal("Y", Value("SELECT REFERED FROM T_OM_STORE WHERE STORE_ID=881"));
            // The stock count is found through the detail line's TRACKID 884.
            Assert.Equal(1, store.StorageQty(884));
            Assert.Equal(1, store.AffirmQty("9"));
            // The earlier of the two bill dates of the customer name is returned.
            Assert.Equal(new DateTime(2026, 4, 1), store.GetMinIndate("Acme"));
            // A tip is returned only for arrive id 5 while the line's USERDEFINED1 matches the tip
            // remark and today falls within its date window.
            Assert.Single(store.OutTips("5", lines).Rows);
            Assert.Empty(store.OutTips("6", lines).Rows);
            store.UpateChangeQty("884;x");
        }

        [Fact]
        public void ExportWritesTheBillIntoTheTemplateAndAsksToOpenIt()
        {
            long id = Id(SavedBill("OUT-XLS"));
            // Export raises a prompt; the timer answers it with No so the test does not block, and
            // a nonzero Tag is checked afterwards.
            Timer answer = AnswerDialogs(DialogResult.No);

            // The table list names the head table and then the detail table, separated by a
            // semicolon, and the last argument names the template.
            store.Export(id, 1, "T_OM_STORE;T_OM_STOREDETAIL", "outbill");
            answer.Stop();

            Assert.NotEqual(0, answer.Tag);

            using (var book = new NPOI.HSSF.UserModel.HSSFWorkbook(File.OpenRead(Path.Combine(PublicClass.GetDefaultDir(), "outbill.xls"))))
                Assert.Equal(1, book.GetSheet("Detail").LastRowNum);
            Exec("INSERT INTO T_OM_OUTSTORE (OUTSTORE_ID, BILLNO) VALUES (891, 'OS-1')");
            Exec("INSERT INTO T_OM_OUTSTOREDETAIL (STORET_ID, OUTSTORE_ID, STOREDET_ID) VALUES (892, 891, 1)");
            // ReturnDataSet reads any head table and its detail table for one id.
            DataSet other = store.ReturnDataSet(891, "T_OM_OUTSTORE", "T_OM_OUTSTOREDETAIL");
            Assert.Equal("OS-1", other.Tables[0].Rows[0]["BILLNO"]);
            Assert.Single(other.Tables[1].Rows);
        }

        [Fact]
        public void SplitWorksheetIsAddedSavedAndReadBack()
        {
            PubVar.VarStoreBillno = "SPLIT-1";
            // AddSplitRow returns five tables, the fifth holding worksheet rows.
            DataSet bill = store.AddSplitRow("S");
            long id = Id(bill);
            DataRow sheet = bill.Tables[4].NewRow();
            sheet["SPLITSHEET_ID"] = BaseOp.GetTableId("T_OM_SPLITWORKSHEET");
            sheet["STORE_ID"] = id;
            bill.Tables[4].Rows.Add(sheet);

            // The head and the one worksheet row make two written rows.
            Assert.Equal(2, store.SaveSplitData(bill));

            DataSet back = store.RetrieveSplitRow(id);
            Assert.Equal(5, back.Tables.Count);
            Assert.Equal("SPLIT-1", back.Tables[0].Rows[0]["BILLNO"]);
            // The saved head reads back with INSTYPE "B", not the "S" passed to AddSplitRow.
            Assert.Equal("B", back.Tables[0].Rows[0]["INSTYPE"]);
            Assert.Single(back.Tables[4].Rows);
        }

        [Fact]
        public void StorageDayFeeIsAddedSavedAndReadBack()
        {
            // AddWhsDayhFee returns three empty tables: head, fee lines and daily amounts.
            DataSet fee = store.AddWhsDayhFee();
            DataRow head = fee.Tables[0].Rows.Add();
            head["STORE_ID"] = 895;
            head["CS_ID"] = 0;
            head["BILLNO"] = "DAY-1";
            DataRow line = fee.Tables[1].Rows.Add();
            line["FEEDETAIL_ID"] = 896;
            line["BILLNO"] = "DAY-1";
            DataRow day = fee.Tables[2].Rows.Add();
            day["STORE_ID"] = 895;
            day["AMOUNT"] = 12;

            // One row in each of the three tables gives 3.
            Assert.Equal(3, store.SaveWhsDayhFee(fee));

            DataSet back = store.RetrieveWhsDayhFee(" and BILLNO='DAY-1'");
            Assert.Single(back.Tables[0].Rows);
            Assert.Single(back.Tables[1].Rows);
            back.Tables[2].Rows[0]["AMOUNT"] = 15;
            // Only the changed daily amount is pending, so saving the read-back dataset writes one
            // row.
            Assert.Equal(1, store.SaveWhsDayhFee(back));
            Assert.Equal("15", Value("SELECT CAST(AMOUNT AS int) FROM T_OM_HISWHSDAYHFEE WHERE STORE_ID=895"));
        }
    }
}
