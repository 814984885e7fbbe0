namespace Chimera.AssetManagement
{
	public enum LoadingType
	{
		FromWWW,
		FromResources,
		FromMemory,
		FromBundle
	}
}
