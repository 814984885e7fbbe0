// Stand-in for the ForceTouchPlugin: this device has no force touch.
public static class ForceTouchPlugin
{
	public static bool SupportsForceTouch()
	{
		return false;
	}

	public static NativeTouchExtraData GetTouchExtraData(int fingerId)
	{
		return new NativeTouchExtraData { force = 0f, maxforce = 1f };
	}
}
