/*
 * A buffered text logger that appends formatted lines to a file and rotates the file by size. Each
 * line is built in a shared StringBuilder under a lock on that builder, encoded with the system
 * default encoding, and copied into a 64 KB byte cache under a lock on the instance. The cache
 * reaches the file when a new entry would overflow it, on a timer tick with no flush since the
 * previous tick, on FlushMessages and on Dispose. After every file write the size is checked, and
 * the file may be renamed with a numeric suffix and the oldest renamed copy deleted. Locks are
 * always taken in the order builder, then instance, and the timer path takes only the instance
 * lock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Diagnostics;

namespace XRemotingPlugIn2007UDF.XTypes
{
    internal class FileLogger : IDisposable, IXTraceLogger
    {
        #region constants
        /// <summary>
        /// Capacity of the byte cache; an encoded entry larger than this skips the cache and is
        /// written straight to the file.
        /// </summary>
        const int BUFFER_SIZE = 65536;  //64Kb
        const int LINE_BUFFER_SIZE = 1024; //1Kb
        /// <summary>
        /// Used with the invariant culture, so the text does not depend on the machine's regional
        /// settings.
        /// </summary>
        const string TIMESTAMP_DEFAULT_FORMAT = "dd/MM/yyyy HH:mm:ss.fff";
        #endregion

        #region private member fields
        private string _logFileName;
        private int _logFileMaxSize;
        private int _logFileMaxNumber;
        private short _logCacheFlushTimeout;
        private LogEventTypes _logFilter;
        private string _timeStampFormat;
        private bool _autoLogThreadID;
        /// <summary>
        /// Set when a cache flush writes to the file and cleared on every timer tick, so a tick
        /// flushes only if nothing was flushed since the previous tick.
        /// </summary>
        private bool _flushedInSpan;

        private bool _ignoreWebMessages;
        private bool _ignorePushMessages;
        private bool _ignorePushTime;

        private Category _category;
        /// <summary>
        /// Pending bytes not yet written; only the first _offset bytes are valid, and they are
        /// guarded by the lock on this instance.
        /// </summary>
        private byte[] _logbuffer;
        /// <summary>
        /// Reused for every line and guarded by a lock on itself; it is cleared after each entry so
        /// the next caller starts from an empty builder.
        /// </summary>
        private StringBuilder _lineBuffer;
        private int _offset;
        private bool _disposed;
        #endregion

        #region Constructors
        public FileLogger()
            : this(string.Empty, LogEventTypes.All)
        {

        }
        public FileLogger(string logFilePathAndNameParam)
            : this(logFilePathAndNameParam, LogEventTypes.All)
        {
        }
        /// <summary>
        /// Built when the field is initialized, before any constructor body runs, so the main
        /// constructor can attach the handler and start the timer.
        /// </summary>
        readonly System.Timers.Timer _flusher = new System.Timers.Timer();
        public FileLogger(string logFilePathAndNameParam, LogEventTypes logFilterParam)
        {
            // Assigned directly, bypassing the LogFileName setter, so neither the directory check
            // nor file creation happens here; the file is first created by FileMode.Append on the
            // first flush.
            _logFileName = logFilePathAndNameParam;
            // Defaults: rotate past 5120000 bytes, keep up to 5 files, flush at least every 5
            // seconds when idle.
            _logFileMaxSize = 5120000;
            _logFileMaxNumber = 5;
            _logCacheFlushTimeout = 5;
            _logFilter = logFilterParam;
            _flusher.Elapsed += FlusherElapsed;
            _lineBuffer = new StringBuilder(LINE_BUFFER_SIZE);
            _logbuffer = new Byte[BUFFER_SIZE];
            _timeStampFormat = TIMESTAMP_DEFAULT_FORMAT;
            // Called last, after the Elapsed handler is attached, so the first tick already has a
            // handler.
            SetTimer();
        }

        public FileLogger(string logFilePathAndNameParam, String logFilterStringParam)
            : this(logFilePathAndNameParam, ConvertLogFilter(logFilterStringParam))
        {
        }

        #endregion

        /// <summary>
        /// Get or sets the current log file.
        /// </summary>
        public string LogFileName
        {
            get {
                return _logFileName;
            }
            set {
                // The directory must already exist; a missing file is created empty right away so
                // later appends and the size check in LogRotationCheck find it.
                var fi = new FileInfo(value);
                if (fi.Directory != null && !fi.Directory.Exists)
                {
                    throw new IOException("The directory of the log file specified does not exist");
                }
                if (!fi.Exists)
                {
                    fi.Create().Close();
                }
                _logFileName = value;
            }
        }

        /// <summary>
        /// Set the maximum size of the log (in bytes) before a new log is created. Default is 5120000 bytes.
        /// </summary>
        public int LogFileMaxSize
        {
            get { return _logFileMaxSize; }
            set
            {
                if (_disposed) throw new ObjectDisposedException("LogManager");
                // Requiring more than BUFFER_SIZE ensures a full cache flush is smaller than the
                // limit; this also covers the 1 KB check below.
                if (value <= BUFFER_SIZE) throw new ArgumentException("The max size of the log should be greater than the cache size exception", "value");
                if (value <= LINE_BUFFER_SIZE) throw new ArgumentException("The max size can't be lower than 1Kb", "value");

                _logFileMaxSize = value;
            }
        }

        /// <summary>
        /// Set the maximum number of files for this log name. Default is 5. Set it to 1 to ignore rotation.
        /// </summary>
        public int LogFileMaxNumber
        {
            get { return _logFileMaxNumber; }
            // Read only by LogRotationCheck: values of 1 or below skip deleting old copies, but
            // renaming on size still happens.
            set { _logFileMaxNumber = value; }
        }
        
        /// <summary>
        /// Set the cache flush timeout before a flush is done. Default is 5 seconds.
        /// </summary>
        public short LogCacheFlushTimeout
        {
            get { return _logCacheFlushTimeout; }
            set
            {
                if (_disposed) throw new ObjectDisposedException("LogManager");
                // The timer is reprogrammed at once, so a new timeout takes effect without
                // recreating the logger.
                _logCacheFlushTimeout = value; SetTimer();
            }
        }

        /// <summary>
        /// Get or sets the flag to enable logging of the current Threadid.
        /// </summary>
        public bool AutoLogThreadID
        {
            get { return _autoLogThreadID; }
            set { _autoLogThreadID = value; }
        }
        /// <summary>
        /// Gets or sets the timestamp format.
        /// </summary>
        public string TimeStampFormat
        {
            get { return _timeStampFormat; }
            set { _timeStampFormat = value; }
        }

        /// <summary>
        /// Get or sets the current log event type filter
        /// </summary>
        public LogEventTypes LogFilter
        {
            get { return _logFilter; }
            set { _logFilter = value; }
        }

        /// <summary>
        /// Get or sets the current log event category
        /// </summary>
        public Category Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Get the actual value of the buffer size. It is no more configurable.
        /// </summary>
        [Obsolete("The LogCacheSize property is obsolete and has no effect on the real size of the buffer. For more informations ask to USR00001")]
        public int LogCacheSize
        {
            get { return BUFFER_SIZE; }
        }

        /// <summary>
        /// The timeout is in seconds: the default 5 becomes an interval of 5000 ms. A value of zero
        /// or below stops the timer, after which cached data is written only when the cache fills,
        /// on FlushMessages or on Dispose.
        /// </summary>
        private void SetTimer()
        {
            if (_logCacheFlushTimeout > 0)
            {
                _flusher.Interval = _logCacheFlushTimeout * 1000; // milliseconds
                _flusher.Start();
            }
            else
            {
                _flusher.Stop();
            }
        }

        /// <summary>
        /// Callers hold the lock on this instance. _offset is reset only after a successful write,
        /// so if the file cannot be opened the cached bytes stay in place and are retried on the
        /// next flush.
        /// </summary>
        private void InternalFlush()
        {
            if (_offset <= 0) return; // nothing to write

            using (var fs = new FileStream(_logFileName, FileMode.Append, FileAccess.Write))
            {
                fs.Write(_logbuffer, 0, _offset);
                fs.Flush();
                fs.Close();
            }

            _offset = 0;
            _flushedInSpan = true;
            LogRotationCheck();
        }
        /// <summary>
        /// Writes an oversized entry directly; it leaves _offset and _flushedInSpan untouched
        /// because the cache was already emptied by the caller.
        /// </summary>
        private void InternalFlush(byte[] dataParam)
        {
            using (var fs = new FileStream(_logFileName, FileMode.Append, FileAccess.Write))
            {
                fs.Write(dataParam, 0, dataParam.Length);
                fs.Flush();
                fs.Close();
            }
            LogRotationCheck();
        }

        /// <summary>
        /// Example with the default limits: when the file grows past 5120000 bytes and renamed
        /// copies .1 through .4 already exist, the highest suffix is 4, so the file becomes
        /// name.5.ext. The directory then holds five matching files, 5 + 1 &gt; 5, so the copy with
        /// the lowest suffix, name.1.ext, is deleted. The next write creates a new base file
        /// through FileMode.Append.
        /// </summary>
        private void LogRotationCheck()
        {
            var f = new FileInfo(_logFileName);
            if (f.Length > _logFileMaxSize)
            {
                var baseName = Path.GetFileNameWithoutExtension(f.FullName);
                var newName = f.DirectoryName + Path.DirectorySeparatorChar + baseName + "." + (GetHighestSuffix(f, baseName) + 1) + f.Extension;
                // MoveTo repoints f at the renamed file, so later lookups use its directory and
                // the base name saved before the move.
                f.MoveTo(newName);
                if (_logFileMaxNumber > 1 && GetNumberOfLogFiles(f, baseName) + 1 > LogFileMaxNumber)
                {
                    var oldName = f.DirectoryName + Path.DirectorySeparatorChar + baseName + "." + GetLowestSuffix(f, baseName) + f.Extension;
                    File.Delete(oldName);
                }
            }
        }

        /// <summary>
        /// Counts every file in the directory matching the base name followed by a dot and any
        /// text; this is 0 when the directory cannot be determined.
        /// </summary>
        private static int GetNumberOfLogFiles(FileInfo fParam, string fileName)
        {
            var parent = fParam.Directory;
            if (parent == null) return 0;
            return parent.GetFiles(fileName + ".*").Length;
        }

        /// <summary>
        /// The suffix is the next-to-last dot-separated part, so "log.3.txt" gives 3. A name with
        /// only two parts counts as 0, and a part that is not a number makes int.Parse throw, which
        /// the empty catch turns into skipping that file. The result is 0 when nothing matches, so
        /// the first rotation produces suffix 1.
        /// </summary>
        private static int GetHighestSuffix(FileInfo fParam, string fileName)
        {
            var parent = fParam.Directory;
            var num = 0;
            if (parent != null)
            {
                foreach (var f in parent.GetFiles(fileName + ".*"))
                {
                    try
                    {
                        var chunks = f.Name.Split('.'); // name.suffix.ext
                        var suffix = 0;
                        if (chunks.Length > 2)
                            suffix = int.Parse(chunks[chunks.Length - 2]);
                        if (suffix > num) num = suffix;
                    }
                    catch { }
                }
            }
            return num;
        }

        /// <summary>
        /// Uses the same parsing as GetHighestSuffix but keeps the minimum; it returns int.MaxValue
        /// when the directory is null or no file parses.
        /// </summary>
        private static int GetLowestSuffix(FileInfo fParam, string fileName)
        {
            var parent = fParam.Directory;
            var num = int.MaxValue;
            if (parent != null)
            {
                foreach (var f in parent.GetFiles(fileName + ".*"))
                {
                    try
                    {
                        var chunks = f.Name.Split('.'); // name.suffix.ext
                        var suffix = 0;
                        if (chunks.Length > 2)
                            suffix = int.Parse(chunks[chunks.Length - 2]);
                        if (suffix < num) num = suffix;
                    }
                    catch { }
                }
            }
            return num;
        }

        /// <summary>
        /// Runs on a timer thread. Any flush error is swallowed so the tick ends normally, and the
        /// data stays cached for a later attempt.
        /// </summary>
        private void FlusherElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!_flushedInSpan)
            {
                var lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    try { InternalFlush(); } catch { }
                }
                finally
                { if (lockTaken) Monitor.Exit(this); }
            }
            _flushedInSpan = false;
        }

        #region IXTraceLogger Members

        /// <summary>
        /// Writes a string to the log
        /// </summary>
        /// <param name="dataParam">string data to write</param>
        /// <returns>true if the log wrote, false otherwise</returns>
        public Boolean Log(String dataParam)
        {
            if (_disposed) throw new ObjectDisposedException("LogManager");
            var result = true;
            try
            {
                var lockTaken = false;
                try
                {
                    // While the builder lock is held, Log(byte[]) takes the instance lock. The
                    // timer, FlushMessages and Dispose take only the instance lock, so no caller
                    // holds them in the opposite order.
                    Monitor.Enter(_lineBuffer, ref lockTaken);
                    if (_timeStampFormat.Length > 0)
                        _lineBuffer.Append(DateTime.Now.ToString(_timeStampFormat, DateTimeFormatInfo.InvariantInfo)).Append(' ');
                    if (_autoLogThreadID)
                        _lineBuffer.Append(Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(7, '0')).Append(' ');
                    _lineBuffer.Append(dataParam).Append(Environment.NewLine);
                    // Any failure here, such as a null timestamp format or a failed flush, is
                    // caught below and returns false. A disposed logger still throws, because that
                    // check runs before the try.
                    Log(Encoding.Default.GetBytes(_lineBuffer.ToString()));
                }
                finally
                {
                    // The line is cleared while the lock is still held, so it cannot wipe the next
                    // caller's line.
                    _lineBuffer.Length = 0;
                    if (lockTaken) Monitor.Exit(_lineBuffer);
                }
            }
            catch { result = false; } //No throw because it's a log!
            return result;
        }

        /// <summary>
        /// Log a message using the cache if available.
        /// </summary>
        /// <param name="dataParam">data to log</param>
        public void Log(Byte[] dataParam)
        {
            // Callers must not pass null: reading Length would throw inside the try, after the
            // lock has been taken, and the finally releases it.
            if (_disposed) throw new ObjectDisposedException("LogManager");

            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);

                var logLength = dataParam.Length;
                // Flushing the cached bytes before writing or caching the new entry keeps the file
                // in call order. For example, with 65000 bytes cached and a 1000-byte entry, 66000
                // exceeds 65536, so the cache is written and the entry is copied at offset 0. A
                // 70000-byte entry first flushes the cache and is then written directly.
                if (logLength + _offset > BUFFER_SIZE) InternalFlush();
                if (logLength > BUFFER_SIZE) // too big for cache!
                {
                    InternalFlush(dataParam);
                }
                else
                {
                    Buffer.BlockCopy(dataParam, 0, _logbuffer, _offset, logLength);
                    _offset += logLength;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(this);
            }
        }

        /// <summary>
        /// General log method
        /// </summary>
        /// <param name="eventTypeParam">The event type</param>
        /// <param name="classNameParam">the class name that launch the log</param>
        /// <param name="methodNameParam">the method name that launch the logging</param>
        /// <param name="eventToLogParam">the event to log</param>
        /// <returns>true if the log succeeded, false otherwise</returns>
        public Boolean LogEvents(LogEventTypes eventTypeParam, String classNameParam, String methodNameParam, String eventToLogParam)
        {
            if (_disposed) throw new ObjectDisposedException("LogManager");
            var result = false;
            // An entry is kept only if every bit of its type is also set in the filter; with a
            // Warning|Error filter, Error passes and Debug is dropped.
            if ((eventTypeParam == (_logFilter & eventTypeParam)))
            {
                try
                {
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(_lineBuffer, ref lockTaken);

                        if (_timeStampFormat.Length > 0)
                            _lineBuffer.Append(FormatEntry(DateTime.Now.ToString(_timeStampFormat, DateTimeFormatInfo.InvariantInfo), -1, false, false));
                        if (_autoLogThreadID)
                            _lineBuffer.Append(FormatEntry(Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(7, '0'), -1, false, false));
                        // The result is a comma-separated line of quoted fields: the timestamp,
                        // the thread id, a one-letter type, the class name in a 28-character
                        // column, the method name in a 36-character column, and the message, which
                        // ends the line with \r\n.
                        _lineBuffer.Append(FormatChar(eventTypeParam));
                        _lineBuffer.Append(FormatEntry(classNameParam, 24, false, false));
                        _lineBuffer.Append(FormatEntry(methodNameParam, 32, false, false));
                        _lineBuffer.Append(FormatEntry(eventToLogParam, -1, false, true));

                        Log(Encoding.Default.GetBytes(_lineBuffer.ToString()));
                    }
                    finally
                    {
                        _lineBuffer.Length = 0;
                        if (lockTaken) Monitor.Exit(_lineBuffer);
                    }
                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// General log method with Exception
        /// </summary>
        /// <param name="eventTypeParam">The event type</param>
        /// <param name="classNameParam">the class name that launch the log</param>
        /// <param name="methodNameParam">the method name that launch the logging</param>
        /// <param name="eventToLogParam">the event to log</param>
        /// <param name="exParam">the exception to log</param>
        /// <returns>true if the log succeeded, false otherwise</returns>
        public Boolean LogEvents(LogEventTypes eventTypeParam, String classNameParam, String methodNameParam, String eventToLogParam, Exception exParam)
        {
            if (_disposed) throw new ObjectDisposedException("LogManager");
            var result = false;
            if ((eventTypeParam == (_logFilter & eventTypeParam)))
            {
                try
                {
                    var lockTaken = false;
                    try
                    {
                        Monitor.Enter(_lineBuffer, ref lockTaken);
                        if (_timeStampFormat.Length > 0)
                            _lineBuffer.Append(FormatEntry(DateTime.Now.ToString(_timeStampFormat, DateTimeFormatInfo.InvariantInfo), -1, false, false));
                        if (_autoLogThreadID)
                            _lineBuffer.Append(FormatEntry(Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(7, '0'), -1, false, false));
                        _lineBuffer.Append(FormatChar(eventTypeParam));
                        _lineBuffer.Append(FormatEntry(classNameParam, 24, false, false));
                        _lineBuffer.Append(FormatEntry(methodNameParam, 32, false, false));
                        _lineBuffer.Append(FormatEntry(eventToLogParam, -1, false, false));
                        // The message field ends in a comma instead, so the exception text becomes
                        // the last field. Its line breaks are flattened so one event stays on one
                        // line, and a null exception throws inside the try, which makes the method
                        // return false.
                        _lineBuffer.Append(FormatEntry(exParam.ToString(), -1, true, true));

                        Log(Encoding.Default.GetBytes(_lineBuffer.ToString()));
                    }
                    finally
                    {
                        _lineBuffer.Length = 0;
                        if (lockTaken) Monitor.Exit(_lineBuffer);
                    }
                    result = true;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the first letter of the enum value's name, so Error is written as "E" followed by
        /// a comma and a space.
        /// </summary>
        private static Char[] FormatChar(LogEventTypes eventType)
        {
            var cB = new Char[5];
            cB[0] = '\"';
            cB[1] = eventType.ToString()[0];
            cB[2] = '\"';
            cB[3] = ',';
            cB[4] = ' ';
            return cB;
        }


        /// <summary>
        /// Quotes the text and appends either a comma and a space, or \r\n when addNewLine is true;
        /// the array is sized length + 4 for exactly these four extra characters. With a positive
        /// padLen the field has a fixed width of padLen + 4. For example, "Foo" with padLen 24
        /// becomes "Foo" in quotes, a comma and a space, then 21 spaces, 28 characters in all. Text
        /// longer than padLen is cut to its first padLen characters.
        /// </summary>
        private static Char[] FormatEntry(String logData, int padLen, bool checkNewLine, bool addNewLine)
        {
            Char[] formattedChar;
            int index;
            if (padLen > 0)
            {
                formattedChar = new Char[padLen + 4];
                if (logData.Length > padLen)
                {
                    formattedChar[0] = '\"';
                    logData.CopyTo(0, formattedChar, 1, padLen);
                    formattedChar[formattedChar.Length - 3] = '\"';
                    index = padLen + 2;
                }
                else
                {
                    formattedChar[0] = '\"';
                    logData.CopyTo(0, formattedChar, 1, logData.Length);
                    formattedChar[logData.Length + 1] = '\"';
                    index = logData.Length + 2;
                }
            }
            else
            {
                formattedChar = new Char[logData.Length + 4];
                formattedChar[0] = '\"';
                logData.CopyTo(0, formattedChar,1, logData.Length);
                formattedChar[logData.Length +1] = '\"';
                index = logData.Length + 2;
            }
            if (checkNewLine)
            {
                // Starts past the opening quote and runs before the terminator is written, so only
                // the data's own \r and \n become '.' and ';'. The closing \r\n survives, and
                // other control characters are left as they are.
                for (var i = 1; i < formattedChar.Length; i++)
                {
                    if (formattedChar[i] < ' ')
                    {
                        if (formattedChar[i] == '\r') formattedChar[i] = '.';
                        else if (formattedChar[i] == '\n') formattedChar[i] = ';';
                    }
                }
            }
            if (addNewLine)
            {
                formattedChar[index++] = '\r';
                formattedChar[index] = '\n';
            }
            else
            {
                formattedChar[index++] = ',';
                formattedChar[index++] = ' ';
                if (padLen > 0)
                {
                    for (var i = 0; i < formattedChar.Length - index; i++)
                    {
                        formattedChar[index + i] = ' ';
                    }
                }
            }
            return formattedChar;
        }

        /// <summary>
        /// Each letter, in either case, adds one flag, so "we" gives Warning|Error. Any other
        /// character, including a comma or a space, adds All. An empty string gives None, and null
        /// throws when ToUpper is called.
        /// </summary>
        public static LogEventTypes ConvertLogFilter(String logFilterParam)
        {
            var result = LogEventTypes.None;
            var filter = logFilterParam.ToUpper();
            foreach (var c in filter)
            {
                switch (c)
                {
                    case 'W': result |= LogEventTypes.Warning; break;
                    case 'E': result |= LogEventTypes.Error; break;
                    case 'N': result |= LogEventTypes.Notify; break;
                    case 'T': result |= LogEventTypes.Timeline; break;
                    case 'C': result |= LogEventTypes.Command; break;
                    case 'H': result |= LogEventTypes.Heartbeat; break;
                    case 'A': result |= LogEventTypes.Answer; break;
                    case 'D': result |= LogEventTypes.Debug; break;
                    default: result |= LogEventTypes.All; break;
                }
            }
            return result;
        }

        public void Dispose()
        {
            // The timer is stopped first so no tick flushes while the final flush runs. _disposed
            // is set under the same lock, and the buffers are released only after the lock is let
            // go.
            _flusher.Stop();
            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                InternalFlush();
                _disposed = true;
            }
            finally { if (lockTaken) Monitor.Exit(this); }
            _lineBuffer = null;
            _logbuffer = null;
        }

        /// <summary>
        /// Throws if already disposed; otherwise it writes whatever is cached, even if the timer
        /// would have skipped that interval.
        /// </summary>
        public void FlushMessages()
        {
            if (_disposed) throw new ObjectDisposedException("LogManager");
            var lockTaken = false;
            try
            {
                Monitor.Enter(this, ref lockTaken);
                InternalFlush();
            }
            finally { if (lockTaken) Monitor.Exit(this); }
        }

        /// <summary>
        /// Routed through Log(string), so the message gets the timestamp and thread-id prefix, but
        /// not the quoted column layout of LogEvents, and the success flag is discarded.
        /// </summary>
        public void LogMessage(XTraceMessage message)
        {
            Log(message.ToString());
        }

        /// <summary>
        /// FlushMessages throws ObjectDisposedException if the logger is already disposed, so
        /// Destroy cannot be called twice or after Dispose.
        /// </summary>
        public void Destroy()
        {
            FlushMessages();
            Dispose();
        }

        #endregion

        // Controllo per vedere se non loggare le connessioni a Internet
        public Boolean IgnoreWebMessages
        {
            get { return _ignoreWebMessages; }
            set { _ignoreWebMessages = value; }
        }

        // Controllo per vedere se nn loggare gli aggiornamenti dynamici del tipo RealtimeResult
        public Boolean IgnorePushMessages
        {
            get { return _ignorePushMessages; }
            set { _ignorePushMessages = value; }
        }

        // Set to true to ignore Debug traces logging
        public Boolean IgnoreDebugLog
        {
            get { return _ignorePushTime; }
            set { _ignorePushTime = value; }
        }
                    
    }
}
