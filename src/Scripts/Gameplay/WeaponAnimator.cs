/*
 * Component exposing a weapon Animator reference set in the inspector.
 */
using UnityEngine;

public class WeaponAnimator : MonoBehaviour {
    [SerializeField]
    public Animator m_WeaponAnimator;
}
