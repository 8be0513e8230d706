using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption and a one-line text entry.
    /// </summary>
    public class CustomEntryCell : BaseCustomViewCell
    {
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
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            LblPlaceHolder.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName)
                    entry.Placeholder = Label;
            };

            Layout.Children.Add(LblPlaceHolder, Constraint.Constant(20), Constraint.Constant(10));
            Layout.Children.Add(entry,
                Constraint.RelativeToParent(p => p.Width * 0.35),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width * 0.65 - 20),
                Constraint.RelativeToParent(p => p.Height));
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
