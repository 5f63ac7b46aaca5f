/*
 * Posts a fees journal entry as double-entry rows in the JOURNAL table, using one parameterised
 * INSERT command inside the shared SQLTran transaction. In Add mode it first writes a master
 * control row for net plus VAT against the sales control nominal and reads back its identity.
 * Unless the entry is split, it then writes a VAT row and an analysis row on the opposite side, so
 * in Add mode the three rows balance. Fields common to every row are set once, and the per-row
 * fields are overwritten before each execute. On success it returns what
 * AdjustAllocationGridRecords returns; a SQL error rolls back the transaction and returns false.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class FeesJournal
    {
        #region Public functions...

        /// <summary>
        /// With bolSplit true, the master row gets no analysis or VAT details and no VAT or
        /// analysis rows are written here. Mode checks are exact, case-sensitive string
        /// comparisons, so a strAddEditMode other than "Add" or "Edit" skips both the edit pre-step
        /// and the master row.
        /// </summary>
        public bool InsertJournal(bool bolSplit)
        {
            // In Edit mode DeleteBill and UpdateBill run before any insert. They sit outside the
            // try block, so an exception they raise is not caught or rolled back by this method.
            if (strAddEditMode == "Edit")
            {
                DeleteBill();
                UpdateBill(bolSplit);
            }
            // The VAT fields are cleared before any amount is computed, so every row below sees
            // zero VAT. For net 100, the master posts 100, the VAT row posts 0 and the analysis
            // row posts 100.
            if (boolHideVAT)
            {
                VATID = 0;
                VATCode = "";
                VATAmount = 0;
                VATRate = 0;
                VATRefID = 0;
                VATControlID = 0;
            }
            string strSQLQuery;
            SqlCommand myCommand = null;
            try
            {
                // Every column has a matching named parameter, and SqlClient binds parameters by
                // name, so the order of the Parameters.Add calls below need not follow the column
                // order.
                strSQLQuery = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO,";
                strSQLQuery += "REFNO, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE,";
                strSQLQuery += "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,ALLOCAMOUNT,";
                strSQLQuery += "NARRATION, VATID, VATCODE, VATRATE, NETAMOUNT,";
                strSQLQuery += "GROSSAMOUNT, BALANCE, PURPOSE, COSTCENTREID,";
                strSQLQuery += "CREATEDBY, CREATEDON,YEARFLAG,CONVERSIONRATE,";
                strSQLQuery += "CONVDEBIT, CONVCREDIT,CONVNETAMOUNT,CONVVATAMOUNT,";
                strSQLQuery += "CONVGROSSAMOUNT, CONVGROSSAMOUNT1,InterestCalc)";
                strSQLQuery += " VALUES ";
                strSQLQuery += "(@TRANID, @CLIENTID, @JOBID, @DocNO,";
                strSQLQuery += "@REFNO, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE,";
                strSQLQuery += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
                strSQLQuery += "@VATAMOUNT, @ALLOCAMOUNT, @NARRATION, @VATID, @VATCODE, @VATRATE,";
                strSQLQuery += "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @PURPOSE,@COSTCENTREID,";
                strSQLQuery += "@CREATEDBY, @CREATEDON,@YEARFLAG,@CONVERSIONRATE,";
                strSQLQuery += "@CONVDEBIT, @CONVCREDIT,@CONVNETAMOUNT,@CONVVATAMOUNT,";
                strSQLQuery += "@CONVGROSSAMOUNT, @CONVGROSSAMOUNT1,@InterestCalc)";

                // The command must be enlisted in SQLTran. SqlClient refuses to execute a command
                // on a connection with a pending local transaction unless the command's
                // Transaction is set to it.
                myCommand = new SqlCommand(strSQLQuery, this.Connection);
                myCommand.Transaction = SQLTran;

                // Parameters are declared once with their types. The same command is then reused
                // for up to three inserts, with values reassigned before each execute.
                myCommand.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                myCommand.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@PURPOSE", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                myCommand.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                myCommand.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                myCommand.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CONVDEBIT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CONVCREDIT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CONVNETAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CONVVATAMOUNT", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT", SqlDbType.Decimal));

                myCommand.Parameters.Add(new SqlParameter("@CONVGROSSAMOUNT1", SqlDbType.Decimal));
                myCommand.Parameters.Add(new SqlParameter("@InterestCalc", SqlDbType.VarChar));
                

                // These values, together with TRANTYPE, PURPOSE, COSTCENTREID, CREATEDBY and
                // CREATEDON below, are set only once and are shared by every row this call writes.
                myCommand.Parameters["@DocNO"].Value = this.DocNo;
                myCommand.Parameters["@REFNO"].Value = this.RefNo;
                myCommand.Parameters["@TRANDATE"].Value = this.TranDate;
                myCommand.Parameters["@PERIODNO"].Value = this.PeriodNo;
                // Only the exact text "Currency Adjustment" in strFromPosting changes the
                // transaction type. Any other value, including null, posts as "Fees Journal".
                if (strFromPosting == "Currency Adjustment")
                    myCommand.Parameters["@TRANTYPE"].Value = "Currency Adjustment";
                else
                    myCommand.Parameters["@TRANTYPE"].Value = "Fees Journal";

                myCommand.Parameters["@PURPOSE"].Value = this.Purpose;
                myCommand.Parameters["@COSTCENTREID"].Value = this.CostCentreID;

                // A CreatedBy of zero or less is treated as a new entry and stamped with the
                // current UserID and DateTime.Now. Otherwise the stored creator and creation time
                // are reused, so re-posting an existing entry keeps its audit fields.
                if (this.CreatedBy <= 0)
                {
                    myCommand.Parameters["@CREATEDBY"].Value = this.UserID;
                    myCommand.Parameters["@CREATEDON"].Value = DateTime.Now;
                }
                else
                {
                    myCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
                    myCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;

                }
                // This stays 0 unless the Add branch runs, so in Edit mode this.ID is left
                // unchanged further down.
                int intNewMasterID = 0;
                if (strAddEditMode == "Add")
                {
                    myCommand.Parameters["@TRANID"].Value = this.TranID;
                    myCommand.Parameters["@CLIENTID"].Value = this.ClientID;
                    myCommand.Parameters["@JOBID"].Value = this.JobID;
                    myCommand.Parameters["@TRANSUBTYPE"].Value = "Master Control";
                    // The master row posts against the sales control nominal. When not split, it
                    // carries the analysis account in ANALYSISID, and the VAT and analysis rows
                    // point back with SalesControlID in their ANALYSISID.
                    myCommand.Parameters["@NOMINALID"].Value = this.SalesControlID;
                    if (bolSplit == false)
                        myCommand.Parameters["@ANALYSISID"].Value = this.AnalysisID;
                    else
                        myCommand.Parameters["@ANALYSISID"].Value = 0;

                    // The master row posts the gross amount on the strFeesMode side. In Debit
                    // mode, net 100 and VAT 20 give debit 120 and credit 0; any other mode value
                    // gives credit 120 instead.
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@DEBIT"].Value = this.NetAmount + this.VATAmount;
                        myCommand.Parameters["@CREDIT"].Value = 0;
                    }
                    else
                    {
                        myCommand.Parameters["@DEBIT"].Value = 0;
                        myCommand.Parameters["@CREDIT"].Value = this.NetAmount + this.VATAmount;
                    }

                    myCommand.Parameters["@VATAMOUNT"].Value = this.VATAmount;
                    myCommand.Parameters["@NARRATION"].Value = this.Narration;
                    // In a split entry only the VAT identity, code and rate are blanked. VATAMOUNT
                    // above still carries this.VATAmount.
                    if (bolSplit == false)
                    {
                        myCommand.Parameters["@VATID"].Value = this.VATID;
                        myCommand.Parameters["@VATCODE"].Value = this.VATCode;
                        myCommand.Parameters["@VATRATE"].Value = this.VATRate;
                    }
                    else
                    {
                        myCommand.Parameters["@VATID"].Value = 0;
                        myCommand.Parameters["@VATCODE"].Value = "";
                        myCommand.Parameters["@VATRATE"].Value = 0;
                    }
                    // Only the master row gets a non-zero ALLOCAMOUNT. The VAT row sets it to 0,
                    // and the analysis row inherits that 0 because it never assigns the parameter
                    // itself.
                    myCommand.Parameters["@ALLOCAMOUNT"].Value = this.dblAllocAmount;
                    myCommand.Parameters["@NETAMOUNT"].Value = this.NetAmount;
                    myCommand.Parameters["@GROSSAMOUNT"].Value = this.NetAmount + this.VATAmount;
                    // BALANCE starts out equal to the gross amount on every row written here.
                    myCommand.Parameters["@BALANCE"].Value = this.NetAmount + this.VATAmount;
                    myCommand.Parameters["@YEARFLAG"].Value = this.YearFlag;
                    myCommand.Parameters["@CONVERSIONRATE"].Value = this.ConversionRate;

                    // Converted amounts follow the same debit/credit choice, using ConvNetAmount
                    // and ConvVATAmount instead of the base amounts.
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = this.ConvNetAmount + this.ConvVATAmount;
                        myCommand.Parameters["@CONVCREDIT"].Value = 0;
                    }
                    else
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = 0;
                        myCommand.Parameters["@CONVCREDIT"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    }

                    myCommand.Parameters["@CONVVATAMOUNT"].Value = this.ConvVATAmount;
                    myCommand.Parameters["@CONVNETAMOUNT"].Value = this.ConvNetAmount;
                    myCommand.Parameters["@CONVGROSSAMOUNT"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    // A ConvGrossAmount1 of zero falls back to converted net plus VAT: conv net 80
                    // and conv VAT 16 give 96. Any non-zero value is stored as it is. The VAT and
                    // analysis rows apply the same rule.
                    if (ConvGrossAmount1 == 0)
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    else
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvGrossAmount1;
                    myCommand.Parameters["@InterestCalc"].Value = this.InterestCalc;
                    

                    // Appending the SELECT runs the insert and the identity read as one batch.
                    // ExecuteScalar returns the first column of the first row, which is the new
                    // identity.
                    myCommand.CommandText = strSQLQuery + "; SELECT CAST(@@IDENTITY AS INT)";
                    intNewMasterID = Convert.ToInt32(myCommand.ExecuteScalar());
                    // The plain insert text is restored so the later ExecuteNonQuery calls do not
                    // also run the identity select.
                    myCommand.CommandText = strSQLQuery;
                }


                // This runs in both Add and Edit mode. In Edit mode, these two rows are the only
                // ones this method inserts.
                if (bolSplit == false)
                {
                    myCommand.Parameters["@TRANID"].Value = this.TranID;
                    myCommand.Parameters["@CLIENTID"].Value = this.ClientID;
                    myCommand.Parameters["@JOBID"].Value = this.JobID;

                    // The VAT row posts to the VAT control nominal and links back to the sales
                    // control through ANALYSISID.
                    myCommand.Parameters["@TRANSUBTYPE"].Value = "VAT";
                    myCommand.Parameters["@NOMINALID"].Value = this.VATControlID;
                    myCommand.Parameters["@ANALYSISID"].Value = this.SalesControlID;
                    // The VAT row takes the side opposite the master. In Debit mode with VAT 20,
                    // it credits 20.
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@DEBIT"].Value = 0;
                        myCommand.Parameters["@CREDIT"].Value = this.VATAmount;
                    }
                    else
                    {
                        myCommand.Parameters["@DEBIT"].Value = this.VATAmount;
                        myCommand.Parameters["@CREDIT"].Value = 0;
                    }
                    myCommand.Parameters["@ALLOCAMOUNT"].Value = 0;
                    myCommand.Parameters["@VATAMOUNT"].Value = this.VATAmount;
                    myCommand.Parameters["@NARRATION"].Value = this.Narration;
                    myCommand.Parameters["@VATID"].Value = this.VATID;
                    myCommand.Parameters["@VATCODE"].Value = this.VATCode;
                    myCommand.Parameters["@VATRATE"].Value = this.VATRate;
                    myCommand.Parameters["@NETAMOUNT"].Value = this.NetAmount;
                    // GROSSAMOUNT and BALANCE hold the whole entry's gross on the VAT and analysis
                    // rows too, not just that row's own posted amount.
                    myCommand.Parameters["@GROSSAMOUNT"].Value = this.NetAmount + this.VATAmount;
                    myCommand.Parameters["@BALANCE"].Value = this.NetAmount + this.VATAmount;
                    myCommand.Parameters["@YEARFLAG"].Value = this.YearFlag;

                    myCommand.Parameters["@CONVERSIONRATE"].Value = this.ConversionRate;
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = 0;
                        myCommand.Parameters["@CONVCREDIT"].Value = this.ConvVATAmount;
                    }
                    else
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = this.ConvVATAmount;
                        myCommand.Parameters["@CONVCREDIT"].Value = 0;
                    }
                    myCommand.Parameters["@CONVVATAMOUNT"].Value = this.ConvVATAmount;
                    myCommand.Parameters["@CONVNETAMOUNT"].Value = this.ConvNetAmount;
                    myCommand.Parameters["@CONVGROSSAMOUNT"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    if (ConvGrossAmount1 == 0)
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    else
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvGrossAmount1;
                    myCommand.Parameters["@InterestCalc"].Value = this.InterestCalc;
                    

                    myCommand.ExecuteNonQuery();

                    myCommand.Parameters["@TRANID"].Value = this.TranID;
                    myCommand.Parameters["@CLIENTID"].Value = this.ClientID;
                    myCommand.Parameters["@JOBID"].Value = this.JobID;
                    // The analysis row posts to AnalysisID as its nominal. Its TRANID, CLIENTID
                    // and JOBID are set again even though the values have not changed.
                    myCommand.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                    myCommand.Parameters["@NOMINALID"].Value = this.AnalysisID;
                    myCommand.Parameters["@ANALYSISID"].Value = this.SalesControlID;
                    // In Debit mode this row credits net 100. Together with the VAT row's 20, the
                    // credits total 120, matching the master's debit of 120 in Add mode.
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@DEBIT"].Value = 0;
                        myCommand.Parameters["@CREDIT"].Value = this.NetAmount;
                    }
                    else
                    {
                        myCommand.Parameters["@DEBIT"].Value = this.NetAmount;
                        myCommand.Parameters["@CREDIT"].Value = 0;
                    }
                    myCommand.Parameters["@VATAMOUNT"].Value = this.VATAmount;
                    // The analysis row uses SplitNarration, whereas the master and VAT rows use
                    // Narration.
                    myCommand.Parameters["@NARRATION"].Value = this.SplitNarration;
                    myCommand.Parameters["@VATID"].Value = this.VATID;
                    myCommand.Parameters["@VATCODE"].Value = this.VATCode;
                    myCommand.Parameters["@VATRATE"].Value = this.VATRate;
                    myCommand.Parameters["@NETAMOUNT"].Value = this.NetAmount;
                    myCommand.Parameters["@GROSSAMOUNT"].Value = this.NetAmount + this.VATAmount;
                    myCommand.Parameters["@BALANCE"].Value = this.NetAmount + this.VATAmount;
                    myCommand.Parameters["@YEARFLAG"].Value = this.YearFlag;

                    myCommand.Parameters["@CONVERSIONRATE"].Value = this.ConversionRate;
                    if (strFeesMode == "Debit")
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = 0;
                        myCommand.Parameters["@CONVCREDIT"].Value = this.ConvNetAmount;
                    }
                    else
                    {
                        myCommand.Parameters["@CONVDEBIT"].Value = this.ConvNetAmount;
                        myCommand.Parameters["@CONVCREDIT"].Value = 0;
                    }
                    myCommand.Parameters["@CONVVATAMOUNT"].Value = this.ConvVATAmount;
                    myCommand.Parameters["@CONVNETAMOUNT"].Value = this.ConvNetAmount;
                    myCommand.Parameters["@CONVGROSSAMOUNT"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    if (ConvGrossAmount1 == 0)
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvNetAmount + this.ConvVATAmount;
                    else
                        myCommand.Parameters["@CONVGROSSAMOUNT1"].Value = this.ConvGrossAmount1;
                    myCommand.Parameters["@InterestCalc"].Value = this.InterestCalc;
                    

                    myCommand.ExecuteNonQuery();


                }

                // The new entry's ID is the one read back with the master control insert above.
                if (strAddEditMode == "Add")
                {
                    this.ID = intNewMasterID;
                }

                // The return value comes from AdjustAllocationGridRecords. Because it runs inside
                // the same try block, a SqlException it raises is also handled by the rollback
                // below.
                return AdjustAllocationGridRecords();
            }
            catch (System.Data.SqlClient.SqlException sqlErr)
            {
                // ErrorMsg receives the full exception text, including the stack trace. The
                // rollback undoes everything done so far in SQLTran, not just this call's inserts.
                // Only SqlException is caught; any other exception propagates without a rollback
                // here.
                this.ErrorMsg = sqlErr.ToString();
                SQLTran.Rollback();
                myCommand.Dispose();
                return false;
            }
        }
        #endregion
    }

}
