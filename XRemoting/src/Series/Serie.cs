/*
 * Builds and maintains a price series of frames for one instrument, either single ticks or candles
 * bucketed by minutes, day, week or month. Init loads the history from a snapshot. After
 * StartDequeue, a background thread takes push messages from the queue, turns each one into a Tick
 * in ParseMessage, and passes it to AddTick. AddTick opens new candles, updates the last one, or
 * inserts filler candles. The frames list and the framesIndex dictionary keyed by timestamp are
 * changed together under a ReaderWriterLock. After every change, the registered indicators are
 * recalculated and the FrameAdded or FrameUpdated events are raised while a reader lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Snapshot;
using XRemoting.XInfo;

namespace XRemoting.Series
{
    public class Serie: IEnumerable<Frame>, IDisposable
    {
        #region constants

        private const string GRAPH_TIMEID = "GRAPH_TIMEID";
        private const string GRAPH_OPEN = "GRAPH_OPEN";
        private const string GRAPH_CLOSE = "GRAPH_CLOSE";
        private const string GRAPH_MAX = "GRAPH_MAX";
        private const string GRAPH_MIN = "GRAPH_MIN";
        private const string GRAPH_PRICE = "GRAPH_PRICE";
        private const string GRAPH_VOLUME = "GRAPH_VOLUME";
        private const string GRAPH_INTERPOLED = "GRAPH_INTERPOLED";
        
        #endregion
        
        private readonly SeriesType serieType;
        private readonly int size;
        private readonly InstrumentKey instrument;
        private readonly List<Frame> frames;
        /// <summary>
        /// Mirrors frames by timestamp, so every timestamp in the series must be unique or AddFrame
        /// throws.
        /// </summary>
        private readonly Dictionary<DateTime, Frame> framesIndex;
        private readonly ReaderWriterLock locker;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first incoming tick is never older than the series.
        /// </summary>
        private DateTime lastFrameTimestamp;
        private readonly bool interpoled;
        private readonly UserMessageQueue pushMessagesQueue;

        /// <summary>
        /// Both bounds at zero mean no session window is applied (see IsTimeRangeActive).
        /// </summary>
        private readonly TimeSpan startTimeRange;
        private readonly TimeSpan endTimeRange;
        
        private bool pushing;

        private readonly Dictionary<string, Indicator> indicators;

        /// <summary>
        /// Used by PushUnsubscribe, PushResubscribe and Dispose to cancel or restore the push feed.
        /// </summary>
        internal Subscription Subscribe;

        #region delegates

        public event FrameAddedHandler FrameAdded;

        public event FrameUpdatedHandler FrameUpdated;

        public event AllSerieUpdatedHandler AllSerieUpdated;

        #endregion

        #region public properties

        public SeriesType SerieType
        {
            get { return serieType; }
        }
        public int Size
        {
            get { return size; }
        }
        public InstrumentKey Instrument
        {
            get { return instrument; }
        }
        public int FramesCount
        {
            get { return frames.Count; }
        }
        public Frame this[int index]
        {
            get { return frames[index]; }
        }
        public Frame this[DateTime timestamp]
        {
            get { return framesIndex[timestamp]; }
        }
        public Frame LastFrame
        {
            get { return frames[frames.Count - 1]; }
        }
        /// <summary>
        /// ReaderWriterLock reports whether the calling thread holds the lock, not whether any
        /// thread does.
        /// </summary>
        public bool IsReadingLockHeld
        {
            get { return locker.IsReaderLockHeld; }
        }
        public bool IsWritingLockHeld
        {
            get { return locker.IsWriterLockHeld; }
        }
        public DateTime LastFrameTimestamp
        {
            get { return lastFrameTimestamp; }
        }
        public DateTime NextFrameTimestamp
        {
            get
            {
                switch (serieType)
                {
                    // Tick series have no fixed slot length, so there is no next slot to compute.
                    case SeriesType.TickByTick: throw new InvalidOperationException();
                    case SeriesType.Minutes:
                        DateTime computedTime = lastFrameTimestamp.AddMinutes(size);
                        // Example with size 5 and a window ending at 17:30: after a candle at
                        // 17:25 the next slot is 17:30, still inside the window; after 17:30,
                        // 17:35 would fall outside, so the next slot is the start time of the
                        // following day.
                        if (computedTime.Day != lastFrameTimestamp.Day || (IsTimeRangeActive && computedTime.TimeOfDay > EndTimeRange))
                        {
                            DateTime nextDay = lastFrameTimestamp.Date.AddDays(1);
                            computedTime = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, startTimeRange.Hours, startTimeRange.Minutes, startTimeRange.Seconds);
                        }
                        return computedTime;
                    case SeriesType.Daily:
                        return lastFrameTimestamp.AddDays(1);
                    case SeriesType.Weekly:
                        return lastFrameTimestamp.AddDays(7);
                    case SeriesType.Monthly:
                        return lastFrameTimestamp.AddMonths(1);
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
        public bool Interpoled
        {
            get { return interpoled; }
        }
        public MessageQueue PushMessagesQueue
        {
            get { return pushMessagesQueue; }
        }

        public TimeSpan StartTimeRange
        {
            get { return startTimeRange; }
        }

        public TimeSpan EndTimeRange
        {
            get { return endTimeRange; }
        }

        public bool IsTimeRangeActive
        {
            // A non-zero value in either bound turns on filtering and day rollover, even when the
            // other bound is zero.
            get { return ( ! startTimeRange.Equals(TimeSpan.Zero) )  || (! endTimeRange.Equals(TimeSpan.Zero)); }
        }

        #endregion

        #region public methods

        public void AcquireReadingLock(int timeout)
        {
            locker.AcquireReaderLock(timeout);
        }

        public void ReleaseReadingLock()
        {
            locker.ReleaseReaderLock();
        }

        /// <summary>
        /// Asking for more candles than exist makes RemoveRange throw ArgumentException, and then
        /// nothing is removed.
        /// </summary>
        public void DiscardOldestCandles(int numberOfCandlesToDiscard)
        {
            locker.AcquireWriterLock(Timeout.Infinite);
            try
            {
                frames.RemoveRange(0, numberOfCandlesToDiscard);
                // Removing from the front shifts every index, so the timestamp index is rebuilt
                // from the remaining frames.
                framesIndex.Clear();
                for (int i = 0; i < frames.Count; i++)
                {
                    framesIndex.Add(frames[i].Datetimestamp, frames[i]);
                }
                foreach (Indicator indicator in indicators.Values)
                {
                    indicator.CalculateForFramesDelete(frames, numberOfCandlesToDiscard);
                }
            }
            finally
            {
                locker.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// The pushing flag keeps a second call from starting a second reader thread.
        /// </summary>
        public void StartDequeue()
        {
            if (pushing)
            {
                return;
            }
            pushing = true;
            Thread thread = new Thread(pushDequeue);
            thread.Name = "SeriePushDequeue_"+instrument;
            thread.Start();
        }

        /// <summary>
        /// Only clears the flag; the thread exits once its current Dispatch call returns and the
        /// loop checks the flag again.
        /// </summary>
        public void StopDequeue()
        {
            if (!pushing)
            {
                return;
            }
            pushing = false;
        }

        public void PushUnsubscribe()
        {
            Session.UnsubscribeInfo(Subscribe);
        }

        public void PushResubscribe()
        {
            Session.SubscribePush(Subscribe);
        }

        public void AddIndicator(Indicator indicator)
        {
            locker.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // An indicator with a duplicate Id throws here, before Init or any calculation
                // runs.
                indicators.Add(indicator.Id, indicator);

                // Runs under the writer lock, so the indicator is calculated over all existing
                // frames without any tick being added at the same moment.
                indicator.Init(FramesCount);
                indicator.FiresCalculate(frames);
            }
            finally
            {
                locker.ReleaseWriterLock();
            }
        }

        public Indicator GetIndicator(string id)
        {
            return indicators[id];
        }

        public ICollection<Indicator> Indicators
        {
            get { return indicators.Values; }
        }

        void pushDequeue()
        {
            while (pushing)
            {
                Message message = pushMessagesQueue.Dispatch(1000);
                if (message != null)
                {
                    ParseMessage(message);
                }
            }
        }
        
        /// <summary>
        /// The time field holds only a time of day, so it is placed on today's date; tick series
        /// read the price field, candle series the open field.
        /// </summary>
        void ParseMessage(Message message)
        {
            DateTime timestamp;
            if (XInfoCulture.IsDate(message.Fields[GRAPH_TIMEID].Content.ToString(), SupportedFieldTypes.Time, out timestamp))
            {
                timestamp = DateTime.Now.Date.Add(timestamp.TimeOfDay);
                string field = serieType == SeriesType.TickByTick ? GRAPH_PRICE : GRAPH_OPEN;
                double value = (double)message.Fields[field].Content;
                int volume = (int)message.Fields[GRAPH_VOLUME].Content;

                locker.AcquireReaderLock(Timeout.Infinite);
                try
                {
                    // Each clash moves the timestamp forward by one tick, the smallest DateTime
                    // step, until it is unique, so AddFrame's dictionary insert cannot fail.
                    while (framesIndex.ContainsKey(timestamp))
                    {
                        // risolve i casi in cui 2 tick vengono generti nello
                        // stesso momento (l'istante è identico)
                        timestamp = timestamp.AddTicks(1);
                    }
                }
                finally
                {
                    locker.ReleaseReaderLock();
                }
                AddTick(new Tick(timestamp, value, volume));
            }
        }

        #endregion

        #region Implementation of System.Collections.Generic.IEnumerable<Frame>

        /// <summary>
        /// No lock is taken here; a caller on another thread can hold AcquireReadingLock while it
        /// enumerates.
        /// </summary>
        IEnumerator<Frame> IEnumerable<Frame>.GetEnumerator()
        {
            return frames.GetEnumerator();
        }

        #endregion

        #region Implementation of System.Collections.IEnumerable

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable<Frame>)this).GetEnumerator();
        }

        #endregion

        #region private member functions

        internal Serie(SeriesType typeParam, bool interpoledParam, InstrumentKey instrument, int size, TimeSpan startTimeRange, TimeSpan endTimeRange)
        {
            serieType = typeParam;
            this.endTimeRange = endTimeRange;
            this.startTimeRange = startTimeRange;
            this.size = size;
            this.instrument = instrument;
            interpoled = interpoledParam;
            pushMessagesQueue = new UserMessageQueue();
            locker = new ReaderWriterLock();
            frames = new List<Frame>();
            framesIndex = new Dictionary<DateTime, Frame>();
            indicators = new Dictionary<string, Indicator>();
        }
        /// <summary>
        /// Callers must hold the writer lock when other threads can reach the series; Init calls
        /// this while the series is being loaded.
        /// </summary>
        internal void AddFrame(Frame frame)
        {
            frames.Add(frame);
            framesIndex.Add(frame.Datetimestamp, frame);

            // Keeps lastFrameTimestamp at the newest timestamp, so a frame added out of order does
            // not move it back.
            if (frame.Datetimestamp > lastFrameTimestamp)
            {
                lastFrameTimestamp = frame.Datetimestamp;
            }
        }
        internal void AddTick(Tick tick)
        {
            if (serieType == SeriesType.Minutes || serieType == SeriesType.TickByTick)
            {
                // For intraday series with an active window, ticks before the start or after the
                // end of the window are dropped before any lock is taken.
                if (IsTimeRangeActive)
                {
                    DateTime tickTime = tick.Datetimestamp;
                    if (tickTime.TimeOfDay < startTimeRange || tick.Datetimestamp.TimeOfDay > endTimeRange)
                        return;
                }
            }

            // The count taken before the change marks where the new frames begin, which is needed
            // for the indicator calls and the FrameAdded indexes.
            int oldCount = FramesCount;
            bool updateFrame = false;
            locker.AcquireWriterLock(Timeout.Infinite);
            try
            {
                if (serieType == SeriesType.TickByTick)
                {
                    // In tick series, a tick older than the newest frame is ignored.
                    if (tick.Datetimestamp >= lastFrameTimestamp)
                    {
                        AddFrame(tick);
                    }
                }
                else
                {
                    updateFrame = ManageTick(tick);
                }
            }
            finally
            {
                // The writer lock is released and a reader lock is then taken, so the indicators
                // and event handlers can read the series while no frames are changed.
                locker.ReleaseWriterLock();
                //downgrade from writer lock to reader lock
                try
                {
                    locker.AcquireReaderLock(Timeout.Infinite);
                    if (updateFrame)
                    {
                        foreach (Indicator indicator in indicators.Values)
                        {
                            // An update changes only the last frame, so indicators recalculate
                            // just that index.
                            indicator.FiresCalculateForFrameUpdate(frames, FramesCount - 1);
                        }
                        // The index passed is oldCount - 1, which is the last frame, since an
                        // update adds no frames.
                        FrameUpdated?.Invoke(this, LastFrame, oldCount - 1);
                    }
                    if (FramesCount > oldCount)
                    {
                        foreach (Indicator indicator in indicators.Values)
                        {
                            indicator.FiresCalculateForFramesInsert(frames, oldCount, FramesCount);
                        }
                    }
                    if (FrameAdded != null)
                    {
                        // One event is raised for each new frame, in order, so a new candle that
                        // follows filler candles gives several events.
                        for (int i = oldCount; i < FramesCount; i++)
                        {
                            FrameAdded(this, frames[i], i);
                        }
                    }
                }
                finally
                {
                    locker.ReleaseReaderLock();
                }
            }
        }
        /// <summary>
        /// Returns true only when the last candle was updated in place; opening a new candle or
        /// ignoring an old tick returns false.
        /// </summary>
        private bool ManageTick(Tick tick)
        {
            if (tick.Datetimestamp >= NextFrameTimestamp)
            {
                // The first tick gives the new candle one value for open, close, max and min, and
                // its own volume, and the candle is not flagged as interpolated.
                Candle newCandle = new Candle(GetTimestampNewFrame(tick), tick.Value, tick.Value, tick.Value, tick.Value, tick.Volume, false);
                if (interpoled)
                {
                    // Filler candles must be added before the new one so the frames stay in time
                    // order.
                    ManageInterpolation(newCandle);
                }
                AddFrame(newCandle);
                return false;
            }
            else if (tick.Datetimestamp >= lastFrameTimestamp)
            {
                UpdateTickFrame(tick, (Candle)LastFrame);
                return true;
            }
            else return false;
        }
        private DateTime GetTimestampNewFrame(Frame tick)
        {
            switch (serieType)
            {
                case SeriesType.TickByTick:
                    return tick.Datetimestamp;
                case SeriesType.Minutes:
                    // Minute slots are counted from startTimeRange. With a start of 09:00 and size
                    // 5, a tick at 09:13:20 is 13.3 minutes in, floor(13.3 / 5) = 2, so the slot
                    // is 09:10.
                    TimeSpan difference = tick.Datetimestamp.TimeOfDay.Subtract(startTimeRange);
                    int minuteSize = (int)Math.Floor(difference.TotalMinutes / size);
                    DateTime initTimeRange = new DateTime(tick.Datetimestamp.Year, tick.Datetimestamp.Month, tick.Datetimestamp.Day, startTimeRange.Hours, startTimeRange.Minutes, startTimeRange.Seconds);
                    return initTimeRange.AddMinutes(minuteSize * size);
                case SeriesType.Daily:
                    return tick.Datetimestamp.Date;
                case SeriesType.Weekly:
                    // DayOfWeek runs from Sunday = 0, so Monday maps to itself and Sunday maps to
                    // the Monday after it.
                    int dayOfWeek = (int)tick.Datetimestamp.DayOfWeek;
                    DateTime dateForCalendar = tick.Datetimestamp.Date;
                    DateTime firstDayWeek = dateForCalendar.AddDays(-dayOfWeek + 1);
                    return firstDayWeek;
                case SeriesType.Monthly:
                    return new DateTime(tick.Datetimestamp.Year, tick.Datetimestamp.Month, 1);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        private void ManageInterpolation(Frame candle)
        {
            if (serieType != SeriesType.Minutes)
            {
                return;
            }
            // Gaps are filled only within a single day; the first candle of a new day gets no
            // filler.
            if (candle.Datetimestamp.Day == lastFrameTimestamp.Day)
            {
                // Example with size 5 and the last candle at 10:00, for a new candle at 10:20: the
                // next slot is 10:05, the gap is 15 minutes, so 3 candles are added. The count is
                // fixed before the loop, and each AddFrame moves NextFrameTimestamp forward,
                // giving 10:05, 10:10 and 10:15.
                int intepolatedSize = (int)Math.Floor((candle.Datetimestamp.Subtract(NextFrameTimestamp).TotalMinutes) / Size);
                double value = ((Candle)LastFrame).Close;
                for (int i = 0; i < intepolatedSize; i++)
                {
                    // Filler candles repeat the previous close for all four prices, with zero
                    // volume, and are flagged as interpolated.
                    AddFrame(new Candle(NextFrameTimestamp, value, value, value, value, 0, true));
                }
            }
        }
        private static void UpdateTickFrame(Tick tick, Candle frame)
        {
            frame.AddVolume(tick.Volume);
            frame.SetValue(tick.Value);
        }
        
        #endregion

        #region internal member functions

        internal void Init(SnapshotResponse snapshot)
        {
            // An empty snapshot leaves the series empty, and no indicator is calculated.
            if (snapshot.Rows.Count <= 0)
            {
                return;
            }
            Row row = snapshot.Rows[0];
            // COMMON DATA
            string[] timeIds = row.GetStringArray(GRAPH_TIMEID);
            string[] rawVolumes = row.GetStringArray(GRAPH_VOLUME);
            if (serieType == SeriesType.TickByTick)
            {
                string[] rawPrices = row.GetStringArray(GRAPH_PRICE);
                for (int i = 0; i < timeIds.Length; i++)
                {
                    Tick tick = new Tick(GetTimestamp(timeIds[i]), GetValue(rawPrices[i]), GetValue(rawVolumes[i]));
                    if (tick.IsValid)
                    {
                        AddFrame(tick);
                    }
                }
            }
            else
            {
                string[] rawOpens = row.GetStringArray(GRAPH_OPEN);
                string[] rawCloses = row.GetStringArray(GRAPH_CLOSE);
                string[] rawMaxs = row.GetStringArray(GRAPH_MAX);
                string[] rawMins = row.GetStringArray(GRAPH_MIN);
                string[] rawIntepoled = row.GetStringArray(GRAPH_INTERPOLED);
                for (int i = 0; i < timeIds.Length; i++)
                {
                    // A value of "1" in the interpolated array marks a filler candle; any other
                    // value does not.
                    Candle candle = new Candle(GetTimestamp(timeIds[i]), GetValue(rawOpens[i]), GetValue(rawCloses[i]), GetValue(rawMaxs[i]), GetValue(rawMins[i]), GetValue(rawVolumes[i]), rawIntepoled[i] == "1");
                    // Frames that fail IsValid are skipped, so the series can hold fewer frames
                    // than the snapshot has entries.
                    if (candle.IsValid)
                    {
                        AddFrame(candle);
                    }
                }
            }
            // Indicators are recalculated once after all frames are loaded, rather than once per
            // frame.
            foreach (Indicator indicator in indicators.Values)
            {
                indicator.FiresCalculate(frames);
            }
        }
        
        /// <summary>
        /// The format is chosen by length: 12 characters means date plus hours and minutes, 19 adds
        /// seconds and five fraction digits, and 8 is a date alone. Empty input or any other length
        /// gives DateTime.MinValue.
        /// </summary>
        static DateTime GetTimestamp(string stamp)
        {
            if (string.IsNullOrEmpty(stamp))
            {
                return DateTime.MinValue;
            }
            if (stamp.Length == 12)
            {
                return DateTime.ParseExact(stamp, "yyyyMMddHHmm", CultureInfo.InvariantCulture);
            }
            if (stamp.Length == 19)
            {
                return DateTime.ParseExact(stamp, "yyyyMMddHHmmssfffff", CultureInfo.InvariantCulture);
            }
            if (stamp.Length == 8)
            {
                return DateTime.ParseExact(stamp, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            return DateTime.MinValue;
        }
        static double GetValue(string data)
        {
            double value;
            // Text that is not numeric becomes 0, not an exception.
            if (XInfoCulture.IsNumeric(data, out value))
            {
                return value;
            }
            return 0;
        }
        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            // The feed is cancelled before the dequeue thread is stopped and the queue is
            // disposed.
            Session.UnsubscribeInfo(Subscribe);
            StopDequeue();
            PushMessagesQueue.Dispose();
        }

        #endregion

    }
}
