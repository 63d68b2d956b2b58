/*
 * Bridges a command channel, reached through a native connection handle, to a market-data session.
 * Exec handles at most one pipe-delimited command per call and returns false when the caller
 * should stop: on a null handle, a ping timeout, quit, or an error. "start" and "stop" add or
 * remove price subscriptions held in hashSottoscrizioni, and "history" writes a series to a file
 * and passes the file name back. Price updates arrive on receiveMessage, which merges them into
 * hashPrezzi and writes a notification over the same handle. Close, or the finalizer if Close was
 * not called, cancels the subscriptions and releases the handle.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using XRemoting;
using XRemoting.Data;
using XRemoting.Flow;
using XRemoting.Series;

namespace BeltaVik
{
    public class ServerWorker
    {
        /// <summary>
        /// Capacity in characters of the buffer that Exec creates for ReadCommand; the same value
        /// is passed as its size argument.
        /// </summary>
        const int COMMAND_LEN = 128;

        // init 
        readonly byte[] dataBuffer = new byte[1024];
        /// <summary>
        /// Keyed by instrument code and market joined with a pipe, e.g. "ABC|MKT", holding one
        /// Subscription per key, so a repeated start for the same pair is ignored.
        /// </summary>
        readonly Hashtable hashSottoscrizioni = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Latest merged prices per instrument, using the same "code|market" key format, written
        /// only by receiveMessage.
        /// </summary>
        readonly Hashtable hashPrezzi = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// With initial and maximum count 1 this admits a single holder; receiveMessage releases it
        /// on both of its exit paths, so a missed release would block every later update and an
        /// extra release would throw SemaphoreFullException.
        /// </summary>
        readonly Semaphore eventSemaphore = new Semaphore(initialCount: 1, maximumCount: 1);
        /// <summary>
        /// IntPtr.Zero here means InitConnection gave no handle, and Exec then returns false
        /// without reading.
        /// </summary>
        private IntPtr connection;
        /// <summary>
        /// Tick count in milliseconds at construction or at the last ping, compared against a 30
        /// second limit in Exec.
        /// </summary>
        private uint lastPing;

        // constructor and destructor
        public ServerWorker()
        {
            connection = InitConnection();
            Console.WriteLine("InitConnection() - connection={0}", connection);

            // Starts the keep-alive clock, so the first 30 seconds count from construction rather
            // than from the first command.
            lastPing = GetTickCount();
        }

        /// <summary>
        /// Runs only when Close did not suppress finalization.
        /// </summary>
        ~ServerWorker()
        {
            CloseSubscriptions();
            DeinitConnection(connection);
        }

        void LOG(string s)
        {
            DateTime now = DateTime.Now;
            // Prefixes each line with the local date and time in short date and long time formats.
            Console.WriteLine(now.ToShortDateString() + " " + now.ToLongTimeString() + " - " + s);
        }

        /// <summary>
        /// Unsubscribes every stored subscription and disposes its queue, then empties the table;
        /// an exception shows a message box and skips the Clear, leaving the rest of the entries in
        /// place.
        /// </summary>
        void CloseSubscriptions()
        {
            try
            {
                IDictionaryEnumerator enumerator = hashSottoscrizioni.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    Subscription subscription = (Subscription)enumerator.Value;
                    if (subscription != null)
                    {
                        // Same teardown order as the stop command: unsubscribe first, then dispose
                        // the queue created for this subscription in Exec.
                        Session.UnsubscribeInfo(subscription);
                        subscription.Queue.Dispose();
                    }
                }

                hashSottoscrizioni.Clear();
            }
            catch (Exception e)
            {
                MessageBox.Show("CloseSubscription:\n" + e.Message);
            }
        }

        public void Close()
        {
            try
            {
                CloseSubscriptions();
                DeinitConnection(connection);
                // Done here, so the finalizer does not release the connection a second time.
                GC.SuppressFinalize(this);
            }
            catch (Exception e)
            {
                MessageBox.Show("Close:\n" + e.Message);
            }
        }

        public bool IsConnected()
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("IsConnected:\n" + e.Message);
                return false;
            }
        }

        [DllImport("Kernel32.dll")]
        extern static bool QueryPerformanceCounter(out long lpPerformanceCount);

        /// <summary>
        /// Milliseconds since boot as a 32-bit value, which wraps to zero after about 49.7 days.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern uint GetTickCount();

        /// <summary>
        /// Returns true to keep going and false to stop; unknown commands fall through every check
        /// and still return true.
        /// </summary>
        public bool Exec()
        {
            try
            {
                if (connection == IntPtr.Zero)
                {
                    LOG("connection e' NULL");
                    return false;
                }

                StringBuilder dataBuffer = new StringBuilder(COMMAND_LEN);
                // When no command is read, the only check is the keep-alive. Unsigned subtraction
                // survives the tick wrap: lastPing 4294967000 and now 200 give delta 496.
                if (!ReadCommand(connection, dataBuffer, COMMAND_LEN))
                {
                    uint delta = GetTickCount() - lastPing;
                    // More than 30000 ms (30 s) without a ping ends the loop.
                    bool valido = delta < 30000;
                    if (!valido)
                        LOG("Timeout ricezione comandi");
                    return valido;
                }

                string cmd = dataBuffer.ToString();
                Console.WriteLine("Ricevuto comando: {0}", cmd);

                // "start|ABC|MKT" splits into ["start", "ABC", "MKT"]; s[0] is the verb and the
                // later fields are its arguments.
                string[] s = cmd.Split('|');
                if (s.Length < 1)
                    s = new string[1] { cmd };

                if (s[0] == "quit")
                {
                    LOG("QUIT");
                    // Asks the WinForms message loops to close; returning false also stops the
                    // caller.
                    Application.Exit();
                    return false;
                }

                if (s[0] == "ping")
                {
                    LOG("PING");
                    // Resets the clock that the timeout branch above measures against.
                    lastPing = GetTickCount();
                    return true;
                }

                if (s[0] == "isconnected")
                {
                    return true;
                }

                if (s[0] == "start")
                {
                    LOG("START");
                    // Needs at least verb, code and market; a shorter start is ignored but still
                    // returns true.
                    if (s.Length > 2)
                    {
                        string nomeStrumento = s[1] + "|" + s[2];
                        if (!hashSottoscrizioni.ContainsKey(nomeStrumento))
                        {
                            SubscriptionType subscriptionType = SubscriptionType.Price;
                            SubscribeUpdateModes subscribeUpdateMode = SubscribeUpdateModes.SnapshotAndRefresh;
                            InstrumentKey instrumentKey = new InstrumentKey(s[1], s[2]);
                            List<InstrumentKey> listInstruments = new List<InstrumentKey>();
                            listInstruments.Add(instrumentKey);
                            // Each subscription gets its own auto-dispatch queue that delivers to
                            // receiveMessage; the queue is reachable later through
                            // subscription.Queue for disposal.
                            Subscription subscription = Session.SubscribeInfo(subscriptionType, subscribeUpdateMode, Session.CreateAutoDispatchQueue(receiveMessage), listInstruments);
                            hashSottoscrizioni.Add(nomeStrumento, subscription);
                        }
                    }
                }

                if (s[0] == "stop")
                {
                    LOG("STOP");
                    if (s.Length > 2)
                    {
                        Subscription subscription = null;

                        string nomeStrumento = s[1] + "|" + s[2];
                        // An unknown key leaves subscription null, so stop for an instrument never
                        // started does nothing.
                        if (hashSottoscrizioni.ContainsKey(nomeStrumento))
                            subscription = (Subscription)hashSottoscrizioni[nomeStrumento];

                        if (subscription != null)
                        {
                            Session.UnsubscribeInfo(subscription);
                            subscription.Queue.Dispose();
                            hashSottoscrizioni.Remove(nomeStrumento);
                        }
                    }
                }

                if (s[0] == "history")
                {
                    LOG("HISTORY");
                    LeggiStorico(s);
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exec:\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Fetches a full price series for one instrument, writes one frame per line to a file
        /// whose name comes from the native side, then retries sending that name back for up to 10
        /// seconds. It returns silently on missing arguments, an unknown series code or a failed
        /// name request.
        /// </summary>
        void LeggiStorico(string[] parametri)
        {
            // history|NomeStrumento|NomeMercato|TIPOSERIE
            // TIPO SERIE -> M = Mensile -> W = Settimanale -> D = Daily -> 4h = 4 ore -> 2h = 2 ore -> 1h = 1 ora -> 30m = 30 minuti -> 15m = 15 minuti -> 5m = 5 minuti -> 1m = 1 minuto

            try
            {
                // Needs verb, code, market and series code.
                if (parametri.Length < 4)
                    return;

                InstrumentKey instKey = new InstrumentKey(parametri[1], parametri[2]);
                // The end date is midnight of tomorrow, so today's data is included, and the daily
                // range spans the whole day; interpolation starts on and is turned off for the M,
                // W and D series.
                AdditionalSubscriptionParameters additionalParams = new AdditionalSubscriptionParameters
                {
                    SeriesInterpoled = true,
                    SeriesEndDate = DateTime.Now.Date.AddDays(1),
                    SeriesStartDailyRangeTime = new TimeSpan(0, 0, 0),
                    SeriesEndDailyRangeTime = new TimeSpan(23, 59, 59),
                };

                // Each code sets bar type, bar length and look-back. "15m", for example, gives
                // Minutes, a MinutesFrame of 15 and a start 8 days back. Any other code returns
                // before fetching anything.
                switch (parametri[3])
                {
                    case "M": additionalParams.SerieType = SeriesType.Monthly; additionalParams.SeriesInterpoled = false; additionalParams.SeriesStartDate = DateTime.Now.AddYears(-8); break;
                    case "W": additionalParams.SerieType = SeriesType.Weekly; additionalParams.SeriesInterpoled = false; additionalParams.SeriesStartDate = DateTime.Now.AddYears(-2); break;
                    case "D": additionalParams.SerieType = SeriesType.Daily; additionalParams.SeriesInterpoled = false; additionalParams.SeriesStartDate = DateTime.Now.AddYears(-1); break;
                    case "4h": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 4 * 60; additionalParams.SeriesStartDate = DateTime.Now.AddMonths(-6); break;
                    case "2h": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 2 * 60; additionalParams.SeriesStartDate = DateTime.Now.AddMonths(-2); break;
                    case "1h": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 60; additionalParams.SeriesStartDate = DateTime.Now.AddMonths(-1); break;
                    case "30m": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 30; additionalParams.SeriesStartDate = DateTime.Now.AddDays(-15); break;
                    case "15m": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 15; additionalParams.SeriesStartDate = DateTime.Now.AddDays(-8); break;
                    case "5m": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 5; additionalParams.SeriesStartDate = DateTime.Now.AddDays(-4); break;
                    case "1m": additionalParams.SerieType = SeriesType.Minutes; additionalParams.MinutesFrame = 1; additionalParams.SeriesStartDate = DateTime.Now.AddDays(-2); break;
                    default: return;
                }

                StringBuilder stream = new StringBuilder();
                // Snapshot mode fetches the series once; each Frame's ToString becomes one line of
                // the file.
                Serie serie = Session.GetSerie(instKey, additionalParams, SubscribeUpdateModes.Snapshot);
                foreach (Frame f in serie)
                {
                    stream.Append(f.ToString());
                    stream.AppendLine();
                }

                const int MAX_FILENAME_LEN = 2048;

                StringBuilder namebuffer = new StringBuilder(MAX_FILENAME_LEN);
                // If the native side supplies no name, the fetched series is dropped and nothing
                // is written or reported.
                if (!GenerateHistoryFileName(connection, namebuffer, MAX_FILENAME_LEN))
                    return;

                string filename = namebuffer.ToString();
                // StreamWriter(path) overwrites any existing file and writes UTF-8.
                using (StreamWriter outfile = new StreamWriter(filename))
                {
                    outfile.Write(stream.ToString());
                }

                bool valido = false;
                uint start = GetTickCount();
                uint delta = 0;

                // Tries again with no pause until WriteHistoryFileName succeeds or more than 10000
                // ms have passed; on timeout the file remains on disk but its name is never
                // delivered.
                while (true)
                {
                    valido = WriteHistoryFileName(connection, filename, filename.Length);
                    if (valido)
                        break;

                    delta = GetTickCount() - start;
                    if (delta > 10 * 1000)
                        break;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("LeggiStorico:\n" + e.Message);
            }
        }

        // Called automatically when new data is available, events are serialized
        void receiveMessage(XRemoting.Data.Message message)
        {
            // only one thread is allowed
            eventSemaphore.WaitOne();

            try
            {
                // extrapolate information
                string codice = "", mercato = "";
                // Scans all fields for the instrument identity; if a field name repeats, the last
                // one wins.
                foreach (Field f in message.Fields)
                {
                    if (f.Name == "StockCode") codice = f.Content.ToString();
                    if (f.Name == "MarketCode") mercato = f.Content.ToString();
                }
                // A message without both code and market is dropped. The release here is needed
                // because the return skips the release at the end.
                if (codice.Length < 1 || mercato.Length < 1)
                {
                    eventSemaphore.Release();
                    return;
                }

                // get the unique key corresponding to the two values
                string nomeStrumento = codice + "|" + mercato;

                // get the price structure corresponding to the key
                Prezzo prezzo = null;
                // Reusing the stored record merges partial messages: fields absent from this
                // message keep their previous values.
                if (hashPrezzi.ContainsKey(nomeStrumento))
                {
                    // Updated in place, so on a parse error the entry keeps its earlier values.
                    prezzo = (Prezzo)hashPrezzi[nomeStrumento];
                }
                if (prezzo == null)
                {
                    prezzo = new Prezzo();
                }

                // if the structure has been allocated proceed
                if (prezzo != null)
                {
                    // Parse uses the current culture. A value that fails to parse throws, so the
                    // catch shows a message box and sends no notification. Fields assigned before
                    // the failure stay in an existing record, while a new record is never stored.
                    foreach (Field f in message.Fields)
                    {
                        if (f.Name == "BID_PRICE_1" && f.Content != null) prezzo.bid = Double.Parse(f.Content.ToString());
                        if (f.Name == "ASK_PRICE_1" && f.Content != null) prezzo.ask = Double.Parse(f.Content.ToString());
                        if (f.Name == "LAST" && f.Content != null) prezzo.last = Double.Parse(f.Content.ToString());
                        if (f.Name == "CONTRACTS" && f.Content != null) prezzo.lastQty = UInt32.Parse(f.Content.ToString());
                        if (f.Name == "VOLUME" && f.Content != null) prezzo.volume = UInt32.Parse(f.Content.ToString());
                    }

                    // Stores a newly created record; for an existing one it reassigns the same
                    // reference.
                    hashPrezzi[nomeStrumento] = prezzo;

                    // send notification
                    string txt = nomeStrumento + "|" + prezzo.risultato();
                    // The line sent is the instrument key, a pipe, and the record's risultato()
                    // text.
                    WriteNotification(connection, txt, txt.Length);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("ReceiveMessage:\n" + e.Message);
            }

            // Reached after both the normal path and the catch, so the semaphore is freed even
            // when parsing throws.
            eventSemaphore.Release();
        }

        #region Chiamate alla DLL

        /// <summary>
        /// All of these native functions take the handle returned by InitConnection. The read-style
        /// ones fill a caller-allocated StringBuilder whose capacity is passed as the size
        /// argument, and each bool result reports success.
        /// </summary>
        [DllImport("RalvaLiaConnection.dll")]
        extern static IntPtr InitConnection();

        [DllImport("RalvaLiaConnection.dll")]
        extern static void DeinitConnection(IntPtr connection);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool WriteCommand(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] string command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool ReadCommand(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] StringBuilder command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool WriteNotification(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] string command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool ReadNotification(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] StringBuilder command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool GenerateHistoryFileName(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] StringBuilder command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool WriteHistoryFileName(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] string command, int cmdsize);

        [DllImport("RalvaLiaConnection.dll")]
        extern static bool ReadHistoryFileName(IntPtr connection, [MarshalAs(UnmanagedType.LPStr)] StringBuilder command, int cmdsize);

        #endregion
    }
}
