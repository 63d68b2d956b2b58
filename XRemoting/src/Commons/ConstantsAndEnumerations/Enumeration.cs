/*
 * Declares an empty internal class and the ServiceNames enumeration of seven members.
 */
namespace XRemoting.Commons.ConstantsAndEnumerations {
	internal class Enumeration {

	}

	internal enum ServiceNames {
		TradingEnabled,
		SidEnabled,
		SmdEnabled,
		LeverageMultidayEnabled,
		LeverageIntradayEnabled,
		Scalper,
		GbsStyleDisabled
	}

}
