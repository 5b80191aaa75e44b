/*
 * Computes fee rows for a store record and writes them to the zt_retailfee table. ComputeFee is
 * the entry point: it checks whether a retail store may be billed, loads fee definitions with
 * GetFeeName, and passes them to Getfeeamt, which asks CallCommonService for each fee's amount.
 * Getfeeamt adds a row to the caller's table for a fee the store does not have yet, and updates
 * and saves an existing row at once. SaveFeeData then writes the new rows. All query text comes
 * from decrypted templates filled through SqlText.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using BaseClient;
using BaseClient.Data.DataAccess;
using BaseClient.Data.BaseAccess.CallService;

namespace StoreLogic
{
    public class OparateFee
    {
        //查询费用名及其他信息
        public DataTable GetFeeName(string stype, string csid, string feetype)
        {
            // The decrypted template has placeholders that string.Format fills in this order:
            // csid, the organisation id, feetype and stype.
            string sql = AES.AESDecrypt("ryDAcRooE4NPxCW3hVh+8A==");
            sql = string.Format(sql, SqlText(csid), BaseOp.Orgid, SqlText(feetype), SqlText(stype));            
            return BaseOp.ReturnDataTable(sql);
        }

        /// <summary>
        /// For each fee definition, builds a new row in feetable or updates the stored row. New
        /// rows are only added to feetable here and are written later by the caller through
        /// SaveFeeData. Updated existing rows are saved right away. csid and storeid must parse as
        /// long, or long.Parse throws.
        /// </summary>
        public void Getfeeamt(DataTable FeeNametable, DataTable feetable, string csid, string storeid, string feetype)
        {
            CallCommonService ccs = new CallCommonService();
            foreach (DataRow dr in FeeNametable.Rows)
            {
                string feeid = dr["CFeesNameNo"].ToString();
                string feename = dr["CFeesName"].ToString();
                string isdefault = dr["CIsDefault"].ToString();
                string celrule = dr["CELRule"].ToString();

                // Definitions whose CELRule contains "@H" are skipped and get no amount lookup.
                if (!celrule.Contains("@H"))
                {
                    DataTable amttable = ccs.GetFeeAmt(long.Parse(csid), long.Parse(storeid), feetype, feeid).Tables[0];
                    if (amttable.Rows.Count > 0)
                    {
                        // A DBNull amount counts as 0, so it is skipped like a zero or negative
                        // amount. For example, null becomes 0 and is ignored, while 12.5 goes on
                        // to be recorded.
                        decimal famt = amttable.Rows[0]["CFactAmt"] == DBNull.Value ? 0 : decimal.Parse(amttable.Rows[0]["CFactAmt"].ToString());
                        if (famt > 0)
                        {
                            // The csid argument is accepted but the lookup matches only store, fee
                            // and fee type.
                            DataTable savedfee = IsExistSFeeName(storeid, csid, feeid, feetype);
                            if (savedfee.Rows.Count == 0)
                            {
                                // Loads the store record. Its first row supplies CCarAccountID and
                                // CContactsNo below, so the query must return at least one row.
                                string sql = AES.AESDecrypt("zt1NTggrgX8j7vTDcecodBY7X4JzCK7C") + storeid;
                                DataTable table = BaseOp.ReturnDataTable(sql);

                                DataRow saverow = feetable.NewRow();
                                // The row is attached to the table before its fields are set, so
                                // it stays in the Added state and ends up as an insert when
                                // SaveFeeData runs.
                                feetable.Rows.Add(saverow);
                                // A new key for zt_retailfee is taken from BaseOp.GetTableId for
                                // each inserted row.
                                saverow["CFeesDetailNo"] = BaseOp.GetTableId("zt_retailfee");
                                saverow["CFeesNameNo"] = feeid;
                                saverow["CCarPrice"] = amttable.Rows[0]["CCarPrice"];
                                saverow["CAccPrice"] = amttable.Rows[0]["CAccPrice"];
                                saverow["CTotalPrice"] = amttable.Rows[0]["CTotalPrice"];
                                saverow["CFactAmt"] = amttable.Rows[0]["CFactAmt"];
                                saverow["CRealAmt"] = amttable.Rows[0]["CFactAmt"];
                                saverow["CCarIDFree"] = amttable.Rows[0]["CCarIDFree"];
                                saverow["CAccIDFree"] = amttable.Rows[0]["CAccIDFree"];
                                saverow["CPreFees"] = amttable.Rows[0]["CPreFees"];
                                saverow["CPID"] = amttable.Rows[0]["CPID"];
                                saverow["CBilling"] = amttable.Rows[0]["CBilling"];
                                saverow["CDifferPrice"] = amttable.Rows[0]["CDifferPrice"];
                                saverow["CCarID"] = feename;
                                saverow["CAccID"] = isdefault;
                                saverow["CStoreDetailNo"] = storeid;
                                saverow["CDiscountAmt"] = 0;
                                saverow["CPlaygTypeSign"] = feetype;
                                saverow["CCarAccountID"] = table.Rows[0]["CCarAccountID"];
                                saverow["CSouceModel"] = BaseOp.Orgid;
                                saverow["CContactsNo"] = table.Rows[0]["CContactsNo"];
                                saverow["CMemberID"] = Info.s_Pgtype;
                                saverow["CSource"] = Info.s_ZTAddNew;
                                saverow["CQuan"] = "1";
                                saverow["CToken"] = "0";
                                // Only fee type "1" marks the new row Info.y. Every other type
                                // gets Info.n.
                                if (feetype == "1")
                                {
                                    saverow["CIsDefault"] = Info.y;
                                }
                                else
                                {
                                    saverow["CIsDefault"] = Info.n;
                                }
                                saverow["CContactsName"] = Info.s_Pgtype;
                                saverow["CCreatTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            else
                            {
                                // An existing row is refreshed only when its CIsDefault flag fits
                                // the fee type and it is not yet billed. When feetype equals
                                // Info.s_Pgtype, the flag must be Info.n. For any other type, the
                                // flag must be Info.y.
                                Boolean isexist = false;
                                string isschcgflag = savedfee.Rows[0]["CIsDefault"].ToString();
                                string scelflag = savedfee.Rows[0]["CBilling"].ToString();
                                if (feetype == Info.s_Pgtype)
                                {
                                    if (isschcgflag == Info.n) isexist = true;
                                }
                                else
                                {
                                    if (isschcgflag == Info.y) isexist = true;
                                }
                                // Rows whose CBilling equals Info.s_Biilinged are never changed
                                // here.
                                if (isexist && scelflag != Info.s_Biilinged)
                                {
                                    savedfee.Rows[0]["CCarID"] = feename;
                                    savedfee.Rows[0]["CAccID"] = isdefault;
                                    savedfee.Rows[0]["CCarIDFree"] = amttable.Rows[0]["CCarIDFree"];
                                    savedfee.Rows[0]["CCarPrice"] = amttable.Rows[0]["CCarPrice"];
                                    savedfee.Rows[0]["CTotalPrice"] = amttable.Rows[0]["CTotalPrice"];
                                    savedfee.Rows[0]["CFactAmt"] = amttable.Rows[0]["CFactAmt"];
                                    savedfee.Rows[0]["CRealAmt"] = amttable.Rows[0]["CFactAmt"];
                                    // The modified row is saved on its own, separately from the
                                    // new rows collected in feetable.
                                    SaveFeeData(savedfee);
                                }
                            }
                        }
                    }
                }
            }
        }
        //得到已计算的费用
        public DataTable IsExistSFeeName(string storeid, string csid, string feename, string feetype)
        {
            // Placeholders are filled with storeid, the fee number and the fee type. csid is not
            // used in this overload.
            string sql = AES.AESDecrypt("wpO9WwLC9f8IH7x2BnuVOMVA86XenQ2j");
            sql = string.Format(sql, SqlText(storeid), SqlText(feename), SqlText(feetype));
            return BaseOp.ReturnDataTable(sql);

        }
        /// <summary>
        /// Returns the number of affected rows, or 0 when there is nothing to save.
        /// </summary>
        public int SaveFeeData(DataTable Arg_table)
        {
            int result = 0;
            // The statement text is produced from the table's rows for zt_retailfee, using
            // CFeesDetailNo as the key column.
            string sql = BaseOp.ReturnSaveSql(Arg_table, "zt_retailfee", "CFeesDetailNo");
            if (sql.Length > 0)
            {
                result = BaseOp.ExcSql(sql);
                // AcceptChanges runs only after a positive result. If nothing was affected, the
                // pending changes stay and will be offered again on the next save.
                if (result > 0) Arg_table.AcceptChanges();
            }
            return result;
        }
        /// 初始化收费TABLE
        private void IniFee_D(DataTable arg_table)
        {
            // Defines the columns that Getfeeamt writes. A table passed to the DataTable overload
            // of ComputeFee needs the same column names, because writing to a missing column
            // throws.
            arg_table.Columns.Add("CStoreDetailNo", System.Type.GetType("System.Decimal")); //商店编码
            arg_table.Columns.Add("CDiscountAmt", System.Type.GetType("System.Decimal")); //优惠金额
            arg_table.Columns.Add("CMemberID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CPlaygTypeSign", System.Type.GetType("System.String")); //类型1、应收项（整体折扣）2、独立项
            arg_table.Columns.Add("CContactsName", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CCreatTime", System.Type.GetType("System.DateTime")); //创建时间
            arg_table.Columns.Add("CFeesDetailNo", System.Type.GetType("System.Int64")); //编码
            arg_table.Columns.Add("CSouceModel", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("CCarID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CCarAccountID", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("CCarPrice", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CTotalPrice", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CFactAmt", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CPrice", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CCarIDFree", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CRealAmt", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CQuan", System.Type.GetType("System.Double"));
            arg_table.Columns.Add("CFeesNameNo", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CAccPrice", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CPID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CAccIDFree", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CPreFees", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CDifferPrice", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CAccID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CContactsNo", System.Type.GetType("System.String")); //客户号
            arg_table.Columns.Add("CIsDefault", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CSource", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CToken", System.Type.GetType("System.String"));
            arg_table.Columns.Add("CBilling", System.Type.GetType("System.String"));
        }

        /// 获取订单费用信息
        public void ComputeFee(long arg_csid, long arg_storID, string stype,string arg_feetype)
        {
            // For retail records, the store is checked first. When the looked-up value equals
            // Info.s_False, no fees are computed or saved.
            if (stype == Info.s_Retail)
            {
                string csplanid = BaseOp.ReturnValu(Info.s_StoreFillIn + arg_storID);
                if (csplanid == Info.s_False)
                {
                    return;
                } 
            }
            //更新该门店的费用
            DataTable f_table = new DataTable();
            IniFee_D(f_table);
            DataTable FeeName = GetFeeName(stype, arg_csid.ToString(), arg_feetype);
            Getfeeamt(FeeName, f_table, arg_csid.ToString(), arg_storID.ToString(), arg_feetype);
            SaveFeeData(f_table);

        }      
        /// <summary>
        /// Works like the other overload but collects new rows in the caller's table. Any pending
        /// rows already in that table are saved together with them.
        /// </summary>
        public void ComputeFee(DataTable Fee,long arg_csid, long arg_storID, string stype, string arg_feetype)
        {
            if (stype == Info.s_Retail)
            {
                string csplanid = BaseOp.ReturnValu(Info.s_StoreFillIn + arg_storID);
                if (csplanid == Info.s_False)
                {
                    return;
                }              
            }
            //更新该门店的费用
            
            DataTable FeeName = GetFeeName(stype, arg_csid.ToString(), arg_feetype);
            Getfeeamt(FeeName, Fee, arg_csid.ToString(), arg_storID.ToString(), arg_feetype);
            SaveFeeData(Fee);
        }

        /// <summary>
        /// Unlike the four-argument overload, this one also filters by store detail id. csid is
        /// received but not placed into the query.
        /// </summary>
        public DataTable IsExistSFeeName(string storeid, string storedetailid, string csid, string feename, string feetype)
        {
            string sql = AES.AESDecrypt("wgF9wc5JJJzgYoPWtRaGgA==");
            sql = string.Format(sql, SqlText(storeid), SqlText(storedetailid), SqlText(feename), SqlText(feetype));
            return BaseOp.ReturnDataTable(sql);
            
        }
        /// <summary>
        /// The where text is inserted between two decrypted query fragments with no escaping. The
        /// caller must supply a complete fragment that fits between them.
        /// </summary>
        public DataTable StatFeeProfit(string arg_fromtype, string arg_where)
        {
            StringBuilder sql = new StringBuilder(AES.AESDecrypt("tVPonJONj1+dRhxEYXKSZwBpgMmzrndn21H6kq2bmVmyDA5eWwp3ULNQ0YK58UlfhlwzR7y6XMCSeZG0uRrSYg=="));
            sql.Append(arg_where);
            sql.Append(AES.AESDecrypt("JZVjrueScsyY1V9P8lCLRCEZ8ap7I/KQ4g3AnuubdCAF1wLbVbJOr7iT40ZrV2x5oKTJiQghMOzPvPdub8WkPaTHIcAJEZ4pKB1pLrOHnpouR4B9BldFdu5P1rK9NBPW"));  
            return BaseOp.ReturnDataTable(sql.ToString());           
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, so O'Neil
        /// becomes O''Neil. A null input returns null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
       
    }
}
