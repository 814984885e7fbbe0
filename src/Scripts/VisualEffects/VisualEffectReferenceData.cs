using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;

/// <summary>
/// Visual effect reference data to look up visual effect data for.
/// </summary>
[Serializable]
public class VisualEffectReferenceData : ReferenceData
{
	//list of visual effect data assigned.
	[SerializeField]
	private List<VisualEffectDataSpawn> m_visualEffectData;
	[SerializeField]
	private List<VisualEffectDataCamera> m_visualCameraData;	
	[SerializeField]
	private List<string> m_dataIndices;

	[SerializeField]
	private List<VisualEffectDataAudio> m_audioData;

	/// <summary>
	/// Initializing constructor.
	/// </summary>
	/// <param name="index">Index of effect.</param>
	/// <param name="objectName">Name of effect.</param>
	/// <param name="guid">Guid of effect.</param>
	public VisualEffectReferenceData(int index, string objectName, string guid) : base(index, objectName, guid)
	{
		m_audioData = new List<VisualEffectDataAudio>();
		m_visualEffectData = new List<VisualEffectDataSpawn>(); 
		m_visualCameraData = new List<VisualEffectDataCamera>();
		//default to spawn type visual effect!
		m_dataIndices = new List<string>(){"Spawn"};
		
		m_visualEffectData.Add(new VisualEffectDataSpawn());
	}
	
	/// <summary>
	/// Empty constructor.
	/// </summary>
	public VisualEffectReferenceData()
	{
		m_audioData = new List<VisualEffectDataAudio>();
		m_visualEffectData = new List<VisualEffectDataSpawn>(); 
		m_visualCameraData = new List<VisualEffectDataCamera>();
		//default to spawn type visual effect!
		m_dataIndices = new List<string>(){"Spawn"};
		
		m_visualEffectData.Add(new VisualEffectDataSpawn());
	}
	
	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="vfxReferenceData">Reference data to copy from.</param>
	public VisualEffectReferenceData(VisualEffectReferenceData vfxReferenceData)
	{
		m_audioData = new List<VisualEffectDataAudio>();
		m_visualEffectData = new List<VisualEffectDataSpawn>(); 
		m_visualCameraData = new List<VisualEffectDataCamera>();
		//default to spawn type visual effect!
		m_dataIndices = new List<string>(){"Spawn"};
				
		CopyData(vfxReferenceData);
	}
	
	public List<string> DataIndicesCopy {
		get{return new List<string>(m_dataIndices);}
	}

	/// <summary>
	/// Copies data from another instance.
	/// </summary>
	/// <param name="data">Data to copy from.</param>
	public override void CopyData(StringData data)
	{
		base.CopyData(data);
		
		VisualEffectReferenceData refData = data as VisualEffectReferenceData;
		
		List<VisualEffectDataBase> fullSet = refData.GetFullList();
		
		m_visualEffectData = new List<VisualEffectDataSpawn>();
		m_visualCameraData = new List<VisualEffectDataCamera>();
		m_audioData = new List<VisualEffectDataAudio>();
		
		for(int i=0; i < fullSet.Count; i++)
		{
			VisualEffectDataBase dataList = fullSet[i];

			switch(dataList.m_EffectType) {
				case "Spawn": {
					m_visualEffectData.Add(new VisualEffectDataSpawn(dataList));
					break;
				}
				case "Camera": {
					m_visualCameraData.Add(new VisualEffectDataCamera(dataList));	
					break;
				}
				default: {
					AddAddonObjectCopy(dataList.m_EffectType, dataList);
					break;
				}
			}
		}
		
		m_dataIndices = refData.DataIndicesCopy;		
	}
	
	
	/// <summary>
	/// This function gets rebuilds the suff data list.
	/// </summary>
	/// <returns>List of visual data.</returns>
	public List<VisualEffectDataBase> GetFullList()
	{
		List<VisualEffectDataBase> fullList = new List<VisualEffectDataBase>();
		//rebuild the list of effecs via the indices of effects saved
		Dictionary<string, int> indiceOffset = new Dictionary<string, int>();
		string[] effectTypes = new string[]{"Spawn", "Camera"};
		for(int i=0; i<m_dataIndices.Count; ++i)
		{
			string effectName = m_dataIndices[i];
			
			//handle offsetting indices				
			if(!indiceOffset.ContainsKey(effectName))
			{
				//add new
				indiceOffset.Add(effectName, 0);
			}
			else
			{
				//index by one
				++indiceOffset[effectName];
			}
			
			//find what type we like to add
			bool effectFound = false;
			foreach(string effect in effectTypes)
			{
				if(effectName == effect)
				{
					if(effect == "Spawn")
					{
						fullList.Add(m_visualEffectData[indiceOffset[effect]]);
					}
					else if(effect == "Camera")
					{
						fullList.Add(m_visualCameraData[indiceOffset[effect]]);
					}
					effectFound = true;
					break;					
				}
			}
			
			if(!effectFound) {
				AddAddonEffect(m_dataIndices[i], indiceOffset[effectName], fullList);
			}
		}
		
		return( fullList );
	}
	
	//This functions updates the lists of effects, with a new,full list of effects, as they are arranged in the visual eff_manager
	public void UpdateList(List<VisualEffectDataBase> fullList)
	{
		if(fullList == null)
			return;
			
		m_visualEffectData.Clear();
		m_visualCameraData.Clear();
		m_dataIndices.Clear();
		
		for(int i=0; i<fullList.Count; ++i)
		{
			VisualEffectDataBase element = fullList[i];
			
			if(element == null)
				continue;
			//the index list refers to the indices in the effect lists, easier to add single elements later
			if(element.m_EffectType == "Spawn")
				m_visualEffectData.Add(element as VisualEffectDataSpawn);
			else if(element.m_EffectType == "Camera")
				m_visualCameraData.Add(element as VisualEffectDataCamera);
			m_dataIndices.Add(element.m_EffectType);	
		}
		
		UpdateAddonList(fullList);
	}

	private void AddAddonObjectCopy(string addonEffectType, VisualEffectDataBase copyFromObject) {
		if(copyFromObject == null) {
			Debug.LogError(this.GetType() + ": Couldn't copy data of null object.");
		}

		switch(addonEffectType) {
			case "Audio": {
				if(copyFromObject != null) {
					m_audioData.Add(new VisualEffectDataAudio(copyFromObject));
				}
				break;
			}
			default: {
				Debug.LogError(this.GetType() + ": Couldn't copy data of type: " + addonEffectType);
				break;
			}
		}
	}

	private void UpdateAddonList(List<VisualEffectDataBase> fullList) {
		m_audioData.Clear();
		for(int i=0; i<fullList.Count; ++i) {
			VisualEffectDataBase element = fullList[i];
			if(element == null)
				continue;
			//the index list refers to the indices in the effect lists, easier to add single elements later
			if(element.m_EffectType == "Audio") {
				m_audioData.Add(element as VisualEffectDataAudio);
			}
		}
	}

	private void AddAddonEffect(string effectType, int index, List<VisualEffectDataBase> fullList) {
		if(effectType == "Audio") {
			if(index >= 0 && index < m_audioData.Count) {
				fullList.Add(m_audioData[index]);
			} else {
				Debug.LogError(this.GetType() + ": Got invalid index!");
			}
		} else {
			Debug.LogError(this.GetType() + ": Trying to add data of unknown type: " + effectType);
		}
	}
}
