/*
 * Carries an error message reported by the server as an ApplicationException.
 */
using System;

namespace XRemoting.Snapshot.IO
{
    public class XRemotingServerException : ApplicationException
    {
        public XRemotingServerException(string message)
            : base(message)
        {
        }
    }
}
