/*
 * Drives TimeSpanBase through the same controls a user touches. The constructor runs before every
 * test: it puts two pickers, two buttons and a kind list on a shown form, attaches TimeSpanBase
 * and counts its change events. Tests then select kinds by their list text, click buttons, edit or
 * key into pickers, or set properties, and check the pickers' values and TimeSpanType. Dispose
 * puts back the thread culture and disposes the form.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TimeSpan1.Tests {
	// Each test hosts TimeSpanBase on a shown form, as a host program does, and drives its controls.
	public class TimeSpanBaseTests : IDisposable {
		private Form form = new Form();
		private Picker fromDate = new Picker();
		private Picker toDate = new Picker();
		private Button previous = new Button();
		private Button next = new Button();
		private ComboBox kinds = new ComboBox();
		private TimeSpanBase span;
		/// <summary>
		/// Incremented by each OnTimeChanged raise; tests that count events reset it first.
		/// </summary>
		private int changes;
		/// <summary>
		/// Captured so Dispose can undo the culture change made by the formatting test.
		/// </summary>
		private CultureInfo culture = Thread.CurrentThread.CurrentCulture;

		/// <summary>
		/// Four increasing times with unequal gaps and differing hours, so each window built from
		/// them can be told apart and none sits on midnight.
		/// </summary>
		private static readonly DateTime t1 = new DateTime(2024, 3, 1, 8, 0, 0);
		private static readonly DateTime t2 = new DateTime(2024, 3, 2, 9, 0, 0);
		private static readonly DateTime t3 = new DateTime(2024, 3, 4, 10, 0, 0);
		private static readonly DateTime t4 = new DateTime(2024, 3, 7, 11, 0, 0);

		// A picker that raises KeyPress for a key, as typing it into the picker does.
		private class Picker : DateTimePicker {
			public void Press(Keys key) {
				// Keys.Enter and Keys.Escape have the same numeric values as the carriage-return
				// and escape characters, so the cast gives the character a real key press
				// delivers.
				OnKeyPress(new KeyPressEventArgs((char) key));
			}
		}

		public TimeSpanBaseTests() {
			form.Controls.AddRange(new Control[] {fromDate, toDate, previous, next, kinds});
			span = new TimeSpanBase(form, fromDate, toDate, previous, next, kinds, new ToolTip());
			span.OnTimeChanged += delegate { changes++; };
			// A control can take focus only while it is visible, so Edit and the key tests need
			// the form shown.
			form.Show();
		}

		public void Dispose() {
			Thread.CurrentThread.CurrentCulture = culture;
			form.Dispose();
		}

		private void Choose(string kind) {
			// Items are matched by their display text, such as "Custom Dates" for
			// TimeSpans.Custom.
			kinds.SelectedItem = kind;
		}

		// Edits a picker the way a user does: focus it, change it, and leave it.
		private void Edit(DateTimePicker picker, DateTime value) {
			picker.Focus();
			picker.Value = value;
			// Moving focus to the list is what takes focus out of the picker; the tests expect the
			// edit to take effect once this happens.
			kinds.Focus();
		}

		private void AssertWindow(DateTime start, DateTime end, TimeSpans kind) {
			Assert.Equal(start, fromDate.Value);
			Assert.Equal(end, toDate.Value);
			Assert.Equal(kind, span.TimeSpanType);
		}

		[Fact]
		public void AttachWithButtonsShowsAllWithSteppingDisabled() {
			// With no times given, All spans the pickers' whole range and stepping is off.
			Assert.Equal(DateTimePicker.MinimumDateTime, fromDate.Value);
			Assert.Equal(DateTimePicker.MaximumDateTime, toDate.Value);
			Assert.Equal("All", kinds.Text);
			Assert.False(previous.Enabled);
			Assert.False(next.Enabled);
			// Entering and leaving the start picker without a change must leave the end alone.
			fromDate.Focus();
			kinds.Focus();
			Assert.Equal(DateTimePicker.MaximumDateTime, toDate.Value);
		}

		[Fact]
		public void AttachWithToolStripButtonsStepsThroughThem() {
			ToolStrip strip = new ToolStrip();
			ToolStripButton back = new ToolStripButton("Previous");
			ToolStripButton forward = new ToolStripButton("Next");
			strip.Items.AddRange(new ToolStripItem[] {back, forward});
			DateTimePicker start = new DateTimePicker();
			DateTimePicker end = new DateTimePicker();
			ComboBox list = new ComboBox();
			form.Controls.AddRange(new Control[] {strip, start, end, list});
			TimeSpanBase stripSpan = new TimeSpanBase(form, start, end, back, forward, list, new ToolTip());
			Assert.False(forward.Enabled);
			// The tool tips are built from the kind name, and a Day step moves both ends by one
			// day: March 4 to 5 becomes March 5 to 6.
			stripSpan.SetSpan(t3.Date, t4.Date);
			list.SelectedItem = "Day";
			Assert.Equal("Next Day", forward.ToolTipText);
			Assert.Equal("Previous Day", back.ToolTipText);
			forward.PerformClick();
			Assert.Equal(t3.Date.AddDays(1), start.Value);
			Assert.Equal(t3.Date.AddDays(2), end.Value);
			back.PerformClick();
			Assert.Equal(t3.Date, start.Value);
		}

		[Fact]
		public void ChoosingTodayOrAThisKindCountsFromToday() {
			DateTime today = DateTime.Today;
			Choose("Today");
			AssertWindow(today, today.AddDays(1), TimeSpans.Today);
			Assert.True(previous.Enabled && next.Enabled);
			Choose("This Week");
			// Sunday is DayOfWeek zero, so subtracting the day number gives the Sunday on or
			// before today; a Wednesday goes back three days.
			DateTime sunday = today.AddDays(-(int) today.DayOfWeek);
			AssertWindow(sunday, sunday.AddDays(7), TimeSpans.ThisWeek);
			Choose("This Month");
			DateTime first = new DateTime(today.Year, today.Month, 1);
			AssertWindow(first, first.AddMonths(1), TimeSpans.ThisMonth);
			Choose("This Year");
			AssertWindow(new DateTime(today.Year, 1, 1), new DateTime(today.Year + 1, 1, 1), TimeSpans.ThisYear);
		}

		[Fact]
		public void ChoosingDayWeekMonthOrYearKeepsTheStart() {
			// January 31 makes Month land on February 29 in this leap year, while Year keeps the
			// day.
			DateTime start = new DateTime(2024, 1, 31);
			span.SetSpan(start, start.AddDays(3));
			Choose("Day");
			AssertWindow(start, start.AddDays(1), TimeSpans.Day);
			Choose("Week");
			AssertWindow(start, start.AddDays(7), TimeSpans.Week);
			Choose("Month");
			AssertWindow(start, new DateTime(2024, 2, 29), TimeSpans.Month);
			Choose("Year");
			AssertWindow(start, new DateTime(2025, 1, 31), TimeSpans.Year);
		}

		[Fact]
		public void ChoosingMostRecentCustomAndAllUsesTheTimes() {
			// Unsorted on purpose. Most Recent is the last gap, from one tick after t3 up to t4,
			// and Custom keeps that window.
			span.TimeRange = new DateTime[] {t3, t1, t4, t2};
			Choose("Most Recent");
			AssertWindow(t3.AddTicks(1), t4, TimeSpans.MostRecent);
			Choose("Custom Dates");
			AssertWindow(t3.AddTicks(1), t4, TimeSpans.Custom);
			Assert.True(previous.Enabled && next.Enabled);
			Choose("All");
			Assert.Equal(t1, fromDate.Value);
			Assert.Equal(t4, toDate.Value);
			Assert.False(previous.Enabled || next.Enabled);
		}

		[Fact]
		public void PreviousAndNextStepACalendarKind() {
			// Month starts March 1 to April 1; one step forward and two back end on February 1 to
			// March 1.
			span.SetSpan(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2));
			Choose("Month");
			next.PerformClick();
			AssertWindow(new DateTime(2024, 4, 1), new DateTime(2024, 5, 1), TimeSpans.Month);
			previous.PerformClick();
			previous.PerformClick();
			AssertWindow(new DateTime(2024, 2, 1), new DateTime(2024, 3, 1), TimeSpans.Month);
		}

		[Fact]
		public void PreviousAndNextMoveCustomByItsLength() {
			// Custom moves by its own length, here four hours each step.
			span.SetSpan(t3, t3.AddHours(4));
			Choose("Custom Dates");
			next.PerformClick();
			AssertWindow(t3.AddHours(4), t3.AddHours(8), TimeSpans.Custom);
			previous.PerformClick();
			previous.PerformClick();
			AssertWindow(t3.AddHours(-4), t3, TimeSpans.Custom);
		}

		[Fact]
		public void PreviousAndNextStepMostRecentWithinTheTimes() {
			span.TimeRange = new DateTime[] {t1, t2, t3, t4};
			Choose("Most Recent");
			next.PerformClick();
			// Next from the last gap stays there.
			AssertWindow(t3.AddTicks(1), t4, TimeSpans.MostRecent);
			previous.PerformClick();
			AssertWindow(t2.AddTicks(1), t3, TimeSpans.MostRecent);
			// After stepping back, the list shows Custom Dates while TimeSpanType still reports
			// MostRecent.
			Assert.Equal("Custom Dates", kinds.Text);
			previous.PerformClick();
			previous.PerformClick();
			// Stepping back stops at the first gap, t1 to t2.
			AssertWindow(t1.AddTicks(1), t2, TimeSpans.MostRecent);
			Choose("Most Recent");
			next.PerformClick();
			span.TimeRange = new DateTime[] {t1, t2};
			// With the times cut to two, the window no longer fits them, so previous treats it as
			// Custom and moves it back by its own length; the new end is the old start, t3 plus
			// one tick.
			previous.PerformClick();
			Assert.Equal(t3.AddTicks(1), toDate.Value);
			Assert.Equal(TimeSpans.Custom, span.TimeSpanType);
		}

		[Fact]
		public void EditingTheStartMovesTheEndByKind() {
			// Under Day the end stays one day after the new start. Under Custom the length is
			// kept: March 5 to 8 is three days, so a start of March 8 gives March 11.
			span.SetSpan(t1.Date, t1.Date.AddDays(1));
			Choose("Day");
			Edit(fromDate, t3.Date);
			AssertWindow(t3.Date, t3.Date.AddDays(1), TimeSpans.Day);
			span.SetSpan(new DateTime(2024, 3, 5), new DateTime(2024, 3, 8));
			Edit(fromDate, new DateTime(2024, 3, 8));
			AssertWindow(new DateTime(2024, 3, 8), new DateTime(2024, 3, 11), TimeSpans.Custom);
		}

		[Fact]
		public void EditingTheEndMakesTheWindowCustom() {
			span.SetSpan(t3.Date, t3.Date.AddDays(1));
			// Editing the end makes the window Custom and raises exactly one change.
			Choose("Week");
			changes = 0;
			Edit(toDate, t3.Date.AddDays(16));
			AssertWindow(t3.Date, t3.Date.AddDays(16), TimeSpans.Custom);
			Assert.Equal("Custom Dates", kinds.Text);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void EnterSelectsTheOtherPickerAndEscapeRestores() {
			// Enter moves focus to the other picker, and Escape puts a picker back to its value
			// before the edit.
			span.SetSpan(t1, t2);
			fromDate.Focus();
			fromDate.Press(Keys.Enter);
			Assert.Same(toDate, form.ActiveControl);
			toDate.Press(Keys.Enter);
			Assert.Same(fromDate, form.ActiveControl);
			fromDate.Value = t1.AddHours(-5);
			fromDate.Press(Keys.Escape);
			toDate.Value = t4;
			toDate.Press(Keys.Escape);
			AssertWindow(t1, t2, TimeSpans.Custom);
		}

		[Fact]
		public void TimeRangeIsSortedCopiedAndReappliesAll() {
			// The setter sorts a copy and leaves the caller's array as it was; the getter hands
			// out a copy too. Three or more times add Most Recent, two remove it, and one or none
			// fall back to the pickers' full range.
			DateTime[] times = new DateTime[] {t4, t1, t3};
			span.TimeRange = times;
			Assert.Equal(new DateTime[] {t4, t1, t3}, times);
			DateTime[] got = span.TimeRange;
			Assert.Equal(new DateTime[] {t1, t3, t4}, got);
			got[0] = t2;
			Assert.Equal(t1, span.TimeRange[0]);
			Assert.True(kinds.Items.Contains("Most Recent"));
			Assert.Equal(t1, fromDate.Value);
			Assert.Equal(t4, toDate.Value);
			span.TimeRange = new DateTime[] {t1, t2};
			Assert.False(kinds.Items.Contains("Most Recent"));
			Assert.Equal(t2, toDate.Value);
			span.TimeRange = new DateTime[] {t3};
			Assert.Equal(DateTimePicker.MinDateTime, fromDate.Value);
			Assert.Equal(DateTimePicker.MaxDateTime, toDate.Value);
			span.TimeRange = new DateTime[0];
			Assert.Equal(DateTimePicker.MinDateTime, fromDate.Value);
			Assert.Equal(DateTimePicker.MaxDateTime, toDate.Value);
		}

		[Fact]
		public void CodeSetsTheWindowAndRefusesAnEndBeforeTheStart() {
			// Setting either end, or both with SetSpan, makes the window Custom; SetSpan with a
			// kind keeps the start.
			span.SetSpan(t1, t3);
			span.EndTime = t4;
			span.StartTime = t2;
			AssertWindow(t2, t4, TimeSpans.Custom);
			span.SetSpan(TimeSpans.Week);
			AssertWindow(t2, t2.AddDays(7), TimeSpans.Week);
			Assert.Equal("Week", kinds.Text);
			// Each refused change throws and leaves the previous window and kind as they were.
			Assert.Throws<ApplicationException>(() => span.EndTime = t1);
			Assert.Throws<ApplicationException>(() => span.StartTime = t4.AddDays(3));
			Assert.Throws<ApplicationException>(() => span.SetSpan(t3, t1));
			AssertWindow(t2, t2.AddDays(7), TimeSpans.Week);
		}

		[Fact]
		public void SaveValueRestoresTheWindowAndKind() {
			span.SetSpan(t3.Date, t4.Date);
			Choose("Month");
			TimeSpanSavedValue saved = span.SaveValue;
			Choose("Day");
			next.PerformClick();
			// Restoring brings back both the window and its kind, undoing the later steps.
			span.SaveValue = saved;
			AssertWindow(t3.Date, t3.Date.AddMonths(1), TimeSpans.Month);
			Assert.Equal("Month", kinds.Text);
		}

		[Fact]
		public void AnUpdateBlockRaisesOnTimeChangedOnce() {
			span.BeginUpdate();
			span.SetSpan(t1, t2);
			span.EndTime = t4;
			span.StartTime = t3;
			span.EndUpdate();
			// Several changes inside one block raise a single event at EndUpdate.
			Assert.Equal(1, changes);
			span.BeginUpdate();
			// The window is already t3 to t4, so this block changes nothing and raises nothing.
			span.SetSpan(t3, t4);
			span.EndUpdate();
			span.BeginUpdate();
			span.SetSpan(t1, t2);
			// Passing true ends the block without raising, even though the window moved.
			span.EndUpdate(true);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void ToStringDescribesEachKind() {
			// The invariant culture fixes the day and month names the strings below expect.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			span.SetSpan(new DateTime(2024, 3, 4), new DateTime(2024, 3, 5));
			Choose("Day");
			Assert.Equal("Monday, 4 Mar 2024", span.ToString());
			span.SetSpan(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2));
			Choose("Week");
			// A week shows its first and last days: Friday March 1 through Thursday March 7.
			Assert.Equal("Fri, 1 Mar 2024 - Thu, 7 Mar 2024", span.ToString());
			span.SetSpan(new DateTime(2024, 1, 1), new DateTime(2024, 1, 2));
			Choose("Month");
			Assert.Equal("January, 2024", span.ToString());
			Choose("Year");
			Assert.Equal("2024", span.ToString());
			span.SetSpan(new DateTime(2024, 3, 1), new DateTime(2024, 3, 15));
			// SetSpan turns the window to Custom, whose text includes the times.
			Assert.Equal("Fri, 1 Mar 2024 00:00 - Fri, 15 Mar 2024 00:00", span.ToString());
		}
	}
}
