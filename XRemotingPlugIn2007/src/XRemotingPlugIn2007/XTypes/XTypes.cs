/*
 * Enumerations name the fields of quote records and the subset of those fields used when
 * subscribing. The Book, Price and ExtendedBook enums share the same first eight members,
 * StockCode through STATUS. Each ToSubscribe enum drops the first six of those and starts at
 * PHASE, so equal names have integer values six apart.
 */
namespace XRemotingPlugIn2007.XTypes {
    /// <summary>
    /// NO_SERVICE is the last member, value 3, after the three named services.
    /// </summary>
    public enum ZenvirelServices {PRICE, BOOK, EXTENDEDBOOK, NO_SERVICE  }
    /// <summary>
    /// Levels are grouped by kind, not by level: BID_NUMBER_1..5 are 8..12, BID_QTY_1..5 are
    /// 13..17, BID_PRICE_1..5 are 18..22, then the ask side starts at ASK_NUMBER_1 = 23, giving 38
    /// members.
    /// </summary>
    public enum Book {
        StockCode, MarketCode, PushCode, InfoProfile, IsPushEnabled, BookLevels, PHASE, STATUS,
        BID_NUMBER_1, BID_NUMBER_2, BID_NUMBER_3, BID_NUMBER_4, BID_NUMBER_5, BID_QTY_1, BID_QTY_2, BID_QTY_3,
        BID_QTY_4, BID_QTY_5, BID_PRICE_1, BID_PRICE_2, BID_PRICE_3, BID_PRICE_4, BID_PRICE_5,
        ASK_NUMBER_1, ASK_NUMBER_2, ASK_NUMBER_3, ASK_NUMBER_4, ASK_NUMBER_5, ASK_QTY_1, ASK_QTY_2, ASK_QTY_3,
        ASK_QTY_4, ASK_QTY_5, ASK_PRICE_1, ASK_PRICE_2, ASK_PRICE_3, ASK_PRICE_4, ASK_PRICE_5
    }
    /// <summary>
    /// Value fields begin at OPEN_QUANTITY = 8 and end at TREND = 22, giving 23 members.
    /// </summary>
    public enum Price {
        StockCode, MarketCode, PushCode, InfoProfile, IsPushEnabled, BookLevels, PHASE, STATUS, OPEN_QUANTITY,
        OPEN_PRICE, VARIATION_OPEN_PRICE, IMBALANCE, LAST, VOLUME, COUNTERVALUE, CONTRACTS, VARIATION,
        MAX_PRICE, MIN_PRICE, TIME_LAST, BID_PRICE_1, ASK_PRICE_1, TREND
    }
    /// <summary>
    /// Same layout as Book with ten levels per kind, so ASK_NUMBER_1 = 38 and ASK_PRICE_10 = 67.
    /// </summary>
    public enum ExtendedBook {
        StockCode, MarketCode, PushCode, InfoProfile, IsPushEnabled, BookLevels, PHASE, STATUS,
        BID_NUMBER_1, BID_NUMBER_2, BID_NUMBER_3, BID_NUMBER_4, BID_NUMBER_5, BID_NUMBER_6, BID_NUMBER_7,
        BID_NUMBER_8, BID_NUMBER_9, BID_NUMBER_10, BID_QTY_1, BID_QTY_2, BID_QTY_3,
        BID_QTY_4, BID_QTY_5, BID_QTY_6, BID_QTY_7, BID_QTY_8, BID_QTY_9, BID_QTY_10, BID_PRICE_1, BID_PRICE_2, BID_PRICE_3, BID_PRICE_4, BID_PRICE_5,
        BID_PRICE_6, BID_PRICE_7, BID_PRICE_8, BID_PRICE_9, BID_PRICE_10,
        ASK_NUMBER_1, ASK_NUMBER_2, ASK_NUMBER_3, ASK_NUMBER_4, ASK_NUMBER_5, ASK_NUMBER_6, ASK_NUMBER_7, ASK_NUMBER_8, ASK_NUMBER_9,
        ASK_NUMBER_10, ASK_QTY_1, ASK_QTY_2, ASK_QTY_3,
        ASK_QTY_4, ASK_QTY_5, ASK_QTY_6, ASK_QTY_7, ASK_QTY_8, ASK_QTY_9, ASK_QTY_10, ASK_PRICE_1, ASK_PRICE_2, ASK_PRICE_3, ASK_PRICE_4, ASK_PRICE_5,
        ASK_PRICE_6, ASK_PRICE_7, ASK_PRICE_8, ASK_PRICE_9, ASK_PRICE_10
    }
    /// <summary>
    /// PHASE is 0 here but 6 in Price, so cast by name or offset by six, never directly.
    /// </summary>
    public enum PriceToSubscribe {
        PHASE, STATUS, OPEN_QUANTITY,
        OPEN_PRICE, VARIATION_OPEN_PRICE, IMBALANCE, LAST, VOLUME, COUNTERVALUE, CONTRACTS, VARIATION,
        MAX_PRICE, MIN_PRICE, TIME_LAST, BID_PRICE_1, ASK_PRICE_1, TREND
    }
    /// <summary>
    /// BID_NUMBER_1 is 2 here against 8 in ExtendedBook, the same six-value offset.
    /// </summary>
    public enum ExtendedBookToSubscribe {
         PHASE, STATUS,
        BID_NUMBER_1, BID_NUMBER_2, BID_NUMBER_3, BID_NUMBER_4, BID_NUMBER_5, BID_NUMBER_6, BID_NUMBER_7,
        BID_NUMBER_8, BID_NUMBER_9, BID_NUMBER_10, BID_QTY_1, BID_QTY_2, BID_QTY_3,
        BID_QTY_4, BID_QTY_5, BID_QTY_6, BID_QTY_7, BID_QTY_8, BID_QTY_9, BID_QTY_10, BID_PRICE_1, BID_PRICE_2, BID_PRICE_3, BID_PRICE_4, BID_PRICE_5,
        BID_PRICE_6, BID_PRICE_7, BID_PRICE_8, BID_PRICE_9, BID_PRICE_10,
        ASK_NUMBER_1, ASK_NUMBER_2, ASK_NUMBER_3, ASK_NUMBER_4, ASK_NUMBER_5, ASK_NUMBER_6, ASK_NUMBER_7, ASK_NUMBER_8, ASK_NUMBER_9,
        ASK_NUMBER_10, ASK_QTY_1, ASK_QTY_2, ASK_QTY_3,
        ASK_QTY_4, ASK_QTY_5, ASK_QTY_6, ASK_QTY_7, ASK_QTY_8, ASK_QTY_9, ASK_QTY_10, ASK_PRICE_1, ASK_PRICE_2, ASK_PRICE_3, ASK_PRICE_4, ASK_PRICE_5,
        ASK_PRICE_6, ASK_PRICE_7, ASK_PRICE_8, ASK_PRICE_9, ASK_PRICE_10
    }
}
