/*
 * Builds report queries over current stock, inbound and outbound documents, in/out relations,
 * split costs and storage-day fees, each returned as a DataTable through BaseOp.ReturnDataTable.
 * Most reports add CreateWhere(Arg_where) after their fixed WHERE clause. That puts the caller's
 * condition first, then the session's data-range filter, then per-user limits on customer,
 * warehouse and store type. StorageStat and DaystorageFee instead choose their query by system
 * parameters and append Arg_where directly, without those limits. ComputeDaystorageFee runs a
 * stored procedure and returns nothing.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using BaseClient;
namespace StoreLogic
{
    /// <summary>
    /// 库存统计报表
    /// </summary>
    public class OparateStoreStat
    {
        /// <summary>
        /// Applies the same data-range filter as the stock-check logic, then adds per-user limits.
        /// For example, Datarang "Self", Userid 7 and a non-empty UserWhs give arg_where + " and
        /// Operatesid = 7 And Whsid in (Select WhsGid From Sd_UserWhs Where Status='1' and
        /// UsersGid=7) ".
        /// </summary>
        private string CreateWhere(string arg_where)
        {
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

            // The rows in GetBaseData.UserCs only decide whether the customer limit applies. The
            // subquery itself reads Sd_CusUsers for the current user's active rows, and no
            // customer limit is added when the table is empty.
            if (GetBaseData.UserCs.Rows.Count > 0)
            {
                vsbWhere.Append(" And CusGid in ");
                vsbWhere.Append(" (Select CusGid From  Sd_CusUsers Where Status='1' and UsersGid=");
                vsbWhere.Append(BaseOp.Userid); 
                vsbWhere.Append( ") ");
            }
            // The warehouse limit applies only when GetBaseData.UserWhs has rows, and then uses
            // the user's active rows in Sd_UserWhs.
            if (GetBaseData.UserWhs.Rows.Count > 0)
            {
                vsbWhere.Append(" And Whsid in ");
                vsbWhere.Append(" (Select WhsGid From  Sd_UserWhs Where Status='1' and UsersGid=");
                vsbWhere.Append(BaseOp.Userid);
                vsbWhere.Append(") ");
            }
            // The store-type limit applies only when GetBaseData.UserStoretype has rows, and then
            // filters on the STORETYPEID column.
            if (GetBaseData.UserStoretype.Rows.Count > 0)
            {
                vsbWhere.Append(" And STORETYPEID in ");
                vsbWhere.Append(" (Select StoreTypeGid From  Sd_UserStoretype Where Status='1' and UsersGid=");
                vsbWhere.Append(BaseOp.Userid); 
                vsbWhere.Append(") ");
            }
            return vsbWhere.Insert(0, arg_where).ToString();
        }

        /// <summary>
        /// Doubles single quotes for text placed inside quoted SQL. null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 当前库存
        /// </summary>

        public DataTable StoreStat(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // Current stock, joining the stock header and detail with store type, organisation and
            // warehouse, limited to an active organisation and a warehouse with Status 1.
            // ChangeDay is the constant 1 here. Arg_where must be empty or start with "and".
            vsbsql.Append("Select WhsName,WhsCode,Orggid,OrgName,StoreType.StoreTypeGid,StoreType.StoreTypeName, "
                + "DeptGid,DeptName,CusGid,CusCode,CusName,PdCode,PdName,PdModel,MatType,PdsnoContact,PdsnoNaiLong, "
                + "PdIntactQty,StdOpRate,PdRegionQty,LockQty,1 ChangeDay "
                + "FROM Sd_PdStore_M JOIN Sd_Pdstore_D ON Sd_PdStore_M.Mid=Sd_Pdstore_D.MID  "
                                + "left join sd_whsstoretype on sd_whsstoretype.gid = sd_pdstore_m.storedepartmentlid "
                + "left join StoreType on StoreType.StoreTypeGid=Sd_Pdstore_D.StoreType "
                + "JOIN BAS_ORG ON BAS_ORG.ORGSID=Sd_Pdstore_M.Orggid "
                + "JOIN Sd_Whs ON Sd_Whs.WhsGid=Sd_Pdstore_M.Whsid "
                + " where BAS_ORG.ORGSTATUS='1' and Sd_Whs.Status=1 and BAS_ORG.ORGSTATUS='1' ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("order by Sd_Pdstore_D.PdGid");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }
        /// <summary>
        /// 入库统计
        /// </summary>
        public DataTable InStorageStat(string Arg_where)
        {
            // ChangeDay is the span from ProductionDate to ValidDate divided by PackunitHs, and a
            // PackunitHs of 0 is treated as 1 to avoid dividing by zero. When Rkvalidway is 1, the
            // two 0.5 offsets take one off the span and the result is rounded to whole units. For
            // example, a span of 30 with PackunitHs 10 gives Round(29/10,0) = 3; with any other
            // Rkvalidway it is 30/10.
            StringBuilder vsbsql = new StringBuilder("Select WhsName,WhsCode,Orggid,OrgName,DeptGid,DeptName,CusGid,CusCode,CusName,PdCode,PdName, "
                + "PdModel,MatType,PdsnoContact,PdsnoNaiLong,Qty,Case When Rkvalidway=1 Then Round((ValidDate-0.5-Productiondate-0.5)/(Case When PackunitHs=0 Then 1 Else PackunitHs End),0) "
                + "Else ((ValidDate-ProductionDate)/(Case When PackunitHs=0 Then 1 Else PackunitHs End)) End ChangeDay  "
                + "from Sd_Pdstore_M_In JOIN Sd_Pdstore_D_In ON Sd_Pdstore_M_In.Ff_Gid=Sd_Pdstore_D_In.FF_MID  "
                + "JOIN BAS_ORG ON BAS_ORG.ORGSID=Sd_Pdstore_M_In.Orggid "
                + "JOIN Sd_Whs ON Sd_Whs.WhsGid=Sd_Pdstore_M_In.Whsid "
                + " where BAS_ORG.ORGSTATUS='1' and Sd_Whs.Status=1 And BAS_ORG.ORGSTATUS='1' ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("  Order by Rkdate Desc");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }

        /// <summary>
        /// 已完成的入库单表
        /// </summary>
        public DataTable WillInStorageStat(string stype, string instatus,string Arg_where)
        {
            // Same columns and ChangeDay formula as InStorageStat, but over the pending-stock
            // tables.
            StringBuilder vsbsql = new StringBuilder("Select WhsName,WhsCode,Orggid,OrgName,DeptGid,DeptName,CusGid,CusCode,CusName,PdCode,PdName, "
                + "PdModel,MatType,PdsnoContact,PdsnoNaiLong,Qty,Case When Rkvalidway=1 Then Round((ValidDate-0.5-Productiondate-0.5)/(Case When PackunitHs=0 Then 1 Else PackunitHs End),0) "
                + "Else ((ValidDate-ProductionDate)/(Case When PackunitHs=0 Then 1 Else PackunitHs End)) End ChangeDay  "
                + "from Sd_Willpdstore_M JOIN Sd_Willpdstore_D ON Sd_Willpdstore_M.Ff_Gid=Sd_Willpdstore_D.FF_MID  "
                + "JOIN BAS_ORG ON BAS_ORG.ORGSID=Sd_Willpdstore_M.Orggid "
                + "JOIN Sd_Whs ON Sd_Whs.WhsGid=Sd_Willpdstore_M.Whsid "
                + " where BAS_ORG.ORGSTATUS='1' And Sd_Whs.Status=1 And BAS_ORG.ORGSTATUS='1' ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("  Order by Rkdate Desc");
            string convertsql = vsbsql.ToString();
            // string.Format reads {0} and {1} anywhere in the finished text, Arg_where included,
            // as slots for stype and instatus. The fixed text has no slots, and any literal brace
            // must be doubled.
            convertsql = string.Format(convertsql, stype, instatus);
            return BaseOp.ReturnDataTable(convertsql);
        }

        /// <summary>
        /// 已完成的出库单表
        /// </summary>
        public DataTable WillOutStorageStat(string stype, string instatus, string Arg_where)
        {
            // Outbound counterpart read from the VW_Sd_Pdstore views, with no ChangeDay column.
            // stype and instatus are substituted the same way.
            StringBuilder vsbsql = new StringBuilder("Select WhsName,WhsCode,Orggid,OrgName,DeptGid,DeptName,CusGid,CusCode,CusName,PdCode,PdName, "
                + "PdModel,MatType,PdsnoContact,PdsnoNaiLong,Qty "
                + "from VW_Sd_Pdstore_M JOIN VW_Sd_Pdstore_D ON VW_Sd_Pdstore_M.Ff_Gid=VW_Sd_Pdstore_D.FF_MID  "
                + "JOIN BAS_ORG ON BAS_ORG.ORGSID=VW_Sd_Pdstore_M.Orggid "
                + "JOIN Sd_Whs ON Sd_Whs.WhsGid=VW_Sd_Pdstore_M.Whsid "
                + " where BAS_ORG.ORGSTATUS='1' And Sd_Whs.Status=1 And BAS_ORG.ORGSTATUS='1' ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("  Order by Rkdate Desc");
            string convertsql = vsbsql.ToString();
            convertsql = string.Format(convertsql, stype, instatus);
            return BaseOp.ReturnDataTable(convertsql);
        }

        /// <summary>
        /// 出入库明细表
        /// </summary>
        public DataTable InOutStorageRelate(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // Fixed filters already limit the rows by warehouse name, material type, department
            // code and an excluded warehouse code. They also require both outday and inday to be
            // set and status 1, before the caller's and user filters are added.
            vsbsql.Append("Select InOutTypeName,billno,actdate,outday,inday,StoreTypeName,PdsnoContact,PdsnoNaiLong, "
                + "WhsName,Deptname,qty,InOutMemo,WhsCode,DeptCode,operator,status "
                + "from sd_willinout "
                + "where (WhsName LIKE '%soldaria%' OR WhsName LIKE '%veltario%' OR WhsName LIKE '%brivivex%') "
                + "and mattype='成药' and deptcode in ('22','63','64','62') AND Whscode NOT IN('08') and outday IS NOT NULL and inday IS NOT NULL "
                + " and status=1 ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("order by outday");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }

        /// <summary>
        /// 出入库单据表
        /// </summary>
        public DataTable InOutBillRelate(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // Rows from Sd_In_Out_Related with status 1, excluding one warehouse code, ordered by
            // inbound bill date.
            vsbsql.Append("select BillNo,instatus,inbilldate,OutBillNo,Outstatus,outbilldate, "
                + "BillFlag,instoretypename,outstoretypename,DeptName,WhsName,OutInorname, "
                + "WhsCode,DeptCode,OperatorName "
                + "from Sd_In_Out_Related where Sd_In_Out_Related.Whscode NOT IN('08') "
                + " and status=1 ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("Order by inbilldate");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }

        /// <summary>
        /// 已完结的出库单表
        /// </summary>
        public DataTable OutStorageStat(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // Completed outbound detail, joined from header to detail on Ff_Gid, with no fixed
            // filter beyond the user filters.
            vsbsql.Append("Select OutInorName,WhsName,WhsCode,OrgName,DeptCode,DeptName,CusCode,CusName,PdCode,PdName,TypeName,ID,"
                + "PdModel,MatType,PdsnoContact,PdsnoNaiLong,Qty,ChukuDate,Deptname,Whsname "
                + "from sd_pdstore_m_out join Sd_Pdstore_D_out on Sd_Pdstore_M_out.Ff_Gid=sd_pdstore_d_out.ff_mid "
                + " where 1=1 ");
            vsbsql.Append(CreateWhere(Arg_where));
            vsbsql.Append("  Order by Rkdate Desc");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }

        /// <summary>
        /// 分店分摊明细表
        /// </summary>
        public DataTable SplitDetail(string Arg_where)
        {
            StringBuilder vsbsql = new StringBuilder();
            // Cost-split rows from sd_fydb with transfer amounts. Arg_where plus the user filters
            // are the only conditions.
            vsbsql.Append("Select billcode,billno,whscode,whsname,deptcode,deptname,InHsNaiLong,InDate,costtypecode,costtypename,transferamt,transferamt1, "
                + "operator,operatedate "
                + "from sd_fydb  where 1=1");
            //查询条件
            vsbsql.Append(CreateWhere(Arg_where));

            vsbsql.Append("  Order by Rkdate Desc");
            return BaseOp.ReturnDataTable(vsbsql.ToString());
        }

        #region //当地运营费统计分析

        /// <summary>
        /// 当前库存
        /// </summary>
        public DataTable StorageStat(string Arg_where)
        {
            //判断是暂存还是已审核
            string sqlStr;
            // GP0003 equal to "1" adds Ifspayed '1'. Otherwise GP0004 equal to "1" adds ifapproved
            // '1'. With neither set, only the shared filters apply. Arg_where is appended as is,
            // without CreateWhere, so it must be empty or start with "and".
            string fpispayed = BaseOp.GetSysparaValue("GP0003");
            if (fpispayed == "1")
            {
                sqlStr = "and billdate between '2013-06-01' and getdate() and Bill.status in ('1') and AMountcal in('1') and pdstat='0'"
                    + " and ifpay in('1') and Ifspayed in('1') and category in('1','0') " + Arg_where;
            }
            else
            {
                string fpisapproved = BaseOp.GetSysparaValue("GP0004");
                if (fpisapproved == "1")
                {
                    sqlStr = "and billdate between '2013-06-01' and getdate() and Bill.status in ('1') and AMountcal in('1') and pdstat='0'"
       + " and ifpay in('1') and category in('1','0') and ifapproved='1' " + Arg_where;
                }
                else
                {
                    sqlStr = "and billdate between '2013-06-01' and getdate() and Bill.status in ('1') and AMountcal in('1') and pdstat='0'"
                        + " and ifpay in('1') and category in('1','0') " + Arg_where;
                }
            }
            // The Bill alias is what the Bill.status condition in sqlStr refers to.
            return BaseOp.ReturnDataTable("Select * From Sd_In_Out_Related Bill Where 1=1 " + sqlStr);
        }
        /// <summary>
        /// 库存日数费用
        /// </summary>
        public DataTable DaystorageFee(string Arg_where)
        {
            //判断发票是否审核为运营费结算依据
            string fpispayed = BaseOp.GetSysparaValue("GP0003");
            // Arg_where goes after the fixed filters and before "Order by Billdate", so it must be
            // empty or start with "and". No data-range or per-user limits are added.
            string strSQL;
            if (fpispayed == "1")
            {
                // daysave comes from the INv subquery, whose rows always have chtype 0. With a
                // matching INv row, it is the Sd_guaranteeitem DaySave for this product and
                // contract, or 3 when none exists. With no INv row, chtype is null, so the ELSE
                // branch takes INv.Daysave, which is null. Dvlevel becomes an empty string when
                // the warehouse customer has no grade row.
                strSQL = @"Select isnull(Bill.Ff_max_gid,Bill.Ff_gid) as Ff_max_gid,
                        isnull(Bill.Ff_max_id,BILL.Ff_id) as Ff_max_id,Bill.Ff_id,Bill.billno,billdate,ifapproved,
                        (CASE WHEN chtype=0 THEN isnull((select DaySave from sd_guaranteeitem where PD_gid=Bill.PdGid and ContractGid=Bill.ContractGid),3) 
                        ELSE INv.Daysave END) as daysave,outday,
                        RegnQty,Bill.CusGid,Cur_Customer.CustomerName,Bill.Whsid,Sd_Whs.WhsCode,Sd_Whs.WhsName,
                        Sd_Whs.CusGid as hcustomerId,Cur_CustomerH.CustomerCode as hcustomerCode,Cur_CustomerH.CustomerName as hcustomerName,
                        case when Sd_Customer_grade.level is not null then Sd_Customer_grade.level else '' end as Dvlevel,
                        Bill.PdGid,Bill.PdCode,Bill.PdName,
                        Productmodel,PdUnitName,HsName,Htpackpscomplete
                        from Sd_In_Out_Related  Bill 
                        JOIN Bas_product on Bas_product.PdGid=Bill.PdGid
                        LEFT JOIN Cur_Customer ON Cur_Customer.CustomerGid=Bill.CusGid
                        LEFT JOIN Sd_Whs ON Sd_Whs.WhsGid=Bill.Whsid
                        LEFT JOIN Cur_Customer as Cur_CustomerH  ON Cur_CustomerH.CustomerGid=Sd_Whs.CusGid
                        LEFT JOIN Sd_Contract_Stmd on Sd_Contract_Stmd.PdGid = Bas_product.PdGid 
                        AND Sd_Contract_Stmd.HtGid = Sd_Whs.CtrGid
                        LEFT JOIN (Select 0 as chtype,status as contractstatus,Daysave,PdGid from VW_Sd_Guaranteeitem where Status in('1')) INv on INv.PdGid=Bill.PdGid and INv.chtype=0   
                        LEFT JOIN Sd_Customer_grade ON Sd_Customer_grade.CustomerGid = Sd_Whs.CusGid
                        where Bill.inbilldate <= getdate() and Bill.ifapproved in('1','2') and SAP_inbillno is not null  and Bill.status = '0'
                        and Bill.pdstat in('0') and Bill.CusGid is not null and Bill.amountcal=0 and Bill.Inouttypeno in ('201','202','101','102')
                        and Bill.whscode not in('01')  
                        and Bill.instoretypes = 1
                        " + Arg_where
                        + " Order by Billdate";
            }
            else
            {
                // Uses the same column list, joins and filters as the GP0003 branch, so the
                // returned columns do not depend on the parameter.
                strSQL = @"Select isnull(Bill.Ff_max_gid,Bill.Ff_gid) as Ff_max_gid,
                        isnull(Bill.Ff_max_id,BILL.Ff_id) as Ff_max_id,Bill.Ff_id,Bill.billno,billdate,ifapproved,
                        (CASE WHEN chtype=0 THEN isnull((select DaySave from sd_guaranteeitem where PD_gid=Bill.PdGid and ContractGid=Bill.ContractGid),3) 
                        ELSE INv.Daysave END) as daysave, outday,
                        RegnQty,Bill.CusGid,Cur_Customer.CustomerName,Bill.Whsid,Sd_Whs.WhsCode,Sd_Whs.WhsName,
                        Sd_Whs.CusGid as hcustomerId,Cur_CustomerH.CustomerCode as hcustomerCode,Cur_CustomerH.CustomerName as hcustomerName,
                        case when Sd_Customer_grade.level is not null then Sd_Customer_grade.level else '' end as Dvlevel,
                        Bill.PdGid,Bill.PdCode,Bill.PdName,
                        Productmodel,PdUnitName,HsName,Htpackpscomplete
                        from Sd_In_Out_Related  Bill 
                        JOIN Bas_product on Bas_product.PdGid=Bill.PdGid
                        LEFT JOIN Cur_Customer ON Cur_Customer.CustomerGid=Bill.CusGid
                        LEFT JOIN Sd_Whs ON Sd_Whs.WhsGid=Bill.Whsid
                        LEFT JOIN Cur_Customer as Cur_CustomerH  ON Cur_CustomerH.CustomerGid=Sd_Whs.CusGid
                        LEFT JOIN Sd_Contract_Stmd on Sd_Contract_Stmd.PdGid = Bas_product.PdGid 
                        AND Sd_Contract_Stmd.HtGid = Sd_Whs.CtrGid
                        LEFT JOIN (Select 0 as chtype,status as contractstatus,Daysave,PdGid from VW_Sd_Guaranteeitem where Status in('1')) INv on INv.PdGid=Bill.PdGid and INv.chtype=0   
                        LEFT JOIN Sd_Customer_grade ON Sd_Customer_grade.CustomerGid = Sd_Whs.CusGid
                        where Bill.inbilldate <= getdate() and Bill.ifapproved in('1','2') and SAP_inbillno is not null  and Bill.status = '0'
                        and Bill.pdstat in('0') and Bill.CusGid is not null and Bill.amountcal=0 and Bill.Inouttypeno in ('201','202','101','102')
                        and Bill.whscode not in('01') and Bill.instoretypes = 1
                        " + Arg_where
                        + " Order by Billdate";
            }

            // The query runs as built, and its rows are ordered by bill date.
            return BaseOp.ReturnDataTable(strSQL);
        }
        /// <summary>
        /// 计算库存日数
        /// </summary>

        public void ComputeDaystorageFee(string arg_csno, string arg_bgdate, string arg_eddate)
        {
            //调用存储过程计算合同库存日数
            //传入参数：客户编码、开始统计日期、结束统计日期
            string ExcStr = "exec Sd_Serv_Org_Fee_hp '" + EscapeSql(arg_csno) + "' ,'" + EscapeSql(arg_bgdate) + "' ,'"
                + EscapeSql(arg_eddate) + "',1,'" + BaseOp.Orgid.ToString() + "','" + EscapeSql(BaseOp.Username)
                + "',1,'" + BaseOp.Userid.ToString() + "'";
            // Arguments in order: customer code, start date, end date, 1, the organisation ID, the
            // user name, 1 and the user ID. The three text arguments and the user name are
            // escaped, and the IDs are passed as quoted strings. The result of ExcStr is
            // discarded, so the caller gets no success indicator.
            BaseOp.ExcStr(ExcStr);
        }
        #endregion
    }
}
