/*
 * Drives a fridge screen of items and magnets backed by IFridgeManager. When the view appears it
 * loads cached data, fetches from the manager only when the cached fridge is empty, and copies the
 * manager's lists into the bound collections. The add button opens a chooser, and each option sets
 * its own popup view model. DismissPopups clears every popup, the selection and the chooser
 * together. Confirming a note or picture, or picking a magnet, sends it through the manager, then
 * closes the popups and refetches; IsBusy guards these calls against re-entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using MimeTro.Core;

namespace MimeTro.Core
{
    public class FridgeViewModel : BaseViewModel
    {
        readonly ILogger logger;
        readonly IFridgeManager fridgeManager;
        readonly IProgressHudService progressHud;

        /// <summary>
        /// Starts false. It turns true only through DismissPopups(enableNewItem: true), which runs
        /// on dismiss, cancel and successful adds, or through a direct set of CanAddNewItem. While
        /// it is false, item taps and the add button do nothing.
        /// </summary>
        bool _canAddNewItem;
        bool _showAddNewItem;
        FridgeItem _selectedFridgeItem;
        AddNoteViewModel _addNoteViewModel;
        AddMagnetViewModel _addMagnetViewModel;
        AddPictureViewModel _addPictureViewModel;
        /// <summary>
        /// True while the first-use hint for the add icon should show; cleared the first time the
        /// chooser opens.
        /// </summary>
        bool _showAddIconHint;

        public FridgeViewModel(IFridgeManager fridgeManager, IProgressHudService progressHud)
        {
            logger = Logger.Create(this.GetType().Name);
            this.progressHud = progressHud;
            this.fridgeManager = fridgeManager;
              
            FridgeMagnets = new ObservableCollection<MagnetItem>();
            FridgeItems = new ObservableCollection<FridgeItem>();

            // A tap selects the item only when no add flow is open; otherwise it is ignored.
            FridgeItemSelectedCommand = StraightJacket.PrimaryUIAction<FridgeItem>(item =>
            {
                if (!CanAddNewItem)
                    return;
                
                SelectedFridgeItem = item;
            });

            // Each add option first closes whatever popup is open, leaving adding disabled, then
            // sets the single popup view model that should show.
            AddNoteItemCommand = StraightJacket.PrimaryUIAction(() => {
                DismissPopups();

                AddNoteViewModel = new AddNoteViewModel(OnConfirmNewNote, OnCancelAddNote);
            });

            AddMagnetItemCommand = StraightJacket.PrimaryUIAction(() => {
                DismissPopups();

                AddMagnetViewModel = new AddMagnetViewModel();
            });

            AddPictureItemCommand = StraightJacket.PrimaryUIAction(async () => {
                await AddPictureAsync();
            }, false);

            // Opens the chooser, shows the option list and disables adding until a later dismiss
            // re-enables it. On first use it also hides the hint and records it as presented. The
            // second lambda is the command's can-execute check, which reads CanAddNewItem.
            AddNewItemCommand = StraightJacket.PrimaryUIAction(async () => {
                if (!CanAddNewItem)
                    return;

                DismissPopups(enableNewItem: false);
                ShowAddNewItem = true;
                CanAddNewItem = false;

                if (ShowAddIconHint)
                {
                    ShowAddIconHint = false;
                    await AppContext.Current.PresentedOnboardingHint(AppContextHints.FridgeFirstTimeAddIcon);
                }
            }, () => {
                return CanAddNewItem;
            });

            MagnetSelectedCommand = StraightJacket.PrimaryUIAction<MagnetItem>(async item =>
            {
                await AddMagnetAsync(item);
            }, false);
            
            // The only way to close popups without finishing an action; it re-enables adding.
            DismissPopupCommand = StraightJacket.PrimaryUIAction(() => {
                DismissPopups(enableNewItem: true);
            });

            // Whether the hint shows is decided once, when this view model is constructed.
            ShowAddIconHint = AppContext.Current.ShowOnboardingHint(AppContextHints.FridgeFirstTimeAddIcon);
            AddIconHintText = AppContextHints.FridgeFirstTimeAddIcon.Text();
        }

        public bool ShowAddIconHint
        {
            get
            {
                return _showAddIconHint;
            }
            set
            {
                SetProperty(ref _showAddIconHint, value);
            }
        }

        public string AddIconHintText { get; private set; }

        public ObservableCollection<FridgeItem> FridgeItems { get; set; }

        public ObservableCollection<MagnetItem> FridgeMagnets { get; set; }

        public FridgeItem SelectedFridgeItem
        {
            get
            {
                return _selectedFridgeItem;
            }
            set
            {
                SetProperty(ref _selectedFridgeItem, value);
            }
        }

        public Command FridgeItemSelectedCommand { get; set; }

        public Command AddMagnetItemCommand { get; set; }

        public Command AddNoteItemCommand { get; set; }

        public Command AddPictureItemCommand { get; set; }

        public Command MagnetSelectedCommand { get; set; }

        public Command AddNewItemCommand { get; set; }

        public Command DismissPopupCommand { get; set; }

        public AddNoteViewModel AddNoteViewModel
        {
            get { return _addNoteViewModel; }
            set
            {
                SetProperty(ref _addNoteViewModel, value);
            }
        }

        public AddPictureViewModel AddPictureViewModel
        {
            get { return _addPictureViewModel; }
            set
            {
                SetProperty(ref _addPictureViewModel, value);
            }
        }

        public AddMagnetViewModel AddMagnetViewModel
        {
            get { return _addMagnetViewModel; }
            set
            {
                SetProperty(ref _addMagnetViewModel, value);
            }
        }

        public bool ShowAddNewItem
        {
            get
            {
                return _showAddNewItem;
            }
            set
            {
                SetProperty(ref _showAddNewItem, value);
            }
        }

        /// <summary>
        /// Each set also calls AddNewItemCommand.ChangeCanExecute so bound buttons follow it. The
        /// property must therefore only be set after the constructor has created that command.
        /// </summary>
        public bool CanAddNewItem
        {
            get
            {
                return _canAddNewItem;
            }
            set
            {
                SetProperty(ref _canAddNewItem, value);
                AddNewItemCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// An async void override, so every exception is caught here. It loads the magnet cache,
        /// then the fridge cache. With an empty cached fridge (Count 0) it fetches; with any cached
        /// item the lists come from the cache as they are. The magnet cache does not affect the
        /// decision.
        /// </summary>
        public async override void OnViewAppearing()
        {
            base.OnViewAppearing();

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await fridgeManager.LoadMagnetCacheData();
                await fridgeManager.LoadFridgeCacheData();

                await UpdateFridgeItems(fetch: fridgeManager.Fridge.Count == 0);
            }
            catch (Exception error)
            {
                logger.Error("{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// When fetch is true, it requests magnets and fridge items at the same time and waits for
        /// both. Each bound collection is then cleared and refilled from the manager's list. An
        /// empty manager list leaves its bound collection unchanged, so the entries already shown
        /// stay.
        /// </summary>
        async Task UpdateFridgeItems(bool fetch = true)
        {
            if (fetch)
            {
                var magnetTask = fridgeManager.FetchMagnets();
                var fridgeItemsTask = fridgeManager.FetchFridgeItems();

                await Task.WhenAll(magnetTask, fridgeItemsTask);
            }

            if (fridgeManager.Magnets.Any())
            {
                FridgeMagnets.Clear();

                foreach (var magnet in fridgeManager.Magnets)
                {
                    FridgeMagnets.Add(magnet);
                }
            }

            if (fridgeManager.Fridge.Any())
            {
                FridgeItems.Clear();

                foreach (var fridgeItem in fridgeManager.Fridge)
                {
                    FridgeItems.Add(fridgeItem);
                }
            }
        }

        /// <summary>
        /// Resets all popup state in one place. The default false is used when a popup opens, so
        /// adding stays disabled while it shows. Dismiss, cancel and successful adds pass true.
        /// </summary>
        void DismissPopups(bool enableNewItem = false)
        {
            AddNoteViewModel = null;

            AddPictureViewModel = null;

            AddMagnetViewModel = null;

            SelectedFridgeItem = null;

            ShowAddNewItem = false;

            CanAddNewItem = enableNewItem;

            AddNewItemCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Confirm callback of AddNoteViewModel, working from its Title. A blank title is ignored
        /// silently, and a profane title sets ShowProfanity before IsBusy is ever set. On success
        /// the popups close and the fridge is refetched; on a false result or an exception an alert
        /// shows and the note popup stays open.
        /// </summary>
        public async void OnConfirmNewNote()
        {
            if (string.IsNullOrWhiteSpace(_addNoteViewModel.Title))
                return;

            if (IsBusy)
                return;

            if (_addNoteViewModel.Title.ContainsProfanity())
            {
                ShowProfanity = true;
                return;
            }

            IsBusy = true;

            // The HUD is hidden and IsBusy cleared after the try/catch, so the success, failure
            // and exception paths all release them.
            progressHud.Show("Adding note");

            try
            {
                if (await fridgeManager.AddNote(_addNoteViewModel.Title))
                {
                    App.Instance.Analytics.TrackEvent("fridge", "add-note");

                    DismissPopups(enableNewItem: true);

                    await UpdateFridgeItems();
                }
                else
                {
                    await App.Instance.MainPage.DisplayAlert("Add note failed", "An error occurred while adding a note, please try again", "Ok");
                }
            }
            catch (Exception error)
            {
                logger.Error("{0} {1}", error.Message, error.StackTrace);

                await App.Instance.MainPage.DisplayAlert("Add note failed", "An error occurred while adding a note, please try again", "Ok");
            }

            progressHud.Hide();

            IsBusy = false;
        }

        /// <summary>
        /// Confirm callback of AddPictureViewModel: reads the picked image's stream, copies it to
        /// bytes and uploads them with the caption. A false result hides the HUD and clears IsBusy
        /// before awaiting the alert, then returns early. An exception shows the alert after the
        /// catch and reaches the same cleanup.
        /// </summary>
        public async void OnConfirmNewPicture()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            var caption = _addPictureViewModel.Caption;

            progressHud.Show("Adding picture");

            try
            {
                var fileStream = await _addPictureViewModel.SelectedPicture.Stream(new System.Threading.CancellationTokenSource().Token);

                // A stream of any type other than MemoryStream makes the as-cast null, so ToArray
                // throws and the catch shows the failure alert.
                if (await fridgeManager.AddPicture((fileStream as System.IO.MemoryStream).ToArray(), caption))
                {
                    App.Instance.Analytics.TrackEvent("fridge", "add-picture");

                    DismissPopups(enableNewItem: true);

                    await UpdateFridgeItems();
                }
                else
                {
                    progressHud.Hide();
                    IsBusy = false;

                    await App.Instance.MainPage.DisplayAlert("Add note failed", "An error occurred while adding a picture, please try again", "Ok");
                    return;
                }
            }
            catch (Exception error)
            {
                logger.Error("{0} {1}", error.Message, error.StackTrace);

                await App.Instance.MainPage.DisplayAlert("Add note failed", "An error occurred while adding a picture, please try again", "Ok");
            }

            progressHud.Hide();

            IsBusy = false;
        }

        /// <summary>
        /// Cancel callback shared by the note and picture popups; closes everything and re-enables
        /// adding.
        /// </summary>
        public void OnCancelAddNote()
        {
            DismissPopups(enableNewItem: true);
        }

        /// <summary>
        /// Ignores null items and taps made while busy. On a true result it tracks the event,
        /// closes the popups and refetches. A false result or an exception leaves the magnet popup
        /// open with no message.
        /// </summary>
        protected async Task AddMagnetAsync(MagnetItem item)
        {
            if (item == null)
                return;

            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (await fridgeManager.AddMagnet(item.id))
                {
                    App.Instance.Analytics.TrackEvent("fridge", "add-magnet");

                    DismissPopups(enableNewItem: true);

                    await UpdateFridgeItems();
                }
            }
            catch (Exception error)
            {
                logger.Error("{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Asks for camera or library, gets the media bytes and, when they are non-empty, opens the
        /// caption popup with them as an image source. IsBusy is released at the end, so
        /// OnConfirmNewPicture can run from that popup.
        /// </summary>
        protected async Task AddPictureAsync()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var selected = await App.Instance.MainPage.DisplayActionSheet(null, "Cancel", null, new string[] { "Take photo", "Choose from library" });

                // A dismissed sheet gives null or empty text; both it and Cancel reset IsBusy and
                // return without opening anything.
                if (string.IsNullOrEmpty(selected) || (selected == "Cancel"))
                {
                    IsBusy = false;
                    return;
                }

                var cameraSelected = selected == "Take photo";

                // Yields once after the sheet closes and before media selection starts.
                await Task.Delay(1);

                var bytes = await GetSelectedMedia(cameraSelected);

                if (bytes != null && bytes.Length > 0)
                {
                    var image = ConvertToStreamImageSource(bytes);

                    // Called with the default false, so adding stays disabled while the caption
                    // popup is open.
                    DismissPopups();

                    AddPictureViewModel = new AddPictureViewModel(OnConfirmNewPicture, OnCancelAddNote)
                    {
                        SelectedPicture = image
                    };
        
                    // Makes the status bar visible once a picture has been chosen.
                    App.Instance.Platform.SetStatusBarHidden(false);
                }

                else
                {
                    // Reached for null or empty media bytes; no popup opens and adding stays as it
                    // was.
                    await App.Instance.MainPage.DisplayAlert("", "Failed to save photo.", "Ok");
                }
            }
            catch (Exception error)
            {
                logger.Error("{0} {1}", error.Message, error.StackTrace);
            }

            IsBusy = false;
        }
    }
}
