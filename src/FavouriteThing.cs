/*
 * Holds a favourite item's id, category and text, with picture groups that each carry an id and
 * pictures.
 */
namespace MimeTro.Core
{
	public class FavouriteThing
	{
		public int id { get; set; }
		public string category { get; set; }
		public string text { get; set; }
		public FavouriteThingImage[] pictures { get; set; }
	}

	public class FavouriteThingImage
	{
		public int id { get; set; }
		public Picture[] picture { get; set; }
	}


}
