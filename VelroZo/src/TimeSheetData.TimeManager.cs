/*
 * Reads a staff member's "Time" rows from the WIP table and turns them into weekly figures, review
 * and pass flags, and a grid-ready DataTable for one batch, and writes review marks back to those
 * rows. PopulateTimeManager fills the caller's ref totals for each weekday, split into client and
 * non-client time, then compares the week with the accounted hours to give outstanding time or
 * overtime. FetchNewBatchDataForArchitect loads the batch rows with their client, job, analysis,
 * activity and cost-centre codes. The sums in PopulateTimeManager follow TimeUnitType: in "Hours
 * and Minutes" mode each addition converts through GenerateTimesheet's helpers and back, and
 * otherwise values are added as plain numbers. The methods share this object's Connection and open
 * it when it is closed; where a SqlException is caught, its message is kept in strErrMsg and the
 * connection is closed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class TimeSheetData
    {
        #region Functions

        /// <summary>
        /// Computes the week view for one staff member, batch and year prefix from current-year
        /// ("C") Time rows. A first query lists the distinct transaction dates. For each date, a
        /// second query reads that date's rows and sums their units three ways: a day total, a
        /// client total (ClientID non-zero) and a non-client total (ClientID zero or null). Each
        /// sum is then added to the ref figure for that weekday. dblAccHours is read, not written.
        /// The plain day totals, dblTotal, dblOS, dblOT, dblC and dblNC are zeroed first. The C and
        /// N day figures are not zeroed, so they add onto what the caller passes in.
        /// </summary>
        public void PopulateTimeManager(int mStaffID, int mBatchID, int mYrPrefix, ref double dblMon, ref double dblTue, ref double dblWed, ref double dblThu, ref double dblFri, ref double dblSat, ref double dblSun, ref double dblTotal, ref double dblAccHours, ref double dblOS, ref double dblOT, ref double dblC, ref double dblNC, ref bool mPassed, ref string strmPassed, ref bool mReviewed, ref string strmReviewed, ref double dblMonC, ref double dblTueC, ref double dblWedC, ref double dblThuC, ref double dblFriC, ref double dblSatC, ref double dblSunC, ref double dblMonN, ref double dblTueN, ref double dblWedN, ref double dblThuN, ref double dblFriN, ref double dblSatN, ref double dblSunN)
        {
            Cursor.Current = Cursors.WaitCursor;
            string strSqlQuery = "";
            SqlCommand cmd = new SqlCommand();
            // Grouping by TranDate gives one row per date. Only TranDate is read from this result;
            // the units are summed again row by row below, so that each row's ClientID can pick
            // the client or the non-client figure.
            strSqlQuery = "select T.TranDate,Sum(T.Units)as Units FROM WIP T " +
                          "WHERE T.BATCHID = @BATCHID AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX AND YEARFLAG = @YEARFLAG and T.StaffID=@StaffID Group By T.TranDate";
            cmd.CommandText = strSqlQuery;
            cmd.Connection = this.Connection;

            cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            cmd.Parameters["@BATCHID"].Value = mBatchID;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Time";
            cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            cmd.Parameters["@YRPREFIX"].Value = mYrPrefix;
            cmd.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
            // YEARFLAG is 'C' here and in the per-date query, so only rows flagged "C" count. The
            // pass check further down uses the same "C".
            cmd.Parameters["@YEARFLAG"].Value = 'C';
            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = mStaffID;

            // The connection is opened only when closed, and it is left open afterwards so the
            // per-date readers in the loop can run on it.
            if (this.Connection.State == ConnectionState.Closed)
            {
                this.Connection.Open();
            }

            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            DataTable dtTable = new DataTable();
            // Fill reads every date into memory before the loop. This matters because the loop
            // runs a reader on the same connection, and a SqlConnection carries one open reader at
            // a time unless multiple active result sets are enabled.
            da.Fill(dtTable);
            da.Dispose();

            // reader is declared outside the try so the catch block can close it if a SqlException
            // arrives in the middle of a read.
            SqlDataReader reader = null;
            double tUnit = 0;
            double dblMons = 0;
            double dblTues = 0;
            double dblWeds = 0;
            double dblThus = 0;
            double dblFris = 0;
            double dblSats = 0;
            double dblSuns = 0;
            double dblOS2 = 0;

            try
            {
                dblMon = 0;
                dblTue = 0;
                dblWed = 0;
                dblThu = 0;
                dblFri = 0;
                dblSat = 0;
                dblSun = 0;

                dblMons = 0;
                dblTues = 0;
                dblWeds = 0;
                dblThus = 0;
                dblFris = 0;
                dblSats = 0;
                dblSuns = 0;

                dblTotal = 0;
                dblOS2 = 0;
                dblOS = 0;
                dblOT = 0;
                dblC = 0;
                dblNC = 0;

                // bRev collects across all dates. One row marked "Yes" on any date is enough to
                // make mReviewed true when the batch exists.
                bool bRev = false;

                foreach (DataRow dr in dtTable.Rows)
                {
                    // T only decides which weekday receives this date's three sums.
                    DateTime T = Convert.ToDateTime(dr["TranDate"].ToString());

                    // The same command object is reused. Its parameters are cleared and added
                    // again on each pass so that @TranDate sits alongside the five filters of the
                    // first query.
                    strSqlQuery = "select T.Reviewed, T.TranDate,T.Units, T.ClientID FROM WIP T " +
                                  "WHERE T.BATCHID = @BATCHID AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX AND YEARFLAG = @YEARFLAG and T.StaffID=@StaffID and T.TranDate = @TranDate";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                    cmd.Parameters["@BATCHID"].Value = mBatchID;
                    cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                    cmd.Parameters["@TRANTYPE"].Value = "Time";
                    cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                    cmd.Parameters["@YRPREFIX"].Value = mYrPrefix;
                    cmd.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                    cmd.Parameters["@YEARFLAG"].Value = 'C';
                    cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
                    cmd.Parameters["@StaffID"].Value = mStaffID;
                    cmd.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                    cmd.Parameters["@TranDate"].Value = Convert.ToDateTime(dr["TranDate"].ToString());

                    cmd.CommandText = strSqlQuery;
                    reader = cmd.ExecuteReader();
                    // These are per-date accumulators, reset for each date: dblUnit holds all
                    // time, dblUnit3 time with a non-zero ClientID, and dblUnit4 time with a zero
                    // or null ClientID. dblC and dblNC collect the same split across the whole
                    // batch.
                    double dblUnit = 0;
                    double dblUnit3 = 0;
                    double dblUnit4 = 0;
                    while (reader.Read())
                    {
                        tUnit = 0;
                        tUnit = Convert.ToDouble(reader["Units"].ToString());

                        // In this mode both sides of each addition are converted to decimal hours,
                        // added, and then converted back, so every running total stays in the same
                        // form as the stored units.
                        if (TimeUnitType == "Hours and Minutes")
                        {
                            // A zero unit is skipped for the day total, since adding it would
                            // change nothing.
                            if (tUnit != 0)
                            {
                                dblUnit = ConvertToDecimalHours(dblUnit) + ConvertToDecimalHours(tUnit);
                                dblUnit = ConvertToHoursMinutes(dblUnit);

                            }

                            if (reader["ClientID"] != DBNull.Value)
                            {
                                // A ClientID of 0 is treated like no client, so the row goes to
                                // the non-client figures.
                                if (Convert.ToInt32(reader["ClientID"].ToString()) != 0)
                                {
                                    dblUnit3 = ConvertToDecimalHours(dblUnit3) + ConvertToDecimalHours(tUnit);
                                    dblUnit3 = ConvertToHoursMinutes(dblUnit3);
                                    dblC = ConvertToDecimalHours(dblC) + ConvertToDecimalHours(tUnit);
                                    dblC = ConvertToHoursMinutes(dblC);
                                }
                                else
                                {
                                    dblUnit4 = ConvertToDecimalHours(dblUnit4) + ConvertToDecimalHours(tUnit);
                                    dblUnit4 = ConvertToHoursMinutes(dblUnit4);

                                    dblNC = ConvertToDecimalHours(dblNC) + ConvertToDecimalHours(tUnit);
                                    dblNC = ConvertToHoursMinutes(dblNC);
                                }
                            }
                            else
                            {
                                // With no ClientID this row is added to the day's non-client
                                // figure.
                                dblUnit4 = ConvertToDecimalHours(dblUnit4) + ConvertToDecimalHours(tUnit);
                                dblUnit4 = ConvertToHoursMinutes(dblUnit4);
                                dblNC = ConvertToDecimalHours(dblNC) + ConvertToDecimalHours(tUnit);
                                dblNC = ConvertToHoursMinutes(dblNC);
                            }

                        }
                        else
                        {
                            // In decimal mode the units are added as plain numbers, with no
                            // conversion.
                            if (tUnit != 0)
                            {
                                dblUnit = dblUnit + tUnit;
                            }

                            if (reader["ClientID"] != DBNull.Value)
                            {
                                if (Convert.ToInt32(reader["ClientID"].ToString()) != 0)
                                {
                                    dblUnit3 = dblUnit3 + tUnit;
                                    dblC = dblC + tUnit;
                                }
                                else
                                {
                                    dblUnit4 = dblUnit4 + tUnit;
                                    dblNC = dblNC + tUnit;
                                }
                            }
                            else
                            {
                                // In decimal mode the no-client branch adds the value as it is.
                                dblUnit4 = dblUnit4 + tUnit;
                                dblNC = dblNC + tUnit;
                            }
                        }

                        // Only the exact text "Yes" sets bRev. A null or any other value leaves
                        // bRev as it already was.
                        if (reader["Reviewed"] != DBNull.Value)
                        {
                            if (reader["Reviewed"].ToString() == "Yes")
                            {
                                bRev = true;
                            }
                        }
                    }
                    // The reader must be closed before the next date's ExecuteReader runs on this
                    // connection.
                    reader.Close();

                    // At most one of these seven lines fires for each date. A batch spanning more
                    // than a week has, for example, two Mondays, and both add into dblMon.
                    if (T.DayOfWeek == DayOfWeek.Monday) dblMon = AddUnits(dblMon, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Tuesday) dblTue = AddUnits(dblTue, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Wednesday) dblWed = AddUnits(dblWed, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Thursday) dblThu = AddUnits(dblThu, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Friday) dblFri = AddUnits(dblFri, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Saturday) dblSat = AddUnits(dblSat, dblUnit);
                    if (T.DayOfWeek == DayOfWeek.Sunday) dblSun = AddUnits(dblSun, dblUnit);

                    // The client sums (dblUnit3) go to the C figures by weekday, in the same
                    // pattern as the day totals.
                    if (T.DayOfWeek == DayOfWeek.Monday) dblMonC = AddUnits(dblMonC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Tuesday) dblTueC = AddUnits(dblTueC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Wednesday) dblWedC = AddUnits(dblWedC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Thursday) dblThuC = AddUnits(dblThuC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Friday) dblFriC = AddUnits(dblFriC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Saturday) dblSatC = AddUnits(dblSatC, dblUnit3);
                    if (T.DayOfWeek == DayOfWeek.Sunday) dblSunC = AddUnits(dblSunC, dblUnit3);

                    // The non-client sums (dblUnit4) go to the N figures by weekday. For each
                    // date, the C and N sums together hold the same rows as that date's day sum.
                    if (T.DayOfWeek == DayOfWeek.Monday) dblMonN = AddUnits(dblMonN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Tuesday) dblTueN = AddUnits(dblTueN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Wednesday) dblWedN = AddUnits(dblWedN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Thursday) dblThuN = AddUnits(dblThuN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Friday) dblFriN = AddUnits(dblFriN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Saturday) dblSatN = AddUnits(dblSatN, dblUnit4);
                    if (T.DayOfWeek == DayOfWeek.Sunday) dblSunN = AddUnits(dblSunN, dblUnit4);
                }
                // The seven days are added in decimal hours and converted back once. The
                // difference from the accounted hours is also taken in decimal hours before it is
                // converted back.
                if (TimeUnitType == "Hours and Minutes")
                {
                    dblMons = ConvertToDecimalHours(dblMon);
                    dblTues = ConvertToDecimalHours(dblTue);
                    dblWeds = ConvertToDecimalHours(dblWed);
                    dblThus = ConvertToDecimalHours(dblThu);
                    dblFris = ConvertToDecimalHours(dblFri);
                    dblSats = ConvertToDecimalHours(dblSat);
                    dblSuns = ConvertToDecimalHours(dblSun);

                    dblTotal = dblMons + dblTues + dblWeds + dblThus + dblFris + dblSats + dblSuns;
                    dblTotal = ConvertToHoursMinutes(dblTotal);

                    dblOS2 = ConvertToDecimalHours(dblAccHours) - ConvertToDecimalHours(dblTotal);
                    dblOS2 = ConvertToHoursMinutes(dblOS2);
                }
                else
                {
                    dblTotal = dblMon + dblTue + dblWed + dblThu + dblFri + dblSat + dblSun;
                    dblOS2 = dblAccHours - dblTotal;
                }

                // A positive difference is outstanding time; otherwise it is overtime. Example in
                // decimal mode: accounted 40 and total 38 give dblOS2 2, so dblOS is 2 and dblOT
                // 0. A total of 42 gives dblOS2 -2, so dblOT is 2. Equal values leave both at 0.
                if (dblOS2 > 0)
                {
                    dblOS = dblOS2;
                }
                else
                {
                    dblOT = Math.Abs(dblOS2);
                }

                // If IsBatchExist returns false, both flags are set false and both strings empty,
                // whatever the rows say.
                if (IsBatchExist(mStaffID, mYrPrefix, mBatchID))
                {
                    if (bRev == true)
                    {
                        mReviewed = true;
                        strmReviewed = "Yes";
                    }
                    else
                    {
                        mReviewed = false;
                        strmReviewed = "";
                    }

                    int UnPostedBatch = 0;
                    // The batch counts as passed only when no matching "C" Time row has Passed
                    // other than "Yes". One unpassed or null row makes mPassed false. A batch with
                    // no such rows counts 0 and so passes.
                    UnPostedBatch = CountUnPass(mBatchID, mYrPrefix, "C", mStaffID);

                    if (UnPostedBatch > 0)
                    {
                        mPassed = false;
                        strmPassed = "";
                    }
                    else
                    {
                        mPassed = true;
                        strmPassed = "Yes";
                    }
                }
                else
                {
                    mPassed = false;
                    strmPassed = "";
                    mReviewed = false;
                    strmReviewed = "";
                }
            }
            catch (SqlException ex)
            {
                // On a SqlException, the ref outputs keep whatever values they had reached, the
                // message is kept in strErrMsg, and the connection and reader are closed.
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                this.Connection.Close();
                if (reader != null) reader.Close();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Returns a ReviewedBy staff ID from the staff member's Time rows in a batch, with no
        /// filter on year prefix or flag. DISTINCT leaves one row per reviewer, and the first
        /// non-null value read is returned. When there are several reviewers, which one comes first
        /// depends on the server's row order. The result is 0 when no reviewer is set, when the
        /// batch has no rows, or on a SqlException.
        /// </summary>
        public int GetRevisedBy(int intStaff, int intBatch)
        {
            SqlCommand cmd = new SqlCommand();
            string strSqlQuery = "select Distinct ReviewedBy from WIP Where StaffID = @StaffID and BatchID = @BatchID AND TRANTYPE = 'Time'  ";

            cmd.CommandText = strSqlQuery;
            cmd.Connection = this.Connection;

            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = intStaff;
            cmd.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            cmd.Parameters["@BatchID"].Value = intBatch;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                SqlDataReader myReader = null;
                myReader = cmd.ExecuteReader();
                int intValue = 0;
                while (myReader.Read())
                {
                    if (myReader["ReviewedBy"] != DBNull.Value)
                    {
                        intValue = Convert.ToInt32(myReader["ReviewedBy"].ToString());
                        // Reading stops at the first non-null reviewer, so any others are ignored.
                        break;
                    }
                }
                myReader.Close();
                // On this path the connection stays open; only the reader is closed.
                return intValue;
            }
            catch (SqlException sqlEx)
            {
                strErrMsg = sqlEx.Message;
                this.Connection.Close();
                cmd.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Marks every Time row of a staff member, batch and year prefix with the given Reviewed
        /// value, in one transaction. It also sets the logged-in staff ID as both reviewer and last
        /// changer, and the current time. The WHERE has no year-flag filter, so rows of any flag
        /// are updated and all of them get strYearFlag. Unlike the reading methods, it always
        /// closes the connection at the end, through the finally block.
        /// </summary>
        public void UpdateReview(int intStaff, int intBatch, int intYear, string strYearFlag, string strValue, int intLogStaffID)
        {
            string strSqlQuery = "UPDATE WIP SET  LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,  Reviewed=@Reviewed, ReviewedBy=@ReviewedBy, ReviewedOn=@ReviewedOn, YearFlag=@YearFlag WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID  AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE";
            
            SqlCommand mCommand = null;
            SqlTransaction mTrans = null;
            try
            {
                mCommand = new SqlCommand();

                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                // The transaction starts only after the connection is open. The command must then
                // be given the transaction, because ADO.NET refuses to execute a command on a
                // connection with a pending local transaction unless the command's Transaction is
                // set.
                mTrans = this.Connection.BeginTransaction();

                mCommand.Connection = this.Connection;
                mCommand.Transaction = mTrans;
                mCommand.CommandText = strSqlQuery;


                mCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                mCommand.Parameters["@STAFFID"].Value = intStaff;
                mCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
                mCommand.Parameters["@BATCHID"].Value = intBatch;
                mCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
                mCommand.Parameters["@YRPREFIX"].Value = intYear;
                mCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                mCommand.Parameters["@TRANTYPE"].Value = "Time";

                mCommand.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                // LastChangedBy is sent as a VarChar holding the staff ID, while ReviewedBy below
                // is sent as an int.
                mCommand.Parameters["@LastChangedBy"].Value = intLogStaffID;
                mCommand.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                // LastChangedOn and ReviewedOn each read DateTime.Now separately, so the two
                // stored times can differ slightly.
                mCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
                mCommand.Parameters.Add(new SqlParameter("@YearFlag", SqlDbType.VarChar));
                mCommand.Parameters["@YearFlag"].Value = strYearFlag;

                mCommand.Parameters.Add(new SqlParameter("@Reviewed", SqlDbType.VarChar));
                mCommand.Parameters.Add(new SqlParameter("@ReviewedBy", SqlDbType.Int));
                mCommand.Parameters.Add(new SqlParameter("@ReviewedOn", SqlDbType.DateTime));

                mCommand.Parameters["@Reviewed"].Value = strValue;
                mCommand.Parameters["@ReviewedBy"].Value = intLogStaffID;
                mCommand.Parameters["@ReviewedOn"].Value = DateTime.Now;

                // Zero matching rows is not an error: the update touches nothing and the commit
                // still goes ahead.
                mCommand.ExecuteNonQuery();
                mTrans.Commit();
                mCommand.Dispose();
                this.Connection.Close();
            }
            catch (SqlException sqlError)
            {
                // On a SqlException the update is rolled back and the message is kept in
                // strErrMsg. The method returns nothing, so strErrMsg is the only sign of failure.
                if (mTrans != null) mTrans.Rollback();
                this.Connection.Close();
                mCommand.Dispose();
                if (mTrans != null) mTrans.Dispose();
                strErrMsg = sqlError.Message;
            }
            finally
            {
                // finally runs after both the success path and the catch, so close and dispose can
                // run a second time. Closing an already closed SqlConnection is allowed.
                this.Connection.Close();
                mCommand.Dispose();
                if (mTrans != null) mTrans.Dispose();
            }
        }

        /// <summary>
        /// Builds a DataTable of the Time rows for this object's intBatchID, intStaffID and
        /// intYrPrefix, in ID order, with the code columns resolved and each row's units placed in
        /// its weekday column. DateFormat formats the TranDate text. The method also sets the
        /// object's ReviewedBy, ReviewedOn and Reviewed members for each row, so after the call
        /// they hold the last row's values. It returns null on a SqlException.
        /// </summary>
        public DataTable FetchNewBatchDataForArchitect(string DateFormat, string YearFlag)
        {
            Cursor.Current = Cursors.WaitCursor;
            DataTable dt = new DataTable();
            string strSqlQuery;
            // The LEFT joins keep rows that have no client, job, analysis, activity or cost
            // centre; those codes come back null and ToString turns them into "". NAME is joined
            // through CLIENT, so a row without a client gets no name.
            strSqlQuery = "select T.*, " +
                          "C.CODE AS CLIENTCODE, N.NAME, " +
                          "J.CODE AS JOBCODE,J.NAME AS JOBNAME, " +
                          "W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, " +
                          "A.CODE AS ACTIVITYCODE, " +
                          "CC.CODE AS COSTCODE FROM WIP T " +
                          "LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
                          "LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID " +
                          "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID " +
                          "LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
                          "LEFT OUTER JOIN COSTCENTRE CC ON  T.COSTCENTREID = CC.ID " +
                          "LEFT JOIN NAME N ON  C.NAMEID = N.ID " +
                          "WHERE T.BATCHID = @BATCHID AND T.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE AND YRPREFIX = @YRPREFIX " +
                          "ORDER BY T.ID";

            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = strSqlQuery;
            cmd.Connection = this.Connection;

            cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            cmd.Parameters["@BATCHID"].Value = intBatchID;
            cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            cmd.Parameters["@STAFFID"].Value = intStaffID;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Time";
            cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            cmd.Parameters["@YRPREFIX"].Value = intYrPrefix;

            SqlDataReader myReader = null;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }

                myReader = cmd.ExecuteReader();

                // The column order here must match the order of values in dt.Rows.Add below.
                // Adding, removing or moving a column needs the same change there.
                dt.Columns.Add("ID", System.Type.GetType("System.String"));
                dt.Columns.Add("BatchID", System.Type.GetType("System.String"));
                dt.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                dt.Columns.Add("StaffID", System.Type.GetType("System.String"));
                dt.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dt.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                dt.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                dt.Columns.Add("CheckTotal", System.Type.GetType("System.String"));

                dt.Columns.Add("Narration", System.Type.GetType("System.String"));
                dt.Columns.Add("TranDate", System.Type.GetType("System.String"));

                dt.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dt.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dt.Columns.Add("CostCode", System.Type.GetType("System.String"));
                dt.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                dt.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                dt.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
                dt.Columns.Add("Units", System.Type.GetType("System.Double"));
                dt.Columns.Add("RateID", System.Type.GetType("System.String"));
                dt.Columns.Add("Rate", System.Type.GetType("System.Double"));

                dt.Columns.Add("Mon", System.Type.GetType("System.Double"));
                dt.Columns.Add("Tue", System.Type.GetType("System.Double"));
                dt.Columns.Add("Wed", System.Type.GetType("System.Double"));
                dt.Columns.Add("Thu", System.Type.GetType("System.Double"));
                dt.Columns.Add("Fri", System.Type.GetType("System.Double"));
                dt.Columns.Add("Sat", System.Type.GetType("System.Double"));
                dt.Columns.Add("Sun", System.Type.GetType("System.Double"));

                dt.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dt.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                dt.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                dt.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                dt.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                dt.Columns.Add("Cap", System.Type.GetType("System.String"));
                dt.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));

                dt.Columns.Add("CostRate", System.Type.GetType("System.String"));
                dt.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                dt.Columns.Add("Balance", System.Type.GetType("System.String"));
                dt.Columns.Add("Passed", System.Type.GetType("System.Boolean"));

                dt.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                dt.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                dt.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                dt.Columns.Add("Clock", System.Type.GetType("System.String"));
                dt.Columns.Add("Name", System.Type.GetType("System.String"));
                dt.Columns.Add("Reviewed", System.Type.GetType("System.Boolean"));
                dt.Columns.Add("ReviewedBy", System.Type.GetType("System.Int32"));
                dt.Columns.Add("ReviewedOn", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("StartTime", System.Type.GetType("System.DateTime"));
                dt.Columns.Add("FinishTime", System.Type.GetType("System.DateTime"));

                dt.Columns.Add("MultyID", System.Type.GetType("System.String"));

                double dblUnit = 0;

                double Mon = 0;
                double Tue = 0;
                double Wed = 0;
                double Thu = 0;
                double Fri = 0;
                double Sat = 0;
                double Sun = 0;

                string strMon = "";
                string strTue = "";
                string strWed = "";
                string strThu = "";
                string strFri = "";
                string strSat = "";
                string strSun = "";
                string strTime = "";

                while (myReader.Read())
                {
                    // Every per-row value is reset so that one row's units or day column never
                    // carries into the next row.
                    dblUnit = 0;
                    Mon = 0;
                    Tue = 0;
                    Wed = 0;
                    Thu = 0;
                    Fri = 0;
                    Sat = 0;
                    Sun = 0;

                    strMon = "";
                    strTue = "";
                    strWed = "";
                    strThu = "";
                    strFri = "";
                    strSat = "";
                    strSun = "";

                    // A null Units leaves the day columns at 0. The Units column further down
                    // converts the same value again without this check.
                    if (myReader["Units"] != DBNull.Value)
                    {
                        dblUnit = Convert.ToDouble(myReader["Units"].ToString());
                    }
                                        
                    // Convert.ToDateTime(null) gives DateTime.MinValue, which is what an empty
                    // PostDate, BatchDate, TranDate, CreatedOn, LastChangedOn, StartTime or
                    // FinishTime becomes.
                    DateTime mPostDate = Convert.ToDateTime(null);
                    if (myReader["POSTDATE"].ToString().Length > 0) mPostDate = Convert.ToDateTime(myReader["POSTDATE"].ToString());

                    DateTime mBatchDate = Convert.ToDateTime(null);                   
                    if (myReader["BATCHDATE"].ToString().Length > 0) mBatchDate = Convert.ToDateTime(myReader["BATCHDATE"].ToString());

                    DateTime mTranDate = Convert.ToDateTime(null);
                    if (myReader["TranDate"].ToString().Length > 0) mTranDate = Convert.ToDateTime(myReader["TranDate"].ToString());

                    // Each row fills just one day column, and the other six stay 0. A row with no
                    // TranDate keeps DateTime.MinValue, whose day of week is Monday, so its units
                    // land in Mon.
                    if (mTranDate.DayOfWeek == DayOfWeek.Monday) Mon = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Tuesday) Tue = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Wednesday) Wed = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Thursday) Thu = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Friday) Fri = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Saturday) Sat = dblUnit;
                    if (mTranDate.DayOfWeek == DayOfWeek.Sunday) Sun = dblUnit;

                    if (Mon != 0) strMon = Mon.ToString("0.00");
                    if (Tue != 0) strTue = Tue.ToString("0.00");
                    if (Wed != 0) strWed = Wed.ToString("0.00");
                    if (Thu != 0) strThu = Thu.ToString("0.00");
                    if (Fri != 0) strFri = Fri.ToString("0.00");
                    if (Sat != 0) strSat = Sat.ToString("0.00");
                    if (Sun != 0) strSun = Sun.ToString("0.00");
                    
                    DateTime dCreatedOn = Convert.ToDateTime(null);
                    if(myReader["CreatedOn"].ToString().Length > 0)
                        dCreatedOn = Convert.ToDateTime(myReader["CreatedOn"].ToString());

                    DateTime dLastChangedOn = Convert.ToDateTime(null);
                    if(myReader["LastChangedOn"].ToString().Length > 0)
                        dLastChangedOn = Convert.ToDateTime(myReader["LastChangedOn"].ToString());

                    // ReviewedBy and ReviewedOn are members of this object, reset for each row. An
                    // unreviewed row gets 0 and the current time.
                    ReviewedBy = 0;
                    ReviewedOn = DateTime.Now;

                    bool bPassed;
                    // Only the exact text "Yes" gives true; a null or any other text gives false.
                    if (myReader["Passed"].ToString() == "Yes")
                    {
                        bPassed = true;
                    }
                    else
                    {
                        bPassed = false;
                    }
                    // The Reviewed member keeps the trimmed text of the column for this row.
                    Reviewed = myReader["Reviewed"].ToString().Trim();

                    bool bReviewed;
                    if (myReader["Reviewed"].ToString() == "Yes")
                    {
                        bReviewed = true;
                        if (myReader["ReviewedBy"] != DBNull.Value)
                        {
                            ReviewedBy = Convert.ToInt32(myReader["ReviewedBy"].ToString());
                        }
                        else ReviewedBy = 0;

                        if (myReader["ReviewedOn"] != DBNull.Value)
                        {
                            ReviewedOn = Convert.ToDateTime(myReader["ReviewedOn"].ToString());
                        }
                        else ReviewedOn = DateTime.Now;
                    }
                    else
                    {
                        bReviewed = false;
                    }

                    // The cost code comes from the first of these that applies: the row's own cost
                    // centre code; otherwise the job's cost centre, looked up through
                    // GenerateTimesheet; otherwise strDefaultCostCode. For example, a row with no
                    // cost code and a job that has no cost centre gets the default. A non-empty
                    // JobCode only comes from a matched join on JOBID, so JOBID is non-null when
                    // it is converted.
                    string strC = myReader["COSTCODE"].ToString();
                    if (myReader["CostCode"].ToString() == "")
                    {
                        if (myReader["JobCode"].ToString() != "")
                        {
                            strC = GetCostCentreCode(Convert.ToInt32(myReader["JOBID"].ToString()));
                            if (strC == "") strC = strDefaultCostCode;
                        }
                        else
                        {
                            strC = strDefaultCostCode;
                        }
                    }

                    DateTime dStartTime = Convert.ToDateTime(null);
                    if (myReader["StartTime"].ToString().Length > 0) dStartTime = Convert.ToDateTime(myReader["StartTime"].ToString());

                    DateTime dFinishTime = Convert.ToDateTime(null);
                    if (myReader["FinishTime"].ToString().Length > 0) dFinishTime = Convert.ToDateTime(myReader["FinishTime"].ToString());
                    
                    // Values are matched to columns by position. Units, Rate, NetAmount and
                    // GrossAmount are parsed from text, so a null in any of them raises a
                    // FormatException, which the SqlException handler does not catch. Clock is
                    // always "", Name receives JobName, and MultyID receives strTime, which stays
                    // "".
                    dt.Rows.Add(new object[] 
                            { 
                                myReader["ID"].ToString(),
                                myReader["BatchID"].ToString(),
                                myReader["BatchNo"].ToString(),
                                myReader["StaffID"].ToString(),
                                mPostDate,
                                mBatchDate,
                                myReader["RefNo"].ToString(),
                                myReader["AccUnits"].ToString(), 
                                myReader["BatchTotal"].ToString(),
                                myReader["CheckTotal"].ToString(),

                                myReader["Narration"].ToString(), 
                                mTranDate.ToString(DateFormat), 

                                myReader["ClientCode"].ToString(),
                                myReader["JobCode"].ToString(),
                                strC,
                                myReader["WIPDrCode"].ToString(),
                                myReader["WIPDrDesc"].ToString(),
                                myReader["ActivityCode"].ToString(),
                                Convert.ToDouble(myReader["Units"].ToString()),
                                myReader["RateID"].ToString(),
                                Convert.ToDouble(myReader["Rate"].ToString()),
                                
                                Mon,
                                Tue,
                                Wed,
                                Thu,
                                Fri,
                                Sat,
                                Sun,

                                Convert.ToDouble(myReader["NetAmount"].ToString()),
                                myReader["DiscPercent"].ToString(),
                                myReader["DiscAmount"].ToString(),
                                myReader["SurchargePercent"].ToString(),
                                myReader["SurchargeAmount"].ToString(),
                                myReader["Cap"].ToString(),
                                Convert.ToDouble(myReader["GrossAmount"].ToString()),

                                myReader["CostRate"].ToString(),
                                myReader["CostAmount"].ToString(),
                                myReader["Balance"].ToString(),
                                bPassed,

                                myReader["CreatedBy"].ToString(),
                                dCreatedOn,
                                myReader["LastChangedBy"].ToString(),
                                dLastChangedOn,
                                "",
                                myReader["JobName"].ToString(),
                                bReviewed,
                                ReviewedBy,
                                ReviewedOn,
                                dStartTime,
                                dFinishTime,
                                strTime
                            });
                }
                // Only the reader and the command are released; the connection stays open for
                // later calls.
                myReader.Close();
                cmd.Dispose();

                Cursor.Current = Cursors.Default;
                return dt;
            }
            catch (SqlException sqlError)
            {
                // The method returns null rather than an empty table, so callers must check for
                // null.
                Cursor.Current = Cursors.Default;
                strErrMsg = sqlError.Message;
                this.Connection.Close();
                if (myReader != null) myReader.Close();
                cmd.Dispose();
                return null;
            }
        }

        /// <summary>
        /// A GenerateTimesheet on this object's connections and entry ID, for the timesheet
        /// helpers that it holds.
        /// </summary>
        private GenerateTimesheet Timesheet()
        {
            GenerateTimesheet objTimesheet = new GenerateTimesheet();
            objTimesheet.Connection = sqlConn;
            objTimesheet.BrowseConnection = sqlBrowseConn;
            objTimesheet.ID = intID;
            return objTimesheet;
        }

        /// <summary>
        /// Gets a job's cost-centre code from a fresh GenerateTimesheet.
        /// FetchNewBatchDataForArchitect treats "" as no code. The helper's ErrorMsg is copied only
        /// when it is non-null, so an earlier strErrMsg survives a call that reports no error.
        /// </summary>
        private string GetCostCentreCode(int JobID)
        {
            GenerateTimesheet objTimesheet = Timesheet();
            string strCode = objTimesheet.GetCostCentreCode(JobID);
            if (objTimesheet.ErrorMsg != null) strErrMsg = objTimesheet.ErrorMsg;
            return strCode;
        }

        /// <summary>
        /// Passes through to a helper carrying this object's intID and connections, and copies any
        /// error message in the same way as GetCostCentreCode.
        /// </summary>
        public double GetOriginalRateAmount()
        {
            GenerateTimesheet objTimesheet = Timesheet();
            double dblRateAmount = objTimesheet.GetOriginalRateAmount();
            if (objTimesheet.ErrorMsg != null) strErrMsg = objTimesheet.ErrorMsg;
            return dblRateAmount;
        }

        /// <summary>
        /// Gets the WIP allocation amount for intWIPID from a fresh helper, copying any error
        /// message into strErrMsg.
        /// </summary>
        public double GetWIPAllocAmount(int intWIPID)
        {
            GenerateTimesheet objTimesheet = Timesheet();
            double dblAllocAmount = objTimesheet.GetWIPAllocAmount(intWIPID);
            if (objTimesheet.ErrorMsg != null) strErrMsg = objTimesheet.ErrorMsg;
            return dblAllocAmount;
        }

        /// <summary>
        /// Defers to the static GenerateTimesheet conversion, so every hours-and-minutes sum in
        /// this class uses one rule.
        /// </summary>
        private double ConvertToDecimalHours(double dblTime)
        {
            return GenerateTimesheet.ConvertToDecimalHours(dblTime);
        }

        /// <summary>
        /// Defers to the static GenerateTimesheet conversion back from decimal hours, which is the
        /// inverse step used after each addition.
        /// </summary>
        private double ConvertToHoursMinutes(double dblTime)
        {
            return GenerateTimesheet.ConvertToHoursMinutes(dblTime);
        }

        /// <summary>
        /// Adds units to a running total. In "Hours and Minutes" mode both hold minutes after the
        /// point, so the sum goes through decimal hours: 1.30 plus 1.45 gives 3.15.
        /// </summary>
        private double AddUnits(double dblTotal, double dblUnits)
        {
            // The mode is read from TimeUnitType on every call, so a change of setting takes
            // effect on the next sum.
            if (TimeUnitType == "Hours and Minutes")
                return ConvertToHoursMinutes(ConvertToDecimalHours(dblTotal) + ConvertToDecimalHours(dblUnits));
            return dblTotal + dblUnits;
        }

        /// <summary>
        /// Counts the staff member's "Time" entries of the batch, year prefix and year flag that
        /// are not passed (Passed other than 'Yes', or null). A database error gives the count so
        /// far (0) with the message in strErrMsg.
        /// </summary>
        private int CountUnPass(int intBatch, int intYear, string strYearFlag, int intStaff)
        {
            // The count starts at 0, so a SqlException returns 0.
            int intCount = 0;
            // The PASSED IS NULL test is needed because in SQL a null compared with <> 'Yes' is
            // unknown and the row would be dropped; without it, rows with a null Passed would not
            // be counted.
            string strSQL = "SELECT COUNT(*) AS CNT FROM WIP WHERE STAFFID = @STAFFID " +
                            " AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE " +
                            " AND YEARFLAG = @YEARFLAG AND (PASSED IS NULL OR PASSED <> 'Yes')";

            SqlCommand myCommand = new SqlCommand(strSQL, Connection);
            myCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            myCommand.Parameters["@STAFFID"].Value = intStaff;
            myCommand.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            myCommand.Parameters["@BATCHID"].Value = intBatch;
            myCommand.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            myCommand.Parameters["@YRPREFIX"].Value = intYear;
            myCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            myCommand.Parameters["@TRANTYPE"].Value = "Time";
            myCommand.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
            myCommand.Parameters["@YEARFLAG"].Value = strYearFlag;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                // COUNT(*) always yields exactly one row, so ExecuteScalar returns a value here
                // even when no rows match.
                intCount = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
                return intCount;
            }
            catch (SqlException myerror)
            {
                strErrMsg = myerror.Message;
                Connection.Close();
                myCommand.Dispose();
                return intCount;
            }
        }

        #endregion
    }
}
