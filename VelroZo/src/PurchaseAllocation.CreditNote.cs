/*
 * Allocates a purchase credit note against another Journal document, the row given by InvoiceID,
 * whose TranType may be "Payment". It records the link in the Allocation table and raises
 * AllocAmount on both documents' journal rows. When the Settings flag UseCostCentre is "Yes", it
 * also moves the allocated share of the credit note off its suspense cost centre. That share is
 * split across the other document's Control rows in proportion to their gross amounts, and each
 * target cost centre gets VAT, Analysis and Control lines while the suspense lines are reduced or
 * deleted. Connection, transaction, command, user id and error text are class members, so a caller
 * that sets boolInTran must supply an open sqlComm with its transaction and must commit or roll
 * back itself. The method returns true on success; on an exception it stores the text in
 * strErrMsg, rolls back only a transaction it opened itself, and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace VelroZo
{
    public partial class PurchaseAllocation
    {
        public bool InsertAllocationForCreditNote(int InvoiceID, int PurchaseCrNID, int SuspenseCostCentreID,
            int VATControlID, double AllocAmount)
        {
            string strSQL;
            string strCentreCost = ""; ;
            bool foundIt = false;
            // alloc is the gross share for the current cost centre and vatAmount is its VAT part.
            // restAmount is what is still left to hand out, while allocRest is the capped total
            // that each proportional share is scaled by. allocRest stays fixed for the whole loop;
            // restAmount shrinks as each share is taken.
            double alloc = 0, allocRest = 0, vatAmount = 0, restAmount = 0;
            int iCount = 0;
            int naid = 0, iCC = 0, iGo = 0; ;
            string cTranType = "", strVATCode = ""; ;
            int invTranID = 0;
            double invDocAmt = 0;
            // Convert.ToDateTime(null) yields DateTime.MinValue, so invDate and dateTran keep that
            // value if their Journal row is not found.
            DateTime invDate = Convert.ToDateTime(null);
            string refno = "", contra = "";
            DateTime dateTran = Convert.ToDateTime(null);
            // trans, perd and cus come from the credit note's own row (TranID, PeriodNo,
            // SupplierID), and iNew receives the identity of each VAT line inserted in the loop.
            // ved and pdsn take VATID and NominalID from a credit note Analysis row and are
            // overwritten later when the single VAT code is recovered.
            int  trans = 0, ved = 0, pdsn = 0, perd = 0, cus = 0, iNew = 0;
            string ved_des = "";
            double amt = 0;
            double dVATRate = 0;
            // The reader and the table are declared outside the try block so the catch can close
            // and dispose them whatever step failed.
            SqlDataReader dtrAlloc = null;
            DataTable dtCentreCost = null;
            // Set only when the InvoiceID row has TranType "Payment". It flips the sign of every
            // AllocAmount increment written to that document's rows, while the credit note side is
            // always increased.
            bool bCreditNote = false;
            // The wait cursor is put back to Default on both the success path and the catch path,
            // so every return restores it.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // With boolInTran false, the method opens its own connection and transaction and
                // commits them at the end. With boolInTran true, it uses sqlComm exactly as the
                // caller left it, including its connection and transaction.
                if (!boolInTran)
                {
                    // SqlConnection.Open throws on a connection that is already open, so any open
                    // state is closed first.
                    if (sqlConn.State == ConnectionState.Open)
                    { sqlConn.Close(); };
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    // A new command is created and bound to the transaction, because SQL Server
                    // rejects commands on a connection with an active transaction unless
                    // Transaction is set.
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                };
                // Only the first Settings row is read. If there is no row, strCentreCost stays
                // empty and the method takes the path without cost centres.
                strSQL = "SELECT UseCostCentre FROM Settings ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                dtrAlloc = sqlComm.ExecuteReader();
                if (dtrAlloc.Read())
                    strCentreCost = Convert.ToString(dtrAlloc["UseCostCentre"]);
                dtrAlloc.Close();

                // Get Invoice Info
                strSQL = "SELECT TranID, TranType, TranDate, GrossAmount FROM Journal ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = InvoiceID;
                // Every query in this method reuses the same sqlComm, so parameters are cleared
                // each time and each reader must be closed before the next command runs.
                dtrAlloc = sqlComm.ExecuteReader();
                // If more than one row matched, the values from the last row read would win. If
                // none matched, invTranID and invDocAmt stay 0 and cTranType stays empty.
                while (dtrAlloc.Read())
                {
                    invTranID = Convert.ToInt32(dtrAlloc["TranID"]);
                    cTranType = Convert.ToString(dtrAlloc["TranType"]);
                    if (cTranType == "Payment")
                        bCreditNote = true;
                    invDate = Convert.ToDateTime(dtrAlloc["TranDate"]);
                    // invDocAmt is the denominator for every proportional split below, both the
                    // journal postings and the AllocAmount increments on the Control rows.
                    invDocAmt = Convert.ToDouble(dtrAlloc["GrossAmount"]);
                };
                dtrAlloc.Close();
                // Purchase Credit Note Details
                strSQL = "SELECT ID, TranID, TranDate, DocNo, RefNo, PeriodNo, ";
                strSQL += "NominalID, AnalysisID, SupplierID FROM Journal ";
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = PurchaseCrNID;
                // The credit note's TranID (trans) groups all its journal lines. Every insert,
                // update and delete below keys on it together with TranType "Purchase Credit
                // Note".
                dtrAlloc = sqlComm.ExecuteReader();
                if (dtrAlloc.Read())
                {
                    trans = Convert.ToInt32(dtrAlloc["TranID"]);
                    dateTran = Convert.ToDateTime(dtrAlloc["TranDate"]);
                    refno = Convert.ToString(dtrAlloc["DocNo"]);
                    contra = Convert.ToString(dtrAlloc["RefNo"]);
                    perd = Convert.ToInt32(dtrAlloc["PeriodNo"]);
                    naid = Convert.ToInt32(dtrAlloc["NominalID"]);
                    cus = Convert.ToInt32(dtrAlloc["SupplierID"]);
                };
                dtrAlloc.Close();
                // The whole cost-centre redistribution runs only when UseCostCentre is exactly
                // "Yes". Any other value, including an empty string, skips straight to the
                // Allocation record.
                if (strCentreCost == "Yes")
                {
                    // Get List of Centre Costs
                    strSQL = "SELECT ID, GrossAmount, VATID, VATCode, VATRate, NominalID, Narration ";
                    strSQL += "FROM JOURNAL WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                    strSQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = trans;
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                    sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                    // Only the first Analysis row on the suspense centre is read. Its VAT code,
                    // rate, nominal and narration are copied onto every new line in the loop, and
                    // its GrossAmount becomes amt. amt is reset to 0 first, so with no such row
                    // the split is skipped.
                    dtrAlloc = sqlComm.ExecuteReader();
                    amt = 0;
                    if (dtrAlloc.Read())
                    {
                        ved = Convert.ToInt32(dtrAlloc["VATID"]);
                        strVATCode = Convert.ToString(dtrAlloc["VATCode"]);
                        dVATRate = Convert.ToDouble(dtrAlloc["VATRate"]);
                        pdsn = Convert.ToInt32(dtrAlloc["NominalID"]);
                        ved_des = Convert.ToString(dtrAlloc["Narration"]);
                        amt = Convert.ToDouble(dtrAlloc["GrossAmount"]);
                    };
                    dtrAlloc.Close();
                    // The table is built even when amt is 0, because the later AllocAmount loop
                    // walks it. In that case it stays empty and no Control row gets an increment.
                    // CostCentreID is typed as string here and read back with Convert.ToInt32.
                    dtCentreCost = new DataTable();
                    dtCentreCost.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    dtCentreCost.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                    dtCentreCost.Columns.Add("CostCentreID", System.Type.GetType("System.String"));
                    dtCentreCost.Columns.Add("Amount", System.Type.GetType("System.Decimal"));
                    // Only a positive gross amount on the suspense Analysis line leads to reading
                    // the other document's Control rows and posting anything to other cost
                    // centres.
                    if (amt > 0)
                    {
                        strSQL = "SELECT ID, TranID, CostCentreID, GrossAmount FROM Journal ";
                        strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                        strSQL += "AND TranSubType = 'Control' ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = invTranID;
                        sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                        sqlComm.Parameters["@TranType"].Value = cTranType;
                        // Each Control row of the InvoiceID document (matched by its TranID and
                        // TranType) gives one cost centre and the gross amount that weights its
                        // share.
                        dtrAlloc = sqlComm.ExecuteReader();
                        while (dtrAlloc.Read())
                        {
                            DataRowCollection drc = dtCentreCost.Rows;
                            drc.Add
                            (new object[]
                            {
                                Convert.ToInt32(dtrAlloc["ID"]),
                                Convert.ToInt32(dtrAlloc["TranID"]),
                                Convert.ToInt32(dtrAlloc["CostCentreID"]),
                                Convert.ToDouble(dtrAlloc["GrossAmount"])
                            });
                        };
                        dtrAlloc.Close();
                        iGo = 0;
                        // The amount to move is capped at what sits on the suspense centre. For
                        // example, with amt 500 and AllocAmount 800, only 500 is split, even
                        // though the Allocation record later adds the full 800.
                        if (AllocAmount <= amt)
                        {
                            restAmount = AllocAmount;
                            allocRest = AllocAmount;
                        }
                        else
                        {
                            restAmount = amt;
                            allocRest = amt;
                        };
                        // iGo counts rows so that the last one can be recognised. The per-row SQL
                        // below runs in this order: VAT line, Analysis line, Control line (merged
                        // or inserted), and then the suspense adjustment.
                        foreach (DataRow dtrCentreCost in dtCentreCost.Rows)
                        {
                            iGo++;
                            iCC = Convert.ToInt32(dtrCentreCost["CostCentreID"]);
                            // The last row takes whatever remains, so the shares add up to the
                            // capped total despite rounding. For example, with three Control rows
                            // of 100 on an invoice of 300 and allocRest 100, the first two get
                            // 33.33 each and the last takes the remaining 33.34.
                            if (iGo == dtCentreCost.Rows.Count)
                            {
                                alloc = restAmount;
                                // Extracts the VAT contained in a gross amount. At rate 20, an
                                // alloc of 120 gives 120*20/120 = 20.00, leaving a net of 100.
                                vatAmount = Round(alloc * dVATRate / (100 + dVATRate), 2);
                            }
                            else
                            {
                                // Each share is scaled by the row's part of the invoice's gross. A
                                // row of 600 on an invoice of 1000 with allocRest 250 gets 150,
                                // and restAmount drops to 100.
                                alloc = Round(Convert.ToDouble(dtrCentreCost["Amount"]) * allocRest / invDocAmt, 2);
                                vatAmount = Round(alloc * dVATRate / (100 + dVATRate), 2);
                                restAmount -= alloc;
                            };
                            // The suspense centre's own Control row is skipped only after its
                            // share is computed, and when it is not the last row, that share has
                            // already left restAmount. Nothing is posted for that share, and the
                            // suspense lines are not reduced by it.
                            if (SuspenseCostCentreID == iCC)
                            {
                                continue;
                            };
                            // The VAT line is inserted first because its identity is needed as
                            // VATRefID on the Analysis line that follows.
                            strSQL = "";
                            strSQL += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                            strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                            strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                            strSQL += "VATRefID, VATCode, VATRate, Narration, CreatedBy, CreatedOn) ";
                            strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                            strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID,";
                            strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                            strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, @CreatedOn) ";
                            // The trailing SELECT returns the identity generated by the insert,
                            // which is read into iNew. If no row came back, iNew would keep the
                            // value from the previous iteration.
                            strSQL += "SELECT @@IDENTITY AS ID";
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                            sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                            sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                            sqlComm.Parameters["@TranID"].Value = trans;
                            sqlComm.Parameters["@DocNo"].Value = refno;
                            sqlComm.Parameters["@DocDate"].Value = dateTran;
                            sqlComm.Parameters["@RefNo"].Value = contra;
                            sqlComm.Parameters["@TranDate"].Value = dateTran;
                            sqlComm.Parameters["@PeriodNo"].Value = perd;
                            sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
                            sqlComm.Parameters["@TranSubType"].Value = "VAT";
                            sqlComm.Parameters["@SupplierID"].Value = cus;
                            // The VAT line is posted to the VATControlID nominal and credited with
                            // vatAmount. It keeps the credit note's NominalID as AnalysisID and
                            // the target cost centre iCC.
                            sqlComm.Parameters["@NominalID"].Value = VATControlID;
                            sqlComm.Parameters["@AnalysisID"].Value = naid;
                            sqlComm.Parameters["@CostCentreID"].Value = iCC;
                            sqlComm.Parameters["@Debit"].Value = 0;
                            sqlComm.Parameters["@Credit"].Value = vatAmount;
                            sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                            sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                            sqlComm.Parameters["@GrossAmount"].Value = alloc;
                            sqlComm.Parameters["@VATID"].Value = ved;
                            sqlComm.Parameters["@VATRefID"].Value = 0;
                            sqlComm.Parameters["@VATCode"].Value = strVATCode;
                            sqlComm.Parameters["@VATRate"].Value = dVATRate;
                            sqlComm.Parameters["@Narration"].Value = ved_des;
                            sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                            dtrAlloc = sqlComm.ExecuteReader();
                            if (dtrAlloc.Read())
                                iNew = Convert.ToInt32(dtrAlloc["ID"]);
                            dtrAlloc.Close();

                            // The Analysis line carries the net part (alloc minus vatAmount) as a
                            // credit on the nominal taken from the suspense Analysis row.
                            strSQL = "";
                            strSQL += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                            strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                            strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                            strSQL += "VATRefID, VATCode, VATRate, Narration, CreatedBy, CreatedOn) ";
                            strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                            strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, ";
                            strSQL += "@CostCentreID, @Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                            strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, @CreatedOn) ";
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                            sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                            sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                            sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                            sqlComm.Parameters["@TranID"].Value = trans;
                            sqlComm.Parameters["@DocNo"].Value = refno;
                            sqlComm.Parameters["@DocDate"].Value = dateTran;
                            sqlComm.Parameters["@RefNo"].Value = contra;
                            sqlComm.Parameters["@TranDate"].Value = dateTran;
                            sqlComm.Parameters["@PeriodNo"].Value = perd;
                            sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
                            sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                            sqlComm.Parameters["@SupplierID"].Value = cus;
                            sqlComm.Parameters["@NominalID"].Value = pdsn;
                            sqlComm.Parameters["@AnalysisID"].Value = naid;
                            sqlComm.Parameters["@CostCentreID"].Value = iCC;
                            sqlComm.Parameters["@Debit"].Value = 0;
                            sqlComm.Parameters["@Credit"].Value = alloc - vatAmount;
                            sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                            sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                            sqlComm.Parameters["@GrossAmount"].Value = alloc;
                            sqlComm.Parameters["@VATID"].Value = ved;
                            // VATRefID ties this Analysis line to the VAT line just inserted. The
                            // VAT line itself was written with VATRefID 0.
                            sqlComm.Parameters["@VATRefID"].Value = iNew;
                            sqlComm.Parameters["@VATCode"].Value = strVATCode;
                            sqlComm.Parameters["@VATRate"].Value = dVATRate;
                            sqlComm.Parameters["@Narration"].Value = ved_des;
                            sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                            sqlComm.ExecuteNonQuery();
                            // Is there another record with the same Cost Centre
                            strSQL = "SELECT Count(ID) TotRec FROM Journal ";
                            strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                            strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                            sqlComm.CommandText = strSQL;
                            sqlComm.Parameters.Clear();
                            sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                            sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                            sqlComm.Parameters["@TranID"].Value = trans;
                            sqlComm.Parameters["@CostCentreID"].Value = iCC;
                            // A COUNT with no GROUP BY always returns one row, so iCount is
                            // refreshed on every iteration.
                            dtrAlloc = sqlComm.ExecuteReader();
                            if (dtrAlloc.Read())
                                iCount = Convert.ToInt32(dtrAlloc["TotRec"]);
                            dtrAlloc.Close();
                            // A cost centre that already has a Control line for this credit note
                            // gets the new amounts added to it. Otherwise a new Control line is
                            // inserted, so each cost centre ends up with at most one Control line
                            // from this method.
                            if (iCount > 0)
                            {
                                // Another record with the same ID exits
                                strSQL = "";
                                strSQL += "UPDATE Journal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                                strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                                strSQL += "GrossAmount = GrossAmount + @GrossAmount, AllocAmount = AllocAmount + @AllocAmount ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@CostCentreID"].Value = iCC;
                                // The Control side is a debit of the full gross share. This
                                // balances the VAT credit plus the net Analysis credit posted
                                // above: vatAmount + (alloc - vatAmount) = alloc.
                                sqlComm.Parameters["@Debit"].Value = alloc;
                                sqlComm.Parameters["@Credit"].Value = 0;
                                sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = alloc;
                                sqlComm.Parameters["@AllocAmount"].Value = alloc;
                                sqlComm.ExecuteNonQuery();
                            }
                            else
                            {
                                // Unlike the Analysis line, the new Control line uses the credit
                                // note's NominalID as NominalID and the suspense analysis nominal
                                // as AnalysisID. It has an empty narration, and its AllocAmount
                                // starts at the share being allocated.
                                strSQL = "";
                                strSQL += "INSERT INTO Journal (TranID, DocNo, DocDate, RefNo, TranDate, PeriodNo, ";
                                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, AllocAmount, VATID, ";
                                strSQL += "VATRefID, VATCode, VATRate, Narration, CreatedBy, ";
                                strSQL += "CreatedOn) ";
                                strSQL += "Values (@TranID, @DocNo, @DocDate, @RefNo, @TranDate, @PeriodNo, ";
                                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @AllocAmount, @VATID, ";
                                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @CreatedBy, ";
                                strSQL += "@CreatedOn) ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@DocNo"].Value = refno;
                                sqlComm.Parameters["@DocDate"].Value = dateTran;
                                sqlComm.Parameters["@RefNo"].Value = contra;
                                sqlComm.Parameters["@TranDate"].Value = dateTran;
                                sqlComm.Parameters["@PeriodNo"].Value = perd;
                                sqlComm.Parameters["@TranType"].Value = "Purchase Credit Note";
                                sqlComm.Parameters["@TranSubType"].Value = "Control";
                                sqlComm.Parameters["@SupplierID"].Value = cus;
                                sqlComm.Parameters["@NominalID"].Value = naid;
                                sqlComm.Parameters["@AnalysisID"].Value = pdsn;
                                sqlComm.Parameters["@CostCentreID"].Value = iCC;
                                sqlComm.Parameters["@Debit"].Value = alloc;
                                sqlComm.Parameters["@Credit"].Value = 0;
                                sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = alloc;
                                sqlComm.Parameters["@AllocAmount"].Value = alloc;
                                sqlComm.Parameters["@VATID"].Value = ved;
                                sqlComm.Parameters["@VATRefID"].Value = 0;
                                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                                sqlComm.Parameters["@VATRate"].Value = dVATRate;
                                sqlComm.Parameters["@Narration"].Value = "";
                                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                                sqlComm.ExecuteNonQuery();
                            };
                            // The test uses the whole AllocAmount, not this row's alloc. When less
                            // than the suspense amount is allocated, every target centre's share
                            // is subtracted in turn. For example, with 500 on suspense and 200
                            // split as 120 and 80, the suspense gross goes 500 → 380 → 300.
                            if (AllocAmount < amt)
                            {
                                // Remove the current cost centre from the Purchase Credit Note Suspense Centre Cost
                                strSQL = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                strSQL += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                strSQL += "Debit = Debit - @Debit ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = alloc;
                                // The suspense Control debit drops by the same gross share that
                                // was debited to the target centre's Control line.
                                sqlComm.Parameters["@Debit"].Value = alloc;
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                                // Remove the VAT and split that to the suspense Cost Centre which is already done in the 
                                // Control Allocation
                                strSQL = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                strSQL += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                strSQL += "Credit = Credit - @Credit ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                                strSQL += "AND TranSubType = 'VAT' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = alloc;
                                // Only vatAmount comes off the suspense VAT line's credit,
                                // matching the VAT credit just posted to the target centre.
                                sqlComm.Parameters["@Credit"].Value = vatAmount;
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                                // Remove the split of the analysis accounts
                                strSQL = "UPDATE Journal SET NetAmount = NetAmount - @NetAmount, ";
                                strSQL += "VATAmount = VATAmount - @VATAmount, GrossAmount = GrossAmount - @GrossAmount, ";
                                strSQL += "Credit = Credit - @Credit ";
                                strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                                strSQL += "AND TranSubType = 'Analysis' AND CostCentreID = @CostCentreID ";
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@NetAmount"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@VATAmount"].Value = vatAmount;
                                sqlComm.Parameters["@GrossAmount"].Value = alloc;
                                // The suspense Analysis credit drops by the net part, mirroring
                                // the credit of the new Analysis line.
                                sqlComm.Parameters["@Credit"].Value = alloc - vatAmount;
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                            }
                            else
                            {
                                // Remove Cost from the existing account
                                strSQL = "DELETE FROM JOURNAL WHERE ";
                                strSQL += "TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                                strSQL += "AND TranSubType IN ('Control', 'Analysis', 'VAT') ";
                                strSQL += "AND CostCentreID = @CostCentreID ";
                                // When the allocation covers the whole suspense amount
                                // (AllocAmount equal to or above amt), all suspense Control,
                                // Analysis and VAT lines of the credit note are deleted. This runs
                                // on every non-suspense row, so calls after the first find nothing
                                // left to delete.
                                sqlComm.CommandText = strSQL;
                                sqlComm.Parameters.Clear();
                                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                                sqlComm.Parameters["@TranID"].Value = trans;
                                sqlComm.Parameters["@CostCentreID"].Value = SuspenseCostCentreID;
                                sqlComm.ExecuteNonQuery();
                            };
                        };
                        // Recover VAT Code for the Master Control Account
                        strSQL = "SELECT VATID, VATCode, VATRate, NominalID FROM JOURNAL ";
                        strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                        strSQL += "AND TranSubType = 'Analysis' ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                        sqlComm.Parameters["@TranID"].Value = trans;
                        dtrAlloc = sqlComm.ExecuteReader();
                        // These resets mean that, if no Analysis line is left, the Master Control
                        // and Control lines get VATID 0, an empty code, rate 0 and AnalysisID 0.
                        iCount = 0;
                        ved = 0;
                        strVATCode = "";
                        dVATRate = 0;
                        pdsn = 0;
                        // A single remaining Analysis line supplies its VAT code and nominal. A
                        // second line clears them back to zero and empty and stops reading, so a
                        // credit note spread over several Analysis lines has no single code on its
                        // control lines.
                        while (dtrAlloc.Read())
                        {
                            iCount++;
                            ved = Convert.ToInt32(dtrAlloc["VATID"]);
                            strVATCode = Convert.ToString(dtrAlloc["VATCode"]);
                            dVATRate = Convert.ToDouble(dtrAlloc["VATRate"]);
                            pdsn = Convert.ToInt32(dtrAlloc["NominalID"]);
                            if (iCount > 1)
                            {
                                ved = 0;
                                strVATCode = "";
                                dVATRate = 0;
                                pdsn = 0;
                                break;
                            };
                        };
                        dtrAlloc.Close();
                        // Runs once after the loop and rewrites VAT and AnalysisID on every Master
                        // Control and Control line of the credit note, including the lines just
                        // inserted or merged for target centres.
                        strSQL = "UPDATE JOURNAL SET VATID = @VATID, VATCode = @VATCode, ";
                        strSQL += "VATRate = @VATRate, AnalysisID = @AnalysisID ";
                        strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                        strSQL += "AND TranSubType IN ('Master Control', 'Control') ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.Text));
                        sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                        sqlComm.Parameters["@VATID"].Value = ved;
                        sqlComm.Parameters["@VATCode"].Value = strVATCode;
                        sqlComm.Parameters["@VATRate"].Value = dVATRate;
                        sqlComm.Parameters["@TranID"].Value = trans;
                        sqlComm.Parameters["@AnalysisID"].Value = pdsn;
                        sqlComm.ExecuteNonQuery();
                    };
                }; // End of strCentreCost
                // Check if same invoice and credit note already exist in the table
                strSQL = "SELECT * FROM Allocation WHERE DocID = @DocID ";
                strSQL += "AND AdjID = @AdjID AND AdjTranType = 'Purchase Credit Note'";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = InvoiceID;
                sqlComm.Parameters["@AdjID"].Value = PurchaseCrNID;
                // Any existing row for this document and credit note pair sets foundIt. The pair
                // is matched on DocID, AdjID and AdjTranType only.
                dtrAlloc = sqlComm.ExecuteReader();
                if (dtrAlloc.Read())
                {
                    foundIt = true;
                };
                dtrAlloc.Close();
                // The first allocation of this pair inserts a row. Later allocations of the same
                // pair add to its Amount, so repeated calls accumulate instead of duplicating
                // rows.
                if (!foundIt)
                {
                    // Add Record to Allocation
                    strSQL = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                    strSQL += "AdjTranType, AdjTranDate, Amount, CreatedBy, CreatedOn) ";
                    strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                    strSQL += "@AdjTranType, @AdjTranDate, @Amount, @CreatedBy, @CreatedOn) ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    sqlComm.Parameters["@DocTranType"].Value = cTranType;
                    sqlComm.Parameters["@DocTranDate"].Value = invDate;
                    sqlComm.Parameters["@AdjID"].Value = PurchaseCrNID;
                    sqlComm.Parameters["@AdjTranType"].Value = "Purchase Credit Note";
                    sqlComm.Parameters["@AdjTranDate"].Value = dateTran;
                    // The Allocation record stores the full AllocAmount passed in, not the amount
                    // capped at the suspense gross.
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // The update also filters on DocTranType, which the existence check above did
                    // not. A stored row with a different DocTranType would therefore not be
                    // changed.
                    strSQL = "UPDATE Allocation SET Amount = Amount + @Amount  ";
                    strSQL += "WHERE DocID = @DocID AND DocTranType = @DocTranType ";
                    strSQL += "AND AdjID = @AdjID  AND AdjTranType = 'Purchase Credit Note'";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@DocID"].Value = InvoiceID;
                    sqlComm.Parameters["@AdjID"].Value = PurchaseCrNID;
                    sqlComm.Parameters["@DocTranType"].Value = cTranType;
                    sqlComm.ExecuteNonQuery();
                };
                // With cost centres on, AllocAmount is raised row by row: the InvoiceID row
                // itself, each of its Control rows read into dtCentreCost, and the PurchaseCrNID
                // row.
                if (strCentreCost == "Yes")
                {
                    // Update each cost centre within the transaction
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    // When the document is a Payment, the increment is negated, so its AllocAmount
                    // moves the opposite way to an invoice's.
                    if (bCreditNote)
                        sqlComm.Parameters["@AllocAmount"].Value = -1 * AllocAmount;
                    else
                        sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = InvoiceID;
                    sqlComm.ExecuteNonQuery();

                    // Each Control row gets Round(Amount * AllocAmount / invDocAmt, 2), using the
                    // uncapped AllocAmount and no remainder row. For example, three rows of 100 on
                    // 300 with AllocAmount 100 each get 33.33, totalling 99.99. An empty table,
                    // when amt was not positive, updates nothing here.
                    foreach (DataRow drc in dtCentreCost.Rows)
                    {
                        strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                        strSQL += "WHERE ID = @ID ";
                        sqlComm.CommandText = strSQL;
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                        if (bCreditNote)
                            sqlComm.Parameters["@AllocAmount"].Value =
                                -1 * Round(Convert.ToDouble(drc["Amount"]) * AllocAmount / invDocAmt, 2);
                        else
                            sqlComm.Parameters["@AllocAmount"].Value =
                                Round(Convert.ToDouble(drc["Amount"]) * AllocAmount / invDocAmt, 2);
                        sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = Convert.ToInt32(drc["ID"]);
                        sqlComm.ExecuteNonQuery();
                    };
                    // The table is disposed only on this path. The catch block disposes it as well
                    // if an exception happened first.
                    dtCentreCost.Dispose();
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    // The credit note row is always increased by the positive AllocAmount,
                    // whatever bCreditNote says.
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = PurchaseCrNID;
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // Without cost centres, no journal lines are posted. Only AllocAmount changes,
                    // on every Master Control and Control row of the InvoiceID document matched by
                    // its TranID and TranType.
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE TranID = @TranID AND TranType = @TranType ";
                    strSQL += "AND TranSubType IN ('Master Control', 'Control') ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    if (bCreditNote)
                        sqlComm.Parameters["@AllocAmount"].Value = -1 * AllocAmount;
                    else
                        sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = invTranID;
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                    sqlComm.Parameters["@TranType"].Value = cTranType;
                    sqlComm.ExecuteNonQuery();

                    // The credit note's Master Control and Control rows are matched by its TranID
                    // and always increased by the positive AllocAmount.
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                    strSQL += "WHERE TranID = @TranID AND TranType = 'Purchase Credit Note' ";
                    strSQL += "AND TranSubType IN ('Master Control', 'Control') ";
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlComm.Parameters["@TranID"].Value = trans;
                    sqlComm.ExecuteNonQuery();
                };
                // Commit, dispose and close happen only for a transaction this method began. A
                // caller running its own transaction keeps the connection open and must commit it.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                };
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return true;
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, is kept in strErrMsg for the
                // caller, since the method only returns false.
                strErrMsg = e.ToString();
                if (dtCentreCost != null)
                    dtCentreCost.Dispose();
                // An open reader must be closed before the transaction can be rolled back on the
                // same connection.
                if (dtrAlloc != null && !dtrAlloc.IsClosed)
                { dtrAlloc.Close(); };
                if (!boolInTran)
                {
                    // SqlTransaction.Connection becomes null once the transaction has been
                    // committed or rolled back, so this check avoids calling Rollback on a
                    // finished transaction. Inside a caller's transaction, nothing is rolled back
                    // here; the caller decides.
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    sqlConn.Close();
                };
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                // Returning false is the only failure signal. Any work already done inside a
                // caller-owned transaction stays pending until that caller rolls it back.
                return false;
            };
        }
    }
}
