/*
 * Adds to the Communication class the database routines for mail records. Two UPDATE methods write
 * a mail's fields back to the Communication table. Three lookups return the Outstanding status ID,
 * a Yes/No flag column and a staff member's default signature, and two readers list e-mail and fax
 * start periods or rows to reorganise. Every instance method except UpdateHistoryOrAssignToHistory
 * closes objConnection if it is open and then reopens it, sharing objCommand, objTransaction and
 * objReader. Failures come back as false, 0 or empty values instead of exceptions, some with
 * strErrMsg and strErrType set; the two Fetch methods build their own connection from a connection
 * string.
 */
using System;
using System.Data;
using System.Data.SqlClient;


namespace VelroZo
{

     /// <summary>
		/// This class has functions for managing Communications in Relate
		/// </summary>
		public partial class Communication
		{
   /// <summary>
   /// Writes the whole editable state of the mail record whose key is intID in one transaction and
   /// returns false on any exception.
   /// </summary>
   public bool UpdateData_Mail(int UserID)
       {
               // An unset assignee, meaning intAssignToID below 1, is replaced by intStaffID
               // before the update; this change stays in the field even if the update then fails.
               if (intAssignToID < 1) intAssignToID = intStaffID;
               try
               {
                    // Closing an open connection before Open keeps Open from throwing when an
                    // earlier call left it open, as this method itself does after Commit.
                    if (objConnection.State == ConnectionState.Open) objConnection.Close();
                    objConnection.Open();
                    objTransaction = objConnection.BeginTransaction();

                    objCommand = new SqlCommand();
                    objCommand.Transaction = objTransaction;
                    objCommand.Connection = objConnection;

                    objCommand.CommandText =
               

                    "UPDATE Communication Set  " +
                    "StaffID = @StaffID, " +
                    "CommType = @CommType, " +
                    "Direction = @Direction," +
                    "EndDate = @EndDate, " +
                    "Priority = @Priority, " +                  
                    "FromAddress = @FromAddress, " +
                    "ToAddress = @ToAddress, " +
                    "CCAddress = @CCAddress, " +
                    "BCCAddress = @BCCAddress, " +
                    "HasAttachment = @HasAttachment, " +
                    "PlainText = @PlainText, " +
                    "ReadFlag = @ReadFlag, " +
                    "Subject = @Subject, " +
                    "Body = @Body, " +
                    "BodyText = @BodyText, " +
                    "Attachments = @Attachments, " +
                    "CampaignID = @CampaignID, " +
                    "Stage = @Stage, " +
                    "Weighting = @Weighting, " +
                    "CallTypeID = @CallTypeID, " +
                    "SendToHistory = @SendToHistory," +
                    "StatusID = @StatusID," +
					"AssignToID = @AssignToID, " +                   
                    "Status = @Status, " +
                    "ClientID = @ClientID, " +
                    "JobID = @JobID, " +
                    "SupplierID = @SupplierID, " +
                    "Contact = @Contact, " +
                    "Interest = @Interest, " +
                    "Completed = @Completed, " +
                    "CompletedOn = @CompletedOn, " +
                    "LastChangedBy = @LastChangedBy, " +
                    "CampaignValue = @CampaignValue, " +
                    "LastChangedOn = @LastChangedOn, " +
                    "WipID=@WipID," +
                    "ActivityID=@ActivityID," +
                    "CostID=@CostID," +
                    "Amount=@Amount," +
                    "Unit=@Unit," +
                    "RateID=@RateID," +
                    "RateAmount=@RateAmount, " +
                    "FollowupDate = @FollowupDate," +
                    "Recipients=@Recipients," +
                    "FolderID=@FolderID," +
                    "Notes=@Notes," +
                    "IncidentNo=@IncidentNo," +
                    "IncidentDescription=@IncidentDescription," +
                    "CallSubTypeID=@CallSubTypeID," +
                    "Issue=@Issue," +
                    "TaskID=@TaskID," +
                    "Query=@Query," +
                    "Solution=@Solution," +
                    "Description=@Description," +
                    "AddToKB=@AddToKB," +
                    "GTAUsed=@GTAUsed," +
                    "DataRequested=@DataRequested," +
                    "DeveloperRequired=@DeveloperRequired," +
                    "AddedToTaskManager=@AddedToTaskManager " +
                    "Where ID = @ID";

                    // CompletedOn follows Completed. A "Yes" record keeps its existing completion
                    // time, or gets the current time if it has none. Any other value, "yes" in
                    // lower case included, resets it to dtNull, so setting Completed back to "No"
                    // clears CompletedOn in the field and in the row.
                    if (strCompleted == "Yes") 
                    {
                        if (dtCompletedOn == dtNull) dtCompletedOn = DateTime.Now;
                    } else {
                        dtCompletedOn = dtNull;
                    }

                    // Parameters are added in a different order from the placeholders in the text;
                    // SqlClient binds them by name, so order does not matter, but every
                    // placeholder needs a parameter of that name.
                    AddCharParameter(objCommand,"Notes",strNotes);  
                    AddIntParameter(objCommand, "@ID", intID);
                    AddIntParameter(objCommand, "@StaffID", intStaffID);                
                    AddCharParameter(objCommand, "@CommType", strCommType);
                    AddCharParameter(objCommand, "@Direction", strDirection);
                    AddDateParameter(objCommand, "@EndDate", dtEndDate);                   
                    AddCharParameter(objCommand, "@Priority", strPriority);                 
                    // GetFieldValue receives a number for each column, 100 here and 2047 for the
                    // three address lists, while Body, BodyText and Attachments go through
                    // AddNTextParameter with no such number.
                    AddCharParameter(objCommand, "@FromAddress", GetFieldValue(strFromAddress,100));
                    AddCharParameter(objCommand, "@ToAddress", GetFieldValue(strToAddress, 2047));
                    AddCharParameter(objCommand, "@CCAddress", GetFieldValue(strCCAddress, 2047));
                    AddCharParameter(objCommand, "@BCCAddress", GetFieldValue(strBCCAddress,2047));
                    AddCharParameter(objCommand, "@HasAttachment", strHasAttachment);
                    AddCharParameter(objCommand, "@PlainText", strPlainText);
                    AddCharParameter(objCommand, "@ReadFlag", strReadFlag);                    
                    AddCharParameter(objCommand, "@Subject", GetFieldValue(strSubject, 200));
                    AddNTextParameter(objCommand, "@Body", strBody);
                    AddNTextParameter(objCommand, "@BodyText", strBodyText);                      
                    AddNTextParameter(objCommand, "@Attachments", strAttachments);                     
                    AddIntParameter(objCommand, "@CampaignID", intCampaignID);                    
                    AddCharParameter(objCommand, "@Stage", GetFieldValue(strStage,20));
                    AddCharParameter(objCommand, "@Weighting",GetFieldValue(strWeighting, 20));
                    AddIntParameter(objCommand, "@CallTypeID", intCallTypeID);
                    // The boolean is stored as the text Yes or No, the same "Yes" text that
                    // CheckStatus tests for in the flag columns it reads.
                    if (boolSendToHistory) AddCharParameter(objCommand, "@SendToHistory", "Yes");
                    else AddCharParameter(objCommand, "@SendToHistory", "No");
                    AddIntParameter(objCommand, "@StatusID", intCommStatusID);
                    AddIntParameter(objCommand, "@AssignToID",intAssignToID);                               
                    AddCharParameter(objCommand, "@Status", GetFieldValue(strStatus,10));
                    AddIntParameter(objCommand, "@ClientID", intClientID);                    
                    AddIntParameter(objCommand, "@JobID", intJobID);                    
                    AddIntParameter(objCommand, "@SupplierID", intSupplierID);
                    AddCharParameter(objCommand, "@Contact", GetFieldValue(strContact,50));
                    AddCharParameter(objCommand, "@Interest",GetFieldValue(strInterest,50));
                    AddCharParameter(objCommand, "@Completed", strCompleted);
                    AddDateParameter(objCommand, "@CompletedOn", dtCompletedOn);
                    // LastChangedBy and LastChangedOn come from intLastChangedBy and
                    // dtLastChangedOn, so both must be set before the call.
                    AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);
                    AddFloatParameter(objCommand,"@CampaignValue",dblCampaignValue);
                    AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);
                    AddIntParameter(objCommand, "@WipID", intWIPID);
                    AddIntParameter(objCommand, "@ActivityID", intActivityID);
                    AddIntParameter(objCommand, "@CostID", intCostID);
                    AddFloatParameter(objCommand, "@Amount", dblAmount);
                    AddFloatParameter(objCommand, "@Unit", dblUnit);
                    AddIntParameter(objCommand, "@RateID", intRateID);
                    AddFloatParameter(objCommand, "@RateAmount", dblRateAmount);
                    AddDateParameter(objCommand, "@FollowupDate",dtFollowupDate);
                    AddCharParameter(objCommand, "@Recipients", strRecipients);
                    AddIntParameter(objCommand, "@FolderID", intFolderID);
                    AddCharParameter(objCommand, "@IncidentNo",strIncidentNo);
                    AddCharParameter(objCommand, "@IncidentDescription",strIncidentDescription);
                    AddIntParameter(objCommand,"@CallSubTypeID",intCallSubTypeID);
                    AddCharParameter(objCommand, "@Issue", strIssue);
                    AddCharParameter(objCommand, "@TaskID", strTaskID);
                    AddCharParameter(objCommand, "@Query", strQuery);
                    AddCharParameter(objCommand, "@Solution", strSolution);
                    AddCharParameter(objCommand, "@Description", strDescription);
                    AddCharParameter(objCommand, "@AddToKB",strAddToKB);
                    AddCharParameter(objCommand, "@GTAUsed", strGTAUsed);
                    AddCharParameter(objCommand, "@DataRequested", strDataRequested);
                    AddCharParameter(objCommand, "@DeveloperRequired", strDeveloperRequired);
                    AddCharParameter(objCommand,"@AddedToTaskManager",strAddedToTaskManager);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                    
                    // The connection stays open after Commit; the next method that opens it closes
                    // it first.
                    objTransaction.Commit();
                    objCommand.Dispose();
                    return true;
                }

                catch (Exception errMsg)
              {
                  strErrMsg = errMsg.ToString();
                  strErrType = "System";
                  // Rollback runs only on a transaction that is still live. If Open or
                  // BeginTransaction threw, objTransaction may be unset or refer to an earlier,
                  // finished transaction, and is then skipped.
                  if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                  if (objCommand != null) objCommand.Dispose();
                  return false;
              }
       }

        /// <summary>
        /// This Function will update the mail from RML program
        /// </summary>
        public bool UpdateMailFromRML()
        {
            // Updates only the message content and addressing, meaning start date, addresses,
            // attachment and plain-text flags, subject, bodies and attachments, plus the change
            // stamp; status, assignment and the client and job links keep their stored values.
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                objTransaction = objConnection.BeginTransaction();

                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                objCommand.CommandText =
                "UPDATE Communication Set  " +
                "StartDate = @StartDate, " +
                "FromAddress = @FromAddress, " +
                "ToAddress = @ToAddress, " +
                "CCAddress = @CCAddress, " +
                "BCCAddress = @BCCAddress, " +
                "HasAttachment = @HasAttachment, " +
                "PlainText = @PlainText,"+
                "Subject = @Subject, " +
                "Body = @Body, " +
                "BodyText = @BodyText, " +
                "Attachments = @Attachments, " +
                "LastChangedBy = @LastChangedBy, " +
                "LastChangedOn = @LastChangedOn "+
                "Where ID = @ID";

                AddIntParameter(objCommand, "@ID", intID);
                // In this file only this method writes StartDate, the column that
                // FetchEMailStartDates and FetchEMailsToReOrganise read.
                AddDateParameter(objCommand, "@StartDate", dtStartDate);
                AddCharParameter(objCommand, "@FromAddress", GetFieldValue(strFromAddress, 100));
                AddCharParameter(objCommand, "@ToAddress", GetFieldValue(strToAddress, 2047));
                AddCharParameter(objCommand, "@CCAddress", GetFieldValue(strCCAddress, 2047));
                AddCharParameter(objCommand, "@BCCAddress", GetFieldValue(strBCCAddress, 2047));
                AddCharParameter(objCommand, "@HasAttachment", strHasAttachment);
                AddCharParameter(objCommand, "@PlainText", strPlainText);              
                AddCharParameter(objCommand, "@Subject", GetFieldValue(strSubject, 200));
                AddNTextParameter(objCommand, "@Body", strBody);
                AddNTextParameter(objCommand, "@BodyText", strBodyText);
                AddNTextParameter(objCommand, "@Attachments", strAttachments);                     
                AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);
                AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();
                objCommand.Dispose();
                return true;
            }

            catch (Exception errMsg)
            {
                strErrMsg = errMsg.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }


        /// <summary>
        /// Returns the ID of the Outstanding status, used when an earlier draft e-mail is sent to outstanding
        /// </summary>
        public int CheckStatusOutstanding()
        {
            // Returns 0 when no CommStatus row has the description Outstanding or when the query
            // fails, so callers must read 0 as not found.
            int intStatusID = 0;
            string strDesc = "Outstanding";
            strSQL = "SELECT ID FROM CommStatus WHERE Description = '" + strDesc + "'";
            try
            {                
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                objCommand = new SqlCommand(strSQL, objConnection);
                objReader = objCommand.ExecuteReader();
                // If several statuses share the description, only the first row returned is used.
                if (objReader.Read()) intStatusID = Convert.ToInt32(objReader["ID"].ToString());
                objReader.Close();
                objCommand.Dispose();
                return intStatusID;
            }
            catch (Exception errMsg)
            {
                strErrMsg = errMsg.ToString();
                strErrType = "System";              
                return intStatusID;
            }


        }


        /// <summary>
        /// This function is used to update History or AssignToHistory depends upon the user
        /// </summary>
        /// <param name="UserID"></param>
        /// <param name="strYesNo"></param>
        public void UpdateHistoryOrAssignToHistory(int UserID,string strYesNo)
        {
            // Neither opens the connection nor creates a command. It reuses objCommand and
            // objConnection as an earlier call left them, so it works only while that connection
            // is still open. Any failure, including a null objCommand, is swallowed without
            // setting strErrMsg.
            try
            {
                objCommand.Connection = objConnection;
                // The flag goes to History when the record belongs to the given user, and to
                // AssignToHistory otherwise; with intStaffID 5, a UserID of 5 sets History and a
                // UserID of 7 sets AssignToHistory.
                if (intStaffID == UserID)
                    objCommand.CommandText = "Update Communication set History=@strYesNo where ID=@intID";
                else
                    objCommand.CommandText = "Update Communication set AssignToHistory=@strYesNo where ID=@intID";

                AddCharParameter(objCommand, "@strYesNo", strYesNo);
                AddIntParameter(objCommand, "@intID", intID);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();
                objCommand.Dispose();
            }
            catch (Exception)
            {

                
            }
        }


        /// <summary>
        /// This function is used to get the Yes or No for History or AssignToHistory depends where it is called.
        /// </summary>
        /// <param name="strField"></param>
        /// <param name="intID"></param>
        public bool CheckStatus(string strField,int intID)
        {
            // Returns true only when the named column of the row holds exactly "Yes"; "No", "yes",
            // NULL, a missing row and any error, including an unknown column name, all give false.
            // The intID argument hides the field of the same name, so the row is chosen by the
            // argument, not by the current record's key.
            string strRes = "";
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                objCommand = new SqlCommand();
                objCommand.Connection = objConnection;
                // A column name cannot be a parameter, so it is wrapped in brackets with each ]
                // doubled; a field named a]b becomes [a]]b], which SQL Server reads as one
                // identifier.
                objCommand.CommandText = "select [" + strField.Replace("]", "]]") + "] from communication where id=@intID";
                AddIntParameter(objCommand, "@intID", intID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read()) strRes = objReader[0].ToString();
                objReader.Close();
                objCommand.Parameters.Clear();
                objCommand.Dispose();

                if (strRes == "Yes") return true;

                else return false;

                

            }
            catch (Exception)
            {

                return false;
               
            }

           
        }


        /// <summary>
        /// This function will return the default email signature, once you call it
        /// </summary>
        /// <param name="intStfID"></param>
        public string GetDefaultSignature(int intStfID, bool type)
        {
            // Returns the trimmed HTML of the staff member's signature marked IsDefault = 'Yes'.
            // It returns an empty string when there is no such row, when the value is NULL or when
            // the query fails; if several are marked default, only the first row returned is used.
            string strSign = "";

            strSQL = "SELECT SignatureTextHTML FROM MailSignature WHERE StaffID = @StaffID and IsDefault='Yes'";
            
            try
            {                
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();
                objCommand = new SqlCommand(strSQL, objConnection);
                AddIntParameter(objCommand, "@StaffID", intStfID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    // The inner catch keeps a failure in reading this one column from reaching the
                    // outer handler, so strSign stays empty and strErrMsg is not set.
                    try
                    {
                        strSign = objReader["SignatureTextHTML"].ToString().Trim();

                    }
                    catch
                    {
                        
                    }                    
                }
                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception errMsg)
            {
                strErrMsg = errMsg.ToString();
                strErrType = "System";
            }
           
            return strSign;
        }

        /// <summary>
        /// This function is used to find the Start Date of EMails
        /// </summary>
        /// <param name="ConnStr"></param>
        /// <param name="strOrganiseBy"></param>
        public DataTable FetchEMailStartDates(string ConnStr,string strOrganiseBy)
        {
            // Returns the distinct periods that hold e-mail or fax start dates. "Yearly" gives a
            // Years column, "Monthly" gives Years and Months, and "Weekly" gives each distinct
            // full StartDate, which is not grouped into weeks here. Any other strOrganiseBy,
            // including a different letter case, returns null.
            if (strOrganiseBy == "Yearly")
            {
                DataTable objData = new DataTable();
                // Declaring the column before Fill fixes its type to Int32; Fill then puts rows
                // into this existing column because the query's alias has the same name.
                objData.Columns.Add("Years", System.Type.GetType("System.Int32"));


               // Uses its own connection built from ConnStr, not objConnection; Fill opens and
               // closes it, and finally disposes it.
               SqlConnection myConnection = new SqlConnection(ConnStr);
               try
                {
                    string strSQL = "";
                    // A NULL StartDate gives a NULL year, which SQL Server sorts first in
                    // ascending order, so the first row can hold DBNull.
                    strSQL = "Select distinct Year(StartDate) as Years from Communication where commtype='E-mail' or commtype='Fax' order by Years ";
                    SqlDataAdapter myCommand = new SqlDataAdapter();
                    SqlCommand myCom = new SqlCommand(strSQL, myConnection);
                    myCommand.SelectCommand = myCom;                  
                    objData.Rows.Clear();
                    // Errors are swallowed, so a failed query returns the table with its columns
                    // and no rows, which cannot be told apart from having no mail.
                    myCommand.Fill(objData);
                    myCom.Dispose();

                }
                catch
                {

                }
                finally
                {                    
                    if (myConnection != null) { myConnection.Dispose(); }                    
                }
                return objData;
            }
            else if (strOrganiseBy == "Monthly")
            {
                DataTable objData = new DataTable();
                objData.Columns.Add("Years", System.Type.GetType("System.Int32"));
                objData.Columns.Add("Months", System.Type.GetType("System.Int32"));


                SqlConnection myConnection = new SqlConnection(ConnStr);
                try
                {
                    string strSQL = "";
                    // Rows come ordered by year and then month; mail in months 3 and 5 of one year
                    // and month 1 of the next gives three rows: (year, 3), (year, 5), (year + 1,
                    // 1).
                    strSQL = "select distinct Year(StartDate) as Years,Month(StartDate) as Months from Communication where commtype='e-mail' or commtype='Fax' order by Years,Months";
                    SqlDataAdapter myCommand = new SqlDataAdapter();
                    SqlCommand myCom = new SqlCommand(strSQL, myConnection);
                    myCommand.SelectCommand = myCom;
                    objData.Rows.Clear();
                    myCommand.Fill(objData);
                    myCom.Dispose();

                }
                catch
                {

                }
                finally
                {
                    if (myConnection != null) { myConnection.Dispose(); }
                }
                return objData;
            }
            else if (strOrganiseBy == "Weekly")
            {
                DataTable objData = new DataTable();
                objData.Columns.Add("StartDate", System.Type.GetType("System.DateTime"));
        
               SqlConnection myConnection = new SqlConnection(ConnStr);
               try
                {
                    string strSQL = "";
                    // Each distinct timestamp is its own row, so if StartDate carries a time of
                    // day, two mails on the same day at different times give two rows.
                    strSQL = "Select distinct StartDate  from Communication where commtype='E-mail' or commtype='Fax' order by StartDate ";
                    SqlDataAdapter myCommand = new SqlDataAdapter();
                    SqlCommand myCom = new SqlCommand(strSQL, myConnection);
                    myCommand.SelectCommand = myCom;
                    objData.Rows.Clear();
                    myCommand.Fill(objData);
                    myCom.Dispose();

                }
                catch
                {

                }
                finally
                {
                    if (myConnection != null) { myConnection.Dispose(); }
                }
                return objData;
            }
            return null;
           
        }


        /// <summary>
        /// This function is used to re organise the e-mail if the start time is null. get the datatable and export it to process
        /// </summary>
        /// <param name="ConnStr"></param>
        public DataTable FetchEMailsToReOrganise(string ConnStr)
        {
            // Lists ID, StartDate and Direction for every e-mail and fax record, ordered by ID;
            // rows with a NULL StartDate are included, with DBNull in that column.
            DataTable objData = new DataTable();
            // The using block disposes the connection even if Fill throws, and Fill itself opens
            // and closes it.
            using (SqlConnection myConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    string strSQL = "";
                    strSQL = "Select ID,StartDate,Direction from Communication where commtype='E-mail' or commtype='Fax' order by ID ";
                    SqlDataAdapter myCommand = new SqlDataAdapter();
                    SqlCommand myCom = new SqlCommand(strSQL, myConnection);
                    myCommand.SelectCommand = myCom;
                    // No columns are declared beforehand, so after a swallowed error the table has
                    // neither rows nor columns, unlike the tables from FetchEMailStartDates, which
                    // keep their declared columns.
                    objData.Rows.Clear();
                    myCommand.Fill(objData);
                    myCom.Dispose();

                }
                catch
                {

                }
            }
            return objData;
        }
        
		}
}
