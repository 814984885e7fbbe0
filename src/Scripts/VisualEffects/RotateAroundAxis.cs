/*
 * Spins the object's transform every frame around a chosen axis, at m_speed scaled by deltaTime
 * times 60. If m_stopOnDestroy is assigned, the component disables itself once that object is
 * destroyed and stops rotating.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Transform))]
public class RotateAroundAxis : MonoBehaviour
{
    [SerializeField]
    private float m_speed;
    [SerializeField]
    private Axis m_axis;
    [SerializeField]
    private GameObject m_stopOnDestroy;

    public enum Axis
    {
        X,
        Y,
        Z
    }

    private Transform m_transform;

    private Vector3 m_rotationAxis;
    private bool m_isWaitingForStop;

    private void Awake ()
    {
        m_transform = this.transform;
        // Decided once in Awake: if m_stopOnDestroy is unassigned here, the rotation never stops
        // on its own.
        m_isWaitingForStop = m_stopOnDestroy != null;
    }

    private void Start ()
    {
        // The axis vector is fixed in Start, so changing m_axis later has no effect.
        switch (m_axis)
        {
            case Axis.X:
                m_rotationAxis = Vector3.right;
                break;
            case Axis.Y:
                m_rotationAxis = Vector3.up;
                break;
            case Axis.Z:
                m_rotationAxis = Vector3.forward;
                break;
        }
    }

    private void Update ()
    {
        // Unity's overloaded null check is true once the watched object is destroyed.
        if (m_isWaitingForStop && m_stopOnDestroy == null)
        {
            this.enabled = false;
            return;
        }

        // The speed is degrees per sixtieth of a second; for example, m_speed 2 turns 120 degrees
        // per second, regardless of frame rate.
        m_transform.Rotate(m_rotationAxis, m_speed * Time.deltaTime * 60f);
    }
}
