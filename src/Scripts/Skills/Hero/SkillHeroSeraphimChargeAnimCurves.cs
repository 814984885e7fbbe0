using UnityEngine;

/// <summary>
/// Animation curve for the 'Charge' skill
/// </summary>
public class SkillHeroSeraphimChargeAnimCurves : MonoBehaviour
{
    ///<summary>
    /// Curve describes the offset to the hero character's position, over the period of 2.5 seconds.
    /// </summary>
    public AnimationCurve m_ChargeCurve;

    ///<summary>
    /// Curve describes the brightness of the 'Glow' object in the hero character particle effect, 
    /// over the period of 2.5 seconds.
    /// </summary>
    public AnimationCurve m_RayOGLightCurve;
}
