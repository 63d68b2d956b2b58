/*
 * Handles login and the add-in's menu actions. Login shows a first form; Login1OK then opens a
 * password-character form or a second form, depending on the login mode, and both report to
 * Login2OK, which runs the final Session.Login on a background thread. When the session is logged
 * in, the static LoginCompleted event is raised on that thread, and the add-in's handler starts
 * the data server. LoginRemoto logs in without forms using fixed credentials, and the other
 * methods open the subscription wizard, raise MonitorStart or show the version.
 */
using System;
using XRemoting;
using XRemoting.Data;
using XRemoting.Snapshot.IO;
using BridaTra;
using System.Threading;
using System.Net;
using System.Windows.Forms;

using XRemotingPlugIn2007.XTypes;

namespace XTypes
{
    public class MenuFunctions
    {
        /// <summary>
        /// Result of the first form, read for its mode, its password positions and its login bag.
        /// </summary>
        private LoginData logData;

        Thread loginThread;

        // definizione del delegate da utilizzare per generare gli eventi
        public delegate void LoginCompletedHandler();
        // e dell'evento che costruiremo
        public static event LoginCompletedHandler LoginCompleted;

        // definizione del delegate da utilizzare per generare gli eventi
        public delegate void MonitorStartHandler();
        // e dell'evento che costruiremo
        public static event MonitorStartHandler MonitorStart;

        /// <summary>
        /// Filled by LoginRemoto or replaced in Login2OK by the bag the forms return; FineLogin
        /// sends it.
        /// </summary>
        private LoginBag loginParameter = new LoginBag();
        public Microsoft.Office.Interop.Excel.Application xlApp;

        public Wizard frmWizard;

        public void LoginRemoto()
        {
            try
            {
                // Sets up the session again, with the system proxy and the current user's network
                // credentials, before logging in.
                Session.Init(OrderExecutionMode.RealMode);
                XRemoting.Session.Proxy = System.Net.WebRequest.DefaultWebProxy;
                XRemoting.Session.Proxy.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;

                loginParameter.UserName = "<USERNAME>";
                loginParameter.BirthDay = new DateTime(int.Parse("1970"), int.Parse("01"), int.Parse("01"));
                loginParameter.Pin = "<PIN>";
                // In any mode other than password mode this is the only call, and LoginCompleted
                // is not raised from here.
                Session.Login(loginParameter);

                // Only password mode makes a second Login call. It sends the two password characters
                // at the positions the first call returned. The positions are 1-based, so position
                // 3 reads array index 2.
                if (loginParameter.LoginMode == LoginMode.LoginWithPassword)
                {
                    loginParameter.FirstCharacterOfPassword = "<PASSWORD>".ToCharArray()[loginParameter.FirstCharacterPosition - 1];
                    loginParameter.SecondCharacterOfPassword = "<PASSWORD>".ToCharArray()[loginParameter.SecondCharacterPosition - 1];
                    Session.Login(loginParameter);

                    if (Session.LoggedIn)
                    {
                        // LoginCompleted is raised before the message box, so the server starts
                        // without waiting for the user to close it.
                        LoginCompleted();
                        MessageBox.Show("Login effettuato correttamente");     
                    }
                    else
                    {
                        MessageBox.Show("Login non effettuato: problemi!");
                    }
                }
            }
            catch (XRemotingServerException exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Login()
        {
            try
            {
                // Show returns at once; the login continues in Login1OK when the form raises
                // Login1Complete.
                Login1 l = new Login1();
                l.Login1Complete += new Login1.Login1CompleteHandler(Login1OK);
                l.Show();
            }
            catch (XRemotingServerException exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Password mode passes the requested character positions firstPosition and
        /// secondPosition to Login2. Every other mode goes to Login3 with the login bag only.
        /// </summary>
        public void Login1OK(LoginData ld)
        {
            logData = ld;
            if (logData.mode == LoginMode.LoginWithPassword)
            {
                Login2 l = new Login2(logData.firstPosition, logData.secondPosition, logData.loginBag);
                l.Login2Complete += new Login2.Login2CompleteHandler(Login2OK);
                l.Show();
            }
            else
            {
                Login3 l = new Login3(logData.loginBag);
                // Both forms report back to Login2OK with the finished login bag.
                l.Login2Complete += new Login3.Login2CompleteHandler(Login2OK);
                l.Show();
            }
        }
        public void Login2OK(LoginBag lb)
        {
            loginParameter = lb;
            loginThread = new Thread(new ThreadStart(FineLogin));
            // A background thread keeps the menu handler from waiting on the server login and does
            // not keep the process alive.
            loginThread.IsBackground = true;
            loginThread.Start();
        }

        public void FineLogin()
        {
            try
            {
                // A failing login only shows the error; the LoggedIn check below still decides
                // whether LoginCompleted is raised.
                Session.Login(loginParameter);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
            if (Session.LoggedIn)
            {
                // Handlers run on this background thread, so the server start happens here too.
                LoginCompleted();
                MessageBox.Show("Login effettuato correttamente");     
            }
            System.GC.Collect();
        }

        public void Sottoscrivi()
        {
            try
            {
                // The wizard is reused across menu clicks and rebuilt only once it has never
                // existed or has been closed and disposed.
                if (frmWizard == null || frmWizard.IsDisposed)
                {
                    frmWizard = new Wizard(xlApp);
                }
                frmWizard.Show();
                frmWizard.Focus();
            }
            catch (XRemotingServerException exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public void Aggiornamento()
        {
            try
            {
                // The add-in's handler for MonitorStart shows the monitor window.
                MonitorStart();
            }
            catch (XRemotingServerException exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        
        public void Versione()
        {
            MessageBox.Show("STB PlugIn for Excel 2003 Versione 1.0.0");
        }
    }
}
