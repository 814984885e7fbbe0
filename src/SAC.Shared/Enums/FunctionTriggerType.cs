namespace SAC.Shared.Enums
{
	public enum FunctionTriggerType
	{
		ClientLogin,
		EnterWorldMapStage,
		AttackNPC,
		EnterPVP,
		EnterPVPRaid,
		AccountId
	}
}
