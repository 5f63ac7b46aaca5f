/*
 * Finds quotes billed short of their quoted amount and staff timesheet figures, turns them into
 * email and SMS text for each partner, manager or staff member, and sends it. Each Fetch method
 * reads rows through the shared objConnection and collects the distinct recipient IDs whose flag
 * is "Yes". It copies each recipient's rows into a table and hands it to a Construct method. That
 * method appends text to ref subject, email and SMS strings, which the Fetch method then wraps and
 * sends. The just-once paths skip rows already alerted: for quotes by comparing with AlertData,
 * for timesheets by the result of InsertTimeSheetAlertData. boolSendDaily reads, and outside its
 * window clears, per-section daily flags.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using VelroZo;
using RelateCommon.Functions;

namespace AlertManager
{
    public partial class frmMain : Form
    {
        #region Functions

        /// <summary>
        /// Sends one alert per partner and per manager. The alert covers clients whose quotes are
        /// still under-billed, and only those whose rounded shortfall differs from the value last
        /// stored in AlertData. The flags are compared with "Yes" exactly, so any other value,
        /// including "yes", turns that recipient type off.
        /// </summary>
        private void FetchQuotesJustOnce(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {

            DataTable dtClient = new DataTable();
            string strSendTo = "";
            if (strPartner == "Yes")
                strSendTo = "Partner";
            else if (strManager == "Yes")
                strSendTo = "Manager";

            if (strStaff == "Yes")
                strSendTo = "Staff";

            // Lists quotes whose net billed total is more than 1 below the quoted amount, or that
            // have nothing billed at all. Example: a quote of 500.00 with 499.50 billed is left
            // out, but 498.00 billed is included. Left joins keep quotes with no links, journals
            // or client. These quotes are then summed per client, as AlertData keeps one
            // difference per client and recipient type.
            string strsql = @"select ClientID,PartnerID,ManagerID,Name,sum(Amount) Amount,sum(Actual) Actual from (";
            strsql = strsql + @"select Q.ID,Q.QuoteDate,Q.Amount,sum(J.Netamount) Actual,sum(J.Grossamount) Gross,Q.ClientID,C.PartnerID,C.ManagerID,N.Name from Quote Q ";
            strsql = strsql + @" Left Join QuoteLink QL on Q.ID=QL.QuoteID ";
            strsql = strsql + @" Left Join Journal J on QL.JournalID=J.ID ";
            strsql = strsql + @" Left Join Client C on Q.ClientID=C.ID ";
            strsql = strsql + @" Left Join Name N on C.NameID=N.ID ";
            strsql = strsql + @" group by Q.ID,Q.QuoteDate,Q.Amount,Q.ClientID,C.PartnerID,C.ManagerID,N.Name ";
            // With the left joins, a quote with no linked journal gets one row whose NetAmount is
            // NULL. SUM over only NULLs yields NULL rather than 0, so the IS NULL test is what
            // keeps such quotes. A quote with some journals sums only the non-null amounts.
            strsql = strsql + @" having (sum(J.NetAmount) <Q.Amount - 1 or sum(J.NetAmount) is null) ";
            // The outer SUM(Actual) also skips NULLs, so a client whose listed quotes have nothing
            // billed gets a NULL Actual, which is later read as 0. Example: one client with quotes
            // of 300 (nothing billed) and 500 (200 billed) gives Amount 800 and Actual 200.
            strsql = strsql + @") QC group by ClientID,PartnerID,ManagerID,Name ";

            // The command runs on the form's shared objConnection, which this method closes again
            // when done, so it does not rely on the connection staying open between calls.
            SqlCommand objComm = new SqlCommand(strsql, objConnection);
            SqlDataAdapter objDataAdapt = new SqlDataAdapter(objComm);
            try
            {
                // SqlConnection.Open throws if the connection is already open, so an open
                // connection left by earlier work is closed first.
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objDataAdapt.Fill(dtClient);
            }
            catch
            {
                // Any failure to open or fill is dropped here, and only the cursor is reset. If
                // Open fails, dtClient stays empty and the method sends nothing.
                Cursor.Current = Cursors.Default;
            }
            // Close runs after both the normal and the caught path; closing an already-closed
            // SqlConnection is allowed.
            objConnection.Close();
            objComm.Dispose();

            if (dtClient.Rows.Count > 0)
            {
                // The ArrayList holds boxed ints and Contains compares them with Equals, so each
                // ID is added once, however many client rows name it.
                System.Collections.ArrayList dtPartners = new System.Collections.ArrayList();
                System.Collections.ArrayList dtManagers = new System.Collections.ArrayList();

                int intPartnerid = 0; int intManagerid = 0;
                foreach (DataRow dr in dtClient.Rows)
                {
                    //Partner
                    if (strPartner == "Yes")
                    {
                        // A NULL PartnerID becomes 0 and is never added, so clients without a
                        // partner produce no partner alert; the same holds for ManagerID below.
                        intPartnerid = dr.IsNull("PartnerID") ? 0 : System.Convert.ToInt32(dr["PartnerID"]);
                        if (!dtPartners.Contains(intPartnerid))
                        {
                            if (intPartnerid > 0)
                                dtPartners.Add(intPartnerid);
                        }
                    }
                    //Manager
                    if (strManager == "Yes")
                    {
                        intManagerid = dr.IsNull("ManagerID") ? 0 : System.Convert.ToInt32(dr["ManagerID"]);
                        if (!dtManagers.Contains(intManagerid))
                        {
                            if (intManagerid > 0)
                                dtManagers.Add(intManagerid);
                        }
                    }
                }

                int rowscount1 = 0; int rowsCount2 = 0;
                rowscount1 = dtClient.Select("PartnerID = " + intPartnerid).Length;
                rowsCount2 = dtClient.Select("ManagerID = " + intManagerid).Length;


                // Each partner gets a single message built from all of that partner's client rows.
                foreach (object Partnerobj in dtPartners)
                {
                    DataTable dtTemp = new DataTable();

                    String strSubject = ""; String strEmailBody = ""; String strSMSBody = "";
                    String cellname = "";
                    String cellphoneno = "";
                    String cellemail = "";
                    int intrecCount = 0;

                    // The filter is built from the boxed ID, for example "PartnerID = 12".
                    // CopyToDataTable throws on an empty sequence, which is why the length is
                    // checked first.
                    DataRow[] drPartner = dtClient.Select("PartnerID = " + Partnerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    // Fills phone, email and name in that order: the name is used for the
                    // greeting, and the email and phone as addresses.
                    GetContactDetails(System.Convert.ToInt32(Partnerobj), ref cellphoneno, ref cellemail, ref cellname);
                    intrecCount = dtTemp.Rows.Count;

                    // Only the partner flag is passed, which makes ConstructQuotesJustOnce choose
                    // SendTo "Partner" and run only its partner branches. intrecCount, the number
                    // of this partner's client rows, picks the multiple or single body layout.
                    ConstructQuotesJustOnce(dtTemp, strPartner, "", "", ByEmail, BySMS, intrecCount, ref strSubject, ref strEmailBody, ref strSMSBody);

                    // The greeting and sign-off are added only when more than one row went into
                    // the body; a single-row body is sent as the builder returned it. The
                    // non-short-circuit & gives the same result as && here because both sides are
                    // plain bools.
                    if (intrecCount > 1 & strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + cellname + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Partner", "Quotes");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Partner", "Quotes");

                    // SMS is sent independently of email, whenever any SMS text was built.
                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(cellphoneno, strSMSBody, "Partner", cellname);
                    }
                }

                // Same as the partner loop, keyed on ManagerID; drPartner here holds the manager's
                // rows.
                foreach (object Managerobj in dtManagers)
                {
                    DataTable dtTemp = new DataTable();

                    String strSubject = ""; String strEmailBody = ""; String strSMSBody = "";
                    String cellname = "";
                    String cellphoneno = "";
                    String cellemail = "";
                    int intrecCount = 0;

                    DataRow[] drPartner = dtClient.Select("ManagerID = " + Managerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    GetContactDetails(System.Convert.ToInt32(Managerobj), ref cellphoneno, ref cellemail, ref cellname);
                    intrecCount = dtTemp.Rows.Count;

                    // The manager flag sits in the second position, so SendTo becomes "Manager"
                    // and only the manager branches run.
                    ConstructQuotesJustOnce(dtTemp, "", strManager, "", ByEmail, BySMS, intrecCount, ref strSubject, ref strEmailBody, ref strSMSBody);

                    if (intrecCount > 1 & strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + cellname + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Manager", "Quotes");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Manager", "Quotes");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(cellphoneno, strSMSBody, "Manager", cellname);
                    }
                }
            }
        }
        /// <summary>
        /// Same per-quote query as FetchQuotesJustOnce, without its sum per client, but builds
        /// alerts for every open quote each time, with no AlertData check. Whether it repeats is
        /// left to the caller's scheduling.
        /// </summary>
        private void FetchQuotesData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS)
        {

            DataTable dtClient = new DataTable();

            // This is the inner per-quote query of FetchQuotesJustOnce, so each row is one quote
            // and a client with several open quotes yields several rows.
            string strsql = @" select Q.ID,Q.QuoteDate,Q.Amount,sum(J.Netamount) Actual,sum(J.Grossamount) Gross,Q.ClientID,C.PartnerID,C.ManagerID,N.Name from Quote Q ";
            strsql = strsql + @" Left Join QuoteLink QL on Q.ID=QL.QuoteID ";
            strsql = strsql + @" Left Join Journal J on QL.JournalID=J.ID ";
            strsql = strsql + @" Left Join Client C on Q.ClientID=C.ID ";
            strsql = strsql + @" Left Join Name N on C.NameID=N.ID ";
            strsql = strsql + @" group by Q.ID,Q.QuoteDate,Q.Amount,Q.ClientID,C.PartnerID,C.ManagerID,N.Name ";
            strsql = strsql + @" having (sum(J.NetAmount)  <Q.Amount -1 or sum(J.NetAmount) is null) ";

            SqlCommand objComm = new SqlCommand(strsql, objConnection);
            SqlDataAdapter objDataAdapt = new SqlDataAdapter(objComm);
            try
            {
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objDataAdapt.Fill(dtClient);
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and logged. Any other exception from Open or Fill
                // leaves the method at once, skipping the Close and Dispose below.
                RelateFunctions.WriteToLogFile("FetchQuotesData - " + ex.ToString());
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objComm.Dispose();

            // Because rows are per quote, the row count for a recipient counts quotes, so one
            // client with two open quotes already selects the multiple-item layout.
            if (dtClient.Rows.Count > 0)
            {
                System.Collections.ArrayList dtPartners = new System.Collections.ArrayList();
                System.Collections.ArrayList dtManagers = new System.Collections.ArrayList();

                int intPartnerid = 0; int intManagerid = 0;
                foreach (DataRow dr in dtClient.Rows)
                {
                    //Partner
                    if (strPartner == "Yes")
                    {
                        intPartnerid = dr.IsNull("PartnerID") ? 0 : System.Convert.ToInt32(dr["PartnerID"]);
                        if (!dtPartners.Contains(intPartnerid))
                        {
                            if (intPartnerid > 0)
                                dtPartners.Add(intPartnerid);
                        }
                    }
                    //Manager
                    if (strManager == "Yes")
                    {
                        intManagerid = dr.IsNull("ManagerID") ? 0 : System.Convert.ToInt32(dr["ManagerID"]);
                        if (!dtManagers.Contains(intManagerid))
                        {
                            if (intManagerid > 0)
                                dtManagers.Add(intManagerid);
                        }
                    }
                }

                int rowscount1 = 0; int rowsCount2 = 0;
                rowscount1 = dtClient.Select("PartnerID = " + intPartnerid).Length;
                rowsCount2 = dtClient.Select("ManagerID = " + intManagerid).Length;


                foreach (object Partnerobj in dtPartners)
                {
                    DataTable dtTemp = new DataTable();

                    String strSubject = ""; String strEmailBody = ""; String strSMSBody = "";
                    String cellname = "";
                    String cellphoneno = "";
                    String cellemail = "";
                    int intrecCount = 0;

                    // Each partner's table holds every open quote of the clients under that
                    // partner.
                    DataRow[] drPartner = dtClient.Select("PartnerID = " + Partnerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    GetContactDetails(System.Convert.ToInt32(Partnerobj), ref cellphoneno, ref cellemail, ref cellname);
                    intrecCount = dtTemp.Rows.Count;

                    ConstructQuotesData(dtTemp, strPartner, "", "", ByEmail, BySMS, intrecCount, ref strSubject, ref strEmailBody, ref strSMSBody);

                    if (intrecCount > 1 & strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + cellname + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Partner", "Quotes");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Partner", "Quotes");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(cellphoneno, strSMSBody, "Partner", cellname);
                    }
                }

                foreach (object Managerobj in dtManagers)
                {
                    DataTable dtTemp = new DataTable();

                    String strSubject = ""; String strEmailBody = ""; String strSMSBody = "";
                    String cellname = "";
                    String cellphoneno = "";
                    String cellemail = "";
                    int intrecCount = 0;

                    DataRow[] drPartner = dtClient.Select("ManagerID = " + Managerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    GetContactDetails(System.Convert.ToInt32(Managerobj), ref cellphoneno, ref cellemail, ref cellname);
                    intrecCount = dtTemp.Rows.Count;

                    ConstructQuotesData(dtTemp, "", strManager, "", ByEmail, BySMS, intrecCount, ref strSubject, ref strEmailBody, ref strSMSBody);

                    if (intrecCount > 1 & strEmailBody.Trim() != "")
                    {
                        strEmailBody = "Dear " + cellname + ",\n\n" + strEmailBody;
                        strEmailBody = strEmailBody + "Regards,\n" + AccountName;
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Manager", "Quotes");
                    }
                    else if (strEmailBody.Trim() != "")
                        SendMail(cellemail, strEmailBody, cellname, strSubject, "Manager", "Quotes");

                    if (strSMSBody.Trim() != "")
                    {
                        SendMessage(cellphoneno, strSMSBody, "Manager", cellname);
                    }
                }
            }
        }
        /// <summary>
        /// Appends one section of email and SMS text per quote row to the ref strings, which build
        /// up across the rows; the caller starts them empty for each recipient. Amounts are not
        /// rounded here.
        /// </summary>
        private void ConstructQuotesData(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {

            foreach (DataRow dr in dtClient.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Quotes data started");
                double dblSumAmount = 0;
                double dblTransAmount = 0;
                try
                {
                    // Field<decimal> throws on a DBNull value, and the empty catch then keeps 0. A
                    // quote with nothing billed has a NULL Actual, so it is reported with 0
                    // billed, for example Amount 750 and Actual 0.
                    dblSumAmount = System.Convert.ToDouble(dr.Field<decimal>("Amount"));
                }
                catch { }

                try
                {
                    dblTransAmount = System.Convert.ToDouble(dr.Field<decimal>("Actual"));
                }
                catch { }

                string strClientName = System.Convert.ToString(dr.Field<string>("Name"));

                int intPartnerid = 0;
                int intManagerid = 0;
                string strPartnerName = "";
                string strPartnerEmail = "";
                string strPartnerMobile = "";

                string strManagerName = "";
                string strManagerEmail = "";
                string strManagerMobile = "";

                // Field<int?> yields null for DBNull, which ?? maps to 0. A 0 ID skips the contact
                // lookup and leaves that contact's strings empty, which in turn blocks its email
                // and SMS branches.
                intPartnerid = System.Convert.ToInt32(dr.Field<int?>("PartnerID") ?? 0);
                intManagerid = System.Convert.ToInt32(dr.Field<int?>("ManagerID") ?? 0);

                if (intManagerid > 0)
                {
                    GetContactDetails(intManagerid, ref strManagerName, ref strManagerEmail, ref strManagerMobile);
                }

                if (intPartnerid > 0)
                {
                    GetContactDetails(intPartnerid, ref strPartnerName, ref strPartnerEmail, ref strPartnerMobile);
                }


                // Both the recipient flag and a non-empty looked-up email are required. The caller
                // passes only one recipient flag, so only one of the two blocks can add text.
                if (ByEmail == "Yes")
                {
                    //Partner
                    if (strPartnerEmail.Trim() != "" & strPartner == "Yes")
                    {
                        // intRecCount is the recipient's whole row count, not this row's, so every
                        // row for that recipient uses the same layout.
                        if (intRecCount > 1)
                            strEmailBody = strEmailBody + ConstructQuotesEmailBodyMultiple("Quotes", strClientName, strPartnerMobile, dblSumAmount, dblTransAmount, ref strSub);
                        else
                            strEmailBody = strEmailBody + ConstructQuotesEmailBody("Fees", strClientName, strPartnerMobile, dblSumAmount, dblTransAmount, ref strSub);

                    }
                    //Manager
                    if (strManagerEmail.Trim() != "" & strManager == "Yes")
                    {
                        if (intRecCount > 1)
                            strEmailBody = strEmailBody + ConstructQuotesEmailBodyMultiple("Quotes", strClientName, strManagerMobile, dblSumAmount, dblTransAmount, ref strSub);
                        else
                            strEmailBody = strEmailBody + ConstructQuotesEmailBody("Fees", strClientName, strManagerMobile, dblSumAmount, dblTransAmount, ref strSub);

                    }
                }
                // SMS text is added when the looked-up name is non-empty and the recipient flag is
                // on.
                if (BySMS == "Yes")
                {
                    //Partner
                    if (strPartnerName.Trim() != "" & strPartner == "Yes")
                    {
                        strSMSBody = strSMSBody + ConstructQuotesSMSBody("Quotes", strClientName, strPartnerMobile, dblSumAmount, dblTransAmount);
                    }
                    //Manager
                    if (strManagerName.Trim() != "" & strManager == "Yes")
                    {
                        strSMSBody = strSMSBody + ConstructQuotesSMSBody("Quotes", strClientName, strManagerMobile, dblSumAmount, dblTransAmount);
                    }
                }

                RelateFunctions.WriteToLogFile("Construct Quotes data ended");
            }
        }
        /// <summary>
        /// For each client row, builds an alert only when the client's rounded shortfall differs
        /// from the value kept in AlertData for this section, client and recipient type. It then
        /// hands over the new shortfall and appends email and SMS text to the ref strings for the
        /// caller to send.
        /// </summary>
        private void ConstructQuotesJustOnce(DataTable dtClient, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody)
        {

            RelateFunctions.WriteToLogFile("Construct Quotes data Just Once started");
            foreach (DataRow dr in dtClient.Rows)
            {
                // Field<int> would throw on a NULL ClientID, but such a row cannot reach here. A
                // NULL ClientID leaves the Client join empty, so PartnerID and ManagerID are NULL
                // too, and the caller's PartnerID or ManagerID filter never selects it.
                int intClientid = System.Convert.ToInt32(dr.Field<int>("ClientID"));
                double dblSumAmount = 0;
                double dblTransAmount = 0;
                try
                {
                    dblSumAmount = System.Convert.ToDouble(dr.Field<decimal>("Amount"));
                }
                catch { }

                try
                {
                    // As with Amount, a DBNull Actual throws inside Field<decimal> and is left at
                    // 0. So for a client whose quotes have nothing billed, the whole quoted amount
                    // becomes the difference.
                    dblTransAmount = System.Convert.ToDouble(dr.Field<decimal>("Actual"));
                }
                catch { }

                string strClientName = System.Convert.ToString(dr.Field<string>("Name"));

                int intPartnerid = 0;
                int intManagerid = 0;

                // Both amounts and their difference are rounded to 2 places, so the difference is
                // compared with the stored AmountDue, which is also rounded. Without this,
                // floating-point noise could make equal amounts look different and resend the
                // alert every tick.
                dblSumAmount = Math.Round(dblSumAmount, 2);
                dblTransAmount = Math.Round(dblTransAmount, 2);

                // Example: Amount 1000.00 and Actual 399.996 round to 1000.00 and 400.00, giving a
                // difference of 600.00.
                double dblDiff = Math.Round(dblSumAmount - dblTransAmount, 2);

                // Uses the same precedence as the caller. With the callers shown, only one of
                // strPartner and strManager is non-empty, so this is "Partner" or "Manager".
                string strSendTo = "";
                if (strPartner == "Yes")
                    strSendTo = "Partner";
                else if (strManager == "Yes")
                    strSendTo = "Manager";

                if (strStaff == "Yes")
                    strSendTo = "Staff";

                // Reads the stored AmountDue for this section, client and recipient type. The
                // where text is joined from the integer client ID and the fixed SendTo value.
                double dblAmountDue = RelateFunctions.GetDoubleFieldValue("AlertData", "AmountDue", " Where Section='Quotes' and  ClientID= " + intClientid + " and SendTo = '" + strSendTo + "'");
                dblAmountDue = Math.Round(dblAmountDue, 2);

                // Compares the rounded values exactly. Example: with 600.00 stored, a new
                // difference of 600.00 adds nothing; once another 150.00 is billed the difference
                // is 450.00, so an alert is built. A client whose quotes drop out of the query is
                // never visited, so its stored value stays as it was.
                if (dblDiff != dblAmountDue)
                {
                    // Called before any text is built, so the new difference is handed over even
                    // when the contact has no email or phone and no text results.
                    InsertQuotesData("Quotes", intClientid, dblDiff, strSendTo);

                    string strSMSFirstName = ""; string strEmailFirstName = "";

                    string cellnamepartner = "";
                    string cellphonePartner = "";
                    string cellemailpartner = "";
                    string cellnameManager = "";
                    string cellphoneManager = "";
                    string cellemailManager = "";

                    // Unlike ClientID above, these reads are NULL-safe: 0 skips the lookup and
                    // leaves that contact's strings empty, which blocks its branches below.
                    intPartnerid = System.Convert.ToInt32(dr.Field<int?>("PartnerID") ?? 0);
                    intManagerid = System.Convert.ToInt32(dr.Field<int?>("ManagerID") ?? 0);

                    if (intManagerid > 0)
                    {
                        GetContactDetails(intManagerid, ref cellphoneManager, ref cellemailManager, ref cellnameManager);
                    }

                    if (intPartnerid > 0)
                    {
                        GetContactDetails(intPartnerid, ref cellphonePartner, ref cellemailpartner, ref cellnamepartner);
                    }


                    // Email text needs a non-empty email for the contact; SMS text below needs a
                    // non-empty phone.
                    if (ByEmail == "Yes")
                    {
                        //Partner
                        if (cellemailpartner.Trim() != "" & strPartner == "Yes")
                        {
                            // The name in the text comes from the Staff row's FirstName for the
                            // partner's ID, not from the name GetContactDetails returned; the
                            // manager branch does the same with its ID.
                            strEmailFirstName = RelateFunctions.GetString("Staff", "FirstName", intPartnerid);
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructQuotesEmailBodyMultiple("Quotes", strClientName, strEmailFirstName, dblSumAmount, dblTransAmount, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructQuotesEmailBody("Fees", strClientName, strEmailFirstName, dblSumAmount, dblTransAmount, ref strSub);

                        }
                        //Manager
                        if (cellemailManager.Trim() != "" & strManager == "Yes")
                        {
                            strEmailFirstName = RelateFunctions.GetString("Staff", "FirstName", intManagerid);
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructQuotesEmailBodyMultiple("Quotes", strClientName, strEmailFirstName, dblSumAmount, dblTransAmount, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructQuotesEmailBody("Quotes", strClientName, strEmailFirstName, dblSumAmount, dblTransAmount, ref strSub);

                        }
                    }
                    if (BySMS == "Yes")
                    {
                        //Partner
                        if (cellphonePartner.Trim() != "" & strPartner == "Yes")
                        {
                            strSMSFirstName = RelateFunctions.GetString("Staff", "FirstName", intPartnerid);
                            strSMSBody = strSMSBody + ConstructQuotesSMSBody("Quotes", strClientName, strSMSFirstName, dblSumAmount, dblTransAmount);
                        }
                        //Manager
                        if (cellphoneManager.Trim() != "" & strManager == "Yes")
                        {
                            strSMSFirstName = RelateFunctions.GetString("Staff", "FirstName", intManagerid);
                            strSMSBody = strSMSBody + ConstructQuotesSMSBody("Quotes", strClientName, strSMSFirstName, dblSumAmount, dblTransAmount);
                        }

                    }

                }
                RelateFunctions.WriteToLogFile("Construct Quotes data Just Once ended");
            }
        }
        /// <summary>
        /// Loads every staff row and sends each chosen staff member, partner and manager one
        /// timesheet alert built from the staff rows that concern them. boolJustOnce is passed on
        /// to ConstructTimesheetData, which then records each alert and skips those already sent.
        /// </summary>
        private void FetchTimesheetData(string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, bool boolJustOnce)
        {

            DataTable dtClient = new DataTable();

            // No filter: every staff row is read, and ConstructTimesheetData decides for each
            // staff member whether anything is reported.
            string strsql = "Select ID,Name,PartnerID,ManagerID from Staff ";
            SqlCommand objComm = new SqlCommand(strsql, objConnection);
            SqlDataAdapter objDataAdapt = new SqlDataAdapter(objComm);
            try
            {
                if (objConnection.State == ConnectionState.Open)
                    objConnection.Close();
                objConnection.Open();
                objDataAdapt.Fill(dtClient);
            }
            catch
            {
                // A failure to open or fill is dropped. If Open fails, the staff table stays empty
                // and nothing is sent.
                Cursor.Current = Cursors.Default;
            }
            objConnection.Close();
            objComm.Dispose();


            if (dtClient.Rows.Count > 0)
            {
                System.Collections.ArrayList dtStaffs = new System.Collections.ArrayList();

                System.Collections.ArrayList dtPartners = new System.Collections.ArrayList();
                System.Collections.ArrayList dtManagers = new System.Collections.ArrayList();

                int intid = 0; int intPartnerid = 0; int intManagerid = 0;
                foreach (DataRow dr in dtClient.Rows)
                {
                    //Staff
                    if (strStaff == "Yes")
                    {
                        // A non-positive ID is never added, and each ID is added once.
                        intid = System.Convert.ToInt32(dr["ID"]);
                        if (!dtStaffs.Contains(intid))
                        {
                            if (intid > 0)
                                dtStaffs.Add(intid);
                        }
                    }
                    //Partner
                    if (strPartner == "Yes")
                    {
                        // Convert.ToInt32 throws on DBNull, so with the partner flag on, a staff
                        // row with a NULL PartnerID ends the method here. A stored 0 is accepted
                        // and skipped. The same holds for ManagerID below.
                        intPartnerid = System.Convert.ToInt32(dr["PartnerID"]);
                        if (!dtPartners.Contains(intPartnerid))
                        {
                            if (intPartnerid > 0)
                                dtPartners.Add(intPartnerid);
                        }
                    }
                    //Manager
                    if (strManager == "Yes")
                    {
                        intManagerid = System.Convert.ToInt32(dr["ManagerID"]);
                        if (!dtManagers.Contains(intManagerid))
                        {
                            if (intManagerid > 0)
                                dtManagers.Add(intManagerid);
                        }
                    }
                }

                int rowscountStaff = 0; int rowscount1 = 0; int rowsCount2 = 0;
                rowscount1 = dtClient.Select("PartnerID = " + intPartnerid).Length;
                rowsCount2 = dtClient.Select("ManagerID = " + intManagerid).Length;
                // Each staff member's table holds the rows with that ID, so the staff alert covers
                // only their own timesheet.
                foreach (object staffobj in dtStaffs)
                {
                    DataTable dtTemp = new DataTable();

                    string strsubjectline = ""; string strfullbody = ""; string strMessage = "";
                    string strCellName = "";
                    string strCellPhoneNo = "";
                    string strCellEmail = "";

                    DataRow[] drStaff = dtClient.Select("ID = " + staffobj);
                    if (drStaff.Length > 0)
                        dtTemp = drStaff.CopyToDataTable<DataRow>();

                    // Fills phone, email and name in that order.
                    GetContactDetails(System.Convert.ToInt32(staffobj), ref strCellPhoneNo, ref strCellEmail, ref strCellName);

                    rowscountStaff = dtTemp.Rows.Count;

                    // The final argument is passed on as the SendTo value for
                    // InsertTimeSheetAlertData.
                    ConstructTimesheetData(dtTemp, boolJustOnce, "", "", strStaff, ByEmail, BySMS, rowscountStaff, ref strsubjectline, ref strfullbody, ref strMessage, "Staff");

                    // As in the quote senders, only a multi-row body gets the greeting and
                    // sign-off added here.
                    if (rowscountStaff > 1 & strfullbody.Trim() != "")
                    {
                        strfullbody = "Dear " + strCellName + ",\n\n" + strfullbody;
                        strfullbody = strfullbody + "Regards,\n" + AccountName;
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Staff", "Timesheet");
                    }
                    else if (strfullbody.Trim() != "")
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Staff", "Timesheet");

                    if (strMessage.Trim() != "")
                    {
                        SendMessage(strCellPhoneNo, strMessage, "Staff", strCellName);
                    }
                }


                // A partner's table holds every staff member who names that partner, so the
                // partner gets one section for each such staff member.
                foreach (object Partnerobj in dtPartners)
                {
                    DataTable dtTemp = new DataTable();

                    string strsubjectline = ""; string strfullbody = ""; string strMessage = "";
                    string strCellName = "";
                    string strCellPhoneNo = "";
                    string strCellEmail = "";

                    DataRow[] drPartner = dtClient.Select("PartnerID = " + Partnerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    GetContactDetails(System.Convert.ToInt32(Partnerobj), ref strCellPhoneNo, ref strCellEmail, ref strCellName);

                    // rowscount1 is reused as this partner's row count, which picks the layout and
                    // decides whether the greeting is added.
                    rowscount1 = dtTemp.Rows.Count;

                    ConstructTimesheetData(dtTemp, boolJustOnce, strPartner, "", "", ByEmail, BySMS, rowscount1, ref strsubjectline, ref strfullbody, ref strMessage, "Partner");

                    if (rowscount1 > 1 & strfullbody.Trim() != "")
                    {
                        strfullbody = "Dear " + strCellName + ",\n\n" + strfullbody;
                        strfullbody = strfullbody + "Regards,\n" + AccountName;
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Partner", "Timesheet");
                    }
                    else if (strfullbody.Trim() != "")
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Partner", "Timesheet");

                    if (strMessage.Trim() != "")
                    {
                        SendMessage(strCellPhoneNo, strMessage, "Partner", strCellName);
                    }
                }

                // Same as the partner loop, keyed on ManagerID.
                foreach (object Managerobj in dtManagers)
                {
                    DataTable dtTemp = new DataTable();

                    string strsubjectline = ""; string strfullbody = ""; string strMessage = "";
                    string strCellName = "";
                    string strCellPhoneNo = "";
                    string strCellEmail = "";

                    DataRow[] drPartner = dtClient.Select("ManagerID = " + Managerobj);
                    if (drPartner.Length > 0)
                        dtTemp = drPartner.CopyToDataTable<DataRow>();

                    GetContactDetails(System.Convert.ToInt32(Managerobj), ref strCellPhoneNo, ref strCellEmail, ref strCellName);

                    rowsCount2 = dtTemp.Rows.Count;

                    ConstructTimesheetData(dtTemp, boolJustOnce, "", strManager, "", ByEmail, BySMS, rowsCount2, ref strsubjectline, ref strfullbody, ref strMessage, "Manager");

                    if (rowsCount2 > 1 & strfullbody.Trim() != "")
                    {
                        strfullbody = "Dear " + strCellName + ",\n\n" + strfullbody;
                        strfullbody = strfullbody + "Regards,\n" + AccountName;
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Manager", "Timesheet");
                    }
                    else if (strfullbody.Trim() != "")
                        SendMail(strCellEmail, strfullbody, strCellName, strsubjectline, "Manager", "Timesheet");

                    if (strMessage.Trim() != "")
                    {
                        SendMessage(strCellPhoneNo, strMessage, "Manager", strCellName);
                    }
                }
            }
        }
        /// <summary>
        /// For each staff row, reads that staff member's timesheet units and transaction value for
        /// the batch week and, when boolJustOnce is set, records the alert. It then appends email
        /// and SMS sections for the chosen recipient type to the ref strings.
        /// </summary>
        private void ConstructTimesheetData(DataTable dtStaff, bool boolJustOnce, string strPartner, string strManager, string strStaff, string ByEmail, string BySMS, int intRecCount, ref string strSub, ref string strEmailBody, ref string strSMSBody, string strSendTo)
        {

            foreach (DataRow dr in dtStaff.Rows)
            {
                RelateFunctions.WriteToLogFile("Construct Timesheet data started");

                int intStaffid = System.Convert.ToInt32(dr.Field<int>("ID"));

                // GetTSMSettings takes no arguments, so the static staff ID and connection string
                // are set for this row first. After the call they keep this staff member's values
                // until the next row overwrites them.
                RelateFunctions.intDRIVEStaffID = intStaffid;
                RelateFunctions.strConnectionString = objConnection.ConnectionString;
                RelateFunctions.GetTSMSettings();

                double dbltimesheetTotalUnits = 0;
                double dblSumOfTransValues = 0;
                int intWeekId = 0;
                // Fills the total units, the sum of transaction values and the week number through
                // the ref arguments.
                GetBatchAccountableUnits(intStaffid, ref dbltimesheetTotalUnits, ref dblSumOfTransValues, ref intWeekId);

                string strWeek = "";
                // Builds the week key as week number, slash, current year: week 14 gives "14/"
                // followed by the year from the clock, not a year taken from the week.
                strWeek = intWeekId + "/" + System.DateTime.Now.Year.ToString();
                if (boolJustOnce) //Insert data into AlertData Table
                {
                    // The insert's result goes into the form field boolAlreadySend, which the
                    // check below reads.
                    clsAlertManagerSettings objSettings = new clsAlertManagerSettings();
                    objSettings.sqlConn = RelateVariables.Conn;
                    boolAlreadySend = objSettings.InsertTimeSheetAlertData(intStaffid, strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strSendTo);
                }
                // This skip comes after the insert, so a week with no positive transaction value
                // is still passed to InsertTimeSheetAlertData but produces no text.
                if (dblSumOfTransValues <= 0)
                    continue;

                // boolAlreadySend is a form field shared across calls. When boolJustOnce is false
                // it may hold an older value, but the & with false makes that value irrelevant.
                if (boolAlreadySend & boolJustOnce)
                    continue;

                int intPartnerid = 0;
                int intManagerid = 0;
                string strPartnerName = "";
                string strPartnerEmail = "";
                string strPartnerMobile = "";

                string strManagerName = "";
                string strManagerEmail = "";
                string strManagerMobile = "";
                string strCurrentStaffName = "";
                string strCurrentStaffFirstName = "";
                string strCurrentStaffMobile = "";
                string strCurrentStaffEmail = "";

                // Name, first name, mobile and email are looked up by staff ID; the row's own Name
                // column is not used.
                strCurrentStaffName = RelateFunctions.GetString("Staff", "Name", intStaffid);
                strCurrentStaffFirstName = RelateFunctions.GetString("Staff", "FirstName", intStaffid);
                strCurrentStaffMobile = RelateFunctions.GetString("Staff", "Mobile1", intStaffid);
                strCurrentStaffEmail = RelateFunctions.GetString("Staff", "Email1", intStaffid);

                // The partner and manager IDs are read from Staff again rather than taken from the
                // row.
                intPartnerid = RelateFunctions.GetID("Staff", "PartnerID", intStaffid);
                intManagerid = RelateFunctions.GetID("Staff", "ManagerID", intStaffid);

                if (intManagerid > 0)
                {
                    GetContactDetails(intManagerid, ref strManagerName, ref strManagerEmail, ref strManagerMobile);
                }

                if (intPartnerid > 0)
                {
                    GetContactDetails(intPartnerid, ref strPartnerName, ref strPartnerEmail, ref strPartnerMobile);
                }

                if (ByEmail == "Yes")
                {
                    //Partner
                    if (strPartnerEmail.Trim() != "" & strPartner == "Yes")
                    {
                        // A staff member who is their own partner gets no partner section about
                        // themselves; the manager check below does the same.
                        if (intStaffid != intPartnerid)
                        {
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructTimeSheetEmailBodyMultiple("Partner", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strPartnerMobile, strCurrentStaffName, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructTimeSheetEmailBody("Partner", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strPartnerMobile, strCurrentStaffName, ref strSub);
                        }
                    }

                    //Manager
                    if (strManagerEmail.Trim() != "" & strManager == "Yes")
                    {
                        if (intStaffid != intManagerid)
                        {
                            if (intRecCount > 1)
                                strEmailBody = strEmailBody + ConstructTimeSheetEmailBodyMultiple("Manager", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strManagerMobile, strCurrentStaffName, ref strSub);
                            else
                                strEmailBody = strEmailBody + ConstructTimeSheetEmailBody("Manager", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strManagerMobile, strCurrentStaffName, ref strSub);
                        }
                    }


                    //Staff
                    if (strStaff == "Yes")
                    {
                        // The staff section is added on the flag alone, without checking an email,
                        // and names the staff member by first name.
                        if (intRecCount > 1)
                            strEmailBody = strEmailBody + ConstructTimeSheetEmailBodyMultiple("Staff", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strPartnerMobile, strCurrentStaffFirstName, ref strSub);
                        else
                            strEmailBody = strEmailBody + ConstructTimeSheetEmailBody("Staff", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strPartnerMobile, strCurrentStaffFirstName, ref strSub);
                    }
                }
                if (BySMS == "Yes")
                {
                    //Partner
                    if (strPartnerName.Trim() != "" & strPartner == "Yes")
                    {
                        if (intStaffid != intPartnerid)
                        {
                            strSMSBody = strSMSBody + ConstructTimeSheetSMSBody("Partner", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strPartnerMobile, strCurrentStaffName);
                        }
                    }
                    //Manager
                    if (strManagerName.Trim() != "" & strManager == "Yes")
                    {
                        if (intStaffid != intManagerid)
                        {
                            strSMSBody = strSMSBody + ConstructTimeSheetSMSBody("Manager", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strManagerMobile, strCurrentStaffName);
                        }
                    }



                    //Staff
                    if (strStaff == "Yes")
                    {
                        // As with email, the staff SMS section depends only on the flag.
                        strSMSBody = strSMSBody + ConstructTimeSheetSMSBody("Staff", strWeek, dbltimesheetTotalUnits, dblSumOfTransValues, strCurrentStaffFirstName, strCurrentStaffName);
                    }
                }
                RelateFunctions.WriteToLogFile("Construct Timesheet data ended");
            }
        }
            


        #endregion

        #region Form Events
        /// <summary>
        /// DoEvents before and after the run lets the form repaint and handle input around what can
        /// be a long synchronous run. The progress bar is then set full to show the pass is
        /// finished. The timer that TransferAll switches off is switched back on even when the
        /// pass throws, so the next tick still comes.
        /// </summary>
        private void RemTimer_Tick(object sender, EventArgs e)
        {
            Application.DoEvents();
            try
            {
                TransferAll();
            }
            finally
            {
                RemTimer.Enabled = true;
            }
            Application.DoEvents();
            pbrMail.Value = 100;
        }

        
        #endregion

        /// <summary>
        /// Returns true only between 00:01 and 00:30 local time, and only when the daily flag for
        /// this section and recipient type is not set; a set flag means that pair is done for the
        /// window. Outside the window it clears every flag and returns false, so each night's
        /// window starts with all flags clear. Nothing here sets a flag to true.
        /// </summary>
        bool boolSendDaily(string strSection, string strSendTo)
        {
            DateTime objDate; objDate = new DateTime();
            objDate = DateTime.Now;

            // Example: 00:00 and 00:31 fall outside the window and clear the flags, while 00:01
            // and 00:30 are inside.
            if (objDate.Hour == 0 && (objDate.Minute >= 1 && objDate.Minute <= 30))
            {
                // Each section block returns false only for a recipient type whose flag is set;
                // other types fall through the remaining blocks.
                if (strSection == "Diary")
                {
                    if (boolSendDiaryDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendDiaryDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendDiaryDailyManager && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "Timesheet")
                {
                    if (boolSendTimesheetDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendTimesheetDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendTimesheetDailyManager && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "Deadlines")
                {
                    if (boolSendDeadlineDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendDeadlineDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendDeadlineDailyManager && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "FeesBudget")
                {
                    if (boolSendFeesDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendFeesDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendFeesDailyManager && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "JobFeesBudget")
                {
                    if (boolSendFeesDailyStaffJob && strSendTo == "Staff")
                        return false;
                    if (boolSendFeesDailyPartnerJob && strSendTo == "Partner")
                        return false;
                    if (boolSendFeesDailyManagerJob && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "WIPBudget")
                {
                    if (boolSendWIPDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendWIPDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendWIPDailyManager && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "JobWIPBudget")
                {
                    if (boolSendWIPDailyStaffJob && strSendTo == "Staff")
                        return false;
                    if (boolSendWIPDailyPartnerJob && strSendTo == "Partner")
                        return false;
                    if (boolSendWIPDailyManagerJob && strSendTo == "Manager")
                        return false;
                }

                if (strSection == "Quotes")
                {
                    if (boolSendQuoteDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendQuoteDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendQuoteDailyManager && strSendTo == "Manager")
                        return false;
                }

                // The section name is matched exactly, as TransferAll passes it.
                if (strSection == "Credit Control")
                {
                    if (boolSendCCDailyStaff && strSendTo == "Staff")
                        return false;
                    if (boolSendCCDailyPartner && strSendTo == "Partner")
                        return false;
                    if (boolSendCCDailyManager && strSendTo == "Manager")
                        return false;
                }
                // Reached when no matching flag is set, including for a section name or recipient
                // type that no block knows.
                return true;
            }
            else
            {
                // All 27 flags, nine sections for each of the three recipient types, are cleared
                // together on every call outside the window.
                boolSendFeesDailyPartner = false; boolSendFeesDailyPartnerJob = false; boolSendWIPDailyPartner = false; boolSendWIPDailyPartnerJob = false;
                boolSendDeadlineDailyPartner = false; boolSendTimesheetDailyPartner = false; boolSendDiaryDailyPartner = false; boolSendQuoteDailyPartner = false; boolSendCCDailyPartner = false;

                boolSendFeesDailyManager = false; boolSendFeesDailyManagerJob = false; boolSendWIPDailyManager = false; boolSendWIPDailyManagerJob = false;
                boolSendDeadlineDailyManager = false; boolSendTimesheetDailyManager = false; boolSendDiaryDailyManager = false; boolSendQuoteDailyManager = false; boolSendCCDailyManager = false;

                boolSendFeesDailyStaff = false; boolSendFeesDailyStaffJob = false; boolSendWIPDailyStaff = false; boolSendWIPDailyStaffJob = false;
                boolSendDeadlineDailyStaff = false; boolSendTimesheetDailyStaff = false; boolSendDiaryDailyStaff = false; boolSendQuoteDailyStaff = false; boolSendCCDailyStaff = false;

                return false;
            }
        }


    }
}
