/*
 * Builds SQL text for reviewing receivable and payable fee bills and runs it through
 * BaseClient.BaseOp. It reads summary and detail rows, checks several tables for approval or
 * status rows, inserts and deletes approval rows, and deletes bills. Read queries get row filters
 * from CreateWhere, which combines the operator's data range with the permission tables cached in
 * BaseClient.GetBaseData (carrier, port, store type). Detail rows carry a tabname column, and
 * isApprove, Approve, NotApprove and MulDel switch on that same value. Approve calls isApprove
 * first and returns -1 without writing when an approval row already exists.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace JobLogic
{
    public class OparateFeeAuditing
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// ab'c becomes ab''c; null is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region <<生成SQL WHERE >>语句
        /// <summary>
        /// Returns arg_where followed by filters that each begin with " and ", so the query must
        /// already contain a WHERE clause, either in arg_where or before it. The query must also
        /// use the aliases H and GA. Datarang "0" limits rows to the operator's user id, "1" and
        /// "2" both limit them to the org id, "3" to the dept id, and any other value adds no range
        /// filter. For example, Datarang "3" with Deptid 5 and arg_where " where 1=1" gives " where
        /// 1=1 and H.Deptid = 5", plus any permission subqueries.
        /// </summary>
        private string CreateWhere(string arg_where)
        {

            StringBuilder sbWhere = new StringBuilder("");
            switch (BaseClient.BaseOp.Datarang)
            {
                case "0":
                    sbWhere.Append(" and H.Userid = " + BaseClient.BaseOp.Userid);
                    break;
                case "1":
                    sbWhere.Append(" and H.Orgid = " + BaseClient.BaseOp.Orgid);
                    break;
                case "2":
                    sbWhere.Append(" and H.Orgid = " + BaseClient.BaseOp.Orgid);
                    break;
                case "3":
                    sbWhere.Append(" and H.Deptid = " + BaseClient.BaseOp.Deptid);
                    break;
                default:
                    break;
            }
            // A permission subquery is added only when the operator's cached table for that
            // dimension has rows; an empty table means no restriction on that dimension.
            if (BaseClient.GetBaseData.UserCs.Rows.Count > 0)
            {
                sbWhere.Append(" and H.CarrierID in(select C.CarrierID FROM SYUSERCS C  WHERE C.Userid=" + BaseClient.BaseOp.Userid + ")");
            }
            if (BaseClient.GetBaseData.UserPort.Rows.Count > 0)
            {
                // GA must be GTMAIN joined by the calling query, since the port permission is
                // checked against its UPort.
                sbWhere.Append(" and GA.UPort in(select C.Port FROM SYUSERPORT C  WHERE C.Userid=" + BaseClient.BaseOp.Userid + ")");
            }
            if (BaseClient.GetBaseData.UserStoretype.Rows.Count > 0)
            {
                sbWhere.Append(" and H.Storetype in(select C.Storetype FROM SYUSERSTORETYPE C  WHERE C.Userid=" + BaseClient.BaseOp.Userid + ")");
            }

            // Inserting at position 0 puts the caller's condition, which may contain the WHERE
            // keyword, before the appended filters.
            return sbWhere.Insert(0, arg_where).ToString();
        }
        #endregion

        #region >>生成SQL WHERE数据权限
        /// <summary>
        /// Applies the same data-range switch as CreateWhere but none of the permission-table
        /// subqueries.
        /// </summary>
        private string DatarangWhere(string arg_where)
        {
            StringBuilder sbWhere = new StringBuilder("");
            switch (BaseClient.BaseOp.Datarang)
            {
                case "0":
                    sbWhere.Append(" and H.Userid = " + BaseClient.BaseOp.Userid);
                    break;
                case "1":
                    sbWhere.Append(" and H.Orgid = " + BaseClient.BaseOp.Orgid);
                    break;
                case "2":
                    sbWhere.Append(" and H.Orgid = " + BaseClient.BaseOp.Orgid);
                    break;
                case "3":
                    sbWhere.Append(" and H.Deptid = " + BaseClient.BaseOp.Deptid);
                    break;
                default:
                    break;
            }
            return sbWhere.Insert(0, arg_where).ToString();
        }
        #endregion

        #region>>检索SQL语句
        /// <summary>
        /// Returns two rows joined by union all: the summed receivable amount and the summed
        /// payable amount. Both halves list the same columns, with zero or empty placeholders, so
        /// the union is valid. An aggregate without GROUP BY still yields one row per half when
        /// nothing matches, with a NULL Amount.
        /// </summary>
        public DataSet RetrieveRow()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" select '应收费用' Cost,Sum(AM.RecAmount) as Amount,Sum(AM.RecAmount)  TotalAmount, ");
            sb.Append(" 0 Approved,0 NotApproved,0 isApproved,0 No,'' tabname from ReceivableManageBill H  ");
            sb.Append(" Inner Join GTMAIN AS GA ON H.TrackID = GA.TrackID  ");
            // The header H is joined to the same table again as AM on BllNo, so amounts are summed
            // over every pairing of bills that share a BllNo.
            sb.Append(" inner join ReceivableManageBill AM on H.BllNo=AM.BllNo ");
            // CreateWhere gets an empty string because "where 1=1" is already written here for its
            // " and ..." filters to follow.
            sb.Append(" where 1=1 " + CreateWhere("") + " and H.Bllflag='1' and H.Bchflag<>'3' and H.VoidFlag='{0}' ");
            sb.Append(" union all ");
            sb.Append(" select '应付费用' Cost,Sum(AM.PayAmount) Amount,Sum(AM.PayAmount) as TotalAmount, ");
            sb.Append(" 0 Approved,0 NotApproved,0 isApproved,0 No,'' tabname from PayableManageBill H  ");
            sb.Append(" Inner Join GTMAIN AS GA ON H.TrackID = GA.TrackID  ");
            sb.Append(" inner join PayableManageBill AM on H.BllNo=AM.BllNo ");
            sb.Append(" where 1=1 " + CreateWhere("") + " and H.Bllflag='1' and H.Bchflag<>'3' and H.VoidFlag='{0}' ");
            // The {0} marker in both VoidFlag conditions is replaced with the literal 0 before the
            // query runs.
            return BaseClient.BaseOp.ReturnDataSet(sb.ToString().Replace("{0}", "0"));
        }
        #endregion

        #region >>根据Form提交检索SQL
        /// <summary>
        /// Returns detail rows for the table named by arg_tabname. No WHERE keyword is written
        /// here, so arg_where must start with it. Any other table name leaves the builder empty,
        /// and an empty string is passed to ReturnDataSet. Each row's tabname column repeats the
        /// table name so the approval methods can be called with it.
        /// </summary>
        public DataSet RetrieveRow(string arg_tabname, string arg_where)
        {
            StringBuilder sb = new StringBuilder("");
            switch (arg_tabname)
            {
                case ("ReceivableManageBill"):
                    sb.Append(" select H.ID,'应收费用' Cost, H.TrackID,H.ShipName,H.VoyNo,GA.UPort Port,GA.DPort Pod,H.CarrierID,  ");
                    sb.Append(" H.Bllflag,H.VoidFlag,H.Chkflag,H.No,'ReceivableManageBill' tabname,H.Exrate, ");
                    sb.Append(" AM.RecAmount Amount ");
                    sb.Append("  from ReceivableManageBill H  ");
                    sb.Append(" Inner Join GTMAIN AS GA ON H.TrackID = GA.TrackID  ");
                    sb.Append(" inner join ReceivableManageBill AM on H.BllNo=AM.BllNo   ");
                    sb.Append(CreateWhere(arg_where));
                    sb.Append(" and H.Bllflag='1' and H.Bchflag<>'3' and H.VoidFlag='{0}' ");
                    break;
                case ("PayableManageBill"):
                    sb.Append(" select H.ID,'应付费用' Cost, H.TrackID,H.ShipName,H.VoyNo,GA.UPort Port,GA.DPort Pod,H.CarrierID,  ");
                    sb.Append(" H.Bllflag,H.VoidFlag,H.Chkflag,H.No,'PayableManageBill' tabname,H.Exrate, ");
                    sb.Append(" AM.PayAmount Amount ");
                    sb.Append("  from PayableManageBill H  ");
                    sb.Append(" Inner Join GTMAIN AS GA ON H.TrackID = GA.TrackID  ");
                    sb.Append(" inner join PayableManageBill AM on H.BllNo=AM.BllNo   ");
                    sb.Append(CreateWhere(arg_where));
                    sb.Append(" and H.Bllflag='1' and H.Bchflag<>'3' and H.VoidFlag='{0}' ");
                    break;
                default:
                    sb.Append("");
                    break;
            }
            return BaseClient.BaseOp.ReturnDataSet(sb.ToString().Replace("{0}", "0"));
        }
        #endregion

        #region>>审核Form和行是否审批checkBox事先选中
        /// <summary>
        /// Returns true when at least one ChkSheet row of type 出重车 has this TableID. Here the id is
        /// compared as a quoted string. int.Parse throws if ReturnValu returns text that is not an
        /// integer.
        /// </summary>
        public bool HasActiveRecord(long arg_tableid)//实况是否审批
        {
            int count = int.Parse(BaseClient.BaseOp.ReturnValu("select count(*) FROM ChkSheet WHERE BllType ='出重车' and TableID ='" + arg_tableid + "'"));

            if (count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same count test as HasActiveRecord but for BllType 箱态, with the TableID compared
        /// unquoted.
        /// </summary>
        public bool HasMatchingEntry(long arg_tableid)//出重车是否审批
        {
            string sql = "select count(*) FROM ChkSheet WHERE BllType ='箱态' and TableID =" + arg_tableid;
            int count = int.Parse(BaseClient.BaseOp.ReturnValu(sql));

            if (count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when AgtVRImage has a row for this TableID with the given credence type and Status
        /// 结束; the credence type is quote-escaped first.
        /// </summary>
        public bool isEend(long arg_tableid, string arg_Credencetype)//EVENT结束
        {
            int count = int.Parse(BaseClient.BaseOp.ReturnValu("select count(*) FROM AgtVRImage WHERE TableID = " + arg_tableid + " AND CredenceType = '" + EscapeSql(arg_Credencetype) + "' AND Status='结束' "));
            if (count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns a count, not a flag. For the two main bill tables it counts approval rows keyed
        /// by BxID. For the "Other" names it counts bill rows with ApproveHgh '1', because their
        /// approval is stored on the bill itself. An unknown name sends an empty string to
        /// ReturnValu, and that result still goes through int.Parse.
        /// </summary>
        public int isApprove(string arg_tabname, long arg_tableid)//审批
        {
            string sql = "";
            switch (arg_tabname)
            {
                case ("ReceivableManageBill"):
                    sql = "select count(*) cs FROM ReceivableManageBillAP WHERE BxID=" + arg_tableid + " ";
                    break;
                case ("PayableManageBill"):
                    sql = "select count(*) cs FROM PayableManageBillAP WHERE BxID=" + arg_tableid + " ";
                    break;
                case ("ReceivableOther"):
                    sql = "select count(*) cs FROM ReceivableManageBill WHERE ApproveHgh='1' and ID=" + arg_tableid + " ";
                    break;
                case ("PayableOther"):
                    sql = "select count(*) cs FROM PayableManageBill WHERE ApproveHgh='1' and ID=" + arg_tableid + " ";
                    break;
                default:
                    sql = "";
                    break;
            }

            return int.Parse(BaseClient.BaseOp.ReturnValu(sql));
        }
        /// <summary>
        /// Returns ActMan from the receivable approval row with the highest ID for this bill, that
        /// is, the latest approver.
        /// </summary>
        public string isApprove(long arg_tableid)
        {
            string sql = "select top 1 ActMan FROM ReceivableManageBillAP WHERE BxID =" + arg_tableid + "  order by ID desc";
            return BaseClient.BaseOp.ReturnValu(sql);
        }
        #endregion

        #region >>审批/取消审批及删除多条记录SQL
        /// <summary>
        /// Returns -1 when isApprove already counts an approval. Otherwise it returns the ExcSql
        /// result of an insert that copies the bill's ID, BllNo, CostName, Amount and RCardCode
        /// into an approval row stamped with the server time. Only ReceivableManageBill builds a
        /// statement; any other name leaves sql empty.
        /// </summary>
        public int Approve(string arg_tabname, long arg_tableid)
        {

            if (isApprove(arg_tabname, arg_tableid) > 0)
            {
                return -1;
            }
            else
            {
                string sql = "";

                switch (arg_tabname)
                {
                    case ("ReceivableManageBill"):
                        sql = "insert into ReceivableManageBillAP " +
                       "(BxID,BllNo,BllType,Describe,Amount,Name,ActDate,Approve) " +
                       "select ID,BllNo,'ReceivableManageBill',CostName,Amount,RCardCode,getdate(),'审核通过' from ReceivableManageBill where ID=" + arg_tableid;
                        break;
                    default:
                        sql = "";
                        break;
                }


                return BaseClient.BaseOp.ExcSql(sql);
            }
        }

        /// <summary>
        /// Deletes every approval row for the bill, after which isApprove returns 0 and Approve
        /// will insert again.
        /// </summary>
        public int NotApprove(string arg_tabname, long arg_tableid)
        {
            string sql = "";

            switch (arg_tabname)
            {
                case ("ReceivableManageBill"):
                    sql = "delete FROM ReceivableManageBillAP WHERE BxID =" + arg_tableid.ToString();
                    break;
                default:
                    sql = "";
                    break;
            }
            return BaseClient.BaseOp.ExcSql(sql);
        }

        /// <summary>
        /// For the two main tables, approval rows are deleted before the bill in one two-statement
        /// batch. For the "Other" names only the bill row is deleted, since their approval is a
        /// column on that row.
        /// </summary>
        public int MulDel(string arg_tabname, long arg_tableid)
        {
            string sql = "";

            switch (arg_tabname)
            {
                case ("ReceivableManageBill"):
                    sql = "DELETE  ReceivableManageBillAP WHERE BxID =" + arg_tableid.ToString();
                    sql = sql + " DELETE  ReceivableManageBill WHERE ID =" + arg_tableid.ToString();
                    break;
                case ("PayableManageBill"):
                    sql = "DELETE  PayableManageBillAP WHERE BxID =" + arg_tableid.ToString();
                    sql = sql + " DELETE  PayableManageBill WHERE ID =" + arg_tableid.ToString();
                    break;
                case ("ReceivableOther"):
                    sql = "DELETE  ReceivableManageBill WHERE ID =" + arg_tableid.ToString();
                    break;
                case ("PayableOther"):
                    sql = "DELETE PayableManageBill WHERE ID =" + arg_tableid.ToString();
                    break;
                default:
                    sql = "";
                    break;
            }
            return BaseClient.BaseOp.ExcSql(sql);
        }

        /// <summary>
        /// Resets the 冲箱单操作 image row for this TableID. Status becomes a text with the operator's
        /// escaped username embedded, and Note and SubTime are emptied.
        /// </summary>
        public int ClearRow(long arg_tableid)
        {
            string sql = " update AgtVRImage set Status='被" + EscapeSql(BaseClient.BaseOp.Username) + "取消',Note='',SubTime='' WHERE CredenceType='冲箱单操作' AND TableID=" + arg_tableid;
            return BaseClient.BaseOp.ExcSql(sql);
        }
        #endregion
    }
}
