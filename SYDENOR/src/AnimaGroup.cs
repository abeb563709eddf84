/*
 * Keeps a designer-made list of animation entries as an asset and answers whether a state name is
 * among them, building a name set on the first query.
 */
using System.Collections.Generic;
using UnityEngine;


namespace SYDENOR
{
    [UnityEngine.CreateAssetMenu(menuName = "Tools/AnimaGroup")]
    public class AnimaGroup : ScriptableObject
    {
        const string TAG = "AnimaGroup";

        [System.Serializable]
        public class AnimationCell
        {
            public string _stateName;
            public GameObject _animaClip;
            public AnimationClip _srcAnimaClip;
            public bool _inv;
            public bool _selected;
            public int _layer;

            /// <summary>
            /// Fills an empty state name from the clip object's name and stores it, so later calls
            /// return the stored value even if the clip is renamed.
            /// </summary>
            public string GetStateName()
            {
                if (string.IsNullOrEmpty(_stateName))
                {
                    _stateName = _animaClip.name;
                }
                return _stateName;
            }
        }


        public List<AnimationCell> _animations = new List<AnimationCell>();

        /// <summary>
        /// 为了检测好用
        /// </summary>
        HashSet<string> _animSet = null;
        /// <summary>
        /// Built once and cached. Later changes to _animations aren't seen; names come from
        /// GetStateName, so an empty state name falls back to the clip's name.
        /// </summary>
        void init_animation_names()
        {
            if (_animSet == null)
            {
                _animSet = new HashSet<string>();
                for (int i = 0; i < _animations.Count; i++)
                {
                    var animCell = _animations[i];
                    _animSet.Add(animCell.GetStateName());
                }
            }
        }

        public bool CheckAnimationExists(string anim)
        {
            init_animation_names();
            // Matching is exact and case-sensitive, because HashSet<string> here uses the default
            // string comparer.
            return _animSet.Contains(anim);
        }
    }


}
