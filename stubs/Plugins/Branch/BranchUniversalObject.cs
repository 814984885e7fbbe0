// Stand-in for the Branch SDK's BranchUniversalObject: the content a link points to.
using System.Collections.Generic;
using Newtonsoft.Json;

public class BranchUniversalObject
{
	public string canonicalIdentifier = string.Empty;

	public Dictionary<string, string> metadata = new Dictionary<string, string>();

	public string ToJsonString()
	{
		return JsonConvert.SerializeObject(this);
	}
}
