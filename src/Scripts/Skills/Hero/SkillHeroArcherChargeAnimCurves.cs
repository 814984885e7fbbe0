/*
 * Unity component holding one inspector-assigned AnimationCurve, m_ChargeCurve.
 */
using UnityEngine;

public class SkillHeroArcherChargeAnimCurves : MonoBehaviour
{
    // SkillHeroArcherCharge
    public AnimationCurve m_ChargeCurve;
}
