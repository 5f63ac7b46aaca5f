/*
 * Reads due reminders and writes snooze, shown and status flags for tasks, follow-up
 * communications, quotes and holiday approvals in a SQL Server database. Most methods run on the
 * shared Connection, opening it if it is closed and leaving it open afterwards. They close it only
 * when a SqlException is caught. FetchNewHolidaysForApproval and UpdateReminderShown instead open
 * and dispose their own connection built from ConnStr. The snooze writers all turn a duration text
 * into a time through GetSnoozeDateTime, and the fetch queries later compare that stored time
 * against the caller's current time to decide which reminders are due again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;


namespace VelroZo
{


	/// <summary>
	/// Set Connection before calling any method that uses it, and ConnStr before
	/// FetchNewHolidaysForApproval or UpdateReminderShown. A null Connection makes the State check
	/// throw before any try block runs.
	/// </summary>
	public class ReminderData
	{
		public SqlConnection Connection
		{
			get {return sqlConn;}
			set {sqlConn = value;}
		}

		private SqlConnection sqlConn;
		/// <summary>
		/// Holds the last caught error text. Most methods store exception.Message here, but
		/// UpdateReminderShown stores ex.ToString(), which includes the stack trace.
		/// </summary>
		private string strErrMsg;
		/// <summary>
		/// Field-level command, assigned only by UpdateReminderShown. The other methods declare a
		/// local of the same name that hides it.
		/// </summary>
		private SqlCommand objCommand;
		private string strConnStr;

		public string ErrorMsg
		{
			get {return strErrMsg;}
			set {strErrMsg= value;}
		}
		public string ConnStr
		{
			get {return strConnStr;}
			set{strConnStr = value;}
		}

		private bool found = false;
		/// <summary>
		/// Cleared when the FetchReminderForMultiple query fails. Otherwise it is left as the
		/// caller set it.
		/// </summary>
		public bool ForMultipleAttendee = false;

		public ReminderData()
		{
		}

		/// <summary>
		/// Returns the reminders due for a staff member who is one attendee among several, found
		/// through TASKDETAIL rows. The two halves of the UNION split tasks by whether this staff
		/// member has a personal snooze row ('Yes' in TASKDETAIL.SnoozeStatus). A task matches one
		/// half or the other, never both. UNION also drops identical rows.
		/// </summary>
		public DataTable FetchReminderForMultiple(int intStaffID, DateTime dtRemindTime)
		{
			Cursor.Current = Cursors.WaitCursor ;

			string strSQL = "";
				DataTable dtbl = new DataTable();
				found = false;
				dtbl.Rows.Clear();

				//fetching Reminders whose snoozedatetime has expired
				strSQL = "SELECT T.ID, T.TaskDesc, T.StartDateTime, T.EndDateTime, T.RemindTime,TD.SnoozeDateTime,T.TaskType,T.RefID,NA2.NAME AS CLIENTNAME,J.NAME AS JOBNAME FROM TASK T INNER JOIN TASKDETAIL TD ON TD.TASKID=T.ID LEFT  OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID LEFT OUTER JOIN JOB J ON T.JOBID = J.ID where TD.STAFFID = @StaffID and T.TASKREMIND = @TASKREMIND "; 
				// A task is due in two cases. In the first, a snooze time exists and has passed.
				// In the second, there is no snooze time and RemindTime falls in the same calendar
				// minute as @CurrentDateTime, with seconds ignored. Example: RemindTime 10:15:40
				// matches a current time of 10:15:02 but not 10:16:00, so callers must poll at
				// least once a minute or that reminder is skipped. A snooze time of 9999-12-31
				// never passes, so a dismissed task stops appearing.
				strSQL+= "AND ((TD.snoozeDateTime IS NOT NULL AND  TD.snoozeDateTime<=@CurrentDateTime) OR (TD.snoozeDateTime IS NULL AND T.RemindTime IS not NULL AND  DatePart(day,RemindTime)=DatePart(day,@CurrentDateTime) AND  DatePart(month,RemindTime)=DatePart(month,@CurrentDateTime) AND  DatePart(year,RemindTime)=DatePart(year,@CurrentDateTime) AND  DatePart(hour,RemindTime)=DatePart(hour,@CurrentDateTime) AND  DatePart(minute,RemindTime)=DatePart(minute,@CurrentDateTime))) ";
				// The first half uses the attendee's own TD.SnoozeDateTime.
				// UpdateSnoozeDateTimeStatusForMultiple sets SnoozeStatus 'Yes' on that row, which
				// moves the task into this half.
				strSQL+= "and td.snoozestatus ='Yes' union "; 
				// The second half covers attendees with no personal snooze row. It falls back to
				// the task-wide T.SnoozeDateTime, which UpdateSnoozeDateTimeStatus writes.
				strSQL+= "SELECT T.ID, T.TaskDesc, T.StartDateTime, T.EndDateTime, T.RemindTime,T.SnoozeDateTime,T.TaskType,T.RefID,NA2.NAME AS CLIENTNAME,J.NAME AS JOBNAME FROM TASK T  INNER JOIN TASKDETAIL TD ON TD.TASKID=T.ID  LEFT  OUTER JOIN CLIENT C ON T.CLIENTID = C.ID  LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID  LEFT OUTER JOIN JOB J ON T.JOBID = J.ID  where TD.STAFFID = @StaffID and T.TASKREMIND = 'Yes'  and taskid not in(select taskid from taskdetail where snoozestatus='Yes' and staffid=@StaffID) "; 
				strSQL+=" AND ((T.snoozeDateTime IS NOT NULL AND  T.snoozeDateTime<=@CurrentDateTime) ";
				strSQL+=" OR (T.snoozeDateTime IS NULL AND T.RemindTime IS not NULL  AND  DatePart(day,RemindTime)=DatePart(day,@CurrentDateTime) AND  DatePart(month,RemindTime)=DatePart(month,@CurrentDateTime)  AND  DatePart(year,RemindTime)=DatePart(year,@CurrentDateTime) AND  DatePart(hour,RemindTime)=DatePart(hour,@CurrentDateTime)  AND  DatePart(minute,RemindTime)=DatePart(minute,@CurrentDateTime))) ";

				// The opened connection is left open on success so later calls can reuse it.
				if(Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataAdapter daTask = new SqlDataAdapter(strSQL, Connection);
				daTask.SelectCommand.Parameters.Add( new SqlParameter("@StaffID",SqlDbType.Int) );
				daTask.SelectCommand.Parameters["@StaffID"].Value = intStaffID;

				daTask.SelectCommand.Parameters.Add( new SqlParameter("@TASKREMIND",SqlDbType.VarChar) );
				daTask.SelectCommand.Parameters["@TASKREMIND"].Value = "Yes";

				daTask.SelectCommand.Parameters.Add( new SqlParameter("@CurrentDateTime",SqlDbType.DateTime) );
				daTask.SelectCommand.Parameters["@CurrentDateTime"].Value = dtRemindTime;

				try
				{
					// Both success and failure return a table. On a SqlException the caller gets
					// the rows filled so far, often none, and must read ErrorMsg to tell an empty
					// result from an error.
					daTask.Fill(dtbl);
					return dtbl;
				}
				catch(SqlException objSQLException)
				{
					Cursor.Current = Cursors.Default ;
					strErrMsg = objSQLException.Message;
					Connection.Close();
					ForMultipleAttendee = false;
					return dtbl;
				}
		}

		/// <summary>
		/// Single-owner version of the reminder fetch. It matches TASK.STAFFID directly and uses
		/// only the task-wide snooze time, with the same passed-snooze-or-same-minute rule as
		/// FetchReminderForMultiple.
		/// </summary>
		public DataTable FetchReminder(int intStaffID, DateTime dtRemindTime)
		{
			Cursor.Current = Cursors.WaitCursor ;

			string strSQL = "";
			DataTable dtbl = new DataTable();

			//fetching Reminders whose snoozedatetime has expired
			strSQL = "SELECT T.ID, T.TaskDesc, T.StartDateTime, T.EndDateTime, T.RemindTime,T.SnoozeDateTime,T.TaskType,T.RefID,NA2.NAME AS CLIENTNAME,J.NAME AS JOBNAME FROM TASK T LEFT  OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID LEFT OUTER JOIN JOB J ON T.JOBID = J.ID where T.STAFFID = @StaffID and T.TASKREMIND = @TASKREMIND "; 
			strSQL+= "AND ((T.snoozeDateTime IS NOT NULL AND  T.snoozeDateTime<=@CurrentDateTime) OR (T.snoozeDateTime IS NULL AND T.RemindTime IS not NULL AND  DatePart(day,RemindTime)=DatePart(day,@CurrentDateTime) AND  DatePart(month,RemindTime)=DatePart(month,@CurrentDateTime) AND  DatePart(year,RemindTime)=DatePart(year,@CurrentDateTime) AND  DatePart(hour,RemindTime)=DatePart(hour,@CurrentDateTime) AND  DatePart(minute,RemindTime)=DatePart(minute,@CurrentDateTime))) ";

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			SqlDataAdapter daTask = new SqlDataAdapter(strSQL, Connection);
			daTask.SelectCommand.Parameters.Add( new SqlParameter("@StaffID",SqlDbType.Int) );
			daTask.SelectCommand.Parameters["@StaffID"].Value = intStaffID;

			daTask.SelectCommand.Parameters.Add( new SqlParameter("@TASKREMIND",SqlDbType.VarChar) );
			daTask.SelectCommand.Parameters["@TASKREMIND"].Value = "Yes";

			daTask.SelectCommand.Parameters.Add( new SqlParameter("@CurrentDateTime",SqlDbType.DateTime) );
			daTask.SelectCommand.Parameters["@CurrentDateTime"].Value = dtRemindTime;

			try
			{
				daTask.Fill(dtbl);
				return dtbl;
			}
			catch(SqlException objSQLException)
			{
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				return dtbl;
			}
		}
        
		/// <summary>
		/// Loads the single task with ID intTaskID, joined to its Staff row for Code and Name,
		/// along with the holiday-approval snooze time. The row is selected by task ID only.
		/// </summary>
		public DataTable FetchNewHolidaysForApproval(int intStaffID,string strStaffType, int intTaskID)
		{
			DataTable dtbl = new DataTable();
			// The connection is private to this call and disposed by the using block. Because it
			// is never opened explicitly, SqlDataAdapter.Fill opens and closes it itself.
			using (SqlConnection conn = new SqlConnection(ConnStr))
			{
				try
				{	
					string strSQL="";
					strSQL+="Select Task.ID as TaskID,StaffID,TaskType,StartDateTime,EndDateTime,HolApprovSnoozeDateTime,TaskDesc,Code ,Name ";
					strSQL+="From Task inner join Staff on StaffID=Staff.ID where Task.ID=@ID ";
					SqlDataAdapter daSQLAdapter = new SqlDataAdapter();
					SqlCommand objCommand = new SqlCommand(strSQL,conn);
					daSQLAdapter.SelectCommand = objCommand;

					AddIntParameter(objCommand,"@ID",intTaskID);

					dtbl.Rows.Clear();
					daSQLAdapter.Fill(dtbl);
					objCommand.Dispose();
				}
				catch
				{				
				}
			}
			return dtbl;
		}

		private void AddIntParameter(SqlCommand objCmd,string strParameterName,int intValue)
		{
			objCmd.Parameters.Add( new SqlParameter(strParameterName,SqlDbType.Int) );
			objCmd.Parameters[strParameterName].Value = intValue;
		}
		/// <summary>
		/// A null value is sent as an empty string, not as DBNull. Any other string, including an
		/// empty one, is sent as given.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd,string strParameterName,string strValue)
		{
			if(strValue == null)
			{
				objCmd.Parameters.Add( new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "";
				return;
			}
			strValue.Trim();
			objCmd.Parameters.Add( new SqlParameter(strParameterName,SqlDbType.VarChar) );
			objCmd.Parameters[strParameterName].Value = (strValue.Length > 0) ? strValue : "";
		}

		/// <summary>
		/// Marks the task's ReminderShown as 'Yes' on a private connection. It returns true after
		/// the update runs and false on any exception, with the full exception text left in
		/// ErrorMsg. It returns true even when no row has that ID.
		/// </summary>
		public bool UpdateReminderShown(int intTaskID)
		{
			using (SqlConnection conn = new SqlConnection(ConnStr))
			{
				try
				{
					conn.Open();
					objCommand = new SqlCommand();
   					objCommand.CommandText="Update Task Set ReminderShown=@ReminderShown where  ID=@ID";
					objCommand.Parameters.Clear();				
					AddIntParameter(objCommand,"@ID",intTaskID);   					
					AddCharParameter(objCommand,"@ReminderShown","Yes");
					objCommand.Connection=conn;
					objCommand.ExecuteNonQuery();
					objCommand.Dispose();
					return true;
				}
				catch(Exception ex)
				{
					strErrMsg=ex.ToString();
					if(objCommand != null)
						objCommand.Dispose();
					return false;
				}
			}
		}
		/// <summary>
		/// Snoozes or dismisses a follow-up on the Communication row that matches both the
		/// communication ID and the assignee. When boolCheck is true the reminder is dismissed: the
		/// time is pushed to 9999-12-31 23:59:59 and both flags become 'No'. Otherwise the time is
		/// now plus strDuration and both flags become 'Yes'.
		/// </summary>
		public void UpdateSnoozeDateTimeStatusForFollowUp(int intCommID, int intID, string strDuration,bool boolCheck )
		{
			Cursor.Current = Cursors.WaitCursor ;
			DateTime dtSnooze = new DateTime(1,1,1);
			string strReminderShown = "Yes";
			string strSQL = "UPDATE Communication set SnoozeDateTime=@SnoozeDateTime,SnoozeStatus=@SnoozeStatus,ReminderShown=@ReminderShown where ID=@IID and AssignToID=@AssignToID " ;
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			// Only SqlException is caught. A malformed strDuration makes GetSnoozeDateTime throw
			// an ArgumentOutOfRangeException or FormatException, which reaches the caller with the
			// cursor still set to wait.
			try
			{
				dtSnooze = System.DateTime.Now;
				if(boolCheck == true)
				{
					// 9999-12-31 23:59:59 is within the range of SQL DateTime, so the write
					// succeeds and the stored time can never be reached by a current-time
					// comparison.
					dtSnooze = Convert.ToDateTime("9999-12-31 23:59:59");
					strReminderShown="No";
				}
				else
					dtSnooze = this.GetSnoozeDateTime(dtSnooze, strDuration );

				objCommand.Parameters.Add( new SqlParameter("@SnoozeDateTime",SqlDbType.DateTime) );
				objCommand.Parameters["@SnoozeDateTime"].Value = dtSnooze;

				objCommand.Parameters.Add( new SqlParameter("@SnoozeStatus",SqlDbType.VarChar) );
				if(boolCheck == false)
					objCommand.Parameters["@SnoozeStatus"].Value = "Yes";
				else
					objCommand.Parameters["@SnoozeStatus"].Value = "No";

				objCommand.Parameters.Add( new SqlParameter("@ReminderShown",SqlDbType.VarChar) );
				objCommand.Parameters["@ReminderShown"].Value = strReminderShown;


				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intCommID;

				objCommand.Parameters.Add( new SqlParameter("@AssignToID",SqlDbType.Int) );
				objCommand.Parameters["@AssignToID"].Value = intID;

				objCommand.ExecuteNonQuery();

			}
			catch(SqlException ex)
			{
				MessageBox.Show(ex.ToString());
				Cursor.Current = Cursors.Default ;
				strErrMsg = ex.Message;
				Connection.Close();
				objCommand.Dispose();

			}
		}
		
		/// <summary>
		/// Same snooze-or-dismiss logic as the follow-up version, applied to a Quote row matched by
		/// ID alone.
		/// </summary>
		public void UpdateSnoozeDateTimeStatusForQuotes(int intCommID, string strDuration,bool boolCheck )
		{
			Cursor.Current = Cursors.WaitCursor ;
			DateTime dtSnooze = new DateTime(1,1,1);
			string strReminderShown = "Yes";
			string strSQL = "UPDATE Quote set SnoozeDateTime=@SnoozeDateTime,SnoozeStatus=@SnoozeStatus,ReminderShown=@ReminderShown where ID=@IID " ;
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			try
			{
				dtSnooze = System.DateTime.Now;
				if(boolCheck == true)
				{
					dtSnooze = Convert.ToDateTime("9999-12-31 23:59:59");
					strReminderShown="No";
				}
				else
					dtSnooze = this.GetSnoozeDateTime(dtSnooze, strDuration );

				objCommand.Parameters.Add( new SqlParameter("@SnoozeDateTime",SqlDbType.DateTime) );
				objCommand.Parameters["@SnoozeDateTime"].Value = dtSnooze;

				objCommand.Parameters.Add( new SqlParameter("@SnoozeStatus",SqlDbType.VarChar) );
				if(boolCheck == false)
					objCommand.Parameters["@SnoozeStatus"].Value = "Yes";
				else
					objCommand.Parameters["@SnoozeStatus"].Value = "No";

				objCommand.Parameters.Add( new SqlParameter("@ReminderShown",SqlDbType.VarChar) );
				objCommand.Parameters["@ReminderShown"].Value = strReminderShown;


				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intCommID;

				objCommand.ExecuteNonQuery();

			}
			catch(SqlException ex)
			{
				MessageBox.Show(ex.ToString());
				Cursor.Current = Cursors.Default ;
				strErrMsg = ex.Message;
				Connection.Close();
				objCommand.Dispose();

			}
		}

		/// <summary>
		/// Writes the task-wide snooze time that FetchReminder and the second half of
		/// FetchReminderForMultiple read. SnoozeStatus is set to 'Yes' even on dismissal, and the
		/// far-future time is what keeps a dismissed task from being fetched again.
		/// </summary>
		public void UpdateSnoozeDateTimeStatus(int intID, string strDuration, bool boolCheck)
		{
			Cursor.Current = Cursors.WaitCursor ;
			DateTime dtSnooze = new DateTime(1,1,1);
			string strSQL = "UPDATE Task set SnoozeDateTime=@SnoozeDateTime,SnoozeStatus=@SnoozeStatus where ID=@IID";
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
			
			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			try
			{
				dtSnooze = System.DateTime.Now;
				if(boolCheck == true)
				{
					dtSnooze = Convert.ToDateTime("9999-12-31 23:59:59");
				}
				else
					dtSnooze = this.GetSnoozeDateTime(dtSnooze, strDuration );

				objCommand.Parameters.Add( new SqlParameter("@SnoozeDateTime",SqlDbType.DateTime) );
				objCommand.Parameters["@SnoozeDateTime"].Value = dtSnooze;

				objCommand.Parameters.Add( new SqlParameter("@SnoozeStatus",SqlDbType.VarChar) );
				objCommand.Parameters["@SnoozeStatus"].Value = "Yes";
				
				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intID;
			
				objCommand.ExecuteNonQuery();

			}
			catch(SqlException objSQLException)
			{
				MessageBox.Show(objSQLException.ToString());
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				objCommand.Dispose();

			}
		}
		/// <summary>
		/// Writes the separate holiday-approval snooze time, HolApprovSnoozeDateTime, which
		/// FetchNewHolidaysForApproval returns. It leaves SnoozeDateTime untouched.
		/// </summary>
		public void UpdateHolApprovSnoozeDateTimeStatus(int intID, string strDuration, bool boolCheck)
		{
			Cursor.Current = Cursors.WaitCursor ;
			DateTime dtSnooze = new DateTime(1,1,1);
			string strSQL = "UPDATE Task set HolApprovSnoozeDateTime=@SnoozeDateTime,ReminderShown=@ReminderShown where ID=@IID";
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			try
			{
				dtSnooze = System.DateTime.Now;
				if(boolCheck == true)
				{
					dtSnooze = Convert.ToDateTime("9999-12-31 23:59:59");
				}
				else
					dtSnooze = this.GetSnoozeDateTime(dtSnooze, strDuration );

				objCommand.Parameters.Add( new SqlParameter("@SnoozeDateTime",SqlDbType.DateTime) );
				objCommand.Parameters["@SnoozeDateTime"].Value = dtSnooze;

				objCommand.Parameters.Add( new SqlParameter("@ReminderShown",SqlDbType.VarChar) );
				// ReminderShown is the inverse of boolCheck: 'No' after a dismissal, 'Yes' after a
				// timed snooze.
				if(boolCheck == true)
					objCommand.Parameters["@ReminderShown"].Value = "No";
				else
					objCommand.Parameters["@ReminderShown"].Value = "Yes";
				
				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intID;
				
				objCommand.ExecuteNonQuery();

			}
			catch(SqlException objSQLException)
			{
				MessageBox.Show(objSQLException.ToString());
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				objCommand.Dispose();

			}
		}
		/// <summary>
		/// Adds a duration written as "&lt;count&gt; &lt;unit&gt;" to dtSnooze. Example: "15
		/// minutes" gives a space at index 2, a unit of "minutes" and a count of 15, so 15 minutes
		/// are added. For "1 week", the first two characters "1 " trim to 1 and 7 days are added.
		/// Only the first two characters are read as the count, so the count must fit in two
		/// digits.
		/// </summary>
		private DateTime GetSnoozeDateTime(DateTime dtSnooze, string strDuration)
		{
			string strType = "";
			int intValue = 0;
			// With no space, IndexOf returns -1 and the unit becomes the whole string, which
			// matches no case. Input shorter than two characters throws at the Substring on the
			// next line.
			int intPosition = strDuration.IndexOf(" ");
			strType = strDuration.Substring(intPosition + 1);
			intValue = Convert.ToInt32(strDuration.Substring(0,2).Trim());
			// An unlisted unit, including "weeks", falls through every case, and the time is
			// returned unchanged, so the snooze ends immediately.
			switch(strType)
			{
				case "minute":
				case "minutes":
					dtSnooze = dtSnooze.AddMinutes(intValue);
					break;
				case "hour":
				case "hours":
					dtSnooze = dtSnooze.AddHours(intValue);
					break;
				case "day":
				case "days":
					dtSnooze = dtSnooze.AddDays(intValue);
					break;
				case "week":
					dtSnooze = dtSnooze.AddDays(intValue * 7);
					break;
			}
			return dtSnooze;
		}

		/// <summary>
		/// Returns the task's SnoozeStatus text. The result is an empty string when no row matches,
		/// the column is NULL or a SqlException occurs, so callers cannot tell these cases apart.
		/// </summary>
		public string CheckSnoozeStatus(int intID)
		{
			Cursor.Current = Cursors.WaitCursor ;
			string strSnoozeStatus = "";
			string strSQL = "SELECT SnoozeStatus from TASK where ID=@ID " ;
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			objCommand.Parameters.Add( new SqlParameter("@ID",SqlDbType.Int) );
			objCommand.Parameters["@ID"].Value = intID;

			try
			{
				SqlDataReader objTaskReader = null;
				objTaskReader = objCommand.ExecuteReader();
				// At most one row is read, since ID selects a single task.
				if(objTaskReader.Read())
				{
					if(!Convert.IsDBNull(objTaskReader["SnoozeStatus"]))
					{
						strSnoozeStatus = objTaskReader["SnoozeStatus"].ToString();
					}
					else
					{
						strSnoozeStatus = "";
					}
				}
				objTaskReader.Close();

			}
			catch(SqlException objSQLException)
			{
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				objCommand.Dispose();
				strSnoozeStatus = "";
			}
			
			return strSnoozeStatus;
		}
		/// <summary>
		/// Sets the task's Status to 'No' on the shared connection. A SqlException is recorded in
		/// ErrorMsg and closes the connection without telling the user.
		/// </summary>
		public void UpdateStatus(int intID)
		{
			SqlCommand objCommand = null;
			try
			{
				Cursor.Current = Cursors.WaitCursor ;
				string strSQL = "UPDATE Task set Status=@Status where ID=@IID";
				objCommand = new SqlCommand(strSQL, this.Connection);

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				objCommand.Parameters.Add( new SqlParameter("@Status",SqlDbType.VarChar) );
				objCommand.Parameters["@Status"].Value = "No";
				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intID;
				objCommand.ExecuteNonQuery();

			}
			catch(SqlException objSQLException)
			{
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				objCommand.Dispose();
			}
		}

		/// <summary>
		/// Attendee fetch that joins TASKDETAIL to find the staff member but applies only the
		/// task-wide snooze time. Rows are filled into the caller's table, so they are appended
		/// after any rows it already holds.
		/// </summary>
		private DataTable FetchForNew(DataTable dtbl, int intStaffID, DateTime dtRemindTime)
		{
			string strSQL = "SELECT T.ID, T.TaskDesc, T.StartDateTime, T.EndDateTime, T.RemindTime,T.SnoozeDateTime,T.TaskType,T.RefID,NA2.NAME AS CLIENTNAME,J.NAME AS JOBNAME FROM TASK T INNER JOIN TASKDETAIL TD ON TD.TASKID=T.ID LEFT  OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID LEFT OUTER JOIN JOB J ON T.JOBID = J.ID where TD.STAFFID = @StaffID and T.TASKREMIND = @TASKREMIND "; 
			strSQL+= "AND ((T.snoozeDateTime IS NOT NULL AND  T.snoozeDateTime<=@CurrentDateTime) OR (T.snoozeDateTime IS NULL AND T.RemindTime IS not NULL AND  DatePart(day,RemindTime)=DatePart(day,@CurrentDateTime) AND  DatePart(month,RemindTime)=DatePart(month,@CurrentDateTime) AND  DatePart(year,RemindTime)=DatePart(year,@CurrentDateTime) AND  DatePart(hour,RemindTime)=DatePart(hour,@CurrentDateTime) AND  DatePart(minute,RemindTime)=DatePart(minute,@CurrentDateTime))) "; 

			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			SqlDataAdapter daTask = new SqlDataAdapter(strSQL, Connection);
			daTask.SelectCommand.Parameters.Add( new SqlParameter("@StaffID",SqlDbType.Int) );
			daTask.SelectCommand.Parameters["@StaffID"].Value = intStaffID;

			daTask.SelectCommand.Parameters.Add( new SqlParameter("@TASKREMIND",SqlDbType.VarChar) );
			daTask.SelectCommand.Parameters["@TASKREMIND"].Value = "Yes";

			daTask.SelectCommand.Parameters.Add( new SqlParameter("@CurrentDateTime",SqlDbType.DateTime) );
			daTask.SelectCommand.Parameters["@CurrentDateTime"].Value = dtRemindTime;

			try
			{
				daTask.Fill(dtbl);
				return dtbl;
			}
			catch(SqlException objSQLException)
			{
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				return dtbl;
			}
		}
		/// <summary>
		/// Snoozes or dismisses the reminder for one attendee only, by updating the TaskDetail row
		/// that matches both the task and the staff member. Other attendees of the same task are
		/// unaffected.
		/// </summary>
		public void UpdateSnoozeDateTimeStatusForMultiple(int intID, string strDuration, bool boolCheck,int intStaffID)
		{
			Cursor.Current = Cursors.WaitCursor ;
			DateTime dtSnooze = new DateTime(1,1,1);
			string strSQL = "UPDATE TaskDetail set SnoozeDateTime=@SnoozeDateTime,SnoozeStatus=@SnoozeStatus where TaskID=@IID and StaffId=@StaffId";
			SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
			
			if(Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			try
			{
				dtSnooze = System.DateTime.Now;
				if(boolCheck == true)
				{
					dtSnooze = Convert.ToDateTime("9999-12-31 23:59:59");
				}
				else
					dtSnooze = this.GetSnoozeDateTime(dtSnooze, strDuration );

				objCommand.Parameters.Add( new SqlParameter("@SnoozeDateTime",SqlDbType.DateTime) );
				objCommand.Parameters["@SnoozeDateTime"].Value = dtSnooze;

				objCommand.Parameters.Add( new SqlParameter("@SnoozeStatus",SqlDbType.VarChar) );
				// Setting 'Yes' here is what makes FetchReminderForMultiple read this attendee's
				// own SnoozeDateTime in its first half. It also excludes the task from the second
				// half for this attendee, even after a dismissal.
				objCommand.Parameters["@SnoozeStatus"].Value = "Yes";
				
				objCommand.Parameters.Add( new SqlParameter("@IID",SqlDbType.Int) );
				objCommand.Parameters["@IID"].Value = intID;

				objCommand.Parameters.Add( new SqlParameter("@StaffId",SqlDbType.Int) );
				objCommand.Parameters["@StaffId"].Value = intStaffID;
			
				objCommand.ExecuteNonQuery();

			}
			catch(SqlException objSQLException)
			{
				MessageBox.Show(objSQLException.ToString());
				Cursor.Current = Cursors.Default ;
				strErrMsg = objSQLException.Message;
				Connection.Close();
				objCommand.Dispose();

			}
		}

	}
}
