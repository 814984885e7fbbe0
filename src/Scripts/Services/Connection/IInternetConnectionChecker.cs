using System;

public interface IInternetConnectionChecker
{
	void CheckInternetConnection(Action<bool> resultCallback);
}
