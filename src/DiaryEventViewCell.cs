/*
 * Lays out one diary event row from a bound event item: a category icon at the left, a stack of
 * title, date summary, location, description and invitee avatars in the middle, and an edit button
 * at the right. Most parts bind by property name to the binding context, and the icon, location,
 * description and button hide through the item's HasCategory, HasLocation, HasDescription and
 * CanEditEvent flags. The invitee avatars are rebuilt in code whenever the binding context
 * changes. The edit button finds the enclosing page's DiaryViewModel and runs its edit command for
 * this item.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    /// <summary>
    /// One event of the diary list: category, title, date, location, description and invitees,
    /// with a pencil that opens the event for editing while it can still be edited.
    /// </summary>
    public class DiaryEventViewCell : ViewCell
    {
        /// <summary>
        /// Holds the avatars of the current item; OnBindingContextChanged clears and refills it.
        /// </summary>
        readonly StackLayout invitees;

        public DiaryEventViewCell()
        {
            var categoryImage = new Image { Aspect = Aspect.AspectFit, WidthRequest = 30, HeightRequest = 30, VerticalOptions = LayoutOptions.Start };
            categoryImage.SetBinding(Image.SourceProperty, "CategoryImage");
            categoryImage.SetBinding(VisualElement.IsVisibleProperty, "HasCategory");

            var title = new Label { FontFamily = FontFamily.Condensed, FontSize = FontSize.MediumLarge, TextColor = Colours.DarkText };
            title.SetBinding(Label.TextProperty, "Title");

            var date = new Label { FontFamily = FontFamily.Light, FontSize = FontSize.Small, TextColor = Colours.LightGrey };
            date.SetBinding(Label.TextProperty, "DateSummary");

            var location = new Label { FontFamily = FontFamily.Light, FontSize = FontSize.Small, TextColor = Colours.DarkText };
            location.SetBinding(Label.TextProperty, "Location");
            location.SetBinding(VisualElement.IsVisibleProperty, "HasLocation");

            var description = new Label { FontFamily = FontFamily.Light, FontSize = FontSize.Small, TextColor = Colours.DarkText, LineBreakMode = LineBreakMode.WordWrap };
            description.SetBinding(Label.TextProperty, "Description");
            description.SetBinding(VisualElement.IsVisibleProperty, "HasDescription");

            invitees = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };

            var edit = new Button
            {
                Image = "edit_pencil_grey.png",
                BackgroundColor = Color.Transparent,
                BorderWidth = 0,
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start
            };
            edit.SetBinding(VisualElement.IsVisibleProperty, "CanEditEvent");
            edit.Clicked += (sender, e) => EditEvent();

            var details = new StackLayout
            {
                Spacing = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { title, date, location, description, invitees }
            };

            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 10),
                BackgroundColor = Color.White,
                Children = { categoryImage, details, edit }
            };

            View = row;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Cleared first so avatars from an earlier binding context don't remain; a context
            // that isn't a DiaryEventItemModel, or has no invitees, leaves the row empty.
            invitees.Children.Clear();
            var item = BindingContext as DiaryEventItemModel;
            if (item == null || item.Invitees == null)
                return;

            foreach (var user in item.Invitees)
            {
                // Each invitee gets a 24 by 24 circle whose picture and border colour come from
                // that user.
                var avatar = BaseView<DiaryViewModel>.AvatarCircleImage(1, 24, 24);
                avatar.Source = user.AvatarImage;
                avatar.BorderColor = user.BorderColour;
                invitees.Children.Add(avatar);
            }
        }

        void EditEvent()
        {
            // Climbs the parent chain from the row's view to the first Page; a cell not inside a
            // page ends with null and the tap does nothing.
            Element element = View;
            while (element != null && !(element is Page))
                element = element.Parent;

            var viewModel = element == null ? null : element.BindingContext as DiaryViewModel;
            // The event item itself is both the CanExecute argument and the Execute argument, so
            // the view model decides whether this item may be edited.
            if (viewModel != null && viewModel.NavigateToEditDiaryEvent.CanExecute(BindingContext))
                viewModel.NavigateToEditDiaryEvent.Execute(BindingContext);
        }
    }
}
