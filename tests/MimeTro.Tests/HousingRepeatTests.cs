/*
 * Checks the date expansion of housing arrangements without the phone: TryParseRepeatOccurences
 * fills the days of one month that a repeating arrangement covers and returns whether there were
 * any, and ExpandStandardDates lists each date in a month that falls on a given weekday. Repeating
 * builds an arrangement with a nonzero RecurringID and the given dates.
 */
using System;
using System.Collections.Generic;
using MimeTro.Core;
using Xunit;

namespace MimeTro.Tests
{
    // The diary's housing calendar rests on these expansions of repeating and standard days.
    public class HousingRepeatTests
    {
        static HousingArrangement Repeating(DateTime start, DateTime? end, HousingRecurringType type, DateTime? until) =>
            new HousingArrangement { RecurringID = 1, HousingDate = start, HousingEndDate = end, Recurring = type, RecurringEndDate = until };

        [Fact]
        public void FortnightlyStayRepeatsEachOccurrenceForItsLengthUntilTheRepeatEnds()
        {
            // A two-day stay every 14 days: 5–6 Jan, 19–20 Jan, 2–3 Feb, 16–17 Feb; the next, 2
            // Mar, falls after the 20 Feb repeat end, so March gives false and an empty list
            // rather than null.
            var item = Repeating(new DateTime(2026, 1, 5), new DateTime(2026, 1, 6), HousingRecurringType.Fortnightly, new DateTime(2026, 2, 20));

            Assert.True(item.TryParseRepeatOccurences(2026, 2, out List<DateTime> feb));
            Assert.Equal(new[] { new DateTime(2026, 2, 2), new DateTime(2026, 2, 3), new DateTime(2026, 2, 16), new DateTime(2026, 2, 17) }, feb);
            Assert.False(item.TryParseRepeatOccurences(2026, 3, out List<DateTime> march));
            Assert.Empty(march);
        }

        [Fact]
        public void MonthlyRepeatFallsOnTheSameDayOfEachMonth()
        {
            // With no end date the stay is one day long, and with no repeat end it keeps running
            // into March.
            var item = Repeating(new DateTime(2026, 1, 10), null, HousingRecurringType.EveryMonth, null);

            Assert.True(item.TryParseRepeatOccurences(2026, 3, out List<DateTime> march));
            Assert.Equal(new[] { new DateTime(2026, 3, 10) }, march);
        }

        [Fact]
        public void NeverRepeatingArrangementHasNoOccurrences()
        {
            var item = Repeating(new DateTime(2026, 1, 10), null, HousingRecurringType.Never, null);

            Assert.False(item.IsRecurring);
            Assert.False(item.TryParseRepeatOccurences(2026, 1, out List<DateTime> none));
        }

        [Fact]
        public void StandardDayExpandsToEveryMatchingWeekdayOfTheMonth()
        {
            Assert.Equal(new[] { new DateTime(2026, 2, 2), new DateTime(2026, 2, 9), new DateTime(2026, 2, 16), new DateTime(2026, 2, 23) },
                DayOfWeek.Monday.ExpandStandardDates(2026, 2));
        }
    }
}
