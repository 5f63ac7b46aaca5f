/*
 * Loads, saves and deletes one CONTACT row, plus the NAME and ADDRESS rows it points to through
 * NameID and AddrID1 to AddrID3. Callers set Connection and the public properties, then call
 * FetchData, InsertData, UpdateData or a DeleteData overload. The shared SqlConnection is opened
 * by each database method itself: some close and reopen it, others open it only when it is closed.
 * Most methods catch the database exception, store its text in ErrorMsg and return false, 0 or -1
 * instead of throwing. Inserts and updates run inside a transaction, and UpdateData also copies
 * the contact's name and position into a Contact1 or Contact2 slot of the Client row keyed by
 * RefID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// An instance holds one contact at a time. InitializeData resets every data field so the same
	/// object can be loaded or filled again, but it leaves Connection untouched, so one instance
	/// can be reused for many records against the same connection.
	/// </summary>
	public class Contacts
	{
		#region Constructor & Fields
		#region Private Fields
		/// <summary>
		/// Backing field for Connection. DeleteContact and the address and name counting helpers
		/// use it directly rather than through the property, so it must be set before DeleteData is
		/// called.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Class-level command shared by DeleteContact and the IsAddressExists, GetAddressCount,
		/// IsNameExists, IsNameExistsAsContact, GetNameCount and GetNameCountAsContact helpers.
		/// Each of them replaces it with a new command and disposes it before returning. The public
		/// methods declare their own local sqlComm, which hides this field inside those methods.
		/// </summary>
		private SqlCommand sqlComm;
		/// <summary>
		/// Transaction used only by DeleteContact. InsertData, UpdateData,
		/// UpdateContactSynchroniseiPhone and UpdateContactType each use a local transaction of the
		/// same name instead.
		/// </summary>
		private SqlTransaction sqlTran;
		/// <summary>
		/// Text of the last failure. Methods set it when they fail, and the deletability checks
		/// also set it when they refuse. Only InitializeData clears it, so a message can outlive
		/// the call that produced it.
		/// </summary>
		private string strErrMsg;

		/// <summary>
		/// Id of the record that owns this contact, matched against CONTACT.REFID. UpdateData also
		/// uses it as the ID of the Client row whose Contact1 and Contact2 columns it keeps in
		/// step.
		/// </summary>
		private int intRefID;
        private int intID;
        private int intAddrID1;
        private int intAddrID2;
        private int intAddrID3;
        private int intContactID;
        private int intContactTypeID;
        /// <summary>
        /// Owner kind, stored in CONTACT.TYPE. HasData and the list overload of FetchData filter on
        /// it, and UpdateContactSynchroniseiPhone and UpdateContactType do nothing unless it is
        /// exactly "Client".
        /// </summary>
        private string strType;

        private string strContactType;
        /// <summary>
        /// Label saved in DISPLAYCONTACTTYPE. InsertData and UpdateData rebuild it from ContactType
        /// and the Director, Shareholder, Secretary and Chairman flags by calling GetContactType
        /// just before the value is bound.
        /// </summary>
        private string strDisplayContactType;
        private int intNameID;
        private string strName;

        private int intTitleID;
        private string strTitle;
        private string strFirstName;
        private string strMiddleName;
        private string strLastName;
        private int intSuffixID;
        private string strSuffix;
        private string strGender;
        private string strFormalSalutation;
        private string strInformalSalutation;
        private string strFileAs;
        /// <summary>
        /// Held as a bool here but stored as the text "Yes" or "No". FetchData reads back only an
        /// exact "Yes" as true.
        /// </summary>
        private bool boolPrivateContact;
        private string strPosition;
        private string strJobTitle;
         private string strTaxNumber;
        /// <summary>
        /// The Director, Shareholder, Chairman and Secretary fields are text flags. GetContactType
        /// treats a value as set only when it equals "Yes" exactly.
        /// </summary>
        private string strDirector;
        private string strShareholder;
        private string strChairman;
        private string strSecretary;
        private string strCompanyRegNo;
        private string strVATNumber;
        private string strPAYEPRSI;
        private string strBranchName;
        private string strSortCode;
        private string strAccountName;
        private string strAccountNo;
        /// <summary>
        /// SendMail, SynciPhone, StatutoryContact and FeedbackContact are "Yes"/"No" style text.
        /// FetchData turns a null or blank column into "No", and InitializeData starts them at
        /// "No".
        /// </summary>
        private string strSendMail;
        private string strSynciPhone;
        private string strStatutoryContact;
        private string strFeedbackContact;
        /// <summary>
        /// The three dates use dtNull to mean no date. InsertData and UpdateData send DBNull for
        /// that value, and both FetchData overloads turn a null column back into dtNull.
        /// </summary>
        private DateTime dtAcknowledgedDate;
        private DateTime dtBankReplyDate;
        private DateTime dtBankLetterSendDate;
        private string strAccountNotes;

        private int intContact1ID;
        private string strContact1;
        private string strPosition1;
        private int intContact2ID;
        private string strContact2;
        private string strPosition2;

        private string strAddress;
        private string strTown;
        private string strCounty;

        private string strPhone;
        private string strMobile;
        private string strPhone1;
        private string strPhone2;
        private string strMobile1;
        private string strMobile2;
        private string strFax;
        private string strEmail1;
        private string strEmail2;
        private string strWeb;
        private string strOther1;
        private string strOther2;
        private string strSkypeID;
        /// <summary>
        /// Written to CreatedBy and LastChangedBy by InsertData, and to LastChangedBy by the update
        /// methods. InitializeData resets it to 0, so it has to be set again after every reset.
        /// </summary>
        private int intUserID;
        #endregion
		#region Public Properties
		/// <summary>
		/// Must be set before any database method runs; the constructor leaves it null. The same
		/// object is also reachable as sqlConn, which DeleteContact and the counting helpers use.
		/// </summary>
		public SqlConnection Connection
		{
			get{return sqlConn;}
			set{sqlConn = value;}
		}
		/// <summary>
		/// Read this after a method returns false, 0 or -1. InsertData, UpdateData and the
		/// Client-only update methods store the whole exception text, while the fetch and duplicate
		/// checks store only the exception message.
		/// </summary>
		public string ErrorMsg
		{
			get{return strErrMsg;}
			set{strErrMsg = value;}
		}
		/// <summary>
		/// Owner id. InsertData and UpdateData save it, UpdateData also filters on it, and
		/// GetContactID uses it as a lookup key.
		/// </summary>
		public int RefID
		{
			get{return intRefID;}
			set{intRefID = value;}
		}
		public int ContactID
		{
			get { return intContactID; }
			set { intContactID = value; }
		}
		public int ID
		{
			get { return intID; }
			set { intID = value; }
		}
		public int AddrID1
		{
			get { return intAddrID1; }
			set { intAddrID1 = value; }
		}
		public int AddrID2
		{
			get { return intAddrID2; }
			set { intAddrID2 = value; }
		}
		public int AddrID3
		{
			get { return intAddrID3; }
			set { intAddrID3 = value; }
        }
        public string Phone1
        {
            get { return strPhone1; }
            set { strPhone1 = value; }
        }
        public string Phone2
        {
            get { return strPhone2; }
            set { strPhone2 = value; }
        }
        public string Mobile1
        {
            get { return strMobile1; }
            set { strMobile1 = value; }
        }
        public string Mobile2
        {
            get { return strMobile2; }
            set { strMobile2 = value; }
        }
        public string Fax
        {
            get { return strFax; }
            set { strFax = value; }
        }
        public string Email1
        {
            get { return strEmail1; }
            set { strEmail1 = value; }
        }
        public string Email2
        {
            get { return strEmail2; }
            set { strEmail2 = value; }
        }
        public string Web
        {
            get { return strWeb; }
            set { strWeb = value; }
        }
        public string Other1
        {
            get { return strOther1; }
            set { strOther1 = value; }
        }
        public string Other2
        {
            get { return strOther2; }
            set { strOther2 = value; }
        }
        public string SkypeID
        {
            get { return strSkypeID; }
            set { strSkypeID = value; }
        }
        /// <summary>
        /// Owner kind saved to CONTACT.TYPE. The literal "Client" switches on the per-client bulk
        /// updates in UpdateContactSynchroniseiPhone and UpdateContactType.
        /// </summary>
        public string Type
        {
            get { return strType; }
            set { strType = value; }
        }
        public int ContactTypeID
        {
            get { return intContactTypeID; }
            set { intContactTypeID = value; }
        }
		public string ContactType
		{
			get { return strContactType; }
			set { strContactType = value; }
		}
		/// <summary>
		/// Any value assigned here before InsertData or UpdateData is replaced by GetContactType.
		/// UpdateContactType, however, writes whatever value the property holds at the time.
		/// </summary>
		public string DisplayContactType
		{
			get { return strDisplayContactType; }
			set { strDisplayContactType = value; }
		}
		public int NameID
		{
			get { return intNameID; }
			set { intNameID = value; }
        }
        public string Name
        {
            get { return strName; }
            set { strName = value; }
        }
        public int TitleID
        {
            get { return intTitleID; }
            set { intTitleID = value; }
        }
        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }
        public string FirstName
        {
            get { return strFirstName; }
            set { strFirstName = value; }
        }
        public string MiddleName
        {
            get { return strMiddleName; }
            set { strMiddleName = value; }
        }
        public string LastName
        {
            get { return strLastName; }
            set { strLastName = value; }
        }
        public int SuffixID
        {
            get { return intSuffixID; }
            set { intSuffixID = value; }
        }
        public string Suffix
        {
            get { return strSuffix; }
            set { strSuffix = value; }
        }
        public string Gender
        {
            get { return strGender; }
            set { strGender = value; }
        }
        public string FormalSalutation
        {
            get { return strFormalSalutation; }
            set { strFormalSalutation = value; }
        }
        public string InformalSalutation
        {
            get { return strInformalSalutation; }
            set { strInformalSalutation = value; }
        }
        public string FileAs
        {
            get { return strFileAs; }
            set { strFileAs = value; }
        }
        /// <summary>
        /// Converted to "Yes" or "No" when saved. The list overload of FetchData hides rows holding
        /// "Yes" unless the caller asks for private contacts.
        /// </summary>
        public bool PrivateContact
        {
            get { return boolPrivateContact; }
            set { boolPrivateContact = value; }
        }
        public string Position
        {
            get { return strPosition; }
            set { strPosition = value; }
        }
        public string JobTitle
        {
            get { return strJobTitle; }
            set { strJobTitle = value; }
        }
        public string TaxNumber
        {
            get { return strTaxNumber; }
            set { strTaxNumber = value; }
        }
        public string Director
        {
            get { return strDirector; }
            set { strDirector = value; }
        }
        public string Shareholder
        {
            get { return strShareholder; }
            set { strShareholder = value; }
        }
        public string Chairman
        {
            get { return strChairman; }
            set { strChairman = value; }
        }
        public string Secretary
        {
            get { return strSecretary; }
            set { strSecretary = value; }
        }
        public string CompanyRegNo
        {
            get { return strCompanyRegNo; }
            set { strCompanyRegNo = value; }
        }
        public string VATNumber
        {
            get { return strVATNumber; }
            set { strVATNumber = value; }
        }
        public string PAYEPRSI
        {
            get { return strPAYEPRSI; }
            set { strPAYEPRSI = value; }
        }
        public string BranchName
        {
            get { return strBranchName; }
            set { strBranchName = value; }
        }
        public string SortCode
        {
            get { return strSortCode; }
            set { strSortCode = value; }
        }
        public string AccountName
        {
            get { return strAccountName; }
            set { strAccountName = value; }
        }
        public string AccountNo
        {
            get { return strAccountNo; }
            set { strAccountNo = value; }
        }
        /// <summary>
        /// SendMail holds the text stored in the SendMail column. A blank or null column is read
        /// back as "No".
        /// </summary>
        public string SendMail
        {
            get { return strSendMail; }
            set { strSendMail = value; }
        }
        public string SynciPhone
        {
            get { return strSynciPhone; }
            set { strSynciPhone = value; }
        }
        public string StatutoryContact
        {
            get { return strStatutoryContact; }
            set { strStatutoryContact = value; }
        }
        public string FeedbackContact
        {
            get { return strFeedbackContact; }
            set { strFeedbackContact = value; }
        }
        /// <summary>
        /// Holds dtNull when no date is set. IsBlankDate recognises that value and stores DBNull
        /// instead.
        /// </summary>
        public DateTime AcknowledgedDate
        {
            get { return dtAcknowledgedDate; }
            set { dtAcknowledgedDate = value; }
        }
        public DateTime BankReplyDate
        {
            get { return dtBankReplyDate; }
            set { dtBankReplyDate = value; }
        }
        public DateTime BankLetterSendDate
        {
            get { return dtBankLetterSendDate; }
            set { dtBankLetterSendDate = value; }
        }
        public string AccountNotes
        {
            get { return strAccountNotes; }
            set { strAccountNotes = value; }
        }
        public int Contact1ID
        {
            get { return intContact1ID; }
            set { intContact1ID = value; }
        }
        public string Contact1
        {
            get { return strContact1; }
            set { strContact1 = value; }
        }
        public string Position1
        {
            get { return strPosition1; }
            set { strPosition1 = value; }
        }
        public int Contact2ID
        {
            get { return intContact2ID; }
            set { intContact2ID = value; }
        }
        public string Contact2
        {
            get { return strContact2; }
            set { strContact2 = value; }
        }
        public string Position2
        {
            get { return strPosition2; }
            set { strPosition2 = value; }
        }
        public string Address
        {
            get { return strAddress; }
            set { strAddress = value; }
        }
        public string Town
        {
            get { return strTown; }
            set { strTown = value; }
        }
        public string County
        {
            get { return strCounty; }
            set { strCounty = value; }
        }
        public string Phone
        {
            get { return strPhone; }
            set { strPhone = value; }
        }
        public string Mobile
        {
            get { return strMobile; }
            set { strMobile = value; }
        }

        /// <summary>
        /// Id of the acting user, recorded in the audit columns on every insert and update.
        /// </summary>
        public int UserID
        {
            get { return intUserID; }
            set { intUserID = value; }
        }

		#endregion
		#endregion
        /// <summary>
        /// Year 1, January 1, midnight, which equals default(DateTime). It serves as the blank-date
        /// marker that IsBlankDate tests for and that the fetch methods return for a null or
        /// unconvertible date.
        /// </summary>
        DateTime dtNull = new DateTime(1, 1, 1);

        public bool ContactChanged = true;
        /// <summary>
        /// Leaves Connection null and resets every data field through InitializeData, so Connection
        /// must be assigned before the first database call.
        /// </summary>
        public Contacts()
        {
            this.Connection = null;
            InitializeData();
        }

        /// <summary>
        /// Counts CONTACT rows with this object's ID and Type and reports whether any exist.
        /// InsertData calls it first so it does not add a second row for an ID that is already
        /// saved under the same Type. If the query throws a SqlException, the method returns false
        /// with ErrorMsg set, and InsertData reads that the same as "not saved yet".
        /// </summary>
        public bool HasData()
        {
            //Check if this record has already been saved

            Cursor.Current = Cursors.WaitCursor;

            bool retval = false;

            string strSQL = "SELECT COUNT(*) AS CNT FROM CONTACT WHERE ID = @ID AND TYPE = @type";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                // The connection is opened only when it is closed; an already open connection, and
                // anything running on it, is reused as it is.
                if (this.Connection.State == ConnectionState.Closed)
                    if (this.Connection.State == ConnectionState.Closed)
                    {
                        this.Connection.Open();
                    }

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.Char));

                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters["@Type"].Value = Type;

                sqlReader = sqlComm.ExecuteReader();
                // COUNT(*) returns exactly one row, so this loop body runs once. Example: two
                // matching rows give CNT 2, and 2 > 0 makes the result true.
                while (sqlReader.Read())
                    retval = int.Parse(sqlReader["CNT"].ToString()) > 0;

                sqlReader.Close();
                Cursor.Current = Cursors.Default;
                sqlComm.Dispose();
                return retval;
            }
            catch (SqlException SQLexc)
            {
                Cursor.Current = Cursors.Default;
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
                return retval;
            }
        }
        /// <summary>
        /// Returns true only for the dtNull shape: year 1, January 1, 00:00:00. Milliseconds are
        /// not compared. Insert and update use it to decide between binding DBNull and the real
        /// date.
        /// </summary>
        private bool IsBlankDate(DateTime dt)
        {
            if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1 &&
            dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Reads AddrID1, AddrID2 and AddrID3 from the table named in strClientOrSupplier for the
        /// row with the given ID, and copies them into this object, for example as default
        /// addresses for a new contact. That table must have ID and AddrID1 to AddrID3 columns,
        /// because its name is placed straight into the query text.
        /// </summary>
        public void FetchDefaultAddressIDs(int intClientSupplierID, string strClientOrSupplier)
        {
            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "SELECT AddrID1, AddrID2, AddrID3 From " + strClientOrSupplier + " WHERE ID = @ID ";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                // This method always closes an open connection and reopens it, so it starts on a
                // fresh open connection rather than joining any work already open on it.
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }

                this.Connection.Open();

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                sqlComm.Parameters["@ID"].Value = intClientSupplierID;

                sqlReader = sqlComm.ExecuteReader();
                // When no row has that ID, the three address ids keep whatever values they had
                // before the call.
                if (sqlReader.Read())
                {
                    // Each slot is handled on its own: a null column gives 0, and so does a value
                    // int.Parse rejects. Example: AddrID1 = 15, AddrID2 = null and AddrID3 = 22
                    // give 15, 0 and 22.
                    if (sqlReader["AddrID1"] != System.DBNull.Value)
                    {
                        try
                        {
                            this.AddrID1 = int.Parse(sqlReader["AddrID1"].ToString());
                        }
                        catch
                        {
                            this.AddrID1 = 0;
                        }
                    }
                    else
                        this.AddrID1 = 0;

                    if (sqlReader["AddrID2"] != System.DBNull.Value)
                    {
                        try
                        {
                            this.AddrID2 = int.Parse(sqlReader["AddrID2"].ToString());
                        }
                        catch
                        {
                            this.AddrID2 = 0;
                        }
                    }
                    else
                        this.AddrID2 = 0;

                    if (sqlReader["AddrID3"] != System.DBNull.Value)
                    {
                        try
                        {
                            this.AddrID3 = int.Parse(sqlReader["AddrID3"].ToString());
                        }
                        catch
                        {
                            this.AddrID3 = 0;
                        }
                    }
                    else
                        this.AddrID3 = 0;
                }

                sqlReader.Close();

                Cursor.Current = Cursors.Default;

                sqlComm.Dispose();
            }
            catch (SqlException SQLexc)
            {
                // On a database error all three ids are cleared to 0, rather than left
                // half-filled, and the message goes to ErrorMsg.
                this.AddrID1 = 0;
                this.AddrID2 = 0;
                this.AddrID3 = 0;
                Cursor.Current = Cursors.Default;
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
            }
        }
		/// <summary>
		/// Loads the CONTACT row whose ID equals this.ID into the fields, together with its NAME
		/// row. If no row matches, the loop body never runs and every field keeps the value it had
		/// before the call.
		/// </summary>
		public void FetchData()
        {
            Cursor.Current = Cursors.WaitCursor;

            // The LEFT JOIN to Name keeps a contact whose NameID has no Name row. In that case
            // every N. column comes back null and the name fields below become empty strings.
            string strSQL = "SELECT C.RefID, C.AddrID1,  C.AddrID2,  C.AddrID3, C.ContactID, C.ContactTypeID, C.TYPE, ";
            strSQL = strSQL + "C.ContactType, C.DisplayContactType, C.NameID, N.Name, N.TitleID, N.Title, N.FirstName, N.MiddleName, N.LastName, N.SuffixID, N.Suffix, N.Gender, N.FormalSalutation, N.InFormalSalutation, ";
            strSQL = strSQL + "C.Phone1, C.Phone2, C.Mobile1, C.Mobile2, C.Fax, C.Email1, C.Email2, C.Web, C.Other1, C.Other2, C.FileAs, C.PrivateContact, C.CPosition,C.JobTitle, C.TaxNumber, C.Director, C.Shareholder, C.Chairman, C.Secretary, C.CompanyRegNo, C.VATNumber, ";
            strSQL = strSQL + "C.PAYEPRSI, C.BranchName, C.SortCode, C.Contact1ID, C.Contact1, C.Position1, C.Contact2ID, C.Contact2, C.Position2, ";
            strSQL = strSQL + "C.AccountName, C.AccountNo, C.SendMail,C.Sync_iPhone,C.StatutoryContact,C.FeedbackContact, C.AcknowledgedDate, C.BankReplyDate,C.BankLetterSendDate, C.AccountNotes,C.SkypeID ";
            strSQL = strSQL + "FROM CONTACT C ";
            strSQL = strSQL + "Left Join Name N on C.NameID = N.ID ";
            strSQL = strSQL + "WHERE C.ID = @ID";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }

                this.Connection.Open();

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                // Only ID is used to pick the row; Type and RefID play no part here, unlike in
                // HasData and UpdateData.
                sqlComm.Parameters["@ID"].Value = ID;

                sqlReader = sqlComm.ExecuteReader();
                while (sqlReader.Read())
                {
                    try
                    {
                        // A null RefID reads as an empty string, which int.Parse rejects, so it
                        // becomes 0.
                        this.RefID = int.Parse(sqlReader["RefID"].ToString());
                    }
                    catch
                    {
                        this.RefID = 0;
                    }

                    // AddrID1 to AddrID3, ContactID, Contact1ID and Contact2ID are only assigned
                    // when the column is non-empty. A null column leaves the old field value in
                    // place instead of resetting it to 0.
                    if (sqlReader["AddrID1"].ToString().Length > 0)
                        this.AddrID1 = int.Parse(sqlReader["AddrID1"].ToString());
                    if (sqlReader["AddrID2"].ToString().Length > 0)
                        this.AddrID2 = int.Parse(sqlReader["AddrID2"].ToString());
                    if (sqlReader["AddrID3"].ToString().Length > 0)
                        this.AddrID3 = int.Parse(sqlReader["AddrID3"].ToString());

                    // NameID and ContactTypeID are parsed with no fallback. A null in either
                    // column gives a FormatException, and that exception reaches the caller
                    // because the handler below catches only SqlException.
                    this.NameID = int.Parse(sqlReader["NameID"].ToString());

                    if (sqlReader["ContactID"].ToString().Length > 0)
                        this.ContactID = int.Parse(sqlReader["ContactID"].ToString());

                    this.ContactTypeID = int.Parse(sqlReader["ContactTypeID"].ToString());
                    this.Type = sqlReader["Type"].ToString();
                    this.ContactType = sqlReader["ContactType"].ToString();
                    this.DisplayContactType = sqlReader["DisplayContactType"].ToString();
                    this.Name = sqlReader["Name"].ToString();
                    // TitleID and SuffixID come from the joined Name row, so they are null
                    // whenever no Name row matched; that case falls back to 0.
                    try
                    {
                        this.TitleID = int.Parse(sqlReader["TitleID"].ToString());
                    }
                    catch
                    {
                        this.TitleID = 0;
                    }
                    this.Title = sqlReader["Title"].ToString();
                    this.FirstName = sqlReader["FirstName"].ToString(); ;
                    this.MiddleName = sqlReader["MiddleName"].ToString();
                    this.LastName = sqlReader["LastName"].ToString();
                    try
                    {
                        this.SuffixID = int.Parse(sqlReader["SuffixID"].ToString());
                    }
                    catch
                    {
                        this.SuffixID = 0;
                    }
                    this.Suffix = sqlReader["Suffix"].ToString();
                    this.Gender = sqlReader["Gender"].ToString();
                    this.FormalSalutation = sqlReader["FormalSalutation"].ToString();
                    this.InformalSalutation = sqlReader["InFormalSalutation"].ToString();

                    this.Phone1 = sqlReader["Phone1"].ToString();
                    this.Phone2 = sqlReader["Phone2"].ToString();
                    this.Mobile1 = sqlReader["Mobile1"].ToString();
                    this.Mobile2 = sqlReader["Mobile2"].ToString();
                    this.Fax = sqlReader["Fax"].ToString();
                    this.Email1 = sqlReader["Email1"].ToString();
                    this.Email2 = sqlReader["Email2"].ToString();
                    this.Web = sqlReader["Web"].ToString();
                    this.Other1 = sqlReader["Other1"].ToString();
                    this.Other2 = sqlReader["Other2"].ToString();
                    this.FileAs = sqlReader["FileAs"].ToString();
                    this.SkypeID = sqlReader["SkypeID"].ToString();
                    // Only the exact text "Yes" makes the contact private. Null, blank, "No" or
                    // any other text gives false, which matches the "Yes"/"No" values InsertData
                    // and UpdateData write.
                    if (sqlReader["PrivateContact"].ToString().Length > 0)
                    {
                        if (sqlReader["PrivateContact"].ToString() == "Yes")
                            this.boolPrivateContact = true;
                        else
                            this.boolPrivateContact = false;
                    }
                    else
                        this.boolPrivateContact = false;
                    // The CPOSITION column feeds Position. These company, role and bank fields are
                    // trimmed, so padding stored in fixed-width columns does not reach the form.
                    this.Position = sqlReader["CPOSITION"].ToString().Trim();
                    this.JobTitle = sqlReader["JobTitle"].ToString().Trim();
                    this.TaxNumber = sqlReader["TAXNUMBER"].ToString().Trim();
                    this.Director = sqlReader["DIRECTOR"].ToString().Trim();
                    this.Shareholder = sqlReader["SHAREHOLDER"].ToString().Trim();
                    this.Chairman = sqlReader["CHAIRMAN"].ToString().Trim();
                    this.Secretary = sqlReader["SECRETARY"].ToString().Trim();
                    this.CompanyRegNo = sqlReader["COMPANYREGNO"].ToString().Trim();
                    this.VATNumber = sqlReader["VATNUMBER"].ToString().Trim();
                    this.PAYEPRSI = sqlReader["PAYEPRSI"].ToString().Trim();
                    this.BranchName = sqlReader["BRANCHNAME"].ToString().Trim();
                    this.SortCode = sqlReader["SORTCODE"].ToString().Trim();
                    this.AccountName = sqlReader["ACCOUNTNAME"].ToString().Trim();
                    this.AccountNo = sqlReader["ACCOUNTNO"].ToString().Trim();
                    // SendMail, Sync_iPhone, StatutoryContact and FeedbackContact share one rule:
                    // null or whitespace-only becomes "No", and anything else is kept trimmed.
                    // Example: "Yes " becomes "Yes", and "   " becomes "No".
                    if (sqlReader["SendMail"] != System.DBNull.Value)
                    {
                        if(sqlReader["SendMail"].ToString().Trim().Length > 0)    
                            this.SendMail = sqlReader["SendMail"].ToString().Trim();
                        else
                            this.SendMail = "No";
                    }
                    else
                        this.SendMail = "No";
                    
                    if (sqlReader["Sync_iPhone"] != System.DBNull.Value)
                    {
                        if (sqlReader["Sync_iPhone"].ToString().Trim().Length > 0)
                            this.SynciPhone = sqlReader["Sync_iPhone"].ToString().Trim();
                        else
                            this.SynciPhone = "No";
                    }
                    else
                        this.SynciPhone = "No";

                    if (sqlReader["StatutoryContact"] != System.DBNull.Value)
                    {
                        if (sqlReader["StatutoryContact"].ToString().Trim().Length > 0)
                            this.StatutoryContact = sqlReader["StatutoryContact"].ToString().Trim();
                        else
                            this.StatutoryContact = "No";
                    }
                    else
                        this.StatutoryContact = "No";

                    if (sqlReader["FeedbackContact"] != System.DBNull.Value)
                    {
                        if (sqlReader["FeedbackContact"].ToString().Trim().Length > 0)
                            this.FeedbackContact = sqlReader["FeedbackContact"].ToString().Trim();
                        else
                            this.FeedbackContact = "No";
                    }
                    else
                        this.FeedbackContact = "No";


                    // Each of the three dates becomes dtNull when the column is null or
                    // Convert.ToDateTime fails, so the form always receives a DateTime value and
                    // never DBNull.
                    if (sqlReader["AcknowledgedDate"] != System.DBNull.Value)
                    {
                        try
                        {
                            AcknowledgedDate = System.Convert.ToDateTime(sqlReader["AcknowledgedDate"]);
                        }
                        catch
                        {
                            AcknowledgedDate = dtNull;
                        }
                    }
                    else
                    {
                        AcknowledgedDate = dtNull;
                    }
                    if (sqlReader["BankReplyDate"] != System.DBNull.Value)
                    {
                        try
                        {
                            BankReplyDate = System.Convert.ToDateTime(sqlReader["BankReplyDate"]);
                        }
                        catch
                        {
                            BankReplyDate = dtNull;
                        }
                    }
                    else
                    {
                        BankReplyDate = dtNull;
                    }
                    if (sqlReader["BankLetterSendDate"] != System.DBNull.Value)
                    {
                        try
                        {
                            BankLetterSendDate = System.Convert.ToDateTime(sqlReader["BankLetterSendDate"]);
                        }
                        catch
                        {
                            BankLetterSendDate = dtNull;
                        }
                    }
                    else
                    {
                        BankLetterSendDate = dtNull;
                    }
                    // A null AccountNotes becomes an empty string; otherwise the text is kept
                    // trimmed.
                    if (sqlReader["AccountNotes"] != System.DBNull.Value)
                    {
                        try
                        {
                            this.AccountNotes = sqlReader["AccountNotes"].ToString().Trim();
                        }
                        catch
                        {
                            this.AccountNotes = "";
                        }
                    }
                    else
                    {
                        this.AccountNotes = "";
                    }
                    if (sqlReader["Contact1ID"].ToString().Length > 0)
                        this.Contact1ID = int.Parse(sqlReader["Contact1ID"].ToString());

                    // The Contact1, Position1, Contact2 and Position2 columns are copied as
                    // trimmed text, each next to its id.
                    this.Contact1 = sqlReader["Contact1"].ToString().Trim();
                    this.Position1 = sqlReader["Position1"].ToString().Trim();

                    if (sqlReader["Contact2ID"].ToString().Length > 0)
                        this.Contact2ID = int.Parse(sqlReader["Contact2ID"].ToString());

                    this.Contact2 = sqlReader["Contact2"].ToString().Trim();
                    this.Position2 = sqlReader["Position2"].ToString().Trim();
                }

                // The reader is closed but the connection is left open after a successful fetch.
                sqlReader.Close();

                Cursor.Current = Cursors.Default;

                sqlComm.Dispose();
            }
            catch (SqlException SQLexc)
            {
                // On a SqlException the fields keep whatever had been assigned before the failure,
                // and the message goes to ErrorMsg.
                Cursor.Current = Cursors.Default;
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
            }
        }
        /// <summary>
        /// Returns every contact of one owner, selected by RefID and Type, as a DataTable for
        /// display. This overload has no catch block, so database errors reach the caller, and it
        /// leaves the connection open. It does not change any field of this object.
        /// </summary>
        public DataTable FetchData(string strType, int intRefID, string strFilterType,bool boolShowPrivate)
        {
            DataTable dtTable = new DataTable();
            SqlDataReader sqlReader = null;

            Cursor.Current = Cursors.WaitCursor;

			// Only the first address slot is joined. A contact with no Name row or no address row
			// still appears, with those columns empty.
			string strSQL = "SELECT C.ID, C.ADDRID1, C.NameID, N.NAME, C.DISPLAYCONTACTTYPE, C.DIRECTOR, C.SHAREHOLDER, C.CHAIRMAN, C.SECRETARY, ";
			strSQL = strSQL + "C.CPOSITION,C.JobTitle, C.FILEAS, C.TAXNUMBER, C.COMPANYREGNO, C.VATNUMBER, C.PAYEPRSI, C.BRANCHNAME, C.SORTCODE, C.CONTACT1, C.POSITION1, C.CONTACT2, C.POSITION2, ";
			strSQL = strSQL + "A.ADDR11, A.ADDR12, A.ADDR13, A.ADDR14, A.CITY1, A.COUNTY1, C.PHONE1, C.MOBILE1,C.Email1, N.GENDER, ";
            strSQL = strSQL + "C.ACCOUNTNAME, C.ACCOUNTNO, C.AcknowledgedDate, C.BankReplyDate,C.BankLetterSendDate, C.AccountNotes, C.SendMail,C.Sync_iPhone,C.StatutoryContact,C.FeedbackContact ";
            strSQL = strSQL + "FROM CONTACT C ";
            strSQL = strSQL + "LEFT JOIN NAME N ON N.ID = C.NAMEID ";
            strSQL = strSQL + "LEFT JOIN ADDRESS A ON A.ID = C.ADDRID1 ";
            strSQL = strSQL + "WHERE C.REFID = @REFID AND TYPE = @TYPE ";
            // The test also keeps rows whose PrivateContact is NULL. A plain "<> 'Yes'" would drop
            // them, because comparing NULL gives unknown in SQL.
            if (!boolShowPrivate)
                strSQL = strSQL + " AND (C.PrivateContact <> 'Yes' or C.PrivateContact is null) ";

            // An empty filter or "All" means no filtering by contact type. Any other value is
            // matched as a substring of DISPLAYCONTACTTYPE.
            if (strFilterType != "" && strFilterType != "All")
            {
                strSQL = strSQL + "AND C.DISPLAYCONTACTTYPE LIKE @FILTERTYPE";
            }

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm = new SqlCommand(strSQL, this.Connection);

            // Like FetchData, this closes an open connection and reopens it before the query runs.
            if (this.Connection.State == ConnectionState.Open)
            {
                this.Connection.Close();
            }

            this.Connection.Open();

            sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@TYPE", SqlDbType.VarChar));

            sqlComm.Parameters["@REFID"].Value = intRefID;
            sqlComm.Parameters["@TYPE"].Value = strType;

            if (strFilterType != "" && strFilterType != "All")
            {
                sqlComm.Parameters.Add(new SqlParameter("@FILTERTYPE", SqlDbType.VarChar));
                // The filter is wrapped in % so that it matches anywhere in the text. Example:
                // "Director" matches both "Director" and "Shareholder, Director, Chairman".
                sqlComm.Parameters["@FILTERTYPE"].Value = "%" + strFilterType + "%";
            }

            sqlReader = sqlComm.ExecuteReader();

            // The columns are filled by position in Rows.Add below, so the order here must stay
            // the same as the order of the object array there. The ContactType column actually
            // receives DISPLAYCONTACTTYPE.
            dtTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
            dtTable.Columns.Add("RefID", System.Type.GetType("System.Int32"));
            dtTable.Columns.Add("AddrID", System.Type.GetType("System.Int32"));
            dtTable.Columns.Add("Type", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Name", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Address", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Town", System.Type.GetType("System.String"));
            dtTable.Columns.Add("County", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Phone", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Mobile", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Email", System.Type.GetType("System.String"));
            dtTable.Columns.Add("ContactType", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Director", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Shareholder", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Chairman", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Secretary", System.Type.GetType("System.String"));
			dtTable.Columns.Add("CPosition", System.Type.GetType("System.String"));
			dtTable.Columns.Add("JobTitle", System.Type.GetType("System.String"));
            dtTable.Columns.Add("FileAs", System.Type.GetType("System.String"));
            dtTable.Columns.Add("TaxNumber", System.Type.GetType("System.String"));
            dtTable.Columns.Add("CompanyRegNo", System.Type.GetType("System.String"));
            dtTable.Columns.Add("VATNumber", System.Type.GetType("System.String"));
            dtTable.Columns.Add("PAYEPRSI", System.Type.GetType("System.String"));
            dtTable.Columns.Add("BranchName", System.Type.GetType("System.String"));
            dtTable.Columns.Add("SortCode", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Contact1", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Position1", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Contact2", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Position2", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Gender", System.Type.GetType("System.String"));
            dtTable.Columns.Add("NameID", System.Type.GetType("System.Int32"));
            dtTable.Columns.Add("AccountName", System.Type.GetType("System.String"));
            dtTable.Columns.Add("AccountNo", System.Type.GetType("System.String"));
            dtTable.Columns.Add("AcknowledgedDate", System.Type.GetType("System.DateTime"));
            dtTable.Columns.Add("BankReplyDate", System.Type.GetType("System.DateTime"));
            dtTable.Columns.Add("BankLetterSendDate", System.Type.GetType("System.DateTime"));
            dtTable.Columns.Add("AccountNotes", System.Type.GetType("System.String"));
            dtTable.Columns.Add("SendMail", System.Type.GetType("System.String"));
            dtTable.Columns.Add("Sync_iPhone", System.Type.GetType("System.String"));
            dtTable.Columns.Add("StatutoryContact", System.Type.GetType("System.String"));
            dtTable.Columns.Add("FeedbackContact", System.Type.GetType("System.String"));


            // These scratch variables are set again for every row, so no value carries over from
            // one contact to the next.
            string strAddress = "";
            int intAddrID = 0;
            int intNameID = 0;
            DateTime dtReplyDate = dtNull  ;
            DateTime dtLetterSendDate = dtNull;
            DateTime dtAckDate = dtNull;
            while (sqlReader.Read())
            {
                // Joins the four address lines with spaces. Example: "1 Main St", "", "Apt 2" and
                // "" give "1 Main St " after the first step, then "1 Main St Apt 2 ", which is
                // trimmed when the row is added. An empty middle line followed by a non-empty last
                // line leaves two spaces between them.
                strAddress = sqlReader["Addr11"].ToString().Trim() + " " + sqlReader["Addr12"].ToString().Trim();
                strAddress = strAddress.Trim() + " " + sqlReader["Addr13"].ToString().Trim() + " " + sqlReader["Addr14"].ToString().Trim();

                // A null AddrID1 (no address) or a null NameID becomes 0 in the table instead of
                // raising an exception.
                try
                {
                    intAddrID = int.Parse(sqlReader["AddrID1"].ToString());
                }
                catch
                {
                    intAddrID = 0;
                }

                try
                {
                    intNameID = int.Parse(sqlReader["NameID"].ToString());
                }
                catch
                {
                    intNameID = 0;
                }

                // Null or unconvertible dates become dtNull, so the DateTime columns always hold a
                // value rather than DBNull.
                if (sqlReader["AcknowledgedDate"] != System.DBNull.Value)
                {
                    try
                    {
                         dtAckDate = System.Convert.ToDateTime(sqlReader["AcknowledgedDate"]);
                    }
                    catch
                    {
                        dtAckDate = dtNull;
                    }
                }
                else
                {
                    dtAckDate = dtNull;
                }

                if (sqlReader["BankReplyDate"] != System.DBNull.Value)
                {
                    try
                    {
                        dtReplyDate = System.Convert.ToDateTime(sqlReader["BankReplyDate"]);
                    }
                    catch
                    {
                        dtReplyDate = dtNull;
                    }
                }
                else
                {
                    dtReplyDate = dtNull;
                }
                if (sqlReader["BankLetterSendDate"] != System.DBNull.Value)
                {
                    try
                    {
                        dtLetterSendDate = System.Convert.ToDateTime(sqlReader["BankLetterSendDate"]);
                    }
                    catch
                    {
                        dtLetterSendDate = dtNull;
                    }
                }
                else
                {
                    dtLetterSendDate = dtNull;
                }
                // The RefID and Type columns are taken from the arguments, not from the row,
                // because every returned row already matched them in the WHERE clause.
                dtTable.Rows.Add(new object[] {
                                                    int.Parse(sqlReader["ID"].ToString()),
                                                    intRefID,
                                                    intAddrID,
                                                    strType,
                                                    sqlReader["Name"].ToString(),
                                                    strAddress.Trim(),
                                                    sqlReader["City1"].ToString(),
                                                    sqlReader["County1"].ToString(),
                                                    sqlReader["Phone1"].ToString(),
                                                    sqlReader["Mobile1"].ToString(),
                                                    sqlReader["Email1"].ToString(),
                                                    sqlReader["DisplayContactType"].ToString(),
                                                    sqlReader["Director"].ToString(),
                                                    sqlReader["Shareholder"].ToString(),
                                                    sqlReader["Chairman"].ToString(),
                                                    sqlReader["Secretary"].ToString(),
                                                    sqlReader["CPosition"].ToString(),
                                                    sqlReader["JobTitle"].ToString(),
                                                    sqlReader["FileAs"].ToString(),
                                                    sqlReader["TaxNumber"].ToString(), 
                                                    sqlReader["CompanyRegNo"].ToString(), 
                                                    sqlReader["VATNumber"].ToString(),
                                                    sqlReader["PAYEPRSI"].ToString(),                 
                                                    sqlReader["BRANCHNAME"].ToString(), 
                                                    sqlReader["SORTCODE"].ToString(), 
                                                    sqlReader["CONTACT1"].ToString(),
                                                    sqlReader["POSITION1"].ToString(), 
                                                    sqlReader["CONTACT2"].ToString(),
                                                    sqlReader["POSITION2"].ToString(), 
                                                    sqlReader["GENDER"].ToString(),
                                                    intNameID,
                                                    sqlReader["ACCOUNTNAME"].ToString(), 
                                                    sqlReader["ACCOUNTNO"].ToString(),
                                                    dtAckDate,
                                                    dtReplyDate,
                                                    dtLetterSendDate,
                                                    sqlReader["AccountNotes"].ToString().Trim(),
                                                    sqlReader["SendMail"].ToString().Trim(),
                                                    sqlReader["Sync_iPhone"].ToString().Trim(),
                                                    sqlReader["StatutoryContact"].ToString().Trim(),
                                                    sqlReader["FeedbackContact"].ToString().Trim()

                                            }
                                  );
            }
            sqlReader.Close();

            Cursor.Current = Cursors.Default;
            
            return dtTable;
        }

		/// <summary>
		/// Adds this object as a new CONTACT row and stores the generated key in ID. It returns
		/// false without touching the database when HasData finds the ID already saved for this
		/// Type, or when Validate rejects a blank Name; a database error also returns false.
		/// </summary>
		public bool InsertData()
		{
            // A freshly initialised object has ID 0, so in that case this check passes unless a
            // row with ID 0 and the same Type exists.
            if (HasData())
                return false;
            if (!Validate())
                return false;

			SqlDataReader sqlReader = null;
            Cursor.Current = Cursors.WaitCursor;

            // The INSERT and "SELECT @@IDENTITY" are sent as one batch on the same command, so the
            // reader below receives the new row's identity value.
            string strSQL = "INSERT INTO CONTACT (REFID, ADDRID1, ADDRID2, ADDRID3, NAMEID, ";
			strSQL = strSQL + "TYPE, CONTACTID, CONTACTTYPEID, CONTACTTYPE, DISPLAYCONTACTTYPE, FILEAS, PrivateContact, ";
            strSQL = strSQL + "Phone1, Phone2, Mobile1, Mobile2, Fax, Email1, Email2, Web, Other1, Other2, ";
            strSQL = strSQL + "CPOSITION,JobTitle, TAXNUMBER, DIRECTOR, SHAREHOLDER, CHAIRMAN, SECRETARY, ";
            strSQL = strSQL + "COMPANYREGNO, VATNUMBER, ";
            strSQL = strSQL + "PAYEPRSI, BRANCHNAME, SORTCODE, CONTACT1ID, CONTACT1, POSITION1, CONTACT2ID, CONTACT2, POSITION2, ACCOUNTNAME, ACCOUNTNO, SendMail,Sync_iPhone,StatutoryContact,FeedbackContact, ";
            strSQL = strSQL + "AcknowledgedDate, BankReplyDate,BankLetterSendDate, AccountNotes, ";
            strSQL = strSQL + "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,SkypeID) ";
			strSQL = strSQL + "VALUES (@REFID, @ADDRID1, @ADDRID2, @ADDRID3, @NAMEID, @TYPE, @CONTACTID, @CONTACTTYPEID, @CONTACTTYPE, @DISPLAYCONTACTTYPE, @FILEAS, @PrivateContact, ";
            strSQL = strSQL + "@Phone1, @Phone2, @Mobile1, @Mobile2, @Fax, @Email1, @Email2, @Web, @Other1, @Other2, ";
            strSQL = strSQL + "@CPOSITION, @JobTitle,@TAXNUMBER, @DIRECTOR, @SHAREHOLDER, @CHAIRMAN, @SECRETARY, ";
            strSQL = strSQL + "@COMPANYREGNO, @VATNUMBER, ";
			strSQL = strSQL + "@PAYEPRSI, @BRANCHNAME, @SORTCODE, @CONTACT1ID, @CONTACT1, @POSITION1, @CONTACT2ID, @CONTACT2, @POSITION2, @ACCOUNTNAME, @ACCOUNTNO, @SendMail,@Sync_iPhone,@StatutoryContact,@FeedbackContact, ";
            strSQL = strSQL + "@AcknowledgedDate, @BankReplyDate,@BankLetterSendDate, @AccountNotes, ";
			strSQL = strSQL + "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@SkypeID) ";
			strSQL = strSQL + "SELECT @@IDENTITY AS ID";

			SqlCommand sqlComm = null;
			SqlTransaction sqlTran = null;

			try
			{
				sqlComm = new SqlCommand(strSQL, this.Connection);

				// The connection is opened only if it is closed; the transaction is then started
				// on it.
				if (this.Connection.State == ConnectionState.Closed)
					if (this.Connection.State == ConnectionState.Closed)
					{
						this.Connection.Open();
					}
                
				// The transaction wraps the insert and the follow-up statements, so a SqlException
				// in any of them rolls back the insert too.
				sqlTran = this.Connection.BeginTransaction();
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ADDRID1", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ADDRID2", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ADDRID3", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@NAMEID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACTID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPEID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DISPLAYCONTACTTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@FILEAS", SqlDbType.VarChar));
				
				sqlComm.Parameters.Add(new SqlParameter("@PrivateContact", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Phone1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Phone2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Mobile1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Mobile2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Fax", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Email1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Email2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Web", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Other1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Other2", SqlDbType.VarChar));

				sqlComm.Parameters.Add(new SqlParameter("@CPOSITION", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@JobTitle", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TAXNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DIRECTOR", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SHAREHOLDER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CHAIRMAN", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SECRETARY", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@COMPANYREGNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@VATNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PAYEPRSI", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@BRANCHNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SORTCODE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT1ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@POSITION1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT2ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@POSITION2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SendMail", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Sync_iPhone", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@StatutoryContact", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@FeedbackContact", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@AcknowledgedDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@BankReplyDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@BankLetterSendDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@AccountNotes", SqlDbType.VarChar));
                
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@SkypeID", SqlDbType.VarChar));


                // Values come straight from the properties. Strings set to null by a caller would
                // bind a null .NET value rather than DBNull; InitializeData and FetchData both
                // leave them as strings.
                sqlComm.Parameters["@SkypeID"].Value = SkypeID;
				sqlComm.Parameters["@REFID"].Value = RefID;
				sqlComm.Parameters["@ADDRID1"].Value = AddrID1;
				sqlComm.Parameters["@ADDRID2"].Value = AddrID2;
				sqlComm.Parameters["@ADDRID3"].Value = AddrID3;
				sqlComm.Parameters["@NAMEID"].Value = NameID;
				sqlComm.Parameters["@TYPE"].Value = Type;
				sqlComm.Parameters["@CONTACTID"].Value = ContactID;
                sqlComm.Parameters["@CONTACTTYPEID"].Value = ContactTypeID;
                sqlComm.Parameters["@CONTACTTYPE"].Value = ContactType;
                //Get Display Name
                GetContactType();
				// GetContactType runs just before this binding, so the saved label reflects the
				// ContactType and role flags as they are at insert time.
				sqlComm.Parameters["@DISPLAYCONTACTTYPE"].Value = DisplayContactType;
				sqlComm.Parameters["@FILEAS"].Value = FileAs;
				// The bool is saved as "Yes" or "No", the same texts that FetchData and the
				// private filter in the list query test for.
				if (this.boolPrivateContact)
					sqlComm.Parameters["@PrivateContact"].Value = "Yes";
                else
                    sqlComm.Parameters["@PrivateContact"].Value = "No";


                             
                sqlComm.Parameters["@Phone1"].Value = Phone1;
                sqlComm.Parameters["@Phone2"].Value = Phone2;
                sqlComm.Parameters["@Mobile1"].Value = Mobile1;
                sqlComm.Parameters["@Mobile2"].Value = Mobile2;
                sqlComm.Parameters["@Fax"].Value = Fax;
                sqlComm.Parameters["@Email1"].Value = Email1;
                sqlComm.Parameters["@Email2"].Value = Email2;
                sqlComm.Parameters["@Web"].Value = Web;
                sqlComm.Parameters["@Other1"].Value = Other1;
                sqlComm.Parameters["@Other2"].Value = Other2;
				sqlComm.Parameters["@CPOSITION"].Value = Position;
				sqlComm.Parameters["@JobTitle"].Value = JobTitle;
				sqlComm.Parameters["@TAXNUMBER"].Value = TaxNumber;
				sqlComm.Parameters["@DIRECTOR"].Value = Director;
				sqlComm.Parameters["@SHAREHOLDER"].Value = Shareholder;
				sqlComm.Parameters["@CHAIRMAN"].Value = Chairman;
				sqlComm.Parameters["@SECRETARY"].Value = Secretary;
				sqlComm.Parameters["@COMPANYREGNO"].Value = CompanyRegNo;
				sqlComm.Parameters["@VATNUMBER"].Value = VATNumber;
				sqlComm.Parameters["@PAYEPRSI"].Value = PAYEPRSI;
				sqlComm.Parameters["@BRANCHNAME"].Value = BranchName;
				sqlComm.Parameters["@SORTCODE"].Value = SortCode;
				sqlComm.Parameters["@CONTACT1ID"].Value = Contact1ID;
				sqlComm.Parameters["@CONTACT1"].Value = Contact1;
				sqlComm.Parameters["@POSITION1"].Value = Position1;
				sqlComm.Parameters["@CONTACT2ID"].Value = Contact2ID;
				sqlComm.Parameters["@CONTACT2"].Value = Contact2;
				sqlComm.Parameters["@POSITION2"].Value = Position2;
				sqlComm.Parameters["@ACCOUNTNAME"].Value = AccountName;
				sqlComm.Parameters["@ACCOUNTNO"].Value = AccountNo;
				sqlComm.Parameters["@SendMail"].Value = SendMail;
                sqlComm.Parameters["@Sync_iPhone"].Value = SynciPhone;
                sqlComm.Parameters["@StatutoryContact"].Value = StatutoryContact;
                sqlComm.Parameters["@FeedbackContact"].Value = FeedbackContact;
                // IsBlankDate maps dtNull to DBNull, so a blank date is saved as a NULL column and
                // read back as dtNull.
                if (IsBlankDate(AcknowledgedDate))
                    sqlComm.Parameters["@AcknowledgedDate"].Value = System.DBNull.Value;
                else
                    sqlComm.Parameters["@AcknowledgedDate"].Value = AcknowledgedDate;
                if (IsBlankDate(BankReplyDate))
				    sqlComm.Parameters["@BankReplyDate"].Value = System.DBNull.Value;
                else
                    sqlComm.Parameters["@BankReplyDate"].Value = BankReplyDate;
                if (IsBlankDate(BankLetterSendDate))
                    sqlComm.Parameters["@BankLetterSendDate"].Value = System.DBNull.Value;
                else
                    sqlComm.Parameters["@BankLetterSendDate"].Value = BankLetterSendDate;
                sqlComm.Parameters["@AccountNotes"].Value = AccountNotes;
                
				// CreatedBy and LastChangedBy both take UserID, and CreatedOn and LastChangedOn
				// both take the local time at insert.
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

                // ExecuteReader is used rather than ExecuteNonQuery because the batch ends with a
                // SELECT that returns the new ID.
                sqlReader = sqlComm.ExecuteReader();

                if (sqlReader.Read())
                {
                    // Only set when the batch returned a row; otherwise ID keeps its previous
                    // value.
                    this.ID = System.Convert.ToInt32(sqlReader["ID"]);
                }

                // Parameters are cleared before the command text is replaced, so the reused
                // command carries none of them into its next statement.
                sqlComm.Parameters.Clear();
				sqlReader.Close();

                // Get 1st Contact ID for Client
                bool boolClient1IDExists = false;
                strSQL = "Select Contact1ID from Client where ID = " + RefID.ToString() + " ";
                sqlComm.CommandText = strSQL;
                sqlReader = sqlComm.ExecuteReader();
                int intContactID = 0;
                while (sqlReader.Read())
                {
                    if (sqlReader["Contact1ID"] != System.DBNull.Value)
                    {
                        if (System.Convert.ToInt32(sqlReader["Contact1ID"].ToString()) > 0)
                        {
                            boolClient1IDExists = true;
                            intContactID = System.Convert.ToInt32(sqlReader["Contact1ID"].ToString());
                        }
                    }
                }
                sqlReader.Close();

                boolClient1IDExists = false;
				// Committing here makes the insert permanent; everything up to this point can
				// still be rolled back.
				sqlTran.Commit();
			}
			catch (SqlException pdoOracExc)
			{
				// Stores the full exception text, rolls the insert back and returns false; the
				// finally block still disposes the command and restores the cursor.
				ErrorMsg = pdoOracExc.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				return false;
			}
            finally
            {
                // The finally block runs on both the success path and the failure path.
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }

            // True means the row was inserted and ID now holds its key.
            return true;
		}
        /// <summary>
        /// Saves the fields over the CONTACT row matching both ID and RefID, then copies Name and
        /// Position into the owning Client row's Contact1 or Contact2 slot. Both steps share one
        /// transaction, so a failure in either leaves both unchanged and returns false with the
        /// exception text in ErrorMsg.
        /// </summary>
        public bool UpdateData()
        {
            if (!Validate())
                return true;

            Cursor.Current = Cursors.WaitCursor;

            // The WHERE clause needs both ID and RefID to match, so if RefID differs from the
            // stored REFID no row is changed, and the Client steps below still run and commit.
            string strSQL = "UPDATE CONTACT SET TYPE = @TYPE, ADDRID1 = @ADDRID1, ADDRID2 = @ADDRID2, ADDRID3 = @ADDRID3, NAMEID = @NAMEID, DISPLAYCONTACTTYPE = @DISPLAYCONTACTTYPE, FILEAS=@FILEAS, PrivateContact = @PrivateContact, ";
			strSQL = strSQL + "Phone1 = @Phone1, Phone2 = @Phone2, Mobile1 = @Mobile1, Mobile2 = @Mobile2, Fax = @Fax, ";
            strSQL = strSQL + "Email1 = @Email1, Email2 = @Email2, Web = @Web, Other1 = @Other1, Other2 = @Other2, ";
			strSQL = strSQL + "CONTACTID = @CONTACTID, CONTACTTYPEID = @CONTACTTYPEID, CONTACTTYPE = @CONTACTTYPE, ";
            strSQL = strSQL + "CPOSITION = @CPOSITION,JobTitle=@JobTitle, TAXNUMBER=@TAXNUMBER, DIRECTOR=@DIRECTOR, SHAREHOLDER=@SHAREHOLDER, CHAIRMAN=@CHAIRMAN, SECRETARY=@SECRETARY, ";
            strSQL = strSQL + "COMPANYREGNO=@COMPANYREGNO, VATNUMBER=@VATNUMBER, PAYEPRSI=@PAYEPRSI,";
			strSQL = strSQL + "BRANCHNAME=@BRANCHNAME, SORTCODE=@SORTCODE, ACCOUNTNAME=@ACCOUNTNAME, ACCOUNTNO=@ACCOUNTNO, SendMail = @SendMail,Sync_iPhone=@Sync_iPhone,StatutoryContact=@StatutoryContact,FeedbackContact=@FeedbackContact, ";
            strSQL = strSQL + "AcknowledgedDate=@AcknowledgedDate, BankReplyDate=@BankReplyDate,BankLetterSendDate=@BankLetterSendDate, AccountNotes=@AccountNotes, ";
			strSQL = strSQL + "CONTACT1ID = @CONTACT1ID, CONTACT1 = @CONTACT1, POSITION1 = @POSITION1, CONTACT2ID = @CONTACT2ID, CONTACT2 = @CONTACT2, POSITION2 = @POSITION2,";
            strSQL = strSQL + "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,SkypeID = @SkypeID ";
            strSQL = strSQL + "WHERE ID = @ID AND REFID = @REFID";

            SqlCommand sqlComm = null;
            SqlTransaction sqlTran = null;

            try
            {
                sqlComm = new SqlCommand(strSQL, this.Connection);

                // Any open connection is closed and reopened before the transaction begins.
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }

                this.Connection.Open();

                // From here on the command runs inside sqlTran. The later Client reads and updates
                // reuse the same command, so they run in this transaction too.
                sqlTran = this.Connection.BeginTransaction();
                sqlComm.Transaction = sqlTran;

                sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@ADDRID1", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@ADDRID2", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@ADDRID3", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NAMEID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DISPLAYCONTACTTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@FILEAS", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PrivateContact", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Phone1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Phone2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Mobile1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Mobile2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Fax", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Email1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Email2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Web", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Other1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Other2", SqlDbType.VarChar));
				
                sqlComm.Parameters.Add(new SqlParameter("@CONTACTID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPEID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPE", SqlDbType.VarChar));

				sqlComm.Parameters.Add(new SqlParameter("@CPOSITION", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@JobTitle", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TAXNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DIRECTOR", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SHAREHOLDER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CHAIRMAN", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SECRETARY", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@COMPANYREGNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@VATNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PAYEPRSI", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@BRANCHNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SORTCODE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT1ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@POSITION1", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT2ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACT2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@POSITION2", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNO", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SendMail", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Sync_iPhone", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@StatutoryContact", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@FeedbackContact", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@AcknowledgedDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@BankReplyDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@BankLetterSendDate", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@AccountNotes", SqlDbType.VarChar));

				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@SkypeID", SqlDbType.VarChar));

                sqlComm.Parameters["@SkypeID"].Value = SkypeID;

               
                sqlComm.Parameters["@REFID"].Value = RefID;
                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters["@ADDRID1"].Value = AddrID1;
                sqlComm.Parameters["@ADDRID2"].Value = AddrID2;
                sqlComm.Parameters["@ADDRID3"].Value = AddrID3;
                sqlComm.Parameters["@NAMEID"].Value = NameID;
                sqlComm.Parameters["@TYPE"].Value = Type;
                // Rebuilds DisplayContactType from the current ContactType and flags just before
                // it is bound, as InsertData does.
                GetContactType();
				sqlComm.Parameters["@DISPLAYCONTACTTYPE"].Value = DisplayContactType;
				sqlComm.Parameters["@FILEAS"].Value = FileAs;
				if (this.boolPrivateContact)
					sqlComm.Parameters["@PrivateContact"].Value = "Yes";
                else
                    sqlComm.Parameters["@PrivateContact"].Value = "No";


                sqlComm.Parameters["@Phone1"].Value = Phone1;
                sqlComm.Parameters["@Phone2"].Value = Phone2;
                sqlComm.Parameters["@Mobile1"].Value = Mobile1;
                sqlComm.Parameters["@Mobile2"].Value = Mobile2;
                sqlComm.Parameters["@Fax"].Value = Fax;
                sqlComm.Parameters["@Email1"].Value = Email1;
                sqlComm.Parameters["@Email2"].Value = Email2;
                sqlComm.Parameters["@Web"].Value = Web;
                sqlComm.Parameters["@Other1"].Value = Other1;
                sqlComm.Parameters["@Other2"].Value = Other2;
				sqlComm.Parameters["@CONTACTID"].Value = ContactID;
                sqlComm.Parameters["@CONTACTTYPEID"].Value = ContactTypeID;
                sqlComm.Parameters["@CONTACTTYPE"].Value = ContactType;

                sqlComm.Parameters["@CPOSITION"].Value = Position;
				sqlComm.Parameters["@JobTitle"].Value = JobTitle;
				sqlComm.Parameters["@TAXNUMBER"].Value = TaxNumber;
				sqlComm.Parameters["@DIRECTOR"].Value = Director;
				sqlComm.Parameters["@SHAREHOLDER"].Value = Shareholder;
				sqlComm.Parameters["@CHAIRMAN"].Value = Chairman;
				sqlComm.Parameters["@SECRETARY"].Value = Secretary;
				sqlComm.Parameters["@COMPANYREGNO"].Value = CompanyRegNo;
				sqlComm.Parameters["@VATNUMBER"].Value = VATNumber;
				sqlComm.Parameters["@PAYEPRSI"].Value = PAYEPRSI;
				sqlComm.Parameters["@BRANCHNAME"].Value = BranchName;
				sqlComm.Parameters["@SORTCODE"].Value = SortCode;
				sqlComm.Parameters["@CONTACT1ID"].Value = Contact1ID;
				sqlComm.Parameters["@CONTACT1"].Value = Contact1;
				sqlComm.Parameters["@POSITION1"].Value = Position1;
				sqlComm.Parameters["@CONTACT2ID"].Value = Contact2ID;
				sqlComm.Parameters["@CONTACT2"].Value = Contact2;
				sqlComm.Parameters["@POSITION2"].Value = Position2;
				sqlComm.Parameters["@ACCOUNTNAME"].Value = AccountName;
				sqlComm.Parameters["@ACCOUNTNO"].Value = AccountNo;
				sqlComm.Parameters["@SendMail"].Value = SendMail;
                sqlComm.Parameters["@Sync_iPhone"].Value = SynciPhone;
                sqlComm.Parameters["@StatutoryContact"].Value = StatutoryContact;
                sqlComm.Parameters["@FeedbackContact"].Value = FeedbackContact;
                if (IsBlankDate(AcknowledgedDate))
                    sqlComm.Parameters["@AcknowledgedDate"].Value = System.DBNull.Value;
                else
                  sqlComm.Parameters["@AcknowledgedDate"].Value = AcknowledgedDate;
                if (IsBlankDate(BankReplyDate))
                    sqlComm.Parameters["@BankReplyDate"].Value = System.DBNull.Value;
                else
                    sqlComm.Parameters["@BankReplyDate"].Value = BankReplyDate;
                if (IsBlankDate(BankLetterSendDate))
                    sqlComm.Parameters["@BankLetterSendDate"].Value = System.DBNull.Value;
                else
                    sqlComm.Parameters["@BankLetterSendDate"].Value = BankLetterSendDate;
                sqlComm.Parameters["@AccountNotes"].Value = AccountNotes;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                // The CONTACT update runs first; the Client reads that follow see it because they
                // share its transaction.
                sqlComm.ExecuteNonQuery();

				// Get 1st Contact ID for Client
				bool boolClient1IDExists = false;
                bool boolContactChanged = false;
				// RefID is an int, so concatenating it only inserts digits. The Client row read
				// here is the one whose ID equals RefID.
				strSQL = "Select Contact1ID from Client where ID = " + RefID.ToString() + " ";
				sqlComm.CommandText = strSQL;
				SqlDataReader sqlReader = null;
				sqlReader = sqlComm.ExecuteReader();
				int intContactID = 0;
				while (sqlReader.Read())
				{
					if (sqlReader["Contact1ID"] != System.DBNull.Value)
					{
						if (System.Convert.ToInt32(sqlReader["Contact1ID"].ToString()) > 0)
						{
							boolClient1IDExists = true;
							intContactID = System.Convert.ToInt32(sqlReader["Contact1ID"].ToString());
						}
					}
				}
				sqlReader.Close();

				// When the Client already has a positive Contact1ID, only that slot is considered:
				// if it is this contact, its Contact1 and Position1 are refreshed; if it is
				// another contact, Contact1 is left alone. In both cases the Contact2 step can
				// still run below.
				if (boolClient1IDExists)
				{
					if (intContactID == ID)
					{
						// Contact1 gets this object's Name and Position1 gets its Position, so the
						// Client row shows the current text.
						strSQL = "Update Client Set Contact1ID=" + ID.ToString() + ",Contact1=@Contact1, Position1 =@Position1 Where ID=" + RefID.ToString() + " ";
						sqlComm.CommandText = strSQL;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@Contact1", SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@Position1", SqlDbType.VarChar));
						sqlComm.Parameters["@Contact1"].Value = strName;
						sqlComm.Parameters["@Position1"].Value = strPosition;
						sqlComm.ExecuteNonQuery();
						sqlComm.Parameters.Clear();
                        boolContactChanged = true;
					}
				}
				else
				{
					// In this branch no positive Contact1ID was found, so intContactID is still 0
					// and the test always holds.
					if (intContactID <= 0)
					{
						int intTemp = 0;
						strSQL = "Select Contact2ID from Client where ID = " + RefID.ToString() + " ";
						sqlComm.CommandText = strSQL;
						sqlReader = sqlComm.ExecuteReader();
						while (sqlReader.Read())
						{
							// A null Contact2ID is skipped, so intTemp stays 0 for it.
							if (sqlReader["Contact2ID"] != System.DBNull.Value && System.Convert.ToInt32(sqlReader["Contact2ID"].ToString()) > 0)
							{
								intTemp = System.Convert.ToInt32(sqlReader["Contact2ID"].ToString());
							}
						}
						sqlReader.Close();
						// This contact becomes the Client's Contact1 unless it already sits in
						// Contact2. Example: Client 7 has no Contact1ID and Contact2ID 15;
						// updating contact 15 skips this step, and the Contact2 step below
						// refreshes slot 2 instead.
						if (ID != intTemp)
						{
							strSQL = "Update Client Set Contact1ID=" + ID.ToString() + ",Contact1=@Contact1, Position1 =@Position1 Where ID=" + RefID.ToString() + " ";
							sqlComm.CommandText = strSQL;
							sqlComm.Parameters.Clear();
							sqlComm.Parameters.Add(new SqlParameter("@Contact1", SqlDbType.VarChar));
							sqlComm.Parameters.Add(new SqlParameter("@Position1", SqlDbType.VarChar));
							sqlComm.Parameters["@Contact1"].Value = strName;
							sqlComm.Parameters["@Position1"].Value = strPosition;
							sqlComm.ExecuteNonQuery();
							sqlComm.Parameters.Clear();
                            boolContactChanged = true;
						}
					}
				}

                boolClient1IDExists = false;

                // Reached whenever neither Contact1 step wrote anything, either because Contact1
                // belongs to another contact or because this contact is already Contact2.
                if (!boolContactChanged)
                {
                    //Get 2nd Contact ID for Client
                    strSQL = "Select Contact2ID from Client where ID = " + RefID.ToString() + " ";
                    sqlComm.CommandText = strSQL;
                    sqlReader = sqlComm.ExecuteReader();
                    intContactID = 0;
                    while (sqlReader.Read())
                    {
                        if (sqlReader["Contact2ID"] != System.DBNull.Value && System.Convert.ToInt32(sqlReader["Contact2ID"].ToString()) > 0)
                        {
                            boolClient1IDExists = true;
                            intContactID = System.Convert.ToInt32(sqlReader["Contact2ID"].ToString());
                        }
                    }
                    sqlReader.Close();

				    // A positive Contact2ID is refreshed only when it is this contact; one
				    // belonging to another contact is left alone, so with both slots taken by
				    // others nothing changes.
				    if (boolClient1IDExists)
				    {
					    if (intContactID == ID)
					    {
						    strSQL = "Update Client Set Contact2ID=" + ID.ToString() + ",Contact2=@Contact2, Position2 =@Position2 Where ID=" + RefID.ToString() + " ";
						    sqlComm.CommandText = strSQL;
						    sqlComm.Parameters.Clear();
						    sqlComm.Parameters.Add(new SqlParameter("@Contact2", SqlDbType.VarChar));
						    sqlComm.Parameters.Add(new SqlParameter("@Position2", SqlDbType.VarChar));
						    sqlComm.Parameters["@Contact2"].Value = strName;
						    sqlComm.Parameters["@Position2"].Value = strPosition;
						    sqlComm.ExecuteNonQuery();
						    sqlComm.Parameters.Clear();

					    }
				    }
				    else
				    {
					    // With no positive Contact2ID, this contact takes slot 2. Example: Client
					    // 7 has Contact1ID 12 and a null Contact2ID; updating contact 15 leaves
					    // Contact1 as it is and sets Contact2ID to 15.
					    if (intContactID <= 0)
					    {
							strSQL = "Update Client Set Contact2ID=" + ID.ToString() + ",Contact2=@Contact2, Position2 =@Position2 Where ID=" + RefID.ToString() + " ";
							sqlComm.CommandText = strSQL;
							sqlComm.Parameters.Clear();
							sqlComm.Parameters.Add(new SqlParameter("@Contact2", SqlDbType.VarChar));
							sqlComm.Parameters.Add(new SqlParameter("@Position2", SqlDbType.VarChar));
							sqlComm.Parameters["@Contact2"].Value = strName;
							sqlComm.Parameters["@Position2"].Value = strPosition;
							sqlComm.ExecuteNonQuery();
							sqlComm.Parameters.Clear();
					    }
				    }
                }

                boolClient1IDExists = false;
                // Commits the CONTACT update and any Client update together.
                sqlTran.Commit();
            }
            catch (SqlException SQLexc)
            {
                // Rolls back the contact update and any Client update, then returns false.
                ErrorMsg = SQLexc.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                return false;
            }
            finally
            {
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
            }

            return true;
        }
        /// <summary>
        /// Copies SynciPhone to every CONTACT row that shares this object's Type and RefID, so all
        /// contacts of one client receive the same Sync_iPhone value. For any Type other than
        /// "Client" it does nothing and returns true.
        /// </summary>
        public bool UpdateContactSynchroniseiPhone()
        {
            if (Type != "Client")
                return true;

            Cursor.Current = Cursors.WaitCursor;

            // The WHERE clause has no ID filter, so this object's own row is only one of the rows
            // changed.
            string strSQL = "UPDATE CONTACT SET Sync_iPhone = @Sync_iPhone,";
           
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
			strSQL = strSQL + "WHERE TYPE = @TYPE AND REFID = @REFID ";
          
            SqlCommand sqlComm = null;
            SqlTransaction sqlTran = null;

            try
            {
                sqlComm = new SqlCommand(strSQL, this.Connection);

                // Only a closed connection is opened; an open one is used as it stands.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    if (this.Connection.State == ConnectionState.Closed)
                    {
                        this.Connection.Open();
                    }
                }

                sqlTran = this.Connection.BeginTransaction();
                sqlComm.Transaction = sqlTran;

                sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TYPE", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@Sync_iPhone", SqlDbType.VarChar));
               
                sqlComm.Parameters["@REFID"].Value = RefID;
                sqlComm.Parameters["@TYPE"].Value = Type;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                sqlComm.Parameters["@Sync_iPhone"].Value = SynciPhone;
               
                sqlComm.ExecuteNonQuery();
              
                // The commit and the disposal happen inside the try block, so on a SqlException
                // the catch path rolls back and disposes the command instead.
                sqlTran.Commit();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException SQLexc)
            {
                // Rolls back, stores the full exception text and returns false.
                ErrorMsg = SQLexc.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
             }
        }

        /// <summary>
        /// Deletes the contact with this.ID and, where no other record uses them, its Name row and
        /// address rows. Returns false with a message when ID is 0.
        /// </summary>
        public bool DeleteData()
        {
            // 0 is the value InitializeData leaves, meaning no saved row is loaded, so there is
            // nothing to delete.
            if (this.ID == 0)
            {
                ErrorMsg = "Contact ID is Missing";
                return false;
            }
            //Check if this Contact is Deleteable
           FetchData();

            // FetchData has just reloaded AddrID1 to AddrID3 and NameID from the stored row, so
            // these checks use saved values rather than unsaved edits. A refused check leaves its
            // message in ErrorMsg even when the contact row itself is then deleted.
            bool boolDelAddr1Deleteable = IsAddressDeletable("Contact", AddrID1);
            bool boolDelAddr2Deleteable = IsAddressDeletable("Contact", AddrID2);
            bool boolDelAddr3Deleteable = IsAddressDeletable("Contact", AddrID3);
            bool boolDelNameDeletable = IsNameDeletable("Contact", NameID);
            // The contact row is always deleted. The four flags decide only whether the linked
            // name and addresses go with it, and the result of DeleteContact is passed back.
            return DeleteContact(boolDelNameDeletable, boolDelAddr1Deleteable, boolDelAddr2Deleteable, boolDelAddr3Deleteable);
        }
    /// <summary>
    /// Deletes the CONTACT row, then, in the same transaction, the Name row and each address row
    /// whose flag is true. Any exception rolls back every delete made so far, stores the text in
    /// ErrorMsg and returns false.
    /// </summary>
    private bool DeleteContact(bool DelNameID, bool DelAddrID1, bool DelAddrID2, bool DelAddrID3)
    {
        try
        {
 		    // Works through sqlConn, which is the same object as Connection. The connection is
 		    // reopened fresh, since the counting helpers called before this leave it closed.
 		    if (sqlConn.State == ConnectionState.Open)
				    sqlConn.Close();
			    sqlConn.Open();

                sqlTran = sqlConn.BeginTransaction();
			    sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
			    sqlComm.Connection = sqlConn;

			    // The contact row is deleted first and on every call; the flags decide only the
			    // linked rows.
			    sqlComm.CommandText = "DELETE FROM CONTACT WHERE ID = @ID";
			    AddIntParameter(sqlComm, "@ID", this.ID);
                sqlComm.ExecuteNonQuery();
                // Parameters are cleared after each statement so the name "@ID" can be added again
                // for the next delete.
                sqlComm.Parameters.Clear();

                if (DelNameID == true)
                {
				    sqlComm.CommandText = "DELETE FROM Name WHERE ID = @ID";
				    AddIntParameter(sqlComm, "@ID", this.NameID);
				    sqlComm.ExecuteNonQuery();
				    sqlComm.Parameters.Clear();
			    }
				if (DelAddrID1 == true)
			    {
				    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
				    // Each address delete uses its own slot's id; a slot whose flag is false keeps
				    // its Address row.
				    AddIntParameter(sqlComm, "@ID", this.AddrID1);
				    sqlComm.ExecuteNonQuery();
				    sqlComm.Parameters.Clear();
			    }
				if (DelAddrID2 == true)
			    {
				    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
				    AddIntParameter(sqlComm, "@ID", this.AddrID2);
				    sqlComm.ExecuteNonQuery();
				    sqlComm.Parameters.Clear();
			    }
				if (DelAddrID3 == true)
			    {
				    sqlComm.CommandText = "DELETE FROM Address WHERE ID = @ID";
				    AddIntParameter(sqlComm, "@ID", this.AddrID3);
				    sqlComm.ExecuteNonQuery();
				    sqlComm.Parameters.Clear();
			    }

                // Commits all deletes together.
                sqlTran.Commit();
                sqlComm.Dispose();
			    return true;
		    }
		    catch (Exception exc)
		    {
			    // Unlike most methods in this class, this catch takes any Exception, not just
			    // SqlException.
			    strErrMsg = exc.ToString();
			    sqlTran.Rollback();
			    sqlComm.Dispose();
                return false;
		    }
        }
		/// <summary>
		/// Deletes the CONTACT row matching the given id and type without the deletability checks
		/// or a transaction, so the linked name and address rows are kept. It closes the connection
		/// on both the success and failure paths.
		/// </summary>
		public bool DeleteData(int intid, string strType)
		{
            Cursor.Current = Cursors.WaitCursor;

			string strSQL = "DELETE FROM CONTACT WHERE ID = @ID AND TYPE = @type";

			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

			try
			{
				// Only a closed connection is opened here, but the method closes it at the end
				// either way.
				if (this.Connection.State == ConnectionState.Closed)
				if (this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}

				SqlDataReader sqlReader = null;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Type", SqlDbType.Char));

				sqlComm.Parameters["@ID"].Value = intid;
				sqlComm.Parameters["@Type"].Value = strType;

				// The DELETE is run through ExecuteReader; the reader returns no rows and is
				// closed at once.
				sqlReader = sqlComm.ExecuteReader();
	
				sqlReader.Close();

                Cursor.Current = Cursors.Default;

                this.Connection.Close();
                sqlComm.Dispose();

				return true;
			}
			catch (SqlException SQLexc)
			{
                Cursor.Current = Cursors.Default;
				ErrorMsg = SQLexc.Message.ToString();
				this.Connection.Close();
				sqlComm.Dispose();
                return false;
			}
		}
		/// <summary>
		/// Returns the stored AddrID1 of the CONTACT row with this.ID without changing any field.
		/// It returns 0 when no row matches and -1 on a SqlException.
		/// </summary>
		public int GetAddrID()
		{
			int retval = 0;

			string strSQL = "SELECT AddrID1 FROM CONTACT WHERE ID = @ID";

			SqlCommand sqlComm = null;

			try
			{
				sqlComm = new SqlCommand(strSQL, this.Connection);

				if (this.Connection.State == ConnectionState.Open)
				{
					this.Connection.Close();
				}

				this.Connection.Open();

				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;

				SqlDataReader sqlReader = sqlComm.ExecuteReader();

				if (sqlReader != null)
				{
					// With no matching row, Read returns false and the value stays 0.
					if (sqlReader.Read())
						retval = System.Convert.ToInt32(sqlReader["AddrID1"].ToString());
					sqlReader.Close();
				}
			}
			catch (SqlException SQLexc)
			{
				ErrorMsg = SQLexc.Message.ToString();
				retval = -1;
			}
			finally
			{
				// The finally block disposes the command on every path; the connection is left
				// open.
				sqlComm.Dispose();
			}

			return retval;
		}
		/// <summary>
		/// Builds the label saved in DISPLAYCONTACTTYPE. Contact types other than "Director",
		/// "Company Secretary" and "Shareholder" are used unchanged. For those three, the other
		/// roles flagged "Yes" are appended. Example: a Shareholder with Director "Yes", Secretary
		/// "No" and Chairman "Yes" becomes "Shareholder, Director, Chairman".
		/// </summary>
		private void GetContactType()
		{
            string strTemp = null;
			// Starting from ContactType means the appended roles always follow the main type, and
			// a type outside the three keeps exactly its own text, for example "Partner".
			DisplayContactType = ContactType;
			if (ContactType == "Director" || ContactType == "Company Secretary" || ContactType == "Shareholder")
			{
				// The role that equals ContactType is never appended again, so a Director is not
				// shown as "Director, Director".
				if (ContactType == "Director")
				{
                    if (Shareholder == "Yes")
                        DisplayContactType = DisplayContactType + ", Shareholder";
                    if (Secretary == "Yes")
                        DisplayContactType = DisplayContactType + ", Company Secretary";
                    if (Chairman == "Yes")
                        DisplayContactType = DisplayContactType + ", Chairman";
				}
                if (ContactType == "Company Secretary")
				{
                    if (Director == "Yes")
                        DisplayContactType = DisplayContactType + ", Director";
                    if (Shareholder == "Yes")
                        DisplayContactType = DisplayContactType + ", Shareholder";
                    if (Chairman == "Yes")
					    DisplayContactType = DisplayContactType + ", Chairman";
				}
                if (ContactType == "Shareholder")
                {
                    if (Director == "Yes")
                        DisplayContactType = DisplayContactType + ", Director";
                    if (Secretary == "Yes")
					    DisplayContactType = DisplayContactType + ", Company Secretary";
                    if (Chairman == "Yes")
                        DisplayContactType = DisplayContactType + ", Chairman";
				}
                strTemp = DisplayContactType.Trim();
                if (strTemp != null || strTemp != "")
                {
                    if (strTemp.Substring(strTemp.Length - 1, 1) == ",")
                    {
                        DisplayContactType = strTemp.Substring(0, DisplayContactType.Length - 1) ;
                    }
                }
			}
		}
		/// <summary>
		/// Resets every data field to an empty or default value and clears ErrorMsg. Connection is
		/// not touched, so the instance stays bound to the same database.
		/// </summary>
		public void InitializeData()
		{
			ContactTypeID = 0;
			ContactID = 0;
			Type = "";
			ContactType = "";
			Name = "";
            NameID = 0;
            TitleID = 0;
            strTitle ="";
            strFirstName ="";
            strMiddleName = "";
            strLastName = "";
            SuffixID = 0;
            strSuffix = "";
            strGender = "";
            strFormalSalutation =  "";
            strInformalSalutation = "";
			FileAs ="";
			boolPrivateContact = false;
			TaxNumber ="";
			// Director and Shareholder start as "No" while Chairman and Secretary start as "N";
			// GetContactType treats all of these as not set, because it looks only for "Yes".
			Director ="No";
			Shareholder ="No"; 
			Chairman ="N";
			Secretary ="N";
			CompanyRegNo ="";
			VATNumber ="";
			PAYEPRSI ="";
			BranchName ="";
			SortCode ="";
			AccountName ="";
			AccountNo ="";
			SendMail = "No";
            SynciPhone = "No";
            StatutoryContact = "No";
            FeedbackContact = "No";

            // All three dates start as dtNull, so a new contact with no dates set saves NULL for
            // each.
            AcknowledgedDate = dtNull;
            BankReplyDate = dtNull;
            BankLetterSendDate = dtNull;
            AccountNotes = "";

			ErrorMsg = "";

			intRefID = 0;
			// ID 0 marks an unsaved contact: DeleteData refuses it, and HasData usually finds no
			// row for it, so InsertData can proceed.
			intID = 0;
			intAddrID1 = 0;
			intAddrID2 = 0;
			intAddrID3 = 0;

			strPhone1 = "";
			strPhone2 = "";
			strMobile1 = "";
			strMobile2 = "";
			strFax = "";
			strEmail1 = "";
			strEmail2 = "";
			strWeb = "";
			strOther1 = "";
			strOther2 = "";
			strSkypeID = "";
			strDisplayContactType = "";
			strPosition = "";
			strJobTitle = "";
			intContact1ID = 0;		
			strContact1 =  "";
			strPosition1 = "";
			intContact2ID = 0;		
			strContact2 = "";;
			strPosition2 = "";
			strAddress = "";
			strTown = "";
			strCounty = "";
            strPhone = "";
            strMobile = "";
			// UserID goes back to 0 here, so callers need to set it again before saving, or 0 is
			// written to the audit columns.
			intUserID = 0;
   		}
		/// <summary>
		/// The only rule enforced before a save is that Name holds more than whitespace. Name must
		/// not be null, since Trim is called on it.
		/// </summary>
		private bool Validate()
		{
			if (this.Name.Trim() == "")
			{
				return false;
			}
			
			return true;
		}
        /// <summary>
        /// Reports whether a CONTACT row with this.ID exists, ignoring Type, unlike HasData. A
        /// SqlException returns false with ErrorMsg set.
        /// </summary>
        public bool IsDuplicate()
        {
            int recCount = 0;

            string strSQL = "SELECT COUNT(ID) AS RECCOUNT FROM CONTACT WHERE ID = @ID";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                if (this.Connection.State == ConnectionState.Open)
                    this.Connection.Close();
                this.Connection.Open();

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

                sqlComm.Parameters["@ID"].Value = ID;
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                    recCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());

                sqlReader.Close();

                sqlComm.Dispose();

                // Any count of one or more means the ID is taken.
                if (recCount > 0)
                    return true;

                return false;
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// For a Client contact, copies the company, role and bank details held in this object to
        /// every contact of the same client whose CONTACTTYPE is in the fixed list below. For other
        /// Types it returns true without doing anything.
        /// </summary>
        public bool UpdateContactType()
        {
            if (Type != "Client")
                return true;

            Cursor.Current = Cursors.WaitCursor;

            string strSQL = "UPDATE CONTACT SET CONTACTTYPE = @CONTACTTYPE, CONTACTTYPEID = @CONTACTTYPEID, DISPLAYCONTACTTYPE = @DISPLAYCONTACTTYPE, ";
            strSQL = strSQL + "TAXNUMBER=@TAXNUMBER, DIRECTOR=@DIRECTOR, SHAREHOLDER = @SHAREHOLDER, CHAIRMAN = @CHAIRMAN, SECRETARY = @SECRETARY, ";
            strSQL = strSQL + "COMPANYREGNO = @COMPANYREGNO, VATNUMBER = @VATNUMBER, PAYEPRSI = @PAYEPRSI, ";
            strSQL = strSQL + "BRANCHNAME = @BRANCHNAME, SORTCODE = @SORTCODE, ACCOUNTNAME = @ACCOUNTNAME, ACCOUNTNO = @ACCOUNTNO,";
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
			strSQL = strSQL + "WHERE TYPE = @TYPE AND REFID = @REFID ";
			// Only rows of these six contact types are changed; other contacts of the same client
			// keep their own values.
			strSQL = strSQL + "AND (CONTACTTYPE in ('Director','Shareholder','Partner','Company Secretary','Registered Office','Trustee')) ";

            SqlCommand sqlComm = null;
            SqlTransaction sqlTran = null;

            try
            {
                sqlComm = new SqlCommand(strSQL, this.Connection);

				// Opens the connection only if it is closed, then runs the update in its own
				// transaction.
				if (this.Connection.State == ConnectionState.Closed)
				{
					if (this.Connection.State == ConnectionState.Closed)
					{
						this.Connection.Open();
					}
				}

                sqlTran = this.Connection.BeginTransaction();
                sqlComm.Transaction = sqlTran;

                sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CONTACTTYPEID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@DISPLAYCONTACTTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TAXNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@DIRECTOR", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SHAREHOLDER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CHAIRMAN", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SECRETARY", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@COMPANYREGNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@VATNUMBER", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@PAYEPRSI", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@BRANCHNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SORTCODE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNAME", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@ACCOUNTNO", SqlDbType.VarChar));
				sqlComm.Parameters["@REFID"].Value = RefID;
                sqlComm.Parameters["@TYPE"].Value = Type;
				sqlComm.Parameters["@CONTACTTYPE"].Value = ContactType;
				sqlComm.Parameters["@CONTACTTYPEID"].Value = ContactTypeID;
				sqlComm.Parameters["@DISPLAYCONTACTTYPE"].Value = DisplayContactType;
				sqlComm.Parameters["@TAXNUMBER"].Value = TaxNumber;
				sqlComm.Parameters["@DIRECTOR"].Value = Director;
				sqlComm.Parameters["@SHAREHOLDER"].Value = Shareholder;
                sqlComm.Parameters["@CHAIRMAN"].Value = Chairman;
				sqlComm.Parameters["@SECRETARY"].Value = Secretary;
				sqlComm.Parameters["@COMPANYREGNO"].Value = CompanyRegNo;
				sqlComm.Parameters["@VATNUMBER"].Value = VATNumber;
				sqlComm.Parameters["@PAYEPRSI"].Value = PAYEPRSI;
				sqlComm.Parameters["@BRANCHNAME"].Value = BranchName;
				sqlComm.Parameters["@SORTCODE"].Value = SortCode;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
                sqlComm.Parameters["@ACCOUNTNAME"].Value = AccountName;
                sqlComm.Parameters["@ACCOUNTNO"].Value = AccountNo;
                // One statement can change several rows, one for each matching contact of the
                // client.
                sqlComm.ExecuteNonQuery();

                sqlTran.Commit();
                sqlComm.Dispose();
                sqlTran.Dispose();
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (SqlException SQLexc)
            {
                // Rolls back, stores the full exception text, restores the cursor and returns
                // false.
                ErrorMsg = SQLexc.ToString();
                sqlTran.Rollback();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
        /// <summary>
        /// Reports whether the same owner already has a contact of the same type using the same
        /// Name row. Passing a positive intContactID excludes that row, so editing an existing
        /// contact does not count the contact itself. A SqlException returns false.
        /// </summary>
        public bool IsDuplicateContactName(string strRefType, int intRefTypeID, string strContType, int intContNameID, int intContactID)
        {
            int recCount = 0;

            string strSQL = "SELECT COUNT(*) AS RECCNT FROM CONTACT WHERE TYPE = @REFTYPE AND REFID = @REFID AND CONTACTTYPE = @CONTTYPE AND NAMEID = @NAMEID ";
            // Example: contact 30 is being edited, and the owner has one other row with the same
            // type and name. Excluding ID 30 still finds that row and returns true; with no other
            // row the count is 0 and the result is false.
            if (intContactID > 0)
                strSQL = strSQL + "AND ID <> @ID";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                if (this.Connection.State == ConnectionState.Open)
                    this.Connection.Close();
                this.Connection.Open();

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@REFTYPE", SqlDbType.VarChar));

                sqlComm.Parameters["@REFTYPE"].Value = strRefType;
                sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));

                sqlComm.Parameters["@REFID"].Value = intRefTypeID;
                sqlComm.Parameters.Add(new SqlParameter("@CONTTYPE", SqlDbType.VarChar));

                sqlComm.Parameters["@CONTTYPE"].Value = strContType;
                sqlComm.Parameters.Add(new SqlParameter("@NAMEID", SqlDbType.Int));

                sqlComm.Parameters["@NAMEID"].Value = intContNameID;
                
                if (intContactID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = intContactID;
                }

                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                    recCount = System.Convert.ToInt32(sqlReader["RECCNT"].ToString());

                sqlReader.Close();

                sqlComm.Dispose();

                if (recCount > 0)
                    return true;

                return false;
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Finds a saved contact matching this object's Type, RefID, ContactType, NameID and
        /// AddrID1, stores its key in ID and returns it. It gives 0 when nothing matches, and also
        /// 0 on a SqlException, in which case ID is left unchanged.
        /// </summary>
        public int GetContactID()
        {
            string strSQL = "SELECT ID FROM CONTACT WHERE TYPE = @REFTYPE AND REFID = @REFID AND CONTACTTYPE = @CONTTYPE AND NAMEID = @NAMEID AND ADDRID1 = @ADDRID";

            SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

            try
            {
                if (this.Connection.State == ConnectionState.Open)
                    this.Connection.Close();
                this.Connection.Open();

                SqlDataReader sqlReader = null;
                sqlComm.Parameters.Add(new SqlParameter("@REFTYPE", SqlDbType.VarChar));

                sqlComm.Parameters["@REFTYPE"].Value = this.Type;
                sqlComm.Parameters.Add(new SqlParameter("@REFID", SqlDbType.Int));

                sqlComm.Parameters["@REFID"].Value = this.RefID;
                sqlComm.Parameters.Add(new SqlParameter("@CONTTYPE", SqlDbType.VarChar));

                sqlComm.Parameters["@CONTTYPE"].Value = this.ContactType;
                sqlComm.Parameters.Add(new SqlParameter("@NAMEID", SqlDbType.Int));

                sqlComm.Parameters["@NAMEID"].Value = this.NameID;
                sqlComm.Parameters.Add(new SqlParameter("@ADDRID", SqlDbType.Int));

                sqlComm.Parameters["@ADDRID"].Value = this.AddrID1;
                sqlReader = sqlComm.ExecuteReader();

                // With several matches, the first row the reader returns is used; with none, ID is
                // set to 0.
                if (sqlReader.Read())
                    this.ID = System.Convert.ToInt32(sqlReader["ID"].ToString());
                else
                    this.ID = 0;

                sqlReader.Close();
                sqlComm.Dispose();

                return this.ID;
            }
            catch (SqlException SQLexc)
            {
                ErrorMsg = SQLexc.Message.ToString();
                sqlComm.Dispose();
                return 0;
            }
        }
        /// <summary>
        /// Decides whether the Address row intAddrID can be removed when a record of kind strOption
        /// is deleted. Each listed table is checked in turn. Use by a different kind of record
        /// blocks the delete, and within strOption's own table more than one using row blocks it,
        /// since the row being deleted is itself one of them. The first block sets ErrorMsg and
        /// returns false.
        /// </summary>
        bool IsAddressDeletable(string strOption, int intAddrID)
        {
            // Example: strOption "Contact", with address 40 used by one Contact row and one Job
            // row. The Client, Staff and Supplier checks pass, the Job check finds a match outside
            // the caller's own kind, and the result is false with "Address already exists for Job,
            // cannot delete".
            if (IsAddressExists("Client", intAddrID))
            {
                if (strOption == "Client")
                {
                    if (GetAddressCount("Client", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Clients, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Client, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Staff", intAddrID))
            {
                if (strOption == "Staff")
                {
                    if (GetAddressCount("Staff", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Staff, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Staff, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Supplier", intAddrID))
            {
                if (strOption == "Supplier")
                {
                    if (GetAddressCount("Supplier", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Suppliers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Supplier, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Job", intAddrID))
            {
                if (strOption == "Job")
                {
                    if (GetAddressCount("Job", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Jobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Job, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("RecurringJob", intAddrID))
            {
                if (strOption == "RecurringJob")
                {
                    if (GetAddressCount("RecurringJob", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other RecurringJobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for RecurringJob, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Banker", intAddrID))
            {
                if (strOption == "Banker")
                {
                    if (GetAddressCount("Banker", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Bankers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Banker, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Solicitor", intAddrID))
            {
                if (strOption == "Solicitor")
                {
                    if (GetAddressCount("Solicitor", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Solicitors, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Solicitor, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Office", intAddrID))
            {
                if (strOption == "Office")
                {
                    if (GetAddressCount("Office", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Office, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("TaxOffice", intAddrID))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetAddressCount("TaxOffice", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Tax Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Tax Office, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("VATOffice", intAddrID))
            {
                if (strOption == "VATOffice")
                {
                    if (GetAddressCount("VATOffice", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other VAT Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for VAT Office, cannot delete";
                    return false;
                }
            }
            // For a contact being deleted, its own row accounts for a count of 1, so only a count
            // above 1 means another contact shares the address.
            if (IsAddressExists("Contact", intAddrID))
            {
                if (strOption == "Contact")
                {
                    if (GetAddressCount("Contact", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Contact, cannot delete";
                    return false;
                }
            }
            if (IsAddressExists("Settings", intAddrID))
            {
                if (strOption == "Settings")
                {
                    if (GetAddressCount("Settings", intAddrID) > 1)
                    {
                        ErrorMsg = "Address already exists for other Settings, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Address already exists for Settings, cannot delete";
                    return false;
                }
            }
            // Reached only when no table blocked the delete, so the caller may remove the Address
            // row.
            return true;
        }
        /// <summary>
        /// Reports whether any row in the named table refers to intAddrID in an address slot. The
        /// table name is placed into the query text, so it must be one of the table names passed in
        /// by IsAddressDeletable.
        /// </summary>
        bool IsAddressExists(string strTableName, int intAddrID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp = "";

            strTemp = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            // The Staff table is queried on AddrID1 and AddrID2 only; the other tables also check
            // AddrID3.
            if (strTableName != "Staff")
                strTemp = strTemp + "or AddrID3 = @AddressKey";

            try
             {
                sqlComm = new SqlCommand(strTemp, this.sqlConn); 
                // Each helper closes an open connection, opens it for its own query and closes it
                // again, so the connection is closed when it returns.
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
                sqlComm.Parameters["@AddressKey"].Value = intAddrID;
                
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    // COUNT counts rows, so a row holding the same address in two slots counts
                    // once.
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                if (intRecCount > 0)
                    return true;

                return false;
            }
            catch(Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                // A failed query returns true, which IsAddressDeletable treats as "in use", so the
                // address is kept rather than deleted.
                return true;
            }
        }
        /// <summary>
        /// Same query as IsAddressExists, but it returns the number of rows. It is called only
        /// after IsAddressExists has found at least one match.
        /// </summary>
        int GetAddressCount(string strTableName, int intAddrID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp;

            strTemp = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            if (strTableName != "Staff")
                strTemp = strTemp + "or AddrID3 = @AddressKey";

            try
             {
                sqlComm = new SqlCommand(strTemp, this.sqlConn); 
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
                sqlComm.Parameters["@AddressKey"].Value = intAddrID;
                
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                return intRecCount;
            }
            catch(Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                // A failed count returns 0, which does not exceed 1, so on error the caller does
                // not block the delete at this step.
                return 0;
            }
       }
        /// <summary>
        /// Same pattern as IsAddressDeletable, for the Name row intMasterNameID. First it checks
        /// tables whose NameID column points at the name, then tables whose Contact1ID or
        /// Contact2ID columns hold that id. The first use outside strOption, or a second use inside
        /// it, sets ErrorMsg and returns false.
        /// </summary>
        bool IsNameDeletable(string strOption, int intMasterNameID)
        {
            if (IsNameExists("Client", intMasterNameID))
            {
                if (strOption == "Client")
                {
                    if (GetNameCount("Client", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Clients, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Client, cannot delete";
                    return false;
                }
            }
            if (IsNameExists("Supplier", intMasterNameID))
            {
                if (strOption == "Supplier")
                {
                    if (GetNameCount("Supplier", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Suppliers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Supplier, cannot delete";
                    return false;
                }
            }
            if (IsNameExists("Banker", intMasterNameID))
            {
                if (strOption == "Banker")
                {
                    if (GetNameCount("Banker", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Bankers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Banker, cannot delete";
                    return false;
                }
            }
            if (IsNameExists("Solicitor", intMasterNameID))
            {
                if (strOption == "Solicitor")
                {
                    if (GetNameCount("Solicitor", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Solicitors, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Solicitor, cannot delete";
                    return false;
                }
            }
            if (IsNameExists("TaxOffice", intMasterNameID))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetNameCount("TaxOffice", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Tax Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Tax Office, cannot delete";
                    return false;
                }
            }
            if (IsNameExists("VATOffice", intMasterNameID))
            {
                if (strOption == "VATOffice")
                {
                    if (GetNameCount("VATOffice", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other VAT Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for VAT Office, cannot delete";
                    return false;
                }
            }
            
            // For strOption "Contact", the contact being deleted is one use of its own Name row,
            // so a count of 1 here still allows the delete.
            if (IsNameExists("Contact", intMasterNameID))
            {
                if (strOption == "Contact")
                {
                    if (GetNameCount("Contact", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Contact, cannot delete";
                    return false;
                }
            }
           
            // This second group compares the name id against each table's Contact1ID and
            // Contact2ID columns, not against NameID.
            if (IsNameExistsAsContact("Banker", intMasterNameID))
            {
                if (strOption == "Banker")
                {
                    if (GetNameCountAsContact("Banker", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Bankers Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Banker Contact, cannot delete";
                    return false;
                }
            }
            if (IsNameExistsAsContact("Solicitor", intMasterNameID))
            {
                if (strOption == "Solicitor")
                {
                    if (GetNameCountAsContact("Solicitor", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Solicitors Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Solicitor Contact, cannot delete";
                    return false;
                }
            }
            if (IsNameExistsAsContact("TaxOffice", intMasterNameID))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetNameCountAsContact("TaxOffice", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Tax Offices Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Tax Office Contact, cannot delete";
                    return false;
                }
            }
       
            if (IsNameExistsAsContact("VATOffice", intMasterNameID))
            {
                if (strOption == "VATOffice")
                {
                    if (GetNameCountAsContact("VATOffice", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other VAT Offices Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for VAT Office Contact, cannot delete";
                    return false;
                }
            }
           
            if (IsNameExistsAsContact("Contact", intMasterNameID))
            {
                if (strOption == "Contact")
                {
                    if (GetNameCountAsContact("Contact", intMasterNameID) > 1)
                    {
                        ErrorMsg = "Name already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    ErrorMsg = "Name already exists for Contact, cannot delete";
                    return false;
                }
            }
           
            return true;
        }
        /// <summary>
        /// Counts rows in the named table whose NameID equals the id; any row means the name is in
        /// use. An exception counts as in use.
        /// </summary>
        bool IsNameExists(string strTableName, int intMasterNameID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp;

            // The table name is joined into the query text, so only the fixed table names used by
            // IsNameDeletable belong here.
            strTemp = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey ";

            try
             {
                sqlComm = new SqlCommand(strTemp, this.sqlConn); 
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                sqlComm.Parameters["@NameKey"].Value = intMasterNameID;
                
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                if (intRecCount > 0)
                    return true;

                return false;
            }
            catch(Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                // Returning true on failure makes IsNameDeletable keep the Name row.
                return true;
            }
        }
       /// <summary>
       /// Like IsNameExists, but it matches the id against the Contact1ID or Contact2ID columns of
       /// the named table; a row matching in both columns counts once.
       /// </summary>
       bool IsNameExistsAsContact(string strTableName, int intMasterNameID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp;

            strTemp = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";

            try
             {
                sqlComm = new SqlCommand(strTemp, this.sqlConn); 
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                sqlComm.Parameters["@NameKey"].Value = intMasterNameID;
                
                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                if (intRecCount > 0)
                    return true;

                return false;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                return true;
            }
        }
        /// <summary>
        /// Returns the number of rows in the named table whose NameID matches, or 0 when the query
        /// fails.
        /// </summary>
        int GetNameCount(string strTableName, int intMasterNameID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp;

            strTemp = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey";

            try
            {
                sqlComm = new SqlCommand(strTemp, this.sqlConn);
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                return intRecCount;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                return 0;
            }
        }
        /// <summary>
        /// Returns the number of rows whose Contact1ID or Contact2ID matches the id, or 0 on
        /// failure; only a result above 1 blocks a delete.
        /// </summary>
        int GetNameCountAsContact(string strTableName, int intMasterNameID)
        {
            SqlDataReader sqlReader = null;
            int intRecCount = 0;
            string strTemp;

            strTemp = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";

            try
            {
                sqlComm = new SqlCommand(strTemp, this.sqlConn);
                if (!(sqlComm.Connection.State == ConnectionState.Closed))
                {
                    sqlComm.Connection.Close();
                }

                sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

                sqlComm.Connection.Open();
                sqlReader = sqlComm.ExecuteReader();
                if (sqlReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
                }
                sqlReader.Close();

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                return intRecCount;
            }
            catch (Exception exc)
            {
                ErrorMsg = exc.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                return 0;
            }
        }
        /// <summary>
        /// Binds a DateTime parameter, sending DBNull for any date in year 1, which includes
        /// dtNull. Example: dtNull becomes DBNull, while any real later date is sent as it is.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, System.DateTime dtValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
            objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1 ? dtValue : Convert.DBNull);
        }

        /// <summary>
        /// Binds a Char parameter. strValue must not be null, because Trim is called on it first;
        /// an empty string is sent as an empty string, not as DBNull.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }

        /// <summary>
        /// Same as AddCharParameter but typed NText, for long text columns; null input throws at
        /// Trim.
        /// </summary>
        private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }

        /// <summary>
        /// Adds the parameter and sets its value in one call. DeleteContact uses it once per
        /// statement, after clearing the previous parameters.
        /// </summary>
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = iValue;
        }

        /// <summary>
        /// SqlDbType.Float is SQL Server's 8-byte float, which matches a .NET double.
        /// </summary>
        private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
            objCmd.Parameters[strParameterName].Value = dblValue;
        }
	}
}
