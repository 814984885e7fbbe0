// The start's skills scene: the parts that its prefab holds (the three category toggles, the two mastery top bars, the skill and spirit slots with their details, the passive details).
using System;
using System.Collections;
using System.Reflection;
using SAC.Shared.Enums;
using UnityEngine;
using UnityEngine.UI;
using static SceneData;

public static class SkillScenes
{
	private const int DetailsPerSlot = 5;
	private const int PassiveDetails = 6;

	public static void SetUp(GameObject sceneRoot)
	{
		if (sceneRoot.name != "Menu_Skills")
		{
			return;
		}
		SkillsUIScene scene = sceneRoot.GetComponent<SkillsUIScene>();
		Type toggleType = typeof(SkillsUIScene).GetNestedType("SkillUiToggle", BindingFlags.NonPublic);
		IList toggles = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(toggleType));
		foreach (SkillUIState state in Enum.GetValues(typeof(SkillUIState)))
		{
			GameObject category = NewChild(sceneRoot, state.ToString());
			object toggle = Activator.CreateInstance(toggleType);
			toggleType.GetField("SkillUiState").SetValue(toggle, state);
			toggleType.GetField("CategoryToggle").SetValue(toggle, NewChild(sceneRoot, state + "Toggle").AddComponent<Toggle>());
			toggleType.GetField("CategoryAnimator").SetValue(toggle, VisibilityAnimator(category));
			toggleType.GetField("AttentionMarker").SetValue(toggle, NewChild(sceneRoot, state + "Attention"));
			toggles.Add(toggle);
		}
		SetField(scene, "m_skillUiToggles", toggles);
		SetField(scene, "m_topBars", new[] { NewChild(sceneRoot, "SkillTopBar").AddComponent<SkillTopBarUI>(), NewChild(sceneRoot, "SpiritTopBar").AddComponent<SkillTopBarUI>() });
		SetField(scene, "m_activeSkillSelections", Selections(sceneRoot.transform.Find(SkillUIState.Active.ToString()).gameObject, 4));
		SetField(scene, "m_spiritSkillSelections", Selections(sceneRoot.transform.Find(SkillUIState.Spirits.ToString()).gameObject, (int)SpiritSlot.Count));
		SkillDetailUI[] passives = new SkillDetailUI[PassiveDetails];
		for (int i = 0; i < passives.Length; i++)
		{
			passives[i] = NewPart<SkillDetailUI>(sceneRoot.transform.Find(SkillUIState.Passive.ToString()).gameObject, "PassiveDetail" + i);
		}
		SetField(scene, "m_passiveSkillDetails", passives);
	}

	private static SkillSelectionUI[] Selections(GameObject parent, int count)
	{
		SkillSelectionUI[] selections = new SkillSelectionUI[count];
		for (int i = 0; i < count; i++)
		{
			SkillSelectionUI selection = NewPart<SkillSelectionUI>(parent, "Selection" + i);
			SkillDetailUI[] details = new SkillDetailUI[DetailsPerSlot];
			for (int j = 0; j < details.Length; j++)
			{
				details[j] = NewPart<SkillDetailUI>(selection.gameObject, "Detail" + j);
			}
			SetField(selection, "m_skillDetails", details);
			SetField(selection, "m_slotIndex", i);
			AnimatedToggle toggle = NewChild(selection.gameObject, "DetailToggle").AddComponent<AnimatedToggle>();
			toggle.onValueChanged.AddListener(on =>
			{
				if (on)
				{
					selection.LoadSkillDetails();
				}
			});
			SetField(selection, "m_detailToggle", toggle);
			selections[i] = selection;
		}
		return selections;
	}
}
