/*
 * Exercises storage lists of OparateStorage, fee approval of OparateFeeAuditing and fee storing of
 * OparateFee against the test database. Tests seed rows with SQL, then change static session
 * settings such as BaseOp.Datarang, GetBaseData.UserCs and GetBaseData.UserPort partway through to
 * show how each narrows what lists and totals return. The approval tests follow the audit tables
 * ReceivableManageBillAP and PayableManageBillAP, whose rows decide isApprove and are deleted by
 * MulDel.
 */
using System;
using System.Data;
using BaseClient;
using JobLogic;
using StoreLogic;
using Xunit;

namespace Tests
{
    public class StorageAndFeeTests : DbTest
    {
        private readonly OparateStorage storage = new OparateStorage();
        private readonly OparateFeeAuditing auditing = new OparateFeeAuditing();
        private readonly OparateFee fee = new OparateFee();

        public StorageAndFeeTests(Db db) : base(db)
        {
        }

        [Fact]
        public void StockListsShowTheBillsWithinTheUsersDataRange()
        {
            // Four view rows: three in organisation 1 and one in organisation 2, with two carriers
            // and two statuses.
            Exec("INSERT INTO View_StorageBill (Orgid, CarrierCode, StationCode, ShipName, VoyNo, Status, Svdate, Adate, QTY, TEU) VALUES (1, 'CA', 'ST', 'HANJIN', 'V1', '结束', '2026-01-02', '2026-02-01', 2, 1)");
            Exec("INSERT INTO View_StorageBill (Orgid, CarrierCode, StationCode, ShipName, VoyNo, Status, Svdate, Adate, QTY, TEU) VALUES (1, 'CA', 'ST', 'HANJIN', 'V1', '在库', '2026-01-04', '2026-03-01', 5, 1)");
            Exec("INSERT INTO View_StorageBill (Orgid, CarrierCode, StationCode, ShipName, VoyNo, Status, Svdate, Adate, QTY, TEU) VALUES (1, 'CB', 'ST', 'HANJIN', 'V1', '结束', '2026-01-01', '2026-03-01', 3, 2)");
            Exec("INSERT INTO View_StorageBill (Orgid, CarrierCode, StationCode, ShipName, VoyNo, Status, Svdate, Adate, QTY, TEU) VALUES (2, 'CA', 'ST', 'HANJIN', 'V1', '结束', '2026-01-03', '2026-03-02', 4, 1)");

            Assert.Equal(3, storage.StorageList("").Rows.Count);
            // With Datarang "1" two rows remain and carrier CB comes first.
            BaseOp.Datarang = "1";
            DataTable list = storage.StorageList("");
            Assert.Equal(2, list.Rows.Count);
            Assert.Equal("CB", list.Rows[0]["CarrierCode"]);
            Assert.Single(storage.HisStorageList("2026-02-15", "2026-03-15", " and H.ShipName='HANJIN'").Rows);
            // With a start but no end date no bill is expected.
            Assert.Empty(storage.HisStorageList("2026-03-05", "", "").Rows);
            DataTable amounts = storage.StorageAmtList("");
            // The first row of the amount list totals 5.
            Assert.Equal(5m, Convert.ToDecimal(amounts.Rows[0]["Amt"]));
            // Once UserCs is set, user 7 must be linked to a carrier in SYUSERCS, and the list
            // then starts with carrier CA.
            GetBaseData.UserCs = OneRow();
            Exec("INSERT INTO SYUSERCS (Userid, CarrierID) VALUES (7, 'CA')");
            Assert.Equal("CA", storage.StorageList("").Rows[0]["CarrierCode"]);
        }

        [Fact]
        public void StageUpdatesWriteTheTrackAndTheStorage()
        {
            Exec("INSERT INTO HOUTRACK (Trackid, Weight, Vol) VALUES ('T9', 0, 0)");
            Exec("INSERT INTO Storage (ID, Owname) VALUES (19, 'old')");

            Assert.Equal(1, storage.UpdateStageWeight("T9", "12.5"));
            Assert.Equal(1, storage.UpdateStageVol("T9", "3"));
            Assert.Equal(1, storage.ChangeOwname(19, "new"));

            Assert.Equal("12.5|3", Value("SELECT Weight || '|' || Vol FROM HOUTRACK"));
            Assert.Equal("new", Value("SELECT Owname FROM Storage WHERE ID=19"));
            // The volume is parsed as a number, so a value that is not numeric raises
            // FormatException before anything is written.
            Assert.Throws<FormatException>(() => storage.UpdateStageVol("T9", "3;DROP"));
        }

        [Fact]
        public void RetrieveRowTotalsAndListsTheBillsThatAreNotVoided()
        {
            Exec("INSERT INTO GTMAIN (TrackID, UPort, DPort) VALUES ('R1', 'SHA', 'HKG')");
            // Bill 22 is voided, so its 99 must never appear in a total.
            Exec("INSERT INTO ReceivableManageBill (ID, BllNo, TrackID, Bllflag, Bchflag, VoidFlag, RecAmount) VALUES (21, 'B21', 'R1', '1', '1', '0', 10)");
            Exec("INSERT INTO ReceivableManageBill (ID, BllNo, TrackID, Bllflag, Bchflag, VoidFlag, RecAmount) VALUES (22, 'B22', 'R1', '1', '1', '1', 99)");
            Exec("INSERT INTO PayableManageBill (ID, BllNo, TrackID, Bllflag, Bchflag, VoidFlag, PayAmount) VALUES (23, 'P23', 'R1', '1', '1', '0', 4)");
            Exec("INSERT INTO ReceivableManageBill (ID, BllNo, TrackID, Bllflag, Bchflag, VoidFlag, RecAmount, Orgid) VALUES (24, 'B24', 'R1', '1', '1', '0', 1, 2)");

            // The first total row is 10 + 1 = 11 from bills 21 and 24, without voided bill 22.
            Assert.Equal(11m, Convert.ToDecimal(auditing.RetrieveRow().Tables[0].Rows[0]["Amount"]));
            // With a port setting, Datarang "1" and bills 21 to 23 moved to organisation 1, bill
            // 24 drops out.
            GetBaseData.UserPort = OneRow();
            Exec("INSERT INTO SYUSERPORT (Userid, Port) VALUES (7, 'SHA')");
            BaseOp.Datarang = "1";
            Exec("UPDATE ReceivableManageBill SET Orgid=1 WHERE ID<24");
            Exec("UPDATE PayableManageBill SET Orgid=1");
            DataTable totals = auditing.RetrieveRow().Tables[0];
            // The receivable total is now 10 and the payable total 4.
            Assert.Equal(10m, Convert.ToDecimal(totals.Rows[0]["Amount"]));
            Assert.Equal(4m, Convert.ToDecimal(totals.Rows[1]["Amount"]));
            DataTable receivable = auditing.RetrieveRow("ReceivableManageBill", " where 1=1").Tables[0];
            Assert.Single(receivable.Rows);
            // The port comes from GTMAIN through the bill's TrackID.
            Assert.Equal("SHA", receivable.Rows[0]["Port"]);
            Assert.Equal("P23", Value("SELECT BllNo FROM PayableManageBill WHERE ID=" + auditing.RetrieveRow("PayableManageBill", " where 1=1").Tables[0].Rows[0]["ID"]));
            // An unknown table name returns a dataset without tables.
            Assert.Empty(auditing.RetrieveRow("Other", "").Tables);
        }

        [Fact]
        public void ApprovalChecksReadTheirSheets()
        {
            Exec("INSERT INTO ChkSheet (BllType, TableID) VALUES ('出重车', 31)");
            Exec("INSERT INTO ChkSheet (BllType, TableID) VALUES ('箱态', 32)");
            Exec("INSERT INTO AgtVRImage (TableID, CredenceType, Status) VALUES (33, '冲箱单操作', '结束')");
            Exec("INSERT INTO ReceivableManageBill (ID, ApproveHgh) VALUES (34, '1')");
            Exec("INSERT INTO PayableManageBill (ID, ApproveHgh) VALUES (35, '1')");

            // Sheet 31 counts as active while sheet 32 does not, though sheet 32 still has a
            // matching entry.
            Assert.True(auditing.HasActiveRecord(31));
            Assert.False(auditing.HasActiveRecord(32));
            Assert.True(auditing.HasMatchingEntry(32));
            Assert.True(auditing.isEend(33, "冲箱单操作"));
            // For the Other tables the ApproveHgh flag '1' counts as approved.
            Assert.Equal(1, auditing.isApprove("ReceivableOther", 34));
            Assert.Equal(1, auditing.isApprove("PayableOther", 35));
            Exec("INSERT INTO ReceivableManageBillAP (BxID) VALUES (35)");
            // A ReceivableManageBillAP row for 35 does not approve a payable bill; only a
            // PayableManageBillAP row does.
            Assert.Equal(0, auditing.isApprove("PayableManageBill", 35));
            Exec("INSERT INTO PayableManageBillAP (BxID) VALUES (35)");
            Assert.Equal(1, auditing.isApprove("PayableManageBill", 35));
            Assert.Equal(1, auditing.ClearRow(33));
            Assert.False(auditing.isEend(33, "冲箱单操作"));
            // ClearRow replaces the status with a cancellation text holding the session user's
            // name.
            Assert.Equal("被alice取消", Value("SELECT Status FROM AgtVRImage WHERE TableID=33"));
        }

        [Fact]
        public void ApproveWritesTheApprovalOnceAndNotApproveRemovesIt()
        {
            Exec("INSERT INTO ReceivableManageBill (ID, BllNo, CostName, Amount, RCardCode) VALUES (41, 'B41', 'Storage', 8, 'RC')");

            // Approve writes an audit row with the approval text for the bill.
            Assert.Equal(1, auditing.Approve("ReceivableManageBill", 41));
            Assert.Equal(1, auditing.isApprove("ReceivableManageBill", 41));
            Assert.Equal("审核通过", Value("SELECT Approve FROM ReceivableManageBillAP WHERE BxID=41"));
            // A second approval of the same bill is refused with -1, so there is never more than
            // one audit row per bill.
            Assert.Equal(-1, auditing.Approve("ReceivableManageBill", 41));
            Assert.Equal("", auditing.isApprove(41));
            // NotApprove deletes the audit row, so isApprove drops back to 0.
            Assert.Equal(1, auditing.NotApprove("ReceivableManageBill", 41));
            Assert.Equal(0, auditing.isApprove("ReceivableManageBill", 41));
        }

        [Fact]
        public void MulDelDeletesTheBillsOfEachTable()
        {
            Exec("INSERT INTO ReceivableManageBill (ID) VALUES (51)");
            Exec("INSERT INTO ReceivableManageBillAP (BxID) VALUES (51)");
            Exec("INSERT INTO PayableManageBill (ID) VALUES (52)");
            Exec("INSERT INTO PayableManageBillAP (BxID) VALUES (52)");
            Exec("INSERT INTO ReceivableManageBillAP (BxID) VALUES (52)");
            Exec("INSERT INTO ReceivableManageBill (ID) VALUES (53)");
            Exec("INSERT INTO PayableManageBill (ID) VALUES (54)");

            // For the manage bill tables MulDel deletes the bill and its audit row in the same
            // table family, hence 2.
            Assert.Equal(2, auditing.MulDel("ReceivableManageBill", 51));
            Assert.Equal(2, auditing.MulDel("PayableManageBill", 52));
            // The ReceivableManageBillAP row for 52 survives, as a payable delete only touches
            // PayableManageBillAP.
            Assert.Equal("0|1", Value("SELECT (SELECT COUNT(*) FROM PayableManageBillAP) || '|' || (SELECT COUNT(*) FROM ReceivableManageBillAP)"));
            // For the Other tables only the bill row exists, so one row is deleted.
            Assert.Equal(1, auditing.MulDel("ReceivableOther", 53));
            Assert.Equal(1, auditing.MulDel("PayableOther", 54));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM ReceivableManageBill WHERE ID BETWEEN 51 AND 54"));
            Assert.Equal("0", Value("SELECT COUNT(*) FROM PayableManageBill WHERE ID BETWEEN 51 AND 54"));
        }

        [Fact]
        public void SaveFeeDataWritesTheFeeLines()
        {
            var fees = new DataTable();
            fees.Columns.Add("CFeesDetailNo", typeof(long));
            fees.Columns.Add("CFactAmt", typeof(double));
            fees.Rows.Add(61L, 15.5);

            Assert.Equal(1, fee.SaveFeeData(fees));
            // The rows were accepted by the first save, so saving the same table again writes
            // nothing.
            Assert.Equal(0, fee.SaveFeeData(fees));
            Assert.Equal("15.5", Value("SELECT CFactAmt FROM zt_retailfee WHERE CFeesDetailNo=61"));
        }

        [Fact]
        public void FeeJobsStopAtTheHiddenSqlThatTheAesStandInDoesNotDecode()
        {
            Exec("INSERT INTO zt_feestandard (CsID, FeeType, CFeesNameNo, CFactAmt) VALUES (1, '1', 'F1', 20)");
            var names = new DataTable();
            foreach (string column in new[] { "CFeesNameNo", "CFeesName", "CIsDefault", "CELRule" })
                names.Columns.Add(column);
            names.Rows.Add("F1", "Storage", "Y", "");

            // Without a T_OM_STORE row for bill 71 ComputeFee returns without raising.
            fee.ComputeFee(1, 71, "Retail", "1");
            Exec("INSERT INTO T_OM_STORE (STORE_ID) VALUES (71)");
            // Once bill 71 exists, ComputeFee and the other fee calls below are expected to raise
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => fee.ComputeFee(1, 71, "Retail", "1"));
            Assert.Throws<NotSupportedException>(() => fee.ComputeFee(new DataTable(), 1, 71, "Whole", "1"));
            Assert.Throws<NotSupportedException>(() => fee.Getfeeamt(names, new DataTable(), "1", "71", "1"));
            Assert.Throws<NotSupportedException>(() => fee.IsExistSFeeName("71", "1", "F1", "1"));
            Assert.Throws<NotSupportedException>(() => fee.IsExistSFeeName("71", "1", "1", "F1", "1"));
            Assert.Throws<NotSupportedException>(() => fee.StatFeeProfit("", ""));
        }
    }
}
