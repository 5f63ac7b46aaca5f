/*
 * Wraps one Campaign record and its CampaignAttendees and CampaignDoc rows for a Windows Forms
 * screen, moving data between public properties and SQL Server through a SqlConnection that the
 * caller supplies via Connection. Each database method first closes that shared connection if it
 * is not already closed, opens it again, and builds a parameterised SqlCommand from the
 * properties. Most methods report SQL failures through ErrorMsg together with a false, 0, -1, null
 * or empty result instead of throwing. A new campaign gets a random RefID from GenerateID.
 * GetCampID or GetCampaignID later finds the campaign's ID by that RefID, and UpdateCampainID then
 * moves CampaignDoc rows stored under the RefID onto that ID, so these calls must run in that
 * order.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace VelroZo
{
	/// <summary>
	/// Holds the columns of three tables at once: campaign columns, attendee columns (AttendeeName,
	/// ClientID, AttendeeNotes, AttendeeStatus) and document columns (Document, DocumentFile). ID
	/// and Description are shared between them, so a caller only needs to set the properties that
	/// the chosen table branch reads.
	/// </summary>
	public class clsCampaign
	{

		/// <summary>
		/// The Campaign key in Campaign statements and FetchData. It is the CampaignID value for
		/// attendee and document inserts and for the delete methods. In the CampaignAttendees and
		/// CampaignDoc branches of UpdateData it is the key of that child row instead.
		/// </summary>
		private int intID;
		private int intDocID;
		private string strCampName;
		/// <summary>
		/// Random number from GenerateID, saved in Campaign.RefID. GetCampID, GetCampaignID and
		/// UpdateCampainID all match rows on it.
		/// </summary>
		private int intRefID;
		private string strRefNo;
		private int intCampType;
		private string strDescription;
		private string strServices;
		private int intOfficeID;
		private int intPartnerID;
		private int intDeptID;
		private int intManagerID;
		private DateTime dtStartDate;
		private DateTime dtFinishDate;
		private double dblTargetVal;
		private int intTargetNo;
		private double dblCosts;
		private string strDocument;
		private string strDocumentFile;
		/// <summary>
		/// Shared by every database method. It must be assigned through Connection before any of
		/// them runs, because each one reads its State first.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Overwritten by a failing call, with either the full exception text or only its Message
		/// depending on the method. Successful calls leave the previous text in place.
		/// </summary>
		private string strErrMsg;
		/// <summary>
		/// Campaign ID found by GetCampID or GetCampaignID. UpdateCampainID writes it into
		/// CampaignDoc, so one of those lookups must run first; otherwise 0 is written.
		/// </summary>
		private int intDetailCampId;
		private int intUserID;
		/// <summary>
		/// Set only by IsTransactionExist, and only when it finds a referencing row.
		/// </summary>
		private string strValidMsg;
		private int intAttendeeNameID;
		private string strAttendeeNotes;
		private string strAttendeeStatus;
		private string strAttendeeName;
		/// <summary>
		/// Used both as the ClientID column of attendee rows and as Contact.RefID when
		/// GetIDFromContactName resolves AttendeeName. It must therefore be set before inserting or
		/// updating an attendee.
		/// </summary>
		private int intClientID;

		public int ID
		{
			get {return intID;}
			set {intID=value;}
		}

		public int DocID
		{
			get {return intDocID;}
			set {intDocID=value;}
		}

		public string CampName
		{
			get {return strCampName;}
			set {strCampName=value;}
		}

		public int RefID
		{
			get {return intRefID;}
			set{intRefID=value;}
		}

		public int CampType
		{
			get{return intCampType;}
			set{intCampType=value;}
		}

		public string Description
		{
			get{return strDescription;}
			set{strDescription=value;}
		}

		public string Services
		{
			get{return strServices;}
			set{strServices=value;}
		}

		public int Office
		{
			get{return intOfficeID;}
			set{intOfficeID=value;}
		}

		public int Partner
		{
			get{return intPartnerID;}
			set{intPartnerID=value;}
		}

		public int Dept
		{
			get{return intDeptID;}
			set{intDeptID=value;}
		}

		public int Manager
		{
			get{return intManagerID;}
			set{intManagerID=value;}
		}

		public DateTime StartDate
		{
			get{return dtStartDate;}
			set{dtStartDate=value;}
		}

		public DateTime FinishDate
		{
			get{return dtFinishDate;}
			set{dtFinishDate=value;}
		}

		public double TargetVal
		{
			get{return dblTargetVal;}
			set{dblTargetVal=value;}
		}

		public int TargetNo
		{
			get{return intTargetNo;}
			set{intTargetNo=value;}
		}

		public double Costs
		{
			get{return dblCosts;}
			set{dblCosts=value;}
		}

		public string Document
		{
			get{return strDocument;}
			set{strDocument =value;}
		}

		public string DocumentFile
		{
			get{return strDocumentFile;}
			set{strDocumentFile=value;}
		}

		public string RefNo
		{
			get{return strRefNo;}
			set{strRefNo=value;}
		}

		/// <summary>
		/// Write-only: the connection cannot be read back from this object.
		/// </summary>
		public SqlConnection Connection
		{ 
			set{sqlConn=value;}
		}

		public string ErrorMsg
		{ 
			get{return strErrMsg;}
			set{strErrMsg=value;}
		}

		public int UserID
		{
			get{return intUserID;}
			set{intUserID=value;}
		}

		public string ValidationMessage
		{
			get{return strValidMsg;}
			set{strValidMsg=value;}
		}

		public int AttendeeNameID
		{
			get{return intAttendeeNameID;}
			set{intAttendeeNameID=value;}
		}

		public int ClientID
		{
			get{return intClientID;}
			set{intClientID=value;}
		}

		public string AttendeeNotes
		{ 
			get{return strAttendeeNotes;}
			set{strAttendeeNotes=value;}
		}

		public string AttendeeStatus
		{
			get{return strAttendeeStatus;}
			set{strAttendeeStatus=value;}
		}

		public string AttendeeName
		{ 
			get{return strAttendeeName;}
			set{strAttendeeName=value;}
		}

		/// <summary>
		/// Stores a new random RefID. Random.Next(1, 99999999) returns 1 through 99999998, so RefID
		/// is nonzero here and the method returns true.
		/// </summary>
		public bool GenerateID()
		{
			int iRefNo=0;
			Random rdNo=new Random();
			
			iRefNo=rdNo.Next(1,99999999);

			this.RefID=iRefNo;

			if(this.RefID==0)
				return false;
			else
				return true;
		}

		public  bool InsertData(string strTable)
		{			
			// The wait cursor is reset to Default in the finally block, whether the insert
			// succeeds or fails.
			Cursor.Current = Cursors.WaitCursor;

			int intContactID = 0;
			// The contact is resolved before this method's own connection handling because the
			// lookup opens the shared connection itself. If no contact with that name exists under
			// ClientID, 0 is stored as ContactID.
			if (strTable.ToUpper() == "CAMPAIGNATTENDEES") 
			{
				intContactID = GetIDFromContactName(strAttendeeName);
			}
			
			// SqlConnection.Open throws if the connection is already open, for example when a
			// lookup or a reader returned by FetchData left it open, so it is closed first.
			if ((this.sqlConn.State == ConnectionState.Closed)==false) 
			{ 
				this.sqlConn.Close(); 
			}
			string strSQL;

			// Exactly "Campaign" selects the campaign insert, any casing of "CampaignAttendees"
			// selects the attendee insert, and every other value writes a CampaignDoc row. For
			// example, "campaign" in lower case falls through to the CampaignDoc branch.
			if(strTable=="Campaign")
			{
				strSQL="INSERT INTO Campaign(CampName,RefID,RefNo,CampTypeID,Description,Services, ";
				strSQL += "OfficeID,PartnerID,DeptID,ManagerID,StartDate,FinishDate,TargetVal,TargetNo,Costs,";
				strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
				strSQL += "VALUES (@CampName,@RefID,@RefNo,@CampTypeID,@Description,@Services, ";
				strSQL += "@OfficeID,@PartnerID,@DeptID,@ManagerID,@StartDate,@FinishDate,@TargetVal,@TargetNo,@Costs,";
				strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
			}
			else if(strTable.ToUpper() == "CAMPAIGNATTENDEES")
			{
				strSQL="INSERT INTO CampaignAttendees(CampaignID,ContactID,ClientID,Notes,Status,";
				strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
				strSQL += "VALUES (@CampaignID,@ContactID,@ClientID,@Notes,@Status,";
				strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
			}
			else
			{
				strSQL="INSERT INTO CampaignDoc(CampaignID,DocType,Description,DocumentFile,";
				strSQL += "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
				strSQL += "VALUES (@CampaignID,@DocType,@Description,@DocumentFile,";
				strSQL += "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
			}

			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			SqlTransaction myTrans=null;

			// The command runs in its own transaction on the freshly opened connection.
			// ExecuteNonQuery and Commit therefore succeed or are rolled back together.
			try
			{
				sqlCmd.Connection.Open();
				myTrans = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTrans;


				// This test must match the one that chose strSQL above, so that the parameters
				// added here are exactly the names used in that statement.
				if(strTable=="Campaign")
				{
					sqlCmd.Parameters.Add(new SqlParameter("@CampName",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@RefID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@RefNo",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@CampTypeID",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Services",SqlDbType.NText));
					sqlCmd.Parameters.Add(new SqlParameter("@OfficeID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@PartnerID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@DeptID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ManagerID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@StartDate",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@FinishDate",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@TargetVal",SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@TargetNo",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@Costs",SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedOn",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					sqlCmd.Parameters["@CampName"].Value=this.CampName;
					sqlCmd.Parameters["@RefID"].Value=this.RefID;
					sqlCmd.Parameters["@RefNo"].Value=this.RefNo;
					// CampTypeID is declared VarChar but receives the integer CampType, which the
					// provider sends as its text form.
					sqlCmd.Parameters["@CampTypeID"].Value=this.CampType;
					sqlCmd.Parameters["@Description"].Value=this.Description;
					sqlCmd.Parameters["@Services"].Value=this.Services;
					sqlCmd.Parameters["@OfficeID"].Value=this.Office;
					sqlCmd.Parameters["@PartnerID"].Value=this.Partner;
					sqlCmd.Parameters["@DeptID"].Value=this.Dept;
					sqlCmd.Parameters["@ManagerID"].Value=this.Manager;
					// An unset DateTime has Year 1 (it defaults to 0001-01-01), so dates that were
					// never assigned are stored as NULL. Any real date from year 2 onward is sent
					// as given.
					if(this.StartDate.Year>1)
						sqlCmd.Parameters["@StartDate"].Value=this.StartDate;
					else
						sqlCmd.Parameters["@StartDate"].Value=System.Convert.DBNull;

					if(this.FinishDate.Year>1)
						sqlCmd.Parameters["@FinishDate"].Value=this.FinishDate;
					else
						sqlCmd.Parameters["@FinishDate"].Value=System.Convert.DBNull;

					// TargetVal and Costs are doubles sent as Decimal parameters. The provider
					// converts them when the command executes.
					sqlCmd.Parameters["@TargetVal"].Value=this.TargetVal;
					sqlCmd.Parameters["@TargetNo"].Value=this.TargetNo;
					sqlCmd.Parameters["@Costs"].Value=this.Costs;
					// On insert the creator and the last editor are both the current UserID, and
					// both timestamps come from the local clock at this moment.
					sqlCmd.Parameters["@CreatedBy"].Value=this.UserID;
					sqlCmd.Parameters["@CreatedOn"].Value=DateTime.Now;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				}
				else if(strTable.ToUpper() == "CAMPAIGNATTENDEES")
				{
					sqlCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ContactID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@Notes",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Status",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedOn",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					// For child rows, the ID property is the parent campaign's ID, not the new
					// row's own key.
					sqlCmd.Parameters["@CampaignID"].Value=this.ID;
					sqlCmd.Parameters["@ContactID"].Value=intContactID;
					sqlCmd.Parameters["@ClientID"].Value=this.intClientID;
					sqlCmd.Parameters["@Notes"].Value=this.AttendeeNotes;
					sqlCmd.Parameters["@Status"].Value=this.AttendeeStatus;
					sqlCmd.Parameters["@CreatedBy"].Value=this.UserID;
					sqlCmd.Parameters["@CreatedOn"].Value=DateTime.Now;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				}
				else
				{
					sqlCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@DocType",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@DocumentFile",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CreatedOn",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					// Document fills DocType, and Description is the same property the campaign
					// insert uses for its own description.
					sqlCmd.Parameters["@CampaignID"].Value=this.ID;
					sqlCmd.Parameters["@DocType"].Value=this.Document;
					sqlCmd.Parameters["@Description"].Value=this.Description;
					sqlCmd.Parameters["@DocumentFile"].Value=this.DocumentFile;	
					sqlCmd.Parameters["@CreatedBy"].Value=this.UserID;
					sqlCmd.Parameters["@CreatedOn"].Value=DateTime.Now;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				
				}			

				sqlCmd.ExecuteNonQuery();
				myTrans.Commit();
			}
			catch(SqlException err)
			{
				// Only SqlException is caught here. Other exceptions, such as a null strTable,
				// propagate to the caller after the finally block has run.
				if(myTrans!=null) myTrans.Rollback();
				this.ErrorMsg = err.ToString();
				sqlCmd.Dispose ( ) ;
				if(myTrans!=null) myTrans.Dispose ( ) ;
				return false ;
			}
			finally
			{
				// Runs after a successful commit and also after the catch block's return.
				// Disposing the command and transaction a second time in that case has no further
				// effect.
				sqlCmd.Dispose ( ) ;
				if(myTrans!=null) myTrans.Dispose ( ) ;
				Cursor.Current = Cursors.Default; 
			}
			return true;
		}


		/// <summary>
		/// Works like InsertData: the same table-name matching, connection handling and
		/// transaction. Each branch updates the row whose ID equals the ID property, and CreatedBy
		/// and CreatedOn are never touched. If no row matches, nothing changes and the method still
		/// returns true.
		/// </summary>
		public bool UpdateData(string strTable)
		{
			Cursor.Current = Cursors.WaitCursor;

			int intContactID = 0;
			// The contact is looked up again on every update, so changing AttendeeName or ClientID
			// moves the attendee row to the matching contact, or to 0 if none matches.
			if (strTable.ToUpper() == "CAMPAIGNATTENDEES") 
			{
				intContactID = GetIDFromContactName(strAttendeeName);
			}
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL;


			if(strTable=="Campaign")
			{
				// RefID is not in the SET list, so the link value from GenerateID stays as it was
				// inserted.
				strSQL="UPDATE Campaign SET CampName=@CampName,RefNo=@RefNo,CampTypeID=@CampTypeID,Description=@Description,Services=@Services, ";
				strSQL += "OfficeID=@OfficeID,PartnerID=@PartnerID,DeptID=@DeptID,ManagerID=@ManagerID,StartDate=@StartDate,FinishDate=@FinishDate,TargetVal=@TargetVal,TargetNo=@TargetNo,Costs=@Costs,";
				strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				strSQL += "WHERE ID=@ID";
			}
			else if(strTable.ToUpper() == "CAMPAIGNATTENDEES")
			{
				strSQL="UPDATE CampaignAttendees SET Notes=@Notes,Status=@Status, ";
				strSQL += "ContactID = @ContactID,ClientID = @ClientID, ";
				strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				strSQL += "WHERE ID=@ID";
			}
			else
			{
				strSQL="UPDATE CampaignDoc SET DocType=@DocType,Description=@Description,DocumentFile=@DocumentFile,";
				strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				strSQL += "WHERE ID=@ID";
			}
			
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			SqlTransaction myTrans=null;

			try
			{
				sqlCmd.Connection.Open();
				myTrans = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTrans;
				if(strTable=="Campaign")
				{
					sqlCmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@CampName",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@RefNo",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@CampTypeID",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Services",SqlDbType.NText));
					sqlCmd.Parameters.Add(new SqlParameter("@OfficeID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@PartnerID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@DeptID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ManagerID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@StartDate",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@FinishDate",SqlDbType.DateTime));
					sqlCmd.Parameters.Add(new SqlParameter("@TargetVal",SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@TargetNo",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@Costs",SqlDbType.Decimal));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					// In this branch ID is the campaign's own key. In the two branches below it is
					// the key of the attendee or document row.
					sqlCmd.Parameters["@ID"].Value=this.ID;
					sqlCmd.Parameters["@CampName"].Value=this.CampName;
					sqlCmd.Parameters["@RefNo"].Value=this.RefNo;
					sqlCmd.Parameters["@CampTypeID"].Value=this.CampType;
					sqlCmd.Parameters["@Description"].Value=this.Description;
					sqlCmd.Parameters["@Services"].Value=this.Services;
					sqlCmd.Parameters["@OfficeID"].Value=this.Office;
					sqlCmd.Parameters["@PartnerID"].Value=this.Partner;
					sqlCmd.Parameters["@DeptID"].Value=this.Dept;
					sqlCmd.Parameters["@ManagerID"].Value=this.Manager;
					// Uses the same Year > 1 test as InsertData, so clearing a date to its default
					// value writes NULL over the stored date.
					if(this.StartDate.Year>1)
						sqlCmd.Parameters["@StartDate"].Value=this.StartDate;
					else
						sqlCmd.Parameters["@StartDate"].Value=System.Convert.DBNull;

					if(this.FinishDate.Year>1)
						sqlCmd.Parameters["@FinishDate"].Value=this.FinishDate;
					else
						sqlCmd.Parameters["@FinishDate"].Value=System.Convert.DBNull;

					sqlCmd.Parameters["@TargetVal"].Value=this.TargetVal;
					sqlCmd.Parameters["@TargetNo"].Value=this.TargetNo;
					sqlCmd.Parameters["@Costs"].Value=this.Costs;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				}
				else if(strTable.ToUpper() == "CAMPAIGNATTENDEES")
				{
					sqlCmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@Notes",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Status",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@ContactID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@ClientID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					sqlCmd.Parameters["@ID"].Value=this.ID;
					sqlCmd.Parameters["@Notes"].Value=this.AttendeeNotes;
					sqlCmd.Parameters["@Status"].Value=this.AttendeeStatus;
					sqlCmd.Parameters["@ContactID"].Value=intContactID;
					sqlCmd.Parameters["@ClientID"].Value=this.intClientID;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				}
				else
				{
					sqlCmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@DocType",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@Description",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@DocumentFile",SqlDbType.VarChar));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedBy",SqlDbType.Int));
					sqlCmd.Parameters.Add(new SqlParameter("@LastChangedOn",SqlDbType.DateTime));

					sqlCmd.Parameters["@ID"].Value=this.ID;
					sqlCmd.Parameters["@DocType"].Value=this.Document;
					sqlCmd.Parameters["@Description"].Value=this.Description;
					sqlCmd.Parameters["@DocumentFile"].Value=this.DocumentFile;
					sqlCmd.Parameters["@LastChangedBy"].Value=this.UserID;
					sqlCmd.Parameters["@LastChangedOn"].Value=DateTime.Now;
				}

				sqlCmd.ExecuteNonQuery();
				myTrans.Commit();
			}
			catch(SqlException err)
			{
				if(myTrans!=null) myTrans.Rollback();
				this.ErrorMsg = err.ToString();
				sqlCmd.Dispose ( ) ;
				if(myTrans!=null) myTrans.Dispose ( ) ;
				return false ;
			}
			finally
			{
				sqlCmd.Dispose ( ) ;
				if(myTrans!=null) myTrans.Dispose ( ) ;
				Cursor.Current = Cursors.Default; 
			}
			return true;
		}

		/// <summary>
		/// Removes every CampaignDoc row whose CampaignID equals ID, in a single transaction. When
		/// no rows match, it still returns true.
		/// </summary>
		public bool  DeleteCampaignDocData()
		{
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="DELETE FROM CampaignDoc WHERE CampaignID = @CampaignID";
			SqlCommand sqlCmd=new SqlCommand();
			SqlTransaction myTrans=null;
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			sqlCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
			sqlCmd.Parameters["@CampaignID"].Value=this.ID;
			try
			{
				sqlCmd.Connection.Open();
				myTrans = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTrans;
				sqlCmd.ExecuteNonQuery();
				myTrans.Commit();
				// The connection is closed only on success. After a failure it stays open until
				// the next method's leading Close.
				this.sqlConn.Close();
				sqlCmd.Dispose();
				myTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException err)
			{
				if(myTrans!=null) myTrans.Rollback();
				Cursor.Current = Cursors.Default; 
				this.ErrorMsg = err.ToString();
				sqlCmd.Dispose();
				if(myTrans!=null) myTrans.Dispose();
				return false;
			}
			return true;
		}


		/// <summary>
		/// Removes every CampaignAttendees row whose CampaignID equals ID. It follows the same
		/// steps and the same failure handling as DeleteCampaignDocData.
		/// </summary>
		public bool  DeleteCampaignAttendeesData()
		{
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="DELETE FROM CampaignAttendees WHERE CampaignID = @CampaignID";
			SqlCommand sqlCmd=new SqlCommand();
			SqlTransaction myTrans=null;
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			sqlCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
			sqlCmd.Parameters["@CampaignID"].Value=this.ID;
			try
			{
				sqlCmd.Connection.Open();
				myTrans = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTrans;
				sqlCmd.ExecuteNonQuery();
				myTrans.Commit();
				this.sqlConn.Close();
				sqlCmd.Dispose();
				myTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException err)
			{
				if(myTrans!=null) myTrans.Rollback();
				Cursor.Current = Cursors.Default; 
				this.ErrorMsg = err.ToString();
				sqlCmd.Dispose();
				if(myTrans!=null) myTrans.Dispose();
				return false;
			}
			return true;
		}

		

		/// <summary>
		/// Deletes the Campaign row, then its CampaignDoc rows, then its CampaignAttendees rows.
		/// Each step is committed on its own, so an error in a later step leaves the earlier
		/// deletes in place. All three commands share the one connection.
		/// </summary>
		public  bool DeleteData()
		{
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}

			string strSQL="DELETE FROM Campaign WHERE ID = @ID";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			SqlTransaction myTrans=null;	
			sqlCmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
			sqlCmd.Parameters["@ID"].Value=this.ID;

			string strDocSQL="DELETE FROM CampaignDoc WHERE CampaignID = @CampaignID";
			SqlCommand sqlDocCmd=new SqlCommand();
			SqlTransaction myDocTrans=null;
			sqlDocCmd.CommandText=strDocSQL;
			sqlDocCmd.Connection=this.sqlConn ; 
			sqlDocCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
			sqlDocCmd.Parameters["@CampaignID"].Value=this.ID;

			string strAttendeeSQL="DELETE FROM CampaignAttendees WHERE CampaignID = @CampaignID";
			SqlCommand sqlAttendeeCmd=new SqlCommand();
			sqlAttendeeCmd.CommandText=strAttendeeSQL;
			sqlAttendeeCmd.Connection=this.sqlConn ; 
			sqlAttendeeCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
			sqlAttendeeCmd.Parameters["@CampaignID"].Value=this.ID;

			try
			{
				// Step one removes the campaign row and commits before the document rows are
				// touched.
				sqlCmd.Connection.Open();
				myTrans = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTrans;
				sqlCmd.ExecuteNonQuery();
				myTrans.Commit();

				// Each step opens the shared connection again, so it must be closed between steps
				// or Open would throw.
				if ((this.sqlConn.State == ConnectionState.Closed)==false)
				{
					this.sqlConn.Close ( );
				}

				sqlDocCmd.Connection.Open();
				myDocTrans = sqlDocCmd.Connection.BeginTransaction();
				sqlDocCmd.Transaction=myDocTrans;
				sqlDocCmd.ExecuteNonQuery();
				myDocTrans.Commit();

				if ((this.sqlConn.State == ConnectionState.Closed)==false)
				{
					this.sqlConn.Close ( );
				}

				// The attendee delete runs without a transaction and takes effect as soon as it
				// executes. The connection is left open afterwards.
				sqlAttendeeCmd.Connection.Open();
				sqlAttendeeCmd.ExecuteNonQuery();				

				Cursor.Current = Cursors.Default;		
			}
			catch(SqlException err)
			{
				// A committed transaction reports a null Connection, so only a transaction that is
				// still pending is rolled back. For example, if the document delete fails, only
				// myDocTrans is rolled back, and the campaign delete stays committed.
				if(myTrans!=null && myTrans.Connection!=null) myTrans.Rollback();
				if(myDocTrans!=null && myDocTrans.Connection!=null) myDocTrans.Rollback();
				Cursor.Current = Cursors.Default; 
				this.ErrorMsg = err.ToString();
				sqlCmd.Dispose();
				if(myTrans!=null) myTrans.Dispose();
				sqlDocCmd.Dispose();
				if(myDocTrans!=null) myDocTrans.Dispose();
				return false;
			}
			finally
			{
				sqlCmd.Dispose();
				if(myTrans!=null) myTrans.Dispose();
				sqlDocCmd.Dispose();
				if(myDocTrans!=null) myDocTrans.Dispose();
			}
			return true;
		}


		/// <summary>
		/// Returns a reader over every row and column of strTable, or null after a SqlException.
		/// The reader keeps the shared connection open, so the caller must close it.
		/// </summary>
		public SqlDataReader FetchData(string strTable)
		{
			Cursor.Current = Cursors.WaitCursor; 

			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}

			// The table name is concatenated into the SQL text, so strTable must be a valid table
			// or view name.
			string strSQL="SELECT * FROM " + strTable;

			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;	
			sqlCmd.Connection=this.sqlConn ; 
			try
			{
				sqlCmd.Connection.Open();

				SqlDataReader sqlRdr=null;
				sqlRdr=sqlCmd.ExecuteReader();
				Cursor.Current = Cursors.Default;
				sqlCmd.Dispose ( ) ;
				return sqlRdr;
			}
			catch(SqlException err)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg=err.ToString();
				sqlCmd.Dispose ( ) ;
				return null;
			}
		}

		/// <summary>
		/// function to load the campaign fields based on ID
		/// </summary>
		/// <param name="strTable">table name</param>
		/// <param name="strCode">not used</param>
		public void  FetchData(string strTable,string strCode)
		{
			Cursor.Current = Cursors.WaitCursor; 

			if ((this.sqlConn.State == ConnectionState.Closed)==false) 
			{this.sqlConn.Close ( );}	

			// Only the table name varies; the row is always chosen by the ID property. The
			// assignments below expect campaign columns.
			string strSQL="SELECT * FROM " + strTable + " WHERE ID = @ID ";

			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;	
			sqlCmd.Connection=this.sqlConn ; 
			sqlCmd.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
			sqlCmd.Parameters["@ID"].Value=this.ID;
			try
			{
				sqlCmd.Connection.Open();
					
				SqlDataReader sqlRdr=null;
				sqlRdr=sqlCmd.ExecuteReader();
				if( sqlRdr == null )
					return;
				
				// Fill the fields from the columns of the reader
				while(sqlRdr.Read())
				{
					// Every returned row is copied into the properties, so the last row wins. If
					// no row has this ID, every property keeps its previous value.
					this.CampName=sqlRdr["CampName"].ToString();
					this.RefNo=sqlRdr["RefNo"].ToString();
					// A NULL CampTypeID becomes 0; any other value must be an integer string.
					if(sqlRdr["CampTypeID"].ToString().Trim()!="")
						this.CampType=Convert.ToInt32(sqlRdr["CampTypeID"].ToString());
					else
						this.CampType=0;
					this.Description=sqlRdr["Description"].ToString();
					this.Services = sqlRdr["Services"].ToString();
					// If any of OfficeID, PartnerID, DeptID, ManagerID, TargetVal, TargetNo or
					// Costs is NULL, ToString gives an empty string and Convert throws
					// FormatException. The handler below catches only SqlException, so that
					// exception reaches the caller.
					this.Office=Convert.ToInt32(sqlRdr["OfficeID"].ToString());
					this.Partner=Convert.ToInt32(sqlRdr["PartnerID"].ToString());
					this.Dept=Convert.ToInt32(sqlRdr["DeptID"].ToString());
					this.Manager=Convert.ToInt32(sqlRdr["ManagerID"].ToString());
					// A NULL date leaves the existing StartDate or FinishDate unchanged. It is not
					// reset to the default.
					if(sqlRdr["StartDate"].ToString().Trim() != "")
					{
						this.StartDate=sqlRdr.GetDateTime(sqlRdr.GetOrdinal("StartDate"));
					}
					if(sqlRdr["FinishDate"].ToString().Trim() != "")
					{
						this.FinishDate=sqlRdr.GetDateTime(sqlRdr.GetOrdinal("FinishDate"));
					}
					this.TargetVal=Convert.ToDouble(sqlRdr["TargetVal"].ToString());
					this.TargetNo=Convert.ToInt32(sqlRdr["TargetNo"].ToString());
					this.Costs=Convert.ToDouble(sqlRdr["Costs"].ToString());
				}

				// The reader and the connection stay open here. The Close at the start of the next
				// database call releases them.
				Cursor.Current = Cursors.Default;
				sqlCmd.Dispose ( ) ;
			}
			catch(SqlException err)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg=err.ToString();
				sqlCmd.Dispose ( ) ;
			}
		}

		/// <summary>
		/// function to update campaignid in document which is currently uploaded in new mode
		/// </summary>
		/// <returns></returns>
		public bool UpdateCampainID()
		{
			Cursor.Current = Cursors.WaitCursor; 

			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	

			// Moves document rows from the temporary RefID onto the real campaign ID. For example,
			// with RefID 12345 and intDetailCampId 42, every CampaignDoc row with CampaignID 12345
			// gets CampaignID 42.
			string strSQL="UPDATE CampaignDoc SET CampaignID=@CampaignID ";
			strSQL += "WHERE CampaignID=@RefID";

			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;	
			sqlCmd.Connection=this.sqlConn ; 
			SqlTransaction myTransaction=null;
			try
			{
				sqlCmd.Connection.Open();
				myTransaction = sqlCmd.Connection.BeginTransaction();
				sqlCmd.Transaction=myTransaction;
				sqlCmd.Parameters.Add(new SqlParameter("@RefID",SqlDbType.Int));
				sqlCmd.Parameters.Add(new SqlParameter("@CampaignID",SqlDbType.Int));
				sqlCmd.Parameters["@CampaignID"].Value=this.intDetailCampId;
				sqlCmd.Parameters["@RefID"].Value=this.RefID;
				sqlCmd.ExecuteNonQuery();
				myTransaction.Commit();
			}
			catch(SqlException err)
			{
				if(myTransaction!=null) myTransaction.Rollback();
				ErrorMsg=err.ToString();
				sqlCmd.Dispose ( ) ;
				if(myTransaction!=null) myTransaction.Dispose ( );
				return false;
			}
			finally
			{
				sqlCmd.Dispose ( ) ;
				if(myTransaction!=null) myTransaction.Dispose ( );
				Cursor.Current = Cursors.Default; 
			}
			return true;
		}

		/// <summary>
		/// function to get campaign id ( campaign id for those records which are created in new status ) 
		/// </summary>
		/// <returns></returns>
		public int GetCampID()
		{
			// Finds the ID of the Campaign row carrying this RefID, stores it in intDetailCampId
			// and also returns it. UpdateCampainID depends on that stored value.
			Cursor.Current = Cursors.WaitCursor; 

			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	

			string strSQL="SELECT ID AS CNT FROM Campaign WHERE RefId= @RefId";
			
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;	
			sqlCmd.Connection=this.sqlConn ; 
			// Reset first, so a failed Open returns 0 instead of an earlier result.
			intDetailCampId = 0;
			try
			{
				sqlCmd.Connection.Open();
				sqlCmd.Parameters.Add(new SqlParameter("@RefId",SqlDbType.Int));
				sqlCmd.Parameters["@RefId"].Value=this.RefID;
			}
			catch(SqlException err)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = err.Message;
				sqlCmd.Dispose ( ) ;
				return intDetailCampId;
			}

			SqlDataReader sqlRdr=null;
			// ExecuteReader runs outside the try block, so a SqlException raised here goes to the
			// caller. A NULL ID in the first row becomes 1, while an ID such as 42 is returned as
			// 42.
			sqlRdr = sqlCmd.ExecuteReader();
			// Only the first row is read. If the RefID matches no campaign, the ID stays 0.
			if (!sqlRdr.Read())
				intDetailCampId=0;
			else if (sqlRdr["CNT"].ToString().Trim() == "")
				intDetailCampId=1;
			else
				intDetailCampId=Convert.ToInt32(sqlRdr["CNT"].ToString());
					
			sqlRdr.Close();
			sqlCmd.Dispose ( ) ;
			Cursor.Current = Cursors.Default; 
			return intDetailCampId ;
		}

		/// <summary>
		/// function to get campaign id ( campaign id for those records which are created in new status ) 
		/// </summary>
		/// <returns></returns>
		public void GetCampaignID()
		{
			// Does the same lookup as GetCampID but only stores the result in intDetailCampId,
			// which suits callers that go straight on to UpdateCampainID.
			Cursor.Current = Cursors.WaitCursor; 

			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	

			string strSQL="SELECT ID AS CNT FROM Campaign WHERE RefId= @RefId";
			
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;	
			sqlCmd.Connection=this.sqlConn ; 
			intDetailCampId = 0;
			try
			{
				sqlCmd.Connection.Open();
				sqlCmd.Parameters.Add(new SqlParameter("@RefId",SqlDbType.Int));
				sqlCmd.Parameters["@RefId"].Value=this.RefID;
			}
			catch(SqlException err)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = err.Message;
				sqlCmd.Dispose ( ) ;
				return;
			}

			SqlDataReader sqlRdr=null;
			sqlRdr = sqlCmd.ExecuteReader();
			if (!sqlRdr.Read())
				intDetailCampId=0;
			else if (sqlRdr["CNT"].ToString().Trim() == "")
				intDetailCampId=1;
			else
				intDetailCampId=Convert.ToInt32(sqlRdr["CNT"].ToString());
					
			sqlRdr.Close();
			sqlCmd.Dispose ( ) ;
			Cursor.Current = Cursors.Default; 
		}

		//**************...........Validation functions...........******************/


		/// <summary>
		/// function to check whether campaign is referenced or not
		/// </summary>
		/// <returns></returns>
		public bool IsTransactionExist()
		{
			// Checks Client first, then Communication. The first table with a row whose CampaignId
			// equals ID sets ValidationMessage and returns true; false means neither table
			// references the campaign.
			if (IsCampaignExists ("Client", "CampaignId", ID) == true)
			{
				ValidationMessage = @"This Campaign Name has reference in Clients, cannot delete";
				return true;
			}
			else if (IsCampaignExists ("Communication", "CampaignId", ID) == true)
			{
				ValidationMessage = @"This Campaign Name has reference in Communications, cannot delete";
				return true;
			}
			return false;

		}

		/// <summary>
		/// function to check whether campaign id is exit or not
		/// </summary>
		/// <returns></returns>
		private bool IsCampaignExists (string strTableName,string strFieldName,int intID)
		{
			// Counts the rows of strTableName whose strFieldName equals the ID property, and
			// returns true when the count is above 0.
			int intTableRecordCount =0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}
			
			//create command blcok
			string strSQL="";
			// The table and column names are concatenated into the SQL text, so both must be valid
			// identifiers.
			strSQL = "SELECT COUNT(ID) AS CNT from " 	+ strTableName 
					+ " Where "  + strFieldName + " = @ID";
			
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText	=	strSQL;
			sqlCmd.Connection	=	this.sqlConn ; 

			//add parametwrs
			sqlCmd.Parameters.Add(new SqlParameter("@Id",SqlDbType.Int));
			// The value bound here is the ID property, not the intID argument.
			sqlCmd.Parameters["@Id"].Value=this.ID;

			try
			{
				//open database and execute the query
				sqlCmd.Connection.Open();
				SqlDataReader sqlRdr =null;
				sqlRdr=sqlCmd.ExecuteReader();
				if (sqlRdr != null )
				{
					while (sqlRdr.Read())
					{
						intTableRecordCount = Convert.ToInt32(sqlRdr["CNT"].ToString());
					}
					sqlRdr.Close();
					sqlCmd.Dispose();

					if (intTableRecordCount>0)
						return true;
					else
						return false;
				}
			}
			catch(SqlException sqlEX)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlEX.Message;
				sqlCmd.Dispose();
				// On a SqlException the campaign is reported as not referenced, with the cause in
				// ErrorMsg.
				return  false;
			}
			finally
			{
				sqlCmd.Dispose();
			}
			return true;

		}

		/// <summary>
		/// function to get maximum record id from the respective table
		/// </summary>
		/// <returns></returns>
		public int GetMaxID()
		{
			// Returns the largest Campaign ID. For example, with IDs 3 and 7 it returns 7. An
			// empty table gives a NULL maximum, intID stays 0, and -1 is returned; a SqlException
			// also yields -1.
			int intID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			strSQL = "SELECT Max(ID) AS CNT from Campaign ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 

			try
			{
				sqlCmd.Connection.Open();
				SqlDataReader sqlRdr=null;
				sqlRdr=sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						if(sqlRdr["CNT"].ToString().Trim() != "")
							intID=Convert.ToInt32(sqlRdr["CNT"].ToString());
					}
					sqlRdr.Close();
					sqlCmd.Dispose();

					if (intID>0)
						return intID;
					else
						return -1;
				}
			}
			catch(SqlException err)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = err.Message;
				sqlCmd.Dispose();
				return -1;
			}
			finally
			{
				sqlCmd.Dispose();
			}
			return intID ;
		}

		//get partner name based on staff carry out id
		public string GetPartner(int intStaffID)
		{
			// Two lookups in turn: the staff member's PartnerID, then that partner's name through
			// GetStaffName. If no staff row matches, PartnerID stays 0 and the name lookup runs
			// for ID 0.
			string strName="";
			int intPID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			strSQL = "SELECT PartnerID from Staff where ID = @ID ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			
			sqlCmd.Parameters.Add(new SqlParameter("@Id",SqlDbType.Int));
			sqlCmd.Parameters["@Id"].Value=intStaffID;
			try
			{
				
				sqlCmd.Connection.Open();
				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						intPID=Convert.ToInt32(sqlRdr["PartnerID"].ToString());
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
				strName = GetStaffName(intPID);
			}
			catch(Exception ex)
			{
				// This catch takes every exception, including a FormatException from a NULL
				// PartnerID, so any failure returns whatever strName holds at that point (empty
				// unless the name lookup already finished) and records the details in ErrorMsg.
				ErrorMsg = ex.ToString();
			}
			return strName;
		}

		//function to get staff Name based on Staff id
		private string GetStaffName(int iStaffID)
		{
			// Returns the Name of the last matching Staff row, or an empty string when there is no
			// match or an error occurs. It may leave the shared connection open, which the
			// caller's next method handles.
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
			string strStaffName="";
		
			strSQL = "SELECT Name from Staff where ID = @ID";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 

			//add parameters
			sqlCmd.Parameters.Add(new SqlParameter("@Id",SqlDbType.Int));
			sqlCmd.Parameters["@Id"].Value=iStaffID;

			try
			{
				sqlCmd.Connection.Open();
				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						strStaffName=sqlRdr["Name"].ToString();
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return strStaffName;
		}

		//get partner code and name based on staff carry out id
		public string GetPartnerCodeAndName(int intStaffID)
		{
			// Same path as GetPartner, except that the second lookup returns the partner's code
			// together with the name.
			string strName="";
			int intPID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			strSQL = "SELECT PartnerID from Staff where ID = @ID ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			
			sqlCmd.Parameters.Add(new SqlParameter("@Id",SqlDbType.Int));
			sqlCmd.Parameters["@Id"].Value=intStaffID;
			try
			{
				sqlCmd.Connection.Open();

				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						intPID=Convert.ToInt32(sqlRdr["PartnerID"].ToString());
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
				strName = GetStaffCodeAndName(intPID);
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return strName;
		}

		//function to get staff Code and Name based on Staff id
		private string GetStaffCodeAndName(int iStaffID)
		{
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
			string strStaffCode="";
			string strStaffName="";
			string strStaffCodeName="";
		
			// Code and Name come from the same Staff row.
			strSQL = "SELECT Code,Name from Staff where ID = @ID";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 

			//add parameters
			sqlCmd.Parameters.Add(new SqlParameter("@Id",SqlDbType.Int));
			sqlCmd.Parameters["@Id"].Value=iStaffID;

			try
			{
				sqlCmd.Connection.Open();
				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						strStaffCode=sqlRdr["Code"].ToString();
						strStaffName=sqlRdr["Name"].ToString();
						// Each value is trimmed and the two are joined with four spaces. For
						// example, Code "P01 " and Name " Partner A" give "P01    Partner A".
						strStaffCodeName = strStaffCode.Trim() + "    " + strStaffName.Trim();
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return strStaffCodeName;
		}

		//function to get ID from its values
		public int GetID(string strTableName,string strFiledName,string strFieldValue)
		{
			// Generic lookup that returns the ID of the last row whose strFiledName equals
			// strFieldValue, compared as VarChar. It returns 0 if no row matches or any exception
			// occurs.
			int intID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			// Table and column names are concatenated into the SQL text; only the value is sent as
			// a parameter.
			strSQL = "SELECT ID From " + strTableName + " where " + strFiledName + " = @FieldValue ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			//add parameters
			sqlCmd.Parameters.Add(new SqlParameter("@FieldValue",SqlDbType.VarChar));
			sqlCmd.Parameters["@FieldValue"].Value=strFieldValue;
			try
			{
				sqlCmd.Connection.Open();

				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						intID=Convert.ToInt32(sqlRdr["ID"].ToString());
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return intID;
		}


		// function to get ID from its values
		public int GetIDFromClientName(string strName)
		{
			// Finds a client through its Name row. If several clients share the name, the last row
			// read wins; if none does, 0 is returned.
			int intID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			strSQL = "SELECT C.ID From Client C,Name N where C.NameID=N.ID and N.Name=@Name ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			//add parameters
			sqlCmd.Parameters.Add(new SqlParameter("@Name",SqlDbType.VarChar));
			sqlCmd.Parameters["@Name"].Value=strName;
			try
			{
				sqlCmd.Connection.Open();

				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						intID=Convert.ToInt32(sqlRdr["ID"].ToString());
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return intID;
		}

		// function to get ID from its values
		public int GetIDFromContactName(string strName)
		{
			// Finds the contact with this name that belongs to the client in intClientID, matched
			// through Contact.RefID. InsertData and UpdateData call it for attendees before their
			// own connection handling.
			int intID=0;
			if ((this.sqlConn.State == ConnectionState.Closed)==false) {this.sqlConn.Close ( );}	
			string strSQL="";
		
			strSQL = "SELECT C.ID From Contact C,Name N where C.NameID=N.ID and N.Name=@Name and C.RefID=@RefID ";
			SqlCommand sqlCmd=new SqlCommand();
			sqlCmd.CommandText=strSQL;
			sqlCmd.Connection=this.sqlConn ; 
			//add parameters
			sqlCmd.Parameters.Add(new SqlParameter("@Name",SqlDbType.VarChar));
			sqlCmd.Parameters["@Name"].Value=strName;
			sqlCmd.Parameters.Add(new SqlParameter("@RefID",SqlDbType.Int));
			sqlCmd.Parameters["@RefID"].Value=this.intClientID;
			try
			{
				sqlCmd.Connection.Open();

				SqlDataReader sqlRdr=null;
				sqlRdr= sqlCmd.ExecuteReader();
				if( sqlRdr != null )
				{
					while(sqlRdr.Read())
					{
						intID=Convert.ToInt32(sqlRdr["ID"].ToString());
					}
				}
				sqlRdr.Close();
				sqlCmd.Dispose();
			}
			catch(Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
			return intID;
		}
	}

	
}
