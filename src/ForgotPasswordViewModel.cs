/*
 * Backs a password reset form. ForgotPassword checks Email, asks the app context to reset the
 * password, and reports the outcome in a status message that stays on screen. A count of server
 * attempts limits retries: after a success, or after the fourth failed attempt, the send button is
 * hidden and the form can no longer be submitted.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        readonly ILogger logger;
        string _messageText;
        Color _messageColour;
        bool _showSendButton = true;
        /// <summary>
        /// Counts only calls that reached ResetPassword; an invalid address is rejected before the
        /// count.
        /// </summary>
        int resetCounter;

        public ForgotPasswordViewModel ()
        {
            this.logger = Logger.Create (this.GetType ().Name);

            Close = this.PrimaryUIAction (async () => await Navigation.PopAsync (animated: true), shouldConsiderBusy: false);
            ForgotPassword = this.PrimaryUIAction (async () => await ForgotPasswordAsync (), shouldConsiderBusy: false);

            _messageColour = Colours.Blue;
        }

        public Command Close { get; private set; }
        public Command ForgotPassword { get; private set; }

        public string Email { get; set; }

        public string MessageText 
        { 
            get { return _messageText; }
            set { SetProperty (ref _messageText, value, "MessageText"); }
        }

        public Color MessageColour 
        { 
            get { return _messageColour; }
            set { SetProperty (ref _messageColour, value, "MessageColour"); }
        }

        public bool ShowSendButton 
        { 
            get { return _showSendButton; }
            set { SetProperty (ref _showSendButton, value, "ShowSendButton"); }
        }

        protected async Task ForgotPasswordAsync ()
        {
            if (IsBusy)
                return;

            IsBusy = true;
        
            try
            {
                MessageText = null;

                // Bad input is rejected before any request is made and does not count toward the
                // retry limit.
                if (string.IsNullOrWhiteSpace(Email) || !Email.IsValidEmail())
                {
                    IsBusy = false;
                    ShowMessage("That's not a proper email address, try something like you@somewhere.com", Colours.Red);
                    return;
                }

                var success = await AppContext.Current.ResetPassword(Email);
                IsBusy = false;

                resetCounter++;

                if (success)
                {
                    ShowSendButton = false;
                    ShowMessage("Thanks, please check your email for your new password.");
                }
                else
                {
                    // Trace: failures one to three show the retry message; the fourth failure
                    // makes resetCounter 4, which hides the button and asks the user to try later.
                    if (resetCounter > 3)
                    {
                        ShowSendButton = false;
                        ShowMessage("Sorry, please try again later.", Colours.Red);
                    }
                    else
                    {
                        ShowMessage("That's not an email address we recognise, please try again.", Colours.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// The message stays until the next attempt empties MessageText; a null colour falls back
        /// to blue.
        /// </summary>
        protected void ShowMessage (string message, Color? colour = null)
        {
            MessageColour = colour.HasValue ? colour.Value : Colours.Blue;
            MessageText = message;
        }
    }
}
