namespace Chimera.Library.Components.DotNet.Interfaces
{
	public enum HttpMethods
	{
		GET,
		POST,
		PUT,
		DELETE
	}
}
