/*
 * Builds the text of WIP/fees, quotation, deadline and timesheet alerts in three forms: a full
 * email with greeting and sign-off, a "Multiple" fragment with a generic subject and no greeting,
 * and an SMS body. It also reads the stored connection settings, builds and test-opens a SQL
 * Server connection string, and hands the live connection to the shared RelateVariables,
 * RelateSettings and RelateFunctions holders. The form's buttons drive this. ConnectToDatabase
 * must succeed before GetData reopens objConnection, and the txt_Server and txt_Database boxes
 * change only after a successful connect or an OK from the change-database dialog.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;
using RelateControls;
using RelateCommon.Functions;

namespace AlertManager
{
	public partial class frmMain : Form
	{
		#region Construct method of different messages...
		/// <summary>
		/// strType "WIP" or "Fees" selects the wording, and any other value returns "" with
		/// strSubject unchanged. Both amounts pass through MakeRound, so a balance of 1234.567 and
		/// a limit of 1000 read "has a WIP Balance of 1234.57 which is above the WIP Budget of
		/// 1000." No comparison is made here, so the sentence says "above" for whatever values are
		/// passed.
		/// </summary>
		private string ConstructFeesWIPEmailBody(string strType, string strClientName, string strPartnerName, double dblLimit, double dblWIPBalance, ref string strSubject)
		{
			string strEmailBody = "";

			if (strType == "WIP")
			{
				strSubject = "WIP Balance Alert for " + strClientName;
				strEmailBody = "Dear " + strPartnerName + ",\n\n";
				strEmailBody = strEmailBody + strClientName + " has a WIP Balance of " + MakeRound(dblWIPBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + ". ";
				strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}
			else if (strType == "Fees")
			{
				strSubject = "Fees Balance Alert for " + strClientName;
				strEmailBody = "Dear " + strPartnerName + ",\n\n";
                strEmailBody = strEmailBody + strClientName + " has a Fees Balance of " + MakeRound(dblWIPBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + ". ";
                strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}

			return strEmailBody;

		}

		/// <summary>
		/// This is the same sentence as the single email, but the subject carries no client name
		/// and there is no greeting or sign-off. The fragment ends in two newlines. An unknown
		/// strType returns "" and leaves strSubject as it was.
		/// </summary>
		private string ConstructFeesWIPEmailBodyMultiple(string strType, string strClientName, string strPartnerName, double dblLimit, double dblWIPBalance, ref string strSubject)
		{
			string strEmailBody = "";

			if (strType == "WIP")
			{
				strSubject = "WIP Balance Alert";
				strEmailBody =  strEmailBody + strClientName + " has a WIP Balance of " + MakeRound(dblWIPBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + ". \n\n";
			}
			else if (strType == "Fees")
			{
				strSubject = "Fees Balance Alert";
				strEmailBody = strEmailBody + strClientName + " has a Fees Balance of " + MakeRound(dblWIPBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + ". \n\n";
			}

			return strEmailBody;

		}

		/// <summary>
		/// No branch on strType here: the subject is always "Quotation Alert" and the amount and
		/// actual are both rounded by MakeRound.
		/// </summary>
		private string ConstructQuotesEmailBodyMultiple(string strType, string strClientName, string strPartnerName, double dblAmount, double dblActual, ref string strSubject)
		{
			string strEmailBody = "";

			strSubject = "Quotation Alert";
			strEmailBody = strEmailBody + strClientName + " has a Quotation of " + MakeRound(dblAmount) + " which is above the Actual of " + MakeRound(dblActual) + ". \n\n";

			return strEmailBody;

		}
		/// <summary>
		/// The subject names the client, the greeting uses the partner's name, and the sign-off
		/// uses AccountName, as in the other single emails.
		/// </summary>
		private string ConstructQuotesEmailBody(string strType, string strClientName, string strPartnerName, double dblAmount, double dblActual, ref string strSubject)
		{
			string strEmailBody = "";

			strSubject = "Quotation Alert for " + strClientName;
			strEmailBody = "Dear " + strPartnerName + ",\n\n";
			strEmailBody = strEmailBody + strClientName + " has a Quotation of " + MakeRound(dblAmount) + " which is above the Actual of " + MakeRound(dblActual) + ". ";
			strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;

			return strEmailBody;

		}
		/// <summary>
		/// No subject is produced for SMS. The sentence has no closing full stop and ends in two
		/// newlines.
		/// </summary>
		private string ConstructQuotesSMSBody(string strType, string strClientName, string strPartnerName, double dblAmount, double dblActual)
		{
			string strEmailBody = "";

			strEmailBody = strClientName + " has a Quotation of " + MakeRound(dblAmount) + " which is above the Actual of " + MakeRound(dblActual) + "\n\n";

			return strEmailBody;

		}

		/// <summary>
		/// Like the email versions, only "WIP" and "Fees" produce text, and any other strType gives
		/// "".
		/// </summary>
		private string ConstructFeesWIPSMSBody(string strType, string strClientName, string strPartnerName, double dblLimit, double dblBalance)
		{
			string strEmailBody = "";

			if (strType == "WIP")
			{
				strEmailBody = strClientName + " has a WIP Balance of " + MakeRound(dblBalance) + " which is above the WIP Budget of " + MakeRound(dblLimit) + "\n\n";
			}
			else if (strType == "Fees")
			{
				strEmailBody = strEmailBody + strClientName + " has a Fees Balance of " + MakeRound(dblBalance) + " which is above the Fees Budget of " + MakeRound(dblLimit) + "\n\n";
			}

			return strEmailBody;

		}

		/// <summary>
		/// strStaffType "Staff" writes to the staff member in the second person. Any other value
		/// writes to the partner and names the staff member. Date and time come from
		/// ToShortDateString and ToShortTimeString, so their format follows the current culture.
		/// The partner subject ends with ". " after the closing bracket.
		/// </summary>
		private string ConstructDeadlineEmailBody(string strStaffType, string strClientName, DateTime dt, string strPartnerName, string strStaffName, string strDesc, ref string strSubject)
		{
			string strEmailBody = "";
			if (strStaffType == "Staff")
			{
				strSubject = "Deadline Alert for " + strClientName + " (" + strDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ")";

				strEmailBody = "Dear " + strStaffName + ",\n\n";
				strEmailBody = strEmailBody + "You have a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
				strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}
			else
			{
				strSubject = "Deadline Alert for " + strStaffName + " of Client " + strClientName + " (" + strDesc + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "). ";

				strEmailBody = "Dear " + strPartnerName + ",\n\n";
				strEmailBody = strEmailBody + strStaffName + " has a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". ";
				strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}

			return strEmailBody;

		}
		/// <summary>
		/// Both branches set the same subject, "Deadline Alert " with a trailing space, and differ
		/// only in whether the sentence is in the second person or names the staff member.
		/// </summary>
		private string ConstructDeadlineEmailBodyMultiple(string strStaffType, string strClientName, DateTime dt, string strPartnerName, string strStaffName, string strDesc, ref string strSubject)
		{
			string strEmailBody = "";
			if (strStaffType == "Staff")
			{
				strSubject = "Deadline Alert ";

				strEmailBody =  strEmailBody + "You have a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". \n\n";
			}
			else
			{
				strSubject = "Deadline Alert ";

				strEmailBody = strEmailBody + strStaffName + " has a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + ". \n\n";
			}

			return strEmailBody;

		}

		/// <summary>
		/// The "Staff" text starts with a leading space. The other branch starts directly with the
		/// staff name.
		/// </summary>
		private string ConstructDeadlineSMSBody(string strStaffType, string strClientName, DateTime dt, string strPartnerName, string strStaffName, string strDesc)
		{
			string strEmailBody = "";
			if (strStaffType == "Staff")
			{
				strEmailBody = " You have a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "\n\n";
			}
			else
			{
				strEmailBody = strEmailBody + strStaffName + " has a deadline " + strDesc + " for " + strClientName + " on " + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "\n\n";
			}

			return strEmailBody;
		}
	
		/// <summary>
		/// Hours are added to the string as raw doubles, not through MakeRound. Posted 32.5 and
		/// outstanding 5 give "You have posted 32.5 Hrs ... post another 5 Hrs", and a value such
		/// as 1/3 prints with all its digits. The partner subject has no space in "Week No.".
		/// </summary>
		private string ConstructTimeSheetEmailBody(string strStaffType, string strWeekNo, double dblPosted, double dblOutstanding, string strPartnerName, string strStaffName, ref string strSubject)
		{
			string strEmailBody = "";

			if (strStaffType == "Staff")
			{
				strSubject = "Timesheet Alert for Week No. " + strWeekNo;

				strEmailBody = "Dear " + strStaffName + ",\n\n";
				strEmailBody = strEmailBody + "You have posted " + dblPosted + " Hrs in your Timesheet for Week No. " + strWeekNo +", you need to post another " + dblOutstanding + " Hrs in this week.";
				strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}
			else
			{
				strSubject = "Timesheet Alert for " + strStaffName + " of Week No." + strWeekNo;

				strEmailBody = "Dear " + strPartnerName + ",\n\n"; 
				strEmailBody = strEmailBody + strStaffName + " has posted " + dblPosted + " Hrs in Week No. " + strWeekNo + ", needs to post another " + dblOutstanding + " Hrs in this week.";
				strEmailBody = strEmailBody + "\n\nRegards,\n" + AccountName;
			}

			return strEmailBody;

		}
		/// <summary>
		/// The subject is the same generic "Timesheet Alert" for both audiences, and each sentence
		/// ends with ". \n\n".
		/// </summary>
		private string ConstructTimeSheetEmailBodyMultiple(string strStaffType, string strWeekNo, double dblPosted, double dblOutstanding, string strPartnerName, string strStaffName, ref string strSubject)
		{
			string strEmailBody = "";

			if (strStaffType == "Staff")
			{
				strSubject = "Timesheet Alert";

				strEmailBody = strEmailBody + "You have posted " + dblPosted + " Hrs in your Timesheet for Week No. " + strWeekNo +", you need to post another " + dblOutstanding + " Hrs in this week. \n\n"; 
			}
			else
			{
				strSubject = "Timesheet Alert";

				strEmailBody = strEmailBody + strStaffName + " has posted " + dblPosted + " Hrs in Week No. " + strWeekNo + ", needs to post another " + dblOutstanding + " Hrs in this week. \n\n";
			}

			return strEmailBody;

		}
		
		/// <summary>
		/// The text is identical to the Multiple sentences, without a subject.
		/// </summary>
		private string ConstructTimeSheetSMSBody(string strStaffType, string strWeekNo, double dblPosted, double dblOutstanding, string strPartnerName, string strStaffName)
		{
			string strEmailBody = "";

			if (strStaffType == "Staff")
			{				
				strEmailBody = "You have posted " + dblPosted + " Hrs in your Timesheet for Week No. " + strWeekNo +", you need to post another " + dblOutstanding + " Hrs in this week. \n\n";
			}
			else
			{
				strEmailBody = strStaffName + " has posted " + dblPosted + " Hrs in Week No. " + strWeekNo + ", needs to post another " + dblOutstanding + " Hrs in this week. \n\n";
			}
			return strEmailBody;
		}
		#endregion

		/// <summary>
		/// Math.Round(x, 2) uses banker's rounding, so 0.125 becomes 0.12. Convert.ToString formats
		/// with the current culture, which decides the decimal separator and drops trailing zeros:
		/// 5.10 prints as "5.1".
		/// </summary>
		private string MakeRound(double dblVal)
		{
			// for making two decimal after point
			return Convert.ToString (Math.Round (dblVal, 2));


		}

		/// <summary>
		/// DayOfWeek counts Sunday as 0. On a Wednesday (3) today minus 3 days is Sunday, plus 7 is
		/// the next Sunday at midnight, and minus one second is Saturday 23:59:59. On a Sunday the
		/// result is the coming Saturday.
		/// </summary>
		private DateTime GetWeekLastdate()
		{
			// for getting last date of week
			DateTime dteNow = DateTime.Today;
			DateTime dteWeekday = dteNow;
			DateTime dteMonday = dteNow.AddDays(-1);
			DateTime dteLastDate = dteNow.AddDays(-((int)dteNow.DayOfWeek)).AddDays(7).AddSeconds(-1);

			return dteLastDate;
		}

		/// <summary>
		/// Writes the static strVersion as, for example, "Version 2.1 Build 5", leaving out the
		/// revision number. Any exception leaves strVersion as it was.
		/// </summary>
		public static void DriveVersionInfo()
		{
			//This method is used for get the Version of AlertManger
			try
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				AssemblyName name = assembly.GetName();

				strVersion = "Version " + name.Version.Major.ToString() + "." + name.Version.Minor.ToString() + " Build " + name.Version.Build.ToString();
				strVersion = strVersion.Trim();

			}
			catch
			{
				//do nothing
			}
		}

		#region Database Method for Connect to database, Change Database, Get Data
		/// <summary>
		/// Returns true only after a test open and close succeed. It shows no message on failure,
		/// so callers decide what to tell the user. On success the server and database text boxes
		/// are updated and the class field ConnectionString is set. On failure those stay
		/// unchanged.
		/// </summary>
		private bool ConnectToDatabase()
		{
			string strServerName;
			string strDatabaseName = ""; 
		
			try
			{									
				// A failed lookup falls back to the local default instance, and the catch below falls
				// back to the database name "DRIVE". An empty string returned without an exception
				// is handled by the blank check below.
				strServerName = RelateFunctions.GetServerName();
			}
			catch
			{
				strServerName = "(local)";
			}

			try
			{					
				strDatabaseName = RelateFunctions.GetDatabaseName();
			}
			catch
			{
				strDatabaseName = "DRIVE";
			}

			// The primary values are published first, then checked as a set below.
			RelateVariables.DatabaseServerName = strServerName;
			RelateVariables.DatabaseName = strDatabaseName;
			RelateVariables.AuthenticationType = RelateFunctions.GetDatabaseAuthenticationType();
			RelateVariables.DatabaseUserName = RelateFunctions.GetDatabaseUserName();
			RelateVariables.DatabasePassword = RelateFunctions.Decrypt(RelateFunctions.GetDatabasePassword());
			RelateVariables.NetworkProtocol = RelateFunctions.GetNetworkProtocol();

			// A blank server, database or authentication type replaces all six settings with the
			// DRIVE-prefixed ones, including any that were already filled. strServerName and
			// strDatabaseName are reassigned too, so the text boxes later show the values actually
			// used.
			if (RelateVariables.DatabaseServerName == "" || RelateVariables.DatabaseName == "" || RelateVariables.AuthenticationType == "")
			{
				// If any of these variable not set up - Get Old Drive server & Dbase
				strServerName = RelateFunctions.GetDRIVEServerName();
				RelateVariables.DatabaseServerName = strServerName;
				strDatabaseName = RelateFunctions.GetDRIVEDatabaseName();
				RelateVariables.DatabaseName = strDatabaseName;
				RelateVariables.AuthenticationType = RelateFunctions.GetDRIVEDatabaseAuthenticationType();
				RelateVariables.DatabaseUserName = RelateFunctions.GetDRIVEDatabaseUserName();
				RelateVariables.DatabasePassword = RelateFunctions.Decrypt(RelateFunctions.GetDRIVEDatabasePassword());
				RelateVariables.NetworkProtocol = RelateFunctions.GetDRIVENetworkProtocol();

			}
		
			// A new SqlConnection replaces objConnection on every call, including failed ones.
			try
			{
				//connect database based on the connection string value
				objConnection = new SqlConnection();
		            
				string strConnectionString;

				try
				{						
					// Allow login through SQL security
					if (RelateVariables.AuthenticationType == "Windows Authentication")
					{				
						// "Named Pipes" selects the named-pipes prefix (np:). Every other
						// protocol value falls to TCP (tcp:).
						if (RelateVariables.NetworkProtocol == "Named Pipes")
							strConnectionString = "Server = np:" + RelateVariables.DatabaseServerName + "; Database = " + RelateVariables.DatabaseName + "; Trusted_Connection = True;";
						else				
							strConnectionString = "Server = tcp:" + RelateVariables.DatabaseServerName + "; Database = " + RelateVariables.DatabaseName + "; Trusted_Connection = True;";
					}
					else
					{
						// SQL logins put the user name and the decrypted password into the string.
						// Protocol selection matches the Windows-authentication branch.
						if (RelateVariables.NetworkProtocol == "Named Pipes")
							strConnectionString = "Server = np:" + RelateVariables.DatabaseServerName + "; Database = " + RelateVariables.DatabaseName + "; User ID = " + RelateVariables.DatabaseUserName + "; Password = " + RelateVariables.DatabasePassword + "; Trusted_Connection = False; PersistSecurityInfo = True;";
						else
							strConnectionString = "Server = tcp:" + RelateVariables.DatabaseServerName + "; Database = " + RelateVariables.DatabaseName + "; User ID = " + RelateVariables.DatabaseUserName + "; Password = " + RelateVariables.DatabasePassword + "; Trusted_Connection = False; PersistSecurityInfo = True;";
					}
				
					// RelateVariables gets the connection and string before the test open, so they
					// keep these values even when Open fails and false is returned.
					objConnection.ConnectionString = strConnectionString;
					RelateVariables.Conn = objConnection;
					RelateVariables.ConnectionString = strConnectionString;
					// Opened only to prove the settings work, then closed again. GetData reopens
					// it when it needs a live connection.
					objConnection.Open();		
					objConnection.Close();
					
				}
				catch
				{
					return false;
				}

				ConnectionString = strConnectionString.Trim();
					
			}
			catch
			{
				return false;
			}

			txt_Server.Text = strServerName;
			txt_Database.Text = strDatabaseName;

			return true;

		}
		#endregion

		/// <summary>
		/// Any exception from TransferAll still reaches the caller after the finally block. In that
		/// case the progress bar is not set to 100.
		/// </summary>
		private void btn_Download_Click(object sender, EventArgs e)
		{
			Application.DoEvents(); // Needed for refresh of Button status...

			// The timer that TransferAll switches off is switched back on even when the pass throws.
			try
			{
				TransferAll();
			}
			finally
			{
				RemTimer.Enabled = true;
			}

			Application.DoEvents(); // Needed for refresh of Button status...

			pbrMail.Value = 100;
		}

		/// <summary>
		/// Restores a minimized window before showing it, so Show does not leave it as a taskbar
		/// button only.
		/// </summary>
		private void ShowForm()
		{
			// procedure for showing form
			WindowState = FormWindowState.Normal;
			Show();
			this.Refresh();      
		}		

		#region Event Handler For Form show, Dimesnsion save, Dock
		private void SaveFormDimensions()
		{
			//This method is used to call the class to save the dimensions of the form which is sending in parameter.
			SaveFrmDimensions objSvFrmDim = new SaveFrmDimensions();
			objSvFrmDim.SaveParameters(this);
		}

		protected void Show_Click(object sender, EventArgs e)
		{
			//This method is used to call the method of show form
			ShowForm();
		}

		/// <summary>
		/// The form is hidden rather than closed, and its dimensions are saved after hiding.
		/// </summary>
		protected void Hide_Click(object sender, EventArgs e)
		{
			// procedure for hiding form
			WindowState = FormWindowState.Normal;
			this.Hide();

			SaveFormDimensions();
		}
		#endregion

		/// <summary>
		/// Any exception raised while closing is swallowed, so the button does nothing visible in
		/// that case.
		/// </summary>
		private void btn_Shutdown_Click(object sender, EventArgs e)
		{
			// procedure for terminating AlerManager
			try
			{
				this.Close();
			}
			catch
			{

			}
		}

		private void btn_AlertManagerSettings_Click(object sender, EventArgs e)
		{
			// procedure for opening serting dialog
			frmAlertManagerDlg objAlertManagerDlg = new frmAlertManagerDlg();
			objAlertManagerDlg.ShowDialog();
		}

		/// <summary>
		/// Only OK stores the new names and reconnects through GetData. The result of GetData is
		/// not checked here. The dialog is disposed whether or not OK was pressed.
		/// </summary>
		private void btn_ChangeDatabase_Click(object sender, EventArgs e)
		{
            frm_ChangeDatabase objfrmChangeDatabase = new frm_ChangeDatabase(txt_Server.Text, txt_Database.Text);
            if (objfrmChangeDatabase.ShowDialog() == DialogResult.OK)
            {
                txt_Server.Text = objfrmChangeDatabase.ServerName;
                txt_Database.Text = objfrmChangeDatabase.DatabaseName;
                RelateFunctions.SetServerName(txt_Server.Text);
                RelateFunctions.SetDatabaseName(txt_Database.Text);
                GetData();
            }
            objfrmChangeDatabase.Dispose();
		}

		/// <summary>
		/// On success the connection is left open and the same object is handed to RelateVariables,
		/// RelateSettings and RelateFunctions, and SetProperty runs against it. Each failure shows
		/// a fresh dialog and calls GetData again, so this repeats until it connects or the user
		/// cancels.
		/// </summary>
		private bool GetData()
		{
            frm_ChangeDatabase objfrmChangeDatabase;
			try
			{
                if (ConnectToDatabase())
                {
                    // ConnectToDatabase closed the connection after its test, so it is opened
                    // again here for the shared holders.
                    objConnection.Open();
                    RelateVariables.ConnectionString = objConnection.ConnectionString;
                    RelateVariables.Conn = objConnection;

                    RelateSettings.Connection = objConnection;
                    RelateSettings.SetProperty();

                    RelateFunctions.objConnection = objConnection;
                    RelateFunctions.strConnectionString = objConnection.ConnectionString;
                    return true;
                }
                else
                {
                    // OK in the dialog stores the settings entered and GetData tries again with
                    // them. A cancelled dialog ends the attempts.
                    objfrmChangeDatabase = new frm_ChangeDatabase();
                    if (objfrmChangeDatabase.ShowDialog() != DialogResult.OK)
                        return false;
                    return GetData();
                }
			}
			catch
			{
                // Any exception during open or settings load also leads to the database dialog and
                // another attempt, unless the dialog is cancelled.
                objfrmChangeDatabase = new frm_ChangeDatabase();
                if (objfrmChangeDatabase.ShowDialog() != DialogResult.OK)
                    return false;
                return GetData();
            }

		}

		/// <summary>
		/// The form hides and saves its dimensions only when the connection test passes. Otherwise
		/// it stays open after the message from SaveData.
		/// </summary>
		private void btn_OK_Click(object sender, EventArgs e)
		{
            if (SaveData())
            {
                this.Hide();
                SaveFormDimensions();
            }
        }

		#region Methods - For Database
		/// <summary>
		/// This only re-runs the connection test and does not persist anything itself. The message
		/// uses the text-box values, which ConnectToDatabase changes only on success, so they show
		/// the last server and database that worked or were chosen in the dialog.
		/// </summary>
		private bool SaveData()
		{
			if (ConnectToDatabase())
			{
				return true;
			}
			else
			{
				// With no server name in the box, a shorter message is shown that leaves out the
				// names.
				if (txt_Server.Text.Length > 0)
					RelateMessage.MsgInformation("Could not connect to Database : " + txt_Database.Text + " on Server : " + txt_Server.Text);
				else
					RelateMessage.MsgInformation("Could not connect to Database");
				return false;
			}
		}

        /// <summary>
        /// Hides without testing or changing the connection, and still saves the form's dimensions.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.Hide();
            SaveFormDimensions();
        }
		#endregion

  
	}
}
