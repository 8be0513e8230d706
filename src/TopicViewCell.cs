/*
 * Builds a list row for a topic: a white RelativeLayout with grey lines top and bottom, a 15-wide
 * colour strip on the left bound to ItemColour, and an arrow image near the right edge. Its main
 * column holds the Subject and Changed labels above a row of avatars. The labels and the strip
 * update through ordinary bindings. The avatars are rebuilt in code from a TopicItemModel's
 * Participants each time the binding context changes.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class TopicViewCell : ViewCell
    {
        /// <summary>
        /// Holds the avatar images, which are emptied and refilled on each binding context change.
        /// </summary>
        readonly StackLayout profileStack;

        public TopicViewCell()
        {
            var subjectLabel = new Label {
                TextColor = Colours.DarkText,
                FontFamily = FontFamily.Condensed,
                FontSize = FontSize.Large,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            subjectLabel.SetBinding(
                Label.TextProperty,
                new Binding("Subject")
            );
            var changedLabel = new Label {
                FontFamily = FontFamily.Thin,
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.DarkText,
            };
            changedLabel.SetBinding(Label.TextProperty, new Binding("Changed"));
            var statusColour = new BoxView {
                BackgroundColor = Color.White
            };
            statusColour.SetBinding(
                BoxView.BackgroundColorProperty,
                new Binding("ItemColour")
            );
            this.profileStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 10),
                Spacing = 10
            };
            var labelStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0),
                Spacing = 0,
                Children = {
                    subjectLabel,
                    changedLabel,
                    this.profileStack
                }
            };
            var arrow = new Image() {
                Source = "arrow.png",
                HeightRequest = 50
            };
            var stack = new RelativeLayout {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };

            stack.Children.Add(
                LayoutExtensions.GreyLine(),
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return p.Width; })
            );

            // The label column starts 30 in from the left, clear of the 15-wide status strip, and
            // 30 down. It is 80 percent of the row's width.
            stack.Children.Add(
                labelStack,
                Constraint.RelativeToParent((p) => {
                    return 30;
                }),
                Constraint.RelativeToParent((p) => {
                    return 30;

                }),
                Constraint.RelativeToParent(
                    (p) => { return p.Width * 0.80; }
                )
            );
            // The arrow sits at 90 percent of the width and is centred vertically. In a 400 by 140
            // row with a 50-high arrow, it lands at x 360, y 45.
            stack.Children.Add(
                arrow,
                Constraint.RelativeToParent(
                    (p) => { 
                        return p.Width - ( p.Width * 0.10 );
                    }
                ),
                Constraint.RelativeToParent(
                    (p) => { 
                        return ( p.Height - arrow.Height ) * 0.50;
                    }
                )
            );
            stack.UpdateConstraints( arrow );

            // This second grey line is placed at y equal to the row height, along the bottom edge.
            stack.Children.Add(
                LayoutExtensions.GreyLine(),
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return p.Height; }),
                Constraint.RelativeToParent((p) => { return p.Width; })
            );

            // The status strip is added after the other children, so it draws over the left end of
            // the top grey line.
            stack.Children.Add(
                statusColour,
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return 0; }),
                Constraint.RelativeToParent((p) => { return 15; }),
                Constraint.RelativeToParent((p) => { return p.Height; })
            );

            View = stack;
        }

        /// <summary>
        /// Subject is a bindable property on the cell itself, with an empty-string default. The
        /// subject label reads Subject from the inherited binding context instead.
        /// </summary>
        public static readonly BindableProperty SubjectProperty = 
            BindableProperty.Create<TopicViewCell, string>(
                                    p => p.Subject, "");

        public string Subject {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The cast yields null for any context that is not a TopicItemModel. ConfigureAvatars
            // then leaves the avatar row empty.
            var model = View.BindingContext as TopicItemModel;
            ConfigureAvatars( model );
        }

        protected void ConfigureAvatars( TopicItemModel model )
        {
            // Clearing first stops avatars from an earlier binding context piling up when the cell
            // is given a new item.
            profileStack.Children.Clear();
            if( model == null )
            {
                return;
            }

            ConfigureParticipants( model.Participants );
        }

        protected void ConfigureParticipants( List<UserModel> list )
        {
            if( list == null ) 
                return;

            // Take runs before the null check, so null entries use up places: if two of the first
            // six users are null, only four avatars appear. Six 40-wide avatars with spacing 10
            // need 290 units across.
            foreach( var user in list.Take( 6 ) )
            {
                if (user == null)
                {
                    Logger.Error("TopicViewCell#ConfigureParticipants", "NULL user data in list. Bypassing entry...");
                    continue;
                }

                var image = new ExtendedCircleImage()
                {
                    Aspect = Aspect.AspectFill,
                    Source = user.AvatarUri,
                    BorderColor = user.BorderColour,
                    BorderWidth = 1,
                    WidthRequest = 40,
                    HeightRequest = 40
                };
                profileStack.Children.Add( image );
            }
        }
    }
}
