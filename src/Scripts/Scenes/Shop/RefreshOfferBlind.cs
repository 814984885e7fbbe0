/*
 * Shows one refill offer inside a refresh popup: how many refills are left today, what the refill
 * gives and the buy button. Initialize works out the remaining refills, from a once-a-day ad rule
 * or from the VIP count passed in. It then fills the refill icon and amount, and sets up the
 * purchase button once the object is enabled. Loot balancing data loaded in Initialize is also
 * used later for the icon and amount of currency-type offers.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using SAC.Shared.Enums;
using SAC.Shared.BalancingData;

public class RefreshOfferBlind : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI m_refillsText;
    [SerializeField]
    private Color m_refillUsedColor;
    [SerializeField]
    private Image m_refillImage;
    [SerializeField]
    private TextMeshProUGUI m_refillAmountText;
    [SerializeField]
    private TextMeshProUGUI m_buyButtonPriceAmount;
	[SerializeField]
	private TextMeshProUGUI m_freeText;
    [SerializeField]
    private Image m_buyButtonPriceImage;
    [SerializeField]
    private AnimatedButton m_buyButton;
	[SerializeField]
	private GameObject m_adIcon;

    private RefreshPopupUIScene.RefreshOfferData m_refreshOfferData;
    private LootBalancingData m_lootBalancingData;
    /// <summary>
    /// Holds the text colour set in the scene, captured in Awake, so the text can go back to it
    /// after showing the used-up colour.
    /// </summary>
    private Color m_refillStartColor;

    private Root m_root { get { return Root.Instance; } }

    void Awake()
    {
        m_refillStartColor = m_refillsText.color;
    }

    public void Initialize(RefreshPopupUIScene.RefreshOfferData refreshOfferData, int vipRefillAmountLeft, RefreshPopupUIScene.RefreshPopupType refreshPopupType)
    {
        m_refreshOfferData = refreshOfferData;

        if(refreshPopupType == RefreshPopupUIScene.RefreshPopupType.Stamina || refreshPopupType == RefreshPopupUIScene.RefreshPopupType.SkillPoints || refreshPopupType == RefreshPopupUIScene.RefreshPopupType.Gold)
        {
            // Stamina, skill point and gold offers give loot, so the loot entry named by the
            // offer's currency content is loaded. If it is missing, nothing in the blind is
            // updated.
            m_lootBalancingData = DIContainer.BalancingProvider.GetBalancingData<LootBalancingData>(refreshOfferData.ShopOfferBalancingData.CurrencyOfferContent);
            if(m_lootBalancingData == null)
            {
                return;
            }
        }

		int refillsLeft = 0;
		// An ad offer gives at most one refill per day: 1 if it was last used on a different day
		// than now, otherwise 0.
		if (refreshOfferData.IsAdOffer)
		{
			DateTime lastTimeUsed;
			if (refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedStageTries)
			{
				// Stage-try ad use is stored per offer and difficulty, under the offer name
				// followed by the current difficulty, as a timestamp string. If the entry is
				// missing or does not parse, the timestamp is 0.
				string timestampOfLastTimeAdWatched = DIContainer.StorageService.GetString(refreshOfferData.ShopOfferBalancingData.NameId + m_root.Gamestate.CurrentDifficulty, "0");
				long timestampAsLong = 0;
				long.TryParse(timestampOfLastTimeAdWatched, out timestampAsLong);
				lastTimeUsed = DIContainer.TimingService.GetDateTimeFromTimestamp(timestampAsLong);
			}
			else
			{
				// Other ad offers take their last use from the time the character last bought that
				// offer.
				lastTimeUsed = DIContainer.TimingService.GetDateTimeFromTimestamp(m_root.Character.GetLastTimeItemBought(refreshOfferData.ShopOfferBalancingData.NameId));
			}

	        DateTime currentTime = DIContainer.TimingService.GetPresentTime();
	        if (!DIContainer.TimingService.IsSameDay(lastTimeUsed, currentTime))
	        {
				refillsLeft = 1;
	        }
		}
		else
		{
			refillsLeft = vipRefillAmountLeft;
		}

        m_refillsText.text = string.Format(DIContainer.LocaService.Tr("txt_refills_left"), refillsLeft);
        // Zero or fewer refills switches the text to the used-up colour. Any positive count
        // restores the original colour.
        m_refillsText.color = refillsLeft <= 0 ? m_refillUsedColor : m_refillStartColor;

		IntializeRefillTypeDisplay(refreshPopupType, refreshOfferData.IsAdOffer);
        // The purchase button is set up only once the object is enabled. The lambda keeps the
        // refill count and ad flag from this call.
        m_root.WaitForGameObjectEnabled(gameObject, () => { IntializePurchaseButton(refillsLeft > 0 , refreshOfferData.IsAdOffer); });
    }

    private void IntializeRefillTypeDisplay(RefreshPopupUIScene.RefreshPopupType refreshPopupType, bool isAdOffer)
    {
        Sprite refillSprite = null;
        int refillAmount = 0;
        // Refill amount by type: dungeon, PvP and stage tries give 1 for an ad and the balancing
        // Chances otherwise, and loot offers give the loot Value. If a lookup fails, the amount
        // stays 0.
        if (refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedDungeonTries)
        {
			DungeonBalancingData dungeonData;
			if (DIContainer.BalancingProvider.TryGetBalancingData(m_root.Gamestate.CurrentDungeonId, out dungeonData))
			{
				refillAmount = isAdOffer ? 1 : dungeonData.Chances;
			}
		}
		else if (refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedPvpTries) {
			StageBalancingData pvpStageBalancingData;
			if (DIContainer.BalancingProvider.TryGetBalancingData("Stage_PvP", out pvpStageBalancingData))
			{
				refillAmount = !isAdOffer && pvpStageBalancingData != null ? pvpStageBalancingData.Chances : 1;
			}
		}
        else if(refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedStageTries)
        {
			StageBalancingData adStageBalancingData;
			if (DIContainer.BalancingProvider.TryGetBalancingData(m_root.Gamestate.CurrentStageId, out adStageBalancingData))
			{
				refillAmount = !isAdOffer && adStageBalancingData != null ? adStageBalancingData.Chances : 1;
			}
        }
        else
        {
            refillAmount = m_lootBalancingData.Value;
        }

        string refillSpriteIdent = String.Empty;
        if(refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedStageTries)
        {
            // Stage tries use a sprite per difficulty, named "Stage_" followed by the current
            // difficulty.
            refillSpriteIdent = string.Concat("Stage_", m_root.Gamestate.CurrentDifficulty);
        }
		else if (refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedDungeonTries || refreshPopupType == RefreshPopupUIScene.RefreshPopupType.LimitedPvpTries) {
            // Uses the enum name, for example "Icon_LimitedPvpTries".
            refillSpriteIdent = "Icon_" + refreshPopupType;
        }
        else
        {
            string infoPopupSpriteName = "Icon_" + m_lootBalancingData.InventorySubType;
            infoPopupSpriteName += isAdOffer ? "_Large" : String.Empty;
            // Loot sprite names: an ad offer gives "Icon_<subtype>_Large". A non-ad offer gives
            // "Icon_SkillPointsRefill_Large" for skill points and "Icon_<subtype>_Large" for
            // anything else, for example "Icon_SoftCurrency_Large".
            string refreshOfferSpriteName = !isAdOffer ? (m_lootBalancingData.InventorySubType == InventorySubType.SkillPoints ? "Refill_Large" : "_Large") : string.Empty;
            refillSpriteIdent = infoPopupSpriteName + refreshOfferSpriteName;
        }

        // If no sprite has that name, the image keeps its previous sprite, and only the amount
        // text below is updated.
        if (m_root.SpriteAssignment.TryGetSprite(refillSpriteIdent, out refillSprite))
        {
            m_refillImage.sprite = refillSprite;
            m_refillImage.SetNativeSize();
        }

        // For example, a refill amount of 5 shows as "+ 5".
        m_refillAmountText.text = "+ " + refillAmount;
    }

    private void IntializePurchaseButton(bool buttonInteractable, bool isAdOffer)
    {
        Sprite priceCurrencySprite = null;
		// The currency icon appears only for paid offers whose price currency has an
		// "Icon_<currency>" sprite. In every other case it is hidden.
		if (!isAdOffer)
		{
			if (m_root.SpriteAssignment.TryGetSprite("Icon_" + m_refreshOfferData.ShopOfferBalancingData.Price.Key, out priceCurrencySprite))
			{
				m_buyButtonPriceImage.gameObject.SetActive(true);
				m_buyButtonPriceImage.sprite = priceCurrencySprite;
				m_buyButtonPriceImage.SetNativeSize();
			}
			else
			{
				m_buyButtonPriceImage.gameObject.SetActive(false);
			}
		}
		else
		{
            m_buyButtonPriceImage.gameObject.SetActive(false);
        }

		if(m_buyButton != null)
		{
			m_buyButton.interactable = buttonInteractable;
		}

		if(m_adIcon != null)
		{
			m_adIcon.SetActive(isAdOffer);
		}

        // The shown price is rounded down before formatting, so 49.9 appears as 49.
        float priceValue = Mathf.Floor(m_refreshOfferData.Price.Value);
        m_buyButtonPriceAmount.text = DIContainer.FormattingHelper.FormatNumberToDK((int)priceValue);

		// When there is a free label, ad offers show it in place of the price amount. Without it,
		// the amount stays visible for ad offers too.
		if(m_freeText != null)
		{
			m_freeText.gameObject.SetActive(isAdOffer);
			m_buyButtonPriceAmount.gameObject.SetActive(!isAdOffer);
		}
    }
}
