using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests
{
	[Fact]
	public void StageBattleFromTheCampPlaysHitAndSkillEffectsUnitEventsAndTheBlurredPause()
	{
		Game.PlayWarrior();
		GEUnit hero = StartStageBattle();
		HashSet<string> spawned = new HashSet<string>();
		Game.RunUntil(() => Spawned(spawned).Contains("FX_Warrior_Hit(Clone)"), 900);
		Assert.Contains("FX_Warrior_Hit(Clone)", spawned);
		Game.PressUntil(() => BattleTests.Press("SkillButton_Slot1"), () => Spawned(spawned).Contains("FX_Warrior_Whirlwind(Clone)"), 300);
		Assert.Contains("FX_Warrior_Whirlwind(Clone)", spawned);
		GameObject mesh = hero.GetComponentInChildren<AnimationEventHandler>().gameObject;
		Assert.True(mesh.GetComponent<AnimationEventControlParticleSystems>().m_ParticleSystems[0].isPlaying);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "Sfx_Battle_Attack_01" && s.spatialBlend == 1f);
		BattleTests.Press("PauseButton");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Pause" && !Game.UiRoot.IsInTransition(), 600);
		ScreenBlur blur = UnityEngine.Object.FindObjectOfType<ScreenBlur>();
		Assert.True(blur.gameObject.activeInHierarchy);
		Assert.NotNull(((RawImage)SceneData.GetField(blur, "m_screenCaptured")).texture);
		Camera battlefieldCamera = ((CameraController)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<Battlefield>(), "m_cameraController")).BattlefieldCamera;
		Assert.False(battlefieldCamera.enabled);
		UnityEngine.Object.FindObjectOfType<PauseUIScene>().ResumePause();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Combat" && !Game.UiRoot.IsInTransition(), 600);
		Assert.True(battlefieldCamera.enabled);
		FinishBattle(true);
		Assert.Equal(Root.Instance.AudioManager.AmbientSounds, GameObject.Find("AmbientSound").GetComponent<AudioSource>().outputAudioMixerGroup);
	}

	internal static HashSet<string> Spawned(HashSet<string> spawned)
	{
		spawned.UnionWith(UnityEngine.Object.FindObjectsOfType<EffectBase>().Where(e => e.transform.parent != null).Select(e => e.name));
		return spawned;
	}

	internal static GEUnit StartStageBattle()
	{
		BattlePreparationUIScene preparation = WorldMapTests.PressStageMarker(WorldMapTests.PressChapter(WorldMapTests.OpenWorldMap(), 1));
		preparation.StartBattle();
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Combat" && !Game.UiRoot.IsInTransition(), 2000);
		return Root.Instance.Registry.GetMonoBehaviour<CoreGameplay>().Hero;
	}

	internal static void FinishBattle(bool autoBattle)
	{
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(autoBattle);
		WaitForUserInput waves = Root.Instance.Registry.GetMonoBehaviour<WaitForUserInput>();
		Button next = (Button)SceneData.GetField(waves, "m_continue");
		for (int wave = 0; wave < 10 && Game.UiRoot.CurrentState == "Menu_Combat"; wave++)
		{
			Game.RunUntil(() => Game.UiRoot.CurrentState != "Menu_Combat" || next.gameObject.activeInHierarchy, 3000);
			next.onClick.Invoke();
		}
		Game.RunUntil(() => (Game.UiRoot.CurrentState == "Menu_BattleResult" || Game.UiRoot.CurrentState == "Menu_Defeat") && !Game.UiRoot.IsInTransition(), 1000);
		string result = Game.UiRoot.CurrentState;
		if (result == "Menu_BattleResult")
		{
			Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>().GoBackToCamp();
			Game.RunUntil(() => Game.UiRoot.CurrentState != result && !Game.UiRoot.IsInTransition(), 1000);
			if (Game.UiRoot.CurrentState == "Popup_LevelUp")
			{
				Root.Instance.Registry.GetMonoBehaviour<LevelUpPopupUIScene>().CloseLevelupPopup();
			}
		}
		else if (result == "Menu_Defeat")
		{
			UnityEngine.Object.FindObjectOfType<BattleLostUIScene>().GoToCamp();
		}
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Camp" && !Game.UiRoot.IsInTransition(), 2000);
		Assert.Equal("Menu_BattleResult", result);
	}
}
