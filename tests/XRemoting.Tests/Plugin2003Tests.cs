/*
 * Tests the Excel 2003 add-in, which is referenced through the extern alias Plugin2003 because its
 * namespaces overlap those of the 2007 add-in. The menu test installs an ExcelApplication host on
 * the UI thread and loads both add-in assemblies. It then drives the forms with UiThread.Host
 * commands that click, fill and press controls by name, and restores the previous host at the end.
 * Other tests start and stop the RTD server's two static threads, and send snapshot and refresh
 * messages through ManageMessage to check which values reach the pending updates of an RTD topic.
 */
extern alias Plugin2003;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using XRemoting.Data;
using XRemoting.Push;
using XRemoting.Snapshot;
using ExcelHost;
using Server2003 = Plugin2003::BridaTra.Server;
using Message = XRemoting.Data.Message;
using ServiceTable2003 = Plugin2003::XRemotingPlugIn2007.XTypes.ServiceTable;
using MonitorData2003 = Plugin2003::XRemotingPlugIn2007.XTypes.MonitorData;
using Services2003 = Plugin2003::XRemotingPlugIn2007.XTypes.ZenvirelServices;

namespace XRemoting.Tests
{
    /// <summary>
    /// What the Excel 2003 add-in does otherwise than the 2007 one: its menu, and its message types.
    /// </summary>
    [Collection("Server")]
    public class Plugin2003Tests
    {
        private readonly ServerFixture fixture;

        public Plugin2003Tests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
        }

        /// <summary>
        /// Looks for the form only among those of the 2003 add-in assembly, so a same-named form of
        /// the 2007 add-in is never returned. The search runs through UiThread.Get on the UI
        /// thread, and the result is null when no visible form matches.
        /// </summary>
        private static Form OpenForm(string name)
        {
            return UiThread.Get(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Name == name
                && f.GetType().Assembly == typeof(Plugin2003::XRemotingPlugIn2003.Connect).Assembly));
        }

        [Fact]
        public void MenuItemsLoginSubscribeMonitorAndVersion()
        {
            // The previous host is put back in finally, so later tests find the host they had even
            // when an assertion fails.
            ExcelApplication previous = Program.Excel;
            ExcelApplication excel = null;
            try
            {
                UiThread.Run(delegate
                {
                    Program.Excel = excel = new ExcelApplication(UiThread.Control);
                    Program.Load(typeof(XRemotingPlugIn2007UDF.Connect).Assembly);
                    Program.Load(typeof(Plugin2003::XRemotingPlugIn2003.Connect).Assembly);
                });
                // The host's command bar must hold the 2003 add-in's four buttons in this order.
                Assert.Equal(new[] { "Login", "Sottoscrizioni", "Monitor", "Versione" }, excel.HostCommandBars.Buttons().Select(b => b.Value.Caption).ToArray());
                // Login opens Login1, whose text boxes are filled by control name before OK is
                // pressed.
                UiThread.Host("click Login");
                foreach (string field in new[] { "txtCustCode 12345", "txtBirthDay 01", "txtBirthMonth 01", "txtBirthYear 1970", "txtPIN 1111" })
                    UiThread.Host("fill Login1 " + field);
                UiThread.Host("press Login1 btnOK");
                // Login2 appears only after the first step ends, so it is polled for rather than
                // checked at once.
                Assert.True(UiThread.WaitFor(() => OpenForm("Login2") != null));
                // OK with no second-step input leaves Login2 open; Cancel then closes it.
                UiThread.Host("press Login2 btnOK");
                Assert.NotNull(OpenForm("Login2"));
                UiThread.Host("press Login2 btnCancel");

                UiThread.Host("click Sottoscrizioni");
                Assert.NotNull(OpenForm("Wizard"));
                // Reflection reads the wizard's private xlApp field to prove it got the same
                // ExcelApplication that was installed as Program.Excel.
                Assert.Same(excel, typeof(Plugin2003::BridaTra.Wizard).GetField("xlApp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(OpenForm("Wizard")));
                UiThread.Host("press Wizard btnChiudi");

                UiThread.Host("click Monitor");
                Assert.NotNull(OpenForm("Monitor"));
                // Applying 400 on the Monitor form sets the static ThreadInterval of the RTD
                // server.
                UiThread.Host("fill Monitor nudIntervallo 400");
                UiThread.Host("press Monitor btnApplica");
                Assert.Equal(400, Server2003.ThreadInterval);
                // The form is closed directly on the UI thread because no button of the form is
                // pressed to close it.
                UiThread.Run(() => OpenForm("Monitor").Close());

                UiThread.Host("click Versione");
                string[] texts = null;
                // Versione shows a message box; CloseMessageBoxes closes the open boxes and gives
                // their texts, and it is polled until it finds one.
                Assert.True(UiThread.WaitFor(() => (texts = UiThread.CloseMessageBoxes()).Length > 0));
                Assert.Contains("Excel 2003", texts[0]);
            }
            finally
            {
                Program.Excel = previous;
            }
        }

        [Fact]
        public void RtdServerThreadsEndWhenExcelTerminatesItAndStartAgain()
        {
            // The two threads are static, so a terminate or start through any new instance acts on
            // the same threads. Each Join waits up to 5 s, and the final terminate keeps them from
            // running after the test.
            Server2003.Init();
            new Server2003().ServerTerminate();
            Assert.True(Server2003.threadUpdate.Join(5000) && Server2003.threadSnapshot.Join(5000));
            new Server2003().ServerStart(null);
            Assert.True(Server2003.threadUpdate.IsAlive && Server2003.threadSnapshot.IsAlive);
            new Server2003().ServerTerminate();
        }

        /// <summary>
        /// A null last value gives a message without fields, used for the SnapshotStart and
        /// SnapshotEnd markers. Otherwise the fields name MOT and XYZ and carry LAST for the
        /// PriceInfo service.
        /// </summary>
        private static Message PriceMessage(MessageTypes type, string last)
        {
            Field market = new StringField("MarketCode", true, true, ContainedTypes.TXT);
            Field stock = new StringField("StockCode", true, true, ContainedTypes.TXT);
            Field price = new DoubleField("LAST", false, false, ContainedTypes.PRC, SupportedClientServices.PriceInfo, "LAST");
            market.SetContent("MOT");
            stock.SetContent("XYZ");
            if (last != null) price.SetContent(last);
            return new Message(type, last == null ? new Field[0] : new[] { market, stock, price });
        }

        [Fact]
        public void SnapshotRowsAlwaysAndLiveRowsOutsideASnapshotReachTheCells()
        {
            new Server2003();
            MonitorData2003 monitor = new MonitorData2003();
            ServiceTable2003 table = new ServiceTable2003(Services2003.PRICE, ref monitor);
            table.InsertInstrument("MOT_XYZ");
            // Maps LAST of MOT_XYZ to topic 900, the key under which its values appear in
            // AvailableUpdates.
            table.SetElementTopicID("MOT_XYZ", "LAST", 900);
            Hashtable updates = Server2003.Sottoscrizioni.updatedValues.AvailableUpdates;
            // Reads and removes the pending value for topic 900 under the lock on updatedValues,
            // so each check sees only what arrived since the last one. The result is null when
            // nothing is pending.
            Func<object> pending = () => { lock (Server2003.Sottoscrizioni.updatedValues) { object value = updates[900]; updates.Remove(900); return value; } };

            // Between SnapshotStart and SnapshotEnd a RefreshUpdate is dropped while a
            // SnapshotUpdate reaches the topic as the double 2.0. After SnapshotEnd a
            // RefreshUpdate gets through again, giving 3.0.
            Server2003.ManageMessage(PriceMessage(MessageTypes.SnapshotStart, null), table);
            Server2003.ManageMessage(PriceMessage(MessageTypes.RefreshUpdate, "1"), table);
            Assert.Null(pending());
            Server2003.ManageMessage(PriceMessage(MessageTypes.SnapshotUpdate, "2"), table);
            Assert.Equal(2.0, pending());
            Server2003.ManageMessage(PriceMessage(MessageTypes.SnapshotEnd, null), table);
            Server2003.ManageMessage(PriceMessage(MessageTypes.RefreshUpdate, "3"), table);
            Assert.Equal(3.0, pending());
        }
    }
}
