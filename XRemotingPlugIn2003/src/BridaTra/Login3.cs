/*
 * Dialog collecting a token of up to eight characters. OK copies the text into the caller's
 * LoginBag, raises Login2Complete with it and closes; Cancel just closes.
 */
using System;
using System.Windows.Forms;
using XRemoting.Data;

namespace BridaTra
{
	/// <summary>
	/// Summary description for Login3.
	/// </summary>
	public class Login3 : Form
	{
		private LoginBag loginParameter;
		private System.ComponentModel.IContainer components;
		private TextBox txtToken;
		private Label label2;
		private Button btnAnnulla;
		private Button btnOK;

		public delegate void Login2CompleteHandler(LoginBag lb);
		public event Login2CompleteHandler Login2Complete;

		public Login3(LoginBag lb)
		{
			InitializeComponent();
			loginParameter = lb;
		}

		private void txtToken_TextChanged(object sender, EventArgs e)
		{			
			// MaxLength is 8, so focus jumps to OK once the eighth character is typed.
			if (txtToken.TextLength == txtToken.MaxLength)
			{
				btnOK.Focus();
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The text is copied as typed with no length check, so an empty or short token is
			// passed on as well.
			loginParameter.TokenPassword = txtToken.Text;
			Login2Complete(loginParameter);
			Close();
		}

		private void btnAnnulla_Click(object sender, EventArgs e)
		{
			Close();
		}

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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtToken = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.btnAnnulla = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtToken
			// 
			this.txtToken.Location = new System.Drawing.Point(72, 42);
			this.txtToken.MaxLength = 8;
			this.txtToken.Name = "txtToken";
			this.txtToken.Size = new System.Drawing.Size(110, 20);
			this.txtToken.TabIndex = 1;
			this.txtToken.TextChanged += new System.EventHandler(this.txtToken_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(29, 45);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(34, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "token";
			// 
			// btnAnnulla
			// 
			this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnAnnulla.Location = new System.Drawing.Point(107, 109);
			this.btnAnnulla.Name = "btnAnnulla";
			this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
			this.btnAnnulla.TabIndex = 3;
			this.btnAnnulla.Text = "Annulla";
			this.btnAnnulla.UseVisualStyleBackColor = true;
			this.btnAnnulla.Click += new System.EventHandler(this.btnAnnulla_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(26, 109);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// Login3
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnAnnulla;
			this.ClientSize = new System.Drawing.Size(194, 144);
			this.ControlBox = false;
			this.Controls.Add(this.btnAnnulla);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txtToken);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Login3";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Zenvirel Trading Bridge Logon";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
