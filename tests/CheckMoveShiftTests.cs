/*
 * Runs the stock check, stock move and warehouse shift operators end to end against the class's
 * database. Each lifecycle test creates a bill, adds the same picked products twice, saves,
 * approves, reads back and deletes. Each list test seeds bills by SQL and switches BaseOp.Datarang
 * to see which bills remain. All tests in the class share one database, so each test seeds its own
 * id range and filters lists by its own numbers or codes.
 */
using System;
using System.Data;
using BaseClient;
using StoreLogic;
using Xunit;

namespace Tests
{
    public class CheckMoveShiftTests : DbTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the operators are fresh, while the shared
        /// database keeps rows written by earlier tests.
        /// </summary>
        private readonly OparateStorageCheck check = new OparateStorageCheck();
        private readonly OparateStorageMove move = new OparateStorageMove();
        private readonly OparateStorageShift shift = new OparateStorageShift();

        public CheckMoveShiftTests(Db db) : base(db)
        {
        }

        [Fact]
        public void StockCheckIsCreatedSavedApprovedAndDeleted()
        {
            DataSet bill = check.InsertRow();
            DataRow head = bill.Tables[0].Rows[0];
            long id = Convert.ToInt64(head["WhsCheck_Mid"]);
            head["IfMonth"] = "1";
            head["WhsCheckDate"] = new DateTime(2026, 3, 9);
            // RetrieveRow(0) supplies an empty detail table with the right columns; it is copied
            // because a DataTable already in one DataSet cannot be added to another.
            bill.Tables.Add(check.RetrieveRow(0).Tables[1].Copy());
            Exec("INSERT INTO Bas_Product (PdGid, PdCode) VALUES (11, 'CK-1')");
            Exec("INSERT INTO Sd_Pdstore_D (StoreGid, PdGid) VALUES (12, 11)");
            DataRow[] picked = check.SelectPdList(" where st.StoreGid=12").Select();
            check.AddOutPd(id.ToString(), bill.Tables[1], picked);
            // Adding the same pick again must not add a line, so the detail table keeps one row.
            check.AddOutPd(id.ToString(), bill.Tables[1], picked);
            Assert.Single(bill.Tables[1].Rows);
            DataTable other = bill.Tables[1].Clone();
            // The same pick added to a separate table gets a different WhsCheck_Did, so each added
            // line draws a new id.
            check.AddOutPd("0", other, picked);
            Assert.NotEqual(bill.Tables[1].Rows[0]["WhsCheck_Did"], other.Rows[0]["WhsCheck_Did"]);

            // The 2 matches the head plus its one line; IfExist finds the bill by the year-month
            // of its check date and returns 0 for the following month.
            Assert.Equal(2, check.SaveData(bill));
            Assert.Equal((int)id, check.IfExist("202603"));
            Assert.Equal(0, check.IfExist("202604"));
            Assert.Equal(1, check.Approve(id, "1"));
            Assert.Equal("1", check.isApprove(id));
            // Approval stamps the approver time with today's date, which is read back through
            // BillPrint.
            Assert.Equal(DateTime.Today, Convert.ToDateTime(check.BillPrint(id).Tables[0].Rows[0]["Approvertime"]).Date);
            DataSet back = check.RetrieveRow(id);
            Assert.Equal("CK-1", back.Tables[1].Rows[0]["PdCode"]);
            Assert.Equal(11L, Convert.ToInt64(back.Tables[1].Rows[0]["PdGid"]));
            Assert.Equal(2, check.DelBill(id));
        }

        [Fact]
        public void StockCheckListsAndUpdatesKeepToTheDataRange()
        {
            // Bill 21 is in org 1 and dept 3, like the signed-in user; bill 22 is in org 2 and
            // dept 4.
            Exec("INSERT INTO Sd_WhsCheck_M (WhsCheck_Mid, Orggid, Deptgid, WhsCheckDate, Projgid, Whsid) VALUES (21, 1, 3, '2026-01-01', 5, 6)");
            Exec("INSERT INTO Sd_WhsCheck_M (WhsCheck_Mid, Orggid, Deptgid, WhsCheckDate) VALUES (22, 2, 4, '2026-01-02')");
            Exec("INSERT INTO Sd_WhsCheck_D (WhsCheck_Did, WhsCheck_Mid, PdGid) VALUES (23, 21, 24)");
            Exec("INSERT INTO Bas_Product (PdGid, PdCode, PdName, PdSpace, StoreType, MatType) VALUES (24, 'PC-24', 'Gauze', 'S1', 'Cold', 'M1')");
            Exec("INSERT INTO Sd_Pdstore_D (StoreGid, PdGid, MatType) VALUES (25, 24, 'M1')");

            Assert.Equal(2, check.RetrieveList(" and WhsCheck_Mid in (21, 22)").Rows.Count);
            // Both bills list while Datarang is empty; with "MyOrg" bill 21 comes first, and
            // "MyDept" leaves a single row.
            BaseOp.Datarang = "MyOrg";
            Assert.Equal(21L, Convert.ToInt64(check.RetrieveList(" and WhsCheck_Mid in (21, 22)").Rows[0]["WhsCheck_Mid"]));
            BaseOp.Datarang = "MyDept";
            Assert.Single(check.RetrieveList(" and WhsCheck_Mid in (21, 22)").Rows);
            Assert.Equal(1, check.UpDataWhs(21));
            Assert.Equal("Cold|5|6", Value("SELECT StoreType || '|' || Projgid || '|' || Whsid FROM Sd_WhsCheck_D WHERE WhsCheck_Did=23"));
            DataTable products = check.SelectPdList(" where T.PdCode like 'PC-%'");
            Assert.Equal("Gauze", products.Rows[0]["PdName"]);
        }

        [Fact]
        public void MoveBillIsCreatedSavedApprovedAndDeleted()
        {
            // Row 31 has 5 units on hand and row 33 has none; SelectPdList returns only one row,
            // so the empty row is not offered.
            Exec("INSERT INTO td_warehouse_a (WHA_ID, SKUID, Item_Code, QtyOnhand, Qty, ReceivedQty) VALUES (31, 32, 'SKU-32', 5, 5, 5)");
            Exec("INSERT INTO td_warehouse_a (WHA_ID, SKUID, QtyOnhand) VALUES (33, 34, 0)");
            Exec("INSERT INTO SysTableId (TableName, LastId) VALUES ('TD_WAREHOUSE_A', 100)");
            DataSet bill = move.InsertRow();
            long id = Convert.ToInt64(bill.Tables[0].Rows[0]["WHSMove_Mid"]);
            bill.Tables.Add(move.RetrieveRow(0).Tables[1].Copy());
            DataTable stock = move.SelectPdList(" Flag_delete is null");
            Assert.Single(stock.Rows);
            move.AddOutPd(id.ToString(), bill.Tables[1], stock.Select());
            move.AddOutPd(id.ToString(), bill.Tables[1], stock.Select());
            Assert.Single(bill.Tables[1].Rows);

            Assert.Equal(2, move.SaveData(bill));
            // Nothing in this test gives the new head a number, so one is set by SQL for IfExist
            // to find.
            Exec("UPDATE TD_WAREHOUSE_MOVEM SET Billno='MV-1' WHERE WHSMove_Mid=" + id);
            Assert.Equal(1, move.IfExist("MV-1"));
            Assert.Equal("N", move.isApprove(id));
            Assert.Equal(1, move.Approve(id, "Y"));
            Assert.Equal("Y", move.isApprove(id));
            Assert.Equal("MV-1", move.RetrieveList(" and Billno='MV-1'").Rows[0]["Billno"]);
            DataSet printed = move.BillPrint(id);
            Assert.Equal("SKU-32", printed.Tables[1].Rows[0]["Item_Code"]);
            // UpDataWhs takes the head row and returns 2; afterwards exactly one stock row besides
            // source 31 carries SKU-32 and this move's id.
            Assert.Equal(2, move.UpDataWhs(bill.Tables[0].Rows[0]));
            Assert.Equal("1", Value("SELECT COUNT(*) FROM td_warehouse_a WHERE Item_Code='SKU-32' AND WHA_ID<>31 AND WHSMove_Mid=" + id));
            Assert.Equal(2, move.DelBill(id));
            Assert.Equal(0, move.IfExist("MV-1"));
        }

        [Fact]
        public void MoveListKeepsToTheDataRange()
        {
            Exec("INSERT INTO TD_WAREHOUSE_MOVEM (WHSMove_Mid, Billno, Flag_delete, orgid, warehouse_id) VALUES (41, 'ML-1', 0, 1, 42)");
            Exec("INSERT INTO TD_WAREHOUSE_MOVEM (WHSMove_Mid, Billno, Flag_delete, orgid) VALUES (43, 'ML-2', 0, 2)");
            Exec("INSERT INTO td_warehouse (warehouse_id, Warehouse_code) VALUES (42, 'WH-42')");

            Assert.Equal(2, move.RetrieveList(" and Billno like 'ML-%'").Rows.Count);
            // Datarang "2" keeps only bill 41, whose warehouseid column shows the code WH-42
            // instead of the id.
            BaseOp.Datarang = "2";
            DataTable list = move.RetrieveList(" and Billno like 'ML-%'");
            Assert.Single(list.Rows);
            Assert.Equal("WH-42", list.Rows[0]["warehouseid"]);
        }

        [Fact]
        public void ShiftBillIsCreatedSavedApprovedVoidedAndDeleted()
        {
            // Item 51 of an existing bill 50 is the pick source; its fcargoid 53 names the
            // location Rack A.
            Exec("INSERT INTO whsShift_I (whsShift_Iid, whsShift_Mid, Prodid, qty, fcargoid, partnumber) VALUES (51, 50, 52, 3, 53, 'V-52')");
            Exec("INSERT INTO Location (mid, name) VALUES (53, 'Rack A')");
            DataSet bill = shift.InsertRow();
            long id = Convert.ToInt64(bill.Tables[0].Rows[0]["MID"]);
            bill.Tables[0].Rows[0]["FormId"] = "SH-1";
            bill.Tables.Add(shift.RetrieveRow(0).Tables[1].Copy());
            // Bill 50's items, read through RetrieveRow, are what AddPd copies; adding them twice
            // still leaves one line.
            DataRow[] lines = shift.RetrieveRow(50).Tables[1].Select();
            shift.AddPd(id.ToString(), bill.Tables[1], lines);
            shift.AddPd(id.ToString(), bill.Tables[1], lines);
            Assert.Single(bill.Tables[1].Rows);

            Assert.Equal(2, shift.SaveData(bill));
            DataSet back = shift.RetrieveRow(id);
            Assert.Equal("V-52", back.Tables[1].Rows[0]["partnumber"]);
            Assert.Equal("Rack A", back.Tables[1].Rows[0]["FcargoName"]);
            // The copy keeps the partnumber and location name but gets its own id instead of 51.
            Assert.NotEqual(51L, Convert.ToInt64(back.Tables[1].Rows[0]["whsShift_Iid"]));
            Assert.Single(shift.BillPrint(id).Tables[1].Rows);
            Assert.Equal(1, shift.IfExist("SH-1"));
            Assert.Equal(1, shift.Approve(id, "审核"));
            Assert.Equal("审核", shift.isApprove(id));
            // UpDataWhs voids the bill by writing "作废" into whsShift_State; DelBill still removes
            // both head and line afterwards.
            Assert.Equal(1, shift.UpDataWhs(id));
            Assert.Equal("作废", Value("SELECT whsShift_State FROM whsShift_M WHERE MID=" + id));
            Assert.Equal(2, shift.DelBill(id));
        }

        [Fact]
        public void ShiftListsKeepToTheDataRange()
        {
            // SL-1 is in org 1 with source warehouse 62 and two approvals, SL-2 is in org 2
            // without a source warehouse, and SL-3 is in org 2 and dept 3.
            Exec("INSERT INTO whsShift_M (MID, whsShift_Mid, FormId, Orgid, whsfrom, ApproveNum) VALUES (61, 61, 'SL-1', 1, 62, 2)");
            Exec("INSERT INTO whsShift_M (MID, whsShift_Mid, FormId, Orgid) VALUES (63, 63, 'SL-2', 2)");
            Exec("INSERT INTO whsShift_M (MID, whsShift_Mid, FormId, Orgid, Deptid) VALUES (65, 65, 'SL-3', 2, 3)");
            Exec("INSERT INTO Whs (WhsID, fullname) VALUES (62, 'East')");
            // Template 64 has one product line, and the wqry stock row matches it on product,
            // location, warehouse, lot and unit.
            Exec("INSERT INTO WhsInMdlR (mid, Mdlname, formid) VALUES (64, 'Model', 'F-64')");
            Exec("INSERT INTO whsInMdlRP (mid, prodid, unitid, fcargoid, whsid, lotid) VALUES (64, 65, 66, 67, 68, 69)");
            Exec("INSERT INTO wqry (prodid, fcargoid, whsid, lotid, linkunitid, reserveqty) VALUES (65, 67, 68, 69, 66, 8)");
            Exec("INSERT INTO prod (mid, partnumber, partname) VALUES (65, 'P-65', 'Pipe')");

            Assert.Equal(3, shift.RetrieveList(" where whsShift_m.FormId like 'SL-%' ").Rows.Count);
            // The column name includes the single quotes; SL-2, which has no whsfrom, shows "直接调拨"
            // there.
            Assert.Equal("直接调拨", shift.RetrieveList(" where whsShift_m.FormId = 'SL-2' ").Rows[0]["'调出仓库'"]);
            // "全部" keeps all three bills; "本部门" keeps only SL-3, whose Deptid equals the signed-in
            // dept 3.
            BaseOp.Datarang = "全部";
            Assert.Equal(3, shift.RetrieveList(" where whsShift_m.FormId like 'SL-%' ").Rows.Count);
            BaseOp.Datarang = "本部门";
            DataTable dept = shift.RetrieveList(" where whsShift_m.FormId like 'SL-%' ");
            Assert.Single(dept.Rows);
            Assert.Equal("SL-3", dept.Rows[0]["单据编码"]);
            // With "本公司" only SL-1, in org 1, remains; it shows whsfrom 62 as the name East and
            // ApproveNum 2 as "2-次".
            BaseOp.Datarang = "本公司";
            DataTable list = shift.RetrieveList(" where whsShift_m.FormId like 'SL-%' ");
            Assert.Single(list.Rows);
            Assert.Equal("East", list.Rows[0]["'调出仓库'"]);
            Assert.Equal("2-次", list.Rows[0]["审核次数"]);
            Assert.Equal("P-65", shift.SelectPdList(" where a.mid=64").Rows[0]["产品编码"]);
        }
    }
}
