using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// References for simple string data.
/// </summary>
public class StringReferences : ReferencesBase
{
	//list of strings
	[SerializeField]
	private List<StringData> m_stringDatas;

	//this function updates the data structure and adds new data	
	public override void UpdateList(IList dataList)
	{
		// Replaces the stored list and drops nulls and other types. Plain StringData items are not
		// ReferenceData, so TryGetData never finds them.
		m_stringDatas = new List<StringData>();
		
		for(int i=0; i<dataList.Count; ++i)
		{
			if(dataList[i] is StringData)
				m_stringDatas.Add(dataList[i] as StringData);
		}
	}

	//this function returns the string list
	public override IList GetDataList ()
	{
		return( m_stringDatas );
	}

}
