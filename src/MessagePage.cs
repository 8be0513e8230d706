/*
 * Shows one conversation: a banner, a message list bound to Messages, and an entry row with a
 * photo button, a text editor and a Send button bound to the view model's commands. A busy spinner
 * and a profanity layout are layered over the content. While the page is visible it listens for
 * "messages.loaded" and scrolls the list to the item it receives. It stops listening when the page
 * disappears. Configure adds an edit toolbar item when the topic can be edited.
 */
using System;
using System.Diagnostics;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using XLabs.Extensions;

namespace MimeTro.Core
{
    public class MessagePage : BaseView<MessageViewModel>
    {
        readonly ListView listView;
        readonly RelativeLayout bannerLayout;

        /// <summary>
        /// ID of the message last scrolled to, so repeated notifications for the same message do
        /// not scroll again.
        /// </summary>
        int lastScrolledMessageId;

        public override string ID { get { return "messages"; } }

        public MessagePage()
        {
            // The page title follows the view model's Subject.
            this.SetBinding(TitleProperty, "Subject");

            BackgroundColor = Colours.MessageBoardConversationPurple;

            listView = new ListView
            {
                BackgroundColor = Color.Transparent,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(typeof(MessageViewCell)),
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Messages");

            var buttonImage = new Image
            {
                Source = "icon_camera.png",
                WidthRequest = 40,
                HeightRequest = 40
            };

            // Tapping the camera image runs the view model's AddPhoto command.
            TapGestureRecognizer tapPhoto = new TapGestureRecognizer();
            tapPhoto.SetBinding(TapGestureRecognizer.CommandProperty, "AddPhoto");
            buttonImage.GestureRecognizers.Add(tapPhoto);

            var message = new ExtendedEditor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgb(249, 250, 251),
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                HeightRequest = FontSize.MediumLarge * 3,
                Font = Fonts.Medium(Fonts.Thin)
            };
            message.SetBinding(Editor.TextProperty, "TextMessage");

            var send = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                BorderWidth = 0,
                BorderRadius = 0,
                Text = "Send",
                FontAttributes = FontAttributes.Bold,
                FontSize = FontSize.Small,
                TextColor = Colours.LightGrey,
                IsEnabled = false,
                WidthRequest = 40
            };
            send.SetBinding(Button.CommandProperty, "AddMessage");

            // Send is enabled only while the editor has text, and its colour turns purple when
            // enabled and grey when disabled; it starts disabled with empty text.
            message.TextChanged += (sender, e) =>
            {
                send.IsEnabled = !string.IsNullOrEmpty(e.NewTextValue);
                send.TextColor = send.IsEnabled ? Colours.Purple : Colours.LightGrey;
            };

            // After sending, focus moves from the editor to the list so the keyboard is dismissed.
            send.Clicked += (sender, e) =>
            {
                message.Unfocus();
                listView.Focus();
            };

            var entryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(10, 5, 10, 5),
                BackgroundColor = Color.FromRgb(246, 247, 248),
                Children = { buttonImage, message, send }
            };

            bannerLayout = BannerLayout("BannerText", "ShowBanner", 100);

            // A single tap on the message list takes focus from the editor.
            TapGestureRecognizer hideKeyboard = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            hideKeyboard.Tapped += (sender, e) => message.Unfocus();
            listView.GestureRecognizers.Add(hideKeyboard);

            var activity = new ActivityIndicator
            {
                IsRunning = true
            };
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");

            // The spinner is added first, so the content stack is drawn over it and the profanity
            // layout over both.
            RelativeLayout rel = GamesPatternLayout();
            rel.HorizontalOptions = LayoutOptions.FillAndExpand;
            rel.VerticalOptions = LayoutOptions.FillAndExpand;
            rel.Children.Add(
                activity,
                Constraint.RelativeToParent(p => (p.Width - activity.Width) * 0.5),
                Constraint.RelativeToParent(p => (p.Height - activity.Height) * 0.5)
            );
            // With zero spacing, the banner, list and entry row stack edge to edge; the list's
            // FillAndExpand makes it take the height left over.
            rel.Children.Add(
                new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        bannerLayout, listView, entryLayout
                    },
                },
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width),
                Constraint.RelativeToParent(p => p.Height)
            );
            rel.Children.Add(
                ProfanityLayout(),
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(p => p.Width)
            );

            Content = rel;
        }

        /// <summary>
        /// Adds the edit toolbar item only when editing is allowed; otherwise no item is added.
        /// </summary>
        public void Configure(bool canEditTopic)
        {
            if (canEditTopic)
            {
                var edit = new ToolbarItem
                {
                    Icon = "edit_pencil.png"
                };
                edit.SetBinding(MenuItem.CommandProperty, "EditTopic");
                ToolbarItems.Add(edit);
            }
        }

        /// <summary>
        /// Runs on every appearance, so the banner setup and the subscription repeat each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel.ShowBanner)
            {
                // The tap recognizer is added only if the banner has none, so repeated appearances
                // don't stack handlers that run HideBanner.
                if (bannerLayout.GestureRecognizers.None())
                {
                    bannerLayout.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1,
                        Command = ViewModel.HideBanner
                    });
                }
                // Fades the banner to full opacity over 250 ms; the call is not awaited.
                bannerLayout.FadeTo(1, 250);
            }

            // Matched by the Unsubscribe in OnDisappearing, so each visible period has one
            // subscription; null items and the last scrolled ID are ignored.
            MessagingCenter.Subscribe<MessageItemModel>(this, "messages.loaded", (item) =>
            {
                if (item != null && item.MessageID != lastScrolledMessageId)
                {
                    Logger.Debug("MessagePage", "OnAppearing subscribe messages.loaded id={0} SCROLL TO POSITION", item.MessageID);
                    // Scrolls with animation so the loaded message sits at the bottom of the
                    // visible area.
                    listView.ScrollTo(item, ScrollToPosition.End, true);
                    lastScrolledMessageId = item.MessageID;
                }
            });
        }

        protected override void OnDisappearing()
        {
            // Stops listening before the base handler runs, so no scroll requests reach the page
            // while it is hidden.
            MessagingCenter.Unsubscribe<MessageItemModel>(this, "messages.loaded");

            base.OnDisappearing();
        }
    }
}
