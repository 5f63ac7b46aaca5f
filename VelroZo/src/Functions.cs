/*
 * Posts amounts into running balance columns kept on client, job, WIP analysis, nominal analysis,
 * supplier and WIP rows, and hands out batch numbers, transaction numbers, counter values and
 * period numbers. Nearly every method takes a SqlCommand owned by the caller, so its connection
 * and any transaction on it come from outside; the method overwrites CommandText and in most cases
 * clears Parameters first. Methods that read before writing copy the rows into a DataTable and
 * close the reader before the next execute on the same command. A Reverse flag subtracts what the
 * matching forward call adds, so a posting and its reversal over unchanged source rows cancel out.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;

namespace VelroZo
{
    /// <summary>
    /// A class for various static methods relating to getting and posting data
    /// </summary>
    public class Functions
    {
        /// <summary>
        /// A constructor
        /// </summary>
        public Functions()
        {
        }

        /// <summary>
        /// Function to update a client balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="ClientID"></param>
        /// <param name="Amount"></param>
        public static void UpdateClientWIPBalance(SqlCommand objCommand, int ClientID, double Amount)
        {
            // A ClientID of zero or less is treated as no client: the method returns before
            // touching the command, so its text and parameters remain as the previous statement
            // left them.
            if (ClientID <= 0) return;
            // The command is shared with the caller and reused from call to call, so parameters
            // left by the previous statement are dropped before this statement's own are added.
            objCommand.Parameters.Clear();
            // The amount is added to the stored value, so callers pass a negative Amount to lower
            // it; a balance of 500 with Amount -120 becomes 380. An ID with no CLIENT row updates
            // nothing and raises no error.
            string sqlQuery = "UPDATE CLIENT SET WIPBalance = WIPBalance + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @ClientID ";
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
            objCommand.Parameters["@ClientID"].Value = ClientID;
            // SqlDbType.Float is the SQL Server 8-byte float, matching the C# double that Amount
            // carries.
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a client balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        public static void UpdateClientWIPBalance(SqlCommand objCommand, int WIPID, bool Reverse)
        {
            // Takes the amount from an existing WIP row rather than from the caller, so only the
            // WIP ID and a direction are needed.
            objCommand.Parameters.Clear();

            string strSQLString;
            // Reverse subtracts the row's NetAmount and the default adds it, so calling once each
            // way with the same unchanged WIP row leaves the client balance where it started.
            if (Reverse)
            {
                strSQLString = "UPDATE CLIENT SET CLIENT.WIPBalance = C.WIPBalance - W.NetAmount ";
            }
            else
            {
                strSQLString = "UPDATE CLIENT SET CLIENT.WIPBalance = C.WIPBalance + W.NetAmount ";
            }
        
            // The comma join ties the WIP row with ID @ID to its owning client through W.ClientID,
            // so only that client is changed. Example: NetAmount 100 against a balance of 500
            // gives 600 forward and 400 reversed. A WIP ID with no row, or whose ClientID matches
            // no client, changes nothing.
            strSQLString = strSQLString + "FROM CLIENT C, WIP W WHERE W.ClientID = C.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a client balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        /// <param name="GrossOnly"></param>
        public static void UpdateClientWIPBalance(SqlCommand objCommand, int WIPID, bool Reverse, bool GrossOnly)
        {
            // Same shape as the WIPID and Reverse overload, but the amount posted is W.GrossAmount
            // instead of W.NetAmount.
            objCommand.Parameters.Clear();
            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE CLIENT SET CLIENT.WIPBalance = C.WIPBalance - W.GrossAmount ";
            }
            else
            {
                strSQLString = "UPDATE CLIENT SET CLIENT.WIPBalance = C.WIPBalance + W.GrossAmount ";
            }

            // Joined exactly as in the NetAmount overload: the client is found through W.ClientID
            // of the WIP row whose ID is @ID.
            strSQLString = strSQLString + "FROM CLIENT C, WIP W WHERE W.ClientID = C.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a client balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="Reverse">True for reverse transaction</param>
        /// <param name="LinkOutlayRefID">ID used to identify correct wip records</param>
        public static void UpdateClientWIPBalance(SqlCommand objCommand, bool Reverse, int LinkOutlayRefID)
        {
            // Works in two phases: the grouped WIP totals for one LinkedOutlayRefID are read into
            // a DataTable and the reader closed, then one UPDATE per client runs on the same
            // command.
            string strSQLString;

            SqlDataReader objDataReader = null;
            DataTable objDataTable = null;

            // Summing per ClientID collapses every WIP row sharing the reference into one figure
            // per client. Example: rows of 30 and 20 for client 7 and 15 for client 9 give two
            // updates, +50 on client 7 and +15 on client 9.
            strSQLString = "SELECT ClientID, Sum(NetAmount) Amount FROM WIP ";
            strSQLString = strSQLString + "WHERE LinkedOutlayRefID = @LinkedOutlayRefID ";
            strSQLString = strSQLString + "Group By ClientID ";

            objCommand.Parameters.Clear();       
            objCommand.CommandText = strSQLString;
			objCommand.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
			objCommand.Parameters["@LinkedOutlayRefID"].Value= LinkOutlayRefID;

            // The reader keeps the command's connection busy until it is closed, and the updates
            // below run on that same command, which is why the rows are copied out first.
            objDataReader = objCommand.ExecuteReader();
            objDataTable = new DataTable();
            
            // Create tables
            objDataTable.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
            // The amount column is typed Decimal while the loop adds double values; the DataTable
            // converts them on insert and the update loop reads them back as double.
            objDataTable.Columns.Add("Amount", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // Convert.ToInt32 throws on DBNull, so a group whose ClientID is NULL stops the
                // method here, before any client balance has been updated.
                objDataTable.Rows.Add(new object[] { Convert.ToInt32(objDataReader["ClientID"]),
                    Convert.ToDouble(objDataReader["Amount"])});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the credit transaction
            if (objDataTable.Rows.Count > 0)
            {
                // Only entered when at least one group came back; with no WIP rows for the
                // reference the method changes no balance.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE CLIENT SET WIPBalance = WIPBalance - @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE CLIENT SET WIPBalance = WIPBalance + @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }

                // The two parameters are created once outside the loop and only their values
                // change per client, so the statement text and parameter set stay fixed across
                // iterations.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {

                    // Add parameters
                    objCommand.Parameters["@ID"].Value = Convert.ToInt32(objDataTable.Rows[i]["ClientID"]);
                    objCommand.Parameters["@Amount"].Value = Convert.ToDouble(objDataTable.Rows[i]["Amount"]);

                    // Execute the command
                    objCommand.ExecuteNonQuery();
                }
            }

            // Clear up
            objDataTable.Dispose();

            // The DataTable is disposed before returning; the command itself stays with the caller
            // and still holds the last UPDATE and its parameters.
            return;
        }

        /// <summary>
        /// Function to update a client fees balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="ClientID"></param>
        /// <param name="Amount"></param>
        public static void UpdateClientFeesBalance(SqlCommand objCommand, int ClientID, double Amount)
        {
            // Mirrors the client WIP version on FeesBalance: a ClientID of zero or less returns
            // with no statement run, and a negative Amount lowers the balance.
            if (ClientID <= 0) return;
            objCommand.Parameters.Clear();
            string sqlQuery = "UPDATE CLIENT SET FeesBalance = FeesBalance + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @ClientID ";
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
            objCommand.Parameters["@ClientID"].Value = ClientID;
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a job balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="JobID"></param>
        /// <param name="Amount"></param>
        public static void UpdateJobWIPBalance(SqlCommand objCommand, int JobID, double Amount)
        {
            // A JobID of zero or less means no job and returns early, leaving the command
            // untouched; otherwise Amount is added to JOB.WIPBalance, for instance 250 plus -50
            // giving 200.
            if (JobID <= 0) return;
            objCommand.Parameters.Clear();
            string sqlQuery = "UPDATE JOB SET WIPBalance = WIPBalance + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @JobID ";
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
            objCommand.Parameters["@JobID"].Value = JobID;
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a job balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        public static void UpdateJobWIPBalance(SqlCommand objCommand, int WIPID, bool Reverse)
        {
            // Job counterpart of the client WIP-row overload: the amount comes from the WIP row
            // identified by WIPID, not from the caller.
            objCommand.Parameters.Clear();

            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE JOB SET JOB.WIPBalance = J.WIPBalance - W.NetAmount ";
            }
            else
            {
                strSQLString = "UPDATE JOB SET JOB.WIPBalance = J.WIPBalance + W.NetAmount ";
            }

            // The WIP row reaches its job through W.JOBID; a WIP row with no job, or a JOBID with
            // no JOB row, matches nothing and leaves every balance unchanged.
            strSQLString = strSQLString + "FROM JOB J, WIP W WHERE W.JOBID = J.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a job balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        /// <param name="GrossOnly"></param>
        public static void UpdateJobWIPBalance(SqlCommand objCommand, int WIPID, bool Reverse, bool GrossOnly)
        {
            // As the WIPID and Reverse job overload, but posting W.GrossAmount rather than
            // W.NetAmount.
            objCommand.Parameters.Clear();
            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE JOB SET JOB.WIPBalance = J.WIPBalance - W.GrossAmount ";
            }
            else
            {
                strSQLString = "UPDATE JOB SET JOB.WIPBalance = J.WIPBalance + W.GrossAmount ";
            }

            strSQLString = strSQLString + "FROM JOB J, WIP W WHERE W.JOBID = J.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a job balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="Reverse">True for reverse transaction</param>
        /// <param name="LinkedOutlayRefID">ID used to identify correct wip records</param>
        public static void UpdateJobWIPBalance(SqlCommand objCommand, bool Reverse, int LinkedOutlayRefID)
        {
            // Job version of the linked-outlay posting: totals NetAmount per JobID over every WIP
            // row carrying the reference, then applies one UPDATE per job once the reader is
            // closed.
            string strSQLString;

            SqlDataReader objDataReader = null;
            DataTable objDataTable = null;

            // Grouping by JobID means WIP rows for the same job are posted as one sum, e.g. 12.5
            // and 7.5 become a single +20.
            strSQLString = "SELECT JobID, Sum(NetAmount) Amount FROM WIP ";
            strSQLString = strSQLString + "WHERE LinkedOutlayRefID = @LinkedOutlayRefID ";
            strSQLString = strSQLString + "Group By JobID ";

            objCommand.Parameters.Clear();
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
            objCommand.Parameters["@LinkedOutlayRefID"].Value = LinkedOutlayRefID;

            // Rows are copied into the DataTable first because the same command and connection are
            // reused for the updates, which cannot start while this reader is open.
            objDataReader = objCommand.ExecuteReader();
            objDataTable = new DataTable();

            // Create tables
            objDataTable.Columns.Add("JobID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("Amount", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // A NULL JobID group, from WIP rows without a job, makes Convert.ToInt32 throw
                // here, before any job balance is touched.
                objDataTable.Rows.Add(new object[] { Convert.ToInt32(objDataReader["JobID"]),
                    Convert.ToDouble(objDataReader["Amount"])});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the credit transaction
            if (objDataTable.Rows.Count > 0)
            {
                // Skipped entirely when the reference matched no WIP rows.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE JOB SET WIPBalance = WIPBalance - @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE JOB SET WIPBalance = WIPBalance + @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }

                // Parameter objects are built once; the loop below only swaps the ID and Amount
                // values and re-executes.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {

                    // Add parameters
                    objCommand.Parameters["@ID"].Value = Convert.ToInt32(objDataTable.Rows[i]["JobID"]);
                    objCommand.Parameters["@Amount"].Value = Convert.ToDouble(objDataTable.Rows[i]["Amount"]);

                    // Execute the command
                    objCommand.ExecuteNonQuery();
                }
            }

            // Clear up
            objDataTable.Dispose();

            return;
        }

        /// <summary>
        /// Function to update a job fees balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="JobID"></param>
        /// <param name="Amount"></param>
        public static void UpdateJobFeesBalance(SqlCommand objCommand, int JobID, double Amount)
        {
            // Same rules as the job WIP version: a non-positive JobID returns early, and Amount is
            // added to FeesBalance.
            if (JobID <= 0) return;
            objCommand.Parameters.Clear();
            string sqlQuery = "UPDATE JOB SET FeesBalance = FeesBalance + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @JobID ";
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
            objCommand.Parameters["@JobID"].Value = JobID;
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update debtor wip analysis balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        public static void UpdateWIPAnalBalance(SqlCommand objCommand, int WIPID, bool Reverse)
        {
            // Runs two separate statements for one WIP row: the analysis row named by W.WIPDrID
            // receives NetAmount on Debit, and the row named by W.WIPCrID receives it on Credit.
            objCommand.Parameters.Clear();

            string strSQLString;
            if (Reverse)
            {
                // With Reverse set both statements subtract instead, so a forward call followed by
                // a reversed one on the same unchanged WIP row restores both analysis rows.
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Debit = WA.Debit - W.NetAmount ";
            }
            else
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Debit = WA.Debit + W.NetAmount ";
            }

            // The debit-side join uses W.WIPDrID; if it names no WIPANALYSIS row this statement
            // changes nothing, but the credit statement below still runs.
            strSQLString = strSQLString + "FROM WIPANALYSIS WA, WIP W WHERE W.WIPDrID = WA.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
	        objCommand.Parameters["@ID"].Value= WIPID;
            objCommand.ExecuteNonQuery();

            // Parameters are cleared and @ID added again because the second statement is new
            // CommandText on the same command; the value is the same WIPID.
            objCommand.Parameters.Clear();
            if (Reverse)
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Credit = WA.Credit - W.NetAmount ";
            }
            else
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Credit = WA.Credit + W.NetAmount ";
            }

            // If WIPDrID and WIPCrID name the same analysis row, that row gets NetAmount on both
            // Debit and Credit. Example: NetAmount 60, debit row 4, credit row 9 raises Debit of
            // row 4 by 60 and Credit of row 9 by 60.
            strSQLString = strSQLString + "FROM WIPANALYSIS WA, WIP W WHERE W.WIPCrID = WA.ID AND W.ID = @ID";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update debtor WIPAnalysis balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Reverse"></param>
        /// <param name="GrossOnly"></param>
        public static void UpdateWIPAnalBalance(SqlCommand objCommand, int WIPID, bool Reverse, bool GrossOnly)
        {
            // Gross counterpart of the two-statement WIP analysis update: W.GrossAmount is applied
            // to the debit row via WIPDrID and to the credit row via WIPCrID.
            objCommand.Parameters.Clear();
            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Debit = WA.Debit - W.GrossAmount ";
            }
            else
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Debit = WA.Debit + W.GrossAmount ";
            }

            strSQLString = strSQLString + "FROM WIPANALYSIS WA, WIP W WHERE W.WIPDrID = WA.ID AND W.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();

            objCommand.Parameters.Clear();
            if (Reverse)
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Credit = WA.Credit - W.GrossAmount ";
            }
            else
            {
                strSQLString = "UPDATE WIPANALYSIS SET WIPANALYSIS.Credit = WA.Credit + W.GrossAmount ";
            }

            // Credit side of the gross posting, joined on W.WIPCrID.
            strSQLString = strSQLString + "FROM WIPANALYSIS WA, WIP W WHERE W.WIPCrID = WA.ID AND W.ID = @ID";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update a debtor balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="Reverse">True for reverse transaction</param>
        /// <param name="LinkedOutlayRefID">ID used to identify correct wip records</param>
        public static void UpdateWIPAnalBalance(SqlCommand objCommand, bool Reverse, int LinkedOutlayRefID)
        {
            // Two grouped passes over the WIP rows of one LinkedOutlayRefID: first summed per
            // WIPDrID and added to Debit, then summed per WIPCrID and added to Credit, reusing one
            // DataTable between them.
            string strSQLString;

            DataTable objDataTable = null;
            SqlDataReader objDataReader = null;

            // Clear
            objCommand.Parameters.Clear();

            // Debit
            strSQLString = "SELECT WIPDrID, Sum(NetAmount) Amount FROM WIP ";
            // Rows are grouped by their debit analysis ID so each WIPANALYSIS row gets one update
            // for the whole reference.
            strSQLString = strSQLString + "WHERE LinkedOutlayRefID = @LinkedOutlayRefID ";
            strSQLString = strSQLString + "Group By WIPDrID ";

            objCommand.Parameters.Clear();
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
            objCommand.Parameters["@LinkedOutlayRefID"].Value = LinkedOutlayRefID;

            // The reader must be drained and closed before the update loop, since the same command
            // and connection run those updates.
            objDataReader = objCommand.ExecuteReader();
            objDataTable = new DataTable();

            // Create tables
            objDataTable.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
            // The first column is named WIPID but holds WIPDrID values in this pass and WIPCrID
            // values in the credit pass.
            objDataTable.Columns.Add("Amount", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // Each group becomes one row of analysis ID and summed amount. Example: rows of 40
                // and 25 both debiting analysis 3 become one row (3, 65).
                objDataTable.Rows.Add(new object[] { Convert.ToInt32(objDataReader["WIPDrID"]),
                    Convert.ToDouble(objDataReader["Amount"])});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the Debit transaction
            if (objDataTable.Rows.Count > 0)
            {
                // Debit updates run only when the first query returned groups; the credit pass
                // below runs either way.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE WIPANALYSIS SET Debit = Debit - @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE WIPANALYSIS SET Debit = Debit + @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {

                    // Add parameters
                    objCommand.Parameters["@ID"].Value = Convert.ToInt32(objDataTable.Rows[i]["WIPID"]);
                    objCommand.Parameters["@Amount"].Value = Convert.ToDouble(objDataTable.Rows[i]["Amount"]);

                    // Execute the command
                    objCommand.ExecuteNonQuery();
                }
            }

            // Credit
            strSQLString = "SELECT WIPCrID, Sum(NetAmount) Amount FROM WIP ";
            // The credit pass re-reads the same WIP rows grouped by WIPCrID, so each NetAmount
            // reaches Debit of its debit row and Credit of its credit row.
            strSQLString = strSQLString + "WHERE LinkedOutlayRefID = @LinkedOutlayRefID ";
            strSQLString = strSQLString + "Group By WIPCrID ";

            objCommand.Parameters.Clear();
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
            objCommand.Parameters["@LinkedOutlayRefID"].Value = LinkedOutlayRefID;

            objDataReader = objCommand.ExecuteReader();
            // The debit groups are removed so the already defined columns can hold the credit
            // groups; without this the credit updates would also apply the debit groups.
            objDataTable.Rows.Clear();

            // Add to the tables
            while (objDataReader.Read())
            {
                objDataTable.Rows.Add(new object[] { Convert.ToInt32(objDataReader["WIPCrID"]),
                    Convert.ToDouble(objDataReader["Amount"])});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the Credit transaction
            if (objDataTable.Rows.Count > 0)
            {
                // Credit updates mirror the debit ones, subtracting on Reverse so the reversal
                // cancels the original posting for unchanged WIP rows.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE WIPANALYSIS SET Credit = Credit - @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE WIPANALYSIS SET Credit = Credit + @Amount ";
                    strSQLString = strSQLString + "WHERE ID = @ID ";
                }

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {

                    // Add parameters
                    objCommand.Parameters["@ID"].Value = Convert.ToInt32(objDataTable.Rows[i]["WIPID"]);
                    objCommand.Parameters["@Amount"].Value = Convert.ToDouble(objDataTable.Rows[i]["Amount"]);

                    // Execute the command
                    objCommand.ExecuteNonQuery();
                }
            }
            // Clear up
            objDataTable.Dispose();
            return;
        }

        /// <summary>
        /// Adds both amounts in one statement to the given analysis row; pass 0 for a side that
        /// should stay as it is, or negative values to lower it. Example: Credit 100 with
        /// CreditAmount 20 and DebitAmount 0 becomes 120, Debit unchanged.
        /// </summary>
        public static void UpdateWIPAnalBalance(SqlCommand objCommand, int WIPAnalID, double CreditAmount, double DebitAmount)
        {
            objCommand.Parameters.Clear();
            string strSQLString = "UPDATE WIPAnalysis SET Credit = Credit + @CreditAmount, ";
            strSQLString = strSQLString + "Debit = Debit + @DebitAmount WHERE ID = @ID ";
            objCommand.CommandText = strSQLString;
			objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPAnalID;
			objCommand.Parameters.Add(new SqlParameter("@CreditAmount", SqlDbType.Float));
            objCommand.Parameters["@CreditAmount"].Value = CreditAmount;
			objCommand.Parameters.Add(new SqlParameter("@DebitAmount", SqlDbType.Float));
			objCommand.Parameters["@DebitAmount"].Value= DebitAmount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Update WIP analysis balances
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="ID"></param>
        /// <param name="strTranType"></param>
        /// <param name="Reverse"></param>
        public static bool UpdateWIPBalance(SqlCommand objCommand, int ID, string strTranType, bool Reverse)
        {
            // Returns true when each selected WIP row was posted, false as soon as one row fails;
            // rows posted before the failure are not undone here.
            string strSQLString;

            // Get details of transactions for this tranid
            strSQLString = "";
            objCommand.Parameters.Clear();
            // Selects the WIP rows that carry this JOURNALID and TRANTYPE; each row names a debit
            // analysis, a credit analysis and one NETAMOUNT used for both.
            strSQLString = "SELECT WIPDRID, WIPCRID, NETAMOUNT, TRANSUBTYPE FROM WIP " +
            "WHERE TRANTYPE = @TRANTYPE AND JOURNALID=@ID";            

            objCommand.CommandText = strSQLString;
            SqlDataReader objDataReader = null;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", 
                SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = strTranType;
            objCommand.Parameters.Add(new SqlParameter("@ID",
                SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = ID;
            // The reader is buffered into a DataTable and closed before any update, because the
            // updates reuse this command.
            objDataReader = objCommand.ExecuteReader();

            DataTable objDataTable = new DataTable();

            // Create tables
            objDataTable.Columns.Add("WIPDRID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("WIPCRID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("NETAMOUNT", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // Values pass through ToString and Parse, so a NULL in any of the three columns
                // becomes an empty string and throws FormatException here, outside the per-row try
                // below, before any analysis row is changed.
                objDataTable.Rows.Add(new object[] { Int32.Parse(objDataReader["WIPDRID"].ToString()),
                                                     Int32.Parse(objDataReader["WIPCRID"].ToString()),
                                                     double.Parse(objDataReader["NETAMOUNT"].ToString())});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the transactions
            int wipDrID;
            int wipCrID;
            double drAmount;
            double crAmount;

            // With no matching WIP rows nothing is updated and the method still returns true.
            if (objDataTable.Rows.Count > 0)
            {
                strSQLString = "";
                if (Reverse)
                {
                    // One statement serves both sides; each execution fills one of @CREDIT and
                    // @DEBIT and sets the other to 0 so only one column moves.
                    strSQLString = "UPDATE WIPANALYSIS SET CREDIT = CREDIT - @CREDIT, ";
                    strSQLString = strSQLString + "DEBIT = DEBIT - @DEBIT WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
                    strSQLString = strSQLString + "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";
                }

                // The three parameters are declared once and only their values change for each row
                // and side.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {
	                try
	                {
		                wipDrID = Int32.Parse(objDataTable.Rows[i]["WIPDRID"].ToString());
                        wipCrID = Int32.Parse(objDataTable.Rows[i]["WIPCRID"].ToString());
                        drAmount = double.Parse(objDataTable.Rows[i]["NETAMOUNT"].ToString());
		                // Debit and credit amounts are parsed from the same NETAMOUNT column, so
		                // the value posted to the debit row always equals the value posted to the
		                // credit row.
		                crAmount = double.Parse(objDataTable.Rows[i]["NETAMOUNT"].ToString());
		                // Add parameters
                        if(wipDrID > 0){
		                    // An ID of zero or less means the row has no debit analysis and the
		                    // debit update is skipped. Example: WIPDRID 3, WIPCRID 0, NETAMOUNT 75
		                    // adds 75 to Debit of row 3 and touches no Credit.
		                    objCommand.Parameters["@ID"].Value = wipDrID;
                            objCommand.Parameters["@DEBIT"].Value = drAmount;
                            objCommand.Parameters["@CREDIT"].Value = 0;

                            // Execute the command
                            objCommand.ExecuteNonQuery();
                        }

                        // Credit side handled the same way: skipped when WIPCRID is zero or less,
                        // otherwise DEBIT is zeroed and NETAMOUNT goes to CREDIT.
                        if (wipCrID > 0)
                        {
                            objCommand.Parameters["@ID"].Value = wipCrID;
                            objCommand.Parameters["@DEBIT"].Value = 0;
                            objCommand.Parameters["@CREDIT"].Value = crAmount;

                            // Execute the command
                            objCommand.ExecuteNonQuery();
                        }
                        
	                }
	                catch
	                {
		                // Any exception from parsing or executing ends the loop and reports false;
		                // earlier rows' updates remain applied unless the caller rolls back a
		                // transaction on the command.
		                return false;
	                }
                }
            }
            return true;
        }

        /// <summary>
        /// Update general ledger balances
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="NomAnalID"></param>
        /// <param name="CreditAmount"></param>
        /// <param name="DebitAmount"></param>
        public static void UpdateNomAnalBalance(SqlCommand objCommand, int NomAnalID, double CreditAmount, 
            double DebitAmount)     
        {
            // Direct posting to one NominalAnalysis row: both amounts are added in a single
            // statement, so 0 leaves that column as it is and negative values lower it.
            objCommand.Parameters.Clear();
            string strSQLString = "UPDATE NominalAnalysis SET Credit = Credit + @Credit, ";

            strSQLString = strSQLString + "Debit = Debit + @Debit WHERE ID = @ID ";

            objCommand.CommandText = strSQLString;
            
			objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = NomAnalID;
			
			objCommand.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
			objCommand.Parameters["@Credit"].Value= CreditAmount;
			
			objCommand.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
            objCommand.Parameters["@Debit"].Value = DebitAmount;

            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Posts one JOURNAL line to the NominalAnalysis row named by its NominalID, taking both
        /// Debit and Credit from that line.
        /// </summary>
        public static void UpdateNomAnalBalance(SqlCommand objCommand, int JournalID, bool Reverse)
        {
            objCommand.Parameters.Clear();
            string strSQLString = "";

            // Forward adds and Reverse subtracts the line's Credit and Debit together, so both
            // columns move in one statement.
            if (!Reverse)
            {
                strSQLString = "UPDATE NominalAnalysis SET NominalAnalysis.Credit = NA.Credit + J.Credit, ";
                strSQLString = strSQLString + "NominalAnalysis.Debit = NA.Debit + J.Debit   ";
            }
            else
            {
                strSQLString = "UPDATE NominalAnalysis SET NominalAnalysis.Credit = NA.Credit - J.Credit, ";
                strSQLString = strSQLString + "NominalAnalysis.Debit = NA.Debit - J.Debit   ";
            }
            // A journal line whose PeriodNo is 9999 or whose YearFlag is 'L' fails the filter, so
            // no nominal row changes for it. Example: a line with Debit 0 and Credit 45 against
            // nominal 12 raises that nominal's Credit by 45.
            strSQLString = strSQLString + "FROM NominalAnalysis NA, JOURNAL J WHERE J.NominalID = NA.ID AND J.ID = @ID AND J.PeriodNo <> 9999  and YearFlag<>'L' ";

            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = JournalID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Update nominal analysis balances
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="Reverse">Reverse the transaction</param>
        /// <param name="JournalTranID">The Journal Tran ID of the transaction</param>
        /// <param name="TranType">The transaction type</param>
        public static void UpdateNomAnalBalance(SqlCommand objCommand, bool Reverse, int JournalTranID, string TranType)
        {
            // Posts the non-Control journal lines of one TranID and TranType, summed per nominal
            // account, applying one UPDATE per nominal after the reader is closed.
            string strSQLString;

            SqlDataReader objDataReader = null;
            DataTable objDataTable = null;

            strSQLString = "SELECT NominalID, Sum(Debit) Debit, Sum(Credit) Credit FROM JOURNAL ";
            // TranSubType 'Control' lines are left out, as are lines with PeriodNo 9999 or
            // YearFlag 'L', so they never reach the nominal balances through this method.
            strSQLString = strSQLString + "WHERE TranID = @TranID AND TranType = @TranType AND TranSubType <> 'Control' AND PeriodNo <> 9999 and YearFlag<>'L' ";
            strSQLString = strSQLString + "Group By NominalID ";

            objCommand.Parameters.Clear();
            objCommand.CommandText = strSQLString;
			objCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            objCommand.Parameters["@TranID"].Value = JournalTranID;
			objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;

            objDataReader = objCommand.ExecuteReader();
            objDataTable = new DataTable();

            // Create tables
            objDataTable.Columns.Add("NOMINALID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("Debit", System.Type.GetType("System.Decimal"));
            objDataTable.Columns.Add("Credit", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // Each group yields nominal ID, summed debit and summed credit. Example: lines
                // debiting nominal 12 by 50 and 30 and crediting it by 10 become one row (12, 80,
                // 10).
                objDataTable.Rows.Add(new object[] { Convert.ToInt32(objDataReader["NominalID"]),
                    Convert.ToDouble(objDataReader["Debit"]), Convert.ToDouble(objDataReader["Credit"])});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the transactions
            if (objDataTable.Rows.Count > 0)
            {
                // Nothing is posted when no lines pass the filter.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE NominalAnalysis SET Credit = Credit - @Credit, ";
                    strSQLString = strSQLString + "Debit = Debit - @Debit WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE NominalAnalysis SET Credit = Credit + @Credit, ";
                    strSQLString = strSQLString + "Debit = Debit + @Debit WHERE ID = @ID ";
                }

                // Parameters are built once; each loop pass sets the nominal ID and both summed
                // amounts and executes.
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));

                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {

                    // Add parameters
                    objCommand.Parameters["@ID"].Value = Convert.ToInt32(objDataTable.Rows[i]["NominalID"]);
                    objCommand.Parameters["@Credit"].Value = Convert.ToDouble(objDataTable.Rows[i]["Credit"]);
                    objCommand.Parameters["@Debit"].Value = Convert.ToDouble(objDataTable.Rows[i]["Debit"]);

                    // Execute the command
                    objCommand.ExecuteNonQuery();
                }
            }
        }
        
        /// <summary>
        /// Takes the ID of one JOURNAL line, finds its TranID, and posts each line of that
        /// transaction and type to NominalAnalysis and then to each nominal's ACCHEADID row;
        /// returns false at the first failing line.
        /// </summary>
        public static bool UpdateNomAnalBalance(SqlCommand objCommand, int ID, string strTranType, bool Reverse)
        {
            string strSQLString;

            // Get details of transactions for this tranid
            strSQLString = "";
            objCommand.Parameters.Clear();
            // The subquery applies the PeriodNo and YearFlag filter to the line named by @ID only,
            // so if that line is excluded no TranID is found and nothing is selected. Lines are
            // not grouped, so each is posted separately.
            strSQLString = "SELECT NOMINALID, DEBIT, CREDIT FROM JOURNAL " +
            "WHERE TRANTYPE = @TRANTYPE AND TRANID IN (SELECT TRANID FROM JOURNAL WHERE ID = @ID AND PeriodNo <> 9999  and YearFlag<>'L') " +
            "AND TRANSUBTYPE <> 'Control'";

            objCommand.CommandText = strSQLString;
            SqlDataReader objDataReader = null;
            objCommand.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objCommand.Parameters["@TRANTYPE"].Value = strTranType;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = ID;
            objDataReader = objCommand.ExecuteReader();

            DataTable objDataTable = new DataTable();

            // Create tables
            objDataTable.Columns.Add("NOMINALID", System.Type.GetType("System.Int32"));
            objDataTable.Columns.Add("DEBIT", System.Type.GetType("System.Decimal"));
            objDataTable.Columns.Add("CREDIT", System.Type.GetType("System.Decimal"));

            // Add to the tables
            while (objDataReader.Read())
            {
                // As in the WIP version, NULL values reach Parse as empty strings and throw here,
                // outside the try blocks, before any update.
                objDataTable.Rows.Add(new object[] { Int32.Parse(objDataReader["NOMINALID"].ToString()),
                                                     double.Parse(objDataReader["DEBIT"].ToString()),
                                                     double.Parse(objDataReader["CREDIT"].ToString())});
            }

            // Close the reader
            objDataReader.Close();

            // Now create the transactions
            if (objDataTable.Rows.Count > 0)
            {
                // With no selected lines both loops are skipped and the method returns true.
                strSQLString = "";
                if (Reverse)
                {
                    strSQLString = "UPDATE NominalAnalysis SET Credit = Credit - @CREDIT, ";
                    strSQLString = strSQLString + "Debit = Debit - @DEBIT WHERE ID = @ID ";
                }
                else
                {
                    strSQLString = "UPDATE NominalAnalysis SET Credit = Credit + @CREDIT, ";
                    strSQLString = strSQLString + "Debit = Debit + @DEBIT WHERE ID = @ID ";
                }

                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                // Nominal Account
                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {
                    // Add parameters
                    try
                    {
                        // First pass: each line's Debit and Credit go onto its own NominalAnalysis
                        // row.
                        objCommand.Parameters["@ID"].Value = Int32.Parse(objDataTable.Rows[i]["NOMINALID"].ToString());
                        objCommand.Parameters["@CREDIT"].Value = double.Parse(objDataTable.Rows[i]["CREDIT"].ToString());
                        objCommand.Parameters["@DEBIT"].Value = double.Parse(objDataTable.Rows[i]["DEBIT"].ToString());

                        // Execute the command
                        objCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        // A failure here returns before the second pass, so the ACCHEADID rows get
                        // nothing from this call while earlier nominal rows keep their updates.
                        return false;
                    }
                }
                //账户余额
                // Select the data we are going to filter from the dataset 
                for (int i = 0; i < objDataTable.Rows.Count; i++)
                {
                    // Add parameters
                    try
                    {
                        // Second pass: the same amounts go to the row whose ID is the ACCHEADID of
                        // the line's nominal. If that ACCHEADID is NULL, no ID equals it and
                        // nothing changes. Example: nominal 12 with ACCHEADID 3 and Debit 50
                        // raises Debit on both 12 and 3 by 50.
                        int nomID = Int32.Parse(objDataTable.Rows[i]["NOMINALID"].ToString());

                        strSQLString = "";
                        if (Reverse)
                            strSQLString = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT-@DEBIT, CREDIT=CREDIT-@CREDIT " +
                                "WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";
                        else
                            strSQLString = "UPDATE NOMINALANALYSIS SET DEBIT=DEBIT+@DEBIT, CREDIT=CREDIT+@CREDIT " +
                                "WHERE ID =(SELECT ACCHEADID FROM NOMINALANALYSIS WHERE ID=@ID)";

                        // The statement text differs from the first pass, so it is replaced and
                        // the parameters rebuilt on every row.
                        objCommand.CommandText = strSQLString;

                        objCommand.Parameters.Clear();
                        objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objCommand.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
                        objCommand.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

                        objCommand.Parameters["@ID"].Value = nomID;
                        objCommand.Parameters["@CREDIT"].Value = double.Parse(objDataTable.Rows[i]["CREDIT"].ToString());
                        objCommand.Parameters["@DEBIT"].Value = double.Parse(objDataTable.Rows[i]["DEBIT"].ToString());

                        // Execute the command
                        objCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        // Returns false after the first failing row; rows already posted in either
                        // pass stay posted unless the caller rolls back.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Function to update a WIP allocated amount
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="WIPID"></param>
        /// <param name="Amount"></param>
        public static void UpdateWIPAllocAmount(SqlCommand objCommand, int WIPID, double Amount)
        {
            // Adds Amount to the AllocAmount of one WIP row; pass a negative value to lower it. A
            // WIPID with no row changes nothing.
            objCommand.Parameters.Clear();

            string sqlQuery = "";
            sqlQuery = sqlQuery + "UPDATE WIP SET AllocAmount = AllocAmount + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @ID";
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = WIPID;
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update WIP allocated amounts
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="AdjustedID"></param>
        /// <param name="Reverse"></param>
        public static void UpdateWIPAllocAmount(SqlCommand objCommand, int AdjustedID, bool Reverse)
        {
            // Applies the allocations recorded for one adjustment: each WIP row it touched gets
            // its summed allocation added, or subtracted when Reverse is set.
            objCommand.Parameters.Clear();

            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE WIP SET WIP.AllocAmount = W.AllocAmount - A.Amount ";
            }
            else
            {
                strSQLString = "UPDATE WIP SET WIP.AllocAmount = W.AllocAmount + A.Amount ";
            }

            // The derived table sums WIPAllocation per WIP row and adjustment, so several
            // allocation rows from one adjustment to one WIP row become one amount. Example:
            // allocations of 40 and 10 from adjustment 5 to WIP 8 add 50 to its AllocAmount.
            strSQLString = strSQLString + "FROM WIP W, (SELECT WIPID, AdjID, SUM(Amount) Amount FROM WIPAllocation GROUP BY WIPID, AdjID) A WHERE W.ID = A.WIPID AND ";
            strSQLString = strSQLString + "A.AdjID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = AdjustedID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to update supplier balance balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="SupplierID"></param>
        public static void UpdateSupplierBalance(SqlCommand objCommand, int SupplierID)
        {
            // Rebuilds the supplier balance from the journal instead of adjusting it: the total is
            // computed in C# from the supplier's Master Control lines and then written over
            // Supplier.Balance.
            string sqlQuery = "";
            sqlQuery = "SELECT TRANTYPE, TranSubType, Debit, Credit, GrossAmount, DiscAmount, ConvGrossAmount1 FROM Journal ";
            sqlQuery = sqlQuery + "Where SupplierID = @SupplierID And TranSubType = 'Master Control' AND ";
            // Only these four transaction types are selected; lines of any other TranType do not
            // affect the balance.
            sqlQuery = sqlQuery + "TranType In ('Purchase Invoice','Purchase Credit Note','Payment','Purchase Journal') ";
            objCommand.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
            objCommand.Parameters["@SupplierID"].Value = SupplierID;

            objCommand.CommandText = sqlQuery;
            SqlDataReader objDataReader = null;
            objDataReader = objCommand.ExecuteReader();

            // Starts at zero, so a supplier with no matching lines ends with a balance of 0.
            double Balance = 0;
            while (objDataReader.Read())
            {
                // TranType is trimmed before comparing, so values padded with trailing spaces
                // still match. Purchase invoices add GrossAmount; a NULL GrossAmount is skipped.
                if (objDataReader["TranType"].ToString().Trim() == "Purchase Invoice")
                {
                    if (objDataReader["GrossAmount"] != System.DBNull.Value)
                    {
                        Balance += Convert.ToDouble(objDataReader["GrossAmount"]);
                    }
                }

                // Purchase credit notes subtract GrossAmount, again skipping NULL.
                if (objDataReader["TranType"].ToString().Trim() == "Purchase Credit Note")
                {
                    if (objDataReader["GrossAmount"] != System.DBNull.Value)
                    {
                        Balance -= Convert.ToDouble(objDataReader["GrossAmount"]);
                    }
                }

                // Payments subtract ConvGrossAmount1 rather than GrossAmount, plus any positive
                // DiscAmount. Example: invoice 1000, credit note 200, payment 500 with discount 10
                // gives 1000 - 200 - 500 - 10 = 290.
                if (objDataReader["TranType"].ToString().Trim() == "Payment")
                {
                    if (objDataReader["ConvGrossAmount1"] != System.DBNull.Value)
                    {
                        Balance -= Convert.ToDouble(objDataReader["ConvGrossAmount1"]);
                    }

                    if (objDataReader["DiscAmount"] != System.DBNull.Value)
                    {
                        // A discount of zero or below is ignored, so only positive discounts lower
                        // the balance.
                        if (Convert.ToDouble(objDataReader["DiscAmount"]) > 0) Balance -= Convert.ToDouble(objDataReader["DiscAmount"]);
                    }
                }
                // A purchase journal's direction follows its Credit column: a nonzero Credit adds
                // GrossAmount, a zero Credit subtracts it.
                if (objDataReader["TranType"].ToString().Trim() == "Purchase Journal")
                {
                    if (Convert.ToDouble(objDataReader["Credit"]) != 0)
                    {
                        if (objDataReader["GrossAmount"] != System.DBNull.Value)
                        {
                            Balance += Convert.ToDouble(objDataReader["GrossAmount"]);
                        }
                    }
                    else
                    {
                        if (objDataReader["GrossAmount"] != System.DBNull.Value)
                        {
                            Balance -= Convert.ToDouble(objDataReader["GrossAmount"]);
                        }
                    }
                }
            }

            // The reader is closed before the UPDATE because it shares the command.
            objDataReader.Close();

            // Update Balance
            sqlQuery = "UPDATE Supplier Set Balance = @Balance Where ID = @ID";
            // Parameters are cleared so @SupplierID from the read does not go along with the
            // update.
            objCommand.Parameters.Clear();

            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = SupplierID;
            objCommand.Parameters.Add(new SqlParameter("@Balance", SqlDbType.Float));
            objCommand.Parameters["@Balance"].Value = Balance;

            // Balance is written as an absolute value, replacing whatever incremental postings had
            // accumulated on the supplier row.
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Update supplier balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="SupplierID"></param>
        /// <param name="Amount"></param>
        public static void UpdateSupplierBalance(SqlCommand objCommand, int SupplierID, double Amount)
        {
            // Incremental counterpart: Amount is added to the stored supplier balance, so a
            // negative Amount lowers it.
            objCommand.Parameters.Clear();
            string sqlQuery = "UPDATE SUPPLIER SET Balance = Balance + @Amount ";
            sqlQuery = sqlQuery + "WHERE ID = @ID ";
            // Substitute parameters for actual values
            objCommand.CommandText = sqlQuery;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = SupplierID;
            objCommand.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
            objCommand.Parameters["@Amount"].Value = Amount;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Update supplier balance
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="Reverse"></param>
        /// <param name="JournalID"></param>
        public static void UpdateSupplierBalance(SqlCommand objCommand, bool Reverse, int JournalID)
        {
            // Posts the GrossAmount of one JOURNAL line to the supplier named by its SupplierID,
            // adding it or, with Reverse, subtracting it.
            objCommand.Parameters.Clear();

            string strSQLString;
            if (Reverse)
            {
                strSQLString = "UPDATE SUPPLIER SET SUPPLIER.Balance = S.Balance - J.GrossAmount ";
            }
            else
            {
                strSQLString = "UPDATE SUPPLIER SET SUPPLIER.Balance = S.Balance + J.GrossAmount ";
            }

            // A journal line with no SupplierID, or one matching no supplier, changes nothing.
            // Example: GrossAmount 300 on a balance of 1200 gives 1500 forward and 900 reversed.
            strSQLString = strSQLString + "FROM SUPPLIER S, JOURNAL J WHERE S.ID = J.SupplierID AND ";
            strSQLString = strSQLString + "J.ID = @ID ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = JournalID;
            objCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Function to get the maximum batch number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <returns>Maximum batch number</returns>
        public static int GetMaxBatchNumber(SqlCommand objCommand, string TranType)
        {
            // Returns the highest BatchID used by WIP rows of the type, or 0 when there are none.
            string strSQLString;
            int maxBatch = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            // MAX over no rows still returns one row whose value is NULL, which is why the DBNull
            // check below yields 0 rather than an exception. Example: batches 4 and 9 give 9.
            strSQLString = "SELECT Max(BatchID) BatchID FROM WIP WHERE TranType = @TranType ";
            objCommand.CommandText = strSQLString;
            
			objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["BatchID"] != DBNull.Value)
                {
                    maxBatch = Convert.ToInt32(objDataReader["BatchID"]);
                }
            }

            objDataReader.Close();

            return maxBatch;
        }

        /// <summary>
        /// Function to get the maximum batch number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <param name="StaffID"></param>
        /// <param name="YearPrefix"></param>
        /// <returns>Maximum batch number</returns>
        public static int GetMaxBatchNumber(SqlCommand objCommand, string TranType,int StaffID,int YearPrefix)
        {
            // Narrower version: the maximum is taken only over WIP rows matching the type, staff
            // member and year prefix together; 0 when none match.
            string strSQLString;
            int maxBatch = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            strSQLString = "SELECT Max(BatchID) BatchID FROM WIP WHERE TranType = @TranType ";
            strSQLString = strSQLString + "AND StaffID = @StaffID AND YrPrefix = @YrPrefix ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = StaffID;
            objCommand.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
            objCommand.Parameters["@YrPrefix"].Value = YearPrefix;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["BatchID"] != DBNull.Value)
                {
                    maxBatch = Convert.ToInt32(objDataReader["BatchID"]);
                }
            }

            objDataReader.Close();

            return maxBatch;
        }

        /// <summary>
        /// Function to get the maximum batch number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <returns>Maximum batch number</returns>
        public static int GetRecurringMaxBatchNumber(SqlCommand objCommand, string TranType)
        {
            // Same lookup as GetMaxBatchNumber but against RecurringWIP, so recurring and ordinary
            // batch numbers are counted separately.
            string strSQLString;
            int maxBatch = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            strSQLString = "SELECT Max(BatchID) BatchID FROM RecurringWIP WHERE TranType = @TranType ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
			objCommand.Parameters["@TranType"].Value = TranType;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["BatchID"] != DBNull.Value)
                {
                    maxBatch = Convert.ToInt32(objDataReader["BatchID"]);
                }
            }

            objDataReader.Close();

            return maxBatch;
        }

        /// <summary>
        /// Function to get the maximum batch number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <param name="StaffID"></param>
        /// <param name="YearPrefix"></param>
        /// <returns>Maximum batch number</returns>
        public static int GetRecurringMaxBatchNumber(SqlCommand objCommand, string TranType, int StaffID, int YearPrefix)
        {
            // RecurringWIP version filtered by type, staff and year prefix; 0 when no row matches
            // all three.
            string strSQLString;
            int maxBatch = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            strSQLString = "SELECT Max(BatchID) BatchID FROM RecurringWIP WHERE TranType = @TranType ";
            strSQLString = strSQLString + "AND StaffID = @StaffID AND YrPrefix = @YrPrefix ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;
            objCommand.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            objCommand.Parameters["@StaffID"].Value = StaffID;
            objCommand.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.VarChar));
            objCommand.Parameters["@YrPrefix"].Value = YearPrefix;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["BatchID"] != DBNull.Value)
                {
                    maxBatch = Convert.ToInt32(objDataReader["BatchID"]);
                }
            }

            objDataReader.Close();

            return maxBatch;
        }

        /// <summary>
        /// Function to get the maximum transaction number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <returns>Maximum transaction number</returns>
        public static int GetMaxTranID(SqlCommand objCommand, string TranType)
        {
            // Highest TranID among JOURNAL rows of the type, or 0 when none exist or all are NULL.
            string strSQLString;
            int maxTran = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            strSQLString = "SELECT Max(TranID) TranID FROM JOURNAL WHERE TranType = @TranType ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["TranID"] != DBNull.Value)
                {
                    maxTran = Convert.ToInt32(objDataReader["TranID"]);
                }
            }

            objDataReader.Close();

            return maxTran;
        }

        /// <summary>
        /// Function to get the maximum transaction number for the TranType
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="TranType"></param>
        /// <returns>Maximum transaction number</returns>
        public static int GetRecurringMaxTranID(SqlCommand objCommand, string TranType)
        {
            // Same lookup against RecurringJournal, so its numbering is independent of JOURNAL.
            string strSQLString;
            int maxTran = 0;

            SqlDataReader objDataReader = null;

            objCommand.Parameters.Clear();
            strSQLString = "SELECT Max(TranID) TranID FROM RecurringJournal WHERE TranType = @TranType ";
            objCommand.CommandText = strSQLString;
            objCommand.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            objCommand.Parameters["@TranType"].Value = TranType;
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                if (objDataReader["TranID"] != DBNull.Value)
                {
                    maxTran = Convert.ToInt32(objDataReader["TranID"]);
                }
            }

            objDataReader.Close();

            return maxTran;
        }

        /// <summary>
        /// Function to get the next unused id value for the indicated field name
        /// </summary>
        /// <param name="objCommand"></param>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        public static int GetMaxID(SqlCommand objCommand, string FieldName)
        {
            // If this is the first record, the table is populated with a single record
            // containing null values.  Test for this
            string strSQLString;
            // Issues the next value of a named counter column in TOKEN: reads it, increments it or
            // starts it at 1, then reads it back in the same batch and returns it.
            int maxID = 0;
            bool bCounterIsNull = false;

            SqlDataReader objDataReader = null;

            // Quote the column name so it cannot alter the statement
            string quotedField = "[" + (FieldName ?? "").Replace("]", "]]") + "]";

            objCommand.Parameters.Clear();
            // Only the first row read is checked, and the UPDATEs below have no WHERE clause, so
            // with more than one TOKEN row every row would be changed and just one value returned.
            strSQLString = "SELECT " + quotedField + " MaxVal FROM TOKEN";
            objCommand.CommandText = strSQLString;
            
            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                // A NULL here means the counter has never been issued, so the column must be
                // started at 1, not incremented.
                if (objDataReader["MaxVal"] == DBNull.Value)
                { bCounterIsNull = true; }
            }

            // Closed before the next ExecuteReader on the same command.
            objDataReader.Close();

            // If table was populated then increment the value
            if (!bCounterIsNull)
            {
                // UPDATE and SELECT run as one batch; the UPDATE produces no result set, so the
                // reader's first result is the SELECT with the new value. Example: a counter at 41
                // is raised to 42 and 42 is returned.
                strSQLString = "UPDATE TOKEN SET " + quotedField + " = " + quotedField + " + 1 ";
                strSQLString = strSQLString + "SELECT " + quotedField + " MaxVal FROM TOKEN ";
            }
            else
            {
                // A NULL counter cannot be incremented, since NULL + 1 stays NULL, so it is set to
                // 1 and 1 is returned.
                strSQLString = "UPDATE TOKEN SET " + quotedField + " = 1 ";
                strSQLString = strSQLString + "SELECT " + quotedField + " MaxVal FROM TOKEN ";
            }

            objCommand.CommandText = strSQLString;

            objDataReader = objCommand.ExecuteReader();

            if (objDataReader.Read())
            {
                // If TOKEN has no rows, neither read finds a row, the UPDATE changes nothing, and
                // the method returns 0.
                if (objDataReader["MaxVal"] != DBNull.Value)
                    maxID = Convert.ToInt32(objDataReader["MaxVal"]);
            }

            objDataReader.Close();

            return maxID;
        }

        /// <summary>
        /// Function to return the period number for a given date
        /// </summary>
        /// <param name="objConnection"></param>
        /// <param name="TransactionDate"></param>
        /// <returns></returns>
        public static int GetPeriodNo(SqlConnection objConnection, DateTime TransactionDate)
        {
            // Builds its own command on the given connection instead of taking the caller's, and
            // opens the connection if it is closed, leaving it open afterwards.
            string strSQLString;
            int periodNo = 0;

            SqlDataReader objDataReader = null;

            SqlCommand objCommand = null;

            try
            {
                strSQLString = "SELECT PeriodNo FROM PeriodsDate ";
                // Both bounds are inclusive, so a date equal to PeriodFromDate or PeriodToDate
                // falls in that period; if periods overlap, whichever row the server returns first
                // is used.
                strSQLString += "Where PeriodFromDate <= @PeriodDate  AND PeriodToDate >= @PeriodDate ";

                objCommand = new SqlCommand(strSQLString, objConnection);

                if (objConnection.State == System.Data.ConnectionState.Closed)
                {
                    objConnection.Open();
                }

                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@PeriodDate", SqlDbType.DateTime));
                objCommand.Parameters["@PeriodDate"].Value = TransactionDate;

                objDataReader = objCommand.ExecuteReader();

                // Get resulting period
                if (objDataReader.Read())
                {
                    periodNo = Convert.ToInt32(objDataReader["PeriodNo"]);
                }
                objDataReader.Close();

                // A date outside every period, or a period numbered 0 or less, is reported as 9999
                // here; the command overload returns 0 in that case instead.
                if (periodNo <= 0)
                    periodNo = 9999;

                return periodNo;
            }
            catch
            {
                if (objDataReader != null) objDataReader.Close();
                if (objCommand != null) objCommand.Dispose();
                // Any exception returns 0, distinct from the 9999 used for an unmatched date, so
                // callers of this overload can tell a failure from a missing period.
                return 0;
            }
        }

        /// <summary>
        /// Function to return the period number for a given date
        /// </summary>
        /// <param name="objCommand"></param>
        public static int GetPeriodNo(SqlCommand objCommand, DateTime TransactionDate)
        {
            // Uses the caller's command and connection; a closed connection makes ExecuteReader
            // throw, which the catch turns into 0.
            string strSQLString;
            int periodNo = 0;

            SqlDataReader objDataReader = null;

            try
            {
                strSQLString = "SELECT PeriodNo FROM PeriodsDate ";
                strSQLString += "Where PeriodFromDate <= @PeriodDate  AND PeriodToDate >= @PeriodDate ";
                objCommand.Parameters.Clear();
                objCommand.CommandText = strSQLString;
                objCommand.Parameters.Add(new SqlParameter("@PeriodDate", SqlDbType.DateTime));
                objCommand.Parameters["@PeriodDate"].Value = TransactionDate;

                objDataReader = objCommand.ExecuteReader();

                // Get resulting period
                if (objDataReader.Read())
                {
                    periodNo = Convert.ToInt32(objDataReader["PeriodNo"]);
                }
                objDataReader.Close();

                // Unlike the connection overload, no 9999 substitution is made, so a date outside
                // every period returns 0.
                return periodNo;
            }
            catch
            {
                if (objDataReader != null) objDataReader.Close();
                // Errors also return 0, so with this overload a failure and an unmatched date look
                // the same to the caller.
                return 0;
            }
        }
    }
}
