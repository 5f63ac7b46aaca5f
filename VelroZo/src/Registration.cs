/*
 * Keeps the application's licence registration settings in memory and copies them to and from SQL
 * Server. Three stores are used: a Registration table with one column per setting, a
 * ProductRegistration row holding the settings as an XML option table passed through Encrypt, and
 * a LicenceInformation table keyed by client and job. A caller assigns Connection, and
 * DatabaseName for the key paths, then calls Logon. Logon inserts first-run defaults when nothing
 * is registered and otherwise calls FetchData, which loads the settings and decides warning and
 * expiry. All data methods share the connection, command, reader, transaction and option-table
 * fields, and each one closes and reopens the connection first, so calls must not overlap.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace VelroZo
{
	public class Registration
	{
		//Defining Private Vaiables
		private SqlDataReader objReader;
		/// <summary>
		/// Must be assigned through Connection before any data method runs. Each method closes this
		/// connection if it is open, reopens it and leaves it open afterwards. SaveRegReqStatus is
		/// the exception: it uses a separate connection built from this one's connection string.
		/// </summary>
		private SqlConnection objConnection;
		/// <summary>
		/// Scratch SQL text that is rebuilt before each use, so it carries nothing useful from one
		/// call to the next.
		/// </summary>
		private string strSQL;
		private SqlCommand objCommand;
		/// <summary>
		/// Transaction started by the insert, update and delete methods. Their commands are
		/// enlisted in it, and the update methods roll it back in their catch blocks.
		/// </summary>
		private SqlTransaction objTransaction;
		/// <summary>
		/// Year-1 date used throughout to mean "no date". AddDateParameter sends any Year-1 value
		/// as NULL, and SetDateTimeValue returns the same value when a conversion fails.
		/// </summary>
		private DateTime dtNull;
		private int intID;
		private DateTime dtRenewalDate;
		private bool boolUnlimitedClient;
		private int intNoClients;
		private int intNoStaffs;
		private int intNoUsers;
		private string strSerialNo;
		private string strDemoData;
		private DateTime dtFirstLoggedOn;
		private string strShowWarning;
		private string strErrMsg;
		/// <summary>
		/// The fetch methods set this flag and intDaysRemaining but never clear them. Only
		/// InitDatabaseFields resets them.
		/// </summary>
		private bool boolShowWarning;
		private int intDaysRemaining;
		/// <summary>
		/// Module switches. The Registration table stores each one as "Yes"/"No" text. In the XML
		/// option form a module counts as off when its user count is 0.
		/// </summary>
		private bool boolContact;
		private bool boolBilling;
		private bool boolProject;
		private bool boolMarketing;
		private bool boolFinancial;
		private bool boolPurchase;
		private bool boolMultiCurrency;
		private bool boolClientAcc;
		private bool boolDocManagement;
		private bool boolDeadLineManagement;
		/// <summary>
		/// Per-module user counts. UpdateData writes 0 for a module whose switch is off, and
		/// FetchData turns a stored 0 back into a switched-off module.
		/// </summary>
		private int intContactUser;
		private int intBillingUser;
		private int intProjectUser;
		private int intMarketingUser;
		private int intFinancialUser;
		private int intPurchaseUser;
		private int intMultiCurrencyUser;
		private int intClientAccUser;
		private int intDocManagementUser;
		private int intDeadLineManagementUser;
		/// <summary>
		/// Read from the RegnType column. CalcSerialNo chooses its starting constant from this
		/// value through RegistrationType.
		/// </summary>
		private string strRegnType;
		private string strDetails;
		/// <summary>
		/// Together with intJobID, selects the LicenceInformation row that FetchDataIndivitual and
		/// UpdateDataIndivitual read and write.
		/// </summary>
		private int intClientID = 0;
		private int intJobID = 0;
		private string strLicence_Status;
		private string strNotes;
		private string strActivationKey;
		/// <summary>
		/// Text copy of the LicenceInformation column. It is kept separately from
		/// boolUnlimitedClient and never converted to it.
		/// </summary>
		private string strUnlimited_Clients;
		private string strDatabaseName;
		/// <summary>
		/// create_date of the database named by strDatabaseName, read from sys.databases.
		/// CalcKey(true) derives its key from this value, so DatabaseName must name an existing
		/// database before InsertData(true) or FetchData runs.
		/// </summary>
		private DateTime dtDBCreateDate;
		/// <summary>
		/// Set only by FetchData: when the renewal date has passed, or, for the Registration table,
		/// when the stored activation key differs from the computed one.
		/// </summary>
		private bool boolRegistrationExpired;
		/// <summary>
		/// True when the settings live in the ProductRegistration row rather than the Registration
		/// table. IsEmpty and FetchData set it, and SaveRegReqStatus uses it to pick the table it
		/// updates.
		/// </summary>
		private bool boolNewRegistrationMethod;
		private string strNewActivationKey;
		/// <summary>
		/// Two-column table of OptionName/OptionCount pairs that is serialised into
		/// RegistrationInfo. InitDatabaseFields creates it, and the insert, update and fetch
		/// methods clear and refill it.
		/// </summary>
		private DataTable dtblOptions;
		/// <summary>
		/// After FetchData this holds the decrypted XML. After InsertData or UpdateData it holds
		/// the Encrypt output that was written to the table.
		/// </summary>
		private string strRegistrationInfo;
		private string strEmail1;
		private string strRequestSent;
		private DateTime dtRequestSentOn;
		private string strPracticeName;
		private bool boolFundManagement;
		private int intFundManagementUser;

		/// <summary>
		/// Resets every setting to its default: dates to dtNull, counts and IDs to 0 (intID
		/// excepted), every module user count to 1, and a new empty option table. The first seven
		/// module switches start on and the other four start off. This matches how the fetch
		/// methods read the Yes/No columns: the first seven count as on unless the column says
		/// "No", the rest count as off unless it says "Yes".
		/// </summary>
		public void InitDatabaseFields()
		{
			strDatabaseName = "";
			dtRenewalDate = dtNull;
			intNoClients = 0;
			intNoStaffs = 0;
			intNoUsers = 0;
			strSerialNo = "";
			strDemoData = "";
			dtFirstLoggedOn = dtNull;
			strErrMsg = "";
			strShowWarning = "";
			boolShowWarning = false;
			intDaysRemaining = 0;
			boolContact = true;
			boolBilling = true;
			boolProject = true;
			boolMarketing = true;
			boolFinancial = true;
			boolPurchase = true;
			boolMultiCurrency = true;
			boolClientAcc = false;
			boolDocManagement = false;
			boolDeadLineManagement = false;
			boolUnlimitedClient = false;
			boolFundManagement = false;
			intContactUser = 1;
			intBillingUser = 1;
			intProjectUser = 1;
			intMarketingUser = 1;
			intFinancialUser = 1;
			intPurchaseUser = 1;
			intMultiCurrencyUser = 1;
			intClientAccUser = 1;
			intDocManagementUser = 1;
			intDeadLineManagementUser = 1;
			intFundManagementUser = 1;
			strRegnType = "";
			strDetails = "";
			intClientID = 0;
			intJobID = 0;
			strLicence_Status = "";
			strNotes = "";
			strActivationKey = "";
			strUnlimited_Clients = "";
			dtDBCreateDate = dtNull;
			boolRegistrationExpired = false;
			boolNewRegistrationMethod = false;
			strNewActivationKey = "";
			strRegistrationInfo = "";
			strEmail1 = "";
			strRequestSent = "";
			dtRequestSentOn = dtNull;
			strPracticeName = "";
			// Both columns hold strings, so counts and dates are stored as text.
			// SerializeTableToString and the XML read in FetchData depend on the column names
			// OptionName and OptionCount.
			dtblOptions = new DataTable();
			dtblOptions.Columns.Add("OptionName", System.Type.GetType("System.String"));
			dtblOptions.Columns.Add("OptionCount", System.Type.GetType("System.String"));

		}
		public DateTime DBCreateDate
		{
			get
			{
				return dtDBCreateDate;
			}
			set
			{
				dtDBCreateDate = value;
			}
		}
		/// <summary>
		/// Read-only; FetchData is the only writer.
		/// </summary>
		public bool RegistrationExpired
		{
			get
			{
				return boolRegistrationExpired;
			}
		}
		/// <summary>
		/// Read-only outside the class; IsEmpty and FetchData set it.
		/// </summary>
		public bool NewRegistrationMethod
		{
			get
			{
				return boolNewRegistrationMethod;

			}
		}
		public string NewActivationKey
		{
			get
			{
				return strNewActivationKey;
			}
			set
			{
				strNewActivationKey = value;
			}
		}
		/// <summary>
		/// Exposes the same DataTable instance the methods fill. A table assigned here is cleared
		/// and refilled by later inserts, updates and fetches, so it must have the OptionName and
		/// OptionCount columns.
		/// </summary>
		public DataTable RegOptions
		{
			get
			{
				return dtblOptions;
			}
			set
			{
				dtblOptions = value;
			}
		}
		/// <summary>
		/// Its content depends on the last operation: decrypted XML after FetchData, encrypted text
		/// after InsertData or UpdateData.
		/// </summary>
		public string RegistrationInfo
		{
			get
			{
				return strRegistrationInfo;
			}
			set
			{
				strRegistrationInfo = value;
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
		public string RequestSent
		{
			get
			{
				return strRequestSent;
			}
			set
			{
				strRequestSent = value;
			}
		}
		public DateTime RequestSentOn
		{
			get
			{
				return dtRequestSentOn;
			}
			set
			{
				dtRequestSentOn = value;
			}
		}
		public string DatabaseName
		{
			get
			{
				return strDatabaseName;
			}
			set
			{
				strDatabaseName = value;
			}
		}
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
		public int NoClients
		{
			get
			{
				return intNoClients;
			}
			set
			{
				intNoClients = value;
			}
		}
		public int NoStaffs
		{
			get
			{
				return intNoStaffs;
			}
			set
			{
				intNoStaffs = value;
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
		public string SerialNo
		{
			get
			{
				return strSerialNo;
			}
			set
			{
				strSerialNo = value;
			}
		}
		public string DemoData
		{
			get
			{
				return strDemoData;
			}
			set
			{
				strDemoData = value;
			}
		}
		public DateTime FirstLoggedOn
		{
			get
			{
				return dtFirstLoggedOn;
			}
			set
			{
				dtFirstLoggedOn = value;
			}
		}
		/// <summary>
		/// Returns the trimmed text. The warning checks also compare the trimmed value against
		/// "No".
		/// </summary>
		public string ShowWarning
		{
			get
			{
				return strShowWarning.Trim();
			}
			set
			{
				strShowWarning = value;
			}
		}
		public string ErrorMsg
		{
			get
			{
				return strErrMsg;
			}
			set
			{
				strErrMsg = value;
			}
		}
		/// <summary>
		/// Days from today to the renewal date. It is set only when the warning condition holds and
		/// becomes negative once the renewal date has passed.
		/// </summary>
		public int DaysRemaining
		{
			get
			{
				return intDaysRemaining;
			}
		}
		/// <summary>
		/// True only after a fetch found the renewal date within one month, or already past, and
		/// ShowWarning was not "No".
		/// </summary>
		public bool ShowWarningMessage
		{
			get
			{
				return boolShowWarning;
			}
		}
		public bool Contact
		{
			get
			{
				return boolContact;
			}
			set
			{
				boolContact = value;
			}
		}
		public bool Billing
		{
			get
			{
				return boolBilling;
			}
			set
			{
				boolBilling = value;
			}
		}
		public bool Project
		{
			get
			{
				return boolProject;
			}
			set
			{
				boolProject = value;
			}
		}
		public bool Marketing
		{
			get
			{
				return boolMarketing;
			}
			set
			{
				boolMarketing = value;
			}
		}
		public bool Financial
		{
			get
			{
				return boolFinancial;
			}
			set
			{
				boolFinancial = value;
			}
		}
		public bool Purchase
		{
			get
			{
				return boolPurchase;
			}
			set
			{
				boolPurchase = value;
			}
		}
		public bool MultiCurrency
		{
			get
			{
				return boolMultiCurrency;
			}
			set
			{
				boolMultiCurrency = value;
			}
		}
		public bool ClientAcc
		{
			get
			{
				return boolClientAcc;
			}
			set
			{
				boolClientAcc = value;
			}
		}
		public bool DocManagement
		{
			get
			{
				return boolDocManagement;
			}
			set
			{
				boolDocManagement = value;
			}
		}
		public bool DeadLineManagement
		{
			get
			{
				return boolDeadLineManagement;
			}
			set
			{
				boolDeadLineManagement = value;
			}
		}
        public bool FundManagement
        {
            get
            {
                return boolFundManagement;
            }
            set
            {
                boolFundManagement = value;
            }
        }
		public int ContactUser
		{
			get
			{
				return intContactUser;
			}
			set
			{
				intContactUser = value;
			}
		}
		public int BillingUser
		{
			get
			{
				return intBillingUser;
			}
			set
			{
				intBillingUser = value;
			}
		}
		public int ProjectUser
		{
			get
			{
				return intProjectUser;
			}
			set
			{
				intProjectUser = value;
			}
		}
		public int MarketingUser
		{
			get
			{
				return intMarketingUser;
			}
			set
			{
				intMarketingUser = value;
			}
		}
		public int FinancialUser
		{
			get
			{
				return intFinancialUser;
			}
			set
			{
				intFinancialUser = value;
			}
		}
		public int PurchaseUser
		{
			get
			{
				return intPurchaseUser;
			}
			set
			{
				intPurchaseUser = value;
			}
		}
		public int MultiCurrencyUser
		{
			get
			{
				return intMultiCurrencyUser;
			}
			set
			{
				intMultiCurrencyUser = value;
			}
		}
		public int ClientAccUser
		{
			get
			{
				return intClientAccUser;
			}
			set
			{
				intClientAccUser = value;
			}
		}
		public int DocManagementUser
		{
			get
			{
				return intDocManagementUser;
			}
			set
			{
				intDocManagementUser = value;
			}
		}
		public int DeadLineManagementUser
		{
			get
			{
				return intDeadLineManagementUser;
			}
			set
			{
				intDeadLineManagementUser = value;
			}
		}
        public int FundManagementUser
        {
            get
            {
                return intFundManagementUser;
            }
            set
            {
                intFundManagementUser = value;
            }
        }
		public string RegistrationType
		{
			get
			{
				return strRegnType;
			}
			set
			{
				strRegnType = value;
			}
		}
		public string Details
		{
			get
			{
				return strDetails;
			}
			set
			{
				strDetails = value;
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
				strNotes = value;
			}
		}
		public string ActivationKey
		{
			get
			{
				return strActivationKey;
			}
			set
			{
				strActivationKey = value;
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

		/// <summary>
		/// Sets the year-1 sentinel and then resets all settings, so a new instance holds only
		/// defaults and has no connection until Connection is assigned.
		/// </summary>
		public Registration()
		{
			objTransaction = null;
			dtNull = new DateTime(1, 1, 1);
			InitDatabaseFields();
		}
		/// <summary>
		/// Every data method uses this connection except SaveRegReqStatus, which opens its own from
		/// this connection's connection string.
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
		/// Converts a value to int and returns 0 for DBNull or any value that cannot be converted.
		/// For example "12" gives 12, while "12a" or a number too large for Int32 gives 0.
		/// </summary>
		private int SetIntegerValue(object Val)
		{
			int intVal = 0;
			if (!Convert.IsDBNull(Val))
			{
				try
				{
					intVal = Convert.ToInt32(Val);
				}
				catch { }
			}
			return intVal;
		}
		/// <summary>
		/// Converts with Convert.ToDateTime using the current culture. On any failure it returns
		/// the year-1 sentinel, which AddDateParameter later stores as NULL.
		/// </summary>
		private static DateTime SetDateTimeValue(object Val)
		{
			DateTime dtDefDate = new DateTime(1, 1, 1);
			try
			{
				dtDefDate = Convert.ToDateTime(Val);
			}
			catch { }
			return dtDefDate;
		}
		/// <summary>
		/// Adds a varchar parameter. A null or empty string is sent as DBNull, so blank values are
		/// stored as NULL rather than as empty text.
		/// </summary>
		private void AddVarCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			if (strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = DBNull.Value;
			}
			else
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = strValue.Length > 0 ? (object)strValue : DBNull.Value;
			}
		}
		/// <summary>
		/// Stores a bool as the text "Yes" or "No", the same strings the fetch methods test when
		/// reading the switches back.
		/// </summary>
		private void AddboolParameter(SqlCommand objCmd, string strParameterName, bool boolValue)
		{
			if (boolValue)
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
		/// A Year-1 date (dtNull or a default DateTime) is sent as NULL; any other date is sent as
		/// given.
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1) ? (object)dtValue : DBNull.Value;
		}
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}
		/// <summary>
		/// Returns true only when both the Registration table and the ProductRegistration product
		/// row are empty, or when any exception occurs (its text goes to ErrorMsg). It also sets
		/// boolNewRegistrationMethod: false when the Registration table has rows, true otherwise.
		/// </summary>
		private bool IsEmpty()
		{
			strSQL = "SELECT Count(ID) as RecNumber FROM Registration";
			int intRecCount=0;
			strErrMsg = "";
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL, objConnection);
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					// The count comes back as an object, so it is turned into text and parsed as
					// an int.
					intRecCount = Convert.ToInt32(objReader["RecNumber"].ToString());
				}
				objReader.Close();
				if (intRecCount == 0)
				{
					// Set as soon as the Registration table is found empty, before the
					// ProductRegistration row is checked.
					boolNewRegistrationMethod = true;
					objCommand.CommandText = "SELECT Count(*) as RecNumber FROM ProductRegistration WHERE ProductName = 'DRIVE'";
					objReader = objCommand.ExecuteReader();
					if (objReader.Read())
					{
						intRecCount = Convert.ToInt32(objReader["RecNumber"].ToString());
					}
					objReader.Close();
					objCommand.Dispose();
					if (intRecCount == 0)
					{
                        return true;
						
					}
					return false;
				}
				boolNewRegistrationMethod = false;
				objCommand.Dispose();
				return false;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				// Errors are reported as "empty", so Logon then goes on to InsertData.
				return true;
			}
		}
		/// <summary>
		/// Loads the first Registration row into the fields and sets the renewal warning. It
		/// performs no key or expiry check and never reads ProductRegistration.
		/// </summary>
		public bool FetchDataOLD()
		{
			DateTime dtRenewal = new DateTime(1, 1, 1);
			strSQL = "SELECT ID, RenewalDate, NoClients, NoStaffs, NoUsers, SerialNo, DemoData, FirstLoggedOn, ";
			strSQL += "ShowWarning, Contact, Billing, Project, Marketing, Financial, Purchase, MultiCurrency, ";
			strSQL += "ClientAcc, DocManagement, DeadLineManagement, FundManagement, UnlimitedClient, ContactUser, ";
			strSQL += "BillingUser, ProjectUser, MarketingUser, FinancialUser, PurchaseUser, MultiCurrencyUser, ";
			strSQL += "ClientAccUser, DocManagementUser, DeadLineManagementUser, FundManagementUser,RegnType FROM Registration";
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL, objConnection);
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					strSerialNo = objReader["SerialNo"].ToString().Trim();
					strDemoData = objReader["DemoData"].ToString().Trim();
					strShowWarning = objReader["ShowWarning"].ToString();
					// DBNull converts to an empty string, so the length check skips NULL columns
					// and keeps the defaults.
					if (objReader["ID"].ToString().Length > 0)
					{
						intID = Convert.ToInt32(objReader["ID"].ToString());
					}
					if (objReader["NoClients"].ToString().Length > 0)
					{
						intNoClients = Convert.ToInt32(objReader["NoClients"].ToString());
					}
					if (objReader["NoStaffs"].ToString().Length > 0)
					{
						intNoStaffs = Convert.ToInt32(objReader["NoStaffs"].ToString());
					}
					if (objReader["NoUsers"].ToString().Length > 0)
					{
						intNoUsers = Convert.ToInt32(objReader["NoUsers"].ToString());
					}
					if (objReader["ContactUser"].ToString().Length > 0)
					{
						intContactUser = Convert.ToInt32(objReader["ContactUser"].ToString());
					}
					if (objReader["BillingUser"].ToString().Length > 0)
					{
						intBillingUser = Convert.ToInt32(objReader["BillingUser"].ToString());
					}
					if (objReader["ProjectUser"].ToString().Length > 0)
					{
						intProjectUser = Convert.ToInt32(objReader["ProjectUser"].ToString());
					}
					if (objReader["MarketingUser"].ToString().Length > 0)
					{
						intMarketingUser = Convert.ToInt32(objReader["MarketingUser"].ToString());
					}
					if (objReader["FinancialUser"].ToString().Length > 0)
					{
						intFinancialUser = Convert.ToInt32(objReader["FinancialUser"].ToString());
					}
					if (objReader["PurchaseUser"].ToString().Length > 0)
					{
						intPurchaseUser = Convert.ToInt32(objReader["PurchaseUser"].ToString());
					}
					if (objReader["MultiCurrencyUser"].ToString().Length > 0)
					{
						intMultiCurrencyUser = Convert.ToInt32(objReader["MultiCurrencyUser"].ToString());
					}
					if (objReader["ClientAccUser"].ToString().Length > 0)
					{
						intClientAccUser = Convert.ToInt32(objReader["ClientAccUser"].ToString());
					}
					if (objReader["DocManagementUser"].ToString().Length > 0)
					{
						intDocManagementUser = Convert.ToInt32(objReader["DocManagementUser"].ToString());
					}
					if (objReader["DeadLineManagementUser"].ToString().Length > 0)
					{
						intDeadLineManagementUser = Convert.ToInt32(objReader["DeadLineManagementUser"].ToString());
					}
					if (objReader["FundManagementUser"].ToString().Length > 0)
					{
						intFundManagementUser = Convert.ToInt32(objReader["FundManagementUser"].ToString());
					}

					if (objReader["RenewalDate"].ToString().Length > 0)
					{
						dtRenewalDate = Convert.ToDateTime(objReader["RenewalDate"].ToString());
					}
					if (objReader["FirstLoggedOn"].ToString().Length > 0)
					{
						dtFirstLoggedOn = Convert.ToDateTime(objReader["FirstLoggedOn"].ToString());
					}
					// Unlimited clients is on only for an exact "Yes". The next seven switches are
					// on unless the column is exactly "No".
					if (objReader["UnlimitedClient"].ToString() == "Yes")
						boolUnlimitedClient = true;
					else
						boolUnlimitedClient = false;
					if (objReader["Contact"].ToString() == "No")
						boolContact = false;
					else
						boolContact = true;
					if (objReader["Billing"].ToString() == "No")
						boolBilling = false;
					else
						boolBilling = true;
					if (objReader["Project"].ToString() == "No")
						boolProject = false;
					else
						boolProject = true;
					if (objReader["Marketing"].ToString() == "No")
						boolMarketing = false;
					else
						boolMarketing = true;
					if (objReader["Financial"].ToString() == "No")
						boolFinancial = false;
					else
						boolFinancial = true;
					if (objReader["Purchase"].ToString() == "No")
						boolPurchase = false;
					else
						boolPurchase = true;
					if (objReader["MultiCurrency"].ToString() == "No")
						boolMultiCurrency = false;
					else
						boolMultiCurrency = true;
					// These four switches are off unless the column is exactly "Yes", the reverse
					// of the seven above.
					if (objReader["ClientAcc"].ToString() == "Yes")
						boolClientAcc = true;
					else
						boolClientAcc = false;
					if (objReader["DocManagement"].ToString() == "Yes")
						boolDocManagement = true;
					else
						boolDocManagement = false;
					if (objReader["DeadLineManagement"].ToString() == "Yes")
						boolDeadLineManagement = true;
					else
						boolDeadLineManagement = false;
					if (objReader["FundManagement"].ToString() == "Yes")
						boolFundManagement = true;
					else
						boolFundManagement = false;
					strRegnType = objReader["RegnType"].ToString().Trim();
					objReader.Close();
				}
				objCommand.Dispose();
				// Warns once the date one month before renewal has passed. For example, with
				// renewal 20 days away that earlier date lies in the past, so the warning is set
				// with 20 days remaining. A year-1 renewal date makes AddMonths(-1) throw, and the
				// method then returns false.
				dtRenewal=RenewalDate.AddMonths(-1);
				if (dtRenewal < System.DateTime.Today && strShowWarning.Trim() != "No")
				{
					boolShowWarning = true;
					intDaysRemaining = (dtRenewalDate - System.DateTime.Today).Days;
				}
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}
		}

		/// <summary>
		/// Runs inside one transaction. With boolNewMethod it reads the database creation date,
		/// builds a serial with CalcKey(true), collects the practice name and e-mail from Settings
		/// and inserts an encrypted option table into ProductRegistration. Otherwise it inserts
		/// every field into Registration and reads back the new identity into ID.
		/// </summary>
		public bool InsertData(bool boolNewMethod)
		{
			
			try
			{
				string strSerial = "";
				// ID is reset so it stays 0 unless the Registration insert returns an identity.
				objReader = null;
				intID = 0;
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				if (boolNewMethod)
				{
					// CalcKey(true) uses this creation date, so it must be read first. If no
					// database matches, dtDBCreateDate keeps its earlier value, and the year-1
					// default makes CalcKey throw.
					objCommand.CommandText = "SELECT create_date FROM sys.databases WHERE name = @DBName";
					AddVarCharParameter(objCommand, "@DBName", DatabaseName);
					objReader = objCommand.ExecuteReader();
					if (objReader.Read())
					{
						dtDBCreateDate = Convert.ToDateTime(objReader["create_date"]);
					}
					objReader.Close();
					strSerial = CalcKey(true);
					// CalcKey returns 16 digits, which are split into four groups of four. For
					// example "1234567890123456" becomes "1234-5678-9012-3456".
					strSerial = strSerial.Substring(0,4) + "-" + strSerial.Substring(4,4) + "-" + strSerial.Substring(8,4) + "-" + strSerial.Substring(12,4);
					// Drops @DBName so the command starts its later statements without that
					// parameter.
					objCommand.Parameters.Clear();
					strSQL = "SELECT PracticeName, Email1 FROM Settings";
					objCommand.CommandText = strSQL;
					objReader = objCommand.ExecuteReader();
					if (objReader.Read())
					{
						if (!Convert.IsDBNull(objReader["PracticeName"]))
							strPracticeName = objReader["PracticeName"].ToString().Trim();
						else
							strPracticeName = "";
						if (!Convert.IsDBNull(objReader["Email1"]))
							strEmail1 = objReader["Email1"].ToString().Trim();
						else
							strEmail1 = "";
					}
					objReader.Close();
					// These rows include no per-module user counts. A later FetchData therefore
					// keeps the module defaults for any module that has no row.
					dtblOptions.Rows.Clear();
					dtblOptions.Rows.Add(new object[] { "PracticeName",	strPracticeName });
					dtblOptions.Rows.Add(new object[] { "EMail",	strEmail1 });
					dtblOptions.Rows.Add(new object[] { "Product",	"DRIVE" });
					dtblOptions.Rows.Add(new object[] { "SerialNumber",	strSerial });
					dtblOptions.Rows.Add(new object[] { "NumberClients",	intNoClients.ToString() });
					dtblOptions.Rows.Add(new object[] { "NumberStaff",	intNoStaffs.ToString() });
					dtblOptions.Rows.Add(new object[] { "NumberUsers",	intNoUsers.ToString() });
					// The renewal date is written with the culture's default ToString, date and
					// time, while UpdateData writes dd/MM/yyyy. FetchData's parser takes the first
					// three '/' or '-' separated parts as day, month and year and cuts the year
					// part to four characters, which drops a trailing time.
					dtblOptions.Rows.Add(new object[] { "RenewalDate", dtRenewalDate.ToString() });
					strRegistrationInfo = SerializeTableToString(dtblOptions);
					objCommand.CommandText = "INSERT INTO ProductRegistration (ProductName, RegistrationInfo, DemoData, ShowWarning, Email1, RequestSent, RequestSentOn) ";
					objCommand.CommandText += "VALUES ('DRIVE', @RegistrationInfo, @DemoData, @ShowWarning, @Email1, @RequestSent, @RequestSentOn)";
					AddVarCharParameter(objCommand, "@RegistrationInfo", strRegistrationInfo);
					AddVarCharParameter(objCommand, "@DemoData", strDemoData);
					AddVarCharParameter(objCommand, "@ShowWarning", strShowWarning);
					AddVarCharParameter(objCommand, "@Email1", strEmail1);
					AddVarCharParameter(objCommand, "@RequestSent", strRequestSent);
					AddDateParameter(objCommand, "@RequestSentOn", dtRequestSentOn);
					objCommand.ExecuteNonQuery();
					objCommand.Parameters.Clear();
				}
				else
				{
					// Inserts every in-memory setting into the Registration table.
					objCommand.CommandText = "INSERT INTO Registration (RenewalDate, NoClients, NoStaffs, NoUsers, ";
					objCommand.CommandText += "SerialNo, DemoData, FirstLoggedOn, ShowWarning, Contact, Billing, Project, ";
					objCommand.CommandText += "Marketing, Financial, Purchase, MultiCurrency, ClientAcc, DocManagement, ";
					objCommand.CommandText += "DeadLineManagement, FundManagement, UnlimitedClient, ContactUser, BillingUser, ProjectUser, ";
					objCommand.CommandText += "MarketingUser, FinancialUser, PurchaseUser, MultiCurrencyUser, ClientAccUser, ";
					objCommand.CommandText += "DocManagementUser, DeadLineManagementUser, FundManagementUser ) ";
					objCommand.CommandText += "VALUES (@RenewalDate, @NoClients, @NoStaffs, @NoUsers, @SerialNo, @DemoData, ";
					objCommand.CommandText += "@FirstLoggedOn, @ShowWarning, @Contact, @Billing, @Project, @Marketing, ";
					objCommand.CommandText += "@Financial, @Purchase, @MultiCurrency, @ClientAcc, @DocManagement, ";
					objCommand.CommandText += "@DeadLineManagement, @FundManagement, @UnlimitedClient, @ContactUser, @BillingUser, @ProjectUser, @MarketingUser, @FinancialUser, @PurchaseUser, ";
					objCommand.CommandText += "@MultiCurrencyUser, @ClientAccUser, @DocManagementUser, @DeadLineManagementUser, @FundManagementUser ) ";
					// Run in the same batch, so @@IDENTITY returns the identity produced by this
					// INSERT, which is read into intID below.
					objCommand.CommandText += "SELECT @@IDENTITY AS ID";
					AddDateParameter(objCommand, "@RenewalDate", dtRenewalDate);
					AddIntParameter(objCommand, "@NoClients", intNoClients);
					AddIntParameter(objCommand, "@NoStaffs", intNoStaffs);
					AddIntParameter(objCommand, "@NoUsers", intNoUsers);
					AddVarCharParameter(objCommand, "@SerialNo", strSerialNo);
					AddVarCharParameter(objCommand, "@DemoData", strDemoData);
					AddDateParameter(objCommand, "@FirstLoggedOn", dtFirstLoggedOn);
					AddVarCharParameter(objCommand, "@ShowWarning", strShowWarning);
					AddboolParameter(objCommand, "@Contact", boolContact);
					AddboolParameter(objCommand, "@Billing", boolBilling);
					AddboolParameter(objCommand, "@Project", boolProject);
					AddboolParameter(objCommand, "@Marketing", boolMarketing);
					AddboolParameter(objCommand, "@Financial", boolFinancial);
					AddboolParameter(objCommand, "@Purchase", boolPurchase);
					AddboolParameter(objCommand, "@MultiCurrency", boolMultiCurrency);
					AddboolParameter(objCommand, "@ClientAcc", boolClientAcc);
					AddboolParameter(objCommand, "@DocManagement", boolDocManagement);
					AddboolParameter(objCommand, "@DeadLineManagement", boolDeadLineManagement);
					AddboolParameter(objCommand, "@FundManagement", boolFundManagement);
					AddboolParameter(objCommand, "@UnlimitedClient", boolUnlimitedClient);
					AddIntParameter(objCommand, "@ContactUser", intContactUser);
					AddIntParameter(objCommand, "@BillingUser", intBillingUser);
					AddIntParameter(objCommand, "@ProjectUser", intProjectUser);
					AddIntParameter(objCommand, "@MarketingUser", intMarketingUser);
					AddIntParameter(objCommand, "@FinancialUser", intFinancialUser);
					AddIntParameter(objCommand, "@PurchaseUser", intPurchaseUser);
					AddIntParameter(objCommand, "@MultiCurrencyUser", intMultiCurrencyUser);
					AddIntParameter(objCommand, "@ClientAccUser", intClientAccUser);
					AddIntParameter(objCommand, "@DocManagementUser", intDocManagementUser);
					AddIntParameter(objCommand, "@DeadLineManagementUser", intDeadLineManagementUser);
					AddIntParameter(objCommand, "@FundManagementUser", intFundManagementUser);
					objReader = objCommand.ExecuteReader();
					if (objReader.Read())
						intID = Convert.ToInt32(objReader["ID"]);
					objReader.Close();
				}
				// Parameters are cleared before the commit so the disposed command keeps no
				// values.
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				objCommand.Dispose();
				return false;
			}
		}

		/// <summary>
		/// With boolNewMethod it rebuilds the option table from the fields (strSLNO becomes
		/// SerialNumber), serialises it, and inserts or updates the ProductRegistration row.
		/// Otherwise it writes all fields into Registration and ignores strSLNO. Any exception
		/// rolls the transaction back and returns false.
		/// </summary>
		public bool UpdateData(bool boolNewMethod, string strSLNO)
		{
			int intRowCount = 0;
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				if (boolNewMethod)
				{
					dtblOptions.Rows.Clear();
					dtblOptions.Rows.Add(new object[] { "PracticeName",	strPracticeName });
					dtblOptions.Rows.Add(new object[] { "EMail",	strEmail1 });
					dtblOptions.Rows.Add(new object[] { "Product",	"DRIVE" });
					dtblOptions.Rows.Add(new object[] { "SerialNumber",	strSLNO });
					// Unlimited clients is written as the literal "Unlimited", which FetchData
					// maps back to UnlimitedClient with a client count of 0.
					if (boolUnlimitedClient)
						dtblOptions.Rows.Add(new object[] { "NumberClients","Unlimited" });
					else
						dtblOptions.Rows.Add(new object[] { "NumberClients",intNoClients.ToString() });
					dtblOptions.Rows.Add(new object[] { "NumberStaff",	intNoStaffs.ToString() });
					dtblOptions.Rows.Add(new object[] { "NumberUsers",	intNoUsers.ToString() });
					// In a custom format the '/' is the current culture's date separator, so the
					// text may contain '-' instead. FetchData's parser accepts either.
					dtblOptions.Rows.Add(new object[] { "RenewalDate", dtRenewalDate.ToString("dd/MM/yyyy") });
					 // A switched-off module is written with a count of "0", so one value carries
					 // both the switch and the count. Billing off with 3 users, for example, is
					 // stored as "0" and read back as off with 0 users.
					 if (!boolContact)
						dtblOptions.Rows.Add(new object[] { "ContactUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "ContactUser",intContactUser.ToString() });
					if (!boolBilling)
						dtblOptions.Rows.Add(new object[] { "BillingUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "BillingUser",intBillingUser.ToString() });
					if (!boolProject)
						dtblOptions.Rows.Add(new object[] { "ProjectUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "ProjectUser",intProjectUser.ToString() });
					if (!boolMarketing)
						dtblOptions.Rows.Add(new object[] { "MarketingUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "MarketingUser",intMarketingUser.ToString() });
					if (!boolFinancial)
						dtblOptions.Rows.Add(new object[] { "FinancialUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "FinancialUser",intFinancialUser.ToString() });
					if (!boolPurchase)
						dtblOptions.Rows.Add(new object[] { "PurchaseUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "PurchaseUser",intPurchaseUser.ToString() });
					if (!boolMultiCurrency)
						dtblOptions.Rows.Add(new object[] { "MultiCurrencyUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "MultiCurrencyUser",intMultiCurrencyUser.ToString() });
					if (!boolClientAcc)
						dtblOptions.Rows.Add(new object[] { "ClientAccUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "ClientAccUser",intClientAccUser.ToString() });
					if (!boolDocManagement)
						dtblOptions.Rows.Add(new object[] { "DocManagementUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "DocManagementUser",intDocManagementUser.ToString() });
					if (!boolDeadLineManagement)
						dtblOptions.Rows.Add(new object[] { "DeadLineManagementUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "DeadLineManagementUser",intDeadLineManagementUser.ToString() });
					if (!boolFundManagement)
						dtblOptions.Rows.Add(new object[] { "FundManagementUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "FundManagementUser",intFundManagementUser.ToString() });
					if (!boolFundManagement)
						dtblOptions.Rows.Add(new object[] { "FundManagementUser","0" });
					else
						dtblOptions.Rows.Add(new object[] { "FundManagementUser",intFundManagementUser.ToString() });
					
					strRegistrationInfo = SerializeTableToString(dtblOptions);
					// Counts the product row inside the transaction to choose between an INSERT
					// and an UPDATE of that row.
					objCommand.CommandText = "SELECT Count(*) as RecNumber FROM ProductRegistration WHERE ProductName = 'DRIVE'";
					objReader = objCommand.ExecuteReader();
					if (objReader.Read())
					{
						intRowCount = Convert.ToInt32(objReader["RecNumber"].ToString());
					}
					objReader.Close();
					if (intRowCount == 0)
					{
						objCommand.CommandText = "INSERT INTO ProductRegistration (ProductName, RegistrationInfo, DemoData, ShowWarning, Email1, RequestSent, RequestSentOn) ";
						objCommand.CommandText += "VALUES ('DRIVE', @RegistrationInfo, @DemoData, @ShowWarning, @Email1, @RequestSent, @RequestSentOn)";
					}
					else
					{
						objCommand.CommandText = "UPDATE ProductRegistration Set RegistrationInfo = @RegistrationInfo, ";
						objCommand.CommandText += "DemoData = @DemoData, ShowWarning = @ShowWarning, Email1 = @Email1, ";
						objCommand.CommandText += "RequestSent = @RequestSent, RequestSentOn = @RequestSentOn " ;
						objCommand.CommandText += " WHERE ProductName = 'DRIVE'";
					}
					AddVarCharParameter(objCommand, "@RegistrationInfo", strRegistrationInfo);
					AddVarCharParameter(objCommand, "@DemoData", strDemoData);
					AddVarCharParameter(objCommand, "@ShowWarning", strShowWarning);
					AddVarCharParameter(objCommand, "@Email1", strEmail1);
					AddVarCharParameter(objCommand, "@RequestSent", strRequestSent);
					AddDateParameter(objCommand, "@RequestSentOn", dtRequestSentOn);
					objCommand.ExecuteNonQuery();
					objCommand.Parameters.Clear();
					objTransaction.Commit();
					objCommand.Dispose();
					return true;
				}
				// This UPDATE has no WHERE clause, so every row in Registration receives these
				// values.
				objCommand.CommandText = "UPDATE Registration Set RenewalDate = @RenewalDate, NoClients = @NoClients, ";
				objCommand.CommandText += "NoStaffs = @NoStaffs, NoUsers = @NoUsers, SerialNo = @SerialNo, ";
				objCommand.CommandText += "DemoData = @DemoData, FirstLoggedOn = @FirstLoggedOn, ShowWarning = @ShowWarning, ";
				objCommand.CommandText += "Contact = @Contact, Billing = @Billing, Project = @Project, Marketing = @Marketing, ";
				objCommand.CommandText += "Financial = @Financial, Purchase = @Purchase, MultiCurrency = @MultiCurrency, ";
				objCommand.CommandText += "ClientAcc = @ClientAcc, DocManagement = @DocManagement, ";
				objCommand.CommandText += "DeadLineManagement = @DeadLineManagement, FundManagement = @FundManagement, UnlimitedClient = @UnlimitedClient, ";
				objCommand.CommandText += "ContactUser = @ContactUser, BillingUser = @BillingUser, ProjectUser = @ProjectUser, ";
				objCommand.CommandText += "MarketingUser = @MarketingUser, FinancialUser = @FinancialUser, PurchaseUser = @PurchaseUser, ";
				objCommand.CommandText += "MultiCurrencyUser = @MultiCurrencyUser, ClientAccUser = @ClientAccUser, ";
				objCommand.CommandText += "DocManagementUser = @DocManagementUser, DeadLineManagementUser = @DeadLineManagementUser, FundManagementUser = @FundManagementUser,";
				objCommand.CommandText += "RegnType=@RegnType ";
				AddDateParameter(objCommand, "@RenewalDate", dtRenewalDate);
				AddIntParameter(objCommand, "@NoClients", intNoClients);
				AddIntParameter(objCommand, "@NoStaffs", intNoStaffs);
				AddIntParameter(objCommand, "@NoUsers", intNoUsers);
				AddVarCharParameter(objCommand, "@SerialNo", strSerialNo);
				AddVarCharParameter(objCommand, "@DemoData", strDemoData);
				AddDateParameter(objCommand, "@FirstLoggedOn", dtFirstLoggedOn);
				AddVarCharParameter(objCommand, "@ShowWarning", strShowWarning);
				AddboolParameter(objCommand, "@Contact", boolContact);
				AddboolParameter(objCommand, "@Billing", boolBilling);
				AddboolParameter(objCommand, "@Project", boolProject);
				AddboolParameter(objCommand, "@Marketing", boolMarketing);
				AddboolParameter(objCommand, "@Financial", boolFinancial);
				AddboolParameter(objCommand, "@Purchase", boolPurchase);
				AddboolParameter(objCommand, "@MultiCurrency", boolMultiCurrency);
				AddboolParameter(objCommand, "@ClientAcc", boolClientAcc);
				AddboolParameter(objCommand, "@DocManagement", boolDocManagement);
				AddboolParameter(objCommand, "@DeadLineManagement", boolDeadLineManagement);
				AddboolParameter(objCommand, "@FundManagement", boolFundManagement);
				AddboolParameter(objCommand, "@UnlimitedClient", boolUnlimitedClient);
				AddIntParameter(objCommand, "@ContactUser", intContactUser);
				AddIntParameter(objCommand, "@BillingUser", intBillingUser);
				AddIntParameter(objCommand, "@ProjectUser", intProjectUser);
				AddIntParameter(objCommand, "@MarketingUser", intMarketingUser);
				AddIntParameter(objCommand, "@FinancialUser", intFinancialUser);
				AddIntParameter(objCommand, "@PurchaseUser", intPurchaseUser);
				AddIntParameter(objCommand, "@MultiCurrencyUser", intMultiCurrencyUser);
				AddIntParameter(objCommand, "@ClientAccUser", intClientAccUser);
				AddIntParameter(objCommand, "@DocManagementUser", intDocManagementUser);
				AddIntParameter(objCommand, "@DeadLineManagementUser", intDeadLineManagementUser);
				AddIntParameter(objCommand, "@FundManagementUser", intFundManagementUser);
				AddVarCharParameter(objCommand, "@RegnType", strRegnType);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				// Undoes any work done in the transaction before the error.
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Names the table (DataTable.WriteXml needs a table name), writes its rows as XML without
		/// a schema into memory, reads the text back and returns Encrypt.doEncrypt of it. The
		/// TableName of the passed table is changed as a side effect.
		/// </summary>
		public string SerializeTableToString(DataTable dtblOpt)
		{
			dtblOpt.TableName = "Registration";
			MemoryStream memoryStream = new MemoryStream();
			dtblOpt.WriteXml(memoryStream, true);
			// WriteXml leaves the stream positioned at its end, so it must be rewound or ReadToEnd
			// would return an empty string.
			memoryStream.Seek(0, SeekOrigin.Begin);
			StreamReader streamReader = new StreamReader(memoryStream);
			string strXmlString = streamReader.ReadToEnd();
			
			Encrypt.doEncrypt(strXmlString);
			return Encrypt.doEncrypt(strXmlString);
			
		}
		public bool DeleteData()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// When nothing is registered it seeds first-run values and inserts them through the
		/// ProductRegistration path; otherwise it loads the stored settings. The insert path needs
		/// DatabaseName set and does not run the expiry checks, so RegistrationExpired stays false.
		/// </summary>
		public bool Logon()
		{
			if (IsEmpty())
			{
				// Defaults: renewal one year from today, 5 clients, 5 staff and 5 users, demo data
				// on, first logon now and the warning enabled.
				RenewalDate = DateTime.Today.AddYears(1);
				UnlimitedClient = false;
				NoClients = 5;
				NoStaffs = 5;
				NoUsers = 5;
				DemoData = "Yes";
				FirstLoggedOn = DateTime.Now;
				ShowWarning = "Yes";
				return(InsertData(true));
			}
			else
				return FetchData();
		}
		// New Method for Individual Registration
		public bool FetchDataIndivitual()
		{
			DateTime dtRenewal = new DateTime(1, 1, 1);
			strSQL = "SELECT ID,ClientID,JobID,Licence_Renew_Date,No_Of_Users,Unlimited_Clients,No_Of_Clients,No_Of_Staffs,Licence_Status,Notes, ";
			strSQL+=" SerialNo,ActivationKey,Details FROM LicenceInformation where ClientID=@ClientID and JobID=@JobID";
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL, objConnection);
				objCommand.Parameters.Add("@ClientID", SqlDbType.Int);
				objCommand.Parameters["@ClientID"].Value = ClientID;
				objCommand.Parameters.Add("@JobID", SqlDbType.Int);
				objCommand.Parameters["@JobID"].Value = JobID;
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					if (objReader["ClientID"].ToString().Length > 0)
					{
						intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
					}
					if (objReader["JobID"].ToString().Length > 0)
					{
						intJobID = Convert.ToInt32(objReader["JobID"].ToString());
					}
					// SerialNo and Details are read without a NULL check because DBNull converts
					// to an empty string.
					strSerialNo = objReader["SerialNo"].ToString().Trim();
					strDetails = objReader["Details"].ToString().Trim();

					
					if (objReader["Licence_Renew_Date"].ToString().Length > 0)
					{
						dtRenewalDate = Convert.ToDateTime(objReader["Licence_Renew_Date"].ToString());
					}
					
					if (objReader["No_Of_Users"].ToString().Length > 0)
					{
						intNoUsers = Convert.ToInt32(objReader["No_Of_Users"].ToString());
					}
					if (objReader["No_Of_Clients"].ToString().Length > 0)
					{
						intNoClients = Convert.ToInt32(objReader["No_Of_Clients"].ToString());
					}
					if (objReader["No_Of_Staffs"].ToString().Length > 0)
					{
						intNoStaffs = Convert.ToInt32(objReader["No_Of_Staffs"].ToString());
					}
									
				
					strLicence_Status = objReader["Licence_Status"].ToString().Trim();
					strNotes = objReader["Notes"].ToString().Trim();
					strActivationKey = objReader["ActivationKey"].ToString().Trim();
					strUnlimited_Clients = objReader["Unlimited_Clients"].ToString().Trim();
					
					objReader.Close();
				}
				objCommand.Dispose();
				
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}
		}
		/// <summary>
		/// Writes the LicenceInformation fields back to the row chosen by ClientID and JobID. The
		/// affected-row count is not checked, so it returns true even when no row matched.
		/// </summary>
		public bool UpdateDataIndivitual()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = " UPDATE LicenceInformation SET Licence_Renew_Date = @Licence_Renew_Date,No_Of_Users = @No_Of_Users ";
				objCommand.CommandText+= " ,Unlimited_Clients = @Unlimited_Clients ";
				objCommand.CommandText+= " ,No_Of_Clients = @No_Of_Clients ";
				objCommand.CommandText+= " ,No_Of_Staffs = @No_Of_Staffs ";
				objCommand.CommandText+= ",Licence_Status = @Licence_Status ";
				objCommand.CommandText+= ",Notes = @Notes ";
				objCommand.CommandText+= ",SerialNo = @SerialNo ";
				objCommand.CommandText+= ",ActivationKey = @ActivationKey ";
				objCommand.CommandText+= ",Details = @Details ";
				objCommand.CommandText+= " WHERE ClientID = @ClientID and JobID = @JobID";
						
				AddDateParameter(objCommand, "@Licence_Renew_Date", dtRenewalDate);
				AddIntParameter(objCommand, "@No_Of_Users", NoUsers);
				AddIntParameter(objCommand, "@No_Of_Clients", NoClients);
				AddIntParameter(objCommand, "@No_Of_Staffs", NoStaffs);
				AddVarCharParameter(objCommand, "@Licence_Status", strLicence_Status);
				AddVarCharParameter(objCommand, "@Unlimited_Clients", strUnlimited_Clients);
				AddVarCharParameter(objCommand, "@Notes", strNotes);
				AddVarCharParameter(objCommand, "@SerialNo", strSerialNo);
				AddVarCharParameter(objCommand, "@ActivationKey", strActivationKey);
				AddVarCharParameter(objCommand, "@Details", strDetails);
				AddIntParameter(objCommand, "@ClientID", intClientID);
				AddIntParameter(objCommand, "@JobID", intJobID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				objTransaction.Rollback();
				objCommand.Dispose();
				return false;
			}
		}

		// new method
		public bool FetchData()
		{
			DateTime dtRenewal = new DateTime(1, 1, 1);
			string strActKeyGen = "";
			string strSerialNoGen = "";
			// Reset at the start so results from an earlier call cannot carry over.
			boolNewRegistrationMethod = false;
			boolRegistrationExpired = false;
			string strOptionName = "";
			string strOptionNumber = "";
			// Local option list handed to CalcSerialNo. The Registration branch adds only the
			// per-module user counts to it; the XML branch copies every option row.
			DataTable dtblDBOptions = new DataTable();
			dtblDBOptions.Columns.Add("OptionName", System.Type.GetType("System.String"));
			dtblDBOptions.Columns.Add("OptionCount", System.Type.GetType("System.String"));
			dtblOptions.Rows.Clear();
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objCommand = new SqlCommand();
				objCommand.Connection = objConnection;
				objConnection.Open();
				objCommand.CommandText = "SELECT PracticeName, Email1 FROM Settings";
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					if (!Convert.IsDBNull(objReader["PracticeName"]))
						strPracticeName = objReader["PracticeName"].ToString().Trim();
					else
						strPracticeName = "";
					if (!Convert.IsDBNull(objReader["Email1"]))
						strEmail1 = objReader["Email1"].ToString().Trim();
					else
						strEmail1 = "";
				}
				objReader.Close();
				objCommand.Parameters.Clear();
				// Needed by CalcKey(true) in the Registration branch below, which builds the
				// SerialNumber row shown in RegOptions.
				objCommand.CommandText = "SELECT create_date FROM sys.databases WHERE name = @DBName";
				AddVarCharParameter(objCommand, "@DBName", strDatabaseName);
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					dtDBCreateDate = Convert.ToDateTime(objReader["create_date"]);
				}
				objReader.Close();
				// Whether this row exists decides which store supplies the settings for the rest
				// of the method.
				strSQL = "SELECT RegistrationInfo, DemoData, ShowWarning, Email1, RequestSent, RequestSentOn FROM ProductRegistration WHERE ProductName = 'DRIVE'";
				objCommand.CommandText = strSQL;
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					boolNewRegistrationMethod = true;
					// The stored text is the encrypted XML written by InsertData or UpdateData, so
					// it is decrypted before parsing.
					strRegistrationInfo = Encrypt.doDecrypt(objReader["RegistrationInfo"].ToString().Trim());
					strDemoData = objReader["DemoData"].ToString().Trim();
					strShowWarning = objReader["ShowWarning"].ToString().Trim();
					strEmail1 = objReader["Email1"].ToString().Trim();
					if (!Convert.IsDBNull(objReader["RequestSent"]))
						strRequestSent = objReader["RequestSent"].ToString().Trim();
					else
						strRequestSent = "";
					if (!Convert.IsDBNull(objReader["RequestSentOn"]))
						dtRequestSentOn = Convert.ToDateTime(objReader["RequestSentOn"]);
					else
						dtRequestSentOn = dtNull;
				}
				objReader.Close();
				if (!boolNewRegistrationMethod)
				{
					strSQL = "SELECT ID, RenewalDate, NoClients, NoStaffs, NoUsers, SerialNo, DemoData, FirstLoggedOn, ";
					strSQL += "ShowWarning, Contact, Billing, Project, Marketing, Financial, Purchase, MultiCurrency, ";
					strSQL += "ClientAcc, DocManagement, DeadLineManagement, FundManagement, UnlimitedClient, ContactUser, ";
					strSQL += "BillingUser, ProjectUser, MarketingUser, FinancialUser, PurchaseUser, MultiCurrencyUser, ";
					strSQL += "ClientAccUser, DocManagementUser, DeadLineManagementUser, FundManagementUser,RegnType FROM Registration";
					// An error inside this branch is recorded in ErrorMsg but not rethrown, so
					// FetchData still reaches the expiry checks and returns true.
					try
					{
						if (objConnection.State == ConnectionState.Open)
							objConnection.Close();
						objConnection.Open();
						objCommand = new SqlCommand(strSQL, objConnection);
						objReader = objCommand.ExecuteReader();
						if (objReader.Read())
						{
							strSerialNo = objReader["SerialNo"].ToString().Trim();
							// In the Registration table the activation key is the SerialNo column.
							// The check near the end compares it with the value computed by
							// CalcSerialNo.
							strActivationKey = strSerialNo;
							strDemoData = objReader["DemoData"].ToString().Trim();
							strShowWarning = objReader["ShowWarning"].ToString();
							if (objReader["FirstLoggedOn"].ToString().Length > 0)
							{
								dtFirstLoggedOn = Convert.ToDateTime(objReader["FirstLoggedOn"].ToString());
							}
							// This generated serial only fills the SerialNumber row of RegOptions;
							// it takes no part in the activation check.
							strActKeyGen = CalcKey(true);
							strActKeyGen = strActKeyGen.Substring(0,4) + "-" + strActKeyGen.Substring(4,4) + "-" + strActKeyGen.Substring(8,4) + "-" + strActKeyGen.Substring(12,4);
							dtblOptions.Rows.Add(new object[] { "PracticeName",	strPracticeName });
							dtblOptions.Rows.Add(new object[] { "EMail",	strEmail1 });
							dtblOptions.Rows.Add(new object[] { "Product",	"DRIVE" });
							dtblOptions.Rows.Add(new object[] { "SerialNumber",	strActKeyGen });
							if (objReader["ID"].ToString().Length > 0)
							{
								intID = Convert.ToInt32(objReader["ID"].ToString());
							}
							if (objReader["UnlimitedClient"].ToString() == "Yes")
							{
								boolUnlimitedClient = true;
								dtblOptions.Rows.Add(new object[] { "NumberClients",	"Unlimited" });
							}
							else
							{
								boolUnlimitedClient = false;
								if (objReader["NoClients"].ToString().Length > 0)
								{
									intNoClients = Convert.ToInt32(objReader["NoClients"].ToString());
									dtblOptions.Rows.Add(new object[] { "NumberClients",	intNoClients });
								}
							}
							if (objReader["NoStaffs"].ToString().Length > 0)
							{
								intNoStaffs = Convert.ToInt32(objReader["NoStaffs"].ToString());
								dtblOptions.Rows.Add(new object[] { "NoStaffs",	intNoStaffs });
							}
							if (objReader["NoUsers"].ToString().Length > 0)
							{
								intNoUsers = Convert.ToInt32(objReader["NoUsers"].ToString());
								dtblOptions.Rows.Add(new object[] { "NoUsers",	intNoUsers });
							}
							if (objReader["ContactUser"].ToString().Length > 0)
							{
								intContactUser = Convert.ToInt32(objReader["ContactUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "ContactUser",	intContactUser });
								// Only these per-module counts go into dtblDBOptions. CalcSerialNo
								// adds up the positive ones.
								dtblDBOptions.Rows.Add(new object[] { "ContactUser",	intContactUser.ToString() });
							}
							if (objReader["BillingUser"].ToString().Length > 0)
							{
								intBillingUser = Convert.ToInt32(objReader["BillingUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "BillingUser",	intBillingUser });
								dtblDBOptions.Rows.Add(new object[] { "BillingUser",	intBillingUser.ToString() });
							}
							if (objReader["ProjectUser"].ToString().Length > 0)
							{
								intProjectUser = Convert.ToInt32(objReader["ProjectUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "ProjectUser",	intProjectUser });
								dtblDBOptions.Rows.Add(new object[] { "ProjectUser",	intProjectUser.ToString() });
							}
							if (objReader["MarketingUser"].ToString().Length > 0)
							{
								intMarketingUser = Convert.ToInt32(objReader["MarketingUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "MarketingUser",	intMarketingUser });
								dtblDBOptions.Rows.Add(new object[] { "MarketingUser",	intMarketingUser.ToString() });
							}
							if (objReader["FinancialUser"].ToString().Length > 0)
							{
								intFinancialUser = Convert.ToInt32(objReader["FinancialUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "FinancialUser",	intFinancialUser });
								dtblDBOptions.Rows.Add(new object[] { "FinancialUser",	intFinancialUser.ToString() });
							}
							if (objReader["PurchaseUser"].ToString().Length > 0)
							{
								intPurchaseUser = Convert.ToInt32(objReader["PurchaseUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "PurchaseUser",	intPurchaseUser });
								dtblDBOptions.Rows.Add(new object[] { "PurchaseUser",	intPurchaseUser.ToString() });
							}
							if (objReader["MultiCurrencyUser"].ToString().Length > 0)
							{
								intMultiCurrencyUser = Convert.ToInt32(objReader["MultiCurrencyUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "MultiCurrencyUser",	intMultiCurrencyUser });
								dtblDBOptions.Rows.Add(new object[] { "MultiCurrencyUser",	intMultiCurrencyUser.ToString() });
							}
							if (objReader["ClientAccUser"].ToString().Length > 0)
							{
								intClientAccUser = Convert.ToInt32(objReader["ClientAccUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "ClientAccUser",	intClientAccUser });
								dtblDBOptions.Rows.Add(new object[] { "ClientAccUser",	intClientAccUser.ToString() });
							}
							if (objReader["DocManagementUser"].ToString().Length > 0)
							{
								intDocManagementUser = Convert.ToInt32(objReader["DocManagementUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "DocManagementUser",	intDocManagementUser });
								dtblDBOptions.Rows.Add(new object[] { "DocManagementUser",	intDocManagementUser.ToString() });
							}
							if (objReader["DeadLineManagementUser"].ToString().Length > 0)
							{
								intDeadLineManagementUser = Convert.ToInt32(objReader["DeadLineManagementUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "DeadLineManagementUser",	intDeadLineManagementUser });
								dtblDBOptions.Rows.Add(new object[] { "DeadLineManagementUser",	intDeadLineManagementUser.ToString() });
							}
							if (objReader["FundManagementUser"].ToString().Length > 0)
							{
								intFundManagementUser = Convert.ToInt32(objReader["FundManagementUser"].ToString());
								dtblOptions.Rows.Add(new object[] { "FundManagementUser",	intFundManagementUser });
								dtblDBOptions.Rows.Add(new object[] { "FundManagementUser",	intFundManagementUser.ToString() });
							}
							
							if (objReader["RenewalDate"].ToString().Length > 0)
							{
								dtRenewalDate = Convert.ToDateTime(objReader["RenewalDate"].ToString());
								dtblOptions.Rows.Add(new object[] { "RenewalDate",	dtRenewalDate.ToString() });
							}
							if (objReader["Contact"].ToString() == "No")
								boolContact = false;
							else
								boolContact = true;
							if (objReader["Billing"].ToString() == "No")
								boolBilling = false;
							else
								boolBilling = true;
							if (objReader["Project"].ToString() == "No")
								boolProject = false;
							else
								boolProject = true;
							if (objReader["Marketing"].ToString() == "No")
								boolMarketing = false;
							else
								boolMarketing = true;
							if (objReader["Financial"].ToString() == "No")
								boolFinancial = false;
							else
								boolFinancial = true;
							if (objReader["Purchase"].ToString() == "No")
								boolPurchase = false;
							else
								boolPurchase = true;
							if (objReader["MultiCurrency"].ToString() == "No")
								boolMultiCurrency = false;
							else
								boolMultiCurrency = true;
							if (objReader["ClientAcc"].ToString() == "Yes")
								boolClientAcc = true;
							else
								boolClientAcc = false;
							if (objReader["DocManagement"].ToString() == "Yes")
								boolDocManagement = true;
							else
								boolDocManagement = false;
							if (objReader["DeadLineManagement"].ToString() == "Yes")
								boolDeadLineManagement = true;
							else
								boolDeadLineManagement = false;
							if (objReader["FundManagement"].ToString() == "Yes")
								boolFundManagement = true;
							else
								boolFundManagement = false;
							strRegnType = objReader["RegnType"].ToString().Trim();
							objReader.Close();
						}
						objCommand.Dispose();
						dtRenewal = RenewalDate.AddMonths(-1);
						if (dtRenewal < System.DateTime.Today && strShowWarning.Trim() != "No")
						{
							boolShowWarning = true;
							intDaysRemaining = (dtRenewalDate - System.DateTime.Today).Days;
						}
					}
					catch (Exception e)
					{
						strErrMsg = e.ToString();
					}
				}
				else
				{
					// ProductRegistration branch: each option row parsed from the decrypted XML
					// sets the matching field.
					dtblOptions.Rows.Clear();
					DataSet ds = new DataSet();
					// ReadXml infers the schema, so both columns come back as strings. Tables[0]
					// is the table that SerializeTableToString named Registration.
					ds.ReadXml(new XmlTextReader(new StringReader(strRegistrationInfo)));
					foreach (DataRow dr in ds.Tables[0].Rows)
					{
						strOptionName = dr["OptionName"].ToString().Trim();
						strOptionNumber = dr["OptionCount"].ToString().Trim();
						if (strOptionName == "NumberClients")
						{
							// "Unlimited" sets unlimited clients with a count of 0. Any other
							// value is parsed as the count and leaves boolUnlimitedClient as it
							// was.
							if (strOptionNumber == "Unlimited")
							{
								boolUnlimitedClient = true;
								intNoClients = 0;
							}
							else
								intNoClients = SetIntegerValue(strOptionNumber);
						}
						else if (strOptionName == "NumberStaff")
						{
							intNoStaffs = SetIntegerValue(strOptionNumber);
						}
						else if (strOptionName == "NumberUsers")
						{
							intNoUsers = SetIntegerValue(strOptionNumber);
						}
						else if (strOptionName == "SerialNumber")
						{
							strSerialNo = strOptionNumber;
						}
						else if (strOptionName == "ContactUser")
						{
							// A count of 0 (or unparsable text, which SetIntegerValue turns into
							// 0) switches the module off. For example "3" gives 3 users with the
							// module on.
							intContactUser = SetIntegerValue(strOptionNumber);
							if (intContactUser == 0)
								boolContact = false;
							else
								boolContact = true;
						}
						else if (strOptionName == "BillingUser")
						{
							intBillingUser = SetIntegerValue(strOptionNumber);
							if (intBillingUser == 0)
								boolBilling = false;
							else
								boolBilling = true;
						}
						else if (strOptionName == "ProjectUser")
						{
							intProjectUser = SetIntegerValue(strOptionNumber);
							if (intProjectUser == 0)
								boolProject = false;
							else
								boolProject = true;
						}
						else if (strOptionName == "MarketingUser")
						{
							intMarketingUser = SetIntegerValue(strOptionNumber);
							if (intMarketingUser == 0)
								boolMarketing = false;
							else
								boolMarketing = true;
						}
						else if (strOptionName == "FinancialUser")
						{
							intFinancialUser = SetIntegerValue(strOptionNumber);
							if (intFinancialUser == 0)
								boolFinancial = false;
							else
								boolFinancial = true;
						}
						else if (strOptionName == "PurchaseUser")
						{
							intPurchaseUser = SetIntegerValue(strOptionNumber);
							if (intPurchaseUser == 0)
								boolPurchase = false;
							else
								boolPurchase = true;
						}
						else if (strOptionName == "MultiCurrencyUser")
						{
							intMultiCurrencyUser = SetIntegerValue(strOptionNumber);
							if (intMultiCurrencyUser == 0)
								boolMultiCurrency = false;
							else
								boolMultiCurrency = true;
						}
						else if (strOptionName == "ClientAccUser")
						{
							intClientAccUser = SetIntegerValue(strOptionNumber);
							if (intClientAccUser == 0)
								boolClientAcc = false;
							else
								boolClientAcc = true;
						}
						else if (strOptionName == "DocManagementUser")
						{
							intDocManagementUser = SetIntegerValue(strOptionNumber);
							if (intDocManagementUser == 0)
								boolDocManagement = false;
							else
								boolDocManagement = true;
						}
						else if (strOptionName == "DeadLineManagementUser")
						{
							intDeadLineManagementUser = SetIntegerValue(strOptionNumber);
							if (intDeadLineManagementUser == 0)
								boolDeadLineManagement = false;
							else
								boolDeadLineManagement = true;
						}
						else if (strOptionName == "FundManagementUser")
						{
							intFundManagementUser = SetIntegerValue(strOptionNumber);
							if (intFundManagementUser == 0)
								boolFundManagement = false;
							else
								boolFundManagement = true;
						}
						else if (strOptionName == "RenewalDate")
						{
							// Built from explicit parts so a day-first value does not depend on
							// culture parsing. If a part is 0 or out of range, new DateTime throws
							// and the catch falls back to culture parsing, which gives the year-1
							// sentinel when that fails as well.
							try
							{
								// dd/MM/yyyy
								string[] arrDate;
								string strDay;
								string strMonth;
								string strYear;
								if (strOptionNumber.IndexOf('/') >= 0)
									arrDate = strOptionNumber.Split('/');
								else
									arrDate = strOptionNumber.Split('-');
								if (arrDate.Length >= 3)
								{
									strDay = arrDate[0];
									strMonth = arrDate[1];
									strYear = arrDate[2];
									// Keeps only the first four characters, which drops a time
									// that follows the year, as in the text InsertData writes.
									if (strYear.Length > 4)
										strYear = strYear.Substring(0,4);
									dtRenewalDate = new DateTime(SetIntegerValue(strYear), SetIntegerValue(strMonth), SetIntegerValue(strDay));
								}
								else
									dtRenewalDate = SetDateTimeValue(strOptionNumber);
							}
							catch
							{
								dtRenewalDate = SetDateTimeValue(strOptionNumber);
							}
						}
						// Every row is copied, including options that match no branch above.
						dtblDBOptions.Rows.Add(new object[] { strOptionName,	strOptionNumber });
					}
				}
				// Warns once the date one month before renewal has passed and ShowWarning is not
				// "No". For example, renewal 10 days ahead gives the warning with DaysRemaining
				// 10. A year-1 renewal date makes AddMonths(-1) throw, and FetchData returns
				// false.
				dtRenewal = RenewalDate.AddMonths(-1);
				if (dtRenewal < System.DateTime.Today && strShowWarning.Trim() != "No")
				{
					boolShowWarning = true;
					intDaysRemaining = (dtRenewalDate - System.DateTime.Today).Days;
				}
				// A renewal date earlier than today marks the registration expired. Renewal on
				// today's date does not.
				if (dtRenewalDate < System.DateTime.Today)
				{
					boolRegistrationExpired = true;
				}
				else
				{
					// Only the Registration store gets a key check. CalcKey(false) uses
					// FirstLoggedOn, and CalcSerialNo combines the result with the counts, the
					// renewal date and the module options.
					if (!boolNewRegistrationMethod)
					{
						strSerialNoGen = CalcKey(false);
						strActKeyGen = CalcSerialNo(strSerialNoGen, intNoClients, intNoStaffs, dtRenewalDate, intNoUsers, intContactUser, intBillingUser, intProjectUser, intMarketingUser, intFinancialUser, intPurchaseUser, intMultiCurrencyUser, intClientAccUser, intDocManagementUser, intDeadLineManagementUser, intFundManagementUser, dtblDBOptions);
						if (strActivationKey != strActKeyGen)
						{
							boolRegistrationExpired = true;
						}
					}
				}
				// The Registration branch replaces objCommand, so this disposes whichever command
				// ran last.
				objCommand.Dispose();
				return true;
			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}
		}
		/// <summary>
		/// Writes the decimal byte codes of the ASCII-encoded string one after another and parses
		/// the result as a long. For example "AB" gives bytes 65 and 66, so "6566" becomes 6566. An
		/// empty string returns 0. A string whose codes produce more digits than Int64 holds makes
		/// Convert.ToInt64 throw OverflowException.
		/// </summary>
		public static long GetAscii(string strString)
		{
			string strTemp = "";
			int intLength = strString.Length;
			if (intLength == 0)
			{
				return(0);
			}
			else
			{
				ASCIIEncoding oEncoding = new ASCIIEncoding();
				byte[] oStringBytes = oEncoding.GetBytes(strString);
				foreach (byte oStringByte in oStringBytes)
				{
					strTemp += Convert.ToString(oStringByte);
				}
				return Convert.ToInt64(strTemp);
			}
		}
		/// <summary>
		/// Builds a digit string from a file time: the database creation date minus GetAscii of the
		/// product literal when boolNewMethod is true, FirstLoggedOn otherwise. It returns the
		/// first 16 characters. A year-1 date throws in ToFileTime because file times start in
		/// 1601.
		/// </summary>
		public string CalcKey(bool boolNewMethod)
		{
			int intVal;
			long lngFileTime;
			string strKey = "";
			string strInput;
			string strNum;
			if (boolNewMethod)
			{
				lngFileTime = dtDBCreateDate.ToFileTime() - GetAscii("DRIVE");
				strInput = lngFileTime.ToString();
			}
			else
			{
				strInput = dtFirstLoggedOn.ToFileTime().ToString();
			}
			int intStrLen = strInput.Length;
			if (intStrLen > 0)
			{
				// Starts at position 1, so the first digit is skipped, and each later digit is
				// multiplied by its position. For example "12345" gives 2*1, 3*2, 4*3, 5*4, which
				// join into "261220". Substring(0, 16) below throws if fewer than 16 characters
				// result.
				for (int iCnt = 1; iCnt < intStrLen; iCnt++)
				{
					strNum = strInput.Substring(iCnt, 1); // Fetching 1 Character
					intVal = (Convert.ToInt32(strNum) * iCnt);
					strKey += intVal.ToString();
				}
			}
			return strKey.Substring(0, 16);
		}
		/// <summary>
		/// Derives the expected activation key. A length factor is built from RegistrationType, the
		/// positive option counts, clients and staff. Each digit of strKey is multiplied by that
		/// factor, each digit of the result is multiplied by four digits of the renewal file time,
		/// and the result is cut to four dash-joined groups. The parameters hide the fields of the
		/// same names, so only the arguments are used, apart from RegistrationType.
		/// </summary>
		public string CalcSerialNo(string strKey, int intNoClients, int intNoStaffs, DateTime dtRenewalDate, int intTotalUser, int intContactUser, int intBillingUser, int intProjectUser, int intMarketingUser, int intFinancialUser, int intPurchaseUser, int intMultiCurrencyUser, int intClientAccUser, int intDocManagementUser, int intDeadLineManagementUser, int intFundManagementUser, DataTable dtblTickOptions)
		{
			int intVal, intLength;
			if (RegistrationType == "DRIVE for Accountants" || RegistrationType == "Accountants")
				intLength = 1906;
			else
				intLength = 1907;
			
			int intKeyNo;
			string strNum;
			
			Int32 intField;
			int intFieldLength = 1;
			intField = 0;
			// For each option with a positive count, the count plus the total users is added and
			// the field counter goes up by one. For example two options of 2 with 5 total users
			// add 7 + 7 and leave intFieldLength at 3. A non-numeric OptionCount makes
			// Convert.ToInt32 throw.
			foreach (DataRow dr in dtblTickOptions.Rows)
			{
				string strTemp = dr["OptionName"].ToString().Trim();
				intField = Convert.ToInt32(dr["OptionCount"].ToString());
				if (intField > 0)
				{
					int intOptionTotal = intField + intTotalUser;
					intLength += intOptionTotal;
					intFieldLength++;
				}
			}
			// Worked case with the 1906 start, no positive options, 5 clients and 5 staff: 1906 *
			// 1 = 1906, first four digits give 1906, adding 5 gives 1911, times 5 gives 9555, and
			// characters 1 to 3 give 555.
			intLength = intLength * intFieldLength;
			intLength = Convert.ToInt32((intLength.ToString()).Substring(0, 4));
			intLength += intNoClients;
			intLength = intLength * intNoStaffs;
			// Substring(1, 3) needs at least four digits. With 0 staff the value is 0, whose text
			// "0" is too short, so the call throws.
			intLength = Convert.ToInt32((intLength.ToString()).Substring(1, 3));
			// A result of 0 (for example from the digits "000") is replaced by 63 so the
			// multiplications below do not produce only zeros.
			if (intLength == 0)
				intLength = 63;
			string strSerialTxt;
			string strSerialNo;
			strSerialTxt = "";
			int intKeyLen = strKey.Length;
			// As in CalcKey, the loop starts at position 1, so the first digit of strKey is
			// skipped.
			for (int iCnt = 1; iCnt < intKeyLen; iCnt++)
			{
				strNum = strKey.Substring(iCnt, 1); // Fetching 1 Character
				intVal = (Convert.ToInt32(strNum) * intLength);
				strSerialTxt += intVal.ToString();
			}
		
			long lngFileTime = dtRenewalDate.ToFileTime();
			// Takes characters 2 to 5 of the renewal date's file time as the second multiplier, so
			// the key changes with the renewal date.
			intKeyNo = Convert.ToInt32((lngFileTime.ToString()).Substring(2, 4));
			strSerialNo = "";
			intKeyLen = strSerialTxt.Length;
			for (int iCnt = 1; iCnt < intKeyLen; iCnt++)
			{
				strNum = strSerialTxt.Substring(iCnt, 1); // Fetching 1 Character
				intVal = (Convert.ToInt32(strNum) * intKeyNo);
				strSerialNo += intVal.ToString();
			}
			// Requires at least 16 characters of product digits; fewer make Substring throw.
			strSerialNo = strSerialNo.Substring(0, 4) + "-" + strSerialNo.Substring(4, 4) + "-" + strSerialNo.Substring(8, 4) + "-" + strSerialNo.Substring(12, 4) ;
			return strSerialNo;
		}
		/// <summary>
		/// Records the request status and date in ProductRegistration, together with Email1, when
		/// that store is active; otherwise in the Registration table, where this UPDATE has no
		/// WHERE clause and applies to every row. It uses its own connection and command, so the
		/// shared fields stay untouched. Any exception returns false.
		/// </summary>
		public bool SaveRegReqStatus(string ReqStatus, DateTime SentDate)
		{
			bool boolSaved = false;
			// The local objConnection and objCommand hide the fields of the same names. The
			// connection is built from the shared connection's string and disposed in finally.
			SqlConnection objConnection = new SqlConnection(this.objConnection.ConnectionString);
			if (boolNewRegistrationMethod)
				strSQL = "UPDATE ProductRegistration SET Email1 = @Email1, RequestSent = @RequestSent, RequestSentOn = @RequestSentOn WHERE ProductName = 'DRIVE'";
			else
				strSQL = "UPDATE Registration SET RequestSent = @RequestSent, RequestSentOn = @RequestSentOn ";
			SqlCommand objCommand = new SqlCommand(strSQL, objConnection);
			try
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Open();
				AddVarCharParameter(objCommand, "@Email1", strEmail1);
				AddVarCharParameter(objCommand, "@RequestSent", ReqStatus);
				AddDateParameter(objCommand, "@RequestSentOn", SentDate);
				objCommand.ExecuteNonQuery();
				// The in-memory status and date change only after the UPDATE has succeeded.
				strRequestSent = ReqStatus;
				dtRequestSentOn = SentDate;
				boolSaved = true;
			}
			catch
			{
				boolSaved = false;
			}
			finally
			{
				if (objConnection.State == ConnectionState.Open)
					objConnection.Close();
				objConnection.Dispose();
				objCommand.Dispose();
			}
			return boolSaved;
		}
	}
}
