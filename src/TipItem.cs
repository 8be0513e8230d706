namespace MimeTro.Core
{
	/// <summary>
	/// Plain data holder with no behaviour; the property names keep their lower-case form.
	/// </summary>
	public class TipItem
	{
		public int id { get; set; }
		public string title { get; set; }
		public string text { get; set; }
	}

}
