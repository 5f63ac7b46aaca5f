/*
 * Holds one AlertManagerSettings row, keyed by Section, as string properties, and saves or loads
 * that row through the public sqlConn field, which the caller must assign first. InsertData writes
 * the row as an update-or-insert in a single SQL batch. FetchData reads the row back by Section.
 * InsertTimeSheetAlertData separately checks TimesheetAlertData for a staff, week and recipient
 * entry before adding one. Each of these methods first puts the connection in the Closed state,
 * then opens it, runs its command through the shared sqlComm field and closes it again, and
 * returns false on a SqlException without keeping the message.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public class clsAlertManagerSettings
    {
        // Database fields
        SqlDataReader oReader;
        /// <summary>
        /// Set directly by the caller, because this class has no Connection property. It is null
        /// until then, and every data method dereferences it.
        /// </summary>
        public SqlConnection sqlConn;
        string strSQL;
        /// <summary>
        /// A new command replaces this field on every data call, so one instance runs one command
        /// at a time.
        /// </summary>
        SqlCommand sqlComm;

        int intID;
        string strSection;
        string strPartner;
        string strManager;
        string strStaff;
        string strEMail;
        string strSMS;
        string strFrequency;
        string strActive;
        string strEMailPartner;
        string strSMSPartner;
        string strFrequencyPartner;
        string strEMailManager;
        string strSMSManager;
        string strFrequencyManager;
        string strExtraEmail;

        /// <summary>
        /// Binds a DateTime parameter. A value whose year is 1, which includes default(DateTime),
        /// is bound as DBNull, so a date that was never set is stored as NULL and any other date is
        /// stored unchanged.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
            objCmd.Parameters[strParameterName].Value = dtValue.Year > 1 ? dtValue : System.Convert.DBNull;
        }
        /// <summary>
        /// Binds strValue as a SqlDbType.Char parameter. Trim and Length are called on strValue, so
        /// null throws NullReferenceException. The callers in this class pass values that are
        /// already trimmed.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }
        /// <summary>
        /// Binds strValue as a SqlDbType.NText parameter. InsertData uses it only for ExtraEmail,
        /// while the other text columns go through AddCharParameter.
        /// </summary>
        private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = iValue;
        }
        private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
            objCmd.Parameters[strParameterName].Value = dblValue;
        }

        /// <summary>
        /// Every text field starts as an empty string rather than null. The Trim calls in
        /// InsertData depend on this, so a property the caller never set is saved as an empty
        /// string. ID is reset to 0.
        /// </summary>
        public void InitDatabaseFields()
        {
            intID = 0;
            strSection = "";
            strPartner = "";
            strManager = "";
            strStaff = "";
            strEMail = "";
            strSMS = "";
            strFrequency = "";
            strActive = "";
            strEMailPartner = "";
            strSMSPartner = "";
            strFrequencyPartner = "";
            strEMailManager = "";
            strSMSManager = "";
            strFrequencyManager = "";
            strExtraEmail = "";
       }

       public clsAlertManagerSettings()
       {
           InitDatabaseFields();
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
        
        public string Section
        {
            get
            {
                return strSection;
            }
            set
            {
                strSection = value;
            }
        }

         public string Partner
        {
            get
            {
                return strPartner;
            }
            set
            {
                strPartner = value;
            }
        }

        public string Manager
        {
            get
            {
                return strManager;
            }
            set
            {
                strManager = value;
            }
        }

        public string Staff
        {
            get
            {
                return strStaff;
            }
            set
            {
                strStaff = value;
            }
        }

        public string EMail
        {
            get
            {
                return strEMail;
            }
            set
            {
                strEMail = value;
            }
        }

        public string SMS
        {
            get
            {
                return strSMS;
            }
            set
            {
                strSMS = value;
            }
        }

        public string Frequency
        {
            get
            {
                return strFrequency;
            }
            set
            {
                strFrequency = value;
            }
        }

        public string Active
        {
            get
            {
                return strActive;
            }
            set
            {
                strActive = value;
            }
        }

        public string EMailPartner
        {
            get
            {
                return strEMailPartner;
            }
            set
            {
                strEMailPartner = value;
            }
        }

        public string SMSPartner
        {
            get
            {
                return strSMSPartner;
            }
            set
            {
                strSMSPartner = value;
            }
        }

        public string FrequencyPartner
        {
            get
            {
                return strFrequencyPartner;
            }
            set
            {
                strFrequencyPartner = value;
            }
        }

        public string EMailManager
        {
            get
            {
                return strEMailManager;
            }
            set
            {
                strEMailManager = value;
            }
        }

        public string SMSManager
        {
            get
            {
                return strSMSManager;
            }
            set
            {
                strSMSManager = value;
            }
        }

        public string FrequencyManager
        {
            get
            {
                return strFrequencyManager;
            }
            set
            {
                strFrequencyManager = value;
            }
        }

        public string ExtraEmail
        {
            get
            {
                return strExtraEmail;
            }
            set
            {
                strExtraEmail = value;
            }
        }
     

        /// <summary>
        /// Returns true when at least one AlertManagerSettings row has the trimmed Section value.
        /// It has no try block, so a SqlException from Open or ExecuteReader reaches the caller.
        /// </summary>
        private bool IsDataExist()
        {
            bool blnExist = false;
            SqlDataReader sdr = null;

            if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
            sqlConn.Open();
            
            sqlComm = new SqlCommand();
            sqlComm.Connection = sqlConn;

            sqlComm.CommandText = "Select * from AlertManagerSettings where Section=@Section";

            AddCharParameter(sqlComm, "@Section", Section.Trim());

            sdr = sqlComm.ExecuteReader();

            if (sdr.Read()) {
                blnExist = true;
            }
            
            sqlComm.Parameters.Clear();
            sdr.Close();
            
            sqlConn.Close();
            sqlComm.Dispose();
            
            return blnExist;
        }

        /// <summary>
        /// Saves the current settings for Section in one batch. When a row with that Section
        /// exists, its other columns are updated; otherwise a new row is inserted. Calling it again
        /// for the same Section therefore updates the row rather than adding another. Every
        /// property is trimmed before binding, so none of them may be null.
        /// </summary>
        public bool InsertData()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                // The trailing SELECT @@IDENTITY returns a result set that ExecuteNonQuery
                // discards, so the new identity value is not read and the ID property stays
                // unchanged.
                sqlComm.CommandText = "IF EXISTS (Select * from AlertManagerSettings where Section=@Section) " +
                                " Update AlertManagerSettings " +                        
                                " set  Partner=@Partner,Manager=@Manager,Staff=@Staff,EMail=@EMail,SMS=@SMS,Frequency=@Frequency,Active=@Active, " +
                                " EMailPartner=@EMailPartner,SMSPartner=@SMSPartner,FrequencyPartner=@FrequencyPartner,EMailManager=@EMailManager,SMSManager=@SMSManager,FrequencyManager=@FrequencyManager,ExtraEmail=@ExtraEmail " +                                
                                " where  Section=@Section " +
                                " ELSE " +
                                " INSERT INTO AlertManagerSettings " +
                                " ( Section,Partner,Manager,Staff,EMail,SMS,Frequency,Active,EMailPartner,SMSPartner,FrequencyPartner,EMailManager,SMSManager,FrequencyManager,ExtraEmail) " +
                                " VALUES (@Section,@Partner,@Manager,@Staff,@EMail,@SMS,@Frequency,@Active,@EMailPartner,@SMSPartner,@FrequencyPartner,@EMailManager,@SMSManager,@FrequencyManager,@ExtraEmail) " +
                                " SELECT @@IDENTITY AS ID";
                 
                AddCharParameter(sqlComm, "@Section", Section.Trim());             
                AddCharParameter(sqlComm, "@Partner", this.Partner.Trim());
                AddCharParameter(sqlComm, "@Manager", this.Manager.Trim());
                AddCharParameter(sqlComm, "@Staff", this.Staff.Trim());
                AddCharParameter(sqlComm, "@EMail", EMail.Trim());
                AddCharParameter(sqlComm, "@SMS", this.SMS.Trim());
                AddCharParameter(sqlComm, "@Frequency", this.Frequency.Trim());
                AddCharParameter(sqlComm, "@Active", this.Active.Trim());
                AddCharParameter(sqlComm, "@EMailPartner", this.EMailPartner.Trim());
                AddCharParameter(sqlComm, "@SMSPartner", this.SMSPartner.Trim());
                AddCharParameter(sqlComm, "@FrequencyPartner", this.FrequencyPartner.Trim());
                AddCharParameter(sqlComm, "@EMailManager", this.EMailManager.Trim());
                AddCharParameter(sqlComm, "@SMSManager", this.SMSManager.Trim());
                AddCharParameter(sqlComm, "@FrequencyManager", this.FrequencyManager.Trim());
                AddNTextParameter(sqlComm, "@ExtraEmail", this.ExtraEmail.Trim());
              
             
                // Both the UPDATE branch and the INSERT branch use the same bound parameters, so
                // the batch needs only one set of values.
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                sqlConn.Close();
                sqlComm.Dispose();
                
                return true;
            }
            catch (SqlException sqlEX)
            {
                // The exception text is not stored anywhere. The caller only gets false back.
                sqlComm.Dispose();
                sqlConn.Close();
                return false;
            }
            finally { }
        }

        /// <summary>
        /// Loads the row whose Section equals the Section property into the other properties and
        /// trims each value. Convert.ToString turns a database NULL into an empty string. ID is not
        /// read. With no matching row the properties keep their current values and the method still
        /// returns true.
        /// </summary>
        public bool FetchData()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                strSQL = "SELECT * from AlertManagerSettings where Section=@Section ";
                // Section is bound as VarChar here and is not trimmed, whereas the write methods
                // bind it trimmed as Char.
                sqlComm.Parameters.Add(new SqlParameter("@Section", SqlDbType.VarChar));
                sqlComm.Parameters["@Section"].Value = Section;
                sqlComm.CommandText = strSQL;

                oReader = sqlComm.ExecuteReader();
                if (oReader.Read())
                {
                    Partner = Convert.ToString(oReader["Partner"]).Trim();
                    Manager = Convert.ToString(oReader["Manager"]).Trim();
                    Staff = Convert.ToString(oReader["Staff"]).Trim();
                    EMail = Convert.ToString(oReader["EMail"]).Trim();
                    SMS = Convert.ToString(oReader["SMS"]).Trim();
                    Frequency = Convert.ToString(oReader["Frequency"]).Trim();
                    Active = Convert.ToString(oReader["Active"]).Trim();
                    EMailPartner = Convert.ToString(oReader["EMailPartner"]).Trim();
                    SMSPartner = Convert.ToString(oReader["SMSPartner"]).Trim();
                    FrequencyPartner = Convert.ToString(oReader["FrequencyPartner"]).Trim();
                    EMailManager = Convert.ToString(oReader["EMailManager"]).Trim();
                    SMSManager = Convert.ToString(oReader["SMSManager"]).Trim();
                    FrequencyManager = Convert.ToString(oReader["FrequencyManager"]).Trim();
                    ExtraEmail = Convert.ToString(oReader["ExtraEmail"]).Trim();
                    
                }
                oReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
                
                return true;
            }
            catch (SqlException sqlEX)
            {
                sqlConn.Close();
                sqlComm.Dispose();
                return false;
            }
            finally { }
        }

        /// <summary>
        /// Records a just-once timesheet alert for a staff member's week and recipient type in
        /// TimesheetAlertData. Returns true when that staff, week and recipient type already had a
        /// row (the alert was already sent), false when the row is new or cannot be written.
        /// </summary>
        public bool InsertTimeSheetAlertData(int intStaffID, string strWeekNo, double dblUnits, double dblOutstanding, string strSendTo)
        {
            bool blnAlreadySent = false;
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;
                sqlComm.CommandText = "SELECT COUNT(*) FROM TimesheetAlertData WHERE StaffID=@StaffID AND WeekNo=@WeekNo AND SendTo=@SendTo";
                AddIntParameter(sqlComm, "@StaffID", intStaffID);
                AddCharParameter(sqlComm, "@WeekNo", strWeekNo.Trim());
                AddCharParameter(sqlComm, "@SendTo", strSendTo.Trim());
                // ExecuteScalar returns the single COUNT value, and anything above zero means an
                // entry already exists. For example, one existing row for staff 7, WeekNo "12" and
                // the same SendTo gives a count of 1, so nothing is inserted and true is returned.
                // The strWeekNo and strSendTo arguments are trimmed, so neither may be null.
                blnAlreadySent = Convert.ToInt32(sqlComm.ExecuteScalar()) > 0;

                if (!blnAlreadySent)
                {
                    // The parameters from the COUNT query are still on the command, so the INSERT
                    // reuses @StaffID, @WeekNo and @SendTo and only adds the two Float values.
                    sqlComm.CommandText = "INSERT INTO TimesheetAlertData (StaffID, WeekNo, Units, Outstanding, SendTo) VALUES (@StaffID, @WeekNo, @Units, @Outstanding, @SendTo)";
                    AddDblParameter(sqlComm, "@Units", dblUnits);
                    AddDblParameter(sqlComm, "@Outstanding", dblOutstanding);
                    sqlComm.ExecuteNonQuery();
                }
                // The parameter list is cleared on both the insert path and the skip path before
                // the command is disposed.
                sqlComm.Parameters.Clear();
                sqlConn.Close();
                sqlComm.Dispose();
                return blnAlreadySent;
            }
            catch (SqlException sqlEX)
            {
                // The catch covers a failure in either the COUNT query or the INSERT, and the
                // exception text is not kept.
                sqlComm.Dispose();
                sqlConn.Close();
                return false;
            }
        }

    }//end of class
}
