/*
 * Removes the allocation link between a document and an adjustment and undoes its effect on the
 * Journal table, working through shared connection, transaction and command fields.
 * DeleteAllocationData counts the matching Allocation rows. Only when some exist does it read the
 * UseCostCentre setting, delete those rows, find each side's TranID and zero AllocAmount and
 * DiscAmount on its journal lines. With cost centres on, it then folds the adjustment's Control,
 * VAT and Analysis amounts from other cost centres onto its suspense-cost-centre lines and deletes
 * the others. The call either owns its transaction or joins the caller's, as boolInTran decides.
 */
#region Using directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

#endregion

namespace VelroZo
{
	public partial class PurchaseAllocation
	{
        /// <summary>
        /// Returns true when the work finished, including when no allocation existed and nothing
        /// changed. Returns false after any exception, with the exception text left in strErrMsg.
        /// DocID with DocTranType identifies the document side and AdjID with AdjTranType the
        /// adjustment side; each pair is used to find that side's TranID in Journal.
        /// SuspenseCostCentreID is the cost centre kept out of the zeroing updates and targeted by
        /// the consolidation step. When boolInTran is true, sqlComm must already be bound to an
        /// open connection and transaction, and the caller must commit or roll back itself.
        /// </summary>
        public bool DeleteAllocationData(
        int DocID, 
        string DocTranType, 
        DateTime DocTranDate,
        int AdjID,
        string AdjTranType,
        DateTime AdjTranDate,
        double AllocAmount,
        int SuspenseCostCentreID
        )
        {
            // Shared by every statement below; each block assigns it afresh before setting
            // CommandText, so no text carries over from one statement to the next.
            string strSql;
            // Becomes true only if the count query finds at least one Allocation row for the DocID
            // and AdjID pair. Every change below depends on it, so a pair with no allocation
            // leaves the database untouched and the method still returns true.
            Boolean boolAllocation = false;

            // Declared outside the try so the catch can reach it and close it if the count query
            // fails while the reader is open.
            SqlDataReader sqlDataReader = null;
            // Set once this call has begun its own transaction, so the catch rolls back only that.
            bool boolTranStarted = false;

            // Shows the wait cursor for the whole operation; both the success path and the catch
            // set it back to Default before returning.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                #region Open Connection
                // When the caller already holds a transaction (boolInTran true), this block is
                // skipped and the existing sqlConn, sqlTran and sqlComm are used as they stand.
                // Every statement below then joins the caller's transaction rather than a new one.
                if (!boolInTran)
                {
                    // Calling Open on a connection that is already open throws, so an open
                    // connection is closed first and then reopened before the transaction begins.
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        // Close connection
                        sqlConn.Close();
                    }
                    // Open connection
                    sqlConn.Open();
                    // Start a local transaction
                    sqlTran = sqlConn.BeginTransaction();
                    boolTranStarted = true;
                    // Must assign both transaction object and connection to Command object for a pending 
                    // local transaction
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                #endregion

                #region check for allocation data
                // COUNT over the pair always yields exactly one row, so the read loop below runs
                // once and TotRec is zero when the pair has no allocation.
                strSql =
                    "SELECT Count(DocID) TotRec FROM Allocation  ";
                strSql +=
                    "WHERE DocID = @DocID AND AdjID = @AdjID ";

                sqlComm.CommandText = strSql;
                // sqlComm is reused for every statement in the method, and also by the caller when
                // boolInTran is set. Its parameters are cleared first so that only this
                // statement's values travel with it.
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(
                    new SqlParameter("@DocID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = DocID;
                sqlComm.Parameters.Add(
                    new SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = AdjID;

                // The reader must be closed before the next command runs, because a connection
                // without multiple active result sets allows only one open reader at a time.
                sqlDataReader = sqlComm.ExecuteReader();

                while (sqlDataReader.Read())
                {
                    // COUNT returns 0 rather than NULL, so the DBNull test only guards the
                    // conversion. Example: two Allocation rows for DocID 10 and AdjID 25 give
                    // TotRec 2, which is above zero, so boolAllocation becomes true.
                    if (
                        sqlDataReader["TotRec"] != System.DBNull.Value &&
                        Convert.ToInt32(sqlDataReader["TotRec"]) > 0
                        )
                        boolAllocation = true;
                }
                //  Close previous session
                sqlDataReader.Close();
                #endregion

                #region check if cost centre is used
                // Defaults to "No", so the cost-centre filters and the suspense consolidation stay
                // off unless Settings says otherwise. Every later test compares with "Yes"
                // exactly, so any other text, including a different letter case, also counts as
                // off.
                string strCostCentre = "No";
                if (boolAllocation)
                {
                    // Settings is read only when an allocation exists, since nothing below uses
                    // the value otherwise. Only the first row returned is used, and an empty table
                    // leaves strCostCentre at "No".
                    strSql =
                        "SELECT UseCostCentre FROM Settings ";
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    // The first reader was already closed above, which this second reader on the
                    // same connection requires. A NULL UseCostCentre converts to an empty string
                    // and is treated as off.
                    SqlDataReader sqlDataReadercc = sqlComm.ExecuteReader();
                    if (sqlDataReadercc.Read())
                        strCostCentre = Convert.ToString(sqlDataReadercc["UseCostCentre"]);
                    sqlDataReadercc.Close();
                    sqlDataReadercc = null;
                }
                #endregion

                #region Delete data from Allocation
                // Everything from here to the commit runs only when an allocation was found. The
                // order is: delete the link, zero the document's lines, zero the adjustment's
                // lines, then optionally consolidate the adjustment onto the suspense cost centre.
                if (boolAllocation)
                {
                    // Delete from Allocation table
                    strSql =
                        "DELETE FROM Allocation WHERE DocID = @DocID AND AdjID = @AdjID ";

                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@DocID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(
                        new SqlParameter("@AdjID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@DocID"].Value = DocID;
                    sqlComm.Parameters["@AdjID"].Value = AdjID;
                    // Removes every Allocation row for the pair, not just one; the count above
                    // only decided whether this branch runs.
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();
                    #endregion

                    //Get tranid of payment comtrol
                    strSql =
                        "SELECT TranID From Journal Where TranType=@TranType ";
                    // Finds the transaction the document line belongs to, so that its control
                    // lines can be reached by TranID as well as by ID.
                    strSql += "AND ID = @ID ";
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = DocID;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    // A null DocTranType is sent as an empty string, because a parameter whose
                    // Value is a C# null is treated as not supplied and the statement would fail.
                    sqlComm.Parameters["@TranType"].Value = DocTranType ?? string.Empty;

                    // Holds the document's TranID first. It is overwritten with the adjustment's
                    // TranID further down, and the cost-centre step works only with that later
                    // value.
                    int intTranID=0;
                    // ExecuteScalar returns the first column of whichever row comes first, so if
                    // several lines share this ID and TranType one of their TranIDs is used. If
                    // none match, it returns null and ToString throws. Control then goes to the
                    // catch, which rolls back the Allocation delete when this call owns the
                    // transaction.
                    intTranID = Convert.ToInt32(sqlComm.ExecuteScalar().ToString());
                    
                    sqlComm.Parameters.Clear();

                    #region Update Journal
                    // Update payment transaction journal entries  
                    strSql =
                        "UPDATE Journal SET AllocAmount = 0,DiscAmount = 0 ";
                    // Matches every Journal row whose ID is the document's, whatever its TranType
                    // or subtype.
                    strSql +=
                        "WHERE ID = @ID ";

                    // With cost centres on, lines posted to SuspenseCostCentreID are left as they
                    // are and only the others are zeroed. Example: DocID 10 with lines on cost
                    // centres 3 and 99, and suspense centre 99, gives WHERE ID = 10 AND
                    // COSTCENTREID<>99, which zeroes only the line on centre 3.
                    if (strCostCentre == "Yes")
                    {
                        strSql +=
                            "AND COSTCENTREID<>@CostCentreID ";
                    }

                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;

                    sqlComm.Parameters.Add(
                        new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = DocID;

                    // The parameter is added under the same test that appended @CostCentreID to
                    // the text. The two must stay in step, since text naming the parameter without
                    // a matching value fails to run; the same pairing repeats for each update
                    // below.
                    if (strCostCentre == "Yes")
                    {
                        sqlComm.Parameters.Add(
                            new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    }
                    // Zeroes AllocAmount and DiscAmount on the document's own lines.
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    // Update payment transaction journal entries 
                    sqlComm.Parameters.Clear();
                    strSql =
                        "UPDATE Journal SET AllocAmount = 0 ,DiscAmount = 0 ";
                    // Unlike the ID-based update, this one reaches the Master Control and Control
                    // lines of the document's whole transaction through the TranID found above. It
                    // is limited to the document's TranType so that lines of another type sharing
                    // the same TranID are not touched.
                    strSql = strSql +
                        "WHERE TranID = @TranID and TranType=@TranType and TranSubType IN('Master Control', 'Control') ";
                    if (strCostCentre == "Yes")
                    {
                        strSql +=
                        " AND COSTCENTREID<>@CostCentreID";
                    }
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    // Same empty-string substitution as in the lookup, so the update matches
                    // exactly the TranType the lookup used.
                    sqlComm.Parameters["@TranType"].Value = DocTranType ?? string.Empty;

                    if (strCostCentre == "Yes")
                    {
                        sqlComm.Parameters.Add(
                            new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    }
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    // Update invoice journal entries  
                    strSql =
                        "UPDATE Journal SET AllocAmount = 0,DiscAmount = 0 ";
                    // Repeats the ID-based zeroing for the adjustment side, keyed by AdjID this
                    // time, under the same cost-centre exclusion.
                    strSql +=
                        "WHERE ID = @ID ";
                    if (strCostCentre == "Yes")
                    {
                        strSql +=
                        "AND COSTCENTREID<>@CostCentreID";
                    }
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    // AdjID, not DocID, selects the lines here; the statement text is otherwise
                    // the same as the document's update.
                    sqlComm.Parameters["@ID"].Value = AdjID;
                    if (strCostCentre == "Yes")
                    {
                        sqlComm.Parameters.Add(
                            new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    }
                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    strSql =
                        "SELECT TranID From Journal Where TranType=@TranType ";
                    // Finds the adjustment's transaction the same way as for the document, now
                    // keyed by AdjID and AdjTranType.
                    strSql += "AND ID = @ID ";
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = AdjID;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;

                    // From here to the end, intTranID holds the adjustment's transaction, and
                    // every statement below uses it.
                    intTranID=0;
                    // The same null rule applies: if no line matches AdjID and AdjTranType, the
                    // call throws and everything done so far is rolled back when this call owns
                    // the transaction.
                    intTranID = Convert.ToInt32(sqlComm.ExecuteScalar().ToString());

                    sqlComm.Parameters.Clear();


                    // Update invoice transaction journal entries 
                    strSql =
                        "UPDATE Journal SET AllocAmount = 0,DiscAmount = 0 ";
                    // Zeroes the Master Control and Control lines of the adjustment's transaction,
                    // mirroring the document-side update above.
                    strSql = strSql +
                        "WHERE TranID = @TranID and TranType=@TranType and TranSubType IN('Master Control', 'Control') ";
                    if (strCostCentre == "Yes")
                    {
                        strSql +=
                        "AND COSTCENTREID<>@CostCentreID";
                    }
                    sqlComm.CommandText = strSql;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(
                        new SqlParameter("@AllocAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters.Add(
                        new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                    if (strCostCentre == "Yes")
                    {
                        sqlComm.Parameters.Add(
                            new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    }

                    sqlComm.ExecuteNonQuery();
                    sqlComm.Parameters.Clear();

                    // Consolidation happens only with cost centres on, and only for the
                    // adjustment's transaction, never the document's.
                    if (strCostCentre == "Yes")
                    {
                        strSql =
                            "Select Count(ID) FROM Journal ";
                        strSql = strSql +
                            "WHERE TranID = @TranID and TranType=@TranType and TranSubType='Control' ";
                            strSql +=
                            "AND COSTCENTREID=@CostCentreID";
                        sqlComm.CommandText = strSql;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(
                            new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = intTranID;
                        sqlComm.Parameters.Add(
                            new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                        sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                        sqlComm.Parameters.Add(
                            new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                        sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                        // ExecuteScalar on a COUNT always returns a value, so this conversion
                        // never meets the null result that the TranID lookups can.
                        int intCountRec = Convert.ToInt32(sqlComm.ExecuteScalar());

                        sqlComm.Parameters.Clear();

                        // The three passes below follow one pattern, for the subtypes VAT,
                        // Analysis and Control in that order. Each pass sums twelve amount columns
                        // over that subtype's lines on other cost centres and adds each sum to
                        // every line of that subtype on the suspense cost centre. Example: VAT
                        // Debit 30 on centre 3, 20 on centre 4 and 10 on suspense centre 99 gives
                        // TDebit 50. The suspense line becomes 60, and the delete at the end
                        // removes the other two lines.
                        if (intCountRec > 0)
                        {
                            // One accumulator per summed column. They start at zero so that a
                            // subtype with no lines outside the suspense cost centre adds nothing.
                            double pd_dbl_TDebit = 0;
                            double pd_dbl_TCredit = 0;
                            double pd_dbl_TNetAmount = 0;
                            double pd_dbl_TVatAmount = 0;
                            double pd_dbl_TGrossAmount = 0;
                            double pd_dbl_TConvDebit = 0;
                            double pd_dbl_TConvCredit = 0;
                            double pd_dbl_TConvNetAmount = 0;
                            double pd_dbl_TConvVatAmount = 0;
                            double pd_dbl_TConvGrossAmount = 0;
                            double pd_dbl_TConvDiscAmount = 0;
                            double pd_dbl_TConvGrossAmount1 = 0;

                            // from suspense to normal
                            // and normal to suspense
                            strSql =
                                "Select SUM(Debit) as TDebit, ";
                            strSql +=
                                "SUM(Credit) as TCredit, ";
                            strSql +=
                                "SUM(NetAmount) as TNetAmount, ";
                            strSql +=
                                "SUM(VatAmount) as TVatAmount, ";
                            strSql +=
                                "SUM(GrossAmount) as TGrossAmount, ";
                            strSql +=
                                "SUM(ConvDebit) as TConvDebit, ";
                            strSql +=
                                "SUM(ConvCredit) as TConvCredit, ";
                            strSql +=
                                "SUM(ConvNetAmount) as TConvNetAmount, ";
                            strSql +=
                                "SUM(ConvVatAmount) as TConvVatAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount) as TConvGrossAmount, ";
                            strSql +=
                                "SUM(ConvDiscAmount) as TConvDiscAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount1) as TConvGrossAmount1 ";
                            strSql = strSql +
                                "From Journal WHERE TranID = @TranID and TranType=@TranType and TranSubType='VAT' ";
                            strSql +=
                                "AND COSTCENTREID<>@CostCentreID ";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            SqlDataReader sqlDataReader2 = sqlComm.ExecuteReader();
                            while (sqlDataReader2.Read())
                            {
                                if (sqlDataReader2["TDebit"] != System.DBNull.Value)
                                    pd_dbl_TDebit = Convert.ToDouble(sqlDataReader2["TDebit"].ToString());
                                if (sqlDataReader2["TCredit"] != System.DBNull.Value)
                                    pd_dbl_TCredit = Convert.ToDouble(sqlDataReader2["TCredit"].ToString());
                                if (sqlDataReader2["TNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TNetAmount = Convert.ToDouble(sqlDataReader2["TNetAmount"].ToString());
                                if (sqlDataReader2["TVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TVatAmount = Convert.ToDouble(sqlDataReader2["TVatAmount"].ToString());
                                if (sqlDataReader2["TGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TGrossAmount = Convert.ToDouble(sqlDataReader2["TGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDebit"] != System.DBNull.Value)
                                    pd_dbl_TConvDebit = Convert.ToDouble(sqlDataReader2["TConvDebit"].ToString());
                                if (sqlDataReader2["TConvCredit"] != System.DBNull.Value)
                                    pd_dbl_TConvCredit = Convert.ToDouble(sqlDataReader2["TConvCredit"].ToString());
                                if (sqlDataReader2["TConvNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvNetAmount = Convert.ToDouble(sqlDataReader2["TConvNetAmount"].ToString());
                                if (sqlDataReader2["TConvVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvVatAmount = Convert.ToDouble(sqlDataReader2["TConvVatAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount = Convert.ToDouble(sqlDataReader2["TConvGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDiscAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvDiscAmount = Convert.ToDouble(sqlDataReader2["TConvDiscAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount1"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount1 = Convert.ToDouble(sqlDataReader2["TConvGrossAmount1"].ToString());
                            }
                            // Closed before the UPDATE, which runs on the same connection.
                            sqlDataReader2.Close();
                            sqlComm.Parameters.Clear();

                            // Adds the totals instead of overwriting, so the suspense lines keep
                            // their own amounts. If more than one VAT line sits on the suspense
                            // cost centre, each of them receives the full totals.
                            strSql =
                                "UPDATE Journal SET ";
                            strSql +=
                                "Debit=Debit+@Debit, ";
                            strSql +=
                                "Credit=Credit+@Credit, ";
                            strSql +=
                                "NetAmount=NetAmount+@NetAmount, ";
                            strSql +=
                                "VatAmount=VatAmount+@VatAmount, ";
                            strSql +=
                                "GrossAmount=GrossAmount+@GrossAmount, ";
                            strSql +=
                                "ConvDebit=ConvDebit+@ConvDebit, ";
                            strSql +=
                                "ConvCredit=ConvCredit+@ConvCredit, ";
                            strSql +=
                                "ConvNetAmount=ConvNetAmount+@ConvNetAmount, ";
                            strSql +=
                                "ConvVatAmount=ConvVatAmount+@ConvVatAmount, ";
                            strSql +=
                                "ConvGrossAmount=ConvGrossAmount+@ConvGrossAmount, ";
                            strSql +=
                                "ConvDiscAmount=ConvDiscAmount+@ConvDiscAmount, ";
                            strSql +=
                                "ConvGrossAmount1=ConvGrossAmount1+ @ConvGrossAmount1 ";
                            strSql = strSql +
                                "WHERE TranID = @TranID and TranType=@TranType and TranSubType='VAT' ";
                            strSql +=
                                "AND COSTCENTREID=@CostCentreID";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            // Each accumulator is bound as a Decimal parameter, in the same column
                            // order the SUM query used, so TDebit goes to Debit, TCredit to Credit
                            // and so on.
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Debit"].Value = pd_dbl_TDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Credit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Credit"].Value = pd_dbl_TCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@NetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@NetAmount"].Value = pd_dbl_TNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@VatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@VatAmount"].Value = pd_dbl_TVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@GrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@GrossAmount"].Value = pd_dbl_TGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDebit"].Value = pd_dbl_TConvDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvCredit"].Value = pd_dbl_TConvCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvNetAmount"].Value = pd_dbl_TConvNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvVatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvVatAmount"].Value = pd_dbl_TConvVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount"].Value = pd_dbl_TConvGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDiscAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDiscAmount"].Value = pd_dbl_TConvDiscAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount1", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount1"].Value = pd_dbl_TConvGrossAmount1;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            // After this the VAT amounts from other cost centres exist twice, on
                            // their own lines and inside the suspense lines. They stay that way
                            // until the delete at the end removes the originals.
                            sqlComm.ExecuteNonQuery();
                            sqlComm.Parameters.Clear();

                            // Reset before the Analysis pass. If Analysis has no lines outside the
                            // suspense cost centre, its SUMs come back NULL and the checks skip
                            // them; without this reset the VAT totals would be added again, onto
                            // the Analysis lines.
                            pd_dbl_TDebit = 0;
                            pd_dbl_TCredit = 0;
                            pd_dbl_TNetAmount = 0;
                            pd_dbl_TVatAmount = 0;
                            pd_dbl_TGrossAmount = 0;
                            pd_dbl_TConvDebit = 0;
                            pd_dbl_TConvCredit = 0;
                            pd_dbl_TConvNetAmount = 0;
                            pd_dbl_TConvVatAmount = 0;
                            pd_dbl_TConvGrossAmount = 0;
                            pd_dbl_TConvDiscAmount = 0;
                            pd_dbl_TConvGrossAmount1 = 0;

                            strSql =
                                "Select SUM(Debit) as TDebit, ";
                            strSql +=
                                "SUM(Credit) as TCredit, ";
                            strSql +=
                                "SUM(NetAmount) as TNetAmount, ";
                            strSql +=
                                "SUM(VatAmount) as TVatAmount, ";
                            strSql +=
                                "SUM(GrossAmount) as TGrossAmount, ";
                            strSql +=
                                "SUM(ConvDebit) as TConvDebit, ";
                            strSql +=
                                "SUM(ConvCredit) as TConvCredit, ";
                            strSql +=
                                "SUM(ConvNetAmount) as TConvNetAmount, ";
                            strSql +=
                                "SUM(ConvVatAmount) as TConvVatAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount) as TConvGrossAmount, ";
                            strSql +=
                                "SUM(ConvDiscAmount) as TConvDiscAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount1) as TConvGrossAmount1 ";
                            strSql = strSql +
                                "From Journal WHERE TranID = @TranID and TranType=@TranType and TranSubType='Analysis' ";
                            strSql +=
                                "AND COSTCENTREID<>@CostCentreID ";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            // Reuses the same reader variable; the VAT reader was closed above, so
                            // only one reader is open on the connection.
                            sqlDataReader2 = sqlComm.ExecuteReader();
                            while (sqlDataReader2.Read())
                            {
                                if (sqlDataReader2["TDebit"] != System.DBNull.Value)
                                    pd_dbl_TDebit = Convert.ToDouble(sqlDataReader2["TDebit"].ToString());
                                if (sqlDataReader2["TCredit"] != System.DBNull.Value)
                                    pd_dbl_TCredit = Convert.ToDouble(sqlDataReader2["TCredit"].ToString());
                                if (sqlDataReader2["TNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TNetAmount = Convert.ToDouble(sqlDataReader2["TNetAmount"].ToString());
                                if (sqlDataReader2["TVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TVatAmount = Convert.ToDouble(sqlDataReader2["TVatAmount"].ToString());
                                if (sqlDataReader2["TGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TGrossAmount = Convert.ToDouble(sqlDataReader2["TGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDebit"] != System.DBNull.Value)
                                    pd_dbl_TConvDebit = Convert.ToDouble(sqlDataReader2["TConvDebit"].ToString());
                                if (sqlDataReader2["TConvCredit"] != System.DBNull.Value)
                                    pd_dbl_TConvCredit = Convert.ToDouble(sqlDataReader2["TConvCredit"].ToString());
                                if (sqlDataReader2["TConvNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvNetAmount = Convert.ToDouble(sqlDataReader2["TConvNetAmount"].ToString());
                                if (sqlDataReader2["TConvVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvVatAmount = Convert.ToDouble(sqlDataReader2["TConvVatAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount = Convert.ToDouble(sqlDataReader2["TConvGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDiscAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvDiscAmount = Convert.ToDouble(sqlDataReader2["TConvDiscAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount1"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount1 = Convert.ToDouble(sqlDataReader2["TConvGrossAmount1"].ToString());
                            }
                            sqlDataReader2.Close();
                            sqlComm.Parameters.Clear();
                            
                            // Adds the Analysis totals onto the Analysis lines on the suspense
                            // cost centre, under the same additive rule as for VAT.
                            strSql =
                                "UPDATE Journal SET ";
                            strSql +=
                                "Debit=Debit+@Debit, ";
                            strSql +=
                                "Credit=Credit+@Credit, ";
                            strSql +=
                                "NetAmount=NetAmount+@NetAmount, ";
                            strSql +=
                                "VatAmount=VatAmount+@VatAmount, ";
                            strSql +=
                                "GrossAmount=GrossAmount+@GrossAmount, ";
                            strSql +=
                                "ConvDebit=ConvDebit+@ConvDebit, ";
                            strSql +=
                                "ConvCredit=ConvCredit+@ConvCredit, ";
                            strSql +=
                                "ConvNetAmount=ConvNetAmount+@ConvNetAmount, ";
                            strSql +=
                                "ConvVatAmount=ConvVatAmount+@ConvVatAmount, ";
                            strSql +=
                                "ConvGrossAmount=ConvGrossAmount+@ConvGrossAmount, ";
                            strSql +=
                                "ConvDiscAmount=ConvDiscAmount+@ConvDiscAmount, ";
                            strSql +=
                                "ConvGrossAmount1=ConvGrossAmount1+ @ConvGrossAmount1 ";
                            strSql = strSql +
                                "WHERE TranID = @TranID and TranType=@TranType and TranSubType='Analysis' ";
                            strSql +=
                                "AND COSTCENTREID=@CostCentreID";

                            // Binds the same fifteen parameters as the VAT update; only the
                            // subtype in the text differs.
                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Debit"].Value = pd_dbl_TDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Credit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Credit"].Value = pd_dbl_TCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@NetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@NetAmount"].Value = pd_dbl_TNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@VatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@VatAmount"].Value = pd_dbl_TVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@GrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@GrossAmount"].Value = pd_dbl_TGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDebit"].Value = pd_dbl_TConvDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvCredit"].Value = pd_dbl_TConvCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvNetAmount"].Value = pd_dbl_TConvNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvVatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvVatAmount"].Value = pd_dbl_TConvVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount"].Value = pd_dbl_TConvGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDiscAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDiscAmount"].Value = pd_dbl_TConvDiscAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount1", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount1"].Value = pd_dbl_TConvGrossAmount1;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            sqlComm.ExecuteNonQuery();
                            sqlComm.Parameters.Clear();


                            // Reset before the Control pass, for the same reason as before the
                            // Analysis pass.
                            pd_dbl_TDebit = 0;
                            pd_dbl_TCredit = 0;
                            pd_dbl_TNetAmount = 0;
                            pd_dbl_TVatAmount = 0;
                            pd_dbl_TGrossAmount = 0;
                            pd_dbl_TConvDebit = 0;
                            pd_dbl_TConvCredit = 0;
                            pd_dbl_TConvNetAmount = 0;
                            pd_dbl_TConvVatAmount = 0;
                            pd_dbl_TConvGrossAmount = 0;
                            pd_dbl_TConvDiscAmount = 0;
                            pd_dbl_TConvGrossAmount1 = 0;

                            strSql =
                                "Select SUM(Debit) as TDebit, ";
                            strSql +=
                                "SUM(Credit) as TCredit, ";
                            strSql +=
                                "SUM(NetAmount) as TNetAmount, ";
                            strSql +=
                                "SUM(VatAmount) as TVatAmount, ";
                            strSql +=
                                "SUM(GrossAmount) as TGrossAmount, ";
                            strSql +=
                                "SUM(ConvDebit) as TConvDebit, ";
                            strSql +=
                                "SUM(ConvCredit) as TConvCredit, ";
                            strSql +=
                                "SUM(ConvNetAmount) as TConvNetAmount, ";
                            strSql +=
                                "SUM(ConvVatAmount) as TConvVatAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount) as TConvGrossAmount, ";
                            strSql +=
                                "SUM(ConvDiscAmount) as TConvDiscAmount, ";
                            strSql +=
                                "SUM(ConvGrossAmount1) as TConvGrossAmount1 ";
                            // The Control pass's target includes the suspense Control line whose
                            // count admitted this whole step, so at least one row always receives
                            // these totals.
                            strSql = strSql +
                                "From Journal WHERE TranID = @TranID and TranType=@TranType and TranSubType='Control' ";
                            strSql +=
                                "AND COSTCENTREID<>@CostCentreID ";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            // Reads the Control sums with the same null handling as the two
                            // earlier passes.
                            sqlDataReader2 = sqlComm.ExecuteReader();
                            while (sqlDataReader2.Read())
                            {
                                if (sqlDataReader2["TDebit"] != System.DBNull.Value)
                                    pd_dbl_TDebit = Convert.ToDouble(sqlDataReader2["TDebit"].ToString());
                                if (sqlDataReader2["TCredit"] != System.DBNull.Value)
                                    pd_dbl_TCredit = Convert.ToDouble(sqlDataReader2["TCredit"].ToString());
                                if (sqlDataReader2["TNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TNetAmount = Convert.ToDouble(sqlDataReader2["TNetAmount"].ToString());
                                if (sqlDataReader2["TVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TVatAmount = Convert.ToDouble(sqlDataReader2["TVatAmount"].ToString());
                                if (sqlDataReader2["TGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TGrossAmount = Convert.ToDouble(sqlDataReader2["TGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDebit"] != System.DBNull.Value)
                                    pd_dbl_TConvDebit = Convert.ToDouble(sqlDataReader2["TConvDebit"].ToString());
                                if (sqlDataReader2["TConvCredit"] != System.DBNull.Value)
                                    pd_dbl_TConvCredit = Convert.ToDouble(sqlDataReader2["TConvCredit"].ToString());
                                if (sqlDataReader2["TConvNetAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvNetAmount = Convert.ToDouble(sqlDataReader2["TConvNetAmount"].ToString());
                                if (sqlDataReader2["TConvVatAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvVatAmount = Convert.ToDouble(sqlDataReader2["TConvVatAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount = Convert.ToDouble(sqlDataReader2["TConvGrossAmount"].ToString());
                                if (sqlDataReader2["TConvDiscAmount"] != System.DBNull.Value)
                                    pd_dbl_TConvDiscAmount = Convert.ToDouble(sqlDataReader2["TConvDiscAmount"].ToString());
                                if (sqlDataReader2["TConvGrossAmount1"] != System.DBNull.Value)
                                    pd_dbl_TConvGrossAmount1 = Convert.ToDouble(sqlDataReader2["TConvGrossAmount1"].ToString());
                            }
                            sqlDataReader2.Close();
                            sqlComm.Parameters.Clear();

                            // Adds the Control totals onto the Control lines on the suspense cost
                            // centre.
                            strSql =
                                "UPDATE Journal SET ";
                            strSql +=
                                "Debit=Debit+@Debit, ";
                            strSql +=
                                "Credit=Credit+@Credit, ";
                            strSql +=
                                "NetAmount=NetAmount+@NetAmount, ";
                            strSql +=
                                "VatAmount=VatAmount+@VatAmount, ";
                            strSql +=
                                "GrossAmount=GrossAmount+@GrossAmount, ";
                            strSql +=
                                "ConvDebit=ConvDebit+@ConvDebit, ";
                            strSql +=
                                "ConvCredit=ConvCredit+@ConvCredit, ";
                            strSql +=
                                "ConvNetAmount=ConvNetAmount+@ConvNetAmount, ";
                            strSql +=
                                "ConvVatAmount=ConvVatAmount+@ConvVatAmount, ";
                            strSql +=
                                "ConvGrossAmount=ConvGrossAmount+@ConvGrossAmount, ";
                            strSql +=
                                "ConvDiscAmount=ConvDiscAmount+@ConvDiscAmount, ";
                            strSql +=
                                "ConvGrossAmount1=ConvGrossAmount1+ @ConvGrossAmount1 ";
                            strSql = strSql +
                                "WHERE TranID = @TranID and TranType=@TranType and TranSubType='Control' ";
                            strSql +=
                                "AND COSTCENTREID=@CostCentreID";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Debit"].Value = pd_dbl_TDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@Credit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@Credit"].Value = pd_dbl_TCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@NetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@NetAmount"].Value = pd_dbl_TNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@VatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@VatAmount"].Value = pd_dbl_TVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@GrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@GrossAmount"].Value = pd_dbl_TGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDebit"].Value = pd_dbl_TConvDebit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvCredit"].Value = pd_dbl_TConvCredit;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvNetAmount"].Value = pd_dbl_TConvNetAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvVatAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvVatAmount"].Value = pd_dbl_TConvVatAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount"].Value = pd_dbl_TConvGrossAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvDiscAmount", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvDiscAmount"].Value = pd_dbl_TConvDiscAmount;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@ConvGrossAmount1", System.Data.SqlDbType.Decimal));
                            sqlComm.Parameters["@ConvGrossAmount1"].Value = pd_dbl_TConvGrossAmount1;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            // All three subtypes now hold their other-cost-centre amounts on the
                            // suspense lines as well, which is why the delete can only come after
                            // this call.
                            sqlComm.ExecuteNonQuery();
                            sqlComm.Parameters.Clear();

                            strSql =
                                "DELETE FROM Journal ";
                            // Runs only after all three passes have copied their totals, since
                            // deleting first would leave the SUM queries nothing to read. Lines on
                            // the suspense cost centre survive, and so do lines of any subtype
                            // outside this list, such as Master Control.
                            strSql = strSql +
                                "WHERE TranID = @TranID and TranSubType IN('Control', 'VAT', 'ANALYSIS') And TranType=@TranType ";
                            strSql +=
                                "AND COSTCENTREID<>@CostCentreID";

                            sqlComm.CommandText = strSql;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = intTranID;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                            sqlComm.Parameters["@TranType"].Value = AdjTranType ?? string.Empty;
                            sqlComm.Parameters.Add(
                                new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                            sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                            // Removes the source lines of all three subtypes in one statement,
                            // leaving the adjustment's Control, VAT and Analysis amounts only on
                            // the suspense cost centre.
                            sqlComm.ExecuteNonQuery();
                            sqlComm.Parameters.Clear();

                        }
                    }
                    #endregion
                }

                #region Commit

                // Only a transaction this call began is committed here, after which its command is
                // disposed and its connection closed. With boolInTran true, the changes stay
                // pending in the caller's transaction and the shared command and connection are
                // left for the caller.
                if (!boolInTran)
                {
                    // Attempt to commit the transaction

                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                // Reached after a commit, or directly when the caller owns the transaction.
                Cursor.Current = Cursors.Default;

                // Also reached when no allocation existed; the commit then finalizes a transaction
                // that changed nothing.
                return true;

                #endregion

            }

            catch (Exception ex)
            {
                // The full exception text, stack trace included, is kept for the caller, which
                // otherwise sees only the false return.
                strErrMsg = ex.ToString();

                #region Rollback
                // When the caller owns the transaction, nothing is rolled back or closed here. The
                // statements already run remain pending in that transaction, so the caller must
                // roll it back after a false return.
                if (!boolInTran)
                {
                    // Attempt to rollback the transaction
                    if (boolTranStarted)
                        sqlTran.Rollback();
                    // sqlDataReader is not set to null after its normal close, so this may close
                    // it a second time; closing an already closed reader has no further effect.
                    if (sqlDataReader != null)
                        sqlDataReader.Close();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    // Leaves the connection closed, so the next call that owns its own transaction
                    // opens it afresh in the block at the top.
                    sqlConn.Close();
                }
                #endregion

                // Restores the cursor on the failure path as well, so the wait cursor does not
                // stay on after an error.
                Cursor.Current = Cursors.Default;

                // A false return always comes with strErrMsg set from the exception caught above.
                return false;
            }
        }
	}
}
