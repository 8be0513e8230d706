/*
 * Keeps an in-memory copy of family members, their account models, the selectable mobsters and the
 * images attached to children's favourite things, and mirrors each member-service call into these
 * collections. Load fills Users and Accounts from the cache, and FetchUsers replaces them from the
 * service and then fetches each child's details. The mutating methods call the service first and
 * change local state only when it reports success. Most of them go through the UpdateChanges
 * overloads, which end in SaveChanges writing the whole Users dictionary back to the cache under
 * the expiry key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl.Http;
using XLabs.Caching;

namespace MimeTro.Core
{
    public class AccountManager : IAccountManager
    {
        private readonly ILogger logger = Logger.Create("AccountManager");
        private readonly IMemberService memberService;
        private readonly IAsyncSimpleCache cache;
        /// <summary>
        /// Supplies the cache key that Load reads and SaveChanges writes, and the LastUpdated time
        /// that FetchUsers checks through IsExpired before calling the service.
        /// </summary>
        private readonly CacheExpiry memberExpiry;
        /// <summary>
        /// Image objects keyed by image id, gathered from children's favourites and from uploads;
        /// AddFavourite and UpdateFavourite use them to fill in pictures when the service returns a
        /// favourite without any.
        /// </summary>
        private readonly Dictionary<int, FavouriteThingImage> favouriteThingImages;
        #region Constructors
        public AccountManager(IMemberService memberService, IAsyncSimpleCache cache)
        {
            this.memberService = memberService;
            this.cache = cache;

            this.memberExpiry = new CacheExpiry("app.members", TimeSpan.Zero);
            Accounts = new Dictionary<int, UserModel>();
            Users = new Dictionary<int, User>();
            Mobsters = new List<Mobster>();
            favouriteThingImages = new Dictionary<int, FavouriteThingImage>();
        }
        #endregion
        #region Properties
        public Dictionary<int, UserModel> Accounts { get; private set; }
        public Dictionary<int, User> Users { get; private set; }
        public List<Mobster> Mobsters { get; private set; }
        public List<User> Children
        {
            // A new list is built on every read by filtering Users on type "children", so adding
            // to or removing from the returned list does not change Users.
            get { return Users.Where(x => x.Value.type == "children").Select(x => x.Value).ToList(); }
        }
        #endregion
        #region Load
        /// <summary>
        /// Empties every local collection and clears LastUpdated but leaves the cache untouched, so
        /// a later Load can still restore members from it.
        /// </summary>
        public void Clear()
        {
            logger.Debug("Clear");
            Accounts.Clear();
            Users.Clear();
            Mobsters.Clear();
            favouriteThingImages.Clear();
            memberExpiry.LastUpdated = default(DateTime?);
        }

        public async Task Load()
        {
            // Preloads only when nothing is in memory yet, so a second call after FetchUsers or an
            // earlier Load does nothing.
            if (!Users.Any()) // preload
            {
                var users = await cache.GetAsync<Dictionary<int, User>>(memberExpiry.Key);
                if (users != null)
                {
                    foreach (var member in users)
                    {
                        Users.Add(member.Key, member.Value);
                        // Accounts is rebuilt from each cached User with ToUserModel(0), because
                        // only Users is stored in the cache.
                        Accounts.Add(member.Key, member.Value.ToUserModel(0));
                    }
                }
            }
        }

        public async Task FetchUsers()
        {
            try
            {
                // While memberExpiry reports not expired, the service is not called and local data
                // stays as it is.
                if (!memberExpiry.IsExpired)
                    return;

                var users = await memberService.All();
                if (users != null)
                {
                    // LastUpdated moves only when the service returned a list; a null result
                    // leaves the old data and the old expiry time in place.
                    memberExpiry.LastUpdated = DateTime.Now;
                    logger.Debug("FetchUsers users={0}", users.Count);

                    // Clearing before refilling means members that are gone on the server also
                    // disappear locally, and the image map is rebuilt from the child fetches
                    // below.
                    Users.Clear();
                    Accounts.Clear();
                    favouriteThingImages.Clear();

                    foreach (var user in users)
                    {
                        Users.Add(user.id, user);
                        Accounts.Add(user.id, user.ToUserModel(0));
                    }

                    // Each child is fetched in turn, one awaited call at a time, and its status,
                    // favourites and wishes are copied onto the User object that the list response
                    // produced.
                    var childIDs = users.Where(x => x.type == "children").Select(x => x.id);
                    foreach (var childID in childIDs)
                    {
                        var child = await memberService.GetChild(childID);
                        if (child != null)
                        {
                            Users[childID].status = child.status;
                            if (child.favorites != null)
                            {
                                Users[childID].favorites = child.favorites.ToArray();
                                foreach (var favImage in child.favorites.Where(x => x.pictures != null).SelectMany(x => x.pictures))
                                    favouriteThingImages.Add(favImage.id, favImage);
                            }

                            if (child.wishes != null)
                                Users[childID].wishes = child.wishes.ToArray();
                        }
                    }

                    // Runs only after every child fetch has finished, so the cache receives the
                    // fully merged members.
                    await SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so callers cannot tell a failed refresh
                // from a skipped one.
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
        }

        public async Task FetchMobsters()
        {
            // Cleared before the call, so a null result from the service leaves Mobsters empty
            // rather than stale.
            Mobsters.Clear();
            var mobsters = await memberService.Mobsters();
            if (mobsters != null)
            {
                Mobsters.AddRange(mobsters);
            }
        }

        public async Task<bool> ChangeMobster(int id)
        {
            // SingleOrDefault throws if two loaded mobsters share the id; an unknown id makes the
            // method return false without calling the service.
            var mobster = Mobsters.SingleOrDefault(x => x.id == id);
            if (mobster != null)
            {
                logger.Debug("ChangeMobster {0}:{1}", mobster.id, mobster.family != null ? mobster.family.name : "");
                // Success is judged by the service returning a user; Users and Accounts are not
                // updated here.
                var user = await memberService.ChangeMobster(mobster.id);
                if (user != null)
                {
                    logger.Debug("ChangeMobster user color changed to {0}", user.color.ToUpper());
                    return true;
                }
            }
            return false;
        }

        // add member / pet
        public async Task<bool> Invite(string email)
        {
            return await memberService.Invite(email);
        }

        public async Task AddPet(string name, UserProfile profile)
        {
            if (await memberService.AddPet(name, profile))
            {
                // Clearing LastUpdated right before FetchUsers gets past its expiry check so the
                // new pet is loaded along with all members.
                memberExpiry.LastUpdated = default(DateTime?);
                await FetchUsers();
            }
        }

        // user model
        public async Task<User> GetUser(int id)
        {
            var user = await memberService.Get(id);
            if (user != null)
            {
                await UpdateChanges(user);
            }
            return user;
        }

        public async Task<bool> Delete(int id)
        {
            // Local entries and the cache change only when the service confirms the removal.
            var result = await memberService.Remove(id);
            if (result)
            {
                Users.Remove(id);
                Accounts.Remove(id);
                await SaveChanges();
            }
            return result;
        }

        public async Task<bool> UpdateProfile(int id, User data)
        {
            User user;
            // The id must already be known locally before anything is sent; the service receives
            // data as given, not merged with the local user.
            if (!Users.TryGetValue(id, out user))
                return false;

            var update = await memberService.Update(data);
            if (update != null)
            {
                await UpdateChanges(update);
                // Since id was present before and UpdateChanges never removes entries, this lookup
                // succeeds whenever the service returned an update.
                return Users.TryGetValue(id, out user);
            }

            return false;
        }

        public async Task<User> UpdateAvatar(int id, byte[] image)
        {
            var user = await memberService.UpdateAvatar(id, image);
            // The reply is merged only when it carries a positive id; otherwise it is returned to
            // the caller untouched.
            if (user != null && user.id > 0)
            {
                await UpdateChanges(user);
            }
            return user;
        }

        public async Task<User> AddChild(string name, string username, string password)
        {
            var child = await memberService.AddChild(name, username, password);
            if (child != null)
            {
                await UpdateChanges(child);
            }
            return child;
        }

        public async Task<User> GetChild(int id)
        {
            var child = await memberService.GetChild(id);
            if (child != null)
            {
                if (child.favorites != null)
                {
                    // Unlike FetchUsers, which adds into a freshly cleared map, this overwrites
                    // images already known under the same id.
                    foreach (var favImage in child.favorites.Where(x => x.pictures != null).SelectMany(x => x.pictures))
                    {
                        if (favouriteThingImages.ContainsKey(favImage.id))
                            favouriteThingImages[favImage.id] = favImage;
                        else
                            favouriteThingImages.Add(favImage.id, favImage);
                    }
                }

                await UpdateChanges(child);
            }
            return child;
        }

        public async Task<bool> UpdateStatus(int id, string status)
        {
            var updated = await memberService.UpdateStatus(id, status);
            User user;
            if (updated && Users.TryGetValue(id, out user))
            {
                // The User object held in Users is changed in place, and UpdateChanges then stores
                // it again and rebuilds its Accounts entry.
                user.status = status;
                await UpdateChanges(user);
            }
            return updated;
        }

        public async Task<bool> AddWish(int id, string category, string text)
        {
            var wish = await memberService.AddWish(id, category, text);
            if (wish != null)
            {
                // Merges the new wish into the member's wish array by wish id and saves, without
                // touching Accounts.
                await UpdateChanges(id, wish);
            }
            return wish != null;
        }

        public async Task<bool> CompleteWish(int id, int wishid)
        {
            var result = await memberService.CompleteWish(id, wishid);
            User user;
            if (result && Users.TryGetValue(id, out user) && user.wishes != null)
            {
                // The index is found on a copy of the array but used on the original, which is
                // safe because ToList keeps the order.
                var wishes = user.wishes.ToList();
                var index = wishes.FindIndex(x => x.id == wishid);
                if (index >= 0)
                {
                    var wish = user.wishes[index];
                    wish.completed = true;
                    await UpdateChanges(id, wish);
                }
            }
            return result;
        }

        public async Task<bool> AddFavourite(int id, string category, string text, string[] imageIDs)
        {
            var item = await memberService.AddFavourite(id, category, text, imageIDs);
            if (item != null)
            {
                // If the service returns the favourite without pictures, they are rebuilt from
                // known images whose id, as a string, is in imageIDs. For example, imageIDs
                // {"12","15"} with known images 12 and 40 yields only image 12.
                if (item.pictures.None())
                {
                    item.pictures = favouriteThingImages
                        .Where(x => imageIDs.Contains(x.Key.ToString()))
                            .Select(x => x.Value).ToArray();
                }

                await UpdateChanges(id, item);
            }
            return item != null;
        }

        public async Task<FavouriteThingImage> AddFavourite(int id, byte[] image)
        {
            try
            {
                var uploaded = await memberService.UploadFavouriteImage(id, image);
                if (uploaded != null)
                {
                    foreach (var picture in uploaded.picture)
                        logger.Debug("{0} {1}", uploaded.id, picture.uri);

                    // An image id already in the map keeps its existing entry.
                    if (!favouriteThingImages.ContainsKey(uploaded.id))
                        favouriteThingImages.Add(uploaded.id, uploaded);
                }
                return uploaded;
            }
            catch (Exception e)
            {
                // Upload failures are logged and null is returned, the same as a null reply from
                // the service.
                logger.Error("{0} {1}", e.Message, e.StackTrace);
            }
            return null;
        }

        public async Task<bool> UpdateFavourite(int id, int favid, string text, string[] imageIDs)
        {
            var item = await memberService.UpdateFavourite(id, favid, text, imageIDs);
            if (item != null)
            {
                if (item.pictures.None())
                {
                    item.pictures = favouriteThingImages
                        .Where(x => imageIDs.Contains(x.Key.ToString()))
                        .Select(x => x.Value).ToArray();
                }

                await UpdateChanges(id, item);
            }
            return item != null;
        }

        public async Task<bool> RemoveFavourite(int id, int favid)
        {
            var result = await memberService.RemoveFavourite(id, favid);
            User user;
            if (result && Users.TryGetValue(id, out user) && user.favorites != null)
            {
                var favourites = user.favorites.ToList();
                var index = favourites.FindIndex(x => x.id == favid);
                if (index >= 0)
                {
                    favourites.RemoveAt(index);
                }
                // The array is rewritten even when the favourite id is not found, and Accounts is
                // not touched because only the favourites change.
                user.favorites = favourites.ToArray();
                Users[id] = user;
                await SaveChanges();
            }
            return result;
        }
        #endregion
        #region Support
        /// <summary>
        /// Upserts a favourite by its id into the member's array. It does nothing when no members
        /// are loaded, when the item is null or when the member id is unknown, so nothing is saved
        /// in those cases.
        /// </summary>
        private async Task UpdateChanges(int id, FavouriteThing item)
        {
            if (!Users.Any() || item == null)
                return;

            User user;
            if (Users.TryGetValue(id, out user))
            {
                var favourites = user.favorites != null ? user.favorites.ToList() : new List<FavouriteThing>();
                var index = favourites.FindIndex(x => x.id == item.id);
                if (index >= 0)
                    favourites[index] = item;
                else
                    favourites.Add(item);

                user.favorites = favourites.ToArray();
                Users[id] = user;
                await SaveChanges();
            }
        }

        /// <summary>
        /// Same upsert for wishes; Users[id] is not reassigned because the User object is changed
        /// in place.
        /// </summary>
        private async Task UpdateChanges(int id, Wish wish)
        {
            if (!Users.Any() || wish == null)
                return;

            User user;
            if (Users.TryGetValue(id, out user))
            {
                var wishes = user.wishes != null ? user.wishes.ToList() : new List<Wish>();
                var index = wishes.FindIndex(x => x.id == wish.id);
                if (index >= 0)
                    wishes[index] = wish;
                else
                    wishes.Add(wish);

                user.wishes = wishes.ToArray();
                await SaveChanges();
            }
        }

        /// <summary>
        /// Merges a member returned by the service into Users. Local wishes, favourites and a
        /// non-empty status are kept when the incoming values are null, so a reply that lacks them
        /// does not wipe them, while an incoming empty status string still replaces the old one. An
        /// unknown id is added as a new member, and the Accounts model is rebuilt either way.
        /// </summary>
        private async Task UpdateChanges(User data)
        {
            // Before Load or FetchUsers has filled Users, replies are not merged at all, so a lone
            // new member is never cached on its own.
            if (!Users.Any())
                return;

            User user;
            if (Users.TryGetValue(data.id, out user))
            {
                if (user.wishes != null && data.wishes == null)
                    data.wishes = user.wishes.ToArray();

                if (user.favorites != null && data.favorites == null)
                    data.favorites = user.favorites.ToArray();

                if (!String.IsNullOrEmpty(user.status) && data.status == null)
                    data.status = user.status;

                Users[data.id] = data;
                Accounts[data.id] = data.ToUserModel(0);
            }
            else
            {
                // new user
                Users.Add(data.id, data);
                Accounts.Add(data.id, data.ToUserModel(0));
            }

            await SaveChanges();
        }

        private async Task SaveChanges()
        {
            logger.Debug("SaveChanges {0}", Users.Count);
            // Writes the whole Users dictionary under the same key that Load reads, so every local
            // change is also persisted.
            await cache.SetAsync(memberExpiry.Key, Users);
        }
        #endregion
    }
}
