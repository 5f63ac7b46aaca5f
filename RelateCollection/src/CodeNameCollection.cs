/*
 * A composite control that pairs an upper-cased code box with a description box to its right. Its
 * properties write straight into the two boxes and read their current text back. Width changes
 * resize the description box to fill the rest of the control. Enter, Up and Down move focus
 * between controls on the parent form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

//For Relate
using Relate.Controls;

namespace Relate.Collection {
	public class CodeNameCollection : System.Windows.Forms.UserControl {
		public Relate.Controls.RelateTextEdit txtDescription;
		public Relate.Controls.RelateTextEdit txtCode;

		private string strCode="";
		private string strDescription="";
		/// <summary>
		/// Matches the designer's MaxLength of 10 on txtCode until InputMaxLength is assigned.
		/// </summary>
		private int intInputMaxLength=10;
		/// <summary>
		/// Matches the designer width of 80, but the layout is only recomputed when InputFieldWidth
		/// is set.
		/// </summary>
		private int intInputFieldWidth=80;
		private bool boolReadOnly=false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CodeNameCollection()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing) {
				if(components!=null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		[Category("Relate"),Description("Width of Input Field in pixel")]
		public int InputFieldWidth {
			get {
				return intInputFieldWidth;
			}
			set {
				intInputFieldWidth=value;
				//Adjusting control width
				ArrangeFieldWidth(intInputFieldWidth);
			}
		}
		
		[Category("Relate"),Description("Maximum Length of Input Field")]
		public int InputMaxLength {
			get {
				return intInputMaxLength;
			}
			set {
				intInputMaxLength=value;
				//Assign maximum length
				txtCode.MaxLength=intInputMaxLength;
			}
		}

		[Category("Relate"),Description("Code")]
		public string Code {
			get {
				// Reads the box on every get, so text the user typed is returned rather than the
				// last value assigned.
				strCode=txtCode.Text;
				return strCode;
			}
			set {
				strCode=value;
				txtCode.Text=strCode;
			}
		}

		[Category("Relate"),Description("Description")]
		public string Description {
			get {
				strDescription=txtDescription.Text;
				return strDescription;
			}
			set {
				strDescription=value;
				txtDescription.Text=strDescription;
			}
		}
		
		[Category("Relate"),Description("Whether the Control is Read-Only")]
		public bool ReadOnly {
			get {
				return boolReadOnly;
			}
			set {
				boolReadOnly=value;
				// Only the code box is toggled; the description box stays read-only as set in
				// InitializeComponent.
				if (boolReadOnly)
					DisableControls();
				else
					EnableControls();
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtDescription = new Relate.Controls.RelateTextEdit();
			this.txtCode = new Relate.Controls.RelateTextEdit();
			this.SuspendLayout();
			// 
			// txtDescription
			// 
			this.txtDescription.Location = new System.Drawing.Point(84, 0);
			this.txtDescription.MaxLength = 50;
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.ReadOnly = true;
			this.txtDescription.Size = new System.Drawing.Size(168, 21);
			this.txtDescription.TabIndex = 14;
			this.txtDescription.Text = "";
			this.txtDescription.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DescriptionKeyDown);
			// 
			// txtCode
			// 
			this.txtCode.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.txtCode.MaxLength = 10;
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(80, 21);
			this.txtCode.TabIndex = 12;
			this.txtCode.Text = "";
			this.txtCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CodeKeyDown);
			// 
			// CodeNameCollection
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.txtDescription,
																		  this.txtCode});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "CodeNameCollection";
			this.Size = new System.Drawing.Size(254, 22);
			this.Resize += new System.EventHandler(this.CodeNameCollection_Resize);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DescriptionKeyDown);
			this.ResumeLayout(false);

		}
		#endregion

		#region OverRided Functions and methods
		public void DisableControls() {
			txtCode.ReadOnly=true;
		}

		public void EnableControls() {
			txtCode.ReadOnly=false;
		}

		public void CodeKeyDown(Object Sender, System.Windows.Forms.KeyEventArgs e) {
			// Keys are matched by their name strings, so either name of the Enter key is accepted.
			if (e.KeyCode.ToString()=="Return" || e.KeyCode.ToString()=="Enter") 
				this.ParentForm.SelectNextControl(this, true,true,true,false);
			if (e.KeyCode.ToString()=="Down")
				this.ParentForm.SelectNextControl(this, true,true,true,false);
			// Passing false for forward moves focus to the previous control in tab order.
			if (e.KeyCode.ToString()=="Up")
				this.ParentForm.SelectNextControl(this, false,true,true,false);
		}

		public void DescriptionKeyDown(Object Sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode.ToString()=="Return" || e.KeyCode.ToString()=="Down" || e.KeyCode.ToString()=="Enter")
				this.ParentForm.SelectNextControl(this, true,true,true,false);
			if (e.KeyCode.ToString()=="Up")
				this.SelectNextControl(this.ActiveControl, false,true,true,false);
		}

		private void ArrangeFieldWidth(int intWidth) {
			try {
				txtCode.Width=intWidth;
				txtDescription.Left=txtCode.Right+4;
				// With the control 254 wide and the code box 80, the description box gets Left 84
				// and width 168, the designer layout.
				txtDescription.Width=this.Width-txtCode.Width-6;
			}
			catch {
			}
		}
		#endregion

		private void CodeNameCollection_Resize(object sender, System.EventArgs e) {
			try {
				// The code box keeps its width and the description box takes up the change in
				// size.
				txtDescription.Width=this.Width-txtCode.Width-6;
			}
			catch {
			}
		}
	}
}
