/*
 * Sends over-budget alerts for jobs to their partners and managers by email and SMS. Each Fetch
 * method loads every job with its client through the shared objConnection, groups the rows by
 * partner ID and then by manager ID, and passes each group to a Construct method. That method
 * reads each job's balance and budget, decides whether to alert, and appends text to ref subject
 * and body strings. The Fetch method then adds a greeting and sign-off to multi-job emails and
 * sends the email and SMS text. The Just Once variants also compare the overage with an amount
 * read from AlertData, so an unchanged overage is not sent again.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using VelroZo;
using Extensions = System.Data.DataTableExtensions;
using System.Xml.Linq;
using System.IO.IsolatedStorage;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Web;
using System.Data.SqlTypes;

namespace AlertManager
{
    public partial class frmMain: Form
    {
        #region Job Fees WIP Budget by Value

        //Fees
        private void FetchJobFeesData(string strPartner,string strManager,string strStaff,string ByEmail,string BySMS)
        {
            // Loads every job row with its partner and manager IDs and its client's name. The left
            // join to Name keeps jobs whose client has no matching Name row, and ClientName is
            // null for them.
            DataTable dtJob = new DataTable();
            string strSQL = "Select J.ID,J.Name,J.PartnerID,J.ManagerID,N.Name as ClientName from Job J inner join Client C on J.ClientID=C.ID ";
            strSQL = strSQL + " left Join Name N on N.ID=C.NameID " ;

            // The command runs on the form's shared objConnection, which is opened only for this
            // fill and closed again right after it.
            SqlCommand objComm = new SqlCommand(strSQL, objConnection);
            SqlDataAdapter objAdapter = new SqlDataAdapter(objComm);
            try
            {
                // An already open connection is closed first, because calling Open on an open
                // SqlConnection throws.
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objAdapter.Fill(dtJob);
            }
            catch
            {
                // On any exception the cursor is reset to the default and the error is not
                // rethrown. If no rows were filled, the row count check below skips the whole
                // alert pass.
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objComm.Dispose();
            // Alerts are built only when at least one job was loaded.
            if (dtJob.Rows.Count > 0)
            {
                // These lists hold the distinct partner and manager IDs that become recipients
                // below. IDs of zero or less are left out, so a job without a positive partner or
                // manager ID sends nothing through that list.
                ArrayList arPartners=new ArrayList();
                ArrayList arManagers=new ArrayList();

                int intPartnerID = 0;
                int intManagerID = 0;
                int intStaffID = 0;
                foreach (DataRow dr in dtJob.Rows)
                {
                    // Partners are collected only when the option is exactly "Yes", compared
                    // case-sensitively. Any other value, such as "yes" or an empty string, leaves
                    // arPartners empty, and no partner gets a message.
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(dr["PartnerID"]);
                        // ArrayList.Contains compares boxed ints by value, so an ID that leads
                        // several jobs is added only once.
                        if (!arPartners.Contains(intPartnerID))
                        {
                            if(intPartnerID >0)
                                arPartners.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(dr["ManagerID"]);
                        if (!arManagers.Contains(intManagerID))
                        {
                            if (intManagerID > 0)
                                arManagers.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dtJob.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dtJob.Select("ManagerID = " + intManagerID).Length;
                
                // Each pass handles one partner. The jobs they lead are copied into their own
                // table, which is all the Construct method walks, so a partner's message lists
                // only their own jobs.
                foreach (object objPartner in arPartners)
                {
                    object PartnerID = objPartner;
                    DataTable dtPartner = new DataTable();
                    DataRow[] rows;
                    // The filter is built from the integer ID, for example "PartnerID = 12".
                    // CopyToDataTable throws on an empty sequence, which the length check guards
                    // against. Because the ID was taken from these rows, at least one row matches.
                    rows = dtJob.Select("PartnerID = " + PartnerID);
                    if (rows.Length > 0)
                    {
                        dtPartner = rows.CopyToDataTable<DataRow>();
                    }
                   
                    // Subject and bodies start empty and are filled by the Construct call through
                    // ref. They stay empty when none of the partner's jobs qualifies, and then
                    // nothing is sent.
                    string strSub="";
                    string strEmailBody="";
                    string strSMSBody="";

                    string strPartnerEmail = "";
                    string strPartnerCellNo = "";
                    string strPartnerName = "";

                    // This lookup supplies the address, cell number and name used for sending.
                    // Construct repeats the lookup for each job to decide which sections to add.
                    GetContactDetails(Convert.ToInt32(PartnerID), ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);

                    // intRecCount is the number of jobs the partner leads, not the number that are
                    // over budget. It picks the text format. Above one, each job adds a short
                    // section from the Multiple builder, and the greeting and sign-off are added
                    // here. A single job gets a complete letter from the single builder.
                    int intRecCount = dtPartner.Rows.Count;

                    // Only strPartner is passed, with empty manager and staff flags, so Construct
                    // adds only partner sections.
                    ConstructJobFeesData(dtPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    // Example: a partner with three jobs, one of them over budget, gets "Dear
                    // name," followed by that job's line, "Regards," and AccountName. Both
                    // branches send; only the wrapping differs.
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strPartnerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");

                    // SMS text is sent as gathered, with no greeting, to the cell number from the
                    // lookup above.
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strPartnerCellNo, strSMSBody, "Partner",strPartnerName);
                    }
                }
                // Managers go through the same flow. Only the manager flag is passed, so only
                // manager sections are built, and "Manager" is the role given to SendMail and
                // SendMessage.
                foreach (object objManager in arManagers)
                {
                    object ManagerID = objManager;
                    DataTable dtManager = new DataTable();

                    DataRow[] rows;
                    rows = dtJob.Select("ManagerID = " + ManagerID);
                    if (rows.Length > 0)
                    {
                        dtManager = rows.CopyToDataTable<DataRow>();
                    }

                    string strSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";

                    string strMgrEmail = "";
                    string strMgrCellNo = "";
                    string strMgrName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strMgrCellNo, ref strMgrEmail, ref strMgrName);

                    int intRecCount = dtManager.Rows.Count;
                    ConstructJobFeesData(dtManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strMgrName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "FeesBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strMgrCellNo, strSMSBody, "Manager",strMgrName);
                    }
                }
            }
        }
        /// <summary>
        /// Appends alert text for each job in dtJob whose fees balance is above a non-zero fees
        /// budget. Balance and budget are read by job ID through RelateFunctions rather than taken
        /// from the row. Nothing is kept between runs, so a job that stays over budget is reported
        /// every time this runs. A partner or manager section is added only when that role's flag
        /// is "Yes", the delivery option is "Yes" and the looked-up email or cell number is not
        /// blank.
        /// </summary>
        private void ConstructJobFeesData(DataTable dtJob,string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount,ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            foreach (DataRow dr in dtJob.Rows)
            {
                // This is logged once per job row, before any check.
                RelateFunctions.WriteToLogFile("Construct Job Fees data started");

                double dblFeesBalance = RelateFunctions.GetDouble("Job","FeesBalance",Convert.ToInt32(dr.Field<int>("ID")));
                double dblFeesBudget = RelateFunctions.GetDouble("Job", "FeesBudget", Convert.ToInt32(dr.Field<int>("ID")));

                string strJobName = Convert.ToString(dr.Field<string>("Name"));
                string strClientName = Convert.ToString(dr.Field<string>("ClientName"));
               
                double dblLimit = 0;
                int intPartnerID = 0;
                int intManagerID = 0;

                // dblLimit is the overage and stays 0 when the balance is at or below the budget.
                // Example: balance 1500 and budget 1200 give 300, while balance 900 and budget
                // 1200 give 0. The inner check also leaves it at 0 when the balance is not
                // positive.
                if (dblFeesBalance > dblFeesBudget)
                {
                    if (dblFeesBalance > 0)
                    {
                        dblLimit = dblFeesBalance - dblFeesBudget;
                    }
                }

                // Jobs with a budget of exactly 0 are skipped. The "ended" log line below is
                // written only for jobs with a non-zero budget.
                if (dblFeesBudget == 0)
                {
                }
                else
                {
                    if (dblLimit > 0)
                    {
                        string strPartnerEmail = "";
                        string strPartnerCellNo = "";
                        string strPartnerName = "";
                        string strMgrEmail = "";
                        string strMgrCellNo = "";
                        string strMgrName = "";

                        // Contacts are looked up from the row's own IDs. An ID of zero or less
                        // leaves that email and cell number empty, which blocks that person's
                        // sections below.
                        intPartnerID = Convert.ToInt32(dr.Field<int>("PartnerID"));
                        intManagerID = Convert.ToInt32(dr.Field<int>("ManagerID"));

                        if (intManagerID > 0)
                        {
                            GetContactDetails(intManagerID, ref strMgrCellNo, ref strMgrEmail, ref strMgrName);
                        }
                        if (intPartnerID > 0)
                        {
                            GetContactDetails(intPartnerID, ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);
                        }

                        if (ByEmail == "Yes")
                        {
                            // The builders receive the budget in their dblLimit slot and the
                            // balance in their balance slot, so the text reads as balance above
                            // budget.
                            if (strPartnerEmail.Trim() != "" && strPartner=="Yes")
                            {
                                // The group size from the caller picks the builder. The Multiple
                                // one returns a one-line section, and the single one returns a
                                // full letter with greeting and sign-off.
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("Fees",strJobName, strPartnerName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("Fees",strJobName, strPartnerName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                            }
                            // In a manager pass the job adds a section here instead, since each
                            // caller sets only one of the two flags.
                            if (strMgrEmail.Trim() != "" && strManager=="Yes")
                            {
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("Fees", strJobName, strMgrName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("Fees", strJobName, strMgrName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                            }
                        }
                        if (BySMS == "Yes")
                        {
                            if (strPartnerCellNo.Trim() != "" && strPartner=="Yes")
                            {
                                // SMS sections from several jobs are joined into one message.
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("Fees",strJobName, strPartnerName, dblFeesBudget, dblFeesBalance, strClientName);
                            }
                            if (strMgrCellNo.Trim() != "" && strManager == "Yes")
                            {
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("Fees", strJobName, strMgrName, dblFeesBudget, dblFeesBalance, strClientName);
                            }
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Job Fees data ended");
                }
            }
        }

        #endregion

        #region Job Fees WIP Budget by Value - Just Once

        /// <summary>
        /// Same grouping as FetchJobFeesData, but ClientID is added to the query because the Just
        /// Once check filters its AlertData lookup by client and job.
        /// </summary>
        private void FetchJobFeesDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            DataTable dtClient = new DataTable();
            string strSQL = "Select J.ID,J.Name,J.PartnerID,J.ManagerID,N.Name as ClientName,C.ID as ClientID from Job J inner join Client C on J.ClientID=C.ID ";
            strSQL = strSQL + " left Join Name N on N.ID=C.NameID ";

            SqlCommand objComm = new SqlCommand(strSQL, objConnection);
            SqlDataAdapter objAdapter = new SqlDataAdapter(objComm);
            try
            {
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objAdapter.Fill(dtClient);
            }
            catch
            {
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objComm.Dispose();
            if (dtClient.Rows.Count > 0)
            {
                ArrayList arPartners = new ArrayList();
                ArrayList arManagers = new ArrayList();

                int intPartnerID = 0;
                int intManagerID = 0;
                int intStaffID = 0;
                foreach (DataRow dr in dtClient.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(dr["PartnerID"]);
                        if (!arPartners.Contains(intPartnerID))
                        {
                            if (intPartnerID > 0)
                                arPartners.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(dr["ManagerID"]);
                        if (!arManagers.Contains(intManagerID))
                        {
                            if (intManagerID > 0)
                                arManagers.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dtClient.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dtClient.Select("ManagerID = " + intManagerID).Length;

                // The partner pass matches the plain fees version. The difference is that
                // ConstructJobFeesDataJustOnce decides which jobs qualify.
                foreach (object objPartner in arPartners)
                {
                    object PartnerID = objPartner;
                    DataTable dtPartner = new DataTable();
                    DataRow[] rows;
                    rows = dtClient.Select("PartnerID = " + PartnerID);
                    if (rows.Length > 0)
                    {
                        dtPartner = rows.CopyToDataTable<DataRow>();
                    }

                    string strSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";

                    string strPartnerEmail = "";
                    string strPartnerCellNo = "";
                    string strPartnerName = "";

                    GetContactDetails(Convert.ToInt32(PartnerID), ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);

                    int intRecCount = dtPartner.Rows.Count;

                    // With only the partner flag set, Construct builds partner sections and uses
                    // "Partner" as the send type for its AlertData check.
                    ConstructJobFeesDataJustOnce(dtPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strPartnerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "FeesBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strPartnerCellNo, strSMSBody, "Partner", strPartnerName);
                    }
                }
                // Manager pass: with only the manager flag set, Construct checks and passes on its
                // data under the send type "Manager".
                foreach (object objManager in arManagers)
                {
                    object ManagerID = objManager;
                    DataTable dtManager = new DataTable();

                    DataRow[] rows;
                    rows = dtClient.Select("ManagerID = " + ManagerID);
                    if (rows.Length > 0)
                    {
                        dtManager = rows.CopyToDataTable<DataRow>();
                    }

                    string strSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";

                    string strMgrEmail = "";
                    string strMgrCellNo = "";
                    string strMgrName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strMgrCellNo, ref strMgrEmail, ref strMgrName);

                    int intRecCount = dtManager.Rows.Count;
                    ConstructJobFeesDataJustOnce(dtManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strMgrName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "FeesBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "FeesBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strMgrCellNo, strSMSBody, "Manager", strMgrName);
                    }
                }
            }
        }

        /// <summary>
        /// Works like ConstructJobFeesData, but alerts a job only when its overage, rounded to
        /// cents, is positive and differs from the AmountDue read from AlertData for section
        /// JobFeesBudget, this client, this job and this send type. A changed overage is handed to
        /// InsertBugetDataForJob before any text is built, whether or not a section is then added.
        /// </summary>
        private void ConstructJobFeesDataJustOnce(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            foreach (DataRow dr in dtClient.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Job Fees data Just Once started");

                // The job ID is read once and reused for both balance lookups and for the
                // AlertData filter.
                int pJobID = Convert.ToInt32(dr.Field<int>("ID"));

                double dblFeesBalance = RelateFunctions.GetDouble("Job", "FeesBalance", pJobID);
                double dblFeesBudget = RelateFunctions.GetDouble("Job", "FeesBudget", pJobID);
                string strJobName = Convert.ToString(dr.Field<string>("Name"));
                string strClientName = Convert.ToString(dr.Field<string>("ClientName"));
                int pClientID = Convert.ToInt32(dr.Field<int>("ClientID"));
                double dblLimit = 0;
                int intPartnerID = 0;
                int intManagerID = 0;

                // Rounding to two places before comparing keeps tiny floating-point differences
                // from counting as a new overage. Example: a balance of 1250.456 becomes 1250.46,
                // and with a budget of 1000 the overage is 250.46.
                dblFeesBalance = Math.Round(dblFeesBalance, 2);
                dblFeesBudget = Math.Round(dblFeesBudget, 2);

                // The zero test runs after rounding, so a budget below half a cent also skips the
                // job.
                if (dblFeesBudget == 0)
                {
                }
                else
                {
                    if (dblFeesBalance > dblFeesBudget)
                    {
                        if (dblFeesBalance > 0)
                        {
                            dblLimit = dblFeesBalance - dblFeesBudget;
                        }
                    }

                    // The overage is rounded again because subtracting two rounded doubles can
                    // leave a tiny remainder. The comparison with the stored amount below needs
                    // both sides rounded the same way.
                    dblLimit = Math.Round(dblLimit, 2);

                    // The partner flag wins over the manager flag, and a "Yes" staff flag
                    // overrides both. The callers in this file set only one of partner or manager,
                    // and staff is always empty.
                    string sendType = "";
                    if (strPartner == "Yes")
                        sendType = "Partner";
                    else if (strManager == "Yes")
                        sendType = "Manager";
                    if (strStaff == "Yes")
                        sendType = "Staff";

                    // Reads the amount stored for this section, client, job and send type. The
                    // filter is built by joining the integer IDs and the send type into the WHERE
                    // text.
                    double dblLimitSent = RelateFunctions.GetDoubleFieldValue("AlertData", "AmountDue", " Where Section='JobFeesBudget' and  ClientID= " + pClientID + " and  JobID = " + pJobID + " and SendTo = '" + sendType + "'");

                    dblLimitSent = Math.Round(dblLimitSent, 2);

                    // Example: an overage of 250.46 with a stored 250.46 sends nothing, while a
                    // stored 200.00 passes on 250.46 and alerts. An overage of 0 is never alerted.
                    if (dblLimit > 0 && dblLimit != dblLimitSent)
                    {
                        InsertBugetDataForJob("JobFeesBudget", pClientID, dblLimit, pJobID, sendType);
                        
                        string strPartnerEmail = "";
                        string strPartnerCellNo = "";
                        string strPartnerName = "";
                        string strMgrEmail = "";
                        string strMgrCellNo = "";
                        string strMgrName = "";
                        string strStaffName="";

                        intPartnerID = Convert.ToInt32(dr.Field<int>("PartnerID"));
                        intManagerID = Convert.ToInt32(dr.Field<int>("ManagerID"));

                        if (intManagerID > 0)
                        {
                            GetContactDetails(intManagerID, ref strMgrCellNo, ref strMgrEmail, ref strMgrName);
                        }
                        if (intPartnerID > 0)
                        {
                            GetContactDetails(intPartnerID, ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);
                        }

                        // Email sections need both the delivery option and a non-blank address.
                        // Without them nothing goes to this person, but the overage has already
                        // been passed on above.
                        if (ByEmail == "Yes")
                        {
                            if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                            {
                                // The name placed in the text is the staff first name read by
                                // partner ID, not the name returned by GetContactDetails.
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                            }
                            if (strMgrEmail.Trim() != "" && strManager == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName, ref strSub);
                            }
                        }
                        if (BySMS == "Yes")
                        {
                            if (strPartnerCellNo.Trim() != "" && strPartner == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName);
                            }
                            if (strMgrCellNo.Trim() != "" && strManager == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("Fees", strJobName, strStaffName, dblFeesBudget, dblFeesBalance, strClientName);
                            }
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Job Fees data Just Once ended");
                }
            }
        }
        #endregion

        #region Job WIP Just Once
        //WIP
        private void FetchJobWIPDataJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {
            // Runs the same job query as the fees Just Once path. Only the Construct call and the
            // section tag passed to SendMail differ, and here they cover WIP balances.
            DataTable dtJob = new DataTable();
            string strSQL = "Select J.ID,J.Name,J.PartnerID,J.ManagerID,N.Name as ClientName,C.ID as ClientID from Job J inner join Client C on J.ClientID=C.ID ";
            strSQL = strSQL + " left Join Name N on N.ID=C.NameID ";

            SqlCommand objComm = new SqlCommand(strSQL, objConnection);
            SqlDataAdapter objAdapter = new SqlDataAdapter(objComm);
            try
            {
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objAdapter.Fill(dtJob);
            }
            catch
            {
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objComm.Dispose();
            if (dtJob.Rows.Count > 0)
            {
                ArrayList arPartners = new ArrayList();
                ArrayList arManagers = new ArrayList();

                int intPartnerID = 0;
                int intManagerID = 0;
                int intStaffID = 0;
                foreach (DataRow dr in dtJob.Rows)
                {
                    if (strPartner == "Yes")
                    {
                        intPartnerID = Convert.ToInt32(dr["PartnerID"]);
                        if (!arPartners.Contains(intPartnerID))
                        {
                            if (intPartnerID > 0)
                                arPartners.Add(intPartnerID);
                        }
                    }
                    if (strManager == "Yes")
                    {
                        intManagerID = Convert.ToInt32(dr["ManagerID"]);
                        if (!arManagers.Contains(intManagerID))
                        {
                            if (intManagerID > 0)
                                arManagers.Add(intManagerID);
                        }
                    }
                }

                int intPartnerCount = dtJob.Select("PartnerID = " + intPartnerID).Length;
                int intManagerCount = dtJob.Select("ManagerID = " + intManagerID).Length;

                foreach (object objPartner in arPartners)
                {
                    object PartnerID = objPartner;
                    DataTable dtPartner = new DataTable();
                    DataRow[] rows;
                    rows = dtJob.Select("PartnerID = " + PartnerID);
                    if (rows.Length > 0)
                    {
                        dtPartner = rows.CopyToDataTable<DataRow>();
                    }

                    string strSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";

                    string strPartnerEmail = "";
                    string strPartnerCellNo = "";
                    string strPartnerName = "";

                    GetContactDetails(Convert.ToInt32(PartnerID), ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);

                    int intRecCount = dtPartner.Rows.Count;

                    // Partner pass for WIP; its multi-job and single-job sends both pass
                    // "JobWIPBudget" as the section tag to SendMail.
                    ConstructJobWIPDataJustOnce(dtPartner, strPartner, "", "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strPartnerName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "JobWIPBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strPartnerEmail, strEmailBody, strPartnerName, strSub, "Partner", "JobWIPBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strPartnerCellNo, strSMSBody, "Partner", strPartnerName);
                    }
                }
                // Manager pass for WIP, with only the manager flag set so that Construct uses the
                // send type "Manager".
                foreach (object objManager in arManagers)
                {
                    object ManagerID = objManager;
                    DataTable dtManager = new DataTable();

                    DataRow[] rows;
                    rows = dtJob.Select("ManagerID = " + ManagerID);
                    if (rows.Length > 0)
                    {
                        dtManager = rows.CopyToDataTable<DataRow>();
                    }

                    string strSub = "";
                    string strEmailBody = "";
                    string strSMSBody = "";

                    string strMgrEmail = "";
                    string strMgrCellNo = "";
                    string strMgrName = "";

                    GetContactDetails(Convert.ToInt32(ManagerID), ref strMgrCellNo, ref strMgrEmail, ref strMgrName);

                    int intRecCount = dtManager.Rows.Count;
                    ConstructJobWIPDataJustOnce(dtManager, "", strManager, "", ByEmail, BySMS, intRecCount, ref strSub, ref strEmailBody, ref strSMSBody);
                    if (intRecCount > 1 && strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + strMgrName + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "JoBWIPBudget");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(strMgrEmail, strEmailBody, strMgrName, strSub, "Manager", "JobWIPBudget");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(strMgrCellNo, strSMSBody, "Manager", strMgrName);
                    }
                }
            }
        }
        /// <summary>
        /// The WIP version of ConstructJobFeesDataJustOnce. It reads WIPBalance and WIPBudget for
        /// each job and applies the same rounding, zero-budget skip and change check against
        /// AlertData, here under section JobWIPBudget. Its sections are built with "WIP" as the
        /// text type.
        /// </summary>
        private void ConstructJobWIPDataJustOnce(DataTable dtJob, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {
            foreach (DataRow dr in dtJob.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Job WIP data Just Once started");

                int pJobID = Convert.ToInt32(dr.Field<int>("ID"));

                double dblWIPBalance = RelateFunctions.GetDouble("Job", "WIPBalance", pJobID);
                double dblWIPBudget = RelateFunctions.GetDouble("Job", "WIPBudget", pJobID);
                string strJobName = Convert.ToString(dr.Field<string>("Name"));
                string strClientName = Convert.ToString(dr.Field<string>("ClientName"));
                int pClientID = Convert.ToInt32(dr.Field<int>("ClientID"));

                double dblLimit = 0;
                int intPartnerID = 0;
                int intManagerID = 0;

                dblWIPBalance = Math.Round(dblWIPBalance, 2);
                dblWIPBudget = Math.Round(dblWIPBudget, 2);

                if (dblWIPBudget == 0)
                {
                }
                else
                {
                    if (dblWIPBalance > dblWIPBudget)
                    {
                        if (dblWIPBalance > 0)
                        {
                            dblLimit = dblWIPBalance - dblWIPBudget;
                        }
                    }

                    dblLimit = Math.Round(dblLimit, 2);

                    string sendType = "";
                    if (strPartner == "Yes")
                        sendType = "Partner";
                    else if (strManager == "Yes")
                        sendType = "Manager";
                    if (strStaff == "Yes")
                        sendType = "Staff";

                    // WIP history is filtered by its own section name, so a fees alert and a WIP
                    // alert for the same job do not suppress each other.
                    double dblLimitSent = RelateFunctions.GetDoubleFieldValue("AlertData", "AmountDue", " Where Section='JobWIPBudget' and  ClientID= " + pClientID + " and  JobID = " + pJobID + " and SendTo = '" + sendType + "'");

                    dblLimitSent = Math.Round(dblLimitSent, 2);

                    // Rounding again here gives the same result as comparing the values already
                    // rounded above.
                    if (Math.Round(dblLimit, 2) > 0 && Math.Round(dblLimit, 2) != Math.Round(dblLimitSent, 2))
                    {
                        // The overage, not the balance, is passed on; it is the same quantity that
                        // the lookup above is compared with.
                        InsertBugetDataForJob("JobWIPBudget", pClientID, dblLimit, pJobID, sendType);

                        string strPartnerEmail = "";
                        string strPartnerCellNo = "";
                        string strPartnerName = "";
                        string strMgrEmail = "";
                        string strMgrCellNo = "";
                        string strMgrName = "";
                        string strStaffName = "";

                        intPartnerID = Convert.ToInt32(dr.Field<int>("PartnerID"));
                        intManagerID = Convert.ToInt32(dr.Field<int>("ManagerID"));

                        if (intManagerID > 0)
                        {
                            GetContactDetails(intManagerID, ref strMgrCellNo, ref strMgrEmail, ref strMgrName);
                        }
                        if (intPartnerID > 0)
                        {
                            GetContactDetails(intPartnerID, ref strPartnerCellNo, ref strPartnerEmail, ref strPartnerName);
                        }

                        if (ByEmail == "Yes")
                        {
                            if (strPartnerEmail.Trim() != "" && strPartner == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName, ref strSub);
                            }
                            if (strMgrEmail.Trim() != "" && strManager == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                if (intRecCount > 1)
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBodyMultiple("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName, ref strSub);
                                else
                                    strEmailBody = strEmailBody + ConstructJobFeesWIPEmailBody("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName, ref strSub);
                            }
                        }
                        // SMS sections follow the same flag and cell number checks as the fees
                        // path, with the staff first name read by ID.
                        if (BySMS == "Yes")
                        {
                            if (strPartnerCellNo.Trim() != "" && strPartner == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intPartnerID);
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName);
                            }
                            if (strMgrCellNo.Trim() != "" && strManager == "Yes")
                            {
                                strStaffName = RelateFunctions.GetString("Staff", "FirstName", intManagerID);
                                strSMSBody = strSMSBody + ConstructJobFeesWIPSMSBody("WIP", strJobName, strStaffName, dblWIPBudget, dblWIPBalance, strClientName);
                            }
                        }
                    }
                    RelateFunctions.WriteToLogFile("Construct Job WIP data Just Once ended");
                }
            }
        }
        #endregion

        #region Common

        /// <summary>
        /// Builds a complete single-job letter with greeting, one sentence and sign-off, and sets a
        /// subject that names the client and job. For both types, dblLimit carries the budget and
        /// dblWIPBalance carries the balance. A strType other than "WIP" or "Fees" returns an empty
        /// body and leaves the subject unchanged, so the caller sends nothing for it.
        /// </summary>
        private string ConstructJobFeesWIPEmailBody(string strType,string strJobName, string strPartnerName, double dblLimit, double dblWIPBalance, string strClientName,ref string strSubject)
        {
            string strEmailBody = "";

            if (strType == "WIP")
            {
                strSubject = "WIP Balance Alert for Client : - " + strClientName + "Job : - " + strJobName;

                strEmailBody = "Dear " + strPartnerName + ",\n\n";
                strEmailBody = strEmailBody + "Client : - " + strClientName + "Job : - " + strJobName + " has a WIP Balance of " + MakeRound(dblWIPBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + ". ";
                strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
            }
            else if (strType == "Fees")
            {
                strSubject = "Fees Balance Alert for  Client : - " + strClientName + "Job : - " + strJobName;

                strEmailBody = "Dear " + strPartnerName + ",\n\n";
                strEmailBody = strEmailBody + "Client : - " + strClientName + "Job : - " + strJobName + " has a Fees Balance of " + MakeRound(dblWIPBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + ". ";
                strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
            }
            return strEmailBody;
        }

        /// <summary>
        /// Builds one section of a multi-job message, ending in a blank line so that sections
        /// appended one after another stay apart. The caller adds the greeting and sign-off. The
        /// subject leaves out client and job because one subject covers every job in the message,
        /// and the value from the last call is the one sent.
        /// </summary>
        private string ConstructJobFeesWIPEmailBodyMultiple(string strType,string strJobName, string strPartnerName, double dblLimit, double dblWIPBalance, string strClientName,ref string strSubject)
        {
            string strEmailBody = "";

            if (strType == "WIP")
            {
                strSubject = "WIP Balance Alert ";
                strEmailBody = strEmailBody + "Client : - " + strClientName + ", Job : - " + strJobName + " has a WIP Balance of " + MakeRound(dblWIPBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + ". \n\n";
            }
            else if (strType == "Fees")
            {
                strSubject = "Fees Balance Alert";
                strEmailBody = strEmailBody + "Client : - " + strClientName + ", Job : - " + strJobName + " has a Fees Balance of " + MakeRound(dblWIPBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + ". \n\n";
            }
            return strEmailBody;
        }

        /// <summary>
        /// Builds one SMS section with a leading space and a trailing blank line, so several jobs
        /// joined into one message stay separated. Like the Multiple email builder, it sets no
        /// subject and adds no greeting.
        /// </summary>
        private string ConstructJobFeesWIPSMSBody(string strType, string strJobName, string strPartnerName, double dblLimit, double dblBalance, string strClientName)
        {
            string strSMSBody = "";

            if (strType == "WIP")
            {
                strSMSBody = strSMSBody + " Client : - " + strClientName + ", Job : - " + strJobName + " has a WIP Balance of " + MakeRound(dblBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + "\n\n";
            }
            else if (strType == "Fees")
            {
                strSMSBody = strSMSBody + " Client : - " + strClientName + ", Job : - " + strJobName + " has a Fees Balance of " + MakeRound(dblBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + "\n\n";
            }
           
            return strSMSBody;
        }
        #endregion
    }
}
