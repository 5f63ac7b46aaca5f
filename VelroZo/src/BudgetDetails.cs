/*
 * Builds and saves a budget grid held in a caller-supplied DataTable, one row per client, job,
 * staff member, office or department. The public FetchBudgetData first asks IsBudgetDetailsExist
 * whether rows are already stored for BudgetID. It then has FillBudgetDetails load either those
 * stored rows or last year's transaction totals into the shared dsBudgetDetails. Next it queries
 * the entities to list, and for each one the private FetchBudgetData overload turns the matching
 * dsBudgetDetails rows into a 27-slot amounts array. SaveBudgetData writes the grid back by
 * deleting and re-inserting budgetdetails rows inside one transaction. Connection must be set
 * before any call, and each method closes it before reopening it.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    /// <summary>
    /// Keeps the budget settings in properties, and the connection, command and transaction in
    /// fields that the data methods reuse in turn.
    /// </summary>
    public class BudgetDetails
    {
        /*Instance Variables*/
        private int intCCID = 0;
        private int intCompYearID;
        private int intNominalID;
        private int intBudgetID=0;
        private int intPeriodID;
        private DateTime dtPracticeStartDate;
        private DateTime dtPracticeEndDate;
        private bool boolIsYearToDate;
        private double dblTotalBudget;
        private SqlConnection sqlConn;
        private SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        private int intUserID;
        private string strErrMsg;
        private string strBudgetDescription;
        private string strBudgetType;
        private string strBudgetPeriod;
        private string strBudgetAnalysis;
        private string strBudgetBy;
        private int intAnalysisByID=0;
        /// <summary>
        /// Cache filled by FillBudgetDetails and read by the private FetchBudgetData; it must be
        /// filled before that overload runs, since it reads Tables[0].
        /// </summary>
        private DataSet dsBudgetDetails = null;

        /*Constructor*/
        public BudgetDetails()
        {
            // Sets fields to zero, false, null or empty strings; BudgetID and the practice dates
            // are not reset here, so the dates stay at DateTime.MinValue until set.
            Initialize();
        }

        /*Properties*/
        public bool YearToDate
        {
            // Set by the private FetchBudgetData when it loads a yearly budget from transactions;
            // SaveBudgetData recomputes it from BudgetPeriod before saving.
            get { return boolIsYearToDate; }
            set { boolIsYearToDate = value; }
        }

        public int CostCentreID 
        { 
            get { return intCCID; }
            set { intCCID = value; }
        }

        /// <summary>
        /// Key of the stored budget: IsBudgetDetailsExist counts rows for it, FillBudgetDetails
        /// loads them and SaveBudgetData replaces them.
        /// </summary>
        public int BudgetID
        { 
            get { return intBudgetID; }
            set { intBudgetID = value; }
        }

        public int AnalysisByID
        {
            get { return intAnalysisByID; }
            set { intAnalysisByID = value; }
        }

        public int PeriodID
        {
            get { return intPeriodID; }
            set { intPeriodID = value; }
        }

        public int CompYearID
        {
            get { return intCompYearID; }
            set { intCompYearID = value; }
        }

        /// <summary>
        /// With PracticeEndDate, bounds the WIP transaction dates; FillBudgetDetails moves both
        /// back one year unless asked for the current year.
        /// </summary>
        public DateTime PracticeStartDate
        {
            get { return dtPracticeStartDate; }
            set { dtPracticeStartDate = value; }
        }

        public DateTime PracticeEndDate
        {
            get { return dtPracticeEndDate; }
            set { dtPracticeEndDate = value; }
        }

        /// <summary>
        /// Filled from the first stored row that matches an entity, then written unchanged into
        /// every inserted row by SaveBudgetData.
        /// </summary>
        public double TotalBudget 
        {
            get { return dblTotalBudget; }
            set { dblTotalBudget = value; }
        }

        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

        /// <summary>
        /// Must be set before any data method runs; the methods open and close it themselves and
        /// never dispose of it.
        /// </summary>
        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }

        /// <summary>
        /// Holds the message of the last SqlException caught; callers read it after a false return
        /// or an incomplete grid.
        /// </summary>
        public string ErrorMsg 
        { 
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        public string BudgetDescription 
        {
            get { return strBudgetDescription; }
            set { strBudgetDescription = value; }
        }

        public string BudgetType
        {
            get { return strBudgetType; }
            set { strBudgetType = value; }
        }

        public string BudgetPeriod
        {
            get { return strBudgetPeriod; }
            set { strBudgetPeriod = value; }
        }

        /// <summary>
        /// Names the grouping used to filter the entity list: "Partner", "Manager", "Lead Staff",
        /// "Office" or "Department".
        /// </summary>
        public string BudgetAnalysis 
        {
            get { return strBudgetAnalysis; }
            set { strBudgetAnalysis = value; }
        }

        /// <summary>
        /// "Client" or "Job" lists clients or jobs; any other value lists the analysis entities
        /// themselves.
        /// </summary>
        public string BudgetBy
        {
            get { return strBudgetBy; }
            set { strBudgetBy = value; }
        }

        /*Methods*/
        private void Initialize()
        {
            // intNominalID is given a value here and nowhere else in the class.
            intNominalID = 0;
            intPeriodID = 0;
            intCompYearID = 0;
            intCCID = 0;
            boolIsYearToDate = false;
            dblTotalBudget = 0;
            sqlConn = null;
            sqlComm = null;
            sqlTran = null;
            UserID = 0;
            ErrorMsg = "";
            strBudgetDescription = "";
            strBudgetType = "";
            strBudgetPeriod = "";
            strBudgetAnalysis = "";
            strBudgetBy = "";
            intAnalysisByID = 0;
        }

        /// <summary>
        /// Steps must run in this order: the existence check decides which source FillBudgetDetails
        /// loads, and the per-entity lookup needs that data in dsBudgetDetails. Passing false for
        /// currentYear means that, with no stored rows, the grid is seeded from the previous year's
        /// transactions.
        /// </summary>
        public void FetchBudgetData(DataTable dtblBudget)
        {
            bool boolBudgetDetailsExist = IsBudgetDetailsExist();
            FillBudgetDetails(boolBudgetDetailsExist,false);

            // FillBudgetDetails normally closes the connection, but this makes sure it is closed
            // before the Open further down.
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            // Clearing first lets repeated calls replace the grid rather than add to it.
            dtblBudget.Rows.Clear();
            string strSQL = "";
            if (BudgetBy == "Client")
            {
                strSQL = "SELECT CL.ID, CL.Code, N.Name ";
                strSQL += "from Client CL ";
                strSQL += "Inner Join Name N on CL.NameID=N.ID ";

                // Only clients or prospects with a non-blank code, and not suspended or closed,
                // get a budget line. The analysis filter that follows depends on the trailing
                // "and"; with AnalysisByID 0 (all items) "1 = 1" completes it instead.
                strSQL += "where CL.clienttype in ('Client','Prospect') and (CL.Code<>'' and CL.Code is not null) and ";
                // Suspended or closed clients are left out through a subquery on ClientStatus
                // descriptions.
                strSQL += " (CL.StatusID not in (Select ID from ClientStatus where Description in ('Suspend','Suspend (Override)','Closed'))) and "; 
                // The same pattern is used in both the Client and Job branches: the analysis
                // filter ends the WHERE clause and refers to @ID, which is bound below only when
                // AnalysisByID is positive.
                if (AnalysisByID <= 0) strSQL += "1 = 1 ";
                else if(BudgetAnalysis == "Partner") strSQL += "CL.PartnerID=@ID ";
                else if(BudgetAnalysis == "Manager") strSQL += "CL.ManagerID=@ID ";
                else if(BudgetAnalysis == "Lead Staff") strSQL += "CL.LeadStaffID=@ID ";
                else if(BudgetAnalysis == "Office") strSQL += "CL.OfficeID=@ID ";
                else if(BudgetAnalysis == "Department") strSQL += "CL.DeptID=@ID ";
                strSQL += "Order by CL.Code ";
            }
            else if (BudgetBy == "Job")
            {
                // Joins each client to its jobs, so a client with several jobs gives one row per
                // job; the job columns are aliased so the reader can fetch them by JobID, JobCode
                // and JobName.
                strSQL = "SELECT CL.ID, CL.Code, N.Name,Job.ID as JobID,Job.Code as Jobcode,Job.Name as JobName ";
                strSQL += "from Client CL ";
                strSQL += "Inner Join Name N on CL.NameID=N.ID ";
                strSQL += "Inner Join Job on CL.ID=Job.clientID ";
                strSQL += "where ";
                // Here only the job's status is checked, against JobStatus, and the analysis
                // filter uses the job's own partner, manager, lead staff, office or department.
                strSQL += " (Job.StatusID not in (Select ID from JobStatus where Description in ('Suspend','Suspend (Override)','Closed'))) and ";
                if (AnalysisByID <= 0) strSQL += "1 = 1 ";
                else if (BudgetAnalysis == "Partner") strSQL += "Job.PartnerID=@ID ";
                else if (BudgetAnalysis == "Manager") strSQL += "Job.ManagerID=@ID ";
                else if (BudgetAnalysis == "Lead Staff") strSQL += "Job.LeadStaffID=@ID ";
                else if (BudgetAnalysis == "Office") strSQL += "Job.OfficeID=@ID ";
                else if (BudgetAnalysis == "Department") strSQL += "Job.DeptID=@ID ";
            }
            else
            {
                // This branch lists the analysis entities themselves; each query returns ID, Code
                // and Name so the reader loop below works the same for every branch.
                if (BudgetAnalysis == "Partner")
                {
                    strSQL = "SELECT ID, Code, Name from Staff where StaffType='Partner' ";
                    if (AnalysisByID > 0) strSQL += "and ID=@ID ";
                    strSQL += "Order by Code ";
                }
                else if (BudgetAnalysis == "Manager")
                {
                    // The Manager list also takes in partners.
                    strSQL = "SELECT ID, Code, Name from Staff where StaffType in ('Partner','Manager') ";
                    if (AnalysisByID > 0) strSQL += "and ID=@ID ";
                    strSQL += "Order by Code ";

                }
                else if (BudgetAnalysis == "Lead Staff")
                {
                    strSQL = "SELECT ID, Code, Name from Staff ";
                    if(AnalysisByID > 0) strSQL += "where ID=@ID ";
                    strSQL += "Order by Code ";
                
                }
                else if (BudgetAnalysis == "Office")
                {
                    // Offices and departments have no name, so a constant string is returned in
                    // the Name column and Description serves as Code.
                    strSQL = "SELECT ID, Description as Code,'''' as Name from Office ";
                    if (AnalysisByID > 0) strSQL += "where ID=@ID ";
                    strSQL += "Order by Description ";
                }
                else if (BudgetAnalysis == "Department")
                {
                    strSQL = "SELECT ID, Description as Code,'''' as Name from Department ";
                    if (AnalysisByID > 0) strSQL += "where ID=@ID ";
                    strSQL += "Order by Description ";
                }
            }
            sqlComm = new SqlCommand(strSQL, sqlConn);
            // The parameter is added only when AnalysisByID is positive, the same condition under
            // which each query text contains @ID.
            if (AnalysisByID > 0)
            {
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = AnalysisByID;

            }
            string strCode = "";
            string strName = "";
            string strJobCode = "";
            string strJobName = "";
            int intJobID = 0;

            SqlDataReader sqlRdr = null;
            double[] PeriodAmts = null;
            try
            {
                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();
                while (sqlRdr.Read())
                {
                    strCode = sqlRdr["Code"].ToString();
                    strName = sqlRdr["Name"].ToString();
                    // Job fields are reset on every row so that non-job grids store JobID 0 and
                    // empty job text.
                    strJobCode = "";
                    strJobName = "";
                    intJobID = 0;
                    if (BudgetBy == "Job")
                    {
                        strJobCode = sqlRdr["JobCode"].ToString();
                        strJobName = sqlRdr["JobName"].ToString();
                        intJobID = SetIntegerValue(sqlRdr["JobID"]);
                    }
                    // Job grids look up by client and job; other grids pass JobID 0, so only the
                    // entity ID is used to filter.
                    if (BudgetBy == "Job") 
                        PeriodAmts = FetchBudgetData(SetIntegerValue(sqlRdr["ID"]), intJobID, dtblBudget,boolBudgetDetailsExist);
                    else
                        PeriodAmts = FetchBudgetData(SetIntegerValue(sqlRdr["ID"]), 0, dtblBudget, boolBudgetDetailsExist);
                    // The grid must hold six identifier columns (ID, Code, Name, JobID, JobCode,
                    // JobName) followed by 27 value columns, with slot 0 as the total and slots 1
                    // to 13 as periods; SaveBudgetData later reads these by the names Balance and
                    // Amt1 to Amt13.
                    dtblBudget.Rows.Add(
                        SetIntegerValue(sqlRdr["ID"]), 
                        strCode,strName,
                        intJobID,
                        strJobCode,strJobName,
                        PeriodAmts[0],
                        PeriodAmts[1],
                        PeriodAmts[2],
                        PeriodAmts[3],
                        PeriodAmts[4],
                        PeriodAmts[5],
                        PeriodAmts[6],
                        PeriodAmts[7],
                        PeriodAmts[8],
                        PeriodAmts[9],
                        PeriodAmts[10],
                        PeriodAmts[11],
                        PeriodAmts[12],
                        PeriodAmts[13],
                        PeriodAmts[14],
                        PeriodAmts[15],
                        PeriodAmts[16],
                        PeriodAmts[17],
                        PeriodAmts[18],
                        PeriodAmts[19],
                        PeriodAmts[20],
                        PeriodAmts[21],
                        PeriodAmts[22],
                        PeriodAmts[23],
                        PeriodAmts[24],
                        PeriodAmts[25],
                        PeriodAmts[26]);
                }
                // On a SqlException these closes are skipped and only the message is kept; rows
                // added before the error stay in the grid.
                sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
            }
            catch (SqlException ex) { strErrMsg = ex.Message; }
        }

        /// <summary>
        /// Returns a 27-slot array for one entity, built from the rows already loaded into
        /// dsBudgetDetails; slot 0 holds the total. ID is a client, staff, office or department ID,
        /// depending on the grid type.
        /// </summary>
        private double[] FetchBudgetData(int ID,int JobID,DataTable dtblBudget,bool boolBudgetDetailsExist)
        {
            double[] PeriodAmts =new double[27];
                        
            DataRow[] dataRows = null;
            if (boolBudgetDetailsExist)
            {
                // Stored rows are matched on RefID, and also on JobID when one is given, the same
                // pair SaveBudgetData writes.
                if (JobID > 0)
                    dataRows = dsBudgetDetails.Tables[0].Select("RefID='" + ID + "' and JobID='"+JobID+"'");
                else
                    dataRows = dsBudgetDetails.Tables[0].Select("RefID='" + ID + "'");
            }
            else
            {
                // Transaction rows are matched by grid type: Client grids use ParentClientID, Job
                // grids use client and job, and the analysis groupings use the client-level
                // columns, not the Job-prefixed ones.
                if(BudgetBy == "Client")
                    dataRows = dsBudgetDetails.Tables[0].Select("ParentclientID='" + ID + "'");
                else if (BudgetBy == "Job")
                    dataRows = dsBudgetDetails.Tables[0].Select("ClientID='" + ID + "' and JobID='" + JobID + "'");
                else if(BudgetAnalysis == "Partner")
                    dataRows = dsBudgetDetails.Tables[0].Select("PartnerID='" + ID + "'");
                else if(BudgetAnalysis == "Manager")
                    dataRows = dsBudgetDetails.Tables[0].Select("ManagerID='" + ID + "'");
                else if (BudgetAnalysis == "Lead Staff")
                    dataRows = dsBudgetDetails.Tables[0].Select("LeadStaffID='" + ID + "'");
                else if (BudgetAnalysis == "Office")
                    dataRows = dsBudgetDetails.Tables[0].Select("OfficeID='" + ID + "'");
                else if (BudgetAnalysis == "Department")
                    dataRows = dsBudgetDetails.Tables[0].Select("DeptID='" + ID + "'");
            }
            // The filter expressions always return an array, empty when nothing matches; in that
            // case the loop is skipped and all 27 slots stay 0.
            int RowCount = dataRows.Length;
            try
            {
                double TotalAmount = 0;
                int PeriodNo=0,RowID=0;
                for (RowID = 0; RowID <= RowCount - 1; RowID++)
                {
                    if (boolBudgetDetailsExist)
                    {
                        // TotalBudget comes from the first matching row only.
                        if (RowID == 0)
                            TotalBudget = SetDoubleValue(dataRows[RowID]["TotalBudget"]);

                        // Each stored row overwrites periods 1 to 13 and the total, so when
                        // several rows match, the last one's values are returned.
                        for (PeriodNo = 1; PeriodNo <= 13; PeriodNo++)
                        {
                            PeriodAmts[PeriodNo] = SetDoubleValue(dataRows[RowID]["Period" + PeriodNo]);
                        }
                        TotalAmount = SetDoubleValue(dataRows[RowID]["Total"]);
                    }
                    else
                    {
                        // For a yearly budget the Balance caption is set to the period number, and
                        // the year-to-date flag is turned on for the caller to read.
                        if (BudgetPeriod == "Yearly")
                        {
                            dtblBudget.Columns["Balance"].Caption = dataRows[RowID]["PeriodNo"].ToString();
                            boolIsYearToDate = true;
                        }
                        // A period of zero or less, or one that cannot be read, is counted as
                        // period 12. For example, rows (3, 100), (3, 50) and (0, 20) give slot 3 =
                        // 150, slot 12 = 20 and a total of 170.
                        PeriodNo = SetIntegerValue(dataRows[RowID]["PeriodNo"]);
                        if (PeriodNo <= 0) PeriodNo = 12;
                        PeriodAmts[PeriodNo] += SetDoubleValue(dataRows[RowID]["Amount"]);
                        TotalAmount = TotalAmount + SetDoubleValue(dataRows[RowID]["Amount"]);
                        // The caption of each period column that received an amount is set to its
                        // number.
                        dtblBudget.Columns["Amt" + PeriodNo].Caption = PeriodNo.ToString();
                    }
                }
                // Slot 0 is written last, so it holds the stored Total or the sum of all amounts
                // just added.
                PeriodAmts[0] = TotalAmount;
            }
            catch (SqlException ex) { strErrMsg = ex.Message; }
            return PeriodAmts;
        }

        /// <summary>
        /// Loads dsBudgetDetails from one of two sources and returns it. With
        /// boolBudgetDetailsExist set, it reads saved budgetdetails rows; otherwise it reads WIP
        /// net amounts summed per client, job and period. currentYear selects the practice year or
        /// the year before it.
        /// </summary>
        public DataSet FillBudgetDetails(bool boolBudgetDetailsExist,bool currentYear)
        {
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            string strSQL = "";
            if (boolBudgetDetailsExist)
            {
                strSQL = "Select Type,BudgetID,Period1,Period2,Period3,Period4,Period5,Period6,Period7,";
                strSQL += "Period8,Period9,Period10,Period11,Period12,Period13,Total,TotalBudget,RefID,JobID ";
                strSQL += "from budgetdetails where BudgetID=@BudgetID ";
                // Stored rows are read only by BudgetID and, when positive, AnalysisByID; Type is
                // not part of this filter.
                if(AnalysisByID > 0) strSQL += "and AnalysisByID=@AnalysisByID ";
            }
            else
            {
                strSQL = "SELECT WP.ParentClientID,WP.ClientId,WP.JobId,WP.PeriodNo,";
                strSQL += "CL.PartnerID,CL.ManagerID,CL.LeadStaffID,CL.OfficeID,CL.DeptID, ";
                strSQL += "JB.PartnerID as JobPartnerID,JB.ManagerID as JobManagerID,JB.LeadStaffID as JobLeadStaffID,JB.OfficeID as JobOfficeID,JB.DeptID as JobDeptID, ";
                strSQL += "sum(WP.NetAmount) as Amount ";
                strSQL += "from Client CL ";
                strSQL += "inner Join Name NC On NC.Id=Cl.NameId ";
                strSQL += "Inner join Job JB on (CL.Id= JB.ClientID) ";
                strSQL += "inner JOIN WIP WP ON WP.CLIENTID = CL.ID AND WP.JOBID = JB.ID  ";
                // BudgetType picks the transaction types: WIP takes passed Time and Expense plus
                // Journals, Fees takes Bills and Sales Credit Notes, and Cash takes Receipts.
                if(BudgetType == "WIP")
                    strSQL +="Where ((WP.TRANTYPE IN ('Time','Expense') AND WP.Passed ='Yes') OR WP.TRANTYPE in ('Journal')) ";
                if (BudgetType == "Fees")
                    strSQL += "Where (WP.TRANTYPE IN ('Bill','Sales Credit Note')) ";
                if (BudgetType == "Cash")
                    strSQL += "Where (WP.TRANTYPE IN ('Receipt')) ";
                // These clauses begin with "and", so they depend on one of the three WHERE clauses
                // above; BudgetType must be WIP, Fees or Cash for the query to parse.
                strSQL += "and WP.TranDate >= @DateFrom ";
                strSQL += "AND WP.TranDate <= @Dateto ";
                // Grouping by the client and job analysis columns, and by period, gives one summed
                // Amount per client, job and period, which the private FetchBudgetData then adds
                // up per entity.
                strSQL += "group by WP.ParentClientID,WP.ClientId,WP.JobId,WP.PeriodNo, ";
                strSQL += "CL.PartnerID,CL.ManagerID,CL.LeadStaffID,CL.OfficeID,CL.DeptID, ";
                strSQL += "JB.PartnerID,JB.ManagerID,JB.LeadStaffID,JB.OfficeID,JB.DeptID ";
            }
            sqlConn.Open();
            SqlDataAdapter objDataAdapter = new SqlDataAdapter(strSQL, sqlConn);
            if (boolBudgetDetailsExist)
            {
                objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@BudgetID", SqlDbType.Int));
                objDataAdapter.SelectCommand.Parameters["@BudgetID"].Value = BudgetID;
                if (AnalysisByID > 0)
                {
                    objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@AnalysisByID", SqlDbType.Int));
                    objDataAdapter.SelectCommand.Parameters["@AnalysisByID"].Value = AnalysisByID;
                }
            }
            else
            {
                objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@DateFrom", SqlDbType.DateTime));
                objDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@Dateto", SqlDbType.DateTime));
                if (currentYear)
                {
                    objDataAdapter.SelectCommand.Parameters["@DateFrom"].Value = dtPracticeStartDate;
                    objDataAdapter.SelectCommand.Parameters["@Dateto"].Value = dtPracticeEndDate;
                }
                else
                {
                    // For the previous year, both ends move back one calendar year; a year
                    // starting in April of year N is read from April of year N-1.
                    objDataAdapter.SelectCommand.Parameters["@DateFrom"].Value = dtPracticeStartDate.AddYears(-1);
                    objDataAdapter.SelectCommand.Parameters["@Dateto"].Value = dtPracticeEndDate.AddYears(-1);
                }
            }
            // A new DataSet replaces the old one before Fill, so if the query fails the caller
            // gets a DataSet with no tables.
            dsBudgetDetails = new DataSet();
            try
            {
                // Allows the query up to 300 seconds, since the WIP aggregation scans all
                // transactions in the range.
                objDataAdapter.SelectCommand.CommandTimeout = 300;
                objDataAdapter.Fill(dsBudgetDetails);
                objDataAdapter.Dispose();
                sqlConn.Close();
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
            }
            return dsBudgetDetails;
        }

        /// <summary>
        /// Returns true only when at least one budgetdetails row exists for BudgetID, whatever its
        /// Type or AnalysisByID. No result row, or any SqlException, gives false, so
        /// FetchBudgetData then rebuilds the grid from transactions.
        /// </summary>
        private bool IsBudgetDetailsExist()
        {
            // Shows the wait cursor during the query; the finally block restores it on every path.
            Cursor.Current = Cursors.WaitCursor;
            SqlDataReader sqlRdr = null;
            bool Exist = true;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
                string strSQL = "SELECT Count(ID) AS Cnt ";
                strSQL += "FROM budgetdetails WHERE BudgetID = @BudgetID ";
                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@BudgetID", SqlDbType.Int));
                sqlComm.Parameters["@BudgetID"].Value = BudgetID;
                sqlConn.Open();
                sqlRdr = sqlComm.ExecuteReader();
                if (sqlRdr.Read())
                {
                    if (Convert.ToInt32(sqlRdr["Cnt"]) <= 0)
                    {
                        Exist = false;
                    }
                }
                else
                {
                    Exist = false;
                }
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                Exist = false;
            }
            finally
            {
                // The reader is null if the error came before ExecuteReader, so it is closed only
                // when it was created.
                if (sqlRdr != null) sqlRdr.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
            }
            return Exist;
        }

        /// <summary>
        /// Replaces the stored rows for this budget with one row per grid row. Both steps share one
        /// transaction, so a SqlException rolls the delete back as well, and false is returned with
        /// ErrorMsg set.
        /// </summary>
        public bool SaveBudgetData(DataTable dtblBudget)
        {
            // Yearly budgets are saved as year-to-date: every period is stored as 0 and only the
            // Balance column is kept, as Total.
            boolIsYearToDate = false;
            if (BudgetPeriod == "Yearly")
                boolIsYearToDate = true;

            bool blnSaved = true;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The connection is opened only if closed, since BeginTransaction needs an open
                // connection.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                // The delete is limited by Type and BudgetID, and also by AnalysisByID when
                // positive, so other types and analysis groupings of the same budget are kept.
                string strSQL = "DELETE FROM budgetdetails WHERE Type = @Type AND BudgetID = @BudgetID ";
                if(AnalysisByID > 0) strSQL += "and AnalysisByID=@AnalysisByID ";

                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.Transaction = sqlTran;
                sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BudgetID", SqlDbType.Int));
                sqlComm.Parameters["@Type"].Value = BudgetType;
                sqlComm.Parameters["@BudgetID"].Value = BudgetID;

                if (AnalysisByID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisByID", SqlDbType.Int));
                    sqlComm.Parameters["@AnalysisByID"].Value = AnalysisByID;
                }

                sqlComm.ExecuteNonQuery();
                // Clearing the delete parameters lets the insert add parameters with the same
                // names on the same command and transaction.
                sqlComm.Parameters.Clear();

                strSQL = "INSERT INTO BudgetDetails (Type, BudgetID,AnalysisByID,RefID,JobID, Period1,Period2,Period3,Period4,Period5,Period6,Period7,Period8, ";
                strSQL += "Period9,Period10,Period11,Period12,Period13, Total,TotalBudget, CreatedBy, CreatedOn) ";
                strSQL += "VALUES (@Type, @BudgetID,@AnalysisByID,@RefID,@JobID, @Period1,@Period2,@Period3,@Period4,@Period5,@Period6,@Period7,@Period8, ";
                strSQL += "@Period9,@Period10,@Period11,@Period12,@Period13, @Total,@TotalBudget, @CreatedBy, @CreatedOn) ";
                sqlComm.CommandText = strSQL;
                // The parameters are created once and only their values change per row; decimal
                // parameters take the double values from SetDoubleValue.
                sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@BudgetID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisByID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Period1", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period2", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period3", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period4", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period5", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period6", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period7", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period8", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period9", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period10", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period11", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period12", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Period13", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@Total", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@TotalBudget", SqlDbType.Decimal));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                foreach (DataRow dr in dtblBudget.Rows)
                {
                    if (boolIsYearToDate)
                    {
                        sqlComm.Parameters["@Type"].Value = BudgetType;
                        sqlComm.Parameters["@BudgetID"].Value = BudgetID;
                        // AnalysisByID is stored as-is, including 0, so the FillBudgetDetails
                        // filter can find these rows again.
                        sqlComm.Parameters["@AnalysisByID"].Value = AnalysisByID;
                        sqlComm.Parameters["@RefID"].Value = SetIntegerValue(dr["ID"]);
                        sqlComm.Parameters["@JobID"].Value = SetIntegerValue(dr["JobID"]);

                        sqlComm.Parameters["@Period1"].Value = 0;
                        sqlComm.Parameters["@Period2"].Value = 0;
                        sqlComm.Parameters["@Period3"].Value = 0;
                        sqlComm.Parameters["@Period4"].Value = 0;
                        sqlComm.Parameters["@Period5"].Value = 0;
                        sqlComm.Parameters["@Period6"].Value = 0;
                        sqlComm.Parameters["@Period7"].Value = 0;
                        sqlComm.Parameters["@Period8"].Value = 0;
                        sqlComm.Parameters["@Period9"].Value = 0;
                        sqlComm.Parameters["@Period10"].Value = 0;
                        sqlComm.Parameters["@Period11"].Value = 0;
                        sqlComm.Parameters["@Period12"].Value =0;
                        sqlComm.Parameters["@Period13"].Value =0;

                        sqlComm.Parameters["@Total"].Value = SetDoubleValue(dr["Balance"]);
                        // The same TotalBudget is written to every row; grid cells that are empty
                        // or unreadable become 0 through SetDoubleValue.
                        sqlComm.Parameters["@TotalBudget"].Value = TotalBudget;
                        sqlComm.Parameters["@CreatedBy"].Value = UserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                        sqlComm.ExecuteNonQuery();
                    }
                    else
                    {
                        sqlComm.Parameters["@Type"].Value = BudgetType;
                        sqlComm.Parameters["@BudgetID"].Value = BudgetID;
                        sqlComm.Parameters["@AnalysisByID"].Value = AnalysisByID;
                        sqlComm.Parameters["@RefID"].Value = SetIntegerValue(dr["ID"]);
                        sqlComm.Parameters["@JobID"].Value = SetIntegerValue(dr["JobID"]);

                        sqlComm.Parameters["@Period1"].Value = SetDoubleValue(dr["Amt1"]);
                        sqlComm.Parameters["@Period2"].Value = SetDoubleValue(dr["Amt2"]);
                        sqlComm.Parameters["@Period3"].Value = SetDoubleValue(dr["Amt3"]);
                        sqlComm.Parameters["@Period4"].Value = SetDoubleValue(dr["Amt4"]);
                        sqlComm.Parameters["@Period5"].Value = SetDoubleValue(dr["Amt5"]);
                        sqlComm.Parameters["@Period6"].Value = SetDoubleValue(dr["Amt6"]);
                        sqlComm.Parameters["@Period7"].Value = SetDoubleValue(dr["Amt7"]);
                        sqlComm.Parameters["@Period8"].Value = SetDoubleValue(dr["Amt8"]);
                        sqlComm.Parameters["@Period9"].Value = SetDoubleValue(dr["Amt9"]);
                        sqlComm.Parameters["@Period10"].Value = SetDoubleValue(dr["Amt10"]);
                        sqlComm.Parameters["@Period11"].Value = SetDoubleValue(dr["Amt11"]);
                        sqlComm.Parameters["@Period12"].Value = SetDoubleValue(dr["Amt12"]);
                        sqlComm.Parameters["@Period13"].Value = SetDoubleValue(dr["Amt13"]);

                        sqlComm.Parameters["@Total"].Value = SetDoubleValue(dr["Balance"]);
                        sqlComm.Parameters["@TotalBudget"].Value = TotalBudget;
                        sqlComm.Parameters["@CreatedBy"].Value = UserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
                        sqlComm.ExecuteNonQuery();
                    }
                }
                // Commit runs only after every row has been inserted; the connection, command and
                // transaction are then released.
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; the rollback undoes the delete together with
                // any rows already inserted.
                sqlTran.Rollback();
                strErrMsg = ex.Message;
                blnSaved = false;
                Cursor.Current = Cursors.Default;
            }
            return blnSaved;
        }

        /*Miscellaneous*/
        public static bool IsBlankDate(DateTime dt)
        {
            // Returns true for midnight on 1 January of year 1, which is the value
            // SetDateTimeValue returns on failure and the default DateTime. Milliseconds are not
            // checked.
            if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1
                && dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
            {
                return true;
            }
            else 
                return false;
        }
        /// <summary>
        /// Converts a database value to a DateTime and returns the year-1 value instead of
        /// throwing; IsBlankDate recognises that result.
        /// </summary>
        private DateTime SetDateTimeValue(object Val)
        {
            DateTime Dt = new DateTime(1, 1, 1);
            try
            {
                Dt = Convert.ToDateTime(Val);
            }
            catch
            {
                Dt = new DateTime(1, 1, 1);
            }
            return Dt;
        }

        /// <summary>
        /// Convert.ToInt32 throws on DBNull or text that is not a whole number, so those values
        /// come back as 0; a null reference also gives 0. Callers treat 0 as no job or no period.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int Num = 0;
            try
            {
                Num = Convert.ToInt32(Val);
            }
            catch
            {
                Num = 0;
            }
            return Num;
        }

        /// <summary>
        /// Same rule as SetIntegerValue: DBNull or unparsable values give 0, so empty grid cells
        /// and missing amounts are summed and saved as 0.
        /// </summary>
        private double SetDoubleValue(object Val)
        {
            double Num = 0;
            try
            {
                Num = Convert.ToDouble(Val);
            }
            catch
            {
                Num = 0;
            }
            return Num;
        }
    }
}
