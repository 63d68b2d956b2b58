/*
 * Installer hook that the setup program runs. When the installation commits, it registers this
 * assembly for COM by starting regasm with /codebase on the assembly's own path, then writes that
 * command line to a text file in the user's documents folder.
 */
using System;
using System.Configuration.Install;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using System.Security.Permissions;
using XRemotingPlugIn2007UDF.XTypes;

namespace XRemotingPlugIn2007UDF
{
    [RunInstaller(true)]
    public class RegisterDll : Installer
    {
        private IContainer components;

        public RegisterDll()
        {
            InitializeComponent();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);

            string codeBase;
            string runtimeDir;

            runtimeDir = RuntimeEnvironment.GetRuntimeDirectory();
            // The runtime directory path ends in a directory separator, so appending the file name
            // gives the full path to regasm in the running framework's folder.
            runtimeDir += @"regasm.exe";

            codeBase = System.Reflection.Assembly.GetExecutingAssembly().Location;

            // The process handle is released straight away, so Commit neither waits for regasm nor
            // reads its exit code. The log line records only the command that was issued, not its
            // outcome.
            System.Diagnostics.Process.Start(runtimeDir, "/codebase " + '"' + codeBase + '"').Dispose();
            _logger.LogData(runtimeDir + "  " + "/codebase " + '"' + codeBase + '"', string.Empty, string.Empty, string.Empty, string.Empty);
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// The static field is created when the class is first used, and it opens or appends the
        /// log file before Commit runs.
        /// </summary>
        public static Logger _logger = new Logger(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\STBPlugIn2007UDF_REGASM_Log.txt");
    }
}
