using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class TextStyleReferencesAccessor
{
	private static Func<string, UnityEngine.Object> m_assetLoadingFunction;

	public static readonly string m_ReferenceListPath = "UI/TextStyleManager/TextStyleReferences";
	public static TextStyleReferences m_TextStyleReferences = null;
	public static List<int> m_Indexes = new List<int>();
	public static List<string> m_Names = new List<string>();

	public static void SetAssetLoadingFunction(Func<string, UnityEngine.Object> assetLoadingFunction)
	{
		m_assetLoadingFunction = assetLoadingFunction;
	}

	public static bool HasAssetLoadingFunction()
	{
		return m_assetLoadingFunction != null;
	}

	public static int GetUsedRegionIndex()
	{
		return m_TextStyleReferences != null ? m_TextStyleReferences.m_UsedRegionIndex : 0;
	}

	public static int GetSelectedRegionIndex()
	{
		return m_TextStyleReferences != null ? m_TextStyleReferences.m_SelectedRegionIndex : 0;
	}

	public static bool Initialize(int regionIndex)
	{
		m_Indexes.Clear();
		m_Names.Clear();

		if (m_TextStyleReferences == null)
		{
			m_TextStyleReferences = Resources.Load(m_ReferenceListPath) as TextStyleReferences;
		}

		if (m_TextStyleReferences == null || regionIndex < 0 || regionIndex >= m_TextStyleReferences.m_TextStyleRegions.Count)
		{
			return false;
		}

		bool allAssetsLoaded = true;
		foreach (TextStyleData data in m_TextStyleReferences.m_TextStyleRegions[regionIndex].m_TextStyleDatas)
		{
			m_Indexes.Add(data.m_Index);
			m_Names.Add(data.m_ObjectName);

			if (m_assetLoadingFunction == null)
			{
				continue;
			}

			if (data.m_Font == null && !string.IsNullOrEmpty(data.m_FontID))
			{
				data.m_Font = m_assetLoadingFunction(data.m_FontID) as TMP_FontAsset;
			}

			if (data.m_FontMaterial == null && !string.IsNullOrEmpty(data.m_MaterialID))
			{
				data.m_FontMaterial = m_assetLoadingFunction(data.m_MaterialID) as Material;
			}

			allAssetsLoaded &= data.m_Font != null && data.m_FontMaterial != null;
		}

		return m_assetLoadingFunction == null || allAssetsLoaded;
	}

	public static void OnLanguageChange(string language)
	{
		if (m_TextStyleReferences == null)
		{
			Initialize(0);
		}

		if (m_TextStyleReferences == null)
		{
			return;
		}

		int regionIndex = m_TextStyleReferences.m_TextStyleRegions.FindIndex(region => region.m_ObjectName == language);
		m_TextStyleReferences.m_UsedRegionIndex = regionIndex < 0 ? 0 : regionIndex;
		Initialize(m_TextStyleReferences.m_UsedRegionIndex);

		foreach (TextStyleBinding textStyleBinding in UnityEngine.Object.FindObjectsOfType<TextStyleBinding>())
		{
			textStyleBinding.UpdateTextStyle();
		}
	}
}
