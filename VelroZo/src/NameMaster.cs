/*
 * Holds one row of the Name table in fields and moves it to and from SQL Server over a
 * caller-supplied SqlConnection. FetchData loads the row for ID, InsertData adds a row and stores
 * the new identity in ID, and UpdateData and DeleteData act on the row matching ID. The three
 * write methods each reopen the connection, run one command inside a transaction and commit. A
 * SqlException is reported by returning false with its message in ErrorMsg. SetLock and
 * ReleaseLock pass this row's ID, UserID and the code "NM" to a UserLock sharing the same
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace VelroZo
{
	public class NameMaster
	{
		private SqlDataReader objReader = null;
		private SqlConnection sqlConn;
		private string strSQL;
		private SqlCommand sqlComm = null;
		/// <summary>
		/// sqlTran, like sqlComm and objReader, keeps the value from the last call, so a catch
		/// block may see a transaction or command left from an earlier method call.
		/// </summary>
		private SqlTransaction sqlTran = null;
		int intID;
		string strName;
		int intTitleID;
		string strTitle;
		string strFirstName;
		string strMiddleName;
		string strLastName;
		int intSuffixID;
		string strSuffix;
		string strGender;
		string strFormalSalutation;
		string strInformalSalutation;
		string strNameUsedBy;
		int intUserID;
		DateTime dtCreatedOn;
		DateTime dtLastChangedOn;
		/// <summary>
		/// The year-1 date set by the constructor; dates still at this value are sent as NULL by
		/// AddDateParameter.
		/// </summary>
		DateTime dtNull;
		string strErrMsg;
		
		/// <summary>
		/// Resets every data field to 0, "" or dtNull, ErrorMsg included, but not intID, so
		/// FetchData keeps the ID it was asked to load.
		/// </summary>
		public void InitDatabaseFields()
		{
			int intDefault = 0;
			DateTime dtDefault = dtNull;
			string strDefault = "";
            strName = strDefault;
            intTitleID = intDefault;
            strTitle = strDefault;
            strFirstName = strDefault;
            strMiddleName = strDefault;
            strLastName = strDefault;
            intSuffixID = intDefault;
            strSuffix = strDefault;
            strGender = strDefault;
            strFormalSalutation = strDefault;
            strInformalSalutation = strDefault;
            strNameUsedBy = strDefault;
            intUserID = intDefault;
            dtCreatedOn = dtDefault;
            dtLastChangedOn = dtDefault;
            strErrMsg = strDefault;
		}
		//********************************************************
		//Properties
		public int ID
		{
			get {return intID;}
			set {intID = value;}
		}
		public string Name
		{
			get {return strName;}
			set {strName = value;}
		}

        public int TitleID
        {
            get { return intTitleID; }
            set { intTitleID = value; }
        }
        public string Title
		{
			get {return strTitle;}
			set {strTitle = value;}
		}
		public string FirstName
		{
			get {return strFirstName;}
			set {strFirstName = value;}
		}
		public string MiddleName
		{
			get {return strMiddleName;}
			set {strMiddleName = value;}
		}
		public string LastName
		{
			get {return strLastName;}
			set {strLastName = value;}
		}
		public int SuffixID
		{
			get {return intSuffixID;}
			set {intSuffixID = value;}
		}    
        public string Suffix
		{
			get {return strSuffix;}
			set {strSuffix = value;}
		}
		public string Gender
		{
			get {return strGender;}
			set {strGender = value;}
		}
		public string FormalSalutation
		{
			get {return strFormalSalutation;}
			set {strFormalSalutation = value;}
		}
		public string InformalSalutation
		{
			get {return strInformalSalutation;}
			set {strInformalSalutation = value;}
		}
		public string NameUsedBy
		{
			get {return strNameUsedBy;}
			set {strNameUsedBy = value;}
		}
		public int UserID
		{
			get {return intUserID;}
			set {intUserID = value;}
		}
		public DateTime CreatedOn
		{
			get {return dtCreatedOn;}
			set {dtCreatedOn = value;}
		}
		public DateTime LastChangedOn
		{
			get {return dtLastChangedOn;}
			set {dtLastChangedOn = value;}
		}
		public string ErrorMsg
		{
			get {return strErrMsg;}
			set {strErrMsg = value;}
		}
		/// <summary>
		/// FetchData, InsertData, UpdateData and DeleteData call into this connection without a
		/// null check, so it must be set before any of them.
		/// </summary>
		public SqlConnection Connection
		{
			get {return sqlConn;}
			set {sqlConn = value;}
		}
        /// <summary>
        /// Builds a UserLock on this object's connection with code "NM" and key ID; on a false
        /// result the lock's ErrorMsg is copied here. Unlike the data methods, any exception is
        /// caught and turned into false.
        /// </summary>
        public Boolean SetLock()
        {
            try
            {
                Boolean blResult;

                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = UserID;
                objLock.LockCode = "NM";
                objLock.LockUNO = ID;
                blResult = objLock.Insertlock();
                if (!blResult)
                {
                    ErrorMsg = objLock.ErrorMsg;
                }
                return blResult;
            }
            catch (Exception exp)
            {
                ErrorMsg = exp.ToString();
                return false;
            }
        }
        /// <summary>
        /// Same set-up as SetLock but calls Releaselock; a false result leaves ErrorMsg as it was,
        /// and only an exception writes it.
        /// </summary>
        public Boolean ReleaseLock()
        {
            try
            {
                Boolean blResult;

                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = UserID;
                objLock.LockCode = "NM";
                objLock.LockUNO = ID;
                blResult = objLock.Releaselock();
                return blResult;
            }
            catch (Exception exp)
            {
                ErrorMsg = exp.ToString();
                return false;
            }
        }
		//*********************************************
		//Constructor
		//*********************************************
		public NameMaster()
		{
			//Make Transaction = null
			sqlTran = null;
			//Set dtNull to Min Date Value
			dtNull = new DateTime(1,1,1);
		}
		/* This function expects a string parameter and a datetime parameter. */
		private void AddDateParameter(SqlCommand objCmd,string strParameterName, DateTime dtValue) 
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			// Only a year above 1 is sent as a date; dtNull or any other year-1 value becomes
			// DBNull. Example: an unset CreatedOn, still at year 1, is stored as NULL.
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1)? (object)dtValue : System.Convert.DBNull;
		}

		/* This function expects a string parameter and a character parameter. */
		private void AddCharParameter(SqlCommand objCmd,string strParameterName, string strValue) 
		{
			// A null value is sent as an empty string, not NULL; other strings are sent unchanged.
			if(strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
				objCmd.Parameters[strParameterName].Value = "";
			}
			else 
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
				objCmd.Parameters[strParameterName].Value = (strValue.Length > 0)? strValue : "";
			}
		}

		/* This function expects a string parameter and an int parameter. */
		private void AddIntParameter(SqlCommand objCmd,string strParameterName, int iValue) 
		{
			// Zero is sent as 0, not NULL, so an unset TitleID or SuffixID is stored as 0.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = iValue;
		}

		//********************************************************************		
		//Read the data from the database and place it in the fields of this class
		public Boolean FetchData()
		{													
			// Clearing first means a missing row leaves defaults rather than a previous row's
			// values.
			InitDatabaseFields();

			strSQL = "SELECT N.ID, N.Name, N.TitleID, N.FirstName, N.MiddleName, N.LastName, ";
            strSQL += "N.SuffixID, N.Gender, N.FormalSalutation, N.InformalSalutation, ";
            strSQL += "N.Title, NS.Description as Suffix, N.NameUsedBy ";
            strSQL += "FROM Name N ";
            // Suffix comes from the matching NameSuffix description through a left join, not from
            // the Name table's own Suffix column, and is empty with no match. CreatedOn and
            // LastChangedOn are not selected and stay at dtNull.
            strSQL += "Left Join NameSuffix NS on N.SuffixID = NS.ID ";
			strSQL += "Where N.ID = @ID ";
		
			
			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
					
				// SqlConnection.Open throws on a connection that is already open, so any open
				// state is closed first.
				if(sqlComm.Connection.State != ConnectionState.Closed)
				{
					sqlComm.Connection.Close();
				}
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;

				sqlComm.Connection.Open();
				objReader = sqlComm.ExecuteReader();
				// No matching row is not an error: the method still returns true with the data
				// fields at their defaults.
				if (objReader.Read())
				{
					ID = int.Parse(objReader["ID"].ToString());
					Name = objReader["Name"].ToString();
					// A NULL column reads as an empty string through ToString, so the length test
					// leaves TitleID at 0 instead of letting int.Parse throw.
					if(objReader["TitleID"].ToString().Length >0)
					{
						 TitleID = int.Parse(objReader["TitleID"].ToString());
					}

					Title = objReader["Title"].ToString();
					FirstName = objReader["FirstName"].ToString();
					MiddleName = objReader["MiddleName"].ToString();
					LastName = objReader["LastName"].ToString();
					if(objReader["SuffixID"].ToString().Length >0)
					{
						SuffixID = int.Parse(objReader["SuffixID"].ToString());
					}
					Suffix = objReader["Suffix"].ToString();
					Gender = objReader["Gender"].ToString();
					FormalSalutation = objReader["FormalSalutation"].ToString();
					InformalSalutation = objReader["InformalSalutation"].ToString();
					NameUsedBy = objReader["NameUsedBy"].ToString();
					
					objReader.Close();
				}
				sqlComm.Dispose();
				return true;
			}
			catch (SqlException  objsqlException)
			{
				ErrorMsg = objsqlException.Message.ToString();
				sqlComm.Dispose();
				return false;
			}
			finally
			{
				
			}		
		}
		//**************************************************
		//Insert Data
		//**************************************************
		public Boolean InsertData()
		{
			try
			{
				SqlDataReader objReader = null;
						
				if(sqlConn.State == System.Data.ConnectionState.Open) 
					sqlConn.Close();

                sqlConn.Open();
                // SqlClient rejects a command on a connection with a pending local transaction
                // unless its Transaction is set, which is why it is attached below before
                // executing.
                sqlTran = sqlConn.BeginTransaction();
						
				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
                // The batch ends with SELECT @@IDENTITY, so the reader read below returns the new
                // row's identity as column ID.
                sqlComm.CommandText = "INSERT INTO Name (Name, TitleID, SuffixID, Title, FirstName, MiddleName, LastName, Suffix, Gender, FormalSalutation, InformalSalutation, NameUsedBy, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) VALUES (@Name, @TitleID, @SuffixID, @Title, @FirstName, @MiddleName, @LastName, @Suffix, @Gender, @FormalSalutation, @InformalSalutation, @NameUsedBy, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn) SELECT @@IDENTITY AS ID";

				AddCharParameter(sqlComm,"@Name", Name);
				AddIntParameter(sqlComm,"@TitleID", TitleID);
				AddIntParameter(sqlComm, "@SuffixID", SuffixID);
				AddCharParameter(sqlComm,"@Title", Title);
				AddCharParameter(sqlComm,"@FirstName", FirstName);
				AddCharParameter(sqlComm,"@MiddleName", MiddleName);
				AddCharParameter(sqlComm,"@LastName", LastName);
				AddCharParameter(sqlComm,"@Suffix", Suffix);
				AddCharParameter(sqlComm,"@Gender", Gender);
				AddCharParameter(sqlComm, "@FormalSalutation", FormalSalutation);
				AddCharParameter(sqlComm, "@InformalSalutation", InformalSalutation);
				AddCharParameter(sqlComm,"@NameUsedBy", NameUsedBy);
				// Both CreatedBy and LastChangedBy take the same UserID.
				AddIntParameter(sqlComm,"@CreatedBy", UserID);
				AddDateParameter(sqlComm,"@CreatedOn", CreatedOn);
				AddIntParameter(sqlComm,"@LastChangedBy", UserID);
				AddDateParameter(sqlComm,"@LastChangedOn", LastChangedOn);

				objReader = sqlComm.ExecuteReader();
				if (objReader.Read()) 
				{
					// @@IDENTITY comes back as a numeric value, which Convert.ToInt32 turns into
					// the int ID.
					ID = System.Convert.ToInt32(objReader["ID"]);
				}	
				sqlComm.Parameters.Clear();
				// The reader is closed before Commit because the connection cannot run other work
				// while a reader is open on it.
				objReader.Close();
                
				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				
				return true;
			}
			catch(SqlException  objsqlException)
			{
				ErrorMsg = objsqlException.Message.ToString();
				// sqlTran.Connection is null once a transaction has been committed or rolled back,
				// so this skips the rollback when the failure came before BeginTransaction and
				// sqlTran still holds an earlier call's finished transaction.
				if(sqlTran != null && sqlTran.Connection != null)
					sqlTran.Rollback();
				if(sqlComm != null)
					sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{

			}
		}
		//*******************************************************
		//Update Data
		//*******************************************************
		public Boolean UpdateData()
		{					
			try
			{	
				if(sqlConn.State == System.Data.ConnectionState.Open) 
					sqlConn.Close();

                sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
                // CreatedBy and CreatedOn are not in the SET list, so an update keeps the row's
                // creation data and only changes the LastChanged pair.
                sqlComm.CommandText = "UPDATE Name Set Name = @Name, TitleID = @TitleID, SuffixID = @SuffixID, Title = @Title, FirstName = @FirstName, MiddleName = @MiddleName, LastName = @LastName, Suffix = @Suffix, Gender = @Gender, FormalSalutation = @FormalSalutation, InformalSalutation = @InformalSalutation, NameUsedBy = @NameUsedBy,  LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn Where ID = @ID";

				AddIntParameter(sqlComm,"@ID", ID);
				AddCharParameter(sqlComm,"@Name", Name);
				AddIntParameter(sqlComm,"@TitleID", TitleID);
				AddIntParameter(sqlComm, "@SuffixID", SuffixID);
				AddCharParameter(sqlComm,"@Title", Title);
				AddCharParameter(sqlComm,"@FirstName", FirstName);
				AddCharParameter(sqlComm,"@MiddleName", MiddleName);
				AddCharParameter(sqlComm,"@LastName", LastName);
				AddCharParameter(sqlComm, "@Suffix", Suffix);
				AddCharParameter(sqlComm,"@Gender", Gender);
				AddCharParameter(sqlComm, "@FormalSalutation", FormalSalutation);
				AddCharParameter(sqlComm, "@InformalSalutation", InformalSalutation);
				AddCharParameter(sqlComm,"@NameUsedBy", NameUsedBy);
				AddIntParameter(sqlComm,"@LastChangedBy", UserID);
				AddDateParameter(sqlComm,"@LastChangedOn", LastChangedOn);
				
				// The affected-row count is not checked, so an ID with no matching row still
				// returns true.
				sqlComm.ExecuteNonQuery();       					

				sqlComm.Parameters.Clear();
				// After commit the connection stays open; the state check at the start of the next
				// call closes it before reopening.
				sqlTran.Commit();
				sqlComm.Dispose();				
				
				return true;
			}
			catch(SqlException  objsqlException)
			{
				ErrorMsg = objsqlException.Message.ToString();
				if(sqlTran != null && sqlTran.Connection != null)
					sqlTran.Rollback();
				if(sqlComm != null)
					sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{

			}
		}
		//************************************************
		//Delete Data
		//************************************************
		public Boolean DeleteData()
		{				
			try
			{	
				if(sqlConn.State == System.Data.ConnectionState.Open) 
					sqlConn.Close();

                sqlConn.Open();
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
                sqlComm.CommandText = "DELETE FROM Name Where ID = @ID";

				AddIntParameter(sqlComm,"@ID", ID);

				// As in UpdateData, an ID with no matching row is not reported and the method
				// returns true.
				sqlComm.ExecuteNonQuery();				
								
				sqlComm.Parameters.Clear();
				sqlTran.Commit();
				sqlComm.Dispose();				
                
				return true;
			}
			catch(SqlException  objsqlException)
			{
				ErrorMsg = objsqlException.Message.ToString();
				if(sqlTran != null && sqlTran.Connection != null)
					sqlTran.Rollback();
				if(sqlComm != null)
					sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{

			}
		}

	}
}
