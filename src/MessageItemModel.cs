/*
 * Holds the display data for one message row: text, sender name, border colour, an optional
 * picture with its requested size, and an optional avatar. HasAvatarImage and HasPicture are
 * derived from whether the matching URI is non-empty.
 */
using System;
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class MessageItemModel
    {
        public int MessageID { get; set; }
        public DateTime CreatedOn { get; set; }
        public string FirstName { get; set; }
        public Color BorderColour { get; set; }
        public string Text { get; set; }
        public ImageSource Picture { get; set; }
        public string PictureUri { get; set; }
        public double PictureWidthRequest { get; set; }
        public double PictureHeightRequest { get; set; }
        public ImageSource AvatarImage { get; set; }
        public string AvatarImageUri { get; set; }
        public bool IsAvatarReversed { get; set; }

        /// <summary>
        /// Both flags depend only on the URI strings, not on whether the ImageSource properties are
        /// set.
        /// </summary>
        public bool HasAvatarImage
        {
            get { return !string.IsNullOrEmpty(AvatarImageUri); }
        }

        public bool HasPicture
        {
            get { return !string.IsNullOrEmpty(PictureUri); }
        }

        public double LayoutHeightRequest { get; set; }
    }
}
