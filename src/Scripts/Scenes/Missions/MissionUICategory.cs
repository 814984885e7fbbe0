/*
 * Fills one mission tab, daily or quest, from the arguments it receives. It filters the missions
 * with the matching display rule, gives the top bar its progress mission and shows the filtered
 * missions as pooled list elements. New elements are instantiated from a prefab only when the pool
 * is too small, and surplus elements are deactivated rather than destroyed, so the pool grows to
 * the longest list shown. The top bar calls InitializeMissionListElements again after the daily
 * reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionUICategory : CategorizedBaseUISceneTab
{
    [SerializeField]
    private MissionTopBarElement m_missionTopBarElement;
    [SerializeField]
    private GameObject m_missionListElementPrefab;
    [SerializeField]
    private Transform m_missionListRoot;

    private MissionUiType m_missionUiType;

    private readonly List<MissionListElement> m_instantiatedMissionListElements = new List<MissionListElement>();

    public MissionTopBarElement MissionTopBarElement
    {
        get
        {
            return m_missionTopBarElement;
        }
    }

    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    private MissionUIScene m_missionUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<MissionUIScene>();
        }
    }

    public override void Initialize(params object[] additionalArgs)
    {
        // Expects the UI type as an int in the first argument and the mission list in the second;
        // without them the tab is left untouched.
        if (additionalArgs == null || additionalArgs[0] == null || additionalArgs[1] == null)
        {
            return;
        }

        m_missionUiType = (MissionUiType)((int)additionalArgs[0]);
        var missionBundleDataList = additionalArgs[1] as List<MissionBundleData>;

        System.Predicate<MissionBundleData> shouldMissionBeDisplayed = null;
        // Other UI types keep a null predicate, so the top bar is still set up but no list
        // elements are built.
        switch (m_missionUiType)
        {
            case MissionUiType.Daily:
                shouldMissionBeDisplayed = ControllerContainer.MissionDataController.IsMissionValidDailyToDisplay;
                break;
            case MissionUiType.Quest:
                shouldMissionBeDisplayed = ControllerContainer.MissionDataController.IsMissionValidQuestToDisplay;
                break;
        }

        if (missionBundleDataList != null && missionBundleDataList.Count > 0)
        {
            m_missionTopBarElement.Initialize(ControllerContainer.MissionDataController.GetProgressMission(m_missionUiType, missionBundleDataList), this);

            if (shouldMissionBeDisplayed != null)
            {
                InitializeMissionListElements(missionBundleDataList.FindAll(shouldMissionBeDisplayed));
            }
        }
    }

    public void InitializeMissionListElements(List<MissionBundleData> missionBundleDatasToInitialize)
    {
        if (missionBundleDatasToInitialize == null)
        {
            return;
        }

        // Sorted in place first, so elements are assigned in sorted order.
        ControllerContainer.MissionDataController.SortMissions(ref missionBundleDatasToInitialize);

        bool isNextMissionMarked = false;
        for (int index = 0; index < missionBundleDatasToInitialize.Count; ++index)
        {
            if (index < m_instantiatedMissionListElements.Count)
            {
                // Toggling the reused element off and on makes Unity run its disable and enable
                // handling before it gets new data.
                m_instantiatedMissionListElements[index].gameObject.SetActive(false);
                m_instantiatedMissionListElements[index].gameObject.SetActive(true);
                m_instantiatedMissionListElements[index].Initialize(missionBundleDatasToInitialize[index], this);
            }
            else
            {
                var missionListElementGameObject = Object.Instantiate(m_missionListElementPrefab);
                missionListElementGameObject.transform.SetParent(m_missionListRoot);
                missionListElementGameObject.transform.localScale = Vector3.one;
                missionListElementGameObject.transform.position = Vector3.zero;

                var missionListElement = missionListElementGameObject.GetComponent<MissionListElement>();
                if (missionListElement != null)
                {
                    m_instantiatedMissionListElements.Add(missionListElement);
                    missionListElement.Initialize(missionBundleDatasToInitialize[index], this);

                    // Only the first fulfilled daily among newly instantiated elements hands its
                    // claim button to the tutorial; reused elements are not registered here.
                    if (!isNextMissionMarked && m_missionUiType == MissionUiType.Daily && missionBundleDatasToInitialize[index].IsFulfilled)
                    {
                        m_missionUiScene.OnMissionPrefabInstantiated(missionListElement.ClaimButton.gameObject);
                        isNextMissionMarked = true;
                    }
                }
            }

            // At the last data item, pooled elements past the list length are hidden: with 5
            // pooled elements and 3 missions, elements 3 and 4 are deactivated.
            if (index == missionBundleDatasToInitialize.Count - 1 && m_instantiatedMissionListElements.Count > missionBundleDatasToInitialize.Count)
            {
                for (int reducedDataIterator = index + 1; reducedDataIterator < m_instantiatedMissionListElements.Count; ++reducedDataIterator)
                {
                    m_instantiatedMissionListElements[reducedDataIterator].gameObject.SetActive(false);
                }
            }
        }
    }

    public void ClearMissionElementsPrefabs()
    {
        for (int iterator = 0; iterator < m_instantiatedMissionListElements.Count; ++iterator)
        {
            m_root.ReparentAndDestroy(m_instantiatedMissionListElements[iterator].gameObject);
        }
    }

    public void RemoveMissionFromInstantiateList(MissionListElement missionListElement)
    {
        // Lets an element drop out of the pool so later calls neither reuse nor hide it.
        m_instantiatedMissionListElements.Remove(missionListElement);
    }
}
