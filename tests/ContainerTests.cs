using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using Xunit;

public class ContainerTests
{
	[Fact]
	public void LocaServiceAnswersFromTheServedLocaFileAndTheShopControllerReadsThePlayersGold()
	{
		Game.ReachCamp();
		string locaFile = Path.Combine(System.Environment.GetEnvironmentVariable("SAC_DATA_DIR"), "Loca", DIContainer.LocaService.CurrentLanguageKey + "_android.json");
		Dictionary<string, string> texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(locaFile));
		Assert.Equal(texts["class_name_warrior"], DIContainer.LocaService.Tr("class_name_warrior"));
		CharacterData hero = TestServer.Server.State.Character(Root.Instance.Character.GetFullCharacterData().CharacterId);
		int serverGold = hero.Inventory.Find(item => item.Subtype == (int)InventorySubType.Gold).Value;
		float gold;
		Assert.True(ControllerContainer.ShopData.HasPlayerEnoughCurrency(new KeyValuePair<InventorySubType, float>(InventorySubType.Gold, serverGold), out gold));
		Assert.Equal(serverGold, gold);
		Assert.False(ControllerContainer.ShopData.HasPlayerEnoughCurrency(new KeyValuePair<InventorySubType, float>(InventorySubType.Gold, serverGold + 1), out gold));
	}
}
