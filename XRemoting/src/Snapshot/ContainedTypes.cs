namespace XRemoting.Snapshot {
	/// <summary>
	/// The list of the the known contained type by RESPONSE
	/// </summary>
	public enum ContainedTypes {
		/// <summary>
		/// Values are explicit codes; keep them unchanged when adding members.
		/// </summary>
		EMPTY = 0,
		EMPTY_ANAG = 1,
		EMPTY_CURR = 2,
		FCK = 3,
		DSC = 4,
		PRC = 5,
		VAR = 6,
		CUR = 7,
		TXT = 8,
		TXTM424 = 9,
		TXTM427 = 10,
		INT = 11,
		DTE = 12,
		TND = 13,
		/// <summary>
		/// volume in Lot
		/// </summary>
		TCK = 14,
		/// <summary>
		/// volume in Share
		/// </summary>
		RSK = 15,
		DBDATE = 16,
		DBTIME = 17,
		DBDATETIME = 18
	};
}
