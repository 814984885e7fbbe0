// Stand-in for Unity's Time (UnityEngine): advances a fixed step each frame.
namespace UnityEngine
{
	public static class Time
	{
		public static float fixedStep = 1f / 30f;

		public static float timeScale { get; set; } = 1f;

		public static float deltaTime { get; internal set; }

		public static float unscaledDeltaTime { get; internal set; }

		public static float smoothDeltaTime
		{
			get { return deltaTime; }
		}

		public static float time { get; internal set; }

		public static float unscaledTime { get; internal set; }

		public static float timeSinceLevelLoad { get; internal set; }

		public static float realtimeSinceStartup
		{
			get { return unscaledTime; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 0.3333f;

		public static int frameCount { get; internal set; }

		internal static void Advance()
		{
			unscaledDeltaTime = fixedStep;
			deltaTime = fixedStep * timeScale;
			unscaledTime += unscaledDeltaTime;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			frameCount++;
		}
	}
}
