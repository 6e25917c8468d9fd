/*
 * Builds a window with a range-kind list, previous and next buttons and two date pickers, hands
 * them all to TimeSpanBase, and keeps a label showing the text TimeSpanBase.ToString returns for
 * the current window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TimeSpan1;

namespace Example {
	// A form that hosts TimeSpanBase on its own controls and shows the chosen window.
	public class ExampleForm : Form {
		private TimeSpanBase timeSpan;
		private Label description = new Label();

		public ExampleForm() {
			DateTimePicker fromDate = new DateTimePicker();
			DateTimePicker toDate = new DateTimePicker();
			Button previous = new Button();
			Button next = new Button();
			ComboBox kinds = new ComboBox();
			Text = "TimeSpan1 example";
			ClientSize = new Size(480, 110);
			kinds.SetBounds(10, 10, 130, 24);
			previous.SetBounds(150, 10, 80, 24);
			next.SetBounds(240, 10, 80, 24);
			previous.Text = "Previous";
			next.Text = "Next";
			fromDate.SetBounds(10, 44, 200, 24);
			toDate.SetBounds(220, 44, 200, 24);
			description.SetBounds(10, 78, 460, 24);
			Controls.AddRange(new Control[] {kinds, previous, next, fromDate, toDate, description});
			// The controls are on the form before TimeSpanBase is attached, and the form is passed
			// in as their host.
			timeSpan = new TimeSpanBase(this, fromDate, toDate, previous, next, kinds, new ToolTip());
			// Each committed move of the window rewrites the label through ShowTime.
			timeSpan.OnTimeChanged += new TimeChangedEventHandler(ShowTime);
			DateTime today = DateTime.Today;
			// Four times in the last month give the list enough times to offer Most Recent, whose
			// window is the gap between the last two.
			timeSpan.TimeRange = new DateTime[] {today.AddDays(-30), today.AddDays(-7), today.AddDays(-1), today};
			// Set here too, so the label has text even before any change event fires.
			description.Text = timeSpan.ToString();
		}

		private void ShowTime(Object sender, EventArgs e) {
			description.Text = timeSpan.ToString();
		}

		[STAThread]
		public static void Main() {
			Application.Run(new ExampleForm());
		}
	}
}
