/*
 * Reads diary tasks from SQL Server into DataTables for a grid and works out how many days each
 * leave task takes up. FetchDriveToOutlookGridData builds a parameterised query from a
 * comma-separated type list and optional date, staff and status filters. It then copies each
 * reader row into a table with a fixed set of columns, turning blank values into defaults.
 * FetchPlannedLeaveData first loads holiday and weekend rows into the shared dtblPublicHolidays
 * field. It then walks each leave task day by day, skipping holidays and off days, and turns each
 * remaining day's working minutes (less lunch) into a fraction of a day. Both methods use the
 * class's Connection, opening it if it is closed and closing it on a SqlException.
 */
using System;

using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace VelroZo
{
    public partial class DiaryData
    {
        /// <summary>
        /// Returns the filled table, or null when SQL Server raises an error; in that case the
        /// message is left in ErrorMsg. Only SqlException is caught, so a stored value that fails
        /// Convert parsing is thrown to the caller.
        /// </summary>
        public DataTable FetchDriveToOutlookGridData(string strType, DateTime dtFromDate, DateTime dtToDate, bool boolAll)
        {
            // The wait cursor is set back to Cursors.Default on both the success path and the
            // SqlException path.
            Cursor.Current = Cursors.WaitCursor;

            // Scratch values that are set again for every reader row before being copied into the
            // output row.
            DateTime dtRemindTime, dtDateTime, dtEndDateTime, dtLastChangedOn;
            Int32 intRefID;
            string strIsRecurrence;
            int intType;
            int intDayNumber;
            int intDayOfWeekMask;
            DateTime dtEndTime;
            int intPeriodicity;
            int intMonthOfYear;
            int intWeekOfMonth;
            int intWeekDays;
            string strNoEndDate;
            int intOccurrenceCount;
            DateTime dtPatternStartDate;
            DateTime dtPatternEndDate;
            DateTime dtStartTimePRA;
            int intRange;
            int intOrigID;

            DataTable dtblFetch = new DataTable();
            // The type list is split into separate values so that each one can be bound as its own
            // parameter instead of being pasted into the SQL text.
            string[] arrTaskTypes = SplitTaskTypes(strType);
            string strTypeParams = "";
            // Builds one placeholder per type. For example, two types give "@TASKTYPE0,
            // @TASKTYPE1", which goes inside the IN (...) clause below.
            for (int i = 0; i < arrTaskTypes.Length; i++)
                strTypeParams = strTypeParams + (i > 0 ? ", " : "") + "@TASKTYPE" + i.ToString();

            // The TaskDetail join filters on @STAFFID, so that parameter is referenced even when
            // no staff filter is added later. The History test keeps rows where History is
            // anything other than 'Yes', including NULL.
            string strSelect = @"SELECT T.ID, T.TASKTYPE, T.CONTACTNAME AS CONTACT, " +
            "S.NAME AS STAFFNAME, NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME, " +
              "NSU.NAME AS SUPPLIERNAME, T.TASKDESC, T.STARTDATETIME, T.EndDateTime, T.StaffID," +
              "SC.Name as CreatedByName ,T.AssignToID, T.CallTypeID, SA.Name as AssignToStaffName, CT.Description as CallType," +
            " T.TASKSTATUS, T.TASKPRIORITY, T.Location, T.History, T.TASKREMIND, T.REMINDTIME," +

                    " T.TASKNOTES, S.Name, T.RefID," +
                    "T.IsRecurrence,T.Type,T.DayNumber,T.DayOfWeekMask,T.EndTime,T.Periodicity,T.MonthOfYear,T.WeekOfMonth, " +
                    "T.WeekDays,T.NoEndDate,T.OccurrenceCount,T.PatternStartDate,T.PatternEndDate,T.StartTime,T.Range, " +
                    "T.AllDay,T.OffSite, T.LastChangedOn, T.CreatedOn,T.OriginalID,T.Attachment,T.HasAttachment " +
            "FROM TASK T " +
              "LEFT OUTER JOIN JOB J ON T.JOBID = J.ID " +
              "LEFT OUTER JOIN STAFF S ON T.STAFFID = S.ID " +
              "LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID " +
              "LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID " +
              "Left Join Supplier SU on T.SupplierID = SU.ID " +
              "Left Join Name NSU on NSU.ID = SU.NameID " +
              "Left Join Staff SA on T.AssignToID = SA.ID " +
              "Left Join Staff SC on T.CreatedBy = SC.ID " +
              "Left Join CommType CT on T.CallTypeID = CT.ID " +
              "Left Join TaskDetail TD on T.ID = TD.TaskID And TD.StaffID=@STAFFID " +
            "WHERE T.TASKTYPE IN (" + strTypeParams + ") AND (T.History != 'Yes' or T.History is null) ";


            // Each date bound goes into the SQL only when IsBlankDate returns false. The matching
            // parameter is added under the same test further down, so the SQL text and the
            // parameter list stay in step.
            if (!IsBlankDate(dtFromDate))
                strSelect = strSelect + " AND T.STARTDATETIME >= @FROMDATE ";

            if (!IsBlankDate(dtToDate))
                strSelect = strSelect + " AND T.STARTDATETIME <= @TODATE ";

            // When StaffID is positive, rows are kept if the staff member owns the task, is its
            // assignee, or is linked to it through TaskDetail. If the raw type string contains
            // PHoliday, rows with StaffID 0 are kept as well, so shared holiday entries still
            // appear.
            if (StaffID > 0)
            {
                strSelect = strSelect + " AND (T.STAFFID = @STAFFID OR T.AssignToID = " + intStaffID.ToString() + " OR TD.StaffID=@STAFFID ";
                if (strType.IndexOf("PHoliday") > -1)
                    strSelect = strSelect + " OR T.STAFFID=0 ) ";
                else
                    strSelect = strSelect + ") ";
            }

            // Unless boolAll is set, completed tasks are hidden. A NULL status counts as not
            // completed.
            if (!boolAll)
                strSelect = strSelect + " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null)";

            // Event types 3 and 4 are left out, and the newest start time comes first.
            strSelect = strSelect + " AND T.EVENTTYPE NOT IN (3,4) ORDER BY T.STARTDATETIME DESC";

            SqlCommand cmdfetch = new SqlCommand(strSelect, Connection);

            // The parameter names use the same index as the placeholders built above, so
            // @TASKTYPE0 gets the first split type, and so on.
            for (int i = 0; i < arrTaskTypes.Length; i++)
            {
                cmdfetch.Parameters.Add(new SqlParameter("@TASKTYPE" + i.ToString(), SqlDbType.VarChar));
                cmdfetch.Parameters["@TASKTYPE" + i.ToString()].Value = arrTaskTypes[i];
            }

            if (!IsBlankDate(dtFromDate))
            {
                cmdfetch.Parameters.Add(new SqlParameter("@FROMDATE", SqlDbType.DateTime));
                cmdfetch.Parameters["@FROMDATE"].Value = dtFromDate;
            }
            if (!IsBlankDate(dtToDate))
            {
                cmdfetch.Parameters.Add(new SqlParameter("@TODATE", SqlDbType.DateTime));
                cmdfetch.Parameters["@TODATE"].Value = dtToDate;
            }
            // Always bound, because the TaskDetail join needs @STAFFID whether or not the staff
            // filter was added.
            cmdfetch.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            cmdfetch.Parameters["@STAFFID"].Value = intStaffID;
            SqlDataReader rdfetch = null;

            try
            {
                // The connection is opened only if it is closed, and it is left open after a
                // successful read.
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                rdfetch = cmdfetch.ExecuteReader();

                // The column order here must match the positions in the object array passed to
                // Rows.Add below. Adding or moving a column means changing the value at the same
                // position there.
                dtblFetch.Columns.Add("TASKTYPE", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("STAFFNAME", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("SUPPLIERNAME", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("CONTACT", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("TASKDESC", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("STARTDATETIME", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("ENDDATETIME", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("ID", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("TASKSTATUS", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("TASKPRIORITY", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("Location", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("TASKREMIND", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("REMINDTIME", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("TASKNOTES", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("StaffID", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("CreatedByName", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("AssignToID", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("AssignToStaffName", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("CallType", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("Name", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("RefID", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("IsRecurrence", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("Type", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("DayNumber", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("DayOfWeekMask", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("EndTime", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("Periodicity", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("MonthOfYear", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("WeekOfMonth", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("WeekDays", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("NoEndDate", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("OccurrenceCount", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("PatternStartDate", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("PatternEndDate", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("StartTime", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("Range", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("AllDay", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("OffSite", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("LastChangedOn", System.Type.GetType("System.DateTime"));
                dtblFetch.Columns.Add("OriginalID", System.Type.GetType("System.Int32"));
                dtblFetch.Columns.Add("Attachment", System.Type.GetType("System.String"));
                dtblFetch.Columns.Add("HasAttachment", System.Type.GetType("System.String"));

                // A DBNull column's ToString() is empty, and that is the test used for blank
                // values. Blank dates become DateTime.MinValue, blank numbers become 0 and blank
                // text becomes "".
                while (rdfetch.Read())
                {
                    // Convert.ToDateTime(null) returns DateTime.MinValue, which stands for "no
                    // date" in the output. A non-empty value is parsed back from its string form
                    // using the current culture.
                    dtRemindTime = System.Convert.ToDateTime(null);
                    if (rdfetch["REMINDTIME"].ToString().Length > 0)
                        dtRemindTime = System.Convert.ToDateTime(rdfetch["REMINDTIME"].ToString());

                    dtDateTime = System.Convert.ToDateTime(null);
                    if (rdfetch["STARTDATETIME"].ToString().Length > 0)
                        dtDateTime = System.Convert.ToDateTime(rdfetch["STARTDATETIME"].ToString());

                    dtEndDateTime = System.Convert.ToDateTime(null);
                    if (rdfetch["ENDDATETIME"].ToString().Length > 0)
                        dtEndDateTime = System.Convert.ToDateTime(rdfetch["ENDDATETIME"].ToString());

                    // A missing RefID is stored as 0 rather than DBNull, because the column is
                    // typed Int32.
                    if (rdfetch["RefID"].ToString().Length > 0)
                        intRefID = Convert.ToInt32(rdfetch["RefID"]);
                    else
                        intRefID = 0;

                    // Recurrence fields are trimmed because the database may return padded text.
                    if (rdfetch["IsRecurrence"].ToString().Length > 0)
                        strIsRecurrence = rdfetch["IsRecurrence"].ToString().Trim();
                    else
                        strIsRecurrence = "";

                    if (rdfetch["Type"].ToString().Length > 0)
                        intType = System.Convert.ToInt32(rdfetch["Type"].ToString().Trim());
                    else
                        intType = 0;

                    if (rdfetch["DayNumber"].ToString().Length > 0)
                        intDayNumber = System.Convert.ToInt32(rdfetch["DayNumber"]);
                    else
                        intDayNumber = 0;

                    if (rdfetch["DayOfWeekMask"].ToString().Length > 0)
                        intDayOfWeekMask = System.Convert.ToInt32(rdfetch["DayOfWeekMask"]);
                    else
                        intDayOfWeekMask = 0;

                    dtEndTime = System.Convert.ToDateTime(null);
                    if (rdfetch["EndTime"].ToString().Length > 0)
                        dtEndTime = System.Convert.ToDateTime(rdfetch["EndTime"].ToString());

                    if (rdfetch["Periodicity"].ToString().Length > 0)
                        intPeriodicity = System.Convert.ToInt32(rdfetch["Periodicity"]);
                    else
                        intPeriodicity = 0;

                    if (rdfetch["MonthOfYear"].ToString().Length > 0)
                        intMonthOfYear = System.Convert.ToInt32(rdfetch["MonthOfYear"]);
                    else
                        intMonthOfYear = 0;

                    if (rdfetch["WeekOfMonth"].ToString().Length > 0)
                        intWeekOfMonth = System.Convert.ToInt32(rdfetch["WeekOfMonth"].ToString().Trim());
                    else
                        intWeekOfMonth = 0;

                    if (rdfetch["WeekDays"].ToString().Length > 0)
                        intWeekDays = System.Convert.ToInt32(rdfetch["WeekDays"].ToString().Trim());
                    else
                        intWeekDays = 0;

                    if (rdfetch["NoEndDate"].ToString().Length > 0)
                        strNoEndDate = rdfetch["NoEndDate"].ToString().Trim();
                    else
                        strNoEndDate = "";

                    if (rdfetch["OccurrenceCount"].ToString().Length > 0)
                        intOccurrenceCount = System.Convert.ToInt32(rdfetch["OccurrenceCount"].ToString().Trim());
                    else
                        intOccurrenceCount = 0;

                    dtPatternStartDate = System.Convert.ToDateTime(null);
                    if (rdfetch["PatternStartDate"].ToString().Length > 0)
                        dtPatternStartDate = System.Convert.ToDateTime(rdfetch["PatternStartDate"].ToString());

                    dtPatternEndDate = System.Convert.ToDateTime(null);
                    if (rdfetch["PatternEndDate"].ToString().Length > 0)
                        dtPatternEndDate = System.Convert.ToDateTime(rdfetch["PatternEndDate"].ToString());

                    dtStartTimePRA = System.Convert.ToDateTime(null);
                    if (rdfetch["StartTime"].ToString().Length > 0)
                        dtStartTimePRA = System.Convert.ToDateTime(rdfetch["StartTime"].ToString());

                    if (rdfetch["Range"].ToString().Length > 0)
                        intRange = System.Convert.ToInt32(rdfetch["Range"].ToString().Trim());
                    else
                        intRange = 0;

                    // When LastChangedOn is empty, the task's CreatedOn value is used, so a task
                    // that was never edited reports its creation time.
                    dtLastChangedOn = System.Convert.ToDateTime(null);
                    if (rdfetch["LastChangedOn"].ToString().Length > 0)
                        dtLastChangedOn = System.Convert.ToDateTime(rdfetch["LastChangedOn"].ToString());
                    else
                        dtLastChangedOn = System.Convert.ToDateTime(rdfetch["CreatedOn"].ToString());

                    // A missing OriginalID becomes 0, the same as RefID.
                    if (rdfetch["OriginalID"].ToString().Length > 0)
                        intOrigID = Convert.ToInt32(rdfetch["OriginalID"]);
                    else
                        intOrigID = 0;

                    // Values are matched to columns only by position. For example, dtDateTime
                    // fills STARTDATETIME and intOrigID fills OriginalID.
                    dtblFetch.Rows.Add(new object[]
                    {
                        rdfetch["TASKTYPE"].ToString(),
                        rdfetch["STAFFNAME"].ToString(),
                        rdfetch["CLIENTNAME"].ToString(),
                        rdfetch["JOBNAME"].ToString(),
                        rdfetch["SUPPLIERNAME"].ToString(),
                        rdfetch["CONTACT"].ToString(),
                        rdfetch["TASKDESC"].ToString(),
                        dtDateTime,
                        dtEndDateTime,
                        rdfetch["ID"].ToString() ,
                        rdfetch["TASKSTATUS"].ToString(),
                        rdfetch["TASKPRIORITY"].ToString() ,
                        rdfetch["Location"].ToString() ,
                        rdfetch["TASKREMIND"].ToString() ,
                        dtRemindTime ,
                        rdfetch["TASKNOTES"].ToString() ,
                        rdfetch["StaffID"].ToString() ,
                        rdfetch["CreatedByName"].ToString(),
                        rdfetch["AssignToID"].ToString(),
                        rdfetch["AssignToStaffName"].ToString(),
                        rdfetch["CallType"].ToString(),
                        rdfetch["Name"].ToString(),
                        intRefID,
                        strIsRecurrence,
                        intType,
                        intDayNumber,
                        intDayOfWeekMask,
                        dtEndTime,
                        intPeriodicity,
                        intMonthOfYear,
                        intWeekOfMonth,
                        intWeekDays,
                        strNoEndDate,
                        intOccurrenceCount,
                        dtPatternStartDate,
                        dtPatternEndDate,
                        dtStartTimePRA,
                        intRange,
                        rdfetch["AllDay"].ToString(),
                        rdfetch["OffSite"].ToString(),
                        dtLastChangedOn,
                        intOrigID,
                        rdfetch["Attachment"].ToString(),
                        rdfetch["HasAttachment"].ToString()
                    }
                    );


                }
                // The reader is closed before returning, but the shared connection stays open for
                // later calls.
                rdfetch.Close();
                cmdfetch.Dispose();
                Cursor.Current = Cursors.Default;
                return dtblFetch;
            }
            catch (SqlException Ex)
            {
                // On a SQL error the method closes the connection and the reader if one was
                // opened, and returns null so the caller can tell the failure apart from an empty
                // result.
                Cursor.Current = Cursors.Default;
                ErrorMsg = Ex.Message;
                Connection.Close();
                if (rdfetch != null)
                    rdfetch.Close();
                cmdfetch.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Splits a comma-separated list and trims each item. An item wrapped in single quotes has
        /// the quotes removed and doubled quotes collapsed. For example, " 'Call', 'O''Brien' "
        /// gives "Call" and "O'Brien". Unquoted items are kept as trimmed text, and a null or empty
        /// input gives an empty array.
        /// </summary>
        private static string[] SplitTaskTypes(string strType)
        {
            if (string.IsNullOrEmpty(strType))
                return new string[0];

            string[] arrTypes = strType.Split(',');
            for (int i = 0; i < arrTypes.Length; i++)
            {
                string strItem = arrTypes[i].Trim();
                // The Length >= 2 check stops a lone quote character from being treated as both
                // the opening and the closing quote.
                if (strItem.Length >= 2 && strItem.StartsWith("'") && strItem.EndsWith("'"))
                    strItem = strItem.Substring(1, strItem.Length - 2).Replace("''", "'");
                arrTypes[i] = strItem;
            }
            return arrTypes;
        }

        /// <summary>
        /// Returns true when dtblPublicHolidays has any row for the same year, month and day; the
        /// time of day is ignored. Any exception, such as the table not being loaded yet, is
        /// swallowed and the result is false.
        /// </summary>
        private bool IsInHoliday(DateTime dtPlannedDate)
        {
            bool boolIsHoliday = false;

            try
            {

                // The filter is built from whole numbers only, for example "HYear = 2 and HMonth =
                // 5 and Hday = 7", so the date needs no quoting or formatting.
                DataRow[] drHoliday = dtblPublicHolidays.Select
                    ("HYear = " + dtPlannedDate.Year.ToString() + " and HMonth = " + dtPlannedDate.Month.ToString() + " and Hday = " + dtPlannedDate.Day.ToString());

                // Finding one match is enough, so the loop stops at the first row.
                foreach (DataRow dr in drHoliday)
                {
                    boolIsHoliday = true;
                    break;
                }
            }
            catch { }

            return boolIsHoliday;
        }

		/// <summary>
		/// Builds a table of non-working days: public holidays for the country found through
		/// Settings and Address, plus one row for every Saturday and Sunday in the period. In "Yes"
		/// mode the period is the practice year; otherwise it is the current calendar year.
		/// </summary>
		private DataTable GetPublicHolidays(string strIsPYearAsBase, DateTime dtPracticeYearStart)
		{
			DataTable dtblHolidays = new DataTable();
			// The initial value of dtPracEnd is always replaced in both branches below.
			DateTime dtPracStart, dtPracEnd = new DateTime(DateTime.Now.Year, 12, 31);

			SqlDataAdapter oSQLDataAdapter = new SqlDataAdapter();
			string strSql = "";

			if (strIsPYearAsBase == "Yes")
			{
				dtPracStart = dtPracticeYearStart;
				// For a practice year starting at midnight on 1 April, this gives one second
				// before midnight on the next 1 April, so the range covers exactly one year.
				dtPracEnd = dtPracticeYearStart.AddYears(1).AddSeconds(-1);
				strSql = "Select TaskDesc, CountryDesc, StartDateTime, EndDateTime, datepart(yyyy, startdatetime) as HYear, datepart(mm, startdatetime) " +
                         "as HMonth, datepart(dd, startdatetime) " +
                         "as Hday from Task Where TaskType = 'PHoliday' and CountryDesc in " +
				         "(Select A.Country1 from Settings S Left Join Address A on S.AddrID1=A.ID) " +
				         "and StartDateTime >= @StartDateTime and EndDateTime <= @EndDateTime";
			}
			else
			{
				// Calendar-year mode. The loop below includes 31 December because both bounds are
				// at midnight.
				dtPracStart = new DateTime(DateTime.Now.Year, 1, 1);
				dtPracEnd = new DateTime(DateTime.Now.Year, 12, 31);
				strSql = "Select TaskDesc, CountryDesc, StartDateTime, EndDateTime, datepart(yyyy, startdatetime) as HYear, datepart(mm, startdatetime) " +
                         "as HMonth, datepart(dd, startdatetime) as Hday from Task Where TaskType = 'PHoliday' and CountryDesc in " +
					     "(Select A.Country1 from Settings S Left Join Address A on S.AddrID1=A.ID) " +
					     "and datepart(yyyy, startdatetime) = " + DateTime.Now.Year;
			}
			try
			{

				// SqlDataAdapter.Fill opens a closed connection itself and closes it again
				// afterwards, so the connection ends up closed here. Later callers reopen it when
				// needed.
				if (Connection.State != ConnectionState.Closed)
					Connection.Close();

				oSQLDataAdapter.SelectCommand = new SqlCommand(strSql, Connection);

				// The date parameters exist only in the practice-year query; the calendar-year
				// query has the year written into its text.
				if (strIsPYearAsBase == "Yes")
				{
					oSQLDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
					oSQLDataAdapter.SelectCommand.Parameters["@StartDateTime"].Value = dtPracStart;

					oSQLDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
					oSQLDataAdapter.SelectCommand.Parameters["@EndDateTime"].Value = dtPracEnd;
				}
				oSQLDataAdapter.Fill(dtblHolidays);
			}
			catch (SqlException SqlErr)
			{
				// After showing the error, the method creates the seven expected columns if Fill
				// never created them. This lets the weekend rows below still be added with
				// matching seven-value arrays.
				strErrMsg = SqlErr.Message;
				MessageBox.Show(strErrMsg);
				if (dtblHolidays.Columns.Count == 0)
				{
					dtblHolidays.Columns.Add("TaskDesc", typeof(string));
					dtblHolidays.Columns.Add("CountryDesc", typeof(string));
					dtblHolidays.Columns.Add("StartDateTime", typeof(DateTime));
					dtblHolidays.Columns.Add("EndDateTime", typeof(DateTime));
					dtblHolidays.Columns.Add("HYear", typeof(int));
					dtblHolidays.Columns.Add("HMonth", typeof(int));
					dtblHolidays.Columns.Add("Hday", typeof(int));
				}
			}

            //Add the weekend rows to the table
            for (; dtPracStart <= dtPracEnd; dtPracStart = dtPracStart.AddDays(1))
            {
                // Weekend rows get country "All" and the same start and end. IsInHoliday checks
                // only year, month and day, so these rows make every Saturday and Sunday count as
                // non-working, even where a public holiday falls on the same date.
                if (dtPracStart.DayOfWeek == DayOfWeek.Saturday)
                {
                    dtblHolidays.Rows.Add(new object[]
                    {
                        "Saturday",
                        "All",
                        dtPracStart,
                        dtPracStart,
					    dtPracStart.Year,
					    dtPracStart.Month,
					    dtPracStart.Day,
                    }
                    );
                }
                if (dtPracStart.DayOfWeek == DayOfWeek.Sunday)
                {
                    dtblHolidays.Rows.Add(new object[]
                    {
                        "Sunday",
                        "All",
                        dtPracStart,
                        dtPracStart,
					    dtPracStart.Year,
					    dtPracStart.Month,
					    dtPracStart.Day,
                    }
                    );
                }
            }
            // Marks all the added rows as unchanged, so the table looks as if it came straight
            // from a load.
            dtblHolidays.AcceptChanges();
			return dtblHolidays;
        }

        /// <summary>
        /// Turns one day's span of time into hours or time units, leaving out any overlap with the
        /// lunch hour set in the fields. The result depends on strTimeUnitType; any other value of
        /// that field returns 0.
        /// </summary>
        private double GetConsiderableUnits(DateTime dtDayStartDateTime, DateTime dtDayEndDateTime)
        {
            // A reversed span counts as nothing.
            if (dtDayStartDateTime > dtDayEndDateTime) return 0;

            // The lunch window is placed on the start's calendar date. Callers pass a start and
            // end on the same day.
            DateTime dtLunchFr = new DateTime(dtDayStartDateTime.Year, dtDayStartDateTime.Month,
                dtDayStartDateTime.Day, dtSettingLunchHrFrom.Hour, dtSettingLunchHrFrom.Minute, 0);
            DateTime dtLunchTo = new DateTime(dtDayStartDateTime.Year, dtDayStartDateTime.Month,
                dtDayStartDateTime.Day, dtSettingLunchHrTo.Hour, dtSettingLunchHrTo.Minute, 0);

            TimeSpan tsLunch;
            double dblMins = 0;
            double dblUnits = 0;

            // The span covers all of lunch, so the lunch length is taken off. For example, 9:00 to
            // 17:30 with lunch from 13:00 to 14:00 gives 510 − 60 = 450 minutes.
            if (dtDayStartDateTime <= dtLunchFr && dtDayEndDateTime >= dtLunchTo)
            {
                tsLunch = dtDayEndDateTime - dtDayStartDateTime;
                dblMins = tsLunch.TotalMinutes;

                tsLunch = dtLunchTo - dtLunchFr;
                dblMins -= tsLunch.TotalMinutes;
            }

            // The span ends during lunch, so only the time before lunch counts. For example, 9:00
            // to 13:30 gives 240 minutes.
            if (dtDayStartDateTime <= dtLunchFr && dtDayEndDateTime >= dtLunchFr && dtDayEndDateTime <= dtLunchTo)
            {
                tsLunch = dtLunchFr - dtDayStartDateTime;
                dblMins = tsLunch.TotalMinutes;
            }

            // The span lies fully inside lunch and counts as zero. The cases are checked in order,
            // and where boundary values match more than one case, they give the same total.
            if (dtDayStartDateTime >= dtLunchFr && dtDayEndDateTime <= dtLunchTo)
            {
                dblMins = 0;
            }

            // The span starts during lunch, so only the time after lunch ends counts. For example,
            // 13:30 to 17:30 gives 210 minutes.
            if (dtDayStartDateTime >= dtLunchFr && dtDayStartDateTime <= dtLunchTo && dtDayEndDateTime > dtLunchTo)
            {
                tsLunch = dtDayEndDateTime - dtLunchTo;
                dblMins = tsLunch.TotalMinutes;
            }

            // The span does not touch lunch, so its full length counts.
            if (dtDayStartDateTime >= dtLunchTo || dtDayEndDateTime <= dtLunchFr)
            {
                tsLunch = dtDayEndDateTime - dtDayStartDateTime;
                dblMins = tsLunch.TotalMinutes;
            }

            // Both hour formats divide by 60 in the same way. For example, 450 minutes gives 7.5.
            if (strTimeUnitType == "Hours and Minutes")
            {
                dblUnits = dblMins / 60;
            }
            else if (strTimeUnitType == "Decimal Hours")
            {
                dblUnits = dblMins / 60;
            }
            else if (strTimeUnitType == "Time Units")
            {
                // For example, 450 minutes with 6 minutes per unit gives 75 units, rounded to two
                // decimal places.
                dblUnits = System.Math.Round((dblMins / dblMinutesPerTimeUnit), 2);
            }

            return dblUnits;
        }

        /// <summary>
        /// Returns one row per leave task for the staff member, with the days it uses in the chosen
        /// year. Each working day adds the smaller of 1 and the day's units divided by that
        /// weekday's units. Parameters dblAccUnits1 to dblAccUnits7 belong to Monday through
        /// Sunday; a value of 0 falls back to dblAccountableUnits.
        /// </summary>
        public DataTable FetchPlannedLeaveData(int intStfID, double dblAccountableUnits, string strIsPYearAsBase,
		    DateTime dtPracticeYearStart, double dblAccUnits1, double dblAccUnits2, double dblAccUnits3, double dblAccUnits4, 
			double dblAccUnits5, double dblAccUnits6, double dblAccUnits7, DataTable dtblStaffDailyAccUnits)
        {
            Cursor.Current = Cursors.WaitCursor;

			DateTime dtPracEnd;
			// The practice-year end is one second before the next year's start. It is used both in
			// the query and when clipping leave that crosses the year boundary.
			dtPracEnd = dtPracticeYearStart.AddYears(1).AddSeconds(-1);
            // A non-positive default is replaced with 9 units, so the division later on is never
            // by zero or a negative number.
            if (dblAccountableUnits <= 0)
                dblAccountableUnits = 9;
            SqlDataReader rdfetch = null;

            DataTable dtblResult = new DataTable();

            DateTime dtStartDate;
            DateTime dtEndDate;
            DateTime dtCursor, dtDayEndCursor;

            double dblDaysPlanned = 0;
            double dblConsUnits = 0;
            double dblArrUnits = 0;

            String strTaskType;
            String strOtherLeaveType;
			String strIsApproved = "No";
			String strApprovedByCode = "";
			String strApprovedByName = "";
			String strStaffType = "";
			String strPartner = "";
			String strManager = "";
			String strDepartment = "";
			String strOffice = "";

			// Called before the reader loop, which reads the strUDLeave1Desc to strUDLeave5Desc
			// fields to label user-defined leave types.
			GetUDLeaveDescriptions();

			// The holiday table has to be loaded into the shared field before the loop, because
			// IsInHoliday reads only that field.
			dtblPublicHolidays = GetPublicHolidays(strIsPYearAsBase, dtPracticeYearStart);

            string strFetch;
			// In practice-year mode, a task is picked when its start or its end falls inside the
			// year, so leave that crosses either boundary is included and then clipped below.
			if (strIsPYearAsBase == "Yes")
			{
				strFetch = @"Select T.ID as TaskID, T.StartDateTime, T.EndDateTime, T.TaskType, T.TaskDesc, T.Approved, S.Code as ApprovedByCode, S.Name as ApprovedByName, TS.StaffType, P.Code as Partner, M.Code as Manager, D.Description  as Department, O.Description as Office from Task T " +
					"Left Join Staff S on S.ID = T.ApprovedBy " +
					"Left Join Staff TS on TS.ID = T.StaffID " +
					"Left Join Staff P on P.ID = TS.PartnerID " +
					"Left Join Staff M on M.ID = TS.ManagerID " +
					"Left Join Department D on D.ID = TS.DeptID " +
					"Left Join Office O on O.ID = TS.OfficeID " +
					"Where T.TaskType in ('Holiday', 'TOIL', 'SLeave', 'ELeave', " +
					"'UDLeave1', 'UDLeave2', 'UDLeave3', 'UDLeave4', 'UDLeave5') " +
					" and ((EndDateTime  >= @StartDateTime and EndDateTime <= @EndDateTime) or " +
					"(StartDateTime >= @StartDateTime and StartDateTime <= @EndDateTime))  " +
					"and T.StaffID = " + intStfID.ToString() +
					" order by T.StartDateTime, T.TaskType ";
			}
			else
			{
				// In calendar mode, a task is picked only by the year of its start date.
				strFetch = @"Select T.ID as TaskID, T.StartDateTime, T.EndDateTime, T.TaskType, T.TaskDesc, T.Approved, S.Code as ApprovedByCode, S.Name as ApprovedByName, TS.StaffType, P.Code as Partner, M.Code as Manager, D.Description  as Department, O.Description as Office from Task T " +
					"Left Join Staff S on S.ID = T.ApprovedBy " +
					"Left Join Staff TS on TS.ID = T.StaffID " +
					"Left Join Staff P on P.ID = TS.PartnerID " +
					"Left Join Staff M on M.ID = TS.ManagerID " +
					"Left Join Department D on D.ID = TS.DeptID " +
					"Left Join Office O on O.ID = TS.OfficeID " +
					"Where T.TaskType in ('Holiday', 'TOIL', 'SLeave', 'ELeave', " +
					"'UDLeave1', 'UDLeave2', 'UDLeave3', 'UDLeave4', 'UDLeave5') " +
					" and datepart(yy, startdatetime) = " + DateTime.Now.Year.ToString() +
					" and T.StaffID = " + intStfID.ToString() +
					" order by T.StartDateTime, T.TaskType ";
			}

            SqlCommand cmdfetch = new SqlCommand(strFetch, Connection);

            try
            {
                if (Connection.State == System.Data.ConnectionState.Closed)
                    Connection.Open();

				if (strIsPYearAsBase == "Yes")
				{
					cmdfetch.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
					cmdfetch.Parameters["@StartDateTime"].Value = dtPracticeYearStart;

					cmdfetch.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
					cmdfetch.Parameters["@EndDateTime"].Value = dtPracEnd;
				}

				rdfetch = cmdfetch.ExecuteReader();

                // The column order must match the positions in the object array passed to Rows.Add
                // below.
                dtblResult.Columns.Add("TaskID", System.Type.GetType("System.Int32"));
                dtblResult.Columns.Add("StartDateTime", System.Type.GetType("System.DateTime"));
                dtblResult.Columns.Add("EndDateTime", System.Type.GetType("System.DateTime"));
                dtblResult.Columns.Add("DaysPlanned", System.Type.GetType("System.Double"));
                dtblResult.Columns.Add("TaskType", System.Type.GetType("System.String"));
                dtblResult.Columns.Add("TaskDesc", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("Approved", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("ApprovedByCode", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("ApprovedByName", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("StaffType", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("Partner", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("Manager", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("Department", System.Type.GetType("System.String"));
				dtblResult.Columns.Add("Office", System.Type.GetType("System.String"));

                while (rdfetch.Read())
                {
                    // Blank dates become DateTime.MinValue. Such a start makes the day loop run
                    // from the earliest date.
                    dtStartDate = System.Convert.ToDateTime(null);
                    if (rdfetch["StartDateTime"].ToString().Trim().Length > 0)
                        dtStartDate = System.Convert.ToDateTime(rdfetch["StartDateTime"]);

                    dtEndDate = System.Convert.ToDateTime(null);
                    if (rdfetch["EndDateTime"].ToString().Trim().Length > 0)
                        dtEndDate = System.Convert.ToDateTime(rdfetch["EndDateTime"]);

                    strTaskType = rdfetch["TaskType"].ToString().Trim();

					// Built-in codes are mapped to readable labels, and UDLeave1 to UDLeave5 take
					// their configured descriptions. "Holiday", and any other code, is kept as it
					// is.
					strOtherLeaveType = strTaskType;
					if (strTaskType == "SLeave")
						strOtherLeaveType = "Study Leave";
					if (strTaskType == "TOIL")
						strOtherLeaveType = "TOIL";
					if (strTaskType == "ELeave")
						strOtherLeaveType = "Examination Leave";

					if (strTaskType == "UDLeave1")
						strOtherLeaveType = strUDLeave1Desc.Trim();
					if (strTaskType == "UDLeave2")
						strOtherLeaveType = strUDLeave2Desc.Trim();
					if (strTaskType == "UDLeave3")
						strOtherLeaveType = strUDLeave3Desc.Trim();
					if (strTaskType == "UDLeave4")
						strOtherLeaveType = strUDLeave4Desc.Trim();
					if (strTaskType == "UDLeave5")
						strOtherLeaveType = strUDLeave5Desc.Trim();

					// An empty Approved value is reported as "No".
					strIsApproved = "No";
					if (rdfetch["Approved"].ToString().Trim().Length > 0)
						strIsApproved = rdfetch["Approved"].ToString().Trim();

					strApprovedByCode = "";
					if (rdfetch["ApprovedByCode"].ToString().Trim().Length > 0)
						strApprovedByCode = rdfetch["ApprovedByCode"].ToString().Trim();

					strApprovedByName = "";
					if (rdfetch["ApprovedByName"].ToString().Trim().Length > 0)
						strApprovedByName = rdfetch["ApprovedByName"].ToString().Trim();

					// Reset for each task, so days are totalled per leave record and not across
					// records.
					dblDaysPlanned = 0;
					dblConsUnits = 0;

					// Leave that runs past the year end is cut to the last day at the configured
					// work end time. Leave that starts before the year start is moved to the first
					// day at the work start time. The comparisons are strict, so a start exactly
					// at the year start is left as it is.
					if (strIsPYearAsBase == "Yes")
					{
						if (dtStartDate > dtPracticeYearStart && dtStartDate < dtPracEnd && dtEndDate > dtPracEnd)
						{
							dtEndDate = new DateTime(dtPracEnd.Year, dtPracEnd.Month, dtPracEnd.Day,
								dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);
						}
						if (dtStartDate < dtPracticeYearStart && dtEndDate > dtPracticeYearStart && dtEndDate < dtPracEnd)
						{
							dtStartDate = new DateTime(dtPracticeYearStart.Year, dtPracticeYearStart.Month,
								dtPracticeYearStart.Day, dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0);
						}
					}
					else
					{
						// In calendar mode, leave that crosses a year boundary is cut to the
						// current year's side. It ends on 31 December when it starts this year;
						// otherwise it starts on 1 January of its end year.
						if (dtStartDate.Year < dtEndDate.Year)
						{
							if (dtStartDate.Year == DateTime.Now.Year)
								dtEndDate = new DateTime(dtStartDate.Year, 12, 31, dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);
							else
								dtStartDate = new DateTime(dtEndDate.Year, 1, 1, dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0);
						}
					}

					// The first day keeps the task's real start time; later days start at the
					// configured work start.
					dtCursor = dtStartDate;
					// The step moves one day ahead and then resets the time to the work start, so
					// a leave starting at 14:00 counts from 14:00 only on its first day.
					for (; dtCursor <= dtEndDate; dtCursor = dtCursor.AddDays(1), 
                        dtCursor = new DateTime(dtCursor.Year, dtCursor.Month, dtCursor.Day,
					        dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0))
					{
						// Public holidays, weekends and the staff member's off days add nothing to
						// the total.
						if (!IsInHoliday(dtCursor) && !IsInOffDay(dtCursor, intStfID, Connection, dtblStaffDailyAccUnits))
						{
							// On the leave's last day, its real end time is used; earlier days run
							// to the configured work end.
							if (dtCursor.Month == dtEndDate.Month && dtCursor.Day == dtEndDate.Day)
							{
								dtDayEndCursor = dtEndDate;
							}
							else
							{
								dtDayEndCursor = new DateTime(dtCursor.Year, dtCursor.Month, dtCursor.Day,
									dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);
							}

							// The divisor for each weekday comes from the matching parameter,
							// Monday through Sunday in order.
							if (dtCursor.DayOfWeek == DayOfWeek.Monday)
								dblArrUnits = dblAccUnits1;
							if (dtCursor.DayOfWeek == DayOfWeek.Tuesday)
								dblArrUnits = dblAccUnits2;
							if (dtCursor.DayOfWeek == DayOfWeek.Wednesday)
								dblArrUnits = dblAccUnits3;
							if (dtCursor.DayOfWeek == DayOfWeek.Thursday)
								dblArrUnits = dblAccUnits4;
							if (dtCursor.DayOfWeek == DayOfWeek.Friday)
								dblArrUnits = dblAccUnits5;
							if (dtCursor.DayOfWeek == DayOfWeek.Saturday)
								dblArrUnits = dblAccUnits6;
							if (dtCursor.DayOfWeek == DayOfWeek.Sunday)
								dblArrUnits = dblAccUnits7;

							// The day's working units, with lunch left out, as worked out by
							// GetConsiderableUnits.
							dblConsUnits = GetConsiderableUnits(dtCursor, dtDayEndCursor);

							// For example, 7.5 hours with no value for that weekday and the
							// default of 9 gives 0.83. A morning of 4 hours against 7.5 gives
							// 0.53. The Min cap keeps a long day from counting as more than one
							// day.
							if (dblArrUnits == 0)
							{
								dblDaysPlanned += System.Math.Min(System.Math.Round(dblConsUnits / dblAccountableUnits, 2), 1);
							}
							else
							{
								dblDaysPlanned += System.Math.Min(System.Math.Round(dblConsUnits / dblArrUnits, 2), 1);
							}
						}
					}

                    // The staff and organisation fields are trimmed, and an empty value becomes
                    // "".
                    strStaffType = "";
                    if (rdfetch["StaffType"].ToString().Trim().Length > 0)
                        strStaffType = rdfetch["StaffType"].ToString().Trim();

                    strPartner = "";
                    if (rdfetch["Partner"].ToString().Trim().Length > 0)
                        strPartner = rdfetch["Partner"].ToString().Trim();

					strManager = "";
					if (rdfetch["Manager"].ToString().Trim().Length > 0)
						strManager = rdfetch["Manager"].ToString().Trim();
					
					strDepartment = "";
					if (rdfetch["Department"].ToString().Trim().Length > 0)
						strDepartment = rdfetch["Department"].ToString().Trim();

					strOffice = "";
					if (rdfetch["Office"].ToString().Trim().Length > 0)
						strOffice = rdfetch["Office"].ToString().Trim();

                    dtblResult.Rows.Add(new object[]
                    {
                        Convert.ToInt32(rdfetch["TaskID"]),
                        dtStartDate ,
                        dtEndDate ,
                        dblDaysPlanned,
                        strOtherLeaveType,
                        rdfetch["TaskDesc"].ToString().Trim(),
						strIsApproved,
						strApprovedByCode,
						strApprovedByName,
						strStaffType,
						strPartner,
						strManager,
						strDepartment,
						strOffice
                    }
                    );
                }
                // Only the reader is closed; the connection stays open for later calls.
                rdfetch.Close();
                cmdfetch.Dispose();
            }
            catch (SqlException Ex)
            {
                // Unlike the grid fetch, a SQL error does not give null. The method returns
                // whatever rows were added before the failure, with the message in ErrorMsg.
                ErrorMsg = Ex.Message;
                Connection.Close();
                if (rdfetch != null)
                    rdfetch.Close();
                cmdfetch.Dispose();
            }

            // The cursor is set back here for both the success path and the error path.
            Cursor.Current = Cursors.Default;

            return dtblResult;
        }
    }
}
