/*
 * Reads and writes rows of HistoryPartnerManagerLeadStaff, each recording which staff member held
 * a staff type for a reference (RefID plus RefType) over a FromDate to ToDate span. Callers set
 * ConnectionString and the data properties, then call a fetch, insert, update or delete method,
 * each of which opens and disposes its own connection. FetchData loads one row into the
 * properties, FetchGridData returns every row for one reference and staff type, and InsertData can
 * close the newest open span when it adds the next one. The parameter helpers turn a year-1 date
 * into NULL and a null string into an empty string.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public class PartnerManagerHistory
	{
		/// <summary>
		/// Key of the history row, set by FetchData; InsertData ignores it and UpdateData and
		/// DeletData take the key as an argument instead.
		/// </summary>
		private int intHID;
		private int intRefID;
		private string strRefType;
		private DateTime dtFromDate;
		private DateTime dtToDate;
		private string strStaffType;
		private int intStaffID;
		/// <summary>
		/// Staff code and name joined with four spaces; only FetchData fills it and no method
		/// writes it back.
		/// </summary>
		private string strStaffCodeAndName;
		/// <summary>
		/// Staff ID of the user making the change, written as CreatedBy on insert and LastChangedBy
		/// on update.
		/// </summary>
		private int intUserID;
		private string strConnectionString;

		public int ID
		{
			get{return intHID;}
			set{intHID = value;}
		}
		public int RefID
		{
			get{return intRefID;}
			set{intRefID = value;}
		}
		public string RefType
		{
			get{return strRefType;}
			set{strRefType = value;}
		}
		public DateTime FromDate
		{
			get{return dtFromDate;}
			set{dtFromDate = value;}
		}
		public DateTime ToDate
		{
			get{return dtToDate;}
			set{dtToDate = value;}
		}
		public string StaffType
		{
			get{return strStaffType;}
			set{strStaffType = value;}
		}
		public int StaffID
		{
			get{return intStaffID;}
			set{intStaffID = value;}
		}
		public string StaffCodeAndName
		{
			get{return strStaffCodeAndName;}
			set{strStaffCodeAndName = value;}
		}
		public int UserID
		{
			get{return intUserID;}
			set{intUserID = value;}
		}
		public string ConnectionString
		{
			get{return strConnectionString;}
			set{strConnectionString = value;}
		}
		/// <summary>
		/// Uses the year-1 date as the empty marker, which AddDateParameter later sends as NULL. ID
		/// is not reset here because FetchData sets it straight after.
		/// </summary>
		private void Init()
		{
			RefID = 0;
			RefType = "";
			FromDate = new DateTime(1, 1, 1);
			ToDate = new DateTime(1, 1, 1);
			StaffType = "";
			StaffID = 0;
			UserID = 0;
		}
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, String strValue)
		{
			if (strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "";
			}
			else
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
			}
		}
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}
		/// <summary>
		/// Any year-1 date is sent as NULL and other dates pass unchanged. An unset ToDate is
		/// stored this way, and that NULL is what InsertData's lookup treats as an open span.
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1) ? dtValue : Convert.DBNull;
		}
		/// <summary>
		/// Returns false if the row is missing or the query fails. When no row matches,
		/// every property keeps its previous value. When the row exists but StaffCodeAndName is
		/// NULL, that property still keeps its old value, because Init does not clear it.
		/// </summary>
		public bool FetchData(int intHID)
		{
			bool boolFound = false;
			using(SqlConnection ObjConn = new SqlConnection(ConnectionString))
			{
				try
				{
					// The left join keeps the history row when StaffID matches no staff; in that
					// case Code + Name yields NULL.
					string strSQL = "Select H.RefID, H.RefType, H.FromDate, H.ToDate, ";
					strSQL += "H.StaffType, H.StaffID, S.Code + '    ' + S.Name as StaffCodeAndName ";
					strSQL += "from HistoryPartnerManagerLeadStaff H ";
					strSQL += "Left Join Staff S on H.StaffID = S.ID ";
					strSQL += "Where H.ID = @ID ";
					SqlCommand objCmd = new SqlCommand(strSQL, ObjConn);
					AddIntParameter(objCmd, "@ID", intHID);
					ObjConn.Open();
					SqlDataReader objReader = objCmd.ExecuteReader();
					if (objReader.Read())
					{
						// Clearing first means a NULL column ends as 0, '' or the year-1 date
						// rather than a value left over from an earlier fetch. Columns are copied
						// only when non-NULL, and a failed conversion is swallowed, leaving the
						// Init value.
						Init();
						ID = intHID;
						boolFound = true;
						if (objReader["RefID"] != System.DBNull.Value)
						{
							try{RefID = Convert.ToInt32(objReader["RefID"]);}catch{}
						}
						if (objReader["RefType"] != System.DBNull.Value)
							RefType = objReader["RefType"].ToString().Trim();
						if (objReader["FromDate"] != System.DBNull.Value)
						{
							try{FromDate = Convert.ToDateTime(objReader["FromDate"]);}catch{}
						}
						if (objReader["ToDate"] != System.DBNull.Value)
						{
							try{ToDate = Convert.ToDateTime(objReader["ToDate"]);}catch{}
						}
						if (objReader["StaffType"] != System.DBNull.Value)
							StaffType = objReader["StaffType"].ToString().Trim();
						if (objReader["StaffID"] != System.DBNull.Value)
						{
							try{StaffID = Convert.ToInt32(objReader["StaffID"]);}catch{}
						}
						if (objReader["StaffCodeAndName"] != System.DBNull.Value)
							StaffCodeAndName = objReader["StaffCodeAndName"].ToString().Trim();
					}
					objReader.Close();
					objCmd.Parameters.Clear();
					objCmd.Dispose();
					ObjConn.Close();
				}
				catch{boolFound = false;}
			}
			return boolFound;
		}	
		/// <summary>
		/// A failed query and an empty result both give a table with no rows because the exception
		/// is swallowed. A null strRefType or strStaffType is matched as '' through
		/// AddCharParameter.
		/// </summary>
		public DataTable FetchGridData(int intRefID, string strRefType, string strStaffType)
		{
			DataTable gDataTable = new DataTable();
			using(SqlConnection ObjConn = new SqlConnection(ConnectionString))
			{
				try
				{
					string strSQL = "Select H.ID, H.RefID, H.RefType, H.FromDate, H.ToDate, ";
					strSQL += "H.StaffType, S.Name as StaffName, S.Code as StaffCode, ";
					strSQL += "CU.Name as CreatedBy, H.CreatedOn, ";
					strSQL += "LU.Name as LastChangedBy, H.LastChangedOn ";
					strSQL += "from HistoryPartnerManagerLeadStaff H ";
					strSQL += "Left Join Staff S on H.StaffID = S.ID ";
					// Staff is joined twice more under the aliases CU and LU to show the creating
					// and last-changing user; left joins keep rows where those IDs are missing.
					strSQL += "Left Join Staff CU on H.CreatedBy = CU.ID ";
					strSQL += "Left Join Staff LU on H.LastChangedBy = LU.ID ";
					strSQL += "Where H.RefType = @RefType and H.RefID = @RefID and H.StaffType = @StaffType ";
					// Highest ID first, so the most recently inserted span is at the top.
					strSQL += "Order By H.ID Desc ";
					SqlDataAdapter objDA = new SqlDataAdapter();
					SqlCommand objCmd = new SqlCommand(strSQL, ObjConn);
					objDA.SelectCommand = objCmd;
					AddIntParameter(objCmd, "@RefID", intRefID);
					AddCharParameter(objCmd, "@RefType", strRefType);
					AddCharParameter(objCmd, "@StaffType", strStaffType);
					gDataTable.Rows.Clear();
					objDA.Fill(gDataTable);
					objCmd.Dispose();
				}
				catch{}
			}
			return gDataTable;
		}	
		/// <summary>
		/// All steps share one transaction, and any exception rolls them all back and returns 0;
		/// otherwise the new ID is returned. Opening the connection and beginning the transaction
		/// sit outside the try, so failures there reach the caller. The open-span lookup runs
		/// before the insert so that the new row, whose ToDate may also be NULL, cannot be the one
		/// picked.
		/// </summary>
		public int InsertData(bool boolUpdateToDate)
		{
			using(SqlConnection ObjConn = new SqlConnection(ConnectionString))
			{
				int intID = 0;
				int intPreviousRecordID = 0;
				ObjConn.Open();
				SqlTransaction objTrans = ObjConn.BeginTransaction();
				SqlCommand objCmd = new SqlCommand();
				objCmd.Transaction = objTrans;
				objCmd.Connection = ObjConn;
				try
				{
					if (boolUpdateToDate)
					{
						// Top 1 with Order by ID desc takes only the newest row whose ToDate is
						// NULL for the same reference and staff type; any older open rows stay as
						// they are.
						objCmd.CommandText = "Select Top 1 ID from HistoryPartnerManagerLeadStaff where ToDate is null ";
						objCmd.CommandText += "and RefID = @RefID and RefType = @RefType and StaffType = @StaffType ";
						objCmd.CommandText += "Order by ID desc";
						AddIntParameter(objCmd, "@RefID", RefID);
						AddCharParameter(objCmd, "@RefType", RefType);
						AddCharParameter(objCmd, "@StaffType", StaffType);
						SqlDataReader drd = objCmd.ExecuteReader();
						if (drd.Read())
						{
							if (drd["ID"] != System.DBNull.Value)
							{
								try{intPreviousRecordID = Convert.ToInt32(drd["ID"].ToString());}catch{}
							}
						}
						drd.Close();
					}
					// Clears the lookup's parameters so the insert can add @RefID, @RefType and
					// @StaffType again without duplicate names; this also runs when the lookup was
					// skipped.
					objCmd.Parameters.Clear();
					objCmd.CommandText = "Insert into HistoryPartnerManagerLeadStaff ( ";
					objCmd.CommandText += "RefID, RefType, FromDate, ToDate, StaffType, StaffID, CreatedBy, CreatedOn ) VALUES ( ";
					objCmd.CommandText += "@RefID, @RefType, @FromDate, @ToDate, @StaffType, @StaffID, @CreatedBy, @CreatedOn ) ";
					// Returns the new identity in the same batch, read back below as the new ID.
					objCmd.CommandText += "SELECT @@IDENTITY AS ID ";
					AddIntParameter(objCmd, "@RefID", RefID);
					AddCharParameter(objCmd, "@RefType", RefType);
					AddDateParameter(objCmd, "@FromDate", FromDate);
					AddDateParameter(objCmd, "@ToDate", ToDate);
					AddCharParameter(objCmd, "@StaffType", StaffType);
					AddIntParameter(objCmd, "@StaffID", StaffID);
					AddIntParameter(objCmd, "@CreatedBy", UserID);
					AddDateParameter(objCmd, "@CreatedOn", DateTime.Now);
					SqlDataReader objReader = objCmd.ExecuteReader();
					if(objReader.Read())
						intID = Convert.ToInt32(objReader["ID"]);
					objReader.Close();
					if((intID > 0)&&(intPreviousRecordID > 0)&&(boolUpdateToDate))
					{
						// The old span ends the day before the new one starts; for example, a
						// FromDate on the 10th gives a ToDate on the 9th. This rewrites the
						// FromDate property itself, so after the call it holds the earlier date.
						// The guard skips AddDays(-1) on the first day of year 1, which would
						// throw; the year-1 value is then sent as NULL, leaving the old span open.
						if (FromDate.Year > 1)
							FromDate = FromDate.AddDays(-1);
						objCmd.Parameters.Clear();
						objCmd.CommandText = "Update HistoryPartnerManagerLeadStaff set ToDate = @ToDate, ";
						objCmd.CommandText += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn  where ID = @ID ";
						AddDateParameter(objCmd, "@ToDate", FromDate);
						AddIntParameter(objCmd, "@LastChangedBy", UserID);
						AddDateParameter(objCmd, "@LastChangedOn", DateTime.Now);
						AddIntParameter(objCmd, "@ID", intPreviousRecordID);
						objCmd.ExecuteNonQuery();
					}
					objTrans.Commit();
					objCmd.Parameters.Clear();
					objCmd.Dispose();
					return intID;
				}
				catch{objTrans.Rollback();}
				return 0;
			}
		}
		/// <summary>
		/// Overwrites FromDate, ToDate and StaffID of the row with key intID from the current
		/// properties; RefID, RefType and StaffType are left alone, and no neighbouring span is
		/// adjusted. The affected-row count is not checked, so a missing ID still returns true;
		/// false comes only from an exception.
		/// </summary>
		public bool UpdateData(int intID)
		{
			using(SqlConnection ObjConn = new SqlConnection(ConnectionString))
			{
				try
				{
					ObjConn.Open();
					string strSQL = " ";
					strSQL += "Update HistoryPartnerManagerLeadStaff set FromDate=@FromDate, ToDate=@ToDate, ";
					strSQL += "StaffID=@StaffID, LastChangedBy=@LastChangedBy, ";
					strSQL += "LastChangedOn=@LastChangedOn Where ID=@ID ";
					SqlCommand objCmd = new SqlCommand(strSQL, ObjConn);
					objCmd.Parameters.Clear();
					AddIntParameter(objCmd, "@ID", intID);
					AddDateParameter(objCmd, "@FromDate", FromDate);
					AddDateParameter(objCmd, "@ToDate", ToDate);
					AddIntParameter(objCmd, "@StaffID", StaffID);
					AddIntParameter(objCmd, "@LastChangedBy", UserID);
					AddDateParameter(objCmd, "@LastChangedOn", DateTime.Now);
					objCmd.ExecuteNonQuery();
					return true;
				}
				catch {}
				return false;
			}
		}
		/// <summary>
		/// Returns true whether or not a row had that key, false only on an exception. A span that
		/// InsertData closed before this row was added keeps its ToDate.
		/// </summary>
		public bool DeletData(int intID)
		{
			using(SqlConnection ObjConn = new SqlConnection(ConnectionString))
			{
				try
				{
					ObjConn.Open();
					SqlCommand objCmd = new SqlCommand("Delete from HistoryPartnerManagerLeadStaff Where ID=@ID ", ObjConn);
					objCmd.Parameters.Clear();
					AddIntParameter(objCmd, "@ID", intID);
					objCmd.ExecuteNonQuery();
					return true;
				}
				catch {}
				return false;
			}
		}
	}
}
