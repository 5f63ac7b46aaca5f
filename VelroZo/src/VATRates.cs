/*
 * Reads and writes VATRate rows (code, rate, description) over a SqlConnection supplied through
 * the write-only Connection property. Callers set ID, Code, Rate, Description and UserID, then
 * call a method. Writes run in a transaction; on a SqlException they roll back, put the message in
 * ErrorMsg and return false. UpdateData also copies the new code and rate into the Client, Job,
 * RecurringJob, DefaultJob and Supplier rows that point at this VAT ID. IsTransactionExist uses
 * IsVATExists to find remaining references and leaves the reason in ValidationMessage. Each
 * querying method first closes the shared connection if it is open, which ends any reader from
 * FetchData().
 */
using System;

namespace VelroZo
{
    /// <summary>
    /// Used for accessing VATRate table. Created: 06/07/05
    /// </summary>
    public class VATRates
    {
        #region Class Variable Declarations

        /// <summary>
        /// Key of the VATRate row. UpdateData, DeleteData and FetchData(string) use it in WHERE,
        /// and IsTransactionExist checks it against NominalAnalysis.
        /// </summary>
        int intID;
        string strCode;
        double dblRate;
        string strDescription;
        /// <summary>
        /// Shared by every method and must be assigned through Connection before any call, since
        /// each method reads its State outside any try block.
        /// </summary>
        private System.Data.SqlClient.SqlConnection sqlConn;
        /// <summary>
        /// Set from the SqlException message when a database method fails. It is not cleared on
        /// success, so it may still hold an earlier error.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Stored as CreatedBy and LastChangedBy on insert, and as LastChangedBy on update.
        /// </summary>
        private int intUserID;
        /// <summary>
        /// Filled by IsTransactionExist with the reason a delete is refused; left unchanged when no
        /// reference is found.
        /// </summary>
        private string strValidMsg;

        #endregion

        #region Public Properites

        /// <summary>
        /// Property to  set/return ID
        /// </summary>
        public int ID
        {
            get { return intID;}
            set { intID = value;}
        }
        /// <summary>
        /// Property to  set/return Code 
        /// </summary>
        public string Code
        {
            get { return strCode; }
            set { strCode = value; }
        }
        /// <summary>
        /// Property to  set/return Rate.
        /// </summary>
        public double Rate
        {
            get { return dblRate; }
            set { dblRate = value; }
        }

        /// <summary>
        /// Property to  set/return Description.
        /// </summary>
        public string Description
        {
            get { return strDescription; }
            set { strDescription = value; }
        }

        ///<summary>
        ///Sql connection instance
        ///</summary>
        public System.Data.SqlClient.SqlConnection Connection
        {
            // Write-only: the connection can be supplied but not read back from this object.
            set { sqlConn = value; }
        }

        /// <summary>
        /// Property to  set/return a more error message.
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        /// <summary>
        /// Property to  set/return UserID
        /// </summary>
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

        /// <summary>
        /// Property to  set/return ValidationMessage
        /// </summary>
        public string ValidationMessage
        {
            get { return strValidMsg; }
            set { strValidMsg = value; }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Creates the record in the database
        /// </summary>
        /// <returns>Boolean</returns>
        public bool InsertData()
        {
            // The wait cursor set here is reset in the finally block, so it is restored both on
            // success and on a SqlException.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // Closed first because Open below throws on a connection that is already open; closing
            // also ends any reader still using it.
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "INSERT INTO VATRate (Code,Rate,Description,";
            strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
            strSQL += "VALUES (@Code,@Rate,@Description,";
            strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;

            System.Data.SqlClient.SqlTransaction sqlTrans = null;

            try
            {
                sqlCmd.Connection.Open();
                // The insert runs in a transaction so that a SqlException can roll it back before
                // the method returns false.
                sqlTrans = sqlCmd.Connection.BeginTransaction();
                sqlCmd.Transaction = sqlTrans;

                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));

                sqlCmd.Parameters["@Code"].Value = Code;
                // Description must not be null: Trim would throw a NullReferenceException, which
                // the SqlException handler does not catch, so the exception leaves the method
                // after finally has run.
                sqlCmd.Parameters["@Description"].Value = Description.Trim();
                sqlCmd.Parameters["@Rate"].Value = Rate;
                
                sqlCmd.Parameters["@CreatedBy"].Value = UserID;
                // CreatedOn and LastChangedOn each read DateTime.Now separately, so they can
                // differ by a few ticks.
                sqlCmd.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                sqlCmd.Parameters["@LastChangedBy"].Value = UserID;
                sqlCmd.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                sqlCmd.ExecuteNonQuery();
                sqlTrans.Commit();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                // Rolls back whatever this transaction wrote, records the message for the caller
                // and returns false; the finally block still runs after this return.
                if (sqlTrans != null) sqlTrans.Rollback();
                ErrorMsg = ex.Message;
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();
                return false;
            }
            finally
            {
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return true;
        }

        /// <summary>
        /// Edits the record in the database
        /// </summary>
        /// <returns>Boolean</returns>
        public bool UpdateData()
        {
            // Rewrites the VATRate row selected by ID, then pushes the new Code and Rate into each
            // dependent table within the same transaction, so the master row and the copies either
            // all commit or all roll back on a SqlException. For example, changing ID 3 to code S
            // and rate 20 sets VATCode S and VATRate 20 on every Client, Job, RecurringJob,
            // DefaultJob and Supplier row whose VATID is 3.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "UPDATE VATRate SET Code=@Code,Rate=@Rate,Description=@Description,";
            strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
            strSQL += "WHERE ID=@ID";

            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;

            System.Data.SqlClient.SqlTransaction sqlTrans = null;

            try
            {
                sqlCmd.Connection.Open();
                sqlTrans = sqlCmd.Connection.BeginTransaction();
                sqlCmd.Transaction = sqlTrans;

                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Description", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));

                sqlCmd.Parameters["@ID"].Value = ID;
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Description"].Value = Description.Trim();
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@LastChangedBy"].Value = UserID;
                sqlCmd.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                // The VATRate row is written first; the statements below reuse the same Code, Rate
                // and ID values.
                sqlCmd.ExecuteNonQuery();

                //Update Code and Rate in Client table, if the code and rate changed in VATRate table
                sqlCmd.Parameters.Clear();
                // The parameters were cleared just above, so the command carries only the three
                // this statement names; the same clearing comes before each of the following
                // tables.
                strSQL = "UPDATE Client SET VATCode=@Code, VATRate=@Rate WHERE VATID=@ID";
                sqlCmd.CommandText = strSQL;
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@ID"].Value = ID;
                // Rows with a different VATID are left untouched, so copies taken from another VAT
                // entry keep their own code and rate.
                sqlCmd.ExecuteNonQuery();


                //Update Code and Rate in Job table, if the code and rate changed in VATRate table
                sqlCmd.Parameters.Clear();
                strSQL = "UPDATE Job SET VATCode=@Code, VATRate=@Rate WHERE VATID=@ID";
                sqlCmd.CommandText = strSQL;
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@ID"].Value = ID;
                sqlCmd.ExecuteNonQuery();


                //Update Code and Rate in RecurringJob table, if the code and rate changed in VATRate table
                sqlCmd.Parameters.Clear();
                strSQL = "UPDATE RecurringJob SET VATCode=@Code, VATRate=@Rate WHERE VATID=@ID";
                sqlCmd.CommandText = strSQL;
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@ID"].Value = ID;
                sqlCmd.ExecuteNonQuery();


                //Update Code and Rate in DefaultJob table, if the code and rate changed in VATRate table
                sqlCmd.Parameters.Clear();
                strSQL = "UPDATE DefaultJob SET VATCode=@Code, VATRate=@Rate WHERE VATID=@ID";
                sqlCmd.CommandText = strSQL;
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@ID"].Value = ID;
                sqlCmd.ExecuteNonQuery();

                //Update Code and Rate in Supplier table, if the code and rate changed in VATRate table
                sqlCmd.Parameters.Clear();
                strSQL = "UPDATE Supplier SET VATCode=@Code, VATRate=@Rate WHERE VATID=@ID";
                sqlCmd.CommandText = strSQL;
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Rate", System.Data.SqlDbType.Decimal));
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Code"].Value = Code;
                sqlCmd.Parameters["@Rate"].Value = Rate;
                sqlCmd.Parameters["@ID"].Value = ID;
                sqlCmd.ExecuteNonQuery();

                // Reached only after all six statements have run. A SqlException in any of them
                // goes to the handler with the transaction still open, and the handler rolls it
                // back.
                sqlTrans.Commit();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                if (sqlTrans != null) sqlTrans.Rollback();
                ErrorMsg = ex.Message;
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();
                return false;
            }
            finally
            {
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return true;
        }

        /// <summary>
        /// Deletes the record from the database
        /// </summary>
        /// <returns>Boolean</returns>
        public bool DeleteData()
        {
            // Deletes the row selected by ID inside a transaction. It does not run
            // IsTransactionExist itself, so references are checked only if the caller does that
            // first.
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "DELETE FROM VATRate WHERE ID = @ID";

            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;

            System.Data.SqlClient.SqlTransaction sqlTrans = null;

            sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
            sqlCmd.Parameters["@ID"].Value = ID;

            try
            {
                sqlCmd.Connection.Open();
                sqlTrans = sqlCmd.Connection.BeginTransaction();
                sqlCmd.Transaction = sqlTrans;

                // A missing row is not an error here: the delete affects nothing, commits and
                // returns true.
                sqlCmd.ExecuteNonQuery();
                sqlTrans.Commit();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                if (sqlTrans != null) sqlTrans.Rollback();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                ErrorMsg = ex.Message;
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();
                return false;
            }
            finally
            {
                sqlCmd.Dispose();
                if (sqlTrans != null) sqlTrans.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Datareader is filled with result set of data from database
        /// </summary>
        /// <returns>SqlDataReader</returns>
        public System.Data.SqlClient.SqlDataReader FetchData()
        {
            // Returns a reader over every VATRate row on the shared connection, which stays open
            // so the caller can read. Closing the reader does not close the connection, and the
            // next querying method of this class closes it. On a SqlException it returns null and
            // sets ErrorMsg.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "SELECT * FROM VATRate ";
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;
            try
            {
                sqlCmd.Connection.Open();
                System.Data.SqlClient.SqlDataReader sqlReader = null;
                sqlReader = sqlCmd.ExecuteReader();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                sqlCmd.Dispose();
                return sqlReader;
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                ErrorMsg = ex.Message;

                sqlCmd.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Loads the data row to the properties
        /// </summary>
        /// <param name="strMode">Mode</param>
        /// <returns>Void</returns>
        public void FetchData(string strMode)
        {
            // Loads Code, Description and Rate of the row selected by ID into the properties. If
            // no row matches, the properties keep their earlier values; if several rows matched,
            // the last one read would win. The reader stays open on the connection until the next
            // call closes it.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "SELECT * FROM VATRATE  WHERE ID = @ID ";
            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;
            sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ID", System.Data.SqlDbType.Int));
            sqlCmd.Parameters["@ID"].Value = ID;

            try
            {
                sqlCmd.Connection.Open();
                System.Data.SqlClient.SqlDataReader sqlReader = null;
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader == null) return;

                while (sqlReader.Read())
                {
                    Code = sqlReader["Code"].ToString();
                    Description = sqlReader["Description"].ToString();
                    Rate = Convert.ToDouble(sqlReader["Rate"].ToString());
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                sqlCmd.Dispose();
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                ErrorMsg = ex.Message;

                sqlCmd.Dispose();
            }
        }
        /// <summary>
        /// This function returns true if the VAT has reference in any other tables.
        /// </summary>
        /// <returns>Boolean</returns>
        public bool IsTransactionExist()
        {

            // The checks stop at the first reference found, so ValidationMessage names only that
            // table. Only NominalAnalysis is matched by ID. The other five pass 0, so IsVATExists
            // compares their VATCode column with Code as text.
            if (IsVATExists("NominalAnalysis", "DefVATId", ID, ""))
            {
                ValidationMessage = "This VAT Code has reference in Nominal Ledger Accounts, cannot delete";
                return true;
            }

            // WIP, Journal and RecurringJournal all share the same refusal message.
            if (IsVATExists("WIP", "VATCode", 0, Code))
            {
                ValidationMessage = "Transactions already exist for this VAT Code, cannot delete";
                return true;
            }

            if (IsVATExists("Journal", "VATCode", 0, Code))
            {
                ValidationMessage = "Transactions already exist for this VAT Code, cannot delete";
                return true;
            }

            if (IsVATExists("RecurringJournal", "VATCode", 0, Code))
            {
                ValidationMessage = "Transactions already exist for this VAT Code, cannot delete";
                return true;
            }

            // Client and Job are checked here by VATCode text, while UpdateData selects their
            // copies by VATID.
            if (IsVATExists("Client", "VATCode", 0, Code))
            {
                ValidationMessage = "This VAT Code has reference in Clients, cannot delete";
                return true;
            }

            if (IsVATExists("Job", "VATCode", 0, Code))
            {
                ValidationMessage = "This VAT Code has reference in Jobs, cannot delete";
                return true;
            }
            // False means none of the six checks found a row. IsVATExists also answers false when
            // its query raises a SqlException, so a failed check reads as no reference.
            return false;
        }

        /// <summary>
        /// Table and field names are concatenated into the SQL, so only the fixed names passed from
        /// this class are used. A positive intID selects an integer match on intID;
        /// otherwise the match is on strCode as varchar. Returns true when the count is above zero.
        /// </summary>
        private bool IsVATExists(string strTableName, string strFieldName, int intID, string strCode)
        {
            int intCount = 0;
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "";
            strSQL = "SELECT COUNT(ID) AS CNT from " + strTableName + " Where " + strFieldName + " = @ID";

            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;

            // For example, IsVATExists with Job, VATCode, 0 and S runs a COUNT over Job where
            // VATCode equals the VarChar text S. With 7 as the ID and NominalAnalysis, DefVATId is
            // compared with the Int 7.
            if (intID > 0)
            {
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.Int));
                sqlCmd.Parameters["@Id"].Value = intID;
            }
            else
            {
                sqlCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.VarChar));
                sqlCmd.Parameters["@Id"].Value = strCode;
            }

            try
            {
                sqlCmd.Connection.Open();
                System.Data.SqlClient.SqlDataReader sqlReader = null;
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader != null)
                {
                    while (sqlReader.Read())
                    {
                        // COUNT returns one row, so the loop runs once; the value goes through
                        // ToString before it is converted.
                        intCount = Convert.ToInt32(sqlReader["CNT"].ToString());
                    }
                    sqlReader.Close();
                    sqlCmd.Dispose();
                    // A count of 3 returns true, a count of 0 returns false.
                    if (intCount > 0) return true;
                    return false;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                ErrorMsg = ex.Message;

                sqlCmd.Dispose();
                return false;
            }
            finally
            {
                sqlCmd.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns the highest ID in VATRate, for example 9 when the IDs are 2, 5 and 9. It returns
        /// -1 when the table is empty, when the maximum is 0 or below, or when the query raises a
        /// SqlException.
        /// </summary>
        public int GetMaxID()
        {
            int intVal = 0;
            if (!(sqlConn.State == System.Data.ConnectionState.Closed)) sqlConn.Close();

            string strSQL = "";
            strSQL = "SELECT Max(ID) AS CNT from VATRate ";

            System.Data.SqlClient.SqlCommand sqlCmd = new System.Data.SqlClient.SqlCommand();
            sqlCmd.CommandText = strSQL;
            sqlCmd.Connection = sqlConn;

            try
            {
                sqlCmd.Connection.Open();
                System.Data.SqlClient.SqlDataReader sqlReader = null;
                sqlReader = sqlCmd.ExecuteReader();
                if (sqlReader != null)
                {
                    while (sqlReader.Read())
                    {
                        // The DBNull check is needed because MAX over an empty table yields NULL;
                        // intVal then stays 0 and the method returns -1.
                        if (sqlReader["CNT"] != DBNull.Value) intVal = Convert.ToInt32(sqlReader["CNT"].ToString());
                    }
                    sqlReader.Close();
                    sqlCmd.Dispose();
                    if (intVal > 0) return intVal;
                    return -1;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                ErrorMsg = ex.Message;

                sqlCmd.Dispose();
                return -1;
            }
            finally
            {
                sqlCmd.Dispose();
            }
            return intVal;
        }
        #endregion
    }
}
