/*
 * Plays the visual, camera and audio entries of a named effect setting for one trigger.
 * TryPlayEffectSetting looks the setting up, keeps only entries whose trigger and trigger index
 * match, and dispatches each entry by its effect type string. Spawn entries take a prefab from
 * SACAssetProvider, collect target transforms and instantiate one copy per target, either at once
 * or after a delay through a coroutine. Camera and audio entries go to the camera controller and
 * audio manager reached through Root. Start must find the asset provider before any spawn entry
 * plays.
 */
using Chimera.Library.Components.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VisualEffectPlayer : MonoBehaviour
{
    /// <summary>
    /// Found in Start: through FindObjectOfType when there is no Root, otherwise from the Root
    /// registry.
    /// </summary>
    private SACAssetProvider m_assetProvider;
    /// <summary>
    /// Cached once in Awake; when it is null, registry lookups, camera effects, audio and the
    /// garbage-collector parent are all skipped.
    /// </summary>
    private Root m_root;

    #region Setup

    private void Awake()
    {
        m_root = Root.Instance;
        if (m_root != null)
        {
            m_root.Registry.AddMonoBehaviour(this);
        }
    }

    /// <summary>
    /// Start runs after the Awake calls of objects loaded together with it, so SACAssetProvider has
    /// added itself to the registry by then.
    /// </summary>
    void Start()
    {
        if (m_root == null)
        {
            m_assetProvider = FindObjectOfType<SACAssetProvider>();
        }
        if (m_root != null && m_assetProvider == null)
        {
            m_assetProvider = m_root.Registry.GetMonoBehaviour<SACAssetProvider>();
        }
    }

    #endregion

    /// <summary>
    /// Tries to play the effect under the given setting identifier.
    /// Returns true if it could play the effect.
    /// </summary>
    public bool TryPlayEffectSetting(GameObject invoker, string ident, VFXTrigger vfxTrigger, int triggerIndex = 0, Action<GameObject> effectCreatedCallback = null)
    {
        // Returns false only for an unknown setting identifier; once the setting is found it
        // returns true, even if no entry matches or nothing spawns.
        VisualEffectReferenceData vfxReferenceData;
        if (!VisualEffectSettingAccessor.TryGetData(ident, out vfxReferenceData))
        {
            return false;
        }

        List<VisualEffectDataBase> vfxDataList = vfxReferenceData.GetFullList();
        foreach (VisualEffectDataBase vfxData in vfxDataList)
        {
            // Entries play only for the exact trigger and index, e.g. a call with triggerIndex 1
            // skips entries set to index 0.
            if (vfxData.m_VfxTrigger != vfxTrigger || vfxData.m_VfxTriggerIndex != triggerIndex)
            {
                continue;
            }
            // Unknown effect type strings are ignored.
            switch (vfxData.m_EffectType)
            {
                case "Spawn":
                    PlaySpawnEffect(invoker, vfxData as VisualEffectDataSpawn, ident, effectCreatedCallback);
                    break;
                case "Camera":
                    PlayCameraEffect(vfxData as VisualEffectDataCamera);
                    break;
                case "Audio":
                    PlayAudio(vfxData as VisualEffectDataAudio, invoker);
                    break;
                default:
                    break;
            }
        }

        return true;
    }

    #region SpawnLogic

    private void PlaySpawnEffect(GameObject invoker, VisualEffectDataSpawn vfxData, string settingIdent, Action<GameObject> effectCreatedCallback)
    {
        // Looks for the unit on the invoker or its parents, then on the invoker itself as a
        // fallback.
        GEUnit invokerGEUnit = invoker.GetComponentInParent<GEUnit>();
        if (invokerGEUnit == null)
        {
            invokerGEUnit = invoker.GetComponent<GEUnit>();
        }

        GEUnitModelLinker linker = invoker.GetComponentInChildren<GEUnitModelLinker>();
        
        Projectile invokingProjectile = invoker.GetComponent<Projectile>();
        List<GEUnit> targetGEUnits = null;

        GameObject effectPrefab;
        // Short-circuiting means only one lookup runs: projectile-triggered entries read the
        // Projectiles category and all others the Effects category. If the lookup fails, nothing
        // is spawned.
        if ((vfxData.m_VfxTrigger != VFXTrigger.Projectile && m_assetProvider.TryGetEffect(vfxData.m_EffectAsset.m_Name, out effectPrefab))
            || (vfxData.m_VfxTrigger == VFXTrigger.Projectile && m_assetProvider.TryGetProjectile(vfxData.m_EffectAsset.m_Name, out effectPrefab)))
        {
            List<Transform> targetTransforms = new List<Transform>();
            List<Transform> targetRotationsTransforms = new List<Transform>();

            // Target entries spawn on the invoker's current targets, read from the unit first and
            // otherwise from the invoking projectile.
            if (vfxData.m_SpawnTarget == VisualEffectTarget.Target)
            {
                if (invokerGEUnit != null)
                {
                    targetGEUnits = invokerGEUnit.CurrentTargets; 
                }
                else if (invokingProjectile != null)
                {
                    targetGEUnits = invokingProjectile.CurrentTargets;
                }
            }
            else if (vfxData.m_SpawnTarget == VisualEffectTarget.Self)
            {
                if (invokerGEUnit != null)
                {
                    targetGEUnits = new List<GEUnit>() { invokerGEUnit};
                }
                else
                {
                    // Without a unit, Self anchors on the model linker's AboveHead or Body point
                    // when present, falls back to the invoker's own transform, and takes its
                    // rotation from the invoker.
                    if (vfxData.m_TargetAnchor == VisualEffectTargetAnchor.AboveHead && linker != null && linker.AboveHead != null)
                    {
                        targetTransforms.Add(linker.AboveHead);
                    }
                    else if ((vfxData.m_TargetAnchor == VisualEffectTargetAnchor.Body || vfxData.m_TargetAnchor == VisualEffectTargetAnchor.BodyRoot) && linker != null && linker.Body != null)
                    {
                        targetTransforms.Add(linker.Body);
                    }
                    else
                    {
                        targetTransforms.Add(invoker.transform);
                    }
                    targetRotationsTransforms.Add(invoker.transform);
                }
            }
            // The two lists are paired by index: the transform at index i takes its rotation from
            // the rotation transform at index i.
            if (targetGEUnits != null)
            {
                foreach (GEUnit targetGEUnit in targetGEUnits)
                {
                    if (targetGEUnit == null || targetGEUnit.gameObject == null)
                    {
                        continue;
                    }
                    if (vfxData.m_TargetAnchor == VisualEffectTargetAnchor.AboveHead && targetGEUnit.UnitAboveHeadTransform != null)
                    {
                        targetTransforms.Add(targetGEUnit.UnitAboveHeadTransform);
                        targetRotationsTransforms.Add(targetGEUnit.UnitTransform);
                    }
                    else if (vfxData.m_TargetAnchor == VisualEffectTargetAnchor.Body || vfxData.m_TargetAnchor == VisualEffectTargetAnchor.BodyRoot)
                    {
                        if (targetGEUnit.UnitBodyTransform != null)
                        {
                            targetTransforms.Add(targetGEUnit.UnitBodyTransform);
                            targetRotationsTransforms.Add(targetGEUnit.UnitTransform);
                            continue;
                        }
                    }
                    if (targetGEUnit.m_MeshTransform != null)
                    {
                        targetTransforms.Add(targetGEUnit.m_MeshTransform);
                        targetRotationsTransforms.Add(targetGEUnit.UnitTransform);
                    }
                }
            }
            // When no target resolved, the invoker's fake target supplies both position and
            // rotation; without one, the spawn is abandoned.
            if (targetTransforms.Count == 0)
            {
                if (invokerGEUnit != null && invokerGEUnit.FakeTargetTransform != null)
                {
                    targetTransforms.Add(invokerGEUnit.FakeTargetTransform);
                    targetRotationsTransforms.Add(invokerGEUnit.FakeTargetTransform);
                }
                else
                {
                    return; //miraculously no target found!?
                }
            }
            
            // Faces back along the projectile's flight direction; stays identity when there is no
            // invoking projectile.
            Quaternion projectileRotation = Quaternion.identity;
            if (vfxData.m_EffectRotation == VisualEffectRotation.Projectile && invokingProjectile != null)
            {
                projectileRotation = Quaternion.LookRotation(-invokingProjectile.transform.forward);
            }

            for (int i = 0; i < targetTransforms.Count; i++)
            {
                Transform targetTransform = targetTransforms[i];
                // Falls back to the target itself when no rotation entry exists at this index.
                Transform targetRotationTransform = (i < targetRotationsTransforms.Count) ? targetRotationsTransforms[i] : targetTransform;
                

                // A delay starts one coroutine per target; each waits on its own and then calls
                // InstantiateEffect with the same arguments.
                if (vfxData.m_SpawnDelay > 0f)
                {
                    StartCoroutine(InstantiateEffectDelayed(effectPrefab, targetTransform, targetRotationTransform, vfxData, invokerGEUnit, settingIdent, projectileRotation, effectCreatedCallback));
                }
                else
                {
                    InstantiateEffect(effectPrefab, targetTransform, targetRotationTransform, vfxData, invokerGEUnit, settingIdent, projectileRotation, effectCreatedCallback);
                }
            }
            
        }
    }

    /// <summary>
    /// The target may be destroyed during the wait; Unity's null check on destroyed objects then
    /// makes InstantiateEffect return null.
    /// </summary>
    private IEnumerator InstantiateEffectDelayed(GameObject effectPrefab, Transform targetTransform, Transform targetRotationTransform, VisualEffectDataSpawn effectSetting, GEUnit invoker, string settingId, Quaternion invokingProjectileRotation, Action<GameObject> effectCreatedCallback)
    {
        yield return new WaitForSeconds(effectSetting.m_SpawnDelay);
        InstantiateEffect(effectPrefab, targetTransform, targetRotationTransform, effectSetting, invoker, settingId, invokingProjectileRotation, effectCreatedCallback);
    }

    private GameObject InstantiateEffect(GameObject effectPrefab, Transform targetTransform, Transform targetRotationTransform, VisualEffectDataSpawn effectSetting, GEUnit invoker, string settingId, Quaternion invokingProjectileRotation, Action<GameObject> effectCreatedCallback)
    {
        if (effectPrefab == null || targetTransform == null)
        {
            Debug.Log(GetType() + ": ... but effectPrefab: " + effectPrefab + " and targetTransform: " + targetTransform);
            return null;
        }

        // An entry whose effect name is Projectile is not spawned without an invoking unit.
        if (invoker == null && effectSetting.m_EffectName == "Projectile")
        {
            return null;
        }

        Vector3 offset = Vector3.zero;
        Projectile projectileComp = effectPrefab.GetComponent<Projectile>();
        // A Projectile component on the prefab supplies its own offset, overriding the setting's
        // local offset.
        if (projectileComp != null)
        {
            offset = projectileComp.Offset;
        }
        else
        {
            offset = effectSetting.m_LocalOffset;
        }

        // The offset is in the target's local frame: offset (0, 0, 1) on a target turned 90
        // degrees about Y places the effect one unit along world +X.
        Vector3 effectPosition = targetTransform.position + (targetTransform.rotation * offset);

        if (effectSetting.m_EffectRotation == VisualEffectRotation.Projectile || effectSetting.m_TargetAnchor == VisualEffectTargetAnchor.BodyRoot)
        {
            // Projectile-rotated and BodyRoot effects are placed at world height zero, whatever
            // the target's height.
            effectPosition.y = 0; 
        }

        GameObject effectInstance = Instantiate(effectPrefab, effectPosition, Quaternion.identity);
        switch (effectSetting.m_EffectScale)
        {
            case VisualEffectScale.Original:
                effectInstance.transform.localScale = Vector3.one;
                break;
            case VisualEffectScale.Custom:
                effectInstance.transform.localScale = effectSetting.m_LocalScale;
                break;
            case VisualEffectScale.Target:
                // Target scale copies the invoking unit's mesh scale; without a unit, the prefab's
                // own scale remains.
                if (invoker != null)
                {
                    effectInstance.transform.localScale = invoker.m_MeshTransform.localScale;
                }
                break;
            default:
                break;
        }
        // BodyRoot parents the effect to the paired rotation transform, e.g. UnitTransform for a
        // target unit. Other parented effects go under the target itself, and unparented ones go
        // under Root's garbage collector when a Root exists.
        if (effectSetting.m_TargetAnchor == VisualEffectTargetAnchor.BodyRoot && effectSetting.m_ParentToTarget)
        {
            effectInstance.transform.SetParent(targetRotationTransform);
        }
        else if (effectSetting.m_ParentToTarget)
        {
            effectInstance.transform.SetParent(targetTransform);
        }
        else if (m_root != null)
        {
            effectInstance.transform.SetParent(m_root.GarbageCollector);
        }

        // Rotation is set after parenting, in world space; any other rotation setting keeps the
        // identity rotation from Instantiate.
        if (effectSetting.m_EffectRotation == VisualEffectRotation.Target)
        {
            effectInstance.transform.rotation = (targetRotationTransform != null) ? targetRotationTransform.rotation : targetTransform.rotation;
        }
        else if (effectSetting.m_EffectRotation == VisualEffectRotation.Projectile)
        {
            effectInstance.transform.rotation = invokingProjectileRotation;
        }
        else if (effectSetting.m_EffectRotation == VisualEffectRotation.Custom)
        {
            effectInstance.transform.rotation = Quaternion.Euler(effectSetting.m_LocalRotation);
        }

        // Only projectile-triggered spawns pass the projectile its invoking unit, setting
        // identifier and trigger index.
        if (effectSetting.m_VfxTrigger == VFXTrigger.Projectile)
        {
            Projectile projectile = effectInstance.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.Initialize(invoker, settingId, effectSetting.m_VfxTriggerIndex);
            }
        }
        // Runs once per spawned copy, after position, scale, parent and rotation are final.
        if (effectCreatedCallback != null)
        {
            effectCreatedCallback(effectInstance);
        }
        return effectInstance;
    }
    #endregion

    private void PlayCameraEffect(VisualEffectDataCamera cfxData)
    {
        // As on the spawn path, a positive delay goes through a coroutine and otherwise the
        // animation triggers at once.
        if (cfxData.m_SpawnDelay > 0)
        {
            StartCoroutine(TriggerCameraAnimationDelayed(cfxData.m_CameraEffect, cfxData.m_SpawnDelay));
        }
        else
        {
            TriggerCameraAnimation(cfxData.m_CameraEffect);
        }
    }

    private IEnumerator TriggerCameraAnimationDelayed(CamAnimType camEffectType, float delay)
    {
        yield return new WaitForSeconds(delay);
        TriggerCameraAnimation(camEffectType);
    }

    private void TriggerCameraAnimation(CamAnimType animType)
    {
        // Does nothing without a Root or a registered CameraController.
        if (m_root != null && m_root.Registry.GetMonoBehaviour<CameraController>() != null)
        {
            m_root.Registry.GetMonoBehaviour<CameraController>().TriggerCameraAnimation(animType);
        }
    }

    #region AudioLogic

    private void PlayAudio(VisualEffectDataAudio audioData, GameObject invoker)
    {
        if (audioData.m_SpawnDelay > 0)
        {
            // Passes the audio asset's name, not the asset itself; SACAssetProvider registers
            // GetAudio with this same AudioManager as its loading function.
            StartCoroutine(StartAudioDelayed(audioData.m_audioAsset.name, invoker, audioData.m_SpawnDelay));
        }
        else
        {
            StartAudio(audioData.m_audioAsset.name, invoker);
        }
        
    }

    private IEnumerator StartAudioDelayed(string audioName, GameObject invoker, float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        StartAudio(audioName, invoker);
    }

    private void StartAudio(string audioName, GameObject invoker)
    {
        // Playback is skipped without notice when there is no Root or the Root has no audio
        // manager.
        AudioManager audioManager = null;
        if (m_root != null)
        {
            audioManager = m_root.AudioManager;
        }

        if (audioManager != null)
        {
            audioManager.PlayFromAsset(audioName, invoker);
        }

    }
    #endregion
}
