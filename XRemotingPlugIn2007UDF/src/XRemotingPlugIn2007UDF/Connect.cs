using System;
using Extensibility;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System.Windows.Forms;
using XRemotingPlugIn2007UDF.XTypes;
using System.Text;
using System.Configuration.Install;

namespace XRemotingPlugIn2007UDF
{
	/// <summary>
	///   The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	[GuidAttribute("23D8710D-78FF-484B-8BCB-F0F5385025B8"), ProgId("XRemotingPlugIn2007UDF.Connect"), ClassInterface(ClassInterfaceType.AutoDual), ComVisible(true)]
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Shared by every instance and by the static COM registration methods, so it exists before
        /// any OnConnection call. The log file sits in the user's Documents folder.
        /// </summary>
        public static XRemotingPlugIn2007UDF.XTypes.Logger _logger = new XRemotingPlugIn2007UDF.XTypes.Logger(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\RALNEVANPlugIn2007UDF_Log.txt");

        private Microsoft.Office.Interop.Excel.Application xlApp;

		private object applicationObject;
		private object addInInstance;

		/// <summary>
		///		Implements the constructor for the Add-in object.
		/// </summary>
		public Connect()
		{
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
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
            try
            {
                // The logger is started before anything else so that a failure in the casts below
                // can still be logged from the catch block.
                _logger.Start();
                _logger.LogData("APPLICATION", "CONNECT", "", "", "");
                applicationObject = application;
                addInInstance = addInInst;
                // Every later RTD call goes through this reference. If the host is not Excel, the
                // cast throws and xlApp stays null.
                xlApp = (Microsoft.Office.Interop.Excel.Application)application;
            }
            catch (Exception ex)
            {
                _logger.LogData("APPLICATION", "CONNECT", ex.Message, "", "");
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
		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
		{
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
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		///      Implements the OnStartupComplete method of the IDTExtensibility2 interface.
		///      Receives notification that the host application has completed loading.
		/// </summary>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref Array custom)
		{
		}

		/// <summary>
		///      Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		///      Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param term='custom'>
		///      Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref Array custom)
		{
		}

        public string test()
        {
            return "test";
        }

        /// <summary>
        /// Worksheet function exposed to Excel. The four arguments are upper-cased and passed as
        /// RTD topics. On any failure it shows a message box and returns null.
        /// </summary>
        public object ZenvirelXSubscribe(string serv, string market, string stockcode, string elem)
        {
            object ret = null;

            try
            {
                // WorksheetFunction.RTD takes a ProgID, a server name and 28 topic slots. The
                // empty server means the local machine, and the four real topics are followed by
                // 24 nulls. A null argument makes ToUpper throw, which ends in the catch below.
                ret = this.xlApp.WorksheetFunction.RTD("bridatra.server", "", serv.ToUpper(), market.ToUpper(), stockcode.ToUpper(), elem.ToUpper(), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Errore nel calcolo della formula: " + ex.Message);
            }

            return ret;
        }

        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            _logger.LogData("Connect", "RegisterFunction", "", "", "");

            // The Programmable subkey is what lets Excel list this COM class as an automation
            // add-in whose public methods act as worksheet functions.
            Registry.ClassesRoot.CreateSubKey(GetSubKeyName(type, "Programmable")).Close();
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(GetSubKeyName(type, "InprocServer32"), true))
            {
                // The default value of InprocServer32 is set to the full path of mscoree.dll, so COM
                // loads the class through the .NET runtime.
                key.SetValue("", System.Environment.SystemDirectory + @"\mscoree.dll", RegistryValueKind.String);
            }

            _logger.LogData(System.Environment.SystemDirectory + @"\mscoree.dll", "", "", "", "");
		}

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            _logger.LogData("Connect", "UnregisterFunction", "", "", "");
            // Passing false means a missing key does not throw during unregistration.
            Registry.ClassesRoot.DeleteSubKey(GetSubKeyName(type, "Programmable"), false);
		}

		/// <summary>
		/// Builds a path under HKEY_CLASSES_ROOT, for example
		/// "CLSID\{23D8710D-78FF-484B-8BCB-F0F5385025B8}\Programmable".
		/// </summary>
		private static string GetSubKeyName(Type type, string subKeyName)
		{
			StringBuilder s = new StringBuilder();
            s.Append(@"CLSID\{");
            s.Append(type.GUID.ToString().ToUpper());
            s.Append(@"}\");
            s.Append(subKeyName);

            _logger.LogData("GetSubKeyName", s.ToString(), "", "", "");
            return s.ToString();
		}

    }
}
