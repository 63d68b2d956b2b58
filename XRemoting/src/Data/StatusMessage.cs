/*
 * Read-only holder for a status message's key, subject, text and time offset, filled once by the
 * internal constructor; the subject is visible only inside the assembly. The fields start as empty
 * strings and a zero TimeSpan, but the constructor overwrites all four with whatever it receives,
 * null included.
 */
using System;

namespace XRemoting.Data
{
    public class StatusMessage
    {
        private string _msgKey = "";
        #region Properties
        public string MsgKey
        {
            get { return _msgKey; }
        }
        private string _msgSubject = "";
        internal string MsgSubject
        {
            get { return _msgSubject; }
        }
        private TimeSpan _msgTime = new TimeSpan();
        public TimeSpan MsgTime
        {
            get { return _msgTime; }
        }
        private string _msgText = "";
        public string MsgText
        {
            get { return _msgText; }
        }
        #endregion

        #region Ctor
        internal StatusMessage(string msgKey, string msgSubject, string msgText, TimeSpan msgTime)
        {
            _msgKey = msgKey;
            _msgSubject = msgSubject;
            _msgText = msgText;
            _msgTime = msgTime;
        }
        #endregion

    }
}
