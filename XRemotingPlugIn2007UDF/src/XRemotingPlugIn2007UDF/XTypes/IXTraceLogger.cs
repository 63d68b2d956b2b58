/*
 * Defines the contract XTrace uses to pass trace messages to a sink, with per-sink switches to
 * skip web, push and debug traffic. Also declares a flag set of event kinds and the ordered trace
 * verbosity levels.
 */
using System;

namespace XRemotingPlugIn2007UDF.XTypes
{
    public interface IXTraceLogger
    {
        void LogMessage(XTraceMessage message);
        void Destroy();
        bool IgnoreWebMessages { get; }
        bool IgnorePushMessages { get; }
        bool IgnoreDebugLog { get; }
    }

    [Flags]
    public enum LogEventTypes
    {
        None = 0,
        Warning = 1,
        Error = 2,
        Notify = 4,
        Timeline = 8,
        Command = 16,
        Heartbeat = 32,
        Answer = 64,
        Debug = 128,
        /// <summary>
        /// The sum of the eight single-bit flags, 1 through 128.
        /// </summary>
        All = 255,
    }

    /// <summary>
    /// Trace Mode
    /// </summary>
    public enum TraceMode
    {
        /// <summary>
        /// The order matters: XTrace compares modes with "&lt;", so Exceptions (0) is the least
        /// verbose and Verbose (2) the most.
        /// </summary>
        [ System.Xml.Serialization.XmlEnum( Name="Exceptions" )] Exceptions,
        [ System.Xml.Serialization.XmlEnum( Name="PrincipalEvents" )] PrincipalEvents,
        [ System.Xml.Serialization.XmlEnum( Name="Verbose" )] Verbose,
    }
}
