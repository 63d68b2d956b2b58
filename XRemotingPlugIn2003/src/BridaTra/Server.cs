/*
 * Excel real-time data server that maps worksheet topics to market fields and hands changed values
 * back to Excel. ConnectData turns the four topic strings into a symbol and registers the topic in
 * the static subscription list. Feed messages pass through ManageMessage and PushMessage, which
 * store field values and queue those watched by a cell. Two threads started by Init share the
 * static flags: one keeps calling UpdateNotify so Excel comes back to RefreshData, which drains
 * the queue, and the other runs snapshots and subscription sync when a request flag is set. Init
 * runs once login completes, and ServerTerminate stops both loops by clearing updating.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using Microsoft.Office.Core;
using System;
using System.Runtime.InteropServices;
using BridaTra;
using XTypes;
using XRemotingPlugIn2007.XTypes;
using MonitorData = XRemotingPlugIn2007.XTypes.MonitorData;
using System.Collections;
using XRemotingPlugIn2003;
using System.Windows.Forms;
using System.Threading;
using XRemoting.Flow;
using XRemoting.Data;

namespace BridaTra
{
	#region COMServer Attributes


    // ComVisible lets COM, and so Excel, create and call this class.
    [ComVisible(true)]
	#endregion
    public class Server : Microsoft.Office.Interop.Excel.IRtdServer
    {
        /// <summary>
        /// Static, so the update thread, which has no instance, notifies whichever Excel callback
        /// the latest ServerStart stored.
        /// </summary>
        public static Microsoft.Office.Interop.Excel.IRTDUpdateEvent _callback;
        // 18/04/2011
        // richiamo manuale dei refresh, per evitare la manifestazione del bug banda
        public static Thread threadSnapshot;
        /// <summary>
        /// ServerStart treats a non-null threadUpdate as proof that Init already ran after login.
        /// </summary>
        public static Thread threadUpdate;

        // definizione del delegate da utilizzare per generare gli eventi
        public delegate void CellUpdateNeededHandler();
        // e dell'evento che costruiremo
        public static event CellUpdateNeededHandler CellUpdateNeeded;

        public string lastValidTicket = "";
        /// <summary>
        /// Shared by every instance and by the static message handlers: it holds the subscriptions,
        /// the pending update queue, the per-service tables, the remote tables, the login flag and
        /// the monitor counters.
        /// </summary>
        public static ListaSottoscrizioniCella Sottoscrizioni = new ListaSottoscrizioniCella();


        /// <summary>
        /// 0 means outside a snapshot, 1 means SnapshotStart has been seen, and 2 means a SnapshotUpdate
        /// arrived during the snapshot.
        /// </summary>
        private static int snapshotStep = 0;

        // intervallo tra le notifiche di aggiornamento, in ms
        public static int ThreadInterval;

        /// <summary>
        /// True while both loops of Init should run; ServerTerminate clears it and each loop ends
        /// at its next check, and ServerStart restarts only while it is false.
        /// </summary>
        private static bool updating = false;

        public static long contatoreVitalizio = 0;

        /// <summary>
        /// Request flag for the snapshot thread; several requests before the next poll produce a
        /// single run.
        /// </summary>
        private static bool SnapshotRequired = false;

        /// <summary>
        /// Every Server instance adds its own handlers to static events, until ServerTerminate.
        /// </summary>
        public Server()
        {
            // register the handler CellUpdateNeeded
            CellUpdateNeeded += new CellUpdateNeededHandler(this.CallRefresh);
            // Subscription changes raise SnapshotNeeded, which asks for a snapshot only once login
            // is done.
            Sottoscrizioni.SnapshotNeeded += new ListaSottoscrizioniCella.SnapshotNeededHandler(this.AvviaAggiornamento);
        }

        [ComRegisterFunction()]
        public static void RegisterFunction(Type type)
        {
            // On COM registration creates HKCR\CLSID\{GUID}\Programmable; Close releases the key
            // handle straight away.
            Registry.ClassesRoot.CreateSubKey(GetSubKeyName(type)).Close();
        }

        [ComUnregisterFunction()]
        public static void UnregisterFunction(Type type)
        {
            // Passing false makes a missing key no error, so unregistering twice does not throw.
            Registry.ClassesRoot.DeleteSubKey(GetSubKeyName(type), false);
        }

        private static string GetSubKeyName(Type type)
        {
            // The GUID is upper-cased and wrapped in braces, the form used under CLSID.
            return "CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\Programmable";
        }

        public static void ServerDispose()
        {
            GC.Collect();
        }

        public object ConnectData(int TopicID, ref System.Array Strings, ref bool GetNewValues)
        {
            try
            {
                // Setting GetNewValues to true makes Excel show the returned value at once instead
                // of waiting for RefreshData.
                GetNewValues = true;
                // Example: strings "PRICE", "MI", "ABC", "Last" give "PRICE:MI_ABC.Last"; the text
                // before the last ':' selects the service.
                string symb = Strings.GetValue(0) + ":" + Strings.GetValue(1) + "_" + Strings.GetValue(2) + "." + Strings.GetValue(3);
                ZenvirelServices tipoServizio = StringUtils.GetService(symb);
                if (tipoServizio != XRemotingPlugIn2007.XTypes.ZenvirelServices.NO_SERVICE)
                {
                    // Topic ids are stored plus one and RefreshData subtracts the one again, so
                    // key 0 never comes from an Excel topic.
                    object retVal = Sottoscrizioni.GetValue(TopicID + 1, symb, tipoServizio);
                    Strings = null;
                    // Before login a pending "Wait..." value is shown as "#N/D!" instead.
                    if ( ! Sottoscrizioni.loginDone && (string)retVal == "Wait...")
                    {
                        retVal = "#N/D!";
                    }
                    return retVal;
                }
                else
                {
                    // "#SERV!" marks a symbol whose first part is not a service name.
                    return "#SERV!";
                }
            }
            catch (Exception exc)
            {
                // Any failure is shown in a message box and the cell receives null.
                MessageBox.Show(exc.Message, "Errore in ConnectData: " + exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
        }

        public void DisconnectData(int TopicID)
        {
            // Uses the same plus-one offset as ConnectData, so the matching entry is removed.
            Sottoscrizioni.DeleteValue(TopicID + 1);
        }

        public int Heartbeat()
        {
            // Excel calls this to check the server; returning 1 always reports it as alive.
            return 1;
        }

        public System.Array RefreshData(ref int TopicCount)
        {
            try
            {
                Hashtable availableUpdates = new Hashtable();
                // Copying and clearing under the same lock that PushMessage takes means an update
                // inserted meanwhile lands either in this batch or in the next one, never between
                // the copy and Clear.
                lock (Sottoscrizioni.updatedValues)
                {
                    foreach (int key in Sottoscrizioni.updatedValues.AvailableUpdates.Keys)
                    {
                        availableUpdates.Add(key, Sottoscrizioni.updatedValues.AvailableUpdates[key]);
                    }
                    Sottoscrizioni.updatedValues.Clear();
                }
                TopicCount = availableUpdates.Count;
                int i = 0;
                // Excel expects a 2 x TopicCount array: row 0 holds topic ids, row 1 the values,
                // one column per changed topic.
                object[,] result = new object[2, TopicCount];
                foreach (int topic in availableUpdates.Keys)
                {
                    // Example: keys 5 and 8 give columns (4, value of 5) and (7, value of 8); a
                    // key of 0 leaves its column empty.
                    if (topic != 0)
                    {
                        result[0, i] = topic - 1;
                        result[1, i] = availableUpdates[topic];
                    }
                    i++;
                }
                // Counts the topics handed over and the number of refresh calls.
                Sottoscrizioni.monData.numAggiornamentiEffettuatiValoriMonitorati += TopicCount;
                Sottoscrizioni.monData.numAggiornamentiExcel++;
                return result;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore in RefreshData: " + exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
        }

        /// <summary>
        /// A server started again after ServerTerminate starts again the threads that login started.
        /// </summary>
        public int ServerStart(Microsoft.Office.Interop.Excel.IRTDUpdateEvent CallbackObject)
        {
            // Stored statically so the update loop can reach it.
            _callback = CallbackObject;
            if (threadUpdate != null && !updating)
                Init();
            return 1;
        }

        public void ServerTerminate()
        {
            // Both loops see false at their next check and exit; their threads are not joined
            // here.
            updating = false;
            // Removing a new delegate for the same instance and method works because delegates
            // compare by target and method.
            CellUpdateNeeded -= new CellUpdateNeededHandler(this.CallRefresh);
            Sottoscrizioni.SnapshotNeeded -= new ListaSottoscrizioniCella.SnapshotNeededHandler(this.AvviaAggiornamento);
            ServerDispose();
        }

        public static void Init()
        {
            // updating must be true before the threads start, otherwise both loops would exit at
            // once.
            updating = true;
            threadSnapshot = new Thread(new ThreadStart(ExecuteSnapshot));
            threadSnapshot.Start();

            threadUpdate = new Thread(new ThreadStart(TryUpdating));
            threadUpdate.Start();
        }

        /// <summary>
        /// Empty body: raising CellUpdateNeeded has no effect, and Excel learns of changes only
        /// through the TryUpdating loop.
        /// </summary>
        public void CallRefresh() {}

        public static void TryUpdating()
        {
            // Excel is notified every ThreadInterval ms whether or not values changed, so
            // RefreshData may return zero topics.
            while (updating)
            {
                bool checked_ok = false;
                while (!checked_ok && updating)
                {
                    try
                    {
                        // A failing UpdateNotify is retried every 50 ms until it succeeds or
                        // updating is cleared.
                        _callback.UpdateNotify();
                        checked_ok = true;
                    }
                    catch (Exception)
                    {
                        checked_ok = false;
                        Thread.Sleep(50);
                    }
                }
                Thread.Sleep(ThreadInterval);
            }
        }

        /// <summary>
        /// Polls the flag every 200 ms while updating is set. The flag is cleared before the snapshot
        /// runs, so a request arriving during a run triggers another run.
        /// </summary>
        public static void ExecuteSnapshot()
        {
            while (updating)
            {
                if (SnapshotRequired)
                {
                    SnapshotRequired = false;
                    SnapshotOnTimer();
                }
                else
                {
                    Thread.Sleep(200);
                }
            }
        }

        public static void AvvioAggiornamentoDopoLogin()
        {
            // No loginDone check here, because InitAfterLogin sets loginDone before calling.
            SnapshotRequired = true;
        }

        public void AvviaAggiornamento()
        {
            // Before login no snapshot is requested; the login path requests its own.
            if (Sottoscrizioni.loginDone)
            {
                SnapshotRequired = true;
            }
        }

        public static void ManageMessagePrice(XRemoting.Data.Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabPrice);
        }

        public static void ManageMessageBook(XRemoting.Data.Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabBook);
        }

        public static void ManageMessageExtendedBook(XRemoting.Data.Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabExtendedBook);
        }

        /// <summary>
        /// Inside a snapshot, RefreshUpdate messages are dropped and only SnapshotUpdates are applied.
        /// Outside one (step 0), RefreshUpdate messages are applied too.
        /// </summary>
        public static void ManageMessage(XRemoting.Data.Message message, ServiceTable servTab)
        {
            // snapshotStep is static and shared by the price, book and extended book tables, so a
            // snapshot in progress for any of them holds back refresh updates for all. Example:
            // SnapshotStart (1), SnapshotUpdate (2, applied), RefreshUpdate (dropped), SnapshotEnd
            // (0), RefreshUpdate (applied).
            switch (message.MessageType)
            {
                // START SNAPSHOT
                case MessageTypes.SnapshotStart:
                    snapshotStep = 1;
                    break;
                // END SNAPSHOT
                case MessageTypes.SnapshotEnd:
                    snapshotStep = 0;
                    break;
                // SNAPSHOT UPDATE
                case MessageTypes.SnapshotUpdate:
                    if (snapshotStep == 1)
                    {
                        snapshotStep++;
                    }
                    PushMessage(message, servTab);
                    break;
                // REFRESH UPDATE
                case MessageTypes.RefreshUpdate:
                    if (snapshotStep == 0)
                    {
                        PushMessage(message, servTab);
                    }
                    break;
            }
        }

        /// <summary>
        /// instrKey is "MarketCode_StockCode". Only instruments present in ValuesHT are processed.
        /// Every field is stored, but only fields with a topic id are queued for Excel. numMessaggi
        /// rises by one for each message.
        /// </summary>
        private static void PushMessage(XRemoting.Data.Message message, ServiceTable servTab)
        {
            Hashtable tabVal = null;
            Hashtable tabID = null;
            // Example: MarketCode "MI" and StockCode "ABC" give "MI_ABC"; numMessaggi counts the
            // message even when no table watches it.
            string instrKey = string.Format("{0}_{1}", message.Fields["MarketCode"].Content.ToString(), message.Fields["StockCode"].Content.ToString());            
            Sottoscrizioni.monData.numMessaggi++;
            try
            {
                // se la tabella serv e' sottoscritta
                if (servTab.ValuesHT.ContainsKey(instrKey))
                {
                    // Both tables are keyed by field name: one holds the latest values, the other
                    // the Excel topic id of each watched field.
                    tabVal = (Hashtable)servTab.ValuesHT[instrKey];
                    tabID = (Hashtable)servTab.TopicIDsHT[instrKey];
                    Sottoscrizioni.monData.numAggiornamentiValoriTotali += message.Fields.Count;

                    int topicID;
                    foreach (Field f in message.Fields)
                    {
                        // se il campo e' sottoscritto
                        tabVal[f.Name] = f.Content;
                        object chvTabTopID = tabID[f.Name];
                        if (chvTabTopID != null)
                        {
                            topicID = (int)chvTabTopID;
                            lock (Sottoscrizioni.updatedValues)
                            {   
                                // Insert uses the same lock as RefreshData, so the queue never
                                // changes while it is being copied.
                                Sottoscrizioni.updatedValues.Insert(topicID, f.Content);                                
                            }
                            Sottoscrizioni.monData.numAggiornamentiRicevutiValoriMonitorati++;
                        }
                    }

                    // Raised once per message, after all fields are stored.
                    CellUpdateNeeded();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore in PushMessage: " + exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        public static void SnapshotOnTimer()
        {
            try
            {
                // Snapshots for all three services run first, then subscriptions are synced and
                // each remote subscription count is saved in the monitor counters.
                Sottoscrizioni.remoteTables.subscribedPrice.PerformSnapshots(ManageMessagePrice);
                Sottoscrizioni.remoteTables.subscribedBook.PerformSnapshots(ManageMessageBook);
                Sottoscrizioni.remoteTables.subscribedExtendedBook.PerformSnapshots(ManageMessageExtendedBook);

                Sottoscrizioni.monData.numPriceSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedPrice.SyncSubscription(ManageMessagePrice);
                Sottoscrizioni.monData.numBookSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedBook.SyncSubscription(ManageMessageBook);
                Sottoscrizioni.monData.numExtendedBookSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedExtendedBook.SyncSubscription(ManageMessageExtendedBook);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, "Errore SnapshotOnTimer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
