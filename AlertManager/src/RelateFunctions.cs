/*
 * Keeps AlertManager's stored values in one XML settings file, writes the log, wraps the product's
 * password routine and reads single values from the database. GetSetting and SetSetting both find
 * an entry through FindSetting by its key and name pair. GetPath and the named getters and setters
 * only choose the key, so AlertManager's own values and the product's last login (under the DRIVE
 * key, written by frmLogin) sit side by side. The database helpers each open a fresh connection
 * from NewConnection. SQL and connection failures are logged, and the caller gets an empty result
 * instead.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using RelateCommon.Functions;

namespace AlertManager
{
    /// <summary>
    /// Shared helpers: the stored settings (config folder, connection settings) kept in the
    /// user's settings file, the log file, password encryption, and single-value look-ups on a
    /// table's column.
    /// </summary>
    public static class RelateFunctions
    {
        // Keys of AlertManager's own settings, and of those that the login (frmLogin) leaves for the product.
        public const string strAlertManagerKey = "AlertManager";
        public const string strDRIVEKey = "DRIVE";

        /// <summary>
        /// Second choice in NewConnection: its connection string is used when strConnectionString
        /// is empty. The helpers in this class build their own connection from that string and
        /// never open or close this object.
        /// </summary>
        public static SqlConnection objConnection;
        /// <summary>
        /// First choice in NewConnection; leaving it empty hands the choice to objConnection, then
        /// to RelateVariables.ConnectionString.
        /// </summary>
        public static string strConnectionString = "";
        public static int intDRIVEStaffID;

        // Timesheet settings for intDRIVEStaffID, read by GetTSMSettings.
        public static string strTSMBatchPeriod = "";
        /// <summary>
        /// Accountable units per batch; GetBatchAccountableUnits in frmMain subtracts the posted
        /// units from it, so GetTSMSettings must have run first.
        /// </summary>
        public static double dblTSMAccUnits;

        #region Stored settings
        // The settings file: one <setting key=".." name="..">value</setting> per stored value, in the
        // user's application-data folder (~/.config/Relate on Linux).
        public static string SettingsFile
        {
            // Computed on each use, so every GetSetting or SetSetting call resolves the folder
            // again; nothing is cached.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Relate", "AlertManager.settings.xml"); }
        }

        /// <summary>
        /// Returns the first setting element whose key and name both match exactly
        /// (case-sensitive); a later duplicate is never read or updated. An element lacking either
        /// attribute casts to null, so it never matches a non-null key or name.
        /// </summary>
        private static XElement FindSetting(XDocument objDoc, string strKey, string strName)
        {
            foreach (XElement objSetting in objDoc.Root.Elements("setting"))
            {
                if ((string)objSetting.Attribute("key") == strKey && (string)objSetting.Attribute("name") == strName)
                    return objSetting;
            }
            return null;
        }

        public static string GetSetting(string strKey, string strName)
        {
            // A missing file reads as empty, the same as a missing or empty entry, so callers
            // cannot tell these apart. A file that exists but is not well-formed XML makes
            // XDocument.Load throw to the caller.
            if (!File.Exists(SettingsFile)) return "";
            XElement objSetting = FindSetting(XDocument.Load(SettingsFile), strKey, strName);
            return objSetting == null ? "" : objSetting.Value;
        }

        public static void SetSetting(string strKey, string strName, string strValue)
        {
            // Creates the Relate folder when needed; CreateDirectory does nothing if it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            // The whole file is loaded and rewritten on every call; the first call starts from an
            // empty settings root.
            XDocument objDoc = File.Exists(SettingsFile) ? XDocument.Load(SettingsFile) : new XDocument(new XElement("settings"));
            XElement objSetting = FindSetting(objDoc, strKey, strName);
            // A new key and name pair is appended, and an existing one has its text replaced. A
            // null value is stored as empty, which GetSetting returns the same as no entry.
            if (objSetting == null)
                objDoc.Root.Add(new XElement("setting", new XAttribute("key", strKey), new XAttribute("name", strName), strValue ?? ""));
            else
                objSetting.Value = strValue ?? "";
            objDoc.Save(SettingsFile);
        }

        /// <summary>
        /// The folder stored under strKey (e.g. "LOC", the folder of Relateconfig.Master). When none
        /// is stored, an environment variable of that name gives it; otherwise "".
        /// </summary>
        public static string GetPath(string strKey)
        {
            string strPath = GetSetting(strAlertManagerKey, strKey);
            // An entry stored as empty counts as absent, so the environment variable of the same
            // name is used. For example, GetPath("LOC") with no stored LOC returns the LOC
            // variable, or "" when that is unset too.
            if (strPath == "") strPath = Environment.GetEnvironmentVariable(strKey) ?? "";
            return strPath;
        }

        /// <summary>Stores the folder under strKey, as a full path, and hands that path back.</summary>
        public static void SetPath(string strKey, ref string strPath)
        {
            // A relative path is resolved against the current directory, e.g. "config" becomes
            // that directory plus \config, and the caller's variable receives this full form
            // through ref.
            strPath = Path.GetFullPath(strPath);
            SetSetting(strAlertManagerKey, strKey, strPath);
        }

        /// <summary>
        /// Each getter returns "" when its entry is missing; the password comes back exactly as
        /// stored, with no decryption here.
        /// </summary>
        public static string GetServerName() { return GetSetting(strAlertManagerKey, "ServerName"); }
        public static string GetDatabaseName() { return GetSetting(strAlertManagerKey, "DatabaseName"); }
        public static string GetDatabaseAuthenticationType() { return GetSetting(strAlertManagerKey, "AuthenticationType"); }
        public static string GetDatabaseUserName() { return GetSetting(strAlertManagerKey, "DatabaseUserName"); }
        public static string GetDatabasePassword() { return GetSetting(strAlertManagerKey, "DatabasePassword"); }
        public static string GetNetworkProtocol() { return GetSetting(strAlertManagerKey, "NetworkProtocol"); }

        /// <summary>
        /// Each setter stores its value as given; SetDatabasePassword does not encrypt, so callers
        /// pass the form they want kept.
        /// </summary>
        public static void SetServerName(string strValue) { SetSetting(strAlertManagerKey, "ServerName", strValue); }
        public static void SetDatabaseName(string strValue) { SetSetting(strAlertManagerKey, "DatabaseName", strValue); }
        public static void SetDatabaseAuthenticationType(string strValue) { SetSetting(strAlertManagerKey, "AuthenticationType", strValue); }
        public static void SetDatabaseUserName(string strValue) { SetSetting(strAlertManagerKey, "DatabaseUserName", strValue); }
        public static void SetDatabasePassword(string strValue) { SetSetting(strAlertManagerKey, "DatabasePassword", strValue); }
        public static void SetNetworkProtocol(string strValue) { SetSetting(strAlertManagerKey, "NetworkProtocol", strValue); }

        // The product's (DRIVE's) last login, used while AlertManager has no settings of its own.
        public static string GetDRIVEServerName() { return GetSetting(strDRIVEKey, "ServerName"); }
        public static string GetDRIVEDatabaseName() { return GetSetting(strDRIVEKey, "DatabaseName"); }
        public static string GetDRIVEDatabaseAuthenticationType() { return GetSetting(strDRIVEKey, "AuthenticationType"); }
        public static string GetDRIVEDatabaseUserName() { return GetSetting(strDRIVEKey, "DatabaseUserName"); }
        public static string GetDRIVEDatabasePassword() { return GetSetting(strDRIVEKey, "DatabasePassword"); }
        public static string GetDRIVENetworkProtocol() { return GetSetting(strDRIVEKey, "NetworkProtocol"); }
        #endregion

        public static void WriteToLogFile(string strText)
        {
            try
            {
                // The log sits beside the executable (the application base directory), not in the
                // settings folder; AppendAllText creates it on first use and adds one line per
                // call.
                string strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AlertManagerLog.txt");
                File.AppendAllText(strFile, strText + Environment.NewLine);
            }
            catch
            {
                // A log that cannot be written must not stop the program.
            }
        }

        public static string GetVersionInfo()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        // The stored password is encrypted with the product's own routine (VelroZo.Encrypt).
        public static string Encrypt(string strValue)
        {
            // Null or empty input returns "" without calling the routine, so an empty password is
            // stored as empty.
            if (string.IsNullOrEmpty(strValue)) return "";
            return VelroZo.Encrypt.doEncrypt(strValue);
        }

        public static string Decrypt(string strValue)
        {
            if (string.IsNullOrEmpty(strValue)) return "";
            try
            {
                return VelroZo.Encrypt.doDecrypt(strValue);
            }
            catch
            {
                // A value the routine cannot decrypt is logged and read as "", the same result as
                // an empty input, so callers see no exception.
                WriteToLogFile("Decrypt - the stored password could not be decrypted");
                return "";
            }
        }

        #region Single values from the database
        private static SqlConnection NewConnection()
        {
            string strConn = strConnectionString;
            // For example, with strConnectionString empty and objConnection null, the program-wide
            // string that frmLogin sets on OK is used. If all three are empty, Open throws, and
            // GetScalar and GetTSMSettings catch and log that.
            if (string.IsNullOrEmpty(strConn) && objConnection != null) strConn = objConnection.ConnectionString;
            if (string.IsNullOrEmpty(strConn)) strConn = RelateVariables.ConnectionString;
            return new SqlConnection(strConn);
        }

        /// <summary>The first value that strSQL returns, or null when there is none or it fails.</summary>
        private static object GetScalar(string strSQL, int intID, bool blnUseID)
        {
            try
            {
                using (SqlConnection objConn = NewConnection())
                using (SqlCommand objCommand = new SqlCommand(strSQL, objConn))
                {
                    // Only @ID is bound. Statements from GetDoubleFieldValue carry their whole
                    // condition in the SQL text and pass blnUseID false.
                    if (blnUseID) objCommand.Parameters.AddWithValue("@ID", intID);
                    objConn.Open();
                    object objValue = objCommand.ExecuteScalar();
                    // ExecuteScalar gives null for no row and DBNull for a NULL column; both
                    // become null, so callers need one check.
                    return objValue == DBNull.Value ? null : objValue;
                }
            }
            catch (Exception ex)
            {
                // The failing statement goes to the log with the error, and the null returned
                // becomes 0 or "" in the typed readers.
                WriteToLogFile("RelateFunctions - " + strSQL + " : " + ex.Message);
                return null;
            }
        }

        public static double GetDouble(string strTable, string strField, int intID)
        {
            object objValue = GetScalar("SELECT " + strField + " FROM " + strTable + " WHERE ID = @ID", intID, true);
            return objValue == null ? 0 : Convert.ToDouble(objValue);
        }

        public static string GetString(string strTable, string strField, int intID)
        {
            object objValue = GetScalar("SELECT " + strField + " FROM " + strTable + " WHERE ID = @ID", intID, true);
            // The text is trimmed, so fixed-width char columns come back without padding.
            return objValue == null ? "" : Convert.ToString(objValue).Trim();
        }

        public static int GetID(string strTable, string strField, int intID)
        {
            object objValue = GetScalar("SELECT " + strField + " FROM " + strTable + " WHERE ID = @ID", intID, true);
            // Convert.ToInt32 rounds a fraction at .5 to the even integer, e.g. 2.5 gives 2 and
            // 3.5 gives 4; no row or NULL gives 0.
            return objValue == null ? 0 : Convert.ToInt32(objValue);
        }

        /// <summary>strWhere is the caller's whole WHERE clause; no row gives 0.</summary>
        public static double GetDoubleFieldValue(string strTable, string strField, string strWhere)
        {
            // strWhere is appended after a space and must include the WHERE keyword: "WHERE
            // StaffID = 5" gives SELECT f FROM t WHERE StaffID = 5. An empty strWhere reads the
            // first value the table returns, and the 0 passed as ID is not used.
            object objValue = GetScalar("SELECT " + strField + " FROM " + strTable + " " + strWhere, 0, false);
            return objValue == null ? 0 : Convert.ToDouble(objValue);
        }

        /// <summary>
        /// Reads the timesheet settings for intDRIVEStaffID: the practice's batch period and the
        /// staff member's accountable units a batch, or the practice's WIP hours when the staff
        /// member has none.
        /// </summary>
        public static void GetTSMSettings()
        {
            // Both values are reset first, so a failed read leaves "" and 0 rather than the
            // previous staff member's figures. A failure after the Settings read keeps what was
            // read up to that point.
            strTSMBatchPeriod = "";
            dblTSMAccUnits = 0;
            try
            {
                using (SqlConnection objConn = NewConnection())
                {
                    objConn.Open();
                    SqlCommand objCommand = new SqlCommand("SELECT BatchPeriod, WIPHours FROM Settings", objConn);
                    using (SqlDataReader objReader = objCommand.ExecuteReader())
                    {
                        // Only the first Settings row is used; no row leaves both values reset. A
                        // NULL BatchPeriod converts to "".
                        if (objReader.Read())
                        {
                            strTSMBatchPeriod = Convert.ToString(objReader["BatchPeriod"]).Trim();
                            if (objReader["WIPHours"] != DBNull.Value) dblTSMAccUnits = Convert.ToDouble(objReader["WIPHours"]);
                        }
                    }
                    // The reader's using block has already closed it, which lets this second
                    // command run on the same open connection.
                    objCommand = new SqlCommand("SELECT AccUnits FROM Staff WHERE ID = @ID", objConn);
                    objCommand.Parameters.AddWithValue("@ID", intDRIVEStaffID);
                    object objUnits = objCommand.ExecuteScalar();
                    // The staff figure replaces the practice default only when it is above 0. With
                    // WIPHours 35, AccUnits 37.5 gives 37.5, while AccUnits 0 or NULL keeps 35.
                    if (objUnits != null && objUnits != DBNull.Value && Convert.ToDouble(objUnits) > 0)
                        dblTSMAccUnits = Convert.ToDouble(objUnits);
                }
            }
            catch (Exception ex)
            {
                WriteToLogFile("GetTSMSettings - " + ex.Message);
            }
        }
        #endregion
    }
}
