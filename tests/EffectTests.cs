using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests
{
	[Fact]
	public void LoadingSpinnerTurnsByItsAngleOncePerTimeStep()
	{
		GameObject go = new GameObject("Spinner");
		go.SetActive(false);
		RotateLoadingSpinner spinner = go.AddComponent<RotateLoadingSpinner>();
		SceneData.SetField(spinner, "angle", -30f);
		SceneData.SetField(spinner, "timeStep", 0.09f);
		go.SetActive(true);
		EngineLoop.RunFrames(4);
		Assert.Equal(330f, go.transform.localEulerAngles.z, 2);
		EngineLoop.RunFrames(4);
		Assert.Equal(300f, go.transform.localEulerAngles.z, 2);
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void FollowerKeepsTheFloorEffectUnderItsTargetAndHidesItWhenTheTargetRisesTooHigh()
	{
		GameObject target = new GameObject("Hero");
		GameObject floor = new GameObject("FloorEffect");
		GameObject go = new GameObject("Follower");
		go.SetActive(false);
		TransformFollower follower = go.AddComponent<TransformFollower>();
		SceneData.SetField(follower, "m_target", target.transform);
		SceneData.SetField(follower, "m_floorEffect", floor);
		SceneData.SetField(follower, "m_maxFloorDistance", 2f);
		go.SetActive(true);
		target.transform.position = new Vector3(3f, 1f, 4f);
		EngineLoop.RunFrames(1);
		Assert.Equal(new Vector3(3f, 0.02f, 4f), floor.transform.position);
		Assert.True(floor.activeSelf);
		target.transform.position = new Vector3(5f, 3f, 4f);
		EngineLoop.RunFrames(1);
		Assert.False(floor.activeSelf);
		Assert.Equal(new Vector3(5f, 0.02f, 4f), floor.transform.position);
		Object.DestroyImmediate(go);
		Object.DestroyImmediate(floor);
		Object.DestroyImmediate(target);
	}
}
