/*
 * Exposes a start date, an end-of-recurrence date and a read-only end-recurrence message.
 */
using System;

namespace MimeTro.Core {
	public interface IEndRepeatViewModel {
		DateTime StartDate { get; set; }
		DateTime EndRecurring { get; set; }
		string EndRecurringMessage { get; }
	}
}
