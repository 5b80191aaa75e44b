/*
 * Builds or opens a SQLite database file beside the program and fills the static session fields of
 * BaseOp. It then takes one in-store bill through OparateInStore: AddRow, filling the head row and
 * one detail line, SaveData, IsExistbillno, Approve with isApprove, RetrieveRow and InformList,
 * printing what each returns. Every step after AddRow uses the storeid read from AddRow's head
 * row, so AddRow has to come first.
 */
using System;
using System.Data;
using System.IO;
using BaseClient;
using StoreLogic;

namespace Example
{
    /// <summary>Runs an in-store bill through its life with OparateInStore, on the database of BaseClient.ini.</summary>
    internal static class Program
    {
        private static void Main()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "warehouse.db");
            // Once this is set, BaseOp does not read the connection string from BaseClient.ini,
            // because that lookup runs only while the field is still null.
            BaseOp.ConnectionString = "Data Source=" + file;
            // The schema runs only when the file is missing, so a second run keeps the bills saved
            // by the first.
            if (!File.Exists(file))
                BaseOp.ExcStr(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")));
            BaseOp.Userid = 1;
            BaseOp.Orgid = 1;
            BaseOp.Deptid = 1;
            BaseOp.Dept = "Warehouse";
            BaseOp.Username = "demo";
            BaseOp.Datarang = "9864";

            var store = new OparateInStore();
            DataSet bill = store.AddRow("9670");
            DataRow head = bill.Tables[0].Rows[0];
            long id = Convert.ToInt64(head["storeid"]);
            string billno = "IN-" + id;
            Console.WriteLine("AddRow: bill " + id + ", status " + head["status"]);
            head["billno"] = billno;
            head["Notes"] = "example";
            DataRow line = bill.Tables[1].NewRow();
            // The line key comes from BaseOp's per-table counter in SysTableId, which adds one on
            // each call, so every run gets a new key.
            line["StoreProgram_ChangeLogid"] = BaseOp.GetTableId("StoreProgram_ChangeLog");
            line["StoreID"] = id;
            line["Totalqty"] = "10";
            line["Lineno"] = "1";
            bill.Tables[1].Rows.Add(line);
            Console.WriteLine("SaveData: " + store.SaveData(bill) + " rows");
            Console.WriteLine("IsExistbillno(" + billno + "): " + store.IsExistbillno(billno));
            Console.WriteLine("Approve: " + store.Approve(id, "Y") + ", isApprove: " + store.isApprove(id));
            DataSet saved = store.RetrieveRow(id);
            DataRow back = saved.Tables[0].Rows[0];
            Console.WriteLine("RetrieveRow: bill " + back["storeid"] + " " + back["billno"] + ", approved by " + back["Approveby"]
                + ", " + saved.Tables[1].Rows.Count + " line(s) of " + saved.Tables[1].Rows[0]["Totalqty"]);
            Console.WriteLine("InformList: " + store.InformList(" WHERE 1=1").Rows.Count + " bill(s)");
        }
    }
}
