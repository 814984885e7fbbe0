/*
 * Drops an area effect that can first wait as a trap until a unit comes within its trigger radius,
 * then applies skill impacts to units inside its effect radius for a set duration, and finally
 * destroys its own GameObject. The public Init turns balancing data into one SkillLogicImpact per
 * listed impact name and passes everything to the private Init. The private Init stores the
 * settings and starts the CheckForImpact coroutine, so all fields must be set before that
 * coroutine runs. All timing, target checks and cleanup happen inside that single coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using UnityEngine;

public class TerrainEffectObject : MonoBehaviour
{
	[SerializeField]
	public bool m_fixedOnUnit = false;
	// the following needs to be set in prefab
	[SerializeField]
	private GameObject m_impactVFX;
	[SerializeField]
	private GameObject m_impactSFX;
	[SerializeField]
	private GameObject m_destroyOnImpact;

	/// <summary>
	/// Polling interval of the trap phase; Init always sets it to 0.01 seconds.
	/// </summary>
	private float m_triggerUpdateInterval;
	private float m_effectUpdateInterval;
	private float m_radiusOfEffect;
	private float m_radiusOfTrigger;
	private float m_effectDuration;
	private bool m_effectSingleApply;
    [SerializeField]
	public bool EffectToMonster = true;
	/// <summary>
	/// Doubles as the phase flag: it is true while the trap waits and is cleared on trigger, and
	/// the effect phase only runs once it is false.
	/// </summary>
	private bool m_isTrap = true;
	private bool m_effectToMonster = true;
	private float m_trapLifeTime = 5f;
	
	private List<SkillLogicImpact> m_impacts;
	/// <summary>
	/// Point around which targets are searched: the unit's transform when Init gets one, otherwise
	/// this object's own transform.
	/// </summary>
	private Transform m_postionTransform;
	private GEUnit m_caster;

	private Root m_root
	{
		get { return Root.Instance; }
	}
	private Battlefield m_battlefield
	{
		get { return m_root != null ? m_root.Registry.GetMonoBehaviour<Battlefield>() : null; }
	}
	private CoreGameplay m_coreGameplay
	{
		get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CoreGameplay>() : null; }
	}

	private VisualEffectPlayer m_visualEffectPlayer
	{
		get { return m_root != null ? m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>() : null; }
	}
	
	// if setToUnit = null then set object to m_transform's location, else set object to setToUnit.
	public void Init(TerrainEffectBalancingData terrainEffectData, bool effectToMonster, Battlefield battlefield, GEUnit unit, int skillLevel, Transform setToUnit = null)
	{
		m_caster = unit;
		
		List<SkillLogicImpact> impacts = new List<SkillLogicImpact>();
		foreach (var impactName in terrainEffectData.Impacts)
		{
			impacts.Add(new SkillLogicImpact(impactName, unit, battlefield, skillLevel));
		}
		
		Init(impacts,
			effectToMonster,
			terrainEffectData.RadiusOfEffect,
			terrainEffectData.EffectDuration,
			terrainEffectData.EffectUpdateInterval,
			terrainEffectData.EffectSingleApply,
			terrainEffectData.Trap,
			terrainEffectData.RadiusOfTrigger,
			terrainEffectData.TrapLifeTime,
			setToUnit);
	}
		
	private void Init(List<SkillLogicImpact> impacts,
		bool effectToMonster,
		float radiusOfEffect,
		float effectDuration,
		float effectUpdateInterval,
		bool effectSingleApply,
		bool isTrap = false,
		float radiusOfTrigger = 0f,
		float trapLifeTime = 0,
		Transform setToUnit = null)
	{
		m_effectSingleApply = effectSingleApply;
		m_trapLifeTime = trapLifeTime;
		m_triggerUpdateInterval = 0.01f;
		m_effectUpdateInterval = effectUpdateInterval;
		m_effectDuration = effectDuration;
		m_isTrap = isTrap;
		m_effectToMonster = effectToMonster;
		m_radiusOfEffect = radiusOfEffect;
		m_radiusOfTrigger = radiusOfTrigger;
		m_impacts = impacts;
		// With no unit given, the effect stays where this object is placed.
		m_postionTransform = setToUnit ?? transform;
		StartCoroutine(CheckForImpact());
	}

	private IEnumerator CheckForImpact()
	{
		// Absolute deadline, e.g. a lifetime of 5 started at Time.time 12 keeps the trap armed
		// until 17.
		float trapTimer = Time.time + m_trapLifeTime;

		// A non-trap skips this loop entirely, because m_isTrap is already false, and goes
		// straight to the effect phase.
		while (m_isTrap && Time.time < trapTimer)
		{
			List<GEUnit> targets = null;
			// Trigger candidates are either AoE targets of the caster around the position, or the
			// hero and the two friends, each added only when initialized.
			if (m_effectToMonster)
			{
				targets = DIContainer.Targeting.GetAoeTargets(m_caster, m_postionTransform.position, m_radiusOfTrigger);
			}
			else
			{
				targets = new List<GEUnit>();
				if (m_coreGameplay.Hero.IsInitialized)
				{
					targets.Add(m_coreGameplay.Hero);
				}
				if (m_coreGameplay.FriendA.IsInitialized)
				{
					targets.Add(m_coreGameplay.FriendA);
				}
				if (m_coreGameplay.FriendB.IsInitialized)
				{
					targets.Add(m_coreGameplay.FriendB);
				}
			}

			foreach (var unit in targets)
			{
				if (Vector3.Distance(unit.transform.localPosition, transform.localPosition) <= m_radiusOfTrigger)
				{
					// Clearing the flag ends the trap loop and enables the effect phase; the break
					// means only the first unit in range plays the impact VFX and SFX.
					m_isTrap = false;
					if (m_impactVFX != null)
					{
						m_visualEffectPlayer.TryPlayEffectSetting(gameObject, m_impactVFX.name, VFXTrigger.Impact);
					}
					if (m_impactSFX != null)
					{
						m_root.AudioManager.PlayFromAsset(m_impactSFX.name, gameObject);
					}
					break;
				}
			}
			// Waiting is skipped once triggered, so the effect phase starts in the same frame.
			if (m_isTrap)
			{
				yield return new WaitForSeconds(m_triggerUpdateInterval);
			}
		}

		//Remove VFX-GO (if there is one)
		Destroy(m_destroyOnImpact);

		// If the trap expires without being triggered, m_isTrap stays true, the effect loop never
		// runs and the object is destroyed at once.
		float effectTimer = Time.time + m_effectDuration;
		List<GEUnit> unitsWithEffect = new List<GEUnit>();
		// Ticks run while time is at or before the deadline, e.g. a duration of 3 with an interval
		// of 1 gives ticks near 0, 1, 2 and 3.
		while (Time.time <= effectTimer && !m_isTrap)
		{
			List<GEUnit> targets = DIContainer.Targeting.GetAoeTargets(m_caster, m_postionTransform.position, m_radiusOfEffect);
			foreach (var unit in targets)
			{
				// With single apply, each unit receives the impacts once over the whole duration,
				// tracked in unitsWithEffect; otherwise it receives them on every tick.
				if (m_effectSingleApply)
				{
					if (!unitsWithEffect.Contains(unit))
					{
						foreach (var impact in m_impacts)
						{
							impact.SingleHit(unit);
							// The VFX plays once per impact, so a unit hit by two impacts gets two
							// plays.
							if (m_impactVFX != null)
							{
								m_visualEffectPlayer.TryPlayEffectSetting(unit.gameObject, m_impactVFX.name, VFXTrigger.Logic);
							}
						}
						unitsWithEffect.Add(unit);
					}
				}
				else
				{
					foreach (var impact in m_impacts)
					{
						impact.SingleHit(unit);
						if (m_impactVFX != null)
						{
							m_visualEffectPlayer.TryPlayEffectSetting(unit.gameObject, m_impactVFX.name, VFXTrigger.Logic);
						}
					}
				}
			}
			yield return new WaitForSeconds(m_effectUpdateInterval);
		}

		Destroy(gameObject);
	}
}
