/*
 * Reads and maintains time entries in the WIP table, and looks up staff rates and accountable
 * units. All of it runs through the shared Connection member and class members such as intStaffID,
 * intBatchID, intRateID and dtTranDate, which callers set beforehand. FetchNewBatchData turns one
 * batch's time rows into a DataTable that puts each row's units into a weekday column. The three
 * delete methods each run in a transaction that first adjusts client, job and WIP analysis
 * balances for passed lines and then removes the rows. The rate methods call SetRateSource to
 * choose between grade and staff rates, then read a numbered column from ChargeoutRates that is
 * valid on dtTranDate, and every SqlException message is kept in strErrMsg rather than thrown.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


#endregion

namespace VelroZo
{
    public partial class TimeSheetData
    {
        /// <summary>
        /// Builds one grid row per time entry of the current batch, staff member and year prefix.
        /// DateFormat shapes the TranDate text, and PostTimeByJobOnly picks what goes in the Name
        /// column. Returns the filled table, or null when the query raises SqlException, with the
        /// message left in strErrMsg.
        /// </summary>
        public DataTable FetchNewBatchData(string DateFormat, string YearFlag, string PostTimeByJobOnly)
        {
            // The wait cursor is reset on both the success path and the SqlException path before
            // returning.
            Cursor.Current = Cursors.WaitCursor;
            DataTable dtb = new DataTable();

            // T.* brings every WIP column, and the row loop reads them by name. All the joins are
            // outer, so an entry with no client, job, analysis, activity or cost centre still
            // appears, with empty codes. The client name is reached through CLIENT, so it is empty
            // when the entry has no client.
            string sql = "select T.*, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE,J.Name as JobName, W.CODE AS WIPDrCODE, ";
            sql += "W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE, CC.CODE AS COSTCODE ";
            sql += "FROM WIP T LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID ";
            sql += "LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID ";
            sql += "LEFT OUTER JOIN COSTCENTRE CC ON  T.COSTCENTREID = CC.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID ";
            // TRANTYPE is fixed to Time below, so only time entries of the batch are returned, in
            // WIP ID order.
            sql += "WHERE T.BATCHID = @BATCHID AND T.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE ";
            sql += "AND YRPREFIX = @YRPREFIX ";
            sql += "ORDER BY T.ID";


            SqlCommand sqlSelTrans = new SqlCommand(sql, Connection);

            // intBatchID, intStaffID and intYrPrefix must be set before calling; values that match
            // no entries give an empty table that still has all its columns.
            sqlSelTrans.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
            sqlSelTrans.Parameters["@BATCHID"].Value = intBatchID;
            sqlSelTrans.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            sqlSelTrans.Parameters["@STAFFID"].Value = intStaffID;
            sqlSelTrans.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            sqlSelTrans.Parameters["@TRANTYPE"].Value = "Time";
            sqlSelTrans.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
            sqlSelTrans.Parameters["@YRPREFIX"].Value = intYrPrefix;
            // dtrTrans starts as null so the catch block can tell whether ExecuteReader got as far
            // as returning a reader.
            SqlDataReader dtrTrans = null;
            try
            {
                // Connection is shared by every method here and opened only when found closed, so
                // a connection that is already open is reused as it is.
                if ((Connection.State == ConnectionState.Closed))
                {
                    Connection.Open();

                }
                dtrTrans = sqlSelTrans.ExecuteReader();
                // The columns are positional. The object array passed to Rows.Add at the end of
                // the loop must list values in exactly this order and count, 51 columns. Otherwise
                // values land in the wrong columns, or Add throws when it is given more values
                // than there are columns.
                dtb.Columns.Add("ID", System.Type.GetType("System.String"));
                dtb.Columns.Add("BatchID", System.Type.GetType("System.String"));
                dtb.Columns.Add("BatchNo", System.Type.GetType("System.String"));
                dtb.Columns.Add("StaffID", System.Type.GetType("System.String"));
                // PostDate, BatchDate, Units, Rate, the seven day columns, the amount columns,
                // Passed, Reviewed, ReviewedBy and the time columns are typed. Most other fields
                // are kept as the reader's text, so numeric text such as BatchTotal is not checked
                // here.
                dtb.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
                dtb.Columns.Add("BatchDate", System.Type.GetType("System.DateTime"));
                dtb.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtb.Columns.Add("AccUnits", System.Type.GetType("System.String"));
                dtb.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
                dtb.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
                dtb.Columns.Add("Narration", System.Type.GetType("System.String"));
                dtb.Columns.Add("TranDate", System.Type.GetType("System.String"));
                dtb.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dtb.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dtb.Columns.Add("CostCode", System.Type.GetType("System.String"));
                dtb.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
                dtb.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
                dtb.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
                dtb.Columns.Add("Units", System.Type.GetType("System.Double"));
                dtb.Columns.Add("RateID", System.Type.GetType("System.String"));
                dtb.Columns.Add("Rate", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Mon", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Tue", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Wed", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Thu", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Fri", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Sat", System.Type.GetType("System.Double"));
                dtb.Columns.Add("Sun", System.Type.GetType("System.Double"));
                dtb.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtb.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
                dtb.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
                dtb.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
                dtb.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
                dtb.Columns.Add("Cap", System.Type.GetType("System.String"));
                dtb.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtb.Columns.Add("CostRate", System.Type.GetType("System.String"));
                dtb.Columns.Add("CostAmount", System.Type.GetType("System.String"));
                dtb.Columns.Add("Balance", System.Type.GetType("System.String"));
                dtb.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
                dtb.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
                dtb.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
                dtb.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
                dtb.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
                dtb.Columns.Add("Clock", System.Type.GetType("System.String"));
                dtb.Columns.Add("Name", System.Type.GetType("System.String"));
                dtb.Columns.Add("Reviewed", System.Type.GetType("System.Boolean"));
                dtb.Columns.Add("ReviewedBy", System.Type.GetType("System.Int32"));
                dtb.Columns.Add("ReviewedOn", System.Type.GetType("System.DateTime"));
                dtb.Columns.Add("StartTime", System.Type.GetType("System.DateTime"));
                dtb.Columns.Add("FinishTime", System.Type.GetType("System.DateTime"));
                dtb.Columns.Add("MultyID", System.Type.GetType("System.String"));

                // These are per-row working values. Each is reset at the top of the loop, so a day
                // or unit value from one entry never carries into the next.
                double dblUnits = 0;
                double dclMon = 0;
                double dclTue = 0;
                double dclWed = 0;
                double dclThu = 0;
                double dclFri = 0;
                double dclSat = 0;
                double dclSun = 0;
                string strMon = "";
                string strTue = "";
                string strWed = "";
                string strThu = "";
                string strFri = "";
                string strSat = "";
                string strSun = "";
                string strGroup = "";
                // Each reader row becomes exactly one table row and entries are not merged, so two
                // entries for the same job on different days stay as two rows, each with one day
                // filled.
                while (dtrTrans.Read())
                {
                    dblUnits = 0;
                    dclMon = 0;
                    dclTue = 0;
                    dclWed = 0;
                    dclThu = 0;
                    dclFri = 0;
                    dclSat = 0;
                    dclSun = 0;
                    strMon = "";
                    strTue = "";
                    strWed = "";
                    strThu = "";
                    strFri = "";
                    strSat = "";
                    strSun = "";
                    // A null Units value leaves the entry at 0 units, which also leaves every day
                    // column at 0.
                    if (!(dtrTrans["Units"] == DBNull.Value))
                        dblUnits = Convert.ToDouble(dtrTrans["Units"].ToString());
                    // Convert.ToDateTime(null) yields DateTime.MinValue, which stands for a
                    // missing date here and is what reaches the table when the source field is
                    // null or empty.
                    DateTime dtmPostDate = Convert.ToDateTime(null);
                    if (dtrTrans["POSTDATE"].ToString().Length > 0)
                        dtmPostDate = Convert.ToDateTime(dtrTrans["POSTDATE"].ToString());
                    DateTime dtmBatchDate = Convert.ToDateTime(null);
                    if (dtrTrans["BATCHDATE"].ToString().Length > 0)
                        dtmBatchDate = Convert.ToDateTime(dtrTrans["BATCHDATE"].ToString());
                    DateTime dtmTran = Convert.ToDateTime(null);
                    if (dtrTrans["TranDate"].ToString().Length > 0)
                        dtmTran = Convert.ToDateTime(dtrTrans["TranDate"].ToString());
                    // Exactly one weekday column receives the units, chosen from TranDate. For
                    // example, an entry dated on a Wednesday with Units 2.5 gives Wed = 2.5 and 0
                    // in the other six. When TranDate is missing, DateTime.MinValue falls on a
                    // Monday, so the units go to Mon.
                    if (dtmTran.DayOfWeek == DayOfWeek.Monday) dclMon = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Tuesday) dclTue = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Wednesday) dclWed = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Thursday) dclThu = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Friday) dclFri = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Saturday) dclSat = dblUnits;
                    if (dtmTran.DayOfWeek == DayOfWeek.Sunday) dclSun = dblUnits;
                    // Nonzero day values are also formatted with two decimals, so 2.5 becomes
                    // 2.50; a zero value leaves the text empty.
                    if (dclMon != 0) strMon = dclMon.ToString("0.00");
                    if (dclTue != 0) strTue = dclTue.ToString("0.00");
                    if (dclWed != 0) strWed = dclWed.ToString("0.00");
                    if (dclThu != 0) strThu = dclThu.ToString("0.00");
                    if (dclFri != 0) strFri = dclFri.ToString("0.00");
                    if (dclSat != 0) strSat = dclSat.ToString("0.00");
                    if (dclSun != 0) strSun = dclSun.ToString("0.00");
                    DateTime dtmCreatedOn = Convert.ToDateTime(null);
                    if (dtrTrans["CreatedOn"].ToString().Length > 0)
                        dtmCreatedOn = Convert.ToDateTime(dtrTrans["CreatedOn"].ToString());
                    DateTime dtmLastChangedOn = Convert.ToDateTime(null);
                    if (dtrTrans["LastChangedOn"].ToString().Length > 0)
                        dtmLastChangedOn = Convert.ToDateTime(dtrTrans["LastChangedOn"].ToString());

                    bool pass;
                    bool reviewed;
                    string JobName = "";
                    // ReviewedBy and ReviewedOn are class members and are reset for every row, so
                    // an entry that is not reviewed gets 0 and the current time in its ReviewedBy
                    // and ReviewedOn cells.
                    ReviewedBy = 0;
                    ReviewedOn = System.DateTime.Now;
                    // Passed is stored as text, and only the exact value Yes counts as passed;
                    // null, No or any other text gives false.
                    if (dtrTrans["Passed"].ToString() == "Yes")
                    {
                        pass = true;
                    }
                    else
                    {
                        pass = false;
                    }
                    // Reviewed is also a class member, so after the loop it holds the trimmed text
                    // of the last entry read.
                    Reviewed = dtrTrans["Reviewed"].ToString().Trim();
                    // For a reviewed entry, a null ReviewedBy falls back to 0 and a null
                    // ReviewedOn falls back to the current time.
                    if (dtrTrans["Reviewed"].ToString() == "Yes")
                    {
                        reviewed = true;
                        if (!(dtrTrans["ReviewedBy"] == DBNull.Value))
                        {
                            ReviewedBy = Convert.ToInt32(dtrTrans["ReviewedBy"].ToString());
                        }
                        else
                            ReviewedBy = 0;
                        if (!(dtrTrans["ReviewedOn"] == DBNull.Value))
                        {
                            ReviewedOn = Convert.ToDateTime(dtrTrans["ReviewedOn"].ToString());
                        }
                        else
                            ReviewedOn = System.DateTime.Now;
                    }
                    else
                    {
                        reviewed = false;
                    }
                    // The entry's own cost centre code comes first. If it has none but has a job,
                    // the code from GetCostCentreCode for that job is used, and if that lookup
                    // returns empty, or there is no job, strDefaultCostCode is used. For example,
                    // an entry with no cost centre on job 42, whose lookup returns an empty
                    // string, ends up with strDefaultCostCode.
                    string strCode = dtrTrans["COSTCODE"].ToString();
                    if (dtrTrans["CostCode"].ToString() == "")
                    {
                        if (dtrTrans["JobCode"].ToString() != "")
                        {
                            strCode = GetCostCentreCode(Convert.ToInt32(dtrTrans["JOBID"].ToString()));
                            if (strCode == "")
                                strCode = strDefaultCostCode;
                        }
                        else
                        {
                            strCode = strDefaultCostCode;
                        }
                    }


                    // With PostTimeByJobOnly set to Yes the Name column shows the job's name; any
                    // other value shows the client's name from the NAME table.
                    if (PostTimeByJobOnly == "Yes")
                    {
                        JobName = dtrTrans["JobName"].ToString();
                    }
                    else
                    {
                        JobName = dtrTrans["Name"].ToString();
                    }
                    // StartTime and FinishTime follow the same rule as the other dates, where an
                    // empty field becomes DateTime.MinValue.
                    DateTime dtmStartTime = Convert.ToDateTime(null);
                    if (dtrTrans["StartTime"].ToString().Length > 0)
                        dtmStartTime = Convert.ToDateTime(dtrTrans["StartTime"].ToString());
                    DateTime dtmFinishTime = Convert.ToDateTime(null);
                    if (dtrTrans["FinishTime"].ToString().Length > 0)
                        dtmFinishTime = Convert.ToDateTime(dtrTrans["FinishTime"].ToString());

                    // Units is the null-checked dblUnits. Rate, NetAmount and GrossAmount are
                    // converted without a null check. A null in any of them throws FormatException,
                    // which the SqlException handler does not catch.
                    dtb.Rows.Add(new object[] {
                        dtrTrans["ID"].ToString(),
                        dtrTrans["BatchID"].ToString(),
                        dtrTrans["BatchNo"].ToString(),
                        dtrTrans["StaffID"].ToString(),
                        dtmPostDate,
                        dtmBatchDate,
                        dtrTrans["RefNo"].ToString(),
                        dtrTrans["AccUnits"].ToString(),
                        dtrTrans["BatchTotal"].ToString(),
                        dtrTrans["CheckTotal"].ToString(),
                        dtrTrans["Narration"].ToString(),
                        dtmTran.ToString(DateFormat),
                        dtrTrans["ClientCode"].ToString(),
                        dtrTrans["JobCode"].ToString(),
                        strCode,
                        dtrTrans["WIPDrCode"].ToString(),
                        dtrTrans["WIPDrDesc"].ToString(),
                        dtrTrans["ActivityCode"].ToString(),
                        dblUnits,
                        dtrTrans["RateID"].ToString(),
                        Convert.ToDouble(dtrTrans["Rate"].ToString()),
                        dclMon,
                        dclTue,
                        dclWed,
                        dclThu,
                        dclFri,
                        dclSat,
                        dclSun,
                        Convert.ToDouble(dtrTrans["NetAmount"].ToString()),
                        dtrTrans["DiscPercent"].ToString(),
                        dtrTrans["DiscAmount"].ToString(),
                        dtrTrans["SurchargePercent"].ToString(),
                        dtrTrans["SurchargeAmount"].ToString(),
                        dtrTrans["Cap"].ToString(),
                        Convert.ToDouble(dtrTrans["GrossAmount"].ToString()),
                        dtrTrans["CostRate"].ToString(),
                        dtrTrans["CostAmount"].ToString(),
                        dtrTrans["Balance"].ToString(),
                        pass,
                        dtrTrans["CreatedBy"].ToString(),
                        dtmCreatedOn,
                        dtrTrans["LastChangedBy"].ToString(),
                        dtmLastChangedOn,
                        "",
                        JobName,
                        reviewed,
                        ReviewedBy,
                        ReviewedOn,
                        dtmStartTime,
                        dtmFinishTime,
                        strGroup
                    });
                }
                dtrTrans.Close();
                sqlSelTrans.Dispose();
                Cursor.Current = Cursors.Default;
                return dtb;
            }
            catch (SqlException exc)
            {
                // Only SqlException is handled here. The null return tells the caller to read
                // strErrMsg.
                Cursor.Current = Cursors.Default;
                strErrMsg = exc.Message;
                Connection.Close();
                if (dtrTrans != null)
                    dtrTrans.Close();
                sqlSelTrans.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Deletes one WIP entry by ID inside a transaction. When GetPass reports the entry as
        /// passed, the client, job and WIP analysis balances are adjusted first through the same
        /// command and transaction, so the balance changes and the delete are committed together.
        /// Returns true on commit, or false after a rollback on SqlException, with the message in
        /// strErrMsg.
        /// </summary>
        public bool DeleteData(int intTID)
        {
            string strSQL = "DELETE FROM WIP WHERE ID = @ID";

            SqlCommand sqlDel = null;
            SqlTransaction sqlTran = null;

            sqlDel = new SqlCommand();
            if ((Connection.State == ConnectionState.Closed))
            {
                Connection.Open();

            }

            // The transaction is started before any balance update, so everything written through
            // sqlDel can be committed or rolled back as one unit.
            sqlTran = Connection.BeginTransaction();
            sqlDel.Connection = Connection;
            sqlDel.Transaction = sqlTran;

            // The balance helpers run only for a passed entry; an entry that is not passed is
            // deleted with no balance change.
            if (GetPass(intTID) == "Yes")
            {
                Functions.UpdateClientWIPBalance(sqlDel, intTID, true, true);
                Functions.UpdateJobWIPBalance(sqlDel, intTID, true, true);
                Functions.UpdateWIPAnalBalance(sqlDel, intTID, true, true);
            }

            // The balance helpers work through this same sqlDel object, so its parameters are
            // cleared before it is reused for the DELETE.
            sqlDel.Parameters.Clear();
            sqlDel.CommandText = strSQL;
            sqlDel.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlDel.Parameters["@ID"].Value = intTID;
            try
            {
                // Commit comes only after the DELETE succeeds. If the DELETE throws SqlException,
                // the rollback below also undoes the balance updates made earlier in this
                // transaction.
                sqlDel.ExecuteNonQuery();
                sqlTran.Commit();
                sqlDel.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException exc)
            {
                sqlTran.Rollback();
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
                strErrMsg = exc.Message;
                return false;
            }
            finally
            {
                // The finally block runs after either return, so closing, disposal and the cursor
                // reset happen whatever the outcome.
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Same flow as DeleteData(int), but the entry comes from class members: GetPass() and the
        /// balance helpers use intID, while the DELETE parameter takes ID.
        /// </summary>
        public bool DeleteData()
        {
            string strSQL = "DELETE FROM WIP WHERE ID = @ID";

            SqlCommand sqlDel = null;
            SqlTransaction sqlTran = null;

            sqlDel = new SqlCommand();
            if ((Connection.State == ConnectionState.Closed))
            {
                Connection.Open();

            }

            sqlTran = Connection.BeginTransaction();
            sqlDel.Connection = Connection;
            sqlDel.Transaction = sqlTran;

            if (GetPass() == "Yes")
            {
                Functions.UpdateClientWIPBalance(sqlDel, intID, true, true);
                Functions.UpdateJobWIPBalance(sqlDel, intID, true, true);
                Functions.UpdateWIPAnalBalance(sqlDel, intID, true, true);
            }

            sqlDel.Parameters.Clear();
            sqlDel.CommandText = strSQL;
            sqlDel.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlDel.Parameters["@ID"].Value = ID;
            try
            {
                sqlDel.ExecuteNonQuery();
                sqlTran.Commit();
                sqlDel.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException exc)
            {
                sqlTran.Rollback();
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
                strErrMsg = exc.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Deletes every entry listed in strMultyLineID, a comma-separated list of WIP IDs, in one
        /// transaction and with one DELETE statement. Passed entries have their client, job and WIP
        /// analysis balances adjusted first, one at a time. Returns true on commit, or false after
        /// a rollback on SqlException.
        /// </summary>
        public bool DeleteMultyData()
        {
            // Empty entries are dropped, but spaces around an ID stay until they are trimmed
            // later. For example "12, 15,,20" splits into "12", " 15" and "20".
            string[] strIDs = strMultyLineID.Trim().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string strParams = "";
            // Builds one placeholder per entry, giving @ID0,@ID1,@ID2 for three entries, so each
            // ID goes to the server as a parameter rather than as text in the statement. With no
            // entries the list is empty and the statement reads IN (), which SQL Server rejects,
            // so the call ends in the catch block and returns false.
            for (int intIdx = 0; intIdx < strIDs.Length; intIdx++)
            {
                if (intIdx > 0) strParams += ",";
                strParams += "@ID" + intIdx.ToString();
            }
            string strSQL = "DELETE FROM WIP WHERE ID in (" + strParams + ")";

            SqlCommand sqlDel = null;
            SqlTransaction sqlTran = null;

            sqlDel = new SqlCommand();
            if ((Connection.State == ConnectionState.Closed))
            {
                Connection.Open();

            }

            sqlTran = Connection.BeginTransaction();
            sqlDel.Connection = Connection;
            sqlDel.Transaction = sqlTran;

            foreach (string strID in strIDs)
            {
                int intLineID;
                // int.TryParse accepts the spaces left by Split. An entry that does not parse gets
                // no balance update here, but it still becomes a DELETE parameter below.
                if (int.TryParse(strID, out intLineID) && GetPass(intLineID) == "Yes")
                {
                    Functions.UpdateClientWIPBalance(sqlDel, intLineID, true, true);
                    Functions.UpdateJobWIPBalance(sqlDel, intLineID, true, true);
                    Functions.UpdateWIPAnalBalance(sqlDel, intLineID, true, true);
                }
            }

            sqlDel.Parameters.Clear();
            sqlDel.CommandText = strSQL;
            for (int intIdx = 0; intIdx < strIDs.Length; intIdx++)
            {
                // Parameters are sent as trimmed text, and SQL Server converts them when comparing
                // them with the integer ID column. Text that cannot be converted makes the DELETE
                // throw SqlException, which rolls back the balance updates as well.
                sqlDel.Parameters.Add(new SqlParameter("@ID" + intIdx.ToString(), SqlDbType.VarChar));
                sqlDel.Parameters["@ID" + intIdx.ToString()].Value = strIDs[intIdx].Trim();
            }
            try
            {
                sqlDel.ExecuteNonQuery();
                sqlTran.Commit();
                sqlDel.Dispose();
                Connection.Close();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException exc)
            {
                sqlTran.Rollback();
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
                strErrMsg = exc.Message;
                return false;
            }
            finally
            {
                Connection.Close();
                sqlDel.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Decides where rates come from for intStaffID. When the staff record has UseGradeRate set
        /// to Yes, strRateSource becomes Grade and intGradeID becomes the staff member's grade;
        /// otherwise strRateSource is Staff and intGradeID is -1. With intStaffID at 0 or less, or
        /// with no matching staff row, both members keep their earlier values.
        /// </summary>
        public void SetRateSource()
        {
            if ((intStaffID > 0))
            {
                string strSQL = "SELECT GradeID, UseGradeRate FROM STAFF WHERE ID = @ID ";
                SqlCommand sqlSelStaff = new SqlCommand(strSQL, Connection);
                sqlSelStaff.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlSelStaff.Parameters["@ID"].Value = intStaffID;
                try
                {
                    if ((Connection.State == ConnectionState.Closed))
                    {
                        Connection.Open();

                    }

                    SqlDataReader dtrStaff = null;
                    dtrStaff = sqlSelStaff.ExecuteReader();
                    while (dtrStaff.Read())
                    {
                        if (dtrStaff["UseGradeRate"].ToString() == "Yes")
                        {
                            strRateSource = "Grade";
                            intGradeID = Convert.ToInt32(dtrStaff["GradeID"].ToString());
                        }
                        else
                        {
                            strRateSource = "Staff";
                            intGradeID = -1;
                        }
                    }
                    dtrStaff.Close();
                }
                catch (SqlException exc)
                {
                    // On SqlException only the message is recorded, and strRateSource and
                    // intGradeID keep their earlier values, which the rate methods then use.
                    strErrMsg = exc.Message;
                    Connection.Close();
                    sqlSelStaff.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the charge rate for rate number intRateID. Rate number 0 means no rate and
        /// returns 0 without any query. SetRateSource runs first, so the staff member's current
        /// grade setting decides whether the Grade row keyed by intGradeID or the Staff row keyed
        /// by intStaffID is read. An empty or unknown strRateSource gives 0.
        /// </summary>
        public double GetRateAmout(bool boolPreviousRate)
        {
            if (intRateID == 0) return 0;
            SetRateSource();
            if (strRateSource == "")
            {
                return 0;
            }
            else if (strRateSource == "Grade")
            {
                return GetStaffOrGradeRateAmout("Grade", intGradeID, boolPreviousRate);
            }
            else if (strRateSource == "Staff")
            {
                return GetStaffOrGradeRateAmout("Staff", intStaffID, boolPreviousRate);
            }
            else return 0;
        }

        /// <summary>
        /// Returns the cost rate for the selected rate number, after calling SetRateSource. Unlike
        /// GetRateAmout, rate number 0 does not give 0: intRate maps it to 1, so CostRate1 is read.
        /// intRate is a class member that GetStaffOrGradeCostRate reads, so it must be set here
        /// before that call.
        /// </summary>
        public double GetCostRate()
        {
            SetRateSource();
            intRate = intRateID;
            if (intRate == 0) intRate = 1;
            if (strRateSource == "Grade")
            {
                return GetStaffOrGradeCostRate("Grade", intGradeID);
            }
            else if (strRateSource == "Staff")
            {
                return GetStaffOrGradeCostRate("Staff", intStaffID);
            }
            else return 0;

        }

        /// <summary>
        /// With boolPreviousRate set, the amount comes from GetOriginalRateAmount and no rate table
        /// query runs. Otherwise the ChargeRate column numbered by intRateID is read from the
        /// ChargeoutRates row of the given type and reference whose date range holds dtTranDate.
        /// Returns 0 when intStaffID is not positive, even for a Grade lookup, and also when no row
        /// matches or on SqlException.
        /// </summary>
        public double GetStaffOrGradeRateAmout(string strRefType, int intRefID, bool boolPreviousRate)
        {
            if (boolPreviousRate)
            {
                return this.GetOriginalRateAmount();
            }
            else
            {
                double dblAmount = 0;
                if (!(intStaffID > 0)) return dblAmount;
                SqlDataReader dtrFields = null;

                // The column name is built from intRateID because column names cannot be
                // parameters, so intRateID 3 reads ChargeRate3. A null start or end date leaves
                // that side of the range open, so a row whose start date is on or before the
                // transaction date and that has no end date matches every later transaction.
                string strSQL = "SELECT  ChargeRate" + intRateID.ToString() + " FROM ChargeoutRates ";
                strSQL += "WHERE RefID = @RefID and RefType=@RefType " +
                                    " and ((RateStartDate <=@DT or RateStartDate is null) and (RateEndDate >=@DT or RateEndDate is null))";
                SqlCommand sqlSelFields = new SqlCommand(strSQL, Connection);
                sqlSelFields.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                sqlSelFields.Parameters["@RefID"].Value = intRefID;
                sqlSelFields.Parameters.Add(new SqlParameter("@RefType", SqlDbType.VarChar));
                sqlSelFields.Parameters["@RefType"].Value = strRefType;
                sqlSelFields.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
                sqlSelFields.Parameters["@DT"].Value = dtTranDate;
                try
                {

                    if ((Connection.State == ConnectionState.Closed))
                    {
                        Connection.Open();

                    }

                    dtrFields = sqlSelFields.ExecuteReader();
                    // With several matching rows, the last one read with a rate in the column decides
                    // the amount. With none, the amount stays 0.
                    while (dtrFields.Read())
                    {
                        if (!(dtrFields["ChargeRate" + intRateID.ToString()] == DBNull.Value))
                            dblAmount = Convert.ToDouble(dtrFields["ChargeRate" + intRateID.ToString()].ToString());
                    }
                    dtrFields.Close();
                    return dblAmount;
                }
                catch (SqlException exc)
                {
                    // The amount is still 0 here unless an earlier row was read before the
                    // failure; the reader is closed only if ExecuteReader returned one.
                    strErrMsg = exc.Message;
                    Connection.Close();
                    sqlSelFields.Dispose();
                    if (dtrFields != null)
                        dtrFields.Close();
                    return dblAmount;
                }
            }
        }

      


        /// <summary>
        /// Reads the cost rate for the given type and reference from the CostRate column numbered
        /// by the intRate member, for the row whose date range holds dtTranDate. The result is also
        /// stored in the dblCostRate member, which is reset to 0 first, so no matching row or a
        /// null rate returns 0 rather than an older value.
        /// </summary>
        public double GetStaffOrGradeCostRate(string strRefType, int intRefID)
        {
          
            // Rate number 0 maps to CostRate1, the same rule GetCostRate applies, so a direct call
            // with intRate at 0 still names a numbered column.
            if (intRate == 0) intRate = 1;
             
            // intRate 2 reads CostRate2. The date range works as in GetStaffOrGradeRateAmout, with
            // a null start or end date leaving that side open.
            string strCostSQL = "SELECT  CostRate" + intRate.ToString() + " FROM ChargeoutRates ";
            strCostSQL += " WHERE RefID = @RefID and RefType=@RefType " +
                                    " and ((RateStartDate <=@DT or RateStartDate is null) and (RateEndDate >=@DT or RateEndDate is null))  ";
            SqlDataReader dtrRates = null;
            SqlCommand sqlSelCost = new SqlCommand(strCostSQL, Connection);
            sqlSelCost.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
            sqlSelCost.Parameters["@RefID"].Value = intRefID;
            sqlSelCost.Parameters.Add(new SqlParameter("@RefType", SqlDbType.VarChar));
            sqlSelCost.Parameters["@RefType"].Value = strRefType;
            sqlSelCost.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
            sqlSelCost.Parameters["@DT"].Value = dtTranDate;
            dblCostRate = 0;
            try { 
                if ((Connection.State == ConnectionState.Closed))
                {
                    Connection.Open();

                }

                dtrRates = sqlSelCost.ExecuteReader();
                // If several rate rows overlap the date, the last row read with a rate in the column
                // wins. The query has no ORDER BY, so which row that is depends on the server.
                while (dtrRates.Read())
                {
                    if (!(dtrRates["CostRate" + intRate.ToString()] == DBNull.Value))
                        dblCostRate = Convert.ToDouble(dtrRates["CostRate" + intRate.ToString()].ToString());
                }
                dtrRates.Close();
                return dblCostRate;
            }
            catch (SqlException exc)
            {
                strErrMsg = exc.Message;
                Connection.Close();
                sqlSelCost.Dispose();
                if (dtrRates != null)
                    dtrRates.Close();
                return dblCostRate;
            }
        }

        /// <summary>
        /// Returns the staff member's AccUnits from STAFF. It falls back to dblSettingsAccUnits
        /// when the field is null or 0, when no staff row matches, or when the query raises
        /// SqlException. For example, a staff AccUnits of 0 with a settings value of 7.5 returns
        /// 7.5, while a staff value of 6 returns 6.
        /// </summary>
        public double GetAccountableUnits(int intStaff, double dblSettingsAccUnits)
        {
            double dblAccUnits = 0;
            string strSQL = "SELECT AccUnits FROM STAFF WHERE ID = @ID ";
            SqlCommand sqlSelStaff = new SqlCommand(strSQL, Connection);
            sqlSelStaff.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlSelStaff.Parameters["@ID"].Value = intStaff;
            try
            {
                if ((Connection.State == ConnectionState.Closed))
                {
                    Connection.Open();

                }

                SqlDataReader dtrStaff = null;
                dtrStaff = sqlSelStaff.ExecuteReader();
                while (dtrStaff.Read())
                {
                    // A null field reads as empty text, so it is skipped and leaves dblAccUnits at
                    // 0, which triggers the fallback below.
                    if (dtrStaff["AccUnits"].ToString() != "")
                        dblAccUnits = Convert.ToDouble(dtrStaff["AccUnits"].ToString());
                }
                dtrStaff.Close();
                sqlSelStaff.Dispose();
                if (dblAccUnits == 0)
                    dblAccUnits = dblSettingsAccUnits;
                return dblAccUnits;
            }
            catch (SqlException exc)
            {
                strErrMsg = exc.Message;
                Connection.Close();
                sqlSelStaff.Dispose();
                return dblSettingsAccUnits;
            }
        }

        /// <summary>
        /// Fills the seven numbered accountable-unit values and dblTotalAccUnits from the STAFF row
        /// of intStaff. All eight outputs are reset to 0 first, so a null field, a missing staff
        /// row or a SqlException leaves 0 in them. UseWIPSetup changes only when the row has a
        /// non-null value; otherwise it keeps what the caller passed in.
        /// </summary>
        public void GetStaffDailyAccountableunits(int intStaff, ref bool UseWIPSetup,ref double dblAccUnits1, ref double dblAccUnits2,
                                                   ref double dblAccUnits3, ref double dblAccUnits4,ref  double dblAccUnits5,
                                                   ref double dblAccUnits6, ref double dblAccUnits7, ref double dblTotalAccUnits)
        {
            dblAccUnits1 = 0;
            dblAccUnits2 = 0;
            dblAccUnits3 = 0;
            dblAccUnits4 = 0;
            dblAccUnits5 = 0;
            dblAccUnits6 = 0;
            dblAccUnits7 = 0;
            dblTotalAccUnits = 0;

            string strSQL = "SELECT UseWIPSetup, AccUnits1, AccUnits2, AccUnits3, AccUnits4,  AccUnits5, AccUnits6, AccUnits7,AccUnits FROM STAFF WHERE ID = @ID ";
            SqlCommand sqlSelStaff = new SqlCommand(strSQL, Connection);
            sqlSelStaff.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlSelStaff.Parameters["@ID"].Value = intStaff;
            try
            {
                if ((Connection.State == ConnectionState.Closed))
                {
                    Connection.Open();

                }
                SqlDataReader dtrStaff = null;
                dtrStaff = sqlSelStaff.ExecuteReader();
                while (dtrStaff.Read())
                {
                     if (!(dtrStaff["UseWIPSetup"] == DBNull.Value))
                    {
                        // Only the exact text Yes gives true; any other non-null value gives
                        // false.
                        UseWIPSetup = dtrStaff["UseWIPSetup"].ToString() == "Yes";
                    }
                    // Each value is converted only when its field is non-null, so a null field
                    // keeps the 0 set above.
                    if (dtrStaff["AccUnits1"].ToString() != "")
                        dblAccUnits1 = Convert.ToDouble(dtrStaff["AccUnits1"].ToString());
                    if (dtrStaff["AccUnits2"].ToString() != "")
                        dblAccUnits2 = Convert.ToDouble(dtrStaff["AccUnits2"].ToString());
                    if (dtrStaff["AccUnits3"].ToString() != "")
                        dblAccUnits3 = Convert.ToDouble(dtrStaff["AccUnits3"].ToString());
                    if (dtrStaff["AccUnits4"].ToString() != "")
                        dblAccUnits4 = Convert.ToDouble(dtrStaff["AccUnits4"].ToString());
                    if (dtrStaff["AccUnits5"].ToString() != "")
                        dblAccUnits5 = Convert.ToDouble(dtrStaff["AccUnits5"].ToString());
                    if (dtrStaff["AccUnits6"].ToString() != "")
                        dblAccUnits6 = Convert.ToDouble(dtrStaff["AccUnits6"].ToString());
                    if (dtrStaff["AccUnits7"].ToString() != "")
                        dblAccUnits7 = Convert.ToDouble(dtrStaff["AccUnits7"].ToString());
                    if (dtrStaff["AccUnits"].ToString() != "")
                        dblTotalAccUnits = Convert.ToDouble(dtrStaff["AccUnits"].ToString());
                }
                dtrStaff.Close();
                sqlSelStaff.Dispose();
            }

            catch (SqlException exc)
            {
                strErrMsg = exc.Message;
                Connection.Close();
                sqlSelStaff.Dispose();
            }
        }

        /// <summary>
        /// Works like the overload above but without the AccUnits total. The seven numbered values
        /// are reset to 0 and then filled from STAFF, and UseWIPSetup changes only when the row has
        /// a non-null value.
        /// </summary>
        public void GetStaffDailyAccountableunits(int intStaff, ref bool UseWIPSetup, ref double dblAccUnits1, ref double dblAccUnits2,
                                                   ref double dblAccUnits3, ref double dblAccUnits4, ref  double dblAccUnits5,
                                                   ref double dblAccUnits6, ref double dblAccUnits7)
        {
            dblAccUnits1 = 0;
            dblAccUnits2 = 0;
            dblAccUnits3 = 0;
            dblAccUnits4 = 0;
            dblAccUnits5 = 0;
            dblAccUnits6 = 0;
            dblAccUnits7 = 0;

            string strSQL = "SELECT UseWIPSetup, AccUnits1, AccUnits2, AccUnits3, AccUnits4,  AccUnits5, AccUnits6, AccUnits7 FROM STAFF WHERE ID = @ID ";
            SqlCommand sqlSelStaff = new SqlCommand(strSQL, Connection);
            sqlSelStaff.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlSelStaff.Parameters["@ID"].Value = intStaff;
            try
            {
                if ((Connection.State == ConnectionState.Closed))
                {
                    Connection.Open();

                }
                SqlDataReader dtrStaff = null;
                dtrStaff = sqlSelStaff.ExecuteReader();
                while (dtrStaff.Read())
                {
                    if (!(dtrStaff["UseWIPSetup"] == DBNull.Value))
                    {
                        UseWIPSetup = dtrStaff["UseWIPSetup"].ToString() == "Yes";
                    }
                    if (dtrStaff["AccUnits1"].ToString() != "")
                        dblAccUnits1 = Convert.ToDouble(dtrStaff["AccUnits1"].ToString());
                    if (dtrStaff["AccUnits2"].ToString() != "")
                        dblAccUnits2 = Convert.ToDouble(dtrStaff["AccUnits2"].ToString());
                    if (dtrStaff["AccUnits3"].ToString() != "")
                        dblAccUnits3 = Convert.ToDouble(dtrStaff["AccUnits3"].ToString());
                    if (dtrStaff["AccUnits4"].ToString() != "")
                        dblAccUnits4 = Convert.ToDouble(dtrStaff["AccUnits4"].ToString());
                    if (dtrStaff["AccUnits5"].ToString() != "")
                        dblAccUnits5 = Convert.ToDouble(dtrStaff["AccUnits5"].ToString());
                    if (dtrStaff["AccUnits6"].ToString() != "")
                        dblAccUnits6 = Convert.ToDouble(dtrStaff["AccUnits6"].ToString());
                    if (dtrStaff["AccUnits7"].ToString() != "")
                        dblAccUnits7 = Convert.ToDouble(dtrStaff["AccUnits7"].ToString());
                }
                dtrStaff.Close();
                sqlSelStaff.Dispose();
            }

            catch (SqlException exc)
            {
                // Only the message is recorded, so the outputs keep the zeros set at the start and
                // UseWIPSetup keeps its incoming value.
                strErrMsg = exc.Message;
                Connection.Close();
                sqlSelStaff.Dispose();
            }
        }
    }
}
