namespace Chimera.Library.Components.DotNet.Interfaces
{
	public interface IChResponseListener<TResponse>
	{
		void OnResponse(object request, TResponse response, bool isTimeout, int httpResponseCode);
	}
}
