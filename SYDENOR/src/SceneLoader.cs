/*
 * A scene component that loads the scenes marked in _initSceneIds additively and unloads the
 * unmarked ones that are loaded, either in Awake or on demand. It unloads the listed scenes again
 * when it is destroyed. Each load and unload goes through a SceneLoaderPlugin asset when one is
 * assigned, and through SceneManager directly otherwise; the plugin also gets awake, destroy and
 * load-start hooks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
namespace SYDENOR
{
    public class SceneLoader : MonoBehaviour
    {
        public SDataList _sceneDataList;
        [Serializable]
        public class SceneIdStatePair
        {
            public string _sceneFullPath;
            public string _sceneId;
            /// <summary>
            /// When true, loadScenes loads the scene; when false, loadScenes unloads it if it is
            /// loaded. Scenes are looked up by _sceneId.
            /// </summary>
            public bool _loadFlag;
        }

        public SceneIdStatePair[] _initSceneIds;

        public SceneLoaderPlugin _plugin;

        public bool _loadSceneWhenAwake;
        public string[] _stringArgs;

        void SceneLoaderAwake()
        {
            // In Awake the plugin hook runs before any scene work.
            _plugin?.SceneLoaderAwake(this);
        }

        void SceneLoaderDestroy()
        {
            _plugin?.SceneLoaderDestroy(this);
        }

        void Awake()
        {
            SceneLoaderAwake();
            if (_loadSceneWhenAwake)
            {
                loadScenes();
            }
        }

        private void OnDestroy()
        {
            SceneLoaderDestroy();
            // Every listed scene is unloaded, including ones flagged not to load; as in loadScenes,
            // one that is not loaded is skipped, so neither the plugin nor the fallback gets it.
            for (int i = 0; i < _initSceneIds.Length; ++i)
            {
                var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(_initSceneIds[i]._sceneId);
                if (scene.isLoaded)
                {
                    UnloadScenePlaying(scene, _stringArgs);
                }
            }
        }

        public virtual void LoadScenePlaying(string sceneId, string[] args)
        {
            if(_plugin != null)
            {
                _plugin.LoadScenePlaying(sceneId, args);
            }
            else
            {
                // LoadScene in Additive mode completes on the next frame, so the scene is not yet
                // loaded when this returns.
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneId, LoadSceneMode.Additive);
            }
        }

        public virtual void UnloadScenePlaying(Scene scene, string[] args)
        {
            if (_plugin != null)
            {
                _plugin.UnloadScenePlaying(scene, args);
            }
            else
            {
                // Only this fallback path checks isLoaded; the plugin receives the scene as it is.
                if (!scene.isLoaded)
                {
                    return;
                }
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(scene);
            }
        }

        public void loadScenes()
        {
            // The hook fires even when _initSceneIds is null.
            _plugin?.OnLoadScenes(this);
            if (_initSceneIds == null)
            {
                return;
            }
            for (int i = 0; i < _initSceneIds.Length; ++i)
            {
                if (_initSceneIds[i]._loadFlag)
                {
                    // A flagged scene is requested every time loadScenes runs, whether it is
                    // already loaded or not.
                    LoadScenePlaying(_initSceneIds[i]._sceneId, _stringArgs);
                }
                else
                {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(_initSceneIds[i]._sceneId);
                    if (scene.isLoaded)
                    {
                        UnloadScenePlaying(scene, _stringArgs);
                    }
                }
            }
        }


    }
}
