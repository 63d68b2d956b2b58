/*
 * Collects the parameters of an instrument search: market, search text, what to match against, how
 * to match and which session to use. The constructor sets defaults for the three enum values, and
 * Market and Text2Search start out null.
 */
using XRemoting;
using XRemoting.Commons;
using XRemoting.Commons.ConstantsAndEnumerations;
using XRemoting.Snapshot;

namespace XRemoting.Data
{
    public class SearchFilter
    {
        string _market;
        string _text2Search;
        SearchTypeEnum _searchType;
        SearchModeEnum _searchMode;
        AfterHourEnum _afterHour;

        #region Public Methods & Properties

        public string Market
        {
            get { return _market; }
            set { _market = value; }
        }

        public string Text2Search
        {
            get { return _text2Search; }
            set { _text2Search = value; }
        }

        public SearchTypeEnum SearchType
        {
            get { return _searchType; }
            set { _searchType = value; }
        }

        public SearchModeEnum SearchMode
        {
            get { return _searchMode; }
            set { _searchMode = value; }
        }

        public AfterHourEnum AfterHour
        {
            get { return _afterHour; }
            set { _afterHour = value; }
        }

        #endregion

        /// <summary>
        /// Unless the caller changes them, a search matches descriptions that start with the text,
        /// across the whole session.
        /// </summary>
        public SearchFilter()
        {
            this._searchType = SearchTypeEnum.Description;
            this._searchMode = SearchModeEnum.StartWith;
            this._afterHour = AfterHourEnum.AllSession;
        }
    }
}
