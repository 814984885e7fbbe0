using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

/// <summary>
/// Single file for all visual effect data. The data can be queried by specifying a data ident.
/// </summary>
public class VisualEffectReferences : ReferencesBase
{
	//reference list for visual effect data
	[SerializeField] private List<VisualEffectReferenceData> m_visualEffectReferenceDatas;
	
	
	public override void UpdateList(IList dataList)
	{
		// Replaces the previous list. Null entries and items of other types are dropped, and the
		// kept entries are shared, not copied.
		m_visualEffectReferenceDatas = new List<VisualEffectReferenceData>();
		
		for(int i=0; i<dataList.Count; ++i)
		{
			if(dataList[i] is VisualEffectReferenceData)
				m_visualEffectReferenceDatas.Add(dataList[i] as VisualEffectReferenceData);
		}		
	}

	//this function returns the data list
	public override IList GetDataList ()
	{
		// Returns the stored list itself; TryGetData indexes it on its first call.
		return( m_visualEffectReferenceDatas );
	}
}
