// Stand-in for the Branch SDK's BranchLinkProperties: how a link was made and shared.
using System.Collections.Generic;
using System.Text.Json;

public class BranchLinkProperties
{
	public List<string> tags = new List<string>();

	public string feature = string.Empty;

	public string channel = string.Empty;

	public Dictionary<string, string> controlParams = new Dictionary<string, string>();

	public string ToJsonString()
	{
		return JsonSerializer.Serialize(this, new JsonSerializerOptions { IncludeFields = true });
	}
}
