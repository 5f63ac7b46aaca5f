/*
 * Deletes one recurring payment's rows from two tables in a single SQL Server transaction, so
 * either both deletes commit or neither does. DeleteData uses the class's shared sqlConn, sqlComm
 * and sqlTran fields, and takes its keys from intID and intTranID.
 */
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class RecurringPayment
    {
        /// <summary>
        /// Returns true once both deletes commit; on a SqlException it stores the error text in
        /// ErrorMsg, rolls back and returns false.
        /// </summary>
        public bool DeleteData()
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                this.sqlComm = new SqlCommand();

                // Closing first keeps the Open call below from failing on a connection that is
                // still open.
                if (this.sqlConn.State == ConnectionState.Open)
                {
                    this.sqlConn.Close();
                }

                // Clearing this lets the catch block roll back only a transaction begun in this
                // call.
                this.sqlTran = null;
                this.sqlConn.Open();
                this.sqlTran = this.sqlConn.BeginTransaction();

                this.sqlComm.Connection = this.sqlConn;
                // SqlCommand refuses to run on a connection that has a pending local transaction
                // unless it is given that transaction.
                this.sqlComm.Transaction = this.sqlTran;
                                                
                string strSQL;
                                
                strSQL = "DELETE FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL = strSQL + "TranType = 'Expense' ";

                this.sqlComm.CommandText = strSQL;
                // The same command object runs both statements, so the parameters left from the
                // previous statement are removed first.
                this.sqlComm.Parameters.Clear();
                this.sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                this.sqlComm.Parameters["@LinkedOutlayRefID"].Value = this.intID;
                this.sqlComm.ExecuteNonQuery();

                strSQL = "DELETE FROM RecurringJOURNAL WHERE TranID = @TranID AND ";
                strSQL = strSQL + "TranType = 'Payment' ";

                this.sqlComm.CommandText = strSQL;
                this.sqlComm.Parameters.Clear();
                this.sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                this.sqlComm.Parameters["@TranID"].Value = this.intTranID;
                this.sqlComm.ExecuteNonQuery();

                            // Now commit everything

                this.sqlTran.Commit();
                this.sqlComm.Dispose();
                this.sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return true;
            }
            catch (SqlException e)
            {
                this.ErrorMsg = e.ToString();

                if (this.sqlTran != null)
                {
                    this.sqlTran.Rollback();
                }
                this.sqlComm.Dispose();
                this.sqlConn.Close();

                Cursor.Current = Cursors.Default;

                return false;
            }
        }
    }
}
