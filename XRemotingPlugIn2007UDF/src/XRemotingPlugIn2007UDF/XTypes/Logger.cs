/*
 * Appends timestamped lines to one text file, opened once in append mode with auto-flush so that
 * each line reaches the file as it is written. If the file cannot be opened, a warning box is
 * shown and _logFile stays null. Every later Start, LogData or Close call then throws inside its
 * own try and is dropped without output.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Globalization;

namespace XRemotingPlugIn2007UDF.XTypes
{
    public class Logger
    {
        private StreamWriter _logFile;

        // CTOR
        public Logger(string file)
        {
            try
            {
                _logFile = new StreamWriter(file, true);
                _logFile.AutoFlush = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Errore Logger", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Start()
        {
            try
            {
                _logFile.WriteLine("LOGGER START");
            }
            catch
            {

            }
        }

        public void Close()
        {
            try
            {
                _logFile.Flush();
                _logFile.Close(); 
            }
            catch
            {

            }
        }

        public void LogData(string rout, string oper, string p1, string p2, string p3)
        {
            try
            {
                // Locking on the writer serialises callers on different threads so their lines do
                // not interleave.
                lock (_logFile)
                {
                    // For example, LogData("A", "B", "", "", "") writes "<time> - A, B, , , ". The
                    // time uses a fixed day/month/year pattern with milliseconds.
                    _logFile.WriteLine(string.Format("{0} - {1}, {2}, {3}, {4}, {5}",
                    DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    rout, oper, p1, p2, p3));
                }
            }
            catch
            { }
        }
    }
}
