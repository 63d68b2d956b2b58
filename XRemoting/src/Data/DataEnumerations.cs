/*
 * Public enumerations that callers pass to or read from the library, covering searches, family
 * loading, orders, trading phases and queued messages. Most are numbered from zero in declaration
 * order, while ErrorLevelType and PhaseType set explicit values.
 */
namespace XRemoting.Data {
	public enum AfterHourEnum {
		AllSession,
		DaySession,
		EveningSession
	}

	public enum ErrorLevelType {
		Undefined = -1,
		Ready = 0,
		Warning = 1,
		Error = 2,
		Executed = 3
	}

	public enum LoadFamilyModeEnum {
		MacroGroup,
		Family,
		SubFamily,
		Classes
	}

	/// <summary>
	/// Session queues SnapshotStart, then one SnapshotUpdate per snapshot row, then SnapshotEnd,
	/// and turns each matching pushed event into a RefreshUpdate.
	/// </summary>
	public enum MessageTypes {
		SnapshotUpdate,
		RefreshUpdate,
		SnapshotStart,
		SnapshotEnd,
		Error
	}

	public enum OperationTypeEnum {
		AllType,
		Buy,
		Sell
	}

	public enum OrderParameters {
		NO_PARAMETER,
		EOC,
		EQM,
		ECO,
		TON,
		VSD,
		VAC,
		ATO,
		GFA
	}

	public enum OrderSignType {
		Buy,
		Sell
	}

	public enum OrderType {
		Limited,
		Market
	}

	public enum PhaseType {
		AperturaContinuaChiusura = 134,
		Apertura = 10,
		NegoziazioneContinua = 30,
		Chiusura = 40,
		NegoziazioneAfterHour = 70
	}

	public enum SearchModeEnum {
		Equal,
		StartWith,
		Contain
	}

	public enum SearchTypeEnum {
		Description,
		Symbol,
		ISIN
	}
}
