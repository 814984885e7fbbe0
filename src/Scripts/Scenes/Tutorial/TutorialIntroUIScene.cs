/*
 * Runs the tutorial intro screen and then starts the scripted tutorial battle. Start fills the
 * intro texts. OnIntroFinished switches the music and gives the loading scene an action that
 * starts the LoadBattleScene coroutine. That coroutine preloads effects, switches to the battle
 * main state, builds a fixed tutorial hero in InitilizeBattleSetupData and loads the Battleground
 * scene. When that scene finishes loading, its callback equips the hero, spawns enemies, places
 * the hero on the battlefield and shows the combat UI.
 */
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using SAC.Shared.Services.UnitAttributeSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialIntroUIScene : BaseUIScene
{
	[SerializeField]
	private List<TextMeshProUGUI> m_tutorialIntroTexts;

	private List<CharacterSetupElement> m_characterSetup;

	private CharacterData m_tutorialCharacterData;

	/// <summary>
	/// This one id is used for effect preloading, for Gamestate.CurrentStageId and for the enemy
	/// setup, which keeps all three consistent.
	/// </summary>
	private string m_tutorialStageId = "Stage_c0_1_tutorial";

	private CharacterSlotHandler m_characterSlotHandler
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<CharacterSlotHandler>();
		}
	}

	private Battlefield m_battlefield
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<Battlefield>();
		}
	}

	private EnemyFactory m_enemyFactory
	{
		get
		{
			return m_root.Registry.GetMonoBehaviour<EnemyFactory>();
		}
	}

	private LoadingUIScene m_loadingUiScene
	{
		get
		{
			// Returns null when Root is missing or destroyed, instead of reaching into its
			// registry.
			if (!(m_root != null))
			{
				return null;
			}
			return m_root.Registry.GetMonoBehaviour<LoadingUIScene>();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		m_root.Registry.AddMonoBehaviour(this);
	}

	protected override void Start()
	{
		base.Start();
		// Keys are numbered from 01, so the first text gets tutorial_intro_01 and the second gets
		// tutorial_intro_02; the order of the list in the inspector decides which line each text
		// shows.
		for (int i = 0; i < m_tutorialIntroTexts.Count; i++)
		{
			m_tutorialIntroTexts[i].text = DIContainer.LocaService.Tr(string.Format("tutorial_intro_0{0}", i + 1));
		}
	}

	public void OnIntroFinished()
	{
		m_root.AudioManager.StopAllSounds();
		m_root.AudioManager.PlayFromAsset("Mus_Battle");
		m_loadingUiScene.SetLoadingActions(m_root.AudioManager.MuteAmbient, delegate
		{
			StartCoroutine(LoadBattleScene());
		}, null, delegate
		{
			m_root.AudioManager.FadeAmbientVolumeOverTime(1f);
		}, showLoadingUi: true, LoadingScreenType.Battle);
	}

	public void FadeOutAndStopMusic(float fadeOutDuration)
	{
		m_root.AudioManager.FadeOutAndStopMusic(fadeOutDuration);
	}

	private void InitilizeBattleSetupData()
	{
		// The hero is built entirely in code. The ids in Inventory are the same strings used in
		// EquippedItems and EquippedSkills, so renaming one means renaming the other.
		m_tutorialCharacterData = new CharacterData
		{
			Level = 10,
			CharacterId = "Seraphim_Tutorial",
			EquippedItems = new Dictionary<InventorySubType, string>
			{
				{
					InventorySubType.MainHand,
					"tutorialWeapon"
				},
				{
					InventorySubType.Potion,
					"tutorialPotion"
				}
			},
			Inventory = new List<InventoryData>
			{
				new InventoryData
				{
					Id = "tutorialWeapon",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("MainHand_Seraphim_182_L1_R1").DatabaseId,
					Subtype = 1,
					Type = 1,
					Value = 40,
					WeaponSkill = 2027
				},
				new InventoryData
				{
					Id = "tutorialPotion",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("Equipment_Potion_Health").DatabaseId,
					Subtype = 9,
					Type = 4,
					Value = 1
				},
				new InventoryData
				{
					Id = "HolySmite",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("SkillHeroSeraphimHolySmite").DatabaseId,
					Subtype = 15,
					Type = 5,
					Value = 1
				},
				new InventoryData
				{
					Id = "RighteousLeap",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("SkillHeroSeraphimRighteousLeap").DatabaseId,
					Subtype = 15,
					Type = 5,
					Value = 1
				},
				new InventoryData
				{
					Id = "RayOfLight",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("SkillHeroSeraphimRayOfLight").DatabaseId,
					Subtype = 15,
					Type = 5,
					Value = 1
				},
				new InventoryData
				{
					Id = "Consecrate",
					Name = DIContainer.BalancingProvider.GetBalancingData<NamesBalancingData>("SkillHeroSeraphimConsecrate").DatabaseId,
					Subtype = 15,
					Type = 5,
					Value = 1
				}
			},
			EquippedSkills = new Dictionary<SkillSlot, string>
			{
				{
					SkillSlot.Slot1,
					"HolySmite"
				},
				{
					SkillSlot.Slot2,
					"RighteousLeap"
				},
				{
					SkillSlot.Slot3,
					"RayOfLight"
				},
				{
					SkillSlot.Slot4,
					"Consecrate"
				}
			}
		};
	}

	private IEnumerator LoadBattleScene()
	{
		// Waits for effect preloading to finish before switching the UI state, so the battle is
		// not set up while its effects are still loading.
		yield return StartCoroutine(DIContainer.FxPreloader.PreloadEffects(new List<string>
		{
			"Seraphim"
		}, m_tutorialStageId));
		m_root.SACUiLoader.SwitchUiMainState(UIMainState.Battle, delegate
		{
			// The setup data must exist before the scene load callback runs, because
			// OnLoadingBattlefieldFinished reads m_tutorialCharacterData.
			InitilizeBattleSetupData();
			m_root.Gamestate.CurrentStageId = m_tutorialStageId;
			m_root.SceneLoader.LoadScene("Battleground", OnLoadingBattlefieldFinished);
		});
	}

	private void OnLoadingBattlefieldFinished()
	{
		// Does nothing if Root no longer exists when the scene finishes loading. A failed
		// character selection is also ignored, and the loading screen is not hidden here in that
		// case.
		if (!(m_root == null))
		{
			m_root.SetSelectedCharacter(m_tutorialCharacterData, delegate(bool success, List<InventoryData> inventory)
			{
				if (success)
				{
					// The tutorial inventory is installed before the inventory controller is
					// attached and before GetAllDataUnsorted reads it for the character setup.
					m_root.SetInventory(m_tutorialCharacterData.Inventory);
					m_root.Character.SetInventoryController(m_root.Inventory);
					m_characterSlotHandler.Initialize(null, "Hero_Seraphim_Tutorial");
					m_enemyFactory.GenerateEnemySetup(m_tutorialStageId);
					// Three battlefield slots, with the hero in the middle one and the outer two
					// left empty.
					m_characterSetup = new List<CharacterSetupElement>
					{
						null,
						new CharacterSetupElement(m_tutorialCharacterData.CharacterId, 10, m_tutorialCharacterData.EquippedItems, m_tutorialCharacterData.EquippedSkills, m_tutorialCharacterData.EquippedSpirits, m_root.Inventory.GetAllDataUnsorted()),
						null
					};
					m_battlefield.InitializeCharacters(m_characterSetup);
					GEUnit playerGeUnit = m_battlefield.PlayerGeUnit;
					if ((bool)playerGeUnit && playerGeUnit.IsInitialized)
					{
						// Starts the hero at half health, so a max of 200 becomes 100; this is
						// skipped if the player unit is missing or not yet initialized.
						playerGeUnit.Stats.CurrentHealth = playerGeUnit.Stats.MaxHealth / 2f;
					}
					m_uiRoot.SwitchUiState("Menu_Combat", m_loadingUiScene.HideLoadingScreen);
				}
			});
		}
	}
}
