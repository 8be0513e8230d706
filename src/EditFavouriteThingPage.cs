/*
 * Builds a screen for adding or editing a favourite thing. It has a header with close and save, a
 * category picker, a description entry and a two-column grid of image thumbnails with an add-image
 * button in the next free cell. Configure fills the picker and picks the layout: an existing model
 * locks the picker and lays out its gallery images, while a new item gets the add button alone
 * plus an arrow that focuses the picker. While the page is shown, each URI received on
 * "upload.image" becomes a thumbnail in the add button's cell, and the button slides to the next
 * cell.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MimeTro.Core
{
	public class EditFavouriteThingPage : BaseView<EditFavouriteThingViewModel>
	{
		readonly RelativeLayout thingImagesLayout;
    private readonly Button addImageButton;
    /// <summary>
    /// Tracks the add button's current cell between uploads. Point.IsEmpty, meaning both
    /// coordinates are 0, marks it as not yet captured.
    /// </summary>
    private Point addImageLocation;
    
    private ExtendedPicker picker;
    private StackLayout pickerLayout;
          
    /// <summary>
    /// Computed once in the constructor and used for every thumbnail and every cell offset.
    /// </summary>
    private double thumbnailWidth, thumbnailHeight; 
        
    public override string ID
    {
      get
      {
        return "kidszone.profile.editfavourites";
      }
    }

		public EditFavouriteThingPage ()
		{
			NavigationPage.SetHasNavigationBar (this, false);
	        
      var header = HeaderLayout("Add favourite", Colours.UserOrange, "Close", "header_close.png");
      var next = new MimeTroExtendedButton 
      { 
				Image = "save.png",  
				WidthRequest = 60, 
				HeightRequest = 60, 
				BackgroundColor = Color.Transparent 
      };
	      
	    next.SetBinding (Button.CommandProperty, "Save");

			header.Children.Add (next, 
				() => header.Width - next.Width,
				() => 0);

            header.UpdateConstraints(next);

            var body = new RelativeLayout();
					
            body.Children.Add (header, 
                Constraint.Constant (0),
                Constraint.Constant (0),
                Constraint.RelativeToParent (p => p.Width));
				
            picker = new ExtendedPicker{ Font = Fonts.Medium (Fonts.Thin), HasBorder = false, Placeholder = "Category", HorizontalOptions = LayoutOptions.FillAndExpand };
            // The selected index maps onto the items that Configure adds, in the order they are
            // given.
            picker.SetBinding(Picker.SelectedIndexProperty, "SelectedCategory");
			
            pickerLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = new Thickness(0, 5),
                Children = {
                    picker
                }
            };
				
            var thingImagesLabel = new Label{ Text = "Add an image", TextColor = Colours.DarkText, FontSize = FontSize.Medium };

            var indicator = new ActivityIndicator{ IsRunning = true };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
				
						// Example: a screen width of 360 gives (360 - 60) * 0.5 = 150 wide and 150
						// * 0.5625 = 84.375 high, a 16:9 thumbnail.
						thumbnailWidth = (Screen.Width - 60) * 0.5;
						thumbnailHeight = thumbnailWidth * 0.5625;

            addImageButton = new Button 
            { 
							Image = "circle_add.png", 
							BorderRadius = 1, 
							BorderColor = Colours.LightGrey, 
							BorderWidth = 1,
							WidthRequest = thumbnailWidth,
							HeightRequest = thumbnailHeight,
							HorizontalOptions = LayoutOptions.Start
						};
            addImageButton.SetBinding(IsVisibleProperty, "ShowAddImages");
					addImageButton.SetBinding<EditFavouriteThingViewModel>(Button.CommandProperty, vm => vm.AddImage);
				
				thingImagesLayout = new RelativeLayout();
				thingImagesLayout.Children.Add (thingImagesLabel,
				                                () => 0,
				                                () => 0);
				// The spinner sits 20 units to the right of the label, on the same top row.
				thingImagesLayout.Children.Add (indicator,
					                            Constraint.RelativeToView (thingImagesLabel, (p, v) => v.X + v.Width + 20),
					                            Constraint.RelativeToParent (p => 0));
            
            var scroller = new ScrollView();
   
            var contentSection = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 20,
                Spacing = 0,
                Children =
                {
                    pickerLayout,

                    GreyLine(),
                    
                    Spacer(20),   

                    EntryTextField("Your favourite thing", "ThingDescription"),

                    GreyLineWithEntryText(),

                    Spacer(20),

                    Spacer(20),

                    thingImagesLayout
                }
            };

            scroller.Content = contentSection;

            // The scroll view starts below the header and takes the remaining height.
            body.Children.Add(scroller,
                Constraint.RelativeToParent (p => 0),
                Constraint.RelativeToParent (p => header.Height),
                Constraint.RelativeToParent (p => p.Width),
                Constraint.RelativeToParent (p => p.Height - header.Height));

            body.UpdateConstraints(scroller);

            Content = body;
		}

		/// <summary>
		/// Categories are appended, not replaced, so a second call adds them again.
		/// </summary>
		public void Configure(ThingItemModel model, string[] categories) 
		{
			if (categories != null) 
			{
				foreach(var c in categories)
					picker.Items.Add (c);
			}
			
			if (model != null) 
			{
				picker.IsEnabled = false;
				if (model.GalleryImages != null && model.GalleryImages.Count > 0)
				{
					// With three or more gallery images the first is skipped, and with one or two
					// all are shown. For example, four images show the last three.
					var images = (model.GalleryImages.Count >= 3) ? model.GalleryImages.Skip(1).ToList() : model.GalleryImages.ToList();
					ConfigureThingImages(images);
					return;
				}
				// For an existing model with no images, the add button takes the first cell, 30
				// units down to clear the label row. No dropdown arrow is added because the picker
				// is disabled.
				thingImagesLayout.Children.Add (addImageButton,
				                                () => 0,
				                                () => 30);
				return;
			}
			
			thingImagesLayout.Children.Add (addImageButton,
				                            () => 0,
				                            () => 30);

            var dropDown = new Xamarin.Forms.Image{ Source = "arrow.png", HorizontalOptions = LayoutOptions.End, HeightRequest = 20 };
            // The arrow is only added for a new item and gives a tap target that focuses the
            // picker.
            dropDown.GestureRecognizers.Add(new TapGestureRecognizer{
                NumberOfTapsRequired = 1,
                Command = StraightJacket.PrimaryUIAction(() => {
                    picker.Focus ();
                })
            });
            pickerLayout.Children.Add(dropDown);
		}
		
		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			App.Instance.Platform.SetStatusBarHidden (true);
		    
			// The subscription lives only while the page is visible and is removed in
			// OnDisappearing. The string passed as the sender is the image URI.
			MessagingCenter.Subscribe<string>(this, "upload.image", async (item) => {
				 await ShowUploadedImage (item);
			});
		}

        protected override void OnDisappearing ()
        {
			MessagingCenter.Unsubscribe<string>(this, "upload.image");
            base.OnDisappearing ();
        }

        async Task ShowUploadedImage (string uri)
		{	
			try 
			{
				if (string.IsNullOrWhiteSpace (uri))
					return;

				var image = new Image {
					Source = uri, 
					Aspect = Aspect.AspectFill,
					WidthRequest = thumbnailWidth,
					HeightRequest = thumbnailHeight
				};

				// The first upload takes the button's on-screen position. Later uploads use the
				// location stored after each animation.
				if (addImageLocation.IsEmpty)
				{
					addImageLocation = new Point(addImageButton.Bounds.X, addImageButton.Bounds.Y);
				}
				var bounds = new Rectangle(addImageLocation, addImageButton.Bounds.Size);
				
				Logger.Debug ("EditFavouriteThingPage", "ShowUploadedImage {0}", bounds);
				
				var x = addImageLocation.X;
				var y = addImageLocation.Y;
				thingImagesLayout.Children.Add(image, 
				                            Constraint.Constant (x),
				                            Constraint.Constant (y));	
				
				// Moves in two columns. From the right column (X > 0) the button wraps to the left
				// of the next row. With 150 by 84.375 cells, (0,30) goes to (160,30), then to
				// (0,124.375).
				if (bounds.X > 0)
				{
				    bounds.X = 0;
				    bounds.Y += thumbnailHeight + 10;
				} 
				else
				{
				    bounds.X += thumbnailWidth + 10;
				}
				
				// The button moves over 250 ms, and the new location is stored only after that
				// completes.
				await addImageButton.LayoutTo (bounds, 250);
				addImageLocation = new Point(bounds.X, bounds.Y);
			} 
			catch(Exception ex) 
			{
				Logger.Error ("{0} {1}", ex.Message, ex.StackTrace);  
			}
		}
		
		void ConfigureThingImages(List<string> images)
		{
			if (images == null || images.None())
				return;
			var max = images.Count;
			int col = 0, row = 0;
			// Runs one step past the last image so that the final step places the add button in
			// the next free cell.
			for (int i = 0 ; i <= max; i++)
			{
				// Each cell's x and y are locals inside the loop, so every constraint lambda keeps
				// its own position. For example, i = 2 gives column 0, row 1, so x = 0 and y =
				// thumbnailHeight + 40.
				var x = col * (thumbnailWidth + 10);
				var y = row * (thumbnailHeight + 10) + 30;
				if (i < max)
				{
				    var uri = images [i];	
				    var image = new Image {
                        BackgroundColor = Colours.AlternateBackgroundCell,
				        Source = uri, 
						Aspect = Aspect.AspectFill,
						WidthRequest = thumbnailWidth,
						HeightRequest = thumbnailHeight
				    };
				    
				    thingImagesLayout.Children.Add(image,
				        () => x,
				        () => y);
				}
				else
				{
				    thingImagesLayout.Children.Add(addImageButton,
				        () => x,
				        () => y);
				}
				
				col++;
				// Wrapping after column 1 keeps the grid two columns wide.
				if (col > 1) {
					col = 0;
					row++;
				}
			}
		}
	}
}
