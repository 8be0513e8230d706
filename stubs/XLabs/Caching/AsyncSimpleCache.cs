// Stand-in for XLabs.Caching: a simple async key/value cache, one JSON file per entry.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace XLabs.Caching
{
    public interface IAsyncSimpleCache
    {
        Task<T> GetAsync<T>(string key);

        Task<bool> SetAsync<T>(string key, T value);

        Task FlushAllAsync();
    }

    public class FileAsyncSimpleCache : IAsyncSimpleCache
    {
        readonly string folder;
        readonly object sync = new object();

        public FileAsyncSimpleCache(string folder)
        {
            this.folder = folder;
        }

        public Task<T> GetAsync<T>(string key)
        {
            lock (sync)
            {
                var path = PathOf(key);
                if (!File.Exists(path))
                {
                    return Task.FromResult(default(T));
                }
                try
                {
                    return Task.FromResult(JsonConvert.DeserializeObject<T>(File.ReadAllText(path)));
                }
                catch (JsonException)
                {
                    return Task.FromResult(default(T));
                }
            }
        }

        public Task<bool> SetAsync<T>(string key, T value)
        {
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                var path = PathOf(key);
                File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(value));
                File.Move(path + ".tmp", path, true);
                return Task.FromResult(true);
            }
        }

        public Task FlushAllAsync()
        {
            lock (sync)
            {
                if (Directory.Exists(folder))
                {
                    foreach (var file in Directory.GetFiles(folder, "*.json"))
                    {
                        File.Delete(file);
                    }
                }
                return Task.CompletedTask;
            }
        }

        string PathOf(string key)
        {
            return Path.Combine(folder, Uri.EscapeDataString(key) + ".json");
        }
    }
}
