using SAC.Shared.BalancingData;
using UnityEngine;

/// <summary>
/// CoreGameplay Component is attached to CoreGameplay GameObject and provides its Player Unit
/// </summary>
public class CoreGameplay : MonoBehaviour
{
    /// <summary>
    /// Kept from Awake so OnDestroy unregisters from the same registry this component was added to.
    /// </summary>
    private MonoBehaviourRegistry m_registry;

    [SerializeField]
    private GEUnit m_hero;
    [SerializeField]
    private GEUnit m_friendA;
    [SerializeField]
    private GEUnit m_friendB;

    #region Proeprties

    /// <summary>
    /// Gets or sets the hero Unit
    /// </summary>
    public GEUnit Hero
    {
        get { return m_hero; }
        set { m_hero = value; }
    }

    /// <summary>
    /// Gets or sets the shadow Image
    /// </summary>
    public GEUnit ShadowImage { get; set; }

    /// <summary>
    /// Gets or sets the first friend
    /// </summary>
    public GEUnit FriendA
    {
        get { return m_friendA; }
        set { m_friendA = value; }
    }

    /// <summary>
    /// Gets or sets the second friend
    /// </summary>
    public GEUnit FriendB
    {
        get { return m_friendB; }
        set { m_friendB = value; }
    }

    /// <summary>
    /// Read on every access; Root.Instance may be null, which Awake checks before use.
    /// </summary>
    private Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }

    #endregion Proeprties

    #region Unity

    private void Awake()
    {
        if (m_root != null)
        {
            m_registry = m_root.Registry;
            if (m_registry != null)
            {
                m_registry.AddMonoBehaviour<CoreGameplay>(this);
            }

            // A WaitForUserInput that is already registered is told to continue once this
            // component has registered itself.
            if (m_root.Registry.GetMonoBehaviour<WaitForUserInput>() != null)
            {
                m_root.Registry.GetMonoBehaviour<WaitForUserInput>().Continue();
            }
        }
    }

    public void OnDestroy()
    {
        // Unregisters only if Awake found a registry.
        if (m_registry != null)
        {
            m_registry.RemoveMonoBehaviour<CoreGameplay>();
        }
    }

    #endregion Unity
}
