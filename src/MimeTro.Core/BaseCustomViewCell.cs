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

        public abstract void Unfocus();
    }
}
