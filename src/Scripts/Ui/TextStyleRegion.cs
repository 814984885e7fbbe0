/*
 * A named region that owns its own list of TextStyleData; the parameterless constructor gives it
 * index 0 and the name "Default". CopyData makes a deep copy: a new list in which each entry is
 * copied through the TextStyleData copy constructor, so no entries are shared with the source.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TextStyleRegion : StringData
{
    public List<TextStyleData> m_TextStyleDatas = new List<TextStyleData>();

    public TextStyleRegion()
    {
        m_Index = 0;
        m_ObjectName = "Default";
    }

    public TextStyleRegion(int index, string objectName) : base(index, objectName) { }

    public TextStyleRegion(TextStyleRegion textStyleRegion)
    {
        CopyData(textStyleRegion);
    }

    public override void CopyData(StringData data)
    {
        base.CopyData(data);

        var typedData = data as TextStyleRegion;

        m_TextStyleDatas = new List<TextStyleData>();

        for (int i = 0; i < typedData.m_TextStyleDatas.Count; i++)
        {
            m_TextStyleDatas.Add(new TextStyleData(typedData.m_TextStyleDatas[i]));
        }
    }
}
