/*
 * Lists fridge items and magnets, and adds a picture with text, a note, or a magnet by integer id,
 * each add reporting success as a bool.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using ExifLib;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
	public interface IFridgeService {
		Task<List<FridgeItem>> All();
		Task<List<MagnetItem>> Magnets();
        Task<bool> AddPicture (byte[] image, string text);
		Task<bool> AddNote(string text);
		Task<bool> AddMagnet(int magnetid);
	}
}
