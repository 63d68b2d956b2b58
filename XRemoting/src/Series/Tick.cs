using System;

namespace XRemoting.Series
{
    /// <summary>
    /// Provides informations of a given trade on a given symbol. 
    /// </summary>
    public class Tick : Frame
    {
        private readonly double value;
        
        /// <summary>
        /// The datetimestamp and volume fields belong to the Frame base class.
        /// </summary>
        internal Tick(DateTime timestampParam, double valueParam, double volumeParam)
        {
            datetimestamp = timestampParam;
            value = valueParam;
            volume = volumeParam;
        }

        /// <summary>
        /// Trade value of the given tick
        /// </summary>
        public double Value
        {
            get { return value; }
        }

        /// <summary>
        /// A tick is valid if value is greater than 0, and the datetimestamp
        /// is between the minvalue of DateTime and the current date
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Upper bound is midnight tomorrow, so any time today passes; a tick for tomorrow,
                // or a value of 0 or below, fails.
                return datetimestamp > DateTime.MinValue
                       && datetimestamp < DateTime.Now.Date.AddDays(1)
                       && value > 0;
            }
        }

        public override string ToString()
        {
            return string.Format("T={0}\tP={1}\tV={2}", XRemoting.XInfo.XInfoCulture.GetStringDate(datetimestamp),
                                 XRemoting.XInfo.XInfoCulture.GetStringNumber(value), XRemoting.XInfo.XInfoCulture.GetStringNumber(volume));
        }
    }
}
