/*
 * Plain data classes for calendar events and their categories, with dates and timestamps held as
 * strings and people as User references, so nothing here parses or checks them.
 */
namespace MimeTro.Core
{
	public class CalendarEvent
	{
		public int id { get; set; }

		public User author { get; set; }

		public string start_date { get; set; }

		public string end_date { get; set; }

		public string title { get; set; }

		public string description { get; set; }

		public string location { get; set; }

		public User[] participates { get; set; }

		public int recurring { get; set; }

		public string end_recurring { get; set; }

		public CalendarEventCategory category { get; set; }

		public string created { get; set; }
	}

	/// <summary>
	/// A category carries an id, a name and an array of icon pictures.
	/// </summary>
	public class CalendarEventCategory
	{
		public int id { get; set; }

		public string name { get; set; }

		public Picture[] icon { get; set; }
	}
}
