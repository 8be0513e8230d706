/*
 * Abstract base for form rows that pair a caption on the left with a value control. The cell's
 * view is a RelativeLayout. A subclass builds its control and passes it to AddValueView, which
 * positions both the caption and the control. The subclass must also supply Unfocus.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public abstract class BaseCustomViewCell : ViewCell
    {
        protected readonly RelativeLayout Layout;
        protected readonly Label LblPlaceHolder;

        protected BaseCustomViewCell()
        {
            LblPlaceHolder = new Label
            {
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.DarkText,
            };

            Layout = new RelativeLayout {HorizontalOptions = LayoutOptions.FillAndExpand};

            View = Layout;
        }

        public string Label
        {
            get { return LblPlaceHolder.Text; }
            set { LblPlaceHolder.Text = value; }
        }

        // the caption on the left, the control holding the value on the rest of the row
        protected void AddValueView(View view, double left)
        {
            // The caption joins the layout only here, so it stays off-screen until a subclass
            // calls this method.
            Layout.Children.Add(LblPlaceHolder, Constraint.Constant(20), Constraint.Constant(10));
            // left is a fraction of the row width. With left 0.4 on a 300-wide row, the control
            // starts at x 120 and is 300×0.6−20 = 160 wide, leaving a 20 margin on the right. It
            // spans the full row height.
            Layout.Children.Add(view,
                Constraint.RelativeToParent(p => p.Width * left),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width * (1 - left) - 20),
                Constraint.RelativeToParent(p => p.Height));
        }

        public abstract void Unfocus();
    }
}
