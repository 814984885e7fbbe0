using System;
using System.Collections;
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
		StartCoroutine(OnSceneLoadedNextFrame(sceneName, onSceneLoaded));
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

	private IEnumerator OnSceneLoadedNextFrame(string sceneName, Action onSceneLoaded)
	{
		yield return null;
		OnSceneLoaded(sceneName, onSceneLoaded);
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
