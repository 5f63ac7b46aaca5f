/*
 * Decides whether a client record may be deleted and, once that is settled, removes the client and
 * the rows that hang off it from SQL Server. IsClientDeletable and IsCurrencyChangeable count
 * references to a client in other tables and put a reason in ErrorMsg when they refuse. The delete
 * path runs a prepare step and then a delete step for jobs, recurring jobs and contacts. Each
 * prepare step reads the rows into a DataTable and uses IsAddressDeletable or IsNameDeletable to
 * flag which linked addresses and names are used nowhere else. The delete step then removes the
 * rows and the flagged addresses inside its own transaction. All methods share the instance's
 * sqlConn, sqlComm, sqlTran and oReader, and each one closes the connection before reopening it,
 * so these calls must run one after another and never inside each other.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using DevExpress.XtraEditors;

namespace VelroZo
{
    public partial class Client
    {
        /// <summary>
        /// Returns true only when none of the nine reference checks finds a row for iClientID. The
        /// checks run in a fixed order and stop at the first hit, so ErrorMsg describes only the
        /// first blocking reference. For example, a client with both Journal and Workflow rows is
        /// reported as having a transaction, not a workflow.
        /// </summary>
        public bool IsClientDeletable(int iClientID)
        {
            // The label from GetClientProspectType is put into every refusal message, so the same
            // text works for each kind of record this ID can refer to.
            String clientType = GetClientProspectType(iClientID);
            // Each IsClientExists call also returns true when its query throws, so a database
            // failure makes the client look referenced and the method returns false.
            if (IsClientExists("WIP", "ClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("JOURNAL", "ClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("WORKSCHEDULE", "ClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("CLIENT", "ParentID", iClientID))
            {
                // A hit here means another client row points to this one through ParentID. The
                // self-reference filter added in IsClientExists keeps a client that is its own
                // parent from blocking itself.
                this.ErrorMsg = "This " + clientType + " has been defined as a Group \nfor one of more Clients, cannot delete";
                return false;
            }
            else if (IsClientExists("ClientReceipt", "ClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("ClientPayments", "ClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("ClientTransfers", "FromClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("ClientTransfers", "ToClientID", iClientID))
            {
                this.ErrorMsg = "Transaction already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else if (IsClientExists("Workflow", "ClientID", iClientID))
            {
                this.ErrorMsg = "Workflow already exists for this " + clientType + ", cannot delete";
                return false;
            }
            else
                return true;
        }


        /// <summary>
        /// Counts rows in strTableName whose strFieldName equals intClntID and returns true when
        /// the count is above zero. The table and field names are joined into the SQL text as
        /// given, and only the ID value is passed as a parameter.
        /// </summary>
        private bool IsClientExists(string strTableName, string strFieldName, Int32 intClntID)
        {
            Int32 ReccCount = 0;
            // Builds the query in the shared strSQL field, not a local variable, so any later use
            // of strSQL on this instance sees this text.
            strSQL = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where " + strFieldName + " = @ClntID ";

            // For the ParentID lookup, rows where ID equals ParentID are excluded. With ClientID
            // 7, a row with ID 7 and ParentID 7 is not counted, but a row with ID 9 and ParentID 7
            // is.
            if (strFieldName == "ParentID")
                strSQL += "And ID <> ParentID ";

            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                // The shared connection may still be open from an earlier call. Closing it first
                // lets Open below run without throwing because the connection is already open.
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                // The parameter is added before Open. Only ExecuteReader needs the connection to
                // be open.
                AddIntParameter(sqlComm, "@ClntID", intClntID);
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();

                if (oReader.Read())
                {
                    // COUNT always returns one row, so Read succeeds on a normal run. The value is
                    // read through ToString and Convert.ToInt32 instead of a typed getter.
                    ReccCount = Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();

                if (ReccCount > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                // On any error the exception text goes into ErrorMsg and the method reports that
                // rows exist, so a failed lookup blocks the deletion instead of allowing it.
                sqlComm.Connection.Close();
                this.ErrorMsg = ex.ToString();
                return true;
            }
        }

        /// <summary>
        /// Allows a currency change only when the client has no Journal rows. It returns true for a
        /// count of 0 and false for any positive count.
        /// </summary>
        public bool IsCurrencyChangeable(Int32 intClntID)
        {
            Int32 ReccCount = 0;
            // Only the Journal table is checked here. WIP, receipts, payments and the other tables
            // that IsClientDeletable looks at do not affect this answer.
            strSQL = "Select Count(ID) as RecCount from Journal where ClientID = @ClntID ";

            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                    sqlComm.Connection.Close();
                AddIntParameter(sqlComm, "@ClntID", intClntID);
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();

                if (oReader.Read())
                {
                    ReccCount = Convert.ToInt32(oReader["RecCount"].ToString());
                }
                oReader.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();

                // The result is inverted compared with IsClientExists: rows found means the
                // currency cannot be changed.
                if (ReccCount > 0)
                    return false;
                else
                    return true;

            }
            catch (Exception ex)
            {
                sqlComm.Connection.Close();
                this.ErrorMsg = ex.ToString();
                // A failed query is treated like an existing journal entry, so the currency stays
                // locked and ErrorMsg holds the exception text.
                return false;
            }
        }

        /// <summary>
        /// Deletes every Job row of the current client (this.ID) together with its contacts and any
        /// job addresses flagged as deletable. It returns true when there is nothing to delete or
        /// when the job transaction commits, and false after a rollback.
        /// </summary>
        private bool DeleteJobs()
        {
            // The flags are worked out before any delete runs, because IsAddressDeletable counts
            // references that these deletes would remove.
            DataTable dtbl = PrepareJobDelete();
            if (dtbl == null)
                return true;
            else if (dtbl.Rows.Count == 0)
                return true;

            // Contacts are removed job by job before the job transaction starts. DeleteContacts
            // closes and reopens sqlConn and replaces sqlComm and sqlTran, so calling it inside
            // the transaction below would break that transaction. Each contact batch commits on
            // its own, separately from the job rows.
            foreach (DataRow dr in dtbl.Rows)
            {
                DeleteContacts("Job", SetIntegerValue(dr["ID"]));
            }

            // Starts from a closed connection so that Open cannot throw because the connection is
            // already open after the contact deletions.
            if (sqlConn.State == ConnectionState.Open)
                sqlConn.Close();
            sqlConn.Open();
            // All job and address deletes for this client share one transaction, so a failure on
            // any row rolls back every job row deleted in this call.
            sqlTran = sqlConn.BeginTransaction();
            sqlComm = new SqlCommand();
            sqlComm.Transaction = sqlTran;
            sqlComm.Connection = sqlConn;
            try
            {
                // The loop runs over the same rows that PrepareJobDelete returned, in ascending
                // job ID order.
                foreach (DataRow dr in dtbl.Rows)
                {
                    sqlComm.CommandText = "DELETE FROM JOB WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["ID"]));
                    sqlComm.ExecuteNonQuery();
                    // The same SqlCommand is reused for every statement. Clearing the parameters
                    // keeps the next AddIntParameter from adding a second @ID next to the old one.
                    sqlComm.Parameters.Clear();

                    // Only a flag of exactly "Yes" deletes the address. "No" means it is used
                    // elsewhere, and an empty flag means the slot had no usable ID.
                    if (dr["DelAddr1"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID1"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr2"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID2"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr3"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID3"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                }
                // Commit happens once, after all rows are processed. Only then is the connection
                // closed and the command disposed.
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                this.strErrMsg = ex.ToString();
                // The exception text goes into strErrMsg, not ErrorMsg, which the prepare and
                // check methods write. Callers must read the right field for each path.
                sqlTran.Rollback();
                sqlConn.Close();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Reads the current client's jobs into a DataTable and adds three text flags that say
        /// whether each job address may be deleted with the job. The flags are "Yes" or "No", and
        /// they stay empty when the address ID is missing or not positive.
        /// </summary>
        private DataTable PrepareJobDelete()
        {
            DataTable dtbl = new DataTable();
            // The filter uses the instance's ID field, not a parameter, so the Client object must
            // already have its ID loaded before the delete path runs.
            string strSQL = "SELECT J.ID, J.AddrID1, J.AddrID2, J.AddrID3 FROM Job J WHERE J.ClientID = @ClientID Order By J.ID";
            Int32 address1ID, address2ID, address3ID;
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                // The SqlDbType.Int parameter is created first and its value is set afterwards
                // from this.ID.
                sqlComm.Parameters["@ClientID"].Value = ID;
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();

                // The address IDs are stored as strings because they come through ToString on the
                // reader values. A NULL column becomes an empty string and is turned into 0 later
                // by SetIntegerValue.
                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("AddrID1", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr1", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr2", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr3", Type.GetType("System.String"));
                while (oReader.Read())
                {
                    // The three flag columns start as empty strings and are filled in the loop
                    // after the reader and connection are closed. The loop calls
                    // IsAddressDeletable, which needs the shared connection for its own queries.
                    dtbl.Rows.Add(new object[] { oReader["ID"].ToString(), oReader["AddrID1"].ToString(), oReader["AddrID2"].ToString(), 
                                    oReader["AddrID3"].ToString(), "", "", "" });
                }
                oReader.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
            }
            catch (Exception e)
            {
                // If the read fails part way, the rows already added are kept and processed as
                // usual, and the error text is left in ErrorMsg.
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                this.ErrorMsg = e.ToString();
            }

            // An empty table is returned as is, which DeleteJobs treats as nothing to delete.
            if (dtbl.Rows.Count == 0)
                return dtbl;

            address1ID = 0;
            address2ID = 0;
            address3ID = 0;
            foreach (DataRow drow in dtbl.Rows)
            {
                // Example: an AddrID1 of "15" gives 15 and is checked. An empty string from a NULL
                // column makes Convert.ToInt32 throw, so SetIntegerValue returns 0 and the flag
                // stays empty.
                address1ID = SetIntegerValue(drow["AddrID1"]);
                if (address1ID > 0)
                {
                    // The "Job" option lets the address be shared with exactly one Job row, the
                    // one being deleted. Use by any other table or by a second job gives "No".
                    if (IsAddressDeletable("Job", address1ID))
                        drow["DelAddr1"] = "Yes";
                    else
                        drow["DelAddr1"] = "No";
                }

                address2ID = SetIntegerValue(drow["AddrID2"]);
                if (address2ID > 0)
                {
                    if (IsAddressDeletable("Job", address2ID))
                        drow["DelAddr2"] = "Yes";
                    else
                        drow["DelAddr2"] = "No";
                }

                address3ID = SetIntegerValue(drow["AddrID3"]);
                if (address3ID > 0)
                {
                    if (IsAddressDeletable("Job", address3ID))
                        drow["DelAddr3"] = "Yes";
                    else
                        drow["DelAddr3"] = "No";
                }
                // AcceptChanges marks the flag edits as unchanged. The table is only read
                // afterwards, so this does not affect which rows DeleteJobs processes.
                dtbl.AcceptChanges();
            }
            return dtbl;
        }

        /// <summary>
        /// Works like DeleteJobs but on RecurringJob rows. It does not delete contacts first, so
        /// only the recurring jobs and their flagged addresses are removed, all in one transaction.
        /// </summary>
        private bool DeleteRecJobs()
        {
            // The address flags are worked out before the transaction opens, because the checks
            // open and close the shared connection themselves.
            DataTable dtbl = PrepareRecJobDelete();
            if (dtbl == null)
                return true;
            else if (dtbl.Rows.Count == 0)
                return true;

            // A connection left open by the prepare step is closed first so that the transaction
            // starts on a freshly opened connection.
            if (sqlConn.State == ConnectionState.Open)
                sqlConn.Close();
            sqlConn.Open();
            sqlTran = sqlConn.BeginTransaction();
            sqlComm = new SqlCommand();
            sqlComm.Transaction = sqlTran;
            sqlComm.Connection = sqlConn;
            try
            {
                // Each RecurringJob row is deleted before its addresses, all under sqlTran, so a
                // failed address delete also undoes the row delete.
                foreach (DataRow dr in dtbl.Rows)
                {
                    sqlComm.CommandText = "DELETE FROM RECURRINGJOB WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["ID"]));
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    // As in DeleteJobs, only "Yes" removes the address. "No" and an empty flag
                    // leave it in place.
                    if (dr["DelAddr1"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID1"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr2"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID2"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr3"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID3"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                }
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // Failures are recorded in strErrMsg and everything done in this transaction is
                // rolled back before false is returned.
                this.strErrMsg = ex.ToString();
                sqlTran.Rollback();
                sqlConn.Close();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Same as PrepareJobDelete but reads RecurringJob rows for this.ID and checks addresses
        /// with the "RecurringJob" option, so sharing with one recurring job is allowed but sharing
        /// with a Job row is not.
        /// </summary>
        private DataTable PrepareRecJobDelete()
        {
            DataTable dtbl = new DataTable();
            // A local strSQL hides the shared field of the same name, so this query text does not
            // overwrite it.
            string strSQL = "SELECT J.ID, J.AddrID1, J.AddrID2, J.AddrID3 FROM RecurringJob J WHERE J.ClientID = @ClientID Order By J.ID";
            Int32 address1ID, address2ID, address3ID;
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                // Like the job version, this relies on this.ID, not on an argument.
                sqlComm.Parameters["@ClientID"].Value = ID;
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();

                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("AddrID1", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr1", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr2", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr3", Type.GetType("System.String"));
                while (oReader.Read())
                {
                    dtbl.Rows.Add(new object[]{ oReader["ID"].ToString(), oReader["AddrID1"].ToString(), oReader["AddrID2"].ToString(), 
                                    oReader["AddrID3"].ToString(), "", "", "" });
                }
                oReader.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
            }
            catch (Exception e)
            {
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                this.ErrorMsg = e.ToString();
            }

            // No rows means DeleteRecJobs returns true without opening a transaction.
            if (dtbl.Rows.Count == 0)
                return dtbl;

            address1ID = 0;
            address2ID = 0;
            address3ID = 0;
            foreach (DataRow drow in dtbl.Rows)
            {
                address1ID = SetIntegerValue(drow["AddrID1"]);
                if (address1ID > 0)
                {
                    // An address also used by a Job, Client or any other table listed in
                    // IsAddressDeletable is flagged "No" and kept.
                    if (IsAddressDeletable("RecurringJob", address1ID))
                        drow["DelAddr1"] = "Yes";
                    else
                        drow["DelAddr1"] = "No";
                }

                address2ID = SetIntegerValue(drow["AddrID2"]);
                if (address2ID > 0)
                {
                    if (IsAddressDeletable("RecurringJob", address2ID))
                        drow["DelAddr2"] = "Yes";
                    else
                        drow["DelAddr2"] = "No";
                }

                address3ID = SetIntegerValue(drow["AddrID3"]);
                if (address3ID > 0)
                {
                    if (IsAddressDeletable("RecurringJob", address3ID))
                        drow["DelAddr3"] = "Yes";
                    else
                        drow["DelAddr3"] = "No";
                }
                dtbl.AcceptChanges();
            }
            return dtbl;
        }

        /// <summary>
        /// Deletes every Contact row whose Type equals strSource and whose RefID equals intRefID,
        /// along with the name and addresses flagged as unused elsewhere, in one transaction.
        /// DeleteJobs calls it with "Job" and a job ID.
        /// </summary>
        private bool DeleteContacts(string strSource, Int32 intRefID)
        {
            // The prepare step closes the connection when it finishes, and this method then opens
            // its own transaction, so no caller's transaction can be active at this point.
            DataTable dtbl = PrepareContactDelete(strSource, intRefID);
            if (dtbl == null)
                return true;
            else if (dtbl.Rows.Count == 0)
                return true;

            // Any transaction a caller had open on sqlConn ends when the connection is closed
            // here. Callers must finish their own work or not have started it yet.
            if (sqlConn.State == ConnectionState.Open)
                sqlConn.Close();
            sqlConn.Open();
            sqlTran = sqlConn.BeginTransaction();
            sqlComm = new SqlCommand();
            sqlComm.Transaction = sqlTran;
            sqlComm.Connection = sqlConn;
            try
            {
                foreach (DataRow dr in dtbl.Rows)
                {
                    // The contact row is deleted before its name and addresses, and all of these
                    // statements share the one transaction.
                    sqlComm.CommandText = "DELETE FROM CONTACT WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["ID"]));
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    // The name row is deleted only when IsNameDeletable approved it during
                    // preparation. A missing NameID leaves the flag empty.
                    if (dr["DelName"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM NAME WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["NameID"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr1"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID1"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr2"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID2"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                    if (dr["DelAddr3"].ToString() == "Yes")
                    {
                        sqlComm.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        AddIntParameter(sqlComm, "@ID", SetIntegerValue(dr["AddrID3"]));
                        sqlComm.ExecuteNonQuery();
                        sqlComm.Parameters.Clear();
                    }
                }
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (Exception e)
            {
                // On failure the text goes into strErrMsg and the rollback undoes every contact,
                // name and address deleted in this call.
                this.strErrMsg = e.ToString();
                sqlTran.Rollback();
                sqlConn.Close();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Loads the matching contacts and adds four flags: one for the name and three for the
        /// addresses. Each flag is "Yes" when the linked row can go, "No" when it cannot, and empty
        /// when the ID is 0 or missing.
        /// </summary>
        private DataTable PrepareContactDelete(string strSource, Int32 intRefID)
        {
            DataTable dtbl = new DataTable();
            // Contacts are matched on both RefID and Type, so the same RefID used by another
            // source type is not touched.
            string strSQL = "SELECT C.ID, C.NameID, C.AddrID1, C.AddrID2, C.AddrID3 FROM Contact C " +
                                "WHERE C.RefID = @RefID AND C.Type = @Type Order By C.ID";
            Int32 nameID, address1ID, address2ID, address3ID;
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                sqlComm.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                sqlComm.Parameters["@RefID"].Value = intRefID;
                // Type is passed as VarChar with the caller's string, so the match depends on how
                // the database compares text.
                sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                sqlComm.Parameters["@Type"].Value = strSource;
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();

                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("NameID", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID1", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3", Type.GetType("System.String"));
                dtbl.Columns.Add("DelName", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr1", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr2", Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr3", Type.GetType("System.String"));
                while (oReader.Read())
                {
                    // The five values read from the database are followed by four empty flags, in
                    // the same order as the columns defined above.
                    dtbl.Rows.Add(new object[]{ oReader["ID"].ToString(), oReader["NameID"].ToString(), oReader["AddrID1"].ToString(), 
                                    oReader["AddrID2"].ToString(), oReader["AddrID3"].ToString(), "", "", "", ""});
                }
                oReader.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
            }
            catch (Exception e)
            {
                // A failed read leaves ErrorMsg set, and any rows read before the failure are
                // still processed.
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                this.ErrorMsg = e.ToString();
            }

            if (dtbl.Rows.Count == 0)
                return dtbl;

            nameID = 0;
            address1ID = 0;
            address2ID = 0;
            address3ID = 0;
            foreach (DataRow drow in dtbl.Rows)
            {
                // The name check uses the "Contact" option, the same one used for the three
                // address checks below.
                nameID = SetIntegerValue(drow["NameID"]);
                if (nameID > 0)
                {
                    // IsNameDeletable decides whether other records still use the name. Its result
                    // is turned into the "Yes"/"No" text that DeleteContacts tests.
                    if (IsNameDeletable("Contact", nameID))
                        drow["DelName"] = "Yes";
                    else
                        drow["DelName"] = "No";
                }

                address1ID = SetIntegerValue(drow["AddrID1"]);
                if (address1ID > 0)
                {
                    if (IsAddressDeletable("Contact", address1ID))
                        drow["DelAddr1"] = "Yes";
                    else
                        drow["DelAddr1"] = "No";
                }

                address2ID = SetIntegerValue(drow["AddrID2"]);
                if (address2ID > 0)
                {
                    if (IsAddressDeletable("Contact", address2ID))
                        drow["DelAddr2"] = "Yes";
                    else
                        drow["DelAddr2"] = "No";
                }

                address3ID = SetIntegerValue(drow["AddrID3"]);
                if (address3ID > 0)
                {
                    if (IsAddressDeletable("Contact", address3ID))
                        drow["DelAddr3"] = "Yes";
                    else
                        drow["DelAddr3"] = "No";
                }
                dtbl.AcceptChanges();
            }
            return dtbl;
        }

        /// <summary>
        /// Turns a cell value into an int and returns 0 whenever the conversion fails. Examples:
        /// "42" gives 42, null gives 0, an empty string or "4.5" throws inside Convert and gives 0,
        /// and a DBNull value gives 0 as well. Since 0 is also the result for bad input, callers
        /// treat only values above 0 as real IDs.
        /// </summary>
        private Int32 SetIntegerValue(Object Val)
        {
            int intValue = 0;

            try
            {
                // Every exception is swallowed, so the method never throws and intValue keeps its
                // initial 0.
                intValue = Convert.ToInt32(Val);
            }
            catch
            { }
            return intValue;
        }

        /// <summary>
        /// Deletes the current client in a single transaction. The Client and ClientOtherInfo rows
        /// are always removed, and the name and up to six addresses are removed only when the
        /// matching flag is true. The caller must work out these flags beforehand, since this
        /// method does no checks of its own.
        /// </summary>
        private bool DeleteClient(bool DelNameID, bool DelAddrID1, bool DelAddrID2, bool DelAddrID3, bool DelAddrID4, bool DelAddrID5, bool DelAddrID6)
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;

                // The delete uses this.ID, so the object must still hold the loaded client when
                // this runs.
                sqlComm.CommandText = "DELETE FROM CLIENT WHERE ID = @ID";
                AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                // Each statement clears its parameters afterwards, because the next one adds a
                // parameter that may have the same name.
                sqlComm.CommandText = "DELETE FROM ClientOtherInfo WHERE ClientID = @ClientID";
                AddIntParameter(sqlComm, "@ClientID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // The IDs come from the instance fields NameID and AddrID1 to AddrID6, not from
                // the database, so they must match the stored client record.
                if (DelNameID)
                {
                    sqlComm.CommandText = "DELETE FROM Name WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.NameID);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID1)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID1);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID2)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID2);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID3)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID3);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID4)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID4);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID5)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID5);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }
                if (DelAddrID6)
                {
                    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    AddIntParameter(sqlComm, "@ID", this.AddrID6);
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                }

                // Both MasterID and ChildID are matched through the one @ID parameter, which
                // removes links in both directions with one statement.
                sqlComm.CommandText = "DELETE FROM ClientLink WHERE MasterID = @ID OR ChildID = @ID";
                AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlComm.CommandText = "DELETE FROM SAPDataInfo WHERE ClientID = @ID";
                AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlComm.CommandText = "DELETE FROM ClientDeadlineDateSetup WHERE ClientID = @ID";
                AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // The remaining dependent tables are cleared in the same transaction, so either
                // the client and all of these rows go, or nothing does.
                sqlComm.CommandText = "DELETE FROM ClientDeadlineDates WHERE ClientID = @ID";
                AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // Commit runs only after every statement has succeeded.
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure rolls back the client row together with the rest, so the client
                // stays in place when false is returned.
                this.strErrMsg = ex.ToString();
                sqlTran.Rollback();
                sqlConn.Close();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns true when an address can be removed on behalf of the owner type named in
        /// strOption. A table of a different type that uses the address blocks deletion. The same
        /// type blocks it only when GetAddressCount reports more than one row. Example with
        /// strOption "Job": an address used by one job and nothing else passes every check and
        /// returns true. The same address also used by a Client fails at the first check with
        /// "Address already exists for Client".
        /// </summary>
        private bool IsAddressDeletable(string strOption, Int32 intAddrID)
        {
            // The checks run in a fixed order and stop at the first refusal, so ErrorMsg names
            // only the first table that blocks the delete.
            if (IsAddressExists("Client", intAddrID))
            {
                // A match with the caller's own type is allowed once, because that one row is the
                // record being deleted.
                if (strOption == "Client")
                {
                    // More than one row of the same type means another record still points at the
                    // address.
                    if (GetAddressCount("Client", intAddrID) > 1)
                    {
                        this.ErrorMsg  = "Address already exists for other Clients, cannot delete";
                        return false;
                    }
                }
                else
                {
                    // Any use by a different type blocks deletion, whatever the count.
                    this.ErrorMsg = "Address already exists for Client, cannot delete";
                    return false;
                }
            }

            // Each block below repeats the same rule for one owner table. A table that does not
            // reference the address is skipped.
            if (IsAddressExists("Staff", intAddrID))
            {
                if (strOption == "Staff")
                {
                    if (GetAddressCount("Staff", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Staff, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Staff, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Supplier", intAddrID))
            {
                if (strOption == "Supplier")
                {
                    if (GetAddressCount("Supplier", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Suppliers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Supplier, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Job", intAddrID))
            {
                if (strOption == "Job")
                {
                    if (GetAddressCount("Job", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Jobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Job, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("RecurringJob", intAddrID))
            {
                if (strOption == "RecurringJob")
                {
                    if (GetAddressCount("RecurringJob", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other RecurringJobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for RecurringJob, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Banker", intAddrID))
            {
                if (strOption == "Banker")
                {
                    if (GetAddressCount("Banker", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Bankers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Banker, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Solicitor", intAddrID))
            {
                if (strOption == "Solicitor")
                {
                    if (GetAddressCount("Solicitor", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Solicitors, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Solicitor, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Office", intAddrID))
            {
                if (strOption == "Office")
                {
                    if (GetAddressCount("Office", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Office, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("TaxOffice", intAddrID))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetAddressCount("TaxOffice", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Tax Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Tax Office, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("VATOffice", intAddrID))
            {
                if (strOption == "VATOffice")
                {
                    if (GetAddressCount("VATOffice", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other VAT Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for VAT Office, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Contact", intAddrID))
            {
                if (strOption == "Contact")
                {
                    if (GetAddressCount("Contact", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Contact, cannot delete";
                    return false;
                }
            }

            if (IsAddressExists("Settings", intAddrID))
            {
                if (strOption == "Settings")
                {
                    if (GetAddressCount("Settings", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Settings, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Settings, cannot delete";
                    return false;
                }
            }
            // Reaching this point means no other table blocked the delete.
            return true;
        }

        /// <summary>
        /// Returns true when any address column of strTableName holds intAddrID. It also returns
        /// true when the query fails, so an error keeps the address from being deleted.
        /// </summary>
        private bool IsAddressExists(String strTableName, Int32 intAddrID)
        {
            // A local reader is used so that this check does not replace the shared oReader.
            SqlDataReader readerObj = null;
            Int32 RecCount = 0;
            String strSQL = "";

            // AddrID1 and AddrID2 are always tested. Further columns are added depending on the
            // table.
            strSQL = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            // Staff is the only table checked with two address columns, so AddrID3 is added for
            // every other table.
            if (strTableName != "Staff")
                strSQL += " or AddrID3 = @AddressKey";
            // Client has six address columns. For "Client" the filter covers AddrID1 to AddrID6,
            // for "Staff" AddrID1 and AddrID2, and for every other table AddrID1 to AddrID3.
            if (strTableName == "Client")
                strSQL += " or AddrID4 = @AddressKey or AddrID5 = @AddressKey or AddrID6 = @AddressKey";

            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                sqlComm.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
                sqlComm.Parameters["@AddressKey"].Value = intAddrID;
                sqlComm.Connection.Open();
                // Like the other helpers, this first closes and then reopens the shared sqlConn,
                // so it must not run while another method has an open reader or transaction on
                // that connection.
                readerObj = sqlComm.ExecuteReader();

                if (readerObj.Read())
                {
                    RecCount = Convert.ToInt32(readerObj["RECCOUNT"].ToString());
                }
                readerObj.Close();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                if (RecCount > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                // Reporting that the address exists on error sends IsAddressDeletable into its
                // refusal branches, unless the table matches strOption and GetAddressCount returns
                // 1 or less.
                return true;
            }
        }
    }
}
