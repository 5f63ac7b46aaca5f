/*
 * Keeps one ACTIVITY row's fields in memory and moves them to and from a SQL Server database
 * through a connection the caller hands in via Connection. Each data method closes that connection
 * if it is not closed, opens it, runs one parameterized command and disposes the command. Insert,
 * update and delete each run inside their own transaction, committed on success and rolled back on
 * a SqlException. Failures show up as a false or -1 return with the exception message left in
 * ErrorMsg, and other exception types are not caught. Callers must set Connection first, set ID
 * for the per-row calls, and set UserID before insert or update.
 */
using System;
using System.Data;
using System.Data.SqlClient ;
using System.Windows.Forms;

namespace VelroZo
{
	public class Activity
	{
		//Class Properties
		private int intID;
		private string strCode;
		private string strDescription ;
		/// <summary>
		/// Set only through the write-only Connection property; every data method reads its State
		/// before any try block, so calling one while this is null throws immediately.
		/// </summary>
		private SqlConnection sqlConn;
        /// <summary>
        /// Holds the message of the last SqlException caught by any method; nothing clears it on
        /// success, so it can still show an older failure.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Written into the CreatedBy and LastChangedBy audit columns by insert and update.
        /// </summary>
        private int intUserID;
		
        public Activity()
		{
			//Constructors
		}
		//	Getters and Setters for all this class properties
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
		public System.Data.SqlClient.SqlConnection Connection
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
		public bool InsertData()
		//Insert data inside DB
		{
			Cursor.Current = Cursors.WaitCursor;
			// Closing first lets the Open call below succeed even if the caller left the shared
			// connection open.
			if (sqlConn.State != System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}

            // ID is not in the column list, so the database supplies it and this object's ID
            // property is not changed by the insert.
            string strSQL = "INSERT INTO ACTIVITY (Code,Description,";
            strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
            strSQL += "VALUES (@Code,@Description,";
            strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			SqlTransaction sqltrans = null;

			try
			{
				sqlComm.Connection.Open();
				// The transaction is begun on the freshly opened connection, and the command must
				// be enlisted in it before it executes.
				sqltrans = sqlComm.Connection.BeginTransaction() ;
				sqlComm.Transaction = sqltrans ;

				sqlComm.Parameters.Add(new SqlParameter("@Code",SqlDbType.VarChar)) ;
				sqlComm.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar)) ;

                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@Code"].Value = Code;
                sqlComm.Parameters["@Description"].Value = Description;

                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                // CreatedOn and LastChangedOn each read the client's local clock separately, so
                // the two values can differ by a few ticks.
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
				
				sqlComm.ExecuteNonQuery();
				sqltrans.Commit() ;
			}
			catch(SqlException ex)
			{
				// sqltrans is still null when Open or BeginTransaction threw, so Rollback runs
				// only once a transaction exists.
				if (sqltrans != null) sqltrans.Rollback() ;
                ErrorMsg = ex.Message;
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
                return false;
			}
			finally
			{
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
				// Running in finally returns the cursor to default on success, on a caught
				// SqlException and on any uncaught exception.
				Cursor.Current = Cursors.Default;
			}
			
            return true;
		}
		public bool UpdateData()
		//Update data inside DB
		{
			Cursor.Current = Cursors.WaitCursor;
			if (sqlConn.State != System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}

            string strSQL = "UPDATE ACTIVITY SET Code=@Code,Description=@Description,";
            strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
            // The row count is not checked, so an ID that matches no row still commits and returns
            // true.
            strSQL += "WHERE ID=@ID";

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			SqlTransaction sqltrans = null;

			try
			{
				sqlComm.Connection.Open();
				sqltrans = sqlComm.Connection.BeginTransaction() ;
				sqlComm.Transaction = sqltrans ;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Code",SqlDbType.VarChar)) ;
				sqlComm.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar)) ;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters["@Code"].Value = Code;
                sqlComm.Parameters["@Description"].Value = Description;

                // Only the LastChanged audit columns are written; CreatedBy and CreatedOn keep
                // their insert-time values.
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
				
				sqlComm.ExecuteNonQuery();
				sqltrans.Commit() ;
			}
			catch(SqlException ex)
			{
				if (sqltrans != null) sqltrans.Rollback() ;
                ErrorMsg = ex.Message;
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
                return false;
			}
			finally
			{
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
			
			return true;
		}
		public bool DeleteData()
		//Delete Data from DB
		{
			if (sqlConn.State != System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}

			// Deletes by ID alone; IsTransactionExist can report whether WIP rows still refer to
			// this activity.
			string strSQL = "DELETE FROM ACTIVITY WHERE ID = @ID";

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			
			SqlTransaction sqltrans = null;

			// Unlike insert and update, the parameter is built before the try block, outside the
			// SqlException handling.
			sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int)) ;
			sqlComm.Parameters["@ID"].Value = ID ;
		
			try
			{
				sqlComm.Connection.Open();
				sqltrans = sqlComm.Connection.BeginTransaction() ;
				sqlComm.Transaction = sqltrans ;

				// Zero affected rows still counts as success, so deleting an absent ID returns
				// true.
				sqlComm.ExecuteNonQuery();
				sqltrans.Commit() ;
                Cursor.Current = Cursors.Default;
			}
			catch(SqlException ex)
			{
				if (sqltrans != null) sqltrans.Rollback() ;
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
                return false;
			}
			finally
			{
				sqlComm.Dispose() ;
				if (sqltrans != null) sqltrans.Dispose();
			}

            return true;
		}

        public void FetchData(string strMode)
		// Build the sql statement to get the data from database
		{
			Cursor.Current = Cursors.WaitCursor;
			if (sqlConn.State != System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}

            string strSQL = "SELECT * FROM ACTIVITY ";

            strSQL += " WHERE ID = @ID ";

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
					
			sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int)) ;
			sqlComm.Parameters["@ID"].Value = ID ;

			try
			{
				sqlComm.Connection.Open();

				SqlDataReader dr = null;

				//Execute the query and put all the result into dr
				dr = sqlComm.ExecuteReader();
				if (dr == null) return;

				// Each row read overwrites the properties, so with several rows the last one wins;
				// with no rows Code and Description keep their previous values.
				while(dr.Read())
				{
					// A NULL column yields DBNull, whose ToString gives an empty string rather
					// than null.
					Code = dr["Code"].ToString() ;
                    Description = dr["Description"].ToString();
				}

				Cursor.Current = Cursors.Default;
				sqlComm.Dispose();
			}
			catch(SqlException ex)
			{
                Cursor.Current = Cursors.Default;
                // On failure the properties keep whatever was assigned before the exception, and
                // only ErrorMsg signals the error.
                ErrorMsg = ex.Message ;
				sqlComm.Dispose();
			}
		}

        public bool IsTransactionExist()
        // Check whether the related transaction(s) exists
        {
            if (sqlConn.State != System.Data.ConnectionState.Closed)
            {
                sqlConn.Close();
            }

            string strSQL = "";

            // Counts WIP rows whose ActivityID matches this object's ID.
            strSQL = "Select Count(*) as Cnt from WIP W ";
            strSQL += "Where W.ActivityID =@WIPActivityID ";

            bool booRecordExist = false;

            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = strSQL;
            sqlComm.Connection = sqlConn;

            sqlComm.Parameters.Add(new SqlParameter("@WIPActivityID", SqlDbType.Char));
            sqlComm.Parameters["@WIPActivityID"].Value = ID;

            try
            {
                sqlComm.Connection.Open();

                SqlDataReader dr = null;

                //Execute the query and put all the result into dr
                dr = sqlComm.ExecuteReader();

                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // A count of 3 gives true, and a count of 0 leaves the flag false.
                        if (Convert.ToInt32(dr["CNT"].ToString()) >= 1) booRecordExist = true;
                    }

                    dr.Close();
                    // Returning here still runs the finally block, which disposes the command.
                    return booRecordExist;
                }
                
            }

            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                sqlComm.Dispose();
                // A query failure returns false, the same value as "no related rows", so callers
                // need ErrorMsg to tell the two apart.
                return booRecordExist;
            }
            finally
            {
                sqlComm.Dispose();
            }

            return booRecordExist;
        }
        public int GetMaxID()
        // Get the highest activity ID
        {
            int intMaxID = 0 ;
            if (sqlConn.State != System.Data.ConnectionState.Closed)
            {
                sqlConn.Close();
            }

            string strSQL = "";

            // MAX over the table always returns exactly one row, and its value is NULL when the
            // table is empty.
            strSQL = "SELECT Max(ID) AS CNT from Activity ";

            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = strSQL;
            sqlComm.Connection = sqlConn;

            try
            {
                sqlComm.Connection.Open();

                SqlDataReader dr = null;

                //Execute the query and put all the result into dr
                dr = sqlComm.ExecuteReader();

                if (dr != null)
                {
                    while (dr.Read())
                    {
                        // The DBNull check leaves intMaxID at 0 for an empty table instead of
                        // failing the conversion.
                        if (dr["CNT"] != DBNull.Value) intMaxID = Convert.ToInt32(dr["CNT"].ToString()) ;
                    }

                    dr.Close();
                    
                    sqlComm.Dispose();
                    // A maximum of 42 returns 42, while an empty table, or a maximum of 0 or
                    // below, returns -1, the same value as the error path.
                    if (intMaxID > 0) return intMaxID;
                    return -1;
                }

            }

            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.Message;
                sqlComm.Dispose();
                return -1 ;
            }
            finally
            {
                sqlComm.Dispose();
            }

            // Reached only when the reader is null, returning the initial 0.
            return intMaxID;
        }
	}
}
