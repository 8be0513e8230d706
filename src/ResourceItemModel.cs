/*
 * Holds one resource entry for a list row: its contact details and icon, plus flags and a height
 * request that decide which parts of the row appear and how tall it is.
 */
using Xamarin.Forms;

namespace MimeTro.Core
{
    public class ResourceItemModel
    {
        public int ID { get; set; }

        public string GroupName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Phone { get; set; }

        public string Link { get; set; }

		public ImageSource Icon { get; set; }

		public string IconUri { get; set; }

        public bool ShowGroupName { get; set; }

        public double LayoutHeightRequest { get; set; }

        public bool ShowPhone { get; set; }

        public bool ShowLink { get; set; }

        public string LinkHostName { get; set; }
    }
}
