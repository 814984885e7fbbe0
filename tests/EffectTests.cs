using UnityEngine;
using Xunit;

public class EffectTests
{
	[Fact]
	public void LoadingSpinnerTurnsByItsAngleOncePerTimeStep()
	{
		GameObject go = new GameObject("Spinner");
		go.SetActive(false);
		RotateLoadingSpinner spinner = go.AddComponent<RotateLoadingSpinner>();
		Serialized.Set(spinner, "angle", -30f);
		Serialized.Set(spinner, "timeStep", 0.09f);
		go.SetActive(true);
		EngineLoop.RunFrames(4);
		Assert.Equal(330f, go.transform.localEulerAngles.z, 2);
		EngineLoop.RunFrames(4);
		Assert.Equal(300f, go.transform.localEulerAngles.z, 2);
		Object.DestroyImmediate(go);
	}
}
