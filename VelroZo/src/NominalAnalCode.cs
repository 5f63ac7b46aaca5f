/*
 * Maps one row of the NominalAnalysis table onto properties and reads and writes it over a
 * SqlConnection supplied through the Connection setter. The write methods build parameterised SQL
 * from the current property values and run it in a transaction. On a SqlException they return
 * false and leave the message in ErrorMsg. Each data method closes the shared connection if it is
 * not closed before opening it again, so calls run one at a time. InsertData puts the new identity
 * into the field behind ID, which the cost-centre split methods use as NominalID, and a successful
 * UpdateData then calls UpdateLevel to renumber LevelID down the AccHeadID tree.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
//***********************************************
// Purpose   : Opertaions performed in the Nominal
//             Anlysis Code
//             Insert,Update and Delete Operations
//             Fetching of data
//***********************************************
namespace VelroZo
{
    /// <summary>
    /// Purpose   : Opertaions performed in the Nominal
    ///             Anlysis Code(Insert,Update and Delete Operations Fetching of data)
    /// Version   : 1.0
    /// </summary>
    public class NominalAnalCode
    {
        #region "Membervariables"
        /// <summary>
        /// Backing field for ID. InsertData also writes the new row's identity here, and the two
        /// cost-centre split methods read this field directly, so they act on whichever row was
        /// last inserted or selected through the ID setter.
        /// </summary>
        private int intID = 0;
        private string strFinalAcc = "";
        private string strAccClass = "";
        private string strAccType = "";
        /// <summary>
        /// Holds the AccHeadID value. RecursiveUpdateLevelID finds the children of an account by
        /// matching AccHeadID to the parent's ID, so this value places the account under its head
        /// in the level tree.
        /// </summary>
        private int intHeadAcc = 0;
        private string strAccCode = "";
        private string strAccDesc = "";
        /// <summary>
        /// FetchData upper-cases the stored value before putting it here, so after a fetch this
        /// holds upper-case text.
        /// </summary>
        private string strIsBankAcc = "";
        private int intCurrency = 0;
        private int intDefVATId = 0;
        private int intTransferID = 0;
        private string strTransferCode = "";
        private string strTransferDesc = "";
        /// <summary>
        /// Besides being stored in the SubstituteID column, this value is the ID of the second row
        /// that InsertData and UpdateData write Locked onto.
        /// </summary>
        private int intSubstituteID = 0;
        private string strSubstituteCode = "";
        private string strSubstituteDesc = "";
        private string strSubstituteType = "";
        private string strLocked = "";
        private string strDescofTotal = "";
        /// <summary>
        /// A fresh instance starts with an empty string, while FetchData puts "No" here when the
        /// CalcTotal column is NULL.
        /// </summary>
        private string strIsCalcTotal = "";
        private string strNarration = "";
        /// <summary>
        /// Receives the text of the last SqlException. No method clears it after a successful call,
        /// so read it only after a call has returned its failure value.
        /// </summary>
        private string strErrMsg = "";
        private int intUserID = 0;
        /// <summary>
        /// Set only by IsTransactionExist when Detail is true and a reference is found. It is never
        /// reset by this class.
        /// </summary>
        private string strValidMsg = "";
        /// <summary>
        /// Backing field for LevelID, the level of this account itself. UpdateLevel copies it into
        /// iLevelID as the starting level of the tree walk.
        /// </summary>
        private int intlevelID = 0;
        /// <summary>
        /// Working level counter shared by UpdateLevel and every level of RecursiveUpdateLevelID.
        /// It is raised by one when a call finds children and lowered by one when that call
        /// finishes, so it always equals the level of the rows currently being recorded.
        /// </summary>
        private int iLevelID = 0;
        private string strAccountNo = "";
        private string strBIC = "";
        #endregion

        #region "Class Declaration"
        /// <summary>
        /// Shared by every data method, each of which reads its State first. Connection must
        /// therefore be assigned before any call, or the first access throws a
        /// NullReferenceException.
        /// </summary>
        SqlConnection sqlConn;
        #endregion

        #region "AccountNo"
        /// <summary>
        /// Field to hold Account No
        /// </summary>
        public string AccountNo
        {
            get
            {
                return strAccountNo;
            }
            set
            {
                strAccountNo = value;
            }
        }
        #endregion

        #region "BIC"
        /// <summary>
        /// Field to hold BIC
        /// </summary>
        public string BIC
        {
            get
            {
                return strBIC;
            }
            set
            {
                strBIC = value;
            }
        }
        #endregion

        #region "ID property"
        /// <summary>
        /// Property to get/set the ID
        /// </summary>
        public int ID
        {
            // Setting ID writes the same field InsertData fills, so FetchData, UpdateData,
            // DeleteData and the split methods all target the row whose ID was set last.
            get
            {
                return intID;
            }
            set
            {
                intID = value;
            }
        }
        #endregion

        #region "Final Account property"
        /// <summary>
        /// Property to get/set the Final Account Option
        /// </summary>
        public string FinalAccount
        {
            get
            {
                return strFinalAcc;
            }
            set
            {
                strFinalAcc = value;
            }
        }
        #endregion

        #region "Account Class property"
        /// <summary>
        /// Property to get/set the Account class 
        /// </summary>
        public string AccountClass
        {
            get
            {
                return strAccClass;
            }
            set
            {
                strAccClass = value;
            }
        }
        #endregion

        #region "Account Type property"
        /// <summary>
        /// Property to get/set the Account Type
        /// </summary>
        public string AccountType
        {
            get
            {
                return strAccType;
            }
            set
            {
                strAccType = value;
            }
        }
        #endregion

        #region "Head Account property"
        /// <summary>
        /// Property to get/set the Head Account
        /// </summary>
        public int HeadAccount
        {
            get
            {
                return intHeadAcc;
            }
            set
            {
                intHeadAcc = value;
            }
        }
        #endregion

        #region "Account Code property"
        /// <summary>
        /// Property to get/set the Nominal Code
        /// </summary>
        public string AccountCode
        {
            get
            {
                return strAccCode;
            }
            set
            {
                strAccCode = value;
            }
        }
        #endregion

        #region "Account Description property"
        /// <summary>
        /// Property to get/set the Nominal Description
        /// </summary>
        public string AccountDescription
        {
            get
            {
                return strAccDesc;
            }
            set
            {
                strAccDesc = value;
            }
        }
        #endregion

        #region "Is BankAccount property"
        /// <summary>
        /// Property to get/set IsBankAccount
        /// </summary>
        public string IsBankAccount
        {
            get
            {
                return strIsBankAcc;
            }
            set
            {
                strIsBankAcc = value;
            }
        }
        #endregion

        #region "Currency For Bank property"
        /// <summary>
        /// Property to get/set the Currency
        /// </summary>
        public int CurrencyForBank
        {
            get
            {
                return intCurrency;
            }
            set
            {
                intCurrency = value;

            }
        }
        #endregion

        #region "Default VAT property"
        /// <summary>
        /// Property to get/set the Default VAT
        /// </summary>
        public int DefaultVAT
        {
            get
            {
                return intDefVATId;
            }
            set
            {
                intDefVATId = value;

            }
        }
        #endregion

        #region "Connection property"
        /// <summary>
        /// Property to set the Connection
        /// </summary>
        public SqlConnection Connection
        {
            // Write-only: the instance opens and closes this connection but no method here
            // disposes it.
            set
            {
                sqlConn = value;
            }
        }
        #endregion

        #region "ErrorMsg property"
        /// <summary>
        /// Property to get/ set the ErrorMsg
        /// </summary>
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
        #endregion

        #region "UserID property"
        /// <summary>
        /// Property to get/ set the User ID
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
        #endregion

        #region "ValidationMessage property"
        /// <summary>
        /// Property to get/ set ValidationMessage
        /// </summary>
        public string ValidationMessage
        {
            get
            {
                return strValidMsg;
            }
            set
            {
                strValidMsg = value;

            }
        }
        #endregion

        #region "LevelID property"
        /// <summary>
        /// Property to get/set the LevelID
        /// </summary>
        public int LevelID
        {
            // LevelID is written by InsertData and UpdateData, and UpdateLevel treats it as the
            // level of the root account. FetchData does not load this column, so set it before
            // calling UpdateData or UpdateLevel on a fetched record.
            get
            {
                return intlevelID;
            }
            set
            {
                intlevelID = value;
            }
        }
        #endregion

        #region "Transfer ID property"
        /// <summary>
        /// Property to get/set the Transfer ID
        /// </summary>
        public int TransferID
        {
            get
            {
                return intTransferID;
            }
            set
            {
                intTransferID = value;
            }
        }
        #endregion

        #region "Transfer Code property"
        /// <summary>
        /// Property to get/set the Transfer Code
        /// </summary>
        public string TransferCode
        {
            get
            {
                return strTransferCode;
            }
            set
            {
                strTransferCode = value;
            }
        }
        #endregion

        #region "Transfer Description property"
        /// <summary>
        /// Property to get/set the Transfer Description
        /// </summary>
        public string TransferDesc
        {
            get
            {
                return strTransferDesc;
            }
            set
            {
                strTransferDesc = value;
            }
        }
        #endregion

        #region "Substitute ID property"
        /// <summary>
        /// Property to get/set the Substitute ID
        /// </summary>
        public int SubstituteID
        {
            get
            {
                return intSubstituteID;
            }
            set
            {
                intSubstituteID = value;
            }
        }
        #endregion

        #region "Substitute Code property"
        /// <summary>
        /// Property to get/set the Substitute Code
        /// </summary>
        public string SubstituteCode
        {
            get
            {
                return strSubstituteCode;
            }
            set
            {
                strSubstituteCode = value;
            }
        }
        #endregion

        #region "Substitute Description property"
        /// <summary>
        /// Property to get/set the Substitute Description
        /// </summary>
        public string SubstituteDesc
        {
            get
            {
                return strSubstituteDesc;
            }
            set
            {
                strSubstituteDesc = value;
            }
        }
        #endregion

        #region "Substitute Type property"
        /// <summary>
        /// Property to get/set the Substitute Type
        /// </summary>
        public string SubstituteType
        {
            get
            {
                return strSubstituteType;
            }
            set
            {
                strSubstituteType = value;
            }
        }
        #endregion

        #region "Locked property"
        /// <summary>
        /// Property to get/set the Locked
        /// </summary>
        public string Locked
        {
            get
            {
                return strLocked;
            }
            set
            {
                strLocked = value;
            }
        }
        #endregion

        #region "IsCalculateTotal"
        /// <summary>
        /// Property to get/set the IsCalculateTotal
        /// </summary>
        public string IsCalculateTotal
        {
            get
            {
                return strIsCalcTotal;
            }
            set
            {
                strIsCalcTotal = value;
            }
        }
        #endregion

        #region "DescriptiononTotal"
        /// <summary>
        /// Property to get/set the DescriptiononTotal
        /// </summary>
        public string DescriptionofTotal
        {
            get
            {
                return strDescofTotal;
            }
            set
            {
                strDescofTotal = value;
            }
        }
        #endregion

        #region "Narration Property"
        /// <summary>
        /// Property to get/ set the Narration
        /// </summary>
        public string Narration
        {
            get
            {
                return strNarration;
            }
            set
            {
                // Stored in and loaded from the LongDescription column.
                strNarration = value;
            }
        }
        #endregion

        #region "InsertData method"
        /// <summary>
        /// Method to Insert Data
        /// </summary>
        /// <returns>true or false</returns>
        public bool InsertData()
        {
            // Inserts a new NominalAnalysis row from the properties and, in the same transaction,
            // copies Locked onto the row whose ID is SubstituteID. It returns true after the
            // commit. On a SqlException the transaction is rolled back, ErrorMsg gets the message
            // and false is returned; other exception types are not caught here.
            string sqltext = "";
            SqlDataReader sqlReader = null;
            // The wait cursor is put back to Default on both the success and the SqlException
            // path.
            Cursor.Current = Cursors.WaitCursor;
            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                // SqlConnection.Open throws InvalidOperationException on a connection that is
                // already open, so a connection left open by an earlier call is closed first.
                sqlConn.Close();
            }
            // Columns and VALUES placeholders pair up by position, so any column added to one list
            // needs its placeholder at the same place in the other.
            sqltext = "INSERT INTO NominalAnalysis (Code, Description, Type, ";
            sqltext += "AccClass, AccType, AccHeadID, IsBankAcc, CurrencyID, DefVATId, ";
            sqltext += "LevelID, Debit, Credit, TransferID, SubstituteID, SubstituteType, Locked, ";
            sqltext += "CalcTotal, DescofTotal, LongDescription, ";
            sqltext += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,AccountNo,BIC)";
            sqltext += "VALUES (@Code, @Description, @Type, ";
            sqltext += "@AccClass, @AccType, @AccHeadID, @IsBankAcc, @CurrencyID, @DefVATId, ";
            sqltext += "@LevelID, @Debit, @Credit, @TransferID, @SubstituteID, @SubstituteType, @Locked, ";
            sqltext += "@CalcTotal, @DescofTotal, @LongDescription, ";
            sqltext += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@AccountNo,@BIC)";
            // SELECT @@IDENTITY in the same batch returns the identity value the session just
            // generated as a one-row result named ID. That is why the command runs with
            // ExecuteReader rather than ExecuteNonQuery.
            sqltext += "SELECT @@IDENTITY AS ID";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            // MyTrans stays null until BeginTransaction succeeds, which is why the catch block
            // tests it before rolling back or disposing.
            SqlTransaction MyTrans = null;
            try
            {
                //Open the Connection
                objSqlComm.Connection.Open();
                //Begin the transaction
                MyTrans = objSqlComm.Connection.BeginTransaction();
                // Once a local transaction is pending on the connection, SqlClient refuses to run
                // a command whose Transaction is not set to it, so this assignment must come
                // before any Execute call.
                objSqlComm.Transaction = MyTrans;
                //Add the parameters
                objSqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@LongDescription", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccClass", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccHeadID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@IsBankAcc", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CurrencyID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@DefVATId", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@LevelID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@TransferID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Locked", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CalcTotal", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@DescofTotal", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@AccountNo", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@BIC", SqlDbType.VarChar));
                //Set the parameter value
                objSqlComm.Parameters["@Code"].Value = AccountCode.Trim();
                objSqlComm.Parameters["@Description"].Value = AccountDescription.Trim();
                objSqlComm.Parameters["@LongDescription"].Value = Narration;
                objSqlComm.Parameters["@Type"].Value = FinalAccount;
                objSqlComm.Parameters["@AccClass"].Value = AccountClass;
                objSqlComm.Parameters["@AccType"].Value = AccountType;
                objSqlComm.Parameters["@AccHeadID"].Value = HeadAccount;
                objSqlComm.Parameters["@IsBankAcc"].Value = IsBankAccount;
                objSqlComm.Parameters["@CurrencyID"].Value = CurrencyForBank;
                objSqlComm.Parameters["@DefVATId"].Value = DefaultVAT;
                // A new account always starts with zero Debit and Credit.
                objSqlComm.Parameters["@Debit"].Value = 0;
                objSqlComm.Parameters["@Credit"].Value = 0;
                objSqlComm.Parameters["@LevelID"].Value = LevelID;
                objSqlComm.Parameters["@TransferID"].Value = TransferID;
                objSqlComm.Parameters["@SubstituteID"].Value = SubstituteID;
                objSqlComm.Parameters["@SubstituteType"].Value = SubstituteType;
                objSqlComm.Parameters["@Locked"].Value = Locked;
                objSqlComm.Parameters["@CalcTotal"].Value = IsCalculateTotal;
                objSqlComm.Parameters["@DescofTotal"].Value = DescriptionofTotal;
                objSqlComm.Parameters["@CreatedBy"].Value = UserID;
                // CreatedOn and LastChangedOn each take their own DateTime.Now reading from the
                // local clock, so they can differ by a few ticks.
                objSqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                objSqlComm.Parameters["@LastChangedBy"].Value = UserID;
                objSqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objSqlComm.Parameters["@AccountNo"].Value = AccountNo;
                objSqlComm.Parameters["@BIC"].Value = BIC;
                sqlReader = objSqlComm.ExecuteReader();
                //Access the @@Identity
                if (sqlReader.Read()) intID = Convert.ToInt32(sqlReader["ID"]);
                // SqlClient allows only one open reader per connection unless MARS is enabled, so
                // the reader is closed before the next statement runs on the same connection. If
                // no row came back, intID keeps its previous value.
                sqlReader.Close();
                // The second statement reuses the command and transaction, so the insert and this
                // lock update commit or roll back together. When SubstituteID matches no row,
                // nothing changes and the method still succeeds.
                sqltext = "UPDATE NominalAnalysis SET Locked = @Locked ";
                sqltext += "WHERE ID = @SubstituteID ";
                // The insert's parameters are cleared so the second statement carries only the two
                // values it uses. Those values are then bound again under the same names.
                objSqlComm.Parameters.Clear();
                objSqlComm.CommandText = sqltext;
                objSqlComm.Parameters.Add(new SqlParameter("@Locked", SqlDbType.VarChar));
                objSqlComm.Parameters["@Locked"].Value = Locked;
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteID", SqlDbType.Int));
                objSqlComm.Parameters["@SubstituteID"].Value = SubstituteID;
                objSqlComm.ExecuteNonQuery();
                //Commit the transaction
                MyTrans.Commit();
                // After a successful commit the connection is left open; the next data method
                // closes it before opening it again.
                objSqlComm.Dispose();
                MyTrans.Dispose();
                Cursor.Current = Cursors.Default;
                return true;

            }
            catch (SqlException sqlEx)
            {
                Cursor.Current = Cursors.Default;
                //Rollback the transaction
                if (MyTrans != null) MyTrans.Rollback();
                // Only the exception message is kept here, while some lookup methods below store
                // the full exception text.
                ErrorMsg = sqlEx.Message;
                // The reader can still be open when the failure happened after ExecuteReader but
                // before the Close above.
                if (sqlReader != null && !sqlReader.IsClosed) sqlReader.Close();
                objSqlComm.Dispose();
                if (MyTrans != null) MyTrans.Dispose();
                return false;
            }
        }

        #endregion

        #region "InsertNominalCostCentre method "
        /// <summary>
        /// Adds one NominalCCBreakdown row that ties the current intID to CostCentreID with the
        /// given Percentage. It runs without a transaction, so each call commits on its own. intID
        /// must already hold the account's ID, either from InsertData or from the ID setter. The
        /// method returns true on success, or false with ErrorMsg set on a SqlException.
        /// </summary>
        public bool InsertNominalCostCentreSplit(int CostCentreID, double Percentage)
        {
            string sqltext = "";
            Cursor.Current = Cursors.WaitCursor;
            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            sqltext = "INSERT INTO NominalCCBreakdown (NominalID, CostCentreID, ";
            sqltext += "Percentage, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
            sqltext += "VALUES (@ID, @CCID, @PERCENT, @CreatedBy, @CreatedOn, @ChangedBy, @ChangedOn)";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            try
            {
                objSqlComm.Connection.Open();
                //Add the parameters
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CCID", SqlDbType.Int));
                // The double argument is sent as a Decimal parameter. The value is stored as
                // passed, and this method does not look at the other splits of the same account.
                objSqlComm.Parameters.Add(new SqlParameter("@PERCENT", SqlDbType.Decimal));
                objSqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@ChangedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@ChangedOn", SqlDbType.DateTime));
                //Set the parameter value
                objSqlComm.Parameters["@ID"].Value = intID;
                objSqlComm.Parameters["@CCID"].Value = CostCentreID;
                objSqlComm.Parameters["@PERCENT"].Value = Percentage;

                objSqlComm.Parameters["@CreatedBy"].Value = UserID;
                objSqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
                objSqlComm.Parameters["@ChangedBy"].Value = UserID;
                objSqlComm.Parameters["@ChangedOn"].Value = DateTime.Now;
                objSqlComm.ExecuteNonQuery();
                objSqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return true;


            }
            catch (SqlException sqlEx)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = sqlEx.Message;

                objSqlComm.Dispose();
                return false;
            }
        }


        #endregion

        #region "DeleteNominalCostCentreSplit"
        /// <summary>
        /// Removes every NominalCCBreakdown row whose NominalID equals intID and returns true even
        /// when no rows matched. Together with InsertNominalCostCentreSplit this lets a caller
        /// replace an account's whole split set: delete all, then insert each. On a SqlException it
        /// returns false with ErrorMsg set.
        /// </summary>
        public bool DeleteNominalCostCentreSplit()
        {
            string sqltext = "";
            Cursor.Current = Cursors.WaitCursor;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            sqltext = "DELETE FROM NominalCCBreakdown WHERE NominalID = @ID ";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            try
            {

                objSqlComm.Connection.Open();
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters["@ID"].Value = intID;
                objSqlComm.ExecuteNonQuery();
                objSqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException sqlEx)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = sqlEx.Message;
                objSqlComm.Dispose();
                return false;
            }
        }
        #endregion

        #region "UpdateData method"
        /// <summary>
        /// Method to Update Data
        /// </summary>
        /// <returns>true or false</returns>
        public bool UpdateData()
        {
            // Writes the editable properties to the row whose ID equals ID, then copies Locked
            // onto the SubstituteID row, both in one transaction. CreatedBy and CreatedOn are left
            // untouched; only LastChangedBy and LastChangedOn change. Once the commit succeeds,
            // UpdateLevel renumbers the tree below the account. On a SqlException the transaction
            // is rolled back and false is returned before UpdateLevel is reached.
            string sqltext = "";
            Cursor.Current = Cursors.WaitCursor;
            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            //build the update sql
            sqltext = "UPDATE NominalAnalysis SET Code = @Code, Description = @Description, ";
            sqltext += "Type = @Type, AccClass = @AccClass, AccType = @AccType, ";
            sqltext += "AccHeadID = @AccHeadID, IsBankAcc = @IsBankAcc, CurrencyID = @CurrencyID, ";
            sqltext += "DefVATId = @DefVATId, LevelID = @LevelID, TransferID = @TransferID, ";
            sqltext += "SubstituteID = @SubstituteID, SubstituteType = @SubstituteType, Locked = @Locked, ";
            sqltext += "CalcTotal=@CalcTotal,DescofTotal=@DescofTotal,  LongDescription= @LongDescription, ";
            sqltext += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,AccountNo=@AccountNo,BIC=@BIC ";
            // When no row has this ID, the UPDATE affects zero rows and the method still returns
            // true, because the affected count is not inspected.
            sqltext += "WHERE ID = @ID ";

            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            SqlTransaction MyTrans = null;
            try
            {
                objSqlComm.Connection.Open();
                //Begin the transaction
                MyTrans = objSqlComm.Connection.BeginTransaction();
                objSqlComm.Transaction = MyTrans;
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@LongDescription", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccClass", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccHeadID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@IsBankAcc", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CurrencyID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@DefVATId", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LevelID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@TransferID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Locked", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CalcTotal", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@DescofTotal", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@AccountNo", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@BIC", SqlDbType.VarChar));
                //Set the parameter value
                objSqlComm.Parameters["@ID"].Value = ID;
                // As in InsertData, only Code and Description are trimmed before saving.
                objSqlComm.Parameters["@Code"].Value = AccountCode.Trim();
                objSqlComm.Parameters["@Description"].Value = AccountDescription.Trim();
                objSqlComm.Parameters["@LongDescription"].Value = Narration;
                objSqlComm.Parameters["@Type"].Value = FinalAccount;
                objSqlComm.Parameters["@AccClass"].Value = AccountClass;
                objSqlComm.Parameters["@AccType"].Value = AccountType;
                objSqlComm.Parameters["@AccHeadID"].Value = HeadAccount;
                objSqlComm.Parameters["@IsBankAcc"].Value = IsBankAccount;
                objSqlComm.Parameters["@CurrencyID"].Value = CurrencyForBank;
                objSqlComm.Parameters["@DefVATId"].Value = DefaultVAT;
                objSqlComm.Parameters["@LevelID"].Value = LevelID;
                objSqlComm.Parameters["@TransferID"].Value = TransferID;
                objSqlComm.Parameters["@SubstituteID"].Value = SubstituteID;
                objSqlComm.Parameters["@SubstituteType"].Value = SubstituteType;
                objSqlComm.Parameters["@Locked"].Value = Locked;
                objSqlComm.Parameters["@CalcTotal"].Value = IsCalculateTotal;
                objSqlComm.Parameters["@DescofTotal"].Value = DescriptionofTotal;
                objSqlComm.Parameters["@LastChangedBy"].Value = UserID;
                objSqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objSqlComm.Parameters["@AccountNo"].Value = AccountNo;
                objSqlComm.Parameters["@BIC"].Value = BIC;
                objSqlComm.ExecuteNonQuery();
                sqltext = "UPDATE NominalAnalysis SET Locked = @Locked ";
                sqltext += "WHERE ID = @SubstituteID ";
                // The first statement's parameters are cleared so the lock update carries only its
                // own two values, which are then bound again under the same names.
                objSqlComm.Parameters.Clear();
                objSqlComm.CommandText = sqltext;
                objSqlComm.Parameters.Add(new SqlParameter("@Locked", SqlDbType.VarChar));
                objSqlComm.Parameters["@Locked"].Value = Locked;
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteID", SqlDbType.Int));
                objSqlComm.Parameters["@SubstituteID"].Value = SubstituteID;
                objSqlComm.ExecuteNonQuery();
                MyTrans.Commit();
            }
            catch (SqlException sqlEx)
            {
                //Rollback the transaction
                if (MyTrans != null) MyTrans.Rollback();
                ErrorMsg = sqlEx.Message;
                objSqlComm.Dispose();
                if (MyTrans != null) MyTrans.Dispose();
                return false;
            }
            finally
            {
                // A finally block runs even after the return inside catch, so the cursor is reset
                // here on both paths.
                objSqlComm.Dispose();
                // When Open or BeginTransaction fails, MyTrans is still null.
                if (MyTrans != null) MyTrans.Dispose();
                Cursor.Current = Cursors.Default;
            }
            // UpdateLevel sits outside the try, so it runs only after a committed save. It opens
            // its own transaction, which means a failure there does not undo the saved row, and it
            // catches nothing, so its exceptions reach the caller.
            UpdateLevel();
            return true;
        }
        #endregion

        #region "UpdateLockStatusOfSubstituteCode"
        /// <summary>
        /// Sets Locked on the row whose ID equals SubstituteID inside its own transaction and then
        /// runs UpdateLevel. It returns true after both, or false with ErrorMsg set and the
        /// transaction rolled back on a SqlException.
        /// </summary>
        private bool UpdateLockStatusOfSubstituteCode()
        {
            string sqltext = "";
            Cursor.Current = Cursors.WaitCursor;
            sqltext = "UPDATE NominalAnalysis SET Locked = @Locked ";
            sqltext += "WHERE ID = @SubstituteID ";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            SqlTransaction MyTrans = null;
            try
            {
                objSqlComm.Connection.Open();
                //Begin the transaction
                MyTrans = objSqlComm.Connection.BeginTransaction();
                objSqlComm.Transaction = MyTrans;
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccClass", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@AccHeadID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@IsBankAcc", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@CurrencyID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@DefVATId", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LevelID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@TransferID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@SubstituteType", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@Locked", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objSqlComm.Parameters.Add(new SqlParameter("@AccountNo", SqlDbType.VarChar));
                objSqlComm.Parameters.Add(new SqlParameter("@BIC", SqlDbType.VarChar));
                objSqlComm.Parameters["@ID"].Value = ID;
                objSqlComm.Parameters["@Code"].Value = AccountCode.Trim();
                objSqlComm.Parameters["@Description"].Value = AccountDescription.Trim();
                objSqlComm.Parameters["@Type"].Value = FinalAccount;
                objSqlComm.Parameters["@AccClass"].Value = AccountClass;
                objSqlComm.Parameters["@AccType"].Value = AccountType;
                objSqlComm.Parameters["@AccHeadID"].Value = HeadAccount;
                objSqlComm.Parameters["@IsBankAcc"].Value = IsBankAccount;
                objSqlComm.Parameters["@CurrencyID"].Value = CurrencyForBank;
                objSqlComm.Parameters["@DefVATId"].Value = DefaultVAT;
                objSqlComm.Parameters["@LevelID"].Value = LevelID;
                objSqlComm.Parameters["@TransferID"].Value = TransferID;
                objSqlComm.Parameters["@SubstituteID"].Value = SubstituteID;
                objSqlComm.Parameters["@SubstituteType"].Value = SubstituteType;
                objSqlComm.Parameters["@Locked"].Value = Locked;
                objSqlComm.Parameters["@LastChangedBy"].Value = UserID;
                objSqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objSqlComm.Parameters["@AccountNo"].Value = AccountNo;
                objSqlComm.Parameters["@BIC"].Value = BIC;
                objSqlComm.ExecuteNonQuery();
                MyTrans.Commit();
            }
            catch (SqlException sqlEx)
            {
                if (MyTrans != null) MyTrans.Rollback();
                ErrorMsg = sqlEx.Message;
                objSqlComm.Dispose();
                if (MyTrans != null) MyTrans.Dispose();
                return false;
            }
            finally
            {
                // Runs on both paths, including after the return in the catch block, so the wait
                // cursor is reset either way.
                objSqlComm.Dispose();
                if (MyTrans != null) MyTrans.Dispose();
                Cursor.Current = Cursors.Default;
            }
            UpdateLevel();
            return true;
        }
        #endregion

        #region "DeleteData method"
        /// <summary>
        /// Method to Delete a Record
        /// </summary>
        /// <returns>true or false</returns>
        public bool DeleteData()
        {
            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            // Deletes the NominalAnalysis row for ID and then its NominalCCBreakdown rows in one
            // transaction, so both go or neither does. It returns true after the commit and false
            // with ErrorMsg on a SqlException. It makes no reference check of its own; the
            // Journal, Client, Job and Settings checks live in IsTransactionExist.
            string sqltxt = "DELETE FROM NominalAnalysis WHERE ID = @ID";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltxt;
            objSqlComm.Connection = sqlConn;
            SqlTransaction MyTran = null;
            // The parameter is bound before the try block because binding does not touch the
            // connection and cannot raise a SqlException.
            objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSqlComm.Parameters["@ID"].Value = ID;
            try
            {
                objSqlComm.Connection.Open();
                MyTran = objSqlComm.Connection.BeginTransaction();
                objSqlComm.Transaction = MyTran;
                objSqlComm.ExecuteNonQuery();
                // The second delete gets a fresh @ID parameter with the same value, so the
                // breakdown rows of the account just removed are deleted too.
                objSqlComm.Parameters.Clear();
                sqltxt = "DELETE FROM NominalCCBreakdown WHERE NominalID = @ID";
                objSqlComm.CommandText = sqltxt;
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters["@ID"].Value = ID;
                objSqlComm.ExecuteNonQuery();
                MyTran.Commit();
                Cursor.Current = Cursors.Default;
            }
            catch (SqlException sqlEx)
            {
                // Rolling back also restores the NominalAnalysis row if the breakdown delete was
                // the statement that failed.
                if (MyTran != null) MyTran.Rollback();
                Cursor.Current = Cursors.Default;
                ErrorMsg = sqlEx.Message;
                objSqlComm.Dispose();
                if (MyTran != null) MyTran.Dispose();
                return false;
            }
            finally
            {
                objSqlComm.Dispose();
                if (MyTran != null) MyTran.Dispose();
            }
            return true;
        }
        #endregion

        #region "FetchData method"
        /// <summary>
        /// Method to fetch data
        /// </summary>
        public void FetchData()
        {
            // Loads the row whose ID equals ID into the properties. If no row matches, every
            // property keeps its previous value and no error is reported. LevelID is not read from
            // the row. On a SqlException only ErrorMsg is set and the method returns normally,
            // since it has no return value.
            Cursor.Current = Cursors.WaitCursor;

            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            // Columns are read by name, so their order in the table does not matter, but each name
            // used below must exist or the reader throws IndexOutOfRangeException.
            string sqltext = "SELECT * FROM NominalAnalysis WHERE ID=@ID";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqltext;
            objSqlComm.Connection = sqlConn;
            objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSqlComm.Parameters["@ID"].Value = ID;
            try
            {
                objSqlComm.Connection.Open();
                SqlDataReader sqlReader = null;
                sqlReader = objSqlComm.ExecuteReader();
                if (sqlReader == null) return;
                // ID selects a single row, so the loop body runs once. If several rows ever
                // matched, the last one read would win.
                while (sqlReader.Read())
                {
                    // Convert.ToString turns DBNull into an empty string, so these string columns
                    // need no separate NULL test.
                    AccountCode = Convert.ToString(sqlReader["Code"]);
                    AccountClass = Convert.ToString(sqlReader["AccClass"]);
                    AccountType = Convert.ToString(sqlReader["AccType"]);
                    AccountDescription = Convert.ToString(sqlReader["Description"]);
                    FinalAccount = Convert.ToString(sqlReader["Type"]);
                    // These three are upper-cased on load; for example "yes" becomes "YES" and a
                    // lower-case BIC comes back in capitals.
                    IsBankAccount = Convert.ToString(sqlReader["IsBankAcc"]).ToUpper();
                    AccountNo = Convert.ToString(sqlReader["AccountNo"]).ToUpper();
                    BIC = Convert.ToString(sqlReader["BIC"]).ToUpper();
                    if (sqlReader["TransferID"] != System.DBNull.Value) TransferID = Convert.ToInt32(sqlReader["TransferID"]);
                    else TransferID = 0;
                    if (sqlReader["SubstituteID"] != System.DBNull.Value) SubstituteID = Convert.ToInt32(sqlReader["SubstituteID"]);
                    else SubstituteID = 0;
                    if (sqlReader["SubstituteType"] != System.DBNull.Value) SubstituteType = Convert.ToString(sqlReader["SubstituteType"]);
                    else SubstituteType = "";
                    if (sqlReader["Locked"] != System.DBNull.Value) Locked = Convert.ToString(sqlReader["Locked"]);
                    else Locked = "";
                    // DBNull.ToString() yields an empty string, so this one test covers both NULL
                    // and blank. For example, NULL gives 0 and "3" gives 3.
                    if (sqlReader["DefVATId"].ToString().Trim() != "") DefaultVAT = Convert.ToInt32(sqlReader["DefVATId"].ToString());
                    else DefaultVAT = 0;
                    // These two columns have no NULL guard. A NULL becomes "" and Convert.ToInt32
                    // then throws FormatException, which the SqlException handler below does not
                    // catch.
                    HeadAccount = Convert.ToInt32(sqlReader["AccHeadID"].ToString());
                    CurrencyForBank = Convert.ToInt32(sqlReader["CurrencyID"].ToString());
                    // A NULL CalcTotal loads as "No" rather than as an empty string.
                    if (sqlReader["CalcTotal"] != System.DBNull.Value) IsCalculateTotal = Convert.ToString(sqlReader["CalcTotal"]);
                    else IsCalculateTotal = "No";
                    if (sqlReader["DescofTotal"] != System.DBNull.Value) DescriptionofTotal = Convert.ToString(sqlReader["DescofTotal"]);
                    else DescriptionofTotal = "";
                    // A NULL LongDescription becomes an empty string through DBNull.ToString().
                    Narration = sqlReader["LongDescription"].ToString();
                }
                Cursor.Current = Cursors.Default;
                objSqlComm.Dispose();

            }
            catch (SqlException sqlEx)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = sqlEx.Message;
                objSqlComm.Dispose();
            }
        }
        #endregion

        #region "GetID method"
        /// <summary>
        /// Method to get ID
        /// calling method : None
        /// </summary>
        /// <param name="strCode"></param>
        /// <param name="boolLevelID"></param>
        /// <returns>integer(ID)</returns>
        public int GetID(string strCode, bool boolLevelID)
        {
            // Finds the row by Code and returns its ID, or its LevelID when boolLevelID is true.
            // It returns 0 when no row matches, when the column is NULL or blank, or when a
            // SqlException occurs, in which case ErrorMsg holds the full exception text. This
            // local hides the field of the same name, so the lookup never changes the instance's
            // ID.
            int intID = 0;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string sqltext = "";
            // LevelID is aliased AS ID so that the single read path below serves both queries; for
            // example, GetID("4000", true) reads the LevelID of code "4000" through the ID column.
            if (boolLevelID)
                sqltext = "SELECT LevelID as ID FROM NominalAnalysis WHERE Code = @Code";
            else
                sqltext = "SELECT ID FROM NominalAnalysis WHERE Code = @Code";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqltext;
            sqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            sqlComm.Parameters["@Code"].Value = strCode;
            sqlComm.Connection = sqlConn;
            try
            {
                sqlConn.Open();
                SqlDataReader sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {
                    if (sqlReader.Read())
                    {
                        // A NULL value reads as "" here and maps to 0, the same result as a
                        // missing row.
                        if (sqlReader["ID"].ToString().Trim() != "")
                            intID = Convert.ToInt32(sqlReader["ID"].ToString());
                        else
                            intID = 0;
                    }
                }
                sqlReader.Close();
                // Unlike most lookups here, this one closes the connection itself on success.
                sqlConn.Close();
                sqlComm.Dispose();
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.ToString();
                sqlComm.Dispose();
                return intID;
            }
            finally
            {
                sqlComm.Dispose();
            }
            return intID;
        }
        #endregion

        #region "GetDescription method"
        /// <summary>
        /// Method to get the Description
        /// calling method : None
        /// </summary>
        /// <param name="intID"></param>
        /// <param name="boolWithCode"></param>
        /// <returns>string(Description)</returns>
        public string GetDescription(int intID, bool boolWithCode)
        {
            // A missing row returns this single space, never an empty string, while a SqlException
            // returns null with the full exception text in ErrorMsg. This local hides the ID
            // field, so only the argument is used for the lookup.
            string strDesc = " ";
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string sqlText = "SELECT Code,Description FROM NominalAnalysis WHERE ID = @ID";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqlText;
            sqlComm.Connection = sqlConn;
            try
            {
                sqlComm.Connection.Open();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                SqlDataReader sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {
                    if (sqlReader.Read())
                    {
                        // With the code included, the two values are joined by four spaces; for
                        // example "4000" and "Sales" become "4000    Sales".
                        if (boolWithCode) strDesc = sqlReader["Code"].ToString() + "    "
                                                  + sqlReader["Description"].ToString();
                        else strDesc = sqlReader["Description"].ToString();
                    }
                }
                sqlReader.Close();
                sqlComm.Dispose();
                return strDesc;


            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.ToString();
                sqlComm.Dispose();
                strDesc = null;
                return strDesc;
            }
        }
        #endregion

        #region "GetNominalCode method"
        /// <summary>
        /// Method to get the the Nominal Code
        /// calling method :None
        /// </summary>
        /// <param name="intID"></param>
        /// <returns>string(Code)</returns>
        public string GetNominalCode(int intID)
        {
            // Returns the Code of the row with the given ID, a single space when no row matches,
            // or null after showing the error in a message box.
            string strCode = " ";
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string sqlText = "SELECT Code FROM NominalAnalysis WHERE ID = @ID";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqlText;
            sqlComm.Connection = sqlConn;
            try
            {
                sqlComm.Connection.Open();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                SqlDataReader sqlReader = null;
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {
                    if (sqlReader.Read())
                    {
                        strCode = sqlReader["Code"].ToString();
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // The error is shown in a modal dialog instead of being stored in ErrorMsg, so
                // this call blocks until the user closes it.
                MessageBox.Show(sqlEx.Message);
                sqlComm.Dispose();
                return null;
            }
            finally
            {
                sqlComm.Dispose();
            }
            return strCode;
        }
        #endregion

        #region "GetNominalID method"
        /// <summary>
        /// method to get the NominalID
        /// Calling method : None
        /// </summary>
        /// <param name="strValue"></param>
        /// <returns>integer(ID)</returns>
        public int GetNominalID(string strValue)
        {
            // Returns the ID for a code, 0 when no row matches and -1 on a SqlException. The -1
            // lets a caller tell a failed query from a missing code, which GetID cannot.
            int iNomId = 0;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string sqlText = "SELECT ID FROM NominalAnalysis WHERE Code = @Code";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqlText;
            sqlComm.Connection = sqlConn;
            try
            {
                sqlComm.Connection.Open();
                sqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                sqlComm.Parameters["@Code"].Value = strValue;
                SqlDataReader sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {
                    if (sqlReader.Read()) iNomId = Convert.ToInt32(sqlReader["ID"].ToString());
                }
            }
            catch (SqlException sqlEx)
            {
                ErrorMsg = sqlEx.ToString();
                iNomId = -1;
            }
            finally
            {
                sqlComm.Dispose();
            }
            return iNomId;
        }
        #endregion

        #region "GetPLorBalanceSheet method"
        /// <summary>
        /// method to get Profit and Loss or BalanceSheet Status
        /// Calling method : None
        /// </summary>
        /// <param name="strCode"></param>
        /// <param name="strType"></param>
        /// <returns>string</returns>
        public string GetPLorBalanceSheet(string strCode, string strType)
        {
            // An strType of exactly "Type" (an ordinal, case-sensitive comparison) reads the Type
            // column, and any other value, including "type" or "Class", reads AccClass. The method
            // returns an empty string when the code is not found and null after showing a message
            // box on a SqlException.
            string strValue = "";
            string sqlText = "";

            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            if (strType == "Type")
                sqlText = "SELECT Type FROM NominalAnalysis WHERE Code = @Code";
            else
                sqlText = "SELECT AccClass FROM NominalAnalysis WHERE Code = @Code";
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqlText;
            sqlComm.Connection = sqlConn;
            try
            {
                sqlComm.Connection.Open();
                sqlComm.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
                sqlComm.Parameters["@Code"].Value = strCode;
                SqlDataReader sqlReader = null;
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {

                    if (sqlReader.Read())
                    {
                        if (strType == "Type")
                        {
                            strValue = sqlReader["Type"].ToString();

                        }
                        else
                        {
                            strValue = sqlReader["AccClass"].ToString();

                        }
                    }

                }

            }
            catch (SqlException sqlEx)
            {
                MessageBox.Show(sqlEx.Message);
                sqlComm.Dispose();
                return null;
            }
            finally
            {
                sqlComm.Dispose();
            }
            return strValue;
        }
        #endregion

        #region "IsTransactionExist method"
        /// <summary>
        /// Method to Check whether Transaction exist
        /// Set the Value for ValidationMessage
        ///  Calling method : IsNominalAnalysisExists()
        /// </summary>
        /// <param name="Detail"></param>
        /// <returns>true or false</returns>
        public bool IsTransactionExist(bool Detail)
        {
            // With Detail false, this only asks whether any NominalAnalysis row has AccHeadId
            // equal to ID, meaning the account heads others, and it sets no ValidationMessage.
            // With Detail true, the checks below run in order, and the first one that matches sets
            // ValidationMessage and returns true, so the message names the first table hit.
            // Because IsNominalAnalysisExists returns false on a SqlException, a failed query
            // counts as no reference.
            if (!Detail)
            {
                // An ID of 0 or less returns false without any query. A positive ID with no child
                // rows falls through to the final return false.
                if (ID > 0)
                {
                    //Check whether the Ledger has any transaction
                    if (IsNominalAnalysisExists("NominalAnalysis", "AccHeadId", ID))
                    {
                        return true;
                    }
                }
                else
                    return false;
            }
            else
            {
                //Check whether Transactions exists
                if (IsNominalAnalysisExists("Journal", "NominalId", ID))
                {
                    // Journal is checked twice, first on NominalId and then on AnalysisId, and
                    // both hits give the same message.
                    ValidationMessage = "Transactions already exist for this Nominal Analysis Code, cannot delete";
                    return true;
                }
                
                //Check whether Transactions exists in AnalysisCode
                if (IsNominalAnalysisExists("Journal", "AnalysisId", ID))
                {
                    ValidationMessage = "Transactions already exist for this Nominal Analysis Code, cannot delete";
                    return true;
                }

                if (IsNominalAnalysisExists("Client", "NominalId", ID))
                {
                    ValidationMessage = "This Nominal Analysis Code has reference in Clients, cannot delete";
                    return true;
                }

                if (IsNominalAnalysisExists("Job", "NominalId", ID))
                {
                    ValidationMessage = "This Nominal Analysis Code has reference in Jobs, cannot delete";
                    return true;
                }

                // RecurringJournal and NominalBudComp hits reuse the transactions message, while a
                // RecurringJob hit reuses the Jobs message.
                if (IsNominalAnalysisExists("RecurringJournal", "NominalId", ID))
                {
                    ValidationMessage = "Transactions already exist for this Nominal Analysis Code, cannot delete";
                    return true;
                }

                if (IsNominalAnalysisExists("RecurringJob", "NominalId", ID))
                {
                    ValidationMessage = "This Nominal Analysis Code has reference in Jobs, cannot delete";
                    return true;
                }
                if (IsNominalAnalysisExists("NominalBudComp", "NominalId", ID))
                {
                    ValidationMessage = "Transactions already exist for this Nominal Analysis Code, cannot delete";
                    return true;
                }

                // The Settings table with an empty field name selects the special query that
                // compares both FeesLedgerCont and VATCont with ID.
                if (IsNominalAnalysisExists("Settings", "", ID))
                {
                    ValidationMessage = "This Nominal Analysis Code has reference in Settings, cannot delete";
                    return true;
                }
                
            }
            // Reached when no check matched, and also for Detail false when the account heads no
            // other row.
            return false;
        }
        #endregion

        #region "IsNominalAnalysistExists method"
        /// <summary>
        /// method to Check wh Nominal Analysist Exists
        /// Calling method : None
        /// called by method :IsTransactionExist()
        /// </summary>
        /// <param name="strTableName"></param>
        /// <param name="strFieldName"></param>
        /// <param name="intID"></param>
        /// <returns>true or false</returns>
        private bool IsNominalAnalysisExists(string strTableName, string strFieldName, int intID)
        {
            // Counts rows in strTableName whose strFieldName column equals the value bound below,
            // which is read from the ID property, and returns true when the count is above zero.
            // Table and column names are concatenated into the SQL text because SQL parameters
            // cannot name tables or columns. IsTransactionExist passes only fixed literals for
            // them.
            int intCount = 0;
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string sqlText = "";
            // Settings is matched when either of its two control columns holds the account ID. For
            // example, an ID of 25 counts the Settings rows with FeesLedgerCont = 25 or VATCont =
            // 25.
            if (strTableName == "Settings" && strFieldName.Trim() == "")
            {
                sqlText = "SELECT COUNT(*) AS CNT from Settings where (FeesLedgerCont=@FeesLedgerCont or VATCont=@VATCont) ";
            }
            else
            {
                // For example, ("Journal", "NominalId") builds "SELECT COUNT(ID) AS CNT from
                // Journal Where NominalId = @ID". COUNT(ID) counts only rows whose ID is not NULL.
                sqlText = "SELECT COUNT(ID) AS CNT from " + strTableName + " Where " + strFieldName + " = @ID";
            }
            SqlCommand sqlComm = new SqlCommand();
            sqlComm.CommandText = sqlText;
            sqlComm.Connection = sqlConn;
            if (strTableName == "Settings" && strFieldName.Trim() == "")
            {
                sqlComm.Parameters.Add(new SqlParameter("@FeesLedgerCont", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCont", SqlDbType.Int));
                sqlComm.Parameters["@FeesLedgerCont"].Value = ID;
                sqlComm.Parameters["@VATCont"].Value = ID;
            }
            else
            {
                sqlComm.Parameters.Add(new SqlParameter("@Id", SqlDbType.Int));
                sqlComm.Parameters["@Id"].Value = ID;
            }
            try
            {
                sqlComm.Connection.Open();
                SqlDataReader sqlReader = null;
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader != null)
                {
                    // A COUNT query returns exactly one row, so the loop sets intCount once.
                    while (sqlReader.Read())
                    {
                        intCount = Convert.ToInt32(sqlReader["CNT"].ToString());
                    }
                    sqlReader.Close();
                    sqlComm.Dispose();
                    if (intCount > 0)
                        return true;
                    else
                        return false;
                }
            }
            catch (SqlException sqlEx)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = sqlEx.Message;
                sqlComm.Dispose();
                // A failed query answers false, so callers read it as "no reference" and must
                // check ErrorMsg to tell the two apart.
                return false;
            }
            finally
            {
                sqlComm.Dispose();
            }
            return true;

        }
        #endregion

        #region "UpdateLevel method"
        /// <summary>
        /// method to Update the Level
        /// Calling method : RecursiveUpdateLevelID()
        /// </summary>
        public void UpdateLevel()
        {
            // Recomputes LevelID for this account and every row below it in the AccHeadID tree,
            // then writes them all in one transaction. The root keeps LevelID and each step down
            // adds one. For example, if account 10 at level 1 heads 11 and 12, and 11 heads 13,
            // the table ends as (10,1), (11,2), (12,2), (13,3) and four UPDATEs run. Nothing is
            // caught here, so errors reach the caller.
            iLevelID = LevelID;
            //Data table consists nested records from NOMINALANALYSIS
            DataTable SelectedRecords = new DataTable();
            SelectedRecords.Columns.Add("ID", System.Type.GetType("System.Int32"));
            SelectedRecords.Columns.Add("LevelID", System.Type.GetType("System.Int32"));
            // The root row goes in first with its own level, so it is rewritten too and the row
            // count is at least one.
            SelectedRecords.Rows.Add(new Object[] { ID, LevelID });
            //Get the Records
            RecursiveUpdateLevelID(SelectedRecords, ID);
            int iRecordCount = SelectedRecords.Rows.Count;
            if (iRecordCount > 0)
            {   //build the update sql
                string sqltext = "";
                sqltext = "Update NominalAnalysis set LevelID = @LevelID WHERE ID = @ID ";
                // The deepest recursive call opens the connection and leaves it open, so it is
                // closed here before Open is called.
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                SqlCommand objSqlComm = new SqlCommand();
                objSqlComm.CommandText = sqltext;
                objSqlComm.Connection = sqlConn;
                SqlTransaction MyTrans = null;
                objSqlComm.Connection.Open();
                MyTrans = objSqlComm.Connection.BeginTransaction();
                objSqlComm.Transaction = MyTrans;
                // The two parameters are created once and only their values change on each pass,
                // so every UPDATE reuses the same command inside the one transaction.
                objSqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSqlComm.Parameters.Add(new SqlParameter("@LevelID", SqlDbType.Int));
                for (int i = 0; i < iRecordCount; i++)
                {
                    objSqlComm.Parameters["@ID"].Value = Convert.ToInt32(SelectedRecords.Rows[i]["ID"]);
                    objSqlComm.Parameters["@LevelID"].Value = Convert.ToInt32(SelectedRecords.Rows[i]["LevelID"]);
                    objSqlComm.ExecuteNonQuery();
                }
                // All level changes become visible together at this commit.
                MyTrans.Commit();

            }
        }
        #endregion

        #region "RecursiveUpdateLevelID method"
        /// <summary>
        /// method to collect the nested records with their Levels
        /// Calling method : RecursiveUpdateLevelID()
        /// called by method : UpdateLevel()
        /// </summary>
        /// <param name="SelectedRecords"></param>
        /// <param name="intTempID"></param>
        public void RecursiveUpdateLevelID(DataTable SelectedRecords, int intTempID)
        {
            // Depth-first walk that reads the direct children of intTempID (rows whose AccHeadID
            // equals it), records each one at one level deeper, and then recurses into each child.
            // Child IDs are copied into dtHierarchy before recursing, because every recursive call
            // closes and reopens the shared connection, which ends this call's reader. The walk
            // stops only at rows with no children, so the AccHeadID links must form a tree; a loop
            // would recurse without end.
            string sqlTxt;
            bool bool_First = true;
            int iID = 0;
            //Close the Connection
            if (sqlConn.State != ConnectionState.Closed)
            {
                // Closing here also ends the parent call's reader, which is harmless because the
                // parent has already copied its children into its own dtHierarchy.
                sqlConn.Close();
            }
            sqlTxt = "Select ID, LevelID From NominalAnalysis WHERE AccHeadID = @AccHeadID ";
            SqlCommand objSqlComm = new SqlCommand();
            objSqlComm.CommandText = sqlTxt;
            objSqlComm.Connection = sqlConn;
            objSqlComm.Parameters.Add(new SqlParameter("@AccHeadID", SqlDbType.Int));
            objSqlComm.Parameters["@AccHeadID"].Value = intTempID;
            objSqlComm.Connection.Open();
            SqlDataReader sqlReader = null;
            sqlReader = objSqlComm.ExecuteReader();
            DataTable dtHierarchy = new DataTable();
            dtHierarchy.Columns.Add("ID", System.Type.GetType("System.Int32"));
            while (sqlReader.Read())
            {
                try
                {
                    // An ID that fails to parse is recorded as 0 and is still added to both
                    // tables.
                    iID = Convert.ToInt32(sqlReader["ID"].ToString());
                }
                catch { iID = 0; }
                if (bool_First)
                {
                    // The level is raised once per call, on the first child only, so every child
                    // of one head gets the same level. It is lowered again once the children's
                    // subtrees are walked, so each sibling subtree starts at the same level.
                    iLevelID += 1;
                    bool_First = false;
                }
                // Every child of this head is recorded at the same raised level; for example, the
                // children of a level-1 head all get 2.
                SelectedRecords.Rows.Add(new Object[] { iID, iLevelID });
                dtHierarchy.Rows.Add(new Object[] { iID });
            }

            int iCount = dtHierarchy.Rows.Count;
            // iLevelID is lowered only when this call found children, which is exactly when it was
            // raised above. Increments and decrements therefore stay paired, and a call for a leaf
            // leaves the counter unchanged.
            if (iCount > 0)
            {
                for (int i = 0; i < iCount; i++)
                {
                    iID = Convert.ToInt32(dtHierarchy.Rows[i]["ID"].ToString());
                    RecursiveUpdateLevelID(SelectedRecords, iID);
                }
                iLevelID -= 1;
            }
        }
        #endregion

    }
}
