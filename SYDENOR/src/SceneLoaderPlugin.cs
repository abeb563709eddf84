/*
 * Overridable asset supplying SceneLoader's scene load and unload behavior, defaulting to additive
 * loading and async unloading, with empty lifecycle hooks.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace SYDENOR
{
    [Serializable]
    public class SceneLoaderPlugin : ScriptableObject
    {
        public virtual void LoadScenePlaying(string sceneId, string[] args)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneId, LoadSceneMode.Additive);
        }
        public virtual void UnloadScenePlaying(Scene scene, string[] args)
        {
            // Unlike SceneLoader's fallback, this default does not check isLoaded first.
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
        }

        public virtual void SceneLoaderAwake(SceneLoader loader)
        {

        }

        public virtual void SceneLoaderDestroy(SceneLoader loader)
        {

        }

        public virtual void OnLoadScenes(SceneLoader loader)
        {

        }
    }
}
