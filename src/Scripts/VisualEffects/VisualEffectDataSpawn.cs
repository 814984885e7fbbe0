using UnityEngine;
using System;
using System.Xml.Serialization;

//the following classes are holding settings for efects like spawing or visual assets.

[Serializable]
public class VisualEffectDataSpawn : VisualEffectDataBase
{
	//enum of target spawn points
	public VisualEffectTarget m_SpawnTarget;
	//enum of target anchor points
	public VisualEffectTargetAnchor m_TargetAnchor;	
	public bool m_ParentToTarget;
	
	//enum of rotation oriantations
	public VisualEffectRotation m_EffectRotation;
	public Vector3 m_LocalRotation = Vector3.zero;
	
	//definitions of scalings
	public VisualEffectScale m_EffectScale;
	public Vector3 m_LocalScale = Vector3.zero;
	
	//definitions of offsets
	public Vector3 m_LocalOffset = Vector3.zero;
	
	//define the prefab spawned
	public PrefabAssignmentInfo m_EffectAsset;
	
	
	public VisualEffectDataSpawn()
	{
		// Starts with an empty name and guid rather than a null asset.
		m_EffectAsset = new PrefabAssignmentInfo(null);
		m_EffectAsset.m_Name = string.Empty;
		m_EffectAsset.m_Guid = string.Empty;
	}
	
	public VisualEffectDataSpawn(VisualEffectDataBase visualData) : base(visualData)
	{
		// When the source is not a spawn effect, CopyData returns early and never sets
		// m_EffectAsset, so an empty asset is created here.
		if(m_EffectAsset == null)
		{
			m_EffectAsset = new PrefabAssignmentInfo(null);
			m_EffectAsset.m_Name = string.Empty;
			m_EffectAsset.m_Guid = string.Empty;
		}
	}
	
	protected override void CopyData(VisualEffectDataBase visualData)
	{
		base.CopyData(visualData);
		
		// Other effect types supply only the base fields; the spawn fields keep their initial
		// values.
		if(!(visualData is VisualEffectDataSpawn)) {
			return;
		}
		
		VisualEffectDataSpawn data =  visualData as VisualEffectDataSpawn;
	
		//this is spawn
		m_SpawnTarget = data.m_SpawnTarget;
		m_TargetAnchor = data.m_TargetAnchor;
		m_ParentToTarget = data.m_ParentToTarget;
		
		m_EffectRotation = data.m_EffectRotation;
		m_LocalRotation = data.m_LocalRotation;
		
		m_EffectScale = data.m_EffectScale;
		m_LocalScale = data.m_LocalScale;

		m_LocalOffset = data.m_LocalOffset;
		
		// Calls this class's private AddonCopy, not the base one. The type check above means its
		// error branch is not reached from here.
		AddonCopy(data);
	}

	private void AddonCopy(VisualEffectDataBase visualData) {
		if(!(visualData is VisualEffectDataSpawn)) {
			Debug.LogError(this.GetType() + ": Got data of invalid type to copy!");
			return;
		}
		
		VisualEffectDataSpawn data =  visualData as VisualEffectDataSpawn;

		// A new PrefabAssignmentInfo is built from the source's asset instead of holding the same
		// reference.
		m_EffectAsset = new PrefabAssignmentInfo(data.m_EffectAsset);
	}
}
