using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AudioTests
{
	[Fact]
	public void PlayingASoundAssetByNameUsesANewSourceWithTheAssetsClipAndVolume()
	{
		Game.ReachCamp();
		AudioManager audio = Root.Instance.AudioManager;
		List<AudioSource> before = new List<AudioSource>(audio.GetComponentsInChildren<AudioSource>());
		audio.PlayFromAsset("Sfx_UI_Equip");
		AudioSource played = null;
		foreach (AudioSource source in audio.GetComponentsInChildren<AudioSource>())
		{
			if (!before.Contains(source))
			{
				played = source;
			}
		}
		Assert.NotNull(played);
		Assert.Equal("Sfx_UI_Equip_01", played.clip.name);
		Assert.Equal(0.7f, played.volume, 3);
		Assert.True(played.isPlaying);
		Assert.False(played.loop);
	}

	[Fact]
	public void PressingTheShortcutsToggleACampButtonAndAStageMarkerLogsNoAudioError()
	{
		Game.ReachCamp();
		string log = Game.CaptureLog(() =>
		{
			AnimatedToggle shortcuts = (AnimatedToggle)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<ShortcutsUIElement>(), "m_animatedToggle");
			shortcuts.OnPointerClick(null);
			shortcuts.OnPointerClick(null);
			WorldMapTests.BackToCamp(WorldMapTests.PressStageMarker(WorldMapTests.PressChapter(WorldMapTests.OpenWorldMap(), 1)));
		});
		Assert.Equal("Menu_Camp", Game.UiRoot.CurrentState);
		Assert.DoesNotContain("Failed to load audio asset", log);
	}

	[Fact]
	public void ChangingTheMusicPlaysTheNewTrackAndFadesTheOldOneOut()
	{
		Game.ReachCamp();
		AudioManager audio = Root.Instance.AudioManager;
		FieldInfo crossfading = typeof(AudioManager).GetField("m_crossfadeInProgress", BindingFlags.Instance | BindingFlags.NonPublic);
		Game.RunUntil(() => !(bool)crossfading.GetValue(audio), 300);
		audio.PlayFromAsset("Mus_Boss");
		Game.RunUntil(() => !(bool)crossfading.GetValue(audio), 300);
		AudioSource[] music = audio.GetComponents<AudioSource>();
		AudioSource old = System.Array.Find(music, s => s.isPlaying);
		Assert.Equal("Mus_Boss_01", old.clip.name);
		Assert.Single(music, s => s.isPlaying);
		audio.PlayFromAsset("Mus_Battle");
		AudioSource current = System.Array.Find(music, s => s != old);
		Assert.Equal("Mus_Battle_01", current.clip.name);
		Assert.Equal(0.8f, current.volume, 3);
		Assert.True(current.isPlaying);
		Assert.True(old.isPlaying);
		Game.RunUntil(() => !old.isPlaying, 300);
		Assert.False(old.isPlaying);
		Assert.True(current.isPlaying);
	}

	[Fact]
	public void TheBossMusicFadesOutWhenTheLastWaveOfAStageIsWonInsteadOfStoppingAtOnce()
	{
		Game.ReachCamp();
		EffectTests.StartStageBattle();
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		UnityEngine.UI.Button next = (UnityEngine.UI.Button)SceneData.GetField(Root.Instance.Registry.GetMonoBehaviour<WaitForUserInput>(), "m_continue");
		Game.PressUntil(() => { if (next.gameObject.activeInHierarchy) next.onClick.Invoke(); }, () => Root.Instance.Gamestate.StoppedMusicThisBattle, 6000);
		AudioSource boss = System.Array.Find(Root.Instance.AudioManager.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "Mus_Boss_01");
		Game.RunUntil(() => false, 30);
		Assert.True(boss.isPlaying);
		Game.RunUntil(() => !boss.isPlaying, 300);
		Assert.False(boss.isPlaying);
		EffectTests.FinishBattle(true);
	}
}
