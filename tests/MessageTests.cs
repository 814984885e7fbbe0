using System.Collections.Generic;
using System.Linq;
using SAC.Shared.Enums;
using SAC.Shared.Models;
using UnityEngine;
using Xunit;

public class MessageTests
{
	[Fact]
	public void OpeningMessagesListsTheUnreadMessagesAndAcceptingAGiftAddsItsAttachment()
	{
		string id = AddMessage(MessageType.Gift, System.Text.Encoding.UTF8.GetBytes("[{\"Name\":1,\"Type\":7,\"Subtype\":14,\"Value\":100}]"));
		OpenMessages();
		List<MessageUIListElement> elements = Elements();
		int unread = TestServer.Server.State.Data.Messages.Count(m => !m.IsRead && m.Type != (int)MessageType.Request);
		Assert.Equal(unread, elements.Count);
		MessageUIListElement gift = elements.Single(e => Data(e).MessageId == id);
		InventoryData attachment = DIContainer.InventoryBlobHelper.ToInventoryList(Data(gift).Attach)[0];
		int before = Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)attachment.Subtype);
		gift.OnAcceptMessagePressed();
		Game.RunUntil(() => !gift, 600);
		Assert.False(gift);
		Assert.True(TestServer.Server.State.Data.Messages.Single(m => m.MessageId == id).IsRead);
		Assert.Equal(before + attachment.Value, Root.Instance.Inventory.GetStackableInventoryValueBySubType((InventorySubType)attachment.Subtype));
	}

	[Fact]
	public void AcceptingAllClearsTheListAndItsNotificationMarker()
	{
		AddMessage(MessageType.Message, null);
		OpenMessages();
		GameObject marker = Scene().Find("MessagesNotification").gameObject;
		Assert.True(marker.activeSelf);
		MessageUIList list = Scene().Find("MessagesList").gameObject.GetComponent<MessageUIList>();
		list.OnAcceptAllPressed();
		Game.RunUntil(() => Elements().Count == 0 && !marker.activeSelf, 600);
		Assert.Empty(Elements());
		Assert.DoesNotContain(TestServer.Server.State.Data.Messages, m => !m.IsRead && m.Type != (int)MessageType.Request);
		Assert.False(marker.activeSelf);
		Assert.False(ControllerContainer.MessageData.IsNewMessageContentAvailable());
	}

	private static string AddMessage(MessageType type, byte[] attach)
	{
		string id = "test_" + System.Guid.NewGuid().ToString("N");
		long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		TestServer.Server.State.Data.Messages.Add(new MessageData { MessageId = id, Type = (int)type, Sender = "Tests", Text = "Hello", SendTime = now, LifeTime = now + 86400, Attach = attach });
		return id;
	}

	private static void OpenMessages()
	{
		Game.ReachCamp();
		ControllerContainer.MessageData.ForceUpdate = true;
		Root.Instance.Registry.GetMonoBehaviour<MessageUIScene>().Initialize(MessageUiState.Messages, "Menu_Camp");
		Game.UiRoot.SwitchUiState("Menu_Messages");
		Game.RunUntil(() => Game.UiRoot.CurrentState == "Menu_Messages" && !Game.UiRoot.IsInTransition() && !Game.UiRoot.ActiveUiElements.Contains("Element_LoadingSpinner") && Elements().Count > 0, 600);
		Assert.Equal("Menu_Messages", Game.UiRoot.CurrentState);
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
		return (MessageData)typeof(MessageUIListElement).GetField("m_messageData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(element);
	}
}
