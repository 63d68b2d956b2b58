/*
 * Two immutable holders: PushInfo pairs a push service with its tag, and OrderMessage pairs a
 * message text with its error level; both are set only in their constructors and exposed through
 * read-only properties.
 */
using XRemoting.Push;
namespace XRemoting.Data
{
    class PushInfo
    {
        public PushInfo(SupportedClientServices serviceParam, string tagParam)
        {
            service = serviceParam;
            tag = tagParam;
        }
        private readonly SupportedClientServices service;

        public SupportedClientServices Service
        {
            get { return service; }
        }

        private readonly string tag;

        public string Tag
        {
            get { return tag; }
        }
    }
    public class OrderMessage
    {
        private string _Message;
        private ErrorLevelType _ErrorLevel;

        public string Message
        {
            get { return _Message; }
        }

        public ErrorLevelType ErrorLevel
        {
            get { return _ErrorLevel; }
        }

        /// <summary>
        /// Neither argument is checked, so a null message is kept as given.
        /// </summary>
        public OrderMessage(string message, ErrorLevelType errorLevel)
        {
            _Message = message;
            _ErrorLevel = errorLevel;
        }
    }
}
