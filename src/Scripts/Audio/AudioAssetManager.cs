/*
 * Creates one AudioAsset instance per entry in the reference data list and stores it by its asset
 * name. GetAudioAsset can then return it later, or null for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioAssetManager : MonoBehaviour
{
	private Dictionary<string, AudioAsset> m_audioAssets = new Dictionary<string, AudioAsset>();

	public void Initialize(AudioAssetReferences reference)
	{
		for (int i = 0; i < reference.GetDataList().Count; i++)
		{
			AudioAsset audioAsset = (AudioAsset)ScriptableObject.CreateInstance("AudioAsset");
			audioAsset.SetupData((AudioAssetData)reference.GetDataList()[i]);
			// Dictionary.Add throws if two entries share an asset name.
			m_audioAssets.Add(audioAsset.m_assetName, audioAsset);
		}
	}

	public AudioAsset GetAudioAsset(string assetName)
	{
		if (!m_audioAssets.ContainsKey(assetName)) return null;
		return m_audioAssets[assetName];
	}
}
