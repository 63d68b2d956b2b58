/*
 * Starts the service: console output goes to a log file, a named mutex lets only one instance
 * proceed, and the command line fills the static login bag and token that Login then reads, so
 * ParseCommandLine must run first. Once logged in, ServerWorker.Exec is polled every 50 ms until
 * it returns false, and then the worker is closed and the session logged out.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using XRemoting;
using XRemoting.Data;
using XRemoting.Snapshot.IO;

using System.Net;

using RedirectIO;

namespace BeltaVik
{
	sealed class Program
	{
		static LoginBag loginParameter;
		static string token;
		static ServerWorker servizio;

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			string logFileName = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PrinoTec.it\\Logs\\BeltaVik.txt";
			using (OutToFile pf = new OutToFile(logFileName))
			{
				bool askNew;

				// The creating instance owns the mutex; if another process already created it,
				// askNew is false and this run only logs and exits.
				using (Mutex mutex = new Mutex(true, "prinotec.it.beltavik.exe", out askNew))
				{
					if (askNew)
					{
						Console.WriteLine("Inizializzazione del sistema");

						Session.Init(OrderExecutionMode.VirtualMode);
						// Hands the session the system default proxy, authenticated with the
						// current user's network credentials.
						Session.Proxy = WebRequest.DefaultWebProxy;
						Session.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

						loginParameter = new LoginBag();
						token = "";

						Application.EnableVisualStyles();
						Application.SetCompatibleTextRenderingDefault(false);

						// carica il paramentro token e converte il resto del comandline in login 
						// bag
						ParseCommandLine(args);

						Console.WriteLine("Avvio procedura Login");

						Login();

						Console.WriteLine("Procedura Login completata");

						if (Session.LoggedIn)
						{
							Console.WriteLine("Login completato con successo, avvio servizio");
							servizio = new ServerWorker();
							while (servizio.Exec())
							{
								Thread.Sleep(50);
							}
							Console.WriteLine("Servizio completato, avvio Logout");
							servizio.Close();
							Session.Logout();
							Console.WriteLine("Logout completato - EXIT");
						}
						else
						{
							Console.WriteLine("Login non riuscito - EXIT");
						}
					}
					else
					{
						Console.WriteLine("Mutex gia' in uso - EXIT");
					}
				}
			}
		}

		/// <summary>
		/// carica il paramentro token e converte il resto del comandline in login 
		/// bag
		/// </summary>
		/// <param name="args"></param>
		private static void ParseCommandLine(string[] args)
		{
			foreach (string setting in args)
			{
				// Each prefix must start the argument and Substring skips exactly its length, so
				// "-pin=1234" sets Pin to "1234"; unknown arguments are ignored, and a repeated
				// one overwrites the earlier value.
				if (setting.IndexOf("-code=") == 0)
				{
					loginParameter.UserName = setting.Substring(6);
				}
				if (setting.IndexOf("-date=") == 0)
				{
					string dateValue = setting.Substring(6);

					// A date not in yyyy-MM-dd form throws FormatException, which nothing here
					// catches.
					loginParameter.BirthDay = DateTime.ParseExact(dateValue, "yyyy-MM-dd", CultureInfo.InvariantCulture);
				}
				if (setting.IndexOf("-pin=") == 0)
				{
					loginParameter.Pin = setting.Substring(5);
				}
				if (setting.IndexOf("-token=") == 0)
				{
					token = setting.Substring(7);
				}
			} 
		}


		/// <summary>
		/// se il token non è vuoto fa il login con le bag di login passate da
		/// sedex altrimenti apre il login form
		/// </summary>
		private static void Login()
		{
			if (token != "")
			{
				try
				{
					// The first login is made without the token password; any failure is shown in
					// a message box and returns before the second attempt.
					Session.Login(loginParameter);
				}
				catch (XRemotingServerException ex)
				{
					MessageBox.Show(ex.Message, "Errore",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Errore",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				// applica a loginBgs il tookenPassword
				loginParameter.TokenPassword = token;

				try
				{
					// Errors are only shown, not rethrown, so Main decides from Session.LoggedIn
					// whether to start the worker.
					Session.Login(loginParameter);

					// test readiness
					if (!Session.LoggedIn)
					{
						MessageBox.Show("Non è stato possibile eseguire il login",
						   "Errore", MessageBoxButtons.OK,
						   MessageBoxIcon.Warning);
					}
				}
				catch (XRemotingServerException ex)
				{
					MessageBox.Show(ex.Message, "Errore",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Errore",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else
			{
				// Runs the login form modally on this thread, and Main checks Session.LoggedIn
				// after the form closes.
				Application.Run(new FrmLogin());
			}
		}
	}
}
