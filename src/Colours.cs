/*
 * Holds the app's shared colour palette as static Xamarin.Forms colours and maps user colour
 * names, list row indexes and page types to colours. ParseBarBackgroundColor runs a TypeSwitch
 * over a page type, keeps the first matching colour and writes the outcome into the mutable
 * SelectedBarBackgroundColor field, so later readers of that field see the result of the last
 * call.
 */
using System;

using Xamarin.Forms;

namespace MimeTro.Core
{
    public static class Colours
    {
        public static Color Blue = Color.FromRgb(61, 187, 233);
        public static Color DarkText = Color.FromRgb(64, 64, 64);
        public static Color Red = Color.FromRgb(251, 110, 80);
        public static Color Grey = Color.FromRgb(153, 160, 168);
		public static Color GreyPencil = Color.FromRgb (196, 200, 204);
        public static Color LightGrey = Color.FromRgb(151, 151, 151);
        public static Color LightGreyLine = Color.FromRgb(217, 217, 217);
        public static Color Purple = Color.FromRgb(129, 110, 250);
        public static Color Peach = Color.FromRgb(249, 121, 97);
        public static Color Mustard = Color.FromRgb(248, 195, 84);
        public static Color Pink = Color.FromRgb(247, 119, 195);
        public static Color BlueMob = Color.FromRgb (43, 126, 225);
		public static Color VitalStatsBlue = Color.FromRgb(46, 104, 183);
		public static Color UserOrange = Color.FromRgb(251, 178, 61);
		public static Color UserGreen = Color.FromRgb(71, 206, 175);
		public static Color UserRed = Color.FromRgb(253, 119, 115);
		public static Color UserBlue = Color.FromRgb(55, 132, 219);
        public static Color LightBackgroundForGamesPattern = Color.FromRgb (237, 238, 240);
        public static Color MessageBoardConversationPurple = Color.FromRgb (81, 66, 184);
        public static Color AlternateBackgroundCell = Color.FromRgb (248, 249, 253);
        public static Color LocationMarkerBlue = Color.FromRgb (41, 154, 244);
        public static Color DiaryBackground = Color.FromRgb (247, 247, 247);
        public static Color DiaryTodayBackgroundGrey = Color.FromRgb (186, 182, 181);
        public static Color DiarySelectedBackgroundGrey = Color.FromRgb (202, 203, 206);
		public static Color DiaryListItemLightBlue = Color.FromRgb (152, 202, 242);
		public static Color DiaryToggleActiveBackground = Color.FromRgb (250, 194, 84);
		public static Color DiaryToggleInactiveText = Color.FromRgb (248, 214, 172);
		public static Color DiaryToggleInactiveBackground = Color.FromRgb (241, 167, 40);
		public static Color ResourcesGroupName = Color.FromRgb (72, 72, 72);
		public static Color ResourcesToggleActiveBackground = Color.FromRgb (2, 209, 152);
		public static Color ResourcesToggleInActiveBackground = Color.FromRgb (19, 177, 134);
		public static Color KidsResourcesToggleActiveBackground = Color.FromRgb (62, 213, 97);
		public static Color KidsResourcesToggleInActiveBackground = Color.FromRgb (47, 189, 104);
        public static Color OnboardingBlue = Color.FromRgb (81, 158, 245);
        public static Color OnboardingPeach = Color.FromRgb (253, 111, 79);
        public static Color OnboardingPurple = Color.FromRgb (184, 83, 213);
        public static Color OnboardingHintBackground = Color.FromRgb (51, 51, 51);
        public static Color BannerBackground = Color.FromRgb (68, 68, 68);
        /// <summary>
        /// These two are alpha-multiplied versions of the system black and grey, so they are
        /// translucent, while the FromRgb entries above are opaque.
        /// </summary>
        public static Color FridgePreviewItemBackground = Color.Black.MultiplyAlpha (0.7);
        public static Color FridgeAddNewItemBackground = Color.Gray.MultiplyAlpha (0.5);
        /// <summary>
        /// Starts out equal to BlueMob and is overwritten by every call to ParseBarBackgroundColor.
        /// </summary>
        public static Color SelectedBarBackgroundColor = BlueMob;    // so we don't try to serialise a null Color

		/// <summary>
		/// Only the four lowercase names match. Any other string falls through to Grey, including
		/// "Orange" in another case, or null.
		/// </summary>
		public static Color FromUserColor(string colorName)
		{
			switch (colorName) {
				case "orange": return Colours.UserOrange;
				case "green": return Colours.UserGreen;
				case "red": return Colours.UserRed;
				case "blue": return Colours.UserBlue;
				default: return Colours.Grey;
			}
		}
        /// <summary>
        /// Gives zebra striping: index 0 is white, 1 is tinted and 2 is white again. A negative odd
        /// index leaves a remainder of -1, which is not 0, so it also gets the tint.
        /// </summary>
        public static Color BackgroundColorForCell(int index) {
            return index % 2 == 0 ? Color.White : AlternateBackgroundCell;
        }
        
        /// <summary>
        /// When the type matches a case, it returns true with result set to that page's bar colour.
        /// Otherwise it returns false and result stays Transparent.
        /// </summary>
        public static bool ParseBarBackgroundColor(Type pageType, out Color result)
        {
            result = Color.Transparent;

            Color colour = Color.Transparent;
            
            // Cases are tested in order and the first one whose type is assignable from pageType
            // wins, so a type deriving from one of these pages gets that page's colour.
            TypeSwitch.Switch(pageType,
                TypeSwitch.Case<TopicPage>(() => colour = Purple),
                TypeSwitch.Case<DiaryPage> (() => colour = Mustard),
                TypeSwitch.Case<FridgePage> (() => colour = Pink),
                TypeSwitch.Case<KidsZonePage>(() => colour = Peach),

                TypeSwitch.Case<OurMobPage> (() => colour = BlueMob),
                TypeSwitch.Case<ProfilePage> (() => colour = BlueMob),
                TypeSwitch.Case<AboutPage>(() => colour = BlueMob)
            );

            // Transparent doubles as the no-match marker, so a case mapped to a transparent colour
            // would read as a miss.
            if (colour != Color.Transparent) {
                result = colour;
            }

            // This is written even on a miss, in which case the shared field becomes Transparent.
            Colours.SelectedBarBackgroundColor = result;
            return colour != Color.Transparent;
        }
	}


}
