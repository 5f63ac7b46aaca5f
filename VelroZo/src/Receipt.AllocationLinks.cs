/*
 * Keeps a receipt's allocation links in step with the JOURNAL, WIP and ALLOCATION tables, and
 * writes the split-analysis rows for it. Most private helpers take a caller-owned SqlCommand,
 * clear its parameters, set new SQL and run it. A caller can therefore chain them on one command
 * and, through it, one connection and transaction. The two public methods instead build a fresh
 * SaveComm tied to SaveTran. Every method except the split writer reports success as a bool, and
 * on a SqlException stores the exception text in ErrorMsg and disposes the command it used. Values
 * for the receipt itself come from shared fields such as intID, dtTranDate and intUserID.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Receipt
	{
        /// <summary>
        /// Applies an earlier allocation and discount to one JOURNAL row, choosing one of three
        /// UPDATE forms by which amounts are non-zero. A strTranType of exactly "Receipt"
        /// (case-sensitive) adds the amounts; any other string subtracts them. When both amounts
        /// are zero no SQL runs and false is returned, the same value a failed update gives, so the
        /// result alone does not tell the two apart.
        /// </summary>
        private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, double OldAllocation, double OldDiscount, int intJournalID, string strTranType)
        {
            bool Update = false;
            // Both zero: none of the blocks below runs, so Update keeps false.
            if (OldAllocation == 0 && OldDiscount == 0)
                Update = false;
            // Allocation only: ALLOCAMOUNT moves by OldAllocation. Example: a Receipt of 50 on a
            // row holding 120 leaves 170; any other type leaves 70.
            if (OldAllocation != 0 && OldDiscount == 0)
            {
                // The command is shared with other helpers, so parameters left by an earlier call
                // are removed first and only the ones this statement names are sent.
                objSQlComm.Parameters.Clear();

                try
                {
					string strSQL;
					strSQL = "";
                    if (OldAllocation != 0)
					{
						// Only the allocation is applied here. DISCAMOUNT is kept as it is on
						// the row.
						if (strTranType == "Receipt")
							strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT+@ALLOCAMOUNT WHERE ID = @ID ";
						else
							strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT-@ALLOCAMOUNT WHERE ID = @ID ";
					}
					else
					{
						if (strTranType == "Receipt")
							strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = 0, DISCAMOUNT = 0 WHERE ID = @ID ";
						else
							strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = 0, DISCAMOUNT = 0 WHERE ID = @ID ";
					}
                    objSQlComm.CommandText = strSQL;

                    if (OldAllocation != 0)
                    {
                        // @ALLOCAMOUNT is bound only when the chosen statement refers to it.
                        objSQlComm.Parameters.Add 
					        (new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                        objSQlComm.Parameters["@ALLOCAMOUNT"].Value = OldAllocation;
                    }

					objSQlComm.Parameters.Add 
						(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					objSQlComm.Parameters["@ID"].Value = intJournalID;

                    // Runs on whatever connection and transaction the caller set on the command;
                    // no row count is checked, so a JOURNAL ID that matches nothing still returns
                    // true.
                    objSQlComm.ExecuteNonQuery();
                    Update = true;
				}
				catch(SqlException SQLex)
				{
					// On failure the full exception text goes to ErrorMsg and the caller's command
					// is disposed, so no further statements should be run on it after a false
					// result.
					ErrorMsg = SQLex.ToString();
					objSQlComm.Dispose();
                    Update = false;
				}
            }
            // Discount only: DISCAMOUNT moves by OldDiscount, up for "Receipt" and down for any
            // other type, while ALLOCAMOUNT is left alone.
            if (OldAllocation == 0 && OldDiscount != 0)
            {
                objSQlComm.Parameters.Clear();

                try
                {
					string strSQL;
					strSQL = "";
					// Only the discount is applied here. ALLOCAMOUNT is kept as it is on the
					// row.
					if (strTranType == "Receipt")
						strSQL = "UPDATE JOURNAL SET  DISCAMOUNT = DISCAMOUNT+@DISCAMOUNT WHERE ID = @ID ";
					else
						strSQL = "UPDATE JOURNAL SET  DISCAMOUNT = DISCAMOUNT-@DISCAMOUNT WHERE ID = @ID ";
                    objSQlComm.CommandText = strSQL;

                    objSQlComm.Parameters.Add
                        (new System.Data.SqlClient.SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                    objSQlComm.Parameters["@DISCAMOUNT"].Value = OldDiscount;
				
					objSQlComm.Parameters.Add 
						(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					objSQlComm.Parameters["@ID"].Value = intJournalID;

					objSQlComm.ExecuteNonQuery();
                    Update = true;
				}
				catch(SqlException SQLex)
				{
					ErrorMsg = SQLex.ToString();
					objSQlComm.Dispose();
                    Update = false;
				}
            }
            // Both amounts: for "Receipt" each column rises by its own amount. For other types
            // ALLOCAMOUNT falls by the sum of both while DISCAMOUNT falls by the discount alone;
            // with 100 and 5 on a row holding 300 and 10, the row ends at 195 and 5.
            if (OldAllocation != 0 && OldDiscount != 0)
            {
                objSQlComm.Parameters.Clear();

                try
                {
					string strSQL;
					strSQL = "";
					if (strTranType == "Receipt")
						strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT+@ALLOCAMOUNT, DISCAMOUNT = DISCAMOUNT+@DISCAMOUNT WHERE ID = @ID ";
					else
						strSQL = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT-(@ALLOCAMOUNT+@DISCAMOUNT), DISCAMOUNT = DISCAMOUNT-@DISCAMOUNT WHERE ID = @ID ";
 					objSQlComm.CommandText = strSQL;

                    objSQlComm.Parameters.Add
                        (new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                    objSQlComm.Parameters["@ALLOCAMOUNT"].Value = OldAllocation;
				
					objSQlComm.Parameters.Add 
						(new System.Data.SqlClient.SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
					objSQlComm.Parameters["@DISCAMOUNT"].Value = OldDiscount;
				
					objSQlComm.Parameters.Add 
						(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
					objSQlComm.Parameters["@ID"].Value = intJournalID;

					objSQlComm.ExecuteNonQuery();
                    Update = true;
                }
                catch (SqlException SQLex)
                {
                    ErrorMsg = SQLex.ToString();
                    objSQlComm.Dispose();
                    Update = false;
                }
            }

            // Only one of the three blocks can run for a given pair of amounts, so this is that
            // block's result, or false when none ran.
            return Update;
        }

        /// <summary>
        /// Overwrites ALLOCAMOUNT and DISCAMOUNT on the JOURNAL row whose ID is this receipt's
        /// intID, rather than adding to them as the private overload does. A new SaveComm is built
        /// on Connection and given SaveTran, so the write takes part in whatever transaction
        /// SaveTran holds.
        /// </summary>
        public bool UpdateJournalAllocAmount(double Allocation, double Discount)
        {
            // The placeholder text is replaced below before anything runs.
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;

            try
            {
                // Plain assignment: the values passed replace what the row held, so passing 0 and
                // 0 clears both columns.
                string strSQL = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT, DISCAMOUNT=@DISCAMOUNT WHERE ID = @ID";
                SaveComm.CommandText = strSQL;

                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));

                // The double values go into Decimal parameters; the provider converts them when
                // the command runs.
                SaveComm.Parameters["@ALLOCAMOUNT"].Value = Allocation;
                SaveComm.Parameters["@DISCAMOUNT"].Value = Discount;
                SaveComm.Parameters["@ID"].Value = intID;

                // No row count is checked; an intID that matches no row still returns true.
                SaveComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                // The message stays in ErrorMsg and SaveComm is disposed; the next call to either
                // public method builds a new SaveComm.
                ErrorMsg = SQLex.ToString();
                SaveComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Sets the same two columns on WIP, matching on JOURNALID rather than ID, so every WIP row
        /// linked to this receipt's intID gets the same absolute values.
        /// </summary>
        public bool UpdateWIPAllocAmount(double Allocation, double Discount)
        {
            SaveComm = new SqlCommand(" ", this.Connection);
            SaveComm.Transaction = SaveTran;

            try
            {
                string strSQL = "UPDATE WIP SET ALLOCAMOUNT = @ALLOCAMOUNT, DISCAMOUNT=@DISCAMOUNT WHERE JOURNALID = @ID";
                SaveComm.CommandText = strSQL;

                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                SaveComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));

                SaveComm.Parameters["@ALLOCAMOUNT"].Value = Allocation;
                SaveComm.Parameters["@DISCAMOUNT"].Value = Discount;
                SaveComm.Parameters["@ID"].Value = intID;

                SaveComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                SaveComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Records a link where the caller's document is the DOC side and this receipt is the ADJ
        /// side. A pair of zero amounts writes nothing and still counts as success, so callers can
        /// pass every line without filtering first.
        /// </summary>
        private bool InsertToAllocation(SqlCommand objSQlComm, int intDocID, string strDocTranType, System.DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            // Exact comparison on doubles: only a true zero skips the insert; a tiny residue such
            // as 0.0000001 is still written.
            if (dblAllocationAmt == 0 && dblDiscountAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();

            try
            {
                // The column list and the VALUES list pair up by position, so both must keep the
                // same order.
                string strSQL = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSQL += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSQL += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DISCOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
                // ADJID, ADJTRANTYPE and ADJTRANDATE come from this receipt's own fields and the
                // "Receipt" literal, not from the parameters.
                objSQlComm.Parameters["@ADJID"].Value = intID;
                objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // CREATEDON and LASTCHANGEDON each read the local clock at insert time, and the
                // same intUserID fills both BY columns.
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Writes the mirror link for a negative receipt: the receipt is the DOC side with
        /// DOCTRANTYPE "Receipt", and the caller's type goes into ADJTRANTYPE with the caller's
        /// ADJID. Zero amounts skip the insert and return true, as in the other insert.
        /// </summary>
        private bool InsertToNegativeReceiptAllocation(SqlCommand objSQlComm, int intDocID, int intAdjID, string strDocTranType, DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            if (dblAllocationAmt == 0 && dblDiscountAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();

            try
            {
                string strSQL = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSQL += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSQL += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@DISCOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int)); 
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                // Although the types are swapped against the first insert, DOCTRANDATE still comes
                // from the caller and ADJTRANDATE from dtTranDate.
                objSQlComm.Parameters["@DOCTRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@ADJTRANTYPE"].Value = strDocTranType;
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds to an existing Receipt-side link: AMOUNT accumulates while DISCOUNT is replaced.
        /// Example: a row with AMOUNT 40 and DISCOUNT 2, updated with 10 and 3, ends with 50 and 3.
        /// A missing row is not created. CheckAllocationExist uses the same filter, so its answer
        /// tells whether this update will find a row.
        /// </summary>
        private bool UpdateAllocation(SqlCommand objSQlComm, int intDocID, int intAdjID, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            // Zero allocation with zero discount does nothing; a zero allocation with a non-zero
            // discount still runs and sets DISCOUNT.
            if (dblAllocationAmt == 0 && dblDiscountAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();

            try
            {
                string strSQL = "UPDATE ALLOCATION SET AMOUNT = AMOUNT + @AMOUNT, DISCOUNT = @DISCOUNT WHERE ADJTRANTYPE = 'Receipt' AND DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID = @CLIENTID AND JOBID = @JOBID";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DISCOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                // No row count is checked, so an update that matches nothing also returns true.
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Tells whether a Receipt-side ALLOCATION row exists for the document, receipt, client and
        /// job; one or more matching rows give true. False comes both from no match and from a
        /// SqlException, in which case ErrorMsg holds the text.
        /// </summary>
        private bool CheckAllocationExist(SqlCommand objSQlComm, int intDocID, int intAdjID, int Clientid, int Jobid)
        {
            objSQlComm.Parameters.Clear();

            try
            {
                bool Exist = false;
                // This filter matches the one in UpdateAllocation exactly; changing one without
                // the other would let the check and the update disagree.
                string strSQL = "SELECT * FROM ALLOCATION  WHERE ADJTRANTYPE = 'Receipt' AND DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID = @CLIENTID AND JOBID = @JOBID";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

				// An open reader keeps the connection busy unless multiple active result sets are
				// enabled, so it is closed before the shared command is handed back.
				System.Data.SqlClient.SqlDataReader objSQLRead = null;
				objSQLRead = objSQlComm.ExecuteReader();        

				// The loop reads every matching row, though the first one already decides the
				// result.
				while (objSQLRead.Read())
				{
					Exist = true;
				}

				objSQLRead.Close();
				return Exist;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds an allocation to the Receipt rows in WIP for one journal record, client and job.
        /// Only the allocation is handled, and a zero amount skips the update and returns true. The
        /// amount is added, so two calls with 25 raise ALLOCAMOUNT by 50.
        /// </summary>
        private bool UpdateWIP(SqlCommand objSQlComm, int intWipRecID, double dblAllocationAmt, int Clientid, int Jobid)
        {
            if (dblAllocationAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();

            try
            {
                // intWipRecID is matched against JOURNALID, so every Receipt row for that journal,
                // client and job is changed.
                string strSQL = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT  WHERE TRANTYPE = 'Receipt' AND JOURNALID = @JOURNALID AND CLIENTID = @CLIENTID AND JOBID = @JOBID";

                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@JOURNALID"].Value = intWipRecID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// General form of the two inserts above. With boolNR false the caller's type is the DOC
        /// side and "Receipt" the ADJ side; with boolNR true they swap, giving the same row as
        /// InsertToNegativeReceiptAllocation. Unlike the first overload, ADJID comes from intAdjID,
        /// not from intID.
        /// </summary>
        private bool InsertToAllocation(SqlCommand objSQlComm, int intDocID, int intAdjID, string strDocTranType, DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid, bool boolNR)
        {
            if (dblAllocationAmt == 0 && dblDiscountAmt == 0)
                return true;

            objSQlComm.Parameters.Clear();

            try
            {
                string strSQL = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSQL += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSQL += " VALUES ";
                strSQL += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSQL += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DOCTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANTYPE", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@ADJTRANDATE", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@AMOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@DISCOUNT", System.Data.SqlDbType.Decimal));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int)); 
                objSQlComm.Parameters.Add
                    (new System.Data.SqlClient.SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add 
                    (new System.Data.SqlClient.SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                // Only the two type columns depend on boolNR; the IDs and dates go to the same
                // columns either way.
                if (boolNR)
                {
                    objSQlComm.Parameters["@DOCTRANTYPE"].Value = "Receipt";
                    objSQlComm.Parameters["@ADJTRANTYPE"].Value = strDocTranType;
                }
                else
                {
                    objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
                    objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Receipt";
                }
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;

                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException SQLex)
            {
                ErrorMsg = SQLex.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

		/// <summary>
		/// Removes ALLOCATION links for one document, receipt, client and job. There is no
		/// ADJTRANTYPE filter, so rows with these IDs are deleted whatever their transaction types.
		/// A delete that matches nothing still returns true.
		/// </summary>
		private bool DeleteFromAllocation(SqlCommand objSQlComm, int intDocID, int intReceiptID, int Clientid, int Jobid)
		{
			objSQlComm.Parameters.Clear();

			try
			{
				string strSQL = "DELETE FROM ALLOCATION WHERE DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID=@CLIENTID AND JOBID = @JOBID";
                
				objSQlComm.CommandText = strSQL;

				// The parameters are added in a different order from the SQL; SqlClient binds them
				// by name, so the order does not matter.
				objSQlComm.Parameters.Add 
					(new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters.Add 
					(new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters.Add 
					(new System.Data.SqlClient.SqlParameter("@DOCID", System.Data.SqlDbType.Int));
				objSQlComm.Parameters.Add 
					(new System.Data.SqlClient.SqlParameter("@ADJID", System.Data.SqlDbType.Int));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                // The receipt ID is bound to ADJID, so only links with the receipt on the ADJ side
                // and the document on the DOC side match.
                objSQlComm.Parameters["@ADJID"].Value = intReceiptID;
				objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
				objSQlComm.Parameters["@JOBID"].Value = Jobid;

				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch(SqlException SQLex)
			{
				ErrorMsg = SQLex.ToString();
				objSQlComm.Dispose();
				return false;
			}
		}

        /// <summary>
        /// Writes the analysis split for the receipt. When dblSplitDataTable is null,
        /// InsertAnalysisSplit is called with the same command. UpdateControlForSplit then runs
        /// once, followed by one InsertBillforSplit call per row that has a GROSS value. Any
        /// exception stops the loop, leaving rows already written in place and only its message in
        /// ErrorMsg. The method returns nothing, so a failure shows only through ErrorMsg.
        /// </summary>
        private void AdjustSplitGridRecords(SqlCommand objSQlComm)
        {
            try
            {
                if (dblSplitDataTable == null)
                {
                    InsertAnalysisSplit(objSQlComm);
                }

                // The table is checked again after that call; if it is still null, nothing more is
                // written.
                if (dblSplitDataTable == null)
                    return;

                UpdateControlForSplit(objSQlComm);

                foreach (System.Data.DataRow objRow in dblSplitDataTable.Rows)
                {
                    // A row whose GROSS is empty text, which includes a DBNull cell, is skipped
                    // entirely.
                    if (objRow["GROSS"].ToString() == "")
                        continue;

                    // Each field defaults to zero and is parsed only when its cell is non-empty,
                    // so a blank VAT or cost centre cell is passed on as 0.
                    double gross = 0;
                    int vatid = 0;
                    double vatrate = 0;
                    double vatamt = 0;
                    int costcentreid = 0;
                    int nomid = 0;
                    double discount = 0;

                    if (objRow["GROSS"].ToString() != "")
                        gross = SetDoubleValue(objRow["GROSS"]);

                    if (objRow["VATID"].ToString() != "")
                        vatid = SetIntegerValue(objRow["VATID"]);
                    
                    if (objRow["VATRate"].ToString() != "")
                        vatrate = SetDoubleValue(objRow["VATRate"]);

                    if (objRow["VATAmt"].ToString() != "")
                        vatamt = SetDoubleValue(objRow["VATAmt"]);


                    if (objRow["COSTCENTREID"].ToString() != "")
                        costcentreid = SetIntegerValue(objRow["COSTCENTREID"]);

                    if (objRow["NomID"].ToString() != "")
                        nomid = SetIntegerValue(objRow["NomID"]);

                    // The discount passed on is the row's DiscountNet column.
                    if (objRow["DiscountNet"].ToString() != "")
                        discount = SetDoubleValue(objRow["DiscountNet"]);


                    // When CostCentreSplit is off, every row uses the receipt's single
                    // intCostCentreID, whatever its own COSTCENTREID cell holds.
                    if (!CostCentreSplit)
                        costcentreid = intCostCentreID;


                    // VATCode and Narr are passed as their text, so a DBNull cell becomes an empty
                    // string.
                    InsertBillforSplit(objSQlComm, gross, vatid, objRow["VATCode"].ToString(), vatrate, vatamt, costcentreid, nomid, objRow["Narr"].ToString(), discount);
                }
            }
            catch(Exception ex)
            {
                // Every exception type is caught here, unlike the SqlException-only handlers
                // above, and only Message, not the full text, is kept in ErrorMsg.
                ErrorMsg = ex.Message;
            }
        }
	}
}
