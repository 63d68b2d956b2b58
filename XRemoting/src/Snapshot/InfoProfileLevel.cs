/*
 * Internal enumeration of three information profile levels for snapshot rows.
 */
namespace XRemoting.Snapshot {
	internal enum InfoProfileLevel {
		Delay,
		RealTime,
		Disabled
	}
}
