/*
 * Appends comma-separated rows to a log file, flushing each write. Start writes the header row,
 * logData writes one timestamped row and locks the writer so rows from several threads do not
 * interleave, and Close ends the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace XTypes
{
    public class Logger
    {
        StreamWriter logFile;
        public Logger(string file)
        {
            try
            {
                // Opens the file for appending; if that fails, logFile stays null and every later
                // call fails inside its own try and is ignored.
                logFile = new StreamWriter(file, true);
                logFile.AutoFlush = true;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore Logger", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Start()
        {
            try
            {
                logFile.WriteLine("data,ora,routine,operazione,param1,param2,param3");
            }
            catch (Exception) { }
        }

        public void Close()
        {
            try
            {
                logFile.Flush();
                logFile.Close();
            }
            catch (Exception) { }
        }

        public void logData(string rout, string oper,
                                        string p1, string p2, string p3)
        {
            try
            {
                DateTime d;
                lock (logFile)
                {
                    d = DateTime.Now;
                    logFile.WriteLine(d.Date.ToShortDateString() + ","
                        + d.TimeOfDay + "," + rout + "," + oper + "," + p1 + "," + p2 + "," + p3);
                }
            }
            catch (Exception) { }
        }
    }
}
