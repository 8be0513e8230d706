/*
 * Backs a form that adds a member to the user's group in one of three ways, chosen by UserType: an
 * email invitation for a parent, a new login for a child, or a profile for a pet. The AddUser
 * command runs AddUserAsync. AddUserAsync checks the fields for the chosen type, calls the account
 * manager, shows a timed status message through MessageText and MessageColour, and pops the page
 * on success. The onboarding hint shown below the email field is recorded as presented when the
 * view disappears in parent mode.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace MimeTro.Core
{
    public class AddMobUserViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;

        /// <summary>
        /// These two fields back the status message; ShowMessage sets both, then empties the text
        /// again after a delay.
        /// </summary>
        string _messageText;
        Color _messageColour;

        public AddMobUserViewModel (IAccountManager accountManager)
        {
            this.logger = Logger.Create (this.GetType ().Name);
            this.accountManager = accountManager;

            AddUser = this.PrimaryUIAction (async () => await AddUserAsync (), shouldConsiderBusy: false);

            // ShowHint is read once, here; only OnViewDisappearing clears it, after the hint has
            // been recorded.
            ShowHint = AppContext.Current.ShowOnboardingHint (AppContextHints.OurMobInviteAdultBelowEmail);
            HintText = AppContextHints.OurMobInviteAdultBelowEmail.Text ();
        }

        public bool ShowHint { get; private set; }
        public string HintText { get; private set; }

        public Command AddUser { get; private set; }

        public UserType UserType { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Favourites { get; set; }
        public string WhatWeLove { get; set; }                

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

        protected async Task AddUserAsync ()
        {
            // Ignores a second tap while a request is pending. The flag is reset in two places: at
            // the early return in the pet branch and at the end of the method.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                switch (UserType)
                {
                    case UserType.Parent:
                        {
                            // ShowMessage awaits its whole display time (4000 ms by default)
                            // before it returns, so the busy flag stays set while an error is
                            // visible and taps are ignored for those seconds.
                            if (!Email.IsValidEmail())
                            {
                                await ShowMessage("Please enter a proper email address, something like this you@somewhere.com", Color.Red);
                            }
                            else if (await accountManager.Invite(Email))
                            {
                                await ShowMessage("Great! We'll send the email invitation.");
                                await Navigation.PopAsync (animated: true);
                            }
                        }
                        break;
                    case UserType.Children:
                        {
                            if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                            {
                                await ShowMessage("Please enter a name, username and any password you like (don't worry, you can change these details later!)", Color.Red);
                            }
                            else
                            {
                                // A null account is treated as the username already being taken,
                                // and the message shown says so.
                                var account = await accountManager.AddChild(FirstName, Username, Password);
                                if (account == null)
                                {
                                    await ShowMessage("Sorry, someone else has that username. Please try something else like SuperAwesomeKid", Color.Red);
                                }
                                else
                                {
                                    // The success message is awaited for its full delay before the
                                    // page pops, so the user sees it first.
                                    await ShowMessage(string.Format("Great! The account is ready, you can help {0} to log in.", FirstName));
                                    await Navigation.PopAsync (animated: true);
                                }
                            }
                        }
                        break;
                    case UserType.Pet:
                        {
                            if (string.IsNullOrWhiteSpace(FirstName))
                            {
                                await ShowMessage ("Please enter a proper name, something like Pluto", Color.Red);
                                // This branch returns early, so it must clear the busy flag itself
                                // rather than rely on the end of the method.
                                IsBusy = false;
                                return;
                            }                   
                            // Favourites and WhatWeLove are optional and go into the profile as
                            // they are, null included; AddPet's result is not checked, and the
                            // page pops once the call returns.
                            var profile = new UserProfile () {
                                favorites = Favourites, what_we_love = WhatWeLove
                            };
                            await accountManager.AddPet (FirstName, profile);
                            await Navigation.PopAsync (animated: true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception from any branch is only logged; the user sees no message and the
                // page stays open.
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// ShowHint is cleared before the await, so a second disappearance does not record the hint
        /// again; the base call runs after the hint has been recorded.
        /// </summary>
        public override async void OnViewDisappearing()
        {
            if (ShowHint && UserType == UserType.Parent)
            {
                ShowHint = false;
                await AppContext.Current.PresentedOnboardingHint(AppContextHints.OurMobInviteAdultBelowEmail);
            }
            base.OnViewDisappearing ();
        }

        protected async Task ShowMessage (string message, Color? colour = null, int duration = 4000)
        {
            // A null colour falls back to the standard dark text colour.
            MessageColour = colour.HasValue ? colour.Value : Colours.DarkText;
            MessageText = message;

            await Task.Delay (duration);

            // Emptying the text after the delay hides the message again.
            MessageText = "";
        }
    }
}
