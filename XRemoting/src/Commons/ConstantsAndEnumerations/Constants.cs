/*
 * Holds shared format strings, separator characters and table names as internal constants, so only
 * code in the same assembly can reference them.
 */
namespace XRemoting.Commons.ConstantsAndEnumerations
{
    class Constants
    {
        internal const string DB_DATE_FORMAT = "yyyyMMdd";
        internal const string FILLER_DB_DATE_FORMAT = "000000000";
        internal const char FE_DATE_SEPARATOR = '/';
        internal const char FE_TIME_SEPARATOR = ':';
        internal const char FE_TIME_MSEC_SEPARATOR = '.';
        /// <summary>
        /// Uses 24-hour hours, and the ff part keeps two fraction-of-second digits, matching
        /// FE_TIME_MSEC_SEPARATOR.
        /// </summary>
        internal const string FE_SHORT_TIME_PATTERN = "HH:mm:ss.ff";


        internal const string ADEQUACY_TABLE = "ADEQUACY_TABLE";
        internal const string ORDER_QUANTITIES_TABLE = "ORDER_QUANTITIES_TABLE";
        internal const string CALCULATE_AMOUNT_TABLE = "CALCULATE_AMOUNT_TABLE";

    }
}
