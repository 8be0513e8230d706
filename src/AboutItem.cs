namespace MimeTro.Core
{
	/// <summary>
	/// Plain data holder; image stays null unless it is set.
	/// </summary>
	public class AboutItem
	{
		public string id { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		public string phone { get; set; }
		public string website { get; set; }
		public Picture[] image { get; set; }
	}

}
