/*
 * Answers stage questions for the current character: tries left today, the localized stage name,
 * the stage number parsed from NameId, chapter maptile ids, full stage ids, and whether a stage is
 * unlocked. It reads character progress from Root and balancing data from
 * DIContainer.BalancingProvider. A stage counts as unlocked if it has map progress or if the stage
 * before it, in the same difficulty, has stars. RefillStageChances buys the "ResetLimitedTries"
 * shop offer after a currency check and refreshes the battle preparation scene when the purchase
 * call answers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Chimera.Library.Components.DotNet;
using SAC.Shared.BalancingData;
using SAC.Shared.DTO.Shop;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;

public class StageDataController
{
    /// <summary>
    /// NameId of the shop offer used by both GetStageRefillShopOffer and RefillStageChances.
    /// </summary>
    private readonly string m_limitTryResetShopOfferNameId = "ResetLimitedTries";

    private Root m_root
    {
        get { return Root.Instance; }
    }

    private BattlePreparationUIScene m_battlePreparationUiScene
    {
        get { return this.m_root.Registry.GetMonoBehaviour<BattlePreparationUIScene>(); }
    }

    /// <summary>
    ///     Gets the stage tries left for today.
    /// </summary>
    /// <returns>The stage tries left for today.</returns>
    public int GetStageTriesLeftForToday(StageBalancingData stageBalancingData)
    {
        if (stageBalancingData.Chances < 1)
        {
            return 1; //Handle infinite chances as a chance from 1 to save triple condition checks
        }

        int triesLeftForToday = stageBalancingData.Chances;
        CharacterStatsData charStatsData = this.m_root.Character.GetFullCharacterData().CharacterStatsData;

        StageStatsData stageStatsData = null;
        // Without a progress entry for the stage, all Chances are left.
        if (charStatsData.MapProgress != null && charStatsData.MapProgress.TryGetValue(stageBalancingData.NameId, out stageStatsData) && stageStatsData != null)
        {
            // Example: Chances 3 and 1 try today leaves 2; the result goes below zero if tries
            // today exceed Chances.
            triesLeftForToday = stageBalancingData.Chances - stageStatsData.NumberOfTriesToday;
        }

        return triesLeftForToday;
    }

    /// <summary>
    ///     Gets the stage refill shop offer.
    /// </summary>
    /// <returns>The stage refill shop offer.</returns>
    public ShopOfferBalancingData GetStageRefillShopOffer()
    {
        return DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>(this.m_limitTryResetShopOfferNameId);
    }

    /// <summary>
    ///     Gets the localized stage name.
    /// </summary>
    /// <returns>The localized stage name.</returns>
    public string GetLocalizedStageName(StageBalancingData stageBalancingData)
    {
        string stageName = string.Empty;

        ChapterBalancingData chapterBalancingData = DIContainer.BalancingProvider.GetBalancingData<ChapterBalancingData>(stageBalancingData.Chapter.ToString());

        if (chapterBalancingData != null)
        {
            // Translated chapter name, a space, and the translation of "generic_romannumber_" plus
            // the stage number; stage number 4 uses the key "generic_romannumber_4". A missing
            // chapter gives an empty string.
            stageName = DIContainer.LocaService.Tr(chapterBalancingData.LocaId) + " " + DIContainer.LocaService.Tr("generic_romannumber_" + this.GetStageNumber(stageBalancingData));
        }

        return stageName;
    }

    /// <summary>
    ///     Gets the stage number.
    /// </summary>
    /// <returns>The stage number.</returns>
    public int GetStageNumber(StageBalancingData stageBalancingData)
    {
        // Takes the third underscore-separated part of NameId; for example, "a_b_12" gives 12.
        // Fewer than three parts, or a part that does not parse, gives 0, since TryParse sets 0 on
        // failure.
        string[] splittedString = stageBalancingData.NameId.Split('_');
        int stageNumber = 0;

        if (splittedString.Length >= 3)
        {
            int.TryParse(splittedString[2], out stageNumber);
        }

        return stageNumber;
    }

    /// <summary>
    /// Reads the needed maptile id from the chapter balancing data
    /// </summary>
    /// <returns>The mapped maptile id</returns>
    /// <param name="chapterId">Chapter id.</param>
    public int GetMappointIdFromChapterId(int chapterId)
    {
        int maptileId = 0;

        ChapterBalancingData chapterBalancingData;
        // A chapter with no balancing entry gives 0.
        if (DIContainer.BalancingProvider.TryGetBalancingData<ChapterBalancingData>(chapterId.ToString(CultureInfo.InvariantCulture), out chapterBalancingData))
        {
            maptileId = chapterBalancingData.MaptileId;
        }

        return maptileId;
    }

    /// <summary>
    ///     Gets the full name of the stage.
    /// </summary>
    /// <returns>The full stage identifier.</returns>
    /// <param name="shortStageId">Short stage identifier.</param>
    /// <param name="difficulty">Optional difficulty, defaults to the current difficulty in gamestate controller.</param>
    public string GetFullStageId(string shortStageId, ChapterDifficulty difficulty = ChapterDifficulty.None)
    {
        // None falls back to the current gamestate difficulty; the enum name is lowercased, so
        // "12" with Hard gives "Stage_12_hard".
        if (difficulty == ChapterDifficulty.None)
        {
            difficulty = this.m_root.Gamestate.CurrentDifficulty;
        }

        return string.Format("Stage_{0}_{1}", shortStageId, difficulty.ToString().ToLower());
    }

    /// <summary>
    ///     Returns, if the stage is unlocked
    /// </summary>
    /// <returns><c>true</c>, if stage is unlocked, <c>false</c> otherwise.</returns>
    /// <param name="stageBalancingData">StageBalancingData, contains all relevant information</param>
    public bool IsStageUnlocked(StageBalancingData stageBalancingData)
    {
        // Any MapProgress entry for the stage unlocks it. Without one, the previous stage must
        // have at least one star. The first stage in the ordering has no previous stage, so it
        // needs a progress entry.
        CharacterData characterData = this.m_root.Character.GetFullCharacterData();

        if (characterData.CharacterStatsData.MapProgress != null && characterData.CharacterStatsData.MapProgress.ContainsKey(stageBalancingData.NameId))
        {
            return true;
        }

        return this.WasStageCompletedBefore(this.GetPreviousStageFromDifficulty(stageBalancingData), characterData.CharacterStatsData);
    }

    /// <summary>
    /// Keeps stages of the same difficulty in this chapter or the one before and sorts them by
    /// chapter and then StageNumber. It returns the entry just before the given stage, so the first
    /// stage of chapter 2 gets the last stage of chapter 1. It returns null when the stage is first
    /// in the list or not found.
    /// </summary>
    private StageBalancingData GetPreviousStageFromDifficulty(StageBalancingData stageBalancingData)
    {
        StageBalancingData previousStageBalancingData = null;
        List<StageBalancingData> difficultStageBalancingDataList = DIContainer.BalancingProvider.GetBalancingDataProvider<StageBalancingData>().GetBalancingDataList();

        difficultStageBalancingDataList = difficultStageBalancingDataList.FindAll(stageBalancing => stageBalancing.Difficulty == stageBalancingData.Difficulty && (stageBalancing.Chapter == stageBalancingData.Chapter || stageBalancing.Chapter == stageBalancingData.Chapter - 1));
        difficultStageBalancingDataList.Sort((left, right) =>
        {
            int compare = left.Chapter.CompareTo(right.Chapter);

            if (compare == 0) compare = left.StageNumber.CompareTo(right.StageNumber);

            return compare;
        });

        int stageIndex = difficultStageBalancingDataList.FindIndex(stageBalancing => stageBalancing.NameId == stageBalancingData.NameId);

        if (stageIndex > 0)
        {
            previousStageBalancingData = difficultStageBalancingDataList[stageIndex - 1];
        }
        return previousStageBalancingData;
    }

    private bool WasStageCompletedBefore(StageBalancingData stageBalancingData, CharacterStatsData characterStatsData)
    {
        if (stageBalancingData == null)
        {
            return false;
        }

        StageStatsData stageStatsData = null;
        int numberOfStars = 0;

        // Stars are read for the stage's own difficulty; a stage entry without a stars dictionary,
        // or with no entry for that difficulty, leaves 0 and so counts as not completed.
        if (characterStatsData.MapProgress != null && characterStatsData.MapProgress.TryGetValue(stageBalancingData.NameId, out stageStatsData))
        {
            if (stageStatsData.StarsByChapterDifficulty != null)
            {
                stageStatsData.StarsByChapterDifficulty.TryGetValue(stageBalancingData.Difficulty, out numberOfStars);
            }
        }

        return stageStatsData != null && numberOfStars > 0;
    }

    private bool IsChapterDifficultyUnlocked(ChapterDifficulty chapterDifficulty)
    {
        return this.m_root.Character.GetFullCharacterData().UnlockedFeatures.Contains(this.GetDifficultyFeatureType(chapterDifficulty));
    }

    /// <summary>
    /// Hard maps to Hell and VeryHard to Hell2; every other value, None included, maps to Hardmode.
    /// </summary>
    public FeatureType GetDifficultyFeatureType(ChapterDifficulty chapterDifficulty)
    {
        FeatureType difficultyFeature = FeatureType.Hardmode;

        switch (chapterDifficulty)
        {
            case ChapterDifficulty.Hard:
                difficultyFeature = FeatureType.Hell;
                break;

            case ChapterDifficulty.VeryHard:
                difficultyFeature = FeatureType.Hell2;
                break;
        }

        return difficultyFeature;
    }


    public void RefillStageChances(StageBalancingData stageBalancingData)
    {
        // No refill offer in balancing data means nothing happens.
        ShopOfferBalancingData shopOfferBalancingData = DIContainer.BalancingProvider.GetBalancingData<ShopOfferBalancingData>(this.m_limitTryResetShopOfferNameId);
        if (shopOfferBalancingData == null)
        {
            return;
        }

        float totalHC;
        // When currency is short, the missing-currency popup gets the total from the out value and
        // the "Menu_BattlePreparation" context; no purchase is made.
        if (!ControllerContainer.ShopData.HasPlayerEnoughCurrency(shopOfferBalancingData.Price, out totalHC))
        {
            DIContainer.PopupService.DisplayMissingCurrencyPopup(shopOfferBalancingData.Price, totalHC, DIContainer.LocaService.Tr("refresh_offer_chances_name"), "Menu_BattlePreparation");
        }
        else
        {
            // One entry per function trigger on the offer, keyed by the key
            // GetFunctionTriggerParameter returns; Dictionary.Add throws if two triggers yield the
            // same key.
            Dictionary<FunctionTriggerType, string[]> functionTriggers = new Dictionary<FunctionTriggerType, string[]>();
            for (int functionTriggerTypeIndex = 0; functionTriggerTypeIndex < shopOfferBalancingData.FunctionTriggers.Count; functionTriggerTypeIndex++)
            {
                FunctionTriggerType functionTriggerType = shopOfferBalancingData.FunctionTriggers[functionTriggerTypeIndex];
                KeyValuePair<FunctionTriggerType, string[]> functionData = ControllerContainer.ShopData.GetFunctionTriggerParameter(functionTriggerType);

                functionTriggers.Add(functionData.Key, functionData.Value);
            }

            ControllerContainer.ShopData.BuyShopOffer(shopOfferBalancingData.NameId, this.OnRefillStageChancesResponse, functionTriggers);
        }
    }

    /// <summary>
    /// Refreshes cost and tries whether or not the purchase succeeded, and skips the refresh when
    /// the registry returns no battle preparation scene.
    /// </summary>
    private void OnRefillStageChancesResponse(bool successful)
    {
        if (this.m_battlePreparationUiScene != null)
        {
            this.m_battlePreparationUiScene.InitializeObjectiveCostAndTries();
        }
    }
}
