// Stand-in for the Facebook SDK's IResult (Facebook.Unity): what every Facebook call answers.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		IDictionary<string, object> ResultDictionary { get; }

		bool Cancelled { get; }
	}
}
