using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using UnityEngine;
using Xunit;

public class LevelUpTests
{
	[Fact]
	public void ExperienceThatFillsTheLevelRaisesItOnTheServerAndTheResultScreenShowsStarsXpAndTheLevelUpPopup()
	{
		Game.PlayHero(ClassSelection.Archer);
		int level = BattleTests.ServerCharacter().Level;
		EffectTests.StartStageBattle();
		Root.Instance.Registry.GetMonoBehaviour<BattleUIScene>().ToggleAutoBattle(true);
		BattleTests.RunUntilShown("Menu_BattleResult");
		BattleResultUIScene result = Root.Instance.Registry.GetMonoBehaviour<BattleResultUIScene>();
		List<Animator> stars = (List<Animator>)SceneData.GetField(result, "m_scoreAnimator");
		Game.RunUntil(() => stars.Any(s => s.GetCurrentAnimatorStateInfo(0).IsName("Shown")), 300);
		Assert.Equal((int)SceneData.GetField(result, "m_score"), stars.Count(s => s.GetCurrentAnimatorStateInfo(0).IsName("Shown")));
		Assert.Equal(level + 1, BattleTests.ServerCharacter().Level);
		LevelProgress progress = (LevelProgress)SceneData.GetField(result, "m_levelProgress");
		string xp = BattleTests.ServerItem(i => i.Subtype == (int)InventorySubType.Experience).Value + " / " + Root.Instance.Character.GetExperienceToNextLevel() + " " + DIContainer.LocaService.Tr("txt_abbr_experience");
		Game.RunUntil(() => ((List<TMPro.TextMeshProUGUI>)SceneData.GetField(progress, "m_txtXP"))[0].text == xp, 600);
		Assert.Equal(xp, ((List<TMPro.TextMeshProUGUI>)SceneData.GetField(progress, "m_txtXP"))[0].text);
		Assert.Equal(string.Format(DIContainer.LocaService.Tr("generic_txt_levelnumber"), level + 1), ((TMPro.TextMeshProUGUI[])SceneData.GetField(progress, "m_txtLevel"))[0].text);
		result.GoBackToCamp();
		BattleTests.RunUntilShown("Popup_LevelUp");
		LevelUpPopupUIScene popup = Root.Instance.Registry.GetMonoBehaviour<LevelUpPopupUIScene>();
		Assert.Equal((level + 1).ToString(), CampTests.Text(popup, "m_levelText"));
		popup.CloseLevelupPopup();
		BattleTests.RunUntilShown("Menu_Camp");
		Assert.Equal(level + 1, Root.Instance.Character.GetCurrentLevel());
		Assert.Equal((level + 1).ToString(), CampTests.Text(Root.Instance.Registry.GetMonoBehaviour<ResourcesUIElement>(), "m_playerLevelText"));
	}
}
