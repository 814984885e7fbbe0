/*
 * Shows a forge result popup. Initialize waits until the end of the frame, then empties its three
 * containers, moves the given blueprint, rune and material objects into them, and sets the
 * description text. OnOkPressed closes the popup and returns the upgrade screen to its forge
 * category.
 */
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;

public class UpgradeUIPopupForge : BaseUIScene
{
    [SerializeField]
    private GameObject m_materialPrefab;

    [SerializeField]
    private Transform m_blueprintContainer;

    [SerializeField]
    private Transform m_runeContainer;

    [SerializeField]
    private Transform m_materialContainer;

    [SerializeField]
    private TMPro.TextMeshProUGUI m_txtRuneDescription;

    protected override void Awake() 
    {
	    base.Awake();
	    
	    if (m_root != null) 
	    {
		    m_root.Registry.AddMonoBehaviour(this);
	    }
    }

    public void Initialize(GameObject blueprintInstance, GameObject runeInstance, List<UpgradeUIEvolveMaterial> materials, string runeName)
    {
        // The work runs after the frame ends through the root's delayed call, using the captured
        // arguments. The containers are emptied first so that the objects moved in afterwards are
        // not destroyed along with the old children.
        m_root.CallDelayed(new WaitForEndOfFrame(), () => 
        {
            CleanupContainer(m_blueprintContainer);
            CleanupContainer(m_runeContainer);
            CleanupContainer(m_materialContainer);

            if (m_blueprintContainer != null && blueprintInstance != null) 
            {
                blueprintInstance.transform.SetParent(m_blueprintContainer);
                // SetParent keeps world placement by default, so scale and anchored position are
                // reset to place the object at the container's origin at normal size.
                blueprintInstance.transform.localScale = Vector3.one;
                
                var rect = blueprintInstance.GetComponent<RectTransform>();
                if (rect != null) 
                {
                    rect.anchoredPosition = Vector3.zero;
                }
            }

            if (m_runeContainer != null && runeInstance != null) 
            {
                runeInstance.transform.SetParent(m_runeContainer);
                runeInstance.transform.localScale = Vector3.one;
                
                var rect = runeInstance.GetComponent<RectTransform>();
                if (rect != null) 
                {
                    rect.anchoredPosition = Vector3.zero;
                }
            }

            foreach (var material in materials) 
            {
                // Materials only get their scale reset; their position is left as SetParent
                // computed it.
                material.transform.SetParent(m_materialContainer);
                material.transform.localScale = Vector3.one;
            }

            m_txtRuneDescription.text = runeName;
        });
    }

    private void CleanupContainer(Transform container) 
    {
        // Walks from the last child down so that a child leaving the container during the loop
        // does not shift the indices still to visit.
        for (int i = container.childCount - 1; i >= 0; i--) 
        {
	        var child = container.GetChild(i);
	        
	        if (child != null && child.gameObject != null) 
            {
                m_root.ReparentAndDestroy(child.gameObject);
            }
        }
    }

    public void OnOkPressed()
    {
        // The popup state is removed first, then the forge tab is reopened; UpgradeUIScene only
        // does this while its tabs are active.
        m_uiRoot.RemoveUiState();

        m_root.Registry.GetMonoBehaviour<UpgradeUIScene>().OpenForgeCategory();
    }
}
