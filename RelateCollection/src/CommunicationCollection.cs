/*
 * A WinForms user control that shows five contact fields (phone, mobile, fax, e-mail, web) beside
 * labels, and keeps six more values (second phone, second mobile, Skype ID, second e-mail, two
 * others) only in backing fields. The five shown properties read their value back from the text
 * boxes, so the text box is the true store for those, while the hidden six exist nowhere else.
 * Clicking "More...." opens the shared frmPhoneDlg seeded with all eleven values and, on OK,
 * writes them back through the properties. Clicking the Phone, Mobile or Fax label opens a fresh
 * frmCheckPhoneDlg for that one number. ReadOnly and the layout properties push their values into
 * the child controls and dialogs.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

namespace Relate.Collection
{
	public class CommunicationCollection :System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;

		private bool boolReadOnly = false;
		/// <summary>
		/// OK button's Left in PhoneDlg, captured the first time the dialog is prepared so it can
		/// be put back after read-only mode moves it over Cancel.
		/// </summary>
		private int? intPhoneDlgOkLeft;
		/// <summary>
		/// These defaults do not move anything at construction; the designer positions stay until a
		/// layout property setter runs.
		/// </summary>
		private int intSeparation = 105;
		private int intInputFieldWidth = 168;
		private int intTopSeparation = 48;
		private int intVerticalSpacing = 5;
		/// <summary>
		/// For Phone1, Mobile1, Fax, Email1 and Web these fields are refreshed from the text boxes
		/// by the getters; for the other six they are the only storage.
		/// </summary>
		private string strPhone1;
		private string strPhone2;
		private string strMobile1;
		private string strMobile2;
		private string strFax;
		private string strSkypeID;
		private string strEmail1;
		private string strEmail2;
		private string strWeb;
		private string strOther1;
		private string strOther2;
		public System.Windows.Forms.Label lblEmail;
		public System.Windows.Forms.Label lblWeb;
		public Relate.Controls.RelateTextEdit txtPhone;
		public Relate.Controls.RelateTextEdit txtEmail;
		public Relate.Controls.RelateTextEdit txtWeb;
		public Relate.Controls.RelateTextEdit txtFax;
		public Relate.Controls.RelateTextEdit txtMobile;
		/// <summary>
		/// Created in the constructor and reused for every "More...." click, so it is disposed only
		/// with this control.
		/// </summary>
		public frmPhoneDlg PhoneDlg;
		private Relate.Controls.RelateLabel lbl_More;
		private Relate.Controls.RelateLabel lblPhone;
		private Relate.Controls.RelateLabel lblMobile;
		private Relate.Controls.RelateLabel lblFax;
		private System.Windows.Forms.GroupBox groupBox1;

		public CommunicationCollection()
		{
			InitializeComponent();
			PhoneDlg = new frmPhoneDlg();
		}
		/// <summary>
		/// PhoneDlg is disposed whatever the disposing flag is, and any exception from that is
		/// swallowed so the base disposal still runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				PhoneDlg.Dispose();
			}
			catch
			{
			}
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Separation of left co-ordinates between label and controls in pixels")]
		public int Separation
		{
			get
			{
				return this.intSeparation;
			}
			set
			{
				// Moves each text box to its label's Left plus this value, e.g. label Left 16 with
				// separation 105 gives text box Left 121.
				this.intSeparation = value;
				this.ArrangeFieldLeft(this.intSeparation);
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Separation of top co-ordinates between header and controls in pixels")]
		public int TopSeparation
		{
			get
			{
				return this.intTopSeparation;
			}
			set
			{
				this.intTopSeparation = value;
				this.ArrangeFieldTopandSpacing(this.intTopSeparation, this.intVerticalSpacing);
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Vertical Spacing between controls in pixels")]
		public int VerticalSpacing
		{
			get
			{
				return this.intVerticalSpacing;
			}
			set
			{
				this.intVerticalSpacing = value;
				this.ArrangeFieldTopandSpacing(this.intTopSeparation, this.intVerticalSpacing);
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Width of Input fields in pixel")]
		public int InputFieldWidth
		{
			get
			{
				return this.intInputFieldWidth;
			}
			set
			{
				this.intInputFieldWidth = value;
				this.ArrangeFieldWidth(this.intInputFieldWidth);
			}
		}

		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("First phone number")]
		public string Phone1
		{
			get
			{
				// Reads the text box first so the result includes whatever the user has typed
				// since the last set.
				this.strPhone1 = this.txtPhone.Text;
				return this.strPhone1;
			}
			set
			{
				this.strPhone1 = value;
				this.txtPhone.Text = this.strPhone1;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Second phone number")]
		public string Phone2
		{
			// No visible control; it changes only through this setter or the OK path of the
			// "More...." dialog.
			get
			{
				return this.strPhone2;
			}
			set
			{
				this.strPhone2 = value;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("First Mobile number")]
		public string Mobile1
		{
			get
			{
				this.strMobile1 = this.txtMobile.Text;
				return this.strMobile1;
			}
			set
			{
				this.strMobile1 = value;
				this.txtMobile.Text = this.strMobile1;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Second Mobile number")]
		public string Mobile2
		{
			get
			{
				return this.strMobile2;
			}
			set
			{
				this.strMobile2 = value;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("First Other Details")]
		public string Other1
		{
			get
			{
				return this.strOther1;
			}
			set
			{
				this.strOther1 = value;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Second Other Details")]
		public string Other2
		{
			get
			{
				return this.strOther2;
			}
			set
			{
				this.strOther2 = value;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Fax number")]
		public string Fax
		{
			get
			{
				this.strFax = this.txtFax.Text;
				return this.strFax;
			}
			set
			{
				this.strFax = value;
				this.txtFax.Text = this.strFax;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Skype ID")]
		public string SkypeID
		{
			get
			{
				return this.strSkypeID;
			}
			set
			{
				this.strSkypeID = value;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("First email address")]
		public string Email1
		{
			get
			{
				this.strEmail1 = this.txtEmail.Text;
				return this.strEmail1;
			}
			set
			{
				this.strEmail1 = value;
				this.txtEmail.Text = this.strEmail1;
			}
		}
		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Second email address")]
		public string Email2
		{
			get
			{
				return this.strEmail2;
			}
			set
			{
				this.strEmail2 = value;
			}
		}

		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Web page address")]
		public string Web
		{
			get
			{
				this.strWeb = this.txtWeb.Text;
				return this.strWeb;
			}
			set
			{
				this.strWeb = value;
				this.txtWeb.Text = this.strWeb;
			}
		}

		[System.ComponentModel.Category("Relate"),
		 System.ComponentModel.Description("Whether the Control is Read-Only")]
		public bool ReadOnly
		{
			get
			{
				return this.boolReadOnly;
			}
			set
			{
				// Only the five text boxes are switched; the labels stay clickable and open their
				// dialogs in a read-only form.
				this.boolReadOnly = value;
				if (this.boolReadOnly)
					this.DisableControls();
				else
					this.EnableControls();
			}
		}


		/// <summary>
		/// Used by the middle fields: Down and Up step through this control's tab-stop children in
		/// tab order without wrapping, by comparing the key's enum name.
		/// </summary>
		public void ReturnKeyDown(object Sender, KeyEventArgs e)
		{
			if (e.KeyCode.ToString() == "Down")
			{
				this.SelectNextControl(this.ActiveControl, true, true, true, false);
			}
			if (e.KeyCode.ToString() == "Up")
			{
				this.SelectNextControl(this.ActiveControl, false, true, true, false);
			}
		}




		/// <summary>
		/// Used by the Web field, the last one: Down hands focus to the next control on the parent
		/// form, while Up stays inside this control.
		/// </summary>
		public void ReturnParentKeyDown(object Sender, KeyEventArgs e)
		{
			if (e.KeyCode.ToString() == "Down")
			{
				this.ParentForm.SelectNextControl(this, true, true, true, false);
			}
			if (e.KeyCode.ToString() == "Up")
			{
				this.SelectNextControl(this.ActiveControl, false, true, true, false);
			}
		}
		/// <summary>
		/// Tab order runs Phone 13, Mobile 14, Fax 15, E-mail 16, Web 17; Phone gets TopKeyDown,
		/// Web gets ReturnParentKeyDown, the rest ReturnKeyDown, and double-clicking Web calls
		/// OpenWebPage.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtWeb = new Relate.Controls.RelateTextEdit();
			this.txtEmail = new Relate.Controls.RelateTextEdit();
			this.txtFax = new Relate.Controls.RelateTextEdit();
			this.txtMobile = new Relate.Controls.RelateTextEdit();
			this.txtPhone = new Relate.Controls.RelateTextEdit();
			this.lblEmail = new System.Windows.Forms.Label();
			this.lblWeb = new System.Windows.Forms.Label();
			this.lbl_More = new Relate.Controls.RelateLabel();
			this.lblPhone = new Relate.Controls.RelateLabel();
			this.lblMobile = new Relate.Controls.RelateLabel();
			this.lblFax = new Relate.Controls.RelateLabel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			((System.ComponentModel.ISupportInitialize)(this.txtWeb.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEmail.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtFax.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtMobile.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPhone.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// txtWeb
			// 
			this.txtWeb.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.txtWeb.Cursor = System.Windows.Forms.Cursors.Hand;
			this.txtWeb.EditValue = "";
			this.txtWeb.EnterMoveNextControl = true;
			this.txtWeb.Location = new System.Drawing.Point(120, 116);
			this.txtWeb.MaxLength = 50;
			this.txtWeb.Name = "txtWeb";
			this.txtWeb.PasswordChar = '\0';
			this.txtWeb.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtWeb.Properties.Appearance.ForeColor = System.Drawing.Color.Blue;
			this.txtWeb.Properties.Appearance.Options.UseFont = true;
			this.txtWeb.Properties.Appearance.Options.UseForeColor = true;
			this.txtWeb.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
			this.txtWeb.Properties.MaxLength = 50;
			this.txtWeb.Size = new System.Drawing.Size(168, 20);
			this.txtWeb.TabIndex = 17;
			this.txtWeb.DoubleClick += new System.EventHandler(this.OpenWebPage);
			this.txtWeb.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReturnParentKeyDown);
			// 
			// txtEmail
			// 
			this.txtEmail.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.txtEmail.Cursor = System.Windows.Forms.Cursors.Hand;
			this.txtEmail.EditValue = "";
			this.txtEmail.EnterMoveNextControl = true;
			this.txtEmail.Location = new System.Drawing.Point(120, 90);
			this.txtEmail.MaxLength = 2047;
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.PasswordChar = '\0';
			this.txtEmail.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.txtEmail.Properties.Appearance.ForeColor = System.Drawing.Color.Blue;
			this.txtEmail.Properties.Appearance.Options.UseFont = true;
			this.txtEmail.Properties.Appearance.Options.UseForeColor = true;
			this.txtEmail.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
			this.txtEmail.Properties.MaxLength = 2047;
			this.txtEmail.Size = new System.Drawing.Size(168, 20);
			this.txtEmail.TabIndex = 16;
			this.txtEmail.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReturnKeyDown);
			// 
			// txtFax
			// 
			this.txtFax.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.txtFax.EditValue = "";
			this.txtFax.EnterMoveNextControl = true;
			this.txtFax.Location = new System.Drawing.Point(120, 64);
			this.txtFax.MaxLength = 50;
			this.txtFax.Name = "txtFax";
			this.txtFax.PasswordChar = '\0';
			this.txtFax.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
			this.txtFax.Properties.MaxLength = 50;
			this.txtFax.Size = new System.Drawing.Size(168, 20);
			this.txtFax.TabIndex = 15;
			this.txtFax.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReturnKeyDown);
			// 
			// txtMobile
			// 
			this.txtMobile.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.txtMobile.EditValue = "";
			this.txtMobile.EnterMoveNextControl = true;
			this.txtMobile.Location = new System.Drawing.Point(120, 38);
			this.txtMobile.MaxLength = 50;
			this.txtMobile.Name = "txtMobile";
			this.txtMobile.PasswordChar = '\0';
			this.txtMobile.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
			this.txtMobile.Properties.MaxLength = 50;
			this.txtMobile.Size = new System.Drawing.Size(168, 20);
			this.txtMobile.TabIndex = 14;
			this.txtMobile.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ReturnKeyDown);
			// 
			// txtPhone
			// 
			this.txtPhone.CharacterCasing = System.Windows.Forms.CharacterCasing.Normal;
			this.txtPhone.EditValue = "";
			this.txtPhone.EnterMoveNextControl = true;
			this.txtPhone.Location = new System.Drawing.Point(120, 12);
			this.txtPhone.MaxLength = 50;
			this.txtPhone.Name = "txtPhone";
			this.txtPhone.PasswordChar = '\0';
			this.txtPhone.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Skin;
			this.txtPhone.Properties.MaxLength = 50;
			this.txtPhone.Size = new System.Drawing.Size(168, 20);
			this.txtPhone.TabIndex = 13;
			this.txtPhone.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TopKeyDown);
			// 
			// lblEmail
			// 
			this.lblEmail.AutoSize = true;
			this.lblEmail.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblEmail.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblEmail.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblEmail.Location = new System.Drawing.Point(16, 93);
			this.lblEmail.Name = "lblEmail";
			this.lblEmail.Size = new System.Drawing.Size(35, 13);
			this.lblEmail.TabIndex = 18;
			this.lblEmail.TabStop = true;
			this.lblEmail.Text = "E-Mail";
			// 
			// lblWeb
			// 
			this.lblWeb.AutoSize = true;
			this.lblWeb.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblWeb.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWeb.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblWeb.Location = new System.Drawing.Point(16, 119);
			this.lblWeb.Name = "lblWeb";
			this.lblWeb.Size = new System.Drawing.Size(29, 13);
			this.lblWeb.TabIndex = 19;
			this.lblWeb.TabStop = true;
			this.lblWeb.Text = "Web";
			// 
			// lbl_More
			// 
			this.lbl_More.AutoSize = true;
			this.lbl_More.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lbl_More.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.lbl_More.ForeColor = System.Drawing.Color.Blue;
			this.lbl_More.Location = new System.Drawing.Point(16, 146);
			this.lbl_More.Name = "lbl_More";
			this.lbl_More.ReadOnly = false;
			this.lbl_More.Size = new System.Drawing.Size(47, 13);
			this.lbl_More.TabIndex = 20;
			this.lbl_More.Text = "More....";
			this.lbl_More.Click += new System.EventHandler(this.OpenPhoneDialog);
			// 
			// lblPhone
			// 
			this.lblPhone.AutoSize = true;
			this.lblPhone.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblPhone.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.lblPhone.ForeColor = System.Drawing.Color.Blue;
			this.lblPhone.Location = new System.Drawing.Point(16, 16);
			this.lblPhone.Name = "lblPhone";
			this.lblPhone.ReadOnly = false;
			this.lblPhone.Size = new System.Drawing.Size(37, 13);
			this.lblPhone.TabIndex = 21;
			this.lblPhone.Text = "Phone";
			this.lblPhone.Click += new System.EventHandler(this.OpenCheckPhoneDialogPhone1);
			// 
			// lblMobile
			// 
			this.lblMobile.AutoSize = true;
			this.lblMobile.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblMobile.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.lblMobile.ForeColor = System.Drawing.Color.Blue;
			this.lblMobile.Location = new System.Drawing.Point(16, 42);
			this.lblMobile.Name = "lblMobile";
			this.lblMobile.ReadOnly = false;
			this.lblMobile.Size = new System.Drawing.Size(37, 13);
			this.lblMobile.TabIndex = 22;
			this.lblMobile.Text = "Mobile";
			this.lblMobile.Click += new System.EventHandler(this.OpenCheckPhoneDialogMobile1);
			// 
			// lblFax
			// 
			this.lblFax.AutoSize = true;
			this.lblFax.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblFax.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Underline);
			this.lblFax.ForeColor = System.Drawing.Color.Blue;
			this.lblFax.Location = new System.Drawing.Point(16, 68);
			this.lblFax.Name = "lblFax";
			this.lblFax.ReadOnly = false;
			this.lblFax.Size = new System.Drawing.Size(25, 13);
			this.lblFax.TabIndex = 23;
			this.lblFax.Text = "Fax";
			this.lblFax.Click += new System.EventHandler(this.OpenCheckPhoneDialogFax);
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(-205, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(700, 3);
			this.groupBox1.TabIndex = 24;
			this.groupBox1.TabStop = false;
			// 
			// CommunicationCollection
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.lblFax);
			this.Controls.Add(this.lblMobile);
			this.Controls.Add(this.lblPhone);
			this.Controls.Add(this.lbl_More);
			this.Controls.Add(this.lblWeb);
			this.Controls.Add(this.lblEmail);
			this.Controls.Add(this.txtWeb);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.txtFax);
			this.Controls.Add(this.txtMobile);
			this.Controls.Add(this.txtPhone);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "CommunicationCollection";
			this.Size = new System.Drawing.Size(290, 169);
			((System.ComponentModel.ISupportInitialize)(this.txtWeb.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtEmail.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtFax.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtMobile.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.txtPhone.Properties)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Blank or whitespace-only text is ignored; otherwise the raw text goes to Process.Start
		/// to be opened by the shell, and any failure is swallowed.
		/// </summary>
		public void OpenWebPage(System.Object sender, System.EventArgs e)
		{
			try
			{
				if (this.txtWeb.Text.Trim().Length > 0)
					System.Diagnostics.Process.Start(this.txtWeb.Text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Order matters: seed the eleven values, apply read-only to every dialog field, place the
		/// buttons, show modally, then copy back only on OK.
		/// </summary>
		public void CreatePhoneDialog()
		{
			if (this.PhoneDlg == null)
				this.PhoneDlg = new frmPhoneDlg();
			this.PhoneDlg.SetControlValues(this.Phone1, this.Phone2, this.Mobile1, this.Mobile2, this.Fax,
			                               this.SkypeID, this.Email1, this.Email2, this.Web, this.Other1, this.Other2);
			this.PhoneDlg.boolReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtPhone1.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtPhone2.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtMobile1.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtMobile2.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtFax.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtSkypeID.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtEmail1.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtEmail2.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtWeb.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtOther1.ReadOnly = this.boolReadOnly;
			this.PhoneDlg.txtOther2.ReadOnly = this.boolReadOnly;
			// Captured only once, before any move, so a later read-only call cannot save the
			// shifted position as the original.
			if (this.intPhoneDlgOkLeft == null)
				this.intPhoneDlgOkLeft = this.PhoneDlg.btnOk.Left;
			if (this.boolReadOnly)
			{
				this.PhoneDlg.btnOk.Left = this.PhoneDlg.btnCancel.Left;
				this.PhoneDlg.btnCancel.Visible = false;
			}
			else
			{
				this.PhoneDlg.btnOk.Left = this.intPhoneDlgOkLeft.Value;
				this.PhoneDlg.btnCancel.Visible = true;
			}
			// The dialog is not disposed here, so the next call reuses the same form.
			this.PhoneDlg.ShowDialog();
			if (this.PhoneDlg.DialogResult == DialogResult.OK)
			{
				// Assigning through the properties also updates the visible text boxes for the
				// five shown fields.
				this.Phone1 = this.PhoneDlg.txtPhone1.Text;
				this.Phone2 = this.PhoneDlg.txtPhone2.Text;
				this.Mobile1 = this.PhoneDlg.txtMobile1.Text;
				this.Mobile2 = this.PhoneDlg.txtMobile2.Text;
				this.Fax = this.PhoneDlg.txtFax.Text;
				this.SkypeID = this.PhoneDlg.txtSkypeID.Text;
				this.Email1 = this.PhoneDlg.txtEmail1.Text;
				this.Email2 = this.PhoneDlg.txtEmail2.Text;
				this.Web = this.PhoneDlg.txtWeb.Text;
				this.Other1 = this.PhoneDlg.txtOther1.Text;
				this.Other2 = this.PhoneDlg.txtOther2.Text;
			}
		}

		/// <summary>
		/// Wired to the "More...." label, whose sender is a label, so the focus step only runs when
		/// the handler is attached to a text box.
		/// </summary>
		public void OpenPhoneDialog(System.Object sender, System.EventArgs e)
		{
			this.CreatePhoneDialog();
			if (sender is Controls.RelateTextEdit)
			{
				(sender as Controls.RelateTextEdit).Focus();
				(sender as Controls.RelateTextEdit).Select();
			}
		}
		/// <summary>
		/// Makes the five visible text boxes read-only but leaves them enabled, so their text can
		/// still be selected.
		/// </summary>
		public void DisableControls()
		{
			this.txtPhone.ReadOnly = true;
			this.txtMobile.ReadOnly = true;
			this.txtFax.ReadOnly = true;
			this.txtEmail.ReadOnly = true;
			this.txtWeb.ReadOnly = true;
		}

		public void EnableControls()
		{
			this.txtPhone.ReadOnly = false;
			this.txtMobile.ReadOnly = false;
			this.txtFax.ReadOnly = false;
			this.txtEmail.ReadOnly = false;
			this.txtWeb.ReadOnly = false;
		}

		/// <summary>
		/// Used by the first field: Down moves to the next child, while Up leaves to the previous
		/// control on the parent form.
		/// </summary>
		public void TopKeyDown(object Sender, KeyEventArgs e)
		{
			if (e.KeyCode.ToString() == "Down")
				this.SelectNextControl(this.ActiveControl, true, true, true, false);
			if (e.KeyCode.ToString() == "Up")
				this.ParentForm.SelectNextControl(this, false, true, true, false);
		}




		/// <summary>
		/// Aligns every text box to the same offset from its own label, so labels moved by hand
		/// keep their fields beside them.
		/// </summary>
		private void ArrangeFieldLeft(int intSep)
		{
			this.txtPhone.Left = this.lblPhone.Left + intSep;
			this.txtMobile.Left = this.lblMobile.Left + intSep;
			this.txtFax.Left = this.lblFax.Left + intSep;
			this.txtEmail.Left = this.lblEmail.Left + intSep;
			this.txtWeb.Left = this.lblWeb.Left + intSep;
		}
		/// <summary>
		/// Each row sits below the previous text box's bottom plus the spacing, and each label is 4
		/// pixels lower than its text box. Example with top 48, spacing 5, height 20: Phone 48
		/// (label 52), Mobile 73, Fax 98, E-mail 123, Web 148, and "More...." 173.
		/// </summary>
		private void ArrangeFieldTopandSpacing(int intTop, int intSpacing)
		{
			this.txtPhone.Top = intTop;
			this.lblPhone.Top = this.txtPhone.Top + 4;
			this.txtMobile.Top = this.txtPhone.Top + this.txtPhone.Height + intSpacing;
			this.lblMobile.Top = this.txtMobile.Top + 4;
			this.txtFax.Top = this.txtMobile.Top + this.txtMobile.Height + intSpacing;
			this.lblFax.Top = this.txtFax.Top + 4;
			this.txtEmail.Top = this.txtFax.Top + this.txtFax.Height + intSpacing;
			this.lblEmail.Top = this.txtEmail.Top + 4;
			this.txtWeb.Top = this.txtEmail.Top + this.txtEmail.Height + intSpacing;
			this.lblWeb.Top = this.txtWeb.Top + 4;
			this.lbl_More.Top = this.txtWeb.Top + this.txtWeb.Height + intSpacing;
		}
		/// <summary>
		/// Sets one common width on all five text boxes; labels and the control's own size are left
		/// unchanged.
		/// </summary>
		private void ArrangeFieldWidth(int intWidth)
		{
			this.txtPhone.Width = intWidth;
			this.txtMobile.Width = intWidth;
			this.txtFax.Width = intWidth;
			this.txtEmail.Width = intWidth;
			this.txtWeb.Width = intWidth;
		}



		/// <summary>
		/// A new dialog is built per click from the trimmed phone text and disposed afterwards. In
		/// read-only mode OK takes Cancel's place and Cancel is hidden, and on OK the composed
		/// number is written back trimmed.
		/// </summary>
		private void OpenCheckPhoneDialogPhone1(System.Object sender, EventArgs e)
		{
			frmCheckPhoneDlg CheckPhone = new frmCheckPhoneDlg(this.txtPhone.Text.Trim(), "Phone");
			CheckPhone.txtCity.ReadOnly = this.boolReadOnly;
			CheckPhone.txtCountry.ReadOnly = this.boolReadOnly;
			CheckPhone.txtExtension.ReadOnly = this.boolReadOnly;
			CheckPhone.txtLocal.ReadOnly = this.boolReadOnly;
			if (this.boolReadOnly)
			{
				CheckPhone.btnOk.Left = CheckPhone.btnCancel.Left;
				CheckPhone.btnCancel.Visible = false;
			}
			CheckPhone.ShowDialog();
			if (CheckPhone.DialogResult == DialogResult.OK)
			{
				this.txtPhone.Text = CheckPhone.GetPhoneNumber().Trim();
			}
			CheckPhone.Dispose();
		}
		/// <summary>
		/// City and extension are disabled for mobile numbers whatever the read-only state, so only
		/// country and local parts can be edited.
		/// </summary>
		public void OpenCheckPhoneDialogMobile1(System.Object sender, EventArgs e)
		{
			frmCheckPhoneDlg CheckPhone = new frmCheckPhoneDlg(this.txtMobile.Text.Trim(), "Mobile");
			CheckPhone.txtCity.Enabled = false;
			CheckPhone.txtCountry.ReadOnly = this.boolReadOnly;
			CheckPhone.txtLocal.ReadOnly = this.boolReadOnly;
			CheckPhone.txtExtension.Enabled = false;
			if (this.boolReadOnly)
			{
				CheckPhone.btnOk.Left = CheckPhone.btnCancel.Left;
				CheckPhone.btnCancel.Visible = false;
			}
			CheckPhone.ShowDialog();
			if (CheckPhone.DialogResult == DialogResult.OK)
			{
				this.txtMobile.Text = CheckPhone.GetPhoneNumber().Trim();
			}
			CheckPhone.Dispose();
		}
		/// <summary>
		/// Same flow as the phone label, with all four parts editable unless read-only.
		/// </summary>
		public void OpenCheckPhoneDialogFax(System.Object sender, EventArgs e)
		{
			frmCheckPhoneDlg CheckPhone = new frmCheckPhoneDlg(this.txtFax.Text.Trim(), "Fax");
			CheckPhone.txtCity.ReadOnly = this.boolReadOnly;
			CheckPhone.txtCountry.ReadOnly = this.boolReadOnly;
			CheckPhone.txtExtension.ReadOnly = this.boolReadOnly;
			CheckPhone.txtLocal.ReadOnly = this.boolReadOnly;
			if (this.boolReadOnly)
			{
				CheckPhone.btnOk.Left = CheckPhone.btnCancel.Left;
				CheckPhone.btnCancel.Visible = false;
			}
			CheckPhone.ShowDialog();
			if (CheckPhone.DialogResult == DialogResult.OK)
			{
				this.txtFax.Text = CheckPhone.GetPhoneNumber().Trim();
			}
			CheckPhone.Dispose();
		}
	}



}
