/*
 * Inserts rows into the TASK table through the class's shared Connection. One method builds a
 * public-holiday row from its arguments and fixed defaults; the other builds a task row with
 * recurrence details from properties the caller sets on the object beforehand. Both methods take
 * the same path: build an INSERT batch ending in SELECT @@IDENTITY, open the connection if it is
 * closed, run the batch in a local transaction with named, typed parameters, read the new key into
 * ID, and commit. On any exception they roll back, store the message in ErrorMsg, show the full
 * exception in a message box and return false. The finally block closes the connection and resets
 * the cursor on both outcomes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class DiaryData
    {
        #region DataObject Properties
        #endregion

        #region Method
        #region InsertPublicHoliday
        /// <summary>
        /// Writes one all-day row with TaskType "PHoliday" from the description, start, end and
        /// country arguments. It returns true after commit and false after any exception. On
        /// success the new row's key is left in ID. Null for strTaskDesc or strCountryDesc makes
        /// Trim throw inside the try, so that call rolls back and returns false rather than
        /// propagating.
        /// </summary>
        public bool InsertPublicHoliday(string strTaskDesc, DateTime dtStartTaskDate, DateTime dtEndTaskDate,string strCountryDesc)
        {
            // The wait cursor stays until the catch or finally block sets Cursors.Default back.
            Cursor.Current = Cursors.WaitCursor;
            // Column list and VALUES list are matched by position, so a column added here needs
            // its placeholder at the same position in the next line and a parameter added below.
            string strSQL = "INSERT INTO TASK (TaskType, StaffID, ClientID, JobID, SupplierID, AssignToID, CallTypeID, ContactID,ContactName, TaskDesc, StartDateTime, EndDateTime, TaskStatus, TaskPriority, Location, TaskRemind, RemindTime, TaskNotes, ContinuingTask, CreatedBy, CreatedOn,Status,SnoozeDateTime,SnoozeStatus,WipID,ActivityID,CostID,Amount,Unit,RateID,RateAmount,RefID,Frequency,Daily_Day,Weekly_No,Weekly_Week,Monthly_Day,Monthly_Month,Yearly_Month,Yearly_Day,StartDate,NoOfEntries,EndDate,NoEndDate,AllDay,OffSite,Attachment,HasAttachment,CountryDesc)  ";
            strSQL += "VALUES (@TaskType, @StaffID, @ClientID, @JobID, @SupplierID, @AssignToID, @CallTypeID, @ContactID,@ContactName, @TaskDesc, @StartDateTime, @EndDateTime, @TaskStatus, @TaskPriority, @Location, @TaskRemind, @RemindTime, @TaskNotes, @ContinuingTask, @CreatedBy, @CreatedOn,@Status,@SnoozeDateTime,@SnoozeStatus ,@WipID,@ActivityID,@CostID,@Amount,@Unit,@RateID,@RateAmount,@RefID,@Frequency,@Daily_Day,@Weekly_No,@Weekly_Week,@Monthly_Day,@Monthly_Month,@Yearly_Month,@Yearly_Day,@StartDate,@NoOfEntries,@EndDate,@NoEndDate,@AllDay,@OffSite,@Attachment,@HasAttachment,@CountryDesc)  ";
            // Appended to the same batch so the reader's single row holds the identity generated
            // by this INSERT in this session, read back below as column ID.
            strSQL +="SELECT @@IDENTITY AS ID";
            SqlDataReader myReader = null;
            SqlCommand insertCommand = null;
            SqlTransaction transaction = null;

            try
            {
                // The command and the transaction both use the class's Connection, so any other
                // open reader on that connection would block this insert.
                insertCommand = new SqlCommand(strSQL, Connection);
                // Only a closed connection is opened here. The finally block closes it in every
                // case, so a caller that had the connection open gets it back closed.
                if (Connection.State == ConnectionState.Closed)
                { this.Connection.Open(); }
                // Begun after the connection is open, since BeginTransaction requires an open
                // connection.
                transaction = Connection.BeginTransaction();
                // SqlClient refuses to execute a command without this assignment while its
                // connection has a pending local transaction.
                insertCommand.Transaction = transaction;

                #region Parameters
                // Parameters are bound by name, so their order here need not follow the VALUES
                // list. Every placeholder in the SQL must still have one, or SQL Server rejects
                // the batch for an undeclared variable.
                insertCommand.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));

                insertCommand.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));

                insertCommand.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
                insertCommand.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));

                insertCommand.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Daily_Day", SqlDbType.VarChar));

                insertCommand.Parameters.Add(new SqlParameter("@Weekly_No", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Weekly_Week", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Monthly_Day", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Monthly_Month", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Yearly_Month", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Yearly_Day", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@EndDate", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@NoEndDate", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));

                insertCommand.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.NText));
                insertCommand.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));

                insertCommand.Parameters.Add(new SqlParameter("@CountryDesc", SqlDbType.VarChar));
                #endregion


                // A holiday gets empty notes rather than NULL.
                insertCommand.Parameters["@TaskNotes"].Value = "";
                // Leading and trailing spaces are removed before storing; for example, " Easter
                // Monday " is saved as "Easter Monday".
                insertCommand.Parameters["@TaskDesc"].Value = strTaskDesc.Trim();

                // This fixed type marks the row as a public holiday, as opposed to the
                // property-driven TaskType used by InsertRecurrenceData.
                insertCommand.Parameters["@TaskType"].Value = "PHoliday";
                insertCommand.Parameters["@ContinuingTask"].Value = "No";

               
                    // A holiday is linked to no staff, client, job, supplier, assignee, call type
                    // or contact, so each of these keys is 0, not NULL.
                    insertCommand.Parameters["@StaffID"].Value = 0;
                    insertCommand.Parameters["@ClientID"].Value = 0;
                    insertCommand.Parameters["@JobID"].Value = 0;
                    insertCommand.Parameters["@SupplierID"].Value = 0;
                    insertCommand.Parameters["@AssignToID"].Value = 0;
                    insertCommand.Parameters["@CallTypeID"].Value = 0;
                    insertCommand.Parameters["@ContactID"].Value = 0;
                    insertCommand.Parameters["@ContactName"].Value = 0;

                    // Start and end are stored as passed; no check here that the end falls after
                    // the start.
                    insertCommand.Parameters["@StartDateTime"].Value = dtStartTaskDate;

                    insertCommand.Parameters["@EndDateTime"].Value = dtEndTaskDate;
                    insertCommand.Parameters["@TaskStatus"].Value = "";
                    insertCommand.Parameters["@TaskPriority"].Value = "";
                    insertCommand.Parameters["@Location"].Value = "";
                    // No reminder is set, and both reminder time columns are NULL to match.
                    insertCommand.Parameters["@TaskRemind"].Value = "No";
                    
                    insertCommand.Parameters["@RemindTime"].Value = System.DBNull.Value;
                    insertCommand.Parameters["@SnoozeDateTime"].Value = System.DBNull.Value;
               
                // Creator and creation time come from the logged-in UserID and the local clock of
                // the machine running this code, not the server's clock.
                insertCommand.Parameters["@CreatedBy"].Value = UserID;
                insertCommand.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                // Status "Yes" and SnoozeStatus "No" are written the same way by both insert
                // methods.
                insertCommand.Parameters["@Status"].Value = "Yes";
                insertCommand.Parameters["@SnoozeStatus"].Value = "No";
                
                    // Costing and reference fields are zeroed because a holiday carries no charge.
                    insertCommand.Parameters["@WipID"].Value = 0;
                    insertCommand.Parameters["@ActivityID"].Value = 0;
                    insertCommand.Parameters["@CostID"].Value = 0;
                    insertCommand.Parameters["@Amount"].Value = 0;
                    insertCommand.Parameters["@Unit"].Value = 0;
                    insertCommand.Parameters["@RateID"].Value = 0;
                    insertCommand.Parameters["@RateAmount"].Value = 0;
                    insertCommand.Parameters["@RefID"].Value = 0;

                    // The old-style recurrence columns are all empty or zero, and StartDate and
                    // EndDate are NULL, so the holiday row repeats on no pattern.
                    insertCommand.Parameters["@Frequency"].Value = "";
                    insertCommand.Parameters["@Daily_Day"].Value = "";
                    insertCommand.Parameters["@Weekly_No"].Value = 0;
                    insertCommand.Parameters["@Weekly_Week"].Value = "";
                    insertCommand.Parameters["@Monthly_Day"].Value = 0;
                    insertCommand.Parameters["@Monthly_Month"].Value = 0;
                    insertCommand.Parameters["@Yearly_Month"].Value = 0;
                    insertCommand.Parameters["@Yearly_Day"].Value = 0;
                    insertCommand.Parameters["@StartDate"].Value = System.DBNull.Value;
                    insertCommand.Parameters["@NoOfEntries"].Value = 0;
                    insertCommand.Parameters["@EndDate"].Value = System.DBNull.Value;
                    insertCommand.Parameters["@NoEndDate"].Value = "";
                    
                    // Every holiday row is all-day; the time part of the start and end values is
                    // still stored as given.
                    insertCommand.Parameters["@AllDay"].Value = "Yes";
                    // OffSite is not an argument; it comes from the object's current OffSite
                    // member, so the caller's earlier setting carries into the holiday row.
                    insertCommand.Parameters["@OffSite"].Value = OffSite;

                    insertCommand.Parameters["@Attachment"].Value = "";
                    insertCommand.Parameters["@HasAttachment"].Value = "";

                    // Trimmed like the description; it records which country's holiday the row is.
                    insertCommand.Parameters["@CountryDesc"].Value = strCountryDesc.Trim();

                // Runs the INSERT and the SELECT as one batch; the reader is positioned on the
                // SELECT's result.
                myReader = insertCommand.ExecuteReader();
                // If no row comes back, ID keeps whatever value it held before the call.
                if (myReader.Read()) ID = Convert.ToInt32(myReader["ID"]);
                // The reader is closed before Commit because SqlClient rejects further work on a
                // connection while a reader is open on it.
                myReader.Close();
                insertCommand.Dispose();
                // Only after this line is the new row durable; anything thrown earlier is rolled
                // back in the catch.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // The transaction is null when the failure came before BeginTransaction, for
                // example when opening the connection failed, so there is nothing to roll back.
                if (transaction != null) transaction.Rollback();
                // Callers can read ErrorMsg after a false return to get the short message without
                // the stack trace.
                ErrorMsg = ex.Message; //collect error message returned from SQL Server
                // The full exception text, stack included, is shown to the user from inside the
                // data method, so every failure is visible without any caller handling it.
                MessageBox.Show(ex.ToString());

                // Cleanup repeats here before the return, and the finally block still runs after
                // that return and does the same steps again.
                if (myReader != null) myReader.Close();
                Connection.Close();
                insertCommand.Dispose();
                if (transaction != null) transaction.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                // Runs on success and also after the catch's return, so the connection always ends
                // closed and the cursor always ends restored.
                if (myReader != null) myReader.Close();
                Connection.Close();
                insertCommand.Dispose();
                if (transaction != null) transaction.Dispose();
                Cursor.Current = Cursors.Default;
            }
            // Reached only when the try finished without an exception, which means the commit
            // succeeded.
            return true;
        }
        #endregion


         #region InsertRecurrenceData
        /// <summary>
        /// Writes one task row whose values come from the object's properties, including the
        /// recurrence pattern fields. The caller must set those properties before the call. It
        /// returns true after commit and false after any exception, and on success it leaves the
        /// new key in ID.
        /// </summary>
        public bool InsertRecurrenceData()
        {
            // Same cursor handling as the holiday insert: restored in the catch and finally
            // blocks.
            Cursor.Current = Cursors.WaitCursor;
            // This list differs from the holiday insert's list. It adds FolderID and a separate
            // set of pattern columns, from IsRecurrence through RecurrenceInfo, and has no
            // CountryDesc or the older Frequency/Daily/Weekly/Monthly/Yearly columns.
            string strSQL = "INSERT INTO TASK (TaskType, StaffID, ClientID, JobID, SupplierID, AssignToID, FolderID, CallTypeID, ContactID,ContactName, TaskDesc, StartDateTime, EndDateTime, TaskStatus, TaskPriority, Location,  TaskRemind, RemindTime, TaskNotes, ContinuingTask, CreatedBy, CreatedOn,Status,SnoozeDateTime,SnoozeStatus,WipID,ActivityID,CostID,Amount,Unit,RateID,RateAmount,RefID,IsRecurrence,RecID,RecAllDay,Type,EventType,DayNumber,DayOfWeekMask,Duration,EndTime,Instance,Periodicity,MonthOfYear,WeekOfMonth,WeekDays,NoEndDate,OccurrenceCount,PatternStartDate,PatternEndDate,StartTime,Range,AllDay,OffSite,Label,RecDescription,RecurrenceInfo,Attachment,HasAttachment)  ";
            strSQL += "VALUES (@TaskType, @StaffID, @ClientID, @JobID, @SupplierID, @AssignToID, @FolderID, @CallTypeID, @ContactID,@ContactName, @TaskDesc, @StartDateTime, @EndDateTime, @TaskStatus, @TaskPriority, @Location, @TaskRemind, @RemindTime, @TaskNotes, @ContinuingTask, @CreatedBy, @CreatedOn,@Status,@SnoozeDateTime,@SnoozeStatus ,@WipID,@ActivityID,@CostID,@Amount,@Unit,@RateID,@RateAmount,@RefID,@IsRecurrence,@RecID,@RecAllDay,@Type,@EventType,@DayNumber,@DayOfWeekMask,@Duration,@EndTime,@Instance,@Periodicity,@MonthOfYear,@WeekOfMonth,@WeekDays,@NoEndDate,@OccurrenceCount,@PatternStartDate,@PatternEndDate,@StartTime,@Range,@AllDay,@OffSite,@Label,@RecDescription,@RecurrenceInfo,@Attachment,@HasAttachment)  ";
            // Returns the key of the row just inserted as column ID in the same round trip.
            strSQL +="SELECT @@IDENTITY AS ID";
            SqlDataReader myReader = null;
            SqlCommand insertCommand = null;
            SqlTransaction transaction = null;

            try
            {
                // The shared connection is used, so it ends up closed by the finally block
                // whatever state it was in before.
                insertCommand = new SqlCommand(strSQL, Connection);
                if (Connection.State == ConnectionState.Closed)
                { this.Connection.Open(); }
                // The INSERT and the identity read run inside one local transaction, which is
                // committed only after ID has been read.
                transaction = Connection.BeginTransaction();
                // The assignment is required because the connection now has a pending transaction.
                insertCommand.Transaction = transaction;

                #region Parameters
                // Bound by name, so the order here need not follow the VALUES list. Every
                // placeholder in the VALUES list needs one entry.
                insertCommand.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));

                insertCommand.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
                insertCommand.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));

                insertCommand.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
                insertCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@IsRecurrence", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@RecID", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@RecAllDay", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Type", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@EventType", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@DayNumber", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@DayOfWeekMask", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Duration", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@EndTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@Instance", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@Periodicity", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@MonthOfYear", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@WeekOfMonth", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@WeekDays", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@NoEndDate", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@OccurrenceCount", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@PatternStartDate", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@PatternEndDate", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime));
                insertCommand.Parameters.Add(new SqlParameter("@Range", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@Label", SqlDbType.Int));
                insertCommand.Parameters.Add(new SqlParameter("@RecDescription", SqlDbType.VarChar));
                insertCommand.Parameters.Add(new SqlParameter("@RecurrenceInfo", SqlDbType.VarChar));
                
                insertCommand.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.NText));
                insertCommand.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));
                #endregion

                // Null notes are stored as database NULL, while any other value is trimmed first.
                // The holiday insert writes an empty string instead.
                if (TaskNotes == null)
                    insertCommand.Parameters["@TaskNotes"].Value = System.Convert.DBNull;
                else
                    insertCommand.Parameters["@TaskNotes"].Value = TaskNotes.Trim();

                // Handled the same way as the notes, so a missing description is stored as NULL
                // rather than causing an exception.
                if (TaskDesc == null)
                    insertCommand.Parameters["@TaskDesc"].Value = System.Convert.DBNull;
                else
                    insertCommand.Parameters["@TaskDesc"].Value = TaskDesc.Trim();

                // TaskType and ContinuingTask are stored exactly as set on the object, with no
                // default.
                insertCommand.Parameters["@TaskType"].Value = TaskType;

                insertCommand.Parameters["@ContinuingTask"].Value = ContinuingTask;

                // Each link key is copied from the matching property; the holiday insert zeroes
                // these same keys.
                insertCommand.Parameters["@StaffID"].Value = StaffID;
                insertCommand.Parameters["@ClientID"].Value = ClientID;
                insertCommand.Parameters["@JobID"].Value = JobID;
                insertCommand.Parameters["@SupplierID"].Value = SupplierID;
                insertCommand.Parameters["@AssignToID"].Value = AssignToID;
                insertCommand.Parameters["@FolderID"].Value = FolderID;
                insertCommand.Parameters["@CallTypeID"].Value = CallTypeID;
                insertCommand.Parameters["@ContactID"].Value = ContactID;
                // ContactName is written as is; it is not trimmed, unlike the notes and
                // description.
                insertCommand.Parameters["@ContactName"].Value = ContactName;

                // When IsBlankDate reports the value as blank, the column gets NULL instead of
                // that date. The same test guards each of the other date columns below.
                if (IsBlankDate(StartDateTime) == true)
                {insertCommand.Parameters["@StartDateTime"].Value = System.DBNull.Value;}
                else
                {insertCommand.Parameters["@StartDateTime"].Value = StartDateTime;}

                if (IsBlankDate(EndDateTime) == true)
                {insertCommand.Parameters["@EndDateTime"].Value = System.DBNull.Value;}
                else
                {insertCommand.Parameters["@EndDateTime"].Value = EndDateTime;}

                // Status, priority and location are copied unchanged from the properties.
                insertCommand.Parameters["@TaskStatus"].Value = TaskStatus;
                insertCommand.Parameters["@TaskPriority"].Value = TaskPriority;
                insertCommand.Parameters["@Location"].Value = Location;

                
                insertCommand.Parameters["@TaskRemind"].Value = TaskRemind;
                // The snooze time follows the reminder time. With a reminder set, both columns
                // hold RemindTime; with none, both are NULL.
                if (IsBlankDate(RemindTime) == true)
                {
                    insertCommand.Parameters["@RemindTime"].Value = System.DBNull.Value;
                    insertCommand.Parameters["@SnoozeDateTime"].Value = System.DBNull.Value;
                }
                else
                {
                    insertCommand.Parameters["@RemindTime"].Value = RemindTime;
                    insertCommand.Parameters["@SnoozeDateTime"].Value = RemindTime; 
                }
                
                // The audit fields and the fixed Status/SnoozeStatus values do not depend on any
                // property, except that the creator comes from UserID.
                insertCommand.Parameters["@CreatedBy"].Value = UserID;
                insertCommand.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                insertCommand.Parameters["@Status"].Value = "Yes";
                insertCommand.Parameters["@SnoozeStatus"].Value = "No";

                // The WipID column is fed from the WIPID property; the costing values are copied
                // unchanged.
                insertCommand.Parameters["@WipID"].Value = WIPID;
                insertCommand.Parameters["@ActivityID"].Value = ActivityID;
                insertCommand.Parameters["@CostID"].Value = CostID;
                insertCommand.Parameters["@Amount"].Value = Amount;
                insertCommand.Parameters["@Unit"].Value = Unit;
                insertCommand.Parameters["@RateID"].Value = RateID;
                insertCommand.Parameters["@RateAmount"].Value = RateAmount;
                insertCommand.Parameters["@RefID"].Value = RefID;
                // The recurrence flags are copied as set. RecID and RecAllDay are sent as VarChar.
                insertCommand.Parameters["@IsRecurrence"].Value = IsRecurrence;
                insertCommand.Parameters["@RecID"].Value = RecID;
                insertCommand.Parameters["@RecAllDay"].Value = RecAllDay;
                // Property and column names cross over here: the RecurrenceType property goes to
                // the Type column, and the Type property goes to EventType. Keep this pairing when
                // changing either side.
                insertCommand.Parameters["@Type"].Value = RecurrenceType;
                insertCommand.Parameters["@EventType"].Value = Type;
                // DayOfMonth fills DayNumber and DayOfWeekMask is copied unchanged; Duration is
                // sent as VarChar.
                insertCommand.Parameters["@DayNumber"].Value = DayOfMonth;
                insertCommand.Parameters["@DayOfWeekMask"].Value = DayOfWeekMask;
                insertCommand.Parameters["@Duration"].Value = Duration;
                // RecEndTime, not EndDateTime, is what fills the EndTime column, and a blank value
                // becomes NULL.
                if (IsBlankDate(RecEndTime) == true)
                { insertCommand.Parameters["@EndTime"].Value = System.DBNull.Value; }
                else
                { insertCommand.Parameters["@EndTime"].Value = RecEndTime; }
                insertCommand.Parameters["@Instance"].Value = Instance;
                // Renamed mappings: Interval feeds Periodicity, WeekOfMonths feeds WeekOfMonth,
                // and Occurrences feeds OccurrenceCount.
                insertCommand.Parameters["@Periodicity"].Value = Interval;
                insertCommand.Parameters["@MonthOfYear"].Value = MonthOfYear;
                insertCommand.Parameters["@WeekOfMonth"].Value = WeekOfMonths;
                insertCommand.Parameters["@WeekDays"].Value = WeekDays;
                insertCommand.Parameters["@NoEndDate"].Value = NoEndDate;
                insertCommand.Parameters["@OccurrenceCount"].Value = Occurrences;
                // The pattern's start and end dates each become NULL when blank. A blank end date
                // leaves the pattern with no stored end.
                if (IsBlankDate(PatternStartDate) == true)
                {insertCommand.Parameters["@PatternStartDate"].Value = System.DBNull.Value;}
                else
                {insertCommand.Parameters["@PatternStartDate"].Value = PatternStartDate;}

                if (IsBlankDate(PatternEndDate) == true)
                {insertCommand.Parameters["@PatternEndDate"].Value = System.DBNull.Value;}
                else
                {insertCommand.Parameters["@PatternEndDate"].Value = PatternEndDate;}

                // RecStartTime fills the StartTime column; the task's own StartDateTime is stored
                // separately above.
                if (IsBlankDate(RecStartTime) == true)
                {insertCommand.Parameters["@StartTime"].Value = System.DBNull.Value;}
                else
                {insertCommand.Parameters["@StartTime"].Value = RecStartTime;}

                
                // Range, Label, RecDescription and RecurrenceInfo are copied as set, with no
                // trimming or null handling.
                insertCommand.Parameters["@Range"].Value = Range;
                insertCommand.Parameters["@Label"].Value = Label;
                insertCommand.Parameters["@RecDescription"].Value = RecDescription;
                insertCommand.Parameters["@RecurrenceInfo"].Value = RecurrenceInfo;
                // AllDay comes from the property here, whereas the holiday insert always writes
                // "Yes".
                insertCommand.Parameters["@AllDay"].Value = AllDay;
                insertCommand.Parameters["@OffSite"].Value = OffSite;
                // The Attachments property feeds the Attachment column, sent as NText;
                // HasAttachment is passed unchanged.
                insertCommand.Parameters["@Attachment"].Value = Attachments;
                insertCommand.Parameters["@HasAttachment"].Value = HasAttachment;
                

                // Runs the INSERT and the SELECT together; the only row read is the identity
                // result.
                myReader = insertCommand.ExecuteReader();
                // On a successful read, ID holds the new TASK key; otherwise ID is left unchanged.
                if (myReader.Read()) ID = Convert.ToInt32(myReader["ID"]);
                // The reader must be closed before Commit, since the connection accepts no other
                // work while it is open.
                myReader.Close();
                insertCommand.Dispose();
                // The row becomes permanent only here; an exception in any step before this is
                // undone by the rollback in the catch.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // Skipped when the connection could not be opened, because the transaction was
                // never begun.
                if (transaction != null) transaction.Rollback();
                // ErrorMsg keeps the short message for the caller, while the dialog below shows
                // the full exception.
                ErrorMsg = ex.Message; //collect error message returned from SQL Server
                // The user sees the error from inside this method, so a false return means the
                // dialog has already been shown.
                MessageBox.Show(ex.ToString());

                // These cleanup steps run here and again in the finally block after this return.
                if (myReader != null) myReader.Close();
                Connection.Close();
                insertCommand.Dispose();
                if (transaction != null) transaction.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                // Ensures the connection is closed and the cursor restored whether the method
                // commits or fails.
                if (myReader != null) myReader.Close();
                Connection.Close();
                insertCommand.Dispose();
                if (transaction != null) transaction.Dispose();
                Cursor.Current = Cursors.Default;
            }
            // True means the commit ran; ID then holds the key of the new row.
            return true;
        }
        #endregion
        #endregion
    }
}
