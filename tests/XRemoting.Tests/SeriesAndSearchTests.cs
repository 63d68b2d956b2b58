/*
 * Tests instrument search and price series against the shared server, logging in again for each
 * test. Search gathers a StockSearch's messages with a Collector until the snapshot ends.
 * AssertSerieMatchesServer compares a snapshot series with the frames the server computes itself
 * for the same range. The live-frame tests build a Serie offline with AddFrame and AddTick and
 * check how ticks fall into frames. The last test follows pushed prices on a refreshed series.
 */
using System;
using System.Collections.Generic;
using Xunit;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Series;

namespace XRemoting.Tests
{
    [Collection("Server")]
    public class SeriesAndSearchTests
    {
        private readonly ServerFixture fixture;

        public SeriesAndSearchTests(ServerFixture fixtureParam)
        {
            fixture = fixtureParam;
            // xUnit builds a new instance for each test, so every test starts from a new login.
            ServerFixture.Login("12345", "19700101", "1111", "segreto");
        }

        /// <summary>
        /// Waits up to the Collector's 10 seconds for SnapshotEnd, and fails if it never arrives.
        /// It then disposes the queue and formats each SnapshotUpdate as market:stock:push
        /// code:description.
        /// </summary>
        private static List<string> Search(string market, string text, SearchTypeEnum type, SearchModeEnum mode)
        {
            Collector collector = new Collector();
            Subscription search = Session.StockSearch(market, text, type, mode, AfterHourEnum.AllSession, Session.CreateAutoDispatchQueue(collector.Add));
            Assert.NotNull(collector.WaitFor(m => m.MessageType == MessageTypes.SnapshotEnd));
            search.Queue.Dispose();
            List<string> found = new List<string>();
            foreach (Message m in collector.Messages)
                if (m.MessageType == MessageTypes.SnapshotUpdate)
                    found.Add(m.Fields["MarketCode"].Content + ":" + m.Fields["StockCode"].Content + ":" + m.Fields["PushCode"].Content + ":" + m.Fields["DESCRIPTION"].Content);
            return found;
        }

        [Fact]
        public void SearchFindsTheInstrumentsOfTheMarket()
        {
            // "en" matches the descriptions "Eni Spa" and "Enel Spa", so a StartWith description
            // search ignores case.
            Assert.Equal(new[] { "MTA:ENI:MTA.ENI:Eni Spa", "MTA:ENEL:MTA.ENEL:Enel Spa" }, Search("MTA", "en", SearchTypeEnum.Description, SearchModeEnum.StartWith));
        }

        [Fact]
        public void SearchModesAndTypes()
        {
            // Contain finds "SPA" in both descriptions. Symbol with Equal needs the whole code, so
            // "EN" finds nothing. An ISIN prefix works on MOT. Searching MOT for "Eni" finds
            // nothing, because the search is limited to its market.
            Assert.Equal(2, Search("MTA", "SPA", SearchTypeEnum.Description, SearchModeEnum.Contain).Count);
            Assert.Single(Search("MTA", "ENI", SearchTypeEnum.Symbol, SearchModeEnum.Equal));
            Assert.Empty(Search("MTA", "EN", SearchTypeEnum.Symbol, SearchModeEnum.Equal));
            Assert.Single(Search("MOT", "IT0005", SearchTypeEnum.ISIN, SearchModeEnum.StartWith));
            Assert.Empty(Search("MOT", "Eni", SearchTypeEnum.Description, SearchModeEnum.StartWith));
        }

        /// <summary>
        /// The range runs from days back to yesterday. The server is asked for the same range, with
        /// the minutes raised to at least 1 because the non-minute types pass 0. Tick frames
        /// compare only their time and value against the server's start and open.
        /// </summary>
        private void AssertSerieMatchesServer(SeriesType type, int minutes, int days, bool interpoled)
        {
            AdditionalSubscriptionParameters parameters = new AdditionalSubscriptionParameters
            {
                SerieType = type, MinutesFrame = minutes, SeriesInterpoled = interpoled,
                SeriesStartDate = DateTime.Today.AddDays(-days), SeriesEndDate = DateTime.Today.AddDays(-1)
            };
            XRemotingServer.Instrument eni = fixture.Server.Instruments.Find(i => i.StockCode == "ENI");
            List<XRemotingServer.SeriesFrame> expected = fixture.Server.Series(eni, type.ToString(), Math.Max(1, minutes),
                parameters.SeriesStartDate, parameters.SeriesEndDate, TimeSpan.Zero, TimeSpan.Zero, interpoled);
            using (Serie serie = Session.GetSerie(new InstrumentKey("ENI", "MTA"), parameters, SubscribeUpdateModes.Snapshot))
            {
                // Keeps the frame loop from passing on an empty series.
                Assert.True(expected.Count > 0);
                Assert.Equal(expected.Count, serie.FramesCount);
                for (int n = 0; n < expected.Count; n++)
                {
                    if (type == SeriesType.TickByTick)
                    {
                        Tick tick = (Tick)serie[n];
                        Assert.Equal(expected[n].Start, tick.Datetimestamp);
                        Assert.Equal(expected[n].Open, tick.Value);
                        continue;
                    }
                    Candle candle = (Candle)serie[n];
                    Assert.Equal(expected[n].Start, candle.Datetimestamp);
                    Assert.Equal(new[] { expected[n].Open, expected[n].Close, expected[n].Max, expected[n].Min, expected[n].Volume },
                        new[] { candle.Open, candle.Close, candle.Max, candle.Min, candle.Volume });
                    Assert.Equal(expected[n].Interpoled, candle.GeneratedByInterpolation);
                }
            }
        }

        [Fact]
        public void DailySeriesMatchesTheServersHistory()
        {
            AssertSerieMatchesServer(SeriesType.Daily, 0, 20, false);
        }

        [Fact]
        public void MinuteSeriesIsInterpolatedWithinEachDay()
        {
            AssertSerieMatchesServer(SeriesType.Minutes, 1, 4, true);
        }

        [Fact]
        public void WeeklyMonthlyAndTickSeriesReadTheirTimestamps()
        {
            AssertSerieMatchesServer(SeriesType.Weekly, 0, 60, false);
            AssertSerieMatchesServer(SeriesType.Monthly, 0, 120, false);
            AssertSerieMatchesServer(SeriesType.TickByTick, 0, 4, false);
        }

        [Fact]
        public void WeeklyLiveFrameIsDatedByTheMondayOfItsWeek()
        {
            // December 7 and 14, 2026 are Mondays. The tick on the 14th opens a frame dated that
            // day, and the one on Wednesday the 16th updates it: open 11, close 12, volume 2 + 3 =
            // 5.
            Serie serie = new Serie(SeriesType.Weekly, false, new InstrumentKey("ENI", "MTA"), 1, TimeSpan.Zero, TimeSpan.Zero);
            serie.AddFrame(new Candle(new DateTime(2026, 12, 7), 10, 10, 10, 10, 1, false));
            serie.AddTick(new Tick(new DateTime(2026, 12, 14, 9, 30, 0), 11, 2));
            serie.AddTick(new Tick(new DateTime(2026, 12, 16, 9, 30, 0), 12, 3));
            Assert.Equal(2, serie.FramesCount);
            Assert.Equal(new DateTime(2026, 12, 14), serie.LastFrame.Datetimestamp);
            Assert.Equal(new[] { 11d, 12d, 5d }, new[] { ((Candle)serie.LastFrame).Open, ((Candle)serie.LastFrame).Close, ((Candle)serie.LastFrame).Volume });
        }

        [Fact]
        public void MinuteLiveFrameNearTheRangeEndUpdatesTheLastCandle()
        {
            // Frames of 10 minutes within a 9:00 to 17:25 day. The 17:24 tick falls in the 17:20
            // frame and updates it: close 11, volume 1 + 2 = 3. The 9:03 tick of the next day
            // opens a frame at 9:00.
            Serie serie = new Serie(SeriesType.Minutes, false, new InstrumentKey("ENI", "MTA"), 10, new TimeSpan(9, 0, 0), new TimeSpan(17, 25, 0));
            serie.AddFrame(new Candle(new DateTime(2026, 12, 14, 17, 20, 0), 10, 10, 10, 10, 1, false));
            serie.AddTick(new Tick(new DateTime(2026, 12, 14, 17, 24, 0), 11, 2));
            serie.AddTick(new Tick(new DateTime(2026, 12, 15, 9, 3, 0), 12, 3));
            Assert.Equal(2, serie.FramesCount);
            Assert.Equal(new[] { 11d, 3d }, new[] { ((Candle)serie[0]).Close, ((Candle)serie[0]).Volume });
            Assert.Equal(new DateTime(2026, 12, 15, 9, 0, 0), serie.LastFrame.Datetimestamp);
        }

        /// <summary>
        /// Gives each frame two values, its close and twice its close. The update methods do
        /// nothing, so only full calculations fill Values.
        /// </summary>
        private class Bands : Indicator
        {
            public override string Id { get { return "BANDS"; } }
            public override void Calculate(List<Frame> frames)
            {
                for (int i = 0; i < frames.Count; i++)
                    Values[i] = new IndicatorFrame(2) { Values = new[] { ((Candle)frames[i]).Close, ((Candle)frames[i]).Close * 2 } };
            }
            public override void CalculateForFrameUpdate(List<Frame> frames, int updatedFrameIndex) { }
            public override void CalculateForFramesInsert(List<Frame> frames, int insertedFramesIndexStart, int insertedFramesIndexEnd) { }
            public override void CalculateForFramesDelete(List<Frame> frames, int discardedFrameCount) { }
        }

        [Fact]
        public void DerivedIndicatorReadsTheFirstValueOfEachFrame()
        {
            Serie serie = new Serie(SeriesType.Daily, false, new InstrumentKey("ENI", "MTA"), 1, TimeSpan.Zero, TimeSpan.Zero);
            serie.AddFrame(new Candle(new DateTime(2026, 12, 14), 10, 11, 11, 10, 1, false));
            serie.AddFrame(new Candle(new DateTime(2026, 12, 15), 11, 12, 12, 11, 1, false));
            Bands bands = new Bands();
            serie.AddIndicator(bands);
            Bands derived = new Bands();
            bands.AddDerivedIndicators(derived);
            // Closes 11 and 12 give bands (11, 22) and (12, 24). The derived indicator shows the
            // same values, so it read each frame's first bands value as its close. GetValue counts
            // from 1.
            Assert.Equal(new[] { 11d, 22d, 12d, 24d }, new[] { derived.Values[0].GetValue(1), derived.Values[0].GetValue(2), derived.Values[1].GetValue(1), derived.Values[1].GetValue(2) });
        }

        [Fact]
        public void RefreshedSeriesFollowsThePushedTicks()
        {
            // Today's 5-minute frames with the range ending at 23:59:59, so ticks pushed at any
            // time today fall inside it.
            AdditionalSubscriptionParameters parameters = new AdditionalSubscriptionParameters
            {
                SerieType = SeriesType.Minutes, MinutesFrame = 5, SeriesStartDate = DateTime.Today, SeriesEndDate = DateTime.Today,
                SeriesEndDailyRangeTime = new TimeSpan(23, 59, 59)
            };
            fixture.Server.MovePrices();
            using (Serie serie = Session.GetSerie(new InstrumentKey("ENI", "MTA"), parameters, SubscribeUpdateModes.SnapshotAndRefresh))
            {
                System.Threading.ManualResetEvent changed = new System.Threading.ManualResetEvent(false);
                // Either event counts as a change. MoveUntil keeps moving prices until a change is
                // seen and the last candle's close equals ENI's last price on the server.
                serie.FrameUpdated += delegate { changed.Set(); };
                serie.FrameAdded += delegate { changed.Set(); };
                XRemotingServer.Instrument eni = fixture.Server.Instruments.Find(i => i.StockCode == "ENI");
                Assert.True(fixture.MoveUntil(() => changed.WaitOne(0) && ((Candle)serie.LastFrame).Close == eni.Last));
            }
        }
    }
}
