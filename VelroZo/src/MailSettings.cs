/*
 * Maps rows of the MailSettings table onto private fields exposed as properties. Each row is one
 * mail account, and rows are grouped by StaffID. The class reads and writes rows over a
 * SqlConnection that the caller assigns through Connection. Each database method closes the
 * connection if it is open, reopens it, builds a fresh SqlCommand with the helper methods, and
 * reports failure only through its return value plus the ErrorMsg text. The flags are kept in the
 * table as "Yes"/"No" strings and converted to bools on read and back on write. Whenever a row is
 * made default, every row of that StaffID first has its flag cleared in the same transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary>
	/// This is the data abstraction class containing all variables that mapped to the MailSettings table,
	/// functions that can be called to set and return this class' private variables,
	/// and functions that can be called to perform database related operations 
	/// (insert,update,delete) for the records in the MailSettings table.  
	/// </summary>
	/// <remarks>
	/// By default when you instantiate this class, all the variables mapped to the table fields are
	/// initialised with the default values via calling the InitDatabaseFields() function.
	/// </remarks>
	public class MailSettings
	{
		/// <summary>
		/// The reader, connection, SQL text, command and transaction are shared by every database
		/// method, and each method replaces them, so one instance should serve one call at a time.
		/// </summary>
		private SqlDataReader objReader;
		private SqlConnection objConnection;
		private string strSQL;
		private SqlCommand objCommand;
		/// <summary>
		/// Holds the last transaction begun, or null before any transactional method runs; the
		/// rollback in the catch blocks targets whatever it holds.
		/// </summary>
		private SqlTransaction objTransaction;

		// Records Fields
		private int intID;
		/// <summary>
		/// Owner key used by RecordCount, FetchGridData, GetFirstID, InsertData, SetAsDefault and
		/// the default-clearing step of UpdateData; InitDatabaseFields resets neither this nor
		/// intID.
		/// </summary>
		private int intStaffID;
		private string strAccountName;
		private string strEMail;
		private string strMailUserName;
		private string strMailUserPassword;
		/// <summary>
		/// Starts as "POP3", and the readers also set "POP3" when the stored column is blank.
		/// </summary>
		private string strMailServerType;
		private string strSMTPUserName;
		private string strSMTPUserPassword;
		private string strPOPServer;
		/// <summary>
		/// Ports are 16-bit; a stored value above 32767 fails Convert.ToInt16 on read and the field
		/// becomes 0.
		/// </summary>
		private short intPOPPort;
		private string strSMTPServer;
		private short intSMTPPort;
		private string strAttachmentStore;
		private string strKeepMail;
		private bool boolIsDefault;
		private bool boolIsAuthenticate;
		private bool boolInSSL;
		/// <summary>
		/// Holds "SSL", "None" or any other stored text as it is; UpdateData writes "None" to the
		/// table as "Non", and the readers map "Non", "No" and blank back to "None".
		/// </summary>
		private string strOutSSL;
		/// <summary>
		/// Holds e.ToString() of the last caught exception; a later successful call does not clear
		/// it, so it is only meaningful right after a call reports failure.
		/// </summary>
		private string strErrMsg;
		private string strOutOfOffice;
		private string strOutOfOfficeSubject;
		private string strOutOfOfficeMessage;
		private int intSignatureID;

		/// <summary>
		/// Resets every record field except intID and intStaffID to empty, zero or false, with
		/// MailServerType set to "POP3"; the constructor calls it, and a later call also clears
		/// ErrorMsg.
		/// </summary>
		public void InitDatabaseFields()
		{
			strAccountName = "";
			strEMail = "";
			strMailUserName = "";
			strMailUserPassword = "";
			strMailServerType = "POP3";
			strSMTPUserName = "";
			strSMTPUserPassword = "";
			strPOPServer = "";
			intPOPPort = 0;
			strSMTPServer = "";
			intSMTPPort = 0;
			strAttachmentStore = "";
			strKeepMail = "";
			boolIsDefault = false;
			boolIsAuthenticate = false;
			boolInSSL = false;
			strOutSSL = "";
			strErrMsg = "";
			strOutOfOffice = "";
			strOutOfOfficeMessage = "";
			strOutOfOfficeSubject = "";
			intSignatureID = 0;
		}
		public int ID
		{
			set { intID = value; }
			get { return intID; }
		}
		public int SignatureID
		{
			set { intSignatureID = value; }
			get { return intSignatureID; }
		}
		public int StaffID
		{
			set { intStaffID = value; }
			get { return intStaffID; }
		}
		public string AccountName
		{
			set { strAccountName = value; }
			get { return strAccountName; }
		}
		public string Email
		{
			set { strEMail = value; }
			get { return strEMail; }
		}
		public string MailUserName
		{
			set { strMailUserName = value; }
			get { return strMailUserName; }
		}
		public string MailUserPassword
		{
			set { strMailUserPassword = value; }
			get { return strMailUserPassword; }
		}
		public string MailServerType
		{
			set { strMailServerType = value; }
			get { return strMailServerType; }
		}
		public string SMTPUserName
		{
			set { strSMTPUserName = value; }
			get { return strSMTPUserName; }
		}
		public string SMTPUserPassword
		{
			set { strSMTPUserPassword = value; }
			get { return strSMTPUserPassword; }
		}
		public string POPServer
		{
			set { strPOPServer = value; }
			get { return strPOPServer; }
		}
		public short POPPort
		{
			set { intPOPPort = value; }
			get { return intPOPPort; }
		}
		public string SMTPServer
		{
			set { strSMTPServer = value; }
			get { return strSMTPServer; }
		}
		public short SMTPPort
		{
			set { intSMTPPort = value; }
			get { return intSMTPPort; }
		}
		public string AttachmentStore
		{
			set { strAttachmentStore = value; }
			get { return strAttachmentStore; }
		}
		public string KeepMail
		{
			set { strKeepMail = value; }
			get { return strKeepMail; }
		}
		public bool IsDefault
		{
			set { boolIsDefault = value; }
			get { return boolIsDefault; }
		}
		public bool IsAuthenticate
		{
			set { boolIsAuthenticate = value; }
			get { return boolIsAuthenticate; }
		}
		public bool InSSL
		{
			set { boolInSSL = value; }
			get { return boolInSSL; }
		}
		public string OutSSL
		{
			set { strOutSSL = value; }
			get { return strOutSSL; }
		}
		public string ErrorMsg
		{
			get { return strErrMsg; }
		}
		public string OutOfOffice
		{
			get { return strOutOfOffice; }
			set { strOutOfOffice = value; }
		}
		public string OutOfOfficeMessage
		{
			get { return strOutOfOfficeMessage; }
			set { strOutOfOfficeMessage = value; }
		}
		public string OutOfOfficeSubject
		{
			get { return strOutOfOfficeSubject; }
			set { strOutOfOfficeSubject = value; }
		}

        /// <summary>
        /// Constructor of the object class.
        /// </summary>
        public MailSettings()
        {
            objTransaction = null;
            InitDatabaseFields();
        }
		/// <summary>
		/// Must be assigned before any database method runs; if it is null, each method's try block
		/// catches the resulting exception and reports failure through its return value and
		/// ErrorMsg.
		/// </summary>
		public SqlConnection Connection
		{
			set { objConnection = value; }
			get { return objConnection; }
		}

        /// <summary>
        /// Adds a VarChar parameter; a null value is sent as an empty string rather than DBNull, so
        /// the columns written through this helper receive "" instead of SQL NULL.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            if (strValue == null)
            {
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
                objCmd.Parameters[strParameterName].Value = "";
            }
            else
            {
                strValue.Trim();
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
                objCmd.Parameters[strParameterName].Value = strValue;
            }
        }
        /// <summary>
        /// Unlike AddCharParameter, a null value here is sent as DBNull, so the column receives SQL
        /// NULL; a non-null value is sent as NText.
        /// </summary>
        private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            if (strValue == null)
            {
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
                objCmd.Parameters[strParameterName].Value = Convert.DBNull;
            }
            else
            {
                strValue.Trim();
                objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
                objCmd.Parameters[strParameterName].Value = strValue;
            }
        }
        /// <summary>
        /// The short port fields are widened to int when they are passed in here.
        /// </summary>
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = intValue;
        }
		/// <summary>
		/// Counts the rows for the current StaffID; InsertData uses the result to decide whether
		/// the new row must become default. Any failure, including a missing connection, returns 0
		/// and sets ErrorMsg, so an error looks the same as a staff member with no accounts.
		/// </summary>
		public int RecordCount()
		{
			int intCount = 0;
			strSQL = "Select Count(*) as RecordCount FROM MailSettings Where StaffID = @StaffID";
			try
			{
				// Closing first means each call starts from a freshly opened connection, whatever
				// state an earlier call left it in.
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objCommand = new SqlCommand(strSQL, objConnection);
				AddIntParameter(objCommand, "@StaffID", intStaffID);
				objReader = objCommand.ExecuteReader();
				if (objReader.Read())
				{
					// The count is converted through its string form, and any conversion failure
					// leaves 0.
					try { intCount = Convert.ToInt32(objReader["RecordCount"].ToString()); }
					catch { intCount = 0; }
					objReader.Close();
				}
				// Clean up command object
				objCommand.Dispose();
			}
			catch (Exception e) { strErrMsg = e.ToString(); }
			return intCount;
		}
        /// <summary>
        /// Loads the row whose ID equals the ID property into the fields, including StaffID.
        /// Returns true whenever the query runs, even if no row matches, in which case the fields
        /// keep their previous values; only an exception returns false.
        /// </summary>
        public bool FetchData()
        {
            strSQL = "Select StaffID, AccountName, EMail, MailUserName, MailUserPassword, MailServerType, SMTPUserName, SMTPUserPassword, POPServer, POPPort, SMTPServer, SMTPPort, AttachmentStore, KeepMail, IsDefault, IsAuthenticate,InSSL,OutSSL,OutOfOffice,OutOfOfficeSubject,OutOfOfficeMessage,SignatureID FROM MailSettings Where ID = @ID";
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand(strSQL, objConnection);
                AddIntParameter(objCommand, "@ID", intID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    // A NULL SignatureID makes Convert.ToInt32 throw on DBNull, and the catch
                    // falls back to 0.
                    try { intSignatureID = Convert.ToInt32(objReader["SignatureID"]); }
                    catch { intSignatureID = 0; }
                    strAccountName = objReader["AccountName"].ToString().Trim();
                    strEMail = objReader["EMail"].ToString().Trim();
                    strMailUserName = objReader["MailUserName"].ToString().Trim();
                    strMailUserPassword = objReader["MailUserPassword"].ToString().Trim();
                    // A blank server type falls back to "POP3", the same default that
                    // InitDatabaseFields uses.
                    if (objReader["MailServerType"].ToString().Trim().Length > 0) strMailServerType = objReader["MailServerType"].ToString().Trim(); else strMailServerType = "POP3";
                    strSMTPUserName = objReader["SMTPUserName"].ToString().Trim();
                    strSMTPUserPassword = objReader["SMTPUserPassword"].ToString().Trim();
                    strPOPServer = objReader["POPServer"].ToString().Trim();
                    strSMTPServer = objReader["SMTPServer"].ToString().Trim();
                    strAttachmentStore = objReader["AttachmentStore"].ToString().Trim();
                    strKeepMail = objReader["KeepMail"].ToString().Trim();
                    strOutOfOffice = objReader["OutOfOffice"].ToString().Trim();
                    strOutOfOfficeMessage = objReader["OutOfOfficeMessage"].ToString().Trim();
                    strOutOfOfficeSubject = objReader["OutOfOfficeSubject"].ToString().Trim();
                    // Only the exact trimmed text "Yes" counts as true; "yes", "1" and NULL all
                    // read as false.
                    try { if (objReader["IsDefault"].ToString().Trim() == "Yes") boolIsDefault = true; else boolIsDefault = false; }
                    catch { boolIsDefault = false; }
                    try { if (objReader["IsAuthenticate"].ToString().Trim() == "Yes") boolIsAuthenticate = true; else boolIsAuthenticate = false; }
                    catch { boolIsAuthenticate = false; }
                    try { if (objReader["InSSL"].ToString().Trim() == "Yes") boolInSSL = true; else boolInSSL = false; }
                    catch { boolInSSL = false; }
                    try
                    {
                        // Example: stored "Yes" gives "SSL"; "Non" (as UpdateData writes it), "No"
                        // and blank give "None"; any other text passes through unchanged.
                        if (objReader["OutSSL"].ToString().Trim() == "Yes") strOutSSL = "SSL";
                        else if (objReader["OutSSL"].ToString().Trim() == "Non") strOutSSL = "None";
                        else if (objReader["OutSSL"].ToString().Trim() == "No" || objReader["OutSSL"].ToString().Trim() == "")
                            strOutSSL = "None";
                        else
                            strOutSSL = objReader["OutSSL"].ToString().Trim();


                    }
                    catch { strOutSSL = "None"; }
                    try { intStaffID = Convert.ToInt32(objReader["StaffID"].ToString()); }
                    catch { intStaffID = 0; }
                    // Example: a stored 995 converts to 995, while NULL becomes "" and 70000
                    // exceeds Int16, so both throw and leave 0.
                    try { intPOPPort = Convert.ToInt16(objReader["POPPort"].ToString()); }
                    catch { intPOPPort = 0; }
                    try { intSMTPPort = Convert.ToInt16(objReader["SMTPPort"].ToString()); }
                    catch { intSMTPPort = 0; }
                    objReader.Close();
                }
                // Clean up command object
                objCommand.Dispose();
                return true;
            }
            catch (Exception e) { strErrMsg = e.ToString(); return false; }
        }

		/// <summary>
		/// Builds a DataTable of every account of the current StaffID, ordered by ID. Parsed values
		/// pass through the instance fields, so after the call ID, the ports, MailServerType, the
		/// flags and OutSSL hold the last row's values. Text columns are not trimmed here, unlike
		/// FetchData, and the out-of-office and signature columns are not selected.
		/// </summary>
		public DataTable FetchGridData()
		{
			DataTable objDT = new DataTable();
			strSQL = "Select ID, AccountName, EMail, MailUserName, MailUserPassword, MailServerType, SMTPUserName, SMTPUserPassword, POPServer, POPPort, SMTPServer, SMTPPort, AttachmentStore, KeepMail, IsDefault, IsAuthenticate,InSSL,OutSSL FROM MailSettings Where StaffID = @StaffID Order By ID";
			try
			{
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objCommand = new SqlCommand(strSQL, objConnection);
				AddIntParameter(objCommand, "@StaffID", intStaffID);
				objReader = objCommand.ExecuteReader();
				// Columns are added only after the query has executed, so a failure at open or
				// execute returns a table with no columns, while no matching rows returns an empty
				// table with all eighteen columns.
				objDT.Columns.Add("ID", Type.GetType("System.Int32"));
				objDT.Columns.Add("AccountName", Type.GetType("System.String"));
				objDT.Columns.Add("EMail", Type.GetType("System.String"));
				objDT.Columns.Add("MailUserName", Type.GetType("System.String"));
				objDT.Columns.Add("MailUserPassword", Type.GetType("System.String"));
				objDT.Columns.Add("MailServerType", Type.GetType("System.String"));
				objDT.Columns.Add("SMTPUserName", Type.GetType("System.String"));
				objDT.Columns.Add("SMTPUserPassword", Type.GetType("System.String"));
				objDT.Columns.Add("POPServer", Type.GetType("System.String"));
				objDT.Columns.Add("POPPort", Type.GetType("System.Int16"));
				objDT.Columns.Add("SMTPServer", Type.GetType("System.String"));
				objDT.Columns.Add("SMTPPort", Type.GetType("System.Int16"));
				objDT.Columns.Add("AttachmentStore", Type.GetType("System.String"));
				objDT.Columns.Add("KeepMail", Type.GetType("System.String"));
				objDT.Columns.Add("IsDefault", Type.GetType("System.Boolean"));
				objDT.Columns.Add("IsAuthenticate", Type.GetType("System.Boolean"));
				objDT.Columns.Add("InSSL", Type.GetType("System.Boolean"));
				objDT.Columns.Add("OutSSL", Type.GetType("System.String"));

				while(objReader.Read())
				{
					// Each value is parsed into its instance field before being copied into the
					// row, with 0 as the fallback when parsing fails.
					try { intID = Convert.ToInt32(objReader["ID"].ToString()); }
					catch { intID = 0; }
					try { intPOPPort = Convert.ToInt16(objReader["POPPort"].ToString()); }
					catch { intPOPPort = 0; }
					try { intSMTPPort = Convert.ToInt16(objReader["SMTPPort"].ToString()); }
					catch { intSMTPPort = 0; }
					try { intSMTPPort = Convert.ToInt16(objReader["SMTPPort"].ToString()); }
					catch { intSMTPPort = 0; }
					if(objReader["MailServerType"].ToString().Trim().Length > 0) strMailServerType = objReader["MailServerType"].ToString().Trim(); else strMailServerType = "POP3";
					try{ if (objReader["IsDefault"].ToString().Trim() == "Yes") boolIsDefault = true; else boolIsDefault = false;}
					catch { boolIsDefault = false; }
					try{ if (objReader["IsAuthenticate"].ToString().Trim() == "Yes") boolIsAuthenticate = true; else boolIsAuthenticate = false;}
					catch { boolIsAuthenticate = false; }
					try { if (objReader["InSSL"].ToString().Trim() == "Yes") boolInSSL = true; else boolInSSL = false; }
					catch { boolInSSL = false; }
					try
					{
						// Same OutSSL mapping as FetchData, so the grid shows "None" where the
						// table holds "Non".
						if (objReader["OutSSL"].ToString().Trim() == "Yes") strOutSSL = "SSL";
						else if (objReader["OutSSL"].ToString().Trim() == "Non") strOutSSL = "None";
						else if (objReader["OutSSL"].ToString().Trim() == "No" || objReader["OutSSL"].ToString().Trim() == "")
							strOutSSL = "None";
						else
							strOutSSL = objReader["OutSSL"].ToString().Trim();
						
					}
					catch { strOutSSL = "None"; }
					// Values must follow the column order declared above; the short ports fill the
					// Int16 columns and the bools fill the Boolean columns.
					objDT.Rows.Add(new object[] { intID, objReader["AccountName"].ToString(), objReader["EMail"].ToString(), objReader["MailUserName"].ToString(), objReader["MailUserPassword"].ToString(), strMailServerType, objReader["SMTPUserName"].ToString(), objReader["SMTPUserPassword"].ToString(), objReader["POPServer"].ToString(), intPOPPort, objReader["SMTPServer"].ToString(), intSMTPPort, objReader["AttachmentStore"].ToString(), objReader["KeepMail"].ToString(), boolIsDefault, boolIsAuthenticate, boolInSSL, strOutSSL });
				}
				objReader.Close();
				// Clean up command object
				objCommand.Dispose();
			}
			catch(Exception e){ strErrMsg = e.ToString(); }
			return objDT;
		}
        /// <summary>
        /// Inserts the fields as a new row for StaffID and returns its new ID, which is also stored
        /// in the ID property, or returns 0 on failure. The count is taken before the transaction
        /// begins because RecordCount closes and reopens the shared connection, which would end a
        /// transaction that was already open.
        /// </summary>
        public int InsertData()
        {
            int intCount = RecordCount();
            try
            {
                objReader = null;
                // A staff member's first account is always made default. Example: with 0 rows the
                // flag becomes true and the clearing step is skipped; with 2 rows and IsDefault
                // set, both existing rows are set to "No" before the new row is inserted as "Yes".
                if (intCount < 1) boolIsDefault = true;
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objTransaction = objConnection.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = objConnection;
                if (boolIsDefault && intCount > 0)
                {
                    objCommand.CommandText = "UPDATE MailSettings Set IsDefault = @IsDefault Where StaffID = @StaffID";
                    AddCharParameter(objCommand, "@IsDefault", "No");
                    AddIntParameter(objCommand, "@StaffID", intStaffID);
                    objCommand.ExecuteNonQuery();
                    // Empties the collection so that the insert below starts with no leftover
                    // parameters and adds its own @IsDefault and @StaffID.
                    objCommand.Parameters.Clear();
                }

                // The batch ends with SELECT @@IDENTITY, so it returns one row whose ID column
                // holds the last identity value generated on this connection; the out-of-office
                // columns are not part of the insert, and only UpdateData writes them.
                objCommand.CommandText = "INSERT INTO MailSettings (StaffID, AccountName, EMail, MailUserName, MailUserPassword, MailServerType, SMTPUserName, SMTPUserPassword, POPServer, POPPort, SMTPServer, SMTPPort, AttachmentStore, KeepMail, IsDefault, IsAuthenticate,InSSL,OutSSL,SignatureID ) VALUES (@StaffID, @AccountName, @EMail, @MailUserName, @MailUserPassword, @MailServerType, @SMTPUserName, @SMTPUserPassword, @POPServer, @POPPort, @SMTPServer, @SMTPPort, @AttachmentStore, @KeepMail, @IsDefault, @IsAuthenticate,@InSSL,@OutSSL,@SignatureID ) SELECT @@IDENTITY AS ID";
                AddIntParameter(objCommand, "@StaffID", intStaffID);
                AddIntParameter(objCommand, "@SignatureID", intSignatureID);
                AddCharParameter(objCommand, "@AccountName", strAccountName);
                AddCharParameter(objCommand, "@EMail", strEMail);
                AddCharParameter(objCommand, "@MailUserName", strMailUserName);
                AddCharParameter(objCommand, "@MailUserPassword", strMailUserPassword);
                AddCharParameter(objCommand, "@MailServerType", strMailServerType);
                AddCharParameter(objCommand, "@SMTPUserName", strSMTPUserName);
                AddCharParameter(objCommand, "@SMTPUserPassword", strSMTPUserPassword);
                AddCharParameter(objCommand, "@POPServer", strPOPServer);
                AddIntParameter(objCommand, "@POPPort", intPOPPort);
                AddCharParameter(objCommand, "@SMTPServer", strSMTPServer);
                AddIntParameter(objCommand, "@SMTPPort", intSMTPPort);
                AddNTextParameter(objCommand, "@AttachmentStore", strAttachmentStore);
                AddCharParameter(objCommand, "@KeepMail", strKeepMail);
                if (boolIsDefault) AddCharParameter(objCommand, "@IsDefault", "Yes"); else AddCharParameter(objCommand, "@IsDefault", "No");
                if (boolIsAuthenticate) AddCharParameter(objCommand, "@IsAuthenticate", "Yes"); else AddCharParameter(objCommand, "@IsAuthenticate", "No");
                if (boolInSSL) AddCharParameter(objCommand, "@InSSL", "Yes"); else AddCharParameter(objCommand, "@InSSL", "No");
                // OutSSL is written as the field holds it, without the "None" to "Non" conversion
                // that UpdateData applies.
                AddCharParameter(objCommand, "@OutSSL", strOutSSL);

                // A reader is used instead of ExecuteNonQuery so that the identity row produced by
                // the batch can be read into intID.
                objReader = objCommand.ExecuteReader();
                if (objReader.Read()) intID = Convert.ToInt32(objReader["ID"]);
                objReader.Close();

                objCommand.Parameters.Clear();
                objTransaction.Commit();
                // Clean up command object
                objCommand.Dispose();
                return intID;
            }
            catch (Exception e) { strErrMsg = e.ToString(); objCommand.Dispose(); return 0; }
        }
		/// <summary>
		/// Writes every field except StaffID to the row with the current ID inside one transaction
		/// and returns true on commit; on any failure it rolls back, sets ErrorMsg and returns
		/// false. StaffID must still match the row's owner, because it selects which rows lose
		/// their default flag.
		/// </summary>
		public bool UpdateData()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				// Clearing all of the staff member's flags first, in the same transaction, leaves
				// this row as the only "Yes" once the update below runs; if the update fails, the
				// rollback restores the old flags.
				if (boolIsDefault)
				{
					objCommand.CommandText = "UPDATE MailSettings Set IsDefault = @IsDefault Where StaffID = @StaffID";
					AddCharParameter(objCommand, "@IsDefault", "No");
					AddIntParameter(objCommand, "@StaffID", intStaffID);
					objCommand.ExecuteNonQuery();
					objCommand.Parameters.Clear();
				}

				// Unlike the insert, this statement also writes the out-of-office columns and
				// SignatureID, but it leaves StaffID untouched.
				objCommand.CommandText = "UPDATE MailSettings Set AccountName = @AccountName, EMail = @EMail, MailUserName = @MailUserName, MailUserPassword = @MailUserPassword,  MailServerType = @MailServerType, SMTPUserName = @SMTPUserName, SMTPUserPassword = @SMTPUserPassword, POPServer = @POPServer, POPPort = @POPPort, SMTPServer = @SMTPServer, SMTPPort = @SMTPPort, AttachmentStore = @AttachmentStore, KeepMail = @KeepMail, IsDefault = @IsDefault, IsAuthenticate = @IsAuthenticate,InSSL=@InSSL,OutSSL=@OutSSL ,OutOfOffice=@OutOfOffice,OutOfOfficeSubject=@OutOfOfficeSubject,OutOfOfficeMessage=@OutOfOfficeMessage,SignatureID=@SignatureID Where ID = @ID";
				AddIntParameter(objCommand, "@ID", intID);
                AddIntParameter(objCommand, "@SignatureID", intSignatureID);
				AddCharParameter(objCommand, "@AccountName", strAccountName);
				AddCharParameter(objCommand, "@EMail", strEMail);
				AddCharParameter(objCommand, "@MailUserName", strMailUserName);
				AddCharParameter(objCommand, "@MailUserPassword", strMailUserPassword);
				AddCharParameter(objCommand, "@MailServerType", strMailServerType);
				AddCharParameter(objCommand, "@SMTPUserName", strSMTPUserName);
				AddCharParameter(objCommand, "@SMTPUserPassword", strSMTPUserPassword);
				AddCharParameter(objCommand, "@POPServer", strPOPServer);
				AddIntParameter(objCommand, "@POPPort", intPOPPort);
				AddCharParameter(objCommand, "@SMTPServer", strSMTPServer);
				AddIntParameter(objCommand, "@SMTPPort", intSMTPPort);
				AddNTextParameter(objCommand, "@AttachmentStore", strAttachmentStore);
				AddCharParameter(objCommand, "@KeepMail",strKeepMail);
				AddCharParameter(objCommand, "@OutOfOfficeSubject",strOutOfOfficeSubject);
				AddCharParameter(objCommand, "@OutOfOfficeMessage",strOutOfOfficeMessage);
				AddCharParameter(objCommand, "@OutOfOffice",strOutOfOffice);
				if (boolIsDefault) AddCharParameter(objCommand, "@IsDefault", "Yes"); else AddCharParameter(objCommand, "@IsDefault", "No");
				if (boolIsAuthenticate) AddCharParameter(objCommand, "@IsAuthenticate", "Yes"); else AddCharParameter(objCommand, "@IsAuthenticate", "No");
				if (boolInSSL) AddCharParameter(objCommand, "@InSSL", "Yes");else AddCharParameter(objCommand, "@InSSL", "No");
				// The table form of "None" is "Non". Example: "None" is stored as "Non", while
				// "SSL" is stored unchanged. The field itself is changed too, so OutSSL reads
				// "Non" after the call until the next fetch.
				if (strOutSSL == "None") strOutSSL = "Non";
				AddCharParameter(objCommand, "@OutSSL", strOutSSL);
				
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				// Clean up command object
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				// Rollback is wrapped in its own try because it can throw as well, for example
				// when the failure came before BeginTransaction and objTransaction is still null
				// or already finished.
				try { objTransaction.Rollback(); } catch { }
				// Clean up command object
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Makes the row with the current ID the only default for the current StaffID. Both updates
		/// run in one transaction, so a failure between them rolls back instead of leaving the
		/// staff member with no default. Both ID and StaffID must be set.
		/// </summary>
		public bool SetAsDefault()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "UPDATE MailSettings Set IsDefault = @IsDefault Where StaffID = @StaffID";
				AddCharParameter(objCommand, "@IsDefault", "No");
				AddIntParameter(objCommand, "@StaffID", intStaffID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.CommandText = "UPDATE MailSettings Set IsDefault = @IsDefault Where ID = @ID";
				AddCharParameter(objCommand, "@IsDefault", "Yes");
				AddIntParameter(objCommand, "@ID", intID);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();

				objTransaction.Commit();
				// Clean up command object
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				try { objTransaction.Rollback(); } catch { }
				// Clean up command object
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}
        /// <summary>
        /// Returns the lowest ID among the current StaffID's accounts, or 0 when there are none or
        /// the query fails. Example: for rows 7, 12 and 15 it returns 7; for no rows Min yields
        /// NULL, whose empty string makes Convert.ToInt32 throw, giving 0.
        /// </summary>
        public int GetFirstID()
        {
            // Despite the name, this local holds the smallest ID rather than a count.
            int intCount = 0;
            strSQL = "Select Min(ID) as FirstID FROM MailSettings Where StaffID = @StaffID";
            try
            {
                if (objConnection.State == ConnectionState.Open) objConnection.Close();
                objConnection.Open();

                objCommand = new SqlCommand(strSQL, objConnection);
                AddIntParameter(objCommand, "@StaffID", intStaffID);
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    try { intCount = Convert.ToInt32(objReader["FirstID"].ToString()); }
                    catch { intCount = 0; }
                    objReader.Close();
                }
                // Clean up command object
                objCommand.Dispose();
            }
            catch (Exception e) { strErrMsg = e.ToString(); }
            return intCount;
        }
		/// <summary>
		/// Deletes only the row with the current ID; the other rows of that staff member keep their
		/// flags, so deleting the default row leaves none marked default until SetAsDefault or an
		/// update marks one.
		/// </summary>
		public bool DeleteData()
		{
			try
			{
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "DELETE FROM MailSettings WHERE ID = @ID";
                AddIntParameter(objCommand, "@ID", intID);
                objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				// Clean up command object
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				try { objTransaction.Rollback(); } catch { }
				// Clean up command object
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}
		/// <summary>
		/// Deletes every account of the staff member passed as the argument; the StaffID property
		/// is neither read nor changed.
		/// </summary>
		public bool DeleteData(int intStfID)
		{
			try
			{
				if (objConnection.State == ConnectionState.Open) objConnection.Close();
				objConnection.Open();

				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "DELETE FROM MailSettings WHERE StaffID = @StaffID";
                AddIntParameter(objCommand, "@StaffID", intStfID);
                objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();
				// Clean up command object
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				try { objTransaction.Rollback(); } catch { }
				// Clean up command object
				if (objCommand != null) objCommand.Dispose();
				return false;
			}
		}
	}
}
