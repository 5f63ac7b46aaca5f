/*
 * Reads and writes the WIP time rows for one staff member's batch, using ADO.NET commands on the
 * class's shared Connection, plus BrowseConnection for one check. The read queries all filter on
 * staff, batch, year prefix, transaction type 'Time' and year flag 'C'. They either return a
 * single answer or, in GetGridFieldValues with a unit type, fill the calculated passed, chargeable
 * and non-chargeable fields for the caller to read afterwards. InsertData and UpdateAllocData
 * write one row inside a transaction. When the row is passed, they also adjust client, job and WIP
 * analysis balances through the same command, so the row and its balances commit or roll back
 * together. The methods that run SQL themselves catch SqlException, store its message in strErrMsg
 * and return a fallback value instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    //This object is used for Minor Time Sheets
    public partial class TimeSheetData
    {
        /// <summary>
        /// Returns one AccUnits value from the current-year time rows of a staff member's batch. On
        /// a SQL error it returns 0 and leaves the message in strErrMsg.
        /// </summary>
        public double GetDistinctAccountableUnits(int intStaff, int intBatch, int intYear)
        {
            //Because of changes due to new hour formating, we need to be able to be able to work out the distinct value for Accountable Units
            double dblAcc = 0;

            // DISTINCT collapses repeated AccUnits values, so a batch whose rows all carry the
            // same value yields exactly one row.
            string strSQL = "SELECT distinct(AccUnits) AS AccountableUnits FROM WIP WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID " + 
                        " AND YRPREFIX = @YRPREFIX " + 
                        " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                // The connection is opened only if closed, and the success path leaves it open for
                // later calls; only the error path closes it.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader myReader = null;

                myReader = myCommand.ExecuteReader();

                // Each row overwrites dblAcc, so the result is the last distinct value the reader
                // returns. With no matching rows it stays 0. For example, rows 2, 2, 2 give a
                // single distinct row and a result of 2.
                while (myReader.Read())
                {
                    dblAcc = Convert.ToDouble(myReader["AccountableUnits"].ToString());
                }
                myReader.Close();

                myCommand.Dispose();

                return dblAcc;
            }
            catch (SqlException myerror)
            {
                // The error is recorded for the caller to show, and the 0 initial value is
                // returned as if nothing had been found.
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                return dblAcc;
            }
        }

        /// <summary>
        /// Totals the Units of the batch's time rows into chargeable and non-chargeable sums and
        /// works out whether every row has passed. It returns nothing; instead it writes
        /// strCalculatedPassed, dblCalculatedChargeable and dblCalculatedNonChargeable, which
        /// callers read after this returns. strTimeUnitType picks the adding rule: "Hours and
        /// Minutes" uses the conversion helpers, and any other value adds plain decimals.
        /// </summary>
        public void GetGridFieldValues(int intStaff, int intBatch, int intYear, string strTimeUnitType)
        {
            double ChargeableTotalDec = 0;
            double NonChargeableTotalDec = 0;

            double ChargeableTotalHrsAndMins = 0;
            double NonChargeableTotalHrsAndMins = 0;

            // Starts as "Yes" and can only be lowered to "No" by a row inside the loop. A batch
            // with no rows therefore reports "Yes" with both totals 0.
            string passed = "Yes";

            // CLIENTID is fetched only to split rows. A row whose client is 0 counts as
            // non-chargeable, and any other client counts as chargeable.
            string strSQL = "SELECT ACCUNITS, PASSED, UNITS, CLIENTID FROM WIP WHERE STAFFID = @STAFFID " + 
                        " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " + 
                        " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader myReader = null;

                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    // A CLIENTID that is not 0 means chargeable time. Rows with an empty UNITS
                    // string are skipped, so they add nothing to either total.
                    if (Convert.ToInt32(myReader["CLIENTID"].ToString()) != 0)
                    {
                        if (myReader["UNITS"].ToString() != "")
                        {
                            if (strTimeUnitType == "Hours and Minutes")
                            {
                                // In hours-and-minutes mode, both the running total and the new
                                // row are turned into decimal hours, added, and the sum is turned
                                // back into the hours-and-minutes form. This avoids adding the
                                // minute parts as if they were decimal fractions.
                                double unitDouble = Convert.ToDouble(myReader["UNITS"].ToString());

                                ChargeableTotalHrsAndMins = ConvertToDecimalHours(ChargeableTotalHrsAndMins) + ConvertToDecimalHours(unitDouble);

                                ChargeableTotalHrsAndMins = ConvertToHoursMinutes(ChargeableTotalHrsAndMins);

                                // The hours-and-minutes total is copied into the decimal variable
                                // because that variable is what gets written to
                                // dblCalculatedChargeable at the end.
                                ChargeableTotalDec = ChargeableTotalHrsAndMins;
                            }
                            else
                            {
                                // Decimal mode simply sums. For example, rows of 1.5 and 2.25 give
                                // a chargeable total of 3.75.
                                if (myReader["Units"].ToString() != "")
                                    ChargeableTotalDec += Convert.ToDouble(myReader["Units"].ToString());
                            }
                        }
                    }

                    // This is the same handling as above, applied to rows with client 0 and
                    // feeding the non-chargeable totals.
                    if (Convert.ToInt32(myReader["CLIENTID"].ToString()) == 0)
                    {
                        if (myReader["UNITS"].ToString() != "")
                        {
                            if (strTimeUnitType == "Hours and Minutes")
                            {
                                double unitDouble = Convert.ToDouble(myReader["UNITS"].ToString());

                                NonChargeableTotalHrsAndMins = ConvertToDecimalHours(NonChargeableTotalHrsAndMins) + ConvertToDecimalHours(unitDouble);

                                NonChargeableTotalHrsAndMins = ConvertToHoursMinutes(NonChargeableTotalHrsAndMins);

                                NonChargeableTotalDec = NonChargeableTotalHrsAndMins;
                            }
                            else
                            {
                                if (myReader["Units"].ToString() != "")
                                    NonChargeableTotalDec += Convert.ToDouble(myReader["Units"].ToString());
                            }
                        }
                    }
                    
                    // A PASSED value of "No" or empty marks the whole batch as not passed. A
                    // database NULL also reaches here as "", because DBNull converts to an empty
                    // string. For example, rows "Yes", "", "Yes" give "No".
                    if (myReader["PASSED"].ToString() == "No" || myReader["PASSED"].ToString() == "")
                    {
                        passed = "No";
                    }
                }
                myReader.Close();

                myCommand.Dispose();

                // The results are published only after the reader has been fully read, so a SQL
                // error partway through never leaves half-summed totals in these fields.
                strCalculatedPassed = passed;
                dblCalculatedChargeable = ChargeableTotalDec;
                dblCalculatedNonChargeable = NonChargeableTotalDec;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                // On error, the fields are reset to not passed with zero totals, so the caller
                // never sees values left over from an earlier batch.
                strCalculatedPassed = "No";
                dblCalculatedChargeable = 0;
                dblCalculatedNonChargeable = 0;
            }
        }

        //Used to determine if to display del button and display it to the user
        public string GetGridFieldValues(int intStaff, int intBatch, int intYear)
        {
            // Starts at "Yes" and becomes "No" if any row's PASSED is "No" or empty. A batch with
            // no rows returns "Yes".
            string passed = "Yes";

            string strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID " + 
                        " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " + 
                        " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            // This check runs on BrowseConnection rather than Connection, so it can be used while
            // Connection is busy with other work.
            SqlCommand myCommand = new SqlCommand(strSQL, BrowseConnection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";

            try
            {
                if (BrowseConnection.State == ConnectionState.Closed)
                {
                    BrowseConnection.Open();
                }

                SqlDataReader myReader = null;
                myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    // Every row is read even after a "No" is found; the answer cannot change back
                    // once lowered.
                    if (myReader["PASSED"].ToString() == "No" || myReader["PASSED"].ToString() == "")
                    {
                        passed = "No";
                    }
                }
                myReader.Close();

                myCommand.Dispose();
                return passed;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                // A SQL error is reported as "No", the same as a batch that has not fully passed.
                return "No";
            }
        }

        //Used to determine if to display UnPass button and display it to the user
        public string GetPassed(int intStaff, int intBatch, int intYear)
        {
            // Returns "No" if at least one row is not yet passed, and "Yes" otherwise. A batch
            // with no rows returns "Yes".
            string passed = "Yes";

            // Here the filtering happens in SQL: only rows whose PASSED is 'NO', empty or NULL
            // come back, so the row count alone decides the answer.
            string strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID " + 
                        " AND ( PASSED = 'NO' OR PASSED = '' OR PASSED IS NULL) " + 
                        " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " + 
                        " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader myReader = null;

                myReader = myCommand.ExecuteReader();

                // Any returned row means some entry is unpassed, and the value of that row does
                // not matter.
                while (myReader.Read())
                {
                    passed = "No";
                }
                myReader.Close();

                myCommand.Dispose();

                return passed;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                // On a SQL error this returns the initial "Yes", with the message left in
                // strErrMsg.
                return passed;
            }
        }

        //Used to determine if to display UnPass button and display it to the user
        public string GetUnPassed(int intStaff, int intBatch, int intYear)
        {
            // The opposite check: returns "Yes" as soon as any row in the batch has PASSED =
            // 'Yes', and "No" when none do or when a SQL error occurs.
            string passed = "No";

            string strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID " + 
                        " AND PASSED = 'Yes' " +
                        " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " + 
                        " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader myReader = null;

                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    passed = "Yes";
                }
                myReader.Close();

                myCommand.Dispose();

                return passed;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                return passed;
            }
        }

        /// <summary>
        /// Runs the same query as GetUnPassed but returns a bool. It stops at the first matching
        /// row, because one passed row is enough to return true. A SQL error returns false.
        /// </summary>
        public bool CheckPass(int intStaff, int intBatch, int intYear)
        {
            bool ifPassed = false;

            string strSQL = "SELECT PASSED FROM WIP WHERE STAFFID = @STAFFID " + 
                            " AND PASSED = 'Yes' " +
                            " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX " + 
                            " AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;

            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;

            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;

            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader myReader = null;

                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    ifPassed = true;
                    // Leaving after the first row avoids reading the remaining passed rows; the
                    // reader is still closed just below.
                    break;
                }
                myReader.Close();

                myCommand.Dispose();

                return ifPassed;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;

                Connection.Close();
                myCommand.Dispose();

                return ifPassed;
            }
        }

        /// <summary>
        /// Saves the object's fields as a new WIP time row and returns true on success. The rate,
        /// period number and cost rate are worked out before the transaction is opened. The insert
        /// and any balance updates then run in one transaction, and the new identity is stored in
        /// ID. On a SqlException it rolls back, sets strErrMsg and returns false. Other exception
        /// types are not caught here; they pass to the caller after the finally block runs.
        /// </summary>
        public bool InsertData()
        {
            double costRate = 0;

            // The wait cursor is put back to the default in both the catch and the finally blocks,
            // so it is restored on every exit.
            Cursor.Current = Cursors.WaitCursor;

            string strSQL;

            // The trailing SELECT @@IDENTITY runs in the same batch as the INSERT. Its result set
            // is read below to get the new row's ID.
            strSQL = "INSERT INTO WIP (TranType, BatchID, BatchNo, YrPrefix,StaffID, " +
                        "PostDate, BatchDate, RefNo, AccUnits, BatchTotal, CheckTotal, " +
                        "Narration, TranDate, PeriodNo, ClientID, JobID, CostCentreID, WIPDrID, WIPCrID, ActivityID, " +
                        "Units, RateID, Rate, OriginalRate, RateSource, NetAmount, GrossAmount, " +
                        "DiscPercent, DiscAmount, SurchargePercent, SurchargeAmount, Cap, CostRate, CostAmount," +
                        "Passed, YearFlag, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,StartTime,FinishTime) " +
                        "VALUES (@TranType, @BatchID, @BatchNo, @YrPrefix,@StaffID, " +
                        "@PostDate, @BatchDate, @RefNo, @AccUnits, @BatchTotal, @CheckTotal, " +
                        "@Narration, @TranDate, @PeriodNo, @ClientID, @JobID, @CostCentreID, @WIPDrID, @WIPCrID, @ActivityID, " +
                        "@Units, @RateID, @Rate, @OriginalRate, @RateSource, @NetAmount, @GrossAmount, " +
                        "@DiscPercent, @DiscAmount, @SurchargePercent, @SurchargeAmount, @Cap, @CostRate, @CostAmount," +
                        "@Passed, @YearFlag, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@StartTime,@FinishTime) " +
                        "SELECT @@IDENTITY AS ID ";

            SqlCommand myCommand = null;
            SqlTransaction myTransaction = null;
            SqlDataReader myReader = null;
            try
            {
                // GetRateAmout and CalculateRateAmount run first because the rate and amount
                // fields they set are written into the parameters further down.
                double originalRate = GetRateAmout(false);

                CalculateRateAmount(intClientID, intWIPDrID, intJobID, originalRate);

                // The period number is derived from the transaction date, so it always matches
                // dtTranDate as inserted.
                int intPeriodNo = Functions.GetPeriodNo(Connection, dtTranDate);

                costRate = GetCostRate();

                myCommand = new SqlCommand(strSQL, Connection);

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // The transaction is begun on the open connection and attached to the command.
                // Every statement run through myCommand, including the balance helpers below, is
                // then part of it.
                myTransaction = Connection.BeginTransaction();
                myCommand.Transaction = myTransaction;

                myCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@BatchNo", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@BatchDate", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@AccUnits", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@BatchTotal", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@CheckTotal", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@Units", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@RateID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@Rate", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@OriginalRate", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@RateSource", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@DiscPercent", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@SurchargePercent", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@SurchargeAmount", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@Cap", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@CostRate", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@CostAmount", SqlDbType.Float));

                myCommand.Parameters.Add(new SqlParameter("@Passed", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@StartTime", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@FinishTime", SqlDbType.DateTime));

                //initialising the form inputs with the parameters
                myCommand.Parameters["@TranType"].Value = "Time";

                myCommand.Parameters["@BatchID"].Value = intBatchID;

                myCommand.Parameters["@BatchNo"].Value = strBatchNo;

                myCommand.Parameters["@YrPrefix"].Value = intYrPrefix;

                myCommand.Parameters["@StaffID"].Value = intStaffID;

                myCommand.Parameters["@PostDate"].Value = dtPostDate;

                myCommand.Parameters["@BatchDate"].Value = dtBatchDate;

                myCommand.Parameters["@RefNo"].Value = strRefNo;

                myCommand.Parameters["@AccUnits"].Value = dblAccUnits;

                myCommand.Parameters["@BatchTotal"].Value = dblBatchTotal;

                myCommand.Parameters["@CheckTotal"].Value = dblCheckTotal;

                myCommand.Parameters["@Narration"].Value = strNarration;

                myCommand.Parameters["@TranDate"].Value = dtTranDate;

                myCommand.Parameters["@PeriodNo"].Value = intPeriodNo;

                myCommand.Parameters["@ClientID"].Value = intClientID;

                myCommand.Parameters["@JobID"].Value = intJobID;

                myCommand.Parameters["@CostCentreID"].Value = intCostID;

                myCommand.Parameters["@WIPDrID"].Value = intWIPDrID;

                myCommand.Parameters["@WIPCrID"].Value = intWIPCrID;

                myCommand.Parameters["@ActivityID"].Value = intActivityID;

                myCommand.Parameters["@Units"].Value = dblUnits;

                myCommand.Parameters["@RateID"].Value = intRateID;

                myCommand.Parameters["@Rate"].Value = dblRate;

                myCommand.Parameters["@OriginalRate"].Value = originalRate;

                myCommand.Parameters["@RateSource"].Value = strRateSource;

                // When no rate ID is chosen, the net amount is forced to equal the gross amount
                // before it is written.
                if (intRateID == 0)
                    dblNetAmount = dblGrossAmount;

                myCommand.Parameters["@NetAmount"].Value = dblNetAmount;

                myCommand.Parameters["@GrossAmount"].Value = dblGrossAmount;

                myCommand.Parameters["@DiscPercent"].Value = dblDiscPercent;

                myCommand.Parameters["@DiscAmount"].Value = dblDiscAmount;

                myCommand.Parameters["@SurchargePercent"].Value = dblSurchargePercent;

                myCommand.Parameters["@SurchargeAmount"].Value = dblSurchargeAmount;

                myCommand.Parameters["@Cap"].Value = dblCap;

                // The cost amount is rebuilt from the fetched cost rate every time. For example, a
                // cost rate of 80 with 1.5 cost units stores 120.
                dblCostRate = costRate;
                dblCostAmount = dblCostRate * dblCostUnits;

                myCommand.Parameters["@CostRate"].Value = dblCostRate;

                myCommand.Parameters["@CostAmount"].Value = dblCostAmount;

                myCommand.Parameters["@Passed"].Value = strPassed;

                myCommand.Parameters["@YearFlag"].Value = sYearFlag;

                myCommand.Parameters["@CreatedBy"].Value = intLogonUser;

                myCommand.Parameters["@CreatedOn"].Value = DateTime.Now;

                myCommand.Parameters["@LastChangedBy"].Value = intLogonUser;

                myCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;

                // Convert.ToDateTime(null) yields DateTime.MinValue. A start or finish time still
                // at that default is therefore stored as NULL rather than as that minimum date.
                if (StartTime == Convert.ToDateTime(null))
                    myCommand.Parameters["@StartTime"].Value = System.DBNull.Value;
                else
                    myCommand.Parameters["@StartTime"].Value = StartTime;

                if (FinishTime == Convert.ToDateTime(null))
                    myCommand.Parameters["@FinishTime"].Value = System.DBNull.Value;
                else
                    myCommand.Parameters["@FinishTime"].Value = FinishTime;

                myReader = myCommand.ExecuteReader();

                // If the ID cannot be read or converted, the empty catch leaves ID unchanged and
                // the insert still commits.
                if (myReader.Read())
                {
                    try
                    {
                        ID = Convert.ToInt32(myReader["ID"]);
                    }
                    catch
                    {
                    };
                }

                // The reader must be closed before the same command and connection can run the
                // balance updates.
                myReader.Close();

                // Balances are moved only for a row saved as passed. The gross amount goes to the
                // client and job, and it is applied to the debit and credit WIP analysis codes in
                // opposite argument positions.
                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(myCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(myCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(myCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(myCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // The commit covers the insert and the balance updates together; an error before
                // this point rolls all of them back.
                myTransaction.Commit();

                myCommand.Dispose();
                Connection.Close();

                return true;
            }
            catch (SqlException myerror)
            {
                // Rollback is attempted only if the transaction was begun. A SQL error in the rate
                // or period lookups happens before BeginTransaction, so there is nothing to roll
                // back.
                if (myTransaction != null) myTransaction.Rollback();

                Connection.Close();
                if (myCommand != null) myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();

                strErrMsg = myerror.Message;

                Cursor.Current = Cursors.Default;

                return false;
            }
            finally
            {
                // The finally block runs after both the return true and the return false paths, so
                // the connection is closed and the command and transaction disposed on every exit.
                Connection.Close();
                if (myCommand != null) myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Saves changes to an existing row. The transaction date is first copied onto the row's
        /// allocation records. GetWIPAllocAmount for intID then decides the path: a positive
        /// allocated amount uses UpdateAllocData, and zero or less uses UpdateUnAllocData. The
        /// allocation update commits in its own transaction before either path starts.
        /// </summary>
        public bool UpdateData()
        {
            UpdateWIPAllocation();

            if (GetWIPAllocAmount(intID) > 0)
            {
                return UpdateAllocData();
            }
            else
            {
                return UpdateUnAllocData();
            }
        }

        /// <summary>
        /// Used for WIP rows that already carry allocations. The UPDATE changes only narration,
        /// dates, period, WIP codes, activity and cost centre, leaving units and amounts as stored.
        /// The passed balances are reworked around it inside one transaction.
        /// </summary>
        public bool UpdateAllocData() /* don't update any amounts for allocated wips */
        {
            Cursor.Current = Cursors.WaitCursor;

            string strSQL;

            strSQL = "UPDATE WIP " +
                        "SET Narration = @Narration, TranDate = @TranDate, PeriodNo = @PeriodNo, " +
                        "WIPDrID = @WIPDrID, WIPCrID = @WIPCrID, ActivityID = @ActivityID, " +
                        "CostCentreID=@CostCentreID, " +
                        "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn " +
                        "WHERE ID = @ID";

            SqlCommand myCommand = null;
            SqlTransaction myTransaction = null;

            try
            {
                // The period is recomputed from the new transaction date, so a date moved into
                // another period also moves PeriodNo.
                int intPeriodNo = Functions.GetPeriodNo(Connection, dtTranDate);

                myCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                // The command is created without text and then bound to the connection and
                // transaction. This lets the balance helpers and the UPDATE share the same
                // transaction.
                myTransaction = Connection.BeginTransaction();
                myCommand.Connection = Connection;
                myCommand.Transaction = myTransaction;

                //update balances if already passed
                if (GetPass() == "Yes")
                {
                    Functions.UpdateClientWIPBalance(myCommand, intID, true, true);
                    Functions.UpdateJobWIPBalance(myCommand, intID, true, true);
                    Functions.UpdateWIPAnalBalance(myCommand, intID, true, true);
                }

                // The shared command may have had parameters and text set by the helper calls
                // above. Clearing them and setting the UPDATE text ensures only the parameters
                // below are sent.
                myCommand.Parameters.Clear();
                myCommand.CommandText = strSQL;

                myCommand.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@WIPDrID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@WIPCrID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@ActivityID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                myCommand.Parameters["@Narration"].Value = strNarration;

                myCommand.Parameters["@TranDate"].Value = dtTranDate;

                myCommand.Parameters["@PeriodNo"].Value = intPeriodNo;

                myCommand.Parameters["@WIPDrID"].Value = intWIPDrID;

                myCommand.Parameters["@WIPCrID"].Value = intWIPCrID;

                myCommand.Parameters["@ActivityID"].Value = intActivityID;

                myCommand.Parameters["@CostCentreID"].Value = intCostID;

                myCommand.Parameters["@LastChangedBy"].Value = intLogonUser;

                myCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;

                // The WHERE clause matches on ID, so exactly the row loaded into this object is
                // changed. An ID with no matching row updates nothing and still returns true.
                myCommand.Parameters["@ID"].Value = intID;

                myCommand.ExecuteNonQuery();

                //update balances if already passed

                if (strPassed == "Yes")
                {
                    Functions.UpdateClientWIPBalance(myCommand, intClientID, dblGrossAmount);
                    Functions.UpdateJobWIPBalance(myCommand, intJobID, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(myCommand, intWIPDrID, 0, dblGrossAmount);
                    Functions.UpdateWIPAnalBalance(myCommand, intWIPCrID, dblGrossAmount, 0);
                }

                // The balance work before and after the UPDATE commits together with it, or all of
                // it is rolled back in the catch.
                myTransaction.Commit();

                myCommand.Dispose();
                Connection.Close();

                return true;
            }
            catch (SqlException myerror)
            {
                if (myTransaction != null) myTransaction.Rollback();

                Connection.Close();
                if (myCommand != null) myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();
                Cursor.Current = Cursors.Default;

                strErrMsg = myerror.Message;

                return false;
            }
            finally
            {
                Connection.Close();
                if (myCommand != null) myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Copies the object's transaction date and change stamp onto every WIPALLOCATION row whose
        /// WIPID is intID. It runs in its own transaction and closes the connection afterwards.
        /// Matching no rows is not an error, so a WIP with no allocations still returns true.
        /// </summary>
        public bool UpdateWIPAllocation()
        {
            string strSQL;

            strSQL = "UPDATE WIPALLOCATION " +
                        "SET  WIPTranDate = @WIPTranDate, LastChangedBy = @LastChangedBy, " +
                        "LastChangedOn = @LastChangedOn " +
                        " WHERE WIPID = @WIPID";

            SqlCommand myCommand = null;
            SqlTransaction myTransaction = null;

            try
            {
                myCommand = new SqlCommand();

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                myTransaction = Connection.BeginTransaction();
                myCommand.Connection = Connection;
                myCommand.Transaction = myTransaction;

                myCommand.Parameters.Clear();
                myCommand.CommandText = strSQL;

                myCommand.Parameters.Add(new SqlParameter("@WIPTranDate", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));

                myCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

                myCommand.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));

                myCommand.Parameters["@WIPTranDate"].Value = dtTranDate;

                myCommand.Parameters["@LastChangedBy"].Value = intLogonUser;

                myCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;

                myCommand.Parameters["@WIPID"].Value = intID;

                // A single UPDATE statement is wrapped in the transaction. The commit below
                // applies every matching allocation row at once.
                myCommand.ExecuteNonQuery();

                myTransaction.Commit();

                myCommand.Dispose();
                Connection.Close();

                return true;
            }
            catch (SqlException myerror)
            {
                // On a SQL error the allocation update is rolled back and false is returned.
                // UpdateData does not look at this result; its choice of path depends only on the
                // allocation amount.
                if (myTransaction != null) myTransaction.Rollback();

                Connection.Close();
                myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();

                strErrMsg = myerror.Message;

                return false;
            }
            finally
            {
                // The finally block closes and disposes on both the success and the error exit.
                // The next method that needs Connection reopens it through its own closed-state
                // check.
                Connection.Close();
                myCommand.Dispose();
                if (myTransaction != null) myTransaction.Dispose();
            }
        }
    }
}
