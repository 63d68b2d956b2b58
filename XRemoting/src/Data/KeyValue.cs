namespace XRemoting.Data
{
    /// <summary>
    /// Coppia chiave valore
    /// </summary>
    public class KeyValue
    {
        /// <summary>
        /// Chiave
        /// </summary>
        public string Key { get { return _key; } }
        /// <summary>
        /// Valore associato alla chiave
        /// </summary>
        public string Value { get { return _value; } }

        /// <summary>
        /// Start empty, but the constructor overwrites them, so a null argument leaves them null.
        /// </summary>
        private string _key = "";
        private string _value = "";

        public KeyValue(string keyParam, string valueParam)
        {
            _key = keyParam;
            _value = valueParam;
        }

        /// <summary>
        /// Returns only the value, so a list bound to KeyValue items displays the description
        /// rather than the key.
        /// </summary>
        public override string ToString()
        {
            return _value;
        }
    }
}
