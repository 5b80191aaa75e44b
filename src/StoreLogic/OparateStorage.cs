/*
 * Builds SQL over the View_StorageBill view (alias G) for current, historical and aggregated
 * storage lists, and writes weight, volume and owner updates. Each list query starts with a WHERE
 * clause and then appends CreateWhere's data-range and permission filters. When the ini key
 * Function/NetWeightOn is "1", rows with Status 在库 are excluded. Text values are quote-escaped,
 * and numeric values pass through SqlNumber before being placed in update statements.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace StoreLogic
{
    public class OparateStorage
    {
        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the invariant culture and prints the value back, so only a plain decimal
        /// literal reaches the SQL. For example, "1.5e2" becomes "150". "1,5" or an empty string
        /// throws FormatException, and null throws ArgumentNullException, before any SQL runs.
        /// </summary>
        private static string SqlNumber(string value)
        {
            return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        #region <<生成SQL WHERE >>语句
        /// <summary>
        /// Same range and permission filtering as the fee-auditing version, but against alias G,
        /// with CarrierCode, a station check from SYUSERSTATION when UserWhs has rows, and
        /// StorageType. The output starts with arg_where, and each filter begins with " and ".
        /// </summary>
        private string CreateWhere(string arg_where)
        {

            StringBuilder sbWhere = new StringBuilder("");
            switch (BaseClient.BaseOp.Datarang)
            {
                case "0":
                    sbWhere.Append(" and G.Userid = ");
                    sbWhere.Append(BaseClient.BaseOp.Userid);
                    break;
                case "1":
                    sbWhere.Append(" and G.Orgid = ");
                    sbWhere.Append(BaseClient.BaseOp.Orgid);
                    break;
                case "2":
                    sbWhere.Append(" and G.Orgid = ");
                    sbWhere.Append(BaseClient.BaseOp.Orgid);
                    break;
                case "3":
                    sbWhere.Append(" and G.Deptid = ");
                    sbWhere.Append(BaseClient.BaseOp.Deptid);
                    break;
                default:
                    break;
            }
            if (BaseClient.GetBaseData.UserCs.Rows.Count > 0)
            {
                sbWhere.Append(" and G.CarrierCode in(select C.CarrierID FROM SYUSERCS C  WHERE C.Userid=");
                sbWhere.Append(BaseClient.BaseOp.Userid);
                sbWhere.Append(")");
            }
            if (BaseClient.GetBaseData.UserWhs.Rows.Count > 0)
            {
                sbWhere.Append(" and G.StationCode in(select C.Station FROM SYUSERSTATION C   WHERE C.Userid=");
                sbWhere.Append(BaseClient.BaseOp.Userid);
                sbWhere.Append(")");
            }
            if (BaseClient.GetBaseData.UserStoretype.Rows.Count > 0)
            {
                sbWhere.Append(" and G.StorageType in(select C.Storetype FROM SYUSERSTORETYPE C  WHERE C.Userid=");
                sbWhere.Append(BaseClient.BaseOp.Userid);
                sbWhere.Append(")");
            }

            return sbWhere.Insert(0, arg_where).ToString();
        }
        #endregion

        #region 当前在场=船名（Shipname+voyno） 对应下列五个状态  在场船挂靠泊位 离港
        /// <summary>
        /// Arg_where follows "Where 1=1", so it must begin with " and"; results are ordered by
        /// Svdate, oldest first.
        /// </summary>
        public DataTable StorageList(string Arg_where)
        {
            string NetWeightOn = BaseClient.BaseOp.ReadIniData("Function", "NetWeightOn", "");
            StringBuilder sqlStr = new StringBuilder("Select * From View_StorageBill G Where 1=1");

            if (NetWeightOn == "1")
            {
                sqlStr.Append(" and G.Status<>'在库' ");
            }
            sqlStr.Append(CreateWhere(Arg_where));
            sqlStr.Append(" Order by Svdate asc");
            return BaseClient.BaseOp.ReturnDataTable(sqlStr.ToString());
        }


        #endregion

        #region 联合HISTRACK H CGLIST H.UPort H.DPort以及Gets
        public DataTable HisStorageList(string arg_bgdate, string arg_eddate, string Arg_where)
        {
            string NetWeightOn = BaseClient.BaseOp.ReadIniData("Function", "NetWeightOn", "");
            // Conditions the caller wrote against alias H are rewritten to G so they apply to the
            // view.
            Arg_where = Arg_where.Replace("H.", "G.");
            StringBuilder sqlStr = new StringBuilder();
            // "and G.Adate is not null" and "and 2=2" act as markers. Each is swapped for a lower
            // or upper Adate bound when that date is given, and otherwise stays as a harmless
            // condition.
            sqlStr.Append("Select * From View_StorageBill G Where 1=1 and G.Adate is not null and 2=2 ");
            sqlStr.Append(CreateWhere(Arg_where));
            if (NetWeightOn == "1")
            {
                sqlStr.Append(" and G.Status<>'在库' ");
            }
            sqlStr.Append(" and G.Status = '结束' ");
            // Trim is called directly, so both date arguments must be non-null.
            if (arg_bgdate.Trim() != "")
            {
                sqlStr = sqlStr.Replace("and G.Adate is not null", " and G.Adate>='" + EscapeSql(arg_bgdate) + "'");
            }
            if (arg_eddate.Trim() != "")
            {
                sqlStr = sqlStr.Replace("and 2=2", "and G.Adate<='" + EscapeSql(arg_eddate) + "'");
            }
            return BaseClient.BaseOp.ReturnDataTable(sqlStr.ToString());
        }


        #endregion

        #region>> 全部在场 =在场船（5个状态） + 在运船（3个状态） + 场地船   注意AndWhereStatusValue = SQLForStatus.ReTurnStatusValue()
        /// <summary>
        /// Sums QTY and TEU per station, ship and voyage for the current rows.
        /// </summary>
        public DataTable StorageAmtList(string Arg_where)
        {
            StringBuilder sqlStr = new StringBuilder();

            //规避In(NULL,NULL)错误，动态生成IN
            DataTable dt = BaseClient.BaseOp.ReturnDataTable("select Cmcode from SYUSERCM where Userid=" + BaseClient.BaseOp.Orgid.ToString() + " order by Cmcode");
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    sqlStr.Append(dr["Cmcode"].ToString());
                    sqlStr.Append(",");
                }
            }
            string dtsqlStr = sqlStr.ToString();
            string cmcode = "";
            if (dtsqlStr != "")
            {
                // With Cmcode rows 3 and 7, dtsqlStr is "3,7," (trailing comma kept) and cmcode is
                // ",3,7"; with no rows, both are empty.
                cmcode = ","+dtsqlStr.Substring(0,dtsqlStr.Length-1);
            }
            string NetWeightOn = BaseClient.BaseOp.ReadIniData("Function", "NetWeightOn", "");

            StringBuilder sqlStrTrackM = new StringBuilder("Select G.StationCode,G.ShipName,G.VoyNo,'在场车' StatusName,sum(G.QTY) Amt,sum(G.TEU) TEU From View_StorageBill G Where  1=1 ");
            if (NetWeightOn == "1")
            {
                sqlStrTrackM.Append(" and G.Status<>'在库' ");
            }

            sqlStrTrackM.Append(CreateWhere(Arg_where));
            sqlStrTrackM.Append(" Group by G.StationCode,G.ShipName,G.VoyNo ");

            // dtsqlStr and cmcode fill any {0} or {1} items present in the assembled text, which
            // can come only from Arg_where or the filters.
            string sql = string.Format(sqlStrTrackM.ToString(), dtsqlStr, cmcode);
            return BaseClient.BaseOp.ReturnDataTable(sql);


        }
        #endregion

        #region >> UPDATE  HOUTRACK.Weight
        /// <summary>
        /// Returns the ExcSql result. netweight must parse as a decimal or SqlNumber throws before
        /// the update runs. The format fills {0} with the escaped, quoted track id and {1} with the
        /// number.
        /// </summary>
        public int UpdateStageWeight(string trackid, string netweight)
        {
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.Append("UPDATE HOUTRACK set [Weight]=({1})");
            sqlstr.Append(" WHERE Trackid='{0}'");
            return BaseClient.BaseOp.ExcSql(string.Format(sqlstr.ToString(), EscapeSql(trackid), SqlNumber(netweight)));
        }
        #endregion

        #region >> UPDATE  HOUTRACK.Vol   
        /// <summary>
        /// Same pattern as UpdateStageWeight, writing HOUTRACK.Vol without parentheses around the
        /// number.
        /// </summary>
        public int UpdateStageVol(string trackid, string vol)
        {
            StringBuilder sqlstr = new StringBuilder();
            sqlstr.Append("UPDATE HOUTRACK set [Vol]={1} ");
            sqlstr.Append(" WHERE Trackid='{0}'");
            return BaseClient.BaseOp.ExcSql(string.Format(sqlstr.ToString(), EscapeSql(trackid), SqlNumber(vol)));
        }
        #endregion

        #region >> 仓位转移
        /// <summary>
        /// Sets Owname on the Storage row with this ID using the escaped name; it runs through
        /// ExcStr rather than ExcSql and returns that call's result.
        /// </summary>
        public int ChangeOwname(long arg_ID, string arg_Owname)
        {
            string sqlStr = "Update Storage set Owname='" + EscapeSql(arg_Owname) + "' where ID=" + arg_ID;
            return BaseClient.BaseOp.ExcStr(sqlStr);
        }
        #endregion
    }

}
