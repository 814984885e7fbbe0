/*
 * Two plain result holders, each pairing a settable completion flag with either a loaded asset or
 * an instantiated GameObject.
 */
using UnityEngine;

namespace Chimera.AssetManagement
{
    public class AssetProviderRequest
    {
        public AssetProviderRequest()
        {
        }

        public bool isDone { get; set; }

        public UnityEngine.Object asset { get; set; }
    }

    public class AssetInstantiateRequest
    {
        public AssetInstantiateRequest()
        {
        }

        public bool isDone { get; set; }

        public GameObject GameObject { get; set; }
    }
}
