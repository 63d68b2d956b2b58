/*
 * Keeps rows in list order plus two lookup dictionaries: one keyed by the primary key XInfoCulture
 * builds from stock and market code, and one keyed by push code. The hiding Add and Remove keep
 * all three in step. Base List<Row> members, or these two methods called through a List<Row>
 * reference, change the list without updating the dictionaries.
 */
using System.Collections.Generic;
using XRemoting.XInfo;

namespace XRemoting.Snapshot
{
    class RowList : List<Row>
    {
        private readonly Dictionary<string, Row> index = new Dictionary<string, Row>();
        private readonly Dictionary<string, Row> pushIndex = new Dictionary<string, Row>();

        public new void Add(Row item)
        {
            string primaryKey = XInfoCulture.GeneratePrimaryKey(item.StockCode, item.MarketCode);
            // With duplicate keys the first row added stays indexed, and later rows exist only in
            // the list.
            if (!index.ContainsKey(primaryKey))
                index.Add(primaryKey, item);
            // Rows with no push code can be found only by primary key.
            if(!string.IsNullOrEmpty(item.PushCode) && !pushIndex.ContainsKey(item.PushCode))
                pushIndex.Add(item.PushCode, item);
            base.Add(item);
        }

        public new void Remove(Row item)
        {
            string primaryKey = XInfoCulture.GeneratePrimaryKey(item.StockCode, item.MarketCode);
            // An index entry is dropped only when it points to this row, not to another row
            // with the same key.
            if (index.ContainsKey(primaryKey) && index[primaryKey] == item)
                index.Remove(primaryKey);
            // The same rule applies to push codes. Removing the indexed row of a duplicated key
            // leaves that key unindexed, so lookups return null even though another row with that
            // key remains in the list.
            if (!string.IsNullOrEmpty(item.PushCode) && pushIndex.ContainsKey(item.PushCode) && pushIndex[item.PushCode] == item)
                pushIndex.Remove(item.PushCode);
            base.Remove(item);
        }

        public Row GetByMarketCodeStockCode(string stockCode, string marketCode)
        {
            var primaryKey = XInfoCulture.GeneratePrimaryKey(stockCode, marketCode);
            return index.ContainsKey(primaryKey) ? index[primaryKey] : null;
        }

        public Row GetByPushCode(string pushCode)
        {
            // A null pushCode makes the dictionary throw ArgumentNullException.
            return pushIndex.ContainsKey(pushCode) ? pushIndex[pushCode] : null;
        }
    }
}
