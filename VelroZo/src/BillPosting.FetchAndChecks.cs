/*
 * Loads a posted sales invoice from the SQL Server journal into the shared fields of BillPosting,
 * and looks up default analysis and VAT settings from the client or its job. It also answers
 * yes/no questions about the bill (duplicate number, client has jobs, deletable, editable,
 * adjusted, paid) and moves WIP allocation amounts inside the caller's SQLTran transaction. Most
 * methods use the shared Connection, opening it only if it is closed and leaving it open. The
 * deletable, editable, adjusted and paid checks instead open their own connection from the same
 * connection string. ID must be set before the checks and WIP updates run, either by FetchData
 * from the Master Control row or by GetJournalID from TranID. SQL failures are caught, the
 * exception text goes into ErrorMsg, and the method returns false or 0, or simply returns when it
 * is void.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class BillPosting
    {
        /// <summary>
        /// Function to get bill information from the database
        /// </summary>
        public bool FetchData()
        {
            // Only the success path resets the cursor to Default; the catch block returns with the
            // wait cursor still set.
            Cursor.Current = Cursors.WaitCursor;

            // The split flag is cleared before any rows are read, so a VAT row read before the
            // Master Control row sees false rather than a value from a previous load.
            boolIsSplitted = false;

            // VATAmount is built up with += across every VAT row, so it must start at zero. For
            // example, VAT rows of 20.00 and 5.00 give 25.00.
            VATAmount = 0;

            string strQuery = "";


            //MASTER CONTROL & VAT RECORD
            strQuery = "SELECT J.ID, J.TRANID, J.DOCNO, J.REFNO, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, ";
            strQuery += "J.TRANTYPE, J.TRANSUBTYPE, J.CLIENTID, J.JOBID, J.NOMINALID,";
            strQuery += "J.ANALYSISID, J.DEBIT, J.CREDIT, J.NETAMOUNT, J.VATID, J.VATAMOUNT,";
            strQuery += "J.GROSSAMOUNT, J.NARRATION, J.DISCAMOUNT, J.PROFORMABILL, J.IGNOREWIP,J.CurrentStatus,J.DraftedByID,J.DraftDate,J.ReviewedByID,J.ReviewDate,J.ApprovedByID,J.ApproveDate,J.SignOffByID,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID, J.FixedBill,";
            strQuery += "J.CREATEDON, J.CREATEDBY, J.TEMPLATEID, V.CODE AS VATCODE, J.VATDATE, ";
            strQuery += "V.RATE AS VATRATE, J.YEARFLAG,J.CONVERSIONRATE,J.STATUS FROM JOURNAL J ";
            strQuery += "LEFT JOIN VATRATE V ON (J.VATID = V.ID) ";
            strQuery += "LEFT JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO ";
            // Every journal row of the transaction comes back here (Master Control, VAT, Analysis
            // and any others), each one joined to its VAT rate and period description. The loop
            // below works out what each row is from TRANSUBTYPE.
            strQuery += "WHERE J.TRANID=@TRANID AND J.TRANTYPE='Sales Invoice'";
            // The shared connection is opened only when it is closed, and this method never closes
            // it.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            // One command object serves both this query and the linked-client query below, with
            // its parameters cleared in between.
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            SqlDataReader dtrJournal = null;

            try
            {
                cmd.CommandText = strQuery;
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                cmd.Parameters["@TRANID"].Value = TranID;

                dtrJournal = cmd.ExecuteReader();

                // Rows arrive in no set order, so a later row can overwrite fields set by an
                // earlier one.
                while (dtrJournal.Read())
                {
                    // Master Control is matched exactly as written, while VAT and ANALYSIS are
                    // matched in upper case.
                    if (dtrJournal["TranSubType"].ToString() == "Master Control")
                    {
                        //M
                        ID = int.Parse(dtrJournal["ID"].ToString());
                        // ID, ClientID and JobID are parsed without a DBNull check, so the Master
                        // Control row must carry numeric values in these columns.
                        ClientID = int.Parse(dtrJournal["ClientID"].ToString());
                        JobID = int.Parse(dtrJournal["JobID"].ToString());

                        TranType = "Sales Invoice";
                        // When ANALYSISID is null, DefAnalysisID keeps whatever value it already
                        // held, and the split test below uses that value.
                        if (dtrJournal["ANALYSISID"] != DBNull.Value)
                            DefAnalysisID = int.Parse(dtrJournal["ANALYSISID"].ToString());
                        // An analysis ID of zero on the Master Control row marks the bill as split
                        // across several analysis codes. The VAT rows below depend on this flag,
                        // and it is applied again after all rows are read, whatever their order.
                        boolIsSplitted = (DefAnalysisID == 0);
                        DocNo = dtrJournal["DocNo"].ToString();
                        REFNO = dtrJournal["REFNO"].ToString();
                        Narration = dtrJournal["Narration"].ToString();
                        // A missing transaction date is stored as DateTime.MinValue instead of
                        // being left unset.
                        if (dtrJournal["TranDate"] == System.DBNull.Value)
                            TranDate = DateTime.MinValue;
                        else
                            TranDate = System.Convert.ToDateTime(dtrJournal["TranDate"]);

                        PeriodNo = System.Convert.ToInt32(dtrJournal["PeriodNo"]);
                        // Only a YearFlag of "C" counts as the current year. Any other value,
                        // including null (which Convert.ToString turns into an empty string),
                        // becomes "L" with the description "Previous Year".
                        if (System.Convert.ToString(dtrJournal["YearFlag"]) == "C")
                        {
                            // A current-year period number of 9999 is shown as "Future Period"
                            // instead of the joined PERIODDESC.
                            if (PeriodNo == 9999)
                                PeriodDesc = "Future Period";
                            else
                                PeriodDesc = System.Convert.ToString(dtrJournal["PeriodDesc"]);
                            YearFlag = "C";
                        }
                        else
                        {
                            PeriodDesc = "Previous Year";
                            YearFlag = "L";
                        }
                        // The amounts are parsed from their string form with double.Parse, so
                        // these columns must not be null.
                        GrossAmount = double.Parse(dtrJournal["GROSSAMOUNT"].ToString());
                        NetAmount = double.Parse(dtrJournal["NETAMOUNT"].ToString());
                        DiscAmount = double.Parse(dtrJournal["DISCAMOUNT"].ToString());
                        TemplateID = int.Parse(dtrJournal["TEMPLATEID"].ToString());
                        // A null FIXEDBILL defaults to "No".
                        if (dtrJournal["FIXEDBILL"] != DBNull.Value)
                            FixedBill = dtrJournal["FIXEDBILL"].ToString();
                        else
                            FixedBill = "No";

                        if (dtrJournal["CurrentStatus"] != DBNull.Value)
                            CurrentStatus = dtrJournal["CurrentStatus"].ToString();
                        else
                            CurrentStatus = "";

                        // A null user ID on any of the workflow columns is stored as 0.
                        if (dtrJournal["DraftedByID"] != DBNull.Value)
                            intDraftedByID = int.Parse(dtrJournal["DraftedByID"].ToString());
                        else
                            intDraftedByID = 0;

                        if (dtrJournal["ReviewedByID"] != DBNull.Value)
                            intReviewedByID = int.Parse(dtrJournal["ReviewedByID"].ToString());
                        else
                            intReviewedByID = 0;

                        if (dtrJournal["ApprovedByID"] != DBNull.Value)
                            intApprovedByID = int.Parse(dtrJournal["ApprovedByID"].ToString());
                        else
                            intApprovedByID = 0;

                        if (dtrJournal["SignOffByID"] != DBNull.Value)
                            intSignOffByID = int.Parse(dtrJournal["SignOffByID"].ToString());
                        else
                            intSignOffByID = 0;
                        if (dtrJournal["PartnerID"] != DBNull.Value)
                            intPartnerID = int.Parse(dtrJournal["PartnerID"].ToString());
                        else
                            intPartnerID = 0;
                        if (dtrJournal["ManagerID"] != DBNull.Value)
                            intManagerID = int.Parse(dtrJournal["ManagerID"].ToString());
                        else
                            intManagerID = 0;
                        if (dtrJournal["LeadStaffID"] != DBNull.Value)
                            intLeadStaffID = int.Parse(dtrJournal["LeadStaffID"].ToString());
                        else
                            intLeadStaffID = 0;

                        // Unlike the user IDs, a null workflow date leaves its field untouched, so
                        // a date from an earlier load can remain in place.
                        if (dtrJournal["DraftDate"] != DBNull.Value)
                            dtDraftDate = System.Convert.ToDateTime(dtrJournal["DraftDate"].ToString());
                        if (dtrJournal["ReviewDate"] != DBNull.Value)
                            dtReviewDate = System.Convert.ToDateTime(dtrJournal["ReviewDate"].ToString());
                        if (dtrJournal["ApproveDate"] != DBNull.Value)
                            dtApproveDate = System.Convert.ToDateTime(dtrJournal["ApproveDate"].ToString());
                        if (dtrJournal["SignOffDate"] != DBNull.Value)
                            dtSignOffDate = System.Convert.ToDateTime(dtrJournal["SignOffDate"].ToString());

                        // CREATEDBY and CREATEDON are parsed without null checks, so a null in
                        // either column raises an error here.
                        CreatedBy = int.Parse(dtrJournal["CREATEDBY"].ToString());
                        CreatedOn = DateTime.Parse(dtrJournal["CREATEDON"].ToString());

                        ConversionRate = double.Parse(dtrJournal["CONVERSIONRATE"].ToString());
                        // Status is trimmed, so padding from a fixed-width column does not affect
                        // later string comparisons.
                        Status = dtrJournal["STATUS"].ToString().Trim();
                    }
                    else if (dtrJournal["TranSubType"].ToString().ToUpper() == "VAT")
                    {
                        // VAT amounts are summed over all VAT rows, whether or not the bill is
                        // split.
                        if (dtrJournal["VATAmount"] != DBNull.Value)
                            VATAmount += double.Parse(dtrJournal["VATAmount"].ToString());
                        // A single VAT row's ID, code and rate are copied only for a bill that is
                        // not split. When several VAT rows are copied, the last one read wins.
                        if (!boolIsSplitted)
                        {
                            if (dtrJournal["VATID"] != DBNull.Value)
                                VATID = int.Parse(dtrJournal["VATID"].ToString());
                            if (dtrJournal["VATCode"] != DBNull.Value)
                                VATCode = dtrJournal["VATCode"].ToString();
                            if (dtrJournal["VATRate"] != DBNull.Value)
                                VATRate = double.Parse(dtrJournal["VATRate"].ToString());
                        }
                        else
                        {
                            // A split bill has no single VAT rate, so the VAT fields are blanked.
                            VATID = 0;
                            VATCode = "";
                            VATRate = 0;
                        }
                    }
                    else if (dtrJournal["TranSubType"].ToString().ToUpper() == "ANALYSIS")
                    {
                        // The VAT date comes from Analysis rows. When several carry one, the last
                        // row read wins.
                        if (dtrJournal["VATDATE"] != DBNull.Value)
                        {
                            dtVATDate = System.Convert.ToDateTime(dtrJournal["VATDATE"].ToString());
                        }
                    }

                    // These two fields are read from every row, not only the Master Control row,
                    // so the last row returned sets their values.
                    ProformaBill = dtrJournal["PROFORMABILL"].ToString();
                    IgnoreWIP = dtrJournal["IGNOREWIP"].ToString();
                }
                // The reader must be closed before the same command runs another reader on this
                // connection.
                dtrJournal.Close();
                // This repeats the split-bill VAT reset after all rows are read, which covers VAT
                // rows that came before the Master Control row and copied their VAT details.
                if (boolIsSplitted)
                {
                    VATID = 0;
                    VATCode = "";
                    VATRate = 0;
                }

                //check if it is a linked client.
                strQuery = "";
                // Finds the child clients linked for billing under the given master client.
                strQuery = "Select C.ID From Client C, ClientLink CL Where ";
                strQuery += "C.ID=CL.ChildID and CL.LinkType='Linked for Billing' and ";
                strQuery += "CL.MasterID = @CLIENTID";

                cmd.CommandText = strQuery;
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                // The master client ID is taken from intClientID.
                cmd.Parameters["@CLIENTID"].Value = intClientID;

                dtrJournal = cmd.ExecuteReader();
                int intCnt = 0;
                strClientLink = "";
                while (dtrJournal.Read())
                {
                    // The child IDs are joined into one list. For example, IDs 12 and 15 give
                    // "12,15,", which the next step trims to "12,15".
                    strClientLink = strClientLink + dtrJournal["ID"].ToString()+",";
                    intCnt++;
                }
                //remove the last ","
                if (strClientLink != "")
                    strClientLink = strClientLink.Substring(0, strClientLink.Length - 1).Trim();

                // boolIsLink is set from the links found for this load.
                boolIsLink = (intCnt > 0);

                dtrJournal.Close();
                // Only the command is disposed here; the shared connection stays open for later
                // calls.
                cmd.Dispose();
                cmd = null;

                // GetAdjustedAlloc runs only after every journal field above has been loaded.
                GetAdjustedAlloc();

                Cursor.Current = Cursors.Default;

                return true;
            }
            catch (SqlException sqle)
            {
                // The full exception text is kept in ErrorMsg, and false tells the caller that
                // loading failed.
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns the nominal analysis ID for the bill. For ClientJobType "Job" it uses the job's
        /// NOMINALID when that is positive, otherwise the client's. For example, a job with no
        /// matching row leaves 0, so a client NOMINALID of 40 is used. The result is also stored in
        /// DefAnalysisID.
        /// </summary>
        public int GetDefaultAnalysis(string ClientJobType)
        {
            Cursor.Current = Cursors.WaitCursor;
            int intClientNominalID = 0;
            string strQuery = "";
            // DefAnalysisID is cleared first, so a job lookup that finds nothing triggers the
            // client fallback below.
            DefAnalysisID = 0;

            // The inner join drops a client whose NOMINALID has no NOMINALANALYSIS row. When that
            // happens intClientNominalID stays zero.
            strQuery = "SELECT C.NOMINALID, NA.CODE FROM CLIENT C, NOMINALANALYSIS NA WHERE NA.ID=C.NOMINALID AND C.ID=@ID";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);

            try
            {
                SqlDataReader dtrClient = null;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ClientID;
                dtrClient = cmd.ExecuteReader();
                DefAnalysisID = 0;
                // If more than one row is returned, the last one read wins.
                while (dtrClient.Read())
                {
                    intClientNominalID = int.Parse(dtrClient["NOMINALID"].ToString());
                }
                dtrClient.Close();

                // Only the exact string "Job" queries the job. Any other value goes straight to
                // the client's nominal ID.
                if (ClientJobType == "Job")
                {
                    strQuery = "SELECT J.NOMINALID, NA.CODE FROM JOB J, NOMINALANALYSIS NA WHERE NA.ID=J.NOMINALID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";

                    cmd.CommandText = strQuery;
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    cmd.Parameters["@JOBID"].Value = JobID;
                    dtrClient = cmd.ExecuteReader();
                    while (dtrClient.Read())
                    {
                        // The job row must belong to the same client; a JobID under a different
                        // client matches nothing and leaves 0.
                        DefAnalysisID = int.Parse(dtrClient["NOMINALID"].ToString());
                    }
                    dtrClient.Close();
                }

                // Zero or a negative value from the job falls back to the client's value, which
                // may itself be 0 when the client lookup also found nothing.
                if (DefAnalysisID <= 0)
                {
                    DefAnalysisID = intClientNominalID;
                }

                Cursor.Current = Cursors.Default;

                cmd.Dispose();
                cmd = null;
                return DefAnalysisID;
            }
            catch (SqlException sqle)
            {
                // On a SQL error the method returns 0, the same value as "no default found", so
                // only ErrorMsg tells the two cases apart.
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                cmd = null;
                return 0;
            }
        }

        /// <summary>
        /// Chooses the bill's default VAT the same way GetDefaultAnalysis chooses the analysis: the
        /// job's VAT when ClientJobType is "Job" and it finds a positive ID, otherwise the
        /// client's. The ID, code and rate are written to VATID, VATCode and VATRate as one set,
        /// and the ID is returned.
        /// </summary>
        public int GetDefaultVAT(string ClientJobType)
        {
            Cursor.Current = Cursors.WaitCursor;
            int intClientVATID = 0;
            string strClientVATCode = "", strQuery = "";
            double dblClientVATRate = 0;
            // All three VAT fields are cleared first, so a failed job lookup leaves none of them
            // from an earlier call.
            VATID = 0;
            VATCode = "";
            VATRate = 0;

            strQuery = "SELECT C.VATID, VR.CODE, VR.RATE FROM CLIENT C, VATRATE VR WHERE VR.ID=C.VATID AND C.ID=@ID";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);

            try
            {
                SqlDataReader dtrClient = null;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ClientID;
                dtrClient = cmd.ExecuteReader();
                VATID = 0;
                while (dtrClient.Read())
                {
                    intClientVATID = int.Parse(dtrClient["VATID"].ToString());
                    strClientVATCode = dtrClient["CODE"].ToString().Trim();
                    // The rate is parsed from trimmed text, so a null RATE on a matched row raises
                    // an error here.
                    dblClientVATRate = double.Parse(dtrClient["RATE"].ToString().Trim());
                }
                dtrClient.Close();

                if (ClientJobType == "Job")
                {
                    strQuery = "SELECT J.VATID, VR.CODE, VR.RATE FROM JOB J, VATRATE VR WHERE VR.ID=J.VATID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";

                    cmd.CommandText = strQuery;
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    cmd.Parameters["@JOBID"].Value = JobID;
                    dtrClient = cmd.ExecuteReader();
                    // The job's VAT goes straight into the shared fields, and the client values
                    // are kept aside in locals for the fallback below.
                    while (dtrClient.Read())
                    {
                        VATID = int.Parse(dtrClient["VATID"].ToString());
                        VATCode = dtrClient["CODE"].ToString().Trim();
                        VATRate = double.Parse(dtrClient["RATE"].ToString().Trim());
                    }
                    dtrClient.Close();
                }

                // The fallback copies the ID, code and rate together, so the three always describe
                // the same VAT row. For example, a job with no VAT row uses the client's VATID 2
                // with that row's code and rate.
                if (VATID <= 0)
                {
                    VATID = intClientVATID;
                    VATCode = strClientVATCode;
                    VATRate = dblClientVATRate;
                }

                Cursor.Current = Cursors.Default;

                cmd.Dispose();
                cmd = null;
                return VATID;
            }
            catch (SqlException sqle)
            {
                // On error the method returns 0, while the VAT fields keep whatever they held when
                // the failure happened.
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                cmd = null;
                return 0;
            }
        }

        /// <summary>
        /// Returns true when a sales invoice Master Control row already uses DocumentNo.
        /// </summary>
        public bool IsBillDuplicate(string Mode, string DocumentNo)
        {
            // In Edit mode the check is skipped and false returned, so a bill being edited is
            // never reported as a duplicate of its own number.
            if (Mode == "Edit")
                return false;

            bool blnCheck = false;
            string strQuery = "";

            // The count covers every sales invoice, not just this client's, so document numbers
            // must be unique across all bills.
            strQuery = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Sales Invoice' AND TRANSUBTYPE='Master Control' ";
            strQuery += "AND DOCNO = @DOCNO";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            try
            {
                SqlDataReader dtrDocNo = null;
                cmd.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                cmd.Parameters["@DOCNO"].Value = DocumentNo;
                dtrDocNo = cmd.ExecuteReader();
                // COUNT(*) always returns exactly one row, so this loop runs once.
                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["CNT"] != DBNull.Value)
                    {
                        if (int.Parse(dtrDocNo["CNT"].ToString()) > 0)
                        {
                            blnCheck = true;
                            break;
                        }
                    }
                }
                dtrDocNo.Close();
                cmd.Dispose();
                cmd = null;

                return blnCheck;
            }
            catch (SqlException sqle)
            {
                // A SQL error returns false, the same answer as "not a duplicate"; ErrorMsg holds
                // the reason.
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns true when at least one JOB row belongs to intClientID, and false when there is
        /// none or a SQL error occurs.
        /// </summary>
        public bool IsClientWithJob()
        {
            bool blnCheck = false;
            string strQuery = "";

            strQuery = "SELECT COUNT(*) AS CNT FROM JOB WHERE CLIENTID=@CLIENTID";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            try
            {
                SqlDataReader dtrDocNo = null;
                cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                cmd.Parameters["@CLIENTID"].Value = intClientID;
                dtrDocNo = cmd.ExecuteReader();
                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["CNT"] != DBNull.Value)
                    {
                        if (int.Parse(dtrDocNo["CNT"].ToString()) > 0)
                        {
                            blnCheck = true;
                            break;
                        }
                    }
                }
                dtrDocNo.Close();
                cmd.Dispose();
                cmd = null;

                return blnCheck;
            }
            catch (SqlException sqle)
            {
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Fills VATCode and VATRate from the VATRATE row for the current VATID. If no row matches,
        /// both fields keep their previous values.
        /// </summary>
        public void SetVATCodeRate()
        {
            string strQuery = "";

            // This is the reverse of GetVATID, which looks up the ID from the code and rate.
            strQuery = "SELECT CODE, RATE FROM VATRATE WHERE ID=@ID";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);

            try
            {
                SqlDataReader dtrJournal = null;
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = VATID;
                dtrJournal = cmd.ExecuteReader();
                while (dtrJournal.Read())
                {
                    VATCode = dtrJournal["CODE"].ToString().Trim();
                    VATRate = double.Parse(dtrJournal["RATE"].ToString());
                }
                dtrJournal.Close();
                cmd.Dispose();
                cmd = null;
            }
            catch (SqlException sqle)
            {
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Sets ID to the Master Control journal row of the current TranID. This gives the WIP and
        /// check methods their ID without a full FetchData. If no row matches, ID is left
        /// unchanged.
        /// </summary>
        public void GetJournalID()
        {
            string strQuery = "";

            strQuery = "SELECT ID FROM JOURNAL WHERE TRANID=@TRANID AND TRANTYPE='Sales Invoice' AND TRANSUBTYPE='Master Control'";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);

            try
            {
                SqlDataReader dtrJournal = null;
                cmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                cmd.Parameters["@TRANID"].Value = TranID;
                dtrJournal = cmd.ExecuteReader();
                while (dtrJournal.Read())
                {
                    ID = int.Parse(dtrJournal["ID"].ToString());
                }
                dtrJournal.Close();
                cmd.Dispose();
                cmd = null;
            }
            catch (SqlException sqle)
            {
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Looks up VATID from the current VATCode and VATRate. The match must be exact on both.
        /// When several rows match, the last one read wins, and when none match, VATID keeps its
        /// old value.
        /// </summary>
        public void GetVATID()
        {
            string strQuery = "";

            strQuery = "SELECT ID FROM VATRATE WHERE RATE=@RATE AND CODE=@CODE";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, Connection);

            try
            {
                SqlDataReader dtrVAT = null;
                cmd.Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@RATE", SqlDbType.Decimal));
                cmd.Parameters["@CODE"].Value = VATCode;
                // The double rate is passed as a Decimal parameter, so it must convert to the
                // stored value exactly to match, for example 17.5 matches 17.50.
                cmd.Parameters["@RATE"].Value = VATRate;
                dtrVAT = cmd.ExecuteReader();
                while (dtrVAT.Read())
                {
                    VATID = int.Parse(dtrVAT["ID"].ToString());
                }
                dtrVAT.Close();
                cmd.Dispose();
                cmd = null;
            }
            catch (SqlException sqle)
            {
                ErrorMsg = sqle.ToString();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Applies this bill's WIP allocations to the WIP rows inside SQLTran, which the caller
        /// must have started on Connection. The amounts are first summed per WIP item. Then each
        /// item's ALLOCAMOUNT is raised and its BALANCE lowered by that sum, or the opposite when
        /// AdjustMode is "Reverse". For example, allocations of 30 and 20 to WIP 7 give 50:
        /// ALLOCAMOUNT +50 and BALANCE −50, or −50 and +50 on reverse.
        /// </summary>
        public void AdjustAlloc(string AdjustMode)
        {
            SqlCommand SQLComWIP = null;
            string strQuery;
            SqlDataReader dtrData;
            DataTable dtbWIP;
            int intCount;
            
            try
            {
                strQuery = "";

                //' Calculate Allocation amounts
                strQuery = "SELECT ADJID, WIPID, SUM(AMOUNT) AS TOTAMOUNT FROM WIPALLOCATION ";
                strQuery += "WHERE ADJID=@ADJID AND ADJTRANTYPE='Bill' ";
                strQuery += "GROUP BY ADJID, WIPID";
                SQLComWIP = new SqlCommand(strQuery, Connection);
                // Commands on a connection with an open local transaction must be enrolled in it,
                // so the read runs inside SQLTran too.
                SQLComWIP.Transaction = SQLTran;
                dtrData = null;

                SQLComWIP.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                // Only rows whose ADJID is this journal's ID and whose ADJTRANTYPE is 'Bill' are
                // summed.
                SQLComWIP.Parameters["@ADJID"].Value = ID;
                dtrData = SQLComWIP.ExecuteReader();

                //' Store in datatable for less DB server load during balance update
                dtbWIP = new DataTable();
                dtbWIP.Columns.Add("ADJID", Type.GetType("System.Int32"));
                dtbWIP.Columns.Add("WIPID", Type.GetType("System.Int32"));
                dtbWIP.Columns.Add("TOTAMOUNT", Type.GetType("System.Decimal"));

                while (dtrData.Read())
                {
                    dtbWIP.Rows.Add(int.Parse(dtrData["ADJID"].ToString()), 
                                    int.Parse(dtrData["WIPID"].ToString()), 
                                    double.Parse(dtrData["TOTAMOUNT"].ToString()));
                }
                // The reader is closed before the update loop because the same command and
                // connection run the updates.
                dtrData.Close();

                if (dtbWIP.Rows.Count > 0)
                {
                    strQuery = "";
                    // Any mode other than "Reverse", including null, applies the allocation rather
                    // than undoing it.
                    if (AdjustMode == "Reverse")
                        strQuery = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT-@AMOUNT), BALANCE=(BALANCE+@AMOUNT) ";
                    else
                        strQuery = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
                    // Only WIP rows of these types are changed. A WIPID of any other type matches
                    // no row, and its amount is skipped without an error.
                    strQuery += "WHERE ID = @ID AND (TRANTYPE IN('Time','Expense','Journal') OR ";
                    strQuery += "((TRANTYPE IN('Bill','Sales Credit Note')) AND (TRANSUBTYPE='Accrued WIP')))";

                    SQLComWIP.CommandText = strQuery;
                    SQLComWIP.Parameters.Clear();
                    SQLComWIP.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    SQLComWIP.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));

                    // Each WIP item gets one UPDATE, and the two parameters are reassigned each
                    // time round.
                    for (intCount = 0; intCount < dtbWIP.Rows.Count; intCount++)
                    {
                        try
                        {
                            SQLComWIP.Parameters["@ID"].Value = int.Parse(dtbWIP.Rows[intCount]["WIPID"].ToString());
                            SQLComWIP.Parameters["@AMOUNT"].Value = double.Parse(dtbWIP.Rows[intCount]["TOTAMOUNT"].ToString());
                            SQLComWIP.ExecuteNonQuery();
                        }
                        catch (SqlException SQLErrorDB)
                        {
                            ErrorMsg = SQLErrorDB.ToString();
                            // A failed update rolls back all of SQLTran, including work done
                            // before this method. Because the method returns void, the caller can
                            // only see the failure through ErrorMsg.
                            SQLTran.Rollback();
                            SQLComWIP.Dispose();
                            return;
                        }
                    }
                }

                SQLComWIP.Dispose();
                SQLComWIP = null;
            }
            catch (SqlException SQLError)
            {
                // Errors from the summing query land here. Unlike the update loop, this path
                // leaves SQLTran as it is.
                ErrorMsg = SQLError.ToString();
                SQLComWIP.Dispose();
                SQLComWIP = null;
            }
        }

        /// <summary>
        /// Sets each WIP item's ALLOCAMOUNT to the total of all WIPALLOCATION rows for this ID,
        /// whatever their ADJTRANTYPE, inside SQLTran. Unlike AdjustAlloc, it overwrites the amount
        /// rather than adding to it, and it does not touch BALANCE. For example, allocations of 30
        /// and 20 set ALLOCAMOUNT to 50 whatever it was before.
        /// </summary>
        public bool UpdateWIPBalance()
        {
            SqlCommand SQLComWIP = null;
            string strQuery;
            SqlDataReader dtrData;
            DataTable dtbWIP;
            int intCount;

            try
            {
                strQuery = "SELECT WIPID, SUM(AMOUNT) AS TOTAMOUNT FROM WIPALLOCATION WHERE ";
                strQuery += "ADJID=@ADJID GROUP BY WIPID";
                SQLComWIP = new SqlCommand(strQuery, Connection);
                SQLComWIP.Transaction = SQLTran;
                dtrData = null;
            
                SQLComWIP.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                SQLComWIP.Parameters["@ADJID"].Value = ID;
                dtrData = SQLComWIP.ExecuteReader();

                dtbWIP = new DataTable();
                dtbWIP.Columns.Add("WIPID", Type.GetType("System.Int32"));
                dtbWIP.Columns.Add("TOTAMOUNT", Type.GetType("System.Decimal"));

                while (dtrData.Read())
                {
                    dtbWIP.Rows.Add(int.Parse(dtrData["WIPID"].ToString()), 
                                    double.Parse(dtrData["TOTAMOUNT"].ToString()));
                }
                dtrData.Close();

                if (dtbWIP.Rows.Count > 0)
                {
                    strQuery = "";
                    strQuery = "";
                    // The Accrued WIP case here allows only TRANTYPE 'Bill'. Rows outside the
                    // filter match nothing and are skipped.
                    strQuery = "UPDATE WIP SET ALLOCAMOUNT=@ALLOCAMOUNT WHERE ID=@ID ";
                    strQuery += "AND (TRANTYPE IN('Time','Expense','Journal') OR (TRANTYPE = 'Bill' AND TRANSUBTYPE='Accrued WIP'))";

                    SQLComWIP.CommandText = strQuery;
                    SQLComWIP.Parameters.Clear();
                    SQLComWIP.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    SQLComWIP.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));

                    for (intCount = 0; intCount < dtbWIP.Rows.Count; intCount++)
                    {
                        try
                        {
                            SQLComWIP.Parameters["@ID"].Value = int.Parse(dtbWIP.Rows[intCount]["WIPID"].ToString());
                            SQLComWIP.Parameters["@ALLOCAMOUNT"].Value = double.Parse(dtbWIP.Rows[intCount]["TOTAMOUNT"].ToString());
                            SQLComWIP.ExecuteNonQuery();
                        }
                        catch (SqlException SQLErrorDB)
                        {
                            ErrorMsg = SQLErrorDB.ToString();
                            // A failed update rolls back SQLTran and returns false.
                            SQLTran.Rollback();
                            SQLComWIP.Dispose();
                            SQLComWIP = null;
                            return false;
                        }
                    }
                }
                // True is returned both when every update ran and when there were no allocations
                // to apply.
                return true;
            }
            catch (SqlException SQLError)
            {
                ErrorMsg = SQLError.ToString();
                SQLComWIP.Dispose();
                SQLComWIP = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true when none of the WIP items allocated to this bill (ADJID = ID) also carries
        /// an allocation of type 'Sales Cr. Note'.
        /// </summary>
        public bool IsBillDeleteable()
        {
            int i = 0;

            string strQuery = "";

            strQuery = "Select Count(*) as TCNT from WIPALLOCATION where AdjTranType='Sales Cr. Note' and WIPID in";
            strQuery += "(Select WIPID from WIPAllocation where ADJID= @ADJID) ";

            SqlConnection objCon;
            // A separate connection is opened from the same connection string, so this query does
            // not use the shared Connection or run inside SQLTran.
            objCon = new SqlConnection(Connection.ConnectionString);
            if (objCon.State == ConnectionState.Closed)
            {
                objCon.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, objCon);
            try
            {
                SqlDataReader dtrDocNo = null;
                cmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                cmd.Parameters["@ADJID"].Value = ID;

                dtrDocNo = cmd.ExecuteReader();
                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["TCNT"] == System.DBNull.Value)
                        i = 0;
                    else
                        i = int.Parse(dtrDocNo["TCNT"].ToString());
                }
                dtrDocNo.Close();
                objCon.Close();

                // A count of zero, or a null count, means the bill can be deleted.
                if (i <= 0)
                {
                    cmd.Dispose();
                    return true;
                }

                Cursor.Current = Cursors.Default;
                cmd.Dispose();
                cmd = null;
                return false;
            }
            catch (SqlException sqle)
            {
                // A SQL error returns false, so the bill is treated as not deletable.
                ErrorMsg = sqle.ToString();
                objCon.Dispose();
                cmd.Dispose();
                cmd = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true when no WIPALLOCATION row points at the Accrued WIP bill rows that this
        /// journal (JOURNALID = ID) created in WIP. Once such a row is allocated elsewhere, the
        /// bill counts as not editable.
        /// </summary>
        public bool IsBillEditable()
        {
            int i = 0;

            string strQuery = "";

            strQuery = "SELECT COUNT(WIPID) AS TCNT FROM WIPALLOCATION WHERE WIPID IN(";
            strQuery += "SELECT ID FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE='Accrued WIP' AND JOURNALID=@JOURNALID)";

            SqlConnection objCon;
            // Like IsBillDeleteable, this runs on its own connection, outside the shared
            // Connection and SQLTran.
            objCon = new SqlConnection(Connection.ConnectionString);
            if (objCon.State == ConnectionState.Closed)
            {
                objCon.Open();
            }
            SqlCommand cmd = new SqlCommand(strQuery, objCon);
            try
            {
                SqlDataReader dtrDocNo = null;
                cmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                cmd.Parameters["@JOURNALID"].Value = ID;

                dtrDocNo = cmd.ExecuteReader();
                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["TCNT"] == System.DBNull.Value)
                        i = 0;
                    else
                        i = int.Parse(dtrDocNo["TCNT"].ToString());
                }
                dtrDocNo.Close();
                objCon.Close();

                if (i <= 0)
                {
                    cmd.Dispose();
                    return true;
                }

                Cursor.Current = Cursors.Default;
                cmd.Dispose();
                cmd = null;
                return false;
            }
            catch (SqlException sqle)
            {
                // On error the method returns false, so the bill is treated as not editable.
                ErrorMsg = sqle.ToString();
                objCon.Dispose();
                cmd.Dispose();
                cmd = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the journal row for ID has a zero ALLOCAMOUNT or does not exist, since
        /// COUNT then returns 0. It returns false when ALLOCAMOUNT is non-zero or a SQL error
        /// occurs.
        /// </summary>
        public bool IsAdjusted()
        {
            SqlCommand cmd = null;
            SqlConnection objCon = null;
            try
            {
                int i = 0;
                string strQuery = "";
                
                strQuery = "SELECT COUNT(ID) AS TCNT FROM JOURNAL WHERE ALLOCAMOUNT<>0 AND ID=@JOURNALID";

                SqlDataReader dtrDocNo = null;
                objCon = new SqlConnection(Connection.ConnectionString);
                if (objCon.State == ConnectionState.Closed)
                {
                    objCon.Open();
                }
                //for main journal file
                cmd = new SqlCommand(strQuery, objCon);
                cmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                cmd.Parameters["@JOURNALID"].Value = ID;
                dtrDocNo = cmd.ExecuteReader();

                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["TCNT"] == System.DBNull.Value)
                        i = 0;
                    else
                        i = int.Parse(dtrDocNo["TCNT"].ToString());
                }
                dtrDocNo.Close();
                objCon.Close();
                cmd.Dispose();
                cmd = null;

                // A non-zero count means an allocated amount is recorded against the journal, and
                // this gives false.
                if (i > 0)
                    return false;
                else
                    return true;
            }
            catch (SqlException sqle)
            {
                ErrorMsg = sqle.ToString();
                if (objCon != null)
                    objCon.Dispose();
                cmd.Dispose();
                cmd = null;
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the journal row for ID has a non-zero ALLOCAMOUNT and at least
        /// one Allocation row of type 'Receipt' has this journal as its DocID. It returns false
        /// otherwise or on a SQL error.
        /// </summary>
        public bool IsBillPaid()
        {
            SqlCommand cmd = null;
            SqlConnection objCon = null;
            try
            {
                int i = 0;
                string strQuery = "";

                // The inner join means a receipt allocation alone is not enough; the journal's
                // ALLOCAMOUNT must also be non-zero for the row to count.
                strQuery = "select count(DocID) as TCNT from Journal J, Allocation A Where A.DocID=J.ID and A.AdjTranType='Receipt' and J.AllocAmount<>0 and J.ID=@JOURNALID";

                SqlDataReader dtrDocNo = null;
                objCon = new SqlConnection(Connection.ConnectionString);
                if (objCon.State == ConnectionState.Closed)
                {
                    objCon.Open();
                }
                //for main journal file
                cmd = new SqlCommand(strQuery, objCon);
                cmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                cmd.Parameters["@JOURNALID"].Value = ID;
                dtrDocNo = cmd.ExecuteReader();

                while (dtrDocNo.Read())
                {
                    if (dtrDocNo["TCNT"] == System.DBNull.Value)
                        i = 0;
                    else
                        i = int.Parse(dtrDocNo["TCNT"].ToString());
                }
                dtrDocNo.Close();
                objCon.Close();
                cmd.Dispose();
                cmd = null;

                if (i > 0)
                    return true;
                else
                    return false;
            }
            catch (SqlException sqle)
            {
                // A SQL error returns false, the same answer as "not paid"; ErrorMsg keeps the
                // exception text.
                ErrorMsg = sqle.ToString();
                if (objCon != null)
                    objCon.Dispose();
                cmd.Dispose();
                cmd = null;
                return false;
            }
        }
    }
}
