using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using BaseClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A fresh database from src/Schema.sql for each test class.</summary>
    public class Db
    {
        public readonly string ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), "warehouse-" + Guid.NewGuid().ToString("N") + ".db");

        public Db()
        {
            BaseOp.ConnectionString = ConnectionString;
            BaseOp.ExcStr(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")));
        }
    }

    /// <summary>Signs a user in on the class's database before each test, as the client's sign-in does.</summary>
    public abstract class DbTest : IClassFixture<Db>
    {
        protected DbTest(Db db)
        {
            BaseOp.ConnectionString = db.ConnectionString;
            BaseOp.Userid = 7;
            BaseOp.Orgid = 1;
            BaseOp.Deptid = 3;
            BaseOp.Dept = "Stock";
            BaseOp.Username = "alice";
            BaseOp.Datarang = "";
            BaseOp.whs = new DataTable();
            GetBaseData.UserCs = new DataTable();
            GetBaseData.UserWhs = new DataTable();
            GetBaseData.UserPort = new DataTable();
            GetBaseData.UserStoretype = new DataTable();
        }

        protected static int Exec(string sql)
        {
            return BaseOp.ExcStr(sql);
        }

        protected static string Value(string sql)
        {
            return BaseOp.ReturnValu(sql);
        }

        /// <summary>Answers every dialog that the job shows, as its user would; the timer's Tag counts the answers.</summary>
        protected static Timer AnswerDialogs(DialogResult answer)
        {
            var timer = new Timer { Interval = 200, Tag = 0 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in new System.Collections.ArrayList(Application.OpenForms))
                {
                    dialog.DialogResult = answer;
                    timer.Tag = (int)timer.Tag + 1;
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>A table with one row, as the permission tables of a user who has some.</summary>
        protected static DataTable OneRow()
        {
            var table = new DataTable();
            table.Columns.Add("id");
            table.Rows.Add("1");
            return table;
        }
    }
}
