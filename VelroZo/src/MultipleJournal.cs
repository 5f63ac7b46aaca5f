/*
 * Keeps the fields of one journal line and reads, inserts and deletes nominal-journal rows in the
 * Journal table over a caller-supplied connection. Callers set Connection and the line properties,
 * then call InsertData once per line. InsertData and DeleteBatchData join a transaction started by
 * BeginTransaction through the shared boolInTran flag and shared command, and CommitTransaction or
 * RollbackTransaction ends it. FetchGridData, FetchData(int) and FetchData() read back a grid, one
 * whole journal, or a single line into the fields. Inserts and deletes also call
 * Functions.UpdateNomAnalBalance on the same command. Failures are caught and reported as false or
 * null, with the exception text in ErrorMsg.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using VelroZo; 

namespace VelroZo
{
	public class MultipleJournal
	{
        private SqlDataReader sqlReader = null;
        /// <summary>
        /// The connection every database method uses, so callers must set it through Connection
        /// before any call. Most methods close it if it is open and then reopen it.
        /// </summary>
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Most methods put a fresh command here. While boolInTran is true, InsertData and
        /// DeleteBatchData reuse the one BeginTransaction created, which is how they join its
        /// transaction.
        /// </summary>
        private SqlCommand sqlComm = null;
        /// <summary>
        /// Transaction opened either by BeginTransaction or locally by a write method. Rollback
        /// guards check its Connection, because that property is null once the transaction has
        /// completed.
        /// </summary>
        private SqlTransaction sqlTran = null;
        private string strSQL;
		/// <summary>
		/// Key of a single Journal row, used by FetchData() and DeleteOneData. FetchGridData
		/// overwrites it while reading. InitDatabaseFields does not reset it, so FetchData() can
		/// clear the fields and still look up the same ID.
		/// </summary>
		private int intID;
		/// <summary>
		/// Groups the lines of one journal. A value of zero or less makes InsertData allocate the
		/// next number, and the allocated value then stays here for the following lines.
		/// </summary>
		private int intTranID;
		private string strTranType;
		private string strTranSubType;
		private string strDocNo;
		private string strRefNo;
		/// <summary>
		/// Year 1 is the unset value. AddDateParameter sends it to the database as NULL.
		/// </summary>
		private DateTime dtTranDate;
		/// <summary>
		/// The period number 9999 is labelled Future Period by the readers, and InsertData skips
		/// the balance update for it.
		/// </summary>
		private int intPeriodNo;
        private string strPeriodDesc;
		private string strHeaderNarration;
		private int intNominalID;
        private string strNominalCode;
		/// <summary>
		/// FetchGridData sums only these debits into its summary Amount. It tracks the accounts of
		/// each side separately.
		/// </summary>
		private double dblDebit;
		private double dblCredit;
		private string strNarration;
		private int intCreatedBy;
		private DateTime dtCreatedOn;
		private int intLastChangedBy;
		private DateTime dtLastChangedOn;
		/// <summary>
		/// Filled with the exception text whenever a method catches a failure. Some catch blocks
		/// also set strErrType to System, others leave it. Callers read both after a false or null
		/// result.
		/// </summary>
		private string strErrMsg;
		private string strErrType;
		private int intCostCentreID;
        /// <summary>
        /// True between a successful BeginTransaction and a completed CommitTransaction or
        /// RollbackTransaction. While it is true, InsertData and DeleteBatchData do not open,
        /// commit or close anything themselves. DeleteOneData does not look at it.
        /// </summary>
        private bool boolInTran;
        /// <summary>
        /// When above zero, FetchData(int) returns no currency symbol for accounts held in this
        /// currency.
        /// </summary>
        private int intPracticeCurrencyID;
        /// <summary>
        /// Written by InsertData into ConvGrossAmount1, and read back by FetchData(int) as
        /// CurrencyAmount.
        /// </summary>
        private double dblConvGrossAmount1;

        /// <summary>
        /// Resets the line fields to zero numbers, empty strings and year-1 dates, and the date
        /// helper turns those dates into NULL. It leaves intID, strTranSubType, the connection
        /// objects and boolInTran unchanged.
        /// </summary>
        public void InitDatabaseFields()
        {
            intTranID = 0;
            strTranType = "";
            strDocNo = "";
            strRefNo = "";
            dtTranDate = new DateTime(1, 1, 1);
            intPeriodNo = 0;
            strPeriodDesc = "";
            strHeaderNarration = "";
            intNominalID = 0;
            strNominalCode = "";
            dblDebit = 0;
            dblCredit = 0;
            strNarration = "";
            intCreatedBy = 0;
            dtCreatedOn = new DateTime(1, 1, 1);
            intLastChangedBy = 0;
            dtLastChangedOn = new DateTime(1, 1, 1);
            strErrMsg = "";
            strErrType = "";
            intCostCentreID = 0;
            intPracticeCurrencyID = 0;
            dblConvGrossAmount1 = 0;
        }
		
		#region Public Properties

		public int ID
		{		
			get {return intID;}
			set {intID = value;}
        }
        public int TranID
		{		
			get {return intTranID;}
			set {intTranID = value;}
        }
        /// <summary>
        /// InsertData stores this exactly as given, but every read in this class filters on Nominal
        /// Journal. Lines saved with any other text are therefore not returned by them.
        /// </summary>
        public string TranType
		{		
			get {return strTranType;}
			set {strTranType = value;}
        }
        public string TranSubType
		{		
			get {return strTranSubType;}
			set {strTranSubType = value;}
        }
        public string DocNo
		{		
			get {return strDocNo;}
			set {strDocNo = value;}
        }
        public string RefNo
		{		
			get {return strRefNo;}
			set {strRefNo = value;}
        }
        public DateTime TranDate
		{		
			get {return dtTranDate;}
			set {dtTranDate = value;}
        }
        public int PeriodNo
		{		
			get {return intPeriodNo;}
			set {intPeriodNo = value;}
        }
        public string PeriodDesc
		{		
			get {return strPeriodDesc;}
			set {strPeriodDesc = value;}
        }
        public string HeaderNarration
		{		
			get {return strHeaderNarration;}
			set {strHeaderNarration = value;}
        }
        public int NominalID
		{		
			get {return intNominalID;}
			set {intNominalID = value;}
        }
        public string NominalCode
		{		
			get {return strNominalCode;}
			set {strNominalCode = value;}
        }
        public double Debit
		{		
			get {return dblDebit;}
			set {dblDebit = value;}
        }
        public double Credit
		{		
			get {return dblCredit;}
			set {dblCredit = value;}
        }
        public string Narration
		{		
			get {return strNarration;}
			set {strNarration = value;}
        }
        public int CreatedBy
		{		
			get {return intCreatedBy;}
			set {intCreatedBy = value;}
        }
        public DateTime CreatedOn
		{		
			get {return dtCreatedOn;}
			set {dtCreatedOn = value;}
        }
        public int LastChangedBy
		{		
			get {return intLastChangedBy;}
			set {intLastChangedBy = value;}
        }
        public DateTime LastChangedOn
		{		
			get {return dtLastChangedOn;}
			set {dtLastChangedOn = value;}
        }
        public string ErrorMsg
		{		
			get {return strErrMsg;}
			set {strErrMsg = value;}
        }
        public string ErrorType
		{		
			get {return strErrType;}
			set {strErrType = value;}
        }
        public int CostCentreID
		{		
			get {return intCostCentreID;}
			set {intCostCentreID = value;}
        }
        /// <summary>
        /// Must be set before any database call. BeginTransaction gives its new command this same
        /// connection.
        /// </summary>
        public System.Data.SqlClient.SqlConnection Connection
		{		
			get {return sqlConn;}
			set {sqlConn = value;}
		}
        public int PracticeCurrencyID
		{		
			get {return intPracticeCurrencyID;}
			set {intPracticeCurrencyID = value;}
        }
        public double ConvGrossAmount1
        {
            get { return dblConvGrossAmount1; }
            set { dblConvGrossAmount1 = value; }
        }

		#endregion		

		#region Database Access
		/// <summary>
		/// Starts a transaction that later InsertData and DeleteBatchData calls join. An already
		/// open connection is closed and reopened first, so the transaction always begins on a
		/// fresh open. On failure it returns false with the exception text in ErrorMsg, and
		/// boolInTran is not changed.
		/// </summary>
		public bool BeginTransaction()
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }

                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new System.Data.SqlClient.SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;

                boolInTran = true;

                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }

        /// <summary>
        /// Commits the shared transaction, then frees the command and closes the connection. It
        /// returns nothing, so a failure shows only in ErrorMsg. If a step throws, the steps after
        /// it, including clearing boolInTran, do not run.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
            }
        }

        /// <summary>
        /// Discards the shared transaction the same way CommitTransaction keeps it. It is the only
        /// path that undoes a failed InsertData or DeleteBatchData made inside BeginTransaction,
        /// because those methods roll back only transactions they opened themselves.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
            }
        }
		#endregion

        public MultipleJournal()
        {
            InitDatabaseFields();
        }

		/// <summary>
		/// Sends NULL when the year is 1 or less. For example, the default new DateTime(1,1,1)
		/// becomes DBNull, while any date from year 2 onward is sent as given.
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue) 
		{
			objCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(strParameterName,System.Data.SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = dtValue.Year>1?(object) dtValue:Convert.DBNull;
		}
		/// <summary>
		/// A null string is sent as a Char NULL. Any other string is trimmed and sent as VarChar,
		/// so "  JV12 " is stored as "JV12", and an empty string stays empty rather than becoming
		/// NULL.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue) 
		{
            if (strValue == null)
            {
                objCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(strParameterName, System.Data.SqlDbType.Char));
                objCmd.Parameters[strParameterName].Value = Convert.DBNull;
            }
            else
            {
                objCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(strParameterName, System.Data.SqlDbType.VarChar));
                objCmd.Parameters[strParameterName].Value = strValue.Trim();
            }
		}
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue) 
		{
			objCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(strParameterName,System.Data.SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}
		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue) 
		{
			objCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter(strParameterName,System.Data.SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}
        /// <summary>
        /// Builds the nominal-journal grid. With boolSummary true it returns one row per TranID,
        /// holding the debit total and the debit and credit accounts. Otherwise it returns one row
        /// per line. A failure returns the rows added so far with the error in ErrorMsg, so an
        /// empty table does not prove there is no data.
        /// </summary>
        public DataTable FetchGridData(bool boolSummary, string TransactionYear)
		{
            DataTable objTrans = new DataTable();
            strSQL = "SELECT J.TranID, J.ID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
            strSQL += "J.TranSubType, J.HeaderNarration, J.NominalID, J.CostCentreID, J.Debit, J.Credit, ";
            strSQL += "J.RefNo, J.DocNo, J.Narration, N.Code NominalCode, N.Description NominalDesc, ";
            strSQL += "C.Code CostCentreCode, C.Description CostCentreDesc, J.YearFlag ";
            strSQL += "FROM Journal J ";
            strSQL += "LEFT JOIN NominalAnalysis N on J.NominalID = N.ID ";
            strSQL += "LEFT JOIN CostCentre C on J.CostCentreID = C.ID ";
            strSQL += "LEFT JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            strSQL += "WHERE J.TranType = 'Nominal Journal' ";
            // Only these two exact texts filter on YearFlag. Any other value, including null,
            // returns lines of every year.
            if (TransactionYear == "Current Year Transactions")
                strSQL += "AND J.YearFlag = 'C' ";
            else if(TransactionYear == "Previous Year Transactions")
                strSQL += "AND J.YearFlag = 'L' ";
            // Ordering by TranID is what makes the summary work. A group is closed whenever TranID
            // changes, so the lines of one journal must arrive next to each other.
            strSQL += "ORDER BY J.TranID, N.Code, N.Description ";
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                // A connection left open by an earlier call is closed first, because opening an
                // already open connection throws.
                if (sqlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (boolSummary)
                {
                    objTrans.Columns.Add("ID", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("TranID", Type.GetType("System.Int32"));                   
                    objTrans.Columns.Add("TrnDate", Type.GetType("System.DateTime"));
                    objTrans.Columns.Add("DocNo", Type.GetType("System.String"));
                    objTrans.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                    objTrans.Columns.Add("HeaderNarration", Type.GetType("System.String"));
                    objTrans.Columns.Add("TranSubType", Type.GetType("System.String"));
                    objTrans.Columns.Add("Amount", Type.GetType("System.Decimal"));
                    objTrans.Columns.Add("DebitAc", Type.GetType("System.String"));
                    objTrans.Columns.Add("CreditAc", Type.GetType("System.String"));
                    objTrans.Columns.Add("YearFlag", Type.GetType("System.String"));
                    // Running state for the open group: the debit total, the TranID and line ID
                    // seen last, the account text of each side, and the flag of the last line.
                    double dblTrnAmount = 0;
                    int intCurTrnID = 0;
                    int intLastID = 0;
                    dblDebit = 0;
                    dblCredit = 0;
                    string strDebitAc = "";
                    string strCreditAc = "";
                    string strNominalRow = "";
                    string strYearFlag = "";

                    while (sqlReader.Read())
                    {
                        intID = Convert.ToInt32(sqlReader["ID"]);
                        intTranID = Convert.ToInt32(sqlReader["TranID"]);
                        // A zero here means no row has been read yet, so the first row opens the
                        // first group.
                        if (intCurTrnID == 0)
                            intCurTrnID = intTranID;
                        // A new TranID means the previous group is complete. Its row is added
                        // before the header fields are overwritten below. It therefore carries the
                        // DocNo, date, period and narration of the group's last line, and that
                        // line's ID.
                        if (intCurTrnID != intTranID)
                        {
                            objTrans.Rows.Add(new object[] { intLastID,intCurTrnID, dtTranDate, 
                                                            strDocNo,intPeriodNo, strPeriodDesc,
                                                            strHeaderNarration, strTranSubType, dblTrnAmount, strDebitAc,
                                                            strCreditAc, strYearFlag});
                            dblTrnAmount = 0;
                            strDebitAc = "";
                            strCreditAc = "";
                        }

                        // These are object fields, so after the call they hold the values of the
                        // last line read.
                        strDocNo = Convert.ToString(sqlReader["DocNo"]);
                        dtTranDate = Convert.ToDateTime(sqlReader["TranDate"]);
                        intPeriodNo = Convert.ToInt32(sqlReader["PeriodNo"]);
                        // Period text rule shared by all readers. Flag C with period 9999 shows
                        // Future Period, flag C with any other period shows the joined
                        // description, and every other flag shows Previous Year.
                        if (Convert.ToString(sqlReader["YearFlag"]) == "C")
                        {
                            if (intPeriodNo == 9999)
                                strPeriodDesc = "Future Period";
                            else
                                strPeriodDesc = Convert.ToString(sqlReader["PeriodDesc"]);
                        }
                        else
                        {
                            strPeriodDesc = "Previous Year";
                        }
                        strTranSubType = Convert.ToString(sqlReader["TranSubType"]);
                        strHeaderNarration = Convert.ToString(sqlReader["HeaderNarration"]);
                        dblDebit = Convert.ToDouble(sqlReader["Debit"]);
                        dblCredit = Convert.ToDouble(sqlReader["Credit"]);
                        // Account text is the code, four spaces, then the description. A line
                        // whose account finds no match in the LEFT JOIN gives only the four
                        // spaces.
                        strNominalRow = Convert.ToString(sqlReader["NominalCode"]) + "    " + Convert.ToString(sqlReader["NominalDesc"]);
                        strYearFlag = Convert.ToString(sqlReader["YearFlag"]);
                        // Each side keeps the first account that has a positive amount, and
                        // switches to Multiple as soon as a different account appears. Example:
                        // debits of 100 and 50 on 4000 and a credit of 150 on 2000 give DebitAc
                        // 4000 and CreditAc 2000. A further debit on 4100 would make DebitAc
                        // Multiple. Zero or negative amounts are ignored here.
                        if (dblDebit > 0)
                        {
                            if (strDebitAc.Trim().Length == 0)
                                strDebitAc = strNominalRow;
                            else if(strDebitAc != strNominalRow)
                                strDebitAc = "Multiple";
                        }
                        if (dblCredit > 0)
                        {
                            if (strCreditAc.Trim().Length == 0)
                                strCreditAc = strNominalRow;
                            else if (strCreditAc != strNominalRow)
                                strCreditAc = "Multiple";
                        }
                        // Only debits are added, so the example above yields an Amount of 150.
                        dblTrnAmount += dblDebit;
                        intCurTrnID = intTranID;
                        intLastID = intID;
                    }
                    // Emits the group still open when the reader ends, since intCurTrnID stays
                    // zero only if no row was read. At this point intID and intTranID equal the
                    // last line's values, the same values the loop would have used.
                    if(intCurTrnID > 0)
                    {
                        objTrans.Rows.Add(new object[] { intID,intTranID, dtTranDate, 
                                                            strDocNo,intPeriodNo, strPeriodDesc,
                                                            strHeaderNarration, strTranSubType, dblTrnAmount, strDebitAc,
                                                            strCreditAc, strYearFlag});
                    }
                }
                else
                {
                    objTrans.Columns.Add("ID", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("TranID", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("TrnDate", Type.GetType("System.DateTime"));
                    objTrans.Columns.Add("DocNo", Type.GetType("System.String"));
                    objTrans.Columns.Add("PeriodNo", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                    objTrans.Columns.Add("NominalID", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("NominalAccount", Type.GetType("System.String"));
                    objTrans.Columns.Add("CostCentreID", Type.GetType("System.Int32"));
                    objTrans.Columns.Add("CostCentre", Type.GetType("System.String"));
                    objTrans.Columns.Add("RefNo", Type.GetType("System.String"));
                    objTrans.Columns.Add("Notes", Type.GetType("System.String"));
                    objTrans.Columns.Add("DebitAmount", Type.GetType("System.Decimal"));
                    objTrans.Columns.Add("CreditAmount", Type.GetType("System.Decimal"));
                    objTrans.Columns.Add("YearFlag", Type.GetType("System.String"));
                    
                    while (sqlReader.Read())
                    {
                        // Same period rule as the summary branch, read straight from the reader.
                        if (Convert.ToString(sqlReader["YearFlag"]) == "C")
                        {
                            if (Convert.ToInt32(sqlReader["PeriodNo"]) == 9999)
                                strPeriodDesc = "Future Period";
                            else
                                strPeriodDesc = Convert.ToString(sqlReader["PeriodDesc"]);
                        }
                        else
                        {
                            strPeriodDesc = "Previous Year";
                        }
                        // One row per line, with the account and the cost centre each shown as
                        // code, four spaces and description. Convert throws on a database NULL in
                        // ID, TranID, TranDate, PeriodNo, NominalID, CostCentreID, Debit or
                        // Credit. That ends the loop in the catch with the rows read so far.
                        objTrans.Rows.Add(new object[] { Convert.ToInt32(sqlReader["ID"]), Convert.ToInt32(sqlReader["TranID"]), Convert.ToDateTime(sqlReader["TranDate"]), 
                                                            Convert.ToString(sqlReader["DocNo"]),Convert.ToInt32(sqlReader["PeriodNo"]), strPeriodDesc, 
                                                            Convert.ToInt32(sqlReader["NominalID"]), Convert.ToString(sqlReader["NominalCode"]) + "    " + Convert.ToString(sqlReader["NominalDesc"]), 
                                                            Convert.ToInt32(sqlReader["CostCentreID"]), Convert.ToString(sqlReader["CostCentreCode"]) + "    " + Convert.ToString(sqlReader["CostCentreDesc"]), 
                                                            Convert.ToString(sqlReader["RefNo"]), Convert.ToString(sqlReader["Narration"]), Convert.ToDouble(sqlReader["Debit"]), Convert.ToDouble(sqlReader["Credit"]),
                                                           Convert.ToString(sqlReader["YearFlag"])})
                                            ; 
                    }
                }
                sqlReader.Close();
                sqlComm.Dispose();               
            }
            catch (System.Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
            }
			return objTrans;
		}
        /// <summary>
        /// Returns every nominal-journal line of one TranID in ID order, with account, cost centre
        /// and currency details, or null on failure. The typed columns are declared first so that
        /// Fill loads them by name. YearFlag is not declared, so Fill adds it as an extra column.
        /// </summary>
        public System.Data.DataTable FetchData(int intTrnID)
        {
            DataTable objTrans = null;
            SqlDataAdapter sqlAdapter = null;
            try
            {
                sqlComm = new System.Data.SqlClient.SqlCommand();
                sqlComm.Connection = sqlConn;
                objTrans = new System.Data.DataTable();
                objTrans.Columns.Add("ID", Type.GetType("System.Int64"));
                objTrans.Columns.Add("TranID", Type.GetType("System.Int64"));
                objTrans.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                objTrans.Columns.Add("PeriodNo", Type.GetType("System.Int64"));
                objTrans.Columns.Add("PeriodDesc", Type.GetType("System.String"));
                objTrans.Columns.Add("TranSubType", Type.GetType("System.String"));
                objTrans.Columns.Add("HeaderNarration", Type.GetType("System.String"));
                objTrans.Columns.Add("NominalID", Type.GetType("System.Int64"));
                objTrans.Columns.Add("NominalCode", Type.GetType("System.String"));
                objTrans.Columns.Add("DocNo", Type.GetType("System.String"));
                objTrans.Columns.Add("RefNo", Type.GetType("System.String"));
                objTrans.Columns.Add("CostCentreID", Type.GetType("System.Int64"));
                objTrans.Columns.Add("NominalDesc", Type.GetType("System.String"));
                objTrans.Columns.Add("Narration", Type.GetType("System.String"));
                objTrans.Columns.Add("Debit", Type.GetType("System.Double"));
                objTrans.Columns.Add("Credit", Type.GetType("System.Double"));
                objTrans.Columns.Add("CostCentreCode", Type.GetType("System.String"));
                objTrans.Columns.Add("CostCentreDesc", Type.GetType("System.String"));
                objTrans.Columns.Add("Locked", Type.GetType("System.String"));
                objTrans.Columns.Add("CurrencySymbol", Type.GetType("System.String"));
                objTrans.Columns.Add("CurrencyAmount", Type.GetType("System.Decimal"));
                objTrans.Columns.Add("CurrencyID", Type.GetType("System.Int64"));

                sqlAdapter = new System.Data.SqlClient.SqlDataAdapter();
                strSQL = "SELECT J.ID, J.TranID, J.TranDate, J.PeriodNo, PD.PeriodDesc,  ";
                strSQL += "J.TranSubType, J.HeaderNarration, J.NominalID, N.Code NominalCode,";
                strSQL += "J.DocNo, J.RefNo, J.CostCentreID, N.Description NominalDesc, ";
                strSQL += "J.Narration, J.Debit, J.Credit, CC.Code CostCentreCode, ";
                strSQL += "CC.Description CostCentreDesc, N.Locked, J.YearFlag,J.ConvGrossAmount1 as CurrencyAmount, ";
                strSQL += "currency.CurrencySymbol,N.currencyID ";
                strSQL += "FROM Journal J ";
                strSQL += "LEFT JOIN NominalAnalysis N on J.NominalID = N.ID ";
                strSQL += "LEFT JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "LEFT JOIN CostCentre CC ON J.CostCentreID = CC.ID ";
                strSQL += "LEFT JOIN currency ON currency.ID = N.currencyID ";
                // Joins currency only when it is not the practice currency. Accounts held in the
                // practice currency therefore get a NULL CurrencySymbol while CurrencyID still
                // holds their currencyID. Example: with PracticeCurrencyID 1, an account in
                // currency 1 shows no symbol, and one in currency 3 shows currency 3's symbol. The
                // condition is added before WHERE because it belongs to the join.
                if (PracticeCurrencyID > 0)
                    strSQL += " and currency.ID<>" + PracticeCurrencyID;
                // The TranType filter keeps lines of other journal types that share the same
                // TranID out of the result.
                strSQL += " WHERE TranID = @TrnID and TranType = 'Nominal Journal' ";
                strSQL += "Order By J.ID";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TrnID",System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TrnID"].Value = intTrnID;
                sqlAdapter.SelectCommand = sqlComm;
                // Fill opens the connection itself if it is closed. It is closed explicitly
                // afterwards either way.
                sqlAdapter.Fill(objTrans);
                sqlConn.Close();
                sqlAdapter.Dispose();
                sqlComm.Dispose();
                return objTrans;
            }
            catch (System.Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                sqlConn.Close();
                sqlAdapter.Dispose();
                sqlComm.Dispose();
                return null;
            }
        }
		/// <summary>
		/// Loads the line whose ID is in intID into the fields, after resetting them. When no row
		/// matches it still returns true with every field at its empty value, and only a thrown
		/// exception returns false. TranID, TranType, header narration and audit fields are not
		/// read.
		/// </summary>
		public bool FetchData()
        {
            InitDatabaseFields();
            strSQL = "SELECT J.DocNO, J.RefNO, J.CostCentreID, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
            strSQL += "J.NominalID, J.Debit, J.Credit, J.Narration, J.YearFlag ";
            strSQL += "FROM Journal J ";
            strSQL += "LEFT JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            strSQL += "WHERE ID = @ID ";
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                AddIntParameter(sqlComm, "@ID", intID);
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    strDocNo = sqlReader["DocNO"].ToString();
                    strRefNo = sqlReader["RefNO"].ToString();
                    strNarration = sqlReader["Narration"].ToString();
                    // ToString on a DBNull column gives an empty string, so these length checks
                    // skip NULL columns and keep the reset value.
                    if (sqlReader["TranDate"].ToString().Length > 0)
                        dtTranDate = Convert.ToDateTime(sqlReader["TranDate"].ToString());
                    if (sqlReader["PeriodNo"].ToString().Length > 0)
                        intPeriodNo = Convert.ToInt32(sqlReader["PeriodNo"]);
                    // Same period rule as FetchGridData.
                    if (Convert.ToString(sqlReader["YearFlag"]) == "C")
                    {
                        if (intPeriodNo == 9999)
                            strPeriodDesc = "Future Period";
                        else
                            strPeriodDesc = Convert.ToString(sqlReader["PeriodDesc"]);
                    }
                    else
                    {
                        strPeriodDesc = "Previous Year";
                    }
                    if (sqlReader["NominalID"].ToString().Length > 0)
                        intNominalID = Convert.ToInt32(sqlReader["NominalID"].ToString());
                    if (sqlReader["Debit"].ToString().Length > 0)
                        dblDebit = Convert.ToDouble(sqlReader["Debit"].ToString());
                    if (sqlReader["Credit"].ToString().Length > 0)
                        dblCredit = Convert.ToDouble(sqlReader["Credit"].ToString());
                    if (sqlReader["CostCentreID"].ToString().Length > 0)
                        intCostCentreID = Convert.ToInt32(sqlReader["CostCentreID"]);
                }
                sqlReader.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (System.Exception err)
            {
                ErrorMsg = err.ToString();
                strErrType = "System";
                return false;
            }
		}
		/// <summary>
		/// Writes the current field values as one Journal line and updates the account balance.
		/// Outside a shared transaction it opens, commits and closes its own. Inside one it only
		/// runs its commands and leaves commit or rollback to the caller. It shows a wait cursor
		/// while it works.
		/// </summary>
		public bool InsertData()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
            {
                if (boolInTran == false)
                {
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();

                    //// Start database transaction
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                // A TranID of zero or less asks for a new journal number: the highest
                // nominal-journal TranID plus one. For example, a maximum of 41 gives 42. The
                // number stays in intTranID, so later InsertData calls on this object add their
                // lines to the same journal.
                if (intTranID <= 0)
                {
                    strSQL = "SELECT MAX(TRANID) AS MAXID FROM JOURNAL ";
                    strSQL += "WHERE TranType = 'Nominal Journal' ";
                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;
                    
                    sqlReader = sqlComm.ExecuteReader();
                    // Used when no nominal journal exists yet, since MAX then returns NULL.
                    intTranID = 1;
                    if (sqlReader.Read())
                        if(sqlReader["MAXID"] != DBNull.Value)
                            intTranID = Convert.ToInt32(sqlReader["MAXID"]) + 1;
                    // The reader must be closed before the same command can run the INSERT.
                    sqlReader.Close();

                }
                strSQL = "INSERT INTO Journal (DocNo, TranDate, PeriodNo, TranType, TranSubType, ";
                strSQL += "TranID, HeaderNarration, NominalID, RefNo, CostCentreID, Narration, ";
                strSQL += "Debit, Credit, YearFlag, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,ConvGrossAmount1) ";
                strSQL += "VALUES (@DocNo, @TranDate, @PeriodNo, @TranType, @TranSubType, ";
                strSQL += "@TranID, @HeaderNarration, @NominalID, @RefNo, @CostCentreID, ";
                strSQL += "@Narration, @Debit, @Credit, @YearFlag, @CreatedBy, @CreatedOn, ";
                strSQL += "@LastChangedBy, @LastChangedOn,@ConvGrossAmount1)";

                // Clearing removes parameters left on the shared command by an earlier call in the
                // same transaction.
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;

                AddCharParameter(sqlComm, "@DocNo", strDocNo);
                AddDateParameter(sqlComm, "@TranDate", dtTranDate);
                AddIntParameter(sqlComm, "@PeriodNo", intPeriodNo);
                AddCharParameter(sqlComm, "@TranType", strTranType);
                AddCharParameter(sqlComm, "@TranSubType", strTranSubType);
                AddIntParameter(sqlComm, "@TranID", intTranID);
                AddCharParameter(sqlComm, "@HeaderNarration", strHeaderNarration);
                AddIntParameter(sqlComm, "@NominalID", intNominalID);
                AddCharParameter(sqlComm, "@RefNo", strRefNo);
                AddIntParameter(sqlComm, "@CostCentreID", intCostCentreID);
                AddCharParameter(sqlComm, "@Narration", strNarration);
                AddDblParameter(sqlComm, "@Debit", dblDebit);
                AddDblParameter(sqlComm, "@Credit", dblCredit);
                // Every inserted line is written with YearFlag C.
                AddCharParameter(sqlComm, "@YearFlag","C");
                AddIntParameter(sqlComm, "@CreatedBy", intCreatedBy);
                AddDateParameter(sqlComm, "@CreatedOn", dtCreatedOn);
                AddIntParameter(sqlComm, "@LastChangedBy", intLastChangedBy);
                AddDateParameter(sqlComm, "@LastChangedOn", dtLastChangedOn);
                AddDblParameter(sqlComm, "@ConvGrossAmount1", dblConvGrossAmount1);
                sqlComm.ExecuteNonQuery();
                // Lines in period 9999 skip the balance call. Otherwise the call receives the same
                // command, which carries the current transaction.
                if (intPeriodNo != 9999)
                    Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblCredit, dblDebit);
                // Only a transaction opened by this call is committed and closed here.
                if (boolInTran == false)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(System.Exception err)
			{
				strErrMsg = err.ToString();
				strErrType = "System";
                // Inside a shared transaction nothing is rolled back here, so the caller has to
                // call RollbackTransaction. The Connection check skips a transaction that has
                // already completed.
                if (boolInTran == false)
                {
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    sqlConn.Close();
                }
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
        /// <summary>
        /// Deletes all nominal-journal lines with the current TranID, with the same transaction
        /// handling as InsertData. Only SqlException is caught and turned into false. Other
        /// exceptions propagate to the caller.
        /// </summary>
        public bool DeleteBatchData()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (boolInTran == false)
                {
                    sqlComm = new System.Data.SqlClient.SqlCommand();
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // The balance call runs before the DELETE, while the lines of this TranID still
                // exist. It uses the same command and transaction, so when the transaction is
                // local a failed DELETE rolls both back.
                Functions.UpdateNomAnalBalance(sqlComm, true, intTranID, "Nominal Journal");
                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                strSQL += "TranType = 'Nominal Journal' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.ExecuteNonQuery();
                if (boolInTran == false)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (System.Data.SqlClient.SqlException err)
            {
                ErrorMsg = err.ToString();
                if (boolInTran == false)
                {
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Deletes the single line whose ID is in intID, after the balance call for that line. It
        /// always works in a transaction of its own that it commits before returning. Because it
        /// never checks boolInTran, it does not join a transaction started by BeginTransaction.
        /// </summary>
        public bool DeleteOneData()
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new System.Data.SqlClient.SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;
                
                // The balance call comes before the DELETE, so it runs while the line still
                // exists.
                Functions.UpdateNomAnalBalance(sqlComm, intID, true);

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = "DELETE FROM Journal WHERE ID = @ID ";
                AddIntParameter(sqlComm, "@ID", intID);
                sqlComm.ExecuteNonQuery();

                sqlTran.Commit();
                sqlComm.Dispose();
                return true;
            }
            catch (System.Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                // Rolls back only if the transaction has not already completed.
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                if (sqlComm != null)
                    sqlComm.Dispose();
                return false;
            }

        }
        /// <summary>
        /// Records a lock for this journal through UserLock, keyed by LastChangedBy as the user,
        /// the fixed code ME and TranID, so both must be set first. When the lock is refused,
        /// ErrorMsg gets the lock's message with this journal's wording appended.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolValue;
                UserLock objlock = new UserLock();
                //// Get the connection
                objlock.Connection = this.Connection;

                //// Set the user id
                objlock.UserID = this.LastChangedBy;
                //// Set the application code
                objlock.LockCode = "ME";
                //// Set the Transaction ID
                objlock.LockUNO = this.TranID;
                //// Insert the lock
                boolValue = objlock.Insertlock();

                if (boolValue==false)
                    this.ErrorMsg = objlock.ErrorMsg + "this Multiple Entry Journal";

                return boolValue;
            }
            catch (System.Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }
        /// <summary>
        /// Releases a lock by passing the same three values as SetLock. LastChangedBy and TranID
        /// must therefore still hold what they held when SetLock ran.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolValue;
                UserLock objlock = new UserLock();
                //// Get the connection
                objlock.Connection = this.Connection;

                //// Set the user id
                objlock.UserID = this.LastChangedBy;
                //// Set the application code
                objlock.LockCode = "ME";
                //// Set the Transaction ID
                objlock.LockUNO = this.TranID;
                //// Release the lock
                boolValue = objlock.Releaselock();
                return boolValue;
            }
            catch (System.Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }
	}
}
