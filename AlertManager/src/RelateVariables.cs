using System;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace RelateCommon.Functions
{
    /// <summary>
    /// Values shared by the whole program: the connection values read from Relateconfig.Master,
    /// the open connection, and the connection settings that frmMain and frm_ChangeDatabase use.
    /// </summary>
    public static class RelateVariables
    {
        // From Relateconfig.Master
        public static string Provider = "";
        public static string DataSource = "";
        public static string InitialCatalog = "";
        public static string IntegratedSecurity = "";
        public static string UserID = "";
        public static string Password = "";
        // SMS gateway (IntelliSMS) settings, also from Relateconfig.Master
        public static string SMSGateway = "";
        public static string SMSUserName = "";
        public static string SMSPassword = "";

        // The connection in use
        public static SqlConnection Conn;
        public static string ConnectionString = "";

        // The stored connection settings in use
        public static string DatabaseServerName = "";
        public static string DatabaseName = "";
        public static string AuthenticationType = "";
        public static string DatabaseUserName = "";
        public static string DatabasePassword = "";
        public static string NetworkProtocol = "";

        /// <summary>
        /// Reads the connection values from the config file (elements Provider, DataSource,
        /// InitialCatalog, IntegratedSecurity, UserID, Password, anywhere in the document).
        /// strCaller names the step for the log; when strLog asks to write to the log, the values
        /// read (not the password) are written there. A missing file or element leaves "".
        /// </summary>
        public static bool GetXmlConfigValues(string strFileName, string strCaller, string strLog)
        {
            bool blnWriteLog = (strLog ?? "").Replace(" ", "").ToLower() == "writetolog";
            try
            {
                XDocument objDoc = XDocument.Load(strFileName);
                Provider = ReadValue(objDoc, "Provider");
                DataSource = ReadValue(objDoc, "DataSource");
                InitialCatalog = ReadValue(objDoc, "InitialCatalog");
                IntegratedSecurity = ReadValue(objDoc, "IntegratedSecurity");
                UserID = ReadValue(objDoc, "UserID");
                Password = ReadValue(objDoc, "Password");
                SMSGateway = ReadValue(objDoc, "SMSGateway");
                SMSUserName = ReadValue(objDoc, "SMSUserName");
                SMSPassword = ReadValue(objDoc, "SMSPassword");
                if (blnWriteLog)
                    AlertManager.RelateFunctions.WriteToLogFile((strCaller ?? "").Trim() + " - config read : Provider=" + Provider + ", DataSource=" + DataSource + ", InitialCatalog=" + InitialCatalog + ", IntegratedSecurity=" + IntegratedSecurity + ", UserID=" + UserID);
                return true;
            }
            catch (Exception ex)
            {
                if (blnWriteLog)
                    AlertManager.RelateFunctions.WriteToLogFile((strCaller ?? "").Trim() + " - config not read from " + strFileName + " : " + ex.Message);
                return false;
            }
        }

        private static string ReadValue(XDocument objDoc, string strName)
        {
            foreach (XElement objElement in objDoc.Descendants(strName))
                return objElement.Value.Trim();
            return "";
        }
    }
}
