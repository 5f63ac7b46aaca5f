/*
 * Records the recovery side of a bill in the WIP table and keeps the bill number (DocNo) on the
 * billed Time, Expense and Journal WIP rows in step with their allocations. The methods that write
 * share the object's open Connection and SQLTran, so the caller must open both first, and any
 * SqlException rolls back that whole transaction. After a rollback, ErrorMsg holds the exception
 * text. The read-only checks (IsWIPAllocated, IsAccruedWIPAllocated, IsWriteOff) instead open a
 * second connection from the same connection string, so they run outside that transaction. Those
 * checks see only committed data, or whatever the server's isolation allows.
 */
namespace VelroZo
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows.Forms;

    public partial class BillPosting
    {
        /// <summary>
        /// Returns true when the journal in the ID member already has at least one Bill row of
        /// subtype WIP Billed. A false result can also mean the query failed, so callers that need
        /// to tell the two apart must check ErrorMsg.
        /// </summary>
        public bool IsWIPAllocated()
        {
            int lcount = 0;
            string sql = "";
            sql = "SELECT COUNT(ID) AS TCNT FROM WIP WHERE JOURNALID=@JOURNALID ";
            sql += "AND (TRANTYPE='Bill' and TranSubType='WIP Billed') ";
            // This is a new connection, not the shared one, so SQLTran does not cover the query.
            // Rows written earlier in the caller's uncommitted transaction are not guaranteed to
            // be counted.
            SqlConnection MyData = new SqlConnection(this.Connection.ConnectionString);
            if (MyData.State == ConnectionState.Closed)
            {
                MyData.Open();
            }
            SqlCommand objCmd = new SqlCommand(sql, MyData);
            try
            {
                SqlDataReader dr = null;
                objCmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objCmd.Parameters["@JOURNALID"].Value = ID;
                dr = objCmd.ExecuteReader();
                // COUNT returns exactly one row, even when nothing matches, so the loop runs once
                // and lcount ends as that count. For example, if three WIP Billed rows exist,
                // lcount is 3 and the method returns true.
                while (dr.Read())
                {
                    if (dr["TCNT"] == DBNull.Value)
                        lcount = 0;
                    else
                        lcount = int.Parse(dr["TCNT"].ToString());
                }
                dr.Close();
                objCmd.Dispose();
                objCmd = null;
                if (lcount > 0)
                    return true;
                else
                    return false;
            }
            catch (SqlException myerror)
            {
                // Only SqlException is caught here. Any other exception reaches the caller,
                // although the finally block still closes the connection.
                ErrorMsg = myerror.ToString();
                objCmd.Dispose();
                objCmd = null;
                return false;
            }
            finally
            {
                // Closing the private connection here runs on every path: a normal return, a
                // handled SqlException or an exception that is passed up.
                MyData.Close();
            }
        }

        /// <summary>
        /// Returns true when any Accrued WIP Bill row of this journal (ID member) has been taken up
        /// in WIPAllocation. Such a row counts as used once it appears as a WIPID there. Like
        /// IsWIPAllocated, it reads through a separate connection, and it returns false on a
        /// SqlException.
        /// </summary>
        public bool IsAccruedWIPAllocated()
        {
            int intCount = 0;
            string SqlStr = "";
            // The subquery gathers the IDs of this journal's Accrued WIP bill rows, and the outer
            // COUNT counts every allocation that points at them. A row with two allocations
            // therefore adds 2, but any count above zero gives true.
            SqlStr = "Select Count(WIPID) as TCNT from WIPAllocation where WIPID in(Select ID from WIP where TranType='Bill'  ";
            SqlStr += "and TranSubType='Accrued WIP' and JournalID=@JOURNALID) ";
            SqlConnection MyConnection = new SqlConnection(Connection.ConnectionString);
            if (MyConnection.State == ConnectionState.Closed)
            {
                MyConnection.Open();
            }
            SqlCommand MyCmd = new SqlCommand(SqlStr, MyConnection);
            try
            {
                SqlDataReader dr = null;
                MyCmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                MyCmd.Parameters["@JOURNALID"].Value = ID;
                dr = MyCmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["TCNT"] == DBNull.Value)
                        intCount = 0;
                    else
                        intCount = int.Parse(dr["TCNT"].ToString());
                }
                dr.Close();
                MyCmd.Dispose();
                MyCmd = null;
                if (intCount > 0)
                    return true;
                else
                    return false;
            }
            catch (SqlException myerror)
            {
                // A failed query yields false with ErrorMsg set, which is the same result as
                // finding no allocation.
                ErrorMsg = myerror.ToString();
                MyCmd.Dispose();
                MyCmd = null;
                return false;
            }
            finally
            {
                MyConnection.Close();
            }
        }

        /// <summary>
        /// Adds one recovery entry (Accrued WIP, Profit or Loss) for a staff member on this bill.
        /// It first counts the matching Bill rows, keyed on the ID member, client, job and staff.
        /// If a row exists, the amount is added to its NETAMOUNT. Otherwise a new row is inserted.
        /// This way, repeated calls for the same key add up into a single row rather than creating
        /// duplicates. The method must run inside the caller's open SQLTran on Connection.
        /// </summary>
        public bool InsertRecoveryProfitability(int JournalID, int StaffID, string TRANSUBTYPE, DateTime TRANDATE, int PeriodNo,
            int Clientid, int JobID, int WIPID, double AMOUNT, double DiscPercent, double DiscAmount)
        {
            SqlCommand InsCommand = null;
            try
            {
                string sql = "SELECT COUNT(*) AS CNT FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE ";
                sql += "AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND JOURNALID=@ID ";
                // For a nonzero amount, the match is narrowed to the source WIP row. Accrued WIP
                // and Loss entries carry that row in WIPDRID, and Profit entries carry it in
                // WIPCRID, matching how the insert branch fills those columns. For a zero amount,
                // or any other subtype, the WIPID filter is left off.
                if ((TRANSUBTYPE == "Accrued WIP" || TRANSUBTYPE == "Loss") && AMOUNT != 0.0)
                    sql += "AND WIPDRID=@WIPID ";
                else if (TRANSUBTYPE == "Profit" && AMOUNT != 0.0)
                    sql += "AND WIPCRID=@WIPID ";
                sql += " and StaffID=@StaffID ";
                // The command is bound to the shared connection and SQLTran, so the count sees
                // rows inserted earlier in the same transaction. Those earlier rows include ones
                // from previous calls for the same key.
                InsCommand = new SqlCommand(sql, this.Connection);
                InsCommand.Transaction = this.SQLTran;
                InsCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                InsCommand.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                InsCommand.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                InsCommand.Parameters.Add(new SqlParameter("@WIPID", System.Data.SqlDbType.Int));
                InsCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                InsCommand.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                InsCommand.Parameters["@ID"].Value = ID;
                InsCommand.Parameters["@CLIENTID"].Value = Clientid;
                InsCommand.Parameters["@JOBID"].Value = JobID;
                InsCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                InsCommand.Parameters["@WIPID"].Value = WIPID;
                InsCommand.Parameters["@StaffID"].Value = StaffID;
                SqlDataReader dr = null;
                dr = InsCommand.ExecuteReader();
                int rcnt = 0;
                while (dr.Read())
                {
                    rcnt = Convert.ToInt32(dr["CNT"].ToString());
                }
                dr.Close();
                dr = null;
                // When a row already exists, the parameter set is rebuilt. This is needed because
                // the command text changes and now also needs @NETAMOUNT. The WHERE clause repeats
                // the count's filter, so the UPDATE touches exactly the rows that were counted.
                if (rcnt > 0)
                {
                    sql = "UPDATE WIP SET NETAMOUNT=NETAMOUNT+@NETAMOUNT WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE ";
                    sql += "AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND JOURNALID=@ID ";
                    if ((TRANSUBTYPE == "Accrued WIP" || TRANSUBTYPE == "Loss") && AMOUNT != 0.0)
                        sql += "AND WIPDRID=@WIPID ";
                    else if (TRANSUBTYPE == "Profit" && AMOUNT != 0.0)
                        sql += "AND WIPCRID=@WIPID ";
                    sql += " and StaffID=@StaffID ";
                    InsCommand.Parameters.Clear();
                    InsCommand.CommandText = sql;
                    InsCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@WIPID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                    InsCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters["@ID"].Value = ID;
                    InsCommand.Parameters["@CLIENTID"].Value = Clientid;
                    InsCommand.Parameters["@JOBID"].Value = JobID;
                    InsCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                    InsCommand.Parameters["@WIPID"].Value = WIPID;
                    InsCommand.Parameters["@StaffID"].Value = StaffID;
                    // Accrued WIP is stored with its sign flipped, while Profit and Loss keep
                    // theirs. For example, an existing Accrued WIP row at -100 that receives
                    // AMOUNT 50 becomes -150. An existing Profit row at 30 that receives 20
                    // becomes 50.
                    if (TRANSUBTYPE == "Accrued WIP")
                    {
                        InsCommand.Parameters["@NETAMOUNT"].Value = -AMOUNT;
                    }
                    else
                    {
                        InsCommand.Parameters["@NETAMOUNT"].Value = AMOUNT;
                    }
                    InsCommand.ExecuteNonQuery();
                }
                else
                {
                    // No matching row exists, so one is inserted. The shared columns are filled
                    // once here, and each subtype block below sets the type, date, debit/credit
                    // link and amount before it executes. At most one of those blocks can match,
                    // so each call inserts at most one row.
                    sql = "INSERT INTO WIP(JOURNALID, STAFFID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
                    sql += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT, DISCPERCENT,";
                    sql += "DISCAMOUNT, COSTCENTREID, YEARFLAG,SignedOff, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,NARRATION)";
                    sql += " VALUES ";
                    sql += "(@JOURNALID, @STAFFID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
                    sql += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @DISCPERCENT,";
                    sql += "@DISCAMOUNT, @COSTCENTREID, @YEARFLAG,@SignedOff, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@NARRATION)";
                    InsCommand.Parameters.Clear();
                    InsCommand.CommandText = sql;
                    InsCommand.Parameters.Add(new SqlParameter("@JOURNALID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@DOCNO", System.Data.SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@REFNO", System.Data.SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@TRANTYPE", System.Data.SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@TRANSUBTYPE", System.Data.SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@TRANDATE", System.Data.SqlDbType.DateTime));
                    InsCommand.Parameters.Add(new SqlParameter("@PERIODNO", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@PARENTCLIENTID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@WIPDRID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@WIPCRID", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@NETAMOUNT", System.Data.SqlDbType.Decimal));
                    InsCommand.Parameters.Add(new SqlParameter("@DISCPERCENT", System.Data.SqlDbType.Decimal));
                    InsCommand.Parameters.Add(new SqlParameter("@DISCAMOUNT", System.Data.SqlDbType.Decimal));
                    InsCommand.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
                    InsCommand.Parameters.Add(new SqlParameter("@CREATEDBY", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@CREATEDON", System.Data.SqlDbType.DateTime));
                    InsCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", System.Data.SqlDbType.Int));
                    InsCommand.Parameters.Add(new SqlParameter("@LASTCHANGEDON", System.Data.SqlDbType.DateTime));
                    InsCommand.Parameters.Add(new SqlParameter("@NARRATION", System.Data.SqlDbType.VarChar));

                    InsCommand.Parameters["@JOURNALID"].Value = ID;
                    InsCommand.Parameters["@STAFFID"].Value = StaffID;
                    InsCommand.Parameters["@PARENTCLIENTID"].Value = intParentClientID;
                    InsCommand.Parameters["@CLIENTID"].Value = Clientid;
                    InsCommand.Parameters["@JOBID"].Value = JobID;
                    InsCommand.Parameters["@DOCNO"].Value = this.DocNo;
                    InsCommand.Parameters["@REFNO"].Value = this.REFNO;
                    InsCommand.Parameters["@DISCPERCENT"].Value = DiscPercent;
                    InsCommand.Parameters["@DISCAMOUNT"].Value = DiscAmount;
                    InsCommand.Parameters["@COSTCENTREID"].Value = this.intCostCentreID;
                    // A CreatedBy of zero or less means no creator has been set, so the current
                    // user and the current time are used. Otherwise, the stored creator and
                    // creation time are kept, and only the last-changed fields take the current
                    // user and time.
                    if (this.CreatedBy <= 0)
                    {
                        InsCommand.Parameters["@CREATEDBY"].Value = this.UserID;
                        InsCommand.Parameters["@CREATEDON"].Value = System.DateTime.Now;
                    }
                    else
                    {
                        InsCommand.Parameters["@CREATEDBY"].Value = this.CreatedBy;
                        InsCommand.Parameters["@CREATEDON"].Value = this.CreatedOn;
                    }
                    InsCommand.Parameters["@LASTCHANGEDBY"].Value = this.UserID;
                    InsCommand.Parameters["@LASTCHANGEDON"].Value = System.DateTime.Now;
                    InsCommand.Parameters["@YEARFLAG"].Value = strYearFlag;
                    // SignedOff is Yes when CurrentStatus is Signed Off or blank, and No for any
                    // other status.
                    if ((this.CurrentStatus == "Signed Off") || (this.CurrentStatus == ""))
                        InsCommand.Parameters["@SignedOff"].Value = "Yes";
                    else
                        InsCommand.Parameters["@SignedOff"].Value = "No";
                    // The narration is cut to its first 2048 characters. For example, a
                    // 3000-character narration is stored as characters 0 to 2047.
                    if (this.RecoveryNarration.Length > 2048)
                        InsCommand.Parameters["@NARRATION"].Value = RecoveryNarration.Substring(0, 2048);
                    else
                        InsCommand.Parameters["@NARRATION"].Value = RecoveryNarration;
                    // Accrued WIP debits the source WIP: WIPDRID is set to WIPID and WIPCRID to 0,
                    // and the amount is negated. For example, AMOUNT 150 is stored as NETAMOUNT
                    // -150. A zero amount skips the insert.
                    if (TRANSUBTYPE == "Accrued WIP" && AMOUNT != 0.0)
                    {
                        InsCommand.Parameters["@TRANTYPE"].Value = "Bill";
                        InsCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                        InsCommand.Parameters["@TRANDATE"].Value = TRANDATE;
                        InsCommand.Parameters["@PERIODNO"].Value = PeriodNo;
                        InsCommand.Parameters["@WIPDRID"].Value = WIPID;
                        InsCommand.Parameters["@WIPCRID"].Value = 0;
                        InsCommand.Parameters["@NETAMOUNT"].Value = -AMOUNT;
                        InsCommand.ExecuteNonQuery();
                    }
                    // Profit credits the source WIP: WIPCRID is set to WIPID and WIPDRID to 0, and
                    // the amount keeps its sign. For example, AMOUNT 40 is stored as 40.
                    if (TRANSUBTYPE == "Profit" && AMOUNT != 0.0)
                    {
                        InsCommand.Parameters["@TRANTYPE"].Value = "Bill";
                        InsCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                        InsCommand.Parameters["@TRANDATE"].Value = TRANDATE;
                        InsCommand.Parameters["@PERIODNO"].Value = PeriodNo;
                        InsCommand.Parameters["@WIPDRID"].Value = 0;
                        InsCommand.Parameters["@WIPCRID"].Value = WIPID;
                        InsCommand.Parameters["@NETAMOUNT"].Value = AMOUNT;
                        InsCommand.ExecuteNonQuery();
                    }
                    // Loss uses the same debit link as Accrued WIP (WIPDRID is set to WIPID), but
                    // the amount keeps its sign. For example, AMOUNT 25 is stored as 25.
                    if (TRANSUBTYPE == "Loss" && AMOUNT != 0.0)
                    {
                        InsCommand.Parameters["@TRANTYPE"].Value = "Bill";
                        InsCommand.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
                        InsCommand.Parameters["@TRANDATE"].Value = TRANDATE;
                        InsCommand.Parameters["@PERIODNO"].Value = PeriodNo;
                        InsCommand.Parameters["@WIPDRID"].Value = WIPID;
                        InsCommand.Parameters["@WIPCRID"].Value = 0;
                        InsCommand.Parameters["@NETAMOUNT"].Value = AMOUNT;
                        InsCommand.ExecuteNonQuery();
                    }
                }
                InsCommand.Dispose();
                InsCommand = null;
                // True is returned even when nothing was written, such as a zero amount in the
                // insert branch or a subtype other than the three handled.
                return true;
            }
            catch (SqlException myerror)
            {
                ErrorMsg = myerror.ToString();
                // A database error rolls back the caller's whole transaction, not only this entry.
                // After a false result the caller must not keep using SQLTran.
                SQLTran.Rollback();
                InsCommand.Dispose();
                InsCommand = null;
                return false;
            }
        }

        /// <summary>
        /// Recomputes DocNo on every Time, Expense and Journal WIP row of ClientID, and of JobID
        /// when that is positive, one row at a time. A row allocated to no bill gets an empty
        /// DocNo. A row allocated once gets that bill's number. A row allocated more than once gets
        /// Multiple.
        /// </summary>
        public void UpdateBillNo()
        {
            int intWIPID = 0;
            int Count = 0;
            SqlCommand InsCommand = new SqlCommand();
            InsCommand.Connection = this.Connection;
            InsCommand.Transaction = this.SQLTran;
            try
            {
                InsCommand.Parameters.Clear();
                SqlDataReader dr = null; string sql = "";
                sql = "Select ID From WIP Where TranType IN('Time', 'Expense', 'Journal') and ClientID=@ClientID ";
                InsCommand.Parameters.Clear();
                InsCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                InsCommand.Parameters["@ClientID"].Value = this.ClientID;
                // A JobID of zero or less leaves out the job filter, so the method covers every
                // job of the client.
                if (this.JobID > 0)
                {
                    sql += "and JobID=@JobID";
                    InsCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    InsCommand.Parameters["@JobID"].Value = JobID;
                }
                InsCommand.CommandText = sql;
                dr = InsCommand.ExecuteReader();
                // The IDs are copied into a DataTable so the reader can be closed before the loop
                // below. The loop issues further commands on the same connection, which cannot run
                // while this reader is still open unless multiple active result sets are enabled.
                System.Data.DataTable dtWIPID = new System.Data.DataTable();
                dtWIPID.Columns.Add(new DataColumn("WIPID", System.Type.GetType("System.Int32")));
                while (dr.Read())
                {
                    intWIPID = Convert.ToInt32(dr["ID"].ToString());
                    dtWIPID.Rows.Add(new object[] { intWIPID });
                }
                dr.Close();
                // Each WIP row takes up to three round trips: an allocation count, an optional
                // bill-number lookup and the DocNo update.
                foreach (DataRow row1 in dtWIPID.Rows)
                {
                    InsCommand.Parameters.Clear();
                    sql = "";
                    sql = "Select Count(WIPID) as TCNT From WIPAllocation Where WIPID=@WIPID";
                    InsCommand.CommandText = sql;
                    InsCommand.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
                    InsCommand.Parameters["@WIPID"].Value = Convert.ToInt32(row1["WIPID"].ToString());
                    dr = InsCommand.ExecuteReader();
                    while (dr.Read())
                    {
                        Count = Convert.ToInt32(dr["TCNT"].ToString());
                    }
                    dr.Close();
                    string BillNo = "";
                    // For a single allocation, the bill number is read from the Bills Raised row
                    // whose JournalID is the allocation's ADJID. If no such row exists, BillNo
                    // stays empty. If several rows come back, the last one read wins.
                    if (Count == 1)
                    {
                        sql = "Select DocNo from WIP where TranType='Bill' and TranSubType='Bills Raised' and JournalID IN(Select ADJID From WIPAllocation Where WIPID=@WIPID)";
                        InsCommand.Parameters.Clear();
                        InsCommand.CommandText = sql;
                        InsCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        InsCommand.Parameters["@ID"].Value = this.ID;
                        InsCommand.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
                        InsCommand.Parameters["@WIPID"].Value = Convert.ToInt32(row1["WIPID"].ToString());
                        dr = InsCommand.ExecuteReader();
                        while (dr.Read())
                        {
                            BillNo = dr["DocNo"].ToString();
                        }
                        dr.Close();
                        InsCommand.Parameters.Clear();
                    }
                    InsCommand.Parameters.Clear();
                    sql = "";
                    sql = "Update WIP Set DocNo=@DocNo Where ID=@ID";
                    InsCommand.CommandText = sql;
                    InsCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    InsCommand.Parameters["@ID"].Value = Convert.ToInt32(row1["WIPID"].ToString());
                    InsCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                    // Count is set on every pass, because COUNT always returns one row. For
                    // example, 0 allocations give an empty DocNo, 1 gives the looked-up BillNo,
                    // and 3 give Multiple.
                    if (Count <= 0)
                    {
                        InsCommand.Parameters["@DocNo"].Value = "";
                    }
                    else if (Count == 1)
                    {
                        InsCommand.Parameters["@DocNo"].Value = BillNo;
                    }
                    else
                    {
                        InsCommand.Parameters["@DocNo"].Value = "Multiple";
                    }
                    InsCommand.ExecuteNonQuery();
                }

            }
            catch (SqlException myerror)
            {
                ErrorMsg = myerror.ToString();
                // After a SqlException, the transaction is rolled back and the method returns
                // normally. Callers learn of the failure only through ErrorMsg.
                SQLTran.Rollback();
            }
        }

        /// <summary>
        /// Recomputes the same DocNo values as UpdateBillNo, but in set-based statements, using
        /// three work tables whose names end in the ID argument. That argument hides the ID member
        /// within this method. The steps must run in order: gather the allocations, blank all DocNo
        /// values, stamp the single-allocation rows from Journal.DOCNO, then stamp Multiple.
        /// </summary>
        public void UpdateBillNumber(int ID)
        {
            string sql = "";
            SqlCommand InsCommand = new SqlCommand();
            InsCommand.Connection = this.Connection;
            InsCommand.Transaction = this.SQLTran;
            try
            {
                // Any leftover Temp table with this suffix is dropped first, so that the CREATE
                // below does not fail. A drop error, such as the table not existing, is ignored.
                try
                {
                    sql = "DROP TABLE Temp" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }
                sql = "CREATE TABLE Temp" + ID.ToString() + " (WIPID int) ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // Temp receives one row per allocation of the client's (and, if set, the job's)
                // Time, Expense and Journal WIP. A WIP row allocated twice therefore appears
                // twice, which lets the later GROUP BY count allocations.
                sql = "INSERT INTO Temp" + ID.ToString() + " Select WIPID from WipAllocation where WIPID in(Select ID From WIP Where TranType IN('Time', 'Expense', 'Journal') and ClientID=@ClientID ";
                InsCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                InsCommand.Parameters["@ClientID"].Value = this.ClientID;
                if (this.JobID > 0)
                {
                    sql += "and JobID=@JobID";
                    InsCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    InsCommand.Parameters["@JobID"].Value = JobID;
                }
                sql += ")";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                try
                {
                    sql = "DROP TABLE TempTwo" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }                
                InsCommand.Parameters.Clear();
                // Every DocNo in scope is blanked first. Rows with no allocation never enter the
                // work tables, so they keep this empty value, while the updates below overwrite
                // the allocated rows.
                sql = "Update WIP set DocNo='' Where TranType IN('Time', 'Expense', 'Journal') and ClientID=@ClientID "; InsCommand.Parameters.Clear();
                InsCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                InsCommand.Parameters["@ClientID"].Value = this.ClientID;
                if (this.JobID > 0)
                {
                    sql += "and JobID=@JobID";
                    InsCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    InsCommand.Parameters["@JobID"].Value = JobID;
                }
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                sql = "CREATE TABLE TempTwo" + ID.ToString() + " (WIPID int) ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // TempTwo keeps only the WIP IDs that have exactly one allocation. For example, if
                // WIP 5 appears once in WIPAllocation and WIP 6 appears twice, only 5 is kept.
                sql = "INSERT INTO TempTwo"+ID.ToString()+" Select WIPID from wipallocation where WIPID in (Select * from Temp"+ID.ToString()+") group by WIPID having Count(WIPID)=1 ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                try
                {
                    sql = "DROP TABLE TempThree" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }
                sql = "CREATE TABLE TempThree" + ID.ToString() + " (WIPID int,ADJID int, DOCNO Varchar(20))";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // TempThree pairs each single-allocation WIP with its ADJID and that journal's
                // DOCNO. This version takes the bill number from the Journal table, while
                // UpdateBillNo takes it from the WIP Bills Raised row.
                sql = "INSERT INTO TempThree" + ID.ToString() + "  Select WIPID,ADJID,J.DOCNO from  WIPAllocation,Journal J where ADJID=J.ID and WIPID in (Select WIPID from TempTwo" + ID.ToString() + ")  ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // The UPDATE joins WIP to TempThree on ID. For example, WIP 5 allocated to journal
                // 900 receives journal 900's DOCNO.
                sql = "Update WIP set DocNo=TempThree"+ ID.ToString() +".DOCNO from WIP,TempThree"+ID.ToString()+" where WIP.ID = TempThree"+ID.ToString()+".WIPID  ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                try
                {
                    sql = "DROP TABLE TempTwo" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }
                sql = "CREATE TABLE TempTwo" + ID.ToString() + " (WIPID int) ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // TempTwo is rebuilt for the WIP IDs with more than one allocation. Each of those
                // rows is then marked Multiple, as with WIP 6 in the example above.
                sql = "INSERT INTO TempTwo" + ID.ToString() + " Select WIPID from wipallocation where WIPID in (Select * from Temp" + ID.ToString() + ") group by WIPID having Count(WIPID)>1 ";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                sql = "Update WIP set DocNo='Multiple' from WIP,TempTwo" + ID.ToString() + " where WIP.ID = TempTwo" + ID.ToString() + ".WIPID";
                InsCommand.CommandText = sql;
                InsCommand.ExecuteNonQuery();
                // All three work tables are dropped. A failure at this point is ignored, so the
                // DocNo updates already made are kept.
                try
                {
                    sql = "DROP TABLE Temp" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }
                try
                {
                    sql = "DROP TABLE TempTwo" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }
                try
                {
                    sql = "DROP TABLE TempThree" + ID.ToString();
                    InsCommand.CommandText = sql;
                    InsCommand.ExecuteNonQuery();
                }
                catch { }

            }
            catch (SqlException myerror)
            {
                ErrorMsg = myerror.ToString();
                // A SqlException rolls back the shared transaction, which includes the DocNo
                // changes made before the failure. Any work tables created inside it go too.
                SQLTran.Rollback();
            }
        }


        /// <summary>
        /// Stamps this bill's DocNo on every Time, Expense and Journal WIP row that WIPAllocation
        /// links to the journal in the ID member through ADJID. Unlike the recompute methods, it
        /// does not check whether a row is also allocated to other bills.
        /// </summary>
        public void UpdateBillNumberinWIP()
        {
            string sql = "";
            SqlCommand InsCommand = new SqlCommand();
            InsCommand.Connection = this.Connection;
            InsCommand.Transaction = this.SQLTran;
            try
            {
                InsCommand.Parameters.Clear();
                // Only the WIP row types are changed. Bill rows that share the journal are left
                // untouched, even if they appear in WIPAllocation.
                sql = "update wip set DocNo=@DocNo where TranType IN('Time', 'Expense', 'Journal') and id in (select wipid from wipallocation where adjid =@ID)";
                InsCommand.CommandText = sql;
                InsCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                InsCommand.Parameters["@ID"].Value = this.ID;
                InsCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.Char));
                InsCommand.Parameters["@DocNo"].Value = DocNo;
                InsCommand.ExecuteNonQuery();

            }
            catch (SqlException myerror)
            {
                ErrorMsg = myerror.ToString();
                SQLTran.Rollback();
            }
        }


        /// <summary>
        /// Clears DocNo on Time, Expense and Journal WIP rows that currently show the given bill
        /// number. This lets a bill's number be removed from the work it billed.
        /// </summary>
        public void UpdateBillNumber(string strDocNo)
        {
            string sql = "";
            SqlCommand InsCommand = new SqlCommand();
            InsCommand.Connection = this.Connection;
            InsCommand.Transaction = this.SQLTran;
            try
            {
                sql = "Update WIP set DocNo='' Where TranType IN('Time', 'Expense', 'Journal') and DocNo = @DocNo and docno is not null ";
                InsCommand.CommandText = sql;
                InsCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                // The value is trimmed, so a bill number padded with spaces still matches. A null
                // strDocNo throws a NullReferenceException here, which the SqlException handler
                // does not catch.
                InsCommand.Parameters["@DocNo"].Value = strDocNo.Trim();
                // The timeout is raised to 300 seconds because the update scans all WIP rows of
                // the three types by DocNo, with no client or job filter.
                InsCommand.CommandTimeout = 300;
                InsCommand.ExecuteNonQuery();

            }
            catch (SqlException myerror)
            {
                ErrorMsg = myerror.ToString();
                SQLTran.Rollback();
            }
        }

        /// <summary>
        /// Returns true when the journal in the ID member has at least one Write-Off row for the
        /// object's ClientID and JobID. It uses its own connection, like the other checks.
        /// </summary>
        public bool IsWriteOff()
        {
            int lcount = 0;
            string sql = "";
            sql = "SELECT COUNT(ID) AS TCNT FROM WIP WHERE TRANTYPE='Write-Off' ";
            // All three keys must match. Unlike the DocNo methods, a JobID of zero is not treated
            // as "any job" here; it is matched literally.
            sql += "AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND JOURNALID=@JOURNALID";
            SqlConnection MyData = new SqlConnection(this.Connection.ConnectionString);
            if (MyData.State == ConnectionState.Closed)
            {
                MyData.Open();
            }
            SqlCommand objCmd = new SqlCommand(sql, MyData);
            try
            {
                SqlDataReader dr = null;
                objCmd.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objCmd.Parameters["@JOURNALID"].Value = ID;
                objCmd.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objCmd.Parameters["@CLIENTID"].Value = ClientID;
                objCmd.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objCmd.Parameters["@JOBID"].Value = JobID;
                dr = objCmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["TCNT"] == DBNull.Value)
                        lcount = 0;
                    else
                        lcount = int.Parse(dr["TCNT"].ToString());
                }
                dr.Close();
                objCmd.Dispose();
                objCmd = null;
                if (lcount > 0)
                    return true;
                else
                    return false;
            }
            catch (SqlException myerror)
            {
                // On a query error, the method returns false with ErrorMsg set. The finally block
                // still closes the connection.
                ErrorMsg = myerror.ToString();
                objCmd.Dispose();
                return false;
            }
            finally
            {
                MyData.Close();
            }
        }
    }
}
