using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// A table row with a caption above a multi-line text editor.
    /// </summary>
    public class CustomEditorCell : BaseCustomViewCell
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomEditorCell), null, BindingMode.TwoWay);

        readonly Editor editor;

        public CustomEditorCell()
        {
            editor = new Editor
            {
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.DarkText
            };
            editor.SetBinding(Editor.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));

            Layout.Children.Add(LblPlaceHolder, Constraint.Constant(20), Constraint.Constant(10));
            Layout.Children.Add(editor,
                Constraint.Constant(15),
                Constraint.RelativeToView(LblPlaceHolder, (p, v) => v.Y + v.Height + 5),
                Constraint.RelativeToParent(p => p.Width - 30),
                Constraint.RelativeToView(LblPlaceHolder, (p, v) => p.Height - v.Y - v.Height - 10));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public override void Unfocus()
        {
            editor.Unfocus();
        }
    }
}
