using System;
using System.Data;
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
            DataSet bill = store.AddRow("9670");
            DataRow head = bill.Tables[0].Rows[0];
            head["billno"] = billno;
            head["WhsID"] = "2";
            DataRow line = bill.Tables[1].NewRow();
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
            Exec("INSERT INTO Fee_D (Fee_Dadd_id, StoreID, OSType, OSFeeLineNO) VALUES (1, " + id + ", '9584', '1')");

            DataSet data = store.RetrieveRow(id);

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
            Assert.Equal("U", store.IsCanDele(id));

            Assert.Equal(1, store.DelBill(id));

            Assert.Equal("0", Value("SELECT COUNT(*) FROM StoreProgram_ChangeLog WHERE StoreID=" + id));
            Assert.Equal("", store.IsCanDele(id));
        }
    }
}
