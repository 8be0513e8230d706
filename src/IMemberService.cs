/*
 * Extends the generic user service with member actions: inviting by email, adding pets and
 * children, reading children, and updating status and avatar. It also adds and completes wishes,
 * manages favourites and their images, and lists or switches mobsters. Several calls, such as
 * AddWish and ChangeMobster, return the resulting model where IAccountManager returns a bool.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using ExifLib;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MimeTro.Core {
	public interface IMemberService : IService<User> {
		Task<bool> Invite (string email);
		Task<bool> AddPet(string name, UserProfile profile);
		Task<List<User>> Children();
		Task<User> AddChild(string name, string username, string password);
		Task<User> GetChild(int id);
		Task<bool> UpdateStatus(int id, string status);
		Task<User> UpdateAvatar(int id, byte[] image);
		Task<Wish> AddWish(int id, string category, string text);
		Task<bool> CompleteWish(int id, int wishid);
		Task<FavouriteThing> AddFavourite(int id, string category, string text, string[] imageIDs);
		Task<FavouriteThingImage> UploadFavouriteImage(int id, byte[] image);
		Task<FavouriteThing> UpdateFavourite(int id, int favid, string text, string[] imageIDs);
		Task<bool> RemoveFavourite(int id, int favid);
		Task<List<Mobster>> Mobsters();
		Task<User> ChangeMobster (int id);
	}
}
