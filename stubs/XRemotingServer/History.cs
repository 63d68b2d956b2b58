// Stand-in for the XRemoting server: instrument search and price series from its own price history.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

namespace XRemotingServer
{
    public struct HistoryTick
    {
        public DateTime Time;
        public double Price;
        public int Quantity;
    }

    public class SeriesFrame
    {
        public DateTime Start;
        public double Open, Close, Max, Min;
        public long Volume;
        public bool Interpoled;
    }

    public partial class Server
    {
        private const int HISTORY_DAYS = 400;
        private readonly Dictionary<Instrument, List<HistoryTick>> history = new Dictionary<Instrument, List<HistoryTick>>();

        /// <summary>
        /// The ticks of the instrument: a random walk over the trading minutes (9:00 to 17:30) of the
        /// past days, ending at the price of instruments.txt, then the ticks of the moving prices.
        /// </summary>
        public List<HistoryTick> History(Instrument instrument)
        {
            lock (history)
            {
                List<HistoryTick> ticks;
                if (history.TryGetValue(instrument, out ticks)) return ticks;
                ticks = new List<HistoryTick>();
                Random walk = new Random(instrument.PushCode.GetHashCode());
                double price = instrument.Reference;
                for (DateTime day = DateTime.Today.AddDays(-1); day > DateTime.Today.AddDays(-HISTORY_DAYS); day = day.AddDays(-1))
                {
                    if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) continue;
                    for (DateTime time = day.AddHours(17.5).AddMinutes(-1); time >= day.AddHours(9); time = time.AddMinutes(-1))
                    {
                        if (walk.Next(3) == 0) continue;
                        ticks.Add(new HistoryTick { Time = time.AddSeconds(walk.Next(60)), Price = price, Quantity = 100 * walk.Next(1, 10) });
                        price = Math.Max(instrument.Tick, Math.Round(price + walk.Next(-2, 3) * instrument.Tick, instrument.Decimals));
                    }
                }
                ticks.Reverse();
                history[instrument] = ticks;
                return ticks;
            }
        }

        private void Record(Instrument instrument, int quantity)
        {
            List<HistoryTick> ticks = History(instrument);
            lock (history) ticks.Add(new HistoryTick { Time = instrument.TimeLast, Price = instrument.Last, Quantity = quantity });
        }

        /// <summary>
        /// The instruments of the market whose description, symbol or ISIN is equal to, starts with or contains the text.
        /// </summary>
        public List<Instrument> Search(string market, string text, string searchType, string searchMode)
        {
            List<Instrument> found = new List<Instrument>();
            text = text.ToUpperInvariant();
            lock (Instruments)
                foreach (Instrument i in Instruments)
                {
                    string value = (searchType == "ISIN" ? i.Isin : searchType == "Symbol" ? i.Symbol : i.Description).ToUpperInvariant();
                    bool match = searchMode == "Equal" ? value == text : searchMode == "Contain" ? value.Contains(text) : value.StartsWith(text);
                    if (i.MarketCode == market && match) found.Add(i);
                }
            return found;
        }

        public static string SearchSnapshot(List<Instrument> rows)
        {
            StringBuilder lines = new StringBuilder();
            foreach (Instrument i in rows)
                lines.AppendFormat("11000001#{0}#{1}#{2}#{3}#{4}#{5}\r\n", i.StockCode, i.MarketCode, i.PushCode, i.Description, i.Isin, i.Symbol);
            return "0~\r\n1DESCRIPTION#DSC####DESCRIPTION#0\r\n1ISIN_CODE#TXT####ISIN_CODE#0\r\n1SYMBOL#TXT####SYMBOL#0\r\n|" + rows.Count + "\r\n|" + lines + "|";
        }

        /// <summary>
        /// The frames of the series: ticks of the date range (and, for minutes, of the daily time range)
        /// grouped by minutes from the range's start, by day, by week (from Monday) or by month;
        /// interpolation fills the minute frames missing between two frames of the same day.
        /// </summary>
        public List<SeriesFrame> Series(Instrument instrument, string type, int minutes, DateTime from, DateTime to, TimeSpan startTime, TimeSpan endTime, bool interpoled)
        {
            List<SeriesFrame> frames = new List<SeriesFrame>();
            List<HistoryTick> ticks;
            lock (history) ticks = new List<HistoryTick>(History(instrument));
            bool timeRange = endTime > TimeSpan.Zero;
            foreach (HistoryTick tick in ticks)
            {
                if (tick.Time.Date < from || tick.Time.Date > to) continue;
                if (type == "Minutes" && timeRange && (tick.Time.TimeOfDay < startTime || tick.Time.TimeOfDay > endTime)) continue;
                DateTime start;
                switch (type)
                {
                    case "Minutes":
                        start = tick.Time.Date.Add(startTime).AddMinutes(Math.Floor((tick.Time.TimeOfDay - startTime).TotalMinutes / minutes) * minutes);
                        break;
                    case "Weekly": start = tick.Time.Date.AddDays(-(((int)tick.Time.DayOfWeek + 6) % 7)); break;
                    case "Monthly": start = new DateTime(tick.Time.Year, tick.Time.Month, 1); break;
                    case "TickByTick": start = tick.Time; break;
                    default: start = tick.Time.Date; break;
                }
                SeriesFrame last = frames.Count > 0 ? frames[frames.Count - 1] : null;
                if (last != null && last.Start == start)
                {
                    last.Close = tick.Price;
                    last.Max = Math.Max(last.Max, tick.Price);
                    last.Min = Math.Min(last.Min, tick.Price);
                    last.Volume += tick.Quantity;
                    continue;
                }
                if (interpoled && type == "Minutes" && last != null && last.Start.Date == start.Date)
                    for (DateTime gap = last.Start.AddMinutes(minutes); gap < start; gap = gap.AddMinutes(minutes))
                        frames.Add(new SeriesFrame { Start = gap, Open = last.Close, Close = last.Close, Max = last.Close, Min = last.Close, Interpoled = true });
                frames.Add(new SeriesFrame { Start = start, Open = tick.Price, Close = tick.Price, Max = tick.Price, Min = tick.Price, Volume = tick.Quantity });
            }
            return frames;
        }

        /// <summary>
        /// One row of GRAPH_* array columns; GRAPH_TIMEID, GRAPH_OPEN (GRAPH_PRICE) and GRAPH_VOLUME
        /// are refreshed by the price feed's TIME_LAST, LAST and QTY_LAST.
        /// </summary>
        private string SeriesSnapshot(NameValueCollection form)
        {
            List<Instrument> found = Find(form);
            if (found.Count == 0) return "0~\r\n|0\r\n||";
            string type = form["SerieType"];
            List<SeriesFrame> frames = Series(found[0], type, Math.Max(1, int.Parse(form["MinutesFrame"] ?? "1")),
                DateTime.ParseExact(form["StartDate"], "yyyyMMdd", CultureInfo.InvariantCulture),
                DateTime.ParseExact(form["EndDate"], "yyyyMMdd", CultureInfo.InvariantCulture),
                TimeSpan.Parse(form["StartTime"]), TimeSpan.Parse(form["EndTime"]), form["Interpoled"] == "1");
            string timeFormat = type == "Minutes" ? "yyyyMMddHHmm" : type == "TickByTick" ? "yyyyMMddHHmmssfffff" : "yyyyMMdd";
            string[][] columns = new string[7][];
            for (int c = 0; c < columns.Length; c++) columns[c] = new string[frames.Count];
            for (int n = 0; n < frames.Count; n++)
            {
                SeriesFrame f = frames[n];
                columns[0][n] = f.Start.ToString(timeFormat, CultureInfo.InvariantCulture);
                columns[1][n] = Format(f.Open);
                columns[2][n] = Format(f.Close);
                columns[3][n] = Format(f.Max);
                columns[4][n] = Format(f.Min);
                columns[5][n] = f.Volume.ToString();
                columns[6][n] = f.Interpoled ? "1" : "0";
            }
            string open = type == "TickByTick" ? "GRAPH_PRICE" : "GRAPH_OPEN";
            StringBuilder text = new StringBuilder("0~\r\n");
            text.Append("2GRAPH_TIMEID#TXT#0#TIME_LAST#SYSTEM#GRAPH_TIMEID#0\r\n");
            text.Append("2" + open + "#PRC#0#LAST#SYSTEM#" + open + "#0\r\n");
            text.Append("2GRAPH_CLOSE#PRC####GRAPH_CLOSE#0\r\n2GRAPH_MAX#PRC####GRAPH_MAX#0\r\n2GRAPH_MIN#PRC####GRAPH_MIN#0\r\n");
            text.Append("2GRAPH_VOLUME#INT#0#QTY_LAST#SYSTEM#GRAPH_VOLUME#0\r\n2GRAPH_INTERPOLED#TXT####GRAPH_INTERPOLED#0\r\n");
            text.AppendFormat("|1\r\n|11000000#{0}#{1}#{2}", found[0].StockCode, found[0].MarketCode, found[0].PushCode);
            foreach (string[] column in columns) text.Append('#').Append(string.Join("~", column));
            return text.Append("\r\n|").ToString();
        }
    }
}
