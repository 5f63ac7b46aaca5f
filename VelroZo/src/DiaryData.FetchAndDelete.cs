/*
 * Loads a TASK row into this object's properties and deletes TASK and TASKDETAIL rows, using the
 * shared Connection and, in most methods, the ID property as the key. Each method opens Connection
 * only if it is closed. A SqlException is caught, its message is stored in ErrorMsg, and a failure
 * value is returned. The fetch methods rethrow a FormatException after cleanup and leave
 * Connection open on success, while the delete methods close it in a finally block.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public partial class DiaryData
    {
        /// <summary>
        /// Runs SELECT * FROM TASK for the current ID and copies the columns into this object's
        /// properties, returning this on success or null after a SqlException. If no row matches,
        /// no property is changed and this is still returned, so callers cannot tell a miss from a
        /// hit by the return value alone. The wait cursor set here is reset to the default on every
        /// path that returns or rethrows from the catch blocks.
        /// </summary>
        public DiaryData FetchData()
        {
            Cursor.Current = Cursors.WaitCursor;

            string strSQL;
            strSQL = "SELECT * FROM TASK " +
                         " WHERE ID = @ID ";


            // The command runs on the shared Connection, and ID is sent as a typed int parameter
            // rather than joined into the SQL text.
            SqlCommand cmd = new SqlCommand(strSQL, Connection);

            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();

                // Every matching row overwrites the properties, so if more than one row came back
                // the last one read would win; with WHERE ID = @ID at most one is expected.
                while (dr.Read())
                {

                    ID = Convert.ToInt32(dr["ID"].ToString());

                    // A NULL RefID becomes 0, so 0 stands for "no reference" in the loaded object.
                    if (!Convert.IsDBNull(dr["RefID"]))
                    {
                        RefID = Convert.ToInt32(dr["RefID"].ToString());
                    } else
                    {
                        RefID = 0;

                    }

                    NoEndDate = dr["NoEndDate"].ToString();
                    TaskType = dr["TaskType"].ToString().Trim();
                    // These columns must be non-NULL. A NULL column's ToString() gives an empty
                    // string, and Convert.ToInt32 then throws FormatException. That exception
                    // resets the cursor and closes the connection before it is passed on.
                    StaffID = Convert.ToInt32(dr["StaffID"].ToString());
                    ClientID = Convert.ToInt32(dr["ClientID"].ToString());
                    JobID = Convert.ToInt32(dr["JobID"].ToString());

                    // These four columns go through ToString, where NULL gives an empty string; a
                    // length check maps that to 0 instead of letting Convert.ToInt32 throw. For
                    // example, a NULL SupplierID gives "" and then 0, while 15 gives "15" and then
                    // 15.
                    if (dr["SupplierID"].ToString().Length > 0) SupplierID = Convert.ToInt32(dr["SupplierID"].ToString()); else SupplierID = 0;
                    if (dr["AssignToID"].ToString().Length > 0) AssignToID = Convert.ToInt32(dr["AssignToID"].ToString()); else AssignToID = 0;
                    if (dr["FolderID"].ToString().Length > 0) FolderID = Convert.ToInt32(dr["FolderID"].ToString()); else FolderID = 0;
                    if (dr["CallTypeID"].ToString().Length > 0) CallTypeID = Convert.ToInt32(dr["CallTypeID"].ToString()); else CallTypeID = 0;

                    ContactID = Convert.ToInt32(dr["ContactID"].ToString());
                    ContactName = dr["ContactName"].ToString();
                    TaskDesc = dr["TaskDesc"].ToString();
                    // Convert.ToDateTime on a DBNull value throws InvalidCastException, which
                    // neither catch block below handles, so both date columns must hold a value.
                    StartDateTime = Convert.ToDateTime(dr["StartDateTime"]);
                    EndDateTime = Convert.ToDateTime(dr["EndDateTime"]);
                    TaskStatus = dr["TaskStatus"].ToString().Trim();
                    TaskPriority = dr["TaskPriority"].ToString().Trim();
                    Location = dr["Location"].ToString().Trim();
                    TaskRemind = dr["TaskRemind"].ToString().Trim();
                    AllDay = dr["AllDay"].ToString().Trim();
                    // OffSite is cleared first, so a NULL column leaves it empty rather than
                    // holding the value from an earlier load.
                    OffSite = "";

                    if (!(dr["OffSite"] == DBNull.Value)) OffSite = dr["OffSite"].ToString().Trim();

                    // An empty RemindTime column is handed to SetBlankDate along with the current
                    // RemindTime, and the column value itself is not assigned on that branch.
                    if (dr["RemindTime"].ToString() == "")
                    {
                        SetBlankDate(RemindTime);
                    }
                    else
                    {
                        RemindTime = Convert.ToDateTime(dr["RemindTime"]);
                    }

                    TaskNotes = dr["TaskNotes"].ToString();

                    // Unlike OffSite, these WIP and rate fields are not reset when their column is
                    // NULL, so they keep whatever value this object held before the call.
                    if (!(dr["WipID"] == DBNull.Value)) intWIPID = Convert.ToInt32(dr["WipID"]);

                    if (!(dr["ActivityID"] == DBNull.Value)) intActivityID = Convert.ToInt32(dr["ActivityID"]);

                    if (!(dr["CostID"] == DBNull.Value)) intCostID = Convert.ToInt32(dr["CostID"]);

                    if (!(dr["Amount"] == DBNull.Value)) dblAmount = Convert.ToDouble(dr["Amount"]);

                    if (!(dr["Unit"] == DBNull.Value)) dblUnit = Convert.ToDouble(dr["Unit"]);

                    if (!(dr["RateID"] == DBNull.Value)) intRateID = Convert.ToInt32(dr["RateID"]);

                    if (!(dr["RateAmount"] == DBNull.Value)) dblRateAmount = Convert.ToDouble(dr["RateAmount"]);

                    if (!(dr["WIPRefID"] == DBNull.Value)) intWIPRefID = Convert.ToInt32(dr["WIPRefID"]);

                    RecDescription = dr["RecDescription"].ToString();

                    Attachments = dr["Attachment"].ToString();

                    HasAttachment = dr["HasAttachment"].ToString();
                    Approved = dr["Approved"].ToString().Trim();
                    // ApprovedBy has no NULL guard. A NULL turns into "" after Trim, and
                    // Convert.ToInt32 then raises the FormatException handled below.
                    ApprovedBy = Convert.ToInt32(dr["ApprovedBy"].ToString().Trim());
                }


                // The reader is closed so the connection can run another command. The connection
                // itself stays open for the caller.
                dr.Close();

                Cursor.Current = Cursors.Default;
                return this;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                // The SqlException text is saved in ErrorMsg, and null is the only failure signal
                // the caller receives.
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return null;
            }
            catch (FormatException)
            {
                Cursor.Current = Cursors.Default;
                Connection.Close();
                cmd.Dispose();
                throw;
            }


        }

        /// <summary>
        /// Does the same load as FetchData but reports the outcome as a bool. It returns true when
        /// the query ran, including when no row matched, and false after a SqlException with
        /// ErrorMsg set. Field handling and NULL rules match FetchData one for one, so a column
        /// change must be made in both methods.
        /// </summary>
        public bool FetchDataNew()
        {

            Cursor.Current = Cursors.WaitCursor;

            string strSQL;
            strSQL = "SELECT * FROM TASK " +
                         " WHERE ID = @ID ";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);

            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    // ID is read back from the row, which leaves it the same as the requested
                    // value when a row is found.
                    ID = Convert.ToInt32(dr["ID"].ToString());

                    if (!Convert.IsDBNull(dr["RefID"]))
                    {
                        RefID = Convert.ToInt32(dr["RefID"].ToString());
                    }
                    else
                    {
                        RefID = 0;

                    }


                    NoEndDate = dr["NoEndDate"].ToString();
                    TaskType = dr["TaskType"].ToString().Trim();
                    StaffID = Convert.ToInt32(dr["StaffID"].ToString());
                    ClientID = Convert.ToInt32(dr["ClientID"].ToString());
                    JobID = Convert.ToInt32(dr["JobID"].ToString());

                    if (dr["SupplierID"].ToString().Length > 0) SupplierID = Convert.ToInt32(dr["SupplierID"].ToString()); else SupplierID = 0;
                    if (dr["AssignToID"].ToString().Length > 0) AssignToID = Convert.ToInt32(dr["AssignToID"].ToString()); else AssignToID = 0;
                    if (dr["FolderID"].ToString().Length > 0) FolderID = Convert.ToInt32(dr["FolderID"].ToString()); else FolderID = 0;
                    if (dr["CallTypeID"].ToString().Length > 0) CallTypeID = Convert.ToInt32(dr["CallTypeID"].ToString()); else CallTypeID = 0;

                    ContactID = Convert.ToInt32(dr["ContactID"].ToString());
                    ContactName = dr["ContactName"].ToString();
                    TaskDesc = dr["TaskDesc"].ToString();
                    StartDateTime = Convert.ToDateTime(dr["StartDateTime"]);
                    EndDateTime = Convert.ToDateTime(dr["EndDateTime"]);
                    TaskStatus = dr["TaskStatus"].ToString().Trim();
                    TaskPriority = dr["TaskPriority"].ToString().Trim();
                    Location = dr["Location"].ToString().Trim();
                    TaskRemind = dr["TaskRemind"].ToString().Trim();
                    AllDay = dr["AllDay"].ToString().Trim();
                    OffSite = "";

                    if (!(dr["OffSite"] == DBNull.Value)) OffSite = dr["OffSite"].ToString().Trim();

                    // As in FetchData, a blank RemindTime is passed to SetBlankDate instead of
                    // being parsed.
                    if (dr["RemindTime"].ToString() == "")
                    {
                        SetBlankDate(RemindTime);
                    }
                    else
                    {
                        RemindTime = Convert.ToDateTime(dr["RemindTime"]);
                    }

                    TaskNotes = dr["TaskNotes"].ToString();

                    if (!(dr["WipID"] == DBNull.Value)) intWIPID = Convert.ToInt32(dr["WipID"]);

                    if (!(dr["ActivityID"] == DBNull.Value)) intActivityID = Convert.ToInt32(dr["ActivityID"]);

                    if (!(dr["CostID"] == DBNull.Value)) intCostID = Convert.ToInt32(dr["CostID"]);

                    if (!(dr["Amount"] == DBNull.Value)) dblAmount = Convert.ToDouble(dr["Amount"]);

                    if (!(dr["Unit"] == DBNull.Value)) dblUnit = Convert.ToDouble(dr["Unit"]);

                    if (!(dr["RateID"] == DBNull.Value)) intRateID = Convert.ToInt32(dr["RateID"]);

                    if (!(dr["RateAmount"] == DBNull.Value)) dblRateAmount = Convert.ToDouble(dr["RateAmount"]);

                    if (!(dr["WIPRefID"] == DBNull.Value)) intWIPRefID = Convert.ToInt32(dr["WIPRefID"]);


                    RecDescription = dr["RecDescription"].ToString();


                    Attachments = dr["Attachment"].ToString();

                    HasAttachment = dr["HasAttachment"].ToString();

                    Approved = dr["Approved"].ToString().Trim();
                    // A NULL ApprovedBy ends up here as an empty string and raises
                    // FormatException, which the second catch block rethrows.
                    ApprovedBy = Convert.ToInt32(dr["ApprovedBy"].ToString().Trim());
                }


                dr.Close();

                Cursor.Current = Cursors.Default;
                // true only means no SqlException occurred; whether a row was found has to be
                // judged from the loaded properties.
                return true;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
            catch (FormatException)
            {
                Cursor.Current = Cursors.Default;
                Connection.Close();
                cmd.Dispose();
                throw;
            }





        }

        /// <summary>
        /// Deletes the TASK row with the current ID only when its Frequency is an empty string. A
        /// row whose Frequency is NULL does not match, because NULL = '' is not true in SQL. It
        /// returns true even when no row was removed, since the ExecuteNonQuery count is ignored.
        /// </summary>
        public bool DeleteAddNewData()
        {
            string strSQL;
            strSQL = "DELETE FROM TASK WHERE ID = @ID and Frequency=''";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            SqlTransaction trans = null;

            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // The transaction is begun only after the connection is open and must be attached
                // to the command before it runs. SqlClient rejects a command on a connection with
                // a pending transaction unless the command is enlisted in it.
                trans = Connection.BeginTransaction();
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();

                trans.Commit();

                Cursor.Current = Cursors.Default;
            }

            catch (SqlException ex)
            {
                // trans stays null if the failure happened before BeginTransaction, such as in
                // Open, so there is nothing to roll back in that case.
                if (trans != null) trans.Rollback();
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                return false;
            }
            finally
            {
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                Cursor.Current = Cursors.Default;
            }


            return true;

        }

        /// <summary>
        /// Deletes the TASK row with the current ID inside a transaction, with no condition on
        /// Frequency. It returns false with ErrorMsg set on a SqlException, and true otherwise,
        /// even if no row matched.
        /// </summary>
        public bool DeleteData()
        {
            string strSQL;
            strSQL = "DELETE FROM TASK WHERE ID = @ID";


            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            SqlTransaction trans = null;

            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // Enlisting the command in the transaction lets the catch block roll the delete
                // back if Commit fails.
                trans = Connection.BeginTransaction();
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();

                trans.Commit();

                Cursor.Current = Cursors.Default;
            }

            catch (SqlException ex)
            {
                if (trans != null) trans.Rollback();
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                return false;
            }
            finally
            {
                // The finally block closes the connection on both success and failure, so a later
                // fetch must reopen it, which the Closed check at the start of each method does.
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                Cursor.Current = Cursors.Default;
            }


            return true;

        }

        /// <summary>
        /// Removes every TASKDETAIL row whose TASKID equals the current ID, without a transaction.
        /// Rows are deleted one statement at a time at the server's default commit. It returns
        /// false with ErrorMsg set on a SqlException, and true otherwise.
        /// </summary>
        public bool DeleteTaskDetailData()
        {
            string strSQL;
            strSQL = "DELETE FROM TASKDETAIL WHERE TASKID = @ID";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);

            cmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

 
                // The number of rows deleted is not checked, so a task with no detail rows still
                // returns true.
                cmd.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;

            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();

                return false;
            }
            finally
            {
                Connection.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
            }


            return true;

        }

        /// <summary>
        /// Works like the parameterless overload, but the task key comes from intTaskID, so the ID
        /// property is neither read nor changed.
        /// </summary>
        public bool DeleteTaskDetailData(int intTaskID)
        {
            string strSQL;
            strSQL = "DELETE FROM TASKDETAIL WHERE TASKID = @TASKID";

            SqlCommand cmd = new SqlCommand(strSQL, Connection);

            cmd.Parameters.Add(new SqlParameter("@TASKID", SqlDbType.Int));
            cmd.Parameters["@TASKID"].Value = intTaskID;

            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }


                cmd.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;

            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();

                return false;
            }
            finally
            {
                Connection.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
            }


            return true;

        }

        /// <summary>
        /// Chooses its target from the ID property. When ID is not zero it deletes every TASK row
        /// whose RefID equals ID; the row whose own ID is that value stays unless its RefID also
        /// matches. When ID is zero it deletes the single row whose ID is intID. For example, ID =
        /// 42 removes the rows with RefID 42, while ID = 0 and intID = 7 removes row 7.
        /// </summary>
        public bool DeleteRecurrenceData(int intID)
        {
            string strSQL;
            strSQL = "DELETE FROM TASK WHERE RefID = @RefID";
            if (ID == 0)        // find variation when it is zero
            {
                strSQL = "DELETE FROM TASK WHERE ID = @ID";
            }

            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            SqlTransaction trans = null;

            // Exactly one parameter is added, and it has to match the placeholder in the SQL text
            // chosen above.
            cmd.Parameters.Clear();
            if (ID == 0)
            {
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // In this branch intID is the key, since ID is zero here and cannot identify a
                // row.
                cmd.Parameters["@ID"].Value = intID;

            }
            else
            {

                cmd.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                // ID is bound to @RefID, so the delete reaches the rows that point to this one,
                // not this row.
                cmd.Parameters["@RefID"].Value = ID;
            }


            try
            {
                //open connection
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // All rows matched by RefID are removed in one statement under one transaction, so
                // a SqlException rolls back the whole group.
                trans = Connection.BeginTransaction();
                cmd.Transaction = trans;

                cmd.ExecuteNonQuery();

                trans.Commit();

                Cursor.Current = Cursors.Default;
            }

            catch (SqlException ex)
            {
                if (trans != null) trans.Rollback();
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                return false;
            }
            finally
            {
                Connection.Close();
                cmd.Dispose();
                if (trans != null) trans.Dispose();
                Cursor.Current = Cursors.Default;
            }


            // true is returned whenever no SqlException occurred, whether or not any rows were
            // deleted.
            return true;

        }
    }
}
