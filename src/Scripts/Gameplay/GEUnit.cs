/*
 * Runs one battlefield unit: its movement each frame, animator parameters, health, damage, kill
 * rewards, buffs, debuffs and floating combat text. InitializeUnit must run before anything else.
 * It creates the combat text queue and the buff manager, finds or adds the AI component, sets
 * health to full, starts the AI with a delay and starts the regeneration coroutine. Update does
 * nothing until then. Damage flows from ReceiveDamage through ApplyDamage into ChangeHealth.
 * ChangeHealth fills ultimate charge, changes health, drives the hero's camera effects and queues
 * text, which CombatTextCoroutine shows one entry at a time. Skill and cooldown queries are passed
 * to the AI component and return fixed defaults when it is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SAC.Shared.BalancingData;
using SAC.Shared.Enums;
using SAC.Shared.Services.UnitAttributeSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The AI component chosen in InitializeUnit makes the decisions; this class applies their results
/// to the transform, the animator and the stats, and shares Root.Instance and its registry with the
/// rest of the game.
/// </summary>
public class GEUnit : MonoBehaviour, IGridElement
{
    // metadata & capsulation
    public bool m_AutoMoveUnitToMesh = true; // Moves the unit to its mesh every frame

    /// <summary>
    /// Holds health, party, state, lane and attribute values; nearly every method below reads or
    /// writes it.
    /// </summary>
    [SerializeField] private UnitStats m_stats;
    [SerializeField] private EnemyHealthbar m_healthbarPrefab;
    [SerializeField] private Transform m_fakeTargetTransform;

    /// <summary>
    /// Created in InitializeUnit; AddBuff, AddBuffEffect and CleanupEffects call it without a null
    /// check, so they need InitializeUnit to have run first.
    /// </summary>
    private BuffManagement m_buffManager;
    private EnemyHealthbar m_healthbarInstance;
    private AIBase m_ai;
    /// <summary>
    /// Random delay from 0 to 0.2 seconds set in InitializeUnit, used by StartAICoroutine so that
    /// units placed before the battle do not all start their AI in the same frame.
    /// </summary>
    private float m_randomAITimer;
    private SimpleBalancing m_simpleBalancing;

    public UnitStats Stats
    {
        get { return m_stats; }
        set { m_stats = value; }
    }

    public Transform FakeTargetTransform
    {
        get { return m_fakeTargetTransform; }
    }

    public BuffManagement BuffManagement
    {
        get { return m_buffManager; }
    }

    public float AITimer
    {
        get { return m_randomAITimer; }
    }

    /// <summary>
    /// Resolved again on each access; Update, ChangeHealth and the delayed callbacks all go through
    /// it.
    /// </summary>
    private Root m_root
    {
        get { return Root.Instance; }
    }

    //gameplay
    private Transform m_unitTransform;
    private GEUnitModelLinker m_unitModelLinker;

    private AnimationEventControlGameObjects m_animEventGameObjects;
    private AnimationEventControlParticleSystems m_animEventParticleSystems;
    private AnimationEventControlTrails m_animEventTrails;

    private Animator m_animator;
    private Animator m_weaponAnimator;

    /// <summary>
    /// Rest local position of the mesh inside the unit; friends get z = -1 in InitializeUnit, all
    /// other parties keep zero.
    /// </summary>
    private Vector3 m_meshOffset = Vector3.zero;
    [HideInInspector]
    public Transform m_MeshTransform;

    public GEUnitModelLinker UnitModelLinker
    {
        get { return m_unitModelLinker; }
    }

    //Combattext
    [SerializeField] private DamageText m_dmgTextPrefab;
    [SerializeField] private DamageText m_criticalTextPrefab;

    public Transform UnitTransform
    {
        get { return m_unitTransform; }
    }

    public Transform UnitBodyTransform
    {
        get { return m_unitModelLinker.Body; }
    }

    public Transform UnitAboveHeadTransform
    {
        get { return m_unitModelLinker.AboveHead; }
    }

    /// <summary>
    /// Looked up in the registry on every access and null when there is no root.
    /// </summary>
    private CoreGameplay m_coreGameplay
    {
        get { return m_root != null ? m_root.Registry.GetMonoBehaviour<CoreGameplay>() : null; }
    }

    public float CurrentSpeed
    {
        get { return m_currentSpeed; }
    }

    private float m_currentSpeed;

    /// <summary>
    /// Read only by GetProjectileInformation when the unit has no AI; there only the first entry is
    /// used as the target.
    /// </summary>
    public List<GEUnit> CurrentTargets { get; set; }

    private bool m_isInitialized;

    public bool IsInitialized
    {
        get { return m_isInitialized; }
        set { m_isInitialized = value; }
    }

    //shadow image
    private Action m_shadowImageOnKilled;
    /// <summary>
    /// When set on an attacker, ReceiveDamage discards its hits; CreateShadowImage also refuses to
    /// run on a unit that has it set.
    /// </summary>
    public bool m_isShadowImage;

    public int HitsThisWave
    {
        get { return m_hitsThisWave; }
    }

    /// <summary>
    /// Counts ApplyDamage calls; Update resets it to zero on every frame that passes while the game
    /// waits for the next wave.
    /// </summary>
    private int m_hitsThisWave;

    public bool HasPositioningSkillBeenTriggered { get; set; }

    /// <summary>
    /// One pending floating number: the text to show and the style that selects the prefab.
    /// </summary>
    private class CombatTextQueueElement
    {
        public string m_Value;

        public TextType m_TextType;

        public CombatTextQueueElement(string value, TextType textType)
        {
            this.m_Value = value;
            this.m_TextType = textType;
        }
    }

    /// <summary>
    /// Created in InitializeUnit; EnqueueCombatText logs and drops values if it is called earlier.
    /// </summary>
    private Queue<CombatTextQueueElement> m_combatTextQueue;

    /// <summary>
    /// Non-null while CombatTextCoroutine runs, which keeps EnqueueCombatText from starting a
    /// second display loop.
    /// </summary>
    private Coroutine m_combatTextCoroutine;

    /// <summary>
    /// Cleared by PlayDie after StopAllCoroutines, so that Revive can tell the regeneration loop is
    /// gone and start it again.
    /// </summary>
    private Coroutine m_healthRegenerationCoroutine;


    /// <summary>
    /// The early returns come in a fixed order: not initialized, then wave or sequence wait, then
    /// hero dead or not ready, then this unit dead. Only the checks that pass allow movement.
    /// </summary>
    private void Update()
    {
        if (m_root == null || !m_isInitialized)
        {
            return;
        }

        // Runs before the wait checks, so the AI cooldown update is called even during pauses
        // between waves and sequence steps.
        m_ai.UpdateSkillCooldownState();

        if (m_root.Gamestate.IsWaitingForNextWave)
        {
            m_hitsThisWave = 0;
        }

        // While waiting, the Speed parameter is set to zero so the animator stops walking, and no
        // movement or lane correction takes place.
        if (m_root.Gamestate.IsWaitingForNextWave || m_root.Gamestate.IsWaitingForNextSequenceStep)
        {
            if (m_animator != null)
            {
                m_animator.SetFloat("Speed", 0);
            }

            return;
        }

        // A dead or uninitialized hero freezes every unit, friends and enemies alike.
        if (!m_coreGameplay.Hero.IsInitialized || m_coreGameplay.Hero.Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (Stats.State == UnitState.MoveForward)
        {
            // Units walking forward face -z when they are the player's enemies and +z otherwise.
            transform.LookAt(transform.position + new Vector3(0, 0, Stats.IsPlayersEnemy ? -1 : 1));
        }

        UpdateRandomSeed();

        // Example: with offset z 0, root motion that moved the mesh to local z 0.3 moves the unit
        // 0.3 along its forward and puts the mesh back to 0; for a friend with offset -1, a mesh
        // at -0.8 moves the unit 0.2.
        if (m_AutoMoveUnitToMesh)
        {
            // Move unit in every direction specified by its mesh and reset mesh local position to its offset.
            m_unitTransform.localPosition = m_unitTransform.localPosition + m_unitTransform.forward * (m_MeshTransform.localPosition.z - m_meshOffset.z);
            m_MeshTransform.localPosition = m_meshOffset;
        }

        UpdateSpeed();
        // Root motion is on only in moving states, so attack, idle or hit animations cannot move
        // the unit.
        switch (Stats.State)
        {
            case UnitState.ChangeLane:
            case UnitState.UseSkillWithMotion:
            case UnitState.MoveForward:
                ApplyRootMotion(true);
                break;
            default:
                ApplyRootMotion(false);
                break;
        }

        // A monster may not come closer to the hero than 75% of the melee movement distance.
        // Example: hero z 10, distance 4, so the minimum is 3; a monster at z 12 is only 2 ahead
        // and is snapped to z 13.
        if (Stats.Party == UnitParty.Monster)
        {
            float zDistance = GetZPosition() - m_coreGameplay.Hero.GetZPosition();
            float predeterminedMinDistance = m_simpleBalancing.MeleeMovmentDistance(this, m_coreGameplay.Hero) * 0.75f;
            if (zDistance < predeterminedMinDistance)
            {
                m_unitTransform.localPosition = new Vector3(m_unitTransform.localPosition.x, m_unitTransform.localPosition.y, m_coreGameplay.Hero.GetZPosition() + predeterminedMinDistance);
            }
        }

        // Units on the player's side are pinned to the middle of their lane at x = (CurrentLane -
        // 1) * m_LaneSize in world space, with y forced to 0; lane 1 gives x 0 and lane 2 gives
        // one lane width.
        if (!Stats.IsPlayersEnemy)
        {
            if (m_unitTransform.position.x != (Stats.CurrentLane - 1) * m_simpleBalancing.m_LaneSize)
            {
                m_unitTransform.position = new Vector3((Stats.CurrentLane - 1) *
                                                       m_simpleBalancing.m_LaneSize, 0,
                    m_unitTransform.position.z);
            }
        }
    }


    /// <summary>
    /// Feeds the animator a new value of 0, 1 or 2 every frame, since the int overload of
    /// Random.Range excludes its upper bound.
    /// </summary>
    private void UpdateRandomSeed()
    {
        if (m_animator == null)
        {
            return;
        }

        int randomSeed = UnityEngine.Random.Range(0, 3);
        m_animator.SetInteger("RandomSeed", randomSeed);
    }

    /// <summary>
    /// Units on the player's side ease toward MaxSpeed, while the player's enemies take MaxSpeed at
    /// once. Either way the result goes to the animator's Speed parameter.
    /// </summary>
    private void UpdateSpeed()
    {
        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (!m_stats.IsPlayersEnemy)
        {
            if (m_stats.State == UnitState.UseSkill || Stats.State == UnitState.UseSkillWithMotion)
            {
                // Resets the eased speed so the Lerp below starts from zero again; e.g. MaxSpeed
                // 4, rate 3 and deltaTime 0.02 give 0.24 for this frame.
                m_currentSpeed = 0;
            }

            //get the BattleFieldData
            Dictionary<int, BattlefieldScan> battlefieldScan = m_root.Registry.GetMonoBehaviour<Battlefield>().ScanBattlefieldForMove(this);

            //get the nearest target
            float distanceToNearestTarget = 1000;

            foreach (BattlefieldScan scan in battlefieldScan.Values)
            {
                distanceToNearestTarget = Mathf.Min(distanceToNearestTarget, scan.m_Distance);
            }

            m_stats.IsInWalkRange = distanceToNearestTarget < m_simpleBalancing.WalkToRunDistance;

            //mover specific checks
            if (m_stats.Party == UnitParty.Friend)
            {
                // A friend runs whenever it is behind the hero, meaning the hero's local z is
                // greater than its own.
                m_stats.HasToRun = (m_coreGameplay.Hero.GetZPosition() - GetZPosition()) > 0;
            }

            float lerpSpeed = m_stats.HasToRun ? 5f : 3f;

            // Lerp factor is rate times deltaTime. Example: current 2, max 4, rate 5, deltaTime
            // 0.02 gives 2 + 2 * 0.1 = 2.2; the factor is clamped to 1 on long frames.
            m_currentSpeed = Mathf.Lerp(m_currentSpeed, m_stats.MaxSpeed, lerpSpeed * Time.deltaTime);
        }
        else
        {
            m_currentSpeed = m_stats.MaxSpeed;
        }

        if (m_animator != null)
        {
            m_animator.SetFloat("Speed", m_currentSpeed);
        }
    }

    /// <summary>
    /// isBattleRunning marks a unit that joins a battle already in progress: it keeps its position,
    /// gets a fresh AI component and starts its AI after one frame.
    /// </summary>
    public void InitializeUnit(bool isBattleRunning = false)
    {
        // The queue and buff manager are created first because combat text and buffs may be
        // requested as soon as the AI starts.
        m_combatTextQueue = new Queue<CombatTextQueueElement>();

        m_buffManager = new BuffManagement(this);

        m_randomAITimer = UnityEngine.Random.Range(0f, 0.2f);

        m_unitTransform = transform;
        m_simpleBalancing = m_root.Balancing;

        // Heroes and friends placed before the battle starts are moved along z by BattleXOffset;
        // units joining mid-battle keep their position.
        if (m_stats.Party == UnitParty.Hero || m_stats.Party == UnitParty.Friend)
        {
            if (!isBattleRunning)
            {
                m_unitTransform.position += new Vector3(0f, 0f, m_simpleBalancing.BattleXOffset);
            }
        }

        // Any AIBase already on the object is destroyed and replaced with AIPvPEnemy for the
        // player's enemies or AIFriend otherwise; m_ai points at the new component directly.
        if (isBattleRunning)
        {
            Destroy(GetComponent<AIBase>());
            m_ai = Stats.IsPlayersEnemy
                ? (AIBase)gameObject.AddComponent<AIPvPEnemy>()
                : gameObject.AddComponent<AIFriend>();
        }
        else
        {
            m_ai = GetComponent<AIBase>();
        }

        // A missing AI is only logged; most forwarding methods below then return defaults instead
        // of acting.
        if (m_ai == null)
        {
            DebugLog.Error(GetType(), "No AI found on unit '" + gameObject.name + "'");
        }

        // The weapon animator is optional and is used only by PlayRangeAttack.
        if (m_MeshTransform != null)
        {
            WeaponAnimator weaponAnimator = m_MeshTransform.gameObject.GetComponent<WeaponAnimator>();

            if (weaponAnimator != null)
            {
                m_weaponAnimator = weaponAnimator.m_WeaponAnimator;
            }
        }
        else
        {
            DebugLog.Error(GetType(), "Mesh transform is null!");
        }

        m_unitModelLinker = GetComponentInChildren<GEUnitModelLinker>();

        if (m_unitModelLinker == null)
        {
            DebugLog.Error(GetType(), "Unit model linker is null!");
        }
        else
        {
            // Animation event helpers are fetched only for non-monsters; ResetAnimationUtilities
            // skips any helper that stays null.
            if (m_stats.Party != UnitParty.Monster)
            {
                m_animEventGameObjects = m_unitModelLinker.GetComponent<AnimationEventControlGameObjects>();
                m_animEventParticleSystems = m_unitModelLinker.GetComponent<AnimationEventControlParticleSystems>();
                m_animEventTrails = m_unitModelLinker.GetComponent<AnimationEventControlTrails>();
            }
        }

        m_stats.CurrentHealth = m_stats.MaxHealth;

        // Non-heroes get a healthbar after 0.5 seconds through Invoke, which finds
        // InitializeHealthbar by its name string, so renaming that method breaks the call without
        // a compile error; the hero gets a marker instead.
        if (m_stats.Party != UnitParty.Hero)
        {
            Invoke("InitializeHealthbar", .5f);
        }
        else
        {
            InstantiateHeroMarker();
        }

        if (m_stats.Party == UnitParty.Friend)
        {
            m_meshOffset.z = -1;
        }

        if (m_ai != null)
        {
            StartCoroutine(StartAICoroutine(isBattleRunning));
        }
        else
        {
            Debug.LogError("GEUnit: No AI found on unit '" + gameObject.name + "'");
        }

        // Set before the regeneration coroutine starts; Update begins its work on the next frame.
        m_isInitialized = true;

        m_healthRegenerationCoroutine = StartCoroutine(ApplyHealthRegenerationCoroutine());
    }

    public void SetAnimator(Animator animator)
    {
        m_animator = animator;
    }

    public void ApplyRootMotion(bool rootMotion)
    {
        if (m_animator != null)
            m_animator.applyRootMotion = rootMotion;
    }

    /// <summary>
    /// Reparents the new healthbar under the UI container and resets its scale to one, then makes
    /// it follow the mesh with the model linker's offset.
    /// </summary>
    private void InitializeHealthbar()
    {
        InstantiateHealthbar();

        if (m_healthbarInstance != null)
        {
            // Move Healthbar to right parent / Initialize
            RectTransform rectTransform = m_healthbarInstance.GetComponent<RectTransform>();
            rectTransform.SetParent(m_root.Registry.GetMonoBehaviour<BattleUIScene>().HealthbarContainer);
            rectTransform.localScale = Vector3.one;

            UIWorldToScreenPoint ws2sp = m_healthbarInstance.GetComponent<UIWorldToScreenPoint>();
            if (ws2sp != null)
            {
                ws2sp.TargetTransform = m_MeshTransform;

                if (m_unitModelLinker != null)
                {
                    ws2sp.Offset = m_unitModelLinker.HealthbarOffset;
                }
            }

            m_healthbarInstance.name = gameObject.name + "_Healthbar";
            m_healthbarInstance.Initialize(this);
        }
    }

    private void InstantiateHealthbar()
    {
        if (m_healthbarPrefab == null)
        {
            DebugLog.Error(GetType(), "Couldn't find healthbar prefab.", gameObject);
            return;
        }

        m_healthbarInstance = Instantiate(m_healthbarPrefab, Vector3.zero, Quaternion.identity) as EnemyHealthbar;
    }


    /// <summary>
    /// Loads the marker from Resources and parents it at the unit's local origin; a missing
    /// resource is skipped silently.
    /// </summary>
    private void InstantiateHeroMarker()
    {
        GameObject resource = Resources.Load("Interface/_Prefabs/Hero_Marker") as GameObject;

        if (resource == null)
        {
            return;
        }

        GameObject heroMarker = Instantiate(resource, Vector3.zero, Quaternion.identity);

        if (heroMarker == null)
        {
            return;
        }

        heroMarker.transform.SetParent(m_unitTransform);
        heroMarker.transform.localPosition = Vector3.zero;
        heroMarker.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Units joining mid-battle start after one frame, others after the random stagger; skills are
    /// initialized before AI elements are activated.
    /// </summary>
    private IEnumerator StartAICoroutine(bool battleIsRunning)
    {
        if (battleIsRunning)
        {
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(m_randomAITimer);
        }

        m_ai.InitializeSkills();
        m_ai.ActivateAIElements();
    }

    /// <summary>
    /// Ignored once health is zero or below, so a later buff change cannot alter the speed of the
    /// death animation.
    /// </summary>
    public void SetAnimationSpeed(float speed)
    {
        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (m_animator != null)
        {
            m_animator.speed = speed;
        }
    }


    /// <summary>
    /// Dead units ignore triggers, which is why PlayDie sets "Die" on the animator directly.
    /// </summary>
    public void SetAnimatorTrigger(string anim)
    {
        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (m_animator != null)
        {
            m_animator.SetTrigger(anim);
        }
    }

    /// <summary>
    /// Root motion is switched off so the attack animation does not move the unit; Update switches
    /// it back on in the moving states.
    /// </summary>
    public void PlayMeleeAttack()
    {
        ApplyRootMotion(false);
        SetAnimatorTrigger("MeleeAttack");
    }

    /// <summary>
    /// The weapon's own animator, when present, gets the same RangeAttack trigger so bow and body
    /// stay in step.
    /// </summary>
    public void PlayRangeAttack()
    {
        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        ApplyRootMotion(false);
        SetAnimatorTrigger("RangeAttack");

        if (m_weaponAnimator != null)
        {
            m_weaponAnimator.SetTrigger("RangeAttack");
        }
    }

    public void PlayIntroAnimation()
    {
        ApplyRootMotion(false);
        SetAnimatorTrigger("Intro");
    }

    /// <summary>
    /// A hit interrupts only idle, moving or undefined units unless forced. It cancels running
    /// skills with false, the flag the GEUnit wrapper calls cancelBuffs.
    /// </summary>
    public void PlayHit(bool forceHitAnimation = false)
    {
        if (forceHitAnimation || Stats.State == UnitState.Idle || Stats.State == UnitState.MoveForward || Stats.State == UnitState.MoveBackward || Stats.State == UnitState.Undefined)
        {
            if (Stats.CurrentHealth > 0)
            {
                m_ai.CancelAllSkills(false);

                SetAnimatorTrigger("Hit");
            }
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, including combat text, regeneration and stun reset,
    /// and clears their handles so EnqueueCombatText and Revive can start them again.
    /// </summary>
    public void PlayDie()
    {
        if (m_animator == null)
        {
            DebugLog.Error(GetType(), "Cannot play die animation because units animator is null.");
            return;
        }

        CancelAllSkills(true, false);
        StopAllCoroutines();
        m_combatTextCoroutine = null;
        m_healthRegenerationCoroutine = null;

        // The Die trigger is set at the end of the frame on the animator itself, because health is
        // already zero and SetAnimatorTrigger would ignore it.
        m_root.CallDelayed(new WaitForEndOfFrame(), () => { m_animator.SetTrigger("Die"); });
    }

    /// <summary>
    /// Needs m_animator to be set. Stun_Start fires only when the controller has that parameter and
    /// is not already in Stun_Start, Stun_Idle or Stun_End, so a stun that is renewed does not
    /// replay its intro.
    /// </summary>
    public void PlayStun(bool value)
    {
        SetAnimatorBool("Stun", value);

        var stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);
        if (value && Array.Find(m_animator.parameters, t => t.name == "Stun_Start") != null && (!stateInfo.IsName("Stun_Start") && !stateInfo.IsName("Stun_Idle") && !stateInfo.IsName("Stun_End")))
        {
            SetAnimatorTrigger("Stun_Start");
        }
    }

    public void SetAnimatorBool(string boolName, bool value)
    {
        if (Stats.CurrentHealth <= 0)
        {
            return;
        }

        if (m_animator != null)
        {
            m_animator.SetBool(boolName, value);
        }
    }

    /// <summary>
    /// Clears every bool and trigger on the animator, then enemies play a short stun reset and
    /// living player-side units jump to the Movement state.
    /// </summary>
    public void StopAnimations(bool goToIdle = true)
    {
        if (m_animator == null)
        {
            return;
        }

        foreach (AnimatorControllerParameter param in m_animator.parameters)
        {
            if (param.type == AnimatorControllerParameterType.Bool)
            {
                m_animator.SetBool(param.name, false);

            }
            else if (param.type == AnimatorControllerParameterType.Trigger)
            {
                // The Die trigger is always kept, and Stun_Start is kept while a Stunned debuff is
                // active, so that a pending death or stun intro survives the reset.
                if ((!Stats.ActiveDebuffs.ContainsKey(BuffEffect.Stunned) || param.name != "Stun_Start") && param.name != "Die")
                {
                    m_animator.ResetTrigger(param.name);
                }
            }
        }

        if (Stats.IsPlayersEnemy && Stats.CurrentHealth > 0)
        {
            StartCoroutine(PlayResetAnimation());
        }
        else if (!Stats.IsPlayersEnemy && goToIdle && Stats.CurrentHealth > 0)
        {
            m_animator.Play("Movement", 0);
            ResetAnimationUtilities();
        }
    }

    /// <summary>
    /// Returns the animation event helpers to their rest state by passing "0" to Activate and
    /// stopping and clearing all particles and trails.
    /// </summary>
    private void ResetAnimationUtilities()
    {
        if (m_animEventGameObjects != null)
        {
            m_animEventGameObjects.Activate("0");
        }

        if (m_animEventParticleSystems != null)
        {
            m_animEventParticleSystems.StopPfxAll();
            m_animEventParticleSystems.ClearPfxAll();
        }

        if (m_animEventTrails != null)
        {
            m_animEventTrails.StopTrailAll();
        }
    }

    /// <summary>
    /// Sets the stun pose, waits two frames, then clears the Stun bool unless a Stunned debuff is
    /// really active.
    /// </summary>
    private IEnumerator PlayResetAnimation()
    {
        PlayStun(true);
        yield return null;
        yield return null;
        if (!Stats.ActiveDebuffs.ContainsKey(BuffEffect.Stunned))
        {
            m_animator.SetBool("Stun", false);
        }
    }

    /// <summary>
    /// Returns true when there is no AI.
    /// </summary>
    public bool DoNextSkillStep()
    {
        if (m_ai == null)
        {
            return true;
        }

        return m_ai.SkillsSetNextStep();
    }

    public void CancelAllSkills(bool cancelBuffs, bool goToIdle = true)
    {
        if (m_ai != null)
        {
            m_ai.CancelAllSkills(cancelBuffs, goToIdle);
        }
    }

    public void RegisterQueuedButtonCallback(Action dequeueCallback)
    {
        if (m_ai != null)
        {
            m_ai.RegisterQueuedButtonCallback(dequeueCallback);
        }
    }

    public bool IsMeleeAttackPossible()
    {
        if (m_ai == null)
        {
            return false;
        }

        return m_ai.IsMeleeCombatPossible();
    }

    public void TryChangeStateToIdle()
    {
        if (m_ai != null)
        {
            m_ai.ChangeToIdleState();
        }
    }

    /// <summary>
    /// Queues the skill in the given slot through the AI; returns false without an AI.
    /// </summary>
    public bool ExecuteHeroSkill(SkillSlot skillName, Action finishCallback = null)
    {
        if (m_ai == null)
        {
            return false;
        }

        return m_ai.TryEnqueueSkill(skillName, finishCallback);
    }

    /// <summary>
    /// Queues a given skill instance directly, unlike the slot overload, which goes through
    /// TryEnqueueSkill.
    /// </summary>
    public bool ExecuteHeroSkill(BaseSkill skill, Action finishCallback = null)
    {
        if (m_ai == null)
        {
            return false;
        }

        return m_ai.EnqueueSkill(skill, finishCallback);
    }

    /// <summary>
    /// Returns the largest of the silence fraction, the stun fraction and the AI cooldown. Example:
    /// silence 1.5 of 3 gives 0.5, stun 0.8 of 1 gives 0.8, AI 0.3, so the result is 0.8. The
    /// StartDuration &gt; 0 checks prevent division by zero.
    /// </summary>
    public float GetHeroSkillCooldownState(SkillSlot hss)
    {
        float heroSkillCoolDown = 0.0f;

        BuffValues silencedValues = null;
        BuffValues stunnedValues = null;

        Stats.ActiveDebuffs.TryGetValue(BuffEffect.Silenced, out silencedValues);
        Stats.ActiveDebuffs.TryGetValue(BuffEffect.Stunned, out stunnedValues);

        if (silencedValues != null && silencedValues.StartDuration > 0.0f)
        {
            heroSkillCoolDown = silencedValues.Duration / silencedValues.StartDuration;
        }

        if (stunnedValues != null && stunnedValues.StartDuration > 0.0f)
        {
            heroSkillCoolDown = Mathf.Max(stunnedValues.Duration / stunnedValues.StartDuration, heroSkillCoolDown);
        }

        if (m_ai != null)
        {
            heroSkillCoolDown = Mathf.Max(heroSkillCoolDown, m_ai.GetSkillCooldownState(hss));
        }

        return heroSkillCoolDown;
    }

    public bool IsPreconditionFullfilled(SkillSlot hss)
    {
        if (m_ai == null)
        {
            return false;
        }

        return m_ai.IsPreconditionFullfilled(hss);
    }

    /// <summary>
    /// Returns 0 when there is no AI.
    /// </summary>
    public int GetHeroSkillCooldownTimer(SkillSlot hss)
    {
        if (m_ai == null)
        {
            return 0;
        }

        return m_ai.GetSkillCooldownTimer(hss);
    }

    /// <summary>
    /// Stored on the AI; GetProjectileInformation reads m_LastSkill from it.
    /// </summary>
    public void SetLastSkill(BaseSkill skill)
    {
        if (m_ai != null)
        {
            m_ai.m_LastSkill = skill;
        }
    }

    public void SetAdditionalSkill(BaseSkill skill)
    {
        if (m_ai != null)
        {
            m_ai.m_additionalSkill = skill;
        }
    }

    /// <summary>
    /// Without an AI, builds projectile info that targets the first entry of CurrentTargets and
    /// launches ballistic projectiles at its position at once. It returns null when there is no
    /// target. With an AI, the last skill supplies the info, or null if there is none.
    /// </summary>
    public ProjectileInformation GetProjectileInformation(Projectile projectile)
    {
        if (m_ai == null)
        {
            ProjectileInformation projInfos = null;
            Queue<GEUnit> targetUnits = new Queue<GEUnit>();


            if (CurrentTargets != null && CurrentTargets.Count > 0)
            {
                projInfos = new ProjectileInformation(targetUnits, null, null, false, new Vector3());
                targetUnits.Enqueue(CurrentTargets[0]);

                if (projectile.IsBallistic)
                {
                    projectile.m_projectileInfo = projInfos;
                    projectile.StartAsBallisticProjectile(CurrentTargets[0].transform.position);
                }
            }

            return projInfos;
        }
        else
        {
            if (m_ai.m_LastSkill != null)
            {
                return m_ai.m_LastSkill.GetProjectileInformation(projectile);
            }

            return null;
        }
    }

    /// <summary>
    /// Monsters and PvP enemies face -z, all other parties face +z.
    /// </summary>
    public void LookForward()
    {
        if (Stats.Party == UnitParty.Monster || Stats.Party == UnitParty.PvPEnemy)
        {
            transform.LookAt(new Vector3(transform.position.x, transform.position.y, transform.position.z - 1));
        }
        else
        {
            transform.LookAt(new Vector3(transform.position.x, transform.position.y, transform.position.z + 1));
        }
    }

    /// <summary>
    /// Local z of the unit root, or 0 before InitializeUnit has stored the transform.
    /// </summary>
    public float GetZPosition()
    {
        return UnitTransform != null ? UnitTransform.localPosition.z : 0;
    }

    public float GetZRealPosition()
    {
        return UnitTransform != null ? UnitTransform.localPosition.z : 0;
    }

    /// <summary>
    /// Footprint on the lane: LaneSize multiplied by SizeOnLane.
    /// </summary>
    public float GetSize()
    {
        return Stats.LaneSize * m_stats.SizeOnLane;
    }

    /// <summary>
    /// The ultimate is ready at a charge of 1000 or more.
    /// </summary>
    public bool UltimateReady()
    {
        return Stats.CurrentUltiloadAmount >= 1000;
    }

    /// <summary>
    /// Starts the display loop only when none is running; otherwise the running loop dequeues the
    /// new entry in turn.
    /// </summary>
    public void EnqueueCombatText(String value, TextType textType)
    {
        if (m_combatTextQueue == null)
        {
            Debug.LogError("[GEUnit] EnqueueCombatText m_combatTextQueue==null");
            return;
        }
        m_combatTextQueue.Enqueue(new CombatTextQueueElement(value, textType));

        if (m_combatTextCoroutine == null)
        {
            m_combatTextCoroutine = StartCoroutine(CombatTextCoroutine());
        }
    }

    /// <summary>
    /// Die anzeige der generierten Schadenszahlen soll nicht zeitgleich erfolgen, sondern zeitlich versetzt (forderung des Game Design)
    /// </summary>
    /// <returns></returns>
    private IEnumerator CombatTextCoroutine()
    {
        if (m_combatTextQueue == null)
        {
            Debug.LogError("[GEUnit] CombatTextCoroutine m_combatTextQueue==null");
            yield break;
        }
        // Shows one entry per delay period. Example: three hits in one frame with a delay of 0.5
        // appear at 0, 0.5 and 1.0 seconds, and the loop ends 0.5 seconds after the last.
        while (m_combatTextQueue.Count > 0)
        {
            if (m_combatTextQueue == null || m_MeshTransform == null || m_unitModelLinker == null)
            {
                Debug.LogError("[GEUnit] CombatTextCoroutine m_combatTextQueue == null || m_MeshTransform == null || m_unitModelLinker == null");
                yield break;
            }
            //Warteschlange es gibt einträge?
            CombatTextQueueElement queueElement = m_combatTextQueue.Dequeue();
            //werte gültig?
            if (queueElement != null && m_dmgTextPrefab!=null && m_criticalTextPrefab!=null)
            {
                // instantiate dmg text at healthbarheight offset
                Vector3 spawnPosition = m_MeshTransform.position + m_MeshTransform.rotation * m_unitModelLinker.HealthbarOffset;


                DamageText damageText;
                // The spawn point is the mesh position plus the healthbar offset turned by the
                // mesh rotation. If either prefab is missing, the entry is dropped but the delay
                // still runs.
                if (queueElement.m_TextType == TextType.Critical)
                {
                    damageText = Instantiate(m_criticalTextPrefab, spawnPosition, Quaternion.identity) as DamageText;
                }
                else
                {
                    damageText = Instantiate(m_dmgTextPrefab, spawnPosition, Quaternion.identity) as DamageText;
                }
                 
                

                if (damageText != null)
                {
                    damageText.Initialize(queueElement.m_Value, queueElement.m_TextType);
                    // Parented to the root's GarbageCollector, so the text outlives this unit if
                    // it is destroyed.
                    if (m_root != null)
                        damageText.transform.SetParent(m_root.GarbageCollector);
                }
            }
            // warten ehe nächstes Element angezeigt wird (default delay 1 Sekunde)
            yield return new WaitForSeconds(m_simpleBalancing != null ? m_simpleBalancing.CombatTextQueueDelay : 1f);

            if (m_combatTextQueue == null)
            {
                Debug.LogError("[GEUnit] CombatTextCoroutine while end m_combatTextQueue==null");
                yield break;
            }
        }
        // Cleared so that the next EnqueueCombatText starts a new loop.
        m_combatTextCoroutine = null;
    }

    /// <summary>
    /// Acts only on dead units. Friends are moved to the hero's z and set idle, the Revive trigger
    /// plays, and 1.5 seconds later health, cooldowns, ultimate charge, AI and regeneration are
    /// restored.
    /// </summary>
    public void Revive()
    {
        if (m_ai == null)
        {
            Debug.LogError("GEUnit: No AI found on unit '" + gameObject.name + "'");
            return;
        }

        if (Stats.CurrentHealth <= 0)
        {
            m_ai.CancelAllSkills(true, false);

            if (Stats.Party == UnitParty.Friend)
            {
                base.transform.localPosition = new Vector3(base.transform.localPosition.x, base.transform.localPosition.y, m_coreGameplay.Hero.transform.localPosition.z);
                m_ai.ChangeToIdleState();
            }
            if (m_animator != null) m_animator.SetTrigger("Revive");

            m_root.CallDelayed(1.5f, () =>
            {
                // Health is set directly because ChangeHealth ignores units whose health is zero
                // or below.
                Stats.CurrentHealth = Stats.MaxHealth;
                // Passing MaxHealth as a gain clears the hero's Damage_Die and Damage_Warning
                // flags without a flash.
                UpdateCameraHealthEffects(Stats.MaxHealth);
                ResetAllSkillCooldown();

                Stats.CurrentUltiloadAmount = 0;

                m_ai.ActivateAIElements();

                if (m_healthRegenerationCoroutine == null)
                {
                    m_healthRegenerationCoroutine = StartCoroutine(ApplyHealthRegenerationCoroutine());
                }
            });
        }
    }

    /// <summary>
    /// Add true damage to spirit
    /// </summary>
    /// <param name="value">True damage value</param>
    public void ReceiveTrueDamage(float value)
    {
        // Goes straight to ChangeHealth, skipping resistance, variation, hit counting and kill
        // rewards.
        ChangeHealth(-value, TextType.Critical);
    }

    public void ReceiveDamage(GEUnit attacker,
        SkillImpactBalancingData impactBalancing,
        TextType textType, float damageScaleValue)
    {
        // The attacker is dereferenced here, so it must not be null.
        if (attacker.m_isShadowImage)
        {
            return;
        }

        if (impactBalancing == null)
        {
            DebugLog.Error(GetType(), "Given SkillImpactBalancingData is null!");
            return;
        }

        // An execution strike applies when the target's health fraction is at or below
        // AdditionalValue; e.g. 150 of 1000 is 0.15, which counts with a threshold of 0.2.
        var isExecutionStrike = m_stats.CurrentHealth / m_stats.MaxHealth <= impactBalancing.AdditionalValue;
        // The calculation takes textType by reference and may replace it, for example with a
        // critical style.
        var damage = DIContainer.Combat.CalculateDamage(attacker.Stats, m_stats, impactBalancing, ref textType,
            isExecutionStrike);
        damage *= damageScaleValue;
        ApplyDamage(damage, attacker, impactBalancing.DamageType, textType);
        // After the damage is applied, the attacker rolls life on hit and lifesteal on the scaled
        // damage before resistance, and this unit reflects thorns from the same value.
        attacker.ApplyLifeOnHit();
        attacker.ApplyLifesteal(damage);
        this.ApplyThorns(attacker, damage);
       
    }

    /// <summary>
    /// Damage is a share of this unit's max health, e.g. 0.1 of 2000 is 200, possibly raised by a
    /// critical roll; lifesteal and thorns are not applied on this path.
    /// </summary>
    public void ReceiveDamagePercentage(GEUnit attacker,
        float healthPercentage, DamageType damageType,
        TextType textType)
    {
        float damage = m_stats.MaxHealth * healthPercentage;
        damage = DIContainer.Combat.AddCritDamageByChance(attacker.Stats, damage, false);

        ApplyDamage(damage, attacker, damageType, textType);
    }

    /// <summary>
    /// Applies resistance, then a random factor from 0.95 to 1.05 outside the test stage. The hit
    /// is counted even when ChangeHealth ignores it.
    /// </summary>
    public void ApplyDamage(float value,
        GEUnit attacker, DamageType damageType, TextType textType)
    {
        float damageAfterResistance = DIContainer.Combat.GetDamageAfterResistance(attacker, this, value, damageType);
        float damageVariation = m_root.Gamestate.IsTestStage() ? 1f : UnityEngine.Random.Range(0.95f, 1.05f);

        m_hitsThisWave++;

        bool killed = ChangeHealth(-damageAfterResistance*damageVariation, textType);

        // Killing blows by non-monsters grant ultimate charge and a heal. The heal is the
        // SpiritLifePerKill value over the victim's max health minus that max health; e.g. max
        // health 1000 giving 1100 heals 100.
        if (killed && attacker != null
            && attacker.Stats.Party != UnitParty.Monster)
        {
            GlobalBalancingData fillFactor;
            if (DIContainer.BalancingProvider.TryGetBalancingData("UltimateBonusPerKill", out fillFactor))
            {
                attacker.Stats.CurrentUltiloadAmount += fillFactor.NumberValue;
            }

            var val = attacker.Stats.SpiritLifePerKill.GetAttributeValue(m_stats.MaxHealth) - m_stats.MaxHealth;
            if (val > 0)
            {
                attacker.ChangeHealth(val, TextType.Health);

                if (m_vfxPlayer != null)
                {
                    m_vfxPlayer.TryPlayEffectSetting(attacker.gameObject, "Generic_Heal", VFXTrigger.Start);
                }
            }
        }
    }

    /// <summary>
    /// Looked up in the registry on every access.
    /// </summary>
    private VisualEffectPlayer m_vfxPlayer {
        get { return m_root.Registry.GetComponent<VisualEffectPlayer>(); }
    }

    /// <summary>
    /// Adds the flat value through ChangeHealth, so dead units and the wait phases are handled
    /// there.
    /// </summary>
    public void HealUnit(GEUnit attacker,
        float flatValue, TextType textType)
    {
        ChangeHealth(flatValue, textType);
    }

    /// <summary>
    /// The share is of this unit's own max health; e.g. 0.25 of 800 heals 200.
    /// </summary>
    public void HealUnitPerCent(GEUnit attacker,
    float perCentHealth, TextType textType)
    {
        float flatValue = m_stats.MaxHealth * perCentHealth;
        ChangeHealth(flatValue, textType);
    }

    /// <summary>
    /// Returns true only when this call leaves health at zero or below. Changes are ignored for
    /// dead units, without a mesh, during the wave wait, and for damage during a sequence step;
    /// heals are still allowed then.
    /// </summary>
    private bool ChangeHealth(float value, TextType textType)
    {
        if (m_stats.CurrentHealth <= 0 || m_MeshTransform == null || m_root.Gamestate.IsWaitingForNextWave
            || (value < 0 && m_root.Gamestate.IsWaitingForNextSequenceStep))
        {
            return false;
        }

        // Non-monsters gain ultimate charge from damage taken. Example: max 2000 and damage 100 is
        // 5%, times a factor of 10 gives 50 charge.
        if (m_stats.Party != UnitParty.Monster)
        {
            if (value < 0)
            {
                GlobalBalancingData fillUltiFactor;
                if (DIContainer.BalancingProvider.TryGetBalancingData("FillUltiAmountFactor", out fillUltiFactor))
                {
                    //calculate damage reduction
                    float percentageOfDamageTaken = (-value) / (m_stats.MaxHealth / 100.0f);
                    float ultiAmountGained = percentageOfDamageTaken * fillUltiFactor.NumberValue;

                    m_stats.CurrentUltiloadAmount += ultiAmountGained;
                }
                else
                {
                    DebugLog.Error(GetType(), "FillUltiAmountFactor couldn't be found in GlobalBalancingData");
                }
            }
        }

        m_stats.CurrentHealth += value;
        UpdateCameraHealthEffects(value);

        // Normal text becomes Enemy or Friend style by side; CriticalEnemy keeps its style only on
        // the player's enemies and becomes Friend otherwise.
        if (textType == TextType.Normal)
        {
            textType = m_stats.IsPlayersEnemy ? TextType.Enemy : TextType.Friend;
        }
        else if (textType == TextType.CriticalEnemy)
        {
            textType = m_stats.IsPlayersEnemy ? TextType.CriticalEnemy : TextType.Friend;
        }

        // Shows the rounded absolute change with invariant formatting; a change of zero shows
        // nothing.
        if (Mathf.Abs(value) > 0f)
            EnqueueCombatText(Mathf.RoundToInt(Mathf.Abs(value)).ToString(CultureInfo.InvariantCulture), textType);

        return m_stats.CurrentHealth <= 0;
    }

    /// <summary>
    /// Hero only. Damage_Die is set at zero or below and Damage_Warning below 20% of max health. A
    /// flash plays when a single loss exceeds 20% and the hero survives; e.g. max 1000, a 250 hit
    /// from 600 to 350 flashes but does not warn.
    /// </summary>
    private void UpdateCameraHealthEffects(float healthValueChange)
    {
        if (m_root == null || m_stats.Party != UnitParty.Hero)
        {
            return;
        }

        CameraController cameraController = m_root.Registry.GetMonoBehaviour<CameraController>();
        if (cameraController != null)
        {
            cameraController.m_animator.SetBool("Damage_Die", m_stats.CurrentHealth <= 0);
            cameraController.m_animator.SetBool("Damage_Warning", m_stats.CurrentHealth < m_stats.MaxHealth * .2f);

            if (healthValueChange < 0 && Mathf.Abs(healthValueChange) > m_stats.MaxHealth * .2f && m_stats.CurrentHealth > 0)
            {
                cameraController.TriggerCameraAnimation(CamAnimType.Damage_Flash);
            }
        }
    }

    /// <summary>
    /// On the player's side the unit clones itself, initializes the clone through the Battlefield
    /// and registers it as CoreGameplay.ShadowImage. For enemies the EnemyFactory spawns it. Either
    /// way it gets the shadow material, the given health and no attack power, and is removed after
    /// lifeTime.
    /// </summary>
    public void CreateShadowImage(float health, float lifeTime)
    {
        if (Stats == null || m_MeshTransform == null || m_unitModelLinker == null || m_unitModelLinker.MaterialChanger == null || m_isShadowImage)
            return;

        GEUnit shadowImage = null;

        //who needs a shadowImage ? spawn it, initialize it, read it, bind it
        if (!Stats.IsPlayersEnemy)
        {
            CharacterSetupElement characterSetup = m_stats.CharacterSetup; //for spawning shadow image later

            shadowImage = Instantiate(this);//spawn
            shadowImage.transform.parent = this.transform.parent;
            shadowImage.name = "shadowImage_" + this.name;

            m_root.Registry.GetMonoBehaviour<Battlefield>().InitializeSingleCharacter(characterSetup, shadowImage, 1, true, true); //initialize

            m_coreGameplay.ShadowImage = shadowImage; // read and bind 
        }
        else
        {
            shadowImage = m_root.Registry.GetMonoBehaviour<EnemyFactory>().SpawnPvPShadowImage(health, UnitTransform.position); //does spawning, initializing, binding , reading and destroying itself

            if (shadowImage == null)
            {
                DebugLog.Error(this.GetType(), "Can't find shadow image!");
                return;
            }
        }
        
        //turn it to cult of st.halma style
        if (shadowImage.m_unitModelLinker != null)
        {
            shadowImage.m_unitModelLinker.MaterialChanger.SetMaterialActive("ShadowImage", true);
        }

        shadowImage.Stats.MirrorImageHealth = health;

        shadowImage.Stats.NoAttackPower();
        // The flag is set last; from now on ReceiveDamage discards this image's hits and it cannot
        // make its own shadow image.
        shadowImage.m_isShadowImage = true; // is created,is material setup,is attack power setup,flag shadowImage that it is one

        //shadow image talks back
        m_root.CallDelayed(lifeTime, () =>
        {
            // Runs on this unit after lifeTime seconds, whichever unit the image belongs to.
            RemoveShadowImage(shadowImage);
        });
    }

    /// <summary>
    /// Removes the image currently registered on CoreGameplay.
    /// </summary>
    public void RemoveShadowImage()
    {
        RemoveShadowImage(m_coreGameplay.ShadowImage);
    }

    /// <summary>
    /// Health is set to zero at once and the CoreGameplay registration cleared; the object is
    /// destroyed two seconds later, and Unity's null check skips it if it is already gone.
    /// </summary>
    public void RemoveShadowImage(GEUnit shadowImage)
    {
        if (shadowImage != null)
        {
            shadowImage.Stats.CurrentHealth = 0.0f;

            if (shadowImage == m_coreGameplay.ShadowImage)
                m_coreGameplay.ShadowImage = null;

            m_root.CallDelayed(2.0f, () =>
            {
                if (shadowImage != null)
                {
                    Destroy(shadowImage.gameObject);
                }
            });
        }
    }

    /// <summary>
    /// Removing before adding keeps a delegate subscribed at most once, however often this is
    /// called.
    /// </summary>
    public void AddHealthChangeAction(Action<float, float> eventAction)
    {
        m_stats.OnCurrentHealthChange -= eventAction;
        m_stats.OnCurrentHealthChange += eventAction;
    }

    public void RemoveHealthChangeAction(Action<float, float> eventAction)
    {
        m_stats.OnCurrentHealthChange -= eventAction;
    }

    /// <summary>
    /// Heals a flat HealthRegeneration amount, skipped for uninitialized, dead or full units and
    /// for values of zero or below.
    /// </summary>
    public void ApplyHealthRegenerationOnWaveEnd()
    {
        if (!m_isInitialized || Stats.CurrentHealth <= 0 || Stats.CurrentHealth >= Stats.MaxHealth)
        {
            return;
        }

        float regenValue = Stats.HealthRegeneration.GetAttributeValue();
        if (regenValue <= 0)
        {
            return;
        }

        HealUnit(this, regenValue, TextType.Health);

        if (m_vfxPlayer != null)
        {
            m_vfxPlayer.TryPlayEffectSetting(gameObject, "Generic_Heal", VFXTrigger.Start);
        }
    }

    /// <summary>
    /// Reads the regeneration value and interval once at start, so later attribute changes are not
    /// seen. The loop runs until PlayDie stops all coroutines or the object is destroyed.
    /// </summary>
    private IEnumerator ApplyHealthRegenerationCoroutine()
    {
        float healthRegeneration = Stats.BoostRegenerationCH.GetAttributeValue();
        if (healthRegeneration <= 0)
        {
            yield break;
        }

        GlobalBalancingData regenerarationBalancingData;
        if (!DIContainer.BalancingProvider.TryGetBalancingData("HealthRegenerationTimer", out regenerarationBalancingData))
        {
            DebugLog.Error(GetType(), "Couldn't find 'HealthRegenerationTimer' in GlobalBalancing!");
            yield break;
        }
        float healthRegenerationTimerInterval = regenerarationBalancingData.NumberValue;

        for (; ; )
        {
            yield return new WaitForSeconds(healthRegenerationTimerInterval);

            if (m_stats.CurrentHealth > 0 && m_stats.CurrentHealth < m_stats.MaxHealth)
            {
                HealUnit(this, healthRegeneration, TextType.Health);

                if (m_vfxPlayer != null)
                {
                    m_vfxPlayer.TryPlayEffectSetting(gameObject, "Generic_Heal", VFXTrigger.Start);
                }
            }
        }
    }

    /// <summary>
    /// Example: chance 0.25 heals when the random roll falls below 0.25; a roll in [0, 1] against a
    /// chance of 0 never heals.
    /// </summary>
    public void ApplyLifeOnHit()
    {
        float lifeOnHit = Stats.LifeOnHit.GetAttributeValue();
        float chance = Stats.LifeOnHitChance.GetAttributeValue();
        float random = UnityEngine.Random.Range(0.0f, 1.0f);
        if (lifeOnHit > 0 && random < chance)
        {
            ChangeHealth(lifeOnHit, TextType.Health);
        }
    }

    /// <summary>
    /// Called on the attacker; heals the Lifesteal buff value times the damage dealt, e.g. 0.1 *
    /// 300 = 30.
    /// </summary>
    private void ApplyLifesteal(float damage)
    {
        BuffValues bs;
        if (Stats.ActiveBuffs.TryGetValue(BuffEffect.Lifesteal, out bs))
        {
            ChangeHealth(bs.Value * damage, TextType.Health);
        }
    }

    /// <summary>
    /// Reflects a share of the damage to the attacker on a chance roll, e.g. thorns 0.2 and damage
    /// 300 give 60. Normal text is restyled by side in ChangeHealth.
    /// </summary>
    public void ApplyThorns(GEUnit attacker, float damage)
    {
        float thornDamage = damage * Stats.Thorns.GetAttributeValue();
        float chance = Stats.ThornsChance.GetAttributeValue(); ;
        float random = UnityEngine.Random.Range(0.0f, 1.0f);

        if (thornDamage > 0 && random < chance)
        {
            attacker.ChangeHealth(-thornDamage, TextType.Normal);
        }
    }

    /// <summary>
    /// Calls the AI without a null check, so it needs an AI component.
    /// </summary>
    public void ResetAllSkillCooldown()
    {
        m_ai.ResetAllSkillCooldown();
    }

    /// <summary>
    /// Only living units receive buffs.
    /// </summary>
    public void AddBuff(BuffType buffType, BuffValues buffValues, bool showVisuals)
    {
        if (Stats.CurrentHealth > 0)
        {
            m_buffManager.AddBuff(buffType, buffValues, showVisuals);
        }
    }

    /// <summary>
    /// Has no health check, unlike AddBuff. Bless adds a percent modifier keyed "Bless" to attack
    /// power, armor and magic resist; AttackSpeed sets the animator speed to the buff value, e.g.
    /// 1.3.
    /// </summary>
    public void AddBuffEffect(BuffEffect buffEffect, BuffValues buffValues, bool showVisuals = true)
    {
        m_buffManager.AddBuffEffect(buffEffect, buffValues, showVisuals);

        if (buffEffect == BuffEffect.Bless)
        {
            AttributeModifier modifier = new AttributeModifier(buffValues.Value, AttributeModifierType.Percent);
            m_stats.AttackPower.AddAttributeModifier("Bless", modifier);
            m_stats.Armor.AddAttributeModifier("Bless", modifier);
            m_stats.MagicResist.AddAttributeModifier("Bless", modifier);
        }
        else if (buffEffect == BuffEffect.AttackSpeed)
        {
            SetAnimationSpeed(buffValues.Value);
        }
    }

    public bool HasBuffEffectActive(BuffEffect buffEffect)
    {
        return m_stats.ActiveBuffs.ContainsKey(buffEffect);
    }

    /// <summary>
    /// Removes each effect that the buff type maps to.
    /// </summary>
    public void RemoveBuff(BuffType buffType)
    {
        var effects = DIContainer.Buffs.GetBuffEffects(buffType);

        foreach (BuffEffect buffEffect in effects)
        {
            RemoveBuffEffect(buffEffect);
        }
    }

    public void RemoveAllBuffs()
    {
        m_buffManager.RemoveAllBuffs();
    }

    /// <summary>
    /// The entry stays in ActiveBuffs here; this method only sets its Duration and Value to zero
    /// and undoes the Bless modifiers or the attack speed.
    /// </summary>
    public void RemoveBuffEffect(BuffEffect buffEffect)
    {
        if (m_stats.ActiveBuffs.ContainsKey(buffEffect))
        {
            m_stats.ActiveBuffs[buffEffect].Duration = 0;
            m_stats.ActiveBuffs[buffEffect].Value = 0;

            if (buffEffect == BuffEffect.Bless)
            {
                m_stats.AttackPower.RemoveAttributeModifier("Bless");
                m_stats.Armor.RemoveAttributeModifier("Bless");
                m_stats.MagicResist.RemoveAttributeModifier("Bless");
            }
            else if (buffEffect == BuffEffect.AttackSpeed)
            {
                SetAnimationSpeed(1);
            }
        }
    }

    /// <summary>
    /// Changes the caller's BuffValues object: duration times (1 - resilience), e.g. resilience 0.3
    /// turns 4 seconds into 2.8, even when the unit is dead and the debuff is then not added.
    /// </summary>
    public void AddDebuff(DebuffType debuffType, BuffValues buffValues, int casterLevel, bool showVisuals)
    {
        buffValues.Duration = (1.0f - Stats.ResilienceRating.GetAttributeValue(0.0f, casterLevel)) * buffValues.Duration;
        if (Stats.CurrentHealth > 0)
        {
            m_buffManager.AddDebuff(debuffType, buffValues, showVisuals);
        }
    }

    public void AddDebuffEffect(BuffEffect buffEffect, BuffValues buffValues, int casterLevel, bool showVisuals = true)
    {
        // Call stunned event (used by brainwash) before getting affected by resilience
        if (buffEffect == BuffEffect.Stunned && Stats.OnUnitStunned != null)
        {
            Stats.OnUnitStunned.Invoke();
        }

        // Same resilience scaling as AddDebuff, applied after the stun event and before the buff
        // manager sees the values.
        buffValues.Duration = (1.0f - Stats.ResilienceRating.GetAttributeValue(0.0f, casterLevel)) * buffValues.Duration;

        m_buffManager.AddDebuffEffect(buffEffect, buffValues, showVisuals);
    }

    public bool HasDebuffEffectActive(BuffEffect debuffEffect)
    {
        return m_stats.ActiveDebuffs.ContainsKey(debuffEffect);
    }

    public void RemoveDebuff(DebuffType debuffType)
    {
        var effects = DIContainer.Buffs.GetDebuffEffects(debuffType);

        foreach (BuffEffect debuffEffect in effects)
        {
            RemoveDebuffEffect(debuffEffect);
        }
    }

    public void RemoveAllDebuffs()
    {
        m_buffManager.RemoveAllDebuffs();
    }

    /// <summary>
    /// Like RemoveBuffEffect, this sets the entry's Duration and Value to zero and undoes Bless
    /// modifiers, but leaves the entry in ActiveDebuffs.
    /// </summary>
    public void RemoveDebuffEffect(BuffEffect debuffEffect)
    {
        if (m_stats.ActiveDebuffs.ContainsKey(debuffEffect))
        {
            m_stats.ActiveDebuffs[debuffEffect].Duration = 0;
            m_stats.ActiveDebuffs[debuffEffect].Value = 0;

            if (debuffEffect == BuffEffect.Bless)
            {
                m_stats.AttackPower.RemoveAttributeModifier("Bless");
                m_stats.Armor.RemoveAttributeModifier("Bless");
                m_stats.MagicResist.RemoveAttributeModifier("Bless");
            }
        }
    }

    /// <summary>
    /// Only the player's enemies are destroyed; their mesh is destroyed along with the unit object.
    /// </summary>
    public void RemoveUnit()
    {
        if (Stats.IsPlayersEnemy)
        {
            Destroy(m_MeshTransform.gameObject);
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Cleans the buff manager's effects, then cancels skills together with buffs and returns to
    /// idle.
    /// </summary>
    public void CleanupEffects()
    {
        m_buffManager.Cleanup();
        CancelAllSkills(true, true);
    }

    /// <summary>
    /// The healthbar sits under the UI container rather than this object, so it has to be destroyed
    /// here.
    /// </summary>
    private void OnDestroy()
    {
        if (m_healthbarInstance != null)
        {
            Destroy(m_healthbarInstance.gameObject);
        }
    }
}
