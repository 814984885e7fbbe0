using System;
using System.Collections.Generic;
using SAC.Shared.Models;
using UnityEngine;

public class CharacterSelectionScene : MonoBehaviour
{
	[Serializable]
	private class CharacterSlot
	{
		public ClassSelection m_ClassSelection;
		public Transform m_SlotTransform;

		[HideInInspector]
		public GameObject m_CharacterModel;
	}

	[SerializeField]
	private RotateBySwipe m_characterRotator;

	[SerializeField]
	private List<CharacterSlot> m_characterSlots = new List<CharacterSlot>();

	private Root m_root
	{
		get { return Root.Instance; }
	}

	public RotateBySwipe CharacterRotator
	{
		get { return m_characterRotator; }
	}

	private void Awake()
	{
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour(this);
		}
	}

	private void OnDestroy()
	{
		if (m_root != null)
		{
			m_root.Registry.RemoveMonoBehaviour<CharacterSelectionScene>();
		}
	}

	public void InitializeCharacters(Dictionary<ClassSelection, CharacterData> characterDatas, bool recreateCharacters = false)
	{
		foreach (CharacterSlot characterSlot in m_characterSlots)
		{
			CharacterData characterData;
			if (characterDatas == null || !characterDatas.TryGetValue(characterSlot.m_ClassSelection, out characterData))
			{
				continue;
			}

			if (characterSlot.m_CharacterModel != null)
			{
				if (!recreateCharacters)
				{
					continue;
				}

				m_root.ReparentAndDestroy(characterSlot.m_CharacterModel);
			}

			characterSlot.m_CharacterModel = DIContainer.Character.CreateCharacter(characterData);
			if (characterSlot.m_CharacterModel == null)
			{
				DebugLog.Error(GetType(), "Couldn't create character model for " + characterSlot.m_ClassSelection);
				continue;
			}

			characterSlot.m_CharacterModel.transform.SetParent(characterSlot.m_SlotTransform, false);
			characterSlot.m_CharacterModel.transform.localPosition = Vector3.zero;
			characterSlot.m_CharacterModel.transform.localRotation = Quaternion.identity;
		}
	}

	public void SelectCharacter(ClassSelection classSelection)
	{
		CharacterSlot characterSlot = m_characterSlots.Find(slot => slot.m_ClassSelection == classSelection);
		if (characterSlot == null || characterSlot.m_CharacterModel == null)
		{
			return;
		}

		Animator characterAnimator = characterSlot.m_CharacterModel.GetComponentInChildren<Animator>();
		if (characterAnimator != null)
		{
			characterAnimator.SetTrigger("Select");
		}
	}
}
