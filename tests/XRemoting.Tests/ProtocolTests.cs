/*
 * Tests the parsing and framing classes on hand-built data, without the shared server. A fake
 * WebResponse feeds XRemotingResponseCollection a multi-part reply, plain or deflated. Push
 * messages are written to bytes and read back one at a time. Subscriptions built with small
 * snapshots drive the filters of a PushSubscribeBag. Rows, fields, market definitions and message
 * queues are checked directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Xunit;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Push;
using XRemoting.Snapshot;
using XRemoting.Snapshot.IO;

namespace XRemoting.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Serves a fixed body and, when deflateLen is given, a "deflate-len" header; the deflated
        /// case sets it to the plain byte count.
        /// </summary>
        private class BodyResponse : WebResponse
        {
            private readonly Stream body;
            private readonly WebHeaderCollection headers = new WebHeaderCollection();

            public BodyResponse(byte[] bodyParam, string deflateLen)
            {
                body = new MemoryStream(bodyParam);
                if (deflateLen != null) headers["deflate-len"] = deflateLen;
            }

            public override WebHeaderCollection Headers { get { return headers; } }
            public override Stream GetResponseStream() { return body; }
        }

        /// <summary>
        /// Three parts, each opened by a number and "~". AssertParts expects, in turn, name/value
        /// pairs, a snapshot with one LAST column and one row, and an error part whose message is
        /// the text inside the error element.
        /// </summary>
        private const string REPLY = "head|\r\n\r\n1~\r\nMode|TOKEN\r\nRetry|3\r\n|\r\n\r\n"
            + "0~\r\n1LAST#PRC#0#LAST#SYSTEM#LAST#0\r\n|1\r\n|11000001#ENI#MTA#MTA.ENI#14.5\r\n||\r\n\r\n3~\r\n<error>Sessione già scaduta</error>|\r\n\r\n";

        private static void AssertParts(XRemotingResponseCollection responses)
        {
            Assert.Equal(3, responses.Count);
            Assert.Equal("TOKEN", responses[0].GetSimpleNameValueResponse()["Mode"]);
            SnapshotResponse snapshot = (SnapshotResponse)responses[1].Data;
            Assert.Equal("14.5", snapshot.Rows[0].GetString("LAST"));
            Assert.Equal("MTA.ENI", snapshot.Rows[0].PushCode);
            Assert.Equal(ResponseContentTypes.Error, responses[2].Type);
            Assert.Equal("Sessione già scaduta", ((XRemotingServerException)responses[2].Data).Message);
        }

        [Fact]
        public void ResponsePartsAreParsedPlainAndDeflated()
        {
            // Without the header the body is parsed as it is.
            AssertParts(new XRemotingResponseCollection(new BodyResponse(Encoding.UTF8.GetBytes(REPLY), null)));

            byte[] plain = Encoding.UTF8.GetBytes(REPLY);
            // SharpZipLib's Deflater compresses the whole reply. The loop writes each chunk it
            // yields until it reports finished, so replies longer than the 4096-byte buffer are
            // also written in full.
            Deflater deflater = new Deflater();
            deflater.SetInput(plain);
            deflater.Finish();
            byte[] buffer = new byte[4096];
            MemoryStream compressed = new MemoryStream();
            while (!deflater.IsFinished) compressed.Write(buffer, 0, deflater.Deflate(buffer));
            AssertParts(new XRemotingResponseCollection(new BodyResponse(compressed.ToArray(), plain.Length.ToString())));
        }

        [Fact]
        public void PushMessagesAreFramedAndAPartialOneWaits()
        {
            // The 300-character LAST value is checked back in full when the message is read.
            PushMessage first = new PushMessage(SupportedMessageTypes.Notify, SupportedMessagesContentModes.PlainText, SupportedMessagesContentTypes.Event, 0);
            Hashtable content = new Hashtable();
            content[PushMessage.KEY_FIELD_VALUE_COLLECTION] = "MTA.ENI";
            content["LAST"] = new string('1', 300);
            first.SetContent(content);
            PushMessage second = new PushMessage(SupportedMessageTypes.Notify, SupportedMessagesContentModes.PlainText, SupportedMessagesContentTypes.Heartbeat, 0xFF);
            List<byte> stream = new List<byte>(first.ToByteArray());
            stream.AddRange(second.ToByteArray());
            // Seven bytes of a third message that is cut short.
            stream.AddRange(new byte[] { 2, 0, 6, 0, 0, 9, 65 });
            byte[] data = stream.ToArray();

            int index = 0;
            // CreateFromBuffer moves index past each message it reads.
            PushMessage read = PushMessage.CreateFromBuffer(data, ref index);
            Assert.Equal(SupportedMessagesContentTypes.Event, read.ContentType);
            Assert.Equal("MTA.ENI", read.GetContent()[PushMessage.KEY_FIELD_VALUE_COLLECTION]);
            Assert.Equal(300, ((string)read.GetContent()["LAST"]).Length);
            Assert.Equal(SupportedMessagesContentTypes.Heartbeat, PushMessage.CreateFromBuffer(data, ref index).ContentType);
            // The partial message gives null and leaves index at its start, data.Length − 7, so it
            // can be read again once the rest arrives.
            Assert.Null(PushMessage.CreateFromBuffer(data, ref index));
            Assert.Equal(data.Length - 7, index);
        }

        /// <summary>
        /// Gives the subscription a snapshot with one LAST column, whose service field is the given
        /// text, and the given rows. The column and row layout is the same as in REPLY.
        /// </summary>
        private static Subscription Subscribe(SubscriptionType type, string service, params string[] rows)
        {
            Subscription subscription = new Subscription(type, SubscribeUpdateModes.Refresh, new AutoDispatchQueue());
            StringBuilder text = new StringBuilder("1LAST#PRC#" + service + "#LAST#SYSTEM#LAST#0\r\n|" + rows.Length + "\r\n|");
            foreach (string row in rows) text.Append(row).Append("\r\n");
            subscription.Snapshot = new SnapshotResponse(text.Append('|').ToString(), 0);
            return subscription;
        }

        [Fact]
        public void PushBagFiltersFollowTheRealTimeRowsOfItsSubscriptions()
        {
            PushSubscribeBag bag = new PushSubscribeBag();
            List<string> changes = new List<string>();
            // Each change reports a service and its whole new filter.
            bag.SubscribeChanged += (service, filter) => changes.Add(service + ":" + filter);

            // Trace: adding first gives A#B, since the D row with its different leading flags is
            // left out. Adding second merges B and gives A#B#C. Removing first leaves B#C, because
            // second still holds B. The order-status subscription reports ACTIVATE and STOP
            // instead of codes.
            Subscription first = Subscribe(SubscriptionType.Price, "0", "11000001#A#M#M.A#1", "11000001#B#M#M.B#1", "01000001#D#M#M.D#1");
            Subscription second = Subscribe(SubscriptionType.Price, "0", "11000001#B#M#M.B#1", "11000001#C#M#M.C#1");
            Subscription orders = Subscribe(SubscriptionType.OrderStatus, "0");
            bag.Add(first);
            bag.Add(second);
            bag.Remove(first);
            bag.Add(orders);
            bag.Remove(orders);
            Assert.Equal(new[] { "PriceInfo:M.A#M.B", "PriceInfo:M.A#M.B#M.C", "PriceInfo:M.B#M.C", "Orders:ACTIVATE", "Orders:STOP" }, changes);
            // Removing a subscription that is no longer in the bag throws.
            Assert.Throws<System.ApplicationException>(() => bag.Remove(first));

            changes.Clear();
            // Under the service texts "AllPrice" and "6" the bag reports AllPrice and
            // BookExtended. Removing the only AllPrice subscription reports an empty filter.
            Subscription allPrices = Subscribe(SubscriptionType.Price, "AllPrice", "11000001#E#M#M.E#1");
            Subscription extendedBook = Subscribe(SubscriptionType.ExtendedBook, "6", "11000001#F#M#M.F#1");
            bag.Add(allPrices);
            bag.Add(extendedBook);
            bag.Remove(allPrices);
            Assert.Equal(new[] { "AllPrice:M.E", "BookExtended:M.F", "AllPrice:" }, changes);
            // The LAST column of allPrices is found under the AllPrice service.
            Assert.NotNull(allPrices.Snapshot.Columns.GetByPushTagAndService("LAST", SupportedClientServices.AllPrice));
        }

        [Fact]
        public void RowsKeepTheirRawArraysAndTheirIndexes()
        {
            // DATES is a DBDATE column whose values can hold several dates split by "~". Rows 0
            // and 1 share stock A, market M and push code M.A.
            SnapshotResponse snapshot = new SnapshotResponse("2DATES#DBDATE#0#DATES#SYSTEM#DATES#0\r\n|3\r\n|11000001#A#M#M.A#20240131~20240201\r\n"
                + "11000001#A#M#M.A#20240202\r\n11000001#B#M#M.B#20240203\r\n|", 0);
            Row first = snapshot.Rows[0];
            // The second call must give the same formatted dates, so reading the array does not
            // alter the raw values it is built from.
            Assert.Equal(new[] { "31/01/2024", "01/02/2024" }, first.GetStringArray("DATES"));
            Assert.Equal(new[] { "31/01/2024", "01/02/2024" }, first.GetStringArray("DATES"));

            // After removing row 1, which shares its keys with row 0, both lookups still find row
            // 0.
            snapshot.Rows.Remove(snapshot.Rows[1]);
            Assert.Same(first, snapshot.Rows.GetByMarketCodeStockCode("A", "M"));
            Assert.Same(first, snapshot.Rows.GetByPushCode("M.A"));
        }

        [Fact]
        public void FieldsGiveTheirValueTextAndKeepTheirFormWhenCloned()
        {
            // Each field turns its text content into the type asked for: "7" gives 7 as int and as
            // double, and "31/01/2024" gives January 31, 2024.
            DoubleField price = new DoubleField("LAST", false, false, ContainedTypes.PRC);
            price.SetContent("14.5");
            StringField contracts = new StringField("CONTRACTS", false, false, ContainedTypes.TXT);
            contracts.SetContent("7");
            StringField day = new StringField("DAY", false, false, ContainedTypes.TXT);
            day.SetContent("31/01/2024");
            Assert.Equal("14.5", price.GetAsString());
            Assert.Equal(7, contracts.GetAsInt());
            Assert.Equal(7d, contracts.GetAsDouble());
            Assert.Equal(new System.DateTime(2024, 1, 31), day.GetAsDateTime());

            DateTimeField time = new DateTimeField("TIME_LAST", false, false, ContainedTypes.DTE);
            time.SetContent("09:30:05");
            // The clone keeps the time's text form.
            Assert.Equal(time.ToString(), time.Clone().ToString());

            // The set finds a definition with the same code and another description, so equality
            // and hash follow the market code only.
            Assert.Contains(new MarketDefinition("MTA", "Mercato telematico"), new HashSet<MarketDefinition> { new MarketDefinition("MTA", "Borsa") });
        }

        [Fact]
        public void QueuesBlockWhenDrainedAndOutliveAFailingCallback()
        {
            // With these policy values the two messages leave nothing to dispatch. Dispatch(0)
            // returns null at once, and Dispatch(300) returns null only after blocking for about
            // its timeout; 250 ms leaves room for timer slack.
            UserMessageQueue queue = new UserMessageQueue();
            queue.Policy.PolicyType = QueuePolicyType.DiscardOldest;
            queue.Policy.Limit = 1;
            queue.Policy.DiscardAmount = -1;
            queue.Enqueue(new Message(MessageTypes.RefreshUpdate, new Field[0]));
            queue.Enqueue(new Message(MessageTypes.RefreshUpdate, new Field[0]));
            Assert.Null(queue.Dispatch(0));
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            Assert.Null(queue.Dispatch(300));
            Assert.True(waited.ElapsedMilliseconds >= 250);

            List<int> handled = new List<int>();
            System.Threading.ManualResetEvent second = new System.Threading.ManualResetEvent(false);
            // The callback throws on the first message, and the second is still handled, so the
            // dispatch thread keeps running after a failing callback.
            AutoDispatchQueue autoQueue = new AutoDispatchQueue(message =>
            {
                handled.Add(handled.Count);
                if (handled.Count == 1) throw new System.InvalidOperationException();
                second.Set();
            });
            autoQueue.Enqueue(new Message(MessageTypes.RefreshUpdate, new Field[0]));
            autoQueue.Enqueue(new Message(MessageTypes.RefreshUpdate, new Field[0]));
            Assert.True(second.WaitOne(5000));
            autoQueue.Dispose();
        }
    }
}
