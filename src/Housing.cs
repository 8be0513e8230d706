/*
 * Data shapes for housing schedules: a week of per-day parent assignments, and recurring
 * parent-child stays, with dates as strings and day and recurrence kinds as plain ints.
 */
namespace MimeTro.Core
{
	public class ArrangementWeek
	{
		public int id { get; set; }

		public string start_at { get; set; }

		public string end_at { get; set; }

		public ArrangementDay[] days { get; set; }
	}

	public class ArrangementDay
	{
		public int id { get; set; }

		public int day { get; set; }

		public User parent { get; set; }
	}

	public class HousingRecurring
	{
		public int id { get; set; }

		public User parent { get; set; }

		public User child { get; set; }

		public string start_date { get; set; }

		public string end_date { get; set; }

		public int recurring_type { get; set; }

		public string recurring_end_date { get; set; }
	}
}
