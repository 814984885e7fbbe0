/*
 * Turns one projectile into a volley of three arrows. GetProjectileInformation clones the
 * projectile passed in twice, gives arrow n the n-th enemy target and a hit callback with the same
 * index, starts the two clones itself and returns the first arrow's information to the caller.
 * Each hit then applies that arrow's own enemy impact. The friend impact is applied once per cast,
 * guarded by a flag that StartSkillLogic resets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SkillHeroArcherVolley : BaseSkillWithCooldown, IRangedSkill
{
    public SkillHeroArcherVolley(GEUnit unit) : base(unit)
    {
        
    }

    public float SkillRange { get; set; }

    /// <summary>
    /// Both lists share indexes 0 to 2 and are rebuilt on each GetProjectileInformation call.
    /// </summary>
    private List<GEUnit> m_targets;
    private List<Projectile> m_projectiles;
    /// <summary>
    /// Reset on each cast so the friend impact fires on the first arrow hit only.
    /// </summary>
    private bool m_didFriendImpact;

    public override void InitWithParams(Dictionary<string, float> parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        base.InitWithParams(parameters, friendImpacts, enemyImpacts, skillLevel);

        float range;
        if (parameters.TryGetValue("Range", out range))
        {
            SkillRange = range;
        }
        else
        {
            DebugLog.Error(this.GetType() + ": Couldn't find Range-parameter in SkillBalancingData.");
        }
    }
    
    protected override void StartSkillLogic()
    {
        base.StartSkillLogic();

        m_didFriendImpact = false;

        m_unit.LookForward();

        m_unit.SetAnimatorTrigger("Volley");
    }

    public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        if (m_skillBalancingData.EnemyTargetType != SAC.Shared.Enums.SkillTargetType.ClosestRow)
        {
            // A wrong target type only logs a message; the volley still runs.
            Debug.Log("EnemyTargetType in SkillHeroArcherVolley must be closestRow");
        }

        m_projectiles = new List<Projectile>();
        m_targets = GetEnemyTargets();
        m_projectiles.Add(projectile);

        var secondProjectile = m_root.Clone(projectile.gameObject, projectile.transform.position).GetComponent<Projectile>();
        secondProjectile.CloneFrom(projectile);
        m_projectiles.Add(secondProjectile);

        var thirdProjectile = m_root.Clone(projectile.gameObject, projectile.transform.position).GetComponent<Projectile>();
        thirdProjectile.CloneFrom(projectile);
        m_projectiles.Add(thirdProjectile);

        ProjectileInformation returnValue = null;

        Queue<GEUnit> targetQueue = new Queue<GEUnit>();

        // With no targets, returnValue stays null.
        if (m_targets.Count > 0)
        {
            targetQueue.Enqueue(m_targets[0]);
            // A null target gives its arrow a fallback position 5 ahead in z, shifted by -1, 0 or
            // +1 in x for the three arrows, so they spread out.
            if (m_targets[0] == null)
            {
                returnValue = new ProjectileInformation(targetQueue, null, HitCallback1, true, projectile.transform.position + new Vector3(-1f, 0, 5));
            }
            else
            {
                returnValue = new ProjectileInformation(targetQueue, null, HitCallback1, true);                
            }
        }

        if (m_targets.Count > 1)
        {
            Queue<GEUnit> targetQueue2 = new Queue<GEUnit>();
            targetQueue2.Enqueue(m_targets[1]);
            if (m_targets[1] == null)
            {
                secondProjectile.m_projectileInfo = new ProjectileInformation(targetQueue2, null, HitCallback2, true, projectile.transform.position + new Vector3(0, 0, 5));
            }
            else
            {
                secondProjectile.m_projectileInfo = new ProjectileInformation(targetQueue2, null, HitCallback2, true);
            }

            if (m_targets.Count > 2)
            {
                Queue<GEUnit> targetQueue3 = new Queue<GEUnit>();
                targetQueue3.Enqueue(m_targets[2]);
                if(m_targets[2] == null){
                    thirdProjectile.m_projectileInfo = new ProjectileInformation(targetQueue3, null, HitCallback3, true, projectile.transform.position + new Vector3(1, 0, 5));
                }
                else
                {
                    thirdProjectile.m_projectileInfo = new ProjectileInformation(targetQueue3, null, HitCallback3, true);
                }
            }

        }

        // the clones are started manually here
        secondProjectile.StartProjectile();
        // Only the clones are started here; the caller handles the original using the returned
        // information.
        thirdProjectile.StartProjectile();

        return returnValue;
    }

    private void HitCallback1()
    {
        HitCallback(0);
    }

    private void HitCallback2()
    {
        HitCallback(1);
    }

    private void HitCallback3()
    {
        HitCallback(2);
    }

    private void HitCallback(int projectileIndex)
    {
        // Cleans up the targets of the arrow that hit, not those of the whole volley.
        CleanupTargets(m_projectiles[projectileIndex].CurrentTargets);
        PlayMissOnEvadingTargets();

        if (!m_didFriendImpact)
        {
            DoImpactToFriends();
            m_didFriendImpact = true;
        }

        // Example: with targets A, null, C, arrow 0 hits A, arrow 1 only does the friend check and
        // adds charge, and arrow 2 hits C.
        if (m_targets[projectileIndex] != null)
        {
            DoImpactToSingleEnemy(m_targets[projectileIndex]);
        }

        if (m_unit != null)
        {
            // Charge is added on every arrow hit, so one volley can add it up to three times.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }
}
