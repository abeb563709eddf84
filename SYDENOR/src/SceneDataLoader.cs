/*
 * Static settings for where scene data assets load from: a path prefix, a source type and a name
 * prefix, set together by SetupSceneDataLoader, with GetSceneData building the asset path from
 * them.
 */
using System;
using UnityEngine;
namespace SYDENOR
{
    public class SceneDataLoader
    {
        /// <summary>
        /// Null until SetupSceneDataLoader runs.
        /// </summary>
        private static string _scenePrefix;
        /// <summary>
        /// Joined to asset names by plain concatenation, so a replacement path needs its own
        /// trailing '/'.
        /// </summary>
        private static string _sceneDataPath = "scene_data/";
        private static SceneDataType _sceneDataType=SceneDataType.GameAssets;
        public static string sceneDataPath
        {
            get
            {
                return _sceneDataPath;
            }
        }
        public static SceneDataType sceneDataType
        {
            get
            {
                return _sceneDataType;
            }
        }
        public static string scenePrefix
        {
            get
            {
                return _scenePrefix;
            }
        }
        public enum SceneDataType
        {
            GameAssets = 0,
            Resources = 1
        }

        public static void SetupSceneDataLoader(string sceneDataPath, SceneDataType sceneDataType,string prefix)
        {
            _sceneDataPath = sceneDataPath;
            _sceneDataType = sceneDataType;
            _scenePrefix = prefix;
        }

        public static T GetSceneData<T>(string dataName) where T : ScriptableObject
        {
            return GetSceneData<T>(dataName, _sceneDataPath, _sceneDataType);
        }

        private static bool filter_by_prefix(string name)
        {
            // While _scenePrefix is still null, StartsWith throws ArgumentNullException; an empty
            // prefix matches every name.
            if (name.StartsWith(_scenePrefix))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the asset named dataName under dataPath; both types load through Resources.
        /// </summary>
        public static T GetSceneData<T>(string dataName, string dataPath, SceneDataType type) where T : ScriptableObject
        {
            // For example, "scene_data/" plus "level1" loads "scene_data/level1"; Resources.Load
            // returns null when no asset of type T is at that path.
            return Resources.Load<T>(dataPath + dataName);
        }
    }
}
