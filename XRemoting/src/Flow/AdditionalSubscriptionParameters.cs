/*
 * Holds optional settings for a subscription as plain properties with no validation: a tick limit,
 * a series date range and daily time window, an after-hours flag, interpolation, a candle limit, a
 * minute frame and a series type. Anything left unset keeps its type default, which is 0, false,
 * TimeSpan.Zero, DateTime.MinValue or the enum's zero value.
 */
using System;
using XRemoting.Series;

namespace XRemoting.Flow
{
	public class AdditionalSubscriptionParameters
	{
        private int maxTradeExecutionsTicks;
        /// <summary>
        /// The daily start and end times are stored independently of the start and end dates, and
        /// nothing here checks that a start comes before its end.
        /// </summary>
        private TimeSpan seriesStartDailyRangeTime;
        private TimeSpan seriesEndDailyRangeTime;
        private DateTime seriesStartDate;
        private DateTime seriesEndDate;
        private bool seriesIncludeAfterHour;
        private bool seriesInterpoled;
        private int seriesMaxCandleSticks;
        private XRemoting.Series.SeriesType serieType;
        private int minutesFrame;

        public int MaxTradeExecutionsTicks
        {
            get { return maxTradeExecutionsTicks; }
            set { maxTradeExecutionsTicks = value; }
        }

        public TimeSpan SeriesStartDailyRangeTime
        {
            get { return seriesStartDailyRangeTime; }
            set { seriesStartDailyRangeTime = value; }
        }

        public TimeSpan SeriesEndDailyRangeTime
        {
            get { return seriesEndDailyRangeTime; }
            set { seriesEndDailyRangeTime = value; }
        }

        public DateTime SeriesStartDate
        {
            get { return seriesStartDate; }
            set { seriesStartDate = value; }
        }

        public DateTime SeriesEndDate
        {
            get { return seriesEndDate; }
            set { seriesEndDate = value; }
        }

        public bool SeriesIncludeAfterHour
        {
            get { return seriesIncludeAfterHour; }
            set { seriesIncludeAfterHour = value; }
        }

        public bool SeriesInterpoled
        {
            get { return seriesInterpoled; }
            set { seriesInterpoled = value; }
        }

        public int SeriesMaxCandleSticks
        {
            get { return seriesMaxCandleSticks; }
            set { seriesMaxCandleSticks = value; }
        }

        public int MinutesFrame
        {
            get { return minutesFrame; }
            set { minutesFrame = value; }
        }
        
        /// <summary>
        /// The setter accepts any SeriesType value, including numeric values outside the named
        /// members.
        /// </summary>
        public SeriesType SerieType
        {
            get { return serieType; }
            set { serieType = value; }
        }
        
        /// <summary>
        /// Leaves every field at its default, so callers set only the properties their request
        /// needs.
        /// </summary>
        public AdditionalSubscriptionParameters()
        {
        }
	}
}
