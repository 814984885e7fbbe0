using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for references.
/// </summary>
[Serializable]
public abstract class ReferencesBase : ScriptableObject
{
	//dictionary for Data-Ident based data request
	private Dictionary<string, ReferenceData> m_dataContainer;
	
	//this function updates the data structure and adds new data	
	public abstract void UpdateList(IList dataList);
	
	//this function returns the data list
	public abstract IList GetDataList();
	
	/// <summary>
	/// Try to get data from list using an Identifier.
	/// </summary>
	/// <typeparam name="DataType">Type of data to get.</typeparam>
	/// <param name="dataIdent">Identifier string of the data.</param>
	/// <param name="data">DataType data, if not found null is set.</param>
	/// <returns>True if success, false if not.</returns>
	public bool TryGetData<DataType>(string dataIdent, out DataType data) where DataType : ReferenceData
	{
		// Cleared first so data is null on every false return.
		data = null;
		//if necessary, initialize the dictionary for lookups
		if(m_dataContainer == null)
			Initialize<DataType>(GetDataList());
		
		// The default comparer is ordinal and case-sensitive, and a null dataIdent throws
		// ArgumentNullException. A match of another ReferenceData subtype counts as not found.
		ReferenceData foundData;
		//get data from dictionary
		if(m_dataContainer.TryGetValue(dataIdent, out foundData) && foundData is DataType)
		{
			//store and return the found data
			data = foundData as DataType;
			return true;
		}
		
		//no match
		return false;
	}
	
	//this function initilizes the dictionary
	private void Initialize<DataType>(IList dataList) where DataType : ReferenceData
	{
		// Built once, on the first lookup, from the list at that moment. DataType does not filter
		// here, so every ReferenceData entry is indexed.
		m_dataContainer = new Dictionary<string, ReferenceData>();
		
		for(int i=0; i<dataList.Count; ++i)
		{
			if(dataList[i] is ReferenceData)
			{
				// Keys are m_ObjectName, so two entries with the same name make Add throw. Nulls
				// and non-ReferenceData items are skipped.
				ReferenceData data = dataList[i] as ReferenceData;
				//add name with value type
				m_dataContainer.Add(data.m_ObjectName, data);
			}
		}
	}
}
