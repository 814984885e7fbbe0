using UnityEngine;
using System;
using System.Xml.Serialization;

//the following classes are holding settings for efects like spawing or visual assets.
[Serializable]
public class VisualEffectDataAudio : VisualEffectDataBase
{	
	public GameObject m_audioAsset = null;
	
	public VisualEffectDataAudio()
	{}
	
	/// <summary>
	/// The base constructor calls CopyData, so the override below runs before this constructor's
	/// body.
	/// </summary>
	public VisualEffectDataAudio(VisualEffectDataBase visualData) : base(visualData)
	{}
	
	protected override void CopyData(VisualEffectDataBase visualData)
	{
		base.CopyData(visualData);
		
		VisualEffectDataAudio data =  visualData as VisualEffectDataAudio;
		// For another effect subtype only the base fields are copied, and m_audioAsset stays null.
		if(data == null)
		{
			Debug.Log(this.GetType() + ": Can't copy data!");
			return;
		}
		
		m_audioAsset = data.m_audioAsset;		
	}
}
