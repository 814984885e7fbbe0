/*
 * Keeps a case-insensitive table of named assets and loads each one on demand from Resources, an
 * AssetBundle, a web download or a direct editor link. Initialize turns the serialized
 * m_AssetInfos list into AssetLoadingInfo entries in m_UsedAssets, keyed by lower-cased id.
 * GetObject and GetObjectAsynch read those entries, load what is missing and record the load state
 * and request time. FromWWW entries get their content only through the SetWWWDownloadPaths
 * coroutine. Providers added with MergeAssetProviders serve as a fallback for ids that this
 * provider lacks, in GetObject and GetAllObjects only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.Library.Components.Interfaces;
using UnityEngine;

namespace Chimera.AssetManagement
{
    using Object = UnityEngine.Object;

    public class GenericAssetProvider : MonoBehaviour
    {
        public bool m_NeedsAssetBundle;

        /// <summary>
        /// Source for FromBundle entries, set through SetAssetBundle; while it is null, bundle
        /// loads leave the asset unset.
        /// </summary>
        private AssetBundle m_bundle;
        public int m_EditorBundleVersion;
        /// <summary>
        /// Editor-side asset descriptions that Initialize reads; with its default clear argument,
        /// Initialize empties this list afterwards.
        /// </summary>
        public List<EditorAssetInfo> m_AssetInfos = new List<EditorAssetInfo>();
        public String m_Variant;
        public int m_Priority;

        [HideInInspector]
        public bool m_generateResources = true;

        public Action<string> ReportError = Debug.Log;
        /// <summary>
        /// Keyed by lower-cased NameId. Entries are reference objects, so the load handlers and
        /// GetObject update them in place without writing them back.
        /// </summary>
        public readonly Dictionary<String, AssetLoadingInfo> m_UsedAssets = new Dictionary<string, AssetLoadingInfo>();
        public bool m_Initialized;
        private bool m_initializing;
        [SerializeField]
        public String m_AssetProviderToMergeWith = String.Empty;
        private bool m_loadingBundle;
        private List<GenericAssetProvider> m_mergedAssetProviders = new List<GenericAssetProvider>();
        public int m_MinTimeForAssetUnload = 60;
        /// <summary>
        /// NameIds of FromWWW entries in their original case, filled by Initialize for callers that
        /// need to start the downloads.
        /// </summary>
        private List<string> m_WWWAssets = new List<string>();

        private ILogger m_logger
        {
            get { return DIContainer.Logger; }
        }

        public float m_LoadingProgress = 1;

        public List<string> GetWWWAssets
        {
            get { return m_WWWAssets; }
        }

        /// <summary>
        /// Finds the FromWWW entry whose key equals the lower-cased key, points it at the external
        /// file and downloads it. The downloaded bytes and text are wrapped in a new
        /// UnityTextObject named after key. That object becomes the entry's asset, and the entry is
        /// marked loaded.
        /// </summary>
        public IEnumerator SetWWWDownloadPaths(string key, ExternalAssetSetup externalAssetSetup)
        {
            foreach (KeyValuePair<String, AssetLoadingInfo> loadingInfo in m_UsedAssets)
            {
                // Entry keys are stored lower case, so key is lowered here. "Config" therefore
                // matches the entry "config".
                if (loadingInfo.Value.AssetLoadingType != LoadingType.FromWWW || loadingInfo.Key != key.ToLower())
                    continue;

                loadingInfo.Value.LoadPath = externalAssetSetup.GetFilePathWithPixedFileTripleSlashes();
                loadingInfo.Value.AssetDatabasePath = new System.IO.FileInfo(externalAssetSetup.AssetDownloadPath).Name;
                // An empty path gives nothing to download, so the entry keeps its new paths but
                // stays unloaded.
                if (String.IsNullOrEmpty(loadingInfo.Value.LoadPath))
                    continue;

                // The using block disposes the WWW after its data has been copied into the text
                // object.
                using (WWW download = new WWW(loadingInfo.Value.LoadPath))
                {
                    yield return download;

                    // If the download has not finished after the yield, the entry is left unloaded
                    // and the loop moves on.
                    if (!download.isDone)
                        continue;

                    UnityTextObject textObject = ScriptableObject.CreateInstance<UnityTextObject>();
                    textObject.Data = download.bytes;
                    textObject.Text = download.text;
                    textObject.name = key;

                    loadingInfo.Value.Asset = textObject;

                    loadingInfo.Value.loaded = true;
                }
            }
        }

        /// <summary>
        /// Returns this so calls can be chained. GetObject searches merged providers in the order
        /// they were added.
        /// </summary>
        public GenericAssetProvider MergeAssetProviders(GenericAssetProvider otherAssetProvider)
        {
            m_mergedAssetProviders.Add(otherAssetProvider);
            return this;
        }

        public void SetAssetBundle(AssetBundle assetBundle)
        {
            m_bundle = assetBundle;
        }

        /// <summary>
        /// Builds m_UsedAssets from m_AssetInfos. It does nothing once m_Initialized is set, so to
        /// run it again, first clear the flag, for example through UnloadBundle. If the earlier
        /// call cleared m_AssetInfos, a second run yields an empty table unless the list has been
        /// refilled.
        /// </summary>
        public void Initialize(bool clear = true, bool generateResources = true)
        {
            if (m_Initialized) return;

            m_UsedAssets.Clear();
            m_generateResources = generateResources;

            m_WWWAssets.Clear();

            foreach (EditorAssetInfo assetInfo in m_AssetInfos)
            {
                string nameId = assetInfo.NameId.ToLower();

                // Ids are compared after lower-casing, so "Hero" and "hero" count as duplicates;
                // only the first is kept.
                if (m_UsedAssets.ContainsKey(nameId))
                {
                    m_logger.Error("Duplicated Asset Id: " + nameId);
                    continue;
                }

                switch (assetInfo.AssetLoadingType)
                {
                    case LoadingType.FromResources:
                        {
                            string path = assetInfo.Path;

                            // Example: Path "Textures/hero" with Extension "png" gives
                            // AssetDatabasePath "Assets/Textures/hero.png". The runtime load uses
                            // Resources path "Generated/Textures/hero".
                            m_UsedAssets.Add(nameId, new AssetLoadingInfo
                            {
                                AssetLoadingType = assetInfo.AssetLoadingType,
                                LastRequestTime = DateTime.MinValue,
                                loaded = false,
                                LoadPath = path,
                                MainAssetName = assetInfo.MainAssetName,
                                AssetDatabasePath = "Assets/" + path + "." + assetInfo.Extension
                            });
                        }
                        break;
                    // Memory entries start as loaded, with the linked object as their asset; a
                    // missing link is logged and still added.
                    case LoadingType.FromMemory:
                        {
                            if (assetInfo.AssetLink == null) m_logger.Error("Failed no Asset Link set!");

                            m_UsedAssets.Add(nameId, new AssetLoadingInfo
                            {
                                AssetLoadingType = assetInfo.AssetLoadingType,
                                LastRequestTime = DateTime.MinValue,
                                loaded = true,
                                Asset = assetInfo.AssetLink,
                                MainAssetName = assetInfo.MainAssetName
                            });
                        }
                        break;
                    // For bundle entries, Path serves both as the name inside the bundle and as
                    // the database path.
                    case LoadingType.FromBundle:
                        {
                            string path = assetInfo.Path;

                            m_UsedAssets.Add(nameId, new AssetLoadingInfo
                            {
                                AssetLoadingType = assetInfo.AssetLoadingType,
                                LastRequestTime = DateTime.MinValue,
                                loaded = false,
                                MainAssetName = assetInfo.MainAssetName,
                                LoadPath = path,
                                AssetDatabasePath = path
                            });
                        }
                        break;

                    // Example: Path "cfg/data" with Extension "json" gives LoadPath
                    // "cfg/data.json"; SetWWWDownloadPaths later replaces it.
                    case LoadingType.FromWWW:
                        {
                            m_WWWAssets.Add(assetInfo.NameId);

                            string path = assetInfo.Path;
                            path = path + "." + assetInfo.Extension;

                            m_UsedAssets.Add(nameId, new AssetLoadingInfo
                            {
                                AssetLoadingType = assetInfo.AssetLoadingType,
                                LastRequestTime = DateTime.MinValue,
                                loaded = false,
                                MainAssetName = assetInfo.MainAssetName,
                                LoadPath = path,
                            });
                        }
                        break;
                }
            }

            if (clear)
            {
                m_AssetInfos.Clear();
            }

            m_Initialized = true;
            m_LoadingProgress = 1;
        }

        /// <summary>
        /// Resolves the id through GetObject. A TextAsset is copied into a fresh UnityTextObject on
        /// each call. Any other result is returned only if it already is a UnityTextObject,
        /// otherwise null.
        /// </summary>
        public UnityTextObject GetUnityTextObject(string nameId)
        {
            Object obj = GetObject(nameId);
            TextAsset textAsset = obj as TextAsset;
            if (textAsset != null)
            {
                var unityTextObject = ScriptableObject.CreateInstance<UnityTextObject>();

                unityTextObject.Data = textAsset.bytes;
                unityTextObject.Text = textAsset.text;
                unityTextObject.name = textAsset.name;
                return unityTextObject;
            }
            return obj as UnityTextObject;
        }

        /// <summary>
        /// Calls GetObject for every own id, so it synchronously loads every entry not yet loaded.
        /// It then appends the results of every merged provider, recursively.
        /// </summary>
        public List<UnityEngine.Object> GetAllObjects()
        {
            List<UnityEngine.Object> assets = new List<UnityEngine.Object>();

            foreach (var assetId in m_UsedAssets.Keys)
            {
                var asset = GetObject(assetId);
                // Uses Unity's object truth test, so assets that failed to load or were destroyed
                // are skipped.
                if (asset)
                {
                    assets.Add(asset);
                }
            }

            foreach (var assetProvider in m_mergedAssetProviders)
            {
                assets.AddRange(assetProvider.GetAllObjects());
            }

            return assets;
        }

        /// <summary>
        /// Synchronous lookup and load; returns null when the id is unknown here and in every
        /// merged provider, or when loading fails.
        /// </summary>
        public Object GetObject(string nameId)
        {
            // Asset names are turned to lower case internally.
            // This is so that calling code can vary the case of the strings
            // used when referring to assets.
            string assetName = nameId.ToLower();

            AssetLoadingInfo loadingInfo;
            if (!m_UsedAssets.TryGetValue(assetName, out loadingInfo))
            {
                DebugLog.Log(GetType(), "Try to get asset '" + assetName + "' from merged asset providers. (count: " + m_mergedAssetProviders.Count + ")");

                foreach (var assetProvider in m_mergedAssetProviders)
                {
                    // The merged provider does its own load, so the entry's state is kept in that
                    // provider, not copied here.
                    if (assetProvider.m_UsedAssets.TryGetValue(assetName, out loadingInfo))
                    {
                        return assetProvider.GetObject(assetName);
                    }
                }

                return null;
            }

            // A loaded entry whose object has since become null is reset to unloaded but still
            // returns null on this call. The next call goes through the load switch again.
            if (loadingInfo.loaded)
            {
                loadingInfo.LastRequestTime = DateTime.Now;

                if (loadingInfo.Asset == null)
                    loadingInfo.loaded = false;

                return loadingInfo.Asset;
            }

            // FromMemory has no case. An unresolved memory entry only passes through the lines
            // below and stays unloaded with a null asset.
            switch (loadingInfo.AssetLoadingType)
            {
                case LoadingType.FromResources:
                    loadingInfo = HandleLoadFromResources(nameId, loadingInfo, assetName);
                    break;

                case LoadingType.FromBundle:
                    loadingInfo = HandleLoadFromBundle(nameId, loadingInfo, assetName);
                    break;

                case LoadingType.FromWWW:
                    loadingInfo = HandleLoadFromWWW(nameId, loadingInfo, assetName);
                    break;
            }

            // DateTime.MinValue in LastRequestTime means the asset was never requested; every
            // lookup that reaches an entry stamps the current time.
            loadingInfo.LastRequestTime = DateTime.Now;
            loadingInfo.loaded = true;

            // Only a non-null asset keeps the entry loaded, so a failed load is tried again on the
            // next request.
            if (loadingInfo.Asset == null)
                loadingInfo.loaded = false;

            return loadingInfo.Asset;
        }

        /// <summary>
        /// Coroutine wrapper that fills request once the callback fires. If the callback runs at
        /// once, as for unknown or already loaded ids, the loop ends without waiting a frame.
        /// </summary>
        public IEnumerator GetObjectAsynch(string nameId, AssetProviderRequest request)
        {
            request.isDone = false;
            Action<Object> asynchAssetRequestDelegate = o =>
            {
                request.isDone = true;
                request.asset = o;
            };
            GetObjectAsynch(nameId, asynchAssetRequestDelegate);
            while (!request.isDone)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Unlike GetObject, this does not consult merged providers; an unknown id calls back with
        /// null at once.
        /// </summary>
        public void GetObjectAsynch(string nameId, Action<Object> callback)
        {
            // Asset names are turned to lower case internally.
            // This is so that calling code can vary the case of the strings
            // used when referring to assets.
            string assetName = nameId.ToLower();

            AssetLoadingInfo loadingInfo;
            if (!m_UsedAssets.TryGetValue(assetName, out loadingInfo))
            {
                callback(null);
                return;
            }

            if (loadingInfo.loaded)
            {
                loadingInfo.LastRequestTime = DateTime.Now;

                if (loadingInfo.Asset == null)
                    loadingInfo.loaded = false;

                callback(loadingInfo.Asset);
                return;
            }

            switch (loadingInfo.AssetLoadingType)
            {
                case LoadingType.FromResources:
                    StartCoroutine(HandleLoadFromResourcesAsynch(assetName, loadingInfo, callback));
                    break;

                case LoadingType.FromBundle:
                    // Without a bundle the callback gets null immediately and the entry stays
                    // unloaded.
                    if (m_bundle == null)
                    {
                        callback(null);
                        return;
                    }
                    StartCoroutine(HandleLoadFromBundleAsynch(assetName, loadingInfo, callback));
                    break;

                case LoadingType.FromWWW:
                    StartCoroutine(HandleLoadFromWWWAsynch(assetName, loadingInfo, callback));
                    break;

                case LoadingType.FromMemory:
                    callback(loadingInfo.Asset);
                    break;
            }
        }

        /// <summary>
        /// A subasset is an entry with a MainAssetName. It is found by loading everything at the
        /// main entry's LoadPath and taking the object named exactly nameId, in the caller's
        /// original case. If the main asset id is not in the table, info.Asset is left unchanged.
        /// </summary>
        private AssetLoadingInfo HandleLoadFromResources(string nameId, AssetLoadingInfo info, string assetName)
        {
            // Resources load.
            if (IsSubasset(info))
            {
                AssetLoadingInfo mainHandle;
                if (m_UsedAssets.TryGetValue(info.MainAssetName.ToLower(), out mainHandle))
                {
                    UnityEngine.Object[] subAssets = Resources.LoadAll("Generated/" + mainHandle.LoadPath);

                    foreach (UnityEngine.Object subAsset in subAssets)
                    {
                        if (subAsset.name == nameId)
                        {
                            info.Asset = subAsset;
                            break;
                        }
                    }
                }
            }
            else
            {
                info.Asset = Resources.Load("Generated/" + info.LoadPath);
            }

            return info;
        }

        /// <summary>
        /// Plain assets load asynchronously. Subassets are loaded synchronously from "Generated/"
        /// plus MainAssetName, not from the main entry's LoadPath, and they match names without
        /// regard to case.
        /// </summary>
        private IEnumerator HandleLoadFromResourcesAsynch(string assetName, AssetLoadingInfo info, Action<Object> callback)
        {
            // Resources load.
            if (!IsSubasset(info))
            {
                var request = Resources.LoadAsync("Generated/" + info.LoadPath);
                yield return request;
                if (request.isDone)
                {
                    info.Asset = request.asset;
                }
                FinalizeAsynchRequest(assetName, info, callback);
                yield break;
            }

            Object[] subAssets = Resources.LoadAll("Generated/" + info.MainAssetName);

            foreach (UnityEngine.Object subAsset in subAssets)
            {
                if (string.Equals(subAsset.name, assetName, StringComparison.OrdinalIgnoreCase))
                {
                    info.Asset = subAsset;
                    break;
                }
            }

            FinalizeAsynchRequest(assetName, info, callback);
        }

        /// <summary>
        /// Shared ending of every asynchronous load: it stamps the request time, keeps the entry
        /// loaded only if an asset was found and always invokes the callback, with null on failure.
        /// </summary>
        void FinalizeAsynchRequest(string assetName, AssetLoadingInfo info, Action<Object> callback)
        {
            info.LastRequestTime = DateTime.Now;
            info.loaded = true;

            if (info.Asset == null)
                info.loaded = false;

            callback(info.Asset);
        }

        /// <summary>
        /// Same subasset rule as the Resources path, using the bundle; with no bundle the entry is
        /// returned untouched, so GetObject reports it as unloaded.
        /// </summary>
        private AssetLoadingInfo HandleLoadFromBundle(string nameId, AssetLoadingInfo info, string assetName)
        {
            if (m_bundle == null)
                return info;

            // Bundle load.
            if (IsSubasset(info))
            {
                AssetLoadingInfo mainHandle;
                if (m_UsedAssets.TryGetValue(info.MainAssetName.ToLower(), out mainHandle))
                {
                    foreach (UnityEngine.Object subAsset in m_bundle.LoadAssetWithSubAssets(mainHandle.LoadPath))
                    {
                        if (subAsset.name == nameId)
                        {
                            info.Asset = subAsset;
                            break;
                        }
                    }
                }
            }
            else
            {
                info.Asset = m_bundle.LoadAsset(info.LoadPath);
            }

            return info;
        }

        /// <summary>
        /// Callers reach this only after GetObjectAsynch has checked that m_bundle is set.
        /// </summary>
        private IEnumerator HandleLoadFromBundleAsynch(string assetName, AssetLoadingInfo info, Action<Object> callback)
        {
            // Bundle load.
            if (!IsSubasset(info))
            {
                AssetBundleRequest requestAssetBundle = m_bundle.LoadAssetAsync(info.LoadPath);
                yield return requestAssetBundle;
                if (requestAssetBundle.isDone)
                {
                    info.Asset = requestAssetBundle.asset;
                }
                FinalizeAsynchRequest(assetName, info, callback);
                yield break;
            }

            AssetBundleRequest requestAssetBundleWithSubassets = m_bundle.LoadAssetWithSubAssetsAsync(info.LoadPath);
            yield return requestAssetBundleWithSubassets;
            if (requestAssetBundleWithSubassets.isDone)
            {
                // There is no break, so if several objects in the bundle match the name, the last
                // one wins.
                foreach (UnityEngine.Object subAsset in requestAssetBundleWithSubassets.allAssets)
                {
                    if (string.Equals(subAsset.name, assetName, StringComparison.OrdinalIgnoreCase))
                    {
                        info.Asset = subAsset;
                    }
                }
            }

            FinalizeAsynchRequest(assetName, info, callback);
        }

        /// <summary>
        /// Returns the entry unchanged, so a FromWWW asset is available only after
        /// SetWWWDownloadPaths has stored it.
        /// </summary>
        private AssetLoadingInfo HandleLoadFromWWW(string nameId, AssetLoadingInfo info, string assetName)
        {
            return info;
        }

        /// <summary>
        /// Waits one frame, then reports whatever asset the entry already holds.
        /// </summary>
        private IEnumerator HandleLoadFromWWWAsynch(string assetName, AssetLoadingInfo info, Action<Object> callback)
        {
            yield return null;
            FinalizeAsynchRequest(assetName, info, callback);
        }

        private bool IsSubasset(AssetLoadingInfo info)
        {
            return !String.IsNullOrEmpty(info.MainAssetName);
        }

        /// <summary>
        /// Checks only this provider's own table after lower-casing, not merged providers; the
        /// m_AssetInfos logging has no effect on the result.
        /// </summary>
        public bool ContainsAsset(string assetName)
        {
            if (String.IsNullOrEmpty(assetName))
            {
                return false;
            }

            if (this.m_AssetInfos == null)
            {
                m_logger.Log(GetType(), "ContainsAsset: AssetInfos == null");
            }
            else
            {
                m_logger.Log(GetType(), "ContainsAsset: AssetInfos count -> " + this.m_AssetInfos.Count);
            }
            return m_UsedAssets.ContainsKey(assetName.ToLower());
        }

        // Call this before re-initialize (e.g. after a reload of an asset bundle).
        public void RemoveAssetLinks()
        {
            // Memory entries keep their editor link and unloaded entries have nothing to drop.
            // Every other entry loses its object and will be loaded again on the next request.
            foreach (KeyValuePair<String, AssetLoadingInfo> assetLoading in m_UsedAssets)
            {
                if (assetLoading.Value.AssetLoadingType == LoadingType.FromMemory || !assetLoading.Value.loaded)
                    continue;

                assetLoading.Value.loaded = false;
                assetLoading.Value.Asset = null;
            }
        }

        /// <summary>
        /// Returns false when there is no bundle or the provider is not initialized. Otherwise it
        /// clears m_Initialized so Initialize can run again, then unloads the bundle. The bundle
        /// reference itself is kept.
        /// </summary>
        public bool UnloadBundle(bool unloadAllLoadedObjects = false)
        {
            if (m_bundle == null || m_Initialized == false)
            {
                m_logger.Log(GetType(), "UnloadBundle: Bundle is null or not initialized => nothing to unload!");
                return false;
            }

            m_logger.Log(GetType(), "UnloadBundle: Bundle undloaded! set initialized to false.");
            m_Initialized = false;

            m_bundle.Unload(unloadAllLoadedObjects);
            return true;
        }

        /// <summary>
        /// Drops the cached object for the id, compared without regard to case; the next request
        /// loads it again. Unknown ids are ignored.
        /// </summary>
        public void UnloadAsset(string assetId)
        {
            AssetLoadingInfo loadingInfo;
            if (!m_UsedAssets.TryGetValue(assetId.ToLower(), out loadingInfo))
                return;

            loadingInfo.Asset = null;
            loadingInfo.loaded = false;
        }
    }
}
