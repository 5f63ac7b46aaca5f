/*
 * Maintains custom fields for staff, client, supplier and job records: each field is a definition
 * row plus, for most types, a column added to, altered in or dropped from a value table at run
 * time. Callers set Connection, UserID and OtherInfoFor first, since OtherInfoFor picks the table
 * names and lock code that most SQL is built from. Write methods share one transaction and command
 * through fields, so private helpers such as CreateField run inside it and report failure through
 * false and ErrorMsg. Most read methods fill DataTables for grids, and the client-value methods
 * copy grid rows into ClientOtherInfo.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Text;

namespace VelroZo
{
	/// <summary>
	/// One instance holds a single field definition's properties together with the connection,
	/// command and transaction that its methods share; each write method replaces sqlComm and
	/// sqlTran, so calls on one instance must not overlap.
	/// </summary>
	public class OtherInfo
	{
		/// <summary>
		/// Key of the definition row. FetchData, UpdateData, the Remove helpers and the lock calls
		/// all address the row through it; it is 0 after Initialize, and ValidateData passes it to
		/// leave the row itself out of its duplicate count.
		/// </summary>
		int intID;
		/// <summary>
		/// Physical column name such as Field13. InsertData builds it from SerialNo, UpdateData and
		/// RemoveField reload it from the stored row, and CreateField puts it into ALTER TABLE; no
		/// property exposes it.
		/// </summary>
		string strName;
		string strDesc;
		int intSlNo;
		/// <summary>
		/// Backing store of FieldType. "Table", "Tab Page" and "Group" take their own paths: Table
		/// definitions keep sub-columns in ClientOtherInfoTableDef, and Group and Tab Page
		/// definitions get no column in the value table.
		/// </summary>
		string strType;
		int intSize;
		int intDec;
		string strMandatory;
		string strDefault;
		string strLookUp;
		string strCheckList;
		int intTabPageNameID;
		string strTabPageName;
		string strEntityType;
		string strAccessgroup;
		string strAccessRight;
		string strApplicable;
		/// <summary>
		/// One of Staff, Client, Supplier or Job once OtherInfoFor is set; ValidateData refuses
		/// anything else. Only "Client" makes the SQL include EntityType, ApplyAccessRight,
		/// AccessGroupID, ChecklistData and ApplicableFor.
		/// </summary>
		string strOIFor;
		/// <summary>
		/// Definition table and value table names; only the OtherInfoFor setter fills them, and
		/// they are placed directly into the SQL text, so they stay empty until that setter runs.
		/// </summary>
		string strOIDefTable;
		string strOITable;
		/// <summary>
		/// Lock code handed to UserLock by SetLock and ReleaseLock; it changes with OtherInfoFor.
		/// </summary>
		string strLockCode;
		/// <summary>
		/// "Add" after Initialize. InsertTableDefination checks only for "Edit", which makes it
		/// drop sub-columns that the edited table no longer has.
		/// </summary>
		string strMode="";
		/// <summary>
		/// Shared by the write methods and the private helpers: a write method opens the
		/// transaction and builds the command, and helpers such as RemoveField and UpdateFieldDef
		/// reuse the same command so their statements join that transaction.
		/// </summary>
		SqlConnection sqlConn;
		SqlCommand    sqlComm;
		SqlTransaction sqlTran;
		int			  intUserID;
		string		  strErrMsg;
		/// <summary>
		/// Access group filter. When it is not 0, the field-detail queries keep only definitions
		/// whose comma-separated AccessGroupID contains it or is empty or null;
		/// GetOtherInfoTabPageID applies the same test even when it is 0.
		/// </summary>
		int intAccGRID;
	
		/// <summary>
		/// Sub-column rows for a Table-type field, read by InsertTableDefination: dtTypeTable holds
		/// the wanted rows, with Field, FieldType, FieldDesc, FieldSize, FieldDec, LookupValue,
		/// DefaultData and IsChange columns, and dtTempTypeTable the rows as they were before
		/// editing, with at least Field, FieldType and IsChange.
		/// </summary>
		DataTable dtTypeTable = new DataTable();
		DataTable dtTempTypeTable = new DataTable();
		/// <summary>
		/// Constructor
		/// </summary>
		public OtherInfo()
		{
			Initialize();
		}
		/// <summary>
		/// Initialize all values
		/// </summary>
		private void Initialize()
		{
			// Sets the fields, mostly through the properties, to the defaults a new definition
			// needs: empty strings, zero numbers and no connection, command or transaction.
			ID = 0;
			strName = "";
			FieldDesc = "";
			SerialNo = 0;
			FieldType = "";
			FieldSize = 0;
			FieldDec = 0;
			FieldMandatory = "";
			FieldDefault = "";
			FieldLookUp = "";
			FieldCheckList = "";
			EntityType = "";
            AccessGroup = "";
            AccessRight = "";
			ApplicableFor = "";
			// An empty OtherInfoFor matches none of the four types in its setter, so the table
			// names and lock code are cleared separately on the next lines.
			OtherInfoFor  = "";
			strOIDefTable = "";
			strOITable = "";
			strLockCode = "";
            Connection = null;
            sqlComm = null;
            sqlTran = null;
            UserID = 0;
            ErrorMsg = "";
			strMode="Add";
			intAccGRID = 0;
		}

		 /// <summary>
		 /// Checks a definition before InsertData or UpdateData writes it: a type must be set, no
		 /// other definition in the same table may share FieldDesc, and OtherInfoFor must be one of
		 /// the four types. The duplicate query is built from strOIDefTable, so OtherInfoFor must
		 /// be set before this runs.
		 /// </summary>
		 bool ValidateData()
		{
			SqlDataReader sqlValRdr = null;
			if(FieldType == "")
			{
				ErrorMsg = "Enter Field Type";
				return false;
			}
			else
			{
				string strSql;
				strSql = "Select Count(FieldDesc) As TotRec From " + strOIDefTable + " ";
				strSql += "Where FieldDesc = @FieldDesc and ID != @ID";
                // Any connection state left by an earlier call is dropped here; the connection is
                // opened below and is still open on return, which InsertData and UpdateData handle
                // by closing it before they begin their transaction.
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
				sqlComm = new SqlCommand(strSql, Connection);
				sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDesc"].Value = FieldDesc;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Connection.Open();
				sqlValRdr = sqlComm.ExecuteReader();
				while(sqlValRdr.Read())
				{
					// The count leaves out the row with the current ID, so editing a definition
					// without changing its description does not report it as its own duplicate;
					// for ID 7 named "Phone", only other rows named "Phone" count.
					if(Convert.ToInt32(sqlValRdr["TotRec"]) > 0)
					{
						ErrorMsg = "Duplicate Field Description";
					}
				}
				sqlValRdr.Close();
				sqlComm.Dispose();
				// The reader loop only records a duplicate in ErrorMsg; this line turns that
				// message into a false result.
				if (ErrorMsg == "Duplicate Field Description") return false;
			}
			if (strOIFor!="Staff" && strOIFor!="Client" && strOIFor!="Supplier" && strOIFor!="Job")
			{
				ErrorMsg = "'Other Information for' not set";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds a new definition: after ValidateData it opens a transaction, picks a free serial
		/// number, names the column after it, writes the definition row and then adds the column,
		/// or for Table types the sub-column definitions, committing only after those steps.
		/// Returns false with ErrorMsg set on any failure.
		/// </summary>
		public bool InsertData()
		{
			SqlDataReader sqlRdr = null;
			// ErrorMsg is cleared first because ValidateData reports a duplicate by leaving its
			// message in ErrorMsg and then testing for it.
			strErrMsg = "";

			Cursor.Current = Cursors.WaitCursor;
			if (!ValidateData())
			{
				return false;
			}
			try
			{
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Open();
				// The command is bound to this transaction so every statement below, including
				// those run by CreateField and InsertTableDefination through sqlComm, commits or
				// rolls back together.
				sqlTran = Connection.BeginTransaction();
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;

				//Auto generate the next serial number
				string strSql;
				// The starting number comes from the highest numeric suffix of the existing column
				// names, not from SerialNo: SUBSTRING from position 6 skips the five letters of
				// "Field", so names Field3 and Field12 give 12 and SerialNo becomes 13. An empty
				// table returns NULL and starts at 1.
				strSql = "Select MAX(CAST(SUBSTRING(FieldName, 6, 100) AS int)) AS MaxNo from " + strOIDefTable;
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Clear();
				sqlRdr = sqlComm.ExecuteReader();
				while(sqlRdr.Read())
				{
					if(sqlRdr["MaxNo"] != System.DBNull.Value)
						SerialNo = Convert.ToInt32(sqlRdr["MaxNo"]) + 1;
					else
						SerialNo = 1;
				}
				sqlRdr.Close();

				bool WriteLog=false;
				// SerialNo also orders the definitions and ToggleSerialNo can swap it between
				// rows, so the suffix-based number may already be taken; each pass counts rows
				// holding the candidate and moves up by one until the count is 0. If 13 is taken,
				// 14 is tried next.
				while(WriteLog==false)
				{
					strSql = "Select count(*) as cnt from " + strOIDefTable + " Where SerialNo=" + SerialNo.ToString();
					sqlComm.CommandText = strSql;
					sqlComm.Parameters.Clear();
					sqlRdr = sqlComm.ExecuteReader();
					while(sqlRdr.Read())
					{
						if(sqlRdr["cnt"] != System.DBNull.Value)
						{
							if (Convert.ToInt32(sqlRdr["cnt"].ToString()) <=0)
							{
								WriteLog=true;
								break;
							}
							else
							{
								SerialNo = SerialNo + 1;
							}
						}
						else
							SerialNo = 1;
					}
					sqlRdr.Close();

					if (SerialNo <= 0)
						SerialNo = 1;
					if (WriteLog==true)
						break;
				} 
				//create field in the master table
				if(strType == "Table")
				{
					
				}
				else
				{
					// The column name follows the serial number, so SerialNo 13 gives Field13;
					// Table definitions skip this branch and get no column in the value table.
					strName = "Field" + Convert.ToString(SerialNo);
					// Drops any column already carrying that name in the value table before it is
					// added again. When no such column exists the statement fails, and the catch
					// closes and reopens the connection, which rolls back the first transaction,
					// and starts a new one, so the definition insert and the column creation run
					// in the new transaction.
					try
					{
						strSql = "ALTER TABLE " + strOITable + " ";
						strSql = strSql + "DROP COLUMN " + strName;
						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Clear();
						sqlComm.ExecuteNonQuery();
					}
					catch
					{
						Connection.Close();
						Connection.Open();
						sqlTran = Connection.BeginTransaction();
						sqlComm.Connection = Connection;
						sqlComm.Transaction = sqlTran;
					}
				}

				//Save the data to Other Information Definition table
				if (strOIFor=="Client")
				{
					// Client definitions carry five extra columns (EntityType, ApplyAccessRight,
					// AccessGroupID, ChecklistData, ApplicableFor), so both the column list and
					// the matching parameters below branch on strOIFor.
					strSql = "Insert into " + strOIDefTable + " (FieldName, SerialNo, TabPageID, TabPageName, EntityType,ApplyAccessRight,AccessGroupID, ";
					strSql += "FieldDesc, FieldType, FieldSize, FieldDec, FieldMandatory,";
					strSql += "FieldDefVal, LookupData,ChecklistData, CreatedBy, CreatedOn,ApplicableFor )";
				}
				else
				{
					strSql = "Insert into " + strOIDefTable + " (FieldName, SerialNo, TabPageID, TabPageName, ";
					strSql += "FieldDesc, FieldType, FieldSize, FieldDec, FieldMandatory,";
					strSql += "FieldDefVal, LookupData, CreatedBy, CreatedOn )";
				}
				if (strOIFor=="Client")
				{
					strSql += "Values (@FieldName, @SerialNo, @TabPageID, @TabPageName, @EntityType,@ApplyAccessRight, @AccessGroupID,@FieldDesc, ";
					strSql += "@FieldType, @FieldSize, @FieldDec, @FieldMandatory, @FieldDefVal, ";
					strSql += "@LookupData,@ChecklistData, @CreatedBy, @CreatedOn,@ApplicableFor )";
					// The SELECT runs in the same batch, so the reader below returns the identity
					// value of the row just inserted; Table definitions need it to link their
					// sub-columns.
					strSql += "SELECT @@IDENTITY AS ID";
				}
				else
				{
					strSql += "Values (@FieldName, @SerialNo, @TabPageID, @TabPageName, @FieldDesc, ";
					strSql += "@FieldType, @FieldSize, @FieldDec, @FieldMandatory, @FieldDefVal, ";
					strSql += "@LookupData, @CreatedBy, @CreatedOn )";
					strSql += "SELECT @@IDENTITY AS ID";
				}
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@FieldName",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldName"].Value = strName;
				sqlComm.Parameters.Add(new SqlParameter("@SerialNo",SqlDbType.Int));
				sqlComm.Parameters["@SerialNo"].Value = SerialNo;
				sqlComm.Parameters.Add(new SqlParameter("@TabPageID",SqlDbType.Int));
				sqlComm.Parameters["@TabPageID"].Value = TabPageNameID;
				sqlComm.Parameters.Add(new SqlParameter("@TabPageName",SqlDbType.VarChar));
				sqlComm.Parameters["@TabPageName"].Value = TabPageName;
				if (strOIFor=="Client")
				{
					sqlComm.Parameters.Add(new SqlParameter("@EntityType",SqlDbType.VarChar));
					sqlComm.Parameters["@EntityType"].Value = EntityType;
					sqlComm.Parameters.Add(new SqlParameter("@ApplyAccessRight",SqlDbType.VarChar));
					sqlComm.Parameters["@ApplyAccessRight"].Value = AccessRight;
					sqlComm.Parameters.Add(new SqlParameter("@AccessGroupID",SqlDbType.VarChar));
					sqlComm.Parameters["@AccessGroupID"].Value = AccessGroup;
					sqlComm.Parameters.Add(new SqlParameter("@ApplicableFor",SqlDbType.VarChar));
					sqlComm.Parameters["@ApplicableFor"].Value = ApplicableFor;
				}
				sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDesc"].Value = FieldDesc;
				sqlComm.Parameters.Add(new SqlParameter("@FieldType",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldType"].Value = FieldType;
				sqlComm.Parameters.Add(new SqlParameter("@FieldSize",SqlDbType.Int));
				sqlComm.Parameters["@FieldSize"].Value = FieldSize;
				sqlComm.Parameters.Add(new SqlParameter("@FieldDec",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDec"].Value = FieldDec;
				sqlComm.Parameters.Add(new SqlParameter("@FieldMandatory",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldMandatory"].Value = FieldMandatory;
				sqlComm.Parameters.Add(new SqlParameter("@FieldDefVal",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDefVal"].Value = FieldDefault;
				sqlComm.Parameters.Add(new SqlParameter("@LookupData",SqlDbType.VarChar));
				sqlComm.Parameters["@LookupData"].Value = FieldLookUp;
				if (strOIFor=="Client")
				{
					sqlComm.Parameters.Add(new SqlParameter("@ChecklistData",SqlDbType.VarChar));
					sqlComm.Parameters["@ChecklistData"].Value = FieldCheckList;
				}
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",SqlDbType.Int));
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",SqlDbType.DateTime));
				// DateTime.Today carries only the date, so CreatedOn is stored at midnight local
				// time.
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
				SqlDataReader sqlReaderId=null;
				int TableID=0;
				// TableID stays 0 if the batch returns no row.
				sqlReaderId= sqlComm.ExecuteReader();  
				while(sqlReaderId.Read())  
				{
					TableID=Convert.ToInt32(sqlReaderId["ID"].ToString());
				}  
				sqlReaderId.Close();
				// Table definitions write their sub-column rows and columns through
				// InsertTableDefination, which handles most of its own errors; other types get
				// their column from CreateField, and when that fails the definition row is rolled
				// back with it.
				if(strType == "Table")
				{
					InsertTableDefination(sqlComm, TableID);
				}
				else
				{
					if (!CreateField(true))
					{
						sqlTran.Rollback();
						sqlComm.Dispose();
						Connection.Close();
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				sqlTran.Commit();
				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(Exception ex)
			{
				// ex.ToString() includes the stack trace, so the message handed back can be long.
				ErrorMsg = ex.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Saves edits to an existing definition by comparing the stored row with the current
		/// properties and doing the least schema work the difference needs: a new type drops and
		/// re-adds the column, a new size or decimal count alters it, and other differences update
		/// only the definition row. Returns true when a change is committed, or when nothing
		/// differs and ErrorMsg is empty.
		/// </summary>
		public bool UpdateData()
		{
			string strSql;
			int intRows = 0;
			SqlDataReader sqlFldDefRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			if(!ValidateData())
			{
				return false;
			}
			strErrMsg = "";


			try
			{
                if (Connection.State == ConnectionState.Open) Connection.Close();
                Connection.Open();
				sqlTran = Connection.BeginTransaction();
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;


				// Table definitions have no column of their own; their sub-columns are reconciled
				// under this definition's ID and the definition row is then updated.
				if(strType == "Table")
				{
					InsertTableDefination(sqlComm, ID);
					if (UpdateFieldDef())
					{
						sqlTran.Commit();
						sqlComm.Dispose();
						return true;
					}
				}

				strSql = "";
				strSql = strSql + "SELECT * FROM " + strOIDefTable + " WHERE ID = @ID ";
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
	            sqlFldDefRdr = sqlComm.ExecuteReader(); 

				if(sqlFldDefRdr.Read())
				{
					// The column name is not an editable property, so it is read back from the
					// stored row for RemoveField, the truncation and CreateField to use.
					strName   = Convert.ToString(sqlFldDefRdr["FieldName"]);

					// The reader is closed before any other statement because it holds the shared
					// command's connection. A new type means the column is dropped and created
					// again empty, so values stored under the old type are lost.
					if (Convert.ToString(sqlFldDefRdr["FieldType"]) != FieldType)
					{
						sqlFldDefRdr.Close();
						if (RemoveField())		// The field details will be removed in this function also
						{
							if (UpdateFieldDef())
							{
								if (CreateField(true))
								{
									sqlTran.Commit();
									sqlComm.Dispose();
									return true;
								}
							}
						}
					}
					else if (Convert.ToInt32(sqlFldDefRdr["FieldSize"]) != FieldSize || Convert.ToInt32(sqlFldDefRdr["FieldDec"]) != FieldDec)
					{
						// Shrinking a Text field cuts existing values first so the shorter VarChar
						// set by CreateField(false) fits every row; going from size 50 to 20 runs
						// SET Field13 = SUBSTRING(Field13, 1, 20) on the value table.
						if (Convert.ToInt32(sqlFldDefRdr["FieldSize"]) > FieldSize && FieldType=="Text")
						{
							sqlFldDefRdr.Close();
							strSql = "UPDATE " + strOITable + " SET " ;
							strSql = strSql + strName + " = SUBSTRING(" + strName + ", 1, " + FieldSize + ")";
							sqlComm.Parameters.Clear();
							sqlComm.CommandText = strSql;
							sqlComm.ExecuteNonQuery();
						}
						else
						{
							sqlFldDefRdr.Close();
						}
						// CreateField(false) issues ALTER COLUMN with the new size or decimal
						// count, keeping the stored values.
						if (UpdateFieldDef())
						{
							if (CreateField(false))
							{
								sqlTran.Commit();
								sqlComm.Dispose();
								return true;
							}
						}
					}
					else if (Convert.ToString(sqlFldDefRdr["FieldDesc"]) != FieldDesc 
						|| Convert.ToString(sqlFldDefRdr["FieldMandatory"]) != FieldMandatory 
						|| Convert.ToString(sqlFldDefRdr["FieldDefVal"]) != FieldDefault 
						||Convert.ToString(sqlFldDefRdr["LookupData"]) != FieldLookUp 
						||Convert.ToString(sqlFldDefRdr["TabPageID"]) != TabPageNameID.ToString())
					{
						// Only descriptive settings differ here, so the column stays as it is.
						// TabPageID is compared as text: a NULL stored value becomes "" and never
						// equals the ToString of an int, so it always counts as changed.
						sqlFldDefRdr.Close();
						if (UpdateFieldDef())
						{
							sqlTran.Commit();
							sqlComm.Dispose();
							return true;
						}
					}
					else if (strOIFor=="Client")
					{
						// Client-only settings are checked one at a time; UpdateFieldDef writes
						// all of them, so the first difference found is enough to commit.
						if (Convert.ToString(sqlFldDefRdr["ChecklistData"]) != FieldCheckList)
						{
							sqlFldDefRdr.Close();
							if (UpdateFieldDef())
							{
								sqlTran.Commit();
								sqlComm.Dispose();
								return true;
							}
						}
						if (Convert.ToString(sqlFldDefRdr["EntityType"]) != EntityType)
						{
							sqlFldDefRdr.Close();
							if (UpdateFieldDef())
							{
								sqlTran.Commit();
								sqlComm.Dispose();
								return true;
							}
						}
						if (Convert.ToString(sqlFldDefRdr["ApplyAccessRight"]) != AccessRight)
						{
							sqlFldDefRdr.Close();
							if (UpdateFieldDef())
							{
								sqlTran.Commit();
								sqlComm.Dispose();
								return true;
							}
						}
						if (Convert.ToString(sqlFldDefRdr["AccessGroupID"]) != AccessGroup)
						{
							sqlFldDefRdr.Close();
							if (UpdateFieldDef())
							{
								sqlTran.Commit();
								sqlComm.Dispose();
								return true;
							}
						}
							if (Convert.ToString(sqlFldDefRdr["ApplicableFor"]) != ApplicableFor)
							{
								sqlFldDefRdr.Close();
								if (UpdateFieldDef())
								{
									sqlTran.Commit();
									sqlComm.Dispose();
									return true;
								}
							}
					}
				}
				// Also reached when no row has this ID, in which case nothing is changed.
				sqlFldDefRdr.Close();

				// Nothing was committed above, either because nothing differed from the stored
				// definition or because a step failed and set ErrorMsg. No change still returns
				// true, because no change is not treated as an error.
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return (ErrorMsg == "");
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlFldDefRdr != null) sqlFldDefRdr.Close();
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Swaps the display order of two definitions in one transaction: the first row takes
		/// SecondSerialNo and the second takes FirstSerialNo. For IDs 5 and 9 with serial numbers 2
		/// and 3, row 5 ends with 3 and row 9 with 2. The serial numbers come from the caller and
		/// are not read again here.
		/// </summary>
		public bool ToggleSerialNo(int FirstID, int FirstSerialNo, int SecondID, int SecondSerialNo)
		{
			string strSql;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

				sqlTran = Connection.BeginTransaction();
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;

				strSql = "";
				strSql = strSql + "Update " + strOIDefTable + " Set SerialNo = @SerialNo ";
				strSql = strSql + "Where ID = @ID ";
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@SerialNo",SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				
				// The two parameters are created once and only their values change between the two
				// executions.
				sqlComm.Parameters["@SerialNo"].Value = SecondSerialNo;
				sqlComm.Parameters["@ID"].Value = FirstID;
				sqlComm.ExecuteNonQuery();

				sqlComm.Parameters["@SerialNo"].Value = FirstSerialNo;
				sqlComm.Parameters["@ID"].Value = SecondID;
				sqlComm.ExecuteNonQuery();

				sqlTran.Commit();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Removes a definition in one transaction: RemoveField reads the row, remembers its column
		/// name and drops the column unless the type is Group, Tab Page or Table, then
		/// RemoveFieldDef deletes the row. RemoveField returns false when no row has this ID, which
		/// rolls back and returns false.
		/// </summary>
		public bool DeleteData()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
				sqlComm = new SqlCommand();
				sqlTran = Connection.BeginTransaction();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;
				if (RemoveField())
				{
					if (RemoveFieldDef())
					{
						sqlTran.Commit();
						Cursor.Current = Cursors.Default;
						return true;
					}
				}
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Removes a Table-type definition in one transaction. RemoveTable must run first because
		/// it reads the sub-column names from ClientOtherInfoTableDef, which RemoveTableDef then
		/// deletes; the definition row and the data rows keyed by this ID follow. Any helper
		/// returning false rolls everything back.
		/// </summary>
		public bool DeleteTable()
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
				sqlComm = new SqlCommand();
				sqlTran = Connection.BeginTransaction();
				sqlComm.Connection = Connection;
				sqlComm.Transaction = sqlTran;
				if (RemoveTable())
				{
					if (RemoveTableDef())
					{
						if (RemoveFieldDef())
						{
							if (RemoveTableFieldDef())
							{
								sqlTran.Commit();
								Cursor.Current = Cursors.Default;
								return true;
							}
						}
					}
				}
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Lists every definition of the current type in SerialNo order for a grid. The grid column
		/// named FieldName holds the FieldDesc text, and UnderTab holds the tab page name. Returns
		/// null with ErrorMsg set on failure.
		/// </summary>
		public DataTable FetchGridData()
		{
			string strSql;
			SqlDataReader sqlRdr = null;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				strSql = "Select * From " + strOIDefTable + " Order By SerialNo";
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				dtGrid = new DataTable();
				dtGrid.Columns.Add("ID",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("FieldName",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldType",Type.GetType("System.String"));
				dtGrid.Columns.Add("SerialNo",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("UnderTab",Type.GetType("System.String"));
				while(sqlRdr.Read())
				{
					dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ID"]), Convert.ToString(sqlRdr["FieldDesc"]), Convert.ToString(sqlRdr["FieldType"]), Convert.ToInt32(sqlRdr["SerialNo"]), Convert.ToString(sqlRdr["TabPageName"])});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null)
					sqlRdr.Close();
				sqlComm.Dispose();
				if (dtGrid != null)
					dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Builds an edit grid of one field's value for each client of the given types. mField
		/// names the value column, which QuoteIdentifier brackets, and mClientType is a comma list
		/// expanded by AddInListParameters; an empty list matches only clients whose ClientType is
		/// an empty string. The DummyField column type follows mFieldType, and Flag starts empty
		/// for the caller.
		/// </summary>
		public DataTable FetchClientGridData(string mField, string mFieldType, string mFieldDefVal, int mFieldDecimal,string mClientType)
		{
			string strSql = "";
			SqlDataReader sqlRdr = null;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				sqlComm = new SqlCommand();
				// Without a field name the query reads no value column, and every row gets "" for
				// DummyField.
				if(mField.Trim() != "")
				{
					if (mClientType.Trim()=="")
					{
						strSql = "Select C.ID as ClientID, C.Code as ClientCode, COI." + QuoteIdentifier(mField) + " as DummyField, N.Name from Client C Left join ClientOtherInfo COI on(COI.ClientID=C.ID) Inner join Name N on(N.ID=C.NameID) Where C.ClientType = '' ";
					}
					else
					{
						// The list parameters are added to sqlComm now, before its connection and
						// text are set, and travel with the command when it runs. "A, 'B,C'"
						// becomes @ClientType0 = "A" and @ClientType1 = "B,C", giving
						// IN(@ClientType0, @ClientType1).
						strSql = "Select C.ID as ClientID, C.Code as ClientCode, COI." + QuoteIdentifier(mField) + " as DummyField, N.Name from Client C Left join ClientOtherInfo COI on(COI.ClientID=C.ID) Inner join Name N on(N.ID=C.NameID) Where C.ClientType IN(" + AddInListParameters(sqlComm.Parameters, "@ClientType", mClientType) + ") Order By C.ID";
					}
				}
				else
				{
					if (mClientType.Trim()=="")
					{
						strSql = "Select C.ID as ClientID, C.Code as ClientCode, N.Name from Client C Inner join Name N on(N.ID=C.NameID) Where C.ClientType = '' ";
					}
					else
					{
						strSql = "Select C.ID as ClientID, C.Code as ClientCode, N.Name from Client C Inner join Name N on(N.ID=C.NameID) Where C.ClientType IN(" + AddInListParameters(sqlComm.Parameters, "@ClientType", mClientType) + ") Order By C.ID";
					}
				}

                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection = Connection;
                sqlComm.CommandText = strSql;
				sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				dtGrid = new DataTable();
				dtGrid.Columns.Add("ID",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("Code",Type.GetType("System.String"));
				dtGrid.Columns.Add("Name",Type.GetType("System.String"));
				// Yes/No gives a Boolean column, Number gives Int32 when the field has no decimals
				// and Decimal otherwise, and every other type is shown as text.
				if (mFieldType == "Yes/No")
					dtGrid.Columns.Add("DummyField",Type.GetType("System.Boolean"));
				else if (mFieldType == "Number")
				{
					if (mFieldDecimal <= 0)
						dtGrid.Columns.Add("DummyField",Type.GetType("System.Int32"));
					else
						dtGrid.Columns.Add("DummyField",Type.GetType("System.Decimal"));
				}
				else
					dtGrid.Columns.Add("DummyField",Type.GetType("System.String"));
				dtGrid.Columns.Add("Flag",Type.GetType("System.String"));

				while(sqlRdr.Read())
				{
					string strDummy = "";
					bool blnDummy = false;

					if (mFieldType == "")
					{
						dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ClientID"]), Convert.ToString(sqlRdr["ClientCode"]), Convert.ToString(sqlRdr["Name"]), "", ""});
					}
					else
					{
						if (mFieldType == "DateTime")
						{
							if (sqlRdr["DummyField"] != System.DBNull.Value)
							{
								// Dates are shown as dd/MM/yyyy text; a NULL stays "".
								DateTime dtTime = Convert.ToDateTime(sqlRdr["DummyField"].ToString());
								strDummy = dtTime.ToString("dd/MM/yyyy");
							}
						}
						else if (mFieldType == "Yes/No")
						{
							if (sqlRdr["DummyField"] != System.DBNull.Value)
							{
								// Here Yes/No values are read as the words "Yes" and "No", or as
								// "Y" and "N". Any other stored text leaves the box unticked.
								if (sqlRdr["DummyField"].ToString().Trim() == "")
									blnDummy = false;
								else if (sqlRdr["DummyField"].ToString().Trim() == "No")
									blnDummy = false;
								else if (sqlRdr["DummyField"].ToString().Trim() == "Yes" || sqlRdr["DummyField"].ToString().Trim() == "Y")
									blnDummy = true;
							}
						}
						else
						{
							strDummy = Convert.ToString(sqlRdr["DummyField"]);
						}
						if (mFieldType == "Yes/No")
						{
							dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ClientID"]), Convert.ToString(sqlRdr["ClientCode"]), Convert.ToString(sqlRdr["Name"]), blnDummy, ""});
						}
						else if (mFieldType == "Number")
						{
							// A NULL number is shown as 0, so the grid shows an empty value and a
							// stored zero the same way.
							if (mFieldDecimal <= 0 )
							{
								int intDummy = 0;
								if (sqlRdr["DummyField"] != System.DBNull.Value)
									intDummy = Convert.ToInt32(sqlRdr["DummyField"]);
								dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ClientID"]), Convert.ToString(sqlRdr["ClientCode"]), Convert.ToString(sqlRdr["Name"]), intDummy, ""});
							}
							else
							{
								double dblDummy = 0.0;
								if (sqlRdr["DummyField"] != System.DBNull.Value)
									dblDummy = Convert.ToDouble(sqlRdr["DummyField"]);

								dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ClientID"]), Convert.ToString(sqlRdr["ClientCode"]), Convert.ToString(sqlRdr["Name"]), dblDummy, ""});
							}
						}
						else
						{
							dtGrid.Rows.Add(new object[]{Convert.ToInt32(sqlRdr["ClientID"]), Convert.ToString(sqlRdr["ClientCode"]), Convert.ToString(sqlRdr["Name"]), strDummy, ""});
						}
					}
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				if (dtGrid != null) dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Builds a wide grid with one row per client of mClientType and one column per applicable
		/// value field, named by its FieldName such as Field13 and typed by FieldType. A definition
		/// applies when ApplicableFor is NULL or its comma list, written without spaces, contains
		/// the type: for type "B", the values "B", "B,C", "A,B,C" and "A,B" match but "AB" does
		/// not. Returns null with ErrorMsg set when the client query fails.
		/// </summary>
		public DataTable FetchAllGridData(string mClientType)
		{
			string strSql = "";
			DataTable dtGrid = null;

			DataTable dtTypes = new DataTable();
			strSql = "Select * from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (ApplicableFor is null or ApplicableFor = @ClientType or ApplicableFor like @ClientType + ',%' or ApplicableFor like '%,' + @ClientType + ',%' or ApplicableFor like '%,' + @ClientType) ";
			if (Connection.State != ConnectionState.Closed)
			{
				Connection.Close();
			}
			Connection.Open();
			SqlDataAdapter sDARead = new SqlDataAdapter(strSql,Connection);
			sDARead.SelectCommand.Parameters.Add(new SqlParameter("@ClientType",SqlDbType.VarChar));
			sDARead.SelectCommand.Parameters["@ClientType"].Value = mClientType.ToString();
			sDARead.Fill(dtTypes);

			// The highest SerialNo among the applicable definitions bounds the column loop below.
			strSql = "Select Max(SerialNo) AS MAXSLNO From ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (ApplicableFor is null or ApplicableFor = @ClientType or ApplicableFor like @ClientType + ',%' or ApplicableFor like '%,' + @ClientType + ',%' or ApplicableFor like '%,' + @ClientType) ";
			SqlCommand sqlSLNO = new SqlCommand(strSql, Connection);
			sqlSLNO.Parameters.Add(new SqlParameter("@ClientType",SqlDbType.VarChar));
			sqlSLNO.Parameters["@ClientType"].Value = mClientType.ToString();
			SqlDataReader sqlSNORdr=null;
			sqlSNORdr = sqlSLNO.ExecuteReader();
			int maxSLNO = 0;
			
			while(sqlSNORdr.Read())
			{
				if(sqlSNORdr["MAXSLNO"] != System.DBNull.Value)
				{
					maxSLNO = Convert.ToInt32(sqlSNORdr["MAXSLNO"].ToString());
				}
			}
			sqlSNORdr.Close();
			strSql =""; 
			dtGrid = new DataTable();

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// sqlSLNO is reused, so its @ClientType parameter still holds mClientType.
				strSql = "Select C.ID as ClientID, C.Code as ClientCode, COI.*, N.Name from Client C Left join ClientOtherInfo COI on(COI.ClientID=C.ID) Inner join Name N on(N.ID=C.NameID) Where C.ClientType IN(@ClientType)  " ;
				strSql += "Order By C.ID";

				sqlSLNO.CommandText = strSql;
				sqlSNORdr = sqlSLNO.ExecuteReader();

				int intMax;
				intMax = maxSLNO;
			
				int j = 0;
				dtGrid.Columns.Clear();
				while(sqlSNORdr.Read())
				{
					// Columns are created when the first client row is read, so a type with no
					// clients yields a table with no columns at all.
					if (j == 0)
					{
						dtGrid.Columns.Add("ID",Type.GetType("System.Int32"));
						dtGrid.Columns.Add("ClientCode",Type.GetType("System.String"));
						dtGrid.Columns.Add("Name",Type.GetType("System.String"));
						dtGrid.Columns.Add("Flag",Type.GetType("System.String"));
						foreach(DataRow CheDr in dtTypes.Rows)
						{
							if (CheDr["FieldType"].ToString()=="Yes/No")
							{
								dtGrid.Columns.Add(CheDr["FieldName"].ToString(),Type.GetType("System.Boolean"));
							}
							else if (CheDr["FieldType"].ToString()=="Number")
							{
								if(Convert.ToInt64(CheDr["FieldDec"].ToString()) <= 0)
									dtGrid.Columns.Add(CheDr["FieldName"].ToString(),Type.GetType("System.Int64"));
								else
									dtGrid.Columns.Add(CheDr["FieldName"].ToString(),Type.GetType("System.Decimal"));
							}
							else
							{
								dtGrid.Columns.Add(CheDr["FieldName"].ToString(),Type.GetType("System.String"));
							}
						}
					}
					j++;
					DataRow dr;
					
					dr = dtGrid.NewRow();
					dr["ID"] = Convert.ToInt32(sqlSNORdr["ClientID"]);
					dr["ClientCode"] = Convert.ToString(sqlSNORdr["ClientCode"]);
					dr["Name"] = Convert.ToString(sqlSNORdr["Name"]);
					dr["Flag"] = "";
					// Values are copied for Field1 through Field(maxSLNO + 6): with a highest
					// SerialNo of 10 the loop looks up Field1 to Field16 among the definitions and
					// fills each one it finds.
					for (int i=0; i <= intMax+5; i++)
					{
						string strFieldName = "Field" + Convert.ToString(i+1);
						DataRow[] drArr = dtTypes.Select("FieldName='" + strFieldName + "'");
						int intF = drArr.Length;
						if (intF < 0)
							continue;
						for (int k=0; k <= intF-1; k++)
						{
							if (drArr[k]["FieldName"].ToString() == strFieldName)
							{
								// Number values become Int64 without decimals and double
								// otherwise; NULL becomes 0.
								if (drArr[k]["FieldType"].ToString() == "Number")
								{
									if (sqlSNORdr[strFieldName] != System.DBNull.Value)
									{
										if(Convert.ToInt64(drArr[k]["FieldDec"].ToString()) <= 0)
											dr[strFieldName] = Convert.ToInt64(sqlSNORdr[strFieldName]);
										else
											dr[strFieldName] = Convert.ToDouble(sqlSNORdr[strFieldName]);
									}
									else
										dr[strFieldName] = 0;
								}
								else if (drArr[k]["FieldType"].ToString() == "Yes/No")
								{
									// "Y" and "Yes" tick the box; every other value, including
									// "No" and NULL, leaves it clear.
									if (sqlSNORdr[strFieldName] != System.DBNull.Value)
										dr[strFieldName] = (Convert.ToString(sqlSNORdr[strFieldName]).Trim()=="Y" || Convert.ToString(sqlSNORdr[strFieldName]).Trim()=="Yes");
									else
										dr[strFieldName] = false;
								}
								else if (drArr[k]["FieldType"].ToString() == "DateTime")
								{
									string strDummy = "";
									if (sqlSNORdr[strFieldName] != System.DBNull.Value)
									{
										DateTime dtTime = Convert.ToDateTime(sqlSNORdr[strFieldName].ToString());
										strDummy = dtTime.ToString("dd/MM/yyyy");
										dr[strFieldName] = strDummy;
									}
									else
									{
										dr[strFieldName] = strDummy;
									}
								}
								else
								{
									if (sqlSNORdr[strFieldName] != System.DBNull.Value)
										dr[strFieldName] = Convert.ToString(sqlSNORdr[strFieldName]);
									else
										dr[strFieldName] = "";
								}
							}
						}
					}
					dtGrid.Rows.Add(dr);
				}
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}
		/// <summary>
		/// Returns the value fields that the current access group may see, in SerialNo order,
		/// always from ClientOtherInfoDef. With a group set, fields must also sit under a visible
		/// tab page or under TabPageID 0; with no group every value field is returned.
		/// </summary>
		public DataTable GetOtherInfoFieldDetails()
		{
			string strSql;
			SqlDataReader sqlRdr = null;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;
			string strTabPageIDNew = "";
			// GetOtherInfoTabPageID returns a list with a leading comma, such as ",3,8";
			// Substring(1) strips it and ",0" is added, giving "3,8,0". With no visible tab pages
			// the list is just "0". The method is called twice here, so its query runs twice.
			if(GetOtherInfoTabPageID()!="")
				strTabPageIDNew = GetOtherInfoTabPageID().Substring(1).Trim()+",0";
			else
				strTabPageIDNew = "0";
			try
			{
				if (intAccGRID != 0)
				{
					// The four LIKE forms find the group as the whole AccessGroupID, at the start,
					// in the middle or at the end of a comma list; an empty or NULL AccessGroupID
					// makes the field visible to every group.
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (AccessGroupID ='" + intAccGRID.ToString() + "' or AccessGroupID like '" + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + "' or AccessGroupID='' or AccessGroupID is null) and TabPageID in ("+strTabPageIDNew +") Order By SerialNo ";
				}
				else
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') Order By SerialNo ";
				}
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				dtGrid = new DataTable();
				dtGrid.Columns.Add("FieldName",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDesc",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldType",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldSize",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDec",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("FieldDefVal",Type.GetType("System.String"));
				dtGrid.Columns.Add("LookupData",Type.GetType("System.String"));
				while(sqlRdr.Read())
				{
					dtGrid.Rows.Add(new object[]{Convert.ToString(sqlRdr["FieldName"]), Convert.ToString(sqlRdr["FieldDesc"]), Convert.ToString(sqlRdr["FieldType"]), Convert.ToString(sqlRdr["FieldSize"]),Convert.ToString(sqlRdr["FieldDec"]),Convert.ToString(sqlRdr["FieldDefVal"]),Convert.ToString(sqlRdr["LookupData"])});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				if (dtGrid != null) dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Same selection as the overload above, also limited to fields whose ApplicableFor list
		/// contains ApplicableFor or is NULL, and returned as the adapter's own table with column
		/// types taken from the query.
		/// </summary>
		public DataTable GetOtherInfoFieldDetails(bool boolNew)
		{
			string strSql;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;
			string strTabPageIDNew = "";
			if(GetOtherInfoTabPageID()!="")
				strTabPageIDNew = GetOtherInfoTabPageID().Substring(1).Trim()+",0";
			else
				strTabPageIDNew = "0";
			try
			{
				// ApplicableFor must not be null here; Initialize sets it to "".
				string strApplicableValue = strApplicable.ToString();
				if (intAccGRID != 0)
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (AccessGroupID ='" + intAccGRID.ToString() + "' or AccessGroupID like '" + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + "' or AccessGroupID='' or AccessGroupID is null) and (ApplicableFor is null or ApplicableFor = @Applicable or ApplicableFor like @Applicable + ',%' or ApplicableFor like '%,' + @Applicable + ',%' or ApplicableFor like '%,' + @Applicable) and TabPageID in ("+strTabPageIDNew +") Order By SerialNo ";
				}
				else
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (ApplicableFor is null or ApplicableFor = @Applicable or ApplicableFor like @Applicable + ',%' or ApplicableFor like '%,' + @Applicable + ',%' or ApplicableFor like '%,' + @Applicable) Order By SerialNo ";
				}
				if(Connection.State!=ConnectionState.Closed)
				{
					Connection.Close();
				}
				sqlComm.Connection.Open();

				DataSet dsFillTable = new DataSet();
				SqlDataAdapter sdaSelect  = new SqlDataAdapter(strSql,sqlComm.Connection);
				sdaSelect.SelectCommand.Parameters.Add(new SqlParameter("@Applicable",SqlDbType.VarChar));
				sdaSelect.SelectCommand.Parameters["@Applicable"].Value = strApplicableValue;
				sdaSelect.Fill(dsFillTable);
				sdaSelect.Dispose();

				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dsFillTable.Tables[0];
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Dispose();
				if (dtGrid != null)
					dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Variant for the client browse list: Memo fields are left out as well, and the tab page
		/// filter does not add ",0", so with a group set only fields under a visible tab page are
		/// returned.
		/// </summary>
		public DataTable GetOtherInfoFieldDetailsClientBrw()
		{
			string strSql;
			SqlDataReader sqlRdr = null;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;
			string strTabPageIDNew = "";
			if(GetOtherInfoTabPageID()!="")
				strTabPageIDNew = GetOtherInfoTabPageID().Substring(1).Trim();
			else
				strTabPageIDNew = "0";
			try
			{
				if (intAccGRID != 0)
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table','Memo') and (AccessGroupID ='" + intAccGRID.ToString() + "' or AccessGroupID like '" + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + "' or AccessGroupID='' or AccessGroupID is null) and TabPageID in ("+strTabPageIDNew +") Order By SerialNo ";
				}
				else
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table','Memo') Order By SerialNo ";
				}
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				dtGrid = new DataTable();
				dtGrid.Columns.Add("FieldName",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDesc",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldType",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldSize",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDec",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("FieldDefVal",Type.GetType("System.String"));
				dtGrid.Columns.Add("LookupData",Type.GetType("System.String"));
				while(sqlRdr.Read())
				{
					dtGrid.Rows.Add(new object[]{Convert.ToString(sqlRdr["FieldName"]), Convert.ToString(sqlRdr["FieldDesc"]), Convert.ToString(sqlRdr["FieldType"]), Convert.ToString(sqlRdr["FieldSize"]),Convert.ToString(sqlRdr["FieldDec"]),Convert.ToString(sqlRdr["FieldDefVal"]),Convert.ToString(sqlRdr["LookupData"])});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				if (dtGrid != null) dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}

		/// <summary>
		/// Browse-list variant with the access group filter but no tab page filter; Memo fields are
		/// left out.
		/// </summary>
		public DataTable GetOtherInfoFieldDetailsClientBrwNew()
		{
			string strSql;
			SqlDataReader sqlRdr = null;
			DataTable dtGrid = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if (intAccGRID != 0)
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table','Memo') and (AccessGroupID ='" + intAccGRID.ToString() + "' or AccessGroupID like '" + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + "' or AccessGroupID='' or AccessGroupID is null) ";
					strSql += "Order By SerialNo ";
				}
				else
				{
					strSql = "Select FieldName, FieldDesc, FieldType, FieldSize, FieldDec, FieldDefVal, LookupData from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table','Memo') Order By SerialNo ";
				}
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				dtGrid = new DataTable();
				dtGrid.Columns.Add("FieldName",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDesc",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldType",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldSize",Type.GetType("System.String"));
				dtGrid.Columns.Add("FieldDec",Type.GetType("System.Int32"));
				dtGrid.Columns.Add("FieldDefVal",Type.GetType("System.String"));
				dtGrid.Columns.Add("LookupData",Type.GetType("System.String"));
				while(sqlRdr.Read())
				{
					dtGrid.Rows.Add(new object[]{Convert.ToString(sqlRdr["FieldName"]), Convert.ToString(sqlRdr["FieldDesc"]), Convert.ToString(sqlRdr["FieldType"]), Convert.ToString(sqlRdr["FieldSize"]),Convert.ToString(sqlRdr["FieldDec"]),Convert.ToString(sqlRdr["FieldDefVal"]),Convert.ToString(sqlRdr["LookupData"])});
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtGrid;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				if (dtGrid != null) dtGrid.Dispose();
				Cursor.Current = Cursors.Default;
				return null;
			}
		}
		/// <summary>
		/// Looks up the column name of a value field by its description in ClientOtherInfoDef. If
		/// several rows share the description the last one read wins; no match or an error returns
		/// "".
		/// </summary>
		public string GetOtherInfoFieldName(string mDesc)
		{
			string strSql = "";
			string strFieldName = "";
			SqlDataReader sqlRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				strSql = "Select FieldName from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and FieldDesc = @FieldDesc";

				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDesc"].Value = mDesc;
				sqlRdr = sqlComm.ExecuteReader();
				while(sqlRdr.Read())
				{
					strFieldName = Convert.ToString(sqlRdr["FieldName"]);
				}
				sqlRdr.Close();
				sqlComm.Dispose();

				Cursor.Current = Cursors.Default;
				return strFieldName;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return "";
			}
		}
		/// <summary>
		/// Collects the IDs of tab pages the current access group may see as a list with a leading
		/// comma, such as ",3,8", or "" when there are none or on error; callers strip the first
		/// character. The group test runs even when the group is 0, so then only tab pages listing
		/// 0 or with no group qualify.
		/// </summary>
		public string GetOtherInfoTabPageID()
		{
			string strSql = "";
			string strID = "";
			SqlDataReader sqlRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{

				strSql = "Select ID from ClientOtherInfoDef Where FieldType in ('Tab Page') and (AccessGroupID ='" + intAccGRID.ToString() + "' or AccessGroupID like '" + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + ",%' or AccessGroupID like '%," + intAccGRID.ToString() + "' or AccessGroupID = '' or AccessGroupID is null ) ";

				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;
				sqlComm.CommandText = strSql;
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				while(sqlRdr.Read())
				{
					strID = strID +","+ Convert.ToString(sqlRdr["ID"]);
				}
				sqlRdr.Close();
				sqlComm.Dispose();

				Cursor.Current = Cursors.Default;
				return strID;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return "";
			}
		}

		/// <summary>
		/// Loads the definition with the current ID into the properties; returns false when no row
		/// has that ID or the query fails. Client-only settings are read only when OtherInfoFor is
		/// Client, because only the Client queries in this class write them.
		/// </summary>
		public bool FetchData()
		{
			string strSql;
			SqlDataReader sqlRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
				strSql = "SELECT * FROM " + strOIDefTable + " WHERE ID = @ID ";
				sqlComm = new SqlCommand(strSql, Connection);
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				if(sqlRdr.Read())
				{
					ID = Convert.ToInt32(sqlRdr["ID"]);
					FieldDesc    = Convert.ToString(sqlRdr["FieldDesc"]);
					SerialNo   = Convert.ToInt32(sqlRdr["SerialNo"]);
					FieldType = Convert.ToString(sqlRdr["FieldType"]);
					FieldSize  = Convert.ToInt32(sqlRdr["FieldSize"]);
					FieldDec   = Convert.ToInt32(sqlRdr["FieldDec"]);
					FieldMandatory = Convert.ToString(sqlRdr["FieldMandatory"]);
					FieldDefault = Convert.ToString(sqlRdr["FieldDefVal"]);
					FieldLookUp = Convert.ToString(sqlRdr["LookupData"]);
					if (strOIFor=="Client")
						FieldCheckList = Convert.ToString(sqlRdr["ChecklistData"]);
					EntityType = "";
					if (strOIFor=="Client") 
					{
						// DBNull.Value.ToString() is an empty string, so a NULL EntityType or
						// AccessGroupID loads as "".
						if (sqlRdr["EntityType"] != System.DBNull.Value)
							EntityType = Convert.ToString(sqlRdr["EntityType"]);
						else
							EntityType = System.DBNull.Value.ToString();
					}
					AccessGroup = "";
					if (strOIFor=="Client")
					{
						AccessRight = Convert.ToString(sqlRdr["ApplyAccessRight"]).Trim();
						if (sqlRdr["AccessGroupID"] != System.DBNull.Value)
							AccessGroup = Convert.ToString(sqlRdr["AccessGroupID"]);
						else
							AccessGroup = System.DBNull.Value.ToString();
					}
					ApplicableFor = "";
					if (strOIFor=="Client")
					{
						if (sqlRdr["ApplicableFor"]!= System.DBNull.Value)
							ApplicableFor = Convert.ToString(sqlRdr["ApplicableFor"]);
						else
						{
							ApplicableFor = "";
						}
					}
					// A NULL or unreadable TabPageID loads as 0.
					try
					{
						TabPageNameID = Convert.ToInt32(sqlRdr["TabPageID"]);
					}
					catch
					{
						TabPageNameID = 0;
					}
					TabPageName   = Convert.ToString(sqlRdr["TabPageName"]);
					sqlRdr.Close();
					sqlComm.Dispose();
					return true;
				}
				sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Lists tab page names for choosing where a field sits, in SerialNo order, leaving out the
		/// current definition so a tab page is not offered as its own parent. "Default" comes first
		/// unless a definition with that description already exists. On error the rows gathered so
		/// far are returned.
		/// </summary>
		public DataTable FetchTabPageData()
		{
			DataTable dtTab = new DataTable();
			dtTab.Columns.Add("FieldName", Type.GetType("System.String"));

			// GetDefaultTab returns 0 on failure as well as when no such row exists, and both add
			// the Default entry.
			if(GetDefaultTab() <= 0)
				dtTab.Rows.Add(new object[]{"Default"});

			string strSql;
			SqlDataReader sqlRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }

				strSql = "SELECT FieldDesc FROM " + strOIDefTable + " WHERE FieldType = 'Tab Page' AND ID <> @ID ORDER BY SerialNo ";
				sqlComm = new SqlCommand(strSql, Connection);
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				while(sqlRdr.Read())
				{
					dtTab.Rows.Add(new object[]{Convert.ToString(sqlRdr["FieldDesc"])});
				}
				sqlRdr.Close();
				sqlComm.Dispose();

				Cursor.Current = Cursors.Default;
				return dtTab;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return dtTab;
			}
		}

		/// <summary>
		/// Adds the column (NewField true) or changes its type (false) to match FieldType. For
		/// Number with FieldDec 2 and column Field13 in the client table, NewField true gives
		/// "ALTER TABLE ClientOtherInfo  ADD Field13 Numeric( 18,2) ". Group and Tab Page have no
		/// column and return true at once; a type not listed leaves the data type out, so the
		/// statement fails and false is returned.
		/// </summary>
		private bool CreateField(bool NewField)
		{
			string strSql;
			try
			{
				strSql = "ALTER TABLE " + strOITable + " ";
				if(NewField)
				{
					strSql = strSql + " ADD " + strName + " ";
				}
				else
				{
					strSql = strSql + " ALTER COLUMN " + strName + " ";
				}
				if (FieldType=="Group") 
				{
					return true;
				}
				else if (FieldType=="Tab Page") 
				{
					return true;
				}
				else if (FieldType=="Text") 
				{
					strSql = strSql + "VarChar(" + FieldSize.ToString() + ") ";
				}
				else if (FieldType=="Memo") 
				{
					strSql += "VarChar(2000) ";
				}
				else if (FieldType=="DateTime") 
				{
					strSql += "DateTime ";
				}
				else if (FieldType=="Number") 
				{
					strSql = strSql + "Numeric( 18," + FieldDec.ToString() + ") ";
				}
				else if (FieldType=="Currency") 
				{
					strSql += "Money ";
				}
				else if (FieldType=="Yes/No") 
				{
					// Char(3) holds both the "Yes"/"No" and the "Y"/"N" forms written by the
					// client-value methods.
					strSql += " Char(3) ";
				}
				else if (FieldType=="Lookup") 
				{
					strSql += "Varchar(2000) ";
				}
				else if (FieldType=="Checklist") 
				{
					strSql += "Varchar(2000) ";
				}

				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Clear();
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Reads the stored row for the current ID, copies its FieldName into strName and drops
		/// that column unless the type is Group, Tab Page or Table. Returns false when no row
		/// matches, and true when the row has no FieldName.
		/// </summary>
		private bool RemoveField()
		{
			string strSql;
			SqlDataReader sqlRdr = null;
			string strFieldName = "";
			string strType="";
			
			try
			{
				strSql = "SELECT FieldName, FieldType FROM " + strOIDefTable + " ";
				strSql += "WHERE ID = @ID ";

				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlRdr = sqlComm.ExecuteReader();
				if(sqlRdr.Read())
				{
					if(sqlRdr["FieldName"] != System.DBNull.Value)
					{
						strFieldName = Convert.ToString(sqlRdr["FieldName"]);
						strName=strFieldName;
						strType=sqlRdr["FieldType"].ToString();
						sqlRdr.Close();
						// The reader is closed before the ALTER because it occupies the shared
						// command's connection.
						if (strType!="Group" && strType != "Tab Page" && strType!="Table")
						{
							strSql = "ALTER TABLE " + strOITable + " ";
							strSql = strSql + "DROP COLUMN " + strFieldName;
							sqlComm.CommandText = strSql;
							sqlComm.Parameters.Clear();
							sqlComm.ExecuteNonQuery();
						}
					}
					sqlRdr.Close();
					return true;
				}
				sqlRdr.Close();
				return false;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Deletes the definition row with the current ID inside the caller's transaction.
		/// </summary>
		private bool RemoveFieldDef()
		{
			string strSql;
			
			try
			{
				strSql = "DELETE FROM " + strOIDefTable + " WHERE ID = @ID ";
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Deletes the Table-type data rows keyed to the current ID in ClientOtherInfoTable.
		/// </summary>
		private bool RemoveTableFieldDef()
		{
			string strSql;
			
			try
			{
				strSql = "DELETE FROM ClientOtherInfoTable WHERE TableID = @ID ";
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Drops from ClientOtherInfoTable every sub-column that ClientOtherInfoTableDef lists for
		/// this definition. The adapter reads through the shared sqlComm, so it stays inside the
		/// caller's transaction.
		/// </summary>
		private bool RemoveTable()
		{
			string strSql;
			string strField ="";
			DataTable dtTemp = new DataTable();
			SqlDataAdapter sDadapter = new SqlDataAdapter();			
			try
			{
				//First remove all records from table
				strSql = "Delete from ClientOtherInfoTable where TableID in (Select TableID from ClientOtherInfoTableDef where ClientDefID=@ID)";
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.ExecuteNonQuery();

				strSql = "Select Field from ClientOtherInfoTableDef where ClientDefID = @ClientDefID" ;
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ClientDefID",SqlDbType.Int));
				sqlComm.Parameters["@ClientDefID"].Value = ID;
				sDadapter.SelectCommand = sqlComm;
				sDadapter.Fill(dtTemp);

				foreach(DataRow dr in dtTemp.Rows)
				{
					if (dr["Field"]!=System.DBNull.Value)
					{
						strField = dr["Field"].ToString().Trim();
						strSql = "ALTER TABLE ClientOtherInfoTable ";
						strSql = strSql + "DROP COLUMN " + strField;
						sqlComm.CommandText = strSql;
						sqlComm.ExecuteNonQuery();
					}
				}
				dtTemp.Dispose();
				sDadapter.Dispose();
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Deletes the sub-column definitions of the current definition; DeleteTable calls it after
		/// RemoveTable has read them.
		/// </summary>
		private bool RemoveTableDef()
		{
			string strSql = "";
			try
			{
				strSql = "Delete from ClientOtherInfoTableDef where ClientDefID=@ID";
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Writes every editable property back to the definition row with the current ID, stamping
		/// LastChangedBy and the date in LastChangedOn, with the Client-only columns included when
		/// OtherInfoFor is Client.
		/// </summary>
		private bool UpdateFieldDef()
		{
			try
			{
				string strSql = "";
				strSql = strSql + "UPDATE " + strOIDefTable + " SET FieldDesc = @FieldDesc, ";
				strSql += "FieldType = @FieldType, FieldSize = @FieldSize, ";
				strSql += "FieldDec = @FieldDec, FieldMandatory = @FieldMandatory, ";
				if (strOIFor=="Client")
					strSql += "FieldDefVal = @FieldDefVal, LookupData = @LookupData,ChecklistData = @ChecklistData, ";
				else
					strSql += "FieldDefVal = @FieldDefVal, LookupData = @LookupData, ";
				strSql += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn, ";
				if (strOIFor=="Client")
					strSql += "TabPageName = @TabPageName, TabPageID = @TabPageID, EntityType= @EntityType,ApplyAccessRight=@ApplyAccessRight,AccessGroupID=@AccessGroupID,ApplicableFor=@ApplicableFor WHERE ID = @ID";
				else
					strSql += "TabPageName = @TabPageName, TabPageID = @TabPageID WHERE ID = @ID";

				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDesc"].Value = FieldDesc;
				sqlComm.Parameters.Add(new SqlParameter("@FieldType",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldType"].Value = FieldType;
				sqlComm.Parameters.Add(new SqlParameter("@TabPageID",SqlDbType.Int));
				sqlComm.Parameters["@TabPageID"].Value = TabPageNameID;
				sqlComm.Parameters.Add(new SqlParameter("@TabPageName",SqlDbType.VarChar));
				sqlComm.Parameters["@TabPageName"].Value = TabPageName;
				sqlComm.Parameters.Add(new SqlParameter("@FieldSize",SqlDbType.Int));
				sqlComm.Parameters["@FieldSize"].Value = FieldSize;
				sqlComm.Parameters.Add(new SqlParameter("@FieldDec",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDec"].Value = FieldDec;
				sqlComm.Parameters.Add(new SqlParameter("@FieldMandatory",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldMandatory"].Value = FieldMandatory;
				sqlComm.Parameters.Add(new SqlParameter("@FieldDefVal",SqlDbType.VarChar));
				sqlComm.Parameters["@FieldDefVal"].Value = FieldDefault;
				sqlComm.Parameters.Add(new SqlParameter("@LookupData",SqlDbType.VarChar));
				sqlComm.Parameters["@LookupData"].Value = FieldLookUp;
				if (strOIFor=="Client")
				{
					sqlComm.Parameters.Add(new SqlParameter("@ChecklistData",SqlDbType.VarChar));
					sqlComm.Parameters["@ChecklistData"].Value = FieldCheckList;
				}
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
				if (strOIFor=="Client")
				{
					sqlComm.Parameters.Add(new SqlParameter("@EntityType",SqlDbType.VarChar));
					sqlComm.Parameters["@EntityType"].Value = EntityType;
					sqlComm.Parameters.Add(new SqlParameter("@ApplyAccessRight",SqlDbType.VarChar));
					sqlComm.Parameters["@ApplyAccessRight"].Value = AccessRight;
					sqlComm.Parameters.Add(new SqlParameter("@AccessGroupID",SqlDbType.VarChar));
					sqlComm.Parameters["@AccessGroupID"].Value = AccessGroup;
					sqlComm.Parameters.Add(new SqlParameter("@ApplicableFor",SqlDbType.VarChar));
					sqlComm.Parameters["@ApplicableFor"].Value = ApplicableFor;
				}
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.ExecuteNonQuery();

				// Definitions under a tab page keep a copy of its name, so renaming a tab page
				// copies the new FieldDesc into TabPageName of every row whose TabPageID is this
				// ID. It runs after the update above so the subquery reads the new name; tab page
				// 4 renamed to "Contacts" sets TabPageName "Contacts" on all rows with TabPageID
				// 4.
				if(FieldType == "Tab Page")
				{
					string strUpdateSql = "update " + strOIDefTable + " set TabPageName=(select FieldDesc from " + strOIDefTable + " where ID=" + ID.ToString() +") where TabPageID="+ID.ToString();
					sqlComm.CommandText = strUpdateSql;
					sqlComm.ExecuteNonQuery();
				}

				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Asks UserLock to lock this definition ID under the current lock code for the current
		/// user. When it returns false, ErrorMsg becomes UserLock's message followed by a line
		/// naming Other Information.
		/// </summary>
		public  bool SetLock()
		{
			try
			{
				bool blnOk;

				UserLock clsUserLock = new UserLock();
				clsUserLock.Connection = Connection;
				clsUserLock.UserID = UserID;
				clsUserLock.LockCode = strLockCode;
				clsUserLock.LockUNO = ID;
				blnOk = clsUserLock.Insertlock();

				if (blnOk == false)
				{
					ErrorMsg = clsUserLock.ErrorMsg + "\nis already working on " + "Other Information";
				}
				return blnOk;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Releases the lock SetLock took, using the same lock code, user and ID, so those must not
		/// change between the two calls.
		/// </summary>
		public  bool ReleaseLock()
		{
			try
			{
				bool blnOk;

				UserLock clsUserLock = new UserLock();
				clsUserLock.Connection = Connection;
				clsUserLock.UserID = UserID;
				clsUserLock.LockCode = strLockCode;
				clsUserLock.LockUNO = ID;
				blnOk = clsUserLock.Releaselock();
				return blnOk;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		#region Properties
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

		public string FieldDesc
		{
			get
			{
				return strDesc;
			}
			set
			{
				strDesc = value;
			}
		}

		public string FieldType
		{
			get
			{
				return strType;
			}
			set
			{
				strType = value;
			}
		}

		public int FieldSize
		{
			get
			{
				return intSize;
			}
			set
			{
				intSize = value;
			}
		}

		public int FieldDec
		{
			get
			{
				return intDec;
			}
			set
			{
				intDec = value;
			}
		}

		public string FieldMandatory
		{
			get
			{
				return strMandatory;
			}
			set
			{
				strMandatory = value;
			}
		}

		public string FieldDefault
		{
			get
			{
				return strDefault;
			}
			set
			{
				strDefault = value;
			}
		}

		public string FieldLookUp
		{
			get
			{
				return strLookUp;
			}
			set
			{
				strLookUp = value;
			}
		}

		public string FieldCheckList
		{
			get
			{
				return strCheckList;
			}
			set
			{
				strCheckList = value;
			}
		}

		public int SerialNo
		{
			get
			{
				return intSlNo;
			}
			set
			{
				intSlNo = value;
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


		public SqlConnection Connection
		{
			get
			{
				return sqlConn;
			}
			set
			{
				sqlConn = value;
			}
		}

		public int TabPageNameID
		{
			get
			{
				return intTabPageNameID;
			}
			set
			{
				intTabPageNameID = value;
			}
		}

		public string TabPageName
		{
			get
			{
				return strTabPageName;
			}
			set
			{
				strTabPageName = value;
			}
		}

		public string EntityType
		{
			get
			{
				return strEntityType;
			}
			set
			{
				strEntityType = value;
			}
		}

		public string AccessGroup
		{
			get
			{
				return strAccessgroup;
			}
			set
			{
				strAccessgroup = value;
			}
		}

		public string ApplicableFor
		{
			get
			{
				return strApplicable;
			}
			set
			{
				strApplicable = value;
			}
		}

		public string AccessRight
		{
			get
			{
				return strAccessRight;
			}
			set
			{
				strAccessRight = value;
			}
		}

		/// <summary>
		/// InsertTableDefination treats "Edit" as editing existing sub-columns and anything else as
		/// a first save.
		/// </summary>
		public string Mode
		{
			get
			{
				return strMode;
			}
			set
			{
				strMode=value;
			}
		}
		public int AccessGroupID
		{
			get
			{
				return intAccGRID;
			}
			set
			{
				intAccGRID=value;
			}
		}
		/// <summary>
		/// Write-only: setting the type also picks the definition table, value table and lock code.
		/// A value other than the four known types changes strOIFor but leaves the table names as
		/// they were.
		/// </summary>
		public string OtherInfoFor
		{
			set
			{
				strOIFor = value;
				if (strOIFor=="Staff")
				{
					strOIDefTable = "StaffOtherInfoDef";
					strOITable = "StaffOtherInfo";
					strLockCode = "OU";
				}
				else if (strOIFor=="Client")
				{
					strOIDefTable = "ClientOtherInfoDef";
					strOITable = "ClientOtherInfo";
					strLockCode = "OC";
				}
				else if (strOIFor=="Supplier")
				{
					strOIDefTable = "SuppOtherInfoDef";
					strOITable = "SuppOtherInfo";
					strLockCode = "OS";
				}
				else if (strOIFor=="Job")
				{
					strOIDefTable = "JobOtherInfoDef";
					strOITable = "JobOtherInfo";
					strLockCode = "OJ";
				}
			}
		}
		/// <summary>
		/// Wanted sub-column rows for a Table-type field, consumed by InsertTableDefination.
		/// </summary>
		public DataTable DataTableTableType
		{
			get
			{
				return dtTypeTable;
			}
			set
			{
				dtTypeTable = value;
			}
		}
		/// <summary>
		/// Sub-column rows as they were before editing; in Edit mode rows with no same-named,
		/// same-typed row in DataTableTableType are dropped.
		/// </summary>
		public DataTable DataTableTempTableType
		{
			get
			{
				return dtTempTypeTable;
			}
			set
			{
				dtTempTypeTable = value;
			}
		}
		/// <summary>
		/// Last error or validation message; several methods clear it at the start and signal
		/// failure with false, null or "".
		/// </summary>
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
		#endregion

		//This is for the ClientOtherInformation
		public bool InsertClientOtherInfoData(int mClientID, string mField, string mFieldType, string mFieldValue)
		{
			// Saves one value of one field for one client: if the client already has a
			// ClientOtherInfo row the column is updated, otherwise a row is inserted with just
			// ClientID and that column. Only Text, Lookup, Memo, DateTime, Number and Yes/No get a
			// value parameter. Returns false with the SQL message on a database error.
			SqlDataReader sqlRdr = null;
			strErrMsg = "";
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Open();
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;

				// The rows are only counted; any count above zero chooses the UPDATE path.
				string strSql = "Select * From ClientOtherInfo Where ClientID=" + mClientID;
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Clear();
				sqlRdr = sqlComm.ExecuteReader();
				int intCountNew = 0;
				while(sqlRdr.Read())
				{
					intCountNew++;
				}
				sqlRdr.Close();

				if (intCountNew > 0)
				{
					try
					{
						strSql = "Update ClientOtherInfo Set " + QuoteIdentifier(mField) + "= @FieldValue Where ClientID=@ClientID";
						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
						sqlComm.Parameters["@ClientID"].Value = mClientID;
						if(mFieldType == "Text" || mFieldType == "Lookup" || mFieldType == "Memo")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.VarChar));
							sqlComm.Parameters["@FieldValue"].Value = mFieldValue;
						}
						if(mFieldType == "DateTime")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.DateTime));
							// An empty value or "//" stores NULL; anything else must parse with
							// Convert.ToDateTime or the outer catch returns false.
							if (mFieldValue.Trim() == "" || mFieldValue.Trim() == "//")
								sqlComm.Parameters["@FieldValue"].Value = DBNull.Value;
							else
								sqlComm.Parameters["@FieldValue"].Value = Convert.ToDateTime(mFieldValue);
						}
						if(mFieldType == "Number")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.Decimal));
							sqlComm.Parameters["@FieldValue"].Value = Convert.ToDouble(mFieldValue);
						}
						// The value must read as a Boolean such as "True" or "False"; it is stored
						// as the words "Yes" or "No", while the DataRow overloads store "Y" or
						// "N".
						if(mFieldType == "Yes/No")
						{
							bool boolRecord = false;
							boolRecord = Convert.ToBoolean(mFieldValue.Trim());
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.VarChar));
							if (boolRecord)
								sqlComm.Parameters["@FieldValue"].Value = "Yes";
							else
								sqlComm.Parameters["@FieldValue"].Value = "No";
						}
						sqlComm.ExecuteNonQuery();
					}
					catch( SqlException sqlEx )
					{
						ErrorMsg = sqlEx.Message;
						sqlComm.Dispose();
						Connection.Close();
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				else
				{
					try
					{
						strSql = "Insert into ClientOtherInfo(ClientID," + QuoteIdentifier(mField) + ") Values (@ClientID, @FieldValue)";
						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
						sqlComm.Parameters["@ClientID"].Value = mClientID;
						if(mFieldType == "Text" || mFieldType == "Lookup" || mFieldType == "Memo")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.VarChar));
							sqlComm.Parameters["@FieldValue"].Value = mFieldValue;
						}
						if(mFieldType == "DateTime")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.DateTime));
							if (mFieldValue.Trim() == "" || mFieldValue.Trim() == "//")
								sqlComm.Parameters["@FieldValue"].Value = DBNull.Value;
							else
								sqlComm.Parameters["@FieldValue"].Value = Convert.ToDateTime(mFieldValue);
						}
						if(mFieldType == "Number")
						{
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.Decimal));
							sqlComm.Parameters["@FieldValue"].Value = Convert.ToDouble(mFieldValue);
						}
						if(mFieldType == "Yes/No")
						{
							bool boolRecord = false;
							boolRecord = Convert.ToBoolean(mFieldValue.Trim());
							sqlComm.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.VarChar));
							if (boolRecord)
								sqlComm.Parameters["@FieldValue"].Value = "Yes";
							else
								sqlComm.Parameters["@FieldValue"].Value = "No";
						}
						sqlComm.ExecuteNonQuery();
					}
					catch(SqlException sqlEx)
					{
						ErrorMsg = sqlEx.Message;
						sqlComm.Dispose();
						Connection.Close();
						Cursor.Current = Cursors.Default;
						return false;
					}
				}

				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Saves a whole grid row for one client: every value field applicable to mClientType is
		/// written from the dr column named by its FieldName, as in FetchAllGridData's grid. An
		/// existing ClientOtherInfo row is updated, otherwise one is inserted. dr must have a
		/// column for every applicable FieldName, or the lookup throws and the method returns
		/// false.
		/// </summary>
		public bool InsertClientOtherInfoData(int mClientID, DataRow dr,string mClientType)
		{
			SqlDataReader sqlRdr = null;
			strErrMsg = "";
			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                Connection.Open();
				sqlComm = new SqlCommand();
				sqlComm.Connection = Connection;

				string strSql;

				DataTable dtTempTypes = new DataTable();
				// Same applicability test as FetchAllGridData, so the fields written match the
				// columns that grid showed.
				strSql = "Select * from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and (ApplicableFor is null or ApplicableFor = @ClientType or ApplicableFor like @ClientType + ',%' or ApplicableFor like '%,' + @ClientType + ',%' or ApplicableFor like '%,' + @ClientType) ";
				SqlDataAdapter sDARead = new SqlDataAdapter(strSql,Connection);
				sDARead.SelectCommand.Parameters.Add(new SqlParameter("@ClientType",SqlDbType.VarChar));
				sDARead.SelectCommand.Parameters["@ClientType"].Value = mClientType.ToString();
				sDARead.Fill(dtTempTypes);

				strSql = "Select * From ClientOtherInfo Where ClientID=" + mClientID;
				sqlComm.CommandText = strSql;
				sqlComm.Parameters.Clear();
				sqlRdr = sqlComm.ExecuteReader();
				int intCountNew = 0;
				while(sqlRdr.Read())
				{
					intCountNew++;
				}
				sqlRdr.Close();

				if (intCountNew > 0)
				{
					try
					{
						strSql = "Select Max(SerialNo) AS MAXSLNO From ClientOtherInfoDef";
						sqlComm.CommandText = strSql;
						sqlRdr = sqlComm.ExecuteReader();
						int maxSLNO = 0;
			
						while(sqlRdr.Read())
						{
						maxSLNO = Convert.ToInt32(sqlRdr["MAXSLNO"].ToString());
						}
						sqlRdr.Close();

						strSql = "";
						int intMax = intCountNew;

						string strValues = "";
						// Builds "Field1 = @Field1, Field2 = @Field2, " while adding one typed
						// parameter per field: Number as Int or Decimal by FieldDec, DateTime with
						// "" or "//" as NULL, Yes/No as "Y" or "N" from a Boolean, and anything
						// else as text.
						foreach(DataRow OIDr in dtTempTypes.Rows)
						{
							strValues = strValues + OIDr["FieldName"].ToString() + " = @" + OIDr["FieldName"].ToString() + ", ";
							if (OIDr["FieldType"].ToString() == "Number")
							{
								if (Convert.ToInt32(OIDr["FieldDec"].ToString()) <=0)
								{
									sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Int));
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToInt32(dr[OIDr["FieldName"].ToString()].ToString());
								}
								else
								{
									sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Decimal));
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDouble(dr[OIDr["FieldName"].ToString()].ToString());
								}
							}
							else if (OIDr["FieldType"].ToString() == "DateTime")
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.DateTime));
								if (dr[OIDr["FieldName"].ToString()].ToString().Trim() == "" || dr[OIDr["FieldName"].ToString()].ToString().Trim() == "//")
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
								else
								{
									// In the UPDATE path a date that does not parse is stored as
									// NULL; the INSERT path below lets the parse error through.
									try
									{
										sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDateTime(dr[OIDr["FieldName"].ToString()].ToString());
									}
									catch
									{
										sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
									}
								}
							}
							else if (OIDr["FieldType"].ToString() == "Yes/No")
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
								if (Convert.ToBoolean(dr[OIDr["FieldName"].ToString()].ToString()))
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
								else
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "N";
							}
							else
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["FieldName"].ToString()].ToString();
							}
							
						}
						// Trimming leaves the trailing comma last, which Substring then drops:
						// "Field1 = @Field1, " becomes "Field1 = @Field1".
						strValues = strValues.Trim();
						if (strValues.Trim() != "")
							strValues = strValues.Substring(0, strValues.Length-1);
						strSql = "Update ClientOtherInfo Set " + strValues + " Where ClientID=@ClientID";
						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
						sqlComm.Parameters["@ClientID"].Value = mClientID;
						sqlComm.ExecuteNonQuery();
					}
					catch( SqlException sqlEx )
					{
						ErrorMsg = sqlEx.Message;
						sqlComm.Dispose();
						Connection.Close();
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				else
				{
					try
					{
						sqlComm.Parameters.Clear();
						int intMax = dr.Table.Columns.Count-4;
					
						string strFields="";
						string strValues="";
						foreach(DataRow OIDr in dtTempTypes.Rows)
						{
							strFields = strFields + OIDr["FieldName"].ToString() + ", ";
							strValues = strValues + "@" + OIDr["FieldName"].ToString() + ", ";
							if (OIDr["FieldType"].ToString() == "Number")
							{
								if (Convert.ToInt32(OIDr["FieldDec"].ToString()) <=0)
								{
									sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Int));
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToInt32(dr[OIDr["FieldName"].ToString()].ToString());
								}
								else
								{
									sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Decimal));
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDouble(dr[OIDr["FieldName"].ToString()].ToString());
								}
							}
							else if (OIDr["FieldType"].ToString() == "DateTime")
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.DateTime));
								if (dr[OIDr["FieldName"].ToString()].ToString().Trim() == "" || dr[OIDr["FieldName"].ToString()].ToString().Trim() == "//")
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
								else
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDateTime(dr[OIDr["FieldName"].ToString()].ToString());
							}
							else if (OIDr["FieldType"].ToString() == "Yes/No")
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
								if (Convert.ToBoolean(dr[OIDr["FieldName"].ToString()].ToString()))
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
								else
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "N";
							}
							else
							{
								sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["FieldName"].ToString()].ToString();
							}

						}
						// Same trimming as the UPDATE path, applied to both the column list and
						// the value list.
						strFields = strFields.Trim();
						strValues = strValues.Trim();
						if (strFields.Trim() != "")
							strFields = strFields.Substring(0, strFields.Length-1);
						if (strValues.Trim() != "")
							strValues = strValues.Substring(0, strValues.Length-1);
						strSql = "Insert into ClientOtherInfo(ClientID," + strFields + ") Values (@ClientID, " + strValues + ")";
						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
						sqlComm.Parameters["@ClientID"].Value = mClientID;
						sqlComm.ExecuteNonQuery();
					}
					catch(SqlException sqlEx)
					{
						ErrorMsg = sqlEx.Message;
						sqlComm.Dispose();
						Connection.Close();
						Cursor.Current = Cursors.Default;
						return false;
					}
				}

				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				sqlComm.Dispose();
				Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Reconciles the sub-columns of a Table-type definition with the rows in dtTypeTable. In
		/// Edit mode, old rows in dtTempTypeTable that no longer have a same-named, same-typed row
		/// are deleted from ClientOtherInfoTableDef and their columns dropped from
		/// ClientOtherInfoTable. Each wanted row then either updates its existing definition or
		/// gets a new column and a new definition row under pID. Rows whose IsChange is neither
		/// "YES" nor empty are left alone.
		/// </summary>
		void InsertTableDefination(SqlCommand sqlComm, int pID)
		{
			string strSql = "";
			string strSql1 = "";
			bool blnRecord = false;
			string strField = "";

			strSql = "Insert into ClientOtherInfoTableDef(ClientDefID, [Field], FieldDesc, FieldDataType, FieldSize, FieldDecimal, LookupData, DefaultData) "; 
			strSql += " Values (@ClientDefID, @Field, @FieldDesc, @FieldDataType, @FieldSize, @FieldDecimal, @LookupData, @DefaultData)";
			string strFieldName="Field";
			string strFieldNo;
			int intCount=0;
			string strRetriveSql="";
			DataRow dRow, DR;


			if (strMode == "Edit")
			{
				foreach(DataRow DR1 in dtTempTypeTable.Rows)
				{
					dRow = DR1;
					blnRecord = false;
					if ( dRow["IsChange"].ToString().ToUpper() == "YES" || dRow["IsChange"].ToString()=="")
					{
						strField = dRow["Field"].ToString().Trim();
						foreach(DataRow DR2 in dtTypeTable.Rows)
						{
							DR = DR2;
							if(DR["Field"] != System.DBNull.Value)
							{
								if (DR["Field"].ToString().Trim() == strField)
								{
									// A row with the same name but a different type does not count
									// as a match, so changing a sub-column's type drops its old
									// column and the loop below creates a new one, losing its
									// values.
									if (dRow["FieldType"].ToString() != DR["FieldType"].ToString())
									{
										continue;
									}
									blnRecord = true;
									break;
								}
							}
						}
						if (!blnRecord)
						{
							try
							{
								// Failures here are written to the console and the loop moves on,
								// so one sub-column that cannot be dropped does not stop the rest.
								if (dRow["Field"].ToString() != "")
								{
									strFieldNo = dRow["Field"].ToString();
									strRetriveSql = "Delete From CLIENTOTHERINFOTABLEDef ";
									strRetriveSql = strRetriveSql + "Where Field = '" + strFieldNo + "' ";
									sqlComm.Parameters.Clear();
									sqlComm.CommandText = strRetriveSql;
									sqlComm.ExecuteNonQuery();
									sqlComm.Parameters.Clear();

									strRetriveSql = "ALTER TABLE CLIENTOTHERINFOTABLE ";
									strRetriveSql = strRetriveSql + "DROP COLUMN " + strFieldNo + "  ";
									sqlComm.Parameters.Clear();
									sqlComm.CommandText = strRetriveSql;
									sqlComm.ExecuteNonQuery();
									sqlComm.Parameters.Clear();
								}
							}
							catch(SqlException ex)
							{
								Console.Write(ex.Message);
							}
						}
					}
				}
			}

			strFieldNo = "";
			strRetriveSql = "";
			blnRecord = false;

			//First get the max value of the field count
			strRetriveSql = "select MAX(CAST(SUBSTRING(field, 6, 100) AS int)) AS MAXCNT from ClientOtherInfoTableDef";
			// With Field3 and Field7 already defined across all tables this yields 7, and the
			// first new sub-column below becomes Field8; NULL, for no rows, leaves the count at 0.
			sqlComm.CommandText = strRetriveSql;
			sqlComm.Parameters.Clear();
			SqlDataReader sqlRdr = null;
			sqlRdr = sqlComm.ExecuteReader();
			if(sqlRdr.Read())
			{
				if(sqlRdr["MAXCNT"] != System.DBNull.Value)
					intCount = Convert.ToInt32(sqlRdr["MAXCNT"].ToString());
			}
			sqlRdr.Close();
			foreach(DataRow DR1 in dtTypeTable.Rows)
			{
				dRow = DR1;
				blnRecord = false;
				if ( dRow["IsChange"].ToString().ToUpper() == "YES" || dRow["IsChange"].ToString()=="")
				{
					strField = dRow["Field"].ToString().Trim();
					foreach(DataRow DR2 in dtTempTypeTable.Rows)
					{
						DR = DR2;
						if(DR["Field"] != System.DBNull.Value)
						{
							if (DR["Field"].ToString().Trim() == strField)
							{
								if (dRow["FieldType"].ToString() != DR["FieldType"].ToString())
								{
									continue;
								}
								blnRecord = true;
								break;
							}
						}
					}

					strFieldNo = "";
					// The counter moves for every row considered, matched or not, so new names
					// stay above every existing number but may skip some: with a maximum of 7, a
					// matched row uses up 8 and the next new row becomes Field9.
					intCount = intCount + 1;
					strFieldNo = strFieldName + intCount.ToString();

					if (!blnRecord)
					{

						try
						{
							strSql1 = "ALTER TABLE CLIENTOTHERINFOTABLE ";
							strSql1 = strSql1 + "ADD " + strFieldNo + "  ";
							if (dRow["FieldType"].ToString() == "Text")
							{
								strSql1 = strSql1 + "VarChar(" + dRow["FieldSize"].ToString() + ") ";
							}
							else if (dRow["FieldType"].ToString() == "Memo")
							{
								strSql1 += "VarChar(2000) ";
							}
							else if (dRow["FieldType"].ToString() == "DateTime")
							{
								strSql1 += "DateTime ";
							}
							else if (dRow["FieldType"].ToString() == "Number" && (dRow["FieldDec"].ToString() == "" || dRow["FieldDec"].ToString() == "0"))
							{
								// A Number with no or zero decimals becomes INT, otherwise
								// Numeric(18, decimals).
								strSql1 += "INT ";
							}
							else if (dRow["FieldType"].ToString() == "Number" && dRow["FieldDec"].ToString() != "")
							{
								strSql1 = strSql1 + "Numeric( 18, " + dRow["FieldDec"].ToString() + ") ";
							}
							else if (dRow["FieldType"].ToString() == "Yes/No") 
							{
								strSql1 += " Char(3) ";
							}
							else if (dRow["FieldType"].ToString() == "Lookup") 
							{
								strSql1 += "Varchar(2000) ";
							}
							sqlComm.CommandText = strSql1;
							sqlComm.Parameters.Clear();
							sqlComm.ExecuteNonQuery();
						}
						catch(Exception ex)
						{
							// When the column cannot be added its definition row is not written
							// either; the error stays in ErrorMsg and the next row is processed.
							ErrorMsg = ex.ToString();
							continue;
						}

						sqlComm.CommandText = strSql;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@ClientDefID",SqlDbType.Int));
						sqlComm.Parameters["@ClientDefID"].Value = pID;
						sqlComm.Parameters.Add(new SqlParameter("@Field",SqlDbType.VarChar,50));
						sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar,50));
						sqlComm.Parameters.Add(new SqlParameter("@FieldDataType",SqlDbType.VarChar,30));
						sqlComm.Parameters.Add(new SqlParameter("@FieldSize",SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@FieldDecimal",SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@LookupData",SqlDbType.VarChar,1000));
						sqlComm.Parameters.Add(new SqlParameter("@DefaultData",SqlDbType.VarChar,100));

						sqlComm.Parameters["@Field"].Value = strFieldNo;
						sqlComm.Parameters["@FieldDesc"].Value = dRow["FieldDesc"].ToString();
						sqlComm.Parameters["@FieldDataType"].Value = dRow["FieldType"].ToString();
						if (dRow["FieldSize"].ToString() != "")
						{
							sqlComm.Parameters["@FieldSize"].Value = dRow["FieldSize"].ToString();
						}
						else
						{
							sqlComm.Parameters["@FieldSize"].Value = 0;
						}
						if (dRow["FieldDec"].ToString() != "")
						{
							sqlComm.Parameters["@FieldDecimal"].Value = dRow["FieldDec"].ToString();
						}
						else
						{
							sqlComm.Parameters["@FieldDecimal"].Value = 0;
						}
						if (dRow["LookupValue"].ToString().Trim() !="")
							sqlComm.Parameters["@LookupData"].Value = dRow["LookupValue"].ToString();
						else
							sqlComm.Parameters["@LookupData"].Value = "";
						if (dRow["DefaultData"].ToString().Trim() != "")
							sqlComm.Parameters["@DefaultData"].Value = dRow["DefaultData"].ToString();
						else
							sqlComm.Parameters["@DefaultData"].Value = "";
						sqlComm.ExecuteNonQuery();
						sqlComm.Parameters.Clear();
					}
				}
				// A row matching an existing sub-column only updates its definition, keyed by its
				// current Field name; its column keeps its type and size.
				if (blnRecord)
				{
					string strUpdateSql = "Update ClientotherinfoTableDef Set FieldDesc=@FieldDesc, FieldSize=@FieldSize,";
					strUpdateSql += "FieldDecimal=@FieldDecimal,LookUpData=@LookUpData,DefaultData=@DefaultData WHERE Field=@Field";

					sqlComm.CommandText = strUpdateSql;
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new SqlParameter("@FieldDesc",SqlDbType.VarChar,50));
					sqlComm.Parameters.Add(new SqlParameter("@FieldSize",SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@FieldDecimal",SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@LookUpData",SqlDbType.VarChar,1000));
					sqlComm.Parameters.Add(new SqlParameter("@DefaultData",SqlDbType.VarChar,100));
					sqlComm.Parameters.Add(new SqlParameter("@Field",SqlDbType.VarChar,50));
					if (dRow["Field"].ToString().Trim() !="")
						sqlComm.Parameters["@Field"].Value = dRow["Field"].ToString();
					else
						sqlComm.Parameters["@Field"].Value = "";
					if (dRow["FieldDesc"].ToString().Trim() !="")
						sqlComm.Parameters["@FieldDesc"].Value = dRow["FieldDesc"].ToString();
					else
						sqlComm.Parameters["@FieldDesc"].Value = "";
					if (dRow["FieldSize"].ToString() != "")
					{
						sqlComm.Parameters["@FieldSize"].Value = dRow["FieldSize"].ToString();
					}
					else
					{
						sqlComm.Parameters["@FieldSize"].Value = 0;
					}
					if (dRow["FieldDec"].ToString() != "")
					{
						sqlComm.Parameters["@FieldDecimal"].Value = dRow["FieldDec"].ToString();
					}
					else
					{
						sqlComm.Parameters["@FieldDecimal"].Value = 0;
					}
					if (dRow["LookupValue"].ToString().Trim() !="")
						sqlComm.Parameters["@LookupData"].Value = dRow["LookupValue"].ToString();
					else
						sqlComm.Parameters["@LookupData"].Value = "";
					if (dRow["DefaultData"].ToString().Trim() != "")
						sqlComm.Parameters["@DefaultData"].Value = dRow["DefaultData"].ToString();
					else
						sqlComm.Parameters["@DefaultData"].Value = "";
					try
					{
						sqlComm.ExecuteNonQuery();
						sqlComm.Parameters.Clear();
					}
					catch(SqlException ex)
					{
						Console.Write(ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Import-style save of one client row: strFieldName is a comma list of field descriptions
		/// with spaces removed, and dr has columns with those same names. Definitions are matched
		/// on FieldDesc with its spaces stripped, so a column "DateJoined" fills the field
		/// described as "Date Joined". Database errors are shown in a message box and the method
		/// still returns true.
		/// </summary>
		public bool InsertClientOtherInfoData(int mClientID, DataRow dr, bool boolInsert,string strPath,string strFieldName)
		{
			SqlDataReader sqlRdr = null;
			strErrMsg = "";
			Cursor.Current = Cursors.WaitCursor;
			if (Connection.State == ConnectionState.Open)
			{
				Connection.Close();
			}
			Connection.Open();

			string strSql;

			DataTable dtTempTypes = new DataTable();
			SqlCommand sqlFieldComm = new SqlCommand();
			sqlFieldComm.Connection = Connection;
			// The query returns FieldDesc with spaces removed, and that text is then used as the
			// dr column name for each field.
			strSql = "Select FieldDec,FieldType,FieldName,Replace(FieldDesc,' ','') as FieldDesc from ClientOtherInfoDef Where FieldType not in ('Tab Page','Group', 'Table') and Replace(FieldDesc,' ','') in (" + AddInListParameters(sqlFieldComm.Parameters, "@FieldDesc", strFieldName) + ") order by FieldDesc";
			sqlFieldComm.CommandText = strSql;
			SqlDataAdapter sDARead = new SqlDataAdapter(sqlFieldComm);
			sDARead.Fill(dtTempTypes);

			strSql = "Select * From ClientOtherInfo Where ClientID=" + mClientID;
			sqlComm = new SqlCommand();

			sqlComm.CommandText = strSql;
			sqlComm.Connection = Connection;
			sqlComm.Parameters.Clear();
			sqlRdr = sqlComm.ExecuteReader();
			int intCountNew = 0;
			while(sqlRdr.Read())
			{
				intCountNew++;
			}
			sqlRdr.Close();

			if (intCountNew > 0)
			{
				try
				{
					strSql = "Select Max(SerialNo) AS MAXSLNO From ClientOtherInfoDef";
					sqlComm.CommandText = strSql;
					sqlRdr = sqlComm.ExecuteReader();
					int maxSLNO = 0;
			
					while(sqlRdr.Read())
					{
						maxSLNO = Convert.ToInt32(sqlRdr["MAXSLNO"].ToString());
					}
					sqlRdr.Close();

					strSql = "";
					int intMax = intCountNew;

					string strValues = "";
					foreach(DataRow OIDr in dtTempTypes.Rows)
					{
						strValues = strValues + OIDr["FieldName"].ToString() + " = @" + OIDr["FieldName"].ToString() + ", ";
						if (OIDr["FieldType"].ToString().ToUpper() == "NUMBER")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Decimal));
							if (dr[OIDr["FieldDesc"].ToString()] != DBNull.Value)
							{
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDecimal(dr[OIDr["Fielddesc"].ToString()].ToString());
							}
							else
							{
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
							}
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "DATETIME")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.DateTime));
							if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "" || dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "//")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
							else
							{
								// A date before 1900 is stored as NULL; the check parses the
								// value, so text that is not a date throws.
								if ((Convert.ToDateTime(dr[OIDr["FieldDesc"].ToString()].ToString().Trim())).Year < 1900)
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
								else
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDateTime(dr[OIDr["Fielddesc"].ToString()].ToString());
							}
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "YES/NO")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							// "No" stores "N", "Yes" or the single letter "a" stores "Y", and
							// anything else stores NULL; this path compares case-sensitively,
							// while the INSERT path below ignores case for "Yes" and "No".
							if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "No")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "N";
							else if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "Yes")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
							else if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "a")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
							else
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "LOOKUP")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["Fielddesc"].ToString()].ToString();
						}
						else
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["Fielddesc"].ToString()].ToString();
						}
							
					}
					strValues = strValues.Trim();
					if (strValues.Trim() != "")
						strValues = strValues.Substring(0, strValues.Length-1);
					strSql = "Update ClientOtherInfo Set " + strValues + " Where ClientID=@ClientID";
					sqlComm.CommandText = strSql;
					sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
					sqlComm.Parameters["@ClientID"].Value = mClientID;
					sqlComm.ExecuteNonQuery();
				}
				catch( SqlException sqlEx )
				{
					ErrorMsg = sqlEx.Message;
					MessageBox.Show(ErrorMsg);
				}
			}
			else
			{
				try
				{
					sqlComm.Parameters.Clear();
					int intMax = dr.Table.Columns.Count - 1;
					
					string strFields="";
					string strValues="";
					foreach(DataRow OIDr in dtTempTypes.Rows)
					{
						strFields = strFields + OIDr["FieldName"].ToString() + ", ";
						strValues = strValues + "@" + OIDr["FieldName"].ToString() + ", ";
						if (OIDr["FieldType"].ToString().ToUpper() == "NUMBER")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.Decimal));
							if (dr[OIDr["FieldDesc"].ToString()] != DBNull.Value)
							{
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDecimal(dr[OIDr["Fielddesc"].ToString()].ToString());
							}
							else
							{
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
							}
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "DATETIME")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.DateTime));
							if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "" || dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "//")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
							else
							{
								if ((Convert.ToDateTime(dr[OIDr["FieldDesc"].ToString()].ToString().Trim())).Year < 1900)
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
								else
									sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = Convert.ToDateTime(dr[OIDr["Fielddesc"].ToString()].ToString());
							}
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "YES/NO")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim().ToUpper() == "NO")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "N";
							else if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim().ToUpper() == "YES")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
							else if (dr[OIDr["FieldDesc"].ToString()].ToString().Trim() == "a")
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = "Y";
							else
								sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = DBNull.Value;
						}
						else if (OIDr["FieldType"].ToString().ToUpper() == "LOOKUP")
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["Fielddesc"].ToString()].ToString();
						}
						else
						{
							sqlComm.Parameters.Add(new SqlParameter("@" + OIDr["FieldName"].ToString(),SqlDbType.VarChar));
							sqlComm.Parameters["@" + OIDr["FieldName"].ToString()].Value = dr[OIDr["Fielddesc"].ToString()].ToString();
						}

					}
					strFields = strFields.Trim();
					strValues = strValues.Trim();
					if (strFields.Trim() != "")
						strFields = strFields.Substring(0, strFields.Length-1);
					if (strValues.Trim() != "")
						strValues = strValues.Substring(0, strValues.Length-1);
					strSql = "Insert into ClientOtherInfo(ClientID," + strFields + ") Values (@ClientID," + strValues + ")";
					sqlComm.CommandText = strSql;
					sqlComm.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
					sqlComm.Parameters["@ClientID"].Value = mClientID;
					sqlComm.ExecuteNonQuery();
				}
				catch(SqlException sqlEx)
				{
					MessageBox.Show(sqlEx.Message);
				}
			}

			sqlComm.Dispose();
			Connection.Close();
			Cursor.Current = Cursors.Default;
			return true;
		}

		/// <summary>
		/// Returns an open reader over the sub-column definitions of the current ID; the caller
		/// must close it, and the connection stays open until then. On error any reader is closed
		/// and ErrorMsg set.
		/// </summary>
		public SqlDataReader FetchTableData()
		{
			string strSql;
			SqlDataReader sqlRdr = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
				strSql = "SELECT * FROM ClientOtherInfoTableDef WHERE ClientDefID = @ID ";
				sqlComm = new SqlCommand(strSql, Connection);
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Connection.Open();
				sqlRdr = sqlComm.ExecuteReader();
				Cursor.Current = Cursors.Default;
				return sqlRdr;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				if (sqlRdr != null) sqlRdr.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return sqlRdr;
			}
		}

		/// <summary>
		/// Counts definitions in ClientOtherInfoDef described as 'Default'; FetchTabPageData adds
		/// its own "Default" entry only when this is 0. It runs on Connection as it stands and
		/// returns 0 on error.
		/// </summary>
		public int GetDefaultTab()
		{
			string strSql;
			int intCount=0;

			SqlDataReader sqlRdr = null;
			try
			{
				strSql = "SELECT Count(*) as CNT FROM ClientOtherInfoDef where FieldDesc='Default'";
				SqlCommand sqlComm = new SqlCommand(strSql, Connection);

				sqlRdr = sqlComm.ExecuteReader();
				if(sqlRdr.Read())
				{
					if(sqlRdr["CNT"] != System.DBNull.Value)
					{
						intCount = Convert.ToInt32(sqlRdr["CNT"].ToString());
						sqlRdr.Close();
					}
					sqlRdr.Close();
					return intCount;
				}
				sqlRdr.Close();
				return intCount;
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
				return intCount;
			}
		}

		/// <summary>
		/// Wraps a column name in square brackets after trimming, doubling any "]" so the name
		/// stays one identifier: "Field13" gives "[Field13]" and "a]b" gives "[a]]b]".
		/// </summary>
		private static string QuoteIdentifier(string name)
		{
			return "[" + name.Trim().Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Turns a comma list into VarChar parameters named prefix0, prefix1 and so on, added to
		/// parameters, and returns their names joined by ", " for an IN clause. Unquoted items are
		/// trimmed; items in single quotes keep commas and spaces, with two quotes read as one. "A,
		/// 'B,C', 'it''s'" gives three parameters holding A, B,C and it's.
		/// </summary>
		private static string AddInListParameters(SqlParameterCollection parameters, string prefix, string list)
		{
			StringBuilder names = new StringBuilder();
			int pos = 0;
			int count = 0;
			while (pos < list.Length)
			{
				while (pos < list.Length && char.IsWhiteSpace(list[pos])) pos++;
				if (pos >= list.Length) break;
				StringBuilder value = new StringBuilder();
				// An opening quote starts a quoted item, read up to the matching closing quote.
				// Reaching the end first, or finding anything but spaces between the closing quote
				// and the next comma, throws ArgumentException.
				if (list[pos] == '\'')
				{
					pos++;
					while (true)
					{
						if (pos >= list.Length)
							throw new ArgumentException("Unterminated value in list.");
						if (list[pos] == '\'')
						{
							if (pos + 1 < list.Length && list[pos + 1] == '\'')
							{
								value.Append('\'');
								pos += 2;
								continue;
							}
							pos++;
							break;
						}
						value.Append(list[pos++]);
					}
					while (pos < list.Length && char.IsWhiteSpace(list[pos])) pos++;
					if (pos < list.Length && list[pos] != ',')
						throw new ArgumentException("Invalid value list.");
				}
				else
				{
					while (pos < list.Length && list[pos] != ',') value.Append(list[pos++]);
					// An unquoted item runs to the next comma; an empty one such as the middle of
					// "A,,B" still becomes a parameter holding "".
					value = new StringBuilder(value.ToString().Trim());
				}
				// Skips the comma, so a trailing comma as in "A," ends the loop without an extra
				// item.
				if (pos < list.Length) pos++;
				string name = prefix + count.ToString();
				count++;
				parameters.Add(new SqlParameter(name, SqlDbType.VarChar)).Value = value.ToString();
				if (names.Length > 0) names.Append(", ");
				names.Append(name);
			}
			// With no items the list is NULL, which keeps IN() valid while matching no row, since
			// a comparison with NULL is never true.
			if (names.Length == 0) names.Append("NULL");
			return names.ToString();
		}
	}
}
