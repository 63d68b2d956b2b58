/*
 * Holds one set of counters for the monitor display. Init sets the starting state, with each table
 * list holding a single 0. Reset clears only the per-interval counters and stamps the time,
 * leaving subscription counts and observed values untouched; Connect's one-second timer calls it
 * after passing the data on. Copia produces the snapshot stored in the monitor history, and
 * SetSubscriptionCountVal adjusts one service's subscription count.
 */
using System;
using System.Collections.Generic;

namespace XRemotingPlugIn2007.XTypes
{
    public class MonitorData
    {
        /// <summary>
        /// Stamped by Reset and overwritten with the current time by Connect.AggiornaMonitor before
        /// a copy is stored.
        /// </summary>
        public DateTime ora;

        public long numMessaggi;
        public long numPriceSottoscritti;
        public long numBookSottoscritti;
        public long numExtendedBookSottoscritti;
        public long numPriceSottoscrittiRemoti;
        public long numBookSottoscrittiRemoti;
        public long numExtendedBookSottoscrittiRemoti;
        /// <summary>
        /// Created by Init with one 0 each; Copia shares these lists rather than duplicating them,
        /// so a change made through one copy shows in all of them.
        /// </summary>
        public List<int> numTabellePrice;
        public List<int> numTabelleBook;
        public List<int> numTabelleExtendedBook;

        public long numValoriOsservati;
        public long numAggiornamentiValoriTotali;

        public long numAggiornamentiRicevutiValoriMonitorati;
        public long numAggiornamentiRicevutiPersi;
        public long numAggiornamentiEffettuatiValoriMonitorati;
        public long numAggiornamentiExcel;

        /// <summary>
        /// Only copied here; nothing in this class sets it.
        /// </summary>
        public int intervallo;

        /// <summary>
        /// Leaves ora, intervallo, numAggiornamentiRicevutiPersi and the remote counts unchanged.
        /// </summary>
        public void Init()
        {
            this.numAggiornamentiExcel = 0;
            this.numAggiornamentiValoriTotali = 0;
            this.numPriceSottoscritti = 0;
            this.numBookSottoscritti = 0;
            this.numExtendedBookSottoscritti = 0;
            this.numTabellePrice = new List<int>();
            this.numTabelleBook = new List<int>();
            this.numTabelleExtendedBook = new List<int>();
            this.numTabellePrice.Add(0);
            this.numTabelleBook.Add(0);
            this.numTabelleExtendedBook.Add(0);
            this.numValoriOsservati = 0;
            this.numMessaggi = 0;
            this.numAggiornamentiRicevutiValoriMonitorati = 0;
            this.numAggiornamentiEffettuatiValoriMonitorati = 0;        
        }

        public void Reset()
        {
            this.ora = System.DateTime.Now;
            this.numMessaggi = 0;
            this.numAggiornamentiValoriTotali = 0;
            this.numAggiornamentiRicevutiValoriMonitorati = 0;
            this.numAggiornamentiRicevutiPersi = 0;
            this.numAggiornamentiEffettuatiValoriMonitorati = 0;
            this.numAggiornamentiExcel = 0;
        }

        public MonitorData Copia()
        {
            MonitorData md = new MonitorData();
            md.ora = this.ora;
            md.numMessaggi = this.numMessaggi;
            md.numPriceSottoscritti = this.numPriceSottoscritti;
            md.numBookSottoscritti = this.numBookSottoscritti;
            md.numExtendedBookSottoscritti = this.numExtendedBookSottoscritti;
            md.numPriceSottoscrittiRemoti = this.numPriceSottoscrittiRemoti;
            md.numBookSottoscrittiRemoti = this.numBookSottoscrittiRemoti;
            md.numExtendedBookSottoscrittiRemoti = this.numExtendedBookSottoscrittiRemoti;
            // List references are shared, while every other field is copied by value.
            md.numTabellePrice = this.numTabellePrice;
            md.numTabelleBook = this.numTabelleBook;
            md.numTabelleExtendedBook = this.numTabelleExtendedBook;
            md.numValoriOsservati = this.numValoriOsservati;
            md.numAggiornamentiValoriTotali = this.numAggiornamentiValoriTotali;
            md.numAggiornamentiRicevutiValoriMonitorati = this.numAggiornamentiRicevutiValoriMonitorati;
            md.numAggiornamentiRicevutiPersi = this.numAggiornamentiRicevutiPersi;
            md.numAggiornamentiEffettuatiValoriMonitorati = this.numAggiornamentiEffettuatiValoriMonitorati;
            md.numAggiornamentiExcel = this.numAggiornamentiExcel;
            md.intervallo = this.intervallo;
            return md;
        }

        /// <summary>
        /// Adds a signed delta, so +1 and then -1 on PRICE leave the count where it was; service
        /// values other than the three cases change nothing, and the remote counts are never
        /// touched here.
        /// </summary>
        public void SetSubscriptionCountVal(ZenvirelServices serv, int value)
        {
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
