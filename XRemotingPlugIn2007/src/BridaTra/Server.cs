/*
 * Serves Excel real-time data: each cell's four strings become a request key that Sottoscrizioni
 * resolves to a value, with Excel's topic ID stored plus one. Market messages reach ManageMessage,
 * and PushMessage copies their fields into the per-stock tables and, for fields a cell watches,
 * into the shared updatedValues pool under a Monitor lock. A thread started by Init calls
 * UpdateNotify every ThreadInterval ms, and Excel answers with RefreshData, which drains that pool
 * under the same lock into a two-row array. A second thread runs SnapshotOnTimer whenever
 * SnapshotRequired is set after login or by a SnapshotNeeded event.
 */
namespace BridaTra{
    using System;
    using System.Collections;   
    using Microsoft.Win32;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    using Excel = Microsoft.Office.Interop.Excel;
    using Message = XRemoting.Data.Message;


    using XRemoting.Data;
    using XRemotingPlugIn2007.XTypes;
    using XRemoting.Flow;

	using XRemotingPlugIn2007;


    [ComVisibleAttribute(true)]
    public class Server : Microsoft.Office.Interop.Excel.IRtdServer
    {
        private static int snapshotStep = 0;
        public static int ThreadInterval;


        public string lastValidTicket = "";

        /// <summary>
        /// Static, so every Server instance and both worker threads share one subscription list and
        /// one update pool.
        /// </summary>
        public static ListaSottoscrizioniCella Sottoscrizioni = new ListaSottoscrizioniCella();
        public static Excel.IRTDUpdateEvent _callback;
        public static System.Threading.Thread threadSnapshot;
        public static System.Threading.Thread threadUpdate;
        private static bool updating = false;
        public static long contatoreVitalizio = 0;
        /// <summary>
        /// Set by the login and SnapshotNeeded paths, and polled and cleared by ExecuteSnapshot.
        /// </summary>
        private static bool SnapshotRequired = false;
        public delegate void CellUpdateNeededHandler();
        public static event CellUpdateNeededHandler CellUpdateNeeded;

        /// <summary>
        /// At COM registration this creates the CLSID\{GUID}\Programmable key. UnregisterFunction
        /// deletes it and, with false, does not throw when the key is absent.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            Registry.ClassesRoot.CreateSubKey(GetSubKeyName(type)).Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            Registry.ClassesRoot.DeleteSubKey(GetSubKeyName(type), false);
        }

        private static string GetSubKeyName(Type type)
        {
            // The GUID is upper-cased and wrapped in braces to match the registry form of a class
            // ID.
            return "CLSID\\{" + type.GUID.ToString().ToUpper() + "}\\Programmable";
        }

        /// <summary>
        /// Each instance adds its handlers to the static events, and ServerTerminate removes them
        /// with equal delegates.
        /// </summary>
        public Server()
        {
            CellUpdateNeeded += new CellUpdateNeededHandler(CallRefresh);

            Sottoscrizioni.SnapshotNeeded += new ListaSottoscrizioniCella.SnapshotNeededHandler(AvviaAggiornamento);
        }

        public static void ServerDispose()
        {
            GC.Collect();
        }

        public object ConnectData(int TopicID, ref System.Array Strings, ref bool GetNewValues)
        {
            string richiesta;
            object retValue;
            ZenvirelServices serv;

            try
            {
                GetNewValues = true;

                //Strings(0) = Market Code, Strings(1) = Stock Code, Strings(2) = News Type , Strings(3) = Row Number 
                richiesta = Strings.GetValue(0) + ":" + Strings.GetValue(1) + "_" + Strings.GetValue(2) + "." + Strings.GetValue(3);
                // The key joins the four strings as A:B_C.D, so Strings of A, B, C and D give
                // "A:B_C.D". Keys that GetService maps to NO_SERVICE get "#SERV!".
                serv = StringUtils.GetService(richiesta);
                if (serv != ZenvirelServices.NO_SERVICE)
                {
                    // The topic ID is stored plus one, and DisconnectData and RefreshData apply
                    // the same offset, so Excel topic 4 is kept as 5.
                    retValue = Sottoscrizioni.GetValue(TopicID + 1, richiesta, serv);
                    Strings = null;
                    // Before login, the placeholder "Wait..." is shown as "#N/D!" instead.
                    if (!Sottoscrizioni.loginDone)
                    {
                        if (((string)retValue) == "Wait...")
                        {
                            retValue = "#N/D!";
                        }
                    }
                    //Return value must be a variant !

                    return retValue;
                }
                else
                {
                    return "#SERV!"; //si sta chiedendo un servizio non supportato dalla piattaforma Hope
                }
            }
            catch (Exception genEx)
            {
                // Any failure pops a message box and hands Excel null for the cell.
                MessageBox.Show(genEx.Message, "Errore in ConnectData: " + genEx.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }
        }//EndConnectData

        public void DisconnectData(int TopicID)
        {
            // Uses the same plus-one key that ConnectData stored.
            Sottoscrizioni.DeleteValue(TopicID + 1);
        }//EndDisconnectData


        public int Heartbeat()
        {
            // Returning 1 tells Excel the server is still alive.
            return 1;
        }//EndHeartbeat

        /*
         * Note: with late binding we must pass an array of correct type to be returned
		 * in this case is a variant array, with functions below is a array with ready data
		 * to be sent to excel
		 */
        public System.Array RefreshData(ref int TopicCount)
        {
            System.Collections.Hashtable valoriAggiornati;
            int numPos;
            Object[,] aggiornamento;
            int i, j;
            bool lockTaken = false;
            Array retValue;
            UpdatesPool updatedValues = null;

            try
            {
                valoriAggiornati = new System.Collections.Hashtable();
                lockTaken = false;
                try
                {
                    // The pool is locked while its entries are copied out and cleared, so a
                    // PushMessage insert lands either in this refresh or the next one, not between
                    // copy and clear. The pool is captured in updatedValues so that Exit releases
                    // the object Enter locked.
                    System.Threading.Monitor.Enter((updatedValues = Sottoscrizioni.updatedValues), ref lockTaken);
                    foreach (int key in Sottoscrizioni.updatedValues.AvailableUpdates.Keys)
                    {
                        valoriAggiornati.Add(key, Sottoscrizioni.updatedValues.AvailableUpdates[key]);
                    }
                    Sottoscrizioni.updatedValues.Clear();
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(updatedValues);
                }

                // TopicCount tells Excel how many columns the returned array has. It is zero when
                // nothing changed since the last call.
                TopicCount = valoriAggiornati.Count;

                numPos = 0;

                // Row 0 holds Excel's topic ID and row 1 the new value, one column per changed
                // topic.
                aggiornamento = new Object[2, TopicCount];//2 is needed for the indices of GetValue


                foreach (int topicID in valoriAggiornati.Keys)
                {
                    // A key of 0 is skipped, but numPos still advances, so its column stays empty
                    // and the columns keep matching TopicCount.
                    if (topicID != 0)
                    {
                        // Undoes the plus-one offset from ConnectData: stored key 5 goes back to
                        // Excel as topic 4.
                        aggiornamento[0, numPos] = topicID - 1;
                        aggiornamento[1, numPos] = valoriAggiornati[topicID];
                    }
                    numPos++;
                }

                Sottoscrizioni.monData.numAggiornamentiEffettuatiValoriMonitorati += TopicCount;
                Sottoscrizioni.monData.numAggiornamentiExcel++;

                // Empty slots become -1, so a skipped key 0 column reads (-1, -1) and a null value
                // is sent as -1.
                for (i = 0; i < 2; i++)
                {
                    for (j = 0; j < TopicCount; j++)
                    {
                        if (aggiornamento[i, j] == null) aggiornamento[i, j] = -1;
                    }
                }

                retValue = aggiornamento;
            }
            catch (Exception genEx)
            {
                MessageBox.Show(genEx.Message, "Errore in RefreshData: " + genEx.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                retValue = null;
            }
            return retValue;
        }//EndRefreshData

        public int ServerStart(Excel.IRTDUpdateEvent CallbackObject)
        {
            // TryUpdating calls UpdateNotify on this callback.
            _callback = CallbackObject;
            // A server started again after ServerTerminate starts again the threads that login
            // started.
            if (threadUpdate != null && !updating)
                Init();
            return 1;
        }//EndServerStart

        public void ServerTerminate()
        {
            // Clearing updating ends both worker loops after their current sleep or retry.
            updating = false;
            // Removing a new delegate works because delegates with the same target and method
            // compare equal.
            CellUpdateNeeded -= new CellUpdateNeededHandler(CallRefresh);
            Sottoscrizioni.SnapshotNeeded -= new ListaSottoscrizioniCella.SnapshotNeededHandler(AvviaAggiornamento);
            ServerDispose();
        }//EndServerTerminate

        public static void Init()
        {
            // Both threads run while updating stays true, until ServerTerminate.
            updating = true;
            // Each call starts fresh threads, and both read the static updating flag set above.
            threadSnapshot = new System.Threading.Thread(new System.Threading.ThreadStart(ExecuteSnapshot));
            threadSnapshot.Start();
            threadUpdate = new System.Threading.Thread(new System.Threading.ThreadStart(TryUpdating));
            threadUpdate.Start();
        }

        /// <summary>
        /// Empty handler. Subscribing it in the constructor keeps CellUpdateNeeded non-null when
        /// PushMessage raises it.
        /// </summary>
        public void CallRefresh()
        {
        }

        public static void TryUpdating()
        {
            bool OKsend;

            while (updating)
            {
                OKsend = false;
                // A failing UpdateNotify is retried every 50 ms until it succeeds or the server
                // terminates, so a notification is delayed rather than skipped.
                while (!OKsend && updating)
                {
                    try
                    {
                        _callback.UpdateNotify();
                        OKsend = true;
                    }
                    catch
                    {
                        OKsend = false;
                        System.Threading.Thread.Sleep(50);
                    }
                }
                // ThreadInterval is read on every pass, so Excel is told to refresh at that pace
                // whether or not the pool has entries.
                System.Threading.Thread.Sleep(ThreadInterval);
            }
        }
        public static void ExecuteSnapshot()
        {
            while (updating)
            {
                if (SnapshotRequired)
                {
                    // The flag is cleared before the snapshot, so a request set while
                    // SnapshotOnTimer runs triggers one more pass instead of being lost. Otherwise
                    // the thread polls every 200 ms.
                    SnapshotRequired = false;
                    SnapshotOnTimer();
                }
                else
                {
                    System.Threading.Thread.Sleep(200);
                }
            }
        }

        public static void AvvioAggiornamentoDopoLogin()
        {
            // Sets the flag without checking loginDone, unlike AvviaAggiornamento.
            SnapshotRequired = true;
        }

        public void AvviaAggiornamento()
        {
            // SnapshotNeeded events raised before login are ignored.
            if (Sottoscrizioni.loginDone)
            {
                SnapshotRequired = true;
            }
        }

        /// <summary>
        /// These wrappers bind one service table each so they can be passed as callbacks to
        /// PerformSnapshots and SyncSubscription.
        /// </summary>
        public static void ManageMessagePrice(Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabPrice);
        }

        public static void ManageMessageBook(Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabBook);
        }

        public static void ManageMessageExtendedBook(Message message)
        {
            ManageMessage(message, Sottoscrizioni.tabExtendedBook);
        }

        public static void ManageMessage(Message message, ServiceTable servTab)
        {
            // snapshotStep is shared by all three tables. SnapshotStart sets it to 1 and SnapshotEnd
            // resets it to 0. SnapshotUpdate messages are always pushed and move step 1 to 2.
            // RefreshUpdate messages are pushed only at step 0, so they are dropped from a
            // SnapshotStart marker until the next SnapshotEnd marker.
            switch (message.MessageType)
            {
                case MessageTypes.SnapshotStart: snapshotStep = 1; break;
                case MessageTypes.SnapshotEnd: snapshotStep = 0; break;
                case MessageTypes.SnapshotUpdate: if (snapshotStep == 1) { snapshotStep++; }; PushMessage(message, servTab); break;
                case MessageTypes.RefreshUpdate: if (snapshotStep == 0) { PushMessage(message, servTab); }; break;
            }
        }

        private static void PushMessage(Message message, ServiceTable servTab)
        {
            System.Collections.Hashtable messageHT = null;
            System.Collections.Hashtable topicIDsHT = null;
            object IDTopic;
            int topicID;
            // The key matches the tables' stock keys: MarketCode A and StockCode B give "A_B".
            string StockName = String.Format("{0}_{1}", message.Fields["MarketCode"].Content.ToString(), message.Fields["StockCode"].Content.ToString());
            Sottoscrizioni.monData.numMessaggi++;
            bool lockTaken = false;
            UpdatesPool updatedValues = null;

            try
            {

                // Messages for stocks with no table entry are dropped and raise no update.
                if (servTab.ValuesHT.ContainsKey(StockName))
                {
                    messageHT = (System.Collections.Hashtable)servTab.ValuesHT[StockName];
                    topicIDsHT = (System.Collections.Hashtable)servTab.TopicIDsHT[StockName];

                    Sottoscrizioni.monData.numAggiornamentiValoriTotali += message.Fields.Count;
                    foreach (Field newsItem in message.Fields)
                    {
                        // Every field updates the stock's stored values, but only fields mapped to
                        // a topic ID are queued for Excel.
                        messageHT[newsItem.Name] = newsItem.Content;
                        IDTopic = topicIDsHT[newsItem.Name];
                        if (IDTopic != null)
                        {
                            topicID = (int)IDTopic;
                            lockTaken = false;
                            try
                            {
                                // Same lock as RefreshData, so an insert cannot fall between its
                                // copy and its Clear.
                                System.Threading.Monitor.Enter((updatedValues = Sottoscrizioni.updatedValues), ref lockTaken);
                                Sottoscrizioni.updatedValues.Insert(topicID, newsItem.Content);
                            }
                            finally
                            {
                                if (lockTaken) System.Threading.Monitor.Exit(updatedValues);
                            }
                            Sottoscrizioni.monData.numAggiornamentiRicevutiValoriMonitorati++;

                        }
                    }
                    //Notifico ad Excel che ci sono nuovi valori
                    CellUpdateNeeded();
                }
            }
            catch (Exception genEx)
            {
                MessageBox.Show(genEx.Message, "Errore in PushMessage: " + genEx.Message, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Snapshots run for all three services before their subscriptions are synced, and the
        /// counts SyncSubscription returns are kept in monData. One try covers all six calls, so an
        /// exception stops the rest of this pass.
        /// </summary>
        public static void SnapshotOnTimer()
        {
            try
            {
                Sottoscrizioni.remoteTables.subscribedPrice.PerformSnapshots(ManageMessagePrice);

                Sottoscrizioni.remoteTables.subscribedBook.PerformSnapshots(ManageMessageBook);

                Sottoscrizioni.remoteTables.subscribedExtendedBook.PerformSnapshots(ManageMessageExtendedBook);

                Sottoscrizioni.monData.numPriceSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedPrice.SyncSubscription(ManageMessagePrice);

                Sottoscrizioni.monData.numBookSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedBook.SyncSubscription(ManageMessageBook);

                Sottoscrizioni.monData.numExtendedBookSottoscrittiRemoti = Sottoscrizioni.remoteTables.subscribedExtendedBook.SyncSubscription(ManageMessageExtendedBook);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Errore SnapshotOnTimer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

        }

        #region IRtdServer Members

        /// <summary>
        /// This explicit interface member forwards to the public ConnectData. The other IRtdServer
        /// members are met by the public methods of the same name.
        /// </summary>
        object Microsoft.Office.Interop.Excel.IRtdServer.ConnectData(int TopicID, ref Array Strings, ref bool GetNewValues)
        {
            return ConnectData(TopicID, ref Strings, ref GetNewValues);
        }

        #endregion
    }//End of class

}
