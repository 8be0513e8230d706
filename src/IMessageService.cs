/*
 * Extends the topic service with two Add overloads. One starts a topic from a subject, first
 * message and participant ids; the other posts text and image bytes to a topic id.
 */
using System.Net.Http;
using System.Threading.Tasks;

using ExifLib;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
	public interface IMessageService : IService<Topic> {
		Task<Topic> Add(string subject, string message, int[] participates);
		Task<bool> Update(int id, string subject, int[] participates);
		Task<Topic> GetMessages(int id);
        Task<Message> Add(int id, string text, byte[] image);
	}
}
