/*
 * Shows a fixed logon dialog that asks for two single characters of a password, at the positions
 * passed in as char1 and char2. Typing a character in one box moves focus onward, so two
 * keystrokes reach OK. On OK with both boxes filled, the characters are written into the LoginBag
 * given to the constructor, which is handed to Login2Complete before the form closes. Cancel just
 * closes it.
 */
namespace BridaTra{
  using System;
    using System.Drawing;
    using System.ComponentModel;
    using Microsoft.Win32;
    using System.Windows.Forms;

	using XRemoting.Data;

	public class Login2 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.TextBox txtPass1;
		private System.Windows.Forms.Label lblPass1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtPass2;
		private System.Windows.Forms.Label lblPass2;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOK;
		private XRemoting.Data.LoginBag loginParameter;

		public delegate void Login2CompleteHandler(XRemoting.Data.LoginBag lb);
		public event Login2CompleteHandler Login2Complete;


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.txtPass1 = new System.Windows.Forms.TextBox();
            this.lblPass1 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtPass2 = new System.Windows.Forms.TextBox();
            this.lblPass2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtPass1
            // 
            this.txtPass1.Location = new System.Drawing.Point(256, 45);
            this.txtPass1.MaxLength = 1;
            this.txtPass1.Name = "txtPass1";
            this.txtPass1.PasswordChar = '#';
            this.txtPass1.Size = new System.Drawing.Size(20, 20);
            this.txtPass1.TabIndex = 2;
            this.txtPass1.TextChanged += new System.EventHandler(this.txtPass1_TextChanged);
            // 
            // lblPass1
            // 
            this.lblPass1.AutoSize = true;
            this.lblPass1.Location = new System.Drawing.Point(12, 45);
            this.lblPass1.Name = "lblPass1";
            this.lblPass1.Size = new System.Drawing.Size(109, 13);
            this.lblPass1.TabIndex = 1;
            this.lblPass1.Text = "inserisci il 0° carattere";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Password";
            // 
            // txtPass2
            // 
            this.txtPass2.Location = new System.Drawing.Point(256, 71);
            this.txtPass2.MaxLength = 1;
            this.txtPass2.Name = "txtPass2";
            this.txtPass2.PasswordChar = '#';
            this.txtPass2.Size = new System.Drawing.Size(20, 20);
            this.txtPass2.TabIndex = 4;
            this.txtPass2.TextChanged += new System.EventHandler(this.txtPass2_TextChanged);
            // 
            // lblPass2
            // 
            this.lblPass2.AutoSize = true;
            this.lblPass2.Location = new System.Drawing.Point(12, 71);
            this.lblPass2.Name = "lblPass2";
            this.lblPass2.Size = new System.Drawing.Size(109, 13);
            this.lblPass2.TabIndex = 3;
            this.lblPass2.Text = "inserisci il 0° carattere";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(201, 109);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Annulla";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(120, 109);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // Login2
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(288, 144);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtPass2);
            this.Controls.Add(this.lblPass2);
            this.Controls.Add(this.txtPass1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblPass1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Login2";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zenvirel Trading Bridge Logon";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		public Login2(string char1, string char2, LoginBag lb)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Replace swaps each "0" in the designer text, so a char1 of "3" gives "inserisci il
			// 3° carattere".
			lblPass1.Text = lblPass1.Text.Replace("0", char1);
			lblPass2.Text = lblPass2.Text.Replace("0", char2);

			loginParameter = lb;
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{			
			// Each box has MaxLength 1, so the first character is the whole entry. The form stays
			// open until both boxes hold one.
			if (this.txtPass1.TextLength == 0 || this.txtPass2.TextLength == 0)
				return;
			loginParameter.FirstCharacterOfPassword = txtPass1.Text.ToCharArray()[0];
			loginParameter.SecondCharacterOfPassword = txtPass2.Text.ToCharArray()[0];
			Login2Complete(loginParameter);
			this.Close();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void txtPass1_TextChanged(object sender, System.EventArgs e)
		{
			// With MaxLength 1 this fires as soon as a character is typed and hands focus to the
			// second box.
			if (this.txtPass1.TextLength == this.txtPass1.MaxLength)
			{
				txtPass2.Focus();
			}
		}

		private void txtPass2_TextChanged(object sender, System.EventArgs e)
		{
			if (this.txtPass2.TextLength == this.txtPass2.MaxLength)
			{
				btnOK.Focus();
			}
		}
	}
}
