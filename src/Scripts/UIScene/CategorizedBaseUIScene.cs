using System;
using System.Collections.Generic;
using Chimera.UI;
using UnityEngine;

public class CategorizedBaseUIScene : BaseUIScene
{
	[Serializable]
	private class UICategory
	{
		public string m_CategoryName;
		public CategorizedBaseUISceneTab m_CategoryTab;
		public Animator m_CategoryAnimator;
		public AnimatedToggle m_CategoryToggle;
		public GameObject m_NotificationMarker;
	}

	[SerializeField]
	private List<UICategory> m_categories = new List<UICategory>();

	private readonly Dictionary<string, object[]> m_additionalArguments = new Dictionary<string, object[]>();
	private string m_currentCategoryName;
	private string m_lastSceneName;

	public void Initialize(string categoryName, string lastSceneName)
	{
		if (!string.IsNullOrEmpty(lastSceneName))
		{
			m_lastSceneName = lastSceneName;
		}

		m_currentCategoryName = null;
		GoToCategory(categoryName);
	}

	public void GoToCategory(string categoryName)
	{
		if (m_currentCategoryName == categoryName)
		{
			return;
		}

		UICategory currentCategory = FindCategory(m_currentCategoryName);
		if (currentCategory != null && currentCategory.m_CategoryAnimator != null)
		{
			currentCategory.m_CategoryAnimator.SetTrigger("Hide");
		}

		m_currentCategoryName = categoryName;

		foreach (UICategory category in m_categories)
		{
			if (category.m_CategoryToggle != null)
			{
				category.m_CategoryToggle.isOn = category.m_CategoryName == categoryName;
			}
		}

		UICategory newCategory = FindCategory(categoryName);
		if (newCategory == null)
		{
			DebugLog.Error(GetType(), "Unknown category: " + categoryName);
			return;
		}

		if (newCategory.m_CategoryAnimator != null)
		{
			newCategory.m_CategoryAnimator.SetTrigger("Show");
		}

		if (newCategory.m_CategoryTab != null)
		{
			object[] additionalArgs;
			m_additionalArguments.TryGetValue(categoryName, out additionalArgs);
			newCategory.m_CategoryTab.Initialize(additionalArgs);
		}
	}

	protected void SetAdditionalArguments(string categoryName, params object[] additionalArgs)
	{
		m_additionalArguments[categoryName] = additionalArgs;
	}

	protected void ToggleCategoryNotification(string categoryName, bool isActive)
	{
		UICategory category = FindCategory(categoryName);
		if (category != null && category.m_NotificationMarker != null)
		{
			category.m_NotificationMarker.SetActive(isActive);
		}
	}

	public virtual void CloseThisUi()
	{
		m_uiRoot.SwitchUiState(m_lastSceneName);
	}

	private UICategory FindCategory(string categoryName)
	{
		return m_categories.Find(category => category.m_CategoryName == categoryName);
	}
}
