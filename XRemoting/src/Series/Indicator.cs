using System;
using System.Collections.Generic;


// Indicators. each of this module should:
// - pass through a list of available open,close (at least) series
// - return a list with the same number of items
// - each of this item should be a list with at least 1 value
// - indicators on indicator are possible without further codings
// - causal indicators works fine
//  ex: indicators are calculated on data on the fly from client
//  module need to be updated with a new candle coming from head office
//  indicator module are updated too


// Those methods are not virtual by design. Indicators shall not implement such methods.
namespace XRemoting.Series
{
    /// <summary>
    /// The base Indicator class: all chart technical indicators are derived from this class
    /// </summary>
    public abstract class Indicator
    {
        /// <summary>
        /// This stays null until Init runs, and it holds one frame per source frame.
        /// </summary>
        private List<IndicatorFrame> values;

        /// <summary>
        /// The univoque indentifier of this indicator
        /// </summary>
        public abstract string Id { get; }

        /// <summary>
        /// When the indicator calculation is requested (for the first time) by a client
        ///  the method Calculate is invoked. Every indicator should override this method in
        /// order to provide an implementation of the indicator calculation. The result of
        /// the calculation should be put into the Values property: the indicator calculate
        /// means the indicator evaluate the serie and creates all his indicator frames
        /// </summary>
        /// <param name="frames"></param>
        public abstract void Calculate(List<Frame> frames);

        /// <summary>
        /// Calculation of a serie-modification of a value of the serie
        /// </summary>
        /// <param name="frames">the current serie</param>
        /// <param name="updatedFrameIndex"></param>
        public abstract void CalculateForFrameUpdate(List<Frame> frames, int updatedFrameIndex);

        /// <summary>
        /// Calculation of a serie-insert-of-frames in the serie
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="insertedFramesIndexStart"></param>
        /// <param name="insertedFramesIndexEnd"></param>
        public abstract void CalculateForFramesInsert(List<Frame> frames, int insertedFramesIndexStart, int insertedFramesIndexEnd);

        /// <summary>
        /// Calculation of a serie-deletion-of-frames in the serie
        /// </summary>
        /// <param name="frames"></param>
        /// <param name="discardedFrameCount"></param>
        public abstract void CalculateForFramesDelete(List<Frame> frames, int discardedFrameCount);

        /// <summary>
        /// The values of the indicator
        /// </summary>
        public List<IndicatorFrame> Values
        {
            get { return values; }
        }

        /// <summary>
        /// Calculate for this indicator runs first, and the derived indicators are then fed with
        /// the result. A new series is built for each child, so every child gets its own copy.
        /// </summary>
        internal void FiresCalculate(List<Frame> frames)
        {
            Calculate(frames);
            // chained calculation
            for (int i = 0; i < this.derivedIndicators.Count; i++)
            {
                // The derived indicator takes this indicator's values as its input series, which
                // is what allows an indicator to be computed on another indicator.
                this.derivedIndicators[i].FiresCalculate(this.GetSerieByMyOwnValues());
            }
        }
        internal void FiresCalculateForFrameUpdate(List<Frame> frames, int updatedFrameIndex)
        {
            CalculateForFrameUpdate(frames, updatedFrameIndex);
            // chained calculation
            for (int i = 0; i < this.derivedIndicators.Count; i++)
            {
                this.derivedIndicators[i].FiresCalculateForFrameUpdate(this.GetSerieByMyOwnValues(), updatedFrameIndex);
            }
        }
        /// <summary>
        /// Empty slots are added before CalculateForFramesInsert runs, so the override only writes
        /// into slots that already exist. The end index is exclusive: a start of 10 and an end of
        /// 12 add 2 slots.
        /// </summary>
        internal void FiresCalculateForFramesInsert(List<Frame> frames, int insertedFramesIndexStart, int insertedFramesIndexEnd)
        {
            // fill values list
            for (int i = insertedFramesIndexStart; i < insertedFramesIndexEnd; i++ )
            {
                this.Values.Add(IndicatorFrame.Empty);
            }

            CalculateForFramesInsert(frames, insertedFramesIndexStart, insertedFramesIndexEnd);
            // chained calculation
            for (int i = 0; i < this.derivedIndicators.Count; i++)
            {
                this.derivedIndicators[i].FiresCalculateForFramesInsert(this.GetSerieByMyOwnValues(), insertedFramesIndexStart, insertedFramesIndexEnd);
            }
        }
        /// <summary>
        /// Frames are not removed from Values here, so the override must drop discardedFrameCount
        /// entries itself.
        /// </summary>
        internal void FiresCalculateForFramesDelete(List<Frame> frames, int discardedFrameCount)
        {
            CalculateForFramesDelete(frames, discardedFrameCount);
            // chained calculation
            for (int i = 0; i < this.derivedIndicators.Count; i++)
            {
                this.derivedIndicators[i].FiresCalculateForFramesDelete(this.GetSerieByMyOwnValues(), discardedFrameCount);
            }
        }

        /// <summary>
        /// This resets the values to len empty frames, both here and recursively in all derived
        /// indicators, so the lengths stay aligned.
        /// </summary>
        public void Init(int len)
        {
            this.values = new List<IndicatorFrame>();
            for (int i = 0; i < len; i++)
            {
                this.values.Add(IndicatorFrame.Empty);
            }

            // init derived
            for (int i= 0 ; i < this.derivedIndicators.Count; i++)
            {
                this.derivedIndicators[i].Init(len);
            }
        }

        /// <summary>
        /// Derived indicator are indicator which are created basing on value produced by self indicator
        /// For instance: BollingerBand indicator could need a MovingAverage indicator, so an object of the type MovingAverage is 
        /// added as derived indicator of the current object (the BollingerBand indicator)
        /// </summary>
        /// <param name="indicator"></param>
        public void AddDerivedIndicators(Indicator indicator)
        {
            // The child is registered even when there are no values yet; it is calculated later by
            // the Fires chain.
            this.derivedIndicators.Add(indicator);
            if ( this.Values != null && this.Values.Count > 0 )
            {
                // A child that already has values keeps them, even when their length differs from
                // Count.
                if ( indicator.values == null )
                {
                    indicator.Init(this.Values.Count);
                }
                // Calculate is called directly instead of FiresCalculate, so any indicators
                // derived from the child are not recalculated here.
                indicator.Calculate(this.GetSerieByMyOwnValues());
            }
        }

        private readonly List<Indicator> derivedIndicators = new List<Indicator>();

        /// <summary>
        /// This wraps each first value in a candle whose open, high, low and close are all equal, with a
        /// MinValue time, so an indicator can read another indicator's output as price data.
        /// </summary>
        private List<Frame> GetSerieByMyOwnValues()
        {
            List<Frame> frames = new List<Frame>();
            for (int i = 0; i < this.Values.Count; i++)
            {
                double value = GetFirstValue(this.Values[i]);
                frames.Add(new Candle(DateTime.MinValue, value,
                    value,value,value
                    , value, true) );
            }
            return frames;
        }

        private List<Frame> GetSerieByMyOwnValues(int startIndex, int len)
        {
            List<Frame> frames = new List<Frame>();
            for (int i = startIndex; i < startIndex+len; i++)
            {
                double value = GetFirstValue(this.Values[i]);
                frames.Add(new Candle(DateTime.MinValue, value,
                    value, value, value
                    , value, true));
            }
            return frames;
        }

        /// <summary>
        /// The first value of a frame, also of one that holds several; an empty frame gives 0.
        /// </summary>
        private static double GetFirstValue(IndicatorFrame frame)
        {
            return frame.IsEmpty ? 0 : frame.GetValue(1);
        }
    }
}
