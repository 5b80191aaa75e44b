/*
 * Manages warehouse stock-move bills, which have a master table TD_WAREHOUSE_MOVEM and a detail
 * table TD_WAREHOUSE_MOVEB, by building SQL text and handing it to BaseOp to run. A new bill
 * starts from InsertRow, which fills defaults from the session values on BaseOp. Stock rows found
 * by SelectPdList are copied into the detail table through AddOutPd and SetOutPdItem, and SaveData
 * writes both tables in one batch. Reads filter on Flag_delete=0, and DelBill only sets that flag.
 * UpDataWhs turns a bill's detail rows into new td_warehouse_a rows.
 */
using System;
using System.Runtime.CompilerServices;
using System.Data;
using System.Text;
using System.Windows.Forms;
using BaseClient;


namespace StoreLogic
{
    /// <summary>
    /// Keeps no state of its own; every method reads session values and runs database work through
    /// static members of BaseOp.
    /// </summary>
    public class OparateStorageMove
    {
        /// <summary>
        /// Counts non-deleted bills with this bill number, so 0 means it is free. Quotes are
        /// doubled so a number such as A'1 stays one literal, and null is searched as an empty
        /// string. Int32.Parse throws if the returned text is not an integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        /// <summary> 
        /// 查询该单号是否存在 
        /// </summary> 
        public int IfExist(string Arg_billno)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select count(1) as nums   from TD_WAREHOUSE_MOVEM  where Flag_delete=0 and billno='");
            strSql.Append((Arg_billno ?? string.Empty).Replace("'", "''"));
            strSql.Append(@"'");
            return Int32.Parse(BaseOp.ReturnValu(strSql.ToString()));
        }

        /// <summary>
        /// Returns the approval flag of a non-deleted bill as text; InsertRow starts new bills at
        /// "N".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string isApprove(Int64 arg_ID)
        {

            StringBuilder strSql = new StringBuilder(@"select flag_approve from TD_WAREHOUSE_MOVEM 
                            where Flag_delete=0 and WHSMove_Mid=") ;
            strSql.Append(arg_ID);

            return BaseOp.ReturnValu(strSql.ToString());
        }

        /// <summary>
        /// Writes arg_approve into Flag_approve with no Flag_delete condition, so the update also
        /// reaches a bill that DelBill has marked deleted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Approve(Int64 arg_ID, string arg_approve)
        {
            StringBuilder strSql = new StringBuilder(@"update TD_WAREHOUSE_MOVEM 
                            set Flag_approve='");
            strSql.Append(arg_approve);
            strSql.Append(@"' where WHSMove_Mid=");
            strSql.Append(arg_ID);

            return BaseOp.ExcStr(strSql.ToString());

        }

        /// <summary>
        /// The where 1=2 condition returns no rows but still gives the table its schema, so the
        /// DataSet holds one empty table with these eleven columns, and one defaulted row is then
        /// added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataSet InsertRow()
        {
            long keyid = 0;
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select
    WHSMove_Mid,
    Flag_delete,
    orgid,
    dept,
    deptid,
    Create_by,
    Update_by,
    Update_user_id,
    Update_time,
    flag_approve,
    Warehouse_id
 from TD_WAREHOUSE_MOVEM  where 1=2 ");

            DataSet Arg_Set = BaseOp.ReturnDataSet(strSql.ToString());
            DataRow nr = Arg_Set.Tables[0].NewRow();
            // The key is taken from BaseOp before the row is saved, so AddOutPd can use it as the
            // master id of the detail rows.
            keyid = BaseOp.GetTableId("TD_WAREHOUSE_MOVEM");
            nr["WHSMove_Mid"] = keyid;
            nr["Flag_delete"] = 0;
            nr["orgid"] = BaseOp.Orgid;
            nr["dept"] = BaseOp.Dept;
            nr["deptid"] = BaseOp.Deptid;
            nr["Create_by"] = BaseOp.Username;
            nr["Update_by"] = BaseOp.Username;
            nr["Update_user_id"] = BaseOp.Userid;
            nr["Update_time"] = BaseOp.GetServerDate();
            nr["flag_approve"] = "N";

            // Warehouse_id is preset only when the user's warehouse list has exactly one row; with
            // zero or several rows it stays DBNull for the user to pick.
            if (BaseOp.whs.Rows.Count == 1)
            {
                nr["Warehouse_id"] = BaseOp.whs.Rows[0]["Warehouse_id"];
            }

            // Adding the row gives it the Added state, so SaveData treats it as new.
            Arg_Set.Tables[0].Rows.Add(nr);

            return Arg_Set;
        }

        /// <summary>
        /// Appends a data-range limit chosen by BaseOp.Datarang and puts the caller's condition in
        /// front of it. "1" limits to the user's own records, "2" and "3" both to the organisation,
        /// and "4" to the department. Any other value, null included, adds nothing. For example, "
        /// and billno like 'A%'" with Datarang "4" and Deptid 7 gives " and billno like 'A%' and
        /// deptid=7". The caller's text follows Flag_delete=0, so it must start with " and".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string CreateWhere(string arg_where)
        {
            StringBuilder where = new StringBuilder();

            switch (BaseOp.Datarang)
            {
                case "1":
                    where.Append(" and Create_user_id=" + BaseOp.Userid.ToString());
                    break;
                case "2":
                    where.Append(" and orgid=" + BaseOp.Orgid.ToString());
                    break;
                case "3":
                    where.Append(" and orgid=" + BaseOp.Orgid.ToString());
                    break;
                case "4":
                    where.Append(" and deptid=" + BaseOp.Deptid.ToString());
                    break;
            }

            return where.Insert(0, arg_where).ToString();

        }
        /// <summary>
        /// Filters the bills in a subquery and then joins td_warehouse twice, once for the source
        /// warehouse code and once for the target code. The left joins keep a bill whose warehouse
        /// ids are empty or unmatched, with null codes. Results are ordered by DefData1, newest
        /// first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable RetrieveList(string Arg_where)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select WHSMove_Mid,
                                Billno,
                                tWhs.Warehouse_code as warehouseoldid,
                                towhs.Warehouse_code as warehouseid,
                                flag_approve,
                                DefNum1,
                                DefData1

            from 
            (select * from TD_WAREHOUSE_MOVEM       where Flag_delete=0
        ");

            strSql.Append(CreateWhere(Arg_where));

            strSql.Append(@" 
        )     A 
            Left join td_warehouse  tWhs on tWhs.warehouse_id=A.warehouseold_id
            Left join td_warehouse toWhs on toWhs.warehouse_id=A.warehouse_id
                 order by A.DefData1 desc");
            return BaseOp.ReturnDataTable(strSql.ToString());
        }

        /// <summary>
        /// Sends both selects in one batch. SaveData reads Tables[0] as the master and Tables[1] as
        /// the details, so this order must stay. The details are ordered by No.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataSet RetrieveRow(long Arg_whsmove_MID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select * from TD_WAREHOUSE_MOVEM        where Flag_delete=0 and WHSMove_Mid=");
            strSql.Append(Arg_whsmove_MID);
            strSql.Append(@";select * from TD_WAREHOUSE_MOVEB        where Flag_delete=0 and WHSMove_Mid=");
            strSql.Append(Arg_whsmove_MID);
            strSql.Append(@" order by No");
            return BaseOp.ReturnDataSet(strSql.ToString());
        }

        /// <summary>
        /// Soft delete: one batch sets Flag_delete=1 on the master and on all its detail rows, and
        /// the rows stay in the database.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DelBill(long arg_whsmove_Mid)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"update TD_WAREHOUSE_MOVEM       set Flag_delete=1 where WHSMove_Mid=");
            strSql.Append(arg_whsmove_Mid);
            strSql.Append(@" update TD_WAREHOUSE_MOVEB       set Flag_delete=1 where WHSMove_Mid=");
            strSql.Append(arg_whsmove_Mid);
            return BaseOp.ExcSql(strSql.ToString());
        }


        /// <summary>
        /// Joins the save SQL for the master (keyed by WHSMove_Mid) and for the details (keyed by
        /// WHSMOVE_BID) into one batch. If both parts are empty nothing runs and 0 is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SaveData(DataSet Arg_Set)
        {
            StringBuilder sb = new StringBuilder();
            int result = 0;

            sb.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[0], "TD_WAREHOUSE_MOVEM", "WHSMove_Mid"));
            sb.Append(BaseOp.ReturnSaveSql(Arg_Set.Tables[1], "TD_WAREHOUSE_MOVEB", "WHSMOVE_BID"));

            if (sb.Length > 0)
            {
                try
                {
                    result = BaseOp.ExcSql(sb.ToString());
                    // Changes are accepted only after a positive result, so after a failure the
                    // rows keep their pending states and a second save builds the same statements
                    // again. Any exception becomes -1.
                    if (result > 0)
                    {
                        Arg_Set.AcceptChanges();
                        BaseOp.OpenSaved();
                    }
                }

                catch (Exception)
                {
                    result = -1;
                }

            }
            return result;
        }

        /// <summary>
        /// Copies one stock row onto a detail row. Names change on the way: RequestQty takes
        /// QtyOnhand and PickQty takes Qty, and Flag_delete is forced to 0. Both rows need every
        /// listed column, or the indexer throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetOutPdItem(DataRow Arg_FromRow, DataRow Arg_ToRow)
        {
            Arg_ToRow["SKUID"] = Arg_FromRow["SKUID"];
            Arg_ToRow["Item_Code"] = Arg_FromRow["Item_Code"];
            Arg_ToRow["SKUPrice"] = Arg_FromRow["SKUPrice"];
            Arg_ToRow["ProduceDate"] = Arg_FromRow["ProduceDate"];
            Arg_ToRow["ValidDate"] = Arg_FromRow["ValidDate"];
            Arg_ToRow["Item_Name"] = Arg_FromRow["Item_Name"];
            Arg_ToRow["Flag_delete"] = 0;
            Arg_ToRow["SN"] = Arg_FromRow["SN"];
            Arg_ToRow["Cartonno"] = Arg_FromRow["Cartonno"];        
            Arg_ToRow["Unit"] = Arg_FromRow["Unit"];
            Arg_ToRow["RequestQty"] = Arg_FromRow["QtyOnhand"];
            Arg_ToRow["PickQty"] = Arg_FromRow["Qty"];
            Arg_ToRow["ReceivedQty"] = Arg_FromRow["ReceivedQty"];
            Arg_ToRow["skucode"] = Arg_FromRow["skucode"];
        }

        /// <summary>
        /// Adds a detail row for each selected stock row whose SKUID is not yet in Arg_Table.
        /// Select also sees rows added earlier in the same loop, so a SKU selected twice is added
        /// once. Returns the number of rows added, which is 0 for an empty selection. The filter
        /// puts the SKUID in unquoted, so it expects a numeric id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public int AddOutPd(String arg_whsmove_Mid,DataTable Arg_Table,DataRow[] Arg_SelectRow)
        {
            int count = 0;
            DataRow NewRow = null;
            DataRow[] tr = null;
            long keyid=0;

            foreach (DataRow dr in Arg_SelectRow)
            {
                tr = Arg_Table.Select("SKUID=" + dr["SKUID"].ToString());

                if (tr.Length == 0)
                {
                    keyid = BaseOp.GetTableId("TD_WAREHOUSE_MOVEB");
                    NewRow = Arg_Table.NewRow();
                    NewRow["WHSMove_Mid"] = arg_whsmove_Mid;
                    NewRow["WHSMOVE_BID"] = keyid;
                    SetOutPdItem(dr, NewRow);
                    Arg_Table.Rows.Add(NewRow);
                    count++;
                }


            }
            return count;
        }


        /// <summary>
        /// Returns every td_warehouse_a row matching arg_where whose SKU has a positive qtyonhand
        /// total over rows matching that same filter. The condition is used twice and follows
        /// "where", so it must not start with "and". For example, a SKU with rows of 5 and -5 sums
        /// to 0 and is left out entirely, while one with 3 and 0 keeps both rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable SelectPdList(string arg_where)
        {
            String strSql = "select * from td_warehouse_a where " + arg_where + @" and SKUID in(
select skuid from
(
select skuid,sum(qtyonhand) as qty from td_warehouse_a where " + arg_where + @"  group by skuid 
) as k
where qty>0
)
order by skuid

";
            return BaseOp.ReturnDataTable(strSql);
        }

        /// <summary>
        /// Passes "[104-StorageMove]" followed by the id to ReturnDataSet, so id 25 gives
        /// "[104-StorageMove]25".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataSet BillPrint(Int64 arg_StoreID)
        {
            return BaseOp.ReturnDataSet("[104-StorageMove]" + arg_StoreID.ToString());        
        }

        /// <summary>
        /// Loads the non-deleted detail rows of the bill in Row and builds one td_warehouse_a row
        /// and one TD_WAREHOUSE_MOVEM-shaped row for each, with quantities taken from ReceivedQty.
        /// All of it is then saved in one batch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public int UpDataWhs(DataRow Row)
        {

            string Billid = Row["WHSMove_Mid"].ToString().Replace("'", "''");

           string sql = @"

Select * from td_warehouse_MOVEB where flag_delete=0 and   WHSMove_Mid='{0}'

";

            sql = string.Format(sql, Billid);

            DataTable dt =  BaseOp.ReturnDataTable(sql);

            


            // Clone copies only the schema, so every column of dtb also exists on the loaded rows
            // and the copy loop below cannot miss a name.
            DataTable dtb = dt.Clone();

            DataTable WM = BaseOp.ReturnDataTable("Select * from td_warehouse_MOVEM where 1=2");
             DataRow NewRow;

            Int64 TableID;


             foreach (DataRow to in dt.Rows)
             {

                 to["PickQty"] = to["ReceivedQty"];
                 to["TfmQty"] = to["ReceivedQty"];
                 to["PRODUCTDATE"] = to["ProduceDate"];
                 to["skuprice"] = to["SKUPrice"];
                 to["VALIDDATE"] = to["ValidDate"];
                 to["TFMDATE"] = to["ValidDate"];


                 // One new id per detail row serves as WHA_ID and whs_tid of the stock row and as
                 // WHSMove_Mid of the matching wmRow.
                 TableID = BaseOp.GetTableId("td_warehouse_a");
                 


                 NewRow = dtb.NewRow();


                 dtb.Rows.Add(NewRow);

                 foreach (DataColumn c in dtb.Columns)
                 {
                     NewRow[c.ColumnName] = to[c.ColumnName];

                 }
                    // These values override the ones just copied by column name, giving the new
                    // row its own ids and the received quantity.
                    NewRow["WHA_ID"] = TableID;
                    NewRow["WHSMove_Mid"] = to["WHSMove_Mid"];
                    NewRow["PickQty"] = to["ReceivedQty"];
                    NewRow["TfmQty"] = to["ReceivedQty"];
                    NewRow["PRODUCTDATE"] = to["ProduceDate"];
                    NewRow["skuprice"] = to["SKUPrice"];
                    NewRow["VALIDDATE"] = to["ValidDate"];
                    NewRow["TFMDATE"] = to["ValidDate"];     
                    NewRow["whs_tid"] = TableID;


                    DataRow wmRow = WM.NewRow();
                    WM.Rows.Add(wmRow);
                    wmRow["WHSMove_Mid"] = TableID;
                    wmRow["SN"] = to["SN"];
                    wmRow["PickQty"] = to["ReceivedQty"];
                    wmRow["PRODUCTDATE"] = to["ProduceDate"];
                    wmRow["VALIDDATE"] = to["ValidDate"];
                    wmRow["DefNum1"] = 0;
                
               
             }
               
             sql = @"select * from td_warehouse_a where WHSMove_Mid='{0}'";

             sql = string.Format(sql, Billid);

          StringBuilder sb = new StringBuilder();
          int result = 0;


        

          sb.Append(BaseOp.ReturnSaveSql(dt, "td_warehouse_a", "whs_tid"));
          sb.Append(BaseOp.ReturnSaveSql(dtb, "td_warehouse_a", "whs_tid"));
          sb.Append(BaseOp.ReturnSaveSql(WM, "TD_WAREHOUSE_MOVEM", "WHSMove_Mid"));

   

          sb.Append(sql);

          if (sb.Length > 0)
          {
              try
              {
                  result = BaseOp.ExcSql(sb.ToString());
                  if (result > 0)
                  {
                      dt.AcceptChanges();
                      dtb.AcceptChanges();
                      WM.AcceptChanges();
                  }
              }

              catch (Exception exp)
              {
                  BaseOp.Msg(exp.Message);
                  result = -1;
              }

          }
          return result;

     
        }








    }
}
