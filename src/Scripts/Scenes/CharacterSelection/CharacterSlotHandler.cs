/*
 * Keeps one character model transform per CharacterType and moves these models between slot
 * transforms for the inventory, battle preparation, battle result, camp, PvP arena and a
 * placeholder at this object's own position. Awake registers the handler and hides the four setup
 * objects. Start builds the unit-type and transform tables, so Initialize, which creates the hero
 * and writes into them, has to run after Start. Other types get their models through SetTransform,
 * which destroys the model it replaces. ReparentCharacter parents a model, resets its local
 * transform, applies a per-unit y rotation and sets a spawn or pose trigger.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Models;


/// <summary>
/// this class positions (re-parents) the characters at the scene
/// it handles two characters in case of Friend-bosses and PVP
/// </summary>
public class CharacterSlotHandler : MonoBehaviour
{
    /// <summary>
    /// Inspector entry that gives the y angle for a unit whose name matches a CurrentUnitType
    /// value.
    /// </summary>
    [Serializable]
    class CharacterRotation
    {
        public float m_yAngle;
        public string m_CharacterName = string.Empty;
    }

    [SerializeField]
    [Header("Setups")]
    GameObject m_InventorySetup;

    [SerializeField]
    GameObject m_BattlePreparationSetup;

    [SerializeField]
    GameObject m_BattleResultSetup;

    [SerializeField]
    public GameObject m_pvpArenaSetup;

    [SerializeField]
    [Header("Transforms")]
    public Transform m_InventorySlot;

    /// <summary>
    /// The slot lists for battle preparation and battle result are indexed by the CharacterType's
    /// integer value.
    /// </summary>
    [SerializeField]
    public List<Transform> m_battlePreparationSlots;

    [SerializeField]
    public List<Transform> m_battleResultSlots;

    /// <summary>
    /// Element 0 holds the hero and element 1 the PvP enemy.
    /// </summary>
    [SerializeField]
    public List<Transform> m_pvpArenaSlots;

    /// <summary>
    /// Set to this object's own transform in Awake.
    /// </summary>
    Transform m_placeholderSlot;

    [SerializeField]
    List<CharacterRotation> m_characterRotations;

    // contains the CurrentUnitType key and Transform values
    Dictionary<CharacterType, Transform> m_characterTransforms;
    Root m_root;

    /// <summary>
    /// Replaced in Start, which adds all four character types with empty names.
    /// </summary>
    private Dictionary<CharacterType, string> m_currentUnitType = new Dictionary<CharacterType, string>();
    /// <summary> Describes the character mesh of every character-type </summary>
    public Dictionary<CharacterType, string> CurrentUnitType { get { return m_currentUnitType; } }


    void Awake()
    {
        // Registration happens only when a Root instance exists.
        m_root = Root.Instance;

        if (m_root)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }

        m_placeholderSlot = transform; // define the own position as placeholder

        // all setups need to be disabled since they are all preset for visibility
        m_InventorySetup.SetActive(false);
        m_BattlePreparationSetup.SetActive(false);
        m_BattleResultSetup.SetActive(false);
        m_pvpArenaSetup.SetActive(false);
    }

    void Start()
    {
        // Both tables are rebuilt here. The hero transform entry is left out and is added only by
        // Initialize, so SetTransform ignores Hero until then.
        m_currentUnitType = new Dictionary<CharacterType, string>();
        m_currentUnitType.Add(CharacterType.FriendA, string.Empty);
        m_currentUnitType.Add(CharacterType.FriendB, string.Empty);
        m_currentUnitType.Add(CharacterType.Hero, string.Empty);
        m_currentUnitType.Add(CharacterType.PvPEnemy, string.Empty);

        m_characterTransforms = new Dictionary<CharacterType, Transform>();

        // add empty references
        m_characterTransforms.Add(CharacterType.FriendA, null);
        m_characterTransforms.Add(CharacterType.FriendB, null);
        m_characterTransforms.Add(CharacterType.PvPEnemy, null);
    }

    #region Character Handling
    public void Initialize(CharacterData characterData = null, string prefabName = null)
    {
        // Without explicit data, the full data of the current character from Root is used.
        CharacterData usableCharacterData = characterData ?? m_root.Character.GetFullCharacterData();
        var heroGO = DIContainer.Character.CreateCharacter(usableCharacterData, prefabName);

        if (heroGO != null)
        {
            // The hero's unit type is its CharacterId, which ReparentCharacter matches against
            // m_characterRotations.
            m_currentUnitType[CharacterType.Hero] = usableCharacterData.CharacterId;

            if (!m_characterTransforms.ContainsKey(CharacterType.Hero))
            {
                m_characterTransforms.Add(CharacterType.Hero, heroGO.transform);
            }
            else
            {
                m_characterTransforms[CharacterType.Hero] = heroGO.transform;
            }

            // The new hero stays under the Root transform until ReparentCharacter moves it into a
            // slot.
            m_characterTransforms[CharacterType.Hero].SetParent(m_root.transform);
        }
        else
        {
            DebugLog.Error(GetType(), "Couldn't create hero mesh!", gameObject);
        }
    }

    public void UpdateCharacters(bool indoor)
    {
        // Only non-null transforms that have a ShadowMapCollector receive the indoor flag.
        foreach (var t in m_characterTransforms.Values)
        {
            if (t != null)
            {
                var shadowCollector = t.GetComponent<ShadowMapCollector>();
                if (shadowCollector != null)
                {
                    shadowCollector.SetIndoor(indoor);
                }
            }
        }
    }

    /// <summary>
    /// Sets the setup-game object for the given screen type active/inactive
    /// </summary>
    public void SetSetupActive(ScreenType screen, bool isActive)
    {
        // At most one setup stays active. (BattleResult, true) enables only the battle-result
        // setup, while isActive false, Camp or Placeholder disable all four.
        m_InventorySetup.SetActive(screen == ScreenType.Inventory && isActive == true);
        m_BattlePreparationSetup.SetActive(screen == ScreenType.BattlePreparation && isActive == true);
        m_BattleResultSetup.SetActive(screen == ScreenType.BattleResult && isActive == true);
        m_pvpArenaSetup.SetActive(screen == ScreenType.PvPArena && isActive == true);
    }

    /// <summary>
    /// Switch the Parent from the current to an other slot depending on the given screen Type
    /// </summary>
    public void ReparentCharacter(CharacterType character, ScreenType screen, bool playSpawnAnim = false)
    {
        // The enum's integer value picks the slot on the list-based screens; a character without a
        // stored transform is ignored.
        int characterTypeAsInt = (int)character;
        var unitTransform = GetCharacterTransform(character);

        if (unitTransform == null)
        {
            return;
        }

        switch (screen)
        {
            case ScreenType.Inventory:
                {
                    if (m_InventorySlot != null)
                    {
                        unitTransform.SetParent(m_InventorySlot);
                    }
                    else
                    {
                        Debug.LogError(GetType() + " - ReparentCharacter: InventorySlot is missing!", gameObject);
                    }
                    break;
                }
            case ScreenType.BattlePreparation:
                {
                    if (characterTypeAsInt < m_battlePreparationSlots.Count && m_battlePreparationSlots[characterTypeAsInt] != null)
                    {
                        unitTransform.SetParent(m_battlePreparationSlots[characterTypeAsInt]);
                    }
                    else
                    {
                        Debug.LogError(GetType() + " - ReparentCharacter: BattlePreparationSlots[" + characterTypeAsInt + "] is missing!", gameObject);
                    }
                    break;
                }
            case ScreenType.BattleResult:
                {
                    if (characterTypeAsInt < m_battleResultSlots.Count && m_battleResultSlots[characterTypeAsInt] != null)
                    {
                        unitTransform.SetParent(m_battleResultSlots[characterTypeAsInt]);
                    }
                    else
                    {
                        Debug.LogError(GetType() + " - ReparentCharacter: BattleResultSlots[" + characterTypeAsInt + "] is missing!", gameObject);
                    }
                    break;
                }
            // The camp slot comes from the registered Camp. With no Camp registered, the parent
            // stays unchanged but the reset below still runs.
            case ScreenType.Camp:
                {
                    Camp camp = m_root.Registry.GetMonoBehaviour<Camp>();
                    if (camp != null)
                    {
                        Transform slot = camp.CharacterSlot;
                        if (slot != null)
                        {
                            unitTransform.SetParent(slot);
                        }
                        else
                        {
                            Debug.LogError(GetType() + " - ReparentCharacter: CampSlot is missing!", gameObject);
                        }
                    }
                    break;
                }
            case ScreenType.Placeholder:
                {
                    unitTransform.SetParent(m_placeholderSlot);
                    break;
                }
            case ScreenType.PvPArena:
                {
                    // Only Hero and PvPEnemy have arena slots; other types log an error and keep
                    // their parent.
                    if (character == CharacterType.Hero && m_pvpArenaSlots[0] != null)
                    {
                        unitTransform.SetParent(m_pvpArenaSlots[0]);
                    }
                    else if (character == CharacterType.PvPEnemy && m_pvpArenaSlots[1] != null)
                    {
                        unitTransform.SetParent(m_pvpArenaSlots[1]);
                    }
                    else
                    {
                        Debug.LogError(GetType() + " - ReparentCharacter: PvPArenaSlots[" + characterTypeAsInt + "] is missing!", gameObject);
                    }
                    break;
                }
            default:
                {
                    // A screen without a case throws before any reset takes place.
                    throw new ArgumentOutOfRangeException("screen", screen, null);
                }
        }

        // reset position and scale
        ShadowMapCollector shadowCollector = unitTransform.GetComponent<ShadowMapCollector>();
        // The reset after the switch also runs when an error was logged and the parent stayed the
        // same.
        if (shadowCollector != null)
        {
            shadowCollector.ClearShadowMap();
        }
        unitTransform.localPosition = Vector3.zero;
        // The rotation entry is matched by unit type name; with no match the model faces 0
        // degrees.
        CharacterRotation rotation = m_characterRotations.Find((CharacterRotation rotationElement) => { return rotationElement.m_CharacterName == m_currentUnitType[character]; });
        unitTransform.localRotation = Quaternion.Euler(0.0f, rotation != null ? rotation.m_yAngle : 0.0f, 0.0f);
        unitTransform.localScale = Vector3.one;

        // With playSpawnAnim the Spawn trigger is set. Otherwise the dissolve is turned off when a
        // MaterialChanger is present, and the Pose trigger is set.
        if (playSpawnAnim)
        {
            unitTransform.GetComponent<Animator>().SetTrigger("Spawn");
        }
        else
        {
            MaterialChanger materialChanger = unitTransform.GetComponent<MaterialChanger>();
            if (materialChanger)
            {
                materialChanger.DisableDisolve();
            }

            unitTransform.GetComponent<Animator>().SetTrigger("Pose");
        }
    }

    public void SetSlotActive(CharacterType characterTypeToDisable, bool isActive = true)
    {
        Transform characterTransform = GetCharacterTransform(characterTypeToDisable);

        if (characterTransform != null)
        {
            characterTransform.gameObject.SetActive(isActive);
            if (isActive)
            {
                // Activation restarts the dissolve at blue with value 0 and fires Spawn;
                // deactivation only hides the object.
                characterTransform.GetComponent<MaterialChanger>().SetDisolveStartValues(Color.blue, 0f);
                characterTransform.GetComponent<Animator>().SetTrigger("Spawn");
            }
        }
    }

    public Transform GetCharacterTransform(CharacterType characterType)
    {
        Transform unitTransform = null;

        // Returns null both for a type with no entry and for an entry that still holds null.
        m_characterTransforms.TryGetValue(characterType, out unitTransform);

        return unitTransform;
    }

    public void RecreateHero(CharacterData characterData = null)
    {
        CharacterData usableCharacterData = characterData ?? m_root.Character.GetFullCharacterData();
        // The new model is built without a prefab name override.
        var heroGO = DIContainer.Character.CreateCharacter(usableCharacterData, null);

        if (heroGO != null)
        {
            // The hero's current unit type is kept rather than the new data's CharacterId, and
            // SetTransform destroys the old model.
            SetTransform(CharacterType.Hero, heroGO.transform, m_currentUnitType[CharacterType.Hero]);
        }

        // Reparenting to the placeholder resets the model's local transform and sets Pose.
        ReparentCharacter(CharacterType.Hero, ScreenType.Placeholder);
    }

    public void SetTransform(CharacterType characterType, Transform characterTransform, string unitType)
    {
        // Types missing from the table are ignored, so nothing is recorded or destroyed for them.
        if (!m_characterTransforms.ContainsKey(characterType))
        {
            return;
        }

        m_currentUnitType[characterType] = unitType;

        if (m_characterTransforms[characterType] != null)
        {
            // The old model is handed to Root to be reparented and destroyed with no delay, before
            // the new one is stored.
            m_root.ReparentAndDestroy(m_characterTransforms[characterType].gameObject, 0f);
        }

        m_characterTransforms[characterType] = characterTransform;
    }
    #endregion
}
