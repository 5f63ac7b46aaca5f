/*
 * Builds the task lists shown in grids. Each FetchGridData overload composes a SELECT over TASK,
 * with left joins for staff, client, job, supplier, creator, assignee and call type, binds its
 * filter values as SqlParameters, runs the query on the shared Connection and copies each row into
 * a new DataTable with fixed columns. The first overload filters by one task type, the history
 * flag, strTaskStatus and the client, supplier or staff fields, and turns stored leave codes back
 * into display names. The second takes a list of types parsed by SplitTypeList plus a date range,
 * and also returns the recurrence columns. On success both restore the cursor and leave Connection
 * open; on a SqlException both store the message in ErrorMsg and return null.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class DiaryData
	{
		/*** User defined  ***/
		public DataTable FetchGridData(string TaskType, bool boolHist)
		{
			// Returns one row per top-level task (RefID 0 or null), from either the history set or
			// the current set as boolHist says. The rows are narrowed by TaskType, by
			// strTaskStatus, and by the first of ClientID, SupplierID or StaffID that is above
			// zero.
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			// Runs before anything reads the strUDLeave1Desc to strUDLeave5Desc fields, which both
			// the parameter mapping and the row loop below compare against.
			GetUDLeaveDescriptions();

			DataTable dtblGridData = new DataTable();

			string SQLcom = "";

			// A null or empty type means no type filter, the same as passing All.
			if (TaskType == null) TaskType = "All";
			if (TaskType == "") TaskType = "All";

			string WhereClause = "";
			// Both branches keep only rows whose RefID is 0 or null. The history set needs History
			// to be exactly 'Yes', while the current set takes any other value, including null.
			if (boolHist) WhereClause = " and T.History = 'Yes' and (T.RefID=0 or T.RefID IS Null)"; else WhereClause = " and (T.History <> 'Yes' or T.History is null) and (T.RefID=0 or T.RefID IS Null) " ;
			//To fetch the individual and calendar view's TaskStatus
			bool boolTaskStatus = false;
			// A blank status or All adds no filter. Any other value is matched exactly through
			// @TASKSTATUS, and boolTaskStatus records that this parameter must be bound later.
			if(strTaskStatus.Trim().Length > 0)
			{
				if(strTaskStatus.Trim() != "All")
				{
					WhereClause = WhereClause + " and T.TASKSTATUS = @TASKSTATUS ";
					boolTaskStatus = true;
				}
			}
			string strTypeClause = "";
			// With All, WHERE 1 = 1 lets WhereClause and the later filters, which all begin with
			// and/AND, be appended without a special first condition.
			if (TaskType == "All")
				SQLcom = "SELECT T.ID, T.TASKTYPE, T.CONTACTNAME AS CONTACT, S.NAME AS STAFFNAME, NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME, NSU.NAME AS SUPPLIERNAME, T.TASKDESC, " +
					"T.STARTDATETIME, EndDateTime, T.StaffID, SC.Name as CreatedByName, T.AssignToID, T.CallTypeID, SA.Name as AssignToStaffName, CT.Description as CallType, T.TASKSTATUS, " +
					"T.TASKPRIORITY, T.History, T.TASKREMIND, T.REMINDTIME, T.TASKNOTES, S.Name, T.NoEndDate, T.AllDay,T.OffSite, T.LastChangedOn, T.CreatedOn " +
					"FROM TASK T LEFT OUTER JOIN JOB J ON T.JOBID = J.ID LEFT OUTER JOIN STAFF S ON T.STAFFID = S.ID " +
					"LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID " +
					"Left Join Supplier SU on T.SupplierID = SU.ID Left Join Name NSU on NSU.ID = SU.NameID Left Join Staff SA on T.AssignToID = SA.ID " +
					"Left Join Staff SC on T.CreatedBy = SC.ID Left Join CommType CT on T.CallTypeID = CT.ID " +
					"WHERE 1 = 1 " + WhereClause;
			else
			{
				// Job Plan is not matched by type name: such tasks are picked out by a linked plan
				// (PlanID above zero), so this clause uses no type parameter.
				if (TaskType == "Job Plan")
				{
					strTypeClause = " T.PlanID>0";
				}
				else
				{
					// The value bound to this placeholder is not TaskType itself but a stored code
					// derived from it further down, for example by dropping the last letter.
					strTypeClause = " TaskType = @TaskType";
				}

				SQLcom = "SELECT T.ID, T.TASKTYPE, T.CONTACTNAME AS CONTACT, S.NAME AS STAFFNAME, NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME, NSU.NAME AS SUPPLIERNAME, T.TASKDESC, " +
					"T.STARTDATETIME, T.EndDateTime, T.StaffID,SC.Name as CreatedByName ,T.AssignToID, T.CallTypeID, SA.Name as AssignToStaffName, CT.Description as CallType, T.TASKSTATUS, " +
					"T.TASKPRIORITY, T.History, T.TASKREMIND, T.REMINDTIME, T.TASKNOTES, S.Name, T.NoEndDate, T.AllDay,T.OffSite, T.LastChangedOn, T.CreatedOn " +
					"FROM TASK T LEFT OUTER JOIN JOB J ON T.JOBID = J.ID LEFT OUTER JOIN STAFF S ON T.STAFFID = S.ID " +
					"LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID " +
					"Left Join Supplier SU on T.SupplierID = SU.ID Left Join Name NSU on NSU.ID = SU.NameID Left Join Staff SA on T.AssignToID = SA.ID " +
				"Left Join Staff SC on T.CreatedBy = SC.ID Left Join CommType CT on T.CallTypeID = CT.ID " +
				"WHERE " + strTypeClause + " " + WhereClause;
			}
			// Only one owner filter applies: client (optionally with job) wins over supplier,
			// which wins over staff. The binding block below follows the same order, so every
			// placeholder written here gets a value.
			if (ClientID > 0)
			{
				SQLcom = SQLcom + "AND T.CLIENTID = @CLIENTID ";
				if (JobID > 0)
				{
					SQLcom = SQLcom + "AND T.JOBID = @JOBID ";
				}
			}
			else if (SupplierID > 0)
			{
				SQLcom = SQLcom + "AND T.SUPPLIERID = @SUPPLIERID ";
			}
			else if (StaffID > 0)
			{
				// The owner side of this test uses @STAFFID, bound from intStaffID below, while
				// the assignee side writes intStaffID straight into the text.
				SQLcom = SQLcom + "AND (T.STAFFID = @STAFFID OR T.AssignToID = "+ intStaffID.ToString()+") ";
				// UNION ALL needs the second SELECT to list the same number of columns in the same
				// order as the first, so any column change has to be made in both halves.
				SQLcom = SQLcom + "union all ";
				// The second half of the union adds tasks whose TaskDetail rows list this staff
				// member. Each such row is shown under this staff member's name through TT.StaID.
				// Rows already assigned to them are left out to avoid showing them twice. Like the
				// first half, it keeps history rows or the others as boolHist says, and the chosen
				// task status.
				SQLcom = SQLcom + " Select TT.ID,TT.TASKTYPE,TT.CONTACTNAME AS CONTACT,S.NAME AS STAFFNAME, NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME, ";
				SQLcom = SQLcom + " NSU.NAME AS SUPPLIERNAME, TT.TASKDESC, TT.STARTDATETIME, EndDateTime, TT.StaffID, SC.Name as CreatedByName, TT.AssignToID, ";
				SQLcom = SQLcom + " TT.CallTypeID, SA.Name as AssignToStaffName, CT.Description as CallType, TT.TASKSTATUS, TT.TASKPRIORITY, TT.History, ";
				SQLcom = SQLcom + " TT.TASKREMIND, TT.REMINDTIME, TT.TASKNOTES, S.Name, TT.NoEndDate, TT.AllDay,TT.OffSite, TT.LastChangedOn, TT.CreatedOn FROM ";
				// The inner derived table repeats each task once per TaskDetail row, with that
				// row's staff as StaID. The outer filters keep only the rows whose StaID is this
				// staff member, giving one row per TaskDetail row that names them.
				SQLcom = SQLcom + " (Select T.* from (Select td.staffID as StaID,t.*  from task t inner join taskdetail td on t.id = td.taskid )T inner join staff ss ";
				SQLcom = SQLcom + " on SS.id = T.StaID where T.ID in (select distinct TD.TaskID from staff SS inner join taskDetail TD on SS.ID = TD.StaffID ";
				// S is joined on StaID rather than StaffID, so STAFFNAME and Name in these rows
				// carry this staff member's name, not the task owner's.
				SQLcom = SQLcom + " where SS.id IN(" + intStaffID.ToString() + ")) and T.StaID = " + intStaffID.ToString() + ")TT LEFT OUTER JOIN JOB J ON TT.JOBID = J.ID LEFT OUTER JOIN STAFF S ON TT.STAID= S.ID ";
				SQLcom = SQLcom + " LEFT OUTER JOIN CLIENT C ON ";
				SQLcom = SQLcom + " TT.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID Left Join Supplier SU on TT.SupplierID = SU.ID Left Join Name NSU ";
				SQLcom = SQLcom + " on NSU.ID = SU.NameID Left Join Staff SA on TT.AssignToID = SA.ID Left Join Staff SC on TT.CreatedBy = SC.ID Left Join ";
				// The history and RefID tests are written out again because WhereClause uses the T
				// alias, which does not exist in this half. Under SQL null rules, tasks with a
				// null AssignToID also fail the <> test and are left out of this half.
				SQLcom = SQLcom + " CommType CT on TT.CallTypeID = CT.ID WHERE " + (boolHist ? "TT.History = 'Yes'" : "(TT.History <> 'Yes' or TT.History is null)") + " and (TT.RefID=0 or TT.RefID IS Null) and TT.AssignToID <>" + intStaffID.ToString();
				// Reuses the @TASKSTATUS placeholder, so the single value bound later serves both
				// halves of the union.
				if (boolTaskStatus) SQLcom = SQLcom + " and TT.TASKSTATUS = @TASKSTATUS";
				// The union half also needs the type filter, the same as the first half: job plans
				// by a linked plan, a real type name through @TASKTYPE.
				if (TaskType == "Job Plan") SQLcom = SQLcom + " AND TT.PlanID>0";
				else if (TaskType != "All")  SQLcom = SQLcom + " AND Tasktype = @TASKTYPE";
			}
			// Each placeholder added to SQLcom above must get a parameter here under the same
			// branch conditions; a placeholder with no value makes execution raise a SqlException.
			SqlCommand cmd = new SqlCommand(SQLcom, Connection);
			if (boolTaskStatus)
			{
				cmd.Parameters.Add(new SqlParameter("@TASKSTATUS", SqlDbType.VarChar));
				cmd.Parameters["@TASKSTATUS"].Value = strTaskStatus.Trim();
			}
			if (ClientID > 0)
			{
				cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				cmd.Parameters["@CLIENTID"].Value = intClientID;
				if (JobID > 0)
				{
					cmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					cmd.Parameters["@JOBID"].Value = intJobID;
				}
				// The type code is the display name minus its last character, so Meetings becomes
				// Meeting. A one-letter type yields an empty string. An empty TaskType cannot
				// reach here, because it was turned into All at the start.
				if (TaskType != "All")
				{
					cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
					cmd.Parameters["@TASKTYPE"].Value = TaskType.Substring(0, TaskType.Length - 1);
				}
			}
			else if (SupplierID > 0)
			{
				cmd.Parameters.Add(new SqlParameter("@SUPPLIERID", SqlDbType.Int));
				cmd.Parameters["@SUPPLIERID"].Value = intSupplierID;
				if (TaskType != "All")
				{
					cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
					cmd.Parameters["@TASKTYPE"].Value = TaskType.Substring(0, TaskType.Length - 1);
				}
			}
			else if (StaffID > 0)
			{
				cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
				cmd.Parameters["@STAFFID"].Value = intStaffID;
				if (TaskType != "All")
				{
					// Leave types whose stored code differs from their display name are mapped to
					// that code here, and the five user-defined leave descriptions map to UDLeave1
					// to UDLeave5. This is the reverse of the mapping applied to TASKTYPE in the
					// row loop.
					if (TaskType == "Study Leave" || TaskType=="TOIL"|| TaskType=="Examination Leave" || TaskType==strUDLeave1Desc  || TaskType==strUDLeave2Desc || TaskType==strUDLeave3Desc || TaskType==strUDLeave4Desc || TaskType==strUDLeave5Desc)
					{
						if(TaskType == "Study Leave")
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "SLeave";
						}
						if(TaskType == "TOIL")
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "TOIL";
						}
						if(TaskType == "Examination Leave")
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "ELeave";
						}	
						if(TaskType==strUDLeave1Desc)
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "UDLeave1";
						}
						if(TaskType==strUDLeave2Desc)
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "UDLeave2";
						}
						if(TaskType==strUDLeave3Desc)
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "UDLeave3";
						}
						if(TaskType==strUDLeave4Desc)
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "UDLeave4";
						}
						if(TaskType==strUDLeave5Desc)
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "UDLeave5";
						}
					}
					else
					{
						// Training is bound whole, while every other type in this branch loses its
						// last character below.
						if(TaskType == "Training")
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = "Training";
						}
						else
						{
							cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
							cmd.Parameters["@TASKTYPE"].Value = TaskType.Substring(0, TaskType.Length - 1);
						}
					}
				}
			}
			else if (TaskType != "All" && TaskType != "Job Plan")
			{
				// With no owner filter, only a real type name needs a value; Job Plan is already
				// covered by the PlanID clause.
				cmd.Parameters.Add(new SqlParameter("@TASKTYPE", SqlDbType.VarChar));
				cmd.Parameters["@TASKTYPE"].Value = TaskType.Substring(0, TaskType.Length - 1);
			}
			SqlDataReader dr = null;
			try
			{
				// The connection is shared between calls and may already be open. It is opened
				// only when closed and is not closed again on success.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				dr = cmd.ExecuteReader();

				// Rows are added by position, so the order of these columns must match the order
				// of values in Rows.Add below.
				dtblGridData.Columns.Add("TASKTYPE", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("STAFFNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("SUPPLIERNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CONTACT", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKDESC", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("STARTDATETIME", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("ENDDATETIME", System.Type.GetType("System.DateTime"));
				// ID and the staff ID columns are held as strings, not integers.
				dtblGridData.Columns.Add("ID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKSTATUS", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKPRIORITY", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKREMIND", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("REMINDTIME", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("TASKNOTES", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("StaffID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CreatedByName", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("AssignToID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("AssignToStaffName", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CallType", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("Name", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("AllDay", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("OffSite", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("LastChangedOn", System.Type.GetType("System.DateTime"));
				while (dr.Read())
				{
					// A null column reads as an empty string, and converting a null string gives
					// DateTime.MinValue, so blank dates appear in the table as DateTime.MinValue
					// rather than DBNull.
					DateTime reminddatetime = System.Convert.ToDateTime(null);
					// The value is turned into text and parsed back, so this relies on the current
					// culture being able to read the date format it just wrote.
					if (dr["REMINDTIME"].ToString().Length > 0) reminddatetime = System.Convert.ToDateTime(dr["REMINDTIME"].ToString());

					DateTime startdatetime = System.Convert.ToDateTime(null);
					if (dr["STARTDATETIME"].ToString().Length > 0) startdatetime = System.Convert.ToDateTime(dr["STARTDATETIME"].ToString());

					var noEndDate = dr["NoEndDate"].ToString();

					DateTime enddatetime = System.Convert.ToDateTime(null);
					if (dr["ENDDATETIME"].ToString().Length > 0) enddatetime = System.Convert.ToDateTime(dr["ENDDATETIME"].ToString());

					// When LastChangedOn is null, CreatedOn is used instead. If both are null, the
					// empty string makes Convert.ToDateTime throw a FormatException, which the
					// SqlException handler below does not catch.
					var LastChangedOn = System.Convert.ToDateTime(null);
					if (dr["LastChangedOn"].ToString().Length > 0) LastChangedOn = System.Convert.ToDateTime(dr["LastChangedOn"].ToString());
					else LastChangedOn = System.Convert.ToDateTime(dr["CreatedOn"].ToString());
					string Name = "";
					// Stored codes are turned back into display names: SLeave becomes Study Leave,
					// ELeave becomes Examination Leave, and UDLeave1 to UDLeave5 become their
					// configured descriptions. Other codes, including TOIL, pass through as
					// stored.
					Name = dr["TASKTYPE"].ToString().Trim();
					if (Name == "SLeave") Name = "Study Leave";
					if (Name == "ELeave") Name = "Examination Leave";
					if (Name == "UDLeave1") Name = strUDLeave1Desc.Trim();
					if (Name == "UDLeave2") Name = strUDLeave2Desc.Trim();
					if (Name == "UDLeave3") Name = strUDLeave3Desc.Trim();
					if (Name == "UDLeave4") Name = strUDLeave4Desc.Trim();
					if (Name == "UDLeave5") Name = strUDLeave5Desc.Trim();

					// The Name column gets S.Name, which in the staff union half is the TaskDetail
					// staff member's name.
					dtblGridData.Rows.Add(new object[]{
					Name.Trim(),
					dr["STAFFNAME"].ToString(),
					dr["CLIENTNAME"].ToString(),
					dr["JOBNAME"].ToString(),
					dr["SUPPLIERNAME"].ToString(),
					dr["CONTACT"].ToString(),
					dr["TASKDESC"].ToString(),
					startdatetime,
					enddatetime,
					dr["ID"].ToString(),
					dr["TASKSTATUS"].ToString(),
					dr["TASKPRIORITY"].ToString(),
					dr["TASKREMIND"].ToString(),
					reminddatetime,
					dr["TASKNOTES"].ToString(),
					dr["StaffID"].ToString(),
					dr["CreatedByName"].ToString(),
					dr["AssignToID"].ToString(),
					dr["AssignToStaffName"].ToString(),
					dr["CallType"].ToString(),
					dr["Name"].ToString(),
					dr["AllDay"].ToString(),
					dr["OffSite"].ToString(),
					LastChangedOn});
				}
				// The reader and command are released here, but Connection stays open for the next
				// call.
				dr.Close();
				cmd.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return dtblGridData;
			}
			catch (SqlException ex)
			{
				// Only SqlException is caught. It records the message in ErrorMsg, closes the
				// connection and then the reader, and returns null, so callers have to test the
				// result for null.
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				ErrorMsg = ex.Message;
				Connection.Close();
				if (dr != null) dr.Close();
				cmd.Dispose();
				return null;
			}
		}

		/*** User defined  ***/
		public DataTable FetchGridData(string strType, DateTime dtFromDate, DateTime dtToDate, bool boolAll)
		{
			// Returns current (non-history) tasks whose type is in the given list, optionally
			// bounded by start date and by staff member, newest start first, with the recurrence
			// pattern columns included.
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			DataTable dtblGridData = new DataTable();

			// Each parsed type gets its own numbered parameter. For example, 'Call','Meeting'
			// gives @TASKTYPE0 = Call and @TASKTYPE1 = Meeting, and the clause IN
			// (@TASKTYPE0,@TASKTYPE1). Values are matched as stored, with no leave-code mapping.
			System.Collections.Generic.List<string> typeValues = SplitTypeList(strType);
			string[] typeNames = new string[typeValues.Count];
			for (int i = 0; i < typeNames.Length; i++) typeNames[i] = "@TASKTYPE" + i.ToString();

			string SQLcom = "SELECT T.ID, T.TASKTYPE, T.CONTACTNAME AS CONTACT, S.NAME AS STAFFNAME, NA2.NAME AS CLIENTNAME, J.NAME AS JOBNAME, NSU.NAME AS SUPPLIERNAME, T.TASKDESC, " +
				"T.STARTDATETIME, T.EndDateTime, T.StaffID,SC.Name as CreatedByName ,T.AssignToID, T.CallTypeID, SA.Name as AssignToStaffName, CT.Description as CallType, T.TASKSTATUS, " +
				"T.TASKPRIORITY, T.Location, T.History, T.TASKREMIND, T.REMINDTIME, T.TASKNOTES, S.Name, T.RefID,T.IsRecurrence," +
				"T.Type,T.DayNumber,T.DayOfWeekMask,T.EndTime,T.Periodicity,T.MonthOfYear,T.WeekOfMonth, T.WeekDays,T.NoEndDate,T.OccurrenceCount,T.PatternStartDate," +
				"T.PatternEndDate,T.StartTime,T.Range, T.AllDay,T.OffSite, T.LastChangedOn, T.CreatedOn,T.OriginalID FROM TASK T LEFT OUTER JOIN JOB J ON T.JOBID = J.ID " +
				"LEFT OUTER JOIN STAFF S ON T.STAFFID = S.ID LEFT OUTER JOIN CLIENT C ON T.CLIENTID = C.ID LEFT JOIN NAME NA2 ON  C.NAMEID = NA2.ID " +
				"Left Join Supplier SU on T.SupplierID = SU.ID Left Join Name NSU on NSU.ID = SU.NameID Left Join Staff SA on T.AssignToID = SA.ID " +
				"Left Join Staff SC on T.CreatedBy = SC.ID Left Join CommType CT on T.CallTypeID = CT.ID " +
				"WHERE T.TASKTYPE IN ("+string.Join(",", typeNames)+") AND (T.History != 'Yes' or T.History is null) ";
			// Both bounds are inclusive and apply only to STARTDATETIME. A bound for which
			// IsBlankDate is true is left out, and its parameter below is skipped under the same
			// test.
			if (!IsBlankDate(dtFromDate)) SQLcom = SQLcom + " AND T.STARTDATETIME >= @FROMDATE ";
			if (!IsBlankDate(dtToDate)) SQLcom = SQLcom + " AND T.STARTDATETIME <= @TODATE ";
			// Uses the same owner-or-assignee test as the first overload, but without the
			// TaskDetail union, so tasks linked to this staff member only through TaskDetail are
			// not returned.
			if (StaffID > 0) SQLcom = SQLcom + " AND (T.STAFFID = @STAFFID OR T.AssignToID = "+ intStaffID.ToString()+") ";
			// Unless boolAll is set, Completed tasks are dropped; a null status counts as not
			// completed.
			if(!boolAll) SQLcom = SQLcom + " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null)";
			// ORDER BY has to stay last, after every optional filter has been appended.
			SQLcom = SQLcom + " ORDER BY T.STARTDATETIME DESC";
			SqlCommand cmd = new SqlCommand(SQLcom, Connection);
			// Parameters are bound under the same conditions as the clauses above, so each
			// placeholder in the text gets exactly one value.
			for (int i = 0; i < typeNames.Length; i++)
			{
				cmd.Parameters.Add(new SqlParameter(typeNames[i], SqlDbType.VarChar));
				cmd.Parameters[typeNames[i]].Value = typeValues[i];
			}
			if (!IsBlankDate(dtFromDate))
			{
				cmd.Parameters.Add(new SqlParameter("@FROMDATE", SqlDbType.DateTime));
				cmd.Parameters["@FROMDATE"].Value = dtFromDate;
			}
			if (!IsBlankDate(dtToDate))
			{
				cmd.Parameters.Add(new SqlParameter("@TODATE", SqlDbType.DateTime));
				cmd.Parameters["@TODATE"].Value = dtToDate;
			}
			if (StaffID > 0)
			{
				cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
				cmd.Parameters["@STAFFID"].Value = intStaffID;
			}
			SqlDataReader dr = null;
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				dr = cmd.ExecuteReader();

				// Same layout as the first overload, plus Location after TASKPRIORITY and the
				// recurrence columns from RefID onward. The order again has to match the Rows.Add
				// list.
				dtblGridData.Columns.Add("TASKTYPE", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("STAFFNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CLIENTNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("JOBNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("SUPPLIERNAME", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CONTACT", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKDESC", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("STARTDATETIME", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("ENDDATETIME", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("ID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKSTATUS", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKPRIORITY", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("Location", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("TASKREMIND", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("REMINDTIME", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("TASKNOTES", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("StaffID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CreatedByName", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("AssignToID", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("AssignToStaffName", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("CallType", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("Name", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("RefID", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("IsRecurrence", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("Type", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("DayNumber", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("DayOfWeekMask", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("EndTime", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("Periodicity", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("MonthOfYear", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("WeekOfMonth", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("WeekDays", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("NoEndDate", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("OccurrenceCount", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("PatternStartDate", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("PatternEndDate", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("StartTime", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("Range", System.Type.GetType("System.Int32"));
				dtblGridData.Columns.Add("AllDay", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("OffSite", System.Type.GetType("System.String"));
				dtblGridData.Columns.Add("LastChangedOn", System.Type.GetType("System.DateTime"));
				dtblGridData.Columns.Add("OriginalID", System.Type.GetType("System.Int32"));
				while (dr.Read())
				{
					DateTime reminddatetime = System.Convert.ToDateTime(null);
					if (dr["REMINDTIME"].ToString().Length > 0) reminddatetime = System.Convert.ToDateTime(dr["REMINDTIME"].ToString());

					DateTime startdatetime = System.Convert.ToDateTime(null);
					if (dr["STARTDATETIME"].ToString().Length > 0) startdatetime = System.Convert.ToDateTime(dr["STARTDATETIME"].ToString());

					DateTime enddatetime = System.Convert.ToDateTime(null);
					if (dr["ENDDATETIME"].ToString().Length > 0) enddatetime = System.Convert.ToDateTime(dr["ENDDATETIME"].ToString());

					// Null recurrence fields default to 0 for integers, an empty string for text
					// and DateTime.MinValue for dates, so these columns never hold DBNull.
					int refid = 0;
					if (dr["RefID"].ToString().Length > 0) refid = System.Convert.ToInt32(dr["RefID"]);

					string isrecurrence = "";
					if (dr["IsRecurrence"].ToString().Length > 0) isrecurrence = dr["IsRecurrence"].ToString().Trim();

					int type = 0;
					// Some fields are converted from the raw value and others, like Type here,
					// from their trimmed text, so padding around a number does not break the
					// conversion.
					if (dr["Type"].ToString().Length > 0) type = System.Convert.ToInt32(dr["Type"].ToString().Trim());

					int daynumber = 0;
					if (dr["DayNumber"].ToString().Length > 0) daynumber = System.Convert.ToInt32(dr["DayNumber"]);

					int daymask = 0;
					if (dr["DayOfWeekMask"].ToString().Length > 0) daymask = System.Convert.ToInt32(dr["DayOfWeekMask"]);

					DateTime endtime = System.Convert.ToDateTime(null);
					if (dr["EndTime"].ToString().Length > 0) endtime = System.Convert.ToDateTime(dr["EndTime"].ToString());

					int periodicity = 0;
					if (dr["Periodicity"].ToString().Length > 0) periodicity = System.Convert.ToInt32(dr["Periodicity"]);

					int monthyear = 0;
					if (dr["MonthOfYear"].ToString().Length > 0) monthyear = System.Convert.ToInt32(dr["MonthOfYear"]);

					int weekmonth = 0;
					if (dr["WeekOfMonth"].ToString().Length > 0) weekmonth = System.Convert.ToInt32(dr["WeekOfMonth"].ToString().Trim());

					int weekday = 0;
					if (dr["WeekDays"].ToString().Length > 0) weekday = System.Convert.ToInt32(dr["WeekDays"].ToString().Trim());

					string noenddate = "";
					if (dr["NoEndDate"].ToString().Length > 0) noenddate = dr["NoEndDate"].ToString().Trim();

					int occcount = 0;
					if (dr["OccurrenceCount"].ToString().Length > 0) occcount = System.Convert.ToInt32(dr["OccurrenceCount"].ToString().Trim());

					DateTime patternstartdate = System.Convert.ToDateTime(null);
					if (dr["PatternStartDate"].ToString().Length > 0) patternstartdate = System.Convert.ToDateTime(dr["PatternStartDate"].ToString());

					DateTime patternenddate = System.Convert.ToDateTime(null);
					if (dr["PatternEndDate"].ToString().Length > 0) patternenddate = System.Convert.ToDateTime(dr["PatternEndDate"].ToString());

					DateTime starttime = System.Convert.ToDateTime(null);
					if (dr["StartTime"].ToString().Length > 0) starttime = System.Convert.ToDateTime(dr["StartTime"].ToString());

					int Range = 0;
					if (dr["Range"].ToString().Length > 0) Range = System.Convert.ToInt32(dr["Range"].ToString().Trim());

					var LastChangedOn = System.Convert.ToDateTime(null);
					if (dr["LastChangedOn"].ToString().Length > 0) LastChangedOn = System.Convert.ToDateTime(dr["LastChangedOn"].ToString());
					else LastChangedOn = System.Convert.ToDateTime(dr["CreatedOn"].ToString());

					var origId = 0;
					if (dr["OriginalID"].ToString().Length > 0) origId = System.Convert.ToInt32(dr["OriginalID"]);

					// TASKTYPE is copied as stored, without the leave-code to display-name mapping
					// used by the first overload.
					dtblGridData.Rows.Add(new object[]{
					dr["TASKTYPE"].ToString(),
					dr["STAFFNAME"].ToString(),
					dr["CLIENTNAME"].ToString(),
					dr["JOBNAME"].ToString(),
					dr["SUPPLIERNAME"].ToString(),
					dr["CONTACT"].ToString(),
					dr["TASKDESC"].ToString(),
					startdatetime,
					enddatetime,
					dr["ID"].ToString(),
					dr["TASKSTATUS"].ToString(),
					dr["TASKPRIORITY"].ToString(),
					dr["Location"].ToString(),
					dr["TASKREMIND"].ToString(),
					reminddatetime,
					dr["TASKNOTES"].ToString(),
					dr["StaffID"].ToString(),
					dr["CreatedByName"].ToString(),
					dr["AssignToID"].ToString(),
					dr["AssignToStaffName"].ToString(),
					dr["CallType"].ToString(),
					dr["Name"].ToString(),
					refid,
					isrecurrence,
					type,
					daynumber,
					daymask,
					endtime,
					periodicity,
					monthyear,
					weekmonth,
					weekday,
					noenddate,
					occcount,
					patternstartdate,
					patternenddate,
					starttime,
					Range,
					dr["AllDay"].ToString(),
					dr["OffSite"].ToString(),
					LastChangedOn,
					origId});
				}
				// As in the first overload, Connection is left open after a successful read.
				dr.Close();
				cmd.Dispose();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return dtblGridData;
			}
			catch (SqlException ex)
			{
				// Same failure handling as the first overload: the message goes to ErrorMsg and
				// the caller receives null.
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				ErrorMsg = ex.Message;
				Connection.Close();
				if (dr != null) dr.Close();
				cmd.Dispose();
				return null;
			}
		}

		/// <summary>
		/// Parses a comma-separated list whose items may be plain words or SQL-style quoted
		/// strings, optionally with an N prefix, and returns the item values without their quotes.
		/// Null, empty or all-blank input gives an empty list. For example, N'O''Brien', Call gives
		/// O'Brien (the doubled quote becomes one quote and the N is dropped) and Call (unquoted,
		/// so trimmed).
		/// </summary>
		private static System.Collections.Generic.List<string> SplitTypeList(string list)
		{
			var values = new System.Collections.Generic.List<string>();
			if (string.IsNullOrEmpty(list) || list.Trim().Length == 0) return values;
			var current = new System.Text.StringBuilder();
			// quoted records that the current item has had a quoted part; after that, text outside
			// the quotes is ignored and the item is not trimmed. inQuote is true only between an
			// opening and a closing quote.
			bool quoted = false, inQuote = false;
			// An opening quote clears any unquoted text gathered earlier for the item, such as
			// spaces. An N or n on an otherwise blank item, directly before a quote, is never
			// appended.
			for (int i = 0; i < list.Length; i++)
			{
				char c = list[i];
				if (inQuote)
				{
					if (c == '\'')
					{
						// Inside quotes, two quotes in a row stand for one literal quote and the
						// second one is skipped, while a single quote ends the quoted part. Commas
						// inside quotes are kept as text.
						if (i + 1 < list.Length && list[i + 1] == '\'') { current.Append('\''); i++; }
						else inQuote = false;
					}
					else current.Append(c);
				}
				else if (c == '\'') { if (!quoted) current.Clear(); inQuote = true; quoted = true; }
				else if (c == ',')
				{
					// A comma outside quotes ends the item. A doubled comma or a trailing comma
					// therefore adds an empty string item.
					values.Add(quoted ? current.ToString() : current.ToString().Trim());
					current.Clear();
					quoted = false;
				}
				else if (!quoted && !((c == 'N' || c == 'n') && current.ToString().Trim().Length == 0 && i + 1 < list.Length && list[i + 1] == '\'')) current.Append(c);
			}
			// The last item has no comma after it, so it is added after the loop. As a result, any
			// non-blank list yields at least one item.
			values.Add(quoted ? current.ToString() : current.ToString().Trim());
			return values;
		}
	}
}
