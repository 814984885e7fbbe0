// Stand-in for the Fyber SDK's AdResult (FyberPlugin): how a played ad ended.
namespace FyberPlugin
{
	public class AdResult
	{
		public AdResult(AdStatus status, string message, AdFormat adFormat)
		{
			Status = status;
			Message = message;
			AdFormat = adFormat;
		}

		public AdStatus Status { get; private set; }

		public string Message { get; private set; }

		public AdFormat AdFormat { get; private set; }
	}
}
