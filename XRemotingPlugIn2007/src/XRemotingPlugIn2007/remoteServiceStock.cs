/*
 * Splits the instruments of one subscription type into numbered tables of up to 1000 entries, each
 * mapped to one remote refresh subscription. Add and Remove keep subscriptionList,
 * subscriptionShadow, instrInTable and tableCount in step and report every count change through
 * TableNumberChanged. Add also queues the instrument for a snapshot. PerformSnapshots drains that
 * queue in batches of at most 1000, and SyncSubscription drops and recreates every table's
 * subscription from the current lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using XRemoting.Flow;
using XRemoting.Data;
using XRemotingPlugIn2007.XTypes;
using System.Collections;

namespace XRemotingPlugIn2007
{
    public class remoteServiceStock
    {
        public delegate void TableNumberChangedHandler(List<int> num, SubscriptionType st);
        public event TableNumberChangedHandler TableNumberChanged;

        /// <summary>
        /// These are parallel lists indexed by table number: the keys as given, Instrument copies
        /// used to find positions by value, and each table's live Subscription or null.
        /// </summary>
        public List<List<InstrumentKey>> subscriptionList = new List<List<InstrumentKey>>();
        public List<List<Instrument>> subscriptionShadow = new List<List<Instrument>>();
        public List<Subscription> subscriptionTable = new List<Subscription>();

        public Subscription snapshotSubscription;

        public Queue<InstrumentKey> pendingSubscriptions = new Queue<InstrumentKey>();

        /// <summary>
        /// Instrument keys compare by market and stock, so an equal instrument built anywhere finds
        /// its table number.
        /// </summary>
        public Hashtable instrInTable = new Hashtable(); //tabella d'hash degli strumenti da sottoscrivere
                                                         //Key=Instrument, Value=TableNumber (intero da 0 in poi)

        public List<int> tableCount = new List<int>(); //lista di quanti strumenti ci sono per ogni tabella da sottoscrivere

        /// <summary>
        /// Table that Add fills next; it moves when that table reaches 1000 or when Remove frees
        /// room in an earlier table.
        /// </summary>
        public int freeIndex = 0; //contiene l'indice dell'ultima sottoscrizione con spazio disponibile

        public SubscriptionType subType;

        public remoteServiceStock(SubscriptionType st)
        {
            subType = st;

            subscriptionList.Add(new List<InstrumentKey>());
            subscriptionShadow.Add(new List<Instrument>());
            subscriptionTable.Add(null);
            tableCount.Add(0);
        }

        /// <summary>
        /// Returns the first table holding fewer than 1000 entries, or -1; for example, counts
        /// [1000, 999] give 1.
        /// </summary>
        public int GetFreeIndex()
        {
            int i = -1;
            for (int s = 0; s < subscriptionList.Count; s++)
            {
                if (subscriptionList[s].Count < 1000)
                {
                    i = s;
                    break;
                }
            }
            return i;
        }

        public bool Add(InstrumentKey instr)
        {
            Instrument tempInstr = new Instrument(instr.MarketCode, instr.StockCode);

            // A duplicate returns false with no queueing or event.
            if (!instrInTable.Contains(tempInstr))
            {
                subscriptionList[freeIndex].Add(instr);
                subscriptionShadow[freeIndex].Add(tempInstr);

                pendingSubscriptions.Enqueue(instr);

                instrInTable.Add(tempInstr, freeIndex);
                
                tableCount[freeIndex] += 1;
                TableNumberChanged(tableCount, subType);

                // Example: when table 0 reaches 1000 and no other table is below 1000, table 1 is
                // appended at count 0, the event is raised again and freeIndex becomes 1.
                if (tableCount[freeIndex] >= 1000)
                {
                    int k = GetFreeIndex();
                    if (k == -1)//se non trovo un indice libero, creo una nuova sottoscrizione
                    {
                        subscriptionList.Add(new List<InstrumentKey>());
                        subscriptionShadow.Add(new List<Instrument>());
                        subscriptionTable.Add(null);
                        tableCount.Add(0);
                        
                        TableNumberChanged(tableCount, subType);
                        freeIndex = subscriptionList.Count - 1;
                    }
                    else
                    {
                        freeIndex = k;
                    }
                }
                return true;
            }
            else
                return false;
        }

        public bool Remove(InstrumentKey instr)
        {
            Instrument tempInstr = new Instrument(instr.MarketCode, instr.StockCode);

            if (instrInTable.Contains(tempInstr))
            {
                int subNumber = (int)instrInTable[tempInstr];

                // The shadow list holds Instrument copies at the same positions as the keys, so
                // IndexOf by value locates the entry to drop from both lists.
                int posElem = subscriptionShadow[subNumber].IndexOf(tempInstr);

                subscriptionList[subNumber].RemoveAt(posElem);

                subscriptionShadow[subNumber].RemoveAt(posElem);
                instrInTable.Remove(tempInstr);

                tableCount[subNumber] -= 1;
                TableNumberChanged(tableCount, subType);

                // Pulls freeIndex back to an earlier table with space: with freeIndex 2, a removal
                // from table 0 makes the next Add use table 0.
                if (subNumber < freeIndex)
                    freeIndex = subNumber;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Sends one batch per call: with 2500 queued, 1000 go into a new snapshot subscription and
        /// 1500 wait for later calls; snapshotSubscription keeps only the latest.
        /// </summary>
        public void PerformSnapshots(AutoDispatchQueue.MessageDequeuedDelegate del)
        {
            if (pendingSubscriptions.Count > 0)
            {
                int num2Perform = 1000;

                List<InstrumentKey> snapshotSet = new List<InstrumentKey>();

                if (pendingSubscriptions.Count < 1000)
                    num2Perform = pendingSubscriptions.Count;

                for (int i = 0; i < num2Perform; i++)
                    snapshotSet.Add(pendingSubscriptions.Dequeue());

                snapshotSubscription = XRemoting.Session.SubscribeInfo(subType, SubscribeUpdateModes.Snapshot, XRemoting.Session.CreateAutoDispatchQueue(del), snapshotSet);
            }
        }

        /// <summary>
        /// Each table's old subscription is unsubscribed and its queue disposed, a non-empty table
        /// is resubscribed in Refresh mode, and the instruments of the resulting subscriptions are
        /// summed. An exception stops the loop after a message, and the sum so far is returned.
        /// </summary>
        public int SyncSubscription(AutoDispatchQueue.MessageDequeuedDelegate del)
        {
            int quotesOnDaemon = 0;

            try
            {
                for (int i = 0; i < subscriptionList.Count; i++ )
                {
                    if (subscriptionTable[i] != null)
                    {
                        XRemoting.Session.UnsubscribeInfo(subscriptionTable[i]);
                        subscriptionTable[i].Queue.Dispose();
                        subscriptionTable[i] = null;
                    }
                    
                    if (subscriptionList[i].Count != 0)
                    {
                        subscriptionTable[i] = XRemoting.Session.SubscribeInfo(subType, SubscribeUpdateModes.Refresh, XRemoting.Session.CreateAutoDispatchQueue(del), subscriptionList[i]);
                    }
                    
                    if (subscriptionTable[i] != null)
                    {
                        quotesOnDaemon += subscriptionTable[i].Instruments.Count;
                    }
                }
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, "Errore in SyncSubscription: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            return quotesOnDaemon;
        }

    }
}
