using System;

namespace TimeSpan1 {
	// Raised by TimeSpanBase.OnTimeChanged when a committed window moves.
	public delegate void TimeChangedEventHandler(Object sender, EventArgs e);
}
