/*
 * Tracks timed buffs and debuffs on one unit, storing each effect's BuffValues in the unit's
 * ActiveBuffs or ActiveDebuffs dictionary. The public Add methods all lead to ApplyBuffEffects,
 * which records the values, switches on material or stun states, optionally spawns a visual, and
 * starts one ticking coroutine per manager. Each tick, every 0.1 seconds, lowers durations and
 * fires per-second damage or healing whenever a duration crosses a whole number. Expired entries
 * are then dropped along with their visuals and special states. The Remove methods only zero the
 * values; the next tick does the actual removal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SAC.Shared.Enums;

public class BuffManagement
{
    private Root m_root;
    protected SimpleBalancing m_balancing;
    private GEUnit m_unit;
    /// <summary>
    /// Handle of the ticking coroutine. Null means none is running, and ApplyBuffEffects starts one
    /// only then, so time is never subtracted twice per step.
    /// </summary>
    private Coroutine m_buffCoroutine;
    /// <summary>
    /// Holds one spawned visual per effect. Creation and the spawn callback both skip effects
    /// already present here, so repeat applications never stack visuals.
    /// </summary>
    private Dictionary<BuffEffect, GameObject> m_ActiveBuffEffectVisuals = new Dictionary<BuffEffect, GameObject>();
    private VisualEffectPlayer m_vfxPlayer;
    /// <summary>
    /// Effect whose visual was last requested. OnVisualCreated falls back to it when handed None,
    /// and resets it to None once a visual is registered.
    /// </summary>
    private BuffEffect m_lastAppliedVisual;

    public BuffManagement(GEUnit unit)
    {
        m_root = Root.Instance;
        if (m_root != null)
        {
            m_balancing = m_root.Balancing;
        }
        m_unit = unit;
        // Removing before adding keeps exactly one Cleanup subscription for this manager on the
        // unit's kill event.
        m_unit.Stats.OnUnitKilled -= Cleanup;
        m_unit.Stats.OnUnitKilled += Cleanup;
    }

    public void AddBuff(BuffType buffType, BuffValues buffValues, bool showVisuals)
    {
        ApplyBuffEffects(DIContainer.Buffs.GetBuffEffects(buffType), buffValues, false, showVisuals);
    }

    public void AddDebuff(DebuffType debuffType, BuffValues buffValues, bool showVisuals)
    {
        ApplyBuffEffects(DIContainer.Buffs.GetDebuffEffects(debuffType), buffValues, true, showVisuals);
    }

    public void AddBuffEffect(BuffEffect buffEffect, BuffValues buffEffectValues, bool showVisuals)
    {
        ApplyBuffEffect(buffEffect, buffEffectValues, false, showVisuals);
    }

    public void AddDebuffEffect(BuffEffect buffEffect, BuffValues buffEffectValues, bool showVisuals)
    {
        ApplyBuffEffect(buffEffect, buffEffectValues, true, showVisuals);
    }

    /// <summary>
    /// Entries stay in the dictionary with Duration and Value set to 0. On the next tick (int)0 and
    /// (int)-0.1 both give 0, so no per-second effect fires, and Duration &lt;= 0 marks them
    /// expired so RefreshBuffStates removes them with their visuals.
    /// </summary>
    public void RemoveAllBuffs()
    {
        foreach (BuffValues buff in m_unit.Stats.ActiveBuffs.Values)
        {
            buff.Duration = 0;
            buff.Value = 0;
        }
    }

    /// <summary>
    /// Checks both dictionaries, so an effect present as a buff and as a debuff is zeroed in both;
    /// removal again happens on the next tick.
    /// </summary>
    public void RemoveBuff(BuffEffect buffEffect)
    {
        BuffValues value;
        if (m_unit.Stats.ActiveBuffs.TryGetValue(buffEffect, out value))
        {
            value.Duration = 0;
            value.Value = 0;
        }
        if (m_unit.Stats.ActiveDebuffs.TryGetValue(buffEffect, out value))
        {
            value.Duration = 0;
            value.Value = 0;
        }
    }

    public void RemoveAllDebuffs()
    {
        foreach (BuffValues buff in m_unit.Stats.ActiveDebuffs.Values)
        {
            buff.Duration = 0;
            buff.Value = 0;
        }
    }

    /// <summary>
    /// Removes visuals and switches off special states for every active effect but leaves both
    /// dictionaries untouched. It then clears the coroutine handle so a later application starts a
    /// new coroutine.
    /// </summary>
    public void Cleanup()
    {
        List<BuffEffect> effects = new List<BuffEffect>(m_unit.Stats.ActiveBuffs.Keys);
        effects.AddRange(m_unit.Stats.ActiveDebuffs.Keys);
        RemoveBuffVisuals(effects);
        m_buffCoroutine = null;
    }

    private void ApplyBuffEffect(BuffEffect buffEffect, BuffValues buffEffectValues, bool isDebuff, bool showVisuals)
    {
        HashSet<BuffEffect> effects = new HashSet<BuffEffect>();
        effects.Add(buffEffect);
        ApplyBuffEffects(effects, buffEffectValues, isDebuff, showVisuals);
    }

    private void ApplyBuffEffects(HashSet<BuffEffect> buffEffects, BuffValues buffEffectValues, bool isDebuff, bool showVisuals)
    {
        Dictionary<BuffEffect, BuffValues> container = isDebuff ? m_unit.Stats.ActiveDebuffs : m_unit.Stats.ActiveBuffs;
        bool isFirstEffect = true;
        foreach (BuffEffect effect in buffEffects)
        {
            // Each effect after the first gets its own copy. RefreshBuffStates subtracts from
            // every entry, so one shared instance would lose 0.1 per tick for each effect holding
            // it.
            BuffValues effectValues = isFirstEffect ? buffEffectValues : CopyBuffValues(buffEffectValues);
            isFirstEffect = false;
            if (!container.ContainsKey(effect))
            {
                container.Add(effect, effectValues);
                SetBuffSpecialActive(effect, true);
                if (showVisuals)
                {
                    CreateBuffEffectVisual(effect);
                }
            }
            else
            { //If an effect with the same type is applied again, repeat/update all values
                SetBuffSpecialActive(effect, true);
                if (showVisuals)
                {
                    // Calling this again adds no second visual, since CreateBuffEffectVisual
                    // returns when the effect already has one; only the stored values are
                    // replaced, which restarts the duration.
                    CreateBuffEffectVisual(effect);
                }
                container[effect] = effectValues;
            }
        }

        if (container.Count > 0 && m_buffCoroutine == null)
        {
            m_buffCoroutine = m_unit.StartCoroutine(BuffManagementCoroutine());
        }
    }

    /// <summary>
    /// Duration is assigned before StartDuration because the Duration setter rewrites
    /// StartDuration; the next line then restores the source's own StartDuration.
    /// </summary>
    private static BuffValues CopyBuffValues(BuffValues source)
    {
        BuffValues copy = new BuffValues();
        copy.Duration = source.Duration;
        copy.StartDuration = source.StartDuration;
        copy.Value = source.Value;
        copy.BuffMarker = source.BuffMarker;
        copy.DamageType = source.DamageType;
        return copy;
    }

    /// <summary>
    /// Requests a visual asynchronously through the VisualEffectPlayer, which is fetched from the
    /// registry once and cached. Without a root or player nothing is spawned, but the effect itself
    /// still applies.
    /// </summary>
    private void CreateBuffEffectVisual(BuffEffect buffEffect)
    {
        if (m_ActiveBuffEffectVisuals.ContainsKey(buffEffect))
        {
            return;
        }
        if (m_root == null)
        {
            Debug.LogError(this.GetType() + ": Can't create buff effect because root!");
            return;
        }
        if (m_vfxPlayer == null)
        {
            m_vfxPlayer = m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>();
            if (m_vfxPlayer == null)
            {
                return;
            }
        }
        m_lastAppliedVisual = buffEffect;

        // Buffs and debuffs alike use the "Vfx_Debuff_" prefix plus the enum name.
        string prefabName = "Vfx_Debuff_" + buffEffect.ToString();
        m_vfxPlayer.TryPlayEffectSetting(m_unit.gameObject, prefabName, VFXTrigger.Start, 0, (effect) => OnVisualCreated(effect, buffEffect));
    }

    /// <summary>
    /// Receives the spawned instance. The lambda in CreateBuffEffectVisual passes the effect
    /// explicitly; the None default falls back to m_lastAppliedVisual.
    /// </summary>
    private void OnVisualCreated(GameObject effectInstance, BuffEffect BuffEffectToApply = BuffEffect.None)
    {
        if (m_ActiveBuffEffectVisuals.ContainsKey(BuffEffectToApply))
        {
            return;
        }
        if (BuffEffectToApply == BuffEffect.None)
        {
            BuffEffectToApply = m_lastAppliedVisual;
        }
        if (BuffEffectToApply == BuffEffect.None)
        {
            Debug.LogError(this.GetType() + ": Some timing went wrong while creating buff visual!");
            return;
        }
        m_ActiveBuffEffectVisuals.Add(BuffEffectToApply, effectInstance);
        m_lastAppliedVisual = BuffEffect.None;
    }

    /// <summary>
    /// Runs while either dictionary holds entries, passing the same 0.1 second step to both
    /// refreshes. Once both are empty it exits and clears its handle.
    /// </summary>
    private IEnumerator BuffManagementCoroutine()
    {
        float buffEffectCheckTimer = 0.1f;
        while (m_unit.Stats.ActiveBuffs.Count > 0 || m_unit.Stats.ActiveDebuffs.Count > 0)
        {
            yield return new WaitForSeconds(buffEffectCheckTimer);
            // Between waves or sequence steps the loop keeps polling but skips the refresh, so
            // durations are frozen rather than counted down.
            if (m_root.Gamestate.IsWaitingForNextWave || m_root.Gamestate.IsWaitingForNextSequenceStep)
            {
            }
            else
            {
                RefreshBuffStates(m_unit.Stats.ActiveBuffs, buffEffectCheckTimer, m_unit);
                RefreshBuffStates(m_unit.Stats.ActiveDebuffs, buffEffectCheckTimer, m_unit);
            }
        }
        m_buffCoroutine = null;
    }

    /// <summary>
    /// Lowers every duration by deltaDuration and applies the per-second effect when the integer
    /// part changes. Entries at or below zero are removed after the pass.
    /// </summary>
    private void RefreshBuffStates(Dictionary<BuffEffect, BuffValues> buffContainer, float deltaDuration, GEUnit unit)
    {
        List<BuffEffect> expiredBuffs = new List<BuffEffect>();
        // Iterating a copy of the keys means any change to the dictionary made during the pass
        // cannot break the enumeration.
        List<BuffEffect> keys = new List<BuffEffect>(buffContainer.Keys);
        foreach (BuffEffect effect in keys)
        {
            // Example: Duration 3.05 truncates to 3 and drops to 2.95, which truncates to 2, so a
            // tick fires. Going from 2.95 to 2.85 stays at 2 and fires nothing, giving one tick
            // per second of duration.
            int localDurationRounded = (int)buffContainer[effect].Duration;

            buffContainer[effect].Duration -= deltaDuration;

            int currentDurationRounded = (int)buffContainer[effect].Duration;
            if (localDurationRounded != currentDurationRounded)//the duration has passed a full value, so stuff will be applied
            {
                ApplyPerSecondEffect(effect, buffContainer[effect].BuffMarker, buffContainer[effect].Value, buffContainer[effect].DamageType);
            }

            if (buffContainer[effect].Duration <= 0)
            {
                expiredBuffs.Add(effect);
            }
        }
        RemoveBuffVisuals(expiredBuffs);
        foreach (BuffEffect expiredEffect in expiredBuffs)
        {
            // Bless is the one effect whose expiry also removes the attribute modifiers named
            // "Bless" from attack power, armor and magic resist.
            if (expiredEffect == BuffEffect.Bless)
            {
                unit.Stats.AttackPower.RemoveAttributeModifier("Bless");
                unit.Stats.Armor.RemoveAttributeModifier("Bless");
                unit.Stats.MagicResist.RemoveAttributeModifier("Bless");
            }
            buffContainer.Remove(expiredEffect);
        }
    }

    /// <summary>
    /// Bleeding and Poison deal Value as damage credited to BuffMarker. DarkHeal heals the unit by
    /// Value times its max health, e.g. 0.05 with 200 max health heals 10. Other effects have no
    /// per-second action.
    /// </summary>
    private void ApplyPerSecondEffect(BuffEffect buffEffect, GEUnit buffInstigator, float value, DamageType damageType)
    {
        switch (buffEffect)
        {
            case BuffEffect.Bleeding:
            case BuffEffect.Poison:
                m_unit.ApplyDamage(value, buffInstigator, damageType, TextType.ParticleText_Debuff_Damage);
                break;
            case BuffEffect.DarkHeal:
                m_unit.HealUnit(m_unit, value * m_unit.Stats.MaxHealth, TextType.ParticleText_Healthpoints);
                break;
        }
    }

    /// <summary>
    /// Turns the visual state for an effect on or off. Material swaps go through the model's
    /// MaterialChanger when it exists, and stun goes through PlayStun. Effects not listed here do
    /// nothing; the frost end sound plays only when Frozen is switched off.
    /// </summary>
    private void SetBuffSpecialActive(BuffEffect buffEffect, bool value)
    {
        switch (buffEffect)
        {
            case BuffEffect.Frozen:
                if (m_unit.UnitModelLinker.MaterialChanger != null)
                {
                    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(BuffEffect.Frozen.ToString(), value);
                }
                if (!value && m_root != null)
                {
                    m_root.AudioManager.PlayFromAsset("Sfx_Merc_Ranged_FrostArrow_End");
                }
                break;
            case BuffEffect.Poison:
            case BuffEffect.Slowed:
            case BuffEffect.ShatterArmor:
                if (m_unit.UnitModelLinker.MaterialChanger != null)
                {
                    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(buffEffect.ToString(), value);
                }
                break;
            case BuffEffect.Stunned:
                m_unit.PlayStun(value);
                break;
            case BuffEffect.PhasingShield:
                if (m_unit.UnitModelLinker.MaterialChanger != null)
                {
                    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(buffEffect.ToString(), value);
                }
                break;
            case BuffEffect.SpiderFeed:
                if (m_unit.UnitModelLinker.MaterialChanger != null)
                {
                    m_unit.UnitModelLinker.MaterialChanger.SetMaterialActive(buffEffect.ToString(), value);
                }
                break;
        }
    }

    /// <summary>
    /// BolsterShield visuals get an animated hide before they are destroyed; other visuals are
    /// destroyed at once. Special states are switched off for every listed effect, whether or not
    /// it had a visual.
    /// </summary>
    private void RemoveBuffVisuals(List<BuffEffect> effects)
    {
        foreach (BuffEffect effect in effects)
        {
            GameObject visual;
            if (m_ActiveBuffEffectVisuals.TryGetValue(effect, out visual))
            {
                if (effect == BuffEffect.BolsterShield)
                {
                    m_unit.StartCoroutine(SpecialRemoveCoroutine(visual, 0.5f));
                }
                else
                {
                    GameObject.Destroy(visual);
                }
                m_ActiveBuffEffectVisuals.Remove(effect);
            }
            SetBuffSpecialActive(effect, false);
        }
    }

    /// <summary>
    /// Fires the Animator's "Hide" trigger and waits before destroying the visual. Without an
    /// Animator the visual is destroyed immediately.
    /// </summary>
    private IEnumerator SpecialRemoveCoroutine(GameObject effectVisual, float durationBeforeKill)
    {
        Animator effectAnimator = effectVisual.GetComponent<Animator>();
        if (effectAnimator != null)
        {
            effectAnimator.SetTrigger("Hide");
            yield return new WaitForSeconds(durationBeforeKill);
        }
        GameObject.Destroy(effectVisual);
    }
}

/// <summary>
/// Per-effect state read by the tick loop: remaining Duration, the Value used by per-second
/// effects, the unit credited as instigator and the damage type.
/// </summary>
public class BuffValues
{
    public float StartDuration;
    private float m_duration;
    public float Value;
    public GEUnit BuffMarker;
    public DamageType DamageType;

    public BuffValues()
    {
    }

    /// <summary>
    /// StartDuration keeps the largest duration assigned since the last reset. Setting 5 then 4.9
    /// leaves it at 5, while any value &lt;= 0 resets it to 0.
    /// </summary>
    public float Duration
    {
        get { return m_duration; }
        set
        {
            if (StartDuration < value)
            {
                StartDuration = value;
            }
            if (value <= 0)
            {
                StartDuration = 0;
            }
            m_duration = value;
        }
    }
}
