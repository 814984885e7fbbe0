// Stand-in for the Branch SDK's BranchUniversalObject: the content a link points to.
using System.Collections.Generic;
using System.Text.Json;

public class BranchUniversalObject
{
	public string canonicalIdentifier = string.Empty;

	public Dictionary<string, string> metadata = new Dictionary<string, string>();

	public string ToJsonString()
	{
		return JsonSerializer.Serialize(this, new JsonSerializerOptions { IncludeFields = true });
	}
}
