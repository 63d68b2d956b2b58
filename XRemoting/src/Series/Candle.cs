/*
 * Holds one open, close, max, min and volume bar, storing its timestamp and volume in fields
 * inherited from Frame. The open price is fixed at construction, while SetValue folds later prices
 * in by widening max or min and moving close, and SetTimestamp can move the bar in time. IsValid
 * checks the timestamp range and the ordering of the four prices, and ToString prints every value
 * through XInfoCulture together with the interpolation flag.
 */
namespace XRemoting.Series
{
	using System;
	using XRemoting.XInfo;

	/// <summary>
    /// Rappresent OCHLV bar information.
	/// </summary>
    public class Candle : Frame
    {
        #region Private members
        /// <summary>
        /// Only open is readonly; close, max and min change through SetValue.
        /// </summary>
        private readonly double open;
        private double close;
        private double max;
        private double min;
        /// <summary>
        /// Set by the creator to mark a bar that was not present in a snapshot.
        /// </summary>
        private bool generatedByInterpolation;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of Candle.
        /// </summary>
        public Candle(DateTime timestampParam, double open, double close, double max, double min, double volume, bool generatedByInterpolation)
        {
            // datetimestamp and volume are assigned here but declared in Frame.
            this.datetimestamp = timestampParam;
            this.open = open;
            this.generatedByInterpolation = generatedByInterpolation;
            this.volume = volume;
            this.min = min;
            this.max = max;
            this.close = close;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets open.
        /// </summary>
        public double Open { get { return this.open; } }
        /// <summary>
        /// Gets close.
        /// </summary>
        public double Close { get { return this.close; } }
        /// <summary>
        /// Gets max.
        /// </summary>
        public double Max { get { return this.max; } }
        /// <summary>
        /// Gets min.
        /// </summary>
        public double Min { get { return this.min; } }
        /// <summary>
        /// Check if the character is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // Example: open 10, close 12, max 13, min 9 is valid; any price of 0, max 11 below
                // close 12, or a timestamp at or after tomorrow's local midnight makes it invalid.
                if (this.datetimestamp > DateTime.MinValue &&
                    this.datetimestamp < DateTime.Now.Date.AddDays(1) &&
                    (this.open > 0 && this.close > 0 && this.max > 0 && this.min > 0) &&
                    (this.max >= this.min && this.max >= this.open && this.max >= this.close) &&
                    (this.min <= this.open && this.min <= this.close))
                    return true;

                return false;
            }
        }
        /// <summary>
        /// Check if gcandle was not present inside a snapshot.
        /// </summary>
        public bool GeneratedByInterpolation { get { return this.generatedByInterpolation; } }
        #endregion

        #region Internal methods
        /// <summary>
        /// Example: with max 13 and min 9, value 14 sets max and close to 14; a later value 8 sets
        /// min and close to 8. Open and volume stay unchanged.
        /// </summary>
        internal void SetValue(double value)
        {
            if (value > this.max)
                this.max = value;
            if (value < this.min)
                this.min = value;

            this.close = value;
        }

        /// <summary>
        /// Replaces the timestamp without any check; IsValid will report a timestamp that is out of
        /// range.
        /// </summary>
        internal void SetTimestamp(DateTime timestampParam)
        {
            this.datetimestamp = timestampParam;
        }
        #endregion

        #region Overrides
        ///<summary>
        /// Gets a string that describes the character.
        ///</summary>
        public override string ToString()
        {
            // Tab-separated fields in fixed order: time, open, close, max, min, volume,
            // interpolation flag.
            const string template = "T={0}\t" +
                                    "O={1}\t" +
                                    "C={2}\t" +
                                    "MAX={3}\t" +
                                    "MIN={4}\t" +
                                    "V={5}\t" +
                                    "I={6}";

            // Dates and numbers are formatted by XInfoCulture, while the flag uses bool.ToString
            // and prints True or False.
            return string.Format(template,
                                 XInfoCulture.GetStringDate(this.datetimestamp),
                                 XInfoCulture.GetStringNumber(this.open),
                                 XInfoCulture.GetStringNumber(this.close),
                                 XInfoCulture.GetStringNumber(this.max),
                                 XInfoCulture.GetStringNumber(this.min),
                                 XInfoCulture.GetStringNumber(this.volume),
                                 this.generatedByInterpolation.ToString()
                );
        }
        #endregion
    }
}
