using System.Collections.Generic;
using SAC.Shared.Models;

public class AnalyticsHelper
{
	public Dictionary<string, string> GetStandardPayload()
	{
		Dictionary<string, string> payload = new Dictionary<string, string>();
		payload["account_id"] = ControllerContainer.Account.GetAccountId();
		Root root = Root.Instance;
		CharacterData characterData = root != null && root.Character != null ? root.Character.GetFullCharacterData() : null;
		if (characterData != null)
		{
			payload["character_id"] = characterData.CharacterId;
			payload["character_level"] = characterData.Level.ToString();
		}
		return payload;
	}

	public Dictionary<string, string> GetStandardPayloadWithParameters(Dictionary<string, string> parameters = null)
	{
		Dictionary<string, string> payload = GetStandardPayload();
		if (parameters != null)
		{
			foreach (KeyValuePair<string, string> parameter in parameters)
			{
				payload[parameter.Key] = parameter.Value;
			}
		}
		return payload;
	}
}
