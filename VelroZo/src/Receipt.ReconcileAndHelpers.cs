/*
 * Runs single-row ADO.NET lookups and updates against the Client, ClientPayments and Journal
 * tables for the partial Receipt class. Each method opens its own SqlConnection from the class's
 * connection string and closes it before returning. Lookups return a default (0, "No" or
 * DateTime.MinValue) when no row matches. On a SqlException they store the message in strErrMsg
 * and return that same default instead of throwing, while the two updates return false. The
 * Set...Value helpers convert loosely typed values and fall back to zero or 1/1/0001 when
 * conversion fails.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DevExpress.XtraEditors;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class Receipt
    {
        #region "Private Functions"

        /// <summary>
        /// Returns the client's CurrencyID. It returns 0 when no client matches, when the column is
        /// DBNull, or when a SqlException occurs, so callers must check strErrMsg to tell a failure
        /// from a missing currency.
        /// </summary>
        private Int32 ClientCurrencyID(Int32 intClientID)
        {
            Cursor.Current = Cursors.WaitCursor;
            Int32 intCurrencyID = 0;
            string sql;
            sql = "Select CurrencyID from Client where ID=@ID ";
            SqlConnection Connection = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand SqlCmd;
            SqlCmd = new SqlCommand(sql, Connection);

            SqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            SqlCmd.Parameters["@ID"].Value = intClientID;
            SqlDataReader SqlRdr=null;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlRdr = SqlCmd.ExecuteReader();
                while (SqlRdr.Read())
                {
                    // DBNull.ToString() yields "", so null currencies are skipped. If several rows
                    // match, the loop keeps the last row's value.
                    if (SqlRdr["CurrencyID"].ToString() != "") intCurrencyID = SetIntegerValue(SqlRdr["CurrencyID"].ToString());
                }

                SqlRdr.Close();
                Connection.Close();
                Connection.Dispose();
                SqlCmd.Dispose();
                Cursor.Current = Cursors.Default;
                return intCurrencyID;
            }
            catch (SqlException sqlException)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = sqlException.Message;
                Connection.Close();
                Connection.Dispose();
                if (SqlRdr != null) SqlRdr.Close();
                SqlCmd.Dispose();
                return intCurrencyID;
            }
        }

        #endregion
        #region "Public Functions"
        /// <summary>
        /// Links payment row PayID to receipt mID. The receipt ID is sent as VarChar text, so 42
        /// becomes "42". The method returns true even when no row matched, because the affected-row
        /// count is not checked.
        /// </summary>
        public bool UpdateClientRecePaymentWithReceiptID(int mID, int PayID)
        {

            SqlConnection Connection = new SqlConnection(ConnectionString);
            SqlCommand SqlCmd = null;

            try
            {
                string sql = "UPDATE ClientPayments SET ReceiptID= @ReceiptID WHERE ID = @ID";
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlCmd = new SqlCommand(sql, Connection);
                SqlCmd.CommandText = sql;
                SqlCmd.Parameters.Add(new SqlParameter("@ReceiptID", SqlDbType.VarChar));
                SqlCmd.Parameters["@ReceiptID"].Value = mID.ToString();
                SqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                SqlCmd.Parameters["@ID"].Value = PayID;
                SqlCmd.ExecuteNonQuery();
                SqlCmd.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException SqlEX)
            {
                Connection.Close();
                if (SqlCmd != null) SqlCmd.Dispose();
                strErrMsg = SqlEX.Message;
                Cursor.Current = Cursors.Default;
                return false;
            }
        } 

        /// <summary>
        /// Sets ClientAccRefID on the Receipt journal row with ID mID. PaymentRefID must be
        /// non-null, because ToString on null throws before the query runs and only SqlException is
        /// caught.
        /// </summary>
        public bool UpdateClientRecePaymentRefID(int mID, string PaymentRefID)
        {
            SqlConnection Connection = new SqlConnection(ConnectionString);
            SqlCommand SqlCmd = null;
            try
            {
                string sql = "UPDATE JOURNAL SET ClientAccRefID = @ClientAccRefID WHERE TRANTYPE = 'Receipt' AND ID = @ID";
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlCmd = new SqlCommand(sql, Connection);
                SqlCmd.CommandText = sql;
                SqlCmd.Parameters.Add(new SqlParameter("@ClientAccRefID", SqlDbType.VarChar));
                SqlCmd.Parameters["@ClientAccRefID"].Value = PaymentRefID.ToString();
                SqlCmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                SqlCmd.Parameters["@ID"].Value = mID;
                SqlCmd.ExecuteNonQuery();
                SqlCmd.Dispose();
                Connection.Close();
                return true;
            }
            catch (SqlException SqlEX)
            {
                Connection.Close();
                if (SqlCmd != null) SqlCmd.Dispose();
                strErrMsg = SqlEX.Message;
                Cursor.Current = Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Returns the reconcile date of the Master Control receipt journal row for the given
        /// DocNo, or DateTime.MinValue when that row is missing or unreconciled.
        /// </summary>
        public DateTime GetReconcileDate(string strTempDocNo)
        {
            // Convert.ToDateTime(null) yields DateTime.MinValue, which serves as the "not
            // reconciled" sentinel.
            DateTime _reconDate = Convert.ToDateTime(null);
            
            Cursor.Current = Cursors.WaitCursor;
            string sql;
            sql = "select ReconcileDate from Journal "+
                "where DocNo=@DocNo and TranType='Receipt' and TranSubType='Master Control' and ReconcileDate is not null ";
            SqlConnection Connection = new SqlConnection(this.Connection.ConnectionString);
            // The connection is opened before the try, so a failure to connect reaches the caller
            // as an exception.
            Connection.Open();
            SqlCommand SqlCmd;
            SqlCmd = new SqlCommand(sql, Connection);

            SqlCmd.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
            SqlCmd.Parameters["@DocNo"].Value = strTempDocNo;
            try
            {
                SqlDataReader SqlRdr = null;
                SqlRdr = SqlCmd.ExecuteReader();
                // Only the first matching row is read.
                if (SqlRdr.Read())
                {
                    try
                    {
                        // The value goes through a string, so parsing uses the current culture. A
                        // parse failure is swallowed and MinValue is kept.
                        _reconDate = Convert.ToDateTime(SqlRdr["ReconcileDate"].ToString());
                    }
                    catch
                    {
                    }

                }
                Connection.Close();
                SqlRdr.Close();
                SqlCmd.Dispose();
                Cursor.Current = Cursors.Default;
                return _reconDate;
            }
            catch (SqlException sqlException)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = sqlException.Message;
                Connection.Close();
                SqlCmd.Dispose();
                return _reconDate;
            }
        }

        /// <summary>
        /// Returns the Reconciled column text for the Master Control receipt row. The filter also
        /// requires ReconcileDate to be non-null, so a row with Reconciled set but no date still
        /// yields "No".
        /// </summary>
        public string GetReconciled(string strTempDocNo)
        {
            string _YesNo = "No";

            Cursor.Current = Cursors.WaitCursor;
            string sql;
            sql = "select Reconciled from Journal " +
                "where DocNo=@DocNo and TranType='Receipt' and TranSubType='Master Control' and ReconcileDate is not null ";
            SqlConnection Connection = new SqlConnection(this.Connection.ConnectionString);
            Connection.Open();
            SqlCommand SqlCmd;
            SqlCmd = new SqlCommand(sql, Connection);

            SqlCmd.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
            SqlCmd.Parameters["@DocNo"].Value = strTempDocNo;
            try
            {
                SqlDataReader SqlRdr = null;
                SqlRdr = SqlCmd.ExecuteReader();
                if (SqlRdr.Read())
                {
                    try
                    {
                        // A DBNull Reconciled value becomes "", not "No".
                        _YesNo = SqlRdr["Reconciled"].ToString();
                    }
                    catch
                    {
                    }

                }
                Connection.Close();
                SqlRdr.Close();
                SqlCmd.Dispose();
                Cursor.Current = Cursors.Default;
                return _YesNo;
            }
            catch (SqlException sqlException)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = sqlException.Message;
                Connection.Close();
                SqlCmd.Dispose();
                return _YesNo;
            }
        }


        #endregion
        #region "Data Type validations"
        private Double SetDoubleValue(object Val)
        {
            Double Value = 0;
            try
            {
                Value = Convert.ToDouble(Val);
            }
            catch
            {
            }
            return Value;
        }

        private DateTime SetDateTimeValue(object Val)
        {
            // 1/1/0001 equals DateTime.MinValue, the same sentinel that GetReconcileDate returns.
            DateTime Value = new DateTime(1, 1, 1);
            try
            {
                Value = Convert.ToDateTime(Val);
            }
            catch
            {
            }
            return Value;
        }

        /// <summary>
        /// Converts with Convert.ToInt32. The string "12" gives 12, but "12.5" throws
        /// FormatException and gives 0, while the double 12.5 rounds to even and gives 12.
        /// </summary>
        private Int32 SetIntegerValue(object Val)
        {
            Int32 Value = 0;
            try
            {
                Value = Convert.ToInt32(Val);
            }
            catch
            {
            }
            return Value;
        }
        #endregion

    }
}
