/*
 * Reads and updates task diary rows in SQL Server for a WinForms client: marking tasks completed,
 * clearing expired snoozes, loading recurrence and reference data, resolving supplier and client
 * names, and writing back a task edited in Outlook. Every method works on the class's shared
 * Connection, opening it only when needed, and the writes run their single statement inside a
 * transaction. Most methods take their inputs from fields set beforehand, such as ID, OriginalID,
 * intSupplierID and the task properties, and write results back into fields such as intRefID,
 * intClientID and the recurrence values. Failures are mostly reported by setting ErrorMsg and
 * returning false, 0 or an empty string, so callers check ErrorMsg rather than catch exceptions.
 * SaveRefID and SelectRefID form a pair: the first stores a row's own ID as its RefID, and the
 * second reads RefID back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class DiaryData
    {
        //To Make a task Complete 
        // Update command.
        public bool MakeComplete(int intTskID, int intStfID)
        {

            SqlCommand cmdSave = null;
            SqlTransaction trnSave = null;

            // Only the status and audit columns change; snooze, reminder and history columns keep
            // their values.
            String strSQLSave = "UPDATE TASK Set TaskStatus = 'Completed', LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID";

            try
            {

                cmdSave = new SqlCommand(strSQLSave, this.Connection);

                // An already open connection is reused, but the finally block closes it anyway, so
                // the caller never gets it back open.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                // The transaction lets the catch roll back the single UPDATE if it fails before
                // Commit.
                trnSave = this.Connection.BeginTransaction();
                cmdSave.Transaction = trnSave;


                cmdSave.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmdSave.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));


                cmdSave.Parameters["@ID"].Value = intTskID;

                cmdSave.Parameters["@LastChangedBy"].Value = intStfID;
                // LastChangedOn takes the client machine's clock, while the snooze queries in this
                // class compare against the server's GetDate().
                cmdSave.Parameters["@LastChangedOn"].Value = DateTime.Now;

                cmdSave.ExecuteNonQuery();

                trnSave.Commit();

            }
            catch (SqlException SQex)
            {
                // If Open itself throws, trnSave is still null, so rollback and dispose are
                // skipped. Only SqlException is handled here; any other exception passes to the
                // caller after the finally block runs.
                if (trnSave != null) trnSave.Rollback();
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                // The finally block still runs after this return, so Close and Dispose are called
                // a second time; both accept repeated calls.
                return false;
            }
            finally
            {
                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
            }

            return true;

        }

        // To Make a Task completed and Send to History
        // Update command.
        public bool MakeCompleteAndSendToHistory(int intTskID, int intStfID)
        {

            SqlCommand cmdSave = null;
            SqlTransaction trnSave = null;

            String strSQLSave = "UPDATE TASK Set TaskStatus = 'Completed', History = 'Yes', LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID";

            try
            {

                cmdSave = new SqlCommand(strSQLSave, this.Connection);

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                trnSave = this.Connection.BeginTransaction();
                cmdSave.Transaction = trnSave;


                cmdSave.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                cmdSave.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));


                cmdSave.Parameters["@ID"].Value = intTskID;

                cmdSave.Parameters["@LastChangedBy"].Value = intStfID;
                cmdSave.Parameters["@LastChangedOn"].Value = DateTime.Now;

                cmdSave.ExecuteNonQuery();

                trnSave.Commit();

            }
            catch (SqlException SQex)
            {
                if (trnSave != null) trnSave.Rollback();
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                return false;
            }
            finally
            {
                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
            }

            return true;

        }

        // This is used to Update the SnoozeStatus
        public void UpdateSnoozeStatus()
        {
            // Works in two passes on Task: first it collects the IDs of snoozed rows whose snooze
            // time has passed, then it resets them all with one UPDATE.
            string strSQL = "";
            string strIDs = "";
            // GetDate() is the server's clock; rows with a NULL SnoozeDateTime never match,
            // because comparing NULL with a date is not true.
            strSQL = "select ID from task where SnoozeStatus=@SnoozeStatus and SnoozeDateTime<GetDate() ";
            SqlCommand cmd = new SqlCommand(strSQL, this.Connection);

            cmd.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));

            cmd.Parameters["@SnoozeStatus"].Value = "Yes";
            SqlDataReader sqlReader = null;
            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                sqlReader = cmd.ExecuteReader();

                while (sqlReader.Read())
                {
                    strIDs = strIDs + sqlReader["ID"].ToString() + ",";
                }

                // The reader has to be closed before the same connection can run the UPDATE,
                // because it cannot serve a second command while a reader is open on it.
                sqlReader.Close();

                if (strIDs != "")
                {
                    // The loop leaves a trailing comma, e.g. rows 4, 9 and 12 give "4,9,12,", and
                    // this trims it to "4,9,12" for the IN list.
                    strIDs = strIDs.Remove(strIDs.Length - 1, 1);

                    // The list holds only values read back from the ID column, and the command
                    // object is reused, so its earlier @SnoozeStatus parameter stays in the
                    // collection beside @SStatus.
                    strSQL = "UPDATE Task set SnoozeStatus=@SStatus where ID in (" + strIDs + ") ";
                    cmd.CommandText = strSQL;

                    cmd.Parameters.Add(new SqlParameter("@SStatus", SqlDbType.VarChar));
                    cmd.Parameters["@SStatus"].Value = "No";
                    cmd.ExecuteNonQuery();

                }
            }
            catch (Exception Ex)
            {
                // Any exception ends up here. The method returns nothing, so ErrorMsg is the only
                // sign of failure, and a successful run leaves ErrorMsg as it was.
                Cursor.Current = Cursors.Default;
                ErrorMsg = Ex.Message;

                this.Connection.Close();
                if (sqlReader != null) sqlReader.Close();
                cmd.Dispose();
            }
        }
        // This is used to Update the SnoozeStatus
        public void UpdateSnoozeStatusForMultiple()
        {
            string strSQL = "";
            string strIDs = "";
            // This clears the snooze on taskdetail rows whose TaskID and StaffID pair matches a
            // row with SnoozeStatus 'Yes' and a SnoozeDateTime before the server time.
            strSQL = "update taskdetail set snoozestatus='No' where exists (select 1 from taskdetail t2 where t2.taskid = taskdetail.taskid and t2.StaffID = taskdetail.StaffID and t2.SnoozeStatus='Yes' and t2.SnoozeDateTime<GetDate() )";

            // Unlike UpdateSnoozeStatus, this works on taskdetail in one set-based statement and
            // resets every row of a matching task and staff pair. For example, if task 7 with
            // staff 3 has two rows and only one is expired with 'Yes', both rows become 'No'.
            SqlCommand cmd = new SqlCommand(strSQL, this.Connection);

            cmd.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));

            cmd.Parameters["@SnoozeStatus"].Value = "Yes";
            SqlDataReader sqlReader = null;
            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                // ExecuteReader runs the UPDATE even though it returns no rows; closing the reader
                // straight away finishes the call, and the affected-row count is not reported.
                sqlReader = cmd.ExecuteReader();
                sqlReader.Close();
            }
            catch (Exception Ex)
            {
                // Failures are reported as in UpdateSnoozeStatus, through ErrorMsg only.
                Cursor.Current = Cursors.Default;
                ErrorMsg = Ex.Message;

                this.Connection.Close();
                if (sqlReader != null) sqlReader.Close();
                cmd.Dispose();
            }
        }

        // To Get the MAX ID
        public int MaxID()
        {
            // Returns the highest Task ID, or 0 when the query fails.
            int Id = 0;
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = this.Connection;
                if (!(this.Connection.State == ConnectionState.Open))
                    this.Connection.Open();
                // An aggregate with no GROUP BY always returns exactly one row, so Read succeeds
                // even on an empty table. MID is NULL then, Convert.ToInt32 throws
                // InvalidCastException on DBNull, and the catch returns 0.
                String strSQL = "select Max(T.ID)as MID from Task T ";
                cmd.CommandText = strSQL;

                SqlDataReader orDataReader = cmd.ExecuteReader();
                if (orDataReader.Read())
                {
                    Id = Convert.ToInt32(orDataReader["MID"]);
                }
                orDataReader.Close();
                this.Connection.Close();
                cmd.Dispose();


            }
            catch (Exception e)
            {
                // Unlike the other methods, this one shows the full exception text to the user in
                // a dialog instead of setting ErrorMsg.
                MessageBox.Show(e.ToString());
                this.Connection.Close();
                return 0;
            }
            return Id;
        }

        // To Get the Supplier Name With Code
        // Select command.
        public string GetSupplierNameWithCode()
        {
            // The result stays empty when no supplier row matches or any step fails.
            string strSupplierName = "";
            string strSupplierCode = "";
            string strSName = "";
            SqlCommand cmdReports = null;

            // The supplier comes from the intSupplierID field, which must be set first. The
            // integer is inlined into the SQL text, and strSupplierCode holds this query until it
            // is reused for the code value read back.
            strSupplierCode = "SELECT SU.Code, NCL.Name FROM Supplier SU Left Join Name NCL on NCL.ID = SU.NameID WHERE SU.ID = " + intSupplierID.ToString();

            try
            {
                // The shared connection is always closed and reopened, so the query starts on a
                // fresh connection whatever state the caller left it in.
                if (this.Connection.State == ConnectionState.Open)
                    this.Connection.Close();

                this.Connection.Open();
                cmdReports = new SqlCommand(strSupplierCode, this.Connection);
                SqlDataReader orDataReaderWF = cmdReports.ExecuteReader();

                if (orDataReaderWF.Read())
                {
                    strSupplierCode = orDataReaderWF["Code"].ToString().Trim();
                    strSName = orDataReaderWF["Name"].ToString().Trim();
                    // Example: Name "North Depot" with Code "ND01" gives "North Depot [ND01]", and
                    // a blank code gives just "North Depot". Because of the left join, a supplier
                    // with no Name row and code "ND01" gives " [ND01]".
                    if (strSupplierCode.Length > 0)
                        strSupplierName = strSName + " [" + strSupplierCode + "]";
                    else
                        strSupplierName = strSName;
                }
                orDataReaderWF.Close();
                cmdReports.Dispose();

            }
            catch
            {
            }

            // The empty catch swallows every exception, so a failure looks the same to the caller
            // as a supplier that was not found.
            return strSupplierName;
        }

        // To FetchRecurrenceData

        public void FetchRecurrenceData()
        {

            // Loads the recurrence columns of the Task row with the current ID field into this
            // object's recurrence fields.
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "SELECT Frequency,Daily_Day,Weekly_No,Weekly_Week,Monthly_Day,Monthly_Month,Yearly_Month,Yearly_Day,StartDate,NoOfEntries,EndDate,NoEndDate FROM TASK " +
                            " WHERE ID = @ID ";
            SqlCommand SQLCom = new SqlCommand(strSQL, this.Connection);

            SQLCom.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            SQLCom.Parameters["@ID"].Value = ID;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader sqlReader = null;
                sqlReader = SQLCom.ExecuteReader();
                // With no matching row every field keeps its earlier value; if several rows
                // matched, the last one read would win.
                while (sqlReader.Read())
                {
                    Frequency = sqlReader["Frequency"].ToString().Trim();
                    DailyDay = sqlReader["Daily_Day"].ToString();
                    // The integer columns go through ToString first, so a NULL becomes "" and
                    // Convert.ToInt32 throws FormatException, which the SqlException handler does
                    // not catch. A NULL StartDate likewise makes Convert.ToDateTime throw
                    // InvalidCastException.
                    WeekNo = Convert.ToInt32(sqlReader["Weekly_No"].ToString());
                    WeeklyWeek = sqlReader["Weekly_Week"].ToString();
                    MonthDay = Convert.ToInt32(sqlReader["Monthly_Day"].ToString());
                    MonthlyMonth = Convert.ToInt32(sqlReader["Monthly_Month"].ToString());
                    YearlyMonth = Convert.ToInt32(sqlReader["Yearly_Month"].ToString());
                    YearlyDay = Convert.ToInt32(sqlReader["Yearly_Day"].ToString());
                    FromDate = Convert.ToDateTime(sqlReader["StartDate"]);
                    NoOfEntries = Convert.ToInt32(sqlReader["NoOfEntries"].ToString());

                    // ToDate is assigned only when EndDate has a value, so for an open-ended
                    // pattern it keeps whatever it held before; NoEndDate is read as text for that
                    // case.
                    if (!Convert.IsDBNull(sqlReader["EndDate"]))
                    {
                        ToDate = Convert.ToDateTime(sqlReader["EndDate"]);
                    }
                    NoEndDate = sqlReader["NoEndDate"].ToString();

                }

                sqlReader.Close();

                Cursor.Current = Cursors.Default;
            }
            catch (SqlException SQex)
            {
                // On a database error the fields may be partly filled, and ErrorMsg holds the
                // message.
                Cursor.Current = Cursors.Default;
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                SQLCom.Dispose();
            }

        }

        // To SelectRefID
        public int SelectRefID()
        {
            // Resetting first means a missing row, a NULL RefID or a failed query all return 0.
            intRefID = 0;

            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "SELECT RefID FROM TASK WHERE ID = @ID ";
            SqlCommand SQLCom = new SqlCommand(strSQL, this.Connection);

            SQLCom.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            SQLCom.Parameters["@ID"].Value = ID;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader sqlReader = null;
                sqlReader = SQLCom.ExecuteReader();
                // Only the first row read is used.
                if (sqlReader.Read())
                {
                    if (sqlReader["RefID"] != DBNull.Value)
                    {
                        intRefID = Convert.ToInt32(sqlReader["RefID"].ToString());
                    }
                    else
                    {
                        intRefID = 0;
                    }
                }

                sqlReader.Close();

                Cursor.Current = Cursors.Default;
            }
            catch (SqlException SQex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                SQLCom.Dispose();
            }

            // The value is also stored in intRefID for other members to read.
            return intRefID;

        }

        // To SetClientID 

        public bool SetClientID(string strClient)
        {

            // Clients are matched on the exact text of their Name row, and when several clients
            // share a name the reader's first row is used.
            string strSQL = "SELECT C.ID FROM Client C LEFT JOIN NAME N ON C.NAMEID = N.ID WHERE N.Name = @Name ";

            SqlCommand SQLCom = new SqlCommand(strSQL, this.Connection);
            SqlDataReader sqlReader = null;

            try
            {
                SQLCom.Parameters.Add(new SqlParameter("@Name", SqlDbType.VarChar));

                SQLCom.Parameters["@Name"].Value = strClient;

                if (this.Connection.State == ConnectionState.Closed)
                    this.Connection.Open();

                sqlReader = SQLCom.ExecuteReader();

                if (sqlReader.Read())
                {
                    // An ID is stored only when intClientID is below 1, so one already set is
                    // kept. For example, if intClientID is 12 and the name belongs to client 30,
                    // it stays 12 but the method still returns true.
                    if (intClientID < 1)
                        intClientID = Convert.ToInt32(sqlReader["ID"]);
                    sqlReader.Close();
                    SQLCom.Dispose();
                    return true;
                }

                sqlReader.Close();
                SQLCom.Dispose();


                // No client with that name gives false and leaves intClientID unchanged.
                return false;

            }

            catch (SqlException SQex)
            {
                // A database error also returns false, so only ErrorMsg tells it apart from "no
                // such client".
                ErrorMsg = SQex.Message;

                if (sqlReader != null) sqlReader.Close();
                SQLCom.Dispose();

                return false;
            }



        }

        // To UpdateDataFromOutlook
        // Update command.
        public bool UpdateDataFromOutlook()
        {
            // Overwrites the listed columns of every TASK row whose OriginalID equals this
            // object's OriginalID with the current property values, inside one transaction.
            Cursor.Current = Cursors.WaitCursor;

            // Matching on OriginalID can update zero or many rows, and the method returns true in
            // either case because the row count is ignored.
            string strSQLSave = "UPDATE TASK SET " +
                                "TaskType=@TaskType,StaffID=@StaffID,ClientID=@ClientID,JobID=@JobID,SupplierID=@SupplierID,AssignToID=@AssignToID,FolderID=@FolderID," +
                                "CallTypeID=@CallTypeID,ContactID=@ContactID, ContactName=@ContactName,TaskDesc=@TaskDesc,StartDateTime=@StartDateTime, " +
                                "EndDateTime=@EndDateTime,TaskStatus=@TaskStatus,TaskPriority=@TaskPriority, Location=@Location, TaskRemind=@TaskRemind, " +
                                " RemindTime=@RemindTime,  TaskNotes=@TaskNotes,  ContinuingTask=@ContinuingTask, CreatedBy=@CreatedBy, CreatedOn=@CreatedOn, " +
                                "Status=@Status, SnoozeDateTime=@SnoozeDateTime, SnoozeStatus=@SnoozeStatus , WipID=@WipID, ActivityID=@ActivityID, CostID=@CostID, " +
                                "Amount=@Amount, Unit=@Unit, RateID=@RateID, RateAmount=@RateAmount, RefID=@RefID, " +
                                "IsRecurrence=@IsRecurrence, RecID=@RecID,RecAllDay=@RecAllDay, Type=@Type," +

                                "EventType=@EventType, DayNumber=@DayNumber,  DayOfWeekMask= @DayOfWeekMask,Duration=@Duration,EndTime=@EndTime, " +
                                "Instance=@Instance,Periodicity=@Periodicity,MonthOfYear= @MonthOfYear,WeekOfMonth=@WeekOfMonth, WeekDays=@WeekDays," +
                                "NoEndDate=@NoEndDate,OccurrenceCount=@OccurrenceCount,PatternStartDate=@PatternStartDate,PatternEndDate=@PatternEndDate,StartTime=@StartTime, " +
                                "Range=@Range,AllDay=@AllDay,OffSite=@OffSite,Label=@Label,RecDescription=@RecDescription,RecurrenceInfo=@RecurrenceInfo,Attachment=@Attachment,HasAttachment=@HasAttachment " +
                                "WHERE OriginalID=@OriginalID";

            SqlCommand cmdSave = null;
            SqlTransaction trnSave = null;

            try
            {
                cmdSave = new SqlCommand(strSQLSave, this.Connection);

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                trnSave = this.Connection.BeginTransaction();
                cmdSave.Transaction = trnSave;

                cmdSave.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
                cmdSave.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                cmdSave.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
                cmdSave.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
                cmdSave.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                
                cmdSave.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@IsRecurrence", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@RecID", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@RecAllDay", SqlDbType.VarChar));

                cmdSave.Parameters.Add(new SqlParameter("@Type", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@EventType", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@DayNumber", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@DayOfWeekMask", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@Duration", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@EndTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@Instance", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@Periodicity", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@MonthOfYear", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@WeekOfMonth", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@WeekDays", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@NoEndDate", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@OccurrenceCount", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@PatternStartDate", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@PatternEndDate", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime));
                cmdSave.Parameters.Add(new SqlParameter("@Range", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@Label", SqlDbType.Int));
                cmdSave.Parameters.Add(new SqlParameter("@RecDescription", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@RecurrenceInfo", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.NText));
                cmdSave.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));
                cmdSave.Parameters.Add(new SqlParameter("@OriginalID", SqlDbType.Int));

                // Only TaskNotes and TaskDesc are checked for null here: null becomes a database
                // NULL, and any other value is trimmed first.
                if (TaskNotes == null)
                    cmdSave.Parameters["@TaskNotes"].Value = Convert.DBNull;
                else
                    cmdSave.Parameters["@TaskNotes"].Value = TaskNotes.Trim();
                if (TaskDesc == null)
                    cmdSave.Parameters["@TaskDesc"].Value = Convert.DBNull;
                else
                    cmdSave.Parameters["@TaskDesc"].Value = TaskDesc.Trim();

                cmdSave.Parameters["@TaskType"].Value = TaskType;
                cmdSave.Parameters["@ContinuingTask"].Value = ContinuingTask;
                cmdSave.Parameters["@StaffID"].Value = StaffID;
                cmdSave.Parameters["@ClientID"].Value = ClientID;
                cmdSave.Parameters["@JobID"].Value = JobID;
                cmdSave.Parameters["@SupplierID"].Value = SupplierID;
                cmdSave.Parameters["@AssignToID"].Value = AssignToID;
                cmdSave.Parameters["@FolderID"].Value = FolderID;
                cmdSave.Parameters["@CallTypeID"].Value = CallTypeID;
                cmdSave.Parameters["@ContactID"].Value = ContactID;
                cmdSave.Parameters["@ContactName"].Value = ContactName;
                // IsBlankDate decides when a date property is written as NULL rather than as its
                // value; the same check guards the reminder, recurrence start and end times and
                // the pattern dates below.
                if (IsBlankDate(StartDateTime))
                {
                    cmdSave.Parameters["@StartDateTime"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@StartDateTime"].Value = StartDateTime;
                }

                if (IsBlankDate(EndDateTime))
                {
                    cmdSave.Parameters["@EndDateTime"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@EndDateTime"].Value = EndDateTime;
                }
                cmdSave.Parameters["@TaskStatus"].Value = TaskStatus;
                cmdSave.Parameters["@TaskPriority"].Value = TaskPriority;
                cmdSave.Parameters["@Location"].Value = Location;
                cmdSave.Parameters["@TaskRemind"].Value = TaskRemind;

                // The reminder time also becomes the snooze time, so a later snooze check compares
                // against it. A blank reminder clears both columns.
                if (IsBlankDate(RemindTime))
                {
                    cmdSave.Parameters["@RemindTime"].Value = DBNull.Value;

                    cmdSave.Parameters["@SnoozeDateTime"].Value = DBNull.Value;

                }
                else
                {
                    cmdSave.Parameters["@RemindTime"].Value = RemindTime;

                    cmdSave.Parameters["@SnoozeDateTime"].Value = RemindTime;
                }

                // Each update overwrites CreatedBy and CreatedOn with the current UserID and the
                // client's current time.
                cmdSave.Parameters["@CreatedBy"].Value = UserID;
                cmdSave.Parameters["@CreatedOn"].Value = DateTime.Now;
                // Status is always written as 'Yes' and SnoozeStatus as 'No', whatever the
                // properties hold.
                cmdSave.Parameters["@Status"].Value = "Yes";
                
                cmdSave.Parameters["@SnoozeStatus"].Value = "No";


                cmdSave.Parameters["@WipID"].Value = WIPID;
                cmdSave.Parameters["@ActivityID"].Value = ActivityID;
                cmdSave.Parameters["@CostID"].Value = CostID;
                cmdSave.Parameters["@Amount"].Value = Amount;
                cmdSave.Parameters["@Unit"].Value = Unit;
                cmdSave.Parameters["@RateID"].Value = RateID;
                cmdSave.Parameters["@RateAmount"].Value = RateAmount;
                cmdSave.Parameters["@RefID"].Value = RefID;
                cmdSave.Parameters["@IsRecurrence"].Value = IsRecurrence;
                cmdSave.Parameters["@RecID"].Value = RecID;
                cmdSave.Parameters["@RecAllDay"].Value = RecAllDay;

                // Several parameters are filled from properties with different names: @Type from
                // RecurrenceType, @EventType from Type, @DayNumber from DayOfMonth, @Periodicity
                // from Interval, @WeekOfMonth from WeekOfMonths, @OccurrenceCount from
                // Occurrences, @EndTime from RecEndTime and @StartTime from RecStartTime.
                cmdSave.Parameters["@Type"].Value = RecurrenceType;
                cmdSave.Parameters["@EventType"].Value = Type;
                cmdSave.Parameters["@DayNumber"].Value = DayOfMonth;
                cmdSave.Parameters["@DayOfWeekMask"].Value = DayOfWeekMask;
                cmdSave.Parameters["@Duration"].Value = Duration;
                if (IsBlankDate(RecEndTime))
                {
                    cmdSave.Parameters["@EndTime"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@EndTime"].Value = RecEndTime;
                }
                cmdSave.Parameters["@Instance"].Value = Instance;
                cmdSave.Parameters["@Periodicity"].Value = Interval;
                cmdSave.Parameters["@MonthOfYear"].Value = MonthOfYear;
                cmdSave.Parameters["@WeekOfMonth"].Value = WeekOfMonths;
                cmdSave.Parameters["@WeekDays"].Value = WeekDays;
                cmdSave.Parameters["@NoEndDate"].Value = NoEndDate;
                cmdSave.Parameters["@OccurrenceCount"].Value = Occurrences;
                if (IsBlankDate(PatternStartDate))
                {
                    cmdSave.Parameters["@PatternStartDate"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@PatternStartDate"].Value = PatternStartDate;
                }
                if (IsBlankDate(PatternEndDate))
                {
                    cmdSave.Parameters["@PatternEndDate"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@PatternEndDate"].Value = PatternEndDate;
                }
                if (IsBlankDate(RecStartTime))
                {
                    cmdSave.Parameters["@StartTime"].Value = DBNull.Value;
                }
                else
                {
                    cmdSave.Parameters["@StartTime"].Value = RecStartTime;
                }
                cmdSave.Parameters["@Range"].Value = Range;
                cmdSave.Parameters["@Label"].Value = Label;
                cmdSave.Parameters["@RecDescription"].Value = RecDescription;
                cmdSave.Parameters["@RecurrenceInfo"].Value = RecurrenceInfo;
                cmdSave.Parameters["@AllDay"].Value = AllDay;
                cmdSave.Parameters["@OffSite"].Value = OffSite;
                // Attachments goes to the NText @Attachment column, and HasAttachment is written
                // as a separate text flag.
                cmdSave.Parameters["@Attachment"].Value = Attachments;
                cmdSave.Parameters["@HasAttachment"].Value = HasAttachment;
                cmdSave.Parameters["@OriginalID"].Value = OriginalID;
                
                cmdSave.ExecuteNonQuery();

                trnSave.Commit();

            }
            catch (SqlException SQex)
            {
                // Rolling back here undoes the UPDATE, so no matching row is left partly written.
                if (trnSave != null) trnSave.Rollback();
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return true;

        }

        // To SaveRefID
        // Update command.
        public bool SaveRefID()
        {
            // Makes the row with the current ID field its own reference, by copying its ID into
            // RefID on the server side.
            Cursor.Current = Cursors.WaitCursor;

            // Example: for ID 57 this sets RefID to 57, which SelectRefID then returns for that
            // row.
            string strSQLSave = "UPDATE TASK SET RefID = ID WHERE ID = @ID";

            SqlCommand cmdSave = null;
            SqlTransaction trnSave = null;

            try
            {
                cmdSave = new SqlCommand(strSQLSave, this.Connection);

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                trnSave = this.Connection.BeginTransaction();
                cmdSave.Transaction = trnSave;

                cmdSave.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmdSave.Parameters["@ID"].Value = ID;

                cmdSave.ExecuteNonQuery();

                trnSave.Commit();

            }
            catch (SqlException SQex)
            {
                if (trnSave != null) trnSave.Rollback();
                ErrorMsg = SQex.Message;

                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                this.Connection.Close();
                cmdSave.Dispose();
                if (trnSave != null) trnSave.Dispose();
                Cursor.Current = Cursors.Default;
            }

            // True means the statement committed, even if no row had that ID.
            return true;

        }

    }
}
