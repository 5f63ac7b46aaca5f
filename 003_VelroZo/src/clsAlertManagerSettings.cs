using System;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    /// <summary>
    /// One row per Section holds that section's alert settings. Rows are found and written by the
    /// Section text alone, never by ID.
    /// </summary>
    public class clsAlertManagerSettings
    {
        // Database fields
        SqlDataReader oReader;
        public SqlConnection sqlConn;
        string strSQL;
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

        /// <summary>
        /// A year of 1 means an unset DateTime (default or MinValue), which is stored as NULL. For
        /// example, default(DateTime) is sent as DBNull and 2024-03-01 is sent as is.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
            objCmd.Parameters[strParameterName].Value = dtValue.Year > 1 ? dtValue : System.Convert.DBNull;
        }
        /// <summary>
        /// strValue must not be null because its Length is read. An empty string is stored as ""
        /// and never as NULL.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
            objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
        }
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
        /// Every string starts as "" so that the Trim calls in InsertData and IsDataExist do not
        /// meet a null before anything is loaded or set.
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
     

        /// <summary>
        /// Returns true when at least one row has this Section. The shared connection is closed
        /// first if open, so every call starts from a fresh Open.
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

            // Section must be set; a null Section throws here, and this method does not catch it.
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
        /// Saves as an upsert in one batch. An existing row for the Section is updated, otherwise a
        /// new one is inserted, so repeated saves never add a second row for the same section.
        /// </summary>
        public bool InsertData()
        {
            // Only SqlException is turned into a false return. A null property reaches Trim below
            // and the NullReferenceException goes to the caller.
            try
            {
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();

                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                sqlComm.CommandText = "IF EXISTS (Select * from AlertManagerSettings where Section=@Section) " +
                                " Update AlertManagerSettings " +                        
                                " set  Partner=@Partner,Manager=@Manager,Staff=@Staff,EMail=@EMail,SMS=@SMS,Frequency=@Frequency,Active=@Active " +                                
                                " where  Section=@Section " +
                                " ELSE " +
                                " INSERT INTO AlertManagerSettings " +
                                " ( Section,Partner,Manager,Staff,EMail,SMS,Frequency,Active) " +
                                " VALUES (@Section,@Partner,@Manager,@Staff,@EMail,@SMS,@Frequency,@Active) " +
                                " SELECT @@IDENTITY AS ID";
                 
                // Every value is trimmed before sending, so FetchData returns the same text that
                // was saved.
                AddCharParameter(sqlComm, "@Section", Section.Trim());             
                AddCharParameter(sqlComm, "@Partner", this.Partner.Trim());
                AddCharParameter(sqlComm, "@Manager", this.Manager.Trim());
                AddCharParameter(sqlComm, "@Staff", this.Staff.Trim());
                AddCharParameter(sqlComm, "@EMail", EMail.Trim());
                AddCharParameter(sqlComm, "@SMS", this.SMS.Trim());
                AddCharParameter(sqlComm, "@Frequency", this.Frequency.Trim());
                AddCharParameter(sqlComm, "@Active", this.Active.Trim());
              
             
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                sqlConn.Close();
                sqlComm.Dispose();
                
                return true;
            }
            catch (SqlException sqlEX)
            {
                sqlComm.Dispose();
                sqlConn.Close();
                return false;
            }
            finally { }
        }

        /// <summary>
        /// Loads the settings for the current Section. When no row matches, the properties keep
        /// their earlier values and the method still returns true.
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
                sqlComm.Parameters.Add(new SqlParameter("@Section", SqlDbType.VarChar));
                sqlComm.Parameters["@Section"].Value = Section;
                sqlComm.CommandText = strSQL;

                oReader = sqlComm.ExecuteReader();
                if (oReader.Read())
                {
                    // Convert.ToString turns a DBNull column into "", so NULL columns load as
                    // empty strings rather than null.
                    Partner = Convert.ToString(oReader["Partner"]).Trim();
                    Manager = Convert.ToString(oReader["Manager"]).Trim();
                    Staff = Convert.ToString(oReader["Staff"]).Trim();
                    EMail = Convert.ToString(oReader["EMail"]).Trim();
                    SMS = Convert.ToString(oReader["SMS"]).Trim();
                    Frequency = Convert.ToString(oReader["Frequency"]).Trim();
                    Active = Convert.ToString(oReader["Active"]).Trim();
                    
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

    }//end of class
}
