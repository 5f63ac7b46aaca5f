/*
 * Posts or reverses the balance effects of one bill journal on clients, jobs, and nominal and WIP
 * analysis, with every command bound to the shared Connection and SQLTran. The per-amount methods
 * each wrap a single Functions call on a new command and flip the sign where needed. The
 * parameterless fee and WIP methods read the journal's WIP rows for intID and buffer the totals in
 * a DataTable. Only then do they feed each total to the per-amount methods, because the reader
 * must be closed first. For job fees and all WIP balances, the Update and Reverse methods send
 * Functions opposite signs for the same rows. Reverse methods return early when intID is not
 * positive, and Update methods do not check it.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo{

    public partial class BillPosting
    {
        /// <summary>
        /// Update customer FEES balance
        /// </summary>
        /// <param name="dblAmount">Amount to be subtracted or added to customer balance</param>
        public void UpdateClientFeesBalance(double dblAmount)
        {
            // A zero amount makes no call at all, so no empty balance change is issued. Negative
            // amounts pass through unchanged, so this one method both adds and subtracts.
            if (dblAmount != 0)
            {
                // The command is created with empty text. Here it serves only to carry the
                // connection and transaction into Functions.UpdateClientFeesBalance.
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                // Binding SQLTran is needed because SqlCommand will not run on a connection with a
                // pending local transaction unless its Transaction is set to it. It also keeps
                // this change in the same commit or rollback as the rest of the posting.
                cmdSQL.Transaction = SQLTran;

                // The client is always intClientID rather than a parameter, and the amount keeps
                // the sign it was given.
                Functions.UpdateClientFeesBalance(cmdSQL, intClientID, dblAmount);

                // Nothing is read back from the command, so it is disposed straight after the
                // call.
                cmdSQL.Dispose();
                cmdSQL = null;
            }

        }

        /// <summary>
        /// Update Job FEES balance
        /// </summary>
        /// <param name="JID">Job ID</param>
        /// <param name="dblAmount">Amount to be subtracted or added to Job balance</param>
        public void ReverseJobFeesBalance( int JID, double dblAmount)
        {
            // A zero amount is skipped here, as in the other per-amount helpers.
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // The sign is flipped here, so reversing 150 sends -150 to
                // Functions.UpdateJobFeesBalance. UpdateJobFeesBalance() passes an already negated
                // gross into this method, so the two negations cancel on the posting path.
                Functions.UpdateJobFeesBalance(cmdSQL, JID, -dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }

        /// <summary>
        /// Update Job FEES balance
        /// </summary>
        /// <param name="JID">Job ID</param>
        /// <param name="dblAmount">Amount to be subtracted or added to Job balance</param>
        public void  UpdateJobFeesBalance(int  JID, double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // Unlike ReverseJobFeesBalance, this passes the amount through unchanged, so 150
                // is applied as 150.
                Functions.UpdateJobFeesBalance(cmdSQL, JID, dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }


        /// <summary>
        /// Reverse Client FEES Balance
        /// </summary>
        public void ReverseClientFeesBalance()
        {
            // With intID zero or negative the method does nothing and runs no query.
            if (intID <= 0) return;

            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;
          

            try
            {
                // Totals the gross of the journal's 'Bills Raised' bill rows per parent client,
                // giving one row per parent. For example, rows of 100 and 50 for the same parent
                // come back as a single 150.
                string strSQL = "Select PARENTCLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	WIP Where TranType='Bill' And ";
                strSQL += "TranSubType='Bills Raised' And JournalID = @JournalID GROUP BY PARENTCLIENTID";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                // The journal id is bound as an int parameter rather than joined into the SQL
                // text.
                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblGross = 0;
                int intClient = 0;

                // Results are copied here first because an open reader holds the connection.
                // Without MARS no other command can run on it until the reader is closed, so the
                // balance updates must wait until after reader.Close().
                DataTable tblGross = new DataTable();
                tblGross.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                tblGross.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));
               
                //Read for balances
                while (reader.Read())
                {
                    // Values are parsed from their string form. A NULL column gives an empty
                    // string, which makes int.Parse or double.Parse throw and sends control to the
                    // catch block.
                    intClient = int.Parse(reader["PARENTCLIENTID"].ToString());
                    dblGross = double.Parse(reader["GROSSAMT"].ToString());
                    

                    // The double is added to a Decimal column, and DataTable converts it on add.
                    tblGross.Rows.Add(intClient, dblGross );
                }
                // Closing the reader here frees the connection for the update commands issued in
                // the loop below.
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblGross.Rows )
                {
                    // Each parent client's total goes, with its sign unchanged, to the
                    // two-argument ReverseClientFeesBalance overload, one call per parent client.
                    ReverseClientFeesBalance(int.Parse(dr["CLIENTID"].ToString()), double.Parse(dr["GROSSAMOUNT"].ToString()));
                }

                tblGross.Dispose(); 
                tblGross = null; 

            }
            catch
            {
                // Cleans up the reader and command, then rethrows. The bare throw keeps the
                // original exception and its stack trace.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();              
                cmdSQL = null;
                throw;
            }
        }


        /// <summary>
        /// Reverse Job FEES Balance
        /// </summary>
        public void ReverseJobFeesBalance()
        {
            // With intID zero or negative nothing is read or changed.
            if (intID <= 0) return;

            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {              
                // There is no GROUP BY here, so every matching WIP row becomes its own call. A job
                // with three bill rows is updated three times, each time with that row's gross.
                string strSQL = "Select JOBID, GROSSAMOUNT From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType = 'Bills Raised' And JournalID = @JournalID";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblGross = 0;
                int intjob = 0;

                DataTable tblGross = new DataTable();
                tblGross.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                tblGross.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));

                //Read for balances
                while (reader.Read())
                {
                    // A NULL JOBID or GROSSAMOUNT parses from an empty string and throws into the
                    // catch block.
                    intjob = int.Parse(reader["JOBID"].ToString());
                    dblGross = double.Parse(reader["GROSSAMOUNT"].ToString());

                    tblGross.Rows.Add(intjob, dblGross);
                }
                // The reader is closed before the loop so the helper's commands can use the
                // connection.
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblGross.Rows)
                {
                    // Each row's gross is passed as a positive value, and
                    // ReverseJobFeesBalance(int, double) negates it. A 150 row therefore sends
                    // -150 to Functions.UpdateJobFeesBalance, and rows with zero gross are dropped
                    // by the helper's zero check.
                    ReverseJobFeesBalance(int.Parse(dr["JOBID"].ToString()), double.Parse(dr["GROSSAMOUNT"].ToString()));
                }

                tblGross.Dispose();
            }
            catch
            {
                // Releases the reader and command before rethrowing the original exception.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }


        /// <summary>
        /// Update Client FEES balance 
        /// </summary>
        public void UpdateClientFeesBalance()
        {
            // There is no intID check here, unlike the Reverse methods, so the query runs whatever
            // value intID holds.
            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // Builds the same per-parent-client gross totals as ReverseClientFeesBalance().
                string strSQL = "Select PARENTCLIENTID, SUM(GROSSAMOUNT) AS GROSSAMT From	WIP Where TranType='Bill' And ";
                strSQL += "TranSubType='Bills Raised' And JournalID = @JournalID GROUP BY PARENTCLIENTID";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblGross = 0;
                int intClient = 0;

                DataTable tblGross = new DataTable();
                tblGross.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                tblGross.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));

                //Read for balances
                while (reader.Read())
                {
                    intClient = int.Parse(reader["PARENTCLIENTID"].ToString());
                    dblGross = double.Parse(reader["GROSSAMT"].ToString());

                    tblGross.Rows.Add(intClient, dblGross);
                }
                // Closing the reader first lets the calls in the loop run commands on the same
                // connection.
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblGross.Rows)
                {
                    
                    // Posting reuses the reversal overload with the total negated, so a parent
                    // total of 150 is passed as -150. That sign is the only difference from
                    // ReverseClientFeesBalance().
                    ReverseClientFeesBalance( int.Parse(dr["CLIENTID"].ToString()), -double.Parse(dr["GROSSAMOUNT"].ToString()));
                }

                tblGross.Dispose(); 

            }
            catch
            {
                // Cleans up the reader and command before rethrowing.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }

        /// <summary>
        /// Update Job FEES Balance
        /// </summary>
        public void UpdateJobFeesBalance()
        {
            // Runs without an intID guard, like UpdateClientFeesBalance().
            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // IN('Bills Raised') holds a single value, so it selects the same rows as the
                // equality test in ReverseJobFeesBalance().
                string strSQL = "Select JOBID, GROSSAMOUNT From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType IN('Bills Raised') And JournalID = @JournalID";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblGross = 0;
                int intjob = 0;

                DataTable tblGross = new DataTable();
                tblGross.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                tblGross.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Decimal"));

                //Read for balances
                while (reader.Read())
                {
                    intjob = int.Parse(reader["JOBID"].ToString());
                    dblGross = double.Parse(reader["GROSSAMOUNT"].ToString());

                    tblGross.Rows.Add(intjob, dblGross );
                }
                // The reader is closed before any per-job update is issued on the connection.
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblGross.Rows)
                {
                    // The gross is negated here and negated again inside
                    // ReverseJobFeesBalance(int, double). A 150 row becomes -150, then +150
                    // reaches Functions.UpdateJobFeesBalance, the opposite of the reversal path.
                    ReverseJobFeesBalance(int.Parse(dr["JOBID"].ToString()), -double.Parse(dr["GROSSAMOUNT"].ToString()));
                }

                tblGross.Dispose(); 
            }
            catch
            {
                // Cleans up the reader and command before rethrowing.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }


        /// <summary>
        /// Update Client WIP balance
        /// </summary>
        /// <param name="intclient">Customer ID</param>
        /// <param name="dblAmount">Amount</param>
        public void ReverseClientWIPBalance( int intclient, double dblAmount)
        {
            // There is no sign change here. The amount goes to Functions.UpdateClientWIPBalance
            // exactly as given, for the client passed in rather than intClientID.
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // The parameterless WIP methods choose the sign before calling this method, so it
                // must not negate.
                Functions.UpdateClientWIPBalance(cmdSQL, intclient, dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }


        /// <summary>
        /// Update Client WIP balance
        /// </summary>
        /// <param name="dblAmount">Amount</param>
        public void UpdateClientWIPBalance(double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // This uses intClientID and negates the amount, so 80 reaches
                // Functions.UpdateClientWIPBalance as -80.
                Functions.UpdateClientWIPBalance(cmdSQL, intClientID, -dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }

        /// <summary>
        /// Update Job WIP balance
        /// </summary>
        /// <param name="JID">JOB ID</param>
        /// <param name="dblAmount">Amount</param>
        public void ReverseJobWIPBalance( int JID, double dblAmount)
        {
            // A zero net total is skipped, so a subtype whose rows sum to zero changes nothing.
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // The amount is passed with its sign unchanged, because the parameterless job WIP
                // methods decide the sign before calling.
                Functions.UpdateJobWIPBalance(cmdSQL, JID, dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }

        /// <summary>
        /// Update Job WIP balance
        /// </summary>
        /// <param name="JID">JOB ID</param>
        /// <param name="dblAmount">Amount</param>
        public void UpdateJobWIPBalance(int  JID, double dblAmount)
        {
            if (dblAmount != 0)
            {
                SqlCommand cmdSQL = new SqlCommand("", Connection);

                cmdSQL.Transaction = SQLTran;

                // The amount is negated, so 80 reaches Functions.UpdateJobWIPBalance as -80. The
                // parameterless WIP methods call ReverseJobWIPBalance(int, double) instead and set
                // the sign themselves.
                Functions.UpdateJobWIPBalance(cmdSQL, JID, -dblAmount);

                cmdSQL.Dispose();
                cmdSQL = null;
            }
        }


        /// <summary>
        /// Reverse Client WIP Balance
        /// </summary>
        public void ReverseClientWIPBalance()
        {
            // With intID zero or negative no WIP is read or reversed.
            if (intID <= 0) return;

            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // Groups by client and subtype, so each client can produce up to two rows: one for
                // 'WIP Billed' and one for 'Accrued WIP', each with its summed net amount.
                string strSQL = "Select CLIENTID, TRANSUBTYPE, SUM(NETAMOUNT) AS TOTALLOC From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType IN('WIP Billed', 'Accrued WIP') And JOURNALID = @JournalID GROUP BY CLIENTID, TRANSUBTYPE";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblNet = 0;
                int intClient = 0;

                DataTable tblWIP = new DataTable();
                tblWIP.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                tblWIP.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));
               

                //Read for balances
                while (reader.Read())
                {
                    intClient = int.Parse(reader["CLIENTID"].ToString());
                    dblNet = double.Parse(reader["TOTALLOC"].ToString());
                    // 'WIP Billed' totals are made negative while 'Accrued WIP' keeps its sign, so
                    // the two kinds move the balance in opposite directions.
                    if (reader["TRANSUBTYPE"].ToString() == "WIP Billed") dblNet = 0 - dblNet;                
                    tblWIP.Rows.Add(intClient, dblNet );
                }
                // The reader must be closed before the per-client calls can use the connection.
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblWIP.Rows )
                {
                    // Negating again gives the reversal direction. A 'WIP Billed' total of 200 is
                    // stored as -200 and sent as +200, while an 'Accrued WIP' total of 50 is sent
                    // as -50. Two rows for the same client make two separate calls.
                    ReverseClientWIPBalance(int.Parse(dr["CLIENTID"].ToString()), -double.Parse(dr["NETAMOUNT"].ToString()));
                }
            }
            catch
            {
                // Cleans up the reader and command before rethrowing.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }

        /// <summary>
        /// Reverse Job WIP Balance
        /// </summary>
        public void ReverseJobWIPBalance()
        {
            // With intID zero or negative nothing is read or reversed.
            if (intID <= 0) return;

            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // Same query as the client WIP reversal, but grouped by job, so each job can yield
                // one row per subtype.
                string strSQL = "Select JOBID, TRANSUBTYPE, SUM(NETAMOUNT) AS TOTALLOC From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType IN('WIP Billed', 'Accrued WIP') And JournalID = @JournalID GROUP BY JOBID, TRANSUBTYPE";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblNet = 0;
                int intjob = 0;

                DataTable tblWIP = new DataTable();
                tblWIP.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                tblWIP.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));


                //Read for balances
                while (reader.Read())
                {
                    intjob = int.Parse(reader["JOBID"].ToString());
                    dblNet = double.Parse(reader["TOTALLOC"].ToString());
                    // Only 'WIP Billed' totals are negated; 'Accrued WIP' keeps its sign.
                    if (reader["TRANSUBTYPE"].ToString() == "WIP Billed") dblNet = 0 - dblNet;
                    tblWIP.Rows.Add(intjob, dblNet );
                }
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblWIP.Rows)
                {
                    // Uses the same signs as the client reversal: 'WIP Billed' 200 reaches
                    // Functions.UpdateJobWIPBalance as +200, and 'Accrued WIP' 50 arrives as -50.
                    ReverseJobWIPBalance(int.Parse(dr["JOBID"].ToString()), -double.Parse(dr["NETAMOUNT"].ToString()));
                }

                tblWIP.Dispose(); 

            }
            catch
            {
                // Cleans up the reader and command before rethrowing.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }

        /// <summary>
        /// Update Client WIP Balance
        /// </summary>
        public void UpdateClientWIPBalance()
        {
            // There is no intID guard here, matching the other Update methods.
            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // Reads the same per-client, per-subtype net totals as ReverseClientWIPBalance().
                string strSQL = "Select CLIENTID, TRANSUBTYPE, SUM(NETAMOUNT) AS TOTALLOC From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType IN('WIP Billed', 'Accrued WIP') And JOURNALID = @JournalID GROUP BY CLIENTID, TRANSUBTYPE";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblNet = 0;
                int intClient = 0;

                DataTable tblWIP = new DataTable();
                tblWIP.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                tblWIP.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));

                //Read for balances
                while (reader.Read())
                {
                    intClient = int.Parse(reader["CLIENTID"].ToString());
                    dblNet = double.Parse(reader["TOTALLOC"].ToString());
                    // The same sign rule is applied as in the reversal, so only the call below
                    // differs.
                    if (reader["TRANSUBTYPE"].ToString() == "WIP Billed") dblNet = 0 - dblNet;
                    tblWIP.Rows.Add(intClient, dblNet);
                }
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblWIP.Rows)
                {
                    // This is the posting direction, so the stored value is passed as is. 'WIP
                    // Billed' 200 goes as -200 and 'Accrued WIP' 50 as +50, the exact negation of
                    // ReverseClientWIPBalance().
                    ReverseClientWIPBalance(int.Parse(dr["CLIENTID"].ToString()), double.Parse(dr["NETAMOUNT"].ToString()));
                }
            }
            catch
            {
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }

        /// <summary>
        /// Update Job WIP Balance
        /// </summary>
        public void UpdateJobWIPBalance()
        {
            // There is no intID guard here, as in the other Update methods.
            SqlCommand cmdSQL = null;
            SqlDataReader reader = null;


            try
            {
                // Reads per-job, per-subtype net totals, the same rows as ReverseJobWIPBalance().
                string strSQL = "Select JOBID, TRANSUBTYPE, SUM(NETAMOUNT) AS TOTALLOC From WIP Where TranType='Bill' And ";
                strSQL += "TranSubType IN('WIP Billed', 'Accrued WIP') And JournalID = @JournalID GROUP BY JOBID, TRANSUBTYPE";

                cmdSQL = new SqlCommand(strSQL, Connection);
                cmdSQL.Transaction = SQLTran;

                cmdSQL.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmdSQL.Parameters["@JournalID"].Value = intID;

                reader = cmdSQL.ExecuteReader();

                double dblNet = 0;
                int intjob = 0;

                DataTable tblWIP = new DataTable();
                tblWIP.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                tblWIP.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));

                //Read for balances
                while (reader.Read())
                {
                    intjob = int.Parse(reader["JOBID"].ToString());
                    dblNet = double.Parse(reader["TOTALLOC"].ToString());
                    if (reader["TRANSUBTYPE"].ToString() == "WIP Billed") dblNet = 0 - dblNet;
                    tblWIP.Rows.Add(intjob, dblNet );
                }
                reader.Close();
                cmdSQL.Dispose();
                cmdSQL = null;

                foreach (DataRow dr in tblWIP.Rows )
                {
                    // The stored value is passed unchanged, so 'WIP Billed' 200 reaches
                    // Functions.UpdateJobWIPBalance as -200 and 'Accrued WIP' 50 as +50, the
                    // negation of the reversal.
                    ReverseJobWIPBalance(int.Parse(dr["JOBID"].ToString()), double.Parse(dr["NETAMOUNT"].ToString()));
                }
                tblWIP.Dispose();
            }
            catch
            {
                // Cleans up the reader and command before rethrowing.
                if (reader != null) reader.Close();
                if (cmdSQL != null) cmdSQL.Dispose();
                cmdSQL = null;
                throw;
            }
        }

      
        /// <summary>
        /// Update Nominal Analysis Balance for the Nominals, Department and Project
        /// </summary>
       
        public void ReverseNomAnalBal()
        {
            // Unlike the fee and WIP reversals, this runs no intID check and no query of its own.
            SqlCommand cmdSQL = new SqlCommand("", Connection);

            cmdSQL.Transaction = SQLTran;

            // Passes ID, the fixed type 'Sales Invoice' and true to
            // Functions.UpdateNomAnalBalance. UpdateNomAnalBal differs only in passing false.
            Functions.UpdateNomAnalBalance(cmdSQL, ID, "Sales Invoice", true);

            cmdSQL.Dispose();
            cmdSQL = null;
        }

        /// <summary>
        /// Update Nominal Analysis Balance for the Nominals, Department and Project
        /// </summary>
        public void UpdateNomAnalBal()
        {
            SqlCommand cmdSQL = new SqlCommand("", Connection);

            cmdSQL.Transaction = SQLTran;

            // This is identical to ReverseNomAnalBal except that the final flag is false.
            Functions.UpdateNomAnalBalance(cmdSQL, ID, "Sales Invoice", false);

            cmdSQL.Dispose();
            cmdSQL = null;
        }


        /// <summary>
        /// Update WIP Analysis Balance for the Nominals, Department and Project
        /// </summary>
       
        public void ReverseWIPAnalBal()
        {
            // The command is bound to SQLTran so this analysis change commits or rolls back with
            // the balance updates.
            SqlCommand cmdSQL = new SqlCommand("", Connection);

            cmdSQL.Transaction = SQLTran;

            // Passes ID with type 'Bill' and true. These analysis methods use ID, whereas the WIP
            // queries above bind intID.
            Functions.UpdateWIPBalance(cmdSQL, ID, "Bill", true);
            
            cmdSQL.Dispose();
            cmdSQL = null;
        }

        /// <summary>
        /// Update WIP Analysis Balance for the Nominals, Department and Project
        /// </summary>
        public void UpdateWIPAnalBal()
        {
            SqlCommand cmdSQL = new SqlCommand("", Connection);

            cmdSQL.Transaction = SQLTran;

            // This is identical to ReverseWIPAnalBal except that the final flag is false.
            Functions.UpdateWIPBalance(cmdSQL, ID, "Bill", false);

            cmdSQL.Dispose();
            cmdSQL = null;
        }


    }
}
