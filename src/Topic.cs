/*
 * Holds a conversation topic with its author, subject, change text, current and allowed
 * participants, and messages.
 */
namespace MimeTro.Core
{
	public class Topic
	{
		public int id { get; set; }
		public User author { get; set; }
		public string subject { get; set; }
		public string changed { get; set; }
		public User[] participates { get; set; }
		public User[] allowed_participates { get; set; }
		public Message[] messages { get; set; }
	}

}
