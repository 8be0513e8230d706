/*
 * Runs the app's one-time start-up when the splash view first appears. It configures the app
 * context and waits half a second. It then routes by the context state: to the main page, to a
 * modal group chooser, or, in any other state, to a "splash" message.
 */
using System;
using System.Threading.Tasks;

namespace MimeTro.Core
{
    public class SplashViewModel : BaseViewModel
    {
        readonly ILogger logger;

        public SplashViewModel ()
        {
            this.logger = Logger.Create (this.GetType ().Name);
        }

        public bool IsConfigured { get; set; }

        public override async void OnViewAppearing()
        {
            base.OnViewAppearing ();

            // IsConfigured makes later appearances, such as returning from the chooser modal, skip
            // start-up.
            if (IsConfigured)
                return;

            logger.Debug ("OnViewAppearing");

            IsBusy = true;

            try
            {
                await AppContext.Current.Configure ();
                await Task.Delay (500);
            } 
            catch (Exception ex)
            {
                logger.Error ("{0}", ex.Message);
            }

            // Set even when Configure threw, so start-up is not retried from this view and routing
            // runs on whatever state resulted.
            IsConfigured = true;

            try
            {
                if (AppContext.Current.State == AppContextState.Ready)
                {
                    App.Instance.SwitchMainPage();
                }
                else if (AppContext.Current.State == AppContextState.SelectMobster)
                {
                    await Navigation.PushModalAsync<ChooseMobsterViewModel> (animated: true);
                    return;
                }
                else
                {
                    Xamarin.Forms.MessagingCenter.Send ("", "splash");
                }
            }
            catch (Exception ex)
            {
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }
    }
}
