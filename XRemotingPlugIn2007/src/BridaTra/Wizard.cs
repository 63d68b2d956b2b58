/*
 * Dialog that lets a user search instruments, choose subscription elements and write subscription
 * formulas into the Excel workbook that opened it. The search button validates the filters and
 * starts a stock search whose replies arrive through a dispatch queue. Each reply is marshalled
 * onto the UI thread and fills the instrument grid between snapshot start and end messages. The
 * service combo decides which enum's names fill the element list. Selecting a grid row and a list
 * element builds a one-formula preview in the text box. The insert button writes one formula per
 * selected row and checked element, starting at Excel's active cell.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;

namespace BridaTra
{
    public class Wizard : Form
    {
        private System.ComponentModel.IContainer components;
        private DataGridView dgvStrumenti;
        private ComboBox cboFiltraPer;
        private Label lblTesto;
        private TextBox txtTestoRicerca;
        private ComboBox cboCorrispondenza;
        private Label lblServizio;
        private TextBox txtFunzione;
        private GroupBox grpFunzione;
        private System.Windows.Forms.Button btnInserisci;
        private System.Windows.Forms.ComboBox cboServizio;
        private System.Windows.Forms.Button btnAggiorna;
        private System.Windows.Forms.GroupBox grpStrumento;
        private System.Windows.Forms.ComboBox cboMercato;
        private System.Windows.Forms.GroupBox grpFiltroStrumento;
        private System.Windows.Forms.Label lblFiltraPer;
        private System.Windows.Forms.Label lblCorrispondenza;
        private System.Windows.Forms.Label lblMercato;
        private System.Windows.Forms.GroupBox grpMercato;
        private System.Windows.Forms.Label lblDiurnoSerale;
        private System.Windows.Forms.ComboBox cboDiurnoSerale;
        private System.Windows.Forms.GroupBox grpElementi;
        private System.Windows.Forms.Button btnNessuno;
        private System.Windows.Forms.Button btnTutti;
        private System.Windows.Forms.CheckedListBox lstElementi;
        private System.Windows.Forms.Button btnChiudi;
        /// <summary>
        /// Phase of the current snapshot load. It stays 0 outside a snapshot, and refresh updates
        /// are applied only then.
        /// </summary>
        private int snapshotStep;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.dgvStrumenti = new System.Windows.Forms.DataGridView();
            this.cboFiltraPer = new System.Windows.Forms.ComboBox();
            this.lblTesto = new System.Windows.Forms.Label();
            this.txtTestoRicerca = new System.Windows.Forms.TextBox();
            this.cboCorrispondenza = new System.Windows.Forms.ComboBox();
            this.lblServizio = new System.Windows.Forms.Label();
            this.txtFunzione = new System.Windows.Forms.TextBox();
            this.grpFunzione = new System.Windows.Forms.GroupBox();
            this.btnInserisci = new System.Windows.Forms.Button();
            this.cboServizio = new System.Windows.Forms.ComboBox();
            this.btnAggiorna = new System.Windows.Forms.Button();
            this.grpStrumento = new System.Windows.Forms.GroupBox();
            this.grpMercato = new System.Windows.Forms.GroupBox();
            this.lblDiurnoSerale = new System.Windows.Forms.Label();
            this.cboDiurnoSerale = new System.Windows.Forms.ComboBox();
            this.cboMercato = new System.Windows.Forms.ComboBox();
            this.lblMercato = new System.Windows.Forms.Label();
            this.grpFiltroStrumento = new System.Windows.Forms.GroupBox();
            this.lblFiltraPer = new System.Windows.Forms.Label();
            this.lblCorrispondenza = new System.Windows.Forms.Label();
            this.grpElementi = new System.Windows.Forms.GroupBox();
            this.lstElementi = new System.Windows.Forms.CheckedListBox();
            this.btnNessuno = new System.Windows.Forms.Button();
            this.btnTutti = new System.Windows.Forms.Button();
            this.btnChiudi = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStrumenti)).BeginInit();
            this.grpFunzione.SuspendLayout();
            this.grpStrumento.SuspendLayout();
            this.grpMercato.SuspendLayout();
            this.grpFiltroStrumento.SuspendLayout();
            this.grpElementi.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvStrumenti
            // 
            this.dgvStrumenti.AllowUserToAddRows = false;
            this.dgvStrumenti.AllowUserToDeleteRows = false;
            this.dgvStrumenti.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvStrumenti.Location = new System.Drawing.Point(251, 35);
            this.dgvStrumenti.Name = "dgvStrumenti";
            this.dgvStrumenti.ReadOnly = true;
            this.dgvStrumenti.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvStrumenti.Size = new System.Drawing.Size(524, 252);
            this.dgvStrumenti.TabIndex = 3;
            this.dgvStrumenti.SelectionChanged += new System.EventHandler(this.dgvStrumenti_SelectionChanged);
            // 
            // cboFiltraPer
            // 
            this.cboFiltraPer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFiltraPer.FormattingEnabled = true;
            this.cboFiltraPer.Items.AddRange(new object[] {
            "descrizione",
            "simbolo",
            "ISIN"});
            this.cboFiltraPer.Location = new System.Drawing.Point(111, 19);
            this.cboFiltraPer.Name = "cboFiltraPer";
            this.cboFiltraPer.Size = new System.Drawing.Size(121, 21);
            this.cboFiltraPer.TabIndex = 1;
            // 
            // lblTesto
            // 
            this.lblTesto.AutoSize = true;
            this.lblTesto.Location = new System.Drawing.Point(6, 49);
            this.lblTesto.Name = "lblTesto";
            this.lblTesto.Size = new System.Drawing.Size(89, 13);
            this.lblTesto.TabIndex = 2;
            this.lblTesto.Text = "testo da ricercare";
            // 
            // txtTestoRicerca
            // 
            this.txtTestoRicerca.Location = new System.Drawing.Point(111, 46);
            this.txtTestoRicerca.Name = "txtTestoRicerca";
            this.txtTestoRicerca.Size = new System.Drawing.Size(121, 20);
            this.txtTestoRicerca.TabIndex = 3;
            // 
            // cboCorrispondenza
            // 
            this.cboCorrispondenza.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCorrispondenza.FormattingEnabled = true;
            this.cboCorrispondenza.Items.AddRange(new object[] {
            "all\'inizio",
            "all\'interno",
            "esatta"});
            this.cboCorrispondenza.Location = new System.Drawing.Point(111, 72);
            this.cboCorrispondenza.Name = "cboCorrispondenza";
            this.cboCorrispondenza.Size = new System.Drawing.Size(121, 21);
            this.cboCorrispondenza.TabIndex = 5;
            // 
            // lblServizio
            // 
            this.lblServizio.AutoSize = true;
            this.lblServizio.Location = new System.Drawing.Point(3, 37);
            this.lblServizio.Name = "lblServizio";
            this.lblServizio.Size = new System.Drawing.Size(42, 13);
            this.lblServizio.TabIndex = 0;
            this.lblServizio.Text = "servizio";
            // 
            // txtFunzione
            // 
            this.txtFunzione.Location = new System.Drawing.Point(6, 19);
            this.txtFunzione.Name = "txtFunzione";
            this.txtFunzione.Size = new System.Drawing.Size(769, 20);
            this.txtFunzione.TabIndex = 0;
            // 
            // grpFunzione
            // 
            this.grpFunzione.Controls.Add(this.txtFunzione);
            this.grpFunzione.Location = new System.Drawing.Point(12, 314);
            this.grpFunzione.Name = "grpFunzione";
            this.grpFunzione.Size = new System.Drawing.Size(781, 48);
            this.grpFunzione.TabIndex = 2;
            this.grpFunzione.TabStop = false;
            this.grpFunzione.Text = "funzione da incollare";
            // 
            // btnInserisci
            // 
            this.btnInserisci.Location = new System.Drawing.Point(6, 318);
            this.btnInserisci.Name = "btnInserisci";
            this.btnInserisci.Size = new System.Drawing.Size(173, 23);
            this.btnInserisci.TabIndex = 5;
            this.btnInserisci.Text = "Inserisci";
            this.btnInserisci.UseVisualStyleBackColor = true;
            this.btnInserisci.Click += new System.EventHandler(this.btnInserisci_Click);
            // 
            // cboServizio
            // 
            this.cboServizio.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboServizio.FormattingEnabled = true;
            this.cboServizio.Items.AddRange(new object[] {
            "Book",
            "Price"});
            this.cboServizio.Location = new System.Drawing.Point(57, 34);
            this.cboServizio.Name = "cboServizio";
            this.cboServizio.Size = new System.Drawing.Size(122, 21);
            this.cboServizio.TabIndex = 1;
            this.cboServizio.SelectedIndexChanged += new System.EventHandler(this.cboServizio_SelectedIndexChanged);
            // 
            // btnAggiorna
            // 
            this.btnAggiorna.Location = new System.Drawing.Point(7, 264);
            this.btnAggiorna.Name = "btnAggiorna";
            this.btnAggiorna.Size = new System.Drawing.Size(238, 23);
            this.btnAggiorna.TabIndex = 2;
            this.btnAggiorna.Text = "Aggiorna risultati";
            this.btnAggiorna.UseVisualStyleBackColor = true;
            this.btnAggiorna.Click += new System.EventHandler(this.btnAggiorna_Click);
            // 
            // grpStrumento
            // 
            this.grpStrumento.Controls.Add(this.grpMercato);
            this.grpStrumento.Controls.Add(this.grpFiltroStrumento);
            this.grpStrumento.Controls.Add(this.btnAggiorna);
            this.grpStrumento.Controls.Add(this.dgvStrumenti);
            this.grpStrumento.Location = new System.Drawing.Point(12, 12);
            this.grpStrumento.Name = "grpStrumento";
            this.grpStrumento.Size = new System.Drawing.Size(781, 296);
            this.grpStrumento.TabIndex = 0;
            this.grpStrumento.TabStop = false;
            this.grpStrumento.Text = "selezione strumenti";
            // 
            // grpMercato
            // 
            this.grpMercato.Controls.Add(this.lblDiurnoSerale);
            this.grpMercato.Controls.Add(this.cboDiurnoSerale);
            this.grpMercato.Controls.Add(this.cboMercato);
            this.grpMercato.Controls.Add(this.lblMercato);
            this.grpMercato.Location = new System.Drawing.Point(6, 29);
            this.grpMercato.Name = "grpMercato";
            this.grpMercato.Size = new System.Drawing.Size(238, 82);
            this.grpMercato.TabIndex = 0;
            this.grpMercato.TabStop = false;
            this.grpMercato.Text = "selezione mercato";
            // 
            // lblDiurnoSerale
            // 
            this.lblDiurnoSerale.AutoSize = true;
            this.lblDiurnoSerale.Location = new System.Drawing.Point(28, 59);
            this.lblDiurnoSerale.Name = "lblDiurnoSerale";
            this.lblDiurnoSerale.Size = new System.Drawing.Size(69, 13);
            this.lblDiurnoSerale.TabIndex = 2;
            this.lblDiurnoSerale.Text = "diurno/serale";
            // 
            // cboDiurnoSerale
            // 
            this.cboDiurnoSerale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDiurnoSerale.FormattingEnabled = true;
            this.cboDiurnoSerale.Items.AddRange(new object[] {
            "entrambi",
            "diurno",
            "serale"});
            this.cboDiurnoSerale.Location = new System.Drawing.Point(111, 56);
            this.cboDiurnoSerale.Name = "cboDiurnoSerale";
            this.cboDiurnoSerale.Size = new System.Drawing.Size(121, 21);
            this.cboDiurnoSerale.TabIndex = 3;
            // 
            // cboMercato
            // 
            this.cboMercato.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMercato.FormattingEnabled = true;
            this.cboMercato.Items.AddRange(new object[] {
            "all\'inizio",
            "all\'interno",
            "uguale"});
            this.cboMercato.Location = new System.Drawing.Point(111, 29);
            this.cboMercato.Name = "cboMercato";
            this.cboMercato.Size = new System.Drawing.Size(121, 21);
            this.cboMercato.TabIndex = 1;
            // 
            // lblMercato
            // 
            this.lblMercato.AutoSize = true;
            this.lblMercato.Location = new System.Drawing.Point(54, 32);
            this.lblMercato.Name = "lblMercato";
            this.lblMercato.Size = new System.Drawing.Size(45, 13);
            this.lblMercato.TabIndex = 0;
            this.lblMercato.Text = "mercato";
            // 
            // grpFiltroStrumento
            // 
            this.grpFiltroStrumento.Controls.Add(this.cboFiltraPer);
            this.grpFiltroStrumento.Controls.Add(this.lblFiltraPer);
            this.grpFiltroStrumento.Controls.Add(this.txtTestoRicerca);
            this.grpFiltroStrumento.Controls.Add(this.lblCorrispondenza);
            this.grpFiltroStrumento.Controls.Add(this.lblTesto);
            this.grpFiltroStrumento.Controls.Add(this.cboCorrispondenza);
            this.grpFiltroStrumento.Location = new System.Drawing.Point(7, 117);
            this.grpFiltroStrumento.Name = "grpFiltroStrumento";
            this.grpFiltroStrumento.Size = new System.Drawing.Size(238, 100);
            this.grpFiltroStrumento.TabIndex = 1;
            this.grpFiltroStrumento.TabStop = false;
            this.grpFiltroStrumento.Text = "filtra strumenti in base a campo";
            // 
            // lblFiltraPer
            // 
            this.lblFiltraPer.AutoSize = true;
            this.lblFiltraPer.Location = new System.Drawing.Point(54, 22);
            this.lblFiltraPer.Name = "lblFiltraPer";
            this.lblFiltraPer.Size = new System.Drawing.Size(44, 13);
            this.lblFiltraPer.TabIndex = 0;
            this.lblFiltraPer.Text = "filtra per";
            // 
            // lblCorrispondenza
            // 
            this.lblCorrispondenza.AutoSize = true;
            this.lblCorrispondenza.Location = new System.Drawing.Point(15, 75);
            this.lblCorrispondenza.Name = "lblCorrispondenza";
            this.lblCorrispondenza.Size = new System.Drawing.Size(79, 13);
            this.lblCorrispondenza.TabIndex = 4;
            this.lblCorrispondenza.Text = "corrispondenza";
            // 
            // grpElementi
            // 
            this.grpElementi.Controls.Add(this.lstElementi);
            this.grpElementi.Controls.Add(this.btnNessuno);
            this.grpElementi.Controls.Add(this.btnTutti);
            this.grpElementi.Controls.Add(this.cboServizio);
            this.grpElementi.Controls.Add(this.lblServizio);
            this.grpElementi.Controls.Add(this.btnInserisci);
            this.grpElementi.Location = new System.Drawing.Point(799, 12);
            this.grpElementi.Name = "grpElementi";
            this.grpElementi.Size = new System.Drawing.Size(188, 350);
            this.grpElementi.TabIndex = 1;
            this.grpElementi.TabStop = false;
            this.grpElementi.Text = "selezione elementi";
            // 
            // lstElementi
            // 
            this.lstElementi.CheckOnClick = true;
            this.lstElementi.FormattingEnabled = true;
            this.lstElementi.Location = new System.Drawing.Point(6, 63);
            this.lstElementi.Name = "lstElementi";
            this.lstElementi.Size = new System.Drawing.Size(173, 214);
            this.lstElementi.TabIndex = 2;
            this.lstElementi.SelectedIndexChanged += new System.EventHandler(this.lstElementi_SelectedIndexChanged);
            // 
            // btnNessuno
            // 
            this.btnNessuno.Location = new System.Drawing.Point(101, 289);
            this.btnNessuno.Name = "btnNessuno";
            this.btnNessuno.Size = new System.Drawing.Size(78, 23);
            this.btnNessuno.TabIndex = 4;
            this.btnNessuno.Text = "Nessuno";
            this.btnNessuno.UseVisualStyleBackColor = true;
            this.btnNessuno.Click += new System.EventHandler(this.btnNessuno_Click);
            // 
            // btnTutti
            // 
            this.btnTutti.Location = new System.Drawing.Point(6, 289);
            this.btnTutti.Name = "btnTutti";
            this.btnTutti.Size = new System.Drawing.Size(78, 23);
            this.btnTutti.TabIndex = 3;
            this.btnTutti.Text = "Tutti";
            this.btnTutti.UseVisualStyleBackColor = true;
            this.btnTutti.Click += new System.EventHandler(this.btnTutti_Click);
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(900, 376);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(78, 23);
            this.btnChiudi.TabIndex = 3;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // Wizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1001, 411);
            this.ControlBox = false;
            this.Controls.Add(this.btnChiudi);
            this.Controls.Add(this.grpElementi);
            this.Controls.Add(this.grpStrumento);
            this.Controls.Add(this.grpFunzione);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Wizard";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Sottoscrizione";
            this.Load += new System.EventHandler(this.Wizard_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvStrumenti)).EndInit();
            this.grpFunzione.ResumeLayout(false);
            this.grpFunzione.PerformLayout();
            this.grpStrumento.ResumeLayout(false);
            this.grpMercato.ResumeLayout(false);
            this.grpMercato.PerformLayout();
            this.grpFiltroStrumento.ResumeLayout(false);
            this.grpFiltroStrumento.PerformLayout();
            this.grpElementi.ResumeLayout(false);
            this.grpElementi.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        // Lista con tutti i mercati interessanti
        private ArrayList supportedMarkets = new ArrayList();

        // Excel dell'add-in che apre il wizard, dove vengono inserite le formule
        private Microsoft.Office.Interop.Excel.Application xlApp;

        /// <summary>
        /// Keeps the Excel application for later cell writes and builds the market list, whose
        /// first entry has an empty key that later means no market was chosen. InitializeComponent
        /// must run before the grid setup below, because it creates the controls those lines use.
        /// </summary>
        public Wizard(Microsoft.Office.Interop.Excel.Application xlAppParam)
        {
            xlApp = xlAppParam;
            InitializeComponent();
            this.messageDelegate = new ManageMessageCallback(ManageMessage);

            // aggiunge la combobox con la lista di mercati
            this.supportedMarkets.Add(new XRemoting.Data.KeyValue("", "All Markets"));
            // One key/description pair per market reported by the session; only the keys reach the
            // market combo box.
            foreach (XRemoting.Data.MarketDefinition marketDefinition in XRemoting.Session.SupportedMarkets)
            {
                this.supportedMarkets.Add(new XRemoting.Data.KeyValue(marketDefinition.MarketCode, marketDefinition.Description));
            }

            // Inizializazioni datagrid strumenti
            dgvStrumenti.AutoGenerateColumns = false;
            // The grid shows no headers and uses fixed 17-pixel rows.
            dgvStrumenti.ColumnHeadersVisible = false;
            dgvStrumenti.RowHeadersVisible = false;
            dgvStrumenti.RowTemplate.Resizable = DataGridViewTriState.False;
            dgvStrumenti.RowTemplate.Height = 17;
            dgvStrumenti.Columns.Clear();
            // Two fixed columns: index 0 holds the stock code read by UpdateFunction and
            // btnInserisci_Click, and index 1 holds the description. LoadSnapshot fills them by
            // index rather than through data binding.
            dgvStrumenti.Columns.Add("col1", "StockCode"); dgvStrumenti.Columns[0].DataPropertyName = "StockCode"; dgvStrumenti.Columns[0].Visible = true; dgvStrumenti.Columns[0].Width = 100;
            dgvStrumenti.Columns.Add("col1", "Descrizione"); dgvStrumenti.Columns[1].DataPropertyName = "DESCRIPTION"; dgvStrumenti.Columns[1].Visible = true; dgvStrumenti.Columns[1].Width = 300;
        }

        /// <summary>
        /// Replaces the designer's placeholder market items with the market keys, so index 0 is the
        /// empty All Markets key and a search needs an explicit market choice first. Setting
        /// cboServizio to index 0 raises its SelectedIndexChanged, which fills the element list
        /// with the Book names.
        /// </summary>
        private void Wizard_Load(object sender, System.EventArgs e)
        {
            // inizializzazione elementi
            this.cboMercato.Items.Clear();
            foreach (XRemoting.Data.KeyValue s in this.supportedMarkets)
            {
                this.cboMercato.Items.Add(s.Key);
            }
            this.cboMercato.SelectedIndex = 0;
            cboDiurnoSerale.SelectedItem = "entrambi";
            cboFiltraPer.SelectedItem = "descrizione";
            cboCorrispondenza.SelectedItem = "all\'inizio";

            dgvStrumenti.Rows.Clear();
            cboMercato.SelectedIndex = 0;
            this.cboServizio.SelectedIndex = 0;

        }

        /// <summary>
        /// Rebuilds the element list from the enum that matches the service: index 0 lists
        /// ExtendedBookToSubscribe names and index 1 lists PriceToSubscribe names. Checks and
        /// selection made under the previous service are lost.
        /// </summary>
        private void cboServizio_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.lstElementi.Items.Clear();
            switch (this.cboServizio.SelectedIndex)
            {
                case 0: // Book
                    foreach (XRemotingPlugIn2007.XTypes.ExtendedBookToSubscribe val in Enum.GetValues(typeof(XRemotingPlugIn2007.XTypes.ExtendedBookToSubscribe)))
                    {
                        this.lstElementi.Items.Add(val.ToString());
                    }
                    break;
                case 1: // Price
                    foreach (XRemotingPlugIn2007.XTypes.PriceToSubscribe val in Enum.GetValues(typeof(XRemotingPlugIn2007.XTypes.PriceToSubscribe)))
                    {
                        this.lstElementi.Items.Add(val.ToString());
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the three combo indexes to search enums, falling back to Description, StartWith and
        /// AllSession when nothing is selected, then validates and starts an asynchronous search.
        /// Each click creates a new auto-dispatch queue bound to receiveMessage, and the grid is
        /// filled later by ManageMessage.
        /// </summary>
        private void btnAggiorna_Click(object sender, EventArgs e)
        {
            // individuazione tipologia di search
            XRemoting.Data.SearchTypeEnum sType;
            switch (this.cboFiltraPer.SelectedIndex)
            {
                case 0:
                    sType = XRemoting.Data.SearchTypeEnum.Description;
                    break;
                case 1:
                    sType = XRemoting.Data.SearchTypeEnum.Symbol;
                    break;
                case 2:
                    sType = XRemoting.Data.SearchTypeEnum.ISIN;
                    break;
                default:
                    sType = XRemoting.Data.SearchTypeEnum.Description;
                    break;
            }

            // individuazione tipo di corrispondenza
            XRemoting.Data.SearchModeEnum sMode;
            switch (this.cboCorrispondenza.SelectedIndex)
            {
                case 0:
                    sMode = XRemoting.Data.SearchModeEnum.StartWith;
                    break;
                case 1:
                    sMode = XRemoting.Data.SearchModeEnum.Contain;
                    break;
                case 2:
                    sMode = XRemoting.Data.SearchModeEnum.Equal;
                    break;
                default:
                    sMode = XRemoting.Data.SearchModeEnum.StartWith;
                    break;
            }

            // individuazione diurno/serale
            XRemoting.Data.AfterHourEnum afterHour;
            switch (this.cboDiurnoSerale.SelectedIndex)
            {
                case 0:
                    afterHour = XRemoting.Data.AfterHourEnum.AllSession;
                    break;
                case 1:
                    afterHour = XRemoting.Data.AfterHourEnum.DaySession;
                    break;
                case 2:
                    afterHour = XRemoting.Data.AfterHourEnum.EveningSession;
                    break;
                default:
                    afterHour = XRemoting.Data.AfterHourEnum.AllSession;
                    break;
            }

            // Controlli di validità
            if (this.cboMercato.SelectedItem.ToString() == "")
            {
                // The empty key belongs to the All Markets entry, so that choice is rejected here.
                MessageBox.Show("Selezionare il mercato.", "Zenvirel trading Bridge", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Description searches need at least 3 characters and the other fields at least 1. For
            // example, "EN" passes as a symbol search but is refused as a description search.
            if (sType == XRemoting.Data.SearchTypeEnum.Description)
            {
                if (this.txtTestoRicerca.Text.Length < 3)
                {
                    MessageBox.Show("Inserire almeno 3 caratteri nel campo 'testo da ricercare'.", "Zenvirel trading Bridge", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            if (this.txtTestoRicerca.Text.Length < 1)
            {
                MessageBox.Show("Inserire almeno un carattere nel campo 'testo da ricercare'.", "Zenvirel trading Bridge", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // esecuzione ricerca
            dgvStrumenti.Rows.Clear();

            // inizializza session listener
            XRemoting.Session.StockSearch(this.cboMercato.SelectedItem.ToString(), this.txtTestoRicerca.Text, sType, sMode, afterHour, XRemoting.Session.CreateAutoDispatchQueue(new AutoDispatchQueue.MessageDequeuedDelegate(this.receiveMessage)));
        }

        /// <summary>
        /// Queue callback that can be called off the UI thread; it only forwards to ManageMessage,
        /// which handles the marshalling.
        /// </summary>
        private void receiveMessage(XRemoting.Data.Message message)
        {
            ManageMessage(message);
        }

        // Delegate needed to marshal the message to the UI thread
        private delegate void ManageMessageCallback(XRemoting.Data.Message message);

        // The delegate we use to marshal the message to the UI thread
        private ManageMessageCallback messageDelegate;

        /// <summary>
        /// When called off the UI thread, this method re-enters itself on the form's thread through
        /// Invoke and messageDelegate, and that second call takes the else branch. Any exception
        /// from Invoke is written to the console and the message is dropped.
        /// </summary>
        private void ManageMessage(XRemoting.Data.Message message)
        {
            if (this.txtTestoRicerca.InvokeRequired)
            {
                try
                {
                    this.Invoke(this.messageDelegate, message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return;
                }
            }
            else
            {
                switch (message.MessageType)
                {
                    // snapshotStep tracks the snapshot: 1 after SnapshotStart, 2 after the first
                    // SnapshotUpdate row, 0 after SnapshotEnd. updatingInstruments stops selection
                    // changes from rebuilding the formula while rows are being loaded.
                    case XRemoting.Data.MessageTypes.SnapshotStart:
                        updatingInstruments = true;
                        this.dgvStrumenti.Rows.Clear();
                        dgvStrumenti.SuspendLayout();
                        this.snapshotStep = 1;
                        break;

                    case XRemoting.Data.MessageTypes.SnapshotEnd:
                        updatingInstruments = false;
                        dgvStrumenti.ResumeLayout();
                        this.snapshotStep = 0;
                        break;

                    case XRemoting.Data.MessageTypes.SnapshotUpdate:
                        // Only the first SnapshotUpdate row after SnapshotStart calls LoadColumn; every
                        // row, including that one, is appended.
                        if (this.snapshotStep == 1)
                        {
                            this.LoadColumn(message);
                            this.snapshotStep++;
                        }
                        LoadSnapshot(message);
                        break;

                    // Refresh updates are ignored while a snapshot is loading (snapshotStep 1 or
                    // 2) and are applied to existing rows otherwise.
                    case XRemoting.Data.MessageTypes.RefreshUpdate:
                        if (this.snapshotStep == 0)
                        {
                            this.PushMessage(message);
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        private void LoadColumn(XRemoting.Data.Message message)
        {
        }

        /// <summary>
        /// Updates every grid row whose Tag matches the message's PushCode field. Each non-null
        /// field is written as text into the cell whose column name equals the field name.
        /// </summary>
        private void PushMessage(XRemoting.Data.Message message)
        {
            foreach (DataGridViewRow row in this.dgvStrumenti.Rows)
            {
                if (row.Tag == message.Fields["PushCode"].Content)
                {
                    foreach (Field field in message.Fields)
                    {
                        if (field.Content != null)
                            row.Cells[field.Name].Value = field.Content.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Appends one row and fills it by column index with the StockCode and DESCRIPTION fields
        /// of the message.
        /// </summary>
        private void LoadSnapshot(XRemoting.Data.Message message)
        {
            this.dgvStrumenti.Rows.Add();
            this.dgvStrumenti.Rows[this.dgvStrumenti.Rows.Count-1].Cells[0].Value = message.Fields["StockCode"].Content.ToString();
            this.dgvStrumenti.Rows[this.dgvStrumenti.Rows.Count - 1].Cells[1].Value = message.Fields["DESCRIPTION"].Content.ToString();
        }

        /// <summary>
        /// Selecting an element, as opposed to checking it, refreshes the preview.
        /// </summary>
        private void lstElementi_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateFunction();
        }

        /// <summary>
        /// Skipped while a snapshot loads, because clearing and adding rows raises selection
        /// changes.
        /// </summary>
        private void dgvStrumenti_SelectionChanged(object sender, EventArgs e)
        {
            if (!updatingInstruments)
                UpdateFunction();
        }

        /// <summary>
        /// Builds a preview formula from the first selected grid row and the first selected
        /// element. It clears the preview unless a service, a row, a non-empty market and an
        /// element are all chosen. The service text is uppercased: for example Price, market key M,
        /// code C and element E give the arguments "PRICE";"M";"C";"E". These are separated by
        /// semicolons, whereas the formulas written by btnInserisci_Click use commas.
        /// </summary>
        private void UpdateFunction()
        {
            if (this.cboServizio.SelectedItem.ToString() != "" && this.dgvStrumenti.SelectedRows.Count > 0 && this.cboMercato.SelectedItem.ToString() != "" && this.lstElementi.SelectedItems.Count > 0)
            {
                string service = this.cboServizio.SelectedItem.ToString().ToUpper();
                string market = this.cboMercato.SelectedItem.ToString();
                string code = this.dgvStrumenti.SelectedRows[0].Cells[0].Value.ToString();
                string element = this.lstElementi.SelectedItems[0].ToString(); 

                txtFunzione.Text = String.Format("=ZENVIRELXSUBSCRIBE(\"{0}\";\"{1}\";\"{2}\";\"{3}\")", service, market, code, element);
            }
            else
                txtFunzione.Text = String.Empty;
        }

        /// <summary>
        /// Checks every element; checked items, not the selected one, drive btnInserisci_Click.
        /// </summary>
        private void btnTutti_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstElementi.Items.Count; i++)
                this.lstElementi.SetItemChecked(i, true);
        }

        /// <summary>
        /// Unchecks every element, leaving btnInserisci_Click nothing to write.
        /// </summary>
        private void btnNessuno_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < lstElementi.Items.Count; i++)
                this.lstElementi.SetItemChecked(i, false);
        }

        /// <summary>
        /// True from SnapshotStart to SnapshotEnd.
        /// </summary>
        private bool updatingInstruments = false;

        /// <summary>
        /// Writes a block of formulas anchored at the active cell, with one worksheet row per
        /// selected grid row in grid order and one column per checked element. For example, an
        /// active cell at row 5, column 2 with two selected instruments and three checked elements
        /// fills rows 5-6, columns 2-4 with six formulas. Nothing is written unless a service, a
        /// selected row, a non-empty market and at least one checked element are present. Any
        /// exception is shown in a message box.
        /// </summary>
        private void btnInserisci_Click(object sender, EventArgs e)
        {
            try
            {
                int offset = 0;

                if (this.cboServizio.SelectedItem.ToString() != "" && this.dgvStrumenti.SelectedRows.Count > 0 && this.cboMercato.SelectedItem.ToString() != "" && this.lstElementi.CheckedItems.Count > 0)
                {
                    int xlActiveCellRow = this.xlApp.ActiveCell.Row;
                    int xlActiveCellColumn = this.xlApp.ActiveCell.Column;

                    string service;
                    // The book service maps to EXTENDEDBOOK here, not to the BOOK text the preview
                    // uses.
                    switch (this.cboServizio.SelectedIndex)
                    {
                        case 0:
                            service = "EXTENDEDBOOK";
                            break;
                        case 1:
                            service = "PRICE";
                            break;
                        default:
                            service = "";
                            break;
                    }

                    string market = this.cboMercato.SelectedItem.ToString();

                    for (int j = 0; j < this.dgvStrumenti.Rows.Count; j++)
                    {
                        // offset grows only for selected rows, so the written rows stay contiguous
                        // even when the grid selection has gaps.
                        if (!this.dgvStrumenti.Rows[j].Selected) continue;
                        string code = this.dgvStrumenti.Rows[j].Cells[0].Value.ToString();

                        for (int i = 0; i < this.lstElementi.CheckedItems.Count; i++)
                        {
                            string element = this.lstElementi.CheckedItems[i].ToString();
                            string formula = "=ZENVIRELXSUBSCRIBE(\"" + service + "\",\"" + market + "\",\"" + code + "\",\"" + element + "\")";
                            // Assigning text that starts with '=' makes Excel store it as a
                            // formula.
                            this.xlApp.Cells[xlActiveCellRow + offset, xlActiveCellColumn+i] = formula;
                        }
                        offset++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The title bar has no close box because ControlBox is false, so this button closes the
        /// dialog; Dispose closes the form and releases its controls.
        /// </summary>
        private void btnChiudi_Click(object sender, EventArgs e)
        {
            // esce da mode sottoscrizione
            this.Dispose();
            // activate garbage collector
            System.GC.Collect();
        }
   }
}
