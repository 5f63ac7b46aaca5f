/*
 * Keeps one postal address and moves it to and from the Address table over the connection set
 * through Connection. Callers set the properties, then call InsertData, UpdateData or DeleteData,
 * each running its statement in its own transaction, or FetchData and the duplicate and blank
 * lookups. IsAddressDeletable counts references to ID in owning tables, and in optional tables
 * when the static flags allow. The class also builds email and mobile recipient lists and resolves
 * recipient, city, county and country names. Most methods close and reopen the shared connection,
 * replace the shared command field and report caught failures through ErrorMsg.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
	/// <summary>
	/// Each property reads or writes one field without checks; only the database methods give the
	/// values meaning. The connection, command and transaction live in fields rather than locals,
	/// so every call on an instance reuses the same connection object and overwrites the same
	/// command reference.
	/// </summary>
	public class Address
	{
		/// <summary>
		/// Database key of the Address row; 0 means no row yet. InsertData sets it from the
		/// identity value, the duplicate lookups overwrite it, and HasData, FetchData, UpdateData,
		/// DeleteData, the reference checks and the lock methods all use it as the row to act on.
		/// </summary>
		private int intID;
		/// <summary>
		/// Random number written with each insert so that GetID can find the row again by it.
		/// GenerateID fills it before both kinds of insert, so a value the caller sets here is
		/// overwritten by the next insert.
		/// </summary>
		private int intRefID;
		/// <summary>
		/// Lookup keys for city, county and country, with 0 meaning none. The blank-address test in
		/// InsertData and the duplicate lookups reads these IDs, while the duplicate queries
		/// themselves compare the City1, County1 and Country1 names.
		/// </summary>
		private int intCityID1;
		private int intCountyID1;
		private int intCountryID1;
		/// <summary>
		/// The four address lines, stored as Addr11 to Addr14. An empty string, not null, marks an
		/// unused line: the duplicate queries test each one against "" to choose between a
		/// parameter match and an IS NULL OR empty match.
		/// </summary>
		private string strAddress11;
		private string strAddress12;
		private string strAddress13;
		private string strAddress14;
		private string strCity1;
		private string strCounty1;
		/// <summary>
		/// PostCode1 takes part in the blank test and in both GetDuplicateAddressID methods, but
		/// not in IsDuplicateNameAddress or IsDuplicateAddress.
		/// </summary>
		private string strPostCode1;
		private string strCountry1;
		/// <summary>
		/// Stored in the Assigned column. InitializeFieldValue sets it to "Yes" and FetchData
		/// replaces it with the stored text.
		/// </summary>
		private string strAssigned;
        /// <summary>
        /// Static, so one setting covers every Address instance in the process. These three flags
        /// decide whether the deletable checks also count references in PTaxPersonalInfo,
        /// CTaxPersonalInfo and the group of tables checked under RAPUser.
        /// </summary>
        public static bool PTaxUser = false; 
        public static bool RAPUser = false;
        public static bool CTaxUser = false; 
        /// <summary>
        /// Static flags, one per optional table, read by the deletable checks: index 0
        /// PTaxPersonalInfo, 1 CTaxPersonalInfo, 2 Customer_SupplierMaster, 3 AddressLink, 4
        /// RAPSuppliers, 5 RAPCustomers, 6 RAPOfficers, 7 RAPShareholders, 8 RAPSettings. A false
        /// entry skips that table's check, and all nine start false.
        /// </summary>
        public static bool[] tablesExist = new bool[9]; 
		/// <summary>
		/// Written to CreatedBy and LastChangedBy by the inserts and to LastChangedBy by
		/// UpdateData, and passed as the lock owner by SetLock and ReleaseLock.
		/// </summary>
		private int intUserID;
        /// <summary>
        /// Set only through the write-only Connection property; no method creates a connection of
        /// its own. The methods open and close it themselves, so the caller does not need to hand
        /// over an open connection.
        /// </summary>
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Shared by most methods and replaced on each call. ValidateCity, ValidateCounty and
        /// ValidateCountry declare a local of the same name instead and leave this field alone.
        /// </summary>
        private SqlCommand objSQlComm = null;
        /// <summary>
        /// Set by each write method. InsertData and UpdateData clear it first. In the others, a
        /// failure before BeginTransaction leaves this holding the previous call's transaction.
        /// </summary>
        private SqlTransaction sqlTran;
        /// <summary>
        /// Last error text. Methods set it on failure but never clear it on success, so it can
        /// still hold a message from an earlier call; only InitializeFieldValue resets it. Some
        /// catch blocks store the message alone, others the full exception text with its stack
        /// trace.
        /// </summary>
        private string strErrMsg;
		
		/// <summary>
		/// Starts with no row (ID 0) and no connection; Connection must be set before any database
		/// method is called.
		/// </summary>
		public Address()
		{
			intID = 0;
            sqlConn = null;
            objSQlComm = null;
			InitializeFieldValue();
		}


		/// <summary>
		/// Resets every data field to its empty value and clears ErrorMsg, but leaves ID, the
		/// connection and the command untouched. FetchData relies on this: it clears the fields and
		/// can still load the row named by ID.
		/// </summary>
		public void InitializeFieldValue()
		{
			intRefID = 0;
			strAddress11 = "";
			strAddress12 = "";
			strAddress13 = "";
			strAddress14 = "";
			intCityID1 = 0;
			strCity1 = "";
			intCountyID1 = 0;
			strCounty1 = "";
			strPostCode1 = "";
			intCountryID1 = 0;
			strCountry1 = "";
			strAssigned = "Yes";
			intUserID = 0;
			strErrMsg = "";
		}

		//Set and Retrieve values of all attributes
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

		public int RefID
		{
			get 
			{
				return intRefID;
			}
			set 
			{
				intRefID = value;
			}
		}


		public string Address11
		{
			get 
			{
				return strAddress11;
			}
			set 
			{
				strAddress11 = value;
			}
		}

		public string Address12
		{
			get 
			{
				return strAddress12;
			}
			set 
			{
				strAddress12 = value;
			}
		}

		public string Address13
		{
			get 
			{
				return strAddress13;
			}
			set 
			{
				strAddress13 = value;
			}
		}

		public string Address14
		{
			get 
			{
				return strAddress14;
			}
			set 
			{
				strAddress14 = value;
			}
		}

		public int CityID1
		{
			get 
			{
				return intCityID1;
			}
			set 
			{
				intCityID1 = value;
			}
		}

		public string City1
		{
			get 
			{
				return strCity1;
			}
			set 
			{
				strCity1 = value;
			}
		}

		public int CountyID1
		{
			get 
			{
				return intCountyID1;
			}
			set 
			{
				intCountyID1 = value;
			}
		}

		public string County1
		{
			get 
			{
				return strCounty1;
			}
			set 
			{
				strCounty1 = value;
			}
		}

		public string PostCode1
		{
			get 
			{
				return strPostCode1;
			}
			set 
			{
				strPostCode1 = value;
			}
		}


		public int CountryID1
		{
			get 
			{
				return intCountryID1;
			}
			set 
			{
				intCountryID1 = value;
			}
		}

		public string Country1
		{
			get 
			{
				return strCountry1;
			}
			set 
			{
				strCountry1 = value;
			}
		}

		public string Assigned
		{
			get 
			{
				return strAssigned;
			}
			set 
			{
				strAssigned = value;
			}
		}

		public int UserID
		{
			get 
			{
				return intUserID;
			}
			set 
			{
				intUserID = value;
			}
		}

		/// <summary>
		/// Write-only, so the class never hands the connection back. SetLock and ReleaseLock pass
		/// it on to UserLock.
		/// </summary>
		public System.Data.SqlClient.SqlConnection Connection
		{
			set 
			{
				sqlConn = value;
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

		private bool ValidateData()
		{
			return true;
		}

		/// <summary>
		/// Fills RefID with a random number. Random.Next(1, 99999999) excludes its upper bound, so
		/// the draw lies between 1 and 99999998 and RefID is at least 1 afterwards.
		/// </summary>
		public bool GenerateID()
		{
			int intVal = 0;
			Random rnd = new Random(); 
			intVal = rnd.Next(1,99999999);
			RefID = intVal;
			if (RefID==0)
				return false;
			return true;
		}

		/// <summary>
		/// Reports whether a row with the current ID exists. COUNT(*) without GROUP BY always
		/// returns exactly one row, so the loop body runs once; for ID 0 or an unknown ID the count
		/// is 0 and the result false. On SqlException it returns false with ErrorMsg set, the same
		/// answer as for a missing row; other exceptions reach the caller.
		/// </summary>
		public bool HasData()
		{
            // Shows the wait cursor while the query runs; each return below sets it back to the
            // default.
            Cursor.Current = Cursors.WaitCursor;
			string strSQL;
			bool boolHasData = false;
			System.Data.SqlClient.SqlDataReader objSqlDr = null;

			try
			{
				// Open on an already open SqlConnection throws, so closing first lets the Open
				// below succeed whatever state an earlier call left the shared connection in.
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
                // Counts rows with exactly this ID; any count above 0 makes the result true.
                strSQL = "SELECT COUNT(*) AS CNT FROM ADDRESS WHERE ID = @ID";
				objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = ID;
				objSQlComm.Connection.Open();
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr!=null)
				{
					while (objSqlDr.Read())
                        boolHasData = (int.Parse(objSqlDr["CNT"].ToString()))>0;
					objSqlDr.Close();
				}
                Cursor.Current = Cursors.Default;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}
			catch(SqlException e)
			{
                // A SqlException yields false, the same answer as a missing row. ErrorMsg tells
                // the two apart only if the caller cleared it before the call, since success does
                // not reset it.
                Cursor.Current = Cursors.Default;
				ErrorMsg = e.Message;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Counts other Address rows whose four lines, city, county and country names equal this
		/// instance's; PostCode1 is not compared. An empty property matches a stored NULL or empty
		/// value. When ID is above 0 the row itself is excluded, so re-saving an unchanged address
		/// does not find itself. Returns true for one or more matches, false for none or on
		/// SqlException.
		/// </summary>
		public bool IsDuplicateNameAddress()
		{
            Cursor.Current = Cursors.WaitCursor;
			string strSQL;
			bool boolHasData = false;
			System.Data.SqlClient.SqlDataReader objSqlDr = null;

			try
			{
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
                strSQL = "SELECT COUNT(*) AS CNT FROM ADDRESS ";
                strSQL += "WHERE  ";
                // The Addr11 clause is always emitted and has no leading "and", so the WHERE
                // clause is never empty and every later clause can begin with "and". SQL Server
                // ignores trailing spaces in = comparisons, so a stored value made only of spaces
                // also matches the empty string.
                if (Address11 == "")
                    strSQL += "(Addr11 Is Null OR Addr11 = '') ";
                else
                    strSQL += "Addr11 = @Addr11 ";
                if (Address12 == "")
                    strSQL += "and (Addr12 Is Null OR Addr12 = '') ";
                else
                    strSQL += "and Addr12 = @Addr12 ";
                if (Address13 == "")
                    strSQL += "and (Addr13 Is Null OR Addr13 = '') ";
                else
                    strSQL += "and Addr13 = @Addr13 ";
                if (Address14 == "")
                    strSQL += "and (Addr14 Is Null OR Addr14 = '') ";
                else
                    strSQL += "and Addr14 = @Addr14 ";
                if (City1 == "")
                    strSQL += "and (City1 Is Null OR City1 = '') ";
                else
                    strSQL += "and City1 = @City1 ";
                if (County1 == "")
                    strSQL += "and (County1 Is Null OR County1 = '') ";
                else
                    strSQL += "and County1 = @County1 ";
                if (Country1 == "")
                    strSQL += "and (Country1 Is Null OR Country1 = '') ";
                else
                    strSQL += "and Country1 = @Country1 ";
                // Excludes the current row when it already exists; for a new address with ID 0
                // every row in the table is compared.
                if (ID > 0)
                {
                    strSQL += "and ID != @ID";
                }
                
                // Each parameter is added under exactly the condition that put its name into the
                // SQL text. A name used in the text but never added makes ExecuteReader fail with
                // SqlException, which the catch turns into false. E.g. with Address11 "1 High St"
                // and every other field empty, the text holds only @Addr11 and one parameter is
                // added.
                objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                if (Address11 != "") AddCharParameter(objSQlComm, "@Addr11", Address11);
                if (Address12 != "") AddCharParameter(objSQlComm, "@Addr12", Address12);
                if (Address13 != "") AddCharParameter(objSQlComm, "@Addr13", Address13);
                if (Address14 != "") AddCharParameter(objSQlComm, "@Addr14", Address14);
                if (City1 != "") AddCharParameter(objSQlComm, "@City1", City1);
                if (County1 != "") AddCharParameter(objSQlComm, "@County1", County1);
                if (Country1 != "") AddCharParameter(objSQlComm, "@Country1", Country1);
                if (ID > 0)
                {
                    AddIntParameter(objSQlComm, "@ID", ID);
                }
				objSQlComm.Connection.Open();
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr!=null)
				{
					while (objSqlDr.Read())
                        boolHasData = (int.Parse(objSqlDr["CNT"].ToString()))>=1;
					objSqlDr.Close();
				}
                Cursor.Current = Cursors.Default;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}
			catch(SqlException e)
			{
                Cursor.Current = Cursors.Default;
				ErrorMsg = e.Message;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Builds the same query with the same parameters as IsDuplicateNameAddress and returns its
		/// answer the same way: true when any other row has the same four lines, city, county and
		/// country names, false when none does or the query fails.
		/// </summary>
		public bool IsDuplicateAddress()
		{
            Cursor.Current = Cursors.WaitCursor;
			string strSQL;
			bool boolHasData = false;
			System.Data.SqlClient.SqlDataReader objSqlDr = null;

			try
			{
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
                strSQL = "SELECT COUNT(*) AS CNT FROM ADDRESS ";
                strSQL += "WHERE ";
                if (Address11 == "")
                    strSQL += "(Addr11 Is Null OR Addr11 = '') ";
                else
                    strSQL += "Addr11 = @Addr11 ";
                if (Address12 == "")
                    strSQL += "and (Addr12 Is Null OR Addr12 = '') ";
                else
                    strSQL += "and Addr12 = @Addr12 ";
                if (Address13 == "")
                    strSQL += "and (Addr13 Is Null OR Addr13 = '') ";
                else
                    strSQL += "and Addr13 = @Addr13 ";
                if (Address14 == "")
                    strSQL += "and (Addr14 Is Null OR Addr14 = '') ";
                else
                    strSQL += "and Addr14 = @Addr14 ";
                if (City1 == "")
                    strSQL += "and (City1 Is Null OR City1 = '') ";
                else
                    strSQL += "and City1 = @City1 ";
                if (County1 == "")
                    strSQL += "and (County1 Is Null OR County1 = '') ";
                else
                    strSQL += "and County1 = @County1 ";
                if (Country1 == "")
                    strSQL += "and (Country1 Is Null OR Country1 = '') ";
                else
                    strSQL += "and Country1 = @Country1 ";
                if (ID > 0)
                {
                    strSQL += "and ID != @ID";
                }
                objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                if (Address11 != "") AddCharParameter(objSQlComm, "@Addr11", Address11);
                if (Address12 != "") AddCharParameter(objSQlComm, "@Addr12", Address12);
                if (Address13 != "") AddCharParameter(objSQlComm, "@Addr13", Address13);
                if (Address14 != "") AddCharParameter(objSQlComm, "@Addr14", Address14);
                if (City1 != "") AddCharParameter(objSQlComm, "@City1", City1);
                if (County1!="")  AddCharParameter(objSQlComm, "@County1", County1);
                if (Country1 != "") AddCharParameter(objSQlComm, "@Country1", Country1);
                if (ID > 0)
                {
                    AddIntParameter(objSQlComm, "@ID", ID);
                }
				objSQlComm.Connection.Open();
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr!=null)
				{
					while (objSqlDr.Read())
                        boolHasData = (int.Parse(objSqlDr["CNT"].ToString()))>=1;
					objSqlDr.Close();
				}
                Cursor.Current = Cursors.Default;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}
			catch(SqlException e)
			{
                Cursor.Current = Cursors.Default;
				ErrorMsg = e.Message;
				sqlConn.Close();
				objSQlComm.Dispose();
				return boolHasData;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Finds the ID of an existing row holding the same address, PostCode1 included, and writes
		/// it into ID. An address with every line, PostCode1 and all three lookup IDs blank yields
		/// ID 0 without any query. When no row matches, or on SqlException, ID keeps whatever it
		/// held before the call, and that value is returned.
		/// </summary>
		public int GetDuplicateAddressID()
		{
            // The blank test looks at the lookup IDs, not at the City1, County1 and Country1 names
            // the query compares, so an address with only a city name and CityID1 0 is still
            // treated as blank and gets ID 0.
            if (Address11.Trim() == "" && Address12.Trim() == "" && Address13.Trim() == "" && Address14.Trim() == "" &&
                CityID1 == 0 && CountyID1 == 0 && PostCode1.Trim() == "" && CountryID1 == 0)
            {
                ID = 0;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL;
                System.Data.SqlClient.SqlDataReader objSqlDr = null;

                try
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                    {
                        sqlConn.Close();
                    }
                    strSQL = "SELECT ID FROM ADDRESS ";
                    strSQL += "WHERE ";
                    // The four address lines are compared through BINARY_CHECKSUM of the stored
                    // and supplied values, which depends on the exact characters including letter
                    // case, while city, county, postcode and country below use plain = under the
                    // column collation.
                    if (Address11 == "")
                        strSQL += "(Addr11 Is Null OR Addr11 = '') ";
                    else
                        strSQL += "binary_checksum(Addr11) = binary_checksum(@Addr11) ";
                    if (Address12 == "")
                        strSQL += "and (Addr12 Is Null OR Addr12 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr12) = binary_checksum(@Addr12) ";
                    if (Address13 == "")
                        strSQL += "and (Addr13 Is Null OR Addr13 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr13) = binary_checksum(@Addr13) ";
                    if (Address14 == "")
                        strSQL += "and (Addr14 Is Null OR Addr14 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr14) = binary_checksum(@Addr14) ";
                    // City, county and country are matched by name rather than by their lookup
                    // IDs, so two rows with the same city name but different CityID1 values still
                    // match each other.
                    if (City1 == "")
                        strSQL += "and (City1 Is Null OR City1 = '') ";
                    else
                        strSQL += "and City1 = @City1 ";
                    if (County1 == "")
                        strSQL += "and (County1 Is Null OR County1 = '') ";
                    else
                        strSQL += "and County1 = @County1 ";
                    if (PostCode1 == "")
                        strSQL += "and (PostCode1 Is Null OR PostCode1 = '') ";
                    else
                        strSQL += "and PostCode1 = @PostCode1 ";
                    if (Country1 == "")
                        strSQL += "and (Country1 Is Null OR Country1 = '') ";
                    else
                        strSQL += "and Country1 = @Country1 ";

                    objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                    if (Address11 != "") AddCharParameter(objSQlComm, "@Addr11", Address11);
                    if (Address12 != "") AddCharParameter(objSQlComm, "@Addr12", Address12);
                    if (Address13 != "") AddCharParameter(objSQlComm, "@Addr13", Address13);
                    if (Address14 != "") AddCharParameter(objSQlComm, "@Addr14", Address14);
                    if (City1 != "") AddCharParameter(objSQlComm, "@City1", City1);
                    if (County1 != "") AddCharParameter(objSQlComm, "@County1", County1);
                    if (PostCode1 != "") AddCharParameter(objSQlComm, "@PostCode1", PostCode1);
                    if (Country1 != "") AddCharParameter(objSQlComm, "@Country1", Country1);

                    objSQlComm.Connection.Open();
                    objSqlDr = objSQlComm.ExecuteReader();
                    if (objSqlDr != null)
                    {
                        // Only the first returned row is read; with several matching rows and no
                        // ORDER BY, which ID comes back is up to the server.
                        if (objSqlDr.Read())
                            ID = int.Parse(objSqlDr["ID"].ToString());
                        objSqlDr.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    sqlConn.Close();
                    objSQlComm.Dispose();
                }
                catch (SqlException e)
                {
                    Cursor.Current = Cursors.Default;
                    ErrorMsg = e.Message;
                    sqlConn.Close();
                    objSQlComm.Dispose();
                }
            }
			// Returns ID itself, so the result and the property agree after every path through the
			// method.
			return ID;

		}

        /// <summary>
        /// Uses the same blank test and query as GetDuplicateAddressID, but gives results a caller
        /// can tell apart: 0 for a blank address, -1 when no row matches, the matching ID
        /// otherwise. On SqlException ID keeps the value it had before the call.
        /// </summary>
        public int GetDuplicateAddressIDNew()
        {
            if (Address11.Trim() == "" && Address12.Trim() == "" && Address13.Trim() == "" && Address14.Trim() == "" &&
                CityID1 == 0 && CountyID1 == 0 && PostCode1.Trim() == "" && CountryID1 == 0)
            {
                ID = 0;
            }
            else
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQL;
                System.Data.SqlClient.SqlDataReader objSqlDr = null;

                try
                {
                    if (sqlConn.State != System.Data.ConnectionState.Closed)
                    {
                        sqlConn.Close();
                    }
                    strSQL = "SELECT ID FROM ADDRESS ";
                    strSQL += "WHERE ";
                    if (Address11 == "")
                        strSQL += "(Addr11 Is Null OR Addr11 = '') ";
                    else
                        strSQL += "binary_checksum(Addr11) = binary_checksum(@Addr11) ";
                    if (Address12 == "")
                        strSQL += "and (Addr12 Is Null OR Addr12 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr12) = binary_checksum(@Addr12) ";
                    if (Address13 == "")
                        strSQL += "and (Addr13 Is Null OR Addr13 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr13) = binary_checksum(@Addr13) ";
                    if (Address14 == "")
                        strSQL += "and (Addr14 Is Null OR Addr14 = '') ";
                    else
                        strSQL += "and binary_checksum(Addr14) = binary_checksum(@Addr14) ";
                    if (City1 == "")
                        strSQL += "and (City1 Is Null OR City1 = '') ";
                    else
                        strSQL += "and City1 = @City1 ";
                    if (County1 == "")
                        strSQL += "and (County1 Is Null OR County1 = '') ";
                    else
                        strSQL += "and County1 = @County1 ";
                    if (PostCode1 == "")
                        strSQL += "and (PostCode1 Is Null OR PostCode1 = '') ";
                    else
                        strSQL += "and PostCode1 = @PostCode1 ";
                    if (Country1 == "")
                        strSQL += "and (Country1 Is Null OR Country1 = '') ";
                    else
                        strSQL += "and Country1 = @Country1 ";

                    objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                    if (Address11 != "") AddCharParameter(objSQlComm, "@Addr11", Address11);
                    if (Address12 != "") AddCharParameter(objSQlComm, "@Addr12", Address12);
                    if (Address13 != "") AddCharParameter(objSQlComm, "@Addr13", Address13);
                    if (Address14 != "") AddCharParameter(objSQlComm, "@Addr14", Address14);
                    if (City1 != "") AddCharParameter(objSQlComm, "@City1", City1);
                    if (County1 != "") AddCharParameter(objSQlComm, "@County1", County1);
                    if (PostCode1 != "") AddCharParameter(objSQlComm, "@PostCode1", PostCode1);
                    if (Country1 != "") AddCharParameter(objSQlComm, "@Country1", Country1);
                    objSQlComm.Connection.Open();
                    objSqlDr = objSQlComm.ExecuteReader();
                    if (objSqlDr != null)
                    {
                        // A miss overwrites ID with -1, so an ID left from an earlier call is
                        // never returned as if it were a match.
                        if (objSqlDr.Read())
                            ID = int.Parse(objSqlDr["ID"].ToString());
                        else
                            ID = -1;
                            
                        objSqlDr.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    sqlConn.Close();
                    objSQlComm.Dispose();
                }
                catch (SqlException e)
                {
                    Cursor.Current = Cursors.Default;
                    ErrorMsg = e.Message;
                    sqlConn.Close();
                    objSQlComm.Dispose();
                }
            }
            return ID;

        }

        /// <summary>
        /// Inserts the current fields as a new Address row and sets ID to the identity value the
        /// server assigned. A blank address inserts nothing, sets ID to 0 and still returns true,
        /// so callers receive "no address" rather than an empty row. On SqlException ErrorMsg is
        /// set, the insert is undone and false is returned with ID unchanged.
        /// </summary>
        public bool InsertData()
		{
			if (!ValidateData()) 
			{
				return false;
			}

            // Blank means all four lines and PostCode1 empty after trimming and all three lookup
            // IDs 0; the City1, County1 and Country1 names are not consulted here.
            if (Address11.Trim() == "" && Address12.Trim() == "" && Address13.Trim() == "" && Address14.Trim() == "" &&
                CityID1 == 0 && CountyID1 == 0 && PostCode1.Trim() == "" && CountryID1 == 0)
            {
                ID = 0;
                return true;
            }

			System.Data.SqlClient.SqlDataReader objSqlDr=null;
			try
			{
				sqlTran = null;
				// Draws the new RefID before the connection opens, so the inserted row carries a
				// value GetID can later search for.
				GenerateID();
                // Open on an open SqlConnection throws, so an open connection is closed first and
                // the transaction starts on a freshly opened one.
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();

				//starting a new transaction
				sqlTran = sqlConn.BeginTransaction();
				objSQlComm = new System.Data.SqlClient.SqlCommand();
				objSQlComm.Connection = sqlConn;
				objSQlComm.Transaction = sqlTran;

				// The column list and the VALUES list must stay in the same order as each other.
				// Parameters are bound by name, so the Add calls below can appear in any order.
				string strSQL = "INSERT INTO Address (RefID, Addr11, Addr12, Addr13, Addr14, "; 
				strSQL = strSQL + "CityID1, City1, CountyID1, County1, PostCode1, CountryID1, Country1, " ;
                strSQL = strSQL + "Assigned, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
				strSQL = strSQL + "VALUES (@RefID, @Addr11, @Addr12, @Addr13, @Addr14, @CityID1, @City1,";
                strSQL = strSQL + "@CountyID1, @County1, @PostCode1, @CountryID1, @Country1, " ;
                strSQL = strSQL + "@Assigned, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn) ";
                // Runs in the same batch as the INSERT, so the reader's first result is the
                // identity value just produced, returned under the column name ID.
                strSQL = strSQL + "SELECT @@IDENTITY AS ID";
               
				objSQlComm.CommandText = strSQL;
				AddIntParameter(objSQlComm, "@RefID", RefID);
				AddCharParameter(objSQlComm, "@Addr11", Address11);
				AddCharParameter(objSQlComm, "@Addr12", Address12);
				AddCharParameter(objSQlComm, "@Addr13", Address13);
				AddCharParameter(objSQlComm, "@Addr14", Address14);
				AddIntParameter(objSQlComm, "@CityID1", CityID1);
				AddCharParameter(objSQlComm, "@City1", City1);
				AddIntParameter(objSQlComm, "@CountyID1", CountyID1);
				AddCharParameter(objSQlComm, "@County1", County1);
				AddCharParameter(objSQlComm, "@PostCode1", PostCode1);
                AddIntParameter(objSQlComm, "@CountryID1", CountryID1);
                AddCharParameter(objSQlComm, "@Country1", Country1);
				AddCharParameter(objSQlComm, "@Assigned", Assigned);
                // UserID goes in as both creator and last changer; each of the two dates comes
                // from its own DateTime.Now call.
                AddIntParameter(objSQlComm, "@CreatedBy", UserID);
				AddDateParameter(objSQlComm, "@CreatedOn", DateTime.Now);
                AddIntParameter(objSQlComm, "@LastChangedBy", UserID);
				AddDateParameter(objSQlComm, "@LastChangedOn", DateTime.Now);
				// If the batch returns no row, ID keeps its earlier value and the insert is still
				// committed.
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr.Read()) 
				{
					ID = Convert.ToInt32(objSqlDr["ID"]);
				}
				objSqlDr.Close();

				// Commit makes the row permanent; the close and dispose after it run only on this
				// path, and the catch block repeats them for the failure path.
				sqlTran.Commit();
				sqlConn.Close();
				objSQlComm.Dispose();
				return true;
			}
			catch(SqlException e)
			{
				// Only the message text is kept here, without the stack trace that some other
				// methods store.
				ErrorMsg = e.Message.ToString();
				// The rollback needs sqlTran. If the failure came from Open or BeginTransaction,
				// sqlTran is still null and there is nothing to roll back.
				if (sqlTran != null)
					sqlTran.Rollback();
				if (objSQlComm != null)
					objSQlComm.Dispose();
				sqlConn.Close();
				return false;
			}

			finally
			{
			}

		}

        /// <summary>
        /// Inserts the current fields as a new row without the blank test InsertData applies, so it
        /// can store an all-empty address and set ID to its identity value. An already open
        /// connection is used as it is. On SqlException it rolls back, sets ErrorMsg and returns
        /// false.
        /// </summary>
        public bool InsertBlankData()
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            try
            {
                GenerateID();
                // Unlike InsertData, an open connection is not closed and reopened;
                // BeginTransaction runs on it as it stands.
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                //starting a new transaction
                sqlTran = sqlConn.BeginTransaction();
                objSQlComm = new System.Data.SqlClient.SqlCommand();
                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = sqlTran;

                string strSQL = "INSERT INTO Address (RefID, Addr11, Addr12, Addr13, Addr14, ";
                strSQL = strSQL + "CityID1, City1, CountyID1, County1, PostCode1, CountryID1, Country1, ";
                strSQL = strSQL + "Assigned, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
                strSQL = strSQL + "VALUES (@RefID, @Addr11, @Addr12, @Addr13, @Addr14, @CityID1, @City1,";
                strSQL = strSQL + "@CountyID1, @County1, @PostCode1, @CountryID1, @Country1, ";
                strSQL = strSQL + "@Assigned, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn) ";
                strSQL = strSQL + "SELECT @@IDENTITY AS ID";

                objSQlComm.CommandText = strSQL;
                AddIntParameter(objSQlComm, "@RefID", RefID);
                AddCharParameter(objSQlComm, "@Addr11", Address11);
                AddCharParameter(objSQlComm, "@Addr12", Address12);
                AddCharParameter(objSQlComm, "@Addr13", Address13);
                AddCharParameter(objSQlComm, "@Addr14", Address14);
                AddIntParameter(objSQlComm, "@CityID1", CityID1);
                AddCharParameter(objSQlComm, "@City1", City1);
                AddIntParameter(objSQlComm, "@CountyID1", CountyID1);
                AddCharParameter(objSQlComm, "@County1", County1);
                AddCharParameter(objSQlComm, "@PostCode1", PostCode1);
                AddIntParameter(objSQlComm, "@CountryID1", CountryID1);
                AddCharParameter(objSQlComm, "@Country1", Country1);
                AddCharParameter(objSQlComm, "@Assigned", Assigned);
                AddIntParameter(objSQlComm, "@CreatedBy", UserID);
                AddDateParameter(objSQlComm, "@CreatedOn", DateTime.Now);
                AddIntParameter(objSQlComm, "@LastChangedBy", UserID);
                AddDateParameter(objSQlComm, "@LastChangedOn", DateTime.Now);
                objSqlDr = objSQlComm.ExecuteReader();
                if (objSqlDr.Read())
                {
                    ID = Convert.ToInt32(objSqlDr["ID"]);
                }
                objSqlDr.Close();

                sqlTran.Commit();
                sqlConn.Close();
                objSQlComm.Dispose();
                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
                sqlTran.Rollback();
                objSQlComm.Dispose();
                sqlConn.Close();
                return false;
            }

            finally
            {
            }

        }
        /// <summary>
        /// Deletes every EMailGroup row with the given GroupName in its own transaction; no Address
        /// field is read or written. Returns true even when no row matched, and false with ErrorMsg
        /// set on SqlException.
        /// </summary>
        public bool DeleteGroup(string strGroupName)
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                //starting a new transaction
                sqlTran = sqlConn.BeginTransaction();
                objSQlComm = new System.Data.SqlClient.SqlCommand();
                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = sqlTran;

                string strSQL = "DELETE FROM EMailGroup WHERE GroupName = @GroupName";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@GroupName", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters["@GroupName"].Value = strGroupName;

                objSQlComm.ExecuteNonQuery();
                sqlTran.Commit();
                sqlConn.Close();
                objSQlComm.Dispose();
                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
                sqlTran.Rollback();
                sqlConn.Close();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Works like DeleteGroup but against SMSGroup, the table whose group names FetchMobileNos
        /// lists.
        /// </summary>
        public bool DeleteSMSGroup(string strGroupName)
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                //starting a new transaction
                sqlTran = sqlConn.BeginTransaction();
                objSQlComm = new System.Data.SqlClient.SqlCommand();
                objSQlComm.Connection = sqlConn;
                objSQlComm.Transaction = sqlTran;

                string strSQL = "DELETE FROM SMSGroup WHERE GroupName = @GroupName";
                objSQlComm.CommandText = strSQL;
                objSQlComm.Parameters.Add(new SqlParameter("@GroupName", System.Data.SqlDbType.VarChar));
                objSQlComm.Parameters["@GroupName"].Value = strGroupName;

                objSQlComm.ExecuteNonQuery();
                sqlTran.Commit();
                sqlConn.Close();
                objSQlComm.Dispose();
                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
                sqlTran.Rollback();
                sqlConn.Close();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Builds the email recipient list for a grid. One UNION query gathers Email1 and Email2
        /// from staff, clients, jobs, suppliers, contacts, solicitors, bankers, offices, VAT and
        /// tax offices, plus MailSettings addresses and, when boolGroupAlso is true, EMailGroup
        /// names. Rows come back as Name, FileAs, Email1, Type, Source and ID; an error leaves
        /// strErrMsg set and returns whatever table was built.
        /// </summary>
        public DataTable FetchGridData(bool boolGroupAlso)
        {
            DataTable dtbl = new DataTable();
            // UNION, unlike UNION ALL, removes rows repeated across branches. The result's column
            // names come from this first SELECT, so the address column is called Email1 even for
            // Email2, MailSettings and group rows, which is why the reader below asks only for
            // Email1.
            string strSql = "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email1, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
            strSql += "Where N.Email1 <> '' ";
            strSql += "union ";
            // Client rows show the linked Name with the client's own FileAs and ID; Source
            // "Client" tells the caller which table that ID belongs to.
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            // Job rows are labelled with the client's name followed by the job name in
            // parentheses, e.g. client Alpha and job Audit give "Alpha (Audit) "; the trailing
            // space is removed by Trim in the read loop.
            strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
            strSql += "J.Email1, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
            strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
            strSql += "inner join Name CN on Cl.NameID=CN.ID ";
            strSql += "Where J.Email1 <> '' ";
            // Job addresses equal to the client's own Email1 or Email2 are left out, so the same
            // mailbox is not listed under the job as well.
            strSql += "and J.Email1 <> ISNULL(Cl.Email1,'') and J.Email1 <> ISNULL(Cl.Email2,'') ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type,  ";
            // Contact rows are grouped by name, FileAs and address. When exactly one contact row
            // falls in a group, its Type becomes Source and its RefID becomes ID; when several
            // share it, Source is "Contact" and ID is 0. E.g. two contact rows with the same name,
            // FileAs and Email1 yield a single row with ID 0.
            strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
            strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
            strSql += "FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            // Leaves out contacts whose ContactType is Banker, Solicitor, Tax Office or VAT
            // Office; the Solicitor, Banker, VATOffice and TaxOffice tables have their own
            // branches in this union.
            strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
            strSql += "Group by N.Name, C.FileAs, C.Email1 ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            // Offices have no Name link, so their Description serves as both the name and FileAs.
            strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email1, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email2, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
            strSql += "Where N.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
            strSql += "J.Email2, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
            strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
            strSql += "inner join Name CN on Cl.NameID=CN.ID ";
            strSql += "Where J.Email2 <> '' ";
            strSql += "and J.Email2 <> ISNULL(Cl.Email1,'') and J.Email2 <> ISNULL(Cl.Email2,'') ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type,  ";
            strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
            strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
            strSql += "FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
            strSql += "Group by N.Name, C.FileAs, C.Email2 ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email2, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' ";
            strSql += "union ";
            // MailSettings addresses are listed under the staff member they belong to, with Source
            // "Staff" and that member's Staff ID.
            strSql += "SELECT DISTINCT S.Name, S.Name as FileAs, M.EMail, 'Ind' as Type, 'Staff' as Source, S.ID FROM MailSettings M ";
            strSql += "inner join Staff S on M.StaffID=S.ID ";
            strSql += "Where M.EMail <> '' ";
            // Group rows carry an empty address and ID 0; their Type "Group" lets the read loop
            // keep them without an address.
            if (boolGroupAlso)
            {
                strSql += "union ";
                strSql += "Select DISTINCT GroupName as Name, GroupName as FileAs, '' as EMail, ";
                strSql += "'Group' as Type, 'EMailGroup' as Source, 0 as ID From EMailGroup ";
            }
            strSql += " ORDER BY N.Name ";

            string strName = "";
            string strFileAs = "";
            string strEmail1 = "";
            string strType = "";
            string strSource = "";
            int intID = 0;
            try
            {
                // Opening an open SqlConnection throws, so an open connection is closed before
                // Open.
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm = new SqlCommand(strSql, sqlConn);
                System.Data.SqlClient.SqlDataReader TempReader = objSQlComm.ExecuteReader();
                // Columns are added only after ExecuteReader succeeds; when the query fails, the
                // returned table has no columns at all, which callers binding by column name must
                // allow for.
                dtbl.Columns.Add("Name", System.Type.GetType("System.String"));
                dtbl.Columns.Add("FileAs", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Email1", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Type", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Source", System.Type.GetType("System.String"));
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));

                // Each value is trimmed on read, so CHAR padding and the trailing space of job
                // labels do not reach the grid.
                while (TempReader.Read())
                {
                    strName = TempReader["Name"].ToString().Trim();
                    strFileAs = TempReader["FileAs"].ToString().Trim();
                    strEmail1 = TempReader["Email1"].ToString().Trim();
                    strType = TempReader["Type"].ToString().Trim();
                    strSource = TempReader["Source"].ToString().Trim();
                    intID = Convert.ToInt32(TempReader["ID"].ToString().Trim());

                    // Individual rows need both a name and an address after trimming; group rows
                    // need only a name, since their address is always empty. E.g. a row whose Name
                    // is NULL reads as an empty string and is dropped.
                    if (strType == "Group")
                    {
                        if (strName.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName, strFileAs, strEmail1, strType, strSource, intID });
                        }
                    }
                    else
                    {
                        if (strName.Length > 0 && strEmail1.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName, strFileAs, strEmail1, strType, strSource, intID });
                        }
                    }
                }
                TempReader.Close();
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            catch (Exception e)
            {
                // Any exception, not only SqlException, is caught here, and its full text
                // including the stack trace is kept.
                strErrMsg = e.ToString();
            }
            return dtbl;
        }

        /// <summary>
        /// Searches the same sources as FetchGridData, MailSettings included but without groups,
        /// keeping rows whose name or address contains strName. Offices match on Description and
        /// jobs on the client's name or the job's own address. Returns the same six columns, or an
        /// empty table with strErrMsg set on error.
        /// </summary>
        public DataTable FetchGridDataNew(string strName)
        {
            DataTable dtbl = new DataTable();
            string strSql = "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email1, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
            // Every branch filters with the same two parameters: @Name against that branch's
            // display name and @Email against its address column.
            strSql += "Where N.Email1 <> '' and (N.Name like @Name or N.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
            strSql += "J.Email1, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
            strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
            strSql += "inner join Name CN on Cl.NameID=CN.ID ";
            strSql += "Where J.Email1 <> '' and (CN.Name like @Name or J.EMail1 like @Email) ";
            strSql += "and J.Email1 <> ISNULL(Cl.Email1,'') and J.Email1 <> ISNULL(Cl.Email2,'') ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type,  ";
            strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
            strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
            strSql += "FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
            strSql += "Group by N.Name, C.FileAs, C.Email1 ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email1, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
            strSql += "Where C.Email1 <> '' and (C.Description  like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and (N.Name like @Name or C.EMail1 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email2, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
            strSql += "Where N.Email2 <> '' and (N.Name like @Name or N.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
            strSql += "J.Email2, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
            strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
            strSql += "inner join Name CN on Cl.NameID=CN.ID ";
            strSql += "Where J.Email2 <> '' and (CN.Name like @Name or J.EMail2 like @Email) ";
            strSql += "and J.Email2 <> ISNULL(Cl.Email1,'') and J.Email2 <> ISNULL(Cl.Email2,'') ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type,  ";
            strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
            strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
            strSql += "FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
            strSql += "Group by N.Name, C.FileAs, C.Email2 ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email2, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
            strSql += "Where C.Email2 <> '' and (C.Description like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and (N.Name like @Name or C.EMail2 like @Email) ";
            strSql += "union ";
            strSql += "SELECT DISTINCT S.Name, S.Name as FileAs, M.EMail, 'Ind' as Type, 'Staff' as Source, S.ID FROM MailSettings M ";
            strSql += "inner join Staff S on M.StaffID=S.ID ";
            strSql += "Where M.EMail <> '' and (S.Name like @Name or M.EMail like @Email) ";
            strSql += " ORDER BY N.Name ";

            string strName1 = "";
            string strFileAs = "";
            string strEmail1 = "";
            string strType = "";
            string strSource = "";
            int intID = 0;
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm = new SqlCommand(strSql, sqlConn);
                
                // Both parameters wrap strName in % wildcards for LIKE, so "ann" matches any name
                // or address containing "ann" anywhere; an empty strName gives "%%", which matches
                // every non-null value.
                objSQlComm.Parameters.AddWithValue("@Name", "%" + strName + "%");
                objSQlComm.Parameters.AddWithValue("@Email", "%" + strName + "%");
               
                
                System.Data.SqlClient.SqlDataReader TempReader = objSQlComm.ExecuteReader();
                dtbl.Columns.Add("Name", System.Type.GetType("System.String"));
                dtbl.Columns.Add("FileAs", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Email1", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Type", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Source", System.Type.GetType("System.String"));
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));

                while (TempReader.Read())
                {
                    strName1 = TempReader["Name"].ToString().Trim();
                    strFileAs = TempReader["FileAs"].ToString().Trim();
                    strEmail1 = TempReader["Email1"].ToString().Trim();
                    strType = TempReader["Type"].ToString().Trim();
                    strSource = TempReader["Source"].ToString().Trim();
                    intID = Convert.ToInt32(TempReader["ID"].ToString().Trim());

                    if (strType == "Group")
                    {
                        if (strName1.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName1, strFileAs, strEmail1, strType, strSource, intID });
                        }
                    }
                    else
                    {
                        if (strName1.Length > 0 && strEmail1.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName1, strFileAs, strEmail1, strType, strSource, intID });
                        }
                    }
                }
                TempReader.Close();
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            catch (Exception e)
            {
                strErrMsg = e.ToString();
            }
            return dtbl;
        }
        /// <summary>
        /// Chooses among three fixed queries by strType: "All" gives the same query as
        /// FetchGridData(bool); "Staff" gives staff Email1 and MailSettings addresses; any other
        /// value gives every non-staff source. boolGroupAlso adds EMailGroup names in each case,
        /// and the read loop and error handling match FetchGridData(bool).
        /// </summary>
        public DataTable FetchGridData(bool boolGroupAlso, string strType)
        {
            DataTable dtbl = new DataTable();
            string strSql;
            // The test is an exact, case-sensitive string comparison: "all" is not "All" and falls
            // through to the non-staff query.
            if (strType == "All")
            {
                strSql = "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email1, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
                strSql += "Where N.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
                strSql += "J.Email1, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
                strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
                strSql += "inner join Name CN on Cl.NameID=CN.ID ";
                strSql += "Where J.Email1 <> '' ";
                strSql += "and J.Email1 <> ISNULL(Cl.Email1,'') and J.Email1 <> ISNULL(Cl.Email2,'') ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type,  ";
                strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
                strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
                strSql += "FROM Contact C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
                strSql += "Group by N.Name, C.FileAs, C.Email1 ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email1, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email1 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email2, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
                strSql += "Where N.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
                strSql += "J.Email2, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
                strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
                strSql += "inner join Name CN on Cl.NameID=CN.ID ";
                strSql += "Where J.Email2 <> '' ";
                strSql += "and J.Email2 <> ISNULL(Cl.Email1,'') and J.Email2 <> ISNULL(Cl.Email2,'') ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type,  ";
                strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
                strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
                strSql += "FROM Contact C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
                strSql += "Group by N.Name, C.FileAs, C.Email2 ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email2, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
                strSql += "inner join Name N on C.NameID=N.ID ";
                strSql += "Where C.Email2 <> '' ";
                strSql += "union ";
                strSql += "SELECT DISTINCT S.Name, S.Name as FileAs, M.EMail, 'Ind' as Type, 'Staff' as Source, S.ID FROM MailSettings M ";
                strSql += "inner join Staff S on M.StaffID=S.ID ";
                strSql += "Where M.EMail <> '' ";
                if (boolGroupAlso)
                {
                    strSql += "union ";
                    strSql += "Select DISTINCT GroupName as Name, GroupName as FileAs, '' as EMail, ";
                    strSql += "'Group' as Type, 'EMailGroup' as Source, 0 as ID From EMailGroup ";
                }
                strSql += " ORDER BY N.Name ";
            }
            else
            {
                if (strType == "Staff")
                {
                    // Staff Email1 is taken here without the non-empty filter the other branches
                    // use, and Staff Email2 is not taken; empty addresses are dropped later by the
                    // read loop, which needs a non-empty address for individual rows.
                    strSql = "SELECT DISTINCT N.Name, N.Name as FileAs, N.Email1, 'Ind' as Type, 'Staff' as Source, N.ID FROM Staff N ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT S.Name, S.Name as FileAs, M.EMail, 'Ind' as Type, 'Staff' as Source, S.ID FROM MailSettings M ";
                    strSql += "inner join Staff S on M.StaffID=S.ID ";
                    strSql += "Where M.EMail <> '' ";
                    if (boolGroupAlso)
                    {
                        strSql += "union ";
                        strSql += "Select DISTINCT GroupName as Name, GroupName as FileAs, '' as EMail, ";
                        strSql += "'Group' as Type, 'EMailGroup' as Source, 0 as ID From EMailGroup ";
                    }
                    strSql += " ORDER BY N.Name ";
                }
                else
                {
                    // Any strType other than "All" or "Staff" lands here, e.g. "Client", and gets
                    // clients, jobs, suppliers, contacts, solicitors, bankers, offices, VAT and
                    // tax offices on both address columns, not only the type named.
                    strSql = "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
                    strSql += "J.Email1, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
                    strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
                    strSql += "inner join Name CN on Cl.NameID=CN.ID ";
                    strSql += "Where J.Email1 <> '' ";
                    strSql += "and J.Email1 <> ISNULL(Cl.Email1,'') and J.Email1 <> ISNULL(Cl.Email2,'') ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type,  ";
                    strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
                    strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
                    strSql += "FROM Contact C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
                    strSql += "Group by N.Name, C.FileAs, C.Email1 ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email1, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email1, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email1 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Client' as Source, C.ID FROM Client C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT CN.Name +' (' +J.Name+') ' as Name, CN.Name +' (' +J.Name+') ' as FileAs, ";
                    strSql += "J.Email2, 'Ind' as Type, 'Job' as Source, J.ID FROM Job J ";
                    strSql += "inner join Client Cl on J.ClientID=Cl.ID ";
                    strSql += "inner join Name CN on Cl.NameID=CN.ID ";
                    strSql += "Where J.Email2 <> '' ";
                    strSql += "and J.Email2 <> ISNULL(Cl.Email1,'') and J.Email2 <> ISNULL(Cl.Email2,'') ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Supplier' as Source, C.ID FROM Supplier C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type,  ";
                    strSql += "Source  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.Type) ELSE 'Contact' END, ";
                    strSql += "ID  = CASE WHEN Count(C.RefID) = 1 THEN Min(C.RefID) ELSE 0 END ";
                    strSql += "FROM Contact C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "and C.ContactType not in ('Banker','Solicitor','Tax Office', 'VAT Office' ) ";
                    strSql += "Group by N.Name, C.FileAs, C.Email2 ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Solicitor' as Source, C.ID FROM Solicitor C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'Banker' as Source, C.ID FROM Banker C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT C.Description as Name, C.Description as FileAs, C.Email2, 'Ind' as Type, 'Office' as Source, C.ID FROM Office C ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'VATOffice' as Source, C.ID FROM VATOffice C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    strSql += "union ";
                    strSql += "SELECT DISTINCT N.Name, C.FileAs, C.Email2, 'Ind' as Type, 'TaxOffice' as Source, C.ID FROM TaxOffice C ";
                    strSql += "inner join Name N on C.NameID=N.ID ";
                    strSql += "Where C.Email2 <> '' ";
                    if (boolGroupAlso)
                    {
                        strSql += "union ";
                        strSql += "Select DISTINCT GroupName as Name, GroupName as FileAs, '' as EMail, ";
                        strSql += "'Group' as Type, 'EMailGroup' as Source, 0 as ID From EMailGroup ";
                    }
                    strSql += " ORDER BY N.Name ";
                }
            }
            string strName = "";
            string strFileAs = "";
            string strEmail1 = "";
            string strType1 = "";
            string strSource = "";
            int intID = 0;
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm = new SqlCommand(strSql, sqlConn);
                System.Data.SqlClient.SqlDataReader TempReader = objSQlComm.ExecuteReader();
                dtbl.Columns.Add("Name", System.Type.GetType("System.String"));
                dtbl.Columns.Add("FileAs", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Email1", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Type", System.Type.GetType("System.String"));
                dtbl.Columns.Add("Source", System.Type.GetType("System.String"));
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));

                while (TempReader.Read())
                {
                    strName = TempReader["Name"].ToString().Trim();
                    strFileAs = TempReader["FileAs"].ToString().Trim();
                    strEmail1 = TempReader["Email1"].ToString().Trim();
                    strType1 = TempReader["Type"].ToString().Trim();
                    strSource = TempReader["Source"].ToString().Trim();
                    intID = Convert.ToInt32(TempReader["ID"].ToString().Trim());

                    if (strType1 == "Group")
                    {
                        if (strName.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName, strFileAs, strEmail1, strType1, strSource, intID });
                        }
                    }
                    else
                    {
                        if (strName.Length > 0 && strEmail1.Length > 0)
                        {
                            dtbl.Rows.Add(new object[] { strName, strFileAs, strEmail1, strType1, strSource, intID });
                        }
                    }
                }
                TempReader.Close();
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            catch (Exception e)
            {
                strErrMsg = e.ToString();
            }
            return dtbl;
        }
        /// <summary>
        /// Builds the SMS recipient list: names with Mobile1 or Mobile2 numbers from staff,
        /// clients, jobs, suppliers, contacts, solicitors, bankers, VAT and tax offices, offices
        /// through Mobile2, plus SMSGroup names when boolGroupAlso is true. Returns Name, Mobile1
        /// and Type columns sorted by name; errors leave strErrMsg set.
        /// </summary>
        public DataTable FetchMobileNos(bool boolGroupAlso)
		{
			DataTable dtbl=new DataTable();
			// This first SELECT fixes the result column names as Name, Mobile1 and Type for every
			// branch of the union.
			string strSql="SELECT DISTINCT S.Name,S.Mobile1, 'Ind' as Type FROM Staff S ";
			strSql+="Where S.Mobile1 <> '' ";
			strSql+="union ";
            strSql += "SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Mobile1 <> '' ";
            strSql += "union ";
            // Job numbers are listed under the client's name rather than the job's, so a client
            // and its job sharing one number collapse into a single row through UNION.
            strSql += "SELECT DISTINCT N.Name,J.Mobile1, 'Ind' as Type FROM Job J ";
            strSql += "inner join Client C on J.ClientID=C.ID ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where J.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM Supplier C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM Contact C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM Solicitor C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM Banker C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM VATOffice C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile1, 'Ind' as Type FROM TaxOffice C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile1 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT S.Name,S.Mobile2, 'Ind' as Type FROM Staff S ";
			strSql+="Where S.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM Client C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,J.Mobile2, 'Ind' as Type FROM Job J ";
            strSql += "inner join Client C on J.ClientID=C.ID ";
            strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where J.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM Supplier C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM Contact C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM Solicitor C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM Banker C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			// Offices have no Name link, so the Description is used as the name.
			strSql+="SELECT DISTINCT C.Description as Name,C.Mobile2, 'Ind' as Type FROM Office C ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM VATOffice C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			strSql+="union ";
			strSql+="SELECT DISTINCT N.Name,C.Mobile2, 'Ind' as Type FROM TaxOffice C ";
			strSql+="inner join Name N on C.NameID=N.ID ";
			strSql+="Where C.Mobile2 <> '' ";
			if (boolGroupAlso)
			{
				strSql+="union ";
				// The group branch aliases its number column "Mobile", but a union takes its
				// column names from the first SELECT, so the reader still finds it as Mobile1.
				strSql+="Select DISTINCT GroupName as Name, '' as Mobile, ";
				strSql+="'Group' as Type From SMSGroup ";
			}
			strSql+="ORDER BY Name ";

			string strName="";
			string strMobile="";
			string strType="";
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open)
					sqlConn.Close();
				sqlConn.Open();
				objSQlComm = new SqlCommand(strSql, sqlConn);
				System.Data.SqlClient.SqlDataReader TempReader  = objSQlComm.ExecuteReader();
				dtbl.Columns.Add("Name",System.Type.GetType("System.String"));
				dtbl.Columns.Add("Mobile1",System.Type.GetType("System.String"));
				dtbl.Columns.Add("Type",System.Type.GetType("System.String"));

				while(TempReader.Read())
				{
					strName=TempReader["Name"].ToString().Trim();
					strMobile=TempReader["Mobile1"].ToString().Trim();
					strType=TempReader["Type"].ToString().Trim();
					// Groups are kept with only a name, since their number is always empty;
					// individuals need both a name and a number after trimming.
					if (strType=="Group")
					{
						if (strName.Length>0)
						{
							dtbl.Rows.Add(new object[]{strName,strMobile,strType});
						}
					}
					else
					{
						if (strName.Length>0 && strMobile.Length>0)
						{
							dtbl.Rows.Add(new object[]{strName,strMobile,strType});
						}
					}
				}
				TempReader.Close();
				sqlConn.Close();
				objSQlComm.Dispose();
			}
			catch(Exception e)
			{
				strErrMsg=e.ToString(); 
			}
			return dtbl;
		}
        /// <summary>
        /// Turns a recipient name into an address. When FindEMailAddress finds any address for that
        /// exact name, the first one is returned; otherwise the input comes back unchanged, so an
        /// input that is already an address and matches no name passes straight through. With
        /// several addresses and no ORDER BY, which comes first is up to the server.
        /// </summary>
        public string ValidateEMailAddress(string strEMailAddress)
        {
            DataTable dtbl = FindEMailAddress(strEMailAddress);
            int recCount = dtbl.Rows.Count;
            if (recCount > 0)
                return dtbl.Rows[0]["Email1"].ToString();
            return strEMailAddress;
        }
        /// <summary>
        /// Returns, in a single Email1 column, every non-empty Email1 and Email2 stored for records
        /// whose name equals strRecipientName exactly: staff by Name, offices by Description, the
        /// rest through the Name table. Jobs and MailSettings are not searched. On error the table
        /// may lack its column and strErrMsg holds the exception text.
        /// </summary>
        public DataTable FindEMailAddress(string strRecipientName)
        {
            DataTable dtbl = new DataTable();
            string strEmail1;
            string strSql = "SELECT DISTINCT S.Email1 FROM Staff S ";
            strSql += "Where S.Email1 <> '' and S.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM Office C ";
            strSql += "Where C.Email1 <> '' and C.Description = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email1 FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email1 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT S.Email2 FROM Staff S ";
            strSql += "Where S.Email2 <> '' and S.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Client C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Supplier C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Contact C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Solicitor C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Banker C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM Office C ";
            strSql += "Where C.Email2 <> '' and C.Description = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM VATOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";
            strSql += "union ";
            strSql += "SELECT DISTINCT C.Email2 FROM TaxOffice C ";
            strSql += "inner join Name N on C.NameID=N.ID ";
            strSql += "Where C.Email2 <> '' and N.Name = @pName ";

            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm = new SqlCommand(strSql, sqlConn);
                // One parameter serves every branch that refers to @pName; AddCharParameter turns
                // a null name into an empty string.
                AddCharParameter(objSQlComm, "@pName", strRecipientName);
                System.Data.SqlClient.SqlDataReader TempReader = objSQlComm.ExecuteReader();
               
                // The column is named Email1 because a union takes its names from the first
                // SELECT, whose S.Email1 also carries the Email2 values.
                dtbl.Columns.Add("Email1", System.Type.GetType("System.String"));
                while (TempReader.Read())
                {
                    strEmail1 = TempReader["Email1"].ToString().Trim();
                    if (strEmail1.Length > 0)
                    {
                        dtbl.Rows.Add(new object[] { strEmail1 });
                    }
                }
                TempReader.Close();
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            catch (Exception e)
            {
                strErrMsg = e.ToString();
            }
            return dtbl;
        }
        /// <summary>
        /// Loads the row named by ID into the fields. A positive ID with no row returns false
        /// before anything changes; otherwise the fields are cleared first, so a column the query
        /// leaves unfilled keeps its default. With ID 0 or below the HasData answer is ignored and
        /// the method goes on to query. Returns false with ErrorMsg set on SqlException.
        /// </summary>
        public bool FetchData()
		{
			if (!HasData() && ID>0) return false;

			// InitializeFieldValue also clears ErrorMsg, so any message HasData has just stored is
			// lost at this point.
			InitializeFieldValue();
			string strSQL; 
			System.Data.SqlClient.SqlDataReader objSqlDr = null;
			try
			{
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
				// SELECT * reads every column; only the columns mapped below are copied into
				// fields, and the rest are ignored.
				strSQL = "SELECT * FROM Address WHERE ID = @AddrID";
				objSQlComm = new System.Data.SqlClient.SqlCommand(strSQL, sqlConn);
                objSQlComm.Parameters.Add(new SqlParameter("@AddrID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddrID"].Value = intID;
				objSQlComm.Connection.Open();
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr!=null)
				{
					while (objSqlDr.Read()) 
					{
						// A NULL column reads as an empty string, so the Length test maps a NULL
						// key to 0 instead of passing an empty string to Convert.ToInt32.
						if (objSqlDr["RefID"].ToString().Length > 0)
						    RefID = Convert.ToInt32(objSqlDr["RefID"].ToString());
						else
							RefID = 0;
						// Text columns pass through StripSpaces, which removes CHAR padding and
						// turns a null string into an empty one.
						Address11 = StripSpaces(objSqlDr["Addr11"].ToString());
						Address12 = StripSpaces(objSqlDr["Addr12"].ToString());
						Address13 = StripSpaces(objSqlDr["Addr13"].ToString());
						Address14 = StripSpaces(objSqlDr["Addr14"].ToString());
						if (objSqlDr["CityID1"].ToString().Length > 0)
						    CityID1 = Convert.ToInt32(objSqlDr["CityID1"].ToString());
						else
							CityID1 = 0;
						City1 = StripSpaces(objSqlDr["City1"].ToString());
						if (objSqlDr["CountyID1"].ToString().Length > 0)
						    CountyID1 = Convert.ToInt32(objSqlDr["CountyID1"].ToString());
						else
							CountyID1 = 0;
						County1 = StripSpaces(objSqlDr["County1"].ToString());
						PostCode1 = StripSpaces(objSqlDr["PostCode1"].ToString());
						if (objSqlDr["CountryID1"].ToString().Length > 0)
						    CountryID1 = Convert.ToInt32(objSqlDr["CountryID1"].ToString());
						else 
							CountryID1 =0;
						Country1 = StripSpaces(objSqlDr["Country1"].ToString());
						Assigned = StripSpaces(objSqlDr["Assigned"].ToString());
					}
					objSqlDr.Close();
					sqlConn.Close();
					objSQlComm.Dispose();
					// Returns true whenever the query ran, whether or not a row was read.
					return true;
				}
				sqlConn.Close();
				objSQlComm.Dispose();
				return false;
			}
			catch(SqlException e)
			{
				ErrorMsg = e.Message.ToString();
				sqlConn.Close();
				objSQlComm.Dispose();
				return false;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Trims the value; a null input makes Trim throw, and the catch turns that into an empty
		/// string.
		/// </summary>
		private string StripSpaces(string strValue) 
		{ 
			string strVal;
			try 
			{ 
				strVal=strValue.Trim(); 
			} 
			catch 
			{ 
				strVal=""; 
			} 
			return strVal; 
		}
		
		/// <summary>
		/// Finds the ID of the row carrying the current RefID, the random number GenerateID drew
		/// for the insert. Returns 0 when no row has that RefID and -1 on SqlException, so callers
		/// can tell "not found" from "failed". If several rows share the RefID, the first returned
		/// wins; the ID property is not changed.
		/// </summary>
		public int GetID()
		{
			int curID=0;
			string strSQL; 
			System.Data.SqlClient.SqlDataReader objSqlDr = null;
			try
			{
				if (sqlConn.State != System.Data.ConnectionState.Closed)
				{
					sqlConn.Close();
				}
				strSQL = "SELECT ID FROM Address WHERE RefID = @RefID";
				objSQlComm = new SqlCommand(strSQL, sqlConn);
                objSQlComm.Parameters.Add(new SqlParameter("@RefID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@RefID"].Value = intRefID;
				objSQlComm.Connection.Open();
				objSqlDr = objSQlComm.ExecuteReader();
				if (objSqlDr!=null)
				{
					if (objSqlDr.Read()) 
						curID = Convert.ToInt32(objSqlDr["ID"].ToString());
					objSqlDr.Close();
				}
				sqlConn.Close();
				objSQlComm.Dispose();
				return curID;
			}
			catch(SqlException e)
			{
				ErrorMsg = e.Message.ToString();
				sqlConn.Close();
				objSQlComm.Dispose();
				return -1;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Writes every field except RefID and the Created columns to the row named by ID inside a
		/// transaction, stamping LastChangedBy and LastChangedOn. The count of affected rows is
		/// ignored, so an ID with no row still commits and returns true. On SqlException it rolls
		/// back when a transaction was begun, sets ErrorMsg and returns false.
		/// </summary>
		public bool UpdateData()
		{
			sqlTran = null;
			if (!ValidateData()) 
			{
				return false;
			}

			try
			{
				// Unlike InsertData, an open connection is kept as it is rather than closed and
				// reopened.
				if (sqlConn.State == System.Data.ConnectionState.Closed)
				{
					sqlConn.Open();
				}

				//starting a new transaction
				sqlTran = sqlConn.BeginTransaction();
				objSQlComm=new System.Data.SqlClient.SqlCommand();
				objSQlComm.Connection=sqlConn;
				objSQlComm.Transaction = sqlTran;

                string strSQL = "UPDATE Address SET ";
                strSQL = strSQL + "Addr11 = @Addr11, Addr12 = @Addr12, Addr13 = @Addr13, Addr14 = @Addr14, ";
                strSQL = strSQL + "CityID1 = @CityID1, City1 = @City1, CountyID1 = @CountyID1, County1 = @County1, ";
                strSQL = strSQL + "PostCode1 = @PostCode1, CountryID1 = @CountryID1, Country1 = @Country1, ";
                strSQL = strSQL + "Assigned = @Assigned, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL = strSQL + "WHERE ID = @AddrKey";
				objSQlComm.CommandText = strSQL;

			    AddCharParameter(objSQlComm, "@Addr11", Address11);
				AddCharParameter(objSQlComm, "@Addr12", Address12);
				AddCharParameter(objSQlComm, "@Addr13", Address13);
				AddCharParameter(objSQlComm, "@Addr14", Address14);
				AddIntParameter(objSQlComm, "@CityID1", CityID1);
				AddCharParameter(objSQlComm, "@City1", City1);
				AddIntParameter(objSQlComm, "@CountyID1", CountyID1);
				AddCharParameter(objSQlComm, "@County1", County1);
				AddCharParameter(objSQlComm, "@PostCode1", PostCode1);
                AddIntParameter(objSQlComm, "@CountryID1", CountryID1);
                AddCharParameter(objSQlComm, "@Country1", Country1);
				AddCharParameter(objSQlComm, "@Assigned", Assigned);
				AddIntParameter(objSQlComm, "@LastChangedBy", UserID);
				AddDateParameter(objSQlComm, "@LastChangedOn", DateTime.Now);
		        AddIntParameter(objSQlComm, "@AddrKey", ID);
				objSQlComm.ExecuteNonQuery();
				sqlTran.Commit();
				sqlConn.Close();
				objSQlComm.Dispose();
				return true;
			}
			catch(SqlException e)
			{
				ErrorMsg = e.Message.ToString();
				if (sqlTran != null)
					sqlTran.Rollback();
				sqlConn.Close();
				if (objSQlComm != null)
					objSQlComm.Dispose();
				return false;
			}

			finally
			{
			}

		}

		/// <summary>
		/// Adds a DateTime parameter. A value whose Year is 1, such as default(DateTime) or
		/// DateTime.MinValue, goes in as NULL, since the SQL datetime type starts at 1753; e.g. new
		/// DateTime(1, 1, 1) becomes DBNull while DateTime.Now goes in as it is.
		/// </summary>
		private void AddDateParameter(System.Data.SqlClient.SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = dtValue.Year>1 ? dtValue : Convert.DBNull;
		}
		/// <summary>
		/// Adds a Char-typed parameter. A null value becomes an empty string, so a null property
		/// still produces a parameter rather than leaving the name unbound.
		/// </summary>
		private void AddCharParameter(System.Data.SqlClient.SqlCommand objCmd, string strParameterName, string strValue)
		{
            if (strValue == null)
            {
                objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.Char));
                objCmd.Parameters[strParameterName].Value = "";
            }
            else
            {
                strValue.Trim();
                objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.Char));
                objCmd.Parameters[strParameterName].Value = strValue.Length > 0 ? strValue : "";
            }
        }
		/// <summary>
		/// Adds an Int parameter with the value as given; 0 goes in as 0, not NULL, so the lookup
		/// ID columns hold 0 for "none" after an insert.
		/// </summary>
		private void AddIntParameter(System.Data.SqlClient.SqlCommand objCmd, string strParameterName, int iValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = iValue;
		}

		/// <summary>
		/// Deletes the row named by ID in its own transaction. It does not consult
		/// IsAddressDeletable, so callers that need the reference checks run that first. Returns
		/// true even when no row had that ID; on SqlException it rolls back, sets ErrorMsg and
		/// returns false.
		/// </summary>
		public bool DeleteData()
		{
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Closed)
				{
					sqlConn.Open();
				}

				//starting a new transaction
				sqlTran = sqlConn.BeginTransaction();
				objSQlComm=new System.Data.SqlClient.SqlCommand();
				objSQlComm.Connection=sqlConn;
				objSQlComm.Transaction = sqlTran;

				// Only the Address row is deleted; rows elsewhere that still hold this ID in their
				// address columns are not changed here.
				string strSQL = "DELETE FROM Address WHERE ID = @AddressKey";
				objSQlComm.CommandText = strSQL;
				objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
				objSQlComm.Parameters["@AddressKey"].Value = intID;

				objSQlComm.ExecuteNonQuery();
				sqlTran.Commit();
				sqlConn.Close();
				objSQlComm.Dispose();
				return true;
			}
			catch(SqlException e)
			{
				ErrorMsg = e.Message.ToString();
				sqlTran.Rollback();
				sqlConn.Close();
				objSQlComm.Dispose();
				return false;
			}

			finally
			{
			}

		}

        /// <summary>
        /// Applies the same checks in the same order as IsAddressDeletable, except that AddressLink
        /// is tested with IsAddressExistsRAP, which counts every AddressLink row for this address,
        /// rather than with IsAddressExistsRAPForADDRESSLink.
        /// </summary>
        public bool OLDIsAddressDeletable(string strOption)
        {
            if (IsAddressExists("Client"))
            {
                if (strOption == "Client")
                {
                    if (GetAddressCount("Client") > 1)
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
            if (IsAddressExists("Staff"))
            {
                if (strOption == "Staff")
                {
                    if (GetAddressCount("Staff") > 1)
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
            if (IsAddressExists("Supplier"))
            {
                if (strOption == "Supplier")
                {
                    if (GetAddressCount("Supplier") > 1)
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
            if (IsAddressExists("Job"))
            {
                if (strOption == "Job")
                {
                    if (GetAddressCount("Job") > 1)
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
            if (IsAddressExists("RecurringJob"))
            {
                if (strOption == "RecurringJob")
                {
                    if (GetAddressCount("RecurringJob") > 1)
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
            if (IsAddressExists("Banker"))
            {
                if (strOption == "Banker")
                {
                    if (GetAddressCount("Banker") > 1)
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
            if (IsAddressExists("Solicitor"))
            {
                if (strOption == "Solicitor")
                {
                    if (GetAddressCount("Solicitor") > 1)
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
            if (IsAddressExists("Office"))
            {
                if (strOption == "Office")
                {
                    if (GetAddressCount("Office") > 1)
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
            if (IsAddressExists("TaxOffice"))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetAddressCount("TaxOffice") > 1)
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
            if (IsAddressExists("VATOffice"))
            {
                if (strOption == "VATOffice")
                {
                    if (GetAddressCount("VATOffice") > 1)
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
            if (IsAddressExists("Contact"))
            {
                if (strOption == "Contact")
                {
                    if (GetAddressCount("Contact") > 1)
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
            if (IsAddressExists("Settings"))
            {
                if (strOption == "Settings")
                {
                    if (GetAddressCount("Settings") > 1)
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
            if (PTaxUser)
            {
                if (tablesExist[0])
                    if (IsAddressExistsPCTax("PTaxPersonalInfo"))
                    {
                        ErrorMsg = "Address already exists for PTaxPersonalInfo, cannot delete";
                        return false;
                    }
            }
            if (CTaxUser)
            {
                if (tablesExist[1]) 
                    if (IsAddressExistsPCTax("CTaxPersonalInfo"))
                    {
                        ErrorMsg = "Address already exists for CTaxPersonalInfo, cannot delete";
                        return false;
                    }
            }
            if (RAPUser)
            {
                if (tablesExist[2])
                {
                    if (IsAddressExistsRAP("Customer_SupplierMaster"))
                    {
                        ErrorMsg = "Address already exists for Customer_SupplierMaster, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[3])
                {
                    if (IsAddressExistsRAP("AddressLink"))
                    {
                        ErrorMsg = "Address already exists for AddressLink, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[4])
                {
                    if (IsAddressExistsRAP("RAPSuppliers"))
                    {
                        ErrorMsg = "Address already exists for RAPSuppliers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[5])
                {
                    if (IsAddressExistsRAP("RAPCustomers"))
                    {
                        ErrorMsg = "Address already exists for RAPCustomers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[6])
                {
                    if (IsAddressExistsRAP("RAPOfficers"))
                    {
                        ErrorMsg = "Address already exists for RAPOfficers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[7])
                {
                    if (IsAddressExistsRAP("RAPShareholders"))
                    {
                        ErrorMsg = "Address already exists for RAPShareholders, cannot delete";
                        return false;
                    }
                }
                if (IsAddressExistsRAP("RAPAccountingYear"))
                    {
                        ErrorMsg = "Address already exists for RAPAccountingYear, cannot delete";
                        return false;
                    }
                if (tablesExist[8])
                {
                    if (IsAddressExistsRAP("RAPSettings"))
                    {
                        ErrorMsg = "Address already exists for RAPSettings, cannot delete";
                        return false;
                    }
                }
            }
            return true;
        } 

        /// <summary>
        /// Decides whether the address in ID may be deleted, given strOption, the table of the
        /// record being edited. Owning tables are checked in a fixed order, and the first hit sets
        /// ErrorMsg and returns false, so only one reason is reported. In the table named by
        /// strOption one referencing row, the record itself, is allowed. E.g. strOption "Client"
        /// with the address on two Client rows fails with the "other Clients" message; on one
        /// Client row and one Staff row it fails on Staff.
        /// </summary>
        public bool IsAddressDeletable(string strOption)
        {
            // IsAddressExists reports true when its query fails, so a database error here blocks
            // deletion rather than allowing it.
            if (IsAddressExists("Client"))
            {
                if (strOption == "Client")
                {
                    if (GetAddressCount("Client") > 1)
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
            if (IsAddressExists("Staff"))
            {
                if (strOption == "Staff")
                {
                    if (GetAddressCount("Staff") > 1)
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
            if (IsAddressExists("Supplier"))
            {
                if (strOption == "Supplier")
                {
                    if (GetAddressCount("Supplier") > 1)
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
            if (IsAddressExists("Job"))
            {
                if (strOption == "Job")
                {
                    if (GetAddressCount("Job") > 1)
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
            if (IsAddressExists("RecurringJob"))
            {
                if (strOption == "RecurringJob")
                {
                    if (GetAddressCount("RecurringJob") > 1)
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
            if (IsAddressExists("Banker"))
            {
                if (strOption == "Banker")
                {
                    if (GetAddressCount("Banker") > 1)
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
            if (IsAddressExists("Solicitor"))
            {
                if (strOption == "Solicitor")
                {
                    if (GetAddressCount("Solicitor") > 1)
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
            if (IsAddressExists("Office"))
            {
                if (strOption == "Office")
                {
                    if (GetAddressCount("Office") > 1)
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
            if (IsAddressExists("TaxOffice"))
            {
                if (strOption == "TaxOffice")
                {
                    if (GetAddressCount("TaxOffice") > 1)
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
            if (IsAddressExists("VATOffice"))
            {
                if (strOption == "VATOffice")
                {
                    if (GetAddressCount("VATOffice") > 1)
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
            if (IsAddressExists("Contact"))
            {
                if (strOption == "Contact")
                {
                    if (GetAddressCount("Contact") > 1)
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
            if (IsAddressExists("Settings"))
            {
                if (strOption == "Settings")
                {
                    if (GetAddressCount("Settings") > 1)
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
            // Runs only when PTaxUser is set and tablesExist[0] marks PTaxPersonalInfo as present;
            // with either one false, the table is skipped.
            if (PTaxUser)
            {
                if (tablesExist[0])
                    if (IsAddressExistsPCTax("PTaxPersonalInfo"))
                    {
                        ErrorMsg = "Address already exists for PTaxPersonalInfo, cannot delete";
                        return false;
                    }
            }
            if (CTaxUser)
            {
                if (tablesExist[1])
                    if (IsAddressExistsPCTax("CTaxPersonalInfo"))
                    {
                        ErrorMsg = "Address already exists for CTaxPersonalInfo, cannot delete";
                        return false;
                    }
            }
            // Each of these tables is checked only when its tablesExist entry is true, except
            // RAPAccountingYear, which is checked whenever RAPUser is set.
            if (RAPUser)
            {
                if (tablesExist[2])
                {
                    if (IsAddressExistsRAP("Customer_SupplierMaster"))
                    {
                        ErrorMsg = "Address already exists for Customer_SupplierMaster, cannot delete";
                        return false;
                    }
                }
                // Tested through IsAddressExistsRAPForADDRESSLink, which counts only links from
                // records that do not themselves carry this address in AddrID1 to AddrID3.
                if (tablesExist[3])
                {
                    if (IsAddressExistsRAPForADDRESSLink())
                    {
                        ErrorMsg = "Address already exists for AddressLink, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[4])
                {
                    if (IsAddressExistsRAP("RAPSuppliers"))
                    {
                        ErrorMsg = "Address already exists for RAPSuppliers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[5])
                {
                    if (IsAddressExistsRAP("RAPCustomers"))
                    {
                        ErrorMsg = "Address already exists for RAPCustomers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[6])
                {
                    if (IsAddressExistsRAP("RAPOfficers"))
                    {
                        ErrorMsg = "Address already exists for RAPOfficers, cannot delete";
                        return false;
                    }
                }
                if (tablesExist[7])
                {
                    if (IsAddressExistsRAP("RAPShareholders"))
                    {
                        ErrorMsg = "Address already exists for RAPShareholders, cannot delete";
                        return false;
                    }
                }
                if (IsAddressExistsRAP("RAPAccountingYear"))
                {
                    ErrorMsg = "Address already exists for RAPAccountingYear, cannot delete";
                    return false;
                }
                if (tablesExist[8])
                {
                    if (IsAddressExistsRAP("RAPSettings"))
                    {
                        ErrorMsg = "Address already exists for RAPSettings, cannot delete";
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the RefType of the first AddressLink row for this address and maps it: "Banker",
        /// "Solicitor" and "Client" come back as they are, and any other value, including an empty
        /// string when there is no row, becomes "Contact". When an exception occurs, the value read
        /// so far is returned, an empty string if nothing was read.
        /// </summary>
        private string OLDCheckRefType()
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql = "";
            string strRefType = "";
            strSql = "select * from Addresslink where   AddrID = @AddressKey";

            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                   strRefType= objSqlDr["RefType"].ToString();
                 }
                objSqlDr.Close();
                    objSQlComm.Connection.Close();
                    objSQlComm.Dispose();
                if (strRefType == "Banker")
                {
                    strRefType = "Banker";
                }
                else if (strRefType == "Solicitor")
                {
                    strRefType = "Solicitor";
                }
                else if (strRefType == "Client")
                    strRefType = "Client";
                else
                    strRefType = "Contact";

            }
            catch (Exception e)
            {
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
            }
            return strRefType;
        }

        /// <summary>
        /// Returns true when some AddressLink row for this address comes from a record that does
        /// not itself reference the address. For each RefType found by CheckRefType it queries the
        /// table of that name, with "Officers" mapped to Contact. It stops at the first positive
        /// count; no links gives false, and any exception gives true.
        /// </summary>
        private bool IsAddressExistsRAPForADDRESSLink()
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql = "";
            string strTable="";
            string strRefType="";
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            al=CheckRefType();
            for (int i = 0; i < al.Count; i++)
            {
                 strRefType= Convert.ToString(al[i]);
                strTable=strRefType;
                if(strRefType=="Officers")
                    strTable="Contact";
                // E.g. with ID 42 and a link (RefType "Client", RefID 7, AddrID 42): if Client 7
                // has AddrID1 = 42 the link is not counted; if its address columns hold 10, 11 and
                // NULL it is. The table name is bracket-quoted with any ] doubled, so it stays one
                // identifier.
                strSql = "select COUNT(*) AS RECCOUNT from Addresslink where Reftype = @RefType and RefID  in (select ID from [" + strTable.Replace("]", "]]") + "] c where (c.AddrID1!=@AddressKey or c.AddrID1 is null) and (c.AddrID2!=@AddressKey or c.AddrID2 is null) and (c.AddrID3!=@AddressKey or c.AddrID3 is null)) and  AddrID = @AddressKey ";

                try
                {
                    objSQlComm = new SqlCommand(strSql, sqlConn);
                    if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                    {
                        objSQlComm.Connection.Close();
                    }
                    objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                    objSQlComm.Parameters["@AddressKey"].Value = this.intID;
                    objSQlComm.Parameters.Add(new SqlParameter("@RefType", System.Data.SqlDbType.VarChar));
                    objSQlComm.Parameters["@RefType"].Value = strRefType;

                    objSQlComm.Connection.Open();
                    objSqlDr = objSQlComm.ExecuteReader();

                    if (objSqlDr.Read())
                    {
                        recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                    }
                    objSqlDr.Close();
                    objSQlComm.Connection.Close();
                    objSQlComm.Dispose();
                    // recCount is replaced, never summed, so the result reflects the last RefType
                    // queried; the break keeps it at the first positive count.
                    if (recCount > 0)
                    {
                        break;
                    }
                    
                }
                catch (Exception e)
                {
                    // A failure in any iteration ends the method with true, the same answer as a
                    // found link, so a query error blocks deletion.
                    objSQlComm.Connection.Close();
                    objSQlComm.Dispose();
                    return true;
                }
            }
            if (recCount > 0)
                return true;
            else
                return false;
        }

         /// <summary>
         /// Lists the RefType of every AddressLink row for this address, one entry per row, so a
         /// type linked twice appears twice and the caller queries it twice. On an exception it
         /// returns what it collected so far.
         /// </summary>
         private System.Collections.ArrayList CheckRefType()
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql = "";
            string strRefType = "";
            System.Collections.ArrayList al = new System.Collections.ArrayList();
            strSql = "select * from Addresslink where   AddrID = @AddressKey";

            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                while (objSqlDr.Read())
                {
                    al.Add(objSqlDr["RefType"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();

            }
            catch (Exception e)
            {
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
            }
            return al;
        }
        /// <summary>
        /// Returns false when some Client link in AddressLink for this address points at a RefID no
        /// longer present in Client; otherwise returns whether any AddressLink row references the
        /// address at all. On an exception it sets ErrorMsg and returns false.
        /// </summary>
        private bool CheckForClient()
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql="";
            strSql = "select COUNT(*) AS RECCOUNT from Addresslink where Reftype = 'Client' and RefID not in (select ID from Client) and   AddrID = @AddressKey";

            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                    recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                if (recCount > 0)
                    return false;
                return IsAddressExistsRAP("AddressLink");
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Counts rows of strTableName that reference ID. Staff is searched in AddrID1 and AddrID2
        /// only, Client in AddrID1 to AddrID6, and every other table in AddrID1 to AddrID3. Any
        /// exception, a bad table name included, sets ErrorMsg and returns true, so the deletable
        /// checks treat a failed query as a reference.
        /// </summary>
        private bool IsAddressExists(string strTableName)
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql;
            // E.g. "Client" yields "Where AddrID1 = @AddressKey or AddrID2 = @AddressKey or
            // AddrID3 = @AddressKey or AddrID4 ... or AddrID6 = @AddressKey"; one parameter serves
            // every occurrence.
            strSql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            if (strTableName != "Staff") strSql += " or AddrID3 = @AddressKey";
            if (strTableName == "Client") strSql += " or AddrID4 = @AddressKey or AddrID5 = @AddressKey or AddrID6 = @AddressKey";
            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                    recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                if      (recCount > 0)
                        return true;
                else
                        return false;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return true;
            }
        }
        /// <summary>
        /// Counts rows in one of the RAPUser tables that reference ID, choosing the column by
        /// table: AddrID for Customer_SupplierMaster, AddressLink, RAPSuppliers and RAPCustomers;
        /// AddressID1 for RAPOfficers and RAPShareholders; AuditorAddrID1 for RAPAccountingYear;
        /// PracAddrID for RAPSettings. Any other name leaves the WHERE clause empty, the query
        /// fails, and the catch returns true with ErrorMsg set.
        /// </summary>
        private bool IsAddressExistsRAP(string strTableName)
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql;
            strSql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where ";
            if (strTableName == "Customer_SupplierMaster" || strTableName == "AddressLink" || strTableName == "RAPSuppliers" || strTableName == "RAPCustomers")
            {
                strSql += "  AddrID = @AddressKey";
            }
            else if (strTableName == "RAPOfficers" || strTableName == "RAPShareholders")
            {
                strSql += "  AddressID1 = @AddressKey";
            }
            else if (strTableName == "RAPAccountingYear")
            {
                strSql += "  AuditorAddrID1 = @AddressKey";
            }
            else if (strTableName == "RAPSettings")
            {
                strSql += "  PracAddrID = @AddressKey";
            }
            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                    recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                if (recCount > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return true;
            }
        }
        /// <summary>
        /// Counts rows of the given table whose AddrID1 or AddrID2 equals ID; the deletable checks
        /// call it for PTaxPersonalInfo and CTaxPersonalInfo. Any exception returns true with
        /// ErrorMsg set, so a failed check blocks deletion.
        /// </summary>
        private bool IsAddressExistsPCTax(string strTableName)
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql;
            strSql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                    recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                if (recCount > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return true;
            }
        }
        /// <summary>
        /// Counts the rows in strTableName that reference this address. It uses AddrID1 to AddrID3,
        /// AddrID1 to AddrID6 for Client, or only AddrID1 and AddrID2 for Staff. The deletable
        /// checks use it to tell "only the record being edited" (count 1) from "shared with
        /// others" (count above 1).
        /// </summary>
        private int GetAddressCount(string strTableName)
        {
            System.Data.SqlClient.SqlDataReader objSqlDr = null;
            int recCount = 0;
            string strSql;
            strSql = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            if (strTableName != "Staff") strSql += "or AddrID3 = @AddressKey";
            if (strTableName == "Client") strSql += " or AddrID4 = @AddressKey or AddrID5 = @AddressKey or AddrID6 = @AddressKey";
            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddressKey", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddressKey"].Value = this.intID;

                objSQlComm.Connection.Open();
                objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                {
                    recCount = Convert.ToInt32(objSqlDr["RECCOUNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return recCount;
            }
            catch (Exception e)
            {
                ErrorMsg = e.ToString();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return 0;
            }
        }
        /// <summary>
        /// Asks UserLock to record a lock, passing the shared connection, UserID, the lock code and
        /// ID as the locked number, and returns what Insertlock returns. On false, ErrorMsg becomes
        /// the lock's own message followed by a second line of text. Any exception yields false
        /// without a message.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolResult;
                VelroZo.UserLock objUserLock = new VelroZo.UserLock();
                objUserLock.Connection = this.sqlConn;
                objUserLock.UserID = UserID;
                objUserLock.LockCode = "AD";
                objUserLock.LockUNO = ID;
                boolResult = objUserLock.Insertlock();
                if (!boolResult)
                {
                    // The added text starts with a newline, so the lock's message and this note
                    // appear on separate lines.
                    ErrorMsg = objUserLock.ErrorMsg + "\nis already working on Other Information";
                }
                return boolResult;
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Releases with the same connection, UserID, lock code and ID that SetLock passes, and
        /// returns Releaselock's result; any exception yields false.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolResult;
                VelroZo.UserLock objUserLock = new VelroZo.UserLock();
                objUserLock.Connection = this.sqlConn;
                objUserLock.UserID = UserID;
                objUserLock.LockCode = "AD";
                objUserLock.LockUNO = ID;
                boolResult = objUserLock.Releaselock();
                return boolResult;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks up a city by exact name and returns a one-row table with its ID and name and the
        /// IDs and names of its county and country. An unknown city gives a row of zeros and empty
        /// strings, so callers can read row 0 either way; on SqlException the table has no rows and
        /// ErrorMsg is set.
        /// </summary>
        public DataTable ValidateCity(string strCityName)
        {
            DataTable dtbl = new DataTable();
            dtbl.Columns.Add("CityID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CityName", System.Type.GetType("System.String"));
            dtbl.Columns.Add("CountyID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CountyName", System.Type.GetType("System.String"));
            dtbl.Columns.Add("CountryID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CountryName", System.Type.GetType("System.String"));

            // LEFT JOIN keeps a city whose county or country row is missing; the missing name
            // reads as an empty string through ToString.
            string strSQL = "SELECT A.ID, A.Description, A.CountyID, B.Description as CountyName, A.CountryID, C.Description as CountryName FROM CITY A Left Join County B on A.CountyID = B.ID Left Join Country C on A.CountryID = C.ID WHERE A.Description = @Description";

            // This local command shadows the objSQlComm field, so the method leaves the shared
            // command untouched.
            SqlCommand objSQlComm = null;
            try
            {
                objSQlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.Char));
                objSQlComm.Parameters["@Description"].Value = strCityName;
                SqlDataReader objSqlDr = objSQlComm.ExecuteReader();
                if (objSqlDr != null)
                {
                    // Only the first matching city is used; with two cities of the same name,
                    // which one comes back is up to the server.
                    if (objSqlDr.Read())
                    {
                        dtbl.Rows.Add(new object[] { Convert.ToInt32(objSqlDr["ID"].ToString()), objSqlDr["Description"].ToString(), Convert.ToInt32(objSqlDr["CountyID"].ToString()), objSqlDr["CountyName"].ToString(), Convert.ToInt32(objSqlDr["CountryID"].ToString()), objSqlDr["CountryName"].ToString() });
                    }
                    else
                    {
                        dtbl.Rows.Add(new object[] {0, "", 0, "", 0, "" });
                    }
                }
                objSqlDr.Close();

            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
            }
            finally
            {
                // finally runs after the catch as well, so the connection is closed and the
                // command disposed on every path out of the try.
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            return dtbl;
        }

        /// <summary>
        /// Looks up a county by exact name and returns the same six-column shape as ValidateCity,
        /// with the city columns always 0 and empty and the county's country filled in. An unknown
        /// county gives all zeros and empty strings; on SqlException there are no rows and ErrorMsg
        /// is set.
        /// </summary>
        public DataTable ValidateCounty(string strCountyName)
        {
            DataTable dtbl = new DataTable();
            dtbl.Columns.Add("CityID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CityName", System.Type.GetType("System.String"));
            dtbl.Columns.Add("CountyID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CountyName", System.Type.GetType("System.String"));
            dtbl.Columns.Add("CountryID", System.Type.GetType("System.Int32"));
            dtbl.Columns.Add("CountryName", System.Type.GetType("System.String"));

            string strSQL = "SELECT A.ID, A.Description, A.CountryID, B.Description as CountryName FROM COUNTY A Left Join Country B on A.CountryID = B.ID WHERE A.Description = @Description";

            SqlCommand objSQlComm = null;
            try
            {
                objSQlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.Char));
                objSQlComm.Parameters["@Description"].Value = strCountyName;
                SqlDataReader objSqlDr = objSQlComm.ExecuteReader();
                if (objSqlDr != null)
                {
                    if (objSqlDr.Read())
                    {
                        dtbl.Rows.Add(new object[] {0, "", Convert.ToInt32(objSqlDr["ID"].ToString()), objSqlDr["Description"].ToString(), Convert.ToInt32(objSqlDr["CountryID"].ToString()), objSqlDr["CountryName"].ToString() });
                    }
                    else
                    {
                        dtbl.Rows.Add(new object[] { 0, "", 0, "", 0, "" });
                    }
                }
                objSqlDr.Close();
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
            }
            finally
            {
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            return dtbl;
        }
        /// <summary>
        /// Returns the ID of the country with this name, or 0 when the country is unknown.
        /// </summary>
        public int ValidateCountry(string strCountryName)
        {
            int intCountryID = 0;
            SqlCommand objSQlComm = null;
            try
            {
                objSQlComm = new SqlCommand("SELECT ID FROM COUNTRY WHERE Description = @Description", sqlConn);
                if (sqlConn.State == System.Data.ConnectionState.Open)
                    sqlConn.Close();
                sqlConn.Open();
                objSQlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.Char));
                objSQlComm.Parameters["@Description"].Value = strCountryName;
                // ExecuteScalar returns the first column of the first row, or null when no country
                // has that name, which leaves intCountryID at 0. With duplicate names the first ID
                // returned wins.
                object objID = objSQlComm.ExecuteScalar();
                if (objID != null) intCountryID = Convert.ToInt32(objID);
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
            }
            finally
            {
                sqlConn.Close();
                objSQlComm.Dispose();
            }
            return intCountryID;
        }
        /// <summary>
        /// Counts rows of strObjectTableName using address intAddrID in AddrID1 to AddrID3, or
        /// AddrID1 and AddrID2 for Staff. When source and object tables match, Settings aside, the
        /// record intSourceTableID is excluded so it does not count itself. When a Banker,
        /// Solicitor, TaxOffice or VATOffice record checks Contact, contacts of that same type are
        /// excluded. It uses the arguments, not this instance's ID.
        /// </summary>
        public bool IsAddressExists(string strSourceTableName, string strObjectTableName, int intSourceTableID, int intAddrID)
        {
            int intCount = 0;
            string strSql;
            // E.g. source "Client", object "Client", source ID 5 and address 42 give "from
            // [Client] Where (AddrID1 = @AddrID or AddrID2 = @AddrID or AddrID3 = @AddrID) AND ID
            // <> @ID" with @AddrID 42 and @ID 5. Client is searched only in AddrID1 to AddrID3
            // here, unlike the single-argument IsAddressExists.
            strSql = "SELECT COUNT(*) AS RECCNT from [" + strObjectTableName.Replace("]", "]]") + "] Where (AddrID1 = @AddrID or AddrID2 = @AddrID ";
            if (strObjectTableName != "Staff") strSql += "or AddrID3 = @AddrID) ";
            else strSql += ") ";
            if (strSourceTableName != "Settings" && strSourceTableName == strObjectTableName)
                strSql += "AND ID <> @ID";
            // The ContactType literal is always one of the four source names tested on this line.
            // The two extra clauses never combine, since this one needs the object table to be
            // Contact and the earlier one would then need the source to be Contact too.
            if ((strSourceTableName == "Banker" || strSourceTableName == "Solicitor" || strSourceTableName == "TaxOffice" || strSourceTableName == "VATOffice") && strObjectTableName == "Contact")
            {
                strSql = strSql + "AND ContactType <> '" + strSourceTableName + "' ";
            }
            try
            {
                objSQlComm = new SqlCommand(strSql, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Parameters.Add(new SqlParameter("@AddrID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@AddrID"].Value = intAddrID;
                // @ID is added under exactly the condition that put it into the text; the two
                // tests must stay identical or the query fails for a missing parameter.
                if (strSourceTableName != "Settings" && strSourceTableName == strObjectTableName)
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = intSourceTableID;
                }
                objSQlComm.Connection.Open();
                System.Data.SqlClient.SqlDataReader objSqlDr = objSQlComm.ExecuteReader();
                if (objSqlDr.Read())
                {
                    intCount = Convert.ToInt32(objSqlDr["RECCNT"].ToString());
                }
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                if (intCount > 0)
                    return true;
                else
                    return false;
            }
            catch (SqlException e)
            {
                objSQlComm.Connection.Close();
                ErrorMsg = e.Message.ToString(); 
                // A failed query answers false, "not in use", whereas the single-argument
                // IsAddressExists answers true on failure.
                return false;
            }
        }
        /// <summary>
        /// Returns the ID of some Address row whose lines and PostCode1 are empty, blank or NULL
        /// and whose city, county and country IDs are 0, or 0 when there is no such row or the
        /// query fails. TOP 1 without ORDER BY means any matching row may be chosen, and the ID
        /// property is not changed.
        /// </summary>
        public int GetBlankAddressID()
        {
            int intBlankAddrID = 0;
            // ltrim(rtrim(...)) = '' treats values made only of spaces as blank. The City1,
            // County1 and Country1 names are not tested, only the three lookup IDs.
            string strSQL = "SELECT TOP 1 ID FROM ADDRESS WHERE (ltrim(rtrim(ADDR11))='' OR ADDR11 is Null) AND (ltrim(rtrim(ADDR12))='' OR ADDR12 is Null) AND (ltrim(rtrim(ADDR13))='' OR ADDR13 is Null) AND (ltrim(rtrim(ADDR14))='' OR ADDR14 is Null) AND (ltrim(rtrim(PostCode1))='' OR PostCode1 is Null) AND CITYID1=0 AND COUNTYID1=0 AND COUNTRYID1=0 ";
            try
            {
                objSQlComm = new SqlCommand(strSQL, sqlConn);
                if (objSQlComm.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objSQlComm.Connection.Close();
                }
                objSQlComm.Connection.Open();
                System.Data.SqlClient.SqlDataReader objSqlDr = objSQlComm.ExecuteReader();

                if (objSqlDr.Read())
                    intBlankAddrID = Convert.ToInt32(objSqlDr["ID"].ToString());
                objSqlDr.Close();
                objSQlComm.Connection.Close();
                objSQlComm.Dispose();
                return intBlankAddrID;
            }
            catch (SqlException e)
            {
                objSQlComm.Connection.Close();
                ErrorMsg = e.Message.ToString(); 
                return 0;
            }
        }
    }
}
