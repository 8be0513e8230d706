/*
 * Links a user to a family, with a colour, join text and active flag.
 */
namespace MimeTro.Core
{
	public class Mobster
	{
		public int id { get; set; }
		public User member { get; set; }
		public Family family { get; set; }
		public string color { get; set; }
		public string joined { get; set; }
		public bool active { get; set; }
	}


}
