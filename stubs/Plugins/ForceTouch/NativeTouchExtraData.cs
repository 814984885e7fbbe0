// Stand-in for the ForceTouchPlugin's NativeTouchExtraData: the pressure of a touch.
public struct NativeTouchExtraData
{
	public float force;

	public float maxforce;
}
