/*
 * Keeps a date-time window, shown in two pickers, in step with a list of range kinds and a pair of
 * previous and next buttons. Every change runs inside nested BeginUpdate and EndUpdate calls. Only
 * the outermost EndUpdate checks that start is not after end, raises OnTimeChanged when the window
 * differs from the saved pair, and records the new saved pair. Setters called from code suppress
 * the event, while list choices, arrow clicks and committed picker edits raise it. The stored kind
 * decides how the arrows step, how an edited start moves the end, and how ToString describes the
 * window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TimeSpan1 {
	public partial class TimeSpanBase  {

		#region " Windows Form Designer generated code "

				private ToolTip toolTip1;
				private TimeSpans selectedTime;
				private TimeChangedEventHandler timeChanged;
				private System.Windows.Forms.Control parent;
				/// <summary>
				/// Only one pair of buttons is set: the Button pair by one constructor, the
				/// ToolStripButton pair by the other. The pair left unset stays null, and the
				/// tooltip and enable code test it before use.
				/// </summary>
				private System.Windows.Forms.Button DecrFrom;
				private System.Windows.Forms.Button IncrTo;
				private System.Windows.Forms.ToolStripButton TsDecrFrom;
				private System.Windows.Forms.ToolStripButton TsIncrTo;
				private System.Windows.Forms.DateTimePicker ToDate;
				private System.Windows.Forms.DateTimePicker FromDate;
				private System.Windows.Forms.ComboBox comboBox1;

		public TimeSpanBase(System.Windows.Forms.Control Parent,System.Windows.Forms.DateTimePicker FromDatePicker,System.Windows.Forms.DateTimePicker ToDatePicker,System.Windows.Forms.ToolStripButton DecrFromButton,System.Windows.Forms.ToolStripButton IncrToButton,System.Windows.Forms.ComboBox SelectTimeBox,ToolTip ToolTip)
			: base() {
			toolTip1=ToolTip;
			parent = Parent;
			TsDecrFrom = DecrFromButton;
			TsIncrTo = IncrToButton;
			ToDate = ToDatePicker;
			FromDate = FromDatePicker;
			comboBox1 = SelectTimeBox;
			timeChanged = null;
			// Runs only after the controls are stored, because it hooks events on the pickers and
			// the list and fills the list.
			InitializeComponent();
			TsDecrFrom.Click+=new EventHandler(MoveBackwards);
			TsIncrTo.Click+=new EventHandler(MoveForwards);
			// The pickers start at their full limits, so the initial window is everything the
			// control can show. The update records them as the saved pair.
			BeginUpdate();
			FromDate.Value = DateTimePicker.MinimumDateTime;
			ToDate.Value = DateTimePicker.MaximumDateTime;
			EndUpdate(true);
		}

		/// <summary>
		/// Same steps as the ToolStripButton constructor; here the tooltips go through the shared
		/// ToolTip instead of the buttons' own text.
		/// </summary>
		public TimeSpanBase(System.Windows.Forms.Control Parent,System.Windows.Forms.DateTimePicker FromDatePicker,System.Windows.Forms.DateTimePicker ToDatePicker,System.Windows.Forms.Button DecrFromButton,System.Windows.Forms.Button IncrToButton,System.Windows.Forms.ComboBox SelectTimeBox,ToolTip ToolTip)
			: base() {
			toolTip1=ToolTip;
			parent = Parent;
			DecrFrom = DecrFromButton;
			IncrTo = IncrToButton;
			ToDate = ToDatePicker;
			FromDate = FromDatePicker;
			comboBox1 = SelectTimeBox;
			timeChanged = null;
			InitializeComponent();
			DecrFrom.Click+=new EventHandler(MoveBackwards);
			IncrTo.Click+=new EventHandler(MoveForwards);
			BeginUpdate();
			FromDate.Value = DateTimePicker.MinimumDateTime;
			ToDate.Value = DateTimePicker.MaximumDateTime;
			EndUpdate(true);
		}

		#endregion

		#region "1.5 code compatibility"

		public DateTime[] TimeRange {
			set {
				BeginUpdate();
				// An empty or one-element array carries no usable range, so the window falls back to the
				// picker limits. Any other array is copied and sorted, so the caller's array is
				// never kept or reordered.
				if (value.GetUpperBound(0)<=0) {
					// Use MinDateTime and MaxDateTime to allow Previous and Next buttons to work for ranges including
					// MinDateTime or MaxDateTime with Windows Vista which enforces the actual bounds
					this.times = new DateTime[]{DateTimePicker.MinDateTime,DateTimePicker.MaxDateTime};
				} else {
					this.times = new DateTime[value.Length];
					value.CopyTo(this.times,0);
					Array.Sort(this.times);
				}
				// Most Recent's indexes point into the old times, so the kind falls back to Custom
				// unless the list text below reapplies Most Recent to the new times.
				if (this.selectedTime == TimeSpans.MostRecent) {
					this.selectedTime = TimeSpans.Custom;
				}
				// The current list text is read before the rebuild so that the choice can be put
				// back afterwards.
				string TimeType = this.comboBox1.Text;
				this.comboBox1.Items.Clear();
				// Most Recent is offered only with more than two times; three times a, b, c give
				// two windows to step between.
				if (times.Length > 2) {
					this.comboBox1.Items.AddRange(new object[]	{"All",
																 "Most Recent",
																 "Today",
																 "This Week",
																 "This Month",
																 "This Year",
																 "Day",
																 "Week",
																 "Month",
																 "Year",
																 "Custom Dates"});
					this.comboBox1.Text = TimeType;
				} else {
					this.comboBox1.Items.AddRange(new object[] {"All",
																 "Today",
																 "This Week",
																 "This Month",
																 "This Year",
																 "Day",
																 "Week",
																 "Month",
																 "Year",
																 "Custom Dates"});
					// The text is not set back to Most Recent when that entry is no longer in the
					// list.
					if (!TimeType.Equals("Most Recent")) {
						this.comboBox1.Text = TimeType;
					}
				}
				// With All chosen, the window is stretched over the new first and last times,
				// which the sort made the ends.
				if (TimeType.Equals("All")) {
					SetSpan(times[0],times[times.Length-1]);
				}
				// Suppressed, so replacing the times from code raises no OnTimeChanged.
				EndUpdate(true);
			}
			get {
				// Returns a copy, so a caller cannot reorder the stored times.
				DateTime[] answer = new DateTime[times.Length];
				times.CopyTo(answer,0);
				return answer;
			}
		}

		#endregion

		#region "Additional properties for TimeSpan"

		public DateTime StartTime {
			get {
				return FromDate.Value;
			}
			set {
				// The check uses the current end, so moving a 9:00 to 11:00 window by setting
				// StartTime to 12:00 first throws. SetSpan sets both ends before checking.
				if (EndTime<value) {
					throw new ApplicationException("Setting Timespan start time after end time");
				} else {
					BeginUpdate();
					FromDate.Value = value;
					EndUpdate(true);
				}
			}
		}

		public DateTime EndTime {
			get {
				return ToDate.Value;
			}
			set {
				if (StartTime>value) {
					throw new ApplicationException("Setting Timespan end time before start time");
				} else {
					BeginUpdate();
					ToDate.Value = value;
					EndUpdate(true);
				}
			}
		}

		public TimeSpanSavedValue SaveValue {
			get {
				TimeSpanSavedValue answer = new TimeSpanSavedValue();
				answer.Start = StartTime;
				answer.End = EndTime;
				answer.Range = this.selectedTime;
				return answer;
			}
			set {
				// Order matters: the two-argument SetSpan resets the kind to Custom, so the saved
				// kind must be applied after it.
				SetSpan(value.Start,value.End);
				SetSpan(value.Range);
			}
		}

		public void SetSpan(TimeSpans span) {
			// The kind is stored before the list text is set, inside a suppressed update, so
			// nothing from here raises OnTimeChanged.
			this.BeginUpdate();
			this.selectedTime = span;
			switch (span) {
				case TimeSpans.MostRecent:
					comboBox1.Text = "Most Recent";
					break;
				case TimeSpans.Today:
					comboBox1.Text = "Today";
					break;
				case TimeSpans.ThisWeek:
					comboBox1.Text = "This Week";
					break;
				case TimeSpans.ThisMonth:
					comboBox1.Text = "This Month";
					break;
				case TimeSpans.ThisYear:
					comboBox1.Text = "This Year";
					break;
				case TimeSpans.Custom:
					comboBox1.Text = "Custom Dates";
					break;
				case TimeSpans.Day:
					comboBox1.Text = "Day";
					break;
				case TimeSpans.Week:
					comboBox1.Text = "Week";
					break;
				case TimeSpans.Month:
					comboBox1.Text = "Month";
					break;
				case TimeSpans.Year:
					comboBox1.Text = "Year";
					break;
				case TimeSpans.All:
					comboBox1.Text = "All";
					break;
			}
			this.EndUpdate(true);
		}

		public void SetSpan(DateTime Start,DateTime End) {
			SetSpan(Start,End,TimeSpans.Custom);
		}

		/// <summary>
		/// Writes the pickers directly rather than through StartTime and EndTime, so the pair may
		/// briefly have start after end. The order is checked up front on the arguments and again
		/// by the outermost EndUpdate.
		/// </summary>
		private void SetSpan(DateTime Start,DateTime End,TimeSpans Span) {
			if (End<Start) {
				throw new ApplicationException("Timespan end is before start");
			}
			BeginUpdate();
			FromDate.Value = Start;
			ToDate.Value = End;
			selectedTime = Span;
			EndUpdate(true);
		}

		public TimeSpans TimeSpanType {
			get {
				return selectedTime;
			}
		}

		#endregion

		#region "Update methods for TimeSpan"

		/// <summary>
		/// Updates nest: each call pushes one entry, and only the EndUpdate that empties the stack
		/// does any work. This lets MoveForwards call SetSpan inside its own update and still raise
		/// a single event.
		/// </summary>
		public void BeginUpdate() {
			if (this.updateStack == null) {
				this.updateStack = new Stack();
			}
			this.updateStack.Push(new Object());
			// OnSelectTimespan reads this to tell a list text set from code during an update apart
			// from a user picking Custom Dates.
			updateInProgress = true;
		}

		/// <summary>
		/// Each call must pair with an earlier BeginUpdate. In MoveForwards on a Week window, its
		/// BeginUpdate makes depth 1 and SetSpan pushes to 2. SetSpan's suppressed EndUpdate pops
		/// back to 1 and does nothing. The outer EndUpdate() then reaches 0, sees the start moved
		/// seven days, and raises OnTimeChanged.
		/// </summary>
		public void EndUpdate(bool SuppressEvent) {
			updateStack.Pop();
			if (updateStack.Count==0) {
				if (StartTime>EndTime) {
					throw new ApplicationException("Timespan start time is after end time");
				} else {
					updateInProgress = false;
					// A suppressed end still refreshes the saved pair below, so a later user edit
					// is compared with the window that code set.
					if (!SuppressEvent) {
						if ((savedStartTime != this.StartTime) || (savedEndTime != this.EndTime)) {
							raise_OnTimeChanged(this,new EventArgs());
						}
					}
					// The saved pair is the baseline for change detection, for Escape in the
					// pickers, and for keeping a Custom window's length when its start is edited.
					this.savedStartTime = this.StartTime;
					this.savedEndTime = this.EndTime;
				}
			}
		}

		/// <summary>
		/// The form used by the user-driven handlers, so a window they changed raises
		/// OnTimeChanged.
		/// </summary>
		public void EndUpdate() {
			EndUpdate(false);
		}

		#endregion

		/// <summary>
		/// A period window that starts at midnight on its natural boundary gets a short form, and
		/// one starting at midnight elsewhere gets a day range. Anything else gets both dates with
		/// times.
		/// </summary>
		public override string ToString () {
			string answer;
			switch (selectedTime) {
				case TimeSpans.Today:
				case TimeSpans.Day:
					if ((this.StartTime.TimeOfDay==TimeSpan.Zero)) {
						answer = this.StartTime.ToString("dddd, d MMM yyyy");
					} else {
						answer = this.FullTimeString(this.StartTime,this.EndTime);
					}
					break;
				case TimeSpans.ThisWeek:
				case TimeSpans.Week:
					if (this.StartTime.TimeOfDay==TimeSpan.Zero) {
						// The week's last day shown is start plus six days, the day before the
						// exclusive end.
						answer = this.StartTime.ToString("ddd, d MMM yyyy") + " - " + this.StartTime.AddDays(6).ToString("ddd, d MMM yyyy");
					} else {
						answer = this.FullTimeString(this.StartTime,this.EndTime);
					}
					break;
				case TimeSpans.ThisMonth:
				case TimeSpans.Month:
					if ((this.StartTime.TimeOfDay == TimeSpan.Zero)&&(this.StartTime.Day==1)) {
						answer = this.StartTime.ToString("MMMM, yyyy");
					} else if (this.StartTime.TimeOfDay == TimeSpan.Zero) {
						// Covers midnight starts that are not the 1st, such as a Month window
						// whose start was edited to the 15th; both days are then shown.
						answer = DaysTimeString(this.StartTime,this.EndTime);
					} else {
						answer = this.FullTimeString(this.StartTime,this.EndTime);
					}
					break;
				case TimeSpans.ThisYear:
				case TimeSpans.Year:
					if ((this.StartTime.TimeOfDay == TimeSpan.Zero)&&(this.StartTime.DayOfYear==1)) {
						answer = this.StartTime.ToString("yyyy");
					} else if (this.StartTime.TimeOfDay == TimeSpan.Zero) {
						answer = DaysTimeString(this.StartTime,this.EndTime);
					} else {
						answer = this.FullTimeString(this.StartTime,this.EndTime);
					}
					break;
				case TimeSpans.MostRecent:
				case TimeSpans.Custom:
				default:
					answer = this.FullTimeString(this.StartTime,this.EndTime);
					break;
			}
			return answer;
		}

		#region " Windows Form Designer generated code "

		/// <summary>
		/// Hooks the picker and list events and fills the list without Most Recent. Both pickers
		/// get the current culture's short date and short time pattern. The times start as the
		/// single value DateTime.Now with both indexes at 0, and the kind starts as Custom. The
		/// saved pair holds DateTime.MinValue until the constructor's update records the real
		/// window.
		/// </summary>
		private void InitializeComponent() {
			this.ToDate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(TimeKeyPress);
			this.ToDate.CloseUp += new EventHandler(OnEndTimeCloseUp);
			this.ToDate.LostFocus += new EventHandler(OnEndTimeLostFocus);
			this.FromDate.KeyPress += new System.Windows.Forms.KeyPressEventHandler(TimeKeyPress);
			this.FromDate.CloseUp += new EventHandler(OnStartTimeCloseUp);
			this.FromDate.LostFocus += new EventHandler(OnStartTimeLostFocus);
			this.comboBox1.Items.AddRange(new object[] {"All",
														 "Today",
														 "This Week",
														 "This Month",
														 "This Year",
														 "Day",
														 "Week",
														 "Month",
														 "Year",
														 "Custom Dates"});
			this.comboBox1.SelectedIndexChanged += new EventHandler(OnSelectTimespan);

			DateTimeFormatInfo Local=DateTimeFormatInfo.CurrentInfo;

			string DateTimePattern = Local.ShortDatePattern + " " + Local.ShortTimePattern;
			this.FromDate.Format = DateTimePickerFormat.Custom;
			this.FromDate.CustomFormat = DateTimePattern;
			this.ToDate.Format = DateTimePickerFormat.Custom;
			this.ToDate.CustomFormat = DateTimePattern;

			this.savedStartTime = DateTime.MinValue;
			this.savedEndTime = DateTime.MinValue;
			
			times = new DateTime[1];
			fromTime = 0;
			toTime = 0;
			times[0] = DateTime.Now;

			this.comboBox1.Text="All";
			this.selectedTime = TimeSpans.Custom;
			this.updateInProgress = false;
		}

		/// <summary>
		/// Custom Dates picked by the user changes only the kind and the tooltips; the window
		/// stays. Every other choice runs inside an update ending with EndUpdate(), so a changed
		/// window raises OnTimeChanged. Today and the This kinds are computed from the current
		/// date, while Day, Week, Month and Year keep the start and set the end one period later.
		/// </summary>
		private void OnSelectTimespan(Object sender, EventArgs e) {
			// During an update this text reaches the else branch, where it matches no case, so a
			// text set from code leaves the kind alone.
			if ((comboBox1.Text.Equals("Custom Dates"))&&(!updateInProgress)) {
				this.selectedTime=TimeSpans.Custom;
				SetBackwardToolTip("Previous");
				SetForwardToolTip("Next");
			} else {
				BeginUpdate();
				if (this.comboBox1.Text.Equals("Today")) {
					// SetSpan sets the kind to Custom, so the real kind is assigned after it.
					this.SetSpan(DateTime.Today,DateTime.Today.AddDays(1));
					this.selectedTime=TimeSpans.Today;
					SetBackwardToolTip("Previous Day");
					SetForwardToolTip("Next Day");
				} else if (this.comboBox1.Text.Equals("Day")) {
					this.EndTime = this.StartTime.AddDays(1);
					this.selectedTime=TimeSpans.Day;
					SetBackwardToolTip("Previous Day");
					SetForwardToolTip("Next Day");
				} else if (this.comboBox1.Text.Equals("This Week")) {
					// DayOfWeek counts from Sunday as 0. On a Wednesday (3) the window runs from
					// the Sunday three days back to the next Sunday, both at midnight.
					this.SetSpan(DateTime.Today.AddDays((int) DateTime.Today.DayOfWeek*-1),DateTime.Today.AddDays((int) DateTime.Today.DayOfWeek*-1).AddDays(7));
					this.selectedTime=TimeSpans.ThisWeek;
					SetBackwardToolTip("Previous Week");
					SetForwardToolTip("Next Week");
				} else if (this.comboBox1.Text.Equals("Week")) {
					this.EndTime = this.StartTime.AddDays(7);
					this.selectedTime=TimeSpans.Week;
					SetBackwardToolTip("Previous Week");
					SetForwardToolTip("Next Week");
				} else if (this.comboBox1.Text.Equals("This Month")) {
					// On the 15th, Day-1 is 14, giving the 1st of this month to the 1st of the
					// next.
					this.SetSpan(DateTime.Today.AddDays((DateTime.Today.Day-1)*-1),DateTime.Today.AddDays((DateTime.Today.Day-1)*-1).AddMonths(1));
					this.selectedTime=TimeSpans.ThisMonth;
					SetBackwardToolTip("Previous Month");
					SetForwardToolTip("Next Month");
				} else if (this.comboBox1.Text.Equals("Month")) {
					this.EndTime = this.StartTime.AddMonths(1);
					this.selectedTime=TimeSpans.Month;
					SetBackwardToolTip("Previous Month");
					SetForwardToolTip("Next Month");
				} else if (this.comboBox1.Text.Equals("This Year")) {
					// The same step with DayOfYear gives 1 January to 1 January of the following
					// year.
					this.SetSpan(DateTime.Today.AddDays((DateTime.Today.DayOfYear-1)*-1),DateTime.Today.AddDays((DateTime.Today.DayOfYear-1)*-1).AddYears(1));
					this.selectedTime=TimeSpans.ThisYear;
					SetBackwardToolTip("Previous Year");
					SetForwardToolTip("Next Year");
				} else if (this.comboBox1.Text.Equals("Year")) {
					this.EndTime = this.StartTime.AddYears(1);
					this.selectedTime=TimeSpans.Year;
					SetBackwardToolTip("Previous Year");
					SetForwardToolTip("Next Year");
				} else if (this.times.Length>0) {
					if (comboBox1.Text.Equals("All")) {
						// All covers the first to the last time. The kind stays Custom and the
						// arrows get no tooltip, since they are disabled below.
						SetSpan(times[0],times[times.Length-1]);
						selectedTime = TimeSpans.Custom;
						SetBackwardToolTip(string.Empty);
						SetForwardToolTip(string.Empty);
					} else if (comboBox1.Text.Equals("Most Recent")) {
						if (times.Length>1) {
							// The window takes the last two times and starts one tick after the
							// earlier one. With times a, b, c it runs from b plus one tick to c,
							// so the windows the arrows step through never share an instant.
							this.fromTime = times.Length-2;
							this.toTime = times.Length-1;
						} else {
							this.fromTime = 0;
							this.toTime = 0;
						}
						SetSpan(this.times[this.fromTime].AddTicks(1),this.times[this.toTime]);
						selectedTime = TimeSpans.MostRecent;
						SetBackwardToolTip("Previous");
						SetForwardToolTip("Next");
					}
				}
				EndUpdate();
			}
			// All disables the arrows of whichever button pair was supplied; any other choice
			// enables them.
			if (this.comboBox1.Text.Equals("All")) {
				if (this.IncrTo != null) {
					IncrTo.Enabled = false;
					DecrFrom.Enabled = false;
				}
				if (this.TsIncrTo != null) {
					this.TsIncrTo.Enabled = false;
					this.TsDecrFrom.Enabled = false;
				}
			} else {
				if (this.IncrTo != null) {
					this.IncrTo.Enabled = true;
					this.DecrFrom.Enabled = true;
				}
				if (this.TsIncrTo != null) {
					this.TsIncrTo.Enabled = true;
					this.TsDecrFrom.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Steps the window one unit back by kind, inside one update so that a single OnTimeChanged
		/// follows. The This kinds become their plain kinds. Each period window is rebuilt to end
		/// at the old start; a Month window from the 1st moves to the 1st of the previous month.
		/// </summary>
		private void MoveBackwards (Object sender, EventArgs e) {
			BeginUpdate();
			switch (this.selectedTime) { 
				case TimeSpans.MostRecent:
					// The list shows Custom Dates while SetSpan keeps the kind MostRecent, so
					// later steps keep walking the times. At index 0 the window does not move.
					comboBox1.Text = "Custom Dates";
					if (this.fromTime>0) {
						this.fromTime--;
						this.toTime--;
						this.SetSpan(this.times[this.fromTime].AddTicks(1),this.times[this.toTime],TimeSpans.MostRecent);
					}
					break;
				case TimeSpans.Today:
				case TimeSpans.Day:
					// Setting the text may run OnSelectTimespan. The SetSpan after it sets both
					// ends, replacing whatever that handler did to the window.
					comboBox1.Text = "Day";
					this.SetSpan(this.StartTime.AddDays(-1),this.StartTime,TimeSpans.Day);
					break;
				case TimeSpans.ThisWeek:
				case TimeSpans.Week:
					comboBox1.Text = "Week";
					this.SetSpan(this.StartTime.AddDays(-7),this.StartTime,TimeSpans.Week);
					break;
				case TimeSpans.ThisMonth:
				case TimeSpans.Month:
					comboBox1.Text = "Month";
					this.SetSpan(this.StartTime.AddMonths(-1),this.StartTime,TimeSpans.Month);
					break;
				case TimeSpans.ThisYear:
				case TimeSpans.Year:
					comboBox1.Text = "Year";
					this.SetSpan(this.StartTime.AddYears(-1),this.StartTime,TimeSpans.Year);
					break;
				case TimeSpans.Custom:
					// Start minus end is the negative length, so 9:00 to 11:00 shifts by minus two
					// hours to 7:00 to 9:00.
					TimeSpan RangeMinusOne = new TimeSpan(this.StartTime.Ticks-this.EndTime.Ticks);
					this.SetSpan(this.StartTime.Add(RangeMinusOne),this.EndTime.Add(RangeMinusOne));
					break;
			}
			EndUpdate();
		}

		/// <summary>
		/// Mirror of MoveBackwards. Period windows restart one period after the old start, so a Day
		/// window from midnight on the 10th moves to the 11th through the 12th. MostRecent steps up
		/// only while its upper index is below the last time.
		/// </summary>
		private void MoveForwards (Object sender, EventArgs e) {
			BeginUpdate();
			switch (this.selectedTime) {
				case TimeSpans.MostRecent:
					comboBox1.Text = "Custom Dates";
					if (this.toTime<this.times.Length-1) {
						this.fromTime++;
						this.toTime++;
						this.SetSpan(this.times[this.fromTime].AddTicks(1),this.times[this.toTime],TimeSpans.MostRecent);
					}
					break;
				case TimeSpans.Today:
				case TimeSpans.Day:
					comboBox1.Text = "Day";
					this.SetSpan(this.StartTime.AddDays(1),this.StartTime.AddDays(2),TimeSpans.Day);
					break;
				case TimeSpans.ThisWeek:
				case TimeSpans.Week:
					comboBox1.Text = "Week";
					this.SetSpan(this.StartTime.AddDays(7),this.StartTime.AddDays(14),TimeSpans.Week);
					break;
				case TimeSpans.ThisMonth:
				case TimeSpans.Month:
					comboBox1.Text = "Month";
					this.SetSpan(this.StartTime.AddMonths(1),this.StartTime.AddMonths(2),TimeSpans.Month);
					break;
				case TimeSpans.ThisYear:
				case TimeSpans.Year:
					comboBox1.Text = "Year";
					this.SetSpan(this.StartTime.AddYears(1),this.StartTime.AddYears(2),TimeSpans.Year);
					break;
				case TimeSpans.Custom:
					comboBox1.Text = "Custom Dates";
					// The length is end minus start, so 9:00 to 11:00 becomes 11:00 to 13:00; a
					// zero-length window does not move.
					TimeSpan RangePlusOne = new TimeSpan(this.EndTime.Ticks-this.StartTime.Ticks);
					this.SetSpan(this.StartTime.Add(RangePlusOne),this.EndTime.Add(RangePlusOne));
					break;
			}
			EndUpdate();
		}

		/// <summary>
		/// Commits an edit of the start picker. Comparing with the saved start makes an unchanged
		/// or already committed value do nothing. Period kinds rebuild the end one period after the
		/// new start, and Custom keeps the saved length.
		/// </summary>
		private void ProcessStartTimeChange() {
			if (this.savedStartTime!=this.StartTime) {
				BeginUpdate();
				switch (this.selectedTime) {
					case TimeSpans.MostRecent:
						// Only the list text changes; the end stays where it was.
						comboBox1.Text = "Custom Dates";
						break;
					case TimeSpans.Today:
					case TimeSpans.Day:
						comboBox1.Text = "Day";
						this.EndTime = this.StartTime.AddDays(1);
						break;
					case TimeSpans.ThisWeek:
					case TimeSpans.Week:
						comboBox1.Text = "Week";
						this.EndTime = this.StartTime.AddDays(7);
						break;
					case TimeSpans.ThisMonth:
					case TimeSpans.Month:
						comboBox1.Text = "Month";
						this.EndTime = this.StartTime.AddMonths(1);
						break;
					case TimeSpans.ThisYear:
					case TimeSpans.Year:
						comboBox1.Text = "Year";
						this.EndTime = this.StartTime.AddYears(1);
						break;
					case TimeSpans.Custom:
						// Taken from the saved pair because EndTime has not moved yet. A saved
						// 9:00 to 11:00 with a new start of 13:00 gives an end of 15:00.
						TimeSpan original_Diff = new TimeSpan(this.savedEndTime.Ticks - this.savedStartTime.Ticks);
						comboBox1.Text = "Custom Dates";
						this.EndTime = this.StartTime.Add(original_Diff);
						break;
				}
				EndUpdate();
			}
		}

		/// <summary>
		/// Commits an edit of the end picker when it differs from the saved end, raising
		/// OnTimeChanged through EndUpdate().
		/// </summary>
		private void ProcessEndTimeChange() {
			if (this.savedEndTime!=this.EndTime) {
				BeginUpdate();
				// Editing the end changes the window's length, so the range becomes Custom and the
				// start stays where it is.
				comboBox1.Text = "Custom Dates";
				this.selectedTime = TimeSpans.Custom;
				EndUpdate();
			}
		}

		private string FullTimeString(DateTime start, DateTime end) {
			// The culture's short time pattern ("t") follows the weekday and date of each end.
			return start.ToString("ddd, d MMM yyyy ") + start.ToString("t") + " - " + end.ToString("ddd, d MMM yyyy ") + end.ToString("t");
		}

		private string DaysTimeString(DateTime start, DateTime end) {
			// The end is exclusive, so one tick is taken off first. A window from midnight on the
			// 15th to the 15th of the next month shows the 14th as its last day.
			end = end.Add(new TimeSpan(-1));
			return start.ToString("ddd, d MMM yyyy") + " - " + end.ToString("ddd, d MMM yyyy"); 
		}

		/// <summary>
		/// Enter moves focus to the other picker, and the resulting focus loss commits the edit.
		/// Escape puts the saved value back through the property, whose suppressed update records
		/// it as saved again. No event is raised, and the later focus loss finds nothing to commit.
		/// </summary>
		private void TimeKeyPress(Object sender,System.Windows.Forms.KeyPressEventArgs e) {
			switch (e.KeyChar) {
				case (char) (System.Windows.Forms.Keys.Enter):
					if (sender == FromDate) {
						this.ToDate.Select();
					} else if (sender == ToDate) {
						this.FromDate.Select();
					}
					// Marked handled so the picker does not act on the key itself.
					e.Handled=true;
					break;
				case (char) (System.Windows.Forms.Keys.Escape):
					if (sender == FromDate) {
						this.StartTime = this.savedStartTime;
					} else if (sender == ToDate) {
						this.EndTime = this.savedEndTime;
					}
					e.Handled=true;
					break;
			}
		}

		/// <summary>
		/// Close-up and focus loss both route to the same commit; the saved-value check keeps the
		/// second from repeating the first.
		/// </summary>
		private void OnStartTimeCloseUp(Object sender, EventArgs e) {
			ProcessStartTimeChange();
		}

		private void OnEndTimeCloseUp(Object sender, EventArgs e) {
			ProcessEndTimeChange();
		}

		private void OnStartTimeLostFocus(Object sender, EventArgs e) {
			ProcessStartTimeChange();
		}

		private void OnEndTimeLostFocus(Object sender, EventArgs e) {
			ProcessEndTimeChange();
		}

		#endregion

		/// <summary>
		/// Sets the tip on whichever next button exists: a Button through the shared ToolTip, a
		/// ToolStripButton through its own ToolTipText.
		/// </summary>
		private void SetForwardToolTip(String Tip) {
			if (IncrTo != null) {
				this.toolTip1.SetToolTip(IncrTo,Tip);
			}
			if (TsIncrTo != null) {
				this.TsIncrTo.ToolTipText = Tip;
			}
		}

		private void SetBackwardToolTip(String Tip) {
			if (DecrFrom != null) {
				this.toolTip1.SetToolTip(DecrFrom,Tip);
			}
			if (TsDecrFrom != null) {
				this.TsDecrFrom.ToolTipText = Tip;
			}
		}
		#region " Designer Variables "

		/// <summary>
		/// Subscriptions combine into the single timeChanged delegate, and Synchronized locks the
		/// add and remove accessors against each other on this instance.
		/// </summary>
		public event TimeChangedEventHandler OnTimeChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				timeChanged = (TimeChangedEventHandler) Delegate.Combine(timeChanged,value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				timeChanged = (TimeChangedEventHandler) Delegate.Remove(timeChanged,value);
			}
		}

		/// <summary>
		/// Reached only from an outermost, unsuppressed EndUpdate after the window moved, which
		/// passes this as the sender.
		/// </summary>
		protected void raise_OnTimeChanged(Object sender, EventArgs e) {
			if (timeChanged != null) {
				timeChanged(sender,e);
			}
		}
		#endregion

		#region TimeSpanVariables

		/// <summary>
		/// Sorted instants used by All and Most Recent; a Most Recent window runs between two
		/// neighbours.
		/// </summary>
		private DateTime[] times;
		/// <summary>
		/// The window as of the last outermost EndUpdate.
		/// </summary>
		private DateTime savedStartTime;
		private DateTime savedEndTime;
		/// <summary>
		/// Indexes into times for the ends of the Most Recent window. The Most Recent choice sets
		/// them and the arrows move them together.
		/// </summary>
		private int fromTime;
		private int toTime;
		private bool updateInProgress;
		/// <summary>
		/// One entry per open BeginUpdate, created on first use.
		/// </summary>
		private Stack updateStack;
		private static string licenceParameters;
		private static System.ComponentModel.LicenseContext lastDesignContext;
		private static bool licenseChecked;
		#endregion
	}
}
