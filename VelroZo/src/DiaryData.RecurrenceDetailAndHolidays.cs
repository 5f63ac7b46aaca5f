/*
 * Records diary data in SQL Server and seeds public holidays as PHoliday tasks in TASK. The
 * recurrence and loop inserts run their own transactions on the shared Connection and close it
 * when they finish, and the holiday existence check runs on that same connection. The two settings
 * readers open their own connection from sqlConn's connection string and share the oReader field.
 * For holidays, CreateHoliday must run first to size and fill Holiday and set intRecCnt.
 * InsertPublicHoliday then walks those entries and inserts only the ones IsPublicHolidayExist does
 * not find. Errors are reported through ErrorMsg instead of being thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Security.Cryptography; 

namespace VelroZo
{
	public partial class DiaryData { 
        #region "RecurrenceDetail"
        /// <summary>
        /// Saves one RecurrenceDetail row built from this instance's properties inside its own
        /// transaction. Returns true once it commits. Returns false after a rollback, with ErrorMsg
        /// set and the full exception shown in a message box. The finally block closes Connection
        /// on both paths, so callers must not expect it to stay open.
        /// </summary>
        public bool InsertRecurrenceDetailData()
        {
            // The cursor goes back to the default in both catch and finally, so an exit path never
            // leaves it busy.
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "INSERT INTO RecurrenceDetail(TaskID,EventType,StartDateTime,EndDateTime,AllDay,OffSite,Subject,RecIndex,RecurrenceInfo,CreatedBy,CreatedOn)  ";
            strSQL += "VALUES (@TaskID,@EventType,@StartDateTime,@EndDateTime,@AllDay,@OffSite,@Subject,@RecIndex,@RecurrenceInfo,@CreatedBy,@CreatedOn)  ";
            
            SqlDataReader dr = null;
            SqlCommand cmd = null;
            SqlTransaction tran = null;

            try
            {
                cmd = new SqlCommand(strSQL, this.Connection);

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open(); //open DB Connection
                }

                // SqlClient will not run a command on a connection with a pending local
                // transaction unless the command is enlisted in it, so the assignment below is
                // required.
                tran = this.Connection.BeginTransaction(); //begin the transaction
                cmd.Transaction = tran;

                cmd.Parameters.Add(new SqlParameter("@TaskID", SqlDbType.Int)); //task id
                cmd.Parameters.Add(new SqlParameter("@EventType", SqlDbType.VarChar)); //event type
                cmd.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime)); //event start date
                cmd.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime)); //event end date
                cmd.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar)); // event all day
                cmd.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar)); // event office or off site
                cmd.Parameters.Add(new SqlParameter("@Subject", SqlDbType.VarChar)); //event description
                cmd.Parameters.Add(new SqlParameter("@RecIndex", SqlDbType.Int));    //event recur index
                cmd.Parameters.Add(new SqlParameter("@RecurrenceInfo", SqlDbType.VarChar)); //event recur info
                cmd.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                cmd.Parameters["@TaskID"].Value = ID;
                cmd.Parameters["@EventType"].Value = Type;

                // Dates that IsBlankDate reports as blank are stored as NULL instead of as a
                // placeholder date value.
                if (IsBlankDate(StartDateTime))
                {
                    cmd.Parameters["@StartDateTime"].Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters["@StartDateTime"].Value = StartDateTime;
                }

                if (IsBlankDate(EndDateTime))
                {
                    cmd.Parameters["@EndDateTime"].Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters["@EndDateTime"].Value = EndDateTime;
                }

                cmd.Parameters["@AllDay"].Value = AllDay;
                cmd.Parameters["@OffSite"].Value = OffSite;

                // A null TaskDesc is stored as NULL in Subject; any other value loses its leading
                // and trailing whitespace first.
                if (TaskDesc == null) cmd.Parameters["@Subject"].Value = Convert.DBNull; else cmd.Parameters["@Subject"].Value = TaskDesc.Trim();

                cmd.Parameters["@RecIndex"].Value = this.Index;
                cmd.Parameters["@RecurrenceInfo"].Value = RecurrenceInfo;
                cmd.Parameters["@CreatedBy"].Value = this.UserID;
                // CreatedOn takes the local client clock, not the database server's time.
                cmd.Parameters["@CreatedOn"].Value = DateTime.Now;

                // The INSERT returns no rows, but the reader still has to be closed before Commit
                // can run on this connection.
                dr = cmd.ExecuteReader();
                dr.Close();
                cmd.Dispose();
                tran.Commit();
                return true;
            }
            catch (Exception  err) //catch errors
            {
                // The rollback happens while the connection is still open, which is why it comes
                // before Close.
                if (tran != null) tran.Rollback();
                ErrorMsg = err.Message;
                System.Windows.Forms.MessageBox.Show(err.ToString());
                if (dr != null) dr.Close();
                this.Connection.Close();//close connection
                if (cmd != null) cmd.Dispose(); //cleans up command object
                if (tran != null) tran.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                // This runs after either return statement, so this cleanup also follows the
                // cleanup already done in catch.
                if (dr != null) dr.Close();//close datareader
                this.Connection.Close();//close connection
                if (cmd != null) cmd.Dispose(); //cleans up command object
                if (tran != null) tran.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        #region "Loop Testing"

        /// <summary>
        /// Inserts 5000 TASK rows for StaffID 6, each with its own command and transaction. For
        /// example, i = 3 gives TaskDesc "Meeting 3" with start and end both at midnight three days
        /// after today. On failure, rows from earlier iterations stay committed and only the
        /// current one is rolled back. After a full run, ID holds the identity of the last row.
        /// </summary>
        public bool InsertLoopData()
        {
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "INSERT INTO TASK (TaskType, StaffID, TaskDesc, StartDateTime, EndDateTime, TaskStatus, TaskPriority,TaskRemind) ";
            strSQL += "VALUES (@TaskType, @StaffID,@TaskDesc, @StartDateTime, @EndDateTime, @TaskStatus, @TaskPriority,@TaskRemind)  ";
            // Running the identity query in the same batch sends the new key back as a result row,
            // which is read as dr["ID"].
            strSQL += "SELECT @@IDENTITY AS ID";

            SqlDataReader dr = null;
            SqlCommand cmd = null;
            SqlTransaction tran = null;

            try
            {
                for (int i = 0; i < 5000; i++)
                {
                    cmd = new SqlCommand(strSQL, this.Connection);

                    // Nothing closes the connection inside the loop, so only the first pass
                    // actually opens it.
                    if (this.Connection.State == ConnectionState.Closed)
                    {
                        this.Connection.Open(); //open DB Connection
                    }

                    tran = this.Connection.BeginTransaction(); //begin the transaction
                    cmd.Transaction = tran;

                    cmd.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar));
                    cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                    cmd.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                    cmd.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                    cmd.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                    cmd.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
                    cmd.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));

                    cmd.Parameters["@TaskType"].Value = "Meeting";
                    cmd.Parameters["@StaffID"].Value = 6;
                    cmd.Parameters["@TaskDesc"].Value = "Meeting "+i.ToString();
                    cmd.Parameters["@StartDateTime"].Value = DateTime.Today.AddDays(i);
                    cmd.Parameters["@EndDateTime"].Value = DateTime.Today.AddDays(i);
                    cmd.Parameters["@TaskStatus"].Value = "Outstanding";
                    cmd.Parameters["@TaskPriority"].Value = "Normal";
                    cmd.Parameters["@TaskRemind"].Value = "No";

                    dr = cmd.ExecuteReader();
                    // Each pass overwrites ID, so only the most recent identity is kept.
                    if (dr.Read())
                        ID = Convert.ToInt32(dr["ID"]);
                    dr.Close();
                    cmd.Dispose();
                    tran.Commit();
                }
                return true;
            }
            catch (Exception err) //catch errors
            {
                if (tran != null) tran.Rollback();
                ErrorMsg = err.Message;
                System.Windows.Forms.MessageBox.Show(err.ToString());
                if (dr != null) dr.Close();
                this.Connection.Close();//close connection
                if (cmd != null) cmd.Dispose(); //cleans up command object
                if (tran != null) tran.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
                if (dr != null) dr.Close();//close datareader
                this.Connection.Close();//close connection
                if (cmd != null) cmd.Dispose(); //cleans up command object
                if (tran != null) tran.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        #endregion
        //Function to return Country of Practice
        public string GetPracticeCountry()
		{
			// Reads Country1 from the Address row that Settings.AddrID1 points to, using a
			// connection separate from Connection. Because of the left join, a missing address
			// gives DBNull, which becomes an empty string. If Settings has several rows, the last
			// one read wins. On a SqlException the method returns whatever was read so far
			// (usually "") and sets ErrorMsg. The result is trimmed.
			string strCountry = "";
			SqlConnection myConnection = new SqlConnection(sqlConn.ConnectionString);
			SqlCommand myCommand = new SqlCommand();
			try
			{
				// A newly built SqlConnection starts out closed, so this check only matters if the
				// code above it changes.
				if (myConnection.State == ConnectionState.Open) myConnection.Close();
				myConnection.Open();
				myCommand.Connection=myConnection;
				string strSQL = "Select A.Country1 ";
			    strSQL += "from Settings S ";
				strSQL += "Left Join Address A on S.AddrID1=A.ID ";
				myCommand.CommandText = strSQL;
				// oReader is a class field, and GetUDLeaveDescriptions reuses it, so these two
				// readers must not be open at the same time.
				oReader = myCommand.ExecuteReader();
				while(oReader.Read()){
				   strCountry = oReader["Country1"].ToString();					
				}
				oReader.Close();
				myConnection.Close();
				myCommand.Dispose();
			}
			catch (SqlException err) //catch errors
			{ 
                ErrorMsg = err.Message;
				myConnection.Close();
				myCommand.Dispose();
			}
			finally
			{
				
			}
            return strCountry.Trim();
		}
        //Get Settings leave descriptions, time units, diary and lunch hours and continuations
		private void GetUDLeaveDescriptions()
		{
			// Copies the Settings columns into the leave-description, time-unit, diary-hour,
			// lunch-hour and continuation fields. If there are several rows, the last row's values
			// win. On a SqlException the fields keep their earlier values and ErrorMsg is set.
			SqlConnection myConnection = new SqlConnection(sqlConn.ConnectionString);
			SqlCommand myCommand = new SqlCommand();
			try
			{
				if (myConnection.State == ConnectionState.Open) myConnection.Close();
				myConnection.Open();
				myCommand.Connection=myConnection;
				myCommand.CommandText = "Select UDLeave1Desc, UDLeave2Desc, UDLeave3Desc, UDLeave4Desc, UDLeave5Desc, WIPTrType, WIPMinutes, DiaryStartTime, DiaryEndTime, LunchStartTime, LunchEndTime, HolidayCont, TimeOffOTCont, StudyLeaveCont, ExamLeaveCont, PHolidayCont, UDLeave1Cont, UDLeave2Cont, UDLeave3Cont, UDLeave4Cont, UDLeave5Cont from Settings";
				oReader = myCommand.ExecuteReader();
				while(oReader.Read()){
					strUDLeave1Desc = oReader["UDLeave1Desc"].ToString().Trim();
					strUDLeave2Desc = oReader["UDLeave2Desc"].ToString().Trim();
					strUDLeave3Desc = oReader["UDLeave3Desc"].ToString().Trim();
					strUDLeave4Desc = oReader["UDLeave4Desc"].ToString().Trim();
					strUDLeave5Desc = oReader["UDLeave5Desc"].ToString().Trim();
					strTimeUnitType = oReader["WIPTrType"].ToString().Trim();
					// A value that fails to convert (for example DBNull, which Convert rejects) is
					// ignored, so the field keeps whatever it held before.
					try{dblMinutesPerTimeUnit  = Convert.ToDouble(oReader["WIPMinutes"]);} catch{}
					try{dtSettingDiaryWorkHrFrom  = Convert.ToDateTime(oReader["DiaryStartTime"]);} catch{}
					try{dtSettingDiaryWorkHrTo  = Convert.ToDateTime(oReader["DiaryEndTime"]);} catch{}	
					try{dtSettingLunchHrFrom  = Convert.ToDateTime(oReader["LunchStartTime"]);} catch{}
					try{dtSettingLunchHrTo  = Convert.ToDateTime(oReader["LunchEndTime"]);} catch{}
					//Continuation
					try{intHolidayCont = Convert.ToInt32(oReader["HolidayCont"]);}catch{intHolidayCont=0;}
					try{intTimeOffOTCont = Convert.ToInt32(oReader["TimeOffOTCont"]);}catch{intTimeOffOTCont=0;}
					try{intStudyLeaveCont = Convert.ToInt32(oReader["StudyLeaveCont"]);}catch{intStudyLeaveCont=0;}
					try{intExamLeaveCont = Convert.ToInt32(oReader["ExamLeaveCont"]);}catch{intExamLeaveCont=0;}
					try{intPHolidayCont = Convert.ToInt32(oReader["PHolidayCont"]);}catch{intPHolidayCont=0;}
					try{intUDLeave1Cont = Convert.ToInt32(oReader["UDLeave1Cont"]);}catch{intUDLeave1Cont=0;}
					try{intUDLeave2Cont = Convert.ToInt32(oReader["UDLeave2Cont"]);} catch {intUDLeave2Cont = 0; }
					try{intUDLeave3Cont = Convert.ToInt32(oReader["UDLeave3Cont"]);}catch{intUDLeave3Cont=0;}
					try{intUDLeave4Cont = Convert.ToInt32(oReader["UDLeave4Cont"]);}catch{intUDLeave4Cont=0;}
					try{intUDLeave5Cont = Convert.ToInt32(oReader["UDLeave5Cont"]);}catch{intUDLeave5Cont=0;}
				}
				oReader.Close();
				myConnection.Close();
				myCommand.Dispose();
			}
			catch (SqlException err) //catch errors
			{ 
                ErrorMsg = err.Message;
				myConnection.Close();
				myCommand.Dispose();
			}
			finally
			{
				
			}
		}
        //Function: Insert Public Holidays not yet in the diary
        public void InsertPublicHoliday()
		{
			// Expects CreateHoliday to have run already, because the loop reads Holiday[0] through
			// Holiday[intRecCnt - 1]. An intRecCnt of 0 means nothing is inserted.
			InitDatabaseFields();//Get Settings time.
            string strTaskDesc="";
            DateTime dtHolidayDate= new DateTime();
            DateTime dtStartDateTime = new DateTime();
            DateTime dtEndDateTime = new DateTime();
            string cCountry = "";
			for(int i=0;i<=intRecCnt-1;i++)
			{
                strTaskDesc = Holiday[i].HolidayDescription.Trim();
                cCountry = Holiday[i].CountryDesc.Trim();
				dtHolidayDate = Convert.ToDateTime(Holiday[i].HolidayDate.Trim());
				// The start and end are built as text and parsed back, so the result depends on
				// how the current culture writes short dates. Hours and minutes are not
				// zero-padded: intStartHour 9 with intStartMinute 0 gives "<short date> 9:0".
				dtStartDateTime = Convert.ToDateTime((dtHolidayDate.ToShortDateString() + " " + intStartHour.ToString() + ":" + intStartMinute.ToString()));
				dtEndDateTime = Convert.ToDateTime(dtHolidayDate.ToShortDateString() + " " + intEndHour.ToString() + ":" + intEndMinute.ToString());
                // The check is given the holiday date rather than the built start time, and it
                // matches by calendar day, so the hour settings do not affect whether a duplicate
                // is found. New rows go through the four-argument InsertPublicHoliday overload.
                if (!IsPublicHolidayExist(strTaskDesc, cCountry, dtHolidayDate))
                    InsertPublicHoliday(strTaskDesc, dtStartDateTime, dtEndDateTime, cCountry);
			}
		}
        //Function: Check if Holiday already inserted, return true/false
        public bool IsPublicHolidayExist(string TaskDesc, string CountryDesc, DateTime dtStartdate)
		{
			// Convert.ToDateTime(null) gives DateTime.MinValue, so an unset date counts as already
			// existing and is never inserted.
			if(dtStartdate==Convert.ToDateTime(null)) return true;
			bool blVal = false;
			int intCnt=0;
			// Matching on the year, month and day parts means a row at any time on that day
			// counts. Any count above zero returns true.
			string strSQL = "select count(*) as Cnt from TASK WHERE TaskType='PHoliday' and TaskDesc=@TaskDesc and CountryDesc=@CountryDesc ";
			strSQL+=" and Year(StartDateTime)=@Year and Month(StartDateTime)=@Month and Day(StartDateTime)=@Day ";
			SqlCommand cmd = new SqlCommand(strSQL,this.Connection);
			cmd.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
			cmd.Parameters.Add(new SqlParameter("@CountryDesc", SqlDbType.VarChar));
			cmd.Parameters.Add(new SqlParameter("@Year",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@Month",SqlDbType.Int));
			cmd.Parameters.Add(new SqlParameter("@Day",SqlDbType.Int));
			cmd.Parameters["@TaskDesc"].Value=TaskDesc;
			cmd.Parameters["@CountryDesc"].Value=CountryDesc;
			cmd.Parameters["@Year"].Value=dtStartdate.Year;
			cmd.Parameters["@Month"].Value=dtStartdate.Month;
			cmd.Parameters["@Day"].Value=dtStartdate.Day;
			SqlDataReader dr = null;
			try
			{
				// Runs on the shared Connection and leaves it open when the query succeeds. On a
				// SqlException it closes the connection and returns false, so InsertPublicHoliday
				// goes ahead and inserts that holiday.
				if(Connection.State == ConnectionState.Closed)
				{
					Connection.Open(); //open DB Connection
				} 
				dr = cmd.ExecuteReader();
				if(dr.Read()) intCnt = Convert.ToInt32(dr["Cnt"]);	
				if(intCnt>0) blVal= true;	
				dr.Close();
				cmd.Dispose();
			}
			catch (SqlException err) //catch errors
			{ 
                ErrorMsg = err.Message;				
				Connection.Close();
				if (dr != null) dr.Close();
				cmd.Dispose();
			}
			return blVal;
		}
        //Function to store public holiday
		public void CreateHoliday()
		{
			// The array size of 629 is fixed here, and SetHoliday is responsible for filling each
			// slot. This method must run before InsertPublicHoliday reads Holiday.
			intRecCnt=629;
			Holiday = new RecordHoliday[intRecCnt];
			if(intRecCnt==0) return;
			SetHoliday();
		} 
	}  
}
