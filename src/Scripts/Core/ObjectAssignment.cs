/*
 * DictValue pairs a string key with a Unity Object and a float. ObjectAssignment keeps a list of
 * these and indexes it by key in Awake. Lookups read only that dictionary, so entries added
 * through RawData after Awake are not seen by TryGetData or TryGetNumberValue.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DictValue : System.IComparable<DictValue>
{
    [SerializeField]
    private string m_enumEntry;
    [SerializeField]
    private Object m_data;
    [SerializeField]
    private float m_numberValue;

    public DictValue(string enumEntry, Object data, float numberValue = 0)
    {
        m_enumEntry = enumEntry;
        m_numberValue = numberValue;
        // TrySetValue stores the object and returns true, and its result is ignored here.
        TrySetValue(data);
    }

    public string EnumEntry
    {
        get { return m_enumEntry; }
    }

    public bool TrySetValue(Object newData)
    {
        m_data = newData;

        return true;
    }

    public void SetNumberValue(float newValue)
    {
        m_numberValue = newValue;
    }

    public bool TryGetValue<T>(out Object data)
    {
        data = null;

        // Needs an exact runtime type match, so a subclass fails. Asking for Object when the data
        // is a Sprite fails, because GetType() returns Sprite.
        if (m_data != null && m_data.GetType() == typeof(T))
        {
            data = m_data;

            return true;
        }

        // Null data fails without logging; only a type mismatch logs an error.
        if (m_data != null)
        {
            Debug.LogError("Can't get value!");
        }

        return false;
    }

    public float GetNumberValue()
    {
        return m_numberValue;
    }

    /// <summary>
    /// Gets called when the system wants to sort elements of this type
    /// </summary>
    /// <param name="other">other element to compare this element to</param>
    /// <returns>0 if elements are equal, -1 if this element belongs higher up in the list, 1 if the other element is "higher" up in the list</returns>
    public int CompareTo(DictValue other)
    {
        // Orders entries by key using string.CompareTo, which compares by the current culture.
        return m_enumEntry.CompareTo(other.EnumEntry);
    }
}

public class ObjectAssignment : MonoBehaviour
{
    [SerializeField, HideInInspector]
    private AssignmentObjectType m_assignmentObjectType;

    [SerializeField]
    private List<DictValue> m_objectAssignments = new List<DictValue>();

    private Dictionary<string, DictValue> m_datas;

    public AssignmentObjectType AssignmentObjectType
    {
        get { return m_assignmentObjectType; }
        set { m_assignmentObjectType = value; }
    }

    public List<DictValue> RawData
    {
        get { return m_objectAssignments; }
        set { m_objectAssignments = value; }
    }

    private void Awake()
    {
        GenerateDataDictionary();
    }

    private void GenerateDataDictionary()
    {
        m_datas = new Dictionary<string, DictValue>();
        foreach (DictValue pair in m_objectAssignments)
        {
            // Dictionary.Add throws on a duplicate or null key, so two list entries with the same
            // key make Awake fail.
            m_datas.Add(pair.EnumEntry, pair);
        }
    }

    public bool TryGetData<T>(string key, out Object data)
    {
        data = null;

        DictValue dictValue;

        // Succeeds only when the key exists and the stored object's type is exactly T.
        if(m_datas.TryGetValue(key, out dictValue) && dictValue.TryGetValue<T>(out data))
        {
            return true;
        }

        return false;
    }

    public bool TryGetNumberValue(string key, out float numberValue)
    {
        // A missing key leaves -1 and returns false. A found entry returns its stored value, which
        // may be 0.
        numberValue = -1;

        DictValue dictValue;

        if(m_datas.TryGetValue(key, out dictValue))
        {
            numberValue = dictValue.GetNumberValue();

            return true;

        }

        return false;
    }
}
