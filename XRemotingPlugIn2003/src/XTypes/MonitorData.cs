/*
 * Holds counters about subscriptions, feed messages and Excel updates, with the time they refer
 * to. Init zeroes the main counters and gives each table list a single zero entry, Reset clears
 * only the per-interval message and update counts, and Copia makes a snapshot for display.
 * SetSubscriptionCountVal changes one service's subscription count by a signed amount.
 */
using System;
using System.Collections.Generic;
using XRemoting;
using XRemoting.Data;

using XRemotingPlugIn2007.XTypes;

namespace XTypes
{
    public class MonitorData
    {
        /// <summary>
        /// Reset sets it to the moment the new interval starts.
        /// </summary>
        public DateTime ora;

        public long numMessaggi;
        public long numPriceSottoscritti;
        public long numBookSottoscritti;
        public long numExtendedBookSottoscritti;

        /// <summary>
        /// Neither Init nor Reset clears the remote counts, so they keep the last values written.
        /// </summary>
        public long numPriceSottoscrittiRemoti;
        public long numBookSottoscrittiRemoti;
        public long numExtendedBookSottoscrittiRemoti;

        public List<Int32> numTabellePrice = new List<Int32>();
        public List<Int32> numTabelleBook = new List<Int32>();
        public List<Int32> numTabelleExtendedBook = new List<Int32>();

        public long numValoriOsservati;

        public long numAggiornamentiValoriTotali;
        public long numAggiornamentiRicevutiValoriMonitorati;
        /// <summary>
        /// Cleared by Reset but left as is by Init.
        /// </summary>
        public long numAggiornamentiRicevutiPersi;
        public long numAggiornamentiEffettuatiValoriMonitorati;

        public long numAggiornamentiExcel;

        // intervallo ultimo ciclo, in ms;
        public int intervallo;

        public void Init()
        {
            numAggiornamentiExcel = 0;
            numAggiornamentiValoriTotali = 0;

            numPriceSottoscritti = 0;
            numBookSottoscritti = 0;
            numExtendedBookSottoscritti = 0;

            // Fresh lists replace the old ones, so copies made earlier keep the lists they already
            // share.
            numTabellePrice = new List<int>();
            numTabelleBook = new List<int>();
            numTabelleExtendedBook = new List<int>();

            numTabellePrice.Add(0);
            numTabelleBook.Add(0);
            numTabelleExtendedBook.Add(0);

            numValoriOsservati = 0;

            numMessaggi = 0;
            numAggiornamentiRicevutiValoriMonitorati = 0;
            numAggiornamentiEffettuatiValoriMonitorati = 0;
        }

        /// <summary>
        /// Subscription totals, remote counts, numValoriOsservati and the table lists carry over
        /// unchanged.
        /// </summary>
        public void Reset()
        {
            ora = DateTime.Now;
            numMessaggi = 0;
            numAggiornamentiValoriTotali = 0;
            numAggiornamentiRicevutiValoriMonitorati = 0;
            numAggiornamentiRicevutiPersi = 0;
            numAggiornamentiEffettuatiValoriMonitorati = 0;
            numAggiornamentiExcel = 0;
        }

        public MonitorData Copia()
        {
            MonitorData dat = new MonitorData();

            dat.ora = this.ora;
            dat.numMessaggi = this.numMessaggi;

            dat.numPriceSottoscritti = this.numPriceSottoscritti;
            dat.numBookSottoscritti = this.numBookSottoscritti;
            dat.numExtendedBookSottoscritti = this.numExtendedBookSottoscritti;

            dat.numPriceSottoscrittiRemoti = this.numPriceSottoscrittiRemoti;
            dat.numBookSottoscrittiRemoti = this.numBookSottoscrittiRemoti;
            dat.numExtendedBookSottoscrittiRemoti = this.numExtendedBookSottoscrittiRemoti;

            // Lists are shared, not copied, so an Add on either object shows in both.
            dat.numTabellePrice = this.numTabellePrice;
            dat.numTabelleBook = this.numTabelleBook;
            dat.numTabelleExtendedBook = this.numTabelleExtendedBook;

            dat.numValoriOsservati = this.numValoriOsservati;

            dat.numAggiornamentiValoriTotali = this.numAggiornamentiValoriTotali;
            dat.numAggiornamentiRicevutiValoriMonitorati = this.numAggiornamentiRicevutiValoriMonitorati;
            dat.numAggiornamentiRicevutiPersi = this.numAggiornamentiRicevutiPersi;
            dat.numAggiornamentiEffettuatiValoriMonitorati = this.numAggiornamentiEffettuatiValoriMonitorati;

            dat.numAggiornamentiExcel = this.numAggiornamentiExcel;

            dat.intervallo = this.intervallo;

            return dat;
        }

        public void SetSubscriptionCountVal(ZenvirelServices serv, int value)
        {
            // value is added, so a negative value lowers the count: 3 with -1 gives 2. Any other
            // service, NO_SERVICE included, changes nothing.
            switch (serv)
            {
                case ZenvirelServices.PRICE:
                    this.numPriceSottoscritti += value;
                    break;
                case ZenvirelServices.BOOK:
                    this.numBookSottoscritti += value;
                    break;
                case ZenvirelServices.EXTENDEDBOOK:
                    this.numExtendedBookSottoscritti += value;
                    break;
            }

        }
    }
}
