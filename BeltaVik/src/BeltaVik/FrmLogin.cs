/*
 * Collects credentials for the two-step login and keeps one LoginBag across both OK clicks, so the
 * values sent by the first Session.Login are still in the bag for the second. Which step a click
 * performs is read from the bag's LoginStep, which this form never sets itself.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using XRemoting;
using XRemoting.Data;
using XRemoting.Snapshot.IO;

namespace BeltaVik
{
	/// <summary>
	/// Login form: code, birth date and PIN for the first Session.Login, then the two password
	/// characters at the positions the server gave, or the token, for the second; it closes when
	/// the login is done. Server errors are shown and the form stays open for a retry.
	/// </summary>
	public class FrmLogin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblCode;
		private System.Windows.Forms.TextBox txtCode;
		private System.Windows.Forms.Label lblBirthDate;
		private System.Windows.Forms.TextBox txtBirthDate;
		private System.Windows.Forms.Label lblPin;
		private System.Windows.Forms.TextBox txtPin;
		private System.Windows.Forms.Label lblFirst;
		private System.Windows.Forms.TextBox txtFirst;
		private System.Windows.Forms.Label lblSecond;
		private System.Windows.Forms.TextBox txtSecond;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		private readonly LoginBag loginParameter = new LoginBag();

		public FrmLogin()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblCode = new System.Windows.Forms.Label();
			this.txtCode = new System.Windows.Forms.TextBox();
			this.lblBirthDate = new System.Windows.Forms.Label();
			this.txtBirthDate = new System.Windows.Forms.TextBox();
			this.lblPin = new System.Windows.Forms.Label();
			this.txtPin = new System.Windows.Forms.TextBox();
			this.lblFirst = new System.Windows.Forms.Label();
			this.txtFirst = new System.Windows.Forms.TextBox();
			this.lblSecond = new System.Windows.Forms.Label();
			this.txtSecond = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblCode
			// 
			this.lblCode.AutoSize = true;
			this.lblCode.Location = new System.Drawing.Point(10, 18);
			this.lblCode.Name = "lblCode";
			this.lblCode.Text = "codice cliente";
			// 
			// txtCode
			// 
			this.txtCode.Location = new System.Drawing.Point(190, 15);
			this.txtCode.Name = "txtCode";
			this.txtCode.Size = new System.Drawing.Size(120, 20);
			this.txtCode.TabIndex = 0;
			// 
			// lblBirthDate
			// 
			this.lblBirthDate.AutoSize = true;
			this.lblBirthDate.Location = new System.Drawing.Point(10, 48);
			this.lblBirthDate.Name = "lblBirthDate";
			this.lblBirthDate.Text = "data di nascita (gg/mm/aaaa)";
			// 
			// txtBirthDate
			// 
			this.txtBirthDate.Location = new System.Drawing.Point(190, 45);
			this.txtBirthDate.Name = "txtBirthDate";
			this.txtBirthDate.Size = new System.Drawing.Size(120, 20);
			this.txtBirthDate.TabIndex = 1;
			// 
			// lblPin
			// 
			this.lblPin.AutoSize = true;
			this.lblPin.Location = new System.Drawing.Point(10, 78);
			this.lblPin.Name = "lblPin";
			this.lblPin.Text = "PIN";
			// 
			// txtPin
			// 
			this.txtPin.Location = new System.Drawing.Point(190, 75);
			this.txtPin.Name = "txtPin";
			this.txtPin.PasswordChar = '*';
			this.txtPin.Size = new System.Drawing.Size(120, 20);
			this.txtPin.TabIndex = 2;
			// 
			// lblFirst
			// 
			this.lblFirst.AutoSize = true;
			this.lblFirst.Location = new System.Drawing.Point(10, 108);
			this.lblFirst.Name = "lblFirst";
			this.lblFirst.Visible = false;
			// 
			// txtFirst
			// 
			this.txtFirst.Location = new System.Drawing.Point(190, 105);
			this.txtFirst.Name = "txtFirst";
			this.txtFirst.PasswordChar = '*';
			this.txtFirst.Size = new System.Drawing.Size(120, 20);
			this.txtFirst.TabIndex = 3;
			this.txtFirst.Visible = false;
			// 
			// lblSecond
			// 
			this.lblSecond.AutoSize = true;
			this.lblSecond.Location = new System.Drawing.Point(10, 138);
			this.lblSecond.Name = "lblSecond";
			this.lblSecond.Visible = false;
			// 
			// txtSecond
			// 
			this.txtSecond.Location = new System.Drawing.Point(190, 135);
			this.txtSecond.MaxLength = 1;
			this.txtSecond.Name = "txtSecond";
			this.txtSecond.PasswordChar = '*';
			this.txtSecond.Size = new System.Drawing.Size(120, 20);
			this.txtSecond.TabIndex = 4;
			this.txtSecond.Visible = false;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(150, 170);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 5;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(235, 170);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "Annulla";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// FrmLogin
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(324, 205);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtSecond);
			this.Controls.Add(this.lblSecond);
			this.Controls.Add(this.txtFirst);
			this.Controls.Add(this.lblFirst);
			this.Controls.Add(this.txtPin);
			this.Controls.Add(this.lblPin);
			this.Controls.Add(this.txtBirthDate);
			this.Controls.Add(this.lblBirthDate);
			this.Controls.Add(this.txtCode);
			this.Controls.Add(this.lblCode);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmLogin";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "BeltaVik Logon";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// The first click makes the first Login and asks the second step's fields by the bag's
		/// LoginMode; the next one makes the second Login and closes the form once logged in.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (loginParameter.LoginStep == 1)
				{
					loginParameter.UserName = txtCode.Text;
					// ParseExact accepts only dd/MM/yyyy with the invariant culture; a date typed
					// any other way throws FormatException, which the last catch shows, and the
					// first step can be tried again.
					loginParameter.BirthDay = DateTime.ParseExact(txtBirthDate.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);
					loginParameter.Pin = txtPin.Text;
					Session.Login(loginParameter);

					bool password = loginParameter.LoginMode == LoginMode.LoginWithPassword;
					lblFirst.Text = password ? "carattere " + loginParameter.FirstCharacterPosition + " della password" : "token";
					lblSecond.Text = "carattere " + loginParameter.SecondCharacterPosition + " della password";
					// One character in password mode; in token mode 32767, the TextBox default,
					// lets the whole token be typed.
					txtFirst.MaxLength = password ? 1 : 32767;
					lblFirst.Visible = txtFirst.Visible = true;
					// The second character box appears only in password mode; in token mode
					// txtFirst alone holds the token.
					lblSecond.Visible = txtSecond.Visible = password;
					// The first step's fields are locked so their values cannot change between the
					// two Login calls.
					txtCode.Enabled = txtBirthDate.Enabled = txtPin.Enabled = false;
					txtFirst.Focus();
					return;
				}

				if (loginParameter.LoginMode == LoginMode.LoginWithPassword)
				{
					// An empty box throws IndexOutOfRangeException, which the last catch shows as
					// a message.
					loginParameter.FirstCharacterOfPassword = txtFirst.Text[0];
					loginParameter.SecondCharacterOfPassword = txtSecond.Text[0];
				}
				else
					loginParameter.TokenPassword = txtFirst.Text;
				Session.Login(loginParameter);

				// If the second call returns without Session.LoggedIn being true, the form stays
				// open.
				if (Session.LoggedIn)
					this.Close();
			}
			catch (XRemotingServerException ex)
			{
				MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
