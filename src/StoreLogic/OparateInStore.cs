/*
 * Reads and writes inbound stock bills, each a StoreIn header with StoreProgram_ChangeLog detail
 * lines and two sets of Fee_D rows. Queries are built as SQL text and run through static BaseOp
 * helpers, which also hold the session state read here, such as Orgid, Username, Userid, Deptid,
 * Datarang and the warehouse table whs. AddRow shapes a new bill as a four-table DataSet,
 * RetrieveRow reloads one in the same table order, and SaveData writes all four back in one batch,
 * then has the common service recompute storage. List queries share CreateWhere for their
 * data-range and permission filters.
 */
using BaseClient;
using System;
using System.Data;

using System.Text;

namespace StoreLogic
{
    /// <summary>
    /// Holds no fields of its own; every method works from its arguments and the static BaseOp and
    /// GetBaseData state, so an instance carries nothing between calls.
    /// </summary>
    public class OparateInStore
    {

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. ab'c
        /// becomes ab''c; null passes through as null.
        /// </summary>
        private static string SqlText(string arg_value)
        {
            return arg_value == null ? null : arg_value.Replace("'", "''");
        }

        /// <summary>
        /// Counts StoreIn bills in the current organisation that carry this bill number; 0 means no
        /// bill uses it, anything higher means it is already taken.
        /// </summary>
        public int IsExistbillno(string Arg_billno)
        {

            StringBuilder strSql = new StringBuilder("SELECT COUNT(Storeid) FROM StoreIn WHERE BillNO='");
            strSql.Append(SqlText(Arg_billno));
            
            // The organisation id is appended unquoted because Orgid is numeric, so only the bill
            // number sits between quotes.
            strSql.Append("' AND ORGID=");
            strSql.Append(BaseOp.Orgid);
            strSql.Append("");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /// <summary>
        /// Unlike IsExistbillno this returns the Storeid of a bill with the seal number rather than
        /// a count; if the lookup comes back as an empty string, int.Parse throws a
        /// FormatException.
        /// </summary>
        public int IsExistsealno(string Arg_sealno)
        {

            StringBuilder strSql = new StringBuilder("SELECT Storeid FROM StoreIn WHERE SealNO='");
            strSql.Append(SqlText(Arg_sealno));
            
            strSql.Append("' AND ORGID=");
            strSql.Append(BaseOp.Orgid);
            strSql.Append("");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /// <summary>
        /// Matches on the Orderno column and returns the Storeid of that bill in the current
        /// organisation, parsed as an int.
        /// </summary>
        public int IsExistCarriageno(string Arg_orderno)
        {

            StringBuilder strSql = new StringBuilder("SELECT Storeid FROM StoreIn WHERE Orderno='");
            strSql.Append(SqlText(Arg_orderno));
            
            strSql.Append("' AND ORGID=");
            strSql.Append(BaseOp.Orgid);
            strSql.Append("");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /// <summary>
        /// Matches the value against the BarCode4 column of StoreIn and returns that bill's
        /// Storeid; BarCode4 is also where UpdateStoreToPd stores the incoming p2 value.
        /// </summary>
        public int IsExistinstoreno(string Arg_instoreno)
        {

            StringBuilder strSql = new StringBuilder("SELECT Storeid FROM StoreIn WHERE BarCode4='");
            strSql.Append(SqlText(Arg_instoreno));
            strSql.Append("' AND ORGID=");
            strSql.Append(BaseOp.Orgid);
            strSql.Append("");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /// <summary>
        /// Returns the Binid of the BinSetUp row with this bin number inside warehouse arg_whsid;
        /// there is no organisation filter, so the warehouse id alone scopes the search.
        /// </summary>
        public int IsExistsBinno(int arg_whsid, string arg_binno)
        {

            // The numeric warehouse id is written inside quotes, giving text such as WhsID='12'.
            StringBuilder strSql = new StringBuilder("SELECT Binid FROM BinSetUp WHERE WhsID='");
            strSql.Append(arg_whsid);

            strSql.Append("' AND BinNo ='");
            strSql.Append(SqlText(arg_binno));
            strSql.Append("' ");

            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));
        }




        /// <summary>
        /// Looks in the Storedetail table, not in StoreProgram_ChangeLog, for a row of this bill
        /// and returns its Storedetailid parsed as an int.
        /// </summary>
        public int IsExistStoredetail(long arg_storeid)
        {

            StringBuilder strSql = new StringBuilder("SELECT Storedetailid FROM Storedetail WHERE Storeid='");
            strSql.Append(arg_storeid);

            strSql.Append("' ");

            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));
        }


        /// <summary>
        /// Finds a part type by number in the current organisation, counting only rows whose
        /// Allotpercent is above zero and whose VIEWID is 232, the same two conditions
        /// SelectCsPdList applies.
        /// </summary>
        public int IsExistPdno(string Arg_pdno)
        {

            StringBuilder strSql = new StringBuilder("SELECT Pdtypeid FROM PDType WHERE PDNo='");
            strSql.Append(SqlText(Arg_pdno));
            strSql.Append("' AND Allotpercent>0 ");
            strSql.Append(" AND ORGID=");
            strSql.Append(BaseOp.Orgid);

            strSql.Append(" AND VIEWID=232");

            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /// <summary>
        /// Returns the Approve column of the bill as raw text; Approve writes whatever code it is
        /// given, and AddRow and AddHead start new bills at X.
        /// </summary>
        public string  isApprove(long arg_ID)
        {
            StringBuilder strSql = new StringBuilder("SELECT Approve FROM StoreIn WHERE Storeid=");
            strSql.Append(arg_ID);
            return BaseOp.ReturnValu(strSql.ToString());

        }

        /// <summary>
        /// Returns the SAccount column as raw text; AddRow fills it from its arg_intype argument
        /// and AddHead with a fixed code.
        /// </summary>
        public string isSaccount(long arg_ID)
        {
            StringBuilder strSql = new StringBuilder("SELECT SAccount FROM StoreIn WHERE Storeid=");
            strSql.Append(arg_ID);

           return  BaseOp.ReturnValu(strSql.ToString());

        }
        
        /// <summary>
        /// Writes the approval code, sets Res to 1 and records who approved; the return value is
        /// whatever BaseOp.ExcStr reports for the update.
        /// </summary>
        public int Approve(long arg_ID,string arg_approve)
        {
          
            string vapproveby=BaseOp.Username;
            // Passing X clears Approveby to an empty string, so setting a bill back to X also
            // removes the approver name; any other code stores the current session user name.
            if (arg_approve == "X")
            {
                vapproveby = "";
            }
            StringBuilder strSql = new StringBuilder("UPDATE StoreIn SET Approve='");
            strSql.Append(SqlText(arg_approve));

            // Res becomes 1 on every call, whichever code is passed, replacing the starting code
            // AddRow wrote there.
            strSql.Append("',Res=1");
            strSql.Append(",Approveby='");
            strSql.Append(SqlText(vapproveby));
            strSql.Append("' WHERE Storeid=");
            strSql.Append(arg_ID);


            return BaseOp.ExcStr(strSql.ToString());

        }


        /// <summary>
        /// Parses the affirm column as an int; AddRow and AddHead store numeric text there, but an
        /// empty or non-numeric value makes int.Parse throw.
        /// </summary>
        public int isAffirm(long arg_ID)
        {
            StringBuilder strSql = new StringBuilder("SELECT affirm FROM StoreIn WHERE Storeid=");
            strSql.Append(arg_ID);
            strSql.Append("");

            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }

        /* 判断库存是否有出库记录 */

        public int IsOutWhs(string arg_trackid)
        {

            // The subquery gathers every StoreID that has Storage rows for this track id, and the
            // outer count is how many StoreOut rows point at those bills; the track id is compared
            // as quoted text.
            StringBuilder strSql = new StringBuilder("SELECT COUNT(*) AS a FROM StoreOut WHERE StoreID IN (SELECT StoreID FROM Storage WHERE TrackID ='");
            strSql.Append(SqlText(arg_trackid));
            strSql.Append("')");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));
            
        }


        /// <summary>
        /// Counts StoreOut rows for one bill; the StoreID arrives as a string and is compared in
        /// quotes, so callers pass the id already formatted as text.
        /// </summary>
        public int IsBillOutWhs(string arg_StoreID)
        {

            StringBuilder strSql = new StringBuilder("SELECT COUNT(*) AS a FROM StoreOut WHERE StoreID ='");
            strSql.Append(SqlText(arg_StoreID));
            strSql.Append("'");
            return int.Parse(BaseOp.ReturnValu(strSql.ToString()));

        }


        /// <summary>
        /// Defines the header table layout: Int64 for orgid, storeid and the two _E ids, Decimal
        /// for quantities, weights and columns such as Res and Warestyle, and String for the rest,
        /// including every date column. Other methods index these columns by name, and DataRow name
        /// lookups fall back to a case-insensitive match, so AddRow's approve, Editby and whsid
        /// reach Approve, editby and WhsID.
        /// </summary>
        public void IniStore(DataTable arg_table)
        {
            arg_table.Columns.Add("orgid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("storeid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("billno", System.Type.GetType("System.String"));
            arg_table.Columns.Add("intype", System.Type.GetType("System.String"));
            arg_table.Columns.Add("status", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p5", System.Type.GetType("System.String"));
            arg_table.Columns.Add("BarCode4", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p9", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p7", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p6", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p8", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p3", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Orderno", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p1", System.Type.GetType("System.String"));
            arg_table.Columns.Add("SealNO", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p2", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p4", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Adddate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Addby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("generatedate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("generateby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("editdate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("editby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Dept", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Userid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Deptid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("SAccount", System.Type.GetType("System.String"));
            arg_table.Columns.Add("WhsID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Indate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Approve", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Approveby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("ApproveTime", System.Type.GetType("System.String"));
            arg_table.Columns.Add("SpareNumber", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Totalqty", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Res", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("TotalCube", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Moved", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Advance", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("minus", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("summary", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("TotalWeight", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("refitem", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Notes", System.Type.GetType("System.String"));
            arg_table.Columns.Add("affirm", System.Type.GetType("System.String"));
            arg_table.Columns.Add("affirmby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("affirmtime", System.Type.GetType("System.String"));
            arg_table.Columns.Add("economicalIn", System.Type.GetType("System.String"));
            arg_table.Columns.Add("wareclass", System.Type.GetType("System.String"));
            arg_table.Columns.Add("deliveryby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("temper", System.Type.GetType("System.String"));
            arg_table.Columns.Add("fileattach", System.Type.GetType("System.String"));
            arg_table.Columns.Add("tipoff", System.Type.GetType("System.String"));
            arg_table.Columns.Add("printqty", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("StoreMark", System.Type.GetType("System.String"));
            arg_table.Columns.Add("putawayqty", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Exported", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("FormTypeID_E", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("FormID_E", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("BillNo_E", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Exportstatus", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Warestyle", System.Type.GetType("System.Decimal"));
        }

        // 入库表 更新入库单(转移) 
        public int UpdateStoreToPd(string arg_orgid, DataRow arg_row)
        {

            // Copies an incoming row onto the StoreIn bill matching its p1 and p2, adding a bill
            // when none matches, then saves through PublicSaveData. Both values must be numeric
            // when present, since long.Parse throws on anything else. When both are empty, only
            // the organisation filter remains, so the first StoreIn row of that organisation is
            // the one overwritten.
            String Wherestr = "";
            String whsid = (arg_row["p1"] == DBNull.Value) ? "" : arg_row["p1"].ToString();
            String binid = (arg_row["p2"] == DBNull.Value) ? "" : arg_row["p2"].ToString();

            if (whsid != "")
            {
                // E.g. p1 of "7" adds " AND P1=7"; the round trip through long.Parse drops leading
                // zeros, so "007" also becomes 7.
                Wherestr = Wherestr + " AND P1=" + long.Parse(whsid).ToString() + "";
            }
            if (binid != "")
            {
                // The incoming p2 is matched against BarCode4, the same column it is copied into
                // below, so a later call with the same p1 and p2 finds and updates this bill
                // instead of adding another.
                Wherestr = Wherestr + " AND BarCode4=" + long.Parse(binid).ToString() + "";
            }
            

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT  * FROM StoreIn WHERE 1=1");
            strSql.Append(Wherestr);
            strSql.Append(" AND OrgID=");
            strSql.Append(long.Parse(arg_orgid));
            strSql.Append(" ");

            DataTable Dtable = BaseOp.ReturnDataTable(strSql.ToString());

            DataRow Drow = null;
     
         
            if (Dtable.Rows.Count > 0)
            {
                // With several matches only the first returned row is updated; the SELECT has no
                // ORDER BY, so which row is first is left to the database.
                Drow = Dtable.Rows[0];
            }
            else
            {
                // A new bill gets its StoreID from GetTableId before being added, because
                // PublicSaveData is told storeid is the key.
                Drow = Dtable.NewRow();
                Drow["StoreID"] = BaseOp.GetTableId("StoreIn");
                Dtable.Rows.Add(Drow);
            }

            //开始为入库记录赋值
            if (Drow != null)
            {
                Drow["OrgID"] = arg_orgid;
                Drow["p1"] = arg_row["p1"];
                Drow["p5"] = arg_row["p5"];
                Drow["BarCode4"] = arg_row["p2"];
                Drow["Adddate"] = arg_row["Adddate"];
                Drow["Addby"] = arg_row["Addby"];
                Drow["generatedate"] = arg_row["Adddate"];
                Drow["generateby"] = arg_row["Addby"];
                Drow["generateby"] = arg_row["Addby"];
                Drow["p3"] = arg_row["p3"];
                Drow["Orderno"] = arg_row["Orderno"];
                Drow["p9"] = arg_row["p9"];
                Drow["Intype"] = arg_row["Intype"];
                Drow["TotalWeight"] = arg_row["TotalWeight"];
                // p6 and Res are forced to 0 and Status to D whatever the incoming row holds;
                // every other listed column is copied as is, DBNull included.
                Drow["p6"] = 0;
                Drow["Res"] = 0;
                Drow["p7"] = arg_row["p7"];
                Drow["p8"] = arg_row["p8"];
                Drow["Moved"] = arg_row["Moved"];
                Drow["PrintQty"] = arg_row["PrintQty"];
                Drow["Advance"] = arg_row["Advance"];
                Drow["Minus"] = arg_row["Minus"];
                Drow["Summary"] = arg_row["Summary"];
                Drow["notes"] = arg_row["Notes"];
                Drow["affirm"] = arg_row["affirm"];
                Drow["Totalqty"] = arg_row["Totalqty"];
                Drow["Status"] = "D";

                // Saves the whole selected table keyed on storeid; only the chosen or added row
                // carries changes, the other matched rows stay as they were read.
                return BaseOp.PublicSaveData(Dtable, "StoreIn", "storeid");
            }

            return 0;

        }

        /// <summary>
        /// Defines the detail-line table that AddRow places second and SaveData writes to
        /// storeprogram_changelog. It repeats many header columns (p1 to p9, Orderno, Intype,
        /// TotalWeight, Status, Res) because SetItem copies header-shaped rows straight into it,
        /// and it holds the StoreProgram_ChangeLogid key that AddInPd fills. Totalqty and Stillqty
        /// are strings here, while Putawayqty and the weights are Decimal.
        /// </summary>
        public void IniStoredetail(DataTable arg_table)
        {
            arg_table.Columns.Add("orgid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("Storedetailid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("Generatedate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Generateby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Editdate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Editby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Dept", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Charger", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Chargerid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Deptid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("StoreID", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Whsname", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Whsid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("BatchNO", System.Type.GetType("System.String"));
            arg_table.Columns.Add("SpareNumber", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Totalqty", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Stillqty", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Notes", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Lineno", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Putawayqty", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("FormTypeID_E", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("FormID_E", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("BillNo_E", System.Type.GetType("System.String"));
            arg_table.Columns.Add("PdTypeID", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("OSType", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p1", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p2", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p3", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p4", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p5", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p6", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p7", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p8", System.Type.GetType("System.String"));
            arg_table.Columns.Add("p9", System.Type.GetType("System.String"));
            arg_table.Columns.Add("AllocateID", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("WHSName", System.Type.GetType("System.String"));
            arg_table.Columns.Add("InDate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("InstoredetalID", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("StoreMark", System.Type.GetType("System.String"));
            arg_table.Columns.Add("InStoreno", System.Type.GetType("System.String"));
            arg_table.Columns.Add("ProductionPlan", System.Type.GetType("System.String"));
            arg_table.Columns.Add("ProductNo", System.Type.GetType("System.String"));
            arg_table.Columns.Add("StoreProgram_ChangeLogid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("Adddate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Addby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Orderno", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Intype", System.Type.GetType("System.String"));
            arg_table.Columns.Add("TotalWeight", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("TotalCube", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Res", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Status", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Printqty", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Moved", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Advance", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("affirm", System.Type.GetType("System.String"));
            arg_table.Columns.Add("MinusPercent", System.Type.GetType("System.Decimal"));

        }

        /// <summary>
        /// Gives each fee table the same small column set; AddRow calls it twice so that Tables[2]
        /// and Tables[3] line up with the two Fee_D result sets of RetrieveRow, which are split by
        /// OSType.
        /// </summary>
        public void IniFee_D(DataTable arg_table)
        {
            arg_table.Columns.Add("status", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Adddate", System.Type.GetType("System.String"));
            arg_table.Columns.Add("orgid", System.Type.GetType("System.Int64"));
            arg_table.Columns.Add("Advance", System.Type.GetType("System.Decimal"));
            arg_table.Columns.Add("Userid", System.Type.GetType("System.String"));
            arg_table.Columns.Add("LineNO", System.Type.GetType("System.String"));
            arg_table.Columns.Add("generateby", System.Type.GetType("System.String"));
            arg_table.Columns.Add("Approve", System.Type.GetType("System.String"));
        }

        /// <summary>
        /// Builds an empty bill for editing: a DataSet of four tables in the order header, detail
        /// lines, first fee table, second fee table, with one header row filled from the server
        /// date and the session user. The detail and fee tables start empty. arg_intype is stored
        /// in SAccount, while intype always receives a fixed code.
        /// </summary>
        public System.Data.DataSet AddRow(string arg_intype)
        {
            //为新单据产生新StoreID
            long vid = 0;
            DateTime vdate;


            System.Data.DataSet Datas = new System.Data.DataSet();

            System.Data.DataTable Table = new System.Data.DataTable();
            System.Data.DataTable dettable = new System.Data.DataTable();
            System.Data.DataTable ATable = new System.Data.DataTable();
            System.Data.DataTable BTable = new System.Data.DataTable();
            this.IniStore(Table);
            this.IniStoredetail(dettable);
            this.IniFee_D(ATable);
            this.IniFee_D(BTable);
            Datas.Tables.Add(Table);
            Datas.Tables.Add(dettable);
            Datas.Tables.Add(ATable);
            Datas.Tables.Add(BTable);


            System.Data.DataRow cRow = Table.NewRow();


            // The StoreID is drawn from GetTableId while the bill is still unsaved, so detail rows
            // added later can point at it before anything reaches the database.
            vid = BaseOp.GetTableId("StoreIn");
            // Dates come from the server clock, not the local machine, and are stored as
            // yyyy-MM-dd text because the header date columns are strings.
            vdate = BaseOp.GetServerDateTime();
            cRow["storeid"] = vid;
            cRow["status"] = "D";
            cRow["Adddate"] = vdate.ToString("yyyy-MM-dd");
            cRow["Editby"] = BaseOp.Username;
            cRow["generatedate"] = vdate.ToString("yyyy-MM-dd");
            cRow["generateby"] = BaseOp.Username;
            cRow["Dept"] = BaseOp.Dept;
            cRow["Deptid"] = BaseOp.Deptid;
            cRow["Userid"] = BaseOp.Userid;
            cRow["Orgid"] = BaseOp.Orgid;
            cRow["Indate"] = vdate.ToString("yyyy-MM-dd");
            // Starting codes: approve X plus numeric codes for intype, warestyle, res, refitem and
            // affirm; the numeric text is converted where the column is Decimal (res, warestyle)
            // and kept as text elsewhere.
            cRow["approve"] = "X";
            cRow["intype"] = "9252";
            cRow["warestyle"] = "9602";
            cRow["SAccount"] = arg_intype;
            cRow["res"] = "9254";
            cRow["refitem"] = "9660";
            cRow["Affirm"] = "9678";
            cRow["advance"] = 0;
            // A warehouse is preselected only when the session has exactly one; with none or
            // several, whsid stays empty for the user to choose.
            if (BaseClient.BaseOp.whs.Rows.Count == 1)
            {
                cRow["whsid"] = BaseClient.BaseOp.whs.Rows[0]["whsid"];
            }
            // The row is added before returning, so the DataSet reaches the caller with one header
            // row in the Added state.
            Table.Rows.Add(cRow);
        
            return Datas;


        }

        /// <summary>
        /// Adds a header row like AddRow's to a table the caller supplies and returns it. It
        /// differs in detail: Adddate gets the DateTime value rather than formatted text, SAccount
        /// takes a fixed code instead of an argument, and refitem, generatedate and Editby are left
        /// unset. arg_table must already have the StoreIn columns, for example from IniStore, or
        /// the indexer throws.
        /// </summary>
        public System.Data.DataRow AddHead(System.Data.DataTable arg_table)
        {

            //为新单据产生新StoreID
            long vid = 0;
            DateTime vdate;
            
           
            System.Data.DataRow cRow = arg_table.NewRow();
       

            vid = BaseOp.GetTableId("StoreIn");
            vdate = BaseOp.GetServerDateTime();
            cRow["storeid"] = vid;
            cRow["status"] = "D";
            cRow["Adddate"] = vdate;
            cRow["generateby"] = BaseOp.Username;
            cRow["Dept"] = BaseOp.Dept;
            cRow["Deptid"] = BaseOp.Deptid;
            cRow["Userid"] = BaseOp.Userid;
            cRow["Orgid"] = BaseOp.Orgid;
            cRow["Indate"] = vdate.ToString("yyyy-MM-dd");
            cRow["intype"] = "9252";
            cRow["approve"] = "X";
            cRow["warestyle"] = "9602";
            cRow["SAccount"] = "9670";
            cRow["res"] = "9254";
            cRow["Affirm"] = "9678";
            cRow["advance"] = 0;
            if (BaseClient.BaseOp.whs.Rows.Count == 1)
            {
                cRow["whsid"] = BaseClient.BaseOp.whs.Rows[0]["whsid"];
            }
            arg_table.Rows.Add(cRow);
        
            return cRow;


        }

        /// <summary>
        ///生成$(Where)条件语句
        /// </summary>
        /// <returns>带where关建字的字符串</returns>
        private String CreateWhere(String arg_where)
        {
            // Returns the caller's condition followed by data-range and permission filters. Every
            // piece added here starts with AND, so arg_where must already open a WHERE clause.
            // Example: arg_where " WHERE StoreIn.Status='D'", Datarang 9870 and Deptid 5, with no
            // permission rows, gives " WHERE StoreIn.Status='D' AND StoreIn.Deptid=5".
            StringBuilder strWhere=new System.Text.StringBuilder("");
            // Datarang 9866 keeps bills generated by the current user, 9864 and 9868 both keep the
            // current organisation, 9870 the current department; any other value adds no range
            // filter.
            switch (BaseOp.Datarang)
            {
                case("9866"):
                    strWhere.Append(" AND StoreIn.Generateby='" + SqlText(BaseOp.Username) + "'");
                    break;
                case("9864"):
                    strWhere.Append(" AND StoreIn.Orgid=" + BaseOp.Orgid.ToString());
                    break;
                case ("9868"):
                    strWhere.Append(" AND StoreIn.Orgid=" + BaseOp.Orgid.ToString());
                    break;
                case ("9870"):
                    strWhere.Append(" AND StoreIn.Deptid=" + BaseOp.Deptid.ToString());
                    break;
            }
            
                // Each permission filter is added only when the matching GetBaseData table has
                // rows; when that table is empty, bills are not narrowed in that respect.
                if (BaseClient.GetBaseData.UserCs.Rows.Count > 0)
                {
                    strWhere.Append(" and StoreIn.csid in (select csid from t_cs_Cspermissions where userid = ");
                    strWhere.Append(BaseClient.BaseOp.Userid);
                    strWhere.Append(" ) ");
                }
                if (BaseClient.GetBaseData.UserWhs.Rows.Count > 0)
                {
                    strWhere.Append(" and StoreIn.whsid in (select whsdclasscode from t_cs_whspermissions where userid = ");
                    strWhere.Append(BaseClient.BaseOp.Userid);
                    strWhere.Append(" ) ");
                }
                if (BaseClient.GetBaseData.UserStoretype.Rows.Count > 0)
                {
                    strWhere.Append(" and StoreIn.intypeclass in (select operatetype from t_cs_stoPermissions where userid=" + BaseClient.BaseOp.Userid.ToString() + ") ");
                }
            
            //根据数据权限过滤数据
            return strWhere.Insert(0,arg_where).ToString();
        }

        //有仓储的入库列表
        public DataTable InformList(string Arg_where)
        {
            // The opening "WITH T AS (" is held in its own builder and joined to the rest at the
            // end; the CTE selects the filtered bills with code names resolved through CsClassCode
            // joins, and the outer query returns them newest Indate first.
            StringBuilder strSql = new StringBuilder("WITH T AS (");
            
            StringBuilder strSql2 = new StringBuilder(" SELECT StoreIn.Storeid,PdType.PdNO,StoreIn.Moved,CsName,BillNo,ISNULL(InType.ClName,StoreIn.InType) AS Intypename,StoreIn.WareClass,StoreIn.Status,RefItem.ClName AS RefItem,StoreIn.Generateby, ");
            strSql2.Append("StoreIn.SpareNumber,StoreIn.Indate,StoreIn.ApproveTime,Storagetype.Status AS Statusname,Storein.Orderno,Affirm.ClName as Affirmname,Res.ClName as Resname,Warestyle.ClName as Warestylename,StoreMark.ClName as StoreMarkname,");
            strSql2.Append("StoreIn.InStoreno,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn ");
            // Change-log quantities are summed per StoreID before joining, so each bill appears
            // once however many detail lines it has.
            strSql2.Append("LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID)StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid LEFT JOIN CsClassCode InType ON StoreIn.InType = InType.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Affirm ON StoreIn.Affirm = Affirm.CsClassCodeID LEFT JOIN CsClassCode Res ON StoreIn.Res = Res.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Warestyle ON StoreIn.Warestyle = Warestyle.CsClassCodeID LEFT JOIN CsClassCode StoreMark ON StoreIn.StoreMark = StoreMark.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode SAccount ON StoreIn.SAccount = SAccount.CsClassCodeID LEFT JOIN CsClassCode RefItem ON StoreIn.RefItem = RefItem.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Storagetype ON StoreIn.Status = Storagetype.CsClassCodeID LEFT JOIN PdType ON StoreIn.PdTypeID = PdType.PdTypeID LEFT JOIN ");
            strSql2.Append("CS ON StoreIn.CsID = CS.CsID ");
            // The filter lands after all joins, so arg_where may refer to any joined alias such as
            // PdType, CS, InType or Affirm.
            strSql2.Append(CreateWhere(Arg_where));
            strSql2.Append(") SELECT Storeid,PdNO,Moved,CsName  AS CsName,BillNo,Intypename,WareClass,Status,RefItem,Generateby, ");
            strSql2.Append("SpareNumber,Indate,ApproveTime,Statusname,Orderno,Affirmname,Resname,Warestylename,StoreMarkname,");
            // totalqty and colpy are recomputed per row by correlated subqueries that sum the same
            // change-log quantity for T.Storeid; a bill with lines of 3 and 5 gets 8 in both
            // columns, and a bill with no lines gets NULL.
            strSql2.Append("InStoreno, (SELECT SUM(course.totalqty) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS totalqty,(SELECT SUM(course.colpy) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS colpy FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS colpy FROM T ORDER BY Indate DESC");
          
            return BaseOp.ReturnDataTable(strSql.ToString()+strSql2.ToString());
        }

        //入库审核列表
        public DataTable AffirmList(string Arg_where)
        {

            // Runs the same query shape as InformList, with the same CreateWhere filtering and
            // per-bill totalqty and colpy sums; only the caller's arg_where decides which bills
            // come back.
            StringBuilder strSql = new StringBuilder("WITH T AS (");
            
            StringBuilder strSql2 = new StringBuilder(" SELECT StoreIn.Storeid,PdType.PdNO,StoreIn.Moved,CsName,BillNo,ISNULL(InType.ClName,StoreIn.InType) AS Intypename,StoreIn.WareClass,StoreIn.Status,RefItem.ClName AS RefItem,StoreIn.Generateby, ");
            strSql2.Append("StoreIn.SpareNumber,StoreIn.Indate,StoreIn.ApproveTime,Storagetype.Status AS Statusname,Storein.Orderno,Affirm.ClName as Affirmname,Res.ClName as Resname,Warestyle.ClName as Warestylename,StoreMark.ClName as StoreMarkname,");
            strSql2.Append("StoreIn.InStoreno,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn ");
            strSql2.Append("LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID)StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid LEFT JOIN CsClassCode InType ON StoreIn.InType = InType.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Affirm ON StoreIn.Affirm = Affirm.CsClassCodeID LEFT JOIN CsClassCode Res ON StoreIn.Res = Res.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Warestyle ON StoreIn.Warestyle = Warestyle.CsClassCodeID LEFT JOIN CsClassCode StoreMark ON StoreIn.StoreMark = StoreMark.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode SAccount ON StoreIn.SAccount = SAccount.CsClassCodeID LEFT JOIN CsClassCode RefItem ON StoreIn.RefItem = RefItem.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Storagetype ON StoreIn.Status = Storagetype.CsClassCodeID LEFT JOIN PdType ON StoreIn.PdTypeID = PdType.PdTypeID LEFT JOIN ");
            strSql2.Append("CS ON StoreIn.CsID = CS.CsID ");
            strSql2.Append(CreateWhere(Arg_where));
            strSql2.Append(") SELECT Storeid,PdNO,Moved,CsName  AS CsName,BillNo,Intypename,WareClass,Status,RefItem,Generateby, ");
            strSql2.Append("SpareNumber,Indate,ApproveTime,Statusname,Orderno,Affirmname,Resname,Warestylename,StoreMarkname,");
            strSql2.Append("InStoreno, (SELECT SUM(course.totalqty) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS totalqty,(SELECT SUM(course.colpy) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS colpy FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS colpy FROM T ORDER BY Indate DESC");

            return BaseOp.ReturnDataTable(strSql.ToString() + strSql2.ToString());
        }


        /// <summary>
        /// 有仓储的补登入库列表
        /// </summary>
        public DataTable ReturnList(string Arg_where)
        {
            // Same query shape and filtering as InformList; the set of bills returned depends
            // entirely on the arg_where passed in.
            StringBuilder strSql = new StringBuilder("WITH T AS (");

            StringBuilder strSql2 = new StringBuilder(" SELECT StoreIn.Storeid,PdType.PdNO,StoreIn.Moved,CsName,BillNo,ISNULL(InType.ClName,StoreIn.InType) AS Intypename,StoreIn.WareClass,StoreIn.Status,RefItem.ClName AS RefItem,StoreIn.Generateby, ");
            strSql2.Append("StoreIn.SpareNumber,StoreIn.Indate,StoreIn.ApproveTime,Storagetype.Status AS Statusname,Storein.Orderno,Affirm.ClName as Affirmname,Res.ClName as Resname,Warestyle.ClName as Warestylename,StoreMark.ClName as StoreMarkname,");
            strSql2.Append("StoreIn.InStoreno,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn ");
            strSql2.Append("LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID)StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid LEFT JOIN CsClassCode InType ON StoreIn.InType = InType.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Affirm ON StoreIn.Affirm = Affirm.CsClassCodeID LEFT JOIN CsClassCode Res ON StoreIn.Res = Res.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Warestyle ON StoreIn.Warestyle = Warestyle.CsClassCodeID LEFT JOIN CsClassCode StoreMark ON StoreIn.StoreMark = StoreMark.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode SAccount ON StoreIn.SAccount = SAccount.CsClassCodeID LEFT JOIN CsClassCode RefItem ON StoreIn.RefItem = RefItem.CsClassCodeID ");
            strSql2.Append("LEFT JOIN CsClassCode Storagetype ON StoreIn.Status = Storagetype.CsClassCodeID LEFT JOIN PdType ON StoreIn.PdTypeID = PdType.PdTypeID LEFT JOIN ");
            strSql2.Append("CS ON StoreIn.CsID = CS.CsID ");
            strSql2.Append(CreateWhere(Arg_where));
            strSql2.Append(") SELECT Storeid,PdNO,Moved,CsName  AS CsName,BillNo,Intypename,WareClass,Status,RefItem,Generateby, ");
            strSql2.Append("SpareNumber,Indate,ApproveTime,Statusname,Orderno,Affirmname,Resname,Warestylename,StoreMarkname,");
            strSql2.Append("InStoreno, (SELECT SUM(course.totalqty) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS totalqty FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS totalqty,(SELECT SUM(course.colpy) FROM (");
            strSql2.Append("SELECT StoreIn.Storeid,StoreProgram_ChangeLog.Quantity AS colpy FROM StoreIn LEFT JOIN (SELECT SUM(Quantity) AS Quantity,StoreID FROM StoreProgram_ChangeLog GROUP BY StoreID) StoreProgram_ChangeLog ");
            strSql2.Append("ON StoreIn.Storeid=StoreProgram_ChangeLog.Storeid ) AS course WHERE course.Storeid=T.Storeid GROUP BY course.Storeid) AS colpy FROM T ORDER BY Indate DESC");
            return BaseOp.ReturnDataTable(strSql.ToString() + strSql2.ToString());
        }

        /// <summary>
        /// 到货检验用列表
        /// </summary>
        public DataTable IniWhsList(string Arg_where)
        {
            // Returns bare StoreIn rows with part columns plus constant placeholders, empty
            // Barcode and Lineno text and zero stillqty and Totalqty, so the result already has
            // those columns for the caller to fill.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT Storeid,StoreIn.PdTypeID,StoreIn.PdNo,StoreIn.PdName,'' as Barcode,'' as Lineno,0 AS stillqty,0 AS Totalqty FROM StoreIn ");
            strSql.Append(CreateWhere(Arg_where));
            return BaseOp.ReturnDataTable(strSql.ToString());


        }

        /// <summary>
        /// Sends four SELECT statements in one batch, so the DataSet comes back with four tables in
        /// the order AddRow builds and SaveData saves: the header with CS, warehouse, part and
        /// intype names, the change-log lines, then Fee_D rows with OSType 9584 and those with
        /// 9582.
        /// </summary>
        public DataSet RetrieveRow(long Arg_StoreID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT StoreIn.*,CsClassCode.ClName as intypename,Whs.WhsNameC as whsName,cs.CsName as csnamec,cs.CsNo as csno,pdtype.Pdno FROM StoreIn left join CsClassCode on Convert(nvarchar(20),StoreIn.Intype)=CsClassCode.CsClassCodeID left join whs on StoreIn.whsid=whs.whsid left join cs on StoreIn.csid=cs.csid left join pdtype on  StoreIn.pdtypeid=pdtype.pdtypeid WHERE StoreIn.Storeid= ");
            strSql.Append(Arg_StoreID);
            strSql.Append(" ");
            // LineNO is converted to numeric(38,0) and also exposed as OSFeeLineNO, so the line
            // table and the fee tables share both column names.
            strSql.Append("SELECT *,CONVERT(numeric(38,0),StoreProgram_ChangeLog.LineNO) AS LineNO,CONVERT(numeric(38,0),StoreProgram_ChangeLog.LineNO) AS OSFeeLineNO FROM StoreProgram_ChangeLog WHERE Storeid= ");
            strSql.Append(Arg_StoreID);
           
            strSql.Append(" ");
            strSql.Append("SELECT *,'F' AS OSType,CONVERT(numeric(38,0),Fee_D.OSFeeLineNO) AS OSFeeLineNO,CONVERT(numeric(38,0),Fee_D.OSFeeLineNO) AS LineNO FROM Fee_D WHERE StoreID= ");
            strSql.Append(Arg_StoreID);
            strSql.Append(" AND OSType='9584' ");

            // The two Fee_D queries differ only in their OSType filter, which decides whether a
            // fee row lands in Tables[2] or Tables[3].
            strSql.Append("SELECT *,'F' AS OSType,CONVERT(numeric(38,0),Fee_D.OSFeeLineNO) AS OSFeeLineNO,CONVERT(numeric(38,0),Fee_D.OSFeeLineNO) AS LineNO FROM Fee_D WHERE StoreID= ");
            strSql.Append(Arg_StoreID);
            strSql.Append(" AND OSType='9582' ");


            return BaseOp.ReturnDataSet(strSql.ToString());
        }

        /// <summary>
        /// 到货检验执行时取对应行datatset
        /// </summary>
        public System.Data.DataSet RetrieveStillqty(long Arg_StoreID,String arg_stype)
        {
            // Returns two tables: the header built as in RetrieveRow, and a single change-log row
            // taken with TOP 1 and no ORDER BY, so the query itself does not fix which line comes
            // back.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT StoreIn.*,CsClassCode.ClName as intypename,Whs.WhsNameC as whsName,cs.CsName as csnamec,cs.CsNo as csno,pdtype.Pdno FROM StoreIn left join CsClassCode on Convert(nvarchar(20),StoreIn.Intype)=CsClassCode.CsClassCodeID left join whs on StoreIn.whsid=whs.whsid left join cs on StoreIn.csid=cs.csid left join pdtype on  StoreIn.pdtypeid=pdtype.pdtypeid WHERE StoreIn.Storeid= ");
            strSql.Append(Arg_StoreID);
            strSql.Append(" ");
            if (arg_stype == "9254")
            {
                strSql.Append("SELECT Top 1 * FROM StoreProgram_ChangeLog WHERE Storeid= ");
            }
            else
            {
                strSql.Append("SELECT Top 1 * FROM StoreProgram_ChangeLog WHERE Storeid= ");
            }

            strSql.Append(Arg_StoreID);
            strSql.Append(" ");

            return BaseOp.ReturnDataSet(strSql.ToString());
        }


        /// <summary>
        /// Returns U when any Storage row still references the bill and an empty string otherwise;
        /// callers test the code text, not a boolean.
        /// </summary>
        public string IsCanDele(long arg_StoreID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT  COUNT(*) FROM Storage WHERE StoreID=");
            strSql.Append(arg_StoreID);
            strSql.Append(" ");
            if (int.Parse(BaseOp.ReturnValu(strSql.ToString())) > 0)
            {
                return "U";
            }
            return "";
        }

        /// <summary>
        /// Deletes the bill's fee rows and change-log lines in one batch; the StoreIn header row is
        /// not touched here. UpdateStorage runs only when ExcSql reports a positive result, so a
        /// bill with nothing to delete skips the storage recompute.
        /// </summary>
        public int DelBill(long arg_StoreID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("DELETE FROM Fee_D WHERE StoreID=");
            strSql.Append(arg_StoreID);
            strSql.Append(" ");
            strSql.Append("DELETE FROM StoreProgram_ChangeLog WHERE StoreID=");
            strSql.Append(arg_StoreID);
            strSql.Append(" ");

            int Result = BaseOp.ExcSql(strSql.ToString());
            if (Result > 0)
            {
                BaseClient.CallCommonService CommonSvr = new BaseClient.CallCommonService();
                CommonSvr.UpdateStorage(arg_StoreID);

            }
            return Result;
        }




        /// <summary>
        /// Returns every PDType column for the part number in the current organisation; unlike
        /// IsExistPdno it applies no Allotpercent or VIEWID condition.
        /// </summary>
        public DataTable SelectPd(string Arg_pdno)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT * FROM PDType WHERE PDNO='");
            strSql.Append(SqlText(Arg_pdno));
            strSql.Append("' AND ORGID=");
            strSql.Append(BaseOp.Orgid);
            strSql.Append(" ");
            return BaseOp.ReturnDataTable(strSql.ToString());


        }

        /// <summary>
        /// Collects the save SQL of all four tables into one batch for a single ExcSql call: header
        /// to storein by storeid, lines to storeprogram_changelog by storeprogram_changelogid, and
        /// both fee tables to Fee_D by Fee_Dadd_id. Arg_Set must hold the four tables in AddRow's
        /// order.
        /// </summary>
        public int SaveData(System.Data.DataSet Arg_Set)
        {
            int result = 0;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "storein", "storeid"));
            // The line SQL is kept in its own variable because its length later decides whether
            // storage is recomputed.
            string detailsql = BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "storeprogram_changelog", "storeprogram_changelogid");
            strSql.Append(detailsql);
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[2], "Fee_D", "Fee_Dadd_id"));
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[3], "Fee_D", "Fee_Dadd_id"));
            // When all four pieces are empty nothing is executed and 0 is returned.
            if (strSql.Length > 0)
            {
                result = BaseOp.ExcSql(strSql.ToString());
                if (result > 0)
                {
                    // AcceptChanges runs only after a successful batch, so a failed save leaves
                    // rows in their Added, Modified or Deleted state for another attempt.
                    Arg_Set.AcceptChanges();
                    if (detailsql.Length > 0)
                    {
                        CallCommonService CommonSvr = new CallCommonService();

                        // Storage is recomputed from the StoreID of the first header row, which
                        // requires Tables[0] to hold at least one row.
                        long storeid = System.Convert.ToInt64(Arg_Set.Tables[0].Rows[0]["StoreID"]);
                        CommonSvr.UpdateStorage(storeid);

                    }
                    // OpenSaved runs after every successful save here, whether or not lines
                    // changed; SaveSendData and SaveImportData do not call it.
                    BaseOp.OpenSaved();
                }
            }

            return result;
        }
        //调入单的保存
        public int SaveSendData(System.Data.DataSet Arg_Set)
        {
            // Saves only the header and the change-log lines; fee tables are ignored even if
            // present. After a successful batch storage is recomputed every time, not only when
            // lines changed as in SaveData.
            int result = 0;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "storein", "storeid"));
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "storeprogram_changelog", "storeprogram_changelogid"));

            if (strSql.Length > 0)
            {
                result = BaseOp.ExcSql(strSql.ToString());
                if (result > 0)
                {
                    Arg_Set.AcceptChanges();
                    CallCommonService CommonSvr = new CallCommonService();

                    long storeid = System.Convert.ToInt64(Arg_Set.Tables[0].Rows[0]["StoreID"]);
                    CommonSvr.UpdateStorage(storeid);

                }
            }

            return result;
        }

        //导入时保存
        public int SaveImportData(System.Data.DataSet Arg_Set)
        {
            // Saves header and lines like SaveSendData but leaves storage alone, so any recompute
            // is up to the caller.
            int result = 0;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "storein", "storeid"));
            strSql.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "storeprogram_changelog", "storeprogram_changelogid"));
            if (strSql.Length > 0)
            {
                result = BaseOp.ExcSql(strSql.ToString());
                if (result > 0)
                {
                    Arg_Set.AcceptChanges();

                }
            }

            return result;
        }

        /// <summary>
        /// Copies a header-shaped row into a detail-shaped row: BarCode4 lands in p2, and the
        /// source's Adddate and Addby fill the add, generate and edit stamps. Status, p6, Res and
        /// MinusPercent are set to D and zeros instead of copied. The source must have pdtypeid,
        /// BarCode4, TotalCube and the other named columns, or the indexer throws.
        /// </summary>
        public void SetItem(System.Data.DataRow Arg_FromRow, System.Data.DataRow Arg_ToRow)
        {
            Arg_ToRow["pdtypeid"] = Arg_FromRow["pdtypeid"];
            Arg_ToRow["p1"] = Arg_FromRow["p1"];
            Arg_ToRow["p5"] = Arg_FromRow["p5"];
            Arg_ToRow["p2"] = Arg_FromRow["BarCode4"];
            Arg_ToRow["Adddate"] = Arg_FromRow["Adddate"];
            Arg_ToRow["Addby"] = Arg_FromRow["Addby"];
            Arg_ToRow["generatedate"] = Arg_FromRow["Adddate"];
            Arg_ToRow["generateby"] = Arg_FromRow["Addby"];
            Arg_ToRow["editdate"] = Arg_FromRow["Adddate"];
            Arg_ToRow["editby"] = Arg_FromRow["Addby"];
            Arg_ToRow["p3"] = Arg_FromRow["p3"];
            Arg_ToRow["Orderno"] = Arg_FromRow["Orderno"];
            Arg_ToRow["p9"] = Arg_FromRow["p9"];
            Arg_ToRow["Intype"] = Arg_FromRow["Intype"];
            Arg_ToRow["TotalWeight"] = Arg_FromRow["TotalWeight"];
            Arg_ToRow["TotalCube"] = Arg_FromRow["TotalCube"];
            Arg_ToRow["Totalqty"] = Arg_FromRow["Totalqty"];
            Arg_ToRow["p6"] = 0;
            Arg_ToRow["Res"] = 0;
            Arg_ToRow["Status"] = "D";
            Arg_ToRow["p7"] = Arg_FromRow["p7"];
            Arg_ToRow["p8"] = Arg_FromRow["p8"];
            Arg_ToRow["Printqty"] = Arg_FromRow["Printqty"];
            Arg_ToRow["Moved"] = Arg_FromRow["Moved"];
            Arg_ToRow["Advance"] = Arg_FromRow["Advance"];
            Arg_ToRow["notes"] = Arg_FromRow["notes"];
            Arg_ToRow["affirm"] = Arg_FromRow["affirm"];
            Arg_ToRow["MinusPercent"] = 0;
            Arg_ToRow["LineNO"] = Arg_ToRow["LineNO"];
        }

        /// <summary>
        /// Spreads the selected rows over the detail table: the first fills Arg_Currentrow in
        /// place, and each further one becomes a new row inserted right after it. Example:
        /// Arg_index 4 and three selected rows fill the current row, then insert new rows at
        /// positions 5 and 6. Returns the number of selected rows, 0 for an empty array.
        /// </summary>
        public int AddInPd(DataTable Arg_Table, DataRow Arg_Currentrow, int Arg_index, DataRow[] Arg_SelectRow)
        {
            int count = 0;
            DataRow ipRow = null;
            long vid = 0;

            foreach (DataRow SRow in Arg_SelectRow)
            {

                if (count == 0)
                {
                    this.SetItem(SRow, Arg_Currentrow);
                }
                else
                {
                    // Each inserted line gets a fresh id from GetTableId, used as both its
                    // StoreProgram_ChangeLogid and its Storedetailid, and shares the current row's
                    // Storeid.
                    vid = BaseOp.GetTableId("StoreProgram_ChangeLog");
                    ipRow = Arg_Table.NewRow();
                    //赋值
                    ipRow["Storeid"] = Arg_Currentrow["Storeid"];
                    ipRow["StoreProgram_ChangeLogid"] = vid;
                    ipRow["Storedetailid"] = vid;
                    // New lines start at LineNO 1, and SetItem leaves that value in place.
                    ipRow["LineNO"] = 1;
                    ipRow["p6"] = 0;
                    ipRow["Res"] = 0;
                    this.SetItem(SRow, ipRow);
                    // InsertAt places the row at a position instead of appending, keeping the new
                    // lines next to the current one in the table's row order.
                    Arg_Table.Rows.InsertAt(ipRow, Arg_index + count);
                }
                count++;
            }
            return count;
        }


        /// <summary>
        /// 到货检验用查询分配规则
        /// </summary>
        public DataTable SelectPdList(string arg_where)
        {
            // arg_where is appended right after the organisation filter, so it must start with AND
            // or be empty. The constant StoreID, Totalqty, Stillqty and Barcode columns give each
            // part row fields the caller fills later; rows come back sorted by PDNO.
            string vsql = "SELECT PDType.* , 0 AS StoreID ,0 AS Totalqty,0 AS Stillqty,'' as Barcode FROM PDType WHERE Allotpercent >0 AND orgid =" + BaseOp.Orgid.ToString() + arg_where + " order By PDNO ASC ";
            return BaseOp.ReturnDataTable(vsql);
        }

        /// <summary>
        /// 到货检验用查询春哦但规则
        /// </summary>
        public DataTable SelectCsPdList(string arg_where)
        {
            // The inner query groups qualifying PDType rows by CsID to get one row per CsID, with
            // empty CSNo and CSName text; joining back to PDType then lists every qualifying part
            // under those ids. Qty is reported as Qty times Percent, e.g. 10 and 0.5 give 5.
            // arg_where filters only the inner grouping, so it picks which CsID groups appear, not
            // which of their parts.
            string vsql = "SELECT Cs.*,PDType.PDTypeID,PDType.PDNO,PDType.BarCode1 ,PDType.BarCode2, PDType.Percent,PDType.PDName,PDType.Qty*PDType.Percent AS Qty,PDType.CUBE,PDType.GrossWeight,PDType.SpareResort,0 AS StoreID ,0 AS Stillqty ,0 AS StoreProgram_ChangeLogID,0 AS Totalqty,'' as Barcode  FROM ( SELECT Cs.CSID,'' as CSNo, '' as CSName  from PDType Cs WHERE VIEWID=232 AND Allotpercent >0" + arg_where + " group by Cs.CsID ) AS Cs JOIN  PDType ON Cs.CsID=PDType.CsID WHERE PDType.VIEWID=232 AND PDType.Allotpercent >0 ";
            return BaseOp.ReturnDataTable(vsql);

        }



        /// <summary>
        /// Returns the bill's Status as text; AddRow, AddHead and UpdateStoreToPd write D there,
        /// and GetLastCcountday looks for F.
        /// </summary>
        public string GetInstatus(long arg_storID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT Status FROM StoreIn WHERE Storeid=");
            strSql.Append(arg_storID);
            strSql.Append("");
            return BaseOp.ReturnValu(strSql.ToString());

        }

        /// <summary>
        /// Parses the id with long.Parse, so non-numeric text throws before any query runs. The
        /// first part joins header, lines, StoreProgram_Sum, Vendor, PDType and CS with inner
        /// joins, so a bill lacking a match in any of them yields no print rows; that is then
        /// joined to the bill's Storeprogram rows on Instatus and batchno, where dbo.ShowCtn
        /// supplies CsCtns and MinUnitqty with modes 1 and 2. The result goes to BaseOp.Print with
        /// the named report.
        /// </summary>
        public void BillPrint(string _storeid, string arg_reportname)
        {
            StringBuilder strSql = new StringBuilder("Select * From (select  a.*, d.VendorNO,d.VendorName,d.VendorAlise,d.address vendoraddress,b.TotalQty as qtys,c.TotalCube as cubes,b.PdTypeID,");
            long vstoreid = long.Parse(_storeid);
            strSql.Append("b.price,b.volume,b.weight,b.pdname,b.Instatus , e.pdno ,e.barcode1,e.barcode2,e.pdabc,e.pdcategory,e.p1,e.p2,e.p3,e.p4,e.p5,e.p6,e.p7,e.p8,e.p9,e.p10,e.Description , f.CsNo,f.CsName 	from    storein a , storeprogram_changelog b, StoreProgram_Sum c,vendor d , pdtype e,cs f where  a.StoreID=b.storeId  and a.StoreID=c.StoreID 	and a.VendorID=d.VendorID and a.Orgid=d.Orgid  and a.csid=f.csid 	and b.PdTypeID=e.PdTypeID and a.StoreID=");
            strSql.Append(vstoreid);
            strSql.Append("  ) AS T  inner Join ( Select dbo.ShowCtn(PdTypeID,qtys,1) as CsCtns,dbo.ShowCtn(PdTypeID,qtys,2) as MinUnitqty ,  Batchno,Instatus,Agilestatus,Spoilagestatus  From  Storeprogram   Where  storeID = ");
            strSql.Append(vstoreid);
            strSql.Append(" )  AS d  on (t.Instatus=d.InStatus) AND (T.batchno=d.batchno)   Order By T.Pdtypeid ");
            DataSet data = BaseOp.ReturnDataSet(strSql.ToString());
            BaseOp.Print(data, arg_reportname,"","");


        }

        //根据入库ID、类别获取单据打印模板和单据打印请求语句
        public DataSet BillPrint(long arg_StoreID, int arg_billreportid)
        {
            // Takes the print SQL from the cached BillReport row for arg_billreportid and
            // substitutes the store id for every occurrence of the text 31553, e.g. WHERE
            // StoreID=31553 becomes WHERE StoreID=1200 for bill 1200. Returns null when no report
            // row matches the id.
            DataSet result = null;
            DataRow[] drow = BaseOp.BillReport.Select("BillReportID='" + arg_billreportid.ToString() + "'", "");
            if (drow.Length > 0)
            {
                string vsql = (drow[0]["Sql"] == System.DBNull.Value) ? "" : drow[0]["Sql"].ToString();
                vsql = vsql.Replace("31553", arg_StoreID.ToString());
                result = BaseOp.ReturnDataSet(vsql);
            }

            return result;
        }

        //取工作单数据集
        public DataSet WorksheetPrint(long arg_StoreID)
        {
            // Runs the GetStoreInSheet procedure for the bill and returns whatever result sets it
            // produces.
            return BaseOp.ReturnDataSet("EXEC GetStoreInSheet " + arg_StoreID.ToString());
        }

        //取上架单数据集
        public DataSet WhsWorkPrint(long arg_StoreID)
        {
            // Runs the GetStoreInWhsWork procedure for the bill and returns its result sets as
            // they come.
            return BaseOp.ReturnDataSet("EXEC GetStoreInWhsWork " + arg_StoreID.ToString());
        }

        
        //查询更改料号
        public DataTable CsChanged(string Arg_Csno)
        {
            // Looks a CS row up by code and returns its columns under the names ID, Code and
            // Descripton; there is no organisation filter.
            return BaseOp.ReturnDataTable("SELECT CSid AS ID,Csno AS Code,Csname AS Descripton FROM CS WHERE Csno='" + SqlText(Arg_Csno) + "'");
        }

        /// <summary>
        /// 取实际库存数量
        /// </summary>
        /// <param name="arg_Trackid"></param>
        public double StorageQty(long arg_Trackid)
        {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT  isnull(SUM(Qty),0) as a  FROM Storage WHERE TrackID=");
            strSql.Append(arg_Trackid);
            return System.Convert.ToDouble(BaseOp.ReturnValu(strSql.ToString()));
        }

        /// <summary>
        /// 导出EXECL
        /// </summary>
        public void Export(long arg_storeid, int arg_exportid, String arg_type, string arg_filename)
        {
            // arg_type holds the header and detail variants separated by a semicolon, e.g. "1;2"
            // selects header variant 1 and detail variant 2 in ReturnDataSet; text without a
            // semicolon makes the [1] index throw.
            String vmtype = arg_type.Split(';')[0];
            string vdtype = arg_type.Split(';')[1];
            String defaultDir = BaseClient.PublicClass.GetDefaultDir();
            // With no default directory the export stops here without any message.
            if (string.IsNullOrEmpty(defaultDir))
            {
                return;
            }
            // The local target is the default directory followed by Export\, the file name and
            // .zip, so defaultDir needs to end with a path separator.
            String ServerFile =defaultDir+ @"Export\" + arg_filename + ".zip";

            BaseClient.CallFileManageService libFile = new CallFileManageService();
            // The file service's Compress call is given an .xls path named after the organisation
            // id and a zip name after the export id; its returned bytes go to Decompress with
            // ServerFile as the target, and a null reply shows the network failure message.
            Byte[] ReceiveByte = libFile.Compress("Export\\Compress\\" + BaseClient.BaseOp.Orgid.ToString() + ".xls", arg_exportid.ToString() + ".zip");
            if (ReceiveByte != null)
            {
                int b = libFile.Decompress(ReceiveByte, ServerFile);
                if (b > 0)
                {
                    // Data is fetched only after Decompress reports success; Tables[0] is the
                    // header and Tables[1] the lines, matching the two statements of
                    // ReturnDataSet.
                    DataSet Dbase = ReturnDataSet(arg_storeid, vmtype, vdtype);
                    int xls = BaseClient.DataExPort.ExportExcel(arg_exportid, Dbase.Tables[0], Dbase.Tables[1], ServerFile);
                    //导出成功
                    if (xls > 0 && BaseOp.Msg("EXECL导出成功,是否打开!", 2) == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Opens the file with its associated program when ExportExcel reported
                        // success and the user answers Yes.
                        System.Diagnostics.Process.Start(ServerFile);

                    }
                }
            }
            else
                BaseOp.Msg("EXECL导出失败,请检查网络连接是否是正常");

        }
        /// <summary>
        /// 入库导出EXECL
        /// </summary>
        public DataSet ReturnDataSet(long Arg_StoreID, String arg_mtype, String arg_dtype)
        {
            // Concatenates a header statement and a detail statement into one batch, giving
            // Tables[0] and Tables[1]. Header variant "1" omits part columns; any other value also
            // joins PDType for part number, barcodes, origin and content. Detail variant "1" lists
            // change-log lines numbered by LineNO; any other value also joins Storeprogram for
            // Batchno, Qty as stillqty and the three status columns.
            string mtype = "";
            string dtype = "";
            // Only the exact string "1" picks the plain variant; null, empty or any other text
            // falls to the fuller one.
            if (arg_mtype == "1")
            {

                mtype = " SELECT a.*, d.TotalQty as qtys, CAST(ISNULL(b.ClName,a.InType) as nvarchar(20)) as intypename, c.VendorNO,c.VendorName,c.VendorAlise,c.address vendoraddress,Whs.WhsNameC as whsname, cs.CsNo as csno, cs.CsName as csnamec FROM storein a LEFT JOIN CsClassCode b ON Convert(nvarchar(20),a.InType)=b.CsClassCodeID LEFT Join Vendor c on a.VendorID=c.VendorID LEFT Join Storeprogram_Sum d on a.StoreID=d.StoreID left join whs on a.whsid=whs.whsid left join cs on a.csid=cs.csid Where a.StoreID= " + Arg_StoreID.ToString() + ";";

            }
            else
            {

                mtype = "  SELECT a.*, d.TotalQty as qtys, CAST(ISNULL(b.ClName,a.InType) as nvarchar(20)) as intypename,c.VendorNO,c.VendorName,c.VendorAlise,c.Address VendorAddress, pd.PDNO, pd.BarCode1, pd.BarCode2, pd.PDAbc, pd.PDCategory,pd.OriginalPlace,pd.Content,Whs.WhsNameC as whsname, cs.CsNo as csno, cs.CsName as csnamec FROM StoreIn a  left join CsClassCode b on Convert(nvarchar(20),a.Intype)=b.CsClassCodeID LEFT Join Vendor c on a.VendorID=c.VendorID LEFT Join Storeprogram_Sum d on a.StoreID=d.StoreID left join whs on a.whsid=whs.whsid left join cs on a.csid=cs.csid left join PDType pd on a.PdTypeID=pd.PdTypeID Where a.StoreID= " + Arg_StoreID.ToString() + ";";

            }
            if (arg_dtype == "1")
            {
                dtype = " SELECT ROW_NUMBER()OVER(ORDER by z.LineNO) as RowId,z.*,a.PDabc,a.pdno,a.barcode1,a.barcode2,a.ShowGiftBoardNO,a.PdCategory FROM Storeprogram_changelog z LEFT JOIN PDType a ON z.pdtypeid=a.pdtypeid where z.StoreID=" + Arg_StoreID.ToString() + " ";
            }
            else
            {
                // Storeprogram rows are matched on both Storeid and StorePLogID, so each line
                // picks up the rows recorded against it, and a line with none keeps NULL batch and
                // status columns.
                dtype = "  SELECT  ROW_NUMBER()OVER(ORDER by z.LineNO) as RowId,z.*,a.PDabc,a.pdno,a.barcode1,a.barcode2,a.ShowGiftBoardNO,a.PdCategory,c.Batchno , c.Qty as stillqty , c.InStatus , c.AgileStatus , c.SpoilageStatus  FROM Storeprogram_changelog z  LEFT JOIN PDType a ON z.pdtypeid=a.pdtypeid  LEFT JOIN  Storeprogram   c ON ( c.Storeid = z.Storeid )  AND ( c.StorePLogID = z.StoreProgram_ChangeLogID )  WHERE z.StoreID = " + Arg_StoreID.ToString()+" " ;
                
            }

            return BaseOp.ReturnDataSet(mtype + dtype );
        }

        /// <summary>
        /// 审核成功后，更新分配单，然后更新拣货单
        /// </summary>
        /// <param name="arg_trackid"></param>
        public void UpdateAlOutPd(string arg_trackid)
        {

            // The same track id fills both {0} slots: it picks which AllocateOut rows change and
            // which PickingOut rows are summed. With PickingOut Totalqty of 2 and 3 for the track,
            // outqty becomes 5; with no PickingOut rows SUM yields NULL and outqty becomes NULL.
            string vsql = " UPDATE AllocateOut SET outqty=(  SELECT  SUM(Totalqty)  from PickingOut WHERE AllocateOut.PickingOutVendor = PickingOut.Trackid AND PickingOut.Trackid='{0}' ) WHERE AllocateOut.PickingOutVendor = '{0}' ";

            vsql = string.Format(vsql, SqlText(arg_trackid));

            BaseOp.ExcSql(vsql);
        }

        /// <summary>
        /// 产生入库单的时候更新入库单主表中的indate字段
        /// </summary>
        /// <param name="arg_storeid"></param>
        /// <param name="arg_indate"></param>
        public void UpdateIndate(string arg_storeid,string arg_indate)
        {

            // Both values are written as quoted literals, StoreID included, and the date text is
            // stored exactly as passed, so callers supply it in the form the column expects.
            string vsql = "  Update StoreIn Set indate='{0}' Where  StoreID = '{1}' ";

            vsql = string.Format(vsql,SqlText(arg_indate),SqlText(arg_storeid));

            BaseOp.ExcSql(vsql);
        }

        /// <summary>
        /// Finds the latest Indate among status F bills for the given csid. An empty lookup result
        /// keeps the fixed default in vindate, and formatting to yyyy-MM-dd before parsing drops
        /// any time part, so the returned value is always midnight of that day.
        /// </summary>
        public DateTime GetLastCcountday(string arg_csid)
        {
            string vindate = "2000-01-01";
            string vsql = "SELECT max(StoreIn.Indate) FROM storeIn  where status='F' and csid='{0}' ";
            vsql = string.Format(vsql,SqlText(arg_csid));
            string cindate = BaseOp.ReturnValu(vsql);
            if (cindate != "")
            {
                vindate = DateTime.Parse(cindate).ToString("yyyy-MM-dd");
            }
            return DateTime.Parse(vindate);
        }

        /// <summary>
        /// 取客户库存减去导出数量后的余量
        /// </summary>
        /// <param name="csid">客户</param>
        /// <param name="outqty">导出数量</param>
        public double GetCsStorage(string csid,double outqty)
        {
            // Subtracts outqty from the total Storage.Qty for the csid in the current
            // organisation, e.g. 120 stored and outqty 20 give 100; ISNULL makes an empty total 0,
            // and the result goes negative when outqty exceeds the total.
            string vstr = BaseOp.ReturnValu(@"SELECT isnull(Sum(Storage.Qty),0) FROM 
Storage WHERE ( ( Storage.Csid ) = '"+SqlText(csid)+"' ) AND ( Storage.Orgid ) ="+BaseOp.Orgid.ToString());
            return double.Parse(vstr) - outqty;
        }
        
    }
}
