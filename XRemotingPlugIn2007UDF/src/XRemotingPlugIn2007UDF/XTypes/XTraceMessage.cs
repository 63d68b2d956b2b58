/*
 * Defines the trace categories and the immutable record that XTrace creates for each trace call,
 * holding the time, thread, calling class and method, text and category. ToString turns a record
 * into one log line. The push-related categories give only the bare text, and the others get a
 * fixed-width header before the text.
 */
using System;
using System.Threading;
using System.Diagnostics;
using XRemotingPlugIn2007UDF;

namespace XRemotingPlugIn2007UDF.XTypes
{
    /// <summary>
    /// Trace Category
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// Traces errors in code.
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="Error" )] Error,
        /// <summary>
        /// Traces just some milestones in code execution.
        /// </summary>        
        [ System.Xml.Serialization.XmlEnum( Name="Event" )] Event,
        /// <summary>
        /// Traces a lot of information about code executed.
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="Verbose" )] Verbose,
        /// <summary>
        /// Traces send and receive information from Web Service.
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="Web" )] Web,
        /// <summary>
        /// Traces Push Messages 
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="Push" )] Push,
        /// <summary>
        /// Traces Push timing messages 
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="PushTime" )] PushTime,
        /// <summary>
        /// Traces Push book messages 
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="PushBook" )] PushBook,
    }

    /// <summary>
    /// Every field is set once in the constructor and exposed read-only, so a record can be shared
    /// between the pool thread, the history queue and several sinks.
    /// </summary>
    public class XTraceMessage
    {
        private readonly DateTime _timeStamp;
        private readonly int _threadId;
        private readonly string _threadName;
        private readonly string _className;
        private readonly string _methodName;
        private readonly string _message;
        private readonly Category _category;


        /// <summary>
        /// TimeStamp.
        /// </summary>
        public DateTime TimeStamp
        {
            get 
            {
                return _timeStamp;
            }
        }
        /// <summary>
        /// ThreadId.
        /// </summary>
        public int ThreadId
        {
            get
            {
                return _threadId;
            }
        }
        /// <summary>
        /// ThreadName.
        /// </summary>
        public string ThreadName
        {
            get
            {
                return _threadName;
            }
        }
        /// <summary>
        /// ClassName.
        /// </summary>
        public string ClassName
        {
            get
            {
                return _className;
            }
        }
        /// <summary>
        /// MethodName.
        /// </summary>
        public string MethodName
        {
            get
            {
                return _methodName;
            }
        }
        /// <summary>
        /// Message.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
        }
        /// <summary>
        /// TraceLevel.
        /// </summary>
        public Category TraceLevel
        {
            // The record's Category, which XTrace's per-sink filters compare against.
            get
            {
                return _category;
            }
        }

        /// <summary>
        /// Internal, so only this assembly creates records. Null strings are replaced here, so
        /// ToString can pad and cut them without null checks.
        /// </summary>
        internal XTraceMessage(DateTime timeStamp, int threadId, string threadName, string className,
                       string methodName, string message, Category category)
        {
            _timeStamp = timeStamp;
            _threadId = threadId;
            // A thread without a name, such as a pool thread, has a null Name and is shown as "Not
            // Named Thread".
            _threadName = threadName != null ? threadName : "Not Named Thread";
            _className = className != null ? className : string.Empty;
            _methodName = methodName != null ? methodName : string.Empty;
            _message = message != null ? message : string.Empty;
            _category = category;  
        }

        public override string ToString()
        {
            // Push, PushTime and PushBook lines carry no header, so those files hold only the
            // messages themselves.
            if (TraceLevel == Category.Push || TraceLevel == Category.PushBook || TraceLevel == Category.PushTime)
                return _message;

            // PadRight only adds spaces, so the category column is at least 8 characters wide;
            // "PushBook" is exactly 8. The thread, class and method columns are padded and then
            // cut to exactly 30 characters. For example, "Not Named Thread(Id=12)" is 23
            // characters and gets 7 spaces, while longer class names lose everything past the 30th
            // character.
            return string.Format("{0} {1} {2} {3} {4} {5}", _category.ToString().PadRight(8)
                                                          , _timeStamp.ToString("yyyyMMdd HH:mm:ss.fff")
                                                          , string.Format("{0}(Id={1})", _threadName, _threadId).PadRight(30).Substring(0, 30)
                                                          , _className.PadRight(30).Substring(0, 30)
                                                          , _methodName.PadRight(30).Substring(0, 30)
                                                          , _message);
        }
    }
}
