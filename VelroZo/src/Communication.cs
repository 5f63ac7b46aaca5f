/*
 * Holds one communication record as a mutable object with a private field and a public property
 * for each column. The constructor sets the "no date" sentinel and then calls InitDatabaseFields,
 * which puts most fields back to defaults: empty strings, zero numbers, the sentinel date and a
 * few fixed flag values. The SQL connection, reader, command and transaction fields share the
 * object with the record values; the constructor sets only the transaction, to null.
 * InitDatabaseFields leaves some fields alone, such as the WIP amounts, CallTypeSync,
 * EmailContactName and arrColumns. Those keep their values across a reset.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace VelroZo
{
  public partial class Communication
  {
    /// <summary>
    /// Database objects sit next to the record values, so one instance carries both its data and
    /// its connection state; of these, the constructor sets only objTransaction, to null.
    /// </summary>
    private SqlDataReader objReader;
    private SqlConnection objConnection;
    private string strSQL;
    private SqlCommand objCommand;
    private SqlTransaction objTransaction;

    /// <summary>
    /// Sentinel meaning "no date", set in the constructor to 1 January of year 1; every DateTime
    /// field starts from it after a reset, so callers test against this value rather than against
    /// null.
    /// </summary>
    private DateTime dtNull;

    /// <summary>
    /// One Random per instance, created once in the constructor rather than per use.
    /// </summary>
    private System.Random RandomNumber;

    private string strErrMsg;
    private string strErrType;
    private int intID;
    private int intRefID;
    private string strMessageID;
    private int intStaffID;
    private string strCommType;
    private string strDirection;
    private DateTime dtStartDate;
    private string strStartTime;
    private int intIndexYear;
    private string strPublished;
    private DateTime dtEndDate;
    private DateTime dtFollowupDate;
    private string strEndTime;
    private string strPriority;
    private string strFromAddress;
    private string strToAddress;
    private string strCCAddress;
    private string strBCCAddress;
    private string strRecipients;
    private string strHasAttachment;
    private string strPlainText;
    private string strReadFlag;
    private string strAssignToReadFlag;
    private string strIsNew;
    private string strAssignToIsNew;
    private string strSubject;
    private string strDocumentFile;
    private string strBody;
    private string strBodyText;
    private string strAttachments;
    private int intCampaignID;
    private string strCampaignName;
    private string strStage;
    private string strWeighting;
    private string strCallType;
    private int intCallTypeID;
    private int intAssignToID;
    private string strAssignTo;
    private bool boolHistory;
    private bool boolSendToHistory;
    private string strCommStatus;
    private string strCommDept;
    private int intCommStatusID;
    private string strStatus;
    private int intClientID;
    private string strClientName;
    private string strClientNameWithCode;
    private int intJobID;
    private string strJobName;
    private string strContact;
    private string strMailSize;
    private string strCallNumber;
    private string strCallBackNumber;
    private int intSupplierID;
    private string strSupplierName;
    private string strInterest;
    private string strOtherRef;
    private int intRecdByStaffID;
    private string strRecdByStaffName;
    private int intForWhomStaffID;
    private string strForWhomStaffName;
    private int intTakenByStaffID;
    private string strTakenByStaffName;
    private string strCompleted;
    private string strCommunicationFor;
    private DateTime dtCompletedOn;
    private int intCreatedBy;
    private int intOwnerID;
    private string strIndexOn;
    private string strArchiveFlag;
    private DateTime dtCreatedOn;
    private int intLastChangedBy;
    private DateTime dtLastChangedOn;
    private string strStaffID;
    private string strIsReadReceipt;
    private bool boolAssignToHistory;
    private string strIncidentNo;
    private string strIncidentDescription;
    private int intCallSubTypeID;
    private string strIssue;
    private string strTaskID;
    private string strQuery;
    private string strSolution;
    private string strDescription;
    private string strAddToKB;
    private string strGTAUsed;
    private string strDataRequested;
    private string strDeveloperRequired;
    private string strAddedToTaskManager;
    private string strCallTypeSync;
    private string strEmailContactName;

    /// <summary>
    /// Resets the record to a blank state so one instance can be reused for another row; it reads
    /// dtNull, so it assumes the constructor has already assigned it. It does not touch
    /// CallTypeSync, EmailContactName, WIPID, CostID, ActivityID, RateID, Unit, RateAmount, Amount,
    /// arrColumns or the SQL objects, which keep whatever they held.
    /// </summary>
    public void InitDatabaseFields()
    {
      // Locals hold the blank value for each type, so every field of that type gets the same
      // value: 0, the dtNull date, or "".
      int intNull = 0;
      DateTime dtDateTimeNull = this.dtNull;
      string strNull = "";
      this.strErrMsg = strNull;
      this.strErrType = strNull;

      this.intID = intNull;
      this.intRefID = intNull;
      this.strMessageID = strNull;
      this.intStaffID = intNull;
      this.strCommType = strNull;
      this.strDirection = strNull;
      this.dtStartDate = dtDateTimeNull;
      this.strStartTime = strNull;
      this.intIndexYear = intNull;
      this.strPublished = strNull;
      this.dtEndDate = dtDateTimeNull;
      this.dtFollowupDate = dtDateTimeNull;
      this.strEndTime = strNull;
      this.strPriority = strNull;
      this.strFromAddress = strNull;
      this.strToAddress = strNull;
      this.strCCAddress = strNull;
      this.strBCCAddress = strNull;
      this.strRecipients = strNull;
      this.strHasAttachment = strNull;
      this.strPlainText = strNull;
      this.strReadFlag = strNull;
      // A few flags are given set values instead of empty ones, and the two styles differ: read
      // flags use "N" while the "is new" flags use "Yes", so code that tests these fields must
      // compare against the matching form.
      this.strAssignToReadFlag = "N";
      this.strIsNew = "Yes";
      this.strAssignToIsNew = "Yes";
      this.strSubject = strNull;
      this.strDocumentFile = strNull;
      this.strBody = strNull;
      this.strBodyText = strNull;
      this.strAttachments = strNull;
      this.intCampaignID = intNull;
      this.strCampaignName = strNull;
      this.strStage = strNull;
      this.strWeighting = strNull;
      this.strCallType = strNull;
      this.intCallTypeID = intNull;
      this.intAssignToID = intNull;
      this.strAssignTo = strNull;
      // The three history booleans all start false; they have no empty-string form like the text
      // flags.
      this.boolHistory = false;
      this.boolAssignToHistory = false;
      this.boolSendToHistory = false;
      this.strCommStatus = strNull;
      this.strCommDept = strNull;
      this.intCommStatusID = intNull;
      this.strStatus = strNull;
      this.intClientID = intNull;
      this.strClientName = strNull;
      this.strClientNameWithCode = strNull;
      this.intJobID = intNull;
      this.strJobName = strNull;
      this.strContact = strNull;
      this.strMailSize = strNull;
      this.strCallNumber = strNull;
      this.strCallBackNumber = strNull;
      this.intSupplierID = intNull;
      this.strSupplierName = strNull;
      this.strInterest = strNull;
      this.strOtherRef = strNull;
      this.intRecdByStaffID = intNull;
      this.strRecdByStaffName = strNull;
      this.intForWhomStaffID = intNull;
      this.strForWhomStaffName = strNull;
      this.intTakenByStaffID = intNull;
      this.strTakenByStaffName = strNull;
      this.strCompleted = strNull;
      this.strCommunicationFor = strNull;
      this.dtCompletedOn = dtDateTimeNull;
      this.intCreatedBy = intNull;
      this.dtCreatedOn = dtDateTimeNull;
      this.intLastChangedBy = intNull;
      this.dtLastChangedOn = dtDateTimeNull;
      // These fields are declared further down with initializers of 0; setting them here again
      // puts them back to 0 when a reset happens after construction.
      this.intWIPRefID = 0;
      this.dblCampaignValue = 0;
      this.strIndexOn = strNull;
      this.strArchiveFlag = strNull;
      this.strStaffID = strNull;
      this.strIsReadReceipt = "N";
      // intDivNumber, strNotes and intFolderID also have field initializers, and are reset here so
      // a reused instance does not carry the last row's values.
      this.intDivNumber = intNull;
      this.strNotes = strNull;
      this.intFolderID = 0;
      this.strIncidentNo = strNull;
      this.strIncidentDescription = strNull;
      this.intCallSubTypeID = intNull;
      this.strIssue = strNull;
      this.strTaskID = strNull;
      this.strQuery = strNull;
      this.strSolution = strNull;
      this.strDescription = strNull;
      this.strAddToKB = strNull;
      this.strGTAUsed = strNull;
      this.strDataRequested = strNull;
      this.strDeveloperRequired = strNull;
      this.strAddedToTaskManager = strNull;
    }


    //Properties
    public string DeveloperRequired
    {
      get{return strDeveloperRequired;}
      set{strDeveloperRequired = value;}
    }
    public string AddedToTaskManager
    {
      get { return strAddedToTaskManager; }
      set { strAddedToTaskManager = value; }
    }
    public string DataRequested
    {
      get{return strDataRequested;}
      set{strDataRequested = value;}
    }
    public string GTAUsed
    {
      get{return strGTAUsed;}
      set{strGTAUsed = value;}
    }
    public string Issue
    {
      get{return strIssue;}
      set{strIssue = value;}
    }
    public string TaskID
    {
      get{return strTaskID;}
      set{strTaskID = value;}
    }
    public string Query
    {
      get{return strQuery;}
      set{strQuery = value;}
    }
    public string Solution
    {
      get{return strSolution;}
      set{strSolution = value;}
    }
    public string AddToKB
    {
      get{return strAddToKB;}
      set{strAddToKB = value;}
    }
    public string Description
    {
      get{return strDescription;}
      set{strDescription = value;}
    }
    public string Notes
    {
      get{return strNotes;}
      set{strNotes = value;}
    }
    public int DivNumber
    {
      get{return intDivNumber;}
      set{intDivNumber = value;}
    }
    /// <summary>
    /// strCallTypeSync has no initializer and is not reset by InitDatabaseFields, so it reads null
    /// until assigned and keeps its value across resets.
    /// </summary>
    public string CallTypeSync
    {
      get{return this.strCallTypeSync;}
      set{this.strCallTypeSync = value;}
    }
    /// <summary>
    /// Exposes the string field strStaffID, which is separate from the int behind StaffID; setting
    /// one does not change the other.
    /// </summary>
    public string StaffIDIN
    {
      get{return this.strStaffID;}
      set{this.strStaffID = value;}
    }
    /// <summary>
    /// ErrorMsg and ErrorType are cleared to empty by InitDatabaseFields, so an empty value after a
    /// reset means no error has been recorded since.
    /// </summary>
    public string ErrorMsg
    {
      get{return this.strErrMsg;}
      set{this.strErrMsg = value;}
    }
    public string ErrorType
    {
      get{return this.strErrType;}
      set{this.strErrType = value;}
    }

    public int ID
    {
      get{return this.intID;}
      set{this.intID = value;}
    }
    public int RefID
    {
      get{return this.intRefID;}
      set{this.intRefID = value;}
    }
    public string MessageID
    {
      get{return this.strMessageID;}
      set{this.strMessageID = value;}
    }
    public int StaffID
    {
      get{return this.intStaffID;}
      set{this.intStaffID = value;}
    }
    public string CommType
    {
      get{return this.strCommType;}
      set{this.strCommType = value;}
    }
    public string Direction
    {
      get{return this.strDirection;}
      set{this.strDirection = value;}
    }
    /// <summary>
    /// After a reset StartDate, EndDate, FollowupDate, CompletedOn, CreatedOn and LastChangedOn all
    /// equal dtNull (year 1), not DateTime.Now; times of day are held separately as strings in
    /// StartTime and EndTime.
    /// </summary>
    public DateTime StartDate
    {
      get{return this.dtStartDate;}
      set{this.dtStartDate = value;}
    }
    public string StartTime
    {
      get{return this.strStartTime;}
      set{this.strStartTime = value;}
    }
    public int IndexYear
    {
      get{return this.intIndexYear;}
      set{this.intIndexYear = value;}
    }
    public string Published
    {
      get{return this.strPublished;}
      set{this.strPublished = value;}
    }
    public DateTime EndDate
    {
      get{return this.dtEndDate;}
      set{this.dtEndDate = value;}
    }
    public DateTime FollowupDate
    {
      get{return this.dtFollowupDate;}
      set{this.dtFollowupDate = value;}
    }
    public string EndTime
    {
      get{return this.strEndTime;}
      set{this.strEndTime = value;}
    }
    public string Priority
    {
      get{return this.strPriority;}
      set{this.strPriority = value;}
    }
    public string FromAddress
    {
      get{return this.strFromAddress;}
      set{this.strFromAddress = value;}
    }
    public string ToAddress
    {
      get{return this.strToAddress;}
      set{this.strToAddress = value;}
    }
    public string CCAddress
    {
      get{return this.strCCAddress;}
      set{this.strCCAddress = value;}
    }
    public string BCCAddress
    {
      get{return this.strBCCAddress;}
      set{this.strBCCAddress = value;}
    }
    /// <summary>
    /// Write-only: callers can set strRecipients but cannot read it back through this property.
    /// </summary>
    public string Recipients
    {
      set{this.strRecipients = value;}
    }
    public string HasAttachment
    {
      get{return this.strHasAttachment;}
      set{this.strHasAttachment = value;}
    }
    public string PlainText
    {
      get{return this.strPlainText;}
      set{this.strPlainText = value;}
    }
    /// <summary>
    /// ReadFlag starts empty after a reset, unlike AssignToReadFlag which starts as "N", so the two
    /// flags cannot be compared directly after InitDatabaseFields.
    /// </summary>
    public string ReadFlag
    {
      get{return this.strReadFlag;}
      set{this.strReadFlag = value;}
    }
    public string AssignToReadFlag
    {
      get{return this.strAssignToReadFlag;}
      set{this.strAssignToReadFlag = value;}
    }
    /// <summary>
    /// IsNew and AssignToIsNew both start as "Yes" after a reset.
    /// </summary>
    public string IsNew
    {
      get{return this.strIsNew;}
      set{this.strIsNew = value;}
    }
    public string AssignToIsNew
    {
      get{return this.strAssignToIsNew;}
      set{this.strAssignToIsNew = value;}
    }
    public string Subject
    {
      get{return this.strSubject;}
      set{this.strSubject = value;}
    }
    public string DocumentFile
    {
      get{return this.strDocumentFile;}
      set{this.strDocumentFile = value;}
    }
    public string Body
    {
      get{return this.strBody;}
      set{this.strBody = value;}
    }
    public string BodyText
    {
      get{return this.strBodyText;}
      set{this.strBodyText = value;}
    }
    public string Attachments
    {
      get{return this.strAttachments;}
      set{this.strAttachments = value;}
    }
    public int CampaignID
    {
      get{return this.intCampaignID;}
      set{this.intCampaignID = value;}
    }
    public string CampaignName
    {
      get{return this.strCampaignName;}
      set{this.strCampaignName = value;}
    }
    public string Stage
    {
      get{return this.strStage;}
      set{this.strStage = value;}
    }
    public string Weighting
    {
      get{return this.strWeighting;}
      set{this.strWeighting = value;}
    }
    /// <summary>
    /// CallType has a getter only, so callers set CallTypeID instead; within this class
    /// InitDatabaseFields is the only code here that writes strCallType, giving "".
    /// </summary>
    public string CallType
    {
      get{return this.strCallType;}
    }
    public int CallTypeID
    {
      get{return this.intCallTypeID;}
      set{this.intCallTypeID = value;}
    }
    /// <summary>
    /// Read-only like CallType: callers assign AssignToID, while the strAssignTo text is only
    /// cleared here.
    /// </summary>
    public string AssignTo
    {
      get{return this.strAssignTo;}
    }
    public int AssignToID
    {
      get{return this.intAssignToID;}
      set{this.intAssignToID = value;}
    }
    /// <summary>
    /// History, AssignToHistory and SendToHistory are three independent booleans; a reset sets all
    /// of them to false.
    /// </summary>
    public bool History
    {
      get{return this.boolHistory;}
      set{this.boolHistory = value;}
    }
    public bool AssignToHistory
    {
      get{return this.boolAssignToHistory;}
      set{this.boolAssignToHistory = value;}
    }
    public bool SendToHistory
    {
      get{return this.boolSendToHistory;}
      set{this.boolSendToHistory = value;}
    }
    public string CommStatus
    {
      get{return this.strCommStatus;}
      set{this.strCommStatus = value;}
    }
    public int CommStatusID
    {
      get{return this.intCommStatusID;}
      set{this.intCommStatusID = value;}
    }
    public string Status
    {
      get{return this.strStatus;}
      set{this.strStatus = value;}
    }
    public int ClientID
    {
      get{return this.intClientID;}
      set{this.intClientID = value;}
    }
    /// <summary>
    /// ClientName, ClientNameWithCode, JobName and SupplierName have getters only; callers set the
    /// matching ID properties, and the names are written in this class only by InitDatabaseFields.
    /// </summary>
    public string ClientName
    {
      get{return this.strClientName;}
    }
    public string ClientNameWithCode
    {
      get{return this.strClientNameWithCode;}
    }
    public int JobID
    {
      get{return this.intJobID;}
      set{this.intJobID = value;}
    }
    public string JobName
    {
      get{return this.strJobName;}
    }
    public int SupplierID
    {
      get{return this.intSupplierID;}
      set{this.intSupplierID = value;}
    }
    public string SupplierName
    {
      get{return this.strSupplierName;}
    }
    public string Contact
    {
      get{return this.strContact;}
      set{this.strContact = value;}
    }
    public string MailSize
    {
      get{return this.strMailSize;}
      set{this.strMailSize = value;}
    }
    public string CallNumber
    {
      get{return this.strCallNumber;}
      set{this.strCallNumber = value;}
    }
    public string CallBackNumber
    {
      get{return this.strCallBackNumber;}
      set{this.strCallBackNumber = value;}
    }
    public string Interest
    {
      get{return this.strInterest;}
      set{this.strInterest = value;}
    }
    public string OtherRef
    {
      get{return this.strOtherRef;}
      set{this.strOtherRef = value;}
    }
    public int RecdByStaffID
    {
      get{return this.intRecdByStaffID;}
      set{this.intRecdByStaffID = value;}
    }
    public string RecdByStaffName
    {
      get{return this.strRecdByStaffName;}
      set{this.strRecdByStaffName = value;}
    }
    public int ForWhomStaffID
    {
      get{return this.intForWhomStaffID;}
      set{this.intForWhomStaffID = value;}
    }
    public string ForWhomStaffName
    {
      get{return this.strForWhomStaffName;}
      set{this.strForWhomStaffName = value;}
    }
    public int TakenByStaffID
    {
      get{return this.intTakenByStaffID;}
      set{this.intTakenByStaffID = value;}
    }
    public string TakenByStaffName
    {
      get{return this.strTakenByStaffName;}
      set{this.strTakenByStaffName = value;}
    }
    public string Completed
    {
      get{return this.strCompleted;}
      set{this.strCompleted = value;}
    }
    public DateTime CompletedOn
    {
      get{return this.dtCompletedOn;}
      set{this.dtCompletedOn = value;}
    }
    public int CreatedBy
    {
      get{return this.intCreatedBy;}
      set{this.intCreatedBy = value;}
    }
    public DateTime CreatedOn
    {
      get{return this.dtCreatedOn;}
      set{this.dtCreatedOn = value;}
    }
    public int LastChangedBy
    {
      get{return this.intLastChangedBy;}
      set{this.intLastChangedBy = value;}
    }
    public DateTime LastChangedOn
    {
      get{return this.dtLastChangedOn;}
      set{this.dtLastChangedOn = value;}
    }
    /// <summary>
    /// Getter only; strCommunicationFor is written here only by InitDatabaseFields, which sets it
    /// to "".
    /// </summary>
    public string CommunicationFor
    {
      get{return this.strCommunicationFor;}
    }
    /// <summary>
    /// WIPID, CostID, ActivityID, RateID, Unit, RateAmount and Amount read fields that start at 0
    /// when the object is built but are not reset by InitDatabaseFields, so they keep prior values
    /// when an instance is reused.
    /// </summary>
    public int WIPID
    {
      get{return this.intWIPID;}
      set{this.intWIPID = value;}
    }
    public int CostID
    {
      get{return this.intCostID;}
      set{this.intCostID = value;}
    }
    public int ActivityID
    {
      get{return this.intActivityID;}
      set{this.intActivityID = value;}
    }
    public int RateID
    {
      get{return this.intRateID;}
      set{this.intRateID = value;}
    }
    public double Unit
    {
      get{return this.dblUnit;}
      set{this.dblUnit = value;}
    }
    public double RateAmount
    {
      get{return this.dblRateAmount;}
      set{this.dblRateAmount = value;}
    }
    public double Amount
    {
      get{return this.dblAmount;}
      set{this.dblAmount = value;}
    }
    /// <summary>
    /// WIPRefID and CampaignValue differ from the other WIP values: InitDatabaseFields puts them
    /// back to 0.
    /// </summary>
    public int WIPRefID
    {
      get{return this.intWIPRefID;}
      set{this.intWIPRefID = value;}
    }
    public double CampaignValue
    {
      get{return this.dblCampaignValue;}
      set{this.dblCampaignValue = value;}
    }
    public string IndexOn
    {
      get{return this.strIndexOn;}
      set{this.strIndexOn = value;}
    }
    public string ArchiveFlag
    {
      get{return this.strArchiveFlag;}
      set{this.strArchiveFlag = value;}
    }
    public string CommDept
    {
      get{return this.strCommDept;}
      set{this.strCommDept = value;}
    }
    /// <summary>
    /// IsReadReceipt is reset to "N", not to empty, matching the style of AssignToReadFlag.
    /// </summary>
    public string IsReadReceipt
    {
      get{return this.strIsReadReceipt;}
      set{this.strIsReadReceipt = value;}
    }
    /// <summary>
    /// strEmailContactName has no initializer and is not reset, so it reads null until first
    /// assigned.
    /// </summary>
    public string EmailContactName
    {
      get { return this.strEmailContactName; }
      set { this.strEmailContactName = value; }
    }
    /// <summary>
    /// Field initializers run before the constructor body, so these are already 0 when
    /// InitDatabaseFields runs; after that, only some of them are reset there.
    /// </summary>
    int intWIPID = 0;
    int intCostID = 0;
    int intActivityID = 0;
    int intRateID = 0;
    double dblUnit = 0;
    double dblRateAmount = 0;
    double dblAmount = 0;
    int intWIPRefID = 0;
    double dblCampaignValue = 0;

    /// <summary>
    /// A public ArrayList created once per instance; it is not cleared by InitDatabaseFields, so
    /// entries added earlier stay when the instance is reused.
    /// </summary>
    public System.Collections.ArrayList arrColumns = new ArrayList();
    int intFolderID = 0;
    int intDivNumber = 0;
    string strNotes = "";
    public int FolderID
    {
      get{return intFolderID;}
      set{intFolderID = value;}
    }


    /// <summary>
    /// Assigns dtNull before calling InitDatabaseFields, because that method copies dtNull into
    /// every date field. The value equals default(DateTime), so the order gives the same dates
    /// either way, but it matters if the sentinel changes.
    /// </summary>
    public Communication()
    {
      // Sets no connection, so Connection stays null until a caller assigns one.
      this.objTransaction = null;
      this.dtNull = new DateTime(1, 1, 1);
      this.RandomNumber = new Random();

      // A new instance therefore matches an instance that has just been reset, apart from the
      // fields InitDatabaseFields skips.
      InitDatabaseFields();
    }

    /// <summary>
    /// The connection is supplied by the caller and stored as-is; this class neither opens nor
    /// closes it here.
    /// </summary>
    public SqlConnection Connection
    {
      get{return this.objConnection;}
      set{this.objConnection = value;}
    }

    /// <summary>
    /// IncidentNo, IncidentDescription and CallSubTypeID are cleared by InitDatabaseFields, to "",
    /// "" and 0.
    /// </summary>
    public string IncidentNo
    {
      get{return this.strIncidentNo;}
      set{this.strIncidentNo = value;}
    }

    public string IncidentDescription
    {
      get{return this.strIncidentDescription;}
      set{this.strIncidentDescription = value;}
    }

    public int CallSubTypeID
    {
      get{return this.intCallSubTypeID;}
      set{this.intCallSubTypeID = value;}
    }
  }
}
