/*
 * Holds one row's permissions: a profile level, five on/off switches and a book-level count. The
 * string constructor reads single characters and one two-digit group at positions given by
 * Constants, where "1" means on. ToString writes the profile digit, five 0/1 digits and a
 * two-digit zero-padded book level. Equals compares all seven values.
 */
using System;

namespace XRemoting.Snapshot
{
	internal class Flags
	{
        private const string PULL_PROTOCOL_TRUE_VALUE = "1";

        private InfoProfileLevel profile;
        private bool push;
        private bool alarms;
        private bool graphs;
        private bool timeSales;
        private bool tradeButtons;
        private int bookLevels;

        /// <summary>
        /// Compares field by field. The argument is dereferenced without a null check.
        /// </summary>
        public bool Equals(Flags other)
        {
            return this.push == other.push
            && this.alarms == other.alarms
            && this.graphs == other.graphs
            && this.timeSales == other.timeSales
            && this.tradeButtons == other.tradeButtons
            && this.bookLevels == other.bookLevels
            && this.profile == other.profile;
        }

        public bool IsPushEnabled
        {
            get { return push; }
            set { push = value; }
        }

        public bool IsAlarmEnabled
        {
            get { return alarms; }
            set { alarms = value; }
        }

        public bool IsGraphEnabled
        {
            get { return graphs; }
            set { graphs = value; }
        }

        public bool IsTimeSalesEnabled
        {
            get { return timeSales; }
            set { timeSales = value; }
        }

        public bool IsTradeButtonsEnabled
        {
            get { return tradeButtons; }
            set { tradeButtons = value; }
        }

        public int BookLevels
        {
            get { return bookLevels; }
            set { bookLevels = value; }
        }

        public InfoProfileLevel Profile
        {
            get { return profile; }
            set { profile = value; }
        }

        /// <summary>
        /// Returns a new instance on every call: profile Disabled, zero book levels and every
        /// switch off.
        /// </summary>
        public static Flags Empty
        {
            get
            {
                Flags f = new Flags();
                f.profile = InfoProfileLevel.Disabled;
                f.bookLevels = 0;
                return f;
            }
        }

        public Flags()
        {
        }

        public Flags(string flagsFromSnapShotParam)
        {
            // Not inside the try, so a non-digit here or a string too short for any Substring
            // makes the constructor throw.
            profile = (InfoProfileLevel)int.Parse(flagsFromSnapShotParam.Substring(Constants.POS_FLG_DELAY, 1));
            push = flagsFromSnapShotParam.Substring(Constants.POS_FLG_PULL, 1).Equals(PULL_PROTOCOL_TRUE_VALUE);
            alarms = flagsFromSnapShotParam.Substring(Constants.POS_FLG_ALARMS, 1).Equals(PULL_PROTOCOL_TRUE_VALUE);
            graphs = flagsFromSnapShotParam.Substring(Constants.POS_FLG_GRAPHS, 1).Equals(PULL_PROTOCOL_TRUE_VALUE);
            timeSales = flagsFromSnapShotParam.Substring(Constants.POS_FLG_TIMESALES, 1).Equals(PULL_PROTOCOL_TRUE_VALUE);
            tradeButtons = flagsFromSnapShotParam.Substring(Constants.POS_FLG_TRADE, 1).Equals(PULL_PROTOCOL_TRUE_VALUE);
            string szBookLevels = flagsFromSnapShotParam.Substring(Constants.POS_FLG_LIVELLIBOOK, 2);
            try
            {
                int nBookLevels = int.Parse(szBookLevels);
                // Book levels outside 1 to 99, or text that is not a number, become 0. For
                // example, "00" gives 0 and "12" gives 12.
                if(nBookLevels>0 && nBookLevels<=99)
                {
                    this.bookLevels = nBookLevels;
                }
                else
                {
                    this.bookLevels = 0;
                }
            }
            catch { this.bookLevels = 0; }
        }

        /// <summary>
        /// For example, profile value 2 with only push on and 5 book levels gives "21000005".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}{1}{2}{3}{4}{5}{6}",
                    (int)this.profile,
                    this.push ? PULL_PROTOCOL_TRUE_VALUE : "0",
                    this.alarms ? PULL_PROTOCOL_TRUE_VALUE : "0",
                    this.graphs ? PULL_PROTOCOL_TRUE_VALUE : "0",
                    this.timeSales ? PULL_PROTOCOL_TRUE_VALUE : "0",
                    this.tradeButtons ? PULL_PROTOCOL_TRUE_VALUE : "0",
                    this.bookLevels.ToString().PadLeft(2, '0'));
        }

	}
}
