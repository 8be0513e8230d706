/*
 * Builds the add/edit form for a repeating event, with a start date section and a repeat section.
 * The repeat section shows an End Repeat row only while the repeat choice is not "Never". Cells
 * and the save toolbar item are made once in the constructor and bind by name to view model
 * properties and commands. Each binding context change retitles the page, shows the delete button
 * only for existing events and resyncs the End Repeat row.
 */
using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class EditRepeatingEventPage : BaseView<EditRepeatingEventViewModel>
    {
        readonly RelativeLayout layout;
        readonly TableView tableView;
        readonly CustomDatePickerCell startPicker;
        readonly CustomLabelCell endRepeatPicker;
        readonly CustomTextPickerCell repeatPicker;
        readonly Button btnDelete;

        public override string ID => "repeating.events.edit";

        public EditRepeatingEventPage()
        {
            startPicker = DatePickerCell("Starts", "StartDate",
                                         "MinDate", DateTime.MaxValue);

            // Not placed in the table here; ToggleRepeater inserts or removes it as the repeat
            // choice changes.
            endRepeatPicker = LabelCell("End Repeat", "EndRecurringMessage");
            endRepeatPicker.Tapped += async (sender, e) => await ViewModel.NavigateToEndRepeatAsync();

            repeatPicker = TextPickerCell("Repeat", "Repeat");
            // "Never" must match the literal ToggleRepeater compares against, or the End Repeat
            // row would never be hidden.
            repeatPicker.SetItems("Never", "Every Day", "Every Week",
                                  "Fortnightly", "Every Month");

            tableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
                    new TableSection
                    {
                        startPicker
                    },
                    new TableSection
                    {
                        repeatPicker
                    }
                }
            };

            layout = new RelativeLayout();
            layout.Children.Add(tableView,
                                Constraint.Constant(0),
                                Constraint.Constant(0),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height));

            btnDelete = new Button
            {
                BackgroundColor = Color.White,
                FontSize        = FontSize.Medium,
                Text            = "Delete Event",
                TextColor       = Colours.Red,
            };
            btnDelete.SetBinding(Button.CommandProperty, "Delete");

            Content = layout;
            var saveItem = new ToolbarItem
            {
                Icon = "save.png"
            };
            saveItem.SetBinding(MenuItem.CommandProperty, "Save");
            ToolbarItems.Add(saveItem);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var isNew = ViewModel.IsNew;
            Title = $"{(isNew ? "Add" : "Edit")} Repeating Event";

            // Removed first so that repeated binding context changes never leave two delete
            // buttons or keep one for a new event.
            if (btnDelete != null)
                layout.Children.Remove(btnDelete);

            if (!isNew)
            {
                // Pinned to the bottom 60 units of the page, drawn over the table, which fills the
                // full height.
                layout.Children.Add(btnDelete,
                                    Constraint.Constant(0),
                                    Constraint.RelativeToParent(p => p.Height - 60),
                                    Constraint.RelativeToParent(p => p.Width),
                                    Constraint.Constant(60));
            }

            // Called once straight away so the End Repeat row matches the current repeat value
            // before any change fires.
            repeatPicker.PropertyChanged += (sender, e) => ToggleRepeater();
            ToggleRepeater();
            // Only an EndRecurring change updates the label, since its message text is set
            // manually rather than bound.
            ViewModel.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(ViewModel.EndRecurring)) endRepeatPicker.Text = ViewModel.EndRecurringMessage; };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            endRepeatPicker.Text = ViewModel.EndRecurringMessage;
        }

        void ToggleRepeater()
        {
            // Root[1] is the repeat section: item 0 is the repeat picker, item 1 the End Repeat
            // row when shown. For example, choosing "Every Week" with Count 1 inserts the row, and
            // going back to "Never" with Count 2 removes it.
            var section = (TableSection)tableView.Root[1];
            if (repeatPicker.Text == "Never")
            {
                if (section.Count > 1)
                    section.RemoveAt(1);
            }
            else
            {
                if (section.Count == 1)
                    section.Insert(1, endRepeatPicker);
            }
        }
    }
}
