using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class MessageTests
{
	[Fact]
	public void TheCampButtonListsTheMessagesAndAcceptingTheGiftAndThenAllAddsItsAttachmentAndClearsTheMarker()
	{
		Game.PlayWarrior();
		Screens.Press(FeatureType.Messages, "Menu_Messages");
		List<MessageUIListElement> elements = Elements();
		Assert.Equal(TestServer.Server.State.Data.Messages.Count(m => !m.IsRead && m.Type != (int)MessageType.Request), elements.Count);
		MessageUIListElement gift = elements.Single(e => Data(e).MessageId == "welcome_gift");
		InventoryData attachment = DIContainer.InventoryBlobHelper.ToInventoryList(Data(gift).Attach)[0];
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)attachment.Subtype);
		gift.OnAcceptMessagePressed();
		Game.RunUntil(() => !gift, 600);
		Assert.True(TestServer.Server.State.Data.Messages.Single(m => m.MessageId == "welcome_gift").IsRead);
		Assert.Equal(before + attachment.Value, Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)attachment.Subtype));
		GameObject marker = Scene().Find("MessagesNotification").gameObject;
		Assert.True(marker.activeSelf);
		Scene().Find("MessagesList").GetComponent<MessageUIList>().OnAcceptAllPressed();
		Game.RunUntil(() => Elements().Count == 0 && !marker.activeSelf, 600);
		Assert.Empty(Elements());
		Assert.DoesNotContain(TestServer.Server.State.Data.Messages, m => !m.IsRead && m.Type != (int)MessageType.Request);
		Assert.False(marker.activeSelf);
		Screens.Back("Menu_Camp");
	}

	private static Transform Scene()
	{
		return Root.Instance.Registry.GetMonoBehaviour<MessageUIScene>().transform;
	}

	private static List<MessageUIListElement> Elements()
	{
		return Scene().Find("MessagesList").gameObject.GetComponentsInChildren<MessageUIListElement>().Where(e => e.gameObject.name.EndsWith("(Clone)")).ToList();
	}

	private static MessageData Data(MessageUIListElement element)
	{
		return (MessageData)SceneData.GetField(element, "m_messageData");
	}
}
