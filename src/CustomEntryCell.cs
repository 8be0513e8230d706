/*
 * Builds a table row whose value side is a text entry kept in two-way sync with the cell's
 * bindable Text, so a binding on Text both fills the entry and receives what is typed. The entry's
 * placeholder follows the caption, and IsPassword, Keyboard and Unfocus pass straight through to
 * the entry.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption and a one-line text entry.
    /// </summary>
    public class CustomEntryCell : BaseCustomViewCell
    {
        /// <summary>
        /// Two-way by default, so a plain binding on Text writes typed text back to its source.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEntryCell), null, BindingMode.TwoWay);

        readonly Entry entry;

        public CustomEntryCell()
        {
            entry = new Entry
            {
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.DarkText,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The binding's source is the cell rather than its binding context, so the entry reads
            // and writes the cell's own Text.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            LblPlaceHolder.PropertyChanged += (sender, e) =>
            {
                // Only text changes of the caption label matter; each one copies the cell's Label
                // into the entry's placeholder.
                if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName)
                    entry.Placeholder = Label;
            };

            AddValueView(entry, 0.35);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsPassword
        {
            get { return entry.IsPassword; }
            set { entry.IsPassword = value; }
        }

        public Keyboard Keyboard
        {
            get { return entry.Keyboard; }
            set { entry.Keyboard = value; }
        }

        public override void Unfocus()
        {
            entry.Unfocus();
        }
    }
}
