using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Models;


/// <summary>
/// Class used to display the stars, sage image and wonder stages singulars depending on the difficulty beeing used.
/// </summary>
///
public class StageDifficultyIcon : MonoBehaviour
{
    /// <summary>
    /// Class to assign the correct prefab for "difficult" as preview
    /// </summary>
    [System.Serializable]
    private class LootPreviewContainer
    {
        public GameObject m_LootParent;         //!< Needed to enable/disable the whole parent and not only the prefabs
        public GameObject m_LootPrefabContainer;//!< this gameObject gets the instatiated loot inside for main screen
        public GameObject m_BorderPrefabContainer;//!< this gameObject gets the instatiated border inside for main screen
    };

    [SerializeField]
    private Image m_difficultyImage;                                                //!< Sprite reference to the background of the stage Icon.
    [SerializeField]
    private Image m_bodyImage;                                                      //!< Sprite reference to the body of the stage Icon in case this stage has one.
    [SerializeField]
    private Image m_frameImage;                                                     //!< Sprite reference to the frame of the stage Icon in case this stage has one.
    [SerializeField]
    private TextMeshProUGUI m_txtDailyTries;                                        //!< Text object to display tries for stage
    [SerializeField]
    private List<Image> m_scoreStars;                                               //!< The list of score stars.
    [SerializeField]
    private Animator m_iconAnimator;                                                //!< Reference to the icons animator.
    [SerializeField]
    private AnimatedButton m_stageBtn;                                              //!< Reference to the stage animated button component
    [SerializeField]
    private GameObject m_markerRoot;                                                //!< Stage marker object root

    [SerializeField]
    private GameObject m_markerPoint;                                                //!< Stage marker point object that indicate a stage although peek mode is enabled

    [SerializeField]
    private ParticleSystem m_currentMarkerParticle;                                 //!< Particle effect for current stage

    [SerializeField]
    [Header("Loot preview")]
    private GameObject m_lootIconPrefab;                                                    //!< Prefab used to instantiate a loot icon for each visible stage icon
    [SerializeField]
    private GameObject m_borderPrefab;                                              //!< Prefab used to instantiate the border of the loot icon for each visible stage icon
    [SerializeField]
    private List<LootPreviewContainer> m_lootPreviewContainers;                     //!< To contain loot on the left or right of each icon stage

    private Sprite m_defaulBody;
    private Sprite m_defaultFrame;

    private int m_score;                                                            //!< Cached value of amount of stars for this stage.
    private string m_stageId = string.Empty;                                        //!< Cached stageId for this icon - used to update amount of stars whenever this is asked for.
    public bool m_newStage;                                                        //!< bool flag is used only for the current stage animation. Needs to be public because Stage marker need it
    private ChapterDifficulty m_difficulty;

    private int m_stageType = 0;

    private bool m_fadeOut = false;


    private LootController m_lootController;                                        //!< Loot controller for icon loot preview
    private LootPreviewContainer m_currentLootPreviewContainer;                     //!< current container with all three parent objects to determine on which side the loot shoudl appear

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private SpriteAssignment m_spriteAssignment
    {
        get
        {
            return m_root.SpriteAssignment;
        }
    }

    /// <summary>
    /// Returns the Score of this icon's stage.
    /// </summary>
    /// <value>The score.</value>
    public int Score
    {
        get
        {
            return m_score;
        }
    }

    /// <summary>
    /// Returns the Id of this icon's stage.
    /// </summary>
    /// <returns> The stage identifier. </returns>
    public string StageID
    {
        get
        {
            return m_stageId;
        }
    }
    public ChapterDifficulty Difficulty
    { get { return m_difficulty; } }

    public int StageType
    {
        get
        {
            return m_stageType;
        }
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    /// <param name="stageId">Stage identifier.</param>
    public void Initialize(string stageId, ChapterDifficulty difficulty, int stageType)
    {
        m_defaulBody = m_bodyImage.sprite;
        m_defaultFrame = m_frameImage.sprite;

        m_stageId = stageId;
        m_difficulty = difficulty;
        m_stageType = stageType;

        m_score = (m_root.Character != null) ? m_root.Character.GetStageScore(m_stageId, m_difficulty) : 0;

        if (m_difficulty == ChapterDifficulty.Normal || m_stageType == 0)
        {
            ShowMarker();
            InitializeLootPreview();
        }
        else
        {
            HideMarker();
        }

        UpdateState();
    }

    private void InitializeLootPreview()
    {
        if (m_lootController == null)
        {
            m_lootController = new LootController();
        }

        m_currentLootPreviewContainer = GetLootPreviewContainer(m_lootPreviewContainers);
        if ((m_currentLootPreviewContainer == null))
        {
            DebugLog.Error(GetType(), "Missing references for loot preview!");
            return;
        }

        CleanContainer(m_currentLootPreviewContainer.m_LootPrefabContainer);      // delete old preview
        CleanContainer(m_currentLootPreviewContainer.m_BorderPrefabContainer);

        // Create Preview for drop-able loot
        List<InventoryData> lootList = m_lootController.GetFourBestLoot(m_stageId, m_root.Inventory.GetAllDataUnsorted());

        foreach (InventoryData itemData in lootList)
        {
            // Instantiate dynamic loot and show the item_icon & border
            GameObject loot = InstantiateToParent(m_lootIconPrefab, m_currentLootPreviewContainer.m_LootPrefabContainer);

            if (loot != null)
            {
                var blindScript = loot.GetComponent<InventoryBlind>();

                if (blindScript != null)
                {
                    blindScript.Initialize(itemData, null);
                }
            }

            //border gameobject
            InstantiateToParent(m_borderPrefab, m_currentLootPreviewContainer.m_BorderPrefabContainer);
        }
    }

    private GameObject InstantiateToParent(GameObject prefab, GameObject parent)
    {
        GameObject obj = null;
        obj = GameObject.Instantiate(prefab);
        if (obj != null)
        {
            obj.transform.SetParent(parent.transform);
            obj.transform.localScale = Vector3.one;
        }

        return obj;
    }

    private void CleanContainer(GameObject container)
    {
        if (container == null)
        {
            return;
        }
        List<GameObject> garbageList = new List<GameObject>();
        foreach (Transform child in container.transform)
        {
            garbageList.Add(child.gameObject);
        }
        for (int i = 0; i < garbageList.Count; i++)
        {
            m_root.ReparentAndDestroy(garbageList[i]);
        }
    }

    /// <summary>
    /// Determine the prefab which has the most loots curr_LootPrefabContainer_pos < curr_LootPrefabContainer_size
    /// </summary>
    /// <returns>LootPreviewContainer l/r to determine on which side the loot gets instantiated</returns>
    private LootPreviewContainer GetLootPreviewContainer(List<LootPreviewContainer> containerList)
    {
        if (containerList == null || containerList.Count < 2 || containerList[1].m_LootParent == null)
        {
            return null;
        }

        RectTransform transLootPrefabContainerRight = containerList[1].m_LootParent.GetComponent<RectTransform>();
        RectTransform transStageIcon = gameObject.GetComponent<RectTransform>();

        if (transLootPrefabContainerRight == null || transStageIcon == null)
        {
            return null;
        }

        float screenWidth = 640f;

        if ((transStageIcon.localPosition.x
                + transLootPrefabContainerRight.localPosition.x
                + transLootPrefabContainerRight.rect.width) > screenWidth)
        {
            return containerList[0];
        }

        return containerList[1];
    }

    public void ShowLootPreview(bool show)
    {
        // The object is not parent (it's loot icon context) of the active stage marker and the loot preview is enabled
        if (m_currentLootPreviewContainer != null
            && m_currentLootPreviewContainer.m_LootParent != null
            && m_markerRoot.activeInHierarchy)
        {
            m_currentLootPreviewContainer.m_LootParent.SetActive(show);
        }
    }

    public void UpdateDifficultyIcon(ChapterDifficulty stageDifficulty)
    {
        m_difficulty = stageDifficulty;

        m_score = (m_root.Character != null) ? m_root.Character.GetStageScore(m_stageId, m_difficulty) : 0;

        UpdateState();

        Sprite currentDifficultySprite;
        if (m_spriteAssignment.TryGetSprite("Stage_" + stageDifficulty, out currentDifficultySprite))
        {
            m_difficultyImage.sprite = currentDifficultySprite;
        }
    }

    public void HideMarker()
    {
        if (m_markerRoot == null)
        {
            DebugLog.Error(GetType(), "MarkerRoot has not been assigned!");
            return;
        }

        m_markerPoint.gameObject.SetActive(false);
        m_markerRoot.gameObject.SetActive(false);
    }


    public void ShowMarker()
    {
        if (m_markerRoot == null)
        {
            DebugLog.Error(GetType(), "MarkerRoot has not been assigned!");
            return;
        }

        m_markerPoint.gameObject.SetActive(true);
        m_markerRoot.gameObject.SetActive(true);
    }

    public void EnableCurrentMarkerEffect()
    {
        if (m_currentMarkerParticle != null)
        {
            m_currentMarkerParticle.Play();
        }
    }

    /// <summary>
    /// Plays the spawn animation on this icon.
    /// </summary>
    public void PlaySpawn()
    {
        if (m_iconAnimator != null)
        {
            m_iconAnimator.SetTrigger("Spawn");
        }
        else
        {
            DebugLog.Error(GetType(), string.Format("No Animator assigned to {0} Icon", m_stageId));
        }
    }

    /// <summary>
    /// Plays the complete animation on this icon.
    /// </summary>
    public void PlayComplete()
    {
        if (m_iconAnimator != null)
        {
            m_fadeOut = true;
            StartCoroutine(PlayCompleteCoroutine());
        }
        else
        {
            DebugLog.Error(GetType(), string.Format("No Animator assigned to {0} Icon", m_stageId));
        }
    }

    public void SetComplete(bool value)
    {
        if (m_iconAnimator != null)
        {
            StartCoroutine(SetAnimatorCompleted(value));
        }
        else
        {
            DebugLog.Error(GetType(), string.Format("No Animator assigned to {0} Icon", m_stageId));
        }
    }

    IEnumerator PlayCompleteCoroutine()
    {
        StartCoroutine(SetAnimatorCompleted(false));

        if (!m_iconAnimator.isInitialized)
        {
            yield return null;
        }

        m_iconAnimator.SetTrigger("Complete");
    }

    /// <summary>
    /// Updates the state of the visuals on this icon.
    /// </summary>
    public void UpdateState()
    {
        if (m_stageId == string.Empty)
        {
            return;
        }

        // Show the amount of star achieved
        for (int i = 0; i < m_scoreStars.Count; i++)
        {
            var star = m_scoreStars[i];
            Sprite starSprite;
            if (m_spriteAssignment.TryGetSprite((i < Score) ? "Icon_Star_Small" : "Icon_Star_Empty_Small", out starSprite))
            {
                star.sprite = starSprite;
            }
        }

        // Set completed animation when reaching a higher amount of stars
        if (m_score > 0)
        {
            var data = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(m_stageId);

            // Special handling for daily stages
            if (data == null || data.StageSize == StageSize.SMALL)
            {
                // Disable marker animation bcs no more stull to do on this stage today
                if (m_stageBtn != null)
                {
                    m_stageBtn.interactable = false;
                }

                if (m_fadeOut)
                {
                    if (m_iconAnimator != null)
                    {
                        m_root.WaitForCoroutineFinished(
                        SetAnimatorFadeOut(),
                        () =>
                        {
                            if (m_markerRoot != null) { m_markerRoot.SetActive(false); }
                            m_fadeOut = false;
                        }
                    );
                    }
                }
                else
                {
                    if (m_markerRoot != null)
                    {
                        m_iconAnimator.SetBool("Completed", true);
                        m_markerRoot.SetActive(false);
                    }
                }
            }
            else
            {
                if (gameObject != null && gameObject.activeInHierarchy)
                {
                    StartCoroutine(SetAnimatorCompleted(true));
                }
            }
        }
        else
        {
            // Deactivate bcs the stage will handled as daily challenge icon
            if (m_difficulty != ChapterDifficulty.Normal && gameObject != null)
            {
                var data = DIContainer.BalancingProvider.GetBalancingData<StageBalancingData>(m_stageId);

                // Special handling for daily stages
                if (data == null || data.StageSize == StageSize.SMALL)
                {
                    gameObject.SetActive(false);
                }
                else if (gameObject.activeInHierarchy)
                {
                    // Anim back into default state
                    StartCoroutine(SetAnimatorCompleted(false));
                }
            }

            m_bodyImage.sprite = m_defaulBody;
            m_frameImage.sprite = m_defaultFrame;
        }

        // Set the number of tries
        List<string> idSplit = new List<string>(m_stageId.Split('_'));
        if (m_txtDailyTries != null && idSplit.Count > 3)
        {
            m_txtDailyTries.text = idSplit[(idSplit.Count - 3)];
        }
    }


    /// <summary>
    /// Sets the animator's trigger for fading out.
    /// </summary>
    /// <returns></returns>
    IEnumerator SetAnimatorFadeOut()
    {
        if (!m_iconAnimator.isInitialized)
        {
            yield return null;
        }

        m_iconAnimator.SetTrigger("FadeOut");

        yield return new WaitForSeconds(1.0f);
    }

    IEnumerator SetAnimatorCompleted(bool completed)
    {
        if (!m_iconAnimator.isInitialized)
        {
            yield return null;
        }
        m_iconAnimator.SetBool("Completed", completed);
    }

    public void DisableCurrentMarkerEffect()
    {
        if (m_currentMarkerParticle != null)
        {
            if (m_currentMarkerParticle.isPlaying)
            {
                m_currentMarkerParticle.Stop();
                m_currentMarkerParticle.Clear(true);
            }
        }
    }
}
