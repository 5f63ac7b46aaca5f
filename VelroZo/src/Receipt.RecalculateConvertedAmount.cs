/*
 * Recomputes the converted-currency amounts of one receipt. It first fills the Journal lines of
 * the receipt (intTranID) from dblCurrencyFactor, and fills ConvGrossAmount1 from
 * dblClientCurrencyFactor. It then adds rounding residues to single rows so that related totals
 * agree. Those checks are: non-Control debits against credits, Control against Master Control, the
 * journal gross against its WIP lines, and each client/job's WIP net against its allocations. One
 * SqlCommand bound to Connection and SaveTran runs every step, with its parameters cleared or
 * extended before each statement. Each data reader is closed before the next statement runs on the
 * same connection. Only a SqlException is caught; its text goes to ErrorMsg and the cursor is
 * reset.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class Receipt
    {
        public void RecalculateConvertedAmount()
        {
            string strSQL="";
            double dblTotalDebit=0;
            double dblTotalCredit=0;
            double dblConvDiffAmt=0;
            int intRowID = 0;
            // Declared outside the try so the catch block can still close a reader left open when
            // a statement fails.
            SqlDataReader dtrDataReader = null;
            
            // Wait cursor for the many round trips below; it is reset on success and in the
            // SqlException handler.
            Cursor.Current= Cursors.WaitCursor;
            
            // A zero or negative factor is treated as 1, so converted amounts become plain rounded
            // copies of the source amounts rather than zeros or sign-flipped values.
            if (dblCurrencyFactor <=0)
                dblCurrencyFactor = 1;

            try
			{ 
				
                // Runs inside SaveTran, so Connection must be open and SaveTran, if set, must
                // belong to it; every later statement reuses this one command object.
                SqlCommand oCmd = new SqlCommand();
                oCmd.Connection = this.Connection;
                oCmd.Transaction = SaveTran;
                // Journal rows are buffered here because the connection allows one open reader at
                // a time. The per-row UPDATEs below cannot run while the SELECT reader is still
                // open.
                DataTable DataTable1 = new DataTable();
                DataTable1.Columns.Add("ID", System.Type.GetType("System.Int32"));
                DataTable1.Columns.Add("Debit", System.Type.GetType("System.Double"));
                DataTable1.Columns.Add("Credit", System.Type.GetType("System.Double"));
                DataTable1.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                DataTable1.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                DataTable1.Columns.Add("DiscAmount", System.Type.GetType("System.Double"));
                oCmd.Parameters.Clear();
                // Takes every Journal line of this receipt, whatever its TranSubType, including
                // the Control and Master Control lines that are reconciled further down.
                strSQL="Select ID, Debit, Credit, NetAmount, VatAmount, DiscAmount From Journal Where TranType='Receipt' and TranID=@TranID";
                oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                oCmd.Parameters["@TranID"].Value=intTranID;

                oCmd.CommandText=strSQL;
                dtrDataReader=oCmd.ExecuteReader();

                DataRow objRow;
                while (dtrDataReader.Read())
                {
                    objRow=DataTable1.NewRow();
                    // Values go through their string form and SetIntegerValue/SetDoubleValue, so a
                    // database NULL becomes whatever those helpers return for an empty string.
                    objRow["ID"] = SetIntegerValue(dtrDataReader["ID"].ToString());
                    objRow["Debit"]=SetDoubleValue(dtrDataReader["Debit"].ToString());
                    objRow["Credit"]=SetDoubleValue(dtrDataReader["Credit"].ToString());
                    objRow["NetAmount"]=SetDoubleValue(dtrDataReader["NetAmount"].ToString());
                    objRow["VATAmount"]=SetDoubleValue(dtrDataReader["VATAmount"].ToString());
                    objRow["DiscAmount"]=SetDoubleValue(dtrDataReader["DiscAmount"].ToString());
                    DataTable1.Rows.Add(objRow);
                }
                // Must close before the UPDATE loop, since the command and connection are reused.
                dtrDataReader.Close();

                int intCJID=0;
                double dblCDebit= 0;
                double dblCCredit=0;
                double dblCNetAmount=0;
                double dblCVATAmount=0;
                double dblCDiscAmount=0;
                double dblConvGross;
                double dblConvDr, dblConvCr, dblConvNetAmt, dblConvVATAmt;
                double dblConvMSNet, dblConvMSVAT;
                double dblConvMSDebit, dblConvMSCredit;
                double dblM_Debit, dblM_Credit;
                double dblConvDr1,dblConvCr1;
                double dblM_DebitDiff, dblM_CreditDiff;
                int intJrID;
                double dblConvDrDiff, dblConvCrDiff, dblConvNetDiff, dblConvVatDiff; 
                int intClID; int intJbID;
                double dblConvAmt, dblConvAmt1;
                
                // One UPDATE per buffered row, keyed by the row's own ID; a receipt with no
                // Journal lines skips the loop and leaves nothing converted.
                foreach (DataRow dtrRow1 in DataTable1.Rows) 
                {
                    intCJID = 0;
                    dblCDebit = 0;
                    dblCCredit = 0;
                    dblCNetAmount = 0;
                    dblCVATAmount = 0;
                    dblCDiscAmount = 0;

                    intCJID = SetIntegerValue(dtrRow1["ID"].ToString());
                    dblCDebit = SetDoubleValue(dtrRow1["Debit"].ToString());
                    dblCCredit = SetDoubleValue(dtrRow1["Credit"].ToString());
                    dblCNetAmount = SetDoubleValue(dtrRow1["NetAmount"].ToString());
                    dblCVATAmount = SetDoubleValue(dtrRow1["VATAmount"].ToString());
                    dblCDiscAmount = SetDoubleValue(dtrRow1["DiscAmount"].ToString());
                   
                   
                    strSQL = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQL=strSQL+"ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQL=strSQL+"ConvGrossAmount=@ConvGrossAmount,";
                    strSQL=strSQL+"ConvGrossAmount1=@ConvGrossAmount1, ConvDiscAmount=@ConvDiscAmount Where ID=@ID";
                    // Cleared each pass so every row starts with a fresh set of eight parameters
                    // instead of appending to the previous row's.
                    oCmd.Parameters.Clear();
                    
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvDiscAmount", SqlDbType.Decimal));

                    oCmd.Parameters["@ID"].Value = intCJID;
                    // Each amount is multiplied by the factor and rounded to 2 places on its own;
                    // for example Debit 80.40 at factor 1.5 gives 120.60.
                    oCmd.Parameters["@ConvDebit"].Value = Round(dblCDebit * dblCurrencyFactor,2);
                    oCmd.Parameters["@ConvCredit"].Value = Round(dblCCredit * dblCurrencyFactor,2);
                    oCmd.Parameters["@ConvNetAmount"].Value = Round(dblCNetAmount * dblCurrencyFactor,2);
                    oCmd.Parameters["@ConvVATAmount"].Value = Round(dblCVATAmount * dblCurrencyFactor,2);
                    oCmd.Parameters["@ConvDiscAmount"].Value = Round(dblCDiscAmount * dblCurrencyFactor,2);
                    dblConvGross = 0;
                    // Gross is built from net plus VAT, rounded, before conversion. For example,
                    // net 100 and VAT 20 give 120: at factor 1.5 ConvGrossAmount is 180.00, and at
                    // client factor 2 ConvGrossAmount1 is 240.00.
                    dblConvGross=Round(dblCNetAmount+dblCVATAmount,2);
                    oCmd.Parameters["@ConvGrossAmount"].Value =Round(dblConvGross * dblCurrencyFactor,2);
                    // ConvGrossAmount1 is the only column converted with dblClientCurrencyFactor;
                    // that factor has no guard like the one applied to dblCurrencyFactor.
                    oCmd.Parameters["@ConvGrossAmount1"].Value =Round(dblConvGross * dblClientCurrencyFactor,2);
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                }
                
                DataTable1.Dispose();
                DataTable1 = null;
                // Sums converted debits and credits over all lines except Control. Rounding each
                // line separately can leave the two sides a cent or two apart even when the source
                // amounts balanced.
                strSQL="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                strSQL=strSQL+"From Journal Where TranType='Receipt' and TranID=@TranID ";
                strSQL=strSQL+"and TranSubType<>'Control'";
                oCmd.Parameters.Clear();
                oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                oCmd.Parameters["@TranID"].Value = intTranID;
                oCmd.CommandText = strSQL;
                dtrDataReader=oCmd.ExecuteReader();
                while(dtrDataReader.Read())
                {
                    dblTotalDebit = SetDoubleValue(dtrDataReader["TotalDebit"].ToString());
                    dblTotalCredit = SetDoubleValue(dtrDataReader["TotalCredit"].ToString());
                }
                dtrDataReader.Close();
                // Exact double comparison of sums of 2-place values; any difference at all
                // triggers the balancing write.
                if (dblTotalDebit != dblTotalCredit)
                {
                    // Sign is credit minus debit, and the result is added to ConvDebit. For
                    // example, credits 500.00 and debits 499.98 give +0.02 on the debit side, so
                    // both totals become 500.00.
                    dblConvDiffAmt = dblTotalCredit - dblTotalDebit;
                    dblConvDiffAmt = Round(dblConvDiffAmt, 2);
                    strSQL = "";
                    // Reuses the @TranID parameter still present in the collection from the totals
                    // query, since the collection is not cleared in between.
                    strSQL = "Select ID from Journal Where TranType='Receipt' ";
                    strSQL = strSQL + "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                    oCmd.CommandText = strSQL;
                    dtrDataReader = oCmd.ExecuteReader();
                    // The break keeps only the first row; with ID descending, that is the newest
                    // Analysis line, which absorbs the whole difference. With no Analysis line,
                    // intRowID keeps its initial 0.
                    while (dtrDataReader.Read())
                    {
                        intRowID = SetIntegerValue(dtrDataReader["ID"].ToString());
                        break;
                    }
                    dtrDataReader.Close();

                    strSQL = "";
                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
                    // Appended to the collection alongside the leftover @TranID, which this UPDATE
                    // does not reference.
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters["@ID"].Value = intRowID;
                    oCmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    oCmd.Parameters["@ConvDebit"].Value = dblConvDiffAmt;
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                }
                strSQL = "";
                oCmd.Parameters.Clear();
                // Totals of the Control lines, both converted (ConvDebit, ConvCredit,
                // ConvNetAmount, ConvVATAmount) and unconverted (Debit, Credit), for comparison
                // with the Master Control lines.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,Sum(Debit) as TotalDr, Sum(Credit) as TotalCr,";
                strSQL = strSQL + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL = strSQL + "Where TranType='Receipt' and TranID=@TranID and TranSubType='Control'";
                oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                oCmd.Parameters["@TranID"].Value = intTranID;
                oCmd.CommandText = strSQL;
                dtrDataReader = oCmd.ExecuteReader();
                // Zero defaults stand if the reader returns no row; an aggregate with no matching
                // lines yields one row whose values pass through SetDoubleValue.
                dblConvDr = 0;
                dblConvCr = 0;
                dblConvNetAmt = 0;
                dblConvVATAmt = 0;
                dblConvDr1 = 0;
                dblConvCr1 = 0;
                while (dtrDataReader.Read())
                {
                    dblConvDr = SetDoubleValue(dtrDataReader["TotalDebit"].ToString());
                    dblConvCr = SetDoubleValue(dtrDataReader["TotalCredit"].ToString());
                    dblConvNetAmt = SetDoubleValue(dtrDataReader["TotalNet"].ToString());
                    dblConvVATAmt = SetDoubleValue(dtrDataReader["TotalVAT"].ToString());
                    dblConvDr1 = SetDoubleValue(dtrDataReader["TotalDr"].ToString());
                    dblConvCr1 = SetDoubleValue(dtrDataReader["TotalCr"].ToString());

                }
                // The converted Control totals are rounded to 2 places before comparison. The raw
                // TotalDr/TotalCr values in dblConvDr1/dblConvCr1 stay unrounded.
                dblConvDr = Round(dblConvDr, 2);
                dblConvCr = Round(dblConvCr, 2);
                dblConvNetAmt = Round(dblConvNetAmt, 2);
                dblConvVATAmt = Round(dblConvVATAmt, 2);
                dtrDataReader.Close();

                strSQL = "";
                oCmd.Parameters.Clear();
                // Same aggregate as the Control query, but over the Master Control lines; these
                // totals serve as the reference the Control line is brought to.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,Sum(Debit) as TotalDr, Sum(Credit) as TotalCr,";
                strSQL = strSQL + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL = strSQL + "Where TranType='Receipt' and TranID=@TranID and TranSubType='Master Control'";
                oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                oCmd.Parameters["@TranID"].Value = intTranID;
                oCmd.CommandText = strSQL;
                dtrDataReader = oCmd.ExecuteReader();
                dblConvMSDebit = 0;
                dblConvMSCredit = 0;
                dblConvMSNet = 0;
                dblConvMSVAT = 0;
                dblM_Debit = 0;
                dblM_Credit = 0;
                
                while (dtrDataReader.Read())
                {
                    dblConvMSDebit = SetDoubleValue(dtrDataReader["TotalDebit"].ToString());
                    dblConvMSCredit = SetDoubleValue(dtrDataReader["TotalCredit"].ToString());
                    dblConvMSNet = SetDoubleValue(dtrDataReader["TotalNet"].ToString());
                    dblConvMSVAT = SetDoubleValue(dtrDataReader["TotalVAT"].ToString());
                    dblM_Debit = SetDoubleValue(dtrDataReader["TotalDr"].ToString());
                    dblM_Credit = SetDoubleValue(dtrDataReader["TotalCr"].ToString());
                }
                // Every Master Control total, including the raw debit and credit, is rounded to 2
                // places.
                dblConvMSDebit = Round(dblConvMSDebit, 2);
                dblConvMSCredit = Round(dblConvMSCredit, 2);
                dblConvMSNet = Round(dblConvMSNet, 2);
                dblConvMSVAT = Round(dblConvMSVAT, 2);
                dblM_Debit = Round(dblM_Debit, 2);
                dblM_Credit = Round(dblM_Credit, 2);
                dtrDataReader.Close();

                dblConvDrDiff = 0;
                dblConvCrDiff = 0;
                dblConvNetDiff = 0;
                dblConvVatDiff = 0;
                dblM_DebitDiff = 0;
                dblM_CreditDiff = 0;
               

                // Each difference is reference minus Control. For example, Master Control
                // ConvDebit 1000.00 against Control 999.99 gives +0.01, which is later added to
                // the Control line.
                if (dblM_Debit != dblConvDr1) dblM_DebitDiff = dblM_Debit - dblConvDr1;
                if (dblM_Credit != dblConvCr1) dblM_CreditDiff = dblM_Credit - dblConvCr1;
                
                if (dblConvMSDebit != dblConvDr) dblConvDrDiff = dblConvMSDebit - dblConvDr;
                if (dblConvMSCredit != dblConvCr) dblConvCrDiff = dblConvMSCredit - dblConvCr;
                if (dblConvMSNet != dblConvNetAmt) dblConvNetDiff = dblConvMSNet - dblConvNetAmt;
                if (dblConvMSVAT != dblConvVATAmt) dblConvVatDiff = dblConvMSVAT - dblConvVATAmt;

               
                // Only the four converted differences decide whether the write happens. Raw
                // Debit/Credit differences are applied only when at least one converted difference
                // is nonzero.
                if (dblConvDrDiff !=0 || dblConvCrDiff !=0 || dblConvNetDiff !=0 || dblConvVatDiff !=0)
                {
                    strSQL="";
                    oCmd.Parameters.Clear();
                    strSQL = "Select ID From Journal Where TranType='Receipt' and ";
                    strSQL=strSQL+"TranID=@TranID and TranSubType='Control' Order By ID DESC";                       
                    oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    oCmd.Parameters["@TranID"].Value = intTranID;
                    oCmd.CommandText = strSQL;
                    dtrDataReader = oCmd.ExecuteReader();
                    intJrID= 0;
                    // The loop runs to the end, so with ID descending intJrID ends on the
                    // lowest-ID Control line, or stays 0 if there is none.
                    while (dtrDataReader.Read())
                    {
                        intJrID = SetIntegerValue(dtrDataReader["ID"].ToString());
                    }
                    dtrDataReader.Close();

                    strSQL="";
                    oCmd.Parameters.Clear();                        
                    // Every column is incremented by its difference, so one Control line takes the
                    // full residue and the Control totals then match Master Control.
                    strSQL="Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQL=strSQL+"ConvCredit=ConvCredit+@ConvCredit,";
                    strSQL=strSQL+"Debit=Debit+@Debit,Credit=Credit+@Credit,";
                    strSQL=strSQL+"ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL=strSQL+"ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQL=strSQL+"Where TranType='Receipt' and ";
                    strSQL=strSQL+"TranID=@TranID and ID=@ID";
                    oCmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    oCmd.Parameters["@TranID"].Value = intTranID;
                    oCmd.Parameters["@ID"].Value = intJrID;
                    oCmd.Parameters["@ConvDebit"].Value = dblConvDrDiff;
                    oCmd.Parameters["@ConvCredit"].Value = dblConvCrDiff;
                    oCmd.Parameters["@Debit"].Value = dblM_DebitDiff;
                    oCmd.Parameters["@Credit"].Value = dblM_CreditDiff;
                    oCmd.Parameters["@ConvNetAmount"].Value = dblConvNetDiff;
                    oCmd.Parameters["@ConvVATAmount"].Value = dblConvVatDiff;
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                }
                   
                    strSQL="";
                    // Recomputes the converted columns of every WIP row linked to this journal
                    // (JournalID = ID) straight from the source amounts. Any earlier residue
                    // adjustment on those rows is overwritten. As with the journal, GrossAmount1
                    // uses the client factor.
                    strSQL="Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                    strSQL=strSQL+"ConvGrossAmount=GrossAmount*@Conv,ConvGrossAmount1=GrossAmount*@Conv1,ConvAllocDisc=AllocDisc*@Conv,";
                    strSQL=strSQL+"ConvVATAmount=VATAmount*@Conv ";
                    strSQL=strSQL+"Where TranType='Receipt' and ";
                    strSQL=strSQL+"JournalID=@ID";
               
                    oCmd.Parameters.Clear();
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@Conv1", SqlDbType.Decimal));
                    oCmd.Parameters["@ID"].Value = ID;
                    oCmd.Parameters["@Conv"].Value = dblCurrencyFactor;
                    oCmd.Parameters["@Conv1"].Value = dblClientCurrencyFactor;
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                    oCmd.Parameters.Clear();

                    // For a negative receipt the allocations are found through their document
                    // columns (DocTranType/DocID); otherwise they are found through their
                    // adjustment columns (ADJTranType/AdjID). Both paths rescale Amount and
                    // Discount with dblCurrencyFactor only.
                    if (boolNegativeReceipt == true)
                    {
                        strSQL = "Update Allocation Set ConvAmount=Amount*@Conv,";
                        strSQL = strSQL + "ConvDiscount=Discount*@Conv ";
                        strSQL = strSQL + "Where DocTranType='Receipt' and ";
                        strSQL = strSQL + "DocID=@ID";

                        oCmd.Parameters.Clear();
                        oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        oCmd.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                        oCmd.Parameters["@ID"].Value = ID;
                        oCmd.Parameters["@Conv"].Value = dblCurrencyFactor;
                        oCmd.CommandText = strSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.Parameters.Clear();
                    }
                    else
                    {
                        strSQL = "Update Allocation Set ConvAmount=Amount*@Conv,";
                        strSQL = strSQL + "ConvDiscount=Discount*@Conv ";
                        strSQL = strSQL + "Where ADJTranType='Receipt' and ";
                        strSQL = strSQL + "AdjID=@ID";
                        oCmd.Parameters.Clear();
                        oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        oCmd.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                        oCmd.Parameters["@ID"].Value = ID;
                        oCmd.Parameters["@Conv"].Value = dblCurrencyFactor;
                        oCmd.CommandText = strSQL;
                        oCmd.ExecuteNonQuery();
                        oCmd.Parameters.Clear();
                    }

                // Joins the journal line ID to its WIP rows and returns a row only when the
                // journal's ConvGrossAmount differs from the sum of the WIP ConvGrossAmount
                // values. A match yields no row, and every difference stays 0.
                strSQL="select w.Journalid,(j.ConvNetAmount) JNet,sum((w.convNetamount)) WNet,";
                strSQL=strSQL+"(j.ConvVATAmount) JVAT,sum((w.convVATamount)) as WVAT,";
                strSQL=strSQL+"(j.ConvGrossAmount) JGross,sum((w.convgrossamount)) WGross,";
                strSQL=strSQL+"(j.ConvGrossAmount1) JGross1,sum((w.convgrossamount1)) WGross1,";
                strSQL=strSQL+"(j.grossamount) grossamount,(j.allocamount) allocamount ";
                strSQL=strSQL+"from journal j,wip w ";
                strSQL=strSQL+"where j.id = w.journalid ";
                strSQL=strSQL+"and w.JournalID=@JournalID and W.TranType='Receipt' ";
                strSQL=strSQL+"group by w.Journalid,j.ConvNetAmount,j.ConvVATAmount,j.ConvGrossAmount,j.ConvGrossAmount1,";
                strSQL=strSQL+"j.grossamount,j.allocamount ";
                strSQL=strSQL+"having (j.ConvGrossAmount)<>sum((w.convgrossamount))  ";
                
                oCmd.Parameters.Clear();
                oCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                oCmd.Parameters["@JournalID"].Value = ID;
                oCmd.CommandText = strSQL;
                dtrDataReader = oCmd.ExecuteReader();
                // Reset because dblConvNetAmt and dblConvVATAmt still hold Control totals from
                // above and are now reused for the WIP differences.
                dblConvNetAmt = 0;
                dblConvVATAmt = 0;
                dblConvAmt = 0;
                dblConvAmt1 = 0;
                while (dtrDataReader.Read())
                {
                    // Each difference is journal minus WIP sum. For example, journal gross 180.00
                    // against WIP rows 60.00 + 60.00 + 59.99 gives +0.01.
                    dblConvNetAmt = SetDoubleValue(dtrDataReader["JNet"].ToString())-SetDoubleValue(dtrDataReader["WNet"].ToString());
                    dblConvVATAmt = SetDoubleValue(dtrDataReader["JVAT"].ToString()) - SetDoubleValue(dtrDataReader["WVAT"].ToString());
                    dblConvAmt = SetDoubleValue(dtrDataReader["JGross"].ToString()) - SetDoubleValue(dtrDataReader["WGross"].ToString());
                    dblConvAmt1 = SetDoubleValue(dtrDataReader["JGross1"].ToString()) - SetDoubleValue(dtrDataReader["WGross1"].ToString());
                }
                // Rounded to 4 places here, not 2, before the zero test and the write.
                dblConvNetAmt = Round(dblConvNetAmt, 4);
                dblConvVATAmt = Round(dblConvVATAmt, 4);
                dblConvAmt = Round(dblConvAmt, 4);
                dblConvAmt1 = Round(dblConvAmt1, 4);
                dtrDataReader.Close();

                // Only the two gross differences gate the write; net and VAT differences are
                // applied only when one of them is nonzero.
                if (dblConvAmt != 0 || dblConvAmt1 != 0)
                {
                   strSQL="";
                   oCmd.Parameters.Clear();                        
                   strSQL="Select ID,ClientID,JobID From WIP Where TranType='Receipt' ";
                   strSQL=strSQL+"and JournalID=@JournalID Order By ID DESC";
                   
                   oCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                   oCmd.Parameters["@JournalID"].Value = ID;
                   oCmd.CommandText = strSQL;
                   dtrDataReader = oCmd.ExecuteReader();
                   intRowID = 0;
                   intClID = 0;
                   intJbID = 0;
                    // With ID descending and no break, the values kept are those of the lowest-ID
                    // WIP row, which receives the whole residue. ClientID and JobID are read here
                    // but not used by the update.
                    while (dtrDataReader.Read())
                    {
                        intRowID = SetIntegerValue(dtrDataReader["ID"].ToString());
                        intClID=SetIntegerValue(dtrDataReader["ClientID"].ToString());
                        intJbID=SetIntegerValue(dtrDataReader["JobID"].ToString());
                    }
                    dtrDataReader.Close();
                                        
                    strSQL="";
                    oCmd.Parameters.Clear();                        
                    // Adds the four differences to that single WIP row, so the WIP gross total
                    // then equals the journal's ConvGrossAmount.
                    strSQL="Update WIP Set ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL=strSQL+"ConvVATAmount=ConvVATAmount+@ConvVATAmount, ";
                    strSQL=strSQL+"ConvGrossAmount=ConvGrossAmount+@ConvGrossAmount, ";
                    strSQL=strSQL+"ConvGrossAmount1=ConvGrossAmount1+@ConvGrossAmount1 ";
                    strSQL=strSQL+"Where TranType='Receipt' and ";
                    strSQL=strSQL+"ID=@ID";
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    oCmd.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    oCmd.Parameters["@ID"].Value = intRowID;
                    oCmd.Parameters["@ConvNetAmount"].Value = dblConvNetAmt;
                    oCmd.Parameters["@ConvVATAmount"].Value = dblConvVATAmt;
                    oCmd.Parameters["@ConvGrossAmount"].Value = dblConvAmt;
                    oCmd.Parameters["@ConvGrossAmount1"].Value = dblConvAmt1;
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                }
                // Picks client/job pairs whose allocations fully cover the WIP net amount in
                // source currency but whose converted totals disagree. Allocations are matched on
                // AdjID, ClientID and JobID.
                strSQL="select w.clientid,w.jobid,w.netamount,w.convnetamount,sum(A.Amount) Alloc,sum(A.ConvAmount) ConvAlloc ";
                strSQL=strSQL+ "from WIP W,Allocation A ";
                strSQL=strSQL+"where W.JournalID=A.Adjid and W.Clientid=A.Clientid and W.JobID=A.JobID ";
                strSQL=strSQL+"and W.JournalID=@JournalID ";
                strSQL=strSQL+ "group by w.clientid,w.jobid,W.Netamount,w.convnetamount ";
                strSQL=strSQL+"having w.netamount=sum(A.Amount) and w.convnetamount <> sum(A.ConvAmount) ";
                
                oCmd.Parameters.Clear();
                oCmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                oCmd.Parameters["@JournalID"].Value = ID;
                oCmd.CommandText = strSQL;
                dtrDataReader = oCmd.ExecuteReader();
                dblConvDiffAmt = 0;
                intClID=0;
                intJbID=0;
                // The loop overwrites on each row, so only the last pair returned is carried into
                // the adjustment below; at most one pair is corrected per call.
                while (dtrDataReader.Read())
                {
                    intClID = SetIntegerValue(dtrDataReader["clientid"].ToString());
                    intJbID = SetIntegerValue(dtrDataReader["jobid"].ToString());
                    // Converted WIP net minus the converted allocation total. For example, 150.00
                    // against allocations 75.00 + 74.99 gives +0.01 added to the allocation
                    // ConvAmount.
                    dblConvDiffAmt = SetDoubleValue(dtrDataReader["convnetamount"].ToString()) - SetDoubleValue(dtrDataReader["ConvAlloc"].ToString());
                }
                dblConvDiffAmt = Round(dblConvDiffAmt, 2);
                dtrDataReader.Close();

                if (dblConvDiffAmt != 0)
                {
                    strSQL="";
                    oCmd.Parameters.Clear();                        
                    // Adds the residue to every allocation row of that receipt, client and job,
                    // matched through the AdjTranType/AdjID columns whichever branch was taken
                    // above.
                    strSQL="Update Allocation Set ConvAmount=ConvAmount+@ConvAmount ";
                    strSQL=strSQL+"Where AdjTranType='Receipt' and ";
                    strSQL=strSQL+"AdjID=@ID and ClientID=@ClientID and JobID=@JobID";
                    oCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    oCmd.Parameters.Add(new SqlParameter("@ConvAmount", SqlDbType.Decimal));
                    oCmd.Parameters["@ID"].Value = ID;
                    oCmd.Parameters["@ClientID"].Value = intClID;
                    oCmd.Parameters["@JobID"].Value = intJbID;
                    oCmd.Parameters["@ConvAmount"].Value = dblConvDiffAmt;
                    oCmd.CommandText = strSQL;
                    oCmd.ExecuteNonQuery();
                }
                Cursor.Current = Cursors.Default;
                oCmd.Dispose();
			}
			catch (SqlException Ex)
			{
                // The exception is not rethrown; the caller gets the full exception text in
                // ErrorMsg, and any statements already run remain in SaveTran as they were.
                ErrorMsg = Ex.ToString();
                // Closes a reader left open by the failing step, so the connection can run later
                // commands.
                if (dtrDataReader != null)
                    dtrDataReader.Close();
                Cursor.Current= Cursors.Default;
			}
		}
    }
}
