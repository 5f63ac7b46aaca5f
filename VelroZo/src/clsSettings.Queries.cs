/*
 * Reads and writes application settings and lookup values in a SQL Server database. Most methods
 * use the shared Connection, while description and name lookups use short-lived connections built
 * from its connection string. Most methods follow one shape: set the wait cursor, build a command,
 * open the connection if needed, run it, then reset the cursor and dispose the command.
 * SqlException is caught rather than thrown, and a default of false or an empty string comes back;
 * most handlers keep the error text in ErrorMsg. Methods on the shared Connection leave it open
 * afterwards, so later calls reuse it. Multi-row writes run in one transaction, so either every
 * row is saved or none is.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace VelroZo
{
	public partial class clsSettings 
	{
		/// <summary>
		/// Wraps a table or column name in square brackets after trimming it and doubling any
		/// closing bracket, so "a]b" becomes "[a]]b]" and null becomes "[]". The queries below
		/// concatenate names through it because names cannot be passed as SQL parameters.
		/// </summary>
		private static string QuoteName(string strName)
		{
			return "[" + (strName ?? "").Trim().Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Counts how many characters of strText equal the first character of strFind; any further
		/// characters of strFind are ignored. Example: strText "1,2,3" with strFind "," gives 2. An
		/// empty strText gives 0 without reading strFind, while a non-empty strText with an empty
		/// strFind throws IndexOutOfRangeException.
		/// </summary>
		public static int GetOccurance(string strText, string strFind)
		{
			int Occurances = 0;
			for ( int i=0; i < strText.Length; i++ )
			{
				if ( strText[i] == strFind[0])
				{
					Occurances++;
				}
			}

			return Occurances;
		}

		/// <summary>
		/// Reports whether the SETTINGS table holds at least one row. On SqlException the text goes
		/// to ErrorMsg and false is returned; exceptions of other types, such as a failed parse,
		/// are not caught here.
		/// </summary>
		public bool HasData()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;

			string cmdStr = "SELECT COUNT(*) AS CNT FROM SETTINGS";
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					if(Connection.State == ConnectionState.Closed)
					{
						Connection.Open();
					}
				}

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				// COUNT(*) returns exactly one row, so the loop body runs once, and the count is
				// parsed back from its string form.
				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);

				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		/// <summary>
		/// Runs the same count test as HasData, but on the table named by strOption, quoted through
		/// QuoteName. Unlike HasData, it closes an open shared connection and reopens it, so the
		/// query always runs on a freshly opened connection.
		/// </summary>
		public bool HasMandatoryData(string strOption)
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;
            //Select the count from the table you want co check
            string cmdStr = "SELECT COUNT(*) AS CNT FROM " + QuoteName(strOption);
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Open)
				{
					Connection.Close();
				}
				Connection.Open();

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);

				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}
	
		/// <summary>
		/// Returns true only when STAFFMANDATORY has at least one row. Like HasMandatoryData, it
		/// closes and reopens the shared connection first.
		/// </summary>
		public bool HasStaffMandatoryData()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;
            //Search for the records in Staff mandatory table
			string cmdStr = "SELECT COUNT(*) AS CNT FROM STAFFMANDATORY";
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Open)
				{
					Connection.Close();
				}

				Connection.Open();

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);
				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}
		
		/// <summary>
		/// Identical to HasStaffMandatoryData, except that it counts CLIENTMANDATORY rows.
		/// </summary>
		public bool HasClientMandatoryData()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;
            //Search for the records in Client mandatory table
			string cmdStr = "SELECT COUNT(*) AS CNT FROM CLIENTMANDATORY";
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Open)
				{
					Connection.Close();
				}

				Connection.Open();

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);
				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

        /// <summary>
        /// Identical to HasStaffMandatoryData, except that it counts SUPPLIERMANDATORY rows.
        /// </summary>
        public bool HasSupplierMandatoryData()
        {
            Cursor.Current = Cursors.WaitCursor;
            bool bFound = false;
            //Search for the records in supplier mandatory table
            string cmdStr = "SELECT COUNT(*) AS CNT FROM SUPPLIERMANDATORY";
            SqlCommand cmd = new SqlCommand(cmdStr, Connection);

            try
            {
                if (Connection.State == System.Data.ConnectionState.Open)
                {
                    Connection.Close();
                }

                Connection.Open();

                SqlDataReader rdr = null;
                rdr = cmd.ExecuteReader();

                while (rdr.Read())
                    bFound = (int.Parse(rdr["CNT"].ToString()) > 0);
                rdr.Close();

                Cursor.Current = Cursors.Default;
                cmd.Dispose();

                return bFound;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.ToString();
                cmd.Dispose();

                return bFound;
            }
        }

		/// <summary>
		/// Returns display text for the row with the given ID. Table names are compared trimmed and
		/// case-insensitively. NOMINALANALYSIS, CURRENCY, WIPANALYSIS and COSTCENTRE return Code,
		/// four spaces, then Description, so Code "400" and Description "Sales" give "400
		/// Sales". NAME returns its Name column, and any other table returns its Description
		/// column.
		/// </summary>
		public string PopulateDescription(string strTableName, int intID)
		{
			string SQLStr;
            //Populate Description from various tables depending on the string name passed
			if (strTableName.Trim().ToUpper() == "NOMINALANALYSIS"
				|| strTableName.Trim().ToUpper() == "CURRENCY"
				|| strTableName.Trim().ToUpper() == "WIPANALYSIS"
				|| strTableName.Trim().ToUpper() == "COSTCENTRE"
				)
			{
				SQLStr = "SELECT (Code + '    ' + Description) as Description FROM " + QuoteName(strTableName) + " WHERE ID = @ID ";
			}
			else if (strTableName.Trim().ToUpper() == "NAME")
			{
				SQLStr = "SELECT Name As Description FROM " + QuoteName(strTableName) + " WHERE ID = @ID ";
			}
			else
			{
				SQLStr = "SELECT Description FROM " + QuoteName(strTableName) + " WHERE ID = @ID ";
			}

			// A separate connection from the same connection string is used, so this lookup
			// neither depends on nor changes the state of the shared Connection. It is closed and
			// disposed on both the success and the failure path.
			SqlConnection cnBase = new SqlConnection(Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand(SQLStr, cnBase);
			string strDescription = "";

			try  
			{
				if ( cnBase.State == System.Data.ConnectionState.Open)
				{
					cnBase.Close();
				}
				
				cnBase.Open();
				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters["@ID"].Value = intID;

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				// With no matching row the empty default is returned; if several rows match, the
				// last one read wins.
				while(rdr.Read())
				{
					strDescription = rdr["Description"].ToString();
				}
				
				rdr.Close();
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
			}
            //Catch SQL exception
            catch 
			{
				// Every exception type ends here and yields an empty string without setting
				// ErrorMsg, so an empty result covers both a failure and a missing row.
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
				return "";
			}
			return strDescription;
		}

		/// <summary>
		/// Reads one chosen column from the row with the given ID. Both the table name and the
		/// column name go through QuoteName, and the value is read back by the same strFieldName.
		/// The result is an empty string when no row matches or anything fails.
		/// </summary>
		public string PopulateDescription(string strTableName, string strFieldName, int intID)
		{
			string SQLStr;
            //Populate Description from various tables depending on the string name passed
			SQLStr = "SELECT " + QuoteName(strFieldName) + " FROM " + QuoteName(strTableName) + " WHERE ID = @ID ";
	
			SqlConnection cnBase = new SqlConnection(Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand(SQLStr, cnBase);
			string strDescription = "";

			try
			{
				if ( cnBase.State == System.Data.ConnectionState.Open)
				{
					cnBase.Close();
				}
				
				cnBase.Open();
				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters["@ID"].Value = intID;

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
				{
					strDescription = rdr[strFieldName].ToString();
				}
				
				rdr.Close();
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
			}
            //Catch SQL exception
            catch 
			{
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
				return "";
			}
			return strDescription;
		}

		/// <summary>
		/// Returns a display name for the row with the given ID. CLIENT and SUPPLIER rows are
		/// joined to Name through NameID and return the row's Code, four spaces, then that name.
		/// STAFF returns its own Code and Name joined the same way, and other tables return their
		/// Name column. Matching and failure handling follow PopulateDescription.
		/// </summary>
		public string PopulateName(string strTableName, int intID)
		{
			string SQLStr;
            //Populate Name from various tables depending on the string name passed
			if (strTableName.Trim().ToUpper() == "CLIENT"
				|| strTableName.Trim().ToUpper() == "SUPPLIER")
			{
				SQLStr = "SELECT (A.Code + '    ' + NM.Name) as Name FROM Name NM, " + QuoteName(strTableName) + " A  WHERE NM.ID = A.NameID and A.ID = @ID ";
			}
			else if (strTableName.Trim().ToUpper() == "STAFF")
			{
				SQLStr = "SELECT (Code + '    ' + Name) as Name FROM " + QuoteName(strTableName) + "  WHERE ID = @ID ";
			}
			else
			{
				SQLStr = "SELECT Name FROM " + QuoteName(strTableName) + " WHERE ID = @ID ";
			}

			SqlConnection cnBase = new SqlConnection(Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand(SQLStr, cnBase);
			string strDescription = "";

			try  
			{
				if ( cnBase.State == System.Data.ConnectionState.Open)
				{
					cnBase.Close();
				}
				
				cnBase.Open();
				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters["@ID"].Value = intID;

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
				{
					strDescription = rdr["Name"].ToString();
				}
				
				rdr.Close();
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
			}
			catch 
			{
				cmd.Dispose();
				cnBase.Close();
				cnBase.Dispose();
				return "";
			}
			return strDescription;
		}

		/// <summary>
		/// Formats the VATRATE row with ID mVATID as code, a space, the rate and a percent sign;
		/// for example, code "S" with rate 20 gives "S 20%". No matching row gives an empty string.
		/// On SqlException the result is also empty, and only the message, not the full exception
		/// text, is stored in ErrorMsg.
		/// </summary>
		public string GetVATCodeRate(int mVATID)
		{
			Cursor.Current = Cursors.WaitCursor;

			string cmdStr = "";
            //Get VAT Rate
			cmdStr = "SELECT CODE,RATE FROM VATRATE WHERE ID=@ID";

			SqlConnection cnBase = new SqlConnection(Connection.ConnectionString);
			cnBase.Open();

			SqlCommand cmd = new SqlCommand(cmdStr, cnBase);
			SqlDataReader rdr = null;
			string strCode = "";
			string strRate = "";
			int intMatchFound = 0;

			try
			{
				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters["@ID"].Value = mVATID;

				rdr = cmd.ExecuteReader();
				while(rdr.Read())
				{
					strCode = rdr["CODE"].ToString();
					strRate = rdr["RATE"].ToString();
					intMatchFound = intMatchFound + 1;
				}
				rdr.Close();

				Cursor.Current = Cursors.Default;
				cnBase.Close();
				cnBase.Dispose();
				cmd.Dispose();
				
				// intMatchFound tells an absent row apart from a row whose code and rate are
				// empty, which would otherwise format as " %".
				if (!(intMatchFound > 0))
					return "";
			
				strCode = strCode + " " + strRate.ToString() + "%";

				return strCode;
			}
			catch(SqlException e)
			{
				ErrorMsg = e.Message.ToString();
				cnBase.Close();
				cnBase.Dispose();
				cmd.Dispose();

				return "";
			}
		}

		/// <summary>
		/// Inserts the first RecCount entries of MandatoryRecords into MANDATORYFIELDS, each tagged
		/// with OptionType, in one transaction on the shared connection. The rows commit together,
		/// or after a SqlException all are rolled back and false is returned. A RecCount larger
		/// than the array throws IndexOutOfRangeException, which is not caught here; the array is
		/// only read.
		/// </summary>
		public bool InsertDataToMandatory(string OptionType, int RecCount, ref MandatoryRecord[] MandatoryRecords)
		{
			MandatoryRecord[] recordsArr = MandatoryRecords;
			Cursor.Current = Cursors.WaitCursor;

			string cmdStr = "INSERT INTO MANDATORYFIELDS (FIELD, DEFAULT1, MANDATORY, TYPE)";
			cmdStr += "VALUES (@FIELD, @DEFAULT1, @MANDATORY, @TYPE1)";

			SqlCommand cmd = null;
			SqlTransaction trn = null;

			try
			{
				cmd = new SqlCommand(cmdStr, Connection);
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				trn = Connection.BeginTransaction();
				cmd.Transaction = trn;

				// The four parameters are created once and only their values change per row, so
				// one command object is executed RecCount times.
				cmd.Parameters.Add(new SqlParameter("@Field", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@Default1", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@Mandatory", SqlDbType.Char));
				cmd.Parameters.Add(new SqlParameter("@Type1", SqlDbType.VarChar));

				int i = 0;
				for (i =0; i < RecCount; i++)
				{
					cmd.Parameters["@Field"].Value = recordsArr[i].Field;
					cmd.Parameters["@Default1"].Value = recordsArr[i].Default1;
					// The mandatory flag is stored as a single character: 'Y' for true and 'N' for
					// false.
					if (recordsArr[i].Mandatory)
						cmd.Parameters["@Mandatory"].Value = 'Y';
					else
						cmd.Parameters["@Mandatory"].Value = 'N';
					
					cmd.Parameters["@Type1"].Value = OptionType;
					cmd.ExecuteNonQuery();
				}

				trn.Commit();
			}
			catch(SqlException e)
			{
				ErrorMsg = e.ToString();
				if (trn != null)
					trn.Rollback();
				cmd.Dispose();
				return false;
			}
			finally
			{
				// Runs on every path, so the command and transaction are disposed and the cursor
				// is reset even after a rollback or an uncaught exception.
				cmd.Dispose();
				if (trn != null)
					trn.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Writes invoice and credit-note prefixes and numbers to rows of the table chosen by
		/// OptionType, matching each row by ID, all in one transaction. Department, Office and
		/// CostCentre map to tables of the same name, and Partner maps to Staff. Any other value
		/// leaves the table name empty, so with at least one record the statement fails when
		/// executed, is rolled back and false is returned.
		/// </summary>
		public bool InsertDataForInvoice(string OptionType, int RecCount, ref InvNoRecord[] InvRecords)
		{
			InvNoRecord[] recordsArr = InvRecords;
			Cursor.Current = Cursors.WaitCursor;

			string strTableType = "";
			if (OptionType == "Department") strTableType = "Department";
			else if (OptionType == "Office") strTableType = "Office";
			else if (OptionType == "Partner") strTableType = "Staff";
			else if (OptionType == "CostCentre") strTableType = "CostCentre";

			// The table name is inserted without QuoteName; it can only be one of the fixed names
			// above or an empty string.
			string cmdStr = "UPDATE " + strTableType + " SET SINVPREFIX=@SINVPREFIX, PINVPREFIX=@PINVPREFIX, SCRNOPREFIX=@SCRNOPREFIX,PCRNOPREFIX=@PCRNOPREFIX, SSTANDINVNO=@SSTANDINVNO,SPROFINVNO=@SPROFINVNO, SSTANDCRNO=@SSTANDCRNO,SPROFCRNO=@SPROFCRNO WHERE ID=@ID";

			SqlCommand cmd = null;
			SqlTransaction trn = null;

			try
			{
				cmd = new SqlCommand(cmdStr, Connection);
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				trn = Connection.BeginTransaction();
				cmd.Transaction = trn;

				cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@SINVPREFIX", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@PINVPREFIX", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@SCRNOPREFIX", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@PCRNOPREFIX", SqlDbType.VarChar));
				cmd.Parameters.Add(new SqlParameter("@SSTANDINVNO", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@SPROFINVNO", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@SSTANDCRNO", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@SPROFCRNO", SqlDbType.Int));

				int i = 0;
				for (i =0; i < RecCount; i++)
				{
					cmd.Parameters["@ID"].Value = recordsArr[i].ID;
					cmd.Parameters["@SINVPREFIX"].Value = recordsArr[i].SInvPrefix;
					cmd.Parameters["@PINVPREFIX"].Value = recordsArr[i].PInvPrefix;
					cmd.Parameters["@SCRNOPREFIX"].Value = recordsArr[i].SCrNoPrefix;
					cmd.Parameters["@PCRNOPREFIX"].Value = recordsArr[i].PCrNoPrefix;
					cmd.Parameters["@SSTANDINVNO"].Value = recordsArr[i].SStandInv;
					cmd.Parameters["@SPROFINVNO"].Value = recordsArr[i].SProfInv;
					cmd.Parameters["@SSTANDCRNO"].Value = recordsArr[i].SStandCr;
					cmd.Parameters["@SPROFCRNO"].Value = recordsArr[i].SProfCr;

					cmd.ExecuteNonQuery();
				}

				trn.Commit();
			}
			catch(SqlException e)
			{
				ErrorMsg = e.ToString();
				if (trn != null)
					trn.Rollback();
				cmd.Dispose();
				return false;
			}
			finally
			{
				cmd.Dispose();
				if (trn != null)
					trn.Dispose();

				Cursor.Current = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Reads one Yes/No flag from SETTINGS. SubOptionType (FIXED, PROFORMA or IGNOREWIP) picks
		/// the pair of columns. OptionType "Bill" picks the bill column, and any other value picks
		/// the credit-note column. The result is true only when the stored text is exactly "Yes",
		/// and false on SqlException.
		/// </summary>
		public bool GetFixedBillCrNote(string OptionType, string SubOptionType)
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;
            //Get invoice option that user has selected
			string cmdStr = "";
			if (SubOptionType == "FIXED")
				cmdStr = "SELECT FIXEDBILL, FIXEDCRNOTE FROM SETTINGS";
			else if (SubOptionType == "PROFORMA")
				cmdStr = "SELECT LASTPROFORMABILL, LASTPROFORMACRNOTE FROM SETTINGS";
			else if (SubOptionType == "IGNOREWIP")
				cmdStr = "SELECT LASTIGNOREWIPBILL, LASTIGNOREWIPCRNOTE FROM SETTINGS";
			
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					if(Connection.State == System.Data.ConnectionState.Closed)
					{
						Connection.Open();
					}
				}

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
				{
					if (OptionType == "Bill")
					{
						if (SubOptionType == "FIXED")
							bFound = rdr["FIXEDBILL"].ToString() == "Yes";
						else if (SubOptionType == "PROFORMA")
							bFound = rdr["LASTPROFORMABILL"].ToString() == "Yes";
						else if (SubOptionType == "IGNOREWIP")
							bFound = rdr["LASTIGNOREWIPBILL"].ToString() == "Yes";
					}
					else
					{
						if (SubOptionType == "FIXED")
							bFound = rdr["FIXEDCRNOTE"].ToString() == "Yes";
						else if (SubOptionType == "PROFORMA")
							bFound = rdr["LASTPROFORMACRNOTE"].ToString() == "Yes";
						else if (SubOptionType == "IGNOREWIP")
							bFound = rdr["LASTIGNOREWIPCRNOTE"].ToString() == "Yes";
					}
				}
								
				rdr.Close();
				Cursor.Current = Cursors.Default;
				cmd.Dispose();
				
				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		public bool UpdateFixedBillCrNote(string OptionType, string SubOptionType, bool boolMode)
		{
			Cursor.Current = Cursors.WaitCursor;
			string strUpdate = "";
            //Update fixed, pro-forma or ignore WIP for Bill or Credit Note
			if (SubOptionType == "FIXED")
			{
				if (OptionType == "Bill")
					strUpdate = "UPDATE SETTINGS SET FIXEDBILL=@FIXEDBILL";
				else
					strUpdate = "UPDATE SETTINGS SET FIXEDCRNOTE=@FIXEDCRNOTE";
			}
			else if (SubOptionType == "PROFORMA")
			{
				if (OptionType == "Bill")
					strUpdate = "UPDATE SETTINGS SET LASTPROFORMABILL=@FIXEDBILL";
				else
					strUpdate = "UPDATE SETTINGS SET LASTPROFORMACRNOTE=@FIXEDCRNOTE";
			}
			else if (SubOptionType == "IGNOREWIP")
			{
				if (OptionType == "Bill")
					strUpdate = "UPDATE SETTINGS SET LASTIGNOREWIPBILL=@FIXEDBILL";
				else
					strUpdate = "UPDATE SETTINGS SET LASTIGNOREWIPCRNOTE=@FIXEDCRNOTE";
			}
			SqlCommand cmd = null;
			SqlTransaction trn = null;

			try
			{
				cmd = new SqlCommand(strUpdate, Connection);
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				trn = Connection.BeginTransaction()
                    ;
				cmd.Transaction = trn;

				if (OptionType == "Bill")
				{
					cmd.Parameters.Add(new SqlParameter("@FIXEDBILL", SqlDbType.VarChar));
					if (boolMode)
					{
						cmd.Parameters["@FIXEDBILL"].Value = "Yes";
					} 
					else 
					{
						cmd.Parameters["@FIXEDBILL"].Value = "No";
					}
				} 
				else 
				{
					cmd.Parameters.Add(new SqlParameter("@FIXEDCRNOTE", SqlDbType.VarChar));
					if (boolMode)
					{
						cmd.Parameters["@FIXEDCRNOTE"].Value = "Yes";
					} 
					else 
					{
						cmd.Parameters["@FIXEDCRNOTE"].Value = "No";
					}
				}

				cmd.ExecuteNonQuery();
				trn.Commit();
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();

				if (trn != null)
					trn.Rollback();
				cmd.Dispose();

				return false;
			}
			finally
			{
				cmd.Dispose();
				if (trn != null)
					trn.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Loads the last values used for recoverable WIP into the fields dtRecBillDate,
		/// intStartNumber and strFrequency. The return value stays false on every path, so the
		/// results are available only through those fields.
		/// </summary>
		public bool GetLastSavedRecValues()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;
            //Get last saved values where WIP is saved as Recoverable
			string cmdStr = "SELECT LastRecDate, LastRecNumber, LastRecFreq FROM SETTINGS";
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);
			SqlDataReader rdr = null;

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				rdr = cmd.ExecuteReader();

				while(rdr.Read())
				{
					// An empty or null date becomes DateTime.MinValue, because Convert.ToDateTime
					// returns that for a null string; a non-empty value is parsed with the current
					// culture.
					if (rdr["LastRecDate"].ToString().Length > 0)
						dtRecBillDate = Convert.ToDateTime(rdr["LastRecDate"].ToString());
					else
						dtRecBillDate = Convert.ToDateTime((string)null);

					// A null LastRecNumber leaves intStartNumber at whatever value it already
					// held.
					if (rdr["LastRecNumber"] != DBNull.Value)
						intStartNumber = Convert.ToInt32(rdr["LastRecNumber"].ToString());

					strFrequency = rdr["LastRecFreq"].ToString();
				}
				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				// The reader may still be open on the shared connection when the exception occurs,
				// and an open reader blocks further commands on that connection, so it is closed
				// here.
				if (rdr != null)
					rdr.Close();
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		/// <summary>
		/// Stores the date, start number and frequency in every SETTINGS row, without a
		/// transaction. Like GetLastSavedRecValues, it returns false whether or not the update
		/// succeeds, and failures show only through ErrorMsg.
		/// </summary>
		public bool UpdateLastSavedRecValues(DateTime pDate, int pStartNumber, string pFrequency)
		{
			Cursor.Current = Cursors.WaitCursor;
			
			bool bFound = false;
			string SQLStr = "UPDATE SETTINGS SET LastRecDate=@LastRecDate, LastRecNumber=@LastRecNumber, LastRecFreq=@LastRecFreq";
			SqlCommand cmd = new SqlCommand(SQLStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				cmd.Parameters.Add(new SqlParameter("@LastRecDate", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@LastRecNumber", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@LastRecFreq", SqlDbType.VarChar));
			
				cmd.Parameters["@LastRecDate"].Value = pDate;
				cmd.Parameters["@LastRecNumber"].Value = pStartNumber;
				cmd.Parameters["@LastRecFreq"].Value = pFrequency;

				cmd.ExecuteNonQuery();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		/// <summary>
		/// Reports whether WIP holds matching rows: strOption "T" counts only Time entries, "TE"
		/// counts Time and Expense entries, and any other value counts every row.
		/// </summary>
		public bool IsTransactionExistsInWIP(string strOption)
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;

			string cmdStr = "SELECT COUNT(*) AS CNT FROM WIP ";
			if (strOption == "T")
			{
				cmdStr += "WHERE TRANTYPE = 'Time' ";
			}
			if (strOption == "TE")
			{
				cmdStr += "WHERE TRANTYPE IN ('Time', 'Expense')";
			}


			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					if(Connection.State == System.Data.ConnectionState.Closed)
					{
						Connection.Open();
					}
				}

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);

				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		/// <summary>
		/// Reports whether the Journal table holds at least one row, with the same connection and
		/// error handling as HasData.
		/// </summary>
		public bool IsTransactionExistsInJournal()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool bFound = false;

			string cmdStr = "SELECT COUNT(*) AS CNT FROM Journal";
			
			SqlCommand cmd = new SqlCommand(cmdStr, Connection);

			try
			{
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					if(Connection.State == System.Data.ConnectionState.Closed)
					{
						Connection.Open();
					}
				}

				SqlDataReader rdr = null;
				rdr = cmd.ExecuteReader();

				while(rdr.Read())
					bFound = (int.Parse(rdr["CNT"].ToString()) > 0);

				rdr.Close();

				Cursor.Current = Cursors.Default;
				cmd.Dispose();

				return bFound;
			}
			catch (SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();

				return bFound;
			}		
		}

		/// <summary>
		/// Returns ArchiveDocPath from the first SETTINGS row, or an empty string when there is no
		/// row, the value is null, or anything fails. Unlike the other methods, it catches every
		/// exception type and records it in strErrMsg rather than ErrorMsg. It also closes and
		/// reopens the shared connection first.
		/// </summary>
		public string ArcDocPathExists()
		{
			string str = "";
            //Check for Archive document location
			string strSQL = "Select ArchiveDocPath FROM SETTINGS";
			
			try
			{
				if(Connection.State == System.Data.ConnectionState.Open)
					Connection.Close();

				Connection.Open();
				SqlCommand cmd = new SqlCommand(strSQL, Connection);
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();
				if(rdr.Read())
				{
					str = rdr["ArchiveDocPath"].ToString();
				}

				rdr.Close();
				cmd.Dispose();

			}
            catch(Exception e)
			{
				strErrMsg = e.ToString();
			}
			return str;
		}

		/// <summary>
		/// Adds a new SETTINGS row in which only ArchiveDocPath is given, taken from
		/// ArchiveDocumentLocation. Each call inserts another row instead of replacing an existing
		/// value; UpdateArchiveDocPath changes the value in place.
		/// </summary>
		public bool InsertArchiveDocPath()
		{
			string cmdStr;

			Cursor.Current = Cursors.WaitCursor;
            //Insert Archive document location
			cmdStr = "INSERT INTO SETTINGS (ArchiveDocPath) VALUES (@ArchiveDocPath) ";

			SqlCommand cmd = null;
			
			try
			{
				cmd = new SqlCommand(cmdStr, Connection);
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				// The path is sent as NText; its value is the ArchiveDocumentLocation field as it
				// stands at the time of the call.
				cmd.Parameters.Add(new SqlParameter("@ArchiveDocPath", SqlDbType.NText));
				cmd.Parameters["@ArchiveDocPath"].Value = ArchiveDocumentLocation;
				cmd.ExecuteNonQuery();
			}
            //Catch SQL exception
            catch(SqlException e)
			{
				ErrorMsg = e.ToString();
				
				cmd.Dispose();
				return false;
			}
			finally
			{
				cmd.Dispose();
				Cursor.Current=Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Overwrites ArchiveDocPath in every SETTINGS row with ArchiveDocumentLocation. When the
		/// table has no rows it changes nothing and still returns true.
		/// </summary>
		public bool UpdateArchiveDocPath()
		{
			string cmdStr;

			Cursor.Current = Cursors.WaitCursor;
            //Update Archive document location
			cmdStr = "UPDATE SETTINGS SET ArchiveDocPath=@ArchiveDocPath ";
			
			SqlCommand cmd = null;
			
			try
			{
				cmd = new SqlCommand(cmdStr, Connection);
				if ( Connection.State == System.Data.ConnectionState.Closed)
				{
					Connection.Open();
				}

				cmd.Parameters.Add(new SqlParameter("@ArchiveDocPath", SqlDbType.NText));
				cmd.Parameters["@ArchiveDocPath"].Value = ArchiveDocumentLocation;
				cmd.ExecuteNonQuery();
			}
            //Catch SQL exception
            catch(SqlException e)
			{
				ErrorMsg = e.ToString();
				cmd.Dispose();
				return false;
			}
			finally
			{
				cmd.Dispose();
				Cursor.Current=Cursors.Default;
			}
			return true;
		}

	} //end of class clsSettings
}
