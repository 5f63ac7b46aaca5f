using System;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Text.RegularExpressions;


namespace VelroZo
{
	public class  ChargeoutRates
	{

		int intRefID;
		string strRefType;
		DateTime dtRateStartDate;
		DateTime dtRateEndDate;
		double dblChargeRate1;
		double dblChargeRate2;
		double dblChargeRate3;
		double dblChargeRate4;
		double dblChargeRate5;
		double dblChargeRate6;
		double dblChargeRate7;
		double dblChargeRate8;
		double dblChargeRate9;
		double dblCostRate1;
		double dblCostRate2;
		double dblCostRate3;
		double dblCostRate4;
		double dblCostRate5;
		double dblCostRate6;
		double dblCostRate7;
		double dblCostRate8;
		double dblCostRate9;
		string strDesc1;
		string strDesc2;
		string strDesc3;
		string strDesc4;
		string strDesc5;
		string strDesc6;
		string strDesc7;
		string strDesc8;
		string strDesc9;
		double dblMileage;
		double dblTransferRate;
		int intCreatedBy;
		DateTime dtCreatedOn;
		int intLastChangedBy;
		DateTime dtLastChangedOn;
		string strConnStr;
		string strErrMsg;
		public int RefID { get {return intRefID;} set {intRefID = value;}}
		public string RefType { get {return strRefType;} set {strRefType = value;}}
		public DateTime RateStartDate { get {return dtRateStartDate;} set {dtRateStartDate = value;}}
		public DateTime RateEndDate { get {return dtRateEndDate;} set {dtRateEndDate = value;}}
		public double ChargeRate1 { get {return dblChargeRate1;} set {dblChargeRate1 = value;}}
		public double ChargeRate2 { get {return dblChargeRate2;} set {dblChargeRate2 = value;}}
		public double ChargeRate3 { get {return dblChargeRate3;} set {dblChargeRate3 = value;}}
		public double ChargeRate4 { get {return dblChargeRate4;} set {dblChargeRate4 = value;}}
		public double ChargeRate5 { get {return dblChargeRate5;} set {dblChargeRate5 = value;}}
		public double ChargeRate6 { get {return dblChargeRate6;} set {dblChargeRate6 = value;}}
		public double ChargeRate7 { get {return dblChargeRate7;} set {dblChargeRate7 = value;}}
		public double ChargeRate8 { get {return dblChargeRate8;} set {dblChargeRate8 = value;}}
		public double ChargeRate9 { get {return dblChargeRate9;} set {dblChargeRate9 = value;}}
		public double CostRate1 { get {return dblCostRate1;} set {dblCostRate1 = value;}}
		public double CostRate2 { get {return dblCostRate2;} set {dblCostRate2 = value;}}
		public double CostRate3 { get {return dblCostRate3;} set {dblCostRate3 = value;}}
		public double CostRate4 { get {return dblCostRate4;} set {dblCostRate4 = value;}}
		public double CostRate5 { get {return dblCostRate5;} set {dblCostRate5 = value;}}
		public double CostRate6 { get {return dblCostRate6;} set {dblCostRate6 = value;}}
		public double CostRate7 { get {return dblCostRate7;} set {dblCostRate7 = value;}}
		public double CostRate8 { get {return dblCostRate8;} set {dblCostRate8 = value;}}
		public double CostRate9 { get {return dblCostRate9;} set {dblCostRate9 = value;}}
		public string Desc1 { get {return strDesc1;} set {strDesc1 = value;}}
		public string Desc2 { get {return strDesc2;} set {strDesc2 = value;}}
		public string Desc3 { get {return strDesc3;} set {strDesc3 = value;}}
		public string Desc4 { get {return strDesc4;} set {strDesc4 = value;}}
		public string Desc5 { get {return strDesc5;} set {strDesc5 = value;}}
		public string Desc6 { get {return strDesc6;} set {strDesc6 = value;}}
		public string Desc7 { get {return strDesc7;} set {strDesc7 = value;}}
		public string Desc8 { get {return strDesc8;} set {strDesc8 = value;}}
		public string Desc9 { get {return strDesc9;} set {strDesc9 = value;}}
		public double Mileage { get {return dblMileage;} set {dblMileage = value;}}
		public double TransferRate { get {return dblTransferRate;} set {dblTransferRate = value;}}
		public int CreatedBy { get {return intCreatedBy;} set {intCreatedBy = value;}}
		public DateTime CreatedOn { get {return dtCreatedOn;} set {dtCreatedOn = value;}}
		public int LastChangedBy { get {return intLastChangedBy;} set {intLastChangedBy = value;}}
		public DateTime LastChangedOn { get {return dtLastChangedOn;} set {dtLastChangedOn = value;}}
		public string ConnStr { get {return strConnStr;} set {strConnStr = value;}}
		public string ErrorMsg { get {return strErrMsg;} set {strErrMsg = value;}}
		// Functions follow
		private static string CleanTableName(string strTableName)
		{
			// Table names cannot be bound as SQL parameters, so every caller splices this result
			// into the command text. It keeps only word characters, dots, square brackets and '#',
			// so a schema-qualified, bracketed or '#' temp table name still passes. A null name
			// becomes an empty string, which leaves the statement without a table and makes it
			// fail at the server.
			return strTableName == null ? "" : Regex.Replace(strTableName, @"[^\w\.\[\]#]", "");
		}

		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			if (strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName,SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = "";
			}
			else
			{
				// The result of Trim is not assigned, so the value sent is the untrimmed string
				// and a blank-but-not-empty value is stored as blanks.
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName,SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = (strValue.Length >0 ? strValue : "");
			}

		}

		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName,SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;

		}

		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName,SqlDbType.DateTime));
			// DateTime cannot be null, so Year 1 (the value Init and the DateTime default give)
			// marks "no date" and is sent as SQL NULL. This also keeps such dates out of range
			// errors, since SQL Server DATETIME starts at 1753.
			objCmd.Parameters[strParameterName].Value = dtValue.Year >1? dtValue:Convert.DBNull;

		}
		private void AddFloatParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName,SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;

		}
		public DataTable FetchGridData(int intRefID, string strRefType, string strTableName)
		{
            DataTable objDataTable = new DataTable();
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    string strSQLCommand = "";
                    strSQLCommand = strSQLCommand + "Select * from " + CleanTableName(strTableName);
                    strSQLCommand += " Where RefType = @RefType  and RefID = @RefID order by RateStartDate ";
                    SqlDataAdapter objCommand = new SqlDataAdapter();
                    SqlCommand objAddCommand = new SqlCommand(strSQLCommand, objConnection);
                    objCommand.SelectCommand = objAddCommand;
                    AddIntParameter(objAddCommand, "@RefID", intRefID);
                    AddCharParameter(objAddCommand, "@RefType", strRefType);
                    objDataTable.Rows.Clear();
                    objCommand.Fill(objDataTable);
                    objAddCommand.Dispose();
                }
                catch (Exception ex)
                {
                    strErrMsg = ex.Message;
                }
            }
			return objDataTable;	
					
						
		}

		public void Init()
		{
			RefID = 0;
			RefType = "";
			RateStartDate = new DateTime(1,1,1);
			RateEndDate = new DateTime(1,1,1);
			ChargeRate1 = 0;
			ChargeRate2 = 0;
			ChargeRate3 = 0;
			ChargeRate4 = 0;
			ChargeRate5 = 0;
			ChargeRate6 = 0;
			ChargeRate7 = 0;
			ChargeRate8 = 0;
			ChargeRate9 = 0;
			CostRate1 = 0;
			CostRate2 = 0;
			CostRate3 = 0;
			CostRate4 = 0;
			CostRate5 = 0;
			CostRate6 = 0;
			CostRate7 = 0;
			CostRate8 = 0;
			CostRate9 = 0;
			Desc1 = "";
			Desc2 = "";
			Desc3 = "";
			Desc4 = "";
			Desc5 = "";
			Desc6 = "";
			Desc7 = "";
			Desc8 = "";
			Desc9 = "";
			Mileage = 0;
			TransferRate = 0;
			CreatedBy = 0;
			CreatedOn = new DateTime(1,1,1);
			LastChangedBy = 0;
			LastChangedOn = new DateTime(1,1,1);

		}
		// Insert new  ChargeoutRates
		public bool InsertNewChargeoutRate(string strTableName)
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    objConnection.Open();

                    string strSQLCommand = " ";
                    // The name is tested before cleaning, so the "Temp_" prefix is matched against
                    // the raw name. Working-copy tables get their ID here, one above the current
                    // maximum or 1 when the table is empty; the read and the insert are separate
                    // steps, so two concurrent inserts into one temp table can compute the same
                    // ID.
                    if (strTableName.StartsWith("Temp_"))
                        strSQLCommand = "DECLARE @ID int SET @ID = (Select case when max(ID) is null then 1 else max(ID) + 1 end  FROM " + CleanTableName(strTableName) + ") ";
                    // The insert has no column list, so the value order below must match the
                    // physical column order of the target table exactly; adding or reordering a
                    // column in the table breaks this statement.
                    strSQLCommand = strSQLCommand + "insert into " + CleanTableName(strTableName) + " values ";
                    // Non-temp tables get no ID value here, which relies on their ID column being
                    // filled by the server.
                    if (strTableName.StartsWith("Temp_"))
                        strSQLCommand += "(@ID,";
                    else
                        strSQLCommand += "(";
                    // Mind the order: the placeholders must follow the table's column order, not
                    // the order in which the parameters are added below, since parameters bind by
                    // name.
                    strSQLCommand += "@RefID,@RefType,@RateStartDate,@RateEndDate,@ChargeRate1,@ChargeRate2,@ChargeRate3, ";
                    strSQLCommand += "@ChargeRate4,@ChargeRate5,@ChargeRate6,@ChargeRate7,@ChargeRate8,@ChargeRate9,@CostRate1,@CostRate2,@CostRate3,@CostRate4, ";
                    strSQLCommand += "@CostRate5,@CostRate6,@CostRate7,@CostRate8,@CostRate9,@Desc1,@Desc2,@Desc3,@Desc4,@Desc5,@Desc6,@Desc7,@Desc8,@Desc9, ";
                    strSQLCommand += "@Mileage,@TransferRate,@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn) ";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@RefID", RefID);
                    AddCharParameter(objCmd, "@RefType", RefType);
                    AddDateParameter(objCmd, "@RateStartDate", RateStartDate);
                    AddDateParameter(objCmd, "@RateEndDate", RateEndDate);
                    AddFloatParameter(objCmd, "@ChargeRate1", ChargeRate1);
                    AddFloatParameter(objCmd, "@ChargeRate2", ChargeRate2);
                    AddFloatParameter(objCmd, "@ChargeRate3", ChargeRate3);
                    AddFloatParameter(objCmd, "@ChargeRate4", ChargeRate4);
                    AddFloatParameter(objCmd, "@ChargeRate5", ChargeRate5);
                    AddFloatParameter(objCmd, "@ChargeRate6", ChargeRate6);
                    AddFloatParameter(objCmd, "@ChargeRate7", ChargeRate7);
                    AddFloatParameter(objCmd, "@ChargeRate8", ChargeRate8);
                    AddFloatParameter(objCmd, "@ChargeRate9", ChargeRate9);
                    AddFloatParameter(objCmd, "@CostRate1", CostRate1);
                    AddFloatParameter(objCmd, "@CostRate2", CostRate2);
                    AddFloatParameter(objCmd, "@CostRate3", CostRate3);
                    AddFloatParameter(objCmd, "@CostRate4", CostRate4);
                    AddFloatParameter(objCmd, "@CostRate5", CostRate5);
                    AddFloatParameter(objCmd, "@CostRate6", CostRate6);
                    AddFloatParameter(objCmd, "@CostRate7", CostRate7);
                    AddFloatParameter(objCmd, "@CostRate8", CostRate8);
                    AddFloatParameter(objCmd, "@CostRate9", CostRate9);
                    AddCharParameter(objCmd, "@Desc1", Desc1);
                    AddCharParameter(objCmd, "@Desc2", Desc2);
                    AddCharParameter(objCmd, "@Desc3", Desc3);
                    AddCharParameter(objCmd, "@Desc4", Desc4);
                    AddCharParameter(objCmd, "@Desc5", Desc5);
                    AddCharParameter(objCmd, "@Desc6", Desc6);
                    AddCharParameter(objCmd, "@Desc7", Desc7);
                    AddCharParameter(objCmd, "@Desc8", Desc8);
                    AddCharParameter(objCmd, "@Desc9", Desc9);
                    AddFloatParameter(objCmd, "@Mileage", Mileage);
                    AddFloatParameter(objCmd, "@TransferRate", TransferRate);
                    AddIntParameter(objCmd, "@CreatedBy", CreatedBy);
                    AddDateParameter(objCmd, "@CreatedOn", CreatedOn);
                    AddIntParameter(objCmd, "@LastChangedBy", LastChangedBy);
                    AddDateParameter(objCmd, "@LastChangedOn", LastChangedOn);
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch (SqlException)
                {
                }
                return false;
            }
		}

        /// <summary>
        /// Replaces every permanent rate row for one RefID and RefType with the rows for the same
        /// key in the working-copy table. Both statements share one transaction, so a failure in
        /// the copy rolls back the delete and the old rates survive. Returns false on any error; an
        /// exception from opening the connection is not caught.
        /// </summary>
        public bool DeleteNInsertChargeRatesFromTempTable(int intRefID, string strTableName, string strRefType)
        {
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                objConnection.Open();
                SqlCommand objCmd = objConnection.CreateCommand();
                SqlTransaction sqlTran = objConnection.BeginTransaction("DITransaction");

                // Assign transaction object for a pending local transaction
                objCmd.Connection = objConnection;
                objCmd.Transaction = sqlTran;

                // Execute the commands to be run within the transaction
                try
                {
					
                    // The permanent table name is fixed here; only the source table comes from the
                    // caller.
                    objCmd.CommandText = "delete from ChargeoutRates where RefID=@RefID and RefType=@RefType ";
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@RefID", intRefID);
                    AddCharParameter(objCmd, "@RefType", strRefType);

                    // Execute the command within the transaction
                    objCmd.ExecuteNonQuery();
                    // The column list names every column except ID, so the permanent table assigns
                    // its own IDs and the temp IDs are dropped.
                    objCmd.CommandText = "insert into ChargeoutRates (RefID,RefType,RateStartDate,RateEndDate,ChargeRate1,ChargeRate2,ChargeRate3,ChargeRate4,ChargeRate5,ChargeRate6,ChargeRate7,ChargeRate8,ChargeRate9, ";
                    objCmd.CommandText += "CostRate1,CostRate2,CostRate3,CostRate4,CostRate5,CostRate6,CostRate7,CostRate8,CostRate9, ";
                    objCmd.CommandText += "Desc1,Desc2,Desc3,Desc4,Desc5,Desc6,Desc7,Desc8,Desc9,Mileage,TransferRate,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn) ";
                    objCmd.CommandText += "select RefID,RefType,RateStartDate,RateEndDate,ChargeRate1,ChargeRate2,ChargeRate3,ChargeRate4,ChargeRate5,ChargeRate6,ChargeRate7,ChargeRate8,ChargeRate9,CostRate1,CostRate2,CostRate3,CostRate4,CostRate5,CostRate6,CostRate7,CostRate8,CostRate9, ";
                    objCmd.CommandText += "Desc1,Desc2,Desc3,Desc4,Desc5,Desc6,Desc7,Desc8,Desc9,";
					objCmd.CommandText += "Mileage,TransferRate,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn from " + CleanTableName(strTableName) + " where RefID=@RefID and RefType=@RefType";
                    // Parameters are cleared and added again because the same command object runs
                    // the second statement.
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@RefID", intRefID);
                    AddCharParameter(objCmd, "@RefType", strRefType);
                    objCmd.ExecuteNonQuery();

                    sqlTran.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Rollback can itself throw when the connection is already broken; the outcome
                    // is reported as false either way.
                    try
                    {
                        sqlTran.Rollback();
                        return false;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
		// Update Charge Rates
		public bool UpdateChargeoutRate(int intID, string strTableName)
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    objConnection.Open();

                    string strSQLCommand = " ";
                    strSQLCommand = strSQLCommand + "update " + CleanTableName(strTableName) + " set RefID=@RefID,RefType=@RefType,RateStartDate=@RateStartDate,RateEndDate=@RateEndDate,ChargeRate1=@ChargeRate1,ChargeRate2=@ChargeRate2,ChargeRate3=@ChargeRate3, ";
                    strSQLCommand += "ChargeRate4=@ChargeRate4,ChargeRate5=@ChargeRate5,ChargeRate6=@ChargeRate6,ChargeRate7=@ChargeRate7,ChargeRate8=@ChargeRate8,ChargeRate9=@ChargeRate9,CostRate1=@CostRate1,CostRate2=@CostRate2,CostRate3=@CostRate3,CostRate4=@CostRate4, ";
                    strSQLCommand += "CostRate5=@CostRate5,CostRate6=@CostRate6,CostRate7=@CostRate7,CostRate8=@CostRate8,CostRate9=@CostRate9,Desc1=@Desc1,Desc2=@Desc2,Desc3=@Desc3,Desc4=@Desc4,Desc5=@Desc5,Desc6=@Desc6,Desc7=@Desc7,Desc8=@Desc8,Desc9=@Desc9, ";
                    strSQLCommand += "Mileage=@Mileage,TransferRate=@TransferRate,CreatedBy=@CreatedBy,CreatedOn=@CreatedOn,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn where ID=@ID ";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@ID", intID);
                    AddIntParameter(objCmd, "@RefID", RefID);
                    AddCharParameter(objCmd, "@RefType", RefType);
                    AddDateParameter(objCmd, "@RateStartDate", RateStartDate);
                    AddDateParameter(objCmd, "@RateEndDate", RateEndDate);
                    AddFloatParameter(objCmd, "@ChargeRate1", ChargeRate1);
                    AddFloatParameter(objCmd, "@ChargeRate2", ChargeRate2);
                    AddFloatParameter(objCmd, "@ChargeRate3", ChargeRate3);
                    AddFloatParameter(objCmd, "@ChargeRate4", ChargeRate4);
                    AddFloatParameter(objCmd, "@ChargeRate5", ChargeRate5);
                    AddFloatParameter(objCmd, "@ChargeRate6", ChargeRate6);
                    AddFloatParameter(objCmd, "@ChargeRate7", ChargeRate7);
                    AddFloatParameter(objCmd, "@ChargeRate8", ChargeRate8);
                    AddFloatParameter(objCmd, "@ChargeRate9", ChargeRate9);
                    AddFloatParameter(objCmd, "@CostRate1", CostRate1);
                    AddFloatParameter(objCmd, "@CostRate2", CostRate2);
                    AddFloatParameter(objCmd, "@CostRate3", CostRate3);
                    AddFloatParameter(objCmd, "@CostRate4", CostRate4);
                    AddFloatParameter(objCmd, "@CostRate5", CostRate5);
                    AddFloatParameter(objCmd, "@CostRate6", CostRate6);
                    AddFloatParameter(objCmd, "@CostRate7", CostRate7);
                    AddFloatParameter(objCmd, "@CostRate8", CostRate8);
                    AddFloatParameter(objCmd, "@CostRate9", CostRate9);
                    AddCharParameter(objCmd, "@Desc1", Desc1);
                    AddCharParameter(objCmd, "@Desc2", Desc2);
                    AddCharParameter(objCmd, "@Desc3", Desc3);
                    AddCharParameter(objCmd, "@Desc4", Desc4);
                    AddCharParameter(objCmd, "@Desc5", Desc5);
                    AddCharParameter(objCmd, "@Desc6", Desc6);
                    AddCharParameter(objCmd, "@Desc7", Desc7);
                    AddCharParameter(objCmd, "@Desc8", Desc8);
                    AddCharParameter(objCmd, "@Desc9", Desc9);
                    AddFloatParameter(objCmd, "@Mileage", Mileage);
                    AddFloatParameter(objCmd, "@TransferRate", TransferRate);
                    AddIntParameter(objCmd, "@CreatedBy", CreatedBy);
                    AddDateParameter(objCmd, "@CreatedOn", CreatedOn);
                    AddIntParameter(objCmd, "@LastChangedBy", LastChangedBy);
                    AddDateParameter(objCmd, "@LastChangedOn", LastChangedOn);
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch (SqlException)
                {
                }
                return false;
            }
		}

		// Delete Charge Rates
		public bool DeleteChargeoutRate(int intID, string strTableName, bool boolDummy)
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    objConnection.Open();

                    string strSQLCommand = " ";
                    strSQLCommand = strSQLCommand + "delete from " + CleanTableName(strTableName) + " Where  ID=@ID ";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@ID", intID);
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                }
                return false;
            }
		}

		// Delete Charge Rates
		public bool DeleteChargeoutRate(int intRefID, string strRefType)
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    objConnection.Open();

                    string strSQLCommand = " ";
                    strSQLCommand += "delete from ChargeoutRates where RefID=@RefID and RefType=@RefType ";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@RefID", intRefID);
                    AddCharParameter(objCmd, "@RefType", strRefType);
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                }
                return false;
            }
		}

		// Drop Charge Rates  Temp Tables
		public bool DropTempTable(string strTableName)
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
                try
                {
                    objConnection.Open();

                    string strSQLCommand = " ";
                    strSQLCommand = strSQLCommand + "drop table " + CleanTableName(strTableName);
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                }
                return false;
            }
		}

		/// <summary>
		/// Loads into this object the rate valid on the given date. A NULL start or end date counts
		/// as open-ended, and both bounds are inclusive. Example: a row running from 1 Jan to 31
		/// Mar matches on 31 Mar, and a row with a NULL end date matches every date from its start
		/// onward. RateStartDate, RateEndDate and ID are selected but not copied into the
		/// properties.
		/// </summary>
		public bool GetCurrentRate(int intRefID, string strRefType, DateTime dt)
		{
			
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
				try
                {
                    objConnection.Open();

                    string strSQLCommand = "Select ID,RefID,RefType,RateStartDate,RateEndDate,ChargeRate1,ChargeRate2,ChargeRate3, ";
                    strSQLCommand += "ChargeRate4,ChargeRate5,ChargeRate6,ChargeRate7,ChargeRate8,ChargeRate9,CostRate1,CostRate2,CostRate3,CostRate4, ";
                    strSQLCommand += "CostRate5,CostRate6,CostRate7,CostRate8,CostRate9,Desc1,Desc2,Desc3,Desc4,Desc5,Desc6,Desc7,Desc8,Desc9, ";
                    strSQLCommand += "Mileage,TransferRate,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn from ChargeoutRates where RefID=@RefID and RefType=@RefType and ((RateStartDate <=@DT or RateStartDate is null) and (RateEndDate >=@DT or RateEndDate is null))";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    AddIntParameter(objCmd, "@RefID", intRefID);
                    AddCharParameter(objCmd, "@RefType", strRefType);
                    // A date with Year 1 is sent as NULL, and comparisons with NULL are never
                    // true, so only rows with both dates NULL can match.
                    AddDateParameter(objCmd, "@DT", dt);
                    SqlDataReader dr1 = objCmd.ExecuteReader();
                    // Returns true even when no row matches, and then leaves every property
                    // unchanged, so call Init first to tell "no rate" apart from stale values.
                    // With overlapping ranges the first row the server returns is taken; no
                    // ordering is applied.
                    if (dr1.Read())
                    {
                        // A NULL column reads as an empty string, so these checks keep the
                        // property's existing value instead of failing in Convert.
                        if (dr1["RefID"].ToString().Length > 0)
                            RefID = Convert.ToInt32(dr1["RefID"].ToString());
                        // The descriptions have no such check: a NULL becomes an empty string.
                        RefType = dr1["RefType"].ToString().Trim();
                        if (dr1["CostRate1"].ToString().Length > 0)
                            CostRate1 = Convert.ToDouble(dr1["CostRate1"].ToString());
                        if (dr1["CostRate2"].ToString().Length > 0)
                            CostRate2 = Convert.ToDouble(dr1["CostRate2"].ToString());
                        if (dr1["CostRate3"].ToString().Length > 0)
                            CostRate3 = Convert.ToDouble(dr1["CostRate3"].ToString());
                        if (dr1["CostRate4"].ToString().Length > 0)
                            CostRate4 = Convert.ToDouble(dr1["CostRate4"].ToString());
                        if (dr1["CostRate5"].ToString().Length > 0)
                            CostRate5 = Convert.ToDouble(dr1["CostRate5"].ToString());
                        if (dr1["CostRate6"].ToString().Length > 0)
                            CostRate6 = Convert.ToDouble(dr1["CostRate6"].ToString());
                        if (dr1["CostRate7"].ToString().Length > 0)
                            CostRate7 = Convert.ToDouble(dr1["CostRate7"].ToString());
                        if (dr1["CostRate8"].ToString().Length > 0)
                            CostRate8 = Convert.ToDouble(dr1["CostRate8"].ToString());
                        if (dr1["CostRate9"].ToString().Length > 0)
                            CostRate9 = Convert.ToDouble(dr1["CostRate9"].ToString());
                        if (dr1["ChargeRate1"].ToString().Length > 0)
                            ChargeRate1 = Convert.ToDouble(dr1["ChargeRate1"].ToString());
                        if (dr1["ChargeRate2"].ToString().Length > 0)
                            ChargeRate2 = Convert.ToDouble(dr1["ChargeRate2"].ToString());
                        if (dr1["ChargeRate3"].ToString().Length > 0)
                            ChargeRate3 = Convert.ToDouble(dr1["ChargeRate3"].ToString());
                        if (dr1["ChargeRate4"].ToString().Length > 0)
                            ChargeRate4 = Convert.ToDouble(dr1["ChargeRate4"].ToString());
                        if (dr1["ChargeRate5"].ToString().Length > 0)
                            ChargeRate5 = Convert.ToDouble(dr1["ChargeRate5"].ToString());
                        if (dr1["ChargeRate6"].ToString().Length > 0)
                            ChargeRate6 = Convert.ToDouble(dr1["ChargeRate6"].ToString());
                        if (dr1["ChargeRate7"].ToString().Length > 0)
                            ChargeRate7 = Convert.ToDouble(dr1["ChargeRate7"].ToString());
                        if (dr1["ChargeRate8"].ToString().Length > 0)
                            ChargeRate8 = Convert.ToDouble(dr1["ChargeRate8"].ToString());
                        if (dr1["ChargeRate9"].ToString().Length > 0)
                            ChargeRate9 = Convert.ToDouble(dr1["ChargeRate9"].ToString());

                        Desc1 = dr1["Desc1"].ToString().Trim();
                        Desc2 = dr1["Desc2"].ToString().Trim();
                        Desc3 = dr1["Desc3"].ToString().Trim();
                        Desc4 = dr1["Desc4"].ToString().Trim();
                        Desc5 = dr1["Desc5"].ToString().Trim();
                        Desc6 = dr1["Desc6"].ToString().Trim();
                        Desc7 = dr1["Desc7"].ToString().Trim();
                        Desc8 = dr1["Desc8"].ToString().Trim();
                        Desc9 = dr1["Desc9"].ToString().Trim();

                        if (dr1["Mileage"].ToString().Length > 0)
                            Mileage = Convert.ToDouble(dr1["Mileage"].ToString());
                        if (dr1["TransferRate"].ToString().Length > 0)
                            TransferRate = Convert.ToDouble(dr1["TransferRate"].ToString());

                        if (dr1["CreatedBy"].ToString().Length > 0)
                        {
                            CreatedBy = Convert.ToInt32(dr1["CreatedBy"].ToString());
                        }
                        if (dr1["LastChangedBy"].ToString().Length > 0)
                        {
                            LastChangedBy = Convert.ToInt32(dr1["LastChangedBy"].ToString());
                        }
                        if (dr1["CreatedOn"].ToString().Length > 0)
                        {
                            // The value goes through text and back, so the conversion depends on
                            // the current culture's date format matching the one ToString
                            // produced.
                            CreatedOn = Convert.ToDateTime(dr1["CreatedOn"].ToString());
                        }
                        if (dr1["LastChangedOn"].ToString().Length > 0)
                        {
                            LastChangedOn = Convert.ToDateTime(dr1["LastChangedOn"].ToString());
                        }
                    }
                    objConnection.Close();
                    dr1.Dispose();
                    return true;

                }
                catch
                {
                }
                return false;
            }
		}

		// Insert Charge Rates
		public bool InsertChargeoutRate()
		{
            using (SqlConnection objConnection = new SqlConnection(ConnStr))
            {
				try
                {
                    objConnection.Open();
                    string strSQLCommand = " ";
                    strSQLCommand = "insert into ChargeoutRates(RefID,RefType,ChargeRate1,ChargeRate2,ChargeRate3, ";
                    strSQLCommand += "ChargeRate4,ChargeRate5,ChargeRate6,ChargeRate7,ChargeRate8,ChargeRate9,CostRate1,CostRate2,CostRate3,CostRate4, ";
                    strSQLCommand += "CostRate5,CostRate6,CostRate7,CostRate8,CostRate9,Desc1,Desc2,Desc3,Desc4,Desc5,Desc6,Desc7,Desc8,Desc9, ";
                    strSQLCommand += "CreatedBy,CreatedOn,LastChangedBy,LastChangedOn) ";
                    strSQLCommand += "values ";
                    strSQLCommand += "(@RefID,@RefType,@ChargeRate1,@ChargeRate2,@ChargeRate3, ";
                    strSQLCommand += "@ChargeRate4,@ChargeRate5,@ChargeRate6,@ChargeRate7,@ChargeRate8,@ChargeRate9,@CostRate1,@CostRate2,@CostRate3,@CostRate4, ";
                    strSQLCommand += "@CostRate5,@CostRate6,@CostRate7,@CostRate8,@CostRate9,@Desc1,@Desc2,@Desc3,@Desc4,@Desc5,@Desc6,@Desc7,@Desc8,@Desc9, ";
                    strSQLCommand += "@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn) ";
                    SqlCommand objCmd = new SqlCommand(strSQLCommand, objConnection);
                    objCmd.Parameters.Clear();
                    AddIntParameter(objCmd, "@RefID", RefID);
                    AddCharParameter(objCmd, "@RefType", RefType);
                    AddFloatParameter(objCmd, "@ChargeRate1", ChargeRate1);
                    AddFloatParameter(objCmd, "@ChargeRate2", ChargeRate2);
                    AddFloatParameter(objCmd, "@ChargeRate3", ChargeRate3);
                    AddFloatParameter(objCmd, "@ChargeRate4", ChargeRate4);
                    AddFloatParameter(objCmd, "@ChargeRate5", ChargeRate5);
                    AddFloatParameter(objCmd, "@ChargeRate6", ChargeRate6);
                    AddFloatParameter(objCmd, "@ChargeRate7", ChargeRate7);
                    AddFloatParameter(objCmd, "@ChargeRate8", ChargeRate8);
                    AddFloatParameter(objCmd, "@ChargeRate9", ChargeRate9);
                    AddFloatParameter(objCmd, "@CostRate1", CostRate1);
                    AddFloatParameter(objCmd, "@CostRate2", CostRate2);
                    AddFloatParameter(objCmd, "@CostRate3", CostRate3);
                    AddFloatParameter(objCmd, "@CostRate4", CostRate4);
                    AddFloatParameter(objCmd, "@CostRate5", CostRate5);
                    AddFloatParameter(objCmd, "@CostRate6", CostRate6);
                    AddFloatParameter(objCmd, "@CostRate7", CostRate7);
                    AddFloatParameter(objCmd, "@CostRate8", CostRate8);
                    AddFloatParameter(objCmd, "@CostRate9", CostRate9);
                    AddCharParameter(objCmd, "@Desc1", Desc1);
                    AddCharParameter(objCmd, "@Desc2", Desc2);
                    AddCharParameter(objCmd, "@Desc3", Desc3);
                    AddCharParameter(objCmd, "@Desc4", Desc4);
                    AddCharParameter(objCmd, "@Desc5", Desc5);
                    AddCharParameter(objCmd, "@Desc6", Desc6);
                    AddCharParameter(objCmd, "@Desc7", Desc7);
                    AddCharParameter(objCmd, "@Desc8", Desc8);
                    AddCharParameter(objCmd, "@Desc9", Desc9);
                    AddIntParameter(objCmd, "@CreatedBy", CreatedBy);
                    AddDateParameter(objCmd, "@CreatedOn", CreatedOn);
                    AddIntParameter(objCmd, "@LastChangedBy", LastChangedBy);
                    AddDateParameter(objCmd, "@LastChangedOn", LastChangedOn);
                    objCmd.ExecuteNonQuery();
                    return true;
                }
                catch (SqlException)
                {
                }
                return false;
            }
		}
	}
}
