/*
 * Parses a raw server reply of the form "<type number>~\r\n<payload>" into a ResponseContentTypes
 * value and a payload object. The payload becomes a SnapshotResponse for snapshots, stays the raw
 * string for key/value replies, or becomes an XRemotingServerException built from an error
 * snapshot. GetSimpleNameValueResponse then reads a key/value payload line by line into a
 * NameValueCollection.
 */
using System;
using System.Collections.Specialized;
namespace XRemoting.Snapshot.IO
{
    internal class XRemotingResponse
    {
        private const string TYPE_CONTENT_SEPARATOR = "~\r\n";
        public const string LVL0_SEPARATOR = "|";
        public const string LVL1_SEPARATOR = "#";
        public const string LVL2_SEPARATOR = "~";
        public const string LINE_SEPARATOR = "\r\n";
        private readonly ResponseContentTypes type;
        private readonly object data;

        public XRemotingResponse(string buffer)
        {
            // The first "~\r\n" splits the type from the payload; the text before it must parse as
            // an int, or int.Parse throws.
            int separatorPosition = buffer.IndexOf(TYPE_CONTENT_SEPARATOR);
            if (separatorPosition == -1)
                throw new ApplicationException("Server response malformed");
            type = (ResponseContentTypes)int.Parse(buffer.Substring(0, separatorPosition));
            // Skips the three separator characters, so a reply of "N~\r\nA|1" gives type text "N"
            // and payload "A|1".
            string sData = buffer.Substring(separatorPosition + 3);
            switch (type)
            {
                case ResponseContentTypes.Snapshot:
                    data = new SnapshotResponse(sData, 0);
                    break;
                case ResponseContentTypes.KeyValue:
                    data = sData;
                    break;
                case ResponseContentTypes.Table:
                    throw new ApplicationException("Unsopperted response type");
                case ResponseContentTypes.Error:
                    // The exception is stored as Data, not thrown, so callers must check Type or
                    // Data to see the error.
                    SnapshotResponse r = new SnapshotResponse(sData, 0);
                    data = new XRemotingServerException(r.ErrorMessage);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public object Data
        {
            get { return data; }
        }
        public ResponseContentTypes Type
        {
            get { return type; }
        }

        public NameValueCollection GetSimpleNameValueResponse()
        {
            NameValueCollection nvc = new NameValueCollection();
            string[] rowsArray = data.ToString().Split(new string[] { LINE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
            char colSeparator = '|';
            int separatorIndex;
            foreach (string row in rowsArray)
            {
                // Splits at the first '|' only, so "A|1|2" yields key "A" and value "1|2"; rows
                // without '|' are dropped, and NameValueCollection merges values of repeated keys.
                separatorIndex = row.IndexOf(colSeparator);
                if (separatorIndex > -1)
                    nvc.Add(row.Substring(0, separatorIndex), row.Substring(separatorIndex + 1));
            }
            return nvc;
        }
    }
}
