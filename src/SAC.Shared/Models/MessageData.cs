namespace SAC.Shared.Models
{
	public class MessageData
	{
		public string MessageId { get; set; }
		public int Type { get; set; }
		public string Sender { get; set; }
		public string SenderId { get; set; }
		public string Text { get; set; }
		public long SendTime { get; set; }
		public long LifeTime { get; set; }
		public bool IsRead { get; set; }
		public byte[] Attach { get; set; }
	}
}
