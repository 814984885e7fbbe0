/*
 * A serializable named colour entry: StringData's index and name plus a Color32 that defaults to
 * white. Copying goes through CopyData, which copies the base fields and then the colour.
 */
using UnityEngine;

[System.Serializable]
public class ColorData : StringData
{
    public Color32 m_Color = Color.white;

    public ColorData()
    {

    }

    public ColorData(int index, string objectName) : base(index, objectName) { }

    public ColorData(ColorData data)
    {
        CopyData(data);
    }

    public override void CopyData(StringData data)
    {
        base.CopyData(data);

        var typedData = data as ColorData;

        m_Color = typedData.m_Color;
    }
}
