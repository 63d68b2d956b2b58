/*
 * Internal enumeration of column scopes: hidden, visible and array forms.
 */
using System;

namespace XRemoting.Snapshot {

	internal enum ColumnScope {
		Hidden,
		Visible,
		Array,
		HiddenArray
	}
}
