using System;

namespace TimeSpan1 {
	// A window and its range kind, as read from and written back to TimeSpanBase.SaveValue.
	public struct TimeSpanSavedValue {
		public DateTime Start;
		public DateTime End;
		public TimeSpans Range;
	}
}
