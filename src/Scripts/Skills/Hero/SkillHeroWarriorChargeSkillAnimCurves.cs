/*
 * Holds two animation curves assigned in the inspector for charge motion.
 */
using UnityEngine;

public class SkillHeroWarriorChargeSkillAnimCurves : MonoBehaviour {
	public AnimationCurve m_ChargeCurve;
	public AnimationCurve m_EaseOutCurve;
}
