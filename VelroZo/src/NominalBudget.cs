/*
 * Reads and writes budget and comparative figures per nominal analysis code in the NominalBudget
 * table, either one entry at a time from the object's properties or as a whole grid held in a
 * DataTable. The caller sets Connection and the key properties (nominal, cost centre, period,
 * practice dates or comparative year), then calls a Fetch or Save method; results come back
 * through Amount, YearToDate and ErrorMsg, or through the table. Grid fetches fill one row per
 * detail code with a balance and period amounts, and stamp each period column's caption with its
 * PeriodID. The grid saves read those captions back to know which period each column holds. Saves
 * replace rows by deleting the matching set and inserting afresh inside one transaction.
 * Comparative saves can then rebuild the Comparative column of NominalAnalysis from the summed
 * year-1 comparative entries.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
	public class NominalBudget	{
		/// <summary>
		/// When intCCID is 0, FetchBudgetData and the per-code grid queries leave out the
		/// CostCentreID filter, so they cover every cost centre; FetchComparativeData() and all
		/// saves still match or store CostCentreID 0 literally.
		/// </summary>
		private int intCompYearID, intNominalID, intCCID = 0, intPeriodID;
		private DateTime dtPracticeStartDate, dtPracticeEndDate;
		/// <summary>
		/// Set true by any fetch that meets a row with IsYearToDate 'Yes' and reset only by
		/// Initialize, so it carries over between calls; the grid saves read it to choose between
		/// one balance row per code and one row per period.
		/// </summary>
		private bool boolIsYearToDate = false;
		private double dblAmount;
		private SqlConnection sqlConn;
		/// <summary>
		/// Shared command and transaction, replaced by each call that uses them;
		/// UpdateNominalAnalysisComparative declares locals of the same names instead.
		/// </summary>
		private SqlCommand sqlComm ;
		private SqlTransaction sqlTran;
		private int intUserID = 0;
		/// <summary>
		/// Last failure message. No method clears it on success, so it is meaningful only after a
		/// call reports failure.
		/// </summary>
		private string strErrMsg ;

		public bool YearToDate {
			get {return boolIsYearToDate;}
			set {boolIsYearToDate = value;}
		}

		public int CostCentreID {
			get {return intCCID;}
			set {intCCID = value;}
		}

		public int NominalID {
			get {return intNominalID;}
			set {intNominalID = value;}
		}

		public int PeriodID {
			get {return intPeriodID;}
			set {intPeriodID = value;}
		}

		public int CompYearID {
			get {return intCompYearID;}
			set {intCompYearID = value;}
		}

		public DateTime PracticeStartDate {
			get {return dtPracticeStartDate;}
			set {dtPracticeStartDate = value;}
		}

		public DateTime PracticeEndDate {
			get {return dtPracticeEndDate;}
			set {dtPracticeEndDate = value;}
		}

		public double Amount {
			get {return dblAmount;}
			set {dblAmount = value;}
		}

		public int UserID {
			get {return intUserID;}
			set {intUserID = value;}
		}

		/// <summary>
		/// Must be set before any data method runs; every method dereferences it, and the grid and
		/// comparative-total methods also copy its ConnectionString to open extra connections of
		/// their own.
		/// </summary>
		public SqlConnection Connection {
			get {return sqlConn;}
			set {sqlConn = value;}
		}

		public string ErrorMsg {
			get {return strErrMsg;}
			set {strErrMsg = value;}
		}

		/// <summary>
		/// Starts with every ID at 0, no connection, year-to-date off and an empty error message.
		/// </summary>
		public NominalBudget(){
			Initialize();
		}

		/// <summary>
		/// The practice dates are not touched here; left unset they keep DateTime's default, which
		/// IsBlankDate reports as blank.
		/// </summary>
		private void Initialize() {
			intNominalID = 0;
			intPeriodID = 0;
			intCompYearID = 0;
            intCCID = 0;
			boolIsYearToDate = false;
			dblAmount = 0;
			sqlConn = null;
			sqlComm = null;
			sqlTran = null;
			UserID = 0;
			ErrorMsg = "";
		}

		/// <summary>
		/// Loads Amount and YearToDate for one budget entry keyed by NominalID, PeriodID, the
		/// practice dates and, when non-zero, CostCentreID. Returns false with ErrorMsg set when
		/// the code or the entry is missing or the query fails; in those cases Amount keeps its
		/// earlier value.
		/// </summary>
		public bool FetchBudgetData() {
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader dataReader = null;
			bool valid = true;
			try {
				// Closing first lets the Open below work whatever state the caller left the
				// connection in.
				if (sqlConn.State != ConnectionState.Closed) {
					sqlConn.Close();
				}
				string sqlText = "SELECT N.ID AS NomID, A.NominalID AS BudID, IsYearToDate, Amount ";
				// The budget conditions sit in the ON clause of a LEFT JOIN, so an existing
				// nominal code still yields a row when no entry matches, with BudID null; that is
				// how a missing code and a missing entry are told apart below.
				sqlText += "FROM NominalAnalysis N LEFT JOIN NominalBudget A ON ";
				sqlText += "(N.ID = A.NominalID AND A.PracticeStartDate = @PracticeStartDate ";
				sqlText += "AND A.PracticeEndDate = @PracticeEndDate AND ";
				sqlText += "A.PeriodID = @PeriodID AND A.Type = @Type ";
				if(intCCID != 0) {
					sqlText+= "AND A.CostCentreID = @CostCentreID ";
				}
				sqlText += ") WHERE N.ID = @ID ";
				sqlComm = new SqlCommand(sqlText, sqlConn) ;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				if(intCCID != 0) {
					sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				}
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters["@ID"].Value = intNominalID;
				if(intCCID != 0) {
					sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				}
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.Parameters["@Type"].Value = "Budget";
				sqlConn.Open();
				dataReader = sqlComm.ExecuteReader();
				// Only the first row is read; with no cost-centre filter several entries can
				// match, and the first one returned decides Amount.
				if (dataReader.Read()) {
					// NomID is the matched N.ID itself, so this branch is only reached when the
					// requested ID is 0 or negative and such a row exists.
					if (Convert.ToInt32(dataReader["NomID"]) <= 0) {
						strErrMsg = "Nominal Analysis Code not Found";
						valid = false;
					}
					else {
						// A null BudID means the code exists but no budget entry met the join
						// conditions.
						if (dataReader.IsDBNull(dataReader.GetOrdinal("BudID"))) {
							strErrMsg = "Budget Data not Found";
							valid = false;
						}
						else {
							// Only 'Yes' changes the flag; a 'No' entry leaves whatever value
							// YearToDate already had.
							if (dataReader["IsYearToDate"].ToString() == "Yes") {
								boolIsYearToDate = true;
							}
							// A null Amount becomes 0 through SetDoubleValue.
							dblAmount = SetDoubleValue(dataReader["Amount"]);
						}
					}
				}
				else {
					// No row at all means the ID is not in NominalAnalysis.
					strErrMsg = "Nominal Analysis Code not Found";
					valid = false;
				}
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
				valid = false;
			}
			finally {
				// The reader is closed before the connection, and the cursor is restored on every
				// path, including after a SqlException.
				if (dataReader != null) dataReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return valid; 
		}

		/// <summary>
		/// Refills the grid with one row per 'Detail' nominal code in Code, Description order. Each
		/// row is NominalID, Code, Description, then the 27 figures from the private overload, so
		/// the table needs 30 columns in that order, with columns named Balance and AmtN for every
		/// PeriodID that occurs. Errors are reported only through ErrorMsg.
		/// </summary>
		public void FetchBudgetData(DataTable dtblBudget) {
			if (sqlConn.State != ConnectionState.Closed) {
				sqlConn.Close();
			}
			// Rows are cleared before the query runs, so a failed read leaves the grid empty or
			// partly filled.
			dtblBudget.Rows.Clear();
			string sqlText = "SELECT ID AS NominalID, Code, Description ";
			sqlText += "FROM NominalAnalysis WHERE AccType = 'Detail' ";
			sqlText += "ORDER BY Code, Description";
			sqlComm = new SqlCommand(sqlText, sqlConn);
			SqlDataReader dataReader = null;
			try {
				sqlConn.Open();
				dataReader = sqlComm.ExecuteReader();
				while (dataReader.Read()) {
					// The per-code figures come from a second connection because this reader still
					// holds sqlConn, and a SqlConnection by default allows only one open reader.
					double[] dblVal = FetchBudgetData(SetIntegerValue(dataReader["NominalID"]), dtblBudget);
					// dblVal[0] lands in column 3 (the balance) and dblVal[N] in column N+3, the
					// layout SaveBudgetData(DataTable) relies on when it starts reading periods at
					// column 4.
					dtblBudget.Rows.Add(new object[] {SetIntegerValue(dataReader["NominalID"]),
								dataReader["Code"].ToString(), dataReader["Description"].ToString(),
								dblVal[0], dblVal[1], dblVal[2], dblVal[3], dblVal[4],
								dblVal[5], dblVal[6], dblVal[7], dblVal[8], dblVal[9],
								dblVal[10], dblVal[11], dblVal[12], dblVal[13],
								dblVal[14], dblVal[15], dblVal[16], dblVal[17],
								dblVal[18], dblVal[19], dblVal[20], dblVal[21], dblVal[22],
								dblVal[23], dblVal[24], dblVal[25], dblVal[26]});
				}
				dataReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
			}
		}

		/// <summary>
		/// Builds one grid row's figures for a single code. Slot 0 is the balance and slot N holds
		/// the amount of non-year-to-date period N. As a side effect, each AmtN column caption is
		/// set to that period's PeriodID.
		/// SaveBudgetData(DataTable) later reads those captions back as PeriodIDs, so the captions
		/// and values must stay in step. Example: periods 3 = 5.0 and 4 = 7.0 give [12.0, 0, 0,
		/// 5.0, 7.0, 0, ...], with Amt3 captioned "3" and Amt4 captioned "4".
		/// </summary>
		private double[] FetchBudgetData(int NominalID, DataTable dtblBudget) {
			double[] dblRetVal = new double[27];
			SqlConnection myConn = new SqlConnection(sqlConn.ConnectionString);
			// Sums amounts per PeriodID and year-to-date flag, so several rows for one period (for
			// example across cost centres when intCCID is 0) collapse into one figure.
			string sqlText = "SELECT PeriodID, IsYearToDate, SUM(Amount) AS Amount ";
			sqlText += "FROM NominalBudget WHERE NominalID = @NominalID AND ";
			sqlText += "Type = 'Budget' AND PracticeStartDate = @PracticeStartDate ";
			sqlText += "AND PracticeEndDate = @PracticeEndDate ";
			if(intCCID != 0) {
				sqlText += "AND CostCentreID = @CostCentreID ";
			}
			sqlText += "GROUP BY PeriodID, IsYearToDate";
			SqlCommand myCmd = new SqlCommand(sqlText, myConn);
			myCmd.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
			if(intCCID != 0) {
				myCmd.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
			}
			myCmd.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
			myCmd.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
			myCmd.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
			myCmd.Parameters["@NominalID"].Value = NominalID;
			if(intCCID != 0) {
				myCmd.Parameters["@CostCentreID"].Value = intCCID;
			}
			myCmd.Parameters["@Type"].Value = "Budget";
			myCmd.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
			myCmd.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
			SqlDataReader myReader = null;
			try {
				myConn.Open();
				myReader = myCmd.ExecuteReader();
				// Slot 0 is reserved for the balance; each period goes in the slot of its PeriodID.
				int i = 1;
				double dblBalance = 0;
				// A year-to-date row replaces dblBalance while period rows add to it, so the
				// balance is the year-to-date amount plus any period amounts read after it, or the
				// plain sum of periods when no year-to-date row exists.
				while (myReader.Read()) {
					if (myReader["IsYearToDate"].ToString() == "Yes") {
						dblBalance = SetDoubleValue(myReader["Amount"]);
						// The Balance caption takes the year-to-date row's PeriodID; the grid
						// saves do not read it, since they write balance rows with PeriodID 0.
						dtblBudget.Columns["Balance"].Caption = myReader["PeriodID"].ToString();
						boolIsYearToDate = true;
					}
					else {
						// PeriodID must be 1 to 26 to fit the array and name an AmtN column; 27 or
						// more throws IndexOutOfRangeException, which the SqlException handler
						// does not catch.
						i = SetIntegerValue(myReader["PeriodID"]);
						dblRetVal[i] = SetDoubleValue(myReader["Amount"]);
						dblBalance += dblRetVal[i];
						dtblBudget.Columns["Amt" + i].Caption = myReader["PeriodID"].ToString();
					}
				}
				// Slot 0 is written after the loop, so it always ends up holding the balance
				// worked out above.
				dblRetVal[0] = dblBalance;
				myReader.Close();
				myConn.Close();
				myConn.Dispose();
				myCmd.Dispose();
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
			}
			return dblRetVal;
		}

		/// <summary>
		/// Same lookup as FetchBudgetData() for Type 'Comparative', except CostCentreID is always
		/// matched, so a cost centre of 0 only finds entries stored with 0. CompYearID plays no
		/// part here; the entry is keyed by the practice dates and PeriodID.
		/// </summary>
		public bool FetchComparativeData() {
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader dataReader = null;
			bool valid = true;
			try {
				if (sqlConn.State != ConnectionState.Closed) {
					sqlConn.Close();
				}
				string sqlText = "SELECT N.ID AS NomID, A.NominalID AS BudID, IsYearToDate, Amount ";
				sqlText += "FROM NominalAnalysis N LEFT JOIN NominalBudget A ON ";
				sqlText += "(N.ID = A.NominalID AND PracticeStartDate = @PracticeStartDate ";
				sqlText += "AND PracticeEndDate = @PracticeEndDate AND ";
				sqlText += "A.PeriodID = @PeriodID AND A.Type = @Type AND A.CostCentreID = @CostCentreID) WHERE N.ID = @ID ";
				sqlComm = new SqlCommand(sqlText, sqlConn) ;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters["@ID"].Value = intNominalID;
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.Parameters["@Type"].Value = "Comparative";
				sqlConn.Open();
				dataReader = sqlComm.ExecuteReader();
				if (dataReader.Read()) {
					if (Convert.ToInt32(dataReader["NomID"]) <= 0) {
						strErrMsg = "Nominal Analysis Code not Found";
						valid = false;
					}
					else {
						if (dataReader.IsDBNull(dataReader.GetOrdinal("BudID"))) {
							strErrMsg = "Comparative Data not Found";
							valid = false;
						}
						else {
							if (dataReader["IsYearToDate"].ToString() == "Yes") {
								boolIsYearToDate = true;
							}
							dblAmount = SetDoubleValue(dataReader["Amount"]);
						}
					}
				}
				else {
					strErrMsg = "Nominal Analysis Code not Found";
					valid = false;
				}
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
				valid = false;
			}
			finally {
				if (dataReader != null) dataReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return valid; 
		}

		/// <summary>
		/// Grid fill for comparatives with the same 30-column layout as FetchBudgetData(DataTable);
		/// only the per-code figures differ.
		/// </summary>
		public void FetchComparativeData(DataTable dtblComparative) {
			if (sqlConn.State != ConnectionState.Closed) {
				sqlConn.Close();
			}
			dtblComparative.Rows.Clear();
			string sqlText = "SELECT ID AS NominalID, Code, Description ";
			sqlText += "FROM NominalAnalysis WHERE AccType = 'Detail' ";
			sqlText += "ORDER BY Code, Description";
			sqlComm = new SqlCommand(sqlText, sqlConn);
			SqlDataReader dataReader = null;
			try {
				sqlConn.Open();
				dataReader = sqlComm.ExecuteReader();
				while (dataReader.Read()) {
					double[] dblVal = FetchComparativeData(SetIntegerValue(dataReader["NominalID"]), dtblComparative);
					dtblComparative.Rows.Add(new object[] {SetIntegerValue(dataReader["NominalID"]),
								dataReader["Code"].ToString(), dataReader["Description"].ToString(),
								dblVal[0], dblVal[1], dblVal[2], dblVal[3], dblVal[4],
								dblVal[5], dblVal[6], dblVal[7], dblVal[8], dblVal[9],
								dblVal[10], dblVal[11], dblVal[12], dblVal[13],
								dblVal[14], dblVal[15], dblVal[16], dblVal[17],
								dblVal[18], dblVal[19], dblVal[20], dblVal[21], dblVal[22],
								dblVal[23], dblVal[24], dblVal[25], dblVal[26]});
				}
				dataReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
			}
		}

		/// <summary>
		/// Builds one grid row's 27 figures from comparative entries chosen by CompYearID rather
		/// than by practice dates, optionally filtered by cost centre, and captions the Balance and
		/// AmtN columns as the budget version does.
		/// </summary>
		private double[] FetchComparativeData(int NominalID, DataTable dtblComparative) {
			double[] dblRetVal = new double[27];
			SqlConnection myConn = new SqlConnection(sqlConn.ConnectionString);
			string sqlText = "SELECT PeriodID, IsYearToDate, SUM(Amount) AS Amount ";
			sqlText += "FROM NominalBudget WHERE NominalID = @NominalID AND ";
			sqlText += "Type = 'Comparative' AND CompYearID = @CompYearID ";
			if(intCCID != 0) {
				sqlText += "AND CostCentreID = @CostCentreID ";
			}
			sqlText += "GROUP BY PeriodID, IsYearToDate";
			SqlCommand myCmd = new SqlCommand(sqlText, myConn);
			myCmd.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
			if(intCCID != 0) {
				myCmd.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
			}
			myCmd.Parameters.Add(new SqlParameter("@CompYearID", SqlDbType.Int));
			myCmd.Parameters["@NominalID"].Value = NominalID;
			if(intCCID != 0) {
				myCmd.Parameters["@CostCentreID"].Value = intCCID;
			}
			myCmd.Parameters["@CompYearID"].Value = intCompYearID;
			SqlDataReader myReader = null;
			try {
				myConn.Open();
				myReader = myCmd.ExecuteReader();
				int i = 1;
				while (myReader.Read()) {
					// Slot 0 is built in place here: a year-to-date row overwrites it and each
					// period row adds to it. Example: periods 1 = 10.0 and 2 = 4.0 with no
					// year-to-date row give slot 0 = 14.0.
					if (myReader["IsYearToDate"].ToString() == "Yes") {
						dblRetVal[0] = SetDoubleValue(myReader["Amount"]);
						dtblComparative.Columns["Balance"].Caption = myReader["PeriodID"].ToString();
						boolIsYearToDate = true;
					}
					else {
						// The same 1 to 26 range for PeriodID applies as in the budget version.
						i = SetIntegerValue(myReader["PeriodID"]);
						dblRetVal[i] = SetDoubleValue(myReader["Amount"]);
						dblRetVal[0] += dblRetVal[i];
						dtblComparative.Columns["Amt" + i].Caption = myReader["PeriodID"].ToString();
					}
				}
				myReader.Close();
				myConn.Close();
				myConn.Dispose();
				myCmd.Dispose();
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
			}
			return dblRetVal;
		}

		/// <summary>
		/// Checks that NominalID names a 'Detail' code with a non-zero AccHeadID by counting
		/// matches; a count of 0 fails with the not-found message. The shared connection is closed
		/// again in finally whatever the result.
		/// </summary>
		private bool isValidNominalCode() {
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader dataReader = null;
			bool valid = true;
			try {
				if (sqlConn.State != ConnectionState.Closed) {
					sqlConn.Close();
				}
				string sqlText = "SELECT Count(ID) AS NomID ";
				sqlText += "FROM NominalAnalysis WHERE AccHeadID <> 0 AND ID = @ID AND AccType = 'Detail' ";
				sqlComm = new SqlCommand(sqlText, sqlConn) ;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intNominalID;
				sqlConn.Open();
				dataReader = sqlComm.ExecuteReader();
				if (dataReader.Read()) {
					if (Convert.ToInt32(dataReader["NomID"]) <= 0) {
						strErrMsg = "Nominal Analysis Code not Found";
						valid = false;
					}
				}
				else {
					strErrMsg = "Nominal Analysis Code not Found";
					valid = false;
				}
			}
			catch(SqlException Ex) {
				strErrMsg = Ex.Message;
				valid = false;
			}
			finally {
				if (dataReader != null) dataReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return valid; 
		}

		/// <summary>
		/// Replaces the single budget entry described by the properties. The code is checked first,
		/// then within one transaction the entry with the same code, cost centre, practice dates,
		/// period and Type 'Budget' is deleted and one new row inserted. Returns false with
		/// ErrorMsg on a failed check or SqlException, and a failed insert rolls back the delete
		/// too.
		/// </summary>
		public bool SaveBudgetData() {
			if (!isValidNominalCode()) {
				return false;
			}
			bool valid = true;
			try {
				Cursor.Current = Cursors.WaitCursor;
				// isValidNominalCode closes sqlConn in its finally, so it is normally closed here
				// and must be reopened before BeginTransaction.
				if (sqlConn.State == ConnectionState.Closed) {
					sqlConn.Open();
				}
				string sqlText = "DELETE FROM NominalBudget WHERE NominalID = @NominalID ";
				sqlText += "AND CostCentreID = @CostCentreID AND PracticeStartDate = ";
				sqlText += "@PracticeStartDate AND PracticeEndDate = @PracticeEndDate AND ";
				sqlText += "PeriodID = @PeriodID AND Type = @Type";
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand(sqlText, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters["@NominalID"].Value = intNominalID;
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters["@Type"].Value = "Budget";
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				// The command must carry the transaction before it executes, since SqlClient
				// refuses commands on a connection with a pending local transaction unless they
				// are enlisted in it.
				sqlComm.Transaction = sqlTran;
				sqlComm.ExecuteNonQuery();
				// Clearing the parameters but reusing the command keeps its Transaction, so the
				// insert runs in the same transaction as the delete.
				sqlComm.Parameters.Clear();
				sqlText = "INSERT INTO NominalBudget (CostCentreID, Type, PracticeStartDate, PracticeEndDate, ";
				sqlText += "PeriodID, NominalID, IsYearToDate, Amount, CreatedBy, CreatedOn) ";
				sqlText += "VALUES (@CostCentreID, @Type, @PracticeStartDate, @PracticeEndDate, @PeriodID,";
				sqlText += "@NominalID, @IsYearToDate, @Amount, @CreatedBy, @CreatedOn) ";
				sqlComm.CommandText = sqlText;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@IsYearToDate", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@Type"].Value = "Budget";
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@NominalID"].Value = intNominalID;
				// The flag is stored as the text 'Yes' or 'No', the same values the fetches
				// compare against.
				if (boolIsYearToDate) {
					sqlComm.Parameters["@IsYearToDate"].Value = "Yes";
				}
				else {
					sqlComm.Parameters["@IsYearToDate"].Value = "No";
				}
				sqlComm.Parameters["@Amount"].Value = dblAmount;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				// CreatedOn is the local clock time of this machine at the moment of the insert.
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException SqlEx) {
				sqlTran.Rollback();
				strErrMsg = SqlEx.Message;
				valid = false;
				Cursor.Current = Cursors.Default;
			}
			return valid;
		}

		/// <summary>
		/// Rewrites every budget entry for the practice dates and cost centre from the grid in one
		/// transaction: all such rows are deleted whatever their code or period, then rows are
		/// inserted from the grid. What each grid row produces depends on YearToDate, which the
		/// grid fetch sets when it meets a year-to-date entry.
		/// </summary>
		public bool SaveBudgetData(DataTable dtblBudget) {
			bool valid = true;
			try {
				Cursor.Current = Cursors.WaitCursor;
				if (sqlConn.State == ConnectionState.Closed) {
					sqlConn.Open();
				}
				string sqlText = "DELETE FROM NominalBudget WHERE PracticeStartDate = ";
				sqlText += "@PracticeStartDate AND PracticeEndDate = @PracticeEndDate AND ";
				sqlText += "Type = @Type AND CostCentreID = @CostCentreID ";
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand(sqlText, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				// Only Type 'Budget' is deleted, so comparative rows sharing the dates are kept.
				sqlComm.Parameters["@Type"].Value = "Budget";
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();
				sqlText = "INSERT INTO NominalBudget (CostCentreID, Type, PracticeStartDate, PracticeEndDate, ";
				sqlText += "PeriodID, NominalID, IsYearToDate, Amount, CreatedBy, CreatedOn) ";
				sqlText += "VALUES (@CostCentreID, @Type, @PracticeStartDate, @PracticeEndDate, @PeriodID,";
				sqlText += "@NominalID, @IsYearToDate, @Amount, @CreatedBy, @CreatedOn) ";
				sqlComm.CommandText = sqlText;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@IsYearToDate", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				foreach (DataRow dtRow in dtblBudget.Rows) {
					// Year-to-date mode writes one row per code with PeriodID 0 and the Balance
					// column's amount, ignoring the period columns.
					if (boolIsYearToDate) {
						sqlComm.Parameters["@CostCentreID"].Value = intCCID;
						sqlComm.Parameters["@Type"].Value = "Budget";
						sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
						sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
						sqlComm.Parameters["@PeriodID"].Value = 0;
						sqlComm.Parameters["@NominalID"].Value = SetIntegerValue(dtRow["NominalID"]);
						sqlComm.Parameters["@IsYearToDate"].Value = "Yes";
						sqlComm.Parameters["@Amount"].Value = SetDoubleValue(dtRow["Balance"]);
						sqlComm.Parameters["@CreatedBy"].Value = UserID;
						sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
						sqlComm.ExecuteNonQuery();
					}
					else {
						// Period mode walks columns from index 4 (the first period column) and
						// turns each captioned column into one row per code, zero amounts
						// included. Example: a column captioned '3' holding 5.0 for code 12
						// inserts NominalID 12, PeriodID 3, Amount 5.0, IsYearToDate 'No'. Blank
						// captions are skipped; a caption that is not a number becomes PeriodID 0
						// through SetIntegerValue.
						for (int i = 4; i <= dtblBudget.Columns.Count - 1; i++) {
							if (dtblBudget.Columns[i].Caption.Trim() != "") {
								sqlComm.Parameters["@CostCentreID"].Value = intCCID;
								sqlComm.Parameters["@Type"].Value = "Budget";
								sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
								sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
								sqlComm.Parameters["@PeriodID"].Value = SetIntegerValue(dtblBudget.Columns[i].Caption.Trim());
								sqlComm.Parameters["@NominalID"].Value = SetIntegerValue(dtRow["NominalID"]);
								sqlComm.Parameters["@IsYearToDate"].Value = "No";
								// A null or non-numeric cell is stored as 0.
								sqlComm.Parameters["@Amount"].Value = SetDoubleValue(dtRow[i]);
								sqlComm.Parameters["@CreatedBy"].Value = UserID;
								sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
								sqlComm.ExecuteNonQuery();
							}
						}
					}
				}
				// All inserts commit together; a SqlException on any of them rolls back the delete
				// as well.
				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException SqlEx) {
				if (sqlTran != null) sqlTran.Rollback();
				strErrMsg = SqlEx.Message;
				valid = false;
				Cursor.Current = Cursors.Default;
			}
			return valid;
		}

		/// <summary>
		/// Single-entry save for Type 'Comparative', matching on the same keys as SaveBudgetData()
		/// and also storing CompYearID on the new row, though the delete does not match on it.
		/// After the transaction the NominalAnalysis comparative totals are rebuilt.
		/// </summary>
		public bool SaveComparativeData() {
			if (!isValidNominalCode()) {
				return false;
			}
			bool valid = true;
			try {
				Cursor.Current = Cursors.WaitCursor;
				if (sqlConn.State == ConnectionState.Closed) {
					sqlConn.Open();
				}
				string sqlText = "DELETE FROM NominalBudget WHERE NominalID = @NominalID ";
				sqlText += "AND PracticeStartDate = @PracticeStartDate ";
				sqlText += "AND PracticeEndDate = @PracticeEndDate AND ";
				sqlText += "PeriodID = @PeriodID AND Type = @Type AND CostCentreID = @CostCentreID";
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand(sqlText, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters["@NominalID"].Value = intNominalID;
				sqlComm.Parameters["@Type"].Value = "Comparative";
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.Transaction = sqlTran;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();
				sqlText = "INSERT INTO NominalBudget (CostCentreID, Type, PracticeStartDate, PracticeEndDate, ";
				sqlText += "PeriodID, NominalID, CompYearID, IsYearToDate, Amount, CreatedBy, CreatedOn) ";
				sqlText += "VALUES (@CostCentreID, @Type, @PracticeStartDate, @PracticeEndDate, @PeriodID,";
				sqlText += "@NominalID, @CompYearID, @IsYearToDate, @Amount, @CreatedBy, @CreatedOn) ";
				sqlComm.CommandText = sqlText;
				sqlComm.Parameters.Add(new SqlParameter("@CompYearID", SqlDbType.Int));
				sqlComm.Parameters["@CompYearID"].Value = intCompYearID;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@IsYearToDate", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters["@Type"].Value = "Comparative";
				sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
				sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
				sqlComm.Parameters["@PeriodID"].Value = intPeriodID;
				sqlComm.Parameters["@NominalID"].Value = intNominalID;
				if (boolIsYearToDate) {
					sqlComm.Parameters["@IsYearToDate"].Value = "Yes";
				}
				else {
					sqlComm.Parameters["@IsYearToDate"].Value = "No";
				}
				sqlComm.Parameters["@Amount"].Value = dblAmount;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException SqlEx) {
				sqlTran.Rollback();
				strErrMsg = SqlEx.Message;
				valid = false;
				Cursor.Current = Cursors.Default;
			}
			// Runs after a rollback as well as after a commit, so the totals reflect whatever the
			// table holds at this point; only a failed code check skips it.
			UpdateNominalAnalysisComparative();
			return valid;
		}

		/// <summary>
		/// Rewrites every comparative entry for the cost centre and comparative year from the grid
		/// in one transaction. Rows are built as in SaveBudgetData(DataTable), except that
		/// CompYearID is stored and unset practice dates are stored as NULL. Returns nothing;
		/// failures show only in ErrorMsg.
		/// </summary>
		public void SaveComparativeData(DataTable dtblComparative) {
			try {
				Cursor.Current = Cursors.WaitCursor;
				if (sqlConn.State == ConnectionState.Closed) {
					sqlConn.Open();
				}
				string sqlText = "";
				// Deletes by cost centre, comparative year and Type, so entries with any practice
				// dates or period are removed.
				sqlText = "DELETE FROM NominalBudget WHERE CostCentreID = @CostCentreID AND ";
				sqlText += "CompYearID = @CompYearID AND Type = @Type";
				sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand(sqlText, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters["@CostCentreID"].Value = intCCID;
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters["@Type"].Value = "Comparative";
				sqlComm.Parameters.Add(new SqlParameter("@CompYearID", SqlDbType.Int));
				sqlComm.Parameters["@CompYearID"].Value = intCompYearID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();
                sqlText = "INSERT INTO NominalBudget (CostCentreID, Type, PracticeStartDate, PracticeEndDate, ";
				sqlText += "PeriodID, NominalID, CompYearID, IsYearToDate, Amount, CreatedBy, CreatedOn) ";
				sqlText += "VALUES (@CostCentreID, @Type, @PracticeStartDate, @PracticeEndDate, @PeriodID, ";
				sqlText += "@NominalID, @CompYearID, @IsYearToDate, @Amount, @CreatedBy, @CreatedOn) ";
				sqlComm.CommandText = sqlText;
				sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeStartDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PracticeEndDate", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PeriodID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CompYearID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@IsYearToDate", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				foreach (DataRow dtRow in dtblComparative.Rows)
                    {
					if (boolIsYearToDate)
                        {
						sqlComm.Parameters["@Type"].Value = "Comparative";
						// If either practice date is unset, as judged by IsBlankDate, both date
						// columns are stored as NULL.
						if (!IsBlankDate(dtPracticeStartDate) && !IsBlankDate(dtPracticeEndDate)) {
							sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
							sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
						}
						else {
							sqlComm.Parameters["@PracticeStartDate"].Value = System.DBNull.Value;
							sqlComm.Parameters["@PracticeEndDate"].Value = System.DBNull.Value;
						}
                        sqlComm.Parameters["@CostCentreID"].Value = intCCID;
						sqlComm.Parameters["@PeriodID"].Value = 0;
						sqlComm.Parameters["@NominalID"].Value = SetIntegerValue(dtRow["NominalID"]);
						sqlComm.Parameters["@CompYearID"].Value = intCompYearID;
						sqlComm.Parameters["@IsYearToDate"].Value = "Yes";
						sqlComm.Parameters["@Amount"].Value = SetDoubleValue(dtRow["Balance"]);
						sqlComm.Parameters["@CreatedBy"].Value = UserID;
						sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
						sqlComm.ExecuteNonQuery();
					}
					else {
                        for (int i = 4; i <= dtblComparative.Columns.Count - 1; i++)
                        {
							if (dtblComparative.Columns[i].Caption.Trim() != "")
                            {
								sqlComm.Parameters["@Type"].Value = "Comparative";
								if (!IsBlankDate(dtPracticeStartDate) && !IsBlankDate(dtPracticeEndDate)) {
									sqlComm.Parameters["@PracticeStartDate"].Value = dtPracticeStartDate;
									sqlComm.Parameters["@PracticeEndDate"].Value = dtPracticeEndDate;
								}
								else {
									sqlComm.Parameters["@PracticeStartDate"].Value = System.DBNull.Value;
									sqlComm.Parameters["@PracticeEndDate"].Value = System.DBNull.Value;
								}
								sqlComm.Parameters["@PeriodID"].Value = SetIntegerValue(dtblComparative.Columns[i].Caption.Trim());
								sqlComm.Parameters["@CostCentreID"].Value = intCCID;
								sqlComm.Parameters["@NominalID"].Value = SetIntegerValue(dtRow["NominalID"]);
								sqlComm.Parameters["@CompYearID"].Value = intCompYearID;
								sqlComm.Parameters["@IsYearToDate"].Value = "No";
								sqlComm.Parameters["@Amount"].Value = SetDoubleValue(dtRow[i]);
								sqlComm.Parameters["@CreatedBy"].Value = UserID;
								sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
								sqlComm.ExecuteNonQuery();
							}
						}
					}
				}
                sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException SqlEx) {
				if (sqlTran != null) sqlTran.Rollback();
				strErrMsg = SqlEx.Message;
				Cursor.Current = Cursors.Default;
			}
			// Year 1 is the only year UpdateNominalAnalysisComparative sums, so saves for other
			// years skip the rebuild; the check runs whether or not the transaction committed.
			if (intCompYearID == 1)
				UpdateNominalAnalysisComparative();
		}

		private void GetDateTimeStamp(string DataType)
		{

		}

	  /// <summary>
	  /// Rebuilds NominalAnalysis.Comparative from comparative entries of CompYearID 1: every code
	  /// is first set to 0, then each code whose summed amount is non-zero gets that sum. Example:
	  /// entries of 100.0 and -40.0 for code 12 set its Comparative to 60.0, while a code whose
	  /// entries total 0 is dropped by the HAVING clause and stays 0. Its command and transaction
	  /// are locals that hide the fields of the same names.
	  /// </summary>
	  public void UpdateNominalAnalysisComparative()
	    {
            Cursor.Current = Cursors.WaitCursor;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            SqlCommand sqlComm = new SqlCommand();
            SqlTransaction sqlTran = null;
            string strSql = "";
            strSql = "select nominalid,Sum(amount) as Comp from NominalBudget ";
            strSql += "where CompYearID=1 and Type='Comparative' group by nominalid having Sum(amount)<>0";
            // Two connections from the same string: one for the adapter's read and one for the
            // updates.
            SqlConnection updateConn = new SqlConnection(sqlConn.ConnectionString);
            SqlConnection sqlConn2 = new SqlConnection(sqlConn.ConnectionString);
            DataSet myDset = new DataSet();
            SqlDataAdapter myDA = new SqlDataAdapter(strSql, sqlConn2);

            // Fill opens and closes sqlConn2 itself; it sits outside the try, so a failure here
            // reaches the caller.
            myDA.Fill(myDset);
            myDA.Dispose();

            string strSql2 = "UPDATE NominalAnalysis set Comparative=@Comparative where ID=@ID ";
            try
            {
                sqlComm.CommandText = strSql2;
                sqlComm.Connection = updateConn;

                sqlComm.Connection.Open();
                // The reset to 0 runs before BeginTransaction, so rolling back the updates below
                // does not undo it.
                sqlComm.CommandText="UPDATE NominalAnalysis set Comparative=0";
                sqlComm.ExecuteNonQuery();
                sqlComm.CommandText=strSql2;
                
                sqlTran = sqlComm.Connection.BeginTransaction();

                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Comparative", SqlDbType.Decimal));
                // i is the row count, read once; count walks rows 0 to i-1.
                for (int i = myDset.Tables[0].Rows.Count, count = 0; count <= i - 1; count++)
                {
                    sqlComm.Parameters["@ID"].Value = myDset.Tables[0].Rows[count]["nominalid"].ToString();
                    // The sum reaches the parameter through ToString and SetDoubleValue, so a
                    // value that does not parse is written as 0.
                    sqlComm.Parameters["@Comparative"].Value = SetDoubleValue(myDset.Tables[0].Rows[count]["Comp"].ToString());
                    sqlComm.ExecuteNonQuery();
                }
                sqlTran.Commit();
            }
            catch
            {
                sqlTran.Rollback();
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
            }
            finally
            {
                // This closes the shared connection, not updateConn; updateConn is released by the
                // Dispose after the block.
                sqlConn.Close();

                sqlComm.Dispose();
                sqlTran.Dispose();
            }
            updateConn.Dispose();
            sqlConn2.Dispose();

	  }

      #region Date Methods
      /// <summary>
      /// True for midnight on 1 January of year 1, the value of an unset DateTime; milliseconds are
      /// not checked.
      /// </summary>
      public static bool IsBlankDate(DateTime dt)
      {
          if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1 && dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
          {
              return true;
          }
          else
              return false;
      }
      #endregion

      #region SetValue

      private DateTime SetDateTimeValue(object Val)
        {
            DateTime RetVal = new DateTime(1, 1, 1);
            try
            {
                RetVal = Convert.ToDateTime(Val);
            }
            catch
            {
            }
            return RetVal;
        }

        /// <summary>
        /// Converts with Convert.ToInt32 and returns 0 on any failure, so DBNull, a non-numeric
        /// caption such as 'Amt3' and an out-of-range number all come back as 0; a null object also
        /// gives 0.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int RetVal = 0;
            try
            {
                RetVal = Convert.ToInt32(Val);
            }
            catch
            {
            }
            return RetVal;
        }

        /// <summary>
        /// Same rule for doubles: DBNull or text that does not parse gives 0, so a missing amount
        /// reads the same as a zero one.
        /// </summary>
        private double SetDoubleValue(object Val)
        {
            double RetVal = 0;
            try
            {
                RetVal = Convert.ToDouble(Val);
            }
            catch
            {
            }
            return RetVal;
        }

        #endregion
	}
}
