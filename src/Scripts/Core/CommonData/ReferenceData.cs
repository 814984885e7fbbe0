using System;

/// <summary>
/// Data for references.
/// </summary>
[Serializable]
public class ReferenceData : StringData
{
	/// <summary>
	/// Guid of the corrsponding reference.
	/// This is used to have correct links no matter where the given object was moved to.
	/// </summary>
	public string m_Guid = String.Empty;

	public ReferenceData()
	{}
	/// <summary>
	/// This constructor takes the basic data for a visual effect.
	/// </summary>
	/// <param name="index">Index of visual effect.</param>
	/// <param name="objectName">Name of visual effect.</param>
	/// <param name="guid">Guid of the asset the are for.</param>
	public ReferenceData(int index, string objectName, string guid) : base(index, objectName)
	{
		m_Guid = guid;
	}
	
	/// <summary>
	/// Copy constructor.
	/// </summary>
	/// <param name="data">Data to copy from.</param>
	public ReferenceData(ReferenceData data)
	{
		// Virtual call, so for a subclass instance its own override runs and copies its fields
		// too.
		CopyData(data);
	}
	
	/// <summary>
	/// Copies data from another instance.
	/// </summary>
	/// <param name="data">Data to copy from.</param>
	public override void CopyData(StringData data)
	{
		base.CopyData(data);
		
		ReferenceData refData = data as ReferenceData;
		
		// Only the guid is set here; index and name come from the base copy above.
		m_Guid = refData.m_Guid;
	}
}
