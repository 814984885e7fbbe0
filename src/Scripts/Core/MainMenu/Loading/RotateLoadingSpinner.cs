using UnityEngine;
using System.Collections;

[DisallowMultipleComponent]
[RequireComponent(typeof(Transform))]
public class RotateLoadingSpinner : MonoBehaviour
{
    #region Member variables

    /// <summary>
    /// Angle to move between the time frames
    /// </summary>
    [SerializeField]
    private float angle;

    /// <summary>
    /// Timestep between angle turns
    /// </summary>
    [SerializeField]
    private float timeStep;

    /// <summary>
    /// Local cache of spinner transform
    /// </summary>
    private Transform m_transform;

    #endregion

    #region Initialization methods

    private void Awake()
    {
        m_transform = transform;
    }

    /// <summary>
    /// Every enable starts a new rotation loop.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(Rotate());
    }

    #endregion
    #region Coroutines

    private IEnumerator Rotate()
    {
        // Endless loop that ends only when the coroutine is stopped.
        while (true)
        {
            // Rotation is stepped around the local z axis. For example, 30 degrees every 0.1 s
            // gives 300 degrees per second.
            yield return new WaitForSeconds(timeStep);
            m_transform.Rotate(Vector3.forward, angle);
        }        
    }

    #endregion
}
