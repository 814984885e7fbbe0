using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Xunit;

public class MissionTests
{
	[Fact]
	public void TheDailiesListTheActiveMissionsAndClaimingAFulfilledOnePaysItsRewardAndAdvancesTheTopBar()
	{
		Game.PlayWarrior();
		Root.Instance.Registry.GetMonoBehaviour<ShortcutsUIElement>().OpenMissionUi(false);
		PvPTests.RunUntilShown("Menu_Missions", 600);
		Assert.Equal("Menu_Missions", Game.UiRoot.CurrentState);
		CharacterData character = TestServer.Server.State.Character("Warrior");
		List<MissionListElement> elements = Root.Instance.Registry.GetMonoBehaviour<MissionUIScene>().transform.Find("Dailies").GetComponentsInChildren<MissionListElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).ToList();
		Assert.Equal(character.ActiveMissions.Keys.Where(id => Balancing(id).MissionType == MissionType.Daily && Balancing(id).Objective != MissionObjectiveType.MissionsClaimed).OrderBy(id => id), elements.Select(e => Data(e).m_MissionBalancingData.NameId).OrderBy(id => id));
		MissionListElement battles = elements.Single(e => Data(e).m_MissionBalancingData.NameId == "Mission_Daily_Battles");
		Assert.True(Data(battles).IsFulfilled);
		InventoryData reward = TestServer.Server.State.Data.Missions["Mission_Daily_Battles"].Items.Single();
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype);
		battles.OnClaimButtonPressed();
		MissionTopBarElement topBar = Root.Instance.Registry.GetMonoBehaviour<MissionUIScene>().transform.Find("Dailies").GetComponent<MissionUICategory>().MissionTopBarElement;
		Assert.Equal(1f / Balancing("Mission_Daily_Claimed").ObjectiveAmount, ((UnityEngine.UI.Image)SceneData.GetField(topBar, "m_progressBar")).fillAmount);
		Screens.Back("Menu_Camp");
		Assert.True(character.ActiveMissions["Mission_Daily_Battles"].IsClaimed);
		Assert.Equal(1, character.ActiveMissions["Mission_Daily_Claimed"].Amount);
		Assert.Equal(before + reward.Value, Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype));
	}

	private static MissionBalancingData Balancing(string nameId)
	{
		return DIContainer.BalancingProvider.GetBalancingData<MissionBalancingData>(nameId);
	}

	private static MissionBundleData Data(MissionListElement element)
	{
		return (MissionBundleData)SceneData.GetField(element, "m_missionBundleData");
	}
}
