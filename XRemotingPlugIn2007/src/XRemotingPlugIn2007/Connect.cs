using System;
using System.Text;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using BridaTra;
using System.Net;
using XRemoting;
using System.Globalization;
using System.Threading;

namespace XRemotingPlugIn2007
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	[ProgId("XRemotingPlugIn2007.Connect")]
	[Guid("8069D755-DA40-4CE9-A6FA-1241E2DF3A95")]
	public class Connect : IDTExtensibility2, IRibbonExtensibility
	{
        public delegate void MonitorUpdateNeededHandler(XTypes.MonitorData md);
        public event MonitorUpdateNeededHandler MonitorUpdateNeeded;
        
        private XRemotingPlugIn2007.XTypes.MenuFunctions MenuManagement;
        public static Microsoft.Office.Interop.Excel.Application xlApp;

        /// <summary>
        /// The log file is written to the user's Documents folder.
        /// </summary>
        public static XRemotingPlugIn2007UDF.XTypes.Logger _logger = new XRemotingPlugIn2007UDF.XTypes.Logger(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\STBPlugIn2007_Log.txt");
        private static System.Threading.Timer timerMonitor = null;
        
        private object applicationObject;
		private object addInInstance;

		/// <summary>
		/// A single monitor window, created with the class and reused by InitMonitor.
		/// </summary>
		private static BridaTra.Monitor frmMonitor = new BridaTra.Monitor();
        
		/// <summary>
		/// Implements the constructor for the Add-in object.
		/// </summary>
		public Connect()
		{
            // The session is prepared in the constructor, before Excel calls OnConnection, so
            // ribbon actions find it ready.
            XRemoting.Session.Init(XRemoting.OrderExecutionMode.RealMode);
            XRemoting.Session.Proxy = System.Net.WebRequest.DefaultWebProxy;
            XRemoting.Session.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

            //metto la licenza del backoffice
            XRemoting.Session.LicenceInjection("<LICENCE_KEY>");
		}

		/// <summary>
		///      Implements the OnConnection method of the IDTExtensibility2 interface.
		///      Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param term='application'>
		///      Root object of the host application.
		/// </param>
		/// <param term='connectMode'>
		///      Describes how the Add-in is being loaded.
		/// </param>
		/// <param term='addInInst'>
		///      Object representing this Add-in.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            try
            {
                _logger.Start();
                _logger.LogData("APPLICATION", "CONNECT", "", "", "");
			    
                applicationObject = application;
			    addInInstance = addInInst;

			    xlApp = (Microsoft.Office.Interop.Excel.Application)applicationObject;

                // Matches this thread's parsing and formatting to Excel's UI language. Other
                // threads keep their own culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(xlApp.LanguageSettings[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI]);

                xlApp.Evaluate("=test()");

                MenuManagement = new XTypes.MenuFunctions();
                MenuManagement.xlApp = xlApp;
                XTypes.MenuFunctions.LoginCompleted += new XTypes.MenuFunctions.LoginCompletedHandler(InitAfterLogin);
                XTypes.MenuFunctions.MonitorStart += new XTypes.MenuFunctions.MonitorStartHandler(this.InitMonitor);
                this.MonitorUpdateNeeded += new Connect.MonitorUpdateNeededHandler(this.AggiornaMonitor);
                // Fires immediately and then every 1000 ms on a thread-pool thread, not the UI
                // thread.
                timerMonitor = new System.Threading.Timer(new TimerCallback(AggiornaMonitorDaTimer), null, 0, 1000);

                // Restored from settings here and saved back in OnDisconnection.
                BridaTra.Server.ThreadInterval = Properties.Settings.Default.ThreadInterval;
            }
            catch (System.Exception e)
            {
                // Failures are only logged. Any steps after the failing one are skipped, so
                // MenuManagement or the timer may remain unset.
                _logger.LogData("APPLICATION", "CONNECT", e.Message, "", "");
            }
		}

		/// <summary>
		///     Implements the OnDisconnection method of the IDTExtensibility2 interface.
		///     Receives notification that the Add-in is being unloaded.
		/// </summary>
		/// <param term='disconnectMode'>
		///      Describes how the Add-in is being unloaded.
		/// </param>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref Array custom)
		{
            // Persists the interval the user may have changed during the session.
            Properties.Settings.Default.ThreadInterval = BridaTra.Server.ThreadInterval;
            Properties.Settings.Default.Save();
            if (timerMonitor != null)
                timerMonitor.Dispose();
            XTypes.MenuFunctions.LoginCompleted -= new XTypes.MenuFunctions.LoginCompletedHandler(InitAfterLogin);
            XTypes.MenuFunctions.MonitorStart -= new XTypes.MenuFunctions.MonitorStartHandler(this.InitMonitor);

            _logger.LogData("APPLICATION", "DISCONNECT", "", "", "");
			_logger.Close();
		}

		/// <summary>
		///      Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
		///      Receives notification that the collection of Add-ins has changed.
		/// </summary>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />        
		public void OnAddInsUpdate(ref Array custom) { }

		/// <summary>
		///      Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///      Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom) { }

		/// <summary>
		///      Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///      Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom) { }

		/// <summary>
		/// Ribbon XML. Each onAction name must match a public method on this class with an
		/// IRibbonControl parameter.
		/// </summary>
		string IRibbonExtensibility.GetCustomUI(string RibbonID)
		{
            _logger.LogData("APPLICATION", "GETCUSTOMUI", "", "", "");
			
			StringBuilder strBuilder = new StringBuilder();
			
			strBuilder.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");
			strBuilder.Append("<ribbon>");
			strBuilder.Append("<tabs>");
			
			strBuilder.Append("<tab id=\"ZenvirelTradingBridge\" label=\"Zenvirel Trading Bridge\">");
			
        	strBuilder.Append("<group id=\"Collegamento\" label=\"Collegamento\">");
		    strBuilder.Append("<button id=\"But1\" label=\"Login\" size=\"large\" onAction=\"Login_Handler\" />");
        	strBuilder.Append("</group >");
        	
			strBuilder.Append("<group id=\"Sottoscrizioni\" label=\"Sottoscrizioni\">");
		    strBuilder.Append("<button id=\"But3\" label=\"Wizard\" size=\"large\" onAction=\"Subscribe_Handler\" />");
        	strBuilder.Append("</group >");
        	
			strBuilder.Append("<group id=\"Strumenti\" label=\"Strumenti\">");
		    strBuilder.Append("<button id=\"But4\" label=\"Controllo parametri\" size=\"large\" onAction=\"Monitor_Handler\" />");
		    strBuilder.Append("<button id=\"But5\" label=\"Controllo versione\" size=\"large\" onAction=\"Version_Handler\" />");
        	strBuilder.Append("</group >");
        	
			strBuilder.Append("</tab>");
        
			strBuilder.Append("</tabs>");
			strBuilder.Append("</ribbon>");
			strBuilder.Append("</customUI>");
			
			return strBuilder.ToString();
		}

		public void Login_Handler(IRibbonControl control)
		{
            _logger.LogData("MENU", "LOGINCALLED", "", "", "");
            MenuManagement.Login();
		}
		public void Subscribe_Handler(IRibbonControl control)
		{
            _logger.LogData("MENU", "WIZARDCALLED", "", "", "");
            MenuManagement.Sottoscrivi();
		}
		public void Monitor_Handler(IRibbonControl control)
		{
            _logger.LogData("MENU", "MONITORCALLED", "", "", "");
            MenuManagement.Aggiornamento();
		}
		public void Version_Handler(IRibbonControl control)
		{
            _logger.LogData("MENU", "VERSIONCHECKCALLED", "", "", "");
            MenuManagement.Versione();
		}

        /// <summary>
        /// Order matters: the login flag is set first, then the server is initialised, and only
        /// then are updates started.
        /// </summary>
        public void InitAfterLogin()
        {
            BridaTra.Server.Sottoscrizioni.loginDone = true;
            BridaTra.Server.Init();
            BridaTra.Server.AvvioAggiornamentoDopoLogin();
        }

        public void InitMonitor()
        {
            frmMonitor.Show();
            frmMonitor.Focus();
        }

        /// <summary>
        /// Shifts the five-slot history: data[4] is dropped and the newest snapshot goes to
        /// data[0]. Copies are stored, so the later Reset of the live counters does not alter the
        /// history. Shared lists still follow the live object.
        /// </summary>
        private void AggiornaMonitor(XTypes.MonitorData md)
        {
            BridaTra.Monitor.data[4] = BridaTra.Monitor.data[3].Copia();
            BridaTra.Monitor.data[3] = BridaTra.Monitor.data[2].Copia();
            BridaTra.Monitor.data[2] = BridaTra.Monitor.data[1].Copia();
            BridaTra.Monitor.data[1] = BridaTra.Monitor.data[0].Copia();
            md.ora = System.DateTime.Now;
            BridaTra.Monitor.data[0] = md.Copia();

            frmMonitor.Monitor_Update();
        }

        /// <summary>
        /// Publishes the live counters and then resets them, so each slot holds about one second of
        /// counts. Increments made between the copy and Reset are not recorded.
        /// </summary>
        public void AggiornaMonitorDaTimer(System.Object state)
        {
            this.MonitorUpdateNeeded(BridaTra.Server.Sottoscrizioni.monData);
            BridaTra.Server.Sottoscrizioni.monData.Reset();
        }
    }
}
