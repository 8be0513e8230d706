/*
 * Holds fridge board entries and magnets, deriving type flags by exact, case-sensitive string
 * match on type and image URIs from the image array.
 */
using System.Linq;

namespace MimeTro.Core
{
	public class FridgeItem
	{
		public int id { get; set; }

		public string added { get; set; }

		public string type { get; set; }

		public string text { get; set; }

		public int magnet_id { get; set; }

		public User author { get; set; }

		public Picture[] image { get; set; }

		public bool IsNote
		{
			// An item whose type matches none of the three strings has every flag false.
			get { return type=="note"; }
		}

		public bool IsMagnet
		{
			get { return type=="magnet"; }
		}

		public bool IsImage
		{
			get { return type=="image"; }
		}

		public string SmallImage
		{
			// Hands the array to the GetImageUri extension with 150; unlike LargeImage, there is
			// no null check before the call.
			get { return image.GetImageUri(150); }
		}

		public string LargeImage
		{
			get
			{
				if (image == null)
					return null;

				// Takes only the first picture; an empty array passes null to the ImageUri
				// extension.
				return image.FirstOrDefault().ImageUri();
			}
		}
	}

	public class MagnetItem
	{
		public int id { get; set; }

		public Picture[] image { get; set; }

		public string SmallImage
		{
			get { return image.GetImageUri(150); }
		}

		public string LargeImage
		{
			get
			{
				if (image == null)
					return null;

				return image.FirstOrDefault().ImageUri();
			}
		}
	}
}
