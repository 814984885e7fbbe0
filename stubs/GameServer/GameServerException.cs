// Game server stand-in: a wrong request, answered with the RESTResultEnum the client handles.
using System;
using SAC.Shared.Enums;

namespace GameServerStub
{
	public class GameServerException : Exception
	{
		public GameServerException(RESTResultEnum result, string message, string locaIdent = null) : base(message)
		{
			Result = result;
			LocaIdent = locaIdent;
		}

		public RESTResultEnum Result { get; private set; }

		public string LocaIdent { get; private set; }
	}
}
