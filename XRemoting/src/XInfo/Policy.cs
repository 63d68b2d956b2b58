/*
 * Internal enumerations of comparison operators and supported field types for XInfo.
 */
using System;

namespace XRemoting.XInfo {
	internal enum ComparisonOperators {
		Equal,
		BeginFor,
		Contain,
		Minor,
		Major,
		MinorOrEqual,
		MajorOrEqual,
		NotEqual,
		IsNull
	}

	internal enum SupportedFieldTypes {
		String,
		Int,
		Float,
		Date,
		Time,
		FullDate
	}
}
