/*
 * Tests the stock and storage statistics queries of OparateStoreStat against a seeded database,
 * asserting row counts and selected column values. Each test inserts its rows with Exec, then
 * calls the query methods and checks the results. Static settings on BaseOp and GetBaseData switch
 * the data range and the per-user link tables partway through a test. Every later assertion
 * depends on the settings made above it, so the order of steps inside a test matters.
 */
using System;
using System.Data;
using BaseClient;
using StoreLogic;
using Xunit;

namespace Tests
{
    public class StoreStatTests : DbTest
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each fact, so each test gets its own instance
        /// of this field.
        /// </summary>
        private readonly OparateStoreStat stat = new OparateStoreStat();

        public StoreStatTests(Db db) : base(db)
        {
        }

        [Fact]
        public void StockStatisticsJoinTheirWarehouseAndOrganisationWithinTheDataRange()
        {
            Exec("INSERT INTO BAS_ORG (ORGSID, ORGSTATUS, OrgName) VALUES (1, '1', 'Head office')");
            Exec("INSERT INTO BAS_ORG (ORGSID, ORGSTATUS, OrgName) VALUES (2, '1', 'Branch')");
            Exec("INSERT INTO Sd_Whs (WhsGid, WhsCode, WhsName, Status, CusGid) VALUES (5, '05', 'Main', 1, 9)");
            // One stock master row per organisation. This lets the data-range switch below be seen
            // as a change from two rows to one.
            Exec("INSERT INTO Sd_PdStore_M (Mid, Orggid, Whsid, PdCode) VALUES (11, 1, 5, 'A')");
            Exec("INSERT INTO Sd_PdStore_M (Mid, Orggid, Whsid, PdCode) VALUES (12, 2, 5, 'B')");
            Exec("INSERT INTO Sd_Pdstore_D (MID, PdGid, StoreGid, LockQty) VALUES (11, 1, 13, 2)");
            Exec("INSERT INTO Sd_Pdstore_D (MID, PdGid, StoreGid, LockQty) VALUES (12, 2, 14, 3)");
            // The same master key 15 goes into the in-storage table, the will-store table and the
            // view. This lets InStorageStat, WillInStorageStat and WillOutStorageStat each find
            // one row.
            foreach (string table in new[] { "Sd_Pdstore_M_In", "Sd_Willpdstore_M", "VW_Sd_Pdstore_M" })
                Exec("INSERT INTO " + table + " (Ff_Gid, Orggid, Whsid, PdCode, Rkdate) VALUES (15, 1, 5, 'In', '2026-01-01')");
            foreach (string table in new[] { "Sd_Pdstore_D_In", "Sd_Willpdstore_D" })
                Exec("INSERT INTO " + table + " (FF_MID, Qty, Rkvalidway, PackunitHs) VALUES (15, 4, 1, 0)");
            Exec("INSERT INTO VW_Sd_Pdstore_D (FF_MID, Qty) VALUES (15, 4)");

            // With the data range left as it starts, both organisations' stock rows come back.
            Assert.Equal(2, stat.StoreStat(" ").Rows.Count);
            // "MyOrg" cuts the result to organisation 1's row. The asserts below check it was
            // joined to warehouse 5 and to "Head office".
            BaseOp.Datarang = "MyOrg";
            DataTable stock = stat.StoreStat(" ");
            Assert.Single(stock.Rows);
            Assert.Equal("Main", stock.Rows[0]["WhsName"]);
            Assert.Equal("Head office", stock.Rows[0]["OrgName"]);
            Assert.Equal(4m, Convert.ToDecimal(stat.InStorageStat("").Rows[0]["Qty"]));
            Assert.Single(stat.WillInStorageStat("1", "1", "").Rows);
            Assert.Single(stat.WillOutStorageStat("1", "1", "").Rows);
            // "Self" leaves no in-storage rows for the same data.
            BaseOp.Datarang = "Self";
            Assert.Empty(stat.InStorageStat("").Rows);
            // With a user-warehouse list set and the range "All", the in-storage row stays hidden.
            // It returns only once a Sd_UserWhs row ties warehouse 5 to user 7.
            GetBaseData.UserWhs = OneRow();
            BaseOp.Datarang = "All";
            Assert.Empty(stat.InStorageStat("").Rows);
            Exec("INSERT INTO Sd_UserWhs (WhsGid, UsersGid, Status) VALUES (5, 7, '1')");
            Assert.Single(stat.InStorageStat("").Rows);
            GetBaseData.UserCs = OneRow();
            Exec("INSERT INTO Sd_CusUsers (CusGid, UsersGid, Status) VALUES (9, 7, '1')");
            Assert.Single(stat.InStorageStat("").Rows);
            Assert.Equal(2, stat.StoreStat(" ").Rows.Count);
        }

        [Fact]
        public void InOutListsReadTheirTables()
        {
            Exec("INSERT INTO sd_willinout (billno, WhsName, mattype, deptcode, Whscode, outday, inday, status, CusGid, Whsid, STORETYPEID) VALUES ('IO-1', 'soldaria east', '成药', '22', '01', '2026-01-02', '2026-01-01', '1', 2, 3, '4')");
            Exec("INSERT INTO sd_willinout (billno, WhsName, mattype, deptcode, Whscode, outday, inday, status) VALUES ('IO-2', 'north', '成药', '22', '01', '2026-01-02', '2026-01-01', '1')");
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, Whscode, status, inbilldate, CusGid, Whsid, STORETYPEID) VALUES ('IR-1', '01', '1', '2026-01-01', 2, 3, '4')");
            // IR-2 uses warehouse code '08' and no customer, warehouse or store-type ids. Only
            // IR-1 comes back.
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, Whscode, status, inbilldate) VALUES ('IR-2', '08', '1', '2026-01-01')");
            Exec("INSERT INTO sd_pdstore_m_out (Ff_Gid, PdCode, Rkdate, CusGid, Whsid, STORETYPEID) VALUES (21, 'O-1', '2026-01-01', 2, 3, '4')");
            Exec("INSERT INTO Sd_Pdstore_D_out (ff_mid, Qty) VALUES (21, 6)");
            Exec("INSERT INTO sd_fydb (billno, transferamt, Rkdate, CusGid, Whsid, STORETYPEID) VALUES ('FY-1', 9, '2026-01-01', 2, 3, '4')");

            Assert.Equal("IO-1", stat.InOutStorageRelate("").Rows[0]["billno"]);
            Assert.Single(stat.InOutStorageRelate("").Rows);
            Assert.Equal("IR-1", stat.InOutBillRelate("").Rows[0]["BillNo"]);
            Assert.Single(stat.InOutBillRelate("").Rows);
            Assert.Equal(6m, Convert.ToDecimal(stat.OutStorageStat("").Rows[0]["Qty"]));
            Assert.Equal("FY-1", stat.SplitDetail("").Rows[0]["billno"]);
            // All three user filters are set, and the link rows match customer 2, warehouse 3 and
            // store type '4' of the seeded bills. Each list must still return its one row.
            GetBaseData.UserCs = OneRow();
            GetBaseData.UserWhs = OneRow();
            GetBaseData.UserStoretype = OneRow();
            Exec("INSERT INTO Sd_CusUsers (CusGid, UsersGid, Status) VALUES (2, 7, '1')");
            Exec("INSERT INTO Sd_UserWhs (WhsGid, UsersGid, Status) VALUES (3, 7, '1')");
            Exec("INSERT INTO Sd_UserStoretype (StoreTypeGid, UsersGid, Status) VALUES ('4', 7, '1')");
            Assert.Single(stat.InOutStorageRelate("").Rows);
            Assert.Single(stat.InOutBillRelate("").Rows);
            Assert.Single(stat.OutStorageStat("").Rows);
            Assert.Single(stat.SplitDetail("").Rows);
        }

        [Fact]
        public void StorageStatAndDaystorageFeeFollowTheSystemParameters()
        {
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, billdate, status, AMountcal, pdstat, ifpay, Ifspayed, category, ifapproved) VALUES ('SS-1', '2026-01-01', '1', '1', '0', '1', '1', '1', '0')");
            Exec("INSERT INTO Bas_Product (PdGid, PdCode) VALUES (31, 'DF')");
            Exec("INSERT INTO VW_Sd_Guaranteeitem (PdGid, Status, Daysave) VALUES (31, '1', 5)");
            Exec("INSERT INTO Cur_Customer (CustomerGid, CustomerCode, CustomerName) VALUES (32, 'CU', 'Client')");
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, billdate, inbilldate, status, amountcal, pdstat, ifapproved, SAP_inbillno, CusGid, PdGid, Inouttypeno, whscode, instoretypes) VALUES ('DF-1', '2026-01-05', '2026-01-05', '0', '0', '0', '1', 'S1', 32, 31, '201', '02', '1')");
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, billdate, inbilldate, status, amountcal, pdstat, ifapproved, SAP_inbillno, CusGid, PdGid, Inouttypeno, whscode, instoretypes) VALUES ('DF-2', '2999-01-05', '2999-01-05', '0', '0', '0', '1', 'S1', 32, 31, '201', '02', '1')");

            // With GP0003 set to '1', SS-1 is returned by StorageStat.
            Exec("INSERT INTO Syspara (ParaCode, ParaValue) VALUES ('GP0003', '1')");
            Assert.Single(stat.StorageStat("").Rows);
            Exec("UPDATE Syspara SET ParaValue='0' WHERE ParaCode='GP0003'");
            // With GP0003 at '0' and GP0004 at '1', the same call returns nothing.
            Exec("INSERT INTO Syspara (ParaCode, ParaValue) VALUES ('GP0004', '1')");
            Assert.Empty(stat.StorageStat("").Rows);
            Exec("UPDATE Syspara SET ParaValue='0' WHERE ParaCode='GP0004'");
            // With both parameters at '0', the condition text is appended by the caller and starts
            // with " and ".
            Assert.Single(stat.StorageStat(" and BillNo='SS-1'").Rows);
            // Only one of DF-1 and DF-2 yields a fee row. The row takes its CustomerName through
            // CusGid 32, and its daysave is 3, while the guarantee item stores Daysave 5.
            DataTable fee = stat.DaystorageFee("");
            Assert.Single(fee.Rows);
            Assert.Equal("Client", fee.Rows[0]["CustomerName"]);
            Assert.Equal(3m, Convert.ToDecimal(fee.Rows[0]["daysave"]));
        }

        [Fact]
        public void ComputeDaystorageFeeStoresTheStorageDaysOfTheCustomersBills()
        {
            Exec("INSERT INTO Cur_Customer (CustomerGid, CustomerCode) VALUES (41, 'CD')");
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, CusGid, inbilldate) VALUES ('CD-1', 41, '2026-01-01')");
            Exec("INSERT INTO Sd_In_Out_Related (BillNo, CusGid, inbilldate) VALUES ('CD-2', 41, '2025-01-01')");
            // The username contains a single quote, and the call below must complete with it set
            // for the asserts to pass.
            BaseOp.Username = "O'Neil";

            stat.ComputeDaystorageFee("CD", "2026-01-01", "2026-01-31");

            // CD-1 was stored on 2026-01-01, and the period ends 2026-01-31, so its stored outday
            // is 30.
            Assert.Equal("30", Value("SELECT CAST(outday AS int) FROM Sd_In_Out_Related WHERE BillNo='CD-1'"));
            // CD-2 was stored a year before the period starts, and its outday is left unset.
            Assert.Equal("", Value("SELECT outday FROM Sd_In_Out_Related WHERE BillNo='CD-2'"));
        }
    }
}
