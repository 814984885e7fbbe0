namespace Chimera.UI
{
	public enum UILoadingState
	{
		NotLoaded,
		StartLoading,
		Loading,
		Loaded,
		StartUnloading
	}
}
