/*
 * Shows a fixed login dialog that collects a customer code, a birth date split into day, month and
 * year boxes, and a PIN. Focus moves forward as each box fills, and a short customer code is
 * left-padded with zeros. On OK the inputs go into a shared LoginBag and XRemoting.Session.Login
 * is called. Login1Complete is then raised with a LoginData shaped by the LoginMode found in the
 * bag afterwards. Parse and login errors are shown in a message box.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

namespace BridaTra
{

	/// <summary>
	/// Summary description for Login.
	/// </summary>
	public class Login1 : System.Windows.Forms.Form
	{
		#region Delegate
		/// <summary>
		/// Subscribers receive the LoginData built in btnOK_Click once the login call has returned.
		/// </summary>
		public delegate void Login1CompleteHandler(XRemotingPlugIn2007.XTypes.LoginData logdata);
		public event Login1CompleteHandler Login1Complete; 
		#endregion

		#region newDLCLogin
		/// <summary>
		/// One bag serves every OK click: the fields are set before Login, and LoginMode and the
		/// character positions are read after it.
		/// </summary>
		XRemoting.Data.LoginBag loginParameter = new XRemoting.Data.LoginBag();
		#endregion

		#region variabili private
		string pass1;
		string pass2;
		#endregion

		#region proprietà designer
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtCustCode;
		private System.Windows.Forms.TextBox txtBirthDay;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtPIN;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox txtBirthMonth;
		private System.Windows.Forms.TextBox txtBirthYear;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		#endregion

		#region Sub New
		public Login1()
		{
			//
			// Required designer method
			//
			InitializeComponent();
		}
		#endregion

		#region Sub Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Login Complete OK
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				loginParameter.UserName = txtCustCode.Text;
				// int.Parse throws on empty or non-numeric text, and the DateTime constructor
				// throws on an impossible date such as day 31, month 2. Both cases land in the
				// general catch below.
				loginParameter.BirthDay = new DateTime(int.Parse(txtBirthYear.Text),int.Parse(txtBirthMonth.Text),int.Parse(txtBirthDay.Text));
				loginParameter.Pin = txtPIN.Text;
				// LoginMode and the character positions are read from the bag only after this
				// call.
				XRemoting.Session.Login(loginParameter);
				if (loginParameter.LoginMode == XRemoting.LoginMode.LoginWithPassword)
				{
					// In password mode the two character positions returned by the server are
					// passed on as strings. In token mode they are passed as empty strings.
					pass1 = loginParameter.FirstCharacterPosition.ToString();
					pass2 = loginParameter.SecondCharacterPosition.ToString();
					Login1Complete(new XRemotingPlugIn2007.XTypes.LoginData(pass1, pass2, XRemoting.LoginMode.LoginWithPassword, loginParameter));
				}
				else if (loginParameter.LoginMode == XRemoting.LoginMode.LoginWithToken)
				{
					Login1Complete(new XRemotingPlugIn2007.XTypes.LoginData("", "", XRemoting.LoginMode.LoginWithToken, loginParameter));
				}
				else
				{
					// An unrecognised mode raises no event, but Close below still runs.
					MessageBox.Show("Modalità di logon non prevista", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}

				// Reached only when nothing above threw.
				Close();
			}
			catch (XRemoting.Snapshot.IO.XRemotingServerException ex)
			{
				MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		} 
		#endregion

		#region Login Cancel
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		#region eventi di gestione del form
		private void frmLogin1_Load(object sender, System.EventArgs e)
		{
			txtCustCode.Text = string.Empty;
			txtBirthDay.Text = string.Empty;
			txtBirthMonth.Text = string.Empty;
			txtBirthYear.Text = string.Empty;
			txtPIN.Text = string.Empty;
		}

		#region text Box evetns
		private void txtCustCode_TextChanged(object sender, System.EventArgs e)
		{
			// The boxes advance in order: code (8 chars), day (2), month (2), year (4), PIN (4),
			// then the OK button.
			if (txtCustCode.TextLength == txtCustCode.MaxLength)
			{
				txtBirthDay.Focus();
			}
		}

		private void txtCustCode_LostFocus(object sender, System.EventArgs e)
		{
			// Builds a string of MaxLength zeros to take padding from, for example "00000000" for
			// 8.
			string z = "";
			for (int i = 0; i < txtCustCode.MaxLength; i++)
			{
				z += "0";
			}
			if (txtCustCode.TextLength > 0 && txtCustCode.TextLength < txtCustCode.MaxLength)
			{
				// With "123" the padding is "00000000".Substring(3) = "00000", giving "00000123".
				// An empty box is left as it is. Setting Text fires TextChanged, and the length
				// now equals MaxLength, so focus moves to txtBirthDay.
				txtCustCode.Text = z.Substring(txtCustCode.TextLength) + txtCustCode.Text;
			}
		}

		private void txtBirthDay_TextChanged(object sender, System.EventArgs e)
		{
			if (txtBirthDay.TextLength == txtBirthDay.MaxLength)
			{
				txtBirthMonth.Focus();
			}
		}

		private void txtBirthMonth_TextChanged(object sender, System.EventArgs e)
		{
			if (txtBirthMonth.TextLength == txtBirthMonth.MaxLength)
			{
				txtBirthYear.Focus();
			}
		}

		private void txtBirthYear_TextChanged(object sender, System.EventArgs e)
		{
			if (txtBirthYear.TextLength == txtBirthYear.MaxLength)
			{
				txtPIN.Focus();
			}
		}
		
		private void txtPIN_TextChanged(object sender, System.EventArgs e)
		{
			if (txtPIN.TextLength == txtPIN.MaxLength)
			{
				btnOK.Focus();
			}
		}
		#endregion
		#endregion
		
		#region Visual Studio generated code
		/// <summary>
		/// AcceptButton makes Enter trigger btnOK_Click, and CancelButton makes Esc trigger
		/// btnCancel_Click. ControlBox false removes the title-bar close box.
		/// </summary>
		private void InitializeComponent()
		{
			label1 = new System.Windows.Forms.Label();
			txtCustCode = new System.Windows.Forms.TextBox();
			txtBirthDay = new System.Windows.Forms.TextBox();
			label2 = new System.Windows.Forms.Label();
			txtPIN = new System.Windows.Forms.TextBox();
			label3 = new System.Windows.Forms.Label();
			txtBirthMonth = new System.Windows.Forms.TextBox();
			txtBirthYear = new System.Windows.Forms.TextBox();
			btnOK = new System.Windows.Forms.Button();
			btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(10, 18);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(73, 13);
			label1.TabIndex = 0;
			label1.Text = "codice cliente";
			// 
			// txtCustCode
			// 
			txtCustCode.Location = new System.Drawing.Point(98, 15);
			txtCustCode.MaxLength = 8;
			txtCustCode.Name = "txtCustCode";
			txtCustCode.Size = new System.Drawing.Size(84, 20);
			txtCustCode.TabIndex = 1;
			txtCustCode.TextChanged += new System.EventHandler(txtCustCode_TextChanged);
			txtCustCode.LostFocus += new System.EventHandler(txtCustCode_LostFocus);
			// 
			// txtBirthDay
			// 
			txtBirthDay.Location = new System.Drawing.Point(98, 41);
			txtBirthDay.MaxLength = 2;
			txtBirthDay.Name = "txtBirthDay";
			txtBirthDay.Size = new System.Drawing.Size(20, 20);
			txtBirthDay.TabIndex = 3;
			txtBirthDay.TextChanged += new System.EventHandler(txtBirthDay_TextChanged);
			// 
			// label2
			// 
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(6, 44);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(76, 13);
			label2.TabIndex = 2;
			label2.Text = "data di nascita";
			// 
			// txtPIN
			// 
			txtPIN.Location = new System.Drawing.Point(98, 67);
			txtPIN.MaxLength = 4;
			txtPIN.Name = "txtPIN";
			txtPIN.PasswordChar = '#';
			txtPIN.Size = new System.Drawing.Size(84, 20);
			txtPIN.TabIndex = 7;
			txtPIN.TextChanged += new System.EventHandler(txtPIN_TextChanged);
			// 
			// label3
			// 
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(26, 70);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(60, 13);
			label3.TabIndex = 6;
			label3.Text = "codice PIN";
			// 
			// txtBirthMonth
			// 
			txtBirthMonth.Location = new System.Drawing.Point(121, 41);
			txtBirthMonth.MaxLength = 2;
			txtBirthMonth.Name = "txtBirthMonth";
			txtBirthMonth.Size = new System.Drawing.Size(20, 20);
			txtBirthMonth.TabIndex = 4;
			txtBirthMonth.TextChanged += new System.EventHandler(txtBirthMonth_TextChanged);
			// 
			// txtBirthYear
			// 
			txtBirthYear.Location = new System.Drawing.Point(144, 41);
			txtBirthYear.MaxLength = 4;
			txtBirthYear.Name = "txtBirthYear";
			txtBirthYear.Size = new System.Drawing.Size(38, 20);
			txtBirthYear.TabIndex = 5;
			txtBirthYear.TextChanged += new System.EventHandler(txtBirthYear_TextChanged);
			// 
			// btnOK
			// 
			btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			btnOK.Location = new System.Drawing.Point(26, 109);
			btnOK.Name = "btnOK";
			btnOK.Size = new System.Drawing.Size(75, 23);
			btnOK.TabIndex = 8;
			btnOK.Text = "OK";
			btnOK.UseVisualStyleBackColor = true;
			btnOK.Click += new System.EventHandler(btnOK_Click);
			// 
			// btnCancel
			// 
			btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(107, 109);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(75, 23);
			btnCancel.TabIndex = 9;
			btnCancel.Text = "Annulla";
			btnCancel.UseVisualStyleBackColor = true;
			btnCancel.Click += new System.EventHandler(btnCancel_Click);
			// 
			// Login1
			// 
			AcceptButton = btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(194, 144);
			ControlBox = false;
			Controls.Add(btnCancel);
			Controls.Add(btnOK);
			Controls.Add(txtBirthYear);
			Controls.Add(txtBirthMonth);
			Controls.Add(txtPIN);
			Controls.Add(label3);
			Controls.Add(txtBirthDay);
			Controls.Add(label2);
			Controls.Add(txtCustCode);
			Controls.Add(label1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "Login1";
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "Zenvirel Trading Bridge Logon";
			Load += new System.EventHandler(frmLogin1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		} 
		#endregion
	}
} //end of root namespace
