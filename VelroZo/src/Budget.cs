/*
 * Maps one row of the BudgetHeader table onto settable properties, and reads, lists, inserts,
 * updates and deletes those rows through a SqlConnection that the caller supplies. The caller
 * assigns Connection, then sets ID and the other properties, then calls a data method. Each data
 * method puts the connection in the Closed state before opening it, and most paths close it again
 * afterwards. Writes run inside a transaction kept in the shared sqlTran field. Failures show up
 * as a false return or an empty result with ErrorMsg set, not as a thrown SqlException.
 * IsDuplicate and IsTransactionExists answer count queries against BudgetHeader and BudgetDetails.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace VelroZo
{
    public class Budget
    {
        // Database fields
        SqlDataReader oReader;
        /// <summary>
        /// This class never creates the connection. It stays null until the Connection property is
        /// set, and every data method dereferences it, so Connection must be assigned before any
        /// call.
        /// </summary>
        SqlConnection sqlConn;
        string strSQL;
        SqlCommand sqlComm;
        /// <summary>
        /// Holds the transaction of the latest write. The catch blocks check both it and its
        /// Connection before rolling back, because a transaction that has been committed or rolled
        /// back reports a null Connection.
        /// </summary>
        SqlTransaction sqlTran;

        /// <summary>
        /// Only the failure paths assign this field, and neither a successful call nor
        /// InitDatabaseFields clears it, so its text may come from an earlier operation.
        /// </summary>
        string strErrMsg;

        int intID;
        string strDescription;
        /// <summary>
        /// Only the exact, case-sensitive value "Edit" changes behaviour, and only in IsDuplicate.
        /// Any other value, including the empty default, is treated as a new record.
        /// </summary>
        string strMode;
        string strBudgetType;
        string strPeriod;
        string strAnalysis;
        string strBudgetBy;
        int intUserID;

        /// <summary>
        /// Resets the record to an empty state with ID 0, so the object can describe a new budget.
        /// ErrorMsg, the connection and the transaction field are left as they were.
        /// </summary>
        public void InitDatabaseFields()
        {
            intID = 0;
            strDescription = "";
            strBudgetType = "";
            strPeriod = "";
            strAnalysis = "";
            strBudgetBy = "";
            intUserID = 0;
            strMode = "";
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

        public string BudgetType
        {
            get
            {
                return strBudgetType;
            }
            set
            {
                strBudgetType = value;
            }
        }

        public string Period
        {
            get
            {
                return strPeriod;
            }
            set
            {
                strPeriod = value;
            }
        }

        public string Analysis
        {
            get
            {
                return strAnalysis;
            }
            set
            {
                strAnalysis = value;
            }
        }

        public string BudgetBy
        {
            get
            {
                return strBudgetBy;
            }
            set
            {
                strBudgetBy = value;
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

        public string Mode
        {
            get
            {
                return strMode;
            }
            set
            {
                strMode = value;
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

        public SqlConnection Connection
        {
            get
            {
                return sqlConn;
            }
            set
            {
                sqlConn = value;
            }
        }

        /// <summary>
        /// Starts with no transaction and an empty record. Connection still has to be assigned
        /// before any data method is used.
        /// </summary>
        public Budget()
        {
            sqlTran = null;
            InitDatabaseFields();
        }
        /// <summary>
        /// Binds strValue as a SqlDbType.Char parameter under the given name. Trim and Length are
        /// called on strValue, so a null property value throws NullReferenceException. The string
        /// properties therefore must hold a string, such as the empty default set by
        /// InitDatabaseFields.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }

        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = iValue;
        }

        private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
            objCmd.Parameters[strParameterName].Value = dblValue;
        }

        /// <summary>
        /// Loads the BudgetHeader row whose key equals ID into the five text properties. If no row
        /// matches, the properties keep their current values and the method still returns true, so
        /// true does not prove that the ID exists. Exceptions other than SqlException, such as the
        /// one raised by a null connection, reach the caller.
        /// </summary>
        public bool FetchData()
        {
            try
            {
                // SqlConnection.Open throws InvalidOperationException on a connection that is
                // already open, so any open state is reset first. The same pattern recurs in the
                // other methods.
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                sqlComm.CommandText = "SELECT ID,Description,BudgetType,Period,Analysis,BudgetBy " +
                                      "FROM BudgetHeader where ID=@ID";
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = ID;
                oReader = sqlComm.ExecuteReader();
                // ToString on a DBNull column gives an empty string, so NULL columns load as empty
                // text rather than null.
                if (oReader.Read())
                {
                    Description = oReader["Description"].ToString();
                    BudgetType = oReader["BudgetType"].ToString();
                    Period = oReader["Period"].ToString();
                    Analysis = oReader["Analysis"].ToString();
                    BudgetBy = oReader["BudgetBy"].ToString();
                }
                oReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.Message.ToString();
                sqlConn.Close();
                if (sqlComm != null) sqlComm.Dispose();
                return false;
            }
            finally
            {
            }

        }

        /// <summary>
        /// Returns every BudgetHeader row as a DataTable, with no filter. On a SqlException the
        /// returned table may be empty and ErrorMsg holds the message, so the returned table alone
        /// does not show whether the query failed.
        /// </summary>
        public DataTable FetchGridData()
        {
            DataTable dataTb = new DataTable();
            SqlDataAdapter dataAdpt = new SqlDataAdapter();

            strSQL = "SELECT ID,Description,BudgetType,Period,Analysis,BudgetBy ";
            strSQL += "FROM BudgetHeader ";

            // DataAdapter.Fill opens a closed connection itself and closes it again afterwards, so
            // the connection is brought to the Closed state before the adapter runs.
            if (sqlConn.State != System.Data.ConnectionState.Closed) { sqlConn.Close(); }

            dataAdpt.SelectCommand = new SqlCommand(strSQL, this.sqlConn);

            try
            {
                dataAdpt.Fill(dataTb);
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.Message.ToString();
            }
            finally
            {
                this.sqlConn.Close();
                dataAdpt.Dispose();
            }

            return dataTb;
        }
       
        /// <summary>
        /// Adds a new header row from the current properties and records UserID as both creator and
        /// last changer. The generated key is not read back, so ID keeps its previous value after a
        /// successful insert.
        /// </summary>
        public bool InsertData()
        {
            try
            {
                if (this.sqlConn.State == ConnectionState.Open) this.sqlConn.Close();
                this.sqlConn.Open();
                // The insert runs inside this transaction. The catch block can then roll it back
                // if ExecuteNonQuery or Commit fails.
                sqlTran = this.sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = this.sqlConn;

                sqlComm.CommandText = "INSERT INTO BudgetHeader (Description,BudgetType,Period,Analysis,BudgetBy,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn) ";
                sqlComm.CommandText += "VALUES (@Description,@BudgetType,@Period,@Analysis,@BudgetBy,@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn) ";

                AddCharParameter(sqlComm, "@Description", Description);
                AddCharParameter(sqlComm, "@BudgetType", BudgetType);
                AddCharParameter(sqlComm, "@Period", Period);
                AddCharParameter(sqlComm, "@Analysis", Analysis);
                AddCharParameter(sqlComm, "@BudgetBy", BudgetBy);

                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                // DateTime.Now is read once per stamp, so CreatedOn and LastChangedOn can differ
                // by the small time between the two reads. Both use local time.
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;


                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                sqlTran.Commit();
                this.sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();

                return true;
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.Message;
                // Rollback runs only while the transaction still has a connection. A transaction
                // that was already committed reports null there, and calling Rollback on it would
                // throw.
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                if (sqlComm != null) sqlComm.Dispose();
                this.sqlConn.Close();

                return false;
            }
            finally { }
        }

        /// <summary>
        /// Overwrites the five text columns and the last-changed stamp of the row whose key equals
        /// ID, and leaves the created-by columns untouched. The affected-row count from
        /// ExecuteNonQuery is ignored, so an ID that matches no row still returns true.
        /// </summary>
        public bool UpdateData()
        {
            try
            {
                if (this.sqlConn.State == ConnectionState.Open) this.sqlConn.Close();
                this.sqlConn.Open();
                sqlTran = this.sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = this.sqlConn;
                
                sqlComm.CommandText = "UPDATE BudgetHeader Set Description=@Description,BudgetType=@BudgetType,Period=@Period,Analysis=@Analysis,BudgetBy=@BudgetBy,";
                sqlComm.CommandText += "LastChangedBy =@LastChangedBy,LastChangedOn=@LastChangedOn ";
                sqlComm.CommandText += "Where ID = @ID"; 
                AddIntParameter(sqlComm, "@ID", ID);
                AddCharParameter(sqlComm, "@Description", Description);
                AddCharParameter(sqlComm, "@BudgetType", BudgetType);
                AddCharParameter(sqlComm, "@Period", Period);
                AddCharParameter(sqlComm, "@Analysis", Analysis);
                AddCharParameter(sqlComm, "@BudgetBy", BudgetBy);

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                sqlTran.Commit();
                this.sqlConn.Close();
                sqlComm.Dispose();

                return true;
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.Message.ToString();
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                if (sqlComm != null) sqlComm.Dispose();
                this.sqlConn.Close();
                return false;
            }
            finally { }
        }

        /// <summary>
        /// Deletes the header row and then every budgetdetails row whose BudgetID equals ID, both
        /// in one transaction, so the two deletes commit together or a failure rolls both back.
        /// Unlike the other methods it catches every Exception and stores the full ToString text,
        /// stack trace included, in the error field.
        /// </summary>
        public bool DeleteBudget()
        {
            try
            {
                if (this.sqlConn.State == ConnectionState.Open) this.sqlConn.Close();
                this.sqlConn.Open();
                sqlTran = this.sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = this.sqlConn;

                sqlComm.CommandText = "DELETE FROM BudgetHeader WHERE ID = @ID";

                AddIntParameter(sqlComm, "@ID", ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // The same command and transaction are reused for the second statement. Its
                // parameter list was cleared just above, so @ID is rebuilt from scratch.
                sqlComm.CommandText = "DELETE FROM budgetdetails WHERE BudgetID = @ID";

                AddIntParameter(sqlComm, "@ID", ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlTran.Commit();
                this.sqlConn.Close();
                sqlComm.Dispose();

                return true;
            }
            catch (Exception sqlEx)
            {

                strErrMsg = sqlEx.ToString();
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                this.sqlConn.Close();
                if (sqlComm != null) sqlComm.Dispose();
                return false;

            }
        }

        /// <summary>
        /// Counts BudgetHeader rows that carry the same Description, and returns true when the
        /// count is one or more. In Edit mode the row being edited is left out, so re-saving a
        /// record with its own unchanged description gives 0. For example, editing ID 5 while ID 8
        /// has the same description gives Cnt 1 and true, but if only ID 5 has it the result is Cnt
        /// 0 and false. On a SqlException the method returns false and sets ErrorMsg.
        /// </summary>
        public bool IsDuplicate()
        {
            if (this.sqlConn.State != System.Data.ConnectionState.Closed)
            {
                this.sqlConn.Close();
            }
            string strSql = "";
            if (strMode == "Edit")
            {
                strSql = "Select Count(*) as Cnt from BudgetHeader where Description=@Description and ID<>@ID";
            }
            else
            {
                strSql = "Select Count(*) as Cnt from BudgetHeader where Description=@Description ";
            }
            SqlCommand objCmd = new SqlCommand();
            objCmd.CommandText = strSql;
            objCmd.Connection = this.sqlConn;

            AddCharParameter(objCmd, "@Description", Description);
            // @ID is bound in both modes. The non-Edit query does not refer to it.
            AddIntParameter(objCmd, "@ID", ID);


            try
            {
                objCmd.Connection.Open();
                SqlDataReader sqlReader = null;
                sqlReader = objCmd.ExecuteReader();
                if (sqlReader != null)
                {
                    while (sqlReader.Read())
                    {
                        // A COUNT(*) query returns exactly one row, so the first Read decides the
                        // result and the method returns from inside the loop. The lines after the
                        // loop run only if no row is read.
                        return Convert.ToInt32(sqlReader["CNT"].ToString()) >= 1;
                    }
                    sqlReader.Close();
                    return true;
                }
            }
            catch (SqlException objError)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                ErrorMsg = objError.Message;
                objCmd.Dispose();
                return false;
            }
            finally
            {
                objCmd.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Reports whether any BudgetDetails row references this header's ID. For example, three
        /// detail rows with BudgetID 12 and ID set to 12 give Cnt 3 and a result of true, while
        /// none give Cnt 0 and false. A SqlException returns false and sets ErrorMsg.
        /// </summary>
        public bool IsTransactionExists()
        {
            if (this.sqlConn.State != System.Data.ConnectionState.Closed)
            {
                this.sqlConn.Close();
            }
            bool retVal = false;
            string strSql = "";

                strSql = "Select Count(*) as Cnt from BudgetDetails where BudgetID=@ID ";

            SqlCommand objCmd = new SqlCommand();
            objCmd.CommandText = strSql;
            objCmd.Connection = this.sqlConn;

            AddIntParameter(objCmd, "@ID", ID);


            try
            {
                objCmd.Connection.Open();
                SqlDataReader sqlReader = null;
                sqlReader = objCmd.ExecuteReader();
                if (sqlReader != null)
                {
                    while (sqlReader.Read())
                    {
                        // COUNT(*) produces one row, so this assignment runs once, and retVal
                        // keeps its false default only if Read finds nothing.
                        retVal = Convert.ToInt32(sqlReader["CNT"].ToString()) >= 1;
                    }
                    sqlReader.Close();
                }
            }
            catch (SqlException objError)
            {
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                ErrorMsg = objError.Message;
                objCmd.Dispose();
                return false;
            }
            finally
            {
                // The finally block runs on both the success path and the error path, so the
                // connection is closed and the command disposed either way.
                if (this.sqlConn.State != System.Data.ConnectionState.Closed)
                {
                    this.sqlConn.Close();
                }
                objCmd.Dispose();
            }

            return retVal;
        }
            
    }//end of class
}
