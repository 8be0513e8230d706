/*
 * Turns API data objects (users, pictures, messages, topics, resources, tips, wishes, favourite
 * things, family records) into Xamarin.Forms view models, and expands recurring housing and diary
 * events into concrete dates for a month or a date range. Many conversions read shared state
 * through AppContext.Current (the user lookup and the server settings) and through Screen, and
 * they precompute the layout heights that the list cells use. For housing, ToHousing parses server
 * date strings through the local-time TryParse. The TryParseRepeatOccurences overloads then use
 * Nearest to line up with the occurrence closest to the window and step forward by the interval.
 * Picture helpers choose an image by a width threshold and build its address through
 * Api.ContentUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace MimeTro.Core
{

	public static class ModelExtensions {

        #region Housing

        /// <summary>
        /// Builds a housing model from a recurring record. Each date is set only when its string
        /// parses, so a date that fails to parse keeps the model's default value.
        /// </summary>
        public static HousingArrangement ToHousing(this HousingRecurring item)
        {
            // The numeric recurring_type is cast straight to the enum, and that same number is
            // later used as the day step between occurrences (see dayInterval below), so server
            // values must line up with the enum values.
            var model = new HousingArrangement { Adult = item.parent, Child = item.child, RecurringID = item.id, Recurring = (HousingRecurringType)item.recurring_type };
            DateTime start;
            if (TryParse(item.start_date, out start))
                model.HousingDate = start;
            DateTime end;
            if (TryParse(item.end_date, out end))
                model.HousingEndDate = end;
            DateTime recurringEnd;
            if (TryParse(item.recurring_end_date, out recurringEnd))
                model.RecurringEndDate = recurringEnd;
            return model;
        }

        /// <summary>Tries to expand recurring housing dates to date range supplied.</summary>
        /// <param name="startDate">The date to start looking at.</param>
        /// <param name="endDate">The date to stop looking at.</param>
        /// <param name="interval">The number of days between recurring housing dates.</param>
        /// <param name="firstOfMonth">Only return values on or after this date.</param>
        /// <param name="lastOfMonth">Only return values before and equal to this date.</param>
        /// <returns>True if any dates are returned, false otherwise.</returns>
        public static bool TryParseRepeatOccurences(
            DateTime startDate,
            DateTime endDate,
            int interval,
            DateTime firstOfMonth,
            DateTime lastOfMonth,
            out List<DateTime> result)
        {
            // The window is firstOfMonth..lastOfMonth. The method returns false when the window
            // starts after endDate or ends before startDate.
            result = new List<DateTime>();
            if (firstOfMonth > endDate)
                return false;
            if (startDate > lastOfMonth)
                return false;

            // total number of days in range              
            var numberDays = (endDate - startDate).Days + 1;

            // set start date to the first date that occurs before (or on) might to be shown
            while (startDate < firstOfMonth.AddDays(-numberDays)) startDate = startDate.AddDays(interval);

            // add dates upto and including the last of month
            while (startDate <= lastOfMonth)
            {
                // Each occurrence is a block of numberDays consecutive days. Example: start Mar 3,
                // end Mar 4, interval 7 gives the blocks Mar 3-4, Mar 10-11, and so on.
                for (int x = 0; x < numberDays; x++)
                    result.Add(startDate.AddDays(x));
                startDate = startDate.AddDays(interval);
            }

            // Blocks can start before the window or run past its end, so days outside
            // firstOfMonth..lastOfMonth are trimmed off here.
            result.RemoveAll(x => x < firstOfMonth || x > lastOfMonth);
            return result.Any();
        }

        // return the occurrence nearest to value, stepping from start by interval; null if it falls after end
        private static DateTime? Nearest(DateTime start, DateTime end, int interval, DateTime value)
        {
            // Gets the offset, in whole days, of value past the previous occurrence. Example:
            // start Mar 1, interval 7, value Mar 12 gives 11 % 7 = 4. When value is before start,
            // C# % gives a negative remainder: value Feb 27 gives -2.
            int days = (int)(value - start).TotalDays % interval;
            // Rounds to the nearer occurrence, with interval / 2 as the cut-off under integer
            // division. An offset of 4 with interval 7 adds +3 (Mar 12 becomes Mar 15), an offset
            // of 2 adds -2 (Mar 10 becomes Mar 8), and -2 adds +2 (Feb 27 becomes Mar 1).
            TimeSpan adjust = TimeSpan.FromDays((days > interval / 2 ? interval : 0) - days);
            // Returns null when the rounded occurrence lands after end, so callers treat the
            // series as over before the window.
            if ((value + adjust > end)) return null;
            return value + adjust;
        }

        /// <summary>
        /// Expands a diary event over start..end. The step is 7 days for weekly events, 14 for
        /// fortnightly events and 1 for any other Recurring value.
        /// </summary>
        public static bool TryParseRepeatOccurences(this DiaryEventItemModel item, DateTime start, DateTime end, out List<DateTime> result)
        {
            result = new List<DateTime>();

            var days = item.Recurring == CalendarEventRecurring.EveryWeek ? 7
                     : item.Recurring == CalendarEventRecurring.Fortnightly ? 14
                     : 1;

            // The first candidate is the occurrence nearest to start. It can fall up to half a
            // step before start, and it is still kept if it is on or after the event's start date.
            var validStart = Nearest(item.StartDate.Date, item.EndDate.Date, days, start);
            if (!validStart.HasValue)
                return false;

            var dt = validStart.Value;
            // The loop stops at the window end or at the event's EndDate, whichever comes first.
            while (dt <= end && dt <= item.EndDate)
            {
                // Nearest can round back to a date before the event begins. Example: value 9 days
                // before start with step 7 gives start - 7, so such dates are skipped, not added.
                if (dt >= item.StartDate.Date) result.Add(dt);
                dt = dt.AddDays(days);
            }

            return result.Any();
        }

        /// <summary>
        /// Tries to expand recurring housing dates to the year and month supplied.
        /// </summary>
        /// <param name="year">The year</param>
        /// <param name="month">The month</param>
        /// <param name="result">Resulting list of dates</param>
        /// <returns>True if any dates available, false otherwise</returns>
        public static bool TryParseRepeatOccurences(this HousingArrangement item, int year, int month, out List<DateTime> result)
        {
            // Expands one housing arrangement into the dates it covers in the given month. A
            // non-recurring arrangement yields nothing here.
            result = new List<DateTime>();
            if (item.Recurring == HousingRecurringType.Never)
                return false;

            var firstOfMonth = new DateTime(year, month, 1);
            var lastOfMonth = new DateTime(year, month, DateTime.DaysInMonth(year, month));

            // For the day-based kinds the enum's numeric value is the number of days between
            // occurrences. EveryMonth is handled separately below.
            int dayInterval = (int)item.Recurring;

            DateTime startDate = item.HousingDate.Date;
            // With no end date the arrangement covers a single day.
            DateTime endDate = (item.HousingEndDate ?? item.HousingDate).Date;
            // Counts days inclusively: Mar 3 to Mar 5 gives 3 days per occurrence block.
            int numberDays = (endDate - startDate).Days + 1;
            // With no recurrence end the series runs without limit, so MaxValue stands in for the
            // upper bound.
            DateTime recurrenceEndDate = item.RecurringEndDate.HasValue ? item.RecurringEndDate.Value.Date : DateTime.MaxValue;

            // A monthly arrangement yields at most one date per month, on the start date's day of
            // the month. The rest of the multi-day block is not included here.
            if (item.Recurring == HousingRecurringType.EveryMonth)
            {
                DateTime customDate;
                if (TryParseRepeatMonth(firstOfMonth, lastOfMonth, startDate, recurrenceEndDate, out customDate))
                    result.Add(customDate);
               return result.Any();
            }

            // Lines up with the occurrence nearest to the first of the month. When rounding goes
            // forward, an earlier block that runs over into the month is not reached by the loop.
            var validStart = Nearest(startDate, recurrenceEndDate, dayInterval, firstOfMonth);
            if (!validStart.HasValue)
                return false;

            for (var dt = validStart.Value; dt <= lastOfMonth && dt <= recurrenceEndDate; dt = dt.AddDays(dayInterval))
            {
                // Occurrences before the first housing date, which come from Nearest rounding
                // backward, are skipped.
                if (dt >= startDate)
                {
                    for (int x = 0; x < numberDays; x++)
                    {
                        var dx = dt.AddDays(x);
                        // The block is cut at the recurrence end, so the last block can be
                        // partial. Days past lastOfMonth are kept: interval 7, 2-day block,
                        // occurrence Mar 31 adds both Mar 31 and Apr 1.
                        if (dx >= dt.AddDays(numberDays) || dx > recurrenceEndDate) break;
                        result.Add(dx);
                    }
                }
            }

            return result.Any();
        }

        /// <summary>
        /// Puts startDate's day of the month into the target month by offset from its first day.
        /// Example: start Jan 31 and April gives Apr 1 + 30 = May 1, which fails the month check,
        /// so nothing is returned for April.
        /// </summary>
        public static bool TryParseRepeatMonth(DateTime firstOfMonth, DateTime lastOfMonth, DateTime startDate, DateTime endDate, out DateTime result)
        {
            result = DateTime.MinValue;
            var dayOffset = startDate.Day - 1;
            var dt = firstOfMonth.AddDays(dayOffset);
            // The candidate must be on or after the series start, inside the month, and not after
            // the recurrence end.
            if (dt >= startDate && dt <= lastOfMonth && dt <= endDate)
                result = dt;
            // DateTime.MinValue is the "not found" sentinel, so success is read from result rather
            // than from a flag.
            return result > DateTime.MinValue;
        }

        #endregion

        #region CalendarEventRecurring

        /// <summary>
        /// Display text for a recurrence kind. The default branch covers Never and any value not
        /// listed.
        /// </summary>
        public static string Label(this HousingRecurringType type)
        {
            switch (type)
            {
                case HousingRecurringType.EveryDay:
                    return "Every Day";
                case HousingRecurringType.EveryWeek:
                    return "Every Week";
                case HousingRecurringType.Fortnightly:
                    return "Fortnightly";
                case HousingRecurringType.EveryMonth:
                    return "Every Month";
                default:
                    return "Never";
            }
        }

        #endregion

        #region UserModel

        /// <summary>
        /// Recolours an existing model in place and returns the same instance. A null passes
        /// through unchanged. The background colour depends on the row index.
        /// </summary>
        public static UserModel ToUserModel(this UserModel user, int index)
        {
            if (user != null)
            {
                user.BackgroundColour = Colours.BackgroundColorForCell(index);
            }
            return user;
        }

        /// <summary>
        /// Any exception during conversion is logged and null is returned, so callers must expect
        /// null entries.
        /// </summary>
        public static UserModel ToUserModel(this User user, int index = 0)
		{
            try
            {
                // The status is shown wrapped in double quotes, or empty when it is missing.
                var status = !string.IsNullOrEmpty(user.status) ? string.Format("\"{0}\"", user.status) : string.Empty;
                UserType type = GetUserType(user);
                string defaultAvatar = DefaultAvatar(type);
                // Uses the last picture at least 150 wide (or else the last picture). When there
                // is no picture it falls back to the default avatar file name for the user type.
                string uri = GetImageUri(user.picture) ?? defaultAvatar;

                return new UserModel
                    {
                        UserID = user.id,
                        UserType = type,
                        FirstName = user.first_name,
                        LastName = user.last_name,
                        Status = status,
                        BorderColour = Colours.FromUserColor(user.color),
                        BackgroundColour = Colours.BackgroundColorForCell(index),
                        AvatarUri = uri
                    };
            }
            catch (Exception x)
            {
                Logger.Error("ModelExtensions", "{0} {1}", x.Message, x.StackTrace);
            }
            return null;
        }

		/// <summary>
		/// A null user or missing type counts as Parent. Only "pet" and "children", compared
		/// without regard to case, map to other types.
		/// </summary>
		public static UserType GetUserType(this User user) {
			if (user == null || user.type == null) return UserType.Parent;
			if (user.type.Equals("pet", StringComparison.OrdinalIgnoreCase)) return UserType.Pet;
			if (user.type.Equals("children", StringComparison.OrdinalIgnoreCase)) return UserType.Children;
			return UserType.Parent;
		}

		public static string DefaultAvatar(this UserType userType){
			return userType == UserType.Pet ? "default_avatar_pet.png" : "default_avatar.png";
		}

        /// <summary>
        /// Falls back to a local file image when there are no pictures. In that case uri stays
        /// empty.
        /// </summary>
        public static ImageSource GetImageSource(Picture[] picture, string defaultAvatarImageFile, out string uri)
        {
            var img = picture.GetImageSource(out uri);
            if (img == null)
            {
                img = new Xamarin.Forms.FileImageSource {File = defaultAvatarImageFile};
            }
            return img;
        }

        /// <summary>
        /// Chooses the last picture at least 150 wide, or else the last picture. The out uri is the
        /// raw picture path, while the image source points at the full content URL.
        /// </summary>
        public static ImageSource GetImageSource(this Picture[] picture, out string uri)
        {
            uri = string.Empty;
            if (picture == null || picture.Length == 0) return null;
            uri = picture.Any(x => x.width >= 150) 
                ? picture.Last(x => x.width >= 150).uri 
                : picture.Last().uri;

            var imgSource = new UriImageSource { Uri = new Uri(Api.ContentUrl(uri)) };
            Logger.Debug("ModelExtensions","GetImageSource {0}:{1}",imgSource.Id, uri);
            return imgSource;
        }

        /// <summary>
        /// Children look up the "children" key, and every other type, Pet included, uses "parent".
        /// Missing settings or keys give an empty array, and otherwise the stored array itself is
        /// returned.
        /// </summary>
        public static string[] RolesForUserType(this SettingsInfo settings, UserType userType)
        {
            if (settings == null || settings.Roles == null || settings.Roles.Count == 0) return new string[0];

            var name = userType == UserType.Children ? "children" : "parent";
            if (!settings.Roles.ContainsKey(name)) return new string[0];
            return settings.Roles[name];
        }
        #endregion

        #region Picture

        public static ImageSource ImageSource(this Picture picture)
        {
            // Dereferences picture without a check, so callers must pass a non-null picture.
            return new UriImageSource { Uri = new Uri(Api.ContentUrl(picture.uri)) };
        }

        public static string ImageUri(this Picture picture)
        {
            if (picture == null) return null;
            return Api.ContentUrl(picture.uri);
        }

        /// <summary>
        /// Null pictures give null. An empty array also ends in null, because GetPicture returns
        /// null and ImageUri accepts a null picture.
        /// </summary>
        public static string GetImageUri(this Picture[] pictures, int width = 150)
        {
            if (pictures == null) return null;
            var pic = GetPicture(pictures, width);
            return pic.ImageUri();
        }

        public static Picture GetPicture(this Picture[] pictures, int width = 150)
        {
            if (pictures == null) return null;
            // Takes the last picture at least width wide, or else the last one. Example: widths
            // 100, 200, 400 with threshold 150 pick the 400; widths 50, 100 pick the 100.
            return !pictures.Any(x => x.width >= width) ? pictures.LastOrDefault() : pictures.Last(x => x.width >= width);
        }

        #endregion

        #region Emoticons

        public static string Decoder(string value) {
			// Replaces literal escape text of the form backslash-u plus five hex digits beginning
			// 1F with the matching code point. These code points lie above the 16-bit range, so
			// ConvertFromUtf32 returns a surrogate pair. Other escapes are left as typed.
			string result = Regex.Replace(value, @"\\u(1F[0-9A-Fa-f]{3})",
				m => char.ConvertFromUtf32(Convert.ToInt32(m.Groups[1].Value, 16)));
			return result;
		}

        #endregion

        #region Message

        /// <summary>
        /// Builds a chat row and its estimated height. The row starts at 40, then gets text or
        /// image height and a final 10.
        /// </summary>
        public static MessageItemModel ToMessageItemModel(this Message model, int currentUserID)
        {
            var item = new MessageItemModel
            {
                MessageID = model.id,
                Text = model.text,
                LayoutHeightRequest = 40,
            };

            DateTime dt;
            if (DateTime.TryParse(model.added, out dt))
                item.CreatedOn = dt;

            if (model.author != null)
            {
                // When the author is not found in the app's user lookup, the whole message is
                // dropped by returning null. Messages with no author are kept.
                var user = AppContext.Current.GetUserModel(model.author.id);
                if (user != null)
                {
                    item.AvatarImage = user.AvatarImage;
                    item.AvatarImageUri = user.AvatarUri;
                    item.BorderColour = user.BorderColour;
                    item.FirstName = user.FirstName;
                    // Messages from anyone other than the current user get the reversed avatar
                    // layout.
                    item.IsAvatarReversed = (currentUserID != user.UserID);  
                }
                else {
                    return null;
                }
            }

            if (!string.IsNullOrEmpty(model.text))
            {
                // Everything after the 8-character "#base64=" marker is decoded as UTF-16LE
                // (Encoding.Unicode) and replaces the whole text, including anything before the
                // marker. Malformed base64 throws FormatException, which is not caught here.
                var start = model.text.IndexOf("#base64=", StringComparison.OrdinalIgnoreCase);
                if (start >= 0)
                {
                    var bytes = Convert.FromBase64String(model.text.Substring(start+8));
                    item.Text = System.Text.Encoding.Unicode.GetString(bytes, 0, bytes.Length);
                }

                // Estimates one line per 30 characters of the final text. Example: 75 characters
                // gives 2.5 + 1 = 3.5, so 3.5 * 20 + 40 = 110 is added, for a total of 40 + 110 +
                // 10 = 160.
                double extra = Math.Abs(item.Text.Length / 30d) + 1d;
                item.LayoutHeightRequest += (extra*20) + 40;
            }
            else if (model.image != null && model.image.Any())
            {
                // The image branch runs only when there is no text. It uses the picture at least
                // 150 wide.
                var pic = model.image.GetPicture();
                item.PictureUri = pic.ImageUri();

                // The target image width is 70% of the screen width less 30.
                var width = Screen.Width * 0.7 - 30d;
                var scale = width / pic.width;
                if (pic.height > pic.width)
                {
                    scale = (double)pic.height / pic.width;
                    scale = width * scale / pic.height;
                }

                // The picture is scaled so its width matches the target and its aspect ratio is
                // kept. Example: screen 400 gives width 250, and a 500x1000 picture becomes
                // 250x500, so the row height is 40 + 500 + 40 + 10 = 590.
                item.PictureWidthRequest = pic.width * scale;
                item.PictureHeightRequest = pic.height * scale;
                item.LayoutHeightRequest += item.PictureHeightRequest + 40;
            }

            item.LayoutHeightRequest += 10;
            return item;
        }

        #endregion

        #region ResourceCategory/ResourceItem

        public static IList<ResourceItemModel> ToResource(this ResourceCategory category)
        {
            // A null category or resource list gives null, not an empty list.
            if (category == null || category.resources == null)
                return null;
            bool showGroupName = true;

            var list = new List<ResourceItemModel>();
            foreach (var item in category.resources)
            {
                var resource = ToResource(item, category.title, showGroupName);
                list.Add(resource);
                // Only the first item in a category carries the group header.
                showGroupName = false;
            }
            return list;
        }

        public static ResourceItemModel ToResource(this ResourceItem model, string groupName, bool showGroupName)
        {
            var item = new ResourceItemModel
                           {
                               ID = model.id,
                               Title = model.title,
                               Description = model.description,
                               Phone = model.phone,
                               Link = model.link,
                               GroupName = groupName,
                               ShowGroupName = showGroupName,
                               LayoutHeightRequest = 180
                           };

            // phone has higher priority
            if (!string.IsNullOrEmpty(model.phone)) {
                // A phone number takes priority, and the link is shown only when there is no
                // phone.
                item.ShowPhone = true;
            }
            // show link if phone not available
            else if (!string.IsNullOrEmpty(model.link)) {
                item.ShowLink = true;
                // UriBuilder accepts a link without a scheme and assumes http, so a bare host name
                // still yields Host. A malformed link throws UriFormatException.
                var hostName = new UriBuilder(model.link);
                item.LinkHostName = hostName.Host;
            }

            // add group header height if required
            if (showGroupName)
                item.LayoutHeightRequest += 40;

            // An empty icon array gives a null IconUri, because GetPicture returns null.
            if (model.icon != null)
            {
                var icon = model.icon.GetPicture();
                item.IconUri = icon.ImageUri();
            }

            return item;
        }

		/// <summary>
		/// Same grouping as the resource version: null input gives null, and only the first hint
		/// shows the category header.
		/// </summary>
		public static IList<ResourceItemModel> ToResource(this TipCategory category) {
            if (category == null || category.hints == null)
                return null;

			bool showGroupName = true;

			var list = new List<ResourceItemModel>();
			foreach (var item in category.hints) {
				var resource = ToResource(item, category.title, showGroupName);
				list.Add(resource);
				showGroupName = false;
			}
			return list;
		}

		public static ResourceItemModel ToResource(this TipItem item, string groupName, bool showGroupName)
        {
            // Tip rows are 110 high with a header and 70 without one.
            return new ResourceItemModel
                   {
                       ID = item.id,
                       Title = item.title,
                       Description = item.text,
                       GroupName = groupName,
                       ShowGroupName = showGroupName ,
                       LayoutHeightRequest = showGroupName ? 110 : 70
                   };
        }
        #endregion

        #region Topic
		/// <summary>
		/// Builds a topic row. When the author is unknown, AuthorID stays 0, the colour stays white
		/// and AvatarUri is null.
		/// </summary>
		public static TopicItemModel ToTopic(this Topic item) {
			int authorID = 0;
			string avatarUri = string.Empty;
			var colour = Xamarin.Forms.Color.White;
		    var participants = new List<UserModel>();

            if (item.author != null && item.author.id > 0)
			{
                var user = AppContext.Current.GetUserModel(item.author.id);
				if (user != null) {
					authorID = user.UserID;
					avatarUri = user.AvatarUri;
					colour = user.BorderColour;
				}
			}

            if (item.allowed_participates != null && item.allowed_participates.Any())
            {
                // Participants with an id above 0 are looked up and added without null filtering.
                var list = item.allowed_participates.Where(x => x.id > 0).Select(x => AppContext.Current.GetUserModel(x.id)).ToList();
                participants.AddRange(list);
            }

			DateTime dt;
			// Text that cannot be parsed gives an empty label, and ChangedOn falls back to the
			// current time.
			var changedOn = GetFormattedTimespan(item.changed, out dt);

            return new TopicItemModel
				{
					TopicID = item.id,
					Subject = item.subject,
					Changed = changedOn,
					ChangedOn = dt,
				    AuthorID = authorID,
				    AvatarUri = !string.IsNullOrEmpty(avatarUri) ? avatarUri : null,
				    ItemColour = colour,
                    Participants = participants
				};
		}

		static string GetFormattedTimespan(string value){
			DateTime dt;
			return GetFormattedTimespan(value, out dt);
		}

		/// <summary>
		/// Parses with DateTime.TryParse directly, not the local-time TryParse extension, so no
		/// local-time conversion is applied here.
		/// </summary>
		static string GetFormattedTimespan(string value, out DateTime dtvalue){
			dtvalue = DateTime.Now;
			DateTime parsed;
			if (!DateTime.TryParse(value, out parsed))
				return string.Empty;
			dtvalue = parsed;
			return GetFormattedTimespan(dtvalue);
		}

		/// <summary>
		/// Relative label measured against the current local time. Examples: 50 hours is "2 days
		/// ago"; exactly 48 hours is "Yesterday"; 5.5 hours is "5 hours ago"; 90 minutes is "90
		/// minutes ago". Future times and gaps of 1 second or less give an empty string.
		/// </summary>
		public static string GetFormattedTimespan(this DateTime value){

			string changed = string.Empty;
			var span = DateTime.Now.Subtract(value);
			if (span.TotalDays > 2)
				changed = string.Format("{0} days ago", span.Days);
			else if (span.TotalHours > 24)
				changed = "Yesterday";
			else if (span.TotalHours > 2)
				changed = string.Format("{0} hours ago", span.Hours);
			else if (span.TotalMinutes > 2)
				changed = string.Format("{0} minutes ago", (int)span.TotalMinutes);
			else if (span.TotalSeconds > 1)
				changed = string.Format("{0} seconds ago", (int)span.TotalSeconds);

			return changed;
		}
		#endregion

		#region WishItem

		/// <summary>
		/// The fixed category order sets both the display order and the colour index.
		/// </summary>
		public static string[] WishItemCategories = new[] { "When I grow up I wish", "If I could wish for super powers", "My wishes for my friends", "My wishes for my family", "Places I wish I could visit", "My birthday wishes", "My Christmas wishes" };
		/// <summary>
		/// There are four colours, used in a cycle: category index 4 wraps back to colour 0.
		/// </summary>
		public static Xamarin.Forms.Color[] WishItemColours = new[] { Color.FromRgb(72, 207, 175), Color.FromRgb(16, 180, 229), Color.FromRgb(251, 110, 80), Color.FromRgb(246, 187, 67) };
		public static IList<WishItemModel> ToWishes(this Wish[] wishes, bool canAddWish){

            // With no wishes, every category gets one empty placeholder row.
            if (wishes == null || wishes.None()) {
				return WishItemCategories
					.Select((x, index) => CreateWishItemModel(x, canAddWish, index ))
					.ToList();
			}

            var list = new List<WishItemModel>();

            int cat = 0;
            foreach (var category in WishItemCategories)
            {
                // Wishes are grouped under the fixed categories by case-insensitive match. Wishes
                // whose category is not in the list are not shown.
                var items = wishes.Where(x => x.category.Equals(category, StringComparison.OrdinalIgnoreCase)).ToList();
                // Each wish's position and the group's last index decide whether it shows the
                // category header and the add-wish button.
                var model = items.Select((item, i) => CreateWishItemModel(item.id, item.text, item.category, i, items.Count-1, canAddWish, cat)).ToList();
				if (model.Any()) list.AddRange(model);
                else list.Add(CreateWishItemModel(category, canAddWish, cat));
                cat++;
            }
            return list;
        }

		static WishItemModel CreateWishItemModel(string category, bool canAddWish, int colourIndex){
			// A placeholder has id 0 and no text, and index 0 with last index 0, so it shows the
			// header and, if allowed, the add button.
			return CreateWishItemModel(0, null, category, 0, 0, canAddWish, colourIndex);
		}

        static WishItemModel CreateWishItemModel(int id, string text, string category, int index, int lastIndex, bool canAddWish, int colourIndex)
        {
            bool showItem = false;
            bool showCategory = (index == 0);
            bool showAddWish = canAddWish && (index == lastIndex);
            double itemHeight = 0;

            if (!string.IsNullOrEmpty(text))
            {
                showItem = true;
                // Short text gets 72 when it is the only wish, 36 in the middle of a group, and 54
                // when it is first or last of several.
                if (text.Length < 40)
                {
                    if (index == 0 && lastIndex == 0)
                        itemHeight = 36 + 36;
                    else if (index > 0 && index < lastIndex)
                        itemHeight = 36;
                    else
                        itemHeight = 36+18;
                }
                else {
                    // Long text gets 36 per started 40 characters using integer division: 85
                    // characters gives (2 + 1) * 36 = 108.
                    itemHeight = (Math.Abs(text.Length / 40) + 1) * 36;
                }
            }

            // The header adds 60. The add button adds 60 alone, or about 36 beside a wish.
            // Example: a single short wish with adding allowed gives 72 + 60 + 36 = 168, and a
            // placeholder gives 60 + 60 = 120.
            var layoutHeight = (showItem ? itemHeight : 0) + (showCategory ? 60 :0 ) + (showAddWish ? 60 * (showItem ? 0.6f :1) : 0);
            return new WishItemModel
                       {
                           ID = id,
                           Description = text,
                           ShowDescription = showItem,
                           ItemColour = WishItemColours[colourIndex%WishItemColours.Length],
                           Category = category,
                           ShowCategory = showCategory,
                           ShowAddWish = showAddWish,
                           LayoutHeightRequest = layoutHeight,
                       };
        }

        #endregion

        #region FavouriteThing
        public static ThingItemModel ToThingItem(this FavouriteThing thing, bool canEditFavourite)
        {
            // The icon file name comes from the category in lower case with spaces removed, so
            // "Best Friends" becomes "cat_bestfriends.png".
            var cat = string.Format("cat_{0}.png", thing.category.ToLower().Replace(" ", ""));
            var model = new ThingItemModel
                {
                    ID = thing.id,
                    CategoryImage = cat,
                    Category = thing.category,
                    Description = thing.text,
                    ShowEditFav = canEditFavourite,
                    LayoutHeightRequest = ThingItemModel.DefaultLayoutHeightRequest
                };

            model.Images = new Dictionary<int, string>();
            model.GalleryImages = new System.Collections.ObjectModel.ObservableCollection<string>();
            var galleryImages = new List<string>();

            if (thing.pictures != null && thing.pictures.Any())
            {
                var total = thing.pictures.Length;
                // Only the last MaxThingImages pictures are kept when there are more.
                var list = (total > ThingItemModel.MaxThingImages) ? thing.pictures.Skip(total - ThingItemModel.MaxThingImages).Take(ThingItemModel.MaxThingImages).ToList() : thing.pictures.ToList();
                foreach (var pic in list)
                {
                    // Screens that are not plus-size use a picture at least 300 wide. Plus-size
                    // screens use the first picture as listed.
                    var uri = !Screen.IsPlusSize ?  pic.picture.GetImageUri(300) : pic.picture?.FirstOrDefault().ImageUri();
                    // Device.OnPlatform takes iOS, Android and Windows Phone values in that order,
                    // so the size choice above applies only on iOS. The other platforms use the
                    // 150-width rule.
                    var imgUri = Device.OnPlatform(uri, pic.picture.GetImageUri(150), pic.picture.GetImageUri(150));
                    if (!string.IsNullOrEmpty(imgUri))
                    {
                        galleryImages.Add(imgUri);
                        // Keyed by picture id, so Dictionary.Add throws if two pictures share an
                        // id.
                        model.Images.Add(pic.id, imgUri);
                        Logger.Debug("ModelExtensions","ToThingItem {0}",imgUri);
                    }
                }

                foreach (var img in galleryImages)
                    model.GalleryImages.Add(img);

                // Images are shown square at full screen width, which adds the screen width to the
                // default row height.
                if (model.Images.Any())
                {
                    model.ImageWidthRequest = Screen.Width;
                    model.ImageHeightRequest = Screen.Width;
                    model.LayoutHeightRequest = ThingItemModel.DefaultLayoutHeightRequest + model.ImageHeightRequest;
                }
            }

            return model;
        }
        #endregion

        #region ExpandStandardDates
        public static List<DateTime> ExpandStandardDates(this HousingArrangement housing, int year, int month)
        {
            // Only standard-day arrangements expand. Anything else, null included, gives an empty
            // list.
            if (housing == null || !housing.IsStandardDay)
                return new List<DateTime>();
            return housing.Day.ExpandStandardDates(year, month);
        }

        public static List<DateTime> ExpandStandardDates(this DayOfWeek dayOfWeek, int year, int month)
        {
            var dates = new List<DateTime>();
            var first = new DateTime(year, month, 1);
            var daysInMonth = DateTime.DaysInMonth(year, month);
            var index = 0;
            var increment = 1;

            // Moves one day at a time until the first matching weekday, then 7 at a time. Example:
            // in March 2024 (starting Friday) Monday gives the 4th, 11th, 18th and 25th, and index
            // 31 ends the loop.
            while (index < daysInMonth)
            {
                var x = first.AddDays(index);
                if (x.DayOfWeek != dayOfWeek)
                {
                    index += increment;
                    continue;
                }

                dates.Add(x);
                increment = 7;
                index += increment;
            }

            return dates;
        }
        #endregion

        #region misc

        public static bool TryParse(this string value, out DateTime result) {
			DateTime dt;
			var ok = DateTime.TryParse(value, out dt);
			// ToLocalTime treats a value with no time zone as UTC, so plain server timestamps are
			// shifted to local time. It also runs when parsing fails.
			result = dt.ToLocalTime();
			return ok;
		}

		public static MobsterItemModel ToMobster(this Mobster model)
		{
		    DateTime dt;
			// When the join date cannot be parsed, the label becomes "Joined " with nothing after
			// it.
			string joined = GetFormattedTimespan(model.joined, out dt);

		    var members = new List<UserModel>();
            if (model.family != null && model.family.members != null)
            {
                // Members named "Deleted" are left out. ToUserModel returns null on failure, so
                // the list can hold null entries.
                var list = model.family.members.Where(x => x.first_name != "Deleted")
				                          .Select(x => x.ToUserModel())
				                          .ToList();
                members.AddRange(list);
            }


		    var item = new MobsterItemModel();
			item.MobsterID = model.id;
			item.Name = model.family != null ? model.family.name : null;
			item.Joined = string.Format("Joined {0}", joined);
			item.Members = members;
			item.IsActive = model.active;

			return item;
		}

		public static bool IsValidEmail(this string email){
			if (string.IsNullOrWhiteSpace(email)) return false;
			// Case-insensitive match of the whole string against one pattern. Null, empty or
			// whitespace input is rejected before the match.
			return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
		}

		public static string Text(this AppContextHints hint){
			// Fixed coach-mark text for each hint. Unknown hints give an empty string.
			switch (hint) {
                case AppContextHints.HomeFirstTimeBelowProfileIcon:                
                    return "Edit your profile";
                case AppContextHints.HomeFirstTimeAboveOurMobIcon:            
                    return "Invite other adults or add the kids";
                case AppContextHints.ProfileFirstTimeBelowEditIcon:                    
                    return "Tap here to edit";
                case AppContextHints.ProfileFirstTimeBelowTickIcon:            
                    return "Tap here to save";
                case AppContextHints.OurMobFirstTimeBelowAddIcon:           
                    return "Add more people to your mob";
                case AppContextHints.OurMobInviteAdultBelowEmail:
                    return "Invite other family members to use this app with you.";
                case AppContextHints.HomeReturnShareMessages:
                    return "Start sharing with your mob";
                case AppContextHints.HomeReturnSetupDiaryEvents:
                    return "Set up the diary with events";
                case AppContextHints.ResourcesFirstTimeBelowIcon:
                    return "Swap between Adult and Child tips";
                case AppContextHints.FridgeFirstTimeAddIcon:
                    return  "Share a note, photo or fridge magnet with the mob";
                case AppContextHints.DiaryFirstTimeAddIcon:
                    return "Tap a date, then tap here to add a special event";
                case AppContextHints.DiaryFirstTimeAboveTabs:
                    return "Tap to switch between special or housing events";
                case AppContextHints.DiaryHousingUserIcons:
                    return "First choose who’s staying where, then tap the Edit button to set up housing dates for the child";
                case AppContextHints.DiaryHousingEditIcon:
                    return "Tap to edit this child’s housing dates";
                case AppContextHints.DiaryEditHousingTickIcon:
                    return "Tap here when you’re done";
                case AppContextHints.DiaryEditHousingChildIcon:
                    return "Tap dates for when the child will stay with you.";
                case AppContextHints.KidsZoneAddFavouriteIcon:
                    return "Tell your mob about your favourite things";
                default:
				    return string.Empty;
			}
		}

        public static string Text(this AppContextBanners banner)
        {
            // Text comes from server settings by fixed key. An empty banner set gives an empty
            // string for every banner.
            if (AppContext.Current.Settings.Banners.None())
                return string.Empty;

            switch (banner) {
                case AppContextBanners.AddEventBannerID:
                    return AppContext.Current.Settings.Banners["add-events-banner"];
                case AppContextBanners.EditTopicsBannerID:
                    return AppContext.Current.Settings.Banners["edit-topics-hints"];
                case AppContextBanners.FavouritesBannerID:
                    return AppContext.Current.Settings.Banners["favorites-list-banner"];
                case AppContextBanners.FridgeBannerID:
                    return AppContext.Current.Settings.Banners["fridge-add-banner"];
                case AppContextBanners.KidsUpdateBannerID:
                    return AppContext.Current.Settings.Banners["kids-notifications-on-update"];
                case AppContextBanners.MessagesBannerID:
                    return AppContext.Current.Settings.Banners["positive-communication-banner"];
                case AppContextBanners.OnlyKidsBannerID:
                    return AppContext.Current.Settings.Banners["update-notifications"];
                case AppContextBanners.ProfanityBannerID:
                    return AppContext.Current.Settings.Banners["profanity-filter-banner"];
                case AppContextBanners.ResourcesBannerID:
                    return AppContext.Current.Settings.Banners["resources-privacy"];
                case AppContextBanners.WishlistBannerID:
                    return AppContext.Current.Settings.Banners["wish-list-banner"];
                default:
                    return string.Empty;
            }
        }

        public static HousingArrangement CloneWeekDay(this HousingArrangement data, HousingStatus status)
        {
            // Copies the identity, day and week fields and sets the weekday status. Recurrence
            // fields and the end date are not carried over.
            return new HousingArrangement {
                Adult = data.Adult,
                Child = data.Child,
                DayID = data.DayID,
                Day = data.Day,
                WeekID = data.WeekID,
                HousingDate = data.HousingDate,
                StartWeek = data.StartWeek,
                EndWeek = data.EndWeek,
                StatusWeekDay = status,
            };
        }

        public static HousingArrangement CloneStandardDay(this HousingArrangement data, HousingStatus status)
        {
            // Copies only the identity and day fields and sets the standard-day status. Dates and
            // week fields are left at their defaults.
            return new HousingArrangement {
                Adult = data.Adult,
                Child = data.Child,
                DayID = data.DayID,
                Day = data.Day,
                StatusStandardDay = status,
            };
        }

        public static bool ContainsProfanity(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;
            if (AppContext.Current.Settings == null || string.IsNullOrWhiteSpace(AppContext.Current.Settings.ProfanityPattern))
                return false;

            // The pattern is compiled on each call and matched against trimmed, lower-cased text,
            // so it must be written to match lower case.
            return new Regex(AppContext.Current.Settings.ProfanityPattern).IsMatch(value.Trim().ToLower());
        }

		/// <summary>
		/// Recomputed on each read as 125 years before today.
		/// </summary>
		public static DateTime MinDate { get { return DateTime.Today.AddYears(-125); } }

        #endregion
    }
}
