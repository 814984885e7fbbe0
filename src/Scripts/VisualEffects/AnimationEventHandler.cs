/*
 * Central receiver for animation events on one object: it spawns prefabs at or under this
 * transform, plays sounds through the shared audio manager, and forwards effect steps to the
 * VisualEffectPlayer. PlayVfx with one argument stores the effect setting and plays its Start
 * step. Movement, Impact, Projectile and Logic replay that stored setting with their own trigger
 * and index until ClearVfx drops it, and Logic also advances the owning unit's skill. Root is read
 * once in Awake and supplies both the audio manager and the registry used to find the effect
 * player.
 */
using System;
using PigeonCoopToolkit.Effects.Trails;
using UnityEngine;

[AddComponentMenu("Chimera/Animation Event Handler")]
[DisallowMultipleComponent]
[ExecuteInEditMode]
public class AnimationEventHandler : MonoBehaviour
{
	[SerializeField]
	public bool m_ControlGameObjectsEnabled;

	[SerializeField]
	public bool m_ControlParticleSystemsEnabled;

	[SerializeField]
	public bool m_ControlAnimatorsEnabled;

	[SerializeField]
	public bool m_ControlTrailsEnabled;

	[SerializeField]
	public bool m_ControlScriptsEnabled;

	[SerializeField]
	public bool m_ControlSoundsEnabled;

	private AudioManager m_audioManager;

	private Transform m_transform;

	private GameObject m_currentSetting;

	private Root m_root;

	private void Awake()
	{
		this.m_transform = base.transform;
		// AwakeAddon fills m_root, so it has to run before the audio manager is read from it.
		this.AwakeAddon();
		if (this.m_root != null)
		{
			this.m_audioManager = this.m_root.AudioManager;
		}
	}

	private void OnDestroy()
	{
		// Removes every AnimationEventBase component on this object along with the handler.
		AnimationEventBase[] components = base.GetComponents<AnimationEventBase>();
		foreach (AnimationEventBase animationEventBase in components)
		{
			UnityEngine.Object.Destroy(animationEventBase);
		}
	}

	public void SpawnPrefab(GameObject prefab)
	{
		if (prefab != null)
		{
			// The copy starts at this object's world position and rotation. Assigning parent
			// afterwards keeps that world pose, so the copy ends up as a sibling placed where this
			// object is.
			GameObject spawnedObject = UnityEngine.Object.Instantiate(prefab, this.m_transform.position, this.m_transform.rotation);
			Transform spawnedTransform = spawnedObject.transform;
			spawnedTransform.localScale = this.m_transform.localScale;
			spawnedTransform.parent = this.m_transform.parent;
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - SpawnPrefab: GameObject is missing!", base.gameObject);
		}
	}

	public void SpawnPrefabAsChild(GameObject prefab)
	{
		if (prefab != null)
		{
			GameObject spawnedObject = UnityEngine.Object.Instantiate(prefab, this.m_transform.position, this.m_transform.rotation);
			Transform spawnedTransform = spawnedObject.transform;
			// After parenting, local position and rotation are reset so the copy sits exactly on
			// this transform's pivot. Its local scale copies this object's, so with a local scale
			// of 2 under an unscaled parent, the copy is scaled 4 in the world.
			spawnedTransform.parent = this.m_transform;
			spawnedTransform.localPosition = Vector3.zero;
			spawnedTransform.localRotation = Quaternion.identity;
			spawnedTransform.localScale = this.m_transform.localScale;
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - SpawnPrefabAsChild: GameObject is missing!", base.gameObject);
		}
	}

	public void PlaySfx(GameObject audioAsset)
	{
		if (audioAsset != null)
		{
			// Without a manager the request is dropped with no warning; only a null asset is
			// reported.
			if (this.m_audioManager != null)
			{
				// The asset GameObject is used only for its name. This overload also hands the
				// manager this object, while PlaySfxGlobal passes the name alone.
				this.m_audioManager.PlayFromAsset(audioAsset.name, base.gameObject);
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - PlaySfx: AudioAsset is missing!", base.gameObject);
		}
	}

	public void PlaySfxGlobal(GameObject audioAsset)
	{
		if (audioAsset != null)
		{
			if (this.m_audioManager != null)
			{
				this.m_audioManager.PlayFromAsset(audioAsset.name);
			}
		}
		else
		{
			Debug.LogWarning(base.GetType() + " - PlaySfxGlobal: AudioAsset is missing!", base.gameObject);
		}
	}

	private void AwakeAddon()
	{
		this.m_root = Root.Instance;
	}

	public void PlayVfx(GameObject effectSetting)
	{
		// Stored so the later trigger methods can reuse the same setting.
		this.m_currentSetting = effectSetting;
		this.PlayVfx(effectSetting, base.gameObject, global::VFXTrigger.Start, 0);
	}

	public void ClearVfx()
	{
		this.m_currentSetting = null;
	}

	public void Movement(int index)
	{
		if (this.m_currentSetting != null)
		{
			this.PlayVfx(this.m_currentSetting, base.gameObject, global::VFXTrigger.Movement, index);
		}
	}

	public void Impact(int index)
	{
		if (this.m_currentSetting != null)
		{
			this.PlayVfx(this.m_currentSetting, base.gameObject, global::VFXTrigger.Impact, index);
		}
	}

	public void Logic(int index)
	{
		// The unit is searched for on the parent first and then on this object.
		GEUnit geunit = (base.transform.parent != null) ? base.transform.parent.GetComponent<GEUnit>() : null;
		if (geunit == null)
		{
			geunit = base.GetComponent<GEUnit>();
		}
		if (geunit != null)
		{
			// DoNextSkillStep runs before the setting check, so the skill advances even when no
			// setting is stored; the effect plays only when it returns true.
			if (geunit.DoNextSkillStep() && this.m_currentSetting != null)
			{
				this.PlayVfx(this.m_currentSetting, base.gameObject, global::VFXTrigger.Logic, index);
			}
		}
		else
		{
			DebugLog.Error(base.GetType(), "Trying to trigger a logic step where invoker is not a unit! (settingID: " + this.m_currentSetting + ")", base.gameObject);
		}
	}

	public void Projectile(int index)
	{
		if (this.m_currentSetting != null)
		{
			this.PlayVfx(this.m_currentSetting, base.gameObject, global::VFXTrigger.Projectile, index);
		}
	}

	public void PlayVfx(GameObject effectSetting, GameObject invoker, global::VFXTrigger vfxTrigger, int triggerIndex = 0)
	{
		if (effectSetting == null)
		{
			DebugLog.Error(base.GetType(), "Given effectSettingObject is null!", base.gameObject);
			return;
		}
		VisualEffectPlayer visualEffectPlayer = null;
		// Without Root, the player is searched for in the scene instead; with Root, the registry
		// supplies it.
		if (this.m_root == null)
		{
			visualEffectPlayer = UnityEngine.Object.FindObjectOfType<VisualEffectPlayer>();
		}
		if (this.m_root == null && visualEffectPlayer == null)
		{
			return;
		}
		if (visualEffectPlayer == null)
		{
			visualEffectPlayer = this.m_root.Registry.GetMonoBehaviour<VisualEffectPlayer>();
		}
		if (visualEffectPlayer == null)
		{
			return;
		}
		// The setting is identified by its GameObject name, and a failed play only logs an error.
		if (!visualEffectPlayer.TryPlayEffectSetting(invoker, effectSetting.name, vfxTrigger, triggerIndex, null))
		{
			DebugLog.Error(base.GetType(), "Can't play vfx '" + effectSetting.name + "'!", base.gameObject);
		}
	}
}
