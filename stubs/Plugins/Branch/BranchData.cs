// Stand-in for the Branch SDK's BranchData: keeps the key and URI the game sets.
using UnityEngine;

public class BranchData : ScriptableObject
{
	private static BranchData s_instance;

	public string branchKey;

	public string branchUri;

	public static BranchData Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = CreateInstance<BranchData>();
			}
			return s_instance;
		}
	}
}
