/*
 * Holds the strings the about page binds to, filled in one step from an AboutItem by Configure.
 */
namespace MimeTro.Core
{
	public class AboutViewModel : BaseViewModel
	{
		public string Title {
			get;
			set;
		}

		public string Description {
			get;
			set;
		}

		public string Phone {
			get;
			set;
		}

		public string Website {
			get;
			set;
		}

		public string ImageUri {
			get;
			set;
		}

		public void Configure(AboutItem model)
		{
			this.Title = model.title;
			this.Description = model.description;
			this.Phone = model.phone;
			this.Website = model.website;
			// A null from GetImageUri(150) falls back to a name built from the item id, so id 7
			// gives 7.png.
			this.ImageUri = model.image.GetImageUri(150) ?? string.Format("{0}.png", model.id);
		}
	}
}
