/*
 * Lists the price kinds a series can follow: Trades, Bid, Ask, MidBidAsk.
 */
namespace XRemoting.Flow
{
    public enum PriceTypeSeries
    {
        Trades,
        Bid,
        Ask,
        MidBidAsk
    }
}
