/*
 * Keeps fridge item and magnet lists, filled by fetch calls or from cached data. It adds pictures,
 * notes or magnets, each reporting success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MimeTro.Core {
	public interface IFridgeManager {
		List<FridgeItem> Fridge { get; }
		List<MagnetItem> Magnets { get; }
		void Clear();
		Task FetchFridgeItems();
		Task FetchMagnets();
		Task LoadFridgeCacheData();
		Task LoadMagnetCacheData();
        Task<bool> AddPicture (byte[] image, string text);
		Task<bool> AddNote(string text);
		Task<bool> AddMagnet(int magnetid);
	}
}
