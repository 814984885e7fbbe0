using System;
using UnityEngine;

namespace Chimera.AssetManagement
{
    /// <summary>
    /// Serializable so Unity can store these fields in assets and show them in the inspector.
    /// </summary>
    [Serializable]
    public class EditorAssetInfo
    {
        public string NameId;
        public LoadingType AssetLoadingType;
        public string Path;
        public UnityEngine.Object AssetLink;
        public string Extension;
        public string MainAssetName;
    }

    [Serializable]
    public class AssetLoadingInfo
    {
        /// <summary>
        /// Both paths start as empty strings, never null, on a fresh instance.
        /// </summary>
        public string LoadPath = string.Empty;
        public string AssetDatabasePath = string.Empty;
        public DateTime LastRequestTime;
        public bool loaded;
        public LoadingType AssetLoadingType;
        public UnityEngine.Object Asset;
        public string MainAssetName;
    }

    /// <summary>
    /// Asset store to save TextAssets in ScriptableObjects when the ResourceBundle for the textAssets are live available
    /// </summary>
    public class UnityTextObject : ScriptableObject
    {
        public byte[] Data;
        public string Text;
    }
}
