/*
 * Plain data holder for a family: its id, name and member users.
 */
namespace MimeTro.Core
{
	public class Family
	{
		public int id { get; set; }
		public string name { get; set; }
		public User[] members { get; set; }
	}

}
