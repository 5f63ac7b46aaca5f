/*
 * Reads and writes rows of the Qualification table for a WinForms screen. A caller first sets
 * Connection and then fills Description, OldDescription, ID or UserID before calling the insert,
 * update, delete or fetch methods. Each write method first runs a private Validate overload that
 * counts rows with a given Description. Only after that passes does it run its own statement
 * inside a transaction, which is committed or rolled back. Failures come back as a false return or
 * an empty string, with the text left in ErrorMsg. The connection and command fields are shared by
 * all methods, and each method reopens and closes them itself.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
    public class Qualification
    {

        // Class-level variables
        private String strDescName = "";
        /// <summary>
        /// The description as it was before an edit. UpdateData uses it in its WHERE clause to find
        /// the row to change.
        /// </summary>
        private String strOldDescName = "";
        /// <summary>
        /// Only the single-row FetchData reads this value.
        /// </summary>
        private int intID = 0;
        /// <summary>
        /// Written to CreatedBy and LastChangedBy on insert, and to LastChangedBy on update.
        /// </summary>
        private int intUserID = 0;
        /// <summary>
        /// Holds the text of the last failure. No method here clears it, so read it only after a
        /// call has returned false or an empty string.
        /// </summary>
        private String strErrMsg = "";
        /// <summary>
        /// Set only through the Connection property. It must be set before any method runs, or the
        /// first use of sqlConn throws.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Replaced with a new command by every method and disposed at that method's end, so it is
        /// never carried over between calls.
        /// </summary>
        private SqlCommand sqlComm;
        /// <summary>
        /// Used only by the three write methods. It wraps their single statement.
        /// </summary>
        private SqlTransaction sqlTran;

        // Class properties
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }
        public String Description
        {
            get { return strDescName; }
            set { strDescName = value; }
        }
        public String OldDescription
        {
            get { return strOldDescName; }
            set { strOldDescName = value; }
        }        
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
        /// <summary>
        /// Write-only. The class opens and closes this connection on each call but never disposes
        /// it, so the caller keeps ownership.
        /// </summary>
        public SqlConnection Connection
        {
            set { this.sqlConn = value; }
        }
        public String ErrorMsg
        {
            get { return strErrMsg; }
        }


        // Validation Method
        private bool Validate()
        {
            // Checks that a new Description may be inserted. It must not be blank and no row may
            // already have it. For example, "  Maths " is trimmed to "Maths"; if the count for
            // "Maths" is 1, this returns false with the duplicate message.
            bool blnValidated = true;

            // Check for no name
            if (Description.Trim() == "")
            {
                strErrMsg = "Qualification Name Missing";
                blnValidated = false;
            }

            // Exit if validation failed
            if (!blnValidated) return blnValidated;

            // Check for duplication
            SqlDataReader sqlRdr = default(SqlDataReader);
            try
            {
                // Open would throw on a connection that is already open, so it is closed first.
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                String strGetDupl = "SELECT COUNT(Description) AS CNT ";
                strGetDupl += "FROM Qualification ";
                strGetDupl += "WHERE Description = @Description";

                sqlComm = new SqlCommand(strGetDupl, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = Description.Trim();

                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();

                // A COUNT query returns one row even when nothing matches, so Read succeeds and
                // CNT is 0 in that case.
                if (sqlRdr.Read())
                {
                    if (Convert.ToInt32(sqlRdr["CNT"]) > 0)
                    {
                        strErrMsg = "This qualification already exists";
                        blnValidated = false;
                    }
                }
            }
            catch (SqlException sqlExc)
            {
                strErrMsg = sqlExc.Message;
                blnValidated = false;
            }
            finally
            {
                if (sqlRdr != null) sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return blnValidated;
        }
        /// <summary>
        /// Used before a delete: the reverse of the insert check. It passes only when at least one
        /// row has the given description.
        /// </summary>
        private bool Validate(String strDelCode)
        {
            bool blnValidated = true;

            // Check for no name
            if (strDelCode.Trim() == "")
            {
                strErrMsg = "Qualification Name Missing";
                return false;
            }
            
            Cursor.Current = Cursors.WaitCursor;

            // Check if record found
            SqlDataReader sqlRdr = default(SqlDataReader);
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                String strGetDupl = "SELECT COUNT(Description) AS CNT ";
                strGetDupl += "FROM Qualification ";
                strGetDupl += "WHERE Description = @Description";
                               

                sqlComm = new SqlCommand(strGetDupl, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = strDelCode;

                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();

                if (sqlRdr.Read())
                {
                    // A count of 0 means there is nothing to delete, so validation fails.
                    if (!(Convert.ToInt32(sqlRdr["CNT"]) > 0))
                    {
                        strErrMsg = "Qualification Name not Found";
                        blnValidated = false;
                    }
                }
                else
                {
                    blnValidated = false;
                    strErrMsg = "Record not Found";
                }                
            }
            catch (SqlException sqlExc)
            {
                strErrMsg = sqlExc.Message;
                blnValidated = false;
            }
            finally
            {
                if (sqlRdr != null) sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }
            

            return blnValidated;

        }

        /// <summary>
        /// Used before an update. First the old description must exist; then, if the name is
        /// changing, the new one must not be taken. Example: old "BSc" and new "MSc" with "MSc"
        /// already stored gives false and "This qualification already exists". Old "BSc" and new
        /// "BSc" runs only the existence check.
        /// </summary>
        private bool Validate(String strOldCode, String strNewCode)
        {
            // Check for no name
            if (strNewCode.Trim() == "")
            {
                strErrMsg = "Qualification Name Missing";
                return false;
            }

            // Check for no name
            if (strOldCode.Trim() == "")
            {
                strErrMsg = "Qualification Name Missing";
                return false;
            }

            // Both queries below set this same flag. A failure in either one makes the whole
            // validation fail.
            bool blnValidated = true;
            Cursor.Current = Cursors.WaitCursor;

            // Check if old record found
            SqlDataReader sqlRdr = default(SqlDataReader);
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }


                String strGetDupl = "SELECT COUNT(Description) AS CNT ";
                strGetDupl += "FROM Qualification ";
                strGetDupl += "WHERE Description = @Description";
               

                sqlComm = new SqlCommand(strGetDupl, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = strOldCode; 

                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();

                if (sqlRdr.Read())
                {
                    if (!(Convert.ToInt32(sqlRdr["CNT"]) > 0))
                    {
                        strErrMsg = "Qualification Name not Found";
                        blnValidated = false;
                    }
                }
            }
            catch (SqlException sqlExc)
            {
                strErrMsg = sqlExc.Message;
                blnValidated = false;
            }
            finally
            {
                if (sqlRdr != null) sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }

            // The comparison trims both sides, so "BSc " and "BSc" count as the same name and skip
            // the duplicate query. The duplicate query also runs when the existence check has
            // already failed, and its message then overwrites the earlier one.
            if (strNewCode.Trim() != strOldCode.Trim())
            {

                // Check for duplication
                try
                {
                    if (sqlConn.State != ConnectionState.Closed)
                    {
                        sqlConn.Close();
                    }



                    String strGetDupl = "SELECT COUNT(Description) AS CNT ";
                    strGetDupl += "FROM Qualification ";
                    strGetDupl += "WHERE Description = @Description";

                    sqlComm = new SqlCommand(strGetDupl, sqlConn);
                    sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                    sqlComm.Parameters["@Description"].Value = strNewCode;

                    sqlConn.Open();
                    sqlRdr = sqlComm.ExecuteReader();

                    if (sqlRdr.Read())
                    {
                        if (Convert.ToInt32(sqlRdr["CNT"]) > 0)
                        {
                            strErrMsg = "This qualification already exists";
                            blnValidated = false;
                        }
                    }
                }
                catch (SqlException sqlExc)
                {
                    strErrMsg = sqlExc.Message;
                    blnValidated = false;
                }
                finally
                {
                    if (sqlRdr != null) sqlRdr.Close();
                    sqlConn.Close();
                    sqlComm.Dispose();
                    Cursor.Current = Cursors.Default;
                }
            }

            return blnValidated;
        }

        // Method to insert a qualification into the database
        public bool InsertData()
        {
            // Validate the code
            if (!Validate())
            {
                // Validation left the message in ErrorMsg and closed the connection, so nothing
                // else needs undoing here.
                return false;
            }
            // Else do the database insert

            // Declare method-level variables
            bool blnInserted = true;

            try
            {
                // Show hourglass cursor
                Cursor.Current = Cursors.WaitCursor;

                // For INSERT into the Qualification table
                String strInsert = "INSERT INTO Qualification (Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
                strInsert += "VALUES (@Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

                // Check if the connection is closed
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // Create the transaction and add it to the commend
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(strInsert, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy" , SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@Description"].Value = Description;
                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                // DateTime.Now is read separately for CreatedOn and LastChangedOn, so the two
                // stored times can differ slightly.
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                sqlComm.ExecuteNonQuery();

                // Commit the change
                sqlTran.Commit();
            }
            catch (SqlException sqlExc)
            {
                // Undoes the insert if the statement failed before commit, then reports the
                // database message.
                sqlTran.Rollback();
                strErrMsg = sqlExc.Message;
                blnInserted = false;
            }
            finally
            {
                // Destory objects
                sqlConn.Close();
                // The finally block runs on success and on failure alike. It closes the connection
                // and frees the command and transaction created above.
                sqlComm.Dispose();
                sqlTran.Dispose();

                // Return to default cursor
                Cursor.Current = Cursors.Default;
            }

            return blnInserted;
        }

        // Method to update a qualification in the database
        public bool UpdateData()
        {
            // If our validation fails, leave the function
            if (!Validate(OldDescription, Description))
            {
                return false;
            }
            // Otherwise, perform the database update

            // Declare method-level variables
            bool blnUpdated = true;

            try
            {
                // Show hourglass cursor
                Cursor.Current = Cursors.WaitCursor;

                // SQL for the UPDATE of the Qualification table
                String strUpdate = "UPDATE Qualification SET Description = @Description, ";
                strUpdate += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // The row is found by its old description, not by ID. Every row with that
                // description is renamed.
                strUpdate += "WHERE Description = @OldDescription ";

                // Check if the connection is closed
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // Create the transaction and add it to the commend
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(strUpdate, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(new SqlParameter("@OldDescription", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));


                // Parameters are matched by name, so the order they were added in above does not
                // matter.
                sqlComm.Parameters["@Description"].Value = Description;
                sqlComm.Parameters["@OldDescription"].Value = OldDescription;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;


                sqlComm.ExecuteNonQuery();

                // Commit the change
                sqlTran.Commit();
            }
            catch (SqlException sqlExc)
            {
                // Rollback any changes and return false
                sqlTran.Rollback();
                strErrMsg = sqlExc.Message;

                blnUpdated = false;
            }
            finally
            {
                // Destroy objects
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();

                // Return to default cursor
                Cursor.Current = Cursors.Default;
            }

            return blnUpdated;
        }

        // Method to delete a qualification from the database
        public bool DeleteData()
        {
            // If our validation fails, leave the function
            if (!Validate(Description))
            {
                return false;
            }
            // Otherwise, perform the database delete

            // Declare method-level variables
            bool blnDeleted = true;

            try
            {
                // Show hourglass cursor
                Cursor.Current = Cursors.WaitCursor;

                // SQL for the DELETE of the Qualification table
                String strDelete = "DELETE FROM Qualification WHERE Description = @Description";
                // Check if the connection is closed
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                // Create the transaction and add it to the commend
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(strDelete, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = Description;

                sqlComm.ExecuteNonQuery();

                // Commit the change
                sqlTran.Commit();
            }
            catch (SqlException sqlExc)
            {
                // Rollback any changes and return false
                sqlTran.Rollback();
                // After a rollback the row is still present. The caller sees false and the
                // database message in ErrorMsg.
                strErrMsg = sqlExc.Message;

                blnDeleted = false;
            }
            finally
            {
                // Destroy objects
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();

                // Return to default cursor
                Cursor.Current = Cursors.Default;
            }

            return blnDeleted;
        }

        // Method to fetch the qualification description by ID
        public String FetchData()
        {
            // Show hourglass cursor
            Cursor.Current = Cursors.WaitCursor;
            SqlDataReader sqlRdr = default(SqlDataReader);
            String strNames = "";
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                String strSelect = "SELECT Description FROM Qualification WHERE ID = @ID";

                sqlComm = new SqlCommand(strSelect, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = ID;

                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();

                if (sqlRdr.Read())
                {
                    // Only the first row read is used. The ID is expected to pick out a single
                    // row.
                    strNames = sqlRdr["Description"].ToString();
                   
                }
                else
                {
                    strErrMsg = "Record not Found";
                }
                // The reader is closed before the connection below is closed.
                sqlRdr.Close();
            }
            catch (SqlException sqlExc)
            {
                strErrMsg = sqlExc.Message;
            }

            // Destroy objects
            sqlConn.Close();
            sqlComm.Dispose();
            Cursor.Current = Cursors.Default;

            return strNames;
        }

        // Method to fetch all qualifications
        public bool FetchData(CheckedListBoxControl cbx_Qualification, System.Collections.ArrayList arListIdValue)
        {
            // Declare method-level variables
            bool blnFilled = true;
            // Show hourglass cursor
            Cursor.Current = Cursors.WaitCursor;


            // Declare the DataReader
            SqlDataReader sqlRdr = default(SqlDataReader);

            try
            {
                // Closed first for the same reason as in the other methods: Open throws on a
                // connection that is already open.
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                String strSelect = "SELECT ID,Description FROM Qualification ORDER BY Description";

                sqlComm = new SqlCommand(strSelect, sqlConn);

                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();

                // Rows are appended without clearing either collection first. Calling this twice
                // on the same control and list duplicates the entries.
                while (sqlRdr.Read())
                {
                    // IDs are stored as strings, so callers must convert them back before using
                    // them as integers.
                    arListIdValue.Add(sqlRdr["ID"].ToString());
                    cbx_Qualification.Items.Add(sqlRdr["Description"].ToString());
                }
                sqlRdr.Close();



            }
            catch (SqlException sqlExc)
            {
                // If the query fails partway through, both collections keep the rows read so far
                // and the method returns false.
                strErrMsg = sqlExc.Message;
                blnFilled = false;
            }
            // Runs after both the normal path and a caught SqlException, so the connection is
            // closed and the cursor reset either way.
            sqlConn.Close();
            sqlComm.Dispose();
            Cursor.Current = Cursors.Default;

            return blnFilled;
        }
    }
}
