/*
 * Static trace hub. Each Trace* method checks the global TraceMode or a per-traffic switch, reads
 * the calling class and method from the stack, and passes the text to WriteLogLine. WriteLogLine
 * builds an XTraceMessage and delivers it on a thread-pool thread. Delivery keeps a bounded
 * in-memory history of every category except Web and Push, and hands each message to the
 * registered IXTraceLogger sinks that pass the per-sink filters. AddTraceLogger replays that
 * history to a newly added sink through the same filters. The switches, history and sink list are
 * shared by the whole process; the history and the sink list are each guarded by a lock on
 * themselves.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.Specialized;
using XRemotingPlugIn2007UDF;

namespace XRemotingPlugIn2007UDF.XTypes
{
    internal class XTrace
    {
        static XTrace()
        {
        }
        public static bool TracePushMessages
        {
            get
            {
                return _tracePushTraffic;
            }
            set
            {
                _tracePushTraffic = value;
            }
        }
        public static bool TraceWebMessages
        {
            get
            {
                return _traceWebTraffic;
            }
            set 
            {
                _traceWebTraffic = value;
            }
        }
        public static bool TraceDebugTraffic
        {
            get
            {
                return _traceDebugTraffic;
            }
            set
            {
                _traceDebugTraffic = value;
            }
        }
        public static TraceMode TraceMode 
        {
            get
            {
                return _traceMode;
            }
            set
            {
                _traceMode = value;
            }
        }

        public static void TraceError(Exception ex, string message = null)
        {
            try
            {
                // Exceptions is the lowest declared mode, so errors are written at every declared
                // mode. Errors are also never discarded on failure, because every exception is
                // swallowed here.
                if (_traceMode < TraceMode.Exceptions) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);
                if(message == null)
                    WriteLogLine(Category.Error, ex.Message + "\r\n" + ex.StackTrace, className, methodName);
                else
                    WriteLogLine(Category.Error, ex.Message + "\r\n" + ex.StackTrace + "\r\n" + message, className, methodName);
            }
            catch
            { }
        }
        public static void TraceError(String message)
        {
            try
            {
                if (_traceMode < TraceMode.Exceptions) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);


                WriteLogLine(Category.Error, message, className, methodName);
            }
            catch
            { }
        }
        public static void TraceEvent(string message)
        {
            try
            {
                // Events are written only at PrincipalEvents or Verbose. With the default mode of
                // Verbose, events are written until the mode is lowered.
                if (_traceMode < TraceMode.PrincipalEvents) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);
                WriteLogLine(Category.Event, message, className, methodName);
            }
            catch
            { }
        }
        public static void TraceVerbose(Exception ex, string message = null)
        {
            try
            {
                // Only the Verbose mode lets this through, yet the message is tagged Error, so
                // sinks and the history treat it as an error.
                if (_traceMode < TraceMode.Verbose) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);
                if (message == null)
                    WriteLogLine(Category.Error, ex.Message + "\r\n" + ex.StackTrace, className, methodName);
                else
                    WriteLogLine(Category.Error, ex.Message + "\r\n" + ex.StackTrace + "\r\n" + message, className, methodName);
            }
            catch
            {}
        }
        public static void TraceVerbose(string message = null)
        {
            try
            {
                if (_traceMode < TraceMode.Verbose) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);
                WriteLogLine(Category.Verbose, message, className, methodName);
            }

            catch
            { }
        }

        //======================//
        //  TraceTraffic
        //======================//
        public static void TraceWeb(WebRequest request, List<KeyValuePair<string, string>> parameters)
        {
            try
            {
                // Web traffic is gated by its own switch and ignores TraceMode.
                if (!_traceWebTraffic) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);

                StringBuilder returnValue = new StringBuilder();
                // Builds "\r\n<uri>?a=1&b=2" from the pairs (a,1),(b,2). The trailing "&" is then
                // cut off, or the "?" if there are no pairs. A null parameter list throws here and
                // nothing is logged.
                returnValue.Append("\r\n" + request.RequestUri.AbsoluteUri + "?");
                foreach (KeyValuePair<string, string> kvp in parameters)
                {
                    returnValue.Append(kvp.Key + "=" + kvp.Value + "&");
                }

                // remove the last & 
                returnValue.Remove(returnValue.Length - 1, 1);
                WriteLogLine(Category.Web,returnValue.ToString(), className, methodName);                
            }
            catch
            { }
        }
        public static void TraceWeb(WebResponse response, string pullData)
        {
            try
            {
                if (!_traceWebTraffic) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);

                StringBuilder returnValue = new StringBuilder();
                // Only pullData is logged, on a line of its own after the header.
                returnValue.Append("\r\n" + pullData);
                WriteLogLine(Category.Web, returnValue.ToString(), className, methodName);
            }
            catch
            { }
        }

        public static void TracePush(bool isMessageIncoming, object pushMessage)
        {
            try
            {
                if (!_tracePushTraffic) return;

                string methodName = string.Empty;
                string className = string.Empty;
                GetClassAndMethodName(ref methodName, ref className);

                // The text is "Received PUSH Message " or "Sending PUSH Message " followed by
                // pushMessage.ToString(). A null message throws and nothing is logged.
                string message = isMessageIncoming ? "Received PUSH Message " : "Sending PUSH Message ";
                message += pushMessage.ToString();
                WriteLogLine(Category.Push, message, className, methodName);
            }
            catch
            { }
        }
        public static void TraceDebug(string message, Category category)
        {
            try
            {
                // Gated only by the debug switch and written with whatever category the caller
                // gives. This is the path that feeds the PushTime and PushBook sinks. No caller
                // names are looked up here, so both name fields stay empty.
                if (!_traceDebugTraffic) return;
                WriteLogLine(category, message, string.Empty, string.Empty);
            }
            catch
            { }
        }

        /// <summary>
        /// Extracts the class and method that called the trace method.
        /// </summary>
        private static void GetClassAndMethodName(ref string methodName, ref string className)
        {
            try
            {
                // The names are reset first, so any failure leaves both empty. For example,
                // GetFrame returns null when the stack is too shallow, and the resulting exception
                // is caught.
                methodName = string.Empty;
                className = string.Empty;
                StackTrace stackTrace = new StackTrace();
                // Frame 0 is this method, frame 1 the Trace* method that called it, and frame 2
                // that method's caller. The helper must therefore be called directly from a Trace*
                // method for the names to be right.
                StackFrame stackFrame = stackTrace.GetFrame(2);

                MethodBase m = stackFrame.GetMethod();

                if (m != null)
                {
                    methodName = m.Name;
                    className = m.ReflectedType.Name;
                }
            }
            catch
            {
            }
        }

        public static void AddTraceFileLogger(string fileFullName, int singleFileMaxSize, int maxFileNumber)
        {
            // Together with the filters in WriteLogInvoked, this setup receives Error, Event,
            // Verbose and Web messages and skips Push, PushTime and PushBook.
            FileLogger fileLogger = new FileLogger(fileFullName);
            fileLogger.LogFileMaxNumber = maxFileNumber;
            fileLogger.LogFileMaxSize = singleFileMaxSize;
            fileLogger.IgnoreWebMessages = false;
            fileLogger.IgnoreDebugLog = true;
            fileLogger.IgnorePushMessages = true;
            AddTraceLogger(fileLogger);
        }
        public static void AddTracePushFileLogger(string fileFullName, int singleFileMaxSize, int maxFileNumber)
        {
            // Not ignoring push traffic makes the filters skip every category except Push, so this
            // sink receives only Push messages.
            FileLogger fileLogger = new FileLogger(fileFullName);
            fileLogger.LogFileMaxNumber = maxFileNumber;
            fileLogger.LogFileMaxSize = singleFileMaxSize;
            fileLogger.AutoLogThreadID = false;
            fileLogger.IgnoreWebMessages = true;
            fileLogger.IgnoreDebugLog = true;
            fileLogger.IgnorePushMessages = false;
            AddTraceLogger(fileLogger);


        }
        public static void AddTracePushTimeFileLogger(string fileFullName, int singleFileMaxSize, int maxFileNumber)
        {
            // With debug traffic enabled on a FileLogger, the filters pass only messages whose
            // category equals the logger's Category, here PushTime.
            FileLogger fileLogger = new FileLogger(fileFullName);
            fileLogger.LogFileMaxNumber = maxFileNumber;
            fileLogger.LogFileMaxSize = singleFileMaxSize;
            fileLogger.AutoLogThreadID = false;
            fileLogger.IgnoreWebMessages = true;
            fileLogger.IgnoreDebugLog = false;
            fileLogger.IgnorePushMessages = true;
            fileLogger.Category = Category.PushTime;
            AddTraceLogger(fileLogger);


        }
        public static void AddTraceBookFileLogger(string fileFullName, int singleFileMaxSize, int maxFileNumber)
        {
            // Same filtering as the PushTime sink, but it receives only PushBook messages.
            FileLogger fileLogger = new FileLogger(fileFullName);
            fileLogger.LogFileMaxNumber = maxFileNumber;
            fileLogger.LogFileMaxSize = singleFileMaxSize;

            fileLogger.AutoLogThreadID = false;
            fileLogger.IgnoreWebMessages = true;
            fileLogger.IgnoreDebugLog = false;
            fileLogger.IgnorePushMessages = true;
            fileLogger.Category = Category.PushBook;
            AddTraceLogger(fileLogger);
        }
        public static void AddTraceLogger(IXTraceLogger logger)
        {
            // The two locks are taken one after the other, never nested. A message delivered
            // between the add and the replay can therefore reach the new sink twice.
            lock (_loggers)
            {
                _loggers.Add(logger);
            }


            lock (_messages)
            {
                foreach (XTraceMessage messageData in _messages)
                {
                    if (logger.IgnoreWebMessages && messageData.TraceLevel == Category.Web)
                        continue;
                    if (logger.IgnorePushMessages && messageData.TraceLevel == Category.Push)
                        continue;
                    if (logger.IgnoreDebugLog && (messageData.TraceLevel == Category.PushTime || messageData.TraceLevel == Category.PushBook))
                        continue;
                    // The history never holds Push messages, so a sink that accepts push traffic
                    // gets nothing from this replay.
                    if (!logger.IgnorePushMessages && messageData.TraceLevel != Category.Push)
                        continue;


                    if (!logger.IgnoreDebugLog && logger is FileLogger)
                    {
                        FileLogger l = (FileLogger)logger;
                        if (messageData.TraceLevel != l.Category)
                            continue;
                    }
                    logger.LogMessage(messageData);
                }
            }
        }
        public static void RemoveTraceLogger(IXTraceLogger logger)
        {
            // The unlocked Contains is a quick exit. The check is repeated under the lock because
            // another thread may remove the sink in between.
            if (_loggers.Contains(logger))
            {
                lock (_loggers)
                {
                    if (_loggers.Contains(logger))
                    {
                        _loggers.Remove(logger);
                    }
                }
            }
        }

        public static void Destroy()
        {
            // Each sink's Destroy runs under the list lock, and the list is emptied afterwards.
            // The history is kept, so a sink added later still receives the replay.
            lock (_loggers)
            {
                foreach (IXTraceLogger logger in _loggers)
                {
                    logger.Destroy();
                }

                _loggers.Clear();
            }
        }

        private static void WriteLogLine(Category category, string message, string className, string methodName)
        {
            // The time, thread id and thread name are taken here, on the caller's thread, so they
            // describe the caller rather than the pool thread that delivers the message.
            XTraceMessage xmessage = new XTraceMessage(DateTime.Now, Thread.CurrentThread.ManagedThreadId, Thread.CurrentThread.Name,
                                                                     className, methodName, message, category);

            Action<Category, XTraceMessage> asyncMethod = new Action<Category, XTraceMessage>(WriteLogInvoked);
            // Each message is queued as a separate pool work item and never awaited, so messages
            // from rapid calls can reach sinks in a different order from the calls.
            asyncMethod.BeginInvoke(category, xmessage, null, null);
        }

        private static void WriteLogInvoked(Category category, XTraceMessage xMessage)
        {
            try
            {
                // Web and Push messages go only to the current sinks; they are not stored for
                // replay.
                if (category != Category.Web && category != Category.Push)
                {
                    lock (_messages)
                    {
                        _messages.Enqueue(xMessage);

                        // Removes one old entry whenever the count passes 5000, so the history
                        // holds at most 5000 messages and the newest are kept.
                        if (_messages.Count > _maxMessages)
                            _messages.Dequeue();
                    }
                }

                lock (_loggers)
                {
                    foreach (IXTraceLogger logger in _loggers)
                    {
                        if (logger.IgnoreWebMessages && category == Category.Web)
                            continue;
                        if (logger.IgnorePushMessages && category == Category.Push)
                            continue;
                        if (logger.IgnoreDebugLog && (category == Category.PushTime || category == Category.PushBook))
                            continue;
                        // A sink that accepts push traffic receives nothing but Push messages.
                        if (!logger.IgnorePushMessages && category != Category.Push)
                            continue;

                        // Debug-enabled FileLoggers are restricted to their own Category. Other
                        // sink types with debug enabled get every category that passed the checks
                        // above.
                        if (!logger.IgnoreDebugLog && logger is FileLogger)
                        {
                            FileLogger l = (FileLogger)logger;
                            if (category != l.Category)
                                continue;
                        }
                        logger.LogMessage(xMessage);
                    }
                }
            }
            catch { }
        }

        public static string GetString(NameValueCollection coll)
        {
            StringBuilder builder = new StringBuilder();
            foreach (string k in coll.AllKeys)
            {
                // Writes one line per key in the form "key"="value". A key with several values
                // shows them joined by commas through the collection's indexer.
                builder.AppendLine(string.Format("\"{0}\"=\"{1}\"", k, coll[k]));
            }
            return builder.ToString();
        }

        private static bool _tracePushTraffic = false;
        private static bool _traceWebTraffic = false;
        private static bool _traceDebugTraffic = false;
        /// <summary>
        /// The default is the most verbose mode, so all three levels are written until TraceMode is
        /// changed.
        /// </summary>
        private static TraceMode _traceMode = TraceMode.Verbose;
        /// <summary>
        /// The initial capacity of 7000 is above the 5000 cap, so the queue never has to grow.
        /// </summary>
        private static readonly Queue<XTraceMessage> _messages = new Queue<XTraceMessage>(7000);
        private static readonly int _maxMessages = 5000;
        private static readonly List<IXTraceLogger> _loggers = new List<IXTraceLogger>();
    }
}
