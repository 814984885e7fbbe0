namespace Chimera.AssetManagement
{
	public enum AssetProviderCategory
	{
		Audio,
		Interface,
		Effects,
		Projectiles,
		Characters,
		Infrastructure,
		TerrainPrefabs,
		WorldMap
	}
}
