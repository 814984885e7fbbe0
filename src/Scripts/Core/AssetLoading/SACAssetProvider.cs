/*
 * Builds one GenericAssetProvider per asset category from prefabs, downloads each category's
 * bundle in turn, and then answers typed lookups by asset name. Init must run first. It fills the
 * category-to-provider map, starts the download coroutine, and registers the audio and interface
 * lookup functions with other systems. After the download loop ends, the coroutine reports success
 * and fills the effect and projectile name caches that GetAllBattleFxPrefabs reads. Each getter
 * finds its category's provider, fetches the object by name and calls UnloadAsset for that name,
 * returning null or false when the category has no provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.AssetManagement;
using Chimera.Library.Components.Interfaces;
using UnityEngine;

/// <summary>
/// Provides methods to get the needed referenced asset safely. Attention: *NEVER* load assets with the Resources class!
/// </summary>
public class SACAssetProvider : MonoBehaviour
{
    /// <summary>
    /// Maps enum entries to resource paths; only TryGetAssetPrefab reads it.
    /// </summary>
    [SerializeField]
    private FileMapReader m_fileMapper;

    /// <summary>
    /// Holds one provider per category, filled by InitializeAllAssetProviders; a category without
    /// an entry makes its getters return null or false.
    /// </summary>
    private Dictionary<AssetProviderCategory, GenericAssetProvider> m_assetProviders;
    /// <summary>
    /// The bundle descriptions passed to Init; their count is the total that m_assetBundleLoadCount
    /// is compared with.
    /// </summary>
    private List<AssetBundleMetaData> m_assetBundles;
    /// <summary>
    /// Incremented once per completed download callback.
    /// </summary>
    private int m_assetBundleLoadCount;

    private ILogger m_logger;
    private SACAssetLoader m_assetLoader;

    /// <summary>
    /// Effect prefab names grouped under keys such as Generic, Debuff and Archer; built after
    /// loading and extended lazily by GetAllBattleFxPrefabs for other unit names.
    /// </summary>
    private Dictionary<string, List<string>> m_effectsNameCache = new Dictionary<string, List<string>>();
    /// <summary>
    /// Projectile prefab names grouped the same way, keyed by unit name.
    /// </summary>
    private Dictionary<string, List<string>> m_projectileNameCache = new Dictionary<string, List<string>>();

    /// <summary>
    /// Read from Root.Instance on each access, so it is null whenever no Root exists; both uses
    /// below check for that.
    /// </summary>
    private Root m_root { get { return Root.Instance; } }

    #region initialization

    /// <summary>
    /// Registers with the Root registry so components such as VisualEffectPlayer can look this
    /// provider up; skipped when no Root exists.
    /// </summary>
    private void Awake()
    {
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    /// <summary>
    /// Must run before any getter, since m_assetProviders stays null until then. StartCoroutine
    /// runs LoadAssetBundles up to its first yield before returning, so the special-case
    /// registration below does not wait for the downloads to finish.
    /// </summary>
    public void Init(ILogger logger, SACAssetLoader assetLoader, List<AssetBundleMetaData> assetBundles, Action<bool> onAssetsInitialized, Action<string, bool, float> onDownloadUpdate)
    {
        m_logger = logger;
        m_assetLoader = assetLoader;
        m_assetBundles = assetBundles;

        // Providers must exist before the coroutine starts, because it skips any bundle whose
        // category has no provider.
        InitializeAllAssetProviders();
        StartCoroutine(LoadAssetBundles(onAssetsInitialized, onDownloadUpdate));
        
        InitializeProviderSpecialCases();
    }

    private void InitializeAllAssetProviders()
    {
        m_assetProviders = new Dictionary<AssetProviderCategory, GenericAssetProvider>();

        foreach (AssetBundleMetaData bundle in m_assetBundles)
        {
            // The prefab name comes from the enum value, e.g. category Audio gives
            // AssetProviderAudio under AssetProviders in Resources.
            string assetProviderPrefabName = "AssetProvider" + bundle.AssetProviderCategory;

            GenericAssetProvider newAssetProvider = InitializeAssetProvider(assetProviderPrefabName);
            if (newAssetProvider != null)
            {
                // Two bundles with the same category abort initialization with an exception, so
                // later bundles get no provider.
                if (m_assetProviders.ContainsKey(bundle.AssetProviderCategory))
                {
                    throw new Exception("AssetProviderCategory " + bundle.AssetProviderCategory + " was already initialized! ");
                }

                m_assetProviders.Add(bundle.AssetProviderCategory, newAssetProvider);
            }
            else
            {
                // A missing prefab or component is only logged; LoadAssetBundles then skips that
                // bundle and it counts as not loaded.
                m_logger.Error(this.GetType(), "Asset provider for " + assetProviderPrefabName + " was not initialized!");
            }
        }
    }

    /// <summary>
    /// Downloads bundles one after another, waiting a frame per yield until the download callback
    /// sets the flag before starting the next. Success is reported only if the completed callbacks
    /// equal the bundle count. For example, three bundles with one missing provider give 2 == 3 and
    /// report false.
    /// </summary>
    private IEnumerator LoadAssetBundles(Action<bool> onAssetsInitialized, Action<string, bool, float> onDownloadUpdate)
    {
        Debug.Log("Start LoadAssetBundles");

        foreach(AssetBundleMetaData assetBundle in m_assetBundles)
        {
            GenericAssetProvider provider;
            if (!m_assetProviders.TryGetValue(assetBundle.AssetProviderCategory, out provider))
            {
                continue;
            }
            string defaultAssetBundleFilename = assetBundle.DefaultFilename;

            Debug.Log("Start LoadAssetBundle: " + defaultAssetBundleFilename);

            bool assetBundleLoaded = false;
            m_assetLoader.PrepareAndStartAssetBundleDownload(this, defaultAssetBundleFilename, (AssetBundle downloadedAssetBundle) =>
            {
                m_logger.Log(this.GetType(), "Downloaded " + defaultAssetBundleFilename);
                // The provider and filename captured here belong to this iteration, since both are
                // declared inside the loop.
                provider.SetAssetBundle(downloadedAssetBundle);
                m_assetBundleLoadCount++;
                assetBundleLoaded = true;
            }, onDownloadUpdate);

            // Polls once per frame; the flag is local to this iteration and only the callback sets
            // it.
            while (!assetBundleLoaded)
            {
                yield return null;
            }
            Debug.Log("Finished LoadAssetBundle: " + defaultAssetBundleFilename);
        }

        if (onAssetsInitialized != null)
        {
            onAssetsInitialized(m_assetBundleLoadCount == m_assetBundles.Count);
        }
        // Runs after the success callback, so code reacting to that callback still sees empty name
        // caches.
        InitializeEffectsNameCache();
    }

    /// <summary>
    /// Initializes the asset pools.
    /// </summary>
    private GenericAssetProvider InitializeAssetProvider(string assetProviderName)
    {
        // Returns null when the prefab is absent or lacks a GenericAssetProvider component; in the
        // second case the object is still instantiated.
        GenericAssetProvider assetProvider = null;
        GameObject assetProviderPrefab = Resources.Load<GameObject>("AssetProviders/" + assetProviderName);
        if (assetProviderPrefab != null)
        {
            GameObject providerObject = Instantiate(assetProviderPrefab);
            // Keeps the prefab's name instead of the (Clone) suffix that Instantiate adds.
            providerObject.name = assetProviderPrefab.name;
            assetProvider = providerObject.GetComponent<GenericAssetProvider>();
            if (assetProvider != null)
            {
                assetProvider.Initialize(true, true);
                // Parents the provider under this object, so destroying this object also destroys
                // the provider.
                assetProvider.transform.SetParent(transform);
            }
        }
        return assetProvider;
    }

    /// <summary>
    /// Hands GetAudio and GetInterfaceObject to the audio manager and the text style accessor, but
    /// only for categories that got a provider; without a Root, neither is registered.
    /// </summary>
    private void InitializeProviderSpecialCases()
    {
        if (m_root == null)
        {
            return;
        }

        GenericAssetProvider assetProvider;
        if (m_assetProviders.TryGetValue(AssetProviderCategory.Audio, out assetProvider))
        {
            m_root.AudioManager.SetAssetLoadingFunction(GetAudio);
        }
        if (m_assetProviders.TryGetValue(AssetProviderCategory.Interface, out assetProvider))
        {
            TextStyleReferencesAccessor.SetAssetLoadingFunction(GetInterfaceObject);
        }
    }

    /// <summary>
    /// Groups names by case-sensitive substring match on the provider's asset keys, so
    /// fx_archer_hit lands in Archer. Without an Effects provider it returns before building the
    /// projectile cache too. Add requires new keys, so this must run only once.
    /// </summary>
    private void InitializeEffectsNameCache()
    {
        GenericAssetProvider effectsAssetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Effects, out effectsAssetProvider))
        {
            return;
        }

        m_effectsNameCache.Add("Generic", new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_generic"); }));
        m_effectsNameCache.Add("Debuff", new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_debuff"); }));

        m_effectsNameCache.Add("Archer", new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_archer"); }));
        m_effectsNameCache.Add("Warrior", new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_warrior"); }));
        m_effectsNameCache.Add("Seraphim", new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_seraphim"); }));

        GenericAssetProvider projectileAssetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Projectiles, out projectileAssetProvider))
        {
            return;
        }

        m_projectileNameCache.Add("Archer", new List<string>(projectileAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("pj_archer"); }));
        m_projectileNameCache.Add("Warrior", new List<string>(projectileAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("pj_warrior"); }));
        m_projectileNameCache.Add("Seraphim", new List<string>(projectileAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("pj_seraphim"); }));
    }

    #endregion

    #region getter for categories

    /// <summary>
    /// Returns the audio audioclip or null, if no clip was found.
    /// </summary>
    public UnityEngine.Object GetAudio(string audioName)
    {
        UnityEngine.Object audioFile = null;
        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Audio, out assetProvider))
        {
            return audioFile;
        }

        // Every getter follows this pattern: fetch by name, call UnloadAsset for that name, then
        // return the reference obtained before the unload.
        audioFile = assetProvider.GetObject(audioName);
        assetProvider.UnloadAsset(audioName);

        return audioFile;
    }

    /// <summary>
    /// Tries to get an effect prefab and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetEffect(string effectName, out GameObject effectPrefab)
    {
        // Cleared first so that the out value is null on every false return.
        effectPrefab = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Effects, out assetProvider))
        {
            return false;
        }

        // The as cast gives null for an asset that is not a GameObject, which makes the method
        // return false.
        effectPrefab = assetProvider.GetObject(effectName) as GameObject;
        assetProvider.UnloadAsset(effectName);

        return effectPrefab != null;
    }

    /// <summary>
    /// Tries to get a projectile prefab and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetProjectile(string projectileName, out GameObject projectilePrefab)
    {
        projectilePrefab = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Projectiles, out assetProvider))
        {
            return false;
        }

        projectilePrefab = assetProvider.GetObject(projectileName) as GameObject;
        assetProvider.UnloadAsset(projectileName);

        return projectilePrefab != null;
    }

    /// <summary>
    /// Gathers Generic and Debuff effects, plus every effect and projectile whose name contains fx_
    /// or pj_ followed by a unit name in lower case, then loads them all. It expects the name
    /// caches to exist, since the Generic and Debuff indexers throw when those keys are absent.
    /// Returns null when either the Effects or the Projectiles provider is missing.
    /// </summary>
    public List<GameObject> GetAllBattleFxPrefabs(List<string> unitNames)
    {
        GenericAssetProvider effectsAssetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Effects, out effectsAssetProvider))
        {
            return null;
        }
        GenericAssetProvider projectileAssetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Projectiles, out projectileAssetProvider))
        {
            return null;
        }

        List<string> allEffectNames = new List<string>();
        List<string> allProjectileNames = new List<string>();

        allEffectNames.AddRange(m_effectsNameCache["Generic"]);
        allEffectNames.AddRange(m_effectsNameCache["Debuff"]);

        foreach(string unitName in unitNames)
        {
            List<string> unitEffectNames;
            // A cache miss builds and stores the list, e.g. unit name Knight matches keys
            // containing fx_knight, and later calls reuse it. Lookup uses the exact unit name, so
            // Knight and knight get separate entries with equal content.
            if (!m_effectsNameCache.TryGetValue(unitName, out unitEffectNames))
            {
                unitEffectNames = new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("fx_" + unitName.ToLower()); });
                m_effectsNameCache.Add(unitName, unitEffectNames);
            }
            // A repeated unit name adds its names again, so the result can hold the same prefab
            // more than once.
            allEffectNames.AddRange(unitEffectNames);

            List<string> unitProjectileNames;
            if (!m_projectileNameCache.TryGetValue(unitName, out unitProjectileNames))
            {
                unitProjectileNames = new List<string>(projectileAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("pj_" + unitName.ToLower()); });
                m_projectileNameCache.Add(unitName, unitProjectileNames);
            }
            allProjectileNames.AddRange(unitProjectileNames);
        }

        // Only prefabs that loaded and cast to GameObject are added; the rest are dropped without
        // notice.
        List<GameObject> prefabsToBeUnloaded = new List<GameObject>();
        foreach (string prefabName in allEffectNames)
        {
            GameObject vfxPrefab = null;
            if (TryGetEffect(prefabName, out vfxPrefab))
            {
                prefabsToBeUnloaded.Add(vfxPrefab);
            }
        }

        foreach (string prefabName in allProjectileNames)
        {
            GameObject projectilePrefab = null;
            if (TryGetProjectile(prefabName, out projectilePrefab))
            {
                prefabsToBeUnloaded.Add(projectilePrefab);
            }
        }
        return prefabsToBeUnloaded;
    }

    /// <summary>
    /// Tries to get an asset prefab with the projects file mapper
    /// </summary>
    public bool TryGetAssetPrefab(object enumEntry, out GameObject assetPrefab)
    {
        // Resolves the path through the file mapper and loads it from Resources, not from a
        // category provider.
        assetPrefab = Resources.Load<GameObject>(m_fileMapper.GetPath(enumEntry));

        return assetPrefab != null;
    }

    /// <summary>
    /// Tries to get an character prefab and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryCharacterPrefab(string characterPrefabName, out GameObject characterPrefab)
    {
        characterPrefab = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Characters, out assetProvider))
        {
            return false;
        }

        characterPrefab = assetProvider.GetObject(characterPrefabName) as GameObject;
        assetProvider.UnloadAsset(characterPrefabName);

        return characterPrefab != null;
    }

    public bool TryGetUnityTextObject(string textObjectName, out UnityTextObject textObject)
    {
        textObject = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Infrastructure, out assetProvider))
        {
            return false;
        }

        // Text objects use the provider's own getter instead of GetObject with a cast.
        textObject = assetProvider.GetUnityTextObject(textObjectName);
        assetProvider.UnloadAsset(textObjectName);

        return textObject != null;
    }

    /// <summary>
    /// Also serves as the loading function given to TextStyleReferencesAccessor; returns null when
    /// no Interface provider exists.
    /// </summary>
    public UnityEngine.Object GetInterfaceObject(string objectName)
    {
        UnityEngine.Object ret = null;

        GenericAssetProvider assetProvider;
        if (m_assetProviders.TryGetValue(AssetProviderCategory.Interface, out assetProvider))
        {
            ret = assetProvider.GetObject(objectName);
            assetProvider.UnloadAsset(objectName);
        }

        return ret;
    }

    public void UnloadUnityTextObject(string textObjectName)
    {
        // Indexes the map directly, so a missing Infrastructure provider throws
        // KeyNotFoundException instead of returning quietly.
        m_assetProviders[AssetProviderCategory.Infrastructure].UnloadAsset(textObjectName);
    }

    /// <summary>
    /// Tries to get an interface sprite and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetInterfaceSprite(string spriteName, out Sprite sprite)
    {
        sprite = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Interface, out assetProvider))
        {
            // Here, and in TryGetInterfaceTexture, both a missing provider and a null result are
            // logged as errors.
            DebugLog.Error(this.GetType(), "Couldn't find sprite in AssetProviderInterface!");
            return false;
        }

        sprite = assetProvider.GetObject(spriteName) as Sprite;
        
        if (sprite == null)
        {
            DebugLog.Error(this.GetType(), "Got null sprite from asset provider for sprite name: " + spriteName);
        }

        // UnloadAsset still runs when the lookup gave null.
        assetProvider.UnloadAsset(spriteName);
        return sprite != null;
    }

    /// <summary>
    /// Tries to get an interface texture and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetInterfaceTexture(string textureName, out Texture texture)
    {
        texture = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.Interface, out assetProvider))
        {
            DebugLog.Error(this.GetType(), "Couldn't find texture in AssetProviderInterface!");
            return false;
        }

        texture = assetProvider.GetObject(textureName) as Texture;
        
        if (texture == null)
        {
            DebugLog.Error(this.GetType(), "Got null texture from asset provider for texture name: " + textureName);
        }

        assetProvider.UnloadAsset(textureName);
        return texture != null;
    }

    /// <summary>
    /// Tries to get a terrain prefab and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetTerrainPrefab(string terrainPrefabName, out GameObject terrainPrefab)
    {
        terrainPrefab = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.TerrainPrefabs, out assetProvider))
        {
            return false;
        }

        terrainPrefab = assetProvider.GetObject(terrainPrefabName) as GameObject;
        assetProvider.UnloadAsset(terrainPrefabName);

        return terrainPrefab != null;
    }

    public List<string> GetAllTerrainTilePrefabNames()
    {
        GenericAssetProvider effectsAssetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.TerrainPrefabs, out effectsAssetProvider))
        {
            return null;
        }

        // Keeps TerrainPrefabs keys containing _tile_, e.g. forest_tile_01; the result is not
        // cached, so each call scans all keys.
        List<string> allTilePrefabNames = new List<string>(effectsAssetProvider.m_UsedAssets.Keys).FindAll((string prefabName) => { return prefabName.Contains("_tile_"); });
        return allTilePrefabNames;
    }

    /// <summary>
    /// Tries to get the world map tile and returns true if successfull, false otherwise.
    /// </summary>
    public bool TryGetWorldMapTile(string tileName, out Texture worldMapTile)
    {
        worldMapTile = null;

        GenericAssetProvider assetProvider;
        if (!m_assetProviders.TryGetValue(AssetProviderCategory.WorldMap, out assetProvider))
        {
            return false;
        }

        // Tiles are read as Texture, so an asset of another type casts to null and the method
        // returns false.
        worldMapTile = assetProvider.GetObject(tileName) as Texture;
        assetProvider.UnloadAsset(tileName);

        return worldMapTile != null;
    }

    

    #endregion
}

#region PrefabAssignmentInfo class definition

/// <summary>
/// Holds a name and GUID pair; the copy constructor copies both fields, and a null source leaves
/// both null.
/// </summary>
[Serializable]
public class PrefabAssignmentInfo
{
    public string m_Name;
    public string m_Guid;

    public PrefabAssignmentInfo(PrefabAssignmentInfo toCopyFrom)
    {
        if (toCopyFrom == null)
        {
            return;
        }

        m_Name = toCopyFrom.m_Name;
        m_Guid = toCopyFrom.m_Guid;
    }
}

#endregion
