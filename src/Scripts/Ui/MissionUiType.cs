public enum MissionUiType
{
	None,
	Daily,
	Quest
}
