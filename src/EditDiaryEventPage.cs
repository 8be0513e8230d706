/*
 * Builds the add/edit form for a diary event as a TableView whose cells bind to
 * EditDiaryEventViewModel properties, with saving and deleting done through the bound
 * UpdateDiaryEvent and Delete commands. The constructor creates the title/description and
 * category/location sections. When the binding context arrives, the date, repeat and invitee
 * sections are appended in that order, so later code reaches them by fixed index: 3 for repeat and
 * 4 for invitees. Toggle handlers then add or remove existing cells in place rather than
 * rebuilding the table.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;


namespace MimeTro.Core
{
	public class EditDiaryEventPage : BaseView<EditDiaryEventViewModel>
	{
		private readonly RelativeLayout layout;
		private readonly TableView tableView;
		private readonly CustomTextPickerCell categoryPicker;
		private readonly Button btnDelete;
		/// <summary>
		/// These cells are kept in fields because the toggle handlers remove and reinsert the same
		/// instances.
		/// </summary>
		private CustomDatePickerCell startDatePicker, endDatePicker;
		private CustomTimePickerCell startTimePicker, endTimePicker;
		private CustomTextPickerCell repeatPicker;
		private CustomDatePickerCell endRepeatPicker;
		private TableSection dateSection;
		private AvatarSwitchCell switchAllAvatars;
		private List<Cell> switchAvatars;


		public override string ID 
		{
			get { return "diary.events.edit"; }
		}

		public EditDiaryEventPage()
		{
			categoryPicker = TextPickerCell ("Category", "Category");

			btnDelete = new Button {
				BackgroundColor = Color.White,
				FontSize = FontSize.Medium,
				Text = "Delete Event",
				TextColor = Colours.Red
			};
			btnDelete.SetBinding (Button.CommandProperty, "Delete");

			tableView = new TableView { HasUnevenRows = true, Intent = TableIntent.Form };

			tableView.Root = new TableRoot {

				new TableSection { 
					EntryCellText ("Title", "Title"),
					EntryCellText ("Description", "Description")
				},
				new TableSection { 
					categoryPicker,
					EntryCellText ("Location", "Location")
				},
			};

			var saveBtn = new ToolbarItem { 

				Icon = "save.png",
			};
			saveBtn.SetBinding<EditDiaryEventViewModel> (MenuItem.CommandProperty, vm => vm.UpdateDiaryEvent);

			ToolbarItems.Add (saveBtn);
			layout = new RelativeLayout();
			layout.Children.Add(tableView,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => p.Width),
				Constraint.RelativeToParent((p) => p.Height));
			// The profanity layout has no height constraint and sits at the top, over the table.
			layout.Children.Add(ProfanityLayout(),
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => p.Width));
			Content = layout;
		}

		/// <summary>
		/// A null array leaves the current category items unchanged.
		/// </summary>
		public void Configure (string[] categories)
		{  
			if (categories != null) {
				categoryPicker.SetItems (categories);
			}
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			Title = ViewModel.IsNew ? "Add Event" : "Edit Event";

			// Order matters: the date and repeat sections must be added before the invitee section
			// so the hard-coded indexes 3 and 4 hold, and repeatPicker only exists after
			// ConfigureDateTime.
			ConfigureDateTime ();
			ConfigureAvatars ();

			// PropertyChanged fires for any cell property, and ToggleRepeater reads
			// ViewModel.Repeat each time; the direct call sets the initial layout.
			repeatPicker.PropertyChanged += ToggleRepeater;
			ToggleRepeater ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		protected void ConfigureDateTime()
		{
			var switchDay = new AvatarSwitchCell ("All-day", null, Color.White, ViewModel.AllDay);
			var maxDate = DateTime.Today.AddYears (5);

			startDatePicker = DatePickerCell ("Starts", "StartDate", "MinDate", maxDate);
			// Binding the minimum to StartDate keeps the end date from preceding the start.
			endDatePicker = DatePickerCell ("Ends", "EndDate", "StartDate", maxDate);
			startTimePicker = TimePickerCell ("Start Time", "StartTime");
			endTimePicker = TimePickerCell ("End Time", "EndTime");
			repeatPicker = TextPickerCell ("Repeat", "Repeat");
			repeatPicker.SetItems (new string[] { "Never", "Every Day", "Every Week", "Fortnightly", "Every Month" });
			// This binds to the same EndDate as endDatePicker; ToggleRepeater shows only one of
			// the two cells at a time.
			endRepeatPicker = DatePickerCell ("End Repeat", "EndDate", "StartDate", maxDate);

			dateSection = new TableSection { 
				switchDay,
				startDatePicker,
				endDatePicker
			};
			tableView.Root.Add (dateSection);
			var repeatSection = new TableSection {
				repeatPicker,
			};
			tableView.Root.Add (repeatSection);

			switchDay.Toggled += ToggleAllDay;
			ToggleAllDay (ViewModel.AllDay);
		}

		private void ToggleAllDay(object sender, ToggledEventArgs eventArgs)
		{
			// The assignment stores the switch value in the view model and passes it on to update
			// the rows.
			ToggleAllDay (ViewModel.AllDay = eventArgs.Value);
		}

		private void ToggleAllDay(bool allDay)
		{
			if (allDay) {
				dateSection.Remove (startTimePicker);
				dateSection.Remove (endTimePicker);
			} else {
				// For example, [switch, start, end] has start at 1, so the time pickers go to 2
				// and 3, giving [switch, start, startTime, endTime, end].
				dateSection.Insert (dateSection.IndexOf (startDatePicker) + 1, startTimePicker);
				dateSection.Insert (dateSection.IndexOf (startDatePicker) + 2, endTimePicker);
			}
		}

		protected void ConfigureAvatars ()
		{

			switchAllAvatars = new AvatarSwitchCell ("All", null, Color.White, ViewModel.AllMembers);
			var avatarSection = new TableSection ("Invitees") { 
				switchAllAvatars
			};
			tableView.Root.Add (avatarSection);

			switchAllAvatars.Toggled += (object sender, ToggledEventArgs e) => {

				// Index 4 follows from two constructor sections plus the date and repeat sections.
				var section = tableView.Root[4]; // invitees section

				if (e.Value) {
					// Removes every member row and keeps only the "All" switch at position 0.
					if (section.Count > 1) {
						while (section.Count > 1) {
							section.RemoveAt(1);
						}
					}
				} else {
					if (section.Count == 1) {
						// Re-adds the member cells built below; the list is assigned before any
						// toggle can fire.
						section.Add (switchAvatars);
					}
				}

				ViewModel.ToggleAllMembers (e.Value);
			};

			switchAvatars = new List<Cell> ();

			var avatarList = ViewModel.Members.Select(x => x.Value).ToList ();

			foreach (UserModel user in avatarList) {

				// Each member's switch starts on when their UserID is already among the
				// participants.
				var participant = ViewModel.Participants.ContainsKey (user.UserID);

				var switchAvatar = new AvatarSwitchCell (user.FirstName, user.AvatarUri, user.BorderColour, participant);

				switchAvatar.Toggled += (object sender, ToggledEventArgs e) => 
				{
					ViewModel.ToggleUser(user.UserID, e.Value);
				};

				switchAvatars.Add (switchAvatar);
			}

			if (!ViewModel.AllMembers) {
				tableView.Root[4].Add (switchAvatars);
			}

			// hide the delete button for new events
			if (!ViewModel.IsNew) {
				// The delete row is appended after the invitees, so it does not shift index 4.
				var deleteSection = new TableSection("") {
					new ViewCell { 
						Height = 60,
						View = btnDelete
					}
				};
				tableView.Root.Add (deleteSection);
			}
		}

		private void ToggleRepeater (object sender = null, EventArgs eventArgs = null)
		{
			try
			{
				Logger.Debug("EditDiaryEventPage", "ToggleRepeater {0}", repeatPicker.Text);

				// Index 3 is the repeat section added in ConfigureDateTime.
				TableSection repeater = tableView.Root[3];

				if (ViewModel.Repeat == "Never") {

					if (repeater.Contains(endRepeatPicker)) {
						repeater.Remove (endRepeatPicker);
					}

					if (!dateSection.Contains (endDatePicker)) {
						dateSection.Add (endDatePicker);
					}

				} else {
					// With a repeat chosen, the end date is shown under Repeat as "End Repeat"
					// instead of in the date section.
					if (!repeater.Contains(endRepeatPicker)) {
						repeater.Add (endRepeatPicker);
					}

					dateSection.Remove (endDatePicker);
				}
			} 
			catch (System.Exception ex)
			{
				Logger.Error("EditDiaryEventPage", "{0} {1}", ex.Message, ex.StackTrace);
			}
		}
	}
}
