/*
 * Holds a security's stock, market and optional push codes as settable properties, and renders
 * them either as an underscore-joined string or as a primary key built from stock and market
 * codes.
 */
namespace XRemoting.Data
{
    /// <summary>
    /// 证券唯一标识类
    /// </summary>
    public class InstrumentKey
	{
		private string stockCode;
		private string marketCode;
		private string pushCode;
		internal InstrumentKey()
		{
		}

		public InstrumentKey(string stockCodeParam,string marketCodeParam,string pushCodeParam)
		{
			stockCode=stockCodeParam;
			marketCode=marketCodeParam;
			pushCode=pushCodeParam;			
		}

		/// <summary>
		/// Leaves the push code null, so ToString ends with a bare underscore: market SH and stock
		/// 600000 give "SH_600000_".
		/// </summary>
		public InstrumentKey(string stockCodeParam,string marketCodeParam)
			:this(stockCodeParam,marketCodeParam,null)
		{
			
		}

		/// <summary>
		/// 证券代码
		/// </summary>
		public string StockCode
		{
			get
			{
				return stockCode;
			}
			set
			{
				stockCode=value;
			}
		}

		/// <summary>
		/// 市场代码
		/// </summary>
		public string MarketCode
		{
			get
			{
				return marketCode;
			}
			set
			{
				marketCode=value;
			}
		}

		/// <summary>
		/// 推送代码
		/// </summary>
		public string PushCode
		{
			get
			{
				return pushCode;
			}
			set
			{
				pushCode=value;
			}
		}

		/// <summary>
		/// 证券推送代码作为字符串返回
		/// </summary>
		/// <returns>mktCode_stkCode_pushCode</returns>
		public override string ToString()
		{			
			return string.Format("{0}_{1}_{2}",marketCode,stockCode,pushCode);
		}

		/// <summary>
		/// The push code is not passed, so keys that differ only in push code give the same primary
		/// key.
		/// </summary>
		internal string GetPKey()
		{
			return XRemoting.XInfo.XInfoCulture.GeneratePrimaryKey(this.stockCode,this.marketCode);
		}

	}
}
