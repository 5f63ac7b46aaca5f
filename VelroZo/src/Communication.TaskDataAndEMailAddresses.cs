/*
 * Data access for communications records on the partial Communication class. It turns a named
 * filter into a WHERE fragment, loads a task's type, description and notes into the message
 * fields, and builds a combined, sorted e-mail address list. It also deletes a communication,
 * reads a staff member's private-mail setting, looks up the ID of the 'Private' comm type, and
 * writes every communication field back in a transaction. All methods share the class's
 * connection, command, reader and SQL fields. Each one closes the connection if it is open before
 * using it. Errors are stored in strErrMsg and strErrType instead of being thrown, except non-SQL
 * errors while filling the address list.
 */
namespace VelroZo
{
	using System;
	using System.Data;
	using System.Data.SqlClient;

	public partial class Communication
	{		 

		/// <summary>
		/// Maps a filter label to a bracketed SQL condition that uses the aliases C and S, so the
		/// result only works inside a query that binds both aliases. Matching is exact and
		/// case-sensitive. Only the ID argument that the chosen label needs is used; the others are
		/// ignored.
		/// </summary>
		private string ConvertIntoSQL(string strFunctionName,int intStfID, int intOfficeID, int intDeptID)
		{

			string res="";

			switch(strFunctionName)
			{

				// The seven "All ..." labels filter on communication type alone, with no staff,
				// office or department condition.
				case "All Phone":
							res = "(C.CommType = 'Phone')";
							break;

				case "All Fax":
							res = "(C.CommType = 'Fax')";

							break;

				case "All E-Mail":
							res = "(C.CommType = 'E-Mail')";

							break;

				case "All Document":
							res = "(C.CommType = 'Document')";

							break;

				case "All Memo":
							res = "(C.CommType = 'Memo')";

							break;
				case "All SMS":
					res = "(C.CommType = 'SMS')";

					break;

				// The stored type value is 'Scanned-Doc', not the label text, in every
				// scanned-document case below.
				case "All Scanned Documents":
							res = "(C.CommType = 'Scanned-Doc')";


							break;

				// The ID is joined into the text as a number. For example, "All Fax in my Office"
				// with intOfficeID 3 gives "(S.OfficeID = 3 and C.CommType = 'Fax')".
				case "All Phone in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'Phone')";

						break;		

				case "All Fax in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'Fax')";

						break;

				case "All E-Mail in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'E-Mail')";

						break;

				case "All Document in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'Document')";

						break;

				case "All Memo in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'Memo')";

						break;

				case "All SMS in my Office":
					res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'SMS')";

					break;

				case "All Scanned Documents in my Office":
						res = "(S.OfficeID = " + intOfficeID + " and C.CommType = 'Scanned-Doc')";


						break;
			
				// Matches rows whose S row is the user or has the user as partner. With intStfID
				// 12 and Phone this gives "((S.ID = 12 or S.PartnerID = 12) and C.CommType =
				// 'Phone')".
				case "All Phone where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'Phone')";

						break;		
			
				case "All Fax where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'Fax')";

						break;
			
				case "All E-Mail where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'E-Mail')";

						break;
			
				case "All Document where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'Document')";

						break;
			
				case "All Memo where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'Memo')";

						break;
				case "All SMS where I am the Partner":
					res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'SMS')";

					break;
			
				case "All Scanned Documents where I am the Partner":
						res = "((S.ID = " + intStfID + " or S.PartnerID = " + intStfID + ") and C.CommType = 'Scanned-Doc')";


						break;

				// Department filters work the same way as the office filters but use S.DeptID and
				// intDeptID.
				case "All Phone in my Department":
						res = "(S.DeptID = " + intDeptID + " and C.CommType = 'Phone')";

						break;
		
				case "All Fax in my Department":
						res = "(S.DeptID = " + intDeptID + " and C.CommType = 'Fax')";

						break;
			
				case "All E-Mail in my Department":
						res = "(S.DeptID = " + intDeptID + " and C.CommType = 'E-Mail')";

						break;
			
				case "All Document in my Department":
						res = "(S.DeptID = " + intDeptID + " and C.CommType = 'Document')";

						break;
			
				case "All Memo in my Department":
						res = "(S.DeptID = " + intDeptID + " and C.CommType = 'Memo')";

						break;
			
				case "All SMS in my Department":
					res = "(S.DeptID = " + intDeptID + " and C.CommType = 'SMS')";

					break;
				case "All Scanned Documents in my Department":
				res = "(S.DeptID = " + intDeptID + " and C.CommType = 'Scanned-Doc')";


						break;
			
				// Same shape as the partner filters, but it checks S.ManagerID, so it covers the
				// user's own rows and those of staff who have the user as manager.
				case "All Phone where I am the Manager":
						res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'Phone')";

						break;
		
				case "All Fax where I am the Manager":
						res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'Fax')";

						break;
			
				case "All E-Mail where I am the Manager":
						res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'E-Mail')";

						break;
			
				case "All Document where I am the Manager":
						res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'Document')";

						break;
			
				case "All Memo where I am the Manager":
						res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'Memo')";

						break;
			
				case "All SMS where I am the Manager":
					res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'SMS')";

					break;
				case "All Scanned Documents where I am the Manager":
				res = "((S.ID = " + intStfID + " or S.ManagerID = " + intStfID + ") and C.CommType = 'Scanned-Doc')";

						break;

				// Unlike the other groups, these conditions test the communication row itself and
				// match when the user is its StaffID or its AssignToID.
				case "Just My Phone":
						res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'Phone')";

						break;		

				case "Just My Fax":
						res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'Fax')";

						break;

				case "Just My E-Mail":
						res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'E-Mail')";

						break;

				case "Just My Document":
						res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'Document')";

						break;

				case "Just My Memo":
						res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'Memo')";

						break;
				case "Just My SMS":
					res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'SMS')";

					break;
				case "Just My Scanned Documents":
				res = "((C.StaffID = " + intStfID + " or C.AssignToID = " + intStfID + ") and C.CommType = 'Scanned-Doc')";

						break;

				// Any unknown label, and a null label (a null string matches no case), yields an
				// empty string, which adds no condition.
				default:
						res = "";
						break;
			}

			return res;

		}

		/// <summary>
		/// Loads one Task row by its ID through a parameterized query and copies TaskType, TaskDesc
		/// and TaskNotes, trimmed, into strCommType, strSubject and strBody. It returns true
		/// whenever the query runs, even if no row matches; in that case the three fields keep
		/// their earlier values.
		/// </summary>
		public bool FetchTaskData(int intTaskID)
		{

			strSQL = "SELECT TaskType, TaskDesc, TaskNotes from Task Where ID = @ID";

			try{

				// Closing first makes sure Open is not called on a connection that is already
				// open, because Open would throw in that state.
				if (objConnection.State == ConnectionState.Open) objConnection.Close();

				objConnection.Open();

				objCommand = new SqlCommand(strSQL,objConnection);        
				AddIntParameter(objCommand,"@ID",intTaskID);

				objReader = objCommand.ExecuteReader();

				if(objReader.Read())
				{
					strCommType 				= objReader["TaskType"].ToString().Trim();
					strSubject					= objReader["TaskDesc"].ToString().Trim();
					strBody 				= objReader["TaskNotes"].ToString().Trim();

					objReader.Close();
				}
						
				objReader.Close();		
				objCommand.Dispose();		
									
				return true;		

			}
			catch(Exception ex)
			{
				// The full exception text, stack included, is kept for the caller; the method
				// returns false instead of throwing.
				strErrMsg= ex.ToString();
				strErrType="System";
				return false;		
			}

	
		}
		/// <summary>
		/// Turns null into an empty string, then trims and cuts the text to at most intLength
		/// characters. For example, "  abcdef " with a length of 4 gives "abcd", and a text no
		/// longer than intLength is returned trimmed but otherwise unchanged.
		/// </summary>
		private string GetFieldValue(string strUnInitValue, int intLength)
		{
			string strRetValue="";

			if(strUnInitValue!=null)
			{
				strRetValue = strUnInitValue.Trim();
				if(strRetValue.Length > intLength)
					strRetValue = strRetValue.Substring(0,intLength);

			}

			return strRetValue;
		}
  
		public DataSet FetchEMailAddresses()
		{	
			// On a SqlException this DataSet is returned with no tables, so callers should check
			// Tables.Count before using Tables[0].
			DataSet myDataSet = new DataSet();

			// Builds one address list from many SELECTs joined by UNION, each repeated for Email1
			// and Email2. Column names come from the first SELECT, so every address, including an
			// Email2 value and a group name, lands in the column Email1. UNION also removes rows
			// that are exact duplicates. Staff rows carry ID 0. MailSettings rows have a blank
			// TableName. EmailGroup rows put GroupName in both Name and the address column. Job
			// addresses equal to the client's Email1 or Email2 are left out, with ISNULL treating
			// a missing client address as ''. Contact rows carry the parent client's or supplier's
			// name in AssociatedWith.
			strSQL = "SELECT DISTINCT ' ' as Title,N.Name, N.Email1,0 as ID,'Staff' as TableName,' ' as AssociatedWith,' ' as Type "
					  +"FROM Staff N "
					  +" Where N.Email1 <> '' "
					  + " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Client' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Client C "
					  +" inner join Name N on C.NameID = N.ID"
					+ "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT CN.Title as Title,CN.Name +' (' +J.Name+') ' as Name, J.Email1,J.ID,'Job' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Job J "
					  +" inner join Client Cl on J.ClientID = Cl.ID"
					  +" inner join Name CN on Cl.NameID = CN.ID"
					  + "	Where J.Email1 <> '' and J.Email1 <> ISNULL(Cl.Email1,'') and J.Email1 <> ISNULL(Cl.Email2,'') "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Supplier' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Supplier C "
					  +" inner join Name N on C.NameID=N.ID"
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Contact' as TableName,AN.Name as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Client CL on CL.ID=C.REFID And C.Type='Client' inner join Name AN on CL.NameID=AN.ID "
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Contact' as TableName,AN.Name as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Supplier CL on CL.ID=C.REFID And C.Type='Supplier' inner join Name AN on CL.NameID=AN.ID "
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Contact' as TableName,' ' as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Staff CL on CL.ID=C.REFID And C.Type='Staff' "
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email1,C.ID,'Contact' as TableName,' ' as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Job CL on CL.ID=C.REFID And C.Type='Job' "
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT ' ' as Title,C.Description as Name, C.Email1,C.ID,'Office' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Office C "
					  + "	Where C.Email1 <> '' "
					+ " union "
					+ "	SELECT DISTINCT ' ' as Title,N.Name, N.Email2,0 as ID,'Staff' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "FROM Staff N "
					  +" Where N.Email2 <> '' "
					  + " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Client' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Client C "
					  +" inner join Name N on C.NameID = N.ID"
					+ "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT CN.Title,CN.Name +' (' +J.Name+') ' as Name, J.Email2,J.ID,'Job' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Job J "
					  +" inner join Client Cl on J.ClientID = Cl.ID"
					  +" inner join Name CN on Cl.NameID = CN.ID"
					  + "	Where J.Email2 <> '' and J.Email2 <> ISNULL(Cl.Email1,'') and J.Email2 <> ISNULL(Cl.Email2,'') "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Supplier' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Supplier C "
					  +" inner join Name N on C.NameID=N.ID"
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Contact' as TableName,AN.Name as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Client CL on CL.ID=C.REFID And C.Type='Client' inner join Name AN on CL.NameID=AN.ID "
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Contact' as TableName,AN.Name as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Supplier CL on CL.ID=C.REFID And C.Type='Supplier' inner join Name AN on CL.NameID=AN.ID "
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Contact' as TableName,' ' as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Staff CL on CL.ID=C.REFID And C.Type='Staff' "
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT N.Title as Title,N.Name, C.Email2,C.ID,'Contact' as TableName,' ' as AssociatedWith,C.Type as Type "
					+ "	FROM Contact C "
					  +" inner join Name N on C.NameID=N.ID "
					  +" inner join Job CL on CL.ID=C.REFID And C.Type='Job' "
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "	SELECT DISTINCT ' ' as Title,C.Description as Name, C.Email2,C.ID,'Office' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM Office C "
					  + "	Where C.Email2 <> '' "
					+ " union "
					+ "		SELECT DISTINCT ' ' as Title,S.Name, M.EMail,0 as ID,' ' as TableName,' ' as AssociatedWith,' ' as Type "
					+ "	FROM MailSettings M "
					+ "	inner join Staff S on M.StaffID=S.ID "
					+ " Where M.EMail <> ''  " 
					 + " union"
					 +" SELECT DISTINCT ' ' as Title,N.GroupName as Name,N.GroupName as Name,N.ID,'EmailGroup' as TableName,' ' as AssociatedWith,' ' as Type "
	            +"	FROM EmailGroup N"
					+" ORDER BY N.Name ";


			try
			{
				SqlDataAdapter myAdapter = new SqlDataAdapter();

				// The connection is left closed so that Fill opens it for the query and closes it
				// again afterwards.
				if (objConnection.State != ConnectionState.Closed) 
					objConnection.Close(); 

				myAdapter.SelectCommand = new SqlCommand(strSQL,objConnection);

				// Only SqlException is caught below, so any other error thrown while filling or
				// sorting reaches the caller.
				myAdapter.Fill(myDataSet);

				// Setting Sort on the first table's DefaultView orders the rows seen through that
				// view by Name, in addition to the ORDER BY in the SQL.
				myAdapter.Dispose();
  
				//change the default view
				myDataSet.Tables[0].DefaultView.Sort = "Name";

			}
			catch (SqlException SQLErr) 
			{
				strErrMsg = SQLErr.Message.ToString();
				strErrType="System";		
			}

			return myDataSet;
		}

		/// <summary>
		/// Deletes the Communication row whose ID equals the class field intID, so intID must be
		/// set before the call. It returns true even when no row matched, because the affected-row
		/// count is not checked.
		/// </summary>
		public bool DeleteSentIndividualMail()
		{

			try
			{
				if (objConnection.State == ConnectionState.Open) 
                    objConnection.Close(); 
  
				objConnection.Open();

					
				objCommand  = new SqlCommand();        
				objCommand.Connection = objConnection;
				objCommand.CommandText = "DELETE FROM Communication WHERE ID = @ID ";
				AddIntParameter(objCommand,"@ID",intID);	
				objCommand.ExecuteNonQuery();
				// Clearing the parameters before disposal releases the @ID parameter from the
				// command.
				objCommand.Parameters.Clear();
				objCommand.Dispose();

				return true;		

			}
			catch(Exception ex)
			{
				strErrMsg= ex.ToString();
				strErrType="System";
				// The command is disposed on failure too, before false is returned.
				if(objCommand != null)
					objCommand.Dispose();
				return false;		
			}
		}

		
		/// <summary>
		/// Returns the trimmed SetEMailasPrivate value of the Staff row with the given ID. It
		/// returns an empty string when no row exists or the query fails; on failure strErrMsg and
		/// strErrType are set.
		/// </summary>
		public string SetEMailasPrivate(int intStaffID)
		{
			string strRetValue="";

			// The ID is an int, so joining it into the text can only add digits or a minus sign.
			strSQL = "SELECT SetEMailasPrivate from Staff where ID="+intStaffID;

			try{

				if (objConnection.State == ConnectionState.Open) 
					objConnection.Close();
      
				objConnection.Open();

				objCommand = new SqlCommand(strSQL,objConnection);        

				objReader = objCommand.ExecuteReader();

				if(objReader.Read())
					strRetValue = objReader["SetEMailasPrivate"].ToString().Trim();
						
				objReader.Close();		
				objCommand.Dispose();		
									
			}
			catch(Exception ex)
			{
				strErrMsg= ex.ToString();
				strErrType="System";			
			}

			return strRetValue;
		}


		/// <summary>
		/// Finds the ID of the CommType row whose Description is 'Private'. It returns 0 when there
		/// is no such row or when an error occurs, so callers cannot tell those two cases apart
		/// from the result alone.
		/// </summary>
		public  int PrivateID()
		{
			int intretValue=0;
			string strCommTypes = "Private";

			strSQL = "SELECT ID FROM CommType WHERE Description = '"+strCommTypes+"'";

			try{

				if (objConnection.State == ConnectionState.Open) objConnection.Close();

				objConnection.Open();

				objCommand = new SqlCommand(strSQL,objConnection);        

				objReader = objCommand.ExecuteReader();

				// Only the first row is read; if several rows share the description, the others
				// are ignored.
				if(objReader.Read())
					intretValue = Convert.ToInt32(objReader["ID"].ToString());
						
				objReader.Close();		
				objCommand.Dispose();		
									
			}
			catch(Exception ex)
			{
				strErrMsg= ex.ToString();
				strErrType="System";			
			}

			return intretValue;
		}

		/// <summary>
		/// Writes every communication field of the class back to the Communication row identified
		/// by intID. It runs one parameterized UPDATE inside a transaction and returns true once
		/// that transaction commits.
		/// </summary>
		public bool UpdateData_PhnAndMail(int UserID)
		{

			// A missing assignee (0 or negative) defaults to the owning staff member. This changes
			// the field itself, so the new value stays after the call.
			if(intAssignToID<1)
				intAssignToID=intStaffID;

			try
			{
				if (objConnection.State == ConnectionState.Open) 
                    objConnection.Close(); 
  
				objConnection.Open();

				// The command must be tied to the transaction before it runs; SqlClient rejects a
				// command without it while the connection has a pending transaction.
				objTransaction = objConnection.BeginTransaction();        
				objCommand  = new SqlCommand();        
				objCommand.Transaction = objTransaction;        
				objCommand.Connection = objConnection;

				objCommand.CommandText = "UPDATE Communication "
					+" Set RefID = @RefID, MessageID = @MessageID, StaffID = @StaffID, CommType = @CommType, Direction = @Direction, StartDate = @StartDate, IndexYear = @IndexYear, Published = @Published, EndDate = @EndDate, Priority = @Priority, FromAddress = @FromAddress, ToAddress = @ToAddress, CCAddress = @CCAddress, BCCAddress = @BCCAddress, HasAttachment = @HasAttachment, PlainText = @PlainText, ReadFlag = @ReadFlag, AssignToReadFlag = @AssignToReadFlag, IsNew = @IsNew, AssignToIsNew = @AssignToIsNew, Subject = @Subject, DocumentFile = @DocumentFile, Body = @Body, BodyText = @BodyText, Attachments = @Attachments, CampaignID = @CampaignID, Stage = @Stage, Weighting = @Weighting, CallTypeID = @CallTypeID, SendToHistory = @SendToHistory, StatusID = @StatusID, AssignToID = @AssignToID, Status = @Status, ClientID = @ClientID, JobID = @JobID, SupplierID = @SupplierID, Contact = @Contact, MailSize = @MailSize, CallNumber = @CallNumber, CallBackNumber = @CallBackNumber, Interest = @Interest, OtherRef = @OtherRef, RecdByStaffID = @RecdByStaffID, ForWhomStaffID = @ForWhomStaffID, TakenByStaffID = @TakenByStaffID, Completed = @Completed, CompletedOn = @CompletedOn, LastChangedBy = @LastChangedBy, CampaignValue = @CampaignValue, LastChangedOn = @LastChangedOn, WipID=@WipID,ActivityID=@ActivityID,CostID=@CostID,Amount=@Amount,Unit=@Unit,RateID=@RateID,RateAmount=@RateAmount, FollowupDate = @FollowupDate,IndexOn=@IndexOn,ArchiveFlag=@ArchiveFlag,Recipients=@Recipients,FolderID=@FolderID,Notes=@Notes,IncidentNo=@IncidentNo,IncidentDescription=@IncidentDescription,CallSubTypeID=@CallSubTypeID,Issue=@Issue,TaskID=@TaskID,Query=@Query,Solution=@Solution,Description=@Description,AddToKB=@AddToKB,GTAUsed=@GTAUsed,DataRequested=@DataRequested,DeveloperRequired=@DeveloperRequired,AddedToTaskManager=@AddedToTaskManager Where ID = @ID";
					
				// Completion date rule: when strCompleted is "Yes" and dtCompletedOn still equals
				// dtNull, the current time is stamped; an existing date is kept. Any other value
				// of strCompleted resets the date to dtNull.
				if(strCompleted == "Yes")
				{
					if(dtCompletedOn == dtNull)
						dtCompletedOn = DateTime.Now;
				}
				else
					dtCompletedOn = dtNull;

				AddCharParameter(objCommand,"Notes",strNotes);
				AddIntParameter(objCommand,"@ID",intID);	
				AddIntParameter(objCommand,"@RefID",intRefID);

				// Text fields go through GetFieldValue with a fixed maximum, such as 300 for
				// MessageID, 2047 for the address lists and 10 for Status. Longer input is cut
				// silently rather than rejected.
				AddCharParameter(objCommand,"@MessageID",GetFieldValue(strMessageID,300));

				AddIntParameter(objCommand,"@StaffID",intStaffID);
				AddCharParameter(objCommand,"@CommType",strCommType);

				AddCharParameter(objCommand,"@Direction",strDirection);	
				AddDateParameter(objCommand,"@StartDate",dtStartDate);

				AddIntParameter(objCommand,"@IndexYear",intIndexYear);		
				AddCharParameter(objCommand,"@Published",strPublished);

				AddDateParameter(objCommand,"@EndDate",dtEndDate);		
				AddCharParameter(objCommand,"@Priority",strPriority);

				AddCharParameter(objCommand,"@FromAddress",GetFieldValue(strFromAddress,100));		
				AddCharParameter(objCommand,"@ToAddress",GetFieldValue(strToAddress,2047));

				AddCharParameter(objCommand,"@CCAddress",GetFieldValue(strCCAddress,2047));
		
				AddCharParameter(objCommand,"@BCCAddress",GetFieldValue(strBCCAddress,2047));		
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
				
				// The boolean flag is stored as the text "Yes" or "No".
				if(boolSendToHistory)
					AddCharParameter(objCommand,"@SendToHistory","Yes");
				else
					AddCharParameter(objCommand,"@SendToHistory","No");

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
				AddDateParameter(objCommand,"@CompletedOn",dtCompletedOn);

				AddIntParameter(objCommand,"@LastChangedBy",intLastChangedBy);
				AddFloatParameter(objCommand,"@CampaignValue",dblCampaignValue);
				AddDateParameter(objCommand,"@LastChangedOn",dtLastChangedOn);		

				AddIntParameter(objCommand,"@WipID",intWIPID);				
				AddIntParameter(objCommand,"@ActivityID",intActivityID);
				AddIntParameter(objCommand,"@CostID",intCostID);
				AddFloatParameter(objCommand,"@Amount",dblAmount);
				AddFloatParameter(objCommand,"@Unit",dblUnit);
				AddIntParameter(objCommand,"@RateID",intRateID);				
				AddFloatParameter(objCommand,"@RateAmount",dblRateAmount);

				AddDateParameter(objCommand,"@FollowupDate",dtFollowupDate);				
				AddCharParameter(objCommand,"@IndexOn",strIndexOn);

				AddCharParameter(objCommand,"@ArchiveFlag",strArchiveFlag);				
				AddCharParameter(objCommand,"@Recipients",strRecipients);

				AddIntParameter(objCommand,"@FolderID",intFolderID);
				AddCharParameter(objCommand,"@IncidentNo",strIncidentNo);

				AddCharParameter(objCommand,"@IncidentDescription",strIncidentDescription);
				AddIntParameter(objCommand,"@CallSubTypeID",intCallSubTypeID);

				AddCharParameter(objCommand,"@Issue",strIssue);				
				AddCharParameter(objCommand,"@TaskID",strTaskID);

				AddCharParameter(objCommand,"@Query",strQuery);				
				AddCharParameter(objCommand,"@Solution",strSolution);

				AddCharParameter(objCommand,"@Description",strDescription);				
				AddCharParameter(objCommand,"@AddToKB",strAddToKB);

				AddCharParameter(objCommand,"@GTAUsed",strGTAUsed);				
				AddCharParameter(objCommand,"@DataRequested",strDataRequested);

				AddCharParameter(objCommand,"@DeveloperRequired",strDeveloperRequired);			
				AddCharParameter(objCommand,"@AddedToTaskManager",strAddedToTaskManager);

				// The order is execute, clear the parameters, then commit. If the update throws,
				// the commit is skipped and the catch block rolls back.
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();

				return true;		

			}
			catch(Exception ex)
			{
				strErrMsg= ex.ToString();
				strErrType="System";
				// A committed or rolled-back SqlTransaction reports a null Connection, so this
				// check only rolls back a transaction that is still pending.
				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();
				return false;		
			}
		}
	}
}
