/*
 * Builds a fixed dialog of eleven labelled text boxes in a single column, laid out row by row by
 * AddRow, with OK and Cancel beneath. SetControlValues fills the boxes and turns null into empty
 * text. btnOk_Click decides the result; Cancel and Escape end the dialog without OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Relate.Controls;

namespace Relate.Collection
{
	/// <summary>
	/// The "More..." dialog of CommunicationCollection: all eleven communication values. The caller
	/// fills it through SetControlValues, sets boolReadOnly and the boxes' ReadOnly, and copies the
	/// boxes back when the dialog ends with OK.
	/// </summary>
	public class frmPhoneDlg : System.Windows.Forms.Form
	{
		public Relate.Controls.RelateTextEdit txtPhone1;
		public Relate.Controls.RelateTextEdit txtPhone2;
		public Relate.Controls.RelateTextEdit txtMobile1;
		public Relate.Controls.RelateTextEdit txtMobile2;
		public Relate.Controls.RelateTextEdit txtFax;
		public Relate.Controls.RelateTextEdit txtSkypeID;
		public Relate.Controls.RelateTextEdit txtEmail1;
		public Relate.Controls.RelateTextEdit txtEmail2;
		public Relate.Controls.RelateTextEdit txtWeb;
		public Relate.Controls.RelateTextEdit txtOther1;
		public Relate.Controls.RelateTextEdit txtOther2;
		public Relate.Controls.RelateButton btnOk;
		public Relate.Controls.RelateButton btnCancel;

		// Set by the caller before ShowDialog; a read-only dialog never ends with OK, so nothing
		// is copied back.
		public bool boolReadOnly = false;

		private System.ComponentModel.Container components = null;

		public frmPhoneDlg()
		{
			InitializeComponent();
		}

		public void SetControlValues(string strPhone1, string strPhone2, string strMobile1, string strMobile2, string strFax,
		                             string strSkypeID, string strEmail1, string strEmail2, string strWeb, string strOther1, string strOther2)
		{
			// Null arguments become empty text, so a value the caller never set is read back from
			// the box as "" rather than null.
			txtPhone1.Text = strPhone1 ?? "";
			txtPhone2.Text = strPhone2 ?? "";
			txtMobile1.Text = strMobile1 ?? "";
			txtMobile2.Text = strMobile2 ?? "";
			txtFax.Text = strFax ?? "";
			txtSkypeID.Text = strSkypeID ?? "";
			txtEmail1.Text = strEmail1 ?? "";
			txtEmail2.Text = strEmail2 ?? "";
			txtWeb.Text = strWeb ?? "";
			txtOther1.Text = strOther1 ?? "";
			txtOther2.Text = strOther2 ?? "";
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
		/// Rows are added through AddRow. The e-mail boxes get MaxLength 2047 and every other box
		/// gets 50.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtPhone1 = new Relate.Controls.RelateTextEdit();
			this.txtPhone2 = new Relate.Controls.RelateTextEdit();
			this.txtMobile1 = new Relate.Controls.RelateTextEdit();
			this.txtMobile2 = new Relate.Controls.RelateTextEdit();
			this.txtFax = new Relate.Controls.RelateTextEdit();
			this.txtSkypeID = new Relate.Controls.RelateTextEdit();
			this.txtEmail1 = new Relate.Controls.RelateTextEdit();
			this.txtEmail2 = new Relate.Controls.RelateTextEdit();
			this.txtWeb = new Relate.Controls.RelateTextEdit();
			this.txtOther1 = new Relate.Controls.RelateTextEdit();
			this.txtOther2 = new Relate.Controls.RelateTextEdit();
			this.btnOk = new Relate.Controls.RelateButton();
			this.btnCancel = new Relate.Controls.RelateButton();
			this.SuspendLayout();
			// 
			// labels and text boxes, one row of 26 pixels each
			// 
			this.AddRow(0, "Phone 1", this.txtPhone1, "txtPhone1", 50);
			this.AddRow(1, "Phone 2", this.txtPhone2, "txtPhone2", 50);
			this.AddRow(2, "Mobile 1", this.txtMobile1, "txtMobile1", 50);
			this.AddRow(3, "Mobile 2", this.txtMobile2, "txtMobile2", 50);
			this.AddRow(4, "Fax", this.txtFax, "txtFax", 50);
			this.AddRow(5, "Skype ID", this.txtSkypeID, "txtSkypeID", 50);
			this.AddRow(6, "E-Mail 1", this.txtEmail1, "txtEmail1", 2047);
			this.AddRow(7, "E-Mail 2", this.txtEmail2, "txtEmail2", 2047);
			this.AddRow(8, "Web", this.txtWeb, "txtWeb", 50);
			this.AddRow(9, "Other 1", this.txtOther1, "txtOther1", 50);
			this.AddRow(10, "Other 2", this.txtOther2, "txtOther2", 50);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(116, 300);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 25);
			this.btnOk.TabIndex = 22;
			this.btnOk.Text = "&OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(198, 300);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 25);
			this.btnCancel.TabIndex = 23;
			this.btnCancel.Text = "&Cancel";
			// 
			// frmPhoneDlg
			// 
			this.ClientSize = new System.Drawing.Size(282, 334);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPhoneDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Communication Details";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmPhoneDlg_KeyDown);
			this.ResumeLayout(false);
		}
		#endregion

		private void AddRow(int intRow, string strCaption, Relate.Controls.RelateTextEdit txtBox, string strName, int intMaxLength)
		{
			System.Windows.Forms.Label lblCaption = new System.Windows.Forms.Label();
			// Row n puts its label at y 15+26n and its box at 11+26n. For n = 10 the box runs from
			// 271 to 292, just above the buttons at 300.
			lblCaption.Location = new System.Drawing.Point(5, 15 + intRow * 26);
			// The label name reuses the box name after its three-character prefix, so txtPhone1
			// gives lblPhone1.
			lblCaption.Name = "lbl" + strName.Substring(3);
			lblCaption.Size = new System.Drawing.Size(100, 14);
			// Label 2n and box 2n+1 interleave the tab order. Rows 0 to 10 use 0 to 21, and then
			// OK takes 22 and Cancel 23.
			lblCaption.TabIndex = intRow * 2;
			lblCaption.Text = strCaption;
			txtBox.EnterMoveNextControl = true;
			txtBox.Location = new System.Drawing.Point(112, 11 + intRow * 26);
			txtBox.MaxLength = intMaxLength;
			txtBox.Name = strName;
			txtBox.Size = new System.Drawing.Size(161, 21);
			txtBox.TabIndex = intRow * 2 + 1;
			this.Controls.Add(lblCaption);
			this.Controls.Add(txtBox);
		}

		private void frmPhoneDlg_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// A modal dialog closed without a DialogResult reports Cancel.
			if(e.KeyCode == Keys.Escape)
				this.Close();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = boolReadOnly ? DialogResult.Cancel : DialogResult.OK;
		}
	}
}
