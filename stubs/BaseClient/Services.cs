// Stand-ins for the application server's services (CallCommonService, CallReportService), each a query or update
// on the stand-in database; for the file server (CallFileManageService), on the folder [FileServer] Root; and for
// the framework's Excel export (DataExPort), which writes .xls workbooks with NPOI.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace BaseClient
{
    public class CallCommonService
    {
        /// <summary>Rebuilds the stock rows of one bill from its lines (in-store: Storage; out-store: t_se_storedetail).</summary>
        public void UpdateStorage(long storeid)
        {
            BaseOp.Query("DELETE FROM Storage WHERE StoreID=@p0;"
                + "INSERT INTO Storage (ID, StoreID, TrackID, PdTypeID, Csid, Orgid, Whsid, Qty) SELECT l.StoreProgram_ChangeLogID, l.StoreID, l.StoreProgram_ChangeLogID, l.PdTypeID, s.CsID, s.OrgID, s.WhsID, COALESCE(l.Quantity, l.Totalqty) FROM StoreProgram_ChangeLog l JOIN StoreIn s ON s.StoreID=l.StoreID WHERE l.StoreID=@p0;"
                + "DELETE FROM t_se_storedetail WHERE STOREID=@p0;"
                + "INSERT INTO t_se_storedetail (STOREID, ITEMNO, CS_ID, BOARDQTY, TRAYQTY, BANQTY, FORKQTY, OTHERQTY) SELECT STORE_ID, ITEMNO, CS_ID, BOARDQTY, TRAYQTY, BANQTY, FORKQTY, OTHERQTY FROM T_Om_StoreDetail WHERE STORE_ID=@p0", storeid);
        }

        /// <summary>The customer's fee standard row for one fee.</summary>
        public DataSet GetFeeAmt(long csid, long storeid, string feetype, string feeid)
        {
            return BaseOp.Query("SELECT * FROM zt_feestandard WHERE CsID=@p0 AND FeeType=@p1 AND CFeesNameNo=@p2", csid, feetype, feeid);
        }

        /// <summary>Counts the customer's quantity in stock on each day of [bgdate, bgdate + days) from the bill lines
        /// (in by that day, not out by it), records the days in HisStorageFeeList and returns them.</summary>
        public DataSet CountHisDayWhsPd(int csid, string bgdate, string days)
        {
            DateTime begin = DateTime.Parse(bgdate, CultureInfo.InvariantCulture).Date;
            HisDays("DELETE FROM HisStorageFeeList WHERE CS_ID=@p0 AND OUTDATE>=@p1 AND OUTDATE<@p2", csid, bgdate, days);
            for (DateTime day = begin; day < begin.AddDays(int.Parse(days)); day = day.AddDays(1))
                BaseOp.Query("INSERT INTO HisStorageFeeList (CS_ID, ORGID, OUTDATE, QTY) SELECT @p0, @p1, @p2, COALESCE(SUM(QTY), 0) FROM T_Om_StoreDetail"
                    + " WHERE CS_ID=@p0 AND date(INDATE)<=@p2 AND (OUTDATE IS NULL OR date(OUTDATE)>@p2)", csid, BaseOp.Orgid, day.ToString("yyyy-MM-dd"));
            return HisDays("SELECT * FROM HisStorageFeeList WHERE CS_ID=@p0 AND OUTDATE>=@p1 AND OUTDATE<@p2 ORDER BY OUTDATE", csid, bgdate, days);
        }

        /// <summary>The same count, summed a day.</summary>
        public DataSet CountHisDayWhsPd_Show(int csid, string bgdate, string days)
        {
            CountHisDayWhsPd(csid, bgdate, days);
            return HisDays("SELECT date(OUTDATE) AS OUTDATE, SUM(QTY) AS QTY, SUM(AMOUNT) AS AMOUNT FROM HisStorageFeeList WHERE CS_ID=@p0 AND OUTDATE>=@p1 AND OUTDATE<@p2 GROUP BY date(OUTDATE) ORDER BY 1", csid, bgdate, days);
        }

        private static DataSet HisDays(string sql, int csid, string bgdate, string days)
        {
            DateTime begin = DateTime.Parse(bgdate, CultureInfo.InvariantCulture).Date;
            return BaseOp.Query(sql, csid, begin.ToString("yyyy-MM-dd"), begin.AddDays(int.Parse(days)).ToString("yyyy-MM-dd"));
        }
    }

    public class CallReportService
    {
        public DataSet SendReport(long storeid, int report)
        {
            return BaseOp.Query("SELECT * FROM V_PRINTSTORE WHERE STORE_ID=@p0 ORDER BY STOREDET_ID", storeid);
        }

        /// <summary>Fee lines with their bill, filtered by each argument that is not empty.</summary>
        public DataSet StatFee(string csno, string cs_no, string orderno, string carryno, string bgdate, string eddate, string stype, string feetype, string storetype)
        {
            var sql = new StringBuilder("SELECT f.*, s.BILLNO, s.CSNAME, s.ORDERNO, s.CARRYNO, s.BGDATE, s.STYPE, s.STORETYPE FROM T_OM_STOREFEEDETAIL f JOIN T_OM_STORE s ON s.STORE_ID=f.INSID WHERE 1=1");
            var args = new List<object>();
            string[] conditions = { " AND s.CSNAME=", " AND f.CS_ID=", " AND s.ORDERNO=", " AND s.CARRYNO=", " AND s.BGDATE>=", " AND s.BGDATE<=", " AND s.STYPE=", " AND f.FEETYPE=", " AND s.STORETYPE=" };
            string[] values = { csno, cs_no, orderno, carryno, bgdate, eddate, stype, feetype, storetype };
            for (int i = 0; i < values.Length; i++)
            {
                if (string.IsNullOrEmpty(values[i])) continue;
                sql.Append(conditions[i] + "@p" + args.Count);
                args.Add(values[i]);
            }
            return BaseOp.Query(sql.Append(" ORDER BY f.FEEDETAIL_ID").ToString(), args.ToArray());
        }
    }

    public class CallFileManageService
    {
        private static string Root(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, BaseOp.ReadIniData("FileServer", "Root", ""), file.Replace('\\', '/'));
        }

        /// <summary>Zips the file server's file as entry <paramref name="name"/>; null when the file is missing.</summary>
        public byte[] Compress(string file, string name)
        {
            string path = Root(file);
            if (!File.Exists(path)) return null;
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create))
                using (Stream entry = zip.CreateEntry(name).Open())
                using (Stream source = File.OpenRead(path))
                    source.CopyTo(entry);
                return memory.ToArray();
            }
        }

        /// <summary>Writes the zip's entry to <paramref name="file"/>; returns the bytes written.</summary>
        public int Decompress(byte[] bytes, string file)
        {
            file = file.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            using (var zip = new ZipArchive(new MemoryStream(bytes)))
            using (Stream entry = zip.Entries[0].Open())
            using (Stream target = File.Create(file))
            {
                entry.CopyTo(target);
                return (int)target.Length;
            }
        }
    }

    public static class DataExPort
    {
        /// <summary>Writes the head and detail rows, each with a header row, into an .xls workbook; returns the data rows written.</summary>
        public static int ExportExcel(int exportid, DataTable head, DataTable detail, string file)
        {
            var book = new HSSFWorkbook();
            int rows = 0;
            foreach (DataTable table in new[] { head, detail })
            {
                ISheet sheet = book.CreateSheet(table == head ? "Head" : "Detail");
                IRow header = sheet.CreateRow(0);
                foreach (DataColumn column in table.Columns)
                    header.CreateCell(column.Ordinal).SetCellValue(column.ColumnName);
                foreach (DataRow row in table.Rows)
                {
                    IRow line = sheet.CreateRow(++rows - (table == head ? 0 : head.Rows.Count));
                    foreach (DataColumn column in table.Columns)
                        line.CreateCell(column.Ordinal).SetCellValue(Convert.ToString(row[column], CultureInfo.InvariantCulture));
                }
            }
            using (Stream target = File.Create(file.Replace('\\', '/')))
                book.Write(target);
            return rows;
        }
    }
}
