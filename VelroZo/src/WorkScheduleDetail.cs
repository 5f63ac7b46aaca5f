/*
 * Loads, saves and deletes planned lines of a work schedule in the WorkScheduleDtl table through
 * the caller-supplied Connection. Each write also keeps a linked Task row (matched on PlanID) and
 * the parent WorkSchedule header's start, finish, budget WIP and staff count in step. Callers set
 * Connection, UserID and the key properties, call one method, then read its result and, on
 * failure, ErrorMsg. CreateScheduleForClient rebuilds a client's plan from last year's posted
 * time: GetLastYearData supplies grouped totals, CalculateDays turns units into a date span, and
 * InsertData writes each line on the command and transaction that the shared sqlComm, sqlTran and
 * boolInTran fields hand down. CalculateActual works the other way, pulling current-year time into
 * each line's actual dates, units and value.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Every data method overwrites the shared sqlComm and sqlTran fields, so one instance runs one
	/// operation at a time. Property values left by one call, such as dates, IDs and UseDate, carry
	/// into the next call unless the caller resets them.
	/// </summary>
	public class WorkScheduleDetail
	{
		// Local variables - General
		private int intWorkSchID;
		/// <summary>
		/// Key of the current WorkScheduleDtl row. FetchData and DeleteData read by it, InsertData
		/// fills it from the identity the insert returns, and the Task methods use it as the Task
		/// PlanID that links a task to its line.
		/// </summary>
		private int intWorkSchDtlID;
		private string strTaskDesc;
		private int intClientID;
		private int intJobID;
		/// <summary>
		/// Backing field of StaffID. CreatePlanFromLastYearData writes this field directly, so the
		/// StaffID property sees that value when InsertData runs. CalculateActual declares a local
		/// of the same name that hides this field inside that method.
		/// </summary>
		private int intStaffID;
		private string strStaffCode;
		private string strStaffName;
		private int intGradeID;
		private string strGradeDesc;
		private int intWIPAnalID;
		private string strWIPAnalCode;
		private string strWIPAnalDesc;
		private int intActivityID;
		private string strActivityCode;
		private string strActivityDesc;
		/// <summary>
		/// The DateTime fields use DateTime.MinValue, which is what Convert.ToDateTime(null)
		/// returns, to mean "no date". The write methods turn that value into a database NULL.
		/// </summary>
		private DateTime dtPlanStartDate;
		private DateTime dtPlanFinishDate;
		private double dblPlanUnit;
		private DateTime dtActStartDate;
		private DateTime dtActFinishDate;
		private double dblActUnit;
        private double dblActWIPValue;
		private int intChargeOutRate;
		private double dblRateAmt;
		private double dblAmount;
		private double dblEstmToComp;
		private double dblVariance;
		private string strNarr;
		/// <summary>
		/// Holds "Yes" or "No". With "Yes", CalculateActual also writes the actual start and finish
		/// dates. With any other value it writes only units, value and estimate. Initialize sets
		/// "No" and generated plans set "Yes".
		/// </summary>
		private string strUseDate;
		/// <summary>
		/// Copied into the Task row's DraftActual column by InsertTaskData and UpdateTaskData.
		/// Initialize and CreatePlanFromLastYearData set it to "Draft".
		/// </summary>
		private string strDraftActual;
        /// <summary>
        /// True while an outer method holds an open transaction on sqlComm. When it is true,
        /// InsertData and CreatePlanFromLastYearData neither open, commit, roll back nor close
        /// anything, and leave those steps to the method that set the flag.
        /// </summary>
        private bool boolInTran;
        /// <summary>
        /// With "Yes", CalculateActual clears ActivityID on every line, so activity neither splits
        /// lines into separate groups nor filters the time it sums.
        /// </summary>
        private string strUseActivity;

		/// <summary>
		/// Backing field of Connection, so sqlConn and Connection are the same object. The public
		/// methods open and close it themselves. GetLastYearData and CalculateDays open separate
		/// connections from its connection string so they can read while this one is busy.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Rebuilt by most public methods. InsertTaskData and UpdateTaskData only clear its
		/// parameters and reuse it, with whatever connection and transaction the caller gave it, so
		/// they work only after a caller has set it up.
		/// </summary>
		private SqlCommand sqlComm;
        private SqlTransaction sqlTran;

		private int intUserID;
		/// <summary>
		/// Receives the exception text, or "No Record Found", whenever a method reports failure.
		/// </summary>
		private string strErrMsg;

		public WorkScheduleDetail()
		{
			// A new object starts with zero IDs, empty text and MinValue dates, and has no
			// connection until Connection is set.
			Initialize();
		}

		#region Initialization
		/// <summary>
		/// Resets every field to its empty value. A DateTime equal to the MinValue set here is
		/// treated as "no date" by each method that writes or compares dates.
		/// </summary>
		private void Initialize()
		{
			WorkScheduleID = 0;
			WorkScheduleDtlID = 0;
            strTaskDesc = "";
			ClientID =0;
			JobID = 0;
			StaffID = 0;
			StaffCode = "";
			StaffName = "";
			GradeID = 0;
			GradeDesc = "";
			WIPAnalysisID = 0;
			WIPAnalysisCode = "";
			WIPAnalysisDesc = "";
			ActivityID = 0;
			strActivityCode = "";
			ActivityDesc = "";
			PlanStartDate = Convert.ToDateTime(null);
			PlanFinishDate = Convert.ToDateTime(null);
			PlanUnit = 0;
			ActualStartDate = Convert.ToDateTime(null);
			ActualFinishDate = Convert.ToDateTime(null);
			ActualUnit = 0;
			ActualWIPValue = 0;
            ChargeOutRate = 0;
			RateAmt = 0;
			Amount = 0;
			EstimateToComplete = 0;
			Variance = 0;
			Narration = "";
			// "No" keeps CalculateActual from overwriting actual dates until a caller or a
			// generated plan sets "Yes".
			UseDate = "No";
            strDraftActual = "Draft";
            boolInTran = false;

            // Connection must be assigned before any data method runs, because each method
            // dereferences it.
            Connection = null;
            sqlComm = null;
            sqlTran = null;

            UserID = 0;
            ErrorMsg = "";
		}
		#endregion

		#region Fetch Grid Data
        /// <summary>
        /// Returns one row per detail line of WorkScheduleID, ready for a grid, with staff, grade,
        /// analysis and activity names joined in and an extra VarianceUnit column computed here. On
        /// a SqlException it returns null and puts the text in ErrorMsg. Object state other than
        /// ErrorMsg and sqlComm is not changed.
        /// </summary>
        public DataTable FetchGridData()
        {
            string strSQL;
            DataTable dtbl = null;
            SqlDataReader sqlRdr = null;
            object objPlanStartDate, objPlanFinishDate, objActStartDate, objActFinishDate;
            double dblActWIPVal = 0;
            // Shows the wait cursor while the query runs. Both the success path and the
            // SqlException path set it back to the default.
            Cursor.Current = Cursors.WaitCursor;

            strSQL = "";
            strSQL += "Select WS.ID, WS.WorkScheduleID, WS.StaffID, WS.GradeID, ";
            strSQL += "WS.AnalID, WS.ActivityID, WS.PlanStartDate, WS.ActStartDate, ";
            strSQL += "WS.PlanFinishDate, WS.ActFinishDate, WS.PlanTotUnits, ";
            strSQL += "WS.ActTotUnits,WS.ActWIPValue, WS.Rate, WS.RateAmt, WS.EstmToComplete, ";
            strSQL += "WS.Variance, WS.Narr, ST.Code As StaffCode, ST.Name As StaffName, ";
            strSQL += "SG.Description As GradeDesc, WA.Code As WIPAnalCode, ";
            strSQL += "WA.Description As WIPAnalDesc, AC.Description As ActivityDesc ";
            strSQL += "FROM WorkScheduleDtl WS ";
            // The outer joins keep lines whose StaffID, GradeID, AnalID or ActivityID has no
            // matching row, such as the 0 used for grade-only or summary lines. The joined name
            // columns come back null, and Convert.ToString turns them into empty text.
            strSQL += "LEFT OUTER JOIN Staff ST ON WS.StaffID = ST.ID ";
            strSQL += "LEFT OUTER JOIN StaffGrade SG ON WS.GradeID = SG.ID ";
            strSQL += "LEFT OUTER JOIN WIPAnalysis WA ON WS.AnalID = WA.ID ";
            strSQL += "LEFT OUTER JOIN Activity AC ON WS.ActivityID = AC.ID ";
            strSQL += "WHERE WS.WorkScheduleID = @WorkScheduleID";
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                // The connection is opened only if it is closed, but it is closed at the end
                // either way. A caller that passed in an open connection gets it back closed.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                sqlRdr = sqlComm.ExecuteReader();
                // The order of these columns must match the order of the values in the Rows.Add
                // array below, because that array is matched to columns by position.
                dtbl = new DataTable();
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("StaffName", System.Type.GetType("System.String"));
                dtbl.Columns.Add("GradeID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("GradeDesc", System.Type.GetType("System.String"));
                dtbl.Columns.Add("ActivityID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("ActivityDesc", System.Type.GetType("System.String"));
                dtbl.Columns.Add("AnalID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("WIPAnalDesc", System.Type.GetType("System.String"));
                dtbl.Columns.Add("PlanStartDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("PlanFinishDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("PlanTotUnits", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Rate", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("ActStartDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("ActFinishDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("ActTotUnits", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("ActWIPValue", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("EstmToComplete", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("VarianceUnit", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Variance", System.Type.GetType("System.Double"));
                while (sqlRdr.Read())
                {
                    // A null date is passed as null, so the grid cell stays empty instead of
                    // showing DateTime.MinValue.
                    if (sqlRdr["PlanStartDate"] == System.DBNull.Value) objPlanStartDate = null;
                    else objPlanStartDate = Convert.ToDateTime(sqlRdr["PlanStartDate"]);
                    if (sqlRdr["PlanFinishDate"] == System.DBNull.Value) objPlanFinishDate = null;
                    else objPlanFinishDate = Convert.ToDateTime(sqlRdr["PlanFinishDate"]);
                    if (sqlRdr["ActStartDate"] == System.DBNull.Value) objActStartDate = null;
                    else objActStartDate = Convert.ToDateTime(sqlRdr["ActStartDate"]);
                    if (sqlRdr["ActFinishDate"] == System.DBNull.Value) objActFinishDate = null;
                    else objActFinishDate = Convert.ToDateTime(sqlRdr["ActFinishDate"]);
                    // ActWIPValue goes through SetDoubleValue, so a null reads as 0. The other
                    // numeric columns are converted directly.
                    dblActWIPVal = SetDoubleValue(sqlRdr["ActWIPValue"]);

                    // VarianceUnit is plan minus actual minus estimate to complete. For example,
                    // 40 planned units, 25 actual and 10 still estimated gives 5 units.
                    dtbl.Rows.Add(new object[] {
                        Convert.ToInt32(sqlRdr["ID"]),
                        Convert.ToInt32(sqlRdr["StaffID"]),
                        Convert.ToString(sqlRdr["StaffName"]),
                        Convert.ToInt32(sqlRdr["GradeID"]),
					    Convert.ToString(sqlRdr["GradeDesc"]),
                        Convert.ToInt32(sqlRdr["ActivityID"]),
                        Convert.ToString(sqlRdr["ActivityDesc"]),
					    Convert.ToInt32(sqlRdr["AnalID"]),
                        Convert.ToString(sqlRdr["WIPAnalDesc"]),
                        objPlanStartDate,objPlanFinishDate,
                        Convert.ToDouble(sqlRdr["PlanTotUnits"]),
                        Convert.ToInt32(sqlRdr["Rate"]),
                        objActStartDate,objActFinishDate,
                        Convert.ToDouble(sqlRdr["ActTotUnits"]),
                        dblActWIPVal,
                        Convert.ToDouble(sqlRdr["EstmToComplete"]),
                        Convert.ToDouble(sqlRdr["PlanTotUnits"])-Convert.ToDouble(sqlRdr["ActTotUnits"])-Convert.ToDouble(sqlRdr["EstmToComplete"]),
                        Convert.ToDouble(sqlRdr["Variance"])});
                }
                // The reader is closed before the command is disposed and the connection is
                // closed.
                sqlRdr.Close();
                sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return dtbl;
            }
            catch (SqlException err)
            {
                // Only SqlException is caught here. The reader and the table are then released and
                // null is returned in place of partial data.
                ErrorMsg = err.ToString();
                sqlRdr.Close();
                sqlComm.Dispose();
                dtbl.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }
		#endregion

		#region Fetch Data
        /// <summary>
        /// Loads the line whose ID equals WorkScheduleDtlID into the properties, including the
        /// joined codes and names. Returns true when a row is found. Returns false with "No Record
        /// Found" when no row matches, and false with the exception text on a SqlException.
        /// </summary>
        public Boolean FetchData()
        {
            string strSQL;
            SqlDataReader sqlRdr = null;
            Cursor.Current = Cursors.WaitCursor;

            strSQL = "";
            strSQL += "Select WS.ID, WS.WorkScheduleID, WS.StaffID, WS.GradeID, ";
            strSQL += "WS.AnalID, WS.ActivityID, WS.PlanStartDate, WS.ActStartDate, ";
            strSQL += "WS.PlanFinishDate, WS.ActFinishDate, WS.PlanTotUnits, ";
            strSQL += "WS.ActTotUnits,WS.ActWIPValue, WS.Rate, WS.RateAmt, WS.Amount, WS.EstmToComplete, ";
            strSQL += "WS.Variance, WS.Narr, WS.UseDate, ST.Code StaffCode, ";
            strSQL += "ST.Name As StaffName, SG.Description As GradeDesc, WA.Code As WIPAnalCode, ";
            strSQL += "WA.Description As WIPAnalDesc, AC.Code As ActivityCode, AC.Description As ActivityDesc ";
            strSQL += "FROM WorkScheduleDtl WS ";
            strSQL += "LEFT OUTER JOIN Staff ST ON WS.StaffID = ST.ID ";
            strSQL += "LEFT OUTER JOIN StaffGrade SG ON WS.GradeID = SG.ID ";
            strSQL += "LEFT OUTER JOIN WIPAnalysis WA ON WS.AnalID = WA.ID ";
            strSQL += "LEFT OUTER JOIN Activity AC ON WS.ActivityID = AC.ID ";
            strSQL += "WHERE WS.ID = @ID";
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                sqlRdr = sqlComm.ExecuteReader();
                // Only the first returned row is read. The filter is on the line's ID.
                if (sqlRdr.Read())
                {
                    WorkScheduleDtlID = Convert.ToInt32(sqlRdr["ID"]);
                    WorkScheduleID = Convert.ToInt32(sqlRdr["WorkScheduleID"]);
                    StaffID = Convert.ToInt32(sqlRdr["StaffID"]);
                    StaffCode = Convert.ToString(sqlRdr["StaffCode"]);
                    StaffName = Convert.ToString(sqlRdr["StaffName"]);
                    GradeID = Convert.ToInt32(sqlRdr["GradeID"]);
                    GradeDesc = Convert.ToString(sqlRdr["GradeDesc"]);
                    WIPAnalysisID = Convert.ToInt32(sqlRdr["AnalID"]);
                    WIPAnalysisCode = Convert.ToString(sqlRdr["WIPAnalCode"]);
                    WIPAnalysisDesc = Convert.ToString(sqlRdr["WIPAnalDesc"]);
                    ActivityID = Convert.ToInt32(sqlRdr["ActivityID"]);
                    ActivityCode = Convert.ToString(sqlRdr["ActivityCode"]);
                    ActivityDesc = Convert.ToString(sqlRdr["ActivityDesc"]);
                    // A null date column leaves the property at its earlier value. On a fresh
                    // object that value is MinValue, so after a previous load a stale date can
                    // remain unless the caller resets it.
                    if (!(sqlRdr["PlanStartDate"] == System.DBNull.Value)) PlanStartDate = Convert.ToDateTime(sqlRdr["PlanStartDate"]);
                    if (!(sqlRdr["PlanFinishDate"] == System.DBNull.Value)) PlanFinishDate = Convert.ToDateTime(sqlRdr["PlanFinishDate"]);
                    if (!(sqlRdr["ActStartDate"] == System.DBNull.Value)) ActualStartDate = Convert.ToDateTime(sqlRdr["ActStartDate"]);
                    if (!(sqlRdr["ActFinishDate"] == System.DBNull.Value)) ActualFinishDate = Convert.ToDateTime(sqlRdr["ActFinishDate"]);
                    PlanUnit = Convert.ToDouble(sqlRdr["PlanTotUnits"]);
                    ActualUnit = Convert.ToDouble(sqlRdr["ActTotUnits"]);
                    // A null ActWIPValue becomes 0 through SetDoubleValue. The other numeric
                    // columns use Convert directly.
                    ActualWIPValue = SetDoubleValue(sqlRdr["ActWIPValue"]);
                    ChargeOutRate = Convert.ToInt32(sqlRdr["Rate"]);
                    RateAmt = Convert.ToDouble(sqlRdr["RateAmt"]);
                    Amount = Convert.ToDouble(sqlRdr["Amount"]);
                    EstimateToComplete = Convert.ToDouble(sqlRdr["EstmToComplete"]);
                    Variance = Convert.ToDouble(sqlRdr["Variance"]);
                    Narration = Convert.ToString(sqlRdr["Narr"]);
                    UseDate = Convert.ToString(sqlRdr["UseDate"]);
                    sqlRdr.Close();
                    sqlComm.Dispose();
                    Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    sqlRdr.Close();
                    sqlComm.Dispose();
                    Connection.Close();
                    // The missing-row case closes everything like the success path does, and tells
                    // the caller why through ErrorMsg.
                    ErrorMsg = "No Record Found";
                    Cursor.Current = Cursors.Default;
                    return false;
                }
            }
            catch (SqlException err)
            {
                // The reader is not closed in this path. The command is disposed and the
                // connection (sqlConn is the same object as Connection) is closed.
                ErrorMsg = err.ToString();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
            }
        }
		#endregion

		#region Insert Data
        /// <summary>
        /// Inserts the current properties as a new detail line, reads its identity into
        /// WorkScheduleDtlID, adds the linked Task row, and recomputes the parent header. When
        /// boolInTran is false it owns a transaction for all three steps. When boolInTran is true
        /// it runs on the caller's sqlComm and transaction and only returns success or failure.
        /// </summary>
        public Boolean InsertData()
        {
            string strSQL;
            SqlDataReader sqlRdr = null;
            // MinValue, the "no date" marker compared against each date below.
            DateTime dtNull = Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Stand-alone call: this method opens the connection, begins its own transaction
                // and builds the command. When nested, it uses sqlComm exactly as the caller left
                // it.
                if (boolInTran == false)
                {
                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }
                    // sqlConn and Connection are the same field, so this transaction belongs to
                    // the connection that was just opened.
                    sqlTran = sqlConn.BeginTransaction();

                    sqlComm = new SqlCommand();
                    sqlComm.Connection = Connection;
                    sqlComm.Transaction = sqlTran;
                }

                strSQL = "";
                strSQL += "INSERT INTO WorkScheduleDtl (WorkScheduleID, StaffID, GradeID, ";
                strSQL += "AnalID, ActivityID, PlanStartDate, PlanFinishDate, PlanTotUnits, ";
                strSQL += "ActStartDate, ActFinishDate, ActTotUnits,ActWIPValue, Rate, RateAmt, Amount, ";
                strSQL += "EstmToComplete, Variance, Narr, UseDate, CreatedBy, CreatedOn) ";
                strSQL += "Values (@WorkScheduleID, @StaffID, @GradeID, @AnalID, @ActivityID, ";
                strSQL += "@PlanStartDate, @PlanFinishDate, @PlanTotUnits, @ActStartDate, ";
                strSQL += "@ActFinishDate, @ActTotUnits,@ActWIPValue, @Rate, @RateAmt, @Amount, ";
                strSQL += "@EstmToComplete, @Variance, @Narr, @UseDate, @CreatedBy, @CreatedOn) ";
                // SELECT @@IDENTITY in the same batch returns the last identity value created in
                // this session. That value is read back through ExecuteReader as the new line's
                // ID.
                strSQL += "SELECT @@IDENTITY AS ID";

                // The parameters are cleared first because a caller's loop reuses the same
                // sqlComm, and names such as @WorkScheduleID would otherwise clash with those left
                // by the previous command.
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters.Add(new SqlParameter("@GradeID", SqlDbType.Int));
                sqlComm.Parameters["@GradeID"].Value = GradeID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalID", SqlDbType.Int));
                sqlComm.Parameters["@AnalID"].Value = WIPAnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                sqlComm.Parameters["@ActivityID"].Value = ActivityID;
                sqlComm.Parameters.Add(new SqlParameter("@PlanStartDate", SqlDbType.DateTime));
                // A MinValue date is sent as DBNull, so an unset date is stored as NULL rather
                // than as the earliest date.
                if (PlanStartDate == dtNull)
                {
                    sqlComm.Parameters["@PlanStartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PlanStartDate"].Value = PlanStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PlanFinishDate", SqlDbType.DateTime));
                if (PlanFinishDate == dtNull)
                {
                    sqlComm.Parameters["@PlanFinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PlanFinishDate"].Value = PlanFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PlanTotUnits", SqlDbType.Float));
                sqlComm.Parameters["@PlanTotUnits"].Value = PlanUnit;
                sqlComm.Parameters.Add(new SqlParameter("@ActStartDate", SqlDbType.DateTime));
                if (ActualStartDate == dtNull)
                {
                    sqlComm.Parameters["@ActStartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@ActStartDate"].Value = ActualStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@ActFinishDate", SqlDbType.DateTime));
                if (ActualFinishDate == dtNull)
                {
                    sqlComm.Parameters["@ActFinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@ActFinishDate"].Value = ActualFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@ActTotUnits", SqlDbType.Float));
                sqlComm.Parameters["@ActTotUnits"].Value = ActualUnit;
                sqlComm.Parameters.Add(new SqlParameter("@ActWIPValue", SqlDbType.Float));
                sqlComm.Parameters["@ActWIPValue"].Value = ActualWIPValue;
                sqlComm.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Int));
                sqlComm.Parameters["@Rate"].Value = ChargeOutRate;
                sqlComm.Parameters.Add(new SqlParameter("@RateAmt", SqlDbType.Float));
                sqlComm.Parameters["@RateAmt"].Value = RateAmt;
                sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                sqlComm.Parameters["@Amount"].Value = Amount;
                sqlComm.Parameters.Add(new SqlParameter("@EstmToComplete", SqlDbType.Float));
                sqlComm.Parameters["@EstmToComplete"].Value = EstimateToComplete;
                sqlComm.Parameters.Add(new SqlParameter("@Variance", SqlDbType.Float));
                sqlComm.Parameters["@Variance"].Value = Variance;
                sqlComm.Parameters.Add(new SqlParameter("@Narr", SqlDbType.VarChar));
                sqlComm.Parameters["@Narr"].Value = Narration;
                sqlComm.Parameters.Add(new SqlParameter("@UseDate", SqlDbType.VarChar));
                sqlComm.Parameters["@UseDate"].Value = UseDate;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // The line records only today's date as CreatedOn, while the Task row created next
                // records the full current time.
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                // The reader must be closed before the next command runs on the same connection,
                // which is why it is closed right after the ID is read.
                sqlRdr = sqlComm.ExecuteReader();
                if (sqlRdr.Read())
                    WorkScheduleDtlID = Convert.ToInt32(sqlRdr["ID"]);
                sqlRdr.Close();
                // The Task row runs in the same transaction. A stand-alone call rolls back the
                // detail insert with it. A nested call just returns false and leaves the rollback
                // to the owner.
                if (InsertTaskData() == false)
                {
                    if (boolInTran == false)
                    {
                        sqlTran.Rollback();
                        sqlComm.Dispose();
                        Connection.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // Recomputes the header from all of its lines. For example, lines planned 1 to 5
                // March and 3 to 20 March with amounts 1000 and 500 for two distinct staff give
                // StartDate 1 March, FinishDate 20 March, BudWIP 1500 and BudStaffNo 2.
                strSQL = "";
                strSQL += "UPDATE WorkSchedule SET FinishDate = (SELECT max(PlanFinishDate) ";
                strSQL += "FROM WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "StartDate = (SELECT min(PlanStartDate) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudWIP = (SELECT Sum(Amount) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudStaffNo = (SELECT Count(Distinct StaffID) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID) ";
                strSQL += "WHERE ID = @WorkScheduleID ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.ExecuteNonQuery();

                // Only the owner of the transaction commits and closes. A nested call leaves the
                // connection open for the caller's next insert.
                if (boolInTran == false)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                // The reader may still be open if the failure happened while it was being read.
                if (sqlRdr != null && !sqlRdr.IsClosed)
                {
                    sqlRdr.Close();
                }
                if (boolInTran == false)
                {
                    // A completed transaction has a null Connection, so this check avoids rolling
                    // back one that has already been committed or rolled back.
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Adds one Task row for the current line, with fixed type, status, priority and reminder
        /// values, the plan dates as start and end, and Narration as the notes. It must run after
        /// WorkScheduleDtlID holds the new line's ID, and on the caller's sqlComm and transaction.
        /// On error it sets ErrorMsg and returns false without rolling anything back.
        /// </summary>
        private bool InsertTaskData()
        {
            string strSQL;
            DateTime dtNull = Convert.ToDateTime(null);
            try
            {
                strSQL = "INSERT INTO TASK (TaskType, StaffID, ClientID, JobID, TaskDesc, ";
                strSQL += "TaskNotes, StartDateTime, EndDateTime, TaskStatus, TaskPriority, ";
                strSQL += "TaskRemind, DraftActual, PlanID,Label, CreatedBy, CreatedOn)  ";
                strSQL += "VALUES (@TaskType, @StaffID, @ClientID, @JobID, @TaskDesc, ";
                strSQL += "@TaskNotes, @StartDateTime, @EndDateTime, @TaskStatus, @TaskPriority, ";
                strSQL += "@TaskRemind, @DraftActual, @PlanID,@Label, @CreatedBy, @CreatedOn) ";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskType"].Value = "Task";
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = ClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = JobID;
                sqlComm.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskDesc"].Value = TaskDesc;
                sqlComm.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskNotes"].Value = Narration;
                sqlComm.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                // A MinValue plan start or finish becomes a NULL start or end time on the task.
                if (PlanStartDate == dtNull)
                {
                    sqlComm.Parameters["@StartDateTime"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@StartDateTime"].Value = PlanStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                if (PlanFinishDate == dtNull)
                {
                    sqlComm.Parameters["@EndDateTime"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@EndDateTime"].Value = PlanFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskStatus"].Value = "Incomplete";
                sqlComm.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskPriority"].Value = "Normal";
                sqlComm.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskRemind"].Value = "No";
                sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                sqlComm.Parameters["@DraftActual"].Value = DraftActual;
                sqlComm.Parameters.Add(new SqlParameter("@PlanID", SqlDbType.Int));
                // PlanID ties the task to its detail line. UpdateTaskData, DeleteData and the plan
                // rebuilds find tasks through it.
                sqlComm.Parameters["@PlanID"].Value = WorkScheduleDtlID;
                sqlComm.Parameters.Add(new SqlParameter("@Label", SqlDbType.Int));
                sqlComm.Parameters["@Label"].Value = 3;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                sqlComm.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }
		#endregion

		#region Update Data
        /// <summary>
        /// Writes the current properties over the line with ID WorkScheduleDtlID, updates the
        /// linked Task rows, and recomputes the header, all in a transaction this method owns
        /// whatever boolInTran holds. Returns false with ErrorMsg set on any exception, after
        /// rolling back.
        /// </summary>
        public Boolean UpdateData()
        {
            string strSQL;
            DateTime dtNull = Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The connection is closed and reopened unconditionally, so the transaction always
                // starts on a fresh open connection.
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;
                sqlComm.Transaction = sqlTran;

                strSQL = "";
                strSQL += "UPDATE WorkScheduleDtl SET WorkScheduleID = @WorkScheduleID, ";
                strSQL += "StaffID = @StaffID, GradeID = @GradeID, AnalID = @AnalID, ";
                strSQL += "ActivityID = @ActivityID, PlanStartDate = @PlanStartDate, ";
                strSQL += "PlanFinishDate = @PlanFinishDate, PlanTotUnits = @PlanTotUnits,";
                strSQL += "ActStartDate = @ActStartDate, ActFinishDate = @ActFinishDate, ";
                strSQL += "ActTotUnits = @ActTotUnits,ActWIPValue=@ActWIPValue, Rate = @Rate, RateAmt = @RateAmt, ";
                strSQL += "Amount = @Amount, EstmToComplete = @EstmToComplete, ";
                strSQL += "Variance = @Variance, Narr = @Narr, UseDate = @UseDate,";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL += "WHERE ID = @ID";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters.Add(new SqlParameter("@GradeID", SqlDbType.Int));
                sqlComm.Parameters["@GradeID"].Value = GradeID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalID", SqlDbType.Int));
                sqlComm.Parameters["@AnalID"].Value = WIPAnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                sqlComm.Parameters["@ActivityID"].Value = ActivityID;
                sqlComm.Parameters.Add(new SqlParameter("@PlanStartDate", SqlDbType.DateTime));
                if (PlanStartDate == dtNull)
                {
                    sqlComm.Parameters["@PlanStartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PlanStartDate"].Value = PlanStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PlanFinishDate", SqlDbType.DateTime));
                if (PlanFinishDate == dtNull)
                {
                    sqlComm.Parameters["@PlanFinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@PlanFinishDate"].Value = PlanFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PlanTotUnits", SqlDbType.Float));
                sqlComm.Parameters["@PlanTotUnits"].Value = PlanUnit;
                sqlComm.Parameters.Add(new SqlParameter("@ActStartDate", SqlDbType.DateTime));
                if (ActualStartDate == dtNull)
                {
                    sqlComm.Parameters["@ActStartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@ActStartDate"].Value = ActualStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@ActFinishDate", SqlDbType.DateTime));
                if (ActualFinishDate == dtNull)
                {
                    sqlComm.Parameters["@ActFinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@ActFinishDate"].Value = ActualFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@ActTotUnits", SqlDbType.Float));
                sqlComm.Parameters["@ActTotUnits"].Value = ActualUnit;
                sqlComm.Parameters.Add(new SqlParameter("@ActWIPValue", SqlDbType.Float));
                sqlComm.Parameters["@ActWIPValue"].Value = ActualWIPValue;
                sqlComm.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Int));
                sqlComm.Parameters["@Rate"].Value = ChargeOutRate;
                sqlComm.Parameters.Add(new SqlParameter("@RateAmt", SqlDbType.Float));
                sqlComm.Parameters["@RateAmt"].Value = RateAmt;
                sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                sqlComm.Parameters["@Amount"].Value = Amount;
                sqlComm.Parameters.Add(new SqlParameter("@EstmToComplete", SqlDbType.Float));
                sqlComm.Parameters["@EstmToComplete"].Value = EstimateToComplete;
                sqlComm.Parameters.Add(new SqlParameter("@Variance", SqlDbType.Float));
                sqlComm.Parameters["@Variance"].Value = Variance;
                sqlComm.Parameters.Add(new SqlParameter("@Narr", SqlDbType.VarChar));
                sqlComm.Parameters["@Narr"].Value = Narration;
                sqlComm.Parameters.Add(new SqlParameter("@UseDate", SqlDbType.VarChar));
                sqlComm.Parameters["@UseDate"].Value = UseDate;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
                sqlComm.ExecuteNonQuery();

                // A Task failure undoes the line update too, because both run in the same
                // transaction.
                if (UpdateTaskData() == false)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // Only the schedule named by the current WorkScheduleID is recomputed. If a line
                // was moved here from another schedule, that other header keeps its old totals.
                strSQL = "";
                strSQL += "UPDATE WorkSchedule SET FinishDate = (SELECT max(PlanFinishDate) ";
                strSQL += "FROM WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "StartDate = (SELECT min(PlanStartDate) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudWIP = (SELECT Sum(Amount) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudStaffNo = (SELECT Count(Distinct StaffID) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID) ";
                strSQL += "WHERE ID = @WorkScheduleID ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.ExecuteNonQuery();

                sqlTran.Commit();
                sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                // The Connection check skips the rollback when the transaction has already
                // completed.
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                if (sqlComm != null)
                    sqlComm.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Updates every Task row whose PlanID equals WorkScheduleDtlID, on the caller's sqlComm
        /// and transaction. If no task matches, no row changes and the method still returns true.
        /// On error it sets ErrorMsg and returns false.
        /// </summary>
        private bool UpdateTaskData()
        {
            string strSQL;
            DateTime dtNull = Convert.ToDateTime(null);
            try
            {
                strSQL = "UPDATE TASK SET StaffID = @StaffID, ClientID = @ClientID, JobID = @JobID, ";
                strSQL += "TaskDesc = @TaskDesc, TaskNotes = @TaskNotes, StartDateTime = @StartDateTime, ";
                strSQL += "EndDateTime = @EndDateTime, DraftActual = @DraftActual, ";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL += "WHERE PlanID = @WorkScheduleDtlID ";

                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleDtlID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleDtlID"].Value = WorkScheduleDtlID;
                sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = StaffID;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = ClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = JobID;
                sqlComm.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskDesc"].Value = TaskDesc;
                sqlComm.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.VarChar));
                sqlComm.Parameters["@TaskNotes"].Value = Narration;
                sqlComm.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                if (PlanStartDate == dtNull)
                {
                    sqlComm.Parameters["@StartDateTime"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@StartDateTime"].Value = PlanStartDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                if (PlanFinishDate == dtNull)
                {
                    sqlComm.Parameters["@EndDateTime"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@EndDateTime"].Value = PlanFinishDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                sqlComm.Parameters["@DraftActual"].Value = DraftActual;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                sqlComm.ExecuteNonQuery();
                // The parameters are cleared here as well, so the caller's next statement starts
                // with an empty parameter list.
                sqlComm.Parameters.Clear();
                return true;
            }
            catch (Exception err)
            {
                ErrorMsg = err.ToString();
                return false;
            }
        }
		#endregion

		#region Delete Data
        /// <summary>
        /// Deletes the current line in one transaction: first its tasks, then the line, then it
        /// recomputes the header from the lines that remain. Only SqlException is caught; it rolls
        /// back and returns false with ErrorMsg set.
        /// </summary>
        public Boolean DeleteData()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();

                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();

                sqlTran = sqlConn.BeginTransaction();

                sqlComm.Connection = sqlConn;
                sqlComm.Transaction = sqlTran;

                // Tasks go first, while their PlanID still matches an existing line.
                string strSQL = "DELETE FROM Task WHERE PlanID = @WorkScheduleDtlID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleDtlID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleDtlID"].Value = WorkScheduleDtlID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                strSQL = "DELETE FROM WorkScheduleDtl WHERE ID = @ID";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // When no lines remain, MAX, MIN and SUM return NULL, so the header's dates and
                // BudWIP become NULL, while COUNT gives a BudStaffNo of 0.
                strSQL = "UPDATE WorkSchedule SET FinishDate = (SELECT max(PlanFinishDate) FROM ";
                strSQL += "WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "StartDate = (SELECT min(PlanStartDate) FROM ";
                strSQL += "WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudWIP = (SELECT Sum(Amount) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID), ";
                strSQL += "BudStaffNo = (SELECT Count(Distinct StaffID) FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID) ";
                strSQL += "WHERE ID = @WorkScheduleID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlTran.Commit();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException err)
            {
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                ErrorMsg = err.ToString();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
		#endregion

		#region Create Plan From Last Year Data
        /// <summary>
        /// Replaces every line of WorkScheduleID with lines built from last year's totals, grouped
        /// as PlanType says. Staff outside the department, manager or partner filters are pooled by
        /// grade, or by grade and WIP analysis, into staff-less lines. Units come from last year,
        /// amounts are raised by IncInWIPPercent, and date spans come from CalculateDays starting
        /// at StartDate. It joins an outer transaction when boolInTran is set; otherwise it opens,
        /// and later commits or rolls back, its own.
        /// </summary>
        public Boolean CreatePlanFromLastYearData(string PlanType, double IncInWIPPercent,
            double IncInFeesPercent, int ClientID, int PrevYearJobID, DateTime StartDate,
            int DepartmentID, int PartnerID, int ManagerID)
        {
            string strSQL = "";
            SqlDataReader sqlRdr = null;
            DataTable dtbl = null;
            DataTable dtbl1 = null;
            double dblTotBilling = 0;
            double dblTotUnits;
            int intDays = 0;
            DateTime dtStart, dtEnd;
            bool boolFound;
            // Records whether this call started the transaction, so only that case commits, rolls
            // back or clears boolInTran here.
            bool boolInTransaction = false;
            Cursor.Current = Cursors.WaitCursor;
            // Stored on the object so that InsertTaskData writes this client on each new task.
            this.ClientID = ClientID;

            try
            {
                // With no outer transaction, this method opens one and sets boolInTran, so every
                // InsertData call below reuses this sqlComm instead of opening its own.
                if (boolInTran == false)
                {
                    sqlComm = new SqlCommand();

                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();

                    sqlTran = sqlConn.BeginTransaction();

                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                    boolInTran = true;
                    boolInTransaction = true;
                }

                // Keeps the last planned finish per staff member, used only by Staff-WIP to chain
                // one staff member's lines one after another.
                dtbl = new DataTable();
                dtbl.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("FinishDate", System.Type.GetType("System.DateTime"));

                // dtbl1 collects the totals of staff left out by the filters, keyed by grade for
                // Staff and by grade plus WIP analysis for Staff-WIP.
                if (PlanType == "Staff" || PlanType == "Staff-WIP")
                {
                    dtbl1 = new DataTable();
                    dtbl1.Columns.Add("GradeID", System.Type.GetType("System.Int32"));
                    dtbl1.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
                    dtbl1.Columns.Add("Units", System.Type.GetType("System.Double"));
                    dtbl1.Columns.Add("TotAmount", System.Type.GetType("System.Double"));
                }

                // The totals are read on GetLastYearData's own connection, so this reader can stay
                // open while the deletes and inserts below run on sqlConn.
                sqlRdr = GetLastYearData(PlanType, ClientID, PrevYearJobID);

                // Tasks are deleted before the lines, because they are found through the IDs of
                // those lines.
                strSQL = "DELETE FROM TASK WHERE PlanID IN (SELECT ID FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID) ";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.ExecuteNonQuery();

                strSQL = "DELETE FROM WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID";
                sqlComm.Parameters.Clear();
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlComm.ExecuteNonQuery();

                while (sqlRdr.Read())
                {
                    // This resets the StaffID backing field. Summary and Grade rows therefore size
                    // their span from the Settings hours and carry no staff.
                    intStaffID = 0;
                    if (PlanType == "Staff" || PlanType == "Staff-WIP")
                    {
                        intStaffID = Convert.ToInt32(sqlRdr["StaffID"]);
                        // A filter applies only when both the argument and the staff member's
                        // value are above 0. For example, DepartmentID 4 with a staff DeptID of 7
                        // sends the row to the pool; a DeptID of 0 keeps it.
                        if (DepartmentID > 0 && Convert.ToInt32(sqlRdr["DeptID"]) > 0 
                            && DepartmentID != Convert.ToInt32(sqlRdr["DeptID"]))
                        {
                            intStaffID = 0;
                        }
                        else if (ManagerID > 0 && Convert.ToInt32(sqlRdr["ManagerID"]) > 0 
                            && ManagerID != Convert.ToInt32(sqlRdr["ManagerID"]))
                        {
                            intStaffID = 0;
                        }
                        else if (PartnerID > 0 && Convert.ToInt32(sqlRdr["PartnerID"]) > 0 
                            && PartnerID != Convert.ToInt32(sqlRdr["PartnerID"]))
                        {
                            intStaffID = 0;
                        }

                        if (intStaffID == 0)
                        {
                            boolFound = false;
                            // For Staff, the units and amount are added to the pool row for this
                            // grade, or a new pool row is started with WIP analysis 0.
                            if (PlanType == "Staff")
                            {
                                foreach (DataRow dr in dtbl1.Rows)
                                {
                                    if (Convert.ToInt32(dr["GradeID"]) ==
                                        Convert.ToInt32(sqlRdr["GradeID"]))
                                    {
                                        boolFound = true;
                                        dr["Units"] = Convert.ToDouble(dr["Units"])
                                            + Convert.ToDouble(sqlRdr["TotUnits"]);
                                        dr["TotAmount"] = Convert.ToDouble(dr["TotAmount"])
                                            + Convert.ToDouble(sqlRdr["TotAmount"]);
                                    }
                                }
                                if (!boolFound)
                                {
                                    dtbl1.Rows.Add(new object[] 
                                    {
                                        Convert.ToInt32(sqlRdr["GradeID"]),
                                        0,
                                        Convert.ToDouble(sqlRdr["TotUnits"]),
                                        Convert.ToDouble(sqlRdr["TotAmount"])
                                    });
                                }
                            }
                            else if (PlanType == "Staff-WIP")
                            {
                                // For Staff-WIP, the pool is keyed by grade and WIPDrID together.
                                // The loop stops at the first match.
                                foreach (DataRow dr in dtbl1.Rows)
                                {
                                    if (Convert.ToInt32(dr["GradeID"]) ==
                                        Convert.ToInt32(sqlRdr["GradeID"])
                                        && Convert.ToInt32(dr["WIPID"]) ==
                                        Convert.ToInt32(sqlRdr["WIPDrID"]))
                                    {
                                        boolFound = true;
                                        dr["Units"] = Convert.ToDouble(dr["Units"])
                                            + Convert.ToDouble(sqlRdr["TotUnits"]);
                                        dr["TotAmount"] = Convert.ToDouble(dr["TotAmount"])
                                            + Convert.ToDouble(sqlRdr["TotAmount"]);
                                        break;
                                    }
                                }
                                if (!boolFound)
                                {
                                    dtbl1.Rows.Add(new object[] 
                                    {
                                        Convert.ToInt32(sqlRdr["GradeID"]),
                                        Convert.ToInt32(sqlRdr["WIPDrID"]),
                                        Convert.ToDouble(sqlRdr["TotUnits"]),
                                        Convert.ToDouble(sqlRdr["TotAmount"])
                                    });
                                }
                            }
                            // A pooled row gets no line of its own. It is written after the loop
                            // as part of its pool total.
                            continue;
                        }
                    }
                    dblTotUnits = Convert.ToDouble(sqlRdr["TotUnits"]);
                    // Summary and Grade rows pass staff 0, so only the Settings hours are used.
                    // Staff rows pass the staff ID, so that member's AccUnits can replace them.
                    intDays = CalculateDays(dblTotUnits, intStaffID);
                    // The amount is raised by the percentage. For example, 2000 with
                    // IncInWIPPercent 10 gives 2000 + 10 × 2000 × 0.01 = 2200.
                    dblTotBilling = Convert.ToDouble(sqlRdr["TotAmount"]) +
                        IncInWIPPercent * Convert.ToDouble(sqlRdr["TotAmount"]) * 0.01;
                    dtStart = StartDate;
                    boolFound = false;
                    // The span includes both ends. For example, 5 days from 1 March ends on 5
                    // March, and 0 days makes the line start and finish on the same day.
                    if (intDays != 0)
                    {
                        dtEnd = dtStart.AddDays(intDays - 1);
                    }
                    else
                    {
                        dtEnd = dtStart;
                    }
                    // For Staff-WIP, a staff member's second and later lines start the day after
                    // that staff member's previous finish. For example, a first line of 1 to 5
                    // March makes a 3-day second line run 6 to 8 March.
                    if (PlanType == "Staff-WIP")
                    {
                        boolFound = false;
                        foreach (DataRow dr in dtbl.Rows)
                        {
                            if (intStaffID == Convert.ToInt32(dr["StaffID"]))
                            {
                                dtStart = Convert.ToDateTime(dr["FinishDate"]);
                                dtStart = dtStart.AddDays(1);
                                if (intDays != 0)
                                {
                                    dtEnd = dtStart.AddDays(intDays - 1);
                                }
                                else
                                {
                                    dtEnd = dtStart;
                                }
                                dr["FinishDate"] = dtEnd;
                                boolFound = true;
                                break;
                            }
                        }
                        if (!boolFound)
                        {
                            dtbl.Rows.Add(new object[] { intStaffID, dtEnd});
                        }
                    }
                    PlanStartDate = dtStart;
                    PlanFinishDate = dtEnd;
                    PlanUnit = dblTotUnits;
                    Amount = dblTotBilling;
                    // Rate per unit is amount over units. For example, 2200 over 40 units gives
                    // 55. Zero units give a rate of 0 instead of a division.
                    if (dblTotUnits > 0)
                    {
                        RateAmt = dblTotBilling / dblTotUnits;
                    }
                    else
                    {
                        RateAmt = 0;
                    }
                    UseDate = "Yes";
                    // Nothing has been done on a new plan yet, so the estimate to complete equals
                    // all the planned units.
                    EstimateToComplete = dblTotUnits;
                    DraftActual = "Draft";
                    // Sets which keys the line carries for each plan type. Staff and Staff-WIP
                    // keep the StaffID already placed in the backing field above.
                    if (PlanType == "Summary")
                    {
                        StaffID = 0;
                        GradeID = 0;
                        WIPAnalysisID = 0;
                    }
                    else if (PlanType == "Grade")
                    {
                        StaffID = 0;
                        GradeID = Convert.ToInt32(sqlRdr["GradeID"]);
                        WIPAnalysisID = 0;
                    }
                    else if (PlanType == "Grade-WIP")
                    {
                        StaffID = 0;
                        GradeID = Convert.ToInt32(sqlRdr["GradeID"]);
                        WIPAnalysisID = Convert.ToInt32(sqlRdr["WIPDrID"]);
                    }
                    else if (PlanType == "Staff")
                    {
                        GradeID = Convert.ToInt32(sqlRdr["GradeID"]);
                        WIPAnalysisID = 0;
                    }
                    else if (PlanType == "Staff-WIP")
                    {
                        GradeID = Convert.ToInt32(sqlRdr["GradeID"]);
                        WIPAnalysisID = Convert.ToInt32(sqlRdr["WIPDrID"]);
                    }
                    // InsertData runs inside this method's transaction, or the outer one. A
                    // failure rolls back every line written so far, but only when this call owns
                    // the transaction.
                    if (InsertData() == false)
                    {
                        if (boolInTransaction)
                        {
                            sqlTran.Rollback();
                            sqlTran.Dispose();
                            boolInTran = false;
                            sqlConn.Close();
                            sqlComm.Dispose();
                        }
                        sqlRdr.Close();
                        return false;
                    }
                }

                // Pool rows become lines with StaffID 0. Each one is sized with the Settings hours
                // and starts at StartDate with no chaining.
                if (PlanType == "Staff" || PlanType == "Staff-WIP")
                {
                    foreach (DataRow dr in dtbl1.Rows)
                    {
                        dblTotUnits = Convert.ToDouble(dr["Units"]);
                        intDays = CalculateDays(dblTotUnits, 0);
                        dblTotBilling = Convert.ToDouble(dr["TotAmount"]) +
                            IncInWIPPercent * Convert.ToDouble(dr["TotAmount"]) * 0.01;
                        dtStart = StartDate;
                        if (intDays != 0)
                        {
                            dtEnd = dtStart.AddDays(intDays - 1);
                        }
                        else
                        {
                            dtEnd = dtStart;
                        }
                        StaffID = 0;
                        PlanStartDate = dtStart;
                        PlanFinishDate = dtEnd;
                        PlanUnit = dblTotUnits;
                        Amount = dblTotBilling;
                        if (dblTotUnits > 0)
                        {
                            RateAmt = dblTotBilling / dblTotUnits;
                        }
                        else
                        {
                            RateAmt = 0;
                        }
                        UseDate = "Yes";
                        EstimateToComplete = dblTotUnits;
                        DraftActual = "Draft";
                        GradeID = Convert.ToInt32(dr["GradeID"]);
                        // Staff pool rows carry WIP analysis 0. Staff-WIP pool rows carry their
                        // WIPDrID.
                        WIPAnalysisID = Convert.ToInt32(dr["WIPID"]);
                        if (InsertData() == false)
                        {
                            if (boolInTransaction)
                            {
                                sqlTran.Rollback();
                                sqlTran.Dispose();
                                boolInTran = false;
                                sqlConn.Close();
                                sqlComm.Dispose();
                            }
                            sqlRdr.Close();
                            return false;
                        }
                    }
                }
                sqlRdr.Close();
                // An outer caller, such as CreateScheduleForClient, commits the work itself.
                if (boolInTransaction)
                {
                    sqlTran.Commit();
                    sqlTran.Dispose();
                    boolInTran = false;
                    sqlConn.Close();
                    sqlComm.Dispose();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception err)
            {
                // Any exception, including a null reader from GetLastYearData, lands here. The
                // transaction is rolled back only when this call owns it.
                ErrorMsg = err.ToString();
                if (boolInTransaction)
                {
                    sqlTran.Rollback();
                    sqlTran.Dispose();
                    boolInTran = false;
                    sqlConn.Close();
                    sqlComm.Dispose();
                }
                if (sqlRdr != null)
                    sqlRdr.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Replaces a client's plan for the job with a fresh plan built from PrevYearJobID. The
        /// plan header, its lines and their tasks are deleted, and a new header is created only if
        /// last year has any time. Everything runs in one transaction that this method commits, or
        /// rolls back when the new plan cannot be built.
        /// </summary>
        public void CreateScheduleForClient(string PlanType, double IncInWIPPercent, 
            double IncInFeesPercent, int ClientID, int JobID, DateTime StartDate, 
            int DepartmentID, int PartnerID, int ManagerID, int PrevYearJobID)
        {
            string strSQL;
            bool boolExists = false;
            int intClientID = ClientID;
            int intJobID = JobID;
            int intDepartmentID = DepartmentID;
            int intPartnerID = PartnerID;
            int intManagerID = ManagerID;

            int intPrevYearJobID = PrevYearJobID;
            int intWorkScheduleID = 0;

            SqlDataReader sqlRdr = null;
            try
            {
                // A fresh command and a freshly reopened connection carry the single transaction
                // that wraps the whole rebuild.
                sqlComm = new SqlCommand();

                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();

                sqlTran = sqlConn.BeginTransaction();

                sqlComm.Connection = sqlConn;
                sqlComm.Transaction = sqlTran;
                // Setting boolInTran makes CreatePlanFromLastYearData and InsertData reuse this
                // command and transaction instead of starting their own.
                boolInTran = true;

                // Deletes from the bottom up: tasks of the lines, then the lines, then the headers
                // of this client and job.
                strSQL = "DELETE FROM TASK WHERE PlanID IN (SELECT ID FROM WorkScheduleDtl WHERE ";
                strSQL += "WorkScheduleID IN (SELECT ID FROM WorkSchedule WHERE ClientID = @ClientID ";
                strSQL += "AND JobID = @JobID))";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
                sqlComm.ExecuteNonQuery();
                
                strSQL = "DELETE FROM WorkScheduleDtl WHERE WorkScheduleID IN ";
                strSQL += "(SELECT ID FROM WorkSchedule WHERE ClientID = @ClientID ";
                strSQL += "AND JobID = @JobID) ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
                sqlComm.ExecuteNonQuery();
                
                strSQL = "DELETE FROM WorkSchedule WHERE ClientID = @ClientID ";
                strSQL += "AND JobID = @JobID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
                sqlComm.ExecuteNonQuery();

                sqlRdr = null;
                // This reader is used only to test whether last year has any time for the chosen
                // grouping. The data is read again later by CreatePlanFromLastYearData.
                sqlRdr = GetLastYearData(PlanType, intClientID, intPrevYearJobID);
                if (sqlRdr.Read())
                {
                    boolExists = true;
                }
                else
                {
                    boolExists = false;
                }
                sqlRdr.Close();

                // With no time last year, the old plan is still deleted, and the commit below
                // leaves the client and job with no plan.
                if (boolExists)
                {
                    // strSQL still holds the header DELETE built above, so this batch first
                    // repeats that delete, then inserts the new header, then selects its identity.
                    strSQL += "INSERT INTO WorkSchedule (ClientID, JobID, JobCategoryID, ";
                    strSQL += "Description, StartDate, FinishDate, OfficeID, PartnerID, ";
                    strSQL += "DepartmentID, ManagerID, LeadManagerID, BudFees, BudWIP, ";
                    strSQL += "BudStaffNo, DraftActual, CreatedBy, CreatedOn) ";
                    strSQL += "Values(@ClientID, @JobID, @JobCategoryID, @Description, ";
                    strSQL += "@StartDate, @FinishDate, @OfficeID, @PartnerID, ";
                    strSQL += "@DepartmentID, @ManagerID, @LeadManagerID, @BudFees, ";
                    strSQL += "@BudWIP, @BudStaffNo, @DraftActual, @CreatedBy, @CreatedOn) ";
                    strSQL += "SELECT @@IDENTITY AS ID";

                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = intClientID;
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = intJobID;
                    sqlComm.Parameters.Add(new SqlParameter("@JobCategoryID", SqlDbType.Int));
                    sqlComm.Parameters["@JobCategoryID"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                    sqlComm.Parameters["@Description"].Value = "";
                    sqlComm.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
                    // A MinValue StartDate is stored as a NULL header start.
                    if (StartDate == Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters["@StartDate"].Value = DBNull.Value;
                    }
                    else
                    {
                        sqlComm.Parameters["@StartDate"].Value = StartDate;
                    }
                    sqlComm.Parameters.Add(new SqlParameter("@FinishDate", SqlDbType.DateTime));
                    // FinishDate and the budget figures start empty. The roll-up in each
                    // InsertData call then fills FinishDate, StartDate, BudWIP and BudStaffNo from
                    // the new lines.
                    sqlComm.Parameters["@FinishDate"].Value = System.DBNull.Value;
                    sqlComm.Parameters.Add(new SqlParameter("@OfficeID", SqlDbType.Int));
                    sqlComm.Parameters["@OfficeID"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
                    sqlComm.Parameters["@PartnerID"].Value = intPartnerID;
                    sqlComm.Parameters.Add(new SqlParameter("@DepartmentID", SqlDbType.Int));
                    sqlComm.Parameters["@DepartmentID"].Value = intDepartmentID;
                    sqlComm.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
                    sqlComm.Parameters["@ManagerID"].Value = intManagerID;
                    sqlComm.Parameters.Add(new SqlParameter("@LeadManagerID", SqlDbType.Int));
                    sqlComm.Parameters["@LeadManagerID"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@BudFees", SqlDbType.Float));
                    sqlComm.Parameters["@BudFees"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@BudWIP", SqlDbType.Float));
                    sqlComm.Parameters["@BudWIP"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@BudStaffNo", SqlDbType.Int));
                    sqlComm.Parameters["@BudStaffNo"].Value = 0;
                    sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                    sqlComm.Parameters["@DraftActual"].Value = "Draft";
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                    sqlComm.Parameters["@CreatedBy"].Value = UserID;
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                    sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;
                    sqlRdr = sqlComm.ExecuteReader();
                    intWorkScheduleID = 0;
                    if (sqlRdr.Read())
                        intWorkScheduleID = Convert.ToInt32(sqlRdr["ID"]);
                    sqlRdr.Close();
                    // The new header ID becomes WorkScheduleID, so each line generated below
                    // attaches to it, and JobID reaches each task.
                    WorkScheduleID = intWorkScheduleID;
                    this.JobID = intJobID;
                    // A plan that fails part way is rolled back, so the old plan stays as it was.
                    if (CreatePlanFromLastYearData(PlanType, IncInWIPPercent, IncInFeesPercent,
                        intClientID, intPrevYearJobID, StartDate, intDepartmentID,
                        intPartnerID, intManagerID) == false)
                    {
                        sqlTran.Rollback();
                        sqlTran.Dispose();
                        boolInTran = false;
                        sqlConn.Close();
                        sqlComm.Dispose();
                        return;
                    }
                }
                // This commit covers the deletes, the new header and every generated line at once.
                sqlTran.Commit();
                sqlTran.Dispose();
                boolInTran = false;
                sqlConn.Close();
                sqlComm.Dispose();
            }
            catch (Exception err)
            {
                string strMsg = err.Message.ToString();
                // Any exception undoes all of the work.
                sqlTran.Rollback();
                sqlTran.Dispose();
                boolInTran = false;
                sqlConn.Close();
                sqlComm.Dispose();
            }
        }

        /// <summary>
        /// Returns an open reader of the client's posted time totals, grouped by the columns
        /// PlanType needs. The caller owns the reader. It runs on a connection of its own, opened
        /// from Connection's connection string, so it can be read while other commands run on
        /// Connection; closing the reader closes that connection. Returns null on error, with the
        /// message in ErrorMsg.
        /// </summary>
        public SqlDataReader GetLastYearData(string PlanType, int intGenClientID, int intGenJobID)
        {
            string strSQL = "";
            SqlDataReader sqlRdr = null;
            SqlConnection sqlConn = null;
            SqlCommand sqlComm = null;
            try
            {
                // A new connection from Connection's connection string lets this reader stay open
                // while the caller keeps using Connection for other commands.
                sqlConn = new SqlConnection(Connection.ConnectionString);
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                strSQL += "SELECT W.ClientID, SUM(W.Units) TotUnits, SUM(W.GrossAmount) TotAmount ";
                // Each plan type adds the columns it needs. Summary adds none, so it returns one
                // total per client, or per client and job.
                if (PlanType == "Grade")
                {
                    strSQL += ", S.GradeID ";
                }
                else if (PlanType == "Grade-WIP")
                {
                    strSQL += ", S.GradeID, W.WIPDrID ";
                }
                else if (PlanType == "Staff")
                {
                    strSQL += ", W.StaffID, S.GradeID, S.DeptID, S.PartnerID, S.ManagerID ";
                }
                else if (PlanType == "Staff-WIP")
                {
                    strSQL += ", W.StaffID, W.WIPDrID, S.GradeID, S.DeptID, S.PartnerID, S.ManagerID ";
                }
                strSQL += "FROM WIP W ";
                // Grade types use an inner join on STAFF, through the condition added further
                // down, so time without a staff row is dropped. Staff types use an outer join,
                // which keeps that time with null staff columns.
                if (PlanType == "Grade" || PlanType == "Grade-WIP")
                {
                    strSQL += ", STAFF S ";
                }
                else if (PlanType == "Staff" || PlanType == "Staff-WIP")
                {
                    strSQL += "LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
                }
                // Only posted TIME entries outside the current year flag are counted.
                strSQL += "WHERE W.ClientID = @ClientID AND W.Passed = 'Yes' AND ";
                strSQL += "W.TranType = 'TIME' AND YearFlag <> 'C' ";
                // A job of 0 or less takes all of the client's jobs together.
                if (intGenJobID > 0)
                {
                    strSQL += "AND W.JobID = @JobID ";
                }
                if (PlanType == "Grade" || PlanType == "Grade-WIP")
                {
                    strSQL += "AND W.StaffID = S.ID ";
                }
                // The GROUP BY must list the same non-aggregated columns that the SELECT added for
                // the plan type, or the query fails.
                strSQL += "GROUP BY W.ClientID ";
                if (intGenJobID > 0)
                {
                    strSQL += ", W.JobID ";
                }
                if (PlanType == "Grade")
                {
                    strSQL += ", S.GradeID ";
                }
                else if (PlanType == "Grade-WIP")
                {
                    strSQL += ", S.GradeID, W.WIPDrID ";
                }
                else if (PlanType == "Staff")
                {
                    strSQL += ", W.StaffID, S.GradeID, S.DeptID, S.PartnerID, S.ManagerID ";
                }
                else if (PlanType == "Staff-WIP")
                {
                    strSQL += ", W.StaffID, W.WIPDrID, S.GradeID, S.DeptID, S.PartnerID, S.ManagerID ";
                }

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intGenClientID;
                if (intGenJobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = intGenJobID;
                }

                // With CloseConnection, closing the reader also closes the private connection
                // opened above.
                sqlRdr = sqlComm.ExecuteReader(CommandBehavior.CloseConnection);
                Cursor.Current = Cursors.Default;
                return sqlRdr;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                if (sqlRdr != null && !sqlRdr.IsClosed)
                {
                    sqlRdr.Close();
                }
                if (sqlConn != null)
                {
                    sqlConn.Dispose();
                }
                if (sqlComm != null)
                {
                    sqlComm.Dispose();
                }
                Cursor.Current = Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// Turns planned units into a number of calendar days. The days covered by one batch period
        /// (Daily 1, Weekly 7, Fortnightly 14, Monthly 30, otherwise 1) are divided by the hours
        /// per period from Settings, or by the staff member's AccUnits, and multiplied by the
        /// units, rounding up. It returns 0 when the hours are 0 or an error occurs.
        /// </summary>
        private int CalculateDays(double Units, int StaffID)
        {
            double dblWIPHours;
            string strBatchPeriod;
            int intNumOfDays, intNumOfDaysReq;
            string strSQL;
            SqlConnection conn = null;
            SqlCommand comm = null;
            SqlDataReader rdr = null;

            strBatchPeriod = "";
            dblWIPHours = 0;
            intNumOfDays = 0;
            intNumOfDaysReq = 0;

            // A separate connection leaves the caller's open reader and transaction on Connection
            // undisturbed.
            conn = new SqlConnection(Connection.ConnectionString);
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            comm = new SqlCommand();
            comm.Connection = conn;

            try
            {
                strSQL = "SELECT WIPHours, BatchPeriod FROM Settings ";
                comm.CommandText = strSQL;
                comm.Parameters.Clear();
                rdr = comm.ExecuteReader();
                if (rdr.Read())
                {
                    strBatchPeriod = Convert.ToString(rdr["BatchPeriod"]);
                    dblWIPHours = Convert.ToDouble(rdr["WIPHours"]);
                }
                rdr.Close();
                // Daily, and any value not listed, both end up as 1 day, because the else branch
                // below also gives 1.
                if (strBatchPeriod == "Daily")
                {
                    intNumOfDays = 1;
                }
                if (strBatchPeriod == "Weekly")
                {
                    intNumOfDays = 7;
                }
                else if (strBatchPeriod == "Fortnightly")
                {
                    intNumOfDays = 14;
                }
                else if (strBatchPeriod == "Monthly")
                {
                    intNumOfDays = 30;
                }
                else
                {
                    intNumOfDays = 1;
                }
                // A staff member's own AccUnits replaces the Settings hours when it is present and
                // above 0.
                if (StaffID > 0)
                {
                    strSQL = "SELECT AccUnits FROM Staff WHERE ID = @ID";
                    comm.CommandText = strSQL;
                    comm.Parameters.Clear();
                    comm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    comm.Parameters["@ID"].Value = StaffID;
                    rdr = comm.ExecuteReader();
                    if (rdr.Read())
                    {
                        // Staff with no AccUnits, or AccUnits of 0 or less, keep the Settings hours.
                        if (rdr["AccUnits"].ToString() != "" && Convert.ToDouble(rdr["AccUnits"]) > 0) dblWIPHours = Convert.ToDouble(rdr["AccUnits"]);
                    }
                    rdr.Close();
                }
                conn.Dispose();
                comm.Dispose();
                // With 0 hours the division is skipped and 0 days is returned. The caller then
                // gives the line a one-day span.
                if (dblWIPHours != 0)
                {
                    // For example, Weekly (7 days) with 35 hours and 100 units gives ceil(7 / 35 ×
                    // 100) = 20 days. With 101 units, 20.2 rounds up to 21.
                    intNumOfDaysReq = Convert.ToInt32(Math.Ceiling((intNumOfDays / dblWIPHours) * Units));
                }
                return intNumOfDaysReq;
            }
            catch
            {
                // On error the partial work is discarded and the line gets 0 days.
                if (!rdr.IsClosed)
                {
                    rdr.Close();
                }
                conn.Dispose();
                comm.Dispose();
                return 0;
            }
        }
		#endregion
		
		#region Calculate Actual
        /// <summary>
        /// For each line of WorkScheduleID, sums current-year TIME for the client, job or job
        /// category, and for the line's staff or grade, analysis and activity. The time is counted
        /// within a window running from this line's plan start to the next plan start of the same
        /// key. The totals are then written back as actual dates, units, value, estimate to
        /// complete and variance. Everything runs in one transaction, and any exception rolls it
        /// all back.
        /// </summary>
        public bool CalculateActual()
        {
            string strSQL = "";
            SqlDataReader sqlRdr = null;
            DataTable dtbl = null;
            DateTime datStartDate, datFinishDate;
            double dblActUnit;
            double dblActVal = 0;
            int intCategoryID;
            DateTime datCurrPlanStartDt = Convert.ToDateTime(null);
            DateTime datNextPlanStartDt = Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            
            try
            {
                // The connection is reopened so the transaction starts fresh.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;

                sqlTran = sqlConn.BeginTransaction();

                sqlComm.Transaction = sqlTran;

                strSQL = "Select WSD.ID WSDtlID, WS.ClientID, WS.JobID, WS.JobCategoryID, ";
                strSQL += "WSD.StaffID, WSD.GradeID, WSD.UseDate,WSD.AnalID,WSD.ActivityID,WSD.PlanStartDate  ";
                strSQL += "FROM WorkSchedule WS, WorkScheduleDtl WSD ";
                strSQL += "WHERE WSD.WorkScheduleID = WS.ID AND WS.ID = @WorkScheduleID ";
                // The ordering by key then plan start keeps lines that share a key next to each
                // other. The group check below relies on that.
                strSQL += "ORDER BY WSD.StaffID,WSD.GradeID,WSD.AnalID,WSD.ActivityID,WSD.PlanStartDate ";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                sqlRdr = sqlComm.ExecuteReader();

                // The lines are copied into a table so the reader can be closed. Each later query
                // needs the connection free.
                dtbl = new DataTable();
                dtbl.Columns.Add("WSDtlID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("JobID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("JobCategoryID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("GradeID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("UseDate", System.Type.GetType("System.String"));
                dtbl.Columns.Add("AnalID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("ActivityID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("PlanStartDate", System.Type.GetType("System.DateTime"));
                while (sqlRdr.Read())
                {
                    dtbl.Rows.Add(new object[] {
                        Convert.ToInt32(sqlRdr["WSDtlID"]),
                        Convert.ToInt32(sqlRdr["ClientID"]),
                        Convert.ToInt32(sqlRdr["JobID"]),
                        Convert.ToInt32(sqlRdr["JobCategoryID"]),
                        Convert.ToInt32(sqlRdr["StaffID"]),
					    Convert.ToInt32(sqlRdr["GradeID"]),
                        Convert.ToString(sqlRdr["UseDate"]),
                        Convert.ToInt32(sqlRdr["AnalID"]),
                        Convert.ToInt32(sqlRdr["ActivityID"]),
                        Convert.ToDateTime(sqlRdr["PlanStartDate"])});
                }
                sqlRdr.Close();

                bool boolFirst = true;
                // These locals hide the fields of the same name. They hold the previous row's key,
                // not the properties.
                int intStaffID=0;
                int intGradeID=0;
                int intAnalID=0;
                int intActvtyID = 0;

                foreach (DataRow dr in dtbl.Rows)
                {
                    WorkScheduleDtlID = Convert.ToInt32(dr["WSDtlID"]);
                    ClientID = Convert.ToInt32(dr["ClientID"]);
                    JobID = Convert.ToInt32(dr["JobID"]);
                    intCategoryID = Convert.ToInt32(dr["JobCategoryID"]);
                    StaffID = Convert.ToInt32(dr["StaffID"]);
                    GradeID = Convert.ToInt32(dr["GradeID"]);
                    UseDate = Convert.ToString(dr["UseDate"]);
                    WIPAnalysisID = Convert.ToInt32(dr["AnalID"]);
                    ActivityID = Convert.ToInt32(dr["ActivityID"]);
                    datCurrPlanStartDt = Convert.ToDateTime(dr["PlanStartDate"]);

                    // With UseActivity "Yes", activity is ignored both when finding the next line
                    // and when summing time.
                    if (UseActivity == "Yes")
                        ActivityID = 0;

                    // Finds the next later plan start among lines of the same schedule that share
                    // this line's nonzero keys. That date ends this line's time window.
                    strSQL = "SELECT PlanStartDate FROM WorkScheduleDtl where WorkScheduleID=@WorkScheduleID and PlanStartDate > @PlanStartDate ";
                    if (StaffID > 0)
                        strSQL += "and StaffID =@StaffID ";
                    if (GradeID > 0)
                        strSQL += "and GradeID =@GradeID ";
                    if (WIPAnalysisID > 0)
                        strSQL += "and AnalID =@AnalID ";
                    if (ActivityID > 0)
                        strSQL += "and ActivityID =@ActivityID ";
                    strSQL += "ORDER BY PlanStartDate ";

                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                    sqlComm.Parameters["@WorkScheduleID"].Value = WorkScheduleID;
                    sqlComm.Parameters.Add(new SqlParameter("@PlanStartDate", SqlDbType.DateTime));
                    sqlComm.Parameters["@PlanStartDate"].Value = datCurrPlanStartDt;

                    if (StaffID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                        sqlComm.Parameters["@StaffID"].Value = StaffID;
                    }
                    if (GradeID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@GradeID", SqlDbType.Int));
                        sqlComm.Parameters["@GradeID"].Value = GradeID;
                    }
                    if (WIPAnalysisID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@AnalID", SqlDbType.Int));
                        sqlComm.Parameters["@AnalID"].Value = WIPAnalysisID;
                    }
                    if (ActivityID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                        sqlComm.Parameters["@ActivityID"].Value = ActivityID;
                    }

                    sqlRdr = sqlComm.ExecuteReader();
                    // No later line leaves the window open at the top.
                    datNextPlanStartDt = Convert.ToDateTime(null);
                    if (sqlRdr.Read())
                    {
                        if (sqlRdr["PlanStartDate"] != System.DBNull.Value)
                        {
                            datNextPlanStartDt = Convert.ToDateTime(sqlRdr["PlanStartDate"]);
                        }
                    }
                    sqlRdr.Close();

                    // A change in any part of the key marks the first line of a new group.
                    if (StaffID != intStaffID || 
                        GradeID != intGradeID || 
                        WIPAnalysisID != intAnalID || 
                        ActivityID != intActvtyID)
                    {
                        boolFirst = true;
                    }
                    intStaffID = StaffID;
                    intGradeID = GradeID;
                    intAnalID = WIPAnalysisID;
                    intActvtyID = ActivityID;

                    // The first line of a group has no lower bound, so it also counts time posted
                    // before its own plan start.
                    if(boolFirst)
                        datCurrPlanStartDt = Convert.ToDateTime(null);
                    boolFirst = false;
                
                    // Time is summed over the window. NetAmount becomes the actual WIP value.
                    strSQL = "SELECT min(W.TranDate) ActStartDate, max(W.TranDate) ActFinishDate, ";
                    strSQL += "sum(W.Units) ActualUnits,sum(W.NetAmount) as Amount FROM WIP W ";
                    // Job categories are reached through JOB only when the schedule has no job of
                    // its own.
                    if (JobID <= 0 && intCategoryID > 0)
                    {
                        strSQL += "LEFT OUTER JOIN JOB J ON W.JOBID = J.ID ";
                    }
                    // Grade-only lines reach the grade through Staff. Lines with a staff ID filter
                    // on that staff directly.
                    if (StaffID <= 0 && GradeID > 0)
                    {
                        strSQL += "LEFT OUTER JOIN Staff S ON W.StaffID = S.ID ";
                    }
                    strSQL += "WHERE W.TranType = 'TIME' AND W.CLientID = @ClientID ";
                    // Only current-year time (YearFlag 'C') counts as actual, while
                    // GetLastYearData reads the other flags.
                    strSQL += "AND YearFlag = 'C' ";
                    if (WIPAnalysisID > 0)
                        strSQL += "AND W.WIPDrID = @AnalID ";
                    if (ActivityID > 0)
                        strSQL += "AND W.ActivityID = @ActivityID ";
                    if (JobID > 0)
                    {
                        strSQL += "AND W.JobID = @JobID ";
                    }
                    else if (intCategoryID > 0)
                    {
                        strSQL += "AND J.CategoryID = @CategoryID ";
                    }
                    if (StaffID > 0)
                    {
                        strSQL += "AND W.StaffID = @StaffID ";
                    }
                    else if (GradeID > 0)
                    {
                        strSQL += "AND S.GradeID = @GradeID ";
                    }
                    // The window is half-open. For example, a line starting 1 March with the next
                    // starting 15 March counts time on 1 to 14 March, and time on 15 March goes to
                    // the next line.
                    if (datCurrPlanStartDt != Convert.ToDateTime(null))
                        strSQL += "AND W.Trandate >= @PlanStartDt ";
                    if (datNextPlanStartDt != Convert.ToDateTime(null))
                        strSQL += "AND W.Trandate < @NextPlanStartDt ";

                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                    if (WIPAnalysisID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@AnalID", SqlDbType.Int));
                        sqlComm.Parameters["@AnalID"].Value = WIPAnalysisID;
                    }
                    if (ActivityID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                        sqlComm.Parameters["@ActivityID"].Value = ActivityID;
                    }
                    if (JobID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                        sqlComm.Parameters["@JobID"].Value = JobID;
                    }
                    else if (intCategoryID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@CategoryID", SqlDbType.Int));
                        sqlComm.Parameters["@CategoryID"].Value = intCategoryID;
                    }
                    if (StaffID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                        sqlComm.Parameters["@StaffID"].Value = StaffID;
                    }
                    else if (GradeID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@GradeID", SqlDbType.Int));
                        sqlComm.Parameters["@GradeID"].Value = GradeID;
                    }
                    if (datCurrPlanStartDt != Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@PlanStartDt", SqlDbType.DateTime));
                        sqlComm.Parameters["@PlanStartDt"].Value = datCurrPlanStartDt;
                    }
                    if (datNextPlanStartDt != Convert.ToDateTime(null))
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@NextPlanStartDt", SqlDbType.DateTime));
                        sqlComm.Parameters["@NextPlanStartDt"].Value = datNextPlanStartDt;
                    }
                    sqlRdr = sqlComm.ExecuteReader();
                    if (sqlRdr.Read())
                    {
                        dblActUnit = 0;
                        // A null minimum date means no time matched. The else branch then clears
                        // the line's actuals.
                        if (sqlRdr["ActStartDate"] != System.DBNull.Value)
                        {
                            datStartDate = Convert.ToDateTime(sqlRdr["ActStartDate"]);
                            datFinishDate = Convert.ToDateTime(sqlRdr["ActFinishDate"]);
                            if (sqlRdr["ActualUnits"] != System.DBNull.Value)
                            {
                                dblActUnit = Convert.ToDouble(sqlRdr["ActualUnits"]);
                            }
                            if (sqlRdr["Amount"] != System.DBNull.Value)
                            {
                                dblActVal = Convert.ToDouble(sqlRdr["Amount"]);
                            }
                            sqlRdr.Close();

                            // Only lines with UseDate "Yes" get their actual start and finish
                            // dates overwritten.
                            if (UseDate == "Yes")
                            {
                                strSQL = "UPDATE WorkScheduleDtl Set ActStartDate = @ActStartDate, ";
                                strSQL += "ActFinishDate = @ActFinishDate, ActTotUnits = @ActTotUnits,ActWIPValue=@ActWIPValue, ";
                            }
                            else
                            {
                                strSQL = "UPDATE WorkScheduleDtl Set ActTotUnits = @ActTotUnits,ActWIPValue=@ActWIPValue, ";
                            }
                            // The estimate to complete is what is left of the plan. For example,
                            // 40 planned minus 25 actual gives 15.
                            strSQL += "EstmToComplete = PlanTotUnits - @ActTotUnits  ";
                            strSQL += "WHERE ID = @ID ";
                            sqlComm.Parameters.Clear();
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                            sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;

                            if (UseDate == "Yes")
                            {
                                sqlComm.Parameters.Add(new SqlParameter("@ActStartDate", SqlDbType.DateTime));
                                sqlComm.Parameters["@ActStartDate"].Value = datStartDate;
                                sqlComm.Parameters.Add(new SqlParameter("@ActFinishDate", SqlDbType.DateTime));
                                sqlComm.Parameters["@ActFinishDate"].Value = datFinishDate;
                            }

                            sqlComm.Parameters.Add(new SqlParameter("@ActTotUnits", SqlDbType.Float));
                            sqlComm.Parameters["@ActTotUnits"].Value = dblActUnit;
                            sqlComm.Parameters.Add(new SqlParameter("@ActWIPValue", SqlDbType.Float));
                            sqlComm.Parameters["@ActWIPValue"].Value = dblActVal;
                            sqlComm.ExecuteNonQuery();

                            // The variance is computed in SQL from the values just written. For
                            // example, plan 40, actual 25 and estimate 15 give ((40 - (25 + 15)) /
                            // 40) × 100 = 0.
                            strSQL = "UPDATE WorkScheduleDtl Set Variance = ((PlanTotUnits - (ActTotUnits + EstmToComplete))/PlanTotUnits)*100  ";
                            strSQL += "WHERE ID = @ID ";
                            sqlComm.Parameters.Clear();
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                            sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;

                            sqlComm.ExecuteNonQuery();
                        }
                        else
                        {
                            sqlRdr.Close();

                            // With no time, the line goes back to its planned state: no actual
                            // dates, zero units and value, estimate equal to the plan, and
                            // variance 0.
                            strSQL = "UPDATE WorkScheduleDtl Set ActStartDate = null, ";
                            strSQL += "ActFinishDate = null, ActTotUnits = 0,ActWIPValue=0, ";
                            strSQL += "EstmToComplete = PlanTotUnits,Variance=0 ";
                            strSQL += "WHERE ID = @ID ";
                            sqlComm.Parameters.Clear();
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                            sqlComm.Parameters["@ID"].Value = WorkScheduleDtlID;

                            sqlComm.ExecuteNonQuery();
                        }
                    }

                    // Closes the reader when the query returned no row at all, because neither
                    // branch above ran then.
                    if (!sqlRdr.IsClosed)
                    {
                        sqlRdr.Close();
                    }
                }

                // Commits through the command's Transaction, which is the sqlTran begun above.
                sqlComm.Transaction.Commit();
                sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                dtbl.Dispose();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception err)
            {
                // This path stores only the exception message, not the full text that the other
                // methods keep.
                ErrorMsg = err.Message;
                sqlComm.Transaction.Rollback();
                if (!sqlRdr.IsClosed)
                {
                    sqlRdr.Close();
                }
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlComm.Dispose();
                dtbl.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
		#endregion

        #region Common Functions
        private double SetDoubleValue(object Val)
        {
            double val = 0;
            try
            {
                val = Convert.ToDouble(Val);
            }
            catch
            {
            }
            return val;
        }

        /// <summary>
        /// Returns new DateTime(1, 1, 1), which equals DateTime.MinValue and is this class's "no
        /// date", when the value cannot be converted.
        /// </summary>
        private DateTime SetDateTimeValue(object Val)
        {
            DateTime val = new DateTime(1, 1, 1);
            try
            {
                val = Convert.ToDateTime(Val);
            }
            catch
            {
            }
            return val;
        }

        /// <summary>
        /// Returns 0 when the value cannot be converted to an int.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int val = 0;
            try
            {
                val = Convert.ToInt32(Val);
            }
            catch
            {
            }
            return val;
        }
        #endregion

        #region Properties
        public int WorkScheduleID
        {
            get { return intWorkSchID; }
            set { intWorkSchID = value; }
        }

        /// <summary>
        /// Set by InsertData to the newly created ID, and by CalculateActual to each line in turn,
        /// so after either call it points at the last line touched.
        /// </summary>
        public int WorkScheduleDtlID
        {
            get { return intWorkSchDtlID; }
            set { intWorkSchDtlID = value; }
        }

        public string TaskDesc
        {
            get { return strTaskDesc; }
            set { strTaskDesc = value; }
        }

		/// <summary>
		/// Not stored on the detail line. It reaches the Task row and filters actual time in
		/// CalculateActual.
		/// </summary>
		public int ClientID
		{
			get {return intClientID;}
			set {intClientID = value;}
		}

		/// <summary>
		/// Like ClientID, it goes to the Task row and filters actual time, but it is not a
		/// detail-line column.
		/// </summary>
		public int JobID
		{
			get {return intJobID;}
			set {intJobID = value;}
		}
		public int StaffID
		{
			get {return intStaffID;}
			set {intStaffID = value;}
		}
		public string StaffCode
		{
			get {return strStaffCode;}
			set {strStaffCode = value;}
		}
		public string StaffName
		{
			get {return strStaffName;}
			set {strStaffName = value;}
		}
		public int GradeID
		{
			get {return intGradeID;}
			set {intGradeID = value;}
		}
		public string GradeDesc
		{
			get {return strGradeDesc;}
			set {strGradeDesc = value;}
		}
		public int WIPAnalysisID
		{
			get {return intWIPAnalID;}
			set {intWIPAnalID = value;}
		}
		public string WIPAnalysisCode
		{
			get {return strWIPAnalCode;}
			set {strWIPAnalCode = value;}
		}
		public string WIPAnalysisDesc
		{
			get {return strWIPAnalDesc;}
			set {strWIPAnalDesc = value;}
		}
		public int ActivityID
		{
			get {return intActivityID;}
			set {intActivityID = value;}
		}
		public string ActivityCode
		{
			get {return strActivityCode;}
			set {strActivityCode = value;}
		}
		public string ActivityDesc
		{
			get {return strActivityDesc;}
			set {strActivityDesc = value;}
		}
		/// <summary>
		/// MinValue means no planned start, and it is written as NULL.
		/// </summary>
		public DateTime PlanStartDate
		{
			get {return dtPlanStartDate;}
			set {dtPlanStartDate = value;}
		}
		public DateTime PlanFinishDate
		{
			get {return dtPlanFinishDate;}
			set {dtPlanFinishDate = value;}
		}
		public double PlanUnit
		{
			get {return dblPlanUnit;}
			set {dblPlanUnit = value;}
		}
		public DateTime ActualStartDate
		{
			get {return dtActStartDate;}
			set {dtActStartDate = value;}
		}
		public DateTime ActualFinishDate
		{
			get {return dtActFinishDate;}
			set {dtActFinishDate = value;}
		}
		public double ActualUnit
		{
			get {return dblActUnit;}
			set {dblActUnit = value;}
		}
        public double ActualWIPValue
        {
            get { return dblActWIPValue; }
            set { dblActWIPValue = value; }
        }
		public int ChargeOutRate
		{
			get {return intChargeOutRate;}
			set {intChargeOutRate = value;}
		}
		public double RateAmt
		{
			get {return dblRateAmt;}
			set {dblRateAmt = value;}
		}
		public double Amount
		{
			get {return dblAmount;}
			set {dblAmount = value;}
		}
		public double EstimateToComplete
		{
			get {return dblEstmToComp;}
			set {dblEstmToComp = value;}
		}
		public double Variance
		{
			get {return dblVariance;}
			set {dblVariance = value;}
		}
		public string Narration
		{
			get {return strNarr;}
			set {strNarr = value;}
		}
		/// <summary>
		/// Copied into the linked Task row on insert and on update.
		/// </summary>
		public string DraftActual
		{
			get {return strDraftActual;}
			set {strDraftActual = value;}
		}
		/// <summary>
		/// "Yes" lets CalculateActual overwrite the actual dates. FetchData reloads it from the
		/// row.
		/// </summary>
		public string UseDate
		{
			get {return strUseDate;}
			set {strUseDate = value;}
        }

        
        /// <summary>
        /// Written as CreatedBy or LastChangedBy on the lines, tasks and headers that this class
        /// writes.
        /// </summary>
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
        /// <summary>
        /// Shared by every method, which opens and closes it as it needs. It must be set before the
        /// first call.
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }
        /// <summary>
        /// Holds the last failure's text. It is not cleared on success, so it is meaningful only
        /// after a method has returned false or null.
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        /// <summary>
        /// Read only by CalculateActual. "Yes" removes activity from the grouping and from the
        /// filter.
        /// </summary>
        public string UseActivity
        {
            get { return strUseActivity; }
            set { strUseActivity = value; }
        }
        #endregion
	}
}
