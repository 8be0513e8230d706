/*
 * Holds the state behind the password-change screen and changes the password of one user, whose
 * key is chosen through Configure. The ChangePassword command runs ChangePasswordAsync. That
 * method checks the key and the password, writes the password onto the user taken from the account
 * manager and sends the user through UpdateProfile. On success it hides the button and shows a
 * message. ShowMessage sets the text and colour, waits, then clears the text, so each message
 * shows for a limited time. Until Configure is called, SelectedUserKey stays 0 and the command
 * does nothing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ChangePasswordViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;
    
        private string _messageText;
        private Color _messageColour;
        /// <summary>
        /// Starts true so the entry and the button are usable until a change succeeds.
        /// </summary>
        private bool _showChangeButton = true;

        public ChangePasswordViewModel(IAccountManager accountManager)
        {
            logger = Logger.Create(GetType().Name);

            this.accountManager = accountManager;

            ChangePassword = StraightJacket.PrimaryUIAction(async () => await ChangePasswordAsync(), false);
        }

        public Command ChangePassword { get; private set; }

        public int SelectedUserKey { get; private set; }

        public string Password { get; set; }

        public string MessageText
        {
            get { return _messageText; }
            set { SetProperty(ref _messageText, value); }
        }

        public Color MessageColour
        {
            get { return _messageColour; }
            set { SetProperty(ref _messageColour, value);}
        }

        public bool ShowChangeButton
        {
            get { return _showChangeButton; } 
            set { SetProperty (ref _showChangeButton, value); } 
        }

        public void Configure(int key)
        {
            SelectedUserKey = key;
        }

        async Task ChangePasswordAsync()
        {
            // Prevents a second run while an update is in flight.
            if (IsBusy)
                return;

            try
            {
                // A key of 0 means Configure was never called; unknown keys also end the command
                // without any message.
                if (SelectedUserKey == 0 || !accountManager.Users.ContainsKey(SelectedUserKey))
                    return;

                if (string.IsNullOrWhiteSpace(Password))
                {
                    // A null, empty or whitespace-only password shows a red hint. The await holds
                    // the command for the 5000 ms the hint stays up.
                    await ShowMessage("That's not a good password, try something like SuperAwesome2015", Colours.Red, 5000);  
                    return;
                }

                IsBusy = true;

                var user = accountManager.Users[SelectedUserKey];
                user.password = Password;
                if (await accountManager.UpdateProfile(SelectedUserKey, user))
                {
                    // The busy flag is cleared before the 5-second message, so the spinner stops
                    // while the message is visible.
                    IsBusy = false;
                    ShowChangeButton = false;
                    // Comparing with the signed-in user's ID chooses the wording. The other branch
                    // names the edited user by first name.
                    if (SelectedUserKey == AppContext.Current.User.UserID)
                        await ShowMessage("Great! Don't forget your new password.", null, 5000);    
                    else
                        await ShowMessage(string.Format("Great! Your new password is ready, you can help {0} to log in.", user.first_name), null, 5000);
                }
            }
            catch(Exception e)
            {
                // Exceptions are only logged. Execution then falls through to reset IsBusy below.
                logger.Error ("{0} {1}", e.Message, e.StackTrace);  
            }

            // Reached after a success, a false result from UpdateProfile or an exception. The
            // early returns above happen before IsBusy is set.
            IsBusy = false;
        }

        protected async Task ShowMessage(string message, Color? colour = null, int duration = 5000)
        {
            // A null colour falls back to Colours.Blue, which is what the success messages get.
            MessageColour = colour.HasValue ? colour.Value : Colours.Blue;
            MessageText = message;
            await Task.Delay (duration);
            MessageText = "";
        }
    }
}
