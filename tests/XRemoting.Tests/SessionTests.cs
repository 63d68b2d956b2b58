/*
 * Exercises the client's login and price subscription against the test server from ServerFixture,
 * checking results through the static Session state. Each test logs in through
 * ServerFixture.Login. The Server collection makes these tests share one fixture instance and run
 * one at a time, which matters because Session.LoggedIn is global. The subscription test collects
 * dispatched messages and waits for the snapshot to end, then lets the fixture advance until a
 * pushed refresh matches the server's instrument.
 */
using System.Collections.Generic;
using Xunit;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Snapshot.IO;

namespace XRemoting.Tests
{
    [Collection("Server")]
    public class SessionTests
    {
        /// <summary>
        /// Shared fixture whose Server exposes the instruments that the expected prices are read
        /// from.
        /// </summary>
        private readonly ServerFixture fixture;

        public SessionTests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
        }

        [Fact]
        public void LoginWithPasswordGivesPositionsThenLogsIn()
        {
            LoginBag bag = ServerFixture.Login("12345", "19700101", "1111", "segreto");
            Assert.Equal(LoginMode.LoginWithPassword, bag.LoginMode);
            // The two requested characters are 1-based positions, and the second comes strictly
            // after the first.
            Assert.True(bag.FirstCharacterPosition >= 1 && bag.SecondCharacterPosition > bag.FirstCharacterPosition);
            Assert.True(Session.LoggedIn);
            Assert.Contains(Session.SupportedMarkets, m => m.MarketCode == "MTA");
        }

        [Fact]
        public void LoginWithTokenLogsIn()
        {
            LoginBag bag = ServerFixture.Login("54321", "19800202", "2222", "987654");
            Assert.Equal(LoginMode.LoginWithToken, bag.LoginMode);
            Assert.True(Session.LoggedIn);
        }

        [Fact]
        public void WrongPinAndWrongTokenAreServerErrors()
        {
            // A wrong PIN fails with a message naming the PIN, and the failed login leaves the
            // session logged out.
            XRemotingServerException ex = Assert.Throws<XRemotingServerException>(() => ServerFixture.Login("54321", "19800202", "99999", "987654"));
            Assert.Contains("PIN", ex.Message);
            Assert.False(Session.LoggedIn);
            ex = Assert.Throws<XRemotingServerException>(() => ServerFixture.Login("54321", "19800202", "2222", "000000"));
            Assert.Equal("Token non valido", ex.Message);
            Assert.False(Session.LoggedIn);
        }

        [Fact]
        public void PriceSubscriptionGetsSnapshotThenPushedUpdate()
        {
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
            Collector collector = new Collector();
            Subscription subscription = Session.SubscribeInfo(SubscriptionType.Price, SubscribeUpdateModes.SnapshotAndRefresh,
                Session.CreateAutoDispatchQueue(collector.Add), new List<InstrumentKey> { new InstrumentKey("ENI", "MTA"), new InstrumentKey("NONE", "MTA") });
            Assert.NotNull(collector.WaitFor(m => m.MessageType == MessageTypes.SnapshotEnd));
            List<Message> rows = collector.Messages.FindAll(m => m.MessageType == MessageTypes.SnapshotUpdate);
            // Only ENI yields a snapshot row; the unknown NONE key adds none.
            Assert.Single(rows);
            XRemotingServer.Instrument eni = fixture.Server.Instruments.Find(i => i.StockCode == "ENI");
            Assert.Equal(eni.Last, rows[0].Fields["LAST"].GetAsDouble());

            Message update = null;
            Assert.True(fixture.MoveUntil(delegate
            {
                // Takes the latest refresh while holding a lock on the list, so the search does
                // not overlap other code that locks the same list.
                lock (collector.Messages) update = collector.Messages.FindLast(m => m.MessageType == MessageTypes.RefreshUpdate);
                // Accepts only a refresh whose CONTRACTS equals the server's current count, so an
                // earlier update does not end the wait.
                return update != null && update.Fields["CONTRACTS"].GetAsInt() == eni.Contracts;
            }));
            Assert.Equal("ENI", update.Fields["StockCode"].Content);
            Assert.Equal(eni.Last, update.Fields["LAST"].GetAsDouble());

            Session.UnsubscribeInfo(subscription);
            // The subscription is cancelled before its dispatch queue is disposed.
            subscription.Queue.Dispose();
        }
    }
}
