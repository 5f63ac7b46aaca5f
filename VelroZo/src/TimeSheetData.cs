/*
 * Holds the fields of one time journal entry, its batch header and its review state as plain
 * properties, and reads one staff member's time transactions for a batch from SQL Server into a
 * display table. FetchBatchData takes its filter values from the BatchID, StaffID and YrPrefix
 * properties, so those, along with Connection and DefaultCostCode, must be set before it is
 * called. Each returned row carries lookup codes joined in from the client, job, analysis,
 * activity and cost centre tables, and a fallback chain fills in a missing cost code. The bool
 * constructor also prepares a weekly grid table with one column per weekday plus totals. Database
 * errors come back as a null result, with the message left in ErrorMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;


namespace VelroZo
{
    /// <summary>
    /// Time Data Module
    /// </summary>
    public partial class TimeSheetData
    {
        #region "Variable Declaration"
    
        /// <summary>
        /// Connection that FetchBatchData queries through. It is opened on demand when closed and
        /// is left open after a successful read.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Second connection held apart from sqlConn and exposed through BrowseConnection.
        /// FetchBatchData does not use it.
        /// </summary>
        private SqlConnection sqlBrowseConn;

        private double dblCostUnits;
        private int intID;
        private int intBatchID;
        private string strTranType;
        private string strSubTranType;
        private string strBatchNo;
        private int intStaffID;
        private DateTime dtPostDate;
        private DateTime dtBatchDate;
        private string strRefNo;
        private double dblAccUnits;
        private double dblBatchTotal;
        private double dblCheckTotal;
        private string strNarration;
        private DateTime dtTranDate;
        private int intClientID;
        private int intJobID;
        private int intCostID;
        private int intWIPDrID;
        private int intWIPCrID;
        private int intActivityID;
        private double dblUnits;
        private int intRateID;
        /// <summary>
        /// Starts at zero explicitly. The Rate property exposes the double dblRate below, not this
        /// integer.
        /// </summary>
        private int intRate = 0;
        private double dblRate;
        private double dblNetAmount;
        private double dblDiscPercent;
        private double dblDiscAmount;
        private double dblSurchargePercent;
        private double dblSurchargeAmount;
        private double dblCap;
        private double dblGrossAmount;
        private double dblBalance;
        /// <summary>
        /// Held as text rather than bool. In FetchBatchData only the exact text "Yes" counts as
        /// passed.
        /// </summary>
        private string strPassed;
        private string strRateSource;
        private string strStaffName;
        private int intGradeID;
        private int intLogonUser;
        /// <summary>
        /// Year prefix that FetchBatchData matches against the YRPREFIX column, so rows of other
        /// years with the same batch ID are left out.
        /// </summary>
        private int intYrPrefix;
        private string strErrMsg;
        private string strCalculatedPassed;
        private double dblCalculatedChargeable;
        private double dblCalculatedNonChargeable;
        private double dblCostRate;
        private double dblCostAmount;
        private double dblChargeable;
        private double dblNonChargeable;
        private double dblTotal;
        private double dblOverTime;
        /// <summary>
        /// Fallback cost code that FetchBatchData uses when a row has no cost centre code of its
        /// own and no code comes from its job.
        /// </summary>
        private string strDefaultCostCode;
        private DataTable dtblStaff;
        private DateTime dtBatchStartDate;
        private DateTime dtBatchEndDate;
        public DateTime PracticeStartDate;
        public DateTime PracticeEndDate;
        public string TimeUnitType;
        /// <summary>
        /// FetchBatchData overwrites these review fields on each row it reads. After the call they
        /// hold the values of the last row read, or keep their earlier values if no row matched.
        /// </summary>
        public string Reviewed;
        public int ReviewedBy;
        public DateTime ReviewedOn;
        #endregion

        private int intRowIndex;
        /// <summary>
        /// These public fields also back the StartTime and FinishTime properties, so writing either
        /// the field or the property changes the same value.
        /// </summary>
        public DateTime sStartTime;
        public DateTime sFinishTime;
        /// <summary>
        /// Defaults to "C" and can be changed from outside only through the setter-only
        /// FilterOption property.
        /// </summary>
        private string strFilterOption = "C";
        private string strBatchType = "";
        /// <summary>
        /// Defaults to "C". FetchBatchData takes its own YearFlag parameter and does not read this
        /// field.
        /// </summary>
        public string sYearFlag = "C";

        /// <summary>
        /// Time Journal BrowseConnection string.
        /// </summary>		
        public SqlConnection Connection
        {
            // Must be assigned before FetchBatchData runs, because that method reads its State to
            // decide whether to open it.
            get { return sqlConn; }
            set { sqlConn = value; }
        }

        /// <summary>
        /// Time Journal BrowseConnection string.
        /// </summary>		
        public SqlConnection BrowseConnection
        {
            get { return sqlBrowseConn; }
            set { sqlBrowseConn = value; }
        }
        /// <summary>
        /// Time Journal ID.
        /// </summary>		
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        /// <summary>
        /// Time Journal BatchID.
        /// </summary>		
        public int BatchID
        {
            // Sent as @BATCHID by FetchBatchData to choose which batch's rows are returned.
            get { return intBatchID; }
            set { intBatchID = value; }
        }

        /// <summary>
        /// Time Journal BatchNo.
        /// </summary>		
        public string BatchNo
        {
            get { return strBatchNo; }
            set { strBatchNo = value; }
        }

        /// <summary>
        /// Time Journal TranType.
        /// </summary>		
        public string TranType
        {
            get { return strTranType; }
            set { strTranType = value; }
        }

        /// <summary>
        /// Time Journal SubTranType.
        /// </summary>		
        public string SubTranType
        {
            get { return strSubTranType; }
            set { strSubTranType = value; }
        }


        /// <summary>
        /// Time Journal sBatchType.
        /// </summary>		
        public string BatchType
        {
            get { return strBatchType; }
            set { strBatchType = value; }
        }

        /// <summary>
        /// Time Journal StaffID.
        /// </summary>		
        public int StaffID
        {
            // Sent as @STAFFID. FetchBatchData returns only this staff member's rows within the
            // batch.
            get { return intStaffID; }
            set { intStaffID = value; }
        }

        /// <summary>
        /// Time Journal PostDate.
        /// </summary>		
        public DateTime PostDate
        {
            get { return dtPostDate; }
            set { dtPostDate = value; }
        }

        /// <summary>
        /// Time Journal BatchDate.
        /// </summary>		
        public DateTime BatchDate
        {
            get { return dtBatchDate; }
            set { dtBatchDate = value; }
        }

        /// <summary>
        /// Time Journal RefNo.
        /// </summary>		
        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }

        /// <summary>
        /// Time Journal AccUnits.
        /// </summary>		
        public double AccUnits
        {
            get { return dblAccUnits; }
            set { dblAccUnits = value; }
        }

        /// <summary>
        /// Time Journal BatchTotal.
        /// </summary>		
        public double BatchTotal
        {
            get { return dblBatchTotal; }
            set { dblBatchTotal = value; }
        }

        /// <summary>
        /// Time Journal CheckTotal.
        /// </summary>		
        public double CheckTotal
        {
            get { return dblCheckTotal; }
            set { dblCheckTotal = value; }
        }

        /// <summary>
        /// Time Journal Narration.
        /// </summary>		
        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }

        /// <summary>
        /// Time Journal TranDate.
        /// </summary>		
        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }

        /// <summary>
        /// Time Journal ClientID.
        /// </summary>		
        public int ClientID
        {
            get { return intClientID; }
            set { intClientID = value; }
        }

        /// <summary>
        /// Time Journal JobID.
        /// </summary>		
        public int JobID
        {
            get { return intJobID; }
            set { intJobID = value; }
        }

        /// <summary>
        /// Time Journal RowIndex.
        /// </summary>		
        public int RowIndex
        {
            get { return intRowIndex; }
            set { intRowIndex = value; }
        }

        /// <summary>
        /// Time Journal CostID.
        /// </summary>		
        public int CostID
        {
            get { return intCostID; }
            set { intCostID = value; }
        }

        /// <summary>
        /// Time Journal WIPDrID.
        /// </summary>		
        public int WIPDrID
        {
            get { return intWIPDrID; }
            set { intWIPDrID = value; }
        }

        /// <summary>
        /// Time Journal WIPCrID.
        /// </summary>		
        public int WIPCrID
        {
            get { return intWIPCrID; }
            set { intWIPCrID = value; }
        }

        /// <summary>
        /// Time Journal ActivityID.
        /// </summary>		
        public int ActivityID
        {
            get { return intActivityID; }
            set { intActivityID = value; }
        }

        /// <summary>
        /// Time Journal Units.
        /// </summary>		
        public double Units
        {
            get { return dblUnits; }
            set { dblUnits = value; }
        }

        /// <summary>
        /// Time Journal Cost Units.
        /// </summary>		
        public double CostUnits
        {
            get { return dblCostUnits; }
            set { dblCostUnits = value; }
        }

        /// <summary>
        /// Time Journal RateID.
        /// </summary>		
        public int RateID
        {
            get { return intRateID; }
            set { intRateID = value; }
        }

        /// <summary>
        /// Time Journal Rate.
        /// </summary>		
        public double Rate
        {
            get { return dblRate; }
            set { dblRate = value; }
        }

        /// <summary>
        /// Time Journal NetAmount.
        /// </summary>		
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        /// <summary>
        /// Time Journal DiscPercent.
        /// </summary>		
        public double DiscPercent
        {
            get { return dblDiscPercent; }
            set { dblDiscPercent = value; }
        }

        /// <summary>
        /// Time Journal DiscAmount.
        /// </summary>		
        public double DiscAmount
        {
            get { return dblDiscAmount; }
            set { dblDiscAmount = value; }
        }

        /// <summary>
        /// Time Journal SurchargePercent.
        /// </summary>		
        public double SurchargePercent
        {
            get { return dblSurchargePercent; }
            set { dblSurchargePercent = value; }
        }

        /// <summary>
        /// Time Journal SurchargeAmount.
        /// </summary>		
        public double SurchargeAmount
        {
            get { return dblSurchargeAmount; }
            set { dblSurchargeAmount = value; }
        }

        /// <summary>
        /// Time Journal Cap.
        /// </summary>		
        public double Cap
        {
            get { return dblCap; }
            set { dblCap = value; }
        }

        /// <summary>
        /// Time Journal GrossAmount.
        /// </summary>		
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }

        /// <summary>
        /// Time Journal Balance.
        /// </summary>		
        public double Balance
        {
            get { return dblBalance; }
            set { dblBalance = value; }
        }
        /// <summary>
        /// Time Journal Passed.
        /// </summary>		
        public string Passed
        {
            get { return strPassed; }
            set { strPassed = value; }
        }

        /// <summary>
        /// Time Journal Rate Source.
        /// </summary>		
        public string RateSource
        {
            get { return strRateSource; }
            set { strRateSource = value; }
        }

        /// <summary>
        /// Time Journal Staff Name.
        /// </summary>		
        public string StaffName
        {
            get { return strStaffName; }
            set { strStaffName = value; }
        }

        /// <summary>
        /// Time Journal Grade ID.
        /// </summary>		
        public int GradeID
        {
            get { return intGradeID; }
            set { intGradeID = value; }
        }

        /// <summary>
        /// Time Journal Logon User.
        /// </summary>		
        public int LogonUser
        {
            get { return intLogonUser; }
            set { intLogonUser = value; }
        }

        /// <summary>
        /// Time Journal Year Prefix.
        /// </summary>		
        public int YrPrefix
        {
            get { return intYrPrefix; }
            set { intYrPrefix = value; }
        }

        /// <summary>
        /// Time Journal Default Cost Code.
        /// </summary>		
        public string DefaultCostCode
        {
            get { return strDefaultCostCode; }
            set { strDefaultCostCode = value; }
        }

        /// <summary>
        /// Time Journal Rate filter Option.
        /// </summary>		
        public string FilterOption
        {
            set { strFilterOption = value; }
        }

        /// <summary>
        /// Time Journal ErrorMsg.
        /// </summary>		
        public string ErrorMsg
        {
            // Set to the SqlException message when FetchBatchData fails and returns null. It is
            // not reset on success, so read it only when the result is null.
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        /// <summary>
        /// Time Journal CalculatedPassed.
        /// </summary>		
        public string CalculatedPassed
        {
            get { return strCalculatedPassed; }
            set { strCalculatedPassed = value; }
        }

        /// <summary>
        /// Time Journal CalculatedChargeable.
        /// </summary>
        public double CalculatedChargeable
        {
            get { return dblCalculatedChargeable; }
            set { dblCalculatedChargeable = value; }
        }

        /// <summary>
        /// Time Journal CostRate.
        /// </summary>
        public double CostRate
        {
            get { return dblCostRate; }
            set { dblCostRate = value; }
        }

        /// <summary>
        /// Time Journal CostAmount.
        /// </summary>
        public double CostAmount
        {
            get { return dblCostAmount; }
            set { dblCostAmount = value; }
        }

        public double Chargeable
        {
            get { return dblChargeable; }
            set { dblChargeable = value; }
        }

        public double NonChargeable
        {
            get { return dblNonChargeable; }
            set { dblNonChargeable = value; }
        }

        public double Total
        {
            get { return dblTotal; }
            set { dblTotal = value; }
        }

        public double OverTime
        {
            get { return dblOverTime; }
            set { dblOverTime = value; }
        }

        public double CalculatedNonChargeable
        {
            get { return dblCalculatedNonChargeable; }
            set { dblCalculatedNonChargeable = value; }
        }

        public DateTime StartTime
        {
            get { return sStartTime; }
            set { sStartTime = value; }
        }

        public DateTime FinishTime
        {
            get { return sFinishTime; }
            set { sFinishTime = value; }
        }

        /// <summary>
        /// constructor initializes no initial values
        /// </summary>
        public TimeSheetData()
        {
        }

        /// <summary>
        /// A field initializer creates this table, so it exists under either constructor. Only the
        /// bool constructor gives it columns, so under the parameterless one it stays an empty
        /// table with no columns.
        /// </summary>
        private DataTable dtbl = new DataTable();
        private ArrayList WipIDs = new System.Collections.ArrayList();
        public string strMultyLineID = "";

        /// <summary>
        /// Constructor initializes Data table.
        /// </summary>	
        public TimeSheetData(bool TimeManager)
        {
            // Builds the weekly grid layout: ID and Name as text, one double column for each
            // weekday from Monday to Sunday, then Total, OS and OT, then Pass, Record, Chargeable,
            // NonChargeable, Review and Record1. Any code that fills rows by position must follow
            // this exact order.
            dtbl.Columns.Add("ID", System.Type.GetType("System.String"));
            dtbl.Columns.Add("Name", System.Type.GetType("System.String"));
            dtbl.Columns.Add("Mon", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Tue", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Wed", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Thu", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Fri", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Sat", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Sun", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Total", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("OS", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("OT", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Pass", System.Type.GetType("System.String"));
            dtbl.Columns.Add("Record", System.Type.GetType("System.String"));
            dtbl.Columns.Add("Chargeable", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("NonChargeable", System.Type.GetType("System.Double"));
            dtbl.Columns.Add("Review", System.Type.GetType("System.String"));
            dtbl.Columns.Add("Record1", System.Type.GetType("System.String"));
        }

        /// <summary>
        /// Functin to fetch  batch Informatio.
        /// </summary>
        public DataTable FetchBatchData(string DateFormat, string YearFlag)
        {
            // Shows the wait cursor for the whole query. The success path and the SqlException
            // path both set it back to the default.
            Cursor.Current = Cursors.WaitCursor;

            // A new table is built on every call, so each caller gets its own result rather than a
            // shared table that was refilled.
            DataTable datTable = new DataTable();

            // Every lookup is a LEFT OUTER JOIN, so a WIP row with no matching client, job,
            // analysis, activity or cost centre is still returned, with that code as NULL. The
            // name is reached through the client, so a row with no client also has no name.
            string strSQLComm = "select T.*, C.CODE AS CLIENTCODE, ";
            strSQLComm = strSQLComm + "N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE, CC.CODE AS COSTCODE ";
            strSQLComm = strSQLComm + "FROM WIP T LEFT OUTER JOIN ";
            strSQLComm = strSQLComm + "CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN ";
            strSQLComm = strSQLComm + "JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN ";
            strSQLComm = strSQLComm + "WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ";
            strSQLComm = strSQLComm + "ACTIVITY A ON  T.ACTIVITYID = A.ID LEFT OUTER JOIN ";
            // Filters on batch, staff, transaction type and year prefix, and returns rows in
            // ascending WIP ID order.
            strSQLComm = strSQLComm + "COSTCENTRE CC ON  T.COSTCENTREID = CC.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE T.BATCHID = @BATCHID AND T.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX ORDER BY T.ID";

            // The command runs on Connection, not BrowseConnection.
            SqlCommand sqlComm = new SqlCommand(strSQLComm, Connection);

            sqlComm.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            sqlComm.Parameters["@BATCHID"].Value = intBatchID;

            sqlComm.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            sqlComm.Parameters["@STAFFID"].Value = intStaffID;

            // The transaction type is fixed to "Time" instead of coming from the TranType
            // property, so only time entries are returned whatever TranType holds.
            sqlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            sqlComm.Parameters["@TRANTYPE"].Value = "Time";

            sqlComm.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            sqlComm.Parameters["@YRPREFIX"].Value = intYrPrefix;


            // Declared outside the try so that the SqlException handler can close it if
            // ExecuteReader had already succeeded.
            SqlDataReader sqlReader = null;

            try
            {
                // Opens the connection only when it is fully closed and reuses one that is already
                // open. After a successful call nothing below closes it, so the next call finds it
                // open.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // ExecuteReader runs inside the try, so a failing query ends in the SqlException
                // handler instead of reaching the caller.
                sqlReader = sqlComm.ExecuteReader();

                // Columns are added in the same order as the values in the Rows.Add array below.
                // The two lists are matched by position, not by name, so a column inserted in one
                // place needs the same change in the other. Most numeric fields are kept as text.
                // Units, Rate, NetAmount and GrossAmount are doubles, Passed and Review are
                // booleans, and PostDate, BatchDate, StartTime and FinishTime are DateTime.
                datTable.Columns.Add("ID", System.Type.GetType("System.String"));
                datTable.Columns.Add("BatchID", System.Type.GetType("System.String"));
                datTable.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                datTable.Columns.Add("StaffID", System.Type.GetType("System.String"));
                datTable.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                datTable.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                datTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                datTable.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                datTable.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                datTable.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                datTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                // TranDate is a string column because its value is already formatted with the
                // caller's DateFormat.
                datTable.Columns.Add("TranDate", System.Type.GetType("System.String"));
                datTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                datTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                datTable.Columns.Add("CostCode", System.Type.GetType("System.String"));
                datTable.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                datTable.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                datTable.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
                datTable.Columns.Add("Units", System.Type.GetType("System.Double"));
                datTable.Columns.Add("RateID", System.Type.GetType("System.String"));
                datTable.Columns.Add("Rate", System.Type.GetType("System.Double"));
                datTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                datTable.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                datTable.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                datTable.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                datTable.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                datTable.Columns.Add("Cap", System.Type.GetType("System.String"));
                datTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                datTable.Columns.Add("CostRate", System.Type.GetType("System.String"));
                datTable.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                datTable.Columns.Add("Balance", System.Type.GetType("System.String"));
                datTable.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
                datTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                datTable.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                datTable.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                datTable.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                // Clock is always filled with an empty string, since no query column feeds it.
                datTable.Columns.Add("Clock", System.Type.GetType("System.String"));
                datTable.Columns.Add("Name", System.Type.GetType("System.String"));
                datTable.Columns.Add("Review", System.Type.GetType("System.Boolean"));
                datTable.Columns.Add("StartTime", System.Type.GetType("System.DateTime"));
                datTable.Columns.Add("FinishTime", System.Type.GetType("System.DateTime"));


                // Adds one output row for each matching WIP row. When nothing matches, the table
                // stays empty but keeps all its columns.
                while (sqlReader.Read())
                {
                    Reviewed = sqlReader["Reviewed"].ToString();
                    // A NULL ReviewedBy becomes 0. Otherwise the value is parsed to an int from
                    // its string form.
                    if (sqlReader["ReviewedBy"] != System.DBNull.Value)
                    {
                        ReviewedBy = Convert.ToInt32(sqlReader["ReviewedBy"].ToString());
                    }
                    else
                        ReviewedBy = 0;
                    // A NULL ReviewedOn is replaced with DateTime.Now as it stands when the row is
                    // read.
                    if (sqlReader["ReviewedOn"] != System.DBNull.Value)
                    {
                        ReviewedOn = Convert.ToDateTime(sqlReader["ReviewedOn"].ToString());
                    }
                    else
                        ReviewedOn = DateTime.Now;
                    // A NULL column turns into empty text, so the length test skips the parse and
                    // the date stays at the result of Convert.ToDateTime on a null string, which
                    // is DateTime.MinValue. The same pattern is used for each nullable date below.
                    DateTime datPostDate = Convert.ToDateTime(null);
                    if (sqlReader["POSTDATE"].ToString().Length > 0)
                        datPostDate = Convert.ToDateTime(sqlReader["POSTDATE"].ToString());

                    DateTime datBatchDate = Convert.ToDateTime(null);
                    if (sqlReader["BATCHDATE"].ToString().Length > 0)
                        datBatchDate = Convert.ToDateTime(sqlReader["BATCHDATE"].ToString());

                    DateTime datTranDate = Convert.ToDateTime(null);
                    if (sqlReader["TranDate"].ToString().Length > 0)
                        datTranDate = Convert.ToDateTime(sqlReader["TranDate"].ToString());

                    DateTime datCreatedOn = Convert.ToDateTime(null);
                    if (sqlReader["CreatedOn"].ToString().Length > 0)
                        datCreatedOn = Convert.ToDateTime(sqlReader["CreatedOn"].ToString());

                    DateTime datLastChangedOn = Convert.ToDateTime(null);
                    if (sqlReader["LastChangedOn"].ToString().Length > 0)
                        datLastChangedOn = Convert.ToDateTime(sqlReader["LastChangedOn"].ToString());


                    bool blnPassed;
                    // Only the exact text "Yes" counts as passed. "No", NULL (which gives empty
                    // text) and any other spelling all give false; for example, "yes" in lower
                    // case gives false because the comparison is case-sensitive.
                    if (sqlReader["Passed"].ToString() == "Yes")
                    {
                        blnPassed = true;
                    }
                    else
                    {
                        blnPassed = false;
                    }
                    // Starts from the cost centre joined on the WIP row's COSTCENTREID. The block
                    // below replaces it only when that code is empty.
                    string costcode = sqlReader["COSTCODE"].ToString();

                    // Cost code fallback order: the row's own cost centre, then the job's, then
                    // DefaultCostCode. For example, a row with no cost centre but with a job code
                    // takes whatever GetCostCentreCode returns for its JOBID, and falls back to
                    // the default only if that is empty. A row with neither a cost centre nor a
                    // job code gets the default directly.
                    if (sqlReader["CostCode"].ToString() == "")
                    {

                        // A non-empty job code means the JOB join matched on T.JOBID, so JOBID
                        // holds a value that can be parsed here.
                        if (sqlReader["JobCode"].ToString() != "")  //Job Code available
                        {
                            // use JOB table cost centre            
                            costcode = GetCostCentreCode(Convert.ToInt32(sqlReader["JOBID"].ToString()));
                            if (costcode == "") costcode = strDefaultCostCode;  //Last lime of defense
                        }
                        else  //Blanks
                            costcode = strDefaultCostCode;
                    }

                    bool blnReviewed;
                    // Same exact "Yes" test as for Passed, giving the bool for the Review column.
                    if (sqlReader["Reviewed"].ToString() == "Yes")
                    {
                        blnReviewed = true;
                    }
                    else
                    {
                        blnReviewed = false;
                    }

                    // StartTime and FinishTime use the same MinValue-for-NULL pattern. The local
                    // FinishTime hides the class property of the same name, but only inside this
                    // loop body.
                    DateTime startTime = Convert.ToDateTime(null);
                    if (sqlReader["StartTime"].ToString().Length > 0)
                        startTime = Convert.ToDateTime(sqlReader["StartTime"].ToString());

                    DateTime FinishTime = Convert.ToDateTime(null);
                    if (sqlReader["FinishTime"].ToString().Length > 0)
                        FinishTime = Convert.ToDateTime(sqlReader["FinishTime"].ToString());

                    // Values are listed in exactly the column order declared above. TranDate goes
                    // in as text formatted with DateFormat, so a NULL transaction date shows as
                    // DateTime.MinValue in that format. Units, Rate, NetAmount and GrossAmount are
                    // parsed to doubles from their text, so those columns need a value, because
                    // empty text does not parse as a number.
                    datTable.Rows.Add(new object[]{sqlReader["ID"].ToString(),
                                                      sqlReader["BatchID"].ToString(),
                                                      sqlReader["BatchNo"].ToString(),
                                                      sqlReader["StaffID"].ToString(),
                                                      datPostDate,
                                                      datBatchDate,
                                                      sqlReader["RefNo"].ToString(),
                                                      sqlReader["AccUnits"].ToString(),
                                                      sqlReader["BatchTotal"].ToString(),
                                                      sqlReader["CheckTotal"].ToString(),
                                                      sqlReader["Narration"].ToString(),
                                                      datTranDate.ToString(DateFormat),
                                                      sqlReader["ClientCode"].ToString(),
                                                      sqlReader["JobCode"].ToString(),
                                                      costcode,
                                                      sqlReader["WIPDrCode"].ToString(),
                                                      sqlReader["WIPDrDesc"].ToString(),
                                                      sqlReader["ActivityCode"].ToString(),
                                                      Convert.ToDouble(sqlReader["Units"].ToString()),
                                                      sqlReader["RateID"].ToString(),
                                                      Convert.ToDouble(sqlReader["Rate"].ToString()),
                                                      Convert.ToDouble(sqlReader["NetAmount"].ToString()),
                                                      sqlReader["DiscPercent"].ToString(),
                                                      sqlReader["DiscAmount"].ToString(),
                                                      sqlReader["SurchargePercent"].ToString(),
                                                      sqlReader["SurchargeAmount"].ToString(),
                                                      sqlReader["Cap"].ToString(),
                                                      Convert.ToDouble(sqlReader["GrossAmount"].ToString()),
                                                      sqlReader["CostRate"].ToString(),
                                                      sqlReader["CostAmount"].ToString(),
                                                      sqlReader["Balance"].ToString(),
                                                      blnPassed,
                                                      sqlReader["CreatedBy"].ToString(),
                                                      datCreatedOn,
                                                      sqlReader["LastChangedBy"].ToString(),
                                                      datLastChangedOn,
                                                      "",
                                                      sqlReader["Name"].ToString(),
                                                      blnReviewed,
                                                      startTime,
                                                      FinishTime
                    });
                }

                // The reader is closed before returning so that the connection, which stays open,
                // is free for the next command.
                sqlReader.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                // When no rows match, the result is an empty table with all its columns. Callers
                // can therefore tell no data (an empty table) apart from failure (null).
                return datTable;
            }

            catch (SqlException SQLex)
            {
                Cursor.Current = Cursors.Default;
                // Only SqlException is caught here. The message is kept for the caller in
                // ErrorMsg, and the null return signals the failure.
                strErrMsg = SQLex.Message;
                // On failure the connection is closed, unlike on the success path, so the next
                // call reopens it through the Closed-state check.
                Connection.Close();
                //Close reader
                if (sqlReader != null)
                    sqlReader.Close();
                //Discard the command
                sqlComm.Dispose();

                return null;
            }
        }
    }
}
