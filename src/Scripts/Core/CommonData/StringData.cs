using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// Data holder storing a string and its index.
/// </summary>
[Serializable]
public class StringData : IComparable
{
	//index of the string
	public int m_Index;
	//the object name
	public string m_ObjectName = string.Empty;
	
	
	/// <summary>
	/// Leaves index 0 and an empty name.
	/// </summary>
	public StringData()
	{}
	
	/// <summary>
	/// This constructor takes the set of data that has to beb filled by hand.
	/// </summary>
	///<param name="index">Index of script.</param>
	///<param name="objectName">Name of the script.</param>
	public StringData(int index, string objectName)
	{
		m_Index = index;
		m_ObjectName = objectName;
	}
	
	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="data">Prefabdata to copy from.</param>
	public StringData(StringData data)
	{
		// Virtual call, so a subclass instance copies its own fields here as well.
		CopyData(data);
	}
	
	
	/// <summary>
	/// Copies data from another instance.
	/// </summary>
	/// <param name="data">Data to copy from.</param>
	public virtual void CopyData(StringData data)
	{		
		m_Index = data.m_Index;
		m_ObjectName = data.m_ObjectName;		
	}
	
	
	//this function is called when the array is sort
	public int CompareTo(object obj)
	{
		//sort elements alphabetically		
		StringData data = obj as StringData;	
		// Uses culture-sensitive comparison, so under common cultures "apple" sorts before
		// "Banana", whereas an ordinal compare would put "Banana" first.
		return(m_ObjectName.CompareTo(data.m_ObjectName));
	}
}
