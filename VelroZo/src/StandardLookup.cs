/*
 * Reads and writes rows of simple lookup tables in SQL Server for WinForms and DevExpress screens.
 * Most methods report SQL errors through ErrorMsg and a false, -1 or null result instead of
 * throwing. Callers set the properties first (Connection, TableName, FieldName, Item, OldItem, ID,
 * UserID, CategoryType) and then call one method; each method joins table and column names into
 * its statement text and binds values as parameters. Write methods open the connection if it is
 * closed, run inside a transaction and close the connection on success; read methods first close
 * an open connection, then open it for their own command, and either fill a control, return a
 * value or hand back an open reader. All methods share the command, reader and SQL fields, and
 * several overwrite FieldName, Item or ID, so property values after a call can differ from those
 * set before it; a non-empty CategoryType switches most statements to also match or write a
 * GroupID column.
 */
using System;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
 {
   /// <summary>
   /// Holds no connection of its own: Connection starts null and must be given an SqlConnection
   /// before any query method runs, otherwise reading Connection.State throws a
   /// NullReferenceException that the methods catching only SqlException let propagate.
   /// </summary>
   public class StandardLookup
  {

    /// <summary>
    /// Shared by every read method; each resets it to null, assigns the reader from its own command
    /// and closes it, except the two FetchData overloads that return it, where the caller takes
    /// over closing it.
    /// </summary>
    private SqlDataReader sqlReader = null;
    /// <summary>
    /// Holds the text of the last statement built; each method overwrites it, and GetPartnerID
    /// overwrites it in the middle of FetchData(string, int), which does no harm there because the
    /// command already holds its own copy of the text.
    /// </summary>
    private string strSQL;
    private string strTableName;
    /// <summary>
    /// Backing field of FieldName, the column used for WHERE, ORDER BY and for reading values. The
    /// FetchData overloads and FillContactTypes may replace it with "Description", "GroupID" or
    /// "Name", and those values stay after the call.
    /// </summary>
    private string strFieldName;
    /// <summary>
    /// Backing field of Item: the description written by InsertData, the new text in UpdateData,
    /// the match value in DeleteData, GetID and GetJobID, and the filter value in the FetchData
    /// overloads, which copy CategoryType into it when CategoryType is set.
    /// </summary>
    private string strItem;
    /// <summary>
    /// Only UpdateData reads this; it selects the rows to rename and, for Country, the Address rows
    /// to rewrite.
    /// </summary>
    private string  strOldItem;
    /// <summary>
    /// Backing field of ID. GetID and GetJobID store a found ID here, and the two count methods
    /// copy their intID argument into it, so later calls to GetDescription, GetString, GetDouble or
    /// SetLock see that value.
    /// </summary>
    private int intID;
    private int intUserID;
    /// <summary>
    /// Backing field of CategoryType; many methods read its Length with no null check, so it must
    /// never be null.
    /// </summary>
    private string strCatType;
    /// <summary>
    /// Same object as the Connection property; some methods use this field and others the property,
    /// with no difference in effect.
    /// </summary>
    private SqlConnection sqlConn;
    /// <summary>
    /// Replaced by a new command in every method and disposed at the end; because it is a field and
    /// not a local, a nested call such as GetPartnerID replaces it.
    /// </summary>
    private SqlCommand sqlComm = null;
    /// <summary>
    /// Only the three write methods use it; their catch blocks roll it back when it still has a
    /// connection.
    /// </summary>
    private SqlTransaction sqlTran = null;
    /// <summary>
    /// Backing field of ErrorMsg; a successful call never clears it.
    /// </summary>
    private string strErrMsg;

    /// <summary>
    /// Default Constructor
    /// </summary>      
    public StandardLookup()
    {
      // Every string property starts as an empty string and not null, because the methods call
      // Length and Trim on FieldName, Item and CategoryType without null checks.
      TableName = "";
      FieldName = "";
      Item = "";
      OldItem = "";
      ID = 0;
      UserID = 0;
      CategoryType = "";
      // Stays null until the caller assigns a connection.
      Connection = null;
      sqlComm = null;
      strSQL = "";
      ErrorMsg = "";
    }

    /// <summary>
    /// Function to create sql parameters to the sql command
    /// </summary>
    /// <param name="objCmd"></param>
    /// <param name="strParameterName"></param>
    /// <param name="intValue"></param>
    private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
    {
      // Adds an Int parameter and then sets its value through the collection's name lookup, so the
      // name passed must match the placeholder in the command text, for example "@ID" in the
      // dependency checks.
      objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.Int));
      objCmd.Parameters[strParameterName].Value = intValue;
    }

    /// <summary>
    /// Function to create sql parameters to the sql command
    /// </summary>
    /// <param name="objCmd"></param>
    /// <param name="strParameterName"></param>
    /// <param name="strValue"></param>
    private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
    {
      // A null value is bound as an empty VarChar string rather than DBNull, so a condition such
      // as "Field = @CondFieldValue" then matches empty strings in the column.
      if (strValue == null)
      {
        objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.VarChar));
        objCmd.Parameters[strParameterName].Value = "";
      }
      else
      {
        strValue.Trim();
        objCmd.Parameters.Add(new SqlParameter(strParameterName, System.Data.SqlDbType.VarChar));
        // The conditional yields the string itself when non-empty and "" otherwise, so the bound
        // value is always a non-null string.
        objCmd.Parameters[strParameterName].Value = (strValue.Length > 0 ? strValue : "");
      }
    }

    /// <summary>
    /// Function to Validate Data
    /// </summary>      
    private bool ValidateData()
    {
      return true;
    }

    /// <summary>
    ///  Function to Insert New Data
    /// returns false or true
    /// </summary>
    public bool InsertData()
    {
      // Returns false before touching the connection when ValidateData rejects the data, leaving
      // ErrorMsg unchanged.
      if (!ValidateData())
      {
        return false;
      }
      // Only SqlException is caught; an unassigned Connection, or a connection in a state where
      // Open or BeginTransaction is invalid, raises an exception that escapes to the caller.
      try
      {
        //Set the Connection State      
        if (Connection.State == System.Data.ConnectionState.Closed)
        {
          Connection.Open();
        }

        //Initialize the transaction object
        sqlTran = Connection.BeginTransaction();
        // Kept in the field so the catch block can dispose it.
        sqlComm = new SqlCommand();
        //Connection for the Command Object
        sqlComm.Connection = Connection;

        //Transaction for the Command Object
        sqlComm.Transaction = sqlTran;
        // With TableName "Town" and CategoryType "", the statement becomes INSERT INTO Town
        // (Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) VALUES (...); with
        // CategoryType "North" a GroupID column is added and receives "North".
        if (CategoryType.Length == 0)
        {
            strSQL = "INSERT INTO " + strTableName + " (Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
            strSQL += "VALUES (@Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
        }
        else
        {
            strSQL = "INSERT INTO " + strTableName + " (Description, GroupID, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
            strSQL += "VALUES (@Description, @GroupID, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
        }

        sqlComm.CommandText = strSQL;

        // Add the Parameters to the Command Object      
        sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
        // The GroupID parameter is added under the same test as the column, so the parameter list
        // and the placeholders in the text stay in step.
        if (CategoryType.Length != 0)
        {
            sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
        }

        sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
        sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
        sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
        sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));

        sqlComm.Parameters["@Description"].Value = Item;
        if (CategoryType.Length != 0)
        {
            sqlComm.Parameters["@GroupID"].Value = CategoryType;
        }

        // On a new row the creating user and the last-changing user are both UserID.
        sqlComm.Parameters["@CreatedBy"].Value = UserID;
        // CreatedOn and LastChangedOn each read DateTime.Now separately, so the two stored times
        // can differ slightly; the time comes from the client machine's clock, not the server's.
        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
        sqlComm.Parameters["@LastChangedBy"].Value = UserID;
        sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

        // Execute the Query      
        sqlComm.ExecuteNonQuery();

        // Commit the transaction
        sqlTran.Commit();
        // On success the connection ends closed even if the caller passed it in open.
        Connection.Close();
        sqlComm.Dispose();
        return true;
      }
      catch (SqlException SQLex)
      {
        // Rollback the transaction
        ErrorMsg = SQLex.Message;
        // SqlTransaction.Connection becomes null once a transaction has been committed or rolled
        // back, so this test skips a rollback that would throw; the connection is left open on
        // this path, and the next read method closes it on entry.
        if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
        if (sqlComm != null) sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }
        /// <summary>
        /// Same insert as InsertData() with an added AddrID column; the CategoryType switch, audit
        /// columns, transaction and error handling follow the same rules.
        /// </summary>
        public bool InsertData(bool boolOffice)
        {
          if (!ValidateData())
          {
            return false;
          }
          try
          {
            //Set the Connection State      
            if (Connection.State == System.Data.ConnectionState.Closed)
            {
              Connection.Open();
            }
      
            //Initialize the transaction object
            sqlTran = Connection.BeginTransaction();
            sqlComm = new SqlCommand();
            //Connection for the Command Object
            sqlComm.Connection = Connection;
      
            //Transaction for the Command Object
            sqlComm.Transaction = sqlTran;
            // With CategoryType "" the text is INSERT INTO TableName (AddrID,Description,
            // CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) with six parameters; a non-empty
            // CategoryType adds GroupID as the third column.
            if (CategoryType.Length == 0)
            {
              strSQL = "INSERT INTO " + strTableName + " (AddrID,Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
              strSQL += "VALUES (@AddrID,@Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
            }
            else
            {
              strSQL = "INSERT INTO " + strTableName + " (AddrID,Description, GroupID, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
              strSQL += "VALUES (@AddrID,@Description, @GroupID, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
            }
      
            sqlComm.CommandText = strSQL;
      
            // Add the Parameters to the Command Object      
    
    
            sqlComm.Parameters.Add(new SqlParameter("@AddrID", System.Data.SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
    
            if (CategoryType.Length != 0)
            {
              sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
            }
      
            sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
            sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
    
            // Every row inserted through this overload gets AddrID 0.
            sqlComm.Parameters["@AddrID"].Value = 0;
            sqlComm.Parameters["@Description"].Value = Item;
      
            if (CategoryType.Length != 0)
            {
              sqlComm.Parameters["@GroupID"].Value = CategoryType;
            }
      
            sqlComm.Parameters["@CreatedBy"].Value = UserID;
            sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
            sqlComm.Parameters["@LastChangedBy"].Value = UserID;
            sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
      
            // Execute the Query      
            sqlComm.ExecuteNonQuery();
      
            // Commit the transaction
            sqlTran.Commit();
            Connection.Close();
            sqlComm.Dispose();
            return true;
          }
          catch (SqlException SQLex)
          {
            // Rollback the transaction
            ErrorMsg = SQLex.Message;
            if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
            if (sqlComm != null) sqlComm.Dispose();
            return false;
          }
          finally
          {
          }
        }

    /// <summary>
    ///  Function to Update Data
    /// return false or true
    /// </summary>
    public bool UpdateData()
    {
      // Same guard as in InsertData.
      if (!ValidateData())
      {
        return false;
      }
      try
      {
        //Set the Connection State      
        if (Connection.State == System.Data.ConnectionState.Closed)
        {
          Connection.Open();
        }

        //Initialize the transaction object
        sqlTran = sqlConn.BeginTransaction();
        // The transaction begins on the sqlConn field, which is the same object as Connection, so
        // the command and the transaction share one connection as SqlClient requires.
        sqlComm = new SqlCommand();
        //Connection for the Command Object
        sqlComm.Connection = Connection;
        //Transaction for the Command Object
        sqlComm.Transaction = sqlTran;

          // Rows are found by their old text, not by ID: with OldItem "Dublin" and Item "Dublin
          // City", every row of the table whose Description is "Dublin" (and, when CategoryType is
          // set, whose GroupID matches) is renamed and stamped with LastChangedBy and
          // LastChangedOn. Zero matching rows is not an error; the method still commits and
          // returns true.
          strSQL = "UPDATE " + strTableName + " SET Description = @NewDescription, ";
          strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
          if (CategoryType.Length == 0)
          {
              strSQL += "WHERE Description = @OldDescription";
          }
          else
          {
              strSQL += "WHERE Description = @OldDescription AND GroupID = @GroupID";
          }
      
       
        sqlComm.CommandText = strSQL;
        // Add the Parameters to the Command Object      
        sqlComm.Parameters.Add(new SqlParameter("@NewDescription", System.Data.SqlDbType.VarChar));
        sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
        sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
        sqlComm.Parameters.Add(new SqlParameter("@OldDescription", System.Data.SqlDbType.VarChar));

        // GroupID is bound only when the WHERE clause names it.
        if (CategoryType.Length != 0)
        {
          sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
        }

        sqlComm.Parameters["@NewDescription"].Value = Item;
        sqlComm.Parameters["@LastChangedBy"].Value = UserID;
        sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
        sqlComm.Parameters["@OldDescription"].Value = OldItem;
        if (CategoryType.Length != 0)
        {
          sqlComm.Parameters["@GroupID"].Value = CategoryType;
        }

        // Execute the Query      
        sqlComm.ExecuteNonQuery();
        // For the Country table, Address rows whose Country1 holds the old text are rewritten to
        // the new text as a second statement in the same transaction, so both tables commit or
        // roll back together. TableName is compared case-sensitively, so "country" skips this
        // step.
        if (strTableName == "Country")
        {
            // The first statement's parameters are removed so the same names can be added again
            // for the second statement.
            sqlComm.Parameters.Clear();
            strSQL = "Update Address Set Country1 = @NewDescription, ";
            strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
            strSQL += "WHERE Country1 = @OldDescription";
            sqlComm.CommandText = strSQL;

            // Add the Parameters to the Command Object      
            sqlComm.Parameters.Add(new SqlParameter("@NewDescription", System.Data.SqlDbType.VarChar));
            sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
            sqlComm.Parameters.Add(new SqlParameter("@OldDescription", System.Data.SqlDbType.VarChar));

            sqlComm.Parameters["@NewDescription"].Value = Item;
            sqlComm.Parameters["@LastChangedBy"].Value = UserID;
            // DateTime.Now is read again here, so Address rows may carry a slightly later time
            // than the lookup row.
            sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
            sqlComm.Parameters["@OldDescription"].Value = OldItem;

            sqlComm.ExecuteNonQuery();

        }
        // Commit the transaction
        sqlTran.Commit();
        Connection.Close();
        sqlComm.Dispose();
        return true;
      }
      catch (SqlException SQLex)
      {
        // Rollback the transaction
        ErrorMsg = SQLex.Message;
        if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
        if (sqlComm != null) sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to delete existing data
    ///  Returns false or true
    /// </summary>
    public bool DeleteData()
    {
      // Unlike the insert and update methods, this one does not call ValidateData. Rows are
      // matched by Description equal to Item, plus GroupID when CategoryType is set, so every row
      // sharing that text is removed; no dependency check is made here.
      try
      {
        //Set the Connection State      
        if (Connection.State == System.Data.ConnectionState.Closed)
        {
          Connection.Open();
        }

        //Initialize the transaction object
        sqlTran = sqlConn.BeginTransaction();
        sqlComm = new SqlCommand();
        //Connection for the Command Object
        sqlComm.Connection = Connection;
        //Transaction for the Command Object
        sqlComm.Transaction = sqlTran;

      
        // TableName "Town", Item "Old Town" and CategoryType "" give DELETE FROM Town WHERE
        // Description = @Description; deleting a description that does not exist still commits and
        // returns true.
        if (CategoryType.Length == 0)
        {
          strSQL = "DELETE FROM " + strTableName + " WHERE Description = @Description";
        }
        else
        {
          strSQL = "DELETE FROM " + strTableName + " WHERE Description = @Description AND GroupID = @GroupID";
        }
       
        sqlComm.CommandText = strSQL;
        // Add the Parameters to the Command Object      
        sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));

        if (CategoryType.Length != 0)
        {
          sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
        }

        sqlComm.Parameters["@Description"].Value = Item;
        if (CategoryType.Length != 0)
        {
          sqlComm.Parameters["@GroupID"].Value = CategoryType;
        }

        // Execute the Query      
        sqlComm.ExecuteNonQuery();

        // Commit the transaction
        sqlTran.Commit();
        Connection.Close();
        sqlComm.Dispose();
        return true;
      }
      catch (SqlException SQLex)
      {
        // Rollback the transaction
        ErrorMsg = SQLex.Message;
        if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
        if (sqlComm != null) sqlComm.Dispose();
        return false;
      }
      finally
      {
      }

    }

    /// <summary>
    ///  Function to fetch data and fill list box
    ///  returns false or true
    /// </summary>
    /// <param name="lbx_General"></param>
    public bool FetchData(ListBox lbx_General)
    {

      sqlReader = null;

      try
      {
        // An open connection is closed because the command opens it explicitly later, and
        // SqlConnection.Open throws InvalidOperationException on a connection that is already
        // open. The same step starts every read method below.
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        // A non-empty CategoryType replaces FieldName with "GroupID" and Item with the category,
        // so the list is filtered by group; both properties keep these values after the call.
        if (CategoryType.Length != 0)
        {
          strFieldName = "GroupID";
          strItem = CategoryType;
        }
        // Banker, Solicitor, TaxOffice and VATOffice rows carry a NameID, so their display text is
        // taken from the Name table through that link, sorted by name and never filtered by Item.
        if (strTableName == "Banker" || strTableName == "Solicitor" || strTableName == "TaxOffice" || strTableName ==  "VATOffice")
        {
            strFieldName = "Name";
            strSQL = "SELECT Name FROM " + strTableName + ",Name";
            strSQL = strSQL + " WHERE " + strTableName + ".NameID = Name.ID";
            strSQL += " Order By Name";

        }
        else
        {
            // TableName "Town", FieldName "County" and Item "Kerry" give SELECT * FROM Town WHERE
            // County = @Value Order By County; with Item "" the WHERE part is left out and all
            // rows come back sorted; with FieldName "" neither WHERE nor ORDER BY is added.
            strSQL = "SELECT * FROM " + strTableName;
            if (strFieldName.Trim().Length > 0)
            {
                if (strItem.Trim().Length > 0)
                {
                    strSQL = strSQL + " WHERE " + strFieldName + " = @Value";
                }
                strSQL = strSQL + " Order By " + strFieldName;
            }
            // The column shown for these tables is then always Description, and FieldName holds
            // "Description" after the call whatever it was before.
            strFieldName = "Description";
        }

        // Built on the sqlConn field, which is the Connection object.
        sqlComm = new SqlCommand(strSQL, sqlConn);

        if (strTableName != "Banker" && strTableName != "Solicitor" && strTableName != "TaxOffice" && strTableName != "VATOffice")
        {
            // Because FieldName was just set to "Description", this test turns on Item being
            // non-blank alone.
            if (strFieldName.Trim().Length > 0 && strItem.Trim().Length > 0)
            {
                sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Value"].Value = strItem;
            }
        }

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
       
        if (sqlReader != null)
        {
          // The list is emptied first, so it shows only this query's rows; blank values are added
          // too, unlike FetchData(ComboBox).
          lbx_General.Items.Clear();
          while (sqlReader.Read())
          {
            lbx_General.Items.Add(sqlReader[strFieldName].ToString());
          }
          // Close the reader
          sqlReader.Close();
          // The reader is closed but the connection stays open on this path; the next method
          // closes it on entry.
          sqlComm.Dispose();
          return true;
        }
     
        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

        /// <summary>
    ///  Fill dev Combo
    /// </summary>
    /// <param name="cmb_General"></param>

    public bool FetchData(ComboBox cmb_General)
    {

        sqlReader = null;
        // An empty FieldName defaults to "Description" before the query is built, and the default
        // remains in FieldName afterwards.
        if (strFieldName == "") strFieldName = "Description";
 
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        // As in the list-box overload, CategoryType turns the filter into GroupID = CategoryType.
        if (CategoryType.Length != 0)
        {
          strFieldName = "GroupID";
          strItem = CategoryType;
        }

        strSQL = "SELECT * FROM " + strTableName;
        if (strFieldName.Trim().Length > 0)
        {
            if (strItem.Trim().Length > 0)
            {
                strSQL = strSQL + " WHERE " + strFieldName + " = @Value";
            }
            strSQL = strSQL + " Order By " + strFieldName;
        }
        // Only when CategoryType switched the filter to GroupID is the display column set back to
        // Description; otherwise the values shown come from the same column the rows were filtered
        // and sorted on.
        if (CategoryType.Length != 0) strFieldName = "Description";

        sqlComm = new SqlCommand(strSQL, Connection);

        if (strFieldName.Trim().Length > 0 && strItem.Trim().Length > 0)
        {
            sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
            // Item and strItem are the same field, so this binds the CategoryType value when one
            // was copied in above.
            sqlComm.Parameters["@Value"].Value = Item;
        }

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
            // Items are appended to whatever the combo already holds, since it is not cleared
            // here; rows whose value is blank after trimming are skipped.
            while (sqlReader.Read())
            {
                if (strFieldName != "" && sqlReader[strFieldName].ToString().Trim().Length > 0)
                    cmb_General.Items.Add(sqlReader[strFieldName].ToString());
            }
            // A current text not among the items is blanked; a combo showing "Cork" with items
            // "Kerry" and "Limerick" ends with "".
            if (cmb_General.Items.IndexOf(cmb_General.Text) < 0) cmb_General.Text = "";
          // Close the reader
          sqlReader.Close();
          sqlComm.Dispose();
          return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

        /// <summary>
    /// Fetch Data for Partner's Staff Grid Combo
    /// </summary>
    /// <param name="strStaffType"></param>
    /// <returns></returns>
    public SqlDataReader FetchData(string strStaffType)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        // Returns every row of TableName, or only rows whose StaffType equals strStaffType when
        // that argument is non-blank.
        strSQL = "SELECT * FROM " + strTableName;
        if (strStaffType.Trim().Length > 0)
          strSQL += " WHERE StaffType  = @StaffType";

        sqlComm = new SqlCommand(strSQL, Connection);

        if (strStaffType.Trim().Length > 0)
        {
          sqlComm.Parameters.Add(new SqlParameter("@StaffType", System.Data.SqlDbType.VarChar));
          sqlComm.Parameters["@StaffType"].Value = strStaffType;
        }


        // Execute the Query      
        sqlComm.Connection.Open();
        // The reader is returned open with its connection open under it; the caller reads and
        // closes it, and null comes back instead on SqlException.
        sqlReader = sqlComm.ExecuteReader();
        sqlComm.Dispose();
        return sqlReader;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return null;
      }
      finally
      {
      }
    }
    
    /// <summary>
    ///  Function to fetch data into main grid control reader depending on the criteria
    /// </summary>
    /// <param name="strSelectionCriteria"></param>
    /// <param name="intPartnerId"></param>
    /// <returns></returns>
    public SqlDataReader FetchData(string strSelectionCriteria, int intPartnerId)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        // Three query shapes come out: "Partner" gives partners, "Manager" gives managers, and any
        // other criteria string gives every row of TableName with no filter and no ORDER BY.
        strSQL = "SELECT * FROM " + strTableName;
        if (strSelectionCriteria == "Partner")
        {
          strSQL += " Where StaffType = @StaffType ";
          // With a positive intPartnerId the list narrows to one row; in this branch the argument
          // is a manager's ID, and the partner ID is looked up from it below.
          if (intPartnerId > 0)
          {
            strSQL += " AND ID = @ID ";
          }
          //If a manager is highlighted, only that manager's partner should be default on subsequent new record.
          strSQL += " ORDER BY Code,Name";
        }
        else
          if (strSelectionCriteria == "Manager")
          {
            strSQL += " Where StaffType = @StaffType ";
            if (intPartnerId > 0)
            {

              // For managers the argument is used directly as the PartnerId to match.
              strSQL += " and PartnerId=@PartnerId ";
            }
            strSQL += " ORDER BY Code,Name";
          }

        sqlComm = new SqlCommand(strSQL, Connection);

        if (strSelectionCriteria == "Partner")
        {
          sqlComm.Parameters.Add(new SqlParameter("@StaffType", System.Data.SqlDbType.VarChar));
          sqlComm.Parameters["@StaffType"].Value = "Partner";
          if (intPartnerId > 0)
          {
            sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            // GetPartnerID builds, runs and disposes its own command in the shared sqlComm field,
            // so the partner command is held in a local and put back afterwards; GetPartnerID also
            // leaves the connection closed, so the Open call below does not fail.
            SqlCommand sqlListComm = sqlComm;
            int intManagerPartnerId = GetPartnerID(intPartnerId);
            sqlComm = sqlListComm;
            // Manager 12 whose Staff row has PartnerId 5 gives @ID = 5, and the reader returns
            // partner 5 only; when no such manager exists or its PartnerId is not positive, @ID is
            // 0, and after a SqlException inside the lookup it is -1.
            sqlComm.Parameters["@ID"].Value = intManagerPartnerId;
          }
        }
        else
          if (strSelectionCriteria == "Manager")
          {
            sqlComm.Parameters.Add(new SqlParameter("@StaffType", System.Data.SqlDbType.VarChar));
            sqlComm.Parameters["@StaffType"].Value = "Manager";
            if (intPartnerId > 0)
            {
              sqlComm.Parameters.Add(new SqlParameter("@PartnerId", System.Data.SqlDbType.Int));
              sqlComm.Parameters["@PartnerId"].Value = intPartnerId;
            }
          }

        // Execute the Query      
        sqlComm.Connection.Open();
        // As with FetchData(string), the reader is returned open and the caller must close it.
        sqlReader = sqlComm.ExecuteReader();
        sqlComm.Dispose();
        return sqlReader;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return null;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to fetch data and fill checked list box
    /// </summary>
    /// <param name="chkListBox_General"></param>
    public bool FetchData(DevExpress.XtraEditors.CheckedListBoxControl chkListBox_General)
    {

      sqlReader = null;
      // Same defaulting of FieldName to Description as in the combo overload.
      if (strFieldName == "") strFieldName = "Description";
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        if (CategoryType.Length != 0)
        {
          strFieldName = "GroupID";
          strItem = CategoryType;
        }
        //Client fetches data separately because only certain types of Client are GPPP Clients - only need once
        if (strTableName == "Client")
        {
            // This branch ignores Item and returns each ClientType once, ordered by the current
            // FieldName; the values added below are also read from the FieldName column.
            strSQL = "SELECT Distinct ClientType FROM " + strTableName;
            strSQL = strSQL + " Order By " + strFieldName;
        }
        else
        {
            strSQL = "SELECT * FROM " + strTableName;
            if (strFieldName.Trim().Length > 0)
            {
                if (strItem.Trim().Length > 0)
                {
                    strSQL = strSQL + " WHERE " + strFieldName + " = @Value";
                }
                strSQL = strSQL + " Order By " + strFieldName;
            }
        }
        // As in the combo overload, the display column goes back to Description only when
        // CategoryType was set.
        if (CategoryType.Length != 0) strFieldName = "Description";
        sqlComm = new SqlCommand(strSQL, Connection);

        if (strTableName != "Client")
        {
            if (strFieldName.Trim().Length > 0 && strItem.Trim().Length > 0)
            {
                sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@Value"].Value = strItem;
            }
        }
        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
            // Items are appended without clearing, and blank values are skipped.
            while (sqlReader.Read())
            {
                if (strFieldName != "" && sqlReader[strFieldName].ToString().Trim().Length > 0)
                    chkListBox_General.Items.Add (sqlReader[strFieldName].ToString());
            }
            // Blanks the control's text when it matches no item, as in the combo overload.
            if (chkListBox_General.Items.IndexOf(chkListBox_General.Text) < 0) chkListBox_General.Text = "";
            // Close the reader
            sqlReader.Close();
            sqlComm.Dispose();
            return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }


    /// <summary>
    ///  Function to fetch contact types and fill combo box depending on the entity type
    /// </summary>
    /// <param name="cmb_General"></param>
    public bool FillContactTypes(ComboBoxEdit cmb_General, string strType, string strEntityType, string strUserDefinedEntityType)
    {

      sqlReader = null;
      // FieldName defaults to Description when empty and keeps that value afterwards.
      if (strFieldName == "") strFieldName = "Description";
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // The query itself filters only by FieldName and Item, like FetchData(ComboBox) without
        // the CategoryType step; all entity-type filtering happens row by row below.
        strSQL = "SELECT * FROM " + strTableName;
        if (strFieldName.Trim().Length > 0)
        {
          if (strItem.Trim().Length > 0)
          {
            strSQL = strSQL + " WHERE " + strFieldName + " = @Value";
          }
          strSQL = strSQL + " Order By " + strFieldName;
        }

        sqlComm = new SqlCommand(strSQL, Connection);

          if (strFieldName.Trim().Length > 0 && strItem.Trim().Length > 0)
          {
            sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
            sqlComm.Parameters["@Value"].Value = Item;
          }

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
            string strContactTypes="";
            while (sqlReader.Read())
            {
                strContactTypes = sqlReader[strFieldName].ToString().Trim();
                // A blank value or "Registered Office" is never added, whatever strType says; when
                // strType is not "Client", every other value is added unchanged.
                if (strFieldName != "" && strContactTypes.Length > 0 && strContactTypes != "Registered Office")
                    if (strType == "Client")
                    {
                        // Entity types are compared after ToUpper, so "Partnership" and
                        // "PARTNERSHIP" choose the same branch, while most contact-type tests
                        // below are case-sensitive exact or prefix matches.
                        if (strEntityType.ToUpper() == "COMPANY LIMITED BY SHARES" || strEntityType.ToUpper() == "COMPANY LIMITED BY GUARANTEE")
                        {
                            // For companies, a "Credit Union" user-defined type keeps CUnion types
                            // and drops MUDAgent, and any other company keeps MUDAgent and drops
                            // CUnion types; both drop Partner, Trustee and the School, Club and
                            // Charity types.
                            if (strUserDefinedEntityType == "Credit Union")
                            {
                                if (strContactTypes != "Partner" && strContactTypes != "Trustee" && strContactTypes != "MUDAgent" && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                {
                                    cmb_General.Properties.Items.Add(strContactTypes);
                                }
                            }
                            else
                            {
                                if (strContactTypes != "Partner" && strContactTypes != "Trustee" && !strContactTypes.StartsWith("CUnion") && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                {
                                    cmb_General.Properties.Items.Add(strContactTypes);
                                }
                            }
                        }
                        else
                            if (strEntityType.ToUpper() == "PARTNERSHIP" || strEntityType.ToUpper() == "LIMITED LIABILITY PARTNERSHIP")
                            {
                                // For a "Partnership" client the rows "Partner", "Director" and
                                // "CUnion Officer" give just "Partner", because Director and any
                                // type starting with CUnion are excluded.
                                if (strContactTypes != "Director" && strContactTypes != "Shareholder" && strContactTypes != "Trustee" && strContactTypes != "Company Secretary" && strContactTypes != "Registered Office" && strContactTypes != "MUDAgent" && !strContactTypes.StartsWith("CUnion") && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                {
                                    cmb_General.Properties.Items.Add(strContactTypes);
                                }
                            }
                            else
                                if (strEntityType.ToUpper() == "SOLE TRADER" || strEntityType.ToUpper() == "INDIVIDUAL")
                                {
                                    // Sole traders and individuals lose every company, partnership
                                    // and trust role listed, plus MUDAgent and the CUnion, School,
                                    // Club and Charity types.
                                    if (strContactTypes != "Director" && strContactTypes != "Shareholder" && strContactTypes != "Partner" && strContactTypes != "Company Secretary" && strContactTypes != "Registered Office" && strContactTypes != "Trustee" && strContactTypes != "MUDAgent" && !strContactTypes.StartsWith("CUnion") && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }
                                else if (strEntityType.ToUpper() == "TRUST")
                                {
                                    // Trusts use the same exclusions as sole traders except that
                                    // Trustee is kept.
                                    if (strContactTypes != "Director" && strContactTypes != "Shareholder" && strContactTypes != "Partner" && strContactTypes != "Company Secretary" && strContactTypes != "Registered Office" && strContactTypes != "MUDAgent" && !strContactTypes.StartsWith("CUnion") && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }
                                else if (strEntityType.ToUpper() == "SCHOOL")
                                {
                                    // School, Club and Charity clients get only the types that
                                    // start with their own word, matched case-insensitively;
                                    // charities also get "Company Secretary".
                                    if (strContactTypes.ToUpper().StartsWith("SCHOOL"))
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }
                                else if (strEntityType.ToUpper() == "CLUB")
                                {
                                    if (strContactTypes.ToUpper().StartsWith("CLUB"))
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }
                                else if (strEntityType.ToUpper() == "CHARITY")
                                {
                                    if (strContactTypes.ToUpper().StartsWith("CHARITY") || strContactTypes.ToUpper() == "COMPANY SECRETARY")
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }
                                else
                                {
                                    // Any other entity type, including an empty one, keeps
                                    // Director, Partner, Shareholder, Company Secretary and CUnion
                                    // types but drops Trustee, MUDAgent and the School, Club and
                                    // Charity types.
                                    if (strContactTypes != "Trustee" && strContactTypes != "Registered Office" && strContactTypes != "MUDAgent" && !strContactTypes.StartsWith("School") && !strContactTypes.StartsWith("Club") && !strContactTypes.StartsWith("Charity"))
                                    {
                                        cmb_General.Properties.Items.Add(strContactTypes);
                                    }
                                }


                    }
                    else
                    {
                        // Non-client callers get every non-blank type except Registered Office.
                        cmb_General.Properties.Items.Add(strContactTypes);
                    }
            }
            // Same text reset as in the other combo fills, checked against the DevExpress item
            // collection.
            if (cmb_General.Properties.Items.IndexOf(cmb_General.Text) < 0) cmb_General.Text = "";
            // Close the reader
            sqlReader.Close();
            sqlComm.Dispose();
            return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to fetch data and fill combo box
    /// </summary>
    /// <param name="objCombo"></param>
    public bool FetchSelectedData(System.Windows.Forms.ComboBox objCombo, string strQry)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }


        // Runs the caller's full SQL text unchanged apart from trimming, with no parameters, so
        // any filter has to be written into strQry itself.
        strSQL = strQry.Trim();
        sqlComm = new SqlCommand(strSQL, Connection);

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
            // Cleared first, then filled from the first column of each row; rows whose first
            // column is blank are skipped.
            objCombo.Items.Clear();
            while (sqlReader.Read())
            {
                if (sqlReader[0].ToString().Trim().Length > 0)
                {
                    // The raw column value is added, not its string, so items keep the database
                    // type, for example an int for an integer column, and the combo shows each
                    // through ToString.
                    objCombo.Items.Add(sqlReader[0]);
                }
            }
            // Close the reader
            sqlReader.Close();
        }

        // Returns true whenever no SqlException occurred, even when no rows came back.
        Connection.Close();
        sqlComm.Dispose();
        return true;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    /// Function to Get count of particular item or ID
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strFieldName"></param>
    /// <param name="strFieldValue"></param>
    /// <param name="intID"></param>
    /// <returns></returns>
    public int FetchSelectedData(string strTable, string strFieldName, string strFieldValue, int intID)
    {
      sqlReader = null;
      // The intID argument is copied into the ID property and stays there after the call.
      ID = intID;
      int intCount = 0;
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        // The strFieldName parameter hides the field of the same name, so this method never
        // changes FieldName; COUNT of a column counts only its non-null values.
        strSQL = "SELECT COUNT(" + strFieldName;
        strSQL = strSQL + ") AS CNT FROM " + strTable;
        // ("Town", "Description", "Tralee", 7) gives SELECT COUNT(Description) AS CNT FROM Town
        // WHERE Description=@Value AND ID!=@ID, counting rows other than 7 that hold "Tralee";
        // with intID 0 the ID test is dropped and every row with that text counts.
        if (strFieldValue.Trim() != "")
        {
          strSQL = strSQL + " WHERE " + strFieldName;
          strSQL += "=@Value";
          if (ID > 0)
          {
            strSQL += " AND ID";
            strSQL += "!=@ID";
          }
        }
        else
        {
          // With a blank value the count covers the column's non-null values in all rows, or in
          // all rows except ID when ID is positive.
          if (ID > 0)
          {
            strSQL += " WHERE ID";
            strSQL += "!=@ID";
          }
        }


        sqlComm = new SqlCommand(strSQL, Connection);
        if (strFieldValue.Trim() != "")
        {
          sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
          sqlComm.Parameters["@Value"].Value = strFieldValue;
          if (ID > 0)
          {
            sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = ID;
          }
        }
        else
        {
          if (ID > 0)
          {
            sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = ID;
          }
        }

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
        {
          // COUNT without grouping always returns one row, so intCount becomes that count; 0 is
          // also returned on SqlException, which the caller cannot tell apart from no match.
          if (sqlReader.Read())
            intCount = Convert.ToInt32(sqlReader["CNT"].ToString());

          // Close the reader
          sqlReader.Close();
        }

        sqlComm.Dispose();
        Connection.Close();
        return intCount;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return intCount;
      }
      finally
      {
      }

    }


    /// <summary>
    /// QS321 function to Get count of particular item or ID
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strFieldName"></param>
    /// <param name="intFieldValue"></param>
    /// <param name="intID"></param>
    /// <returns></returns>
    public int GetRecCount(string strTable, string strFieldName, int intFieldValue, int intID)
    {
        sqlReader = null;
        ID = intID;
        int intCount = 0;
        try
        {
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                Connection.Close();
            }
            // Same query shape as the string version, with the same parameter hiding FieldName,
            // but the WHERE clause depends on the column name being non-blank, not the value, and
            // the value is bound as Int. ("Job", "ClientID", 42, 0) gives SELECT COUNT(ClientID)
            // AS CNT FROM Job WHERE ClientID=@Value with @Value 42.
            strSQL = "SELECT COUNT(" + strFieldName;
            strSQL = strSQL + ") AS CNT FROM " + strTable;
            if (strFieldName.Trim() != "")
            {
                strSQL = strSQL + " WHERE " + strFieldName;
                strSQL += "=@Value";
                if (ID > 0)
                {
                    strSQL += " AND ID";
                    strSQL += "!=@ID";
                }
            }
            else
            {
                if (ID > 0)
                {
                    strSQL += " WHERE ID";
                    strSQL += "!=@ID";
                }
            }


            sqlComm = new SqlCommand(strSQL, Connection);

            sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.Int));
            sqlComm.Parameters["@Value"].Value = intFieldValue;
            if (ID > 0)
            {
                sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = ID;
            }


            // Execute the Query      
            sqlComm.Connection.Open();
            sqlReader = sqlComm.ExecuteReader();
            if (sqlReader != null)
            {
                if (sqlReader.Read())
                    intCount = Convert.ToInt32(sqlReader["CNT"].ToString());

                // Close the reader
                sqlReader.Close();
            }

            sqlComm.Dispose();
            Connection.Close();
            // Returns 0 both when nothing matches and on SqlException.
            return intCount;
        }
        catch (SqlException SQLex)
        {
            ErrorMsg = SQLex.Message;
            sqlComm.Dispose();
            return intCount;
        }
        finally
        {
        }

    }

    /// <summary>
    /// Looks up the PartnerId of the Staff row with the given ID and StaffType "Manager". Returns
    /// that value when positive, 0 when no manager row exists or its PartnerId is not positive, and
    /// -1 on SqlException; it uses the shared command field and closes the connection before
    /// returning.
    /// </summary>
    private int GetPartnerID(int ManagerId)
    {
      int intPartnerId=0;
      sqlReader = null;
      try
      {
         if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        strSQL = "SELECT PartnerId FROM Staff WHERE StaffType = @StaffType AND ID = @ID";

        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@StaffType", System.Data.SqlDbType.VarChar));
        sqlComm.Parameters["@StaffType"].Value = "Manager";

        sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@ID"].Value = ManagerId;
        
        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
        {
          if (sqlReader.Read())
            if (Convert.ToInt64(sqlReader["PartnerId"].ToString()) > 0)
              intPartnerId = Convert.ToInt32(sqlReader["PartnerId"].ToString());

          // Close the reader
          sqlReader.Close();
        }

        Connection.Close();
        sqlComm.Dispose();
        return intPartnerId;
      }
      catch (SqlException SQLex)
      {
        sqlComm.Dispose();
        // Unlike most methods, ErrorMsg receives the whole exception text including the stack
        // trace, not only the message.
        ErrorMsg = SQLex.ToString();
        return -1;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to get the id corresponding to a item 
    /// </summary>
    public int GetID()
    {
      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Matches FieldName against Item in TableName; for example FieldName "Description" and
        // Item "Kerry" in table "County" find Kerry's ID.
        strSQL = "SELECT ID FROM " + TableName + " WHERE " + FieldName + " = @Description";
        
        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
        sqlComm.Parameters["@Description"].Value = Item;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
          if (sqlReader.Read())
          {
              // On a match the ID property is set and returned; with no match ID is not touched,
              // so the return is whatever ID held before, not 0. Only the first matching row is
              // read.
              ID = Convert.ToInt32(sqlReader["ID"].ToString());
          }

        // Close the reader
        sqlReader.Close();

        Connection.Close();
        sqlComm.Dispose();
        return ID;
      }
      catch (SqlException SQLex)
      {
        // This handler also closes the connection, and -1 marks the failure.
        Connection.Close();
        sqlComm.Dispose();
        ErrorMsg = SQLex.Message;
        return -1;
      }
      finally
      {
      }
    }

        /// <summary>
    /// Function to get the job id corresponding to a desc and clientid
    /// </summary>
    public int GetJobID(int intClientID)
    {
        sqlReader = null;

        try
        {
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                Connection.Close();
            }

            // The table is always JOB; FieldName names the column matched against Item, and
            // CLIENTID narrows the match to one client's jobs.
            strSQL = "SELECT ID FROM JOB WHERE " + FieldName + " = @Description AND CLIENTID=@CLIENTID";

            sqlComm = new SqlCommand(strSQL, Connection);

            sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
            sqlComm.Parameters["@CLIENTID"].Value = intClientID;
            sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
            sqlComm.Parameters["@Description"].Value = Item;

            // Execute the Query      
            sqlComm.Connection.Open();
            sqlReader = sqlComm.ExecuteReader();
            if (sqlReader != null)
            {
                if (sqlReader.Read())
                {
                    // As in GetID, a missing row leaves ID and the return value at their previous
                    // value; -1 comes back on SqlException.
                    ID = Convert.ToInt32(sqlReader["ID"].ToString());
                }

                // Close the reader
                sqlReader.Close();
            }
            Connection.Close();
            sqlComm.Dispose();
            return ID;
        }
        catch (SqlException SQLex)
        {
            sqlComm.Dispose();
            ErrorMsg = SQLex.Message;
            return -1;
        }
        finally
        {
        }
    }

    /// <summary>
    ///  Function to get the description corresponding to an id (generic) 
    /// </summary>
    public string GetDescription()
    {
      // Starts as a single space, which is what comes back when no row has the given ID; null
      // signals a SqlException.
      string strField = " ";
      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Always reads the Description column whatever FieldName says, matched on the ID property.
        strSQL = "SELECT Description FROM " + TableName + " WHERE ID = @ID";
        
        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@ID"].Value = ID;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
          if (sqlReader.Read())
          {
            strField = sqlReader["Description"].ToString();
          }

        // Close the reader
        sqlReader.Close();

        Connection.Close();
        sqlComm.Dispose();
        return strField;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return null;
      }
      finally
      {
      }
    }


    /// <summary>
    ///  Function to get the string corresponding to an id 
    /// </summary>
    public string GetString()
    {
      string strField = " ";
      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }


          // Client and Supplier rows keep the name in the Name table, so FieldName "Name" is read
          // through the NameID link; any other table or column is read directly. TableName
          // "Supplier" with ID 9 gives SELECT N.Name FROM Supplier S, Name N WHERE S.ID = @ID AND
          // S.NameID = N.ID.
          if ((TableName == "Client" || TableName == "Supplier") && FieldName == "Name")
          {
              strSQL = "SELECT N." + FieldName + " FROM " + TableName + " S, Name N WHERE S.ID = @ID AND S.NameID = N.ID";
          }
          else
          {
              strSQL = "SELECT " + FieldName + " FROM " + TableName + " WHERE ID = @ID";
          }

          sqlComm = new SqlCommand(strSQL, sqlConn);

        sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@ID"].Value = ID;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
          if (sqlReader.Read())
          {
            // The column is read by FieldName's value; a missing row leaves the single-space
            // default, and a SqlException gives null.
            strField = sqlReader[strFieldName].ToString();
          }

        // Close the reader
        sqlReader.Close();

        Connection.Close();
        sqlComm.Dispose();
        return strField;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return null;
      }
      finally
      {
      }
    }


    /// <summary>
    ///  Function to get the double corresponding to an id 
    /// </summary>
    public double GetDouble()
    {
      double dblField = 0;
      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        strSQL = "SELECT " + FieldName + " FROM " + TableName + " WHERE ID = @ID";
        
        sqlComm = new SqlCommand(strSQL, sqlConn);

        sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@ID"].Value = ID;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
          if (sqlReader.Read())
          {
            // A null or blank column gives 0 and a SqlException gives -1; Double.Parse reads the
            // text in the current culture, and text it cannot parse raises a FormatException,
            // which is not caught here.
            if (sqlReader[strFieldName].ToString().Trim().Length > 0)
              dblField = Double.Parse(sqlReader[strFieldName].ToString());
          }

        // Close the reader
        sqlReader.Close();

        Connection.Close();
        sqlComm.Dispose();
        return dblField;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return -1;
      }
      finally
      {
      }
    }


    /// <summary>
    /// Function to get the number of rows in a table
    /// </summary>
    /// <returns></returns>
    public long RecordCount()
    {
      long intRow = 0;
      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Counts every row of TableName; -1 comes back on SqlException, so callers must treat 0
        // and -1 differently.
        strSQL = "SELECT COUNT(*) AS Kount FROM " + TableName;
        
        sqlComm = new SqlCommand(strSQL, Connection);

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
          if (sqlReader.Read())
          {
              intRow = Convert.ToInt64(sqlReader["Kount"].ToString());
          }

        // Close the reader
        sqlReader.Close();

        Connection.Close();
        sqlComm.Dispose();
        return intRow;
      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return -1;
      }
      finally
      {
      }
    }


    /// <summary>
    ///  Function to fetch data and fill combo box based on condition
    /// </summary>
    /// <param name="cmb_General"></param>
    /// <param name="strCondFieldName"></param>
    /// <param name="intCondFieldValue"></param>
    public bool FillSelectedData(System.Windows.Forms.ComboBox cmb_General, string strCondFieldName, int intCondFieldValue)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Selects only the FieldName column of TableName where an integer column equals
        // intCondFieldValue: FieldName "Description", TableName "Town" and ("CountyID", 3) give
        // SELECT Description FROM Town WHERE CountyID = @Value Order By Description.
        strSQL = "SELECT " + strFieldName + " FROM " + strTableName + " WHERE " + strCondFieldName + " = @Value ";
        strSQL = strSQL + " Order By " + strFieldName;

        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@Value"].Value = intCondFieldValue;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
          while (sqlReader.Read())
          {
            // Items are appended, not replaced, and blank values are skipped.
            if (sqlReader[strFieldName].ToString().Trim().Length > 0) cmb_General.Items.Add(sqlReader[strFieldName].ToString());
          }
          if (cmb_General.Items.IndexOf(cmb_General.Text) < 0)
          {
            cmb_General.Text = "";
          }
          // Close the reader
          sqlReader.Close();
          sqlComm.Dispose();
          return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to fetch data and fill combo box based on condition
    /// </summary>
    /// <param name="cmb_General"></param>
    /// <param name="strCondFieldName"></param>
    /// <param name="strCondFieldValue"></param>
    public bool FillSelectedData(System.Windows.Forms.ComboBox cmb_General, string strCondFieldName, string strCondFieldValue)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Same as the integer overload except that the condition value is bound as VarChar.
        strSQL = "SELECT " + strFieldName + " FROM " + strTableName + " WHERE " + strCondFieldName + " = @Value ";
        strSQL = strSQL + " Order By " + strFieldName;

        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.VarChar));
        sqlComm.Parameters["@Value"].Value = strCondFieldValue;
        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
          while (sqlReader.Read())
          {
            // Unlike the integer overload, every row is added, blank values included.
            cmb_General.Items.Add(sqlReader[strFieldName].ToString());
          }
          if (cmb_General.Items.IndexOf(cmb_General.Text) < 0)
          {
            cmb_General.Text = "";
          }
          // Close the reader
          sqlReader.Close();
          sqlComm.Dispose();
          return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to fetch data and fill list box based on condition
    /// </summary>
    /// <param name="lbx_General"></param>
    /// <param name="strCondFieldName"></param>
    /// <param name="intCondFieldValue"></param>
    public bool FillSelectedData(ListBox lbx_General, string strCondFieldName, int intCondFieldValue)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        strSQL = "SELECT " + strFieldName + " FROM " + strTableName + " WHERE " + strCondFieldName + " = @Value ";
        strSQL = strSQL + " Order By " + strFieldName;

        sqlComm = new SqlCommand(strSQL, Connection);

        sqlComm.Parameters.Add(new SqlParameter("@Value", System.Data.SqlDbType.Int));
        sqlComm.Parameters["@Value"].Value = intCondFieldValue;

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
          while (sqlReader.Read())
          {
            // The list-box form of the integer overload: the list is not cleared first, and blank
            // values are skipped.
            if (sqlReader[strFieldName].ToString().Trim().Length > 0) lbx_General.Items.Add(sqlReader[strFieldName].ToString());
          }
          // Close the reader
          sqlReader.Close();
          sqlComm.Dispose();
          return true;
        }

        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
        ErrorMsg = SQLex.Message;
        sqlComm.Dispose();
        return false;
      }
      finally
      {
      }
    }

    /// <summary>
    ///  Function to fetch data and fill Cmb Combo box
    /// </summary>
    /// <param name="cmb_General"></param>
    /// <param name="strRateFieldName"></param>
    public bool FillRateData(ComboBoxEdit cmb_General, string strRateFieldName)
    {

      sqlReader = null;

      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }

        // Every row of TableName, ordered by FieldName, becomes one item built from two columns.
        strSQL = "SELECT * FROM " + strTableName;
        strSQL = strSQL + " Order By " + FieldName;

        sqlComm = new SqlCommand(strSQL, Connection);

        // Execute the Query      
        sqlComm.Connection.Open();
        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader != null)
        {
          while (sqlReader.Read())
          {
            string strRateName = sqlReader[FieldName].ToString().Trim();
            string strRate = sqlReader[strRateFieldName].ToString();

            if (strRate.Length > 0)
            {
              // FieldName "Description", rate column "Rate" and a row ("Standard", "23") give
              // "Standard 23%"; a null rate turns into an empty string, so the item is just
              // "Standard". Items are formatted text and no longer equal the plain description.
              strRateName = strRateName + " " + strRate.Trim() + "%";
            }

            cmb_General.Properties.Items.Add(strRateName);
          }
          if (cmb_General.Properties.Items.IndexOf(cmb_General.Text) < 0)
          {
            cmb_General.Text = "";
          }
          // Close the reader
          sqlReader.Close();
          // Unlike the other combo fills, this path also closes the connection on success.
          Connection.Close();
          sqlComm.Dispose();
          return true;
        }

        sqlReader.Close();
        sqlComm.Dispose();
        return false;

      }
      catch (SqlException SQLex)
      {
          ErrorMsg = SQLex.Message;
          sqlComm.Dispose();
          return false;
      }
      finally
      {
      }
    }


    #region "Dependency Check functions"


    /// <summary>
    ///  Function to check  whether same data exist in the dependent table
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strField"></param>
    /// <param name="intKey"></param>
    /// <returns></returns>
    public bool IsDataExists(string strTable, string strField, int intKey)
    {
      // A key of zero or less returns false without a query. ("Client", "TitleID", 4) counts
      // Client rows whose TitleID is 4 and returns true when any exist.
      if (intKey <= 0) return false;
      int intCnt = 0;
      strSQL = "SELECT COUNT(ID) AS RECCOUNT FROM " + strTable + " WHERE " + strField + " = @ID";
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        sqlComm = new SqlCommand(strSQL, sqlConn);
        AddIntParameter(sqlComm, "@ID", intKey);
        sqlComm.Connection.Open();

        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader.Read())
        {
          intCnt = Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
        }
        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        if (intCnt > 0) return true;
        return false;
      }
      catch (Exception ex)
      {
        sqlComm.Dispose();
        ErrorMsg = ex.ToString();
        // Every exception, not only SqlException, lands here, and the result is true, the same
        // answer as a found dependency, with the full exception text in ErrorMsg.
        return true;
      }
    }


    /// <summary>
    /// QS319 -  Function to check whether same data exist in the dependent table based on cond
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strField"></param>
    /// <param name="intKey"></param>
    /// <returns></returns>
    public bool IsDataExists(string strTable, string strField, int intKey, string strCondFieldName, string strCondFieldValue)
    {
        if (intKey <= 0) return false;
        int intCnt = 0;
        // Adds a second, string-valued condition: ("Staff", "PartnerId", 5, "StaffType",
        // "Manager") counts Staff rows with PartnerId 5 and StaffType "Manager". The condition
        // value is trimmed before binding.
        strSQL = "SELECT COUNT(ID) AS RECCOUNT FROM " + strTable + " WHERE " + strField + " = @ID AND " + strCondFieldName + " = @CondFieldValue ";
        try
        {
            if (Connection.State == System.Data.ConnectionState.Open)
            {
                Connection.Close();
            }
            sqlComm = new SqlCommand(strSQL, sqlConn);
            AddIntParameter(sqlComm, "@ID", intKey);
            AddCharParameter(sqlComm, "@CondFieldValue", strCondFieldValue.Trim());

            sqlComm.Connection.Open();

            sqlReader = sqlComm.ExecuteReader();

            if (sqlReader.Read())
            {
                intCnt = Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
            }
            sqlReader.Close();
            Connection.Close();
            sqlComm.Dispose();
            if (intCnt > 0) return true;
            return false;
        }
        catch (Exception ex)
        {
            sqlComm.Dispose();
            ErrorMsg = ex.ToString();
            // Same failure rule as the three-argument form: any exception gives true.
            return true;
        }
    }
    

    /// <summary>
    ///   Function to check whether same data exist in the dependent table
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strField"></param>
    /// <param name="intKey"></param>
    /// <returns></returns>
    public bool IsServiceDataExists(string strTable, string strField, int intKey)
    {
      string strServices;
      bool blnFind = false;
      string[] strArText=null;
      // Reads the whole column of every row; each value is treated as a comma-separated list of
      // integers, and the key counts as found when any entry equals it.
      strSQL = "SELECT " + strField + " FROM " + strTable;
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        sqlComm = new SqlCommand(strSQL, sqlConn);

        sqlComm.Connection.Open();

        sqlReader = sqlComm.ExecuteReader();
        if (sqlReader != null)
        {
          while (sqlReader.Read())
          {
            strServices = sqlReader[strField].ToString();
            if (strServices.Trim().Length > 0)
            {
              // "3, 7,12" splits into "3", " 7" and "12"; after trimming, key 7 matches the second
              // entry and the scan stops. Empty entries, such as the one in "3,,7", are skipped.
              strArText = strServices.Split(',');
              foreach (object strVal in strArText)
              {
                if (strVal.ToString().Trim().Length > 0)
                {
                  // An entry that is not an integer makes Convert.ToInt32 throw, and the handler
                  // below then returns true.
                  if (Convert.ToInt32(strVal.ToString().Trim()) == intKey)
                  {
                    blnFind = true;
                    break;
                  }
                }
              }
            }
            // Leaves the row loop as soon as the inner loop has found the key, so later rows are
            // not read.
            if (blnFind)
            {
              break;
            }
          }
          sqlReader.Close();
        }

        Connection.Close();
        sqlComm.Dispose();
        return blnFind;
      }
      catch (Exception ex)
      {
        sqlComm.Dispose();
        ErrorMsg = ex.ToString();
        return true;
      }


    }

    /// <summary>
    ///  Function to check  whether same data exist in the dependent table
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strField"></param>
    /// <param name="intKey"></param>
    /// <returns></returns>
    public bool IsNameSuffixExists(string strTable, int intKey, string strField)
    {
      if (intKey <= 0) return false;
      int intCnt = 0;
      // The argument order is table, key, column, unlike IsDataExists. Counts rows of strTable
      // whose strField points at a Name row with SuffixID equal to the key; the join to NameSuffix
      // also requires that suffix row to exist.
      strSQL = "SELECT COUNT(C.ID) AS RECCOUNT FROM " + strTable +
          " C,Name N,NameSuffix NS WHERE C." + strField + " = N.ID AND N.SuffixID = NS.ID AND N.SuffixID = @ID";
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        sqlComm = new SqlCommand(strSQL, sqlConn);
        AddIntParameter(sqlComm, "@ID", intKey);
        sqlComm.Connection.Open();

        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader.Read())
        {
          intCnt = Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
        }
        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        if (intCnt > 0) return true;
        return false;
      }
      catch (Exception ex)
      {
        sqlComm.Dispose();
        ErrorMsg = ex.ToString();
        return true;
      }
    }

    /// <summary>
    ///  Function to check whether same data exist in the dependent table
    /// </summary>
    /// <param name="strTable"></param>
    /// <param name="strField"></param>
    /// <param name="intKey"></param>
    /// <returns></returns>
    public bool IsNameTitleExists(string strTable, int intKey, string strField)
    {
      if (intKey <= 0) return false;
      int intCnt = 0;
      // Same shape as IsNameSuffixExists, using the Name row's TitleID and the NameTitle table.
      strSQL = "SELECT COUNT(C.ID) AS RECCOUNT FROM " + strTable +
          " C,Name N,NameTitle NS WHERE C." + strField + " = N.ID AND N.TitleID = NS.ID AND N.TitleID = @ID";
      try
      {
        if (Connection.State == System.Data.ConnectionState.Open)
        {
          Connection.Close();
        }
        sqlComm = new SqlCommand(strSQL, sqlConn);
        AddIntParameter(sqlComm, "@ID", intKey);
        sqlComm.Connection.Open();

        sqlReader = sqlComm.ExecuteReader();

        if (sqlReader.Read())
        {
          intCnt = Convert.ToInt32(sqlReader["RECCOUNT"].ToString());
        }
        sqlReader.Close();
        Connection.Close();
        sqlComm.Dispose();
        if (intCnt > 0) return true;
        return false;
      }
      catch (Exception ex)
      {
        sqlComm.Dispose();
        ErrorMsg = ex.ToString();
        // As in the other dependency checks, any exception gives true.
        return true;
      }
    }
    #endregion


    #region "UserLock interaction function"
    public bool SetLock()
    {
        try
        {
            bool result;
            // Copies the connection, user, TableName and ID into a new UserLock and returns what
            // its Insertlock reports; TableName serves as the lock code and ID as the lock number.
            UserLock objLock = new UserLock();

            objLock.Connection = Connection;
            objLock.UserID = UserID;
            objLock.LockCode = TableName;
            objLock.LockUNO = ID;

            result = objLock.Insertlock();
            if (result == false)
            {
                // When Insertlock returns false, ErrorMsg becomes UserLock's message followed by a
                // fixed text; an exception returns false and leaves ErrorMsg unchanged.
                ErrorMsg = objLock.ErrorMsg + "\nis already working on xxx";
            }
            return result;
        }
        catch
        {
            return false;
        }
    }
    public bool ReleaseLock()
    {
        try
        {
            bool result;
            // Fills the UserLock from the same four properties as SetLock; a false result or an
            // exception returns false without setting ErrorMsg.
            UserLock objLock = new UserLock();

            objLock.Connection = Connection;
            objLock.UserID = UserID;
            objLock.LockCode = TableName;
            objLock.LockUNO = ID;

            result = objLock.Releaselock();
            return result;

        }
        catch
        {
            return false;
        }
    }
    #endregion

    #region "Property function"

    /// <summary>
    /// Joined directly into the SQL text of every statement, not bound as a parameter; the values
    /// Country, Client, Supplier, Banker, Solicitor, TaxOffice and VATOffice switch special
    /// branches and are compared case-sensitively.
    /// </summary>
    public string TableName
    {
      get { return strTableName; }
      set { strTableName = value; }
    }
    /// <summary>
    /// Joined into SQL text as a column name; the FetchData overloads and FillContactTypes may
    /// rewrite it.
    /// </summary>
    public string FieldName
    {
        get { return strFieldName; }
        set { strFieldName = value; }
    }
    /// <summary>
    /// Always bound as a parameter value, never joined into the SQL text.
    /// </summary>
    public string Item
    {
        get { return strItem; }
        set { strItem = value; }
    }
    public string OldItem
    {
        get { return strOldItem; }
        set { strOldItem = value; }
    }
    public int ID
    {
        get { return intID; }
        set { intID = value; }
    }
    /// <summary>
    /// Keeps the last failure text until reassigned; a successful call does not clear it, so the
    /// return value has to be checked before reading it.
    /// </summary>
    public string ErrorMsg
    {
      get { return strErrMsg; }
      set { strErrMsg = value; }
    }
    /// <summary>
    /// The object never creates or disposes the connection, but its methods open and close it, so
    /// its open state changes with each call.
    /// </summary>
    public SqlConnection Connection
    {
      get { return sqlConn; }
      set { sqlConn = value; }
    }

    /// <summary>
    /// Written into CreatedBy and LastChangedBy by the write methods and passed to UserLock by the
    /// lock methods.
    /// </summary>
    public int UserID
    {
        get { return intUserID; }
        set { intUserID = value; }
    }
    /// <summary>
    /// A non-empty value switches the insert, update and delete statements and most fills to
    /// GroupID as well.
    /// </summary>
    public string CategoryType
    {
        get { return strCatType; }
        set { strCatType = value; }
    }

    #endregion

  }
}
