/*
 * Builds and runs the SQL behind store bills: a T_OM_STORE header, its T_Om_StoreDetail lines and
 * its T_OM_STOREFEEDETAIL fee rows, plus printing, export and lookup queries. A bill is edited as
 * a DataSet whose table order is fixed. AddRow or AddSplitRow creates it, RetrieveRow or
 * RetrieveSplitRow loads it, SetItem and AddOutPd fill detail rows, and SaveData, SaveSendData or
 * SaveSplitData write it back by index. After saving detail changes, the save methods call
 * UpdateStorage. List queries pass a caller filter through CreateWhere, which appends data-scope
 * conditions built from the session values in BaseOp and GetBaseData.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using BaseClient;


namespace StoreLogic
{
    /// <summary>
    /// Holds no fields. Every method reads the organisation, user, department and warehouse values
    /// from BaseOp, PubVar and GetBaseData when it is called, so results follow whichever session
    /// is current at that moment.
    /// </summary>
    public class OparateOutStore
    {
        /// <summary>
        /// 检测单号是否重复
        /// </summary>
        /// <param name="Arg_billno"></param>
        /// <returns></returns>
        public int IsExistbillno(string Arg_billno)
        {
            // Counts headers in the current organisation whose BILLNO equals the argument, so 0
            // means the number is free. Each single quote is doubled, so O'Neil becomes O''Neil
            // and stays inside the literal. A null argument is treated as the empty string.
            StringBuilder sql = new StringBuilder("  select count(*) from  T_OM_STORE  where BILLNO='");
            sql.Append((Arg_billno ?? "").Replace("'", "''"));
            sql.Append("' and ORGID=");
            sql.Append(BaseOp.Orgid);
            sql.Append(" ");
            // The scalar comes back as text and is parsed with int.Parse, so any result that is
            // not an integer throws instead of returning a count.
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 检测车号是否重复
        /// </summary>
        /// <param name="Arg_sealno"></param>
        /// <returns></returns>
        public int IsExistsealno(string Arg_sealno)
        {
            // Same counting pattern as IsExistbillno, matched on the SEALNO column within the
            // current ORGID.
            StringBuilder sql = new StringBuilder("  select count(*) from  T_OM_STORE  where SEALNO='");
            sql.Append((Arg_sealno ?? "").Replace("'", "''"));
            sql.Append("' and ORGID=");
            sql.Append(BaseOp.Orgid);
            sql.Append(" ");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 提单号是否重复
        /// </summary>
        /// <param name="Arg_orderno"></param>
        /// <returns></returns>
        public int IsExistCarriageno(string Arg_orderno)
        {
            // Despite the method name, the match is on the ORDERNO column, limited to the current
            // ORGID.
            StringBuilder sql = new StringBuilder("  select count(*) from  T_OM_STORE  where ORDERNO='");
            sql.Append((Arg_orderno ?? "").Replace("'", "''"));
            sql.Append("' and ORGID=");
            sql.Append(BaseOp.Orgid);
            sql.Append(" ");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 申报单号是否重复
        /// </summary>
        /// <param name="Arg_instoreno"></param>
        /// <returns></returns>
        public int IsExistinstoreno(string Arg_instoreno)
        {
            // The match is on the CARRYNO column, not on a column named after the argument.
            StringBuilder sql = new StringBuilder("  select count(*) from  T_OM_STORE  where CARRYNO='");
            sql.Append((Arg_instoreno ?? "").Replace("'", "''"));
            sql.Append("' and ORGID=");
            sql.Append(BaseOp.Orgid);
            sql.Append(" ");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 检测是否存在出库明细
        /// </summary>
        /// <param name="arg_storeid"></param>
        /// <returns></returns>
        public int IsExistStoredetail(long arg_storeid)
        {
            // Counts stock detail rows in t_se_storedetail for this store that still hold a
            // positive BANQTY, FORKQTY or OTHERQTY. A row whose three quantities are all zero or
            // null is not counted, so it does not make the result non-zero.
            StringBuilder sql = new StringBuilder("  select count(*) from t_se_storedetail where STOREID=");
            sql.Append(arg_storeid);
            sql.Append(" and (BANQTY>0 or FORKQTY>0 or OTHERQTY>0) ");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="arg_ID"></param>
        /// <returns></returns>
        public string isApprove(long arg_ID)
        {
            // Returns the APPROVE text exactly as stored, without parsing it. Callers compare it
            // against flag letters such as the "N" that AddRow writes.
            StringBuilder sql = new StringBuilder("select approve from t_om_store where store_id=");
            sql.Append(arg_ID);
            return BaseOp.ReturnValu(sql.ToString());
        }
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="arg_ID"></param>
        /// <param name="arg_approve"></param>
        /// <returns></returns>
        public int Approve(long arg_ID, string arg_approve)
        {
            // Only the exact value "N" clears the approver name. Any other value, such as "Y",
            // records the current BaseOp.Username. Un-approving therefore leaves APPROVER empty
            // while approving stamps the user.
            string username = BaseOp.Username;
            if (arg_approve == "N")
            {
                username = "";
            }
            StringBuilder sql = new StringBuilder("update T_OM_STORE set APPROVE='");
            sql.Append((arg_approve ?? "").Replace("'", "''"));
            sql.Append("',");
            sql.Append("APPROVER='");
            sql.Append((username ?? "").Replace("'", "''"));
            // APPROVED is set to the database sysdate in both directions, so un-approving also
            // overwrites the timestamp. The int returned is whatever BaseOp.ExcStr reports for the
            // update.
            sql.Append("',APPROVED=sysdate where store_id=");
            sql.Append(arg_ID);
            return BaseOp.ExcStr(sql.ToString());
        }

        /// <summary>
        /// 确认审核
        /// </summary>
        /// <param name="arg_ID"></param>
        /// <returns></returns>
        public int isAffirm(long arg_ID)
        {
            // Counts the header row only when SWITCHID is 1 or 2. A result of 0 means the bill is
            // missing or has another SWITCHID value.
            StringBuilder sql = new StringBuilder("select count(*) from t_om_store where store_id=");
            sql.Append(arg_ID);
            sql.Append(" and (SWITCHID=1 or SWITCHID=2)");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
        /// <summary>
        /// 判断卸货状况
        /// </summary>
        /// <param name="arg_ID"></param>
        /// <returns></returns>
        public string isOffStatu(long arg_ID)
        {
            // Reads the STATU flag of one header. AddRow and AddHead start it at "N". GetInstatus
            // runs the same query.
            StringBuilder sql = new StringBuilder("select statu from t_om_store where store_id=");
            sql.Append(arg_ID);
            return BaseOp.ReturnValu(sql.ToString());
        }
        /// <summary>
        /// 初始化表
        /// </summary>
        /// <param name="arg_table"></param>
        public void IniStore(DataTable arg_table)
        {
            // Defines the client-side header schema used as table 0 of AddRow. Each column is
            // added by name, so calling this twice on one table throws DuplicateNameException.
            // Type.GetType resolves these core type names to int, string, DateTime, long and
            // decimal.
            arg_table.Columns.Add("ORGID", Type.GetType("System.Int32"));
            arg_table.Columns.Add("QTY_PIECE", Type.GetType("System.Int32"));
            arg_table.Columns.Add("PACKAGE", Type.GetType("System.Int32"));
            arg_table.Columns.Add("SPORT", Type.GetType("System.Int32"));
            arg_table.Columns.Add("PUN", Type.GetType("System.Int32"));
            arg_table.Columns.Add("CLIENTID", Type.GetType("System.String"));

            // AddRow assigns formatted date strings to MAKED, APPROVED and BGDATE. These DateTime
            // columns convert the string on assignment, and a string they cannot parse throws.
            arg_table.Columns.Add("BGDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("MAKED", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("CHECKED", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("BILLDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("FINALDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("B_DATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("E_DATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("GO_DATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("BTPREDATE", Type.GetType("System.DateTime"));

            // STORE_ID is the key that ties the header to detail rows, fee rows (through INSID)
            // and the SaveData key column.
            arg_table.Columns.Add("STORE_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("APPROVER", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ROUTE_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ARRIVEID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("OPERATORID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ASSETSID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("WHSID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("CHECKER", Type.GetType("System.Int64"));
            arg_table.Columns.Add("DEPTID", Type.GetType("System.Int64"));

            arg_table.Columns.Add("WEIGHT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("VOLUME", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("XDESC", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("GDESC", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("FDESC", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("DAYAGEFEE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("DEPOSITFEE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("MBLWEIGHT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("STATICSAVEFEE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("SUMAMOUNT", Type.GetType("System.Decimal"));

            // Most flag columns are strings. AddRow presets STATU, APPROVE and WORKNO to "N" and
            // FROMWHS to "H", and the list queries filter on letters such as "Y".
            arg_table.Columns.Add("OPERATIONMODE", Type.GetType("System.String"));
            arg_table.Columns.Add("SOURCENO", Type.GetType("System.String"));
            arg_table.Columns.Add("CARRIER", Type.GetType("System.String"));
            arg_table.Columns.Add("WHS_ID", Type.GetType("System.String"));
            arg_table.Columns.Add("STYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("FEETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("WARRANTS", Type.GetType("System.String"));
            arg_table.Columns.Add("D_WARRANTS", Type.GetType("System.String"));
            arg_table.Columns.Add("CONTAINERTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("OPERATOR", Type.GetType("System.String"));
            arg_table.Columns.Add("RFID", Type.GetType("System.String"));
            arg_table.Columns.Add("OWNERDESC", Type.GetType("System.String"));
            arg_table.Columns.Add("FEEPRO", Type.GetType("System.String"));
            arg_table.Columns.Add("FEEWORK", Type.GetType("System.String"));
            arg_table.Columns.Add("REFERED", Type.GetType("System.String"));
            arg_table.Columns.Add("SECONDSEAL", Type.GetType("System.String"));
            arg_table.Columns.Add("operatortype", Type.GetType("System.String"));
            arg_table.Columns.Add("CARRYNO", Type.GetType("System.String"));
            arg_table.Columns.Add("MBLNO", Type.GetType("System.String"));
            arg_table.Columns.Add("LIB", Type.GetType("System.String"));
            arg_table.Columns.Add("V_NAME", Type.GetType("System.String"));
            arg_table.Columns.Add("SWITCHID", Type.GetType("System.String"));
            arg_table.Columns.Add("BILLNO", Type.GetType("System.String"));
            arg_table.Columns.Add("FORKTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("MAKER", Type.GetType("System.String"));
            arg_table.Columns.Add("INTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("BANTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("APPROVE", Type.GetType("System.String"));
            arg_table.Columns.Add("LOGINID", Type.GetType("System.String"));
            arg_table.Columns.Add("R_TEMPERATURE", Type.GetType("System.String"));
            arg_table.Columns.Add("TEMPERATURE", Type.GetType("System.String"));
            arg_table.Columns.Add("TEMPERATUREUNIT", Type.GetType("System.String"));
            arg_table.Columns.Add("FROMWHS", Type.GetType("System.String"));
            arg_table.Columns.Add("CLAIMNO", Type.GetType("System.String"));
            arg_table.Columns.Add("STORETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("REVERCE1", Type.GetType("System.String"));
            arg_table.Columns.Add("REVERCE2", Type.GetType("System.String"));
            arg_table.Columns.Add("REVERCE3", Type.GetType("System.String"));
            arg_table.Columns.Add("TRAILERTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SOURCEORDER", Type.GetType("System.String"));
            arg_table.Columns.Add("BACODE", Type.GetType("System.String"));
            arg_table.Columns.Add("SUBINTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("LINENO", Type.GetType("System.String"));
            arg_table.Columns.Add("DOSTATU", Type.GetType("System.String"));
            arg_table.Columns.Add("CLOCKSTATU", Type.GetType("System.String"));
            arg_table.Columns.Add("WHOIN", Type.GetType("System.String"));
            arg_table.Columns.Add("WHOOUT", Type.GetType("System.String"));
            arg_table.Columns.Add("DOCUMENTARY", Type.GetType("System.String"));
            arg_table.Columns.Add("UPLOADPERSON", Type.GetType("System.String"));
            arg_table.Columns.Add("ATTACH", Type.GetType("System.String"));
            arg_table.Columns.Add("OTHERINTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("ACHTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("STATU", Type.GetType("System.String"));
            arg_table.Columns.Add("PALLETSTYPE", Type.GetType("System.String"));
            // PRE_ID is the column that AffirmQty counts against.
            arg_table.Columns.Add("PRE_ID", Type.GetType("System.Int32"));
            arg_table.Columns.Add("REMARK1", Type.GetType("System.String"));
            arg_table.Columns.Add("REMARK2", Type.GetType("System.String"));
            arg_table.Columns.Add("INADVANCE", Type.GetType("System.String"));
            arg_table.Columns.Add("STORTAGETYPE", Type.GetType("System.String"));

            arg_table.Columns.Add("LINETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SERIA", Type.GetType("System.String"));
            arg_table.Columns.Add("STUFFTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PORTTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PASSTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SENDTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("OPERATIONTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PRESCHEDULE", Type.GetType("System.String"));
            arg_table.Columns.Add("SCONO", Type.GetType("System.String"));
            arg_table.Columns.Add("CSNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("TRANBEGINTIME", Type.GetType("System.String"));
            arg_table.Columns.Add("TRANENDTIME", Type.GetType("System.String"));
            arg_table.Columns.Add("WHSNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("CAPITALIZE", Type.GetType("System.String"));
            arg_table.Columns.Add("AGENTTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("AGENTCODE", Type.GetType("System.String"));
            arg_table.Columns.Add("ZB_STATUS", Type.GetType("System.String"));
            arg_table.Columns.Add("ESCAPEMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("MBLDOCBGTIME", Type.GetType("System.String"));
            arg_table.Columns.Add("MBLDOCEDTIME", Type.GetType("System.String"));
            arg_table.Columns.Add("CUSTOMSNO", Type.GetType("System.String"));
            arg_table.Columns.Add("DECLARENO", Type.GetType("System.String"));
            arg_table.Columns.Add("SHIPNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("VOYAGE", Type.GetType("System.String"));
            arg_table.Columns.Add("PORTNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("DEPT", Type.GetType("System.String"));
            arg_table.Columns.Add("OUTSTORENO", Type.GetType("System.String"));
            arg_table.Columns.Add("DESTINATION", Type.GetType("System.String"));
            arg_table.Columns.Add("CONSIGNEE", Type.GetType("System.String"));
            arg_table.Columns.Add("CONSIGNOR", Type.GetType("System.String"));
            arg_table.Columns.Add("DRIVER", Type.GetType("System.String"));
            arg_table.Columns.Add("CARNO", Type.GetType("System.String"));
            arg_table.Columns.Add("TRANSTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PAYTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SETTLETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("CHARGETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("INVOICETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SOURCETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("OUTTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PICKTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("INSTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("PRINTED", Type.GetType("System.String"));
            arg_table.Columns.Add("EXPORTED", Type.GetType("System.String"));
            arg_table.Columns.Add("PICKNO", Type.GetType("System.String"));
            arg_table.Columns.Add("UPLOADED", Type.GetType("System.String"));
            arg_table.Columns.Add("CHECKSTATU", Type.GetType("System.String"));
            arg_table.Columns.Add("AUTOID", Type.GetType("System.Int32"));
            arg_table.Columns.Add("AUTO_STATU", Type.GetType("System.String"));
            // APPROVED and DELIVERYADDR are declared last but are filled by AddRow from the server
            // date and the current user name.
            arg_table.Columns.Add("APPROVED", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("DELIVERYADDR", Type.GetType("System.String"));
            arg_table.Columns.Add("WORKNO", Type.GetType("System.String"));

        }
        /// <summary>
        /// 初始化表
        /// </summary>
        /// <param name="arg_table"></param>
        public void IniStoredetail(DataTable arg_table)
        {
            // Defines the detail schema used as table 1 of AddRow. It contains every column that
            // SetItem and StorageQty(DataRow) write, so rows built from it accept those
            // assignments without a missing-column error.
            arg_table.Columns.Add("PACKQTY", Type.GetType("System.Int32"));
            arg_table.Columns.Add("CLIENTID", Type.GetType("System.String"));
            arg_table.Columns.Add("PRODUCTDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("STOREDET_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("STORE_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ITEMNO", Type.GetType("System.Int64"));
            arg_table.Columns.Add("SC_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("SHIPPER_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("TRACKID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("TRACKSID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ORG_ID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("FORKQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("CS_ID", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("OUTQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("OTHERQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("GROSSWEIGHT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("GVOLUME", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("BOARDQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("XUNIT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("TRAYQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("ADDWHFEE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("QTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("PRICE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("GUNIT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("FUNIT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("BUNIT", Type.GetType("System.Decimal"));
            // BANQTY, FORKQTY and OTHERQTY carry the same names that IsExistStoredetail tests on
            // the stock detail table.
            arg_table.Columns.Add("BANQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("NETWEIGHT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("BOXQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("ISEXIST", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("PIECEQTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("SKUNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("BATCHNO", Type.GetType("System.String"));
            arg_table.Columns.Add("PRODUCTNO", Type.GetType("System.String"));
            arg_table.Columns.Add("OUTWEIGHT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("CHOOSE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("GOODSID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ORDERNO", Type.GetType("System.String"));
            arg_table.Columns.Add("ARRIVETIME", Type.GetType("System.String"));
            arg_table.Columns.Add("SUBNO", Type.GetType("System.String"));
            arg_table.Columns.Add("CARRIAGENO", Type.GetType("System.String"));
            arg_table.Columns.Add("SEALNO", Type.GetType("System.String"));
            arg_table.Columns.Add("SWITCHID", Type.GetType("System.String"));
            arg_table.Columns.Add("REMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("CONTAINERNO", Type.GetType("System.String"));
            arg_table.Columns.Add("BANTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("SERIALNO", Type.GetType("System.String"));
            arg_table.Columns.Add("EXPIREDATE", Type.GetType("System.String"));
            arg_table.Columns.Add("MARKNO", Type.GetType("System.String"));
            arg_table.Columns.Add("ITEMTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("QTY_STATES", Type.GetType("System.String"));
            arg_table.Columns.Add("PROPATYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("INVOICENO", Type.GetType("System.String"));
            arg_table.Columns.Add("XMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("GMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("FMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("GPARENT", Type.GetType("System.String"));
            arg_table.Columns.Add("GTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("LABELCODE", Type.GetType("System.String"));
            arg_table.Columns.Add("DISREFERED", Type.GetType("System.String"));
            arg_table.Columns.Add("TRACKID2", Type.GetType("System.String"));
            arg_table.Columns.Add("TRACKNO", Type.GetType("System.String"));
            arg_table.Columns.Add("MVARK", Type.GetType("System.String"));
            arg_table.Columns.Add("OPERATORTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("OTHERTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("LOCATION", Type.GetType("System.String"));
            arg_table.Columns.Add("AREANAME", Type.GetType("System.String"));
            arg_table.Columns.Add("PICKAREA", Type.GetType("System.String"));
            arg_table.Columns.Add("OUTREMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("USERDEFINED1", Type.GetType("System.String"));
            arg_table.Columns.Add("USERDEFINED2", Type.GetType("System.String"));
            arg_table.Columns.Add("USERDEFINED3", Type.GetType("System.String"));
            arg_table.Columns.Add("PICKNO", Type.GetType("System.String"));
            arg_table.Columns.Add("USERDEFINED4", Type.GetType("System.String"));
            arg_table.Columns.Add("CARRIERNAME", Type.GetType("System.String"));
            // INDATE and OUTDATE are DateTime here. SetItem fills them from the source row's
            // BGDATE and E_DATE.
            arg_table.Columns.Add("INDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("OUTDATE", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("UNIT", Type.GetType("System.String"));
            arg_table.Columns.Add("SPEC", Type.GetType("System.String"));
            arg_table.Columns.Add("PAYMENT", Type.GetType("System.String"));
            arg_table.Columns.Add("EDTIME", Type.GetType("System.String"));
        }
        /// <summary>
        /// 初始化费用表
        /// </summary>
        /// <param name="arg_table"></param>
        public void IniFee_D(DataTable arg_table)
        {
            // One fee schema serves both fee tables (2 and 3) in AddRow, so the two tables always
            // have the same columns.
            arg_table.Columns.Add("INSID", Type.GetType("System.Int32"));
            arg_table.Columns.Add("FEE_ID", Type.GetType("System.Int32"));
            arg_table.Columns.Add("CLIENTID", Type.GetType("System.String"));
            arg_table.Columns.Add("FEECODE", Type.GetType("System.String"));
            arg_table.Columns.Add("FEENAME", Type.GetType("System.String"));
            arg_table.Columns.Add("MAKED", Type.GetType("System.DateTime"));
            arg_table.Columns.Add("CURRENCYID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("ORGID", Type.GetType("System.Int64"));
            arg_table.Columns.Add("QTY_PIECE", Type.GetType("System.Int64"));
            arg_table.Columns.Add("APPROVER", Type.GetType("System.Int64"));
            arg_table.Columns.Add("CS_ID", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("QTY", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("PRICE", Type.GetType("System.Decimal"));
            // AMOUNT, RATE, TAXAMOUNT and SUMAMOUNT are only declared here. Nothing in this class
            // computes them.
            arg_table.Columns.Add("AMOUNT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("RATE", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("TAXAMOUNT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("SUMAMOUNT", Type.GetType("System.Decimal"));
            arg_table.Columns.Add("BILLTYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("UNITNAME", Type.GetType("System.String"));
            arg_table.Columns.Add("REMARK", Type.GetType("System.String"));
            arg_table.Columns.Add("SETTLEMENTNO", Type.GetType("System.String"));
            arg_table.Columns.Add("PAYER", Type.GetType("System.String"));
            arg_table.Columns.Add("PAYEE", Type.GetType("System.String"));
            arg_table.Columns.Add("FEETYPE", Type.GetType("System.String"));
            arg_table.Columns.Add("MAKER", Type.GetType("System.String"));
            arg_table.Columns.Add("STATU", Type.GetType("System.String"));
            arg_table.Columns.Add("SETTLED", Type.GetType("System.String"));
            arg_table.Columns.Add("INVOICED", Type.GetType("System.String"));
            arg_table.Columns.Add("FEEREMARK", Type.GetType("System.String"));
        }

        /// <summary>
        /// 增加一记录
        /// </summary>
        /// <param name="arg_intype"></param>
        /// <returns></returns>
        public DataSet AddRow(string arg_intype)
        {
            // Creates an in-memory bill for a new entry. The four tables are added in the order
            // header, detail, fee, fee, which is the same order of indices that RetrieveRow
            // returns and SaveData reads.
            long retid = 0;
            DateTime serdate;
            DataSet ds = new DataSet();
            DataTable t0_table = new DataTable();
            DataTable t1_table = new DataTable();

            DataTable t2_table = new DataTable();
            DataTable t3_table = new DataTable();
            // Tables 2 and 3 both get the fee layout from IniFee_D. Table 1 gets the detail layout
            // and table 0 the header layout.
            IniStore(t0_table);
            IniStoredetail(t1_table);
            IniFee_D(t2_table);
            IniFee_D(t3_table);
            ds.Tables.Add(t0_table);
            ds.Tables.Add(t1_table);
            ds.Tables.Add(t2_table);
            ds.Tables.Add(t3_table);
            DataRow temprow = t0_table.NewRow();
            // The key comes from BaseOp.GetTableId before anything is saved. Detail rows added
            // later through AddOutPd can therefore copy STORE_ID from this row straight away.
            retid = BaseOp.GetTableId("T_OM_STORE");
            // One serdate value feeds MAKED, APPROVED and BGDATE, so the three dates agree on a
            // new bill.
            serdate = BaseOp.GetServerDateTime();
            temprow["STORE_ID"] = retid;
            temprow["CLIENTID"] = "0";
            // MAKED and APPROVED use the PubString.sqlDateYMD pattern while BGDATE uses
            // PubString.sqlDate. All three strings are converted by their DateTime columns.
            temprow["MAKED"] = serdate.ToString(PubString.sqlDateYMD);
            // DELIVERYADDR and MAKER both receive the current user name, and APPROVER receives the
            // numeric BaseOp.Userid.
            temprow["DELIVERYADDR"] = BaseOp.Username; //当前经办人
            temprow["APPROVED"] = serdate.ToString(PubString.sqlDateYMD);
            temprow["MAKER"] = BaseOp.Username;
            temprow["DEPT"] = BaseOp.Dept;
            temprow["DEPTID"] = BaseOp.Deptid;
            temprow["APPROVER"] = BaseOp.Userid;
            temprow["ORGID"] = BaseOp.Orgid;
            temprow["BGDATE"] = serdate.ToString(PubString.sqlDate);
            // The bill number is copied from PubVar.VarStoreBillno as is. It is not checked
            // against IsExistbillno here.
            temprow["BILLNO"] = PubVar.VarStoreBillno;
            // STATU, APPROVE and WORKNO start at "N". Approve, isApprove and isOffStatu later read
            // or change these flags.
            temprow["STATU"] = "N";
            temprow["APPROVE"] = "N";
            temprow["INTYPE"] = arg_intype;
            temprow["WORKNO"] = "N";
            temprow["OPERATIONMODE"] = PubVar.VarOperationMode;
            temprow["FROMWHS"] = "H";
            temprow["QTY_PIECE"] = 0;
            // WHS_ID is preset only when BaseOp.whs holds exactly one row. With zero rows or
            // several rows it stays DBNull.
            if (BaseOp.whs.Rows.Count == 1)
            {
                temprow["WHS_ID"] = BaseOp.whs.Rows[0]["WHS_ID"];
            }

            // Only the header row is added, so the detail and fee tables of a new bill start
            // empty.
            t0_table.Rows.Add(temprow);
            return ds;
        }
        /// <summary>
        /// 新增单身
        /// </summary>
        /// <param name="arg_table"></param>
        /// <returns></returns>
        public DataRow AddHead(DataTable arg_table)
        {
            // Appends a header row to a table the caller supplies, so that table must already have
            // the IniStore columns, or each assignment throws ArgumentException. Unlike AddRow,
            // MAKED gets the DateTime value directly and INTYPE is fixed.
            long retid = 0;
            DateTime serdate;
            DataRow temprow = arg_table.NewRow();
            retid = BaseOp.GetTableId("T_OM_STORE");
            serdate = BaseOp.GetServerDateTime();
            temprow["STORE_ID"] = retid;
            temprow["CLIENTID"] = "0";
            temprow["MAKED"] = serdate;
            temprow["MAKER"] = BaseOp.Username; //当前经办人
            temprow["DEPT"] = BaseOp.Dept;
            temprow["DEPTID"] = BaseOp.Deptid;
            temprow["APPROVER"] = BaseOp.Userid;
            temprow["ORGID"] = BaseOp.Orgid;
            temprow["BGDATE"] = serdate.ToString(PubString.sqlDate);
            temprow["BILLNO"] = PubVar.VarStoreBillno;
            temprow["STATU"] = "N";
            temprow["APPROVE"] = "N";
            // INTYPE is always "Q" here, whereas AddRow takes it as an argument.
            temprow["INTYPE"] = "Q";
            temprow["OPERATIONMODE"] = PubVar.VarOperationMode;
            temprow["QTY_PIECE"] = 0;
            if (BaseOp.whs.Rows.Count == 1)
            {
                temprow["WHS_ID"] = BaseOp.whs.Rows[0]["WHS_ID"];
            }
            arg_table.Rows.Add(temprow);
            // The returned row is the same object already added to arg_table, so edits made
            // through it show up in the table.
            return temprow;


        }
        /// <summary>
        /// 构造数据权限
        /// </summary>
        /// <param name="arg_where"></param>
        /// <returns></returns>
        private string CreateWhere(string arg_where)
        {
            // Returns the caller's filter followed by data-scope conditions. Each condition
            // assumes the outer query aliases its table as a.
            StringBuilder sbWhere = new StringBuilder("");
            // BaseOp.Datarang picks the scope. "0" restricts to bills made by the current user,
            // "1" and "2" both restrict to the current organisation, and "3" restricts to the
            // department. Any other value adds no condition.
            switch (BaseOp.Datarang)
            {
                case "0":
                    sbWhere.Append(" and a.MAKER='" + (BaseOp.Username ?? "").Replace("'", "''") + "'");
                    break;
                case "1":
                    sbWhere.Append(" and a.ORGID=" + BaseOp.Orgid.ToString());
                    break;
                case "2":
                    sbWhere.Append(" and a.ORGID=" + BaseOp.Orgid.ToString());
                    break;
                case "3":
                    sbWhere.Append(" and a.DEPTID=" + BaseOp.Deptid.ToString());
                    break;
            }
            // Each of these extra filters applies only when the matching GetBaseData table has
            // rows. The query then must expose CS_ID, WHS_ID or STYPE on alias a.
            if (GetBaseData.UserCs.Rows.Count > 0)
            {
                sbWhere.Append(" and ( a.CS_ID in (select distinct cs_id from t_bi_currentsituation where userid=");
                sbWhere.Append(BaseOp.Userid);
                sbWhere.Append("))");
            }
            if (GetBaseData.UserWhs.Rows.Count > 0)
            {
                // The warehouse filter goes through two subqueries: user to whsarea_id in
                // t_bi_currentsituation, then whsarea_id to whs_id in t_bi_whsarea.
                sbWhere.Append(" and ( a.WHS_ID in (select distinct whs_id from t_bi_whsarea where whsarea_id in (select distinct whsarea_id from t_bi_currentsituation where userid=");
                sbWhere.Append(BaseOp.Userid);
                sbWhere.Append(")))");
            }
            if (GetBaseData.UserStoretype.Rows.Count > 0)
            {
                sbWhere.Append(" and ( a.STYPE in (select distinct storetype from t_bi_currentsituation where userid=" + BaseOp.Userid.ToString() + "))");
            }

            // The caller's text is inserted at position 0 so it comes first. For example, " and
            // a.statu='Y'" with Datarang "3", Deptid 12 and empty user tables gives " and
            // a.statu='Y' and a.DEPTID=12".
            sbWhere.Insert(0, arg_where);

            return sbWhere.ToString();
        }
        /// <summary>
        /// 返回邮件送货记录
        /// </summary>
        /// <param name="Arg_where"></param>
        /// <returns></returns>
        public DataTable InformList(string Arg_where)
        {
            // Selects headers whose ATTACH, STATU and APPROVE are all "Y" and whose ESCAPEMARK
            // sorts after the string '1'. That comparison is a text comparison, so '10' does not
            // pass but '2' does.
            StringBuilder sql = new StringBuilder(@"select * from T_OM_STORE a where  a.attach='Y' and a.statu='Y' and  a.approve='Y' and a.escapemark>'1' ");
            sql.Append(CreateWhere(Arg_where));
            sql.Append(" order by a.store_id");
            return BaseOp.ReturnDataTable(sql.ToString());
        }
        /// <summary>
        /// 返回送货确认单
        /// </summary>
        /// <param name="Arg_where"></param>
        /// <returns></returns>
        public DataTable AffirmList(string Arg_where)
        {
            // Selects approved, attached headers that have one of INADVANCE, DOCUMENTARY or
            // REMARK1 set to "Y" and also show some content: a doc start time after 1969-12-31, a
            // positive weight, or a positive quantity. The header must also be outbound-type
            // (STORETYPE 'O' or INTYPE 'B') with SWITCHID '0'.
            StringBuilder sql = new StringBuilder(@"select * from T_OM_STORE a where  a.attach='Y' and a.statu='Y' and  a.approve='Y' and (a.escapemark>'1' or a.statu='Y') and (a.INADVANCE='Y' or a.DOCUMENTARY='Y' or a.remark1='Y') and (a.mbldocbgTIME>to_date('1969-12-31','yyyy-mm-dd') or a.weight>0 or a.BANQTY>0 or a.FORKQTY>0 or a.OTHERQTY>0) and (STORETYPE='O' or INTYPE='B') and a.SWITCHID='0'  ");
            sql.Append(CreateWhere(Arg_where));
            sql.Append(" order by a.store_id");
            return BaseOp.ReturnDataTable(sql.ToString());
        }
        /// <summary>
        /// 返回打印保险确认单
        /// </summary>
        /// <param name="Arg_where"></param>
        /// <returns></returns>
        public DataTable ReturnList(string Arg_where)
        {
            // Selects attached headers with REMARK2 "Y" that are either escaped past '1' or have
            // STATU "Y". APPROVE is not checked here.
            StringBuilder sql = new StringBuilder(@"select * from T_OM_STORE a where  a.attach='Y'  and a.remark2='Y' and (a.escapemark>'1' or a.statu='Y')  ");
            sql.Append(CreateWhere(Arg_where));
            sql.Append(" order by a.store_id");
            return BaseOp.ReturnDataTable(sql.ToString());
        }
        /// <summary>
        /// 查询入库收费清单
        /// </summary>
        public DataTable StoreFeeList(string Arg_where)
        {
            // The data-scope conditions are applied to T_OM_StoreFeeDetail under alias a, so that
            // table needs whichever MAKER, ORGID, DEPTID, CS_ID, WHS_ID or STYPE columns the
            // active scope refers to.
            string sql = @"select * from T_OM_StoreFeeDetail a where  1=1 " + CreateWhere(Arg_where) + " order by a.FeeDetail_ID";
            return BaseOp.ReturnDataTable(sql);
        }
        /// <summary>
        /// 查询货物收费清单
        /// </summary>
        public DataTable StorageFeeList(string Arg_where)
        {
            StringBuilder sql = new StringBuilder();
            // Reads the storage fee view through the same scope filter and sorts by outdate.
            sql.Append("select * from V_StorageFeeList a where 1=1 ");
            sql.Append(CreateWhere(Arg_where));
            sql.Append(" order by a.outdate");
            return BaseOp.ReturnDataTable(sql.ToString());
        }

        /// <summary>
        /// 查询历史日盘点
        /// </summary>
        public DataTable HisStorageFeeList(string Arg_where)
        {
            StringBuilder sql = new StringBuilder();
            // Appends the caller's filter as is. No data-scope conditions from CreateWhere are
            // added to this query.
            sql.Append("select * from HisStorageFeeList a where 1=1 ");
            sql.Append(Arg_where);
            sql.Append(" order by a.outdate");
            return BaseOp.ReturnDataTable(sql.ToString());
        }
        /// <summary>
        /// 历史日盘点
        /// </summary>
        public DataTable HisStorageFeeList(int arg_csid, string arg_bgdate, string arg_CountDay)
        {
            // Delegates the calculation to CallCommonService and returns only the first table of
            // its DataSet. An empty DataSet makes Tables[0] throw IndexOutOfRangeException.
            CallCommonService ser = new CallCommonService();

            return ser.CountHisDayWhsPd(arg_csid, arg_bgdate, arg_CountDay).Tables[0];
        }
        /// <summary>
        /// 历史日盘点
        /// </summary>
        public DataTable HisStorageFeeShowList(int arg_csid, string arg_bgdate, string arg_CountDay)
        {
            // Same as the overload above but calls CountHisDayWhsPd_Show, again returning only the
            // first table.
            CallCommonService ser = new CallCommonService();

            return ser.CountHisDayWhsPd_Show(arg_csid, arg_bgdate, arg_CountDay).Tables[0];
        }


        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="Arg_StoreID"></param>
        /// <returns></returns>
        public DataSet RetrieveRow(long Arg_StoreID)
        {
            // Loads one bill as a single batch of four statements. The result sets arrive as
            // header, detail (ordered by STOREDET_ID), fee and fee, which matches the table
            // indices of AddRow and SaveData.
            StringBuilder sql = new StringBuilder();
            sql.Append("select * from T_OM_STORE where store_id=");
            sql.Append(Arg_StoreID);
            sql.Append(";");

            sql.Append("select * from T_Om_StoreDetail where store_id=");
            sql.Append(Arg_StoreID);
            sql.Append(" order by  STOREDET_ID;");
            // Tables 2 and 3 are filled by identical queries on INSID, so both start with the same
            // fee rows.
            sql.Append("Select * From T_OM_STOREFEEDETAIL where  INSID=");
            sql.Append(Arg_StoreID);
            sql.Append(";");
            sql.Append("Select * From T_OM_STOREFEEDETAIL where  INSID=");
            sql.Append(Arg_StoreID);
            sql.Append(";");
            return BaseOp.ReturnDataSet(sql.ToString());
        }
        /// <summary>
        /// 判断能否删除
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <returns></returns>
        public string IsCanDele(long arg_StoreID)
        {
            // Counts outbound detail rows with a positive MBQTY, MFQTY or MOQTY among those whose
            // STORET_ID appears in T_OM_OUTSTOREDETAIL rows for this STORE_ID.
            StringBuilder sql = new StringBuilder();
            sql.Append("select count(*) from  (select STORET_ID from T_OM_OUTSTOREDETAIL where (MBQTY>0 or MFQTY>0 or MOQTY>0 ) and STORET_ID in(select STORET_ID from  T_OM_OUTSTOREDETAIL  where STORE_ID=");
            sql.Append(arg_StoreID);
            sql.Append(")) a");
            if (int.Parse(BaseOp.ReturnValu(sql.ToString())) > 0)
            {
                // A non-empty message means deletion is blocked. The empty string returned below
                // is the only "can delete" answer.
                return "该单已被拣货单使用，不能删除";
            }
            return "";
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <returns></returns>
        public int DelBill(long arg_StoreID)
        {
            // Deletes the detail rows, then the fee rows, then the header in one batch, so child
            // rows go before the header they reference.
            StringBuilder sql = new StringBuilder();
            sql.Append("Delete From T_Om_StoreDetail where STORE_ID=");
            sql.Append(arg_StoreID);
            sql.Append(";");
            sql.Append("Delete From T_OM_STOREFEEDETAIL where  INSID=");
            sql.Append(arg_StoreID);
            sql.Append(";");
            sql.Append("Delete From T_OM_STORE where STORE_ID=");
            sql.Append(arg_StoreID);
            sql.Append(";");
            // UpdateStorage runs only when ExcSql reports a positive value. A store id that
            // matched nothing returns 0 without that call.
            int val = BaseOp.ExcSql(sql.ToString());
            if (val > 0)
            {
                CallCommonService ser = new CallCommonService();
                ser.UpdateStorage(arg_StoreID);
            }
            return val;
        }

        /// <summary>
        /// 查询需要复制的单
        /// </summary>
        /// <param name="Arg_pdno"></param>
        /// <param name="arg_csid"></param>
        /// <returns></returns>
        public DataTable SelectPd(string arg_whsname, string arg_pdtype, string Arg_pdno, long arg_csid)
        {
            // The system parameter is read on every call. Only the exact value "Y" adds the CS_ID
            // filter, and any other value returns bills for every CS_ID.
            string stockflag = BaseOp.GetSysparaValue("487E99CAEE0F49E39C1E1B45A86C424F");
            DataTable tempt = null;
            StringBuilder sql = new StringBuilder();
            sql.Append(" select STORE_ID, BILLNO, BILLDATE, WHS_ID, expecdate, DELIVERYADDR,  finaldate, stype,  inType, closed ,cs_id ,ORDERNO,SUBNO,CARRIER_ID,CARRIER,CONTAINERNO ,SWITCHID, weight, QTY_PIECE , package ,sourceno  ,mblno ,carriageno ,remark,approve,dayagefee ,operatortype from T_OM_STORE where 1=1 ");
            if (stockflag == "Y")
            {
                sql.Append(" and CS_ID=");
                sql.Append(arg_csid);
            }
            // The warehouse is resolved from its name with an "=" subquery. A name matching no
            // warehouse returns no rows, and a name matching several makes the database reject the
            // single-row subquery.
            sql.Append("   and WHS_ID=(select WHS_ID from t_bi_whs where WHSNAME='");
            sql.Append((arg_whsname ?? "").Replace("'", "''"));
            sql.Append("') and orgid=");
            sql.Append(BaseOp.Orgid);
            // arg_pdtype chooses which column gets the contains-match. For example, "billno" with
            // "A01" adds billno like '%A01%', and "itemno" matches through the detail table. Any
            // other type adds no number filter.
            switch (arg_pdtype)
            {
                case "billno":
                    sql.Append(" and billno like '%");
                    sql.Append((Arg_pdno ?? "").Replace("'", "''"));
                    sql.Append("%'");
                    break;
                case "orderno":
                    sql.Append(" And orderno like '%");
                    sql.Append((Arg_pdno ?? "").Replace("'", "''"));
                    sql.Append("%'");
                    break;
                case "itemno":
                    sql.Append(" And store_id in(select store_id from T_Om_StoreDetail where itemno like '%");
                    sql.Append((Arg_pdno ?? "").Replace("'", "''"));
                    sql.Append("%')");
                    break;
            }

            sql.Append(" order by store_id");

            tempt = BaseOp.ReturnDataTable(sql.ToString());
            // The three Decimal columns do not come from the query. They are added afterwards, so
            // every returned row holds DBNull in them.
            tempt.Columns.Add("ADDWHFEE", Type.GetType("System.Decimal"));
            tempt.Columns.Add("ISEXIST", Type.GetType("System.Decimal"));
            tempt.Columns.Add("CHOOSE", Type.GetType("System.Decimal"));

            return tempt;
        }
        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="Arg_Set"></param>
        /// <returns></returns>
        public int SaveData(DataSet Arg_Set)
        {
            // Concatenates the save statements for all four tables and runs them as one ExcSql
            // call. The order is header, detail and then fees, matching the AddRow and RetrieveRow
            // indices.
            int val = 0;
            StringBuilder sql = new StringBuilder();
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "T_OM_STORE", "STORE_ID"));
            // The detail SQL is kept separately because its length decides below whether stock
            // needs recalculating.
            string arg_sql = BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "T_Om_StoreDetail", "STOREDET_ID");
            sql.Append(arg_sql);
            // Both fee tables are written to T_OM_STOREFEEDETAIL keyed by FEEDETAIL_ID.
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[2], "T_OM_STOREFEEDETAIL", "FEEDETAIL_ID"));
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[3], "T_OM_STOREFEEDETAIL", "FEEDETAIL_ID"));
            // When no table yields any SQL, nothing is executed and 0 is returned.
            if (sql.Length > 0)
            {
                val = BaseOp.ExcSql(sql.ToString());
                if (val > 0)
                {
                    // AcceptChanges runs only after a positive result. A failed or zero-row save
                    // keeps the row states, so the next attempt generates the same statements
                    // again.
                    Arg_Set.AcceptChanges();
                    // UpdateStorage is called only when detail SQL was produced, so header-only
                    // edits skip it. It reads STORE_ID from header row 0, so the header table must
                    // still hold a row.
                    if (arg_sql.Length > 0)
                    {
                        CallCommonService ser = new CallCommonService();
                        long StoreID = Convert.ToInt64(Arg_Set.Tables[0].Rows[0]["STORE_ID"]);
                        ser.UpdateStorage(StoreID);
                    }

                    // BaseOp.OpenSaved runs after every save that reports a positive result,
                    // whether or not detail rows changed.
                    BaseOp.OpenSaved();
                }
            }
            return val;
        }
        /// <summary>
        /// 保存送货单
        /// </summary>
        /// <param name="Arg_Set"></param>
        /// <returns></returns>
        public int SaveSendData(DataSet Arg_Set)
        {
            // Saves only the header and detail tables, ignoring any fee tables in the set.
            int val = 0;
            StringBuilder sql = new StringBuilder();
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "T_OM_STORE", "STORE_ID"));
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "T_Om_StoreDetail", "STOREDET_ID"));
            if (sql.Length > 0)
            {
                val = BaseOp.ExcSql(sql.ToString());
                if (val > 0)
                {
                    // Unlike SaveData, this calls UpdateStorage after every successful save, even
                    // when no detail rows changed, and it does not call BaseOp.OpenSaved.
                    Arg_Set.AcceptChanges();
                    CallCommonService ser = new CallCommonService();
                    long StoreID = Convert.ToInt64(Arg_Set.Tables[0].Rows[0]["STORE_ID"]);
                    ser.UpdateStorage(StoreID);


                }
            }
            return val;
        }
        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="Arg_FromRow"></param>
        /// <param name="Arg_ToRow"></param>
        public void SetItem(DataRow Arg_FromRow, DataRow Arg_ToRow)
        {
            // DBNull quantities become 0 before formatting, so the target always receives a number
            // for BOARDQTY, TRAYQTY and ADDWHFEE.
            decimal boardqty = Arg_FromRow["BOARDQTY"] == System.DBNull.Value ? 0 : Convert.ToDecimal(Arg_FromRow["BOARDQTY"]);
            decimal trayqty = Arg_FromRow["TRAYQTY"] == System.DBNull.Value ? 0 : Convert.ToDecimal(Arg_FromRow["TRAYQTY"]);
            decimal addwhfee = Arg_FromRow["ADDWHFEE"] == System.DBNull.Value ? 0 : Convert.ToDecimal(Arg_FromRow["ADDWHFEE"]);
            Arg_ToRow["CS_ID"] = Arg_FromRow["CS_ID"];
            Arg_ToRow["ITEMNO"] = Arg_FromRow["ITEMNO"];
            Arg_ToRow["SC_ID"] = Arg_FromRow["SC_ID"];
            Arg_ToRow["ORDERNO"] = Arg_FromRow["ORDERNO"];
            Arg_ToRow["ARRIVETIME"] = Arg_FromRow["ARRIVETIME"];
            Arg_ToRow["SUBNO"] = Arg_FromRow["SUBNO"];
            Arg_ToRow["CARRIAGENO"] = Arg_FromRow["CARRIAGENO"];
            Arg_ToRow["GROSSWEIGHT"] = Arg_FromRow["GROSSWEIGHT"];
            // ADDWHFEE and TRAYQTY are rounded to whole numbers with "F0" (12.4 becomes "12").
            // BOARDQTY keeps PubVar.VarDecimals places (with 2, 3.456 becomes "3.46"). The Decimal
            // columns then convert these strings back to decimal.
            Arg_ToRow["ADDWHFEE"] = addwhfee.ToString("F0");
            Arg_ToRow["GVOLUME"] = Arg_FromRow["GVOLUME"];
            Arg_ToRow["BOARDQTY"] = boardqty.ToString("F" + PubVar.VarDecimals);
            Arg_ToRow["XUNIT"] = Arg_FromRow["XUNIT"];
            Arg_ToRow["TRAYQTY"] = trayqty.ToString("F0");
            Arg_ToRow["SEALNO"] = Arg_FromRow["SEALNO"];
            // CLIENTID is always reset to "0" rather than copied from the source row.
            Arg_ToRow["CLIENTID"] = "0";
            Arg_ToRow["MARKNO"] = Arg_FromRow["MARKNO"];
            Arg_ToRow["SWITCHID"] = Arg_FromRow["SWITCHID"];
            Arg_ToRow["GOODSID"] = Arg_FromRow["GOODSID"];
            Arg_ToRow["CONTAINERNO"] = Arg_FromRow["CONTAINERNO"];
            Arg_ToRow["EXPIREDATE"] = Arg_FromRow["EXPIREDATE"];
            // Several targets read differently named source columns: OPERATORTYPE from
            // operatortype, CARRIERNAME from CARRIER, INDATE from BGDATE and OUTDATE from E_DATE.
            // The source row must carry all of them, or reading throws ArgumentException.
            Arg_ToRow["OPERATORTYPE"] = Arg_FromRow["operatortype"];
            Arg_ToRow["GPARENT"] = Arg_FromRow["GPARENT"];
            Arg_ToRow["SERIALNO"] = Arg_FromRow["SERIALNO"];
            Arg_ToRow["EDTIME"] = Arg_FromRow["EDTIME"];
            Arg_ToRow["GOODSID"] = Arg_FromRow["GOODSID"];
            Arg_ToRow["ORG_ID"] = Arg_FromRow["ORG_ID"];
            Arg_ToRow["USERDEFINED1"] = Arg_FromRow["USERDEFINED1"];
            Arg_ToRow["USERDEFINED2"] = Arg_FromRow["USERDEFINED2"];
            Arg_ToRow["PICKNO"] = Arg_FromRow["PICKNO"];
            Arg_ToRow["GPARENT"] = Arg_FromRow["GPARENT"];
            Arg_ToRow["OUTWEIGHT"] = Arg_FromRow["OUTWEIGHT"];
            Arg_ToRow["CHOOSE"] = Arg_FromRow["CHOOSE"];
            Arg_ToRow["PIECEQTY"] = Arg_FromRow["PIECEQTY"];
            Arg_ToRow["ISEXIST"] = Arg_FromRow["ISEXIST"];
            Arg_ToRow["SKUNAME"] = Arg_FromRow["SKUNAME"];
            Arg_ToRow["BATCHNO"] = Arg_FromRow["BATCHNO"];
            Arg_ToRow["PRODUCTNO"] = Arg_FromRow["PRODUCTNO"];
            Arg_ToRow["LABELCODE"] = Arg_FromRow["LABELCODE"];
            Arg_ToRow["USERDEFINED4"] = Arg_FromRow["USERDEFINED4"];
            Arg_ToRow["PRODUCTDATE"] = Arg_FromRow["PRODUCTDATE"];
            Arg_ToRow["USERDEFINED3"] = Arg_FromRow["USERDEFINED3"];
            Arg_ToRow["CARRIERNAME"] = Arg_FromRow["CARRIER"];
            Arg_ToRow["INDATE"] = Arg_FromRow["BGDATE"];
            Arg_ToRow["OUTDATE"] = Arg_FromRow["E_DATE"];
            // The ini setting is read on each call. REMARK is copied only when it is exactly "Y",
            // and otherwise the target keeps its existing remark.
            string darpick = BaseOp.ReadIniData(PubString.infoini, PubString.inisetion10, "");
            if (darpick == "Y")
            {
                Arg_ToRow["REMARK"] = Arg_FromRow["remark"];
            }
        }
        /// <summary>
        /// 增加单据
        /// </summary>
        /// <param name="Arg_Table"></param>
        /// <param name="Arg_Currentrow"></param>
        /// <param name="Arg_index"></param>
        public int AddOutPd(DataTable Arg_Table, DataRow Arg_Currentrow, int Arg_index, DataRow[] Arg_SelectRow)
        {
            // Places selected stock rows into the detail table around the row being edited and
            // returns how many rows were placed.
            int count = 0;
            DataRow temprow = null;
            DataRow[] existrows = null;
            long releid = 0;
            foreach (DataRow row in Arg_SelectRow)
            {
                // An item is treated as already present when any row in Arg_Table has the same
                // itemno. The filter compares the ITEMNO text of the selected row.
                existrows = Arg_Table.Select("itemno='" + row["ITEMNO"].ToString() + "'");
                if (existrows.Length > 0)
                {
                    // A selected item that is already present is not placed and not counted. It
                    // only clears ORDERNO on the current row.
                    Arg_Currentrow["ORDERNO"] = "";
                }
                else
                {
                    // The first new item overwrites the current row itself, and only later items
                    // get new rows with fresh STOREDET_ID keys.
                    if (count == 0)
                    {
                        SetItem(row, Arg_Currentrow);
                    }
                    else
                    {
                        releid = BaseOp.GetTableId("T_Om_StoreDetail");
                        temprow = Arg_Table.NewRow();
                        temprow["STORE_ID"] = Arg_Currentrow["STORE_ID"];
                        temprow["STOREDET_ID"] = releid;
                        SetItem(row, temprow);
                        // New rows go right after the current row in selection order. For example,
                        // with Arg_index 4 and three new items, the first fills row 4, the second
                        // is inserted at 5 and the third at 6.
                        Arg_Table.Rows.InsertAt(temprow, Arg_index + count);
                    }
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// 增加单据
        /// </summary>
        /// <param name="Arg_Table"></param>
        /// <param name="Arg_Storeid"></param>
        /// <param name="Arg_SelectRow"></param>
        public int AddOutPd(DataTable Arg_Table, int Arg_Storeid, DataRow[] Arg_SelectRow)
        {
            // Appends one new detail row per selected row to the end of Arg_Table. Each row gets a
            // fresh STOREDET_ID and the given store id, and no selected row is skipped.
            int count = 0;
            DataRow temprow = null;
            DataRow[] existrows = null;
            long releid = 0;
            foreach (DataRow row in Arg_SelectRow)
            {
                existrows = Arg_Table.Select("itemno='" + row["ITEMNO"].ToString() + "'");
                releid = BaseOp.GetTableId("T_Om_StoreDetail");
                temprow = Arg_Table.NewRow();
                temprow["STORE_ID"] = Arg_Storeid;
                temprow["STOREDET_ID"] = releid;
                SetItem(row, temprow);
                Arg_Table.Rows.Add(temprow);
                count++;
            }
            return count;
        }
        /// <summary>
        /// 查询单据
        /// </summary>
        /// <param name="arg_where"></param>
        /// <param name="arg_type"></param>
        /// <returns></returns>
        public DataTable SelectPdList(string arg_where, string arg_type)
        {
            StringBuilder sql = new StringBuilder();
            // The organisation condition is added to the caller's filter, and each branch below
            // also adds " and a.orgid=", so the final query lists that condition twice.
            arg_where = arg_where + " and a.orgid=" + BaseOp.Orgid.ToString();
            // Exactly one source is queried depending on arg_type. All five branches order by
            // store_id, so each source must have that column.
            if (arg_type == "T_OM_STORE")
            {
                sql.Append("select * from T_OM_STORE a where 1=1");
                sql.Append(" and a.orgid=");
                sql.Append(BaseOp.Orgid);
                sql.Append(arg_where);
                sql.Append(" order by store_id");
            }
            if (arg_type == "V_AssetsList")
            {
                sql.Append("select * from V_AssetsList a where 1=1");
                sql.Append(" and a.orgid=");
                sql.Append(BaseOp.Orgid);
                sql.Append(arg_where);
                sql.Append(" order by store_id");
            }
            if (arg_type == "V_AssetsListSub")
            {
                sql.Append("select * from V_AssetsListSub a where 1=1");
                sql.Append(" and a.orgid=");
                sql.Append(BaseOp.Orgid);
                sql.Append(arg_where);
                // Keeps rows whose CSNO, reformatted with dots after its third and fourth
                // characters, equals F_NO. For example, CSNO 'ABC1234' becomes 'ABC.1.234'.
                sql.Append(" and substr(CSNO,1,3)||'.'||substr(CSNO,4,1)||'.'||substr(CSNO,5)=F_NO");
                sql.Append(" order by store_id");
            }
            if (arg_type == "T_OM_SPLITWORKSHEET")
            {
                sql.Append("select * from T_OM_SPLITWORKSHEET a where 1=1");
                sql.Append(" and a.orgid=");
                sql.Append(BaseOp.Orgid);
                sql.Append(arg_where);
                sql.Append(" order by store_id");
            }
            if (arg_type == "V_SUBSTORAGE")
            {
                sql.Append("select * from  V_SUBSTORAGE a where 1=1");
                sql.Append(" and a.orgid=");
                sql.Append(BaseOp.Orgid);
                sql.Append(arg_where);
                sql.Append(" order by store_id");
            }
            // If arg_type matches none of the five names, sql stays empty and the empty string is
            // what gets passed on.
            return BaseOp.ReturnDataTable(sql.ToString());
        }

        /// <summary>
        /// 获取入库状态
        /// </summary>
        /// <param name="arg_storID"></param>
        /// <returns></returns>
        public string GetInstatus(long arg_storID)
        {
            StringBuilder sql = new StringBuilder();
            // Returns STATU, the same column isOffStatu reads. This version ends the statement
            // with a semicolon.
            sql.Append("Select STATU from t_om_store where store_id=");
            sql.Append(arg_storID);
            sql.Append(";");
            return BaseOp.ReturnValu(sql.ToString());

        }
        /// <summary>
        /// 返回打印记录集
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <returns></returns>
        public DataSet BillPrint(string arg_StoreID)
        {
            // long.Parse turns the id into a number before it is inserted, so non-numeric text
            // throws FormatException instead of reaching the query.
            return BaseOp.ReturnDataSet("select * from V_PRINTSTORE where store_id=" + long.Parse(arg_StoreID).ToString() + " order by storedet_id; ");
        }

        /// <summary>
        /// 打印入库单
        /// </summary>
        /// <param name="_storeid"></param>
        /// <param name="arg_reportname"></param>
        public void BillPrint(string _storeid, string arg_reportname)
        {
            // Loads the print view for one bill, ordered by storedet_id, and hands it to
            // BaseOp.Print with the chosen report name.
            StringBuilder builder = new StringBuilder("select * from V_PRINTSTORE where store_id=");
            builder.Append(long.Parse(_storeid));
            builder.Append(" order by storedet_id");
            DataSet dataset = BaseOp.ReturnDataSet(builder.ToString());
            BaseOp.Print(dataset, arg_reportname, "", "");
         
        }

        /// <summary>
        /// 返回打印记录集
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <param name="arg_billreportid"></param>
        /// <returns></returns>
        public DataSet BillPrint(string arg_StoreID, int arg_billreportid)
        {
            DataSet dataset = null;
            // Finds active report rows (STAT "Y") for the given report id, sorted by
            // T_BI_SONBILLREPORT_ID, and uses only the first one.
            DataRow[] rows = BaseOp.BillReport.Select("T_BI_BILLREPORT_ID='" + arg_billreportid.ToString() + "' and STAT='Y'", "T_BI_SONBILLREPORT_ID");
            if (rows.Length > 0)
            {
                string arg_sql = rows[0]["FORMULA"] == System.DBNull.Value ? "" : rows[0]["FORMULA"].ToString();
                // The report's FORMULA is the query text, with {0} replaced by the numeric store
                // id. For example, "select * from v where store_id={0}" with "105" becomes
                // store_id=105.
                arg_sql = arg_sql.Replace("{0}", long.Parse(arg_StoreID).ToString());
                dataset = BaseOp.ReturnDataSet(arg_sql);

            }
            // Returns null when no active report row exists, so callers must check before using
            // the DataSet.
            return dataset;
        }

        /// <summary>
        /// 打印入分批单
        /// </summary>
        /// <param name="_storeid"></param>
        /// <param name="arg_reportname"></param>
        public void SplitPrint(string _storeid, string arg_reportname)
        {            
            // Same flow as the printing BillPrint overload, but it reads V_PRINTSPLITSTORE ordered
            // by STOREDET_ID.
            StringBuilder builder = new StringBuilder("select * from V_PRINTSPLITSTORE where store_id=");
            builder.Append(long.Parse(_storeid));
            builder.Append(" order by STOREDET_ID");
            DataSet dataset = BaseOp.ReturnDataSet(builder.ToString());            
            BaseOp.Print(dataset, arg_reportname, "", "");

        }

        /// <summary>
        /// 执行自动计算明细费用
        /// </summary>
        /// <param name="arg_csid"></param>
        private void AutoComputeCsDaystorageFee(long arg_csid)
        {
             // Runs the stored procedure Auto_ComputeCsDayStorageFee for one CS_ID inside an
             // anonymous Begin…End block.
             BaseOp.ExcStr("Begin Auto_ComputeCsDayStorageFee(" + arg_csid.ToString() + "); End;");

        }
        /// <summary>
        /// 返回报表数据集
        /// </summary>
        /// <param name="arg_storeid">主表ID</param>
        /// <returns></returns>
        public DataSet SendReport(long arg_storeid)
        {
            CallReportService ser = new CallReportService();

            // Passes the store id together with the fixed report number 22 to
            // CallReportService.SendReport.
            return ser.SendReport(arg_storeid, 22);

        }
        /// <summary>
        /// 返回提货单据集
        /// </summary>
        /// <returns></returns>
        public DataSet StatFee(string arg_csno, string arg_cs_no, string arg_orderno, string arg_carryno, string arg_bgdate, string arg_eddate, string arg_stype, string arg_Feetype, string arg_storetype)
        {
            CallReportService ser = new CallReportService();

            // Forwards all filter strings unchanged to CallReportService.StatFee and returns its
            // DataSet.
            return ser.StatFee(arg_csno, arg_cs_no, arg_orderno, arg_carryno, arg_bgdate, arg_eddate, arg_stype, arg_Feetype, arg_storetype);

        }
        /// <summary>
        /// 更新转仓情况
        /// </summary>
        /// <returns></returns>
        public int Refered(long arg_StoreID, string arg_refered)
        {
            // The numeric id is concatenated first, and the escaped flag is then inserted at {0}
            // with string.Format.
            string arg_sql = "update t_om_store set refered='{0}' where store_id=" + arg_StoreID.ToString();
            arg_sql = string.Format(arg_sql, (arg_refered ?? "").Replace("'", "''"));
            return BaseOp.ExcSql(arg_sql);
        }

        /// <summary>
        /// 返回转仓剩余数量
        /// </summary>
        /// <param name="arg_Trackid"></param>
        /// <returns></returns>
        public double StorageQty(long arg_Trackid)
        {
            StringBuilder sql = new StringBuilder();
            // Counts the detail rows that carry this TRACKID and returns the count as a double.
            sql.Append(" select count(*) from T_OM_STOREDETAIL  where TRACKID=");
            sql.Append(arg_Trackid);
            return Convert.ToDouble(BaseOp.ReturnValu(sql.ToString()));

        }
        /// <summary>
        /// 返回预约编号剩余数量
        /// </summary>
        /// <param name="pre_id"></param>
        /// <returns></returns>
        public double AffirmQty(string pre_id)
        {
            StringBuilder sql = new StringBuilder();
            // Counts headers with this PRE_ID whose REMARK1 is "Y". long.Parse throws on an id
            // that is not numeric.
            sql.Append(" select count(*) from T_OM_STORE  where PRE_ID=");
            sql.Append(long.Parse(pre_id));
            sql.Append(" and remark1='Y'");
            return Convert.ToDouble(BaseOp.ReturnValu(sql.ToString()));

        }
        /// <summary>
        /// 获取库存数量
        /// </summary>
        /// <param name="arg_row"></param>
        public void StorageQty(DataRow arg_row)
        {
            DataTable dt = null;
            string itemno = arg_row["ITEMNO"].ToString();
            // The item number is inserted without quotes, so the comparison is numeric.
            string sql = " select boardqty,traceqty,p_qty,f_qty,b_qty,TRAYQTY,CS_ID from t_se_storedetail where itemno=" + itemno;
            dt = BaseOp.ReturnDataTable(sql);
            // These columns are added after the query has run, so every loaded row holds DBNull in
            // them. The checks below turn those into 0.
            dt.Columns.Add("ADDWHFEE", Type.GetType("System.Decimal"));
            dt.Columns.Add("ISEXIST", Type.GetType("System.Decimal"));
            dt.Columns.Add("CHOOSE", Type.GetType("System.Decimal"));
            if (dt.Rows.Count > 0)
            {
                // Only the first matching stock row is used, even when several rows share the item
                // number.
                decimal boardqty = dt.Rows[0]["BOARDQTY"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["BOARDQTY"]);
                decimal trayqty = dt.Rows[0]["TRAYQTY"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["TRAYQTY"]);
                decimal addwhfee = dt.Rows[0]["ADDWHFEE"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["ADDWHFEE"]);
                decimal isexist = dt.Rows[0]["ISEXIST"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["ISEXIST"]);
                decimal choose = dt.Rows[0]["CHOOSE"] == System.DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[0]["CHOOSE"]);
                arg_row["CS_ID"] = dt.Rows[0]["CS_ID"];
                // ADDWHFEE, BOARDQTY and TRAYQTY are formatted with PubVar.VarDecimals places,
                // while ISEXIST and CHOOSE use PubString.decimalFormat.
                arg_row["ADDWHFEE"] = addwhfee.ToString("F" + PubVar.VarDecimals);
                arg_row["BOARDQTY"] = boardqty.ToString("F" + PubVar.VarDecimals);
                arg_row["TRAYQTY"] = trayqty.ToString("F" + PubVar.VarDecimals);
                arg_row["ISEXIST"] = isexist.ToString(PubString.decimalFormat);
                arg_row["CHOOSE"] = choose.ToString(PubString.decimalFormat);
            }
            else
            {
                // With no stock row, all six fields are set to 0, so they are never left DBNull
                // after this call.
                arg_row["CS_ID"] = 0;
                arg_row["ADDWHFEE"] = 0;
                arg_row["BOARDQTY"] = 0;
                arg_row["TRAYQTY"] = 0;
                arg_row["ISEXIST"] = 0;
                arg_row["CHOOSE"] = 0;
            }
        }
        /// <summary>
        /// 操作单打印
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <returns></returns>
        public DataSet WorksheetPrint(long arg_StoreID)
        {
            // Returns the worksheet rows of one bill whose STATE is not '0'.
            return BaseOp.ReturnDataSet("select * from V_WORKSHEET where STATE!='0' and store_id=" + arg_StoreID.ToString());

        }
        /// <summary>
        /// 操作单打印
        /// </summary>
        /// <param name="arg_StoreID"></param>
        /// <returns></returns>
        public DataSet WhsWorkPrint(long arg_StoreID)
        {
            // decode maps undertype 'A' and 'N' to one department label and 'I' to another. Any
            // other value, or no matching stock row in the left join, gives a null wtype.
            return BaseOp.ReturnDataSet("select a.*,decode(b.undertype,'A','机械部','I','手工部','N','机械部') as wtype from T_OM_SPLITWORKSHEET a left join t_se_storedetail b on a.pick_id=b.pick_num where a.store_id=" + arg_StoreID.ToString());

        }
        /// <summary>
        /// 导出种类清单
        /// </summary>
        /// <param name="arg_storeid"></param>
        public void Export(long arg_storeid, int arg_exportid, string arg_type, string arg_filename)
        {
            // arg_type must contain at least two names separated by ';', such as
            // "T_OM_STORE;T_OM_STOREDETAIL". With fewer, indexing [1] throws
            // IndexOutOfRangeException.
            string arg_table1 = arg_type.Split(';')[0];//查询数据表1名称
            string arg_table2 = arg_type.Split(';')[1];//查询数据表2名称

            string arg_path = BaseClient.PublicClass.GetDefaultDir(); //取得输出目录           
            // When no default output directory is set, the method returns without any message.
            if (string.IsNullOrEmpty(arg_path))
            {
                return;
            }
            // The Excel file is named from arg_filename and placed in the output directory, so an
            // existing file with that name is the target.
            string arg_file = arg_path + @"\" + arg_filename + ".xls";
            CallFileManageService fileser = new CallFileManageService();
            // Fetches the template through CallFileManageService.Compress, using a path built from
            // the organisation id and an entry named after arg_exportid with ".xml".
            byte[] filebyte = fileser.Compress(@"GENTEMP\EX" + BaseOp.Orgid.ToString() + ".TXT", arg_exportid.ToString() + ".xml");//压缩 文件
            if (filebyte != null)
            {
                // The template bytes are written to arg_file first, and the data is then exported
                // into that file. A non-positive result ends the export without a message.
                int val = fileser.Decompress(filebyte, arg_file);//还原文件
                if (val > 0)
                {
                    // Table 0 carries the header and table 1 the detail rows, as ReturnDataSet
                    // orders them.
                    DataSet arg_dataset = ReturnDataSet(arg_storeid, arg_table1, arg_table2);
                    int arg_count = BaseClient.DataExPort.ExportExcel(arg_exportid, arg_dataset.Tables[0], arg_dataset.Tables[1], arg_file);
                    if (arg_count > 0)//导EXCEL
                    {
                        // The user is asked whether to open the file, and only a Yes answer starts
                        // it with Process.Start.
                        if (BaseOp.Msg("\"导出 Excel数据完成，文件已经被保存，是否要打开此文件\"", 2) == DialogResult.Yes)
                        {
                            System.Diagnostics.Process.Start(arg_file);
                        }
                    }
                   
                }
               
            }
            else
            {
                // A null template byte array is the only failure that shows a message.
                BaseOp.Msg("未能找到模板...");
            }
        }
        /// <summary>
        /// 导出 返回数据集
        /// </summary>
        /// <param name="Arg_StoreID"></param>
        /// <returns></returns>
        public DataSet ReturnDataSet(long Arg_StoreID, string arg_mtype, string arg_dtype)
        {
            string arg_sql1 = "";
            string arg_sql2 = "";
            // Any header type other than "T_OM_STORE" is treated as an outbound bill keyed by
            // outstore_id. Any detail type other than "T_OM_STOREDETAIL" likewise selects the
            // outbound view.
            if (arg_mtype == "T_OM_STORE")
            {
                arg_sql1 = "select * from t_om_store where store_id=" + Arg_StoreID.ToString() + ";";
            }
            else//T_OM_OUTSTORE
            {
                arg_sql1 = "select * from T_OM_OUTSTORE where outstore_id=" + Arg_StoreID.ToString() + ";";
            }
            if (arg_dtype == "T_OM_STOREDETAIL")
            {
                arg_sql2 = "select * from V_Export_t_om_Store where store_id=" + Arg_StoreID.ToString() + " order by storedet_id; ";
            }
            else//T_OM_OUTSTOREDETAIL
            {
                arg_sql2 = "select * from V_Export_T_OM_OUTSTORE where outstore_id=" + Arg_StoreID.ToString() + " order by storedet_id; ";
            }

            // Both statements run as one batch, giving exactly two tables: header first, then
            // detail.
            return BaseOp.ReturnDataSet(arg_sql1 + arg_sql2);
        }

        /// <summary>
        /// 增加收费
        /// </summary>
        /// <returns></returns>
        public DataSet AddSplitRow(string arg_intype)
        {
            long arg_tableid = 0;
            DateTime serdate;
            StringBuilder sbSettle = new StringBuilder();
            // The "where 1=2" queries return no rows but give five empty tables that carry the
            // database column layout. The order is header, detail, fee, fee, worksheet, the same
            // as RetrieveSplitRow and SaveSplitData.
            sbSettle.Append(@"select * from t_om_store where 1=2;");
            sbSettle.Append(@"select * from t_om_storedetail where 1=2;");
            sbSettle.Append(@"select * from t_om_storefeedetail where 1=2;");
            sbSettle.Append(@"select * from t_om_storefeedetail where 1=2;");
            sbSettle.Append(@"select * from t_om_splitworksheet where 1=2;");

            DataSet tempds = BaseOp.ReturnDataSet(sbSettle.ToString());
            // The header row is filled like AddRow's, except that MAKED gets the DateTime directly
            // and INSTYPE is set to "B".
            DataRow tempt = tempds.Tables[0].NewRow();
            arg_tableid = BaseOp.GetTableId("t_om_store");
            serdate = BaseOp.GetServerDateTime();
            tempt["STORE_ID"] = arg_tableid;
            tempt["CLIENTID"] = "0";
            tempt["MAKED"] = serdate;
            tempt["MAKER"] = BaseOp.Username; //当前经办人
            tempt["DEPT"] = BaseOp.Dept;
            tempt["DEPTID"] = BaseOp.Deptid;
            tempt["APPROVER"] = BaseOp.Userid;
            tempt["ORGID"] = BaseOp.Orgid;
            tempt["BGDATE"] = serdate.ToString(PubString.sqlDate);
            tempt["BILLNO"] = PubVar.VarStoreBillno;
            tempt["STATU"] = "N";
            tempt["APPROVE"] = "N";
            tempt["INTYPE"] = arg_intype;
            tempt["OPERATIONMODE"] = PubVar.VarOperationMode;
            tempt["FROMWHS"] = "H";
            tempt["INSTYPE"] = "B";
            tempt["QTY_PIECE"] = 0;
            // As in AddRow, WHS_ID is preset only when BaseOp.whs has exactly one row.
            if (BaseOp.whs.Rows.Count == 1)
            {
                tempt["WHS_ID"] = BaseOp.whs.Rows[0]["WHS_ID"];
            }
            tempds.Tables[0].Rows.Add(tempt);
            return tempds;
        }

        /// <summary>
        /// 查询收费
        /// </summary>
        /// <param name="Arg_StoreID"></param>
        /// <returns></returns>
        public DataSet RetrieveSplitRow(long Arg_StoreID)
        {
            // Loads the same four result sets as RetrieveRow, plus the split worksheet rows
            // ordered by SPLITSHEET_ID as table 4.
            StringBuilder sql = new StringBuilder();
            sql.Append("select * from T_OM_STORE where store_id=");
            sql.Append(Arg_StoreID);
            sql.Append(";");

            sql.Append("select * from T_Om_StoreDetail where store_id=");
            sql.Append(Arg_StoreID);
            sql.Append(" order by  STOREDET_ID;");
            sql.Append("Select * From T_OM_STOREFEEDETAIL where  INSID=");
            sql.Append(Arg_StoreID);
            sql.Append(";");
            sql.Append("Select * From T_OM_STOREFEEDETAIL where  INSID=");
            sql.Append(Arg_StoreID);
            sql.Append(";");
            sql.Append("Select * From T_OM_SPLITWORKSHEET where  STORE_ID=");
            sql.Append(Arg_StoreID);
            sql.Append(" order by  SPLITSHEET_ID;");
            return BaseOp.ReturnDataSet(sql.ToString());
        }
        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="Arg_Set"></param>
        /// <returns></returns>
        public int SaveSplitData(DataSet Arg_Set)
        {
            int val = 0;
            StringBuilder sql = new StringBuilder();
            // Saves header, detail, both fee tables and the worksheet table in one ExcSql batch,
            // in the AddSplitRow table order.
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "T_OM_STORE", "STORE_ID"));
            string arg_sql = BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "T_Om_StoreDetail", "STOREDET_ID");
            sql.Append(arg_sql);
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[2], "T_OM_STOREFEEDETAIL", "FEEDETAIL_ID"));
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[3], "T_OM_STOREFEEDETAIL", "FEEDETAIL_ID"));
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[4], "T_OM_SPLITWORKSHEET", "SPLITSHEET_ID"));

            if (sql.Length > 0)
            {
                val = BaseOp.ExcSql(sql.ToString());
                if (val > 0)
                {
                    // After a positive result, row states are accepted, UpdateStorage runs only if
                    // detail SQL was produced, and BaseOp.OpenSaved follows, as in SaveData.
                    Arg_Set.AcceptChanges();
                    if (arg_sql.Length > 0)
                    {
                        CallCommonService ser = new CallCommonService();
                        long StoreID = Convert.ToInt64(Arg_Set.Tables[0].Rows[0]["STORE_ID"]);
                        ser.UpdateStorage(StoreID);
                    }

                    BaseOp.OpenSaved();
                }
            }
            return val;
        }

        /// <summary>
        /// 仓储费
        /// </summary>
        /// <returns></returns>
        public DataSet AddWhsDayhFee()
        {
            // Returns three empty tables (header, fee, daily fee view) that carry their database
            // layout, in the order that RetrieveWhsDayhFee and SaveWhsDayhFee use.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select * from t_om_store where 1=2;");
            sql.Append(@"select * from t_om_storefeedetail where 1=2;");
            sql.Append(@"select * from V_T_OM_HISWHSDAYHFEE where 1=2;");
            return BaseOp.ReturnDataSet(sql.ToString());
        }
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="arg_where"></param>
        /// <returns></returns>
        public DataSet RetrieveWhsDayhFee(string arg_where)
        {

            //查询主表 
            //查询不足一个月的
            StringBuilder sql = new StringBuilder();
            // The same arg_where text is appended to all three queries without an alias. It may
            // only name columns that exist in both t_om_store and t_om_storefeedetail.
            sql.Append(@"select * from t_om_store where 1=1 ");
            sql.Append(arg_where);
            // Only headers with cs_id=0 are returned, and the daily-fee subquery below applies the
            // same restriction.
            sql.Append(" and cs_id=0 ; ");

            //查询仓库费
            sql.Append(@"select * from t_om_storefeedetail where 1=1 ");
            sql.Append(arg_where);
            // Fee rows are not limited to cs_id=0 headers. They follow arg_where alone and are
            // ordered by feecode and then billno.
            sql.Append(" order by feecode,billno; ");

            //查询仓储日费
            sql.Append(@"select * from V_T_OM_HISWHSDAYHFEE where store_id in (select store_id from t_om_store where 1=1 ");
            sql.Append(arg_where);
            sql.Append(" and cs_id=0); ");

            return BaseOp.ReturnDataSet(sql.ToString());

        }

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="Arg_Set"></param>
        /// <returns></returns>
        public int SaveWhsDayhFee(DataSet Arg_Set)
        {
            int val = 0;
            StringBuilder sql = new StringBuilder();
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "T_OM_STORE", "STORE_ID"));
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "T_OM_STOREFEEDETAIL", "FEEDETAIL_ID"));
            // Table 2 comes from the view V_T_OM_HISWHSDAYHFEE but is written to
            // T_OM_HISWHSDAYHFEE, keyed by STORE_ID.
            sql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[2], "T_OM_HISWHSDAYHFEE", "STORE_ID"));
            if (sql.Length > 0)
            {
                val = BaseOp.ExcSql(sql.ToString());
                if (val > 0)
                {
                    // Unlike the other save methods, a successful save here only accepts the
                    // changes. It neither calls UpdateStorage nor calls OpenSaved.
                    Arg_Set.AcceptChanges();
                }
            }
            return val;
        }

        /// <summary>
        /// 出库更新明细数量
        /// </summary>
        public void UpateChangeQty(string arg_trackidlist)
        {
            // The list is split on ';', and each part that parses as a long gets its own statement
            // built from reSql. For example, "12;;abc;7" runs for 12 and 7 and skips the empty
            // part and "abc".
            string[] arg_trackid = arg_trackidlist.Split(';');
            string reSql = "select * from  V_T_OM_INSTOREKA1 where trackid={0}";
            foreach (string temp in arg_trackid)
            {
                long trackid;
                if (!long.TryParse(temp, out trackid))
                {
                    continue;
                }
                string str_sql = string.Format(reSql, trackid);
                BaseOp.ExcSql(str_sql);
            }

        }
        /// <summary>
        /// 返回最小的转仓时间
        /// </summary>
        /// <param name="arg_csname"></param>
        /// <returns></returns>
        public DateTime GetMinIndate(string arg_csname)
        {
            // Falls back to the local DateTime.Now when the customer has no header with STATU "Y"
            // in this organisation.
            DateTime retTime = DateTime.Now;
            string strSql = "select * from t_om_store where csname='{0}' and orgid='{1}' and statu='Y' order by bgdate asc ";
            strSql = string.Format(strSql, (arg_csname ?? "").Replace("'", "''"), BaseOp.Orgid);
            DataTable tempt = BaseOp.ReturnDataTable(strSql);
            if (tempt.Rows.Count > 0)
            {
                // The rows are sorted by bgdate ascending, so row 0 holds the earliest BGDATE.
                retTime = Convert.ToDateTime(tempt.Rows[0]["BGDATE"]);
            }
            return retTime;
        }

        /// <summary>
        /// 出库提示信息
        /// </summary>
        /// <param name="csid"></param>
        /// <param name="arg_table"></param>
        /// <returns></returns>
        public DataTable OutTips(string csid, DataTable arg_table)
        {
            // Builds a quoted, comma-separated list from the USERDEFINED1 values of the rows and
            // returns the active tips whose remark is in that list.
            string arg_values = "";
            string arg_value;
            foreach (DataRow row in arg_table.Rows)
            {
                // Deleted rows are skipped because reading a current value from a Deleted row
                // throws DeletedRowInaccessibleException.
                if (row.RowState != DataRowState.Deleted)
                {
                    arg_value = row["USERDEFINED1"].ToString().Replace("'", "''");
                    // Empty values are left out. For example, rows "A", "" and "B'C" give " 'A'
                    // ,'B''C' ".
                    if (arg_value != "")
                    {
                        if (arg_values == "")
                        {
                            arg_values = " '" + arg_value + "' ";
                        }
                        else
                        {
                            arg_values = arg_values + " ,'" + arg_value + "' ";
                        }
                    }
                }
            }
            // With no values, the list becomes '' so the IN clause stays well formed and matches
            // only an empty remark.
            if (arg_values == "")
            {
                arg_values = "''";
            }
            // Tips must belong to this arriveid and be current: indate before sysdate and outdate
            // on or after it.
            string strSql = "select * from T_BAS_UNUSUALTIPS where arriveid='" + (csid ?? "").Replace("'", "''") + "' and indate<sysdate and outdate>=sysdate and remark in (" + arg_values + ")";
            return BaseOp.ReturnDataTable(strSql);

        }

        /// <summary>
        /// Counts the detail rows of one store that already have a positive cs_id. long.Parse
        /// rejects a store id that is not numeric.
        /// </summary>
        public int IsBH (string storeid)
        {
            StringBuilder sql = new StringBuilder(" select count(*) from T_OM_STOREDETAIL  where STORE_ID=");
            sql.Append(long.Parse(storeid));
            sql.Append(" and cs_id>0 ");
            return int.Parse(BaseOp.ReturnValu(sql.ToString()));
        }
    }
}
