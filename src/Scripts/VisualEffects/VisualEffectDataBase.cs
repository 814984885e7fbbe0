using UnityEngine;
using System;
using System.Xml.Serialization;

//the following classes are holding settings for efects like spawing or visual assets.

/// <summary>
/// Base class for visual effect data.
/// </summary>
[Serializable]
public class VisualEffectDataBase
{
	public float m_SpawnDelay;
	public VFXTrigger m_VfxTrigger;
	public int m_VfxTriggerIndex = 0;
	
	public string m_EffectType = "Spawn";
	public string m_EffectName = "New_Effect";
	
	public VisualEffectDataBase()
	{}
	
	public VisualEffectDataBase(VisualEffectDataBase visualEffectData)
	{
		// Virtual call from a constructor. A subclass override runs here, after the subclass field
		// initializers but before the subclass constructor body.
		CopyData(visualEffectData);
	}
	
	protected virtual void CopyData(VisualEffectDataBase visualData)
	{
		m_EffectType = visualData.m_EffectType;
		m_EffectName = visualData.m_EffectName;
		m_SpawnDelay = visualData.m_SpawnDelay;

		// Private, so a subclass method of the same name does not replace this trigger copy.
		AddonCopy(visualData);
	}

	private void AddonCopy(VisualEffectDataBase visualData) {
		m_VfxTrigger = visualData.m_VfxTrigger;
		m_VfxTriggerIndex = visualData.m_VfxTriggerIndex;
	}
	
	
	
}
