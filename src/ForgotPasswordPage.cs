/*
 * Lays out the forgotten-password screen: a header pinned to the top and, beneath it, a scrolling
 * column with instructions, an email entry, a send button, a result message and a busy spinner.
 * Each changing piece is tied to the view model by a string binding path. ShowSendButton enables
 * the entry and shows the button, IsBusy runs the spinner, and MessageText and MessageColour fill
 * the result label. Pressing the keyboard's completion key runs the same ForgotPassword command
 * with a null parameter.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Controls;

namespace MimeTro.Core
{
    public class ForgotPasswordPage : BaseView<ForgotPasswordViewModel>
    {        
        public override string ID { get { return "forgot"; } }

        public ForgotPasswordPage()
        {        
            NavigationPage.SetHasNavigationBar( this, false );

            var header = HeaderLayout("Forgotten Password", Colours.Blue, "Close", "header_back.png" );

            var body = new RelativeLayout();

            body.Children.Add( header,   
                                Constraint.Constant( 0 ), 
                                Constraint.Constant( 0 ),
                                Constraint.RelativeToParent((p) => { return p.Width; }));

            var message = new Label
            {
                FontSize = FontSize.MicroSmall,
                Text = "Forgotten your password? That's okay, enter your email address and we'll send you a new one.",
                TextColor = Colours.DarkText
            };

            var emailEntry = EntryTextField("Email address", "Email", false, Keyboard.Email);
            emailEntry.SetBinding( Entry.IsEnabledProperty, "ShowSendButton");
            // The null check stops a Completed event from running the command when no view model
            // is attached.
            emailEntry.Completed += (object sender, EventArgs e) => {
                if( ViewModel != null ) {
                    ViewModel.ForgotPassword.Execute( null );
                }
            };

            var adultMessage = new Label
            {
                FontSize = FontSize.Small,
                Text = "If you login with a username, ask an adult to update your profile.",
                TextColor = Colours.LightGreyLine,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                XAlign = TextAlignment.Center
            };

            // IsRunning true holds only until a binding context arrives. From then on IsBusy
            // decides whether the spinner turns.
            var activity = new ActivityIndicator{ IsRunning = true };
            activity.SetBinding( ActivityIndicator.IsRunningProperty, "IsBusy" );

            var successText = new Label
            {
                FontSize = FontSize.SmallMedium,
                TextColor = Colours.Blue,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                LineBreakMode = LineBreakMode.WordWrap,
                XAlign = TextAlignment.Center
            };

            // Text and colour are bound separately, so the view model controls both what the
            // message says and how it is coloured.
            successText.SetBinding(Label.TextProperty, "MessageText");
            successText.SetBinding(Label.TextColorProperty, "MessageColour");

            var sendButton = RoundedButton("SEND", 220, "ForgotPassword");
            // The entry's IsEnabled and this button's IsVisible share ShowSendButton, so both
            // switch off together once the flag is false.
            sendButton.SetBinding(ExtendedButton.IsVisibleProperty, "ShowSendButton");

            var scroll = new ScrollView { 
                Content = new StackLayout {
                    Padding = 30,
                    Spacing = 0, 
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        message,
                        Spacer(20),
                        emailEntry,
                        GreyLineWithEntryText(),
                        Spacer(20),
                        adultMessage,
                        Spacer(70),
                        sendButton,
                        Spacer(20),
                        successText,
                        Spacer(5),
                        activity
                    } 
                }
            };

            // The scroll area starts where the header ends and fills the remaining height, using
            // header.Height when the constraints are evaluated. On a 640-high page with a 90-high
            // header, it sits at y 90 and is 550 tall.
            body.Children.Add( scroll,
                                Constraint.RelativeToParent((p) => { return 0; }),
                                Constraint.RelativeToParent((p) => { return header.Height; }),
                                Constraint.RelativeToParent((p) => { return p.Width; }),
                                Constraint.RelativeToParent((p) => { return p.Height - header.Height; }));

            Content = body;
        }
    }
}
