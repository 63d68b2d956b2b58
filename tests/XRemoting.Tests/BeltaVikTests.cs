/*
 * Runs a ServerWorker in process against a peer opened through the native functions of
 * libRalvaLiaConnection.so. Each command is written to the peer with WriteCommand, and one
 * worker.Exec step is then run for it. Notifications and history file names come back through
 * Read, which polls the peer. The constructor sets RALVALIA_CHANNEL to a fresh temp path for every
 * test class instance. The second test uses reflection to call ParseCommandLine and then reads the
 * static fields it fills.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using XRemoting.Flow;
using XRemoting.Series;
using BeltaVik;

namespace XRemoting.Tests
{
    /// <summary>
    /// ServerWorker against a peer on the other side of the stand-in channel library.
    /// </summary>
    [Collection("Server")]
    public class BeltaVikTests
    {
        [DllImport("libRalvaLiaConnection.so")]
        private static extern IntPtr InitConnection();

        [DllImport("libRalvaLiaConnection.so")]
        private static extern bool WriteCommand(IntPtr connection, string command, int size);

        [DllImport("libRalvaLiaConnection.so")]
        private static extern bool ReadNotification(IntPtr connection, StringBuilder text, int size);

        [DllImport("libRalvaLiaConnection.so")]
        private static extern bool ReadHistoryFileName(IntPtr connection, StringBuilder name, int size);

        private readonly ServerFixture fixture;

        public BeltaVikTests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
            Environment.SetEnvironmentVariable("RALVALIA_CHANNEL", Path.Combine(Path.GetTempPath(), "ralvalia-test-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Calls read every 50 ms until it returns true, then returns the buffer text. If the
        /// deadline passes first it returns null. The deadline is 10 s when wait is true and 1 s
        /// when it is false.
        /// </summary>
        private static string Read(Func<StringBuilder, bool> read, bool wait)
        {
            StringBuilder text = new StringBuilder(2048);
            // The deadline is fixed once when the loop starts. The sleep sits in the increment
            // clause, so the first attempt runs without waiting.
            for (DateTime end = DateTime.Now.AddSeconds(wait ? 10 : 1); DateTime.Now < end; Thread.Sleep(50))
                if (read(text)) return text.ToString();
            return null;
        }

        /// <summary>
        /// Sends the command with its character length, then runs exactly one worker step, whose
        /// result must equal expected.
        /// </summary>
        private static void Exec(ServerWorker worker, IntPtr peer, string command, bool expected = true)
        {
            Assert.True(WriteCommand(peer, command, command.Length));
            Assert.Equal(expected, worker.Exec());
        }

        [Fact]
        public void PeerCommandsGivePricesHistoryAndQuit()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            ServerWorker worker = new ServerWorker();
            IntPtr peer = InitConnection();
            XRemotingServer.Instrument eni = fixture.Server.Instruments.Find(i => i.StockCode == "ENI");

            Exec(worker, peer, "ping");
            Exec(worker, peer, "isconnected");
            // A worker step with no new command written must still return true.
            Assert.True(worker.Exec());
            Exec(worker, peer, "start|ENI|MTA");
            // Snapshot fields are split on '|'. Fields 0 and 1 hold the code and market, and field
            // 4 must parse to the server's last price.
            string[] snapshot = Read(t => ReadNotification(peer, t, t.Capacity), true).Split('|');
            Assert.Equal(new[] { "ENI", "MTA" }, new[] { snapshot[0], snapshot[1] });
            Assert.Equal(eni.Last, double.Parse(snapshot[4]));
            string[] pushed = snapshot;
            StringBuilder text = new StringBuilder(2048);
            // The delegate drains every pending notification and keeps only the last line split.
            // It succeeds once field 7 equals eni.Contracts. Because pushed starts as the
            // snapshot, index 7 is valid before any push arrives.
            Assert.True(fixture.MoveUntil(delegate
            {
                while (ReadNotification(peer, text, text.Capacity)) pushed = text.ToString().Split('|');
                return pushed[7] == eni.Contracts.ToString();
            }));
            Assert.Equal(new[] { XRemotingServer.Server.FieldValue(eni, "BID_PRICE_1"), XRemotingServer.Server.FieldValue(eni, "ASK_PRICE_1"),
                XRemotingServer.Server.FieldValue(eni, "LAST"), eni.Contracts.ToString() }, new[] { pushed[2], pushed[3], pushed[4], pushed[7] });

            Exec(worker, peer, "stop|ENI|MTA");
            // Drains leftover notifications, waiting up to 1 s per read. After the prices move, a
            // silent 1 s read shows that stop took effect.
            while (Read(t => ReadNotification(peer, t, t.Capacity), false) != null) { }
            fixture.Server.MovePrices();
            Assert.Null(Read(t => ReadNotification(peer, t, t.Capacity), false));

            Exec(worker, peer, "history|ENI|MTA|D");
            string file = Read(t => ReadHistoryFileName(peer, t, t.Capacity), true);
            string[] lines = File.ReadAllLines(file);
            // The expected row count comes from a Daily series running from one year ago to
            // tomorrow's date, over the full 00:00:00–23:59:59 day.
            int expected = fixture.Server.Series(eni, "Daily", 1, DateTime.Now.AddYears(-1).Date, DateTime.Now.Date.AddDays(1),
                TimeSpan.Zero, new TimeSpan(23, 59, 59), false).Count;
            Assert.Equal(expected, lines.Length);
            Assert.StartsWith("T=", lines[0]);

            // quit is the one command whose step returns false.
            Exec(worker, peer, "quit", false);
            worker.Close();
        }

        [Fact]
        public void CommandLineTakesDatesInOneLayoutOnly()
        {
            // Both ParseCommandLine and the loginParameter bag are private statics, so the bag is
            // replaced before parsing to avoid state from earlier runs.
            MethodInfo parse = typeof(ServerWorker).Assembly.GetType("BeltaVik.Program").GetMethod("ParseCommandLine", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo bag = parse.DeclaringType.GetField("loginParameter", BindingFlags.NonPublic | BindingFlags.Static);
            bag.SetValue(null, new XRemoting.Data.LoginBag());
            parse.Invoke(null, new object[] { new[] { "-code=54321", "-date=1980-02-02", "-pin=2222", "-token=987654", "-other" } });
            XRemoting.Data.LoginBag login = (XRemoting.Data.LoginBag)bag.GetValue(null);
            Assert.Equal(new DateTime(1980, 2, 2), login.BirthDay);
            // The code 54321 comes back padded to eight digits. The unknown "-other" switch is
            // passed in without making the parse fail.
            Assert.Equal("00054321", login.UserName);
            Assert.Equal("987654", parse.DeclaringType.GetField("token", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            // Reflection wraps the FormatException thrown for a slash-separated date in a
            // TargetInvocationException.
            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => parse.Invoke(null, new object[] { new[] { "-date=02/02/1980" } }));
            Assert.IsType<FormatException>(ex.InnerException);
        }
    }
}
