using System;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using System.Threading;
using XRemotingPlugIn2003.Properties;
using BridaTra;
using XTypes;
using XRemotingPlugIn2007.XTypes;
using MonitorData = XRemotingPlugIn2007.XTypes.MonitorData;
using Microsoft.Office.Interop.Excel;
using XRemoting;
using System.Net;

namespace XRemotingPlugIn2003
{
    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    [GuidAttribute("CE385A10-FBB1-488A-8C3E-0429CC31E06A"), ProgId("XRemotingPlugIn2003.Connect")]
    public partial class Connect : Object, Extensibility.IDTExtensibility2
    {
        /// <summary>
        /// A single static monitor form, shared by every Connect instance.
        /// </summary>
        private static BridaTra.Monitor frmMonitor = new BridaTra.Monitor();

        // variabile associata all'applicazione Excel
        public static Microsoft.Office.Interop.Excel.Application xlApp;

        // variabile associata a una classe di MenuFunctions utilizzata per l' esecuZione
        // delle macro collegate alle voci di menu
        private MenuFunctions MenuManagement;

        // definizione del delegate da utilizzare per generare gli'evento
        public delegate void MonitorUpdateNeededHandler(MonitorData md);
        // e dell'evento che costruiremo
        public event MonitorUpdateNeededHandler MonitorUpdateNeeded;

        //definizione del CommandBar per la Command bar principale del menu
        private CommandBar MainMenuBar;
        //def del campo dove mettere il menù a tendina generale
        private CommandBarPopup MenuBarItem;

        //def degli item del menu
        private CommandBarButton LoginMenuItem;
        private CommandBarButton SubscribeMenuItem;
        private CommandBarButton MonitorMenuItem;
        private CommandBarButton VersionMenuItem;

        private object applicationObject;
        private object addInInstance;

         /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
        public Connect()
        {
            // The session is set up in the constructor, so it exists before any menu item can be
            // used.
            Session.Init(OrderExecutionMode.RealMode);
            Session.Proxy = WebRequest.DefaultWebProxy;
            Session.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            Session.LicenceInjection("<LICENCE_KEY>");
        }

        void Login_Handler(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MenuManagement.Login();
        }

        void Subscribe_Handler(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MenuManagement.Sottoscrivi();
        }

        void Monitor_Handler(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MenuManagement.Aggiornamento();
        }

        void Version_Handler(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MenuManagement.Versione();
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            applicationObject = application;
            addInInstance = addInInst;
            xlApp = (Microsoft.Office.Interop.Excel.Application)applicationObject;

            ((Microsoft.Office.Interop.Excel._Application)xlApp).Evaluate("=test()");

            AddMenuBar();

            MenuManagement = new MenuFunctions();
            MenuManagement.xlApp = xlApp;
            // These events are static. Subscribing here ensures they have handlers before they are
            // raised without a null check.
            MenuFunctions.LoginCompleted += new MenuFunctions.LoginCompletedHandler(this.InitAfterLogin);
            MenuFunctions.MonitorStart += new MenuFunctions.MonitorStartHandler(this.InitMonitor);
            this.MonitorUpdateNeeded += new MonitorUpdateNeededHandler(AggiornaMonitor);
            // Fires immediately and then every 1000 ms on a thread-pool thread. Each tick pushes
            // one sample to the monitor.
            timerMonitor = new System.Threading.Timer(new System.Threading.TimerCallback(AggiornaMonitorDaTimer), null, 0, 1000);
            BridaTra.Server.ThreadInterval = XRemotingPlugIn2003.Properties.Settings.Default.ThreadInterval;
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            timerMonitor.Dispose();
            MenuFunctions.LoginCompleted -= new MenuFunctions.LoginCompletedHandler(this.InitAfterLogin);
            MenuFunctions.MonitorStart -= new MenuFunctions.MonitorStartHandler(this.InitMonitor);
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
        }

        /// <summary>
        /// loginDone is set first so that AvviaAggiornamento accepts snapshot requests. The worker
        /// threads are then started, and the first snapshot is requested.
        /// </summary>
        public void InitAfterLogin()
        {
            Server.Sottoscrizioni.loginDone = true;
            Server.Init();
            Server.AvvioAggiornamentoDopoLogin();
        }

        public void InitMonitor()
        {
            frmMonitor.Show();
            frmMonitor.Focus();
        }

        /// <summary>
        /// Shifts the history down by one slot. data[0] is the newest sample and data[4] the
        /// oldest, so five samples are kept. Each slot gets its own copy, though the copies still
        /// share their lists.
        /// </summary>
        private void AggiornaMonitor(MonitorData md)
        {
            BridaTra.Monitor.data[4] = BridaTra.Monitor.data[3].Copia();
            BridaTra.Monitor.data[3] = BridaTra.Monitor.data[2].Copia();
            BridaTra.Monitor.data[2] = BridaTra.Monitor.data[1].Copia();
            BridaTra.Monitor.data[1] = BridaTra.Monitor.data[0].Copia();
            md.ora = DateTime.Now;
            BridaTra.Monitor.data[0] = md.Copia();
            frmMonitor.Monitor_Update();
        }

        /// <summary>
        /// The handler copies the sample before Reset runs, so the stored sample keeps its counts
        /// while the live counters start again from zero.
        /// </summary>
        public void AggiornaMonitorDaTimer(object state)
        {
            MonitorUpdateNeeded(Server.Sottoscrizioni.monData);
            Server.Sottoscrizioni.monData.Reset();
        }

        static System.Threading.Timer timerMonitor;
    }
}
