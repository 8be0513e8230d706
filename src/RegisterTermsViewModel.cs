/*
 * Backs the terms page shown after the registration form; RegisterViewModel fills the four fields
 * before pushing it. Agreeing runs RegisterAsync, which creates a parent account through the app
 * context. On success it pushes the adult onboarding pages; on failure it pops back to the form,
 * where RegisterViewModel shows any API error message.
 */
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class RegisterTermsViewModel : BaseViewModel
    {
        readonly ILogger logger;
              
        public RegisterTermsViewModel()
        {
            logger = Logger.Create(this.GetType().Name);         
            
            Close = this.PrimaryUIAction (async () => await Navigation.PopAsync (animated: true), shouldConsiderBusy: false);
            Register = this.PrimaryUIAction (async () => await RegisterAsync (), shouldConsiderBusy: false);
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public Command Close { get; private set; }
        public Command Register { get; private set; }

        protected async Task RegisterAsync ()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                App.Instance.Analytics.TrackEvent ("register", "agree-terms");

                // Accounts created here are registered with the "parent" role.
                var createdAccount = await AppContext.Current.Register (FirstName, LastName, Username, Password, "parent");

                if (createdAccount)
                {
                    var pg = GetAdultOnboardingPages ();
                    pg.Appearing += (sender, e) => App.Instance.Platform.SetStatusBarHidden (true);
                    await Navigation.PushAsync (pg, animated: true);
                }
                else
                    await Navigation.PopAsync (animated: true);
            }
            catch (Exception ex)
            {
                // An exception is only logged; the user stays on the terms page.
                logger.Error("RegisterAsync {0}:{1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }
    }
}
