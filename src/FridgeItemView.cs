/*
 * Draws one fridge item as two full-size layers stacked in an absolute layout: a framed note and a
 * bordered picture. Each layer shows or hides itself through a binding on the inherited binding
 * context. The note layer shows when IsNote is true. The picture layer shows when SmallImage is
 * non-null, or non-empty if it is a string. Both builder methods are static and return detached
 * views, and the constructor wires their visibility.
 */
using MimeTro.Core;
using Xamarin.Forms;
using XLabs.Forms;
using XLabs.Forms.Mvvm;
using XLabs.Ioc;
using XLabs.Platform;
using Button = Xamarin.Forms.Button;

namespace MimeTro.Core
{
    class FridgeItemView : AbsoluteLayout
    {
        public FridgeItemView()
        {
            var noteLayout = CreateNoteLayout();
            var pictureLayout = CreatePictureLayout();

            noteLayout.SetBinding(VisualElement.IsVisibleProperty, "IsNote");
            // NonNullToBooleanConverter with its default, non-inverted setting turns the image
            // value into visibility, so an empty string also hides the picture layer.
            pictureLayout.SetBinding(VisualElement.IsVisibleProperty, "SmallImage", BindingMode.OneWay, new NonNullToBooleanConverter());

            // Proportional rectangle (0,0,1,1) with AbsoluteLayoutFlags.All makes each layer fill
            // the whole view, so the second one added draws on top of the first.
            this.Children.Add(noteLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            this.Children.Add(pictureLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        static View CreateNoteLayout()
        {
            var authorLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = FontSize.Small,
                    TextColor = Color.White,
                    XAlign = TextAlignment.Center,
                    YAlign = TextAlignment.Center,
                    HeightRequest = 25,
                };
            // Middle truncation keeps the start and end of long note text when it does not fit.
            var textLabel = new Label
                {
                    FontSize = FontSize.MicroSmall,
                    TextColor = Color.White,
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    XAlign = TextAlignment.Center,
                };

            var stackLayout = new StackLayout
                {
                    Padding = new Thickness(10, 0),
                    Spacing = 10,
                    Children =
                        {
                            authorLabel,
                            textLabel
                        }
                };

            // Binding paths resolve against the fridge item in the inherited binding context,
            // reading the author's first name and the note text.
            authorLabel.SetBinding(Label.TextProperty, "author.first_name");
            textLabel.SetBinding(Label.TextProperty, "text");

            var image = new Image
                {
                    Source = "fridge_note_frame_bg.png",
                    Aspect = Aspect.AspectFit
                };

            // The frame image and the text stack share the origin and the parent width, so the
            // text sits over the frame; their heights are left to their own measurement.
            var relativeLayout = new RelativeLayout();
            relativeLayout.Children.Add(
                image, 
                Constraint.Constant(0),
                Constraint.Constant(0),
                            Constraint.RelativeToParent(p=>p.Width));
            relativeLayout.Children.Add(stackLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width));

            return relativeLayout;
        }

        static View CreatePictureLayout()
        {
            var image = new Image
                {
                    Aspect = Aspect.AspectFill
                };

            var border = new BoxView
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            // The white box shows only when IsImage is true, giving images a border that other
            // pictures lack.
            border.SetBinding(VisualElement.IsVisibleProperty, "IsImage");

            var stackLayout = new AbsoluteLayout();

            image.SetBinding(Image.SourceProperty, "SmallImage");

            stackLayout.Children.Add(border, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // With all flags proportional, x and y 0.5 centre a 0.9-by-0.9 box, leaving a 5% white
            // margin on each side of the border.
            stackLayout.Children.Add(image, new Rectangle(0.5, 0.5, 0.9, 0.9), AbsoluteLayoutFlags.All);
            return stackLayout;
        }
    }
}
