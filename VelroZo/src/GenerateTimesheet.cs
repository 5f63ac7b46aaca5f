/*
 * Stores and reads timesheet entries, which are WIP rows with TranType 'Time' grouped into batches
 * by staff ID, year prefix and batch ID, and works out the charge, surcharge, discount, cap and
 * cost figures saved with each entry. Callers set the public properties first; InsertData,
 * UpdateData, DeleteData and the batch methods read those fields instead of taking arguments. Rate
 * lookups (SetRateSource, GetRateAmout, GetCostRate, CalculateRateAmount) run on Connection before
 * a write transaction begins, while GetPass and GetCostCentreCode use BrowseConnection so they can
 * run while Connection is busy. When an entry was passed before a change, or is passed after it,
 * the Functions balance helpers are handed the command that carries the transaction. Most methods
 * catch SqlException, keep its message in ErrorMsg and return false, null, zero or an empty
 * string. The helpers near the end turn batch names into start and end dates.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;

namespace VelroZo
{
    public class GenerateTimesheet
    {
        /// <summary>
        /// Main connection for lookups and for every write transaction in this class. Most read
        /// methods open it only when it is closed and leave it open afterwards, while write methods
        /// close it after commit or rollback, so a caller cannot rely on it staying open or closed
        /// across calls.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Second connection used by GetPass, GetCostCentreCode and the three-argument
        /// GetGridFieldValues. GetPass runs after Connection has begun a transaction, and
        /// GetCostCentreCode runs while FetchBatchData still has a reader open on Connection, so
        /// these lookups need a SqlConnection object of their own, separate from Connection.
        /// </summary>
        private SqlConnection sqlBrowseConn;
        /// <summary>
        /// WIP row ID that the single-row methods (DeleteData, UpdateData, GetPass,
        /// GetOriginalRateAmount, FetchData) act on. InsertData overwrites it with the new row's
        /// identity, and DeleteTimeBatch leaves it set to the last row ID of the deleted batch
        /// because it walks the batch through this field.
        /// </summary>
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
        /// Cost-rate column number shared between GetCostRate, which copies RateID into it with 0
        /// turned into 1, and GetStaffOrGradeCostRate, which appends it to 'CostRate' to pick the
        /// column. For example RateID 0 reads CostRate1 and RateID 4 reads CostRate4.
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
        private string strPassed;
        /// <summary>
        /// Where the charge rate comes from, 'Grade' or 'Staff', as SetRateSource reads it from the
        /// staff record; InsertData and UpdateUnAllocData write it to the RateSource column. It
        /// stays null until SetRateSource has read a staff row.
        /// </summary>
        private string strRateSource;
        private string strStaffName;
        /// <summary>
        /// Grade whose rates apply when RateSource is 'Grade'; SetRateSource sets it to -1 in the
        /// 'Staff' case.
        /// </summary>
        private int intGradeID;
        private int intLogonUser;
        private int intYrPrefix;
        /// <summary>
        /// Message of the most recent caught exception. Successful calls do not clear it, so it
        /// only describes a failure when read right after a method has reported one.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Outputs of the four-argument GetGridFieldValues: the batch's overall passed state and
        /// its chargeable and non-chargeable unit sums. In 'Hours and Minutes' mode the sums hold
        /// hours.minutes values, such as 2.15 for two hours fifteen minutes.
        /// </summary>
        private string strCalculatedPassed;
        private double dblCalculatedChargeable;
        private double dblCalculatedNonChargeable;
        private double dblCostRate;
        private double dblCostAmount;
        /// <summary>
        /// Batch header figures. UpdatePassed writes Chargeable, NonChargeable, Total and OverTime
        /// to every current-year Time row of the batch, and UpdateUnAllocData writes the first
        /// three to the one row it updates, so callers set them before those calls.
        /// </summary>
        private double dblChargeable;
        private double dblNonChargeable;
        private double dblTotal;
        private double dblOverTime;
        private string strDefaultCostCode;
        /// <summary>
        /// Year filter used by FetchTimeRecords and the one-argument FetchGridData: 'C' (the
        /// default) keeps rows with YearFlag 'C', 'P' keeps rows with YearFlag 'L', and any other
        /// value adds no year condition at all.
        /// </summary>
        private string strFilterOption = "C";
        /// <summary>
        /// Batch layout that SetBatchDate and GetBatchNumber branch on: 'Week', 'Fortnight',
        /// 'Daily', 'Month' or 'None'. The empty default matches none of the display cases in
        /// FetchGridData, so batch names are shown as stored until it is set.
        /// </summary>
        private string strBatchType = "";
        /// <summary>
        /// IDs of the Time rows in one batch, filled by GetBatchTimeID and read by DeleteTimeBatch,
        /// which hands each passed row to the balance helpers before deleting the batch.
        /// </summary>
        private ArrayList WipIDs = new ArrayList();
        /// <summary>
        /// Working start and end dates of the batch name last given to SetBatchDate. FetchGridData
        /// reads them right after each SetBatchDate call to build the display name, and the
        /// internal SetBatchDate overload seeds them from its caller's dates.
        /// </summary>
        private DateTime dtBatchStartDate;
        private DateTime dtBatchEndDate;

        /// <summary>
        /// Bounds that SetBatchDate clamps batch dates to. They start as DateTime.MinValue, so set
        /// them before computing batch dates; otherwise the end-date clamp pulls end dates down and
        /// the final step makes the end equal to the start.
        /// </summary>
        public DateTime PracticeStartDate;
        public DateTime PracticeEndDate;

        public GenerateTimesheet()
        {
        }

        /// <summary>
        /// Must be set before any database method is called; the class does not create this
        /// connection itself.
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }

        /// <summary>
        /// Needs to be set as well; DeleteData, DeleteTimeBatch, UpdateData and UpdatePass all
        /// reach GetPass, which queries through this connection.
        /// </summary>
        public SqlConnection BrowseConnection
        {
            get { return sqlBrowseConn; }
            set { sqlBrowseConn = value; }
        }

        /// <summary>
        /// Set this before DeleteData, UpdateData, FetchData or GetOriginalRateAmount; after a
        /// successful InsertData it holds the new row's identity.
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        public int BatchID
        {
            get { return intBatchID; }
            set { intBatchID = value; }
        }

        public string BatchNo
        {
            get { return strBatchNo; }
            set { strBatchNo = value; }
        }

        public string TranType
        {
            get { return strTranType; }
            set { strTranType = value; }
        }

        public string SubTranType
        {
            get { return strSubTranType; }
            set { strSubTranType = value; }
        }

        public string BatchType
        {
            get { return strBatchType; }
            set { strBatchType = value; }
        }

        public int StaffID
        {
            get { return intStaffID; }
            set { intStaffID = value; }
        }

        public DateTime PostDate
        {
            get { return dtPostDate; }
            set { dtPostDate = value; }
        }

        public DateTime BatchDate
        {
            get { return dtBatchDate; }
            set { dtBatchDate = value; }
        }

        public string RefNo
        {
            get { return strRefNo; }
            set { strRefNo = value; }
        }

        public double AccUnits
        {
            get { return dblAccUnits; }
            set { dblAccUnits = value; }
        }

        public double BatchTotal
        {
            get { return dblBatchTotal; }
            set { dblBatchTotal = value; }
        }

        public double CheckTotal
        {
            get { return dblCheckTotal; }
            set { dblCheckTotal = value; }
        }

        public string Narration
        {
            get { return strNarration; }
            set { strNarration = value; }
        }

        public DateTime TranDate
        {
            get { return dtTranDate; }
            set { dtTranDate = value; }
        }

        public int ClientID
        {
            get { return intClientID; }
            set { intClientID = value; }
        }

        public int JobID
        {
            get { return intJobID; }
            set { intJobID = value; }
        }

        public int CostID
        {
            get { return intCostID; }
            set { intCostID = value; }
        }

        public int WIPDrID
        {
            get { return intWIPDrID; }
            set { intWIPDrID = value; }
        }

        public int WIPCrID
        {
            get { return intWIPCrID; }
            set { intWIPCrID = value; }
        }

        public int ActivityID
        {
            get { return intActivityID; }
            set { intActivityID = value; }
        }

        public double Units
        {
            get { return dblUnits; }
            set { dblUnits = value; }
        }

        public int RateID
        {
            get { return intRateID; }
            set { intRateID = value; }
        }

        public double Rate
        {
            get { return dblRate; }
            set { dblRate = value; }
        }

        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }

        public double DiscPercent
        {
            get { return dblDiscPercent; }
            set { dblDiscPercent = value; }
        }

        public double DiscAmount
        {
            get { return dblDiscAmount; }
            set { dblDiscAmount = value; }
        }

        public double SurchargePercent
        {
            get { return dblSurchargePercent; }
            set { dblSurchargePercent = value; }
        }

        public double SurchargeAmount
        {
            get { return dblSurchargeAmount; }
            set { dblSurchargeAmount = value; }
        }

        public double Cap
        {
            get { return dblCap; }
            set { dblCap = value; }
        }

        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }

        public double Balance
        {
            get { return dblBalance; }
            set { dblBalance = value; }
        }

        public string Passed
        {
            get { return strPassed; }
            set { strPassed = value; }
        }

        public string RateSource
        {
            get { return strRateSource; }
            set { strRateSource = value; }
        }

        public string StaffName
        {
            get { return strStaffName; }
            set { strStaffName = value; }
        }

        public int GradeID
        {
            get { return intGradeID; }
            set { intGradeID = value; }
        }

        public int LogonUser
        {
            get { return intLogonUser; }
            set { intLogonUser = value; }
        }

        public int YrPrefix
        {
            get { return intYrPrefix; }
            set { intYrPrefix = value; }
        }

        public string DefaultCostCode
        {
            get { return strDefaultCostCode; }
            set { strDefaultCostCode = value; }
        }

        /// <summary>
        /// Write-only; see strFilterOption for the values the fetch methods recognise.
        /// </summary>
        public string FilterOption
        {
            set { strFilterOption = value; }
        }

        /// <summary>
        /// SetLock and ReleaseLock also write here, storing the full exception text from ToString
        /// rather than just the message.
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        public string CalculatedPassed
        {
            get { return strCalculatedPassed; }
            set { strCalculatedPassed = value; }
        }

        public double CalculatedChargeable
        {
            get { return dblCalculatedChargeable; }
            set { dblCalculatedChargeable = value; }
        }

        public double CostRate
        {
            get { return dblCostRate; }
            set { dblCostRate = value; }
        }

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

        /// <summary>
        /// Loads the Time rows of one batch (BatchID, StaffID and YrPrefix properties plus the
        /// YearFlag argument) in ID order, joined to client, name, job, WIP analysis, activity and
        /// cost centre codes. TranDate is returned as text formatted with DateFormat while PostDate
        /// and BatchDate stay DateTime values, and a missing cost centre code is filled from the
        /// job or from DefaultCostCode. Returns null after a SqlException, with the message in
        /// ErrorMsg.
        /// </summary>
        public System.Data.DataTable FetchBatchData(string DateFormat, string YearFlag)
        {
            // The wait cursor is shown during the query and set back to Default on both the
            // success and SqlException paths.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();

            // LEFT joins keep entries that have no client, job, analysis, activity or cost centre;
            // the code columns for those come back as DBNull and turn into empty strings through
            // ToString in the loop below.
            string strSQL = "select T.*, C.CODE AS CLIENTCODE, N.NAME, " +
                "J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                "A.CODE AS ACTIVITYCODE, " +
                "CC.CODE AS COSTCODE FROM WIP T " +
                "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                "LEFT OUTER JOIN COSTCENTRE CC ON  T.COSTCENTREID = CC.ID " +
                "LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
                "WHERE T.BATCHID = @BATCHID AND T.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE " +
                "AND YRPREFIX = @YRPREFIX AND YEARFLAG = @YEARFLAG ORDER BY T.ID";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatchID;
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaffID;
            // Fixed to 'Time' here rather than read from the TranType property, so this method
            // returns only timesheet rows whatever TranType holds.
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYrPrefix;
            objCommand.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
            objCommand.Parameters["@YEARFLAG"].Value = YearFlag;
            // Declared before the try so that the catch block can refer to it when closing.
            SqlDataReader objDataReader = null;
            try
            {
                // Opens Connection only when it is closed and leaves it open afterwards. This
                // command carries no Transaction, so it cannot run while another method holds a
                // pending transaction on Connection.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objDataReader = objCommand.ExecuteReader();
                // Rows are added positionally below, so the order of these columns has to match
                // the order of the values in the Rows.Add array. Most numeric fields are held as
                // strings; only Units, Rate, NetAmount and GrossAmount are typed as double, Passed
                // as Boolean and PostDate and BatchDate as DateTime.
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StaffID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranDate", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Units", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("RateID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Rate", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Cap", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CostRate", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Balance", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
                objDataTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Clock", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Name", System.Type.GetType("System.String"));
                while (objDataReader.Read())
                {
                    // DBNull.ToString() gives an empty string, so a null date keeps
                    // DateTime.MinValue, which is what Convert.ToDateTime returns for null; a
                    // present date is parsed back from its text form in the current culture.
                    DateTime PostDate = Convert.ToDateTime(null);
                    if (objDataReader["POSTDATE"].ToString().Length > 0)
                        PostDate = Convert.ToDateTime(objDataReader["POSTDATE"].ToString());
                    DateTime BatchDate = Convert.ToDateTime(null);
                    if (objDataReader["BATCHDATE"].ToString().Length > 0)
                        BatchDate = Convert.ToDateTime(objDataReader["BATCHDATE"].ToString());
                    DateTime TranDate = Convert.ToDateTime(null);
                    if (objDataReader["TranDate"].ToString().Length > 0)
                        TranDate = Convert.ToDateTime(objDataReader["TranDate"].ToString());
                    DateTime CreatedOn = Convert.ToDateTime(null);
                    if (objDataReader["CreatedOn"].ToString().Length > 0)
                        CreatedOn = Convert.ToDateTime(objDataReader["CreatedOn"].ToString());
                    DateTime LastChangedOn = Convert.ToDateTime(null);
                    if (objDataReader["LastChangedOn"].ToString().Length > 0)
                        LastChangedOn = Convert.ToDateTime(objDataReader["LastChangedOn"].ToString());
                    bool Passed;
                    // Only the exact text 'Yes' counts as passed; 'No', an empty or null value or
                    // any other text becomes false.
                    if (objDataReader["Passed"].ToString() == "Yes")
                    {
                        Passed = true;
                    }
                    else
                    {
                        Passed = false;
                    }
                    // The cost centre code falls back in three steps: the code joined from the
                    // entry's own CostCentreID; if that is empty and the entry has a job, the
                    // job's cost centre code from GetCostCentreCode; and if that is still empty,
                    // or there is no job, DefaultCostCode. For example an entry without a cost
                    // centre on a job that also has none shows DefaultCostCode.
                    string CostCode = objDataReader["COSTCODE"].ToString();
                    if (objDataReader["CostCode"].ToString() == "")
                    {
                        if (objDataReader["JobCode"].ToString() != "")
                        {
                            // Runs on BrowseConnection because this method's reader is still open
                            // on Connection; JOBID comes from T.* and is parsed through its string
                            // form.
                            CostCode = GetCostCentreCode(Convert.ToInt32(objDataReader["JOBID"].ToString()));
                            if (CostCode == "")
                                CostCode = strDefaultCostCode;
                        }
                        else
                        {
                            CostCode = strDefaultCostCode;
                        }
                    }
                    // TranDate goes in as text formatted with DateFormat, matching the String type
                    // of its column, and the Clock column receives an empty string for every row;
                    // the values follow the column order declared above.
                    objDataTable.Rows.Add(new object[]
						{objDataReader["ID"].ToString(),
							objDataReader["BatchID"].ToString(),
							objDataReader["BatchNo"].ToString(),
							objDataReader["StaffID"].ToString(),
							PostDate,
							BatchDate,
							objDataReader["RefNo"].ToString(),
							objDataReader["AccUnits"].ToString(),
							objDataReader["BatchTotal"].ToString(),
							objDataReader["CheckTotal"].ToString(),
							objDataReader["Narration"].ToString(),
							TranDate.ToString(DateFormat),
							objDataReader["ClientCode"].ToString(),
							objDataReader["JobCode"].ToString(),
							CostCode,
							objDataReader["WIPDrCode"].ToString(),
							objDataReader["WIPDrDesc"].ToString(),
							objDataReader["ActivityCode"].ToString(),
							Convert.ToDouble(objDataReader["Units"].ToString()),
							objDataReader["RateID"].ToString(),
							Convert.ToDouble(objDataReader["Rate"].ToString()),
							Convert.ToDouble(objDataReader["NetAmount"].ToString()),
							objDataReader["DiscPercent"].ToString(),
							objDataReader["DiscAmount"].ToString(),
							objDataReader["SurchargePercent"].ToString(),
							objDataReader["SurchargeAmount"].ToString(),
							objDataReader["Cap"].ToString(),
							Convert.ToDouble(objDataReader["GrossAmount"].ToString()),
							objDataReader["CostRate"].ToString(),
							objDataReader["CostAmount"].ToString(),
							objDataReader["Balance"].ToString(),
							Passed,
							objDataReader["CreatedBy"].ToString(),
							CreatedOn,
							objDataReader["LastChangedBy"].ToString(),
							LastChangedOn,
							"",
							objDataReader["Name"].ToString()	}
                        );
                }
                // Only the reader and command are released; Connection is left open for the
                // caller.
                objDataReader.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException objException)
            {
                // On a SqlException the connection is closed and null is returned, so callers have
                // to check for null before using the table.
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                Connection.Close();
                objDataReader.Close();
                objCommand.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Deletes the single WIP row whose ID is in the ID property, inside a transaction on
        /// Connection. If GetPass reports that the row is stored as passed, the three ID-based
        /// Functions balance helpers receive the transactional command before the delete, so their
        /// work commits or rolls back together with it. Returns false and fills ErrorMsg when the
        /// delete raises a SqlException.
        /// </summary>
        public bool DeleteData()
        {
            string strSQL = "";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            strSQL = "DELETE FROM WIP WHERE ID = @ID";
            objCommand = new SqlCommand();
            // The connection is opened and the transaction begun before the try block, so a
            // failure in these steps or in the helper calls is not handled by the catch below.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objTrans = Connection.BeginTransaction();
            objCommand.Connection = Connection;
            objCommand.Transaction = objTrans;
            // GetPass reads the stored Passed value for the row in ID through BrowseConnection,
            // which is why it can run while Connection has a pending transaction; only the exact
            // value 'Yes' triggers the helper calls.
            if (GetPass() == "Yes")
            {
                Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
            }
            // The helpers received objCommand itself, so whatever parameters it holds are cleared
            // and the delete text is set before reuse; the command keeps its Transaction.
            objCommand.Parameters.Clear();
            objCommand.CommandText = strSQL;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = ID;
            try
            {
                // If the delete raises a SqlException, the rollback in the catch also undoes the
                // helper work done earlier in the same transaction.
                objCommand.ExecuteNonQuery();
                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                // Runs after both return paths, so the connection is closed and the command,
                // transaction and cursor are reset even when the catch has already done so.
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads the staff record for StaffID and records whether charge rates come from the staff
        /// member's grade ('Grade', with GradeID set from the record) or from the staff member's
        /// own rates ('Staff', with GradeID -1). With StaffID zero or negative, or no matching row,
        /// RateSource and GradeID keep whatever values they had before the call.
        /// </summary>
        public void SetRateSource()
        {
            if (intStaffID <= 0)
                return;
            string strSQL = "SELECT GradeID, UseGradeRate " +
                "FROM STAFF WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaffID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    // Only the exact text 'Yes' in UseGradeRate selects the grade; any other
                    // value, including an empty one, selects the staff member's own rates.
                    if (objDataReader["UseGradeRate"].ToString() == "Yes")
                    {
                        strRateSource = "Grade";
                        intGradeID = Convert.ToInt32(objDataReader["GradeID"].ToString());
                    }
                    else
                    {
                        strRateSource = "Staff";
                        intGradeID = -1;
                    }
                }
                // The reader is closed but Connection stays open for the rate query that
                // GetRateAmout or GetCostRate runs next.
                objDataReader.Close();
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
            }
        }

        /// <summary>
        /// Returns the plain charge rate per unit for the current entry: 0 when RateID is 0,
        /// otherwise the ChargeRate column numbered RateID from ChargeoutRates for the grade or the
        /// staff member, as SetRateSource decides. With boolPreviousRate true it returns the
        /// OriginalRate already stored on the row in ID instead. InsertData and UpdateUnAllocData
        /// store the result as OriginalRate and pass it to CalculateRateAmount.
        /// </summary>
        public double GetRateAmout(bool boolPreviousRate)
        {
            // RateID 0 means no charge rate applies, so no lookup is made; the write methods then
            // set NetAmount equal to GrossAmount for such entries.
            if (intRateID == 0) return 0;

            // The rate source is read again from the staff record on each call past the RateID
            // check, so a changed StaffID is picked up.
            SetRateSource();
            // An empty or null source, or any value other than 'Grade' or 'Staff', yields 0.
            if (strRateSource == "")
                return 0;
            else if (strRateSource == "Grade")
            {
                return GetStaffOrGradeRateAmout("Grade", intGradeID, boolPreviousRate);
            }
            else if (strRateSource == "Staff")
            {
                return GetStaffOrGradeRateAmout("Staff", intStaffID, boolPreviousRate);
            }
            else
                return 0;

        }

        /// <summary>
        /// Returns the cost rate per unit for the current entry from the CostRate column numbered
        /// by RateID, for the grade or the staff member as SetRateSource decides, and 0 when the
        /// source is neither. It sets the shared column number that GetStaffOrGradeCostRate reads,
        /// so it has to run first when that column number matters.
        /// </summary>
        public double GetCostRate()
        {
            SetRateSource();
            // For example RateID 3 reads CostRate3, while RateID 0 reads CostRate1, so an entry
            // without a charge rate still receives a cost rate.
            intRate = intRateID;
            if (intRate == 0)
                intRate = 1;
            if (strRateSource == "Grade")
            {
                return GetStaffOrGradeCostRate("Grade", intGradeID);
            }
            else if (strRateSource == "Staff")
            {
                return GetStaffOrGradeCostRate("Staff", intStaffID);
            }
            else
                return 0;
        }

        /// <summary>
        /// Looks up the ChargeRate column numbered RateID in ChargeoutRates for the given reference
        /// type ('Grade' or 'Staff') and ID, using only rate rows whose date window contains
        /// TranDate; a null start or end date leaves that side of the window open. With
        /// boolPreviousRate set, it returns the stored OriginalRate of the row in ID without this
        /// lookup.
        /// </summary>
        public double GetStaffOrGradeRateAmout(string strRefType, int intRefID, bool boolPreviousRate)
        {
            if (boolPreviousRate)
            {
                return GetOriginalRateAmount();
            }

            double dblRate = 0;
            // Guarded on StaffID even for a grade lookup, because the grade came from that staff
            // member; zero or negative returns 0.
            if (intStaffID <= 0)
                return dblRate;
            // The column name is built from RateID, so RateID has to be a number for which a
            // ChargeRate column exists; RateID 2, for example, selects ChargeRate2. RefType is
            // compared twice, which has the same effect as once.
            string strSQL = "SELECT  ChargeRate" + intRateID.ToString() +
                " FROM ChargeoutRates " +
                "WHERE RefID = @RefID and RefType=@RefType " +
                "and RefType=@RefType " +
                "and ((RateStartDate <=@DT or RateStartDate is null) " +
                "and (RateEndDate >=@DT or RateEndDate is null))";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
            objCommand.Parameters["@RefID"].Value = intRefID;
            objCommand.Parameters.Add(new SqlParameter("@RefType", SqlDbType.VarChar));
            objCommand.Parameters["@RefType"].Value = strRefType;
            objCommand.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
            // TranDate picks the rate row in force on the entry's date, so TranDate must be set
            // before any rate lookup.
            objCommand.Parameters["@DT"].Value = dtTranDate;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                // If several rate rows match, the value from the last row read wins; a row with a
                // null rate leaves the previous value in place, and no matching row leaves 0.
                while (objDataReader.Read())
                {
                    if (objDataReader["ChargeRate" + intRateID.ToString()] != System.DBNull.Value)
                        dblRate = Convert.ToDouble(objDataReader["ChargeRate" + intRateID.ToString()].ToString());
                }
                objDataReader.Close();
                return dblRate;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblRate;
            }
        }

        /// <summary>
        /// Same lookup as GetStaffOrGradeRateAmout but for the CostRate column numbered by the
        /// shared intRate field, also leaving the result in the CostRate property. intRate is
        /// whatever GetCostRate last set, or 1 if it is still 0.
        /// </summary>
        public double GetStaffOrGradeCostRate(string strRefType, int intRefID)
        {
            if (intRate == 0)
                intRate = 1;

            string strSQL = "SELECT  CostRate" + intRate.ToString() +
                " FROM ChargeoutRates  " +
                "WHERE RefID = @RefID and RefType=@RefType " +
                "and RefType=@RefType " +
                "and ((RateStartDate <=@DT or RateStartDate is null) " +
                "and (RateEndDate >=@DT or RateEndDate is null))  ";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
            objCommand.Parameters["@RefID"].Value = intRefID;
            objCommand.Parameters.Add(new SqlParameter("@RefType", SqlDbType.VarChar));
            objCommand.Parameters["@RefType"].Value = strRefType;
            objCommand.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
            objCommand.Parameters["@DT"].Value = dtTranDate;

            // Reset first so that a missing row or a null value yields 0 instead of the previous
            // entry's cost rate.
            dblCostRate = 0;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["CostRate" + intRate.ToString()] != System.DBNull.Value)
                        dblCostRate = Convert.ToDouble(objDataReader["CostRate" + intRate.ToString()].ToString());
                }
                objDataReader.Close();
                return dblCostRate;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblCostRate;
            }
        }

        /// <summary>
        /// Returns the staff member's accountable units from the STAFF record, falling back to
        /// dblSettingsAccUnits when the staff value is null, zero or absent. For example a staff
        /// AccUnits of 0 with a settings value of 7.5 returns 7.5.
        /// </summary>
        public double GetAccountableUnits(int intStaff, double dblSettingsAccUnits)
        {
            double dblAccUnits = 0;
            string strSQL = "SELECT AccUnits " +
                "FROM STAFF WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["AccUnits"].ToString() != "")
                        dblAccUnits = Convert.ToDouble(objDataReader["AccUnits"].ToString());
                }
                objDataReader.Close();
                objCommand.Dispose();

                // Zero is treated the same as unset, so a staff value of 0 cannot override the
                // settings value.
                if (dblAccUnits == 0)
                    dblAccUnits = dblSettingsAccUnits;

                return dblAccUnits;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                // On a SqlException the settings value is returned, the same result as for a staff
                // member without a value of their own.
                return dblSettingsAccUnits;
            }
        }

        /// <summary>
        /// Reads the seven per-day accountable unit columns (AccUnits1 to AccUnits7) of one staff
        /// member into the ref arguments. Each is set to 0 first, so a null column, a missing staff
        /// row or a SqlException leaves 0 in that slot rather than the caller's old value.
        /// </summary>
        public void GetStaffDailyAccountableunits(int intStaff, ref double dblAccUnits1, ref double dblAccUnits2, ref double dblAccUnits3, ref double dblAccUnits4,
            ref double dblAccUnits5, ref double dblAccUnits6, ref double dblAccUnits7)
        {
            dblAccUnits1 = 0;
            dblAccUnits2 = 0;
            dblAccUnits3 = 0;
            dblAccUnits4 = 0;
            dblAccUnits5 = 0;
            dblAccUnits6 = 0;
            dblAccUnits7 = 0;

            string strSQL = "SELECT AccUnits1, AccUnits2, AccUnits3, AccUnits4, " +
                " AccUnits5, AccUnits6, AccUnits7 FROM STAFF WHERE ID = @ID ";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);

            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["AccUnits1"].ToString() != "")
                        dblAccUnits1 = Convert.ToDouble(objDataReader["AccUnits1"].ToString());
                    if (objDataReader["AccUnits2"].ToString() != "")
                        dblAccUnits2 = Convert.ToDouble(objDataReader["AccUnits2"].ToString());
                    if (objDataReader["AccUnits3"].ToString() != "")
                        dblAccUnits3 = Convert.ToDouble(objDataReader["AccUnits3"].ToString());
                    if (objDataReader["AccUnits4"].ToString() != "")
                        dblAccUnits4 = Convert.ToDouble(objDataReader["AccUnits4"].ToString());
                    if (objDataReader["AccUnits5"].ToString() != "")
                        dblAccUnits5 = Convert.ToDouble(objDataReader["AccUnits5"].ToString());
                    if (objDataReader["AccUnits6"].ToString() != "")
                        dblAccUnits6 = Convert.ToDouble(objDataReader["AccUnits6"].ToString());
                    if (objDataReader["AccUnits7"].ToString() != "")
                        dblAccUnits7 = Convert.ToDouble(objDataReader["AccUnits7"].ToString());
                }
                objDataReader.Close();
                objCommand.Dispose();
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
            }
        }

        /// <summary>
        /// Returns the AccUnits value stored on the current-year Time rows of one batch. The query
        /// returns each distinct value once; if the rows disagree, the loop keeps the last one
        /// read, which depends on the order SQL Server returns them in. No rows gives 0.
        /// </summary>
        public double GetDistinctAccountableUnits(int intStaff, int intBatch, int intYear)
        {
            double dblAccUnits = 0;
            string strSQL = "SELECT distinct(AccUnits) AS AccountableUnits FROM WIP " +
                "WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID " +
                " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE " +
                "AND YEARFLAG = 'C'";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);

            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;

                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    dblAccUnits = Convert.ToDouble(objDataReader["AccountableUnits"].ToString());
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblAccUnits;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblAccUnits;
            }
        }

        /// <summary>
        /// Totals the units of one batch's current-year Time rows into chargeable time (rows with a
        /// client) and non-chargeable time (ClientID 0), and works out the batch passed state,
        /// leaving the results in CalculatedChargeable, dblCalculatedNonChargeable and
        /// CalculatedPassed. With strTimeUnitType 'Hours and Minutes' the sums add hours.minutes
        /// values; any other value adds the unit numbers directly.
        /// </summary>
        public void GetGridFieldValues(int intStaff, int intBatch, int intYear, string strTimeUnitType)
        {
            double dblCalChargeable = 0;
            double dblCalChargeTime = 0;
            double dblCalNonChargeable = 0;
            double dblCalNonChargeTime = 0;
            // Starts as 'Yes' and drops to 'No' once a row is unpassed, so a batch with no rows
            // counts as passed.
            string strCalPassed = "Yes";
            string strSQL = "SELECT ACCUNITS, PASSED, UNITS, CLIENTID FROM WIP " +
                "WHERE STAFFID = @STAFFID " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {

                    // A non-zero ClientID puts the row in the chargeable total; CLIENTID is parsed
                    // through its string form.
                    if (Convert.ToInt32(objDataReader["CLIENTID"].ToString()) != 0)
                    {
                        if (objDataReader["UNITS"].ToString() != "")
                        {
                            // Hours.minutes values cannot be summed directly, so the running total
                            // and the row are both turned into decimal hours, added and turned
                            // back. Example: a total of 1.45 (1 h 45 m) plus a row of 0.30 gives
                            // 1.75 + 0.5 = 2.25 decimal hours, stored as 2.15.
                            if (strTimeUnitType == "Hours and Minutes")
                            {
                                double dblTime = Convert.ToDouble(objDataReader["UNITS"].ToString());
                                dblCalChargeTime = ConvertToDecimalHours(dblCalChargeTime) +
                                    ConvertToDecimalHours(dblTime);
                                dblCalChargeTime = ConvertToHoursMinutes(dblCalChargeTime);
                                dblCalChargeable = dblCalChargeTime;
                            }
                            else
                            {
                                // Decimal units add directly, so rows of 1.5 and 2.25 give 3.75;
                                // the empty check repeats the one above.
                                if (objDataReader["Units"].ToString() != "")
                                    dblCalChargeable += Convert.ToDouble(objDataReader["Units"].ToString());
                            }
                        }
                    }

                    // ClientID 0 rows go to the non-chargeable total, summed the same way as the
                    // chargeable ones above.
                    if (Convert.ToInt32(objDataReader["CLIENTID"].ToString()) == 0)
                    {
                        if (objDataReader["UNITS"].ToString() != "")
                        {
                            if (strTimeUnitType == "Hours and Minutes")
                            {
                                double dblTime = Convert.ToDouble(objDataReader["UNITS"].ToString());
                                dblCalNonChargeTime = ConvertToDecimalHours(dblCalNonChargeTime) +
                                    ConvertToDecimalHours(dblTime);
                                dblCalNonChargeTime = ConvertToHoursMinutes(dblCalNonChargeTime);
                                dblCalNonChargeable = dblCalNonChargeTime;
                            }
                            else
                            {
                                if (objDataReader["Units"].ToString() != "")
                                    dblCalNonChargeable += Convert.ToDouble(objDataReader["Units"].ToString());
                            }
                        }
                    }

                    // An empty Passed value, which includes NULL read through ToString, counts as
                    // not passed, matching the rule in GetPassed; 'Yes' or any other text leaves
                    // the state unchanged.
                    if (objDataReader["PASSED"].ToString() == "No" ||
                        objDataReader["PASSED"].ToString() == "")
                    {
                        strCalPassed = "No";
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();

                // The results are copied to the fields only after the whole batch has been read,
                // so a failure part-way leaves the catch block's values instead.
                strCalculatedPassed = strCalPassed;
                dblCalculatedChargeable = dblCalChargeable;
                dblCalculatedNonChargeable = dblCalNonChargeable;

            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                // On a SqlException the batch is reported as unpassed with zero totals.
                strCalculatedPassed = "No";
                dblCalculatedChargeable = 0;
                dblCalculatedNonChargeable = 0;
            }
        }

        /// <summary>
        /// Returns 'No' if any current-year Time row of the batch has Passed 'No', empty or NULL,
        /// and 'Yes' otherwise, including for a batch with no rows. A SqlException returns 'No'.
        /// </summary>
        public string GetGridFieldValues(int intStaff, int intBatch, int intYear)
        {
            string strCalPassed = "Yes";
            string strSQL = "SELECT PASSED FROM WIP " +
                "WHERE STAFFID = @STAFFID " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            // Uses BrowseConnection, so a transaction pending on Connection does not stop this
            // query.
            SqlCommand objCommand = new SqlCommand(strSQL, BrowseConnection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (BrowseConnection.State == ConnectionState.Closed)
                {
                    BrowseConnection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["PASSED"].ToString() == "No" ||
                        objDataReader["PASSED"].ToString() == "")
                    {
                        strCalPassed = "No";
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strCalPassed;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return "No";
            }
        }

        /// <summary>
        /// Returns the batch passed state by letting SQL find unpassed rows: 'No' when at least one
        /// current-year Time row has Passed 'NO', empty or NULL, otherwise 'Yes'. UpdatePassed
        /// writes this result to HeaderPassed. A SqlException returns 'Yes', the starting value.
        /// </summary>
        public string GetPassed(int intStaff, int intBatch, int intYear)
        {
            string strPassed = "Yes";
            // The unpassed condition sits in the WHERE clause, so every row that comes back is
            // unpassed.
            string strSQL = "SELECT PASSED FROM WIP " +
                "WHERE STAFFID = @STAFFID " +
                "AND ( PASSED = 'NO' OR PASSED = '' OR PASSED IS NULL) " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                // Any returned row is enough; the loop only sets the same value again.
                while (objDataReader.Read())
                {
                    strPassed = "No";
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strPassed;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return strPassed;
            }
        }

        /// <summary>
        /// Opposite question to GetPassed: 'Yes' when at least one current-year Time row of the
        /// batch has Passed 'Yes', otherwise 'No', which is also returned on a SqlException.
        /// </summary>
        public string GetUnPassed(int intStaff, int intBatch, int intYear)
        {
            string strPassed = "No";
            // Only passed rows come back, so the presence of any row decides the answer.
            string strSQL = "SELECT PASSED FROM WIP " +
                "WHERE STAFFID = @STAFFID " +
                "AND PASSED = 'Yes' " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    strPassed = "Yes";
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strPassed;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return strPassed;
            }
        }

        /// <summary>
        /// Boolean form of GetUnPassed: true when the batch has at least one passed current-year
        /// Time row, false otherwise and on a SqlException.
        /// </summary>
        public bool CheckPass(int intStaff, int intBatch, int intYear)
        {
            bool blPassed = false;
            string strSQL = "SELECT PASSED FROM WIP " +
                "WHERE STAFFID = @STAFFID " +
                "AND PASSED = 'Yes' " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blPassed = true;
                    // One row settles the answer, so reading stops there.
                    break;
                }
                objDataReader.Close();
                objCommand.Dispose();
                return blPassed;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return blPassed;
            }
        }


        /// <summary>
        /// Adds the current entry as a new Time row with YearFlag 'C' and stores its identity in
        /// ID. Rate, cost and period figures are looked up first; then the insert and, for a passed
        /// entry, the Functions postings for client, job and both WIP analysis codes run in one
        /// transaction. Returns true after commit, or false with ErrorMsg set when a SqlException
        /// occurs.
        /// </summary>
        public bool InsertData()
        {
            double dblCRate = 0;
            // The wait cursor stays on until the finally block sets it back.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // The trailing SELECT @@IDENTITY makes the batch return the new ID as a one-row
            // result, which is why the command is run with ExecuteReader rather than
            // ExecuteNonQuery.
            string strSQL = "INSERT INTO WIP (TranType, BatchID, BatchNo, " +
                            "YrPrefix,StaffID, PostDate, BatchDate, RefNo, AccUnits, " +
                            "BatchTotal, CheckTotal, Narration, TranDate, PeriodNo, " +
                            "ClientID, JobID, CostCentreID, WIPDrID, " +
                            "WIPCrID, ActivityID, Units, RateID, Rate, " +
                            "OriginalRate, RateSource, NetAmount, GrossAmount, " +
                            "DiscPercent, DiscAmount, SurchargePercent, SurchargeAmount, " +
                            "Cap, CostRate, CostAmount,Passed, YearFlag, " +
                            "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) " +
                            "VALUES (@TranType, @BatchID, @BatchNo, @YrPrefix,@StaffID, " +
                            "@PostDate, @BatchDate, @RefNo, @AccUnits, @BatchTotal, " +
                            "@CheckTotal, " +
                            "@Narration, @TranDate, @PeriodNo, @ClientID, @JobID, " +
                            "@CostCentreID, @WIPDrID, @WIPCrID, @ActivityID, @Units, " +
                            "@RateID, @Rate, @OriginalRate, @RateSource, @NetAmount, " +
                            "@GrossAmount, @DiscPercent, @DiscAmount, @SurchargePercent, " +
                            "@SurchargeAmount, @Cap, @CostRate, @CostAmount,@Passed, @YearFlag, " +
                            "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn) " +
                            "SELECT @@IDENTITY AS ID ";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            SqlDataReader objReader = null;
            try
            {
                // These lookups come before BeginTransaction because GetRateAmout,
                // CalculateRateAmount and GetCostRate create commands without a Transaction, and
                // SqlClient rejects such commands on a connection with a pending local
                // transaction. The original rate is the plain grade or staff rate before
                // surcharge, cap and discount.
                double dblOriginalRateAmt = GetRateAmout(false);
                // Called for its side effects: it fills SurchargePercent, SurchargeAmount, Cap,
                // DiscPercent and DiscAmount, which are written below. The adjusted rate it
                // returns is not kept here; the Rate column takes the Rate property as the caller
                // set it.
                CalculateRateAmount(intClientID, intWIPDrID, intJobID, dblOriginalRateAmt);
                // The period number for TranDate comes from the Functions helper and is stored in
                // PeriodNo.
                int intPeriodNo = Functions.GetPeriodNo(Connection, dtTranDate);

                // Also refreshes RateSource and GradeID through SetRateSource, so the RateSource
                // written below matches the source used for the cost rate.
                dblCRate = GetCostRate();
                objCommand = new SqlCommand(strSQL, Connection);
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // Everything from here to Commit shares objTrans, including the Functions calls
                // that receive objCommand.
                objTrans = Connection.BeginTransaction();
                objCommand.Transaction = objTrans;
                // Parameters are declared first and given values below; their names must match the
                // placeholders in strSQL.
                objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@BatchDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@AccUnits", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@OriginalRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateSource", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscPercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargePercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargeAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Cap", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));

                // TranType is fixed to 'Time' and YearFlag to 'C' whatever the TranType property
                // holds, so every entry added here belongs to the current-year set.
                objCommand.Parameters["@TranType"].Value = "Time";
                objCommand.Parameters["@BatchID"].Value = intBatchID;
                objCommand.Parameters["@BatchNo"].Value = strBatchNo;
                objCommand.Parameters["@YrPrefix"].Value = intYrPrefix;
                objCommand.Parameters["@StaffID"].Value = intStaffID;
                objCommand.Parameters["@PostDate"].Value = dtPostDate;
                objCommand.Parameters["@BatchDate"].Value = dtBatchDate;
                objCommand.Parameters["@RefNo"].Value = strRefNo;
                objCommand.Parameters["@AccUnits"].Value = dblAccUnits;
                objCommand.Parameters["@BatchTotal"].Value = dblBatchTotal;
                objCommand.Parameters["@CheckTotal"].Value = dblCheckTotal;
                objCommand.Parameters["@Narration"].Value = strNarration;
                objCommand.Parameters["@TranDate"].Value = dtTranDate;
                objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters["@JobID"].Value = intJobID;
                objCommand.Parameters["@CostCentreID"].Value = intCostID;
                objCommand.Parameters["@WIPDrID"].Value = intWIPDrID;
                objCommand.Parameters["@WIPCrID"].Value = intWIPCrID;
                objCommand.Parameters["@ActivityID"].Value = intActivityID;
                objCommand.Parameters["@Units"].Value = dblUnits;
                objCommand.Parameters["@RateID"].Value = intRateID;
                objCommand.Parameters["@Rate"].Value = dblRate;
                // OriginalRate keeps the plain rate looked up above, the value that
                // GetRateAmout(true) later reads back through GetOriginalRateAmount.
                objCommand.Parameters["@OriginalRate"].Value = dblOriginalRateAmt;
                objCommand.Parameters["@RateSource"].Value = strRateSource;
                // With no charge rate (RateID 0) NetAmount is overwritten with GrossAmount,
                // changing the NetAmount property too; with a rate, NetAmount is stored as the
                // caller set it.
                if (intRateID == 0)
                    dblNetAmount = dblGrossAmount;
                objCommand.Parameters["@NetAmount"].Value = dblNetAmount;
                objCommand.Parameters["@GrossAmount"].Value = dblGrossAmount;
                objCommand.Parameters["@DiscPercent"].Value = dblDiscPercent;
                objCommand.Parameters["@DiscAmount"].Value = dblDiscAmount;
                objCommand.Parameters["@SurchargePercent"].Value = dblSurchargePercent;
                objCommand.Parameters["@SurchargeAmount"].Value = dblSurchargeAmount;
                objCommand.Parameters["@Cap"].Value = dblCap;
                // Cost amount is cost rate times units: a cost rate of 40 and 2.5 units give 100.
                // Both figures are also left in the CostRate and CostAmount properties.
                dblCostRate = dblCRate;
                dblCostAmount = dblCostRate * dblUnits;
                objCommand.Parameters["@CostRate"].Value = dblCostRate;
                objCommand.Parameters["@CostAmount"].Value = dblCostAmount;
                objCommand.Parameters["@Passed"].Value = strPassed;
                objCommand.Parameters["@YearFlag"].Value = "C";
                // CreatedBy and LastChangedBy receive the LogonUser ID, sent as VarChar text.
                objCommand.Parameters["@CreatedBy"].Value = intLogonUser;
                objCommand.Parameters["@CreatedOn"].Value = DateTime.Now;
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                // Reads the ID produced by SELECT @@IDENTITY; a value that fails to convert is
                // ignored and ID keeps its previous value.
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    try
                    {
                        ID = Convert.ToInt32(objReader["ID"]);
                    }
                    catch { }
                    objReader.Close();
                }
                // Only an entry saved as passed is posted: the client and job helpers receive its
                // gross amount, and the WIP analysis helper receives it in the fourth argument for
                // WIPDrID and in the third argument for WIPCrID.
                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // Committing makes the new row and its balance postings take effect together.
                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException objException)
            {
                // Rolls back the insert and any balance postings made so far in this transaction.
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                strErrMsg = objException.Message;
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                // Cleans up on both return paths; the cursor was set to WaitCursor at the start of
                // the method.
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Saves changes to the entry in ID. The allocation rows' transaction date is refreshed
        /// first; then an entry with allocations above zero has only its descriptive fields updated
        /// (UpdateAllocData), while an entry without allocations is rewritten in full with its
        /// rates recalculated (UpdateUnAllocData).
        /// </summary>
        public bool UpdateData()
        {
            // Runs first, in its own transaction; its result is not checked before the entry
            // itself is updated.
            UpdateWIPAllocation();
            // The sum of WIPALLOCATION amounts for this row decides the path; no allocation rows
            // gives 0 and so the full update.
            if (GetWIPAllocAmount(intID) > 0)
            {
                return UpdateAllocData();
            }
            else
            {
                return UpdateUnAllocData();
            }
        }

        /// <summary>
        /// Updates only the narration, transaction date with its period, debit and credit WIP
        /// analysis codes, activity and cost centre of the entry in ID, leaving staff, client, job,
        /// units and amounts as stored. A row stored as passed goes to the ID-based helpers before
        /// the update, and a Passed property of 'Yes' sends the gross amount to the amount-based
        /// helpers after it.
        /// </summary>
        public bool UpdateAllocData()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            string strSQL = "UPDATE WIP SET Narration = @Narration, TranDate = @TranDate, " +
                "PeriodNo = @PeriodNo, WIPDrID = @WIPDrID, WIPCrID = @WIPCrID, " +
                "ActivityID = @ActivityID, CostCentreID=@CostCentreID, " +
                "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                "WHERE ID = @ID";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                // The period is looked up before the transaction begins, for the same reason as
                // the lookups in InsertData.
                int intPeriodNo = Functions.GetPeriodNo(Connection, dtTranDate);

                objCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objTrans = Connection.BeginTransaction();
                objCommand.Connection = Connection;
                objCommand.Transaction = objTrans;
                // GetPass reads the row's state as stored before this update, through
                // BrowseConnection.
                if (GetPass() == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
                }
                // objCommand was handed to the helpers, so its parameters are cleared and its text
                // set before the update reuses it.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                objCommand.Parameters["@Narration"].Value = strNarration;
                objCommand.Parameters["@TranDate"].Value = dtTranDate;
                objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
                objCommand.Parameters["@WIPDrID"].Value = intWIPDrID;
                objCommand.Parameters["@WIPCrID"].Value = intWIPCrID;
                objCommand.Parameters["@ActivityID"].Value = intActivityID;
                objCommand.Parameters["@CostCentreID"].Value = intCostID;
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objCommand.Parameters["@ID"].Value = intID;
                objCommand.ExecuteNonQuery();
                // This posting uses the Passed, ClientID, JobID, GrossAmount and analysis ID
                // properties as the caller set them, not values read back from the row.
                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets WIPTranDate on every WIPALLOCATION row of the entry in ID to the TranDate property,
        /// in a transaction of its own that is committed before UpdateData goes on. Returns false
        /// with ErrorMsg set on a SqlException.
        /// </summary>
        public bool UpdateWIPAllocation()
        {
            string strSQL = "UPDATE WIPALLOCATION SET " +
                " WIPTranDate = @WIPTranDate, " +
                "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                " WHERE WIPID = @WIPID";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                objCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // This transaction is separate from the one the entry update opens afterwards, so
                // the allocation date stays changed even if the entry update then fails.
                objTrans = Connection.BeginTransaction();
                objCommand.Connection = Connection;
                objCommand.Transaction = objTrans;

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@WIPTranDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));

                objCommand.Parameters["@WIPTranDate"].Value = dtTranDate;
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                // Allocations are matched by WIPID; an entry with no allocation rows updates
                // nothing and still returns true.
                objCommand.Parameters["@WIPID"].Value = intID;
                objCommand.ExecuteNonQuery();

                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
            }
        }

        /// <summary>
        /// Rewrites most columns of the entry in ID, including staff, client, job, units, rates and
        /// the header totals, after recalculating the original rate, period, cost rate and the
        /// surcharge and discount fields. Balances are handled as in UpdateAllocData, and after the
        /// commit UpdatePassed refreshes HeaderPassed and the totals across the whole batch.
        /// </summary>
        public bool UpdateUnAllocData()
        {
            double dblCRate = 0;
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            string strSQL = "UPDATE WIP SET StaffID = @StaffID, PostDate = @PostDate, " +
                "BatchDate = @BatchDate, RefNo = @RefNo, AccUnits = @AccUnits, " +
                "BatchTotal = @BatchTotal, CheckTotal = @CheckTotal, Narration = @Narration, " +
                "TranDate = @TranDate, PeriodNo = @PeriodNo, ClientID = @ClientID, " +
                "JobID = @JobID, CostCentreID = @CostCentreID, WIPDrID = @WIPDrID, WIPCrID = @WIPCrID, " +
                "ActivityID =@ActivityID, Units = @Units, " +
                "RateID = @RateID, Rate = @Rate, OriginalRate = @OriginalRate, RateSource = @RateSource, NetAmount = @NetAmount, " +
                "GrossAmount = @GrossAmount, DiscPercent = @DiscPercent, DiscAmount = @DiscAmount, " +
                "SurchargePercent = @SurchargePercent, " +
                "SurchargeAmount = @SurchargeAmount, Cap = @Cap, CostRate = @CostRate, CostAmount = @CostAmount, " +
                "Passed = @Passed, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, " +
                "Chargeable=@Chargeable, NonChargeable=@NonChargeable, Total=@Total " +
                "WHERE ID = @ID";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                // Recalculation happens before BeginTransaction because these lookups use
                // Connection without a Transaction. GetCostRate runs before CalculateRateAmount
                // here, the reverse of InsertData; neither uses the other's result.
                double dblOriginalRateAmount = GetRateAmout(false);
                int intPeriodNo = Functions.GetPeriodNo(Connection, dtTranDate);
                dblCRate = GetCostRate();
                CalculateRateAmount(intClientID, intWIPDrID, intJobID, dblOriginalRateAmount);
                objCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objTrans = Connection.BeginTransaction();
                objCommand.Connection = Connection;
                objCommand.Transaction = objTrans;
                // A row stored as passed has its ID handed to the ID-based helpers before the
                // UPDATE changes its client, job, analysis and amount columns.
                if (GetPass() == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
                }
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@BatchDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@AccUnits", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@OriginalRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateSource", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscPercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargePercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargeAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Cap", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@Chargeable", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@NonChargeable", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Total", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                objCommand.Parameters["@StaffID"].Value = intStaffID;
                objCommand.Parameters["@PostDate"].Value = dtPostDate;
                objCommand.Parameters["@BatchDate"].Value = dtBatchDate;
                objCommand.Parameters["@RefNo"].Value = strRefNo;
                objCommand.Parameters["@AccUnits"].Value = dblAccUnits;
                objCommand.Parameters["@BatchTotal"].Value = dblBatchTotal;
                objCommand.Parameters["@CheckTotal"].Value = dblCheckTotal;
                objCommand.Parameters["@Narration"].Value = strNarration;
                objCommand.Parameters["@TranDate"].Value = dtTranDate;
                objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters["@JobID"].Value = intJobID;
                objCommand.Parameters["@CostCentreID"].Value = intCostID;
                objCommand.Parameters["@WIPDrID"].Value = intWIPDrID;
                objCommand.Parameters["@WIPCrID"].Value = intWIPCrID;
                objCommand.Parameters["@ActivityID"].Value = intActivityID;
                objCommand.Parameters["@Units"].Value = dblUnits;
                objCommand.Parameters["@RateID"].Value = intRateID;
                // As in InsertData, an entry without a charge rate gets NetAmount equal to
                // GrossAmount.
                if (intRateID == 0)
                    dblNetAmount = dblGrossAmount;

                objCommand.Parameters["@Rate"].Value = dblRate;
                objCommand.Parameters["@OriginalRate"].Value = dblOriginalRateAmount;
                objCommand.Parameters["@RateSource"].Value = strRateSource;
                objCommand.Parameters["@NetAmount"].Value = dblNetAmount;
                objCommand.Parameters["@GrossAmount"].Value = dblGrossAmount;
                objCommand.Parameters["@DiscPercent"].Value = dblDiscPercent;
                objCommand.Parameters["@DiscAmount"].Value = dblDiscAmount;
                objCommand.Parameters["@SurchargePercent"].Value = dblSurchargePercent;
                objCommand.Parameters["@SurchargeAmount"].Value = dblSurchargeAmount;
                objCommand.Parameters["@Cap"].Value = dblCap;
                dblCostRate = dblCRate;
                dblCostAmount = dblCostRate * dblUnits;
                objCommand.Parameters["@CostRate"].Value = dblCostRate;
                objCommand.Parameters["@CostAmount"].Value = dblCostAmount;
                // The header totals are copied onto this row from the properties; UpdatePassed
                // then writes the same properties to the rest of the batch.
                objCommand.Parameters["@Chargeable"].Value = dblChargeable;
                objCommand.Parameters["@NonChargeable"].Value = dblNonChargeable;
                objCommand.Parameters["@Total"].Value = dblTotal;
                objCommand.Parameters["@Passed"].Value = strPassed;
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objCommand.Parameters["@ID"].Value = intID;
                objCommand.ExecuteNonQuery();
                // Same posting as in InsertData, using the new client, job, analysis codes and
                // gross amount from the properties.
                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // Committed before UpdatePassed runs, because UpdatePassed begins its own
                // transaction on the same connection and SqlConnection allows only one pending
                // local transaction at a time.
                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                // Runs after the commit in a transaction of its own, so the entry update stays
                // saved even if refreshing the header fails; its return value is not checked.
                UpdatePassed(intStaffID, intBatchID, intYrPrefix);
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Refreshes HeaderPassed and the header totals of the current batch from the StaffID,
        /// BatchID, YrPrefix, Chargeable, NonChargeable, Total and OverTime properties.
        /// UpdatePassed reports SQL failures through its own return value, which is discarded here,
        /// so this returns false only when some other exception escapes.
        /// </summary>
        public bool UpdateBalance()
        {
            try
            {
                UpdatePassed(intStaffID, intBatchID, intYrPrefix);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Marks one entry passed ('Yes') or unpassed ('No') and records who changed it, in a
        /// transaction together with the balance helper calls. The parameter intID hides the field
        /// of the same name, so the SQL and the helpers use the argument while GetPass reads the
        /// row held in the ID property. The posting after the update depends on the Passed
        /// property, not on PassWIP.
        /// </summary>
        public bool UpdatePass(int intID, bool PassWIP)
        {
            string strSQL = "";
            // Only the literal written to Passed differs between the two statements.
            if (PassWIP)
            {
                strSQL = "UPDATE WIP SET Passed = 'Yes', LastChangedBy = @LastChangedBy, " +
                    "LastChangedOn = @LastChangedOn " +
                    " WHERE ID = @ID";
            }
            else
            {
                strSQL = "UPDATE WIP SET Passed = 'No', LastChangedBy = @LastChangedBy, " +
                    "LastChangedOn = @LastChangedOn " +
                    " WHERE ID = @ID";
            }

            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                objCommand = new SqlCommand(strSQL, Connection);
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objTrans = Connection.BeginTransaction();
                objCommand.Transaction = objTrans;
                // Before the change, a row stored as passed is handed by ID to the helpers, which
                // run on the transactional command.
                if (GetPass() == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
                }
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objCommand.Parameters["@ID"].Value = intID;
                objCommand.ExecuteNonQuery();
                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // The command is disposed before Commit; the transaction and connection are
                // released in finally, and true is returned only when no SqlException was caught.
                objCommand.Dispose();
                objTrans.Commit();
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns the job code when the client has exactly one job, and an empty string when it
        /// has none or several, or when the query fails. The WHERE condition on C.ID means only
        /// jobs linked to that client are counted despite the outer join.
        /// </summary>
        public string GetDefaultJobCode(int intClient)
        {
            string strCode = "";
            string strSQL = "select J.CODE AS JOBCODE FROM JOB J " +
                "LEFT OUTER JOIN CLIENT C ON  J.CLIENTID = C.ID " +
                " WHERE C.ID = @ID";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intClient;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                int intCount = 0;
                while (objDataReader.Read())
                {
                    strCode = objDataReader["JOBCODE"].ToString();
                    intCount++;
                }
                objDataReader.Close();
                // intCount separates exactly one job from several; with several, the last code
                // read is discarded.
                if (intCount == 1)
                    return strCode;
                else
                    return "";
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }

        /// <summary>
        /// Returns the code of the staff member's default WIP analysis (STAFF.DEFWIPID), or an
        /// empty string when there is none, the staff row is missing or the query fails.
        /// </summary>
        public string GetDefaultWIPCode(int intStaff)
        {
            string strCode = "";
            string strSQL = "SELECT W.CODE AS WIPCODE FROM WIPANALYSIS W, STAFF S WHERE S.DEFWIPID = W.ID AND S.ID = @ID";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    strCode = objDataReader["WIPCODE"].ToString();
                }
                objDataReader.Close();
                return strCode;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }

        /// <summary>
        /// True when a job with code strJob belongs to the client with code strClient; the match is
        /// by codes, not IDs, and a SqlException gives false.
        /// </summary>
        public bool IsJobforClient(string strClient, string strJob)
        {
            bool blValid = false;
            string strSQL = "select J.ID from job J, Client C where " +
                " C.CODE = @Client and J.code = @Job " +
                " and J.ClientID = C.ID";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@Client", SqlDbType.VarChar));
            objCommand.Parameters["@Client"].Value = strClient;
            objCommand.Parameters.Add(new SqlParameter("@Job", SqlDbType.VarChar));
            objCommand.Parameters["@Job"].Value = strJob;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blValid = true;
                }
                objDataReader.Close();
                return blValid;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// True when strWIPCode is a 'Time' analysis code whose Chargeable column is 'Chargeable'
        /// (boolChargeable true) or 'Non-Chargeable' (false); a code of another type, or with the
        /// other chargeable value, returns false.
        /// </summary>
        public bool IsWIPChargeableTime(string strWIPCode, bool boolChargeable)
        {
            bool blValid = false;
            string strSQL;
            if (boolChargeable)
            {
                strSQL = "select code from wipanalysis where " +
                    " type = 'Time' " +
                    " and Chargeable = 'Chargeable' and Code = @Code";
            }
            else
            {
                strSQL = "select code from wipanalysis where " +
                    " type = 'Time' " +
                    " and Chargeable = 'Non-Chargeable' and Code = @Code";
            }

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            objCommand.Parameters["@Code"].Value = strWIPCode;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blValid = true;
                }
                objDataReader.Close();
                return blValid;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Works out the charge rate per unit after surcharge, cap and discount from the plain rate
        /// dblRateAmt, and stores the surcharge and discount figures for the current entry in the
        /// surcharge, cap and discount properties. The surcharge percent and cap come from the WIP
        /// analysis code; the discount percent comes from the job's discount scheme or, when the
        /// job has none, the client's. Returns the adjusted rate rounded through the 'f' format.
        /// </summary>
        public double CalculateRateAmount(int intClient, int intWIPID, int intJob, double dblRateAmt)
        {
            // A zero rate returns before any property is touched, so the surcharge, cap and
            // discount properties keep the values they already had; this is the case when RateID
            // is 0 or no rate row matched TranDate.
            if (dblRateAmt == 0)
                return 0;

            SqlCommand objCommand = null;
            SqlDataReader objDataReader = null;
            string strSQL;
            double dblSurPercent = 0;
            double dblSurcharge = 0;
            double dblWIPCap = 0;
            // -1 marks 'no job discount found', so the client discount is looked up only then; a
            // job discount of 0 is a real value and skips the client lookup.
            double dblDiscount = -1;
            double dblDiscAmt = 0;

            try
            {
                objCommand = new SqlCommand();
                // The command has no Transaction, which is why the write methods call this before
                // starting theirs. This method does not open Connection, so an earlier call such
                // as GetRateAmout must have opened it.
                objCommand.Connection = Connection;
                // WIP analysis ID 0 skips this lookup, leaving surcharge percent and cap at 0.
                if (intWIPID != 0)
                {
                    strSQL = "SELECT ReviewDate, SurchargeBefore, SurchargeAfter, Cap ";
                    strSQL += "FROM WIPAnalysis WHERE ID = @ID ";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = strSQL;
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intWIPID;
                    objDataReader = objCommand.ExecuteReader();
                    if (objDataReader.Read())
                    {
                        // With no review date SurchargeBefore applies; with one, SurchargeAfter
                        // applies only when TranDate is strictly later, so an entry dated on the
                        // review date itself still uses SurchargeBefore.
                        if (objDataReader["ReviewDate"].ToString() == "")
                            dblSurPercent = Convert.ToDouble(objDataReader["SurchargeBefore"]);
                        else
                        {
                            if (dtTranDate > Convert.ToDateTime(objDataReader["ReviewDate"].ToString()))
                            {
                                dblSurPercent = Convert.ToDouble(objDataReader["SurchargeAfter"]);
                            }
                            else
                            {
                                dblSurPercent = Convert.ToDouble(objDataReader["SurchargeBefore"]);
                            }
                        }
                        // A cap of 0 means no cap in the calculation below.
                        dblWIPCap = Convert.ToDouble(objDataReader["Cap"]);
                    }
                    objDataReader.Close();
                }

                // The job discount is looked up only for a positive job ID, and only when that job
                // belongs to the given client, through the job's WIPDiscID.
                if (intJob > 0)
                {
                    strSQL = "SELECT W.Discount FROM Job J, WIPDiscount W ";
                    strSQL += "WHERE J.WIPDiscID = W.ID AND J.ID = @JobID AND ";
                    strSQL += "J.ClientID = @ClientID ";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = strSQL;
                    objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    objCommand.Parameters["@JobID"].Value = intJob;
                    objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    objCommand.Parameters["@ClientID"].Value = intClient;
                    objDataReader = objCommand.ExecuteReader();
                    if (objDataReader.Read())
                    {
                        // A discount scheme found on the job keeps the client's scheme from being
                        // consulted, whatever its percentage.
                        dblDiscount = Convert.ToDouble(objDataReader["Discount"]);
                    }
                    objDataReader.Close();
                }

                // Falls back to the client's discount scheme; a client without one leaves the
                // discount at 0.
                if (dblDiscount == -1)
                {
                    dblDiscount = 0;
                    strSQL = "SELECT W.Discount FROM Client C, WIPDiscount W ";
                    strSQL += "WHERE C.WIPDiscID = W.ID AND C.ID = @ClientID ";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = strSQL;
                    objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    objCommand.Parameters["@ClientID"].Value = intClient;
                    objDataReader = objCommand.ExecuteReader();
                    if (objDataReader.Read())
                    {
                        dblDiscount = Convert.ToDouble(objDataReader["Discount"]);
                    }
                    objDataReader.Close();
                }

                // The surcharge is a percentage of the plain rate and is added to it: a rate of
                // 100 with a 10 percent surcharge gives 10 and a rate of 110.
                dblSurcharge = dblRateAmt * dblSurPercent * 0.01;
                dblRateAmt = dblRateAmt + dblSurcharge;

                // Below the cap, or with no cap, the discount comes off the surcharged rate: 110
                // with 5 percent gives 5.50 off and 104.50. At or above the cap the rate becomes
                // the cap and the discount comes off that: a cap of 105 gives 5.25 off and 99.75.
                if (dblRateAmt < dblWIPCap || dblWIPCap == 0)
                {
                    dblDiscAmt = dblRateAmt * dblDiscount * 0.01;
                    dblRateAmt = dblRateAmt - dblDiscAmt;
                }
                else
                {
                    dblDiscAmt = dblWIPCap * dblDiscount * 0.01;
                    dblRateAmt = dblWIPCap - dblDiscAmt;
                }

                objCommand.Dispose();
                // An entry with RateID 0 stores zero surcharge, cap and discount figures, while
                // the rate calculated above is still returned.
                if (intRateID == 0)
                {
                    dblSurcharge = 0;
                    dblSurPercent = 0;
                    dblWIPCap = 0;
                    dblDiscAmt = 0;
                    dblDiscount = 0;
                }
                // Per-unit surcharge and discount are multiplied by Units to give the entry's
                // amounts, so a surcharge of 10 and a discount of 5.50 over 3 units give 30 and
                // 16.50; the percentages and cap are stored as they are.
                dblSurchargeAmount = dblSurcharge * dblUnits;
                dblSurchargePercent = dblSurPercent;
                dblCap = dblWIPCap;
                dblDiscAmount = dblDiscAmt * dblUnits;
                dblDiscPercent = dblDiscount;
                // Rounds by formatting with 'f' (two decimals under default number format
                // settings) and parsing back in the same culture, so 99.7499 becomes 99.75.
                dblRateAmt = Convert.ToDouble(dblRateAmt.ToString("f"));
                return dblRateAmt;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                // The queries all come before the calculation, so on a SqlException the rate is
                // returned as passed in, after the reader and connection are closed.
                if (!objDataReader.IsClosed)
                {
                    objDataReader.Close();
                }
                Connection.Close();
                objCommand.Dispose();
                return dblRateAmt;
            }
        }

        /// <summary>
        /// Returns the year prefix of the staff member's latest current-year Time entry, which
        /// comes down to their highest year prefix; 0 when there are no entries, -1 on a
        /// SqlException.
        /// </summary>
        public int GetMaxYear(int intStaff)
        {
            int intYrPrefix = 0;
            // The innermost subquery finds the highest year prefix, the middle one the highest
            // entry ID within it, and the outer query that entry's year prefix.
            string strSQL = "select yrPrefix from wip where id = " +
                "(select max(ID) from wip where StaffID = @StaffID AND TRANTYPE = @TRANTYPE " +
                "AND YEARFLAG = 'C' and yrprefix=(select max(yrprefix) from wip where " +
                "StaffID = @StaffID AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'))";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["yrPrefix"].ToString() == "")
                    {
                        intYrPrefix = 0;
                    }
                    else
                    {
                        intYrPrefix = Convert.ToInt32(objDataReader["yrPrefix"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intYrPrefix;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                // -1 keeps a failed query apart from 'no entries', which is 0.
                return -1;
            }
        }

        /// <summary>
        /// Returns the highest batch ID among the staff member's current-year Time entries in their
        /// latest year prefix, or in intYr when they have no entries. A staff member without
        /// entries therefore gets batch 0 for year intYr.
        /// </summary>
        public int GetMaxBatch(int intStaff, int intYr)
        {
            int intBatch = 0;
            // GetMaxYear returns 0 for a staff member with no entries, and intYr is used then; its
            // -1 failure value is passed to the query unchanged.
            int intYear = GetMaxYear(intStaff);
            if (intYear == 0)
                intYear = intYr;
            string strSQL = "select Max(BatchID) as MAXBATCH from WIP " +
                "Where StaffID = @StaffID and yrPrefix = @yrPrefix AND TRANTYPE = @TRANTYPE " +
                " AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            objCommand.Parameters["@yrPrefix"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = Convert.ToInt32(objDataReader["MAXBATCH"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intBatch;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                // -1 signals a failed query; 0 means the staff member has no batch in that year.
                return -1;
            }
        }

        /// <summary>
        /// Picks the year inside SQL: the year prefix is the highest over all of the staff member's
        /// Time rows regardless of YearFlag, while the batch is taken only from rows with YearFlag
        /// 'C'. Returns 0 when nothing matches and -1 on a SqlException.
        /// </summary>
        public int GetMaxBatch(int intStaff)
        {
            int intBatch = 0;
            string strSQL = "select Max(BatchID) as MAXBATCH from WIP " +
                "Where StaffID = @StaffID AND TRANTYPE = @TRANTYPE " +
                " AND YEARFLAG = 'C' and " +
                "YrPrefix IN(SELECT MAX(YRPREFIX) FROM WIP WHERE TRANTYPE=@TRANTYPE and STAFFID=@StaffID)";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = Convert.ToInt32(objDataReader["MAXBATCH"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intBatch;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// Returns the highest year prefix used by the given batch and staff member across all
        /// transaction types and year flags; 0 when there is none, -1 on a SqlException.
        /// </summary>
        public int GetYrPrefix(int BatchID, int intStaff)
        {
            int intYrPrefix = 0;
            string strSQL = "select Max(YrPrefix) AS MAXYRPREFIX from " +
                "WIP Where BatchID=@BatchID and StaffID=@StaffID";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            objCommand.Parameters["@BatchID"].Value = BatchID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["MAXYRPREFIX"].ToString() == "")
                    {
                        intYrPrefix = 0;
                    }
                    else
                    {
                        intYrPrefix = Convert.ToInt32(objDataReader["MAXYRPREFIX"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intYrPrefix;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// True when at least one current-year Time row exists for this staff member, year prefix
        /// and batch ID; false otherwise and on a SqlException.
        /// </summary>
        public bool IsBatchExist(int intStaff, int intYr, int intBatch)
        {
            bool blIsBatchExist = false;
            string strSQL = "select ID from WIP Where StaffID = @StaffID and  " +
                "yrPrefix = @yrPrefix and BatchID = @BatchID AND TRANTYPE = @TRANTYPE " +
                " AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            objCommand.Parameters["@yrPrefix"].Value = intYr;
            objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            objCommand.Parameters["@BatchID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blIsBatchExist = true;
                }
                objDataReader.Close();
                return blIsBatchExist;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns the strFieldName value of the strTableName row whose Code equals strValue, or an
        /// empty string when no row matches or the query fails; with several matches the last row
        /// read wins. A blank or whitespace-only code returns an empty string without querying.
        /// </summary>
        public string GetString(string strTableName, string strFieldName, string strValue)
        {
            if (strValue.Trim() == "")
                return "";

            string strRetValue = "";
            string strSQL;
            strSQL = "select " + strFieldName + " from  " + strTableName + " Where Code = @Code";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            objCommand.Parameters["@Code"].Value = strValue;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    strRetValue = objDataReader[strFieldName].ToString();
                }
                objDataReader.Close();
                return strRetValue;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return strRetValue;
            }
        }

        /// <summary>
        /// Returns the job's code and name joined by four spaces for the job with code strJobCd
        /// under the client with code strClientCd, or an empty string when there is no such job. A
        /// client code that matches several clients makes the scalar subquery raise an error, which
        /// arrives here as a SqlException.
        /// </summary>
        public string GetJobString(string strClientCd, string strJobCd)
        {
            string strRetValue = "";
            string strSQL;
            strSQL = "SELECT CODE, NAME FROM JOB WHERE " +
                "CODE = @JOBCODE AND CLIENTID = (SELECT ID FROM CLIENT WHERE CODE = @CLIENTCODE)";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@JOBCODE", SqlDbType.VarChar));
            objCommand.Parameters["@JOBCODE"].Value = strJobCd;
            objCommand.Parameters.Add(new SqlParameter("@CLIENTCODE", SqlDbType.VarChar));
            objCommand.Parameters["@CLIENTCODE"].Value = strClientCd;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    strRetValue = objDataReader["CODE"].ToString() + "    " + objDataReader["NAME"].ToString();
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strRetValue;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return strRetValue;
            }
        }

        /// <summary>
        /// Reverse of GetString: returns the Code of the strTableName row whose strFieldName equals
        /// strValue, sent as text; empty when nothing matches, and the last row read when several
        /// do.
        /// </summary>
        public string GetCode(string strTableName, string strFieldName, string strValue)
        {
            string strRetValue = "";
            string strSQL;
            strSQL = "select Code from  " + strTableName + " Where " + strFieldName + " = @value";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));
            objCommand.Parameters["@value"].Value = strValue;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    strRetValue = objDataReader["Code"].ToString();
                }
                objDataReader.Close();
                return strRetValue;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return strRetValue;
            }
        }

        /// <summary>
        /// Loads the single WIP row in ID with the same joins as FetchBatchData minus the cost
        /// centre, returning a one-row table, or an empty one when the ID does not exist. Unlike
        /// FetchBatchData, TranDate stays a DateTime and there are no CostCode or Clock columns.
        /// Returns null on a SqlException.
        /// </summary>
        public System.Data.DataTable FetchData()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();
            // Only the row ID filters this query, so any transaction type or year flag can be
            // returned.
            string strSQL = "select T.*, C.CODE AS CLIENTCODE, N.NAME, " +
                "J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                "A.CODE AS ACTIVITYCODE FROM WIP T " +
                "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                "LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
                "WHERE T.ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intID;
            SqlDataReader objDataReader = null;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objDataReader = objCommand.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StaffID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ActivityCode", System.Type.GetType("System.String"));

                objDataTable.Columns.Add("Units", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("RateID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Rate", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Cap", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CostRate", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Balance", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
                objDataTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Name", System.Type.GetType("System.String"));
                while (objDataReader.Read())
                {
                    DateTime PostDate = Convert.ToDateTime(null);
                    if (objDataReader["POSTDATE"].ToString().Length > 0)
                        PostDate = Convert.ToDateTime(objDataReader["POSTDATE"].ToString());
                    DateTime BatchDate = Convert.ToDateTime(null);
                    if (objDataReader["BATCHDATE"].ToString().Length > 0)
                        BatchDate = Convert.ToDateTime(objDataReader["BATCHDATE"].ToString());
                    DateTime TranDate = Convert.ToDateTime(null);
                    if (objDataReader["TranDate"].ToString().Length > 0)
                        TranDate = Convert.ToDateTime(objDataReader["TranDate"].ToString());
                    DateTime CreatedOn = Convert.ToDateTime(null);
                    if (objDataReader["CreatedOn"].ToString().Length > 0)
                        CreatedOn = Convert.ToDateTime(objDataReader["CreatedOn"].ToString());
                    DateTime LastChangedOn = Convert.ToDateTime(null);
                    if (objDataReader["LastChangedOn"].ToString().Length > 0)
                        LastChangedOn = Convert.ToDateTime(objDataReader["LastChangedOn"].ToString());
                    bool Passed;
                    if (objDataReader["Passed"].ToString() == "Yes")
                    {
                        Passed = true;
                    }
                    else
                    {
                        Passed = false;
                    }
                    // Values are added by position and have to stay in step with the Columns.Add
                    // calls above.
                    objDataTable.Rows.Add(new object[]
						{objDataReader["ID"].ToString(),
							objDataReader["BatchID"].ToString(),
							objDataReader["BatchNo"].ToString(),
							objDataReader["StaffID"].ToString(),
							PostDate,
							BatchDate,
							objDataReader["RefNo"].ToString(),
							objDataReader["AccUnits"].ToString(),
							objDataReader["BatchTotal"].ToString(),
							objDataReader["CheckTotal"].ToString(),
							objDataReader["Narration"].ToString(),
							TranDate,
							objDataReader["ClientCode"].ToString(),
							objDataReader["JobCode"].ToString(),
							objDataReader["WIPDrCode"].ToString(),
							objDataReader["WIPDrDesc"].ToString(),
							objDataReader["ActivityCode"].ToString(),
							Convert.ToDouble(objDataReader["Units"].ToString()),
							objDataReader["RateID"].ToString(),
							Convert.ToDouble(objDataReader["Rate"].ToString()),
							Convert.ToDouble(objDataReader["NetAmount"].ToString()),
							objDataReader["DiscPercent"].ToString(),
							objDataReader["DiscAmount"].ToString(),
							objDataReader["SurchargePercent"].ToString(),
							objDataReader["SurchargeAmount"].ToString(),
							objDataReader["Cap"].ToString(),
							Convert.ToDouble(objDataReader["GrossAmount"].ToString()),
							objDataReader["CostRate"].ToString(),
							objDataReader["CostAmount"].ToString(),
							objDataReader["Balance"].ToString(),
							Passed,
							objDataReader["CreatedBy"].ToString(),
							CreatedOn,
							objDataReader["LastChangedBy"].ToString(),
							LastChangedOn,
							objDataReader["Name"].ToString()	}
                        );
                }
                objDataReader.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException objException)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                Connection.Close();
                objDataReader.Close();
                objCommand.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Loads all Time entries of the staff member in StaffID, with the job name as well as the
        /// codes, narrowed by the year filter in strFilterOption. Passed is returned as the text
        /// 'Yes' or 'No' rather than as a Boolean. Returns null on a SqlException.
        /// </summary>
        public System.Data.DataTable FetchTimeRecords()
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();
            string strSQL = "select T.*, C.CODE AS CLIENTCODE, N.NAME, " +
                "J.CODE AS JOBCODE, J.NAME AS JOBNAME, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                "A.CODE AS ACTIVITYCODE FROM WIP T " +
                "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                "LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE T.STAFFID = " +
                "@STAFFID AND TRANTYPE = @TRANTYPE ";
            // 'C' and 'P' map to YearFlag 'C' and 'L'; any other option leaves every year flag in
            // the result.
            if (strFilterOption == "C")
                strSQL += "AND T.YEARFLAG = 'C'";
            if (strFilterOption == "P")
                strSQL += "AND T.YEARFLAG = 'L'";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            SqlDataReader objDataReader = null;
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaffID;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objDataReader = objCommand.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StaffID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ActivityCode", System.Type.GetType("System.String"));

                objDataTable.Columns.Add("Units", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("RateID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Rate", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Cap", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CostRate", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Balance", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Passed", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Name", System.Type.GetType("System.String"));
                while (objDataReader.Read())
                {
                    DateTime PostDate = Convert.ToDateTime(null);
                    if (objDataReader["POSTDATE"].ToString().Length > 0)
                        PostDate = Convert.ToDateTime(objDataReader["POSTDATE"].ToString());
                    DateTime BatchDate = Convert.ToDateTime(null);
                    if (objDataReader["BATCHDATE"].ToString().Length > 0)
                        BatchDate = Convert.ToDateTime(objDataReader["BATCHDATE"].ToString());
                    DateTime TranDate = Convert.ToDateTime(null);
                    if (objDataReader["TranDate"].ToString().Length > 0)
                        TranDate = Convert.ToDateTime(objDataReader["TranDate"].ToString());
                    DateTime CreatedOn = Convert.ToDateTime(null);
                    if (objDataReader["CreatedOn"].ToString().Length > 0)
                        CreatedOn = Convert.ToDateTime(objDataReader["CreatedOn"].ToString());
                    DateTime LastChangedOn = Convert.ToDateTime(null);
                    if (objDataReader["LastChangedOn"].ToString().Length > 0)
                        LastChangedOn = Convert.ToDateTime(objDataReader["LastChangedOn"].ToString());
                    // Exactly 'Yes' stays 'Yes'; anything else, including empty or null, becomes
                    // 'No'.
                    string Passed;
                    if (objDataReader["Passed"].ToString() == "Yes")
                    {
                        Passed = "Yes";
                    }
                    else
                    {
                        Passed = "No";
                    }
                    objDataTable.Rows.Add(new object[]
						{objDataReader["ID"].ToString(),
							objDataReader["BatchID"].ToString(),
							objDataReader["BatchNo"].ToString(),
							objDataReader["StaffID"].ToString(),
							PostDate,
							BatchDate,
							objDataReader["RefNo"].ToString(),
							objDataReader["AccUnits"].ToString(),
							objDataReader["BatchTotal"].ToString(),
							objDataReader["CheckTotal"].ToString(),
							objDataReader["Narration"].ToString(),
							TranDate,
							objDataReader["ClientCode"].ToString(),
							objDataReader["JobCode"].ToString(),
							objDataReader["JobName"].ToString(),
							objDataReader["WIPDrCode"].ToString(),
							objDataReader["WIPDrDesc"].ToString(),
							objDataReader["ActivityCode"].ToString(),
							Convert.ToDouble(objDataReader["Units"].ToString()),
							objDataReader["RateID"].ToString(),
							Convert.ToDouble(objDataReader["Rate"].ToString()),
							Convert.ToDouble(objDataReader["NetAmount"].ToString()),
							objDataReader["DiscPercent"].ToString(),
							objDataReader["DiscAmount"].ToString(),
							objDataReader["SurchargePercent"].ToString(),
							objDataReader["SurchargeAmount"].ToString(),
							objDataReader["Cap"].ToString(),
							Convert.ToDouble(objDataReader["GrossAmount"].ToString()),
							objDataReader["CostRate"].ToString(),
							objDataReader["CostAmount"].ToString(),
							objDataReader["Balance"].ToString(),
							Passed,
							objDataReader["CreatedBy"].ToString(),
							CreatedOn,
							objDataReader["LastChangedBy"].ToString(),
							LastChangedOn,
							objDataReader["Name"].ToString()
						}
                        );
                }
                objDataReader.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException objException)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                Connection.Close();
                objDataReader.Close();
                objCommand.Dispose();
                return null;
            }
        }

        public DateTime GetStaffLeavingDate(int intStaff)
        {
            // Returned unchanged when the staff row is missing, LEAVINGDATE is null, or the query
            // fails.
            DateTime dtLeavingDate = new DateTime(5000, 1, 1);
            string strSQL = "SELECT LEAVINGDATE FROM STAFF WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["LEAVINGDATE"].ToString() != "")
                    {
                        dtLeavingDate = Convert.ToDateTime(objDataReader["LEAVINGDATE"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dtLeavingDate;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dtLeavingDate;
            }
        }

        public DateTime GetStaffJoiningDate(int intStaff)
        {
            // Returned unchanged when the staff row is missing, TAKEONDATE is null, or the query
            // fails.
            DateTime dtJoinDate = new DateTime(5, 1, 1);
            string strSQL = "SELECT TAKEONDATE FROM STAFF WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["TAKEONDATE"].ToString() != "")
                    {
                        dtJoinDate = Convert.ToDateTime(objDataReader["TAKEONDATE"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dtJoinDate;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dtJoinDate;
            }
        }

        /// <summary>
        /// Returns the AmtAllowed of the WIP analysis code, or 0 when the code is not found, the
        /// value is null or the query fails.
        /// </summary>
        public double GetWIPLimit(string strWIPCode)
        {
            double dblLimit = 0;
            string strSQL = "select AmtAllowed from wipanalysis where " +
                " Code = @Code";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            objCommand.Parameters["@Code"].Value = strWIPCode;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["AmtAllowed"].ToString() != "")
                    {
                        dblLimit = Convert.ToDouble(objDataReader["AmtAllowed"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblLimit;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblLimit;
            }
        }

        /// <summary>
        /// Takes the user lock for this timesheet batch and then checks whether the batch is locked
        /// for allocation. Returns true only when the lock was inserted and
        /// IsWIPBatchLockedForAlloc reports false; in the allocation case the lock just taken is
        /// released and false is returned. Any exception yields false with its full text in
        /// ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnResult;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intLogonUser;
                // The lock code is 'TS' followed by the staff ID and year prefix as text, and the
                // batch ID goes in LockUNO: staff 12, year prefix 3 and batch 40 give code 'TS123'
                // and number 40. ReleaseLock builds the same pair, so the two have to stay in
                // step.
                objUserLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                objUserLock.LockUNO = intBatchID;
                // A failed insert means the lock could not be taken; the UserLock message is
                // passed on with 'this Time Sheet' appended.
                blnResult = objUserLock.Insertlock();
                if (blnResult == false)
                {
                    ErrorMsg = objUserLock.ErrorMsg + "this Time Sheet";
                    return blnResult;
                }
                // Checked after the lock is taken, so the lock is held while the allocation state
                // is read.
                blnResult = objUserLock.IsWIPBatchLockedForAlloc("Time", intBatchID, intStaffID, intYrPrefix);
                if (blnResult)
                {
                    // Code and number are set again to the values used for Insertlock before the
                    // lock is released.
                    objUserLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                    objUserLock.LockUNO = intBatchID;
                    objUserLock.Releaselock();
                    ErrorMsg = objUserLock.ErrorMsg;
                }
                // blnResult holds the allocation check at this point, so it is inverted: true
                // means the lock is held and the batch is not locked for allocation.
                return blnResult == false;
            }
            catch (Exception objException)
            {
                ErrorMsg = objException.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the lock that SetLock took, rebuilding the same code and number from StaffID,
        /// YrPrefix and BatchID, so those properties must not change between the two calls. Any
        /// exception yields false with its full text in ErrorMsg.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnResult;
                UserLock objUserLock = new UserLock();
                objUserLock.Connection = this.Connection;
                objUserLock.UserID = intLogonUser;
                objUserLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                objUserLock.LockUNO = intBatchID;
                blnResult = objUserLock.Releaselock();
                return blnResult;
            }
            catch (Exception objException)
            {
                ErrorMsg = objException.ToString();
                return false;
            }
        }

        /// <summary>
        /// True when the WIP analysis with this ID is of type 'Time' and marked 'Productive'; false
        /// otherwise and on a SqlException.
        /// </summary>
        public bool IsWIPProductive(int intWIP)
        {
            bool blValid = false;
            string strSQL = "select code from wipanalysis where " +
                " type = 'Time' " +
                " and Productive = 'Productive' and ID = @ID";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intWIP;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blValid = true;
                }
                objDataReader.Close();
                objCommand.Dispose();
                return blValid;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Builds one row per distinct batch header of the staff member given in iTypeID from
        /// current-year Time entries, using the header columns that UpdatePassed and UpdateHeader
        /// copy onto every row of a batch; PostDate is returned under the name TIMEDATE. There is
        /// no try block here, so a SqlException reaches the caller, and Connection is left open.
        /// </summary>
        public System.Data.DataTable FetchGridData(int iTypeID, string strTimeUnitType)
        {
            DataTable objDataTable = new DataTable();
            objDataTable.Columns.Add("STAFFID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("YRPREFIX", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("BATCHID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("TIMEDATE", System.Type.GetType("System.DateTime"));
            objDataTable.Columns.Add("BATCHDATE", System.Type.GetType("System.DateTime"));
            objDataTable.Columns.Add("BATCHNO", System.Type.GetType("System.String"));
            objDataTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
            objDataTable.Columns.Add("CHARGEABLE", System.Type.GetType("System.Double"));
            objDataTable.Columns.Add("NONCHARGEABLE", System.Type.GetType("System.Double"));
            objDataTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
            objDataTable.Columns.Add("OVERTIME", System.Type.GetType("System.Double"));
            objDataTable.Columns.Add("HEADERPASSED", System.Type.GetType("System.String"));

            Cursor.Current = Cursors.WaitCursor;

            // GROUP BY on all selected columns returns each distinct combination once, so the rows
            // of a batch collapse to one line when their header values agree and appear more than
            // once when, for example, their AccUnits differ.
            string strSQL = "SELECT STAFFID, YRPREFIX, BATCHID, HEADERPASSED, POSTDATE,  BATCHDATE, BATCHNO,";
            strSQL += "REFNO , CHARGEABLE, NONCHARGEABLE, TOTAL, OVERTIME, ACCUNITS ";
            strSQL += "FROM WIP WHERE STAFFID = @ID AND YEARFLAG = 'C' ";
            // TRANTYPE is written into the SQL text here rather than passed as a parameter.
            strSQL += "AND TRANTYPE='Time' GROUP BY STAFFID, YRPREFIX, BATCHID,HEADERPASSED,";
            strSQL += "POSTDATE, BATCHDATE, BATCHNO, REFNO, CHARGEABLE, NONCHARGEABLE, TOTAL, OVERTIME, ACCUNITS ";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = iTypeID;
            // Connection is opened if closed and left open afterwards; the inner check repeats the
            // outer one.
            if (Connection.State == ConnectionState.Closed)
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
            }
            SqlDataReader objDataReader = null;
            objDataReader = objCommand.ExecuteReader();
            while (objDataReader.Read())
            {
                // An empty date becomes DateTime.MinValue, as in the other fetch methods.
                DateTime dtPostDate = Convert.ToDateTime(null);
                if (objDataReader["POSTDATE"].ToString().Length > 0)
                {
                    dtPostDate = Convert.ToDateTime(objDataReader["POSTDATE"].ToString());
                }
                else
                {
                    dtPostDate = Convert.ToDateTime(null);
                }
                DateTime dtBatchDate = Convert.ToDateTime(null);
                if (objDataReader["BATCHDATE"].ToString().Length > 0)
                {
                    dtBatchDate = Convert.ToDateTime(objDataReader["BATCHDATE"].ToString());
                }
                else
                {
                    dtBatchDate = Convert.ToDateTime(null);
                }
                // Values are added by position in the column order above; PostDate fills the
                // TIMEDATE column.
                objDataTable.Rows.Add(new object[]
					{Convert.ToInt32(objDataReader["STAFFID"].ToString()),
						Convert.ToInt32(objDataReader["YRPREFIX"].ToString()),
						Convert.ToInt32(objDataReader["BATCHID"].ToString()),
						dtPostDate,
						dtBatchDate,
						objDataReader["BATCHNO"].ToString(),
						objDataReader["REFNO"].ToString(),
			Convert.ToDouble(objDataReader["CHARGEABLE"].ToString()),
						Convert.ToDouble(objDataReader["NONCHARGEABLE"].ToString()),
						Convert.ToDouble(objDataReader["TOTAL"].ToString()),
						Convert.ToDouble(objDataReader["OVERTIME"].ToString()),
						objDataReader["HEADERPASSED"].ToString()
					}
                    );
            }
            objDataReader.Close();
            Cursor.Current = Cursors.Default;
            return objDataTable;

        }

        /// <summary>
        /// Builds the batch list for one staff member: one row per distinct combination of header
        /// values among Time entries, with a display name worked out from BatchType and the batch
        /// dates, and a comma-separated list of staff codes that created entries under that batch
        /// ID. strFilterOption narrows the year flag as in FetchTimeRecords. Returns null on a
        /// SqlException in the main query.
        /// </summary>
        public System.Data.DataTable FetchGridData(int intStaffID)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            string strSQL = "";
            DataTable objDataTable = new DataTable();
            SqlDataReader objReader = null;

            DataTable dtBatch = new DataTable();
            dtBatch.Columns.Add("BatchID", System.Type.GetType("System.Int32"));
            dtBatch.Columns.Add("CreatedBy", System.Type.GetType("System.String"));

            // The creator list is gathered for all WIP rows with a batch number, across every
            // staff member and transaction type, and matched to batches by BatchID alone.
            strSQL = "Select Distinct  WIP.BatchID, STAFF.CODE from WIP, STAFF Where WIP.CreatedBy=STAFF.ID and WIP.BatchNo is not NULL Order By WIP.BatchID, STAFF.Code";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objReader = objCommand.ExecuteReader();

            DataRow dr;
            while (objReader.Read())
            {
                dr = dtBatch.NewRow();
                dr["BatchID"] = Convert.ToInt32(objReader["BatchID"].ToString());
                dr["CreatedBy"] = objReader["CODE"].ToString();
                dtBatch.Rows.Add(dr);
            }
            objReader.Close();


            // DISTINCT collapses the entries of one batch to a single row when their header
            // columns agree; CREATEDBY is selected as an empty placeholder and filled from dtBatch
            // below.
            strSQL = "SELECT DISTINCT WIP.STAFFID, WIP.YRPREFIX, WIP.BATCHID, WIP.POSTDATE AS TIMEDATE, WIP.BATCHDATE, WIP.BATCHNO, " +
                " WIP.HEADERPASSED, WIP.REFNO, '' As CREATEDBY, WIP.CHARGEABLE, WIP.NONCHARGEABLE, WIP.TOTAL, WIP.OVERTIME, WIP.ACCUNITS, WIP.YEARFLAG " +
                " FROM WIP " +
                " WHERE WIP.TRANTYPE='TIME' AND WIP.STAFFID = @STAFFID ";

            // Same year filter as FetchTimeRecords, appended to the WHERE clause.
            if (strFilterOption == "C")
                strSQL += "AND YEARFLAG = 'C'";
            if (strFilterOption == "P")
                strSQL += "AND YEARFLAG = 'L'";
            // The command from the creator query is reused, so its parameters are cleared before
            // @STAFFID is added.
            objCommand.CommandText = strSQL;

            objCommand.Parameters.Clear();

            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaffID;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objReader = objCommand.ExecuteReader();

                objDataTable.Columns.Add("STAFFID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("YRPREFIX", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("BATCHID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("TIMEDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("BATCHDATE", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("BATCHNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CHARGEABLE", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NONCHARGEABLE", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("TOTAL", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("OVERTIME", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("HEADERPASSED", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("YEARFLAG", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ACCUNITS", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CREATEDBY", System.Type.GetType("System.String"));

                string CreatedBy = "";
                while (objReader.Read())
                {
                    // CreatedBy is rebuilt for each row from the creator list. Creators 'AB' and
                    // 'CD' for batch 5 give 'AB, CD, ', which Trim turns into 'AB, CD,' and
                    // dropping the last character into 'AB, CD'.
                    if (dtBatch.Rows.Count > 0)
                    {
                        CreatedBy = "";

                        int BatchID = 0;
                        BatchID = Convert.ToInt32(objReader["BATCHID"].ToString());

                        DataRow[] rows;
                        // DataTable.Select filters the in-memory creator list; the expression is
                        // built from an int, so no quoting is needed.
                        rows = dtBatch.Select("BATCHID=" + BatchID.ToString());
                        foreach (DataRow dr1 in rows)
                        {
                            CreatedBy = CreatedBy + dr1["CreatedBy"].ToString() + ", ";
                        }
                        CreatedBy = CreatedBy.Trim();
                        // A single creator 'AB' becomes 'AB,' and then 'AB'; with no creators the
                        // string stays empty because the length test fails.
                        if (CreatedBy.Length - 1 > 0) CreatedBy = CreatedBy.Substring(0, CreatedBy.Length - 1);
                    }

                    DateTime dtPostDate = Convert.ToDateTime(null);
                    // TIMEDATE is PostDate renamed in the SELECT.
                    if (objReader["TIMEDATE"].ToString().Length > 0) dtPostDate = Convert.ToDateTime(objReader["TIMEDATE"].ToString());

                    DateTime dtBatchDate = Convert.ToDateTime(null);
                    if (objReader["BATCHDATE"].ToString().Length > 0) dtBatchDate = Convert.ToDateTime(objReader["BATCHDATE"].ToString());

                    // Sets dtBatchStartDate and dtBatchEndDate for this row's batch name; the
                    // fields are overwritten for each row.
                    SetBatchDate(objReader["BATCHNO"].ToString());
                    string strBatchName = "";
                    // Week and fortnight batches show the batch name followed by the date range in
                    // brackets, daily batches only the start date, and other types the batch name
                    // as stored; dates use the dd/MM/yyyy pattern.
                    if (strBatchType == "Week" || strBatchType == "Fortnight")
                    {
                        strBatchName = objReader["BATCHNO"].ToString().Trim() + " [" + dtBatchStartDate.ToString("dd/MM/yyyy") + " - " +
                            dtBatchEndDate.ToString("dd/MM/yyyy") + "]";
                    }
                    else if (strBatchType == "Daily")
                    {
                        strBatchName = dtBatchStartDate.ToString("dd/MM/yyyy");
                    }
                    else
                    {
                        strBatchName = objReader["BATCHNO"].ToString().Trim();
                    }

                    objDataTable.Rows.Add(new object[]
						{Convert.ToInt32(objReader["STAFFID"].ToString()),
							Convert.ToInt32(objReader["YRPREFIX"].ToString()),
							Convert.ToInt32(objReader["BATCHID"].ToString()),
							dtPostDate,
							dtBatchDate,
				strBatchName,
							objReader["REFNO"].ToString(),
							Convert.ToDouble(objReader["CHARGEABLE"].ToString()),
							Convert.ToDouble(objReader["NONCHARGEABLE"].ToString()),
							Convert.ToDouble(objReader["TOTAL"].ToString()),
							Convert.ToDouble(objReader["OVERTIME"].ToString()),
							objReader["HEADERPASSED"].ToString(),
							objReader["YEARFLAG"].ToString(),
							Convert.ToDouble(objReader["ACCUNITS"].ToString()),
							CreatedBy
						}
                        );
                }
                objReader.Close();
                objCommand.Dispose();
                objCommand = null;
                return objDataTable;
            }
            catch (SqlException objException)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                Connection.Close();
                objReader.Close();
                objCommand.Dispose();
                return null;
            }
            finally
            {
                // Resets the cursor on every exit, including the null return from the catch.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// SetBatchDate for another holder of batch dates (Expense): starts from its dates and
        /// hands back the ones that the batch name and BatchType give.
        /// </summary>
        internal void SetBatchDate(string _batchname, ref DateTime dtStart, ref DateTime dtEnd)
        {
            // Seeding the working dates from the caller matters for types that the private
            // SetBatchDate does not compute, such as 'Month' and 'None': their dates still pass
            // through its adjustments and come back changed.
            dtBatchStartDate = dtStart;
            dtBatchEndDate = dtEnd;
            SetBatchDate(_batchname);
            dtStart = dtBatchStartDate;
            dtEnd = dtBatchEndDate;
        }

        /// <summary>
        /// Sets dtBatchStartDate and dtBatchEndDate from a batch name according to BatchType, then
        /// adjusts them: batch 1 starts on the first day of its year, a batch running into the next
        /// year ends on the last day of its own year, the start is raised to PracticeStartDate, and
        /// for non-fortnight types a late end is pulled back to PracticeEndDate. The year comes
        /// from the first four characters of the name and the batch number from the text after its
        /// last space.
        /// </summary>
        private void SetBatchDate(string _batchname)
        {
            int iYear = 0;
            if (strBatchType == "Week")
            {
                // The year is parsed from the first four characters of the name as given, before
                // any trimming.
                if (_batchname != "")
                    iYear = Convert.ToInt32(_batchname.Substring(0, 4));

                // Start and end come from the week arithmetic in GetWeekBatchStartEnd, which has a
                // worked example.
                dtBatchStartDate = GetWeekBatchStartEnd(true, GetBatchNumber(_batchname.Trim()), iYear);
                dtBatchEndDate = GetWeekBatchStartEnd(false, GetBatchNumber(_batchname.Trim()), iYear);
            }

            // Same as the week case, with the fortnight arithmetic of GetFortnightBatchStartEnd.
            if (strBatchType == "Fortnight")
            {
                if (_batchname != "")
                    iYear = Convert.ToInt32(_batchname.Substring(0, 4));

                dtBatchStartDate = GetFortnightBatchStartEnd(true, GetBatchNumber(_batchname.Trim()), iYear);
                dtBatchEndDate = GetFortnightBatchStartEnd(false, GetBatchNumber(_batchname.Trim()), iYear);
            }

            // 'Month' batches get no dates of their own here; they keep what the fields held,
            // which the internal overload sets from its caller, and then go through the
            // adjustments below.
            if (strBatchType == "Month")
            {
            }

            // Daily batch number n is day n of the year: batch 1 is the first of January and batch
            // 32 the first of February, with end equal to start.
            if (strBatchType == "Daily")
            {
                DateTime jan1 = new DateTime(GetYear(_batchname.Trim()), 1, 1);
                dtBatchStartDate = jan1.AddDays(GetBatchNumber(_batchname.Trim()) - 1);
                dtBatchEndDate = dtBatchStartDate;
            }

            // The first batch of any type except 'None' is moved back to start on the first of
            // January; in the week example where the year starts on a Wednesday, batch 1 then
            // starts on that Wednesday instead of the Monday before it.
            if (GetBatchNumber(_batchname.Trim()) == 1 && strBatchType != "None")
            {
                dtBatchStartDate = new DateTime(GetYear(_batchname.Trim()), 1, 1);
                if (strBatchType == "Daily")
                    dtBatchEndDate = dtBatchStartDate;
            }

            // A batch whose end lands in the next year is cut off at the last day of its own year;
            // for a daily batch both dates become that day.
            if (dtBatchStartDate.Year < dtBatchEndDate.Year && strBatchType != "None")
            {
                dtBatchEndDate = new DateTime(GetYear(_batchname.Trim()), 12, 31);
                if (strBatchType == "Daily")
                    dtBatchStartDate = dtBatchEndDate;
            }

            // No batch starts before the practice start date.
            if (dtBatchStartDate < PracticeStartDate)
                dtBatchStartDate = PracticeStartDate;

            // For types other than 'Fortnight', an end date more than 184 days after
            // PracticeEndDate is replaced by PracticeEndDate itself; fortnight batches are not
            // clamped by this step.
            if (strBatchType != "Fortnight")
                if (dtBatchEndDate > PracticeEndDate.AddDays(184))
                    dtBatchEndDate = PracticeEndDate;
                else if (dtBatchEndDate > PracticeEndDate.AddDays(14 * 14))
                    dtBatchEndDate = PracticeEndDate;

            // Clamping can push the start past the end, so the end is raised to the start and the
            // range comes back in order.
            if (dtBatchStartDate > dtBatchEndDate)
                dtBatchEndDate = dtBatchStartDate;
        }

        /// <summary>
        /// Returns the first or last day of week batch intBatchNo in intYear, with weeks running
        /// Monday to Sunday. When the year starts on a Monday, batch 1 begins that day; otherwise
        /// batch 1 is the part-week ending the day before the first Monday, and batch 2 starts on
        /// that Monday.
        /// </summary>
        public static DateTime GetWeekBatchStartEnd(bool boolStart, int intBatchNo, int intYear)
        {
            DateTime dtFirstDay = new DateTime(intYear, 1, 1);
            DateTime weekStart;
            int intMove = 0;
            // A year starting on a Monday needs no shift of the batch numbers.
            if (dtFirstDay.DayOfWeek == System.DayOfWeek.Monday)
            {
                weekStart = dtFirstDay;
            }
            else
            {
                // DayOfWeek numbers Sunday 0 and Monday 1, so only a Sunday is below Monday, and
                // the first Monday is then the next day.
                if (dtFirstDay.DayOfWeek < System.DayOfWeek.Monday)
                {
                    weekStart = dtFirstDay.AddDays(Math.Abs((int)dtFirstDay.DayOfWeek - (int)System.DayOfWeek.Monday));
                }
                else
                {
                    // For Tuesday to Saturday the first Monday is 8 minus the day number days
                    // later: a Wednesday (3) moves 5 days, to the sixth of January.
                    weekStart = dtFirstDay.AddDays(Math.Abs((int)System.DayOfWeek.Monday + 7 - (int)dtFirstDay.DayOfWeek));
                }
                // intMove records that the year did not start on a Monday, shifting batch numbers
                // by one so batch 1 covers the days before the first Monday.
                intMove++;
            }
            if (boolStart)
            {
                // Start = first Monday + (batch − move) × 7 − 7 days. With the year starting on a
                // Wednesday (first Monday on the sixth, move 1), batch 1 starts seven days before
                // the sixth, in the previous year, batch 2 on the sixth and batch 3 on the
                // thirteenth.
                DateTime mnStart = weekStart.AddDays((intBatchNo - intMove) * 7 - 7);
                return mnStart;
            }
            else
            {
                // End = first Monday + (batch − move + 1) × 7 − 8 days, the Sunday six days after
                // the start; in the same example batch 1 ends on the fifth and batch 2 on the
                // twelfth.
                DateTime mnEnd = weekStart.AddDays((intBatchNo - intMove + 1) * 7 - 1 - 7);
                return mnEnd;
            }
        }

        /// <summary>
        /// Extracts the batch number from a batch name. For 'Month' batches the text after the
        /// first '/' (the whole name when there is none) has to be an English month name, giving 1
        /// to 12, with anything else counted as 1. For other types the number is the text after the
        /// last space; a blank name, a name without a space, or text that is not a whole number
        /// gives 0.
        /// </summary>
        private int GetBatchNumber(string strBatchMode)
        {
            try
            {
                int intBatchNum;
                int intPos;
                if (strBatchType == "Month")
                {
                    // IndexOf returns −1 when the name has no '/', and the Substring then takes
                    // the whole name.
                    intPos = strBatchMode.IndexOf("/", 0, strBatchMode.Length);

                    strBatchMode = strBatchMode.Substring(intPos + 1, strBatchMode.Length - intPos - 1);

                    switch (strBatchMode)
                    {
                        case "January": intBatchNum = 1; break;
                        case "February": intBatchNum = 2; break;
                        case "March": intBatchNum = 3; break;
                        case "April": intBatchNum = 4; break;
                        case "May": intBatchNum = 5; break;
                        case "June": intBatchNum = 6; break;
                        case "July": intBatchNum = 7; break;
                        case "August": intBatchNum = 8; break;
                        case "September": intBatchNum = 9; break;
                        case "October": intBatchNum = 10; break;
                        case "November": intBatchNum = 11; break;
                        case "December": intBatchNum = 12; break;
                        // Any unrecognised month text counts as January.
                        default: intBatchNum = 1; break;
                    }
                    return intBatchNum;
                }

                if (strBatchMode.Trim() == "")
                    return 0;
                // For example a name ending in ' 12' yields 12; the space is trimmed after the
                // cut.
                intPos = strBatchMode.LastIndexOf(" ");
                string strCurrentBatchNumber = strBatchMode.Substring(intPos, strBatchMode.Length - intPos).Trim();
                return Convert.ToInt32(strCurrentBatchNumber);
            }
            catch
            {
                // Any parse or substring failure, such as a name with no space, gives 0.
                return 0;
            }
        }

        /// <summary>
        /// Fortnight version of GetWeekBatchStartEnd with 14-day steps. For a year starting Tuesday
        /// to Saturday the reference Monday is 15 minus the day number days later, the second
        /// Monday, and for a Sunday start it is the next day. With a Wednesday start, batch 1 runs
        /// from the thirtieth of December to the twelfth of January and batch 2 from the thirteenth
        /// to the twenty-sixth.
        /// </summary>
        public static DateTime GetFortnightBatchStartEnd(bool boolStart, int intBatchNo, int intYear)
        {
            DateTime dtFirstDay = new DateTime(intYear, 1, 1);
            DateTime weekStart;
            int intMove = 0;
            if (dtFirstDay.DayOfWeek == System.DayOfWeek.Monday)
            {
                weekStart = dtFirstDay;
            }
            else
            {
                if (dtFirstDay.DayOfWeek < System.DayOfWeek.Monday)
                {
                    weekStart = dtFirstDay.AddDays(Math.Abs((int)dtFirstDay.DayOfWeek - (int)System.DayOfWeek.Monday));
                }
                else
                {
                    weekStart = dtFirstDay.AddDays(Math.Abs((int)System.DayOfWeek.Monday + 7 * 2 - (int)dtFirstDay.DayOfWeek));
                }
                intMove++;
            }
            if (boolStart)
            {
                // Start = reference Monday + (batch − move) × 14 − 14 days; the end computed below
                // is 13 days after it.
                DateTime mnStart = weekStart.AddDays((intBatchNo - intMove) * 14 - 14);
                return mnStart;
            }
            else
            {
                DateTime mnEnd = weekStart.AddDays((intBatchNo - intMove + 1) * 14 - 1 - 14);
                return mnEnd;
            }
        }

        /// <summary>
        /// Reads the year from the first four characters of the trimmed batch name; 0 when they are
        /// missing or not a number.
        /// </summary>
        private int GetYear(string strBatch)
        {
            try
            {
                return Convert.ToInt32(strBatch.Trim().Substring(0, 4));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Deletes the current-year Time rows of one batch in a single transaction. GetBatchTimeID
        /// first collects their IDs so each passed row can be handed to the ID-based balance
        /// helpers before the delete. Returns false with ErrorMsg set on a SqlException, rolling
        /// back both the helper work and the delete.
        /// </summary>
        public bool DeleteTimeBatch(int intBatch, int intStaff, int intYear)
        {
            // Runs before BeginTransaction because its query on Connection carries no Transaction;
            // it refills WipIDs.
            GetBatchTimeID(intStaff, intBatch, intYear);
            string strSQL = "";
            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            strSQL = "DELETE FROM WIP WHERE TRANTYPE = 'Time' AND BATCHID = @BATCHID " +
                "AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";
            objCommand = new SqlCommand();
            // The connection is opened and the transaction begun before the try, after
            // GetBatchTimeID has finished with Connection.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objTrans = Connection.BeginTransaction();
            objCommand.Connection = Connection;
            objCommand.Transaction = objTrans;
            try
            {
                // An empty batch leaves WipIDs empty, skips the helpers and still runs the delete,
                // which then removes nothing.
                for (int i = 0; i < WipIDs.Count; i++)
                {
                    int intWIPID = Convert.ToInt32(WipIDs[i]);
                    // GetPass reads the ID field, so the field is set to each row in turn;
                    // afterwards ID holds the batch's last row.
                    intID = intWIPID;
                    if (GetPass() == "Yes")
                    {
                        // Each passed row's ID goes to the ID-based helpers on the transactional
                        // command.
                        Functions.UpdateClientWIPBalance(objCommand, intWIPID, true, true);
                        Functions.UpdateJobWIPBalance(objCommand, intWIPID, true, true);
                        Functions.UpdateWIPAnalBalance(objCommand, intWIPID, true, true);
                    }
                }
                // Clears what the command carried while the helpers used it, before the delete
                // text and batch filter are set.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                objCommand.Parameters["@BATCHID"].Value = intBatch;
                objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                objCommand.Parameters["@STAFFID"].Value = intStaff;
                objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                objCommand.Parameters["@YRPREFIX"].Value = intYear;
                // Uses the same filter as GetBatchTimeID, so the rows removed are the batch rows
                // whose IDs were collected.
                objCommand.ExecuteNonQuery();
                objTrans.Commit();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException objException)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                // Rolls back both the helper work for the passed rows and the delete.
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Fills WipIDs with the IDs of the batch's current-year Time rows, clearing the previous
        /// contents once the query has run.
        /// </summary>
        private void GetBatchTimeID(int intStaff, int intBatch, int intYear)
        {
            string strSQL = "SELECT ID FROM WIP WHERE TRANTYPE = 'Time' " +
                "AND BATCHID = @BATCHID " +
                "AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                WipIDs.Clear();
                while (objDataReader.Read())
                {
                    int intWIPID = Convert.ToInt32(objDataReader["ID"].ToString());
                    WipIDs.Add(intWIPID);
                }
                objDataReader.Close();
                objCommand.Dispose();
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
            }
        }

        /// <summary>
        /// Sums WIPALLOCATION amounts over all current-year Time rows of a batch; 0 when there are
        /// none, since SUM over no rows is NULL, and also on a SqlException.
        /// </summary>
        public double GetWIPAllocAmount(int intStaff, int intBatch, int intYear)
        {
            double dblLimit = 0;
            string strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT " +
                "FROM WIPALLOCATION WHERE WIPID IN (SELECT ID FROM WIP WHERE STAFFID = @STAFFID " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND " +
                "YEARFLAG = 'C')";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["ALLOCAMT"].ToString() == "")
                    {
                        dblLimit = 0;
                    }
                    else
                    {
                        dblLimit = Convert.ToDouble(objDataReader["ALLOCAMT"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblLimit;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblLimit;
            }
        }

        /// <summary>
        /// Sums the WIPALLOCATION amounts of one WIP row; UpdateData treats a result above zero as
        /// an allocated entry.
        /// </summary>
        public double GetWIPAllocAmount(int intWIPID)
        {
            double dblLimit = 0;
            string strSQL = "SELECT  SUM (AMOUNT) AS ALLOCAMT " +
                "FROM WIPALLOCATION WHERE WIPID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intWIPID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["ALLOCAMT"].ToString() == "")
                    {
                        dblLimit = 0;
                    }
                    else
                    {
                        dblLimit = Convert.ToDouble(objDataReader["ALLOCAMT"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblLimit;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblLimit;
            }
        }

        /// <summary>
        /// Returns the OriginalRate saved on the row in ID, the plain rate that InsertData and
        /// UpdateUnAllocData store; 0 when the row is missing, the value is null or the query
        /// fails.
        /// </summary>
        public double GetOriginalRateAmount()
        {
            double dblRateAmount = 0;
            string strSQL = "SELECT  ORIGINALRATE " +
                "FROM WIP WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["ORIGINALRATE"].ToString() != "")
                    {
                        dblRateAmount = Convert.ToDouble(objDataReader["ORIGINALRATE"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblRateAmount;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return dblRateAmount;
            }
        }

        /// <summary>
        /// Writes the header values from the properties (PostDate, BatchDate, RefNo, CheckTotal,
        /// AccUnits) to every current-year Time row of the batch, keeping the repeated header
        /// identical across its rows. Returns false with ErrorMsg set on a SqlException.
        /// </summary>
        public bool UpdateHeader(int intStaff, int intBatch, int intYear)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // Giving every row the same header values is what lets the DISTINCT and GROUP BY reads
            // in FetchGridData return one line per batch.
            string strSQL = "UPDATE WIP SET PostDate = @PostDate, BatchDate = @BatchDate, " +
                            "RefNo = @RefNo, CheckTotal = @CheckTotal, AccUnits = @AccUnits, " +
                            "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                            " WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID " +
                            " AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                objCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objTrans = Connection.BeginTransaction();
                objCommand.Connection = Connection;
                objCommand.Transaction = objTrans;

                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                objCommand.Parameters["@PostDate"].Value = dtPostDate;
                objCommand.Parameters.Add(new SqlParameter("@BatchDate", SqlDbType.DateTime));
                objCommand.Parameters["@BatchDate"].Value = dtBatchDate;
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters["@RefNo"].Value = strRefNo;
                objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                objCommand.Parameters["@STAFFID"].Value = intStaff;
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters["@CheckTotal"].Value = dblCheckTotal;
                objCommand.Parameters.Add(new SqlParameter("@AccUnits", SqlDbType.Float));
                objCommand.Parameters["@AccUnits"].Value = dblAccUnits;
                objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                objCommand.Parameters["@BATCHID"].Value = intBatch;
                objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                objCommand.Parameters["@YRPREFIX"].Value = intYear;
                objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objCommand.Parameters["@TRANTYPE"].Value = "Time";
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                // A batch with no matching rows updates nothing and still returns true.
                objCommand.ExecuteNonQuery();
                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Recomputes the batch passed state with GetPassed and writes it as HeaderPassed, together
        /// with the Chargeable, NonChargeable, Total and OverTime properties, to every current-year
        /// Time row of the batch in one transaction. GetPassed runs before the transaction begins
        /// because it queries Connection without a Transaction.
        /// </summary>
        public bool UpdatePassed(int intStaff, int intBatch, int intYear)
        {
            string strPass = GetPassed(intStaff, intBatch, intYear);
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // HeaderPassed and the totals are repeated on each row of the batch; the fetch methods
            // read them back with DISTINCT or GROUP BY.
            string strSQL = "UPDATE WIP SET HeaderPassed = @HeaderPassed, " +
                " CHARGEABLE = @CHARGEABLE, NONCHARGEABLE = @NONCHARGEABLE, " +
                "TOTAL = @TOTAL, OVERTIME = @OVERTIME " +
                " WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID" +
                " AND  YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand objCommand = null;
            SqlTransaction objTrans = null;
            try
            {
                objCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objTrans = Connection.BeginTransaction();
                objCommand.Connection = Connection;
                objCommand.Transaction = objTrans;

                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                objCommand.Parameters["@STAFFID"].Value = intStaff;
                objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                objCommand.Parameters["@BATCHID"].Value = intBatch;
                objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                objCommand.Parameters["@YRPREFIX"].Value = intYear;
                objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objCommand.Parameters["@TRANTYPE"].Value = "Time";
                objCommand.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
                objCommand.Parameters["@HeaderPassed"].Value = strPass;
                objCommand.Parameters.Add(new SqlParameter("@CHARGEABLE", SqlDbType.Float));
                // These totals come from the properties, not from the rows, so the caller sets
                // them before calling.
                objCommand.Parameters["@CHARGEABLE"].Value = dblChargeable;
                objCommand.Parameters.Add(new SqlParameter("@NONCHARGEABLE", SqlDbType.Float));
                objCommand.Parameters["@NONCHARGEABLE"].Value = dblNonChargeable;
                objCommand.Parameters.Add(new SqlParameter("@TOTAL", SqlDbType.Float));
                objCommand.Parameters["@TOTAL"].Value = dblTotal;
                objCommand.Parameters.Add(new SqlParameter("@OVERTIME", SqlDbType.Float));
                objCommand.Parameters["@OVERTIME"].Value = dblOverTime;
                objCommand.ExecuteNonQuery();
                objTrans.Commit();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException objException)
            {
                objTrans.Rollback();
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                objTrans.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns a one-row table with the batch's stored chargeable, non-chargeable and total
        /// header figures. If rows disagree, the last distinct row read wins, and a batch with no
        /// rows still yields one row whose columns are DBNull. Returns null on a SqlException, and
        /// closes Connection on both paths.
        /// </summary>
        public DataTable GetTotal(int intStaff, int intBatch, int intYear)
        {
            // DISTINCT reduces the repeated header values to a single row when the batch's rows
            // agree.
            string strSQL = "select distinct chargeable as totchargeable, " +
                "nonchargeable as totnonchargeable, total as tottotal from wip where " +
                "batchid=@BATCHID AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE " +
                "AND YEARFLAG = 'C'";
            SqlCommand objCommand = null;
            try
            {
                objCommand = new SqlCommand();
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                objCommand.Connection = Connection;
                objCommand.CommandText = strSQL;
                objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                objCommand.Parameters["@STAFFID"].Value = intStaff;
                objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                objCommand.Parameters["@BATCHID"].Value = intBatch;
                objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                objCommand.Parameters["@YRPREFIX"].Value = intYear;
                objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objCommand.Parameters["@TRANTYPE"].Value = "Time";

                DataTable dtTotal = new DataTable();
                dtTotal.Columns.Add("Chargeable", System.Type.GetType("System.Double"));
                dtTotal.Columns.Add("NonChargeable", System.Type.GetType("System.Double"));
                dtTotal.Columns.Add("TotalTime", System.Type.GetType("System.Double"));

                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                DataRow objDataRow = null;
                // The row is created before reading so the table has exactly one row even when
                // nothing matches.
                objDataRow = dtTotal.NewRow();
                while (objDataReader.Read())
                {
                    // A null header value leaves the matching column DBNull.
                    if (objDataReader["totchargeable"] != System.DBNull.Value)
                        objDataRow[0] = Convert.ToDouble(objDataReader["totchargeable"].ToString());
                    if (objDataReader["totnonchargeable"] != System.DBNull.Value)
                        objDataRow[1] = Convert.ToDouble(objDataReader["totnonchargeable"].ToString());
                    if (objDataReader["tottotal"] != System.DBNull.Value)
                        objDataRow[2] = Convert.ToDouble(objDataReader["tottotal"].ToString());
                }
                // Added after the loop, holding the values from the last row read.
                dtTotal.Rows.Add(objDataRow);
                objDataReader.Close();
                objCommand.Dispose();
                Connection.Close();
                return dtTotal;
            }
            catch (SqlException objException)
            {
                Connection.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                return null;
            }
            finally
            {
                Connection.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Returns the Passed text stored on the row in ID, or an empty string when the row does
        /// not exist or the query fails. It runs on BrowseConnection so the write methods can call
        /// it after beginning a transaction on Connection.
        /// </summary>
        public string GetPass()
        {
            string strPass = "";
            string strSQL = "SELECT PASSED FROM WIP WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, BrowseConnection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intID;
            try
            {
                if (BrowseConnection.State == ConnectionState.Closed)
                {
                    BrowseConnection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    // With no matching row the empty string is returned, which does not equal
                    // 'Yes', so the callers skip their ID-based helper calls.
                    strPass = objDataReader["PASSED"].ToString();
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strPass;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }

        /// <summary>
        /// Returns the discount percent of the job's WIPDiscount scheme when the job belongs to the
        /// client, and -1 when there is no scheme, no match or a SqlException; the same lookup
        /// CalculateRateAmount makes inline.
        /// </summary>
        public double GetJobDiscount(int intJob, int intClient)
        {
            double dblDiscount = -1;
            string strSQL = "";
            strSQL = "SELECT W.Discount FROM Job J, WIPDiscount W ";
            strSQL += "WHERE J.WIPDiscID = W.ID AND J.ID = @JobID AND ";
            strSQL += "J.ClientID = @ClientID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
            objCommand.Parameters["@JobID"].Value = intJob;
            objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
            objCommand.Parameters["@ClientID"].Value = intClient;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    dblDiscount = Convert.ToDouble(objDataReader["Discount"]);
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblDiscount;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// Returns the discount percent of the client's WIPDiscount scheme; 0 when the client has
        /// none or the query fails.
        /// </summary>
        public double GetClientDiscount(int intClient)
        {
            double dblDiscount = 0;
            string strSQL = "";
            strSQL = "SELECT W.Discount FROM Client C, WIPDiscount W ";
            strSQL += "WHERE C.WIPDiscID = W.ID AND C.ID = @ClientID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
            objCommand.Parameters["@ClientID"].Value = intClient;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    dblDiscount = Convert.ToDouble(objDataReader["Discount"]);
                }
                objDataReader.Close();
                objCommand.Dispose();
                return dblDiscount;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Returns the highest (boolMax true) or lowest batch ID among current-year Time rows of
        /// all staff; 0 when there are none or on a SqlException.
        /// </summary>
        public int GetMinMaxBatchNumber(int intYear, bool boolMax)
        {
            int intBatchNo = 0;
            string strSQL = "";
            if (boolMax)
            {
                strSQL = "SELECT MAX(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Time' ";
            }
            else
            {
                strSQL = "SELECT MIN(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Time' ";
            }
            strSQL += "AND  YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);


            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["MAXBATCH"].ToString() == "")
                        intBatchNo = 0;
                    else
                        intBatchNo = Convert.ToInt32(objDataReader["MAXBATCH"]);
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intBatchNo;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return 0;
            }

        }

        public System.Data.DataTable FetchPassedTimeData(string strCriteria, bool boolFrom, bool boolTo, DateTime FromDate, DateTime ToDate, bool PassTime)
        {
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            DataTable objDataTable = new DataTable();
            string strSQL = "";
            if (PassTime)
            {
                // Unpassed rows of the current year, with staff code joined in; the criteria text
                // follows PASSED = 'No'.
                strSQL = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, " +
                    "N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                    "A.CODE AS ACTIVITYCODE " +
                    "FROM WIP T " +
                    "LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
                    "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                    "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                    "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                    "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                    "LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
                    "WHERE TRANTYPE = 'Time' AND T.YEARFLAG = 'C' AND PASSED = 'No' ";
            }
            else
            {
                // The LEFT JOIN together with WA.WIPID IS NULL keeps only entries that have no
                // allocation row.
                strSQL = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, " +
                    "N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                    "A.CODE AS ACTIVITYCODE, " +
                    "WA.WIPID " +
                    "FROM WIP T " +
                    "LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
                    "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                    "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                    "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                    "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                    "LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
                    "LEFT JOIN WIPALLOCATION WA ON  T.ID = WA.WIPID " +
                    "WHERE T.TRANTYPE = 'Time' AND T.YEARFLAG = 'C' " +
                    "AND PASSED = 'Yes' AND WA.WIPID is null ";
            }
            strSQL += strCriteria;
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            SqlDataReader objDataReader = null;
            objCommand.Parameters.Clear();
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // Parameters are added only when requested; criteria that name a parameter not
                // added make SQL Server raise an error, caught below as a SqlException.
                if (boolFrom)
                {
                    objCommand.Parameters.Add(new SqlParameter("@FROMDATE", SqlDbType.DateTime));
                    objCommand.Parameters["@FROMDATE"].Value = FromDate;
                }
                if (boolTo)
                {
                    objCommand.Parameters.Add(new SqlParameter("@TODATE", SqlDbType.DateTime));
                    objCommand.Parameters["@TODATE"].Value = ToDate;
                }
                objDataReader = objCommand.ExecuteReader();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("YrPrefix", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StaffID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StaffCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ActivityCode", System.Type.GetType("System.String"));

                objDataTable.Columns.Add("Units", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("RateID", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Rate", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Cap", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("CostRate", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Balance", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
                objDataTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Name", System.Type.GetType("System.String"));
                while (objDataReader.Read())
                {
                    DateTime PostDate = Convert.ToDateTime(null);
                    if (objDataReader["POSTDATE"].ToString().Length > 0)
                        PostDate = Convert.ToDateTime(objDataReader["POSTDATE"].ToString());
                    DateTime TranDate = Convert.ToDateTime(null);
                    if (objDataReader["TranDate"].ToString().Length > 0)
                        TranDate = Convert.ToDateTime(objDataReader["TranDate"].ToString());
                    DateTime CreatedOn = Convert.ToDateTime(null);
                    if (objDataReader["CreatedOn"].ToString().Length > 0)
                        CreatedOn = Convert.ToDateTime(objDataReader["CreatedOn"].ToString());
                    DateTime LastChangedOn = Convert.ToDateTime(null);
                    if (objDataReader["LastChangedOn"].ToString().Length > 0)
                        LastChangedOn = Convert.ToDateTime(objDataReader["LastChangedOn"].ToString());
                    bool Passed;
                    // Passed becomes a Boolean here, as in FetchBatchData.
                    if (objDataReader["Passed"].ToString() == "Yes")
                    {
                        Passed = true;
                    }
                    else
                    {
                        Passed = false;
                    }
                    objDataTable.Rows.Add(new object[]
						{objDataReader["ID"].ToString(),
							objDataReader["BatchID"].ToString(),
							objDataReader["BatchNo"].ToString(),
							objDataReader["YrPrefix"].ToString(),
							objDataReader["StaffID"].ToString(),
							objDataReader["StaffCode"].ToString(),
							PostDate,
							objDataReader["RefNo"].ToString(),
							objDataReader["AccUnits"].ToString(),
							objDataReader["BatchTotal"].ToString(),
							objDataReader["CheckTotal"].ToString(),
							objDataReader["Narration"].ToString(),
							TranDate,
							objDataReader["ClientCode"].ToString(),
							objDataReader["JobCode"].ToString(),
							objDataReader["WIPDrCode"].ToString(),
							objDataReader["WIPDrDesc"].ToString(),
							objDataReader["ActivityCode"].ToString(),
							Convert.ToDouble(objDataReader["Units"].ToString()),
							objDataReader["RateID"].ToString(),
							Convert.ToDouble(objDataReader["Rate"].ToString()),
							Convert.ToDouble(objDataReader["NetAmount"].ToString()),
							objDataReader["DiscPercent"].ToString(),
							objDataReader["DiscAmount"].ToString(),
							objDataReader["SurchargePercent"].ToString(),
							objDataReader["SurchargeAmount"].ToString(),
							objDataReader["Cap"].ToString(),
							Convert.ToDouble(objDataReader["GrossAmount"].ToString()),
							objDataReader["CostRate"].ToString(),
							objDataReader["CostAmount"].ToString(),
							objDataReader["Balance"].ToString(),
							Passed,
							objDataReader["CreatedBy"].ToString(),
							CreatedOn,
							objDataReader["LastChangedBy"].ToString(),
							LastChangedOn,
							objDataReader["Name"].ToString()	}
                    );
                }
                objDataReader.Close();
                objCommand.Dispose();
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException objException)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                strErrMsg = objException.Message;
                Connection.Close();
                objDataReader.Close();
                objCommand.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Returns the staff ID of the WIP row when the logged-on user (LogonUser) is that staff
        /// member or is set as their partner or manager in STAFF, and 0 otherwise or on a
        /// SqlException.
        /// </summary>
        public int CanStaffPass(int WIPID)
        {
            int intStaffID = 0;
            string strSQL = "";
            strSQL = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
                "LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
                "WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID)) and T.ID = @WIPID";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
            objCommand.Parameters["@WIPID"].Value = WIPID;
            objCommand.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int));
            objCommand.Parameters["@LOGONID"].Value = intLogonUser;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    // A null staff ID gives 0, the same result as no matching row.
                    if (objDataReader["STAFFID"].ToString() == "")
                        intStaffID = 0;
                    else
                        intStaffID = Convert.ToInt32(objDataReader["STAFFID"]);
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intStaffID;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Batch form of CanStaffPass: returns the batch's staff ID when the logged-on user is that
        /// staff member or their partner or manager and the batch has at least one current-year
        /// Time row; 0 otherwise or on a SqlException.
        /// </summary>
        public int CanStaffPass(int intStaff, int intBatch, int intYear)
        {
            int intStaffID = 0;
            string strSQL = "";
            strSQL = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
                "LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
                "WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) " +
                "OR (S.MANAGERID = @LOGONID)) AND T.BATCHID = @BATCHID AND T.TRANTYPE = " +
                "'TIME' AND T.STAFFID = @STAFFID AND T.YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int));
            objCommand.Parameters["@LOGONID"].Value = intLogonUser;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    // All returned rows carry the requested staff ID, so the loop result is that
                    // ID whenever any row matches.
                    if (objDataReader["STAFFID"].ToString() == "")
                        intStaffID = 0;
                    else
                        intStaffID = Convert.ToInt32(objDataReader["STAFFID"]);
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intStaffID;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// True when a period marked IsLocked 'Yes' in PeriodsDate contains DateValue. A new
        /// connection is made from Connection's connection string, so the check does not disturb
        /// Connection's state or a transaction on it; any exception gives false.
        /// </summary>
        public bool IsDateinLockedPeriod(DateTime DateValue, string AddEdit, bool ShowMessage)
        {
            bool blnResult = false;

            string strSQL = "SELECT COUNT(*) AS RECCOUNT FROM ";
            strSQL += "PeriodsDate WHERE IsLocked = 'Yes' AND  ";
            // The same value is sent for both bounds, so a date counts as locked when it lies
            // between PeriodFromDate and PeriodToDate inclusive.
            strSQL += "PeriodFromDate <= @FromDate AND PeriodToDate >= @ToDate";
            SqlConnection Conn = new SqlConnection(sqlConn.ConnectionString);
            SqlCommand objCmd = new SqlCommand(strSQL, Conn);
            objCmd.Parameters.Add(new SqlParameter("@FromDate", SqlDbType.DateTime));
            objCmd.Parameters.Add(new SqlParameter("@ToDate", SqlDbType.DateTime));
            objCmd.Parameters["@FromDate"].Value = DateValue;
            objCmd.Parameters["@ToDate"].Value = DateValue;
            SqlDataReader objDataReader = null;

            try
            {
                if (Conn.State == ConnectionState.Open)
                {
                    Conn.Close();
                }
                Conn.Open();
                objDataReader = objCmd.ExecuteReader();
                if (objDataReader.Read())
                {
                    // COUNT(*) returns one row; any positive count means the date falls in a
                    // locked period.
                    if (Convert.ToInt32(objDataReader["RECCOUNT"]) > 0)
                    {
                        blnResult = true;
                    }
                }
                objDataReader.Close();
                Conn.Close();
                Conn.Dispose();
                objCmd.Dispose();
            }
            catch
            {
                Conn.Close();
                Conn.Dispose();
                objCmd.Dispose();
            }
            return blnResult;
        }

        public bool CheckStaffAccess(int StaffID, int LogonID, string AccessType)
        {
            string strStaffSQL = "";

            //Check whether the user is accessing his own timesheet
            if (StaffID == LogonID)
                return true;

            //Check Access Type under Control Panel Settings
            if (AccessType == "All Staff")
                return true;

            // 'Just Me' denies every other staff member; the own-timesheet case has already
            // returned true.
            if (AccessType == "Just Me")
                return false;

            // Manager check: StaffID's MANAGERID must equal LogonID.
            if (AccessType == "All Staff where I am the Manager")
            {
                strStaffSQL = "SELECT ID FROM STAFF WHERE ID = @STAFFID AND MANAGERID = @MANAGERID";
            }

            // Department check: StaffID's DEPTID must equal the DEPTID on LogonID's own staff row.
            if (AccessType == "All Staff in my Department")
            {
                strStaffSQL = "SELECT ID FROM STAFF WHERE ID = @STAFFID AND DEPTID = (SELECT DEPTID FROM STAFF WHERE ID = @MANAGERID)";
            }

            // Partner check: StaffID's PARTNERID must equal LogonID.
            if (AccessType == "All Staff where I am the Partner")
            {
                strStaffSQL = "SELECT ID FROM STAFF WHERE ID = @STAFFID AND PARTNERID = @MANAGERID";
            }

            // Office check: StaffID's OFFICEID must equal the OFFICEID on LogonID's own staff row.
            if (AccessType == "All Staff in my Office")
            {
                strStaffSQL = "SELECT ID FROM STAFF WHERE ID = @STAFFID AND OFFICEID = (SELECT OFFICEID FROM STAFF WHERE ID = @MANAGERID)";
            }

            SqlCommand objCommand = new SqlCommand(strStaffSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = StaffID;
            objCommand.Parameters.Add(new SqlParameter("@MANAGERID", SqlDbType.Int));
            objCommand.Parameters["@MANAGERID"].Value = LogonID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objStaffDataReader = null;
                objStaffDataReader = objCommand.ExecuteReader();
                // Access is granted when the query returns a row; a SqlException denies it.
                bool blnFound = objStaffDataReader.Read();
                objStaffDataReader.Close();
                objCommand.Dispose();
                return blnFound;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Checks HeaderPassed across a batch: with Pass true it returns true when any current-year
        /// Time row still has HeaderPassed 'No'; with Pass false, when any has 'Yes'. False when
        /// nothing matches or on a SqlException.
        /// </summary>
        public bool GetPassed(bool Pass, int intStaff, int intBatch, int intYear)
        {
            bool blnHeaderPassed = false;
            string strSQL = "";
            if (Pass)
                strSQL = "SELECT HEADERPASSED FROM WIP " +
                    "WHERE STAFFID = @STAFFID " +
                    "AND HEADERPASSED = 'No' " +
                    " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                    "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            else
                strSQL = "SELECT HEADERPASSED FROM WIP " +
                    "WHERE STAFFID = @STAFFID " +
                    "AND HEADERPASSED = 'Yes' " +
                    " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                    "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatch;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    blnHeaderPassed = true;
                }
                objDataReader.Close();
                objCommand.Dispose();
                return blnHeaderPassed;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return blnHeaderPassed;
            }
        }

        /// <summary>
        /// Reads the staff member's default chargeable and non-chargeable WIP analysis IDs and cost
        /// centre ID into the ref arguments, which are set to 0 first so a missing row, null column
        /// or SqlException leaves 0.
        /// </summary>
        public void GetStaffDefaults(int intStaff, ref int intDefWIPID,
            ref int intDefNonChWIPID, ref int intDefCostCentreID)
        {
            intDefWIPID = 0;
            intDefNonChWIPID = 0;
            intDefCostCentreID = 0;
            string strSQL = "SELECT DEFWIPID, DEFNONCHWIPID, COSTCENTREID FROM STAFF WHERE ID = @ID ";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["DEFWIPID"].ToString() != "")
                        intDefWIPID = Convert.ToInt32(objDataReader["DEFWIPID"].ToString());
                    if (objDataReader["DEFNONCHWIPID"].ToString() != "")
                        intDefNonChWIPID = Convert.ToInt32(objDataReader["DEFNONCHWIPID"].ToString());
                    if (objDataReader["COSTCENTREID"].ToString() != "")
                        intDefCostCentreID = Convert.ToInt32(objDataReader["COSTCENTREID"].ToString());
                }
                objDataReader.Close();
                objCommand.Dispose();
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
            }
        }

        /// <summary>
        /// Counts the current-year Time rows of the batch given by StaffID, BatchID and YrPrefix; 0
        /// when there are none or on a SqlException.
        /// </summary>
        public int GetBatchRecord()
        {
            int intRecord = 0;

            string strSQL = "SELECT  Count(*) AS TOTREC FROM WIP WHERE STAFFID = @STAFFID " +
                " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " +
                "AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, Connection);
            objCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            objCommand.Parameters["@STAFFID"].Value = intStaffID;
            objCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            objCommand.Parameters["@BATCHID"].Value = intBatchID;
            objCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            objCommand.Parameters["@YRPREFIX"].Value = intYrPrefix;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["TOTREC"].ToString() == "")
                    {
                        intRecord = 0;
                    }
                    else
                    {
                        intRecord = Convert.ToInt32(objDataReader["TOTREC"].ToString());
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return intRecord;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                Connection.Close();
                objCommand.Dispose();
                return intRecord;
            }
        }

        /// <summary>
        /// Returns the code of the cost centre set on job JobID, or an empty string when the job or
        /// its cost centre is missing or the query fails. It runs on BrowseConnection so
        /// FetchBatchData can call it while its own reader is open on Connection.
        /// </summary>
        internal string GetCostCentreCode(int JobID)
        {
            string strCostCentreCode = "";
            // A job without a cost centre makes the subquery NULL, so no row comes back and the
            // code stays empty.
            string strSQL = "SELECT CODE FROM COSTCENTRE WHERE ID = (SELECT COSTCENTREID FROM JOB WHERE ID = @ID)";

            SqlCommand objCommand = new SqlCommand(strSQL, BrowseConnection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = JobID;
            try
            {
                if (BrowseConnection.State == ConnectionState.Closed)
                {
                    BrowseConnection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    if (objDataReader["CODE"].ToString() == "")
                    {
                        strCostCentreCode = "";
                    }
                    else
                    {
                        strCostCentreCode = objDataReader["CODE"].ToString();
                    }
                }
                objDataReader.Close();
                objCommand.Dispose();
                return strCostCentreCode;
            }
            catch (SqlException objException)
            {
                strErrMsg = objException.Message;
                BrowseConnection.Close();
                objCommand.Dispose();
                return strCostCentreCode;
            }
        }

        /// <summary>
        /// Converts hours.minutes, with minutes written as the two decimal digits, to decimal
        /// hours: 1.30 becomes 1 + 0.30 / 60 × 100 = 1.5 and 2.45 becomes 2.75. The sign is set
        /// aside and restored, so −1.30 gives −1.5.
        /// </summary>
        internal static double ConvertToDecimalHours(double dblTime)
        {
            // Zero maps to zero in both converters.
            if (dblTime == 0) return 0;
            double dblHours = Math.Floor(Math.Abs(dblTime));
            double dblFraction = Math.Abs(dblTime) - dblHours;
            // The fraction is rounded through the 'f' format (two decimals under default number
            // format settings), dropping floating-point noise such as 0.29999 before it is read as
            // minutes.
            dblFraction = Convert.ToDouble(dblFraction.ToString("f"));
            if (dblFraction != 0)
            {
                // Minutes become a fraction of an hour: 0.45 gives 0.45 / 60 × 100 = 0.75.
                dblHours = dblHours + ((dblFraction / 60) * 100);
                if (dblTime < 0)
                    dblHours = -1 * dblHours;
                return dblHours;
            }
            else
            {
                // Whole hours need no conversion; only the sign is restored.
                if (dblTime < 0)
                    dblHours = -1 * dblHours;
                return dblHours;
            }
        }

        /// <summary>
        /// Inverse of ConvertToDecimalHours, from decimal hours to hours.minutes: 1.5 becomes 1 +
        /// 0.50 / 100 × 60 = 1.30 and 2.25 becomes 2.15. GetGridFieldValues uses the pair to add
        /// hours.minutes values.
        /// </summary>
        internal static double ConvertToHoursMinutes(double dblTime)
        {
            if (dblTime == 0) return 0;

            double dblHours = Math.Floor(Math.Abs(dblTime));
            double dblFraction = Math.Abs(dblTime) - dblHours;
            dblFraction = Convert.ToDouble(dblFraction.ToString("f"));
            if (dblFraction != 0)
            {
                // A fraction of an hour becomes minutes written as decimals: 0.75 gives 0.75 / 100
                // × 60 = 0.45.
                dblHours = dblHours + ((dblFraction / 100) * 60);
                if (dblTime < 0)
                    dblHours = -1 * dblHours;
                return dblHours;
            }
            else
            {
                if (dblTime < 0)
                    dblHours = -1 * dblHours;
                return dblHours;
            }
        }
    }
}
