using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ThingItemModel
    {
        /// <summary>
        /// Default for LayoutHeightRequest; nothing in this class applies it, so a new item starts
        /// at 0 until it is set.
        /// </summary>
        public const double DefaultLayoutHeightRequest = 80;
        public const int MaxThingImages = 3;


        public int ID { get; set; }

        public string CategoryImage { get; set; }

        public string Category { get; set; }

        public string Description { get; set; }

        public bool ShowEditFav { get; set; }

        public Dictionary<int, string> Images { get; set; }

        public double ImageWidthRequest { get; set; }

        public double ImageHeightRequest { get; set; }

		// explicitly set height request: images do not know their
		// own size, yet control the height of this listview item
        public double LayoutHeightRequest { get; set; }

        public string DefaultImageUri { get; set; }

        public ObservableCollection<string> GalleryImages { get; set; }

        public bool ShowGallery
        {
            get 
            { 
                // Null and empty both hide the gallery; the value is recomputed on each read and
                // raises no change notification.
                return GalleryImages != null && GalleryImages.Count > 0; 
            }
        }

        public static string[] Categories = {
            "Colour",
            "TV Shows",
            "Music",
            "Places",
            "Websites",
            "Movies",
            "Food",
            "Sports",
            "Hobbies",
            "Characters",
            "Toys",
            "Books",
            "Friends",
            "Other",
        };
    }

    public class WishItemModel
    {
        /// <summary>
        /// Default for LayoutHeightRequest, which starts at 0 until it is assigned.
        /// </summary>
        public const double DefaultLayoutHeightRequest = 60;

        public int ID { get; set; }

        public Color ItemColour { get; set; }

		public string Category { get; set; }

        public bool ShowCategory { get; set; }

        public string Description { get; set; }

        public bool ShowDescription { get; set; }

        public bool ShowAddWish { get; set; }


        // When we invalidate the measure, instead of going round the houses with all width
        // and height parameters, the cells are using this value instead. 
        public double LayoutHeightRequest { get; set; }
    }
}
