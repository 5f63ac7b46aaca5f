/*
 * Builds DataTables of one staff member's leave for a year, and checks diary rows for clashes.
 * FetchPlannedLeaveData reads leave Tasks, trims each one to the year and walks it day by day,
 * skipping holiday days. It turns each day's units into a fraction of a day using that weekday's
 * accountable units, or a default when that weekday is zero. FetchActualLeaveData does the same
 * for passed WIP time posted to leave codes, and labels each row through GetHolidayDesc.
 * GetAllStaffDailyAccUnits loads the table that IsInOffDay searches. FetchOverlappedData and
 * IsAppointmentExist query Task through the shared Connection and report SQL errors in ErrorMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using VelroZo;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class DiaryData
    {
        #region FetchPlannedLeaveData
        /// <summary>
        /// Returns one row per leave Task of the staff member, with 14 columns; DaysPlanned is the
        /// sum of the fractional days over the task's trimmed span. dblAccUnits1 to dblAccUnits7
        /// are used for Monday through Sunday in that order. GetUDLeaveDescriptions is called
        /// before any strUDLeave field is read, and the public holiday table is fetched before the
        /// day loop that calls IsInHoliday. On a SqlException the table is returned with whatever
        /// rows were added before the error.
        /// </summary>
        public DataTable FetchPlannedLeaveData(int intStfID,
                                                double dblAccountableUnits,
                                                string strIsPYearAsBase,
                                                DateTime dtPracticeYearStart,
                                                double dblAccUnits1,
                                                double dblAccUnits2,
                                                double dblAccUnits3,
                                                double dblAccUnits4,
                                                double dblAccUnits5,
                                                double dblAccUnits6,
                                                double dblAccUnits7)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The practice year ends one second short of a year after it starts. For example, a
            // start of 1 Apr 2024 gives an end of 31 Mar 2025 23:59:59, so the whole last day is
            // inside the year.
            DateTime dtPYearEnd = dtPracticeYearStart.AddYears(1).AddSeconds(-1);
            // A non-positive default is replaced with 9, so the fallback division in the day loop
            // always has a positive divisor. For example, 4.5 units over the default of 9 gives
            // 0.5 of a day.
            if (dblAccountableUnits <= 0) dblAccountableUnits = 9;

            SqlDataReader myReader = null;
            DataTable dtblPlannedLeave = new DataTable();

            // Convert.ToDateTime with null gives DateTime.MinValue, which these variables hold
            // until a row sets them.
            DateTime dtPlannedFrom = Convert.ToDateTime(null);
            DateTime dtPlannedTo = Convert.ToDateTime(null);
            DateTime dtDateCont = Convert.ToDateTime(null);
            DateTime dtCalDateToday = Convert.ToDateTime(null);

            double dblDaysPlanned = 0;
            double dblTaskUnits = 0;
            double dblPerDayAccUnits = 0;

            string strTaskType = "";
            string strTaskTypeDesc = "";
            string strApproved = "No";
            string strApprovedByCode = "";
            string strApprovedByName = "";

            string strStaffType = "";
            string strPartner = "";
            string strManager = "";
            string strDepartment = "";
            string strOffice = "";

            //GET USER DEFINED LEAVE DESCRIPTION IN FIRM SET.
            GetUDLeaveDescriptions();

            //GET PUBLIC HOLIDAYS.
            dtblPublicHolidays = GetPublicHolidays(strIsPYearAsBase, dtPracticeYearStart);

            string strSQL = "";
            // Both queries select the same columns and differ only in the date filter.
            // Practice-year mode keeps tasks whose start or end falls inside the year, which is
            // why it binds parameters. The other mode keeps tasks whose start falls in the current
            // calendar year.
            if (strIsPYearAsBase == "Yes")
            {
                // Only the nine leave TaskTypes listed are read. The left joins add the approver's
                // code and name, and the owning staff member's type, partner, manager, department
                // and office; any of these comes back blank when there is no match. Rows are
                // ordered by start time, then by type.
                strSQL = "Select T.ID as TaskID, T.StartDateTime, T.EndDateTime, T.TaskType, T.TaskDesc, T.Approved, " +
                    " S.Code as ApprovedByCode, S.Name as ApprovedByName, TS.StaffType, P.Code as Partner, M.Code as Manager, " +
                    " D.Description  as Department, O.Description as Office from Task T Left Join Staff S on S.ID = T.ApprovedBy " +
                    " Left Join Staff TS on TS.ID = T.StaffID Left Join Staff P on P.ID = TS.PartnerID  " +
                    " Left Join Staff M on M.ID = TS.ManagerID Left Join Department D on D.ID = TS.DeptID " +
                    " Left Join Office O on O.ID = TS.OfficeID Where " +
                    " T.TaskType in ('Holiday', 'TOIL', 'SLeave', 'ELeave', 'UDLeave1', 'UDLeave2', 'UDLeave3', 'UDLeave4', 'UDLeave5')  " +
                    " and ((EndDateTime  >= @StartDateTime and EndDateTime <= @EndDateTime) or " +
                    " (StartDateTime >= @StartDateTime and StartDateTime <= @EndDateTime))  and T.StaffID = " + intStfID.ToString() +
                    " order by T.StartDateTime, T.TaskType ";
            }
            else
            {
                // Only the year of StartDateTime is tested here, so a task is selected by the year
                // in which it begins.
                strSQL = "Select T.ID as TaskID, T.StartDateTime, T.EndDateTime, T.TaskType, T.TaskDesc, T.Approved, " +
                    " S.Code as ApprovedByCode, S.Name as ApprovedByName, TS.StaffType, P.Code as Partner, M.Code as Manager, " +
                    " D.Description  as Department, O.Description as Office from Task T Left Join Staff S on S.ID = T.ApprovedBy " +
                    " Left Join Staff TS on TS.ID = T.StaffID Left Join Staff P on P.ID = TS.PartnerID  " +
                    " Left Join Staff M on M.ID = TS.ManagerID Left Join Department D on D.ID = TS.DeptID " +
                    " Left Join Office O on O.ID = TS.OfficeID Where " +
                    " T.TaskType in ('Holiday', 'TOIL', 'SLeave', 'ELeave', 'UDLeave1', 'UDLeave2', 'UDLeave3', 'UDLeave4', 'UDLeave5')  " +
                    " and datepart(yy, startdatetime) = " + DateTime.Now.Year.ToString() + " and T.StaffID = " + intStfID.ToString() +
                    " order by T.StartDateTime, T.TaskType ";
            }
            SqlCommand planDataCmd = new SqlCommand(strSQL, Connection);
            try
            {
                if (Connection.State == ConnectionState.Closed)
                    Connection.Open();
                
                // The parameters are added only in practice-year mode, because only that query
                // text refers to @StartDateTime and @EndDateTime.
                if (strIsPYearAsBase == "Yes")
                {
                    planDataCmd.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                    planDataCmd.Parameters["@StartDateTime"].Value = dtPracticeYearStart;
                    planDataCmd.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                    planDataCmd.Parameters["@EndDateTime"].Value = dtPYearEnd;
                }
                
                // ExecuteReader runs before the columns are added, so if it throws, the returned
                // table has no columns at all.
                myReader = planDataCmd.ExecuteReader();

                // The column order must match the argument order of the Rows.Add call at the end
                // of the loop.
                dtblPlannedLeave.Columns.Add("TaskID", System.Type.GetType("System.Int32"));
                dtblPlannedLeave.Columns.Add("StartDateTime", System.Type.GetType("System.DateTime"));
                dtblPlannedLeave.Columns.Add("EndDateTime", System.Type.GetType("System.DateTime"));
                dtblPlannedLeave.Columns.Add("DaysPlanned", System.Type.GetType("System.Double"));
                dtblPlannedLeave.Columns.Add("TaskType", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("TaskDesc", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("Approved", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("ApprovedByCode", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("ApprovedByName", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("StaffType", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("Partner", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("Manager", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("Department", System.Type.GetType("System.String"));
                dtblPlannedLeave.Columns.Add("Office", System.Type.GetType("System.String"));

                while (myReader.Read())
                {
                    // Each row resets its dates, so a blank start or end stays at
                    // DateTime.MinValue and does not carry over the previous row's value.
                    dtPlannedFrom = Convert.ToDateTime(null);
                    if (myReader["StartDateTime"].ToString().Trim().Length > 0)
                        dtPlannedFrom = Convert.ToDateTime(myReader["StartDateTime"]);

                    dtPlannedTo = Convert.ToDateTime(null);
                    if (myReader["EndDateTime"].ToString().Trim().Length > 0)
                        dtPlannedTo = Convert.ToDateTime(myReader["EndDateTime"]);

                    strTaskType = myReader["TaskType"].ToString().Trim();

                    // Holiday keeps its own code as its text. The fixed types get fixed labels,
                    // and UDLeave1 to UDLeave5 take the firm's descriptions, trimmed.
                    strTaskTypeDesc = strTaskType;
                    if (strTaskType == "SLeave")
                        strTaskTypeDesc = "Study Leave";

                    if (strTaskType == "TOIL")
                        strTaskTypeDesc = "TOIL";

                    if (strTaskType == "ELeave")
                        strTaskTypeDesc = "Examination Leave";

                    if (strTaskType == "UDLeave1")
                        strTaskTypeDesc = strUDLeave1Desc.Trim();

                    if (strTaskType == "UDLeave2")
                        strTaskTypeDesc = strUDLeave2Desc.Trim();

                    if (strTaskType == "UDLeave3")
                        strTaskTypeDesc = strUDLeave3Desc.Trim();

                    if (strTaskType == "UDLeave4")
                        strTaskTypeDesc = strUDLeave4Desc.Trim();

                    if (strTaskType == "UDLeave5")
                        strTaskTypeDesc = strUDLeave5Desc.Trim();

                    // A blank Approved value is shown as No. Blank approver code and name stay
                    // empty.
                    strApproved = "No";
                    if (myReader["Approved"].ToString().Trim().Length > 0)
                        strApproved = myReader["Approved"].ToString().Trim();

                    strApprovedByCode = "";
                    if (myReader["ApprovedByCode"].ToString().Trim().Length > 0)
                        strApprovedByCode = myReader["ApprovedByCode"].ToString().Trim();

                    strApprovedByName = "";
                    if (myReader["ApprovedByName"].ToString().Trim().Length > 0)
                        strApprovedByName = myReader["ApprovedByName"].ToString().Trim();

                    // Both totals are reset for each task, so DaysPlanned counts only that task's
                    // days.
                    dblDaysPlanned = 0;
                    dblTaskUnits = 0;

                    if (strIsPYearAsBase == "Yes")
                    {
                        // A task that starts inside the practice year and ends after it is cut to
                        // end on the year's last day at the diary work-day end time. For example,
                        // with a year of 1 Apr 2024 to 31 Mar 2025, a leave running from 28 Mar to
                        // 3 Apr 2025 becomes 28 Mar to 31 Mar at that end time.
                        if (dtPlannedFrom > dtPracticeYearStart && dtPlannedFrom < dtPYearEnd && dtPlannedTo > dtPYearEnd)
                        {
                            dtPlannedTo = new DateTime(dtPYearEnd.Year, dtPYearEnd.Month, dtPYearEnd.Day, dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);
                        }
                        // A task that starts before the year and ends inside it is moved to start
                        // on the year's first day at the work-day start time. All of these tests
                        // are strict, so a task that starts exactly on the year start is left as
                        // it is.
                        if (dtPlannedFrom < dtPracticeYearStart && dtPlannedTo > dtPracticeYearStart && dtPlannedTo < dtPYearEnd)
                        {
                            dtPlannedFrom = new DateTime(dtPracticeYearStart.Year, dtPracticeYearStart.Month, dtPracticeYearStart.Day, dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0);
                        }
                    }
                    else
                    {
                        // In calendar mode, a task that crosses into another year is cut to one
                        // year. If it starts in the current year, it ends on 31 Dec at the
                        // work-day end time; otherwise it starts on 1 Jan of its end year at the
                        // work-day start time. For example, with a current year of 2024, 29 Dec
                        // 2024 to 3 Jan 2025 becomes 29 Dec to 31 Dec.
                        if (dtPlannedFrom.Year < dtPlannedTo.Year)
                        {
                            if (dtPlannedFrom.Year == DateTime.Now.Year)
                                dtPlannedTo = new DateTime(dtPlannedFrom.Year, 12, 31, dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);
                            else
                                dtPlannedFrom = new DateTime(dtPlannedTo.Year, 1, 1, dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0);
                        }
                    }

                    // The first day is counted from the task's own start time. Every later day is
                    // counted from the work-day start time that is set when the loop advances.
                    dtDateCont = dtPlannedFrom;
                    while (dtDateCont <= dtPlannedTo)
                    {
                        // A day for which IsInHoliday is true adds nothing, but the loop still
                        // moves on to the next day.
                        if (!IsInHoliday(dtDateCont))
                        {
                            // On the task's final day, the day ends at the task's own end time;
                            // every other day ends at the work-day end time. Only month and day
                            // are compared here, not the year.
                            if (dtDateCont.Month == dtPlannedTo.Month & dtDateCont.Day == dtPlannedTo.Day)
                                dtCalDateToday = dtPlannedTo;
                            else
                                dtCalDateToday = new DateTime(dtDateCont.Year, dtDateCont.Month, dtDateCont.Day, dtSettingDiaryWorkHrTo.Hour, dtSettingDiaryWorkHrTo.Minute, 0);

                            dblPerDayAccUnits = 0;

                            // The weekday picks its own accountable units, from dblAccUnits1 for
                            // Monday through dblAccUnits7 for Sunday.
                            if (dtDateCont.DayOfWeek == DayOfWeek.Monday)
                                dblPerDayAccUnits = dblAccUnits1;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Tuesday)
                                dblPerDayAccUnits = dblAccUnits2;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Wednesday)
                                dblPerDayAccUnits = dblAccUnits3;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Thursday)
                                dblPerDayAccUnits = dblAccUnits4;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Friday)
                                dblPerDayAccUnits = dblAccUnits5;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Saturday)
                                dblPerDayAccUnits = dblAccUnits6;

                            if (dtDateCont.DayOfWeek == DayOfWeek.Sunday)
                                dblPerDayAccUnits = dblAccUnits7;

                            // GetConsiderableUnits is given the day's start and end, and its
                            // result is the number of units for that day alone.
                            dblTaskUnits = GetConsiderableUnits(dtDateCont, dtCalDateToday);

                            // A weekday allowance of zero falls back to dblAccountableUnits. Each
                            // day's ratio is rounded to two places and capped at one whole day.
                            // For example, with 7.5 units a day: 3 units gives 0.4, 7.5 gives 1,
                            // and 10 gives 1.33, which is capped to 1.
                            if (dblPerDayAccUnits == 0)
                            {
                                dblDaysPlanned = dblDaysPlanned + Math.Min(Math.Round(dblTaskUnits / dblAccountableUnits, 2), 1);
                            }
                            else
                            {
                                dblDaysPlanned = dblDaysPlanned + Math.Min(Math.Round(dblTaskUnits / dblPerDayAccUnits, 2), 1);
                            }
                        }                      
                        // The next day starts at the work-day start time. A day is visited only
                        // while that start time is not later than dtPlannedTo.
                        dtDateCont = dtDateCont.AddDays(1);
                        dtDateCont = new DateTime(dtDateCont.Year, dtDateCont.Month, dtDateCont.Day, dtSettingDiaryWorkHrFrom.Hour, dtSettingDiaryWorkHrFrom.Minute, 0);
                    }

                    strStaffType = "";
                    if (myReader["StaffType"].ToString().Trim().Length > 0)
                        strStaffType = myReader["StaffType"].ToString().Trim();

                    strPartner = "";
                    if (myReader["Partner"].ToString().Trim().Length > 0)
                        strPartner = myReader["Partner"].ToString().Trim();

                    strManager = "";
                    if (myReader["Manager"].ToString().Trim().Length > 0)
                        strManager = myReader["Manager"].ToString().Trim();

                    strDepartment = "";
                    if (myReader["Department"].ToString().Trim().Length > 0)
                        strDepartment = myReader["Department"].ToString().Trim();

                    strOffice = "";
                    if (myReader["Office"].ToString().Trim().Length > 0)
                        strOffice = myReader["Office"].ToString().Trim();

                    // The TaskType column receives the readable description, not the raw code. The
                    // dates stored are the trimmed start and end, not the values held in the
                    // database.
                    dtblPlannedLeave.Rows.Add(Convert.ToInt32(myReader["TaskID"]),
                                                dtPlannedFrom,
                                                dtPlannedTo,
                                                dblDaysPlanned,
                                                strTaskTypeDesc,
                                                myReader["TaskDesc"].ToString().Trim(),
                                                strApproved,
                                                strApprovedByCode,
                                                strApprovedByName,
                                                strStaffType,
                                                strPartner,
                                                strManager,
                                                strDepartment,
                                                strOffice);
                }
                // On success the connection is left open for later calls; only the reader and the
                // command are released here.
                myReader.Close();
                planDataCmd.Dispose();
            }
            catch (SqlException err)
            {
                // On a SqlException the message goes to ErrorMsg and the shared connection is
                // closed, so the next call that checks for a closed state will reopen it.
                ErrorMsg = err.Message;
                Connection.Close();
                if (myReader != null)
                    myReader.Close();
                planDataCmd.Dispose();
            }

            Cursor.Current = Cursors.Default;
            return dtblPlannedLeave;
        }
        #endregion

        #region GetAllStaffDailyAccUnits
        /// <summary>
        /// Loads every staff ID with its seven weekday accountable units, ordered by ID, so that
        /// IsInOffDay can look a staff member up without a query per date. On any exception it
        /// shows the error text in a message box and returns an empty table that has the same eight
        /// columns.
        /// </summary>
        public static DataTable GetAllStaffDailyAccUnits(SqlConnection conn)
        {
            DataTable dtblAllStaffDailyAccUnit = new DataTable();
            string strSQL = "select ID, AccUnits1, AccUnits2, AccUnits3, AccUnits4, AccUnits5, AccUnits6, AccUnits7 from Staff order by ID";

            try
            {
                if (conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                SqlDataAdapter sda = new SqlDataAdapter();
                sda.SelectCommand = new SqlCommand(strSQL, conn);
                sda.Fill(dtblAllStaffDailyAccUnit);
                sda.Dispose();
                conn.Dispose();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString());
                // The schema is rebuilt by hand so that callers can still run Select on ID and
                // read the AccUnits columns even when Fill has failed.
                dtblAllStaffDailyAccUnit.Columns.Clear();
                dtblAllStaffDailyAccUnit.Rows.Clear();

                dtblAllStaffDailyAccUnit.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits1", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits2", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits3", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits4", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits5", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits6", System.Type.GetType("System.Double"));
                dtblAllStaffDailyAccUnit.Columns.Add("AccUnits7", System.Type.GetType("System.Double"));
            }
            return dtblAllStaffDailyAccUnit;
        }
        #endregion

        #region IsInOffDay
        /// <summary>
        /// Returns true when the staff member's row in dtblStaffDailyAccUnits has the text 0.00 in
        /// the column for the date's weekday. For example, a Saturday checks AccUnits6.
        /// </summary>
        public static bool IsInOffDay(DateTime dtPlannedDate,
                                        int staffID, 
                                        SqlConnection conn,
                                        DataTable dtblStaffDailyAccUnits)
        {
            bool bolStatus = false;

            try
            {
                string strUnitDayDesc = "";
                DataTable dtblExistingFromTo = new DataTable();

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Monday)
                    strUnitDayDesc = "AccUnits1";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Tuesday)
                    strUnitDayDesc = "AccUnits2";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Wednesday)
                    strUnitDayDesc = "AccUnits3";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Thursday)
                    strUnitDayDesc = "AccUnits4";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Friday)
                    strUnitDayDesc = "AccUnits5";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Saturday)
                    strUnitDayDesc = "AccUnits6";

                if (dtPlannedDate.DayOfWeek == DayOfWeek.Sunday)
                    strUnitDayDesc = "AccUnits7";

                // When no row has this ID, the loop does not run and the result is false. If
                // several rows match, any one of them with a zero is enough.
                DataRow[] dr = dtblStaffDailyAccUnits.Select("ID = " + staffID.ToString());

                for (int i = 0; i < dr.Length; i++)
                {
                    DataRow myRow = dr[i];

                    string strVal = "";
                    // The test compares text, so it matches only a value whose string form is
                    // exactly 0.00; text such as 0 or 0.0 does not match.
                    strVal = Convert.ToString(myRow[strUnitDayDesc]);

                    if (strVal == "0.00")
                    {
                        bolStatus = true;
                        break;
                    }
                }
            }
            catch
            {
            }

            return bolStatus;
        }
        #endregion

        /// <summary>
        /// Turns a WIP code into a leave label by comparing it with the firm's configured leave
        /// codes in a fixed order, returning at the first match. If two fields hold the same code,
        /// the earlier label wins. A code that is zero, negative or unmatched gives an empty
        /// string.
        /// </summary>
        private string GetHolidayDesc(int intContCode)
        {
            string strRetunDesc = "";
            
            if (intContCode > 0)
            {
                if (intContCode == intHolidayCont)
                {
                    strRetunDesc = "Holiday";
                    return strRetunDesc;
                }
                if (intContCode == intTimeOffOTCont)
                {
                    strRetunDesc = "TOIL";
                    return strRetunDesc;
                }
                if (intContCode == intStudyLeaveCont)
                {
                    strRetunDesc = "Study Leave";
                    return strRetunDesc;
                }
                if (intContCode == intExamLeaveCont)
                {
                    strRetunDesc = "Examination Leave";
                    return strRetunDesc;
                }
                if (intContCode == intPHolidayCont)
                {
                    strRetunDesc = "Public Holiday";
                    return strRetunDesc;
                }
                if (intContCode == intUDLeave1Cont)
                {
                    strRetunDesc = strUDLeave1Desc.Trim();
                    return strRetunDesc;
                }
                if (intContCode == intUDLeave2Cont)
                {
                    strRetunDesc = strUDLeave2Desc.Trim();
                    return strRetunDesc;
                }
                if (intContCode == intUDLeave3Cont)
                {
                    strRetunDesc = strUDLeave3Desc.Trim();
                    return strRetunDesc;
                }
                if (intContCode == intUDLeave4Cont)
                {
                    strRetunDesc = strUDLeave4Desc.Trim();
                    return strRetunDesc;
                }
                if (intContCode == intUDLeave5Cont)
                {
                    strRetunDesc = strUDLeave5Desc.Trim();
                    return strRetunDesc;
                }
            }
            return strRetunDesc;
        }

        #region FetchActualLeaveData
        /// <summary>
        /// Returns one row per passed Time posting on a leave code for the staff member. The Units
        /// column of the result holds days, not the stored units. GetUDLeaveDescriptions is called
        /// first, because the code list and the labels both depend on the UD descriptions.
        /// </summary>
        public DataTable FetchActualLeaveData(int intStfID,
                                                double dblAccountableUnits,
                                                string strIsPYearAsBase,
                                                DateTime dtPracticeYearStart,
                                                double dblAccUnits1,
                                                double dblAccUnits2,
                                                double dblAccUnits3,
                                                double dblAccUnits4,
                                                double dblAccUnits5,
                                                double dblAccUnits6,
                                                double dblAccUnits7)
        {
            Cursor.Current = Cursors.WaitCursor;
            // The end here is midnight at the start of the last day. For example, 1 Apr 2024 gives
            // 31 Mar 2025 00:00, so the end test matches a posting on that day only when its time
            // part is midnight.
            DateTime dtPYearEnd = dtPracticeYearStart.AddYears(1).AddDays(-1);
            if (dblAccountableUnits <= 0) dblAccountableUnits = 9;

            DataTable dtblWIPData = new DataTable();
            DataTable dtblActualLeave = new DataTable();

            DateTime dtTranDate = Convert.ToDateTime(null);
            double dblUnits = 0;
            double dblPerDayAccUnits = 0;
            double dblDaysTaken = 0;
            int intWipDrCode = 0;
            string strHolidayType = "";
            string strPassed = "No";
            string strPassedByCode = "";
            string strNarration = "";
            bool bolData = false;

            //GET USER DEFINED LEAVE DESCRIPTION IN FIRM SET.
            GetUDLeaveDescriptions();

            // Builds a comma-separated list of the configured leave codes that are greater than
            // zero. A UD code also needs a description that is not blank. For example, Holiday 12
            // and TOIL 15 give 12,15, which becomes 12,15 once the trailing comma is cut. With no
            // codes, no query runs and an empty table with columns is returned.
            string strContCodeList = "";

            if (intHolidayCont > 0)
                strContCodeList = strContCodeList + intHolidayCont.ToString() + ",";

            if (intTimeOffOTCont > 0)
                strContCodeList = strContCodeList + intTimeOffOTCont.ToString() + ",";

            if (intStudyLeaveCont > 0)
                strContCodeList = strContCodeList + intStudyLeaveCont.ToString() + ",";

            if (intExamLeaveCont > 0)
                strContCodeList = strContCodeList + intExamLeaveCont.ToString() + ",";

            if (intPHolidayCont > 0)
                strContCodeList = strContCodeList + intPHolidayCont.ToString() + ",";

            if (intUDLeave1Cont > 0 && strUDLeave1Desc.Trim().Length > 0)
                strContCodeList = strContCodeList + intUDLeave1Cont.ToString() + ",";

            if (intUDLeave2Cont > 0 && strUDLeave2Desc.Trim().Length > 0)
                strContCodeList = strContCodeList + intUDLeave2Cont.ToString() + ",";

            if (intUDLeave3Cont > 0 && strUDLeave3Desc.Trim().Length > 0)
                strContCodeList = strContCodeList + intUDLeave3Cont.ToString() + ",";

            if (intUDLeave4Cont > 0 && strUDLeave4Desc.Trim().Length > 0)
                strContCodeList = strContCodeList + intUDLeave4Cont.ToString() + ",";

            if (intUDLeave5Cont > 0 && strUDLeave5Desc.Trim().Length > 0)
                strContCodeList = strContCodeList + intUDLeave5Cont.ToString() + ",";

            if (strContCodeList.Length > 0)
            {
                strContCodeList = strContCodeList.Substring(0, strContCodeList.Length - 1);
                string strSQL;

                // In Hours and Minutes mode, Units stores hours, then a point, then minutes. The
                // SQL turns this into decimal hours: for example, 7.30 becomes 7 + 30 / 60 = 7.5.
                if (strTimeUnitType == "Hours and Minutes")
                {
                    if (strIsPYearAsBase == "Yes")
                    {
                        strSQL = "Select W.ID, W.TranDate, W.WIPDrID, floor(W.Units) + ((W.Units - floor(W.Units))*100)/60 as Units, " +
                            " W.Narration, W.Passed, W.LastChangedBy, S.Code as PassedBy from WIP W " +
                            " Left Join Staff S on S.ID = W.LastChangedBy " +
                            " where W.TranType = 'Time' and W.Passed = 'Yes' and W.TranDate >= @StartDateTime and W.TranDate <= @EndDateTime " +
                            " and W.WIPDrID in (" + strContCodeList + ") " +
                            " and W.StaffID = " + intStfID.ToString() +
                            " order by W.WIPDrID, W.TranDate"; ;
                    }
                    else
                    {
                        strSQL = "Select W.ID, W.TranDate, W.WIPDrID, floor(W.Units) + ((W.Units - floor(W.Units))*100)/60 as Units, " +
                            " W.Narration, W.Passed, W.LastChangedBy, S.Code as PassedBy from WIP W " +
                            " Left Join Staff S on S.ID = W.LastChangedBy " +
                            " where W.TranType = 'Time' and W.Passed = 'Yes' and datepart(yy, W.TranDate) =" + DateTime.Now.Year.ToString() +
                            " and W.WIPDrID in (" + strContCodeList + ") " +
                            " and W.StaffID = " + intStfID.ToString() +
                            " order by W.WIPDrID, W.TranDate";;
                    }
                }
                else
                {
                    if (strIsPYearAsBase == "Yes")
                    {
                        strSQL = "Select W.ID, W.TranDate, W.WIPDrID, W.Units, W.Narration, W.Passed, W.LastChangedBy, S.Code as PassedBy " +
                            " from WIP W Left Join Staff S on S.ID = W.LastChangedBy " +
                            " where W.TranType = 'Time' and W.Passed = 'Yes' and W.TranDate >= @StartDateTime and W.TranDate <= @EndDateTime " +
                            " and W.WIPDrID in (" + strContCodeList + ") " +
                            " and W.StaffID = " + intStfID.ToString() +
                            " order by W.WIPDrID, W.TranDate";
                    }
                    else
                    {
                        strSQL = "Select W.ID, W.TranDate, W.WIPDrID, W.Units, W.Narration, W.Passed, W.LastChangedBy, S.Code as PassedBy " +
                        " from WIP W Left Join Staff S on S.ID = W.LastChangedBy " +
                        " where W.TranType = 'Time' and W.Passed = 'Yes' and datepart(yy, W.TranDate) =" + DateTime.Now.Year.ToString() +
                        " and W.WIPDrID in (" + strContCodeList + ") " +
                        " and W.StaffID = " + intStfID.ToString() +
                        " order by W.WIPDrID, W.TranDate";
                    }
                }

                try
                {
                    // SqlDataAdapter.Fill opens a closed connection itself and closes it again
                    // afterwards, so the connection is closed here first to let Fill manage it.
                    if (Connection.State != ConnectionState.Closed)
                        Connection.Close();

                    SqlDataAdapter sda = new SqlDataAdapter();
                    sda.SelectCommand = new SqlCommand(strSQL, Connection);

                    if (strIsPYearAsBase == "Yes")
                    {
                        sda.SelectCommand.Parameters.Add(new SqlParameter("@StartDateTime", SqlDbType.DateTime));
                        sda.SelectCommand.Parameters["@StartDateTime"].Value = dtPracticeYearStart;
                        sda.SelectCommand.Parameters.Add(new SqlParameter("@EndDateTime", SqlDbType.DateTime));
                        sda.SelectCommand.Parameters["@EndDateTime"].Value = dtPYearEnd;
                    }

                    // Any exception is swallowed without setting ErrorMsg, which leaves
                    // dtblWIPData empty, so the method returns a table with no rows.
                    sda.Fill(dtblWIPData);
                    sda.Dispose();
                }
                catch
                {   
                }
            }

            // The columns are added whether or not a query ran, so callers always receive the same
            // eight columns.
            dtblActualLeave.Columns.Add("ID", System.Type.GetType("System.Int32"));
            dtblActualLeave.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
            dtblActualLeave.Columns.Add("HolidayType", System.Type.GetType("System.String"));
            dtblActualLeave.Columns.Add("WIPDrID", System.Type.GetType("System.Int32"));
            dtblActualLeave.Columns.Add("Units", System.Type.GetType("System.Double"));
            dtblActualLeave.Columns.Add("Narration", System.Type.GetType("System.String"));
            dtblActualLeave.Columns.Add("Passed", System.Type.GetType("System.String"));
            dtblActualLeave.Columns.Add("PassedBy", System.Type.GetType("System.String"));

            foreach (DataRow myRow in dtblWIPData.Rows)
            {
                bolData = true;
                try
                {
                    // A row whose TranDate will not convert is skipped entirely.
                    dtTranDate = Convert.ToDateTime(myRow["TranDate"]);
                }
                catch
                {
                    continue;
                }

                dblPerDayAccUnits = 0;
                if (dtTranDate.DayOfWeek == DayOfWeek.Monday)
                    dblPerDayAccUnits = dblAccUnits1;

                if (dtTranDate.DayOfWeek == DayOfWeek.Tuesday)
                    dblPerDayAccUnits = dblAccUnits2;

                if (dtTranDate.DayOfWeek == DayOfWeek.Wednesday)
                    dblPerDayAccUnits = dblAccUnits3;

                if (dtTranDate.DayOfWeek == DayOfWeek.Thursday)
                    dblPerDayAccUnits = dblAccUnits4;

                if (dtTranDate.DayOfWeek == DayOfWeek.Friday)
                    dblPerDayAccUnits = dblAccUnits5;

                if (dtTranDate.DayOfWeek == DayOfWeek.Saturday)
                    dblPerDayAccUnits = dblAccUnits6;

                if (dtTranDate.DayOfWeek == DayOfWeek.Sunday)
                    dblPerDayAccUnits = dblAccUnits7;
                                
                try
                {
                    dblUnits = Convert.ToDouble(myRow["Units"]);
                }
                catch
                {   
                    dblUnits = 0;
                }

                
                // A weekday allowance of zero again falls back to dblAccountableUnits. Unlike the
                // planned figure, the result is not capped at one. For example, 9 units on a
                // 7.5-unit day gives 1.2.
                if (dblPerDayAccUnits == 0)
                {
                    dblDaysTaken = dblUnits / dblAccountableUnits;
                }
                else
                {
                    dblDaysTaken = dblUnits / dblPerDayAccUnits;
                }

                dblDaysTaken = Math.Round(dblDaysTaken, 2);

                try
                {
                    // A WIPDrID that will not convert becomes 0, which GetHolidayDesc turns into
                    // an empty HolidayType.
                    intWipDrCode = Convert.ToInt32(myRow["WIPDrID"]);
                }
                catch
                {
                    intWipDrCode = 0;
                }

                strHolidayType = GetHolidayDesc(intWipDrCode);

                strPassed = myRow["Passed"].ToString().Trim();

                strPassedByCode = myRow["PassedBy"].ToString().Trim();

                strNarration = myRow["Narration"].ToString().Trim(); ;

                dtblActualLeave.Rows.Add(Convert.ToInt32(myRow["ID"]), 
                                            dtTranDate,
                                            strHolidayType,
                                            intWipDrCode,
                                            dblDaysTaken,
                                            strNarration,
                                            strPassed,
                                            strPassedByCode
                                            );               
            }

            // AcceptChanges marks the added rows as Unchanged, so later change tracking sees only
            // edits made after this call. It is called only when at least one WIP row was read.
            if (bolData)
                dtblActualLeave.AcceptChanges();

            Cursor.Current = Cursors.Default;
            return dtblActualLeave;
        }
        #endregion

        #region FetchAppointments

        /// <summary>
        /// Finds the staff member's outstanding Meeting and Event tasks that overlap the given
        /// slot, whether the staff member owns them or has them assigned. History must be null or
        /// No, and RefID must be 0. Dates are returned as text. On a SqlException the method
        /// returns null, not an empty table, so callers must check for null.
        /// </summary>
        public DataTable FetchOverlappedData(int intStfID, DateTime dtStartTime, DateTime dtEndTime)
        {
            DataTable dtblAppointments = new DataTable();

            string strSQL;
            strSQL = "SELECT T.ID, 'DRIVE' as Source, T.TaskType, T.StartDateTime, T.EndDateTime, T.TaskDesc, T.ClientID, NA2.Name AS ClientName, T.TaskNotes FROM Task T Left Outer Join Client C ON T.ClientID = C.ID Left Join Name NA2 ON  C.NameID = NA2.ID Where (T.StaffID = " + intStfID.ToString();
            strSQL += " or T.AssignToID = " + intStfID.ToString() + ") and (TaskType in ('Meeting', 'Event')) and (TaskStatus = 'Outstanding') and (T.History is null or T.History = 'No') and (T.RefID = 0 )";
            // There are three cases of overlap: the same start, a start before the slot with an
            // end after the slot's start, or a start inside the slot.
            strSQL += " and ((T.StartDateTime = @StartDateTime1 ) or ";
            // For example, with a slot of 10:00 to 11:00, a task from 09:30 to 10:15 matches this
            // case, one starting at 10:30 matches the next, and one starting at 10:00 matches the
            // first. A task that ends exactly at 10:00 matches none of them.
            strSQL += " (T.StartDateTime < @StartDateTime2 and T.EndDateTime > @StartDateTime3) or ";
            strSQL += " (T.StartDateTime > @StartDateTime4 and T.StartDateTime < @EndDateTime2 )) Order By T.StartDateTime Desc";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            // Each placeholder in the query text has its own name, so each one is bound
            // separately, and most of them take the same start value.
            myCommand.Parameters.Add(new SqlParameter("@StartDateTime1", SqlDbType.DateTime));
            myCommand.Parameters["@StartDateTime1"].Value = dtStartTime;
            myCommand.Parameters.Add(new SqlParameter("@StartDateTime2", SqlDbType.DateTime));
            myCommand.Parameters["@StartDateTime2"].Value = dtStartTime;
            myCommand.Parameters.Add(new SqlParameter("@StartDateTime3", SqlDbType.DateTime));
            myCommand.Parameters["@StartDateTime3"].Value = dtStartTime;
            myCommand.Parameters.Add(new SqlParameter("@StartDateTime4", SqlDbType.DateTime));
            myCommand.Parameters["@StartDateTime4"].Value = dtStartTime;
            myCommand.Parameters.Add(new SqlParameter("@EndDateTime1", SqlDbType.DateTime));
            myCommand.Parameters["@EndDateTime1"].Value = dtEndTime;
            myCommand.Parameters.Add(new SqlParameter("@EndDateTime2", SqlDbType.DateTime));
            myCommand.Parameters["@EndDateTime2"].Value = dtEndTime;

            SqlDataReader myReader = null;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                myReader = myCommand.ExecuteReader();

                // ID and the two dates are string columns. Selected, OutlookObj and Deleted are
                // not read from the database; every row starts them at false, null and false.
                dtblAppointments.Columns.Add("ID", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("Source", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("TaskType", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("StartDateTime", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("EndDateTime", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("TaskDesc", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtblAppointments.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("TaskNotes", System.Type.GetType("System.String"));
                dtblAppointments.Columns.Add("Selected", System.Type.GetType("System.Boolean"));
                dtblAppointments.Columns.Add("OutlookObj", System.Type.GetType("System.Object"));
                dtblAppointments.Columns.Add("Deleted", System.Type.GetType("System.Boolean"));

                while (myReader.Read())
                {
                    // The dates are parsed from their text. A blank value stays at
                    // DateTime.MinValue, which formats as 01/01/0001 00:00.
                    DateTime dtStartingTime = Convert.ToDateTime(null);
                    if (myReader["StartDateTime"].ToString().Length > 0)
                        dtStartingTime = Convert.ToDateTime(myReader["StartDateTime"].ToString());

                    DateTime dtEndingTime = Convert.ToDateTime(null);
                    if (myReader["EndDateTime"].ToString().Length > 0)
                        dtEndingTime = Convert.ToDateTime(myReader["EndDateTime"].ToString());

                    int intID;
                    // A blank ID or ClientID, such as a client that was not found by the outer
                    // join, is stored as 0.
                    if (myReader["ID"].ToString().Length > 0)
                        intID = Convert.ToInt32(myReader["ID"]);
                    else
                        intID = 0;

                    int clientID;
                    if (myReader["ClientID"].ToString().Length > 0)
                        clientID = Convert.ToInt32(myReader["ClientID"]);
                    else
                        clientID = 0;

                    // In a custom format string, the slash is replaced by the current culture's
                    // date separator, so the text follows the machine's settings.
                    dtblAppointments.Rows.Add(intID.ToString(),
                                                myReader["Source"].ToString(),
                                                myReader["TaskType"].ToString(),
                                                dtStartingTime.ToString("dd/MM/yyyy HH:mm"),
                                                dtEndingTime.ToString("dd/MM/yyyy HH:mm"),
                                                myReader["TaskDesc"].ToString(),
                                                clientID,
                                                myReader["ClientName"].ToString(),
                                                myReader["TaskNotes"].ToString(),
                                                false, null, false);

                }
                myReader.Close();
                myCommand.Dispose();

                Cursor.Current = Cursors.Default;
                return dtblAppointments;
            }
            catch (SqlException err)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = err.Message;
                Connection.Close();
                if (myReader != null)
                    myReader.Close();
                myCommand.Dispose();
                return null;
            }
        }
        #endregion

        #region IsAppointmentExist

        /// <summary>
        /// Treats the argument as a Task OriginalID and returns true when at least one Task row has
        /// that value. Input that is not numeric, is empty or parses to 0 returns false without
        /// running a query. A SqlException sets ErrorMsg, closes the connection and returns false.
        /// </summary>
        public bool IsAppointmentExist(string strMileage)
        {
            bool bolStatus = false;
            int intOriginalID = 0;
            int intColVal = 0;
            try
            {
                intOriginalID = Convert.ToInt32(strMileage);
            }
            catch
            {
                intOriginalID = 0;
            }

            if (intOriginalID == 0)
                return false;
            else
            {
                string strSQL = "SELECT Count(*) as RecCount From Task where OriginalID = " + intOriginalID.ToString();
                SqlCommand myCommand = new SqlCommand(strSQL, Connection);
                SqlDataReader myReader = null;

                try
                {
                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }
                    myReader = myCommand.ExecuteReader();
                    // COUNT(*) always returns one row, so intColVal holds the number of matching
                    // tasks, and any count above zero gives true.
                    if (myReader.Read())
                        intColVal = Convert.ToInt32(myReader["RecCount"]);

                    if (intColVal > 0)
                        bolStatus = true;

                    myReader.Close();
                    myCommand.Dispose();
                }
                catch (SqlException err)
                {
                    ErrorMsg = err.Message;
                    Connection.Close();
                    if (myReader != null)
                        myReader.Close();
                    myCommand.Dispose();
                }
                return bolStatus;
            }
        }
        #endregion
    }
}
