// Stand-in for Unity's AndroidJavaClass (UnityEngine): a Java class with no Java VM behind it.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
