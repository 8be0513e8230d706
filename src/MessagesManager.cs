/*
 * Keeps an in-memory list of discussion topics in step with a remote message service and mirrors
 * it into an async cache under a single key. Load fills the list from the cache only when it is
 * empty. FetchTopics merges the service's topics when forced or once the two-minute expiry has
 * passed, and the add, update, remove and message calls change the service first and then patch
 * the list. Each branch that changes the list ends with SaveChanges, which writes the whole list
 * back to the cache.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using XLabs.Caching;
using System.Linq;

namespace MimeTro.Core
{
	public class MessagesManager : IMessagesManager
	{
		readonly ILogger logger;
		readonly IAsyncSimpleCache cache;
		readonly IMessageService service;
		readonly CacheExpiry topicExpiry;

		/// <summary>
		/// Guards FetchMessages against overlapping calls; a second call made while one is in
		/// flight returns at once without fetching.
		/// </summary>
		bool isFetchingMessages;

		public MessagesManager(IAsyncSimpleCache cache, IMessageService service)
		{
			logger = Logger.Create(GetType().Name);
			this.cache = cache;
			this.service = service;
			this.topicExpiry = new CacheExpiry("app.topics", TimeSpan.FromMinutes(2));

			Topics = new List<Topic>();
		}

		async Task SaveChanges()
		{
			logger.Debug("SaveChanges {0}", Topics.Count);
			await cache.SetAsync(topicExpiry.Key, Topics);
		}

		public List<Topic> Topics { get; private set; }

		public void Clear()
		{
			logger.Debug("Clear");
			Topics.Clear();
			// Resets the expiry stamp along with the list; the cached copy under the key is left
			// as it is.
			topicExpiry.LastUpdated = null;
		}

		public async Task Load()
		{
			logger.Debug("Loading...");
			// A non-empty list counts as already loaded, so cached data never overwrites topics
			// fetched or added in this session.
			if (Topics.Any())
				return;

			var cachedTopics = await cache.GetAsync<List<Topic>>(topicExpiry.Key);
			if (cachedTopics != null)
				Topics.AddRange(cachedTopics);

			logger.Debug("Loading done");
		}

		public async Task FetchTopics(bool force)
		{
			if (!force && !topicExpiry.IsExpired)
				return;

			var list = await service.All() ?? new List<Topic>();

			// Reset the cache timeout
			topicExpiry.LastUpdated = DateTime.Now;

			logger.Debug("FetchTopics lastUpdated={0} topics={1}", topicExpiry.LastUpdated, list.Count);

			foreach (var item in list)
			{
				// Existing topics keep their object and their messages, and only header fields are
				// copied over; topics absent from the service result are not removed.
				var index = Topics.FindIndex(x => x.id == item.id);

				if (index >= 0)
				{
					Topics[index].author = item.author;
					Topics[index].subject = item.subject;
					Topics[index].changed = item.changed;
					Topics[index].participates = item.participates;
					Topics[index].allowed_participates = item.allowed_participates;
				}
				else
				{
					Topics.Add(item);
				}
			}

			await SaveChanges();
		}

		public async Task<Topic> AddTopic(string subject, string message, int[] participates)
		{
			var newTopic = await service.Add(subject, message, participates);
			if (newTopic != null)
			{
				Topics.Add(newTopic);
				await SaveChanges();

				// Loads the new topic's messages right away; this is skipped without notice if
				// another FetchMessages call is running.
				await FetchMessages(newTopic.id);
			}
			return newTopic;
		}

		public async Task<Topic> UpdateTopic(int id, string subject, int[] participates)
		{
			var success = await service.Update(id, subject, participates);
			if (success)
			{
				var updatedTopic = await service.Get(id);
				if (updatedTopic != null)
				{
					// A topic with no changed value gets the current local time in round-trip ISO
					// 8601 form.
					if (string.IsNullOrEmpty(updatedTopic.changed))
						updatedTopic.changed = DateTime.Now.ToString("O");

					var index = Topics.FindIndex(x => x.id == id);
					Topics[index] = updatedTopic;
				}
				await SaveChanges();

				return updatedTopic;
			}
			else
				return null;
		}

		public async Task RemoveTopic(int id)
		{
			var success = await service.Remove(id);
			if (success)
			{
				Topics.RemoveAll(x => x.id == id);
				await SaveChanges();
			}
		}

		public async Task FetchMessages(int id)
		{
			if (isFetchingMessages)
				return;

			isFetchingMessages = true;

			try
			{
				var topic = await service.GetMessages(id);
				// An empty or missing message list leaves both Topics and the cache untouched.
				if (topic != null && topic.messages != null && topic.messages.Length > 0)
				{
					logger.Debug("FetchMessages count={0}", topic.messages.Length);

					var index = Topics.FindIndex(x => x.id == id);
					if (index >= 0)
					{
						var updatedTopic = Topics[index];
						updatedTopic.subject = topic.subject;
						updatedTopic.messages = topic.messages ?? new Message[0];
						Topics[index] = updatedTopic;
					}
					else
					{
						Topics.Add(topic);
					}

					await SaveChanges();
				}
			}
			finally
			{
				isFetchingMessages = false;
			}
		}

		public async Task<Message> AddMessage(int id, string text, byte[] image)
		{
			var message = await service.Add(id, text, image);
			// Messages are appended only when some topic is loaded; if the id is not found the
			// list stays as it is, but the cache is still rewritten.
			if (message != null && Topics.Any())
			{
				var index = Topics.FindIndex(x => x.id == id);
				if (index >= 0)
				{
					var topic = Topics[index];
					// Arrays have a fixed size, so the messages are copied to a list, appended to,
					// and turned back into a new array.
					var messages = (topic.messages != null)
						? topic.messages.ToList()
						: new List<Message>();
					messages.Add(message);
					topic.messages = messages.ToArray();

					Topics[index] = topic;
				}

				await SaveChanges();
			}

			return message;
		}
	}
}
