/*
 * A dialog that splits one phone string into country, city, local and extension boxes, then joins
 * the edited boxes back into one string. The constructor stores the input and sets the title, and
 * the Load handler passes the stored string to ParsePhoneString. Because parsing waits for Load, a
 * caller can first set Enabled on the public city or extension boxes, which changes where the
 * parts go. After the dialog closes, the caller reads the result with GetPhoneNumber.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Relate.Controls;

namespace Relate.Collection
{
	public class frmCheckPhoneDlg : System.Windows.Forms.Form
	{
		public Relate.Controls.RelateTextEdit txtLocal;
		private System.Windows.Forms.Label lblExtension;
		public Relate.Controls.RelateTextEdit txtCity;
		public Relate.Controls.RelateTextEdit txtCountry;
		private System.Windows.Forms.Label lblCity;
		private System.Windows.Forms.Label lblLocal;
		public Relate.Controls.RelateTextEdit txtExtension;
        private System.Windows.Forms.Label lblCountry;
        public Relate.Controls.RelateButton btnOk;
		public Relate.Controls.RelateButton btnCancel;

		/// <summary>
		/// Holds the constructor's number until the Load handler parses it.
		/// </summary>
		private string strPhoneNumber;

		private System.ComponentModel.Container components = null;

		public frmCheckPhoneDlg(string PhoneNumber, string strType)
		{
			InitializeComponent();
            strPhoneNumber = PhoneNumber;
			this.Text ="Check "+ strType +" Number";
		}

		/// <summary>
		/// Joins the non-empty trimmed boxes in the order country, city, local, extension, with one
		/// space between them. For example, country "44", empty city, local "7946" and extension
		/// "12" give "44 7946 12".
		/// </summary>
		public string GetPhoneNumber()
		{
			// This local hides the field, so the result is built only from the boxes.
			string strPhoneNumber="";

            if (txtCountry.Text.Trim().Length != 0)
                strPhoneNumber += txtCountry.Text.Trim();

            if (txtCity.Text.Trim().Length != 0)
            {
                if (strPhoneNumber.Trim().Length == 0)
                {
                    strPhoneNumber += txtCity.Text.Trim();
                }
                else
                {
                    strPhoneNumber = strPhoneNumber + " " + txtCity.Text.Trim();
                }
            }

            if (txtLocal.Text.Trim().Length != 0)
            {
                if (strPhoneNumber.Trim().Length == 0)
                {
                    strPhoneNumber += txtLocal.Text.Trim();
                }
                else
                {
                    strPhoneNumber = strPhoneNumber + " " + txtLocal.Text.Trim();
                }
            }

            if (txtExtension.Text.Trim().Length != 0)
            {
                if (strPhoneNumber.Trim().Length == 0)
                {
                    strPhoneNumber += txtExtension.Text.Trim();
                }
                else
                {
                    strPhoneNumber = strPhoneNumber + " " + txtExtension.Text.Trim();
                }
            }

			// The pieces are already trimmed, so the length checked is the true length. The result
			// is cut to 50 characters and trimmed again in case the cut ends on a space.
			if(strPhoneNumber.Trim().Length>50)
				strPhoneNumber = strPhoneNumber.Substring(0, 50);

			return strPhoneNumber.Trim();
		}

		/// <summary>
		/// Splits on '-' and ' ' only when there are one to three separators; any other count puts
		/// the whole string in the local box. Each separator ends a part: the first part goes to
		/// country, and the rest follow the city box's Enabled state. For example, "44-20-7946"
		/// with city enabled gives country 44, city 20 and local 7946. With city disabled,
		/// "1-555-12-34" gives country 1, local "55512" and extension 34.
		/// </summary>
		public void ParsePhoneString(string strPhone)
		{
			int iDashOccurance, position;
			string strWord;
			int iIndex;

			if(GetOccurance(strPhone)>0 && GetOccurance(strPhone)<4)
			{
				iDashOccurance = 0;
				position =0;
				strWord="";

				for(iIndex=0;iIndex<strPhone.Length;iIndex++)
				{
					// The separator is added to strWord as well, which is why each case drops its
					// last character.
					strWord = strWord + strPhone[iIndex];
					if(strPhone[iIndex]== '-' || strPhone[iIndex]== ' ')
					{
						iDashOccurance++;

						switch(iDashOccurance)
						{
							case 1:
								txtCountry.Text = strWord.Substring(0, strWord.Length-1);
								position =iIndex;
								break;
							case 2:
								// With the city field disabled, the second and third parts both go to
								// the local field; the part after the last separator is placed below.
								if(txtCity.Enabled)
								{
									txtCity.Text = strWord.Substring(0, strWord.Length-1);
									position =iIndex;
								}
								else
								{
									txtLocal.Text = strWord.Substring(0, strWord.Length-1);
									position =iIndex;
								}
								break;
							case 3:
								if(txtCity.Enabled)
								{
									txtLocal.Text = strWord.Substring(0, strWord.Length-1);
									position =iIndex;
								}
								else
								{
									// The third part is added to the second with no space between
									// them.
									txtLocal.Text += strWord.Substring(0, strWord.Length-1);
									position =iIndex;
								}
                                break;

                            case 4:
                                if (txtExtension.Enabled)
                                {
                                    txtExtension.Text = strWord.Substring(0, strWord.Length - 1);
                                    position = iIndex;
                                }
                                else
                                {
                                    txtLocal.Text += strWord.Substring(0, strWord.Length - 1);
                                    position = iIndex;
                                }
                                break;

							default:
								txtLocal.Text = strWord;
								break;
						}
						
						strWord="";				
					}
				}

                // The part after the last separator is never reached by the loop, so it is placed
                // here by the number of separators found.
                if (position != 0 && iDashOccurance == 3)
                {
                    if (txtExtension.Enabled)
                        txtExtension.Text = strPhone.Substring(position + 1, strPhone.Length - position - 1);
                    else
                        txtLocal.Text += strPhone.Substring(position + 1, strPhone.Length - position - 1);
                }

                if (position != 0 && iDashOccurance == 2)
                {
                    txtLocal.Text += strPhone.Substring(position + 1, strPhone.Length - position - 1);
                    txtExtension.Text = "";
                }


                // With one separator and city enabled, the leading part is moved from country to
                // city, so "020 7946" gives city 020 and local 7946.
                if (position != 0 && iDashOccurance == 1)
                {
                    txtLocal.Text += strPhone.Substring(position + 1, strPhone.Length - position - 1);
                    if ( (txtCity.Enabled && txtCity.Text.Trim() == "") && txtCountry.Text.Trim() != "")
                    {
                        txtCity.Text = txtCountry.Text;
                        txtCountry.Text = "";
                    }
                }
			}
			else
			{			
					// A count of zero, or more than three, falls through to here.
					txtLocal.Text = strPhone;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// OK and Cancel set DialogResult, so clicking either one closes a modal dialog with that
		/// result.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOk = new Relate.Controls.RelateButton();
            this.txtCountry = new Relate.Controls.RelateTextEdit();
            this.txtLocal = new Relate.Controls.RelateTextEdit();
            this.lblExtension = new System.Windows.Forms.Label();
            this.txtCity = new Relate.Controls.RelateTextEdit();
            this.txtExtension = new Relate.Controls.RelateTextEdit();
            this.lblCountry = new System.Windows.Forms.Label();
            this.btnCancel = new Relate.Controls.RelateButton();
            this.lblLocal = new System.Windows.Forms.Label();
            this.lblCity = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(116, 124);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 25);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "&OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // txtCountry
            // 
            this.txtCountry.Location = new System.Drawing.Point(112, 15);
            this.txtCountry.Name = "txtCountry";
            this.txtCountry.Size = new System.Drawing.Size(161, 21);
            this.txtCountry.TabIndex = 1;
            this.txtCountry.Text = "";
            // 
            // txtLocal
            // 
            this.txtLocal.Location = new System.Drawing.Point(112, 67);
            this.txtLocal.Name = "txtLocal";
            this.txtLocal.Size = new System.Drawing.Size(161, 21);
            this.txtLocal.TabIndex = 5;
            this.txtLocal.Text = "";
            // 
            // lblExtension
            // 
            this.lblExtension.Location = new System.Drawing.Point(5, 97);
            this.lblExtension.Name = "lblExtension";
            this.lblExtension.Size = new System.Drawing.Size(83, 14);
            this.lblExtension.TabIndex = 6;
            this.lblExtension.Text = "Extension";
            // 
            // txtCity
            // 
            this.txtCity.Location = new System.Drawing.Point(112, 41);
            this.txtCity.Name = "txtCity";
            this.txtCity.Size = new System.Drawing.Size(161, 21);
            this.txtCity.TabIndex = 3;
            this.txtCity.Text = "";
            // 
            // txtExtension
            // 
            this.txtExtension.Location = new System.Drawing.Point(112, 93);
            this.txtExtension.Name = "txtExtension";
            this.txtExtension.Size = new System.Drawing.Size(161, 21);
            this.txtExtension.TabIndex = 7;
            this.txtExtension.Text = "";
            // 
            // lblCountry
            // 
            this.lblCountry.Location = new System.Drawing.Point(5, 19);
            this.lblCountry.Name = "lblCountry";
            this.lblCountry.Size = new System.Drawing.Size(91, 14);
            this.lblCountry.TabIndex = 0;
            this.lblCountry.Text = "Country/Region";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(198, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            // 
            // lblLocal
            // 
            this.lblLocal.Location = new System.Drawing.Point(5, 71);
            this.lblLocal.Name = "lblLocal";
            this.lblLocal.Size = new System.Drawing.Size(83, 14);
            this.lblLocal.TabIndex = 4;
            this.lblLocal.Text = "Local Number";
            // 
            // lblCity
            // 
            this.lblCity.Location = new System.Drawing.Point(5, 45);
            this.lblCity.Name = "lblCity";
            this.lblCity.Size = new System.Drawing.Size(75, 14);
            this.lblCity.TabIndex = 2;
            this.lblCity.Text = "City/Area";
            // 
            // frmCheckPhoneDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(282, 159);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                          this.btnCancel,
                                                                          this.btnOk,
                                                                          this.txtLocal,
                                                                          this.lblExtension,
                                                                          this.txtCity,
                                                                          this.txtCountry,
                                                                          this.lblCity,
                                                                          this.lblLocal,
                                                                          this.txtExtension,
                                                                          this.lblCountry});
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCheckPhoneDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Check Phone Number";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmCheckPhoneDlg_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.frmCheckPhoneDlg_KeyPress);
            this.Load += new System.EventHandler(this.frmCheckPhoneDlg_Load);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// KeyPreview lets the form see keys before the focused box does. Down and Up move focus
		/// forward and back among tab stops, wrapping at the ends, and Escape closes the form.
		/// </summary>
		private void frmCheckPhoneDlg_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode.ToString() == "Down" )
			{
				this.SelectNextControl(this.ActiveControl, true, true, true, false);
			}
			if(e.KeyCode.ToString() == "Up" )
			{
				this.SelectNextControl(this.ActiveControl, false, true, true, false);
			}
			if(e.KeyCode.ToString() == "Escape")
			{
				this.Close();
			}
		}

		private int GetOccurance(string strText)
		{
			int iIndex;
			int iCount =0;
			for(iIndex=0;iIndex< strText.Length;iIndex ++)
			{
				if(strText[iIndex] == '-' || strText[iIndex] == ' ')
				{
					iCount++;
				}
			}
			return iCount;
		}

		private void frmCheckPhoneDlg_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Swallows Enter so it is not passed on as a typed character.
			if(e.KeyChar == '\r')
				e.Handled = true;
		}

		private void frmCheckPhoneDlg_Load(object sender, System.EventArgs e)
		{
			ParsePhoneString(strPhoneNumber);
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{

		}

	}
}
