/*
 * Keeps the allocation rows that link a sales credit note to bills, fees journals and receipts for
 * one client and job, and builds the table behind the allocation grid. FetchAllocGridData calls
 * FetchAllocRecords to read WIP rows joined to any allocation made by the current receipt. It
 * drops fees journals that IsFeesJournalDebit rejects, then recomputes allocated and unallocated
 * figures per row with GetTotalAllocAmount. AdjustAllocationGrid walks the edited JobDataTable,
 * updates WIP and journal allocated totals, and rewrites each allocation through
 * DeleteFromAllocation and InsertToAllocation on one shared command in the objSQLTran transaction.
 * DeleteData removes a posted document in its own transaction on DelConnection, and failures are
 * reported through the ErrorMsg and strErrMsg fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.IO.Ports;
using DevExpress.XtraEditors;
using System.Windows.Forms;


namespace VelroZo
{
	/// <summary>
	/// Summary description for BILLCREDITNOTE.
	/// </summary>
	public partial class BillCreditNotePosting
	{   
		/// <summary>
		/// Writes one ALLOCATION row linking document intDocID to this credit note. ADJID comes
		/// from the field intID, ADJTRANTYPE is fixed as "Sales Credit Note" and ADJTRANDATE is
		/// dtTranDate. It returns true after the insert, or at once when nothing is to be written.
		/// On SqlException it stores the text in ErrorMsg, rolls back SQLTran, disposes the command
		/// and returns false, so a caller must not reuse the command after a false result.
		/// </summary>
		private bool InsertToAllocation(SqlCommand objSQlComm,int intDocID,string strDocTranType,DateTime dtDocTranDate
								,double dblAllocationAmt,double dblDiscountAmt,int Clientid,int Jobid)		 
		{
            // A row with zero amount and zero discount is never stored. Because the caller deletes
            // the old row first, clearing both values in the grid removes the allocation entirely.
            // For example, THISALLOC 0 and DISCOUNT 0 return true with no insert.
            if (dblAllocationAmt == 0 && dblDiscountAmt == 0) return true;               
               
	        // The same command object runs several statements in turn, so parameters left from the
	        // previous statement are cleared before this statement's set is added.
	        objSQlComm.Parameters.Clear();
						
			try
			{
                string strSQl = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSQl += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSQl += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVAMOUNT)";
                strSQl += " VALUES ";
                strSQl += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSQl += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSQl += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVAMOUNT)";
				objSQlComm.CommandText = strSQl;

				objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE",SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT",SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CONVAMOUNT", SqlDbType.Decimal));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
				objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
				objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
				// ADJID and ADJTRANDATE identify the credit note being posted and come from class
				// fields, not from the arguments.
				objSQlComm.Parameters["@ADJID"].Value = intID;
				objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Sales Credit Note";
				objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
				objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
				objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
				objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
				objSQlComm.Parameters["@JOBID"].Value = Jobid; 
				objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
				// Both audit timestamps use the local clock of the machine running the posting.
				objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                // The converted amount covers the allocation amount only, not the discount. It is
                // the amount times dblCurrencyFactor passed to Round with 2 places; for example,
                // 100.00 at a factor of 1.175 gives 117.50.
                objSQlComm.Parameters["@CONVAMOUNT"].Value = Round(dblAllocationAmt * dblCurrencyFactor, 2);
	
				objSQlComm.ExecuteNonQuery();

				return true;	
			}
			catch (SqlException ex)
			{
				ErrorMsg = ex.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}	
			
		}

		/// <summary>
		/// Deletes every allocation row that matches all four keys: the document, the adjusting
		/// note (intReceiptID), the client and the job. Matching no rows still returns true. A
		/// SqlException is handled the same way as in InsertToAllocation: the message goes to
		/// ErrorMsg, the transaction is rolled back and false is returned.
		/// </summary>
		private bool DeleteFromAllocation(SqlCommand objSQlComm,int intDocID,int intReceiptID,int Clientid,int Jobid)		 
		{
			objSQlComm.Parameters.Clear();

			try
			{
                string strSQl = "DELETE FROM ALLOCATION WHERE DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID=@CLIENTID AND JOBID = @JOBID";  
				objSQlComm.CommandText = strSQl;
				
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID",SqlDbType.Int));
				
				objSQlComm.Parameters["@DOCID"].Value = intDocID;
				objSQlComm.Parameters["@ADJID"].Value = intReceiptID;
				objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
				objSQlComm.Parameters["@JOBID"].Value = Jobid;

				objSQlComm.ExecuteNonQuery();

				return true;	
			}
			catch (SqlException ex)
			{   
				ErrorMsg = ex.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}	
			
		}

		/// <summary>
		/// Saves the edited grid rows in JobDataTable against the credit note in intID. It stops at
		/// the first delete or insert that fails and shows ErrorMsg. In that case the failing
		/// helper has already rolled the transaction back, while rows handled earlier in the loop
		/// were processed on that same transaction.
		/// </summary>
		public void AdjustAllocationGrid()
		{
			try
			{
				// The command is bound to Connection and enlisted in objSQLTran, so every
				// statement in the loop joins the caller's transaction. Nothing is committed here.
				SqlCommand objSQlComm = new SqlCommand(" ",Connection);
				objSQlComm.Transaction = objSQLTran;

                // A null or empty table returns without touching the database.
                if (JobDataTable == null) return;
                if (JobDataTable.Rows.Count == 0) return;

                // For each row, the WIP and journal allocated amounts are updated from the old and new
                // amounts, and the allocation is then rewritten as a delete followed by an insert. The
                // insert must come after the delete, or the row would end up duplicated.
                foreach (DataRow drow in JobDataTable.Rows)
                {
                    // UpdateWIPAllocAmount gets the new total (DISCOUNT + THISALLOC) and the old
                    // total (OLDDISCOUNT + OLDTHISALLOC). It also gets both discounts and the WIP
                    // row ID. For example, an old 40 + 0 edited to 60 + 5 passes 65 and 40.
                    UpdateWIPAllocAmount(objSQlComm, (Convert.ToDouble(drow["DISCOUNT"]) + Convert.ToDouble(drow["THISALLOC"]))
                        , (Convert.ToDouble(drow["OLDDISCOUNT"]) + Convert.ToDouble(drow["OLDTHISALLOC"])),
                        Convert.ToDouble(drow["DISCOUNT"]), Convert.ToDouble(drow["OLDDISCOUNT"]), Convert.ToInt32(drow["ID"]));
                    // The journal update receives the same new and old totals, but keyed by
                    // JOURNALID rather than the WIP ID.
                    UpdateJournalAllocAmount(Convert.ToInt32(drow["JOURNALID"]), Convert.ToDouble(drow["DISCOUNT"]) + Convert.ToDouble(drow["THISALLOC"]), Convert.ToDouble(drow["OLDDISCOUNT"]) + Convert.ToDouble(drow["OLDTHISALLOC"]));

                    // JOURNALID is the allocated document (DOCID) and intID is the adjusting note
                    // (ADJID). This mirrors the keys used by the insert below.
                    if (!DeleteFromAllocation(objSQlComm, Convert.ToInt32(drow["JOURNALID"]), intID, Convert.ToInt32(drow["CLIENTID"]), Convert.ToInt32(drow["JOBID"])))
                    {
                        MessageBox.Show(ErrorMsg);
                        return;
                    }

                    // THISALLOC and DISCOUNT are passed separately, and the insert skips the row
                    // when both are zero.
                    if (!InsertToAllocation(objSQlComm, Convert.ToInt32(drow["JOURNALID"]), drow["TRANTYPE"].ToString(), Convert.ToDateTime(drow["TRANDATE"]),
                       Convert.ToDouble(drow["THISALLOC"]), Convert.ToDouble(drow["DISCOUNT"]), Convert.ToInt32(drow["CLIENTID"]), Convert.ToInt32(drow["JOBID"])))
                    {
                        MessageBox.Show(ErrorMsg);
                        return;
                    }
                }
            
			}
			catch(Exception er)
			{
				// Any exception that is not a SqlException raised inside the helpers, such as a
				// failed conversion of a grid cell, ends the loop here with a message box.
				MessageBox.Show(er.ToString());
			}	
			
			
		}

		/// <summary>
		/// Sums AMOUNT plus DISCOUNT over every allocation against document intDoc for the client
		/// and job. The sum covers all adjusting documents, including the current note. It returns
		/// 0 when no rows match, and returns the value read so far (normally 0) with strErrMsg set
		/// on SqlException.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm,int Clientid,int Jobid,int intDoc)		 
		{
			objSQlComm.Parameters.Clear();
			double dblallocamt = 0;
			
			// The wait cursor is reset to the default on both the success path and the
			// SqlException path.
			Cursor.Current = Cursors.WaitCursor; 

            string strSQl = "SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
			objSQlComm.CommandText = strSQl;

			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value = Clientid;

			objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value = Jobid;

			objSQlComm.Parameters.Add(new SqlParameter("@DOCID",SqlDbType.Int));
			objSQlComm.Parameters["@DOCID"].Value = intDoc;
			
			try
			{
				SqlDataReader dbreader = null;
				dbreader = objSQlComm.ExecuteReader();

				// The aggregate query always yields a single row, so the loop runs once.
				while (dbreader.Read())    
				{            
					// With no matching rows the SUM is NULL, which reads back as an empty string
					// and is treated as 0.
					if(dbreader["ALLOCAMT"].ToString() == "")
					{
						dblallocamt = 0;
					}
					else
					{
						dblallocamt = Convert.ToDouble(dbreader["ALLOCAMT"].ToString());
					}
			    }
				
				dbreader.Close();
				
				Cursor.Current = Cursors.Default; 
				return dblallocamt;	
			}
			catch (SqlException er) 
			{
				Cursor.Current = Cursors.Default; 
				strErrMsg = er.Message;
				return dblallocamt;
			}	
		}

        /// <summary>
        /// Builds the allocation grid table for a client and job, using SQLTran for the reads. Rows
        /// are recomputed from a copy, and only those still showing an open balance are added back
        /// to the returned table.
        /// </summary>
        public DataTable FetchAllocGridData(int intClient, int intJob, int intReceiptID, bool IsDraftBill)
		{            
			SqlCommand objSQlComm = new SqlCommand("",Connection);
			objSQlComm.Transaction = SQLTran;
			objSQlComm.Parameters.Clear();

			DataTable dtblreceipts =  new DataTable();		
			dtblreceipts = FetchAllocRecords(objSQlComm,intClient,intJob,intReceiptID,IsDraftBill);

			DataTable localsale = new DataTable("TEMPTABLE");
			// Copy duplicates schema and rows, so the loop can read the copy while dtblreceipts is
			// cleared and refilled with the same columns.
			localsale = dtblreceipts.Copy();

			dtblreceipts.Rows.Clear();

            foreach (DataRow dr in localsale.Rows)
            {
                double dblgrossamt = Convert.ToDouble(dr["GROSSAMOUNT"].ToString());
                double dblallocamt = 0;
                double dblthisalloc = Convert.ToDouble(dr["THISALLOC"].ToString());
                double dbldisc = Convert.ToDouble(dr["DISCOUNT"].ToString());

                // A nonzero INVNO means the left join found an allocation by this note, so the
                // stored allocation total is used.
                if (Convert.ToInt32(dr["INVNO"].ToString()) != 0)
                {
                    dblallocamt = GetTotalAllocAmount(objSQlComm, intClient, intJob, Convert.ToInt32(dr["INVNO"].ToString()));

                    // ALLOCAMOUNT becomes the amount allocated by other documents. For example,
                    // gross 500 with a total of 300 allocated, of which this note holds 100 plus a
                    // 20 discount, gives ALLOCAMOUNT 180 and UNALLOCATED 200.
                    dr["ALLOCAMOUNT"] = dblallocamt - (dblthisalloc + dbldisc);
                    dr["UNALLOCATED"] = dblgrossamt - dblallocamt;
                }
                else
                {
                    // Without an allocation from this note, THISALLOC and DISCOUNT are 0, so
                    // ALLOCAMOUNT becomes the absolute WIP value. For example, a WIP ALLOCAMOUNT
                    // of -150 with gross 400 gives 150 allocated and 250 unallocated.
                    dblallocamt = System.Math.Abs(Convert.ToDouble(dr["ALLOCAMOUNT"].ToString()));

                    dr["ALLOCAMOUNT"] = dblallocamt - (dblthisalloc + dbldisc);
                    dr["UNALLOCATED"] = dblgrossamt - dblallocamt;
                }

                double dblcurrencyRate = Convert.ToDouble(dr["CONVERSIONRATE"].ToString());

                // A stored rate of zero is replaced by the rate for the client's currency on the
                // row's transaction date.
                if (dblcurrencyRate == 0)
                {
                    DateTime Trandate = Convert.ToDateTime(dr["TRANDATE"].ToString());
                    int CurID = ClientCurrencyID(intClient);
                    dr["CONVERSIONRATE"] = GetCurrencyRate(CurID, Trandate);
                }
                else 
                {                   

                    dr["CONVERSIONRATE"] = dr["CONVERSIONRATE"];
                }
                // Rows whose allocated amount equals the gross amount at 2 places are left out of
                // the result. For example, gross 500 with 500 allocated is dropped, while gross
                // 500 with 480 allocated is kept.
                if (Round(Convert.ToDouble(dr["GROSSAMOUNT"].ToString()), 2) != Round(Convert.ToDouble(dr["ALLOCAMOUNT"].ToString()), 2))
                {
                    // The values must follow the column order defined in FetchAllocRecords,
                    // because Rows.Add assigns them by position.
                    dtblreceipts.Rows.Add(
                                          dr["ID"],
                                          dr["JOURNALID"],
                                          dr["CLIENTID"],
                                          dr["JOBID"],
                                          dr["DOCNO"],
                                          dr["REFNO"],
                                          dr["INVNO"],
                                          dr["TRANDATE"],
                                          dr["TRANTYPE"],
                                          dr["TRANSUBTYPE"],
                                          dr["GROSSAMOUNT"],
                                          dr["DISCAMOUNT"],
                                          dr["ALLOCAMOUNT"],
                                          dr["UNALLOCATED"],
                                          dr["DISCOUNT"],
                                          dr["THISALLOC"],
                                          dr["OLDDISCOUNT"],
                                          dr["OLDTHISALLOC"],
                                          dr["VATAMOUNT"],
                                          dr["CALCVATAMOUNT"],
                                          dr["CONVERSIONRATE"]);
                }

            }

			return dtblreceipts;
		}

        /// <summary>
        /// Description : Function to Check The Feees Journal is debit or Credit along with Journal ID
        /// If Debit journal item will be shown in allocation grid...
        /// otherwise will not be shown in Allocation grid.
        /// </summary>
        private bool IsFeesJournalDebit(int mID)
        {
            // Counts journal rows with this ID whose Purpose is one of the four listed values. The
            // query runs on a new connection built from Connection.ConnectionString, so it is
            // separate from the shared connection, which has a reader open while FetchAllocRecords
            // loops.
            string strSQL = "Select Count(*) as TCNT from Journal Where ID=@ID and Purpose in('Repayments','Rounding Debit','Op. Bal (Dr.)','OpBal(Dr)NoVAT')";
            SqlConnection conn = new SqlConnection(Connection.ConnectionString);
            conn.Close();
            conn.Open();
            SqlCommand ocmd = new SqlCommand("", conn);
            ocmd.CommandText = strSQL;
            ocmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            ocmd.Parameters["@ID"].Value = mID;

            SqlDataReader oreader = null;

            oreader = ocmd.ExecuteReader();
            int intCount = 0;

            while (oreader.Read())            
                intCount = Convert.ToInt32(oreader["TCNT"].ToString());

            oreader.Close();
            conn.Close();
            conn.Dispose();
            ocmd.Dispose();

            // Returns true when at least one matching journal row exists.
            return intCount > 0;
        }

		/// <summary>
		/// Reads WIP rows for the client and job into a new table with a fixed column set. The
		/// query is one of four variants, chosen by EnhancedLinkedClientFunction and by whether
		/// intReceiptID is zero. It returns null, with strErrMsg set, on SqlException.
		/// </summary>
		public DataTable FetchAllocRecords(SqlCommand objSQlComm,int intClient,int intJob,int intReceiptID,bool IsDraftBill)
		{
            Cursor.Current = Cursors.WaitCursor;

			objSQlComm.Parameters.Clear();		
			DataTable dtblrecs = new DataTable();

			string strSQl = "";
            // When the setting is exactly "No", both halves of the query also require
            // ParentClientID to match intComboClientID.
            if (EnhancedLinkedClientFunction == "No")
            {
                // For a receipt ID of zero, bills already fully allocated (ALLOCAMOUNT not below
                // GROSSAMOUNT) are excluded and the result is ordered by TRANDATE. The nonzero
                // variant keeps fully allocated bills and has no ORDER BY.
                if (intReceiptID == 0)
                {                    
                        // The left join matches only allocations made by @RECEIPTID for the same
                        // job. Rows with no such allocation come back with NULL DISCOUNT,
                        // THISALLOC and INVNO.
                        strSQl = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                        strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                        strSQl += " WHERE W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND  W.ParentClientID = @ParentClientID AND W.ALLOCAMOUNT < W.GROSSAMOUNT ";
                        // The draft-bill condition is appended to the first SELECT only. It
                        // restricts bills to signed-off ones, while fees journals always pass.
                        if (IsDraftBill)
                            strSQl += " AND (W.SignedOff='Yes' or W.TRANTYPE='Fees Journal') ";
                        // The second half adds receipts with a negative gross amount. UNION also
                        // removes duplicate rows across the two halves.
                        strSQl += "Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                        strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                        strSQl += " WHERE W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND  W.ParentClientID = @ParentClientID ORDER BY W.TRANDATE  ";
                   
                }
                else
                {
                    strSQl = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                    strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                    strSQl += " WHERE W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND  W.ParentClientID = @ParentClientID ";
                    if (IsDraftBill)
                        strSQl += " AND (W.SignedOff='Yes' or W.TRANTYPE='Fees Journal') ";
                    strSQl += "Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                    strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                    strSQl += " WHERE W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND  W.ParentClientID = @ParentClientID ";
                }
            }
            else
            {                
                        if (intReceiptID == 0)
                        {
                            strSQl = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                            strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                            strSQl += " WHERE W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND  W.ALLOCAMOUNT < W.GROSSAMOUNT ";
                            if (IsDraftBill)
                                strSQl += " AND (W.SignedOff='Yes' or W.TRANTYPE='Fees Journal') ";
                            strSQl += "Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                            strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                            strSQl += " WHERE W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ORDER BY W.TRANDATE  ";
                        }
                        else
                        {
                            strSQl = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                            strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                            strSQl += " WHERE W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ";
                            if (IsDraftBill)
                                strSQl += " AND (W.SignedOff='Yes' or W.TRANTYPE='Fees Journal') ";
                            strSQl += "Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
                            strSQl += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.JOBID = @JOBID ";
                            strSQl += " WHERE W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ";
                        }                                         
            }

			objSQlComm.CommandText = strSQl;

			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value = intClient;

			objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value = intJob;

			objSQlComm.Parameters.Add(new SqlParameter("@RECEIPTID",SqlDbType.Int));
			objSQlComm.Parameters["@RECEIPTID"].Value = intReceiptID;

            if (EnhancedLinkedClientFunction == "No")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ParentClientID"].Value = intComboClientID;
            }

			SqlDataReader dbreader = null;

			try
			{
				// The shared connection is opened only if it is closed, so a connection already
				// open under SQLTran is reused as it is.
				if (objSQlComm.Connection.State == System.Data.ConnectionState.Closed) 
				{
					objSQlComm.Connection.Open();
				}

				dbreader = objSQlComm.ExecuteReader();    

                // Column order and types here define the schema that FetchAllocGridData and the
                // grid rely on.
                dtblrecs.Columns.Add("ID", System.Type.GetType("System.String"));
                dtblrecs.Columns.Add("JOURNALID", System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("CLIENTID",System.Type.GetType("System.Int32"));
				dtblrecs.Columns.Add("JOBID",System.Type.GetType("System.Int32"));
				dtblrecs.Columns.Add("DOCNO",System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("REFNO",System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("INVNO",System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("TRANDATE",System.Type.GetType("System.DateTime"));
				dtblrecs.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("TRANSUBTYPE",System.Type.GetType("System.String"));
				dtblrecs.Columns.Add("GROSSAMOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("DISCAMOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("ALLOCAMOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("UNALLOCATED",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("DISCOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("THISALLOC",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("OLDDISCOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("OLDTHISALLOC",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("VATAMOUNT",System.Type.GetType("System.Double"));
				dtblrecs.Columns.Add("CALCVATAMOUNT",System.Type.GetType("System.Double"));
                dtblrecs.Columns.Add("CONVERSIONRATE", System.Type.GetType("System.Double"));
				
				while (dbreader.Read())    
				{
                    // Convert.ToDateTime(null) gives DateTime.MinValue, which is kept when
                    // TRANDATE is empty.
                    DateTime dtdate = System.Convert.ToDateTime(null);

                    ///this condition is used to add only FEES JOURNAL TYPE DEBIT

                    if (dbreader["TRANDATE"].ToString().Length > 0)
                        dtdate = Convert.ToDateTime(dbreader["TRANDATE"].ToString());

                    int docno = 0;
                    // A NULL INVNO, meaning no allocation by this note, becomes "0".
                    // FetchAllocGridData treats that value as "no allocation".
                    if (dbreader["INVNO"].ToString() != "")
                        docno = Convert.ToInt32(dbreader["INVNO"].ToString());

                    double dblThisAlloc = 0;
                    if (dbreader["THISALLOC"].ToString() != "")
                        dblThisAlloc = Convert.ToDouble(dbreader["THISALLOC"].ToString());

                    double dbldiscount = 0;
                    if (dbreader["DISCOUNT"].ToString() != "")
                        dbldiscount = Convert.ToDouble(dbreader["DISCOUNT"].ToString());

                    // UNALLOCATED is stored as 0 here and is filled in later by
                    // FetchAllocGridData.
                    double tmdif = 0;

                    int MID = Convert.ToInt32(dbreader["JOURNALID"].ToString());

                    // IsFeesJournalDebit is evaluated first for every row, whatever its type, so
                    // each row costs one extra query. Rows of other types are always kept.
                    if ((IsFeesJournalDebit(MID) && dbreader["TRANTYPE"].ToString() == "Fees Journal") || dbreader["TRANTYPE"].ToString() != "Fees Journal")
                    {
                        // GROSSAMOUNT is stored as an absolute value, so receipts appear positive.
                        // The OLD columns start equal to the current discount and allocation,
                        // giving AdjustAllocationGrid its baseline for the change.
                        dtblrecs.Rows.Add(dbreader["ID"].ToString(),
                                          dbreader["JOURNALID"].ToString(),
                                          intClient,
                                          intJob,
                                          dbreader["DOCNO"].ToString(),
                                          dbreader["REFNO"].ToString(),
                                          docno.ToString(),
                                          dtdate,
                                          dbreader["TRANTYPE"].ToString(),
                                          dbreader["TRANSUBTYPE"].ToString(),
                                          System.Math.Abs(Convert.ToDouble(dbreader["GROSSAMOUNT"].ToString())),
                                          Convert.ToDouble(dbreader["DISCAMOUNT"].ToString()),
                                          Convert.ToDouble(dbreader["ALLOCAMOUNT"].ToString()),
                                          System.Math.Abs(tmdif),
                                          dbldiscount,
                                          dblThisAlloc,
                                          dbldiscount,
                                          dblThisAlloc,
                                          Convert.ToDouble(dbreader["VATAMOUNT"].ToString()),
                                          0,
                                          Convert.ToDouble(dbreader["CONVERSIONRATE"].ToString()));

                    }


                }
				dbreader.Close();

				Cursor.Current = Cursors.Default; 

				return dtblrecs;
			}
			catch (SqlException er) 
			{
				Cursor.Current = Cursors.Default; 
				// On failure the partially built table is discarded and null is returned.
				strErrMsg = er.Message;
                if (dbreader != null) dbreader.Close();
				return null;
			}	
		}

        /// <summary>
        /// Deletes a posted document and its allocations in one transaction on DelConnection. It
        /// returns true after commit, or false with strErrMsg set after a SqlException and
        /// rollback.
        /// </summary>
        public bool DeleteData(int intRecID, int intRecTranID, int intRecClient, int intRecJob, string strDoc)
        {
            // UpdateBillControl runs before the transaction begins, so it is not rolled back if a
            // later step fails.
            UpdateBillControl(intRecID);

            SqlCommand objSQlComm = new SqlCommand();
            SqlTransaction objTrans = null;
            SqlConnection conn = DelConnection;

            // The connection is closed and reopened so the new transaction starts on a fresh
            // connection.
            if (conn.State == System.Data.ConnectionState.Open)
                conn.Close();

            conn.Open();

            // Only the steps that receive objSQlComm run inside objTrans.
            objTrans = conn.BeginTransaction();
            objSQlComm.Connection = conn;
            objSQlComm.Transaction = objTrans;

            try
            {
                if (intRecClient != 0)
                {
                    // The WIP balance reversals take no command, so they run outside objTrans.
                    ReverseClientWIPBalance(true);
                    ReverseJobWIPBalance(true);
                    
                    // The balance updates run while the allocation rows still exist, before
                    // DeleteAllocation removes them; keep this order.
                    UpdateAllocationBalances(objSQlComm, intRecID, intRecClient, intRecJob);

                    UpdateAllocatedAmtInControl(objSQlComm, intRecID);

                    DeleteAllocation(objSQlComm, intRecID);

                    // Each audit insert is placed just before the delete of the same data. Keep
                    // that pairing when adding steps.
                    if (strDeletedLogItems == "Yes") InsertAuditJournal(objSQlComm, strDoc, intRecTranID);

                    DeleteFeesJournal(objSQlComm, strDoc, intRecTranID);
                    
                    if (strDeletedLogItems == "Yes") InsertAuditWIP(objSQlComm, intRecID);
                    
                    DeleteWIP(objSQlComm, intRecID);
                    DeleteWIPAlloc(objSQlComm, intRecID);
                 }
                else
                {
                    // With a client ID of zero, only the allocation, fees journal and WIP
                    // allocation rows are deleted. No balances are reversed and no audit rows are
                    // written.
                    DeleteAllocation(objSQlComm, intRecID);
                    DeleteFeesJournal(objSQlComm, strDoc, intRecTranID);
                    DeleteWIPAlloc(objSQlComm, intRecID);
                }

                // All statements on objTrans are committed together here.
                objTrans.Commit();
                objTrans.Dispose();
                objSQlComm.Dispose();
                conn.Close();
                conn.Dispose();

                return true;
            }
            catch (SqlException er)
            {
                strErrMsg = er.Message;
                // On SqlException every statement run on objTrans is undone before the connection
                // is closed and disposed.
                objTrans.Rollback();
                objTrans.Dispose();
                objSQlComm.Dispose();
                conn.Close();
                conn.Dispose();

                return false;
            }
        }
    }
}
