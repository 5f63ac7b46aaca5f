/*
 * Recomputes allocation totals from the Allocation table into WIP and Journal, then recomputes a
 * client's fees balance from WIP and Journal. All four methods follow the same pattern: they open
 * their own connection and reuse one command for every statement. They build permanent scratch
 * tables named after the client or journal ID, fill them with grouped sums, join them back onto
 * the live tables in UPDATE ... FROM statements, and then drop them. The methods share no state
 * except the connection string and the class settings UseCostCentre, SuspenCostCentreID and
 * strDraftBilling. UpdateJournalAllocAmount reads the WIP AllocAmount, AllocDisc and ConvAllocDisc
 * values that UpdateWIPAllocAmount writes, so the WIP pass has to run first for the journal totals
 * to be current.
 */
#region Using directives
using System;
using System.Data;
using System.Data.SqlClient;
#endregion

namespace VelroZo
{	
	/// <summary>
	/// Summary description for BillCreditNotePosting
	/// </summary>
	public partial class BillCreditNotePosting
    {
		#region Public Methods

		/// <summary>
		/// Rebuilds WIP.AllocAmount, AllocDisc and ConvAllocDisc for one client's rows. The values
		/// come from the client's Allocation rows, where each journal can appear as the document
		/// side (DocID) or the adjusting side (AdjID). WIP rows that match no scratch row, or that
		/// fall outside all four type and sign filters below, keep the values they already had.
		/// </summary>
		public void UpdateWIPAllocAmount(int intClientID)
        {
            // The connection is opened straight away and closed only after the last statement has
            // run. Every SQL step below goes through the same command object.
            SqlConnection cnSave = new SqlConnection(Connection.ConnectionString);
			SqlCommand sqlCommand = new SqlCommand("", cnSave);
            sqlCommand.Parameters.Clear();
            if (cnSave.State == System.Data.ConnectionState.Closed) cnSave.Open();
			string sqlString = "";
            // The name is built from the client ID, so client 42 uses Temp_Alloc42. It is an
            // ordinary table rather than a # temp table, so it stays in the database until it is
            // dropped.
            string strAllocWIP = "Temp_Alloc" + intClientID.ToString();
            // This DROP clears a table left over from an earlier run. On a first run the table
            // does not exist, the DROP throws, and the empty catch ignores the error so the CREATE
            // can go ahead.
            try
            {
                sqlString = "DROP TABLE " + strAllocWIP;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }
            // The ID column holds a DocID for rows from the first insert and an AdjID for rows
            // from the second. TranType holds the matching DocTranType or AdjTranType.
            sqlString = "CREATE TABLE  " + strAllocWIP + "  (ID int,TranType Varchar(20), ClientID int, JobID int, Amount numeric(16,2), Discount numeric(16,2),ConvDiscount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
			// The absolute values are summed so that signs cannot cancel out. For example,
			// allocations of -100 and 50 against DocID 10 on one job give Amount 150, not -50.
			sqlString = "INSERT INTO " + strAllocWIP + " SELECT DocID,DocTranType, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)), SUM(ABS(ConvDiscount)) FROM Allocation Where ClientID=" + intClientID.ToString() + " ";
			sqlString += "GROUP BY DocID,DocTranType, ClientID, JobID ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// A journal that is also the adjusting side of other allocations gets a second row
			// here. If journal 10 adjusts 30 on the same job, it now has rows of 150 and 30, which
			// the next update turns into 180 on both.
			sqlString = "INSERT INTO " + strAllocWIP + " SELECT AdjID,AdjTranType, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)), SUM(ABS(ConvDiscount)) FROM Allocation Where ClientID=" + intClientID.ToString() + " ";
			sqlString += "GROUP BY AdjID,AdjTranType, ClientID, JobID ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Every row of a journal takes the total of its DocID and AdjID rows for the client and
			// job, so the updates below apply the full total whichever row they join.
			sqlString = "UPDATE " + strAllocWIP + " SET Amount = S.Amount, Discount = S.Discount, ConvDiscount = S.ConvDiscount FROM (SELECT ID, ClientID, JobID, SUM(Amount) AS Amount, SUM(Discount) AS Discount, SUM(ConvDiscount) AS ConvDiscount FROM " + strAllocWIP + " GROUP BY ID, ClientID, JobID) S ";
			sqlString += "WHERE " + strAllocWIP + ".ID = S.ID AND " + strAllocWIP + ".ClientID = S.ClientID AND " + strAllocWIP + ".JobID = S.JobID ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

            // Non-negative Bills Raised rows of type Bill, Fees Journal or Currency Adjustment get
            // the allocation plus the discount as AllocAmount. With Amount 180 and Discount 5,
            // AllocAmount becomes 185 and AllocDisc becomes 5.
            sqlString = "UPDATE WIP SET WIP.AllocAmount = (" + strAllocWIP + ".Amount + " + strAllocWIP + ".Discount), WIP.AllocDisc = " + strAllocWIP + ".Discount, WIP.ConvAllocDisc = " + strAllocWIP + ".ConvDiscount ";
            sqlString += "FROM WIP, " + strAllocWIP + " WHERE WIP.JournalID = " + strAllocWIP + ".ID ";
            sqlString += "AND WIP.ClientID = " + strAllocWIP + ".ClientID AND WIP.JobID = " + strAllocWIP + ".JobID ";
            sqlString += "AND (WIP.TranType IN ('Bill','Fees Journal','Currency Adjustment') AND WIP.GrossAmount >= 0) AND WIP.TranSubType = 'Bills Raised' ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

            // Negative Bills Raised rows of type Bill or Sales Credit Note get the same totals
            // negated, so the same 180 and 5 give AllocAmount -185 and AllocDisc -5.
            sqlString = "UPDATE WIP SET WIP.AllocAmount = -(" + strAllocWIP + ".Amount + " + strAllocWIP + ".Discount), WIP.AllocDisc = -" + strAllocWIP + ".Discount, WIP.ConvAllocDisc = -" + strAllocWIP + ".ConvDiscount ";
            sqlString += "FROM WIP, " + strAllocWIP + " WHERE WIP.JournalID = " + strAllocWIP + ".ID ";
            sqlString += "AND WIP.ClientID = " + strAllocWIP + ".ClientID AND WIP.JobID = " + strAllocWIP + ".JobID ";
            sqlString += "AND (WIP.TranType IN ('Bill','Sales Credit Note') AND WIP.GrossAmount < 0) ";
            sqlString += "AND WIP.TranSubType = 'Bills Raised' ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

            // Unlike the bill cases, receipts take Amount alone, without adding the discount. The
            // discount is still written to AllocDisc and ConvAllocDisc.
            sqlString = "UPDATE WIP SET WIP.AllocAmount = " + strAllocWIP + ".Amount, WIP.AllocDisc = " + strAllocWIP + ".Discount, WIP.ConvAllocDisc = " + strAllocWIP + ".ConvDiscount ";
            sqlString += "FROM WIP, " + strAllocWIP + " WHERE WIP.JournalID = " + strAllocWIP + ".ID ";
            sqlString += "AND WIP.ClientID = " + strAllocWIP + ".ClientID AND WIP.JobID = " + strAllocWIP + ".JobID ";
            sqlString += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount >= 0 ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

            // Negative receipts get the negated Amount, Discount and ConvDiscount. This matches
            // the sign handling used for negative bills above.
            sqlString = "UPDATE WIP SET WIP.AllocAmount = -" + strAllocWIP + ".Amount, WIP.AllocDisc = -" + strAllocWIP + ".Discount, WIP.ConvAllocDisc = -" + strAllocWIP + ".ConvDiscount ";
            sqlString += "FROM WIP, " + strAllocWIP + " WHERE WIP.JournalID = " + strAllocWIP + ".ID ";
            sqlString += "AND WIP.ClientID = " + strAllocWIP + ".ClientID AND WIP.JobID = " + strAllocWIP + ".JobID ";
            sqlString += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount < 0 ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

            // The scratch table is dropped once WIP is updated. If an earlier statement threw, the
            // method exits before this point and the table stays until the next run drops it at
            // the start.
            try
            {
                sqlString = "DROP TABLE " + strAllocWIP;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            cnSave.Close();
            sqlCommand.Dispose();
		}

		/// <summary>
		/// Works in two stages. It first copies the summed WIP allocation figures onto the client's
		/// journals by Journal.ID. It then spreads each Master Control journal's totals across its
		/// Control lines in proportion to their GrossAmount. Finally it copies Journal.TranDate
		/// onto the Allocation date columns.
		/// </summary>
		public void UpdateJournalAllocAmount(int intClientID)
        {
            SqlConnection cnSave = new SqlConnection(Connection.ConnectionString);
			SqlCommand sqlCommand = new SqlCommand("", cnSave);
            sqlCommand.Parameters.Clear();
            if (cnSave.State == System.Data.ConnectionState.Closed) cnSave.Open();
			string sqlString = "";
            // The scratch tables in this method are keyed by the client ID. Each one is dropped
            // before it is created and again once it has been used.
            string strAllocJRN = "Temp_JRNAlloc" + intClientID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }
            // Both inserts below sum WIP by JournalID, one for billing types and one for receipts.
            // Each skips rows whose AllocAmount and AllocDisc are both zero, so journals with
            // nothing allocated get no row and their Journal figures are left unchanged.
            sqlString = "CREATE TABLE " + strAllocJRN + " (JournalID int, Amount numeric(16,2), Discount numeric(16,2), ConvDiscount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            //Move all the source allocations to the temp table
            sqlString = "INSERT INTO " + strAllocJRN + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal','Currency Adjustment') ";
            sqlString += "AND TranSubtype='Bills Raised' and (AllocAmount<>0 or AllocDisc <> 0)  ";
            sqlString += "and ParentClientID=" + intClientID.ToString() + " GROUP BY JournalID";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
			// Receipts are added without the Bills Raised filter. The rows are selected by
			// ParentClientID, which is the same filter the billing insert uses.
			sqlString = "INSERT INTO " + strAllocJRN +" SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Receipt')and (AllocAmount<>0 or AllocDisc <>0) and ParentClientID=" + intClientID.ToString() + " ";
			sqlString += "GROUP BY JournalID ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Each journal row whose ID matches a scratch row takes the summed amount, discount
			// and converted discount.
			sqlString = "UPDATE Journal SET Journal.AllocAmount = " + strAllocJRN + ".Amount,Journal.DiscAmount = " + strAllocJRN + ".Discount,Journal.ConvDiscAmount = " + strAllocJRN + ".ConvDiscount FROM Journal, " + strAllocJRN + " WHERE Journal.ID = " + strAllocJRN + ".JournalID ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			try
			{
				sqlString = "DROP TABLE " + strAllocJRN;
				sqlCommand.CommandText = sqlString;
				sqlCommand.ExecuteNonQuery();
			}
			catch
			{
			}

			//Now update the weighted fees
            strAllocJRN = "";
            // The weighted stage reads Journal's Master Control figures as they stand after the
            // update above, so the order of the two stages matters.
            strAllocJRN = "Temp_Journal1_" + intClientID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }
			
			sqlString = "CREATE TABLE " + strAllocJRN + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2), ConvDiscAmount numeric(16,2)) ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Master Control rows carry their own GrossAmount together with the allocation totals
			// that are to be shared out.
			sqlString = "INSERT INTO " + strAllocJRN + " SELECT TranID, TranType, GrossAmount, AllocAmount, DiscAmount,ConvDiscAmount FROM Journal ";
			sqlString += "WHERE TranSubType = 'Master Control' and ClientID=" + intClientID + " ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Control rows on the SuspenCostCentreID cost centre are added with their GrossAmount
			// negated and zero allocations. Grouping then subtracts them from the Master Control
			// gross without changing the allocation totals.
			sqlString = "INSERT INTO " + strAllocJRN + " SELECT TranID, TranType, -GrossAmount, 0, 0,0 FROM Journal ";
			sqlString += "WHERE TranSubType = 'Control' AND CostCentreID = " + SuspenCostCentreID.ToString().Trim() + " and ClientID=" + intClientID + " ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			string strJournal1 = "Temp_Journal" + intClientID.ToString();
			try
			{
				sqlString = "DROP TABLE " + strJournal1;
				sqlCommand.CommandText = sqlString;
				sqlCommand.ExecuteNonQuery();
			}
			catch
			{
			}

			sqlString = "CREATE TABLE " + strJournal1 + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2),ConvDiscAmount numeric(16,2)) ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Grouping by TranID and TranType gives one row per transaction: net gross = Master
			// gross minus suspense Control gross, with the Master allocation figures unchanged.
			// For example, Master gross 1000 and suspense gross 200 give a net gross of 800.
			sqlString = "INSERT INTO " + strJournal1 + " SELECT TranID, TranType, SUM(GrossAmount), SUM(AllocAmount), SUM(DiscAmount),SUM(ConvDiscAmount) FROM " + strAllocJRN + " GROUP BY TranID, TranType ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// Each Control line gets its share of the totals, rounded to 2 places. With a net
			// gross of 800 and AllocAmount 500, a line with gross 400 gets ROUND(0.5*500,2) = 250.
			// Because each line is rounded on its own, three equal shares of 100 come to 33.33
			// each, which sums to 99.99.
			sqlString = "UPDATE Journal SET Journal.AllocAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".AllocAmount, 2), ";
			sqlString += "Journal.DiscAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".DiscAmount, 2), ";
			sqlString += "Journal.ConvDiscAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".ConvDiscAmount, 2) ";
			sqlString += "FROM Journal, " + strJournal1 + " WHERE Journal.TranID = " + strJournal1 + ".TranID AND Journal.TranType = " + strJournal1 + ".TranType AND Journal.TranSubType = 'Control' ";
			// When UseCostCentre is "Yes", lines on the SuspenCostCentreID cost centre are left
			// out of the share. In both branches the GrossAmount <> 0 test stops a division by
			// zero.
			if (UseCostCentre == "Yes")
				sqlString += "AND " + strJournal1 + ".GrossAmount <> 0 AND Journal.CostCentreID <> " + SuspenCostCentreID.ToString().Trim() + " ";
			else
				sqlString += "AND " + strJournal1 + ".GrossAmount <> 0 ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			// When the net gross is zero the ratio cannot be formed. Every Control line of that
			// transaction, including any suspense line, then takes the full totals.
			sqlString = "UPDATE Journal SET Journal.AllocAmount = " + strJournal1 + ".AllocAmount, ";
			sqlString += "Journal.DiscAmount = " + strJournal1 + ".DiscAmount, ";
			sqlString += "Journal.ConvDiscAmount = " + strJournal1 + ".ConvDiscAmount ";
			sqlString += "FROM Journal, " + strJournal1 + " WHERE Journal.TranID = " + strJournal1 + ".TranID AND Journal.TranType = " + strJournal1 + ".TranType AND Journal.TranSubType = 'Control' ";
			sqlString += "AND " + strJournal1 + ".GrossAmount = 0 ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			try
			{
				sqlString = "DROP TABLE " + strAllocJRN;
				sqlCommand.CommandText = sqlString;
				sqlCommand.ExecuteNonQuery();
			}
			catch
			{
			}

			try
			{
				sqlString = "DROP TABLE " + strJournal1;
				sqlCommand.CommandText = sqlString;
				sqlCommand.ExecuteNonQuery();
			}
			catch
			{
			}

			// These two date updates are not limited to the client. They touch every Allocation
			// row whose AdjTranDate or DocTranDate differs from its journal's TranDate.
			sqlString = "UPDATE Allocation SET AdjTranDate = Trandate FROM Journal WHERE Journal.ID = Allocation.AdjID AND AdjTranDate <> TranDate ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();

			sqlString = "UPDATE Allocation SET DocTranDate = TranDate FROM Journal WHERE Journal.ID = Allocation.DocID AND DocTranDate <> TranDate ";
			sqlCommand.CommandText = sqlString;
			sqlCommand.ExecuteNonQuery();
            cnSave.Close();
            sqlCommand.Dispose();
            
		}

        /// <summary>
        /// Does the same as UpdateJournalAllocAmount, but the first stage is limited to one journal
        /// (intJournalID) instead of every journal for the client. The weighted stage and the date
        /// sync are the same as there.
        /// </summary>
        public void UpdateLinkedJournalAllocAmount(int intJournalID, int intClientID)
        {
            SqlConnection cnSave = new SqlConnection(Connection.ConnectionString);
            SqlCommand sqlCommand = new SqlCommand("", cnSave);
            sqlCommand.Parameters.Clear();
            if (cnSave.State == System.Data.ConnectionState.Closed) cnSave.Open();

            string sqlString = "";
            // The scratch table names come from the journal ID, so they differ from the
            // Temp_JRNAlloc and Temp_Journal names that are keyed by client ID.
            string strAllocJRN = "Temp_LJRNAlloc" + intJournalID.ToString();

            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            sqlString = "CREATE TABLE " + strAllocJRN + " (JournalID int, Amount numeric(16,2), Discount numeric(16,2), ConvDiscount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            // Only WIP rows for intJournalID are summed, so the Journal update below changes at
            // most that journal's row.
            sqlString = "INSERT INTO " + strAllocJRN + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal','Currency Adjustment') ";
            sqlString += "AND TranSubtype='Bills Raised' and (AllocAmount<>0 or AllocDisc <> 0)  ";
            sqlString += "and JournalID=" + intJournalID.ToString() + " GROUP BY JournalID";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "INSERT INTO " + strAllocJRN + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Receipt')and (AllocAmount<>0 or AllocDisc <>0) and JournalID=" + intJournalID.ToString() + " ";
            sqlString += "GROUP BY JournalID ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "UPDATE Journal SET Journal.AllocAmount = " + strAllocJRN + ".Amount,Journal.DiscAmount = " + strAllocJRN + ".Discount,Journal.ConvDiscAmount = " + strAllocJRN + ".ConvDiscount FROM Journal, " + strAllocJRN + " WHERE Journal.ID = " + strAllocJRN + ".JournalID ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }


            //Now update the weighted fees
            strAllocJRN = "";
            strAllocJRN = "Temp_LJournal1_" + intJournalID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            sqlString = "CREATE TABLE " + strAllocJRN + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2), ConvDiscAmount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            // From here on the filter is intClientID again. The proportional spread therefore
            // recomputes the Control lines of all the client's Master Control transactions, not
            // just the linked journal.
            sqlString = "INSERT INTO " + strAllocJRN + " SELECT TranID, TranType, GrossAmount, AllocAmount, DiscAmount,ConvDiscAmount FROM Journal ";
            sqlString += "WHERE TranSubType = 'Master Control' and ClientID=" + intClientID + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "INSERT INTO " + strAllocJRN + " SELECT TranID, TranType, -GrossAmount, 0, 0,0 FROM Journal ";
            sqlString += "WHERE TranSubType = 'Control' AND CostCentreID = " + SuspenCostCentreID.ToString().Trim() + " and ClientID=" + intClientID + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            string strJournal1 = "Temp_LJournal_" + intJournalID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strJournal1;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            sqlString = "CREATE TABLE " + strJournal1 + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2),ConvDiscAmount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "INSERT INTO " + strJournal1 + " SELECT TranID, TranType, SUM(GrossAmount), SUM(AllocAmount), SUM(DiscAmount),SUM(ConvDiscAmount) FROM " + strAllocJRN + " GROUP BY TranID, TranType ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "UPDATE Journal SET Journal.AllocAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".AllocAmount, 2), ";
            sqlString += "Journal.DiscAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".DiscAmount, 2), ";
            sqlString += "Journal.ConvDiscAmount = ROUND((Journal.GrossAmount / " + strJournal1 + ".GrossAmount) * " + strJournal1 + ".ConvDiscAmount, 2) ";
            sqlString += "FROM Journal, " + strJournal1 + " WHERE Journal.TranID = " + strJournal1 + ".TranID AND Journal.TranType = " + strJournal1 + ".TranType AND Journal.TranSubType = 'Control' ";
            if (UseCostCentre == "Yes")
                sqlString += "AND " + strJournal1 + ".GrossAmount <> 0 AND Journal.CostCentreID <> " + SuspenCostCentreID.ToString().Trim() + " ";
            else
                sqlString += "AND " + strJournal1 + ".GrossAmount <> 0 ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "UPDATE Journal SET Journal.AllocAmount = " + strJournal1 + ".AllocAmount, ";
            sqlString += "Journal.DiscAmount = " + strJournal1 + ".DiscAmount, ";
            sqlString += "Journal.ConvDiscAmount = " + strJournal1 + ".ConvDiscAmount ";
            sqlString += "FROM Journal, " + strJournal1 + " WHERE Journal.TranID = " + strJournal1 + ".TranID AND Journal.TranType = " + strJournal1 + ".TranType AND Journal.TranSubType = 'Control' ";
            sqlString += "AND " + strJournal1 + ".GrossAmount = 0 ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            try
            {
                sqlString = "DROP TABLE " + strAllocJRN;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            try
            {
                sqlString = "DROP TABLE " + strJournal1;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            sqlString = "UPDATE Allocation SET AdjTranDate = Trandate FROM Journal WHERE Journal.ID = Allocation.AdjID AND AdjTranDate <> TranDate ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            sqlString = "UPDATE Allocation SET DocTranDate = TranDate FROM Journal WHERE Journal.ID = Allocation.DocID AND DocTranDate <> TranDate ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            cnSave.Close();
            sqlCommand.Dispose();
        }

		/// <summary>
		/// Works out the client's fees balance as the total of four partial sums placed in one
		/// scratch table, and writes it to Client.FeesBalance. Each partial sum adds one row even
		/// when no rows match; that row holds NULL.
		/// </summary>
		public void UpdateClientFeesBalance(int intClientID)
		{
            SqlConnection cnSave = new SqlConnection(Connection.ConnectionString);
			SqlCommand sqlCommand = new SqlCommand("", cnSave);
            sqlCommand.Parameters.Clear();
            if (cnSave.State == System.Data.ConnectionState.Closed) cnSave.Open();
			string sqlString = string.Empty;
            string strCFees = "Temp_CFees" + intClientID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strCFees;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }
            sqlString = "CREATE TABLE " + strCFees + " (Amount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            // Bills and sales credit notes add their signed GrossAmount. Only Bills Raised rows
            // under the parent client are included.
            sqlString = "INSERT INTO " + strCFees + " SELECT SUM(GrossAmount) FROM WIP ";
            sqlString += "WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
            // When strDraftBilling is "Yes", only rows whose SignedOff is 'Yes', NULL or empty are
            // counted.
            if (strDraftBilling == "Yes")
                sqlString += "And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
            sqlString += "And ParentClientID = " + intClientID.ToString() + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            // Receipts reduce the balance by their gross plus discount. A receipt with GrossAmount
            // 600 and AllocDisc 20 adds -620.
            sqlString = "INSERT INTO " + strCFees + " SELECT SUM(-GrossAmount-AllocDisc) FROM WIP ";
            sqlString += "WHERE TranType = 'Receipt' ";
            sqlString += "AND ParentClientID = " + intClientID.ToString() + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            // Fees Journal and Currency Adjustment Master Control rows with a non-zero Debit add
            // their GrossAmount. The next insert subtracts the GrossAmount of rows with a non-zero
            // Credit, so a row with both set is counted in both.
            sqlString = "INSERT INTO " + strCFees + " SELECT SUM(GrossAmount) FROM Journal ";
            sqlString += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            sqlString += "AND Debit <> 0 ";
            sqlString += "And ClientID = " + intClientID.ToString() + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO " + strCFees + " SELECT SUM(-GrossAmount) FROM Journal ";
            sqlString += "WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            sqlString += "AND Credit <> 0 ";
            sqlString += "And ClientID = " + intClientID.ToString() + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            string strBalance = "Temp_Balance" + intClientID.ToString();
            try
            {
                sqlString = "DROP TABLE " + strBalance;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }
            sqlString = "CREATE TABLE " + strBalance + " (Amount numeric(16,2)) ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            // DoEvents processes pending Windows Forms messages on the calling thread before the
            // summing step runs.
            System.Windows.Forms.Application.DoEvents();
            // SUM ignores the NULL rows left by empty partial sums, and this insert always adds
            // exactly one row. If all four partial sums are NULL, that row is NULL as well.
            sqlString = "INSERT INTO " + strBalance + " SELECT SUM(Amount) FROM " + strCFees + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();
            try
            {
                sqlString = "DROP TABLE " + strCFees;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }


            // The scratch table holds exactly one row, so the join gives one pair. The client's
            // FeesBalance is set to that total, and it becomes NULL if nothing was summed.
            sqlString = "UPDATE Client SET Client.FeesBalance = " + strBalance + ".Amount ";
            sqlString += "FROM Client, " + strBalance + " WHERE Client.ID = " + intClientID.ToString() + " ";
            sqlCommand.CommandText = sqlString;
            sqlCommand.ExecuteNonQuery();

            try
            {
                sqlString = "DROP TABLE " + strBalance;
                sqlCommand.CommandText = sqlString;
                sqlCommand.ExecuteNonQuery();
            }
            catch
            {
            }

            cnSave.Close();
			sqlCommand.Dispose();
            sqlCommand.Cancel();
		}

		#endregion
	}
}
