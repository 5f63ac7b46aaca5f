/*
 * Reverses the ledger effects of a sales credit note and re-spreads bill allocations afterwards.
 * Helpers read the note's journal and allocation rows and push negated amounts back into nominal
 * balances and into the allocation totals of the bills it was matched against. Other helpers copy
 * WIP and journal rows into audit tables and delete allocation, WIP and journal rows. Most helpers
 * reuse a caller-supplied SqlCommand, clearing its parameters and replacing its text on each call;
 * the parameterless public methods build their own command on Connection and SQLTran.
 * InsertAuditWIP and InsertAuditJournal copy rows by the same filters that DeleteWIP and
 * DeleteFeesJournal remove, so they capture anything only when called first. On a SqlException
 * each method stores the exception text in ErrorMsg, and several also roll back SQLTran.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        #region Private Methods

        /// <summary>
        /// Reads the credit note's journal lines by document number and transaction id, and undoes
        /// each line's nominal effect through Functions.UpdateNomAnalBalance. Master Control lines
        /// pass their debit negated as the last argument, and Analysis lines pass their credit
        /// negated as the third. Lines with any other subtype are skipped. This must run before
        /// DeleteFeesJournal removes the same rows.
        /// </summary>
        private bool UpdateNominalBalances(SqlCommand DeleteSQlComm, int intRecTranID, string strDoc)
        {
            bool RetVal = false;
            // Only the shared command's parameters are cleared here; the read itself goes through
            // a separate command built on Connection, and the shared command is handed on to
            // UpdateNomAnalBalance.
            DeleteSQlComm.Parameters.Clear();
            string SQlStmt = "SELECT ID, TRANID, DOCNO, TRANTYPE, TRANSUBTYPE, NOMINALID, DEBIT, CREDIT FROM JOURNAL WHERE TRANTYPE = 'Sales Credit Note' " +
                             "AND DOCNO = @DOCNO AND TRANID = @TRANID ";
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                Connection.Close();
            }
            SqlCommand objCommand = new SqlCommand(SQlStmt, Connection);
            objCommand.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objCommand.Parameters["@DOCNO"].Value = strDoc;
            objCommand.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objCommand.Parameters["@TRANID"].Value = intRecTranID;
            try
            {
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader thisReader1 = null;
                thisReader1 = objCommand.ExecuteReader();
                // Example: a Master Control line with DEBIT 120 on nominal 7 calls
                // UpdateNomAnalBalance(cmd, 7, 0, -120), and an Analysis line with CREDIT 100
                // calls it with (cmd, nominal, -100, 0).
                while (thisReader1.Read())
                {
                    // A null DEBIT, CREDIT or NOMINALID reads as an empty string, which the
                    // Convert calls reject with a FormatException; that exception is not a
                    // SqlException, so it leaves this method uncaught.
                    if (thisReader1["TRANSUBTYPE"].ToString() == "Master Control")
                        Functions.UpdateNomAnalBalance(DeleteSQlComm, Convert.ToInt32(thisReader1["NOMINALID"].ToString()), 0, -Convert.ToDouble(thisReader1["DEBIT"].ToString()));

                    if (thisReader1["TRANSUBTYPE"].ToString() == "Analysis")
                        Functions.UpdateNomAnalBalance(DeleteSQlComm, Convert.ToInt32(thisReader1["NOMINALID"].ToString()), -Convert.ToDouble(thisReader1["CREDIT"].ToString()), 0);
                }
                thisReader1.Close();
                objCommand.Dispose();
                return RetVal;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Finds every allocation whose ADJID is this credit note and joins it to the matching WIP
        /// Bills Raised row of a Bill or Fees Journal with the same document journal, client and
        /// job. For each match it takes the allocated amount and discount back off the bill's
        /// journal row. It reads the ALLOCATION rows that DeleteAllocation removes, so it has to
        /// run before that.
        /// </summary>
        private bool UpdateAllocationBalances(SqlCommand DeleteSQlComm, int intRecID, int intRecClient, int intRecJob)
        {
            bool RetVal = false;
            DeleteSQlComm.Parameters.Clear();

            string SQlStmt = "SELECT W.ID, A.DOCID AS JOURNALID, A.DOCTRANTYPE, A.DISCOUNT, A.AMOUNT AS THISALLOC " +
                             "FROM WIP W, ALLOCATION A WHERE A.ADJID = @JOURNALID AND A.DOCID = W.JOURNALID AND A.CLIENTID=W.CLIENTID " +
                             "AND A.JOBID=W.JOBID AND W.TRANTYPE IN('Bill', 'Fees Journal') AND W.TRANSUBTYPE='Bills Raised' ";
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                Connection.Close();
            }
            SqlCommand objCommand = new SqlCommand(SQlStmt, Connection);

            objCommand.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
            objCommand.Parameters["@JOURNALID"].Value = intRecID;
            objCommand.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objCommand.Parameters["@CLIENTID"].Value = intRecClient;
            try
            {
                if (Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader thisReader1 = null;
                thisReader1 = objCommand.ExecuteReader();
                double dblAllocAmt = 0;
                double dbldisc = 0;
                // Each joined row is applied on its own, so a bill allocated twice by this note is
                // reduced twice, once per allocation row.
                while (thisReader1.Read())
                {
                    // Blank or null values count as zero, so a blank on a later row does not
                    // reuse the earlier figure.
                    dblAllocAmt = thisReader1["THISALLOC"].ToString() != "" ? Convert.ToDouble(thisReader1["THISALLOC"]) : 0;
                    dbldisc = thisReader1["DISCOUNT"].ToString() != "" ? Convert.ToDouble(thisReader1["DISCOUNT"]) : 0;
                    // The previous-amount arguments are zero, so the deltas equal the negated
                    // figures. Example: THISALLOC 100 and DISCOUNT 5 call UpdateJournalAllocAmount
                    // with -105 and -5, so the bill's ALLOCAMOUNT drops by 105 and its DISCAMOUNT
                    // by 5.
                    UpdateJournalAllocAmount(DeleteSQlComm, Convert.ToInt32(thisReader1["JOURNALID"]), -(dbldisc + dblAllocAmt), 0, -dbldisc, 0);
                }
                thisReader1.Close();
                objCommand.Dispose();
                return RetVal;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Removes the allocation rows that matched this credit note to bills. Only rows tagged
        /// 'Sales Credit Note' are removed. On failure it rolls back SQLTran and disposes the
        /// caller's command, so the caller cannot reuse that command afterwards.
        /// </summary>
        private bool DeleteAllocation(SqlCommand objSQlComm, int intRecID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "DELETE FROM ALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Sales Credit Note'";
                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@ADJID"].Value = intRecID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Copies the credit note's WIP rows into AuditWIP with INSERT ... SELECT before they are
        /// deleted. The column list and the select list name the same columns in the same order;
        /// adding a column means changing both lists at the same position. Unlike DeleteAllocation,
        /// a failure here leaves the transaction for the caller to handle.
        /// </summary>
        public bool InsertAuditWIP(SqlCommand objSQlComm, int intJID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "Insert Into AuditWIP (ID,JournalID,TranDate,PeriodNo,TranType,TranSubType,BatchID,BatchNo,YrPrefix,StaffID,PostDate,DocNo,RefNo,AccUnits,BatchTotal,CheckTotal,ChequeNo,Narration,ParentClientID,ClientID,JobID,WIPDrID,WIPCrID,ActivityID,Units,RateID,Rate,OriginalRate,RateSource,NetAmount, ";
                SQlStmt += "DiscPercent,DiscAmount,AllocDisc,SurchargePercent,SurchargeAmount,Cap,GrossAmount,AllocAmount,Balance,CostRate,CostAmount,VATCode,VATRate,VATAmount,LinkedOutlayRefID,Passed,HeaderPassed,YearFlag,ProcessFlag,ProformaBill,IgnoreWIP,ExpenseType,CreatedBy,CreatedOn, ";
                SQlStmt += "LastChangedBy,LastChangedOn,CostCentreID,Chargeable,NonChargeable,Total,OverTime,BatchDate,ConvNetAmount,ConvGrossAmount,ConvVATAmount,ConvAllocDisc,ConvGrossAmount1,OriginalDate,Reviewed,ReviewedBy,ReviewedOn,ConversionRate,StartTime,FinishTime,SignedOff, ";
                SQlStmt += "CostNetAmount,CostVATAmount,CostGrossAmount,MarkupPercent,MarkupAmount) Select ID,JournalID,TranDate,PeriodNo,TranType,TranSubType,BatchID,BatchNo,YrPrefix,StaffID,PostDate,DocNo,RefNo,AccUnits,BatchTotal,CheckTotal,ChequeNo,Narration,ParentClientID,ClientID,JobID,WIPDrID,WIPCrID,ActivityID,Units,RateID,Rate,OriginalRate,RateSource,NetAmount, ";
                SQlStmt += "DiscPercent,DiscAmount,AllocDisc,SurchargePercent,SurchargeAmount,Cap,GrossAmount,AllocAmount,Balance,CostRate,CostAmount,VATCode,VATRate,VATAmount,LinkedOutlayRefID,Passed,HeaderPassed,YearFlag,ProcessFlag,ProformaBill,IgnoreWIP,ExpenseType,CreatedBy,CreatedOn, ";
                SQlStmt += "LastChangedBy,LastChangedOn,CostCentreID,Chargeable,NonChargeable,Total,OverTime,BatchDate,ConvNetAmount,ConvGrossAmount,ConvVATAmount,ConvAllocDisc,ConvGrossAmount1,OriginalDate,Reviewed,ReviewedBy,ReviewedOn,ConversionRate,StartTime,FinishTime,SignedOff, ";
                SQlStmt += "CostNetAmount,CostVATAmount,CostGrossAmount,MarkupPercent,MarkupAmount FROM WIP WHERE TRANTYPE = 'Sales Credit Note' AND JOURNALID = @JOURNALID ";

                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = intJID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                return false;
            }
        }

        /// <summary>
        /// Deletes the credit note's WIP rows through the caller's command, using the same filter
        /// as InsertAuditWIP. A failure only sets ErrorMsg and returns false; nothing is rolled
        /// back here.
        /// </summary>
        private bool DeleteWIP(SqlCommand objSQlComm, int intJID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "DELETE FROM WIP WHERE TRANTYPE = 'Sales Credit Note' AND JOURNALID = @JOURNALID";
                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = intJID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                return false;
            }
        }

        /// <summary>
        /// Deletes this object's credit-note WIP rows, identified by intID, on a command it creates
        /// and enlists in SQLTran. On a SqlException it calls Rollback on objSQLTran and disposes
        /// its own command.
        /// </summary>
        public bool DeleteWIP()
        {
            SqlCommand objSQlComm = null;
            try
            {
                string SQlStmt = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANTYPE = 'Sales Credit Note'";
                objSQlComm = new SqlCommand(SQlStmt, this.Connection);
                objSQlComm.Transaction = this.SQLTran;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = this.intID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                objSQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Removes WIPALLOCATION rows adjusted by the given credit note. It matches the 'Sales Cr.
        /// Note' spelling, which differs from the 'Sales Credit Note' text used for ALLOCATION, so
        /// rows stored under the other spelling are left in place.
        /// </summary>
        public bool DeleteWIPAlloc(SqlCommand objSQlComm, int intJID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "DELETE FROM WIPALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Sales Cr. Note'";
                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@ADJID"].Value = intJID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                return false;
            }
        }

        /// <summary>
        /// Same delete as the overload above, keyed on this object's intID and run on its own
        /// command within SQLTran; on failure it rolls back objSQLTran.
        /// </summary>
        public bool DeleteWIPAlloc()
        {
            SqlCommand objSQlComm = null;
            try
            {
                string SQlStmt = "DELETE FROM WIPALLOCATION WHERE ADJID = @ADJID AND ADJTRANTYPE = 'Sales Cr. Note'";
                objSQlComm = new SqlCommand(SQlStmt, this.Connection);
                objSQlComm.Transaction = this.SQLTran;
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters["@ADJID"].Value = this.intID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                objSQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Copies the credit note's journal rows into AuditJournal, selected by transaction type,
        /// document number and transaction id. As in InsertAuditWIP, the insert list and the select
        /// list must stay column-for-column aligned. It has to precede DeleteFeesJournal, which
        /// removes exactly these rows.
        /// </summary>
        private bool InsertAuditJournal(SqlCommand objSQlComm, string strDoc, int intRecTranID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "Insert Into AuditJournal (ID,TranID,DocNo,DocDate,RefNo,TranDate,PeriodNo,TranType,TranSubType,ClientID,JobID,SupplierID,NominalID,AnalysisID,Debit,Credit, ";
                SQlStmt += "NetAmount,VATAmount,GrossAmount,BaseAmount,AllocAmount,Balance,VATID,VATRefID,VATCode,VATRate,VATDate,DiscAmount,Reconciled,ReconcileDate,Narration,HeaderNarration,Purpose,HeaderTotal,YearFlag,ProcessFlag, ";
                SQlStmt += "ProformaBill,IgnoreWIP,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn,CostCentreID,FixedBill,TemplateID,TemplateOfficeAddr,TemplateClientAddr,TemplateDateFormat,LinkedOutlay,ConvDebit,ConvCredit,ConvNetAmount, ";
                SQlStmt += "ConvVATAmount,ConvGrossAmount,ConvDiscAmount,ConvGrossAmount1,ClientBankID,ClientAccRefID,Payee,OriginalDate,Status,ConversionRate,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate, ";
                SQlStmt += "ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,PayType ) select ID,TranID,DocNo,DocDate,RefNo,TranDate,PeriodNo,TranType,TranSubType,ClientID,JobID,SupplierID,NominalID,AnalysisID,Debit,Credit, ";
                SQlStmt += "NetAmount,VATAmount,GrossAmount,BaseAmount,AllocAmount,Balance,VATID,VATRefID,VATCode,VATRate,VATDate,DiscAmount,Reconciled,ReconcileDate,Narration,HeaderNarration,Purpose,HeaderTotal,YearFlag,ProcessFlag, ";
                SQlStmt += "ProformaBill,IgnoreWIP,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn,CostCentreID,FixedBill,TemplateID,TemplateOfficeAddr,TemplateClientAddr,TemplateDateFormat,LinkedOutlay,ConvDebit,ConvCredit,ConvNetAmount, ";
                SQlStmt += "ConvVATAmount,ConvGrossAmount,ConvDiscAmount,ConvGrossAmount1,ClientBankID,ClientAccRefID,Payee,OriginalDate,Status,ConversionRate,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate, ";
                SQlStmt += "ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,PayType from Journal WHERE TRANTYPE = 'Sales Credit Note' AND DOCNO = @DOCNO AND TRANID = @TRANID ";

                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DOCNO"].Value = strDoc;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                return false;
            }
        }

        /// <summary>
        /// Deletes every journal line of the credit note for this document number and transaction
        /// id. UpdateNominalBalances and InsertAuditJournal read these rows, so both must run
        /// before this.
        /// </summary>
        private bool DeleteFeesJournal(SqlCommand objSQlComm, string strDoc, int intRecTranID)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string SQlStmt = "DELETE FROM JOURNAL WHERE TRANTYPE = 'Sales Credit Note' AND DOCNO = @DOCNO " +
                                 " AND TRANID = @TRANID";
                objSQlComm.CommandText = SQlStmt;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DOCNO"].Value = strDoc;
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters["@TRANID"].Value = intRecTranID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                return false;
            }
        }

        /// <summary>
        /// Adds the difference between a new and a previous allocation to one Bills Raised WIP row
        /// and lowers its BALANCE by the same amount. A WIP id of 0 means there is no row to touch,
        /// so the method reports success without running SQL.
        /// </summary>
        private bool UpdateWIPAllocAmount(SqlCommand objSQlComm, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, int intWIPID)
        {
            if (intWIPID == 0) return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string localSQLString = "UPDATE WIP SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT, ALLOCDISC = ALLOCDISC + @ALLOCDISC, BALANCE = BALANCE - @ALLOCAMOUNT " +
                                        "WHERE ID = @ID AND TRANTYPE IN('Bill','Fees Journal') AND TRANSUBTYPE = 'Bills Raised'";
                objSQlComm.CommandText = localSQLString;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCDISC", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // Only the delta is applied. Example: new 80 against previous 50 adds 30 to
                // ALLOCAMOUNT and takes 30 off BALANCE; reversing to 0 against previous 50 adds
                // -50 and raises BALANCE by 50.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                objSQlComm.Parameters["@ALLOCDISC"].Value = dbldisc - dblPrevDisc;
                objSQlComm.Parameters["@ID"].Value = intWIPID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds the allocation and discount deltas to a single journal row chosen by ID alone, with
        /// no transaction-type filter. Example: alloc 0 against previous 40 and disc 0 against
        /// previous 2 lower ALLOCAMOUNT by 40 and DISCAMOUNT by 2. On failure it rolls back SQLTran
        /// and disposes the caller's command.
        /// </summary>
        private bool UpdateJournalAllocAmount(SqlCommand objSQlComm, int intJournalID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string localSQLString = "UPDATE JOURNAL SET ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT " +
                                        "WHERE ID = @ID";
                objSQlComm.CommandText = localSQLString;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt - dblPrevAllocAmt;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dbldisc - dblPrevDisc;
                objSQlComm.Parameters["@ID"].Value = intJournalID;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        #endregion Private Methods

        #region Public Methods

        /// <summary>
        /// Totals the allocated amount of this credit note's Bills Raised WIP rows per cost centre.
        /// It then writes each total, as a replacement rather than an increment, onto the note's
        /// Control journal lines for that cost centre and transaction id intTranID. Cost centres
        /// with no WIP rows keep whatever AllocAmount their Control lines already had.
        /// </summary>
        public void UpdateJournalAllocAmt()
        {
            SqlCommand objCommand = new SqlCommand("", this.Connection);
            objCommand.Transaction = this.SQLTran;
            objCommand.Parameters.Clear();
            try
            {
                string localSQLString = "select CostCentreID, sum(AllocAmount) as AllocAmount from WIP Where JournalID=@ID and TranType='Sales Credit Note' " +
                                        "and TranSubType='Bills Raised' Group By CostCentreID";
                objCommand.CommandText = localSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters["@ID"].Value = this.intID;
                SqlDataReader thisReader = null;
                // The totals are buffered in a DataTable and the reader is closed before the same
                // command and connection are reused for the updates, since the connection carries
                // one open reader at a time unless multiple active result sets are enabled.
                thisReader = objCommand.ExecuteReader();

                DataTable dt = new DataTable();
                dt.Columns.Add("COSTCENTREID", System.Type.GetType("System.String"));
                dt.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.Double"));
                while (thisReader.Read())
                {
                    dt.Rows.Add(Convert.ToInt32(thisReader["COSTCENTREID"].ToString()), Convert.ToDouble(thisReader["ALLOCAMOUNT"].ToString()));
                }
                thisReader.Close();

                localSQLString = "Update Journal Set AllocAmount=@AllocAmount Where CostCentreID=@CostCentreID and TranType='Sales Credit Note'" +
                                 "and TranSubType='Control' and TranID=@TranID";
                objCommand.Parameters.Clear();
                objCommand.CommandText = localSQLString;

                // Parameters are rebuilt for each row because the command object is shared across
                // iterations.
                foreach(DataRow thisRow in dt.Rows)
                {
                    objCommand.Parameters.Clear();
                    objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    objCommand.Parameters["@TranID"].Value = intTranID;
                    objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    objCommand.Parameters["@CostCentreID"].Value = Convert.ToDouble(thisRow["COSTCENTREID"].ToString());
                    objCommand.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Decimal));
                    objCommand.Parameters["@AllocAmount"].Value = Convert.ToDouble(thisRow["ALLOCAMOUNT"].ToString());
                    objCommand.ExecuteNonQuery();
                }
                dt.Dispose();
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                SQLTran.Rollback();
                objCommand.Dispose();
            }
        }

        /// <summary>
        /// For each bill or fees journal this credit note was allocated against, takes the Master
        /// Control allocated total and spreads it over that invoice's Control lines in proportion
        /// to their gross amounts. Every affected Control line ends up with its ALLOCAMOUNT
        /// overwritten, and each bill's lines add up to its Master Control figure. It returns true
        /// once all bills are processed, or false after rolling back SQLTran on a SqlException.
        /// </summary>
        public bool UpdateAllocatedAmtInControl()
        {
            double dblJournalAmt = 0;
            double dblClientGrossAmt = 0;
            double dblPropRatio = 0;
            double dblGrossAmount = 0;
            double dblAllocAmt = 0;
            double dblCurrentTotalAmt = 0;
            int intJID = 0;
            int intControlID = 0;
            SqlCommand objCommand = new SqlCommand("", this.Connection);
            objCommand.Transaction = this.SQLTran;
            objCommand.Parameters.Clear();

            try
            {
                objCommand.Parameters.Clear();
                // The distinct bill ids are buffered before the loop because the same command is
                // reused for the queries and updates inside it.
                DataTable dt = new DataTable();
                dt.Columns.Add("ID", System.Type.GetType("System.Int32"));

                string localSQLString = "SELECT DISTINCT A.DOCID AS JOURNALID FROM ALLOCATION A WHERE A.ADJID = @JOURNALID AND A.DOCTRANTYPE IN('Bill', 'Fees Journal')";
                objCommand.CommandText = localSQLString;
                objCommand.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objCommand.Parameters["@JOURNALID"].Value = this.intID;
                SqlDataReader thisReader = null;
                thisReader = objCommand.ExecuteReader();

                while (thisReader.Read())
                {
                    DataRow thisRow = null;
                    thisRow = dt.NewRow();
                    thisRow["ID"] = Convert.ToInt32(thisReader["JOURNALID"]);
                    dt.Rows.Add(thisRow);
                }
                thisReader.Close();

                foreach (DataRow dr in dt.Rows)
                {
                    // dblJournalAmt and dblClientGrossAmt are not reset per bill, but each SUM
                    // query without GROUP BY returns exactly one row, so both are overwritten on
                    // every pass.
                    intJID = 0;
                    intJID = Convert.ToInt32(dr["ID"].ToString());
                    localSQLString = "SELECT SUM(ALLOCAMOUNT) AS TOTALLOC FROM JOURNAL WHERE TRANSUBTYPE='Master Control' AND ID=@ID";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = localSQLString;
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intJID;
                    thisReader = null;
                    thisReader = objCommand.ExecuteReader();
                    while (thisReader.Read())
                    {
                        dblJournalAmt = Convert.ToDouble(thisReader["TOTALLOC"].ToString());
                    }
                    thisReader.Close();
                    objCommand.Parameters.Clear();

                    // The gross total is taken from Sales Invoice or Fees Journal rows with this
                    // id, while the ids came from allocations typed Bill or Fees Journal.
                    localSQLString = "SELECT SUM(GROSSAMOUNT) AS TOTGROSS FROM JOURNAL WHERE TRANTYPE IN('Sales Invoice', 'Fees Journal') AND ID=@ID";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = localSQLString;
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intJID;
                    thisReader = null;
                    thisReader = objCommand.ExecuteReader();
                    while (thisReader.Read())
                    {
                        dblClientGrossAmt = Convert.ToDouble(thisReader["TOTGROSS"].ToString());
                    }
                    thisReader.Close();
                    objCommand.Parameters.Clear();

                    // A zero gross gives a ratio of 0, so every Control line except the last gets
                    // 0. The last line then receives the full journal amount through the remainder
                    // step below.
                    if (dblClientGrossAmt != 0)
                    {
                        dblPropRatio = (dblJournalAmt) / dblClientGrossAmt;
                    }
                    else
                    {
                        dblPropRatio = 0;
                    }

                    // dt1 holds the Control lines of the invoice's transaction with each line's
                    // proportional share, so the row count is known before any update. That count
                    // lets the last line take the remainder.
                    DataTable dt1 = new DataTable();
                    dt1.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    dt1.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                    dt1.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));

                    localSQLString = "SELECT ID, GROSSAMOUNT FROM JOURNAL WHERE TRANSUBTYPE='Control' AND TRANTYPE IN('Sales Invoice', 'Fees Journal') " +
                                     "AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";
                    objCommand.Parameters.Clear();
                    objCommand.CommandText = localSQLString;
                    objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intJID;
                    thisReader = null;
                    thisReader = objCommand.ExecuteReader();
                    int intCount = 0;
                    while (thisReader.Read())
                    {
                        intControlID = Convert.ToInt32(thisReader["ID"].ToString());
                        dblGrossAmount = Convert.ToDouble(thisReader["GROSSAMOUNT"].ToString());
                        DataRow thisRow = dt1.NewRow();
                        thisRow["ID"] = intControlID;
                        thisRow["GrossAmount"] = dblGrossAmount;
                        // The share is the line's gross times the ratio, rounded to two places by
                        // Round and capped at the line's own gross. Example: a Master Control
                        // allocation of 50 over a gross of 200 gives a ratio of 0.25, so a line
                        // grossing 120 gets 30.
                        dblAllocAmt = Round(dblGrossAmount * dblPropRatio, 2);
                        if (dblAllocAmt > dblGrossAmount) dblAllocAmt = dblGrossAmount;
                        thisRow["AllocAmount"] = dblAllocAmt;
                        dt1.Rows.Add(thisRow);
                        intCount++;
                    }
                    thisReader.Close();
                    objCommand.Parameters.Clear();
                    int intRow = 0;
                    dblCurrentTotalAmt = 0;
                    foreach (DataRow dr1 in dt1.Rows)
                    {
                        intRow++;
                        intControlID = Convert.ToInt32(dr1["ID"].ToString());
                        dblAllocAmt = Convert.ToDouble(dr1["AllocAmount"].ToString());
                        // The last line gets the journal amount minus the running total of the
                        // earlier lines, which absorbs rounding differences. Continuing the
                        // example, a second line grossing 80 gets 50 - 30 = 20 instead of its own
                        // computed share.
                        if (intCount == intRow)
                        {
                            dblAllocAmt = dblJournalAmt - dblCurrentTotalAmt;
                        }
                        else
                        {
                            dblCurrentTotalAmt += dblAllocAmt;
                        }
                        // The statement overwrites ALLOCAMOUNT instead of adding to it, so running
                        // this twice for the same bill gives the same result.
                        localSQLString = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT WHERE TRANSUBTYPE='Control' AND ID=@ID";
                        objCommand.Parameters.Clear();
                        objCommand.CommandText = localSQLString;
                        objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objCommand.Parameters["@ID"].Value = intControlID;
                        objCommand.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                        objCommand.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
                        objCommand.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (SqlException objError)
            {
                ErrorMsg = objError.ToString();
                SQLTran.Rollback();
                objCommand.Dispose();
                return false;
            }
        }
        #endregion Public Methods
    }
}
