/*
 * Posts and unwinds a fees journal against the JOURNAL, WIP, ALLOCATION and NominalAnalysis tables
 * and the client and job fees balances; when strFromPosting is 'Currency Adjustment' it works on
 * currency adjustment rows instead. The public methods build their own SqlCommand on
 * this.Connection and enlist it in the shared SQLTran. The private helpers instead take a caller's
 * command, clear its parameters and reuse it, so they run in whatever transaction that command
 * carries. Reversal reads existing journal or allocation rows and feeds negated amounts into
 * UpdateJournalAllocAmount or Functions.UpdateNomAnalBalance, so those reads must run before the
 * matching DELETE helpers remove the rows. strFeesMode, set by AssignFeesMode or
 * AssignCurrencyAdjMode, decides the sign used by the client and job balance methods, so it must
 * be assigned before them.
 */
using System;

using System.Data.SqlClient;

using System.Data;



namespace VelroZo
{
	public partial class FeesJournal
	{
		/// <summary>
		/// Reads every 'Fees Journal' JOURNAL line for one document and transaction and backs its
		/// amount out of the nominal balances through Functions.UpdateNomAnalBalance, reusing
		/// DeleteSQlComm for those calls. 'Master Control' lines pass their DEBIT negated as the
		/// fourth argument, and 'Analysis' lines pass their CREDIT negated as the third; lines with
		/// any other subtype are skipped. For example, a Master Control line with NOMINALID 12 and
		/// DEBIT 120 gives a call with 12, 0, -120. The TRANTYPE filter here is fixed and does not
		/// follow strFromPosting.
		/// </summary>
		private bool UpdateNominalBalances(SqlCommand DeleteSQlComm, int intRecTranID, string strDoc) 
		{
			bool blnNominalupdated = false;
			// Parameters left on DeleteSQlComm by earlier helpers are cleared before the command
			// is handed to Functions.UpdateNomAnalBalance.
			DeleteSQlComm.Parameters.Clear();

			string strJSQL= "SELECT ID, TRANID, DOCNO, TRANTYPE, TRANSUBTYPE, NOMINALID, DEBIT, CREDIT FROM JOURNAL ";
			strJSQL += "WHERE TRANTYPE = 'Fees Journal' AND DOCNO = @DOCNO AND TRANID = @TRANID ";

			// If the connection is open it is closed, then reopened inside the try, so the lookup
			// starts on a freshly opened connection; the lookup command is not given SQLTran.
			if(this.Connection.State ==System.Data.ConnectionState.Open) 
			{
				this.Connection.Close();
			}

			// Both the document number and the transaction ID are bound, so lines with the same
			// document number under another TRANID are left alone.
			SqlCommand objJournalSQlComm = new SqlCommand(strJSQL, this.Connection);
			objJournalSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
			objJournalSQlComm.Parameters["@DOCNO"].Value = strDoc;
			objJournalSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
			objJournalSQlComm.Parameters["@TRANID"].Value = intRecTranID;
			
			try
			{
				if(this.Connection.State ==System.Data.ConnectionState.Closed) 
				{
					this.Connection.Open();
				}
				
				SqlDataReader myReader = null;
				myReader = objJournalSQlComm.ExecuteReader(); 
				while(myReader.Read())
				{
					if(myReader["TRANSUBTYPE"].ToString() == "Master Control")
						Functions.UpdateNomAnalBalance(DeleteSQlComm, System.Convert.ToInt32(myReader["NOMINALID"].ToString()), 0, -1 * System.Convert.ToDouble(myReader["DEBIT"].ToString()));
					if(myReader["TRANSUBTYPE"].ToString() == "Analysis")
						Functions.UpdateNomAnalBalance(DeleteSQlComm, System.Convert.ToInt32(myReader["NOMINALID"].ToString()), -1 * System.Convert.ToDouble(myReader["CREDIT"].ToString()), 0);
				}
				myReader.Close();
				objJournalSQlComm.Dispose();
				return blnNominalupdated;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				objJournalSQlComm.Dispose();
				return false;
			}
		}


		/// <summary>
		/// Undoes the allocations a fees journal made against bills. It finds every ALLOCATION row
		/// whose ADJID is intRecID and whose DOCID points to a 'Bills Raised' WIP row of type
		/// 'Bill' or 'Fees Journal' for the same client and job. For each one it then subtracts the
		/// allocation and discount from the JOURNAL row whose ID equals DOCID, through
		/// UpdateJournalAllocAmount. That helper reuses DeleteSQlComm, so the command's text and
		/// parameters are overwritten on each row.
		/// </summary>
		private bool UpdateAllocationBalances(SqlCommand DeleteSQlComm, int intRecID, int intRecClient, int intRecJob) 
		{
			bool blnAllocationupdated = false;
			DeleteSQlComm.Parameters.Clear();

			string strADSQL = "SELECT W.ID, A.DOCID AS JOURNALID, A.DISCOUNT, A.AMOUNT AS THISALLOC FROM WIP W, ALLOCATION A";
			strADSQL +=" WHERE A.ADJID = @FEESJOURNALID AND A.DOCID = W.JOURNALID AND A.CLIENTID=W.CLIENTID AND A.JOBID=W.JOBID AND W.TRANTYPE IN('Bill', 'Fees Journal') AND W.TRANSUBTYPE='Bills Raised' AND W.JOBID=@JOBID AND W.CLIENTID=@CLIENTID";
			

			if(this.Connection.State ==System.Data.ConnectionState.Open) 
			{
				this.Connection.Close();
			}
			
			// The lookup command runs on this.Connection without SQLTran assigned.
			SqlCommand objADSQLComm = new SqlCommand(strADSQL, this.Connection);
			objADSQLComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
			objADSQLComm.Parameters["@CLIENTID"].Value = intRecClient;
			objADSQLComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
			objADSQLComm.Parameters["@JOBID"].Value = intRecJob;
			objADSQLComm.Parameters.Add(new SqlParameter("@FEESJOURNALID", SqlDbType.Int));
			objADSQLComm.Parameters["@FEESJOURNALID"].Value = intRecID;
			
			try
			{
				if(this.Connection.State ==System.Data.ConnectionState.Closed) 
				{
					this.Connection.Open();
				}
				
				SqlDataReader myReader = null;
				myReader = objADSQLComm.ExecuteReader(); 
				// These are reset for each row, so an empty THISALLOC or DISCOUNT counts as zero.
				double dblThisAlloc = 0;
				double dblThisDisc = 0;
				while(myReader.Read())
				{
					dblThisAlloc = 0;
					dblThisDisc = 0;
					if(myReader["THISALLOC"].ToString() != "")
						dblThisAlloc = System.Convert.ToDouble(myReader["THISALLOC"]);
					if(myReader["DISCOUNT"].ToString() != "")
						dblThisDisc = System.Convert.ToDouble(myReader["DISCOUNT"]);
					// With THISALLOC 100 and DISCOUNT 5, this passes -105 as the allocation and -5
					// as the discount, both against previous values of 0. JOURNAL.ALLOCAMOUNT
					// therefore falls by 105 and DISCAMOUNT by 5; the discount is taken out of the
					// allocation figure as well.
					UpdateJournalAllocAmount(DeleteSQlComm, System.Convert.ToInt32(myReader["JOURNALID"]), -1 * (dblThisDisc + dblThisAlloc), 0, -1 * dblThisDisc, 0);
				}
				myReader.Close();
				objADSQLComm.Dispose();
				return blnAllocationupdated;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				objADSQLComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Removes the ALLOCATION rows tied to adjustment intRecID, using the caller's command and
		/// transaction. Because UpdateAllocationBalances finds what to reverse through these same
		/// ADJID rows, it has to run before this delete.
		/// </summary>
		private bool DeleteAllocation(SqlCommand objSQlComm, int intRecID) 
		{
			objSQlComm.Parameters.Clear();
			try 
			{
				string strSQL = "";

				// Any strFromPosting other than exactly 'Currency Adjustment' targets the 'Fees
				// Journal' rows.
				if (strFromPosting == "Currency Adjustment")
					strSQL = "DELETE FROM ALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Currency Adjustment'";
				else
					strSQL = "DELETE FROM ALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Fees Journal'";

				objSQlComm.CommandText = strSQL;
			
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				objSQlComm.Parameters["@ADJID"].Value = intRecID;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				// On failure the command's whole transaction is rolled back, not just this delete,
				// so the caller must not commit or keep using it after a false return.
				objSQlComm.Transaction.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		
		/// <summary>
		/// Deletes the JOURNAL lines of one document and transaction, with the TRANTYPE chosen by
		/// strFromPosting. UpdateNominalBalances and UpdateNomAnalBalance read these lines, so they
		/// have to run before this delete. On a SqlException it only records ErrorMsg and returns
		/// false; unlike the other delete helpers it neither rolls back nor disposes the command.
		/// </summary>
		private bool DeleteFeesJournal(SqlCommand objSQlComm, string strDoc, int intRecTranID) 
		{
			objSQlComm.Parameters.Clear();
			try 
			{
				string strSQL = "";

				if (strFromPosting == "Currency Adjustment")
				{
                    strSQL = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Currency Adjustment' AND DOCNO = @DOCNO " +" AND TRANID = @TRANID";
				}
				else
				{
                    strSQL = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Fees Journal' AND DOCNO = @DOCNO " + " AND TRANID = @TRANID";
				}
				
				objSQlComm.CommandText = strSQL;

				objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				objSQlComm.Parameters["@DOCNO"].Value = strDoc;
                
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				return false;
			}

		}
		

		/// <summary>
		/// Applies only the change in an allocation to a 'Bills Raised' WIP row. The difference
		/// dblAllocAmt - dblPrevAllocAmt is added to ALLOCAMOUNT and subtracted from BALANCE, so
		/// the sum of the two columns stays the same. For example, moving an allocation from 50 to
		/// 80 adds 30 to ALLOCAMOUNT and takes 30 from BALANCE; a negative difference moves it the
		/// other way.
		/// </summary>
		private bool UpdateWIPAllocAmount(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, int intWIPID) 
		{
			// An ID of 0 returns true at once and leaves the command and its parameters untouched.
			if(intWIPID == 0)
				return true;

			objSQlComm.Parameters.Clear();

			try 
			{
				// Rows whose TRANTYPE is 'Currency Adjustment' fall outside this filter, so they
				// are never updated here.
				string strSQL = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND TRANTYPE IN('Bill','Fees Journal') AND TRANSUBTYPE = 'Bills Raised'";
				objSQlComm.CommandText = strSQL;
			
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
				objSQlComm.Parameters["@ID"].Value = intWIPID;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				objSQlComm.Transaction.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		
		/// <summary>
		/// Adjusts one JOURNAL row's ALLOCAMOUNT and DISCAMOUNT by the difference between the new
		/// and previous values. A caller passing previous values of 0 therefore applies the new
		/// figures as plain increments. For example, allocation 40 after 25 and discount 2 after 3
		/// give +15 and -1.
		/// </summary>
		private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc) 
		{
			objSQlComm.Parameters.Clear();

			try 
			{
				string strSQL = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE ID = @ID";

				objSQlComm.CommandText = strSQL;
			
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
				objSQlComm.Parameters["@DISCAMOUNT"].Value = dbldisc - dblPrevDisc;
				objSQlComm.Parameters["@ID"].Value = intJournalID;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				// This rolls back the transaction attached to the caller's command and disposes of
				// that command, so after a false return neither the command nor the transaction
				// can be used.
				objSQlComm.Transaction.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Posts, or with Reverse true unposts, the JOURNAL lines of this journal's transaction to
		/// NominalAnalysis. It takes the TRANID of the JOURNAL row whose ID is this.ID; if that
		/// row's PERIODNO is 9999, no lines are found. Among the lines of that transaction with the
		/// posting's TRANTYPE, 'Control' lines are excluded under both DraftBilling branches. Each
		/// remaining line's DEBIT and CREDIT are then applied to its NominalAnalysis row and to
		/// that row's ACCHEADID row.
		/// </summary>
		public bool UpdateNomAnalBalance(bool Reverse) 
		{
			SqlCommand objSQlComm = null;
			string strSQL="";

			strSQL = "SELECT NOMINALID, DEBIT, CREDIT FROM JOURNAL ";
            strSQL += "WHERE TRANTYPE = @TRANTYPE AND TRANID IN (SELECT TRANID FROM JOURNAL WHERE ID=@ID AND PERIODNO <> 9999)  ";
            // Without DraftBilling 'Yes', only the subtype is filtered, and a sales line's
            // CurrentStatus does not matter.
            if (DraftBilling != "Yes")
                strSQL += "AND TranSubType <> 'Control'";

            //Amended to exclude control if the account type is type of bill that isn't signed off.
            if (DraftBilling == "Yes")
                strSQL += "AND ((TranSubType <> 'Control' and TranType not in('Sales Invoice','Sales Credit Note')) or (TranSubType <> 'Control' and (TranType in('Sales Invoice','Sales Credit Note') and (CurrentStatus='Signed Off' or CurrentStatus is null or CurrentStatus='')))) ";

			// The connection is opened only if it is closed, and the command is enlisted in
			// SQLTran, which must already be started on this connection.
			if(this.Connection.State ==System.Data.ConnectionState.Closed) 
			{
				this.Connection.Open();
			}
			objSQlComm = new SqlCommand(strSQL, this.Connection);
			objSQlComm.Transaction=SQLTran;

			objSQlComm.CommandText = strSQL;
			SqlDataReader myReader = null;
			objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			if (strFromPosting == "Currency Adjustment")
				objSQlComm.Parameters["@TRANTYPE"].Value = "Currency Adjustment";
			else
				objSQlComm.Parameters["@TRANTYPE"].Value = "Fees Journal";
			objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			objSQlComm.Parameters["@ID"].Value = this.ID;

			myReader = objSQlComm.ExecuteReader(); 

			// The rows are buffered in a DataTable so that the reader can be closed before the
			// same command is reused for the UPDATE statements.
			DataTable dtNominal = new DataTable();
			dtNominal.Columns.Add("NOMINALID",System.Type.GetType("System.Int32"));
			dtNominal.Columns.Add("DEBIT",System.Type.GetType("System.Decimal"));
			dtNominal.Columns.Add("CREDIT",System.Type.GetType("System.Decimal"));
			while (myReader.Read())
			{
				// A NULL NOMINALID, DEBIT or CREDIT makes int.Parse or double.Parse throw, and no
				// handler in this method catches it.
				dtNominal.Rows.Add(new object[]{int.Parse(myReader["NOMINALID"].ToString()),double.Parse(myReader["DEBIT"].ToString()), double.Parse(myReader["CREDIT"].ToString())});
			}
			myReader.Close();
			if (dtNominal.Rows.Count > 0)
			{
				strSQL = "";
				// A Reverse call subtracts exactly what a normal call adds. For example, DEBIT 300
				// on nominal 7 is +300 when posting and -300 when reversing, which brings the
				// balance back to where it started.
				if (Reverse)
				{
					strSQL = "UPDATE NominalAnalysis SET Credit = Credit - @CREDIT, ";
					strSQL += "Debit = Debit - @DEBIT WHERE ID = @ID ";
				}
				else
				{
					strSQL = "UPDATE NominalAnalysis SET Credit = Credit + @CREDIT, ";
					strSQL += "Debit = Debit + @DEBIT WHERE ID = @ID ";
				}
				objSQlComm.Parameters.Clear();
				objSQlComm.CommandText = strSQL;
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));
				// First pass: each line updates the NominalAnalysis row whose ID is the line's
				// NOMINALID. Any exception ends the method with false, and the rows already
				// updated stay pending in SQLTran for the caller.
				for (int row = 0;row < dtNominal.Rows.Count; row++)
				{
					try
					{
						objSQlComm.Parameters["@ID"].Value = int.Parse(dtNominal.Rows[row]["NOMINALID"].ToString());
						objSQlComm.Parameters["@CREDIT"].Value = double.Parse(dtNominal.Rows[row]["CREDIT"].ToString());
						objSQlComm.Parameters["@DEBIT"].Value = double.Parse(dtNominal.Rows[row]["DEBIT"].ToString());
						objSQlComm.ExecuteNonQuery();
					}
					catch
					{
						return false;
					}
				}
				// Second pass: the same amounts go to the row named by the ACCHEADID of each
				// nominal row, so that row receives the same movement as every nominal row
				// pointing to it. If the subquery finds no row, the WHERE matches nothing and no
				// row changes.
				for (int row = 0;row < dtNominal.Rows.Count; row++)
				{
					try
					{
						int intnomid = int.Parse(dtNominal.Rows[row]["NOMINALID"].ToString());
						strSQL = "";
						if (Reverse)
							strSQL = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT-@DEBIT, CREDIT=CREDIT-@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
						else
							strSQL = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT+@DEBIT, CREDIT=CREDIT+@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";

						objSQlComm.CommandText = strSQL;
						objSQlComm.Parameters.Clear();
						objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
						objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
						objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));
						objSQlComm.Parameters["@ID"].Value = intnomid;
						objSQlComm.Parameters["@CREDIT"].Value = double.Parse(dtNominal.Rows[row]["CREDIT"].ToString());
						objSQlComm.Parameters["@DEBIT"].Value = double.Parse(dtNominal.Rows[row]["DEBIT"].ToString());
						objSQlComm.ExecuteNonQuery();
					}
					catch
					{
						return false;
					}
				}
			}
			myReader.Close();
			objSQlComm.Dispose();
			return true;
		}
		
		/// <summary>
		/// Writes one WIP row for this journal with TRANSUBTYPE 'Bills Raised' and the TRANTYPE
		/// chosen by strFromPosting. The client fills both PARENTCLIENTID and CLIENTID, and
		/// BALANCE, the discount fields, WIPDRID and WIPCRID are written as zero. The row runs in
		/// SQLTran, which this method rolls back itself on a SqlException.
		/// </summary>
		public bool InsertWIP() 
		{
			SqlCommand objSQlComm = null;
	
			try 
			{
				string strSQL = "";

				strSQL = "INSERT INTO WIP(JOURNALID, TRANDATE, DOCNO, REFNO, TRANTYPE,";
				strSQL += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
				strSQL += "VATAMOUNT, GROSSAMOUNT, BALANCE, ALLOCAMOUNT,";
				strSQL += "DISCPERCENT, DISCAMOUNT, COSTCENTREID,";
				strSQL += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,YEARFLAG,CONVERSIONRATE,";
				strSQL += "CONVNETAMOUNT,CONVVATAMOUNT,";
				strSQL += "CONVGROSSAMOUNT, CONVGROSSAMOUNT1) ";
				strSQL += " VALUES ";
				strSQL += "(@JOURNALID, @TRANDATE, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
				strSQL += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
				strSQL += "@GROSSAMOUNT, @BALANCE, @ALLOCAMOUNT,";
				strSQL += "@DISCPERCENT, @DISCAMOUNT, @COSTCENTREID,";
				strSQL += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@YEARFLAG,@CONVERSIONRATE,";
				strSQL += "@CONVNETAMOUNT,@CONVVATAMOUNT,";
				strSQL += "@CONVGROSSAMOUNT, @CONVGROSSAMOUNT1)";

				objSQlComm = new SqlCommand(strSQL,this.Connection);
				// The connection must already be open and SQLTran begun on it; this method does
				// neither.
				objSQlComm.Transaction = SQLTran;
				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@WIPCRID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1", SqlDbType.Decimal));

				objSQlComm.Parameters["@JOURNALID"].Value = intID;
				objSQlComm.Parameters["@DOCNO"].Value = DocNo;
				objSQlComm.Parameters["@REFNO"].Value = RefNo;
				if (strFromPosting == "Currency Adjustment")
					objSQlComm.Parameters["@TRANTYPE"].Value = "Currency Adjustment";
				else
					objSQlComm.Parameters["@TRANTYPE"].Value = "Fees Journal";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
				objSQlComm.Parameters["@TRANDATE"].Value = TranDate;
				objSQlComm.Parameters["@PARENTCLIENTID"].Value = intClientID;
				objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
				objSQlComm.Parameters["@JOBID"].Value = intJobID;
				objSQlComm.Parameters["@WIPDRID"].Value = 0;
				objSQlComm.Parameters["@WIPCRID"].Value = 0;
				objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value = dblVATAmount;
				objSQlComm.Parameters["@BALANCE"].Value = 0;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
				objSQlComm.Parameters["@DISCPERCENT"].Value = 0;
				objSQlComm.Parameters["@DISCAMOUNT"].Value = 0;
				objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
				// CREATEDBY comes from intUserID and LASTCHANGEDBY from UserID; both timestamps
				// are read from the local clock with DateTime.Now.
				objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
				objSQlComm.Parameters["@YEARFLAG"].Value = YearFlag;
				objSQlComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
				objSQlComm.Parameters["@CONVVATAMOUNT"].Value = ConvVATAmount;
				objSQlComm.Parameters["@CONVNETAMOUNT"].Value = ConvNetAmount;
				// Both converted gross columns are computed rather than stored: ConvNetAmount 100
				// and ConvVATAmount 20 put 120 in each. GROSSAMOUNT, by contrast, comes straight
				// from dblGrossAmount.
				objSQlComm.Parameters["@CONVGROSSAMOUNT"].Value = ConvNetAmount + ConvVATAmount;
				objSQlComm.Parameters["@CONVGROSSAMOUNT1"].Value = ConvNetAmount + ConvVATAmount;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Removes the WIP rows that InsertWIP writes for this journal, matched by JOURNALID intID
		/// and the TRANTYPE from strFromPosting. It uses its own command in SQLTran and rolls
		/// SQLTran back on a SqlException.
		/// </summary>
		public bool DeleteWIP() 
		{
			SqlCommand objSQlComm = null;

			try 
			{
				string strSQL = "";

				if (strFromPosting == "Currency Adjustment")
					strSQL = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = 'Currency Adjustment'";
				else
					strSQL = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = 'Fees Journal'";
				objSQlComm = new SqlCommand(strSQL, this.Connection);
				objSQlComm.Transaction=SQLTran;
				objSQlComm.CommandText = strSQL;

				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				objSQlComm.Parameters["@JOURNALID"].Value = intID;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Performs the same delete for any journal ID, but on the caller's command. On a
		/// SqlException it rolls back that command's transaction and disposes of the command.
		/// </summary>
		private bool DeleteWIP(SqlCommand objSQlComm, int intJID) 
		{
			objSQlComm.Parameters.Clear();
			try 
			{

				string strSQL = "";

				if (strFromPosting == "Currency Adjustment")
					strSQL = "DELETE FROM WIP WHERE TRANTYPE = 'Currency Adjustment' AND JOURNALID = @JOURNALID";
				else
					strSQL = "DELETE FROM WIP WHERE TRANTYPE = 'Fees Journal' AND JOURNALID = @JOURNALID";

				objSQlComm.CommandText = strSQL;
			
				objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				objSQlComm.Parameters["@JOURNALID"].Value = intJID;

				objSQlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.ToString();
				objSQlComm.Transaction.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}
		
		/// <summary>
		/// Only the four listed purposes, compared exactly and case-sensitively, give Debit; any
		/// other value, including null, gives Credit. The resulting mode sets the sign in the
		/// client and job balance methods below.
		/// </summary>
		public void AssignFeesMode()
		{
			//Debit or Credit?
			if (strPurpose == "Repayments" || strPurpose == "Rounding Debit" || strPurpose == "Op. Bal (Dr.)" || strPurpose == "Op. Bal (Dr.) without VAT")
				strFeesMode = "Debit"; 
			else
				strFeesMode = "Credit";
		}

		/// <summary>
		/// Only a purpose of exactly 'Gain' gives Debit; every other value gives Credit.
		/// </summary>
		public void AssignCurrencyAdjMode()
		{
			if (strPurpose == "Gain")
				strFeesMode = "Debit"; 
			else
				strFeesMode = "Credit";
		}

		/// <summary>
		/// Each Update and Reverse pair applies opposite signs for the same mode. In Debit mode an
		/// update of 200 passes +200 and a reverse passes -200, and Credit mode flips both. A zero
		/// amount returns without creating a command.
		/// </summary>
		public void ReverseClientFeesBalance(int intclient, double dblAmount)
		{
			if (dblAmount != 0)
			{
				// The command starts with empty text and is enlisted in SQLTran, so the
				// transaction must already be begun on this.Connection.
				SqlCommand objSQlComm = new SqlCommand("", this.Connection);
				objSQlComm.Transaction = SQLTran;
				if (strFeesMode == "Debit")
					Functions.UpdateClientFeesBalance(objSQlComm, intclient, -dblAmount);        
				else
					Functions.UpdateClientFeesBalance(objSQlComm, intclient, dblAmount);        
			}
		}

		/// <summary>
		/// This always targets the journal's own client, intClientID, whereas the reverse overload
		/// takes the client as an argument.
		/// </summary>
		public void UpdateClientFeesBalance(double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand objSQlComm = new SqlCommand("", this.Connection);
				objSQlComm.Transaction = SQLTran;
				if (strFeesMode == "Debit")
					Functions.UpdateClientFeesBalance(objSQlComm, intClientID, dblAmount);        
				else
					Functions.UpdateClientFeesBalance(objSQlComm, intClientID, -dblAmount);        
			}
		}

		public void ReverseJobFeesBalance(int JID, double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand objSQlComm = new SqlCommand("", this.Connection);
				objSQlComm.Transaction = SQLTran;
				if (strFeesMode == "Debit")
					Functions.UpdateJobFeesBalance(objSQlComm, JID, -dblAmount);        
				else
					Functions.UpdateJobFeesBalance(objSQlComm, JID, dblAmount);        
			}
		}

		public void UpdateJobFeesBalance(int JID, double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand objSQlComm = new SqlCommand("", this.Connection);
				objSQlComm.Transaction = SQLTran;
				if (strFeesMode == "Debit")
					Functions.UpdateJobFeesBalance(objSQlComm, JID, dblAmount);        
				else
					Functions.UpdateJobFeesBalance(objSQlComm, JID, -dblAmount);        
			}
		}

		/// <summary>
		/// Looks up the client and the summed GROSSAMOUNT of this journal's 'Master Control' line
		/// and reverses that amount from the client's fees balance. The query filters on a single
		/// journal ID and groups by client. If it returned several rows, the loop would keep only
		/// the last one read.
		/// </summary>
		public void ReverseClientFeesBalance() 
		{
			SqlCommand objSQlComm=null;
			SqlDataReader myReader=null;
			try
			{
				string strSQL = "";

				if (strFromPosting == "Currency Adjustment")
				{
					strSQL = "Select CLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From\tJournal Where TranType='Currency Adjustment' And ";
					strSQL += "TranSubType='Master Control' And ID = @JournalID Group By CLIENTID";
				}
				else
				{
					strSQL = "Select CLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From\tJournal Where TranType='Fees Journal' And ";
					strSQL += "TranSubType='Master Control' And ID = @JournalID Group By CLIENTID";
				}

				objSQlComm=new SqlCommand(strSQL, this.Connection);
				objSQlComm.Transaction = SQLTran;
				objSQlComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
				objSQlComm.Parameters["@JournalID"].Value = intID;
				myReader=objSQlComm.ExecuteReader();
				// If no Master Control row matches, the client and amount stay 0, and the reverse
				// call does nothing because zero amounts are skipped.
				double dblAmount = 0;
				int intclient = 0;
				while (myReader.Read())
				{
					intclient = int.Parse(myReader["CLIENTID"].ToString());
					dblAmount = double.Parse(myReader["GROSSAMT"].ToString());
				}
				myReader.Close();
				// The reader and command are released first, so no reader is still open on the
				// connection when the balance update builds its own command.
				objSQlComm.Dispose();
				ReverseClientFeesBalance(intclient, dblAmount);
			}
			catch (Exception exc)
			{
				// The error is recorded and passed on to the caller after the reader and command
				// are released.
				ErrorMsg = exc.ToString();
				if (myReader != null)
					myReader.Close();
				objSQlComm.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Performs the same lookup and reversal for the job. The JOBID and summed GROSSAMOUNT of
		/// the Master Control line are reversed from that job's fees balance. When no row matches,
		/// the amount is zero and nothing changes.
		/// </summary>
		public void ReverseJobFeesBalance() 
		{
			SqlCommand objSQlComm=null;
			SqlDataReader myReader=null;
			try
			{
				string strSQL = "";

				if (strFromPosting == "Currency Adjustment")
				{
					strSQL = "Select JOBID, SUM(GROSSAMOUNT) AS GROSSAMT From\tJournal Where TranType='Currency Adjustment' And ";
					strSQL += "TranSubType='Master Control' And ID = @JournalID Group By JOBID";
				}
				else
				{
					strSQL = "Select JOBID, SUM(GROSSAMOUNT) AS GROSSAMT From\tJournal Where TranType='Fees Journal' And ";
					strSQL += "TranSubType='Master Control' And ID = @JournalID Group By JOBID";
				}

				objSQlComm=new SqlCommand(strSQL, this.Connection);
				objSQlComm.Transaction = SQLTran;
				objSQlComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
				objSQlComm.Parameters["@JournalID"].Value = intID;
				myReader=objSQlComm.ExecuteReader();
				int intjobid = 0;
				double dblAmount = 0;
				while (myReader.Read())
				{
					intjobid = int.Parse(myReader["JOBID"].ToString());
					dblAmount = double.Parse(myReader["GROSSAMT"].ToString());
				}
				myReader.Close();
				objSQlComm.Dispose();
				ReverseJobFeesBalance(intjobid, dblAmount);
			}
			catch (Exception exc)
			{
				// There is no bool result here, so a caller must catch the rethrown exception to
				// learn of a failure.
				ErrorMsg = exc.ToString();
				if (myReader != null)
					myReader.Close();
				objSQlComm.Dispose();
				throw;
			}
		}
	}
}
