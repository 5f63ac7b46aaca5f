/*
 * Holds one diary task as a flat set of private fields behind public get/set properties, and saves
 * it as a new row in the TASK table. A caller assigns Connection and UserID, fills the task,
 * scheduling and billing properties, and then calls InsertData. InsertData opens the connection if
 * needed and runs the insert inside a local transaction. It writes the new identity back into ID,
 * and on any exception it stores the message in ErrorMsg and returns false. InitDatabaseFields
 * resets the public holiday table and copies the configured working-day start and end into the
 * hour and minute fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;

namespace VelroZo
{	
	// DATA
	public partial class DiaryData
	{	        
        #region data
        /// <summary>
        /// Task key; it stays 0 until a successful InsertData replaces it with the identity value
        /// the database returns.
        /// </summary>
        private int intTaskID = 0;
        private int intRefID = 0;
        /// <summary>
        /// String fields start as empty strings rather than null, so unset ones reach the database
        /// as empty text, not NULL. TaskDesc and TaskNotes are the only ones InsertData turns into
        /// NULL, and only when they have been set to null.
        /// </summary>
        private string strTaskType = "";
        private int intStaffID = 0;
        private int intClientID = 0;
        private int intJobID = 0;
        private int intSupplierID = 0;
        private int intAssignToID = 0;
        private int intCallTypeID = 0;
        private int intContactID = 0;
        private int intFolderID = 0;
        private string strTaskDesc = "";
        private string strContactName = "";
        /// <summary>
        /// new DateTime(1,1,1) equals DateTime.MinValue and serves as the "no date" value for every
        /// date field here. InsertData sends NULL instead of this value for FromDate and ToDate,
        /// and for the dates IsBlankDate reports as blank.
        /// </summary>
        private DateTime dtStartDateTime = new DateTime(1,1,1);
        private DateTime dtEndDateTime = new DateTime(1,1,1);
        private string strStartTime = "";
        private string strEndTime = "";
        private string strTaskStatus = "";
        private string strTaskPriority = "";
        private string strLocation = "";
        private string strTaskRemind = "";
        private string strAllDay = "";
        private string strOffSite = "";
        private DateTime dtDateModified = new DateTime(1,1,1);
        private DateTime dtRemindTime = new DateTime(1,1,1);
        private DateTime dtSnoozeDateTime = new DateTime(1,1,1);
        private string strTaskNotes = "";
        private string strContinuingTask = "";
        private int intWIPID = 0;
        private int intCostID = 0;
        private int intActivityID = 0;
        private int intRateID = 0;
        /// <summary>
        /// Billing figures are passed to the database as SQL float; no rounding is applied here.
        /// </summary>
        private double dblUnit = 0.0;
        private double dblRateAmount =0.0;
        private double dblAmount = 0.0;
        private int intWIPRefID = 0;
        private string strFrequency = "";
        private string strDaily = "";
        private int intWeekNo = 0;
        private string strWeekDay = "";
        private int intMonthlyDay = 0;
        private int intMonthlyMonth = 0;
        private int intYearlyMonth = 0;
        private int intYearlyDay = 0;
        private DateTime dtFromDate = new DateTime(1,1,1);
        private int intNoofEntries = 0;
        private DateTime dtToDate = new DateTime(1,1,1);
        private string strIsRecurrence = "";
        private string strRecID = "";
        private string strRecAllDay = "";
        private int intLabel = 0;
        private int intRecurrenceType = 0;
        private int intDayOfMonth = 0;
        private int intDayOfWeekMask = 0;
        private string strDuration = "";
        private DateTime dtEndTime = new DateTime(1,1,1);
        private string strInstance = "";
        private int intInterval = 0;
        private int intMonthOfYear = 0;
        private int intWeekOfMonths = 0;
        private int intWeekDays = 0;
        private string strNoEndDate = "";
        private int intOccurrences = 0;
        private DateTime dtPatternStartDate = new DateTime(1,1,1);
        private DateTime dtPatternEndDate = new DateTime(1,1,1);
        private DateTime dtStartTime = new DateTime(1,1,1);
        private int intRange = 0;
        private string strRecDescription = "";
        private string strRecurrenceInfo = "";
        private int intOriginalID = 0;
        private string strErrMsg = "";
        private string strAttachment = "";
        private string strHasAttachment = "";
        private int intRecCnt = 0;
        
        /// <summary>
        /// Start and end of the working day as separate hour and minute numbers, filled by
        /// InitDatabaseFields from the work-hour settings below.
        /// </summary>
        private int intStartHour = 0;
        private int intStartMinute = 0;
        private int intEndHour = 0;
        private int intEndMinute = 0;
        
        private string strApproved = "";
        private int intApprovedBy = 0;
        private string strUDLeave1Desc = "";
        private string strUDLeave2Desc = "";
        private string strUDLeave3Desc = "";
        private string strUDLeave4Desc = "";
        private string strUDLeave5Desc = "";
        private string strTimeUnitType = "";
        private double dblMinutesPerTimeUnit = 0.0;
        /// <summary>
        /// These settings are built from the clock when the object is created, so their date part
        /// is that day. Only the hour and minute of the work-hour pair are read here, giving 8:00
        /// and 17:00 unless the fields are changed first.
        /// </summary>
        private DateTime dtSettingDiaryWorkHrFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,8,0,0);
        private DateTime dtSettingDiaryWorkHrTo = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,17,0,0);
        /// <summary>
        /// Lunch break of 12:00 to 13:00 on the creation day, using the same construction as the
        /// work hours.
        /// </summary>
        private DateTime dtSettingLunchHrFrom = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,12,00,0);
        private DateTime dtSettingLunchHrTo = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,13,00,0);
		
        private int intHolidayCont = 0;
        private int intTimeOffOTCont = 0;
        private int intStudyLeaveCont = 0;
        private int intExamLeaveCont = 0;
        private int intPHolidayCont = 0;
        private int intUDLeave1Cont = 0;
        private int intUDLeave2Cont = 0;
        private int intUDLeave3Cont = 0;
        private int intUDLeave4Cont = 0;
        private int intUDLeave5Cont = 0;
        #endregion


        /// <summary>
        /// Caller-supplied connection shared by every database call on this object; InsertData
        /// opens it when closed and always closes it before returning.
        /// </summary>
        private SqlConnection sqlConn;
        private SqlDataReader oReader;
		public DiaryData()
		{
            
		}
        #region Task Properties
        //All properties:
        
        public int ID
        {
            // Written back by InsertData after a successful insert, so reading ID afterwards gives
            // the new row's key.
            get{return intTaskID;}
            set{intTaskID = value;}
        }
        public int RefID
        {
            get{return intRefID;}
            set{intRefID =value;}
        }
        public string TaskType
        {
            get{return strTaskType;}
            set{strTaskType = value;}
        }
        public int StaffID
        {
            get{return intStaffID;}
            set{intStaffID = value;}
        }
        public int ClientID
        {
            get{return intClientID;}
            set{intClientID = value;}
        }
        public int JobID
        {
            get{return intJobID;}
            set{intJobID = value;}
        }
        public int SupplierID
        {
            get{return intSupplierID;}
            set{intSupplierID = value;}
        }
        public int AssignToID
        {
            get{return intAssignToID;}
            set{intAssignToID = value;}
        }
        public int FolderID
        {
            get{return intFolderID;}
            set{intFolderID = value;}
        }
        public int CallTypeID
        {
            get{return intCallTypeID;}
            set{intCallTypeID = value;}
        }
		
		private string strCallType;
		/// <summary>
		/// Display text kept alongside CallTypeID; InsertData stores only the ID.
		/// </summary>
		public string CallType { get => strCallType; set => strCallType = value; }
        public int ContactID
        {
            get{return intContactID;}
            set{intContactID = value;}
        }
        public string ContactName
        {
            get{return strContactName;}
            set{strContactName = value;}
        }
        public string TaskDesc
        {
            get{return strTaskDesc;}
            set{strTaskDesc = value;}
        }
        public DateTime StartDateTime
        {
            // Sent to the StartDateTime column, or NULL when IsBlankDate reports it as blank.
            get{return dtStartDateTime;}
            set{dtStartDateTime = value;}
        }
        public DateTime EndDateTime
        {
            get{return dtEndDateTime;}
            set{dtEndDateTime = value;}
        }
        /// <summary>
        /// Free-text times kept apart from StartDateTime and EndDateTime; InsertData does not write
        /// them.
        /// </summary>
        public string StartTime
        {
            get{return strStartTime;}
            set{strStartTime = value;}
        }
        public string EndTime
        {
            get{return strEndTime;}
            set{strEndTime = value;}
        }
        public string TaskStatus
        {
            get{return strTaskStatus;}
            set{strTaskStatus = value;}
        }
        public string TaskPriority
        {
            get{return strTaskPriority;}
            set{strTaskPriority = value;}
        }
        public string Location
        {
            get{return strLocation;}
            set{strLocation = value;}
        }
        public string TaskRemind
        {
            get{return strTaskRemind;}
            set{strTaskRemind = value;}
        }
        public string AllDay
        {
            get{return strAllDay;}
            set{strAllDay = value;}
        }
        public string OffSite
        {
            get{return strOffSite;}
            set{strOffSite = value;}
        }
        
        public DateTime DateModified
        {
            // Read-only: nothing in this class assigns dtDateModified, so it keeps its
            // DateTime(1,1,1) default unless set elsewhere in the class.
            get{return dtDateModified;}
        }
        public DateTime RemindTime
        {
            get{return dtRemindTime;}
            // Also used as the first snooze time when the row is inserted.
            set{dtRemindTime = value;}
        }
        public DateTime SnoozeDateTime
        {
            get{return dtSnoozeDateTime;}
            set{dtSnoozeDateTime = value;}
        }
        public string TaskNotes
        {
            get{return strTaskNotes;}
            set{strTaskNotes = value;}
        }
        public string ContinuingTask
        {
            get{return strContinuingTask;}
            set{strContinuingTask = value;}
        }
        /// <summary>
        /// Must be assigned before InsertData is called, because its State is read without a null
        /// check.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return sqlConn;
            }
            set{sqlConn = value;}
        }
        private int intUserID;
		/// <summary>
		/// Written to the CreatedBy column of each inserted row.
		/// </summary>
		public int UserID 
		{
			get {return intUserID;}
			set{intUserID = value;}

		}
		public int WIPID 
		{
			get {return intWIPID;}
			set{intWIPID = value;}
		}
		
		public int CostID 
		{
			get {return intCostID;}
			set{intCostID = value;}
		}
		public int ActivityID 
		{
			get {return intActivityID;}
			set{intActivityID = value;}
		}
		public int RateID 
		{
			get {return intRateID;}
			set{intRateID = value;}
		}
		public double Unit
		{
			get {return dblUnit;}
			set{dblUnit = value;}
		}
		public double RateAmount 
		{
			get {return dblRateAmount;}
			set{dblRateAmount = value;}
		}
		public double Amount 
		{
			get {return dblAmount;}
			set{dblAmount = value;}
		}
		public int WIPRefID
		{
			get {return intWIPRefID;}
			set{intWIPRefID = value;}
		}
		public string ErrorMsg
		{
			// Holds the exception message from the last failed InsertData; a successful call does
			// not clear it.
			get {return strErrMsg;}
			set{strErrMsg = value;}
		}
		private string strTempValue;
		public string TempValue
		{
			get {return strTempValue;}
			set{strTempValue = value;}
		}
		public string  Frequency
		{
			get {return strFrequency;}
			set{strFrequency = value;}
		}
		public string DailyDay
		{
			// Backed by strDaily and saved as Daily_Day.
			get {return strDaily;}
			set{strDaily = value;}
		}
		public int WeekNo
		{
			// Saved as Weekly_No; the backing field is named intWeekNo.
			get {return intWeekNo;}
			set{intWeekNo = value;}
		}
		public string WeeklyWeek
		{
			// Backed by strWeekDay and saved as Weekly_Week.
			get {return strWeekDay;}
			set{strWeekDay = value;}
		}
		public int MonthDay
		{
			// Backed by intMonthlyDay and saved as Monthly_Day.
			get {return intMonthlyDay;}
			set{intMonthlyDay = value;}
		}
		public int MonthlyMonth
		{
			get {return intMonthlyMonth;}
			set{intMonthlyMonth = value;}
		}
		public int YearlyMonth
		{
			get {return intYearlyMonth;}
			set{intYearlyMonth = value;}
		}
		public int YearlyDay
		{
			get {return intYearlyDay;}
			set{intYearlyDay = value;}
		}
		public DateTime FromDate
		{
			// Saved as StartDate, or NULL while it still equals DateTime.MinValue.
			get {return dtFromDate;}
			set{dtFromDate = value;}
		}
		public int NoOfEntries
		{
			// Saved unchanged as NoOfEntries, so 0 is stored as 0 and not as NULL.
			get {return intNoofEntries;}
			set{intNoofEntries = value;}
		}
		public DateTime ToDate
		{
			// Saved as EndDate, or NULL while it still equals DateTime.MinValue.
			get {return dtToDate;}
			set{dtToDate = value;}
		}
		public string IsRecurrence
		{
			// From here to OriginalID the recurrence-pattern properties only hold values;
			// InsertData writes none of them.
			get {return strIsRecurrence;}
			set{strIsRecurrence = value;}
		}
		public string RecAllDay
		{
			get {return strRecAllDay;}
			set{strRecAllDay = value;}
		}
		public string RecID
		{
			get {return strRecID;}
			set{strRecID = value;}
		}
		public int RecurrenceType
		{
			get {return intRecurrenceType;}
			set{intRecurrenceType = value;}
		}
		public int DayOfMonth
		{
			get {return intDayOfMonth;}
			set{intDayOfMonth = value;}
		}
		public int DayOfWeekMask
		{
			get {return intDayOfWeekMask;}
			set{intDayOfWeekMask = value;}
		}
		public string Duration
		{
			get {return strDuration;}
			set{strDuration = value;}
		}
		public DateTime RecEndTime
		{
			// Backed by dtEndTime, which is separate from EndDateTime; setting one does not change
			// the other.
			get {return dtEndTime;}
			set{dtEndTime = value;}
		}
		public string Instance
		{
			get {return strInstance;}
			set{strInstance = value;}
		}
		public int Interval
		{
			get {return intInterval;}
			set{intInterval = value;}
		}
		public int MonthOfYear
		{
			get {return intMonthOfYear;}
			set{intMonthOfYear = value;}
		}
		public int WeekOfMonths
		{
			get {return intWeekOfMonths;}
			set{intWeekOfMonths = value;}
		}
		public int WeekDays
		{
			get {return intWeekDays;}
			set{intWeekDays = value;}
		}
		public string NoEndDate
		{
			get {return strNoEndDate;}
			set{strNoEndDate = value;}
		}
		public int Occurrences
		{
			get {return intOccurrences;}
			set{intOccurrences = value;}
		}
		public DateTime PatternStartDate
		{
			get {return dtPatternStartDate;}
			set{dtPatternStartDate = value;}
		}
		public DateTime PatternEndDate
		{
			get {return dtPatternEndDate;}
			set{dtPatternEndDate = value;}
		}
		public DateTime RecStartTime
		{
			// Backed by dtStartTime, which is separate from both StartDateTime and the StartTime
			// string.
			get {return dtStartTime;}
			set{dtStartTime = value;}
		}
		public int Range
		{
			get {return intRange;}
			set{intRange = value;}
		}
		public int Label
		{
			get {return intLabel;}
			set{intLabel = value;}
		}
		public string RecDescription
		{
			get {return strRecDescription;}
			set{strRecDescription = value;}
		}
		public string RecurrenceInfo
		{
			get {return strRecurrenceInfo;}
			set{strRecurrenceInfo = value;}
		}
		private int intIndex;
		public int Index
		{
			get {return intIndex;}
			set{intIndex = value;}
		}
		private int intType;
		public int Type
		{
			get {return intType;}
			set{intType = value;}
		}
		public int OriginalID
		{
			get {return intOriginalID;}
			set{intOriginalID = value;}
		}
		public string Attachments
		{
			// Saved into the NText Attachment column, so long text is not cut to a varchar size.
			get {return strAttachment;}
			set{strAttachment = value;}
		}
		public string HasAttachment
		{
			get {return strHasAttachment;}
			set{strHasAttachment = value;}
		}
		
		
		public int StartHour
		{
			get {return intStartHour;}
			set{intStartHour = value;}
		}
		
		public int StartMinute
		{
			get {return intStartMinute;}
			set{intStartMinute = value;}
		}
		
		public int EndHour
		{
			get {return intEndHour;}
			set{intEndHour = value;}
		}
		
		public int EndMinute
		{
			get {return intEndMinute;}
			set{intEndMinute = value;}
		}
		
		public string Approved
		{
			get {return strApproved;}
			set{strApproved = value;}
		}
        public int ApprovedBy
        {
            get {return intApprovedBy;}
            set{intApprovedBy = value;}
        }

        #endregion
         
        
        #region Methods
         
        /// <summary>
        /// Inserts the current property values as one new TASK row and returns true on success,
        /// with ID set to the new key. On failure it rolls back, records and shows the error, and
        /// returns false. The connection ends closed either way, and the wait cursor is shown only
        /// while the call runs.
        /// </summary>
        public bool InsertData()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // The trailing SELECT @@IDENTITY runs in the same batch, so the reader opened below
            // receives the identity generated by this insert as a one-row result named ID.
            string strSQL = "INSERT INTO TASK (TaskType, StaffID, ClientID, JobID, SupplierID, AssignToID, FolderID, CallTypeID, ContactID,"+
                "ContactName, TaskDesc, StartDateTime, EndDateTime, TaskStatus, TaskPriority, Location, TaskRemind, " +
                "RemindTime, TaskNotes, ContinuingTask, CreatedBy, CreatedOn,Status,SnoozeDateTime,SnoozeStatus,"+
                "WipID,ActivityID,CostID,Amount,Unit,RateID,RateAmount,RefID," +
                "Frequency,Daily_Day,Weekly_No,"+
                "Weekly_Week,Monthly_Day,Monthly_Month,"+
                "Yearly_Month,Yearly_Day,StartDate,NoOfEntries,EndDate,NoEndDate,AllDay,OffSite,Attachment,HasAttachment)  "+
                "VALUES (@TaskType, @StaffID, @ClientID, @JobID, @SupplierID, @AssignToID, "+
                "@FolderID, @CallTypeID, @ContactID,"+
                "@ContactName, @TaskDesc, @StartDateTime, @EndDateTime, @TaskStatus, @TaskPriority, @Location, "+
                "@TaskRemind, @RemindTime, @TaskNotes, @ContinuingTask, @CreatedBy, @CreatedOn,"+
                "@Status,@SnoozeDateTime,@SnoozeStatus ,"+
                "@WipID,@ActivityID,@CostID,@Amount,@Unit,@RateID,@RateAmount,@RefID,"+
                "@Frequency,@Daily_Day,@Weekly_No,"+
                "@Weekly_Week,@Monthly_Day,@Monthly_Month,"+
                "@Yearly_Month,@Yearly_Day,@StartDate,@NoOfEntries,@EndDate,@NoEndDate,"+
                "@AllDay,@OffSite,@Attachment,@HasAttachment)  " +
				"SELECT @@IDENTITY AS ID"; 
			
			// Declared before the try block so the catch and finally blocks can clean up whatever
			// was created before an exception.
			SqlDataReader nReader = null;	
            SqlCommand myCommand = null;
			SqlTransaction myTrans = null;   
			try
			{ 	
				myCommand  = new SqlCommand(strSQL, this.Connection);
                // Only a closed connection is opened; one that is already open is reused, but it
                // is still closed at the end.
                if (this.Connection.State == System.Data.ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
				// The command must be given the transaction, because SqlClient refuses to run a
				// command that lacks it while a local transaction is pending on the connection.
				myTrans = this.Connection.BeginTransaction();
				myCommand.Transaction = myTrans;
				// Parameters are matched to the placeholders by name, so their order here does not
				// have to follow the column list. Every placeholder in the SQL needs a matching
				// entry, or execution fails.
				myCommand.Parameters.Add(new SqlParameter("@TaskType", SqlDbType.VarChar)); 
                myCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@AssignToID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@FolderID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@CallTypeID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ContactID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ContactName", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                myCommand.Parameters.Add(new SqlParameter("@TaskStatus", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@TaskPriority", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@Location", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@TaskRemind", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@RemindTime", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@TaskDesc", SqlDbType.VarChar));
                // NText lets notes run past any varchar limit.
                myCommand.Parameters.Add(new SqlParameter("@TaskNotes", SqlDbType.NText));
				myCommand.Parameters.Add(new SqlParameter("@ContinuingTask", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@SnoozeDateTime", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@SnoozeStatus", SqlDbType.VarChar));
				
				myCommand.Parameters.Add(new SqlParameter("@WipID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@CostID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
				myCommand.Parameters.Add(new SqlParameter("@Unit", SqlDbType.Float));
				myCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@RateAmount", SqlDbType.Float));
				myCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@Daily_Day", SqlDbType.VarChar));
				
				myCommand.Parameters.Add(new SqlParameter("@Weekly_No", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@Weekly_Week", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@Monthly_Day", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@Monthly_Month", SqlDbType.Int));
				 
                myCommand.Parameters.Add(new SqlParameter("@Yearly_Month", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@Yearly_Day", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
				myCommand.Parameters.Add(new SqlParameter("@EndDate", SqlDbType.DateTime));
				myCommand.Parameters.Add(new SqlParameter("@NoEndDate", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@AllDay", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@OffSite", SqlDbType.VarChar));
				myCommand.Parameters.Add(new SqlParameter("@Attachment", SqlDbType.NText));
                myCommand.Parameters.Add(new SqlParameter("@HasAttachment", SqlDbType.VarChar));

				// define parameter
                if (TaskNotes == null) myCommand.Parameters["@TaskNotes"].Value = Convert.DBNull; 
				else myCommand.Parameters["@TaskNotes"].Value = TaskNotes.Trim(); 
                // A null description becomes SQL NULL; an empty string stays empty.
                if (TaskDesc == null) myCommand.Parameters["@TaskDesc"].Value = Convert.DBNull; 
                else myCommand.Parameters["@TaskDesc"].Value = TaskDesc.Trim();
                myCommand.Parameters["@TaskType"].Value = TaskType;
                myCommand.Parameters["@ContinuingTask"].Value = ContinuingTask;
                myCommand.Parameters["@StaffID"].Value = StaffID;
                myCommand.Parameters["@ClientID"].Value = ClientID;
                myCommand.Parameters["@JobID"].Value = JobID;
                myCommand.Parameters["@SupplierID"].Value = SupplierID;
                myCommand.Parameters["@AssignToID"].Value = AssignToID;
                myCommand.Parameters["@FolderID"].Value = FolderID;
                myCommand.Parameters["@CallTypeID"].Value = CallTypeID;
                myCommand.Parameters["@ContactID"].Value = ContactID;
                myCommand.Parameters["@ContactName"].Value = ContactName;	
                
                // Dates that IsBlankDate rejects go in as NULL instead of a sentinel value.
                if (IsBlankDate(StartDateTime))
                {
                    myCommand.Parameters["@StartDateTime"].Value = System.DBNull.Value;
                }
                else
                {
                    myCommand.Parameters["@StartDateTime"].Value = StartDateTime; 
                }
                if (IsBlankDate(EndDateTime))
                {
                    myCommand.Parameters["@EndDateTime"].Value = System.DBNull.Value; 
                }
                else
                {
                    myCommand.Parameters["@EndDateTime"].Value = EndDateTime; 
                }
                myCommand.Parameters["@TaskStatus"].Value = TaskStatus;
                myCommand.Parameters["@TaskPriority"].Value = TaskPriority;
                myCommand.Parameters["@Location"].Value = Location;	
                myCommand.Parameters["@TaskRemind"].Value = TaskRemind;
                // A new row starts with its snooze time equal to its reminder time. Both are NULL
                // when there is no reminder.
                if (IsBlankDate(RemindTime))
                {
                    myCommand.Parameters["@RemindTime"].Value = System.DBNull.Value;
                    myCommand.Parameters["@SnoozeDateTime"].Value = System.DBNull.Value;
                }
                else
                {
                    myCommand.Parameters["@RemindTime"].Value = RemindTime;
                    myCommand.Parameters["@SnoozeDateTime"].Value = RemindTime;
                }
                // The creator is taken from UserID and the creation time from the local clock at
                // save time, not from any task property.
                myCommand.Parameters["@CreatedBy"].Value = UserID;
                myCommand.Parameters["@CreatedOn"].Value = DateTime.Now;
				// Every inserted row starts with Status "Yes" and SnoozeStatus "No", whatever the
				// properties hold.
				myCommand.Parameters["@Status"].Value = "Yes";
				myCommand.Parameters["@SnoozeStatus"].Value = "No";
				myCommand.Parameters["@WipID"].Value = WIPID;
				myCommand.Parameters["@ActivityID"].Value = ActivityID;
				myCommand.Parameters["@CostID"].Value = CostID;
				myCommand.Parameters["@Amount"].Value = Amount;
				myCommand.Parameters["@Unit"].Value = Unit;
				myCommand.Parameters["@RateID"].Value = RateID;
				myCommand.Parameters["@RateAmount"].Value = RateAmount;
				myCommand.Parameters["@RefID"].Value = RefID;
				myCommand.Parameters["@Frequency"].Value = Frequency;
				myCommand.Parameters["@Daily_Day"].Value = DailyDay;
				myCommand.Parameters["@Weekly_No"].Value = WeekNo;
				myCommand.Parameters["@Weekly_Week"].Value = WeeklyWeek;
				myCommand.Parameters["@Monthly_Day"].Value = MonthDay;
				myCommand.Parameters["@Monthly_Month"].Value = MonthlyMonth;
				myCommand.Parameters["@Yearly_Month"].Value = YearlyMonth;
				myCommand.Parameters["@Yearly_Day"].Value = YearlyDay;
				// Convert.ToDateTime(null) yields DateTime.MinValue, the same value as the
				// DateTime(1,1,1) default, so an unset FromDate is stored as NULL.
				if (FromDate == Convert.ToDateTime(null))
                {
                    myCommand.Parameters["@StartDate"].Value = System.DBNull.Value;
                }
                else
                {
                    myCommand.Parameters["@StartDate"].Value = FromDate;
                }
				myCommand.Parameters["@NoOfEntries"].Value = NoOfEntries;

                // Same test for ToDate: the untouched default gives a NULL EndDate.
                if (ToDate == Convert.ToDateTime(null))
                {
                    myCommand.Parameters["@EndDate"].Value = System.DBNull.Value;
                }
                else
                {
                    myCommand.Parameters["@EndDate"].Value = ToDate;
                }
				myCommand.Parameters["@NoEndDate"].Value = NoEndDate;
				myCommand.Parameters["@AllDay"].Value = AllDay;
				myCommand.Parameters["@OffSite"].Value = OffSite;
				myCommand.Parameters["@Attachment"].Value = Attachments;
                myCommand.Parameters["@HasAttachment"].Value = HasAttachment;
					
				//end of parameter
					
				nReader = myCommand.ExecuteReader(); 
					
				// ID changes only if the batch returned a row, so if no row comes back it keeps
				// its earlier value.
				if (nReader.Read()) ID = Convert.ToInt32(nReader["ID"]);
				// The reader is closed before Commit, because the connection cannot run the commit
				// while a data reader is still open on it.
				nReader.Close();					
				myCommand.Dispose();
                // The commit comes after the identity has been read, so a failure at any earlier
                // step leaves no row behind once the rollback below runs.
                myTrans.Commit();
			}
			catch (Exception ex)
			{ 
				// Rollback only runs if BeginTransaction was reached; errors before that, such as
				// failing to open the connection, go straight to the error report.
				if (myTrans != null) myTrans.Rollback();
                // The short message goes into ErrorMsg for the caller, while the user sees the
                // full exception text in a message box.
                ErrorMsg = ex.Message; 
                System.Windows.Forms.MessageBox.Show(ex.ToString());
				if (nReader != null) nReader.Close();
				this.Connection.Close();
				myCommand.Dispose();
				if (myTrans != null) myTrans.Dispose();
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return false;
			}
			finally
			{
				// The finally block runs on both the success and failure paths, so the connection
				// is always closed and the cursor reset, even when the connection was open before
				// the call.
				if (nReader != null) nReader.Close();
				this.Connection.Close();
				myCommand.Dispose();
				if (myTrans != null) myTrans.Dispose();
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
			// Reached only when the try block completed, the catch having already returned false.
			return true;
		}

		#endregion

        #region Public Holiday Data
        /// <summary>
        /// Public holiday rows, replaced with a new empty table on each call to InitDatabaseFields.
        /// </summary>
        private DataTable dtblPublicHolidays;
        /// <summary>
        /// Replaces any earlier public holiday table with a new empty one and takes the working
        /// hours (Settings DiaryStartTime and DiaryEndTime) as the start and end of a holiday.
        /// </summary>
        public  void InitDatabaseFields()
        {
            // Replacing the table drops any rows and columns loaded earlier.
            dtblPublicHolidays = new DataTable();
            // Runs before the work hours are read, so any change this call makes to the work-hour
            // fields is included in the values copied below.
            GetUDLeaveDescriptions();
            // With the initial settings this gives StartHour 8, StartMinute 0, EndHour 17 and
            // EndMinute 0.
            intStartHour = dtSettingDiaryWorkHrFrom.Hour;
            intStartMinute = dtSettingDiaryWorkHrFrom.Minute;
            intEndHour = dtSettingDiaryWorkHrTo.Hour;
            intEndMinute = dtSettingDiaryWorkHrTo.Minute;

        }
        /// <summary>
        /// Public array with no value set by this code; it stays null until the caller or other
        /// code in the class fills it.
        /// </summary>
        public RecordHoliday[] Holiday;
        #endregion
    }
}
