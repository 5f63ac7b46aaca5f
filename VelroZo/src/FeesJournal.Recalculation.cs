/*
 * Recomputes the allocated amount and discount stored on WIP rows, and on Journal rows in one
 * path, from the sums held in the Allocation table, and adds a few lookups used around that work.
 * RecalculateJournalAllocAmount and UpdateWIPAllocAmount follow the same path: sum Allocation rows
 * into a scratch table keyed by document ID, give every row of a document that document's total,
 * then write the totals onto WIP rows, with a sign chosen by transaction type and the sign of
 * GrossAmount. RecalculateJournalAllocAmount runs every statement on the shared Connection under
 * SQLTran and also rolls the WIP sums up into Journal. GetCurrencyRate, ClientCurrencyID,
 * UpdateWIPAllocAmount and the Intial methods open their own connection from Connection's
 * connection string, so their work is not part of SQLTran. The GetCRN methods and GetFeesJournalID
 * query the shared Connection directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
	public partial class FeesJournal
	{
		#region "Methods"

		/// <summary>
		/// Rebuilds allocation totals for one client and job. Every statement runs on the shared
		/// Connection inside SQLTran. On a SqlException it leaves the message in ErrorMsg, rolls
		/// SQLTran back and returns false.
		/// </summary>
		public bool RecalculateJournalAllocAmount(int intPCID,int intCID,int intJID)
		{
			// Only SqlException is caught, so any other exception reaches the caller with no
			// rollback done here.
			try
			{
				// This one command is reused for every statement, and each step only swaps
				// CommandText. ADO.NET requires a command on a connection with a pending local
				// transaction to carry that transaction, which the next line sets once for all of
				// them.
				SqlCommand cmd = new SqlCommand("",Connection);
				cmd.Transaction=SQLTran;
				cmd.Parameters.Clear();
				
                cmd.Parameters.Clear();

                // DoEvents lets the window repaint and handle input between the statements. UI
                // event handlers can therefore run while this method is partway through.
                System.Windows.Forms.Application.DoEvents();

                // Zeroing first matters because the later UPDATEs only touch WIP rows that join a
                // scratch row. A row with no allocation left would otherwise keep its old totals.
                // Time, Expense and Journal rows are left untouched.
                string strSQL = "UPDATE WIP Set AllocAmount = 0, AllocDisc = 0, Balance = 0, DiscAmount = 0 ";
                strSQL += "WHERE TranType NOT IN ('Time','Expense','Journal') ";
                strSQL += "and ParentClientID=" + intPCID.ToString() + " and ClientID=" + intCID.ToString() + " and JobID=" + intJID.ToString() + " ";
                cmd.CommandText=strSQL; 
				cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();

                // The empty catch lets the run go on when the table does not exist. Any other
                // failure of this DROP is swallowed as well.
                try
                {
                    strSQL = "DROP TABLE Temp_JRNAlloc ";
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                }
                catch { }

                System.Windows.Forms.Application.DoEvents();

                // The name has no # prefix, so this is an ordinary table in the database and not a
                // session temp table.
                strSQL = "CREATE TABLE Temp_JRNAlloc (JournalID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // Sums AllocAmount and AllocDisc per JournalID over Bills Raised rows for the
                // parent client and client, across all of that client's jobs. This job's rows were
                // just zeroed, so at this point they add 0.
                strSQL = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal') ";
                strSQL += "AND ParentClientID=" + intPCID.ToString() + " AND ClientID=" + intCID.ToString() + " ";
                strSQL += "AND TranSubtype='Bills Raised' GROUP BY JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();
				
				// Receipts go in as separate rows with no TranSubtype filter. A JournalID found by
				// both queries therefore has two rows in Temp_JRNAlloc.
				strSQL = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Receipt') ";
                strSQL += "AND ParentClientID=" + intPCID.ToString() + " AND ClientID=" + intCID.ToString() + " ";
                strSQL += "GROUP BY JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();

                // Only Journal rows whose ID matches a scratch row are changed. Other Journal rows
                // keep their current AllocAmount and DiscAmount.
                strSQL = "UPDATE Journal SET Journal.AllocAmount = Temp_JRNAlloc.Amount,Journal.DiscAmount = Temp_JRNAlloc.Discount FROM Journal, Temp_JRNAlloc ";
                strSQL += "WHERE Journal.ID = Temp_JRNAlloc.JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // This DROP is not wrapped in a try, so a failure here goes to the SqlException
                // handler and rolls SQLTran back.
                strSQL = "DROP TABLE Temp_JRNAlloc ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();



                // Same drop-if-present pattern as Temp_JRNAlloc, with the same swallowed errors.
                try
                {
                    strSQL = "DROP TABLE Temp_CAlloc ";
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
				
                strSQL = "CREATE TABLE Temp_CAlloc (ID int, ClientID int, JobID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // Takes absolute values, so signs in Allocation do not cancel out. For example,
                // amounts of -50 and 30 against DocID 7 give Amount 80. The HAVING on ClientID
                // acts like a WHERE here because ClientID is a grouping key. No JobID filter
                // applies, so every job of the client is summed.
                strSQL = "INSERT INTO Temp_CAlloc SELECT DocID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                strSQL += "GROUP BY DocID, ClientID, JobID Having ClientID = " + intCID.ToString() + " ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // The AdjID side is summed separately. A document that is both a DocID and an
                // AdjID ends up with one row from each side.
                strSQL = "INSERT INTO Temp_CAlloc SELECT AdjID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                strSQL += "GROUP BY AdjID, ClientID, JobID Having ClientID = " + intCID.ToString() + " ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();



				
                System.Windows.Forms.Application.DoEvents();
				
				
                // Every row of a document takes the total of its DocID and AdjID rows for the client
                // and job, so the UPDATEs below get the full total whichever row they join.
                strSQL = "UPDATE Temp_CAlloc SET Amount = S.Amount, Discount = S.Discount FROM (SELECT ID, ClientID, JobID, SUM(Amount) AS Amount, SUM(Discount) AS Discount FROM Temp_CAlloc GROUP BY ID, ClientID, JobID) S ";
                // Example: ID 7 with a DocID row of 80 and an AdjID row of 20 leaves both rows at
                // 100.
                strSQL += "WHERE Temp_CAlloc.ID = S.ID AND Temp_CAlloc.ClientID = S.ClientID AND Temp_CAlloc.JobID = S.JobID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // Non-negative Bill and Fees Journal rows in Bills Raised get the discount added
                // into AllocAmount. Amount 100 with Discount 5 gives AllocAmount 105 and AllocDisc
                // 5.
                strSQL = "UPDATE WIP SET WIP.AllocAmount = (Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = Temp_CAlloc.Discount ";
                strSQL += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQL += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQL += "AND (WIP.TranType IN ('Bill','Fees Journal') AND WIP.GrossAmount >= 0) AND WIP.TranSubType = 'Bills Raised' ";
				strSQL+="AND WIP.ParentClientID="+ intPCID.ToString() +" AND WIP.ClientID="+ intCID.ToString() +" AND WIP.JobID="+ intJID.ToString() +" ";
				cmd.CommandText=strSQL;
				cmd.ExecuteNonQuery();
				
				
                // Negative-gross Bill and Sales Credit Note rows get the same totals negated, so
                // AllocAmount takes the sign of GrossAmount: 100 and 5 give -105 and -5. A Sales
                // Credit Note with GrossAmount >= 0, or a negative Fees Journal, matches neither
                // statement and keeps the zero set at the top.
                strSQL = "UPDATE WIP SET WIP.AllocAmount = -(Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = -Temp_CAlloc.Discount ";
                strSQL += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQL += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQL += "AND (WIP.TranType IN ('Bill','Sales Credit Note') AND WIP.GrossAmount < 0) ";
                strSQL += "AND WIP.TranSubType = 'Bills Raised' ";
				strSQL+="AND WIP.ParentClientID="+ intPCID.ToString() +" AND WIP.ClientID="+ intCID.ToString() +" AND WIP.JobID="+ intJID.ToString() +" ";
				cmd.CommandText=strSQL;
				cmd.ExecuteNonQuery();



                // Receipts do not fold the discount into AllocAmount and have no TranSubType
                // filter. Amount 100 with Discount 5 gives AllocAmount 100 and AllocDisc 5.
                strSQL = "UPDATE WIP SET WIP.AllocAmount = Temp_CAlloc.Amount, WIP.AllocDisc = Temp_CAlloc.Discount ";
				strSQL+="FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
				strSQL+="AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQL += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount >= 0 ";
				strSQL+="AND WIP.ParentClientID="+ intPCID.ToString() +" AND WIP.ClientID="+ intCID.ToString() +" AND WIP.JobID="+ intJID.ToString() +" ";
				cmd.CommandText=strSQL;
				cmd.ExecuteNonQuery();

                
                // A negative receipt takes both values negated. Amount 100 with Discount 5 gives
                // AllocAmount -100 and AllocDisc -5.
                strSQL = "UPDATE WIP SET WIP.AllocAmount = -Temp_CAlloc.Amount, WIP.AllocDisc = -Temp_CAlloc.Discount ";
				strSQL+="FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
				strSQL+="AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQL += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount < 0 ";
				strSQL+="AND WIP.ParentClientID="+ intPCID.ToString() +" AND WIP.ClientID="+ intCID.ToString() +" AND WIP.JobID="+ intJID.ToString() +" ";
				cmd.CommandText=strSQL;
				cmd.ExecuteNonQuery();


                // This is a plain DROP, so a failure here also ends in the rollback.
                strSQL = "DROP TABLE Temp_CAlloc ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();



                // This repeats the Journal roll-up now that the WIP rows hold the new totals.
                // Journal therefore ends with these sums rather than the ones from the first pass.
                // The table was dropped above, so this CREATE needs no prior DROP. Example: bill
                // rows for JournalID 12 with AllocAmount 105 and 40 give Journal 12 an AllocAmount
                // of 145.
                strSQL = "CREATE TABLE Temp_JRNAlloc (JournalID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                strSQL = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal') ";
                strSQL += "AND ParentClientID=" + intPCID.ToString() + " AND ClientID=" + intCID.ToString() + " ";
                strSQL += "AND TranSubtype='Bills Raised' GROUP BY JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();

                strSQL = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Receipt') ";
                strSQL += "AND ParentClientID=" + intPCID.ToString() + " AND ClientID=" + intCID.ToString() + "  ";
                strSQL += "GROUP BY JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                System.Windows.Forms.Application.DoEvents();

                strSQL = "UPDATE Journal SET Journal.AllocAmount = Temp_JRNAlloc.Amount,Journal.DiscAmount = Temp_JRNAlloc.Discount FROM Journal, Temp_JRNAlloc ";
                strSQL += "WHERE Journal.ID = Temp_JRNAlloc.JournalID ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                strSQL = "DROP TABLE Temp_JRNAlloc ";
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();

                // Nothing here commits SQLTran, and the transaction stays open on return.
                return true;


			}
			catch (SqlException ex)
			{
				// ToString keeps the exception type and stack trace as well as the message. The
				// other methods store only Message.
				ErrorMsg = ex.ToString();
				// The rollback undoes every statement run on SQLTran since it began, not only this
				// method's work.
				SQLTran.Rollback();
				return false;
			}

		}

        /// <summary>
        /// Looks up the rate whose StartDate to FinishDate range holds dt, inclusive at both ends,
        /// on a separate connection outside SQLTran. If more than one range matches, the first row
        /// the reader returns is used, and no ORDER BY fixes which one that is.
        /// </summary>
        private double GetCurrencyRate(int intCurrencyID, DateTime dt)
        {
            // A rate of 0 is returned both when no range matches and after a SqlException, so the
            // two cases look the same to a caller.
            double rate = 0;
            string strSQL = "SELECT RATE FROM CURRENCYRATE Where CURRENCYID = @CURRID AND STARTDATE <= @DT AND FINISHDATE >= @DT";
            SqlConnection con = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand(strSQL, con);

            try
            {

                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                }

                cmd.Parameters.Add(new SqlParameter("@CURRID", SqlDbType.Int));
                cmd.Parameters["@CURRID"].Value = intCurrencyID;
                
                cmd.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
                cmd.Parameters["@DT"].Value = dt;
                
                SqlDataReader myReader = cmd.ExecuteReader();
                if (myReader.Read())
                {
                    rate = Convert.ToDouble(myReader["RATE"].ToString());
                }
                myReader.Close();

                con.Close();
                con.Dispose();
                cmd.Dispose();

                return rate;
            }
            catch (SqlException err)
            {
                con.Close();
                con.Dispose();
                // In MessageBox.Show(text, caption) the fixed phrase is the body and the error
                // message is the window caption.
                MessageBox.Show("Read Currency Rate", err.Message);
                return rate;
            }
        }

        /// <summary>
        /// Reads the client's CurrencyID on its own connection and shows the wait cursor while it
        /// runs. It returns 0 when the client is not found, when CurrencyID is NULL, or after a
        /// SqlException, whose message is kept in strErrMsg.
        /// </summary>
        private int ClientCurrencyID(int intClientID)
        {
            Cursor.Current = Cursors.WaitCursor;
            int intCurrencyID = 0;

            string strSQL = "Select CurrencyID from Client where ID=@ID ";

            SqlConnection con = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand(strSQL, con);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intClientID;

            SqlDataReader myReader = null;

            try
            {
     
                if (con.State == System.Data.ConnectionState.Closed)
                {
                    con.Open();
                }

                myReader = cmd.ExecuteReader();
                // If several rows came back, the last non-empty CurrencyID would win.
                while (myReader.Read())
                {
                    // A NULL CurrencyID reads as DBNull, whose ToString is empty. The value is
                    // then skipped and the 0 stays.
                    if(myReader["CurrencyID"].ToString() !="")
                       intCurrencyID = Convert.ToInt32(myReader["CurrencyID"].ToString());                 
                }
                myReader.Close();

                con.Close();
                con.Dispose();
                cmd.Dispose();

                Cursor.Current = Cursors.Default;
                return intCurrencyID;
            }
            catch (SqlException err)
            {
                // Both the success path and the error path restore the default cursor before
                // returning.
                Cursor.Current = Cursors.Default;
                strErrMsg = err.Message;
                con.Close();
                con.Dispose();
                if (myReader != null)
                    myReader.Close();
                cmd.Dispose();
                return intCurrencyID;
            }
        }

		/// <summary>
		/// Returns the distinct ClientIDs on the journal's WIP rows, using the shared Connection
		/// without SQLTran. An empty table means no rows matched, while null means a SqlException
		/// occurred and its message is in strErrMsg.
		/// </summary>
		public DataTable GetCRNClient(int intJournalID)
		{
			DataTable dt = new DataTable();
			try
			{
				Cursor.Current=Cursors.WaitCursor;

                string strSQL = "";
                strSQL = "Select Distinct ClientID from WIP where JournalID=@JournalID ";
			
				SqlCommand cmd = new SqlCommand(strSQL,Connection);
                cmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmd.Parameters["@JournalID"].Value = intJournalID;
							
				// Fill opens the connection itself when it is closed and closes it again
				// afterwards. An already open connection is left open.
				SqlDataAdapter da = new SqlDataAdapter(cmd);
				da.Fill(dt);
                Cursor.Current = Cursors.Default;
                return dt;
            }
            catch (SqlException err)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = err.Message;
                return null;
            }
		}

		
		/// <summary>
		/// Works the same way as GetCRNClient but returns distinct ParentClientIDs, with null again
		/// marking a SqlException.
		/// </summary>
		public DataTable GetCRNParentClient(int intJournalID)
		{
			DataTable dt = new DataTable();
			try
			{
				Cursor.Current=Cursors.WaitCursor;

                string strSQL = "";
                strSQL = "Select Distinct ParentClientID from WIP where JournalID=@JournalID ";
			
				SqlCommand cmd = new SqlCommand(strSQL,Connection);
                cmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmd.Parameters["@JournalID"].Value = intJournalID;
							
				SqlDataAdapter da = new SqlDataAdapter(cmd);
				da.Fill(dt);
				Cursor.Current=Cursors.Default;
				return dt;
			}
			catch (SqlException err)
			{
				Cursor.Current=Cursors.Default;
				strErrMsg=err.Message;
				return null;
			}
		}

        /// <summary>
        /// The journal ID is matched against Allocation.AdjID, so this returns the distinct DocIDs
        /// that the given ID is allocated against. It returns an empty table when there are none
        /// and null on a SqlException.
        /// </summary>
        public DataTable GetFeesJournalID(int intJournalID)
        {
            DataTable dt = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                string strSQL = "";
                strSQL = "Select Distinct DocID from Allocation where ADJID=@ADJID ";

                SqlCommand cmd = new SqlCommand(strSQL, Connection);
                cmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                cmd.Parameters["@ADJID"].Value = intJournalID;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
                Cursor.Current = Cursors.Default;
                return dt;
            }
            catch (SqlException err)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = err.Message;
                return null;
            }
        }

		/// <summary>
		/// Zeroes the client's WIP allocation fields across every parent client and job, on its own
		/// connection, so the change commits at once. Unlike the reset in
		/// RecalculateJournalAllocAmount, it also skips rows whose TranSubType is Accrued WIP.
		/// There is no try, so exceptions reach the caller.
		/// </summary>
		public void IntialWIPAllocAmount(int intClientID)
		{
			SqlConnection cnn = new SqlConnection(Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand("",cnn);
			cmd.Parameters.Clear();

			if (cnn.State==System.Data.ConnectionState.Closed)
				cnn.Open();
			
			string strSQL = "UPDATE WIP Set AllocAmount = 0, AllocDisc = 0, Balance = 0, DiscAmount = 0 ";
            strSQL += "WHERE TranType NOT IN ('Time','Expense','Journal') and TranSubType<>'Accrued WIP' ";
            strSQL += "and ClientID=" + intClientID.ToString() + " ";
			cmd.CommandText=strSQL;
			
			cmd.ExecuteNonQuery();

			

			cnn.Close();
			cnn.Dispose();
		}

		/// <summary>
		/// Clears AllocAmount, DiscAmount and Balance on every Journal row of the client in a
		/// single autocommitted statement. Any exception reaches the caller.
		/// </summary>
		public void IntialJournalAllocAmount(int intClientID)
		{
			SqlConnection cnn = new SqlConnection(Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand("",cnn);
			cmd.Parameters.Clear();

			if (cnn.State==System.Data.ConnectionState.Closed)
				cnn.Open();

            string strSQL = "UPDATE Journal SET AllocAmount = 0, DiscAmount = 0, Balance = 0 Where ClientID=" + intClientID.ToString() + " ";
			cmd.CommandText=strSQL;
			
			cmd.ExecuteNonQuery();



			cnn.Close();
			cnn.Dispose();
		}

        /// <summary>
        /// Clears the same three Journal fields on the single row whose ID is intJournalID.
        /// </summary>
        public void IntialLinkJournalAllocAmount(int intJournalID)
        {
            SqlConnection cnn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand("", cnn);
            cmd.Parameters.Clear();

            if (cnn.State == System.Data.ConnectionState.Closed)
                cnn.Open();

            string strSQL = "UPDATE Journal SET AllocAmount = 0, DiscAmount = 0, Balance = 0 Where ID=" + intJournalID.ToString() + " ";
            cmd.CommandText = strSQL;

            cmd.ExecuteNonQuery();



            cnn.Close();
            cnn.Dispose();
        }

        /// <summary>
        /// Client-wide version of the WIP step in RecalculateJournalAllocAmount, covering all
        /// parent clients and jobs and also carrying ConvDiscount into ConvAllocDisc. It runs on
        /// its own connection with no transaction, so each statement commits as it runs. It neither
        /// zeroes WIP first nor updates Journal, so rows that no scratch row matches keep whatever
        /// values they had. The finally closes the connection even when a statement throws, and the
        /// exception still reaches the caller.
        /// </summary>
        public void UpdateWIPAllocAmount(int intClientID)
        {
            SqlConnection cnn = new SqlConnection(Connection.ConnectionString);
            SqlCommand cmd = new SqlCommand("", cnn);
            cmd.Parameters.Clear();

            if (cnn.State == System.Data.ConnectionState.Closed)
                cnn.Open();

            try
            {
            string strSQL = "";
            // The client ID is part of the table name, so client 42 uses Temp_Alloc42 and runs for
            // different clients use separate tables.
            string strTblName = "Temp_Alloc" + intClientID.ToString();

            try
            {
                strSQL = "DROP TABLE " + strTblName;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }


            strSQL = "CREATE TABLE  " + strTblName + "  (ID int,TranType Varchar(20), ClientID int, JobID int, Amount numeric(16,2), Discount numeric(16,2),ConvDiscount numeric(16,2)) ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Grouping also by DocTranType can give one ID several rows. The spreading step groups
            // by ID, ClientID and JobID without the type, so those rows still all receive one
            // combined total.
            strSQL = "INSERT INTO " + strTblName + " SELECT DocID,DocTranType, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)), SUM(ABS(ConvDiscount)) FROM Allocation Where ClientID=" + intClientID.ToString() + " ";
            strSQL += "GROUP BY DocID,DocTranType, ClientID, JobID ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();
                                          
            strSQL = "INSERT INTO " + strTblName + " SELECT AdjID,AdjTranType, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)), SUM(ABS(ConvDiscount)) FROM Allocation Where ClientID=" + intClientID.ToString() + " ";
            strSQL += "GROUP BY AdjID,AdjTranType, ClientID, JobID ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();       


            // Every row of a document takes the total of its DocID and AdjID rows for the client
            // and job, so the UPDATEs below get the full total whichever row they join.
            strSQL = "UPDATE " + strTblName + " SET Amount = S.Amount, Discount = S.Discount, ConvDiscount = S.ConvDiscount FROM (SELECT ID, ClientID, JobID, SUM(Amount) AS Amount, SUM(Discount) AS Discount, SUM(ConvDiscount) AS ConvDiscount FROM " + strTblName + " GROUP BY ID, ClientID, JobID) S ";
            // Example: ID 7 with DocID-side rows of 60 and 20 and an AdjID-side row of 20 leaves
            // all three rows at Amount 100.
            strSQL += "WHERE " + strTblName + ".ID = S.ID AND " + strTblName + ".ClientID = S.ClientID AND " + strTblName + ".JobID = S.JobID ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Currency Adjustment joins the positive bill types here. Amount 100, Discount 5 and
            // ConvDiscount 2 give AllocAmount 105, AllocDisc 5 and ConvAllocDisc 2.
            strSQL = "UPDATE WIP SET WIP.AllocAmount = (" + strTblName + ".Amount + " + strTblName + ".Discount), WIP.AllocDisc = " + strTblName + ".Discount, WIP.ConvAllocDisc = " + strTblName  + ".ConvDiscount ";
            strSQL += "FROM WIP, " + strTblName + " WHERE WIP.JournalID = " + strTblName + ".ID ";
            strSQL += "AND WIP.ClientID = " + strTblName + ".ClientID AND WIP.JobID = " + strTblName + ".JobID ";
            strSQL += "AND (WIP.TranType IN ('Bill','Fees Journal','Currency Adjustment') AND WIP.GrossAmount >= 0) AND WIP.TranSubType = 'Bills Raised' ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();


            // Negative-gross Bill and Sales Credit Note rows take every value negated: -105, -5
            // and -2 for the figures above.
            strSQL = "UPDATE WIP SET WIP.AllocAmount = -(" + strTblName + ".Amount + " + strTblName + ".Discount), WIP.AllocDisc = -" + strTblName + ".Discount, WIP.ConvAllocDisc = -" + strTblName + ".ConvDiscount ";
            strSQL += "FROM WIP, " + strTblName + " WHERE WIP.JournalID = " + strTblName + ".ID ";
            strSQL += "AND WIP.ClientID = " + strTblName + ".ClientID AND WIP.JobID = " + strTblName + ".JobID ";
            strSQL += "AND (WIP.TranType IN ('Bill','Sales Credit Note') AND WIP.GrossAmount < 0) ";
            strSQL += "AND WIP.TranSubType = 'Bills Raised' ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // Receipts again leave the discount out of AllocAmount, and negative receipts below
            // take all three values negated.
            strSQL = "UPDATE WIP SET WIP.AllocAmount = " + strTblName + ".Amount, WIP.AllocDisc = " + strTblName + ".Discount, WIP.ConvAllocDisc = " + strTblName + ".ConvDiscount ";
            strSQL += "FROM WIP, " + strTblName + " WHERE WIP.JournalID = " + strTblName + ".ID ";
            strSQL += "AND WIP.ClientID = " + strTblName + ".ClientID AND WIP.JobID = " + strTblName + ".JobID ";
            strSQL += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount >= 0 ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();


            strSQL = "UPDATE WIP SET WIP.AllocAmount = -" + strTblName + ".Amount, WIP.AllocDisc = -" + strTblName + ".Discount, WIP.ConvAllocDisc = -" + strTblName + ".ConvDiscount ";
            strSQL += "FROM WIP, " + strTblName + " WHERE WIP.JournalID = " + strTblName + ".ID ";
            strSQL += "AND WIP.ClientID = " + strTblName + ".ClientID AND WIP.JobID = " + strTblName + ".JobID ";
            strSQL += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount < 0 ";
            cmd.CommandText = strSQL;
            cmd.ExecuteNonQuery();

            // The final DROP swallows its own errors, so a failure here does not reach the caller.
            try
            {
                strSQL = "DROP TABLE " + strTblName;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();
            }
            catch { }

            cmd.Dispose(); 
            }
            finally
            {
                cnn.Close();
                cnn.Dispose();
            }

        }


		#endregion


	}

		
}
