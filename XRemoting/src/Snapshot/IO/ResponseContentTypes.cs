/*
 * Response content kinds; on Error, callers throw Data as XRemotingServerException.
 */
namespace XRemoting.Snapshot.IO {
	public enum ResponseContentTypes {
		Snapshot,
		KeyValue,
		Table,
		Error
	}
}
