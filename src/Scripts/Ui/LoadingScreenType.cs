public enum LoadingScreenType
{
	None,
	Camp,
	Worldmap,
	Battle,
	Dungeon
}
