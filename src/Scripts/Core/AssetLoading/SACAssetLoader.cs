using SAC.Shared;
using SAC.Shared.DTO;
using SAC.Shared.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using CRC32 = Chimera.Library.Components.Services.Zip.CRC32;

/// <summary>
/// Service component for fetching versionized assets from the server.
/// </summary>
public class SACAssetLoader
{
    private const string LastAssetVersionPlayerPrefsKey = "LastAssetVersion";
    private const int MaximumAssetDownloadRetries = 5;
    private const long RequestTimeoutTimeSpan = 10L;

    private readonly Chimera.Library.Components.Interfaces.ILogger m_logger;

    public SACAssetLoader(Chimera.Library.Components.Interfaces.ILogger logger)
    {
        m_logger = logger;
    }

    /// <summary>
    /// Holds the map of assets with its filename as key.
    /// </summary>
    public Dictionary<string, DownloadableAssetInfo> VersionizedAssetsMap { get; private set; }

    /// <summary>
    /// Central instance of the game.
    /// </summary>
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    /// <summary>
    /// Returns the Versionnumber for a specific asset.
    /// </summary>
    /// <param name="defaultAssetFilename">The non-versionized filename of the asset.</param>
    /// <returns>The Versionnumber for the asset</returns>
    public int GetAssetVersion(string defaultAssetFilename)
    {
        int version = 0;
        DownloadableAssetInfo assetInfo;
        if (VersionizedAssetsMap.TryGetValue(defaultAssetFilename, out assetInfo))
        {
            version = assetInfo.VersionNumber;
        }

        return version;
    }

    /// <summary>
    /// Returns the Crc32 checksum for a specific asset.
    /// </summary>
    /// <param name="defaultAssetFilename">The non-versionized filename of the asset.</param>
    /// <returns>The Crc32 checksum for the asset</returns>
    public uint GetAssetCrc32(string defaultAssetFilename)
    {
        uint crc32 = 0;
        DownloadableAssetInfo assetInfo;
        if (VersionizedAssetsMap.TryGetValue(defaultAssetFilename, out assetInfo))
        {
            crc32 = assetInfo.Crc32;
        }

        return crc32;
    }

    /// <summary>
    /// Returns the Filenam with version number.
    /// </summary>
    /// <param name="defaultAssetFilename">The non-versionized filename of the asset.</param>
    /// <returns>The versioned filename for the asset</returns>
    public string GetVersionizedAssetFilename(string defaultAssetFilename)
    {
        string fileName = defaultAssetFilename;
        DownloadableAssetInfo assetInfo;
        if (VersionizedAssetsMap.TryGetValue(defaultAssetFilename, out assetInfo))
        {
            fileName = assetInfo.VersionizedFileName;
        }

        return fileName;
    }

    /// <summary>
    /// Initialization routine for the versionized asset map.
    /// Calls an onFinish callback when done.
    /// </summary>
    public void InitVersionizedAssets(Action<bool> onFinish)
    {
        m_logger.Log(typeof(SACServerConfiguration), "InitVersionizedAssets");
        DIContainer.SACWebClient.GetVersionizedAssetList(dto =>
        {
            long totalAvailableStorageExternalInMB = dto.AccumulatedSize / 1024L / 1024L;
            if(totalAvailableStorageExternalInMB > DIContainerConfiguration.GetSystemInfo().GetFreeStorageExternal())
            {
                DIContainer.PopupService.DisplayNotificationPopup(string.Empty, null, null, true, null, false, string.Empty, "Not enough free space to download assets!\n\nLoading aborted!");
                onFinish(false);
            }
            else
            {
                int lastStoredAssetVersion = PlayerPrefs.GetInt(LastAssetVersionPlayerPrefsKey, -1);
                foreach (KeyValuePair<string, DownloadableAssetInfo> keyValue in dto.AssetFilesMap ?? new Dictionary<string, DownloadableAssetInfo>())
                {
                    if(lastStoredAssetVersion != keyValue.Value.VersionNumber)
                    {
                        PlayerPrefs.SetInt(LastAssetVersionPlayerPrefsKey, keyValue.Value.VersionNumber);
                        Caching.CleanCache();
                    }

                    break;
                }

                VersionizedAssetsMap = dto.AssetFilesMap;

                if (onFinish != null)
                {
                    onFinish(dto.AssetFilesMap != null);
                }
            }
        }, SACServerConfiguration.ThreeFigureStoreVersion);
    }

    /// <summary>
    /// Returns the full url for the versioned asset
    /// e. g.: https://localhost/SACAssets/ThisIsTheVersizonizedAssetFilename.png
    /// </summary>
    /// <param name="defaultAssetFilename">The non-versionized filename of the asset.</param>
    /// <returns>The url to the server where the file can be downloaded.</returns>
    public string GetVersionizedAssetUrl(string defaultAssetFilename)
    {
        DownloadableAssetInfo assetInfo;
        if (VersionizedAssetsMap.TryGetValue(defaultAssetFilename, out assetInfo))
        {
            return SACServerConfiguration.AssetsPathUrl + "/" + assetInfo.VersionizedFileName;
        }

        return SACServerConfiguration.AssetsPathUrl + "/" + defaultAssetFilename;
    }

    /// <summary>
    /// Loads an asset from the versioned asset folder on the server.
    /// </summary>
    /// <param name="defaultAssetFilename">The non-versionized filename of the asset.</param>
    /// <param name="onSuccess">Callback containing the image as a byte array</param>
    /// <param name="onError">Errormessage containing the error.</param>
    public IEnumerator LoadAsset(string defaultAssetFilename, Action<byte[]> onSuccess, Action<string> onError)
    {
        string versionizedAssetUrl = GetVersionizedAssetUrl(defaultAssetFilename);
        uint crc32 = GetAssetCrc32(defaultAssetFilename);

        bool downloadSuccessful = false;
        int currentDownloadRetries = 0;

        while (!downloadSuccessful && currentDownloadRetries < MaximumAssetDownloadRetries)
        {
            m_logger.Log(GetType(), "Downloading versionized asset from: " + versionizedAssetUrl + " for the " + (currentDownloadRetries + 1) + ". time.");

            using (WWW www = new WWW(versionizedAssetUrl))
            {
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    if (crc32 == 0)
                    {
                        downloadSuccessful = true;
                    }
                    else if (CheckCrc32(www.bytes, crc32))
                    {
                        downloadSuccessful = true;
                    }

                    if(downloadSuccessful)
                    {
                        if(onSuccess != null)
                        {
                            onSuccess(www.bytes);
                        }
                    }
                }
                else
                {
                    if(onError != null)
                    {
                        onError("Asset " + versionizedAssetUrl + " could not be downloaded! " + www.error);
                    }

                    yield break;
                }
            }

            if(!downloadSuccessful)
            {
                yield return new WaitForEndOfFrame();
            }

            currentDownloadRetries++;
        }

        if (!downloadSuccessful)
        {
            string errormsg = defaultAssetFilename + " download failed - max download retries of " + MaximumAssetDownloadRetries + " reached!";
            if (onError != null)
            {
                onError(errormsg);
            }
        }
    }

    private bool CheckCrc32(byte[] data, uint givenCrc32)
    {
        CRC32 crc32 = new CRC32();
        using(MemoryStream ms = new MemoryStream(data))
        {
            int checksum = crc32.GetCrc32(ms);
            if(unchecked((uint)checksum) == givenCrc32)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Structure that holds the required downloadinfos of an assetbundle.
    /// </summary>
    private struct AssetBundleDownloadInfos
    {
        public string DefaultAssetFilename;
        public string VersionizedAssetUrl;
        public int AssetBundleVersion;
        public uint Crc32;

        public AssetBundleDownloadInfos(string defaultAssetFilename, SACAssetLoader sacAssetLoader)
        {
            DefaultAssetFilename = defaultAssetFilename;
            VersionizedAssetUrl = sacAssetLoader.GetVersionizedAssetUrl(defaultAssetFilename);
            AssetBundleVersion = sacAssetLoader.GetAssetVersion(defaultAssetFilename);
            Crc32 = sacAssetLoader.GetAssetCrc32(defaultAssetFilename);
        }
    }

    /// <summary>
    /// Prepares and starts the download of an assetbundle.
    /// </summary>
    /// <param name="assetProviderInstance">The MonoBehaviour deriving instance as possible start point for the coroutine call.</param>
    /// <param name="defaultAssetFilename">The default assetname of the assetbundle</param>
    /// <param name="onSuccess">Callback called on success containing the downloaded assetbundle.</param>
    /// <param name="onDownloadUpdate">Optional callback to inform about different infos about the download progress.</param>
    public void PrepareAndStartAssetBundleDownload(SACAssetProvider assetProviderInstance, string defaultAssetFilename, Action<AssetBundle> onSuccess, Action<string, bool, float> onDownloadUpdate)
    {
        AssetBundleDownloadInfos assetBundleDownloadInfos = new AssetBundleDownloadInfos(defaultAssetFilename, this);
        StartAssetBundleCoroutine(assetProviderInstance, assetBundleDownloadInfos, onSuccess, onDownloadUpdate);
    }

    /// <summary>
    /// Starts the assetbundle coroutine.
    /// </summary>
    /// <param name="assetProviderInstance">The MonoBehaviour deriving instance as possible start point for the coroutine call.</param>
    /// <param name="assetBundleDownloadInfos">Informations about the assetbundle to download</param>
    /// <param name="onSuccess">Callback called on success containing the downloaded assetbundle.</param>
    /// <param name="onDownloadUpdate">Optional callback to inform about different infos about the download progress.</param>
    private void StartAssetBundleCoroutine(SACAssetProvider assetProviderInstance, AssetBundleDownloadInfos assetBundleDownloadInfos, Action<AssetBundle> onSuccess, Action<string, bool, float> onDownloadUpdate)
    {
        m_logger.Log(GetType(), "Starting to load versionized asset from the web: " + assetBundleDownloadInfos.VersionizedAssetUrl);
        assetProviderInstance.StartCoroutine(LoadAssetBundleCoroutine(assetBundleDownloadInfos, onSuccess, () =>
        {
            StartAssetBundleCoroutine(assetProviderInstance, assetBundleDownloadInfos, onSuccess, onDownloadUpdate);
        },
        onDownloadUpdate));
    }

    /// <summary>
    /// Load continue routine of assetbundles.
    /// </summary>
    /// <param name="assetBundleDownloadInfos">Informations about the assetbundle to download</param>
    /// <param name="onSuccess">Callback called on success containing the downloaded assetbundle.</param>
    /// <param name="onRestartLoading">Callback called when there is a connection worth restarting the loading.</param>
    /// <param name="onDownloadUpdate">Optional callback to inform about different infos about the download progress.</param>
    private IEnumerator LoadAssetBundleCoroutine(AssetBundleDownloadInfos assetBundleDownloadInfos, Action<AssetBundle> onSuccess, Action onRestartLoading, Action<string, bool, float> onDownloadUpdate)
    {
        if (onSuccess == null)
        {
            DebugLog.Error("No onSuccess callback for assetbundle download set.");
            yield break;
        }

        WWW www = WWW.LoadFromCacheOrDownload(assetBundleDownloadInfos.VersionizedAssetUrl, assetBundleDownloadInfos.AssetBundleVersion, assetBundleDownloadInfos.Crc32);

        float lastProgress = 0;
        long lastProgressChangeTimestamp = DIContainer.TimingService.GetCurrentTimestamp();

        while (true)
        {
            if (www.progress > lastProgress)
            {
                lastProgress = www.progress;
                lastProgressChangeTimestamp = DIContainer.TimingService.GetCurrentTimestamp();
            }

            bool timeout = DIContainer.TimingService.GetCurrentTimestamp() - lastProgressChangeTimestamp > RequestTimeoutTimeSpan;

            if (Application.internetReachability == NetworkReachability.NotReachable || !m_root.AppIsInFocus || timeout || !string.IsNullOrEmpty(www.error))
            {
                if (!string.IsNullOrEmpty(www.error))
                {
                    DebugLog.Error(GetType(), "Assetbundle could not be loaded from server! " + www.error);
                }

                if (!m_root.AppIsInFocus)
                {
                    m_root.CallWhenAppIsInFocus(()=> {

                        if (onRestartLoading != null)
                        {
                            onRestartLoading();
                        }

                    });
                }
                else
                {
                    string errorMessage = www.error;
                    m_root.WaitForUiRootTransition(() =>
                    {
                        ControllerContainer.ServerErrorHandler.HandlePossibleCertificateExpiredError(errorMessage, onRestartLoading);
                    });
                }

                 www.Dispose();
                yield break;
            }

            if (onDownloadUpdate != null)
            {
                onDownloadUpdate(assetBundleDownloadInfos.DefaultAssetFilename, www.isDone, www.progress);
            }

            if (string.IsNullOrEmpty(www.error) && www.isDone)
            {
                onSuccess(www.assetBundle);
                www.Dispose();
                yield break;
            }

            yield return null;
        }
    }
}
