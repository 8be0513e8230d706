/*
 * Keeps the topic list and loads or fetches topics and one topic's messages. It adds, updates and
 * removes topics, and posts a message with image bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MimeTro.Core {
	public interface IMessagesManager {
		List<Topic> Topics { get; }
		void Clear();
		Task Load();
		Task FetchTopics(bool force);
		Task FetchMessages(int id);
		Task<Topic> AddTopic(string subject, string message, int[] participates);
		Task<Topic> UpdateTopic(int id, string subject, int[] participates);
		Task RemoveTopic(int id);
        Task<Message> AddMessage(int id, string text, byte[] image);
	}
}
