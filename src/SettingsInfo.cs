/*
 * Holds settings data: profanity words and a pattern, banner texts keyed by id, about items and
 * named role lists, plus small record types for single profanity, banner and role group entries.
 */
using System.Collections.Generic;

namespace MimeTro.Core
{
	public class SettingsInfo
	{
		public List<string> Profanity { get; set; }
		public string ProfanityPattern { get; set; }
		public Dictionary<string, string> Banners { get; set; }
		public List<AboutItem> About { get; set; }
		/// <summary>
		/// Maps each key to an array of role names; RoleGroup holds the same pair as id and roles.
		/// </summary>
		public Dictionary<string, string[]> Roles { get; set; }

		/// <summary>
		/// Starts every collection empty so callers can add entries without first checking for
		/// null; ProfanityPattern stays null until it is set.
		/// </summary>
		public SettingsInfo()
		{
			this.Banners = new Dictionary<string, string>();
			this.Profanity = new List<string>();
			this.Roles = new Dictionary<string, string[]>();
			this.About = new List<AboutItem>();
		}

		//IDs for editable texts in resources
		public const string ProfanityBannerID = "profanity-filter-banner";
		public const string FavouritesBannerID = "favorites-list-banner";
		public const string WishlistBannerID = "wish-list-banner";
		public const string FridgeBannerID = "fridge-add-banner";
		public const string MessagesBannerID = "positive-communication-banner";
		public const string KidsUpdateBannerID = "kids-notifications-on-update";

		public const string OnlyKidsBannerID = "update-notifications";
		public const string AddEventBannerID = "add-events-banner";
		public const string ResourcesBannerID = "resources-privacy";
		public const string EditTopicsBannerID = "edit-topics-hints";

	}

	public class Profanity
	{
		public string text { get; set; }
	}
	public class Banner
	{
		public string id { get; set; }
		public string text { get; set; }
	}

	public class RoleGroup
	{
		public string id { get; set; }
		public string[] roles { get; set; }
	}
}
