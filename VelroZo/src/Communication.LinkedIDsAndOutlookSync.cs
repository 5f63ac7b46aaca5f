/*
 * Two lookups over client and mail data that share the class's objConnection field and catch their
 * own exceptions, recording them in strErrMsg and strErrType instead of throwing. GetLinkedIDs
 * runs six queries one after another on a single open connection. It appends every client id they
 * return to a comma-separated list and ends the list with the selected id itself.
 * FetchGridDataForOutlookSync builds one SELECT over Communication for e-mail rows of the selected
 * user and fills a DataTable through a SqlDataAdapter. It reads the direction from the
 * strDirection field, so that field must be set before the call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Communication
	{
		/// <summary>
		/// Fetches the client id from the family (children, parents)
		/// of a given selected client.  
		/// </summary>
		/// <param name="intSelectionID">int the id of the client selected</param>
		/// <returns>string</returns>
		private string GetLinkedIDs(int intSelectionID)
		{
			string strLinkedIDs = "";
			string strSQL = "";
			try
			{
				// The connection is a shared field, so it is closed first; calling Open on an
				// already open connection would throw.
				if (objConnection.State == ConnectionState.Open)
				{
					objConnection.Close();
				}
				objConnection.Open();
				
				//first, get the linked child id gor a given client
				strSQL="SELECT ChildID AS ClientID FROM ClientLink WHERE MasterID = (SELECT ID from Client WHERE ID=@ID)";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					// Each id is written with a trailing comma, and duplicates are not removed, so
					// an id found by several queries appears several times.
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				// Each reader is closed before the next ExecuteReader because a SqlConnection
				// allows only one open reader at a time by default.
				objReader.Close();
				//get the master client for a give client
				strSQL="SELECT MasterID AS ClientID FROM ClientLink WHERE ChildID = (SELECT ID from Client WHERE ID=@ID)";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				objReader.Close();
				
				//get the sibling children clients for a give client
				strSQL="SELECT ChildID AS ClientID FROM ClientLink WHERE MasterID = (SELECT MasterID from ClientLink WHERE ChildID=@ID) ";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				objReader.Close();
				
				//get the direct children for a given client
				strSQL="SELECT ID AS ClientID FROM Client WHERE ParentID = (SELECT ID from Client WHERE ID=@ID)";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				objReader.Close();
								
				//get the descendant for a give client
				strSQL="SELECT ID AS ClientID FROM Client WHERE ParentID = (SELECT ParentID from Client WHERE ID=@ID and ParentID <> 0 and ParentID <> @ID)";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				objReader.Close();
				
				//get the decendant parents for a give client
				strSQL="SELECT ID AS ClientID FROM Client WHERE ID = (SELECT ParentID from Client WHERE ID=@ID and ParentID <> 0 and ParentID <> @ID)";
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Clear();
				AddIntParameter(objCommand, "@ID", intSelectionID);
				objReader = objCommand.ExecuteReader();
				while (objReader.Read())
				{
					strLinkedIDs = strLinkedIDs + objReader["ClientID"].ToString() + ",";
				}
				objReader.Close();
				
				
				 
				objCommand.Dispose();
				objConnection.Close();
				
				// Example: ids 5 and 7 found for client 3 give "5,7," then "5,7" then "5,7,3". If
				// nothing is found, the empty string becomes just "3".
				if (strLinkedIDs.EndsWith(","))
				{
					strLinkedIDs = strLinkedIDs.Substring(0, strLinkedIDs.Length - 1);
				}
                if (strLinkedIDs.Length > 0)
                {
                    strLinkedIDs = strLinkedIDs + "," + intSelectionID.ToString();
                }
                else
                {
                    strLinkedIDs += intSelectionID.ToString();
                }
				return strLinkedIDs;
			}
			catch (System.Exception Ex)
			{
				strErrMsg  = Ex.ToString();
				strErrType = "System";
				// Any failure in the queries discards the ids gathered so far and returns only the
				// selected id. One such failure is a scalar subquery that returns more than one
				// row.
				strLinkedIDs = intSelectionID.ToString();
				return strLinkedIDs;
			}
		}

        /// <summary>
        /// Returns e-mail rows sent by, or assigned to, intSelectionID in the direction held by
        /// strDirection.
        /// </summary>
        public DataTable FetchGridDataForOutlookSync(string strIDType, int intSelectionID, int intLogonUserID, bool boolTaskTableAlso)
        {

            string strSQL = "";

            strSQL = "SELECT C.ID, C.MessageID, C.Subject, C.FromAddress,  C.ToAddress, ";
            strSQL += "C.CCAddress,C.BCCAddress,C.StartDate,";

            // ReadFlag1 reports the assignee's own read flag when the selected user received the
            // mail by assignment rather than being its staff owner. Otherwise it reports the
            // normal ReadFlag.
            strSQL += "ReadFlag1 = CASE WHEN C.StaffID <> C.AssignToID and C.AssignToID = @SelectionID THEN C.AssignToReadFlag ELSE C.ReadFlag END, ";
            strSQL += "C.Body,C.HasAttachment,C.Attachments,CT.Description as CallType ";

            strSQL += "From Communication C ";
            strSQL += "Left Join Staff S on C.StaffID = S.ID ";
            strSQL += "Left Join Department D on S.DeptID = D.ID ";
            strSQL += "Left Join CommType CT on C.CallTypeID = CT.ID ";
            strSQL += "Where C.CommType = 'E-Mail' ";

            // Only outgoing mail is restricted to rows whose Status is Sent; incoming rows of any
            // status are kept.
            if(strDirection.Trim() == "Out")
                strSQL += "and C.Status='Sent' ";

            strSQL = strSQL + "and C.Direction = @Direction ";
            strSQL += "and  ((C.StaffID = @SelectionID ) ";
            // This branch adds mails assigned to the user by another staff member. AssignToID <> 0
            // leaves out rows with no assignee.
            strSQL += "or (C.AssignToID = @SelectionID and C.StaffId<>C.AssignToID and C.AssignToID<>0 )) ";

            DataTable dtCommunications = new DataTable();
            strSQL = strSQL.Trim();
            int intLen = strSQL.Length;
            if (strSQL.Substring(intLen - 3, 3) == "and")
                strSQL = strSQL.Substring(0, strSQL.Length - 3);
            try
            {
                SqlDataAdapter objDataAdapt = new SqlDataAdapter();
                // The connection is left closed so that Fill opens it and closes it again after
                // reading.
                if (objConnection.State != ConnectionState.Closed)
                    objConnection.Close();
                objDataAdapt.SelectCommand = new SqlCommand(strSQL, objConnection);
                objDataAdapt.SelectCommand.Parameters.Add(new SqlParameter("@SelectionID", SqlDbType.Int));
                objDataAdapt.SelectCommand.Parameters["@SelectionID"].Value = intSelectionID;
                objDataAdapt.SelectCommand.Parameters.AddWithValue("@Direction", strDirection.Trim());
                objDataAdapt.Fill(dtCommunications);

            }
            catch (System.Data.SqlClient.SqlException Ex)
            {
                strErrMsg = Ex.Message.ToString();
                MessageBox.Show(strErrMsg);
                strErrType = "System";
            }

            // If a SqlException is caught, the message is shown to the user and the table is
            // returned as filled before the error, usually empty.
            return dtCommunications;
        }
	}
}
