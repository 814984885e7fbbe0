/*
 * Archer ultimate that rains nine ballistic arrows onto a grid of points offset from the caster.
 * StartSkillLogic zeroes the ultimate charge and plays the animation. When the animation's
 * projectile requests its information, a coroutine on the battlefield launches that projectile and
 * eight clones, each to the next position from GetArrowPositions with a short random gap. All
 * arrows share one target queue, and only the first carries HitCallback, which waits half a second
 * before applying the skill's impact.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillHeroArcherHailOfArrows : BaseSkill
{
    #region Private Variables

    private Projectile m_originalProjectile;
    private ProjectileInformation m_originalProjectileInfo;

    /// <summary>
    /// GetArrowPositions makes rows × perRow positions, and StartProjectiles consumes exactly that
    /// many (the original plus rows × perRow - 1 clones). The two counts must stay in step, or the
    /// queue runs dry.
    /// </summary>
    private int m_arrowRowCount = 3;
    private int m_arrowsPerRow = 3;

    #endregion

    #region Constructor

    public SkillHeroArcherHailOfArrows(GEUnit unit) : base(unit) { }

    protected override void StartSkillLogic()
    { 
        m_unit.Stats.CurrentUltiloadAmount = 0;
        m_unit.LookForward(); // to prevent animation problems if moving to a target
        m_unit.SetAnimatorTrigger("HailOfArrows");
    }   

    public override ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        m_battlefield.StartCoroutine(StartProjectiles(projectile));
        // StartCoroutine runs StartProjectiles synchronously up to its first yield, so
        // m_originalProjectileInfo already holds the info built for this projectile when it is
        // returned.
        return m_originalProjectileInfo;
    }

    private IEnumerator StartProjectiles(Projectile originalProjectile)
    {
        Queue<GEUnit> targetQueue = new Queue<GEUnit>();
        Queue<Vector3> projectilePositions = GetArrowPositions();

        // Original Projectile
        m_originalProjectile = originalProjectile;
        m_originalProjectile.gameObject.name = "Projectile_RainOfArrow_Original";
        // Only this info carries HitCallback, so the impact is triggered through the original
        // arrow alone; the clones share targetQueue but get no callback.
        m_originalProjectileInfo = new ProjectileInformation(targetQueue, null, HitCallback);
        m_originalProjectile.m_projectileInfo = m_originalProjectileInfo;
        m_originalProjectile.StartAsBallisticProjectile(projectilePositions.Dequeue());

        Projectile lastClone = null;

        int counter = 0;
        while (counter < m_arrowRowCount*m_arrowsPerRow - 1)
        {
            Projectile clone;
            if (lastClone == null)
            {
                // The first clone copies the original and each later one copies the previous
                // clone, spawned at that arrow's current position.
                clone = m_root.Clone(m_originalProjectile.gameObject, m_originalProjectile.transform.position).GetComponent<Projectile>();
            }
            else
            {
                clone = m_root.Clone(lastClone.gameObject, lastClone.transform.position).GetComponent<Projectile>();
            }

            clone.CloneFrom(lastClone != null ? lastClone : m_originalProjectile);
            clone.m_projectileInfo = new ProjectileInformation(targetQueue, null);
            clone.StartAsBallisticProjectile(projectilePositions.Dequeue());

            lastClone = clone;

            // delay
            float randomDelay = Random.Range(0.08f, 0.13f);
            yield return new WaitForSeconds(randomDelay);
            counter++;
        }
    }

    private Queue<Vector3> GetArrowPositions()
    {
        Queue<Vector3> queue = new Queue<Vector3>();

        var coreGameStruct = m_root.Registry.GetMonoBehaviour<CoreGameplay>();
        // Starts at the caster's x and z on the ground plane. For a player-side caster, z first
        // moves to the furthest of the caster and any initialized friend, then shifts 4 units
        // along the side's direction.
        Vector3 startPosition = new Vector3(m_unit.UnitTransform.position.x, 0, m_unit.UnitTransform.position.z);
        int sortingFactor = m_unit.Stats.IsPlayersEnemy ? -1 : 1;

        // enemies will fire towards the backmarker
        if (!m_unit.Stats.IsPlayersEnemy)
        {
            if (coreGameStruct.FriendA.IsInitialized)
            {
                startPosition.z = Mathf.Max(coreGameStruct.FriendA.UnitTransform.position.z, startPosition.z);
            }
            if (coreGameStruct.FriendB.IsInitialized)
            {
                startPosition.z = Mathf.Max(coreGameStruct.FriendB.UnitTransform.position.z, startPosition.z);
            }
        }
        
        startPosition.z += sortingFactor*4;

        float totalWidth = m_root.Balancing.m_LaneSize;

        float arrowSpawnWidth = totalWidth / 2f;
        // Spacing scales with lane size. With LaneSize 2, i = -1..1 gives x offsets -2, 0, 2 with
        // ±0.5 jitter, and relative to the shifted start, rows span z 0–5, 5–10 and 10–15 (negated
        // for an enemy caster).
        float arrowXSpace = totalWidth;
        float arrowRowZSpace = totalWidth*2.5f;

        for (int row = 0; row < m_arrowRowCount; row++)
        {
            // i runs from -1 to perRow-2, which centres the row on the start x only when perRow is
            // 3.
            for (int i = -1; i < m_arrowsPerRow - 1; i++)
            {
                Vector3 rowMovePosition = startPosition + new Vector3(i * arrowXSpace, 0, sortingFactor*row * arrowRowZSpace);
                Vector3 randomAreaPosition = new Vector3(Random.Range(-arrowSpawnWidth / 2, arrowSpawnWidth / 2), 0, sortingFactor*Random.Range(0, arrowRowZSpace));

                queue.Enqueue(rowMovePosition + randomAreaPosition);
            }
        }

        return queue;
    }

    #endregion

    #region Callback

    private void HitCallback()
    {
        m_battlefield.StartCoroutine(HitExecution());
    }

    private IEnumerator HitExecution()
    {
        yield return new WaitForSeconds(0.5f);

        DoImpact(); // this delay is for "HitTarget" Ambitions
        
    }


    #endregion
}
