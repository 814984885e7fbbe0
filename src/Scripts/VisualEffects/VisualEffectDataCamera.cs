/*
 * Holds a visual effect's camera animation setting and, when built from another effect entry,
 * copies the shared base settings plus that setting.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

//the following classes are holding settings for efects like spawing or visual assets.
[Serializable]
public class VisualEffectDataCamera : VisualEffectDataBase
{
	public CamAnimType m_CameraEffect;
	
	
	public VisualEffectDataCamera()
	{
		
	}
	
	public VisualEffectDataCamera(VisualEffectDataBase visualData) : base(visualData)
	{
		
	}
	
	protected override void CopyData(VisualEffectDataBase visualData)
	{
		base.CopyData(visualData);
		
		VisualEffectDataCamera data =  visualData as VisualEffectDataCamera;
		// If the source is not a camera entry, the base settings are still copied, but
		// m_CameraEffect keeps its default and only a log message is written.
		if(data == null)
		{
			Debug.Log(this.GetType() + ": Can't copy data!");
			return;
		}
		
		m_CameraEffect = data.m_CameraEffect;		
	}
	
	
}
