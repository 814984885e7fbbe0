/*
 * Keeps the list of UI elements the tutorial can highlight and temporarily lifts one out of its
 * layout. FocusTutorialElementWithId waits until this handler's object is enabled. It then polls
 * every frame until an element with the given ident is assigned and active, starts
 * SetupComponentsOnElement and hands the element, with pointer offsets scaled, to the caller.
 * Setup disables parent layout groups, reparents the element under a tutorial root and attaches a
 * TutorialInteractionElement. ResetComponentsOnElement, called from that element's click handler,
 * restores parent, sibling index and layouts from the stored data. AddTutorialElement lets objects
 * created at runtime join the list when their identifier is listed in m_validGameObjectNamesToAdd.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System;


public class TutorialStateHandler : MonoBehaviour
{
    [SerializeField]
    public List<TutorialRelevantElement> m_TutorialRelevantElements;

    [SerializeField]
    private List<InstantiatedTutorialElement> m_validGameObjectNamesToAdd;

    /// <summary>
    /// Element most recently set up, which ResetComponentsOnElement restores; only one element is
    /// tracked at a time.
    /// </summary>
    private TutorialRelevantElement m_lastTutorialRelevantElement;
    /// <summary>
    /// Focus UI element for Tutorial
    /// </summary>
    /// <param name="buttonIdent">Button raw Ident</param>
    /// <param name="isCompletionStep">Whether interacting with the element completes the tutorial</param>
    /// <param name="fingerPointAction">Called with the element once it is available</param>
    public void FocusTutorialElementWithId(string buttonIdent, bool isCompletionStep, Action<TutorialRelevantElement> fingerPointAction)
    {
        m_root.WaitForGameObjectEnabled(gameObject, () =>
        {
            StartCoroutine(WaitForTutorialElementAvailable(buttonIdent, (TutorialRelevantElement tutorialElement) =>
            {
                if (tutorialElement != null)
                {
                    StartCoroutine(SetupComponentsOnElement(isCompletionStep, tutorialElement));
                    // Setup first waits m_DelayTime inside its coroutine, so the pointer callback
                    // runs before the element has been moved or made interactive.
                    fingerPointAction.Invoke(CorrectOffsetsToUsePixelCoordinates(tutorialElement));
                }
            }));
        });
    }

    /// <summary>
    /// Corrects both offset values to use pixel coordinates
    /// </summary>
    /// <param name="tutorialRelevantElementToCorrect">The element to correct</param>
    private TutorialRelevantElement CorrectOffsetsToUsePixelCoordinates(TutorialRelevantElement tutorialRelevantElementToCorrect)
    {
        // The element itself is changed and returned; for example, offset X 50 with local scale x
        // 0.5 gives a corrected X of 25.
        tutorialRelevantElementToCorrect.m_CorrectedPointerOffsetX = tutorialRelevantElementToCorrect.m_pointerOffsetX * transform.localScale.x;
        tutorialRelevantElementToCorrect.m_CorrectedPointerOffsetY = tutorialRelevantElementToCorrect.m_pointerOffsetY * transform.localScale.y;

        return tutorialRelevantElementToCorrect;
    }

    /// <summary>
    /// Wait for specified TutorialRelevantElement available
    /// </summary>
    /// <param name="elementId">Element id</param>
    /// <returns>Iterator</returns>
    private IEnumerator WaitForTutorialElementAvailable(string elementId, Action<TutorialRelevantElement> tutorialElementAvailableCallback)
    {
        while (true)
        {
            // Find returns the first match, which is why AddTutorialElement first removes entries
            // with the same ident.
            TutorialRelevantElement tutorialElementToFocus = m_TutorialRelevantElements.Find((TutorialRelevantElement tutorialElement) =>
            {
                return tutorialElement.m_ButtonIdent == elementId;
            });

            // With a null callback this condition never holds, so the coroutine keeps polling
            // every frame.
            if (tutorialElementToFocus != null && tutorialElementToFocus.m_GameObject != null && tutorialElementToFocus.m_GameObject.activeInHierarchy && tutorialElementAvailableCallback != null)
            {
                tutorialElementAvailableCallback(tutorialElementToFocus);

                yield break;
            }

            yield return null;
        }
    }


    /// <summary>
    /// Add a gameobject which should be interactable during tutorial
    /// </summary>
    /// <param name="elementToAdd"></param>
    public void AddTutorialElement(GameObject elementToAdd)
    {
        // The object's name is used as the identifier, so it must equal an m_prefabName entry
        // exactly or the object is not added.
        AddTutorialElement(elementToAdd, elementToAdd.name);
    }

    /// <summary>
    /// Add a gameobject with an fixed identifier which should be interactable during tutorial
    /// </summary>
    /// <param name="elementToAdd"></param>
    /// <param name="elementIdentifier"></param>
    public void AddTutorialElement(GameObject elementToAdd, string elementIdentifier)
    {
        //add only elements with prefab names that are in the list
        TutorialRelevantElement instantiatedTutorialElement = m_validGameObjectNamesToAdd.Find(instantiatedElement => instantiatedElement.m_prefabName == elementIdentifier);
       
        // Unlisted identifiers are ignored. The listed entry itself is stored, so a later add with
        // the same identifier reassigns m_GameObject on that same entry.
        if (instantiatedTutorialElement != null)
        {
            instantiatedTutorialElement.m_GameObject = elementToAdd;
            // Existing entries with the same ident are removed first, so lookups by ident find
            // only the newly added one.
            m_TutorialRelevantElements.RemoveAll((TutorialRelevantElement tutorialElement) => { return tutorialElement.m_ButtonIdent == instantiatedTutorialElement.m_ButtonIdent; });
            m_TutorialRelevantElements.Add(instantiatedTutorialElement);
        }
    }

    private IEnumerator SetupComponentsOnElement(bool isCompletionStep, TutorialRelevantElement tutorialRelevantElement)
    {
        yield return new WaitForSeconds(tutorialRelevantElement.m_DelayTime);

        //enable scaling of icon on active button
        if (tutorialRelevantElement.m_GameObject.transform.parent.parent.GetComponent<VerticalLayoutGroup>() != null)
        {
            // The grandparent vertical layout and parent grid layout are disabled while the
            // element is lifted out. The references are stored so ResetComponentsOnElement can
            // re-enable them. The element must have both a parent and a grandparent.
            tutorialRelevantElement.m_GameObject.transform.parent.parent.GetComponent<VerticalLayoutGroup>().enabled = false;
            tutorialRelevantElement.m_VerticalLayoutGroup = tutorialRelevantElement.m_GameObject.transform.parent.parent.GetComponent<VerticalLayoutGroup>();
        }

        if (tutorialRelevantElement.m_GameObject.transform.parent.GetComponent<GridLayoutGroup>() != null)
        {
            tutorialRelevantElement.m_GameObject.transform.parent.GetComponent<GridLayoutGroup>().enabled = false;
            tutorialRelevantElement.m_ParentGridLayoutGroup = tutorialRelevantElement.m_GameObject.transform.parent.GetComponent<GridLayoutGroup>();
        }

        // Camp features are moved under the camp scene root; everything else goes under the
        // tutorial UI root.
        Transform tutorialParent = tutorialRelevantElement.m_IsCampFeature ? m_campUiScene.TutorialRoot : m_tutorialUiElement.TutorialInteractionRoot;

        //move element to the tutorial root while tutorial is active
        tutorialRelevantElement.m_ParentTransform = tutorialRelevantElement.m_GameObject.transform.parent;
        // Parent and sibling index are recorded before reparenting so the reset can put the
        // element back in the same place.
        tutorialRelevantElement.m_SiblingIndex = tutorialRelevantElement.m_GameObject.transform.GetSiblingIndex();
        // SetParent with its default keeps the world position, so the element stays where it was
        // on screen.
        tutorialRelevantElement.m_GameObject.transform.SetParent(tutorialParent);

        tutorialRelevantElement.m_TutorialInteractionElement = tutorialRelevantElement.m_GameObject.GetComponent<TutorialInteractionElement>();

        if (tutorialRelevantElement.m_TutorialInteractionElement == null)
        {
            // The component is added on first use and found by GetComponent on later setups.
            tutorialRelevantElement.m_TutorialInteractionElement = tutorialRelevantElement.m_GameObject.AddComponent<TutorialInteractionElement>();
        }

        if (tutorialRelevantElement.m_TutorialInteractionElement != null)
        {
            tutorialRelevantElement.m_TutorialInteractionElement.RegisterTutorialListener(this, isCompletionStep);
        }

        m_lastTutorialRelevantElement = tutorialRelevantElement;
    }

    public void ResetComponentsOnElement()
    {
        if(m_lastTutorialRelevantElement == null)
        {
            return;
        }

        // Works on a shallow copy, whose references still point at the same scene objects.
        // m_lastTutorialRelevantElement is not cleared, so a second call repeats the same restore.
        TutorialRelevantElement tutorialRelevantElement = new TutorialRelevantElement(m_lastTutorialRelevantElement);

        if (tutorialRelevantElement.m_GameObject == null)
        {
            return;
        }

        //enable scaling of icon on active button
        if (tutorialRelevantElement.m_ParentGridLayoutGroup != null)
        {
            tutorialRelevantElement.m_ParentGridLayoutGroup.enabled = true;
        }

        if (tutorialRelevantElement.m_VerticalLayoutGroup != null)
        {
            tutorialRelevantElement.m_VerticalLayoutGroup.enabled = true;
        }

        //restore original parent in hierarchy
        tutorialRelevantElement.m_GameObject.transform.SetParent(tutorialRelevantElement.m_ParentTransform);
        // The sibling index is set after reparenting, because SetParent places the element as the
        // last child.
        tutorialRelevantElement.m_GameObject.transform.SetSiblingIndex(tutorialRelevantElement.m_SiblingIndex);

        TutorialInteractionElement tutorialInteractionElement = tutorialRelevantElement.m_GameObject.GetComponent<TutorialInteractionElement>();

        if (tutorialInteractionElement != null)
        {
            // Only the click callback is removed; the component stays on the object for the next
            // setup.
            tutorialInteractionElement.RemoveTutorialListener();
        }
     
    }

    #region TutorialDataElements
    /// <summary>
    /// Inspector data for one highlightable element; the hidden fields are filled at runtime by
    /// setup and offset correction.
    /// </summary>
    [Serializable]
    public class TutorialRelevantElement
    {
        public string m_ButtonIdent;
        public GameObject m_GameObject;
        public float m_pointerOffsetX;
        public float m_pointerOffsetY;
        public float m_pointerRotationZ;
        public bool m_IsCampFeature;

        public bool m_DisplaySwipeHand;
        public bool m_SwipeLeft;
        public int m_SwipeHandDisplayLimitX;

        public float m_DelayTime;

        [HideInInspector]
        public Canvas m_Canvas;

        [HideInInspector]
        public GraphicRaycaster m_GraphicRaycaster;

        [HideInInspector]
        public TutorialInteractionElement m_TutorialInteractionElement;

        [HideInInspector]
        public Transform m_ParentTransform;

        [HideInInspector]
        public int m_SiblingIndex;

        [HideInInspector]
        public string m_OriginalSortingLayer;

        [HideInInspector]
        public GridLayoutGroup m_ParentGridLayoutGroup;

        [HideInInspector]
        public VerticalLayoutGroup m_VerticalLayoutGroup;

        [HideInInspector]
        public float m_CorrectedPointerOffsetX;

        [HideInInspector]
        public float m_CorrectedPointerOffsetY;

        /// <summary>
        /// Copies every field one by one; the object, transform, layout and component references
        /// are shared, not duplicated.
        /// </summary>
        public TutorialRelevantElement(TutorialRelevantElement tutorialRelevantElement)
        {
            m_ButtonIdent = tutorialRelevantElement.m_ButtonIdent;
            m_GameObject = tutorialRelevantElement.m_GameObject;
            m_pointerOffsetX = tutorialRelevantElement.m_pointerOffsetX;
            m_pointerOffsetY = tutorialRelevantElement.m_pointerOffsetY;
            m_pointerRotationZ = tutorialRelevantElement.m_pointerRotationZ;
            m_IsCampFeature = tutorialRelevantElement.m_IsCampFeature;
            m_DisplaySwipeHand = tutorialRelevantElement.m_DisplaySwipeHand;
            m_SwipeLeft = tutorialRelevantElement.m_SwipeLeft;
            m_SwipeHandDisplayLimitX = tutorialRelevantElement.m_SwipeHandDisplayLimitX;
            m_DelayTime = tutorialRelevantElement.m_DelayTime;
            m_Canvas = tutorialRelevantElement.m_Canvas;
            m_GraphicRaycaster = tutorialRelevantElement.m_GraphicRaycaster;
            m_TutorialInteractionElement = tutorialRelevantElement.m_TutorialInteractionElement;
            m_ParentTransform = tutorialRelevantElement.m_ParentTransform;
            m_SiblingIndex = tutorialRelevantElement.m_SiblingIndex;
            m_OriginalSortingLayer = tutorialRelevantElement.m_OriginalSortingLayer;
            m_ParentGridLayoutGroup = tutorialRelevantElement.m_ParentGridLayoutGroup;
            m_VerticalLayoutGroup = tutorialRelevantElement.m_VerticalLayoutGroup;
            m_CorrectedPointerOffsetX = tutorialRelevantElement.m_CorrectedPointerOffsetX;
            m_CorrectedPointerOffsetY = tutorialRelevantElement.m_CorrectedPointerOffsetY;
        }
    }

    /// <summary>
    /// Entry in the list of allowed runtime objects; m_prefabName is compared with the identifier
    /// passed to AddTutorialElement.
    /// </summary>
    [Serializable]
    private class InstantiatedTutorialElement : TutorialRelevantElement
    {
        public string m_prefabName;

        public InstantiatedTutorialElement(TutorialRelevantElement tutorialRelevantElement) : base(tutorialRelevantElement)
        {
        }
    }

    #endregion
    #region Properties
    private Root m_root { get { return Root.Instance; } }

    private TutorialUiElement m_tutorialUiElement
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<TutorialUiElement>();
        }
    }

    private CampUIScene m_campUiScene
    {
        get
        {
            return m_root.Registry.GetMonoBehaviour<CampUIScene>();
        }
    }
    #endregion
}
