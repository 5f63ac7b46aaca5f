/*
 * Posts a sales credit note to the JOURNAL table as double-entry rows, using the class's shared
 * Connection and SQLTran. In edit mode it first calls DeleteBill and UpdateBill. It then fills one
 * parameterised INSERT command from the partial class's fields and runs it once per row: a master
 * control credit for the gross amount in add mode, and, when the bill is not split, a VAT debit
 * and an analysis debit for the net amount. In add mode the new master row's ID is read back into
 * ID. An SqlException stores its text in ErrorMsg, rolls back SQLTran and returns false.
 */
using System;

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        /// <summary>
        /// Returns true once every row is written; the transaction is not committed here, so the
        /// caller decides when the rows become permanent. bolSplit set to true gives the master row
        /// analysis 0 and blank VAT fields, and skips the VAT and analysis rows entirely.
        /// </summary>
        public bool InsertJournal(bool bolSplit)
        {
            // In edit mode the master row is not inserted again, because its insert only runs in
            // add mode. Only the VAT and analysis rows are written, and with bolSplit true in edit
            // mode no INSERT runs at all.
            if (strAddEditMode == "Edit")
            {
                DeleteBill();
                UpdateBill(bolSplit);
            }
            // This writes the zeroes to the object's own fields, so they persist after the call.
            // Example: NetAmount 100 and VATAmount 20 normally give a master credit of 120; with
            // VAT hidden the credit is 100, and the VAT row posts a debit of 0 to nominal 0.
            if (boolHideVAT == true)
            {
                VATID = 0;
                VATCode = "";
                VATAmount = 0;
                VATRate = 0;
                VATRefID = 0;
                VATControlID = 0;
            }
            // Declared outside the try so the catch block can dispose it.
            System.Data.SqlClient.SqlCommand SQLCmd = null;
            try
            {
                // Parameters bind by name, so column order need not match the Add calls below.
                // However, every @ placeholder here needs a matching parameter, or the command
                // fails with an SqlException.
                string strSQL = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
                strSQL += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
                strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT, ALLOCAMOUNT,";
                strSQL += "NARRATION, VATID, VATCODE, VATRATE, NETAMOUNT,";
                strSQL += "GROSSAMOUNT, BALANCE,PROFORMABILL,IGNOREWIP,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate,ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,";
                strSQL += "FIXEDBILL, COSTCENTREID, TEMPLATEID, CREATEDBY, CREATEDON,YEARFLAG,CONVERSIONRATE,VATDATE)";
                strSQL += " VALUES ";
                strSQL += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
                strSQL += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQL += "@VATAMOUNT, @ALLOCAMOUNT, @NARRATION, @VATID, @VATCODE, @VATRATE,";
                strSQL += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE,@PROFORMABILL,@IGNOREWIP,@CurrentStatus,@DraftedByID,@DraftDate,@ReviewedByID,@ReviewDate,@ApprovedByID,@ApproveDate,@SignOffByID,@SignOffDate,@PartnerID,@ManagerID,@LeadStaffID,";
                strSQL += "@FIXEDBILL, @COSTCENTREID, @TEMPLATEID, @CREATEDBY, @CREATEDON,@YEARFLAG,@CONVERSIONRATE,@VATDATE)";
                SQLCmd = new System.Data.SqlClient.SqlCommand(strSQL, Connection);
                SQLCmd.Transaction = SQLTran;
                // The parameters are added once and their values are overwritten for each row. Any
                // value not reassigned before an ExecuteNonQuery carries over from the previous
                // row.
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DocNO", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NOMINALID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ANALYSISID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@COSTCENTREID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DEBIT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CREDIT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATAMOUNT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATCODE", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATRATE", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@GROSSAMOUNT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@BALANCE", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ALLOCAMOUNT", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PROFORMABILL", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IGNOREWIP", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CurrentStatus", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DraftedByID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@DraftDate", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ReviewedByID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ReviewDate", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ApprovedByID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ApproveDate", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SignOffByID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@SignOffDate", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FIXEDBILL", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TEMPLATEID", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@YEARFLAG", System.Data.SqlDbType.VarChar));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@CONVERSIONRATE", System.Data.SqlDbType.Decimal));
                SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@VATDATE", System.Data.SqlDbType.DateTime));

                // A CreatedBy of zero or less is treated as a new record, stamped with the current
                // user and local time. Otherwise the stored creator and creation time are written
                // back unchanged.
                if (CreatedBy <= 0)
                {
                    SQLCmd.Parameters["@CREATEDBY"].Value = UserID;
                    SQLCmd.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                }
                else
                {
                    SQLCmd.Parameters["@CREATEDBY"].Value = CreatedBy;
                    SQLCmd.Parameters["@CREATEDON"].Value = CreatedOn;
                }

                // Only an empty string is replaced by "No", and the default is also written back
                // to the field.
                if (ProformaBill == "")
                    ProformaBill = "No";
                SQLCmd.Parameters["@PROFORMABILL"].Value = ProformaBill;
                if (IgnoreWIP == "")
                    IgnoreWIP = "No";
                SQLCmd.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
                SQLCmd.Parameters["@CurrentStatus"].Value = CurrentStatus;

                SQLCmd.Parameters["@DraftedByID"].Value = DraftedByID;
                // Year 1 is the default DateTime (DateTime.MinValue), so an unset date is stored
                // as NULL. SQL Server's datetime type cannot hold that year anyway, because its
                // range starts in 1753.
                if (DraftDate.Year == 1)
                    SQLCmd.Parameters["@DraftDate"].Value = System.DBNull.Value;
                else
                    SQLCmd.Parameters["@DraftDate"].Value = DraftDate;
                SQLCmd.Parameters["@ReviewedByID"].Value = ReviewedByID;
                if (ReviewDate.Year == 1)
                    SQLCmd.Parameters["@ReviewDate"].Value = System.DBNull.Value;
                else
                    SQLCmd.Parameters["@ReviewDate"].Value = ReviewDate;
                SQLCmd.Parameters["@ApprovedByID"].Value = ApprovedByID;
                if (ApproveDate.Year == 1)
                    SQLCmd.Parameters["@ApproveDate"].Value = System.DBNull.Value;
                else
                    SQLCmd.Parameters["@ApproveDate"].Value = ApproveDate;
                SQLCmd.Parameters["@SignOffByID"].Value = SignOffByID;
                if (SignOffDate.Year == 1)
                    SQLCmd.Parameters["@SignOffDate"].Value = System.DBNull.Value;
                else
                    SQLCmd.Parameters["@SignOffDate"].Value = SignOffDate;
                SQLCmd.Parameters["@PartnerID"].Value = PartnerID;
                SQLCmd.Parameters["@ManagerID"].Value = ManagerID;
                SQLCmd.Parameters["@LeadStaffID"].Value = LeadStaffID;
                // These are defaults for the master row. The VAT and analysis rows overwrite
                // COSTCENTREID with CostCentreID, and they overwrite VATDATE only when a VAT date
                // is present.
                SQLCmd.Parameters["@COSTCENTREID"].Value = 0;
                SQLCmd.Parameters["@VATDATE"].Value = System.DBNull.Value;

                //First Insert the Credit Side for Client/Job
                 if (strAddEditMode == "Add")
                 {
                     SQLCmd.Parameters["@TRANID"].Value = TranID;
                     SQLCmd.Parameters["@CLIENTID"].Value = ClientID;
                     // A split job posts with JobID 0, so the row is tied to the client rather
                     // than to a single job. The same rule is repeated for every row.
                     if (IsJobSplitted == true)
                         SQLCmd.Parameters["@JOBID"].Value = 0;
                     else
                         SQLCmd.Parameters["@JOBID"].Value = JobID;
                     SQLCmd.Parameters["@DocNO"].Value = DocNo;
                     SQLCmd.Parameters["@REFNO"].Value = RefNo;
                     SQLCmd.Parameters["@TRANDATE"].Value = TranDate;
                     SQLCmd.Parameters["@PERIODNO"].Value = PeriodNo;
                     SQLCmd.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                     SQLCmd.Parameters["@TRANSUBTYPE"].Value = "Master Control";
                     // The master row goes to the sales control nominal. The other two rows point
                     // back to it through ANALYSISID.
                     SQLCmd.Parameters["@NOMINALID"].Value = SalesControlID;
                     if (bolSplit == false)
                         SQLCmd.Parameters["@ANALYSISID"].Value = AnalysisID;
                     else
                         SQLCmd.Parameters["@ANALYSISID"].Value = 0;
                     SQLCmd.Parameters["@DEBIT"].Value = 0;
                     // The credit is the gross amount. Example: NetAmount 100 plus VATAmount 20
                     // gives a credit of 120, which equals the 20 + 100 debited by the VAT and
                     // analysis rows.
                     SQLCmd.Parameters["@CREDIT"].Value = NetAmount + VATAmount;
                     SQLCmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                     // Narration is cut to its first 2048 characters. A null Narration throws
                     // NullReferenceException here, and because only SqlException is caught, that
                     // exception leaves the method.
                     if (Narration.Length > 2048)
                         SQLCmd.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
                     else
                         SQLCmd.Parameters["@NARRATION"].Value = Narration;
                     //If the Bill is Splitted, there is no need to print the VAT on this.
                     if (bolSplit == false)
                     {
                         SQLCmd.Parameters["@VATID"].Value = VATID;
                         SQLCmd.Parameters["@VATCODE"].Value = VATCode;
                         SQLCmd.Parameters["@VATRATE"].Value = VATRate;
                     }
                     else
                     {
                         SQLCmd.Parameters["@VATID"].Value = 0;
                         SQLCmd.Parameters["@VATCODE"].Value = "";
                         SQLCmd.Parameters["@VATRATE"].Value = 0;
                     }
                     SQLCmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                     SQLCmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                     SQLCmd.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                     // Only the master row carries the allocated amount; the VAT and analysis rows
                     // write 0.
                     SQLCmd.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
                     SQLCmd.Parameters["@FIXEDBILL"].Value = FixedBill;
                     SQLCmd.Parameters["@TEMPLATEID"].Value = TemplateID;
                     SQLCmd.Parameters["@YEARFLAG"].Value = YearFlag;
                     SQLCmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                     // This is the first write; in add mode the master row must exist before the
                     // ID lookup at the end.
                     SQLCmd.ExecuteNonQuery();
                 }
                 //Then Insert a Debit for VAT and for Analysis
                 if (bolSplit == false)
                 {
                     // The VAT row debits the VAT control nominal with the VAT amount and records
                     // SalesControlID as its analysis.
                     SQLCmd.Parameters["@TRANID"].Value = TranID;
                     SQLCmd.Parameters["@CLIENTID"].Value = ClientID;
                     if (IsJobSplitted == true)
                         SQLCmd.Parameters["@JOBID"].Value = 0;
                     else
                         SQLCmd.Parameters["@JOBID"].Value = JobID;
                     SQLCmd.Parameters["@DocNO"].Value = DocNo;
                     SQLCmd.Parameters["@REFNO"].Value = RefNo;
                     SQLCmd.Parameters["@TRANDATE"].Value = TranDate;
                     SQLCmd.Parameters["@PERIODNO"].Value = PeriodNo;
                     SQLCmd.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                     SQLCmd.Parameters["@TRANSUBTYPE"].Value = "VAT";
                     SQLCmd.Parameters["@NOMINALID"].Value = VATControlID;
                     SQLCmd.Parameters["@ANALYSISID"].Value = SalesControlID;
                     // This replaces the 0 cost centre that the master row used.
                     SQLCmd.Parameters["@COSTCENTREID"].Value = CostCentreID;
                     // Following the example above, this row debits 20.
                     SQLCmd.Parameters["@DEBIT"].Value = VATAmount;
                     SQLCmd.Parameters["@CREDIT"].Value = 0;
                     SQLCmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                     if (Narration.Length > 2048)
                         SQLCmd.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
                     else
                         SQLCmd.Parameters["@NARRATION"].Value = Narration;
                     SQLCmd.Parameters["@VATID"].Value = VATID;
                     SQLCmd.Parameters["@VATCODE"].Value = VATCode;
                     SQLCmd.Parameters["@VATRATE"].Value = VATRate;
                     SQLCmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                     SQLCmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                     SQLCmd.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                     // Allocation, fixed-bill flag and template belong to the master row only, so
                     // they are cleared here.
                     SQLCmd.Parameters["@ALLOCAMOUNT"].Value = 0;
                     SQLCmd.Parameters["@FIXEDBILL"].Value = "";
                     SQLCmd.Parameters["@TEMPLATEID"].Value = 0;
                     SQLCmd.Parameters["@YEARFLAG"].Value = YearFlag;
                     SQLCmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                     // Convert.ToDateTime(null) returns DateTime.MinValue, so VATDATE is set to
                     // VATDate only when dtVATDate holds a real date. Otherwise it keeps the NULL
                     // set before the rows were built.
                     if (dtVATDate != Convert.ToDateTime(null))
                     {
                         SQLCmd.Parameters["@VATDATE"].Value = VATDate;
                     }
                     // This is the second write of the method (the first in edit mode).
                     SQLCmd.ExecuteNonQuery();

                     // These values repeat the VAT row's values. They keep each row's block
                     // complete, so the rows can be reordered without relying on carry-over.
                     SQLCmd.Parameters["@TRANID"].Value = TranID;
                     SQLCmd.Parameters["@CLIENTID"].Value = ClientID;
                     if (IsJobSplitted == true)
                         SQLCmd.Parameters["@JOBID"].Value = 0;
                     else
                         SQLCmd.Parameters["@JOBID"].Value = JobID;
                     SQLCmd.Parameters["@DocNO"].Value = DocNo;
                     SQLCmd.Parameters["@REFNO"].Value = RefNo;
                     SQLCmd.Parameters["@TRANDATE"].Value = TranDate;
                     SQLCmd.Parameters["@PERIODNO"].Value = PeriodNo;
                     SQLCmd.Parameters["@TRANTYPE"].Value = "Sales Credit Note";
                     SQLCmd.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                     // The analysis row debits the analysis nominal and links back to the sales
                     // control nominal through ANALYSISID.
                     SQLCmd.Parameters["@NOMINALID"].Value = AnalysisID;
                     SQLCmd.Parameters["@ANALYSISID"].Value = SalesControlID;
                     SQLCmd.Parameters["@COSTCENTREID"].Value = CostCentreID;
                     // This row debits the net amount, 100 in the example, which completes the
                     // balance against the master credit of 120.
                     SQLCmd.Parameters["@DEBIT"].Value = NetAmount;
                     SQLCmd.Parameters["@CREDIT"].Value = 0;
                     SQLCmd.Parameters["@VATAMOUNT"].Value = VATAmount;
                     // This row uses SplitNarration rather than Narration, with the same
                     // 2048-character cut.
                     if (SplitNarration.Length > 2048)
                         SQLCmd.Parameters["@NARRATION"].Value = SplitNarration.Substring(0, 2048);
                     else
                         SQLCmd.Parameters["@NARRATION"].Value = SplitNarration;
                     SQLCmd.Parameters["@VATID"].Value = VATID;
                     SQLCmd.Parameters["@VATCODE"].Value = VATCode;
                     SQLCmd.Parameters["@VATRATE"].Value = VATRate;
                     // NETAMOUNT, GROSSAMOUNT and BALANCE hold the whole bill's totals on all
                     // three rows, not just this row's debit.
                     SQLCmd.Parameters["@NETAMOUNT"].Value = NetAmount;
                     SQLCmd.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
                     SQLCmd.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
                     SQLCmd.Parameters["@ALLOCAMOUNT"].Value = 0;
                     SQLCmd.Parameters["@FIXEDBILL"].Value = "";
                     SQLCmd.Parameters["@TEMPLATEID"].Value = 0;
                     SQLCmd.Parameters["@YEARFLAG"].Value = YearFlag;
                     SQLCmd.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
                     // VATDATE already holds the value chosen for the VAT row, so this repeats the
                     // same decision.
                     if (dtVATDate != Convert.ToDateTime(null))
                     {
                         SQLCmd.Parameters["@VATDATE"].Value = VATDate;
                     }
                     SQLCmd.ExecuteNonQuery();
                 }
                 // The ID lookup only runs in add mode, because only add mode inserted a master
                 // row.
                 if (strAddEditMode == "Add")
                 {
                     // The SELECT takes only the TRANID parameter, so the insert parameters are
                     // cleared before reusing the command.
                     SQLCmd.Parameters.Clear();
                     //Finally Retrieve the ID
                     int intMaxID = 0;
                     // This reuses the strSQL variable from the INSERT for the lookup query.
                     strSQL = "";
                     // Takes the highest ID among this bill's master control rows of this type as
                     // the new row's ID. It runs on the same transaction, so the row inserted above is
                     // visible.
                     strSQL = "SELECT MAX(ID) AS MAXID FROM JOURNAL WHERE ";
                     strSQL += "TRANTYPE = 'Sales Credit Note' AND TRANSUBTYPE='Master Control' AND TRANID = @TRANID";
                     SQLCmd.CommandText = strSQL;
                     // TranID is bound again as the only parameter of the SELECT, so the query
                     // matches this bill's rows.
                     SQLCmd.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TRANID", System.Data.SqlDbType.Int)).Value = TranID;
                     System.Data.SqlClient.SqlDataReader ODRJournal = null;
                     // The reader runs under the same transaction, because the command's
                     // Transaction property is still SQLTran.
                     ODRJournal = SQLCmd.ExecuteReader();

                     // MAX returns exactly one row. Because the master row was inserted earlier in
                     // this call, that row is not NULL, and int.Parse gets a number.
                     while (ODRJournal.Read())
                         intMaxID = int.Parse(ODRJournal["MAXID"].ToString());
                     // This stores the new master row's ID on the object for callers that need the
                     // posted row's key.
                     ID = intMaxID;
                     // Closing the reader frees the connection for the next command on it;
                     // otherwise a later command on the same connection would fail while the
                     // reader is open.
                     ODRJournal.Close();
                 }

                // On success the command is not disposed and SQLTran stays open for the caller.
                return true;
            }
            catch (System.Data.SqlClient.SqlException SQLExc)
            {
                // The full exception text, including the stack trace, is kept for the caller to
                // read after false is returned.
                ErrorMsg = SQLExc.ToString();
                // Rolling back undoes every statement run on SQLTran, including any rows this call
                // had already inserted.
                SQLTran.Rollback();
                SQLCmd.Dispose();
                // False means SQLTran has already been rolled back, so the caller must not commit
                // it.
                return false;
            }
        }
    }
}
