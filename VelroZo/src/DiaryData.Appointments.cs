/*
 * Builds and runs SQL Server queries that return diary task rows overlapping one day or a five-day
 * span, and hands back an open SqlDataReader on the class's shared Connection. Both fetch methods
 * follow the same path: clean the access-staff list with ToIdList, pick a query shape by whether a
 * staff ID was given, bind the window and the optional task type as parameters, then open the
 * connection if it is closed and execute. With staff ID zero the query unions the logged-on user's
 * tasks, tasks of staff in the access list and tasks assigned to those staff. With a staff ID it
 * returns the tasks that staff owns or is assigned. On a SqlException the error is shown in a
 * message box, the connection is closed and null is returned.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    /// <summary>
    /// DiaryData class is a data class used to handle the fetch of the task 
    /// records from the database.
    /// </summary> 
    public partial class DiaryData
    {
        /// <summary>
        /// Fetches the task for a particular staff. 
        /// </summary>
        /// <param name="intStaffID">Int: Staff ID </param>
        /// <param name="intYear">Int: Year in 4 digits format (2003) </param>
        /// <param name="intMonth">Int: Month </param>
        /// <param name="intDay">Int: Day </param>
        /// <param name="strTaskType">Str: type of task </param>
        public SqlDataReader FetchAppointment(int intStaffID, int intYear, int intMonth, int intDay, string strTaskType ,
            string strAccessStaff, int intLogonUserID)
        {
            // Shows the wait cursor while the query is built and run; the success path and the
            // SqlException path both set it back to Default before returning.
            Cursor.Current = Cursors.WaitCursor;

            // The day window ends at 23:45:00, not at midnight, so a task that starts at 23:50 on
            // this day fails StartDateTime <= EDate and is not returned.
            DateTime EDate = new DateTime(intYear, intMonth, intDay, 23, 45, 00);
            DateTime SDate = new DateTime(intYear, intMonth, intDay, 00, 00, 00);
            
            string sqlStatement="";
            string sqlAccess="";

            // An empty type becomes "All", which later skips both the TaskType filter and its
            // parameters.
            if (strTaskType == "") strTaskType="All";
            // Only integers from the comma list survive, and they are concatenated straight into
            // the IN clauses below; an empty result makes the Length checks choose the
            // own-tasks-only filter.
            strAccessStaff = ToIdList(strAccessStaff);

            SqlCommand command;
            SqlDataReader sqlEnquiry;

            // Staff ID zero selects the combined view driven by the logged-on user and the access
            // list; any other value selects the single-staff query.
            if (intStaffID == 0)
            {
                if (strAccessStaff.Length > 0)
                {
                    // The logged-on user sees all of their own tasks, Private ones included, while
                    // tasks owned by listed staff are kept only when their comm type is not
                    // 'Private' or the task has no comm type, since the left join then yields a
                    // null Description.
                    sqlAccess = " WHERE ((T.StaffID = " + intLogonUserID.ToString() + " ) or (T.StaffID in ( " + strAccessStaff + " )and (CT.Description <> 'Private' or CT.Description is null))) and ";
                }
                else
                    sqlAccess = "WHERE T.StaffID = " + intLogonUserID.ToString() + " and " ;

                    // Both branches select the same 28 columns: 25 task fields followed by the
                    // hour, minute and second of StartDateTime, which the ORDER BY of the UNION
                    // relies on.
                    if (strTaskType == "All")
                    {
                        // The first half matches tasks by owner (StaffID) and the second by
                        // assignee (AssignToID) within the access list; UNION drops rows that both
                        // halves return. With an empty access list the second half reads IN(NULL),
                        // which matches no row. Both halves keep only rows whose RefID is their
                        // own ID, zero or null. Rows are ordered by time of day, then by
                        // continuingtask descending.
                        sqlStatement = "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID," +
                            "DatePart(hour,T.StartDateTime) ,DatePart(minute,T.StartDateTime) ,DatePart(second,T.StartDateTime) " +
                            " FROM TASK T " +
                            " Left Join Staff S on T.StaffID = S.ID " +
					        " Left Join CommType CT on T.CallTypeID = CT.ID " + sqlAccess +
                            " StartDateTime <= @StartDateTime and " +
                            " EndDateTime >= @EndDateTime and " +
                            "(T.ID = T.RefID or T.RefID = 0 or T.RefID is null) " +

                            " UNION " +
                            "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime)," +
                            "DatePart(minute,T.StartDateTime),DatePart(second,T.StartDateTime) " +
                            "FROM TASK T Left Join Staff S on T.AssignToID = S.ID " +
                            "Left Join CommType CT on T.CallTypeID = CT.ID " +
                            "WHERE T.AssignToID IN(" + (strAccessStaff.Length > 0 ? strAccessStaff : "NULL") + ") and (CT.Description <> 'Private' or CT.Description is null) and " +
                            "StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                            "and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) order by DatePart(hour,T.StartDateTime) asc,DatePart(minute,T.StartDateTime) asc,DatePart(second,T.StartDateTime) asc, continuingtask desc";
                    }
                    else
                    {
                        // Same query as above with a TaskType test in each half; the halves use
                        // separately named parameters, @TaskType1 and @TaskType, which are bound
                        // to the same value.
                        sqlStatement = "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime)," +
                            "DatePart(minute,T.StartDateTime),DatePart(second,T.StartDateTime) " +
                            "FROM TASK T " +
                            " Left Join Staff S on T.StaffID = S.ID " +
                            " Left Join CommType CT on T.CallTypeID = CT.ID " +
                            sqlAccess + " StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime and " +
                            " TaskType = @TaskType1 and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) " +

                            " UNION " +
                            "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime) ," +
                            "DatePart(minute,T.StartDateTime) ,DatePart(second,T.StartDateTime) " +
                            " FROM TASK T Left Join Staff S on T.AssignToID = S.ID " +
                            "Left Join CommType CT on T.CallTypeID = CT.ID " +
                            "WHERE T.AssignToID IN(" + (strAccessStaff.Length > 0 ? strAccessStaff : "NULL") + ") and (CT.Description <> 'Private' or CT.Description is null) and " +
                            "StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime and TaskType = @TaskType " +
                            "and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) order by DatePart(hour,T.StartDateTime) asc,DatePart(minute,T.StartDateTime) asc,DatePart(second,T.StartDateTime) asc, continuingtask desc" ;
                    }

                    // The command is bound to the shared Connection, which need not be open yet;
                    // opening happens just before execution.
                    command = new SqlCommand(sqlStatement, Connection);

                    command.Parameters.Add(new SqlParameter("@StartDateTime", System.Data.SqlDbType.DateTime));
                    // The parameter names are the reverse of their contents: @StartDateTime
                    // carries the window end and @EndDateTime its start, so the WHERE clause
                    // becomes an overlap test. A task from 22:00 the day before to 01:00 on this
                    // day starts before 23:45 and ends after 00:00, so it is returned.
                    command.Parameters["@StartDateTime"].Value = EDate;

                    command.Parameters.Add(new SqlParameter("@EndDateTime", System.Data.SqlDbType.DateTime));
                    command.Parameters["@EndDateTime"].Value = SDate;

                    if (strTaskType != "All")
                    {
                        command.Parameters.Add(new SqlParameter("@TaskType", System.Data.SqlDbType.VarChar));
                        // The last character of the task type is dropped before binding, so a
                        // value of "AB" filters on "A", and a one-character type binds an empty
                        // string.
                        command.Parameters["@TaskType"].Value = strTaskType.Substring(0, strTaskType.Length - 1);

                        command.Parameters.Add(new SqlParameter("@TaskType1", System.Data.SqlDbType.VarChar));
                        command.Parameters["@TaskType1"].Value = strTaskType.Substring(0, strTaskType.Length - 1);
                    }
            }
            else
            {
                // Viewing another staff member's diary hides Private entries, including those
                // assigned to that staff; viewing one's own diary shows them.
                if (intStaffID != intLogonUserID)
                {
                    // CommType is joined only in this case because only the Private filter reads
                    // it; the join text sits between the Staff join and WHERE.
                    sqlAccess = " Left Join CommType CT on Task.CallTypeID = CT.ID " +
                        " WHERE (CT.Description <> 'Private' or CT.Description is null) and ";
                }
                else sqlAccess = " WHERE ";

                if (strTaskType == "All")
                {
                    // This query returns only the first 23 of the combined view's columns, in the
                    // same order, without continuingtask, AssignToID or the DatePart columns, so
                    // readers of a single-staff fetch cannot index past column 22. The inner join
                    // to Staff drops tasks whose StaffID has no Staff row, even when they are
                    // assigned to this staff.
                    sqlStatement = "SELECT Task.ID,Code, ClientID, TaskDesc, TaskPriority, PlanID, StartDateTime, EndDateTime,TaskType," +
                        "TaskStatus,RefID,Task.Frequency, Daily_Day,Weekly_Week,Monthly_Day,Yearly_Month,Yearly_Day,StartDate," +
                        "NoOfEntries,EndDate,Weekly_No,Monthly_Month,NoEndDate FROM TASK inner join Staff on Task.StaffID=Staff.ID " + 
                        sqlAccess +
                        " (STAFFID = @StaffID OR AssignToID = " + intStaffID + " ) and StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                        "and  (Task.ID=RefID or RefID=0 or RefID is null) order by DatePart(hour,StartDateTime) asc,DatePart(minute,StartDateTime) asc,DatePart(second,StartDateTime) asc, continuingtask desc";

                }
                else
                {
                    // Same as the query above plus a TaskType test, bound through @TaskType only.
                    sqlStatement = "SELECT Task.ID,Code, ClientID, TaskDesc, TaskPriority, PlanID, StartDateTime, EndDateTime,TaskType," +
                        "TaskStatus,RefID,Task.Frequency, Daily_Day,Weekly_Week,Monthly_Day,Yearly_Month,Yearly_Day,StartDate," +
                        "NoOfEntries,EndDate,Weekly_No,Monthly_Month,NoEndDate FROM TASK inner join Staff on Task.StaffID=Staff.ID " + 
                        sqlAccess +
                        " (STAFFID = @StaffID OR AssignToID = "
                        + intStaffID +
                        " ) and StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                        "and TaskType = @TaskType and  (Task.ID=RefID or RefID=0 or RefID is null) order by DatePart(hour,StartDateTime) asc,DatePart(minute,StartDateTime) asc,DatePart(second,StartDateTime) asc, continuingtask desc"
                        ;
                }

                command = new SqlCommand(sqlStatement, Connection);

                // @StaffID filters the owner column, while the assignee test uses intStaffID
                // written directly into the text; both hold the same value.
                command.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                command.Parameters["@StaffID"].Value = intStaffID;
                command.Parameters.Add(new SqlParameter("@StartDateTime", System.Data.SqlDbType.DateTime));
                command.Parameters["@StartDateTime"].Value = EDate;

                command.Parameters.Add(new SqlParameter("@EndDateTime", System.Data.SqlDbType.DateTime));
                command.Parameters["@EndDateTime"].Value = SDate;

                if (strTaskType != "All")
                {
                    command.Parameters.Add(new SqlParameter("@TaskType", System.Data.SqlDbType.VarChar));
                    command.Parameters["@TaskType"].Value = strTaskType.Substring(0, strTaskType.Length - 1);
                }
            }

            try
            {
                // Connection is shared across calls and is left closed after an earlier
                // SqlException, so it is opened here only when Closed; any other state is used as
                // it is.
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }
                sqlEnquiry = null;
                // The reader is returned open and the connection stays open; the caller owns the
                // reader and must close it, since a SqlConnection normally allows only one open
                // reader at a time.
                sqlEnquiry = command.ExecuteReader();

                Cursor.Current = Cursors.Default;
                return sqlEnquiry;
            }
            catch (SqlException sqlError)
            {
                // Only SqlException is caught; other exceptions from Open or ExecuteReader reach
                // the caller with the wait cursor still set.
                Cursor.Current = Cursors.Default;
                // The full exception text, stack trace included, is shown to the user.
                MessageBox.Show(sqlError.ToString());
                // Closing here leaves the shared Connection Closed, and the state check above
                // reopens it on the next fetch.
                Connection.Close();
                command.Dispose();
                // Callers receive null instead of a reader when the query fails and have to test
                // for it.
                return null;
            }
        }

        /// <summary>
        /// Fetch the task for the next 5 days for a particular staff.
        /// </summary>
        /// <param name="intStaffID">Int: Staff ID</param>
        /// <param name="intYear">Int: Year, in 4 digits format (2003)</param>
        /// <param name="intMonth">Int: Month</param>
        /// <param name="intDay">Int: Day</param>
        /// <param name="strTaskType">Str: Type of task</param>
        public SqlDataReader FetchFiveDayAppointment(int intStaffID, int intYear, int intMonth, int intDay, string strTaskType,
            string strAccessStaff, int intLogonUserID)
        {
            // Runs the same query shapes as FetchAppointment over a five-day window; only the
            // window bounds differ.
            Cursor.Current = Cursors.WaitCursor;

            DateTime SDate = new DateTime(intYear, intMonth, intDay, 0, 0, 0);
            // AddDays(4) makes the span five calendar days counting the start day, and it crosses
            // month and year ends: starting on the 30th of a 31-day month, EDate falls on the 3rd
            // of the next month.
            DateTime EDate = SDate.AddDays(4);
            // The last day closes at 23:59:59, unlike the single-day fetch, which closes at 23:45.
            DateTime EDate1 = new DateTime(EDate.Year, EDate.Month, EDate.Day, 23, 59, 59);

            string sqlStatement="";
            string sqlAccess="";

            if (strTaskType == "") strTaskType="All";
            strAccessStaff = ToIdList(strAccessStaff);


            SqlCommand command;
            SqlDataReader sqlEnquiry;
            
            if (intStaffID == 0)
            {
                if (strAccessStaff.Length > 0)
                {
                    // Same access rule as the single-day fetch: the user's own tasks always, and
                    // the listed staff's tasks only when they are not Private.
                    sqlAccess = " WHERE ((T.StaffID = " + intLogonUserID.ToString() + " ) or (T.StaffID in ( " + strAccessStaff + " )and (CT.Description <> 'Private' or CT.Description is null))) and ";
                }
                else
                    sqlAccess = "WHERE T.StaffID = " + intLogonUserID.ToString() + " and ";

                    // The ORDER BY uses only the time of day, so rows from different days
                    // interleave: a task at 09:00 on the third day comes before one at 10:00 on
                    // the first day.
                    if (strTaskType == "All")
                    {
                        sqlStatement = "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID," +
                            "DatePart(hour,T.StartDateTime) ,DatePart(minute,T.StartDateTime) ,DatePart(second,T.StartDateTime) " +
                            " FROM TASK T " +
                            " Left Join Staff S on T.StaffID = S.ID " +
                            " Left Join CommType CT on T.CallTypeID = CT.ID " +
                            sqlAccess + " StartDateTime <= @StartDateTime and " +
                            " EndDateTime >= @EndDateTime and " +
                            "(T.ID = T.RefID or T.RefID = 0 or T.RefID is null) " +

                            " UNION " +
                            "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime)," +
                            "DatePart(minute,T.StartDateTime),DatePart(second,T.StartDateTime) " +
                            "FROM TASK T Left Join Staff S on T.AssignToID = S.ID " +
                            "Left Join CommType CT on T.CallTypeID = CT.ID " +
                            "WHERE T.AssignToID IN(" + (strAccessStaff.Length > 0 ? strAccessStaff : "NULL") + ") and (CT.Description <> 'Private' or CT.Description is null) and " +
                            "StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                            "and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) order by DatePart(hour,T.StartDateTime) asc,DatePart(minute,T.StartDateTime) asc,DatePart(second,T.StartDateTime) asc, continuingtask desc";
                    }
                    else
                    {
                        // sqlStatement is still empty here, so the concatenation yields just the
                        // query literal.
                        sqlStatement = sqlStatement + "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime)," +
                            "DatePart(minute,T.StartDateTime),DatePart(second,T.StartDateTime) " +
                            "FROM TASK T " +
                            " Left Join Staff S on T.StaffID = S.ID " +
                            " Left Join CommType CT on T.CallTypeID = CT.ID " +
                            sqlAccess + " StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime and " +
                            " TaskType = @TaskType1 and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) " +

                            " UNION " +
                            "SELECT T.ID, S.Code, T.ClientID, T.TaskDesc, T.TaskPriority, T.PlanID, T.StartDateTime, T.EndDateTime, T.TaskType, " +
                            "T.TaskStatus, T.RefID, T.Frequency, T.Daily_Day, T.Weekly_Week, T.Monthly_Day, T.Yearly_Month, T.Yearly_Day, T.StartDate, " +
                            "T.NoOfEntries, T.EndDate, T.Weekly_No, T.Monthly_Month, T.NoEndDate, T.continuingtask, T.AssignToID,DatePart(hour,T.StartDateTime) ," +
                            "DatePart(minute,T.StartDateTime) ,DatePart(second,T.StartDateTime) " +
                            " FROM TASK T Left Join Staff S on T.AssignToID = S.ID " +
                            "Left Join CommType CT on T.CallTypeID = CT.ID " +
                            "WHERE T.AssignToID IN(" + (strAccessStaff.Length > 0 ? strAccessStaff : "NULL") + ") and (CT.Description <> 'Private' or CT.Description is null) and " +
                            "StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime and TaskType = @TaskType " +
                            "and (T.ID = T.RefID or T.RefID = 0 or T.RefID is null) order by DatePart(hour,T.StartDateTime) asc,DatePart(minute,T.StartDateTime) asc,DatePart(second,T.StartDateTime) asc, continuingtask desc";
                    }

                    command = new SqlCommand(sqlStatement, Connection);

                    command.Parameters.Add(new SqlParameter("@StartDateTime", System.Data.SqlDbType.DateTime));
                    // As in the single-day fetch, @StartDateTime holds the window end and
                    // @EndDateTime the window start, which gives an overlap test across all five
                    // days.
                    command.Parameters["@StartDateTime"].Value = EDate1;

                    command.Parameters.Add(new SqlParameter("@EndDateTime", System.Data.SqlDbType.DateTime));
                    command.Parameters["@EndDateTime"].Value = SDate;

                    if (strTaskType != "All")
                    {
                        command.Parameters.Add(new SqlParameter("@TaskType", System.Data.SqlDbType.VarChar));
                        command.Parameters["@TaskType"].Value = strTaskType.Substring(0, strTaskType.Length - 1);

                        command.Parameters.Add(new SqlParameter("@TaskType1", System.Data.SqlDbType.VarChar));
                        command.Parameters["@TaskType1"].Value = strTaskType.Substring(0, strTaskType.Length - 1);
                    }
            }
            else
            {
                if (intStaffID != intLogonUserID)
                {
                    // Private rows are hidden only when the viewed staff is not the logged-on
                    // user, as in the single-day fetch.
                    sqlAccess = " Left Join CommType CT on Task.CallTypeID = CT.ID " +
                        " WHERE (CT.Description <> 'Private' or CT.Description is null) and ";
                }
                else sqlAccess = " WHERE ";

                if (strTaskType == "All")
                {
                    sqlStatement = "SELECT Task.ID,Code, ClientID, TaskDesc, TaskPriority, PlanID, StartDateTime, EndDateTime,TaskType," +
                        "TaskStatus,RefID,Task.Frequency, Daily_Day,Weekly_Week,Monthly_Day,Yearly_Month,Yearly_Day,StartDate," +
                        "NoOfEntries,EndDate,Weekly_No,Monthly_Month,NoEndDate FROM TASK inner join Staff on Task.StaffID=Staff.ID " +
                        sqlAccess +
                        " (STAFFID = @StaffID OR AssignToID = "
                        + intStaffID +
                        " ) and StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                        "and  (Task.ID=RefID or RefID=0 or RefID is null) order by DatePart(hour,StartDateTime) asc,DatePart(minute,StartDateTime) asc,DatePart(second,StartDateTime) asc, continuingtask desc";

                }
                else
                {
                    // Like the single-staff query above, this returns 23 columns with no
                    // continuingtask or AssignToID.
                    sqlStatement = "SELECT Task.ID,Code, ClientID, TaskDesc, TaskPriority, PlanID, StartDateTime, EndDateTime,TaskType," +
                        "TaskStatus,RefID,Task.Frequency, Daily_Day,Weekly_Week,Monthly_Day,Yearly_Month,Yearly_Day,StartDate," +
                        "NoOfEntries,EndDate,Weekly_No,Monthly_Month,NoEndDate FROM TASK inner join Staff on Task.StaffID=Staff.ID " + 
                        sqlAccess +
                        " (STAFFID = @StaffID OR AssignToID = "
                        + intStaffID +
                        " ) and StartDateTime <= @StartDateTime and EndDateTime >= @EndDateTime " +
                        "and TaskType = @TaskType and  (Task.ID=RefID or RefID=0 or RefID is null) order by DatePart(hour,StartDateTime) asc," +
                        "DatePart(minute,StartDateTime) asc,DatePart(second,StartDateTime) asc, continuingtask desc"
                        ;
                }
                command = new SqlCommand(sqlStatement, Connection);

                command.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                command.Parameters["@StaffID"].Value = intStaffID;

                command.Parameters.Add(new SqlParameter("@StartDateTime", System.Data.SqlDbType.DateTime));
                command.Parameters["@StartDateTime"].Value = EDate1;

                command.Parameters.Add(new SqlParameter("@EndDateTime", System.Data.SqlDbType.DateTime));
                command.Parameters["@EndDateTime"].Value = SDate;

                if (strTaskType != "All")
                {
                    command.Parameters.Add(new SqlParameter("@TaskType", System.Data.SqlDbType.VarChar));
                    command.Parameters["@TaskType"].Value = strTaskType.Substring(0, strTaskType.Length - 1);

                }
            }

            try
            {
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                sqlEnquiry = null;
                sqlEnquiry = command.ExecuteReader();
                Cursor.Current = Cursors.Default;
                return sqlEnquiry;
            }
            catch (SqlException sqlError)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show(sqlError.ToString());
                // Leaves Connection Closed; the next fetch reopens it through the state check.
                Connection.Close();
                command.Dispose();
                // Null tells the caller that the query failed.
                return null;
            }
        }

        /// <summary>
        /// Returns true only for year 1, January 1, at 00:00:00, which is DateTime.MinValue when
        /// the sub-second part is zero; fractions of a second are not examined, so a value a few
        /// milliseconds past MinValue also counts as blank.
        /// </summary>
        private static bool IsBlankDate(DateTime dt)
        {
            if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1 && dt.Hour == 0 &&
                dt.Minute == 0 && dt.Second == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps only the numeric IDs of a comma separated list.
        /// </summary>
        private static string ToIdList(string strIdList)
        {
            // Null or empty input is returned unchanged, so a null access list stays null for the
            // caller.
            if (string.IsNullOrEmpty(strIdList)) return strIdList;

            List<string> ids = new List<string>();
            // Each comma-separated part is trimmed and parsed; parts that are not integers, such
            // as "x" or the empty part between ",,", are dropped.
            foreach (string part in strIdList.Split(','))
            {
                int id;
                // Re-formatting the parsed value normalises the text, so " 12, x ,007" becomes
                // "12,7"; duplicates and negative numbers are kept.
                if (int.TryParse(part.Trim(), out id)) ids.Add(id.ToString());
            }
            // If no part parses, the result is an empty string, which the fetch methods treat as
            // having no access list.
            return string.Join(",", ids);
        }
    }
}
