/*
 * Reads and writes communication records and their link rows in CommunicationDtl on a SQL Server
 * database. It also builds SQL filter fragments from a staff member's access rights and inserts a
 * complete Communication row from the instance's fields. Almost every method shares the
 * class-level objConnection, objCommand, objReader and strSQL fields, so calls must not overlap on
 * one instance. Most methods close and reopen the connection before running. They catch exceptions
 * instead of throwing, record the text in strErrMsg and strErrType, and return a default value.
 * InsertData sets intID, and SetMessageAsSent and SetMailSize use intID to choose the row they
 * update.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Communication
	{
		#region Members

		/// <summary>
		/// Check whether the Communication is from mail merge or not.
		/// </summary>
		/// <param name="intCommID"></param>
		/// <param name="strLinkType"></param>
		/// <param name="intLinkID"></param>
		/// <returns>boolean</returns>
		public bool IsFromMailMarge(int intCommID, string strLinkType, int intLinkID)
		{
			// Returns true only when at least one CommunicationDtl row links this communication to
			// the given link type and ID. On an error it also returns false, so callers must check
			// strErrMsg to tell an error from "no match".
			bool retVal = false;
			strSQL = "SELECT COUNT(ID) AS RECCOUNT from CommunicationDtl Where CommID = @CommID AND LinkType = @LinkType AND LinkID = @LinkID";

			try
			{
				// Closing first also discards any reader an earlier call left open on the shared
				// connection. Without this, ExecuteReader would fail because the connection would
				// already have an open DataReader.
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL, objConnection );
				AddIntParameter(objCommand,"@CommID",intCommID );
				AddCharParameter(objCommand,"@LinkType",strLinkType);
				AddIntParameter(objCommand,"@LinkID",intLinkID);

				objReader = objCommand.ExecuteReader();
				if (objReader.Read())	
				{	
					// COUNT always returns exactly one row, so Read succeeds whenever the query
					// runs. The count is converted through its string form.
					int intRecCount = Convert.ToInt32(objReader["RECCOUNT"].ToString()); 
					if (intRecCount >0) retVal = true;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
			}
			return retVal;
		}

		/// <summary>
		/// Get the Communication For Mail Margin Type, it will return ClientContact or Client/Prospect/Contact. 
		/// </summary>
		/// <param name="intCommID"></param>
		/// <returns></returns>
		public string GetMailMargeType(int intCommID)
		{
			// Stays empty when the communication has no detail rows or the query fails.
			string strMailMargeType = "";
			
			strSQL = "SELECT DISTINCT LinkType from CommunicationDtl Where CommID = @CommID";
			
			try
			{
				// The shared connection is closed and reopened so the query starts on a connection
				// in a known open state.
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				
				objCommand = new SqlCommand(strSQL,objConnection );
				AddIntParameter(objCommand,"@CommID",intCommID );
				objReader = objCommand.ExecuteReader();
				// Only the first distinct LinkType is read. If a communication links to several
				// types, the one returned depends on the order SQL Server gives back, because the
				// query has no ORDER BY.
				if (objReader.Read())	
				{	
					strMailMargeType = objReader["LinkType"].ToString(); 
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
			}
			return strMailMargeType;
		}

		/// <summary>
		/// Get the JobID For the Mail Marge.
		/// </summary>
		/// <param name="intCommID"></param>
		/// <param name="intClntID"></param>
		/// <returns></returns>
		public int GetMailMargeJobID(int intCommID, int intClntID)
		{
			// Zero is returned when no row matches, when JobID is null, or when the query fails.
			int intReturnValue = 0;
			//ClientContact/Client/Prospects/Contacts/..
			if (intClntID == 0)
			{
				// With no client given, the method takes the highest JobID across all client-type
				// links of the communication. For example, links with JobIDs 12 and 40 give 40.
				strSQL = "SELECT Max(JobID) as JobID from CommunicationDtl Where (LinkType = 'Client/Prospects/Contacts' or LinkType = 'Client Contact') and CommID = " + intCommID.ToString();
			}
			else
			{
				// With a client ID, the method reads the JobID of that specific client link. Only
				// the first row is used if several match.
				strSQL = "SELECT JobID from CommunicationDtl Where (LinkType = 'Client/Prospects/Contacts' or LinkType = 'Client Contact') and CommID = " + intCommID.ToString() + " and LinkID = " + intClntID.ToString();
			}
			
			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				
				objCommand = new SqlCommand(strSQL,objConnection );
				
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())	
				{	
					// MAX over no rows returns NULL, and Convert.ToInt32 throws
					// InvalidCastException on DBNull.Value. Swallowing the exception here leaves
					// the result at 0 instead of sending it to the outer error handler.
					try
					{
						intReturnValue = Convert.ToInt32(objReader["JobID"]);
					}
					catch
					{
					}
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
			}
			return intReturnValue;
		}

		/// <summary>
		/// Fetch Scanned Document
		/// </summary>
		/// <returns>DataTable</returns>
		public DataTable FetchScannedDoc()
		{
			DataTable objTable = new DataTable();
			
			// Picks the read flag from the viewer's side. When another staff member created the
			// item and assigned it to the current staff, AssignToReadFlag is shown. For example,
			// with intStaffID 5, a row with StaffID 3 and AssignToID 5 shows AssignToReadFlag.
			// Name and code come from the client when ClientID is positive, and from the supplier
			// otherwise.
			string strReadColumn = "ReadFlag = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = " + intStaffID.ToString() + " THEN C.AssignToReadFlag ELSE C.ReadFlag END, ClientName = CASE WHEN C.ClientID > 0 THEN NCL.Name ELSE NSU.Name END, Code = CASE WHEN C.ClientID > 0 THEN CL.Code ELSE SU.Code END, ";

			// Left joins keep scanned documents even when the staff, client, supplier, job,
			// campaign, status or type row is missing; those columns then come back null.
			strSQL = "SELECT C.ID, C.StaffID, C.ClientID, C.JobID, C.CampaignID, C.SupplierID, C.CommType, C.Direction, C.Priority, C.HasAttachment, C.StartDate, C.Contact, C.MailSize, C.Published, C.Subject, C.EndDate, " + strReadColumn + "C.IndexOn,C.DocumentFile, C.Stage, C.Weighting, CT.Description as CallType, C.Status, C.Completed, C.CompletedOn, S.Code as StaffCode, S.Name as StaffName, J.Code as JobCode, J.Name as JobName, CA.CampName as CampaignName, CS.Description as CommStatus, D.Description as Department, AT.Name as AssignToStaff  from Communication C Left Join Staff S on C.StaffID = S.ID Left Join Client CL on C.ClientID = CL.ID Left Join Name NCL on NCL.ID = CL.NameID Left Join Supplier SU on C.SupplierID = SU.ID Left Join Name NSU on NSU.ID = SU.NameID Left Join Job J on C.JobID = J.ID Left Join Campaign CA on C.CampaignID = CA.ID Left Join Staff AT on C.AssignToID = AT.ID Left Join Department D on S.DeptID = D.ID Left Join CommStatus CS on C.StatusID = CS.ID Left Join CommType CT on C.CallTypeID = CT.ID Where C.CommType = 'Scanned-Doc' "; 				
            // A staff ID of 0 or less applies no staff restriction. Otherwise only items the staff
            // created or was assigned are returned.
            if (intStaffID > 0)
			{
				strSQL += " and ( C.StaffID = " + intStaffID.ToString() + " or C.AssignToID = " + intStaffID.ToString() + " )";
			}
			// In SQL, History <> 'Yes' is not true for a NULL History, so non-history mode leaves
			// out rows whose History is null.
			if(boolHistory) strSQL += " and C.History = 'Yes'"; else strSQL += " and C.History <> 'Yes'";
			bool boolStatusParameter = false;
			// An empty status or "All" adds no filter. "Not Completed" is written inline. Any
			// other value is passed as a parameter and matched exactly after trimming.
			if (strCommStatus.Trim().Length > 0)
			{	
				if (strCommStatus != "All")
				{
					// The IS NULL test keeps rows with no matching CommStatus, because the left
					// join gives them a null Description.
					if (strCommStatus == "Not Completed") strSQL += " and (CS.Description != 'Completed' or CS.Description is null) ";
					else
					{
						strSQL = strSQL + " and CS.Description = @CommStatus ";
						boolStatusParameter = true;
					}
				}
			}
			
			try 
			{
				SqlDataAdapter objDataAdapter = new SqlDataAdapter();
				// The connection is closed rather than opened here. SqlDataAdapter.Fill opens a
				// closed connection itself and closes it again afterward, so the connection is
				// left closed when the method returns.
				if (objConnection.State != System.Data.ConnectionState.Closed) objConnection.Close();
				objDataAdapter.SelectCommand = new SqlCommand(strSQL,objConnection);
				if (boolStatusParameter) AddCharParameter(objDataAdapter.SelectCommand,"@CommStatus",strCommStatus.Trim());
				objDataAdapter.Fill(objTable);
			}
			catch(SqlException err) 
			{
				// Only SqlException is caught here, and only its Message is kept, not the full
				// exception text.
				strErrMsg = err.Message.ToString();
				strErrType = "System";
			}
			return objTable;
			
		}
		
		/// <summary>
		/// Get DefaultAccessRight SQL
		/// </summary>
		/// <param name="intStfID"></param>
		/// <returns>string</returns>
		private string GetAccessRightSQL(int intStfID)
		{
			// Builds one OR-joined condition from every ticked access function the staff holds for
			// communication or scanned-document data. An empty string means no matching rights or
			// a failure.
			string strValue = "";
			string strItem = "";
			string strType = "";
			int intOffice = 0;
			int intDept = 0;
			
			try
			{
				if (Connection.State == System.Data.ConnectionState.Open) Connection.Close();
				Connection.Open();
				
				objCommand = new SqlCommand("Select AccessType, OfficeID, DeptID from Staff where ID = " + intStfID.ToString() ,Connection);
				objReader = objCommand.ExecuteReader();
				// If the staff row is missing, strType stays empty and the Special branch is used,
				// with office and department left at 0.
				if(objReader.Read())
				{
					strType = objReader["AccessType"].ToString();
					// A null OfficeID or DeptID becomes an empty string, which Convert.ToInt32
					// rejects. The catch then returns whatever has been built so far, which is
					// still empty at this point.
					intOffice = Convert.ToInt32(objReader["OfficeID"].ToString());
					intDept = Convert.ToInt32(objReader["DeptID"].ToString());
				}
				objReader.Close(); 
				objCommand.Dispose();
				// Group rights are matched through the staff's AccessGrpID. Special rights store
				// the staff's own ID in AccessGroupID, which is why the join condition changes
				// between the two branches.
				if(strType == "Group")
				{
					strSQL = "Select distinct AR.FunctionName FROM AccessRight AR Left Join Staff S on AR.AccessGroupID = S.AccessGrpID ";
					strSQL += "WHERE AR.SectionName = 'Access Functions' and (AR.OptionName = 'CommunicationData' or AR.OptionName = 'ScannedDocumentsData') and AR.AccessType = 'Group' and AR.Ticked = 'Yes' and S.ID = @StaffID Order By AR.FunctionName";
				}
				else
				{
					strSQL = "Select distinct AR.FunctionName FROM AccessRight AR Left Join Staff S on AR.AccessGroupID = S.ID ";
					strSQL += "WHERE AR.SectionName = 'Access Functions' and (AR.OptionName = 'CommunicationData' or AR.OptionName = 'ScannedDocumentsData') and AR.AccessType = 'Special' and AR.Ticked = 'Yes' and S.ID = @StaffID Order By AR.FunctionName";
				}
				objCommand = new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@StaffID", intStfID);
				objReader = objCommand.ExecuteReader();
				// Each function name is turned into a SQL piece by ConvertIntoSQL, using the
				// staff, office and department IDs. Empty pieces are skipped, so they never add a
				// dangling "or".
				while(objReader.Read())
				{
					strItem = ConvertIntoSQL(objReader["FunctionName"].ToString().Trim(),intStfID,intOffice,intDept);
					if (strItem.Trim().Length > 0)strValue = strValue + strItem + " or";
				}
				objReader.Close(); 
				objCommand.Dispose();
				if (strValue.Length > 0)
				{
					// Every kept piece is followed by " or", so cutting the last two characters
					// removes the final "or". For example, P1 and P2 give P1, " or", P2, " or",
					// which becomes P1 " or" P2 plus a space. The parentheses keep the ORs
					// together when the caller ANDs this into a larger WHERE.
					strValue = strValue.Substring(0, strValue.Length-2);
					strValue = "(" + strValue + ")";
				}
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
			}
			return strValue;
		}


		/// <summary>
		/// Get Task Access Right SQL
		/// </summary>
		/// <param name="intStfID"></param>
		/// <returns>string</returns>
		private string GetTaskAccessRightSQL(int intStfID)
		{
			// Unlike GetAccessRightSQL, this method turns at most one diary access function into a
			// condition. An empty result means either unrestricted access or nothing found.
			string strValue = "";
			string strItem = "";
			string strType = "";
			int intOffice = 0;
			int intDept = 0;
			
			try
			{
				if (Connection.State == System.Data.ConnectionState.Open) Connection.Close();
				Connection.Open();
				
				objCommand = new SqlCommand("Select AccessType, OfficeID, DeptID from Staff where ID = " + intStfID.ToString() ,Connection);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					strType = objReader["AccessType"].ToString();
					intOffice = Convert.ToInt32(objReader["OfficeID"].ToString());
					intDept = Convert.ToInt32(objReader["DeptID"].ToString());
				}
				objReader.Close(); 
				objCommand.Dispose();
				// Uses the same group-versus-special join choice as GetAccessRightSQL, here for
				// the DiaryData option.
				if(strType == "Group")
				{
					strSQL = "Select distinct AR.FunctionName FROM AccessRight AR Left Join Staff S on AR.AccessGroupID = S.AccessGrpID ";
					strSQL += "WHERE AR.SectionName = 'Data Selection' and AR.OptionName = 'DiaryData'  and AR.AccessType = 'Group' and AR.Ticked = 'Yes' and S.ID = @StaffID Order By AR.FunctionName";
				}
				else
				{
					strSQL = "Select distinct AR.FunctionName FROM AccessRight AR Left Join Staff S on AR.AccessGroupID = S.ID ";
					strSQL += "WHERE AR.SectionName = 'Data Selection' and AR.OptionName = 'DiaryData'  and AR.AccessType = 'Special' and AR.Ticked = 'Yes' and S.ID = @StaffID Order By AR.FunctionName";
				}
				objCommand = new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@StaffID", intStfID);
				objReader = objCommand.ExecuteReader();
				// Only the first row is used. Because of the ORDER BY, this is the alphabetically
				// first FunctionName when the staff holds several.
				if(objReader.Read())
				{
					strItem = objReader["FunctionName"].ToString().Trim();
					// "All Events/Tasks/Meetings" and any unrecognised name both leave an empty
					// string. The other names produce conditions on aliases S and T, which must
					// exist in the query that uses the result.
					if (strItem ==  "All Events/Tasks/Meetings") strValue = "";
					if (strItem ==  "All Events/Tasks/Meetings in my Office") strValue = " S.OfficeID = " + intOffice.ToString();
					if (strItem ==  "All Events/Tasks/Meetings where I am the Partner") strValue = " S.ID = " + intStfID.ToString() + " or S.PartnerID = " + intStfID.ToString();
					if (strItem ==  "All Events/Tasks/Meetings in my Department") strValue = " S.DeptID = " + intDept.ToString();
					if (strItem ==  "All Events/Tasks/Meetings where I am the Manager") strValue =  " S.ID = " + intStfID.ToString() + " or S.ManagerID = " + intStfID.ToString();
					if (strItem ==  "Just My Events/Tasks/Meetings") strValue = " T.StaffID = " + intStfID.ToString() + " or T.AssignToID = " + intStfID.ToString();
				}
				objReader.Close(); 
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
			}
			return strValue;
		}

		/// <summary>
		/// Fetches the unsent e-mail messages.
		/// </summary>
		/// <param name="intStfID">Sent only to this staff id</param>
		/// <param name="strEMailAddress">The FromAddress of the commmunication should be this e-mail address</param>
		/// <returns>DataTable that contains the list of communication</returns>
		public DataTable FetchUnsentMessages(int intStfID, string strEMailAddress)
		{
			// Holds per-row values that feed the output table. dteStartDate starts as the DateTime
			// default.
			string strToAddr = "";
			string strRecpts = "";
			string strBulk ="";
			DateTime dteStartDate = new DateTime();
			
			DataTable retDataTable = new DataTable();
		
			// Unlike FetchScannedDoc, this query explicitly includes rows whose History is null.
			// Rows come back in ID order.
			strSQL = "SELECT ID, ToAddress, CCAddress, BCCAddress, Recipients,IndexYear,StartDate from Communication Where CommType = @CommType and Direction = @Direction and Status = @Status and FromAddress = @FromAddress and StaffID = @StaffID and (History <> 'Yes' or History is null) Order By ID";
			
			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection );
				AddCharParameter(objCommand,"@CommType","E-Mail");
				AddCharParameter(objCommand,"@Direction","Out");
				AddCharParameter(objCommand,"@Status","Unsent");
				AddCharParameter(objCommand,"@FromAddress",strEMailAddress);
				AddIntParameter(objCommand,"@StaffID",intStfID);
				
				objReader = objCommand.ExecuteReader();
				// Every column except StartDate is typed as a string, including ID and IndexYear,
				// so callers must parse them back to numbers.
				retDataTable.Columns.Add("ID",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("ToAddress",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("CCAddress",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("BCCAddress",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("Recipients",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("IndexYear",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("Bulk",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("StartDate",System.Type.GetType("System.DateTime"));
				while(objReader.Read())
				{
					strToAddr = objReader["ToAddress"].ToString();
					strRecpts = objReader["Recipients"].ToString();

					// Bulk is "Yes" only when ToAddress begins with the exact text
					// "Undisclosed-Recipient". The comparison is case-sensitive.
					if(strToAddr.StartsWith("Undisclosed-Recipient")) strBulk = "Yes"; else strBulk = "No";

					// Without this null check, Convert.ToDateTime would get an empty string for a
					// missing StartDate and throw.
					if (objReader["StartDate"] != System.DBNull.Value) 
					{
						dteStartDate = Convert.ToDateTime(objReader["StartDate"].ToString()); 
					}
					// Values are added positionally, so their order must match the column order
					// set up above.
					retDataTable.Rows.Add(new object[] {objReader["ID"].ToString(),strToAddr,objReader["CCAddress"].ToString(),objReader["BCCAddress"].ToString(),strRecpts,objReader["IndexYear"].ToString(),strBulk, dteStartDate});
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
			}
			return retDataTable;
		}

		/// <summary>
		/// Fetches the out-of-office details of an e-mail communication sent from the specified staff.
		/// </summary>
		/// <param name="intStfID">The sender id</param>
		/// <param name="intCommID">The communication id</param>
		/// <returns>DataTable that contains the addresses and the out-of-office message</returns>
		public DataTable FetchDefaultMessages(int intStfID, int intCommID)
		{
			// The table stays empty when the communication isn't an e-mail, isn't from this staff,
			// is history, or when the sender's OutOfOffice flag is not "Yes".
			DataTable retDataTable = new DataTable();
		
			// The inner join with Staff supplies the sender's out-of-office message. The
			// OutOfOffice = 'Yes' filter is what limits the result to absent senders.
			strSQL = "SELECT ToAddress,FromAddress,S.OutOfOfficeMessage from Communication C inner join Staff S on C.StaffID = S.ID  Where CommType = @CommType and C.ID = @CommID and S.OutOfOffice = 'Yes' and StaffID = @StaffID and (History <> 'Yes' or History is null) Order By C.ID";
			
			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection );
				AddCharParameter(objCommand,"@CommType","E-Mail");
				AddIntParameter(objCommand,"@CommID",intCommID);
				AddIntParameter(objCommand,"@StaffID",intStfID);
				
				objReader = objCommand.ExecuteReader();
				retDataTable.Columns.Add("ToAddress",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("FromAddress",System.Type.GetType("System.String"));
				retDataTable.Columns.Add("OutOfOfficeMessage",System.Type.GetType("System.String"));
				while(objReader.Read())
				{
					retDataTable.Rows.Add(new object[] {objReader["ToAddress"].ToString(),objReader["FromAddress"].ToString(),objReader["OutOfOfficeMessage"].ToString()});
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
			}
			return retDataTable;
		}

		/// <summary>
		/// Sets the message status to 'Sent'.
		/// </summary>
		/// <returns>true on success and false on failure</returns>
		public bool SetMessageAsSent()
		{
			try
			{
					// Targets the row in intID, so intID must already be set, for example by
					// InsertData.
					if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
					objConnection.Open();
					objCommand = new SqlCommand();
					objCommand.Connection = objConnection;
					objCommand.CommandText = "UPDATE Communication Set StartDate = @StartDate, Status = @Status, EndDate = @EndDate Where ID = @ID";
					AddIntParameter(objCommand,"@ID",intID);
					// StartDate and EndDate each take their own DateTime.Now, so they can differ
					// by a few ticks.
					AddDateParameter(objCommand,"@StartDate",DateTime.Now);
					AddDateParameter(objCommand,"@EndDate",DateTime.Now);
					AddCharParameter(objCommand,"@Status","Sent");
					// The affected row count is ignored, so an intID that matches no row still
					// returns true.
					objCommand.ExecuteNonQuery();
					objCommand.Dispose();
				return true;
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
				// If objCommand is still null when the exception happens (for example, when
				// opening the connection fails on the first call), there is nothing to dispose.
				if (objCommand != null) objCommand.Dispose();
				// The caller's only signal of failure is false plus the text in strErrMsg.
				return false;
			}
		}

		/// <summary>
		/// Sets the size for an e-mail communication
		/// </summary>
		/// <param name="strSize">The size to set for the communication</param>
		/// <returns>true if size is set or false on failure</returns>
		public bool SetMailSize(string strSize)
		{
			
			try
			{
				// Like SetMessageAsSent, this updates the row identified by intID.
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand();
				objCommand.Connection = objConnection;
				// The size is stored as the given string, unchanged.
				objCommand.CommandText = "UPDATE Communication Set MailSize = @MailSize Where ID = @ID";
				AddIntParameter(objCommand,"@ID",intID);
				AddCharParameter(objCommand,"@MailSize",strSize);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				return true;
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Update the Communication FolderID. 
		/// </summary>
		/// <param name="intCommunicationID"></param>
		/// <param name="boolIsTaskTable">boolIsTaskTable</param>
		/// <param name="intChangedFolderID"></param>
		/// <returns>boolean value</returns>
		public bool UpdateFolderID(int intCommunicationID, bool boolIsTaskTable,int intChangedFolderID)	
		{
			try
			{
				// Returns true once the update runs, whether or not any row had that ID.
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand();
				objCommand.Connection = objConnection;
				// The flag chooses the table. The same ID is looked up in Task when true and in
				// Communication when false.
				if (boolIsTaskTable) objCommand.CommandText = "UPDATE Task Set FolderID = @FolderID Where ID = @ID";
				else objCommand.CommandText = "UPDATE Communication Set FolderID = @FolderID Where ID = @ID";
				AddIntParameter(objCommand,"@FolderID",intChangedFolderID);
				AddIntParameter(objCommand,"@ID",intCommunicationID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				return true;
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Update the Communication Detail FolderID. 
		/// </summary>
		/// <param name="intCommunicationID">intCommunicationID</param>
		/// <param name="intLinkID">intLinkID</param>
		/// <param name="strLinkType">strLinkType</param>
		/// <param name="intChangedFolderID">intChangedFolderID</param>
		/// <returns>boolean value</returns>
		public bool UpdateFolderIDCommDtl(int intCommunicationID, int intLinkID, string strLinkType, int intChangedFolderID)	
		{
			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand();
				objCommand.Connection = objConnection;
				
				// Every detail row matching the communication, link ID and link type gets the new
				// folder, not just one.
				objCommand.CommandText = "UPDATE CommunicationDtl Set FolderID = @FolderID Where CommID = @ID and LinkID=@LinkID and LinkType=@LinkType";
				AddIntParameter(objCommand,"@FolderID",intChangedFolderID);
				AddIntParameter(objCommand,"@ID",intCommunicationID);
				AddIntParameter(objCommand,"@LinkID",intLinkID);
				AddCharParameter(objCommand,"@LinkType", strLinkType);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				return true;
			}
			catch(Exception err) 
			{
				strErrMsg = err.ToString();
				strErrType = "System";
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}
		
		/// <summary>
		/// Save Communication Record. 
		/// </summary>
		/// <returns>int ReturnValue</returns>
		public int InsertData()
		{
			// Zero doubles as "duplicate found" below and as the failure result, so a return of 0
			// always means no row was inserted.
			int intReturnValue = 0;
			// Only incoming e-mails are checked for duplicates, through GetMessageCount on the
			// message ID, staff and direction. For all other items the count stays 0, so insertion
			// always goes ahead.
			if (strCommType == "E-Mail" && strDirection == "In") intReturnValue = GetMessageCount(strMessageID, intStaffID, strDirection);
			// An unassigned item, with AssignToID below 1, is assigned to its creator. This also
			// affects the counter logic after the insert.
			if (intAssignToID < 1) intAssignToID = intStaffID;
			if (intReturnValue == 0)
			{
				intRefID = RandomNumber.Next();
				try	
				{
					if (objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
					objConnection.Open(); 
					SqlDataReader objSQLReader = null;
					// The insert runs inside a transaction that is committed only after the new ID
					// has been read back.
					objTransaction = objConnection.BeginTransaction();
					objCommand = new SqlCommand();
					objCommand.Transaction = objTransaction;
					objCommand.Connection = objConnection;
					// The trailing SELECT @@IDENTITY runs in the same batch. It returns the new
					// row's identity as a result set, which is why ExecuteReader is used instead
					// of ExecuteNonQuery.
					objCommand.CommandText = "INSERT INTO Communication (RefID,MessageID, StaffID,CommType,Direction,StartDate,IndexYear,Published,EndDate,Priority,FromAddress, ToAddress,CCAddress,BCCAddress,Recipients,HasAttachment,PlainText,ReadFlag, AssignToReadFlag, IsNew, AssignToIsNew,Subject,DocumentFile,Body,BodyText,Attachments,CampaignID,Stage,Weighting,CallTypeID,History,SendToHistory,StatusID,AssignToID,Status, ClientID,JobID,SupplierID,Contact,MailSize,CallNumber,CallBackNumber,Interest,OtherRef,RecdByStaffID,ForWhomStaffID, TakenByStaffID,Completed,CompletedOn,CampaignValue,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn, WipID,ActivityID,CostID,Amount,Unit,RateID,RateAmount,FollowupDate,IndexOn,ArchiveFlag,IsReadReceipt,FolderID,DivNumber,Notes,IncidentNo,IncidentDescription,CallSubTypeID,Issue,TaskID,Query,Solution,Description,AddToKB,GTAUsed,DataRequested,DeveloperRequired,AddedToTaskManager)VALUES (@RefID,@MessageID,@StaffID,@CommType,@Direction,@StartDate,@IndexYear,@Published, @EndDate,@Priority,@FromAddress,@ToAddress,@CCAddress,@BCCAddress,@Recipients, @HasAttachment,@PlainText,@ReadFlag,@AssignToReadFlag,@IsNew,@AssignToIsNew,@Subject,@DocumentFile,@Body,@BodyText,@Attachments, @CampaignID,@Stage,@Weighting,@CallTypeID,@History,@SendToHistory,@StatusID,@AssignToID,@Status,@ClientID,@JobID,@SupplierID,@Contact,@MailSize,@CallNumber,@CallBackNumber, @Interest,@OtherRef,@RecdByStaffID,@ForWhomStaffID,@TakenByStaffID,@Completed,@CompletedOn,@CampaignValue,@CreatedBy, @CreatedOn,@LastChangedBy,@LastChangedOn, @WipID,@ActivityID,@CostID,@Amount,@Unit,@RateID,@RateAmount,@FollowupDate,@IndexOn,@ArchiveFlag,@IsReadReceipt,@FolderID,@DivNumber,@Notes,@IncidentNo,@IncidentDescription,@CallSubTypeID,@Issue,@TaskID,@Query,@Solution,@Description,@AddToKB,@GTAUsed,@DataRequested,@DeveloperRequired,@AddedToTaskManager) SELECT @@IDENTITY AS ID ";

					// CompletedOn is stamped with the current time only when Completed is "Yes".
					// Otherwise it is set to dtNull.
					if (strCompleted == "Yes") dtCompletedOn = DateTime.Now; else dtCompletedOn = dtNull; 
					AddCharParameter(objCommand, "@Notes", strNotes);
					AddIntParameter(objCommand, "@DivNumber", intDivNumber);
					AddIntParameter(objCommand,"@RefID",intRefID);
					AddCharParameter(objCommand,"@MessageID",GetFieldValue(strMessageID,300));
					AddIntParameter(objCommand,"@StaffID",intStaffID);
					AddCharParameter(objCommand,"@CommType",strCommType);
					AddCharParameter(objCommand,"@Direction",strDirection);
					
					// An unusable StartDate, either the blank default or outside SQL Server's
					// datetime range, is replaced with the current time. The field itself is
					// overwritten as well as the parameter.
					if(!IsValidDate(dtStartDate)) dtStartDate = DateTime.Now; //for validation
					AddDateParameter(objCommand,"@StartDate",dtStartDate);
					AddIntParameter(objCommand,"@IndexYear",intIndexYear);
					AddCharParameter(objCommand,"@Published",strPublished);
					AddDateParameter(objCommand,"@EndDate",dtEndDate);
					AddCharParameter(objCommand,"@Priority",strPriority);
					AddCharParameter(objCommand,"@FromAddress",GetFieldValue(strFromAddress,100));
					AddCharParameter(objCommand,"@ToAddress",GetFieldValue(strToAddress,2047));
					AddCharParameter(objCommand,"@CCAddress",GetFieldValue(strCCAddress,2047));
					AddCharParameter(objCommand,"@BCCAddress",GetFieldValue(strBCCAddress,2047));
					AddCharParameter(objCommand,"@Recipients",strRecipients);
					AddCharParameter(objCommand,"@HasAttachment",strHasAttachment);
					AddCharParameter(objCommand,"@PlainText",strPlainText);
					AddCharParameter(objCommand,"@ReadFlag",strReadFlag);
					AddCharParameter(objCommand,"@AssignToReadFlag",strAssignToReadFlag);
					AddCharParameter(objCommand,"@IsNew",strIsNew);
					AddCharParameter(objCommand,"@AssignToIsNew",strAssignToIsNew);
					AddCharParameter(objCommand,"@Subject",GetFieldValue(strSubject,200));
					AddCharParameter(objCommand,"@DocumentFile",GetFieldValue(strDocumentFile,100));
					AddNTextParameter(objCommand,"@Body",strBody);
					AddNTextParameter(objCommand,"@BodyText",strBodyText);
					AddNTextParameter(objCommand,"@Attachments",strAttachments);
					AddIntParameter(objCommand,"@CampaignID",intCampaignID);
					AddCharParameter(objCommand,"@Stage",GetFieldValue(strStage,20));
					AddCharParameter(objCommand,"@Weighting",GetFieldValue(strWeighting,20));
					AddIntParameter(objCommand,"@CallTypeID",intCallTypeID);
					// The boolean history flags are stored as the strings "Yes" and "No".
					if(boolHistory) AddCharParameter(objCommand, "@History", "Yes"); else AddCharParameter(objCommand, "@History", "No");
					if(boolSendToHistory) AddCharParameter(objCommand, "@SendToHistory", "Yes"); else AddCharParameter(objCommand, "@SendToHistory", "No");
					AddIntParameter(objCommand,"@StatusID",intCommStatusID);
					AddIntParameter(objCommand,"@AssignToID",intAssignToID);
					AddCharParameter(objCommand,"@Status",GetFieldValue(strStatus,10));
					AddIntParameter(objCommand,"@ClientID",intClientID);
					AddIntParameter(objCommand,"@JobID",intJobID);
					AddIntParameter(objCommand,"@SupplierID",intSupplierID);
					AddCharParameter(objCommand,"@Contact",GetFieldValue(strContact,50));
					AddCharParameter(objCommand,"@MailSize",GetFieldValue(strMailSize,30));
					AddCharParameter(objCommand,"@CallNumber",GetFieldValue(strCallNumber,2047));
					AddCharParameter(objCommand,"@CallBackNumber",GetFieldValue(strCallBackNumber,50));
					AddCharParameter(objCommand,"@Interest",GetFieldValue(strInterest,50));
					AddCharParameter(objCommand,"@OtherRef",GetFieldValue(strOtherRef,100));
					AddIntParameter(objCommand,"@RecdByStaffID",intRecdByStaffID);
					AddIntParameter(objCommand,"@ForWhomStaffID",intForWhomStaffID);
					AddIntParameter(objCommand,"@TakenByStaffID",intTakenByStaffID);
					AddCharParameter(objCommand,"@Completed",strCompleted);
					AddDateParameter(objCommand, "@CompletedOn", dtCompletedOn);
					AddFloatParameter(objCommand,"@CampaignValue",dblCampaignValue);
					AddIntParameter(objCommand,"@CreatedBy",intCreatedBy);
					AddDateParameter(objCommand,"@CreatedOn",dtCreatedOn);
					AddIntParameter(objCommand,"@LastChangedBy",intLastChangedBy);
					AddDateParameter(objCommand,"@LastChangedOn",dtLastChangedOn);					
					AddIntParameter(objCommand, "@WipID", intWIPID);
					AddIntParameter(objCommand, "@ActivityID", intActivityID);
					AddIntParameter(objCommand, "@CostID", intCostID);
					AddFloatParameter(objCommand, "@Amount", dblAmount);
					AddFloatParameter(objCommand, "@Unit", dblUnit);
					AddIntParameter(objCommand, "@RateID", intRateID);
					AddFloatParameter(objCommand, "@RateAmount", dblRateAmount);
					AddDateParameter(objCommand,"@FollowupDate",dtFollowupDate);
					AddCharParameter(objCommand,"@IndexOn",strIndexOn);
					AddCharParameter(objCommand, "@ArchiveFlag", strArchiveFlag);
					AddCharParameter(objCommand, "@IsReadReceipt", strIsReadReceipt);
					AddIntParameter(objCommand, "@FolderID", intFolderID);
					AddCharParameter(objCommand, "@IncidentNo", strIncidentNo);
					AddCharParameter(objCommand, "@IncidentDescription", strIncidentDescription);
					AddIntParameter(objCommand, "@CallSubTypeID", intCallSubTypeID);
					AddCharParameter(objCommand, "@Issue", strIssue);
					AddCharParameter(objCommand, "@TaskID", strTaskID);
					AddCharParameter(objCommand, "@Query", strQuery);
					AddCharParameter(objCommand, "@Solution", strSolution);
					AddCharParameter(objCommand, "@Description", strDescription);
					AddCharParameter(objCommand, "@AddToKB", strAddToKB);
					AddCharParameter(objCommand, "@GTAUsed", strGTAUsed);
					AddCharParameter(objCommand, "@DataRequested", strDataRequested);
					AddCharParameter(objCommand, "@DeveloperRequired", strDeveloperRequired);
					AddCharParameter(objCommand, "@AddedToTaskManager", strAddedToTaskManager);
				
					objSQLReader = objCommand.ExecuteReader();
					// intID is set from the returned identity, so later calls such as
					// SetMessageAsSent act on this new row.
					if(objSQLReader.Read())	intID = Convert.ToInt32(objSQLReader["ID"]);
					objSQLReader.Close();
					objCommand.Parameters.Clear();
					
					// The counter updates below run after the commit and outside the transaction.
					// A failure in them does not undo the insert.
					objTransaction.Commit();
					objCommand.Dispose();

					// The new-mail counter is raised only for incoming e-mails marked as new.
					if(strCommType == "E-Mail" && strDirection == "In" && strIsNew == "Yes") IncNewMailCount(intStaffID);
					if (strCommType != "E-Mail")
					{
						// Non-e-mail items raise the assignee's counter for that type only when
						// someone other than the creator is assigned. Self-assigned items are not
						// counted.
						if (!((intStaffID == intAssignToID)))
						{
		                        IncNewCommCount(intAssignToID, strCommType);
						}
					}
					return intID;
				}
				catch(Exception err) 
				{
					strErrMsg = err.ToString();
					strErrType = "System";
					// After Commit, SqlTransaction.Connection becomes null. This check therefore
					// skips the rollback when the error happens after the commit, for example in
					// the counter updates. The method still returns 0 even though the row was
					// saved.
					if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
					if (objCommand != null) objCommand.Dispose();
					return 0;
				}
			}
			else 
			{
				// A duplicate incoming e-mail is reported as a validation error rather than a
				// system error.
				strErrMsg = "Communication already Exists";
				strErrType = "Validation";
				return 0;
			}
		}
		
		/// <summary>
		/// Check whether the DateTime is the blank default date (1/1/0001), which SQL Server cannot store. 
		/// </summary>
		/// <param name="dt"></param>
		/// <returns></returns>
		private bool IsBlankDate (DateTime dt)
		{
			// Only the date part is compared, so 1/1/0001 is treated as blank at any time of day.
			if(dt.Year == 1 && dt.Month == 1 && dt.Day == 1)
			{
				return true;	
			}
			else return false;
		}
		
		/// <summary>
		/// Validate management date.
		/// </summary>
		/// <param name="dtGeneral"></param>
		/// <returns></returns>
		private bool IsValidDate (DateTime dtGeneral) 
		{
			try
			{
				// The blank default date is rejected first, before the range checks.
				if(IsBlankDate(dtGeneral)) return false; 
				// 1753 to 9999 is the range of SQL Server's datetime type, so earlier dates would
				// be refused by the database.
				if(dtGeneral.Date.Year < 1753 || dtGeneral.Date.Year > 9999)	
				{
					return false;
				}
				if(dtGeneral.Date.Month < 1 || dtGeneral.Date.Month > 12)
				{
						return false;
				}
				if(dtGeneral.Date.Day < 1 || dtGeneral.Date.Day > 31)
				{
						return false;
				}
			}
			catch 
			{
				// Any exception raised during the checks counts as an invalid date.
				return false;
			}
			return true;
		}	
		#endregion
	}
}
