/*
 * Reads and updates per-user state on communication records and the counters kept on staff rows:
 * read flags, history flags, completion, draft status and the new-item markers behind notification
 * counts. It also does a few lookups for campaigns, suppliers, mail accounts and SMS groups. Most
 * methods share the objConnection, objCommand, objTransaction and objReader fields, and the
 * updates act on the record whose key is in intID, so calls on one instance cannot overlap. Nearly
 * every method closes the shared connection if it is open and then reopens it. Writes that must
 * land together run in one transaction, which is committed on success and rolled back in a catch
 * that stores the exception text in strErrMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Communication
	{
        /// <summary>
        /// Update the ReadFlag when user read it.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool MakeRead(string strYN,int intUserID)
        {
            // Marks the record in intID as read, or unread, for intUserID in whichever role that
            // user holds on it, and copies the new value into strReadFlag and strAssignToReadFlag.
            // Returns true after the commit and false after any exception, with details in
            // strErrMsg.
            try{
                // FetchData runs before any field below is read. The branches depend on
                // intStaffID, intAssignToID, strCompleted and intID describing the record being
                // changed.
                this.FetchData();
									
				// Closing first means Open never meets a connection that is already open, which
				// SqlConnection rejects with an exception. The connection stays open afterwards,
				// and the next method repeats this step.
				if(objConnection.State==ConnectionState.Open)objConnection.Close();
				objConnection.Open();

				// Only a single UPDATE runs below, but the transaction lets the catch block roll
				// it back if execution fails.
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

                // Only when a record is marked read ('Y') while its completion state is still
                // empty does the statement also write Completed. Marking unread, or reading a
                // record whose Completed already has a value, leaves that column alone. strYN is
                // tested first, so the length check on strCompleted only happens for 'Y'; a null
                // strCompleted there throws and the method returns false.
                if (strYN == "Y" && strCompleted.Length == 0)
                {
                    // The in-memory field becomes No before the update runs, so a later call on
                    // the same instance takes the else branch even if this update fails.
                    strCompleted = "No";

                    // Role decides which flag changes. Example: with intStaffID 5 and
                    // intAssignToID 5, user 5 sets both ReadFlag and AssignToReadFlag. With
                    // intStaffID 5 and intAssignToID 9, user 5 sets only ReadFlag and user 9 sets
                    // only AssignToReadFlag.
                    if (intStaffID == intUserID && intAssignToID == intUserID) // Normal and At the same time is an Assign To.
                    {
                        objCommand.CommandText = "UPDATE Communication Set ReadFlag = @ReadFlag, AssignToReadFlag = @AssignToReadFlag, Completed = @Completed where ID = @ID";
                        AddCharParameter(objCommand, "@ReadFlag", strYN);
                        AddCharParameter(objCommand, "@AssignToReadFlag", strYN);
                        strReadFlag = strYN;
                        strAssignToReadFlag = strYN;
                    }
                    else
                    {
                        if (intStaffID == intUserID)// Normal
                        {
                            objCommand.CommandText = "UPDATE Communication Set ReadFlag = @ReadFlag, Completed = @Completed where ID = @ID";
                            AddCharParameter(objCommand, "@ReadFlag", strYN);
                            strReadFlag = strYN;
                        }
                        else// Assign to
                        {
                            // Any user who is not the staff owner lands here, whether or not
                            // intAssignToID matches intUserID, so only AssignToReadFlag is written
                            // for them.
                            objCommand.CommandText = "UPDATE Communication Set AssignToReadFlag = @AssignToReadFlag, Completed = @Completed where ID = @ID";
                            AddCharParameter(objCommand, "@AssignToReadFlag", strYN);
                            strAssignToReadFlag = strYN;
                        }
                    }
                    // Added once after the role branch because all three statements in this branch
                    // reference @Completed.
                    AddCharParameter(objCommand, "@Completed", strCompleted);
                }
                else
                {
                    // Same three role cases as above, without the Completed column.
                    if (intStaffID == intUserID && intAssignToID == intUserID) // Normal and At the same time is an Assign To.
                    {
                        objCommand.CommandText = "UPDATE Communication Set ReadFlag = @ReadFlag, AssignToReadFlag = @AssignToReadFlag where ID = @ID";
                        AddCharParameter(objCommand, "@ReadFlag", strYN);
                        AddCharParameter(objCommand, "@AssignToReadFlag", strYN);
                        strReadFlag = strYN;
                        strAssignToReadFlag = strYN;
                    }
                    else
                    {
                        if (intStaffID == intUserID)// Normal
                        {
                            objCommand.CommandText = "UPDATE Communication Set ReadFlag = @ReadFlag where ID = @ID";
                            AddCharParameter(objCommand, "@ReadFlag", strYN);
                            strReadFlag = strYN;
                        }
                        else// Assign to
                        {
                            objCommand.CommandText = "UPDATE Communication Set AssignToReadFlag = @AssignToReadFlag where ID = @ID";
                            AddCharParameter(objCommand, "@AssignToReadFlag", strYN);
                            strAssignToReadFlag = strYN;
                        }
                    }
                }


				// Parameters are bound by name, so adding @ID after the flag parameters does not
				// matter; every statement built above filters on it.
				AddIntParameter(objCommand, "@ID", intID);

				// The in-memory flags were assigned in the branches above, before this call. If it
				// throws, the rollback restores the database row but those fields keep the new
				// value.
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();

				// Commit comes before Dispose, because disposing the command does not end the
				// transaction.
				objTransaction.Commit();

				objCommand.Dispose();

				return true;
                
			}
			catch(Exception err)
			{
                // The full exception text, stack trace included, goes to strErrMsg; callers see
                // only the false return.
                strErrMsg = err.ToString();
				strErrType = "System";
				// After Commit or Rollback a SqlTransaction reports a null Connection, so this
				// guard skips the rollback when the failure came after a successful commit. If the
				// failure came before BeginTransaction, the field still holds an earlier, finished
				// transaction whose Connection is null, so that case is skipped too.
				if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
				if (objCommand != null) objCommand.Dispose();
				return false;
			}        
        }

        /// <summary>
        /// Sets the history flag of the record in intID to strYesNo. Meeting, Task and Event types
        /// live in the Task table, which has a single History column. Other types use the
        /// Communication table, where History is matched against StaffID and AssignToHistory
        /// against AssignToID.
        /// </summary>
        public bool UpdateHistory(string strYesNo)
        {
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                // strCommType is compared exactly, so any other value, including a different
                // casing, goes to the Communication branch.
                if (strCommType == "Meeting" || strCommType == "Task" || strCommType == "Event")
                {
                    objCommand.CommandText = "UPDATE Task Set History = @History where ID = @ID";
                }
                else
                {
                    // With a known owner, two statements run in one batch. The first changes
                    // History only when intOwnerID is the staff owner; the second changes
                    // AssignToHistory only when intOwnerID is the assignee. Example: with StaffID
                    // 3 and AssignToID 8, intOwnerID 8 changes only AssignToHistory. If both ids
                    // were 8, both columns change. If intOwnerID matches neither, no row changes
                    // and the method still returns true.
                    if (intOwnerID > 0)
                    {
                        objCommand.CommandText = "Update Communication Set History=@History where StaffID=" + intOwnerID.ToString() + " and ID=@ID; ";
                        objCommand.CommandText = objCommand.CommandText + "Update Communication Set AssignToHistory=@History where AssignToID=" + intOwnerID.ToString() + " and ID=@ID;";
                    }
                    else
                    {
                        // With no owner set (zero or negative), both history columns are written
                        // for the record regardless of role.
                        objCommand.CommandText = "UPDATE Communication Set History = @History,AssignToHistory = @History where ID = @ID";
                    }
                }

                AddIntParameter(objCommand, "@ID", intID);
                // One @History parameter serves every reference in the batch, including both
                // statements of the owner case.
                AddCharParameter(objCommand, "@History", strYesNo);

                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Clears the read-receipt flag on the record in intID by writing 'N', inside its own
        /// transaction.
        /// </summary>
        public bool UpdateReadReceipt()
        {
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                objCommand.CommandText = "Update Communication Set IsReadReceipt=@IsReadReceipt where  ID=@ID";

                AddIntParameter(objCommand, "@ID", intID);
                AddCharParameter(objCommand, "@IsReadReceipt", "N");

                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Get New Communication Count grouping by communication types for a specific user.
        /// </summary>
        /// <param name="intUserID">It's user's id</param>
		/// <returns>DataTable</returns>
		public DataTable GetNewCommunicationCount(int intUserID)
        {
            // The two columns are declared before Fill, so the returned table has the same schema
            // even when the query fails or matches nothing. Fill maps the result columns onto them
            // by name.
            DataTable dtbNewCommunicationCount = new DataTable();
            dtbNewCommunicationCount.Columns.Add("CommType", Type.GetType("System.String"));
            dtbNewCommunicationCount.Columns.Add("RecCount", Type.GetType("System.Int32"));

            // Counts, per type, the rows that are new and unread for the user in either role,
            // leaving out E-Mail. The assignee clause requires AssignToID <> StaffID, so a record
            // the user assigned to themself is counted once, through the owner clause. Example:
            // user 7 owns two new unread Phone rows and was assigned one new unread Fax row by
            // staff 4, so the table gets (Phone, 2) and (Fax, 1).
            string strSQL = "SELECT CommType, Count(ID) as RecCount From Communication " +
                            " where CommType <> 'E-Mail' and ((ReadFlag = 'N' and IsNew = 'Yes' and StaffID = " + intUserID.ToString() + 
                            " ) or (AssignToReadFlag = 'N' and AssignToIsNew = 'Yes' and AssignToID <> StaffID and AssignToID = " + intUserID.ToString() +
                            " )) Group By CommType";
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                SqlDataAdapter dtaNewCommunicationCount = new SqlDataAdapter();
                dtaNewCommunicationCount.SelectCommand = new SqlCommand(strSQL, objConnection);

                // The connection is already open, so Fill uses it as it is and leaves it open.
                dtaNewCommunicationCount.Fill(dtbNewCommunicationCount);
                dtaNewCommunicationCount.Dispose();

                // Once counted, the rows lose their new marker, so the next call reports only
                // records that became new after this one. The two updates mirror the two clauses
                // of the count query but run outside any transaction. If the second fails, the
                // first stays applied and the catch still returns the filled table.
                if (dtbNewCommunicationCount.Rows.Count > 0)
                {
                    objCommand = new SqlCommand();
                    objCommand.Connection = objConnection;
                    strSQL = "UPDATE Communication Set IsNew = 'No' " +
                             " where CommType <> 'E-Mail' and ReadFlag = 'N' and IsNew = 'Yes' and StaffID = " + intUserID.ToString();
                    objCommand.CommandText = strSQL;
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                    // Uses the same AssignToID <> StaffID rule as the count, so self-assigned rows
                    // keep their AssignToIsNew value.
                    strSQL = "UPDATE Communication Set AssignToIsNew = 'No' " +
                             " where CommType <> 'E-Mail' and AssignToReadFlag = 'N' and AssignToIsNew = 'Yes' and AssignToID <> StaffID and AssignToID = " + intUserID.ToString();
                    objCommand.CommandText = strSQL;
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                    objCommand.Dispose();
                }
                // Only this method in the file closes the connection on its success path; on
                // failure it stays in whatever state the exception left it.
                objConnection.Close();

                return dtbNewCommunicationCount;
			}
			catch
			{
                // Any failure returns the table as filled so far: empty if the query failed, or
                // with counts if only a reset update failed.
                return dtbNewCommunicationCount;
			}
        }

        /// <summary>
        /// Get New Communication Count.
        /// </summary>
        /// <param name="intUserID">It's user's id</param>
        /// <param name="strCommType">It's Communication Type</param>
        /// <returns>Integer</returns>
        public int GetNewCommunicationCount(int intUserID, string strCommType)
        {
            // Returns how many records of strCommType are new and unread for intUserID: the count
            // as owner plus the count as assignee of someone else's record. It clears the new
            // markers of the rows it counted. Returns 0 on any exception, even if some markers
            // were already cleared.
            int intTotalCommCount = 0;
            int intRecCount = 0;

            // Unlike the table overload, the owner count does not exclude E-Mail; the caller's
            // strCommType alone selects the type.
            string strSQL = "SELECT Count(ID) as RecCount From Communication " +
                            " where ReadFlag = 'N' and CommType = @CommType and IsNew = 'Yes' and StaffID = " + intUserID.ToString();
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand();
                objCommand.Connection = objConnection;

                objCommand.CommandText = strSQL;
                AddCharParameter(objCommand, "@CommType", strCommType);
                // Count(ID) always yields one row, so Read succeeds whenever the query runs. The
                // reader must be closed before the same connection can run the next statement.
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intRecCount = Convert.ToInt32(objReader["RecCount"].ToString());

                objReader.Close();
                // Parameters are cleared after every statement and @CommType is added again, so
                // each statement starts with exactly the parameters it names.
                objCommand.Parameters.Clear();

                // With zero owner rows there is nothing to reset, and intTotalCommCount stays 0
                // for now.
                if (intRecCount > 0)
                {
                    strSQL = "UPDATE Communication Set IsNew = 'No' " +
                             " where ReadFlag = 'N' and CommType = @CommType and IsNew = 'Yes' and StaffID = " + intUserID.ToString();

                    objCommand.CommandText = strSQL;
                    AddCharParameter(objCommand, "@CommType", strCommType);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();

                    // Clears AssignToIsNew only on records where the user is both staff owner and
                    // assignee, because the assignee count below excludes those rows. Together the
                    // two resets leave no counted self-assigned row marked new in either column.
                    strSQL = "UPDATE Communication Set AssignToIsNew = 'No' " +
                             " where ReadFlag = 'N' and CommType = @CommType and AssignToIsNew = 'Yes' and StaffID = " + intUserID.ToString() +  " and AssignToID = " + intUserID.ToString();

                    objCommand.CommandText = strSQL;
                    AddCharParameter(objCommand, "@CommType", strCommType);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();

                    intTotalCommCount = intRecCount;
                }

                // Reset so the assignee count below is not mixed with the owner count already
                // copied into the total.
                intRecCount = 0;

                // Same rule as the table overload: only records assigned to the user by someone
                // else, checked on the assignee's own read and new flags. The command object is
                // reused, still without a transaction, so each statement commits on its own.
                objCommand.CommandText = "SELECT Count(ID) as RecCount From Communication " +
                                         " where AssignToReadFlag = 'N' and CommType = @CommType and AssignToIsNew = 'Yes' and AssignToID <> StaffID and AssignToID = " + intUserID.ToString();
                AddCharParameter(objCommand, "@CommType", strCommType);
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intRecCount = Convert.ToInt32(objReader["RecCount"].ToString());

                objReader.Close();
                objCommand.Parameters.Clear();

                if (intRecCount > 0)
                {
                    objCommand.CommandText = "UPDATE Communication Set AssignToIsNew = 'No' " +
                                             " where AssignToReadFlag = 'N' and CommType = @CommType and AssignToIsNew = 'Yes' and AssignToID <> StaffID and AssignToID = " + intUserID.ToString();
                    AddCharParameter(objCommand, "@CommType", strCommType);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();

                    // Example: three new owner rows and two new assigned rows return 5. A second
                    // call straight after returns 0, because both sets of markers were cleared.
                    intTotalCommCount += intRecCount;
                }

                objCommand.Dispose();
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objCommand != null) objCommand.Dispose();
                // The total is discarded on failure, so a partial count is never returned.
                intTotalCommCount = 0;
            }

            return intTotalCommCount;
        }

        /// <summary>
        /// Sets Status to Draft for the record in intID in a one-statement transaction, and returns
        /// false with strErrMsg set on failure.
        /// </summary>
        public bool SetAsDraft()
		{
			try
			{
				if(objConnection.State==ConnectionState.Open)objConnection.Close();
				objConnection.Open();
        
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				objCommand.CommandText = "UPDATE Communication Set Status = 'Draft' where ID = @ID";

				AddIntParameter(objCommand, "@ID", intID);

				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();

				objTransaction.Commit();
        
				objCommand.Dispose();
        
				return true;                
			}
			catch(Exception err)
			{
                strErrMsg = err.ToString();
				strErrType = "System";
				if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}

        /// <summary>
        /// Set as Completed.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool MakeComplete(DateTime dtCompleteDateTime, bool boolCommunication)
		{
			try
			{
				// Fallback status id, used when no CommStatus row is described as Completed, so
				// the update still runs with 1.
				int intStatusID = 1;

				if(objConnection.State==ConnectionState.Open)objConnection.Close();
				objConnection.Open();
        
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

                // When true, the Communication row gets the Completed flag, the looked-up status
                // id, and dtCompleteDateTime in both CompletedOn and EndDate. When false, the Task
                // table gets only a TaskStatus text. Both paths stamp LastChangedBy and
                // LastChangedOn from the intLastChangedBy and dtLastChangedOn fields, which must
                // hold values before the call.
                if (boolCommunication)
                {
                    // The lookup runs inside the same transaction because the command carries it.
                    objCommand.CommandText = "Select ID from CommStatus Where Description = 'Completed'";
                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                        intStatusID = Convert.ToInt32(objReader["ID"].ToString());

                    // Closing the reader frees the connection for the UPDATE that follows; without
                    // multiple active result sets, a SqlConnection allows only one open reader.
                    objReader.Close();
                    objCommand.Parameters.Clear();

                    // The status id is concatenated into the text as an integer, while the other
                    // values go in as parameters.
                    objCommand.CommandText = "UPDATE Communication Set Completed = 'Yes', StatusID = " + intStatusID.ToString() + ",CompletedOn = @CompletedOn, EndDate = @EndDate, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID";

                    AddIntParameter(objCommand, "@ID", intID);
                    AddDateParameter(objCommand, "@CompletedOn", dtCompleteDateTime);
                    AddDateParameter(objCommand, "@EndDate", dtCompleteDateTime);
                    AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);
                    AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);

                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                else // Task, Event, Meeting
                {
                    objCommand.CommandText = "UPDATE TASK Set TaskStatus = 'Completed', LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intID);
                    AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);
                    AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);

                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

				objTransaction.Commit();
        
				objCommand.Dispose();
        
				return true;                
			}
			catch(Exception err)
			{
                strErrMsg = err.ToString();
				strErrType = "System";
				if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
        }

        /// <summary>
        /// Set as Completed.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool MakeCompleteAndSendToHistory(DateTime dtCompleteDateTime)
        {
            try
            {
                int intStatusID = 1;

                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                // Same status lookup and fallback to 1 as MakeComplete.
                objCommand.CommandText = "Select ID from CommStatus Where Description = 'Completed'";
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intStatusID = Convert.ToInt32(objReader["ID"].ToString());

                objReader.Close();
                objCommand.Parameters.Clear();

                // Both statements mark the row completed, but each sets only the history flag for
                // the role intOwnerID holds. Without a grid fetch the owner is the user making
                // the change. When that user is neither owner nor assignee, nothing changes and
                // the method still returns true.
                if (intOwnerID < 1) intOwnerID = intLastChangedBy;
                // Both statements share the five parameters added below and run as one batch.
                // Setting intOwnerID above persists on the instance, so later calls on the same
                // object, such as UpdateHistory, also see this owner.
                objCommand.CommandText = "UPDATE Communication Set Completed = 'Yes', History = 'Yes', StatusID = " + intStatusID.ToString() + ",CompletedOn = @CompletedOn, EndDate = @EndDate, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID and StaffID=" + intOwnerID+"; ";                
                objCommand.CommandText = objCommand.CommandText + " UPDATE Communication Set Completed = 'Yes', AssignToHistory = 'Yes', StatusID = " + intStatusID.ToString() + ",CompletedOn = @CompletedOn, EndDate = @EndDate, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID and AssignToID=" + intOwnerID;                

                AddIntParameter(objCommand, "@ID", intID);
                AddDateParameter(objCommand, "@CompletedOn", dtCompleteDateTime);
                AddDateParameter(objCommand, "@EndDate", dtCompleteDateTime);
                AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);
                AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);

                // If the second statement fails, the rollback undoes the first as well, since both
                // ran in this transaction.
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Set as Completed.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool MakeCompleteAndSendToHistory_ForAll(DateTime dtCompleteDateTime)
        {
            try
            {
                int intStatusID = 1;

                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                objCommand.CommandText = "Select ID from CommStatus Where Description = 'Completed'";
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intStatusID = Convert.ToInt32(objReader["ID"].ToString());

                objReader.Close();
                objCommand.Parameters.Clear();

                // Marks the record completed and sets both History and AssignToHistory without
                // checking who the owner or assignee is, so both roles end with the same history
                // state.
                objCommand.CommandText = " UPDATE Communication Set Completed = 'Yes',AssignToHistory = 'Yes',History = 'Yes', StatusID = " + intStatusID.ToString() + ",CompletedOn = @CompletedOn, EndDate = @EndDate, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn where ID = @ID";
                AddIntParameter(objCommand, "@ID", intID);
                AddDateParameter(objCommand, "@CompletedOn", dtCompleteDateTime);
                AddDateParameter(objCommand, "@EndDate", dtCompleteDateTime);
                AddIntParameter(objCommand, "@LastChangedBy", intLastChangedBy);
                AddDateParameter(objCommand, "@LastChangedOn", dtLastChangedOn);

                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Get the latest campaign name.
        /// </summary>
        /// <returns>String</returns>
        public string GetLatestCampain()
        {
            string strCampaign = "";
            // This local intID hides the instance field of the same name, so the record id used by
            // the update methods is left untouched.
            int intID = 0;

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                // Uses the class-level strSQL field for the text, overwriting whatever it held.
                strSQL = "SELECT MAX(ID) AS LATESTID FROM Campaign";
                objCommand = new SqlCommand(strSQL, objConnection);
                objReader = objCommand.ExecuteReader();

                // On an empty Campaign table MAX returns NULL, which becomes an empty string and
                // makes Convert.ToInt32 throw. The catch then returns the empty name with
                // strErrMsg set.
                if (objReader.Read())
                    intID = Convert.ToInt32(objReader["LATESTID"].ToString());

                objReader.Close();
                objCommand.Dispose();

                // The highest id is taken as the latest campaign, and a name is returned only if
                // that row exists.
                strSQL = "SELECT CampName FROM Campaign WHERE ID = @ID";

                objCommand = new SqlCommand(strSQL, objConnection);
                AddIntParameter(objCommand, "@ID", intID);

                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    strCampaign = objReader["CampName"].ToString();

                objReader.Close();
                objCommand.Dispose();


			}
			catch(Exception err)
			{
                strErrMsg = err.ToString();
				strErrType = "System";
			}

            return strCampaign;
        }

        /// <summary>
        /// Get Supplier ID.
        /// </summary>
        /// <returns>Integer</returns>
        public int GetSupplierID(string strSupplierName)
        {
            int intSupplierID = 0;
            // Matches the supplier through its linked Name row, comparing names as the database
            // collation decides. When several suppliers share the name, only the first row read is
            // used; when none matches, the result is 0.
            strSQL = "SELECT S.ID FROM Supplier S,Name N WHERE S.NameID = N.ID and N.Name = @Name";
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand(strSQL, objConnection);
                AddCharParameter(objCommand, "@Name", strSupplierName);
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intSupplierID = Convert.ToInt32(objReader["ID"]);

                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
            }

            return intSupplierID;
        }

        /// <summary>
        /// Get Staff ID by passing in a sender email address.
        /// </summary>
        /// <returns>Integer</returns>
        public int GetStaffID(string strEMailAddress)
        {
            int intStfID = 0;
            // Maps a sending address to a staff id through MailSettings. When several rows share
            // the address, the first row read wins.
            strSQL = "Select StaffID FROM MailSettings Where EMail = @EMail";

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand(strSQL, objConnection);
                AddCharParameter(objCommand, "@EMail", strEMailAddress);
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                    intStfID = Convert.ToInt32(objReader["StaffID"].ToString());

                objReader.Close();
                objCommand.Dispose();

                return intStfID;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                // Returns 0 both when no row matches and on failure; this catch sets strErrMsg but
                // leaves strErrType as it was.
                return 0;
            }
        }

        /// <summary>
        /// Builds a display label for a sending address from MailSettings. A staff id of 0 matches
        /// on the address alone; any other value also requires that staff id. Returns an empty
        /// string when nothing matches or the query fails.
        /// </summary>
        public string GetSenderAccount(string strEMailOnly, int intStfID)
        {
            //GET ACCOUNT NAME
            string strAccountName = "";

            if (intStfID == 0)
                strSQL = "Select AccountName FROM MailSettings Where EMail = @EMail";
            else
                strSQL = "Select AccountName FROM MailSettings Where EMail = @EMail and StaffID = " + intStfID.ToString();


            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand(strSQL, objConnection);
                AddCharParameter(objCommand, "@EMail", strEMailOnly);
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                {
                    strAccountName = objReader["AccountName"].ToString();
                    // The label is the address, then five spaces, then the account name in
                    // parentheses; for an account named Sales the part after the spaces is
                    // (Sales).
                    strAccountName = strEMailOnly + "     (" + strAccountName + ")";
                }

                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
            }

            return strAccountName;
        }

        /// <summary>
        /// Pulls the bare address out of a display string by scanning outward from the first @
        /// until a character from charArray is hit on each side. Returns an empty string for null,
        /// empty or @-less input, and the input unchanged if any step throws.
        /// </summary>
        private string GetEmailAddressOnly(string strEmailAddress)
        {
            //USE INDEXOF
            if (strEmailAddress == null)
            {
                return "";
            }
            if (strEmailAddress.Length > 0)
            {
                try
                {
                    // Characters that end an address on either side: commas, semicolons, spaces,
                    // angle and square brackets, and the colon.
                    char[] charArray = { ',', ';', ' ', '<', '>', ':', '[', ']' };
                    string strAddressOnly = "";
                    int intStartAddressOnly = 0;
                    int intEndAddressOnly = 0;
                    int intMaximumAddress = strEmailAddress.Length;
                    // Example: in "abc <u@d>" the @ is at 6. Scanning left, "<u" is the first
                    // slice containing a separator, so the start becomes 4 + 1 = 5. Scanning
                    // right, "@d>" is the first slice with one, found at 6, so the end becomes 6 +
                    // 3 - 1 = 8. The result is Substring(5, 3), which is u@d. With no separator on
                    // a side, the start stays 0 or the end stays at the string length.
                    int intPosOfAt = strEmailAddress.IndexOf(@"@");
                    if (intPosOfAt > -1)
                    {
                        //@ in the middle of string or @ will not be at start or end 
                        //find left part of address
                        for (int d = intPosOfAt - 1; d >= 0; d--)
                        {//loop back from @ to find any special chars
                            // Each pass widens the slice by one character to the left, so the
                            // first slice holding a separator has it at its front.
                            strAddressOnly = strEmailAddress.Substring(d, intPosOfAt - d);
                            intEndAddressOnly = strAddressOnly.IndexOfAny(charArray);
                            if (intEndAddressOnly > -1)
                            {
                                // The start goes one past that separator, whose position is found
                                // by searching for the slice text from the beginning of the
                                // string.
                                intStartAddressOnly = strEmailAddress.IndexOf(strAddressOnly) + 1;
                                break;
                            }
                        }
                        //find right part of string
                        for (int d = intPosOfAt + 1; d < intMaximumAddress + 1; d++)
                        {//loop forward from @ to find any special chars
                            // Slices grow rightward from the @ itself, and d runs up to the full
                            // length, so the last slice reaches the end of the string.
                            strAddressOnly = strEmailAddress.Substring(intPosOfAt, d - intPosOfAt);
                            intEndAddressOnly = strAddressOnly.IndexOfAny(charArray);
                            if (intEndAddressOnly > -1)
                            {
                                // The end index is the slice's last character, the separator, so
                                // the Substring below excludes it.
                                intMaximumAddress = strEmailAddress.IndexOf(strAddressOnly, intStartAddressOnly) + strAddressOnly.Length - 1;
                                break;
                            }
                        }
                        //build address
                        strAddressOnly = strEmailAddress.Substring(intStartAddressOnly, intMaximumAddress - intStartAddressOnly);

                        return strAddressOnly;
                    }
                    else
                        return "";
                }
                catch
                {
                    // Any exception, such as an out-of-range Substring, returns the original text.
                    return strEmailAddress;
                }
            }
            else
                return "";

        }

        /// <summary>
        /// Returns the NewMailCount stored on the staff row. When boolResetCount is true it also
        /// sets the column to zero, so the value returned is the count from before the reset. No
        /// transaction wraps the read and the reset.
        /// </summary>
        public int GetNewMailCount(int intStfID, bool boolResetCount)
        {
            int intNewMailCount = 0;

            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand();
                objCommand.Connection = objConnection;

                objCommand.CommandText = "Select NewMailCount from Staff Where ID = @ID";
                AddIntParameter(objCommand, "@ID", intStfID);
                SqlDataReader drStaff = objCommand.ExecuteReader();

                if (drStaff.Read())
                {
                    try
                    {
                        // A NULL or non-numeric column gives an empty or unparsable string, and
                        // the inner catch treats it as 0 instead of failing the whole call.
                        intNewMailCount = Convert.ToInt32(drStaff["NewMailCount"].ToString());
                    }
                    catch
                    {
                        intNewMailCount = 0;
                    }
                }

                drStaff.Close();
                objCommand.Parameters.Clear();

                // The reset is skipped when the count is already 0, since the write would change
                // nothing.
                if (intNewMailCount > 0)
                {
                    if (boolResetCount)
                    {
                        objCommand.CommandText = "UPDATE Staff Set NewMailCount = 0 where ID = @ID";
                        AddIntParameter(objCommand, "@ID", intStfID);
                        objCommand.ExecuteNonQuery();
                        objCommand.Parameters.Clear();
                    }
                }

                objCommand.Dispose();

                return intNewMailCount;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objCommand!=null) objCommand.Dispose();
                // On failure the count read so far is returned, which is 0 if the read itself
                // failed.
                return intNewMailCount;
            }
        }

        /// <summary>
        /// Increase the New Mail Count by one.
        /// </summary>
        /// <returns>Boolean</returns>
        private bool IncNewMailCount(int intStfID)
        {
            // Adds one to the staff row's NewMailCount by reading it, incrementing in code and
            // writing it back, all in one transaction. A missing staff row reads as 0; the UPDATE
            // then matches nothing and the method still returns true.
            int intNewMailCount = 0;
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                objCommand.CommandText = "Select NewMailCount from Staff Where ID = @ID";
                AddIntParameter(objCommand, "@ID", intStfID);
                objReader = objCommand.ExecuteReader();

                if (objReader.Read())
                {
                    try
                    {
                        intNewMailCount = Convert.ToInt32(objReader["NewMailCount"].ToString());
                    }
                    catch
                    {
                        intNewMailCount = 0;
                    }
                }

                objReader.Close();
                objCommand.Parameters.Clear();

                // Example: a stored 4 is written back as 5, and a NULL column is read as 0 and
                // written back as 1.
                intNewMailCount = intNewMailCount + 1;

                objCommand.CommandText = "UPDATE Staff Set NewMailCount = @NewMailCount where ID = @ID";
                AddIntParameter(objCommand, "@NewMailCount", intNewMailCount);
                AddIntParameter(objCommand, "@ID", intStfID);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Increase the New Communication Count by one.
        /// </summary>
        /// <returns>Boolean</returns>
        private bool IncNewCommCount(int intStfID, string strCommType)
        {
            // Adds one to the staff counter column that belongs to strCommType, using the same
            // read, increment and write-back pattern as IncNewMailCount inside one transaction.
            // Phone, Fax, Document, Memo and Scanned-Doc each map to their own column, and the
            // comparisons are exact and case-sensitive.
            int intNewCommCount = 0;
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;

                // The type values are distinct, so at most one of these blocks runs and
                // intNewCommCount is never carried from one block into another.
                if (strCommType == "Phone")
                {
                    objCommand.CommandText = "Select NewPhoneCount from Staff Where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                    {
                        try
                        {
                            intNewCommCount = Convert.ToInt32(objReader["NewPhoneCount"].ToString());
                        }
                        catch
                        {
                            intNewCommCount = 0;
                        }
                    }

                    objReader.Close();
                    objCommand.Parameters.Clear();

                    intNewCommCount = intNewCommCount + 1;

                    objCommand.CommandText = "UPDATE Staff Set NewPhoneCount = @NewCommCount where ID = @ID";
                    AddIntParameter(objCommand, "@NewCommCount", intNewCommCount);
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

                if (strCommType == "Fax")
                {
                    objCommand.CommandText = "Select NewFaxCount from Staff Where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                    {
                        try
                        {
                            intNewCommCount = Convert.ToInt32(objReader["NewFaxCount"].ToString());
                        }
                        catch
                        {
                            intNewCommCount = 0;
                        }
                    }

                    objReader.Close();
                    objCommand.Parameters.Clear();

                    intNewCommCount = intNewCommCount + 1;

                    objCommand.CommandText = "UPDATE Staff Set NewFaxCount = @NewCommCount where ID = @ID";
                    AddIntParameter(objCommand, "@NewCommCount", intNewCommCount);
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

                if (strCommType == "Document")
                {
                    objCommand.CommandText = "Select NewDocumentCount from Staff Where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                    {
                        try
                        {
                            intNewCommCount = Convert.ToInt32(objReader["NewDocumentCount"].ToString());
                        }
                        catch
                        {
                            intNewCommCount = 0;
                        }
                    }

                    objReader.Close();
                    objCommand.Parameters.Clear();

                    intNewCommCount = intNewCommCount + 1;

                    objCommand.CommandText = "UPDATE Staff Set NewDocumentCount = @NewCommCount where ID = @ID";
                    AddIntParameter(objCommand, "@NewCommCount", intNewCommCount);
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

                if (strCommType == "Memo")
                {
                    objCommand.CommandText = "Select NewMemoCount from Staff Where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                    {
                        try
                        {
                            intNewCommCount = Convert.ToInt32(objReader["NewMemoCount"].ToString());
                        }
                        catch
                        {
                            intNewCommCount = 0;
                        }
                    }

                    objReader.Close();
                    objCommand.Parameters.Clear();

                    intNewCommCount = intNewCommCount + 1;

                    objCommand.CommandText = "UPDATE Staff Set NewMemoCount = @NewCommCount where ID = @ID";
                    AddIntParameter(objCommand, "@NewCommCount", intNewCommCount);
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

                if (strCommType == "Scanned-Doc")
                {
                    objCommand.CommandText = "Select NewScannDocCount from Staff Where ID = @ID";
                    AddIntParameter(objCommand, "@ID", intStfID);

                    objReader = objCommand.ExecuteReader();

                    if (objReader.Read())
                    {
                        try
                        {
                            intNewCommCount = Convert.ToInt32(objReader["NewScannDocCount"].ToString());
                        }
                        catch
                        {
                            intNewCommCount = 0;
                        }
                    }

                    objReader.Close();
                    objCommand.Parameters.Clear();

                    intNewCommCount = intNewCommCount + 1;

                    objCommand.CommandText = "UPDATE Staff Set NewScannDocCount = @NewCommCount where ID = @ID";
                    AddIntParameter(objCommand, "@NewCommCount", intNewCommCount);
                    AddIntParameter(objCommand, "@ID", intStfID);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }

                // For a type that matches none of the blocks, no statement runs; the empty
                // transaction is committed and the method returns true.
                objTransaction.Commit();

                objCommand.Dispose();

                return true;
            }
            catch (Exception err)
            {
                strErrMsg = err.ToString();
                strErrType = "System";
                if (objTransaction != null && objTransaction.Connection != null) objTransaction.Rollback();
                if (objCommand != null) objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Expands a comma-separated SMS recipient list. Each trimmed entry that names an SMSGroup
        /// is replaced by the group's non-blank contact numbers, and any other entry is kept as
        /// typed. Example: "Team, 123", where Team holds 11 and 22, returns 11,22,123. Duplicates
        /// are not removed, and blank entries are dropped.
        /// </summary>
        public string DesolveSMSGroup(string strSMSRecipients)
        {
            // A null input throws here, outside any try block; an empty one returns an empty
            // string without touching the database.
            if (strSMSRecipients.Length == 0) return "";

            string[] arrMobileNumber=null;
            arrMobileNumber = strSMSRecipients.Split(',');

            string strMobileNumber, strMobileNumberTemp, strRecipientTemp;
            bool boolIsGroup;

            strRecipientTemp = "";
            foreach (object objMobileNumber in arrMobileNumber)
            {
                strMobileNumberTemp = objMobileNumber.ToString().Trim();

                if (strMobileNumberTemp.Length > 0)
                {
                    try
                    {
                        // The connection is closed and reopened once per entry, through the
                        // Connection property rather than the objConnection field the other
                        // methods use.
                        if (this.Connection.State == ConnectionState.Open) this.Connection.Close();
                        this.Connection.Open();

                        boolIsGroup = false;
                        objCommand = new SqlCommand("Select ContactNumber from SMSGroup where GroupName = @GroupName", this.Connection);
                        AddCharParameter(objCommand, "@GroupName", strMobileNumberTemp);
                        objReader = objCommand.ExecuteReader();

                        // Every row of the group is appended with a leading comma. The flag
                        // records that the name matched at least one row, even if all its numbers
                        // are blank.
                        while (objReader.Read())
                        {
                            boolIsGroup = true;

                            strMobileNumber = objReader["ContactNumber"].ToString().Trim();
                            if (strMobileNumber.Length > 0)
                                strRecipientTemp = strRecipientTemp + "," + strMobileNumber;
                        }

                        // A name with no group rows is treated as a number in its own right and
                        // appended unchanged.
                        if (!boolIsGroup)
                            strRecipientTemp = strRecipientTemp + "," + strMobileNumberTemp;

                        objReader.Close();
                        objCommand.Dispose();
                    }
                    catch (Exception err)
                    {
                        // A failed lookup keeps whatever was appended before the exception and
                        // moves on to the next entry, so that entry may be missing from the
                        // result.
                        strErrMsg = err.ToString();
                        strErrType = "System";
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }

            // Every append starts with a comma, so dropping the first character removes the single
            // leading one.
            if (strRecipientTemp.Length > 0) strRecipientTemp = strRecipientTemp.Substring(1);
            return strRecipientTemp;
        }

	}
}
