/*
 * Drives the ultimate skill button and its charge bar. Initialize loads a grey and a full icon for
 * the equipped ultimate, empties the bar and subscribes RefreshUltibar to the hero's ultiload
 * changes. RefreshUltiButton switches between the two icons and toggles interactability from
 * readiness, cooldown and the wave wait. QueueUlti and DequeueUlti show and hide the queue marker,
 * and DequeueUlti is registered on the hero as the callback.
 */
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using UnityEngine.UI;

public class UltimateSkillButtonBlind : MonoBehaviour
{
	#region SerializeFields

	[SerializeField]
	private Image m_UltiSkillImage;

	[SerializeField]
	private Image m_UltiCooldownImage;

	[SerializeField]
	private AnimatedButton m_UltiSkillButton;

	[SerializeField]
	private GameObject m_ultiQueueIndicator;

	[SerializeField]
	private Image m_ultimateBar;

	[SerializeField]
	private GameObject m_ultimateGlow;

	[SerializeField]
	public ParticleSystem m_ultimateEffect;

	#endregion SerializeFields

	/// <summary>
	/// These look up Root and the registry on every access rather than caching them.
	/// </summary>
	private Root m_root => Root.Instance;

	private CoreGameplay m_coreGameplay => m_root.Registry.GetMonoBehaviour<CoreGameplay>();

	private SACAssetProvider m_assetProvider => m_root.Registry.GetMonoBehaviour<SACAssetProvider>();

	private Sprite m_UltiGreySprite;
	private Sprite m_UltiFullSprite;
	private bool m_isShowingUltiFull;

	public void Initialize()
	{
		InventoryData equippedSkill = m_root.Character.GetEquippedSkill(SkillSlot.Ultimate);
		if (equippedSkill != null)
		{
			string skillNameId = DIContainer.BalancingProvider.DatabaseIdToNameId(equippedSkill.Name);
			SkillBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(skillNameId);
			if (balancingData != null)
			{
				m_UltiGreySprite = null;
				if (m_assetProvider.TryGetInterfaceSprite(balancingData.IconName + "_Grey", out m_UltiGreySprite))
				{
					m_UltiSkillImage.sprite = m_UltiGreySprite;
				}
				m_UltiFullSprite = null;
				m_assetProvider.TryGetInterfaceSprite(balancingData.IconName, out m_UltiFullSprite);
			}
		}
		m_ultimateBar.fillAmount = 0f;
		RefreshUltibar(0f, 0f, false);
		// Removing before adding keeps repeated Initialize calls from subscribing twice.
		m_coreGameplay.Hero.Stats.OnCurrentUltiloadAmountChange -= RefreshUltibar;
		m_coreGameplay.Hero.Stats.OnCurrentUltiloadAmountChange += RefreshUltibar;
	}

	/// <summary>
	/// The bar fills as the load over 1000, clamped to 0 to 1: 500 gives 0.5 and 1200 gives 1. The
	/// glow shows only at exactly 1000 and when not blocked.
	/// </summary>
	public void RefreshUltibar(float amountBefore, float amountAfter, bool blocked)
	{
		m_ultimateBar.fillAmount = Mathf.Clamp(amountAfter / 1000f, 0f, 1f);
		if (m_ultimateGlow != null)
		{
			m_ultimateGlow.SetActive(!blocked && amountAfter == 1000f);
		}
	}

	public void PlayActivationPfxEffect()
	{
		if (m_ultimateEffect != null)
		{
			m_ultimateEffect.Play();
		}
	}

	public void RefreshUltiButton()
	{
		if (m_UltiCooldownImage != null)
		{
			m_UltiCooldownImage.fillAmount = m_coreGameplay.Hero.GetHeroSkillCooldownState(SkillSlot.Ultimate);
		}
		float heroSkillCooldownState = m_coreGameplay.Hero.GetHeroSkillCooldownState(SkillSlot.Ultimate);
		// The grey icon is set only when the button goes from interactable to not while the
		// ultimate is not ready. A cooldown or wave wait alone keeps the current icon.
		if (m_root.Gamestate.IsWaitingForNextWave || !m_coreGameplay.Hero.UltimateReady() || heroSkillCooldownState > 0f)
		{
			if (m_UltiSkillButton.interactable)
			{
				if (!m_coreGameplay.Hero.UltimateReady())
				{
					m_UltiSkillImage.sprite = m_UltiGreySprite;
					m_isShowingUltiFull = false;
				}
				m_UltiSkillButton.interactable = false;
			}
		}
		else if (!m_UltiSkillButton.interactable)
		{
			m_UltiSkillButton.interactable = true;
		}
		// m_isShowingUltiFull stops the full sprite from being set again on every call once it is
		// shown.
		if (!m_isShowingUltiFull && m_coreGameplay.Hero.UltimateReady())
		{
			m_UltiSkillImage.sprite = m_UltiFullSprite;
			m_isShowingUltiFull = true;
		}
	}

	/// <summary>
	/// Shows the marker even when the hero is not initialized, in which case DequeueUlti was not
	/// registered to hide it.
	/// </summary>
	public void QueueUlti()
	{
		if (m_coreGameplay.Hero.IsInitialized)
		{
			m_coreGameplay.Hero.RegisterQueuedButtonCallback(DequeueUlti);
		}
		if (m_ultiQueueIndicator != null)
		{
			m_ultiQueueIndicator.SetActive(value: true);
		}
	}

	public void DequeueUlti()
	{
		if (m_ultiQueueIndicator != null)
		{
			m_ultiQueueIndicator.SetActive(value: false);
		}
	}
}
