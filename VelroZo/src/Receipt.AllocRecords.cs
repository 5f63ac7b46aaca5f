/*
 * Loads the bills, fees journals, sales credit notes and receipts that a receipt can be allocated
 * against, and writes a receipt's discount line to the journal, both through a SqlCommand the
 * caller supplies. FetchAllocRecords picks one of eight SELECT texts from three switches: the
 * linked-client setting, the Negative flag, and whether a receipt id is given. It left-joins any
 * allocation rows already held for that receipt and copies the result into a DataTable it builds
 * column by column. InsertDiscountJournal takes the receipt header from fields of the partial
 * class, inserts one journal row crediting the discount and may then update a nominal analysis
 * balance. Both methods clear the command's parameters before adding their own, so one command can
 * serve both in turn; FetchAllocRecords opens the connection if it is closed,
 * InsertDiscountJournal expects it open, and neither closes it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using VelroZo;

namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Returns the candidate rows with this receipt's existing allocation and discount
        /// attached, or null when the query raises a SqlException, in which case the message is
        /// left in strErrMsg.
        /// </summary>
        public DataTable FetchAllocRecords (SqlCommand objSQlComm, System.Int32 intClient,
            System.Int32 intJob, System.Int32 intReceiptID, System.Boolean Negative, System.Boolean IsDraftBill)
        {
            // The wait cursor is reset to the default on both the success and the SqlException
            // path below.
            Cursor.Current = Cursors.WaitCursor;

            // The command is shared with other methods, so parameters left from an earlier call
            // must go before this method's own are added.
            objSQlComm.Parameters.Clear();
            DataTable unAllocatedTable = new DataTable();
            System.String strSQL = "";
            // This is an exact, case-sensitive string test. Only "No" adds the W.ParentClientID
            // filter; any other value takes the else branch, whose four queries are the same apart
            // from that filter.
            if (EnhancedLinkedClientFunction == "No")
            {
                // Negative joins the receipt as ALLOCATION.DOCID and matches rows on ADJID, and
                // INVNO comes from A.ADJID. It admits Sales Credit Notes and receipts with
                // GrossAmount > 0. The non-negative branch reverses the join (receipt as ADJID,
                // rows on DOCID) and admits only receipts with GrossAmount < 0.
                if (Negative)
                {
                    // A receipt id of 0 means no saved allocations can join. Only rows not yet
                    // fully allocated are listed: a bill with gross 500 and ALLOCAMOUNT 200 passes
                    // ABS(200) < ABS(500), and one with ALLOCAMOUNT 500 is dropped.
                    if (intReceiptID == 0)
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.ADJID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.ADJID AND A.DOCID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal','Sales Credit Note') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT)";
                        // This is appended inside the bill group before its closing parenthesis.
                        // With IsDraftBill, bill and credit-note rows need SignedOff of 'Yes',
                        // NULL or empty, fees journals pass whatever their SignedOff value, and
                        // receipt rows are not affected.
                        if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal')";
                        strSQL += ") OR (W.TRANTYPE='Receipt' AND W.GrossAmount>0 AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT))) ";
                        strSQL += "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID=@ParentClientID ORDER BY W.TRANDATE ";
                    }
                    else
                    {
                        // With a saved receipt, bill rows carry no allocated-amount test. Fully
                        // allocated bills still appear, so amounts this receipt already allocated
                        // to them can be shown and edited.
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.ADJID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.ADJID AND A.DOCID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN ('Bill','Fees Journal','Sales Credit Note') AND W.TRANSUBTYPE = 'Bills Raised' ";
                        if (IsDraftBill) strSQL += "AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal')";
                        strSQL += ") OR  ";
                        // Receipts here use <= instead of <, so fully allocated ones stay listed.
                        // The receipt being edited is left out through @JOURNALID, which holds the
                        // same value as @RECEIPTID.
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount>0 AND W.JOURNALID<>@JOURNALID AND ABS(W.ALLOCAMOUNT) <= ABS(W.GROSSAMOUNT)))  ";
                        strSQL += "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID=@ParentClientID ORDER BY W.TRANDATE ";
                    }
                }
                else
                {
                    // For positive receipts the same new-versus-saved split applies, but credit
                    // notes are not offered and only receipts with a negative gross amount are
                    // listed against it.
                    if (intReceiptID == 0)
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT)";
                        if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                        strSQL += ") OR  ";
                        // Both groups keep the strict < test, so for a new receipt only partly
                        // allocated bills and negative receipts are returned.
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT) )) AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID=@ParentClientID  ORDER BY W.TRANDATE ";
                    }
                    else
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        // Here the bill group is closed straight away, so no draft-bill filter can
                        // land inside it. The outer parenthesis is closed by whichever of the next
                        // two IsDraftBill lines runs.
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised') OR "; 
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND ABS(W.ALLOCAMOUNT) <= ABS(W.GROSSAMOUNT))";
                        // With IsDraftBill the outer parenthesis closes first, so the SignedOff
                        // condition filters receipt rows as well as bills, unlike the other three
                        // branches. Without it the line after only closes the parenthesis.
                        if (IsDraftBill) strSQL += ") AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                        if (!IsDraftBill) strSQL += " )  ";
                        // W.JOURNALID<>@RECEIPTID keeps the receipt being edited out of its own
                        // candidate list.
                        strSQL += " AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID=@ParentClientID AND W.JOURNALID<>@RECEIPTID  ORDER BY W.TRANDATE ";
                    }
                }
            }
            else
            {
                // This mirrors the four queries above exactly, clause for clause, but filters only
                // on CLIENTID and JOBID, so rows are not limited to one parent client.
                if (Negative)
                {
                    if (intReceiptID == 0)
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.ADJID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.ADJID AND A.DOCID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal','Sales Credit Note') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT)";
                        if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal')";
                        strSQL += ") OR (W.TRANTYPE='Receipt' AND W.GrossAmount>0 AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT))) ";
                        strSQL += "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ORDER BY W.TRANDATE ";
                    }
                    else
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.ADJID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.ADJID AND A.DOCID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN ('Bill','Fees Journal','Sales Credit Note') AND W.TRANSUBTYPE = 'Bills Raised' ";
                        if (IsDraftBill) strSQL += "AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal')";
                        strSQL += ") OR  ";
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount>0 AND W.JOURNALID<>@JOURNALID AND ABS(W.ALLOCAMOUNT) <= ABS(W.GROSSAMOUNT)))  ";
                        strSQL += "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ORDER BY W.TRANDATE ";
                    }
                }
                else
                {
                    if (intReceiptID == 0)
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT)";
                        if (IsDraftBill) strSQL += " AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                        strSQL += ") OR  ";
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND ABS(W.ALLOCAMOUNT) < ABS(W.GROSSAMOUNT) )) AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ORDER BY W.TRANDATE ";
                    }
                    else
                    {
                        strSQL = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT,W.CONVERSIONRATE, W.ALLOCAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO ";
                        strSQL += " FROM  WIP W LEFT OUTER  JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @RECEIPTID AND A.CLIENTID = @CLIENTID ";
                        strSQL += " AND A.JOBID = @JOBID WHERE ((W.TRANTYPE IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised') OR ";
                        strSQL += "(W.TRANTYPE='Receipt' AND W.GrossAmount<0 AND ABS(W.ALLOCAMOUNT) <= ABS(W.GROSSAMOUNT))";
                        if (IsDraftBill) strSQL += ") AND (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff='' or W.TRANTYPE='Fees Journal') ";
                        if (!IsDraftBill) strSQL += " )  ";
                        strSQL += " AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.JOURNALID<>@RECEIPTID  ORDER BY W.TRANDATE ";
                    }
                }
            }
            // strSQL is always set by one of the eight branches, so the command never runs with
            // empty text.
            objSQlComm.CommandText = strSQL;

            // All three of these are referenced by every query text, and A.CLIENTID and A.JOBID in
            // the join restrict which allocation rows attach.
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = intClient;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = intJob;
            objSQlComm.Parameters.Add(new SqlParameter("@RECEIPTID", SqlDbType.Int));
            objSQlComm.Parameters["@RECEIPTID"].Value = intReceiptID;

            // @ParentClientID is added only under the same test that put W.ParentClientID into the
            // SQL. Its value is the intComboClientID field, not the intClient argument.
            if (EnhancedLinkedClientFunction == "No")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ParentClientID"].Value = intComboClientID;
            }
            // @JOURNALID is added in every case with the receipt id. Only the two Negative queries
            // for a saved receipt refer to it.
            objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
            objSQlComm.Parameters["@JOURNALID"].Value = intReceiptID;

            SqlDataReader dr = null;
            try
            {
                // Only a Closed connection is opened here. The method leaves it open afterwards,
                // so the caller owns closing it.
                if (objSQlComm.Connection.State == ConnectionState.Closed)
                {
                    objSQlComm.Connection.Open();
                }
                dr = objSQlComm.ExecuteReader();
                // The columns are added in exactly the order Rows.Add passes values below. Adding,
                // removing or moving a column means changing the value list in the same place.
                // CLIENTID, JOBID, UNALLOCATED and the two OLD columns do not come from the query.
                unAllocatedTable.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
                unAllocatedTable.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
                unAllocatedTable.Columns.Add("ID", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("JOURNALID", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("REFNO", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("INVNO", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("TRANDATE", System.Type.GetType("System.DateTime"));
                unAllocatedTable.Columns.Add("TRANTYPE", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("TRANSUBTYPE", System.Type.GetType("System.String"));
                unAllocatedTable.Columns.Add("GROSSAMOUNT", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("DISCAMOUNT", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("ALLOCAMOUNT", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("UNALLOCATED", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("DISCOUNT", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("THISALLOC", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("OLDDISCOUNT", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("OLDTHISALLOC", System.Type.GetType("System.Double"));
                unAllocatedTable.Columns.Add("CONVERSIONRATE", System.Type.GetType("System.Double"));
                // Each reader row becomes one table row, in the TRANDATE order set by the SQL.
                while (dr.Read())
                {
                    // Convert.ToDateTime(null) gives DateTime.MinValue. A NULL TRANDATE reads as
                    // an empty string and keeps that value instead of failing to parse.
                    DateTime dtETtranDate = Convert.ToDateTime(null); ;
                    if (dr["TRANDATE"].ToString().Length > 0)
                        dtETtranDate = Convert.ToDateTime(dr["TRANDATE"].ToString());
                    // INVNO is NULL whenever no allocation row joined. It is then stored as the
                    // text "0" rather than left empty, because it is always written as
                    // intInvNo.ToString().
                    int intInvNo = 0;
                    if (dr["INVNO"].ToString() != "")
                        intInvNo = SetIntegerValue(dr["INVNO"].ToString());
                    double dblThisAlloc=0;
                    // dblThisAlloc holds this receipt's allocated amount (THISALLOC). It is 0
                    // when no allocation row joined.
                    if (dr["THISALLOC"].ToString() != "")
                        dblThisAlloc = SetDoubleValue(dr["THISALLOC"].ToString());
                    // DISCOUNT comes from the joined allocation row, so it stays 0 for rows this
                    // receipt has not touched.
                    double dblLogDisc = 0;
                    if (dr["DISCOUNT"].ToString() != "")
                        dblLogDisc = SetDoubleValue(dr["DISCOUNT"].ToString());
                    // UNALLOCATED is always loaded as 0. The query supplies no value for it, so
                    // any figure in that column has to be computed from GROSSAMOUNT and
                    // ALLOCAMOUNT outside this method.
                    double dblUnAllocated = 0;
                    // DISCOUNT and THISALLOC are each written twice, into their own columns and
                    // into OLDDISCOUNT and OLDTHISALLOC. The OLD columns keep the values as loaded
                    // even if the working columns are later changed in the table.
                    unAllocatedTable.Rows.Add(intClient,
                        intJob,
                        dr["ID"].ToString(),
                        dr["JOURNALID"].ToString(),
                        dr["DOCNO"].ToString(),
                        dr["REFNO"].ToString(),
                        intInvNo.ToString(),
                        dtETtranDate,
                        dr["TRANTYPE"].ToString(),
                        dr["TRANSUBTYPE"].ToString(),
                        SetDoubleValue(dr["GROSSAMOUNT"].ToString()),
                        SetDoubleValue(dr["DISCAMOUNT"].ToString()),
                        SetDoubleValue(dr["ALLOCAMOUNT"].ToString()),
                        dblUnAllocated,
                        dblLogDisc,
                        dblThisAlloc,
                        dblLogDisc,
                        dblThisAlloc,
                        SetDoubleValue(dr["CONVERSIONRATE"].ToString())
                        );
                }
                // The reader must be closed before the shared command or connection can run
                // another command, because SqlClient allows one open reader per connection by
                // default.
                dr.Close();
                Cursor.Current = Cursors.Default;
                return unAllocatedTable;
            }
            catch (SqlException SQLexc)
            {
                // Only SqlException is caught. Here the reader is closed if it was created, and
                // null is returned instead of a partly filled table, so callers must check for
                // null and read strErrMsg.
                Cursor.Current = Cursors.Default;
                strErrMsg = SQLexc.Message;
                if (dr != null)
                    dr.Close();
                return null;
            }
        }
        /// <summary>
        /// Inserts one Receipt/Analysis journal row for the receipt's discount and returns true on
        /// success or when there is no discount. It returns false after a SqlException, having
        /// stored the full exception text in ErrorMsg.
        /// </summary>
        private System.Boolean InsertDiscountJournal (System.Data.SqlClient.SqlCommand objSQlComm)
        {
            // A zero discount writes nothing and counts as success, so callers can call this on
            // every save. The command's parameters are not cleared in this case.
            if(dblDiscAmount == 0) return true;
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL = "";
                // An unset document date equals DateTime.MinValue. The DOCDATE column is then left
                // out of the INSERT entirely, not written as a date.
                if (dtDocDate == Convert.ToDateTime(null))
                {
                    strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSQL += "TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSQL += " VALUES ";
                    strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSQL += "@TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                }
                else
                {
                    strSQL = "INSERT INTO JOURNAL(COSTCENTREID, TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
                    strSQL += "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
                    strSQL += "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ALLOCAMOUNT, DISCAMOUNT,";
                    strSQL += "YEARFLAG,RECONCILED,RECONCILEDATE, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                    strSQL += " VALUES ";
                    strSQL += "(@COSTCENTREID, @TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
                    strSQL += "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
                    strSQL += "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT,";
                }
                // The column list and VALUES list of both variants end with the same seven fields,
                // so this shared tail closes either statement.
                strSQL += "@YEARFLAG,@RECONCILED,@RECONCILEDATE, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                // @DOCDATE is created and filled only under the same test that put the column into
                // the SQL, so the parameter list and the statement stay in step.
                if (dtDocDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                
                // This assigns the field itself, not a local. A zero cost centre is replaced by
                // intDefaultCostID, for example 0 becomes 3 if the default is 3, and the new value
                // remains for later code that reads intCostCentreID.
                if (intCostCentreID == 0)
                    intCostCentreID = intDefaultCostID;
                
                objSQlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
                objSQlComm.Parameters["@TRANID"].Value = intTranID;
                objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
                objSQlComm.Parameters["@JOBID"].Value = intJobID;
                objSQlComm.Parameters["@DocNO"].Value = strDocNo;
                objSQlComm.Parameters["@REFNO"].Value = strRefNo;
                objSQlComm.Parameters["@PayType"].Value = strPayType;
                if (dtDocDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
                objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
                objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
                // The discount row is typed Receipt with subtype Analysis. It credits the discount
                // and debits nothing: a discount of 25 writes DEBIT 0, CREDIT 25, DISCAMOUNT 25
                // and ALLOCAMOUNT 0.
                objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
                objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
                objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
                // NOMINALID receives intAnalysisID and ANALYSISID receives intDiscountID. The same
                // intAnalysisID is the one passed to UpdateNomAnalBalance below.
                objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
                objSQlComm.Parameters["@ANALYSISID"].Value = intDiscountID;
                objSQlComm.Parameters["@DEBIT"].Value = 0;
                objSQlComm.Parameters["@CREDIT"].Value = dblDiscAmount;
                objSQlComm.Parameters["@NARRATION"].Value = "";
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
                objSQlComm.Parameters["@DISCAMOUNT"].Value = dblDiscAmount;
                objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
                objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;
                // An unset reconcile date (DateTime.MinValue) is stored as SQL NULL, not as a
                // date.
                if (ReconcileDate != Convert.ToDateTime(null))
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
                else
                    objSQlComm.Parameters["@RECONCILEDATE"].Value = DBNull.Value;
                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // DateTime.Now is read separately for CREATEDON and LASTCHANGEDON, so the two
                // stamps can differ slightly.
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
                objSQlComm.ExecuteNonQuery();
                // The balance update runs only after the insert succeeded, and only when all three
                // tests pass: boolRelateUser is true, intPeriodNo is not 9999 and strYearFlag is
                // not "L". Otherwise the journal row is written with no balance change.
                if (boolRelateUser)
                {
                    if (intPeriodNo != 9999)
                    {
                        if (strYearFlag != "L")
                        {
                            Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID,
                                dblDiscAmount, 0);
                        }
                    }
                }
                return true;
            }
            catch (SqlException SQLexc)
            {
                // Unlike FetchAllocRecords, this keeps the whole exception text and disposes the
                // command the caller passed in, so the caller gets back a disposed command on this
                // path.
                ErrorMsg = SQLexc.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }
    }
}
