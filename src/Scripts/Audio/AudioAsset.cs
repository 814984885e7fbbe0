/*
 * Holds one named sound entry: its mixer group, volume, distribution, and a list of clip names
 * with matching weights, filled by SetupData from an AudioAssetData. GetAudioClipName then picks
 * one clip name per call by random, cycling or weighted selection. The cycle position it keeps
 * between calls makes cycling stateful.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

[System.Serializable]
public class AudioAsset : ScriptableObject
{
	public string m_assetName;
	public AudioMixerGroup m_mixerGroup;
	public SoundDistribution m_distribution;
	public float m_volume;
	private string m_audioSourceName;
	public AudioSelectionType m_selectionType;

	[SerializeField]
	private List<string> m_audioClips = new List<string>();
	[SerializeField]
	private List<int> m_weights = new List<int>();
	private int m_cycleIndex;
	private int m_weightPool;

	public string AudioSourceName { get { return m_audioSourceName; } }

	public void SetupData(AudioAssetData data)
	{
		m_assetName = data.m_ObjectName;
		m_mixerGroup = data.m_mixerGroup;
		m_distribution = data.m_SoundDistribution;
		m_volume = data.m_volume;
		m_audioSourceName = data.m_AudioSource.m_Name;
		m_selectionType = data.m_SelectionType;

		for (int i = 0; i < data.m_AudioAssets.Count; i++)
		{
			m_audioClips.Add(data.m_AudioAssets[i].m_clipName);
			m_weights.Add(data.m_AudioAssets[i].m_weight);
		}

		m_cycleIndex = 0;
		if (m_selectionType == AudioSelectionType.Weighted)
		{
			// The pool is the sum of all weights and is only computed for weighted assets; for
			// example, weights 3 and 1 give a pool of 4.
			m_weightPool = 0;
			for (int i = 0; i < m_weights.Count; i++)
				m_weightPool += m_weights[i];
		}
	}
	public string GetAudioClipName()
	{
		if (m_audioClips.Count == 0)
			return null;

		if (m_selectionType == AudioSelectionType.Random)
		{
			return m_audioClips[Random.Range(0, m_audioClips.Count)];
		}
		else if (m_selectionType == AudioSelectionType.Cycle)
		{
			// The index is advanced before it is read, so with three clips, successive calls after
			// setup return indices 1, 2, 0, 1 and so on.
			m_cycleIndex++;
			if (m_cycleIndex >= m_audioClips.Count)
				m_cycleIndex = 0;

			return m_audioClips[m_cycleIndex];
		}
		else
		{
			// Random.Range with ints excludes the upper bound, so with weights 3 and 1 the step
			// runs from 0 to 3: 0, 1 or 2 land in the first range and 3 lands in the second.
			int weightStep = Random.Range(0, m_weightPool);
			int weightCounter = 0;
			for (int i = 0; i < m_weights.Count; i++)
			{
				if (weightStep >= weightCounter && weightStep < weightCounter + m_weights[i])
					return m_audioClips[i];

				weightCounter += m_weights[i];
			}
			// Reached only when no range contains the step, for example when every weight is zero.
			return null;
		}
	}
	public AudioMixerGroup GetAudioMixer()
	{ return m_mixerGroup; }
}
