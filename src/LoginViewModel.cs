/*
 * Backs the sign-in form and routes the user onward once signed in. LoginAsync checks both fields
 * and calls the app context's Login. On success it saves the username for next time and picks the
 * next page from the context state: child onboarding, the main page, or a modal to choose a group.
 * Failures are shown in red through MessageText. RegisterViewModel derives from this class and
 * reuses its fields, message and commands.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class LoginViewModel : BaseViewModel
    {
        string _username;
        string _password;
        string _messageText;
        Color _messageColour;
        readonly ILogger logger;

        public LoginViewModel ()
        {
            logger = Logger.Create ("LoginViewModel");
            Close = this.PrimaryUIAction (async () => await Navigation.PopModalAsync (animated: true), shouldConsiderBusy: false);
            Login = this.PrimaryUIAction (async () => await LoginAsync (), shouldConsiderBusy: false);
            ForgotPassword = this.PrimaryUIAction (async () => await ForgotPasswordAsync (), shouldConsiderBusy: false);

            // Messages on this form are errors, so the colour starts as red.
            _messageColour = Colours.Red;

            // Prefills the last username that signed in; LoginAsync updates it only after a
            // successful login.
            _username = AppSettings.LastUser;
        }

        public Command Close { get; private set; }
        public Command Login { get; private set; }
        public Command ForgotPassword { get; private set; }

        public string Username 
        { 
            get { return _username; }
            set { SetProperty (ref _username, value, "Username"); }
        }

        public string Password 
        { 
            get { return _password; }
            set { SetProperty (ref _password, value, "Password"); }
        }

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

        /// <summary>
        /// Exposes the API base address as text.
        /// </summary>
        public string ApiBaseUri { get { return Api.BaseUri.ToString (); } }

        protected async Task LoginAsync ()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // Null fields are treated as empty, so the length check covers fields that are unset
            // or cleared; whitespace-only input still passes.
            var u = Username ?? string.Empty;
            var p = Password ?? string.Empty;

            if (u.Length < 1 || p.Length < 1) 
            {
                MessageText = "Please enter a valid username and password.";
                IsBusy = false;
                return;
            }

            try
            {
                MessageText = null;

                App.Instance.Analytics.TrackEvent ("login", "tap-login");

                // A null result means success; otherwise the returned error carries the message to
                // show.
                var error = await AppContext.Current.Login (u, p);

                if (error == null) {
                    AppSettings.LastUser = u;

                    if (AppContext.Current.State == AppContextState.Ready)
                    {
                        // A child who has been shown no onboarding hints at all sees the child
                        // onboarding pages first, with the status bar hidden each time they
                        // appear; everyone else goes straight to the main page.
                        if ((AppContext.Current.PresentedHints == AppContextHints.None) && AppContext.Current.User.IsChild)
                        {
                            var pg = GetChildOnboardingPages ();
                            pg.Appearing += (sender, e) => App.Instance.Platform.SetStatusBarHidden (true);
                            await Navigation.PushAsync (pg, animated: true);
                        }
                        else
                        {
                            App.Instance.SwitchMainPage();
                        }
                    }
                    else if (AppContext.Current.State == AppContextState.SelectMobster)
                    {
                        await Navigation.PushModalAsync<ChooseMobsterViewModel> (animated: true);
                    }
                    // In any state other than the two handled above, no navigation happens; the
                    // busy flag is cleared and the form stays on screen.
                    IsBusy = false;
                    return;
                } 
                else
                {
                    // An empty server message falls back to a generic retry prompt.
                    MessageText = error.Message.Length > 0 ? error.Message : "Please try again.";
                }
            }
            catch (Exception ex)
            {
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
                MessageText = "Something strange happened. Please try again.";
            }

            IsBusy = false;
        }

        protected async Task ForgotPasswordAsync ()
        {
            App.Instance.Analytics.TrackEvent ("login", "tap-forgot");

            // The username is passed on as the reset email only if it contains an @; otherwise the
            // reset form opens with no email.
            var email = !string.IsNullOrWhiteSpace (Username) && Username.Contains ("@") ? Username : null;

            // The factory callback sets up the view model before the page is pushed.
            var newPage = ViewFactory.CreatePage<ForgotPasswordViewModel, ForgotPasswordPage>(
                (vm, pg) => {
                vm.Email = email;
            }) as Page;
            await Navigation.PushAsync (newPage, animated: true);

        }
    }
}
