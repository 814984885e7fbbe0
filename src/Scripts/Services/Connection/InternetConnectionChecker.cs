using System;
using UnityEngine;

public class InternetConnectionChecker : IInternetConnectionChecker
{
	public void CheckInternetConnection(Action<bool> resultCallback)
	{
		if (resultCallback != null)
		{
			resultCallback(Application.internetReachability != NetworkReachability.NotReachable);
		}
	}
}
