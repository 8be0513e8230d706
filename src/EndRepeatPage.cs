/*
 * Lets the user pick how a repeat ends. The choice comes from the view model's RepeatValues, and a
 * date row is added for every choice but the first. The date cell is rebuilt on each binding
 * context change so it binds to the new view model and its MaxDate. Toggling the row also swaps
 * the cell's maximum date between MaxDate and BaseViewModel.EndOfTime.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class EndRepeatPage : BaseView<EndRepeatViewModel>
    {
        readonly RelativeLayout layout;
        readonly TableView tableView;
        readonly CustomTextPickerCell repeatPicker;

        /// <summary>
        /// Not readonly because each binding context change replaces it.
        /// </summary>
        CustomDatePickerCell endRepeatPicker;

        public override string ID => "repeating.end";

        public EndRepeatPage()
        {
            repeatPicker = TextPickerCell("End Repeat", "Repeat");

            tableView = new TableView
            {
                HasUnevenRows = true,
                Intent = TableIntent.Form,
                Root = new TableRoot
                {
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

            Content = layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            Title = "End Repeat";

            // The old cell is removed before a new one is created, so the section never holds a
            // cell bound to a previous view model.
            if (endRepeatPicker != null)
                ((TableSection)tableView.Root[0]).Remove(endRepeatPicker);
            endRepeatPicker = DatePickerCell("Date", "EndRecurring", "MinDate", ViewModel.MaxDate);

            repeatPicker.PropertyChanged += (sender, e) => ToggleEndDate();
            repeatPicker.SetItems(ViewModel.RepeatValues);
            // Items are set before Text so the chosen value is among the picker's items.
            repeatPicker.Text = ViewModel.Repeat;
            ToggleEndDate();
        }

        void ToggleEndDate()
        {
            var section = (TableSection)tableView.Root[0];
            // The first RepeatValues entry means no end date. Hiding the row loosens its maximum
            // to EndOfTime, and showing it again restores MaxDate.
            if (repeatPicker.Text == ViewModel.RepeatValues[0])
            {
                if (section.Contains(endRepeatPicker))
                {
                    section.Remove(endRepeatPicker);
                    endRepeatPicker.MaximumDate = BaseViewModel.EndOfTime;
                }
            }
            else
            {
                if (!section.Contains(endRepeatPicker))
                {
                    endRepeatPicker.MaximumDate = ViewModel.MaxDate;
                    // Inserting at Count places the date row after the repeat picker.
                    section.Insert(section.Count, endRepeatPicker);
                }
            }
        }
    }
}
