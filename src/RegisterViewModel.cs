/*
 * Extends the login form with first and last names and checks the registration fields before
 * passing them to the terms page. The Username inherited from LoginViewModel must be an email
 * address, and the base constructor prefills it with the last user who signed in. Errors are shown
 * through the inherited red MessageText. After the view has disappeared once, each return to it
 * shows Api.ErrorMessage, which is how a failed registration on the terms page reaches the user.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class RegisterViewModel : LoginViewModel
    {
        readonly ILogger logger;
        string _firstname;
        string _lastname;
        /// <summary>
        /// Set on the first disappearance and never cleared, so the first appearance shows no API
        /// error.
        /// </summary>
        bool shouldReloadData;

        public RegisterViewModel() : base ()
        {
            this.logger = Logger.Create(this.GetType().Name);          
            Terms = this.PrimaryUIAction (async () => await TermsAsync (), shouldConsiderBusy: false);
        }

        public string FirstName 
        { 
            get { return _firstname; }
            set { SetProperty (ref _firstname, value, "FirstName"); }
        }

        public string LastName 
        { 
            get { return _lastname; }
            set { SetProperty (ref _lastname, value, "LastName"); }
        }

        public Command Terms { get; private set; }

        protected async Task TermsAsync ()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                App.Instance.Analytics.TrackEvent ("register", "tap-next");

                // IsNullOrEmpty lets whitespace-only values through, so a name made of spaces
                // passes this check.
                if (string.IsNullOrEmpty (FirstName) || string.IsNullOrEmpty (LastName) || string.IsNullOrEmpty (Username) || string.IsNullOrEmpty (Password))
                {
                    MessageText = "Please enter a name, email, password and a name for your mob.";
                }
                else if (!Username.IsValidEmail())
                {
                    MessageText = "Please enter a proper email address, something like this you@somewhere.com";
                }
                else
                {
                    MessageText = null;
                    await NavigateToRegisterTermsAsync ();
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged.
                logger.Error("RegisterAsync {0}", ex.Message);
            }

            IsBusy = false;
        }

        protected async Task NavigateToRegisterTermsAsync ()
        {
            // Copies the current values into a new terms view model each time the user taps; later
            // edits on this form do not reach a page that has already been pushed.
            var newPage = ViewFactory.CreatePage<RegisterTermsViewModel, RegisterTermsPage>(
                (vm, pg) => {
                vm.FirstName = FirstName;
                vm.LastName = LastName;
                vm.Username = Username;
                vm.Password = Password;
            }) as Page;
            await Navigation.PushAsync (newPage, animated: true);
        }

        public override void OnViewAppearing ()
        {
            base.OnViewAppearing ();

            if (shouldReloadData && !string.IsNullOrEmpty (Api.ErrorMessage)) 
            {
                // A non-empty API error replaces whatever message is currently shown.
                MessageText = Api.ErrorMessage;
            }
        }

        public override void OnViewDisappearing ()
        {
            shouldReloadData = true;

            base.OnViewDisappearing ();
        }
    }
}
