/*
 * Saves time sheet entries in the WIP table and looks up the defaults and limits used when they
 * are entered. UpdateUnAllocData and UpdatePass run inside one SQL transaction on the shared
 * this.Connection. Each first backs off a passed record's balances through the Functions helpers,
 * then writes the row, then posts the new gross amount to client, job and WIP analysis balances.
 * The rate steps (GetRateAmout, GetCostRate, CalculateRateAmount) leave surcharge, discount and
 * cap values in instance fields, and the update then binds those fields. The lookup methods open
 * the connection when it is closed and store a SqlException's message in strErrMsg. They then
 * return "", false or -1.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class TimeSheetData
    {
        #region "Methods"

        /// <summary>
        /// This function updates an existing time sheet transaction for the relevant staff,
        /// recalculating the rate amounts and adjusting the balances when it is passed.
        /// </summary>
        /// <returns>A Boolean value indicating the success of the update</returns>
        public bool UpdateUnAllocData()
        {
            // Holds the gross rate from GetRateAmout(false). It is passed to CalculateRateAmount
            // and also written as OriginalRate, so the row keeps the rate from before surcharge
            // and discount.
            double dblGrossRateResult = 0;
            double dblCostRateResult = 0;

            // The wait cursor is set outside the try block, and the finally block sets it back to
            // the default whether the update succeeds or fails.
            Cursor.Current = Cursors.WaitCursor;

            // Every editable column of the WIP row is rewritten from this object's fields, keyed
            // only by ID. Any column that should stay the same must already hold its stored value
            // in the matching field.
            string strSQL = "UPDATE WIP SET ";
            strSQL = strSQL + "StaffID = @StaffID, PostDate = @PostDate, ";
            strSQL = strSQL + "BatchDate = @BatchDate, RefNo = @RefNo, ";
            strSQL = strSQL + "AccUnits = @AccUnits, BatchTotal = @BatchTotal, ";
            strSQL = strSQL + "CheckTotal = @CheckTotal, Narration = @Narration, ";
            strSQL = strSQL + "TranDate = @TranDate, PeriodNo = @PeriodNo, ";
            strSQL = strSQL + "ClientID = @ClientID, JobID = @JobID, ";
            strSQL = strSQL + "CostCentreID = @CostCentreID, WIPDrID = @WIPDrID, ";
            strSQL = strSQL + "WIPCrID = @WIPCrID, ActivityID =@ActivityID, ";
            strSQL = strSQL + "Units = @Units, RateID = @RateID, Rate = @Rate, ";
            strSQL = strSQL + "OriginalRate = @OriginalRate, RateSource = @RateSource, ";
            strSQL = strSQL + "NetAmount = @NetAmount, GrossAmount = @GrossAmount, ";
            strSQL = strSQL + "DiscPercent = @DiscPercent, DiscAmount = @DiscAmount, ";
            strSQL = strSQL + "SurchargePercent = @SurchargePercent, ";
            strSQL = strSQL + "SurchargeAmount = @SurchargeAmount, Cap = @Cap, ";
            strSQL = strSQL + "CostRate = @CostRate, CostAmount = @CostAmount, ";
            strSQL = strSQL + "Passed = @Passed, LastChangedBy = @LastChangedBy, ";
            strSQL = strSQL + "LastChangedOn = @LastChangedOn, ";
            strSQL = strSQL + "Chargeable=@Chargeable, NonChargeable=@NonChargeable, ";
            strSQL = strSQL + "Total=@Total,StartTime=@StartTime,FinishTime=@FinishTime ";
            strSQL = strSQL + "WHERE ID = @ID";

            // These are declared outside the try block so that the catch and finally blocks can
            // roll back and dispose whatever was created before a failure.
            SqlCommand objCommand = null;
            SqlTransaction objTransaction = null;

            try
            {

                dblGrossRateResult = GetRateAmout(false);

                // The period number is derived from the transaction date on each update, so
                // changing dtTranDate can move the entry into another period.
                int intPeriodNo = Functions.GetPeriodNo(this.Connection, dtTranDate);
                // These rate lookups and the CalculateRateAmount call after them run before the
                // transaction starts, so none of their reads are part of it.
                dblCostRateResult = GetCostRate();

                //Calculate the rate amount
                CalculateRateAmount(intClientID, intWIPDrID, intJobID, dblGrossRateResult);

                // By this point CalculateRateAmount has set dblSurchargeAmount,
                // dblSurchargePercent, dblCap, dblDiscAmount and dblDiscPercent, and the update
                // binds those values below.
                objCommand = new SqlCommand();

                // The connection is opened only when closed, so a connection that is already open
                // is reused as it is.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                // The balance back-off, the row update and the balance repost all share this
                // transaction, so either all of them are committed together or all are rolled
                // back.
                objTransaction = this.Connection.BeginTransaction();
                
                objCommand.Connection = this.Connection;
                // The Functions balance helpers receive this same command, so their statements run
                // on the connection and transaction set here.
                objCommand.Transaction = objTransaction;

                //If it has been passed for the record that has been changed
                //we need to back off the original amounts from the original
                //analysis and client codes, before we adjust for the new amounts
                if (GetPass() == "Yes")
                {
                    Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
                }

                // Clears anything the balance calls left on the shared command, so that only the
                // UPDATE's own parameters are bound.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;

                // Each parameter name must match a placeholder in strSQL. The order of adding does
                // not matter, because values are assigned by name below.
                objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@BatchDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@AccUnits", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@OriginalRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@RateSource", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscPercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargePercent", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@SurchargeAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Cap", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostRate", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@CostAmount", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@Chargeable", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@NonChargeable", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Total", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@FinishTime", SqlDbType.DateTime));
                

                // Most values come straight from the instance fields. The caller must have loaded
                // or set all of them before calling, or the stored row will be overwritten with
                // defaults.
                objCommand.Parameters["@StaffID"].Value =  intStaffID;
                objCommand.Parameters["@PostDate"].Value = dtPostDate;
                objCommand.Parameters["@BatchDate"].Value = dtBatchDate;
                objCommand.Parameters["@RefNo"].Value = strRefNo;
                objCommand.Parameters["@AccUnits"].Value = dblAccUnits;
                objCommand.Parameters["@BatchTotal"].Value = dblBatchTotal;
                objCommand.Parameters["@CheckTotal"].Value = dblCheckTotal;
                objCommand.Parameters["@Narration"].Value = strNarration;
                objCommand.Parameters["@TranDate"].Value = dtTranDate;
                objCommand.Parameters["@PeriodNo"].Value = intPeriodNo; 
                objCommand.Parameters["@ClientID"].Value = intClientID;
                objCommand.Parameters["@JobID"].Value = intJobID; 
                objCommand.Parameters["@CostCentreID"].Value = intCostID;
                objCommand.Parameters["@WIPDrID"].Value = intWIPDrID;
                objCommand.Parameters["@WIPCrID"].Value = intWIPCrID;
                objCommand.Parameters["@ActivityID"].Value = intActivityID;
                objCommand.Parameters["@Units"].Value = dblUnits;
                objCommand.Parameters["@RateID"].Value = intRateID;
                
                // If the rate id is 0 then we do not have a rate applied
                // then the net amount is the same as gross.
                if (intRateID==0)
                    dblNetAmount = dblGrossAmount;

                objCommand.Parameters["@Rate"].Value = dblRate;
                // Rate stores the dblRate field, while OriginalRate stores the freshly looked-up
                // gross rate, so the two can differ.
                objCommand.Parameters["@OriginalRate"].Value = dblGrossRateResult;
                objCommand.Parameters["@RateSource"].Value = strRateSource;
                // When intRateID is 0, this value has just been replaced by the gross amount, so
                // net equals gross.
                objCommand.Parameters["@NetAmount"].Value = dblNetAmount;
                objCommand.Parameters["@GrossAmount"].Value = dblGrossAmount;
                objCommand.Parameters["@DiscPercent"].Value = dblDiscPercent;
                objCommand.Parameters["@DiscAmount"].Value = dblDiscAmount;
                objCommand.Parameters["@SurchargePercent"].Value = dblSurchargePercent;
                objCommand.Parameters["@SurchargeAmount"].Value = dblSurchargeAmount;
                objCommand.Parameters["@Cap"].Value = dblCap;

                //Calculate the Cost Rate & Cost Amount
                this.dblCostRate = dblCostRateResult;
                // The cost amount uses dblCostUnits rather than dblUnits. For example, a cost rate
                // of 40 and 2.5 cost units give 100.
                this.dblCostAmount = dblCostRate * dblCostUnits;

                objCommand.Parameters["@CostRate"].Value = dblCostRate;
                objCommand.Parameters["@CostAmount"].Value = dblCostAmount;

                objCommand.Parameters["@Chargeable"].Value = dblChargeable;
                objCommand.Parameters["@NonChargeable"].Value = dblNonChargeable;
                objCommand.Parameters["@Total"].Value = dblTotal;
                objCommand.Parameters["@Passed"].Value = strPassed;

                // The logon user's number is bound to a VarChar parameter, so the provider sends
                // it as text.
                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objCommand.Parameters["@ID"].Value = intID;

                // Convert.ToDateTime(null) is DateTime.MinValue, so an unset start time is stored
                // as a database NULL instead of that minimum date.
                if (this.StartTime == Convert.ToDateTime(null))
                    objCommand.Parameters["@StartTime"].Value = System.DBNull.Value;
                else
                    objCommand.Parameters["@StartTime"].Value = this.StartTime;

                // Same rule as the start time: a finish time equal to DateTime.MinValue is written
                // as NULL.
                if (this.FinishTime == Convert.ToDateTime(null))
                    objCommand.Parameters["@FinishTime"].Value = System.DBNull.Value;
                else
                    objCommand.Parameters["@FinishTime"].Value = this.FinishTime;

                // The row is rewritten before the new amounts are posted, so the balance helpers
                // run after it within the same transaction.
                objCommand.ExecuteNonQuery();

                //Now once the trans header record has been updated,
                //we need to update the analysis and client records
                if (strPassed == "Yes")
                {
                    // Reposting depends on the strPassed field as it now stands. The back-off
                    // above depends on GetPass(), and the two checks are made separately.
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    // The debit and credit WIP analysis codes get the gross amount in opposite
                    // argument positions of UpdateWIPAnalBalance: (0, amount) for the debit code
                    // and (amount, 0) for the credit code.
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // Nothing is visible to other connections until this commit. The connection is
                // closed right after it.
                objTransaction.Commit();
                objCommand.Dispose();

                this.Connection.Close();
                
                // UpdatePassed runs after the commit, outside the transaction, for this object's
                // staff, batch and year prefix.
                UpdatePassed(this.intStaffID, this.intBatchID, this.intYrPrefix);

                return true;
            }
            catch (SqlException ex)
            {
                // A SqlException rolls back the reversal, update and repost together. The message
                // is left in strErrMsg and false is returned.
                if (objTransaction != null)
                    objTransaction.Rollback();
                this.Connection.Close();
                if (objCommand != null)
                    objCommand.Dispose();
                if (objTransaction != null)
                    objTransaction.Dispose();
                Cursor.Current = Cursors.Default;

                strErrMsg = ex.Message;
                return false;
            }
            finally
            {
                // The finally block runs on both the success and failure paths, so closing and
                // disposing again here repeats what the try or catch block may already have done.
                this.Connection.Close();
                if (objCommand != null)
                    objCommand.Dispose();
                if (objTransaction != null)
                    objTransaction.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// This function updates the value field on the relevant Client code
        /// when time is posted.
        /// </summary>
        /// <returns>A Boolean value indicating the success of the update.</returns>
        public bool UpdateBalance()
        {
            // Only runs UpdatePassed for the current staff, batch and year prefix. It reports
            // false on any exception and does not set strErrMsg.
            try
            {
                UpdatePassed(this.intStaffID, this.intBatchID, this.intYrPrefix);

                return true;
            }
            catch
            {
                return false;
            }
            
        }

        /// <summary>
        /// This function updates the Passed field for a given transaction
        /// within the WIP table.
        /// </summary>
        /// <param name="intID">Integer: the ID of the record to pass or un-pass</param>
        /// <param name="PassWIP">Boolean: whether we are passing or un-passing the transaction</param>
        public bool UpdatePass (int intID, bool PassWIP)
        {
            // Sets only the Passed flag and the audit columns of one WIP row, and moves that row's
            // balances to match.
            string strSQL = "";
 
            // The flag is written into the SQL as a literal, 'Yes' or 'No', rather than as a
            // parameter.
            if(PassWIP)
            {
                strSQL  = "UPDATE WIP SET Passed = 'Yes', ";
            }
            else
            {
                strSQL  = "UPDATE WIP SET Passed = 'No', ";
            }

            strSQL = strSQL + "LastChangedBy = @LastChangedBy, ";
            strSQL = strSQL + "LastChangedOn = @LastChangedOn ";
            strSQL = strSQL + " WHERE ID = @ID";

            SqlCommand objCommand = null;
            SqlTransaction objTransaction = null;

            try
            {
                // The command is created with the update text, but the balance helpers may run
                // other statements on it first. The text and parameters are set again below.
                objCommand = new SqlCommand(strSQL, this.Connection);

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                // The back-off, the flag update and the repost commit or roll back together.
                objTransaction = this.Connection.BeginTransaction();
                objCommand.Transaction = objTransaction;

                //If it has been passed for the record that has been changed
                //we need to back off the original amounts from the original
                //analysis and client codes, before we adjust for the new amounts
                if (GetPass() == "Yes")
                {
                    // Balances are backed off using the intID parameter, the same ID the WHERE
                    // clause updates.
                    Functions.UpdateClientWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(objCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(objCommand, intID, true, true);
                }

                // Clears parameters the balance calls may have added, leaving only the three this
                // update needs.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQL;

                objCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                objCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
                objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                objCommand.Parameters["@ID"].Value = intID;

                objCommand.ExecuteNonQuery();

                //Now once the trans header record has been updated,
                //we need to update the analysis and client records
                if (PassWIP)
                {
                    // The client, job, WIP codes and gross amount posted here come from this
                    // object's fields, not from the row with intID, so those fields must describe
                    // that row. When PassWIP is false nothing is reposted, so the row stays backed
                    // off.
                    Functions.UpdateClientWIPBalance(objCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(objCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(objCommand, intWIPCrID, dblGrossAmount, 0);
                }

                objCommand.Dispose();
                objTransaction.Commit();

            }
            catch (SqlException ex)
            {
                // On a SqlException the transaction is rolled back, the message is kept in
                // strErrMsg, and false is returned before the final return true is reached.
                if (objTransaction != null)
                    objTransaction.Rollback();
                this.Connection.Close();
                objCommand.Dispose();
                if (objTransaction != null)
                    objTransaction.Dispose();
                strErrMsg = ex.Message;
                return false;
            }
            finally
            {
                this.Connection.Close();
                objCommand.Dispose();
                if (objTransaction != null)
                    objTransaction.Dispose();
            }
            // Reached only when no SqlException occurred. Other exceptions propagate to the caller
            // after the finally block.
            return true;
        }

        /// <summary>
        /// This function returns the default job code for the specified client
        /// if it exists.
        /// </summary>
        /// <param name="intClient">The integer value of the selected client</param>
        /// <returns>The default job code as a string</returns>
        public string GetDefaultJobCode(int intClient)
        {
            // Returns a job code only when the client has exactly one job. No job or several jobs
            // give "", and so does a SqlException.
            string strDefault = "";
            string strSQL = "select J.CODE AS JOBCODE ";
            // The WHERE on C.ID drops the rows where no client matched, so only jobs whose
            // ClientID equals the given ID are counted.
            strSQL = strSQL + "FROM JOB J LEFT OUTER JOIN CLIENT C ON  J.CLIENTID = C.ID ";
            strSQL = strSQL + " WHERE C.ID = @ID";

            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intClient;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;
                objReader = objCommand.ExecuteReader();

                int intRecCount = 0;

                // Every row is read. strDefault keeps the last code and intRecCount counts them,
                // so two jobs give a count of 2 and the result "".
                while (objReader.Read())
                {
                    strDefault = objReader["JOBCODE"].ToString();
                    intRecCount++;
                }
                objReader.Close();

                //Only returns the Job Code if it is the only job for the client
                if (intRecCount == 1)
                    return strDefault;
                else
                    return "";
            }
            catch (SqlException ex)
            {
                // On error the connection is closed and "" is returned, which is the same as the
                // no-default result. The caller can tell them apart only through strErrMsg.
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }

        /// <summary>
        /// This function returns the default WIP code for the specified staff
        /// if it exists.
        /// </summary>
        /// <param name="intStaff">The integer value of the selected staff</param>
        /// <returns>The default WIP code as a string</returns>
        public string GetDefaultWIPCode(int intStaff)
        {
            // Looks up the code of the WIP analysis record that the staff row's DEFWIPID points
            // to. It returns "" when the staff member or that record is missing.
            string strDefault = "";
            string strSQL = "SELECT W.CODE AS WIPCODE FROM WIPANALYSIS W, STAFF S WHERE ";
            strSQL = strSQL + "S.DEFWIPID = W.ID AND S.ID = @ID";

            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;
            
            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                // With at most one staff row per ID this loop runs at most once. If there were
                // more rows, the last code read would win.
                while (objReader.Read())
                {
                    strDefault = objReader["WIPCODE"].ToString();
                }

                objReader.Close();

                return strDefault;

            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }

        /// <summary>
        /// This function returns the default Non-chargeable WIP code for the 
        /// specified staff if it exists.
        /// </summary>
        /// <param name="intStaff">The integer value of the selected staff</param>
        /// <returns>The default Non-chargeable WIP code as a string</returns>
        public string GetDefaultNonWIPCode(int intStaff)
        {
            // Same lookup as GetDefaultWIPCode, but it follows DEFNONCHWIPID to the non-chargeable
            // default WIP analysis code.
            string strDefault = "";
            string strSQL = "SELECT W.CODE AS WIPCODE FROM WIPANALYSIS W, STAFF S WHERE ";
            strSQL = strSQL + "S.DEFNONCHWIPID = W.ID AND S.ID = @ID";

            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = intStaff;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                while (objReader.Read())
                {
                    strDefault = objReader["WIPCODE"].ToString();
                }
                objReader.Close();
                
                return strDefault;
            }
            catch (SqlException ex)
            {

                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return "";
            }
        }
        
        /// <summary>
        /// This function determines if the record passed is a job code for the
        /// specified client.
        /// </summary>
        /// <param name="strClient">String: the current client code</param>
        /// <param name="strJob">String: the job code we are checking</param>
        /// <returns>Boolean value indicating true if the job record exists
        /// for the specified client and false if it does not.</returns>
        public bool IsJobforClient(string strClient, string strJob)
        {
            // Matches by codes, not IDs: true when some job with code strJob belongs to the client
            // with code strClient.
            bool blnJob = false;
            string strSQL = "select J.ID from job J, Client C where ";
            strSQL = strSQL + " C.CODE = @Client and J.code = @Job ";
            strSQL = strSQL + " and J.ClientID = C.ID";

            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);

            objCommand.Parameters.Add(new SqlParameter("@Client", SqlDbType.VarChar));
            objCommand.Parameters["@Client"].Value = strClient;
            objCommand.Parameters.Add(new SqlParameter("@Job", SqlDbType.VarChar));
            objCommand.Parameters["@Job"].Value = strJob;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                // Any returned row sets the result to true. No rows, or a SqlException, give
                // false.
                while (objReader.Read())
                {
                    blnJob = true;
                }
                objReader.Close();

                return blnJob;

            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// This function determines if the WIP code passed is of Class Type Time
        /// </summary>
        /// <param name="strWIPCode">String: the WIP analysis code being tested</param>
        /// <param name="boolChargeable">Boolean: whether we are testing for a chargeable code</param>
        /// <returns>Boolean value indicating true if the WIP analysis code is
        /// of class type Time and false if it is not.</returns>
        public bool IsWIPChargeableTime(string strWIPCode, bool boolChargeable)
        {
            // Checks that a WIP analysis code exists with type 'Time' and the chargeable text that
            // the flag selects.
            bool blnTime = false;
            string strSQL;
                     
            // The flag chooses the exact text matched in the Chargeable column: 'Chargeable' when
            // true, 'Non-Chargeable' when false.
            if (boolChargeable)
            {
                strSQL = "select code from wipanalysis where ";
                strSQL = strSQL + " type = 'Time' " ;
                strSQL = strSQL + " and Chargeable = 'Chargeable' and Code = @Code";
            }
            else
            {
                strSQL = "select code from wipanalysis where ";
                strSQL = strSQL + " type = 'Time' ";
                strSQL = strSQL + " and Chargeable = 'Non-Chargeable' and Code = @Code";
            }


            // The code is always passed as a parameter. Only the fixed type and chargeable
            // literals differ between the two queries.
            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            objCommand.Parameters["@Code"].Value = strWIPCode;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                while (objReader.Read())
                {
                    blnTime = true;
                }
                objReader.Close();

                return blnTime;

            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Applies the WIP analysis surcharge and cap and the job or client discount to a per-unit
        /// rate, and returns it rounded. It also writes the surcharge, discount and cap fields that
        /// UpdateUnAllocData binds later. It uses this.Connection as it is and does not open it.
        /// </summary>
        public double CalculateRateAmount(int intClient,  int intWIPID, int intJob, double dblRateAmt)
        {
            // A zero rate returns 0 at once, without touching the surcharge, discount or cap
            // fields, so they keep their previous values.
            if (dblRateAmt == 0)
                return 0;
            else
            {
                SqlCommand objCommand = null;
                SqlDataReader objReader = null;
                string strSQL;
                double dblSurchargePC = 0;
                double dblSurchargeAmt = 0;
                double dblCapAmt = 0;
                // -1 marks that no job discount has been found yet, which makes the code fall back
                // to the client's discount below.
                double dblDiscPC = -1;
                double dblDiscAmt = 0;

                try
                {
                    objCommand = new SqlCommand();
                    objCommand.Connection = this.Connection;

                    // With no WIP analysis ID, the surcharge and cap stay 0, so the rate is
                    // neither surcharged nor capped.
                    if (intWIPID != 0)
                    {
                       
			            strSQL = "SELECT ReviewDate, SurchargeBefore, SurchargeAfter, Cap ";
			            strSQL = strSQL +  "FROM WIPAnalysis WHERE ID = @ID ";

				        objCommand.Parameters.Clear();
				        objCommand.CommandText = strSQL;

				        objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objCommand.Parameters["@ID"].Value = intWIPID;
                        objReader = objCommand.ExecuteReader();

                        if (objReader.Read())
                        {
                            // A NULL ReviewDate reads as "", so the before-review surcharge is
                            // used.
                            if (objReader["ReviewDate"].ToString() == "")
                                dblSurchargePC = Convert.ToDouble(objReader["SurchargeBefore"]);
                            else
                            {
                                // The after-review surcharge applies only when the transaction
                                // date is strictly later. A transaction on the review date itself
                                // uses SurchargeBefore.
                                if (this.dtTranDate > Convert.ToDateTime(objReader["ReviewDate"].ToString()) )
                                {
                                    dblSurchargePC = Convert.ToDouble(objReader["SurchargeAfter"]);
                                }
                                else
                                {
                                    dblSurchargePC = Convert.ToDouble(objReader["SurchargeBefore"]);
                                }
                            }

                            // A cap of 0 means no cap in the comparison below.
                            dblCapAmt = Convert.ToDouble(objReader["Cap"]);
                        }

                        objReader.Close();
                    }

                    // The job's discount is looked up only for a positive job ID, and only when
                    // that job belongs to the given client.
                    if (intJob > 0)
                    {
                        strSQL = "SELECT W.Discount FROM Job J, WIPDiscount W ";
				        strSQL = strSQL + "WHERE J.WIPDiscID = W.ID AND J.ID = @JobID AND ";
				        strSQL = strSQL + "J.ClientID = @ClientID ";

				        objCommand.Parameters.Clear();
				        objCommand.CommandText = strSQL;

				        objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
				        objCommand.Parameters["@JobID"].Value = intJob;
				        objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
				        objCommand.Parameters["@ClientID"].Value = intClient;
				        
				        objReader = objCommand.ExecuteReader();

                        if (objReader.Read())
                        {
                            dblDiscPC = Convert.ToDouble(objReader["Discount"]);
                        }

                        objReader.Close();
                    }

                    // When no job discount was found, the discount resets to 0 and the client's
                    // discount is tried. It stays 0 if the client has none.
                    if (dblDiscPC == -1)
                    {
                        dblDiscPC = 0;

                        strSQL = "SELECT W.Discount FROM Client C, WIPDiscount W ";
				        strSQL = strSQL + "WHERE C.WIPDiscID = W.ID AND C.ID = @ClientID ";

				        objCommand.Parameters.Clear();
				        objCommand.CommandText = strSQL;

    				    objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
				        objCommand.Parameters["@ClientID"].Value = intClient;
				        
				        objReader = objCommand.ExecuteReader();

                        if (objReader.Read())
                        {
                            dblDiscPC = Convert.ToDouble(objReader["Discount"]);
                        }
                        objReader.Close();
                    }
                    
                    // The surcharge is a percentage of the rate. For example, a rate of 100 at 10%
                    // gives a surcharge of 10 and a rate of 110.
                    dblSurchargeAmt = dblRateAmt * dblSurchargePC * 0.01;
                    dblRateAmt += dblSurchargeAmt;

                    // The cap is compared with the surcharged rate. With a cap of 0, or a rate
                    // below the cap, the discount is taken off the rate: 110 at 5% becomes 104.5.
                    if (dblRateAmt < dblCapAmt || dblCapAmt == 0)
                    {
                        dblDiscAmt = dblRateAmt * dblDiscPC * 0.01;
                        dblRateAmt -= dblDiscAmt;
                    }
                    else
                    {
                        // At or above the cap, the cap replaces the rate and the discount is taken
                        // from the cap. With a cap of 105 and 5%, the discount is 5.25 and the
                        // rate is 99.75.
                        dblDiscAmt = dblCapAmt * dblDiscPC * 0.01;
                        dblRateAmt = dblCapAmt - dblDiscAmt;
                    }
                  
                    objCommand.Dispose();
                   
                    // With no rate ID, the surcharge, discount and cap fields are all zeroed. The
                    // returned rate is still the adjusted one.
                    if(intRateID ==0)
                    {
                        dblSurchargeAmt = 0;
                        dblSurchargePC = 0;
                        dblCapAmt = 0;
                        dblDiscAmt = 0;
                        dblDiscPC = 0;
                    }

                    // The per-unit surcharge and discount are scaled by dblUnits. For example, a
                    // surcharge of 10 on 3 units stores 30.
                    dblSurchargeAmount = dblSurchargeAmt * dblUnits ;
                    dblSurchargePercent = dblSurchargePC;

                    dblCap = dblCapAmt;
                    dblDiscAmount = dblDiscAmt * dblUnits;
                    dblDiscPercent = dblDiscPC;

                    // Formatting with "f" and parsing back rounds to the current culture's default
                    // number of decimal places. Where that is two, 104.456 becomes 104.46.
                    dblRateAmt = Convert.ToDouble(dblRateAmt.ToString("f"));

                    return dblRateAmt;
                }
                catch (SqlException ex)
                {
                    // On a SqlException the rate is returned as far as it had been adjusted, the
                    // reader is closed if open, and the message is kept in strErrMsg.
                    strErrMsg = ex.Message;
                    if(objReader != null && !objReader.IsClosed)
                        objReader.Close();
                    this.Connection.Close();
                    objCommand.Dispose();
                    return dblRateAmt;
                }
            }
        }

        /// <summary>
        /// This function returns the next MaxYear for posting a timesheet
        /// </summary>
        public int GetMaxYear(int intStaff)
        {
            // Returns the staff member's latest current-year time year prefix. It returns 0 when
            // there is none and -1 on a SqlException.
            int intYear = 0;
            // The inner queries pick the highest ID among the staff's 'C' time rows with the
            // largest yrPrefix, and the outer query reads that row's yrPrefix.
            string strSQL = "select yrPrefix from wip where id = " +
                "(select max(ID) from wip where StaffID = @StaffID AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C' " +
                "and yrprefix=(select max(yrprefix) from wip where StaffID = @StaffID AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'))";
            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                // With no matching rows the outer query returns nothing, so the loop never runs
                // and 0 is returned.
                while (objReader.Read())
                {
                    if (objReader["yrPrefix"].ToString() == "")
                    {
                        intYear = 0;
                    }
                    else
                    {
                        intYear = Convert.ToInt32(objReader["yrPrefix"].ToString());
                    }
                }
                objReader.Close();
                objCommand.Dispose();
                return intYear;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }
        
        /// <summary>
        /// Returns the next MaxBatch and defaults to the maxyear given
        /// </summary>
        public int GetMaxBatch(int intStaff, int intYr)
        {
            // Finds the highest batch number for the staff member in a year prefix. The year found
            // by GetMaxYear is preferred, and intYr is used only when GetMaxYear returns 0.
            int intBatch = 0;
            int intYear = this.GetMaxYear(intStaff);
            if (intYear == 0)
                intYear = intYr;
            // MAX over no rows still returns one row holding NULL. That reads as "" below and
            // gives a batch of 0.
            string strSQL = "select Max(BatchID) as MAXBATCH from WIP Where StaffID = @StaffID and yrPrefix = @yrPrefix AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C'";
            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            objCommand.Parameters["@yrPrefix"].Value = intYear;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                while (objReader.Read())
                {
                    // A NULL maximum reads as "" and maps to 0, so 0 means no batches in that
                    // year. -1 is kept for a SqlException.
                    if (objReader["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = Convert.ToInt32(objReader["MAXBATCH"].ToString());
                    }
                }

                objReader.Close();
                objCommand.Dispose();

                return intBatch;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// This function returns the next MaxBatch without a year
        /// </summary>
        public int GetMaxBatch(int intStaff)
        {
            // Like the other overload, but the year prefix comes from the subquery instead of from
            // GetMaxYear.
            int intBatch = 0;
            // The year subquery filters only on staff and time type, not on YEARFLAG. The outer
            // MAX counts only the 'C' rows in that year, so it can be NULL and give 0.
            string strSQL = "select Max(BatchID) as MAXBATCH from WIP Where StaffID = @StaffID AND TRANTYPE = @TRANTYPE  AND YEARFLAG = 'C' and YrPrefix IN(SELECT MAX(YRPREFIX) FROM WIP WHERE TRANTYPE=@TRANTYPE and STAFFID=@StaffID)";
            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                while (objReader.Read())
                {
                    if (objReader["MAXBATCH"].ToString() == "")
                    {
                        intBatch = 0;
                    }
                    else
                    {
                        intBatch = Convert.ToInt32(objReader["MAXBATCH"].ToString());
                    }
                }

                objReader.Close();
                objCommand.Dispose();

                return intBatch;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        /// <summary>
        /// Returns the highest year prefix recorded for a batch number and staff member across all
        /// transaction types. It returns 0 when there is none and -1 on a SqlException.
        /// </summary>
        public int GetYrPrefix(int BatchID, int intStaff)
        {
            int intMaxYrPrefix = 0;
            // Batch numbers repeat across years, so MAX picks the latest year that holds this
            // batch for the staff member.
            string strSQL = "select Max(YrPrefix) AS MAXYRPREFIX from WIP Where BatchID=@BatchID and StaffID=@StaffID";
            SqlCommand objCommand = new SqlCommand(strSQL, this.Connection);
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = intStaff;
            objCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            objCommand.Parameters["@BatchID"].Value = BatchID;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objReader = null;

                objReader = objCommand.ExecuteReader();

                while (objReader.Read())
                {
                    // A NULL maximum, meaning no rows for the batch, reads as "" and gives 0.
                    if (objReader["MAXYRPREFIX"].ToString() == "")
                    {
                        intMaxYrPrefix = 0;
                    }
                    else
                    {
                        intMaxYrPrefix = Convert.ToInt32(objReader["MAXYRPREFIX"].ToString());
                    }
                }

                objReader.Close();
                objCommand.Dispose();

                return intMaxYrPrefix;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                this.Connection.Close();
                objCommand.Dispose();
                return -1;
            }
        }

        
        #endregion "Methods"
    }
}
