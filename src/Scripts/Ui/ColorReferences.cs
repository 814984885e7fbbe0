/*
 * An asset that holds the ColorData list the colour binding reads. UpdateList replaces it with a
 * new list that keeps, in order, only the items of the given list that are ColorData, and
 * GetDataList returns the stored list itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Class used to store the array to be used on ColorManager
public class ColorReferences : ReferencesBase
{
    [SerializeField]
    private List<ColorData> m_colorDatas;

    public List<ColorData> m_ColorDatas
    {
        get
        {
            return m_colorDatas;
        }
    }

    public override void UpdateList(IList dataList)
    {
        m_colorDatas = new List<ColorData>();

        for (int i = 0; i < dataList.Count; i++)
        {
            if (dataList[i] is ColorData)
                m_colorDatas.Add(dataList[i] as ColorData);
        }
    }

    public override IList GetDataList()
    {
        return m_colorDatas;
    }
}
