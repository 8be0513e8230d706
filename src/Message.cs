/*
 * Plain data for one chat message: its text, optional pictures, a timestamp string and its author.
 */
namespace MimeTro.Core
{
	public class Message
	{
		public int id { get; set; }

		public string text { get; set; }

		public Picture[] image { get; set; }

		public string added { get; set; }

		public User author { get; set; }
	}
}
