/*
 * Builds and runs one SQL query that returns communication body text, as BodyText, and start date,
 * as SDate, filtered by the object's current settings and by the kind of record selected.
 * FetchBodyText assembles the statement from string fragments: a Where list over Communication C
 * in which each condition ends in "and ", an optional UNION with the Task table, or, for Task,
 * Event and Meeting, a Task-only query that replaces the Communication one. Values go in as
 * SqlParameters, with GetListItemValue unquoting each item of a comma-separated type list, and the
 * result fills a DataTable.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data;

namespace VelroZo
{
	public partial class Communication
	{
		#region public methods

		/// <summary>
		/// strIDType picks the record predicate: Staff, Client, Job and Supplier filter on
		/// intSelectionID, while All Communications and Communications History do not. The final
		/// statement is left in the strSQL field. The strCommType field is changed in place, so
		/// "All Communications" becomes "" for this call and for later ones.
		/// </summary>
		public DataTable FetchBodyText(string strIDType, int intSelectionID, int intLogonUserID,bool boolTaskTableAlso,bool boolShowLinkComm)
		{
    		string strWhere = "";
    		string strTaskWhere = "";
    		string strTaskSelect = "";
    		string strSelect = "";
    		string strLeftJoin = "";
    		string strLeftJoin1 = "";
    		string strLinkJoin = "";
    		string strParameter = "";
    		string strTaskParameter = "";
			string strLinkID = "";
			string[] strCommTypeList = null;

			// The result is placed as is inside IN (...) lists in the Client case, so it must read
			// as SQL list items when boolShowLinkComm is set.
			if (boolShowLinkComm) strLinkID = GetLinkedIDs(intSelectionID);
    		
			strSQL = "";
			intOwnerID = intSelectionID;
			if(strCommType == "All Communications") strCommType = "";
    		// An empty type means no type filter, and only then can tasks be unioned in below.
    		if(strCommType.Trim().Length > 0)
    		{
    			// A comma-separated type gets one placeholder per item: "Email,Letter" gives
    			// "C.CommType in (@CommType0,@CommType1)". The items are kept in strCommTypeList
    			// and bound to those names later; a single value is compared with @CommType.
    			string[] strTempCommType = strCommType.Split(',');
    			if(strTempCommType.Length > 1)
    			{
    				string strInList = "";
    				for(int i = 0; i < strTempCommType.Length; i++)
    				{
    					if(i > 0) strInList += ",";
    					strInList += "@CommType" + i.ToString();
    				}
    				strWhere=strWhere+"C.CommType in ("+strInList+") and ";
    				strCommTypeList = strTempCommType;
    			}
    			else strWhere=strWhere+"C.CommType = @CommType and ";
    		}
    		else
    		{
	    		if(boolTaskTableAlso == true)
	    		{
	    			strTaskSelect = " UNION Select T.ID, cast(T.TaskNotes as varchar(8000)) as BodyText, T.StartDateTime as SDate, ";
		    		if (arrColumns.IndexOf("CreatedByName") >= 0)
						{
			    		strLeftJoin += " Left Join Staff CB on T.CreatedBy = CB.ID ";
							}
		    		strLeftJoin += " Left Join CommType CT on T.CallTypeID = CT.ID ";
		    		if(arrColumns.IndexOf("ClientName") >= 0) 
		    		{
		    			strLeftJoin += " Left Join Client CL on T.ClientID = CL.ID ";
							strLeftJoin += " Left Join Name NCL on NCL.ID = CL.NameID ";
		    		}
		    		if(arrColumns.IndexOf("JobName") >= 0) 
		    		{
		    			strLeftJoin += " Left Join Job J on T.JobID = J.ID ";
		    		}
		    		if(arrColumns.IndexOf("AssignToStaff") >= 0) 
		    		{
						strLeftJoin += " Left Join Staff SA on T.AssignToID = SA.ID ";
		    		}
		    		if(arrColumns.IndexOf("SupplierName") >= 0) 
		    		{
		    			strLeftJoin += " Left Join Supplier SP on T.SupplierID = SP.ID ";
							strLeftJoin += " Left Join Name NSP on NSP.ID = SP.NameID ";
		    		}
		    			// The Staff S join is added whatever the columns, since the Department
		    			// join reads S.DeptID.
		    			strLeftJoin += " Left Join Staff S on T.StaffID = S.ID ";
		    		if(arrColumns.IndexOf("Department") >= 0) 
		    		{
		    			strLeftJoin += " Left Join Department D on S.DeptID = D.ID ";
		    		}
		    		strTaskSelect = strTaskSelect.Trim();
		    		// The select list ends in ", " and after Trim the trailing comma is dropped.
		    		// For example "...as SDate," becomes "...as SDate". The leading "UNION" lets
		    		// strSelect be appended after the Communication query and a space.
		    		strTaskSelect = strTaskSelect.Substring(0,strTaskSelect.Length-1);
		    		// The access-right condition is wrapped in brackets so that any OR inside it
		    		// stays grouped when it is joined with AND.
		    		strTaskParameter = GetTaskAccessRightSQL(intLogonUserID);
		    		if(strTaskParameter !="") strTaskParameter = "("+strTaskParameter+")";
		    		strSelect = strTaskSelect + " From Task T " + strLeftJoin;
		    		// All Communications and Communications History take the task access right
		    		// here; Staff, Client, Job and Supplier add it after their ID below.
		    		if((strIDType == "All Communications" || strIDType == "Communications History") && strTaskParameter.Length> 0) strSelect = strSelect + " Where " + strTaskParameter;
	
		    		// These strings are cleared so the Communication half starts its select and
		    		// joins from empty; only strSelect and strTaskParameter carry the task part
		    		// forward.
		    		strTaskSelect = "";
		    		strLeftJoin = "";
	    		}
    		}
    		// For Task, Event and Meeting the query reads only the Task table, filtered by
    		// T.TaskType = @CommType. strTaskWhere later replaces the whole Communication
    		// statement, so the Communication conditions built below are not used for these types.
    		if(strCommType == "Task" || strCommType == "Event" || strCommType == "Meeting")
    		{
    			strTaskSelect = " Select T.ID, cast(T.TaskNotes as varchar(8000)) as BodyText, T.StartDateTime as SDate, ";
	    		if(arrColumns.IndexOf("CreatedByName") >= 0)
					{
		    			strLeftJoin += " Left Join Staff CB on T.CreatedBy = CB.ID ";
					}
	    		strLeftJoin += " Left Join CommType CT on T.CallTypeID = CT.ID ";
	    		if(arrColumns.IndexOf("ClientName") >= 0) 
	    		{
	    				strLeftJoin += " Left Join Client CL on T.ClientID = CL.ID ";
							strLeftJoin += " Left Join Name NCL on NCL.ID = CL.NameID ";
	    		}
	    		if(arrColumns.IndexOf("JobName") >= 0) 
	    		{
		    			strLeftJoin += " Left Join Job J on T.JobID = J.ID ";
	    		}
	    		if(arrColumns.IndexOf("AssignToStaff") >= 0) 
	    		{
							strLeftJoin += " Left Join Staff SA on T.AssignToID = SA.ID ";
	    		}
	    		if(arrColumns.IndexOf("SupplierName") >= 0) 
	    		{
	    				strLeftJoin += " Left Join Supplier SP on T.SupplierID = SP.ID ";
							strLeftJoin += " Left Join Name NSP on NSP.ID = SP.NameID ";
	    		}
					strLeftJoin += " Left Join Staff S on T.StaffID = S.ID ";
	    		if(arrColumns.IndexOf("Department") >= 0) 
	    		{
	    			strLeftJoin += " Left Join Department D on S.DeptID = D.ID ";
	    		}
	    		strTaskSelect = strTaskSelect.Trim();
	    		strTaskSelect = strTaskSelect.Substring(0,strTaskSelect.Length-1);
	    		strTaskParameter = GetTaskAccessRightSQL(intLogonUserID);
	    		if(strTaskParameter !="") strTaskParameter = "("+strTaskParameter+")";
    			strTaskWhere =strTaskSelect + " From Task T " + strLeftJoin + " WHERE T.TaskType = @CommType";
    			// Staff takes the staff member's own tasks and, with All Communications and
    			// Communications History, the task access right here; Client, Job and Supplier add
    			// theirs with their ID below.
    			if(strIDType == "Staff") strTaskWhere = strTaskWhere + " AND T.StaffID = @SelectionID";
    			if((strIDType == "Staff" || strIDType == "All Communications" || strIDType == "Communications History") && strTaskParameter.Length> 0) strTaskWhere = strTaskWhere + " AND " + strTaskParameter;
	    		strParameter = "";
	    		strTaskSelect = "";
	    		strLeftJoin = "";
    		}
    		// Each Communication condition is appended with a trailing "and ", and the last one is
    		// cut off once the statement is assembled.
    		if(strDirection.Trim().Length > 0) 
    			strWhere=strWhere+"C.Direction = @Direction and ";
    		if(strStatus.Trim().Length > 0)
    		{
    			// For Sent, an empty status counts as sent too.
    			if(strStatus == "Sent")
    				strWhere=strWhere+"C.Status in ('',@Status) and ";
    			else
    				strWhere=strWhere+"C.Status = @Status and ";
    		}
    		if(strCommStatus.Trim().Length > 0)
    		{ 
    			if(strCommStatus != "All")
    			{
    				// Not Completed also keeps communications with no status row, whose joined
    				// description is null.
    				if(strCommStatus == "Not Completed")
    					strWhere += "(CS.Description != 'Completed' or CS.Description is null) and ";
    				else
    					strWhere=strWhere+"CS.Description = @CommStatus and ";
    			}
    		}
    		if(strIDType == "All Communications")
    		{
    			// The department filter applies only to All Communications with no type chosen and
    			// a department other than ALL in any case. It relies on the Department D join that
    			// is always added below.
    			if(strCommDept.Trim().ToUpper() != "ALL" && strCommDept.Trim() != "" && strCommType == "") 
    					{
    						strWhere=strWhere+"D.Description=@CommDept and ";
    					}
    		}
    		// Hides other staff members' Private communications: a row passes if the logged-on
    		// user is its StaffID, its call type is not Private, or it has no call type. The user
    		// ID is written into the text as a number.
    		if(strIDType == "Client" || strIDType == "Job" || strIDType == "Supplier" || strIDType == "All Communications")
    			strWhere = strWhere+"((C.StaffID = "+intLogonUserID.ToString()+" ) or (C.StaffID <> "+intLogonUserID.ToString()+" and CT.Description <> 'Private') or CT.Description is null) and ";
	    	
    		// Viewing another staff member's list drops Private items whoever created them;
    		// viewing one's own list keeps them.
    		if(strIDType == "Staff" && intSelectionID != intLogonUserID)
    		{
    			strWhere += "(CT.Description <> 'Private' or CT.Description is null) and ";
    		}
    		if(strIDType == "All Communications" || strIDType == "Communications History")
    		{
    			// History mode keeps rows marked History whose assignment is also in history,
    			// unassigned (0) or self-assigned. Otherwise it keeps rows not in history, plus
    			// rows assigned to someone else whose assignee has not moved them to history.
    			if(boolHistory == true)
    						strWhere += "C.History = 'Yes' and (C.AssignToHistory = 'Yes' or C.AssignToID=0 or C.AssignToID=C.StaffID)  and ";
    			else 
    						strWhere += " ((C.History <> 'Yes' or C.History is null) or (C.StaffID<>C.AssignToID and C.AssignToID<>0 and ( C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) and ";
    		}
    		// The access-right condition from GetAccessRightSQL is skipped only when staff view
    		// their own list, and nothing is added when it is blank.
    		if(strIDType == "Staff" && intSelectionID == intLogonUserID)
    		{
    		}
    		else 
    		{ 
    			strParameter = GetAccessRightSQL(intLogonUserID);
    			if(strParameter.Trim().Length > 0) 
    			{
    				strWhere=strWhere+strParameter+" and ";
    				strParameter = "";
    			}
    		}
    		// Communications History has no branch below, so its Where list still ends in "and ",
    		// which is removed later.
    		if(strIDType != "All Communications")
    		{
    			if(strIDType == "Staff")
    			{
    				// A staff member's items are those they own by StaffID plus those assigned to
    				// them, each side judged by its own history flag. Outside history mode the
    				// assigned side also needs a nonzero assignee different from the owner.
    				if(boolHistory == true)
    					strWhere=strWhere+" ((C.StaffID = @SelectionID and C.History='Yes') or (C.AssignToID = "+intSelectionID.ToString()+"  and C.AssignToHistory='Yes')) ";
    				else 
    					strWhere += " ((C.StaffID = @SelectionID and (C.History <> 'Yes' or C.History is null)) or (C.AssignToID = "+intSelectionID.ToString()+" and C.StaffId<>C.AssignToID and C.AssignToID<>0 and (C.AssignToHistory <> 'Yes' or C.AssignToHistory is null))) ";
    				// With tasks unioned in, the task half takes this staff member's own tasks and
    				// ends the statement with the Order By, which names the result column SDate.
    				if(strSelect.Length > 0)
    				{
    					strSelect = strSelect + " Where T.StaffID = @SelectionID";
    					if(strTaskParameter.Length> 0) strSelect = strSelect + " AND " + strTaskParameter;
    					// The task side compares T.TaskStatus with the same @CommStatus value, and
    					// Not Completed again admits null.
    					if(strCommStatus.Trim().Length > 0 && strCommStatus != "All")
    					{
    						if(strCommStatus == "Not Completed") strSelect += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
    						else strSelect = strSelect +" AND T.TaskStatus = @CommStatus ";
    					}
    					if(arrColumns.IndexOf("StartDate") >= 0) strSelect += " Order By SDate Desc ";
    				}
    				else if(arrColumns.IndexOf("StartDate") >= 0)
    				{
    					strWhere += " Order By C.StartDate Desc ";
    				}
    			}
    			if(strIDType == "Client")
    			{
    				if (boolShowLinkComm)
					{
						// With linked communications on, the client match uses the linked ID list;
						// either way a CommunicationDtl client link row for the selected ID also
						// counts.
						strWhere = strWhere +" (CDtl.LinkID = @SelectionID or C.ClientID IN ("+strLinkID.Trim()+"))";
					}
					else strWhere += " (CDtl.LinkID = @SelectionID or C.ClientID = @SelectionID) ";
    				// strLinkJoin is placed straight after From Communication C, ahead of the
    				// other joins.
    				strLinkJoin = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') ";
    				strParameter = "";
    				// In the Task-only case the client filter goes on strTaskWhere with the ID
    				// written in as a number, followed by the task access right and the task
    				// status filter.
    				if(strTaskWhere.Length > 0 )
    				{
	    				if (boolShowLinkComm)
						{
							strTaskWhere = strTaskWhere + " AND T.ClientID IN( "+strLinkID.Trim()+")";
						}
						else strTaskWhere = strTaskWhere + " AND T.ClientID =  " + intSelectionID.ToString();
	    				if(strTaskParameter.Length> 0) strTaskWhere = strTaskWhere + " AND " + strTaskParameter;
							if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strTaskWhere += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strTaskWhere= strTaskWhere +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    			}
	    			// The Task-only query sorts by T.StartDateTime, and gets an Order By only when
	    			// StartDate is among the columns.
	    			if(arrColumns.IndexOf("StartDate") >= 0)
    				{
		    			if(strTaskWhere.Length > 0) strTaskWhere += " Order By T.StartDateTime Desc ";
    				}
    				// With tasks unioned in, the task half ends the whole statement, so its
    				// filters and the Order By go on strSelect; without it the Order By goes on
    				// strWhere.
    				if(strSelect.Length > 0 )
    				{
	    				if (boolShowLinkComm)
						{
							strSelect = strSelect +" Where T.ClientID IN("+strLinkID.Trim()+")";
						}
						else strSelect = strSelect + " Where T.ClientID = " + intSelectionID.ToString();
						if(strTaskParameter.Length> 0) strSelect = strSelect + " AND " + strTaskParameter;
						if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strSelect += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strSelect= strSelect +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strSelect += " Order By C.StartDate Desc ";
	    				}
    				}
    				else
    				{
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strWhere += " Order By C.StartDate Desc ";
	    				}
    				}
    			}
    			if(strIDType == "Job")
    			{
    				// A job matches through C.JobID or through a CommunicationDtl row, which the
    				// join admits for job link types or for client link rows carrying this JobID.
    				strWhere += " (CDtl.LinkID = @SelectionID or C.JobID = @SelectionID or CDtl.JobID = @SelectionID) ";
    				strLinkJoin = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and ((CDtl.LinkType = 'Job' or CDtl.LinkType = 'Job Contact') or ((CDtl.LinkType = 'Client/Prospects/Contacts' or CDtl.LinkType = 'Client Contact') and CDtl.JobID = "+intSelectionID.ToString()+"))";
    				strParameter = "";
    				if(strTaskWhere.Length > 0 )
    				{
    					strTaskWhere = strTaskWhere + " AND T.JobID =  " + intSelectionID.ToString();
	    				if(strTaskParameter.Length> 0) strTaskWhere = strTaskWhere + " AND " + strTaskParameter;
							if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strTaskWhere += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strTaskWhere= strTaskWhere +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    			}
	    			if(arrColumns.IndexOf("StartDate") >= 0)
    				{
		    			if(strTaskWhere.Length > 0) strTaskWhere += " Order By T.StartDateTime Desc ";
    				}
    				if(strSelect.Length > 0 )
    				{
    					strSelect = strSelect + " Where T.JobID =  " + intSelectionID.ToString();
	    				if(strTaskParameter.Length> 0) strSelect = strSelect + " AND " + strTaskParameter;
							if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strSelect += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strSelect= strSelect +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strSelect += " Order By C.StartDate Desc ";
	    				}
    				}
    				else
    				{
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strWhere += " Order By C.StartDate Desc ";
	    				}
    				}
    			}
    			if(strIDType == "Supplier")
    			{
    				// Supplier follows the Job pattern with SupplierID and the supplier link
    				// types, with no linked-ID option.
    				strWhere += " (CDtl.LinkID = @SelectionID or C.SupplierID = @SelectionID) ";
    				strLinkJoin = " Left Join CommunicationDtl CDtl on C.ID = CDtl.CommID and (CDtl.LinkType = 'Supplier' or CDtl.LinkType = 'Supplier Contact') ";
    				strParameter = "";
    				if(strTaskWhere.Length > 0 )
    				{
    					strTaskWhere = strTaskWhere + " AND T.SupplierID =  " + intSelectionID.ToString();
	    				if(strTaskParameter.Length> 0) strTaskWhere = strTaskWhere + " AND " + strTaskParameter;
							if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strTaskWhere += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strTaskWhere= strTaskWhere +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    			}
	    			if(arrColumns.IndexOf("StartDate") >= 0)
    				{
		    			if(strTaskWhere.Length > 0) strTaskWhere += " Order By T.StartDateTime Desc ";
    				}
    				if(strSelect.Length > 0 )
    				{
    					strSelect = strSelect + " Where T.SupplierID =  " + intSelectionID.ToString();
	    				if(strTaskParameter.Length> 0) strSelect = strSelect + " AND " + strTaskParameter;
							if(strCommStatus.Trim().Length > 0)
			    		{ 
			    			if(strCommStatus != "All")
			    			{
			    				if(strCommStatus == "Not Completed")
			    					strSelect += " AND (T.TaskStatus != 'Completed' or T.TaskStatus is null) ";
			    				else
			    					strSelect= strSelect +" AND T.TaskStatus = @CommStatus ";
			    			}
			    		}
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strSelect += " Order By C.StartDate Desc ";
	    				}
    				}
    				else
    				{
	    				if(arrColumns.IndexOf("StartDate") >= 0)
	    				{
	    					strWhere += " Order By C.StartDate Desc ";
	    				}
    				}
    			}
    		}
			DataTable dtblComm = new DataTable();
    		strLeftJoin = "";
    		strLeftJoin1 = "";
    		// Memo reads the Body column and other types read BodyText. Both halves cast to
    		// varchar(8000) so the UNION columns match, and longer text is cut at 8000 characters.
    		if(strCommType == "Memo") strTaskSelect = "SELECT C.ID, cast(C.Body as varchar(8000)) as BodyText, C.StartDate as SDate, ";
    		else strTaskSelect = "SELECT C.ID, cast(C.BodyText as varchar(8000)) as BodyText, C.StartDate as SDate, ";
			if(arrColumns.IndexOf("CreatedByName") >= 0)
				{
	    			strLeftJoin += " Left Join Staff CB on C.CreatedBy = CB.ID ";
				}
    		// CT and CS are joined whatever the columns, because the Private and completion-status
    		// conditions read CT.Description and CS.Description; S and D serve the department
    		// condition in the same way.
    		strLeftJoin += " Left Join CommType CT on C.CallTypeID = CT.ID ";
    		if(arrColumns.IndexOf("ClientName") >= 0) 
    		{
    				strLeftJoin += " Left Join Client CL on C.ClientID = CL.ID ";
						strLeftJoin += " Left Join Name NCL on NCL.ID = CL.NameID ";
    		}
    		if(arrColumns.IndexOf("JobName") >= 0) 
    		{
	    			strLeftJoin += " Left Join Job J on C.JobID = J.ID ";
    		}
    		if(arrColumns.IndexOf("CampaignName") >= 0) 
    		{
	    			strLeftJoin += " Left Join Campaign CA on C.CampaignID = CA.ID ";
    		}
			strLeftJoin += " Left Join CommStatus CS on C.StatusID = CS.ID ";
    		if(arrColumns.IndexOf("AssignToStaff") >= 0) 
    		{
						strLeftJoin += " Left Join Staff AT on C.AssignToID = AT.ID ";
    		}
    		if(arrColumns.IndexOf("SupplierName") >= 0) 
    		{
    				strLeftJoin += " Left Join Supplier SP on C.SupplierID = SP.ID ";
						strLeftJoin += " Left Join Name NSP on NSP.ID = SP.NameID ";
    		}
						strLeftJoin += " Left Join Staff S on C.StaffID = S.ID ";
    			strLeftJoin += " Left Join Department D on S.DeptID = D.ID ";
    		strTaskSelect = strTaskSelect.Trim();
    		strTaskSelect = strTaskSelect.Substring(0,strTaskSelect.Length-1);
    		// Assembly order is select list, From Communication C, the Client, Job or Supplier
    		// link join, the other joins, then Where and the conditions.
    		strSQL = strTaskSelect + " "+ strLeftJoin1 + " From Communication C " + strLinkJoin + strLeftJoin;
    		strSQL = strSQL + strParameter + " Where " + strWhere;
			strTaskSelect = "";
			strLeftJoin = "";
    		strSQL = strSQL.Trim();
    		
    		// Removes the trailing "and" of the last condition: "...C.Direction = @Direction and "
    		// trims to end in "and", and those three characters are dropped. When an Order By ends
    		// the text it ends in "Desc", so nothing is cut.
    		int intPos = strSQL.Length;
    		if(strSQL.Substring(intPos-3,3) == "and") strSQL = strSQL.Substring(0,strSQL.Length-3);
    		// A Task-only query discards the Communication statement; otherwise the task UNION
    		// part follows it if one was built.
    		if(strTaskWhere.Length > 0) 
    		{
    			strSQL = strTaskWhere;
    		}
    		else 
    		{
	    		if(strSelect.Length > 0 )
	    		{
	    				// Appends the "UNION Select ..." task part built earlier, after a space.
	    				strSQL = strSQL + " " + strSelect;
	    		}
    		}
     		
    		try 
			{
				SqlDataAdapter dapCommunication = new SqlDataAdapter();
				// The connection is closed first so that Fill, finding it closed, opens it and
				// closes it again after reading.
				if (objConnection.State != ConnectionState.Closed) objConnection.Close();
				dapCommunication.SelectCommand = new SqlCommand(strSQL,objConnection);
				dapCommunication.SelectCommand.CommandTimeout = 300;
				
				// @SelectionID is bound for every type except All Communications. Parameters the
				// text does not use, such as @Direction when no direction is set, are sent but not
				// referenced.
				if(strIDType != "All Communications")
				{
					dapCommunication.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID",SqlDbType.Int));
					dapCommunication.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID; 
				}
				// @CommType is bound even when a list is used, and each list item then gets
				// @CommType0, @CommType1 and so on, in the order the placeholders were built.
				dapCommunication.SelectCommand.Parameters.AddWithValue("@CommType", strCommType.Trim());
				if(strCommTypeList != null)
				{
					for(int i = 0; i < strCommTypeList.Length; i++)
					{
						dapCommunication.SelectCommand.Parameters.AddWithValue("@CommType" + i.ToString(), GetListItemValue(strCommTypeList[i]));
					}
				}
				dapCommunication.SelectCommand.Parameters.AddWithValue("@Direction", strDirection.Trim());
				dapCommunication.SelectCommand.Parameters.AddWithValue("@Status", strStatus.Trim());
				dapCommunication.SelectCommand.Parameters.AddWithValue("@CommStatus", strCommStatus.Trim());
				// Only the department setting is checked for null here.
				dapCommunication.SelectCommand.Parameters.AddWithValue("@CommDept", strCommDept == null ? "" : strCommDept.Trim());
				dapCommunication.Fill(dtblComm);
			}
			catch(SqlException Ex)
			{
				// Only SqlException is caught: the message is shown and stored in strErrMsg,
				// strErrType is set to System, and the table is returned as it stands.
				strErrMsg = Ex.Message.ToString();
				System.Windows.Forms.MessageBox.Show(strErrMsg);
				strErrType = "System";
			}			
			return dtblComm;
		}

		#endregion

		/// <summary>
		/// Turns one item of a comma-separated type list into its bound value. It trims, then
		/// removes enclosing single quotes and turns doubled quotes into single ones, so 'A''B'
		/// gives A'B, Email stays Email, and a lone ' is left as is.
		/// </summary>
		private static string GetListItemValue(string strItem)
		{
			string strValue = strItem.Trim();
			if(strValue.Length >= 2 && strValue.StartsWith("'") && strValue.EndsWith("'"))
				strValue = strValue.Substring(1, strValue.Length - 2).Replace("''", "'");
			return strValue;
		}
	}
}
