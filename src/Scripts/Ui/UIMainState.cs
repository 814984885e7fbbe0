public enum UIMainState
{
	ApplicationStart,
	StartUp,
	Camp,
	WorldMap,
	Battle,
	Gacha
}
