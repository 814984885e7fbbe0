/*
 * Loads the UI scenes listed in m_sceneLoadingInfos additively, finds each one's root object by
 * name, parents it under m_SceneRoot and turns its UI off via BaseUIDisabler. Each entry's
 * m_LoadingState moves from NotLoaded or StartLoading to Loading, then Loaded, then StartUnloading
 * and back to NotLoaded. Loading comes as a coroutine and as a callback form; both pick a
 * synchronous or asynchronous path from m_LoadAsynch and end in the same registration step.
 * Unloading waits until the entry is Loaded, then destroys its root object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Chimera.UI
{
    /// <summary>
    /// One entry per UI scene: the state it serves, the scene to load, how to load it, its progress
    /// and the root object found after loading.
    /// </summary>
    [Serializable]
    public class UILoadingInfo
    {
        public string m_StateName = string.Empty;
        public string m_LevelName = string.Empty;
        public bool m_LoadAsynch;
        public bool m_BlockingLoad;
        public UILoadingState m_LoadingState;
        /// <summary>
        /// Set by FindSceneAndRegister; stays null if no object with the scene's name is found.
        /// </summary>
        public GameObject m_LevelRootObject;
        /// <summary>
        /// Chooses which component type FindSceneAndRegister searches for.
        /// </summary>
        public UISceneType m_UiSceneType;
    }

    public class UILoader : MonoBehaviour
    {
        public Transform m_LoadingRoot;
        public Transform m_SceneRoot;

        public List<UILoadingInfo> m_sceneLoadingInfos = new List<UILoadingInfo>();

        /// <summary>
        /// Matches on m_StateName and returns the first hit, or null. UnloadUIScene and its
        /// coroutine pass their argument here, so they also match on state name.
        /// </summary>
        public UILoadingInfo GetLoadingInfo(string stateName)
        {
            foreach (UILoadingInfo loadingInfo in m_sceneLoadingInfos)
            {
                if (loadingInfo.m_StateName == stateName)
                {
                    return loadingInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// True while any entry is still in Loading.
        /// </summary>
        public bool HasLoadingScene()
        {
            foreach (UILoadingInfo loadingInfo in m_sceneLoadingInfos)
            {
                if (loadingInfo.m_LoadingState == UILoadingState.Loading)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Matches on m_LevelName, first hit. Only NotLoaded or StartLoading entries are loaded;
        /// the &amp;&amp; binds tighter than ||, so a call for an entry already Loading or Loaded
        /// ends at once.
        /// </summary>
        public IEnumerator LoadUiScene(string sceneName)
        {
            UILoadingInfo foundInfo = null;
            foreach (UILoadingInfo loadingInfo in m_sceneLoadingInfos)
            {
                if (loadingInfo.m_LevelName == sceneName)
                {
                    foundInfo = loadingInfo;
                    break;
                }
            }

            if (foundInfo == null || foundInfo.m_LoadingState != UILoadingState.StartLoading && foundInfo.m_LoadingState != UILoadingState.NotLoaded)
            {
                yield break;
            }

            foundInfo.m_LoadingState = UILoadingState.Loading;

            if (!foundInfo.m_LoadAsynch)
            {
                // LoadScene completes in the next frame, which is why RegisterAfterSynchLoad
                // yields once before searching.
                SceneManager.LoadScene(foundInfo.m_LevelName, LoadSceneMode.Additive);
                yield return StartCoroutine(RegisterAfterSynchLoad(foundInfo, null));
                yield break;
            }

            // Unlike the callback form, this path skips the CanStreamedLevelBeLoaded check and
            // passes an empty callback.
            yield return StartCoroutine(TakeActionAfterLevelLoaded(SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive), 
                l => { }, foundInfo));
            
        }

        /// <summary>
        /// Searches all active components of the chosen type for a GameObject named like the scene.
        /// With several matches the last one wins; with none the field is left as it was. Any other
        /// scene type throws.
        /// </summary>
        private static void FindSceneAndRegister(UILoadingInfo loadingInfo)
        {
            switch(loadingInfo.m_UiSceneType)
            {
                case UISceneType.UIScene:
                {
                    UIChild[] newUiChildren = FindObjectsOfType<UIChild>();
                    foreach (UIChild newChild in newUiChildren)
                    {
                        if (newChild.name == loadingInfo.m_LevelName)
                        {
                            loadingInfo.m_LevelRootObject = newChild.gameObject;
                        }
                    }
                    break;
                }
                case UISceneType.UIElement:
                {
                    BaseUIElement[] newUiElements = FindObjectsOfType<BaseUIElement>();
                    foreach (BaseUIElement newElement in newUiElements)
                    {
                        if (newElement.name == loadingInfo.m_LevelName)
                        {
                            loadingInfo.m_LevelRootObject = newElement.gameObject;
                        }
                    }
                    break;
                }
                case UISceneType.Overlay:
                {
                    BaseUIOverlay[] newUIOverlay = FindObjectsOfType<BaseUIOverlay>();
                    foreach (BaseUIOverlay newOverlay in newUIOverlay)
                    {
                        if (newOverlay.name == loadingInfo.m_LevelName)
                        {
                            loadingInfo.m_LevelRootObject = newOverlay.gameObject;
                        }
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns false, calling back with the entry (null if none matches on m_LevelName), when
        /// nothing can be started; returns true once a load is started or a missing async scene is
        /// reported.
        /// </summary>
        public bool LoadUiScene(string sceneName, Action<UILoadingInfo> callback)
        {
            UILoadingInfo foundInfo = null;
            foreach (UILoadingInfo loadingInfo in m_sceneLoadingInfos)
            {
                if (loadingInfo.m_LevelName == sceneName)
                {
                    foundInfo = loadingInfo;
                    break;
                }
            }

            if (foundInfo == null || foundInfo.m_LoadingState != UILoadingState.StartLoading && foundInfo.m_LoadingState != UILoadingState.NotLoaded)
            {
                if(callback != null)
                {
                    callback(foundInfo);
                }
                return false;
            }

            foundInfo.m_LoadingState = UILoadingState.Loading;

            if (!foundInfo.m_LoadAsynch)
            {
                SceneManager.LoadScene(foundInfo.m_LevelName, LoadSceneMode.Additive);
                StartCoroutine(RegisterAfterSynchLoad(foundInfo, callback));
                return true;
            }

            // Checks the scene can be loaded before starting the async load; otherwise the error
            // is logged and the callback runs at once.
            if (Application.CanStreamedLevelBeLoaded(sceneName))
            {
                StartCoroutine(TakeActionAfterLevelLoaded(SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive), callback,
                    foundInfo));
            }
            else
            {
                Debug.LogError("Level not in Project: " + sceneName);
                if (callback != null)
                {
                    callback(foundInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Yields one frame so the synchronously loaded scene's objects exist before the search;
        /// the entry becomes Loaded only after parenting, just before the callback.
        /// </summary>
        private IEnumerator RegisterAfterSynchLoad(UILoadingInfo foundInfo, Action<UILoadingInfo> callback)
        {
            yield return null;

            FindSceneAndRegister(foundInfo);

            if (foundInfo.m_LevelRootObject != null)
            {
                // Setting parent keeps world position, whereas the async path uses SetParent with
                // false and keeps local values.
                foundInfo.m_LevelRootObject.transform.parent = m_SceneRoot;

                BaseUIDisabler uiDisabler = foundInfo.m_LevelRootObject.GetComponent<BaseUIDisabler>();
                if (uiDisabler != null)
                {
                    uiDisabler.EnableUI(false);
                }
            }

            foundInfo.m_LoadingState = UILoadingState.Loaded;

            if (callback != null)
            {
                callback(foundInfo);
            }
        }

        /// <summary>
        /// Polls once per frame end until the operation is done. A null operation ends the
        /// coroutine without calling the callback. Here Loaded is set before the search, not after
        /// as in the synchronous path.
        /// </summary>
        private IEnumerator TakeActionAfterLevelLoaded(AsyncOperation aop, Action<UILoadingInfo> callback,
            UILoadingInfo loadingInfo)
        {
            if (aop == null)
            {
                yield break;
            }

            while (!aop.isDone)
            {
                yield return new WaitForEndOfFrame();
            }

            loadingInfo.m_LoadingState = UILoadingState.Loaded;

            FindSceneAndRegister(loadingInfo);

            if (loadingInfo.m_LevelRootObject != null) 
            {
                loadingInfo.m_LevelRootObject.transform.SetParent(m_SceneRoot, false);

                BaseUIDisabler uiDisabler = loadingInfo.m_LevelRootObject.GetComponent<BaseUIDisabler>();
                if (uiDisabler != null)
                {
                    uiDisabler.EnableUI(false); // Disable ui while loading not finished
                }
            }

            if (callback != null)
            {
                callback(loadingInfo);
            }
        }

        /// <summary>
        /// Accepts Loaded and Loading entries; a Loading entry is unloaded once its load completes,
        /// because the coroutine waits for Loaded.
        /// </summary>
        public bool UnloadUIScene(string sceneName)
        {
            UILoadingInfo loadingInfo = GetLoadingInfo(sceneName);
            if (loadingInfo == null || (loadingInfo.m_LoadingState != UILoadingState.Loaded
                && loadingInfo.m_LoadingState != UILoadingState.Loading))
            {
                return false;
            }

            StartCoroutine(UnloadUISceneCoroutine(loadingInfo));
            return true;
        }

        public IEnumerator UnloadUISceneCoroutine(string sceneName)
        {
            UILoadingInfo loadingInfo = GetLoadingInfo(sceneName);
            if (loadingInfo == null || (loadingInfo.m_LoadingState != UILoadingState.Loaded
                && loadingInfo.m_LoadingState != UILoadingState.Loading))
            {
                yield break;
            }
         
            yield return StartCoroutine(UnloadUISceneCoroutine(loadingInfo));
        }

        /// <summary>
        /// Waits until the entry is Loaded, so an entry that never reaches Loaded keeps this
        /// coroutine waiting. Only the root object is destroyed; SceneManager is not called. The
        /// entry is set back to NotLoaded, so it can be loaded again.
        /// </summary>
        private IEnumerator UnloadUISceneCoroutine(UILoadingInfo loadingInfo)
        {
            while (loadingInfo.m_LoadingState != UILoadingState.Loaded)
            {
                yield return new WaitForEndOfFrame();
            }

            loadingInfo.m_LoadingState = UILoadingState.StartUnloading;

            UIChild childToUnload = loadingInfo.m_LevelRootObject != null ? loadingInfo.m_LevelRootObject.GetComponent<UIChild>() : null;
            if (childToUnload != null)
            {
                // UIChild.Unload also destroys the render texture manager it moved outside the
                // root.
                childToUnload.GetComponent<UIChild>().Unload();
                loadingInfo.m_LoadingState = UILoadingState.NotLoaded;
            }
            else
            {
                Destroy(loadingInfo.m_LevelRootObject);
                loadingInfo.m_LoadingState = UILoadingState.NotLoaded;
            }
        }
    }
}
