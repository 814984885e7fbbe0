using System;
using System.Collections.Generic;
using SAC.Shared.Enums;
using UnityEngine;

public class Camp : MonoBehaviour
{
	[Serializable]
	private class CampFeatureModel
	{
		public FeatureType m_FeatureType;
		public Transform m_ModelTransform;
		public Animator m_AccessAnimator;
	}

	[SerializeField]
	private Camera m_campCamera;

	[SerializeField]
	private CameraScrollCamp m_cameraScrollCamp;

	[SerializeField]
	private Transform m_characterSlot;

	[SerializeField]
	private GameObject m_environmentRoot;

	[SerializeField]
	private List<CampFeatureModel> m_featureModels = new List<CampFeatureModel>();

	private Root m_root
	{
		get { return Root.Instance; }
	}

	public Camera CampCamera
	{
		get { return m_campCamera; }
	}

	public CameraScrollCamp CameraScrollCamp
	{
		get { return m_cameraScrollCamp; }
	}

	public Transform CharacterSlot
	{
		get { return m_characterSlot; }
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
			m_root.Registry.RemoveMonoBehaviour<Camp>();
		}
	}

	public void ActivateCamp()
	{
		SetCampActive(true);
	}

	public void DeactivateCamp()
	{
		SetCampActive(false);
	}

	public Transform GetFeatureModelTransform(FeatureType featureType)
	{
		CampFeatureModel featureModel = m_featureModels.Find(model => model.m_FeatureType == featureType);
		return featureModel != null ? featureModel.m_ModelTransform : null;
	}

	public void StartFeatureAccessAnimation(FeatureType featureType)
	{
		CampFeatureModel featureModel = m_featureModels.Find(model => model.m_FeatureType == featureType);
		if (featureModel != null && featureModel.m_AccessAnimator != null)
		{
			featureModel.m_AccessAnimator.SetTrigger("Access");
		}
	}

	private void SetCampActive(bool isActive)
	{
		m_campCamera.gameObject.SetActive(isActive);
		m_environmentRoot.SetActive(isActive);
		m_cameraScrollCamp.enabled = isActive;
	}
}
