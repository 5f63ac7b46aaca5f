/*
 * Reads and changes a tree of folders stored in the FolderInfo table, where each row points to its
 * parent through ParentFolderID and is scoped by RefType, RefID and DepartmentID. Each public
 * method opens its own SqlConnection from ConnStr, builds SQL with parameters and reports failure
 * as false, an empty table or the string "Error" instead of throwing. CheckFolderReferences and
 * the recursive FindReferences turn a folder into a comma list of itself and its descendants. That
 * list feeds the department cascade in UpdateFolderNameAndDeptIDToDBase and the checks in
 * IsFolderDeletable, which stores it in FolderReferences for a later DeleteFolder call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
   public class FolderInfo
   {
       private int mintFolderID;
       private string mstrFolderDesc;
       private int mintParentFolderID;
       private string mstrRefType;
       private int mintRefID;
       private int mintOrderID;
       private int mintDepartmentID;
       /// <summary>
       /// Must be set before any database method is called; every method builds its connection from
       /// it.
       /// </summary>
       private string mstrConnStr;
       /// <summary>
       /// Set by IsFolderDeletable to the subtree list (or "Error") and read by DeleteFolder, so a
       /// delete acts on whatever the last deletability check stored.
       /// </summary>
       private string mstrFolderReferences;

       public int FolderID
       {
           set { mintFolderID = value; }
           get { return mintFolderID; }
       }
       public string FolderDesc
       {
           set { mstrFolderDesc = value; }
           get { return mstrFolderDesc; }
       }
       public int ParentFolderID
       {
           set { mintParentFolderID = value; }
           get { return mintParentFolderID; }
       }
       public string RefType
       {
           set { mstrRefType = value; }
           get { return mstrRefType; }
       }
       public int RefID
       {
           set { mintRefID = value; }
           get { return mintRefID; }
       }
       public int OrderID
       {
           set { mintOrderID = value; }
           get { return mintOrderID; }
       }
       public int DepartmentID
       {
           set { mintDepartmentID = value; }
           get { return mintDepartmentID; }
       }
       public string ConnStr
       {
           set { mstrConnStr = value; }
           get { return mstrConnStr; }
       }
       public string FolderReferences
       {
           set { mstrFolderReferences=value;}
           get { return mstrFolderReferences;}
       }

       /// <summary>
       /// Adds a VarChar parameter, sending an empty string for null so the column never receives
       /// DBNull; non-null text is passed through unchanged.
       /// </summary>
       private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
       {
           if (strValue ==null) 
           {
               objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
               objCmd.Parameters[strParameterName].Value = "";
           }
           else
           {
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
       /// Keeps only the comma-separated pieces that parse as integers and rejoins them, so only
       /// parsed numbers reach the IN lists built by string concatenation. Example: " 5, 7,x,12"
       /// gives "5,7,12"; null, empty or "Error" give "".
       /// </summary>
       private string ToIdList(string strIDs)
       {
           List<string> lstIDs = new List<string>();
           if (strIDs != null)
           {
               foreach (string strID in strIDs.Split(','))
               {
                   int intID;
                   if (int.TryParse(strID.Trim(), out intID)) lstIDs.Add(intID.ToString());
               }
           }
           return string.Join(",", lstIDs.ToArray());
       }

       /// <summary>
       /// Returns the folders for one reference, including rows with RefID 0 that are shared by
       /// every reference; any error is swallowed and the table is returned empty or as far as it
       /// was filled.
       /// </summary>
       public DataTable FetchClientFolderInfo(int intRefID, string strRefType, int intDeptID)
       {
           DataTable dtTable = new DataTable();
           
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try 
               {
                   string strSql="";
                   strSql +="Select FolderID, FolderDesc, ParentFolderID, RefID, RefType, OrderID, DepartmentID, Description as Department ";
                   strSql +="from FolderInfo left join Department on Department.ID = FolderInfo.DepartmentID " ;
                   strSql +="Where RefType = @RefType  and (RefID = @RefID or RefID = 0) ";
                   // The department filter is added only for a positive id, and it also keeps
                   // department 0 rows; for zero or less every department is returned.
                   if(intDeptID > 0)strSql +=" and (DepartmentID = @DepartmentID  or DepartmentID = 0) ";
                   // Sorting by parent first lets callers build the tree by parent groups, with
                   // OrderID giving sibling order.
                   strSql +="Order by ParentFolderID,RefID, OrderID";

                    SqlDataAdapter objSQLDa = new SqlDataAdapter();
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLDa.SelectCommand =objSQLCmd;
                   AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   if (intDeptID > 0) AddIntParameter(objSQLCmd, "@DepartmentID", intDeptID);
                   dtTable.Rows.Clear();
                   // Fill opens and closes the connection itself, which is why no Open call is
                   // made here.
                   objSQLDa.Fill(dtTable);
                   objSQLCmd.Dispose();
               }
               catch
               {


               }
           }
           return dtTable;
       }
       /// <summary>
       /// Counts siblings under the same parent and RefType with the same name. A SqlException sets
       /// the count to -1, which is reported as a duplicate; any other failure leaves 0 and reports
       /// no duplicate.
       /// </summary>
       public bool CheckForDuplicateNode(string strName, int intParentFolderID, string strRefType, int intRefID)
       {
           int intDuplicateCount = 0;
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   strSql="";
                   strSql = "select count(FolderDesc) from FolderInfo where FolderDesc=@FolderDesc and ";
                   strSql = strSql +"ParentFolderID=@ParentFolderID and RefType=@RefType ";
                 // With a RefID of zero or less the check spans all references; otherwise it
                 // covers that reference plus shared RefID 0 rows.
                 if(intRefID>0)  strSql = strSql +"and (RefID = @RefID or RefID = 0) ";
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                   AddCharParameter(objSQLCmd, "@FolderDesc", strName);
                   AddIntParameter(objSQLCmd, "@ParentFolderID", intParentFolderID);
                   AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   if (intRefID>0)AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   try
                   {
                       intDuplicateCount = (int)(objSQLCmd.ExecuteScalar());
                   }
                   catch (SqlException)
                   {
                       intDuplicateCount=-1;
                   }
               }
               catch
               {

               }
               
           }
           if (intDuplicateCount == 0) return false;
           else return true;
       }
       /// <summary>
       /// Inserts a folder in one batch that first computes its ids on the server, returning true
       /// on success and false on a SqlException.
       /// </summary>
       public bool InsertNewFolderInfoToDBase(string strName, int intParentFolderID, string strRefType, int intRefID, int intDeptID)
       {
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   // The new FolderID is one past the largest in the whole table, or 1 when the
                   // table is empty; for example a maximum of 41 gives 42.
                   strSql = "DECLARE @FolderID int SET @FolderID = (Select case when max(FolderID) is null then 1 else max(FolderId) + 1 end  FROM FolderInfo) ";
                   // OrderID is one past the largest among siblings with the same RefType and
                   // parent, so the new folder lands last; the first child gets 1.
                   strSql = strSql + "DECLARE @OrderID int SET @OrderID = (Select case when max(OrderID) is null then 1 else max(OrderID) + 1 end ";
                   strSql = strSql + "FROM FolderInfo WHERE RefType=@RefType and ParentFolderID=@ParentFolderID ";
                   // The closing parenthesis of the OrderID subquery is written in both branches
                   // because the RefID filter is optional.
                   if (intRefID>0)strSql=strSql+ "and (RefID = @RefID or RefID = 0)) ";
                   else strSql = strSql + ") ";
                   // Values are positional, so they must match the table's column order: id,
                   // description, parent, type, reference, order, department.
                   strSql=strSql + "insert into FolderInfo values(@FolderID,@FolderDesc,@ParentFolderID,@RefType,@RefID,@OrderID,@DepartmentID) ";
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                   AddCharParameter(objSQLCmd, "@FolderDesc", strName);
                   AddIntParameter(objSQLCmd, "@ParentFolderID", intParentFolderID);
                   AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   AddIntParameter(objSQLCmd, "@DepartmentID", intDeptID);
                   objSQLCmd.ExecuteNonQuery();
                   return true;
               }
               catch (SqlException)
               {

               }
               return false; 
           }
       }

       /// <summary>
       /// Renames one folder and sets its department; the first statement touches a row only if
       /// parent, type, reference and id all match.
       /// </summary>
       public bool UpdateFolderNameAndDeptIDToDBase(string strName, int intParentFolderID, string strRefType, int intRefID, int intDeptID,int intFolderID)
       {
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   strSql = "";
                   strSql = strSql + "Update FolderInfo set FolderDesc=@FolderDesc,DepartmentID=@DepartmentID where ParentFolderID=@ParentFolderID and RefType=@RefType and RefID=@RefID and FolderID=@FolderID ";
                   // For a positive department the change cascades to every folder of the same
                   // RefType whose parent lies in the subtree, which covers all descendants of
                   // this folder.
                   if (intDeptID >0)
                   {
                       // The subtree lookup is given the RefID property, not the intRefID
                       // argument. If the lookup returns "Error", ToIdList yields an empty list,
                       // the IN clause fails to parse and the method returns false.
                       string strRefLst = ToIdList(CheckFolderReferences(intFolderID, strRefType, RefID));
                       strSql = strSql + " Update FolderInfo set DepartmentID=@DepartmentID where RefType=@RefType and  ParentFolderID in(" + strRefLst + ")";
                   }
                  
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                   AddCharParameter(objSQLCmd, "@FolderDesc", strName);
                   AddIntParameter(objSQLCmd, "@ParentFolderID", intParentFolderID);
                   AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   AddIntParameter(objSQLCmd, "@FolderID", intFolderID);
                   AddIntParameter(objSQLCmd, "@DepartmentID", intDeptID);
                   objSQLCmd.ExecuteNonQuery();
                   // True means the batch ran, even if no row matched.
                   return true;
               }
               catch (SqlException)
               {

               }
               return false;
           }
       }
       /// <summary>
       /// Swaps the OrderID values of two folders in one batch: the first folder takes the second's
       /// order and the second takes the first's. Example: folder 10 with order 3 and folder 14
       /// with order 4 end as 4 and 3.
       /// </summary>
       public bool ChangeFolderOrderID(int p, string strRefType, int RefID, int MaxMinFolderID, int MaxMinOrderID, int SecMaxMinFolderID, int SecMaxMinOrderID, string MoveDirection)
       {
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   strSql = "";
                   strSql = strSql + "Update FolderInfo set OrderID=@SecMaxOrderID where FolderID=@MaxFolderID ";
                   strSql = strSql + "Update FolderInfo set OrderID=@MaxOrderID  where FolderID=@SecMaxFolderID";
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                   AddIntParameter(objSQLCmd, "@SecMaxFolderID", SecMaxMinFolderID);
                   AddIntParameter(objSQLCmd, "@MaxFolderID", MaxMinFolderID);
                   AddIntParameter(objSQLCmd, "@MaxOrderID", MaxMinOrderID);
                   AddIntParameter(objSQLCmd, "@SecMaxOrderID", SecMaxMinOrderID);

                   objSQLCmd.ExecuteNonQuery();
                   return true;
               }
               catch (SqlException)
               {

               }
               return false;
           }
       }
       /// <summary>
       /// Builds "id,child,grandchild,..." for a folder and every descendant found, or returns
       /// "Error" when the load fails.
       /// </summary>
       public string CheckFolderReferences(int intFolderID, string strRefType, int intRefID)
       {
           DataTable dtFolderReferences = new DataTable();
           string strFolderRefID;
           // The folder itself is always first in the list, even when it has no children.
           strFolderRefID = Convert.ToString(intFolderID) +",";
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   string strSql = "select FolderID,ParentFolderID  from FolderInfo";
                   // Only folders with an id at or above the starting folder are loaded, so a
                   // descendant with a lower FolderID is not found.
                   strSql = strSql + " where RefType=@RefType  and FolderID >=@FolderID";
                   SqlDataAdapter objSQLDa = new SqlDataAdapter();
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLDa.SelectCommand =objSQLCmd;
                   AddIntParameter(objSQLCmd, "@FolderID", intFolderID);
                   AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   dtFolderReferences.Rows.Clear();
                   objSQLDa.Fill(dtFolderReferences);
               }
               catch
               {
                   return "Error";

               }
           }
           // Example: folder 5 with children 7 and 9, where 7 has child 12, gives "5," plus
           // "7,12,9," and then "5,7,12,9" after the trailing comma is cut; siblings follow the
           // order the rows were loaded.
           strFolderRefID = strFolderRefID +FindReferences(dtFolderReferences, intFolderID);
           if(strFolderRefID.EndsWith(",")) strFolderRefID=strFolderRefID.Substring(0, strFolderRefID.Length -1);
           return strFolderRefID.Trim();
       }

       /// <summary>
       /// Walks the in-memory table depth first, writing each child id with a comma and then that
       /// child's own descendants right after it.
       /// </summary>
       private string FindReferences(DataTable dtFolderReference, int intFolderID)
       {
           string strFolderReference="";
           DataRow dr;
           DataRow[] drReference = dtFolderReference.Select("ParentFolderID=" + intFolderID);
           {
               for (int i = 0; i < drReference.Length; i++)
               {
                   dr = drReference[i];
                   strFolderReference = strFolderReference + dr["FolderID"].ToString() + "," + FindReferences(dtFolderReference, Convert.ToInt32(dr["FolderID"]));
               }
           }
           return strFolderReference;
       }
       /// <summary>
       /// Reports whether a folder and its subtree can be deleted: true only when none of the five
       /// referencing columns point at any id in the list.
       /// </summary>
       public bool IsFolderDeletable(int intFolderID, string strRefType, int intRefID)
       {
           string strIDToDelte = CheckFolderReferences(intFolderID, strRefType,intRefID);
           // The raw list, even "Error", is kept for DeleteFolder.
           FolderReferences = strIDToDelte;
           if (strIDToDelte == "Error") return false;
           strIDToDelte = ToIdList(strIDToDelte);
           DataTable dtTable = new DataTable();
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               // The connection is opened outside the try, so a connection failure here throws
               // instead of returning false.
               conn.Open();
               string strSql;
               // Each branch of the UNION ALL returns one count row; the result is read back by
               // position in this order.
               strSql = "select count(FolderID) as FolderID from Communication where FolderID in ("+strIDToDelte +")";
               strSql = strSql +" union all ";
               strSql = strSql + " select count(FolderID) as FolderID from Task where FolderID in (" + strIDToDelte + ")";
               strSql =strSql +" union all ";
               strSql = strSql + " select count(DefClientFolderID) as FolderID from Staff where DefClientFolderID in (" + strIDToDelte + ")";
               strSql =strSql +" union all ";
               strSql = strSql + " select count(DefSupplierFolderID) as FolderID from Staff where DefSupplierFolderID in (" + strIDToDelte + ")";
               strSql =strSql +" union all ";
               strSql = strSql + " select count(FolderID) as FolderID from CommunicationDtl where FolderID in (" + strIDToDelte + ")";
              
               SqlDataAdapter objSQLDa = new SqlDataAdapter(strSql, conn);
               try
               {
                   objSQLDa.Fill(dtTable);
               }
               catch
               {
                   return false;
               }
               // Anything other than five rows, or any non-zero count, means the folder is still
               // in use.
               if (dtTable.Rows.Count == 5)
               {
                   if (Convert.ToInt32(dtTable.Rows[0][0]) == 0 && Convert.ToInt32(dtTable.Rows[1][0]) == 0 && Convert.ToInt32(dtTable.Rows[2][0]) == 0 && Convert.ToInt32(dtTable.Rows[3][0]) == 0 && Convert.ToInt32(dtTable.Rows[4][0]) == 0) return true;
                   return false;
               }
               return false;
           }
       }


       /// <summary>
       /// Deletes the ids in FolderReferences for the given type and reference, so
       /// IsFolderDeletable must have run first for the same folder. The intFolderID argument only
       /// adds a parameter that the SQL never names.
       /// </summary>
       public bool DeleteFolder(int intFolderID, string strRefType,int intRefID)
       {
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   // An empty list, for example from a stored "Error", leaves an empty IN clause,
                   // which fails to parse and makes the method return false.
                   strSql = "Delete from FolderInfo where RefType=@RefType and RefID=@RefID and FolderID in(" + ToIdList(FolderReferences) + ")";
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                  AddCharParameter(objSQLCmd, "@RefType", strRefType);
                   AddIntParameter(objSQLCmd, "@RefID", intRefID);
                   AddIntParameter(objSQLCmd, "@FolderID", intFolderID);
                   objSQLCmd.ExecuteNonQuery();
                   return true;
               }
               catch (SqlException)
               {

               }
               return false;
           }
       }

       /// <summary>
       /// Sets one folder's OrderID directly; true is returned even when no row has that FolderID.
       /// </summary>
       public bool UpdateFolderOrderID(int intFolderID, int intNewOrderID)
       {
           using (SqlConnection conn = new SqlConnection(ConnStr))
           {
               try
               {
                   conn.Open();
                   string strSql;
                   strSql = "";
                   strSql = strSql + "Update FolderInfo set OrderID=@OrderID where FolderID=@FolderID ";
                  
                   SqlCommand objSQLCmd = new SqlCommand(strSql, conn);
                   objSQLCmd.Parameters.Clear();
                   AddIntParameter(objSQLCmd, "@FolderID", intFolderID);
                   AddIntParameter(objSQLCmd, "@OrderID", intNewOrderID);
                
                   objSQLCmd.ExecuteNonQuery();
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
