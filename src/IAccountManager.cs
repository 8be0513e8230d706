/*
 * Describes the account and family store. It holds Accounts and Users keyed by integer id, plus
 * Mobsters and Children lists, with Clear, Load and fetch methods to fill them and async calls for
 * invites, pets, children, profiles, avatars, status, wishes and favourites.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MimeTro.Core {
	public interface IAccountManager {
		Dictionary<int, UserModel> Accounts { get; }
		Dictionary<int, User> Users { get; }
        List<Mobster> Mobsters { get; }
		void Clear();
		Task Load();
		Task FetchUsers();
		Task<bool> Invite(string email);
		Task AddPet(string name, UserProfile profile);
		Task<User> GetUser(int id);
		Task<bool> Delete(int id);
		Task<bool> UpdateProfile(int id, User user);
		Task<User> UpdateAvatar(int id, byte[] image);
		List<User> Children { get; }
		Task<User> AddChild(string name, string username, string password);
		Task<User> GetChild(int id);
		Task<bool> UpdateStatus(int id, string status);
		Task<bool> AddWish(int id, string category, string text);
		Task<bool> CompleteWish(int id, int wishid);
		Task<bool> AddFavourite(int id, string category, string text, string[] imageIDs);
		/// <summary>
		/// This overload takes raw image bytes and returns a FavouriteThingImage, unlike the text
		/// overload, which only reports success.
		/// </summary>
		Task<FavouriteThingImage> AddFavourite(int id, byte[] image);
		Task<bool> UpdateFavourite(int id, int favid, string text, string[] imageIDs);
		Task<bool> RemoveFavourite(int id, int favid);
        Task FetchMobsters();
        Task<bool> ChangeMobster(int id);
	}
}
