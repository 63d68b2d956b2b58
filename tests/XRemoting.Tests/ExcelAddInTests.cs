/*
 * Loads both add-in assemblies into the Excel host and drives them with UiThread.Host text
 * commands such as set, click, fill, press, select and clear. Cells and forms are read back
 * through UiThread.Get. The ExcelApplication is created once and shared by every test, and the
 * login session carries over between tests, which is why the wizard test only logs in when no
 * session is active. The other tests build service tables, the updates pool and the remote
 * subscription stock directly. They also use reflection to reach the trace, file logger and COM
 * registration functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using XRemoting.Data;
using XRemoting.Flow;
using XRemotingPlugIn2007.XTypes;
using ExcelHost;

namespace XRemoting.Tests
{
    /// <summary>
    /// The Excel 2007 add-in and the worksheet-function add-in, loaded by the Excel host stand-in.
    /// </summary>
    [Collection("Server")]
    public class ExcelAddInTests
    {
        /// <summary>
        /// The host is created and both assemblies are loaded on the UI thread on first access to
        /// excel.Value, UDF assembly first. Every test after that reuses the same instance.
        /// </summary>
        private static readonly Lazy<ExcelApplication> excel = new Lazy<ExcelApplication>(delegate
        {
            UiThread.Run(delegate
            {
                Program.Excel = new ExcelApplication(UiThread.Control);
                Program.Load(typeof(XRemotingPlugIn2007UDF.Connect).Assembly);
                Program.Load(typeof(XRemotingPlugIn2007.Connect).Assembly);
            });
            return Program.Excel;
        });

        private readonly ServerFixture fixture;

        public ExcelAddInTests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
        }

        private static object Value(string address)
        {
            // Returns null for a cell that was never set instead of throwing.
            return UiThread.Get(() => excel.Value.Cells.ContainsKey(address) ? excel.Value.Cells[address].Value : null);
        }

        [Fact]
        public void CellsFollowTheRtdServerBeforeAndAfterLogin()
        {
            // Starts logged out so the formulas show their placeholders. A known field gives
            // "#N/D!", an unknown element gives "#ELEM!" and an unknown service gives "#SERV!". B1
            // shows that service, market, stock and field names are matched without regard to
            // case.
            Session.Logout();
            ExcelApplication app = excel.Value;
            UiThread.Host("set A1 =ZENVIRELXSUBSCRIBE(\"PRICE\",\"MTA\",\"ENI\",\"LAST\")");
            UiThread.Host("set B1 =ZenvirelXSubscribe(\"price\",\"mta\",\"eni\",\"contracts\")");
            UiThread.Host("set C1 =ZENVIRELXSUBSCRIBE(\"PRICE\",\"MTA\",\"ENI\",\"NOTHING\")");
            UiThread.Host("set D1 =ZENVIRELXSUBSCRIBE(\"QUOTE\",\"MTA\",\"ENI\",\"LAST\")");
            Assert.Equal(new object[] { "#N/D!", "#N/D!", "#ELEM!", "#SERV!" }, new[] { Value("A1"), Value("B1"), Value("C1"), Value("D1") });

            // The first credentials lead to a Login2 form. Pressing OK there leaves the form open,
            // and that attempt is then cancelled.
            UiThread.Host("click Login");
            foreach (string field in new[] { "txtCustCode 12345", "txtBirthDay 01", "txtBirthMonth 01", "txtBirthYear 1970", "txtPIN 1111" })
                UiThread.Host("fill Login1 " + field);
            UiThread.Host("press Login1 btnOK");
            Assert.True(UiThread.WaitFor(() => UiThread.Get(() => Application.OpenForms["Login2"] != null)));
            UiThread.Host("press Login2 btnOK");
            Assert.True(UiThread.Get(() => Application.OpenForms["Login2"] != null));
            UiThread.Host("press Login2 btnCancel");

            bool completed = false;
            MenuFunctions.LoginCompleted += () => completed = true;
            // The second credentials go on to a Login3 token form. The test waits for both
            // LoginCompleted and Session.LoggedIn.
            UiThread.Host("click Login");
            foreach (string field in new[] { "txtCustCode 54321", "txtBirthDay 02", "txtBirthMonth 02", "txtBirthYear 1980", "txtPIN 2222" })
                UiThread.Host("fill Login1 " + field);
            UiThread.Host("press Login1 btnOK");
            UiThread.Host("fill Login3 txtToken 987654");
            UiThread.Host("press Login3 btnOK");
            Assert.True(UiThread.WaitFor(() => completed && Session.LoggedIn));
            HashSet<string> closed = new HashSet<string>();
            // Message boxes are gathered across polls into a set so that repeats are counted once.
            // Exactly two distinct texts must appear, and then none may remain open.
            Assert.True(UiThread.WaitFor(() => { closed.UnionWith(UiThread.CloseMessageBoxes()); return closed.Count == 2; }));
            Assert.True(UiThread.WaitFor(UiThread.NoMessageBox));

            XRemotingServer.Instrument eni = fixture.Server.Instruments.Find(i => i.StockCode == "ENI");
            Assert.True(UiThread.WaitFor(() => Equals(Value("A1"), eni.Last) && Equals(Value("B1"), eni.Contracts)));
            int contracts = eni.Contracts;
            // Requires the contract count to grow, so the cells have to follow a later push and
            // not only the first value.
            Assert.True(fixture.MoveUntil(() => eni.Contracts > contracts && Equals(Value("A1"), eni.Last) && Equals(Value("B1"), eni.Contracts)));

            UiThread.Host("clear B1");
            // Clearing the cell must remove its topic, keyed as service:market_stock.element, from
            // the server's subscription list.
            Assert.True(UiThread.WaitFor(() => !BridaTra.Server.Sottoscrizioni.TopicIDList.ContainsValue("PRICE:MTA_ENI.CONTRACTS")));

            // The RTD callback is saved before Quit. After both server threads have ended within 5
            // s each, a new server started with that callback must move A1 away from the value it
            // showed at restart.
            Microsoft.Office.Interop.Excel.IRTDUpdateEvent callback = BridaTra.Server._callback;
            UiThread.Run(() => app.Quit());
            Assert.True(BridaTra.Server.threadUpdate.Join(5000) && BridaTra.Server.threadSnapshot.Join(5000));
            new BridaTra.Server().ServerStart(callback);
            object shown = Value("A1");
            Assert.True(fixture.MoveUntil(() => !Equals(eni.Last, shown) && Equals(Value("A1"), eni.Last)));
        }

        [Fact]
        public void WizardSearchesAndInsertsFormulas()
        {
            ExcelApplication app = excel.Value;
            if (!Session.LoggedIn) ServerFixture.Login("12345", "19700101", "1111", "segreto");
            UiThread.Host("click Wizard");
            UiThread.Host("fill Wizard cboMercato MTA");
            UiThread.Host("fill Wizard txtTestoRicerca Spa");
            UiThread.Host("fill Wizard cboCorrispondenza all'interno");
            UiThread.Host("fill Wizard cboServizio Price");
            UiThread.Host("press Wizard btnAggiorna");
            DataGridView grid = UiThread.Get(() => (DataGridView)Application.OpenForms["Wizard"].Controls.Find("dgvStrumenti", true)[0]);
            // Searching "Spa" inside MTA names for the Price service returns exactly the ENI and
            // ENEL rows.
            Assert.True(UiThread.WaitFor(() => UiThread.Get(() => grid.Rows.Count) == 2));
            Assert.Equal(new[] { "ENI", "ENEL" }, UiThread.Get(() => grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()).ToArray()));

            // The row index is zero-based, so row 1 selects ENEL.
            UiThread.Host("row Wizard dgvStrumenti 1");
            UiThread.Host("check Wizard lstElementi LAST");
            UiThread.Host("check Wizard lstElementi BID_PRICE_1");
            UiThread.Host("select E5");
            UiThread.Host("press Wizard btnInserisci");
            // Formulas go from the selected cell rightwards, one per checked element, in the order
            // they were checked.
            Assert.Equal(new[] { "=ZENVIRELXSUBSCRIBE(\"PRICE\",\"MTA\",\"ENEL\",\"LAST\")", "=ZENVIRELXSUBSCRIBE(\"PRICE\",\"MTA\",\"ENEL\",\"BID_PRICE_1\")" },
                UiThread.Get(() => new[] { app.Cells["E5"].Formula, app.Cells["F5"].Formula }));
            UiThread.Host("press Wizard btnChiudi");
            UiThread.Host("clear E5");
            UiThread.Host("clear F5");
        }

        [Fact]
        public void MonitorShowsTheSamplesAndChangesTheInterval()
        {
            ExcelApplication app = excel.Value;
            DateTime start = DateTime.Now;
            UiThread.Host("click Controllo parametri");
            // Waits until the second sample is stamped after the click, so the samples belong to
            // this run.
            Assert.True(UiThread.WaitFor(() => BridaTra.Monitor.data[1].ora >= start));
            ListView list = UiThread.Get(() => (ListView)Application.OpenForms["Monitor"].Controls.Find("lvDati", true)[0]);
            // The list must hold 10 items, and the header of column 1 must show the first sample's
            // time as HH:mm:ss.
            Assert.True(UiThread.WaitFor(() => UiThread.Get(() => list.Items.Count == 10 && list.Columns[1].Text == BridaTra.Monitor.data[0].ora.ToString("HH:mm:ss"))));
            UiThread.Host("fill Monitor nudIntervallo 250");
            UiThread.Host("press Monitor btnApplica");
            Assert.Equal(250, BridaTra.Server.ThreadInterval);

            UiThread.Host("click Controllo versione");
            string[] texts = null;
            Assert.True(UiThread.WaitFor(() => (texts = UiThread.CloseMessageBoxes()).Length > 0));
            Assert.Contains("Versione 2.0.0", texts[0]);
            UiThread.Run(() => Application.OpenForms["Monitor"].Close());
            // After Close the Monitor form can still be found in OpenForms but is hidden.
            Assert.False(UiThread.Get(() => Application.OpenForms["Monitor"].Visible));
        }

        [Fact]
        public void ServiceCodesElementsAndUpdatesPool()
        {
            Assert.Equal(ZenvirelServices.EXTENDEDBOOK, StringUtils.GetService("EXTENDEDBOOK:MTA_ENI.ASK_PRICE_10"));
            // The service prefix is matched with its case, so a lower-case or missing prefix gives
            // NO_SERVICE.
            Assert.Equal(ZenvirelServices.NO_SERVICE, StringUtils.GetService("price:MTA_ENI.LAST"));
            Assert.Equal(ZenvirelServices.NO_SERVICE, StringUtils.GetService("MTA_ENI.LAST"));
            Assert.Equal("LAST", StringUtils.GetElement("PRICE:MTA_ENI.LAST"));

            MonitorData monitor = new MonitorData();
            ServiceTable book = new ServiceTable(ZenvirelServices.BOOK, ref monitor);
            // A BOOK table returns one placeholder for ASK_PRICE_10. For ASK_PRICE_5 it returns a
            // different placeholder on the first request and "Wait..." on the second, so the
            // lookup changes the table's state.
            Assert.Equal("@@@@@@@", book.GetElementValue("MTA_ENI.ASK_PRICE_10"));
            Assert.Equal("#######", book.GetElementValue("MTA_ENI.ASK_PRICE_5"));
            Assert.Equal("Wait...", book.GetElementValue("MTA_ENI.ASK_PRICE_5"));

            UpdatesPool pool = new UpdatesPool();
            // A second insert for key 3 replaces 1.5 with 2.5, leaving two keys in the pool.
            pool.Insert(3, 1.5);
            pool.Insert(3, 2.5);
            pool.Insert(4, "x");
            Assert.Equal(2, pool.AvailableUpdates.Count);
            Assert.Equal(2.5, pool.AvailableUpdates[3]);
            pool.Clear();
            Assert.Empty(pool.AvailableUpdates);
        }

        [Fact]
        public void RemoteSubscriptionsGoInTablesOfAThousand()
        {
            XRemotingPlugIn2007.remoteServiceStock stock = new XRemotingPlugIn2007.remoteServiceStock(SubscriptionType.Price);
            List<int> counts = null;
            stock.TableNumberChanged += (number, type) => counts = number;
            // 1001 distinct keys fill one table of 1000 and start a second one, which
            // TableNumberChanged reports as [1000, 1]. A duplicate key is rejected.
            for (int i = 0; i < 1001; i++)
                Assert.True(stock.Add(new InstrumentKey("S" + i, "MTA")));
            Assert.False(stock.Add(new InstrumentKey("S5", "MTA")));
            Assert.Equal(new[] { 1000, 1 }, counts);
            Assert.Equal(1, stock.freeIndex);
            // Removing S5 sets freeIndex to 0. Adding it back keeps the table counts at [1000, 1]
            // and brings instrInTable back to 1001 entries.
            Assert.True(stock.Remove(new InstrumentKey("S5", "MTA")));
            Assert.Equal(0, stock.freeIndex);
            stock.Add(new InstrumentKey("S5", "MTA"));
            Assert.Equal(new[] { 1000, 1 }, counts);
            Assert.Equal(1001, stock.instrInTable.Count);
        }

        /// <summary>
        /// Collects trace messages under a lock, because the test reads them from a polling loop
        /// while logging may add to them. All the Ignore flags are true.
        /// </summary>
        private class TraceCollector : XRemotingPlugIn2007UDF.XTypes.IXTraceLogger
        {
            public readonly List<string> Messages = new List<string>();
            public void LogMessage(XRemotingPlugIn2007UDF.XTypes.XTraceMessage message) { lock (Messages) Messages.Add(message.Message); }
            public void Destroy() { }
            public bool IgnoreWebMessages { get { return true; } }
            public bool IgnorePushMessages { get { return true; } }
            public bool IgnoreDebugLog { get { return true; } }
        }

        [Fact]
        public void ErrorsAreTracedInTheExceptionsMode()
        {
            Type trace = typeof(XRemotingPlugIn2007UDF.Connect).Assembly.GetType("XRemotingPlugIn2007UDF.XTypes.XTrace");
            // In Exceptions mode the two TraceError calls are logged and the TraceEvent call is
            // not, so exactly two messages are expected within the wait.
            trace.GetProperty("TraceMode").SetValue(null, XRemotingPlugIn2007UDF.XTypes.TraceMode.Exceptions);
            TraceCollector collector = new TraceCollector();
            trace.GetMethod("AddTraceLogger").Invoke(null, new object[] { collector });
            trace.GetMethod("TraceError", new[] { typeof(string) }).Invoke(null, new object[] { "connessione persa" });
            trace.GetMethod("TraceError", new[] { typeof(Exception), typeof(string) }).Invoke(null, new object[] { new InvalidOperationException("risposta vuota"), null });
            trace.GetMethod("TraceEvent").Invoke(null, new object[] { "avvio" });
            Assert.True(UiThread.WaitFor(() => { lock (collector.Messages) return collector.Messages.Count == 2; }, 5));
            Assert.Contains("connessione persa", collector.Messages);
            // XTrace is static, so the collector is removed to keep it out of later tests.
            trace.GetMethod("RemoveTraceLogger").Invoke(null, new object[] { collector });
        }

        [Fact]
        public void LogLinesFromTwoThreadsStayWhole()
        {
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "filelogger-" + Guid.NewGuid().ToString("N") + ".log");
            Type type = typeof(XRemotingPlugIn2007UDF.Connect).Assembly.GetType("XRemotingPlugIn2007UDF.XTypes.FileLogger");
            object logger = Activator.CreateInstance(type, path);
            // An empty timestamp format and no thread id make each written line equal the raw
            // 40-character text.
            type.GetProperty("TimeStampFormat").SetValue(logger, "");
            type.GetProperty("AutoLogThreadID").SetValue(logger, false);
            Func<string, bool> log = (Func<string, bool>)Delegate.CreateDelegate(typeof(Func<string, bool>), logger, type.GetMethod("Log", new[] { typeof(string) }));
            System.Threading.Tasks.Parallel.For(0, 2, n => { for (int i = 0; i < 3000; i++) log(new string((char)('a' + n), 40)); });
            // Destroy is called before reading, then all 6000 lines from the two threads must be
            // intact single-letter runs.
            type.GetMethod("Destroy").Invoke(logger, null);
            string[] lines = System.IO.File.ReadAllLines(path);
            Assert.Equal(6000, lines.Count(l => l == new string('a', 40) || l == new string('b', 40)));
            System.IO.File.Delete(path);
        }

        [Fact]
        public void ComClassesRegisterAndUnregister()
        {
            foreach (Type type in new[] { typeof(XRemotingPlugIn2007UDF.Connect), typeof(BridaTra.Server) })
            {
                string clsid = @"CLSID\{" + type.GUID.ToString().ToUpper() + "}";
                // InprocServer32 is created first because the test checks its default value after
                // registration. RegisterFunction must add Programmable, UnregisterFunction must
                // remove it, and the whole CLSID tree is deleted at the end.
                Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32");
                type.GetMethod("RegisterFunction").Invoke(null, new object[] { type });
                Assert.NotNull(Registry.ClassesRoot.OpenSubKey(clsid + @"\Programmable"));
                if (type == typeof(XRemotingPlugIn2007UDF.Connect))
                    Assert.EndsWith("mscoree.dll", (string)Registry.ClassesRoot.OpenSubKey(clsid + @"\InprocServer32").GetValue(""));
                type.GetMethod("UnregisterFunction").Invoke(null, new object[] { type });
                Assert.Null(Registry.ClassesRoot.OpenSubKey(clsid + @"\Programmable"));
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
            }
        }
    }
}
