using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains all the information about a specific projectile that is relevant for performing game
/// logic during the projectile's runtime.
/// </summary>
public class ProjectileInformation
{
    /// <summary>
    /// The targets in the order the projectile moves towards, might be empty if the projectile doesn't have targets.
    /// </summary>
    public Queue<GEUnit> m_Targets;

    public HashSet<GEUnit> m_EvadingTargets;

    /// <summary>
    /// A function called on each hit.
    /// </summary>
    public Action m_HitCallback;

    /// <summary>
    /// Indicates whether the projectile moves in a ballistic trajectory.
    /// </summary>
    public bool m_IsBallistic;

    /// <summary>
    /// Indicates whether the projectile should start with the attack progress or should it 
    /// wait for a manual call.
    /// </summary>
    public bool m_InstantStart;

    /// <summary>
    /// Indicates whether the attack progress should only be a shooting animation.
    /// </summary>
    public bool m_JustFly;

    /// <summary>
    /// If no target is set, the shot resolves to this point.
    /// </summary>
    public Vector3 m_JustFlyToPosition;

    public ProjectileInformation(Queue<GEUnit> targets, HashSet<GEUnit> evadingTargets = null, Action hitCallback = null, bool instantStart = true, Vector3 justFlyToPosition = default(Vector3))
    {
        m_Targets = targets;
        m_EvadingTargets = evadingTargets;
        m_HitCallback = hitCallback;
        m_InstantStart = instantStart;

        if (justFlyToPosition != (Vector3.zero))
        {
            m_JustFly = true;
            m_JustFlyToPosition = justFlyToPosition;
        }
    }
}
