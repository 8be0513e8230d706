/*
 * Describes a tip category with hints and child categories, so categories form a tree.
 */
namespace MimeTro.Core
{
	public class TipCategory
	{
		public int id { get; set; }
		public string title { get; set; }
		public string description { get; set; }

		/// <summary>
		/// Maps the JSON key for, which is a C# keyword.
		/// </summary>
		[Newtonsoft.Json.JsonProperty("for")]
		public string for_type { get; set; }
		public int order { get; set; }
		public TipItem[] hints { get; set; }
		public TipCategory[] children { get; set; }
	}

}
