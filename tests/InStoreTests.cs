/*
 * Tests the in-store bill operator against the class's database. The tests cover draft bills,
 * saving with lines and stock, approval, lookups by bill numbers, copying picked bills into lines,
 * lists under each data range, stock quantities, printing and export. Many tests first save a bill
 * through SavedBill, which fills a head from AddRow with one 12-unit line, and then check the
 * result by SQL through Value. All tests share one database, so rows seeded by hand use a separate
 * id range in each test. The export test answers its prompt with a timer from AnswerDialogs.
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
    public class InStoreTests : DbTest
    {
        private readonly OparateInStore store = new OparateInStore();

        public InStoreTests(Db db) : base(db)
        {
        }

        /// <summary>A new bill with one line of 12 units, saved as a screen saves it.</summary>
        private DataSet SavedBill(string billno)
        {
            // AddRow's argument becomes the head's SAccount, and the head comes with a positive
            // storeid that the line then refers to.
            DataSet bill = store.AddRow("9670");
            DataRow head = bill.Tables[0].Rows[0];
            head["billno"] = billno;
            head["WhsID"] = "2";
            DataRow line = bill.Tables[1].NewRow();
            // The line's key is drawn from the id counter of StoreProgram_ChangeLog, the table
            // that saved lines are counted in.
            line["StoreProgram_ChangeLogid"] = BaseOp.GetTableId("StoreProgram_ChangeLog");
            line["StoreID"] = head["storeid"];
            line["PdTypeID"] = 5;
            line["Totalqty"] = "12";
            line["Lineno"] = "1";
            bill.Tables[1].Rows.Add(line);
            Assert.True(store.SaveData(bill) > 0);
            return bill;
        }

        [Fact]
        public void AddRowStartsADraftBillOfTheSignedInUser()
        {
            DataSet bill = store.AddRow("9670");

            // AddRow returns four tables: the head, its lines and the two fee tables that
            // RetrieveRow also reads. The head starts with status "D", approve "X" and the
            // signed-in user's name in generateby.
            Assert.Equal(4, bill.Tables.Count);
            DataRow head = bill.Tables[0].Rows[0];
            Assert.Equal("D", head["status"]);
            Assert.Equal("X", head["approve"]);
            Assert.Equal("alice", head["generateby"]);
            Assert.Equal("9670", head["SAccount"]);
            Assert.True(Convert.ToInt64(head["storeid"]) > 0);
        }

        [Fact]
        public void SaveDataWritesTheBillAndRebuildsItsStock()
        {
            // One save writes the StoreIn head, one change-log line and a Storage row, and
            // StorageQty on that row equals the line's Totalqty of 12.
            long id = Convert.ToInt64(SavedBill("IN-SAVE").Tables[0].Rows[0]["storeid"]);

            Assert.Equal("IN-SAVE", Value("SELECT billno FROM StoreIn WHERE storeid=" + id));
            Assert.Equal("1", Value("SELECT COUNT(*) FROM StoreProgram_ChangeLog WHERE StoreID=" + id));
            Assert.Equal(12, store.StorageQty(Convert.ToInt64(Value("SELECT TrackID FROM Storage WHERE StoreID=" + id))));
        }

        [Fact]
        public void IsExistbillnoFindsADuplicateBillNumber()
        {
            Assert.Equal(0, store.IsExistbillno("IN-DUP"));
            SavedBill("IN-DUP");
            Assert.Equal(1, store.IsExistbillno("IN-DUP"));
        }

        [Fact]
        public void ApproveSetsTheApproverAndWithdrawClearsIt()
        {
            long id = Convert.ToInt64(SavedBill("IN-APP").Tables[0].Rows[0]["storeid"]);

            // Approving with "Y" records the signed-in user as Approveby; approving with "X"
            // clears it, which reads back as an empty string.
            Assert.Equal(1, store.Approve(id, "Y"));
            Assert.Equal("Y", store.isApprove(id));
            Assert.Equal("alice", Value("SELECT Approveby FROM StoreIn WHERE storeid=" + id));
            store.Approve(id, "X");
            Assert.Equal("", Value("SELECT Approveby FROM StoreIn WHERE storeid=" + id));
        }

        [Fact]
        public void RetrieveRowReadsTheBillItsLinesAndBothFeeTables()
        {
            long id = Convert.ToInt64(SavedBill("IN-GET").Tables[0].Rows[0]["storeid"]);
            // The Fee_D row gives RetrieveRow's third table a row; after that row is changed,
            // saving writes only that change, so SaveData returns 1.
            Exec("INSERT INTO Fee_D (StoreID, OSType, OSFeeLineNO) VALUES (" + id + ", '9584', '1')");

            DataSet data = store.RetrieveRow(id);
            data.Tables[2].Rows[0]["status"] = "E";
            Assert.Equal(1, store.SaveData(data));
            Assert.Equal("E", Value("SELECT status FROM Fee_D WHERE StoreID=" + id));

            Assert.Equal(4, data.Tables.Count);
            Assert.Equal("IN-GET", data.Tables[0].Rows[0]["billno"]);
            Assert.Single(data.Tables[1].Rows);
            Assert.Single(data.Tables[2].Rows);
            Assert.Empty(data.Tables[3].Rows);
        }

        [Fact]
        public void DelBillRemovesTheLinesAndTheStockOnlyWhenNoStockIsLeft()
        {
            long id = Convert.ToInt64(SavedBill("IN-DEL").Tables[0].Rows[0]["storeid"]);
            // A freshly saved bill reports "U" from IsCanDele; after DelBill returns 1, its lines
            // are gone and IsCanDele returns an empty string.
            Assert.Equal("U", store.IsCanDele(id));

            Assert.Equal(1, store.DelBill(id));

            Assert.Equal("0", Value("SELECT COUNT(*) FROM StoreProgram_ChangeLog WHERE StoreID=" + id));
            Assert.Equal("", store.IsCanDele(id));
        }
        [Fact]
        public void ChecksReadTheBillItsStockAndItsLookups()
        {
            // Bill 901 carries every value the checks look up, surrounded by a detail, a bin, a
            // product, a stock row and a StoreOut row.
            Exec("INSERT INTO StoreIn (storeid, orgid, billno, SealNO, Orderno, BarCode4, Approve, SAccount, affirm, status) VALUES (901, 1, 'C-1', 'SEAL', 'ORD', 'BAR', 'Y', '9670', '9678', 'D')");
            Exec("INSERT INTO Storedetail (Storedetailid, Storeid) VALUES (31, 901)");
            Exec("INSERT INTO BinSetUp (Binid, WhsID, BinNo) VALUES (41, 2, 'A-01')");
            Exec("INSERT INTO PDType (PDTypeID, PDNo, Allotpercent, ORGID, VIEWID) VALUES (51, 'P-1', 1, 1, 232)");
            Exec("INSERT INTO Storage (ID, StoreID, TrackID, Qty) VALUES (61, 901, 61, 3)");
            Exec("INSERT INTO StoreOut (StoreID) VALUES (901)");

            // Each lookup returns the key of the matching row, such as bin 41 for warehouse 2 and
            // A-01, or 0 when nothing matches.
            Assert.Equal(901, store.IsExistsealno("SEAL"));
            Assert.Equal(901, store.IsExistCarriageno("ORD"));
            Assert.Equal(901, store.IsExistinstoreno("BAR"));
            Assert.Equal(0, store.IsExistinstoreno("NONE"));
            Assert.Equal(41, store.IsExistsBinno(2, "A-01"));
            Assert.Equal(31, store.IsExistStoredetail(901));
            Assert.Equal(51, store.IsExistPdno("P-1"));
            Assert.Equal("Y", store.isApprove(901));
            Assert.Equal("9670", store.isSaccount(901));
            Assert.Equal(9678, store.isAffirm(901));
            // IsOutWhs is given stock row 61 and IsBillOutWhs bill 901; both return 1 while the
            // StoreOut row is present.
            Assert.Equal(1, store.IsOutWhs("61"));
            Assert.Equal(1, store.IsBillOutWhs("901"));
            Assert.Equal("D", store.GetInstatus(901));
        }

        [Fact]
        public void AddHeadAddsADraftHeadToTheTable()
        {
            // AddHead takes its warehouse from BaseOp.whs, whose one row here holds 8; IniStore
            // shapes the table's columns before AddHead runs.
            BaseOp.whs = new DataTable();
            BaseOp.whs.Columns.Add("whsid");
            BaseOp.whs.Rows.Add("8");
            var table = new DataTable();
            store.IniStore(table);

            DataRow head = store.AddHead(table);

            Assert.Same(head, table.Rows[0]);
            Assert.Equal("8", head["whsid"]);
            Assert.Equal("9670", head["SAccount"]);
        }

        [Fact]
        public void AddInPdCopiesTheSelectedBillsIntoLines()
        {
            Exec("INSERT INTO StoreIn (storeid, orgid, PdTypeID, p1, BarCode4, Orderno, Totalqty) VALUES (911, 1, 5, '4', 'B-1', 'O-1', 6)");
            Exec("INSERT INTO StoreIn (storeid, orgid, PdTypeID, p1, BarCode4, Orderno, Totalqty) VALUES (912, 1, 6, '4', 'B-2', 'O-2', 7)");
            DataSet bill = store.AddRow("9670");
            DataRow current = bill.Tables[1].NewRow();
            current["Storeid"] = bill.Tables[0].Rows[0]["storeid"];
            bill.Tables[1].Rows.Add(current);

            // AddInPd fills the current line from the first pick, putting its BarCode4 into p2,
            // then appends a line for the second pick and returns 2. The appended line's
            // Storedetailid equals its own change-log id.
            int added = store.AddInPd(bill.Tables[1], current, 0, BaseOp.ReturnDataTable("SELECT * FROM StoreIn WHERE storeid IN (911, 912) ORDER BY storeid").Select());

            Assert.Equal(2, added);
            Assert.Equal(2, bill.Tables[1].Rows.Count);
            Assert.Equal("B-1", current["p2"]);
            Assert.Equal("O-2", bill.Tables[1].Rows[1]["Orderno"]);
            Assert.Equal(bill.Tables[1].Rows[1]["StoreProgram_ChangeLogid"], bill.Tables[1].Rows[1]["Storedetailid"]);
        }

        [Fact]
        public void UpdateStoreToPdWritesOneBillForEachWarehouseAndBin()
        {
            DataRow row = store.AddRow("9670").Tables[0].Rows[0];
            row["p1"] = "77";
            row["p2"] = "41";
            row["Orderno"] = "MOVE-1";

            // A second call with the same p1 and p2 updates the existing StoreIn row instead of
            // adding one, so Orderno reads MOVE-2 and p2 is found in BarCode4.
            Assert.Equal(1, store.UpdateStoreToPd("1", row));
            row["Orderno"] = "MOVE-2";
            Assert.Equal(1, store.UpdateStoreToPd("1", row));

            Assert.Equal("1", Value("SELECT COUNT(*) FROM StoreIn WHERE p1='77'"));
            Assert.Equal("MOVE-2", Value("SELECT Orderno FROM StoreIn WHERE BarCode4='41'"));
        }

        [Fact]
        public void SaveSendDataAndSaveImportDataWriteTheBillButOnlySendRebuildsStock()
        {
            DataSet send = store.AddRow("9670");
            DataSet import = store.AddRow("9670");
            foreach (DataSet bill in new[] { send, import })
            {
                DataRow line = bill.Tables[1].NewRow();
                line["StoreProgram_ChangeLogid"] = BaseOp.GetTableId("StoreProgram_ChangeLog");
                line["StoreID"] = bill.Tables[0].Rows[0]["storeid"];
                line["Totalqty"] = "4";
                bill.Tables[1].Rows.Add(line);
            }

            // Both saves return 2 for head and line, but only SaveSendData creates a Storage row.
            // SaveImportData leaves the saved line Unchanged, so a further save finds no change in
            // it.
            Assert.Equal(2, store.SaveSendData(send));
            Assert.Equal(2, store.SaveImportData(import));

            Assert.Equal("1", Value("SELECT COUNT(*) FROM Storage WHERE StoreID=" + send.Tables[0].Rows[0]["storeid"]));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM Storage WHERE StoreID=" + import.Tables[0].Rows[0]["storeid"]));
            Assert.Equal(DataRowState.Unchanged, import.Tables[1].Rows[0].RowState);
        }

        [Fact]
        public void ListsShowTheBillsWithinTheUsersDataRange()
        {
            // Both bills belong to customer 13 with in-type 9253. L-1 is in org 1 and generated by
            // the signed-in user, while L-2 is in org 2.
            Exec("INSERT INTO CS (CsID, CsNo, CsName) VALUES (13, 'C13', 'Customer 13')");
            Exec("INSERT INTO StoreIn (storeid, orgid, CsID, billno, InType, Indate) VALUES (921, 1, 13, 'L-1', '9253', '2026-01-02')");
            Exec("UPDATE StoreIn SET Generateby='alice' WHERE storeid=921");
            Exec("INSERT INTO StoreIn (storeid, orgid, CsID, billno, InType, Indate) VALUES (922, 2, 13, 'L-2', '9253', '2026-01-03')");
            Exec("INSERT INTO CsClassCode (CsClassCodeID, ClName) VALUES ('9253', 'Purchase')");
            Exec("INSERT INTO StoreProgram_ChangeLog (StoreProgram_ChangeLogID, StoreID, Quantity) VALUES (923, 921, 5)");
            const string where = " WHERE StoreIn.billno LIKE 'L-%'";

            // With Datarang empty both bills list. "9864" keeps L-1, with its in-type name from
            // CsClassCode and totalqty 5 from its change-log line, and "9866" also keeps only L-1.
            Assert.Equal(2, store.InformList(where).Rows.Count);
            BaseOp.Datarang = "9864";
            DataTable inform = store.InformList(where);
            Assert.Equal("L-1", inform.Rows[0]["BillNo"]);
            Assert.Equal("Purchase", inform.Rows[0]["Intypename"]);
            Assert.Equal(5m, Convert.ToDecimal(inform.Rows[0]["totalqty"]));
            Assert.Single(store.AffirmList(where).Rows);
            BaseOp.Datarang = "9866";
            Assert.Equal("L-1", ((DataRow)Assert.Single(store.InformList(where).Rows))["BillNo"]);
            // Once the user's customer permission table has a row, ReturnList needs a
            // t_cs_Cspermissions grant for user 7; with Datarang still "9866", L-1 appears only
            // after the grant.
            GetBaseData.UserCs = OneRow();
            Assert.Empty(store.ReturnList(where).Rows);
            Exec("INSERT INTO t_cs_Cspermissions (userid, csid) VALUES (7, 13)");
            Assert.Single(store.ReturnList(where).Rows);
        }

        [Fact]
        public void ProductListsAndLookupsReadTheirTables()
        {
            // Product PL-1 has Qty 10 and [Percent] 2; SelectCsPdList's Qty of 20 matches 10 × 2,
            // and its CSID is the product's customer 4.
            Exec("INSERT INTO PDType (PDTypeID, PDNo, PDName, CsID, ORGID, VIEWID, Allotpercent, [Percent], Qty) VALUES (931, 'PL-1', 'Bolt', 4, 1, 232, 1, 2, 10)");
            Exec("INSERT INTO CS (CsID, CsNo, CsName) VALUES (4, 'C4', 'Customer 4')");
            Exec("INSERT INTO StoreIn (storeid, orgid, PdTypeID, PdNo, PdName) VALUES (932, 1, 931, 'PL-1', 'Bolt')");

            Assert.Equal("PL-1", store.SelectPdList(" AND PDNO='PL-1'").Rows[0]["PDNO"]);
            DataTable cs = store.SelectCsPdList(" AND PDNO='PL-1'");
            Assert.Equal(4L, Convert.ToInt64(cs.Rows[0]["CSID"]));
            Assert.Equal(20m, Convert.ToDecimal(cs.Rows[0]["Qty"]));
            Assert.Equal("Bolt", store.SelectPd("PL-1").Rows[0]["PDName"]);
            Assert.Equal("Customer 4", store.CsChanged("C4").Rows[0]["Descripton"]);
            BaseOp.Datarang = "9864";
            Assert.Equal("PL-1", store.IniWhsList(" WHERE storeid=932").Rows[0]["PdNo"]);
        }

        [Fact]
        public void RetrieveStillqtyReadsTheBillAndItsFirstLine()
        {
            long id = Convert.ToInt64(SavedBill("IN-STILL").Tables[0].Rows[0]["storeid"]);

            DataSet data = store.RetrieveStillqty(id, "9254");

            Assert.Equal("IN-STILL", data.Tables[0].Rows[0]["billno"]);
            Assert.Single(data.Tables[1].Rows);
        }

        [Fact]
        public void StockJobsReadAndUpdateTheStock()
        {
            // Customer 9 holds one stock row of 30 units and one in-bill with status F. Trackid
            // T-1 has picking lines of 2 and 3 and an allocation whose outqty is 0.
            Exec("INSERT INTO Storage (ID, StoreID, TrackID, Csid, Orgid, Qty) VALUES (941, 940, 941, 9, 1, 30)");
            Exec("INSERT INTO StoreIn (storeid, orgid, CsID, status, Indate) VALUES (940, 1, 9, 'F', '2026-03-04')");
            Exec("INSERT INTO AllocateOut (PickingOutVendor, outqty) VALUES ('T-1', 0)");
            Exec("INSERT INTO PickingOut (Trackid, Totalqty) VALUES ('T-1', 2)");
            Exec("INSERT INTO PickingOut (Trackid, Totalqty) VALUES ('T-1', 3)");

            // GetCsStorage subtracts the requested 4 from the customer's stock: 30 − 4 = 26 for
            // customer 9, and 0 − 4 = −4 for customer 99, who has none. StorageQty is 0 for an
            // unknown track id.
            Assert.Equal(30, store.StorageQty(941));
            Assert.Equal(26, store.GetCsStorage("9", 4));
            Assert.Equal(0, store.StorageQty(942));
            Assert.Equal(-4, store.GetCsStorage("99", 4));
            // GetLastCcountday returns the customer's in-bill date, or a fixed default date for a
            // customer without bills.
            Assert.Equal(new DateTime(2026, 3, 4), store.GetLastCcountday("9"));
            Assert.Equal(new DateTime(2000, 1, 1), store.GetLastCcountday("99"));
            // UpdateAlOutPd writes the picked total 2 + 3 = 5 into the allocation's outqty; the
            // cast makes it read back as a plain 5.
            store.UpdateAlOutPd("T-1");
            Assert.Equal("5", Value("SELECT CAST(outqty AS int) FROM AllocateOut"));
            store.UpdateIndate("940", "2026-05-06");
            Assert.Equal(new DateTime(2026, 5, 6), store.GetLastCcountday("9"));
        }

        [Fact]
        public void PrintsReadTheBillForTheReportAndTheSheets()
        {
            Exec("INSERT INTO StoreIn (storeid, orgid, billno, VendorID, CsID, batchno) VALUES (951, 1, 'PR-1', 2, 3, 'B1')");
            Exec("INSERT INTO StoreProgram_ChangeLog (StoreProgram_ChangeLogID, StoreID, PdTypeID, Instatus, TotalQty) VALUES (952, 951, 953, 'OK', 25)");
            Exec("INSERT INTO Vendor (VendorID, Orgid, VendorNO) VALUES (2, 1, 'V2')");
            Exec("INSERT INTO PDType (PDTypeID, PDNo, Qty) VALUES (953, 'PR', 10)");
            Exec("INSERT INTO CS (CsID, CsNo) VALUES (3, 'C3')");
            Exec("INSERT INTO Storeprogram (StorePLogID, StoreID, PdTypeID, Batchno, Instatus, qtys) VALUES (952, 951, 953, 'B1', 'OK', 25)");
            Exec("INSERT INTO BillReport (BillReportID, [Sql]) VALUES (5, 'SELECT billno FROM StoreIn WHERE storeid=31553')");

            // The string overload writes instore.xml to the default directory; 25 units over a
            // product Qty of 10 give 2 in CsCtns and 5 left over in MinUnitqty.
            store.BillPrint("951", "instore");
            var printed = new DataSet();
            printed.ReadXml(Path.Combine(PublicClass.GetDefaultDir(), "instore.xml"));
            Assert.Equal("2", printed.Tables[0].Rows[0]["CsCtns"]);
            Assert.Equal("5", printed.Tables[0].Rows[0]["MinUnitqty"]);
            // The numeric overload runs the SQL of the given BillReport row and returns PR-1 for
            // this bill; report 6 has no row, so it returns null.
            Assert.Equal("PR-1", store.BillPrint(951, 5).Tables[0].Rows[0][0]);
            Assert.Null(store.BillPrint(951, 6));
            Assert.Single(store.WorksheetPrint(951).Tables[1].Rows);
            Assert.Single(store.WhsWorkPrint(951).Tables[1].Rows);
        }

        [Fact]
        public void ExportWritesTheBillIntoTheTemplateAndAsksToOpenIt()
        {
            long id = Convert.ToInt64(SavedBill("IN-XLS").Tables[0].Rows[0]["storeid"]);
            // Export shows a dialog; the timer answers No and counts each answer in its Tag, so a
            // nonzero Tag proves a dialog appeared.
            Timer answer = AnswerDialogs(DialogResult.No);

            store.Export(id, 1, "1;2", "bill");
            answer.Stop();

            Assert.NotEqual(0, answer.Tag);

            string file = Path.Combine(PublicClass.GetDefaultDir(), "Export", "bill.zip");
            // The Head sheet holds column names in row 0 and the bill in row 1, so the cell under
            // billno must hold IN-XLS.
            using (var book = new NPOI.HSSF.UserModel.HSSFWorkbook(File.OpenRead(file)))
                Assert.Equal("IN-XLS", book.GetSheet("Head").GetRow(1).GetCell(book.GetSheet("Head").GetRow(0).Cells.FindIndex(c => c.StringCellValue == "billno")).StringCellValue);
            Exec("INSERT INTO PDType (PDTypeID, PDNo) VALUES (961, 'X1'), (962, 'X2')");
            // ReturnDataSet gives two tables, and the first has one row whose qtys equals the
            // saved 12.
            DataSet data = store.ReturnDataSet(id, "2", "1");
            Assert.Equal(2, data.Tables.Count);
            Assert.Equal(12m, Convert.ToDecimal(((DataRow)Assert.Single(data.Tables[0].Rows))["qtys"]));
        }
    }
}
