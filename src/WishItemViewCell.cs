/*
 * List cell for one wish entry, built in code and bound to a WishItemModel. A coloured category
 * header sits at the top, with a description row and a colour dot below it and an "Add a wish" row
 * pinned to the bottom. Bound flags decide which of these parts are shown, and the bound
 * LayoutHeightRequest sets the row height. Tapping the add row opens a modal edit page seeded with
 * a new wish that copies only the tapped item's category and colour.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
    public class WishItemViewCell : ViewCell
    {
        public WishItemViewCell ()
        {
            var categoryLabel = new Label {
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.Large,
                FontAttributes = FontAttributes.Bold,
                Text = "Category",
                TextColor = Color.White,
                LineBreakMode = LineBreakMode.WordWrap,
                XAlign = TextAlignment.Center,
                YAlign = TextAlignment.End,
                WidthRequest = Screen.Width,
            };
            // The binding replaces the placeholder "Category" text once a context is set.
            categoryLabel.SetBinding (Label.TextProperty, "Category");

            var categoryStack = new StackLayout {
                BackgroundColor = Colours.Grey,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(15,15,15,5),
                Children = { categoryLabel  }
            };
            // When ItemColour is bound, this binding overrides the grey background set above.
            categoryStack.SetBinding (StackLayout.BackgroundColorProperty, "ItemColour");
            categoryStack.SetBinding(StackLayout.IsVisibleProperty, "ShowCategory");

            // The label takes three quarters of the screen width, leaving room for the dot, spacer
            // and padding in its row.
            var description = new Label {
                FontFamily = FontFamily.Light,
                FontSize = FontSize.SmallMedium,
                Text = "Description",
                TextColor = Colours.DarkText,
                LineBreakMode = LineBreakMode.WordWrap,
                WidthRequest = Screen.Width * 0.75,
                YAlign = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start
            };
            description.SetBinding (Label.TextProperty, "Description");

            // CornerRadius is half of the 14-unit size, so the box draws as a circle.
            var descriptionIcon = new RoundedBoxView {
                CornerRadius = 7,
                WidthRequest = 14, 
                HeightRequest = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            descriptionIcon.SetBinding (RoundedBoxView.BackgroundColorProperty, "ItemColour");

            var descriptionStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(25, 5, 25, 5),
                Children = {
                    descriptionIcon,
                    new BoxView { WidthRequest = 10 },
                    description
                }
            };
            descriptionStack.SetBinding (StackLayout.IsVisibleProperty, "ShowDescription");

            var relativeLayout = new RelativeLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
            };
            // The row height comes from the bound model rather than being measured from the
            // children placed below.
            relativeLayout.SetBinding(RelativeLayout.HeightRequestProperty, "LayoutHeightRequest");

            // The header is pinned at the top-left, spans the full width and is a fixed 60 units
            // tall.
            relativeLayout.Children.Add (
                categoryStack, 
                xConstraint: Constraint.RelativeToParent (p => 0),
                yConstraint: Constraint.RelativeToParent (p => 0), 
                widthConstraint: Constraint.RelativeToParent (p => p.Width),
                heightConstraint: Constraint.RelativeToParent ( p => 60));

            // The description starts 80 units down while the header is visible (the 60-unit header
            // plus a 20-unit gap) and at 0 when the header is hidden. It has no width or height
            // constraint, so it keeps its own measured size.
            relativeLayout.Children.Add(
                descriptionStack,
                xConstraint: Constraint.RelativeToParent (p => 0), 
                yConstraint: Constraint.RelativeToView (categoryStack, (p, v) => v.IsVisible ? 80 : 0));
            relativeLayout.UpdateConstraints(descriptionStack);
            

            var addWishLabel =  new Label {
                FontSize = FontSize.SmallMedium,
                FontAttributes = FontAttributes.Bold,
                Text = "Add a wish",
                TextColor = Colours.DarkText
            };
            var addWishImage = new Image {
                Aspect = Aspect.AspectFit,
                Source = "circle_add.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            var addWishStack = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(20),
                    Children = { addWishImage, new BoxView { WidthRequest = 6}, addWishLabel }
            };
            addWishStack.SetBinding (StackLayout.IsVisibleProperty, "ShowAddWish");
            // BindingContext is read when the tap happens, so the item currently bound to the cell
            // is used. If the context is not a WishItemModel, the cast gives null and nothing
            // opens.
            addWishStack.GestureRecognizers.Add(new TapGestureRecognizer {
                NumberOfTapsRequired = 1,
                Command = StraightJacket.PrimaryUIAction(
                    async ()=> {
                        await NavigateToEditWish(View.BindingContext as WishItemModel);
                    }, false),
                }
            );

            // The add row sits 3 units from the left, at 80% of the parent's width and 60 units
            // tall. Its y is the parent's height minus its own, so in a 200-unit row a 60-unit
            // stack starts at 140.
            relativeLayout.Children.Add(
                addWishStack,
                xConstraint: Constraint.RelativeToParent (p => 3), 
                yConstraint: Constraint.RelativeToParent (p => p.Height - addWishStack.Height), 
                widthConstraint: Constraint.RelativeToParent (p => p.Width *0.80f),
                heightConstraint: Constraint.RelativeToParent (p => 60));
            relativeLayout.UpdateConstraints(addWishStack);

            View = relativeLayout;
        }

        protected async Task NavigateToEditWish(WishItemModel model)
        {
            // A missing model opens no page and records no analytics event.
            if (model==null)
                return;

            App.Instance.Analytics.TrackEvent("kidszone.profile", "add-wish");

            // Only the category and colour are copied, so the editor starts a blank wish in the
            // same category rather than editing the tapped item.
            var wishCopy = new WishItemModel() { 
                Category = model.Category, 
                ItemColour = model.ItemColour
            };

            // The callback configures the view model with the copy before the page is returned.
            // The result is cast to Page with "as", so a result that is not a Page becomes null.
            var page = ViewFactory.CreatePage<EditWishViewModel, EditWishPage>((vm, pg) => {
                vm.Configure(wishCopy);
            }) as Page;

            // The editor is pushed modally on the app's navigation stack.
            await App.Instance.Navigation.Navigation.PushModalAsync(page);               
        }
    }
}
