/*
 * Holds an immutable market code and description pair. Equality and the hash depend only on the
 * market code, so two definitions with the same code but different descriptions compare equal and
 * collide as dictionary keys. The == and != operators both go through Equals, and two null
 * references count as equal.
 */
using System;

namespace XRemoting.Data
{
    public class MarketDefinition : IEquatable<MarketDefinition>
    {
        private readonly string marketCode;
        private readonly string description;

        /// <summary>
        /// The constructor is internal, so instances are created only within this assembly; both
        /// values are stored exactly as given.
        /// </summary>
        internal MarketDefinition(string marketCodeParam, string descriptionParam)
        {
            this.marketCode = marketCodeParam;
            this.description = descriptionParam;
        }

        public string MarketCode
        {
            get { return this.marketCode; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public bool Equals(MarketDefinition other)
        {
            if (ReferenceEquals(null, other)) return false;
            return (other.marketCode.Equals(this.marketCode));
        }

        public static bool operator ==(MarketDefinition m1, MarketDefinition m2)
        {
            if (ReferenceEquals(null, m1)) return ReferenceEquals(null, m2);
            return m1.Equals(m2);
        }

        public static bool operator !=(MarketDefinition m1, MarketDefinition m2)
        {
            return !(m1 == m2);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The type check is exact, so an instance of a derived type never equals a
            // MarketDefinition.
            if (obj.GetType() != typeof(MarketDefinition)) return false;
            return Equals((MarketDefinition)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the code alone to stay consistent with Equals; a null code hashes to zero.
            return marketCode != null ? marketCode.GetHashCode() : 0;
        }
    }
}
