/*
 * Holds one COSTCENTRE row's code and description in memory and reads or writes that row through a
 * SqlConnection that the caller supplies through the Connection setter. The connection must be set
 * before any data method runs. Each data method closes that shared connection if it is not already
 * closed, reopens it and runs one parameterised statement. SqlException failures are stored in
 * ErrorMsg instead of being thrown. Insert, update and delete run inside a transaction and return
 * false after a rollback. IsCostCentreDeletable is a separate check that callers run before
 * DeleteData.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.OleDb;
namespace VelroZo
{
    /// <summary>
    /// Callers set ID, Code, Description and UserID before a data call, and read ErrorMsg after a
    /// false or -1 result.
    /// </summary>
    public class CostCentre
    {
        int intID;
        string strCode;
        string strDescription;
        /// <summary>
        /// The caller supplies this connection and the class never disposes it, but every method
        /// closes and reopens it, so it must not be in use elsewhere while a call runs.
        /// </summary>
        SqlConnection sqlConn;
        /// <summary>
        /// Set only on failure or by the deletability check, so its text is meaningful only right
        /// after a call that failed.
        /// </summary>
        string strErrMsg;
        /// <summary>
        /// Written into CreatedBy on insert and into LastChangedBy on insert and update.
        /// </summary>
        int intUserID;
        public CostCentre()
        {
        }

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

        public string Code
        {
            get
            {
                return strCode;
            }
            set
            {
                strCode = value;
            }
        }

        public string Description
        {
            get
            {
                return strDescription;
            }
            set
            {
                strDescription = value;
            }
        }
        /// <summary>
        /// The property is write-only, so a stored connection cannot be read back through this
        /// class.
        /// </summary>
        public SqlConnection Connection
        {
            set
            {
                sqlConn = value;
            }
        }

        public string ErrorMsg
        {
            get
            {
                return strErrMsg;
            }
            set
            {
                strErrMsg = value;
            }
        }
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
        /// Inserts Code and Description with audit columns. ID is neither sent nor updated, so
        /// after an insert the ID property still holds whatever the caller last set.
        /// </summary>
        public Boolean InsertData()
        {
            Cursor.Current = Cursors.WaitCursor;
            // SqlConnection.Open throws if the connection is already open, so every method closes
            // it first.
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "INSERT INTO COSTCENTRE (Code,Description,";
            strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
            strSQL += "VALUES (@Code,@Description,";
            strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSQL;
            cmd.Connection = sqlConn;
            SqlTransaction tran = null;
            try
            {
               
                cmd.Connection.Open();
                tran = cmd.Connection.BeginTransaction();
                cmd.Transaction = tran;
                cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                cmd.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                cmd.Parameters["@Code"].Value = Code;
                cmd.Parameters["@Description"].Value = Description;
                cmd.Parameters["@CreatedBy"].Value = UserID;
                // CreatedOn and LastChangedOn come from two separate DateTime.Now calls in local
                // time, so they can differ slightly.
                cmd.Parameters["@CreatedOn"].Value = DateTime.Now;
                cmd.Parameters["@LastChangedBy"].Value = UserID;
                cmd.Parameters["@LastChangedOn"].Value = DateTime.Now;

                cmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch (SqlException e)
            {
                // tran is still null when Open or BeginTransaction threw, and in that case there
                // is nothing to roll back.
                if (tran != null)
                    tran.Rollback();
                ErrorMsg = e.Message;
                // The finally block still runs after this return, so the command and transaction
                // are disposed a second time and the cursor is restored.
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
                return false;
            }
            finally
            {
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
                // The cursor is reset here on every exit path, including exceptions other than
                // SqlException, which are not caught and propagate to the caller.
                Cursor.Current = Cursors.Default;
            }
            return true;
        }

        /// <summary>
        /// Updates the row whose key equals ID and leaves CreatedBy and CreatedOn untouched. If no
        /// row matches, zero rows are affected and the method still returns true.
        /// </summary>
        public Boolean UpdateData()
        {
            Cursor.Current = Cursors.WaitCursor;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "UPDATE COSTCENTRE SET Code=@Code,Description=@Description,";
            strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
            strSQL += "WHERE ID=@ID";

            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSQL;
            cmd.Connection = sqlConn;
            SqlTransaction tran = null;
            try
            {
               
                cmd.Connection.Open();
                tran = cmd.Connection.BeginTransaction();
                cmd.Transaction = tran;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                cmd.Parameters["@ID"].Value = ID;
                cmd.Parameters["@Code"].Value = Code;
                cmd.Parameters["@Description"].Value = Description;
                cmd.Parameters["@LastChangedBy"].Value = UserID;
                cmd.Parameters["@LastChangedOn"].Value = DateTime.Now;

                cmd.ExecuteNonQuery();
                tran.Commit();
            }
            catch (SqlException e)
            {
                if (tran != null)
                    tran.Rollback();
                ErrorMsg = e.Message;
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
                return false;
            }
            finally
            {
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
                Cursor.Current = Cursors.Default;
            }
            return true;
        }

        /// <summary>
        /// Deletes the row with key ID without checking references itself. If no row matches, it
        /// still returns true.
        /// </summary>
        public Boolean DeleteData()
        {
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "DELETE FROM COSTCENTRE WHERE ID = @ID";
            SqlTransaction tran = null;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSQL;
            cmd.Connection = sqlConn;
            // The parameter is bound before the try, so the ID value is fixed before the
            // connection opens.
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;
            try
            {
                cmd.Connection.Open();
                tran = cmd.Connection.BeginTransaction();
                cmd.Transaction = tran;
                cmd.ExecuteNonQuery();
                tran.Commit();
                // This method resets the cursor in try and catch instead of in finally.
                Cursor.Current = Cursors.Default;
            }
            catch (SqlException e)
            {
               
                if (tran != null)
                    tran.Rollback();
                Cursor.Current = Cursors.Default;
                ErrorMsg = e.Message;
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
                return false;
            }
            finally
            {
                cmd.Dispose();
                if (tran != null)
                    tran.Dispose();
               
            }
            return true;
        }


        /// <summary>
        /// Loads Code and Description for the row whose key is ID, without a transaction. If no row
        /// matches, both keep their previous values. A NULL column becomes an empty string through
        /// ToString.
        /// </summary>
        public void FetchData(string strMode)
        {
            Cursor.Current = Cursors.WaitCursor;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "SELECT * FROM COSTCENTRE  WHERE ID = @ID ";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSQL;
            cmd.Connection = sqlConn;

            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = ID;
            try
            {
                cmd.Connection.Open();
                SqlDataReader sqlDR = null;

                sqlDR = cmd.ExecuteReader();

                if (sqlDR == null)
                {
                    return;
                }
                // ID is compared by equality, so normally at most one row comes back. If several
                // did, the last one read would win.
                while (sqlDR.Read())
                {
                    Code = sqlDR["Code"].ToString();
                    Description = sqlDR["Description"].ToString();
                }
                Cursor.Current = Cursors.Default;
                cmd.Dispose();
            }
            catch (SqlException e)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = e.Message;
                cmd.Dispose();
            }
           

        }
        /// <summary>
        /// Checks each referencing table in a fixed order and stops at the first hit, so the order
        /// decides which message the caller sees. It uses intCCID, not the ID property.
        /// </summary>
        public Boolean IsCostCentreDeletable(int intCCID)
        {
            // Because IsTransactionExists also returns true when its query fails, a failure blocks
            // deletion too. The message set here then replaces the exception text it stored.
            if (IsTransactionExists("Settings", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been setup as Default Cost Centre, cannot delete";
                return false;
            }
            if (IsTransactionExists("Settings", "SuspenseCCID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been setup as Suspense Cost Centre, cannot delete";
                return false;
            }
            if (IsTransactionExists("JobCategory", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been used in Job Types, cannot delete";
                return false;
            }
            if (IsTransactionExists("Job", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been used in Jobs, cannot delete";
                return false;
            }
            if (IsTransactionExists("DefaultJob", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been used in Default Jobs, cannot delete";
                return false;
            }
            if (IsTransactionExists("RecurringJob", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been used in Recurring Jobs, cannot delete";
                return false;
            }
            if (IsTransactionExists("NominalCCBreakdown", "CostCentreID", intCCID))
            {
                ErrorMsg = "This Cost Centre has been used in Nominal Breakdown, cannot delete";
                return false;
            }
            // WIP and Journal share one generic message, so the caller cannot tell which of the
            // two blocked the delete.
            if (IsTransactionExists("WIP", "CostCentreID", intCCID))
            {
                ErrorMsg = "Transaction exists for this Cost Centre, cannot delete";
                return false;
            }
            if (IsTransactionExists("Journal", "CostCentreID", intCCID))
            {
                ErrorMsg = "Transaction exists for this Cost Centre, cannot delete";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns true when at least one row in the given table has the field equal to intCCID.
        /// The table and field names are joined into the SQL text unquoted, so they must be plain
        /// identifiers that the calling code supplies.
        /// </summary>
        private Boolean IsTransactionExists(string strTableName, string strFieldName, int intCCID)
        {
            int intRecordCnt = 0;
            SqlCommand mysqlcmd = null;
            string strSQL;
            // For example, ("Job", "CostCentreID", 7) yields "SELECT COUNT(*) AS RECCOUNT from Job
            // Where CostCentreID = @CCID" with @CCID bound to 7.
            strSQL = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where " + strFieldName + " = @CCID";
            try
            {
                mysqlcmd = new SqlCommand(strSQL, this.sqlConn);
                if (mysqlcmd.Connection.State != ConnectionState.Closed)
                {
                    mysqlcmd.Connection.Close();
                }
                mysqlcmd.Parameters.Add(new SqlParameter("@CCID", SqlDbType.Int));
                mysqlcmd.Parameters["@CCID"].Value = intCCID;
                mysqlcmd.Connection.Open();
                SqlDataReader sqlRS = null;
                sqlRS = mysqlcmd.ExecuteReader();
                // COUNT(*) without GROUP BY returns exactly one row, so this Read succeeds
                // whenever the query runs.
                if (sqlRS.Read())
                {
                    intRecordCnt = Convert.ToInt32(sqlRS["RECCOUNT"].ToString());
                }
                sqlRS.Close();
                mysqlcmd.Connection.Close();
                mysqlcmd.Dispose();
                // A count of 3 gives true, and a count of 0 gives false.
                if (intRecordCnt > 0)
                    return true;
                else
                    return false;
            }
            catch (System.Exception ex)
            {
                // Any exception is treated as a reference found, which errs on the side of
                // refusing deletion.
                mysqlcmd.Connection.Close();
                ErrorMsg = ex.ToString();
                return true;
            }
        }
        /// <summary>
        /// Returns the highest ID in CostCentre, or -1 when the table is empty, when the maximum is
        /// not positive, or when the query throws a SqlException.
        /// </summary>
        public int GetMaxID()
        {
            int intMaxID = 0;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "";
            strSQL = "SELECT Max(ID) AS CNT from CostCentre ";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSQL;
            cmd.Connection = sqlConn;
            try
            {
                cmd.Connection.Open();

                SqlDataReader sqlRS = null;
                sqlRS = cmd.ExecuteReader();
                if (sqlRS != null)
                {
                    while (sqlRS.Read())
                    {
                        // MAX over an empty table returns one row holding NULL. That leaves
                        // intMaxID at 0, and the method then returns -1. With IDs 3 and 8 it
                        // returns 8.
                        if (sqlRS["CNT"] != DBNull.Value)
                            intMaxID = Convert.ToInt32(sqlRS["CNT"].ToString());
                    }
                    sqlRS.Close();
                    cmd.Dispose();
                    if (intMaxID > 0)
                        return intMaxID;
                    else
                        return -1;
                }
            }
            catch (SqlException e)
            {
                // The cursor is reset here although this method never sets the wait cursor.
                Cursor.Current = Cursors.Default;
                ErrorMsg = e.Message;
                cmd.Dispose();
                return -1;
            }
            finally
            {
                cmd.Dispose();

            }
            return intMaxID;
        }

    }
}
