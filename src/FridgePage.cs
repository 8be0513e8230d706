/*
 * Builds the fridge screen as one clipped AbsoluteLayout. It holds a shrunken grid of fridge
 * items, several full-screen overlays (note preview, picture preview, the add-item menu and the
 * add-note, add-magnet and add-picture dialogs), an onboarding hint and a profanity layout. The
 * constructor creates every view once, and each overlay's IsVisible is bound to view model state,
 * so the view model decides which overlay shows by setting or clearing those properties. Most
 * bindings are string or nameof property paths resolved against the inherited binding context, and
 * buttons and taps route back into view model commands. OnAppearing then plays the fridge's intro
 * animation, enables adding items and fades in the add-icon hint when the view model asks for it.
 */
namespace MimeTro.Core
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    using XLabs.Forms.Controls;

    /// <summary>
    /// Page for the fridge, typed on FridgeViewModel through BaseView; the ViewModel property it
    /// reads below comes from that base.
    /// </summary>
    public class FridgePage:BaseView<FridgeViewModel>
    {
        /// <summary>
        /// The overlay fields are assigned and added to the root in the constructor; after
        /// construction only fridgeLayout, rootLayout and hintAddIconLayout are read again, by
        /// OnAppearing.
        /// </summary>
        private View addNewItemLayout;

        private View notePreviewLayout;

        private View addNewPictureLayout;

        /// <summary>
        /// Kept as a field because OnAppearing scales and translates it after it has been laid out.
        /// </summary>
        private View fridgeLayout;

        private View addMagnetLayout;

        private View addNoteLayout;

        private View picturePreviewLayout;

        /// <summary>
        /// Its measured Width and Height feed the translation that OnAppearing computes for the
        /// fridge.
        /// </summary>
        private AbsoluteLayout rootLayout;

        /// <summary>
        /// Kept so OnAppearing can attach a tap recognizer to it and fade it in.
        /// </summary>
        private RelativeLayout hintAddIconLayout;

        public override string ID
        {
            get
            {
                // Fixed identifier for this page, overriding the base class member.
                return "fridge";
            }
        }

        /// <summary>
        /// Builds the whole view tree once. The order of the Children.Add calls on rootLayout
        /// matters, because an AbsoluteLayout draws later children above earlier ones.
        /// </summary>
        public FridgePage()
        {
            this.Title = "Fridge";

            this.BackgroundImage = "fridge_bg.png";

            // Sets the back button title shown on pages pushed from this one to an empty string,
            // so only the arrow appears.
            NavigationPage.SetBackButtonTitle(this, "");

            // Sets the attached bar colour property on the page itself, so a NavigationPage
            // hosting it can read it.
            this.SetValue(NavigationPage.BarBackgroundColorProperty, Color.FromRgb(128, 115, 247));

            // Clipping matters because the fridge grows past the root's bounds once OnAppearing
            // scales it to 1, and anything outside must not draw over neighbouring views.
            this.rootLayout = new AbsoluteLayout
                              {
                                  IsClippedToBounds = true
                              };

            // Static builder: its grid and its bindings depend only on the binding context
            // inherited from the page.
            this.fridgeLayout = CreateFridgeView();

            this.addNewItemLayout = this.CreateAddNewItemPopup();

            this.notePreviewLayout = this.CreateNotePreviewPopup();

            this.picturePreviewLayout = this.CreatePicturePreviewPopup();

            this.addNewPictureLayout = this.CreateAddNewPictureDialog();

            this.addMagnetLayout = this.CreateAddNewMagnetDialog();

            this.addNoteLayout = this.CreateAddNewNoteDialog();

            // A size of -1 lets the fridge take its own measured size, and proportional position
            // 0.5 centres it. The 0.3 scale is its starting state; OnAppearing animates it to full
            // size.
            this.rootLayout.Children.Add(this.fridgeLayout, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);
            this.fridgeLayout.Scale = 0.3f;

            // Each overlay spans the full root (0,0,1,1 with all flags proportional), and its
            // IsVisible binding decides whether it shows. The add dialogs are added after the
            // previews, so they stack above them, and the picture dialog is topmost among the
            // overlays.
            this.rootLayout.Children.Add(this.notePreviewLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.rootLayout.Children.Add(this.picturePreviewLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.rootLayout.Children.Add(this.addNewItemLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.rootLayout.Children.Add(this.addNoteLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            
            this.rootLayout.Children.Add(this.addMagnetLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.rootLayout.Children.Add(this.addNewPictureLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Holds only the hint. Its InputTransparent setting is part of how taps on this layer
            // are routed; check touch behaviour on the hint if you change it.
            var hintContainer = new RelativeLayout
                                {
                                    InputTransparent = true
                                };

            // The hint comes from a base-class helper, given a text key and the name of the
            // ShowAddIconHint flag, which OnAppearing also checks before fading the hint in.
            this.hintAddIconLayout = OnboardingHintLayout("AddIconHintText", nameof(ViewModel.ShowAddIconHint), false);

            // Right-aligns the hint 10 units from the parent's right edge, at the top, 60% of the
            // parent's width and 120 high. For example, with a 400-wide parent the hint is 240
            // wide and x = 400 - 240 - 10 = 150.
            hintContainer.Children.Add(this.hintAddIconLayout, Constraint.RelativeToParent(p => p.Width - this.hintAddIconLayout.Width - 10), Constraint.RelativeToParent(p => 0), Constraint.RelativeToParent(p => p.Width * 0.6f), Constraint.RelativeToParent(p => 120));
            // The x constraint reads the hint's own Width, so the container is asked to
            // re-evaluate this view's constraints rather than keep a position computed before the
            // hint had a size.
            hintContainer.UpdateConstraints(this.hintAddIconLayout);

            // Added after all overlays, so the hint draws above them.
            this.rootLayout.Children.Add(hintContainer);

            // Centred horizontally at the top with its own measured size, and added last so it
            // sits above everything else.
            this.rootLayout.Children.Add(ProfanityLayout(), new Rectangle(0.5, 0, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            this.Content = this.rootLayout;

            // add button
            var addButton = new ToolbarItem
                                 {
                                     Icon = "add"
                                 };

            // The toolbar button runs AddNewItemCommand, the same command the hint's tap
            // recognizer runs in OnAppearing.
            addButton.SetBinding<FridgeViewModel>(MenuItem.CommandProperty, vm => vm.AddNewItemCommand);

            this.ToolbarItems.Add(addButton);
        }

        /// <summary>
        /// Runs on every appearance of the page. It waits two seconds, animates the fridge for 400
        /// ms, waits one more second, sets CanAddNewItem and then handles the hint. Being async
        /// void, exceptions from the awaited steps are not returned to any caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Delay before the intro animation. It is applied on each appearance, not only the
            // first.
            await Task.Delay(TimeSpan.FromSeconds(2));

            // Both animations are started before either is awaited, so they run at the same time.
            var scaleAnimation = this.fridgeLayout.ScaleTo(1, 400);

            // TranslateTo sets an absolute translation, not an offset. The fridge is centred, so
            // its left edge sits at (root width - fridge width) / 2, and this translation cancels
            // that offset, moving its top-left corner to the root's top-left. Example: root 400
            // wide and fridge 700 wide gives a left edge of -150 and a translation of 350 - 200 =
            // 150, ending at 0. Repeat appearances compute the same target, so nothing
            // accumulates.
            var translateAnimation = this.fridgeLayout.TranslateTo(
                this.fridgeLayout.Bounds.Width / 2 - this.rootLayout.Width / 2,
                this.fridgeLayout.Bounds.Height / 2 - this.rootLayout.Height / 2,
                400);

            // Completes when both the 400 ms scale and the 400 ms translation have finished.
            await Task.WhenAll(scaleAnimation, translateAnimation);

            await Task.Delay(TimeSpan.FromSeconds(1));

            // The flag is raised only after the animation and a further second have passed, and on
            // every appearance.
            this.ViewModel.CanAddNewItem = true;

            if (this.ViewModel.ShowAddIconHint)
            {
                // A recognizer is attached only when the hint has none, so later appearances do
                // not stack extra recognizers that would each run the command.
                if (this.hintAddIconLayout.GestureRecognizers.None())
                {
                    // The command object is read from the view model once, at this moment; it is
                    // assigned, not bound, so a command replaced later on the view model is not
                    // picked up.
                    this.hintAddIconLayout.GestureRecognizers.Add(new TapGestureRecognizer
                                                                  {
                                                                      NumberOfTapsRequired = 1,
                                                                      Command = this.ViewModel.AddNewItemCommand
                                                                  });
                }

                // Fades the hint to full opacity with the default duration; the starting opacity
                // comes from the helper that built it.
                await this.hintAddIconLayout.FadeTo(1);
            }
        }

        /// <summary>
        /// Builds the fridge: a full-size background image with a grid of items laid over it.
        /// </summary>
        private static View CreateFridgeView()
        {
            var parentLayout = new CustomFridgeLayout();

            var fridgeImage = new Image
                              {
                                  Aspect = Aspect.Fill,
                                  Source = "fridge.png"
                              };

            // A fixed grid of 4 columns by 9 rows, each cell 150 by 150 with 15 spacing. That is
            // 4×150 + 3×15 = 645 units wide and 9×150 + 8×15 = 1470 tall. Each item is rendered
            // with FridgeItemView.
            var grid = new BindableGrid
                               {
                                   ColumnSpacing = 15,
                                   RowSpacing = 15,
                                   ColumnDefinitions = new ColumnDefinitionCollection
                                                                        {
                                                                            new ColumnDefinition
                                                                                {
                                                                                    Width = 150
                                                                                },
                                                                            new ColumnDefinition
                                                                                {
                                                                                    Width = 150
                                                                                },
                                                                            new ColumnDefinition
                                                                                {
                                                                                    Width = 150
                                                                                },
                                                                            new ColumnDefinition
                                                                                {
                                                                                    Width = 150
                                                                                }
                                                                        },
                                   RowDefinitions = new RowDefinitionCollection
                                                                     {
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },
                                                                         new RowDefinition
                                                                         {
                                                                             Height = 150
                                                                         },

                                                                     },
                                   ItemTemplate = new DataTemplate(typeof(FridgeItemView))
                               };

            // These paths are plain strings, so renaming FridgeItems or FridgeItemSelectedCommand
            // on the view model will not raise a compile error and will leave the grid empty or
            // unresponsive.
            grid.SetBinding(BindableGrid.ItemsSourceProperty, "FridgeItems");
            grid.SetBinding(BindableGrid.SelectedItemCommandProperty, "FridgeItemSelectedCommand");

            // position things
            parentLayout.Children.Add(
                fridgeImage,
                new Rectangle(0.5, 0, 1, 1),
                AbsoluteLayoutFlags.All);

            // The image was added first, so the grid draws over it. Only X and size are
            // proportional, so the grid is centred horizontally at 90% of the width and full
            // height, but its Y of 90 is an absolute offset in units.
            parentLayout.Children.Add(
                grid,
                new Rectangle(0.5, 90, 1 - 0.1f, 1),
                AbsoluteLayoutFlags.XProportional
                | AbsoluteLayoutFlags.SizeProportional);

            return parentLayout;
        }

        /// <summary>
        /// Full-screen preview for a selected note: the author's first name and the note text on a
        /// frame image. It shows only when the converter matches the selected item as a note, and a
        /// tap anywhere on it runs DismissPopupCommand.
        /// </summary>
        public View CreateNotePreviewPopup()
        {
            // image backing for popup
            var backingImage = new Image()
                                {
                                    Source = "fridge_note_frame_bg.png",
                                    Aspect = Aspect.AspectFit
                                };

            var authorLabel = new Label
                              {
                                  FontAttributes = FontAttributes.Bold,
                                  FontSize = FontSize.Large,
                                  TextColor = Color.White,
                                  HeightRequest = 40,
                                  XAlign = TextAlignment.Center,
                                  YAlign = TextAlignment.Center
                              };

            // The path uses the model's own lowercase member names (author, first_name), which
            // must match exactly for the binding to resolve.
            authorLabel.SetBinding(Label.TextProperty, "SelectedFridgeItem.author.first_name");

            var noteLabel = new Label
                            {
                                TextColor = Color.White,
                                FontSize = FontSize.Large,
                                VerticalOptions = LayoutOptions.CenterAndExpand,
                                XAlign = TextAlignment.Center,
                                YAlign = TextAlignment.Center
                            };

            // The note text passes through StringMaxLengthConverter, so whitespace runs are
            // collapsed and text over 128 characters is cut, with "..." appended.
            noteLabel.SetBinding<FridgeViewModel>(Label.TextProperty, vm => vm.SelectedFridgeItem.text, converter: new StringMaxLengthConverter());

            var contentLayout = new StackLayout
                                {
                                    Padding = new Thickness(20, 10, 20, 30),
                                    Spacing = 10,
                                    Children =
                                    {
                                        authorLabel,
                                        noteLabel,
                                    }
                                };

            // A RelativeLayout is used so the content's height can be derived from the parent's
            // width.
            var noteContainer = new RelativeLayout();
            // The content is as wide as the parent, and its height is that width divided by a
            // fixed ratio. For example, a width of 390 gives a height of about 299.7. The same
            // divisor sizes the note area in the add-note dialog, so the two stay alike.
            noteContainer.Children.Add(
                contentLayout,
                Constraint.RelativeToParent(p => (p.Width - contentLayout.Width) / 2),
                Constraint.RelativeToParent(p => (p.Height - contentLayout.Height) / 2),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Width / 1.3012820512820513));

            var parentLayout = new AbsoluteLayout
                               {
                                   BackgroundColor = Colours.FridgePreviewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Padding = 20,
                                   Opacity = 1
                               };

            // Visibility follows SelectedFridgeItem through IsFridgeItemConverter with the Note
            // type. The picture preview binds the same property with the Image type, so the
            // converter decides which preview, if either, appears.
            parentLayout.SetBinding(
                VisualElement.IsVisibleProperty,
                nameof(this.ViewModel.SelectedFridgeItem),
                BindingMode.OneWay,
                new IsFridgeItemConverter(IsFridgeItemConverter.FridgeItemType.Note));

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The command is bound by path rather than assigned, so it tracks the view model's
            // current DismissPopupCommand.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.DismissPopupCommand));

            parentLayout.GestureRecognizers.Add(tapGestureRecognizer);

            // Anchored to the right edge (x = 1) at 96% width and full height.
            parentLayout.Children.Add(
                backingImage, new Rectangle(1f, 0.5, 0.96, 1), AbsoluteLayoutFlags.All);

            parentLayout.Children.Add(noteContainer, new Rectangle(.5, .5, 1, 1), AbsoluteLayoutFlags.All);

            return parentLayout;
        }

        /// <summary>
        /// Full-screen preview for a selected picture: the large image with its caption. A tap
        /// anywhere on the overlay dismisses it.
        /// </summary>
        public View CreatePicturePreviewPopup()
        {
            var parentLayout = new AbsoluteLayout
                               {
                                   BackgroundColor = Colours.FridgePreviewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Padding = 20,
                                   Opacity = 1
                               };

            var pictureImage = new Image()
                               {
                                   Aspect = Aspect.AspectFit
                               };

            // Binds to the item's LargeImage rather than the image used in the grid.
            pictureImage.SetBinding(Image.SourceProperty, "SelectedFridgeItem.LargeImage");

            var captionLabel = new Label()
                               {
                                   FontFamily = FontFamily.Condensed,
                                   FontSize = FontSize.MediumLarge,
                                   TextColor = Color.White,
                                   XAlign = TextAlignment.Center,
                                   YAlign = TextAlignment.Center
                               };

            captionLabel.SetBinding(Label.TextProperty, "SelectedFridgeItem.text");

            var tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.DismissPopupCommand));

            parentLayout.GestureRecognizers.Add(tapGestureRecognizer);

            // The picture fills the full width and the middle half of the height.
            parentLayout.Children.Add(pictureImage, new Rectangle(0.5, 0.5, 1, 0.5), AbsoluteLayoutFlags.All);

            // The caption sits 85% of the way down, 90% wide and centred, with its height left to
            // its own measurement.
            parentLayout.Children.Add(captionLabel, new Rectangle(0.5, 0.85f, 0.9, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            // Shown only when the converter matches the selected item as an image.
            parentLayout.SetBinding(
                VisualElement.IsVisibleProperty, 
                nameof(this.ViewModel.SelectedFridgeItem), 
                BindingMode.OneWay,
                new IsFridgeItemConverter(IsFridgeItemConverter.FridgeItemType.Image));

            return parentLayout;
        }

        /// <summary>
        /// Builds a title bar with the title centred, a cancel button on the left and an accept
        /// button on the right. The buttons are handed back through out parameters so each dialog
        /// can attach its own command or click handler.
        /// </summary>
        public View CreateHeading(string title, out ImageButton cancel, out ImageButton accept)
        {
            // The accept button is 50 high while the cancel button is 40; both have transparent
            // backgrounds so only their images show.
            var acceptButton = new ImageButton
            {
                Image = "add_dark",

                WidthRequest = 40,
                HeightRequest = 50,

                BackgroundColor = Color.Transparent,
            };

            var cancelButton = new ImageButton
            {
                Image = "close_dark",

                WidthRequest = 40,
                HeightRequest = 40,

                BackgroundColor = Color.Transparent,
            };

            var heading = new AbsoluteLayout
                          {
                              HeightRequest = 40,

                              Padding = 25,
                          };

            var headingLabel = new Label
                               {
                                   Text = title,
                                   FontAttributes = FontAttributes.Bold,
                                   FontSize = FontSize.ExtraLarge,
                                   FontFamily = FontFamily.Condensed,
                               };

            // Size -1 lets each child keep its own measured size, while proportional X of 0.5, 1
            // and 0 places them centre, right and left.
            heading.Children.Add(headingLabel, new Rectangle(0.5, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            heading.Children.Add(acceptButton, new Rectangle(1f, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            heading.Children.Add(cancelButton, new Rectangle(0f, 0.5, -1, -1), AbsoluteLayoutFlags.PositionProportional);

            // The out parameters must be assigned before returning; both buttons are already
            // attached to the heading at this point.
            cancel = cancelButton;
            accept = acceptButton;

            return heading;
        }

        /// <summary>
        /// Dialog for adding a picture: a white rounded panel holding the heading, a caption field
        /// and the chosen picture.
        /// </summary>
        public View CreateAddNewPictureDialog()
        {
            // popup 

            var parentLayout = new AbsoluteLayout
                               {
                                   BackgroundColor = Colours.FridgeAddNewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Padding = 20,
                                   Opacity = 1
                               };

            var popupView = new RoundedBoxView
                            {
                                CornerRadius = 6,
                                BackgroundColor = Color.White
                            };

            // Added first so the heading, caption and picture draw on top of the panel.
            parentLayout.Children.Add(popupView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // controls

            var pictureImage = new Image
                               {
                                   Aspect = Aspect.AspectFit,
                                   InputTransparent = true,
                                   WidthRequest = 200
                               };

            var caption = new ExtendedEntry
                          {
                              Placeholder = "Add a caption",
                              BackgroundColor = Color.Gray.WithLuminosity(0.9),
                              HasBorder = true
                          };

            // OneWayToSource pushes typed text into AddPictureViewModel.Caption, but changes made
            // on the view model never reach the entry. That is why the accept handler clears the
            // entry's text directly.
            caption.SetBinding(Xamarin.Forms.Entry.TextProperty, $"{nameof(this.ViewModel.AddPictureViewModel)}.{nameof(this.ViewModel.AddPictureViewModel.Caption)}", BindingMode.OneWayToSource);

            var vlayout = new StackLayout()
                          {
                              Spacing = 10
                          };

            var heading = CreateHeading("Add a picture", out var cancelButton, out var acceptButton);

            // Cancel uses the picture view model's CancelNoteCommand by path, so it follows
            // whichever AddPictureViewModel is currently set.
            cancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, $"{nameof(this.ViewModel.AddPictureViewModel)}.{nameof(this.ViewModel.AddPictureViewModel.CancelNoteCommand)}");

            // Order matters here. The field loses focus first, then the command runs while Caption
            // still holds the typed text, and only then is the entry cleared. Clearing it also
            // pushes null back into Caption through the OneWayToSource binding.
            acceptButton.Clicked += (sender, e) =>
                                        {
                                            caption.Unfocus();
                                            this.ViewModel.AddPictureViewModel.AddNoteCommand.Execute(null);
                                            caption.Text = null;
                                        };

            // Shows the picture currently held in AddPictureViewModel.SelectedPicture.
            pictureImage.SetBinding(Image.SourceProperty, $"{nameof(this.ViewModel.AddPictureViewModel)}.{nameof(this.ViewModel.AddPictureViewModel.SelectedPicture)}");

            var captionContainer = new ContentView()
                                   {
                                       Padding = new Thickness(20, 0),
                                       Content = caption
                                   };

            // Stacked top to bottom: heading, caption and picture, with 10 units between them.
            vlayout.Children.Add(heading);
            vlayout.Children.Add(captionContainer);

            vlayout.Children.Add(pictureImage);

            parentLayout.Children.Add(vlayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // Visibility is derived from the AddPictureViewModel property through
            // NonNullToBooleanConverter, so setting or clearing that property opens or closes the
            // dialog.
            parentLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(this.ViewModel.AddPictureViewModel), BindingMode.OneWay, new NonNullToBooleanConverter(false));

            return parentLayout;
        }

        /// <summary>
        /// Creates the add new note item view.
        /// </summary>
        /// <returns>The add new note item view.</returns>
        private View CreateAddNewNoteDialog()
        {
            // Multi-line editor for the note text. Its transparent background lets the frame image
            // behind it show through.
            var textBox = new ExtendedEditor
                          {
                              BackgroundColor = Color.Transparent,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                              Font = Fonts.Medium(Fonts.Thin)
                          };

            // OneWayToSource writes the text into AddNoteViewModel.Title only. Values set on the
            // view model do not come back to the editor, which is why the accept handler clears
            // it.
            textBox.SetBinding(Xamarin.Forms.Editor.TextProperty, $"{nameof(this.ViewModel.AddNoteViewModel)}.{nameof(this.ViewModel.AddNoteViewModel.Title)}", BindingMode.OneWayToSource);

            var popupView = new RoundedBoxView
                            {
                                CornerRadius = 6,
                                BackgroundColor = Color.White
                            };

            var backingImage = new Image()
                               {
                                   Source = "fridge_note_frame_bg.png",
                                   Aspect = Aspect.AspectFit,
                               };

            // Tapping the frame image focuses the editor, so the whole note area responds to a tap
            // and not just the editor's own bounds. The action is wrapped into a command by
            // StraightJacket.PrimaryUIAction.
            backingImage.GestureRecognizers.Add(new TapGestureRecognizer
                                                {
                                                    NumberOfTapsRequired = 1,
                                                    Command = StraightJacket.PrimaryUIAction(() => textBox.Focus())
                                                });

            var heading = this.CreateHeading("Write a note", out var cancelButton, out var acceptButton);

            // Bound by path to the note view model's CancelNoteCommand, so it tracks the current
            // AddNoteViewModel.
            cancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, $"{nameof(this.ViewModel.AddNoteViewModel)}.{nameof(this.ViewModel.AddNoteViewModel.CancelNoteCommand)}");

            // The command runs before the editor is cleared, so it sees the typed Title. Clearing
            // afterwards also writes null into Title through the OneWayToSource binding. Unlike
            // the picture dialog, focus is not released first.
            acceptButton.Clicked += (sender, e) =>
                                        {
                                            this.ViewModel.AddNoteViewModel.AddNoteCommand.Execute(null);
                                            textBox.Text = null;
                                        };

            var innerLayout = new AbsoluteLayout();

            // The frame image is right-anchored at 98% width and full height.
            innerLayout.Children.Add(backingImage, new Rectangle(1f, 0, 0.98, 1), AbsoluteLayoutFlags.All);

            // The editor is 92% wide and 70% tall, centred horizontally and 60% of the way down,
            // so it sits inside the frame below its top edge.
            innerLayout.Children.Add(textBox, new Rectangle(0.5, 0.60, 0.92, 0.7), AbsoluteLayoutFlags.All);

            // A RelativeLayout has no padding here, so the 20-unit insets are applied through the
            // constraints below instead.
            var parentLayout = new RelativeLayout
                               {
                                   BackgroundColor = Colours.FridgeAddNewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Opacity = 1,
                                   InputTransparent = false
                               };

            // The white panel is inset 20 on every side: it starts at 20,20 and is 40 smaller than
            // the parent in each dimension.
            parentLayout.Children.Add(
                popupView, 
                Constraint.Constant(20), 
                Constraint.Constant(20), 
                Constraint.RelativeToParent(p => p.Width - 40), 
                Constraint.RelativeToParent(p => p.Height - 40));

            // Width matches the panel; height is left to the heading's own measurement.
            parentLayout.Children.Add(
                heading,
                Constraint.Constant(20),
                Constraint.Constant(20), 
                Constraint.RelativeToParent(p => p.Width - 40));

            // The note area is centred at 75% of the parent width (x = 12.5%). Its top is
            // heading.Height + 20, and its height is the width over the same ratio used by the
            // note preview. Example: with a parent 400 wide it sits at x 50, is 300 wide and about
            // 230.5 high. Tying y to the heading re-evaluates it when the heading's size changes.
            parentLayout.Children.Add(
                innerLayout, 
                Constraint.RelativeToParent(p => p.Width * 0.125),
                Constraint.RelativeToView(heading, (lay, view) => heading.Height + 20),
                Constraint.RelativeToParent(p => p.Width * 0.75), 
                Constraint.RelativeToParent(p => (p.Width * 0.75) / 1.3012820512820513));

            // Visibility follows the AddNoteViewModel property through NonNullToBooleanConverter.
            parentLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(this.ViewModel.AddNoteViewModel), BindingMode.OneWay, new NonNullToBooleanConverter(false));

            return parentLayout;
        }

        /// <summary>
        /// Creates the add new magnet item view.
        /// </summary>
        /// <returns>The add new magnet item view.</returns>
        private View CreateAddNewMagnetDialog()
        {
            // popup 

            var parentLayout = new AbsoluteLayout
                               {
                                   BackgroundColor = Colours.FridgeAddNewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Padding = 20,
                                   Opacity = 1
                               };

            // White rounded panel behind the dialog's content, added first below so it draws
            // underneath.
            var popupView = new RoundedBoxView
                            {
                                CornerRadius = 6,
                                BackgroundColor = Color.White
                            };

            // Scrolling lets the magnet grid extend past the visible area of the dialog.
            var scrollview = new ScrollView();

            // Three equal star columns and seven equal star rows, with each magnet rendered as a
            // MagnetView.
            var grid = new BindableGrid
                               {
                                   VerticalOptions = LayoutOptions.StartAndExpand,
                                   ItemTemplate = new DataTemplate(typeof(MagnetView)),
                                   ColumnSpacing = 10,
                                   RowSpacing = 10,
                                   ColumnDefinitions = new ColumnDefinitionCollection
                                                                           {
                                                                               new ColumnDefinition
                                                                               {
                                                                                   Width
                                                                                       = new
                                                                                       GridLength(
                                                                                           1,
                                                                                           GridUnitType
                                                                                               .Star)
                                                                               },

                                                                               new ColumnDefinition
                                                                               {
                                                                                   Width
                                                                                       = new
                                                                                       GridLength(
                                                                                           1,
                                                                                           GridUnitType
                                                                                               .Star)
                                                                               },

                                                                               new ColumnDefinition
                                                                               {
                                                                                   Width
                                                                                       = new
                                                                                       GridLength(
                                                                                           1,
                                                                                           GridUnitType
                                                                                               .Star)
                                                                               }
                                                                           },
                                   RowDefinitions = new RowDefinitionCollection
                                                                        {
                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            },

                                                                            new RowDefinition
                                                                            {
                                                                                Height = new GridLength(1, GridUnitType.Star)
                                                                            }
                                                                        },
                               };

            var heading = CreateHeading("Add a magnet", out var cancelButton, out var acceptButton);

            // No accept step exists here; picking a magnet runs MagnetSelectedCommand instead.
            acceptButton.IsVisible = false;

            // Unlike the note and picture dialogs, cancel runs the page view model's
            // DismissPopupCommand rather than a command on a sub view model.
            cancelButton.SetBinding(Xamarin.Forms.Button.CommandProperty, nameof(this.ViewModel.DismissPopupCommand));

            // The magnets come from FridgeMagnets on the page's view model, not from
            // AddMagnetViewModel, even though visibility depends on the latter.
            grid.SetBinding(BindableGrid.ItemsSourceProperty, nameof(this.ViewModel.FridgeMagnets));
            
            scrollview.Content = grid;

            parentLayout.Children.Add(popupView, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            
            // The heading is pinned to the top at full width, with its height left to its own
            // measurement.
            parentLayout.Children.Add(heading, new Rectangle(0, 0, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            // Proportional Y places the child at (parent height - child height) × 0.85. With an
            // 85% height that is (H - 0.85H) × 0.85 = 0.1275H. For H = 600 the list is 510 high
            // and starts at 76.5, ending at 586.5.
            parentLayout.Children.Add(scrollview, new Rectangle(0, 0.85, 1, 0.85f), AbsoluteLayoutFlags.All);

            // Visibility follows AddMagnetViewModel through NonNullToBooleanConverter.
            parentLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(this.ViewModel.AddMagnetViewModel), BindingMode.OneWay, new NonNullToBooleanConverter(false));

            grid.SetBinding(BindableGrid.SelectedItemCommandProperty, nameof(this.ViewModel.MagnetSelectedCommand));

            return parentLayout;
        }

        /// <summary>
        /// The add-item menu: three tappable icons (note, picture, magnet) with labels, on a white
        /// band. A tap elsewhere on the overlay dismisses it.
        /// </summary>
        public View CreateAddNewItemPopup()
        {
            // popup 

            var parentLayout = new AbsoluteLayout
                               {
                                   BackgroundColor = Colours.FridgeAddNewItemBackground,
                                   HorizontalOptions = LayoutOptions.Fill,
                                   VerticalOptions = LayoutOptions.Fill,
                                   Padding = 20,
                                   Opacity = 1,
                                   IsVisible = false
                               };

            var popupView = new RoundedBoxView
            {
                CornerRadius = 6,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Row 0 holds the icons at 60 units and row 1 the labels at 30; with RowSpacing 15 the
            // grid is 105 high, which fits within the 150-unit band behind it.
            var grid = new Grid
                                 {
                                     RowDefinitions =
                                     {
                                         new RowDefinition { Height = 60 },
                                         new RowDefinition { Height = 30 }
                                     },
                                     ColumnDefinitions =
                                     {
                                         new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                         new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                         new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                     },
                                     HorizontalOptions = LayoutOptions.CenterAndExpand,
                                     RowSpacing = 15
                                 };

            var imageNote = new Image()
                           {
                               Source = "add_note",
                               Aspect = Aspect.AspectFit,
                           };

            var imagePicture = new Image()
                               {
                                   Source = "add_picture",
                                   Aspect = Aspect.AspectFit
                               };

            var imageMagnet = new Image()
                              {
                                  Source = "add_magnet",
                                  Aspect = Aspect.AspectFit
                              };

            // Grid.Children.Add(view, column, row): the icons go in row 0, columns 0 to 2.
            grid.Children.Add(imageNote, 0, 0);

            grid.Children.Add(imagePicture, 1, 0);

            grid.Children.Add(imageMagnet, 2, 0);

            // The labels go in row 1, under the icons in the same column order.
            grid.Children.Add(new Label()
                              {
                                  Text = "Note",
                                  XAlign = TextAlignment.Center,
                                  FontFamily = FontFamily.Thin
                              }, 0, 1);

            grid.Children.Add(new Label()
                              {
                                  Text = "Picture",
                                  XAlign = TextAlignment.Center,
                                  FontFamily = FontFamily.Thin
                              }, 1, 1);

            grid.Children.Add(new Label()
                              {
                                  Text = "Magnet",
                                  XAlign = TextAlignment.Center,
                                  FontFamily = FontFamily.Thin
                              }, 2, 1);

            // Attached to the whole overlay, so taps on the dimmed area outside the icons dismiss
            // the menu.
            var dismissGestureRecognizer = new TapGestureRecognizer()
                                           {
                                               NumberOfTapsRequired = 1
                                           };

            dismissGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.DismissPopupCommand));

            parentLayout.GestureRecognizers.Add(dismissGestureRecognizer);

            // Each icon gets its own recognizer bound to its own command: note, magnet and picture
            // respectively.
            var addNoteTapGesture = new TapGestureRecognizer();
            var addMagnetTapGesture = new TapGestureRecognizer();
            var addPictureTapGesture = new TapGestureRecognizer();

            addNoteTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.AddNoteItemCommand));

            addMagnetTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.AddMagnetItemCommand));

            addPictureTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, nameof(this.ViewModel.AddPictureItemCommand));

            imageNote.GestureRecognizers.Add(addNoteTapGesture);

            imageMagnet.GestureRecognizers.Add(addMagnetTapGesture);

            imagePicture.GestureRecognizers.Add(addPictureTapGesture);

            // Only X, Y and width are proportional, so the band is full-width and centred
            // vertically, but its height is an absolute 150 units.
            parentLayout.Children.Add(popupView, new Rectangle(0.5, 0.5, 1, 150), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            // Centred the same way as the band, with its height left to its own rows, so it sits
            // inside the band.
            parentLayout.Children.Add(grid, new Rectangle(0.5, 0.5, 1, -1), AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            // The binding takes its path from the string "ShowAddNewItem" rather than nameof, so
            // renaming the property breaks it without a compile error.
            parentLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAddNewItem", BindingMode.OneWay));

            return parentLayout;
        }

        /// <summary>
        /// Converter used to trim strings to max length
        /// </summary>
        private class StringMaxLengthConverter : IValueConverter
        {
            /// <summary>
            /// Default limit of 128 characters. MaxLength can change it, but the note preview
            /// creates the converter without setting it.
            /// </summary>
            private int maxLength = 128;

            public int MaxLength
            {
                get
                {
                    return this.maxLength;
                }
                set
                {
                    this.maxLength = value;
                }
            }

            /// <summary>
            /// Turns the bound value into a single-line string of at most MaxLength characters,
            /// plus "..." when text was cut.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var s = value as string;

                // A null or non-string value becomes an empty string instead of being passed
                // through.
                if (s == null)
                {
                    return string.Empty;
                }

                // Any run of whitespace, including line breaks, becomes a single space; leading
                // and trailing runs are collapsed but not trimmed. For example, "a\r\n\r\nb"
                // becomes "a b".
                s = Regex.Replace(s, @"(\n|\r|\s)+", " ");

                // Truncation happens after whitespace is collapsed. A 300-character result becomes
                // its first 128 characters plus "...", 131 in all; a string of exactly 128
                // characters is returned unchanged.
                return s.Length > this.MaxLength ? s.Substring(0, this.MaxLength) + "..." : s;
            }

            /// <summary>
            /// Only needed for bindings that write back to the source. The Label text binding that
            /// uses this converter does not, so this throws NotSupportedException.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
