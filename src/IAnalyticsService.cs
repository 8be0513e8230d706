/*
 * Records page views and category-tagged events for analytics.
 */
namespace MimeTro.Core {
    public interface IAnalyticsService {
        void TrackPage(string page);
		void TrackEvent(string category, string evt);
	}
}
