/*
 * Holds one client receipt in memory and moves it to and from the ClientReceipt table through a
 * SqlConnection the caller supplies. Callers set Connection and the key or field properties, then
 * call one of these: FetchGridData for a joined list of all receipts, FetchData to load one
 * receipt by ID with its client, job and bank lookups, or InsertData, UpdateData or
 * DeleteClientReceipt to write it. Each write opens the connection, runs one parameterised
 * statement in its own transaction, commits and closes. On a database error it rolls back, stores
 * the message in ErrorMsg and returns false. The Add*Parameter helpers bind the values and turn an
 * unset date into NULL.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{


    /// <summary>
    /// The reader, command, transaction and SQL text fields are shared scratch state that each
    /// database method replaces on entry, so two of these methods must not run on one instance at
    /// the same time.
    /// </summary>
    public class ClientReceipts
    {
        #region "Private Variables|Objects"

        private SqlDataReader oReader;
        private SqlConnection sqlConn;
        private string strSQL;		//For Storing Sql Statements
        private SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        private string strErrMsg;		//For SqlExceptions 
        /// <summary>
        /// Holds DateTime's year-1 value, which AddDateParameter turns into a database NULL;
        /// TranDate starts at this value, so an unset date is stored as NULL.
        /// </summary>
        private DateTime dtNull;	//To Represent a Null Date

        /// <summary>
        /// Primary key of the receipt: FetchData, UpdateData and DeleteClientReceipt select the row
        /// by it, and InitDatabaseFields does not reset it.
        /// </summary>
        private int intID;     
        private DateTime dtTranDate;      
        
        /// <summary>
        /// ClientID, JobID and BankID are the receipt's own keys written by InsertData and
        /// UpdateData. The client and bank pair must match a ClientBankLink row, or the inner joins
        /// drop the receipt from both SELECT queries.
        /// </summary>
        private int intClientID;
        private int intJobID;
        private int intBankID;
        private string strRefNo = "";
        /// <summary>
        /// Exposed through the ReceiptID property and written to the ReceiptTypeID column, not to
        /// the receipt's key.
        /// </summary>
        private int intReceiptTypeID;
        private string strNote = "";
        private double dblAmount = 0.0;

        private int intUserID;

        /// <summary>
        /// The string fields in this group are filled by FetchData from the joined Name, Job and
        /// BankMaster rows for display; no insert or update in this class writes any of them.
        /// </summary>
        private int intNID;
        private string strName;
        private int intJID;
        private string strJobCode;
        private string strJob;
        private int intBID;
        private string strBankCode;
        private string strBankDes;

        /// <summary>
        /// Code and Balance are loaded by FetchData from the Client and BankMaster rows; Balance is
        /// the bank's stored value as read, not a sum worked out here.
        /// </summary>
        private int intCID= 0;
        private string strClientCode = "";
        private int intNameID=0;
        private double dblBalance;

        private string strDescription;     



        /// <summary>
        /// Resets the record to blank values so the instance can take a new receipt; ID, JobCode,
        /// BankCode, ErrorMsg and the connection keep their current values.
        /// </summary>
        public void InitDatabaseFields()
        {
            intNameID = intUserID = intNID = intJID = intBID = intCID = intClientID = intJobID = intBankID = intReceiptTypeID = 0;
            dblBalance = dblAmount = 0.0;
            // Leaves TranDate at the null date, so an insert made without setting it sends NULL
            // through AddDateParameter.
            dtTranDate = dtNull;           
           
            strRefNo = strNote = strClientCode = strName = strBankDes = strJob = strDescription = "";
        } // End Procedure: InitDatabaseFields

        /// <summary>
        /// InitDatabaseFields runs before dtNull is assigned, but a DateTime field that has not
        /// been assigned already holds the same year-1 value, so TranDate still starts equal to
        /// dtNull.
        /// </summary>
        public ClientReceipts()
        {
            InitDatabaseFields();
            dtNull = new DateTime(1,1,1);
        }

        /// <summary>
        /// Property ID to get/set 
        /// </summary>
        public int ID
        {
            set { intID = value; }
            get { return intID; }
        }
        public DateTime TranDate
        {
            set { dtTranDate = value; }
            get { return dtTranDate; }
        }
        public int ClientID
        {
            set { intClientID = value; }
            get { return intClientID; }
        }
        public int JobID
        {
            set { intJobID = value; }
            get { return intJobID; }
        }
        public int BankID
        {
            set { intBankID = value; }
            get { return intBankID; }
        }
        public string RefNo
        {
            set { strRefNo = value; }
            get { return strRefNo; }
        }
        public int ReceiptID
        {
            set { intReceiptTypeID = value; }
            get { return intReceiptTypeID; }
        }
        public string Note
        {
            set { strNote = value; }
            get { return strNote; }
        }
        public double Amount
        {
            set { dblAmount = value; }
            get { return dblAmount; }
        }
        public int CID
        {
            set { intCID = value; }
            get { return intCID; }
        }
        public string Code
        {
            set { strClientCode = value; }
            get { return strClientCode; }
        }
        public int NameID
        {
            set { intNameID = value; }
            get { return intNameID; }
        }
        public int NID
        {
            set { intNID = value; }
            get { return intNID; }
        }
        public string Name
        {
            set { strName = value; }
            get { return strName; }
        }
        public int JID
        {
            set { intJID = value; }
            get { return intJID; }
        }
        public string JobCode
        {
            set { strJobCode = value; }
            get { return strJobCode; }
        }
        public string Job
        {
            set { strJob = value; }
            get { return strJob; }
        }
        public int BID
        {
            set { intBID = value; }
            get { return intBID; }
        }
        public string BankCode
        {
            set { strBankCode = value; }
            get { return strBankCode; }
        }
        public string Bank
        {
            set { strBankDes = value; }
            get { return strBankDes; }
        }
        public double Balance
        {
            set { dblBalance = value; }
            get { return dblBalance; }
        }
        public int UserID
        {
            set { intUserID = value; }
            get { return intUserID; }
        }
        public string Description
        {
            set { strDescription = value; }
            get { return strDescription; }
        }

        /// <summary>
        /// Property ErrorMsg to get/set 
        /// </summary>
        public string ErrorMsg
        {
            set { strErrMsg = value; }
            get { return strErrMsg; }
        }

        /// <summary>
        /// Must be set before any database method is called; every method here uses it without a
        /// null check, and the class closes it but does not dispose it.
        /// </summary>
        public SqlConnection Connection
        {
            set { sqlConn = value; }
            get { return sqlConn; }
        }

        #endregion


        #region "Database Functions"

        /// <summary>
        /// Common function to add Date type parameters to SqlCommand objects
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
            // Adds the parameter and then sets its value by looking it up by name, so each name
            // may appear only once within a command.
            objCmd.Parameters.Add(
                new SqlParameter(strParameterName, SqlDbType.DateTime));
            // A year-1 date, such as dtNull or a DateTime never set, becomes DBNull; a date in any
            // later year is sent unchanged.
            objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1 ? dtValue : Convert.DBNull);
        } // End Procedure: AddDateParameter

        /// <summary>
        /// Common function to add String type parameters to SqlCommand objects
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            // strValue must not be null, because the method calls members on it; the receipt's
            // string fields start as empty strings and so meet this.
            objCmd.Parameters.Add(
                new SqlParameter(strParameterName, SqlDbType.Char));
            // An empty string is sent as an empty string, not NULL, so a blank RefNo or Narrative
            // is stored as empty text.
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        } // End Procedure: AddCharParameter

        /// <summary>
        /// Common function to add Integer type parameters to SqlCommand objects
        /// </summary>
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
        {
            objCmd.Parameters.Add(
                new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = iValue;
        } // End Procedure: AddIntParameter
        private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
            // SqlDbType.Float is SQL Server's 8-byte float, which holds a C# double without loss.
            objCmd.Parameters.Add(
                new SqlParameter(strParameterName, SqlDbType.Float));
            objCmd.Parameters[strParameterName].Value = dblValue;
        } // End Procedure: AddDblParameter

        /// <summary>
        /// Returns every receipt joined to its type, client, client name, optional job and bank.
        /// The inner join leaves out a receipt whose client and bank pair has no ClientBankLink
        /// row, while a receipt with no matching job comes back with a null JobName. On a
        /// SqlException the table comes back empty and ErrorMsg holds the message.
        /// </summary>
        public DataTable FetchGridData()
        {
            DataTable dt= new DataTable();
            SqlDataAdapter sd = new SqlDataAdapter();
            strSQL = 
            "SELECT CR.ID,"+
            "CR.TranDate,"+
            "RT.Description,"+
            "CR.ClientID,"+
            "C.CODE AS ClientCode,"+
            "N.NAME AS ClientName,"+
            "CR.JobID,"+
            "J.Name AS JobName,"+
            "CR.BankID,"+
            "BM.BankName,"+
            "CR.RefNo,"+
            "CR.Narrative,"+
            "CR.Amount,"+
            "BM.Balance "+
            "FROM ClientReceipt CR "+
            "INNER Join ReceiptType RT on CR.ReceiptTypeID=RT.ID "+
            "INNER Join Client C on CR.ClientID=C.ID "+
            "INNER Join Name N on C.NameID=N.ID "+
            "Left Join Job J on CR.JobID=J.ID "+
            "INNER Join ClientBankLink CBL on CBL.ClientID=CR.ClientID and CBL.BankID=CR.BankID "+
            "INNER Join BankMaster BM on CBL.BankID=BM.ID "; 
            // The connection is closed here, not opened, because SqlDataAdapter.Fill opens a
            // closed connection itself and closes it again when it is done.
            if (!(sqlConn.State == System.Data.ConnectionState.Closed))
            {
                sqlConn.Close();
            } 
            sd.SelectCommand = new SqlCommand (strSQL,sqlConn);
            try
            {
                sd.Fill(dt);
            }
            catch(SqlException SQLErr)
            {
                // The exception is swallowed, so callers must check ErrorMsg to tell a failed
                // query from an empty result.
                ErrorMsg = SQLErr.Message.ToString();
            }
            finally
            {
                sqlConn.Close();
                sd.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// This function will fetch receipt details from the ClientReceipt table for the particular ID
        /// </summary>

        public bool FetchData()
        {
            // Returns true even when no row matches ID, and then leaves every property unchanged;
            // it returns false only for a SqlException, with ErrorMsg set. Conversion errors from
            // the Convert calls are not caught here and reach the caller.
            try
            {
                ///////////Open the Database Connection///////////////
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                // Closing an open connection first keeps Open from throwing when an earlier call
                // left the connection open.
                sqlConn.Open();

                ////////////Create a new command object/////////////
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                /////Pass the select statement as CommandText/////
                sqlComm.CommandText =
                "SELECT CR.TranDate,CR.ReceiptTypeID,RT.Description,C.Code,N.NAME,J.CODE,J.Name,BM.BankCode,CR.ClientID,CR.JobID,CR.BankID,BM.BankName,CR.RefNo,CR.Narrative,CR.Amount,BM.Balance "+
                "FROM ClientReceipt CR "+
                "INNER Join ReceiptType RT on CR.ReceiptTypeID=RT.ID "+
                "INNER Join Client C on CR.ClientID=C.ID "+
                "INNER Join Name N on C.NameID=N.ID "+
                "left Join Job J on CR.JobID=J.ID "+
                "INNER Join ClientBankLink CBL on CBL.ClientID=CR.ClientID and CBL.BankID=CR.BankID "+
                "INNER Join BankMaster BM on CBL.BankID=BM.ID " +
                "where CR.ID=@ID";

                /////////Bind the input parameter////////
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // ID must be set before the call; if no row has that ID, Read returns false and
                // nothing is loaded.
                sqlComm.Parameters["@ID"].Value = ID;

                ////Execute the command using ExecuteReader Method
                oReader = sqlComm.ExecuteReader();

                if (oReader.Read())
                {

                    // A NULL column reads back as an empty string through ToString, so this check
                    // keeps TranDate at its current value instead of letting Convert throw.
                    if (oReader["TranDate"].ToString().Length > 0)
                    {
                        TranDate = Convert.ToDateTime(oReader["TranDate"].ToString());
                    }
                    ClientID = Convert.ToInt32(oReader["ClientID"].ToString());
                    JobID = Convert.ToInt32(oReader["JobID"].ToString());
                    BankID = Convert.ToInt32(oReader["BankID"].ToString());
                    // The query returns C.Code and J.CODE, and N.NAME and J.Name, as pairs of
                    // columns whose names differ only in case. SqlDataReader looks a name up
                    // case-sensitively first, so "Code" and "NAME" pick the client's code and
                    // name, and "CODE" and "Name" below pick the job's.
                    Code = oReader["Code"].ToString();
                    Name = oReader["NAME"].ToString();
                    JobCode = oReader["CODE"].ToString();
                    Job = oReader["Name"].ToString();
                    BankCode = oReader["BankCode"].ToString();
                    Bank = oReader["BankName"].ToString();
                    RefNo = oReader["RefNo"].ToString();
                    ReceiptID =Convert.ToInt32(oReader["ReceiptTypeID"].ToString());
                    Description = oReader["Description"].ToString();
                    Note = oReader["Narrative"].ToString();
                    // Amount and Balance keep their previous values when the column is NULL; for
                    // example, Balance stays 0.0 after InitDatabaseFields if the bank row has no
                    // balance.
                    if (oReader["Amount"].ToString().Length > 0)
                    {
                        Amount = Convert.ToDouble(oReader["Amount"].ToString());
                    }
                    if (oReader["Balance"].ToString().Length > 0)
                    {
                        Balance = Convert.ToDouble(oReader["Balance"].ToString());
                    }
                }
                oReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }

            catch (SqlException SQLErr)
            {
                ErrorMsg = SQLErr.Message.ToString();
                sqlConn.Close();
                if (sqlComm != null) sqlComm.Dispose();
                return false;
            }
            finally
            {
            }
        }

     
    

        /// <summary>
        /// This function will insert data to the ClientReceipt table
        /// </summary>
        public bool InsertData()
        {
            // Writes a new row from the current properties and stamps CreatedBy and LastChangedBy
            // with UserID; the new row's key is not read back, so ID is unchanged afterwards.
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                //Open the Database Connection
                sqlConn.Open();

                //Begin a transaction
                sqlTran = sqlConn.BeginTransaction();

                ////////////Create a new command object and specify the transaction/////////////////
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;

                ////////Pass the insert statement as CommandText////////
                sqlComm.CommandText =
                "INSERT INTO ClientReceipt(TranDate,ClientID,JobID,BankID,RefNo,ReceiptTypeID,Narrative,Amount,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn)" +
                "VALUES(@TranDate,@ClientID,@JobID,@BankID,@RefNo,@ReceiptTypeID,@Narrative,@Amount,@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn) ";

                /////////Bind the input paramters/////////               
                AddDateParameter(sqlComm, "@TranDate", TranDate);
                AddIntParameter(sqlComm, "@ClientID", ClientID);
                AddIntParameter(sqlComm, "@JobID", JobID);
                AddIntParameter(sqlComm, "@BankID", BankID);
                AddCharParameter(sqlComm, "@RefNo", RefNo);
                AddIntParameter(sqlComm, "@ReceiptTypeID", ReceiptID);
                AddCharParameter(sqlComm, "@Narrative", Note);
                AddDblParameter(sqlComm, "@Amount", Amount);
                
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@CreatedBy"].Value = UserID;
                // CreatedOn and LastChangedOn each read DateTime.Now on their own, so the two
                // stamps can differ slightly.
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                /////Execute the command/////////
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                //////////Commit the transaction///////////
                sqlTran.Commit();


                ////////Close the Database Connection////////
                sqlConn.Close();
                sqlComm.Dispose();
                // The transaction is disposed only on this path. After Commit its Connection
                // property is null, and that null is what the handlers test before calling
                // Rollback.
                sqlTran.Dispose();
                return true;
            }

            catch (SqlException SQLErr)
            {
                // Only SqlException is caught. The transaction is rolled back only when it is
                // still active.
                ErrorMsg = SQLErr.Message;

                //////////If error occurs during the process///////////
                //////////Roll Back the transaction////////////
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();

                ///////////Dispose the objects///////////////
                if (sqlComm != null) sqlComm.Dispose();
                //Close the Database Connection
                sqlConn.Close();
                return false;
            }
            finally
            {

            }
        }

        /// <summary>
        /// This function will update data in the ClientReceipt table for editing purpose
        /// </summary>
        public bool UpdateData()
        {
            // Overwrites every editable column of the row whose key is ID, including the
            // LastChanged stamps, and leaves CreatedBy and CreatedOn as stored. ExecuteNonQuery's
            // affected-row count is ignored, so an ID matching no row still returns true.
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();

                ///////////Open the Database Connection///////////////
                sqlConn.Open();

                //////////Begin a transaction//////////
                sqlTran = sqlConn.BeginTransaction();

                ////////////Create a new command object and specify the transaction//////////
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;

                //////PAss the Update query as CommandText////////
                sqlComm.CommandText =
                "UPDATE ClientReceipt Set TranDate=@TranDate,ClientID=@ClientID,JobID=@JobID,BankID=@BankID,RefNo=@RefNo,ReceiptTypeID=@ReceiptTypeID,Narrative=@Narrative,Amount=@Amount,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn Where ID = @ID";


               ///---Bind the input parameter to the sql command---///
                AddIntParameter(sqlComm, "@ID", ID);
                // A TranDate left at the null date clears the stored date to NULL, because
                // AddDateParameter maps year 1 to DBNull.
                AddDateParameter(sqlComm, "@TranDate", TranDate);
                AddIntParameter(sqlComm, "@ClientID", ClientID);
                AddIntParameter(sqlComm, "@JobID", JobID);
                AddIntParameter(sqlComm, "@BankID",BankID);
                AddCharParameter(sqlComm,"@RefNo",RefNo);
                AddIntParameter(sqlComm, "@ReceiptTypeID", ReceiptID);
                AddCharParameter(sqlComm, "@Narrative", Note);
                AddDblParameter(sqlComm, "@Amount", Amount);
                
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

                /////////Execute the update statement/////////
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                ///////////Commit the transaction//////////
                sqlTran.Commit();

                ///////////Close the Database Connection/////////
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }

            catch (SqlException SQLErr)
            {
                // If BeginTransaction threw, sqlTran can still point to a completed transaction
                // from an earlier call. A completed SqlTransaction reports a null Connection, so
                // the check below skips it.
                ErrorMsg = SQLErr.Message.ToString();

                ////////If error occurs during the process////////
                ////////Roll Back the transaction////////
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();

                //////////Dispose the objects//////////
                if (sqlComm != null) sqlComm.Dispose();
                ////////Close the Database Connection////////
                sqlConn.Close();
                return false;
            }
            finally
            {

            }
        }//update

              
        /// <summary>
        /// Deletes the row whose key is ID inside a transaction and returns true even when no row
        /// matched. Unlike the other writers, it catches every exception and stores the full
        /// exception text, stack trace included, rather than just the message.
        /// </summary>
        public bool DeleteClientReceipt()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;
                sqlComm.CommandText = "DELETE FROM ClientReceipt WHERE ID = @ID";

                AddIntParameter(sqlComm, "@ID", ID);
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                sqlTran.Commit();

                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (Exception errMsg)
            {
                strErrMsg = errMsg.ToString();
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                sqlConn.Close();
                if (sqlComm != null) sqlComm.Dispose();
                return false;
            }
        }


        #endregion



    }
}
