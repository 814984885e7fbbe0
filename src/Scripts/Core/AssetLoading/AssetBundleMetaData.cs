/*
 * Pairs a default file name with an asset provider category.
 */
using Chimera.AssetManagement;

public class AssetBundleMetaData
{
    public AssetBundleMetaData()
    {
    }

    public string DefaultFilename { get; set; }
    public AssetProviderCategory AssetProviderCategory { get; set; }
}
