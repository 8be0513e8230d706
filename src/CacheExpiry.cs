/*
 * Records when a cached entry was last refreshed. It reports the entry as expired once its
 * duration has passed, or when it has never been refreshed.
 */
using System;
namespace MimeTro.Core {
  public class CacheExpiry {
    public CacheExpiry (string key, TimeSpan duration)
    {
    	Key = key;
    	Duration = duration;
    }

    public string Key { get; set; }
    public TimeSpan Duration { get; set; }
    public DateTime? LastUpdated { get; set; }
    public bool IsExpired {
	    get {
	      if (LastUpdated.HasValue) {
	          DateTime now = DateTime.Now;
	          double timeElapsed = now.Subtract(LastUpdated.Value).TotalSeconds;
	          // The comparison is inclusive, so a 30-minute duration counts as expired at exactly
	          // 1800 elapsed seconds.
	          return timeElapsed >= Duration.TotalSeconds;
	      }
	      return true; // not already there
	    }
  	}
	}
}
