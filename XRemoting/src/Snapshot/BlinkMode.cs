/*
 * Internal enumeration of three blink modes for the snapshot layer.
 */
namespace XRemoting.Snapshot {
	internal enum BlinkMode {
		NoBlink,
		Variation,
		AlwaysBlink
	}
}
