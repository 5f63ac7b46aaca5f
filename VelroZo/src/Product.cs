/*
 * Holds one row of the ProductLicence table in private fields behind get/set properties, and moves
 * that row between the fields and SQL Server through System.Data.SqlClient. A caller assigns
 * Connection, usually calls InitDatabaseFields, and sets properties. It then calls InsertData,
 * UpdateData, UpdateDataIndivitual, DeleteProduct or FetchDataIndivitual, each of which returns
 * true or false and leaves the exception text in ErrorMsg on failure. FetchGridData joins every
 * licence with its client, job, bank and currency data into a display table. GetNextPaymentDate,
 * IncreasedMonth and IsLastDayOfMonths work out each row's next billing date. Blank strings and
 * year-1 dates go to the database as NULL through the Add...Parameter helpers.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary> Business Object which corresponds to the Interface structure on form.
	/// This uses 
	/// 1. SQL server Provider from System.Data.SqlClient. </summary>
	public class Product
	{
		#region Member Declarations
		
		
		/// <summary> SQLDB object Declarations </summary>
		SqlDataReader objReader;
		/// <summary>
		/// Must be assigned through Connection before any data method runs. Each of those methods
		/// closes it if it is open and opens it again, so every call starts a fresh session and
		/// drops any transaction or reader left over from an earlier call. If it is null, the first
		/// State check throws inside the try block and the method reports failure through ErrorMsg.
		/// </summary>
		SqlConnection objConnection;
		/// <summary>
		/// Shared buffer for SQL text; each method that uses it rebuilds it from the beginning
		/// before running a command.
		/// </summary>
		string strSQL;
		SqlCommand objCommand;
		/// <summary>
		/// Replaced by a new transaction in each write method; the catch blocks check its
		/// Connection property to tell whether it is still pending before rolling back.
		/// </summary>
		SqlTransaction objTransaction;
		/// <summary>
		/// Not assigned anywhere in this class, so it keeps default(DateTime), year 1. Date fields
		/// reset to it are sent to the database as NULL, because AddDateParameter treats any year-1
		/// date as empty.
		/// </summary>
		DateTime dtNull;

		/// <summary> instance variable declarations to use in general cases </summary>
		private int intStaffID;
		/// <summary>
		/// Database key of the row. InsertData sets it from the new identity and
		/// FetchDataIndivitual sets it from the fetched row; DeleteProduct uses only this key,
		/// while both update methods match on ClientID and JobID instead.
		/// </summary>
		private int intID;
		private int intClientID;
		private int intJobID;
		private int  intNoUsers;
		private int  intNoCompanies;
		/// <summary>
		/// Only InitDatabaseFields and the UnlimitedClient property touch this flag; the
		/// UnlimitedCompanies column is written and read through strUnlimited_Clients instead.
		/// </summary>
		private bool boolUnlimitedClient;
		private int intNoofICAIPacks;
		private int intNoofBookkeepingClients;
		private int intNoofCreditUnionsClients;
		private int intNoofCharityClients;
		/// <summary>
		/// Stored in the LicenceRenewalDate column; the column name differs from the field and
		/// property names.
		/// </summary>
		private DateTime dtRenewalDate;
		
		private string strTrained;
		private string strRecurring;
		private DateTime dtStartRecurringFrom;
		private int intNoOfEntries;
		private int intNoOfEntriesGenerated;
		private DateTime dtLastGeneratedDate;

	


		
		
		/// <summary>
		/// Amounts are held as double and sent as Decimal parameters. Nothing in this class derives
		/// VAT or gross from net, so callers must keep net, VAT and gross consistent themselves
		/// before writing.
		/// </summary>
		private double dblProductNet;
		private string strProductVATCode;
		private double dblProductVATAmount;
		private double dblProductGrossAmount;
		/// <summary>
		/// InitDatabaseFields does not reset this amount, so a value from an earlier record stays
		/// on the object until it is set again or fetched.
		/// </summary>
		private double dblALFAmount;
		private string strSupportVATCode;
		private double dblSupportVATAmount;
		private double dblSupportGrossAmount;

		private string strTotalVATCode;
		private double dblTotalVATAmount;
		private double dblTotalGrossAmount;

		private string strALFVATCode;
		private double dblALFVATAmount;
		private double dblALFGrossAmount;
		
		private string strRegistrationDetails;
		private string strLicence_Status;
		private string strNotes;
		
		/// <summary>
		/// Text flag stored in the UnlimitedCompanies column; the grid query turns the stored text
		/// 'Yes' into 'Unlimited' in its NoOfCompanies column.
		/// </summary>
		private string strUnlimited_Clients;

		/// <summary>
		/// Holds the full Exception.ToString() text, including the stack trace, of the last failed
		/// data call. InitDatabaseFields clears it, and successful calls leave it unchanged, so a
		/// stale message can remain after a later success.
		/// </summary>
		private string strErrMsg;


		private double dblSupportNet;
		private double dblTotalNet;


		/// <summary>
		/// FirstEntry and LastEntry drive the grid's next-date calculation, and FirstEntry's day of
		/// month also anchors every month-based step in IncreasedMonth.
		/// </summary>
		private DateTime dtFirstEntry;
        private string strFrequency;
        private string strPutOnHold;
        private DateTime dtLastEntry;
        /// <summary>
        /// InsertData and UpdateData always write the fixed texts "No", "Yes" and "Fixed" to the
        /// ProformaBill, IgnoreWIP and AmountBasis columns. These three fields therefore reflect
        /// the database only after FetchDataIndivitual fills them.
        /// </summary>
        private string strProformaBill;
        private string strIgnoreWIP;
        private int intEntriesPosted;
        private string strAmountBasis;
        private string strAllocationType;
        private string strYearFlag;
        private int intCostCentreID;
        private int intTemplateID;
        private string strLinkedOutlay;
        private string strPayType;

       

        private string strPaymentMethod;
        /// <summary>
        /// FetchGridData joins this ID to NominalAnalysis to show the bank code and description; 0
        /// matches no bank there and leaves both empty.
        /// </summary>
        private int intBankID;
        /// <summary>
        /// Shown in the grid's PaymentFirstEntry column when the stored value is not NULL.
        /// </summary>
        private DateTime dtPaymentFirstEntry;




        private string strEmail1;
        private string strEmail2;

        private string strShowBreakdown;



        private string strContact;
        private DateTime dtStarted;
        private DateTime dtFinished;
        private string strStandAlone;
		#endregion
		
		#region Constructors

		#endregion
		
		#region Methods

		/// <summary>
		///  This method Inilialise intance members declared in the begining of class.
		///  Returns none.
	    /// </summary>
		public void InitDatabaseFields()
		{
            // Resets the record so that a fetch or a write starts from empty values: strings
            // become "", numbers 0 and dates dtNull, which the helpers later send as NULL.
            // StaffID, ID, ALFAmount and the connection objects keep their values. Calling it
            // before FetchDataIndivitual matters because that method leaves a field untouched
            // whenever its column is NULL.
            PaymentMethod = "";
            BankID = 0;

			intNoofICAIPacks = 0;
			intNoofBookkeepingClients = 0;
			intNoofCreditUnionsClients= 0;
			intNoofCharityClients=0;

			strUnlimited_Clients="";
			strRecurring = "";
			strTrained ="" ;
			intNoOfEntries = 0;
			intNoOfEntriesGenerated = 0;
			dblProductNet = 0;
			strProductVATCode = "";
			dblProductVATAmount = 0;
			dblProductGrossAmount =0;
			dblSupportNet = 0;
			strSupportVATCode = "";
			dblSupportVATAmount = 0;
			dblSupportGrossAmount = 0;
			dblTotalNet = 0;
			strTotalVATCode = "";
			dblTotalVATAmount = 0;
			dblTotalGrossAmount = 0;
			boolUnlimitedClient = false;
			dtRenewalDate = dtNull;
			dtLastGeneratedDate = dtNull;
			dtStartRecurringFrom = dtNull;
			
			intNoCompanies = 0;
			intNoUsers = 0;
			strErrMsg = "";
			boolUnlimitedClient = false;
			strRegistrationDetails = "";
			intClientID = 0;
			intJobID = 0;
			
			strLicence_Status = "";
			strNotes = "";
			strUnlimited_Clients ="";
			
			strALFVATCode = "";
			dblALFVATAmount = 0;
			dblALFGrossAmount =0;

            dtFirstEntry= dtNull;
            strFrequency = "";
            strPutOnHold = "";
            dtLastEntry= dtNull;
            strProformaBill = "";
            strIgnoreWIP= "";
            intEntriesPosted = 0;
            strAmountBasis= "";
            strAllocationType="";
            strYearFlag= "";
            intCostCentreID = 0;
            intTemplateID = 0;
            strLinkedOutlay = "";
            strPayType = "";
            dtPaymentFirstEntry = dtNull;
            dtStarted = dtNull;
            dtFinished = dtNull;
            strEmail1 = "";
            strEmail2 = "";
            strShowBreakdown = "";
            strContact = "";
            strStandAlone = "";
		}
		#endregion

        /// <summary>
        /// Written to and read from the StandAlones column; the column name is plural.
        /// </summary>
        public string StandAlone
        {
            get
            {
                return strStandAlone;
            }
            set
            {
                strStandAlone = value;
            }
        }

		public string Contact
		{
			get
			{
				return strContact;
			}
			set
			{
				strContact = value;
			}
		}

		public string ShowBreakdown
		{
			get
			{
				return strShowBreakdown;
			}
			set
			{
				strShowBreakdown = value;
			}
		}
        public string PaymentMethod
        {
            get
            {
                return strPaymentMethod;
            }
            set
            {
                strPaymentMethod = value;
            }
        }

        public int BankID
        {
            get
            {
                return intBankID;
            }
            set
            {
                intBankID = value;
            }
        }


        /// <summary>
        /// Written as CreatedBy by InsertData and as LastChangedBy by UpdateData. It is never read
        /// back from the database and is not reset by InitDatabaseFields.
        /// </summary>
        public int StaffID
        {
            get
            {
                return intStaffID;
            }
            set
            {
                intStaffID = value;
            }
        }
        public DateTime  FirstEntry
        {
            get
            {
                return dtFirstEntry;
            }
            set
            {
                dtFirstEntry = value;
            }
        }
        public DateTime PaymentFirstEntry
        {
            get
            {
                return dtPaymentFirstEntry;
            }
            set
            {
                dtPaymentFirstEntry = value;
            }
        }
		public DateTime  DateStarted
		{
			get
			{
				return dtStarted;
			}
			set
			{
				dtStarted = value;
			}
		}

		public DateTime  DateFinished
		{
			get
			{
				return dtFinished;
			}
			set
			{
				dtFinished = value;
			}
		}
        public string Frequency
        {
            get
            {
                return strFrequency;
            }
            set
            {
                strFrequency = value;
            }
        }

        public string PutOnHold
        {
            get
            {
                return strPutOnHold;
            }
            set
            {
                strPutOnHold = value;
            }
        }
        public DateTime LastEntry
        {
            get
            {
                return dtLastEntry;
            }
            set
            {
                dtLastEntry = value;
            }
        }

        public string ProformaBill
        {
            get
            {
                return strProformaBill;
            }
            set
            {
                strProformaBill = value;
            }
        }
        public string IgnoreWIP
        {
            get
            {
                return strIgnoreWIP;
            }
            set
            {
                strIgnoreWIP = value;
            }
        }
        public int EntriesPosted
        {
            get
            {
                return intEntriesPosted;
            }
            set
            {
                intEntriesPosted = value;
            }
        }
        public string  AmountBasis
        {
            get
            {
                return strAmountBasis;
            }
            set
            {
                strAmountBasis = value;
            }
        }
        public string AllocationType
        {
            get
            {
                return strAllocationType;
            }
            set
            {
                strAllocationType = value;
            }
        }
        public string YearFlag
        {
            get
            {
                return strYearFlag;
            }
            set
            {
                strYearFlag = value;
            }
        }
        public int CostCentreID
        {
            get
            {
                return intCostCentreID;
            }
            set
            {
                intCostCentreID = value;
            }
        }
        public int TemplateID
        {
            get
            {
                return intTemplateID;
            }
            set
            {
                intTemplateID = value;
            }
        }
        public string LinkedOutlay
        {
            get
            {
                return strLinkedOutlay;
            }
            set
            {
                strLinkedOutlay = value;
            }
        }
        public string PayType
        {
            get
            {
                return strPayType;
            }
            set
            {
                strPayType = value;
            }
        }





		





		public double ProductNet
		{
			get
			{
				return dblProductNet;
			}
			set
			{
				dblProductNet = value;
			}
		}

		public string ProductVATCode 
		{
			get
			{
				return strProductVATCode;
			}
			set
			{
				strProductVATCode = value;
			}
		}
		public double ProductVATAmount 
		{
			get
			{
				return dblProductVATAmount;
			}
			set
			{
				dblProductVATAmount = value;
			}
		}
		public double ProductGrossAmount
		{
			get
			{
				return dblProductGrossAmount;
			}
			set
			{
				dblProductGrossAmount = value;
			}
		}

		public double SupportNet
		{
			get
			{
				return dblSupportNet;
			}
			set
			{
				dblSupportNet = value;
			}
		}
		public string SupportVATCode
		{
			get
			{
				return strSupportVATCode;
			}
			set
			{
				strSupportVATCode = value;
			}
		}
		public double SupportVATAmount
		{
			get
			{
				return dblSupportVATAmount;
			}
			set
			{
				dblSupportVATAmount = value;
			}
		}

		public double SupportGrossAmount
		{
			get
			{
				return dblSupportGrossAmount;
			}
			set
			{
				dblSupportGrossAmount = value;
			}
		}
		public double ALFAmount
		{
			get
			{
				return dblALFAmount;
			}
			set
			{
				dblALFAmount = value;
			}
		}
		public double TotalNet
		{
			get
			{
				return dblTotalNet;
			}
			set
			{
				dblTotalNet = value;
			}
		}
		public string TotalVATCode
		{
			get
			{
				return strTotalVATCode;
			}
			set
			{
				strTotalVATCode = value;
			}
		}
		public double TotalVATAmount
		{
			get
			{
				return dblTotalVATAmount;
			}
			set
			{
				dblTotalVATAmount = value;
			}
		}

		public double TotalGrossAmount
		{
			get
			{
				return dblTotalGrossAmount;
			}
			set
			{
				dblTotalGrossAmount = value;
			}
		}
		public string ALFVATCode 
		{
			get
			{
				return strALFVATCode;
			}
			set
			{
				strALFVATCode = value;
			}
		}
		public double ALFVATAmount 
		{
			get
			{
				return dblALFVATAmount;
			}
			set
			{
				dblALFVATAmount = value;
			}
		}
		public double ALFGrossAmount
		{
			get
			{
				return dblALFGrossAmount;
			}
			set
			{
				dblALFGrossAmount = value;
			}
		}

		
		public int NoOfEntriesGenerated
		{
			get
			{
				return intNoOfEntriesGenerated;
			}
			set
			{
				intNoOfEntriesGenerated = value;
			}
		}
		public int NoOfEntries
		{
			get
			{
				return intNoOfEntries;
			}
			set
			{
				intNoOfEntries = value;
			}
		}
		/// <summary>
		/// FetchGridData also writes this property for each grid row. After a grid load it
		/// therefore holds the last row's value, or "No" if that row's column was empty.
		/// </summary>
		public string Trained
		{
            get
            {
				return strTrained;
			}
			set
			{
				strTrained = value;
			}
		}
        public string Recurring
		{
			get
			{
				return strRecurring;
			}
			set
			{
				strRecurring = value;
			}
		}
		public DateTime StartRecurringFrom
		{
			get
			{
				return dtStartRecurringFrom;
			}
			set
			{
				dtStartRecurringFrom = value;
			}
		}
		public DateTime LastGeneratedDate
		{
			get
			{
				return dtLastGeneratedDate;
			}
			set
			{
				dtLastGeneratedDate = value;
			}
		}
		public int NoofCreditUnionsClients
		{
			get
			{
				return intNoofCreditUnionsClients;
			}
			set
			{
				intNoofCreditUnionsClients = value;
			}
		}
		public int NoofBookkeepingClients
		{
			get
			{
				return intNoofBookkeepingClients;
			}
			set
			{
				intNoofBookkeepingClients = value;
			}
		}
		public int NoofCharityClients
		{
			get
			{
				return intNoofCharityClients;
			}
			set
			{
				intNoofCharityClients = value;
			}
		}
		/// <summary>
		/// Assign before DeleteProduct. InsertData sets it to 0 at the start and then to the new
		/// identity, so it stays 0 when the insert fails before the identity is read.
		/// </summary>
		public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID = value;
			}
		}
		public int ClientID
		{
			get
			{
				return intClientID;
			}
			set
			{
				intClientID = value;
			}
		}
		public int JobID
		{
			get
			{
				return intJobID;
			}
			set
			{
				intJobID = value;
			}
		}
		public DateTime RenewalDate
		{
			get
			{
				return dtRenewalDate;
			}
			set
			{
				dtRenewalDate = value;
			}
		}
		/// <summary>
		/// No data method reads or writes this flag; the stored UnlimitedCompanies value goes
		/// through Unlimited_Clients.
		/// </summary>
		public bool UnlimitedClient
		{
			get
			{
				return boolUnlimitedClient;
			}
			set
			{
				boolUnlimitedClient = value;
			}
		}
		public int NoCompanies
		{
			get
			{
				return intNoCompanies;
			}
			set
			{
				intNoCompanies = value;
			}
		}
		public int NoUsers
		{
			get
			{
				return intNoUsers;
			}
			set
			{
				intNoUsers = value;
			}
		}
		/// <summary>
		/// Read after a false return, or after FetchGridData, to get the exception text of the
		/// failure.
		/// </summary>
		public string ErrorMsg
		{
			get
			{
				return strErrMsg ;
			}
			set
			{
				strErrMsg = value;
			}
		}
		/// <summary>
		/// UpdateData rewrites this column only when the value is non-blank. UpdateDataIndivitual
		/// always writes it, turning a blank value into NULL.
		/// </summary>
		public string RegistrationDetails
		{
			get
			{
				return strRegistrationDetails;
			}
			set
			{
				strRegistrationDetails = value;
			}
		}
		public string Licence_Status
		{
			get
			{
				return strLicence_Status;
			}
			set
			{
				strLicence_Status = value;
			}
		}
		
		public string Notes
		{
			get
			{
				return strNotes;
			}
			set
			{
				strNotes= value;
			}
		}
		public string Unlimited_Clients
		{
			get
			{
				return strUnlimited_Clients;
			}
			set
			{
				strUnlimited_Clients = value;
			}
		}
		public int NoofICAIPacks
		{
			get
			{
				return intNoofICAIPacks;
			}
			set
			{
				intNoofICAIPacks = value;
			}
		}

		public string Email1
		{
			get
			{
				return strEmail1;
			}
			set
			{
				strEmail1 = value;
			}
		}
		public string Email2
		{
			get
			{
				return strEmail2;
			}
			set
			{
				strEmail2 = value;
			}
		}
		/// <summary>
		/// The caller supplies and owns this connection. The data methods open it and may close it,
		/// but never dispose it.
		/// </summary>
		public SqlConnection Connection
		{
			get
			{
				return objConnection;
			}
			set
			{
				objConnection = value;
			}
		}

        /// <summary>
        /// Adds a VarChar parameter holding the trimmed text, or DBNull when the text is null,
        /// empty or only whitespace. For example "  Yes " is sent as "Yes" and "   " as NULL, so a
        /// blank field clears its column. No length is set on the parameter.
        /// </summary>
        private void AddVarCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			if(strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = Convert.DBNull;
			}
			else
			{
				strValue = strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = strValue.Length>0?strValue:Convert.DBNull;
			}
		}
		/// <summary>
		/// Sends a bool as VarChar text, "Yes" for true and "No" for false. These are the same
		/// texts the Selected and UnlimitedCompanies columns hold elsewhere in this class.
		/// </summary>
		private void AddboolParameter(SqlCommand objCmd, string strParameterName, bool boolValue)
		{
			if(boolValue	== true)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "Yes";
			}
			else
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "No";
			}
		}
        /// <summary>
        /// Sends the date as DateTime, or DBNull when its year is 1. That covers dtNull and any
        /// default date, so unset dates reach the table as NULL rather than as year 1.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = dtValue.Year>1?dtValue:Convert.DBNull;
		}
        /// <summary>
        /// Sends the int as it is. A 0 is stored as 0, not NULL, so unset IDs such as BankID,
        /// CostCentreID or TemplateID are written as 0.
        /// </summary>
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}
        /// <summary>
        /// The double is passed with SqlDbType.Decimal, and no precision or scale is set on the
        /// parameter.
        /// </summary>
        private void AddDecimalParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Decimal));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}
		/// <summary>
		/// This method inserts data in a transction.
		/// </summary>
		public bool InsertData()
		{
    		try
			{
                // Reset first so that the catch block finds no reader from an earlier call, and so
                // that ID reads 0 if the insert fails before the identity comes back.
                objReader  = null;
                intID  =0;

				if(objConnection.State == System.Data.ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				// The command is bound to both the connection and the transaction; SqlClient
				// refuses to run a command on a connection with a pending local transaction unless
				// that transaction is assigned to it.
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

                // The column list and the VALUES list are matched by position, so a column added
                // to one must be added at the same place in the other. The batch ends with SELECT
                // @@IDENTITY, so the new key returns as a one-row result in the same round trip.
                strSQL = "INSERT INTO ProductLicence (ClientID,JobID,NoOfUsers,NoOfCompanies,UnlimitedCompanies,NoofICAIPacks,NoofBookkeepingClients,";
				strSQL+= " NoofCreditUnionsClients,NoofCharityClients,LicenceRenewalDate,Recurring,StartRecurringFrom,NoOfEntries,NoOfEntriesGenerated,LastGeneratedDate,";
				strSQL+= " ProductNet,ProductVATCode,ProductVATAmount,ProductGrossAmount,SupportVATCode,SupportVATAmount,SupportGrossAmount,SupportNet,TotalNet,TotalVATCode,";
				strSQL+= " TotalVATAmount,TotalGrossAmount,Licence_Status,Trained,Notes,RegistrationDetails, ";
                strSQL += " FirstEntry,Frequency,PutOnHold,LastEntry,ProformaBill,IgnoreWIP,EntriesPosted, ";
                strSQL += " AmountBasis,AllocationType,YearFlag,CostCentreID,TemplateID,LinkedOutlay,PayType,CreatedBy,CreatedOn,PaymentMethod,BankID,ALFAmount,PaymentFirstEntry, ";
                strSQL += " ALFVATCode,ALFVATAmount,ALFGrossAmount,Selected,Email1,Email2,ShowBreakdown,Contact,DateStarted,DateFinished,StandAlones)";
                strSQL += " VALUES (@ClientID,@JobID,@NoOfUsers,@NoOfCompanies,@UnlimitedCompanies,@NoofICAIPacks,@NoofBookkeepingClients,";
                strSQL += " @NoofCreditUnionsClients,@NoofCharityClients,@LicenceRenewalDate,@Recurring,@StartRecurringFrom,@NoOfEntries,@NoOfEntriesGenerated,@LastGeneratedDate,";
				strSQL+= " @ProductNet,@ProductVATCode,@ProductVATAmount,@ProductGrossAmount,@SupportVATCode,@SupportVATAmount,@SupportGrossAmount,@SupportNet,@TotalNet, ";
                strSQL += " @TotalVATCode,@TotalVATAmount,@TotalGrossAmount,@Licence_Status,@Trained,@Notes,@RegistrationDetails,";
                strSQL += " @FirstEntry,@Frequency,@PutOnHold,@LastEntry,@ProformaBill,@IgnoreWIP,@EntriesPosted, ";
                strSQL += " @AmountBasis,@AllocationType,@YearFlag,@CostCentreID,@TemplateID,@LinkedOutlay,@PayType,@CreatedBy,@CreatedOn,@PaymentMethod,@BankID,@ALFAmount,@PaymentFirstEntry, ";
                strSQL += " @ALFVATCode,@ALFVATAmount,@ALFGrossAmount,@Selected,@Email1,@Email2,@ShowBreakdown,@Contact,@DateStarted,@DateFinished,@StandAlones)  SELECT @@IDENTITY AS ID ";
				
                // These columns get fixed values on every insert rather than field values:
                // Selected "Yes", ProformaBill "No", IgnoreWIP "Yes" and AmountBasis "Fixed".
                AddVarCharParameter(objCommand, "@Selected","Yes");
                AddDecimalParameter(objCommand, "@ALFAmount", dblALFAmount);


                AddVarCharParameter(objCommand, "@PaymentMethod", strPaymentMethod);
                AddIntParameter(objCommand, "@BankID", intBankID);


                // CreatedOn comes from the clock of the machine running this code, not from the
                // database server.
                AddDateParameter(objCommand, "@CreatedOn", DateTime.Now);
                AddIntParameter(objCommand,"@CreatedBy", intStaffID);

                AddDateParameter(objCommand, "@FirstEntry", dtFirstEntry);
                AddVarCharParameter(objCommand, "@Frequency", strFrequency);
                AddVarCharParameter(objCommand, "@PutOnHold", strPutOnHold);
                AddDateParameter(objCommand, "@LastEntry", dtLastEntry);
                AddVarCharParameter(objCommand, "@ProformaBill", "No");
                AddVarCharParameter(objCommand, "@IgnoreWIP", "Yes");
                AddIntParameter(objCommand, "@EntriesPosted", intEntriesPosted);
                AddVarCharParameter(objCommand, "@AmountBasis", "Fixed");
                AddVarCharParameter(objCommand, "@AllocationType", strAllocationType);
                AddVarCharParameter(objCommand, "@YearFlag", strYearFlag);
                AddIntParameter(objCommand, "@CostCentreID", intCostCentreID);
                AddIntParameter(objCommand, "@TemplateID", intTemplateID);
                AddVarCharParameter(objCommand, "@LinkedOutlay",strLinkedOutlay);
                AddVarCharParameter(objCommand, "@PayType", strPayType);
                


                AddIntParameter(objCommand,"@ClientID",intClientID);
                AddIntParameter(objCommand,"@JobID",intJobID);
                AddIntParameter(objCommand,"@NoOfUsers",intNoUsers);
                AddIntParameter(objCommand,"@NoOfCompanies",intNoCompanies);
                AddIntParameter(objCommand,"@NoofICAIPacks",intNoofICAIPacks);
                AddIntParameter(objCommand,"@NoofBookkeepingClients",intNoofBookkeepingClients);
                AddIntParameter(objCommand,"@NoofCreditUnionsClients",intNoofCreditUnionsClients);

				AddIntParameter(objCommand,"@NoofCharityClients",intNoofCharityClients);

				AddDateParameter(objCommand,"@LicenceRenewalDate",dtRenewalDate);
				AddVarCharParameter(objCommand,"@Recurring",strRecurring);
				AddVarCharParameter(objCommand, "@Trained", strTrained );
				AddDateParameter(objCommand,"@StartRecurringFrom",dtStartRecurringFrom);
				AddIntParameter(objCommand,"@NoOfEntries",intNoOfEntries);
				AddIntParameter(objCommand,"@NoOfEntriesGenerated",intNoOfEntriesGenerated);
				AddDateParameter(objCommand,"@LastGeneratedDate",dtLastGeneratedDate);
		
				AddDecimalParameter(objCommand,"@ProductNet",dblProductNet);
				AddVarCharParameter(objCommand,"@ProductVATCode",strProductVATCode);
				AddDecimalParameter(objCommand,"@ProductVATAmount",dblProductVATAmount);
				AddDecimalParameter(objCommand,"@ProductGrossAmount",dblProductGrossAmount);
			
				AddDecimalParameter(objCommand,"@SupportNet",dblSupportNet);
				AddVarCharParameter(objCommand,"@SupportVATCode",strSupportVATCode);
				AddDecimalParameter(objCommand,"@SupportVATAmount", dblSupportVATAmount);
				AddDecimalParameter(objCommand,"@SupportGrossAmount",dblSupportGrossAmount);
				AddDecimalParameter(objCommand,"@TotalNet",dblTotalNet);
		
				AddVarCharParameter(objCommand,"@TotalVATCode",strTotalVATCode);
				AddDecimalParameter(objCommand,"@TotalVATAmount",dblTotalVATAmount);
				AddDecimalParameter(objCommand,"@TotalGrossAmount",dblTotalGrossAmount);
				AddVarCharParameter(objCommand,"@Licence_Status",strLicence_Status);
				AddVarCharParameter(objCommand,"@Notes",strNotes);
				AddVarCharParameter(objCommand,"@RegistrationDetails",strRegistrationDetails);
				
				// The UnlimitedCompanies column takes the Unlimited_Clients text, trimmed, or NULL
				// when blank.
				AddVarCharParameter(objCommand,"@UnlimitedCompanies",Unlimited_Clients);
				
				AddDateParameter(objCommand, "@PaymentFirstEntry", dtPaymentFirstEntry);

				AddVarCharParameter(objCommand,"@ALFVATCode",strALFVATCode);
				AddDecimalParameter(objCommand,"@ALFVATAmount",dblALFVATAmount);
				AddDecimalParameter(objCommand,"@ALFGrossAmount",dblALFGrossAmount);
				AddVarCharParameter(objCommand, "@Email1", Email1 );
				AddVarCharParameter(objCommand, "@Email2", Email2);
				AddVarCharParameter(objCommand, "@ShowBreakdown", strShowBreakdown);
				AddVarCharParameter(objCommand, "@Contact", strContact);
				AddDateParameter(objCommand, "@DateStarted", dtStarted);
				AddDateParameter(objCommand, "@DateFinished", dtFinished);
                AddVarCharParameter(objCommand, "@StandAlones", strStandAlone);
				
        
                objCommand.CommandText = strSQL;

                // The INSERT produces no result set, so the reader's first result is the SELECT
                // @@IDENTITY row. @@IDENTITY is the last identity value created in this
                // connection's session, and Convert.ToInt32 turns the returned numeric into an
                // int.
                objReader = objCommand.ExecuteReader();
                if (objReader .Read())
                    intID = Convert.ToInt32(objReader["ID"]);
                // Closed before Commit because SqlClient allows no further work on a connection
                // while a data reader is still open on it.
                objReader.Close();
				
				objCommand.Parameters.Clear();
				

				// After Commit the row is permanent; the connection is left open for the caller.
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				// Any failure, including a null connection or a constraint error, ends here and
				// the method returns false instead of throwing.
				strErrMsg = e.ToString();
				if (objReader != null && !objReader.IsClosed)
					objReader.Close();
				// After Commit or Rollback a transaction's Connection becomes null. This check
				// therefore rolls back only a transaction that is still pending, such as when the
				// INSERT itself failed.
				if (objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if (objCommand != null)
					objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// This method updates data in a transaction
		/// </summary>
		public bool UpdateData()
		{
			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

                // Updates every row whose ClientID and JobID match, not the row named by ID. If
                // none match, nothing changes, and the method still returns true because the
                // affected-row count is not checked.
                strSQL = "UPDATE ProductLicence  SET NoOfUsers =@NoOfUsers,NoOfCompanies =@NoOfCompanies,UnlimitedCompanies =@UnlimitedCompanies ";
				strSQL+= " ,NoofICAIPacks =@NoofICAIPacks,NoofBookkeepingClients =@NoofBookkeepingClients,NoofCreditUnionsClients =@NoofCreditUnionsClients,NoofCharityClients=@NoofCharityClients ";
                strSQL += " ,LicenceRenewalDate =@LicenceRenewalDate,Recurring =@Recurring,StartRecurringFrom =@StartRecurringFrom,NoOfEntries =@NoOfEntries ";
				strSQL+= " ,NoOfEntriesGenerated =@NoOfEntriesGenerated,LastGeneratedDate =@LastGeneratedDate,ProductNet =@ProductNet,ProductVATCode =@ProductVATCode ";
				strSQL+= " ,ProductVATAmount =@ProductVATAmount,ProductGrossAmount =@ProductGrossAmount,SupportVATCode =@SupportVATCode,SupportVATAmount =@SupportVATAmount ";
				strSQL+= " ,SupportGrossAmount =@SupportGrossAmount,TotalVATCode =@TotalVATCode,TotalVATAmount =@TotalVATAmount,TotalGrossAmount =@TotalGrossAmount ";
				strSQL+= " ,Licence_Status =@Licence_Status,Trained=@Trained,Notes =@Notes,SupportNet=@SupportNet,TotalNet=@TotalNet, ";
				strSQL+= " FirstEntry=@FirstEntry,Frequency=@Frequency,PutOnHold=@PutOnHold,LastEntry=@LastEntry,ProformaBill=@ProformaBill,IgnoreWIP=@IgnoreWIP,EntriesPosted=@EntriesPosted, ";
				strSQL+= " AmountBasis=@AmountBasis,AllocationType=@AllocationType,YearFlag=@YearFlag,CostCentreID=@CostCentreID,TemplateID=@TemplateID,LinkedOutlay=@LinkedOutlay,PayType=@PayType,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn ";

                strSQL += " ,PaymentMethod=@PaymentMethod,BankID=@BankID,ALFAmount=@ALFAmount,PaymentFirstEntry=@PaymentFirstEntry ";

				strSQL+= " ,ALFVATCode=@ALFVATCode,ALFVATAmount=@ALFVATAmount,ALFGrossAmount=@ALFGrossAmount,Email1=@Email1,Email2=@Email2,ShowBreakdown=@ShowBreakdown,Contact=@Contact,DateStarted=@DateStarted,DateFinished=@DateFinished,StandAlones=@StandAlones ";
                // RegistrationDetails is set only when the field holds non-blank text, so a blank
                // field keeps the stored value; the WHERE clause is appended in both branches. The
                // field must not be null, or Trim throws and the method returns false.
                if (strRegistrationDetails.Trim() != "")
                {
                    strSQL += " ,RegistrationDetails =@RegistrationDetails WHERE ClientID =@ClientID and JobID =@JobID ";
                    AddVarCharParameter(objCommand, "@RegistrationDetails", strRegistrationDetails);
                }
                else
                {
                    strSQL += " WHERE ClientID =@ClientID and JobID =@JobID ";
                }

				// Parameters bind to the SQL by name, so the order they are added in does not
				// matter. However, every placeholder in the SQL needs a parameter of the same name
				// or the command fails.
				AddVarCharParameter(objCommand,"@ALFVATCode",strALFVATCode);
				AddDecimalParameter(objCommand,"@ALFVATAmount",dblALFVATAmount);
				AddDecimalParameter(objCommand,"@ALFGrossAmount",dblALFGrossAmount);
				AddDecimalParameter(objCommand,"@ALFAmount",dblALFAmount);
				AddVarCharParameter(objCommand, "@PaymentMethod", strPaymentMethod);
				AddIntParameter(objCommand, "@BankID", intBankID);
				// Only LastChangedOn and LastChangedBy are written here; CreatedOn and CreatedBy
				// keep the values set at insert.
				AddDateParameter(objCommand, "@LastChangedOn", DateTime.Now);
				AddIntParameter(objCommand,"@LastChangedBy", intStaffID);
				AddDateParameter(objCommand,"@FirstEntry",dtFirstEntry);
				AddVarCharParameter(objCommand, "@Frequency", strFrequency);
				AddVarCharParameter(objCommand, "@PutOnHold", strPutOnHold);
				AddDateParameter(objCommand, "@LastEntry", dtLastEntry);
				AddVarCharParameter(objCommand, "@ProformaBill", "No");
				AddVarCharParameter(objCommand, "@IgnoreWIP", "Yes");
				AddIntParameter(objCommand, "@EntriesPosted",intEntriesPosted);
				AddVarCharParameter(objCommand, "@AmountBasis", "Fixed");
				AddVarCharParameter(objCommand, "@AllocationType",strAllocationType);
				AddVarCharParameter(objCommand, "@YearFlag", strYearFlag);
				AddIntParameter(objCommand, "@CostCentreID", intCostCentreID);
				AddIntParameter(objCommand, "@TemplateID", intTemplateID);
				AddVarCharParameter(objCommand, "@LinkedOutlay",strLinkedOutlay);
				AddVarCharParameter(objCommand, "@PayType", strPayType);
				
				AddIntParameter(objCommand,"@ClientID",intClientID);
				AddIntParameter(objCommand,"@JobID",intJobID);
				AddIntParameter(objCommand,"@NoOfUsers",intNoUsers);
				AddIntParameter(objCommand,"@NoOfCompanies",intNoCompanies);
				AddIntParameter(objCommand,"@NoofICAIPacks",intNoofICAIPacks);
				AddIntParameter(objCommand,"@NoofBookkeepingClients",intNoofBookkeepingClients);
				AddIntParameter(objCommand,"@NoofCreditUnionsClients",intNoofCreditUnionsClients);
				AddIntParameter(objCommand,"@NoofCharityClients",intNoofCharityClients);

				AddDateParameter(objCommand,"@LicenceRenewalDate",dtRenewalDate);
				AddVarCharParameter(objCommand,"@Recurring",strRecurring);
				AddVarCharParameter(objCommand, "@Trained", strTrained );
				AddDateParameter(objCommand,"@StartRecurringFrom",dtStartRecurringFrom);
				AddIntParameter(objCommand,"@NoOfEntries",intNoOfEntries);
				AddIntParameter(objCommand,"@NoOfEntriesGenerated",intNoOfEntriesGenerated);
				AddDateParameter(objCommand,"@LastGeneratedDate",dtLastGeneratedDate);

				AddDecimalParameter(objCommand,"@ProductNet",dblProductNet);
				AddVarCharParameter(objCommand,"@ProductVATCode",strProductVATCode);
				AddDecimalParameter(objCommand,"@ProductVATAmount",dblProductVATAmount);
				AddDecimalParameter(objCommand,"@ProductGrossAmount",dblProductGrossAmount);
				AddDecimalParameter(objCommand,"@SupportNet",dblSupportNet);
				AddVarCharParameter(objCommand,"@SupportVATCode",strSupportVATCode);
				AddDecimalParameter(objCommand,"@SupportVATAmount", dblSupportVATAmount);
				AddDecimalParameter(objCommand,"@SupportGrossAmount",dblSupportGrossAmount);
				
				AddDecimalParameter(objCommand,"@TotalNet",dblTotalNet);
				AddVarCharParameter(objCommand,"@TotalVATCode",strTotalVATCode);
				AddDecimalParameter(objCommand,"@TotalVATAmount",dblTotalVATAmount);
				AddDecimalParameter(objCommand,"@TotalGrossAmount",dblTotalGrossAmount);
				AddVarCharParameter(objCommand,"@Licence_Status",strLicence_Status);
				AddVarCharParameter(objCommand,"@Notes",strNotes);
				AddVarCharParameter(objCommand,"@UnlimitedCompanies",Unlimited_Clients);

                
				AddDateParameter(objCommand, "@PaymentFirstEntry", dtPaymentFirstEntry);
				AddVarCharParameter(objCommand, "@Email1", Email1 );
				AddVarCharParameter(objCommand, "@Email2", Email2);
				AddVarCharParameter(objCommand, "@ShowBreakdown", strShowBreakdown);
				AddVarCharParameter(objCommand, "@Contact", strContact);
				AddDateParameter(objCommand, "@DateStarted", dtStarted);
				AddDateParameter(objCommand, "@DateFinished", dtFinished);
                AddVarCharParameter(objCommand, "@StandAlones", StandAlone);
				objCommand.CommandText = strSQL;
				// The number of affected rows is ignored, so updating a missing pair still commits
				// and returns true.
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if (objCommand != null)
					objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// This method deletes data in a transaction
		/// </summary>
		public bool DeleteProduct()
		{
			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

                // Deletes by ID alone. If ID is 0 or matches no row, nothing is removed and the
                // method still returns true.
                strSQL = " Delete from ProductLicence WHERE ID = @ID";
         
				AddIntParameter(objCommand,"@ID",intID);
				objCommand.CommandText = strSQL;
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if (objCommand != null)
					objCommand.Dispose();
				return false;
			}
		}
		
		/// <summary>
		/// This method fetch one record from database and intialse the class variablses and set in interface object.
		/// </summary>
		public bool FetchDataIndivitual()
		{

            DateTime dtBlank = new DateTime(1,1,1);
			// Build the select command.
            strSQL = "SELECT ID,ClientID,JobID,NoOfUsers,NoOfCompanies,UnlimitedCompanies,NoofICAIPacks,NoofBookkeepingClients,NoofCreditUnionsClients,NoofCharityClients,LicenceRenewalDate,";
			strSQL+= "Recurring,StartRecurringFrom,NoOfEntries,NoOfEntriesGenerated,LastGeneratedDate,ProductNet,ProductVATCode,ProductVATAmount,ProductGrossAmount,";
			strSQL+= "SupportVATCode,SupportVATAmount,SupportGrossAmount,TotalVATCode,TotalVATAmount,TotalGrossAmount,Licence_Status,Trained,Notes,RegistrationDetails,SupportNet,TotalNet,";
            strSQL += "FirstEntry,Frequency,PutOnHold,LastEntry,ProformaBill,IgnoreWIP,EntriesPosted, ";
            strSQL += "AmountBasis,AllocationType,YearFlag,CostCentreID,TemplateID,LinkedOutlay,PayType,PaymentMethod,BankID,ALFAmount,PaymentFirstEntry,ALFVATCode,ALFVATAmount,ALFGrossAmount,";
            strSQL += "Email1,Email2,ShowBreakdown,Contact,DateStarted,DateFinished,StandAlones ";
            strSQL += "FROM ProductLicence ";
			// Set ClientID and JobID before calling. If several rows share the pair, only the
			// first row the reader returns is loaded.
			strSQL+= "where ClientID=@ClientID and JobID=@JobID";

			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				// This read runs on a plain command outside any transaction.
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Add("@ClientID", SqlDbType.Int);
				objCommand.Parameters["@ClientID"].Value = intClientID;
				objCommand.Parameters.Add("@JobID", SqlDbType.Int);
				objCommand.Parameters["@JobID"].Value = intJobID;
				objReader = objCommand.ExecuteReader();
				// When no row matches, no field changes and the method still returns true. ID then
				// keeps its earlier value, which is 0 after InitDatabaseFields.
				if (objReader.Read())
				{
					intID = Convert.ToInt32(objReader["ID"]);
					strStandAlone= Convert.ToString(objReader["StandAlones"]).Trim();
                    // DBNull.ToString() returns an empty string, so each length check skips NULL
                    // columns and leaves the field's current value. Numbers go through their text
                    // form and are parsed back by Convert.
                    if (objReader["BankID"].ToString().Length > 0)
                    {
                        intBankID = Convert.ToInt32(objReader["BankID"].ToString());
                    }
					strPaymentMethod = objReader["PaymentMethod"].ToString().Trim();
					if (objReader["ClientID"].ToString().Length > 0)
					{
						intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
					}
					if (objReader["JobID"].ToString().Length > 0)
					{
						intJobID = Convert.ToInt32(objReader["JobID"].ToString());
					}
					if (objReader["NoOfUsers"].ToString().Length > 0)
					{
						intNoUsers = Convert.ToInt32(objReader["NoOfUsers"].ToString());
					}
					if (objReader["NoOfCompanies"].ToString().Length > 0)
					{
						intNoCompanies = Convert.ToInt32(objReader["NoOfCompanies"].ToString());
					}
					if (objReader["NoofICAIPacks"].ToString().Length > 0)
					{
						intNoofICAIPacks = Convert.ToInt32(objReader["NoofICAIPacks"].ToString());
					}
					if (objReader["NoofBookkeepingClients"].ToString().Length > 0)
					{
						intNoofBookkeepingClients = Convert.ToInt32(objReader["NoofBookkeepingClients"].ToString());
					}
					if (objReader["NoofCreditUnionsClients"].ToString().Length > 0)
					{
						intNoofCreditUnionsClients = Convert.ToInt32(objReader["NoofCreditUnionsClients"].ToString());
					}
					if (objReader["NoofCharityClients"].ToString().Length > 0)
					{
						// Only this column has its own try. A value that Convert.ToInt32 cannot
						// parse becomes 0 here, instead of failing the whole fetch as a bad value
						// in any other column would.
						try
						{
							intNoofCharityClients = Convert.ToInt32(objReader["NoofCharityClients"].ToString());
						}
						catch
						{
							intNoofCharityClients = 0;
						}
					}

					if (objReader["NoOfEntries"].ToString().Length > 0)
					{
						intNoOfEntries = Convert.ToInt32(objReader["NoOfEntries"].ToString());
					}
					if (objReader["NoOfEntriesGenerated"].ToString().Length > 0)
					{
						intNoOfEntriesGenerated = Convert.ToInt32(objReader["NoOfEntriesGenerated"].ToString());
					}
				
					// Dates are turned into text and parsed back with Convert.ToDateTime, which
					// uses the current culture for both steps.
					if (objReader["LicenceRenewalDate"].ToString().Length > 0)
					{
						dtRenewalDate = Convert.ToDateTime(objReader["LicenceRenewalDate"].ToString());
					}

					if (objReader["StartRecurringFrom"].ToString().Length > 0)
					{
						dtStartRecurringFrom = Convert.ToDateTime(objReader["StartRecurringFrom"].ToString());
					}
					if (objReader["LastGeneratedDate"].ToString().Length > 0)
					{
						dtLastGeneratedDate = Convert.ToDateTime(objReader["LastGeneratedDate"].ToString());
					}
					// Text columns are copied without a NULL check, because a NULL becomes an
					// empty string; most of them are also trimmed.
					strLicence_Status = objReader["Licence_Status"].ToString().Trim();
					strRecurring = objReader["Recurring"].ToString().Trim();
					// Trained is kept untrimmed, unlike the neighbouring text columns.
					strTrained = Convert.ToString(objReader["Trained"]);
					strNotes = objReader["Notes"].ToString().Trim();
					RegistrationDetails = objReader["RegistrationDetails"].ToString().Trim();
					strUnlimited_Clients = objReader["UnlimitedCompanies"].ToString().Trim();

					if (objReader["ProductNet"].ToString().Length > 0)
					{
						dblProductNet = Convert.ToDouble(objReader["ProductNet"].ToString());
					}
					if (objReader["ProductVATAmount"].ToString().Length > 0)
					{
						dblProductVATAmount = Convert.ToDouble(objReader["ProductVATAmount"].ToString());
					}
					if (objReader["ALFAmount"].ToString().Length > 0)
					{
						dblALFAmount = Convert.ToDouble(objReader["ALFAmount"].ToString());
					}
					if (objReader["ProductGrossAmount"].ToString().Length > 0)
					{
						dblProductGrossAmount = Convert.ToDouble(objReader["ProductGrossAmount"].ToString());
					}
					if (objReader["SupportNet"].ToString().Length > 0)
					{
						dblSupportNet = Convert.ToDouble(objReader["SupportNet"].ToString());
					}
					if (objReader["SupportVATAmount"].ToString().Length > 0)
					{
						dblSupportVATAmount = Convert.ToDouble(objReader["SupportVATAmount"].ToString());
					}
					if (objReader["SupportGrossAmount"].ToString().Length > 0)
					{
						dblSupportGrossAmount = Convert.ToDouble(objReader["SupportGrossAmount"].ToString());
					}
					if (objReader["TotalNet"].ToString().Length > 0)
					{
						dblTotalNet = Convert.ToDouble(objReader["TotalNet"].ToString());
					}
					if (objReader["TotalVATAmount"].ToString().Length > 0)
					{
						dblTotalVATAmount = Convert.ToDouble(objReader["TotalVATAmount"].ToString());
					}
					if (objReader["TotalGrossAmount"].ToString().Length > 0)
					{
						dblTotalGrossAmount = Convert.ToDouble(objReader["TotalGrossAmount"].ToString());
					}
					strProductVATCode = objReader["ProductVATCode"].ToString().Trim();
					strSupportVATCode = objReader["SupportVATCode"].ToString().Trim();
					strTotalVATCode = objReader["TotalVATCode"].ToString().Trim();

					
					if (objReader["ALFVATAmount"].ToString().Length > 0)
					{
						dblALFVATAmount = Convert.ToDouble(objReader["ALFVATAmount"].ToString());
					}
					if (objReader["ALFGrossAmount"].ToString().Length > 0)
					{
						dblALFGrossAmount = Convert.ToDouble(objReader["ALFGrossAmount"].ToString());
					}
					strALFVATCode = objReader["ALFVATCode"].ToString().Trim();


					if (objReader["FirstEntry"].ToString().Length > 0)
					{
						dtFirstEntry = Convert.ToDateTime(objReader["FirstEntry"].ToString());
					}
					if (objReader["LastEntry"].ToString().Length > 0)
					{
						dtLastEntry = Convert.ToDateTime(objReader["LastEntry"].ToString());
					}
					strFrequency = objReader["Frequency"].ToString().Trim();
					strPutOnHold = objReader["PutOnHold"].ToString().Trim();
					strProformaBill= objReader["ProformaBill"].ToString().Trim();
					strIgnoreWIP = objReader["IgnoreWIP"].ToString().Trim();
					// Here the column value is converted directly rather than through its text
					// form.
					if (objReader["EntriesPosted"].ToString().Length > 0)
					{
						intEntriesPosted = Convert.ToInt32(objReader["EntriesPosted"]);
					}
					strAmountBasis = objReader["AmountBasis"].ToString().Trim();
					strAllocationType = objReader["AllocationType"].ToString().Trim();
					strYearFlag = objReader["YearFlag"].ToString().Trim();
					if (objReader["CostCentreID"].ToString().Length > 0)
					{
						intCostCentreID = Convert.ToInt32(objReader["CostCentreID"]);
					}
					if (objReader["TemplateID"].ToString().Length > 0)
					{
						intTemplateID = Convert.ToInt32(objReader["TemplateID"]);
					}
					strLinkedOutlay = objReader["LinkedOutlay"].ToString().Trim();
					strPayType = objReader["PayType"].ToString().Trim();



                    if (objReader["PaymentFirstEntry"].ToString().Length > 0)
                    {
                        dtPaymentFirstEntry = Convert.ToDateTime(objReader["PaymentFirstEntry"].ToString());
                    }
					if (objReader["DateStarted"].ToString().Length > 0)
					{
						dtStarted = Convert.ToDateTime(objReader["DateStarted"].ToString());
					}
					
					if (objReader["DateFinished"].ToString().Length > 0)
					{
						dtFinished = Convert.ToDateTime(objReader["DateFinished"].ToString());
					}
					// The e-mail, breakdown and contact values are copied untrimmed.
					strEmail1 = objReader["Email1"].ToString();
					strEmail2 = objReader["Email2"].ToString();
					strShowBreakdown = objReader["ShowBreakdown"].ToString();
					strContact = Convert.ToString(objReader["Contact"]);
                    // This second read replaces the trimmed value taken at the start of the row,
                    // so StandAlone ends up untrimmed.
                    strStandAlone = Convert.ToString(objReader["StandAlones"]);
					objReader.Close();
				}
				objCommand.Dispose();

				return true;
			}
			catch(Exception e)
			{
				// A bad number or date stops the fetch part way. Fields read before it keep their
				// new values, the rest keep their old ones, and the method returns false.
				strErrMsg = e.ToString();

				return false;
			}
		}

		/// <summary>
		/// This method updates data in a transaction
		/// </summary>
		public bool UpdateDataIndivitual()
		{
			try
			{
				if(objConnection.State == System.Data .ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;

				// Changes only the renewal date, user and company counts, the unlimited flag,
				// registration details and the four pack and client counts, for every row with the
				// same ClientID and JobID. All other columns, including LastChangedOn and
				// LastChangedBy, stay as they are.
				objCommand.CommandText =" UPDATE ProductLicence SET LicenceRenewalDate = @LicenceRenewalDate,NoOfUsers = @NoOfUsers ";
				objCommand.CommandText+=" ,UnlimitedCompanies = @UnlimitedCompanies ";
				objCommand.CommandText+=" ,NoOfCompanies = @NoOfCompanies ";
				objCommand.CommandText+=",RegistrationDetails = @RegistrationDetails,NoofICAIPacks=@NoofICAIPacks,NoofBookkeepingClients=@NoofBookkeepingClients,NoofCreditUnionsClients=@NoofCreditUnionsClients,NoofCharityClients=@NoofCharityClients ";
				objCommand.CommandText+=" WHERE ClientID = @ClientID and JobID = @JobID";
				
				AddDateParameter(objCommand,"@LicenceRenewalDate",dtRenewalDate);
				AddIntParameter(objCommand,"@NoOfUsers",NoUsers);
				AddIntParameter(objCommand,"@NoOfCompanies",NoCompanies);
				AddVarCharParameter(objCommand,"@UnlimitedCompanies",strUnlimited_Clients);
				AddVarCharParameter(objCommand,"@RegistrationDetails",strRegistrationDetails);
				AddIntParameter(objCommand,"@ClientID",intClientID);
				AddIntParameter(objCommand,"@JobID",intJobID);
				AddIntParameter(objCommand,"@NoofICAIPacks",intNoofICAIPacks);
				AddIntParameter(objCommand,"@NoofBookkeepingClients",intNoofBookkeepingClients);
				AddIntParameter(objCommand,"@NoofCreditUnionsClients",intNoofCreditUnionsClients);

				AddIntParameter(objCommand,"@NoofCharityClients",intNoofCharityClients);
				// The SQL is built straight into CommandText, so strSQL keeps whatever text an
				// earlier method left there.
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (objTransaction != null && objTransaction.Connection != null)
					objTransaction.Rollback();
				if (objCommand != null)
					objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// This method retrives the rows from database and prepare the datatable.
		/// </summary>
		public DataTable FetchGridData(string strFilterType)
		{
			// The columns are added in a fixed order that the object array in Rows.Add below must
			// follow, because values are placed by position: 32 columns and 32 values.
			DataTable objDataTable=new DataTable();
			objDataTable.Columns.Add("ID",Type.GetType("System.Int32"));
			objDataTable.Columns.Add("ClientID",Type.GetType("System.Int32"));
			objDataTable.Columns.Add("ClientCode",Type.GetType("System.String"));
			objDataTable.Columns.Add("ClientName",Type.GetType("System.String"));
			objDataTable.Columns.Add("JobID",Type.GetType("System.Int32"));
			objDataTable.Columns.Add("JobCode",Type.GetType("System.String"));
			objDataTable.Columns.Add("JobName",Type.GetType("System.String"));
			objDataTable.Columns.Add("NoOfUsers",Type.GetType("System.Int32"));
			// NoOfCompanies is text because the query returns either a number as text or the word
			// 'Unlimited'.
			objDataTable.Columns.Add("NoOfCompanies",Type.GetType("System.String"));
			objDataTable.Columns.Add("LicenceRenewalDate",Type.GetType("System.DateTime"));
			objDataTable.Columns.Add("Frequency",Type.GetType("System.String"));
			// These three columns hold display text with the currency symbol. The plain numbers go
			// into TotalNet1, TotalVATAmount1 and TotalGrossAmount1.
			objDataTable.Columns.Add("TotalNet",Type.GetType("System.String"));
			objDataTable.Columns.Add("TotalVATAmount",Type.GetType("System.String"));
			objDataTable.Columns.Add("TotalGrossAmount",Type.GetType("System.String"));
			objDataTable.Columns.Add("TotalNet1",Type.GetType("System.Double"));
			objDataTable.Columns.Add("TotalVATAmount1",Type.GetType("System.Double"));
			objDataTable.Columns.Add("TotalGrossAmount1",Type.GetType("System.Double"));
			objDataTable.Columns.Add("BankCode",Type.GetType("System.String"));
			objDataTable.Columns.Add("BankName",Type.GetType("System.String"));
			

			objDataTable.Columns.Add("ALFAmount",Type.GetType("System.String"));
			objDataTable.Columns.Add("ALFVATAmount",Type.GetType("System.String"));
			objDataTable.Columns.Add("ALFGrossAmount",Type.GetType("System.String"));
			objDataTable.Columns.Add("PaymentFirstEntry",Type.GetType("System.DateTime"));

			objDataTable.Columns.Add("FirstEntry",Type.GetType("System.DateTime"));
			objDataTable.Columns.Add("LastEntry",Type.GetType("System.DateTime"));
			// GenDate receives the computed next billing date, or stays empty when none applies.
			objDataTable.Columns.Add("GenDate",Type.GetType("System.DateTime"));
			objDataTable.Columns.Add("Licence_Status",Type.GetType("System.String"));
			objDataTable.Columns.Add("ShowBreakDown",Type.GetType("System.String"));
			objDataTable.Columns.Add("DateStarted",Type.GetType("System.DateTime"));
			objDataTable.Columns.Add("DateFinished",Type.GetType("System.DateTime"));
			objDataTable.Columns.Add("CurrencySymbol",Type.GetType("System.String"));
			objDataTable.Columns.Add("Trained",Type.GetType("System.String"));
			DataSet objDataSet=new DataSet();
			// The CASE returns 'Unlimited' when UnlimitedCompanies is 'Yes'; otherwise it returns
			// NoOfCompanies as text, so a licence with 5 companies shows '5'.
			strSQL = "SELECT P.ID,P.ClientID,P.JobID,P.NoOfUsers,NoOfCompanies= CASE WHEN P.UnlimitedCompanies ='Yes' THEN 'Unlimited' ELSE CONVERT(varchar(10),P.NoOfCompanies) END,P.UnlimitedCompanies,P.NoofICAIPacks,P.NoofBookkeepingClients,P.NoofCreditUnionsClients,P.NoofCharityClients,P.LicenceRenewalDate";
			strSQL+=",P.Recurring,P.StartRecurringFrom,P.NoOfEntries,P.NoOfEntriesGenerated,P.LastGeneratedDate,P.ProductNet,P.ProductVATCode,P.ProductVATAmount,P.ProductGrossAmount";
			strSQL+=",P.SupportVATCode,P.SupportVATAmount,P.SupportGrossAmount,P.TotalVATCode,P.TotalVATAmount,P.TotalGrossAmount,P.Licence_Status,P.Notes,P.RegistrationDetails,P.SupportNet,P.TotalNet, ";
            strSQL += "P.FirstEntry,P.Frequency,P.PutOnHold,P.LastEntry,P.ProformaBill,P.IgnoreWIP,P.EntriesPosted, ";
            strSQL += "P.AmountBasis,P.AllocationType,P.YearFlag,P.CostCentreID,P.TemplateID,P.LinkedOutlay,P.PayType,P.PaymentMethod,P.BankID,P.ALFAmount,P.PaymentFirstEntry,P.ALFVATCode,P.ALFVATAmount,P.ALFGrossAmount, ";
            strSQL += "C.Code as ClientCode,N.Name as ClientName,J.Code as JobCode,J.Name as JobName,NA.Code as BankCode,NA.Description as BankName,P.Email1,P.Email2,P.ShowBreakdown,CU.CurrencySymbol,P.DateStarted,P.DateFinished,P.Trained ";
            strSQL += "FROM ProductLicence P ";
            // Inner joins keep only licences whose client and client name rows exist. Job, bank
            // and currency are left joins, so a missing one gives empty codes, names and symbol.
            strSQL += "Inner Join Client C on P.ClientID=C.ID ";
            strSQL += "Inner Join Name N on C.NameID=N.ID ";
            strSQL += "Left Join Job J on P.JobID=J.ID ";
            strSQL += "Left Join NominalAnalysis NA on P.BankID=NA.ID ";
			strSQL+="LEFT JOIN Currency CU ON C.CurrencyID = CU.ID ";
			// Both "All" and "" load every row. Any other value adds the WHERE clause, and for
			// null the ?? below makes it compare ClientType with an empty string.
			if(strFilterType=="All")
				strFilterType="";
			if(strFilterType!="")
				strSQL=strSQL+"Where C.ClientType = @ClientType ";
			try
			{
				if (objConnection.State == System.Data.ConnectionState.Open)
					objConnection.Close();
				
				objConnection.Open();
				// The adapter runs the query on the connection just opened, outside any
				// transaction.
				SqlDataAdapter objSQLDataAdapter=new SqlDataAdapter(strSQL,objConnection);
				if(strFilterType!="")
					objSQLDataAdapter.SelectCommand.Parameters.AddWithValue("@ClientType", strFilterType ?? "");
				objSQLDataAdapter.Fill(objDataSet);

				// The connection is closed as soon as the rows are in the DataSet, before the
				// per-row work starts.
				objSQLDataAdapter.Dispose();
				objConnection.Close();
				// These locals share names with several fields, including intID, intClientID,
				// intJobID, strFrequency and dblTotalNet, so the loop leaves those fields
				// unchanged. Only the Trained property below writes to the object.
				int intID=0;
				int intClientID=0;
				string strCode;
				string strName;
				int intJobID = 0;
				string strJCode;
				string strJName;
				int intUsers=0;
				string strCompanies;
				Object objRenewalDate;
				string strLicstatus;
				string strFrequency;
				string strTotalNet;
				string strTotalNetVat;
				string strTotalGross;
				double dblTotalNet=0;
				double dblTotalNetVat=0;
				double dblTotalGross=0;
				string strBankCode;
				string strBankName;

				double dblALFNet=0;
				double dblALFNetVat=0;
				double dblALFGross=0;
				string strALFNet;
				string strALFNetVat;
				string strALFGross;
				Object objProdFirst;
				Object objProdLast;
				Object objCalcLast;
				Object objBillDate;
				string strOSymbol="";
				foreach(DataRow row in objDataSet.Tables[0].Rows)
				{
					// A NULL currency symbol becomes an empty string, so amounts are then shown
					// without a symbol.
					strOSymbol = row["CurrencySymbol"].ToString();
					intID=Convert.ToInt32(row["ID"]);
					intClientID= Convert.ToInt32(row["ClientID"]);
					strCode=row["ClientCode"].ToString();
					strName =row["ClientName"].ToString();
					intJobID = Convert.ToInt32(row["JobID"]);
					strJCode = row["JobCode"].ToString();
					strJName = row["JobName"].ToString();
					intUsers = Convert.ToInt32(row["NoOfUsers"]);
					strCompanies=row["NoOfCompanies"].ToString();
					// An empty date is added as null, which leaves that DateTime cell empty in the
					// table.
					if(row["LicenceRenewalDate"].ToString().Length>0)
						objRenewalDate=Convert.ToDateTime(row["LicenceRenewalDate"]);
					else
						objRenewalDate=null;
					strFrequency = row["Frequency"].ToString();
					if(row["TotalNet"].ToString().Length>0)
					{
						dblTotalNet=Convert.ToDouble(row["TotalNet"]) ;
						// Format "n" uses the current culture's group separator and decimal
						// digits. Under an English culture with symbol € , 1234.5 becomes
						// "€1,234.50", while a NULL amount shows "0.00" with no symbol.
						strTotalNet = strOSymbol + dblTotalNet.ToString("n");
					}
					else
						strTotalNet = "0.00";
					if(row["TotalVATAmount"].ToString().Length>0)
					{
						dblTotalNetVat=Convert.ToDouble(row["TotalVATAmount"]) ;
						strTotalNetVat = strOSymbol + dblTotalNetVat.ToString("n");
					}
					else
						strTotalNetVat ="0.00";
					if(row["TotalGrossAmount"].ToString().Length>0)
					{
						dblTotalGross=Convert.ToDouble(row["TotalGrossAmount"]);
						strTotalGross = strOSymbol + dblTotalGross.ToString("n");
					}
					else
						strTotalGross = "0.00";

					strBankCode=row["BankCode"].ToString();
					strBankName=row["BankName"].ToString();


					// PaymentFirstEntry goes to the table through objBillDate, placed at the
					// PaymentFirstEntry column's position.
					if(row["PaymentFirstEntry"].ToString().Length>0)
						objBillDate=Convert.ToDateTime(row["PaymentFirstEntry"]);
					else
						objBillDate=null;




					if(row["ALFAmount"].ToString().Length>0)
					{
						dblALFNet=Convert.ToDouble(row["ALFAmount"]) ;
						strALFNet = strOSymbol + dblALFNet.ToString("n");
					}
					else
						strALFNet = "0.00";
					if(row["ALFVATAmount"].ToString().Length>0)
					{
						dblALFNetVat=Convert.ToDouble(row["ALFVATAmount"]) ;
						strALFNetVat = strOSymbol + dblALFNetVat.ToString("n");
					}
					else
						strALFNetVat = "0.00";
					if(row["ALFGrossAmount"].ToString().Length>0)
					{
						dblALFGross=Convert.ToDouble(row["ALFGrossAmount"]);
						strALFGross = strOSymbol + dblALFGross.ToString("n");
					}
					else
						strALFGross = "0.00";


					if(row["FirstEntry"].ToString().Length>0)
						objProdFirst=Convert.ToDateTime(row["FirstEntry"]);
					else
						objProdFirst=null;

					if(row["LastEntry"].ToString().Length>0)
						objProdLast=Convert.ToDateTime(row["LastEntry"]);
					else
						objProdLast=null;

					// Setting the property here changes the object's own Trained field, row by
					// row.
					if(row["Trained"].ToString().Length>0)
						Trained = Convert.ToString(row["Trained"]);
					else
						Trained = "No";

                    // The next billing date is shown only while fewer entries have been posted
                    // than planned. If nothing has been posted yet, the first entry date is used.
                    // After that, one frequency step is added to the last entry. A row with no
                    // FirstEntry shows no next date. Both counts must be non-NULL here, or the
                    // conversion throws and ends the loop.
                    if (row["FirstEntry"].ToString().Length > 0 && Convert.ToInt32(row["EntriesPosted"]) < Convert.ToInt32(row["NoOfEntries"]))
                    {
                        if (row["LastEntry"].ToString().Length > 0)
                            objCalcLast = GetNextPaymentDate(Convert.ToString(row["Frequency"]), Convert.ToDateTime(row["LastEntry"]), Convert.ToDateTime(row["FirstEntry"]));
                        else
                            objCalcLast = Convert.ToDateTime(row["FirstEntry"]);
                    }
                    else
                    {
                        objCalcLast = null;
                    }

					// Values follow the column order set at the top of the method; objCalcLast
					// lands in GenDate.
					objDataTable.Rows.Add(new object[]{intID,
													  intClientID,
													  strCode,
													  strName,
													  intJobID,
													  strJCode,
													  strJName,
													  intUsers,
													  strCompanies,
													  objRenewalDate,
													  strFrequency,
													  strTotalNet,
													  strTotalNetVat,
													  strTotalGross,
													  dblTotalNet,
													  dblTotalNetVat,
													  dblTotalGross,
													  strBankCode,
													  strBankName,
													  strALFNet,
													  strALFNetVat,
													  strALFGross,
													  objBillDate,
													  objProdFirst,
													  objProdLast,
													  objCalcLast,
													  row["Licence_Status"].ToString(),
													  row["ShowBreakDown"].ToString(),
													  row["DateStarted"],
													  row["DateFinished"],
											strOSymbol, Trained});	
				}
			}
			catch(Exception e)
			{
				// On any failure the exception text goes to ErrorMsg, and the table is still
				// returned holding the rows added before the failure.
				strErrMsg = e.ToString();
			}
			return objDataTable;
		}

        /// <summary>
        /// Returns the date one frequency step after dtInputDate. Day and week steps add a fixed
        /// number of days, month-based steps go through IncreasedMonth so the day of month follows
        /// dtFirstEntry, and year steps use AddYears. The frequency text must match a case exactly,
        /// including letter case and hyphens.
        /// </summary>
        public DateTime GetNextPaymentDate(string strFrequency, DateTime dtInputDate, DateTime dtFirstEntry)
		{
			DateTime tmpDate = new DateTime(1,1,1);
			switch(strFrequency)
			{
				case "Daily":
					tmpDate = dtInputDate.AddDays(1);
					break;

				case "Weekly":
					tmpDate = dtInputDate.AddDays(7);
					break;

				case "Fortnightly":
					tmpDate = dtInputDate.AddDays(15);
					break;

				case "Monthly":
					// Monthly, Bi-Monthly, Quarterly and Half-Yearly pass 1, 2, 3 and 6 months to
					// IncreasedMonth.
					tmpDate = IncreasedMonth(dtInputDate,1,dtFirstEntry);
					break;
				
				case "Bi-Monthly":
					tmpDate = IncreasedMonth(dtInputDate,2,dtFirstEntry);
					break;

				case "Quarterly":
					tmpDate = IncreasedMonth(dtInputDate,3,dtFirstEntry);
					break;

				case "Half-Yearly":
					tmpDate = IncreasedMonth(dtInputDate,6,dtFirstEntry);
					break;

				case "Annually":
					// AddYears keeps month and day, except that 29 February becomes 28 February in
					// a non-leap year. Annually and Yearly give the same result.
					tmpDate = dtInputDate.AddYears(1);
					break;
				case "Yearly":
					tmpDate = dtInputDate.AddYears(1);
					break;
				case "Bi-Annually":
					tmpDate = dtInputDate.AddYears(2);
					break;
			}
			// Any other text, including null or an empty string, matches no case and returns the
			// year-1 date. FetchGridData stores that date in GenDate as it is.
			return tmpDate;
		}

        /// <summary>
        /// Moves dtInputDate forward by intIncrement months while tying the day of month to
        /// dtFirstEntry. A schedule that began on the 30th or 31st therefore does not drift to an
        /// earlier day after passing through a short month.
        /// </summary>
        public DateTime IncreasedMonth(DateTime dtInputDate, int intIncrement, DateTime dtFirstEntry)
		{
			DateTime dtTemp = new DateTime(1,1,1);
			// When the first entry fell on the last day of its month, every result is pushed to
			// the last day of its own month.
			bool boolFlag = this.IsLastDayOfMonths(dtFirstEntry);
			if(boolFlag)
			{
				dtTemp = dtInputDate.AddMonths(intIncrement);
				// For example, with a first entry on 31 January and an input of 28 February in a
				// non-leap year, AddMonths(1) gives 28 March. The loop then steps to 29, 30 and 31
				// March, where IsLastDayOfMonths ends it.
				while(!this.IsLastDayOfMonths(dtTemp))
				{
					dtInputDate = dtTemp;
					dtTemp = dtInputDate.AddDays(1);
				}
			}
			else
			{
				dtTemp = dtInputDate.AddMonths(intIncrement);
				// For example, with a first entry on the 30th and an input of 28 February from an
				// earlier step, adding one month gives 28 March. The difference 30 − 28 = 2 then
				// moves it to 30 March, back on the schedule's day; a negative difference moves
				// the date back instead.
				int intDayDiff = dtFirstEntry.Day - dtTemp.Day;
				int intTempMonth = dtTemp.Month;
				if(intDayDiff!=0)
				{
					dtTemp = dtTemp.AddDays(intDayDiff);
					int intTemp1Month = dtTemp.Month;
					// If the correction crosses into the next month, the date is pulled back to
					// the last day of the month it left. For example, with a first entry and input
					// of 30 January in a non-leap year, AddMonths clamps to 28 February. Adding 2
					// days reaches 2 March, whose month is greater, so subtracting its day 2 gives
					// 28 February.
					if(intTemp1Month>intTempMonth)
					{
						intDayDiff = dtTemp.Day;
						dtTemp = dtTemp.AddDays(-intDayDiff);
					}					
				}					
			}				
			return dtTemp;
		}
		
		/// <summary>
		/// True only when the date is the final day of its month, judged from month and day, with
		/// February depending on DateTime.IsLeapYear.
		/// </summary>
		public bool IsLastDayOfMonths(DateTime dtInputDate)
		{
			bool boolFlag = false;
			int intMonth = dtInputDate.Month;
			int intDay = dtInputDate.Day;
			int intYear = dtInputDate.Year;
			switch(intMonth)
			{
				case 1:
				case 3:
				case 5:
				case 7:
				case 8:
				case 10:
				case 12:
					if(intDay==31)
					{
						boolFlag=true;
					}
					break;

				case 4:
				case 6:
				case 9:
				case 11:
					if(intDay==30)
					{
						boolFlag=true;
					}
					break;
					
				case 2:
					// In a leap year only the 29th counts, so 28 February returns false; in other
					// years the 28th counts.
					if(DateTime.IsLeapYear(intYear) && intDay==29)
					{
						boolFlag=true;
					}
					else if(intMonth==2 && !DateTime.IsLeapYear(intYear) && intDay==28)
					{
						boolFlag=true;
					}
					else
						boolFlag=false;
					break;				
			}
			return boolFlag;
		}
	}
}
