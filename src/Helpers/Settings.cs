/*
 * Stores one string setting through the cross-platform settings plugin under a single fixed key,
 * returning an empty string when nothing has been saved.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace MimeTro.Core.Helpers
{
	public static class Settings
	{
		private const string SettingsKey = "settings_key";
		private static readonly string SettingsDefault = string.Empty;

		private static ISettings AppSettings
		{
			get
			{
				return CrossSettings.Current;
			}
		}

		#region Setting Constants

		public static string GeneralSettings
		{
			get
			{
				return AppSettings.GetValueOrDefault (SettingsKey, SettingsDefault);
			}
			set 
			{
				AppSettings.AddOrUpdateValue (SettingsKey, value);
			}
		}

		#endregion
	}
}
