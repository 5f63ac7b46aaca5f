/*
 * Keeps accrual and prepayment postings in a Journal table. One entry is a set of rows that share
 * TranID and TranType: a main nominal row, a balance sheet row with the two nominal IDs swapped
 * and the opposite side, and, unless PracticeYrEnd is set, a Reversal pair of both, dated one day
 * later with the sides flipped again. Callers set Connection and the properties, then call
 * InsertData, UpdateData or DeleteData; each opens the connection and runs its writes and the
 * Functions.UpdateNomAnalBalance calls on one SqlCommand inside one SqlTransaction. FetchGridData
 * lists one row per entry, FetchData loads one row by ID into the fields, and GetTranID proposes
 * the next TranID. SetLock and ReleaseLock pass TranType, TranID and LastChangedBy to a UserLock,
 * and most errors land in ErrorMsg and ErrorType instead of being thrown.
 */
namespace VelroZo
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	
	/// <summary>
	/// One instance holds one entry's values in its fields; the data methods read and overwrite
	/// these fields, so the instance reflects whichever call ran last.
	/// </summary>
	public class AccrualPrepayment
	{
		/// <summary>
		/// The reader and the command are replaced by each data method and are not reused between
		/// calls.
		/// </summary>
		private SqlDataReader objReader;
		private SqlConnection objConnection;
		/// <summary>
		/// Text of the last statement built by a data method; GetTranID uses a local of the same
		/// name instead.
		/// </summary>
		private string strSQL;
		private SqlCommand objCommand;
		/// <summary>
		/// Set by InsertData, UpdateData and DeleteData; InsertData resets it to null first so that
		/// its catch block can tell whether BeginTransaction was reached.
		/// </summary>
		private SqlTransaction objTransaction;
		/// <summary>
		/// Year-1 date used as the "no date" value; AddDateParameter sends any date whose Year is 1
		/// as NULL, so fields left at dtNull reach the database as NULL.
		/// </summary>
		private DateTime dtNull;
		/// <summary>
		/// When true, InsertData writes only the two Original rows, and UpdateData deletes any
		/// third and fourth rows instead of rewriting them.
		/// </summary>
		private bool boolPracticeYrEnd;
		/// <summary>
		/// Journal row ID read by FetchData; InitDatabaseFields does not reset it, and UpdateData's
		/// local variable of the same name hides it.
		/// </summary>
		private int intID;
		private int intTranID;
		private string strTranType;
		private string strDocNO;
		private string strRefNO;
		private DateTime dtTranDate;
		private int intPeriodNo;
		private string strPeriodDesc;
		/// <summary>
		/// Goes into the main row's AnalysisID and the balance sheet row's NominalID; FetchData
		/// fills it from AnalysisID.
		/// </summary>
		private int intNominalID1;
		private string strNominalCode1;
		private string strNominalDesc1;
		/// <summary>
		/// Goes into the main row's NominalID and the balance sheet row's AnalysisID; FetchData
		/// fills it from NominalID.
		/// </summary>
		private int intNominalID2;
		private string strNominalCode2;
		private string strNominalDesc2;
		/// <summary>
		/// Written to either Debit or Credit of each row, with 0 on the other side; reads take
		/// Debit + Credit, which gives the amount back because one side is 0.
		/// </summary>
		private double dblAmount;
		private string strNarration;
		private string strHeaderNarration;
		private int intCreatedBy;
		private DateTime dtCreatedOn;
		private int intLastChangedBy;
		private DateTime dtLastChangedOn;
		/// <summary>
		/// Holds the exception text (ErrorType "System") or a validation message (ErrorType
		/// "Validation"); a successful call does not clear it, so check the bool result first.
		/// </summary>
		private string strErrMsg;
		private string strErrType;
		private int intCostCentreID;
		private string strCostCentreCode;
		private string strCostCentreDesc;
		
		/// <summary>
		/// Resets every entry field to zero, empty or dtNull, but leaves intID, the connection and
		/// the helper objects alone; FetchData calls it and then restores TranID and TranType.
		/// </summary>
		public void InitDatabaseFields()
		{
			boolPracticeYrEnd = false;
			intTranID = 0;
			strTranType = "";
			strDocNO = "";
			strRefNO = "";
			dtTranDate = dtNull;
			intPeriodNo = 0;
			strPeriodDesc = "";
			intNominalID1 = 0;
			strNominalCode1 = "";
			strNominalDesc1 = "";
			intNominalID2 = 0;
			strNominalCode2 = "";
			strNominalDesc2 = "";
			dblAmount = 0;
			strNarration = "";
			strHeaderNarration = "";
			intCreatedBy = 0;
			dtCreatedOn = dtNull;
			intLastChangedBy = 0;
			dtLastChangedOn = dtNull;
			strErrMsg = "";
			strErrType = "";
			intCostCentreID = 0;
			strCostCentreCode = "";
			strCostCentreDesc = "";

		}

		public bool PracticeYrEnd
		{
			get	{	return boolPracticeYrEnd;		}
			set	{	boolPracticeYrEnd = value;		}
		}

		public int ID
		{
			get	{	return intID;		}
			set	{	intID = value;		}
		}
		public int TranID
		{
			get	{	return intTranID;		}
			set	{	intTranID = value;		}
		}
		public string TranType
		{
			get	{	return strTranType;		}
			set	{	strTranType = value;		}
		}
		public string DocNO
		{
			get	{	return strDocNO;		}
			set	{	strDocNO = value;		}
		}
		public string RefNO
		{
			get	{	return strRefNO;		}
			set	{	strRefNO = value;		}
		}
		public DateTime TranDate
		{
			get	{	return dtTranDate;		}
			set	{	dtTranDate = value;		}
		}
		public int PeriodNo
		{
			get	{	return intPeriodNo;		}
			set	{	intPeriodNo = value;		}
		}
		public string PeriodDesc
		{
			get	{	return strPeriodDesc;		}
			set	{	strPeriodDesc = value;		}
		}
		public int NominalID1
		{
			get	{	return intNominalID1;		}
			set	{	intNominalID1 = value;		}
		}
		public string NominalCode1
		{
			get	{	return strNominalCode1;		}
			set	{	strNominalCode1 = value;		}
		}
		public string NominalDesc1
		{
			get	{	return strNominalDesc1;		}
			set	{	strNominalDesc1 = value;		}
		}
		public int NominalID2
		{
			get	{	return intNominalID2;		}
			set	{	intNominalID2 = value;		}
		}
		public string NominalCode2
		{
			get	{	return strNominalCode2;		}
			set	{	strNominalCode2 = value;		}
		}
		public string NominalDesc2
		{
			get	{	return strNominalDesc2;		}
			set	{	strNominalDesc2 = value;		}
		}
		public double Amount
		{
			get	{	return dblAmount;		}
			set	{	dblAmount = value;		}
		}
		public string Narration
		{
			get	{	return strNarration;		}
			set	{	strNarration = value;		}
		}
		public string HeaderNarration
		{
			get	{	return strHeaderNarration;		}
			set	{	strHeaderNarration = value;		}
		}
		public int CreatedBy
		{
			get	{	return intCreatedBy;		}
			set	{	intCreatedBy = value;		}
		}
		public DateTime CreatedOn
		{
			get	{	return dtCreatedOn;		}
			set	{	dtCreatedOn = value;		}
		}
		public int LastChangedBy
		{
			get	{	return intLastChangedBy;		}
			set	{	intLastChangedBy = value;		}
		}
		public DateTime LastChangedOn
		{
			get	{	return dtLastChangedOn;		}
			set	{	dtLastChangedOn = value;		}
		}
		public string ErrorMsg
		{
			get	{	return strErrMsg;		}
			set	{	strErrMsg = value;		}
		}
		public string ErrorType
		{
			get	{	return strErrType;		}
			set	{	strErrType = value;		}
		}
		public int CostCentreID
		{
			get	{	return intCostCentreID;		}
			set	{	intCostCentreID = value;		}
		}
		public string CostCentreCode
		{
			get	{	return strCostCentreCode;		}
			set	{	strCostCentreCode = value;		}
		}
		public string CostCentreDesc
		{
			get	{	return strCostCentreDesc;		}
			set	{	strCostCentreDesc = value;		}
		}
		/// <summary>
		/// Must be set before any data method runs; each of them closes this connection if needed
		/// and reopens it itself.
		/// </summary>
		public SqlConnection Connection
		{
			get {	return objConnection;	}
			set {	objConnection = value;	}
		}
		// CONSTRUCTOR
		public AccrualPrepayment()
		{
			objTransaction = null;
			dtNull = new DateTime(1, 1, 1);
			intTranID = 0;
			// InitDatabaseFields copies dtNull into the date fields, so every date starts at the
			// year-1 value that is stored as NULL.
			InitDatabaseFields();	
		}		
		// *********
		//  METHODS
		// *********
		
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			// A date with Year 1, such as dtNull, goes as DBNull; for example, a TranDate never
			// set stays at 1/1/0001 and is stored as NULL.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1 ? dtValue : Convert.DBNull);
		}
		
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			// Trimming first means a value of only spaces is sent as NULL, just like an empty
			// string, and "  INV1 " is sent as "INV1"; strValue must not be null, since Trim is
			// called on it.
			strValue = strValue.Trim();
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
			objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : Convert.DBNull);
		}

		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			// Ints go as given, so a zero ID, period or cost centre is stored as 0, not NULL.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}

		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			// 0 is sent as 0, which is how the unused side of each journal row is written.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}

		/// <summary>
		/// Returns one row per entry of the current TranType for a grid, optionally limited to
		/// current-year or previous-year rows; on error it sets ErrorMsg and returns the table with
		/// whatever was read so far.
		/// </summary>
		public DataTable FetchGridData(string TransactionYear)
		{
			string strDebitAccount, strCreditAccount;
			DataTable objDataTable = new DataTable();
			
			// Amount is Debit + Credit, which equals the posted amount because each row carries it
			// on one side only; NA1 is the account in AnalysisID and NA2 the one in NominalID.
			strSQL = "SELECT J.ID, J.TranID, J.DocNO, J.NominalID, J.AnalysisID, ";
			strSQL += "J.RefNo, J.TranDate, J.TranType, J.Narration, J.HeaderNarration, ";
			strSQL += "J.Debit + J.Credit Amount, J.PeriodNo, PD.PeriodDesc, ";
			strSQL += "J.CostCentreID, CC.Code as CostCentreCode, ";
			strSQL += "CC.Description as CostCentreDesc, J.YearFlag, ";
			strSQL += "NA1.Code NominalCode1, NA1.Description NominalDesc1, ";
			strSQL += "NA2.Code NominalCode2, NA2.Description NominalDesc2 ";
			strSQL += "FROM Journal J ";
			strSQL += "LEFT JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
			strSQL += "LEFT JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
			strSQL += "LEFT JOIN NominalAnalysis NA1 ON J.AnalysisID = NA1.ID ";
			strSQL += "LEFT JOIN NominalAnalysis NA2 ON J.NominalID = NA2.ID ";
			// The subquery keeps the lowest ID among the Original rows of each TranID, so each
			// entry shows once and Reversal rows are never listed; InsertData writes the main
			// nominal row first, so that row is chosen when IDs rise in insert order.
			strSQL += "WHERE J.ID IN (SELECT min(ID) from Journal WHERE TranType = @TranType ";
			strSQL += "AND TranSubType = 'Original' GROUP BY TranID)";
			
			// Any other TransactionYear text adds no YearFlag filter, which lists both 'C' and 'L'
			// rows; the filter follows the subquery's closing parenthesis, so it applies to the
			// outer J rows.
			if (TransactionYear == "Current Year Transactions")
				strSQL += "AND J.YearFlag = 'C' ";
			else if (TransactionYear == "Previous Year Transactions")
				strSQL += "AND J.YearFlag = 'L' ";	
	
			try
			{
				objCommand = new SqlCommand(strSQL, objConnection);
				// Closing first lets Open succeed whatever state the shared connection was left
				// in.
				if (objCommand.Connection.State != ConnectionState.Closed) 
				{
					objCommand.Connection.Close();	
				}
				
				objCommand.Connection.Open();
				// The filter comes from the TranType field, which must be set beforehand; an empty
				// TranType is sent as NULL and matches no rows.
				AddCharParameter (objCommand, "@TranType", strTranType);
				objReader = objCommand.ExecuteReader();
				
				// The Amount column is Decimal while the Amount property is double; CostCentre,
				// DebitAccount and CreditAccount are display strings built below, not database
				// columns.
				objDataTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
				objDataTable.Columns.Add("TranID", System.Type.GetType("System.Int32"));
				objDataTable.Columns.Add("DocNO", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("RefNO", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				objDataTable.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
				objDataTable.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("TranType", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("Amount", System.Type.GetType("System.Decimal"));
				objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				objDataTable.Columns.Add("CostCentre", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("DebitAccount", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("CreditAccount", System.Type.GetType("System.String"));
				objDataTable.Columns.Add("YearFlag", System.Type.GetType("System.String"));
				
				
				while(objReader.Read())
				{
					// Only current-year rows show the period name; period 9999 shows as "Future
					// Period", and any other YearFlag, 'L' included, shows as "Previous Year".
					if (Convert.ToString(objReader["YearFlag"]) == "C")
					{
						if (Convert.ToInt32(objReader["PeriodNo"]) == 9999)
							strPeriodDesc = "Future Period";
						else
							strPeriodDesc = Convert.ToString(objReader["PeriodDesc"]);
					}
					else
					{
						strPeriodDesc = "Previous Year";
					}
					// The cost centre fields serve as scratch here, so after the call they hold
					// the last row's values.
					if(objReader["CostCentreID"] != System.DBNull.Value)
					{
						intCostCentreID = Convert.ToInt32(objReader["CostCentreID"]);
						strCostCentreCode = Convert.ToString(objReader["CostCentreCode"]);
						strCostCentreDesc = Convert.ToString(objReader["CostCentreDesc"]);
					}
					else
					{
						intCostCentreID = 0;
						strCostCentreCode = "";
						strCostCentreDesc = "";
					}					

					// For an Accrual the main row debits NominalID and credits AnalysisID, so
					// NominalCode2 is the debit account; for any other type, Prepayment included,
					// NominalCode1 is the debit account. Code and description are joined by four
					// spaces, e.g. "4000    Rent".
					if (strTranType == "Accrual")
					{
						strCreditAccount = Convert.ToString(objReader["NominalCode1"]) 
							+ "    " + Convert.ToString(objReader["NominalDesc1"]);
						strDebitAccount = Convert.ToString(objReader["NominalCode2"]) 
							+ "    " + Convert.ToString(objReader["NominalDesc2"]);
					}
					else
					{
						strDebitAccount = Convert.ToString(objReader["NominalCode1"]) 
							+ "    " + Convert.ToString(objReader["NominalDesc1"]);
						strCreditAccount = Convert.ToString(objReader["NominalCode2"]) 
							+ "    " + Convert.ToString(objReader["NominalDesc2"]);
					}
					// Values go in the column order declared above; a NULL ID, TranID, TranDate,
					// PeriodNo or Amount makes its conversion throw, which ends the loop in the
					// catch.
					objDataTable.Rows.Add(new object[]{Convert.ToInt32(objReader["ID"]),
						  Convert.ToInt32(objReader["TranID"]),
						  Convert.ToString(objReader["DocNO"]),
						  Convert.ToString(objReader["RefNO"]),
						  Convert.ToDateTime(objReader["TranDate"]),
						  Convert.ToInt32(objReader["PeriodNo"]),
						  strPeriodDesc,
						  Convert.ToString(objReader["TranType"]),
						  Convert.ToDecimal(objReader["Amount"]),
						  Convert.ToString(objReader["Narration"]),
						  Convert.ToString(objReader["HeaderNarration"]),
						  intCostCentreID,
						  strCostCentreCode + "    " + strCostCentreDesc,
						  strDebitAccount,
						  strCreditAccount,
						  Convert.ToString(objReader["YearFlag"])});
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				strErrType = "System";
			}
			return objDataTable;
		}


		/// <summary>
		/// Loads the single Journal row whose ID equals the ID property into the fields, keeping
		/// TranID and TranType from before; it returns true even when no row matches, leaving the
		/// fields at their reset values.
		/// </summary>
		public bool FetchData()
		{
			// Initializing Database Fields; TranID and TranType, which the grid row gave, stay for the lock and delete
			int intKeepTranID = intTranID; string strKeepTranType = strTranType;
			InitDatabaseFields();
			intTranID = intKeepTranID; strTranType = strKeepTranType;
			
			// NominalID goes to NominalID2 and AnalysisID to NominalID1 below, the reverse of the
			// order they appear in here.
			strSQL = "SELECT J.DocNO, J.RefNo, J.TranDate, J.PeriodNo, PD.PeriodDesc, J.NominalID, ";
			strSQL += "J.AnalysisID, J.Debit + J.Credit Amount, J.Narration, J.HeaderNarration, J.CostCentreID, ";
			strSQL += "NA1.Code NominalCode1, NA1.Description NominalDesc1, ";
			strSQL += "NA2.Code NominalCode2, NA2.Description NominalDesc2, ";
			strSQL += "CC.Code as CostCentreCode, CC.Description as CostCentreDesc, J.YearFlag ";
			strSQL += "FROM Journal J ";
			strSQL += "LEFT JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
			strSQL += "LEFT JOIN NominalAnalysis NA1 ON J.AnalysisID = NA1.ID ";
			strSQL += "LEFT JOIN NominalAnalysis NA2 ON J.NominalID = NA2.ID ";
			strSQL += "LEFT JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
			strSQL += "WHERE J.ID = @ID ";
			
			try
			{
				objCommand = new SqlCommand (strSQL, objConnection);
				if (objCommand.Connection.State != ConnectionState.Closed) 
				{
					objCommand.Connection.Close();	
				}
				AddIntParameter (objCommand, "@ID", intID);
				objCommand.Connection.Open();
				objReader = objCommand.ExecuteReader();
				// At most one row is read; a missing row skips the block.
				if(objReader.Read())
				{
					strDocNO = objReader["DocNO"].ToString();
					strRefNO = objReader["RefNO"].ToString();
					strNarration = objReader["Narration"].ToString();				
					strHeaderNarration = objReader["HeaderNarration"].ToString();				

					// A NULL column becomes an empty string through ToString, so each Length check
					// leaves the reset value in place for NULLs; the date is converted through its
					// string form.
					if (objReader["TranDate"].ToString().Length > 0)
						dtTranDate = Convert.ToDateTime(objReader["TranDate"].ToString());
					if (objReader["PeriodNo"].ToString().Length > 0)
						intPeriodNo = Convert.ToInt32(objReader["PeriodNo"]);
							
					// Same period labels as FetchGridData; a NULL PeriodNo leaves intPeriodNo at
					// 0, which is not 9999, so the PeriodDesc column is used.
					if (Convert.ToString(objReader["YearFlag"]) == "C") // Current Year
					{
						if (intPeriodNo == 9999)
							strPeriodDesc = "Future Period";
						else
							strPeriodDesc = Convert.ToString(objReader["PeriodDesc"]);
					}
					else
					{
						strPeriodDesc = "Previous Year";
					}

					if (objReader["NominalID"].ToString().Length > 0)
						intNominalID2 = Convert.ToInt32(objReader["NominalID"]);
						
					if (objReader["NominalCode2"].ToString().Length > 0)
						strNominalCode2 = Convert.ToString(objReader["NominalCode2"]);	

					if (objReader["NominalDesc2"].ToString().Length > 0)
						strNominalDesc2 = Convert.ToString(objReader["NominalDesc2"]);	

					if (objReader["AnalysisID"].ToString().Length > 0)
						intNominalID1 = Convert.ToInt32(objReader["AnalysisID"].ToString());

					if (objReader["NominalCode1"].ToString().Length > 0)
						strNominalCode1 = Convert.ToString(objReader["NominalCode1"]);	

					if (objReader["NominalDesc1"].ToString().Length > 0)
						strNominalDesc1 = Convert.ToString(objReader["NominalDesc1"]);	

					// Debit + Credit loses which side held the amount: a row with Debit 0 and
					// Credit 250 loads 250, just as Debit 250 and Credit 0 would.
					if (objReader["Amount"].ToString().Length > 0)
						dblAmount = Convert.ToDouble(objReader["Amount"]);

					if (objReader["CostCentreID"].ToString().Length > 0)
						intCostCentreID = Convert.ToInt32(objReader["CostCentreID"]);

					if (objReader["CostCentreCode"].ToString().Length > 0)
						strCostCentreCode = Convert.ToString(objReader["CostCentreCode"]);	

					if (objReader["CostCentreDesc"].ToString().Length > 0)
						strCostCentreDesc = Convert.ToString(objReader["CostCentreDesc"]);	

				}
				objReader.Close();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				ErrorMsg = e.ToString();
				strErrType = "System";
				return false;
			}
		
		}
		
		/// <summary>
		/// Writes a new entry in one transaction: two Original rows, then, unless PracticeYrEnd is
		/// set, two Reversal rows dated a day later, with a balance call after each row whose
		/// period is not 9999. TranID must already be set, for example from GetTranID.
		/// </summary>
		public bool InsertData()
		{
			double curDebitAmount = 0, curCreditAmount = 0;
			try
			{
				objTransaction = null;
				// The connection is closed and reopened so BeginTransaction starts on a freshly
				// opened connection.
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				// Every statement and balance call below goes through this one command, so they
				// all run inside objTransaction and are undone together on rollback.
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				// Entry for Main Nominal (that is recognition of Income or Expenses)
				strSQL = "INSERT INTO Journal(TranID, DocNO, RefNo, TranDate, PeriodNo, CostCentreID,";
				strSQL += "TranType, TranSubtype, NominalID, AnalysisID, Debit, Credit, ";
				strSQL += "Narration, HeaderNarration, YearFlag, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
				strSQL += "VALUES (@TranID, @DocNO, @RefNo, @TranDate, @PeriodNo, @CostCentreID,";
				strSQL += "@TranType, @TranSubtype, @NominalID, @AnalysisID, @Debit, @Credit, ";
				strSQL += "@Narration, @HeaderNarration, @YearFlag, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn) ";
				objCommand.CommandText = strSQL;
				
				// Worked example, an Accrual of 500 dated 31 March: this row is NominalID2 Dr 500,
				// the next is NominalID1 Cr 500, and the reversal pair dated 1 April is NominalID2
				// Cr 500 and NominalID1 Dr 500. A Prepayment, or any other type, flips every side.
				if (strTranType == "Accrual")
				{
					curDebitAmount = dblAmount;
					curCreditAmount = 0;
				}
				
				else
				{
					curDebitAmount = 0;
					curCreditAmount = dblAmount;
				}
				
				AddIntParameter (objCommand, "@TranID", intTranID);
				AddCharParameter (objCommand, "@DocNO", strDocNO);
				AddCharParameter (objCommand, "@RefNO", strRefNO);
				AddDateParameter (objCommand, "@TranDate", dtTranDate);
				AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
				AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
				AddCharParameter (objCommand, "@TranType", strTranType);
				AddCharParameter (objCommand, "@TranSubType", "Original");
				AddIntParameter (objCommand, "@NominalID", intNominalID2);
				AddIntParameter (objCommand, "@AnalysisID", intNominalID1);
				AddDblParameter (objCommand, "@Debit", curDebitAmount);
				AddDblParameter (objCommand, "@Credit", curCreditAmount);
				AddCharParameter (objCommand, "@Narration", strNarration);
				AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
				// New rows always get YearFlag 'C', so FetchGridData labels their period by name.
				AddCharParameter (objCommand, "@YearFlag", "C");
				AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
				AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
				AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
				AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);
				
				objCommand.ExecuteNonQuery();
				
				// The balance helper takes the credit amount before the debit; rows in period 9999
				// are written but skip this call.
				if (intPeriodNo != 9999)
					Functions.UpdateNomAnalBalance(objCommand, intNominalID2, curCreditAmount, curDebitAmount);

				
				// Entry for Balance Sheet			
				objCommand.CommandText = strSQL;
				// Each Add helper appends a new parameter, so the list is cleared before the same
				// INSERT text is reused for the next row.
				objCommand.Parameters.Clear();
				
				if (strTranType == "Accrual")
				{
					curDebitAmount = 0;
					curCreditAmount = dblAmount;
				}
				else
				{
					curDebitAmount = dblAmount;
					curCreditAmount = 0;
				}
				
				AddIntParameter (objCommand, "@TranID", intTranID);
				AddCharParameter (objCommand, "@DocNO", strDocNO);
				AddCharParameter (objCommand, "@RefNO", strRefNO);
				AddDateParameter (objCommand, "@TranDate", dtTranDate);
				AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
				AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
				AddCharParameter (objCommand, "@TranType", strTranType);
				AddCharParameter (objCommand, "@TranSubType", "Original");
				// The accounts swap relative to the first row and the side is the opposite, so the
				// two rows balance.
				AddIntParameter (objCommand, "@NominalID", intNominalID1);
				AddIntParameter (objCommand, "@AnalysisID", intNominalID2);
				AddDblParameter (objCommand, "@Debit", curDebitAmount);
				AddDblParameter (objCommand, "@Credit", curCreditAmount);
				AddCharParameter (objCommand, "@Narration", strNarration);
				AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
				AddCharParameter (objCommand, "@YearFlag", "C");
				AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
				AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
				AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
				AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);
			
				objCommand.ExecuteNonQuery();

				if (intPeriodNo != 9999)
					Functions.UpdateNomAnalBalance(objCommand, intNominalID1, curCreditAmount, curDebitAmount);

				// Entry to Reverse the Transaction
				if (!PracticeYrEnd)
				{
					// The reversal pair mirrors the two Original rows with the sides flipped and
					// TranSubType "Reversal"; it keeps the same PeriodNo even though the date
					// moves by a day.
					objCommand.CommandText = strSQL;
					objCommand.Parameters.Clear();

					if (strTranType == "Accrual")
					{
						curDebitAmount = 0;
						curCreditAmount = dblAmount;
					}
					else
					{
						curDebitAmount = dblAmount;
						curCreditAmount = 0;
					}
					
					AddIntParameter (objCommand, "@TranID", intTranID);
					AddCharParameter (objCommand, "@DocNO", strDocNO);
					AddCharParameter (objCommand, "@RefNO", strRefNO);
					// AddDays(1) on a dtNull date gives 2 January of year 1, whose Year is still
					// 1, so it is still sent as NULL.
					AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
					AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
					AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
					AddCharParameter (objCommand, "@TranType", strTranType);
					AddCharParameter (objCommand, "@TranSubType", "Reversal");
					AddIntParameter (objCommand, "@NominalID", intNominalID2);
					AddIntParameter (objCommand, "@AnalysisID", intNominalID1);
					AddDblParameter (objCommand, "@Debit", curDebitAmount);
					AddDblParameter (objCommand, "@Credit", curCreditAmount);
					AddCharParameter (objCommand, "@Narration", strNarration);
					AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
					AddCharParameter (objCommand, "@YearFlag", "C");
					AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
					AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
					AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
					AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);
	
					objCommand.ExecuteNonQuery();
					
					// The reversal of the main row posts to NominalID2 again on the opposite side,
					// so with the first row that account nets to zero.
					if (intPeriodNo != 9999)
						Functions.UpdateNomAnalBalance(objCommand, intNominalID2, curCreditAmount, curDebitAmount);


					objCommand.CommandText = strSQL;
					objCommand.Parameters.Clear();
					if (strTranType == "Accrual")
					{
						curDebitAmount = dblAmount;
						curCreditAmount = 0;
					}
					else
					{
						curDebitAmount = 0;
						curCreditAmount = dblAmount;
					}

					AddIntParameter (objCommand, "@TranID", intTranID);
					AddCharParameter (objCommand, "@DocNO", strDocNO);
					AddCharParameter (objCommand, "@RefNO", strRefNO);
					AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
					AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
					AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
					AddCharParameter (objCommand, "@TranType", strTranType);
					AddCharParameter (objCommand, "@TranSubType", "Reversal");
					AddIntParameter (objCommand, "@NominalID", intNominalID1);
					AddIntParameter (objCommand, "@AnalysisID", intNominalID2);
					AddDblParameter (objCommand, "@Debit", curDebitAmount);
					AddDblParameter (objCommand, "@Credit", curCreditAmount);
					AddCharParameter (objCommand, "@Narration", strNarration);
					AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
					AddCharParameter (objCommand, "@YearFlag", "C");
					AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
					AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
					AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
					AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);
	
					objCommand.ExecuteNonQuery();
					
					if (intPeriodNo != 9999)
						Functions.UpdateNomAnalBalance(objCommand, intNominalID1, curCreditAmount, curDebitAmount);
					objCommand.Parameters.Clear();
				}
						
				// Commit runs only after all rows succeed; an exception anywhere above jumps to
				// the catch first.
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				strErrType = "System";
				// If Open or BeginTransaction threw, objTransaction is still null and there is
				// nothing to roll back.
				if (objTransaction != null) objTransaction.Rollback();
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		
		}



		/// <summary>
		/// Rewrites an existing entry, found by TranID and TranType, from the current fields: rows
		/// are numbered by ascending ID and treated as main, balance sheet and the two reversals.
		/// It returns false with ErrorMsg set on a caught error.
		/// </summary>
		public bool UpdateData()
		{
			double curDebitAmount = 0, curCreditAmount = 0;

			// All rows of the entry are read, Original and Reversal alike, in ID order; each row's
			// position in that order decides how it is rewritten.
			strSQL = "SELECT ID from Journal where TranType = @TranType and TranID = @TranID Order By ID";
			DataTable objDataTable = new DataTable();
			// This intID hides the ID field for the rest of the method, so the ID property plays
			// no part here.
			int i = 0, intID = 0;

			try
			{
				objCommand = new SqlCommand(strSQL, objConnection);
				if (objCommand.Connection.State != ConnectionState.Closed) 
				{
					objCommand.Connection.Close();	
				}
				objCommand.Connection.Open();
				AddIntParameter (objCommand, "@TranID", intTranID);
				AddCharParameter (objCommand, "@TranType", strTranType);
				objReader = objCommand.ExecuteReader();
				
				objDataTable.Columns.Add("RecNo", System.Type.GetType("System.Int32"));
				objDataTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
				// RecNo counts from 1; for example, IDs 71, 72, 73 and 74 get RecNo 1 to 4.
				i = 1;	
				while(objReader.Read())
				{
					objDataTable.Rows.Add(new object[]{i,Convert.ToInt32(objReader["ID"].ToString())});
					i++;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				strErrType = "System";
				return false;
			}

			// Connection, transaction and command are set up outside any try block, so an
			// exception here reaches the caller instead of ErrorMsg.
			if (objConnection.State == ConnectionState.Open) objConnection.Close();
			objConnection.Open();
			objTransaction = objConnection.BeginTransaction();
			objCommand = new SqlCommand();
			objCommand.Transaction = objTransaction;
			objCommand.Connection = objConnection;

			int intRowCount = objDataTable.Rows.Count;
			
			// Rows numbered above 4 match no branch and are left as they are; a failure on any row
			// rolls back the changes made to all rows.
			for (int j= 0; j < intRowCount; j++)
			{
				i = Convert.ToInt32(objDataTable.Rows[j]["RecNo"].ToString());
				intID = Convert.ToInt32(objDataTable.Rows[j]["ID"].ToString());

				try
				{
					// Main Nominal
					if (i == 1) // Income or Expenses (Nominal)
					{
						// Called with the existing row's ID before the UPDATE, so it runs while
						// the row still holds its old values; each position does the same.
						Functions.UpdateNomAnalBalance (objCommand, intID, true);
						objCommand.Parameters.Clear();
						// TranID, TranSubType, YearFlag and the Created fields are not in the SET
						// list and keep their stored values.
						objCommand.CommandText = "UPDATE Journal Set DocNO = @DocNO, RefNO = @RefNO, TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, TranType = @TranType, NominalID = @NominalID, AnalysisID = @AnalysisID,Debit = @Debit, Credit = @Credit, Narration = @Narration, HeaderNarration = @HeaderNarration, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
							"Where ID = @ID";
			
						if (strTranType == "Accrual")
						{
							curDebitAmount = dblAmount;
							curCreditAmount = 0;
						}
						
						else
						{
							curDebitAmount = 0;
							curCreditAmount = dblAmount;
						}
						
						AddCharParameter (objCommand, "@DocNO", strDocNO);
						AddCharParameter (objCommand, "@RefNO", strRefNO);
						AddDateParameter (objCommand, "@TranDate", dtTranDate);
						AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
						AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
						AddCharParameter (objCommand, "@TranType", strTranType);
						// Same accounts and sides as InsertData's first row.
						AddIntParameter (objCommand, "@NominalID", intNominalID2);
						AddIntParameter (objCommand, "@AnalysisID", intNominalID1);
						AddDblParameter (objCommand, "@Debit", curDebitAmount);
						AddDblParameter (objCommand, "@Credit", curCreditAmount);
						AddCharParameter (objCommand, "@Narration", strNarration);
						AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
						AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
						AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
						AddIntParameter (objCommand, "@ID", intID);
						objCommand.ExecuteNonQuery();
						if (intPeriodNo != 9999)
							Functions.UpdateNomAnalBalance(objCommand, intNominalID2, curCreditAmount, curDebitAmount);

						objCommand.Parameters.Clear();
					}

					
					
					if (i == 2) // Balance Sheet
					{
						Functions.UpdateNomAnalBalance (objCommand, intID, true);
						objCommand.Parameters.Clear();

						objCommand.CommandText = "UPDATE Journal Set DocNO = @DocNO, RefNO = @RefNO, TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, TranType = @TranType, NominalID = @NominalID, AnalysisID = @AnalysisID,Debit = @Debit, Credit = @Credit, Narration = @Narration, HeaderNarration = @HeaderNarration, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
							"Where ID = @ID";
			
						if (strTranType == "Accrual")
						{
							curDebitAmount = 0;
							curCreditAmount = dblAmount;
						}
						
						else
						{
							curDebitAmount = dblAmount;
							curCreditAmount = 0;
						}
						
						AddCharParameter (objCommand, "@DocNO", strDocNO);
						AddCharParameter (objCommand, "@RefNO", strRefNO);
						AddDateParameter (objCommand, "@TranDate", dtTranDate);
						AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
						AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
						AddCharParameter (objCommand, "@TranType", strTranType);
						// Swapped accounts and opposite sides, matching InsertData's second row.
						AddIntParameter (objCommand, "@NominalID", intNominalID1);
						AddIntParameter (objCommand, "@AnalysisID", intNominalID2);
						AddDblParameter (objCommand, "@Debit", curDebitAmount);
						AddDblParameter (objCommand, "@Credit", curCreditAmount);
						AddCharParameter (objCommand, "@Narration", strNarration);
						AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
						AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
						AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
						AddIntParameter (objCommand, "@ID", intID);
						objCommand.ExecuteNonQuery();
						if (intPeriodNo != 9999)
							Functions.UpdateNomAnalBalance(objCommand, intNominalID1, curCreditAmount, curDebitAmount);

						objCommand.Parameters.Clear();
					}


					// Reversing the Transaction
					if (i == 3) // Income or Expenses (Nominal)
					{
						// The balance call runs in both branches, before the row is rewritten or
						// deleted.
						Functions.UpdateNomAnalBalance (objCommand, intID, true);
						// With PracticeYrEnd set, the reversal row is deleted instead of updated,
						// so an entry saved with reversals and then saved again as year end drops
						// to two rows.
						if (!PracticeYrEnd)
						{
							objCommand.Parameters.Clear();
							objCommand.CommandText = "UPDATE Journal Set DocNO = @DocNO, RefNo = @RefNo, TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, TranType = @TranType, NominalID = @NominalID, AnalysisID = @AnalysisID,Debit = @Debit, Credit = @Credit, Narration = @Narration, HeaderNarration = @HeaderNarration,LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
								"Where ID = @ID";
							
							if (strTranType == "Accrual")
							{
								curDebitAmount = 0;
								curCreditAmount = dblAmount;
							}
						
							else
							{
								curDebitAmount = dblAmount;
								curCreditAmount = 0;
							}
						
							AddCharParameter (objCommand, "@DocNO", strDocNO);
							AddCharParameter (objCommand, "@RefNO", strRefNO);
							// Reversal rows take the new date plus one day, as in InsertData.
							AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
							AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
							AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
							AddCharParameter (objCommand, "@TranType", strTranType);
							AddIntParameter (objCommand, "@NominalID", intNominalID2);
							AddIntParameter (objCommand, "@AnalysisID", intNominalID1);
							AddDblParameter (objCommand, "@Debit", curDebitAmount);
							AddDblParameter (objCommand, "@Credit", curCreditAmount);
							AddCharParameter (objCommand, "@Narration", strNarration);
							AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
							AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
							AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
							AddIntParameter (objCommand, "@ID", intID);
							objCommand.ExecuteNonQuery();
							if (intPeriodNo != 9999)
								Functions.UpdateNomAnalBalance(objCommand, intNominalID2, curCreditAmount, curDebitAmount);

							objCommand.Parameters.Clear();
						}
						else
						{
							objCommand.Parameters.Clear();
							objCommand.CommandText = "DELETE FROM Journal Where ID = @ID ";
							
							AddIntParameter (objCommand, "@ID", intID);

							objCommand.ExecuteNonQuery();
							objCommand.Parameters.Clear();
						}

					}
					
					if (i == 4) // Balance Sheet (Analysis)
					{
						Functions.UpdateNomAnalBalance (objCommand, intID, true);
						if (!PracticeYrEnd)
						{
							objCommand.Parameters.Clear();
							objCommand.CommandText = "UPDATE Journal Set DocNO = @DocNO, RefNo = @RefNo, TranDate = @TranDate, PeriodNo = @PeriodNo, CostCentreID = @CostCentreID, TranType = @TranType, NominalID = @NominalID, AnalysisID = @AnalysisID,Debit = @Debit, Credit = @Credit, Narration = @Narration, HeaderNarration = @HeaderNarration,LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
								"Where ID = @ID";
							
							if (strTranType == "Accrual")
							{
								curDebitAmount = dblAmount;
								curCreditAmount = 0;
								
							}
						
							else
							{
								curDebitAmount = 0;
								curCreditAmount = dblAmount;
							}
						
							AddCharParameter (objCommand, "@DocNO", strDocNO);
							AddCharParameter (objCommand, "@RefNO", strRefNO);
							AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
							AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
							AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
							AddCharParameter (objCommand, "@TranType", strTranType);
							AddIntParameter (objCommand, "@NominalID", intNominalID1);
							AddIntParameter (objCommand, "@AnalysisID", intNominalID2);
							AddDblParameter (objCommand, "@Debit", curDebitAmount);
							AddDblParameter (objCommand, "@Credit", curCreditAmount);
							AddCharParameter (objCommand, "@Narration", strNarration);
							AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
							AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
							AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
							AddIntParameter (objCommand, "@ID", intID);
							objCommand.ExecuteNonQuery();
							if (intPeriodNo != 9999)
								Functions.UpdateNomAnalBalance(objCommand, intNominalID1, curCreditAmount, curDebitAmount);
							objCommand.Parameters.Clear();
						}
						else
						{
							
							objCommand.Parameters.Clear();
							objCommand.CommandText = "DELETE FROM Journal Where ID = @ID ";
							
							AddIntParameter (objCommand, "@ID", intID);

							objCommand.ExecuteNonQuery();
							objCommand.Parameters.Clear();
						}
					}

				}
				catch (Exception e1)
				{
					strErrMsg = e1.ToString();
					strErrType = "System";
					objTransaction.Rollback();
					objCommand.Dispose();
					return false;
				}
			}

			// Just In Case a reversal entry is not already passed
			if (intRowCount == 2 && !PracticeYrEnd)
			{
				// Reached only when exactly two rows were found and PracticeYrEnd is clear, for
				// example an entry first saved as year end and now saved without it; the two
				// missing Reversal rows are inserted. With 0, 1, 3 or more rows nothing is added.
				try
				{
					objCommand.Parameters.Clear();
					// This INSERT has no YearFlag column, so the new rows take whatever the table
					// gives when that column is omitted.
					strSQL = "INSERT INTO Journal (TranID, DocNO, RefNo, TranDate, PeriodNo, CostCentreID, TranType, TranSubType, NominalID, AnalysisID, Debit, Credit, Narration, HeaderNarration," +
						"CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) VALUES (@TranID, @DocNO, @RefNo, @TranDate, @PeriodNo, @CostCentreID, @TranType, @TranSubType," +
						"@NominalID, @AnalysisID, @Debit, @Credit, @Narration, @HeaderNarration," +
						"@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
					objCommand.CommandText = strSQL;					
					//Reversal transaction for nominal
					if (strTranType == "Accrual")
					{
						curDebitAmount = 0;
						curCreditAmount = dblAmount;
					}
					else
					{
						curDebitAmount = dblAmount;
						curCreditAmount = 0;
					}
					
					AddIntParameter (objCommand, "@TranID", intTranID);
					AddCharParameter (objCommand, "@DocNO", strDocNO);
					AddCharParameter (objCommand, "@RefNO", strRefNO);
					AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
					AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
					AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
					AddCharParameter (objCommand, "@TranType", strTranType);
					AddCharParameter (objCommand, "@TranSubType", "Reversal");
					AddIntParameter (objCommand, "@NominalID", intNominalID2);
					AddIntParameter (objCommand, "@AnalysisID", intNominalID1);
					AddDblParameter (objCommand, "@Debit", curDebitAmount);
					AddDblParameter (objCommand, "@Credit", curCreditAmount);
					AddCharParameter (objCommand, "@Narration", strNarration);
					AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
					AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
					AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
					AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
					AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);

					objCommand.ExecuteNonQuery();
					if (intPeriodNo != 9999)
						Functions.UpdateNomAnalBalance(objCommand, intNominalID2, curCreditAmount, curDebitAmount);

					objCommand.Parameters.Clear();

					//Reversal transaction for Balance Sheet
					objCommand.CommandText = strSQL;
					if (strTranType == "Accrual")
					{
						curDebitAmount = dblAmount;
						curCreditAmount = 0;
					}
					else
					{
						curDebitAmount = 0;
						curCreditAmount = dblAmount;
					}
					AddIntParameter (objCommand, "@TranID", intTranID);
					AddCharParameter (objCommand, "@DocNO", strDocNO);
					AddCharParameter (objCommand, "@RefNO", strRefNO);
					AddDateParameter (objCommand, "@TranDate", dtTranDate.AddDays(1));
					AddIntParameter (objCommand, "@PeriodNo", intPeriodNo);
					AddIntParameter (objCommand, "@CostCentreID", intCostCentreID);
					AddCharParameter (objCommand, "@TranType", strTranType);
					AddCharParameter (objCommand, "@TranSubType", "Reversal");
					AddIntParameter (objCommand, "@NominalID", intNominalID1);
					AddIntParameter (objCommand, "@AnalysisID", intNominalID2);
					AddDblParameter (objCommand, "@Debit", curDebitAmount);
					AddDblParameter (objCommand, "@Credit", curCreditAmount);
					AddCharParameter (objCommand, "@Narration", strNarration);
					AddCharParameter (objCommand, "@HeaderNarration", strHeaderNarration);
					AddIntParameter (objCommand, "@LastChangedBy", intLastChangedBy);
					AddDateParameter (objCommand, "@LastChangedOn", dtLastChangedOn);
					AddIntParameter (objCommand, "@CreatedBy", intCreatedBy);
					AddDateParameter (objCommand, "@CreatedOn", dtCreatedOn);
	
					objCommand.ExecuteNonQuery();
					if (intPeriodNo != 9999)
						Functions.UpdateNomAnalBalance(objCommand, intNominalID1, curCreditAmount, curDebitAmount);

					objCommand.Parameters.Clear();
				}
				catch (Exception e2)
				{
					strErrMsg = e2.ToString();
					strErrType = "System";
					objTransaction.Rollback();
					objCommand.Dispose();
					return false;
				}
			}
			// Commit Transaction and Dispose the object
			objTransaction.Commit();
			objCommand.Dispose();
			return true;
		}
		
		/// <summary>
		/// Removes every Journal row of the entry given by TranID and TranType, calling the balance
		/// helper with each row's ID just before its DELETE, all in one transaction.
		/// </summary>
		public bool DeleteData()
		{
			// TranType must be exactly "Accrual" or "Prepayment"; anything else returns false with
			// ErrorType "Validation" before the database is touched.
			if (strTranType != "Accrual" && strTranType != "Prepayment")
			{
				strErrMsg = "Plese specify TranType Accrual or Prepayment";
				strErrType = "Validation";
				return false;
			}
			strSQL = "SELECT ID from Journal where TranType = @TranType and TranID = @TranID Order By ID";
			DataTable objDataTable = new DataTable();
			int i = 0;
			
			try
			{
				objCommand = new SqlCommand(strSQL, objConnection);
				// Only an Open connection is closed here; any other state goes straight to Open.
				if (objCommand.Connection.State == ConnectionState.Open) 
				{
					objCommand.Connection.Close();	
				}
				objCommand.Connection.Open();
				AddIntParameter (objCommand, "@TranID", intTranID);
				AddCharParameter (objCommand, "@TranType", strTranType);
				objReader = objCommand.ExecuteReader();
				objDataTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
				
				while(objReader.Read())
				{
					objDataTable.Rows.Add(new object[]{Convert.ToInt32(objReader["ID"].ToString())});
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				strErrType = "System";
				return false;
			}

			if (objConnection.State == ConnectionState.Open) objConnection.Close();
			objConnection.Open();
			objTransaction = objConnection.BeginTransaction();
			objCommand = new SqlCommand();
			objCommand.Transaction = objTransaction;
			objCommand.Connection = objConnection;
			
			// With no matching rows the loop does nothing, and an empty transaction is committed,
			// returning true.
			int intRowCount = objDataTable.Rows.Count;
			
			try
			{
				for (int j= 0; j < intRowCount; j++)
				{
					i = Convert.ToInt32(objDataTable.Rows[j]["ID"].ToString());
					// The balance call comes first, so it still finds the row before the row is
					// deleted.
					Functions.UpdateNomAnalBalance (objCommand, i, true);
					objCommand.Parameters.Clear();
					objCommand.CommandText = "DELETE FROM Journal Where ID = @ID ";
					
					AddIntParameter (objCommand, "@ID", i);

					objCommand.ExecuteNonQuery();
				}
				
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}	
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				strErrType = "System";
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Proposes the next TranID for the current TranType as MAX(TranID) + 1; a highest TranID
		/// of 41 gives 42. It returns 0 on error, a value no successful call returns.
		/// </summary>
		public int GetTranID()
		{
			int i = 0;
			string strSQL = "SELECT MAX(TRANID) AS MAXID FROM JOURNAL WHERE TranType = @TranType";
			
			try 
			{
				objCommand = new SqlCommand(strSQL, objConnection);
				if (objCommand.Connection.State != ConnectionState.Closed) 
				{
					objCommand.Connection.Close();	
				}
				AddCharParameter (objCommand, "@TranType", strTranType);
				
				objCommand.Connection.Open();
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					// MAX over no rows still yields one row holding NULL, so this check, not Read,
					// handles a TranType with no entries and gives 1.
					if (objReader["MAXID"] == System.DBNull.Value)
						i = 0;
					else
						i = int.Parse(objReader["MAXID"].ToString());

				}				
				objReader.Close();
				i += 1;
				return i;
			}
			catch (Exception e)
			{
				ErrorMsg = e.ToString();
				strErrType = "System";
				return 0;
			}
		}

		/// <summary>
		/// Asks UserLock to lock the entry for the user in LastChangedBy, keyed by a lock code and
		/// TranID, and returns UserLock's result.
		/// </summary>
		public bool SetLock() 
		{
			try
			{
				bool boolRes;
				UserLock objLock = new UserLock();
				objLock.Connection = this.Connection;
				objLock.UserID = LastChangedBy;
			
				// Any TranType other than "Accrual", an empty one included, maps to "PR".
				if (TranType == "Accrual")
					objLock.LockCode = "AC";
				else
					objLock.LockCode = "PR";
				
				objLock.LockUNO = TranID;

				// Lock the Record
				boolRes = objLock.Insertlock();
				if (!boolRes)
				{
					// TranType is appended after "this ", so the message ends in, e.g., "this
					// Prepayment".
					ErrorMsg = objLock.ErrorMsg + "this " + TranType;
				}
				return boolRes;
			}
			catch(Exception expError)
			{
				ErrorMsg = expError.ToString();
				return false;
			}
		}
		
		/// <summary>
		/// Releases the lock SetLock took, building the same UserLock key from TranType, TranID and
		/// LastChangedBy, so those must hold the same values as when the lock was set.
		/// </summary>
		public bool ReleaseLock()
		{
			try
			{
				bool boolRes;
				UserLock objLock = new UserLock();
				objLock.Connection = this.Connection;
				objLock.UserID = LastChangedBy;
				if (TranType == "Accrual")
					objLock.LockCode = "AC";
				else
					objLock.LockCode = "PR";
				
				objLock.LockUNO = TranID;

				// Release the Record
				boolRes = objLock.Releaselock();
						
				// A false result leaves ErrorMsg unchanged here; only a thrown exception sets it.
				return boolRes;
			}
			catch(Exception expError)
			{
				ErrorMsg = expError.ToString();
				return false;
			}
		}
	}		
}
