/*
 * Subscription kinds, numbered in three blocks starting at 0, 100 and 200.
 */
namespace XRemoting.Flow {
	public enum SubscriptionType {
		Anagraphy,
		Price,
		Book,
		ExtendedBook,
		Closure,
		Search,
		Message,
		VirtualMessage,
		TradeExecutions = 100,
		Series,
		OrderStatus = 200,
		Portfolio,
		ProfitLoss,
		VirtualOrderStatus
	}

}
