/*
 * Builds the list of PvP reward tiers and fills it, with one UI element for each
 * PvpRewardBalancingData entry. InstantiatePvPRewardUiElements must run first. It creates a fresh
 * list at once, but it only fills that list at the end of the frame, after clearing every child of
 * the reward root. Initialize then binds each element to the balancing entry at the same index and
 * hides any surplus elements. The shop button sends the locally claimed rewards to the server
 * before it opens the arena shop, and it re-checks every element's animator once the PvP menu
 * starts showing again.
 */
using SAC.Shared.BalancingData;
using System.Collections.Generic;
using UnityEngine;

public class PvPCategoryRewards : MonoBehaviour
{
    [SerializeField] private GameObject m_pvpRewardUiPrefab = null;
    [SerializeField] private Transform m_pvpRewardUiRoot = null;
    [SerializeField] private TutorialStateHandler m_tutorialStateHandler = null;
    /// <summary>
    /// InstantiatePvPRewardUiElements fills this list. It is null until that method runs, and empty
    /// until its end-of-frame callback has run.
    /// </summary>
    private List<PvPRewardUIElement> m_pvpRewardUiElements = null;

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private Chimera.UI.UIRoot m_uiRoot
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<Chimera.UI.UIRoot>();
        }
    }

    /// <summary>
    /// Fetched anew from the balancing provider on every access, so each loop below reads the
    /// current list.
    /// </summary>
    private List<PvpRewardBalancingData> m_pvpRewardBalancingDatas
    {
        get
        {
            return DIContainer.BalancingProvider.GetBalancingDataProvider<PvpRewardBalancingData>().GetBalancingDataList();
        }
    }

    public void Initialize(System.Action onInitializeFinishedCallback, PvPUIScene parentScene)
    {
        // Elements and balancing entries are paired by index. With 5 elements and 4 entries,
        // element 4 gets no data and is hidden further down.
        for (int i = 0; i < m_pvpRewardUiElements.Count; i++)
        {
            if(i < m_pvpRewardBalancingDatas.Count)
            {
                m_pvpRewardUiElements[i].Initialize(m_pvpRewardBalancingDatas[i], parentScene);

                bool isTutorialActive = m_root.Registry.GetMonoBehaviour<TutorialController>().IsTutorialActive;
                // Only the first tier's claim button goes to the tutorial handler, and only while
                // a tutorial is active.
                if (isTutorialActive && i == 0)
                {
                    m_tutorialStateHandler.AddTutorialElement(m_pvpRewardUiElements[i].ClaimButton.gameObject);
                }
            }

            m_pvpRewardUiElements[i].gameObject.SetActive(i < m_pvpRewardBalancingDatas.Count);
        }

        // The callback runs synchronously, after every element has been bound.
        if(onInitializeFinishedCallback != null)
        {
            onInitializeFinishedCallback();
        }
    }

    public void InstantiatePvPRewardUiElements()
    {
        // The list is replaced right away but stays empty until the delayed callback fills it, so
        // an Initialize call made before then sees zero elements.
        m_pvpRewardUiElements = new List<PvPRewardUIElement>();

        m_root.CallDelayed(new WaitForEndOfFrame(), () =>
        {
            // Destroys everything under the reward root, including objects not tracked in the
            // list, and empties the new list before it is refilled.
            Cleanup();

            for (int i = 0; i < m_pvpRewardBalancingDatas.Count; i++)
            {
                GameObject pvpUiElement = Instantiate(m_pvpRewardUiPrefab);
                pvpUiElement.transform.SetParent(m_pvpRewardUiRoot);
                // SetParent keeps the world transform by default, which can change the local
                // scale, so the scale is set back to 1 here.
                pvpUiElement.transform.localScale = Vector3.one;

                PvPRewardUIElement pvpRewardUiElement = pvpUiElement.GetComponent<PvPRewardUIElement>();
                // A prefab instance without a PvPRewardUIElement component stays under the root
                // but is not tracked.
                if (pvpRewardUiElement != null)
                {
                    m_pvpRewardUiElements.Add(pvpRewardUiElement);
                }
            }
        });
    }

    private void Cleanup()
    {
        // Walks from the last child down, so a child leaving the root does not shift the indices
        // still to be visited.
        for (int i = m_pvpRewardUiRoot.childCount - 1; i >= 0; i--)
        {
            Transform child = m_pvpRewardUiRoot.GetChild(i);
            if (child != null && child.gameObject != null)
            {
                m_root.ReparentAndDestroy(child.gameObject);
            }
        }
        m_pvpRewardUiElements.Clear();
    }

    public void UnloadPvPRewardUiElements()
    {
        // Destroys only tracked elements. Untracked children of the root are left for Cleanup.
        for (int i = 0; i < m_pvpRewardUiElements.Count; i++)
        {
            if (m_pvpRewardUiElements[i] != null)
            {
                m_root.ReparentAndDestroy(m_pvpRewardUiElements[i].gameObject);
                m_pvpRewardUiElements[i] = null;
            }
        }
        
        m_pvpRewardUiElements.Clear();
    }

    public void OnGoToShopButtonPressed()
    {
        // The listener is attached before the server call so it is in place when the PvP menu next
        // starts. VerifyAnimatorOfAllRewardElements removes it again after one run.
        var arenaShopState = m_uiRoot.GetUiChildForState("Menu_PvP");
        if(arenaShopState != null)
        {
            arenaShopState.AddStarted.AddListener(VerifyAnimatorOfAllRewardElements);
        }

        // The shop switch happens only in the completion callback, after the temporary claims
        // collected by PvPRewardUIElement.OnClaimButtonPressed have been sent.
        ControllerContainer.PvPData.SendTempPvPRewardsToServer
            (
                () => 
                    {                        
                        ControllerContainer.ShopData.GoToShopCategory("ArenaShop", "Menu_PvP", string.Empty);
                    }
            );
        
    }

    /// <summary>
    /// Re-reads the locked and claimed state of each element, then unsubscribes itself so it runs
    /// once per shop visit.
    /// </summary>
    private void VerifyAnimatorOfAllRewardElements()
    {
        if(m_pvpRewardUiElements != null && m_pvpRewardUiElements.Count > 0)
        {
            for (int i = 0; i < m_pvpRewardUiElements.Count; i++)
            {
                m_pvpRewardUiElements[i].VerifyAnimatorState();
            }
        }

        var arenaShopState = m_uiRoot.GetUiChildForState("Menu_PvP");
        if (arenaShopState != null)
        {
            arenaShopState.AddStarted.RemoveListener(VerifyAnimatorOfAllRewardElements);
        }
    }
}
