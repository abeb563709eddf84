/*
 * Looks up root GameObjects in the scenes the SceneManager currently holds, either by exact name
 * or by collecting all of them. The per-scene helpers skip scenes that aren't loaded. The
 * scene-wide name searches visit scenes in index order and stop at the first hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SYDENOR
{
    public static class GOSearchUtils
    {
        public static GameObject FindInSceneRootNode(string name)
        {
            int ct = SceneManager.sceneCount;
            GameObject ret = null;
            for (int i = 0; i < ct; i++)
            {
                ret = FindInSceneRootNode(SceneManager.GetSceneAt(i), name);
                if (ret != null)
                {
                    return ret;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds root name1 the same way as the single-name overload, then resolves name2 beneath
        /// it with Transform.Find, which accepts a slash-separated child path such as "Body/Head".
        /// </summary>
        public static GameObject FindInSceneRootNode(string name1, string name2)
        {
            int ct = SceneManager.sceneCount;
            GameObject ret = null;
            for (int i = 0; i < ct; i++)
            {
                ret = FindInSceneRootNode(SceneManager.GetSceneAt(i), name1);
                if (ret != null)
                {
                    return ret.transform.Find(name2).gameObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Names are compared with ==, so only an exact match counts. When two roots share a name,
        /// the first in GetRootGameObjects order is returned.
        /// </summary>
        public static GameObject FindInSceneRootNode(UnityEngine.SceneManagement.Scene scene, string name)
        {
            if (!scene.isLoaded)
            {
                return null;
            }
            var roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                if (roots[i].name == name)
                {
                    return roots[i];
                }
            }
            return null;
        }
        
        /// <summary>
        /// Appends to output without clearing it, so a reused list keeps its earlier entries.
        /// </summary>
        public static void GetAllSceneRootNode(List<GameObject> output)
        {
            int ct = SceneManager.sceneCount;
            for (int i = 0; i < ct; i++)
            {
               GetInSceneRootNode(SceneManager.GetSceneAt(i), output);
            }
        }

        /// <summary>
        /// The return value is null on every path; callers get the roots only through output.
        /// </summary>
        public static GameObject GetInSceneRootNode(UnityEngine.SceneManagement.Scene scene, List<GameObject> output)
        {
            if (!scene.isLoaded)
            {
                return null;
            }
            var roots = scene.GetRootGameObjects();
            if (roots == null)
            {
                return null;
            }
            for (int i = 0; i < roots.Length; i++)
            {
                output.Add(roots[i]);
            }
            return null;
        }

    }

}
