/*
 * Reads and updates a Jet (Access) database over OLE DB, found through the file path in
 * AdestDataPath. Each method that queries rebuilds the connection string from that path, opens its
 * own connection and closes it before returning, so callers must set AdestDataPath (and AdestTable
 * or DriveData where used) first. ConnectToAdest and IsTableExist check the database and the
 * configured table. GetAdestClientData appends a client's documents to AdestData. AddCustomField
 * adds a ClientCode column and its AD_SCHEMA entry. AddDriveData replaces AI_DBCat and menu rows
 * with DriveData's rows. Most failures come back as a message string, or are swallowed and return
 * nothing.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace VelroZo {
    public class AdestIntegration {
        private string strConnString = "";
        /// <summary>
        /// Path to the database file, placed after "Data Source=" in every connection string.
        /// </summary>
        public string AdestDataPath = "";
        /// <summary>
        /// Used as a parameter value in IsTableExist and GetOptionID, but concatenated directly
        /// into the FROM clause in GetAdestClientData, so it must be an exact table name there.
        /// </summary>
        public string AdestTable = "";
        /// <summary>
        /// Result table for GetAdestClientData, which only adds rows and never clears them, so
        /// repeated calls accumulate rows across clients.
        /// </summary>
        public DataTable AdestData = null;
        /// <summary>
        /// Null until the caller assigns it; AddDriveData reads its Rows and expects
        /// string-convertible Code and Name columns.
        /// </summary>
        public DataTable DriveData = null;
        public AdestIntegration() {
            strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            // Column order matters: GetAdestClientData adds rows as positional object arrays in
            // exactly this order of eight columns.
            this.AdestData = new DataTable("AdestData");
            this.AdestData.Columns.Add("DocMasterID", Type.GetType("System.Int32"));
            this.AdestData.Columns.Add("LocationID", Type.GetType("System.Int32"));
            this.AdestData.Columns.Add("Date", Type.GetType("System.String"));
            this.AdestData.Columns.Add("ReferenceNumber", Type.GetType("System.Int32"));
            this.AdestData.Columns.Add("DocumentType", Type.GetType("System.String"));
            this.AdestData.Columns.Add("FileType", Type.GetType("System.String"));
            this.AdestData.Columns.Add("Status", Type.GetType("System.String"));
            this.AdestData.Columns.Add("DocumentPath", Type.GetType("System.String"));
        }
        /// <summary>
        /// Returns an empty string when AD_SCHEMA exists and has at least one row, "Invalid Adest
        /// Database" when it is empty, and an error message when anything throws, such as a missing
        /// file or missing table.
        /// </summary>
        public string ConnectToAdest() {
            int RecCnt = 0;
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                strSqlSt = "SELECT COUNT(*) As RECCNT FROM AD_SCHEMA";
                DBCmd = new OleDbCommand();
                DBCmd.CommandText = strSqlSt;
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                DBReader = DBCmd.ExecuteReader();
                if (DBReader.Read()) {
                    // COUNT(*) always yields one row; the value goes through ToString before
                    // conversion, so any numeric type the provider returns is accepted.
                    RecCnt = Convert.ToInt32(DBReader["RECCNT"].ToString());
                }
                DBReader.Close();
                DBConn.Close();
                DBConn.Dispose();
                DBCmd.Dispose();
                if (RecCnt > 0) {
                    return "";
                } else {
                    return "Invalid Adest Database";
                }
            } catch (Exception ex) {
                return "Error in Fetching Adest Data";
            }
        }
        /// <summary>
        /// Uses the same return convention as ConnectToAdest, but counts AD_Categories rows whose
        /// Tablename equals the trimmed AdestTable, so it succeeds only when that table is
        /// registered.
        /// </summary>
        public string IsTableExist() {
            int RecCnt = 0;
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                strSqlSt = "SELECT COUNT(*) As RECCNT FROM AD_Categories where Tablename= @TableName";
                DBCmd = new OleDbCommand();
                DBCmd.CommandText = strSqlSt;
                // The OLE DB provider binds parameters by position, not by name; with a single
                // placeholder the name is only used to find the parameter again.
                DBCmd.Parameters.Add(new OleDbParameter("@TableName", OleDbType.VarChar));
                DBCmd.Parameters["@TableName"].Value = this.AdestTable.Trim();
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                DBReader = DBCmd.ExecuteReader();
                if (DBReader.Read()) {
                    RecCnt = Convert.ToInt32(DBReader["RECCNT"].ToString());
                }
                DBReader.Close();
                DBConn.Close();
                DBConn.Dispose();
                DBCmd.Dispose();
                if (RecCnt > 0) {
                    return "";
                } else {
                    return "Invalid Adest Database";
                }
            } catch (Exception ex) {
                return "Error in Fetching Adest Data";
            }
        }
        /// <summary>
        /// An empty client code returns AdestData as it stands without touching the database; a
        /// database error returns null.
        /// </summary>
        public DataTable GetAdestClientData(string ClientCode) {
            if (ClientCode == "") return this.AdestData;
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                // Source columns are renamed by position on the way in: Reference fills
                // ReferenceNumber and DocType fills DocumentType.
                strSqlSt = "SELECT DocMasterID, LocationID, [Date],Reference,  DocType,FileType,Status FROM " + this.AdestTable + " WHERE ClientCode=@ClientCode";
                DBCmd = new OleDbCommand();
                DBCmd.CommandText = strSqlSt;
                DBCmd.Parameters.Add(new OleDbParameter("@ClientCode", OleDbType.VarChar));
                DBCmd.Parameters["@ClientCode"].Value = ClientCode;
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                DBReader = DBCmd.ExecuteReader();
                string strDate = "";
                while (DBReader.Read()) {
                    strDate = "";
                    // A null date becomes an empty string; otherwise the value is parsed under the
                    // current culture and rewritten as day/month/year with two-digit day and
                    // month.
                    if (DBReader["Date"] != DBNull.Value) {
                        DateTime ApplnDate = Convert.ToDateTime(DBReader["Date"].ToString());
                        strDate = ApplnDate.ToString("dd/MM/yyyy");
                    }
                    // DocumentPath is left empty here and filled in after all rows are read;
                    // Convert.ToInt32 on an empty or non-numeric ID throws.
                    this.AdestData.Rows.Add(
                        new object[] {
                    Convert.ToInt32(DBReader["DocMasterID"].ToString()),
                    Convert.ToInt32(DBReader["LocationID"].ToString()),
                    strDate,
                    Convert.ToInt32(DBReader["Reference"].ToString()),
                    DBReader["DocType"].ToString(),
                    DBReader["FileType"].ToString(),
                    DBReader["Status"].ToString(),
                    ""
                }
                    );
                }
                // The first reader must be closed before the same connection can run the AD_PATHS
                // query.
                DBReader.Close();
                // The count includes rows kept from earlier calls, so the path step can run even
                // when this client matched nothing.
                if (this.AdestData.Rows.Count > 0) {
                    string strPath = "";
                    DBCmd.CommandText = "SELECT DocumentPath from AD_PATHS";
                    DBReader = DBCmd.ExecuteReader();
                    // Only the first AD_PATHS row is used, and that one path is written into every
                    // row of AdestData, including rows from earlier calls.
                    if (DBReader.Read()) {
                        strPath = DBReader["DocumentPath"].ToString();
                    }
                    DBReader.Close();
                    foreach (DataRow dr in this.AdestData.Rows) {
                        dr["DocumentPath"] = strPath;
                    }
                }
                DBConn.Close();
                DBConn.Dispose();
                DBCmd.Dispose();
                return this.AdestData;
            } catch (OleDbException ex) {
                return null;
            }
        }
        /// <summary>
        /// Each schema step runs in its own empty catch, so a step that fails (for example adding a
        /// column that already exists) does not stop the next one. The result reports only whether
        /// the AD_CLIENTFILES category was found, not whether the insert succeeded.
        /// </summary>
        public string AddCustomField() {
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            int CatID = 0;
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                DBCmd = new OleDbCommand();
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                try {
                    // Ten characters, matching the MaxLen of 10 registered in AD_SCHEMA below.
                    strSqlSt = "Alter Table AD_CLIENTFILES ADD ClientCode varchar(10)";
                    DBCmd.CommandText = strSqlSt;
                    DBCmd.ExecuteNonQuery();
                } catch { }
                try {
                    // CatID stays 0 when AD_CLIENTFILES has no category row or the query fails;
                    // that skips the schema insert and leads to the "Invalid" result.
                    DBCmd.CommandText = "Select CatID From AD_Categories Where TableName='AD_CLIENTFILES'";
                    DBReader = DBCmd.ExecuteReader();
                    if (DBReader.Read()) {
                        CatID = Convert.ToInt32(DBReader["CatID"].ToString());
                    }
                    DBReader.Close();
                } catch { }
                if (CatID > 0) {
                    try {
                        // CatID is an integer read from the database, so concatenating it yields a
                        // plain numeric literal; the remaining values are fixed field settings
                        // naming ClientCode as the column field.
                        strSqlSt = "INSERT INTO AD_SCHEMA ( CatId, FieldLabel, MinLen, MaxLen, FieldType, WindowOrder, OptionId, ColumnField, AILink, AILinkOrder, Caps, ClearOnIndex, IsUnique, ComboTable, ReadOnly, GridColumnWidth, Mask, CoolLink, IndexFocus, RetrieveFocus, CounterTable, ComboEdit, IsAppend, RetrieveReadOnly, CustomFieldClass, DefaultValue ) VALUES (" + CatID.ToString() + ", 'DRIVE Client Code', 0, 10, 1, 0, 0, 'ClientCode', 0, 0, 0, 0, 0, '', 0, 30, '', 0, 0, 0, '', 0, -1, 0, '', '') ";
                        DBCmd.CommandText = strSqlSt;
                        DBCmd.ExecuteNonQuery();
                    } catch { }
                }
                DBConn.Close();
                DBConn.Dispose();
                DBCmd.Dispose();
                if (CatID > 0) {
                    return "";
                } else {
                    return "Invalid Adest Database";
                }
            } catch (Exception ex) {
                return "Error in Fetching Adest Data";
            }

        }
        /// <summary>
        /// Resolves the menu OptionID first over a separate connection, then clears AI_DBCat and
        /// that option's AD_UserMenu rows, and inserts one row of each per DriveData row. Returns
        /// nothing, and all errors are swallowed.
        /// </summary>
        public void AddDriveData() {
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            int ParentID = 0;
            int OptionID = GetOptionID();
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                DBCmd = new OleDbCommand();
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                // These four statements share one catch, so if one fails, the ones after it are
                // skipped and the method still goes on to the inserts.
                try {
                    strSqlSt = "Delete from AI_DBCat";
                    DBCmd.CommandText = strSqlSt;
                    DBCmd.ExecuteNonQuery();
                    DBCmd.Parameters.Clear();

                    // When GetOptionID found nothing, OptionID is 0 and this deletes the menu rows
                    // stored under option 0.
                    strSqlSt = "Delete from AD_UserMenu where OptionID=" + OptionID.ToString();
                    DBCmd.CommandText = strSqlSt;
                    DBCmd.ExecuteNonQuery();
                    DBCmd.Parameters.Clear();
                    // Both text columns are widened to 100 characters before the inserts.
                    strSqlSt = "ALTER TABLE AI_DBCat ALTER COLUMN Name Text(100)";
                    DBCmd.CommandText = strSqlSt;
                    DBCmd.ExecuteNonQuery();
                    DBCmd.Parameters.Clear();
                    strSqlSt = "ALTER TABLE AD_UserMenu ALTER COLUMN Description Text(100)";
                    DBCmd.CommandText = strSqlSt;
                    DBCmd.ExecuteNonQuery();
                    DBCmd.Parameters.Clear();
                } catch { }
                if (this.DriveData.Rows.Count > 0) {
                    // The maximum is read after the deletions, so removed menu rows do not count.
                    // With a maximum of 7 and three DriveData rows, the new rows get ParentID 8, 9
                    // and 10.
                    ParentID = GetMaxParentID();
                    try {
                        // All rows share one try without a transaction, so a failure stops the
                        // remaining rows while the rows already inserted stay.
                        foreach (DataRow dr in DriveData.Rows) {
                            ParentID = ParentID + 1;
                            strSqlSt = "INSERT INTO AI_DBCat(Code,Name)VALUES (@Code,@Name) ";
                            DBCmd.CommandText = strSqlSt;
                            DBCmd.Parameters.Add(new OleDbParameter("@Code", SqlDbType.VarChar));
                            DBCmd.Parameters["@Code"].Value = dr["Code"].ToString().Trim();
                            DBCmd.Parameters.Add(new OleDbParameter("@Name", SqlDbType.VarChar));
                            DBCmd.Parameters["@Name"].Value = dr["Name"].ToString().Trim();
                            DBCmd.ExecuteNonQuery();
                            // The command is reused, and binding is by position, so stale
                            // parameters must be cleared before the next statement adds its own.
                            DBCmd.Parameters.Clear();


                            // Each menu entry uses the row's Name as its Description and ChildID
                            // 0, under the OptionID found for the ClientName field.
                            strSqlSt = "INSERT INTO AD_UserMenu(OptionID,ParentID,ChildID,Description)VALUES (@OptionID,@ParentID,@ChildID,@Description) ";
                            DBCmd.CommandText = strSqlSt;
                            DBCmd.Parameters.Add(new OleDbParameter("@OptionID", SqlDbType.Int));
                            DBCmd.Parameters["@OptionID"].Value = OptionID;
                            DBCmd.Parameters.Add(new OleDbParameter("@ParentID", SqlDbType.Int));
                            DBCmd.Parameters["@ParentID"].Value = ParentID;
                            DBCmd.Parameters.Add(new OleDbParameter("@ChildID", SqlDbType.Int));
                            DBCmd.Parameters["@ChildID"].Value = 0;
                            DBCmd.Parameters.Add(new OleDbParameter("@Description", SqlDbType.VarChar));
                            DBCmd.Parameters["@Description"].Value = dr["Name"].ToString().Trim();
                            DBCmd.ExecuteNonQuery();
                            DBCmd.Parameters.Clear();
                        }
                    } catch { }
                }
                DBConn.Close();
                DBConn.Dispose();
                DBCmd.Dispose();
            } catch { }
        }
        /// <summary>
        /// Returns the largest ParentID in AD_UserMenu, or 0 on any failure. On an empty table Max
        /// yields DBNull, which becomes an empty string, and Convert.ToInt32 then throws; the catch
        /// turns that into 0.
        /// </summary>
        private int GetMaxParentID() {
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            int ParentID = 0;
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                DBCmd = new OleDbCommand();
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                strSqlSt = "Select Max(ParentID) as ID from AD_UserMenu";
                DBCmd.CommandText = strSqlSt;
                DBReader = DBCmd.ExecuteReader();
                if (DBReader.Read()) {
                    ParentID = Convert.ToInt32(DBReader["ID"].ToString());
                }
                DBReader.Close();
            } catch { } finally {
                // The finally block disposes the connection and command whether or not the query
                // succeeded.
                if (DBConn != null) DBConn.Dispose();
                if (DBCmd != null) DBCmd.Dispose();
            }
            return ParentID;
        }
        /// <summary>
        /// Looks up the OptionID of the ClientName field among the schema rows whose category's
        /// TableName equals AdestTable, with null sent as an empty string. It takes the first
        /// matching row, and returns 0 when nothing matches or any step fails.
        /// </summary>
        private int GetOptionID() {
            string strSqlSt = "";
            OleDbConnection DBConn = null;
            OleDbCommand DBCmd = null;
            OleDbDataReader DBReader = null;
            int OptionID = 0;
            this.strConnString = "Provider=MicroSoft.Jet.OLEDB.4.0; Data Source=" + this.AdestDataPath + " ";
            try {
                DBConn = new OleDbConnection(strConnString);
                DBCmd = new OleDbCommand();
                DBCmd.Connection = DBConn;
                DBCmd.Connection.Open();
                strSqlSt = "select OptionID from AD_Schema where ColumnField='ClientName' and CatID in(Select CatID from AD_Categories where TableName=@TableName)";
                DBCmd.CommandText = strSqlSt;
                DBCmd.Parameters.Add(new OleDbParameter("@TableName", OleDbType.VarChar));
                DBCmd.Parameters["@TableName"].Value = this.AdestTable ?? "";
                DBReader = DBCmd.ExecuteReader();
                if (DBReader.Read()) {
                    OptionID = Convert.ToInt32(DBReader["OptionID"].ToString());
                }
                DBReader.Close();
            } catch { } finally {
                if (DBConn != null) DBConn.Dispose();
                if (DBCmd != null) DBCmd.Dispose();
            }
            return OptionID;
        }

    }
}
