/*
 * Keeps the bookkeeping between topic IDs and instrument subscriptions across three service tables
 * (price, book, extended book) that share one MonitorData. GetValue parses a full code, looks the
 * element up in the matching ServiceTable, records the topic ID and bumps a per-instrument element
 * counter. An instrument new to the table is passed to Insert, which registers it in localTables
 * and remoteTables. DeleteValue undoes one topic and, when the counter drops to zero, calls Remove
 * and drops the instrument's rows. Insert and Remove raise SnapshotNeeded once loginDone is true.
 */
using System;
using System.Windows.Forms;
using System.Collections;

using XRemoting.Data;
using XRemotingPlugIn2007.XTypes;
using XRemoting.Flow;
using System.Collections.Generic;


namespace XRemotingPlugIn2007
{
    public class ListaSottoscrizioniCella
    {
        /// <summary>
        /// Until true, Insert and Remove only change the tables and never raise SnapshotNeeded.
        /// </summary>
        public bool loginDone = false;

        public delegate void SnapshotNeededHandler();
        public event SnapshotNeededHandler SnapshotNeeded;

        //tabelle in locale
        public localStockTables localTables = new localStockTables();

        //tabelle in remoto
        public remoteStock remoteTables = new remoteStock();

        //lista di corrispondenze tra Topic e specifici elementi Service-Instr-ElemName
        public Hashtable TopicIDList = new Hashtable();

        //tabelle degli strumenti e dei valori relativi
        public ServiceTable tabPrice;
        public ServiceTable tabBook;
        public ServiceTable tabExtendedBook;

        //struttura dati da monitorare
        public MonitorData monData = new MonitorData();

        public UpdatesPool updatedValues;

        /// <summary>
        /// All three tables receive the same monData, and remoteTables reports table counts back
        /// through ModifyTablesNumber. monData.Init runs after the tables are built.
        /// </summary>
        public ListaSottoscrizioniCella()
        {
            tabPrice = new ServiceTable(ZenvirelServices.PRICE, ref monData);
            tabBook = new ServiceTable(ZenvirelServices.BOOK, ref monData);
            tabExtendedBook = new ServiceTable(ZenvirelServices.EXTENDEDBOOK, ref monData);
            
            remoteTables.TablesNumberChanged += new remoteStock.TablesNumberChangedHandler(ModifyTablesNumber);

            updatedValues = new UpdatesPool();

            monData.Init();
        }

        /// <summary>
        /// Stores the list object it receives as the count for that type; any other type is
        /// ignored.
        /// </summary>
        public void ModifyTablesNumber(List<int> number, SubscriptionType subType)
        {
            switch (subType)
            {
                case SubscriptionType.Price:
                    monData.numTabellePrice = number;
                    break;
                case SubscriptionType.Book:
                    monData.numTabelleBook = number;
                    break;
                case SubscriptionType.ExtendedBook:
                    monData.numTabelleExtendedBook = number;
                    break;
                default:
                    break;
            }
        }

        public object GetValue(int index, string fullCode, ZenvirelServices serv)
        {
            try
            {
                ServiceTable serviceTable = GetServiceTable(serv);

                // Example: "A:M_S.E" gives instrElemCode "M_S.E" and instrCode "M_S"; the split
                // uses the last ':' and then the last '.'.
                string instrElemCode = fullCode.Substring(fullCode.LastIndexOf(":") + 1);

                string instrCode = instrElemCode.Substring(0, instrElemCode.LastIndexOf("."));

                object returnValue = serviceTable.GetElementValue(instrElemCode);

                //gestione errori
                if (returnValue == "@@@@@@@")
                {
                    // The element name is not defined for this service, so nothing is recorded or
                    // counted for the topic.
                    return "#ELEM!";
                }
                else
                {
                    monData.numValoriOsservati++;

                    // Hashtable.Add throws if this index is already recorded; the catch below then
                    // shows a message and returns null.
                    TopicIDList.Add(index, fullCode);

                    //imposto nella matrice del servizio specifico il Topic ID dell'elemento dello strumento
                    serviceTable.SetElementTopicID(instrCode, StringUtils.GetElement(fullCode), index);

                    //incremento il contatore di elementi sottoscritti per quel particolare strumento del servizio
                    serviceTable.ElemCountHT.Increment(instrCode);

                    // The table had no row for this instrument, so GetElementValue has just
                    // created one filled with "Wait..."; Insert now subscribes the instrument.
                    if (returnValue == "#######")
                    {
                        InstrumentKey strum = Code2InstrKey(instrCode);
                        Insert(strum, serv);
                        return "Wait...";
                    }
                    else
                    {
                        return returnValue;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a null service table for an unknown service, is shown to
                // the user and null is returned to the caller.
                MessageBox.Show(e.Message, "Errore in GetValue: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

        }

        /// <summary>
        /// Elimina il valore di un determinato topic e, se non ci sono altri elementi sottoscritti, 
        /// elimina anche lo strumento di quell'indice
        /// </summary>
        /// <param name="index">topic ID</param>
        public void DeleteValue(int index)
        {
            // index must be one recorded by GetValue; the topic is parsed the same way, with elem
            // taken after the last '.'.
            string topic = (string)TopicIDList[index];

            ZenvirelServices serv = StringUtils.GetService(topic);

            ServiceTable serviceTab = GetServiceTable(serv);

            string instrElemCode = topic.Substring(topic.LastIndexOf(":") + 1);

            string elem = topic.Substring(topic.LastIndexOf(".") + 1);

            string instrCode = instrElemCode.Substring(0, instrElemCode.LastIndexOf("."));

            InstrumentKey strum = Code2InstrKey(instrCode);

            TopicIDList.Remove(index);

            monData.numValoriOsservati--;

            //se non ci sono più elementi sottoscritti rimuovo lo strumento dalla tabella
            if (serviceTab.ElemCountHT.Decrement(instrCode) == 0)
            {
                // The last element of this instrument has been released, so it leaves the local
                // and remote subscriptions and its value and topic rows are dropped. Otherwise
                // only this element's topic ID is reset to 0, the value its rows start with.
                Remove(strum, serv);

                GetServiceTable(serv).RemoveInstrument(instrCode);
            }
            else
                GetServiceTable(serv).SetElementTopicID(instrCode, elem, 0);
        }



        /// <summary>
        /// localTables.Add decides: only a newly added instrument reaches the remote subscription
        /// list and raises the service's subscription count by one, so repeated calls count once.
        /// SnapshotNeeded still fires on every call after login.
        /// </summary>
        public void Insert(InstrumentKey strum, ZenvirelServices serv)
        {
            Instrument tempInstr = new Instrument(strum.MarketCode, strum.StockCode);
            try
            {
                if (localTables.Add(serv, tempInstr))
                {
                    remoteTables.GetSubscriptionList(serv).Add(strum);
                    monData.SetSubscriptionCountVal(serv, +1);
                }

                if(loginDone)
                {
                    try
                    {
                        SnapshotNeeded();
                    }
                    catch (Exception exc)
                    {
                        System.Windows.Forms.MessageBox.Show(exc.Message, "Errore in Insert SNAPSHOT: " + exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        // A snapshot failure is shown here, then rethrown and shown again by the
                        // outer handler; it is not passed on to the caller.
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Errore in Insert: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Mirror of Insert: the remote list and the count change only when localTables.Remove
        /// reports that the instrument was present.
        /// </summary>
        public void Remove(InstrumentKey strum, ZenvirelServices serv)
        {
            try
            {
                Instrument tempInstr = new Instrument(strum.MarketCode, strum.StockCode);

                if (localTables.Remove(serv, tempInstr))
                {
                    remoteTables.GetSubscriptionList(serv).Remove(strum);
                    monData.SetSubscriptionCountVal(serv, -1);
                }

                if(loginDone)
                    SnapshotNeeded();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Errore in Remove: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Splits at the first '_', so "M_S_X" gives market "M" and stock "S_X". Without '_'
        /// Substring fails, a message is shown and null is returned. InstrumentKey takes stock
        /// before market.
        /// </summary>
        private InstrumentKey Code2InstrKey(string instrCode)
        {
            try
            {
                int delimiter = instrCode.IndexOf("_");
                string market = instrCode.Substring(0, delimiter);
                string stock = instrCode.Substring(delimiter + 1);
                return new InstrumentKey(stock, market);
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message, "Errore in Code2InstrKey: " + e.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
        }

        public ServiceTable GetServiceTable(ZenvirelServices serv)
        {
            switch (serv)
            {
                case ZenvirelServices.PRICE:
                    return tabPrice;
                case ZenvirelServices.BOOK:
                    return tabBook;
                case ZenvirelServices.EXTENDEDBOOK:
                    return tabExtendedBook;
                default:
                    // Any other service yields null.
                    return null;
            }
        }

    }
}
