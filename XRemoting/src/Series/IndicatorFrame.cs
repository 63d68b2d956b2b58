using System;
using System.Text;

namespace XRemoting.Series
{
    /// <summary>
    /// the indicator constitutes by a serie of array of indicator frame
    /// </summary>
    public class IndicatorFrame
    {
        // ranked indicator values
        private double[] values;

        // index in the serie 
        private int frameIndex;

        // is the rank of the indicator frame , i.e. the number values
        // indicator get 
        private readonly int rank;

        #region properties

        public double[] Values
        {
            get { return values; }
            set { 
                // Length must equal the fixed rank. The array is kept by reference, so later
                // changes made by the caller show in this frame.
                if(value.Length != rank )
                    throw new ArgumentException("Value rank is not correct");

                values = value;
            }
        }

        public int SerieFrameIndex
        {
            get { return frameIndex; }
            set { frameIndex = value; }
        }

        public int Rank
        {
            get { return rank; }
        }

        #endregion

        #region constructors

        /// <summary>
        /// Construct an IndicatorsFrame with a rank value
        /// </summary>
        /// <param name="rankParam">the frame rank</param>
        public IndicatorFrame(int rankParam)
        {
            if (rankParam <= 0)
                throw new ArgumentException("Rank should be greater than 1");

            this.rank = rankParam;
            values = new double[this.rank];
        }
        /// <summary>
        /// Construct an IndicatorsFrame with a default rank = 1 value
        /// </summary>
        public IndicatorFrame()
            : this(1)
        {
        }

        /// <summary>
        /// Used only by Empty. Rank -1 marks the empty frame and values stays null, so Values
        /// returns null and GetValue or SetValue throw.
        /// </summary>
        private IndicatorFrame(bool empty)
        {
            this.rank = -1;
        }

        #endregion

        #region methods

        /// <summary>
        /// Return the indicator value for than ranked non-scalar indicator
        /// </summary>
        /// <param name="rankParam"> the frame rank</param>
        /// <returns></returns>
        public double GetValue(int rankParam)
        {
            // Ranks are 1-based: rank 1 reads values[0], and 0 or anything above Rank throws
            // IndexOutOfRangeException.
            return values[rankParam - 1];
        }

        public void SetValue(int rankParam, double valueToSet)
        {
            values[rankParam - 1] = valueToSet;
        }

        /// <summary>
        /// Use by debug to view the frame values
        /// </summary>
        /// <returns>a strig display for debug</returns>
        public override string ToString()
        {
            if (this.IsEmpty) return "<E>";
            if (this.rank == 1) return values[0].ToString();
            StringBuilder s = new StringBuilder ();
            // Values are joined with ";", with none trailing: rank 3 holding 1, 2, 3 prints
            // "1;2;3".
            for (int i = 0 ; i < this.values.Length ; i++)
            {
                s.Append (this.values[i]);
                if (i != this.values.Length - 1)
                    s.Append(";");
            }
            return s.ToString();
        }

        #endregion 

        #region scalar methods and properties

        /// <summary>
        /// Return the first value of the frame 
        /// If rank > 1 throws a new ApplicationException
        /// </summary>
        public double Value
        {
            get
            {
            	// Empty frames read as 0, but the setter still throws for them because their rank
            	// is -1.
            	if (rank == -1) return 0;
                if (rank != 1) throw new ApplicationException ("Multiple ranked indicator. Access with GetValues");
                return this.values[0];
            }
            set
            {
                if (this.rank != 1) throw new ApplicationException("Multiple ranked indicator. Access with GetValues");
                this.values[0] = value;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.rank == -1;
            }
        }

        #endregion

        public static IndicatorFrame Empty
        {
            get
            {
                // Builds a new instance on each call, so test with IsEmpty rather than comparing
                // references.
                return new IndicatorFrame(true);
            }
        }
    }
}
