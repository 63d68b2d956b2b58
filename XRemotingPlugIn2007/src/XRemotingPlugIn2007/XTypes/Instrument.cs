/*
 * Instrument adds value equality on market and stock to InstrumentKey, so it can key Hashtables
 * and be found by IndexOf. Code() builds "MARKET_STOCK", the form Code2InstrKey splits.
 */
using XRemoting.Data;

namespace XRemotingPlugIn2007.XTypes
{
    public class Instrument : InstrumentKey
    {
        /// <summary>
        /// Takes market first but passes stock first to the base.
        /// </summary>
        public Instrument(string market, string stock)
			: base(stock, market)
		{
		}

		public string Code()
		{
			return this.MarketCode + "_" + this.StockCode;
		}

		public override bool Equals(object obj)
		{
			Instrument other = obj as Instrument;

			if (other==null) return false;

			return ((other.MarketCode == this.MarketCode) && (other.StockCode == this.StockCode));
		}

		//aggiunto perchè necessario per poter usare un tipo Hashtable
		public override int GetHashCode()
		{
			return (this.MarketCode.GetHashCode() + this.StockCode.GetHashCode());
		}
    }
}
