/*
 * A serializable text style entry: font style, upper-case flag, spacings and sizes, plus GUID,
 * path and id strings for the font and the material. The font and material objects are
 * NonSerialized, so after loading only the strings remain, and the text style binding reloads the
 * assets from the path strings. CopyData copies StringData's fields, every serialized field and
 * the material reference.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class TextStyleData : StringData
{
    //it's better to save the GUID in the data than the real asset
    //because then the variable "serialized" is a string and not a FontType
    //which would cause a crash when calling the Graphic class
    public FontStyle m_FontStyle;
    public bool m_UpperCase;
    public float m_CharacterSpacing;
    public float m_LineSpacing;
    public float m_ParagraphSpacing;

    /// <summary>
    /// Not saved with the asset, so it is null after deserialization until filled in, for example
    /// by Resources.Load from m_MaterialPath.
    /// </summary>
    [System.NonSerialized]
    public Material m_FontMaterial;
    [System.NonSerialized]
    public TMP_FontAsset m_Font;

    public string m_FontGUID = string.Empty;
    public string m_FontPath = string.Empty;
    public string m_FontID = string.Empty;
    public string m_MaterialGUID = string.Empty;
    public string m_MaterialPath = string.Empty;
    public string m_MaterialID = string.Empty;
    /// <summary>
    /// The defaults are 24 and 12. The binding uses m_FontSize as both the font size and the
    /// auto-size maximum, and m_MinSize as the minimum.
    /// </summary>
    public int m_FontSize = 24;
    public int m_MinSize = 12;

    public TextStyleData()
    {

    }

    public TextStyleData(int index, string objectName) : base(index, objectName) { }

    public TextStyleData(TextStyleData textStyleData)
    {
        CopyData(textStyleData);
    }

    public override void CopyData(StringData data)
    {
        base.CopyData(data);

        var typedData = data as TextStyleData;

        m_FontGUID = typedData.m_FontGUID;
        m_FontPath = typedData.m_FontPath;
        m_FontID = typedData.m_FontID;
        m_MaterialGUID = typedData.m_MaterialGUID;
        m_MaterialPath = typedData.m_MaterialPath;
        m_MaterialID = typedData.m_MaterialID;
        m_FontStyle = typedData.m_FontStyle;
        m_FontSize = typedData.m_FontSize;
        m_MinSize = typedData.m_MinSize;
        m_LineSpacing = typedData.m_LineSpacing;
        m_UpperCase = typedData.m_UpperCase;
        m_CharacterSpacing = typedData.m_CharacterSpacing;
        m_ParagraphSpacing = typedData.m_ParagraphSpacing;
        m_FontMaterial = typedData.m_FontMaterial;
    }
}
