using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingPipeline : MonoBehaviour
{
	public event Action<string> OnSceneChange;

	public void LoadScene(string sceneName, Action onSceneLoaded = null, bool loadAsync = true)
	{
		if (loadAsync)
		{
			SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single).completed += operation => OnSceneLoaded(sceneName, onSceneLoaded);
			return;
		}

		SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
		OnSceneLoaded(sceneName, onSceneLoaded);
	}

	public void UnloadScene(string sceneName)
	{
		GameObject sceneRoot = GameObject.Find(sceneName);
		if (sceneRoot == null)
		{
			DebugLog.Warn(GetType(), "Scene " + sceneName + " is not loaded.");
			return;
		}
		Destroy(sceneRoot);
	}

	private void OnSceneLoaded(string sceneName, Action onSceneLoaded)
	{
		if (OnSceneChange != null)
		{
			OnSceneChange(sceneName);
		}

		if (onSceneLoaded != null)
		{
			onSceneLoaded();
		}
	}
}
