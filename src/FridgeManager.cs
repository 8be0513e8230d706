/*
 * Keeps fridge items and magnets in memory, refreshes each list from the fridge service, and
 * mirrors it to an async cache under its own key. The Fetch methods always call the service. They
 * stamp their expiry but nothing in this class reads IsExpired. The Load*CacheData methods fill a
 * list from the cache only when it is empty and swallow errors. Adding a picture, note or magnet
 * goes straight to the service and leaves the local lists unchanged, so new items appear only
 * after a Fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using XLabs.Caching;

namespace MimeTro.Core {
  public class FridgeManager : IFridgeManager {
    readonly ILogger logger;
    readonly IFridgeService fridgeService;    
    readonly IAsyncSimpleCache cache;

    readonly CacheExpiry fridgeExpiry;
    readonly CacheExpiry magnetExpiry;
    
    public FridgeManager (
      IFridgeService fridgeService,      
      IAsyncSimpleCache cache)
    {
    	this.fridgeService = fridgeService;      
    	this.cache = cache;
    	logger = Logger.Create(GetType().Name);

    	// The fridge window is two minutes, and the magnet window is 60 minutes.
    	fridgeExpiry = new CacheExpiry ("app.fridge", TimeSpan.FromMinutes (2));
    	magnetExpiry = new CacheExpiry ("app.fridge.magnets", TimeSpan.FromMinutes (60));

    	Fridge = new List<FridgeItem>();
    	Magnets = new List<MagnetItem>();
    }

    public List<FridgeItem> Fridge { get; private set; }
    public List<MagnetItem> Magnets { get; private set; }

    /// <summary>
    /// The cached copies are kept, so a later Load restores them.
    /// </summary>
    public void Clear ()
    {
    	logger.Debug("Clear");
    	Fridge.Clear ();
    	Magnets.Clear ();

    	fridgeExpiry.LastUpdated = null;
    	magnetExpiry.LastUpdated = null;
    }

    public async Task FetchFridgeItems ()
    {
    	logger.Debug ("FetchFridgeItems...");
    	var results = await fridgeService.All ();
    	// A null result leaves the list and its timestamp unchanged.
    	if (results != null) {
    		fridgeExpiry.LastUpdated = DateTime.Now;
    		logger.Debug ("FetchFridgeItems count={0}", results.Count);
    		Fridge.Clear ();
    		Fridge.AddRange (results);

    		await SaveFridgeChanges ();
    	}
    }

    public async Task FetchMagnets ()
    {
    	logger.Debug ("FetchMagnets...");
    	var results = await fridgeService.Magnets();
    	if (results != null) {
    		magnetExpiry.LastUpdated = DateTime.Now;
    		logger.Debug("FetchMagnets count={0}", results.Count);
    		Magnets.Clear ();
    		Magnets.AddRange (results);

    		await SaveMagnetChanges ();
    	}
    }


    public async Task<bool> AddPicture (byte[] image, string text)
    {
    	// The service's success flag is passed through as is.
    	return await fridgeService.AddPicture (image, text);
    }

    public async Task<bool> AddNote (string text)
    {
    	return await fridgeService.AddNote (text);
    }

    public async Task<bool> AddMagnet (int magnetid)
    {
    	return await fridgeService.AddMagnet (magnetid);
    }

    #region Cache Methods

    public async Task LoadFridgeCacheData ()
    {
    	// Existing in-memory items are never replaced by cached ones.
    	if (Fridge.Any ())
    		return;
    	
    	try {
    		var data = await cache.GetAsync<List<FridgeItem>> (fridgeExpiry.Key);
    		if (data == null)
    		  return;
    		
    		Fridge.AddRange (data);
    		
    	} catch (Exception ex) {
    		logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
    	}
    }

    public async Task LoadMagnetCacheData ()
    {
    	if (Magnets.Any ())
    		return;

    	try {
    		var data = await cache.GetAsync<List<MagnetItem>> (magnetExpiry.Key);
    		if (data == null)
    		  return;
    		
    		Magnets.AddRange (data);
    		
    	} catch (Exception ex) {
    		logger.Error ("{0} {1}", ex.Message, ex.StackTrace);
    	}
    }

    private async Task SaveFridgeChanges ()
    {
    	logger.Debug ("SaveFridgeChanges {0}", Fridge.Count);
    	// The whole list is written under the fridge key. The timestamp is not stored.
    	await cache.SetAsync (fridgeExpiry.Key, Fridge);
    }


    private async Task SaveMagnetChanges ()
    {
    	logger.Debug ("SaveMagnetChanges {0}", Magnets.Count);
    	await cache.SetAsync (magnetExpiry.Key, Magnets);
    }
    #endregion


	}
}
