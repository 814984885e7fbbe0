/*
 * Runs one use of a skill for a unit as a small state machine. ExecuteSkill marks the skill active
 * and calls the subclass's StartSkillLogic, which fills a queue of step actions and starts
 * animations. Outside callers then run those steps one at a time through NextStep, and a coroutine
 * on the unit calls Cleanup after the skill duration if nothing ended the skill earlier. Duration,
 * cooldown, ultimate bonus and target types come from balancing data looked up by the runtime
 * class name. Impacts built in InitWithParams are applied through DoImpact, which rolls evasion
 * for enemies before hitting them, while GetConditionTarget checks the balancing conditions to
 * decide whether and at whom the skill can be used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using System;
using ProcParameters = System.Collections.Generic.Dictionary<string, float>;

public abstract class BaseSkill
{
    /// <summary>
    /// Index of the next logic step; NextStep passes it to OnStepDone before raising it, and
    /// ExecuteSkill and Cleanup reset it to 0.
    /// </summary>
    protected int m_step;
    protected GEUnit m_unit;    
    /// <summary>
    /// Set at the start of ExecuteSkill and cleared only by Cleanup; ExecuteSkill refuses to start
    /// while it is true, and NextStep does nothing while it is false.
    /// </summary>
    bool m_isSkillActive;
    /// <summary>
    /// Handle of the running SkillDurationTimer, started on the unit's MonoBehaviour; null when no
    /// timer runs.
    /// </summary>
    Coroutine m_SkillDurationCoroutine;
    /// <summary>
    /// Seconds the skill stays active before the timer forces Cleanup; the value 6 stays in place
    /// only when the constructor returns early because skill balancing data is missing.
    /// </summary>
    protected float m_skillDuration = 6f;

    /// <summary>
    /// Subclass hook called by NextStep after each step has run.
    /// </summary>
    protected Action<int> OnStepDone;
    /// <summary>
    /// Step actions filled by StartSkillLogic in subclasses and consumed in order, one per NextStep
    /// call.
    /// </summary>
    protected Queue<Action> m_logicSteps;

    /// <summary>
    /// One-shot callback: Cleanup invokes it when it ends an active skill and then sets it to null,
    /// so a caller has to assign it again for each use.
    /// </summary>
    public Action OnFinish;

    /// <summary>
    /// Base amount added to the unit's ultimate load on each hit callback, read from balancing.
    /// </summary>
    protected int m_ultimateBonus;
    protected Battlefield m_battlefield;
    /// <summary>
    /// Enemies that evaded the current hit; the set is replaced on each CleanupTargets call.
    /// </summary>
    protected HashSet<GEUnit> m_evadingTargets;

    /// <summary>
    /// Cooldown in seconds before spirit reduction, taken from balancing; stays 0 if no skill
    /// balancing is found.
    /// </summary>
    protected int m_coolDown = 0;
    protected SkillBalancingData m_skillBalancingData;
    protected List<SkillLogicImpact> m_skillFriendImpacts = new List<SkillLogicImpact>();
    protected List<SkillLogicImpact> m_skillEnemyImpacts = new List<SkillLogicImpact>();

    abstract protected void StartSkillLogic();

    protected BaseSkill(GEUnit unit)
    {
        this.IsUltimate = false;
        this.m_unit = unit;
        this.m_logicSteps = new Queue<Action>();

        // Balancing is keyed by the runtime type name, so each concrete skill class needs its own
        // entry; without one the constructor stops here, and cooldown, ultimate bonus and the 6
        // second duration keep their defaults.
        m_skillBalancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(this.GetType().ToString());
        if (m_skillBalancingData == null)
        {
            Debug.LogError("Skill balancing data for: " + this.GetType().ToString() + " not found");
            return;
        }

        m_coolDown = m_skillBalancingData.CoolDown;
        m_ultimateBonus = m_skillBalancingData.UltimateBonus;

        // The comparison is on exact types, so only these two classes take their duration from
        // unit balancing; every other class, including any subclass of them, takes the else
        // branch.
        if (GetType() == typeof(MeleeBaseAttack) || GetType() == typeof(RangeBaseAttack))
        {
            // Monsters and player-side units keep their base attack durations in different
            // balancing records keyed by unit type; a missing record falls back to 1.5 seconds.
            if (unit.Stats.Party == UnitParty.Monster)
            {
                MonsterUnitBalancingData monsterUnitBalancingData = DIContainer.BalancingProvider.GetBalancingData<MonsterUnitBalancingData>(unit.Stats.UnitType.ToString());
                if (monsterUnitBalancingData == null)
                {
                    Debug.LogError("Skill balancing data for: " + this.GetType().ToString() + " not found");
                    m_skillDuration = 1.5f;
                    return;
                }
                m_skillDuration = GetType() == typeof(MeleeBaseAttack) ? monsterUnitBalancingData.MeleeBaseAttackDuration : monsterUnitBalancingData.RangeBaseAttackDuration;
                return;
            }
            PlayerUnitBalancingData playerUnitBalancingData = DIContainer.BalancingProvider.GetBalancingData<PlayerUnitBalancingData>(unit.Stats.UnitType.ToString());
            if (playerUnitBalancingData == null)
            {
                Debug.LogError("Skill balancing data for: " + this.GetType().ToString() + " not found");
                this.m_skillDuration = 1.5f;
                return;
            }
            this.m_skillDuration = GetType() == typeof(MeleeBaseAttack) ? playerUnitBalancingData.MeleeBaseAttackDuration : playerUnitBalancingData.RangeBaseAttackDuration;
            return;
        }
        else
        {
            float ueDuration;
            // The duration adds a per-skill value from the root's duration assignment to the
            // balancing Duration; if the lookup fails, an error is logged and the sum still uses
            // whatever the out value holds.
            if (!m_root.SkillDurationAssignment.TryGetNumberValue(GetType().ToString(), out ueDuration))
            {
                DebugLog.Error(GetType(), "Couldn't find skill duration.");
            }
            m_skillDuration = ueDuration + m_skillBalancingData.Duration;
        }
    }
    /*******************
     * Public Variables *
     *******************/
    protected Root m_root
    {
        get
        {
            return Root.Instance;
        }
    }
    public bool IsSkillActive
    {
        get 
        { 
            return m_isSkillActive;
        }
    }
    public bool IsUltimate
    {
        get;
        set;
    }

    /// <summary>
    /// Reads balancing directly, so this requires the constructor to have found skill balancing
    /// data.
    /// </summary>
    public PvPaiSkillType GetPvPSkillType()
    {
        return m_skillBalancingData.PvPaiSkillType;
    }

    /// <summary>
    /// The level is taken from the first enemy impact, else from the first friend impact, else it
    /// is 0; InitWithParams builds all impacts with the same level.
    /// </summary>
    public int GetSkillLevel()
    {
        if (this.m_skillEnemyImpacts != null && m_skillEnemyImpacts.Count > 0)
        {
            return this.m_skillEnemyImpacts[0].SkillImpactBalancing.SkillLevel;
        }

        if (this.m_skillFriendImpacts != null && m_skillFriendImpacts.Count > 0)
        {
            return this.m_skillFriendImpacts[0].SkillImpactBalancing.SkillLevel;
        }

        return 0;
    }

    /********************
     * Public Functions *
     ********************/
    public void ExecuteSkill()
    {
        // A caster at zero or less health, a wave or sequence pause, or a skill that is already
        // running all turn the call into a no-op.
        if (m_unit.Stats.CurrentHealth <= 0)
        {
            return;
        }
        if (m_root.Gamestate.IsWaitingForNextWave || m_unit == null || m_root.Gamestate.IsWaitingForNextSequenceStep)
        {
            return;
        }
        if (m_isSkillActive)
        {
            DebugLog.Error(GetType(), "Trying to initialize skill while still active! -> " + this.GetType(), m_unit.gameObject);
            return;
        }
        // The skill is marked active before StartSkillLogic so that a subclass which aborts can
        // call Cleanup, which only acts on an active skill.
        m_isSkillActive = true;
        m_unit.SetLastSkill(this);


        m_step = 0;
        this.StartSkillLogic();
        // StartSkillLogic ends the skill itself when it cannot run. Only a skill that is still
        // active gets the duration timer, which ends it after m_skillDuration seconds if nothing
        // else does.
        if (m_isSkillActive)
        {
            if (m_SkillDurationCoroutine != null && m_unit != null)
            {
                Debug.LogError(this.GetType() + ": Trying to start skill coroutine while it is still running!", m_unit.gameObject);
                return;
            }

            m_SkillDurationCoroutine = m_unit.StartCoroutine(SkillDurationTimer());
        }
        else
        {
            // This is reached only when the skill is already inactive, so Cleanup returns false
            // without raising OnFinish again.
            Cleanup();
        }
    }
    
    /// <summary>
    /// Runs the next queued step. Returns true if an entry was taken from the queue, even a null
    /// entry, which still advances the index. Returns false when the skill is inactive or the queue
    /// is empty, and the empty case also logs an error.
    /// </summary>
    public bool NextStep()
    {
        if (m_isSkillActive)
        {
            if (m_logicSteps.Count > 0)
            {
                Action nextStep = m_logicSteps.Dequeue();
                if (nextStep != null)
                {
                    nextStep();
                }
                if (OnStepDone != null)
                {
                    // The index passed is the value before the increment, so the first step
                    // reports 0 and the second reports 1.
                    this.OnStepDone((m_step));
                }
                m_step++;
                return true;
            }
            DebugLog.Error(GetType(), "Next step is called but no logic steps are left!", m_unit != null ? m_unit.gameObject : null);
        }
        return false;
    }

    /*********************
     * Protected Functions *
     *********************/
    private IEnumerator SkillDurationTimer()
    {
        yield return new WaitForSeconds(m_skillDuration);
        // The handle is cleared before Cleanup so that Cleanup does not try to stop the coroutine
        // that is calling it; Cleanup logs an error if steps remain because time ran out first.
        m_SkillDurationCoroutine = null;
        Cleanup();
    }


    protected virtual IEnumerator ExecuteLogic()
    {
        yield break;
    }

    /*********************
     * Virtual Functions *
     *********************/
    public virtual float GetSkillCooldownState()
    {
        return 0;
    }

    public virtual void UpdateSkillCooldownState()
    { }

    public virtual void ResetSkillCooldown()
    {}

    /// <summary>
    /// The battlefield is fetched from the registry before the impacts are built, because each
    /// SkillLogicImpact receives it. Impacts are appended, so a second call adds a second set.
    /// </summary>
    public virtual void InitWithParams(ProcParameters parameters, List<string> friendImpacts, List<string> enemyImpacts, int skillLevel)
    {
        m_battlefield = m_root.Registry.GetMonoBehaviour<Battlefield>();

        if (friendImpacts != null)
        {
            foreach (string impactName in friendImpacts)
            {
                m_skillFriendImpacts.Add(new SkillLogicImpact(impactName, m_unit, m_battlefield, skillLevel));
            }
        }
        if (enemyImpacts != null)
        {
            foreach (string impactName in enemyImpacts)
            {
                m_skillEnemyImpacts.Add(new SkillLogicImpact(impactName, m_unit, m_battlefield, skillLevel));
            }
        }
    }

    /// <summary>
    /// Rolls evasion for each target and removes evaders from the caller's list in place, walking
    /// backwards so that RemoveAt does not skip the element that slides into the freed index.
    /// </summary>
    protected void CleanupTargets(List<GEUnit> listToClean)
    {
        m_evadingTargets = new HashSet<GEUnit>();
        for (int unitIdx = listToClean.Count - 1; unitIdx >= 0; unitIdx--)
        {
            float evasionChance = listToClean[unitIdx].Stats.EvasionChance.GetAttributeValue(0.0f, -1, 0.0f, 1.0f);
            // A target with an evasion chance of 0.25 evades when the random value between 0 and 1
            // falls below 0.25, about one roll in four.
            float randomValue = UnityEngine.Random.Range(0.0f, 1.0f);
            if (randomValue < evasionChance)
            {
                m_evadingTargets.Add(listToClean[unitIdx]);

                listToClean.RemoveAt(unitIdx);
            }
        }
    }

    /// <summary>
    /// Depends on CleanupTargets having set m_evadingTargets. Monsters show the missed text and
    /// other units the evade text, styled as a debuff for the player's enemies and as a buff
    /// otherwise.
    /// </summary>
    protected void PlayMissOnEvadingTargets()
    {
        foreach (GEUnit evadingTarget in m_evadingTargets)
        {
            evadingTarget.EnqueueCombatText(DIContainer.LocaService.Tr(evadingTarget.Stats.Party == UnitParty.Monster ? "CombatText_Missed" : "CombatText_Evade"), evadingTarget.Stats.IsPlayersEnemy ? TextType.Debuff : TextType.Buff);
        }
    }

    /// <summary>
    /// Aims the projectile at the first living enemy target only and turns the caster toward it;
    /// with no target the queue stays empty. The hit is routed to ProjectileHitCallback.
    /// </summary>
    public virtual ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        Queue<GEUnit> units = new Queue<GEUnit>();
        List<GEUnit> enemyTargets = GetEnemyTargets(false);
        if (enemyTargets.Count > 0 && enemyTargets[0] != null)
        {
            units.Enqueue(enemyTargets[0]);
            this.m_unit.transform.LookAt(enemyTargets[0].transform);
        }
        return new ProjectileInformation(units, null, ProjectileHitCallback, true, default(Vector3));
    }

    public virtual void ProjectileHitCallback()
    {   
        DoImpact();
        if (m_unit != null)
        {
            // Random.Range with int arguments excludes the maximum, so a bonus of 30 adds between
            // 20 and 39.
            m_unit.Stats.CurrentUltiloadAmount += m_ultimateBonus + UnityEngine.Random.Range(-10, 10);
        }
    }

    /// <summary>
    /// Returns true only when it ended an active skill. forceCleanup empties the step queue even
    /// for an inactive skill, because the clearing happens before the inactive check.
    /// </summary>
    public virtual bool Cleanup(bool forceCleanup = false)
    {
        if (m_unit == null)
        {
            return false;
        }

        if (forceCleanup)
        {
            m_logicSteps.Clear();
        }

        if (!m_isSkillActive)
        {
            return false;
        }

        // Leftover steps mean the skill ended before all NextStep calls happened, for example when
        // the duration timer fired; they are not removed here.
        if (m_logicSteps.Count > 0)
        {
            DebugLog.Error(GetType(), "Cleanup is called but there are still logic steps left!", m_unit != null ? m_unit.gameObject : null);
        }

        if (m_SkillDurationCoroutine != null)
        {
            this.m_unit.StopCoroutine(m_SkillDurationCoroutine);
            m_SkillDurationCoroutine = null;
        }

        m_isSkillActive = false;
        m_step = 0;

        if (OnFinish != null)
        {
            // OnFinish is cleared after the call, so it fires at most once per assignment.
            OnFinish();
            OnFinish = null;
        }
        return true;
    }


    public virtual bool IsPreconditionFullfilled()
    {
        return true;
    }

    /// <summary>
    /// Filters candidates by one condition. HP conditions compare CurrentHealth divided by
    /// MaxHealth with the value, and condition types not listed keep every candidate.
    /// </summary>
    private List<GEUnit> GetConditionTargetFromList(List<GEUnit> listOfCandidats, ConditionType conditionType, float value)
    {
        List<GEUnit> units = new List<GEUnit>();
        foreach (GEUnit candidat in listOfCandidats)
        {
            switch (conditionType)
            {
                case ConditionType.HPMoreThan:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth > value)
                    {
                        units.Add(candidat);
                    }
                    break;

                case ConditionType.HPMoreOrEqual:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth >= value)
                    {
                        units.Add(candidat);
                    }
                    break;

                case ConditionType.HPEqual:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth == value)
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.HPLessOrEqual:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth <= value)
                    {
                        units.Add(candidat);
                    }
                    break;

                case ConditionType.HPLessThan:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth < value)
                    {
                        units.Add(candidat);
                    }
                    break;

                case ConditionType.UnitIsDead:
                    if (candidat.Stats.CurrentHealth / candidat.Stats.MaxHealth <= 0)
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.HasBuff:
                    if (candidat.Stats.ActiveBuffs.Count > 0)
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.HasDebuff:
                    if (candidat.Stats.ActiveDebuffs.Count > 0)
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.HasNoBuff:
                    if (candidat.Stats.ActiveBuffs.Count == 0)
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.HasNoDebuff:
                    if (candidat.Stats.ActiveDebuffs.Count == 0)
                    {
                        units.Add(candidat);
                    }
                    break;

                case ConditionType.StateIsPoison:
                    if (candidat.Stats.ActiveDebuffs.ContainsKey(BuffEffect.Poison))
                    {
                        units.Add(candidat);
                    }
                    break;
                case ConditionType.MonsterEnemyInMeleeRange:
                    {
                        float meleeAttackDistance = m_root.Balancing.MeleeMovmentDistance(candidat, m_unit);
                        // A candidate qualifies when its z distance is under 1.5 times the melee
                        // movement distance; for example, a melee distance of 2 accepts z gaps
                        // below 3.
                        if (Mathf.Abs(candidat.GetZPosition() - m_unit.GetZPosition()) < (meleeAttackDistance * 1.5f))
                        {
                            units.Add(candidat);
                        }

                    }
                    break;
                default:
                    units.Add(candidat);
                    break;
            }
        }

        return units;
    }
    /// <summary>
    /// The candidate pool is all monsters; notSelf removes the caster from that list before
    /// filtering.
    /// </summary>
    private List<GEUnit> GetConditionTargetMonster(ConditionType conditionType, float value, bool notSelf)
    {
        List<GEUnit> listOfCandidats = DIContainer.Targeting.GetTargets(SkillTargetType.AllMonsters, m_unit);
        if (notSelf)
        {
            listOfCandidats.Remove(this.m_unit);
        }
        return GetConditionTargetFromList(listOfCandidats, conditionType, value);
    }

    /// <summary>
    /// The candidate pool is the player and all friends from targeting; notSelf removes the caster
    /// before filtering.
    /// </summary>
    private List<GEUnit> GetConditionTargetPlayer(ConditionType conditionType, float value, bool notSelf)
    {
        List<GEUnit> listOfCandidats = DIContainer.Targeting.GetPlayerAndAllFriends(false);
        if (notSelf)
        {
            listOfCandidats.Remove(this.m_unit);
        }

        return GetConditionTargetFromList(listOfCandidats, conditionType, value);
    }

    private List<GEUnit> GetConditionTargetSelf(ConditionType conditionType, float value)
    {
        List<GEUnit> listOfCandidats = new List<GEUnit> { this.m_unit };

        return GetConditionTargetFromList(listOfCandidats, conditionType, value);
    }

    /// <summary>
    /// Tracks which missing-health step MissingHealthIntervall waits for next; it starts at 1 and
    /// persists across calls for the life of the skill object.
    /// </summary>
    int m_healtIntervale = 1;
    /// <summary>
    /// Checks a condition against the battlefield or the caster rather than against individual
    /// candidates; condition types without a case here count as fulfilled.
    /// </summary>
    private bool IsGlobalConditionFulfilled(SkillCondition condition)
    {
        // The FrontUnit targets form the pool for the melee range checks.
        List<GEUnit> allMonsters = DIContainer.Targeting.GetTargets(SkillTargetType.FrontUnit, m_unit);
        switch (condition.ConditionType)
        {

            case ConditionType.MonsterEnemyInMeleeRange:
                if (allMonsters == null)
                {
                    return false;
                }
                foreach (GEUnit unit in allMonsters)
                {

                    if (DIContainer.Targeting.IsTargetInMeleeRange(m_unit, unit))
                    {
                        return true;
                    }
                }
                return false;

            // Falls out of the switch to true when no front unit is in melee range.
            case ConditionType.NoMonsterEnemyInMeleeRange:
                if (allMonsters == null)
                {
                    return true;
                }
                foreach (GEUnit unit in allMonsters)
                {
                    if (DIContainer.Targeting.IsTargetInMeleeRange(m_unit, unit))
                    {
                        return false;
                    }
                }
                break;
            case ConditionType.HealthBelowMax:
                return m_unit.Stats.CurrentHealth < m_unit.Stats.MaxHealth;

            case ConditionType.EnemyCountBelow:
                // Fulfilled only while the battlefield enemy count is below the condition value;
                // for example, a value of 3 passes with 2 enemies and fails with 3.
                if (m_battlefield.EnemyCount >= condition.ConditionValue)
                {
                    return false;
                }
                break;

            // Passes once per lost slice of health. With a value of 0.25 and m_healtIntervale at
            // 1, it passes when the health ratio is at most 0.75. At a ratio of 0.7, the missing
            // part 0.3 gives floor(0.3 / 0.25) + 1 = 2, so the next pass needs a ratio of 0.5 or
            // less.
            case ConditionType.MissingHealthIntervall:
                {
                    // A value of 0 or less disables the interval, and the check always passes.
                    if(condition.ConditionValue <= 0)
                    {
                        return true;
                    }
                    if(m_healtIntervale == 0)
                    {
                        return false;
                    }
                    float newIntervale = (1.0f - m_unit.Stats.CurrentHealth / m_unit.Stats.MaxHealth);
                    if(1.0f - m_healtIntervale * condition.ConditionValue < m_unit.Stats.CurrentHealth / m_unit.Stats.MaxHealth)
                    {
                        return false;
                    }
                    m_healtIntervale = Mathf.FloorToInt(newIntervale / condition.ConditionValue) + 1;
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Looks up balancing again on each call. Without conditions, the first front unit is the
    /// target. Otherwise the first condition must hold globally and picks the candidate pool by
    /// side. Each further condition must also hold globally and then filters the pool, and a failed
    /// one empties it. The first remaining candidate is returned, or null if none is left.
    /// </summary>
    public GEUnit GetConditionTarget()
    {
        GEUnit targetUnit = null;
        SkillBalancingData balancingData = DIContainer.BalancingProvider.GetBalancingData<SkillBalancingData>(this.GetType().ToString());
        if (balancingData == null)
        {
            return null;
        }
        List<GEUnit> listOfCandidats = null;
        if (balancingData.SkillCondition != null && balancingData.SkillCondition.Count != 0)
        {
            List<SkillCondition> conditions = new List<SkillCondition>(balancingData.SkillCondition);
            if (conditions.Count > 0)
            {
                var mainCondition = conditions[0];
                bool globalCondition = IsGlobalConditionFulfilled(mainCondition);
                if (globalCondition)
                {
                    switch (mainCondition.ConditionTargets)
                    {
                        case ConditionTargets.Enemies:
                            // Sides are relative to the caster: for the player's enemies, Enemies
                            // means the player's side and Friends means the monsters.
                            listOfCandidats = m_unit.Stats.IsPlayersEnemy ? GetConditionTargetPlayer(mainCondition.ConditionType, mainCondition.ConditionValue, false) : GetConditionTargetMonster(mainCondition.ConditionType, mainCondition.ConditionValue, false);
                            break;

                        case ConditionTargets.Self:
                            listOfCandidats = GetConditionTargetSelf(mainCondition.ConditionType, mainCondition.ConditionValue);
                            break;

                        case ConditionTargets.Friends:
                            listOfCandidats = m_unit.Stats.IsPlayersEnemy ? GetConditionTargetMonster(mainCondition.ConditionType, mainCondition.ConditionValue, false) : GetConditionTargetPlayer(mainCondition.ConditionType, mainCondition.ConditionValue, false);
                            break;

                        case ConditionTargets.FriendsNotSelf:
                            listOfCandidats = m_unit.Stats.IsPlayersEnemy ? GetConditionTargetMonster(mainCondition.ConditionType, mainCondition.ConditionValue, true) : GetConditionTargetPlayer(mainCondition.ConditionType, mainCondition.ConditionValue, true);
                            break;
                    }
                    // The first condition is removed so the loop applies only the remaining ones.
                    conditions.Remove(mainCondition);
                    foreach (var condition in conditions)
                    {
                        bool isGloabConditionFulfilled = IsGlobalConditionFulfilled(condition);
                        if (isGloabConditionFulfilled)
                        {
                            listOfCandidats = GetConditionTargetFromList(listOfCandidats, condition.ConditionType, condition.ConditionValue);
                        }
                        else
                        {
                            listOfCandidats?.Clear();
                        }
                    }
                }                
            }
        }
        else
        {
            listOfCandidats = DIContainer.Targeting.GetTargets(SkillTargetType.FrontUnit, m_unit);
        }


        if (listOfCandidats != null)
        {
            if (listOfCandidats.Count > 0)
            {
                targetUnit = listOfCandidats[0];
            }
        }
        return targetUnit;
    }

    /// <summary>
    /// True exactly when GetConditionTarget finds a unit.
    /// </summary>
    public bool IsSkillConditionFulfilled()
    {
        return GetConditionTarget() != null;
    }


    /// <summary>
    /// The targeting service picks targets using the balancing target type; includeDead is passed
    /// through.
    /// </summary>
    public List<GEUnit> GetEnemyTargets(bool includeDead = false)
    {
        return DIContainer.Targeting.GetTargets(m_skillBalancingData.EnemyTargetType, m_unit, this, includeDead);
    }

    public List<GEUnit> GetFriendTargets(bool includeDead)
    {
        return DIContainer.Targeting.GetTargets(m_skillBalancingData.FriendTargetType, m_unit, this, includeDead);
    }

    /// <summary>
    /// Applies every friend impact except animation triggers, which DoImpactToFriends fires once. A
    /// dead friend receives only Summon impacts, and chainValue is handed to each hit.
    /// </summary>
    public void DoImpactToSingleFriend(GEUnit friend, float chainValue = 1)
    {
        if (friend == null || m_skillFriendImpacts == null)
        {
            return;
        }

        foreach (SkillLogicImpact impact in m_skillFriendImpacts)
        {
            if (impact != null && impact.SkillImpactBalancing != null)
            {
                if (impact.SkillImpactBalancing.ImpactType == ImpactType.PlaySkillAnim)
                {
                    continue;
                }

                if (friend.Stats.CurrentHealth > 0 || impact.SkillImpactBalancing.ImpactType == ImpactType.Summon)
                {
                    impact.SingleHit(friend, chainValue, false, this);
                }
            }
        }
    }

    public void DoImpactToFriends()
    {
        // Dead friends are included so that Summon impacts can still reach them.
        List<GEUnit> friendTargets = GetFriendTargets(true);

        foreach (SkillLogicImpact impact in m_skillFriendImpacts.FindAll(impact => impact.SkillImpactBalancing.ImpactType == ImpactType.PlaySkillAnim))
        {
            impact.SingleHit(null, 1, false, this); //Animation triggern
        }

        foreach (GEUnit thisTarget in friendTargets)
        {
            DoImpactToSingleFriend(thisTarget);
        }
    }


    /// <summary>
    /// Relies on m_evadingTargets from an earlier CleanupTargets call. An evading enemy gets
    /// nothing, a dead one gets only Summon impacts, and skillRangeBasedDamageModifier is handed to
    /// each hit.
    /// </summary>
    public void DoImpactToSingleEnemy(GEUnit enemy, float skillRangeBasedDamageModifier = 1)
    {
        if (enemy == null || m_skillEnemyImpacts == null)
        {
            return;
        }
        if (m_evadingTargets.Contains(enemy))
        {
            return;
        }

        foreach (SkillLogicImpact impact in m_skillEnemyImpacts)
        {
            if (impact != null && impact.SkillImpactBalancing != null)
            {
                if (impact.SkillImpactBalancing.ImpactType == ImpactType.PlaySkillAnim)
                {
                    continue;
                }

                if (enemy.Stats.CurrentHealth > 0 || impact.SkillImpactBalancing.ImpactType == ImpactType.Summon)
                {
                    impact.SingleHit(enemy, skillRangeBasedDamageModifier, false, this);
                }
            }
        }
    }

    /// <summary>
    /// Order matters here: animation impacts fire once with no target, then evasion is rolled and
    /// shown, and only the remaining enemies receive impacts.
    /// </summary>
    public void DoImpactToEnemies()
    {
        List<GEUnit> enemyTargets = GetEnemyTargets(true);
        foreach (SkillLogicImpact impact in m_skillEnemyImpacts.FindAll(impact => impact.SkillImpactBalancing.ImpactType == ImpactType.PlaySkillAnim))
        {
            impact.SingleHit(null, 1, false, this); //Animation triggern
        }

        // A player-side caster whose skill targets other units but finds none shows a missed text
        // on itself.
        if (m_unit != null && !m_unit.Stats.IsPlayersEnemy && m_skillBalancingData.EnemyTargetType != SkillTargetType.Self && enemyTargets.Count == 0)
        {
            m_unit.EnqueueCombatText(DIContainer.LocaService.Tr("CombatText_Missed"), TextType.Buff);
        }

        // Removes evaders from enemyTargets and sets m_evadingTargets, which
        // PlayMissOnEvadingTargets and DoImpactToSingleEnemy then read.
        CleanupTargets(enemyTargets);
        PlayMissOnEvadingTargets();

        foreach (GEUnit thisEnemy in enemyTargets)
        {
            if (thisEnemy == null)
            {
                continue;
            }

            // if enemy is not evading
            if (!m_evadingTargets.Contains(thisEnemy)) 
            {
                DoImpactToSingleEnemy(thisEnemy);
            }
        }
    }

    /// <summary>
    /// Applies enemy impacts, then friend impacts; the hit callback and the damage steps in these
    /// files go through here.
    /// </summary>
    public void DoImpact()
    {
        DoImpactToEnemies();
        DoImpactToFriends();
    }

    /// <summary>
    /// Counts dead targets too, since GetEnemyTargets is called with includeDead set to true.
    /// </summary>
    public bool HasTarget()
    {
        return GetEnemyTargets(true).Count > 0;
    }
}
