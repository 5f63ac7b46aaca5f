/*
 * Holds the fields of one JobCategory row in properties and reads and writes that row through a
 * SqlConnection supplied by the caller. Insert, update and delete each open the connection if
 * needed, run one statement inside a SqlTransaction, commit and close. On a SqlException they
 * store the message in ErrorMsg, roll back and return false. Description is the key for update,
 * delete and GetServices, while OldDescription lets an update rename a row. The lock methods pass
 * the user, the code "JT" and ID to UserLock, so ID must be set, for example by FetchData(int),
 * before locking.
 */
using System;
using System.Data;
using System.Data.SqlClient;

/* PURPOSE -  To handle Job categories and their services
 * */

namespace VelroZo
{
	public class JobType
    {
        #region Variables

        /// <summary>
        /// Row key; FetchData(int) sets it, and both lock methods use it as LockUNO.
        /// </summary>
        private int intID;
        /// <summary>
        /// strJobCategory backs Description and strOldJobCategory backs OldDescription, which is
        /// the lookup key that UpdateData uses to find the row.
        /// </summary>
        private string strJobCategory, strOldJobCategory, strServices;
        private int intCostCentreID, intUserID;
        /// <summary>
        /// Shared by every method and never created here; it must be assigned through Connection
        /// before any call, or the first State access throws NullReferenceException.
        /// </summary>
        private SqlConnection sqlConn; 
        private SqlCommand objSQlComm;
        /// <summary>
        /// Replaced on each write call; the catch blocks check it to decide whether a rollback is
        /// still possible.
        /// </summary>
        private SqlTransaction sqlTran;
        private string strErrMsg;

        #endregion

        /// <summary>
        /// sqlConn starts null, so Connection must be set before use.
        /// </summary>
        public JobType()
        {
            intID = 0;
            strJobCategory = "";
            strOldJobCategory = "";
            strServices = "";
            intCostCentreID = 0;
            intUserID = 0;
            sqlConn = null;
            objSQlComm = null;
            strErrMsg = "";
        }

        #region Methods

        private Boolean IsValidData()
        {
            return true;
        }

        public Boolean InsertData()
        {
            if (!IsValidData())
                return false;
            try
            {
                // A connection the caller passed in already open is reused, but it is closed again
                // at the end either way.
                if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();

                objSQlComm = new SqlCommand();
                objSQlComm.Connection = sqlConn;
                // SqlClient requires a command on a connection with a pending local transaction to
                // be enlisted in it, otherwise ExecuteNonQuery throws InvalidOperationException.
                objSQlComm.Transaction = sqlTran;

                String strSQL = "INSERT INTO JobCategory (Description, Services, CostCentreID, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
                strSQL += "VALUES (@Description, @Services, @CCID, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@Services", SqlDbType.NText));
                objSQlComm.Parameters.Add(new SqlParameter("@CCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                objSQlComm.Parameters["@Description"].Value = Description;
                objSQlComm.Parameters["@Services"].Value = Services;
                objSQlComm.Parameters["@CCID"].Value = CostCentreID;
                // The same UserID is recorded as both creator and last changer.
                objSQlComm.Parameters["@CreatedBy"].Value = UserID;
                // Local time, read separately for CreatedOn and LastChangedOn, so the two can
                // differ by a few ticks.
                objSQlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                objSQlComm.Parameters["@LastChangedBy"].Value = UserID;
                objSQlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();
                // Commit comes before any close; closing first would roll the insert back.
                sqlTran.Commit();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.Message.ToString();
                // After a commit or rollback, Transaction.Connection is null, so this skips a
                // transaction that has already finished. Only SqlException is caught; other
                // exceptions reach the caller.
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                sqlConn.Close();
                if (objSQlComm != null) objSQlComm.Dispose();
                return false;
            }
            finally
            {
            }
        }

        public Boolean UpdateData()
        {
            if (!IsValidData())
                return false;
            try
            {
                if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();

                objSQlComm = new SqlCommand();
                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = sqlTran;

                String strSQL = "UPDATE JobCategory SET Description = @Description, Services = @Services, CostCentreID = @CCID, ";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // Rows are found by the old name, so OldDescription must be set even when not
                // renaming. For example, Description "Audit 2" with OldDescription "Audit" renames
                // every row named "Audit".
                strSQL += "WHERE Description = @OldDescription";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@Services", SqlDbType.NText));
                objSQlComm.Parameters.Add(new SqlParameter("@CCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@OldDescription", SqlDbType.VarChar));

                objSQlComm.Parameters["@Description"].Value = Description;
                objSQlComm.Parameters["@Services"].Value = Services;
                objSQlComm.Parameters["@CCID"].Value = CostCentreID;
                objSQlComm.Parameters["@LastChangedBy"].Value = UserID;
                objSQlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                // When OldDescription is empty, only rows whose Description is "" would match.
                objSQlComm.Parameters["@OldDescription"].Value = OldDescription;

                objSQlComm.ExecuteNonQuery();
                sqlTran.Commit();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.Message.ToString();
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                sqlConn.Close();
                if (objSQlComm != null) objSQlComm.Dispose();
                return false;
            }
            finally
            {
            }
        }

        public Boolean DeleteData()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Closed) sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();

                objSQlComm = new SqlCommand();
                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = sqlTran;

                // Every row with this Description is removed; ID plays no part in the delete.
                String strSQL = "DELETE FROM JobCategory WHERE Description = @Description";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));

                objSQlComm.Parameters["@Description"].Value = Description;

                objSQlComm.ExecuteNonQuery();
                sqlTran.Commit();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                return true;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.Message.ToString();
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                sqlConn.Close();
                if (objSQlComm != null) objSQlComm.Dispose();
                return false;
            }
            finally
            {
            }
        }

        public string GetServices()
        {
            String strSQL;
            SqlDataReader dtrData = null;

            try
            {
                // Any open connection is closed first so that the Open below starts from a known
                // state.
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();
                
                strSQL = "SELECT Services FROM JobCategory WHERE Description = @Description";
                objSQlComm = new SqlCommand(strSQL, sqlConn);
                objSQlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSQlComm.Parameters["@Description"].Value = Description;
                objSQlComm.Connection.Open();

                dtrData = objSQlComm.ExecuteReader();
                if (dtrData != null)
                {
                    // With no match, Services keeps whatever value it held before and that value
                    // is returned.
                    if (dtrData.Read())
                        Services = dtrData["Services"].ToString();
                    dtrData.Close();
                }
                
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                return Services;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message.ToString();
                sqlConn.Close();
                objSQlComm.Dispose();
                // Returns null, unlike the write methods, which return false; the message is kept
                // in the same field that ErrorMsg exposes.
                return null;
            }
            finally
            {
            }
        }

        public SqlDataReader FetchData()
        {
            String strSQL;
            SqlDataReader dtrData = null;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();

                // An empty Description lists every category in name order; otherwise only rows
                // with that exact name are returned.
                if (strJobCategory == "")
                {
                    strSQL = "Select * From JobCategory Order By Description ";
                    objSQlComm = new SqlCommand(strSQL, sqlConn);
                }
                else
                {
                    strSQL = "Select * From JobCategory Where Description = @Description ";
                    objSQlComm = new SqlCommand(strSQL, sqlConn);

                    objSQlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));

                    objSQlComm.Parameters["@Description"].Value = strJobCategory;
                }

                objSQlComm.Connection.Open();

                // The reader is returned while its connection is still open; the caller owns
                // closing the reader and the connection.
                dtrData = objSQlComm.ExecuteReader();
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message.ToString();
                objSQlComm.Dispose();
                // On failure the result is null and the message is in ErrorMsg.
                return null;
            }
            finally
            {
            }

            return dtrData;
        }

        public Boolean FetchData(int iID)
        {
            String strSQL;
            SqlDataReader dtrData = null;
            // ID is stored before the query, so it keeps the requested value even when no row is
            // found.
            ID = iID;

            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                    sqlConn.Close();

                strSQL = "Select * From JobCategory Where ID = @ID";
                objSQlComm = new SqlCommand(strSQL, sqlConn);

                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                
                objSQlComm.Parameters["@ID"].Value = ID;

                objSQlComm.Connection.Open();

                dtrData = objSQlComm.ExecuteReader();

                Boolean blnFound = dtrData.Read();
                if (blnFound)
                {
                    Description = dtrData["Description"].ToString();
                    Services = dtrData["Services"].ToString();
                    try
                    {
                        // A NULL CostCentreID reads as "", which int.Parse rejects, so the catch
                        // turns it into 0.
                        CostCentreID = int.Parse(dtrData["CostCentreID"].ToString());
                    }
                    catch
                    {
                        CostCentreID = 0;
                    }

                    dtrData.Close();
                }

                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                // False when no row has this ID; Description, Services and CostCentreID then keep
                // their earlier values.
                return blnFound;
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.Message.ToString();
                sqlConn.Close();
                objSQlComm.Dispose();
                return false;
            }
            finally
            {
            }
        }

        public Boolean SetLock()
        {
            try
            {
                // Check if can do the updatings
                Boolean result;

                UserLock userLock = new UserLock();
                userLock.Connection = sqlConn;
                userLock.UserID = intUserID;
                // A lock is identified by user, the code "JT" and ID, so ReleaseLock must be
                // called with the same UserID and ID to match it.
                userLock.LockCode = "JT";
                userLock.LockUNO = intID;

                result = userLock.Insertlock();
                if (!result)
                {
                    // UserLock's message is extended here so the caller can show who holds the
                    // lock.
                    ErrorMsg = userLock.ErrorMsg + "\nis already working on Other Information";
                }

                return result;
            }
            catch
            {
                // Any exception is reported only as false, without setting ErrorMsg.
                return false;
            }
        }

        public Boolean ReleaseLock()
        {
            try
            {
                Boolean result;

                UserLock userLock = new UserLock();
                userLock.Connection = sqlConn;
                userLock.UserID = intUserID;
                userLock.LockCode = "JT";
                userLock.LockUNO = intID;

                // The result from UserLock is passed straight through.
                result = userLock.Releaselock();

                return result;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Get/Set
        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        public string Description
        {
            get { return strJobCategory; }
            set { strJobCategory = value; }
        }

        /// <summary>
        /// The name the row had when loaded; it is used only as UpdateData's WHERE key.
        /// </summary>
        public string OldDescription
        {
            get { return strOldJobCategory; }
            set { strOldJobCategory = value; }
        }

        public string Services
        {
            get { return strServices; }
            set { strServices = value; }
        }

        public int CostCentreID
        {
            get { return intCostCentreID; }
            set { intCostCentreID = value; }
        }

        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

        public SqlConnection Connection
        {
            // Write-only; the class keeps and reuses the caller's connection object rather than
            // copying a connection string.
            set { sqlConn = value; }
        }

        public String ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        #endregion
    }
}
