/*
 * Fills a tooltip with the localized name, type and description and the avatar sprite of the
 * chosen class.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterTooltipBlind : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI m_classNameText;

    [SerializeField]
    TextMeshProUGUI m_classTypeText;

    [SerializeField]
    Image m_classImage;

    [SerializeField]
    TextMeshProUGUI m_classDescrptionText;

    SpriteAssignment m_avatarSprites;
    Root m_root;

    Dictionary<ClassSelection, ClassType> m_classRelatedClassTypes = new Dictionary<ClassSelection, ClassType>
    {
        {ClassSelection.Seraphim, ClassType.Hybrid},
        {ClassSelection.Warrior, ClassType.Meele},
        {ClassSelection.Archer, ClassType.Ranged}
    };

    public void DisplayTooltipForClass(ClassSelection currentlySelectedClass)
    {
        // Root and its sprite assignment are fetched on the first call and kept.
        if (m_root == null)
        {
            m_root = Root.Instance;
            m_avatarSprites = m_root.SpriteAssignment;
        }

        ClassType classType;
        // Only the three mapped classes set the type text; any other class keeps the text already
        // shown.
        if (m_classRelatedClassTypes.TryGetValue(currentlySelectedClass, out classType))
            m_classTypeText.text = DIContainer.LocaService.Tr("class_type_" + classType.ToString().ToLower());

        string currentlySelectedClassName = currentlySelectedClass.ToString();
        // Keys are built from the lowercased enum name; for example, Warrior gives
        // class_name_warrior and class_desc_warrior.
        m_classNameText.text = DIContainer.LocaService.Tr("class_name_" + currentlySelectedClassName.ToLower());
        m_classDescrptionText.text = DIContainer.LocaService.Tr("class_desc_" + currentlySelectedClassName.ToLower());

        Sprite buttonSprite;
        // The image changes only when a sprite named Avatar_ plus the class name is found.
        if (m_avatarSprites.TryGetSprite(("Avatar_" + currentlySelectedClass.ToString()), out buttonSprite, false))
            m_classImage.sprite = buttonSprite;

    }

    /// <summary>
    /// None appears in no entry of the class map.
    /// </summary>
    private enum ClassType
    {
        None,
        Meele,
        Ranged,
        Hybrid
    }
}
