/*
 * Keeps the rows of the Category table that have GroupID "STAF": it adds, renames and deletes
 * them, lists them into a DevExpress checked list box, and looks up one description by ID. The
 * caller sets Connection, and the Description, OldDescription, UserID or ID values a call needs,
 * then calls a public method; failures come back as false or an empty string, with the reason in
 * ErrorMsg. Each write method first runs a Validate overload that opens the shared connection for
 * a COUNT query and closes it again. The write method then reopens the connection, runs one
 * statement inside a transaction, and closes the connection in its finally block. The connection,
 * command and transaction are fields shared by every call, so calls on one instance must not
 * overlap.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using System.Data;

namespace VelroZo
{
    public class StaffCategory
    {
        #region Variables for Class Properties

        private int intID = 0;
        private string strDescName;
        /// <summary>
        /// The name the row has before a rename; UpdateData finds the row by this value while
        /// Description holds the new name.
        /// </summary>
        private string strOldDescName;
        private int intUserID;
        /// <summary>
        /// Set only on failure and never cleared, so after a successful call it can still hold an
        /// earlier message; read it only after a method reports failure.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Supplied through the write-only Connection property; every method that queries reads its
        /// State, so it must be set before any call reaches the database.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Overwritten with a new command by each query and disposed in that query's cleanup.
        /// </summary>
        private SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        #endregion

        #region Class Properties

        public int ID
        {
            get
            {
                return intID;
            }
            set
            {
                intID = value;
            }
        }

        /// <summary>
        ///  Category Description
        /// </summary>
        public string Description
        {
            get
            {
                return strDescName;
            }
            set
            {
                strDescName = value;
            }
        }

        /// <summary>
        ///  Old Category Description
        /// </summary>
        public string OldDescription
        {
            get
            {
                return strOldDescName;
            }
            set
            {
                strOldDescName = value;
            }
        }

        /// <summary>
        /// User ID
        /// </summary>
        public int UserID
        {
            get
            {
                return intUserID;
            }
            set
            {
                intUserID = value;
            }
        }

        /// <summary>
        /// Database Connection
        /// </summary>
        public SqlConnection Connection
        {
            // There is no getter, so the connection can only be handed in, not read back.
            set
            {
                sqlConn = value;
            }
        }

        /// <summary>
        /// Error Messages
        /// </summary>
        public string ErrorMsg
        {
            // Read-only from outside; only the methods of this class assign the message.
            get
            {
                return strErrMsg;
            }
        }

        #endregion

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public StaffCategory()
        {

        }


        /// <summary>
        ///  Validate the Form Data
        /// </summary>
        /// <returns>Validation true on False</returns>
        private bool Validate()
        {
            // Used by InsertData: the name must be non-blank and must not already exist in the
            // group. Only SqlException is caught, so a null Description throws from Trim.
            bool returnValue = true;

            if (Description.Trim() == "")
            {
                strErrMsg = "Category Name Missing";
                returnValue = false;
            }

            // At this point only the blank-name check can have cleared the flag, so a blank name
            // returns before any database work.
            if (!returnValue)
                return returnValue;

            SqlDataReader sqlReader = null;

            try
            {
                // Checking if the Category Exists for Incser and Update Opertions
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                // The connection is closed first because SqlConnection.Open throws on a connection
                // that is already open.
                string sqlText = "SELECT COUNT(Description) AS CNT " +
                                 "FROM Category WHERE Description = @Description AND GROUPID = @GroupID";
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Parameters.Add(
                   new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = Description.Trim();

                sqlComm.Parameters.Add(
                   new SqlParameter("@GroupID", SqlDbType.VarChar));
                // Every query and write in this class uses this same group code, so all the rows
                // it reads or changes belong to that one group.
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlConn.Open();

                sqlReader = sqlComm.ExecuteReader();
                // Any count above zero means the name is taken. For example, an existing "Nurses"
                // gives CNT 1, and validation fails with "This category already exists".
                if (sqlReader.Read())
                {
                    if (Convert.ToInt32(sqlReader["CNT"]) > 0)
                    {
                        strErrMsg = "This category already exists";
                        returnValue = false;
                    }
                }
            }
            catch (SqlException srcEx)
            {
                // Database errors become a false result carrying the server message, not an
                // exception for the caller.
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                // The reader is closed before the connection, and the command is disposed, so the
                // next method starts with a closed connection.
                if (sqlReader != null)
                    sqlReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return returnValue;
        }
        /// <summary>
        /// Validate the Category Detail Missing
        /// </summary>
        /// <param name="strDelCode">Category Description</param>
        /// <returns>Bool value </returns>
        private bool Validate(string strDelCode)
        {
            // Used by DeleteData, and the reverse of the insert check: the named category must
            // already exist in the group, or validation fails.
            bool returnValue = true;

            if (strDelCode.Trim() == "")
            {
                strErrMsg = "Category Name Missing";
                return false;
            }

            if (!returnValue)
                return returnValue;

            // The wait cursor shows during the lookup, and the finally block below resets it.
            Cursor.Current = Cursors.WaitCursor;

            SqlDataReader sqlReader = null;

            try
            {
                // Checking if the Category Exists for Incser and Update Opertions
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                string sqlText = "SELECT COUNT(Description) AS CNT " +
                                 "FROM Category WHERE Description = @Description AND GroupID = @GroupID ";
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Parameters.Add(
                   new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = strDelCode;

                sqlComm.Parameters.Add(
                   new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlConn.Open();

                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    // A count of 0 means nothing matches the name in this group, so a delete would
                    // have nothing to remove.
                    if (!(Convert.ToInt32(sqlReader["CNT"]) > 0))
                    {
                        strErrMsg = "Category not Found";
                        returnValue = false;
                    }
                }
                else
                {
                    returnValue = false;
                    strErrMsg = "Record not Found";
                }
            }
            catch (SqlException srcEx)
            {
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                if (sqlReader != null)
                    sqlReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return returnValue;
        }
        /// <summary>
        /// Validate the Category Description
        /// </summary>
        /// <param name="strOldCode">Category OldDescription</param>
        /// <param name="strNewCode">Category NewDescription</param>
        /// <returns>Bool value</returns>
        private bool Validate(string strOldCode, string strNewCode)
        {
            // Used by UpdateData. Both names must be non-blank, and a blank old or new name gives
            // the same message.
            if (strNewCode.Trim() == "")
            {
                strErrMsg = "Category Name Missing";
                return false;
            }

            if (strOldCode.Trim() == "")
            {
                strErrMsg = "Category Name Missing";
                return false;
            }

            Cursor.Current = Cursors.WaitCursor;

            SqlDataReader sqlReader = null;
            // The first query checks that the old name exists. The second, run only when the name
            // actually changes, checks that the new name is free.
            bool returnValue = true;

            try
            {
                // Checking if the Category Exists for Incser and Update Opertions
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                // The old name is looked up as passed in, because UpdateData matches the row by
                // OldDescription.
                string sqlText = "SELECT COUNT(Description) AS CNT " +
                                 "FROM Category WHERE Description = @Description AND GROUPID = @GroupID";
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Parameters.Add(
                   new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = strOldCode;

                sqlComm.Parameters.Add(
                   new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlConn.Open();

                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    if (!(Convert.ToInt32(sqlReader["CNT"]) > 0))
                    {
                        strErrMsg = "Category not Found";
                        returnValue = false;
                    }
                }
                else
                {
                    returnValue = false;
                    strErrMsg = "Record not Found";
                }
            }
            catch (SqlException srcEx)
            {
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                if (sqlReader != null)
                    sqlReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }
            // An early return stops the rename when the old row is missing or the first query
            // failed, so the duplicate check runs only for a real row.
            if (!returnValue)
                return returnValue;

            // Names that differ only in outer spaces, such as "Nurses" and "Nurses ", skip the
            // duplicate check. The only match would be the row being renamed, and that match would
            // wrongly reject the update.
            if (strOldCode.Trim() != strNewCode.Trim())
            {
                try
                {
                    // Checking if the Category Exists for Incser and Update Opertions
                    if (sqlConn.State != ConnectionState.Closed)
                        sqlConn.Close();
                    string sqlText = "SELECT COUNT(Description) AS CNT " +
                                     "FROM Category WHERE Description = @Description AND GROUPID = @GroupID";
                    // The command field and the reader variable are reused after the first block
                    // closed and disposed them, so this block's finally closes the new reader.
                    sqlComm = new SqlCommand(sqlText, sqlConn);
                    sqlComm.Parameters.Add(
                       new SqlParameter("@Description", SqlDbType.VarChar));
                    sqlComm.Parameters["@Description"].Value = strNewCode.Trim();

                    sqlComm.Parameters.Add(
                       new SqlParameter("@GroupID", SqlDbType.VarChar));
                    sqlComm.Parameters["@GroupID"].Value = "STAF";

                    sqlConn.Open();

                    sqlReader = sqlComm.ExecuteReader();
                    if (sqlReader.Read())
                    {
                        // Any existing row that already carries the new name blocks the rename.
                        if (Convert.ToInt32(sqlReader["CNT"]) > 0)
                        {
                            strErrMsg = "This category already exists";
                            returnValue = false;
                        }
                    }
                }
                catch (SqlException srcEx)
                {
                    strErrMsg = srcEx.Message;
                    returnValue = false;
                }
                finally
                {
                    if (sqlReader != null)
                        sqlReader.Close();
                    sqlConn.Close();
                    sqlComm.Dispose();
                    Cursor.Current = Cursors.Default;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Insert the Category Details
        /// </summary>
        /// <returns>Bool values</returns>
        public bool InsertData()
        {
            // Validate closes the connection when it finishes, so the insert below reopens it
            // itself.
            if (!Validate())
                return false;

            Cursor.Current = Cursors.WaitCursor;

            bool returnValue = true;


            try
            {
                // SQL INSERT QUERY
                string sqlText;
                sqlText = "INSERT INTO Category (GroupID, Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
                sqlText += "VALUES (@GroupID, @Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                // The single INSERT runs in a transaction so that a SqlException can roll it back
                // before the connection closes.
                sqlTran = sqlConn.BeginTransaction();

                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(
                                        new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@LastChangedOn", SqlDbType.DateTime));



                // The row is stamped with the fixed group code, so the lookups and FetchData calls
                // in this class will find it.
                sqlComm.Parameters["@GroupID"].Value = "STAF";
                sqlComm.Parameters["@Description"].Value = Description;
                // UserID is recorded as both creator and last changer. Each timestamp takes its
                // own DateTime.Now reading from the local clock.
                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                sqlComm.ExecuteNonQuery();
                // The commit happens only after ExecuteNonQuery returns without an exception; the
                // number of affected rows is not checked.
                sqlTran.Commit();
            }
            catch (SqlException srcEx)
            {
                // On a database error the transaction is undone and the message is kept for
                // ErrorMsg, so the method returns false.
                sqlTran.Rollback();
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                // The connection is closed whether the insert worked or not, so the next call
                // finds it closed.
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return returnValue;
        }
        /// <summary>
        /// Update the Category Details
        /// </summary>
        /// <returns>Bool value</returns>
        public bool UpdateData()
        {

            // The caller must set OldDescription to the row's current name and Description to the
            // new one before calling.
            if (!Validate(OldDescription, Description))
                return false;

            Cursor.Current = Cursors.WaitCursor;

            bool returnValue = true;

            try
            {
                // SQL UPDATE QUERY
                string sqlText;
                sqlText = "UPDATE Category SET Description = @Description, ";
                sqlText += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // The row is found by its old name within the group. The ID property plays no part
                // in an update.
                sqlText += "WHERE Description = @OldDescription AND GroupID = @GroupID";

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(
                                        new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@OldDescription", SqlDbType.VarChar));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(
                                        new SqlParameter("@LastChangedOn", SqlDbType.DateTime));



                // Description is written as given. Only the existence and duplicate checks in
                // Validate compare trimmed text.
                sqlComm.Parameters["@Description"].Value = Description;
                sqlComm.Parameters["@GroupID"].Value = "STAF";
                sqlComm.Parameters["@OldDescription"].Value = OldDescription;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                // The result is true whenever no SqlException occurs, even if the WHERE clause
                // matched no rows.
                sqlComm.ExecuteNonQuery();
                sqlTran.Commit();
            }
            catch (SqlException srcEx)
            {
                sqlTran.Rollback();
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return returnValue;
        }
        /// <summary>
        /// Delete the Category Detail
        /// </summary>
        /// <returns>Bool value</returns>
        public bool DeleteData()
        {
            // The delete goes ahead only when Validate(string) has found the name in the group.
            if (!Validate(Description))
                return false;

            bool returnValue = true;

            try
            {
                // SQL DELETE QUERY
                string sqlText;
                // This removes every row in the group with this description. The insert and rename
                // checks keep that to one row.
                sqlText = "DELETE FROM CateGory WHERE Description = @Description AND GroupID = @GroupID";

                if (sqlConn.State == ConnectionState.Closed)
                    sqlConn.Open();

                sqlTran = sqlConn.BeginTransaction();

                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(
                                        new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = Description;

                sqlComm.Parameters.Add(
                                        new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlComm.ExecuteNonQuery();
                // The commit follows the single delete; a SqlException rolls it back in the catch
                // block.
                sqlTran.Commit();
            }
            catch (SqlException srcEx)
            {
                sqlTran.Rollback();
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            finally
            {
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }
            return returnValue;
        }

        /// <summary>
        /// Fetch the Data into the CheckedListBox
        /// </summary>
        /// <param name="cbx_Category">CheckedListBox</param>
        /// <param name="arListIdValue">Category IDs</param>
        /// <returns>Bool value</returns>

        public bool FetchData(CheckedListBoxControl cbx_Category, ArrayList arListIdValue)
        {
            // The method appends and clears neither the list box nor arListIdValue, so a caller
            // wanting a fresh list must empty both first.
            Cursor.Current = Cursors.WaitCursor;
            SqlDataReader sqlReader = null;
            bool returnValue = true;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                // Rows come back sorted by description. The nth ID added to arListIdValue belongs
                // to the nth item added to the box, as long as both started at the same length.
                string sqlText = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID ORDER BY Description";
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Parameters.Add(
                    new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlConn.Open();

                sqlReader = sqlComm.ExecuteReader();
                while (sqlReader.Read())
                {
                    // IDs are stored as strings, so a caller needs to convert one back to an int
                    // to set the ID property.
                    arListIdValue.Add(sqlReader["ID"].ToString());
                    cbx_Category.Items.Add(sqlReader["Description"].ToString());
                }
                sqlReader.Close();
            }
            catch (SqlException srcEx)
            {
                strErrMsg = srcEx.Message;
                returnValue = false;
            }
            // The connection is closed and the command disposed after the catch, so this runs
            // after success and after a SqlException alike.
            sqlConn.Close();
            sqlComm.Dispose();
            Cursor.Current = Cursors.Default;
            return returnValue;
        }

        /// <summary>
        /// Fetch the Category Description for the ID
        /// </summary>
        /// <returns>Category Description</returns>
        public string FetchData()
        {
            // The row is looked up by the ID property. The result is "" when no row matches or a
            // database error occurs, and ErrorMsg then says which.
            Cursor.Current = Cursors.WaitCursor;
            SqlDataReader sqlReader = null;
            string strCategory = "";
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                // Both the group and the ID must match, so the ID of a category from another group
                // gives "Record not Found".
                string sqlText = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID AND ID = @ID";
                sqlComm = new SqlCommand(sqlText, sqlConn);
                sqlComm.Parameters.Add(
                    new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters.Add(
                    new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "STAF";

                sqlConn.Open();

                sqlReader = sqlComm.ExecuteReader();

                if (sqlReader.Read())
                {
                    // Only the description is returned, even though the query also selects ID.
                    strCategory = sqlReader["Description"].ToString();
                }
                else
                {
                    strErrMsg = "Record not Found";
                }

                sqlReader.Close();
            }
            catch (SqlException srcEx)
            {
                strErrMsg = srcEx.Message;
            }
            sqlConn.Close();
            sqlComm.Dispose();
            Cursor.Current = Cursors.Default;
            // An empty string does not show whether the lookup failed, so callers check ErrorMsg
            // to tell an error apart from an empty description.
            return strCategory;
        }
    }
}
