using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// References for audio clips.
/// </summary>
[System.Serializable]
public class AudioAssetReferences : ReferencesBase
{
	//reference list for audio data
	[SerializeField] private List<AudioAssetData> m_audioDatas;
	
	
	public override void UpdateList(IList dataList)
	{
		// Replaces the previous list. Null entries and items that are not AudioAssetData are
		// dropped, and the kept entries are the same objects, not copies.
		m_audioDatas = new List<AudioAssetData>();
		
		for(int i = 0; i < dataList.Count; ++i)
		{
			if(dataList[i] is AudioAssetData)
				m_audioDatas.Add(dataList[i] as AudioAssetData);
		}		
	}

	//this function returns the data list
	public override IList GetDataList ()
	{
		return( m_audioDatas );
	}
}
