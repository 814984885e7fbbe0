/*
 * Unity component exposing three public AnimationCurve fields, editable in the inspector.
 */
using UnityEngine;

public class SkillAnimCurves : MonoBehaviour
{
    public AnimationCurve m_ChargeAnimCurve;

    public AnimationCurve m_BackStepAnimCurve;

    public AnimationCurve m_SeraphimRayOfLightAnimCurve;

}
