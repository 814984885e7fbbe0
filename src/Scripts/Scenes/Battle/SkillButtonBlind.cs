/*
 * Drives one hero skill button in battle. Initialize resolves the skill's balancing data from its
 * database id and sets the icon, or shows the locked look when the id is negative. After that,
 * Update refreshes the cooldown fill, countdown text and interactability from the hero on every
 * frame. SetQueued shows a queued marker and registers SetUnqueued with the hero, so the marker is
 * hidden again through that callback.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillButtonBlind : MonoBehaviour
{
	#region SerializeFields

	[SerializeField]
	private Image m_skillImage;

	[SerializeField]
	private Image m_skillBody;

	[SerializeField]
	private Image m_skillFill;

	[SerializeField]
	private TextMeshProUGUI m_skillCooldownText;

	[SerializeField]
	private AnimatedButton m_skillButton;

	[SerializeField]
	private GameObject m_iconGameObject;

	[SerializeField]
	private GameObject m_queuedIndicator;

	[SerializeField]
	private GameObject m_lockedState;

	#endregion SerializeFields

	private SkillSlot m_skillType;
	private string m_skillName = string.Empty;
	private string m_skillIconName = string.Empty;

	private bool m_isInitialized;

	private Root m_root;
	private CoreGameplay m_coreGameplay;
	private SACAssetProvider m_assetProvider;
	private SkillBalancingData m_skillBalancingData;


	/// <summary>
	/// The button starts disabled until SetSkillImage or the per-frame update enables it.
	/// </summary>
	private void Awake()
	{
		m_root = Root.Instance;
		m_skillButton.interactable = false;
	}

	private void Update()
	{
		// Skipped until Initialize has run, because UpdateSkillBlind needs m_coreGameplay.
		if (!m_isInitialized)
		{
			return;
		}
		UpdateSkillBlind();
	}

	/// <summary>
	/// Does nothing when Root.Instance is null. A skillId of -1 gives an empty name, so no
	/// balancing data or icon name is loaded, and any negative id shows the locked state.
	/// </summary>
	public void Initialize(SkillSlot skillType, int skillId)
	{
		if (m_root == null)
		{
			return;
		}
		m_coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		m_skillType = skillType;
		m_skillName = (m_skillName = ((skillId == -1) ? string.Empty : DIContainer.BalancingProvider.DatabaseIdToNameId(skillId)));
		if (!string.IsNullOrEmpty(m_skillName))
		{
			m_skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(m_skillName);
		}
		if (m_skillBalancingData != null)
		{
			m_skillIconName = m_skillBalancingData.IconName;
		}
		// Passes the icon name, so an unresolved skill gives an empty name and SetSkillImage
		// changes nothing unless the skill is locked.
		SetSkillImage(m_skillIconName, skillId < 0);
		m_isInitialized = true;
	}

	private string GetFormattedSkillName(string skillName)
	{
		string[] removedWords = new string[4] { "Warrior", "Archer", "Skill", "Hero" };
		string formattedName = skillName;
		foreach (string removedWord in removedWords)
		{
			formattedName = formattedName.Replace(removedWord, string.Empty);
		}
		return formattedName;
	}

	/// <summary>
	/// A locked skill hides the icon and shows the locked overlay, and an empty name leaves
	/// everything as it was. The asset provider is fetched on first use.
	/// </summary>
	private void SetSkillImage(string skillName, bool lockedSkill)
	{
		if (lockedSkill)
		{
			m_lockedState.SetActive(value: true);
			m_skillImage.sprite = null;
			m_skillImage.enabled = false;
			m_skillBody.color = new Color(1f, 1f, 1f, 0.8f);
			return;
		}
		if (!string.IsNullOrEmpty(skillName))
		{
			if (m_assetProvider == null)
			{
				m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
			}
			m_lockedState.SetActive(value: false);
			m_iconGameObject.SetActive(value: true);
			m_skillFill.gameObject.SetActive(value: true);
			m_skillImage.enabled = true;
			m_skillBody.color = new Color(1f, 1f, 1f, 0.8f);
			// When the lookup fails the previous sprite stays, but the button is still made
			// interactable.
			if (m_assetProvider.TryGetInterfaceSprite(skillName, out var sprite))
			{
				m_skillImage.sprite = sprite;
			}
			m_skillButton.interactable = true;
		}
	}

	private void UpdateSkillBlind()
	{
		if (m_skillButton == null)
		{
			DebugLog.Error(GetType(), "Skill button has not been assigned!", gameObject);
			return;
		}
		// The cooldown state feeds the fill directly. The button is usable only when it is exactly
		// 0, outside the wave wait, and while the hero is not silenced.
		float heroSkillCooldownState = m_coreGameplay.Hero.GetHeroSkillCooldownState(m_skillType);
		m_skillFill.fillAmount = heroSkillCooldownState;
		bool interactable = !m_root.Gamestate.IsWaitingForNextWave && heroSkillCooldownState == 0f && !m_coreGameplay.Hero.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Silenced);
		m_skillButton.interactable = interactable;
		// Whole seconds left; the text is shown only when this is above zero.
		int heroSkillCooldownTimer = m_coreGameplay.Hero.GetHeroSkillCooldownTimer(m_skillType);
		if (heroSkillCooldownTimer > 0)
		{
			m_skillCooldownText.gameObject.SetActive(value: true);
			m_skillCooldownText.text = string.Empty + heroSkillCooldownTimer;
		}
		else
		{
			m_skillCooldownText.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Fetches CoreGameplay again, so it works even before Initialize. The hero callback is
	/// registered only if the hero is initialized, but the marker is shown either way.
	/// </summary>
	public void SetQueued()
	{
		m_coreGameplay = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
		if (m_coreGameplay.Hero.IsInitialized)
		{
			m_coreGameplay.Hero.RegisterQueuedButtonCallback(SetUnqueued);
		}
		if (m_queuedIndicator != null)
		{
			m_queuedIndicator.SetActive(value: true);
		}
	}

	private void SetUnqueued()
	{
		if (m_queuedIndicator != null)
		{
			m_queuedIndicator.SetActive(value: false);
		}
	}
}
