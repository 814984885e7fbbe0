/*
 * Holds a serialized LineConnector reference for a dark-heal target.
 */
using UnityEngine;

public class DarkHealTargetHelper : MonoBehaviour
{
    [SerializeField]
    public LineConnector m_target;
}
