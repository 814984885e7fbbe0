/*
 * Builds a lookup from enum values to paths out of JSON text assets and answers path queries from
 * it. Awake loads every text asset in the resources folder once and keys each asset's entries by
 * its asset name minus the suffix. GetPath then turns an enum value into that type name and the
 * member name and looks both up. The table is only filled in Awake, so GetPath relies on Awake
 * having run first.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

/// <summary>
/// This class is responsible for creating a scene file mapping
/// from JSON files that contain the actual mapping data.
/// </summary>
public class FileMapReader : MonoBehaviour
{
    #region Members

    public static string FileMapperPath = "Setup/FileMappers/";
    public static string FileMapperSuffix = "_FileMap";

    // Dictionary<EnumName, Dictionary<EnumIdent, FileMapperEntry>>
    private Dictionary<string, Dictionary<string, FileMapperEntry>> m_fileMaps;

    #endregion

    private void Awake()
    {
        this.ReadMappers();
    }

    private void ReadMappers()
    {
        this.m_fileMaps = new Dictionary<string, Dictionary<string, FileMapperEntry>>();

        // load TextAssets with the naming convention: ENUMNAME_FileMap

        TextAsset[] availableMappers = Resources.LoadAll<TextAsset>(FileMapperPath);

        foreach (var mapper in availableMappers)
        {
            if (mapper != null)
            {
                // Each JSON object key becomes an entry name that GetPath later matches against
                // the enum member's ToString result.
                var deserializedObject = JsonConvert.DeserializeObject<Dictionary<string, FileMapperEntry>>(mapper.text);

                // Replace removes the suffix wherever it occurs, e.g. an asset named
                // "UnitType_FileMap" is stored under "UnitType".
                string enumName = mapper.name.Replace(FileMapperSuffix, string.Empty);

                // Dictionary.Add throws if two assets reduce to the same enum name, so each enum
                // needs exactly one mapper asset.
                this.m_fileMaps.Add(enumName, deserializedObject);
            }
        }
    }

    public string GetPath(object enumEntry)
    {
        // ToString on a Type gives the namespace-qualified name, so the mapper asset must be named
        // after the full name including namespace.
        string enumName = enumEntry.GetType().ToString();
        // An enum member's ToString gives its member name, which must match a key inside the JSON
        // object.
        string entryName = enumEntry.ToString();

        string retValue = string.Empty;

        Dictionary<string, FileMapperEntry> enumDict;
        FileMapperEntry mapperEntry;

        if (this.m_fileMaps.TryGetValue(enumName, out enumDict) && enumDict.TryGetValue(entryName, out mapperEntry))
        {
            retValue = mapperEntry.Path;
        }
        else
        {
            // A miss on either the enum name or the entry name is only logged, and the caller
            // receives an empty string rather than null.
            Debug.LogError(string.Format("[FileMapReader] There is no path for {0} in enum {1}!", entryName, enumName));
        }

        return retValue;
    }
}
