/*
 * A flattened view of one housing assignment that combines adult, child, date and week bounds with
 * optional day, week and recurrence ids. Two computed flags classify it from which of those ids
 * are present.
 */
using System;

namespace MimeTro.Core
{
	public class HousingArrangement
	{
		public User Adult { get; set; }

		public User Child { get; set; }

		public int? DayID { get; set; }

		public DayOfWeek Day { get; set; }

		public int? WeekID { get; set; }

		public DateTime HousingDate { get; set; }
		public DateTime StartWeek { get; set; }

		public DateTime EndWeek { get; set; }

		public string Key { get; set; }

		public bool IsStandardDay
		{
			// A standard day has a day id, no week id and is not recurring; for example DayID 3,
			// WeekID null and RecurringID null gives true.
			get { return !IsRecurring && DayID.HasValue && !WeekID.HasValue; }
		}

		public HousingStatus StatusStandardDay { get; set; }

		public HousingStatus StatusWeekDay { get; set; }

		public int? RecurringID { get; set; }

		public DateTime? HousingEndDate { get; set; }

		public HousingRecurringType Recurring { get; set; }

		public DateTime? RecurringEndDate { get; set; }

		public bool IsRecurring
		{
			// Needs both a recurrence id and a type other than Never; a Never type with an id set
			// still counts as not recurring.
			get { return (RecurringID.HasValue && Recurring != HousingRecurringType.Never); }
		}
	}
}
