/*
 * Collects a token in a fixed dialog and hands it back through the LoginBag given to the
 * constructor. OK writes the text box into that bag's TokenPassword, raises Login2Complete with
 * the same bag and closes. Annulla closes without touching the bag or raising the event.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using XRemoting.Data;
using XRemotingPlugIn2007.XTypes;

namespace BridaTra
{
	public class Login3 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Variabile di progettazione richiesta.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TextBox txtToken;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button btnAnnulla;
		private System.Windows.Forms.Button btnOK;

		/// <summary>
		/// Same object the caller passed in; OK changes it in place rather than building a new bag.
		/// </summary>
		private LoginBag loginParameter;

		public delegate void Login2CompleteHandler(LoginBag lb);
		public event Login2CompleteHandler Login2Complete;

		/// <summary>
		/// Pulire le risorse in uso.
		/// </summary>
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

		#region Designer generated code
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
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
			this.txtToken.Size = new System.Drawing.Size(204, 20);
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
			this.btnAnnulla.Location = new System.Drawing.Point(201, 109);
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
			this.btnOK.Location = new System.Drawing.Point(120, 109);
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
			this.ClientSize = new System.Drawing.Size(291, 144);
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


		public Login3(LoginBag lb)
		{
			//
			// Necessario per il supporto di Progettazione Windows Form
			//
			InitializeComponent();

			loginParameter = lb;

		}



		private void txtToken_TextChanged(object sender, System.EventArgs e)

		{

			// MaxLength is 8, so typing the eighth character moves focus to OK.
			if (txtToken.TextLength == txtToken.MaxLength) {

				btnOK.Focus();

			}

		}



		private void btnOK_Click(object sender, System.EventArgs e)

		{

			loginParameter.TokenPassword = txtToken.Text;

			// Subscribers get the completed bag only here.
			Login2Complete(loginParameter);

			this.Close();

		}



		private void btnAnnulla_Click(object sender, System.EventArgs e)

		{

			Close();

		}


	}
}
