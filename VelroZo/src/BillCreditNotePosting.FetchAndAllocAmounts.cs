/*
 * Loads a sales credit note's Master Control journal row into the object's fields. It also looks
 * up default nominal analysis and VAT settings for the note's client or job, checks whether a
 * document number is already taken, and adjusts allocation totals on Journal and WIP rows. The
 * lookup methods share one Connection: each opens it when it is closed, runs parameterised queries
 * through a SqlDataReader, closes it again, and records any SqlException text in ErrorMsg. The
 * allocation and balance methods instead bind their commands to SQLTran and never open or close
 * the connection, so the caller must open it and begin that transaction first. Results pass
 * through shared fields, so GetDefaultAnalysis and GetDefaultVAT need ClientID and JobID set
 * beforehand, and SetVATCodeRate needs VATID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        //information from journal where tran type=Sales Credit Note and tran sub type = Master Control
        public bool FetchData()
        {
            // Runs two queries on one command: first the billing-linked clients, then the note's
            // journal rows, whose columns are copied into fields. Returns true once the row loop
            // ends even if no row matched, in which case the fields keep their earlier values.
            // Returns false with ErrorMsg set only when a SqlException is thrown inside the try.
            // Every column read with int.Parse, double.Parse or DateTime.Parse must hold a value,
            // because those parse errors are not caught here.
            Cursor.Current = Cursors.WaitCursor;
            string s = "";

            //get the clients linked for billing to the clients of this tran-id as client links. If there are no client links found then its the normal client.
            s += "Select C.ID, C.Code, NM.Name From Client C, ClientLink CL, Name NM Where ";
            s += "C.ID=CL.ChildID and NM.ID=C.NameID and CL.LinkType='Linked for Billing' and ";
            // The subquery takes every client with journal lines for TranID, so a note spread over
            // several clients collects the linked children of each of them.
            s += "CL.MasterID IN(SELECT DISTINCT CLIENTID FROM JOURNAL ";
            s += "WHERE TRANID=@TRANID AND TRANTYPE='Sales Credit Note')";

            // The connection is opened only when it is closed; both exit paths of the second query
            // close it again.
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            SqlCommand cmd = new SqlCommand(s, Connection);
            cmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            cmd.Parameters["@TRANID"].Value = TranID;

            SqlDataReader SqlDR = null;
            SqlDR = cmd.ExecuteReader();

            int intCnt = 0;
            strClientLink = "";
            while (SqlDR.Read())
            {
                // Builds a comma list of child client IDs. For example, rows 5 and 9 give "5,9,"
                // here and "5,9" after the trailing comma is cut below. With no rows the list
                // stays empty and the cut is skipped, because Substring(0, -1) would throw.
                strClientLink += SqlDR["ID"].ToString() + ",";
                intCnt++;
            }

            if (strClientLink != "")
                strClientLink = strClientLink.Substring(0, strClientLink.Length - 1).Trim();

            // boolIsLink is set from the links found for this load.
            boolIsLink = (intCnt > 0);

            // A connection runs one open reader at a time unless multiple active result sets are
            // enabled, so this close must come before the next ExecuteReader on the same
            // connection.
            SqlDR.Close();

            s = "";
            s = "SELECT J.ID, J.TRANID, J.DOCNO, J.REFNO, J.TRANDATE, J.PERIODNO, PD.PERIODDESC, ";
            s += "J.TRANTYPE, J.TRANSUBTYPE, J.CLIENTID, J.JOBID, J.NOMINALID,";
            s += "J.ANALYSISID, J.DEBIT, J.CREDIT, J.NETAMOUNT, J.VATAMOUNT,";
            s += "J.GROSSAMOUNT, J.NARRATION,J.PROFORMABILL,J.IGNOREWIP,J.CurrentStatus,J.DraftedByID,J.DraftDate,J.ReviewedByID,J.ReviewDate,J.ApprovedByID,J.ApproveDate,J.SignOffByID,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,";
            s += "FIXEDBILL, J.TEMPLATEID, J.CREATEDON, J.CREATEDBY, J.VATID, V.CODE AS VATCODE,";
            s += "V.RATE AS VATRATE, J.YEARFLAG,J.CONVERSIONRATE FROM JOURNAL J ";
            // The LEFT JOINs keep the journal row when VATID or PERIODNO has no match, so VATCode,
            // VATRate and PeriodDesc can come back null. Below they are null-checked, or converted
            // so that null gives an empty string.
            s += "LEFT JOIN VATRATE V ON (J.VATID = V.ID) ";
            s += "LEFT JOIN PERIODSDATE PD ON J.PERIODNO = PD.PERIODNO ";
            s += "WHERE J.TRANID=@TRANID AND J.TRANTYPE='Sales Credit Note'";
            s += "AND J.TRANSUBTYPE = 'Master Control' ";




            // The command still holds the first query's @TRANID, so the collection is cleared
            // before the same name is added again.
            cmd.Parameters.Clear();

            cmd.CommandText = s;

            try
            {

                cmd.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                cmd.Parameters["@TRANID"].Value = TranID;
                SqlDR = cmd.ExecuteReader();

                while (SqlDR.Read())
                {
                    // If several Master Control rows share TranID, each row overwrites the fields
                    // and the last one read remains.
                    if (SqlDR["TranSubType"].ToString() == "Master Control")
                    {
                        ID = int.Parse(SqlDR["ID"].ToString());
                        ClientID = int.Parse(SqlDR["ClientID"].ToString());
                        JobID = int.Parse(SqlDR["JobID"].ToString());
                        TranType = "Sales Credit Note";
                        AnalysisID = int.Parse(SqlDR["ANALYSISID"].ToString());
                        // VATAmount is assigned from the master row, not added to, so each load
                        // restarts it from that row's value.
                        VATAmount = double.Parse(SqlDR["VATAmount"].ToString());

                        if (SqlDR["VATID"] != System.DBNull.Value)
                            VATID = Convert.ToInt32(SqlDR["VATID"].ToString());

                        if (SqlDR["VATCode"] != System.DBNull.Value)
                            VATCode = SqlDR["VATCode"].ToString();

                        if (SqlDR["VATRate"] != System.DBNull.Value)
                            VATRate = double.Parse(SqlDR["VATRate"].ToString());

                        DocNo = SqlDR["DocNo"].ToString();
                        RefNo = SqlDR["REFNO"].ToString();
                        Narration = SqlDR["Narration"].ToString();

                        // A null TranDate becomes DateTime.MinValue, which is what
                        // Convert.ToDateTime returns for null.
                        if (SqlDR["TranDate"] == System.DBNull.Value)
                            TranDate = Convert.ToDateTime(null);
                        else
                            TranDate = Convert.ToDateTime(SqlDR["TranDate"]);

                        // PeriodNo is converted without a null check, so the column must hold a
                        // value.
                        PeriodNo = Convert.ToInt32(SqlDR["PeriodNo"]);
                        // Only YearFlag "C" keeps a period description: 9999 shows as "Future
                        // Period", and any other number shows the joined PERIODSDATE text. Any
                        // other flag, null included, shows "Previous Year" and is stored as "L",
                        // so a stored "" ends up as "L".
                        if (Convert.ToString(SqlDR["YearFlag"]) == "C")
                        {
                            if (PeriodNo == 9999)
                                PeriodDesc = "Future Period";
                            else
                                PeriodDesc = Convert.ToString(SqlDR["PeriodDesc"]);
                            YearFlag = "C";
                        }
                        else
                        {
                            PeriodDesc = "Previous Year";
                            YearFlag = "L";
                        }

                        GrossAmount = double.Parse(SqlDR["GROSSAMOUNT"].ToString());
                        NetAmount = double.Parse(SqlDR["NETAMOUNT"].ToString());
                        ProformaBill = SqlDR["PROFORMABILL"].ToString();
                        IgnoreWIP = SqlDR["IGNOREWIP"].ToString();

                        // A null status becomes an empty string, and each null staff ID below
                        // becomes 0, so later code can test them without DBNull checks.
                        if (SqlDR["CurrentStatus"] != System.DBNull.Value)
                            CurrentStatus = SqlDR["CurrentStatus"].ToString();
                        else
                            CurrentStatus = "";
                        if (SqlDR["DraftedByID"] != System.DBNull.Value)
                            intDraftedByID = int.Parse(SqlDR["DraftedByID"].ToString());
                        else
                            intDraftedByID = 0;
                        if (SqlDR["ReviewedByID"] != System.DBNull.Value)
                            intReviewedByID = int.Parse(SqlDR["ReviewedByID"].ToString());
                        else
                            intReviewedByID = 0;
                        if (SqlDR["ApprovedByID"] != System.DBNull.Value)
                            intApprovedByID = int.Parse(SqlDR["ApprovedByID"].ToString());
                        else
                            intApprovedByID = 0;
                        if (SqlDR["SignOffByID"] != System.DBNull.Value)
                            intSignOffByID = int.Parse(SqlDR["SignOffByID"].ToString());
                        else
                            intSignOffByID = 0;

                        if (SqlDR["PartnerID"] != System.DBNull.Value)
                            intPartnerID = int.Parse(SqlDR["PartnerID"].ToString());
                        else
                            intPartnerID = 0;
                        if (SqlDR["ManagerID"] != System.DBNull.Value)
                            intManagerID = int.Parse(SqlDR["ManagerID"].ToString());
                        else
                            intManagerID = 0;
                        if (SqlDR["LeadStaffID"] != System.DBNull.Value)
                            intLeadStaffID = int.Parse(SqlDR["LeadStaffID"].ToString());
                        else
                            intLeadStaffID = 0;

                        // Unlike the IDs, a null date leaves the field at whatever it held before,
                        // so a reused object can keep a date from an earlier load.
                        if (SqlDR["DraftDate"] != System.DBNull.Value)
                        dtDraftDate = Convert.ToDateTime(SqlDR["DraftDate"].ToString());

                        if (SqlDR["ReviewDate"] != System.DBNull.Value)
                        dtReviewDate = Convert.ToDateTime(SqlDR["ReviewDate"].ToString());

                        if (SqlDR["ApproveDate"] != System.DBNull.Value)
                        dtApproveDate = Convert.ToDateTime(SqlDR["ApproveDate"].ToString());

                        if (SqlDR["SignOffDate"] != System.DBNull.Value)
                            dtSignOffDate = Convert.ToDateTime(SqlDR["SignOffDate"].ToString());

                        // These five columns are parsed without null checks.
                        FixedBill = SqlDR["FIXEDBILL"].ToString();
                        TemplateID = int.Parse(SqlDR["TEMPLATEID"].ToString());
                        CreatedBy = int.Parse(SqlDR["CREATEDBY"].ToString());
                        CreatedOn = DateTime.Parse(SqlDR["CREATEDON"].ToString());
                        ConversionRate = double.Parse(SqlDR["CONVERSIONRATE"].ToString());
                    }
                    else if (SqlDR["TranSubType"].ToString() == "Analysis" && int.Parse(SqlDR["NOMINALID"].ToString()) == VATControlID)
                    {
                        VATAmount += double.Parse(SqlDR["VATAmount"].ToString());
                        VATID = int.Parse(SqlDR["VATID"].ToString());
                        VATCode = SqlDR["VATCode"].ToString();
                        VATRate = double.Parse(SqlDR["VATRate"].ToString());

                    }
                }

                // The success path closes the reader, disposes the command, closes the connection
                // and restores the cursor before returning true.
                SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return (true);
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
                return (false);
            }

        }





        /// <summary>
        /// Stores in VATID the VATRATE ID whose RATE and CODE equal the current VATRate and
        /// VATCode. If no row matches, VATID keeps its earlier value; if several match, the last
        /// one read wins. On a SqlException VATID is left as it was and the text goes to ErrorMsg.
        /// </summary>
        public void GetVATID()
        {
            Cursor.Current = Cursors.WaitCursor;
            String s = "";

            s = "SELECT ID FROM VATRATE WHERE RATE=@RATE AND CODE=@CODE";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            SqlCommand cmd = new SqlCommand(s, Connection);
            SqlDataReader SqlDR = null;

            try
            {
                cmd.Parameters.Add(new SqlParameter("@CODE", SqlDbType.VarChar));
                cmd.Parameters.Add(new SqlParameter("@RATE", SqlDbType.Decimal));
                cmd.Parameters["@CODE"].Value = VATCode;
                // The rate has to equal the stored RATE exactly for the row to match.
                cmd.Parameters["@RATE"].Value = VATRate;
                SqlDR = cmd.ExecuteReader();


                while (SqlDR.Read())
                {

                    VATID = int.Parse(SqlDR["ID"].ToString());
                }

                SqlDR.Close();
                Cursor.Current = Cursors.Default;
                cmd.Dispose();
                Connection.Close();
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                if (SqlDR != null)
                    SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
            }


        }

        /// <summary>
        /// Returns the default nominal analysis ID and also leaves it in AnalysisID. When
        /// ClientJobType is exactly "Job" and the job gives a positive ID, that ID is used;
        /// otherwise the client's is. For example, client nominal 12 and job nominal 30 return 30
        /// for "Job". If the job has no row, or the type is anything else, 12 is returned. A
        /// SqlException returns 0 and sets ErrorMsg.
        /// </summary>
        public int GetDefaultAnalysis(string ClientJobType)
        {
            Cursor.Current = Cursors.WaitCursor;
            int intClientNominalID = 0;
            string strAnalysis = "";

            AnalysisID = 0;

            // The inner join to NOMINALANALYSIS drops the client when its NOMINALID has no
            // analysis row, which leaves intClientNominalID at 0. If more than one row comes back,
            // the last one read wins.
            strAnalysis = "SELECT C.NOMINALID, NA.CODE FROM CLIENT C, NOMINALANALYSIS NA WHERE NA.ID=C.NOMINALID AND C.ID=@ID";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            SqlCommand cmd = new SqlCommand(strAnalysis, Connection);

            try
            {
                SqlDataReader SqlDR = null;

                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ClientID;
                SqlDR = cmd.ExecuteReader();




                AnalysisID = 0;

                while (SqlDR.Read())
                {
                    intClientNominalID = int.Parse(SqlDR["NOMINALID"].ToString());

                }

                SqlDR.Close();

                if (ClientJobType == "Job")
                {

                    // The job must belong to ClientID as well as match JobID; any mismatch returns
                    // no row, and the method falls back to the client value.
                    strAnalysis = "SELECT J.NOMINALID, NA.CODE FROM JOB J, NOMINALANALYSIS NA WHERE NA.ID=J.NOMINALID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";

                    cmd.CommandText = strAnalysis;

                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    cmd.Parameters["@JOBID"].Value = JobID;
                    SqlDR = cmd.ExecuteReader();

                    while (SqlDR.Read())
                    {
                        AnalysisID = int.Parse(SqlDR["NOMINALID"].ToString());
                    }

                    SqlDR.Close();
                }

                // A job value of zero or below counts as missing.
                if (!(AnalysisID > 0))
                {
                    AnalysisID = intClientNominalID;
                }

                Cursor.Current = Cursors.Default;
                Connection.Close();
                cmd.Dispose();
                return (AnalysisID);
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                Connection.Close();
                cmd.Dispose();
                return (0);
            }
        }

        /// <summary>
        /// Chooses VATID, VATCode and VATRate the same way GetDefaultAnalysis chooses the analysis:
        /// the job first when ClientJobType is "Job", otherwise the client. Returns the chosen
        /// VATID, or 0 with ErrorMsg set on a SqlException.
        /// </summary>
        public int GetDefaultVAT(string ClientJobType)
        {
            Cursor.Current = Cursors.WaitCursor;
            int intClientVATID = 0;
            string strClientVATCode = "";
            double dblClientVATRate = 0;

            string strCodeRate = "";

            // All three fields are cleared first so that a job lookup finding nothing cannot leave
            // values from an earlier call behind.
            VATID = 0;
            VATCode = "";
            VATRate = 0;

            strCodeRate = "SELECT C.VATID, VR.CODE, VR.RATE FROM CLIENT C, VATRATE VR WHERE VR.ID=C.VATID AND C.ID=@ID";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            SqlCommand cmd = new SqlCommand(strCodeRate, Connection);
            SqlDataReader SqlDR = null;

            try
            {
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = ClientID;
                SqlDR = cmd.ExecuteReader();

                VATID = 0;

                while (SqlDR.Read())
                {
                    intClientVATID = int.Parse(SqlDR["VATID"].ToString());
                    // The code and rate are trimmed before use, so padded column values compare
                    // and parse cleanly.
                    strClientVATCode = SqlDR["CODE"].ToString().Trim();
                    dblClientVATRate = double.Parse(SqlDR["RATE"].ToString().Trim());

                }

                SqlDR.Close();

                if (ClientJobType == "Job")
                {
                    strCodeRate = "SELECT J.VATID, VR.CODE, VR.RATE FROM JOB J, VATRATE VR WHERE VR.ID=J.VATID AND J.CLIENTID=@CLIENTID AND J.ID=@JOBID";

                    cmd.CommandText = strCodeRate;

                    cmd.Parameters.Clear();

                    cmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                    cmd.Parameters["@CLIENTID"].Value = ClientID;
                    cmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                    cmd.Parameters["@JOBID"].Value = JobID;
                    SqlDR = cmd.ExecuteReader();



                    while (SqlDR.Read())
                    {
                        VATID = int.Parse(SqlDR["VATID"].ToString());
                        VATCode = SqlDR["CODE"].ToString().Trim();
                        VATRate = double.Parse(SqlDR["RATE"].ToString().Trim());
                    }

                    SqlDR.Close();
                }

                // Only VATID is tested, so a job row with a positive ID keeps its own code and
                // rate. For example, client VAT 2 and job VAT 5 give 5; if the job row is missing,
                // the result is 2 with the client's code and rate.
                if (!(VATID > 0))
                {
                    VATID = intClientVATID;
                    VATCode = strClientVATCode;
                    VATRate = dblClientVATRate;
                }

                Cursor.Current = Cursors.Default;
                SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
                return (VATID);
            }

            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                if (SqlDR != null)
                    SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
                return (0);
            }
        }

        /// <summary>
        /// The reverse of GetVATID: reads CODE and RATE for the current VATID into VATCode and
        /// VATRate. When no row matches, both keep their previous values.
        /// </summary>
        public void SetVATCodeRate()
        {
            Cursor.Current = Cursors.WaitCursor;
            String s = "";


            s = "SELECT CODE, RATE FROM VATRATE WHERE ID=@ID";

            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }

            SqlCommand cmd = new SqlCommand(s, Connection);
            SqlDataReader SqlDR = null;

            try
            {
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters["@ID"].Value = VATID;
                SqlDR = cmd.ExecuteReader();

                while (SqlDR.Read())
                {
                    VATCode = SqlDR["CODE"].ToString().Trim();
                    VATRate = double.Parse(SqlDR["RATE"].ToString());
                }

                SqlDR.Close();
                Cursor.Current = Cursors.Default;
                cmd.Dispose();
                Connection.Close();
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.ToString();
                if (SqlDR != null)
                    SqlDR.Close();
                cmd.Dispose();
                Connection.Close();
            }
        }



        /// <summary>
        /// Reports whether DocumentNo is already used by a Sales Credit Note master row. "Edit"
        /// mode returns false without querying, so a note being edited is never matched against its
        /// own stored row. A SqlException also returns false, with ErrorMsg set.
        /// </summary>
        public bool IsBillDuplicate(string Mode, string DocumentNo)
        {
            if (Mode == "Edit")
                return (false);
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                bool boolDuplicate = false;
                string s = "";


                s = "SELECT COUNT(*) AS CNT FROM JOURNAL WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE='Master Control' ";
                s += "AND DOCNO = @DOCNO";

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlCommand cmd = new SqlCommand(s, Connection);
                SqlDataReader SqlDR = null;

                try
                {
                    cmd.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                    cmd.Parameters["@DOCNO"].Value = DocumentNo;
                    SqlDR = cmd.ExecuteReader();

                    // COUNT(*) yields exactly one row, so the loop runs once; a count of 1 or more
                    // marks the number as a duplicate.
                    while (SqlDR.Read())
                    {
                        if (SqlDR["CNT"] != System.DBNull.Value)
                        {
                            if (int.Parse(SqlDR["CNT"].ToString()) > 0)
                            {
                                boolDuplicate = true;
                                break;
                            }
                        }
                    }

                    SqlDR.Close();

                    Cursor.Current = Cursors.Default;
                    SqlDR.Close();
                    cmd.Dispose();
                    Connection.Close();

                    return (boolDuplicate);
                }
                catch (SqlException SQLexc)
                {
                    ErrorMsg = SQLexc.ToString();
                    if (SqlDR != null)
                        SqlDR.Close();
                    cmd.Dispose();
                    Connection.Close();
                    return (false);
                }
            }
        }

        /// <summary>
        /// Builds an empty command on Connection, enlisted in SQLTran, and passes it to
        /// Functions.UpdateNomAnalBalance with ID and type Sales Credit Note. It differs from
        /// UpdateNomAnalBal only in passing true as the last argument. SQLTran must already be
        /// begun, because a command on a connection with a pending local transaction has to carry
        /// that transaction.
        /// </summary>
        public void ReverseNomAnalBal()
        {
            SqlCommand cmdUpdateJournal = new SqlCommand("", Connection);
            cmdUpdateJournal.Transaction = SQLTran;

            Functions.UpdateNomAnalBalance(cmdUpdateJournal, ID, "Sales Credit Note", true);


        }

        /// <summary>
        /// Same call as ReverseNomAnalBal, but with false as the last argument.
        /// </summary>
        public void UpdateNomAnalBal()
        {
            SqlCommand cmdUpdateJournal = new SqlCommand("", Connection);
            cmdUpdateJournal.Transaction = SQLTran;

            Functions.UpdateNomAnalBalance(cmdUpdateJournal, ID, "Sales Credit Note", false);


        }


        /// <summary>
        /// Moves a WIP row's allocation by the difference between the new and the previous
        /// allocation. With dblAllocAmt 300 and dblPrevAllocAmt 200, ALLOCAMOUNT rises by 100 and
        /// BALANCE falls by 100; a smaller new value gives a negative difference and reverses both.
        /// An intWIPID of 0 returns true without any query. Only rows of type Bill or Fees Journal
        /// with subtype Bills Raised change, and an ID that matches no row still returns true.
        /// </summary>
        private bool UpdateWIPAllocAmount(double dblAllocAmt, double dblPrevAllocAmt, int intWIPID)
        {
            if (intWIPID == 0)
                return (true);
            else
            {
                SqlCommand cmdUpdateWIP = new SqlCommand("", Connection);
                cmdUpdateWIP.Transaction = SQLTran;
                cmdUpdateWIP.Parameters.Clear();

                try
                {
                    String s = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, BALANCE = BALANCE - @ALLOCAMOUNT WHERE ID = @ID AND TRANTYPE IN('Bill','Fees Journal') AND TRANSUBTYPE = 'Bills Raised'";

                    cmdUpdateWIP.CommandText = s;
                    cmdUpdateWIP.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                    cmdUpdateWIP.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    // The difference is computed as a double and sent as a Decimal parameter.
                    cmdUpdateWIP.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                    cmdUpdateWIP.Parameters["@ID"].Value = intWIPID;
                    cmdUpdateWIP.ExecuteNonQuery();

                    return (true);
                }
                catch (SqlException myException)
                {
                    ErrorMsg = myException.ToString();
                    // A SqlException rolls SQLTran back and returns false, so the caller cannot go
                    // on using that transaction.
                    SQLTran.Rollback();
                    cmdUpdateWIP.Dispose();
                    return (false);
                }
            }
        }


        /// <summary>
        /// Reverses, on each journal document, the amounts that credit note intCrnID allocated to
        /// it. Allocation rows are summed per document first, so rows of 100 and 50 against
        /// document 7 give one update that subtracts 150 from its AllocAmount. Receipt documents
        /// are reset to 0 instead, whatever the sum.
        /// </summary>
        public void UpdateAllocatedAmount(int intCrnID)
        {
            // The command is enlisted in SQLTran, and the method never opens Connection, so the
            // caller must have it open.
            SqlCommand cmdAllocation = new SqlCommand("", Connection);
            cmdAllocation.Transaction = SQLTran;
            cmdAllocation.Parameters.Clear();
            String sSQL = "SELECT DocID,DocTranType,Sum(Amount) as Amount FROM Allocation WHERE AdjTranType = 'Sales Credit Note' and AdjID=@ID group by DocID,DocTranType";
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmdAllocation.Parameters["@ID"].Value = intCrnID;
            SqlDataReader dr = null;
            dr = cmdAllocation.ExecuteReader();
            // The reader's rows are copied into a table and the reader is closed before any
            // update, because the same command cannot run an update while its reader is open.
            DataTable dtAllocation = new DataTable();
            dtAllocation.Columns.Add("DOCID", Type.GetType("System.Int32"));
            dtAllocation.Columns.Add("DOCTRANTYPE", Type.GetType("System.String"));
            dtAllocation.Columns.Add("AMOUNT", Type.GetType("System.Decimal"));

            while (dr.Read())
            {
                dtAllocation.Rows.Add(Convert.ToInt32(dr["DocID"].ToString()), dr["DocTranType"].ToString().Trim(), Convert.ToDouble(dr["Amount"].ToString()));
            }
            dr.Close();
            foreach (DataRow dtrAlloc in dtAllocation.Rows)
            {
                string strQry;
                // DocTranType is trimmed when stored and again here, so padded values still match
                // "Receipt".
                if (dtrAlloc["DocTranType"].ToString().Trim() == "Receipt")
                    strQry = "UPDATE Journal SET AllocAmount = 0 where ID=@ID";
                else
                    strQry = "UPDATE Journal SET AllocAmount = (AllocAmount-@AllocAmt) where ID=@ID";

                cmdAllocation.CommandText = strQry;
                cmdAllocation.Parameters.Clear();
                cmdAllocation.Parameters.Add(new SqlParameter("@AllocAmt", SqlDbType.Float));
                cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmdAllocation.Parameters["@AllocAmt"].Value = Convert.ToDouble(dtrAlloc["Amount"]);
                cmdAllocation.Parameters["@ID"].Value = Convert.ToInt32(dtrAlloc["DOCID"].ToString());
                // A failing update is ignored: the loop moves on to the next document and SQLTran
                // is not rolled back here.
                try
                {
                    cmdAllocation.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }


        /// <summary>
        /// The same reversal as UpdateAllocatedAmount(int), but grouped by DocID alone and with no
        /// Receipt case. Every document therefore has its summed amount subtracted rather than
        /// being reset. Failing updates are ignored in the same way.
        /// </summary>
        public void UpdateLinkAllocatedAmount(int intCrnID)
        {
            SqlCommand cmdAllocation = new SqlCommand("", Connection);
            cmdAllocation.Transaction = SQLTran;
            cmdAllocation.Parameters.Clear();
            String sSQL = "SELECT DocID,Sum(Amount) as Amount FROM Allocation WHERE AdjTranType = 'Sales Credit Note' and AdjID=@ID group by DocID";
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmdAllocation.Parameters["@ID"].Value = intCrnID;
            SqlDataReader dr = null;
            dr = cmdAllocation.ExecuteReader();
            DataTable dtAllocation = new DataTable();
            dtAllocation.Columns.Add("DOCID", Type.GetType("System.Int32"));
            dtAllocation.Columns.Add("AMOUNT", Type.GetType("System.Decimal"));

            while (dr.Read())
            {
                dtAllocation.Rows.Add(Convert.ToInt32(dr["DocID"].ToString()), Convert.ToDouble(dr["Amount"].ToString()));
            }
            dr.Close();
            foreach (DataRow dtrAlloc in dtAllocation.Rows)
            {
                string strQry = "UPDATE Journal SET AllocAmount = (AllocAmount-@AllocAmt) where ID=@ID";
                cmdAllocation.CommandText = strQry;
                cmdAllocation.Parameters.Clear();
                cmdAllocation.Parameters.Add(new SqlParameter("@AllocAmt", SqlDbType.Float));
                cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmdAllocation.Parameters["@AllocAmt"].Value = Convert.ToDouble(dtrAlloc["Amount"]);
                cmdAllocation.Parameters["@ID"].Value = Convert.ToInt32(dtrAlloc["DOCID"].ToString());
                try
                {
                    cmdAllocation.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads this credit note's allocations by intID. Only "Delete" mode writes anything: it
        /// subtracts each allocated amount from the matching "Bills Raised" WIP row for the same
        /// client and job. Other modes only read. When a reversal fails it records ErrorMsg, rolls
        /// SQLTran back and returns false.
        /// </summary>
        public bool UpdateAllocatedAmount(string mMode)
        {
            SqlCommand cmdAllocation = new SqlCommand("", Connection);
            cmdAllocation.Transaction = SQLTran;
            cmdAllocation.Parameters.Clear();
            String sSQL = "SELECT DocID, ClientID, JobID, AdjTranType, AdjID, Amount, Discount ";
            sSQL = sSQL + "FROM Allocation WHERE AdjTranType = 'Sales Credit Note' and AdjID=@ID";
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.CommandText = sSQL;
            cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            // intID, not ID, selects the credit note here, so it must be set before the call.
            cmdAllocation.Parameters["@ID"].Value = intID;
            SqlDataReader dr = null;
            dr = cmdAllocation.ExecuteReader();
            DataTable dtAllocation = new DataTable();
            dtAllocation.Columns.Add("DOCID", Type.GetType("System.Int32"));
            dtAllocation.Columns.Add("CLIENTID", Type.GetType("System.Int32"));
            dtAllocation.Columns.Add("JOBID", Type.GetType("System.Int32"));
            dtAllocation.Columns.Add("ADJTRANTYPE", Type.GetType("System.String"));
            dtAllocation.Columns.Add("AMOUNT", Type.GetType("System.Decimal"));

            while (dr.Read())
            {
                dtAllocation.Rows.Add(Convert.ToInt32(dr["DOCID"].ToString()), Convert.ToInt32(dr["CLIENTID"].ToString()), Convert.ToDouble(dr["JOBID"].ToString()), dr["ADJTRANTYPE"].ToString(), Convert.ToDouble(dr["AMOUNT"].ToString()));
            }
            dr.Close();
            if (mMode == "Delete")
            {
                foreach (DataRow dtrAlloc in dtAllocation.Rows)
                {
                    // In a SQL Server UPDATE every right-hand side sees the row as it was before
                    // the update, so Balance uses the old AllocAmount. For example, GrossAmount
                    // 1000, AllocAmount 400 and an allocation of 150 give AllocAmount 250 and
                    // Balance 750.
                    string strQry = "UPDATE WIP SET AllocAmount = (AllocAmount-@AllocAmt), ";
                    strQry = strQry + "Balance = (GrossAmount-(AllocAmount-@AllocAmt)),";
                    strQry = strQry + "AllocDisc = (AllocDisc-@Discount) Where JournalID = @ID ";
                    strQry = strQry + "AND ClientID = @ClientID AND JobID = @JobID AND ";
                    strQry = strQry + "TranSubType = 'Bills Raised' ";
                    cmdAllocation.CommandText = strQry;
                    cmdAllocation.Parameters.Clear();
                    cmdAllocation.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    cmdAllocation.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    cmdAllocation.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    cmdAllocation.Parameters.Add(new SqlParameter("@AllocAmt", SqlDbType.Float));
                    cmdAllocation.Parameters.Add(new SqlParameter("@Discount", SqlDbType.Float));
                    // The allocation's DocID is matched to WIP.JournalID together with ClientID
                    // and JobID. One allocation can therefore change every Bills Raised WIP line
                    // of that journal for that client and job.
                    cmdAllocation.Parameters["@ID"].Value = Convert.ToInt32(dtrAlloc["DOCID"].ToString());
                    cmdAllocation.Parameters["@ClientID"].Value = Convert.ToInt32(dtrAlloc["CLIENTID"].ToString());
                    cmdAllocation.Parameters["@JobID"].Value = Convert.ToInt32(dtrAlloc["JOBID"].ToString());
                    // Discount is passed as 0, so AllocDisc is written back with its own value.
                    cmdAllocation.Parameters["@Discount"].Value = 0;
                    cmdAllocation.Parameters["@AllocAmt"].Value = Convert.ToDouble(dtrAlloc["Amount"]);
                    try
                    {
                        cmdAllocation.ExecuteNonQuery();
                    }
                    catch (SqlException myException)
                    {
                        ErrorMsg = myException.ToString();
                        // Returning at once skips the remaining allocation rows, and the rollback
                        // undoes the rows already changed in this transaction.
                        SQLTran.Rollback();
                        cmdAllocation.Dispose();
                        return (false);
                    }
                }
            }
            cmdAllocation.Parameters.Clear();
            return (true);
        }




        /// <summary>
        /// Adds the difference between the new and the previous allocation to a journal row's
        /// ALLOCAMOUNT; for example, new 80 and previous 120 subtract 40. Unlike
        /// UpdateWIPAllocAmount there is no zero-ID shortcut and no balance column, and an ID that
        /// matches no row still returns true.
        /// </summary>
        private bool UpdateJournalAllocAmount(int intJournalID, double dblAllocAmt, double dblPrevAllocAmt)
        {
            SqlCommand cmdUpdateJournal = new SqlCommand("", Connection);
            cmdUpdateJournal.Transaction = SQLTran;
            cmdUpdateJournal.Parameters.Clear();

            try
            {
                String s = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT WHERE ID = @ID";

                cmdUpdateJournal.CommandText = s;
                cmdUpdateJournal.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                cmdUpdateJournal.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmdUpdateJournal.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                cmdUpdateJournal.Parameters["@ID"].Value = intJournalID;
                cmdUpdateJournal.ExecuteNonQuery();

                return (true);
            }

            catch (SqlException myException)
            {
                ErrorMsg = myException.ToString();
                // A SqlException rolls SQLTran back and returns false with ErrorMsg set, so the
                // caller cannot go on using that transaction.
                SQLTran.Rollback();
                cmdUpdateJournal.Dispose();
                return (false);
            }
        }

    }
}
