/*
 * Runs the database lookups and small updates that the Client class needs. These decide whether an
 * address or name may be deleted by counting references across tables, read staff, partner and
 * client names and codes, find the highest numeric client code for a prefix, total job budgets,
 * write last-year figures and job statuses, and format year-end text. Most methods share the class
 * fields sqlConn, sqlComm, oReader, strSQL and ErrorMsg: each closes sqlConn if it is open, builds
 * a new command in sqlComm, opens the connection, reads, and closes it again. Calls must therefore
 * run one after another and must not nest while a reader on sqlConn is still open. Failures are
 * mostly recorded in ErrorMsg and turned into a default return value rather than thrown.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Client
	{
        /// <summary>
        /// Counts the rows of strTableName that point at address intAddrID through any of the
        /// address-key columns that table has. The count shows how many records still use the
        /// address.
        /// </summary>
        private int GetAddressCount(string strTableName, int intAddrID)
		{
			SqlDataReader sqlData = null;
			int rtnCount = 0;
			string strSQL = "";

            // The table decides which columns are searched: "Staff" uses AddrID1–2, every other
            // table also uses AddrID3, and "Client" adds AddrID4–6, so "Client" checks six
            // columns.
            strSQL = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            if (strTableName != "Staff") strSQL += "or AddrID3 = @AddressKey ";
            if (strTableName == "Client") strSQL += "or AddrID4 = @AddressKey or AddrID5 = @AddressKey or AddrID6 = @AddressKey";

			try
			{
				// Calling Open on a connection that is already open throws, so the shared
				// connection is closed first, whatever an earlier call left it in.
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}

				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
				sqlComm.Parameters["@AddressKey"].Value = intAddrID;

				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read())
				{
					// COUNT always returns exactly one row, so Read succeeds even when nothing
					// matches and the result is 0.
					rtnCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				}
				sqlData.Close();
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				return rtnCount;
			}
			catch(Exception ex)
			{
				// On any exception, ErrorMsg receives the full exception text and 0 is returned,
				// which is the same as finding no references.
				ErrorMsg = ex.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return 0;
			}
		}



		/// <summary>
		/// Allows deletion of a master name only if no table other than strOption uses it and,
		/// within strOption's own table, at most one row uses it. The first failing check sets
		/// ErrorMsg and stops the method, so the order of the checks decides which message is
		/// shown.
		/// </summary>
		private bool IsNameDeletable(string strOption, int intMasterNameID)
		{
			// Example: strOption "Supplier" where the name appears in one Supplier row and one
			// Client row. The Client check runs first and fails with "Name already exists for
			// Client". With no Client row, the single Supplier row passes, but two Supplier rows
			// would fail.
			if (IsNameExists("Client", intMasterNameID))
			{
				if (strOption == "Client")			// Current Client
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


			//-----------Existing as Contact checking-----------------------------
			if (IsNameExistsAsContact("Banker", intMasterNameID))
			{
				// The contact-column checks look at Contact1ID/Contact2ID in only Banker,
				// Solicitor, TaxOffice, VATOffice and Contact. For an option such as "Client" or
				// "Supplier", any contact use in these tables therefore blocks deletion.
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
			// Reached only when every table check found no use, or found only the tolerated single
			// use in strOption's own table.
			return true;
		}



		/// <summary>
		/// Reports whether any row of strTableName has NameID equal to intMasterNameID.
		/// </summary>
		private bool IsNameExists(string strTableName, int intMasterNameID)
		{
			SqlDataReader sqlData = null;
			int rtnCount = 0;
			string strSQL = "";

			strSQL = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey ";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}

				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
				sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read())
				{
					rtnCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				}
				sqlData.Close();
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				if (rtnCount > 0) return true; else return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				// A failed query reports true, so IsNameDeletable treats the name as in use. If
				// strOption matches the table, however, it goes on to GetNameCount, which returns
				// 0 on failure and lets that check pass.
				return true;
			}
		}


		/// <summary>
		/// Same as IsNameExists, but matches the name against the Contact1ID and Contact2ID
		/// columns. Like IsNameExists, it returns true on failure.
		/// </summary>
		private bool IsNameExistsAsContact(string strTableName, int intMasterNameID)
		{
			SqlDataReader sqlData = null;
			int rtnCount = 0;
			string strSQL = "";

			strSQL = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}

				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
				sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read())
				{
					rtnCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				}
				sqlData.Close();
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				if (rtnCount > 0) return true; else return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return true;
			}
		}


		/// <summary>
		/// Returns how many rows of strTableName use the name as NameID. IsNameDeletable calls it
		/// only after IsNameExists has found a match, and returns 0 on failure.
		/// </summary>
		private int GetNameCount(string strTableName, int intMasterNameID)
		{
			SqlDataReader sqlData = null;
			int rtnCount = 0;
			string strSQL = "";

			strSQL = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}

				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
				sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read())
				{
					rtnCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				}
				sqlData.Close();
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				return rtnCount;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return 0;
			}
		}



		/// <summary>
		/// Counts the rows where the name is Contact1ID or Contact2ID. A row that holds it in both
		/// columns counts once.
		/// </summary>
		private int GetNameCountAsContact(string strTableName, int intMasterNameID)
		{
			SqlDataReader sqlData = null;
			int rtnCount = 0;
			string strSQL = "";

			strSQL = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}

				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
				sqlComm.Parameters["@NameKey"].Value = intMasterNameID;

				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read())
				{
					rtnCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				}
				sqlData.Close();
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				return rtnCount;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return 0;
			}
		}

        /// <summary>
        /// Sets every job of the client that does not already have status intStatusIID to that
        /// status, stamping who changed it, when, who set it and the set date. The update runs in a
        /// transaction on the shared connection.
        /// </summary>
        public bool MakeJobStatusAsClosed(int intClientIID, int intStatusIID, int intStaffIID, int intSetByIID,DateTime dttDateSet)
		{
			try
			{
				if(sqlConn.State == ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;

				sqlComm.CommandText = "UPDATE JOB Set StatusID = @StatusID,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn,SetByID=@SetByID,DateSet=@DateSet ";
                // Both @StatusID and @JobStatusID carry intStatusIID, so jobs already at the
                // target status are left alone and keep their old LastChangedOn. Example: client
                // with jobs at statuses 2, 5 and 5, closing to 5, updates only the first job.
                sqlComm.CommandText += " Where ClientID = @ClientID and StatusID<>@JobStatusID ";
				AddDblParameter(sqlComm, "@StatusID", intStatusIID);
				AddIntParameter(sqlComm, "@ClientID", intClientIID);
				AddIntParameter(sqlComm, "@LastChangedBy", intStaffIID);
				AddDateParameter(sqlComm, "@LastChangedOn", DateTime.Now);
                AddDateParameter(sqlComm, "@DateSet", dttDateSet);
                AddIntParameter(sqlComm, "@SetByID", intSetByIID);
                AddDblParameter(sqlComm, "@JobStatusID", intStatusIID);

				// The affected-row count is not checked, so a client with no matching jobs still
				// returns true.
				sqlComm.ExecuteNonQuery();
				// Clear all parameters
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				return true;
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message.ToString();
				// Only SqlException is caught here; the transaction is rolled back and false is
				// returned with the message in ErrorMsg.
				sqlTran.Rollback();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				return false;
			}
			finally
			{
			}
		}

		/// <summary>
		/// Deletes the client intClientID as DeleteData() does. Its addresses (the three given
		/// among them) are read from its row there and go with it when nothing else uses them.
		/// </summary>
		public bool DeleteData(int intClientID, int intAddressID1, int intAddressID2, int intAddressID3)
		{
			// Overwrites the instance's ID, which keeps the new value after the call returns.
			ID = intClientID;
			return DeleteData();
		}

        /// <summary>
        /// Looks up one staff name by ID and returns an empty string when no row matches.
        /// </summary>
        private string GetStaffName(int iStaffID)
        {
            string sName = "";

            strSQL = "SELECT Name from Staff where ID = @ID";
            sqlComm = new SqlCommand(strSQL, sqlConn);
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // Add parameters and values into SQL statement
            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = iStaffID;

            // Open Connection and execute SQL
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            // ID should match at most one row; if several match, the last one read wins.
            // Exceptions are not caught here and reach the caller.
            while (oReader.Read())
            {
                sName = oReader["Name"].ToString();
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();

            return sName;
        }


        /// <summary>
        /// Returns the staff code and name for iStaffID. An ID of zero or below returns an empty
        /// string without touching the database.
        /// </summary>
        private string GetStaffCodeAndName(int iStaffID)
        {
            if (iStaffID <= 0) return "";

            string sCodeName = "";
            string sCode = "";
            string sName = "";

            strSQL = "SELECT Code,Name from Staff where ID = @ID";
            sqlComm = new SqlCommand(strSQL, sqlConn);
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // Add parameters and values into SQL statement
            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = iStaffID;

            // Open Connection and execute SQL
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            while (oReader.Read())
            {
                sCode = oReader["Code"].ToString();
                sName = oReader["Name"].ToString();
                // Both parts are trimmed and joined by four spaces, e.g. Code "P01 " and Name
                // "Partner" give "P01    Partner".
                sCodeName = sCode.Trim() + "    " + sName.Trim();
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();

            return sCodeName;
        }

        /// <summary>
        /// Joins Client to Name through NameID to return the client's display name, or an empty
        /// string if the client or its name row is missing.
        /// </summary>
        private string GetClientName(int iClientID)
        {
            string sName = "";
            strSQL = "SELECT N.Name from Client C,Name N where C.NameID = N.ID AND C.ID = @ID";
            sqlComm = new SqlCommand(strSQL, sqlConn);
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // Add parameters and values into SQL statement
            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = iClientID;

            // Open Connection and execute SQL
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            while (oReader.Read())
            {
                sName = oReader["Name"].ToString();
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();

            return sName;
        }

		/// <summary>
		/// Returns the Code column of the given client, or an empty string if no client row has
		/// that ID.
		/// </summary>
		public string GetClientCode(int iClientID)
		{
			string sCode = "";
			strSQL = "SELECT Code from Client Where ID = @ID";
			sqlComm = new SqlCommand(strSQL, sqlConn);
			if(sqlComm.Connection.State != ConnectionState.Closed) 
			{
				sqlComm.Connection.Close();
			}
			// Add parameters and values into SQL statement
			sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			sqlComm.Parameters["@ID"].Value = iClientID;
			// Open Connection and execute SQL
			sqlComm.Connection.Open();
			oReader = sqlComm.ExecuteReader();

			while(oReader.Read())
			{
				sCode = oReader["Code"].ToString();
			}
			oReader.Close();
			sqlComm.Connection.Close();
			sqlComm.Dispose();
			return sCode;
		}

        /// <summary>
        /// Reads the partner's staff ID from the given staff row, then returns that partner's name.
        /// The reader is closed before GetStaffName runs, because GetStaffName reuses and reopens
        /// the shared connection and command.
        /// </summary>
        public string GetPartner(int intStaffID)
        {
            string strPartnerName = "";
            int intPartnerID = 0;
            strSQL = "SELECT PartnerID from Staff where ID = @ID";
            sqlComm = new SqlCommand(strSQL, sqlConn);
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // Add parameters and values into SQL statement
            AddIntParameter(sqlComm, "@ID", intStaffID);

            // Open Connection and execute SQL
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            while (oReader.Read())
            {
                // A NULL PartnerID reads as an empty string, which Convert.ToInt32 cannot parse, so it is skipped.
                if (oReader["PartnerID"] != DBNull.Value)
                    intPartnerID = Convert.ToInt32(oReader["PartnerID"].ToString());
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();

            // With no staff row or a NULL PartnerID, intPartnerID stays 0. GetStaffName still
            // queries with ID 0 and returns an empty string if no staff row has that ID.
            strPartnerName = GetStaffName(intPartnerID);

            return strPartnerName;

        }

		/// <summary>
		/// Reports whether a Client row with the current ID already exists. It uses this.Connection
		/// and a local command rather than the shared sqlComm field.
		/// </summary>
		public bool IsDuplicate()
		{
			int iRecCount = 0;
			string strSQL = @"SELECT COUNT(ID) AS RECCOUNT FROM Client WHERE ID = @ID";

			// This local sqlComm hides the class field of the same name, so the shared command is
			// not replaced by this call.
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);

			try
			{
				if(this.Connection.State == ConnectionState.Open) this.Connection.Close();
				this.Connection.Open();
				SqlDataReader sqlData = null;
				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = this.ID;

				sqlData = sqlComm.ExecuteReader();

				if (sqlData.Read()) iRecCount = Convert.ToInt32(sqlData["RECCOUNT"].ToString());
				sqlData.Close();

			
				sqlComm.Dispose();

				if (iRecCount > 0) return true;
				else return false;
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message.ToString();
				sqlComm.Dispose();
				// A SqlException reports false, the same answer as "not a duplicate", with the
				// message kept in ErrorMsg.
				return false;
			}
		}


        /// <summary>
        /// Same lookup as GetPartner, but it returns the partner's code and name through
        /// GetStaffCodeAndName.
        /// </summary>
        public string GetPartnerCodeAndName(int intStaffID)
        {
            string strPartnerCodeName = "";
            int intPartnerID = 0;
            strSQL = "SELECT PartnerID from Staff where ID = @ID";
            sqlComm = new SqlCommand(strSQL, sqlConn);
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // Add parameters and values into SQL statement
            AddIntParameter(sqlComm, "@ID", intStaffID);

            // Open Connection and execute SQL
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            while (oReader.Read())
            {
                if (oReader["PartnerID"] != DBNull.Value)
                    intPartnerID = Convert.ToInt32(oReader["PartnerID"].ToString());
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();

            // A partner ID left at 0 makes GetStaffCodeAndName return an empty string without
            // running a query.
            strPartnerCodeName = GetStaffCodeAndName(intPartnerID);

            return strPartnerCodeName;

        }

		/// <summary>
		/// Finds the highest number already used in client codes that carry strPrefix and returns
		/// it as text. The prefix can stand at the front of the code, or at the end when
		/// strClientAutoGenUseSuffix is "Yes".
		/// </summary>
		public string GetMaxCode(string strPrefix, string strClientAutoGenUseSuffix, int intStartingNoLen)
		{
			string instrMaxCode = "0";
			int intPrefixLen = 0;
			int intSubStringPoint = 0;

			intPrefixLen = strPrefix.Length;
			intSubStringPoint = strPrefix.Length + 1;

			if(strClientAutoGenUseSuffix == "Yes")
			{
                // Suffix mode: the number is the first intStartingNoLen characters and the prefix
                // is the code's last characters. Example: prefix "AB", length 4, code "0042AB":
                // Right(Code,2) is "AB" and SUBSTRING(Code,1,4) is "0042", which gives 42.
                strSQL = "SELECT distinct MAX(CAST(SUBSTRING(Code,1," + intStartingNoLen.ToString() + ") AS int)) as MaxClientNo FROM Client ";
				strSQL = strSQL + "WHERE Right(Code,"+intPrefixLen+")= @Prefix ";
                strSQL = strSQL + "AND ISNUMERIC(SUBSTRING(Code,1,"+intStartingNoLen.ToString()+"))<>0 ";
			}
			else
			{
                // Prefix mode: the number starts right after the prefix and spans up to 10
                // characters. Example: prefix "AB" makes intSubStringPoint 3, so code "AB0042"
                // gives SUBSTRING(Code,3,10) = "0042", which is 42. ISNUMERIC filters out codes
                // whose tail is not numeric.
                strSQL = "SELECT distinct MAX(CAST(SUBSTRING(Code," + intSubStringPoint.ToString() + ",10) AS int)) as MaxClientNo FROM Client ";
				strSQL = strSQL + "WHERE LEFT(Code,"+intPrefixLen+")= @Prefix ";
                strSQL = strSQL + "AND ISNUMERIC(SUBSTRING(Code," + intSubStringPoint.ToString() + ",10))<>0 ";
			}

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}
			
				// Open Connection and execute SQL
				sqlComm.Connection.Open();
				// The command was just created, so clearing its parameters leaves only @Prefix.
				sqlComm.Parameters.Clear();
			
				// Add parameters and values into SQL statement
				sqlComm.Parameters.Add(new SqlParameter("@Prefix", SqlDbType.VarChar));
				sqlComm.Parameters["@Prefix"].Value = strPrefix.Trim();
				oReader = sqlComm.ExecuteReader();

				if (oReader.Read())
				{
                    // MAX over no matching rows still returns one row holding NULL. That NULL
                    // reads as an empty string and becomes "0", so the first generated code can
                    // start from 1.
                    if (oReader["MaxClientNo"].ToString().Trim().Length > 0)
                        instrMaxCode = oReader["MaxClientNo"].ToString();
					else
					instrMaxCode = "0";
				}
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return instrMaxCode;
			}
			catch(SqlException ex)
			{
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				ErrorMsg = ex.Message.ToString();
				// A SqlException returns null, which callers can tell apart from "0", meaning no
				// codes found.
				instrMaxCode = null;
				return instrMaxCode;
			}
			finally
			{
			}
		}


		/// <summary>
		/// Maps 1–12 to English month names; any other value gives an empty string.
		/// </summary>
		public string GetMonthName(int intMonth)
		{
			string strMonth = "";
			switch (intMonth)
			{
				case 1:
					strMonth = "January";
					break;
				case 2:
                    strMonth = "February";
					break;
				case 3:
                    strMonth = "March";
					break;
				case 4:
                    strMonth = "April";
					break;
				case 5:
                    strMonth = "May";
					break;
				case 6:
                    strMonth = "June";
					break;
				case 7:
                    strMonth = "July";
					break;
				case 8:
                    strMonth = "August";
					break;
				case 9:
                    strMonth = "September";
					break;
				case 10:
                    strMonth = "October";
					break;
				case 11:
                    strMonth = "November";
					break;
				case 12:
                    strMonth = "December";
					break;
			}
			return strMonth;
		}


		/// <summary>
		/// Writes the current WIPLastYear value to the client row with the current ID, stamping
		/// UserID and the current time. ID, WIPLastYear and UserID must be set before the call.
		/// </summary>
		public bool UpdateLastYearWIP()
		{
			try
			{
				if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;

				sqlComm.CommandText = "UPDATE Client Set WIPLastYear = @WIPLastYear, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn Where ID = @ID";

				// Add parameters
				AddIntParameter(sqlComm, "@ID", ID);
				AddDblParameter(sqlComm, "@WIPLastYear", WIPLastYear);
				AddIntParameter(sqlComm, "@LastChangedBy", UserID);
				AddDateParameter(sqlComm, "@LastChangedOn", DateTime.Now);

				sqlComm.ExecuteNonQuery();
				// Clear all parameters
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				return true;
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message.ToString();
				// Only SqlException is handled; the transaction is rolled back and false is
				// returned with the message in ErrorMsg.
				sqlTran.Rollback();
				sqlConn.Close();
				sqlComm.Dispose();
				return false;
			}
			finally
			{
			}
		}


		/// <summary>
		/// Same as UpdateLastYearWIP, but it writes FeesLastYear.
		/// </summary>
		public bool UpdateLastYearFees()
		{
			try
			{
				if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;

				sqlComm.CommandText = "UPDATE Client Set FeesLastYear = @FeesLastYear, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn Where ID = @ID";

				// Add parameters
				AddIntParameter(sqlComm, "@ID", ID);
				AddDblParameter(sqlComm, "@FeesLastYear", FeesLastYear);
				AddIntParameter(sqlComm, "@LastChangedBy", UserID);
				AddDateParameter(sqlComm, "@LastChangedOn", DateTime.Now);

				sqlComm.ExecuteNonQuery();
				// Clear all parameters
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				return true;
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message.ToString();
				sqlTran.Rollback();
				sqlConn.Close();
				sqlComm.Dispose();
				return false;
			}
			finally
			{
			}
		}
		
		
		/// <summary>
		/// Totals the fee budget over all jobs of the client. For each job it prefers the BudFees
		/// of its work schedule and falls back to the job's own FeesBudget.
		/// </summary>
		public double GetJobFeesBudget(int iClientID)
		{
			SqlDataReader oReader1 = null;
			// A second connection is needed because the job reader stays open on sqlConn while
			// each job's schedule is queried, and one connection cannot run another command while
			// a reader is open on it.
			SqlConnection sqlConn1 = new SqlConnection(sqlConn.ConnectionString);
			SqlCommand sqlComm1 = null;
			double dFees = 0;
			double dTotFees = 0;

			strSQL = "SELECT ID,FeesBudget from Job where ClientID = @ID";
			string strSQL1 = "SELECT BudFees from WorkSchedule where JobID = @JobID";
			sqlComm = new SqlCommand(strSQL, sqlConn);
			try
			{
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}
				AddIntParameter(sqlComm, "@ID", iClientID);
				sqlComm.Connection.Open();
				oReader = sqlComm.ExecuteReader();
				if (oReader != null)
				{
					while(oReader.Read())
					{
						dFees = 0;
						sqlComm1 = new SqlCommand(strSQL1, sqlConn1);
						try
						{
							if(sqlComm1.Connection.State != ConnectionState.Closed) 
							{
								sqlComm1.Connection.Close();
							}
							AddIntParameter(sqlComm1, "@JobID", Convert.ToInt32(oReader["ID"].ToString()));
							sqlComm1.Connection.Open();
							oReader1 = sqlComm1.ExecuteReader();
							// Only the first matching WorkSchedule row is read; further rows for
							// the same job are ignored.
							if(oReader1.Read())
							    dFees = Convert.ToDouble(oReader1["BudFees"].ToString());
							oReader1.Close();
							sqlConn1.Close();
							sqlComm1.Dispose();
						}
						catch(SqlException ex)
						{
							ErrorMsg = ex.Message.ToString();
							oReader1.Close();
							sqlConn1.Close();
							sqlComm1.Dispose();
						}

						// A schedule value of zero or less, a missing schedule row or a failed
						// schedule query all fall back to the job's FeesBudget. Example: job A
						// schedule 500 and job B with no schedule but FeesBudget 300 give 500 +
						// 300 = 800.
						if (dFees <= 0)
						    dFees = Convert.ToDouble(oReader["FeesBudget"].ToString());

						dTotFees = dTotFees + dFees;
					}
				}
				oReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
			}
			catch(SqlException ex)
			{
				// A SqlException on the job query keeps whatever total was built before the
				// failure and returns it.
				ErrorMsg = ex.Message.ToString();
			    sqlConn.Close();
			    sqlComm.Dispose();
			}
			
			return dTotFees;
		}

		/// <summary>
		/// Same steps as GetJobFeesBudget, summing BudWIP from WorkSchedule and falling back to the
		/// job's WIPBudget.
		/// </summary>
		public double GetJobWIPBudget(int iClientID)
		{
			SqlDataReader oReader1 = null;
			SqlConnection sqlConn1 = new SqlConnection(sqlConn.ConnectionString);
			SqlCommand sqlComm1 = null;
			double dWIP = 0;
			double dTotWIP = 0;

			strSQL = "SELECT ID,WIPBudget from Job where ClientID = @ID";
			string strSQL1 = "SELECT BudWIP from WorkSchedule where JobID = @JobID";
			sqlComm = new SqlCommand(strSQL, sqlConn);
			try
			{
				if(sqlComm.Connection.State != ConnectionState.Closed) 
				{
					sqlComm.Connection.Close();
				}
				AddIntParameter(sqlComm, "@ID", iClientID);
				sqlComm.Connection.Open();
				oReader = sqlComm.ExecuteReader();
				if (oReader != null)
				{
					while(oReader.Read())
					{
						dWIP = 0;
						sqlComm1 = new SqlCommand(strSQL1, sqlConn1);
						try
						{
							if(sqlComm1.Connection.State != ConnectionState.Closed) 
							{
								sqlComm1.Connection.Close();
							}
							AddIntParameter(sqlComm1, "@JobID", Convert.ToInt32(oReader["ID"].ToString()));
							sqlComm1.Connection.Open();
							oReader1 = sqlComm1.ExecuteReader();
							if(oReader1.Read())
							    dWIP = Convert.ToDouble(oReader1["BudWIP"].ToString());
							oReader1.Close();
							sqlConn1.Close();
							sqlComm1.Dispose();
						}
						catch(SqlException ex)
						{
							ErrorMsg = ex.Message.ToString();
							oReader1.Close();
							sqlConn1.Close();
							sqlComm1.Dispose();
						}

						if (dWIP <= 0)
						    dWIP = Convert.ToDouble(oReader["WIPBudget"].ToString());

						dTotWIP = dTotWIP + dWIP;
					}
				}
				oReader.Close();
				sqlConn.Close();
				sqlComm.Dispose();
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message.ToString();
			    sqlConn.Close();
			    sqlComm.Dispose();
			}
			
			return dTotWIP;
		}


		/// <summary>
		/// Turns "day/month" text into that day in the current year. Empty or invalid text gives
		/// new DateTime(0), which is 1 January 0001.
		/// </summary>
		private DateTime GetYearEndDate(string strText)
		{
			DateTime dtYearEndDate = new DateTime(0);

			if(strText.Trim() == "") return dtYearEndDate;

			string[] strTemp = strText.Split('/');
			int inIndex = strText.IndexOf("/");
			int intMonth = 0;
			int intDay = 0;
			// Without a slash past the first character, day and month stay 0, so building the date
			// fails and the default is returned. Non-numeric parts throw here, outside the try.
			if (inIndex > 0)
			{
				intMonth = Convert.ToInt32(strTemp[1].Trim());
				intDay = Convert.ToInt32(strTemp[0].Trim());
			}
			try
			{
				// Example: "31/3" becomes 31 March of the current year. "29/2" in a non-leap year,
				// or "0/0", throws, is caught, and leaves the default date.
				dtYearEndDate = new DateTime(DateTime.Now.Year, intMonth, intDay);
			}
			catch
			{
			}
			return dtYearEndDate;
		}



		/// <summary>
		/// Turns "day/month" text into a short label such as "31-Mar" and returns an empty string
		/// for blank input.
		/// </summary>
		private string GetYearEndText(string strText)
		{
			if(strText.Trim() == "") return "";

			string[] strTemp = strText.Split('/');
			string strYearEndText = "";
			int inIndex = strText.IndexOf("/");
			int intMonth = 0;
			int intDay = 0;
			string strMonthName = "";
			if (inIndex > 0)
			{
				intMonth = Convert.ToInt32(strTemp[1].Trim());
				intDay = Convert.ToInt32(strTemp[0].Trim());
			}
			strMonthName = GetMonthName(intMonth);

			// Example: "31/3" gives day 31 and "March", so the result is "31-Mar". A month outside
			// 1–12 gives an empty name, and Substring(0, 3) on it throws.
			strYearEndText = Convert.ToString(intDay) + "-" + strMonthName.Substring(0, 3);
			return strYearEndText;
		}


		/// <summary>
		/// Reads the HideClosedClients setting as text, or returns an empty string if Settings has
		/// no row. Errors from opening or querying reach the caller.
		/// </summary>
		private string GetHideClosedClients()
		{
			string strHideClosedClients = "";
			string strSQL = "SELECT HideClosedClients from Settings";
			sqlComm = new SqlCommand(strSQL, sqlConn);
			if(sqlComm.Connection.State != ConnectionState.Closed) 
			{
				sqlComm.Connection.Close();
			}
			// Open Connection and execute SQL
			sqlComm.Connection.Open();
			oReader = sqlComm.ExecuteReader();

			// If Settings has several rows, the last one read wins.
			while(oReader.Read())
			{
				try
				{
					strHideClosedClients = oReader["HideClosedClients"].ToString();
				}
				catch{}
			}
			oReader.Close();
			sqlComm.Connection.Close();
			sqlComm.Dispose();
			return strHideClosedClients;
		}
	}
}
