using System.Collections.Generic;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using TMPro;
using UnityEngine;
using Xunit;

public class MissionTests
{
	[Fact]
	public void DailiesListTheActiveDailyMissionsWithProgressAndAKilledEnemyAdvancesOne()
	{
		OpenMissions(false);
		CharacterData character = ServerCharacter();
		List<string> dailies = character.ActiveMissions.Keys.Where(id => Balancing(id).MissionType == MissionType.Daily && Balancing(id).Objective != MissionObjectiveType.MissionsClaimed).ToList();
		List<MissionListElement> elements = Elements("Dailies");
		Assert.Equal(dailies.OrderBy(id => id), elements.Select(e => Data(e).m_MissionBalancingData.NameId).OrderBy(id => id));
		MissionListElement enemies = elements.Single(e => Data(e).m_MissionBalancingData.Objective == MissionObjectiveType.EnemyKilled);
		string id = Data(enemies).m_MissionBalancingData.NameId;
		int before = character.ActiveMissions[id].Amount;
		Assert.Equal(before + "/" + Balancing(id).ObjectiveAmount, Text(enemies, "m_progressText"));
		ControllerContainer.EventRegistry.OnEnemyKilled();
		CloseMissions();
		Assert.Equal(before + 1, character.ActiveMissions[id].Amount);
	}

	[Fact]
	public void ClaimingACompletedDailyPaysItsRewardAndAdvancesTheTopBar()
	{
		OpenMissions(false);
		CharacterData character = ServerCharacter();
		MissionListElement battles = Elements("Dailies").Single(e => Data(e).m_MissionBalancingData.Objective == MissionObjectiveType.NormalStageCompleted);
		MissionBundleData mission = Data(battles);
		string meta = character.ActiveMissions.Keys.Single(id => Balancing(id).MissionType == MissionType.Daily && Balancing(id).Objective == MissionObjectiveType.MissionsClaimed);
		int metaBefore = character.ActiveMissions[meta].Amount;
		while (!mission.IsFulfilled)
		{
			ControllerContainer.EventRegistry.OnNormalStageCompleted();
		}
		InventoryData reward = TestServer.Server.State.Data.Missions[mission.m_MissionBalancingData.NameId].Items.Single();
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype);
		battles.OnClaimButtonPressed();
		MissionTopBarElement topBar = Root.Instance.Registry.GetMonoBehaviour<MissionUIScene>().transform.Find("Dailies").GetComponent<MissionUICategory>().MissionTopBarElement;
		float fill = ((UnityEngine.UI.Image)typeof(MissionTopBarElement).GetField("m_progressBar", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(topBar)).fillAmount;
		Assert.Equal(1f / Balancing(meta).ObjectiveAmount, fill);
		CloseMissions();
		Assert.True(character.ActiveMissions[mission.m_MissionBalancingData.NameId].IsClaimed);
		Assert.Equal(metaBefore + 1, character.ActiveMissions[meta].Amount);
		Assert.Equal(before + reward.Value, Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)reward.Subtype));
	}

	private static void OpenMissions(bool quests)
	{
		Game.ReachCamp();
		Root.Instance.Registry.GetMonoBehaviour<ShortcutsUIElement>().OpenMissionUi(quests);
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Missions" && !Game.UiRoot.IsInTransition() && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner"), 600);
		Assert.Equal("Menu_Missions", Game.UiRoot.CurrentState);
	}

	private static void CloseMissions()
	{
		Root.Instance.Registry.GetMonoBehaviour<MissionUIScene>().CloseThisUi();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 600);
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
	}

	private static CharacterData ServerCharacter()
	{
		return TestServer.Server.State.Data.Characters.Single(c => c.CharacterId == Root.Instance.Character.GetCharacterName());
	}

	private static MissionBalancingData Balancing(string nameId)
	{
		return DIContainer.BalancingProvider.GetBalancingData<MissionBalancingData>(nameId);
	}

	private static List<MissionListElement> Elements(string category)
	{
		return Root.Instance.Registry.GetMonoBehaviour<MissionUIScene>().transform.Find(category).GetComponentsInChildren<MissionListElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).ToList();
	}

	private static MissionBundleData Data(MissionListElement element)
	{
		return (MissionBundleData)typeof(MissionListElement).GetField("m_missionBundleData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(element);
	}

	private static string Text(MissionListElement element, string field)
	{
		return ((TextMeshProUGUI)typeof(MissionListElement).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(element)).text;
	}
}
