/*
 * Builds and runs the SQL for stock-check bills through BaseOp. Each bill has a header table,
 * Sd_WhsCheck_M, and a detail table, Sd_WhsCheck_D, linked by WhsCheck_Mid. InsertRow prepares a
 * new header row from the session values in BaseOp. SelectPdList finds stock rows, and AddOutPd
 * turns the selected ones into detail rows. SaveData writes both tables in one command,
 * RetrieveList and RetrieveRow read bills back, and UpDataWhs fills detail columns from the header
 * and from Bas_product. IDs are numeric and are appended straight into the SQL, while the
 * free-text arguments of IfExist and Approve go through EscapeSql.
 */
using System;
using System.Text;
using System.Data;
using BaseClient;
namespace StoreLogic
{
    /// <summary>
    /// 库存盘点单
    /// </summary>
    public class OparateStorageCheck
    {
        #region 是否已有本年度/月度盘点单
        /// <summary>
        /// Returns the WhsCheck_Mid of a header whose check date falls in the year-month given by
        /// Arg_billno, counting only headers with Billtype '3', IfMonth '1' and Status 0 or 1. The
        /// value comes back from BaseOp.ReturnValu as text, and int.Parse throws if that text is
        /// not a whole number.
        /// </summary>
        public int IfExist(string Arg_billno)
        {
            StringBuilder vsbsql = new StringBuilder();
            vsbsql.Append(@"SELECT WhsCheck_Mid FROM Sd_WhsCheck_M WHERE Billtype='3' and IfMonth='1' and Status in('0','1') 
            and '");
            vsbsql.Append(EscapeSql(Arg_billno));
            // Builds a six-character year-month key from WhsCheckDate. For month 3, month+100 is
            // 103, char(3) gives "103", and substring from position 2 for length 2 gives "03", so
            // the key is the four-digit year followed by "03". Arg_billno must use this same
            // format to match.
            vsbsql.Append("'=CONVERT(char(4),year(WhsCheckDate),112)+substring(convert(char(3),month(WhsCheckDate)+100),2,2)");
            return int.Parse(BaseOp.ReturnValu(vsbsql.ToString()));
        }

        /// <summary>
        /// 查看是否已审核，审核后的盘点单不在允许修改
        /// </summary>
        /// <param name="arg_ID"></param>

        public string isApprove(long arg_ID)
        {
            // Returns the raw ifapproved text of one header. The ID is a long, so it is appended
            // without quotes.
            StringBuilder vsbsql = new StringBuilder(@"Select ifapproved from Sd_WhsCheck_M where WhsCheck_Mid= ");
            vsbsql.Append(arg_ID);
            return BaseOp.ReturnValu(vsbsql.ToString());
        }

        #endregion

        #region 审核函数
        /// <summary>
        /// 审核库存盘点单
        /// </summary>
        public int Approve(long arg_ID, string arg_approve)
        {
            // Sets ifapproved to the given value and stamps Approvertime with the database server
            // time. It does not call isApprove first, so callers must check the state themselves.
            StringBuilder vsbsql = new StringBuilder(@"Update Sd_WhsCheck_M set ifapproved='");
            vsbsql.Append(EscapeSql(arg_approve));
            vsbsql.Append(@"',Approvertime=getdate() Where WhsCheck_Mid= ");
            vsbsql.Append(arg_ID);
            return BaseOp.ExcStr(vsbsql.ToString());
        }
        #endregion
        #region 卡片函数
        /// <summary>
        /// 插入新表头数据
        /// </summary>
        public DataSet InsertRow()
        {
            // The always-false WHERE 1<>1 returns no rows but still gives a table with every
            // column of Sd_WhsCheck_M, so NewRow has the full schema.
            long vWhsCheck_Mid = 0;
            StringBuilder vsbsql = new StringBuilder();
            vsbsql.Append(@"SELECT * FROM Sd_WhsCheck_M");
            vsbsql.Append(@" WHERE 1<>1");

            DataSet vDs = BaseOp.ReturnDataSet(vsbsql.ToString());
            DataRow dr = vDs.Tables[0].NewRow();
            // The header ID is allocated now, before any save, so detail rows added later can
            // carry it in WhsCheck_Mid.
            vWhsCheck_Mid = BaseOp.GetTableId("Sd_WhsCheck_M");
            dr["WhsCheck_Mid"] = vWhsCheck_Mid;
            dr["Status"] = "1";
            dr["Orggid"] = BaseOp.Orgid;
            dr["Deptgid"] = BaseOp.Dept;
            dr["Deptgidlid"] = BaseOp.Deptid;
            dr["Operator"] = BaseOp.Username;
            dr["Whsoperator"] = BaseOp.Username;
            dr["WhsoperatorId"] = BaseOp.Userid;
            dr["Billtype"] = "3";
            dr["stocktime"] = BaseOp.GetServerDate();
            // A warehouse is preset only when the session has exactly one warehouse. With none or
            // several, Whsid stays empty for the user to choose.
            if (BaseOp.whs.Rows.Count == 1)
            {
                dr["Whsid"] = BaseOp.whs.Rows[0]["Whsid"];
            }

            // The row is added to the table, so the returned DataSet carries it as a new, added
            // row for the form to bind and later save.
            vDs.Tables[0].Rows.Add(dr);

            return vDs;
        }
        #endregion

        #region 表格函数
        /// <summary>
        /// 查询表体显示
        /// </summary> 
        private string CreateWhere(string arg_where)
        {
            // Puts the caller's condition first, then adds the data-range filter for
            // BaseOp.Datarang. For example, arg_where " and Status='1'" with Datarang "MyDept" and
            // Deptid 5 gives " and Status='1' and Deptgid = 5". "All" and unknown values add
            // nothing. arg_where must be empty or start with "and", because it follows "where
            // 1=1".
            StringBuilder vsbWhere = new StringBuilder("");
            switch (BaseOp.Datarang)
            {
                case "All":
                    break;
                case "MyDept":
                    vsbWhere.Append(" and Deptgid = ");
                    vsbWhere.Append(BaseOp.Deptid);
                    break;
                case "MyOrg":
                    vsbWhere.Append(" and Orggid = ");
                    vsbWhere.Append(BaseOp.Orgid);
                    break;
                case "Self":
                    vsbWhere.Append(" and Operatesid = ");
                    vsbWhere.Append(BaseOp.Userid);
                    break;

                default:
                    break;
            }
            return vsbWhere.Insert(0, arg_where).ToString();
        }
        /// <summary>
        /// 查询表体显示SQL
        /// </summary>

        public DataTable RetrieveList(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // "where 1=1" lets every appended condition start with "and".
            vsbsql.Append(@"SELECT * FROM VW_Sd_WhsCheck_M where 1=1");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("  Order by WhsCheckDate desc");

            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }
        /// <summary>
        /// 表头和表体显示
        /// </summary>
        public DataSet RetrieveRow(long Arg_WhsCheck_MID)
        {
            // One batch with two SELECT statements: the header from the view first, then the
            // detail rows sorted by PdCode. SaveData treats Tables[0] as the header and Tables[1]
            // as the detail, so this order must stay.
            StringBuilder vsbsql = new StringBuilder();
            vsbsql.Append(@"SELECT * FROM VW_Sd_WhsCheck_M");
            vsbsql.Append(@" WHERE WhsCheck_Mid=");
            vsbsql.Append(Arg_WhsCheck_MID);
            vsbsql.Append(@" SELECT * FROM Sd_WhsCheck_D");
            vsbsql.Append(@" WHERE WhsCheck_Mid=");
            vsbsql.Append(Arg_WhsCheck_MID);
            vsbsql.Append(@" order by PdCode");
            return BaseOp.ReturnDataSet(vsbsql.ToString());
        }
        #endregion

        #region //保存函数_保存成功后调用
        /// <summary>
        /// 删除盘点单
        /// </summary>
        public int DelBill(long arg_WhsCheck_Mid)
        {
            //删除表体数据
            StringBuilder vsbsql = new StringBuilder();
            // Detail rows are deleted before the header, in the same batch, so no detail row is
            // left pointing at a removed header.
            vsbsql.Append(@"delete  FROM Sd_WhsCheck_D");
            vsbsql.Append(@" WHERE WhsCheck_Mid=");
            vsbsql.Append(arg_WhsCheck_Mid);
            //删除表头数据
            vsbsql.Append(@" delete  FROM Sd_WhsCheck_M");
            vsbsql.Append(@" WHERE WhsCheck_Mid=");
            vsbsql.Append(arg_WhsCheck_Mid);
            return BaseOp.ExcSql(vsbsql.ToString());
        }
        /// <summary>
        /// 保存表头数据
        /// </summary>
        public int SaveData(DataSet Arg_Set)
        {
            //创建当前表状态的Sql命令
            StringBuilder vsbsql = new StringBuilder();
            int vint = 0;
            // The header SQL goes before the detail SQL. Table 0 maps to Sd_WhsCheck_M and table 1
            // to Sd_WhsCheck_D, keyed on their ID columns.
            vsbsql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "Sd_WhsCheck_M", "WhsCheck_Mid"));
            vsbsql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "Sd_WhsCheck_D", "WhsCheck_Did"));
            // If neither table produces any SQL, nothing runs and 0 is returned.
            if (vsbsql.Length > 0)
            {
                try
                {
                    vint = BaseOp.ExcSql(vsbsql.ToString());
                    // Changes are accepted only when a positive count comes back. AcceptChanges
                    // resets the row states, so the same edits are not sent again on the next
                    // save.
                    if (vint > 0)
                    {
                        Arg_Set.AcceptChanges();
                        BaseOp.OpenSaved();
                    }
                }
                catch (Exception)
                {
                    // Any exception from running the SQL, accepting the changes or calling
                    // OpenSaved gives -1. So the result is -1 on error, 0 when nothing ran or
                    // nothing was affected, and otherwise the count from ExcSql.
                    vint = -1;
                }
            }
            return vint;
    }
        #endregion
        #region //增行函数
        /// <summary>
        /// 添加出库盘点记录，从源表ArvSet中，根据源表的ID，选择出，存入ArvTable
        /// </summary>
        /// <param name="Arg_FromRow">源表</param>
        /// <param name="Arg_ToRow">将要传到目的表格的行</param>
        public void SetOutPdItem(DataRow Arg_FromRow, DataRow Arg_ToRow)
        {
            // Copies the product and stock fields of one stock row into a detail row. Pdid also
            // takes the PdGid value.
            Arg_ToRow["PdGid"] = Arg_FromRow["PdGid"];
            Arg_ToRow["Pdid"] = Arg_FromRow["PdGid"];
            // WhsCheck_Did is set to StoreGid here, but AddOutPd then overwrites it with a newly
            // allocated ID.
            Arg_ToRow["WhsCheck_Did"] = Arg_FromRow["StoreGid"];
            Arg_ToRow["StoreGid"] = Arg_FromRow["StoreGid"];
            Arg_ToRow["PdCode"] = Arg_FromRow["PdCode"];
            Arg_ToRow["PdName"] = Arg_FromRow["PdName"];
            Arg_ToRow["PdModel"] = Arg_FromRow["PdModel"];
            Arg_ToRow["Status"] = "1";
            Arg_ToRow["Reissue"] = Arg_FromRow["Reissue"];
            Arg_ToRow["MatCh"] = Arg_FromRow["Match"];
            Arg_ToRow["RegionQty"] = Arg_FromRow["RegionQty"];
            Arg_ToRow["PackunitHs"] = Arg_FromRow["PackunitHs"];
            Arg_ToRow["HsName"] = Arg_FromRow["HsName"];
            Arg_ToRow["MatType"] = Arg_FromRow["MatType"];
            Arg_ToRow["Lockqty"] = Arg_FromRow["Lockqty"];
        }

        /// <summary>
        /// 添加出库盘点记录，从源表ArvSet中，根据源表的PdGid，选择出字段并存入ArvTable中
        /// </summary>
        /// <param name="arg_WhsCheck_Mid">盘点单表头ID</param>
        /// <param name="Arg_Table">目标表</param>
        /// <param name="Arg_SelectRow">源表中选中的行</param>
        public int AddOutPd(string arg_WhsCheck_Mid,DataTable Arg_Table, DataRow[] Arg_SelectRow)
        {
            // Adds one detail row per selected stock row whose StoreGid is not in the table yet
            // and returns how many were added. For example, 3 selected rows of which 1 is already
            // present returns 2.
            int vint = 0;
            DataRow vdr = null;
            DataRow[] vArr = null;
            long vMID = 0;
            foreach (DataRow SelectRow in Arg_SelectRow)
            {
                // StoreGid is placed in single quotes inside a DataTable.Select filter, so it is
                // compared as text.
                vArr = Arg_Table.Select("StoreGid='" + SelectRow["StoreGid"].ToString() + "'");
                if (vArr.Length == 0)
                {
                    // Each new detail row gets its own ID from BaseOp.GetTableId before it is
                    // filled.
                    vMID = BaseOp.GetTableId("Sd_WhsCheck_D");
                    vdr = Arg_Table.NewRow();
                    SetOutPdItem(SelectRow, vdr);
                            // The header ID arrives as a string and is stored as the row's
                            // WhsCheck_Mid.
                            vdr["WhsCheck_Mid"] =arg_WhsCheck_Mid;
                    vdr["WhsCheck_Did"] = vMID;
                    Arg_Table.Rows.Add(vdr);
                    vint++;
                }
            }
            return vint;
        }
        #endregion
        #region 取盘点药品表数据
        /// <summary>
        /// 查询药品表，返回DataTable
        /// </summary>
        public DataTable SelectPdList(string arg_where)
        {
            // Returns at most 20 stock rows. arg_where comes right after the last join, where the
            // query has no WHERE yet, so it must be empty or begin with "where". The columns match
            // what SetOutPdItem reads. StoreType holds the type name and StoreTypeid holds the
            // stock row's own type value.
            string SQLstr = @"Select top 20 StoreGid,st.PdGid,PdCode,PdName,PdModel,PdSpace,st.Matbatch,st.ProductionDate,st.PdsnoContact,s.StoreType,st.StoreType as StoreTypeid, 
st.PdsnoNaiLong,st.Reissue,st.Match,st.Pdunitid,Un.PdUnitName,Un.HsName,st.PackunitHs,st.RegionQty,st.MatType,st.Lockqty
from Sd_Pdstore_D st 
inner join Bas_Product T on st.Pdgid=T.PdGid
left join UcStoreType s on st.StoreType=s.StoreTypeGid
left join Bas_PdUnit Un on Un.PdUnitGid=T.PdUnitid" + arg_where + " Order by PdCode";
            return BaseOp.ReturnDataTable(SQLstr);
        }
        #endregion

        #region 打印函数
        /// <summary>
        /// 取库存盘点单的打印数据
        /// </summary>
        /// <param name="arg_StoreID"></param>
        public DataSet BillPrint(long arg_StoreID)
        {
            // Returns only the header row for printing. The ID is appended as a number.
            return BaseOp.ReturnDataSet(@"SELECT * FROM Sd_WhsCheck_M WHERE WhsCheck_Mid=" + arg_StoreID);
        }
        #endregion

        #region //批量更新会计编码及其他信息
        /// <summary>
        /// 更新盘点明细的物料及表头信息
        /// </summary>
        public int UpDataWhs(long arg_WhsCheck_Mid)
        {
            StringBuilder vsbSQL = new StringBuilder();
            // Copies header fields (project, warehouse, department, organisation and others) and
            // product master fields into every detail row of the bill. WhsCheck_MSid also receives
            // the header ID. Detail rows with no matching Bas_product row are left unchanged
            // because of the inner join. Returns the result of ExcSql.
            vsbSQL.Append("update SD_WHSCHECK_D SET  WhsCheck_Mid=B.WhsCheck_Mid, WhsCheck_MSid=B.WhsCheck_Mid, "
                + "  Projgid=B.Projgid, Whsid=B.Whsid, DeptGid=B.DeptGid, Deptgidlid=B.Deptgidlid, OrgGid=B.OrgGid, "
                + "Solegid=B.Solegid, StoreType=Bas_product.StoreType, Productmodel=Bas_product.ProductModel, "
                + "Pdsn=Bas_product.Pdsn, Pdspace=Bas_product.PdSpace, Unitpscoef=Bas_product.UnitpsCoef, "
                + "Storagetmpcon=Bas_product.StorageTmpcon, Validdays=Bas_product.ValidDays, PdType=Bas_product.PdType, "
                + "MatType=Bas_product.MatType, MedType=Bas_product.MedType FROM SD_WHSCHECK_D  INNER JOIN Sd_WhsCheck_M as B "
                + "On B.WhsCheck_Mid =SD_WHSCHECK_D.WhsCheck_Mid INNER JOIN bas_product On bas_product.pdgid =SD_WHSCHECK_D.pdgid "
                + "WHERE SD_WHSCHECK_D.WhsCheck_Mid =" + arg_WhsCheck_Mid);
            return BaseOp.ExcSql(vsbSQL.ToString());
        }
        #endregion

        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL string: O'Neil
            // becomes O''Neil. null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
