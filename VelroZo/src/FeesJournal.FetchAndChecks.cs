/*
 * Reads a journal's master control row into the object's fields, looks up default VAT and nominal
 * analysis values, checks document numbers and allocations, and writes allocation changes back to
 * JOURNAL and WIP rows. Every query method shares the Connection field and opens it only when it
 * is closed. A SqlException is handled by storing its text in ErrorMsg and returning a failure
 * value instead of throwing. The lookup methods run outside any transaction, while the update
 * methods bind their commands to SQLTran so that their writes commit or roll back together with
 * the caller's. Shared fields tie the calls together: ClientID and JobID must hold the target
 * client and job before the default lookups run, VATID must be set before SetVATCodeRate, and ID
 * must be loaded before IsFeesEditable or the balance updates. strFromPosting switches several
 * methods between the fees journal and currency adjustment variants.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class FeesJournal
	{
		/// <summary>
		/// Loads the master control row whose TRANID equals TranID into the object's fields and
		/// returns true, or returns false with ErrorMsg set on a SqlException. Numeric columns read
		/// with int.Parse or double.Parse must be non-null, because DBNull becomes an empty string
		/// that those parses reject with a FormatException, which is not caught here.
		/// </summary>
		public Boolean FetchData()
		{
			SqlDataReader ProfitDataReader = null;
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			string sSqlString;
			sSqlString = "SELECT J.ID, J.TRANID, J.DOCNO, J.REFNO, J.TRANDATE, J.PERIODNO, PD.PERIODDESC,";
			sSqlString += "J.TRANTYPE, J.TRANSUBTYPE, J.CLIENTID, J.JOBID, J.NOMINALID,";
			sSqlString += "J.ANALYSISID, J.DEBIT, J.CREDIT, J.NETAMOUNT, J.VATAMOUNT,";
			sSqlString += "J.GROSSAMOUNT, J.NARRATION, J.PURPOSE, J.ALLOCAMOUNT,";
			sSqlString += "J.CREATEDON, J.CREATEDBY, V.CODE AS VATCODE,";
			sSqlString += "V.RATE AS VATRATE, J.YEARFLAG,J.CONVERSIONRATE, ";
            sSqlString += "J.CONVDEBIT, J.CONVCREDIT,J.CONVNETAMOUNT,J.CONVVATAMOUNT,";
            sSqlString += "J.CONVGROSSAMOUNT, J.CONVGROSSAMOUNT1 ";
			sSqlString += "FROM JOURNAL J ";
			sSqlString += "LEFT JOIN VATRATE V ON (J.VATID = V.ID) ";
			sSqlString += "LEFT JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO ";
            // strFromPosting decides which transaction type is fetched; any value other than
            // "Currency Adjustment" reads a fees journal.
            if (strFromPosting == "Currency Adjustment")
                sSqlString += "WHERE J.TRANID=@TRANID AND J.TRANTYPE='Currency Adjustment' ";
            else
                sSqlString += "WHERE J.TRANID=@TRANID AND J.TRANTYPE='Fees Journal' ";
			// Only master control rows for this TRANID reach the loop below.
			sSqlString += "AND J.TRANSUBTYPE = 'Master Control' ";
			
			// The connection is opened only when closed, but it is closed again at the end on both
			// the success and the SqlException path, whatever its state on entry.
			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				FetchCommand.Parameters["@TRANID"].Value = TranID;
				ProfitDataReader = FetchCommand.ExecuteReader();
				while (ProfitDataReader.Read())
				{
					
					// Each matching row overwrites the fields, so when several rows match, the
					// last one read wins.
					if (ProfitDataReader["TranSubType"].ToString() == "Master Control")
					{
						ID = int.Parse(ProfitDataReader["ID"].ToString());
						ClientID = int.Parse(ProfitDataReader["ClientID"].ToString());
						JobID = int.Parse(ProfitDataReader["JobID"].ToString());
						TranType = "Fees Journal";
						AnalysisID = int.Parse(ProfitDataReader["ANALYSISID"].ToString());
						VATAmount = double.Parse(ProfitDataReader["VATAmount"].ToString());
						// VATCode and VATRate come from a LEFT JOIN and are null when the journal
						// has no matching VATRATE row; in that case the fields keep their previous
						// values.
						if (ProfitDataReader["VATCode"] != DBNull.Value)
							VATCode = ProfitDataReader["VATCode"].ToString();
						if (ProfitDataReader["VATRate"] != DBNull.Value)
							VATRate = double.Parse(ProfitDataReader["VATRate"].ToString());
						DocNo = ProfitDataReader["DocNo"].ToString();
                        RefNo = ProfitDataReader["REFNO"].ToString();
						Narration = ProfitDataReader["Narration"].ToString();
						// A null TRANDATE yields DateTime.MinValue, which is what
						// Convert.ToDateTime returns for null.
						if ( ProfitDataReader["TranDate"] == DBNull.Value )
							TranDate = Convert.ToDateTime(null);
						else
							TranDate = Convert.ToDateTime(ProfitDataReader["TranDate"]);
                        ConversionRate = double.Parse(ProfitDataReader["CONVERSIONRATE"].ToString());
						PeriodNo = Convert.ToInt32(ProfitDataReader["PeriodNo"]);
						// YearFlag "C" marks the current year: period 9999 is shown as "Future
						// Period", and other periods use PERIODDESC from the PERIODSDATE join. Any
						// other flag, including null, counts as the previous year and sets
						// strYearFlag to "L".
						if (Convert.ToString(ProfitDataReader["YearFlag"]) == "C")
						{
							if (PeriodNo == 9999)
								PeriodDesc = "Future Period";
							else
								PeriodDesc = Convert.ToString(ProfitDataReader["PeriodDesc"]);
							strYearFlag = "C";
						}
						else
						{
							PeriodDesc = "Previous Year";
							strYearFlag = "L";
						}
						
						dblAllocAmount = Convert.ToDouble(ProfitDataReader["ALLOCAMOUNT"].ToString());
						GrossAmount = double.Parse(ProfitDataReader["GROSSAMOUNT"].ToString());
						NetAmount = double.Parse(ProfitDataReader["NETAMOUNT"].ToString());
						CreatedBy = int.Parse(ProfitDataReader["CREATEDBY"].ToString());
						CreatedOn = DateTime.Parse(ProfitDataReader["CREATEDON"].ToString());
                        ConvDebit = SetDoubleValue(ProfitDataReader["CONVDEBIT"].ToString());
                        ConvCredit = SetDoubleValue(ProfitDataReader["CONVCREDIT"].ToString());
                        ConvNetAmount = SetDoubleValue(ProfitDataReader["CONVNETAMOUNT"].ToString());
                        ConvVATAmount = SetDoubleValue(ProfitDataReader["CONVVATAMOUNT"].ToString());
                        ConvGrossAmount = SetDoubleValue(ProfitDataReader["CONVGROSSAMOUNT"].ToString());
                        ConvGrossAmount1 = SetDoubleValue(ProfitDataReader["CONVGROSSAMOUNT1"].ToString());
					}
					else if ((ProfitDataReader["TranSubType"].ToString() == "Analysis") && (int.Parse(ProfitDataReader["NOMINALID"].ToString()) == VATControlID))
					{
						VATAmount += double.Parse(ProfitDataReader["VATAmount"].ToString());
						VATID = int.Parse(ProfitDataReader["VATID"].ToString());
						VATCode = ProfitDataReader["VATCode"].ToString();
						VATRate = double.Parse(ProfitDataReader["VATRate"].ToString());
					}
					// Opening-balance purpose codes without VAT are turned into display labels;
					// any other value is copied as it is, with null becoming an empty string
					// through Convert.ToString.
					if ( Convert.ToString(ProfitDataReader["Purpose"]) == "OpBal(Dr)NoVAT" )
						Purpose = "Op. Bal (Dr.) without VAT";
					else if ( Convert.ToString(ProfitDataReader["Purpose"]) == "OpBal(Cr)NoVAT" )
						Purpose = "Op. Bal (Cr.) without VAT";
					else
						Purpose = Convert.ToString(ProfitDataReader["Purpose"]);
				}
                // Cleanup happens before GetJournalAllocAmount is called. Allocation data is
                // loaded only for fees journals, so for a currency adjustment
                // JournalAllocDataTable keeps its previous contents.
                ProfitDataReader.Close();
                FetchCommand.Dispose();
                FetchCommand = null;
                Connection.Close();
                if (strFromPosting != "Currency Adjustment")
                    JournalAllocDataTable = GetJournalAllocAmount();
					System.Windows.Forms.Cursor.Current = Cursors.Default;
				return true;
			}
			catch (SqlException se)
			{
                // The reader is null when ExecuteReader itself failed, hence the null check before
                // closing it.
                ErrorMsg = se.ToString();
                if (ProfitDataReader != null)
                    ProfitDataReader.Close();
                FetchCommand.Dispose();
                FetchCommand = null;
                Connection.Close();
				return false;
			}
		}
		
		/// <summary>
		/// Finds the VATRATE row matching the current VATCode and VATRate and stores its ID in
		/// VATID. The comparison is exact equality, so VATRate must equal the stored RATE
		/// precisely. If several rows match, the last one read wins; if none match, VATID is left
		/// unchanged.
		/// </summary>
		public void GetVATID()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			string sSqlString;
			sSqlString = "";
			sSqlString = "SELECT ID FROM VATRATE WHERE RATE=@RATE AND CODE=@CODE";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{

				FetchCommand.Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
				FetchCommand.Parameters.Add(new SqlParameter("@RATE", SqlDbType.Decimal));
				FetchCommand.Parameters["@CODE"].Value = VATCode;
				FetchCommand.Parameters["@RATE"].Value = VATRate;
				ProfitDataReader = FetchCommand.ExecuteReader();
				while (ProfitDataReader.Read())
				{
					VATID = int.Parse(ProfitDataReader["ID"].ToString() ); 
				}
				
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
			catch (SqlException se)
			{
				ProfitDataReader.Close();
                FetchCommand.Dispose();
                ErrorMsg = se.ToString();
			}
		}

		/// <summary>
		/// Returns the nominal analysis ID to use by default for ClientID, or for JobID when
		/// ClientJobType is "Job", and also stores it in AnalysisID. The client's NOMINALID is read
		/// first and kept aside, and a job value replaces it only when the job lookup yields a
		/// positive ID. The inner joins with NOMINALANALYSIS mean that a NOMINALID with no matching
		/// analysis row contributes nothing. The method returns 0 when neither lookup gives a value
		/// or when a SqlException occurs.
		/// </summary>
		public Int32 GetDefaultAnalysis(string ClientJobType)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Int32 intNomAnal = 0;
			string sSqlString;
			sSqlString = "";
			AnalysisID = 0;

			sSqlString = "SELECT C.NOMINALID, NA.CODE FROM CLIENT C, NOMINALANALYSIS NA WHERE NA.ID=C.NOMINALID AND C.ID=@ID";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				FetchCommand.Parameters["@ID"].Value = ClientID;
				ProfitDataReader = FetchCommand.ExecuteReader();
				AnalysisID = 0;
				while (ProfitDataReader.Read())
				{
					intNomAnal = int.Parse(ProfitDataReader["NOMINALID"].ToString()); 
				}
				ProfitDataReader.Close();

				// Any other ClientJobType skips the job query, so the client's value is used. The
				// same command is reused, and its parameters are cleared because the job query
				// names different ones.
				if (ClientJobType == "Job")
				{
					sSqlString = "SELECT J.NOMINALID, NA.CODE FROM JOB J, NOMINALANALYSIS NA WHERE NA.ID=J.NOMINALID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";
					FetchCommand.CommandText = sSqlString;
					FetchCommand.Parameters.Clear();
					FetchCommand.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					FetchCommand.Parameters["@CLIENTID"].Value = ClientID;
					FetchCommand.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					FetchCommand.Parameters["@JOBID"].Value = JobID;
					ProfitDataReader = FetchCommand.ExecuteReader();
					while (ProfitDataReader.Read())
					{
						AnalysisID = int.Parse(ProfitDataReader["NOMINALID"].ToString()); 
					}
					ProfitDataReader.Close();
				}

				// Example: a client NOMINALID of 12 with no job row leaves AnalysisID at 0 here,
				// so 12 is returned; a job NOMINALID of 30 would be returned instead.
				if (AnalysisID <= 0)
				{
					AnalysisID = intNomAnal;
				}

				System.Windows.Forms.Cursor.Current = Cursors.Default;
                FetchCommand.Dispose();
				return AnalysisID;
			}
			catch (SqlException se)
			{
				if (ProfitDataReader != null)
					ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
				return 0;
			}
		}

		/// <summary>
		/// Returns the VAT ID to use by default for the client, or for the job when ClientJobType
		/// is "Job". VATID, VATCode and VATRate are set together, so the three describe the same
		/// VATRATE row. They are cleared on entry, so when nothing is found the result is VATID 0,
		/// an empty VATCode and a VATRate of 0.
		/// </summary>
		public Int32 GetDefaultVAT(string ClientJobType)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Int32 intVatID = 0;
			string strCode = "";
			double dblRate = 0.0;
			string sSqlString;
			sSqlString = "";
			VATID = 0;
			VATCode = "";
			VATRate = 0.0;
			
			sSqlString = "SELECT C.VATID, VR.CODE, VR.RATE FROM CLIENT C, VATRATE VR WHERE VR.ID=C.VATID AND C.ID=@ID";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				FetchCommand.Parameters["@ID"].Value = ClientID;
				ProfitDataReader = FetchCommand.ExecuteReader();
				VATID = 0;
				while (ProfitDataReader.Read())
				{
					// The client values go into locals rather than into the fields, so the job
					// query can overwrite the fields while the client values remain available as
					// the fallback.
					intVatID = int.Parse(ProfitDataReader["VATID"].ToString()); 
					strCode = ProfitDataReader["CODE"].ToString().Trim();
					dblRate = double.Parse(ProfitDataReader["RATE"].ToString().Trim());
				}
				ProfitDataReader.Close();

				if (ClientJobType == "Job")
				{
					sSqlString = "SELECT J.VATID, VR.CODE, VR.RATE FROM JOB J, VATRATE VR WHERE VR.ID=J.VATID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";
					FetchCommand.CommandText = sSqlString;
					FetchCommand.Parameters.Clear();
					FetchCommand.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					FetchCommand.Parameters["@CLIENTID"].Value = ClientID;
					FetchCommand.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					FetchCommand.Parameters["@JOBID"].Value = JobID;
					ProfitDataReader = FetchCommand.ExecuteReader();
					while (ProfitDataReader.Read())
					{
						VATID = int.Parse(ProfitDataReader["VATID"].ToString()); 
						VATCode = ProfitDataReader["CODE"].ToString().Trim();
						VATRate = double.Parse(ProfitDataReader["RATE"].ToString().Trim());
					}
					ProfitDataReader.Close();
				}

				// Example: client VAT ID 4 with rate 20 and no job row leaves VATID at 0, so 4,
				// its code and 20 are copied in; a job row with VAT ID 7 keeps 7 together with
				// that row's own code and rate.
				if (VATID <= 0)
				{
					VATID = intVatID;
					VATCode = strCode;
					VATRate = dblRate;
				}

				System.Windows.Forms.Cursor.Current = Cursors.Default;
                FetchCommand.Dispose();
				return VATID;
			}
			catch (SqlException se)
			{
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
				return 0;
			}
		}

		/// <summary>
		/// Fills VATCode and VATRate from the VATRATE row whose ID is the current VATID. When no
		/// row matches, VATCode and VATRate keep their previous values; on a SqlException ErrorMsg
		/// is set.
		/// </summary>
		public void SetVATCodeRate()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			string sSqlString;
			sSqlString = "";
			
			sSqlString = "SELECT CODE, RATE FROM VATRATE WHERE ID=@ID";
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				FetchCommand.Parameters["@ID"].Value = VATID;
				ProfitDataReader = FetchCommand.ExecuteReader();
				VATID = 0;
				while (ProfitDataReader.Read())
				{
					VATCode = ProfitDataReader["CODE"].ToString().Trim(); 
					VATRate = double.Parse(ProfitDataReader["RATE"].ToString());
				}
				ProfitDataReader.Close();
				
				System.Windows.Forms.Cursor.Current = Cursors.Default;
                FetchCommand.Dispose();
			}
			catch (SqlException se)
			{
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
			}
		}

		/// <summary>
		/// Reports whether a fees journal master control row already uses DocumentNo. In "Edit"
		/// mode no query runs and false is returned. COUNT(*) always yields exactly one row, so the
		/// loop runs once, and a count above zero means a duplicate. On a SqlException the result
		/// is false and ErrorMsg holds the error text.
		/// </summary>
		public Boolean IsBillDuplicate(string Mode, string DocumentNo)
		{
			if (Mode == "Edit")
				return false;

			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Boolean blnIsDup = false;

			string sSqlString;
			sSqlString = "";

			sSqlString = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Fees Journal' AND TRANSUBTYPE='Master Control' ";
			sSqlString += "AND DOCNO = @DOCNO";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				FetchCommand.Parameters["@DOCNO"].Value = DocumentNo;

				ProfitDataReader = FetchCommand.ExecuteReader();
				while (ProfitDataReader.Read())
				{
					if (ProfitDataReader["CNT"] != DBNull.Value)
					{
						if (int.Parse(ProfitDataReader["CNT"].ToString()) > 0)
						{
							blnIsDup = true;
							break;
						}
					}
				}
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return blnIsDup;
			}
			catch (SqlException se)
			{
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
				return false;
			}
		}

		/// <summary>
		/// Same check as IsBillDuplicate, but against currency adjustment rows. Document numbers
		/// are therefore checked separately per transaction type: the same DOCNO can exist once as
		/// a fees journal and once as a currency adjustment.
		/// </summary>
		public Boolean IsCurrAdjustDuplicate(string Mode, string DocumentNo)
		{
			if (Mode == "Edit")
				return false;

			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Boolean blnIsDup = false;

			string sSqlString;
			sSqlString = "";

			sSqlString = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Currency Adjustment' AND TRANSUBTYPE='Master Control' ";
			sSqlString += "AND DOCNO = @DOCNO";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				FetchCommand.Parameters["@DOCNO"].Value = DocumentNo;

				ProfitDataReader = FetchCommand.ExecuteReader();
				while (ProfitDataReader.Read())
				{
					if (ProfitDataReader["CNT"] != DBNull.Value)
					{
						if (int.Parse(ProfitDataReader["CNT"].ToString()) > 0)
						{
							blnIsDup = true;
							break;
						}
					}
				}
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return blnIsDup;
			}
			catch (SqlException se)
			{
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
				return false;
			}
		}

		/// <summary>
		/// Returns true when at least one ALLOCATION row has this journal's ID as ADJID with
		/// ADJTRANTYPE 'Fees Journal', and false when there are none or a SqlException occurs. ID
		/// must already be loaded, for example by FetchData.
		/// </summary>
		public Boolean IsFeesEditable()
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			string sSqlString;
			sSqlString = "";

			sSqlString = "SELECT COUNT(*) AS CNT FROM ALLOCATION WHERE ADJID=@ADJID ";
			sSqlString += "AND ADJTRANTYPE='Fees Journal'";

			if (Connection.State == ConnectionState.Closed)
			{
                Connection.Open();
			}
			SqlCommand FetchCommand = new SqlCommand(sSqlString, Connection);
			SqlDataReader ProfitDataReader = null;
			try
			{
				FetchCommand.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				FetchCommand.Parameters["@ADJID"].Value = ID;
				ProfitDataReader = FetchCommand.ExecuteReader();
				while (ProfitDataReader.Read())
				{
					if (ProfitDataReader["CNT"] != DBNull.Value)
					{
						if (int.Parse(ProfitDataReader["CNT"].ToString()) > 0)
						{
							// This early return does its own cleanup because it leaves before the
							// close steps below.
							System.Windows.Forms.Cursor.Current = Cursors.Default;
							ProfitDataReader.Close();
                            FetchCommand.Dispose();
							return true;
						}
					}
				}
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return false;
			}
			catch (SqlException se)
			{
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				ProfitDataReader.Close();
                FetchCommand.Dispose();
				ErrorMsg = se.ToString();
				return false;
			}
		}

		/// <summary>
		/// Applies the nominal analysis balance change for journal ID through
		/// Functions.UpdateNomAnalBalance with the last argument true, whereas UpdateNomAnalBal
		/// passes false. The transaction type passed follows strFromPosting. The command is
		/// attached to SQLTran, so the balance change commits or rolls back with the caller's other
		/// writes.
		/// </summary>
		public void ReverseNomAnalBal()
		{
			SqlCommand AnalCommand = new SqlCommand("", Connection);
            AnalCommand.Transaction = SQLTran;
			if (strFromPosting == "Currency Adjustment")
                Functions.UpdateNomAnalBalance(AnalCommand, ID, "Currency Adjustment", true);
			else
                Functions.UpdateNomAnalBalance(AnalCommand, ID, "Fees Journal", true);
		}

		/// <summary>
		/// Counterpart of ReverseNomAnalBal, with the same type choice and transaction but with
		/// false as the last argument.
		/// </summary>
		public void UpdateNomAnalBal()
		{
			SqlCommand AnalCommand = new SqlCommand("", Connection);
            AnalCommand.Transaction = SQLTran;
			if (strFromPosting == "Currency Adjustment")
                Functions.UpdateNomAnalBalance(AnalCommand, ID, "Currency Adjustment", false);
			else
                Functions.UpdateNomAnalBalance(AnalCommand, ID, "Fees Journal", false);
		}

		/// <summary>
		/// Carries a change in allocation onto a WIP row: the difference between the new and
		/// previous amounts is added to ALLOCAMOUNT and subtracted from BALANCE, so their sum stays
		/// the same. Example: previous 40 and new 100 give +60 to ALLOCAMOUNT and -60 to BALANCE,
		/// while a smaller new amount gives a negative difference. Only 'Bills Raised' rows of Bill
		/// or Fees Journal type are updated.
		/// </summary>
		private Boolean UpdateWIPAllocAmount(double dblAllocAmt, double dblPrevAllocAmt, int intWIPID)
		{
			// A WIP ID of 0 returns success without running any command.
			if ( intWIPID == 0 )
				return true; // No need to update WIP table

			SqlCommand AnalCommand = new SqlCommand("", Connection);
            AnalCommand.Transaction = SQLTran;
			AnalCommand.Parameters.Clear();
			try
			{
				string strSql = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, " +
					"BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND " +
					"TRANTYPE IN('Bill','Fees Journal') AND TRANSUBTYPE = 'Bills Raised'";
				AnalCommand.CommandText = strSql;
				AnalCommand.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				AnalCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				AnalCommand.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
				AnalCommand.Parameters["@ID"].Value = intWIPID;
				AnalCommand.ExecuteNonQuery();
				return true;
			}
			catch (SqlException se)
			{
				// A failed update rolls back the whole shared SQLTran before returning false, so
				// every earlier write in that transaction is undone as well, and the completed
				// transaction cannot be used again.
				ErrorMsg = se.ToString();
				SQLTran.Rollback();
				AnalCommand.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Applies the difference between the new and previous allocation to one JOURNAL row's
		/// ALLOCAMOUNT. For "Receipt" the difference is subtracted and for any other type it is
		/// added. Example: new 75 and previous 25 give 50, so a receipt row drops by 50 and any
		/// other row rises by 50.
		/// </summary>
		private Boolean UpdateJournalAllocAmount(int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, string strTranType)
		{
			SqlCommand AnalCommand = new SqlCommand("", Connection);
            AnalCommand.Transaction = SQLTran;
			AnalCommand.Parameters.Clear();
			try
			{
				string strSql = "";
				if (strTranType == "Receipt")
					strSql = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT - @ALLOCAMOUNT WHERE ID = @ID";
				else
					strSql = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT WHERE ID = @ID";
				AnalCommand.CommandText = strSql;
				AnalCommand.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				AnalCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				AnalCommand.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
				AnalCommand.Parameters["@ID"].Value = intJournalID;
				AnalCommand.ExecuteNonQuery();
				return true;
			}
			catch (SqlException se)
			{
				// As in UpdateWIPAllocAmount, an error rolls back the shared transaction before
				// returning false.
				ErrorMsg = se.ToString();
				SQLTran.Rollback();
				AnalCommand.Dispose();
				return false;
			}
		}


		/// <summary>
		/// Spreads each allocated document's allocated total across the document's 'Control' rows
		/// in proportion to their gross amounts. The documents are found through ALLOCATION rows
		/// whose ADJID is intID and whose document type is Bill or Fees Journal. All work runs on
		/// SQLTran, and a SqlException rolls the transaction back and returns false.
		/// </summary>
		public Boolean UpdateAllocatedAmtInControl()
		{
			double dblAllocAmount = 0;
			double dblTotGrossAmount = 0;
			double dblAllocPerc = 0;
			double dblAllocAmt = 0;
			double dblTotAllocAmount = 0;
			double dblCtrlGrossAmount = 0;
			Int32 intCtrlJournalID = 0;

			SqlCommand cmdAlloc = new SqlCommand("", Connection);
            cmdAlloc.Transaction = SQLTran;
			cmdAlloc.Parameters.Clear();
			try
			{
				//===== Fetch all the Journal IDs created by this Allocation....
				cmdAlloc.Parameters.Clear();
				// The IDs are first copied into a DataTable so that the reader can be closed
				// before the same command is reused for the per-document queries.
				DataTable dtbJournalIDTable = new DataTable();
				dtbJournalIDTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
				string strSql = "SELECT DISTINCT A.DOCID AS JOURNALID FROM ALLOCATION A WHERE A.ADJID = @JOURNALID " +
					"AND A.DOCTRANTYPE IN('Bill', 'Fees Journal')";
				cmdAlloc.CommandText = strSql;
				cmdAlloc.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				cmdAlloc.Parameters["@JOURNALID"].Value = intID;

				SqlDataReader AllocDataReader = null;
				AllocDataReader = cmdAlloc.ExecuteReader();
				while (AllocDataReader.Read())
				{
					DataRow dtrJournalRow = null;
					dtrJournalRow = dtbJournalIDTable.NewRow();
					dtrJournalRow["ID"] = Convert.ToInt32(AllocDataReader["JOURNALID"]);
					dtbJournalIDTable.Rows.Add(dtrJournalRow);
				}
				AllocDataReader.Close();
				
				foreach (DataRow drowJID in dtbJournalIDTable.Rows)
				{
					intCtrlJournalID = 0;
					intCtrlJournalID = Convert.ToInt32(drowJID["ID"].ToString());

					//----- FETCH ALLOCATED AMOUNT
					strSql = "SELECT SUM(ALLOCAMOUNT) AS TOTALLOC FROM JOURNAL WHERE " +
						"TRANSUBTYPE='Master Control' AND ID=@ID";
					// dblAllocAmount becomes the ALLOCAMOUNT of the document's master control row,
					// and the next query reads dblTotGrossAmount from the same ID.
					cmdAlloc.Parameters.Clear();
					cmdAlloc.CommandText = strSql;
					cmdAlloc.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmdAlloc.Parameters["@ID"].Value = intCtrlJournalID;
					AllocDataReader = null;
					AllocDataReader = cmdAlloc.ExecuteReader();
					while (AllocDataReader.Read())
					{
						dblAllocAmount = Convert.ToDouble(AllocDataReader["TOTALLOC"].ToString());
					}
					AllocDataReader.Close();
			
					//--- FETCH TOTAL GROSS AMOUNT
					cmdAlloc.Parameters.Clear();
					strSql = "SELECT SUM(GROSSAMOUNT) AS TOTGROSS FROM JOURNAL WHERE " +
						"TRANTYPE IN('Sales Invoice', 'Fees Journal') AND ID=@ID";
					cmdAlloc.Parameters.Clear();
					cmdAlloc.CommandText = strSql;
					cmdAlloc.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmdAlloc.Parameters["@ID"].Value = intCtrlJournalID;
					AllocDataReader = null;
					AllocDataReader = cmdAlloc.ExecuteReader();
					while (AllocDataReader.Read())
					{
						dblTotGrossAmount = Convert.ToDouble(AllocDataReader["TOTGROSS"].ToString());
					}
					AllocDataReader.Close();
					cmdAlloc.Parameters.Clear();

					// The ratio of allocated amount to gross amount sets each control's share. A
					// zero gross gives a ratio of 0 rather than an infinite or undefined value.
					if ( dblTotGrossAmount != 0 )
					{
						dblAllocPerc = dblAllocAmount/dblTotGrossAmount;
					}
					else
					{
						dblAllocPerc = 0;
					}

					//--- ONLY NEED CONTROLS
					DataTable dtbAllocTable = new DataTable();
					dtbAllocTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
					dtbAllocTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
					dtbAllocTable.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
					
					//--- FETCH CONTROL GROSS AMOUNTS
					strSql = "SELECT ID, GROSSAMOUNT FROM JOURNAL WHERE " +
						"TRANSUBTYPE='Control' AND TRANTYPE IN('Sales Invoice', 'Fees Journal') AND " +
						"TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";
					// Control rows are matched by the document's TRANID, so the document ID is
					// mapped to its transaction and every control line in that transaction is
					// picked up.
					cmdAlloc.Parameters.Clear();
					cmdAlloc.CommandText = strSql;
					cmdAlloc.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmdAlloc.Parameters["@ID"].Value = intCtrlJournalID;
					AllocDataReader = null;
					AllocDataReader = cmdAlloc.ExecuteReader();
					Int32 intCount = 0;
					while (AllocDataReader.Read())
					{
						// intCtrlJournalID is reused here for each control row's ID; the outer
						// loop reloads it from drowJID for the next document.
						intCtrlJournalID = Convert.ToInt32(AllocDataReader["ID"].ToString());
						dblCtrlGrossAmount = Convert.ToDouble(AllocDataReader["GROSSAMOUNT"].ToString());
						DataRow drowAlloc = dtbAllocTable.NewRow();
						drowAlloc["ID"] = intCtrlJournalID;
						drowAlloc["GrossAmount"] = dblCtrlGrossAmount;
						dblAllocAmt = Round(dblCtrlGrossAmount*dblAllocPerc, 2);
						// Each share is capped at the control's own gross amount.
						if ( dblAllocAmt > dblCtrlGrossAmount )
							dblAllocAmt = dblCtrlGrossAmount;
						drowAlloc["AllocAmount"] = dblAllocAmt;
						dtbAllocTable.Rows.Add(drowAlloc);
						intCount += 1;
					}
					AllocDataReader.Close();
					cmdAlloc.Parameters.Clear();

					Int32 i = 0;
					dblTotAllocAmount = 0;
					foreach (DataRow drowAllocTable in dtbAllocTable.Rows)
					{
						i += 1;
						intCtrlJournalID = Convert.ToInt32(drowAllocTable["ID"].ToString());
						dblAllocAmt = Convert.ToDouble(drowAllocTable["AllocAmount"].ToString());
						// The last control takes whatever remains of dblAllocAmount instead of its
						// own computed share, so the control allocations add up exactly to the
						// document's allocated total. Example: allocated 50, gross 120 and
						// controls of 30, 45 and 45 give the first two 12.5 and 18.75 (31.25 in
						// all), and the third gets 50 - 31.25 = 18.75.
						if ( intCount == i )
						{
							dblAllocAmt = dblAllocAmount - dblTotAllocAmount;
						}
						else
						{
							dblTotAllocAmount += dblAllocAmt;
						}
						// The TRANSUBTYPE filter limits the write to control rows.
						strSql = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT WHERE TRANSUBTYPE='Control' AND ID=@ID";
						cmdAlloc.Parameters.Clear();
						cmdAlloc.CommandText = strSql;
						cmdAlloc.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
						cmdAlloc.Parameters["@ID"].Value = intCtrlJournalID;
						cmdAlloc.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
						cmdAlloc.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
						cmdAlloc.ExecuteNonQuery();
					}
				}
				// True is also returned when no allocation references intID, because the loop then
				// does nothing.
				return true;
			}
			catch (SqlException se)
			{
				ErrorMsg = se.ToString();
                SQLTran.Rollback();
				cmdAlloc.Dispose();
				return false;
			}		
		}
	}
}
