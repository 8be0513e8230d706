/*
 * Keeps per-device user values in the Plugin.Settings store returned by CrossSettings.Current.
 * Plain values sit under fixed keys. Hints, banners and location are stored per user by appending
 * or formatting the user id into the key, so several users on one device keep separate values. The
 * flag enums are saved as ints and cast back when read. Clear removes only the signed-in identity
 * and mobster count.
 */
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace MimeTro.Core
{
    public static class AppSettings
    {
        const string UserKey = "user.id";
        const string UserTokenKey = "user.token";
        const string UserDeviceKey = "user.device.id";
		const string UserMobsterKey = "user.mobster.count";
		const string LastUserKey = "last.user";

        /// <summary>
        /// The user id is appended directly, so user 42 reads and writes "user.hints_42".
        /// </summary>
        const string HintsKeyPrefix = "user.hints_";
        const string BannersKeyPrefix = "user.banners_";
        /// <summary>
        /// The user id fills {0}, so user 42's address lives under "user.location_42.address".
        /// </summary>
        const string LocationAddressKeyFormat = "user.location_{0}.address";
        const string LocationLatitudeKeyFormat = "user.location_{0}.latitude";
        const string LocationLongitudeKeyFormat = "user.location_{0}.longitude";

        /// <summary>
        /// The store is fetched again on every access rather than held in a field.
        /// </summary>
        static ISettings Settings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static int UserID
        {
            // Returns 0 when nothing is stored, which the rest of these members treat as the
            // current user id.
            get { return Settings.GetValueOrDefault<int>(UserKey, 0); }
            set
            {
                Settings.AddOrUpdateValue(UserKey, value);
            }
        }

        public static string UserToken
        {
            get { return Settings.GetValueOrDefault<string>(UserTokenKey, null); }
            set
            {
                Settings.AddOrUpdateValue(UserTokenKey, value);
            }
        }

        public static string UserDeviceToken
        {
            get { return Settings.GetValueOrDefault<string>(UserDeviceKey, null); }
            set
            {
                Settings.AddOrUpdateValue(UserDeviceKey, value);
            }
        }

		public static int UserMobsterCount
        {
			get { return Settings.GetValueOrDefault<int>(UserMobsterKey, 0); }
            set
            {
				Settings.AddOrUpdateValue(UserMobsterKey, value);
            }
        }

		public static string LastUser
		{
			get { return Settings.GetValueOrDefault<string>(LastUserKey, null); }
			set { Settings.AddOrUpdateValue(LastUserKey, value); }
		}

		public static AppContextHints HintsForUser(int id)
		{
			// The stored int is cast back to the flags enum. A user with no entry gets the enum's
			// 0 value.
			return (AppContextHints)Settings.GetValueOrDefault<int>(HintsKeyPrefix + id, 0);
		}

		public static void SetHintsForUser(int id, AppContextHints value)
		{
			Settings.AddOrUpdateValue(HintsKeyPrefix + id, (int)value);
		}

        public static AppContextBanners BannersForUser(int id)
        {
			return (AppContextBanners)Settings.GetValueOrDefault<int>(BannersKeyPrefix + id, 0);
        }

        public static void SetBannersForUser(int id, AppContextBanners value)
        {
			Settings.AddOrUpdateValue(BannersKeyPrefix + id, (int)value);
        }

		/// <summary>
		/// The device token, last user, and the per-user hints, banners and location entries are
		/// left in place.
		/// </summary>
		public static void Clear()
		{
			Settings.Remove(UserKey);
			Settings.Remove(UserTokenKey);
			Settings.Remove(UserMobsterKey);
		}

		/// <summary>
		/// These are two separate writes, id first and then token.
		/// </summary>
		public static void SaveUserTokenValues(int userid, string token)
		{
			UserID = userid;
			UserToken = token;
		}

        /// <summary>
        /// Keyed by the current UserID, so UserID must be set before reading or writing. The getter
        /// never returns null: missing entries give a null address and 0 for latitude and
        /// longitude, under the fixed name "Current Location".
        /// </summary>
        public static GeoPosition Location
        {
            get
            {
                var userId = UserID;
                var address = Settings.GetValueOrDefault<string>(string.Format(LocationAddressKeyFormat, userId), null);
                var latitude = Settings.GetValueOrDefault<double>(string.Format(LocationLatitudeKeyFormat, userId), 0);
                var longitude = Settings.GetValueOrDefault<double>(string.Format(LocationLongitudeKeyFormat, userId), 0);

                return new GeoPosition("Current Location", address, latitude, longitude);
            }

            set
            {
                var userId = UserID;
                Settings.AddOrUpdateValue(string.Format(LocationAddressKeyFormat, userId), value != null ? value.Address : null);
                // A null position or a missing coordinate is stored as 0, so the getter cannot
                // tell a missing value from a real 0.
                Settings.AddOrUpdateValue(string.Format(LocationLatitudeKeyFormat, userId), value != null && value.Latitude.HasValue ? value.Latitude.Value : 0);
                Settings.AddOrUpdateValue(string.Format(LocationLongitudeKeyFormat, userId), value != null && value.Longitude.HasValue ? value.Longitude.Value : 0);
            }
        }
    }
}
