/*
 * Builds and runs the SQL query behind a support communications grid and fills a DataTable from
 * the Communication table. Both fetch methods read their filters and the visible column list from
 * fields shared across the partial class (strCommType, strStatus, strCommStatus, strStaffID,
 * arrColumns). Each builds a WHERE clause first, then a SELECT list with the LEFT JOINs that the
 * chosen columns and filters need, and runs it on objConnection with the filter values passed as
 * parameters. Staff ID lists go through CleanIdList before they are written into the SQL text.
 * Both methods leave the finished text in strSQL and report SQL errors through strErrMsg,
 * strErrType and a message box.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;
namespace VelroZo
{
	/// <summary>
	/// Summary description for Communication.
	/// </summary>
	public partial class Communication
	{
		/// <summary>
		/// Returns rows for the open or history support grid, looked up by staff or by another ID
		/// type, with extra columns chosen by arrColumns. The shared filter fields must be set
		/// before the call. A strIDType of "Staff" adds the Support-department and history rules. A
		/// positive intLastFor limits rows to that many recent days.
		/// </summary>
		public DataTable FetchGridDataX(string strIDType, int intSelectionID, 
			int intLogonUserID, bool boolTaskTableAlso, int intCmbStaffID, 
			bool boolHistory, Int32 intLastFor)
		{
			string strWhere = "", strWhere1 = "", strTaskSQL = "", strActSQL = "", strOrderBy = "";
			string strTemp = "", strTemp1 = "",strTemp2 = "";
			string ActSql = "",strStaff="";
			string statuscondition = "";
			// Only digits and commas survive, so "12, 7" becomes "12,7" before it is written into
			// the IN lists below.
			string strSafeStaffID = CleanIdList(strStaffID);
			strSQL = "";
			// strSQL and intOwnerID are shared fields. strSQL holds the final query text after the
			// call.
			intOwnerID = intSelectionID;
            

			// The catch-all choice becomes an empty filter, and the shared field itself is
			// changed, so later calls also see an empty strCommType.
			if (strCommType == "All Communications")
				strCommType = "";
			if (strCommType.Trim().Length > 0) strWhere = "C.CommType = @CommType and ";
			 


			if (strStatus.Trim().Length > 0)
			{
				// For "Sent", rows whose Status is an empty string count as sent too, through the
				// in ('',@Status) test.
				if (strStatus == "Sent")
					strWhere = strWhere + "C.Status in ('',@Status) and ";
				else
					strWhere = strWhere + "C.Status = @Status and ";
					
			}

			// statuscondition narrows only the e-mail part of the staff clause. By default e-mails
			// marked Sent or Unsent are left out. With the Unsent filter, only Sent e-mails are
			// left out.
			if (strStatus != "Unsent")
			{
				statuscondition = " and Status not in ('Sent','Unsent') " ;
			}
			else if (strStatus == "Unsent")
			{
				statuscondition = " and Status !='Sent' " ;
			}
			// Empty and "All" add no condition. "Not Completed" also keeps rows with no status
			// record, because the left join leaves CS.Description null for them.
			if (strCommStatus.Trim().Length > 0)
			{
				if (strCommStatus != "All")
				{
					if (strCommStatus == "Not Completed")
						strWhere = strWhere + "(CS.Description != 'Completed' or CS.Description is null) and ";
					else
						strWhere = strWhere + "CS.Description = @CommStatus and ";
				}
			}
			
						
			// Private call types are hidden when a user views another staff member's list. Rows
			// with no call type still show.
			if (strIDType == "Staff" && intSelectionID != intLogonUserID)
			{
				strWhere  = strWhere  + "(CT.Description <> 'Private' or CT.Description is null) and ";
			}
			
			// Each Staff condition ends without a trailing "and", so the staff clause built next
			// must start with its own "and". A row counts as Support when its creator's or its
			// assignee's department is Support. boolHistory switches between open, not-completed
			// rows and rows that both owner and assignee moved to history.
			if(strIDType =="Staff")
			{
				if(strStatus.Trim().Length > 0)
				{	
					strWhere = strWhere + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes' and (D.Description ='Support' or AD.Description ='Support')) ";
				}
				else
				{
					if (!boolHistory)
						strWhere = strWhere + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes' and (D.Description ='Support' or AD.Description ='Support') and (CS.Description <> 'Completed' or CS.Description is null)) ";
					else
						strWhere = strWhere + " (C.History = 'Yes' and C.AssignToHistory = 'Yes' and (D.Description ='Support' or AD.Description ='Support') ) ";
				}
			}
			// A Status filter limits the grid to outgoing e-mail. Without one, phone calls and
			// e-mails are kept and out-of-office and auto-reply subjects are dropped. With staff
			// IDs, a row matches if its creator or its assignee is in the list.
			if(strStatus.Trim().Length > 0)
			{
				if (strStaffID == "")	
					strStaff = "and (CommType='E-Mail' and C.Direction = 'Out' ) ";
				else
					strStaff = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID+ ")) and (CommType='E-Mail' and C.Direction = 'Out' ) ";

			}
			else
			{
				if (boolHistory)
				{
					if (strStaffID == "")
						strStaff = "and ((CommType='Phone') or (CommType='E-Mail' " + statuscondition + ")) and "
							+ " (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
					else
						strStaff = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID+ ")) and ((CommType='Phone') or (CommType='E-Mail')) "
							+ "and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
				}		
					else
				{
					if (strStaffID == "")
						strStaff = "and ((CommType='Phone') or (CommType='E-Mail' " + statuscondition + ")) and "
							+ " (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
					else
						strStaff = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID+ ")) and ((CommType='Phone') or (CommType='E-Mail' " + statuscondition + ")) "
							+ "and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
				}
			}

			// SQL Server subtracts days when an integer is taken from a datetime, so intLastFor =
			// 30 keeps the last 30 days. Zero or less only drops rows dated in the future.
			if (intLastFor > 0)
			{
				strStaff = strStaff + " and C.StartDate >= GetDate() -" + intLastFor;
			}
			else
			{
				strStaff = strStaff + " and C.StartDate <= GetDate() ";
			}
			
			// For non-Staff lookups every strWhere term already ends in "and ", so the leading
			// "and" (the first three characters after trimming) is cut. For Staff, that "and"
			// joins the clause to the Staff condition.
			if (strStaff.Trim().Length >0)
			{
				if (strIDType != "Staff")
					strStaff = strStaff.Trim().Substring(3);
				strWhere = strWhere + strStaff;
				// strStaff is cleared once merged so that building strSQL does not add it a second time
				// after the joins.
				strStaff = "";
			}
			
	
			// ORDER BY is appended after the staff and date terms because strWhere becomes the
			// tail of the statement. Only the Staff view with a StartDate column is sorted.
			if(strIDType =="Staff")
			{
				if (arrColumns.IndexOf("StartDate") >= 0)
				{
					strWhere = strWhere + " Order By C.StartDate Desc ";
				}
			}
			
			

			DataTable objDataTable = new DataTable();
			
			strWhere1 = "";
            // The fixed columns are always selected whatever the layout. Every appended column
            // ends in ", " and the final comma is stripped once the columns are added.
            strActSQL = "SELECT C.ID, C.StaffID,C.AssignToID, C.ClientID, C.JobID,  "
                + "C.CampaignID, C.CampaignValue,C.StartDate as SDate, "
                + "C.SupplierID, C.MessageID, C.Direction, C.Priority, C.HasAttachment, C.CommType,C.IncidentNo,C.IncidentDescription, AddTOKB , ";


            strActSQL = strActSQL + " C.GTAUsed,C.DataRequested,C.DeveloperRequired,C.AddedToTaskManager, ";
			

			// ReadFlag1 uses the assignee's flag when the row was assigned to someone other than
			// its creator and that assignee is the viewed staff member (Staff) or the logged-on
			// user (other types). Otherwise it uses the creator's flag. Outstanding is 'Y' when
			// the status is neither In Progress nor Completed and either read flag is 'Y'.
			if(strIDType =="Staff")
			{
				strActSQL = strActSQL + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, "
					+ "Outstanding = CASE WHEN (((CS.Description != 'In Progress' and CS.Description != 'Completed') or CS.Description is null) and (C.AssignToReadFlag='Y' or C.ReadFlag='Y')) THEN 'Y' ELSE 'N' END, ";
				strActSQL = strActSQL + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + 
					" THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
			}
			else
			{
				strActSQL = strActSQL + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status,"
					+ "Outstanding = CASE WHEN (((CS.Description != 'In Progress' and CS.Description != 'Completed') or CS.Description is null) and (C.AssignToReadFlag='Y' or C.ReadFlag='Y')) THEN 'Y' ELSE 'N' END, ";
				strActSQL = strActSQL + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + 
					" THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
			}	

			// Each optional column is added only when its name is in arrColumns. Columns from
			// other tables also add their join to strTemp.
			if (arrColumns.IndexOf("Issue") >= 0)
			{
				strActSQL = strActSQL + "C.Issue as Issue, ";
			}

			if (arrColumns.IndexOf("CommType1") >= 0)
			{
				strActSQL = strActSQL + "C.CommType as CommType1, ";
			}

			if (arrColumns.IndexOf("StartDate") >= 0)
			{
				strActSQL = strActSQL + "C.StartDate, ";
			}
			
			if (arrColumns.IndexOf("Contact") >= 0)
			{
				strActSQL = strActSQL + "C.Contact, ";
			}

			if (arrColumns.IndexOf("CreatedByName") >= 0)
			{
				strActSQL = strActSQL + "CB.Name as CreatedByName, ";
				strTemp = strTemp + " Left Join Staff CB on C.CreatedBy = CB.ID ";
			}

			if (arrColumns.IndexOf("MailSize") >= 0)
			{
				strActSQL = strActSQL + "C.MailSize, ";
			}

			if (arrColumns.IndexOf("Published") >= 0)
			{
				strActSQL = strActSQL + "C.Published, ";
			}

			if (arrColumns.IndexOf("Subject") >= 0)
			{
				strActSQL = strActSQL + "C.Subject, ";
			}

			if (arrColumns.IndexOf("EndDate") >= 0)
			{
				strActSQL = strActSQL + "C.EndDate, ";
			}

			if (arrColumns.IndexOf("FromAddress") >= 0)
			{
				strActSQL = strActSQL + "C.FromAddress, ";
			}

			if (arrColumns.IndexOf("ToAddress") >= 0)
			{
				strActSQL = strActSQL + "C.ToAddress, ";
			}

			if (arrColumns.IndexOf("CCAddress") >= 0)
			{
				strActSQL = strActSQL + "C.CCAddress, ";
			}

			if (arrColumns.IndexOf("BCCAddress") >= 0)
			{
				strActSQL = strActSQL + "C.BCCAddress, ";
			}

			if (arrColumns.IndexOf("ReadFlag") >= 0)
			{
				strActSQL = strActSQL + "C.ReadFlag, ";
			}

			if (arrColumns.IndexOf("DocumentFile") >= 0)
			{
				strActSQL = strActSQL + "C.DocumentFile, ";
			}

			if (arrColumns.IndexOf("Stage") >= 0)
			{
				strActSQL = strActSQL + "C.Stage, ";
			}

			if (arrColumns.IndexOf("Weighting") >= 0)
			{
				strActSQL = strActSQL + "C.Weighting, ";
			}

			if (arrColumns.IndexOf("CallType") >= 0)
			{
				strActSQL = strActSQL + "CT.Description as CallType, ";
			}
			// The CommType join is added whatever the columns are, because the Private filter in
			// strWhere reads CT.Description.
			strTemp = strTemp + " Left Join CommType CT on C.CallTypeID = CT.ID ";

			if (arrColumns.IndexOf("Completed") >= 0)
			{
				strActSQL = strActSQL + "C.Completed, ";
			}

			if (arrColumns.IndexOf("CompletedOn") >= 0)
			{
				strActSQL = strActSQL + "C.CompletedOn, ";
			}

			if (arrColumns.IndexOf("OtherRef") >= 0)
			{
				strActSQL = strActSQL + "C.OtherRef, ";
			}

			if (arrColumns.IndexOf("CallNumber") >= 0)
			{
				strActSQL = strActSQL + "C.CallNumber, ";
			}

			if (arrColumns.IndexOf("CallBackNumber") >= 0)
			{
				strActSQL = strActSQL + "C.CallBackNumber, ";
			}

			if (arrColumns.IndexOf("StaffName") >= 0)
			{
				strActSQL = strActSQL + "S.Name as StaffName, ";
			}
		
			if (arrColumns.IndexOf("ClientName") >= 0)
			{
				strActSQL = strActSQL + "NCL.Name as ClientName, ";
				strTemp = strTemp + " Left Join Client CL on C.ClientID = CL.ID ";
				strTemp = strTemp + " Left Join Name NCL on NCL.ID = CL.NameID ";
			}

			if (arrColumns.IndexOf("JobName") >= 0)
			{
				strActSQL = strActSQL + "J.Name as JobName, ";
				strTemp = strTemp + " Left Join Job J on C.JobID = J.ID ";
			}

			if (arrColumns.IndexOf("CampaignName") >= 0)
			{
				strActSQL = strActSQL + "CA.CampName as CampaignName, ";
				strTemp = strTemp + " Left Join Campaign CA on C.CampaignID = CA.ID ";	
			}

			// CommStatus, the assignee and the assignee's department are always joined, since
			// strWhere tests CS and AD whether or not those columns are shown.
			strActSQL = strActSQL + "CS.Description as CommStatus, ";
			strTemp = strTemp + " Left Join CommStatus CS on C.StatusID = CS.ID ";

			strActSQL = strActSQL + "AT.Name as AssignToStaff, ";
			strTemp = strTemp + " Left Join Staff AT on C.AssignToID = AT.ID ";
			strTemp = strTemp + "   Left Join Department AD on AT.DeptID = AD.ID  ";	

			if (arrColumns.IndexOf("SupplierName") >= 0)
			{
				strActSQL = strActSQL + "NSP.Name as SupplierName, ";
				strTemp = strTemp + " Left Join Supplier SP on C.SupplierID = SP.ID ";
				strTemp = strTemp + " Left Join Name NSP on NSP.ID = SP.NameID ";
			}
			// TaskRemind and RemindTime are filled with the constants 'No' and null rather than
			// read from any table.
			if (arrColumns.IndexOf("TaskRemind") >= 0)
			{
				strActSQL = strActSQL + "'No' as TaskRemind, ";
			}

			if (arrColumns.IndexOf("RemindTime") >= 0)
			{
				strActSQL = strActSQL + "null as RemindTime, ";
			}

			// S and D are always joined because the Support test reads D.Description.
			// HrsOutStanding splits whole hours since StartDate into days and remaining hours, so
			// 50 hours gives "2 Days 2 Hours ".
			strTemp = strTemp + " Left Join Staff S on C.StaffID = S.ID ";
			strActSQL = strActSQL + "D.Description as Department, " +
						"CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE())/24 ) + ' Days '  + CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE()) % 24) +  ' Hours '   as HrsOutStanding   ,AddedToTaskManager, ";
			
			strTemp = strTemp + " Left Join Department D on S.DeptID = D.ID ";
			// The list ends in ", ", so trimming first makes the character removed next the comma.
			strActSQL = strActSQL.Trim();
			strActSQL = strActSQL.Substring(0, strActSQL.Length-1);
			strTemp1 = strActSQL + " " + strOrderBy + " From Communication C " + strTemp;
			// Joins come before Where, then the filter text. strStaff is already empty here
			// because it was merged into strWhere.
			strSQL = strTemp1 + strStaff + " Where " + strWhere;
			strWhere = strWhere1 = strOrderBy = "";
			strTemp = strTemp1 = strTemp2 = "";

			strSQL = strSQL.Trim();
			int intLen = strSQL.Length;
			// A filter ending in "and " leaves a dangling keyword after trimming, so it is cut
			// off. The text always starts with SELECT, so it is longer than three characters.
			if (strSQL.Substring(intLen-3,3) == "and")
				strSQL = strSQL.Substring(0, strSQL.Length -3);

			if (ActSql.Length > 0)
			{
				strSQL =  ActSql ;
			}
			else  
			{
				if (strTaskSQL.Length > 0)
					strSQL = strSQL + strTaskSQL;
			}

			try
			{
				SqlDataAdapter objAdapter = new SqlDataAdapter();
				// SqlDataAdapter.Fill opens a closed connection and closes it afterwards, so
				// closing first lets Fill manage the connection for this query.
				if (objConnection.State != ConnectionState.Closed)
					objConnection.Close();
				objAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
				// All three filter values are sent as parameters even when the text does not use
				// them. Staff IDs and the integer values are written into the text directly.
				objAdapter.SelectCommand.Parameters.AddWithValue("@CommType", strCommType.Trim());
				objAdapter.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
				objAdapter.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
				// @SelectionID is supplied for every ID type except "All Communications".
				if (strIDType != "All Communications")
				{
					objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
					objAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
				}
				objAdapter.Fill(objDataTable);
			}
			catch (System.Data.SqlClient.SqlException objError)
			{
				// Only SQL errors are caught. The message is shown and stored, and the empty or
				// partly filled table is still returned, so callers can detect the failure only
				// through strErrMsg and strErrType.
				strErrMsg = objError.Message.ToString();
				System.Windows.Forms.MessageBox.Show(strErrMsg);
				strErrType = "System";
			}
			
			return objDataTable;
		}


		/// <summary>
		/// Used only for the Completed Tasks view.
		/// </summary>
		public DataTable FetchCompletedGridDataX(string strIDType, int intSelectionID, 
			int intLogonUserID, bool boolTaskTableAlso, int intCmbStaffID, Int32 intLastFor)
		{
			// Builds the query the same way as FetchGridDataX, with these differences. A
			// "Completed" CommStatus filters to completed rows, statuscondition applies only when
			// no staff IDs are given, and StartDate gets no upper bound.
			string strWhere = "", strWhere1 = "", strTaskSQL = "", strActSQL = "", strOrderBy = "";
			string strTemp = "", strTemp1 = "",strTemp2 = "";
			string ActSql = "",strStaff="";
			string statuscondition = "";
			string strSafeStaffID = CleanIdList(strStaffID);
			strSQL = "";
			intOwnerID = intSelectionID;
			if (strCommType == "All Communications")
				strCommType = "";
			if (strCommType.Trim().Length > 0) strWhere = "C.CommType = @CommType and ";
			
			if (strStatus.Trim().Length > 0)
			{
				if (strStatus == "Sent")
					strWhere = strWhere + "C.Status in ('',@Status) and ";
				else
					strWhere = strWhere + "C.Status = @Status and ";
					
			}

			if (strStatus != "Unsent")
			{
				statuscondition = " and Status not in ('Sent','Unsent') " ;
			}
			else if (strStatus == "Unsent")
			{
				statuscondition = " and Status !='Sent' " ;
			}

			if (strCommStatus.Trim().Length > 0)
			{
				if (strCommStatus != "All")
				{
					if (strCommStatus == "Not Completed")
						strWhere = strWhere + "(CS.Description != 'Completed' or CS.Description is null) and ";
					else if (strCommStatus == "Completed")
						strWhere = strWhere + "(CS.Description = 'Completed') and ";
					else
						strWhere = strWhere + "CS.Description = @CommStatus and ";
				}
			}
			
			if (strIDType == "Staff" && intSelectionID != intLogonUserID)
			{
				strWhere  = strWhere  + "(CT.Description <> 'Private' or CT.Description is null) and ";
			}
			
			if(strIDType =="Staff")
			{
				// With CommStatus "Completed" the history flags are not tested, so completed
				// Support rows show even after being moved to history. Any other status shows
				// open, non-history Support rows.
				if (strCommStatus == "Completed")  
					strWhere = strWhere + "(CS.Description = 'Completed' and (D.Description ='Support' or AD.Description ='Support'))  ";
				else
				strWhere = strWhere + " (C.History<>'Yes' and C.AssignToHistory <> 'Yes' and (D.Description ='Support' or AD.Description ='Support') and (CS.Description <> 'Completed' or CS.Description is null)) ";
			}

			// Unlike FetchGridDataX, a Status filter does not narrow this to outgoing e-mail;
			// phone and e-mail rows are kept either way.
			if (strStaffID == "")
				strStaff = "and ((CommType='Phone') or (CommType='E-Mail' " + statuscondition + ")) and "
					+ " (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
			else
				strStaff = "and (C.STAFFID IN(" + strSafeStaffID + ") OR C.AssignToID IN (" + strSafeStaffID+ ")) and ((CommType='Phone') or (CommType='E-Mail')) "
					+ "and (Subject not like '%Out Of Office%' and Subject not like '%AUTO-REPLY%')";
			// Only a lower date bound is added. With intLastFor of zero or less, every StartDate
			// is kept.
			if (intLastFor > 0)
			{
				strStaff = strStaff + " and C.StartDate >= GetDate() -" + intLastFor;
			}

			if (strStaff.Trim().Length >0)
			{
				// Drops the leading "and" for non-Staff lookups, whose strWhere terms already end
				// in "and ".
				if (strIDType != "Staff")
					strStaff = strStaff.Trim().Substring(3);
				strWhere = strWhere + strStaff;
				strStaff = "";
			}
			
		
			if(strIDType =="Staff")
			{
				if (arrColumns.IndexOf("StartDate") >= 0)
				{
					strWhere = strWhere + " Order By C.StartDate Desc ";
				}
			}
			
			

			DataTable objDataTable = new DataTable();
			
			strWhere1 = "";
			// Same fixed columns as FetchGridDataX except that AssignToID is not selected. The
			// ReadFlag1 expression still reads it from the table.
			strActSQL = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID,  C.CampaignID, C.CampaignValue,C.StartDate as SDate, "
				+ "C.SupplierID, C.MessageID, C.Direction, C.Priority, C.HasAttachment, C.CommType,C.IncidentNo,C.IncidentDescription,AddTOKB,C.GTAUsed,C.DataRequested,C.DeveloperRequired,C.AddedToTaskManager, ";
			
			if(strIDType =="Staff")
			{
				strActSQL = strActSQL + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, C.Status, "
					+ "Outstanding = CASE WHEN (((CS.Description != 'In Progress' and CS.Description != 'Completed') or CS.Description is null) and (C.AssignToReadFlag='Y' or C.ReadFlag='Y')) THEN 'Y' ELSE 'N' END, ";
				strActSQL = strActSQL + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intSelectionID.ToString() + 
					" THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
			}
			else
			{
				strActSQL = strActSQL + "C.Completed as Completed1, C.ToAddress AS ToAddress1, C.Status, C.Status, "
					+ "Outstanding = CASE WHEN (((CS.Description != 'In Progress' and CS.Description != 'Completed') or CS.Description is null) and (C.AssignToReadFlag='Y' or C.ReadFlag='Y')) THEN 'Y' ELSE 'N' END, ";
				strActSQL = strActSQL + "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intLogonUserID.ToString() + 
					" THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
			}	

			if (arrColumns.IndexOf("Issue") >= 0)
			{
				strActSQL = strActSQL + "C.Issue as Issue, ";
			}

			if (arrColumns.IndexOf("CommType1") >= 0)
			{
				strActSQL = strActSQL + "C.CommType as CommType1, ";
			}

			if (arrColumns.IndexOf("StartDate") >= 0)
			{
				strActSQL = strActSQL + "C.StartDate, ";
			}
			
			if (arrColumns.IndexOf("Contact") >= 0)
			{
				strActSQL = strActSQL + "C.Contact, ";
			}

			if (arrColumns.IndexOf("CreatedByName") >= 0)
			{
				strActSQL = strActSQL + "CB.Name as CreatedByName, ";
				strTemp = strTemp + " Left Join Staff CB on C.CreatedBy = CB.ID ";
			}

			if (arrColumns.IndexOf("MailSize") >= 0)
			{
				strActSQL = strActSQL + "C.MailSize, ";
			}

			if (arrColumns.IndexOf("Published") >= 0)
			{
				strActSQL = strActSQL + "C.Published, ";
			}

			if (arrColumns.IndexOf("Subject") >= 0)
			{
				strActSQL = strActSQL + "C.Subject, ";
			}

			if (arrColumns.IndexOf("EndDate") >= 0)
			{
				strActSQL = strActSQL + "C.EndDate, ";
			}

			if (arrColumns.IndexOf("FromAddress") >= 0)
			{
				strActSQL = strActSQL + "C.FromAddress, ";
			}

			if (arrColumns.IndexOf("ToAddress") >= 0)
			{
				strActSQL = strActSQL + "C.ToAddress, ";
			}

			if (arrColumns.IndexOf("CCAddress") >= 0)
			{
				strActSQL = strActSQL + "C.CCAddress, ";
			}

			if (arrColumns.IndexOf("BCCAddress") >= 0)
			{
				strActSQL = strActSQL + "C.BCCAddress, ";
			}

			if (arrColumns.IndexOf("ReadFlag") >= 0)
			{
				strActSQL = strActSQL + "C.ReadFlag, ";
			}

			if (arrColumns.IndexOf("DocumentFile") >= 0)
			{
				strActSQL = strActSQL + "C.DocumentFile, ";
			}

			if (arrColumns.IndexOf("Stage") >= 0)
			{
				strActSQL = strActSQL + "C.Stage, ";
			}

			if (arrColumns.IndexOf("Weighting") >= 0)
			{
				strActSQL = strActSQL + "C.Weighting, ";
			}

			if (arrColumns.IndexOf("CallType") >= 0)
			{
				strActSQL = strActSQL + "CT.Description as CallType, ";
			}
			// Always joined, because the Private filter may test CT.Description.
			strTemp = strTemp + " Left Join CommType CT on C.CallTypeID = CT.ID ";

			if (arrColumns.IndexOf("Completed") >= 0)
			{
				strActSQL = strActSQL + "C.Completed, ";
			}

			if (arrColumns.IndexOf("CompletedOn") >= 0)
			{
				strActSQL = strActSQL + "C.CompletedOn, ";
			}

			if (arrColumns.IndexOf("OtherRef") >= 0)
			{
				strActSQL = strActSQL + "C.OtherRef, ";
			}

			if (arrColumns.IndexOf("CallNumber") >= 0)
			{
				strActSQL = strActSQL + "C.CallNumber, ";
			}

			if (arrColumns.IndexOf("CallBackNumber") >= 0)
			{
				strActSQL = strActSQL + "C.CallBackNumber, ";
			}

			if (arrColumns.IndexOf("StaffName") >= 0)
			{
				strActSQL = strActSQL + "S.Name as StaffName, ";
			}
			
			if (arrColumns.IndexOf("ClientName") >= 0)
			{
				strActSQL = strActSQL + "NCL.Name as ClientName, ";
				strTemp = strTemp + " Left Join Client CL on C.ClientID = CL.ID ";
				strTemp = strTemp + " Left Join Name NCL on NCL.ID = CL.NameID ";
			}

			if (arrColumns.IndexOf("JobName") >= 0)
			{
				strActSQL = strActSQL + "J.Name as JobName, ";
				strTemp = strTemp + " Left Join Job J on C.JobID = J.ID ";
			}

			if (arrColumns.IndexOf("CampaignName") >= 0)
			{
				strActSQL = strActSQL + "CA.CampName as CampaignName, ";
				strTemp = strTemp + " Left Join Campaign CA on C.CampaignID = CA.ID ";	
			}

			// CS and AD are always joined since strWhere tests them for both Staff branches and
			// the status filters.
			strActSQL = strActSQL + "CS.Description as CommStatus, ";
			strTemp = strTemp + " Left Join CommStatus CS on C.StatusID = CS.ID ";

			strActSQL = strActSQL + "AT.Name as AssignToStaff, ";
			strTemp = strTemp + " Left Join Staff AT on C.AssignToID = AT.ID ";
			strTemp = strTemp + " Left Join Department AD on AT.DeptID = AD.ID  ";

			if (arrColumns.IndexOf("SupplierName") >= 0)
			{
				strActSQL = strActSQL + "NSP.Name as SupplierName, ";
				strTemp = strTemp + " Left Join Supplier SP on C.SupplierID = SP.ID ";
				strTemp = strTemp + " Left Join Name NSP on NSP.ID = SP.NameID ";
			}

			if (arrColumns.IndexOf("TaskRemind") >= 0)
			{
				strActSQL = strActSQL + "'No' as TaskRemind, ";
			}

			if (arrColumns.IndexOf("RemindTime") >= 0)
			{
				strActSQL = strActSQL + "null as RemindTime, ";
			}

			// S and D are always joined for the Support department test in strWhere.
			strTemp = strTemp + " Left Join Staff S on C.StaffID = S.ID ";
			strActSQL = strActSQL + "D.Description as Department, CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE())/24 ) + ' Days '  + CONVERT(varchar,DATEDIFF(HOUR, C. Startdate, GETDATE()) % 24) +  ' Hours '   as HrsOutStanding   , AddedToTaskManager ,";

			strTemp = strTemp + " Left Join Department D on S.DeptID = D.ID ";
			
			// Trimming removes the trailing space so the next cut drops the final comma.
			strActSQL = strActSQL.Trim();
			strActSQL = strActSQL.Substring(0, strActSQL.Length-1);
			strTemp1 = strActSQL + " " + strOrderBy + " From Communication C " + strTemp;
			strSQL = strTemp1 + strStaff + " Where " + strWhere;
			strWhere = strWhere1 = strOrderBy = "";
			strTemp = strTemp1 = strTemp2 = "";

			strSQL = strSQL.Trim();
			int intLen = strSQL.Length;
			// Removes a dangling "and" left by a filter that ends with one.
			if (strSQL.Substring(intLen-3,3) == "and")
				strSQL = strSQL.Substring(0, strSQL.Length -3);

			if (ActSql.Length > 0)
			{
				strSQL =  ActSql ;
			}
			else  
			{
				if (strTaskSQL.Length > 0)
					strSQL = strSQL + strTaskSQL;
			}

			try
			{
				SqlDataAdapter objAdapter = new SqlDataAdapter();
				// Closing first lets Fill open the connection for this query and close it
				// afterwards.
				if (objConnection.State != ConnectionState.Closed)
					objConnection.Close();
				objAdapter.SelectCommand = new SqlCommand(strSQL, objConnection);
				objAdapter.SelectCommand.Parameters.AddWithValue("@CommType", strCommType.Trim());
				objAdapter.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
				objAdapter.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
				if (strIDType != "All Communications")
				{
					objAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
					objAdapter.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
				}
				objAdapter.Fill(objDataTable);
			}
			catch (System.Data.SqlClient.SqlException objError)
			{
				// Only SQL errors are caught. The table is returned empty or partly filled, and
				// strErrType is set to "System".
				strErrMsg = objError.Message.ToString();
				System.Windows.Forms.MessageBox.Show(strErrMsg);
				strErrType = "System";
			}
			
			return objDataTable;
		}

		/// <summary>
		/// Keeps only digits and commas, so " 12, 7" becomes "12,7". A null list is returned
		/// unchanged, and an empty one stays empty.
		/// </summary>
		private static string CleanIdList(string strIDs)
		{
			if (strIDs == null)
				return strIDs;
			return System.Text.RegularExpressions.Regex.Replace(strIDs, "[^0-9,]", "");
		}

}
}
