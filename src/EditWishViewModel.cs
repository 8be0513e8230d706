/*
 * Lets the user write a wish for a category and saves it through the account manager. Configure
 * copies the category, colour and description from a model and fills in "My wish" when the model
 * has no description. SaveAsync refuses blank text and that placeholder, guards itself with
 * IsBusy, and pops the modal page only when AddWish reports success. Both commands show the status
 * bar again before popping the modal.
 */
using System;
using System.Threading.Tasks;
using Flurl;

namespace MimeTro.Core
{
     public class EditWishViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;
        string _description;

        public EditWishViewModel(IAccountManager accountManager)
        {
            logger = Logger.Create (this.GetType ().Name);

            this.accountManager = accountManager;

            Close = StraightJacket.PrimaryUIAction(async () => await CloseAsync(), false);

            Save = StraightJacket.PrimaryUIAction(async () => await SaveAsync(), false);
          
        }

        public Xamarin.Forms.Command Close { private set; get; }

        public Xamarin.Forms.Command Save { private set; get; }

        public int WishID { get; set; }

        public string Category { get; set; }

        public string Description
        { 
            get { return _description; }
            set { this.SetProperty(ref _description, value); }
        }

        public Xamarin.Forms.Color ItemColour { get; set; }

        public void Configure (WishItemModel model)
        {
            if ( model == null) return;

            Category    = model.Category;
            ItemColour  = model.ItemColour;
            // An empty or null description becomes the placeholder "My wish", which SaveAsync then
            // refuses to save.
            Description = !String.IsNullOrEmpty(model.Description) ? model.Description : "My wish";

        }

        protected async Task SaveAsync()
        {
            // For example, "  " or an untouched "My wish" returns without calling AddWish.
            if (String.IsNullOrWhiteSpace(Description) || Description == "My wish") return;

            // Stops a second tap from sending a duplicate AddWish while the first is still
            // running.
            if (this.IsBusy) return;

            this.IsBusy = true;

            try
            {
                int userId = AppContext.Current.User.UserID;

                var result = await accountManager.AddWish(userId, Category, Description);

                if (result) 
                {
                    // Close
                    App.Instance.Platform.SetStatusBarHidden(false);
                    await Navigation.PopModalAsync (true);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the modal stays open and the user can retry.
                logger.Error("{0} {1}", ex.Message, ex.StackTrace);
            }

            // Sits outside the try, so it runs after success, a false result and a caught
            // exception alike.
            this.IsBusy = false;
        }

        protected async Task CloseAsync ()
        {
            App.Instance.Platform.SetStatusBarHidden(false);
            await Navigation.PopModalAsync (true);
        }
    }
}
