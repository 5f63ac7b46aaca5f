/*
 * Part of the RecurringPayment class. It shifts an amount between the net and VAT totals of a
 * stored recurring journal header, takes and releases user locks on the recurring payment and its
 * supplier, and exposes the record's fields as properties. The VAT update can run inside a
 * transaction the caller already started (boolInTran with the shared sqlComm), or it opens its own
 * connection, transaction and command and then commits or rolls back. Locking uses a UserLock
 * helper on the same Connection and locks the payment ("RY") before the supplier ("SA"). Failures
 * come back as a false return with ErrorMsg set, not as exceptions.
 */
using System;
using System.Data; 
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;
using DevExpress.XtraEditors;


namespace VelroZo
{
	public partial class RecurringPayment
	{
        #region Updates for VAT Recalculations

        /// <summary>
        /// Moves VATDiffAmount out of NETAmount and into VATAmount on the RecurringJournal row
        /// whose ID is intID, so the two add up to the same total as before. For example, NET 100
        /// and VAT 20 with a difference of 0.5 become NET 99.5 and VAT 20.5; a negative amount
        /// moves value the other way. Returns true on success, or false with strErrMsg set.
        /// </summary>
        public bool UpdateHeaderDataForNetVatDifferences(double VATDiffAmount)
        {
           
            // The wait cursor is set back to Default on both the success path and the failure
            // path.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            try
            {
                // When boolInTran is false, this method owns the whole unit of work and builds its
                // own transaction and command. When it is true, the caller must already have set
                // sqlComm with its connection and transaction.
                if (!boolInTran)
                {
                    // Connection and sqlConn are the same object, so the connection is closed
                    // first because Open throws on a connection that is already open.
                    if (this.Connection.State == ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }
                
                // The same @Amount is subtracted from NETAmount and added to VATAmount, which
                // keeps NET plus VAT unchanged.
                string strSQL = "UPDATE RecurringJournal SET NETAmount = NETAmount -  @Amount,VATAmount = VATAmount +  @Amount ";
                
                strSQL = strSQL + "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;

                // sqlComm may be shared with earlier statements in the caller's transaction, so
                // leftover parameters are cleared before this query's parameters are added.
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                sqlComm.Parameters["@Amount"].Value = VATDiffAmount;
                sqlComm.ExecuteNonQuery();
                
                // Clearing again leaves the shared command empty for whatever the caller runs
                // next.
                sqlComm.Parameters.Clear();
                // This method only commits, disposes and closes when it opened the transaction
                // itself. Inside a caller's transaction, committing is left to the caller.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return true;
            }

            catch (Exception err)
            {
                strErrMsg = err.ToString();
                // Inside a caller's transaction nothing is rolled back here. The caller receives
                // false and decides what to do.
                if (!boolInTran)
                {
                    // A SqlTransaction that has already completed has a null Connection, and
                    // calling Rollback on it would throw, so that case is skipped.
                    if (sqlTran != null && sqlTran.Connection != null)
                    {
                        sqlTran.Rollback();
                    }
                    if (sqlComm != null)
                    {
                        sqlComm.Dispose();
                    }
                    this.Connection.Close();
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return false;
            }
           
        }
        #endregion

        #region Locking
        /// <summary>
        /// Locks the recurring payment first, but only when intID is above 0, then the supplier
        /// when SupplierID is above 0. Returns true when neither lock is needed. When a lock is
        /// refused, ErrorMsg is the helper's message followed by the name of the item that was
        /// locked. An exception in either inner step returns false without setting ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolUpdate;

                UserLock user = new UserLock();
                user.Connection = this.Connection;
                user.UserID = this.UserID;

                if (intID > 0)
                {
                    try
                    {
                        user.LockCode = "RY";
                        user.LockUNO = this.ID;
                        boolUpdate = user.Insertlock();
                        if (boolUpdate == false)
                        {
                            this.ErrorMsg = user.ErrorMsg + "this Recurring Payment";
                            return false;
                        }
                    }
                    catch
                    {
                        return false; 
                    }
                }
                // If the supplier lock is refused or throws, the payment lock taken above is
                // released. This avoids leaving one record locked while the call reports failure.
                if (this.SupplierID > 0)
                {
                    try
                    {
                        user.LockCode = "SA";
                        user.LockUNO = this.SupplierID;
                        boolUpdate = user.Insertlock();
                        if (boolUpdate == false)
                        {
                            if (intID > 0)
                            {
                                user.LockCode = "RY";
                                user.LockUNO = this.ID;
                                user.Releaselock();
                            }
                            this.ErrorMsg = user.ErrorMsg + "this supplier";
                            return false; 
                        }
                    }
                    catch
                    {
                        if (intID > 0)
                        {
                            user.LockCode = "RY";
                            user.LockUNO = this.ID;
                            user.Releaselock();
                        }
                        return false;
                    }

                }
               
                return true;
         }

            catch (Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the payment lock with no check on ID, then releases the supplier lock when
        /// SupplierID is above 0. If the payment release fails, the method returns before the
        /// supplier lock is touched.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolUpdate;
                UserLock user = new UserLock();

                user.Connection = this.Connection;
                user.UserID = UserID;
             
                try
                {
                    user.LockCode = "RY";
                    user.LockUNO = this.ID;
                    boolUpdate = user.Releaselock();
                    if (boolUpdate == false)
                    {
                        this.ErrorMsg = user.ErrorMsg + "this Recurring Payment";
                        return false;
                    }
                }
                catch {
                    return false; 
                }
                if (this.SupplierID > 0)
                {
                    try
                    {
                        user.LockCode = "SA";
                        user.LockUNO = this.SupplierID;
                        boolUpdate = user.Releaselock();
                        if (boolUpdate == false)
                        {
                            this.ErrorMsg = user.ErrorMsg + "this supplier";
                            return false;
                        }
                    }
                    catch { return false; }
                }
                
                return true;
            }

            catch (Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }

	    #endregion
        /// <summary>
        /// Rounds to intDigit decimal places by scaling, taking Floor(x + 0.5), and scaling back;
        /// the scaled value passes through its string form first. Halves go toward positive
        /// infinity: 1.125 with 2 digits gives 112.5, then 113, then 1.13. -1.125 gives -112.5,
        /// then Floor(-112.0) = -112, then -1.12.
        /// </summary>
        private double Round(double dblVal, int intDigit)
        {
            double dblTemp;
            dblTemp = System.Convert.ToDouble(System.Convert.ToString(dblVal * System.Math.Pow(10, intDigit)));
            dblTemp = System.Math.Sign(dblTemp) * System.Math.Abs(System.Math.Floor(dblTemp + 0.5));
            return dblTemp / System.Math.Pow(10, intDigit);
        }
        #region Public Properties


        /// <summary>
        /// ID holds intID. It is the RecurringJournal row key for the VAT update and the lock
        /// number for "RY". SetLock takes no payment lock when ID is 0 or less.
        /// </summary>
        public int ID
        {
            get { return intID; }
            set { intID = value;}
        }
        public int  TranID
        {
            get { return intTranID; }
            set { intTranID = value;}
           
        }
        public string RefNo
        {
            get {return strRefNo;}
            set {strRefNo = value;}
        }
        public string PayType
        {
            get { return strPayType; }
            set { strPayType = value; }
        }
        /// <summary>
        /// SetLock and ReleaseLock skip the supplier ("SA") lock when this value is 0 or less.
        /// </summary>
        public int SupplierID
        {
            get { return intSupplierID; }
            set { intSupplierID = value;}
        }
        public string  SupplierCode 
        {
            get {return strSupplierCode; }
            set {strSupplierCode = value; }
        }
        public string  SupplierName 
        {
            get { return strSupplierName; }
            set { strSupplierName = value; }
        }
        public int NominalID
        {
            get { return intNominalID; }
            set { intNominalID = value; }
        }
        public int AnalysisID
        {
            get {return intAnalysisID;}
            set {intAnalysisID = value;}
        }
        public double NetAmount
        {
            get { return dblNetAmount; }
            set { dblNetAmount = value; }
        }
        public double VATAmount
        {
            get { return dblVATAmount; }
            set { dblVATAmount = value; }
        }
        public double GrossAmount
        {
            get { return dblGrossAmount; }
            set { dblGrossAmount = value; }
        }
        public double  DiscountAmount 
        {
          get  { return dblDiscAmount; }
           set { dblDiscAmount = value; }
        }
        public int VATID
        {
            get { return intVATID; }
            set { intVATID = value; }
        }
        public string VATCode
        {
            get { return strVATCode; }
            set { strVATCode = value; }
        }
        public double  VATRate 
        {
           get {return dblVATRate;}
          set {dblVATRate = value; }
        }
        public string  Narration 
        {
            get {return strNarration;}
              set {strNarration = value;}
        }
        public string   HeaderNarration 
        {
          get {  return strHeaderNarration; }
          set { strHeaderNarration = value; }
        }
        
        public string AutoAllocate
        {
            get {return strAutoAllocate;}
            set {strAutoAllocate = value;}
        }

       public DateTime FirstEntryDate
        {
            get { return dtFirstEntryDate; }
            set { dtFirstEntryDate = value; }
        }

       public int NoOfEntries
        {
            get {return intNoOfEntries; }
            set {intNoOfEntries = value; }
        }
        public string Frequency
        {
            get { return strFrequency; }
            set { strFrequency = value; }
        }
        public DateTime LastEntryDate
        {
            get { return dtLastEntryDate; }
            set { dtLastEntryDate = value; }
        }

        public int EntriesPosted
        {
            get { return intEntriesPosted;}
            set {intEntriesPosted = value; }
        }
        public string PutOnHold
        {
            get { return strPutOnHold; }
            set { strPutOnHold = value; }
        }
        
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }
        /// <summary>
        /// This reads and writes sqlConn, the same field the VAT update opens and closes. The
        /// connection set here is also the one handed to UserLock.
        /// </summary>
        public SqlConnection  Connection
        {
            get {return sqlConn;}
            set {sqlConn = value;}
        }
     
        /// <summary>
        /// Holds strErrMsg, so both the VAT update and the lock methods report failures through
        /// this property.
        /// </summary>
        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        /// <summary>
        /// Any value of 0 or less is stored as 1, so once set the factor is always positive. For
        /// example, assigning 0 or -2 leaves 1.
        /// </summary>
        public double SuppCurrencyFactor
        {
            get { return dblSuppCurrencyFactor; }
            set
            {
                if (value > 0)
                    dblSuppCurrencyFactor = value;
                else
                    dblSuppCurrencyFactor = 1;
            }
        }
        /// <summary>
        /// This uses the same rule as SuppCurrencyFactor: values that are not positive become 1.
        /// </summary>
        public double  CurrencyFactor
        {
          get { return dblCurrencyFactor; }
          set
          {
              if (value > 0)
                  dblCurrencyFactor = value;
              else
                  dblCurrencyFactor = 1;
          }
        }
        public bool  SameCurrency
        {
          get { return boolSameCurrency; }
            set { boolSameCurrency = value; }
        }

        #endregion

    }
   
}
