using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Data that contains an audio asset references.
/// </summary>
[Serializable]
public class AudioAssetData : ReferenceData
{
	//the mixer group the audio is routed to
	public AudioMixerGroup m_mixerGroup;
	//the 2d tweening between sounds
	public SoundDistribution m_SoundDistribution;
	//random or ordered selection
	public AudioSelectionType m_SelectionType;
	//the volume to apply to the audiosource
	public float m_volume = 0.5f;

	public AudioSourceChunk m_AudioSource = new AudioSourceChunk();
	//the clips to select from
	public List<AudioAssetChunk> m_AudioAssets = new List<AudioAssetChunk>();




	/// <summary>
	/// Initializing constructor.
	/// </summary>
	///<param name="index">Index of AudioAsset.</param>
	///<param name="objectName">Name of the SoundContainer the AudioAsset is related to.</param>
	///<param name="guid">Guid of the AudioAsset.</param>
	public AudioAssetData(int index, string objectName, string guid) : base(index, objectName, guid)
	{
	}
	/// <summary>
	/// Leaves index 0 and an empty name and guid.
	/// </summary>
	public AudioAssetData()
	{
	}

	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="data">AudioAsset to copy from.</param>
	public AudioAssetData(AudioAssetData data)
	{
		// Runs the most-derived CopyData, so index, name, guid and the audio fields are all filled
		// from the source.
		CopyData(data);
	}

	/// <summary>
	/// Copies data from another instance.
	/// </summary>
	/// <param name="data">Data to copy from.</param>
	public override void CopyData(StringData data)
	{		
		base.CopyData(data);

		AudioAssetData script = data as AudioAssetData;
		
		// For another ReferenceData type only index, name and guid are copied, and the audio
		// fields keep their defaults.
		if(script == null)
			return;
		
		// The mixer group is a Unity object reference, so both instances route to the same group.
		m_mixerGroup = script.m_mixerGroup;
		m_SoundDistribution = script.m_SoundDistribution;
		m_volume = script.m_volume;
		// A new chunk is built so the two instances do not share it; a null source chunk gives an
		// empty name and guid.
		m_AudioSource = new AudioSourceChunk(script.m_AudioSource);
		m_SelectionType = script.m_SelectionType;

		// Each clip chunk is rebuilt into a fresh list, so editing one instance's clips never
		// changes the other's.
		m_AudioAssets = new List<AudioAssetChunk>();
		for(int i = 0; i < script.m_AudioAssets.Count; i++){			
			m_AudioAssets.Add(new AudioAssetChunk(script.m_AudioAssets[i]));
		}
	}
}

/// <summary>
/// Chunk data as reference for an audioclip
/// </summary>
[Serializable]
public class AudioAssetChunk
{
	//the name of this sound / clipname
	public string m_clipName ;
	//the guid of this sound / inter-identification
	public string m_guid;
	//the relative path of this sound, e.g. "Assets/audioAsset.ogg"
	public string m_path;
	//the probability for this sound to be selected or when to use it
	public int m_weight;

	public AudioAssetChunk() {
		m_clipName = "New Audio Clip";
		m_guid 	 = string.Empty;
		m_path	 = string.Empty;
		m_weight = 0;
	}

	public AudioAssetChunk(AudioAssetChunk toCopyFrom) {
		m_clipName 	= toCopyFrom.m_clipName;
		m_guid 		= toCopyFrom.m_guid;
		m_path 		= toCopyFrom.m_path;
		m_weight	= toCopyFrom.m_weight;
	}
}


/// <summary>
/// Chunk data as reference for an audio source
/// </summary>
[Serializable]
public class AudioSourceChunk
{
	//the name of this audio source / audioasset container
	public string m_Name;
	//the unique guid 
	public string m_Guid;

	public AudioSourceChunk() {
		m_Name = string.Empty;
		m_Guid = string.Empty;
	}

	public AudioSourceChunk(AudioSourceChunk toCopyFrom) {
		if(toCopyFrom == null) {
			m_Name = string.Empty;
			m_Guid = string.Empty;
			return;
		}
		m_Name = toCopyFrom.m_Name;
		m_Guid = toCopyFrom.m_Guid;
	}
}
