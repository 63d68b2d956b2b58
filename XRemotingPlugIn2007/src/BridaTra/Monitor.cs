/*
 * Shows a grid of counters against five sampled times and lets the user set the server's update
 * interval. The static data array is filled once when the type loads and read by every
 * Monitor_Update, which rebuilds all rows; each sample column's header shows that sample's time.
 */
using System;
using System.Windows.Forms;
using XRemotingPlugIn2007.XTypes;

namespace BridaTra
{
	/// <summary>
	/// Monitor of the RTD server: the last five samples of its counters, newest first, which
	/// Connect shifts every second, and the update interval of the server's thread
	/// (Server.ThreadInterval), which the user may change. Closing only hides it, so the one
	/// window is shown again by the next Controllo parametri.
	/// </summary>
	public class Monitor : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public and static, so the code that shifts the samples writes the same five objects this
		/// window reads.
		/// </summary>
		public static MonitorData[] data = NewData();

		private System.Windows.Forms.ListView lvDati;
		private System.Windows.Forms.Label lblIntervallo;
		private System.Windows.Forms.NumericUpDown nudIntervallo;
		private System.Windows.Forms.Button btnApplica;

		private static MonitorData[] NewData()
		{
			MonitorData[] samples = new MonitorData[5];
			for (int i = 0; i < samples.Length; i++)
			{
				samples[i] = new MonitorData();
				samples[i].Init();
			}
			return samples;
		}

		public Monitor()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lvDati = new System.Windows.Forms.ListView();
			this.lblIntervallo = new System.Windows.Forms.Label();
			this.nudIntervallo = new System.Windows.Forms.NumericUpDown();
			this.btnApplica = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudIntervallo)).BeginInit();
			this.SuspendLayout();
			// 
			// lvDati
			// 
			this.lvDati.Columns.Add("Contatore", 230);
			for (int i = 0; i < data.Length; i++)
				this.lvDati.Columns.Add("", 70, System.Windows.Forms.HorizontalAlignment.Right);
			this.lvDati.FullRowSelect = true;
			this.lvDati.Location = new System.Drawing.Point(10, 10);
			this.lvDati.Name = "lvDati";
			this.lvDati.Size = new System.Drawing.Size(590, 250);
			this.lvDati.TabIndex = 0;
			this.lvDati.View = System.Windows.Forms.View.Details;
			// 
			// lblIntervallo
			// 
			this.lblIntervallo.AutoSize = true;
			this.lblIntervallo.Location = new System.Drawing.Point(10, 275);
			this.lblIntervallo.Name = "lblIntervallo";
			this.lblIntervallo.Text = "Intervallo di aggiornamento (ms)";
			// 
			// nudIntervallo
			// 
			this.nudIntervallo.Location = new System.Drawing.Point(220, 272);
			this.nudIntervallo.Maximum = new decimal(new int[] { 60000, 0, 0, 0 });
			this.nudIntervallo.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
			this.nudIntervallo.Increment = new decimal(new int[] { 100, 0, 0, 0 });
			this.nudIntervallo.Name = "nudIntervallo";
			this.nudIntervallo.Size = new System.Drawing.Size(90, 20);
			this.nudIntervallo.TabIndex = 1;
			// 
			// btnApplica
			// 
			this.btnApplica.Location = new System.Drawing.Point(320, 270);
			this.btnApplica.Name = "btnApplica";
			this.btnApplica.Size = new System.Drawing.Size(75, 23);
			this.btnApplica.TabIndex = 2;
			this.btnApplica.Text = "Applica";
			this.btnApplica.Click += new System.EventHandler(this.btnApplica_Click);
			// 
			// Monitor
			// 
			this.ClientSize = new System.Drawing.Size(610, 305);
			this.Controls.Add(this.btnApplica);
			this.Controls.Add(this.nudIntervallo);
			this.Controls.Add(this.lblIntervallo);
			this.Controls.Add(this.lvDati);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Monitor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Zenvirel Trading Bridge - Controllo parametri";
			this.Load += new System.EventHandler(this.Monitor_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Monitor_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.nudIntervallo)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void Monitor_Load(object sender, System.EventArgs e)
		{
			// NumericUpDown.Value throws ArgumentOutOfRangeException outside 10..60000, so the
			// server's interval is clamped first: 5 shows as 10, 90000 as 60000.
			this.nudIntervallo.Value = Math.Max(this.nudIntervallo.Minimum, Math.Min(this.nudIntervallo.Maximum, Server.ThreadInterval));
			Monitor_Update();
		}

		private void Monitor_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if (e.CloseReason == System.Windows.Forms.CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		private void btnApplica_Click(object sender, System.EventArgs e)
		{
			// Only Applica writes the box back to the server.
			Server.ThreadInterval = (int)this.nudIntervallo.Value;
		}

		/// <summary>
		/// Shows the five samples. Called every second from the timer thread: it hands itself to the
		/// form's thread, and does nothing while the window has not been created.
		/// </summary>
		public void Monitor_Update()
		{
			// Without a handle InvokeRequired is false and BeginInvoke would fail, so nothing is
			// drawn until the window exists.
			if (!this.IsHandleCreated)
				return;
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new MethodInvoker(Monitor_Update));
				return;
			}

			for (int i = 0; i < data.Length; i++)
				this.lvDati.Columns[i + 1].Text = data[i].ora == DateTime.MinValue ? "-" : data[i].ora.ToString("HH:mm:ss");

			string[] nomi = { "Messaggi ricevuti", "Price sottoscritti", "Book sottoscritti", "Extended book sottoscritti",
				"Valori osservati", "Aggiornamenti valori totali", "Aggiornamenti ricevuti monitorati",
				"Aggiornamenti ricevuti persi", "Aggiornamenti effettuati monitorati", "Aggiornamenti Excel" };
			this.lvDati.BeginUpdate();
			this.lvDati.Items.Clear();
			for (int riga = 0; riga < nomi.Length; riga++)
			{
				ListViewItem item = new ListViewItem(nomi[riga]);
				foreach (MonitorData md in data)
				{
					// valori must list the counters in the same order as nomi, since riga picks
					// one from each.
					long[] valori = { md.numMessaggi, md.numPriceSottoscritti, md.numBookSottoscritti, md.numExtendedBookSottoscritti,
						md.numValoriOsservati, md.numAggiornamentiValoriTotali, md.numAggiornamentiRicevutiValoriMonitorati,
						md.numAggiornamentiRicevutiPersi, md.numAggiornamentiEffettuatiValoriMonitorati, md.numAggiornamentiExcel };
					item.SubItems.Add(valori[riga].ToString());
				}
				this.lvDati.Items.Add(item);
			}
			this.lvDati.EndUpdate();
		}
	}
}
