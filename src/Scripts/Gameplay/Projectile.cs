/*
 * Moves a spawned ranged-attack projectile and resolves its hits. Awake finds the effect player
 * and schedules destruction of the game object after 3 seconds. Start launches FlyForward, which
 * pushes the transform along its forward axis every frame. Initialize must follow spawning: it
 * fetches ProjectileInformation from the invoking unit and then starts at once or waits for
 * StartProjectile or StartAsBallisticProjectile. Neither progress coroutine moves the projectile.
 * The straight path watches the distance to each queued target and fires the hit callback on
 * arrival. The ballistic path waits for the projectile to fall below ground height. Both paths end
 * in CleanupProjectile.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SAC.Shared.Enums;

/// <summary>
/// Projectile for range based attacks.
/// </summary>
public class Projectile : MonoBehaviour
{
    /// <summary>
    /// Taken from the Root registry when Root exists, otherwise found by a scene search; used to
    /// play impact effects.
    /// </summary>
    private VisualEffectPlayer m_visualEffectPlayer;

    /// <summary>
    /// Seconds FlyForward and the ballistic flight wait before moving.
    /// </summary>
    [SerializeField]
    private float m_startDelay;
    /// <summary>
    /// Forward speed in units per second, applied per frame as m_speed * Time.deltaTime.
    /// </summary>
    [SerializeField]
    private float m_speed = 5.0f;
    /// <summary>
    /// When set, Awake lifts the projectile 15 units so it can descend onto the target.
    /// </summary>
    [SerializeField]
    private bool m_isBallistic;
    /// <summary>
    /// On arrival, true parents the projectile to the target; false only moves it to the target's x
    /// and z.
    /// </summary>
    [SerializeField]
    private bool m_projectileParentToTarget = true;

    [SerializeField]
    private Vector3 m_offset;

    /// <summary>
    /// Prefab of projectile
    /// </summary>
    [SerializeField]
    private GameObject m_projectile;
    /// <summary>
    /// Lifetime of spawned projectile game object.
    /// </summary>
    [SerializeField]
    private float m_projectileLifetime;

    /// <summary>
    /// This projectile belongs to this Unit.
    /// </summary>
    private GEUnit m_invoker;
    /// <summary>
    /// Effect setting ID and projectile index are passed unchanged to VisualEffectPlayer for impact
    /// effects.
    /// </summary>
    private string m_effectSettingID;
    private int m_projectileIndex;
    /// <summary>
    /// Container for the Game relevant Information about this projectile.
    /// </summary>
    public ProjectileInformation m_projectileInfo;

    private EffectBase m_effectBase;
    private Transform m_transform;
    /// <summary>
    /// Handle of the FlyForward coroutine; StopFlyCoroutine nulls it.
    /// </summary>
    private Coroutine m_flyForwardCoroutine;

    public bool IsBallistic
    {
        get { return m_isBallistic; }
    }

    public Vector3 Offset
    {
        get { return m_offset; }
    }

    /// <summary>
    /// list of current attacked targets
    /// </summary>
    public List<GEUnit> CurrentTargets { get; set; }

    private Root m_root
    {
        get{ return Root.Instance; }
    }

    #region Unity lifecycle
    private void Awake()
    {
        // Falls back to FindObjectOfType when Root.Instance is null.
        m_visualEffectPlayer = m_root != null ? m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>() : FindObjectOfType<VisualEffectPlayer>();
        m_transform = this.transform;
        m_effectBase = GetComponent<EffectBase>();

        if (m_isBallistic)
        {
            m_transform.position += new Vector3(0.0f, 15.0f, 0.0f); // just around 15 seems to work good so happily hardcoded
        }

        // Calls this class's own Destroy(float), so the whole game object is removed 3 seconds
        // after Awake.
        Destroy(3); // Should be the maximum flight duration or so.
    }
    private void Start()
    {
        // Flight starts for every projectile, including ballistic ones, since the progress
        // coroutines never move the transform.
        m_flyForwardCoroutine = StartCoroutine(FlyForward());
    }
    #endregion

    /// <summary>
    /// Sets the invoker.
    /// </summary>
    /// <value>The invoker.</value>
    public void Initialize(GEUnit invoker, string effectSettingId, int projectileIndex)
    {
        m_invoker = invoker;
        m_effectSettingID = effectSettingId;
        m_projectileIndex = projectileIndex;

        if (invoker == null)
        {
            // With no invoker, this Projectile component is removed after 0.1 s and no information
            // is fetched.
            Destroy(this, 0.1f);
            return;
        }

        m_projectileInfo = invoker.GetProjectileInformation(this);

        // A null info still reaches StartProjectile, which then returns without starting anything.
        if (m_projectileInfo == null || m_projectileInfo.m_InstantStart)
        {
            StartProjectile();
        }
    }

    public void StartProjectile()
    {
        if (m_projectileInfo == null)
        {
            return;
        }

        // Straight path; the ballistic path is started only by StartAsBallisticProjectile.
        StartCoroutine(ProjectileProgress());
    }

    public void StartAsBallisticProjectile(Vector3 targetPosition)
    {
        if (m_projectileInfo == null)
        {
            Debug.LogError("[Projectile] Trying to start projectile without informations!");
            return;
        }

        // Sets forward toward the target so GetBallisticStartPosition can back off along that
        // line.
        m_transform.LookAt(targetPosition);
        StartCoroutine(BallisticProjectileProgress(targetPosition));
    }

    private IEnumerator ProjectileProgress()
    {
        Queue<GEUnit> targets = m_projectileInfo.m_Targets;

        // With no targets but a fake target on the invoker, a null placeholder is queued so the
        // loop flies toward that position.
        if (targets.Count == 0 && m_invoker != null && m_invoker.FakeTargetTransform != null)
        {
            targets.Enqueue(null);
            m_projectileInfo.m_JustFly = true;
            m_projectileInfo.m_JustFlyToPosition = m_invoker.FakeTargetTransform.position;
        }

        Action hitCallback = m_projectileInfo.m_HitCallback;
        GEUnit target = null;
        bool lastHitDodged = false;

        while (targets.Count > 0)
        {
            target = targets.Dequeue();
            // A null entry only turns the projectile; no hit callback fires for it.
            if (target == null)
            {
                if (m_projectileInfo.m_JustFly)
                {
                    m_transform.LookAt(m_projectileInfo.m_JustFlyToPosition);
                }
                continue;
            }
            
            // A fresh single-item list per target; a hit callback may remove the target from it to
            // mark a dodge.
            CurrentTargets = new List<GEUnit>();
            CurrentTargets.Add(target);

            Transform targetTransform = null;
            if (target != null)
            {
                targetTransform =  target.UnitBodyTransform ?? target.UnitTransform;
            }

            // Maintain orientation throughout missile's whole flight
            m_transform.LookAt(new Vector3(target.UnitTransform.position.x, m_transform.position.y, target.UnitTransform.position.z));

            while (true)
            {
                // A lost invoker also ends the wait and falls through to the hit step.
                if (target == null || m_invoker == null)
                {
                    break;
                }
                // A dead target ends the coroutine at once, with no hit callback and no cleanup.
                if (target.Stats.CurrentHealth <= 0)
                {
                    yield break;
                }
                
                // Remaining distance along forward minus this frame's step. Example: target 2
                // units ahead, speed 5, deltaTime 0.02 gives 2 - 0.1 = 1.9, so flight continues.
                // Arrival is when the next step would reach the target.
                float distanceToTarget = Vector3.Dot(targetTransform.position - m_transform.position, m_transform.forward)
                    - Mathf.Abs((transform.forward * m_speed * Time.deltaTime).magnitude);
                
                if (distanceToTarget > 0f)
                {
                    yield return null;
                }
                else
                {
                    break;
                }
            }

            if (hitCallback != null)
            {
                hitCallback();
            }

            // The target is missing from CurrentTargets when the callback removed it. That counts
            // as a dodge and plays no impact effect.
            if(CurrentTargets.Contains(target))
            {
                m_visualEffectPlayer.TryPlayEffectSetting(this.gameObject, m_effectSettingID, VFXTrigger.ProjectileImpact, m_projectileIndex);
                lastHitDodged = false;
            }
            else
            {
                lastHitDodged = true;
            }
        }

        // After a dodged last hit, no cleanup runs, so the projectile keeps flying until the Awake
        // timer removes it.
        if(!lastHitDodged)
        {
            CleanupProjectile(target != null ? target.transform : null);
        }
    }

    private IEnumerator FlyForward()
    {
        yield return new WaitForSeconds(m_startDelay);
        while(true)
        {
            // Uses transform.forward, so any LookAt made by the progress coroutines redirects the
            // flight.
            m_transform.position += transform.forward * m_speed * Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator BallisticProjectileProgress(Vector3 targetPosition)
    {
        yield return new WaitForSeconds(m_startDelay);

        // Starts 10 units behind the target along forward. FlyForward carries the projectile down
        // the line until it crosses y = 0.
        Vector3 startPosition = GetBallisticStartPosition(targetPosition);
        m_transform.position = startPosition;
        
        Action hitCallback = m_projectileInfo.m_HitCallback;
        Vector3 direction = m_transform.forward;
        while (m_transform.position.y > 0.0f)
        {
            yield return null;
        }

        StopFlyCoroutine();

        // Clamps the landing height to exactly 0 before the hit callback and impact effect.
        m_transform.position = new Vector3(m_transform.position.x, 0.0f, m_transform.position.z);
        if (hitCallback != null)
        {
            hitCallback();
        }

        m_visualEffectPlayer.TryPlayEffectSetting(this.gameObject, m_effectSettingID, VFXTrigger.ProjectileImpact, m_projectileIndex);

        CleanupProjectile(null);
    }

    private Vector3 GetBallisticStartPosition(Vector3 targetPosition)
    {
        // Example: target (0,0,0), forward (0,-0.6,0.8) gives a start of (0,6,-8).
        Vector3 startPosition = targetPosition - (m_transform.forward * 10.0f);

        return startPosition;
    }

    private void CleanupProjectile(Transform lastTarget)
    {
        if (lastTarget != null)
        {
            if (m_projectileParentToTarget == true)
            {
                // After reparenting, x and z are zeroed locally so the projectile sits on the
                // target. The kept local y is now relative to the target.
                m_transform.SetParent(lastTarget);
                m_transform.localPosition = new Vector3(0.0f, m_transform.localPosition.y, 0.0f);
            }
            else
            {
                m_transform.localPosition = new Vector3(lastTarget.position.x, m_transform.localPosition.y, lastTarget.position.z);
            }

            if (m_flyForwardCoroutine != null)
            {
                StopCoroutine(m_flyForwardCoroutine);
            }
        }
        else
        {
            // Without a target, flight continues for 5 more seconds; Invoke finds StopFlyCoroutine
            // by its name string.
            Invoke("StopFlyCoroutine", 5.0f);
        }

        // Fly-only shots skip the lifetime-based destruction below.
        if (m_projectileInfo.m_JustFly)
        {
            return;
        }

        if (m_projectile != null)
        {
            Destroy(m_projectile, m_projectileLifetime);
        }
        
        // Only a positive EffectBase lifetime schedules removal of the whole game object.
        if (m_effectBase != null && m_effectBase.m_Lifetime > 0.0f)
        {
            Destroy(gameObject, m_effectBase.m_Lifetime);
        }
    }

    private void StopFlyCoroutine()
    {
        if (m_flyForwardCoroutine != null)
        {
            StopCoroutine(m_flyForwardCoroutine);
        }

        // Nulling the handle makes later calls do nothing.
        m_flyForwardCoroutine = null;
    }

    /// <summary>
    /// Copies only invoker, offset, speed, effect ID and placement. Info, index and ballistic flag
    /// keep their own values.
    /// </summary>
    public void CloneFrom(Projectile projectile)
    {
        m_invoker = projectile.m_invoker;

        m_offset = projectile.m_offset;
        m_speed = projectile.m_speed;
        m_effectSettingID = projectile.m_effectSettingID;

        transform.position = projectile.transform.position;
        transform.localPosition = projectile.transform.localPosition;
        // Assigning parent keeps the world position just set.
        transform.parent = projectile.transform.parent;
    }

    /// <summary>
    /// Instance overload that always destroys the whole game object, not just this component.
    /// </summary>
    public void Destroy(float delay = 0f)
    {
        Destroy(gameObject, delay);
    }
}
