using System;

namespace XRemoting.Series
{
    // abstract class for all series
    public abstract class Frame
    {
        /// <summary>
        /// Define data aquisition time useful for gl results
        /// </summary>
        protected DateTime datetimestamp;
        /// <summary>
        /// define the volume obtained by incrment of various volume
        /// synthetical within a frame
        /// </summary>
        protected double volume;

        public abstract bool IsValid { get; }

        /// <summary>
        /// Get the volume contained in the frame
        /// </summary>
        public double Volume
        {
            get { return this.volume; }
        }

        public DateTime Datetimestamp
        {
            get { return this.datetimestamp; }
        }

        /// <summary>
        /// Adds to the running total rather than replacing it: calls with 2.5 then 1.5 raise Volume
        /// by 4.
        /// </summary>
        internal void AddVolume(double volumeParam)
        {
            this.volume += volumeParam;
        }

        public abstract override string ToString();
    }
}
