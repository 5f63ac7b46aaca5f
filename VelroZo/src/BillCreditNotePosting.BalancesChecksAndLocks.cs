/*
 * Posts, reverses and checks the ledger effects of the sales credit note identified by ID or
 * intID, and manages the user locks taken while it is edited. The balance methods read the note's
 * JOURNAL or WIP rows into a DataTable, using the shared Connection under SQLTran. They then close
 * the reader and apply each buffered row as an UPDATE, adding amounts when posting and subtracting
 * them when reversing. The fee and WIP-analysis helpers pass the actual update to Functions, using
 * a command bound to the same transaction. The Is... checks count allocation rows on a new
 * connection outside SQLTran, while SetLock and ReleaseLock take and release a bill lock ("BC")
 * and a client lock ("CA") through UserLock.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class BillCreditNotePosting
	{
		/// <summary>
		/// Applies the note's nominal journal lines to NominalAnalysis, then to each account's
		/// heading row; Reverse subtracts instead of adding, so a true call undoes the amounts
		/// added by a false call. The SELECT finds every JOURNAL line sharing a TRANID with journal
		/// row ID, skipping lines in period 9999 and Control lines. It returns false as soon as any
		/// update throws, after earlier rows have already been updated within SQLTran; otherwise it
		/// returns true.
		/// </summary>
		public bool UpdateNomAnalBalance(bool Reverse)
		{
			SqlCommand SQLCmd = null;

			string SQLExec = "";
			SQLExec = "SELECT NOMINALID, DEBIT, CREDIT FROM JOURNAL ";

			SQLExec += "WHERE TRANTYPE = @TRANTYPE AND TRANID IN (SELECT TRANID FROM JOURNAL WHERE ID=@ID AND PERIODNO <> 9999) AND TRANSUBTYPE<>'Control'";

			// The shared connection is opened only when closed, so a connection already carrying
			// SQLTran is left as it is.
			if (this.Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}

			SQLCmd = new SqlCommand(SQLExec, this.Connection);
			// A command on a connection with a pending local transaction must carry that
			// transaction, or ExecuteReader throws.
			SQLCmd.Transaction = SQLTran;
			SQLCmd.CommandText = SQLExec;

			SqlDataReader SQLReader = null;
			
			SQLCmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			SQLCmd.Parameters["@TRANTYPE"].Value = "Sales Credit Note";

			SQLCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			SQLCmd.Parameters["@ID"].Value = ID;

			// The rows are buffered into dtTemp and the reader is closed before any UPDATE,
			// because a SqlConnection cannot run another command while a data reader is open on it
			// unless MARS is enabled.
			SQLReader = SQLCmd.ExecuteReader();
			DataTable dtTemp = new DataTable();
			dtTemp.Columns.Add("NOMINALID", Type.GetType("System.Int32"));
			dtTemp.Columns.Add("DEBIT", Type.GetType("System.Decimal"));
			dtTemp.Columns.Add("CREDIT", Type.GetType("System.Decimal"));

			while (SQLReader.Read())
			{
                dtTemp.Rows.Add(new object[] 
                { 
                    int.Parse(SQLReader["NOMINALID"].ToString()), 
                    double.Parse(SQLReader["DEBIT"].ToString()), 
                    double.Parse(SQLReader["CREDIT"].ToString()) 
                });
			}
			SQLReader.Close();
			// With no matching journal lines nothing is updated and the method returns true.
			if (dtTemp.Rows.Count > 0)
			{

				SQLExec = "";
				if(Reverse)
				{
					SQLExec = "UPDATE NominalAnalysis SET Credit = Credit - @CREDIT, ";
					SQLExec += "Debit = Debit - @DEBIT WHERE ID = @ID ";

				}
				else
				{
					SQLExec = "UPDATE NominalAnalysis SET Credit = Credit + @CREDIT, ";
					SQLExec += "Debit = Debit + @DEBIT WHERE ID = @ID ";
				}
				// The same command is reused for the updates, so the SELECT parameters are cleared
				// first; from here @ID holds a NominalAnalysis ID, not the journal ID.
				SQLCmd.Parameters.Clear();
				SQLCmd.CommandText = SQLExec;
				
				SQLCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				SQLCmd.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Float));
				SQLCmd.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Float));

				// For example, a line with NOMINALID 20, DEBIT 100 and CREDIT 0 adds 100 to Debit
				// of NominalAnalysis row 20 when posting and subtracts 100 when reversing.
				for(int i=0; i<dtTemp.Rows.Count; i++)
				{
					try
					{
						SQLCmd.Parameters["@ID"].Value = int.Parse(dtTemp.Rows[i]["NOMINALID"].ToString());
						SQLCmd.Parameters["@CREDIT"].Value = double.Parse(dtTemp.Rows[i]["CREDIT"].ToString());
						SQLCmd.Parameters["@DEBIT"].Value = double.Parse(dtTemp.Rows[i]["DEBIT"].ToString());

						SQLCmd.ExecuteNonQuery();
					}
					catch
					{
						return false;
					}
				}
				//now update analysis headings for nominal postings
				for(int i=0; i<dtTemp.Rows.Count; i++)
				{
					try
					{
						int id;

						id = int.Parse(dtTemp.Rows[i]["NOMINALID"].ToString());
						SQLExec = "";
						if(Reverse)
							SQLExec = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT-@DEBIT, CREDIT=CREDIT-@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
						else
							SQLExec = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT+@DEBIT, CREDIT=CREDIT+@CREDIT WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
						SQLCmd.CommandText = SQLExec;

						// The parameters are rebuilt on each iteration, with the same values for
						// row i as in the first pass.
						SQLCmd.Parameters.Clear();
						SQLCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
						SQLCmd.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Float));
						SQLCmd.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Float));

						SQLCmd.Parameters["@ID"].Value = id;
						SQLCmd.Parameters["@CREDIT"].Value = double.Parse(dtTemp.Rows[i]["CREDIT"].ToString());
						SQLCmd.Parameters["@DEBIT"].Value = double.Parse(dtTemp.Rows[i]["DEBIT"].ToString());

						SQLCmd.ExecuteNonQuery();
					}
					catch
					{
						return false;
					}
				}

			}
			SQLReader.Close();
			SQLCmd.Dispose();
			return true;
		}

		/// <summary>
		/// Applies the note's WIP rows to WIPANALYSIS: each row's net amount is debited to its
		/// WIPDRID analysis and credited to its WIPCRID analysis, and Reverse subtracts instead of
		/// adding. It returns false if any update throws, with earlier updates already run on
		/// SQLTran, and true otherwise, including when no WIP rows match.
		/// </summary>
		public bool UpdateWIPBalance(bool Reverse)
		{
			SqlCommand SQLCmd = null;

			string SQLExec = "";
			
			SQLExec = "SELECT WIPDRID, WIPCRID, NETAMOUNT, TRANSUBTYPE FROM WIP ";
			SQLExec += "WHERE TRANTYPE = @TRANTYPE AND JOURNALID=@ID";

			if (this.Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}

			SQLCmd = new SqlCommand(SQLExec, this.Connection);
			SQLCmd.Transaction = SQLTran;
			SQLCmd.CommandText = SQLExec;

			SqlDataReader SQLReader = null;
			
			SQLCmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			SQLCmd.Parameters["@TRANTYPE"].Value = "Sales Credit Note";

			SQLCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			SQLCmd.Parameters["@ID"].Value = ID;

			SQLReader = SQLCmd.ExecuteReader();
			DataTable dtTemp = new DataTable();
			dtTemp.Columns.Add("WIPDRID", Type.GetType("System.Int32"));
			dtTemp.Columns.Add("WIPCRID", Type.GetType("System.Int32"));
			dtTemp.Columns.Add("NETAMOUNT", Type.GetType("System.Decimal"));


			int intWIPDrID = 0;
			int intWIPCrID = 0;
			int intSwap = 0;
			double dblNetTransAmt = 0;

			while (SQLReader.Read())
			{
				intWIPDrID = int.Parse(SQLReader["WIPDRID"].ToString());
				intWIPCrID = int.Parse(SQLReader["WIPCRID"].ToString());

				dblNetTransAmt = double.Parse(SQLReader["NETAMOUNT"].ToString());
			
				// Negative amounts are normalised by swapping the two IDs and flipping the sign,
				// so every buffered amount is non-negative; for example WIPDRID 12, WIPCRID 34 and
				// NETAMOUNT -150 become a debit of 150 to 34 and a credit of 150 to 12.
				if(dblNetTransAmt<0)
				{
					intSwap = intWIPDrID;
					intWIPDrID = intWIPCrID;
					intWIPCrID = intSwap;
					dblNetTransAmt = -dblNetTransAmt;
				}

                dtTemp.Rows.Add(new object[] 
                {
                    intWIPDrID,
                    intWIPCrID,
                    dblNetTransAmt
                });

				intWIPDrID = 0;
				intWIPCrID = 0;
				intSwap = 0;
				dblNetTransAmt =0;
			}

			SQLReader.Close();
			if (dtTemp.Rows.Count > 0)
			{
				SQLExec = "";
				if(Reverse)
				{
					SQLExec = "UPDATE WIPANALYSIS SET CREDIT = CREDIT - @CREDIT, ";
					SQLExec += "DEBIT = DEBIT - @DEBIT WHERE ID = @ID ";
				}
				else
				{
					SQLExec = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
					SQLExec += "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";
				}
				SQLCmd.Parameters.Clear();
				SQLCmd.CommandText = SQLExec;
				SQLCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				SQLCmd.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Float));
				SQLCmd.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Float));

				for(int i=0; i<dtTemp.Rows.Count; i++)
				{
					try
					{
						int drID, crID;
						double drAmount, crAmount;

						drID = int.Parse(dtTemp.Rows[i]["WIPDRID"].ToString());
						crID = int.Parse(dtTemp.Rows[i]["WIPCRID"].ToString());
						// Both sides take the same NETAMOUNT, so each row moves an equal debit and
						// credit.
						drAmount = double.Parse(dtTemp.Rows[i]["NETAMOUNT"].ToString());
						crAmount = double.Parse(dtTemp.Rows[i]["NETAMOUNT"].ToString());
						
						// An ID of 0 or less means that side has no analysis row, so only that
						// half of the entry is skipped.
						if(drID>0)
						{
							SQLCmd.Parameters["@ID"].Value = drID;
							SQLCmd.Parameters["@DEBIT"].Value = drAmount;
							SQLCmd.Parameters["@CREDIT"].Value = 0;
							SQLCmd.ExecuteNonQuery();
						}

						if(crID>0)
						{
							SQLCmd.Parameters["@ID"].Value = crID;
							SQLCmd.Parameters["@DEBIT"].Value = 0;
							SQLCmd.Parameters["@CREDIT"].Value = crAmount;
							SQLCmd.ExecuteNonQuery();
						}
					}
					catch
					{
						return false;
					}
				}
			}
			SQLReader.Close();

			return true;
		}

		/// <summary>
		/// Passes the work to Functions.UpdateWIPBalance with the reverse flag set, using a command
		/// on the shared connection bound to SQLTran; UpdateWIPAnalBal below makes the same call
		/// with the flag cleared.
		/// </summary>
		public void ReverseWIPAnalBal()
		{
			SqlCommand SQLCmd = new SqlCommand("", this.Connection);
			SQLCmd.Transaction = SQLTran;
			Functions.UpdateWIPBalance(SQLCmd, ID, "Sales Credit Note", true);
		}

		public void UpdateWIPAnalBal()
		{
			SqlCommand SQLCmd = new SqlCommand("", this.Connection);
			SQLCmd.Transaction = SQLTran;
			Functions.UpdateWIPBalance(SQLCmd, ID, "Sales Credit Note", false);
		}


		/// <summary>
		/// Returns false when any WIPALLOCATION row points at one of this note's 'Accrued WIP' WIP
		/// rows, and true when none do. It runs on a new connection built from the same connection
		/// string, so it does not join SQLTran. A SqlException also yields false, with the
		/// exception text in ErrorMsg, so an error reads the same as "not editable".
		/// </summary>
		public bool IsBillEditable()
		{
			Cursor.Current = Cursors.WaitCursor;
			int intCount =0;
			string SQLQuery = "";
						
			SQLQuery = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE WIPID IN(";
			SQLQuery += "SELECT ID FROM WIP WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE='Accrued WIP' AND JOURNALID=@JOURNALID)";
			
			
			SqlConnection cnTemp = new SqlConnection(this.Connection.ConnectionString);

			SqlCommand SQLCmd = new SqlCommand(SQLQuery, cnTemp);
			if (cnTemp.State == ConnectionState.Closed)
			{
				cnTemp.Open();
			}
			try
			{	
				SqlDataReader SQLReader = null;
				//if yes bill has been allocated

				SQLCmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				SQLCmd.Parameters["@JOURNALID"].Value = ID;


				SQLReader = SQLCmd.ExecuteReader();
				// COUNT(*) returns a single row, and a DBNull there is treated as zero.
				while (SQLReader.Read())
				{
					if ( SQLReader["TCNT"] == System.DBNull.Value )
						intCount = 0;
					else
						intCount = int.Parse(SQLReader["TCNT"].ToString());
				}

				cnTemp.Close();
				cnTemp.Dispose();
				SQLReader.Close();
				SQLCmd.Dispose();
				if (intCount > 0)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			catch(SqlException SQLExcep)
			{
				ErrorMsg = SQLExcep.ToString();
				SQLCmd.Dispose();
				return false;
			}
		}


		/// <summary>
		/// Returns true when ALLOCATION holds any row whose ADJID is this note's ID with type
		/// 'Sales Credit Note'. It uses its own connection like IsBillEditable, and on a
		/// SqlException it returns false and sets ErrorMsg, so an error reads as "not allocated".
		/// </summary>
		public bool IsBillAllocated()
		{
			int intCount =0;
			string SQLQuery = "";
			SQLQuery = "SELECT COUNT(*) AS TCNT FROM ALLOCATION WHERE ADJID=@ADJID ";
			SQLQuery += "AND ADJTRANTYPE='Sales Credit Note'";
			
			
			SqlConnection cnTemp = new SqlConnection(this.Connection.ConnectionString);

			SqlCommand SQLCmd = new SqlCommand(SQLQuery, cnTemp);
			if (cnTemp.State == ConnectionState.Closed)
			{
				cnTemp.Open();
			}
			try
			{	
				SqlDataReader SQLReader = null;
				//if yes bill has been allocated

				SQLCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				SQLCmd.Parameters["@ADJID"].Value = ID;


				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					if ( SQLReader["TCNT"] == System.DBNull.Value )
						intCount = 0;
					else
						intCount = int.Parse(SQLReader["TCNT"].ToString());
				}

				cnTemp.Close();
				cnTemp.Dispose();
				SQLReader.Close();
				SQLCmd.Dispose();
				if (intCount > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(SqlException SQLExcep)
			{
				ErrorMsg = SQLExcep.ToString();
				SQLCmd.Dispose();
				return false;
			}
		}



		/// <summary>
		/// Checks two tables in order: first WIPALLOCATION rows adjusted by this note under the
		/// type 'Sales Cr. Note', then, only if there are none, ALLOCATION rows under 'Sales Credit
		/// Note'. It returns true at the first nonzero count, and false when both counts are zero
		/// or a SqlException occurs.
		/// </summary>
		public bool IsWIPAllocated()
		{
			int intCount =0;
			string SQLQuery = "";


			SQLQuery = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE ADJID=@ADJID ";
			SQLQuery += "AND ADJTRANTYPE='Sales Cr. Note'";
			
			
			SqlConnection cnTemp = new SqlConnection(this.Connection.ConnectionString);

			SqlCommand SQLCmd = new SqlCommand(SQLQuery, cnTemp);
			if (cnTemp.State == ConnectionState.Closed)
			{
				cnTemp.Open();
			}
			try
			{	
				SqlDataReader SQLReader = null;
				//if yes bill has been allocated

				SQLCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				SQLCmd.Parameters["@ADJID"].Value = ID;


				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					if ( SQLReader["TCNT"] == System.DBNull.Value )
						intCount = 0;
					else
						intCount = int.Parse(SQLReader["TCNT"].ToString());
				}

				// The reader has to be closed here, before the same command runs its second query
				// on cnTemp.
				SQLReader.Close();
				SQLCmd.Dispose();
				if (intCount > 0)
				{
					cnTemp.Close();
					cnTemp.Dispose();
					return true;
				}

				//get the allocaitons
				intCount = 0;
				SQLQuery = "";
				SQLQuery = "SELECT COUNT(*) AS TCNT FROM ALLOCATION WHERE ADJID=@ADJID ";
				SQLQuery += "AND ADJTRANTYPE='Sales Credit Note'";

				// Only the text changes, so the @ADJID parameter bound above also serves the
				// second query.
				SQLCmd.CommandText = SQLQuery;

				SQLReader = SQLCmd.ExecuteReader();
				while (SQLReader.Read())
				{
					if ( SQLReader["TCNT"] == System.DBNull.Value )
						intCount = 0;
					else
						intCount = int.Parse(SQLReader["TCNT"].ToString());
				}

				cnTemp.Close();
				cnTemp.Dispose();
				SQLReader.Close();
				SQLCmd.Dispose();
				if (intCount > 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch(SqlException SQLExcep)
			{
				ErrorMsg = SQLExcep.ToString();
				SQLCmd.Dispose();
				return false;
			}
		}


		/// <summary>
		/// Refills WipIDs with the client's Time, Expense and Journal WIP rows, optionally limited
		/// to one job, storing each as its ID followed by a two-letter code: ID 57 of type Time
		/// becomes "57TS", Expense gives "OL" and Journal gives "JN". The list is cleared only
		/// after ExecuteReader succeeds, so a failing query leaves the old entries in place. On a
		/// SqlException the message goes to strErrMsg and the shared connection is closed.
		/// </summary>
		private void GetBatchWIPID(int intClient, int intJob)
		{
			 Cursor.Current = Cursors.WaitCursor;
			

			string SQLExec = "SELECT ID, TRANTYPE FROM WIP WHERE TRANTYPE IN('Time','Expense','Journal') AND CLIENTID = @CLIENTID ";

			// The job filter is appended only for intJob > 0; @JOBID is bound either way, and an
			// unreferenced parameter is simply unused by the query.
			if (intJob>0)
				SQLExec += "AND JOBID=@JOBID";
			

			if (this.Connection.State == ConnectionState.Closed)
			{
				this.Connection.Open();
			}

			SqlCommand SQLCmd = new SqlCommand(SQLExec, this.Connection);
			
			SQLCmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
			SQLCmd.Parameters["@CLIENTID"].Value = intClient;


			SQLCmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
			SQLCmd.Parameters["@JOBID"].Value = intJob;


			try
			{
				SqlDataReader SQLReader = null;
			
				SQLReader = SQLCmd.ExecuteReader();
				WipIDs.Clear();
				while (SQLReader.Read())
				{
					int intWIPID = System.Convert.ToInt32(SQLReader["ID"].ToString());
					string strTransType = SQLReader["TRANTYPE"].ToString();

					if (strTransType == "Time")
						strTransType = "TS";

					if (strTransType == "Expense")
						strTransType = "OL";
				
					if (strTransType == "Journal")
						strTransType = "JN";

					WipIDs.Add(intWIPID.ToString() + strTransType);
				}

				SQLReader.Close();
				SQLCmd.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException SQLex)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = SQLex.Message;
				this.Connection.Close();
				SQLCmd.Dispose();
			}
		}
		/// <summary>
		/// this function will lock the item and return TRUE if its possible
		/// otherwise it will Return FALSE.
		/// </summary>
		public bool SetLock()
		{
			try
			{
				bool blnRetValue;
				UserLock myLock = new UserLock();
				myLock.Connection = this.Connection;
				myLock.UserID = UserID;
				// The bill lock is taken before the client lock, and each is attempted only when
				// its key is positive, so a note with intID 0 takes only the client lock.
				if(intID > 0)
				{
					try
					{
						myLock.LockCode = "BC"; //code for bill ref.
						myLock.LockUNO = ID;
						blnRetValue = myLock.Insertlock();
						if(!blnRetValue)
						{
							// myLock.ErrorMsg is followed by the subject text, so the message ends
							// by naming what could not be locked.
							ErrorMsg = myLock.ErrorMsg + "this Sales Credit Note";
							return false;
						}
					}
					catch
					{
						return false;
					}

				}


				if(intClientID > 0)
				{
					try
					{
						myLock.LockCode = "CA"; //code for Client Accounting lock.
						myLock.LockUNO = ClientID;  //contains unique no. of table.
						blnRetValue = myLock.Insertlock();
						if(!blnRetValue)
						{
							// If the client lock cannot be taken, the bill lock taken above is
							// handed back through Releaselock before returning false; the catch
							// below does the same when Insertlock throws.
							if(intID > 0)
							{
								myLock.LockCode = "BC"; //code for bill ref.
								myLock.LockUNO = ID;
								myLock.Releaselock();
							}
							ErrorMsg = myLock.ErrorMsg + "this Client";
							return false;

						}
					}
					catch
					{
						if(intID > 0)
						{
							myLock.LockCode = "BC"; //code for bill ref.
							myLock.LockUNO = ID;
							myLock.Releaselock();
						}
						return false;
					}
				}
            
				return true;

			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
				return false;
			}
		}

		/// <summary>
		/// this function will check whether the client is already locked by the same user
		/// and return FALSE if so, otherwise TRUE.
		/// </summary>
		public bool SetAllocLock()
		{
			try
			{	
				bool blnRetValue;

				UserLock myLock = new UserLock();
				myLock.Connection = this.Connection;
				myLock.UserID = intUserID;

				// This only checks and inserts no lock; a true result from
				// CheckIfItemAlreadyLockedBySameUser becomes false here with ErrorMsg set, and any
				// exception also returns false.
				myLock.LockCode = "CA"; //code for Client Accounting lock.
				myLock.LockUNO = intClientID;  //contains unique no. of table.
				blnRetValue = myLock.CheckIfItemAlreadyLockedBySameUser();
            
				if(blnRetValue)
				{
					ErrorMsg = myLock.ErrorMsg + "this Client";
					return false;
				}
            
				return true;

			}
			catch(Exception Ex)
			{
				ErrorMsg = Ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// this function will release the lock and return TRUE if its possible
		/// otherwise returns FALSE.
		/// </summary>
		public bool ReleaseLock()
		{
			try
			{
				bool blnRetValue;
				UserLock myLock = new UserLock();
				myLock.Connection = this.Connection;
				myLock.UserID = UserID;
            
				try
				{
					// Locks are released bill first, then client; a failed or throwing bill
					// release returns false before the client release is tried, so the client lock
					// stays in place.
					myLock.LockCode = "BC"; //code for bill ref.
					myLock.LockUNO = ID;
					blnRetValue = myLock.Releaselock();
					if(!blnRetValue)
					{
						ErrorMsg = myLock.ErrorMsg + "this Sales Credit Note";
						return false;
					}
				}
				catch
				{
					return false;
				}

				try
				{
					myLock.LockCode = "CA"; //code for Client Accounting lock.
					myLock.LockUNO = intClientID;  //contains unique no. of table.
					blnRetValue = myLock.Releaselock();
				
					if(!blnRetValue)
					{
						ErrorMsg = myLock.ErrorMsg + "this Client";
						return false;

					}
				}
				catch
				{
					return false;
				}
            
				return true;

			}
			catch(Exception e)
			{
				ErrorMsg = e.ToString();
				return false;
			}
		}


		/// <summary>
		/// Zero amounts are skipped; otherwise the amount goes unchanged to
		/// Functions.UpdateClientFeesBalance on SQLTran, while UpdateClientFeesBalance(double)
		/// below sends its negation for intClientID, so UpdateClientFeesBalance(200) passes -200.
		/// </summary>
		public void ReverseClientFeesBalance(int intclient, double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand SQLCmd = new SqlCommand("", this.Connection);
				SQLCmd.Transaction = SQLTran;
				Functions.UpdateClientFeesBalance(SQLCmd, intclient, dblAmount);
			}
		}

		public void UpdateClientFeesBalance(double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand SQLCmd = new SqlCommand("", this.Connection);
				SQLCmd.Transaction = SQLTran;
				Functions.UpdateClientFeesBalance(SQLCmd, intClientID, -dblAmount);
			}
		}

		/// <summary>
		/// Follows the same pattern for jobs: the reverse form passes the amount as given, and
		/// UpdateJobFeesBalance(int, double) below passes its negation.
		/// </summary>
		public void ReverseJobFeesBalance(int JID, double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand SQLCmd = new SqlCommand("", this.Connection);
				SQLCmd.Transaction = SQLTran;
				Functions.UpdateJobFeesBalance(SQLCmd, JID, dblAmount);
			}
		}

		public void UpdateJobFeesBalance(int JID, double dblAmount)
		{
			if (dblAmount != 0)
			{
				SqlCommand SQLCmd = new SqlCommand("", this.Connection);
				SQLCmd.Transaction = SQLTran;
				Functions.UpdateJobFeesBalance(SQLCmd, JID, -dblAmount);
			}
		}

		/// <summary>
		/// Sums this note's 'Bills Raised' WIP gross amounts per parent client and sends each total
		/// negated, so a client total of 500 is passed as -500. The rows are buffered before the
		/// per-client calls because the reader must be closed first. Any exception closes the
		/// reader, disposes the command and is rethrown to the caller.
		/// </summary>
		public void ReverseClientFeesBalance()
		{
			if (intID > 0)
			{
				SqlCommand SQLCmd = null;
				SqlDataReader SQLReader = null;
				try
				{
					string SQLExec = "Select PARENTCLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	WIP Where TranType='Sales Credit Note' ";
					SQLExec += " AND TranSubType='Bills Raised' And JournalID = @JournalID GROUP BY PARENTCLIENTID";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					double dblAmount = 0;
					int intclient = 0;
					DataTable dtTemp = new DataTable();
					dtTemp.Columns.Add("CLIENTID", Type.GetType("System.Int32"));
					dtTemp.Columns.Add("GROSSAMOUNT", Type.GetType("System.Decimal"));

					while (SQLReader.Read())
					{
						intclient = int.Parse(SQLReader["PARENTCLIENTID"].ToString());
						dblAmount = double.Parse(SQLReader["GROSSAMT"].ToString());
                        dtTemp.Rows.Add(new object[] { intclient, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					foreach (DataRow drRow in dtTemp.Rows)
					{
                        ReverseClientFeesBalance(int.Parse(drRow["CLIENTID"].ToString()), -double.Parse(drRow["GROSSAMOUNT"].ToString()));
					}
					dtTemp.Dispose();
				}
				catch
				{
					if (SQLReader != null) SQLReader.Close();
					SQLCmd.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Unlike the client version, this works per WIP row rather than grouping, so a job with
		/// two rows gets two calls; a GROSSAMOUNT of 300 reaches Functions.UpdateJobFeesBalance as
		/// -300.
		/// </summary>
		public void ReverseJobFeesBalance()
		{
			if (intID > 0)
			{
				SqlCommand SQLCmd = null;
				SqlDataReader SQLReader = null;
				try
				{
					string SQLExec = "Select JOBID, GROSSAMOUNT From WIP Where TranType='Sales Credit Note' And ";
					SQLExec += "TranSubType='Bills Raised' And JournalID = @JournalID";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					DataTable dtTemp = new DataTable();
					dtTemp.Columns.Add("JOBID", Type.GetType("System.Int32"));
					dtTemp.Columns.Add("GROSSAMOUNT", Type.GetType("System.Decimal"));

					while (SQLReader.Read())
					{
						int jid = int.Parse(SQLReader["JOBID"].ToString());
						double dblAmount = double.Parse(SQLReader["GROSSAMOUNT"].ToString());
                        dtTemp.Rows.Add(new object[] { jid, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					foreach (DataRow drRow in dtTemp.Rows)
					{
						ReverseJobFeesBalance(int.Parse(drRow["JOBID"].ToString()), -double.Parse(drRow["GROSSAMOUNT"].ToString()));
					}
					dtTemp.Dispose();
				}
				catch
				{
					if (SQLReader != null) SQLReader.Close();
					SQLCmd.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Runs the same query as ReverseClientFeesBalance(), but each total is passed without
		/// negation through ReverseClientFeesBalance(int, double), so a total of 500 reaches
		/// Functions.UpdateClientFeesBalance as +500, the opposite sign of the reverse path.
		/// </summary>
		public void UpdateClientFeesBalance()
		{
			if (intID > 0)
			{
				SqlCommand SQLCmd = null;
				SqlDataReader SQLReader = null;
				try
				{
					string SQLExec = "Select PARENTCLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	WIP Where TranType='Sales Credit Note' ";
					SQLExec += " AND TranSubType='Bills Raised' And JournalID = @JournalID GROUP BY PARENTCLIENTID";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					double dblAmount = 0;
					int intclient = 0;
					DataTable dtTemp = new DataTable();
					dtTemp.Columns.Add("CLIENTID", Type.GetType("System.Int32"));
					dtTemp.Columns.Add("GROSSAMOUNT", Type.GetType("System.Decimal"));

					while (SQLReader.Read())
					{
						intclient = int.Parse(SQLReader["PARENTCLIENTID"].ToString());
						dblAmount = double.Parse(SQLReader["GROSSAMT"].ToString());
                        dtTemp.Rows.Add(new object[] { intclient, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					foreach (DataRow drRow in dtTemp.Rows)
					{
                        ReverseClientFeesBalance(int.Parse(drRow["CLIENTID"].ToString()), double.Parse(drRow["GROSSAMOUNT"].ToString()));
					}
					dtTemp.Dispose();
				}
				catch
				{
					if (SQLReader != null) SQLReader.Close();
					SQLCmd.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Negates the amount before calling UpdateJobFeesBalance(int, double), which negates it
		/// again, so a GROSSAMOUNT of 300 reaches Functions.UpdateJobFeesBalance as +300 while the
		/// reverse path sends -300.
		/// </summary>
		public void UpdateJobFeesBalance()
		{
			if (intID > 0)
			{
				SqlCommand SQLCmd = null;
				SqlDataReader SQLReader = null;
				try
				{
					string SQLExec = "Select JOBID, GROSSAMOUNT From WIP Where TranType='Sales Credit Note' And ";
					SQLExec += "TranSubType='Bills Raised' And JournalID = @JournalID";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					DataTable dtTemp = new DataTable();
					dtTemp.Columns.Add("JOBID", Type.GetType("System.Int32"));
					dtTemp.Columns.Add("GROSSAMOUNT", Type.GetType("System.Decimal"));

					while (SQLReader.Read())
					{
						int jid = int.Parse(SQLReader["JOBID"].ToString());
						double dblAmount = double.Parse(SQLReader["GROSSAMOUNT"].ToString());
                        dtTemp.Rows.Add(new object[] { jid, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					foreach (DataRow drRow in dtTemp.Rows)
					{
						UpdateJobFeesBalance(int.Parse(drRow["JOBID"].ToString()), -double.Parse(drRow["GROSSAMOUNT"].ToString()));
					}
					dtTemp.Dispose();
				}
				catch
				{
					if (SQLReader != null) SQLReader.Close();
					SQLCmd.Dispose();
					throw;
				}
			}
		}

		/// <summary>
		/// Builds one list of per-client amounts from two queries, the negated sum of 'WIP Billed'
		/// rows and the plain sum of 'Accrued WIP' rows, then passes each to
		/// ReverseClientWIPBalance(int, double), negated when Reverse is true. A client that
		/// appears in both queries gets two rows and two calls. For example, 'WIP Billed' rows
		/// netting -400 give 400, and with Reverse true the call receives -400.
		/// </summary>
		public void ReverseClientWIPBalance(bool Reverse)
		{
			if (intID > 0)
			{
				SqlCommand SQLCmd = null;
				SqlDataReader SQLReader = null;
				try
				{
					DataTable dtTemp = new DataTable();
					dtTemp.Columns.Add("CLIENTID", Type.GetType("System.Int32"));
					dtTemp.Columns.Add("NETAMOUNT", Type.GetType("System.Decimal"));
					double dblAmount = 0;
					int intclient = 0;
					string SQLExec = "";
					SQLExec = "Select CLIENTID, SUM(-NETAMOUNT) AS TOTALLOC ";
					SQLExec += "From WIP Where TranType='Sales Credit Note' And TranSubType IN('WIP Billed') ";
					SQLExec += "And JOURNALID = @JournalID GROUP BY CLIENTID ";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					while (SQLReader.Read())
					{
						intclient = int.Parse(SQLReader["CLIENTID"].ToString());
						dblAmount = System.Convert.ToDouble(SQLReader["TOTALLOC"].ToString());
                        dtTemp.Rows.Add(new object[] { intclient, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					// accrued work in progress: the total allocation amount is added to the wip analysis a second time
					SQLCmd.Parameters.Clear();
					SQLExec = "Select CLIENTID, SUM(NETAMOUNT) AS TOTALLOC ";
					SQLExec += "From WIP Where TranType='Sales Credit Note' And TranSubType IN('Accrued WIP') ";
					SQLExec += "And JOURNALID = @JournalID GROUP BY CLIENTID ";

					SQLCmd = new SqlCommand(SQLExec, this.Connection);
					SQLCmd.Transaction = SQLTran;
					SQLCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					SQLCmd.Parameters["@JournalID"].Value = intID;

					SQLReader = SQLCmd.ExecuteReader();
					while (SQLReader.Read())
					{
						intclient = int.Parse(SQLReader["CLIENTID"].ToString());
						dblAmount = System.Convert.ToDouble(SQLReader["TOTALLOC"].ToString());
                        dtTemp.Rows.Add(new object[] { intclient, dblAmount });
					}
					SQLReader.Close();
					SQLCmd.Dispose();

					// All rows are collected before any call, since both readers have to be closed
					// before further commands run on the shared connection.
					foreach (DataRow drRow in dtTemp.Rows)
					{
						if (Reverse)
							ReverseClientWIPBalance(int.Parse(drRow["CLIENTID"].ToString()), -double.Parse(drRow["NETAMOUNT"].ToString()));
						else
							ReverseClientWIPBalance(int.Parse(drRow["CLIENTID"].ToString()), double.Parse(drRow["NETAMOUNT"].ToString()));
					}
					dtTemp.Dispose();
				}
				catch
				{
					// Cleans up and rethrows, so the caller decides what happens to SQLTran.
					if (SQLReader != null) SQLReader.Close();
					SQLCmd.Dispose();
					throw;
				}
			}
		}
	}
}
