/*
 * Keeps one work-schedule record in memory and moves it to and from a SQL Server database: the
 * WorkSchedule row itself, display codes and names joined from Client, Name, Job, JobCategory,
 * Office, Department and Staff, and the Task and WorkScheduleDtl rows that hang off it. A caller
 * assigns Connection and UserID, fills the properties, then calls InsertData, UpdateData,
 * DeleteData or FetchData; FetchGridData returns a filtered list as a DataTable, and the
 * Get...Budget methods read budget figures for a client, job or job category. The database methods
 * build a new SqlCommand in the shared sqlComm field, open the shared connection as needed and
 * close it before returning. Failure is reported by a false, null or zero result, with the
 * exception text left in ErrorMsg. Inserts, updates and deletes run inside a transaction. After an
 * update of an "Actual" schedule, the budgets are also written to the Job row and re-totalled onto
 * the Client row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    /// <summary>
    /// One instance holds both the record's values and the live command and transaction of
    /// whichever method is running, because sqlComm and sqlTran are fields rather than locals.
    /// Calls on one instance therefore have to run one after another, or they would overwrite each
    /// other's command and transaction.
    /// </summary>
    public class WorkSchedule
    {
        // instance variables

        private int intWorkSchID;
        private string strDescription;
        /// <summary>
        /// Each linked entity (client, job, category, office, partner, department, manager, lead)
        /// is held as an ID plus code, name or description text. InsertData and UpdateData write
        /// only the IDs. The text fields are filled only by FetchData from joined tables.
        /// </summary>
        private int intClientID;
        private string strClientCode;
        private string strClientName;
        private int intJobID;
        private string strJobCode;
        private string strJobName;
        private int intJobCategoryID;
        private string strJobCategoryDesc;
        /// <summary>
        /// DateTime.MinValue, which Initialize assigns, means "no date". InsertData and UpdateData
        /// send it as a database NULL. FetchData leaves the field untouched when the column is
        /// NULL.
        /// </summary>
        private DateTime dtStartDate;
        private DateTime dtFinishDate;
        private int intOfficeID;
        private string strOfficeDesc;
        private int intPartnerID;
        private string strPartnerCode;
        private string strPartnerName;
        private int intDepartmentID;
        private string strDepartmentDesc;
        private int intManagerID;
        private string strManagerCode;
        private string strManagerName;
        private int intLeadID;
        private string strLeadCode;
        private string strLeadName;
        /// <summary>
        /// Budget amounts are kept as double and sent as SQL Float parameters named BudFees and
        /// BudWIP.
        /// </summary>
        private double dblBudgetedFees;
        private double dblBudgetedWIP;
        /// <summary>
        /// Stored in the BudStaffNo column. Only FetchData reads it back, and FetchGridData does
        /// not include it.
        /// </summary>
        private int intNoOfStaff;
        /// <summary>
        /// Starts as "Draft". UpdateData compares it with the exact string "Actual" to decide
        /// whether to push the budgets onto the Job and Client tables.
        /// </summary>
        private string strDraftActual;
        /// <summary>
        /// Backing field for HeaderNarration, whose property is declared at the end of the class.
        /// It is written to and read from the HeaderNarration column.
        /// </summary>
        private string strHeaderNarr;
        /// <summary>
        /// The connection is supplied by the caller through Connection. It is null after
        /// construction, so it must be set before any database method runs. Methods open and close
        /// it but never dispose it.
        /// </summary>
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Replaced by a new SqlCommand at the start of every database method. It is shared only so
        /// that the catch blocks can dispose it.
        /// </summary>
        private SqlCommand sqlComm = null;
        /// <summary>
        /// Set by InsertData, UpdateData and DeleteData. The catch blocks test it before rolling
        /// back.
        /// </summary>
        private SqlTransaction sqlTran = null;
        /// <summary>
        /// Recorded as CreatedBy on insert and as LastChangedBy on update, and handed to UserLock
        /// by SetLock and ReleaseLock.
        /// </summary>
        private int intUserID;
        /// <summary>
        /// Holds the full exception text (ex.ToString(), including the stack trace) or a short
        /// message. No method clears it after a successful call, so callers should rely on the
        /// return value and treat this only as detail for the last failure.
        /// </summary>
        private string strErrMsg;

        // constructor

        public WorkSchedule()
        {
            // Puts every field into its empty state: IDs 0, strings "", dates at
            // DateTime.MinValue, DraftActual "Draft" and a null connection.
            Initialize();
        }

        // methods

        private void Initialize()
        {
            // A WorkScheduleID of 0 marks an unsaved record. FetchData only looks up by ID when
            // this is above 0, and InsertData replaces it with the identity value of the new row.
            this.WorkScheduleID = 0;
            this.Description = "";
            this.ClientID = 0;
            this.ClientCode = "";
            this.ClientName = "";
            this.JobID = 0;
            this.JobCode = "";
            this.JobName = "";
            this.JobCategoryID = 0;
            this.JobCategoryDesc = "";
            // Convert.ToDateTime(null) yields DateTime.MinValue. This becomes the "no date" value
            // that InsertData and UpdateData compare against, and that AddDateParameter recognises
            // by its year of 1.
            this.StartDate = Convert.ToDateTime(null);
            this.FinishDate = Convert.ToDateTime(null);
            this.OfficeID = 0;
            this.OfficeDesc = "";
            this.PartnerID = 0;
            this.PartnerCode = "";
            this.PartnerName = "";
            this.DepartmentID = 0;
            this.DepartmentDesc = "";
            this.ManagerID = 0;
            this.ManagerCode = "";
            this.ManagerName = "";
            this.LeadID = 0;
            this.LeadCode = "";
            this.LeadName = "";
            this.BudgetedFees = 0;
            this.BudgetedWIP = 0;
            this.NoOfStaff = 0;
            // The default "Draft" keeps UpdateData from touching the Job and Client budgets until
            // a caller sets "Actual".
            this.DraftActual = "Draft";
            this.HeaderNarration = "";
            // Resetting these to null means Connection has to be reassigned after construction
            // before any query can run.
            this.sqlConn = null;
            this.sqlComm = null;
            this.sqlTran = null;
            this.UserID = 0;
            this.ErrorMsg = "";

        }

        // properties

        public int WorkScheduleID
        {
            get { return this.intWorkSchID; }
            set { this.intWorkSchID = value; }
        }
        public string Description
        {
            get { return this.strDescription; }
            set { this.strDescription = value; }
        }
        public int ClientID
        {
            get { return this.intClientID; }
            set { this.intClientID = value; }
        }
        public string ClientCode
        {
            get { return this.strClientCode; }
            set { this.strClientCode = value; }
        }
        public string ClientName
        {
            get { return this.strClientName; }
            set { this.strClientName = value; }
        }
        public int JobID
        {
            get { return this.intJobID; }
            set { this.intJobID = value; }
        }
        public string JobCode
        {
            get { return this.strJobCode; }
            set { this.strJobCode = value; }
        }
        public string JobName
        {
            get { return this.strJobName; }
            set { this.strJobName = value; }
        }
        public int JobCategoryID
        {
            get { return this.intJobCategoryID; }
            set { this.intJobCategoryID = value; }
        }
        public string JobCategoryDesc
        {
            get { return this.strJobCategoryDesc; }
            set { this.strJobCategoryDesc = value; }
        }
        public DateTime StartDate
        {
            get { return this.dtStartDate; }
            set { this.dtStartDate = value; }
        }
        public DateTime FinishDate
        {
            get { return this.dtFinishDate; }
            set { this.dtFinishDate = value; }
        }
        public int OfficeID
        {
            get { return this.intOfficeID; }
            set { this.intOfficeID = value; }
        }
        public string OfficeDesc
        {
            get { return this.strOfficeDesc; }
            set { this.strOfficeDesc = value; }
        }
        public int PartnerID
        {
            get { return this.intPartnerID; }
            set { this.intPartnerID = value; }
        }
        public string PartnerCode
        {
            get { return this.strPartnerCode; }
            set { this.strPartnerCode = value; }
        }
        public string PartnerName
        {
            get { return this.strPartnerName; }
            set { this.strPartnerName = value; }
        }
        public int DepartmentID
        {
            get { return this.intDepartmentID; }
            set { this.intDepartmentID = value; }
        }
        public string DepartmentDesc
        {
            get { return this.strDepartmentDesc; }
            set { this.strDepartmentDesc = value; }
        }
        public int ManagerID
        {
            get { return this.intManagerID; }
            set { this.intManagerID = value; }
        }
        public string ManagerCode
        {
            get { return this.strManagerCode; }
            set { this.strManagerCode = value; }
        }
        public string ManagerName
        {
            get { return this.strManagerName; }
            set { this.strManagerName = value; }
        }
        public int LeadID
        {
            get { return this.intLeadID; }
            set { this.intLeadID = value; }
        }
        public string LeadCode
        {
            get { return this.strLeadCode; }
            set { this.strLeadCode = value; }
        }
        public string LeadName
        {
            get { return this.strLeadName; }
            set { this.strLeadName = value; }
        }
        public double BudgetedFees
        {
            get { return this.dblBudgetedFees; }
            set { this.dblBudgetedFees = value; }
        }
        public double BudgetedWIP
        {
            get { return this.dblBudgetedWIP; }
            set { this.dblBudgetedWIP = value; }
        }
        public int NoOfStaff
        {
            get { return this.intNoOfStaff; }
            set { this.intNoOfStaff = value; }
        }
        public string DraftActual
        {
            get { return this.strDraftActual; }
            set { this.strDraftActual = value; }
        }
        public int UserID
        {
            get { return this.intUserID; }
            set { this.intUserID = value; }
        }
        /// <summary>
        /// The caller owns this connection. Methods here open it when needed and close it when they
        /// finish, so its state after a call is normally Closed.
        /// </summary>
        public SqlConnection Connection
        {
            get { return this.sqlConn; }
            set { this.sqlConn = value; }
        }
        public string ErrorMsg
        {
            get { return this.strErrMsg; }
            set { this.strErrMsg = value; }
        }

        /// <summary>
        /// Returns true whatever the state of the object.
        /// </summary>
        private bool Validate()
        {
            return true;
        }
        /// <summary>
        /// Inserts the current values as a new WorkSchedule row in one transaction and stores the
        /// generated ID in WorkScheduleID. Returns true on success, or false with ErrorMsg set and
        /// the transaction rolled back.
        /// </summary>
        public bool InsertData()
        {
            string strSQL;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // An already open connection is closed and reopened, so the transaction always
                // begins on a freshly opened connection, whatever state the caller left it in.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                // Both the INSERT and the identity query run under this transaction. Nothing is
                // visible to other connections until Commit.
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                strSQL = "";
                // The column list and the VALUES list must stay in the same order. LeadManagerID
                // is filled from LeadID, and the Bud... columns from the budget properties.
                strSQL += "INSERT INTO WorkSchedule (ClientID, JobID, JobCategoryID, ";
                strSQL += "Description, StartDate, FinishDate, OfficeID, PartnerID, ";
                strSQL += "DepartmentID, ManagerID, LeadManagerID, BudFees, BudWIP, ";
                strSQL += "BudStaffNo, DraftActual,HeaderNarration, CreatedBy, CreatedOn) ";
                strSQL += "Values(@ClientID, @JobID, @JobCategoryID, @Description, ";
                strSQL += "@StartDate, @FinishDate, @OfficeID, @PartnerID, ";
                strSQL += "@DepartmentID, @ManagerID, @LeadManagerID, @BudFees, ";
                strSQL += "@BudWIP, @BudStaffNo, @DraftActual,@HeaderNarration, @CreatedBy, @CreatedOn) ";
                // Appended to the same batch so that ExecuteReader returns one row whose ID column
                // holds the last identity value generated on this connection.
                strSQL += "SELECT @@IDENTITY AS ID";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.ClientID;

                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.JobID;

                sqlComm.Parameters.Add(new SqlParameter("@JobCategoryID", SqlDbType.Int));
                sqlComm.Parameters["@JobCategoryID"].Value = this.JobCategoryID;

                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = this.Description;

                sqlComm.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
                // A StartDate still at DateTime.MinValue, as set by Initialize, goes to the
                // database as NULL instead of as a real date.
                if (this.StartDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@StartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@StartDate"].Value = this.StartDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@FinishDate", SqlDbType.DateTime));
                // The same MinValue-to-NULL rule applies to FinishDate.
                if (this.FinishDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@FinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@FinishDate"].Value = this.FinishDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@OfficeID", SqlDbType.Int));
                sqlComm.Parameters["@OfficeID"].Value = this.OfficeID;

                sqlComm.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
                sqlComm.Parameters["@PartnerID"].Value = this.PartnerID;

                sqlComm.Parameters.Add(new SqlParameter("@DepartmentID", SqlDbType.Int));
                sqlComm.Parameters["@DepartmentID"].Value = this.DepartmentID;

                sqlComm.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
                sqlComm.Parameters["@ManagerID"].Value = this.ManagerID;

                sqlComm.Parameters.Add(new SqlParameter("@LeadManagerID", SqlDbType.Int));
                // The property is LeadID, but the column and parameter are LeadManagerID.
                sqlComm.Parameters["@LeadManagerID"].Value = this.LeadID;

                sqlComm.Parameters.Add(new SqlParameter("@BudFees", SqlDbType.Float));
                sqlComm.Parameters["@BudFees"].Value = this.BudgetedFees;

                sqlComm.Parameters.Add(new SqlParameter("@BudWIP", SqlDbType.Float));
                sqlComm.Parameters["@BudWIP"].Value = this.BudgetedWIP;

                sqlComm.Parameters.Add(new SqlParameter("@BudStaffNo", SqlDbType.Int));
                sqlComm.Parameters["@BudStaffNo"].Value = this.NoOfStaff;

                sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                sqlComm.Parameters["@DraftActual"].Value = this.DraftActual;

                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = this.HeaderNarration;

                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                // The creating user is taken from UserID, which is 0 unless the caller sets it.
                sqlComm.Parameters["@CreatedBy"].Value = this.UserID;

                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                // DateTime.Today carries no time part, so CreatedOn records only the day of the
                // insert.
                sqlComm.Parameters["@CreatedOn"].Value = DateTime.Today;

                // The reader returns the result of the trailing SELECT. If it yields no row,
                // WorkScheduleID keeps its previous value, for example 0.
                objSQLReader = sqlComm.ExecuteReader();
                if (objSQLReader.Read())
                    this.WorkScheduleID = Convert.ToInt32(objSQLReader["ID"]);
                // The reader has to be closed before Commit, because the connection cannot commit
                // while a data reader on it is still open.
                objSQLReader.Close();
                sqlTran.Commit();
                sqlComm.Dispose();
                // The connection is closed on success, so the next method call starts from the
                // Closed state.
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception ex)
            {
                // Stores the full exception text, including the stack trace, for the caller to
                // show or log.
                strErrMsg = ex.ToString();
                // A transaction that has been committed or rolled back reports a null Connection.
                // This check therefore rolls back only while the transaction is still active, for
                // example when the INSERT itself failed.
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                // A reader left open by a failure after ExecuteReader is closed before the
                // connection is closed.
                if (objSQLReader != null && !objSQLReader.IsClosed)
                {
                    objSQLReader.Close();
                }
                if (sqlComm != null)
                    sqlComm.Dispose();
                // Close is called here even when the failure came from the connection itself.
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Pushes one job's fees and WIP budgets with their dates onto its Job row, then re-totals
        /// every job of client cid and writes those sums onto the Client row. It reuses the
        /// caller's command and its already open connection. No transaction is involved, so each
        /// statement stands on its own.
        /// </summary>
        private void UpdateFeesWIPBudget(SqlCommand objCommand, int cid, int jid, double feesbudget, DateTime feesbudgetdt, double wipbudget, DateTime wipbudgetdt)
        {
            //To Update JOb table
            string strSQL = "Update Job Set feesbudget=@feesbudget, feesbudgetDt=@feesbudgetDt, WipBudget=@WipBudget, WipBudgetDt=@WipBudgetDt Where ID=@ID";
            objCommand.CommandText = strSQL;
            // The same command object carries three statements, so the parameters from the
            // previous statement must be removed before new ones are added.
            objCommand.Parameters.Clear();


            // Each parameter is added before its value is set. AddDateParameter looks the
            // parameter up by name, so it must already be in the collection.
            objCommand.Parameters.Add("@feesbudget", SqlDbType.Decimal);
            objCommand.Parameters.Add("@wipbudget", SqlDbType.Decimal);
            objCommand.Parameters.Add("@feesbudgetdt", SqlDbType.DateTime);
            AddDateParameter(objCommand, "@feesbudgetdt", feesbudgetdt);
            objCommand.Parameters.Add("@wipbudgetdt", SqlDbType.DateTime);
            AddDateParameter(objCommand, "@wipbudgetdt", wipbudgetdt);
            objCommand.Parameters.Add("@ID", SqlDbType.Int);


            // The budgets are sent as Decimal parameters here, even though the WorkSchedule
            // methods use Float for the same amounts.
            objCommand.Parameters["@feesbudget"].Value = feesbudget;
            objCommand.Parameters["@wipbudget"].Value = wipbudget;
            objCommand.Parameters["@ID"].Value = jid;

            // Updates the row whose ID is jid. cid is used only by the client total that follows.
            objCommand.ExecuteNonQuery();

            // Sums over all jobs of the client, including the one just updated. For example, jobs
            // with fees budgets 100 and 250 give totfees = 350.
            strSQL = "Select Sum(feesbudget) as totfees, Sum(wipbudget) as totwip from Job Where Clientid=@ClientID ";

            objCommand.CommandText = strSQL;
            objCommand.Parameters.Clear();

            objCommand.Parameters.Add("@ClientID", SqlDbType.Int);
            objCommand.Parameters["@ClientID"].Value = cid;
            SqlDataReader reader = objCommand.ExecuteReader();
            double totfees = 0;
            double totwip = 0;
            // An aggregate query without GROUP BY returns exactly one row, so this loop runs once.
            // The totals come from that row, converted through their string form.
            while (reader.Read())
            {
                totfees = Convert.ToDouble(reader["totfees"].ToString());
                totwip = Convert.ToDouble(reader["totwip"].ToString());
            }
            // The reader is closed before the next ExecuteNonQuery, because the command and
            // connection cannot run another statement while a reader on them is open.
            reader.Close();

            // The Client row gets the summed totals but the dates passed in for this one job, so
            // the client's budget dates follow the job updated most recently.
            strSQL = "Update Client Set feesbudget=@feesbudget, feesbudgetDt=@feesbudgetDt, WipBudget=@WipBudget, WipBudgetDt=@WipBudgetDt Where ID=@ClientID ";
            objCommand.CommandText = strSQL;
            objCommand.Parameters.Clear();

            objCommand.Parameters.Add("@feesbudget", SqlDbType.Decimal);
            objCommand.Parameters.Add("@wipbudget", SqlDbType.Decimal);
            objCommand.Parameters.Add("@feesbudgetdt", SqlDbType.DateTime);
            AddDateParameter(objCommand, "@feesbudgetdt", feesbudgetdt);
            objCommand.Parameters.Add("@wipbudgetdt", SqlDbType.DateTime);
            AddDateParameter(objCommand, "@wipbudgetdt", wipbudgetdt);
            objCommand.Parameters.Add("@ClientID", SqlDbType.Int);


            // totfees and totwip still hold the 0 they started with if the loop did not run.
            objCommand.Parameters["@feesbudget"].Value = totfees;
            objCommand.Parameters["@wipbudget"].Value = totwip;
            objCommand.Parameters["@ClientID"].Value = cid;

            objCommand.ExecuteNonQuery();

        }

        /// <summary>
        /// Sets the value of a date parameter that must already exist on objCmd. Looking up a
        /// missing name through the collection indexer throws.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
            // A date in year 1, which covers DateTime.MinValue and so the "no date" value from
            // Initialize, is sent as DBNull. Any later date is sent unchanged.
            objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1 ? dtValue : Convert.DBNull);

        }
        /// <summary>
        /// Writes the current values over the WorkSchedule row with ID WorkScheduleID and copies
        /// ClientID, JobID and DraftActual onto the linked Task rows, both in one transaction. For
        /// an "Actual" schedule it then updates the Job and Client budgets outside that
        /// transaction. Returns true, or false with ErrorMsg set.
        /// </summary>
        public bool UpdateData()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Unlike InsertData, an already open connection is used as it is and only a closed
                // one is opened.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                string strSQL = "";
                strSQL += "UPDATE WorkSchedule SET ClientID = @ClientID, JobID = @JobID, ";
                strSQL += "JobCategoryID = @JobCategoryID, Description = @Description, ";
                strSQL += "StartDate = @StartDate, FinishDate = @FinishDate, ";
                strSQL += "OfficeID = @OfficeID, PartnerID = @PartnerID, ";
                strSQL += "DepartmentID = @DepartmentID, ManagerID = @ManagerID, ";
                strSQL += "LeadManagerID = @LeadManagerID, BudFees = @BudFees, ";
                strSQL += "BudWIP = @BudWIP, BudStaffNo = @BudStaffNo, DraftActual = @DraftActual,HeaderNarration=@HeaderNarration, ";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // If WorkScheduleID matches no row, for example 0, the UPDATE changes nothing. The
                // method still goes on and returns true, because the affected row count is not
                // checked.
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.ClientID;

                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.JobID;

                sqlComm.Parameters.Add(new SqlParameter("@JobCategoryID", SqlDbType.Int));
                sqlComm.Parameters["@JobCategoryID"].Value = this.JobCategoryID;

                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = this.Description;

                sqlComm.Parameters.Add(new SqlParameter("@StartDate", SqlDbType.DateTime));
                if (this.StartDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@StartDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@StartDate"].Value = this.StartDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@FinishDate", SqlDbType.DateTime));
                if (this.FinishDate == Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@FinishDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@FinishDate"].Value = this.FinishDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@OfficeID", SqlDbType.Int));
                sqlComm.Parameters["@OfficeID"].Value = this.OfficeID;

                sqlComm.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
                sqlComm.Parameters["@PartnerID"].Value = this.PartnerID;

                sqlComm.Parameters.Add(new SqlParameter("@DepartmentID", SqlDbType.Int));
                sqlComm.Parameters["@DepartmentID"].Value = this.DepartmentID;

                sqlComm.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
                sqlComm.Parameters["@ManagerID"].Value = this.ManagerID;

                sqlComm.Parameters.Add(new SqlParameter("@LeadManagerID", SqlDbType.Int));
                sqlComm.Parameters["@LeadManagerID"].Value = this.LeadID;

                sqlComm.Parameters.Add(new SqlParameter("@BudFees", SqlDbType.Float));
                sqlComm.Parameters["@BudFees"].Value = this.BudgetedFees;

                sqlComm.Parameters.Add(new SqlParameter("@BudWIP", SqlDbType.Float));
                sqlComm.Parameters["@BudWIP"].Value = this.BudgetedWIP;

                sqlComm.Parameters.Add(new SqlParameter("@BudStaffNo", SqlDbType.Int));
                sqlComm.Parameters["@BudStaffNo"].Value = this.NoOfStaff;

                sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                sqlComm.Parameters["@DraftActual"].Value = this.DraftActual;

                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value = this.HeaderNarration;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                sqlComm.Parameters["@LastChangedBy"].Value = this.UserID;

                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.WorkScheduleID;
                sqlComm.ExecuteNonQuery();
                // The Task statement below reuses the names @ClientID, @JobID and @DraftActual, so
                // the old parameters are cleared before being added again.
                sqlComm.Parameters.Clear();

                strSQL = "";
                // The Task rows affected are those whose PlanID equals the ID of a WorkScheduleDtl
                // row belonging to this schedule. This keeps their client, job and draft/actual
                // status in line with the header.
                strSQL += "UPDATE TASK SET ClientID = @ClientID, JobID = @JobID, ";
                strSQL += "DraftActual = @DraftActual ";
                strSQL += "WHERE PlanID IN (SELECT ID FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID)";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = this.ClientID;

                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = this.JobID;

                sqlComm.Parameters.Add(new SqlParameter("@DraftActual", SqlDbType.VarChar));
                sqlComm.Parameters["@DraftActual"].Value = this.DraftActual;

                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = this.WorkScheduleID;

                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // Both the WorkSchedule and Task updates are committed here, before the budget
                // roll-up runs. A later failure leaves them saved: after Commit the transaction's
                // Connection is null, so the catch skips Rollback.
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                //Update Fees/WIP
                SqlCommand objCommand = new SqlCommand();
                objCommand.Connection = this.Connection;
                this.Connection.Open();
                // The comparison is an exact, case-sensitive match, so "actual" or "ACTUAL" skips
                // the roll-up, just as "Draft" does.
                if (this.DraftActual == "Actual")
                    UpdateFeesWIPBudget(objCommand, this.intClientID, this.intJobID, this.BudgetedFees, this.StartDate, this.BudgetedWIP, this.StartDate);

                objCommand.Dispose();
                objCommand = null;

                this.Connection.Close();
                Cursor.Current = Cursors.Default;

                return true;
            }
            catch (Exception ex)
            {
                strErrMsg = ex.ToString();
                // Rolls back only while the transaction is still active. A failure in the
                // WorkSchedule or Task update undoes both, but a failure during the budget roll-up
                // cannot be undone here.
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                if (sqlComm != null)
                    sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Returns one DataTable row per WorkSchedule that matches the non-zero filters among
        /// ClientID, JobID and JobCategoryID on this object, plus StaffID. Each row has joined
        /// display names and a comma-separated list of assigned staff codes. Returns null after a
        /// SqlException.
        /// </summary>
        public DataTable FetchGridData(int StaffID)
        {
            string strSQL, strStaff;
            bool blnFilterFlag = false;
            SqlDataReader objSQLReader = null;
            DataTable objDataTable = null;
            Int32 intID;
            Object objStartDate, objFinishDate;
            double dblBudWIP = 0;

            Cursor.Current = Cursors.WaitCursor;
            strSQL = "Select WS.ID, WS.ClientID, WS.JobID, WS.JobCategoryID, ";
            strSQL += "WS.Description, WS.StartDate, WS.FinishDate, WS.OfficeID, ";
            strSQL += "WS.PartnerID, WS.DepartmentID, WS.ManagerID,WS.LeadManagerID, ";
            strSQL += "WS.BudFees, WS.BudWIP, WS.DraftActual,WS.HeaderNarration, CLN.Name As ClientName, ";
            strSQL += "CL.Code As ClientCode, JB.Code As JobCode, JB.Name As JobName, ";
            strSQL += "JC.Description As JobCatDesc, OC.Description As OfficeDesc, ";
            strSQL += "DP.Description As DepartmentDesc, PT.Code As PartnerCode, ";
            strSQL += "PT.Name As PartnerName, MG.Code As ManagerCode, ";
            strSQL += "MG.Name As ManagerName, LM.Code As LeadManagerCode, ";
            strSQL += "LM.Name As LeadManagerName, SC.Name As CreaterName ";
            strSQL += "From WorkSchedule WS ";
            strSQL += "LEFT OUTER JOIN Client CL ON WS.ClientID = CL.ID ";
            strSQL += "LEFT OUTER JOIN NAME CLN ON CL.NameID = CLN.ID ";
            strSQL += "LEFT OUTER JOIN Job JB ON WS.JobID = JB.ID ";
            strSQL += "LEFT OUTER JOIN JobCategory JC ON WS.JobCategoryID = JC.ID ";
            strSQL += "LEFT OUTER JOIN Office OC ON WS.OfficeID = OC.ID ";
            strSQL += "LEFT OUTER JOIN Department DP ON WS.DepartmentID = DP.ID ";
            strSQL += "LEFT OUTER JOIN Staff PT ON WS.PartnerID = PT.ID ";
            strSQL += "LEFT OUTER JOIN Staff MG ON WS.ManagerID = MG.ID ";
            strSQL += "LEFT OUTER JOIN Staff LM ON WS.LeadManagerID = LM.ID ";
            strSQL += "LEFT OUTER JOIN Staff SC ON WS.CreatedBy = SC.ID ";
            // Filters are chained with blnFilterFlag so that the first one opens a WHERE and every
            // later one adds an AND. For example, ClientID 5 and JobCategoryID 3, with JobID 0,
            // give "WHERE WS.ClientID = @ClientID AND WS.JobCategoryID = @JobCategoryID".
            if (this.ClientID > 0)
            {
                blnFilterFlag = true;
                strSQL += "WHERE WS.ClientID = @ClientID ";
            }
            if (this.JobID > 0)
            {
                if (blnFilterFlag)
                {
                    strSQL += "AND WS.JobID = @JobID ";
                }
                else
                {
                    blnFilterFlag = true;
                    strSQL += "WHERE WS.JobID = @JobID ";
                }
            }
            if (this.JobCategoryID > 0)
            {
                if (blnFilterFlag)
                {
                    strSQL += "AND WS.JobCategoryID = @JobCategoryID ";
                }
                else
                {
                    blnFilterFlag = true;
                    strSQL += "WHERE WS.JobCategoryID = @JobCategoryID ";
                }
            }
            // A staff filter keeps schedules where that staff member is the partner, the manager
            // or the lead manager. It also keeps schedules where all three IDs are 0, so
            // unassigned schedules show for every staff member.
            if (StaffID > 0)
            {
                if (blnFilterFlag)
                {
                    strSQL += "AND ((WS.PartnerID = @StaffID OR WS.ManagerID = @StaffID OR ";
                    strSQL += "WS.LeadManagerID = @StaffID) ";
                    strSQL += "OR (WS.PartnerID = 0 AND WS.ManagerID = 0 AND WS.LeadManagerID = 0)) ";
                }
                else
                {
                    blnFilterFlag = true;
                    strSQL += "WHERE ((WS.PartnerID = @StaffID OR WS.ManagerID = @StaffID OR ";
                    strSQL += "WS.LeadManagerID = @StaffID) ";
                    strSQL += "OR (WS.PartnerID = 0 AND WS.ManagerID = 0 AND WS.LeadManagerID = 0)) ";
                }
            }
            try
            {
                sqlComm = new SqlCommand();
                objDataTable = new DataTable();
                sqlComm.Connection = this.Connection;
                sqlComm.CommandText = strSQL;
                // Parameters are added under exactly the same conditions that added their
                // placeholders to the SQL text above. Changing one of these tests without the
                // other leaves an undeclared or unused parameter.
                if (this.ClientID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = this.ClientID;
                }
                if (this.JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = this.JobID;
                }
                if (this.JobCategoryID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobCategoryID", SqlDbType.Int));
                    sqlComm.Parameters["@JobCategoryID"].Value = this.JobCategoryID;
                }
                if (StaffID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                    sqlComm.Parameters["@StaffID"].Value = StaffID;
                }
                // The connection may already be open from the caller, so it is opened only when
                // closed.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                objSQLReader = sqlComm.ExecuteReader();
                // The order of these 22 columns is the positional order that Rows.Add below relies
                // on. Adding, removing or moving a column here requires the same change in that
                // call.
                objDataTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("ClientName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Description", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCatDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("StartDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("FinishDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("OfficeDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PartnerName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ManagerName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LeadManagerName", System.Type.GetType("System.String"));
                // Staff is left empty for now and filled in by the second pass after the main
                // reader has been closed.
                objDataTable.Columns.Add("Staff", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("PartnerCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DepartmentDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ManagerCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("LeadManagerCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BudFees", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("BudWIP", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("HeaderNarration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                while (objSQLReader.Read())
                {
                    // These values are reset for every row, so a NULL in one row cannot inherit
                    // the date or WIP figure of the row before.
                    dblBudWIP = 0;
                    objStartDate = null;
                    objFinishDate = null;

                    // A NULL start or finish date stays null in the object array, so the DataTable
                    // cell is left without a date instead of holding MinValue.
                    if (objSQLReader["StartDate"] != System.DBNull.Value)
                        objStartDate = Convert.ToDateTime(objSQLReader["StartDate"]);
                    if (objSQLReader["FinishDate"] != System.DBNull.Value)
                        objFinishDate = Convert.ToDateTime(objSQLReader["FinishDate"]);
                    if (objSQLReader["BudWIP"] != System.DBNull.Value)
                        dblBudWIP = Convert.ToDouble(objSQLReader["BudWIP"]);
                    
                    // Values are matched to columns by position. Text columns go through
                    // Convert.ToString, which turns DBNull into "". BudFees is converted with no
                    // DBNull check, so a NULL there raises an InvalidCastException, which the
                    // SqlException handler below does not catch.
                    objDataTable.Rows.Add(Convert.ToInt32(objSQLReader["ID"]),
                                          Convert.ToString(objSQLReader["ClientName"]),
                                          Convert.ToString(objSQLReader["JobName"]),
                                          Convert.ToString(objSQLReader["Description"]),
                                          Convert.ToString(objSQLReader["JobCatDesc"]),
                                          objStartDate,
                                          objFinishDate,
                                          Convert.ToString(objSQLReader["OfficeDesc"]),
                                          Convert.ToString(objSQLReader["PartnerName"]),
                                          Convert.ToString(objSQLReader["ManagerName"]),
                                          Convert.ToString(objSQLReader["LeadManagerName"]),
                                          "",
                                          Convert.ToString(objSQLReader["ClientCode"]),
                                          Convert.ToString(objSQLReader["JobCode"]),
                                          Convert.ToString(objSQLReader["PartnerCode"]),
                                          Convert.ToString(objSQLReader["DepartmentDesc"]),
                                          Convert.ToString(objSQLReader["ManagerCode"]),
                                          Convert.ToString(objSQLReader["LeadManagerCode"]),
                                          Convert.ToDouble(objSQLReader["BudFees"]),
                                          dblBudWIP,
                                          Convert.ToString(objSQLReader["HeaderNarration"]),
                                          Convert.ToString(objSQLReader["CreaterName"]));
                }
                // The main reader must be closed before the per-row queries, because the same
                // command and connection are reused for them.
                objSQLReader.Close();
                // This issues one extra query per listed schedule to collect its distinct staff
                // codes from WorkScheduleDtl.
                foreach (DataRow dr in objDataTable.Rows)
                {
                    intID = Convert.ToInt32(dr["ID"]);
                    // DISTINCT lists a staff member once, even if they appear on several detail
                    // lines of the same schedule.
                    strSQL = "SELECT Distinct S.Code FROM WorkScheduleDtl W ";
                    strSQL += "LEFT OUTER JOIN Staff S ON W.StaffID = S.ID ";
                    strSQL += "WHERE W.WorkScheduleID = @WorkScheduleID ";
                    sqlComm.Parameters.Clear();
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                    sqlComm.Parameters["@WorkScheduleID"].Value = intID;
                    objSQLReader = sqlComm.ExecuteReader();
                    strStaff = "";
                    while (objSQLReader.Read())
                    {
                        // A comma is added only once something is already in the list. For
                        // example, codes "AB" and "CD" give "AB,CD". A detail row with no matching
                        // Staff row yields "", which adds nothing and does not cause a stray
                        // comma.
                        if (strStaff.Trim() != "")
                        {
                            strStaff += ",";
                        }
                        strStaff += Convert.ToString(objSQLReader["Code"]);
                    }
                    // Writing into dr changes the row already in objDataTable. The table's rows
                    // are modified, not added to, so the foreach enumeration stays valid.
                    dr["Staff"] = strStaff;
                    objSQLReader.Close();
                }
                // On success the command is disposed and the connection closed before the filled
                // table is returned.
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches this handler. Any other exception passes to the caller
                // with the connection left open.
                this.ErrorMsg = ex.ToString();
                if (objSQLReader != null)
                    objSQLReader.Close();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Loads one WorkSchedule row, with joined codes and names, into this object's properties.
        /// It looks the row up by WorkScheduleID when that is above 0, otherwise by ClientID and
        /// JobID when both are above 0. Returns true when a row was found, or false with ErrorMsg
        /// set.
        /// </summary>
        public bool FetchData()
        {
            string strSQL;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                strSQL = "Select WS.ID, WS.ClientID, WS.JobID, WS.JobCategoryID, ";
                strSQL += "WS.Description, WS.StartDate, WS.FinishDate, WS.OfficeID, ";
                strSQL += "WS.PartnerID, WS.DepartmentID, WS.ManagerID,WS.LeadManagerID, ";
                strSQL += "WS.BudFees, WS.BudWIP, WS.DraftActual,WS.HeaderNarration, CLN.Name As ClientName, ";
                strSQL += "CL.Code As ClientCode, JB.Code As JobCode, JB.Name As JobName, ";
                strSQL += "JC.Description As JobCatDesc, OC.Description As OfficeDesc, ";
                strSQL += "DP.Description As DepartmentDesc, PT.Code As PartnerCode, ";
                strSQL += "PT.Name As PartnerName, MG.Code As ManagerCode, ";
                strSQL += "MG.Name As ManagerName, LM.Code As LeadManagerCode, ";
                strSQL += "LM.Name As LeadManagerName, WS.BudStaffNo ";
                strSQL += "From WorkSchedule WS ";
                strSQL += "LEFT OUTER JOIN Client CL ON WS.ClientID = CL.ID ";
                strSQL += "LEFT OUTER JOIN NAME CLN ON CL.NameID = CLN.ID ";
                strSQL += "LEFT OUTER JOIN Job JB ON WS.JobID = JB.ID ";
                strSQL += "LEFT OUTER JOIN JobCategory JC ON WS.JobCategoryID = JC.ID ";
                strSQL += "LEFT OUTER JOIN Office OC ON WS.OfficeID = OC.ID ";
                strSQL += "LEFT OUTER JOIN Department DP ON WS.DepartmentID = DP.ID ";
                strSQL += "LEFT OUTER JOIN Staff PT ON WS.PartnerID = PT.ID ";
                strSQL += "LEFT OUTER JOIN Staff MG ON WS.ManagerID = MG.ID ";
                strSQL += "LEFT OUTER JOIN Staff LM ON WS.LeadManagerID = LM.ID ";
                // WorkScheduleID takes precedence. If it is 0, both ClientID and JobID must be
                // above 0 for the client/job lookup to apply.
                if (this.WorkScheduleID > 0)
                {
                    strSQL += "WHERE WS.ID = @ID";
                }
                else if (this.ClientID > 0 && this.JobID > 0)
                {
                    strSQL += "WHERE WS.ClientID = @CLIENTID AND WS.JOBID = @JOBID";
                }
                // When neither lookup applies, no WHERE clause is added. The query then reads the
                // whole table, and the first row the server returns is loaded.
                sqlComm.CommandText = strSQL;
                if (this.WorkScheduleID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = this.WorkScheduleID;
                }
                else if (this.ClientID > 0 && this.JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    sqlComm.Parameters["@CLIENTID"].Value = this.ClientID;
                    sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    sqlComm.Parameters["@JOBID"].Value = this.JobID;
                }
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                objSQLReader = sqlComm.ExecuteReader();
                // Only the first row is read. A client/job pair with several schedules loads
                // whichever row comes first.
                if (objSQLReader.Read())
                {
                    this.WorkScheduleID = Convert.ToInt32(objSQLReader["ID"]);
                    this.Description = Convert.ToString(objSQLReader["Description"]);
                    this.ClientID = Convert.ToInt32(objSQLReader["ClientID"]);
                    this.ClientCode = Convert.ToString(objSQLReader["ClientCode"]);
                    this.ClientName = Convert.ToString(objSQLReader["ClientName"]);
                    this.JobID = Convert.ToInt32(objSQLReader["JobID"]);
                    this.JobCode = Convert.ToString(objSQLReader["JobCode"]);
                    this.JobName = Convert.ToString(objSQLReader["JobName"]);
                    this.JobCategoryID = Convert.ToInt32(objSQLReader["JobCategoryID"]);
                    this.JobCategoryDesc = Convert.ToString(objSQLReader["JobCatDesc"]);
                    // A NULL date leaves the property at its previous value, not at MinValue.
                    // Reusing an object for another record can therefore carry an old date over
                    // unless Initialize-style values are restored first.
                    if (objSQLReader["StartDate"] != System.DBNull.Value)
                    {
                        this.StartDate = Convert.ToDateTime(objSQLReader["StartDate"]);
                    }
                    if (objSQLReader["FinishDate"] != System.DBNull.Value)
                    {
                        this.FinishDate = Convert.ToDateTime(objSQLReader["FinishDate"]);
                    }
                    this.OfficeID = Convert.ToInt32(objSQLReader["OfficeID"]);
                    this.OfficeDesc = Convert.ToString(objSQLReader["OfficeDesc"]);
                    this.PartnerID = Convert.ToInt32(objSQLReader["PartnerID"]);
                    this.PartnerCode = Convert.ToString(objSQLReader["PartnerCode"]);
                    this.PartnerName = Convert.ToString(objSQLReader["PartnerName"]);
                    this.DepartmentID = Convert.ToInt32(objSQLReader["DepartmentID"]);
                    this.DepartmentDesc = Convert.ToString(objSQLReader["DepartmentDesc"]);
                    this.ManagerID = Convert.ToInt32(objSQLReader["ManagerID"]);
                    this.ManagerCode = Convert.ToString(objSQLReader["ManagerCode"]);
                    this.ManagerName = Convert.ToString(objSQLReader["ManagerName"]);
                    this.LeadID = Convert.ToInt32(objSQLReader["LeadManagerID"]);
                    this.LeadCode = Convert.ToString(objSQLReader["LeadManagerCode"]);
                    this.LeadName = Convert.ToString(objSQLReader["LeadManagerName"]);
                    // BudWIP is checked for DBNull, but BudFees, BudStaffNo and the ID columns are
                    // converted directly. A NULL in any of those throws an InvalidCastException,
                    // which the SqlException handler does not catch.
                    this.BudgetedFees = Convert.ToDouble(objSQLReader["BudFees"]);
                    if (objSQLReader["BudWIP"] != System.DBNull.Value)
                        this.BudgetedWIP = Convert.ToDouble(objSQLReader["BudWIP"]);
                    this.NoOfStaff = Convert.ToInt32(objSQLReader["BudStaffNo"]);
                    this.DraftActual = Convert.ToString(objSQLReader["DraftActual"]);
                    this.HeaderNarration = Convert.ToString(objSQLReader["HeaderNarration"]);
                    // The reader is closed before the connection, on both the found and not-found
                    // paths.
                    objSQLReader.Close();
                    sqlComm.Dispose();
                    this.Connection.Close();
                    Cursor.Current = Cursors.Default;
                    return true;
                }
                objSQLReader.Close();
                sqlComm.Dispose();
                this.Connection.Close();
                // The not-found case returns false with this fixed message, so callers can tell it
                // apart from a SqlException text.
                this.ErrorMsg = "No Record Found";
                Cursor.Current = Cursors.Default;
                return false;
            }
            catch (SqlException ex)
            {
                // If the failure came from ExecuteReader, no reader is open. Only the command and
                // connection need closing.
                this.ErrorMsg = ex.ToString();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
            }
        }
        /// <summary>
        /// Deletes the schedule with ID WorkScheduleID together with its detail rows and their
        /// linked Task rows, in one transaction. Returns true, or false with the transaction rolled
        /// back and ErrorMsg set.
        /// </summary>
        public bool DeleteData()
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                // All three DELETE statements share this transaction, so either all of them take
                // effect or none do.
                sqlTran = sqlConn.BeginTransaction();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                // Tasks are deleted first because this subquery finds them through
                // WorkScheduleDtl. Once the detail rows are gone, their Task rows could no longer
                // be located.
                string strSQL = "DELETE FROM TASK WHERE PlanID IN (SELECT ID FROM WorkScheduleDtl ";
                strSQL += "WHERE WorkScheduleID = @WorkScheduleID) ";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = this.WorkScheduleID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // Detail rows are removed before the header row they reference.
                strSQL = "DELETE FROM WorkScheduleDtl WHERE WorkScheduleID = @WorkScheduleID";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@WorkScheduleID", SqlDbType.Int));
                sqlComm.Parameters["@WorkScheduleID"].Value = this.WorkScheduleID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // If WorkScheduleID is 0 or matches nothing, all three statements affect no rows
                // and the method still returns true.
                strSQL = "DELETE FROM WorkSchedule WHERE ID = @ID";
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = this.WorkScheduleID;
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();

                // Commit is reached only if all three statements succeeded.
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException ex)
            {
                // The rollback runs only while the transaction still has its connection, that is,
                // before Commit.
                if (sqlTran != null && sqlTran.Connection != null)
                    sqlTran.Rollback();
                this.ErrorMsg = ex.ToString(); ;
                sqlComm.Dispose();
                this.Connection.Close();
                Cursor.Current = Cursors.Default;
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Returns a fees budget from WorkSchedule: the BudFees of the first schedule for JobID
        /// when JobID is above 0, otherwise the sum of BudFees over all schedules of ClientID.
        /// Returns 0 when both IDs are 0 or below, when nothing matches, or after a failure, which
        /// also sets ErrorMsg.
        /// </summary>
        public double GetFeesBudget(int ClientID, int JobID)
        {
            string strSQL = "";
            double dblFeesBudget = 0;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // This returns before any command is created or the connection touched. The wait
                // cursor set above is left in place.
                if (ClientID <= 0 && JobID <= 0)
                {
                    return dblFeesBudget;
                }
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                // An open connection is closed and reopened before the query, just as in
                // InsertData.
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                this.Connection.Open();
                // JobID takes precedence over ClientID. For example, ClientID 7 with JobID 12
                // reads only job 12's schedule.
                if (JobID > 0)
                {
                    // Without an aggregate this returns one row per schedule of the job. Only the
                    // first row read below is used.
                    strSQL = "SELECT BudFees FROM WorkSchedule WHERE JobID = @JobID ";
                }
                else if (ClientID > 0)
                {
                    // SUM over no matching rows returns NULL, which the DBNull check below turns
                    // into 0.
                    strSQL = "SELECT Sum(BudFees) BudFees FROM WorkSchedule WHERE ClientId = @ClientID ";
                }
                sqlComm.CommandText = strSQL;
                if (JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = JobID;
                }
                else if (ClientID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                }
                objSQLReader = sqlComm.ExecuteReader();
                if (objSQLReader.Read())
                {
                    if (objSQLReader["BudFees"] != System.DBNull.Value)
                    {
                        dblFeesBudget = Convert.ToDouble(objSQLReader["BudFees"]);
                    }
                }
                objSQLReader.Close();
                // Closes the connection directly through the field, which refers to the same
                // object as Connection.
                sqlConn.Close();
                sqlComm.Dispose();
                return dblFeesBudget;
            }
            catch (Exception ex)
            {
                // A reader opened before the failure is closed first, then the connection if it is
                // still open.
                if (objSQLReader != null)
                    objSQLReader.Close();
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sqlComm.Dispose();
                this.ErrorMsg = ex.ToString();
                // Failure returns 0, the same as "no budget", so callers can tell the two apart
                // only through ErrorMsg.
                return dblFeesBudget;
            }
        }
        /// <summary>
        /// Like GetFeesBudget, except that the fallback filter is JobCategoryID, passed as
        /// JobTypeID, instead of ClientID. Neither branch sums, so the BudFees of the first
        /// matching schedule is returned, or 0.
        /// </summary>
        public double GetJobFeesBudget(int JobTypeID, int JobID)
        {
            string strSQL = "";
            double dblFeesBudget = 0;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Both IDs at 0 or below return 0 at once, with no database access.
                if (JobTypeID <= 0 && JobID <= 0)
                {
                    return dblFeesBudget;
                }
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                this.Connection.Open();
                // JobID takes precedence over JobTypeID, as in the other budget getters.
                if (JobID > 0)
                {
                    strSQL = "SELECT BudFees FROM WorkSchedule WHERE JobId = @JobID ";
                }
                else if (JobTypeID > 0)
                {
                    // No SUM is applied here, so for a category with several schedules only the
                    // first row's BudFees is returned.
                    strSQL = "SELECT BudFees FROM WorkSchedule WHERE JobCategoryID = @JobTypeID ";
                }
                sqlComm.CommandText = strSQL;
                if (JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = JobID;
                }
                else if (JobTypeID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobTypeID", SqlDbType.Int));
                    sqlComm.Parameters["@JobTypeID"].Value = JobTypeID;
                }
                objSQLReader = sqlComm.ExecuteReader();
                if (objSQLReader.Read())
                {
                    if (objSQLReader["BudFees"] != System.DBNull.Value)
                    {
                        dblFeesBudget = Convert.ToDouble(objSQLReader["BudFees"]);
                    }
                }
                objSQLReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                return dblFeesBudget;
            }
            catch (Exception ex)
            {
                if (objSQLReader != null)
                    objSQLReader.Close();
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sqlComm.Dispose();
                this.ErrorMsg = ex.ToString();
                return dblFeesBudget;
            }
        }
        /// <summary>
        /// Mirrors GetFeesBudget for BudWIP: the first schedule's value for JobID, otherwise the
        /// sum over all schedules of ClientID, and 0 for no match, non-positive IDs or failure.
        /// </summary>
        public double GetWIPBudget(int ClientID, int JobID)
        {
            string strSQL = "";
            double dblWIPBudget = 0;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (ClientID <= 0 && JobID <= 0)
                {
                    return dblWIPBudget;
                }
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                this.Connection.Open();
                if (JobID > 0)
                {
                    strSQL = "SELECT BudWIP FROM WorkSchedule WHERE JobID = @JobID ";
                }
                else if (ClientID > 0)
                {
                    // A NULL sum, when the client has no schedules, becomes 0 through the DBNull
                    // check below.
                    strSQL = "SELECT Sum(BudWIP) BudWIP FROM WorkSchedule WHERE ClientId = @ClientID ";
                }
                sqlComm.CommandText = strSQL;
                if (JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = JobID;
                }
                else if (ClientID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters["@ClientID"].Value = ClientID;
                }
                objSQLReader = sqlComm.ExecuteReader();
                if (objSQLReader.Read())
                {
                    if (objSQLReader["BudWIP"] != System.DBNull.Value)
                    {
                        dblWIPBudget = Convert.ToDouble(objSQLReader["BudWIP"]);
                    }
                }
                objSQLReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                return dblWIPBudget;
            }
            catch (Exception ex)
            {
                if (objSQLReader != null)
                    objSQLReader.Close();
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sqlComm.Dispose();
                this.ErrorMsg = ex.ToString();
                return dblWIPBudget;
            }
        }
        /// <summary>
        /// Mirrors GetJobFeesBudget for BudWIP: the first matching schedule by JobID, otherwise by
        /// JobCategoryID (JobTypeID), with no summing.
        /// </summary>
        public double GetJobWIPBudget(int JobTypeID, int JobID)
        {
            string strSQL = "";
            double dblWIPBudget = 0;
            SqlDataReader objSQLReader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (JobTypeID <= 0 && JobID <= 0)
                {
                    return dblWIPBudget;
                }
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                this.Connection.Open();
                if (JobID > 0)
                {
                    strSQL = "SELECT BudWIP FROM WorkSchedule WHERE JobID = @JobID ";
                }
                else if (JobTypeID > 0)
                {
                    strSQL = "SELECT BudWIP FROM WorkSchedule WHERE JobCategoryID = @JobTypeID ";
                }
                sqlComm.CommandText = strSQL;
                if (JobID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    sqlComm.Parameters["@JobID"].Value = JobID;
                }
                else if (JobTypeID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@JobTypeID", SqlDbType.Int));
                    sqlComm.Parameters["@JobTypeID"].Value = JobTypeID;
                }
                objSQLReader = sqlComm.ExecuteReader();
                if (objSQLReader.Read())
                {
                    if (objSQLReader["BudWIP"] != System.DBNull.Value)
                    {
                        dblWIPBudget = Convert.ToDouble(objSQLReader["BudWIP"]);
                    }
                }
                objSQLReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                return dblWIPBudget;
            }
            catch (Exception ex)
            {
                if (objSQLReader != null)
                    objSQLReader.Close();
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sqlComm.Dispose();
                this.ErrorMsg = ex.ToString();
                return dblWIPBudget;
            }
        }
        /// <summary>
        /// Asks UserLock to record a lock for this user on this schedule, under the code "WS" plus
        /// WorkScheduleID. Returns UserLock's result. An exception gives false with its text in
        /// ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnReturn;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;
                // "WS" together with WorkScheduleID identifies the locked item. ReleaseLock must
                // pass the same pair to release it.
                objLock.LockCode = "WS";
                objLock.LockUNO = this.WorkScheduleID;
                blnReturn = objLock.Insertlock();
                if (!blnReturn)
                {
                    // Appends "Work Schedule" to the lock's own message, so the text shown names
                    // the kind of record that could not be locked.
                    this.ErrorMsg = objLock.ErrorMsg + "Work Schedule";
                }

                return blnReturn;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Releases the lock taken by SetLock, using the same "WS" code, UserID and WorkScheduleID.
        /// A false result from UserLock is returned without copying its message into ErrorMsg.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnReturn;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;
                objLock.LockCode = "WS";
                objLock.LockUNO = this.WorkScheduleID;
                blnReturn = objLock.Releaselock();
                return blnReturn;
            }
            catch (Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }
        /// <summary>
        /// Narrative text for the schedule header. It is written by InsertData and UpdateData, and
        /// read back by FetchData and FetchGridData.
        /// </summary>
        public string HeaderNarration
        {
            get { return this.strHeaderNarr; }
            set { this.strHeaderNarr = value; }
        }

    }
}
