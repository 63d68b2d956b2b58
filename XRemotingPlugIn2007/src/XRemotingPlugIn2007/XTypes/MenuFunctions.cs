/*
 * Backs the ribbon buttons and runs the interactive login chain. Login opens the first login form,
 * whose result reaches Login1OK. Login1OK opens the password-position form in password mode and
 * the other second-step form otherwise, and both report back to Login2OK. Login2OK stores the
 * completed bag and finishes the login on a background thread in FineLogin, which raises the
 * static LoginCompleted once the session reports it is logged in. Sottoscrivi keeps one wizard
 * window alive, and Aggiornamento only raises MonitorStart for whoever shows the monitor.
 */
using System;
using Microsoft.Office;
using System.Net;
using XRemoting;
using XRemoting.Snapshot;
using BridaTra;
using System.Windows.Forms;

namespace XRemotingPlugIn2007.XTypes
{
    public class MenuFunctions
    {

#region delegate

        public delegate void LoginCompletedHandler();
        /// <summary>
        /// Static, so it is shared by every instance; it is raised with no null check, so a handler
        /// must be attached first, as Connect.OnConnection does.
        /// </summary>
        public static event LoginCompletedHandler LoginCompleted;
        
        public delegate void MonitorStartHandler();
        public static event MonitorStartHandler MonitorStart;


#endregion

#region eventi

#endregion
        
#region membri
        
        /// <summary>
        /// Set by the caller after construction and handed to each new wizard, so Sottoscrivi needs
        /// it set first.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Application xlApp;

        public BridaTra.Wizard frmWizard;

        /// <summary>
        /// Starts as an empty bag and is replaced by Login2OK with the bag the second form filled;
        /// FineLogin and LoginRemoto both log in with this field.
        /// </summary>
        private XRemoting.Data.LoginBag loginParameter = new XRemoting.Data.LoginBag();
        
        private LoginData logData;

        private System.Threading.Thread loginThread;

#endregion

#region metodi
        
        /// <summary>
        /// Logs in without forms using the literal values below. The first Session.Login reports
        /// the mode and, in password mode, two 1-based positions; the matching characters are taken
        /// from the literal password and a second Session.Login completes the login. For example,
        /// position 3 reads index 2. Token mode ends after the first call with no message, and a
        /// position past the end throws and is shown by the general catch.
        /// </summary>
        public void LoginRemoto()
        {
            try
            {                
                XRemoting.Session.Init(XRemoting.OrderExecutionMode.RealMode);
                XRemoting.Session.Proxy = System.Net.WebRequest.DefaultWebProxy;
                XRemoting.Session.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                
                loginParameter.UserName = "<USER_NAME>";    
                loginParameter.BirthDay = new System.DateTime(int.Parse("1900"), int.Parse("01"), int.Parse("01"));
                loginParameter.Pin = "<PIN>";
                XRemoting.Session.Login(loginParameter);
                
                if (loginParameter.LoginMode == XRemoting.LoginMode.LoginWithPassword)
                {
                    loginParameter.FirstCharacterOfPassword = "<PASSWORD>".ToCharArray()[loginParameter.FirstCharacterPosition - 1];
                    loginParameter.SecondCharacterOfPassword = "<PASSWORD>".ToCharArray()[loginParameter.SecondCharacterPosition - 1];
                    XRemoting.Session.Login(loginParameter);
                    
                    if (XRemoting.Session.LoggedIn)
                    {
                        LoginCompleted();
                        System.Windows.Forms.MessageBox.Show("Login effettuato correttamente");
                        System.Windows.Forms.MessageBox.Show(XRemoting.Session.InformativaTrading);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("Login non effettuato: problemi!");
                    }
                }
            }
            catch (XRemoting.Snapshot.IO.XRemotingServerException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);       
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);   
            }
        }

        public void Login()
        {
            try
            {
                Login1 frmLogin1 = new Login1();
                frmLogin1.Login1Complete += new Login1.Login1CompleteHandler(Login1OK);
                frmLogin1.Show();
            }
            catch (XRemoting.Snapshot.IO.XRemotingServerException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        public void Login1OK(LoginData ld)
        {
            this.logData = ld;
            
            // Any mode other than password goes to Login3, which takes only the bag; both forms
            // call back into Login2OK.
            if (this.logData.mode == LoginMode.LoginWithPassword)
            {
                BridaTra.Login2 frmLogin2 = new Login2(logData.firstPosition, this.logData.secondPosition, this.logData.loginBag);
                frmLogin2.Login2Complete += new Login2.Login2CompleteHandler(Login2OK);
                frmLogin2.Show();
            }
            else
            {
                BridaTra.Login3 frmLogin3 = new Login3(this.logData.loginBag);
                frmLogin3.Login2Complete += new Login3.Login2CompleteHandler(Login2OK);
                frmLogin3.Show();
            }
        }

        public void Login2OK(XRemoting.Data.LoginBag lb)
        {
            this.loginParameter = lb;
            // The final Session.Login runs off the UI thread, and IsBackground lets the process
            // exit while it is still running; each call starts a new thread and keeps only the
            // latest in loginThread.
            this.loginThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.FineLogin));
            this.loginThread.IsBackground = true;
            this.loginThread.Start();
        }

        public void FineLogin()
        {
            try
            {
                // A failure here is shown but not rethrown, so LoggedIn is still checked below and
                // LoginCompleted is simply not raised.
                XRemoting.Session.Login(loginParameter);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (XRemoting.Session.LoggedIn)
            {
                LoginCompleted();
                System.Windows.Forms.MessageBox.Show("Login effettuato correttamente");
                System.Windows.Forms.MessageBox.Show(XRemoting.Session.InformativaTrading);    
            }
            GC.Collect();
        }
        
        public void Sottoscrivi()
        {
            try
            {
                // A closed form is disposed, so a new wizard is built after the user closes it;
                // otherwise the same window is shown again and brought forward.
                if (frmWizard == null || frmWizard.IsDisposed)
                {
                    frmWizard = new BridaTra.Wizard(xlApp);
                }
                frmWizard.Show();
                frmWizard.Focus();    
            }
            catch (XRemoting.Snapshot.IO.XRemotingServerException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        public void Aggiornamento()
        {
            try
            {
                // Connect handles this by showing its monitor window; without a handler the
                // NullReferenceException is caught and shown below.
                MonitorStart();
            }
            catch (XRemoting.Snapshot.IO.XRemotingServerException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "Errore", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        public void Versione()
        {
            System.Windows.Forms.MessageBox.Show("STB PlugIn for Excel 2007 Versione 2.0.0");
        }

#endregion

    }
}
