/*
 * Holds a quote's prices, quantities and volume, and renders the quote as a pipe-separated line.
 */
using System.Net.Sockets;

namespace BeltaVik
{
	public class Prezzo
    {
        public double bid;
        public double ask;
        public double last;

        public uint bidQty;
        public uint askQty;
        public uint lastQty;

        public uint volume;

        public Prezzo()
        {
            last = ask = bid = 0;
            volume = lastQty = askQty = bidQty = 0;
        }

        /// <summary>
        /// Doubles are formatted with the current culture, e.g. bid 1.5, ask 1.6, last 1.55 and
        /// quantities 10, 20, 5 give "1.5|1.6|1.55|10|20|5|0".
        /// </summary>
        public string risultato()
        {
            string messaggio = bid.ToString() + "|";
            messaggio += ask.ToString() + "|";
            messaggio += last.ToString() + "|";
            messaggio += bidQty.ToString() + "|";
            messaggio += askQty.ToString() + "|";
            messaggio += lastQty.ToString() + "|";
            messaggio += "0";
            return messaggio;
        }
    }
}
