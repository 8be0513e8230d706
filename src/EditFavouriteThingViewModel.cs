/*
 * Backs a modal editor for one favourite thing: a description, a category picked by index, and a
 * small set of photos. Configure must run first; it loads the category list and, when an item is
 * being edited, that item and its images. AddImage asks for camera or library, uploads the bytes
 * straight away and records the returned image id. Save sends the description, the category and
 * every collected image id to the account manager, choosing update or add by ThingID, and closes
 * the modal on success. ThingImages, keyed by image id, is the state these steps share.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using System.Threading.Tasks;
using System.Linq;

namespace MimeTro.Core
{
    public class EditFavouriteThingViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IAccountManager accountManager;
        /// <summary>
        /// Index into AvailableCategories. It may hold a value outside the list, in which case
        /// Category is left unchanged.
        /// </summary>
        int selectedCategoryIndex;
        ImageSource _lastUploadedImage;
        /// <summary>
        /// Starts true so that a new item can take images until the count check turns it off.
        /// </summary>
        bool _showAddImages = true;

        public EditFavouriteThingViewModel (IAccountManager accountManager)
        {
            this.logger = Logger.Create (this.GetType ().Name);
            this.accountManager = accountManager;

            ThingImages = new Dictionary<int, string>();

            Close = this.PrimaryUIAction (async () => await CloseAsync (), shouldConsiderBusy: false);
            Save = this.PrimaryUIAction (async () => await SaveAsync (), shouldConsiderBusy: false);
            AddImage = this.PrimaryUIAction (async () => await AddImageAsync (), shouldConsiderBusy: false);

            Title = "Add favourite";
            // Default list from the model; Configure replaces it with the categories it is given.
            AvailableCategories = ThingItemModel.Categories.ToList ();
        }

        public Command Close { get; private set; }
        public Command Save { get; private set; }
        public Command AddImage { get; private set; }

        public int SelectedCategory 
        { 
            get { return selectedCategoryIndex; } 
            set
            {
                selectedCategoryIndex = value;
                // An out-of-range value is stored but leaves Category as it was, for example the
                // -1 that Configure passes when a category is not in the list.
                if (selectedCategoryIndex >= 0 && selectedCategoryIndex < AvailableCategories.Count)
                {
                    Category = AvailableCategories [selectedCategoryIndex];
                }
            }
        }

        public string Title { get; set; }
        public int ThingID { get; set; }
        public string Category { get; set; }
        public string ThingDescription { get; set; }
        public List<string> AvailableCategories { get; set; }
        public bool ShowAddImages { 
            get { return _showAddImages; } 
            set { SetProperty (ref _showAddImages, value, "ShowAddImages"); } 
        }

        public ImageSource LastUploadedImage
        {
            get { return _lastUploadedImage; }
            set { SetProperty (ref _lastUploadedImage, value, "LastUploadedImage"); }
        }
            
        /// <summary>
        /// Maps each uploaded image id to its local file name; Save sends only the keys.
        /// </summary>
        public Dictionary<int, string> ThingImages { get; set; }

        public void Configure (ThingItemModel model, string[] categories)
        {
            // Resetting to index 0 makes a new item default to the first category given; with an
            // empty array, index 0 is out of range and Category stays as it was.
            AvailableCategories = categories.ToList ();
            SelectedCategory = 0; // default to the first

            if (model == null)
                return;
            
            Title = "Edit favourite";

            ThingID = model.ID;
            ThingDescription = model.Description;
            // Category is set directly, so the item's own category survives even when IndexOf
            // below returns -1.
            Category = model.Category;

            var index = AvailableCategories.ToList ().IndexOf (model.Category);
            SelectedCategory = index;

            if (model.Images.Any ())
            {
                var count = model.Images.Count;
                // Keeps only the last MaxThingImages entries. For example, with a limit of 3 and 5
                // images, Skip(2).Take(3) keeps the third to fifth.
                var imageData = count > ThingItemModel.MaxThingImages ? model.Images.Skip (count - ThingItemModel.MaxThingImages).Take(ThingItemModel.MaxThingImages).ToList() : model.Images.ToList ();
                foreach (var img in imageData)
                {
                    // Dictionary.Add throws on a key that is already present, so image ids must be
                    // distinct and must not already be in ThingImages.
                    ThingImages.Add (img.Key, img.Value);
                }
                // Adding stays available only while two or fewer images are held; once three are
                // held the option is hidden.
                ShowAddImages = ThingImages.Count <= 2;
            }
        }

        protected async Task CloseAsync ()
        {
            // Shows the status bar again before dismissing the modal page.
            App.Instance.Platform.SetStatusBarHidden (false);
            await Navigation.PopModalAsync (animated: true);
        }

        protected async Task SaveAsync ()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            bool shouldPop = false;

            try
            {
                // A blank description ends the save without saving anything; the editor stays
                // open.
                if (string.IsNullOrWhiteSpace (ThingDescription))
                {
                    IsBusy = false;
                    return;
                }

                var userid = AppContext.Current.User.UserID;
                var imageIDs = ThingImages.Select (x => x.Key.ToString ()).ToArray ();

                var saved = false;
                // A positive ThingID means Configure loaded an existing item, so that item is
                // updated, and the update call takes no category. Zero means a new item, which is
                // added under the selected Category.
                if (ThingID > 0)
                {
                    saved = await accountManager.UpdateFavourite (userid, ThingID, ThingDescription, imageIDs);
                }
                else
                {
                    saved = await accountManager.AddFavourite (userid, Category, ThingDescription, imageIDs);
                }

                shouldPop = saved;
            }
            catch (Exception ex)
            {
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
            }

            // Closing happens after the try, so a save that returns false or throws leaves the
            // editor open.
            if (shouldPop)
                await CloseAsync ();

            IsBusy = false;
        }

        protected async Task AddImageAsync ()
        {
            // debounce
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The sheet is shown on the topmost modal page, where this editor is presented. An
                // empty modal stack makes Last throw, and the catch logs it.
                var result = await App.Instance.MainPage
                    .Navigation.ModalStack.Last ()
                    .DisplayActionSheet (null, "Cancel", null, "Take photo", "Choose from library");

                // Null, empty and the cancel label are all treated as cancelling.
                if (string.IsNullOrEmpty (result) || result == "Cancel")
                {
                    IsBusy = false;
                    return;
                }

                // Any choice other than the camera label opens the library.
                var cameraSelected = (result == "Take photo");

                // Yields briefly after the sheet closes, before the media picker opens.
                await Task.Delay (1);

                var imgBytes = await GetSelectedMedia (cameraSelected);

                if (imgBytes != null && imgBytes.Length > 0)
                {
                    var userid = AppContext.Current.User.UserID;
                    // The photo is uploaded here, before Save. The id returned is what Save later
                    // links to the item.
                    var imageData = await accountManager.AddFavourite(userid, imgBytes);
                    if (imageData != null)
                    {
                        string localFilename;
                        // Also gives the local file name through the out parameter. That name
                        // becomes the dictionary value and the basis of the content URL announced
                        // below.
                        LastUploadedImage = imageData.picture.GetImageSource (out localFilename);
                        logger.Debug ("AddImageAsync {0}", localFilename);

                        ThingImages.Add (imageData.id, localFilename);
                        ShowAddImages = ThingImages.Count <= 2;

                        // Publishes the uploaded image's content URL as the sender of an
                        // "upload.image" message, for any subscriber.
                        MessagingCenter.Send(Api.ContentUrl(localFilename), "upload.image");
                    }
                    else
                        await App.Instance.MainPage.DisplayAlert ("", "Failed to save photo.", "Ok");
                }
                else
                    await App.Instance.MainPage.DisplayAlert ("", "Failed to save photo.", "Ok");
            }
            catch (Exception ex)
            {
                logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
            }

            IsBusy = false;
        }
    }
}
