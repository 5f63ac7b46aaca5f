/*
 * Saves, deletes and looks up Communication rows and related Client, Supplier, Task and
 * MailSignature data in SQL Server. It uses a connection, command, transaction and reader held in
 * fields of the partial class. Write methods close the shared connection if it is open, reopen it,
 * and run parameterized statements in a new transaction that is committed before returning true.
 * On an exception they store the text in strErrMsg, set strErrType to "System", roll back and
 * return false. Lookups reopen the connection the same way without a transaction and return a
 * default (0, 1 or an empty string) when no row is read or the query throws. Several methods read
 * or overwrite instance fields such as intID, intClientID, intSupplierID, strClientName and
 * strSupplierName, so those fields must be set before the call and may change after it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace VelroZo
{
	public partial class Communication
	{
		/// <summary>
		/// Writes every listed column of the row whose ID equals the intID field, taking each value
		/// from the matching instance field, in one transaction. An intID that matches no row
		/// updates nothing, yet the method still returns true because ExecuteNonQuery does not
		/// throw for zero affected rows.
		/// </summary>
		public bool UpdateData()
		{
			// With no assignee set (0 or negative), the record is assigned to its owning staff
			// member, so AssignToID is not stored below 1.
			if(intAssignToID < 1)
				intAssignToID = intStaffID;

			try
			{
				// SqlConnection.Open throws if the connection is already open, so it is closed
				// first; any reader or transaction still using it is ended by this.
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				// The command must carry the transaction, because SqlClient refuses to run a
				// command on a connection that has a pending local transaction unless the command
				// is enlisted in it.
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;


				objCommand.CommandText = "UPDATE Communication Set RefID = @RefID, MessageID = @MessageID, "+
					"StaffID = @StaffID, CommType = @CommType, Direction = @Direction, " +
					"StartDate = @StartDate, IndexYear = @IndexYear, Published = @Published, EndDate = @EndDate, " +
					"Priority = @Priority, " +
					"FromAddress = @FromAddress, ToAddress = @ToAddress, CCAddress = @CCAddress, " +
					"BCCAddress = @BCCAddress, HasAttachment = @HasAttachment, PlainText = @PlainText, " +
					"ReadFlag = @ReadFlag, AssignToReadFlag = @AssignToReadFlag, IsNew = @IsNew, " +
					"AssignToIsNew = @AssignToIsNew, Subject = @Subject, DocumentFile = @DocumentFile, " +
					"Body = @Body, BodyText = @BodyText, Attachments = @Attachments, CampaignID = @CampaignID, Stage = @Stage, " +
					"Weighting = @Weighting, CallTypeID = @CallTypeID, History = @History, " +
					"SendToHistory = @SendToHistory, StatusID = @StatusID, AssignToID = @AssignToID, " +
					"Status = @Status, ClientID = @ClientID, JobID = @JobID, SupplierID = @SupplierID, " +
					"Contact = @Contact, MailSize = @MailSize, " +
					"CallNumber = @CallNumber, CallBackNumber = @CallBackNumber, Interest = @Interest, " +
					"OtherRef = @OtherRef, RecdByStaffID = @RecdByStaffID, ForWhomStaffID = @ForWhomStaffID, " +
					"TakenByStaffID = @TakenByStaffID, Completed = @Completed, CompletedOn = @CompletedOn, " +
					"LastChangedBy = @LastChangedBy, CampaignValue = @CampaignValue, LastChangedOn = @LastChangedOn, " +
					"WipID=@WipID,ActivityID=@ActivityID,CostID=@CostID,Amount=@Amount,Unit=@Unit,RateID=@RateID,RateAmount=@RateAmount,"+
                    " FollowupDate = @FollowupDate,IndexOn=@IndexOn,ArchiveFlag=@ArchiveFlag,Recipients=@Recipients,IsReadReceipt=@IsReadReceipt,FolderID=@FolderID,Notes=@Notes" +
					" Where ID = @ID";
				// Completion stamp: when strCompleted is "Yes" and no date is held yet, the
				// current time is used, and a date already set is kept on later saves. Any other
				// value, such as "No", resets dtCompletedOn to dtNull, so reopening a completed
				// item clears its completion date.
				if(strCompleted == "Yes")
				{
					if(dtCompletedOn == dtNull)
						dtCompletedOn = DateTime.Now;
				}
				else
					dtCompletedOn = dtNull;

				// Parameters are matched by name, so the order in which they are added does not
				// have to follow the SET list.
				AddCharParameter(objCommand,"Notes",strNotes);

				AddIntParameter(objCommand,"@ID",intID);
				AddIntParameter(objCommand,"@RefID",intRefID);
				// Fixed-size text columns pass through GetFieldValue with a number for each
				// column, for example 300 for MessageID and 2047 for the address lists. Body,
				// BodyText and Attachments go through AddNTextParameter instead.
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
				// The two boolean fields are stored as the text "Yes" or "No".
				if(boolHistory)
					AddCharParameter(objCommand,"@History","Yes");
				else
					AddCharParameter(objCommand,"@History","No");
				if(boolSendToHistory)
					AddCharParameter(objCommand,"@SendToHistory","Yes");
				else
					AddCharParameter(objCommand,"@SendToHistory","No");
				// The StatusID column is filled from intCommStatusID, not from a field named after
				// the column.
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
				AddCharParameter(objCommand,"@IsReadReceipt",strIsReadReceipt);
				AddIntParameter(objCommand,"@FolderID",intFolderID);
				objCommand.ExecuteNonQuery();

				// Parameters are cleared so the shared command field holds none if it is reused
				// before it is replaced.
				objCommand.Parameters.Clear();

				// Committing and then disposing the command leaves the connection open; the next
				// call on this object closes and reopens it.
				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception e1)
			{
				// The full exception text, including the stack trace, is kept for the caller to
				// show or log.
				strErrMsg = e1.ToString();
				strErrType = "System";

				// Rollback runs only while the transaction is still bound to a connection. After a
				// commit, or when objTransaction still holds a finished transaction from an
				// earlier call because Open failed, Connection is null and Rollback would throw.
				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}

		/// <summary>
		/// Updates only the Body column from strBody, for the row whose ID is passed in, not the
		/// intID field. Every other column is left unchanged.
		/// </summary>
		public bool UpdateData(int intID)
		{
			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;


				objCommand.CommandText = "UPDATE Communication Set Body = @Body"+
										" Where ID = @ID";
				AddIntParameter(objCommand,"@ID",intID);
				AddNTextParameter(objCommand,"@Body",strBody);
				objCommand.ExecuteNonQuery();

				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";

				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}

		/// <summary>
		/// Marks the reminder of row intID as shown and clears its snooze. ReminderShown becomes
		/// "Yes", SnoozeDateTime is set to an empty string literal, and SnoozeStatus becomes 'No'.
		/// </summary>
		public bool UpdateStatus(int intID)
		{
			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;


				objCommand.CommandText = "UPDATE Communication Set ReminderShown =@ReminderShown ,SnoozeDateTime ='',SnoozeStatus = 'No' "+
										" Where ID = @ID";
				AddIntParameter(objCommand,"@ID",intID);
				AddNTextParameter(objCommand,"@ReminderShown","Yes");
				objCommand.ExecuteNonQuery();

				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";

				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}
		/// <summary>
		/// Writes the trimmed strIncidentDescription field to every Communication row whose
		/// IncidentNo equals the trimmed argument, so several rows can change at once. A null
		/// argument or description throws inside the try and makes the method return false.
		/// </summary>
		public bool UpdateIncidentDesc(string Incident)
		{
			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;


				objCommand.CommandText = "UPDATE Communication Set IncidentDescription =@IncidentDescription Where IncidentNo = @IncidentNo";
				AddCharParameter(objCommand,"@IncidentNo",Incident.Trim());

				AddCharParameter(objCommand,"@IncidentDescription",strIncidentDescription.Trim());
													 
				objCommand.ExecuteNonQuery();

				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";

				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}

		/// <summary>
		/// Deletes the communication held in intID, or only its link to one record when the
		/// communication came from a mail merge. strIDType names the kind of linked record and
		/// intLinkID its ID.
		/// </summary>
		public bool DeleteData(string strIDType, int intLinkID)
		{
			// Decides which delete runs below. It stays false for "Staff" links, so deleting from
			// a staff member always removes the whole communication.
			bool boolMailMergeRecord = false;
			string strLinkType;

			// The client type is stored in CommunicationDtl under the combined label, so "Client"
			// is mapped to it before querying and deleting.
			if(strIDType == "Client")
				strLinkType = "Client/Prospects/Contacts";
			else
				strLinkType = strIDType;

			// check for mail merge before delete record
			if(strLinkType != "Staff")
				boolMailMergeRecord = IsFromMailMarge(intID,strLinkType,intLinkID);


			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				// For a mail-merge record only the single detail row tying this communication to
				// the given link is removed, and the Communication row stays for its other
				// recipients. Example: strIDType "Client" and intLinkID 42 delete the
				// CommunicationDtl row with LinkType 'Client/Prospects/Contacts', LinkID 42 and
				// CommID intID.
				if(boolMailMergeRecord)
				{
					objCommand.CommandText = "DELETE FROM CommunicationDtl WHERE LinkType = @LinkType" +
						" AND LinkID = " + intLinkID.ToString() + " AND CommID = @ID";
					AddCharParameter(objCommand,"@LinkType",strLinkType);
				}
				else
					objCommand.CommandText = "DELETE FROM Communication WHERE ID = @ID";

				// @ID is bound to the intID field in both branches.
				AddIntParameter(objCommand,"@ID",intID);
				objCommand.ExecuteNonQuery();

				objCommand.Parameters.Clear();
				// Otherwise the Communication row and all of its detail rows are removed in the
				// same transaction, so both deletes succeed together or are rolled back together.
				if(!boolMailMergeRecord)
				{
					objCommand.CommandText = "DELETE FROM CommunicationDtl WHERE CommID = @ID";
					AddIntParameter(objCommand,"@ID",intID);
					objCommand.ExecuteNonQuery();

					objCommand.Parameters.Clear();
				}

				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception del)
			{
				strErrMsg = del.ToString();
				strErrType = "System";

				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}

		/// <summary>
		/// Deletes a Task row unless it belongs to a job plan. It returns false with strErrType
		/// "Validation" in that case, and false with "System" on an exception.
		/// </summary>
		public bool DeleteTaskData(int intTaskID)
		{
			try
			{
				int intPlanID = 0;

				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				// The PlanID is read inside the same transaction that performs the delete.
				objCommand.CommandText = "SELECT PLANID FROM TASK WHERE ID = @ID";
				AddIntParameter(objCommand,"@ID",intTaskID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intPlanID = Convert.ToInt32(objReader["PLANID"].ToString());
				// The reader must be closed before the same connection runs another command.
				objReader.Close();
				objCommand.Parameters.Clear();

				// A planned task is refused; the commit only ends the transaction, because nothing
				// has been written yet.
				if(intPlanID > 0)
				{
					strErrMsg = "This task is associated with Job Plan, cannot delete";
					strErrType = "Validation";

					objTransaction.Commit();
					objCommand.Dispose();
					return false;
				}
				objCommand.CommandText = "DELETE FROM TASK WHERE ID = @ID";
				AddIntParameter(objCommand,"@ID",intTaskID);
				objCommand.ExecuteNonQuery();

				objCommand.Parameters.Clear();

				objTransaction.Commit();
				objCommand.Dispose();

				return true;
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";

				if(objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if(objCommand != null)
					objCommand.Dispose();

				return false;
			}
		}

		/// <summary>
		/// Counts Communication rows with the given MessageID, Direction and StaffID, for example
		/// to check whether a message is already stored. An empty MessageID returns 0 without a
		/// query. Open runs outside the try, so a connection failure reaches the caller instead of
		/// being recorded in strErrMsg.
		/// </summary>
		public int GetMessageCount(string strMessageID, int intStfID, string strDir)
		{
			int intMessCount = 0;

			if(strMessageID.Length > 0)
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				// The statement is kept in the shared strSQL field, which later calls overwrite.
				strSQL = "SELECT COUNT(ID) AS RECCOUNT from Communication Where MessageID = @MessageID"+
					" AND Direction = @Direction AND StaffID = @StfID";

				try
				{
					objCommand = new SqlCommand(strSQL,objConnection);
					AddCharParameter(objCommand,"@MessageID",strMessageID);
					AddCharParameter(objCommand,"@Direction",strDir);
					AddIntParameter(objCommand,"@StfID",intStfID);
					objReader = objCommand.ExecuteReader();
					if(objReader.Read())
						intMessCount = Convert.ToInt32(objReader["RECCOUNT"].ToString());
					objReader.Close();
					objCommand.Dispose();
				}
				catch(Exception e1)
				{
					strErrMsg = e1.ToString();
					strErrType = "System";
				}
			}

			return intMessCount;
		}

		/// <summary>
		/// Returns 1 when no CommType row is described as 'Private' or the query fails.
		/// </summary>
		public int GetPrivateCallTypeID()
		{
			int intPCID = 1;

			strSQL = "SELECT ID from CommType Where Description = 'Private'";

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection);
				objReader = objCommand.ExecuteReader();
				// When several CommType rows have the description 'Private', the ID of the first
				// row the server returns is used.
				if(objReader.Read())
					intPCID = Convert.ToInt32(objReader["ID"].ToString());
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return intPCID;
		}


		/// <summary>
		/// Returns the trimmed Attachments text of one communication. A NULL column, a missing row
		/// or a failed query gives an empty string.
		/// </summary>
		public string GetAttachments(int intCommunicationID)
		{
			string strAttachmentList = "";

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand = new SqlCommand("SELECT Attachments from Communication Where ID = @ID",objConnection);
				AddIntParameter(objCommand,"@ID",intCommunicationID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					strAttachmentList = objReader["Attachments"].ToString();
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception ex)
			{
				strErrMsg = ex.ToString();
				strErrType = "System";
			}

			return strAttachmentList.Trim();
		}

		/// <summary>
		/// Looks up the ID of the row with this MessageID, Direction and StaffID and stores it in
		/// the intID field as well as returning it. When MessageID is empty, no row matches or the
		/// query fails, the value intID already held is returned, not 0.
		/// </summary>
		public int GetID(string strMessageID, int intStfID, string strDir)
		{
			if(strMessageID.Length > 0)
			{

				strSQL = "SELECT ID from Communication Where MessageID = @MessageID"+
					" AND Direction = @Direction AND StaffID = @StfID";

				try
				{
					if(objConnection.State == ConnectionState.Open)
						objConnection.Close();
					objConnection.Open();
					objCommand = new SqlCommand(strSQL,objConnection);
					AddCharParameter(objCommand,"@MessageID",strMessageID);
					AddCharParameter(objCommand,"@Direction",strDir);
					AddIntParameter(objCommand,"@StfID",intStfID);
					objReader = objCommand.ExecuteReader();
					if(objReader.Read())
						intID = Convert.ToInt32(objReader["ID"].ToString());
					objReader.Close();
					objCommand.Dispose();
				}
				catch(Exception e1)
				{
					strErrMsg = e1.ToString();
					strErrType = "System";
				}
			}
			
			return intID;
		}

		/// <summary>
		/// Finds the first communication whose RefID matches. It does not open the connection, so
		/// the caller must have objConnection open with no other reader active. The result is 0
		/// when nothing matches or the query fails.
		/// </summary>
		private int GetID(int intRID)
		{
			int intCommID = 0;

			strSQL = "SELECT ID from Communication Where RefID = @RefID";

			try
			{
				objCommand = new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@RefID",intRID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intCommID = Convert.ToInt32(objReader["ID"].ToString());
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}
			return intCommID;
		}

		/// <summary>
		/// Returns the non-empty Code of the client whose Name row matches exactly. If the Name
		/// subquery finds more than one row, SQL Server raises an error, which is caught, and "" is
		/// returned.
		/// </summary>
		public string GetClientCode(string strClient)
		{
			string strClientCode = "";

			strSQL = "SELECT Code FROM Client WHERE Code <> '' and NameID = (Select ID From Name Where Name = @Name)";

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddCharParameter(objCommand,"@Name",strClient);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					strClientCode = objReader["Code"].ToString();
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strClientCode;
		}

		/// <summary>
		/// Resolves a client ID from a name and an optional code, both trimmed. The name and code
		/// are tried first; if that finds nothing, the name is tried in the "Name [Code]" form that
		/// GetClientNameWithCode builds. Example: "Acme" and "A01" first match Name 'Acme' with
		/// Code 'A01', then Name 'Acme [A01]'. The result is 0 if neither matches.
		/// </summary>
		public int GetClientIDByCodeAndName(string strName, string strCode)
		{
			int intClID = 0;

			strName = strName.Trim();
			strCode = strCode.Trim();

			strSQL = "SELECT CL.ID FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID"+
                     " WHERE NCL.Name = @Name";
			// An empty code leaves the query matching on name alone, and the fallback is then
			// skipped.
			if(strCode.Length > 0)
				strSQL += " and CL.Code =@Code ";


			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddCharParameter(objCommand,"@Name",strName);
				if(strCode.Length > 0)
					AddCharParameter(objCommand,"@Code",strCode);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intClID = Convert.ToInt32(objReader["ID"]);
				objReader.Close();
				objCommand.Dispose();
				if(intClID == 0 && strCode.Length > 0)
				{
					strSQL = "SELECT CL.ID FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID WHERE NCL.Name = @Name";
					// The connection is closed and reopened between the two queries, in the same
					// way each method starts.
					objConnection.Close();
					objConnection.Open();

					objCommand=new SqlCommand(strSQL,objConnection);
					AddCharParameter(objCommand,"@Name",strName + " [" + strCode + "]");
					objReader = objCommand.ExecuteReader();
					if(objReader.Read())
						intClID = Convert.ToInt32(objReader["ID"]);
					objReader.Close();
					objCommand.Dispose();
				}

			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return intClID;
		}

	    /// <summary>
	    /// Supplier version of GetClientIDByCodeAndName: it matches name and code first, then the
	    /// combined "Name [Code]" form, and returns 0 when neither is found.
	    /// </summary>
	    public int GetSupplierIDByCodeAndName(string strName, string strCode)
		{
			int intSupID = 0;

			strName = strName.Trim();
			strCode = strCode.Trim();

            strSQL = "SELECT SU.ID FROM Supplier SU Left Join Name NCL on NCL.ID = SU.NameID" +
					 " WHERE NCL.Name = @Name";
			if(strCode.Length > 0)
				strSQL += " and SU.Code =@Code ";


			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddCharParameter(objCommand,"@Name",strName);
				if(strCode.Length > 0)
					AddCharParameter(objCommand,"@Code",strCode);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intSupID = Convert.ToInt32(objReader["ID"]);
				objReader.Close();
				objCommand.Dispose();
				if(intSupID == 0 && strCode.Length > 0)
				{
					strSQL = "SELECT SU.ID FROM Supplier SU Left Join Name NCL on NCL.ID = SU.NameID WHERE NCL.Name = @Name";
					objConnection.Close();
					objConnection.Open();

					objCommand=new SqlCommand(strSQL,objConnection);
					AddCharParameter(objCommand,"@Name",strName + " [" + strCode + "]");
					objReader = objCommand.ExecuteReader();
					if(objReader.Read())
						intSupID = Convert.ToInt32(objReader["ID"]);
					objReader.Close();
					objCommand.Dispose();
				}

			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return intSupID;
		}

		/// <summary>
		/// Same as GetClientIDByCodeAndName, with an optional ClientType filter. The filter applies
		/// only to the first query; the "Name [Code]" fallback matches by name alone, whatever the
		/// type.
		/// </summary>
		public int GetClientIDByCodeAndNameByType(string strName, string strCode, string strType)
		{
			int intClID = 0;

			strName = strName.Trim();
			strCode = strCode.Trim();

			strSQL = "SELECT CL.ID FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID WHERE NCL.Name = @Name";
			if(strCode.Length > 0)
				strSQL += " and CL.Code =@Code ";
			if(strType.Length > 0)
				strSQL += " and CL.ClientType =@Type ";


			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddCharParameter(objCommand,"@Name",strName);
				if(strCode.Length > 0)
					AddCharParameter(objCommand,"@Code",strCode);
				if(strType.Trim().Length > 0)
					AddCharParameter(objCommand,"@Type",strType.Trim());

				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
					intClID = Convert.ToInt32(objReader["ID"]);
				objReader.Close();
				objCommand.Dispose();
				if(intClID == 0 && strCode.Length > 0)
				{
					strSQL = "SELECT CL.ID FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID WHERE NCL.Name = @Name";
					objConnection.Close();
					objConnection.Open();

					objCommand=new SqlCommand(strSQL,objConnection);
					AddCharParameter(objCommand,"@Name",strName + " [" + strCode + "]");
					objReader = objCommand.ExecuteReader();
					if(objReader.Read())
						intClID = Convert.ToInt32(objReader["ID"]);
					objReader.Close();
					objCommand.Dispose();
				}

			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return intClID;
		}
		

		/// <summary>
		/// Builds the display name of the client in the intClientID field: "Name [Code]" when a
		/// code exists, else just the name. Example: name "Acme" with code "A01" gives "Acme
		/// [A01]". The plain name is also stored in strClientName. The result is an empty string
		/// when no row is found.
		/// </summary>
		public string GetClientNameWithCode()
		{
			string strCode = "";

			// intClientID is an int, so appending its text to the statement yields a numeric
			// literal.
			strSQL = "SELECT CL.Code, NCL.Name FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID WHERE CL.ID = "+intClientID.ToString();

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{	
					strCode = objReader["Code"].ToString().Trim();
					strClientName = objReader["Name"].ToString().Trim();
					if(strCode.Length > 0)
						strCode = strClientName + " [" + strCode +  "]";
					else
						strCode = strClientName;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strCode;
		}
		/// <summary>
		/// Supplier version of GetClientNameWithCode, keyed on intSupplierID. It stores the plain
		/// name in strSupplierName.
		/// </summary>
		public string GetSupplierNameWithCode()
		{
			string strCode = "";

            strSQL = "SELECT SU.Code, NCL.Name FROM Supplier SU Left Join Name NCL on NCL.ID = SU.NameID WHERE SU.ID = " + intSupplierID.ToString();

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{	
					strCode = objReader["Code"].ToString().Trim();
					strSupplierName = objReader["Name"].ToString().Trim();
					if(strCode.Length > 0)
						strCode = strSupplierName + " [" + strCode +  "]";
					else
						strCode = strSupplierName;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strCode;
		}
      /// <summary>
      /// Returns the trimmed name of the supplier in intSupplierID and also stores it in
      /// strSupplierName. The result is "" when no row is found.
      /// </summary>
      public string GetSupplierName()
		{
			string strName = "";

            strSQL = "SELECT  NCL.Name FROM Supplier SU Left Join Name NCL on NCL.ID = SU.NameID WHERE SU.ID = " + intSupplierID.ToString();

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{	
					
					strSupplierName = objReader["Name"].ToString().Trim();
					strName = strSupplierName;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strName;
		}
		/// <summary>
		/// Reads Email1 and Email2 from the row with the given ID in the named table and joins
		/// them. Both present gives "a,b", one present gives that one, and neither gives "". It
		/// returns "" without a query for an empty table name, a zero ID, or a name with characters
		/// other than letters, digits, underscores and dots.
		/// </summary>
		public string GetEMailAddress(string strTableName, int intTableID)
		{
			string strAddress = "";
			string strMail1 = "";
			string strMail2 = "";

			// A table name cannot be a SQL parameter, so it is concatenated in; the statement runs
			// only after the checks below pass.
			strSQL = "SELECT Email1, Email2 FROM "+strTableName+" WHERE ID = @ID";
			
			if(strTableName.Length == 0)
				return "";
			else if(intTableID == 0)
				return "";
			else if(!Regex.IsMatch(strTableName, @"^[A-Za-z0-9_\.]+$"))
				return "";
			
			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@ID",intTableID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{	
					// Each column is read in its own try, so a table lacking Email1 or Email2
					// gives "" for that address instead of failing the whole lookup.
					try
					{
						strMail1 = objReader["Email1"].ToString().Trim();
					}
					catch
					{
						strMail1 = "";
					}
					try
					{
						strMail2 = objReader["Email2"].ToString().Trim();
					}
					catch
					{
						strMail2 = "";
					}
					if((strMail1.Length>0)&&(strMail2.Length == 0))
						strAddress = strMail1;
					if((strMail1.Length==0)&&(strMail2.Length>0))
						strAddress = strMail2;
					if((strMail1.Length>0)&&(strMail2.Length>0))
						strAddress = strMail1 + ","+ strMail2;
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strAddress;
		}

		/// <summary>
		/// Returns the trimmed HTML of the staff member's signature marked IsDefault "Yes". With
		/// several defaults the first row the server returns is used, and with none the result is
		/// "".
		/// </summary>
		public string GetDefaultSignature(int intStfID)
		{
			string strTextHTML = "";

			strSQL = "SELECT SignatureTextHTML FROM MailSignature WHERE StaffID = @StfID AND IsDefault = @IsDefault ";

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@StfID",intStfID);
				AddCharParameter(objCommand,"@IsDefault","Yes");
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					// An error reading the column is ignored and leaves the result empty.
					try
					{
						strTextHTML = objReader["SignatureTextHTML"].ToString().Trim();
					}
					catch
					{
					}
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strTextHTML;
		}

		/// <summary>
		/// Returns the trimmed HTML of the signature with this ID, or "" when the row is missing or
		/// the query fails.
		/// </summary>
		public string GetSignature(int intSigID)
		{
			string strTextHTML = "";

			strSQL = "SELECT SignatureTextHTML FROM MailSignature WHERE ID = @ID ";

			try
			{
				if(objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();

				objCommand=new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@ID",intSigID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try
					{
						strTextHTML = objReader["SignatureTextHTML"].ToString().Trim();
					}
					catch
					{
					}
				}
				objReader.Close();
				objCommand.Dispose();
			}
			catch(Exception e1)
			{
				strErrMsg = e1.ToString();
				strErrType = "System";
			}

			return strTextHTML;
		}
	}
}
