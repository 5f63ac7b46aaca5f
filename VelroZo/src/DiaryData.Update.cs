/*
 * Writes the current values of this object's task properties back to one TASK row, chosen by ID,
 * as a parameterised UPDATE that runs inside its own transaction on the shared Connection. Both
 * overloads build the SQL text first, then add one typed parameter for each placeholder, then fill
 * the values and execute. The column set grows with the inputs: a non-zero record count adds the
 * recurrence columns, and a changed reminder time adds the snooze columns. On a SqlException the
 * transaction is rolled back, ErrorMsg gets the message and false is returned. The finally blocks
 * always close the Connection and restore the default cursor.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
namespace VelroZo
{
    public partial class DiaryData
    {
     /// <summary>
     /// Updates the task with recurrence columns when intRecCount is non-zero, and without them
     /// when it is zero. dtOldRemindTime is the reminder time the caller had before editing; it is
     /// compared with RemindTime to decide whether the snooze state is reset. Returns true once the
     /// commit succeeds, including when no row has the given ID, because the affected-row count is
     /// not checked.
     /// </summary>
     public bool UpdateData(DateTime dtOldRemindTime, int intRecCount)
     {
         // The wait cursor stays up for the whole database round trip and is reset in the finally
         // block on every exit path, including a returned false.
         Cursor.Current = Cursors.WaitCursor;
         string strInstr = "";

         // Any non-zero count selects the longer statement, so negative values count as well. For
         // example, intRecCount = 3 writes RefID, Frequency and the other recurrence columns,
         // while 0 leaves those columns as they are in the row.
         if (intRecCount != 0)
         {
             // The text ends right after ApprovedBy with no trailing comma. This lets the optional
             // snooze clause add its own leading comma and keeps the SET list valid whether or not
             // that clause is added.
             strInstr = "UPDATE TASK SET TaskType = @TaskType, StaffID = @StaffID, ClientID = @ClientID, JobID = @JobID, SupplierID = @SupplierID, AssignToID = @AssignToID, FolderID = @FolderID, CallTypeID = @CallTypeID, ContactID = @ContactID, ContactName = @ContactName,TaskDesc = @TaskDesc, StartDateTime = @StartDateTime, EndDateTime = @EndDateTime, TaskStatus = @TaskStatus, TaskPriority = @TaskPriority, Location = @Location, TaskRemind = @TaskRemind, RemindTime = @RemindTime, TaskNotes = @TaskNotes, ContinuingTask = @ContinuingTask, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, Status = @Status , WipID=@WipID, ActivityID=@ActivityID, CostID=@CostID, Amount=@Amount, Unit=@Unit, RateID=@RateID, RateAmount=@RateAmount,AllDay=@AllDay,OffSite=@OffSite, RefID = @RefID, Frequency = @Frequency, Daily_Day = @Daily_Day, Weekly_No = @Weekly_No, Weekly_Week = @Weekly_Week, Monthly_Day=@Monthly_Day,Monthly_Month=@Monthly_Month,Yearly_Month=@Yearly_Month,Yearly_Day=@Yearly_Day,StartDate=@StartDate,NoOfEntries=@NoOfEntries,EndDate=@EndDate,NoEndDate=@NoEndDate,Attachment = @Attachment,HasAttachment = @HasAttachment,Approved=@Approved,ApprovedBy=@ApprovedBy";
         }
         else
         {
             // Same SET list as the recurrence form, minus RefID through NoEndDate. Every
             // placeholder here must get a matching parameter further down, or SQL Server rejects
             // the statement for an undeclared variable.
             strInstr = "UPDATE TASK SET TaskType = @TaskType, StaffID = @StaffID, ClientID = @ClientID, JobID = @JobID, SupplierID = @SupplierID, AssignToID = @AssignToID, FolderID = @FolderID, CallTypeID = @CallTypeID, ContactID = @ContactID, ContactName = @ContactName,TaskDesc = @TaskDesc, StartDateTime = @StartDateTime, EndDateTime = @EndDateTime, TaskStatus = @TaskStatus, TaskPriority = @TaskPriority, Location = @Location, TaskRemind = @TaskRemind, RemindTime = @RemindTime, TaskNotes = @TaskNotes, ContinuingTask = @ContinuingTask, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, Status = @Status , WipID=@WipID, ActivityID=@ActivityID, CostID=@CostID, Amount=@Amount, Unit=@Unit, RateID=@RateID, RateAmount=@RateAmount,AllDay=@AllDay,OffSite=@OffSite,Attachment = @Attachment,HasAttachment = @HasAttachment,Approved=@Approved,ApprovedBy=@ApprovedBy ";
         }

         // DateTime inequality compares ticks, so a change of even one second counts. For example,
         // an old value of 09:00 and a new value of 09:30 add the two snooze columns, while an
         // unchanged 09:00 leaves the row's snooze state untouched.
         if (dtOldRemindTime != RemindTime)
         {
             strInstr = strInstr + ",SnoozeDateTime = @SnoozeDateTime,SnoozeStatus = @SnoozeStatus ";
         }

         // The WHERE clause starts with a space so it cannot run into the last SET item, whichever
         // branches were taken above.
         strInstr = strInstr + " WHERE ID = @ID";

         // Both variables are declared outside the try so the catch and finally blocks can reach
         // them. sqlTrans stays null if opening the connection or beginning the transaction fails.
         SqlCommand Command = null;
         SqlTransaction sqlTrans = null;
         try
         {
             Command = new SqlCommand(strInstr, Connection);
             // The connection is opened only when it is closed, but the finally block closes it
             // unconditionally. A caller that had it open beforehand will find it closed after
             // this call.
             if (Connection.State == ConnectionState.Closed)
             {
                 Connection.Open();
             }
             // A command on a connection with a pending local transaction must have its
             // Transaction property set, so the assignment on the next line is required before
             // ExecuteNonQuery.
             sqlTrans = Connection.BeginTransaction();
             Command.Transaction = sqlTrans;

             // Parameters are bound by name, so the order in which they are added does not matter;
             // @ID sits in the middle of this list and still matches the WHERE clause. The VarChar
             // parameters have no declared size, so SqlClient derives one from each value.
             Command.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
             // NText carries the notes as Unicode text, unlike the VarChar columns around it.
             Command.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
             Command.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Approved", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@ApprovedBy", SqlDbType.Int));


             // This must use the same test as the SQL text above. If the two checks disagreed, the
             // statement would either reference parameters that were never declared or carry extra
             // unused ones.
             if (intRecCount != 0)
             {
                 Command.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                 Command.Parameters.Add(new SqlParameter("@Daily_Day", SqlDbType.VarChar));
                 Command.Parameters.Add(new SqlParameter("@Weekly_No", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@Weekly_Week", SqlDbType.VarChar));
                 Command.Parameters.Add(new SqlParameter("@Monthly_Day", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@Monthly_Month", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@Yearly_Month", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@Yearly_Day", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
                 Command.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                 Command.Parameters.Add(new SqlParameter("@EndDate", SqlDbType.DateTime));
                 Command.Parameters.Add(new SqlParameter("@NoEndDate", SqlDbType.VarChar));
             }

             // Mirrors the snooze clause condition on the SQL text. Both checks read RemindTime,
             // so the property must not change between building the SQL and reaching this point.
             if (dtOldRemindTime != RemindTime)
             {
                 Command.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
                 Command.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
             }


             // Trim is called on TaskType, so a null TaskType throws NullReferenceException. That
             // is not a SqlException, so it escapes the catch and reaches the caller after the
             // finally block runs.
             Command.Parameters["@TaskType"].Value = TaskType.Trim();
             Command.Parameters["@StaffID"].Value = StaffID;
             Command.Parameters["@ClientID"].Value = ClientID;
             Command.Parameters["@JobID"].Value = JobID;
             Command.Parameters["@SupplierID"].Value = SupplierID;
             Command.Parameters["@AssignToID"].Value = AssignToID;
             Command.Parameters["@FolderID"].Value = FolderID;
             Command.Parameters["@CallTypeID"].Value = CallTypeID;
             Command.Parameters["@ContactID"].Value = ContactID;
             Command.Parameters["@ContactName"].Value = ContactName;
             Command.Parameters["@TaskDesc"].Value = TaskDesc;
             // A start time that IsBlankDate reports as blank is stored as NULL rather than as a
             // sentinel date, and the end and reminder times follow the same rule.
             if (IsBlankDate(StartDateTime))
             {
                 Command.Parameters["@StartDateTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@StartDateTime"].Value = StartDateTime;
             }
             if (IsBlankDate(EndDateTime))
             {
                 Command.Parameters["@EndDateTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@EndDateTime"].Value = EndDateTime;
             }
             Command.Parameters["@TaskStatus"].Value = TaskStatus;
             Command.Parameters["@TaskPriority"].Value = TaskPriority;
             Command.Parameters["@Location"].Value = Location;
             Command.Parameters["@TaskRemind"].Value = TaskRemind;
             if (IsBlankDate(RemindTime))
             {
                 Command.Parameters["@RemindTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@RemindTime"].Value = RemindTime;
             }
             // The reminder is re-armed by setting the snooze time to the new reminder time (NULL
             // when the reminder is blank) and clearing the snooze flag.
             if (dtOldRemindTime != RemindTime)
             {
                 // The new snooze time copies RemindTime, so changing the reminder from 09:00 to
                 // 10:00 stores SnoozeDateTime 10:00 and SnoozeStatus "No". Clearing the reminder
                 // stores NULL instead.
                 if (IsBlankDate(RemindTime))
                     Command.Parameters["@SnoozeDateTime"].Value = DBNull.Value;
                 else
                     Command.Parameters["@SnoozeDateTime"].Value = RemindTime;
                 Command.Parameters["@SnoozeStatus"].Value = "No";
             }
             Command.Parameters["@TaskNotes"].Value = TaskNotes;
             Command.Parameters["@ContinuingTask"].Value = ContinuingTask;
             // The audit columns come from UserID and the local clock on the client at the moment
             // the parameters are filled, not from the database server's time.
             Command.Parameters["@LastChangedBy"].Value = UserID;
             Command.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
             // Status is written as "Yes" on every update, whatever value the row held before.
             Command.Parameters["@Status"].Value = "Yes";
             // ID decides which row is changed; an ID that matches no row still lets the commit
             // run and the method return true.
             Command.Parameters["@ID"].Value = ID;
             Command.Parameters["@WipID"].Value = WIPID;
             Command.Parameters["@ActivityID"].Value = ActivityID;
             Command.Parameters["@CostID"].Value = CostID;
             Command.Parameters["@Amount"].Value = Amount;
             Command.Parameters["@Unit"].Value = Unit;
             Command.Parameters["@RateID"].Value = RateID;
             Command.Parameters["@RateAmount"].Value = RateAmount;
             // The parameter @Attachment takes its value from the Attachments property; only the
             // parameter name matches the column.
             Command.Parameters["@Attachment"].Value = Attachments;
             Command.Parameters["@HasAttachment"].Value = HasAttachment;
             Command.Parameters["@Approved"].Value = Approved;
             Command.Parameters["@ApprovedBy"].Value = ApprovedBy;

             if (intRecCount != 0)
             {
                 Command.Parameters["@RefID"].Value = RefID;
                 Command.Parameters["@Frequency"].Value = Frequency;
                 Command.Parameters["@Daily_Day"].Value = DailyDay;
                 Command.Parameters["@Weekly_No"].Value = WeekNo;
                 Command.Parameters["@Weekly_Week"].Value = WeeklyWeek;
                 Command.Parameters["@Monthly_Day"].Value = MonthDay;
                 Command.Parameters["@Monthly_Month"].Value = MonthlyMonth;
                 Command.Parameters["@Yearly_Month"].Value = YearlyMonth;
                 Command.Parameters["@Yearly_Day"].Value = YearlyDay;
                 // Convert.ToDateTime(null) yields DateTime.MinValue, so a FromDate left at its
                 // default is stored as NULL, and any other value is written as given. ToDate
                 // follows the same rule below.
                 if (FromDate == Convert.ToDateTime(null))
                 {
                     Command.Parameters["@StartDate"].Value = DBNull.Value;
                 }
                 else
                 {
                     Command.Parameters["@StartDate"].Value = FromDate;
                 }
                 // NoOfEntries is written as it stands and is not checked against EndDate or
                 // NoEndDate here.
                 Command.Parameters["@NoOfEntries"].Value = NoOfEntries;
                 if (ToDate == Convert.ToDateTime(null))
                 {
                     Command.Parameters["@EndDate"].Value = DBNull.Value;
                 }
                 else
                 {
                     Command.Parameters["@EndDate"].Value = ToDate;
                 }
                 Command.Parameters["@NoEndDate"].Value = NoEndDate;
             }
             // AllDay and OffSite are set after the recurrence block; since binding is by name,
             // this placement has no effect on the statement.
             Command.Parameters["@AllDay"].Value = AllDay;
             Command.Parameters["@OffSite"].Value = OffSite;
             // The UPDATE runs inside the transaction, and its rows-affected result is discarded.
             Command.ExecuteNonQuery();
             // Commit happens only after a successful execute. If Commit itself throws a
             // SqlException, the catch below attempts a rollback.
             sqlTrans.Commit();
             return true;
         }
         catch (SqlException SQLExc)
         {
             // Rollback is attempted only when BeginTransaction got far enough to assign sqlTrans.
             // A failure while opening the connection leaves it null, and only the message is
             // recorded.
             if (sqlTrans != null)
             {
                 sqlTrans.Rollback();
             }
             // ErrorMsg holds only the message of the SqlException; callers read it after a false
             // return. Nothing here clears it on success.
             ErrorMsg = SQLExc.Message;
             return false;
         }
         finally
         {
             // Closing in finally runs on success, on a caught SqlException and on any other
             // exception on its way up to the caller.
             Connection.Close();
             // Command was assigned on the first line of the try, so it is non-null here unless
             // the SqlCommand constructor itself threw.
             Command.Dispose();
             if (sqlTrans != null)
             {
                 // The transaction is disposed after the connection is closed, whether it was
                 // committed or rolled back.
                 sqlTrans.Dispose();
             }
             Cursor.Current = Cursors.Default;
         }
     }
     /// <summary>
     /// Same update as the recurrence overload called with a record count of zero: the recurrence
     /// columns are never written, and the snooze columns are reset only when the reminder time
     /// changed from dtOldRemindTime.
     /// </summary>
     public bool UpdateData(DateTime dtOldRemindTime)
     {
         // As in the other overload, the finally block restores the default cursor on every path.
         Cursor.Current = Cursors.WaitCursor;
         string strInstr = "";

           //Update
             strInstr = "UPDATE TASK SET TaskType = @TaskType, StaffID = @StaffID, ClientID = @ClientID, JobID = @JobID, SupplierID = @SupplierID, AssignToID = @AssignToID, FolderID = @FolderID, CallTypeID = @CallTypeID, ContactID = @ContactID, ContactName = @ContactName,TaskDesc = @TaskDesc, StartDateTime = @StartDateTime, EndDateTime = @EndDateTime, TaskStatus = @TaskStatus, TaskPriority = @TaskPriority, Location = @Location, TaskRemind = @TaskRemind, RemindTime = @RemindTime, TaskNotes = @TaskNotes, ContinuingTask = @ContinuingTask, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, Status = @Status , WipID=@WipID, ActivityID=@ActivityID, CostID=@CostID, Amount=@Amount, Unit=@Unit, RateID=@RateID, RateAmount=@RateAmount,AllDay=@AllDay,OffSite=@OffSite,Attachment=@Attachment,HasAttachment=@HasAttachment,Approved=@Approved,ApprovedBy=@ApprovedBy ";

         // Same test as in the other overload. Comparing 14:00 with 14:15 adds ",SnoozeDateTime =
         // @SnoozeDateTime,SnoozeStatus = @SnoozeStatus" before the WHERE clause.
         if (dtOldRemindTime != RemindTime)
         {
             strInstr = strInstr + ",SnoozeDateTime = @SnoozeDateTime,SnoozeStatus = @SnoozeStatus ";
         }

         // The SET text above ends with a space, so the extra space here only doubles the gap and
         // has no effect on the statement.
         strInstr = strInstr + " WHERE ID = @ID";

         SqlCommand Command = null;
         SqlTransaction sqlTrans = null;
         try
         {
             // The command is created before the connection state is checked; the statement text
             // and the connection are both fixed at this point.
             Command = new SqlCommand(strInstr, Connection);
             if (Connection.State == ConnectionState.Closed)
             {
                 Connection.Open();
             }
             // Each call runs in its own transaction, so it cannot be combined with other updates
             // in one unit of work through this method.
             sqlTrans = Connection.BeginTransaction();
             Command.Transaction = sqlTrans;

             // The placeholders for this overload are exactly the ones in the shorter SET list
             // plus @ID. Adding a column to the SQL text needs a matching parameter here and a
             // value below.
             Command.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
             Command.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
             Command.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
             Command.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
             Command.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@Approved", SqlDbType.VarChar));
             Command.Parameters.Add(new SqlParameter("@ApprovedBy", SqlDbType.Int));
             // Must match the condition that appended the snooze clause, so the two snooze
             // placeholders get declared parameters.
             if (dtOldRemindTime != RemindTime)
             {
                 Command.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
                 Command.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
             }


             // A null TaskType throws here, and that exception is not caught by the SqlException
             // handler.
             Command.Parameters["@TaskType"].Value = TaskType.Trim();
             Command.Parameters["@StaffID"].Value = StaffID;
             Command.Parameters["@ClientID"].Value = ClientID;
             Command.Parameters["@JobID"].Value = JobID;
             Command.Parameters["@SupplierID"].Value = SupplierID;
             Command.Parameters["@AssignToID"].Value = AssignToID;
             Command.Parameters["@FolderID"].Value = FolderID;
             Command.Parameters["@CallTypeID"].Value = CallTypeID;
             Command.Parameters["@ContactID"].Value = ContactID;
             Command.Parameters["@ContactName"].Value = ContactName;
             Command.Parameters["@TaskDesc"].Value = TaskDesc;
             // Blank start, end and reminder times become NULL in the row, judged by IsBlankDate
             // as in the other overload.
             if (IsBlankDate(StartDateTime))
             {
                 Command.Parameters["@StartDateTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@StartDateTime"].Value = StartDateTime;
             }
             if (IsBlankDate(EndDateTime))
             {
                 Command.Parameters["@EndDateTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@EndDateTime"].Value = EndDateTime;
             }
             Command.Parameters["@TaskStatus"].Value = TaskStatus;
             Command.Parameters["@TaskPriority"].Value = TaskPriority;
             Command.Parameters["@Location"].Value = Location;
             Command.Parameters["@TaskRemind"].Value = TaskRemind;
             if (IsBlankDate(RemindTime))
             {
                 Command.Parameters["@RemindTime"].Value = DBNull.Value;
             }
             else
             {
                 Command.Parameters["@RemindTime"].Value = RemindTime;
             }
             // Resets the snooze state to the new reminder: a blank RemindTime stores NULL, and
             // any other value becomes the snooze time with the flag set to "No".
             if (dtOldRemindTime != RemindTime)
             {
                 if (IsBlankDate(RemindTime))
                     Command.Parameters["@SnoozeDateTime"].Value = DBNull.Value;
                 else
                     Command.Parameters["@SnoozeDateTime"].Value = RemindTime;

                 Command.Parameters["@SnoozeStatus"].Value = "No";
             }
             Command.Parameters["@TaskNotes"].Value = TaskNotes;
             Command.Parameters["@ContinuingTask"].Value = ContinuingTask;
             // LastChangedBy and LastChangedOn are filled from UserID and the client's local clock
             // at this moment.
             Command.Parameters["@LastChangedBy"].Value = UserID;
             Command.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
             // Status is forced to "Yes", and ID picks the row to update.
             Command.Parameters["@Status"].Value = "Yes";
             Command.Parameters["@ID"].Value = ID;
             Command.Parameters["@WipID"].Value = WIPID;
             Command.Parameters["@ActivityID"].Value = ActivityID;
             Command.Parameters["@CostID"].Value = CostID;
             Command.Parameters["@Amount"].Value = Amount;
             Command.Parameters["@Unit"].Value = Unit;
             Command.Parameters["@RateID"].Value = RateID;
             Command.Parameters["@RateAmount"].Value = RateAmount;
             Command.Parameters["@AllDay"].Value = AllDay;
             Command.Parameters["@OffSite"].Value = OffSite;
             Command.Parameters["@Attachment"].Value = Attachments;
             Command.Parameters["@HasAttachment"].Value = HasAttachment;
             Command.Parameters["@Approved"].Value = Approved;
             Command.Parameters["@ApprovedBy"].Value = ApprovedBy;
             // The affected-row count is ignored, so a missing row is not reported as a failure.
             Command.ExecuteNonQuery();
             // The transaction is committed only after the execute succeeds; true is returned only
             // after the commit.
             sqlTrans.Commit();
             return true;
         }
         catch (SqlException SQLExc)
         {
             // sqlTrans is null when the failure came before BeginTransaction, and then there is
             // nothing to roll back.
             if (sqlTrans != null)
             {
                 sqlTrans.Rollback();
             }
             // The SqlException message is kept in ErrorMsg for the caller, and false tells it to
             // look there.
             ErrorMsg = SQLExc.Message;
             return false;
         }
         finally
         {
             // The connection is closed on every exit, even if it was already open when the method
             // was called.
             Connection.Close();
             Command.Dispose();
             if (sqlTrans != null)
             {
                 sqlTrans.Dispose();
             }
             // Restores the cursor that was set to the wait cursor at entry; this is the last step
             // on all exit paths.
             Cursor.Current = Cursors.Default;
         }
      }
    }
}
