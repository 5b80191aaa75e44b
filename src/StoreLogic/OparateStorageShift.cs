/*
 * Runs the header and line data of warehouse transfer bills through SQL text, which
 * BaseClient.BaseOp runs against whsShift, whsShift_M and whsShift_I. InsertRow builds a blank
 * header row, AddPd fills line rows, and SaveData writes both tables in one batch. RetrieveRow
 * returns a DataSet in the same header-then-lines table order that SaveData reads. CreateWhere
 * narrows the RetrieveList query by the data range of the signed-in user, which is held in BaseOp.
 */
using System;
using System.Data;
using System.Text;
using BaseClient;
using System.Resources;
using System.Windows.Forms;

namespace StoreLogic
{
    public class OparateStorageShift
    {
        /// <summary>
        /// 查询单据编码是否已存在
        /// </summary>
        public int IfExist(String Arg_billno)
        {

            StringBuilder sb = new StringBuilder();
            sb.Append("select count([MID]) as f_count ");
            sb.Append( "from [whsShift] ");
            // Single quotes are doubled so the bill code stays inside one SQL literal, for example
            // O'Neil becomes 'O''Neil'. The closing quote is appended on the next line.
            sb.Append("where [FormId]='" + (Arg_billno == null ? null : Arg_billno.Replace("'", "''")));
            sb.Append("'");
            // int.Parse throws if BaseOp.ReturnValu hands back anything that isn't a number. A
            // result of 0 means the code is not yet used in whsShift.
            return int.Parse(BaseClient.BaseOp.ReturnValu(sb.ToString()));
        }

        public string isApprove(Int64 arg_ID)
        {
            // Returns the raw state string of the bill from whsShift, not a flag, so callers must
            // compare it with the state text themselves.
            StringBuilder sb = new StringBuilder("select  whsShift_State from  whsShift where MID =");
            sb.Append(arg_ID);
            return BaseClient.BaseOp.ReturnValu( sb.ToString());
        }
           public int Approve(Int64 arg_ID, string arg_approve)
        {
            StringBuilder sb = new StringBuilder("update whsShift set whsShift_State ='");
            // The new state is quote-escaped because it is put inside a string literal. The
            // numeric id needs no escaping.
            sb.Append(arg_approve == null ? null : arg_approve.Replace("'", "''"));
            sb.Append("' where MID=");
            sb.Append(arg_ID);
            return BaseClient.BaseOp.ExcStr(sb.ToString());
        }
        /// <summary>
        /// 新增行
        /// </summary>
        public DataSet InsertRow()
        {
            Int64 f_mid = 0;
            StringBuilder sb = new StringBuilder();
            // top 0 returns no data rows, only the column layout of whsShift, so NewRow below gets
            // every column without reading existing bills.
            sb.Append(" select  top 0 *");
            sb.Append(" from  whsShift ");
            DataSet Ds = BaseClient.BaseOp.ReturnDataSet(sb.ToString());
            DataRow row = Ds.Tables[0].NewRow();
            // One id from GetTableId("whsShift_M") fills both MID and whsShift_Mid. DelBill and
            // SaveData key the header on whsShift_Mid, while the queries match on MID.
            f_mid =BaseClient.BaseOp.GetTableId("whsShift_M");
            row["MID"] = f_mid;
            row["whsShift_Mid"] = f_mid;
            row["whsShift_State"] = "制单";
            row["Orgid"] = BaseClient.BaseOp.Orgid;
            row["Dept"] = BaseClient.BaseOp.Dept;
            row["Deptid"] = BaseClient.BaseOp.Deptid;
            row["Operator"] = BaseClient.BaseOp.Username;//制单人
            row["ChginOperator"] = BaseClient.BaseOp.Username ;
            row["ChginOperatorid"] = BaseClient.BaseOp.Userid;
            row["chgDate"] = BaseClient.BaseOp.GetServerDate();
            row["aprovestate"] = "1";
            // The transfer type is preset only when BaseOp.whs holds exactly one row. With none or
            // several, the user must pick it.
            if (BaseClient.BaseOp.whs.Rows.Count == 1)
            {
                row["whsShift_Type"] = BaseClient.BaseOp.whs.Rows[0]["whsShift_Type"];
            }
            // The row is added to the table, so it carries the Added state and SaveData can
            // generate its insert later.
            Ds.Tables[0].Rows.Add(row);

            return Ds;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string CreateWhere(string arg_where)
        {
            StringBuilder Wheresql = new StringBuilder();
            // Each known range appends an "and" condition, so arg_where must already hold a where
            // clause. For an unknown range nothing is appended. Both company ranges produce the
            // same orgid filter.
            switch (BaseClient.BaseOp.Datarang)
            {
                case "本人":
                    Wheresql.Append(" and whsShift_m.Operatorid = " + BaseClient.BaseOp.Userid.ToString());
                    break;
                case "本部门":
                    Wheresql.Append(" and whsShift_m.deptid = " + BaseClient.BaseOp.Deptid.ToString());
                    break;
                case "本公司":
                    Wheresql.Append(" and whsShift_m.orgid = " + BaseClient.BaseOp.Orgid.ToString());
                    break;
                case "公司及下属":
                    Wheresql.Append(" and whsShift_m.orgid = " + BaseClient.BaseOp.Orgid.ToString());
                    break;
            }
            // The caller's clause goes in front of the range filter. For example, " where 1=1"
            // with range 本人 and Userid 5 becomes " where 1=1 and whsShift_m.Operatorid = 5".
            return Wheresql.Insert(0, arg_where).ToString();
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataTable RetrieveList(String Arg_where)
        {
            StringBuilder sb = new StringBuilder();
            // A transfer with no from-warehouse, or no to-warehouse, shows a fixed text instead of
            // a null name.
            sb.Append(" select whsShift_m.MID,whsShift_m.whsShift_State [单据状态],whsShift_m.formid [单据编码],case when whsfromWhs.fullname is null then '直接调拨' else whsfromWhs.fullname end "); 
             sb.Append("['调出仓库'],WhsShift_M.whsfrom as ['调出仓库ID'],WhsShift_M.whsto as ['调入仓库ID'],case when whstoWhs.fullname is null then '直接调拨' ");
            sb.Append(" else whstoWhs.fullname end as ['调入仓库'],whsShift_m.shifttime [调拨日期],whsShift_m.Operator [操作员],");
            // A null or zero approval count shows as null. Otherwise the count gets a suffix, so 3
            // displays as "3-次".
            sb.Append("case when isnull(cast(whsShift_m.ApproveNum as varchar),0)=0 then null else CAST(whsShift_m.ApproveNum as varchar) + '-次' end as");
            sb.Append(" 审核次数,whsShift_m.ApproveName [审核人] ,whsShift_State as '单据状态' from whsShift_m ");
            sb.Append("left join whs as whsfromWhs on whsShift_M.whsfrom = whsfromWhs.whsid ");
            sb.Append("left join whs as whsToWhs on whsShift_M.whsto = whstoWhs.whsid ");
            sb.Append(CreateWhere(Arg_where));
            sb.Append("order by whsShift_m.MID desc");
            return BaseClient.BaseOp.ReturnDataTable(sb.ToString());
        }

        /// <summary>
        /// 查询单卡
        /// </summary>
        public DataSet RetrieveRow(Int64 Arg_whsShift_MID)
        {
            StringBuilder sb = new StringBuilder();
            // Two selects run in one batch, so the DataSet holds Tables[0] for the header and
            // Tables[1] for its lines. SaveData depends on that order.
            sb.Append(" select  whsShift_M.*,WhsFromWhs.fullName as FromFullName,WhsToWhs.fullname as ToFullName ");
            sb.Append( "from whsShift_M");
            sb.Append(" left join WHS as WhsFromWhs on WhsFromWhs.whsId = whsShift_m.whsfrom  ");
            sb.Append( " left join WHS as WhsToWhs on WhsToWhs.whsId = whsShift_M.whsto  ");
            sb.Append("  where whsShift_m.MID in (" + Arg_whsShift_MID);
            sb.Append(")");
            // Each line is joined to location, product and unit only for display names. The left
            // joins keep lines that have no matching row.
            sb.Append("  select *,unit.unitname as Department,product.partname,product.partnumber,location.name as FcargoName");
            sb.Append(" from whsShift_I  ");
            sb.Append(" left join Location");
            sb.Append(" on whsShift_I.Fcargoid = location.mid ");
            sb.Append(" left join product");
            sb.Append(" on whsShift_i.Prodid = product.prodid ");
            sb.Append(" left join Linkunit ");
            sb.Append(" on whsShift_I.unitid = Linkunit.LinkunitId ");
            sb.Append(" left join unit");
            sb.Append(" on Linkunit.firstUnitId = unit.unitId ");

            sb.Append("  where whsShift_I.whsShift_Mid in (" + Arg_whsShift_MID);
            sb.Append(")");
      
           
            return BaseClient.BaseOp.ReturnDataSet(sb.ToString());
        }

        ///  <summary>
        ///  删除单据
        ///  </summary>
        public int DelBill(Int64 arg_whsShift_Mid)
        {
            StringBuilder sb = new StringBuilder();

            // Lines are deleted before the header in the same batch, so no line is left pointing
            // at a missing header. The header is matched on whsShift_Mid, which InsertRow set
            // equal to MID.
            sb.Append(" delete From whsShift_I");
            sb.Append(" where whsShift_I.whsShift_Mid in (" + arg_whsShift_Mid);

            sb.Append(")  delete From whsShift_m");
            sb.Append(" where whsShift_M.whsShift_Mid = " + arg_whsShift_Mid);


            return BaseClient.BaseOp.ExcSql(sb.ToString());

        }
        /// <summary>
        /// 保存数据
        /// </summary>
        public int SaveData(DataSet Arg_Set)
        {
            StringBuilder sb = new StringBuilder();

            int f_ret = 0;
           
            // The header is passed with key column whsShift_Mid and the lines with whsShift_Iid.
            // The set must therefore have at least two tables, as RetrieveRow produces.
            sb.Append(BaseClient.BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "whsShift_M", "whsShift_Mid"));
            sb.Append(BaseClient.BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "whsShift_I", "whsShift_Iid"));
            // An empty batch means nothing changed, and the method returns 0 without touching the
            // database.
            if (sb.Length > 0)
            {
                try
                {
                    f_ret = BaseClient.BaseOp.ExcSql(sb.ToString());
                    if (f_ret > 0)
                    {
                        // Changes are accepted only after a positive result, so a later save does
                        // not send the same rows again. On failure the row states are kept for a
                        // retry.
                        Arg_Set.AcceptChanges();
                        BaseClient.BaseOp.OpenSaved();
                    }
                }
                catch (Exception)
                {
                    // Any exception becomes -1. Callers then see -1 for an error, 0 for nothing
                    // done, and a positive value for success.
                    f_ret = -1;
                }
            }
            return f_ret;
        }

        /// <summary>
        /// 赋值项目（通用）
        /// </summary>
        public void SetItem(DataRow Arg_FromRow, DataRow Arg_ToRow)
        {
            Arg_ToRow["whsShift_Mid"] = Arg_FromRow["whsShift_Mid"];
            Arg_ToRow["whsShift_Iid"] = Arg_FromRow["whsShift_Iid"];
            Arg_ToRow["Prodid"] = Arg_FromRow["Prodid"];
            Arg_ToRow["Unitid"] = Arg_FromRow["unitid"];
            Arg_ToRow["DeptID"] = Arg_FromRow["DeptID"];
            // The line state is always reset to the draft state text, whatever the source row
            // held.
            Arg_ToRow["whsShift_State"] = "制单";
            Arg_ToRow["lotid"] = Arg_FromRow["lotid"];//批次
            Arg_ToRow["qty"] = Arg_FromRow["qty"];
            Arg_ToRow["remark"] = Arg_FromRow["remark"];
            Arg_ToRow["price"] = Arg_FromRow["price"];
            Arg_ToRow["fcargoid"] = Arg_FromRow["fcargoid"];//调出仓位货位id
            Arg_ToRow["tcargoid"] = Arg_FromRow["tcargoid"];//调入仓位货位id
            Arg_ToRow["partnumber"] = Arg_FromRow["partnumber"];
            Arg_ToRow["partname"] = Arg_FromRow["partname"];
        }
        public int AddPd(string arg_whsShift_Mid, DataTable Arg_Table, DataRow[] Arg_SelectRow)
        {
            int nret = 0;
            DataRow f_Row = null;
            DataRow[] f_ExistRows = null;
            long f_Mid = 0;
            foreach (DataRow thisRow in Arg_SelectRow)
            {
                // Prodid is put into the filter unquoted, so it must be numeric. Because each new
                // row is added to Arg_Table before the next pass, a product selected twice is
                // added only once.
                f_ExistRows = Arg_Table.Select("Prodid = " + thisRow["Prodid"].ToString() + "");
                if(f_ExistRows.Length ==0)
                {
                   f_Mid = BaseClient.BaseOp.GetTableId("whsShift_I");
                   f_Row = Arg_Table.NewRow();
                   SetItem(thisRow, f_Row);
                   // These two assignments replace the ids that SetItem copied from the source
                   // row. The header id comes from the argument, and each line gets a new
                   // whsShift_I id.
                   f_Row["whsShift_Mid"] = arg_whsShift_Mid;
                   f_Row["whsShift_Iid"] = f_Mid;
                   Arg_Table.Rows.Add(f_Row);
                   nret++;
                }          
            }

            // Returns how many rows were added. Selected rows skipped as duplicates are not
            // counted.
            return nret;
        }
        /// <summary>
        /// 查询列表
        /// </summary>
        public DataTable SelectPdList(String arg_where)
        {

            // arg_where goes between the joins and the order by, so it must begin with a space and
            // its own where. The inner join on prod drops template lines with no matching wqry
            // stock row.
            String f_Sql = " select a.MID [mid],a.Mdlname [模板名称],a.inoutname [出入库类型],"
                           + " a.formid [单据编码], d.partnumber[产品编码] , d.partname[产品名称], "
                           + " d.partname[助记名称],e.unitname[单位],c.reserveqty[当前数量],c.reserveqty[可用数量] ,c.voidqty[冻结数量],c.purchasewayname[采购业务]"
                           + " from WhsInMdlR a left join whsInMdlRP b on a.mid=b.mid"
                           + " left join linkunit f on b.unitid = f.LinkUnitId "
                           + " left join wqry c on c.prodid = b.prodid and c.fcargoid= b.fcargoid and c.whsid=b.whsid"
                           + " and c.lotid = b.lotid "
                           + " and c.linkunitid=b.unitid"
                           + " left join unit e on f.firstunitid=e.unitid"
                           + " 	left join ProLot g on g.lotid = b.lotid"
                           + " inner join prod d on d.mid=c.prodid"
                           + arg_where
                           + " order by a.Mdlname ";

            return BaseClient.BaseOp.ReturnDataTable(f_Sql);

        }
        /// <summary>
        /// 单据打印分析
        /// </summary>
        public DataSet BillPrint(Int64 arg_StoreID)
        {
            // The printable data comes from the WhsShiftAnalyse_P stored procedure, keyed by the
            // given id.
            return BaseClient.BaseOp.ReturnDataSet("exec WhsShiftAnalyse_P " + arg_StoreID);
        }

        public int UpDataWhs(Int64 arg_whsShift_Mid)
        { 
            // The bill type WHS3 and the id are passed to SpWHSBillVoid. The id goes in as a
            // quoted string, and the result comes from BaseOp.ExcStr.
            string  StrSql = "exec SpWHSBillVoid @BillType='WHS3',@MID='{0}'";

            StrSql = string.Format(StrSql, arg_whsShift_Mid);

            return BaseClient.BaseOp.ExcStr(StrSql);

        }
    }
}
