/*
 * Rebuilds the home-currency amounts of one sales invoice's Journal rows from their converted
 * amounts, then corrects rounding gaps and refreshes the matching WIP rows. Every query runs
 * through the single SqlCommand the caller supplies, so each step resets CommandText and usually
 * Parameters, and closes its reader before the next execute. The steps run in a fixed order.
 * Journal rows are buffered and divided by the class's dblCurrencyFactor. The Debit/Credit gap is
 * added to the highest-ID Analysis row. Any gap between the Master Control and Control sums is
 * added to one Control row. Last, the WIP Bill amounts are divided by the same factor.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
	public partial class RecurringBill
	{
		/// <summary>
		/// mTranID selects the Journal rows of type Sales Invoice, while intSalesInvID selects the
		/// WIP Bill rows through their JournalID. Nothing is returned. A SqlException is reported
		/// only through ErrorMsg, so callers must check it; any other exception type reaches the
		/// caller.
		/// </summary>
		public void RecalculateConvertedAmount(SqlCommand objCommand, int mTranID, int intSalesInvID)
		{

            string strSQLSelect = "";
            double dblDebit = 0;
            double dblCredit = 0;
            double dblBalance = 0;
            int intSalesInvoiceJournalID = 0;
            SqlDataReader dtrData = null;
            DataTable tblSIDetails = null;
            // The wait cursor is put back to Default at the end of the try block and in the
            // SqlException handler.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;   
            try
            {
                tblSIDetails = new DataTable();

                // The rows are copied into memory first because an open reader ties up the
                // command's connection. Closing it before the update loop lets each row's UPDATE
                // run on the same command.
                DataTable tblSIJournal = new DataTable();
                tblSIJournal.Columns.Add("ID", System.Type.GetType("System.Int32"));
                tblSIJournal.Columns.Add("ConvDebit", System.Type.GetType("System.Double"));
                tblSIJournal.Columns.Add("ConvCredit", System.Type.GetType("System.Double"));
                tblSIJournal.Columns.Add("ConvNetAmount", System.Type.GetType("System.Double"));
                tblSIJournal.Columns.Add("ConvVATAmount", System.Type.GetType("System.Double"));

                // The command may still carry parameters from the caller's earlier work, and a
                // second @TranID would collide with the one added here.
                objCommand.Parameters.Clear();
                strSQLSelect = "Select ID, ConvDebit, ConvCredit, ConvNetAmount, ConvVatAmount " +
                               "From Journal Where TranType='Sales Invoice' and TranID=@TranID";

                objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;

                objCommand.CommandText = strSQLSelect;
                dtrData = objCommand.ExecuteReader();  
                while (dtrData.Read())
                {
                    DataRow dr = tblSIJournal.NewRow();
                    dr["ID"] = Convert.ToInt32(dtrData["ID"].ToString());
                    dr["ConvDebit"] = Convert.ToDouble(dtrData["ConvDebit"].ToString());
                    dr["ConvCredit"] = Convert.ToDouble(dtrData["ConvCredit"].ToString());
                    dr["ConvNetAmount"] = Convert.ToDouble(dtrData["ConvNetAmount"].ToString());
                    dr["ConvVatAmount"] = Convert.ToDouble(dtrData["ConvVatAmount"].ToString());
                    tblSIJournal.Rows.Add(dr);
                }
                dtrData.Close();

                int intID = 0;
                double dblConvDebit = 0;
                double dblConvCredit = 0;
                double dblConvNetAmount = 0;
                double dblConvVatAmount = 0;

                // Each Journal row is rewritten from its own Conv columns, so running the method
                // twice with the same factor gives the same figures before the balancing steps.
                foreach (DataRow r in tblSIJournal.Rows)
                {
                    intID = 0;
                    dblConvDebit = 0;
                    dblConvCredit = 0;
                    dblConvNetAmount = 0;
                    dblConvVatAmount = 0;

                    intID = Convert.ToInt32(r["ID"].ToString());
                    dblConvDebit = Convert.ToDouble(r["ConvDebit"].ToString());
                    dblConvCredit = Convert.ToDouble(r["ConvCredit"].ToString());
                    dblConvNetAmount = Convert.ToDouble(r["ConvNetAmount"].ToString());
                    dblConvVatAmount = Convert.ToDouble(r["ConvVatAmount"].ToString());

                    strSQLSelect = "Update Journal Set Debit=@Debit, Credit=@Credit,";
                    strSQLSelect = strSQLSelect + 
                        "NetAmount=@NetAmount, VATAmount=@VATAmount,";
                    strSQLSelect = strSQLSelect + 
                        "GrossAmount=@GrossAmount Where ID=@ID";
                    objCommand.Parameters.Clear();
                    objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters["@ID"].Value = intID;
                    // Every amount is divided by dblCurrencyFactor and passed through Round with
                    // 2. For example, ConvDebit 120 with a factor of 1.2 gives 100. GrossAmount is
                    // rebuilt as net plus VAT: net 100 and VAT 20 with a factor of 1.25 gives 120
                    // / 1.25 = 96.
                    objCommand.Parameters["@Debit"].Value = Round((dblConvDebit / dblCurrencyFactor), 2);
                    objCommand.Parameters["@Credit"].Value = Round((dblConvCredit / dblCurrencyFactor), 2);
                    objCommand.Parameters["@NetAmount"].Value = Round((dblConvNetAmount / dblCurrencyFactor), 2);
                    objCommand.Parameters["@VATAmount"].Value = Round((dblConvVatAmount / dblCurrencyFactor), 2);
                    objCommand.Parameters["@GrossAmount"].Value = Round(((dblConvNetAmount +
                        dblConvVatAmount) / dblCurrencyFactor), 2);
                    objCommand.CommandText = strSQLSelect;
                    objCommand.ExecuteNonQuery();
                }
                tblSIJournal.Dispose();
                tblSIJournal = null;

                // Master Control rows are left out so this total covers the ordinary and Control
                // rows. Master Control totals are compared separately further down.
                strSQLSelect = "Select Sum(Debit) as TotalDebit, Sum(Credit) as TotalCredit " +
                    "From Journal Where TranType='Sales Invoice' and TranID=@TranID " +
                    "and TranSubType<>'Master Control'";
                objCommand.Parameters.Clear();
                objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;

                objCommand.CommandText = strSQLSelect;
                dtrData = objCommand.ExecuteReader();
                while (dtrData.Read())
                {
                    dblDebit = Convert.ToDouble(dtrData["TotalDebit"].ToString());
                    dblCredit = Convert.ToDouble(dtrData["TotalCredit"].ToString());
                }
                dtrData.Close();

                // Rounding each row on its own can leave the totals a few cents apart. For
                // example, a Debit total of 100.00 against a Credit total of 100.01 gives a
                // balance of 0.01. Adding that to one Debit brings both totals to 100.01.
                if (dblDebit != dblCredit)
                {
                    dblBalance = dblCredit - dblDebit;
                    dblBalance = Round(dblBalance, 2);

                    strSQLSelect = "";
                    // Parameters are not cleared before this query, so the @TranID bound for the
                    // sum query above is still present and is reused here.
                    strSQLSelect = "Select ID from Journal Where TranType='Sales Invoice' " +
                        "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                    objCommand.CommandText = strSQLSelect;
                    dtrData = objCommand.ExecuteReader();
                    // The break keeps only the first row of the descending order, which is the
                    // Analysis row with the highest ID. If no Analysis row exists, the ID stays 0.
                    while (dtrData.Read())
                    {
                        intSalesInvoiceJournalID = Convert.ToInt32(dtrData["ID"].ToString());
                        break;
                    }
                    dtrData.Close();

                    strSQLSelect = "";
                    // @ID and @Debit are appended next to the leftover @TranID, which this
                    // statement does not reference. A negative balance lowers that row's Debit,
                    // and a positive one raises it.
                    strSQLSelect = "Update Journal Set Debit=Debit+@Debit Where ID=@ID";
                    objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objCommand.Parameters["@ID"].Value = intSalesInvoiceJournalID;
                    objCommand.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters["@Debit"].Value = dblBalance;
                    objCommand.CommandText = strSQLSelect;
                    objCommand.ExecuteNonQuery();

                }

                strSQLSelect = "";
                objCommand.Parameters.Clear();
                strSQLSelect = "Select Sum(Debit) as TotalDebit, Sum(Credit) as TotalCredit," +
                "Sum(NetAmount) as TotalNet, Sum(VATAmount) as TotalVAT From Journal " +
                "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Control'";
                objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = strSQLSelect;
                dtrData = objCommand.ExecuteReader();

                // These stay 0 when no Control rows exist, because Sum then returns NULL and the
                // DBNull checks skip the assignment.
                double dblCtrlDebit = 0;
                double dblCtrlCredit = 0;
                double dblCtrlNetAmount = 0;
                double dblCtrlVATAmount = 0;

                while (dtrData.Read())
                {
                    if (dtrData["TotalDebit"] != DBNull.Value) dblCtrlDebit = Convert.ToDouble(dtrData["TotalDebit"].ToString());
                    if (dtrData["TotalCredit"] != DBNull.Value) dblCtrlCredit = Convert.ToDouble(dtrData["TotalCredit"].ToString());
                    if (dtrData["TotalNet"] != DBNull.Value) dblCtrlNetAmount = Convert.ToDouble(dtrData["TotalNet"].ToString());
                    if(dtrData["TotalVAT"] != DBNull.Value) dblCtrlVATAmount = Convert.ToDouble(dtrData["TotalVAT"].ToString());
                }

                // Both the Control and Master Control sums are rounded to 2 before they are
                // compared. Without this, floating-point noise below a cent would count as a
                // difference.
                dblCtrlDebit = Round(dblCtrlDebit, 2);
                dblCtrlCredit = Round(dblCtrlCredit, 2);
                dblCtrlNetAmount = Round(dblCtrlNetAmount, 2);
                dblCtrlVATAmount = Round(dblCtrlVATAmount, 2);

                dtrData.Close();

                strSQLSelect = "";
                objCommand.Parameters.Clear();
                strSQLSelect = "Select Sum(Debit) as TotalDebit, Sum(Credit) as TotalCredit," +
                "Sum(NetAmount) as TotalNet, Sum(VATAmount) as TotalVAT From Journal " +
                "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Master Control'";
                objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@TranID"].Value = mTranID;
                objCommand.CommandText = strSQLSelect;
                dtrData = objCommand.ExecuteReader();

                // If Master Control rows are missing, these defaults are the Control sums, so no
                // correction is made.
                double dblMasterDebit = dblCtrlDebit;
                double dblMasterCredit = dblCtrlCredit;
                double dblMasterNetAmount = dblCtrlNetAmount;
                double dblMasterVATAmount = dblCtrlVATAmount;

                while (dtrData.Read())
                {
                    if (dtrData["TotalDebit"] != DBNull.Value) dblMasterDebit = Convert.ToDouble(dtrData["TotalDebit"].ToString());
                    if (dtrData["TotalCredit"] != DBNull.Value) dblMasterCredit = Convert.ToDouble(dtrData["TotalCredit"].ToString());
                    if (dtrData["TotalNet"] != DBNull.Value) dblMasterNetAmount = Convert.ToDouble(dtrData["TotalNet"].ToString());
                    if (dtrData["TotalVAT"] != DBNull.Value) dblMasterVATAmount = Convert.ToDouble(dtrData["TotalVAT"].ToString());
                }
                dblMasterDebit = Round(dblMasterDebit, 2);
                dblMasterCredit = Round(dblMasterCredit, 2);
                dblMasterNetAmount = Round(dblMasterNetAmount, 2);
                dblMasterVATAmount = Round(dblMasterVATAmount, 2);
                dtrData.Close();

                // Each difference is Master minus Control, so adding it to a Control row makes the
                // Control sum match. For example, a Master net of 200.00 against a Control net of
                // 199.99 gives a NetAmount difference of +0.01.
                double dblDebitDiff = 0;
                double dblCreditDiff = 0;
                double dblNetDiff = 0;
                double dblVATDiff = 0;
                
                if (dblMasterDebit != dblCtrlDebit) dblDebitDiff = dblMasterDebit - dblCtrlDebit;
                if (dblMasterCredit != dblCtrlCredit) dblCreditDiff = dblMasterCredit - dblCtrlCredit;
                if (dblMasterNetAmount != dblCtrlNetAmount) dblNetDiff = dblMasterNetAmount - dblCtrlNetAmount;
                if (dblMasterVATAmount != dblCtrlVATAmount) dblVATDiff = dblMasterVATAmount - dblCtrlVATAmount;
                
                // The correction runs only when at least one of the four columns differs.
                if (dblDebitDiff != 0 || dblCreditDiff != 0 || dblNetDiff != 0 || dblVATDiff != 0)
                {
                    strSQLSelect = "";
                    objCommand.Parameters.Clear();
                    strSQLSelect = "Select ID From Journal Where TranType='Sales Invoice' and " +
                    "TranID=@TranID and TranSubType='Control' Order By ID DESC";
                    objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    objCommand.Parameters["@TranID"].Value = mTranID;
                    objCommand.CommandText = strSQLSelect;
                    dtrData = objCommand.ExecuteReader();
                    
                    int intCtrlJournalID = 0;
                    // There is no break here, so the loop ends on the last row of a descending
                    // order. That is the Control row with the lowest ID, unlike the Analysis
                    // lookup above, which takes the highest. If there are no Control rows, the ID
                    // stays 0.
                    while (dtrData.Read())
                    {
                        intCtrlJournalID = Convert.ToInt32(dtrData["ID"].ToString());                        
                    }
                    dtrData.Close();

                    strSQLSelect = "";
                    objCommand.Parameters.Clear();
                    // The TranType and TranID conditions, together with the ID, keep this update
                    // inside the invoice's own Journal rows. An ID of 0 or one from another
                    // transaction therefore changes nothing. GrossAmount keeps the value set in
                    // the first pass.
                    strSQLSelect = "Update Journal Set Debit=Debit+@Debit," +
                        "Credit=Credit+@Credit,"+
                        "NetAmount=NetAmount+@NetAmount,"+
                        "VATAmount=VATAmount+@VATAmount " +
                        "Where TranType='Sales Invoice' and " +
                        "TranID=@TranID and ID=@ID";

                    objCommand.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objCommand.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Decimal));
                    objCommand.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Decimal));

                    objCommand.Parameters["@TranID"].Value = mTranID;
                    objCommand.Parameters["@ID"].Value = intCtrlJournalID;
                    objCommand.Parameters["@Debit"].Value = dblDebitDiff;
                    objCommand.Parameters["@Credit"].Value = dblCreditDiff;
                    objCommand.Parameters["@NetAmount"].Value = dblNetDiff;
                    objCommand.Parameters["@VATAmount"].Value = dblVATDiff;
                    objCommand.CommandText = strSQLSelect;
                    objCommand.ExecuteNonQuery();
                }
                
                strSQLSelect = "";
                // The WIP amounts are divided inside SQL and Round is not applied, unlike the
                // Journal amounts. These rows are matched by JournalID against intSalesInvID
                // rather than mTranID.
                strSQLSelect = "Update WIP Set NetAmount=ConvNetAmount/@Conv," +
                    "GrossAmount=ConvGrossAmount/@Conv," +
                    "VATAmount=ConvVATAmount/@Conv "+
                    "Where TranType='Bill' and " +
                    "JournalID=@ID";
                objCommand.Parameters.Clear();
                objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                // The double factor is sent as a Decimal parameter, so the division runs in SQL
                // decimal arithmetic.
                objCommand.Parameters.Add(new SqlParameter("@Conv", System.Data.SqlDbType.Decimal)); 
                objCommand.Parameters["@ID"].Value = intSalesInvID;
                objCommand.Parameters["@Conv"].Value = dblCurrencyFactor;
                objCommand.CommandText = strSQLSelect;
                objCommand.ExecuteNonQuery();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch (SqlException sqlError)
            {

                // ErrorMsg is a class member that callers read after the call. The reader is
                // closed here because an exception can leave it open, and a reader left open would
                // block later commands on the same connection.
                ErrorMsg = sqlError.ToString();
                if (dtrData != null) dtrData.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
		}
	}
}
