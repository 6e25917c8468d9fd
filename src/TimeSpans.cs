using System;

namespace TimeSpan1 {
	// The range kinds that TimeSpanBase offers, in the order its list shows them.
	public enum TimeSpans {
		All,
		MostRecent,
		Today,
		ThisWeek,
		ThisMonth,
		ThisYear,
		Day,
		Week,
		Month,
		Year,
		Custom
	}
}
