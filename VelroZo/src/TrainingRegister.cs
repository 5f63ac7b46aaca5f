/*
 * Holds one training register row (its ID, date, course, client, staff and creator IDs) and reads
 * and writes it in the TrainingRegister table through the SqlConnection set on Connection. Callers
 * fill the properties, then call InsertData, UpdateData or DeleteData, which work from the
 * in-memory fields. InsertData stores the new identity back into ID, which UpdateData and
 * DeleteData then use. FetchGridDataIndividual works the other way, loading the row selected by ID
 * into the properties. Each database method first closes the connection if it is open and then
 * opens it again, and catches every exception rather than throwing it.
 */
using System;
using System.Data.SqlClient;
using System.Data;


namespace VelroZo
{
	/// <summary>
	/// Data structure class of the training register.
	/// </summary>
	public class TrainingRegister
	{
		/// <summary>
		/// Key of the row. InsertData sets it from the new identity, and FetchGridDataIndividual,
		/// UpdateData and DeleteData use it to select the row.
		/// </summary>
		int intID;
		int intStaffID;
		/// <summary>
		/// Written to CreatedBy on insert and also to LastChangedBy on update, so it names whoever
		/// makes the current change.
		/// </summary>
		int intCreatedByID;
        public int CreatedByID
        {
            get { return intCreatedByID; }
            set { intCreatedByID = value; }
        }
        public int StaffID
        {
            get { return intStaffID; }
            set { intStaffID = value; }
        }
		int intClientID;
		public int ClientID
		{
			get {return intClientID;}
			set
			{
                intClientID = value;
			}
		}

        int intCourseID;
        public int CourseID
        {
            get { return intCourseID; }
            set
            {
                intCourseID = value;
            }
        }
		
		public int ID
		{
			get{return intID;}
			set{intID=value;}
		}
		string strClientName;
		public string ClientName
		{
			get{return strClientName;}
			set{strClientName=value;}
		}
		string strCourseName;
		public string CourseName
		{
			get {return strCourseName;}
			set{strCourseName=value;}
		}
		DateTime dtTrainingDate;
		public DateTime TrainingDate
		{
			get{return dtTrainingDate;}
			set{dtTrainingDate=value;}
		}

		string strProduct;
		string strOrderDetails;
		DateTime dtNull;
		/// <summary>
		/// Must be set before any database method is called; each method closes it if it is open
		/// and then reopens it.
		/// </summary>
		SqlConnection objConnection;
        public SqlConnection Connection
		{
			get{return objConnection;}
			set{objConnection=value;}
		}
		/// <summary>
		/// Adds a VarChar parameter and sends DBNull when the value is null or has zero length, so
		/// an empty string is stored as NULL rather than as an empty text.
		/// </summary>
		private void AddVarCharParameter(SqlCommand objCmd,string strParameterName,string strValue)
		{
			if(strValue==null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value=System.DBNull.Value;
			}
			else
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value=strValue.Length >0? (object)strValue : System.DBNull.Value;
			}
		}
		/// <summary>
		/// Stores a bool as the VarChar text Yes or No, so the column holds those words and not a
		/// bit.
		/// </summary>
		private void AddboolParameter(SqlCommand objCmd,string strParameterName,bool boolValue)
		{
			if(boolValue)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value="Yes";
			}
			else
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value="No";
			}
		}

		/// <summary>
		/// DateTime cannot be null, so the default value (year 1) marks a missing date and is sent
		/// as DBNull. Any later date, even one in year 2, is sent unchanged.
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd,string strParameterName,DateTime dtValue)
		{		
			objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value=dtValue.Year >1?(object)dtValue:System.DBNull.Value;
		}
		private void AddIntParameter(SqlCommand objCmd,string strParameterName,int intValue)
		{		
			objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value=intValue;
		}
		/// <summary>
		/// Declares the parameter as Decimal but hands it a double; the provider converts the value
		/// when the command runs.
		/// </summary>
		private void AddDecimalParameter(SqlCommand objCmd,string strParameterName,double dblValue)
		{		
			objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.Decimal));
			objCmd.Parameters[strParameterName].Value=dblValue;
		}

		#region Use-Defined Functions

        /// <summary>
        /// Looks up the client given by ClientID and returns its name with the code in brackets.
        /// For example, name Alpha and code A1 give Alpha [A1], while an empty code gives just
        /// Alpha. It also stores the trimmed name in ClientName. With no matching row or on any
        /// exception it returns an empty string.
        /// </summary>
        public string GetClientNameWithCode()
        {
            String strCode = "";
            String strSQL = "SELECT CL.Code, NCL.Name FROM Client CL Left Join Name NCL on NCL.ID = CL.NameID WHERE CL.ID = @ClientID";
            try
            {
                // Open throws on a connection that is already open, so it is closed first to let
                // the reopen succeed.
                if (this.objConnection.State == System.Data.ConnectionState.Open)
                    this.objConnection.Close();
                this.objConnection.Open();
                SqlCommand objCommand = new SqlCommand(strSQL, this.objConnection);
                objCommand.Parameters.AddWithValue("@ClientID", intClientID);
                SqlDataReader objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    strCode = objReader["Code"].ToString().Trim();
                    // The left join lets a client without a Name row come back with DBNull here,
                    // which ToString turns into an empty string.
                    strClientName = objReader["Name"].ToString().Trim();
                    if (strCode.Length > 0)
                        strCode = strClientName + " [" + strCode + "]";
                    else
                        strCode = strClientName;
                }
                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception)
            {
            }
            return strCode;
        }
		/// <summary>
		/// Returns the register rows for the given client ID, joined to client name, course
		/// description and staff name. The left joins keep rows whose client, course or staff is
		/// missing, with those name columns null. The argument filters the rows, not the ClientID
		/// property. On an exception the table is returned as far as it was filled, possibly empty.
		/// </summary>
		public System.Data.DataTable FetchGridData(int intClientID)
		{
			System.Data.DataTable pobjTable=new System.Data.DataTable();
			string strSQL="SELECT I.ID,CO.ID as CourseID ";
            strSQL += " ,I.ClientID,I.TrainingDate,N.name as ClientName,CO.Description as CourseName ,S.Name as StaffName ";
			strSQL+=" FROM TrainingRegister I Left Join Client C on C.id=I.ClientID left join Name N on N.id=C.NameID   ";
			strSQL+=" Left join Course CO on CO.ID=I.CourseID  ";
			strSQL+=" Left Join Staff S on S.ID=I.StaffID  ";
			strSQL+=" Where ClientID = @ClientID ";
			try
			{
				if(this.objConnection.State==System.Data.ConnectionState.Open)
					this.objConnection.Close();
				this.objConnection.Open();

				SqlCommand objCommand=new SqlCommand(strSQL,this.objConnection);
				objCommand.Parameters.AddWithValue("@ClientID", intClientID);
				SqlDataAdapter objAdapter=new SqlDataAdapter(objCommand);
				objAdapter.Fill(pobjTable);
				objAdapter.Dispose();
				objConnection.Close();
			}
			catch(Exception)
			{
			}
			return pobjTable;
		}
		/// <summary>
		/// Loads the row whose ID equals the ID property into ClientID, CourseID, StaffID,
		/// CourseName and TrainingDate. The table it returns is created empty, so the values reach
		/// the caller only through the properties. If no row matches, the properties keep their
		/// previous values.
		/// </summary>
		public System.Data.DataTable FetchGridDataIndividual()
		{
			System.Data.DataTable pobjTable=new System.Data.DataTable();
			string strSQL="SELECT I.ID,I.TrainingDate,I.CourseID as CourseID ";
	        strSQL+=" ,I.ClientID,N.name as ClientName,CO.Description as CourseName ,S.Name as StaffName,I.StaffID as StaffID ";
			strSQL+=" FROM TrainingRegister I Left Join Client C on C.id=I.ClientID left join Name N on N.id=C.NameID   ";
			strSQL+=" Left join Course CO on CO.ID=I.CourseID  ";
			strSQL+=" Left Join Staff S on S.ID=I.StaffID  ";
			strSQL+=" Where I.ID=@ID ";
			try
			{
				if(this.objConnection.State==System.Data.ConnectionState.Open)
					this.objConnection.Close();
				this.objConnection.Open();
				SqlCommand objCommand=new SqlCommand(strSQL,this.objConnection);
				objCommand.Parameters.AddWithValue("@ID", intID);
				SqlDataReader objReader=null;
				objReader=objCommand.ExecuteReader();
				if(objReader.Read())
				{
					// If any of these three columns is DBNull, Convert.ToInt32 throws; the outer
					// catch swallows it, and the fields after it are not read.
					ClientID=Convert.ToInt32(objReader["ClientID"]);
					CourseID = Convert.ToInt32(objReader["CourseID"]);
					StaffID = Convert.ToInt32(objReader["StaffID"]);
					strCourseName = Convert.ToString(objReader["CourseName"]);
                    try
                    {
                        // A null or unconvertible date is ignored here, so the fields already read
                        // are kept and TrainingDate keeps its old value.
                        TrainingDate = Convert.ToDateTime(objReader["TrainingDate"]);
                    }
                    catch
                    {
                    }
				}
				objReader.Close();
				objConnection.Close();
			}
			catch(Exception)
			{
			}
			return pobjTable;
		}
		/// <summary>
		/// Insert data.
		/// </summary>
		public bool InsertData()
		{
			try
			{
				SqlDataReader objReader=null;
				// Reset first so that ID stays 0 if the insert fails or returns no identity row.
				intID=0;
				if(this.objConnection.State==System.Data.ConnectionState.Open)
					this.objConnection.Close();
				this.objConnection.Open();
				SqlCommand objCommand=new SqlCommand();
				objCommand.Connection=objConnection;
				string strSQL="INSERT INTO  TrainingRegister(TrainingDate,CourseID,ClientID,StaffID,CreatedBy,CreatedOn)";
				strSQL+="     VALUES ";
				strSQL+="(@TrainingDate,@CourseID,@ClientID,@StaffID,@CreatedBy,@CreatedOn )";				
				// Runs in the same batch as the INSERT, so the first row of the reader carries the
				// identity value generated for it.
				strSQL+=" SELECT @@IDENTITY AS ID ";
                AddDateParameter(objCommand, "@TrainingDate", dtTrainingDate);
				AddIntParameter(objCommand,"@CourseID",CourseID);
				AddIntParameter(objCommand,"@ClientID",ClientID);
				AddIntParameter(objCommand,"@StaffID",StaffID);
				AddIntParameter(objCommand,"@CreatedBy",CreatedByID);
				// CreatedOn comes from this machine's local clock at the time of the call.
				AddDateParameter(objCommand,"@CreatedOn",DateTime.Now);
				objCommand.CommandText=strSQL;
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				intID = Convert.ToInt32(objReader["ID"]);
				objReader.Close();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				// True means the statements ran without an exception; ID then holds the new key.
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Update data.
		/// </summary>
		public bool UpdateData()
		{
			try
			{
				if(this.objConnection.State==System.Data.ConnectionState.Open)
					this.objConnection.Close();
				this.objConnection.Open();
				SqlCommand objCommand=new SqlCommand();
				objCommand.Connection=objConnection;
				// LastChangedBy is filled from CreatedByID below, since the class has no separate
				// field for the editor.
				string strSQL="Update  TrainingRegister set TrainingDate=@TrainingDate,CourseID=@CourseID,ClientID=@ClientID,StaffID=@StaffID,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn ";
				strSQL+="  Where ID=@ID ";

				// ID selects the row to overwrite. An ID that matches no row changes nothing and
				// still returns true.
				AddIntParameter(objCommand,"@ID",intID);
                AddDateParameter(objCommand, "@TrainingDate", dtTrainingDate);
				AddIntParameter(objCommand,"@CourseID",CourseID);
				AddIntParameter(objCommand,"@ClientID",ClientID);
				AddIntParameter(objCommand,"@StaffID",StaffID);
				AddIntParameter(objCommand,"@LastChangedBy",CreatedByID);
				AddDateParameter(objCommand,"@LastChangedOn",DateTime.Now);
				objCommand.CommandText=strSQL;
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Removes the row with the current ID and returns true even when no row matched, since the
		/// affected count is not checked.
		/// </summary>
		public bool DeleteData()
		{
			try
			{
				if(this.objConnection.State==System.Data.ConnectionState.Open)
					this.objConnection.Close();
				this.objConnection.Open();
				SqlCommand objCommand=new SqlCommand();
				objCommand.Connection=objConnection;
				string strSQL="Delete from TrainingRegister  Where ID=@ID ";
				AddIntParameter(objCommand,"@ID",intID);
				objCommand.CommandText=strSQL;
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objCommand.Dispose();
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		#endregion
	}
}
