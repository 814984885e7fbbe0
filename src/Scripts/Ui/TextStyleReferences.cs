/*
 * An asset that holds text style lists grouped by region; the constructor ensures there is a
 * Default region at position 0. UpdateList and GetDataList work on the region at the accessor's
 * selected index, not on m_UsedRegionIndex. UpdateList clears that region's list in place and then
 * adds only TextStyleData items.
 */
#pragma warning disable 0414
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Class used to store the array to be used on TextStyleReferences
public class TextStyleReferences : ReferencesBase
{
    [SerializeField]
    public int m_UsedRegionIndex;

    /// <summary>
    /// Not saved with the asset.
    /// </summary>
    [System.NonSerialized]
    public int m_SelectedRegionIndex;

    [SerializeField]
    public List<TextStyleRegion> m_TextStyleRegions;

    public TextStyleReferences()
    {
        m_TextStyleRegions = new List<TextStyleRegion>();
        m_TextStyleRegions.Add(new TextStyleRegion());
    }

    public override void UpdateList(IList dataList)
    {
        int regionIndex = TextStyleReferencesAccessor.GetSelectedRegionIndex();

        m_TextStyleRegions[regionIndex].m_TextStyleDatas.Clear();

        for (int i = 0; i < dataList.Count; i++)
        {
            if (dataList[i] is TextStyleData)
                m_TextStyleRegions[regionIndex].m_TextStyleDatas.Add(dataList[i] as TextStyleData);
        }
    }

    public override IList GetDataList()
    {
        return m_TextStyleRegions[TextStyleReferencesAccessor.GetSelectedRegionIndex()].m_TextStyleDatas;
    }
}
