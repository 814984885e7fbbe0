namespace Chimera.AssetManagement
{
	public enum AssetLoadingStage
	{
	}
}
