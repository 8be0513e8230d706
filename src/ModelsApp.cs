/*
 * Data classes that Newtonsoft.Json fills from API responses. Property names follow the JSON keys,
 * and JsonProperty maps the key "for" to for_type.
 */
using Newtonsoft.Json;

namespace MimeTro.Core
{
    public class Picture 
    {
        public string uri { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

	public class ResourceCategory {
		public int id { get; set; }
		public string title { get; set; }
		[JsonProperty("for")]
		public string for_type { get; set; }
		public int order { get; set; }
		public ResourceItem[] resources { get; set; }
	}

	public class ResourceItem {
		public int id { get; set; }
		public string type { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public string phone { get; set; }
		public string link { get; set; }
		public string category { get; set; }
		public int order { get; set; }
        /// <summary>
        /// Several sizes of one icon, chosen between by width.
        /// </summary>
        public Picture[] icon { get; set; }
	}
}
