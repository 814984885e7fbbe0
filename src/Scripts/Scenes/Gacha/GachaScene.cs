/*
 * Registers itself in the Root registry from Awake until OnDestroy, and exposes its serialized
 * chest animators. Registration is skipped when no Root instance exists.
 */
using UnityEngine;

public class GachaScene : MonoBehaviour
{
    private Root m_root;

    [SerializeField]
    private Animator[] m_gachaChestAnimator;

    public Animator[] GachaChestAnimator
    {
        get { return m_gachaChestAnimator; }
    }

    private void Awake()
    {
        m_root = Root.Instance;

        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour<GachaScene>(this);
        }
    }

    private void OnDestroy()
    {
        if (m_root != null)
        {
            m_root.Registry.RemoveMonoBehaviour<GachaScene>();
        }
    }
}
