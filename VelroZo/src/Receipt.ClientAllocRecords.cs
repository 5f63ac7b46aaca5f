/*
 * Loads bills and fees-journal entries from the WIP table for a client or client list, so a
 * receipt can be allocated against them, and shapes them into a fixed 15-column DataTable. Each
 * FetchClientBasedAllocRecords overload picks one of several SQL texts. The choice depends on
 * whether a receipt already exists, whether a cost centre is given and whether the client or the
 * parent client is matched. It then reads the grouped rows into the table.
 * FetchClientBasedAllocGridData runs the client-list overload on a command over the class
 * connection and recomputes each row's figures through other Receipt helpers on that same command.
 * It then keeps only the rows still worth showing. AddClientListParameters turns a comma-separated
 * client list into named parameters on the command being built, so the command's parameters must
 * be cleared before the SQL text is assembled.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace VelroZo
{
    /// <summary>
    /// Summary description for Receipt.
    /// </summary>
    public partial class Receipt
    {		
        #region FetchRecords

        /// <summary>
        /// Returns grouped WIP rows for intClient as a 15-column table, or null if a SqlException
        /// occurs. For a new receipt (intReceiptID 0) it lists only Bills Raised groups with an
        /// open balance on jobs not marked Closed, optionally limited to cost centre intCostID. For
        /// an existing receipt it lists every such group for the parent client and reports the
        /// receipt-side discount and allocation. TransactionThisClient chooses matching on
        /// W.ClientID instead of W.ParentClientID.
        /// </summary>
        public DataTable FetchClientBasedAllocRecords(SqlCommand objSQlComm, int intClient, int intReceiptID, bool IsDraftBill, bool TransactionThisClient, int intCostID)
        {
            // The default cursor is put back both on the normal return and in the SqlException
            // handler.
            Cursor.Current = Cursors.WaitCursor;
            // Clearing first means only the parameters added below go out with this query, even
            // when the caller reuses the command.
            objSQlComm.Parameters.Clear();

            DataTable BaseTable = new DataTable();
            string strSql = "";
            // A receipt ID of 0 selects the new-receipt queries, in which AllocAmount is the
            // constant 0 and only groups with an open balance are returned.
            if (intReceiptID == 0)
            {
                // The cost-centre texts differ from the ones further down only by the extra
                // W.CostCentreID=@CostCentreID condition.
                if (intCostID != 0)
                {
                // Groups on W.ClientID and matches it to @ClientID in HAVING, so the name shown is
                // the row's own client, not its parent.
                if (TransactionThisClient)
                {
                strSql = "Select W.JournalID,W.TRANDATE,N.Name,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, W.ClientID, 0 AS AllocAmount ";
                // SignedOff is added to both the select list and the GROUP BY. SQL Server rejects
                // a selected column that is neither grouped nor aggregated.
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "FROM WIP W Inner Join Client C on C.ID=W.ClientID Inner join Name N on C.NameID=N.ID   ";
                strSql += "Inner Join Job J on W.JobID = J.ID ";
                strSql += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                // The inner join to Job drops WIP rows without a job. The left join plus the IS
                // NULL test keeps jobs that have no status row, so only jobs whose status reads
                // 'Closed' are excluded.
                strSql += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) AND W.CostCentreID=@CostCentreID ";
                strSql += "group by W.JournalID,N.Name ,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE, W.ClientID ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                // Comparing absolute sums keeps any group whose allocation is smaller in size than
                // its gross, for either sign. For example, gross 500 with 300 allocated is kept,
                // gross 500 with 500 allocated is dropped, and gross -200 with -50 allocated is
                // kept.
                strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.ClientID =@ClientID AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                // In draft-bill mode a row passes when SignedOff is 'Yes', null or empty. Fees
                // Journal rows pass whatever their SignedOff value.
                if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                else
                {
                    // Same query keyed on W.ParentClientID, so the name is the parent client's and
                    // the text expects @ParentCLIENTID.
                    strSql = "Select W.JournalID,W.TRANDATE,N.Name,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, W.ParentCLientID, 0 AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID ";
                    strSql += "Inner Join Job J on W.JobID = J.ID ";
                    strSql += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                    strSql += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) AND W.CostCentreID=@CostCentreID ";
                    strSql += "group by W.JournalID,N.Name ,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE, W.ParentClientID ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.ParentCLIENTID =@ParentCLIENTID AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                }
                else
                {
                // Without a cost centre, the same two client or parent-client shapes are built
                // without the cost-centre condition.
                if (TransactionThisClient)
                {
                strSql = "Select W.JournalID,W.TRANDATE,N.Name,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, W.ClientID, 0 AS AllocAmount ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "FROM WIP W Inner Join Client C on C.ID=W.ClientID Inner join Name N on C.NameID=N.ID  ";
                strSql += "Inner Join Job J on W.JobID = J.ID ";
                strSql += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                strSql += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
                strSql += "group by W.JournalID,N.Name ,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE, W.ClientID ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.ClientID =@ClientID AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                else
                {
                    strSql = "Select W.JournalID,W.TRANDATE,N.Name,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, W.ParentCLientID, 0 AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID ";
                    strSql += "Inner Join Job J on W.JobID = J.ID ";
                    strSql += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                    strSql += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
                    strSql += "group by W.JournalID,N.Name ,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE, W.ParentClientID ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.ParentCLIENTID =@ParentCLIENTID AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
            }
        }
            else
            {
                    // Existing receipt: discount is Sum(W.AllocDisc) and AllocAmount is the
                    // allocated total minus that discount, so 120 allocated with 20 discount gives
                    // 100. This text has no open-balance, closed-job or cost-centre condition, and
                    // it always matches the parent client whatever TransactionThisClient says, so
                    // fully settled bills still appear.
                    strSql = "Select W.JournalID,W.TRANDATE,N.Name,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.AllocDisc) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, W.ParentCLientID, (Sum(W.ALLOCAMOUNT)-Sum(W.AllocDisc)) AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID group by W.JournalID,N.Name ,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE, W.ParentClientID  ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.ParentCLIENTID =@ParentCLIENTID ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
            }
            // Rows come back by date and then journal, and the table keeps that order because rows
            // are appended as read.
            strSql += "Order By W.TranDate,W.JournalID ";
            objSQlComm.CommandText = strSql;
            if (intCostID != 0)
            {
                objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@CostCentreID"].Value = intCostID;
            }
            // The parameter added must match the text chosen above. Only the this-client,
            // new-receipt texts reference @ClientID; every other text references @ParentCLIENTID.
            if (TransactionThisClient && intReceiptID == 0)
            {
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = intClient;
            }
            else
            {
                objSQlComm.Parameters.Add(new SqlParameter("@ParentCLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@ParentCLIENTID"].Value = intClient;
            }
            System.Data.SqlClient.SqlDataReader sqlDataReader = null;

            try
            {
                // The connection is opened only if it is closed, and this method does not close it
                // again.
                if (objSQlComm.Connection.State == ConnectionState.Closed)
                {
                    objSQlComm.Connection.Open ();
               }
               sqlDataReader = objSQlComm.ExecuteReader();

               // The schema is built only after the query has run. Its column order must match the
               // object arrays added here and in FetchClientBasedAllocGridData.
               BaseTable.Columns.Add("JOURNALID", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANDATE", System.Type.GetType ( "System.DateTime" ) );
               BaseTable.Columns.Add("CLIENT", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("DOCNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("REFNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("INVNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANTYPE", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANSUBTYPE", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("CONVERSIONRATE", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("GROSSAMOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("GROSSAMOUNTFOREIGN", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("UNALLOCATED", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("DISCOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("THISALLOC", System.Type.GetType ( "System.Double" ) );
                //TransGrid 
                while(sqlDataReader.Read())
                {
                    // Convert.ToDateTime(null) gives DateTime.MinValue, which stays in place when
                    // TRANDATE is DBNull and so reads as an empty string.
                    DateTime trandate = Convert.ToDateTime(null);
                    if (sqlDataReader["TRANDATE"].ToString().Length > 0)
                        trandate = Convert.ToDateTime(sqlDataReader["TRANDATE"].ToString());
                    
                    double Alloc_Amount = 0;
                    // DBNull.ToString() is an empty string, so these checks leave the defaults of
                    // 0 or "" for null aggregates.
                    if (sqlDataReader["AllocAmount"].ToString() != "")
                        Alloc_Amount = SetDoubleValue(sqlDataReader["AllocAmount"].ToString());

                    double Disc_Amount = 0;
                    if (sqlDataReader["DiscAmount"].ToString() != "")
                        Disc_Amount = SetDoubleValue(sqlDataReader["DiscAmount"].ToString());

                    int intjournalid = 0;
                    // The journal ID is parsed to an int and written back as INVNO, so an empty
                    // JournalID yields INVNO "0", which the grid method treats as having no
                    // invoice number.
                    if (sqlDataReader["JournalID"].ToString() != "")
                        intjournalid = SetIntegerValue(sqlDataReader["JournalID"].ToString());

                    double dblUnallocated = 0;
                    if (sqlDataReader["Unallocated"].ToString() != "")
                        dblUnallocated = SetDoubleValue(sqlDataReader["Unallocated"].ToString());

                    string transName = "";
                    if (sqlDataReader["Name"].ToString() != "")
                        transName = sqlDataReader["Name"].ToString().Trim();

                    // Name lookups such as JOURNALID against the JournalID alias rely on
                    // SqlDataReader falling back to case-insensitive matching. ALLOCAMOUNT also
                    // reads the AllocAmount alias, so ALLOCAMOUNT and THISALLOC receive the same
                    // value, which is 0 for a new receipt.
                    BaseTable.Rows.Add(new object[] {	
						sqlDataReader["JOURNALID"].ToString(), // journalid
						trandate, // trandate
						transName, //client
						sqlDataReader["DOCNO"].ToString(), // docno
						sqlDataReader["REFNO"].ToString(), //refno
						intjournalid.ToString(), //invno
						sqlDataReader["TRANTYPE"].ToString(), //trantype
						sqlDataReader["TRANSUBTYPE"].ToString(),//transubtype
						SetDoubleValue(sqlDataReader["CONVERSIONRATE"].ToString()),//convrate
						SetDoubleValue(sqlDataReader["GROSSAMOUNT"].ToString()),//grossamount
						SetDoubleValue(sqlDataReader["GROSSAMOUNTFOREIGN"].ToString()),//grossamountforegin
						SetDoubleValue(sqlDataReader["ALLOCAMOUNT"].ToString()),//allocamount
						dblUnallocated,
						Disc_Amount,
                        Alloc_Amount }
					);
                }
                // The reader must be closed before the same connection runs another command, which
                // the grid method does straight after this returns.
                sqlDataReader.Close();
                Cursor.Current = Cursors.Default;
                return BaseTable;
            }
            catch(SqlException e)
            {
                Cursor.Current = Cursors.Default;
                // Only SqlException is caught here. The message is kept in strErrMsg and null is
                // returned, so callers must test for null before using the table.
                strErrMsg = e.Message;
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                return null;
            }
        }

        /// <summary>
        /// Builds the allocation grid table. Base rows come from the client-list overload, and each
        /// row's ALLOCAMOUNT, UNALLOCATED, THISALLOC and DISCOUNT are then recomputed from database
        /// totals. A zero conversion rate is replaced by a looked-up rate. A row is kept only if
        /// something remains to show and its purpose or type qualifies. A null or empty fetch
        /// result is returned as is.
        /// </summary>
        public DataTable FetchClientBasedAllocGridData(int intClient, string strClient, int intReceiptID, bool IsDraftBill, bool TransactionThisClient, int intCostID, bool boolActiveJobOnly)
        {
            // One command on this.Connection is shared by the fetch and by every per-row helper
            // call below.
            System.Data.SqlClient.SqlCommand objSQlComm = new SqlCommand();
            objSQlComm.Connection = this.Connection;
            DataTable document = new DataTable();
            // The new DataTable created above is replaced here. A null result from a SqlException
            // falls through to the final return.
            document = FetchClientBasedAllocRecords(objSQlComm, intClient, strClient, intReceiptID, IsDraftBill, TransactionThisClient, intCostID);
            if (document != null && document.Rows.Count > 0)
            {
                // Copy takes schema and rows, so the loop reads the copy while the emptied
                // original, which keeps its columns, is refilled with the rows that pass.
                DataTable tmpDocument = new DataTable("TEMPTABLE");
                tmpDocument = document.Copy();
                document.Rows.Clear();
                string strPurpose = "";
                foreach(DataRow Trans in tmpDocument.Rows)
                {
                    // Remove Credit Nodes & Credit Vouchers from The List

                    double AbsGrossAmount = Math.Abs(SetDoubleValue(Trans["GROSSAMOUNT"].ToString()));
                    double NewTotalAlloc = 0;
                    double NewTotalUnApplied = 0;
                    double OldTotalUnApplied = 0;
                    // THISALLOC and DISCOUNT still hold the query's AllocAmount and DiscAmount
                    // here. They are captured before being overwritten below.
                    double AmountAllocated = SetDoubleValue(Trans["THISALLOC"].ToString());
                    double DiscAmount = SetDoubleValue(Trans["DISCOUNT"].ToString());
                    // INVNO is the journal ID as text. A non-zero value means the totals are
                    // looked up per journal instead of taken from the query.
                    if (SetIntegerValue(Trans["INVNO"].ToString()) != 0)
                    {
                        // Each qualifying row costs several extra database calls on the shared
                        // command: total allocation, this receipt's part, its discount and the
                        // purpose lookup.
                        NewTotalAlloc = GetTotalAllocAmount(objSQlComm, SetIntegerValue(Trans["INVNO"].ToString()), boolActiveJobOnly);

                        // Example: gross 500, looked-up total 300, THISALLOC 0 and DISCOUNT 20
                        // give ALLOCAMOUNT 280 and UNALLOCATED 200 here. For a new receipt, the
                        // step further down then lowers UNALLOCATED to 180.
                        Trans["ALLOCAMOUNT"] = NewTotalAlloc - (AmountAllocated + DiscAmount);
                        Trans["UNALLOCATED"] = AbsGrossAmount - NewTotalAlloc;

                        OldTotalUnApplied =
                        GetTotalAllocAmountByReceipt(
                        objSQlComm,
                        SetIntegerValue(Trans["INVNO"].ToString()),
                        intReceiptID, boolActiveJobOnly);
                        // THISALLOC becomes the figure GetTotalAllocAmountByReceipt gives for this
                        // journal and intReceiptID, which is 0 for a new receipt.
                        Trans["THISALLOC"] = OldTotalUnApplied;

                        // The discount is re-read only for an existing receipt. For a new one, the
                        // query's DiscAmount stays in DISCOUNT.
                        if(intReceiptID > 0)
                        {
                        double OldDiscAmount = GetTotalDiscAmountByReceipt(
                                objSQlComm,
                                SetIntegerValue(Trans["INVNO"].ToString()),
                                intReceiptID, boolActiveJobOnly);
                        Trans["DISCOUNT"] = OldDiscAmount;
                        }
                    }
                    else
                    {
                        // Without an invoice number, the query's own allocation figure is used,
                        // taken as an absolute value.
                        NewTotalAlloc = Math.Abs(SetDoubleValue(Trans["ALLOCAMOUNT"].ToString()));
                        Trans["ALLOCAMOUNT"] = NewTotalAlloc - (AmountAllocated + DiscAmount);
                        Trans["UNALLOCATED"] = Math.Abs(AbsGrossAmount) - Math.Abs(NewTotalAlloc);
                    }

                    // For a new receipt, the discount already on the row is also taken off the
                    // unallocated balance.
                    if (intReceiptID == 0)
                    {
                        Trans["DISCOUNT"] = Trans["DISCOUNT"];
                        Trans["UNALLOCATED"] = AbsGrossAmount - NewTotalAlloc - SetDoubleValue(Trans["DISCOUNT"]);
                    }

                    double dbRate = SetDoubleValue(Trans["CONVERSIONRATE"].ToString());
                    // A stored rate of 0 is replaced by the rate of intClient's currency on the
                    // row's date. The passed client is used, not the client shown on the row.
                    if (dbRate == 0)
                    {
                        int intClientId = intClient;
                        System.DateTime dtAsAtDate = Convert.ToDateTime(Trans["TRANDATE"].ToString());
                        int intCurr = ClientCurrencyID(intClientId);
                        Trans["CONVERSIONRATE"] = GetCurrencyRate(intCurr, dtAsAtDate);
                    }
                    else
                    {
                        Trans["CONVERSIONRATE"] = Trans["CONVERSIONRATE"];
                    }
                    // A row with nothing left, to two decimals, is skipped unless this receipt
                    // already allocates or discounts against it. That way an existing receipt
                    // still shows the bills it settled.
                    if (Round(SetDoubleValue(Trans["UNALLOCATED"].ToString()),2) == 0.00)
                    {
                        if (Round(SetDoubleValue(Trans["THISALLOC"].ToString()), 2) == 0.00
                            && Round(SetDoubleValue(Trans["DISCOUNT"].ToString()), 2) == 0.00)
                        {
                            continue;
                        }
                    }
                    // A row whose gross equals its recomputed ALLOCAMOUNT at two decimals is
                    // dropped. Otherwise its journal's purpose is fetched.
                    if (Round(SetDoubleValue(Trans["GROSSAMOUNT"].ToString()), 2) != Round(SetDoubleValue(Trans["ALLOCAMOUNT"].ToString()), 2))
                    {
                    strPurpose = GetPurpose(objSQlComm, SetIntegerValue(Trans["JOURNALID"].ToString()));
                    // Only journals with one of the four listed purposes, or Bill rows with
                    // positive gross, are added. A negative Bill is kept only through its purpose.
                    if (strPurpose == "Repayments" || strPurpose == "Rounding Debit" || strPurpose == "Op. Bal (Dr.)" || strPurpose == "OpBal(Dr)NoVAT"
                    || (Trans["TRANTYPE"].ToString() == "Bill" && SetDoubleValue(Trans["GROSSAMOUNT"].ToString()) > 0))
                    {
                    // Gross, foreign gross, allocated and unallocated amounts are stored as
                    // absolute values so negative entries display as positive. DISCOUNT and
                    // THISALLOC keep their sign.
                    document.Rows.Add(new object[] {	
						Trans["JOURNALID"], // journalid
						Trans["TRANDATE"], // trandate
						Trans["CLIENT"], //client
						Trans["DOCNO"], // docno
						Trans["REFNO"], //refno
						Trans["INVNO"], //invno
						Trans["TRANTYPE"], //trantype
						Trans["TRANSUBTYPE"],//transubtype
						Trans["CONVERSIONRATE"],//convrate
						Math.Abs(SetDoubleValue(Trans["GROSSAMOUNT"])),//grossamount
						Math.Abs(SetDoubleValue(Trans["GROSSAMOUNTFOREIGN"])),//grossamountforegin
						Math.Abs(SetDoubleValue(Trans["ALLOCAMOUNT"])),//allocamount
						Math.Abs(SetDoubleValue(Trans["UNALLOCATED"])),
						Trans["DISCOUNT"],
                        Trans["THISALLOC"] }
					);
                    }
                }
                }
            }
            // The result may have no rows when every fetched row was filtered out.
            return document;
        }

        /// <summary>
        /// This overload always joins Client on W.ParentClientID, so CLIENT is the parent's name,
        /// and it has no job-status filter. TransactionThisClient matches W.ParentClientID to
        /// intClient written into the text. Otherwise, and for any existing receipt, W.ClientID is
        /// matched against the comma list in strClient. Reading and the returned table are the same
        /// as in the int overload.
        /// </summary>
        public DataTable FetchClientBasedAllocRecords(SqlCommand objSQlComm, int intClient, string strClient, int intReceiptID, bool IsDraftBill, bool TransactionThisClient, int intCostID)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Clearing must come before the SQL text is built, because AddClientListParameters
            // adds its @InClient parameters to this command while the text is being assembled.
            objSQlComm.Parameters.Clear();

            DataTable BaseTable = new DataTable();
            string strSql = "";
            if (intReceiptID == 0)
            {
                if (intCostID != 0)
                {
                if (TransactionThisClient)
                {
                strSql = "Select W.JournalID,N.Name,W.TRANDATE,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, 0 AS AllocAmount ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                // intClient is an int, so its text is digits only, and it forms a one-item IN
                // list.
                strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID  where W.ParentClientID IN( " + intClient.ToString().Trim() + ") AND W.CostCentreID=@CostCentreID group by W.JournalID ,N.Name,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                else
                {
                    strSql = "Select W.JournalID,N.Name,W.TRANDATE,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, 0 AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    // The IN list is made of parameter names, and the client IDs themselves travel
                    // as parameter values.
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID  where W.ClientID IN( " + AddClientListParameters(objSQlComm, strClient) + ") AND W.CostCentreID=@CostCentreID group by W.JournalID ,N.Name,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                }
                else
                {
                if (TransactionThisClient)
                {
                strSql = "Select W.JournalID,N.Name,W.TRANDATE,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, 0 AS AllocAmount ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID  where W.ParentClientID IN( " + intClient.ToString().Trim() + ") group by W.JournalID ,N.Name,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE ";
                if (IsDraftBill) strSql += ",W.SignedOff ";
                strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
                else
                {
                    strSql = "Select W.JournalID,N.Name,W.TRANDATE,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.DISCAMOUNT) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, 0 AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID  where W.ClientID IN( " + AddClientListParameters(objSQlComm, strClient) + ") group by W.JournalID ,N.Name,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(sum(W.ALLOCAMOUNT)) < ABS(Sum(W.GROSSAMOUNT)) ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null  or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                }
            }
            }
            else
            {
                    // Existing receipt: the client list is always used whatever
                    // TransactionThisClient says. As in the int overload, discount comes from
                    // AllocDisc and there is no open-balance condition.
                    strSql = "Select W.JournalID,N.Name,W.TRANDATE,W.DOCNO,W.REFNO,W.TRANTYPE, W.TRANSUBTYPE,Sum(W.AllocDisc) AS DiscAmount, Sum(W.GROSSAMOUNT) as GrossAmount,Sum(W.CONVGROSSAMOUNT) as GrossAmountForeign,(Sum(W.GROSSAMOUNT)-sum(W.ALLOCAMOUNT)) As Unallocated,W.CONVERSIONRATE, (Sum(W.ALLOCAMOUNT)-Sum(W.AllocDisc)) AS AllocAmount ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "FROM WIP W Inner Join Client C on C.ID=W.ParentClientID Inner join Name N on C.NameID=N.ID  where W.ClientID IN( " + AddClientListParameters(objSQlComm, strClient) + ") group by W.JournalID ,N.Name,W.DOCNO,W.REFNO,W.TRANDATE,W.TRANTYPE, W.TRANSUBTYPE, W.CONVERSIONRATE ";
                    if (IsDraftBill) strSql += ",W.SignedOff ";
                    strSql += "HAVING W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
                    if (IsDraftBill) strSql += "AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
            }
            // Same date and journal ordering as the int overload.
            strSql += "Order By W.TranDate,W.JournalID ";
            objSQlComm.CommandText = strSql;
            if (intCostID != 0)
            {
                objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@CostCentreID"].Value = intCostID;
            }
            objSQlComm.Parameters.Add(new SqlParameter("@ParentCLIENTID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ParentCLIENTID"].Value = intClient;
            System.Data.SqlClient.SqlDataReader sqlDataReader = null;

            try
            {
                // As above, the connection is opened only if it is closed and is left open.
                if (objSQlComm.Connection.State == ConnectionState.Closed)
                {
                    objSQlComm.Connection.Open ();
               }
               sqlDataReader = objSQlComm.ExecuteReader();

               BaseTable.Columns.Add("JOURNALID", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANDATE", System.Type.GetType ( "System.DateTime" ) );
               BaseTable.Columns.Add("CLIENT", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("DOCNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("REFNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("INVNO", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANTYPE", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("TRANSUBTYPE", System.Type.GetType ( "System.String" ) );
               BaseTable.Columns.Add("CONVERSIONRATE", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("GROSSAMOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("GROSSAMOUNTFOREIGN", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("UNALLOCATED", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("DISCOUNT", System.Type.GetType ( "System.Double" ) );
               BaseTable.Columns.Add("THISALLOC", System.Type.GetType ( "System.Double" ) );
                //TransGrid 
                while(sqlDataReader.Read())
                {
                    // The select lists here put Name before TRANDATE, but every value is read by
                    // name, so the table comes out the same as in the int overload.
                    DateTime trandate = Convert.ToDateTime(null);
                    if (sqlDataReader["TRANDATE"].ToString().Length > 0)
                        trandate = Convert.ToDateTime(sqlDataReader["TRANDATE"].ToString());

                    double Alloc_Amount = 0;
                    if (sqlDataReader["AllocAmount"].ToString() != "")
                        Alloc_Amount = SetDoubleValue(sqlDataReader["AllocAmount"].ToString());

                    double Disc_Amount = 0;
                    if (sqlDataReader["DiscAmount"].ToString() != "")
                        Disc_Amount = SetDoubleValue(sqlDataReader["DiscAmount"].ToString());

                    int intjournalid = 0;
                    if (sqlDataReader["JournalID"].ToString() != "")
                        intjournalid = SetIntegerValue(sqlDataReader["JournalID"].ToString());

                    double dblUnallocated = 0;
                    if (sqlDataReader["Unallocated"].ToString() != "")
                        dblUnallocated = SetDoubleValue(sqlDataReader["Unallocated"].ToString());

                    string transName = "";
                    if (sqlDataReader["Name"].ToString() != "")
                        transName = sqlDataReader["Name"].ToString().Trim();

                    BaseTable.Rows.Add(new object[] {	
						sqlDataReader["JOURNALID"].ToString(), // journalid
						trandate, // trandate
						transName, //client
						sqlDataReader["DOCNO"].ToString(), // docno
						sqlDataReader["REFNO"].ToString(), //refno
						intjournalid.ToString(), //invno
						sqlDataReader["TRANTYPE"].ToString(), //trantype
						sqlDataReader["TRANSUBTYPE"].ToString(),//transubtype
						SetDoubleValue(sqlDataReader["CONVERSIONRATE"].ToString()),//convrate
						SetDoubleValue(sqlDataReader["GROSSAMOUNT"].ToString()),//grossamount
						SetDoubleValue(sqlDataReader["GROSSAMOUNTFOREIGN"].ToString()),//grossamountforegin
						SetDoubleValue(sqlDataReader["ALLOCAMOUNT"].ToString()),//allocamount
						dblUnallocated,
						Disc_Amount,
                        Alloc_Amount }
					);
                }
                // The reader is closed before the grid method issues its per-row queries on this
                // connection.
                sqlDataReader.Close();
                Cursor.Current = Cursors.Default;
                return BaseTable;
            }
            catch(SqlException e)
            {
                Cursor.Current = Cursors.Default;
                // A failure again leaves the message in strErrMsg and returns null.
                strErrMsg = e.Message;
                if (sqlDataReader != null)
                    sqlDataReader.Close();
                return null;
            }
        }

        private string AddClientListParameters(SqlCommand objSQlComm, string strClient)
        {
            string[] clientIds = strClient.Trim().Split(',');
            string strList = "";
            for (int index = 0; index < clientIds.Length; index++)
            {
                string strName = "@InClient" + index.ToString();
                objSQlComm.Parameters.Add(new SqlParameter(strName, System.Data.SqlDbType.NVarChar, 50));
                objSQlComm.Parameters[strName].Value = clientIds[index].Trim();
                if (index > 0) strList += ",";
                strList += strName;
            }
            return strList;
        }
        #endregion
    }
}
