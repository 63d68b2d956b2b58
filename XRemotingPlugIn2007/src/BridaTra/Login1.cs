/*
 * Collects the first login step: customer code, birth date typed as separate day, month and year
 * boxes, and a PIN. Filling a box to its MaxLength moves focus to the next box in tab order. On OK
 * the values go into a LoginBag and XRemoting.Session.Login is called. The mode it reports decides
 * what LoginData is raised through Login1Complete before the form closes, and an exception is
 * shown in a message box and leaves the form open for another try.
 */
using System;
using System.Windows.Forms;
using XRemoting.Snapshot;
using XRemoting.Data;
using XRemotingPlugIn2007.XTypes;

namespace BridaTra
{
	public class Login1 : System.Windows.Forms.Form
	{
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
		
        /// <summary>
        /// Password positions reported by the server, kept as text for LoginData; set only in
        /// password mode.
        /// </summary>
        private string pass1, pass2;

        /// <summary>
        /// Filled on OK and handed on by reference inside LoginData, so the next step reads the
        /// mode and positions Session.Login left in it.
        /// </summary>
        private XRemoting.Data.LoginBag loginParameter = new XRemoting.Data.LoginBag();

        #region delega e evento

        public delegate void Login1CompleteHandler(LoginData logdata);
        /// <summary>
        /// Raised without a null check, so a handler must be attached before OK is pressed;
        /// MenuFunctions.Login attaches one right after construction.
        /// </summary>
        public event Login1CompleteHandler Login1Complete;

        #endregion

        protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		public Login1()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
            this.label1 = new System.Windows.Forms.Label();
            this.txtCustCode = new System.Windows.Forms.TextBox();
            this.txtBirthDay = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtPIN = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtBirthMonth = new System.Windows.Forms.TextBox();
            this.txtBirthYear = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(73, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "codice cliente";
            // 
            // txtCustCode
            // 
            this.txtCustCode.Location = new System.Drawing.Point(98, 15);
            this.txtCustCode.MaxLength = 256;
            this.txtCustCode.Name = "txtCustCode";
            this.txtCustCode.Size = new System.Drawing.Size(178, 20);
            this.txtCustCode.TabIndex = 1;
            this.txtCustCode.TextChanged += new System.EventHandler(this.txtCustCode_TextChanged);
            this.txtCustCode.LostFocus += new System.EventHandler(this.txtCustCode_LostFocus);
            // 
            // txtBirthDay
            // 
            this.txtBirthDay.Location = new System.Drawing.Point(98, 41);
            this.txtBirthDay.MaxLength = 2;
            this.txtBirthDay.Name = "txtBirthDay";
            this.txtBirthDay.Size = new System.Drawing.Size(20, 20);
            this.txtBirthDay.TabIndex = 3;
            this.txtBirthDay.TextChanged += new System.EventHandler(this.txtBirthDay_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "data di nascita";
            // 
            // txtPIN
            // 
            this.txtPIN.Location = new System.Drawing.Point(98, 67);
            this.txtPIN.MaxLength = 256;
            this.txtPIN.Name = "txtPIN";
            this.txtPIN.PasswordChar = '#';
            this.txtPIN.Size = new System.Drawing.Size(178, 20);
            this.txtPIN.TabIndex = 7;
            this.txtPIN.TextChanged += new System.EventHandler(this.txtPIN_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(26, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "codice PIN";
            // 
            // txtBirthMonth
            // 
            this.txtBirthMonth.Location = new System.Drawing.Point(121, 41);
            this.txtBirthMonth.MaxLength = 2;
            this.txtBirthMonth.Name = "txtBirthMonth";
            this.txtBirthMonth.Size = new System.Drawing.Size(20, 20);
            this.txtBirthMonth.TabIndex = 4;
            this.txtBirthMonth.TextChanged += new System.EventHandler(this.txtBirthMonth_TextChanged);
            // 
            // txtBirthYear
            // 
            this.txtBirthYear.Location = new System.Drawing.Point(144, 41);
            this.txtBirthYear.MaxLength = 4;
            this.txtBirthYear.Name = "txtBirthYear";
            this.txtBirthYear.Size = new System.Drawing.Size(132, 20);
            this.txtBirthYear.TabIndex = 5;
            this.txtBirthYear.TextChanged += new System.EventHandler(this.txtBirthYear_TextChanged);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(120, 109);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(201, 109);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Annulla";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // Login1
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(288, 144);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtBirthYear);
            this.Controls.Add(this.txtBirthMonth);
            this.Controls.Add(this.txtPIN);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtBirthDay);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtCustCode);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Login1";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zenvirel Trading Bridge Logon";
            this.Load += new System.EventHandler(this.frmLogin1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		private void frmLogin1_Load(object sender, System.EventArgs e)
		{
			txtCustCode.Text = string.Empty;
			txtBirthDay.Text = string.Empty;
			txtBirthMonth.Text = string.Empty;
			txtBirthYear.Text = string.Empty;
			txtPIN.Text = string.Empty;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
            try
            {
                this.loginParameter.UserName = txtCustCode.Text;
                // Year, month and day are parsed separately, e.g. 05/03/1980 becomes 5 March 1980;
                // a non-numeric box or an impossible date such as 31/02 throws and is reported by
                // the general catch.
                this.loginParameter.BirthDay = new System.DateTime(int.Parse(txtBirthYear.Text), int.Parse(txtBirthMonth.Text), int.Parse(txtBirthDay.Text));
                this.loginParameter.Pin = txtPIN.Text;

                // Must follow the filling of the bag, because the mode and character positions
                // checked next are read from the bag after this call.
                XRemoting.Session.Login(loginParameter);

                // Only password mode carries password positions. Token mode passes empty strings.
                if (loginParameter.LoginMode == XRemoting.LoginMode.LoginWithPassword)
                {
                    pass1 = loginParameter.FirstCharacterPosition.ToString();
                    pass2 = loginParameter.SecondCharacterPosition.ToString();
                    this.Login1Complete(new LoginData(pass1, pass2, loginParameter.LoginMode, loginParameter));
                }
                else    if (loginParameter.LoginMode == XRemoting.LoginMode.LoginWithToken)
                {
                    this.Login1Complete(new LoginData("", "", loginParameter.LoginMode, loginParameter));
                }
                else
                    MessageBox.Show("Modalità di logon non prevista", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                // Also reached for an unexpected mode, so the form closes after the warning
                // without raising Login1Complete.
                this.Close();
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

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void txtCustCode_TextChanged(object sender, System.EventArgs e)
		{
			// With MaxLength 256, focus moves to the day box only once 256 characters are typed;
			// the birth date boxes move on after 2, 2 and 4.
			if(this.txtCustCode.TextLength == this.txtCustCode.MaxLength)
				this.txtBirthDay.Focus();
		}

		private void txtCustCode_LostFocus(object sender, System.EventArgs e)
		{
		}

		private void txtBirthDay_TextChanged(object sender, System.EventArgs e)
		{
			if(this.txtBirthDay.TextLength == this.txtBirthDay.MaxLength)
				this.txtBirthMonth.Focus();
		}

		private void txtBirthMonth_TextChanged(object sender, System.EventArgs e)
		{
			if(this.txtBirthMonth.TextLength == this.txtBirthMonth.MaxLength)
				this.txtBirthYear.Focus();
		}

		private void txtBirthYear_TextChanged(object sender, System.EventArgs e)
		{
			if(this.txtBirthYear.TextLength == this.txtBirthYear.MaxLength)
				this.txtPIN.Focus();
		}

		private void txtPIN_TextChanged(object sender, System.EventArgs e)
		{
			if(this.txtPIN.TextLength == this.txtPIN.MaxLength)
				btnOK.Focus();
		}
    }
}
