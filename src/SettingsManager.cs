/*
 * Caches app settings, resource categories and hint categories from a settings service, each under
 * its own cache key with a thirty-minute expiry. Load restores settings and resources from the
 * cache only when the in-memory copies are empty. The Fetch methods call the service once their
 * expiry has passed and write fresh results back to the cache. Hints are restored and fetched in
 * one step, and their nested category trees are flattened so each top-level category carries its
 * leaf tips. The ForUserType queries filter by a case-insensitive type name, order by the order
 * field and expand each category into resource models.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using XLabs.Caching;
using System.Linq;

namespace MimeTro.Core
{
	public class SettingsManager : ISettingsManager
	{
		readonly ISettingsService settingsService;
		readonly IAsyncSimpleCache cache;

		readonly CacheExpiry settingsExpiry;
		readonly CacheExpiry resourcesExpiry;
		readonly CacheExpiry hintsExpiry;

		public SettingsManager(ISettingsService settingsService, IAsyncSimpleCache cache)
		{
			this.settingsService = settingsService;
			this.cache = cache;

			this.settingsExpiry = new CacheExpiry("app.settings", TimeSpan.FromMinutes(30));
			this.resourcesExpiry = new CacheExpiry("app.resources", TimeSpan.FromMinutes(30));
			this.hintsExpiry = new CacheExpiry("app.hints", TimeSpan.FromMinutes(30));

			Settings = new SettingsInfo();
			Resources = new List<ResourceCategory>();
			Hints = new List<TipCategory>();
		}

		public SettingsInfo Settings { get; private set; }
		public List<ResourceCategory> Resources { get; private set; }
		public List<TipCategory> Hints { get; private set; }

		public async Task Load()
		{
			await LoadSettings();
			await LoadResources();
		}

		async Task LoadSettings()
		{
			// Settings count as empty only when About, Profanity and Banners all have no entries;
			// a cached copy then replaces the whole object.
			if (Settings.About.None() && Settings.Profanity.None() && Settings.Banners.None())
			{
				var cached = await cache.GetAsync<SettingsInfo>(settingsExpiry.Key);
				if (cached != null)
					Settings = cached;
			}
		}

		public async Task FetchSettings()
		{
			if (!settingsExpiry.IsExpired)
				return;

			var success = await settingsService.GetSettings();
			if (success)
			{
				// The stamp moves only when the call succeeds, so a failed call leaves the expiry
				// as it was.
				settingsExpiry.LastUpdated = DateTime.Now;
				Settings = settingsService.Settings;

				await cache.SetAsync(settingsExpiry.Key, Settings);
			}
		}

		async Task LoadResources()
		{
			if (Resources.None())
			{
				var cached = await cache.GetAsync<List<ResourceCategory>>(resourcesExpiry.Key);
				if (cached != null)
					Resources.AddRange(cached);
			}
		}

		public async Task FetchResources()
		{
			if (!resourcesExpiry.IsExpired)
				return;

			var items = await settingsService.GetResources();
			if (items != null)
			{
				resourcesExpiry.LastUpdated = DateTime.Now;
				// Clearing before AddRange replaces the list's contents while keeping the same
				// list instance.
				Resources.Clear();
				Resources.AddRange(items);

				await cache.SetAsync(resourcesExpiry.Key, Resources);
			}
		}

		public async Task FetchHints()
		{
			// Hints are restored from the cache first, so cached tips are available even when the
			// expiry has not yet passed.
			if (Hints.None())
			{
				var hints = await cache.GetAsync<List<TipCategory>>(hintsExpiry.Key);
				if (hints != null)
					Hints.AddRange(hints);
			}

			if (!hintsExpiry.IsExpired)
				return;

			var items = await settingsService.GetHints();
			if (items != null)
			{
				hintsExpiry.LastUpdated = DateTime.Now;
				Hints.Clear();
				Hints.AddRange(FlattenList(items));

				await cache.SetAsync(hintsExpiry.Key, Hints);
			}
		}

		List<TipCategory> FlattenList(List<TipCategory> hints)
		{
			var list = new List<TipCategory>();

			foreach (var hint in hints)
			{
				// Only categories that have children get their hints replaced; leaf categories
				// keep their own.
				if (hint.children.Any())
					hint.hints = FlattenHints(hint).ToArray();

				list.Add(hint);
			}

			return list;
		}

		List<TipItem> FlattenHints(TipCategory category)
		{
			var list = new List<TipItem>();
			// Depth-first: a category with children contributes only its descendants' leaf tips
			// and ignores its own hints. For example, A with children B (two tips) and C (one tip)
			// yields B's two tips followed by C's one.
			if (category.children.Any())
			{
				foreach (var child in category.children)
					list.AddRange(FlattenHints(child));

				return list;
			}

			if (!category.hints.None())
			{
				return category.hints.ToList();
			}

			return list;
		}

		public List<ResourceItemModel> ResourcesForUserType(UserType userType)
		{
			// For a user type of Parent, this matches for_type values such as "parent" or
			// "PARENT".
			return Resources
				.Where(x => x.for_type.Equals(userType.ToString(), StringComparison.OrdinalIgnoreCase))
				.OrderBy(x => x.order)
				.SelectMany(x => x.ToResource())
				.ToList();
		}

		public List<ResourceItemModel> HintsForUserType(UserType userType)
		{
			return Hints
				.Where(x => x.for_type.Equals(userType.ToString(), StringComparison.OrdinalIgnoreCase))
				.OrderBy(x => x.order)
				.SelectMany(x => x.ToResource())
				.ToList();
		}
	}
}
