/*
 * Rebuilds derived money columns in the database and manages the record locks and VAT date lookup
 * for a fees journal. The first two methods copy allocated amounts and discounts from WIP onto
 * Journal lines, then share each master line's totals across its control lines in proportion to
 * gross amount. The next two methods sum bills, receipts and sundry journals into a fees balance
 * for a client or for each of its jobs. Every rebuild step works through scratch tables named
 * after the client or journal ID, and drops them when done. Each rebuild method opens its own
 * connection from this.Connection's connection string, while GetVATDate uses this.Connection
 * directly.
 */
using System;
using DevExpress.XtraEditors ;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;



namespace VelroZo
{
	public partial class FeesJournal
	{   
        /// <summary>
        /// Works in two phases that must run in this order. The first writes WIP allocation totals
        /// onto Journal rows. The second reads the Master Control rows' totals, which the first
        /// phase may just have written, and shares them across the matching Control rows. Last, it
        /// copies journal dates into Allocation. Any SQL error outside the guarded DROP statements
        /// propagates to the caller, and scratch tables created before that point are left in
        /// place.
        /// </summary>
        public void UpdateJournalAllocAmount(int intClientID)
        {
            // The connection is opened here and is disposed when the method returns.
            // Disposing the command does not close it.
            SqlConnection Cnn41 = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand Cmd41 = new SqlCommand("", Cnn41);
            Cmd41.Parameters.Clear();
            if (Cnn41.State == ConnectionState.Closed) Cnn41.Open();
            try
            {
            //Start UPDATE Temporary Files

            //UPDATE WIP table with Allocated Amt and Discount
            //Create table Temp_JRNAlloclient
            string strSQL = "";
            // The client ID is added to the name so that runs for different clients use different
            // tables. The table is dropped first so that one left over from an interrupted run
            // does not make the CREATE fail.
            String strTempJournal1 = "Temp_JRNAlloc" + intClientID.ToString();
            // When the table does not exist, DROP raises an error, which is ignored here on
            // purpose.
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempJournal1 + " (JournalID int, Amount numeric(16,2), Discount numeric(16,2), ConvDiscount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //wip credit for alloc Amount
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal','Currency Adjustment') ";
            // Only bill-type rows under 'Bills Raised' with a nonzero amount or discount are
            // counted. A Journal row with no qualifying WIP rows matches nothing in the update
            // below, so it keeps its stored amounts.
            strSQL = strSQL + "AND TranSubtype='Bills Raised' and (AllocAmount<>0 or AllocDisc <> 0)  ";
            strSQL = strSQL + "and ParentClientID=" + intClientID.ToString() + " GROUP BY JournalID";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //WIP Debit for alloc Amount and correspond discount
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Receipt')and (AllocAmount<>0 or AllocDisc <>0) and ParentClientID=" + intClientID.ToString() + " ";
            strSQL = strSQL + "GROUP BY JournalID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Update Journal table for Alloc Amount, discount and conv disc amount
            strSQL = "UPDATE Journal SET Journal.AllocAmount = " + strTempJournal1 + ".Amount,Journal.DiscAmount = " + strTempJournal1 + ".Discount,Journal.ConvDiscAmount = " + strTempJournal1 + ".ConvDiscount " +
                        "FROM Journal, " + strTempJournal1 + " WHERE Journal.ID = " + strTempJournal1 + ".JournalID ";
            // The join is on Journal.ID, the row key, and not on TranID, so each WIP JournalID
            // updates exactly one Journal row.
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }





            //Update Allocation Amounts
            strTempJournal1 = "";
            // Second phase. This scratch table holds, per transaction, the master totals plus
            // negated suspense-line gross amounts, so that a later sum gives the gross still to be
            // shared out.
            strTempJournal1 = "Temp_Journal1_" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }

            strSQL = "CREATE TABLE " + strTempJournal1 + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2), ConvDiscAmount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            // Every Master Control row in Journal is copied, whatever its client, with the
            // allocation totals the first phase may just have set.
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT TranID, TranType, GrossAmount, AllocAmount, DiscAmount,ConvDiscAmount FROM Journal ";
            strSQL = strSQL + "WHERE TranSubType = 'Master Control' ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            // Control lines posted to the suspense cost centre go in with negated gross and zero
            // amounts, so grouping subtracts their gross from the master gross without changing
            // the allocation totals.
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT TranID, TranType, -GrossAmount, 0, 0,0 FROM Journal ";
            strSQL = strSQL + "WHERE TranSubType = 'Control' AND CostCentreID = " + this.SuspenCostCentreID.ToString().Trim() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            String strTempJournal = "Temp_Journal" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempJournal + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2),ConvDiscAmount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            // Example: a master row with gross 1000 and allocated 600, plus one suspense control
            // line of gross 200, groups to one row with gross 800 and allocated 600.
            strSQL = "INSERT INTO " + strTempJournal + " SELECT TranID, TranType, SUM(GrossAmount), SUM(AllocAmount), SUM(DiscAmount),SUM(ConvDiscAmount) FROM " + strTempJournal1 + " GROUP BY TranID, TranType ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            // Each Control line gets its share of the grouped totals, in proportion to its gross,
            // rounded to 2 places. With the grouped row above, a control line of gross 400 gets
            // ROUND(400/800*600, 2) = 300. Rounding each line separately means the shares can
            // differ from the total by a few pence.
            strSQL = "UPDATE Journal SET Journal.AllocAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".AllocAmount, 2), ";
            strSQL = strSQL + "Journal.DiscAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".DiscAmount, 2), ";
            strSQL = strSQL + "Journal.ConvDiscAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".ConvDiscAmount, 2) ";
            strSQL = strSQL + "FROM Journal, " + strTempJournal + " WHERE Journal.TranID = " + strTempJournal + ".TranID AND Journal.TranType = " + strTempJournal + ".TranType AND Journal.TranSubType = 'Control' ";
            // When cost centres are in use, suspense-centre control lines get no share here and
            // keep their stored values. The GrossAmount <> 0 test keeps the division from being by
            // zero.
            if (UseCostCentre == "Yes")
            {
                strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount <> 0 AND Journal.CostCentreID <> " + this.SuspenCostCentreID.ToString().Trim() + " ";
            }
            else
                strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount <> 0 ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            // Where the net gross is zero, no ratio can be formed, so every matching Control line,
            // including any suspense-centre line, receives the full totals unchanged.
            strSQL = "UPDATE Journal SET Journal.AllocAmount = " + strTempJournal + ".AllocAmount, ";
            strSQL = strSQL + "Journal.DiscAmount = " + strTempJournal + ".DiscAmount, ";
            strSQL = strSQL + "Journal.ConvDiscAmount = " + strTempJournal + ".ConvDiscAmount ";
            strSQL = strSQL + "FROM Journal, " + strTempJournal + " WHERE Journal.TranID = " + strTempJournal + ".TranID AND Journal.TranType = " + strTempJournal + ".TranType AND Journal.TranSubType = 'Control' ";
            strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount = 0 ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            try
            {
                strSQL = "DROP TABLE " + strTempJournal;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            // Copies each journal's TranDate into Allocation rows that point at it as the
            // adjusting entry, and then, in the next statement, as the document. This runs over
            // the whole Allocation table, not just this client's rows.
            strSQL = "UPDATE Allocation SET AdjTranDate = Trandate FROM Journal WHERE Journal.ID = Allocation.AdjID AND AdjTranDate <> TranDate ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "UPDATE Allocation SET DocTranDate = TranDate FROM Journal WHERE Journal.ID = Allocation.DocID AND DocTranDate <> TranDate ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            //End UPDATE Temporary Files
            Cmd41.Dispose();
            }
            finally
            {
                Cnn41.Dispose();
            }
        }

        /// <summary>
        /// Repeats UpdateJournalAllocAmount's steps for the journal intJournalID. The first phase
        /// reads only that journal's WIP rows. The second phase is limited by Journal.ClientID =
        /// intClientID instead of covering every client. The scratch tables are keyed by journal
        /// ID, so their names differ from the client-keyed ones.
        /// </summary>
        public void UpdateLinkJournalAllocAmount(int intJournalID, int intClientID)
        {
            SqlConnection Cnn41 = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand Cmd41 = new SqlCommand("", Cnn41);
            Cmd41.Parameters.Clear();
            if (Cnn41.State == ConnectionState.Closed) Cnn41.Open();
            try
            {
            //Start UPDATE Temporary Files

            //UPDATE WIP table with Allocated Amt and Discount
            //Create table Temp_JRNAlloclient
            string strSQL = "";
            // The 'L' prefix and the journal ID keep these names apart from the client-keyed
            // tables of the method above.
            String strTempJournal1 = "Temp_LJRNAlloc" + intJournalID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempJournal1 + " (JournalID int, Amount numeric(16,2), Discount numeric(16,2), ConvDiscount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //wip credit for alloc Amount
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal','Currency Adjustment') ";
            strSQL = strSQL + "AND TranSubtype='Bills Raised' and (AllocAmount<>0 or AllocDisc <> 0)  ";
            // Only WIP rows for this one journal are summed, so the update below changes at most
            // that one Journal row.
            strSQL = strSQL + "and JournalID=" + intJournalID.ToString() + " GROUP BY JournalID";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //WIP Debit for alloc Amount and correspond discount
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc), SUM(ConvAllocDisc) FROM WIP where TranType IN ('Receipt')and (AllocAmount<>0 or AllocDisc <>0) and JournalID=" + intJournalID.ToString() + " ";
            strSQL = strSQL + "GROUP BY JournalID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Update Journal table for Alloc Amount, discount and conv disc amount
            strSQL = "UPDATE Journal SET Journal.AllocAmount = " + strTempJournal1 + ".Amount,Journal.DiscAmount = " + strTempJournal1 + ".Discount,Journal.ConvDiscAmount = " + strTempJournal1 + ".ConvDiscount " +
                        "FROM Journal, " + strTempJournal1 + " WHERE Journal.ID = " + strTempJournal1 + ".JournalID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }





            //Update Allocation Amounts
            strTempJournal1 = "";
            strTempJournal1 = "Temp_LJournal1_" + intJournalID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }

            strSQL = "CREATE TABLE " + strTempJournal1 + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2), ConvDiscAmount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT TranID, TranType, GrossAmount, AllocAmount, DiscAmount,ConvDiscAmount FROM Journal ";
            // Here master and suspense rows are picked by Journal.ClientID, whereas the first
            // phase above picks WIP rows by JournalID.
            strSQL = strSQL + "WHERE TranSubType = 'Master Control'  and ClientID=" + intClientID + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "INSERT INTO " + strTempJournal1 + " SELECT TranID, TranType, -GrossAmount, 0, 0,0 FROM Journal ";
            strSQL = strSQL + "WHERE TranSubType = 'Control' AND CostCentreID = " + this.SuspenCostCentreID.ToString().Trim() + " and ClientID=" + intClientID + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            String strTempJournal = "Temp_LJournal_" + intJournalID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempJournal + " (TranID int, TranType Varchar(20), GrossAmount numeric(16,2), AllocAmount numeric(16,2), DiscAmount numeric(16,2),ConvDiscAmount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "INSERT INTO " + strTempJournal + " SELECT TranID, TranType, SUM(GrossAmount), SUM(AllocAmount), SUM(DiscAmount),SUM(ConvDiscAmount) FROM " + strTempJournal1 + " GROUP BY TranID, TranType ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "UPDATE Journal SET Journal.AllocAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".AllocAmount, 2), ";
            strSQL = strSQL + "Journal.DiscAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".DiscAmount, 2), ";
            strSQL = strSQL + "Journal.ConvDiscAmount = ROUND((Journal.GrossAmount / " + strTempJournal + ".GrossAmount) * " + strTempJournal + ".ConvDiscAmount, 2) ";
            strSQL = strSQL + "FROM Journal, " + strTempJournal + " WHERE Journal.TranID = " + strTempJournal + ".TranID AND Journal.TranType = " + strTempJournal + ".TranType AND Journal.TranSubType = 'Control' ";
            if (UseCostCentre == "Yes")
            {
                strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount <> 0 AND Journal.CostCentreID <> " + this.SuspenCostCentreID.ToString().Trim() + " ";
            }
            else
                strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount <> 0 ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "UPDATE Journal SET Journal.AllocAmount = " + strTempJournal + ".AllocAmount, ";
            strSQL = strSQL + "Journal.DiscAmount = " + strTempJournal + ".DiscAmount, ";
            strSQL = strSQL + "Journal.ConvDiscAmount = " + strTempJournal + ".ConvDiscAmount ";
            strSQL = strSQL + "FROM Journal, " + strTempJournal + " WHERE Journal.TranID = " + strTempJournal + ".TranID AND Journal.TranType = " + strTempJournal + ".TranType AND Journal.TranSubType = 'Control' ";
            strSQL = strSQL + "AND " + strTempJournal + ".GrossAmount = 0 ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempJournal1;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            try
            {
                strSQL = "DROP TABLE " + strTempJournal;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            // Like the date copy in UpdateJournalAllocAmount, these two statements cover the whole
            // Allocation table, not just this journal.
            strSQL = "UPDATE Allocation SET AdjTranDate = Trandate FROM Journal WHERE Journal.ID = Allocation.AdjID AND AdjTranDate <> TranDate ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            strSQL = "UPDATE Allocation SET DocTranDate = TranDate FROM Journal WHERE Journal.ID = Allocation.DocID AND DocTranDate <> TranDate ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            //End UPDATE Temporary Files
            Cmd41.Dispose();
            }
            finally
            {
                Cnn41.Dispose();
            }
        }


        /// <summary>
        /// Sets Client.FeesBalance for one client to bills raised plus sundry debits, minus
        /// receipts and sundry credits. Each of the four sums goes into a scratch table as one row,
        /// and the rows are then added up. WIP rows are picked by ParentClientID and Journal rows
        /// by ClientID.
        /// </summary>
        public void UpdateClientFeesBalance(int intClientID)
        {
            SqlConnection Cnn41 = new SqlConnection(Connection.ConnectionString);
            SqlCommand Cmd41 = new SqlCommand("", Cnn41);
            Cmd41.Parameters.Clear();
            if (Cnn41.State == ConnectionState.Closed) Cnn41.Open();
            try
            {
            //Start UPDATE Temporary Files

            //Create tables for this saction
            string strSQL = string.Empty;
            // UpdateClientJobFeesBalance uses the same Temp_CFees and Temp_Balance names for the
            // same client ID, with a different column layout. Each method drops any existing table
            // first, so running both at once for one client would clash.
            String strTempCFees = "Temp_CFees" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempCFees;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempCFees + " (Amount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of Bills Raised
            strSQL = "INSERT INTO " + strTempCFees + " SELECT SUM(GrossAmount) FROM WIP ";
            strSQL = strSQL + "WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
            // With draft billing on, only bills marked signed off, or with no sign-off value,
            // count towards the balance.
            if (DraftBilling == "Yes")
            { 
                strSQL = strSQL + "And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
            }
            strSQL = strSQL + "And ParentClientID = " + intClientID.ToString() + " ";

            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of receipts
            strSQL = "INSERT INTO " + strTempCFees + " SELECT SUM(-GrossAmount-AllocDisc) FROM WIP ";
            // Receipts are added as -(GrossAmount + AllocDisc). Example: GrossAmount 500 and
            // AllocDisc 20 give -520, so the discount given on a receipt also lowers the balance.
            strSQL = strSQL + "WHERE TranType = 'Receipt' ";
            strSQL = strSQL + "AND ParentClientID = " + intClientID.ToString() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of sundry debits
            strSQL = "INSERT INTO " + strTempCFees + " SELECT SUM(GrossAmount) FROM Journal ";
            // Master Control fees journals and currency adjustments with a nonzero Debit add their
            // gross. The next statement subtracts the gross of those with a nonzero Credit.
            strSQL = strSQL + "WHERE TranType in ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Debit <> 0 ";
            strSQL = strSQL + "And ClientID = " + intClientID.ToString() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of sundry credits
            strSQL = "INSERT INTO " + strTempCFees + " SELECT SUM(-GrossAmount) FROM Journal ";
            strSQL = strSQL + "WHERE TranType in ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Credit <> 0 ";
            strSQL = strSQL + "And ClientID = " + intClientID.ToString() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            String strTempBalance = "Temp_Balance" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempBalance;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempBalance + " (Amount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Caculate balance
            System.Windows.Forms.Application.DoEvents();
            // A SUM over no rows gives NULL, so a step with nothing to add inserts a NULL row.
            // SUM(Amount) here skips those rows. If all four are NULL, the balance row and then
            // Client.FeesBalance become NULL, not zero.
            strSQL = "INSERT INTO " + strTempBalance + " SELECT SUM(Amount) FROM " + strTempCFees + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempCFees;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            //Update client table with balance
            strSQL = "UPDATE Client SET Client.FeesBalance = " + strTempBalance + ".Amount ";
            // The scratch table has exactly one row, so the join only supplies the value, and the
            // WHERE clause picks the single client row.
            strSQL = strSQL + "FROM Client, " + strTempBalance + " WHERE Client.ID = " + intClientID.ToString() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempBalance;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }

            //End UPDATE Temporary Files
            Cmd41.Dispose();
            Cmd41.Cancel();
            }
            finally
            {
                Cnn41.Dispose();
            }

        }


        /// <summary>
        /// Does the same as UpdateClientFeesBalance but groups by JobID and writes Job.FeesBalance
        /// for each of the client's jobs. WIP rows here are picked by ClientID, not ParentClientID.
        /// </summary>
        public void UpdateClientJobFeesBalance(int intClientID)
        {
            SqlConnection Cnn41 = new SqlConnection(Connection.ConnectionString);
            SqlCommand Cmd41 = new SqlCommand("", Cnn41);
            Cmd41.Parameters.Clear();
            if (Cnn41.State == ConnectionState.Closed) Cnn41.Open();
            try
            {
            //Start UPDATE Temporary Files

            //Create tables for this saction
            string strSQL = string.Empty;
            String strTempCFees = "Temp_CFees" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempCFees;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            strSQL = "CREATE TABLE " + strTempCFees + " (JobID int, Amount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of Bills Raised
            strSQL = "INSERT INTO " + strTempCFees + " SELECT JobID, SUM(GrossAmount) FROM WIP ";
            strSQL = strSQL + "WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
            if (DraftBilling == "Yes")
            { 
                strSQL = strSQL + "And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
            }
            // Bill rows are grouped by JobID with no JobID filter. The receipts below require
            // JobID > 0, so receipts without a job count towards no job balance.
            strSQL = strSQL + "and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of receipts
            strSQL = "INSERT INTO " + strTempCFees + " SELECT JobID, SUM(-GrossAmount-AllocDisc) FROM WIP ";
            strSQL = strSQL + "WHERE TranType = 'Receipt' ";
            strSQL = strSQL + "AND JobID > 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of sundry debits
            strSQL = "INSERT INTO " + strTempCFees + " SELECT JobID, SUM(GrossAmount) FROM Journal ";
            strSQL = strSQL + "WHERE TranType in ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Debit <> 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Get total of sundry credits
            strSQL = "INSERT INTO " + strTempCFees + " SELECT JobID, SUM(-GrossAmount) FROM Journal ";
            strSQL = strSQL + "WHERE TranType in ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
            strSQL = strSQL + "AND Credit <> 0 and ClientID = " + intClientID.ToString() + " GROUP BY JobID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();

            String strTempBalance = "Temp_Balance" + intClientID.ToString();
            try
            {
                strSQL = "DROP TABLE " + strTempBalance;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            // Each job's four partial sums are added into one row per JobID. As in the client
            // method, NULL sums are skipped.
            strSQL = "CREATE TABLE " + strTempBalance + " (JobID int, Amount numeric(16,2)) ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            //Caculate balance
            strSQL = "INSERT INTO " + strTempBalance + " SELECT JobID, SUM(Amount) FROM " + strTempCFees + " GROUP BY JobID ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempCFees;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }
            //Update job table with balance
            strSQL = "UPDATE Job SET Job.FeesBalance = " + strTempBalance + ".Amount ";
            // Only jobs with a row in the scratch table are updated. A job with no bills, receipts
            // or sundry journals keeps its stored FeesBalance, and a NULL JobID group matches no
            // job.
            strSQL = strSQL + "FROM Job, " + strTempBalance + " WHERE Job.ID = " + strTempBalance + ".JobID and Job.ClientID = " + intClientID.ToString() + " ";
            Cmd41.CommandText = strSQL;
            Cmd41.ExecuteNonQuery();
            try
            {
                strSQL = "DROP TABLE " + strTempBalance;
                Cmd41.CommandText = strSQL;
                Cmd41.ExecuteNonQuery();
            }
            catch { }

            //End UPDATE Temporary Files
            Cmd41.Dispose();
            Cmd41.Cancel();
            }
            finally
            {
                Cnn41.Dispose();
            }

        }


        #region Other Classes Method
        /// <summary>
        /// Returns 0 whenever the conversion throws, for example for DBNull or text that is not a
        /// number, so a failed value cannot be told apart from a real zero.
        /// </summary>
        private double SetDoubleValue(object Val){
            double ReturnDouble = 0;
            try{
                ReturnDouble = Convert.ToDouble(Val);
            }
            catch{}
            return ReturnDouble;
        }

        /// <summary>
        /// When the conversion throws, this returns year 1, January 1, which equals
        /// DateTime.MinValue, so callers must treat that value as "no date".
        /// </summary>
        private DateTime SetDateTimeValue(object Val){
            DateTime ReturnDate = new DateTime(1, 1, 1);
            try{
                ReturnDate = Convert.ToDateTime(Val);
            }
            catch{}
            return ReturnDate;
        }

        /// <summary>
        /// Falls back to 0 when the conversion throws. Convert.ToInt32 rounds a double to the
        /// nearest even integer, so 2.5 becomes 2 and 3.5 becomes 4, while the text "3.7" throws
        /// and gives 0.
        /// </summary>
        private int SetIntegerValue(object Val){
            int ReturnInt = 0;
            try{
                ReturnInt = Convert.ToInt32(Val);
            }
            catch{}
            return ReturnInt;
        }

        #endregion

        /// <summary>
        /// Takes a "BI" lock on the journal and then a "CA" lock on the client, skipping either one
        /// whose ID is not positive. If the client lock fails, the journal lock just taken is
        /// released, so the caller holds both locks or neither. Returns true only when neither step
        /// fails.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnReturnCode;
                UserLock clsLock = new UserLock();
                clsLock.Connection = this.Connection;
                clsLock.UserID = this.UserID;
                if (this.intID > 0)
                {
                    try
                    {
                        clsLock.LockCode = "BI";
                        clsLock.LockUNO = this.ID;
                        blnReturnCode = clsLock.Insertlock();
                        if (blnReturnCode == false)
                        {
                            // UserLock's message is followed directly by the object text, so the
                            // wording of clsLock.ErrorMsg must end in a way that reads on into it.
                            this.ErrorMsg = clsLock.ErrorMsg + "this Fees Journal";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                if (this.intClientID > 0)
                {
                    try
                    {
                        clsLock.LockCode = "CA";
                        clsLock.LockUNO = this.ClientID;
                        blnReturnCode = clsLock.Insertlock();
                        if (blnReturnCode == false)
                        {
                            // Rolls back the journal lock before reporting the client lock
                            // failure.
                            if (this.intID > 0)
                            {
                                clsLock.LockCode = "BI";
                                clsLock.LockUNO = this.ID;
                                clsLock.Releaselock();
                            }
                            this.ErrorMsg = clsLock.ErrorMsg + "this Client";
                            return false;
                        }
                    }
                    catch
                    {
                        if (this.intID > 0)
                        {
                            clsLock.LockCode = "BI";
                            clsLock.LockUNO = this.ID;
                            clsLock.Releaselock();
                        }
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Takes no lock. It asks UserLock about the "CA" lock on the client and fails, with a
        /// message, when that check returns true. In every other case it returns true.
        /// </summary>
        public bool SetAllocLock()
        {
            try
            {
                bool blnReturnCode;
                UserLock clsLock = new UserLock();
                clsLock.Connection = this.Connection;
                clsLock.UserID = this.intUserID;
                clsLock.LockCode = "CA";
                clsLock.LockUNO = this.intClientID;
                blnReturnCode = clsLock.CheckIfItemAlreadyLockedBySameUser();
                if (blnReturnCode == true)
                {
                    this.ErrorMsg = clsLock.ErrorMsg + "this Client";
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the "BI" lock on this.ID and then the "CA" lock on the client. Unlike SetLock,
        /// it does not check that either ID is positive first. If the first release fails, it
        /// returns at once and the client lock is left as it was.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnReturnCode;
                UserLock clsLock = new UserLock();
                clsLock.Connection = this.Connection;
                clsLock.UserID = this.UserID;
                try
                {
                    clsLock.LockCode = "BI";
                    clsLock.LockUNO = this.ID;
                    blnReturnCode = clsLock.Releaselock();
                    if (blnReturnCode == false)
                    {
                        this.ErrorMsg = clsLock.ErrorMsg + "this Bill";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                try
                {
                    clsLock.LockCode = "CA";
                    clsLock.LockUNO = this.intClientID;
                    blnReturnCode = clsLock.Releaselock();
                    if (blnReturnCode == false)
                    {
                        this.ErrorMsg = clsLock.ErrorMsg + "this Client";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                this.ErrorMsg = ex.ToString();
                return false;
            }
        }



        /// <summary>
        /// Looks up the VAT date of a fees journal by TranID. It returns DateTime.MinValue when
        /// there is no row, or when a SqlException occurs, in which case the message goes into
        /// strErrMsg. It shows a wait cursor while running.
        /// </summary>
        public DateTime GetVATDate(int TranID)
        {

            // Convert.ToDateTime(null) returns DateTime.MinValue, which is the "not found" value.
            DateTime dtDate = Convert.ToDateTime(null);
                Cursor.Current = Cursors.WaitCursor;
                string strSQL = "select VatDate from Journal where TranID=@TranID and TranType='Fees Journal' and VatDate is not null ";
                SqlCommand cmdCommand = new SqlCommand(strSQL, this.Connection);
                cmdCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                cmdCommand.Parameters["@TranID"].Value = TranID;
                try
                {
                    if (this.Connection.State == ConnectionState.Closed)
                    {
                        this.Connection.Open();
                    }

                    SqlDataReader dtrReader = null;

                    dtrReader = cmdCommand.ExecuteReader();
                    // If several Journal lines share the TranID, each read overwrites dtDate, so
                    // the last row returned wins.
                    while (dtrReader.Read())
                    {
                        dtDate = Convert.ToDateTime(dtrReader["VATDate"].ToString());
                    }

                    //close the reader
                    dtrReader.Close();
                    cmdCommand.Dispose();
                    Cursor.Current = Cursors.Default;

                    // On success, this.Connection is left open, so later callers may find it
                    // already open.
                    return dtDate;
                }
                catch (SqlException Err)
                {
                    Cursor.Current = Cursors.Default;
                    this.strErrMsg = Err.Message;
                    // After an error the shared connection is closed, and a later call reopens it
                    // at the State check above.
                    this.Connection.Close();
                    cmdCommand.Dispose();
                    return dtDate;

                }
                
        }

	}
}
