/*
 * Splits symbols such as "PRICE:MI_ABC.Last": GetService parses the text before the last ':' as a
 * service, GetFullInstr returns "MI_ABC.Last" and GetElement returns "Last".
 */
using System;

using XRemotingPlugIn2007.XTypes;

namespace XTypes
{
    public class StringUtils
    {
        public static ZenvirelServices GetService(string fullCode)
        {
            try
            {
                int i = fullCode.LastIndexOf(":");
                return (ZenvirelServices)Enum.Parse(typeof(ZenvirelServices), fullCode.Substring(0, i));
            }
            catch
            {
                // Reached when there is no ':' or the text is not a service name.
                return ZenvirelServices.NO_SERVICE;
            }
        }

        public static string GetFullInstr(string fullCode)
        {
            int i = fullCode.LastIndexOf(":");
            return fullCode.Substring(i + 1);
        }

        public static string GetElement(string fullCode)
        {
            int i = fullCode.LastIndexOf(".");
            return fullCode.Substring(i + 1);
        }
    }
}
