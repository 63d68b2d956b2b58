/*
 * Enumerations of subscription update modes and queue policy types.
 */
namespace XRemoting.Flow {
	public enum SubscribeUpdateModes {
		Snapshot,
		Refresh,
		SnapshotAndRefresh
	}

	public enum QueuePolicyType {
		NeverDiscard,
		DiscardOldest,
		DiscardNewest
	}

}
