namespace XRemoting.Data
{
    /// <summary>
    /// Types of prices of a security (depending on the current type of price on TradingScreen)
    /// </summary>
    public enum PriceTypes
    {
        /// <summary>
        /// Last
        /// </summary>
        L,
        /// <summary>
        /// Mid
        /// </summary>
        M,
        /// <summary>
        /// Mid Price (Bid/Ask), can be in the Guarantee
        /// </summary>
        K,
        /// <summary>
        /// Settlement Price
        /// </summary>
        D,
        /// <summary>
        /// Official Price
        /// </summary>
        S,
    }
}
