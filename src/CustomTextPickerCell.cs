/*
 * Builds a table row whose value is picked from a list of texts, keeping the picker's selection
 * and the bindable Text in step both ways. Picking an item sets Text; setting Text, or loading new
 * items with SetItems, runs SelectText to find that text among the items. A Text that is not among
 * the items stays set while the picker shows nothing selected.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption and a picker of texts; the picked text is the cell's Text.
    /// </summary>
    public class CustomTextPickerCell : BaseCustomViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomTextPickerCell), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomTextPickerCell)bindable).SelectText());

        readonly Picker picker;

        public CustomTextPickerCell()
        {
            picker = new Picker { HorizontalOptions = LayoutOptions.End };
            // Negative indices mean no selection and are ignored, so a cleared selection never
            // wipes Text.
            picker.SelectedIndexChanged += (sender, e) =>
            {
                if (picker.SelectedIndex >= 0)
                    Text = picker.Items[picker.SelectedIndex];
            };

            AddValueView(picker, 0.4);
        }

        public string Placeholder
        {
            get { return Label; }
            set { Label = value; picker.Title = value; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public void SetItems(params string[] items)
        {
            picker.Items.Clear();
            foreach (var item in items)
                picker.Items.Add(item);
            SelectText();
        }

        void SelectText()
        {
            // IndexOf gives -1 for a text not in the list, e.g. Text "Tue" with items "Mon" and
            // "Wed" selects nothing.
            picker.SelectedIndex = Text == null ? -1 : picker.Items.IndexOf(Text);
        }

        public override void Unfocus()
        {
            picker.Unfocus();
        }
    }
}
