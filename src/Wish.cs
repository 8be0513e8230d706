/*
 * Holds one wish with its category, text and completed flag.
 */
namespace MimeTro.Core
{
	public class Wish
	{
		public int id { get; set; }
		public string category { get; set; }
		public string text { get; set; }
		public bool completed { get; set; }
	}

}
