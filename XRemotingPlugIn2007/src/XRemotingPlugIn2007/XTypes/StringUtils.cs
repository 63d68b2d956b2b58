using System;

namespace XRemotingPlugIn2007.XTypes
{
    public class StringUtils
    {
        /// <summary>
        /// Restituisce il codice del servizio attivo nella ricerca
        /// </summary>
        static public ZenvirelServices GetService(string fullCode)
        {
            try
            {
                int pos = fullCode.LastIndexOf(":");
                // Everything before the last colon is parsed as the service name, with
                // case-sensitive matching. If there is no colon or the name is unknown, the result
                // is NO_SERVICE.
                return (ZenvirelServices)Enum.Parse(typeof(ZenvirelServices), fullCode.Substring(0,pos));
            }
            catch{
                return ZenvirelServices.NO_SERVICE;
            }
        }

        /// <summary>
        /// Restituisce il codice completo dello strumento
        /// </summary>
        static public string GetFullInstr(string fullCode)
        {
            // Takes the text after the last colon; with no colon, pos is -1 and the whole string
            // is returned. For "PRICE:X.LAST" this gives "X.LAST".
            int pos = fullCode.LastIndexOf(":");
            return fullCode.Substring(pos + 1);
        }

        /// <summary>
        /// Restituisce il codice dell'elemento associato
        /// </summary>
        static public string GetElement(string fullCode)
        {
            // Takes the text after the last dot; with no dot, the whole string is returned. For
            // "PRICE:X.LAST" this gives "LAST".
            int pos = fullCode.LastIndexOf(".") + 1;
            return fullCode.Substring(pos);
        }

    }
}
