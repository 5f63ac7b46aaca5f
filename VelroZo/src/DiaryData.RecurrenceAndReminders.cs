/*
 * Reads and writes rows of the TASK table for the partial DiaryData class, using the shared
 * Connection. It covers a full task update with its recurrence pattern and reminder snooze state,
 * setting Status to "No", setting the History flag, and several lookups: rows by OriginalID, a
 * task with the same start and end for a staff member, a task's PLANID, one task's detail row, and
 * due reminders for a staff member and task type. Each method opens Connection when it is closed
 * and stores SQL errors in ErrorMsg or strErrMsg instead of throwing. Writes run inside a
 * transaction, and lookups pass extra results back through shared fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using System.Collections;

namespace VelroZo
{
    public partial class DiaryData
    {
        #region Update Methods
		/// <summary>
		/// Writes every editable column of the TASK row identified by ID from the instance's
		/// current property values. It returns true after the commit and false after a
		/// SqlException, whose message goes to ErrorMsg. dtOldRemindTime is the reminder time the
		/// caller held before editing. When it differs from RemindTime, the snooze columns are also
		/// rewritten, so the new reminder time replaces any pending snooze.
		/// </summary>
		public bool UpdateRecurrenceData(DateTime dtOldRemindTime)
		{
			// The wait cursor is reset to default in both the catch and finally blocks, so it is
			// restored on every path that leaves through them.
			Cursor.Current = Cursors.WaitCursor;

			string strUpdate = "";
			// Several columns take properties with different names below: EventType from Type,
			// DayNumber from DayOfMonth, Periodicity from Interval, WeekOfMonth from WeekOfMonths,
			// OccurrenceCount from Occurrences, EndTime from RecEndTime, StartTime from
			// RecStartTime, Attachment from Attachments and WipID from WIPID.
			strUpdate = "UPDATE TASK SET TaskType = @TaskType, StaffID = @StaffID, ClientID = @ClientID, JobID = @JobID," +
				" SupplierID = @SupplierID, AssignToID = @AssignToID, FolderID = @FolderID, CallTypeID = @CallTypeID, " +
                "ContactID = @ContactID, ContactName = @ContactName,TaskDesc = @TaskDesc, StartDateTime = @StartDateTime, " +
				"EndDateTime = @EndDateTime, TaskStatus = @TaskStatus, TaskPriority = @TaskPriority, Location = @Location," +
				" TaskRemind = @TaskRemind, RemindTime = @RemindTime, TaskNotes = @TaskNotes, ContinuingTask = @ContinuingTask," +
                " LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, Status = @Status , WipID=@WipID, ActivityID=@ActivityID, " +
				"CostID=@CostID, Amount=@Amount, Unit=@Unit, RateID=@RateID, RateAmount=@RateAmount,AllDay=@AllDay,OffSite=@OffSite,EventType=@EventType," +
				"RecurrenceInfo=@RecurrenceInfo, RefID=@RefID,IsRecurrence=@IsRecurrence,DayNumber=@DayNumber,DayOfWeekMask=@DayOfWeekMask,EndTime=@EndTime,Periodicity=@Periodicity,MonthOfYear=@MonthOfYear, " +
				"WeekOfMonth=@WeekOfMonth,WeekDays=@WeekDays,OccurrenceCount=@OccurrenceCount,PatternStartDate=@PatternStartDate,StartTime=@StartTime,Range=@Range,RecDescription=@RecDescription,Attachment = @Attachment,HasAttachment = @HasAttachment ";

			// The same old-versus-new reminder comparison is made again when adding the parameters
			// and when setting their values, so the SQL text, the parameter list and the values
			// stay in step. A parameter named in the SQL but not supplied makes ExecuteNonQuery
			// fail. For example, old 09:00 and new 10:00 adds both snooze columns; an unchanged
			// 09:00 leaves them untouched in the row.
			if (dtOldRemindTime != this.RemindTime)
			{
				strUpdate = strUpdate + ",SnoozeDateTime = @SnoozeDateTime,SnoozeStatus = @SnoozeStatus ";
			}
			// The WHERE clause is appended only after the optional snooze columns, so the whole
			// SET list stays before it.
			strUpdate = strUpdate + " WHERE ID = @ID";

			SqlCommand cmd = null;
			SqlTransaction tran = null;

			try
			{
				cmd = new SqlCommand(strUpdate, Connection);

				// Connection is shared by every method of the class, so it is opened here only
				// when another call has left it closed.
				if (Connection.State == ConnectionState.Closed) Connection.Open();

				// The transaction wraps only this single UPDATE, and it is committed right after
				// ExecuteNonQuery succeeds.
				tran = Connection.BeginTransaction();
				cmd.Transaction = tran;
				
				// Parameters are declared without sizes and filled by name further down. SqlClient
				// binds them by name, so the order of these Add calls does not have to match the
				// SQL text.
				cmd.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
				cmd.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
				cmd.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
				cmd.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
				cmd.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@EventType", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@RecurrenceInfo", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@IsRecurrence", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@DayNumber", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@DayOfWeekMask", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@EndTime", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@Periodicity", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@MonthOfYear", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@WeekOfMonth", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@WeekDays", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@OccurrenceCount", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@PatternStartDate", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@Range", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@RecDescription", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));
				

				if (dtOldRemindTime != this.RemindTime)
				{
					cmd.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
					cmd.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
				}

				// Only TaskType is trimmed. It must not be null: Trim on null throws
				// NullReferenceException, which the SqlException handler does not catch. That
				// exception reaches the caller after the finally block runs.
				cmd.Parameters["@TaskType"].Value = TaskType.Trim();
				cmd.Parameters["@StaffID"].Value = StaffID;
				cmd.Parameters["@ClientID"].Value = ClientID;
				cmd.Parameters["@JobID"].Value = JobID;
                cmd.Parameters["@SupplierID"].Value = SupplierID;
                cmd.Parameters["@AssignToID"].Value = AssignToID;
                cmd.Parameters["@FolderID"].Value = FolderID;
                cmd.Parameters["@CallTypeID"].Value = CallTypeID;
                cmd.Parameters["@ContactID"].Value = ContactID;
                cmd.Parameters["@ContactName"].Value = ContactName;
				cmd.Parameters["@TaskDesc"].Value = TaskDesc;
				// A date that IsBlankDate reports as blank is stored as NULL rather than as a
				// value. The same pattern is used for the end, reminder, recurrence end, pattern
				// start and recurrence start dates.
				if (IsBlankDate(StartDateTime))
				{
					cmd.Parameters["@StartDateTime"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@StartDateTime"].Value = StartDateTime;
				}
				if (IsBlankDate(EndDateTime))
				{
					cmd.Parameters["@EndDateTime"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@EndDateTime"].Value = EndDateTime;
				}
				cmd.Parameters["@TaskStatus"].Value = TaskStatus;
				cmd.Parameters["@TaskPriority"].Value = TaskPriority;
				cmd.Parameters["@Location"].Value = Location;
				cmd.Parameters["@TaskRemind"].Value = TaskRemind;
				if (IsBlankDate(RemindTime))
				{
					cmd.Parameters["@RemindTime"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@RemindTime"].Value = RemindTime;
				}
				if (dtOldRemindTime != RemindTime)
				{
					// The snooze time takes the new reminder time, or NULL when it is blank, and
					// SnoozeStatus is set to "No". AddCliledNode then tests RemindTime rather than
					// SnoozeDateTime for this row, because its snooze branch requires SnoozeStatus
					// "Yes".
					cmd.Parameters["@SnoozeDateTime"].Value = IsBlankDate(RemindTime) ? (object)System.DBNull.Value : RemindTime;
					cmd.Parameters["@SnoozeStatus"].Value = "No";
				}
				cmd.Parameters["@TaskNotes"].Value = TaskNotes;
				cmd.Parameters["@ContinuingTask"].Value = ContinuingTask;
				// LastChangedOn takes the client machine's clock. AddCliledNode compares times
				// with the database server's getdate() instead.
				cmd.Parameters["@LastChangedBy"].Value = UserID;
				cmd.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
				// Status is always written as "Yes" here, while UpdateStatus writes "No". Saving a
				// task with this method therefore makes it visible again to AddCliledNode, which
				// only selects rows whose Status is 'Yes'.
				cmd.Parameters["@Status"].Value = "Yes";
				cmd.Parameters["@ID"].Value = ID;
				cmd.Parameters["@WipID"].Value = WIPID;
				cmd.Parameters["@ActivityID"].Value = ActivityID;
				cmd.Parameters["@CostID"].Value = CostID;
				cmd.Parameters["@Amount"].Value = Amount;
				cmd.Parameters["@Unit"].Value = Unit;
				cmd.Parameters["@RateID"].Value = RateID;
				cmd.Parameters["@RateAmount"].Value = RateAmount;
				cmd.Parameters["@AllDay"].Value = AllDay;
				cmd.Parameters["@OffSite"].Value = OffSite;
				cmd.Parameters["@EventType"].Value = Type;
				cmd.Parameters["@RefID"].Value = RefID;
				cmd.Parameters["@IsRecurrence"].Value = IsRecurrence;
				cmd.Parameters["@DayNumber"].Value = DayOfMonth;
				cmd.Parameters["@DayOfWeekMask"].Value = DayOfWeekMask;
				if (IsBlankDate(RecEndTime))
				{
					cmd.Parameters["@EndTime"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@EndTime"].Value = RecEndTime;
				}
				cmd.Parameters["@Periodicity"].Value = Interval;
				cmd.Parameters["@MonthOfYear"].Value = MonthOfYear;
				cmd.Parameters["@WeekOfMonth"].Value = WeekOfMonths;
				cmd.Parameters["@WeekDays"].Value = WeekDays;
				cmd.Parameters["@OccurrenceCount"].Value = Occurrences;
				if (IsBlankDate(PatternStartDate))
				{
					cmd.Parameters["@PatternStartDate"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@PatternStartDate"].Value = PatternStartDate;
				}
				if (IsBlankDate(RecStartTime))
				{
					cmd.Parameters["@StartTime"].Value = System.DBNull.Value;
				}
				else
				{
					cmd.Parameters["@StartTime"].Value = RecStartTime;
				}
				cmd.Parameters["@Range"].Value = Range;
				cmd.Parameters["@RecDescription"].Value = RecDescription;
				cmd.Parameters["@RecurrenceInfo"].Value = RecurrenceInfo;
				cmd.Parameters["@Attachment"].Value = Attachments;
				cmd.Parameters["@HasAttachment"].Value = HasAttachment;
				
				// The affected-row count is not checked. If ID matches no row, the transaction
				// still commits and the method returns true.
				cmd.ExecuteNonQuery();
				tran.Commit();

			}

			catch (SqlException pEX)
			{
				// The rollback runs before the connection is closed, because the transaction
				// belongs to that connection. The finally block below still runs after this
				// return.
				if (tran != null) tran.Rollback();
				ErrorMsg = pEX.Message;
				Connection.Close();

				cmd.Dispose();
				if (tran != null) tran.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				// This runs on both success and failure, so Connection is always closed when this
				// method returns.
				Connection.Close();

				cmd.Dispose();
				if (tran != null) tran.Dispose();

				Cursor.Current = Cursors.Default;
			}

			return true;
		}

        private void SetBlankDate(DateTime dt)
        {
            dt = new DateTime(1,1,1,0,0,0);
        }
        #endregion

        /// <summary>
        /// Looks for TASK rows whose OriginalID equals this instance's OriginalID and returns true
        /// if at least one exists. From the first row read, it copies the modification date, the
        /// client, assignee, job, supplier and folder IDs, and the start and end times into shared
        /// fields. It returns false without querying when ID is 0, and also when no row matches or
        /// a SqlException occurs.
        /// </summary>
        public bool IsDuplicate()
        {
            // This check comes before strStartTime and strEndTime are cleared, so when ID is 0
            // they keep the values from an earlier call.
            if (ID == 0) return false;

            string strSQL = "SELECT LastChangedOn, CreatedOn, ClientID,JobID,AssignToID,SupplierID,FolderID, StartDateTime, EndDateTime FROM TASK WHERE OriginalID = @OriginalID ";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            SqlDataReader dr = null;

            // These are cleared so that, when no row matches, callers read empty strings instead
            // of times left over from an earlier call.
            strStartTime = "";
            strEndTime = "";

            try
            {
                cmd.Parameters.Add(new SqlParameter("@OriginalID", SqlDbType.Int));
                cmd.Parameters["@OriginalID"].Value = OriginalID;

                if (Connection.State == ConnectionState.Closed) Connection.Open();

                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // LastChangedOn is used when present, since a NULL column gives "" through
                    // ToString. Otherwise CreatedOn is used. If that also fails to convert, for
                    // example a NULL giving Convert.ToDateTime("") and a FormatException, the date
                    // becomes 1/1/0001.
                    if (dr["LastChangedOn"].ToString().Length > 0)
                        dtDateModified = Convert.ToDateTime(dr["LastChangedOn"].ToString());
                    else
                    {
                        try
                        {
                            dtDateModified = Convert.ToDateTime(dr["CreatedOn"].ToString());
                        }
                        catch
                        {
                            dtDateModified = new DateTime(1,1,1);
                        }
                    }
                    try
                    {
                        // A NULL ClientID becomes "" and fails to convert, which lands in the
                        // catch and yields 0. The other IDs below reach the same 0 by testing for
                        // DBNull explicitly.
                        intClientID = Convert.ToInt32(dr["ClientID"].ToString());
                    }
                    catch
                    {
                        intClientID = 0;
                    }
                    if (dr["AssignToID"] != System.DBNull.Value)
                    {
                        intAssignToID = Convert.ToInt32(dr["AssignToID"].ToString());
                    }
                    else
                    {
                        intAssignToID = 0;
                    }
                    if (dr["JobID"] != System.DBNull.Value)
                    {
                        intJobID = Convert.ToInt32(dr["JobID"].ToString());
                    }
                    else
                    {
                        intJobID = 0;
                    }
                    if (dr["SupplierID"] != System.DBNull.Value)
                    {
                        intSupplierID = Convert.ToInt32(dr["SupplierID"].ToString());
                    }
                    else
                    {
                        intSupplierID = 0;
                    }
                    if (dr["FolderID"] != System.DBNull.Value)
                    {
                        intFolderID = Convert.ToInt32(dr["FolderID"].ToString());
                    }
                    else
                    {
                        intFolderID = 0;
                    }
                    
                    try
                    {
                        // Times are formatted as 24-hour HH:mm, so 2:05 PM becomes "14:05". If
                        // either column is NULL, Convert.ToDateTime(DBNull) throws
                        // InvalidCastException and both strings are reset to "". That reset also
                        // clears a start time that had already been set.
                        strStartTime = Convert.ToDateTime(dr["StartDateTime"]).ToString("HH:mm");
                        strEndTime = Convert.ToDateTime(dr["EndDateTime"]).ToString("HH:mm");
                    }
                    catch
                    {
                        strStartTime = "";
                        strEndTime = "";
                    }
                    
                    // The method returns from inside the loop after the first row, so any further
                    // matching rows are ignored. The reader and command are closed first, but the
                    // connection is left open.
                    dr.Close();
                    cmd.Dispose();

                    return true;
                }

                dr.Close();
                cmd.Dispose();
                return false;
            }

            catch (SqlException eEX)
            {
                // Only SqlException is handled here. Other exceptions, such as an unparseable
                // LastChangedOn, propagate to the caller.
                ErrorMsg = eEX.Message;

                if (dr != null) dr.Close();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Finds tasks owned by or assigned to intStfID whose start and end are exactly equal to
        /// the given meeting times. It returns the ID of the last such row read and places that
        /// row's TaskDesc in strTempValue. It returns 0 when either date is blank, no row matches,
        /// or a SqlException occurs. Partly overlapping times, such as 09:00–10:00 against
        /// 09:30–10:30, do not match.
        /// </summary>
        public int IsOverlapped(DateTime dtMeetingStart, DateTime dtMeetingEnd, int intStfID)
        {
            int intTaskID = 0;
            // strTempValue is cleared first, so a caller that gets 0 back also reads "" here.
            strTempValue = "";

            if (IsBlankDate(dtMeetingStart)) return 0;
            if (IsBlankDate(dtMeetingEnd)) return 0;

            string strSQL = "SELECT ID, TaskDesc FROM TASK WHERE StartDateTime = @StartDateTime and EndDateTime = @EndDateTime and " +
                " (StaffID = @StaffID or AssignToID = @AssignToID )";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            SqlDataReader dr = null;

            try
            {
                cmd.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                cmd.Parameters["@StartDateTime"].Value = dtMeetingStart;
                cmd.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                cmd.Parameters["@EndDateTime"].Value = dtMeetingEnd;
                cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                // The same staff ID fills both parameters, so the OR in the query matches the
                // staff member as either the owner or the assignee.
                cmd.Parameters["@StaffID"].Value = intStfID;
                cmd.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
                cmd.Parameters["@AssignToID"].Value = intStfID;
                if (Connection.State == ConnectionState.Closed) Connection.Open();

                dr = cmd.ExecuteReader();

                // Each row overwrites the previous result, so with several matches the last row
                // read wins. The query has no ORDER BY, so which row that is cannot be predicted.
                while (dr.Read())
                {
                    // Conversion errors are swallowed. If the ID fails to convert, that row's
                    // description is not stored either.
                    try
                    {
                        intTaskID = Convert.ToInt32(dr["ID"].ToString());
                        strTempValue = dr["TaskDesc"].ToString();
                    }
                    catch
                    {
                    }
                }
                dr.Close();
                cmd.Dispose();
            }

            catch (SqlException pEX)
            {
                ErrorMsg = pEX.Message;
                if (dr != null) dr.Close();
                cmd.Dispose();
            }

            return intTaskID;
        }

        /// <summary>
        /// Returns the PLANID of task intTaskID, or 0 when no row exists or PLANID is NULL. A NULL
        /// makes Convert.ToInt32(DBNull) throw InvalidCastException, which is swallowed. It also
        /// returns 0 on a SqlException, whose message goes to strErrMsg rather than ErrorMsg and
        /// after which the connection is closed. On success the connection is left open.
        /// </summary>
        public int GetPlanIDForTask(int intTaskID)
        {
            int intPlanID = 0;

            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "SELECT PLANID  FROM TASK WHERE ID = @ID";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intTaskID;


            try
            {
                if (Connection.State == ConnectionState.Closed) Connection.Open();

                SqlDataReader dr = null;

                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    try
                    {
                        intPlanID = Convert.ToInt32(dr["PLANID"]);
                    }
                    catch
                    {
                    }
                }
                dr.Close();
                cmd.Dispose();

                Cursor.Current = Cursors.Default;

                return intPlanID;

            }
            catch (SqlException pEX)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = pEX.Message;
                Connection.Close();

                cmd.Dispose();

                return intPlanID;
            }
        }

        /// <summary>
        /// Sets Status to "No" on the row identified by ID inside a transaction, returning true on
        /// commit and false on a SqlException. Rows with this status are excluded by AddCliledNode
        /// until UpdateRecurrenceData writes "Yes" again. Error handling and cleanup follow the
        /// same pattern as UpdateRecurrenceData.
        /// </summary>
        public bool UpdateStatus()
        {
            Cursor.Current = Cursors.WaitCursor;

            string strUpdate = "UPDATE TASK SET Status = @Status WHERE ID=@ID";

            SqlCommand cmd = null;
            SqlTransaction tran = null;

            try
            {
                cmd = new SqlCommand(strUpdate, Connection);

                if (Connection.State == ConnectionState.Closed) Connection.Open();

                tran = Connection.BeginTransaction();
                cmd.Transaction = tran;

                cmd.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
                cmd.Parameters["@Status"].Value = "No";
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ID;

                cmd.ExecuteNonQuery();
                tran.Commit();
            }

            catch (SqlException pEX)
            {
                if (tran != null) tran.Rollback();
                ErrorMsg = pEX.Message;
                Connection.Close();

                cmd.Dispose();
                if (tran != null) tran.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                Connection.Close();

                cmd.Dispose();
                if (tran != null) tran.Dispose();

                Cursor.Current = Cursors.Default;
            }

            return true;
        }
        /// <summary>
        /// Returns a DataTable holding the task identified by ID, with its job name and a client
        /// name looked up through CLIENT and then NAME. Left joins mean a task without a job or
        /// client still appears, with "" in those columns. On any exception it returns null, sets
        /// ErrorMsg and closes the connection.
        /// </summary>
        public DataTable FetchPendingTaskShowDetail()
        {
            Cursor.Current = Cursors.WaitCursor;

            DataTable objTable = new DataTable();

            string strSQL = "";
            strSQL = "SELECT T.ID,T.REMINDTIME, T.STARTDATETIME, T.ENDDATETIME,T.TASKDESC,T.TASKTYPE,T.RefID,NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME"
            + " FROM TASK T LEFT OUTER JOIN JOB J ON T.JOBID = J.ID"
            + " LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID"
            + " LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID WHERE T.ID=@ID ";

            // The columns are declared in a fixed order that the object[] added below must follow.
            // This order differs from the SELECT list: TASKTYPE and RefID come last here.
            objTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
            objTable.Columns.Add("REMINDTIME", System.Type.GetType("System.DateTime"));
            objTable.Columns.Add("STARTDATETIME", System.Type.GetType("System.DateTime"));
            objTable.Columns.Add("ENDDATETIME", System.Type.GetType("System.DateTime"));
            objTable.Columns.Add("TASKDESC", System.Type.GetType("System.String"));
            objTable.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
            objTable.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
            objTable.Columns.Add("TASKTYPE", System.Type.GetType("System.String"));
            objTable.Columns.Add("RefID", System.Type.GetType("System.Int32"));
            
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;
            
            SqlDataReader dr = null;

            try
            {
                if (Connection.State == ConnectionState.Closed) Connection.Open();

                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // Convert.ToDateTime(null) yields DateTime.MinValue, so a NULL reminder, start
                    // or end date appears in the table as 1/1/0001 rather than as DBNull.
                    DateTime dtRemind = Convert.ToDateTime(null);
                    if (dr["REMINDTIME"].ToString().Length > 0)
                        dtRemind = Convert.ToDateTime(dr["REMINDTIME"].ToString());

                    DateTime dtStart = Convert.ToDateTime(null);
                    if (dr["STARTDATETIME"].ToString().Length > 0)
                        dtStart = Convert.ToDateTime(dr["STARTDATETIME"].ToString());

                    DateTime dtFinish = Convert.ToDateTime(null);
                    if (dr["ENDDATETIME"].ToString().Length > 0)
                        dtFinish = Convert.ToDateTime(dr["ENDDATETIME"].ToString());

                    int intTaskRefID = 0;

                    // A NULL RefID becomes 0, so the Int32 column never holds DBNull.
                    if (dr["RefID"] == System.DBNull.Value)
                        intTaskRefID = 0;
                    else
                        intTaskRefID = Convert.ToInt32(dr["RefID"].ToString());

                   
                    bool blnNotified = false;

                    // Values are matched to columns by position. For example, a row with RefID
                    // NULL and no job adds { id, remind, start, end, desc, client, "", type, 0 }.
                    objTable.Rows.Add(new object[] { Convert.ToInt32(dr["ID"].ToString()),dtRemind, dtStart,dtFinish,
						dr["TASKDESC"].ToString(),dr["CLIENTNAME"].ToString(),
                        dr["JOBNAME"].ToString(),dr["TASKTYPE"].ToString(),intTaskRefID});
                }
                dr.Close();
                cmd.Dispose();

                Cursor.Current = Cursors.Default;

                return objTable;
            }

            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;

                ErrorMsg = ex.Message;
                Connection.Close();

                if (dr != null) dr.Close();
                cmd.Dispose();

                return null;
            }
        }

        /// <summary>
        /// Returns one display string per task of the given staff member and task type whose
        /// reminder is currently due, or null on any exception. The StaffID and TaskType parameters
        /// hide the instance properties of the same names, so the arguments are used rather than
        /// the properties. Only the StaffID column is tested, so tasks that are merely assigned to
        /// the staff member through AssignToID are not included.
        /// </summary>
        public ArrayList AddCliledNode(int StaffID, string TaskType)
        {
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "";

            ArrayList arrNodes = new ArrayList();

            // Due means TaskRemind and Status are "Yes", TaskStatus is not "Completed", and
            // either SnoozeStatus is not "Yes" and the reminder time is earlier than the database
            // server's getdate(), or SnoozeStatus is "Yes" and the snooze time is earlier.
            strSQL = "SELECT T.ID, T.TASKTYPE, T.CONTACTNAME AS CONTACT, S.NAME AS STAFFNAME, "
                        + "NA2.NAME AS CLIENTNAME, " +
                        "J.NAME AS JOBNAME, " +
						"NSU.NAME AS SUPPLIERNAME, " +
						"T.TASKDESC, " +
						"T.STARTDATETIME, " +
						"T.ENDDATETIME, " +
                "SA.Name as AssignToStaffName, CT.Description as CallType, " +
				"T.TASKSTATUS, " +
						"T.TASKPRIORITY, " +
						"T.TASKREMIND, " +
				"T.REMINDTIME, " +
				"T.TASKNOTES " +
						", T.Status" + 
				" FROM TASK T LEFT OUTER JOIN JOB J ON T.JOBID = J.ID " +
						"LEFT OUTER JOIN STAFF S ON T.STAFFID = S.ID" +
						" LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID" +
						" LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID" +
				" Left Join Supplier SU on T.SupplierID = SU.ID "+
						      "Left Join Name NSU on NSU.ID = SU.NameID" +
                " Left Join Staff SA on T.AssignToID = SA.ID" +
                " Left Join CommType CT on T.CallTypeID = CT.ID" +
				" WHERE T.Status=@Status and T.TaskRemind=@TaskRemind and StaffID = @StaffID and TASKTYPE = @TASKTYPE and ((T.RemindTime<getdate()and T.Status='Yes' and (SnoozeStatus <>'Yes' or SnoozeStatus is null)) or (T.SnoozeDateTime<getdate()and T.SnoozeStatus='Yes')) AND TASKSTATUS <> 'Completed' ";

			SqlCommand cmd = new SqlCommand(strSQL, Connection);
			cmd.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
			cmd.Parameters["@Status"].Value = "Yes";
			cmd.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
			cmd.Parameters["@TaskRemind"].Value = "Yes";
			cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
			cmd.Parameters["@StaffID"].Value = StaffID;
			cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
			cmd.Parameters["@TASKTYPE"].Value = TaskType;

			SqlDataReader dr = null;

			try
			{
				if (Connection.State == ConnectionState.Closed) Connection.Open();

				dr = cmd.ExecuteReader();
				
				while (dr.Read())
				{
					// The format is client-description/start. For example, client "ClientA",
					// description "Call back" and a start time give "ClientA-Call back/" followed
					// by the start date in the current culture's format. A missing client or start
					// leaves that part empty, as in "-Call back/".
					arrNodes.Add(dr["CLIENTNAME"].ToString() + "-" + dr["TASKDESC"].ToString() + "/" + dr["STARTDATETIME"].ToString());
				}
				dr.Close();
				cmd.Dispose();

				Cursor.Current = Cursors.Default;

				return arrNodes;
			}

			catch (Exception pEX)
			{
				Cursor.Current = Cursors.Default;

				ErrorMsg = pEX.Message;
				Connection.Close();

				if (dr != null) dr.Close();
				cmd.Dispose();

				return null;

			}
		}

        /// <summary>
        /// Writes strYesNo to the History column of the row identified by ID inside a transaction,
        /// returning true after the commit. Any exception, not only SqlException, is caught: the
        /// full ex.ToString() text, including the stack trace, goes to strErrMsg, the transaction
        /// is rolled back and false is returned.
        /// </summary>
        public bool UpdateHistory(string strYesNo)
        {
            SqlCommand cmd = null;
            SqlTransaction tran = null;

            try
            {
                // An open Connection is closed and reopened, so the transaction always starts on a
                // freshly opened connection. Unlike the other write methods, this one leaves the
                // connection open when it returns.
                if (Connection.State == ConnectionState.Open) Connection.Close();
                Connection.Open();
                tran = Connection.BeginTransaction();

                cmd = new SqlCommand();
                cmd.Transaction = tran;
                cmd.Connection = Connection;
                cmd.CommandText = "UPDATE Task Set History = @History where ID = @ID";
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ID;
                cmd.Parameters.Add(new SqlParameter("@History", SqlDbType.VarChar));
                cmd.Parameters["@History"].Value = strYesNo;

                cmd.ExecuteNonQuery();
                // The parameters are cleared after execution. This does not affect the statement
                // that has already run inside the transaction.
                cmd.Parameters.Clear();
                tran.Commit();
                cmd.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                if (tran != null) tran.Rollback();
                if (cmd != null) cmd.Dispose();
                return false;
            }
        }
    }
}
