/*
 * A static loader that caches the ColorReferences asset from Resources and builds the parallel
 * lists m_Indexes and m_Names from its entries, so position i in each list matches entry i of
 * m_ColorDatas. Initialize clears both lists first and returns false when no asset is available.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class ColorReferencesAccessor
{
    #region Private variables
    private static string m_filePath;
    #endregion

    public static readonly string m_ResourcesPath = "Assets/BRAVATEC_MantiCoreTools/Resources/";
    public static readonly string m_ReferenceListPath = "UI/ColorManager/ColorReferences";
    public static ColorReferences m_ColorReferences = null;
    public static List<int> m_Indexes = new List<int>();
    public static List<string> m_Names = new List<string>();

    public static bool Initialize()
    {
        m_Indexes.Clear();
        m_Names.Clear();

        // In the Windows editor, a missing asset file on disk clears the cached reference and
        // returns false before Resources is tried; other platforms skip this check.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            // Checks if the Resource path exists
            m_filePath = Path.Combine(Directory.GetCurrentDirectory(), m_ResourcesPath + m_ReferenceListPath + ".asset");
                if (!File.Exists(m_filePath))
                {
                    m_ColorReferences = null;
                    return false;
                }
        }

        // The asset is loaded only once; later calls reuse it and only rebuild the lists.
        if (m_ColorReferences == null)
            m_ColorReferences = Resources.Load(m_ReferenceListPath) as ColorReferences;

        if (m_ColorReferences == null)
            return false;

        for (int i = 0; i < m_ColorReferences.m_ColorDatas.Count; i++)
        {
            ColorData data = m_ColorReferences.m_ColorDatas[i];
            m_Indexes.Add(data.m_Index);
            m_Names.Add(data.m_ObjectName);
        }

        return true;
    }
}
