/*
 * Resolves an animation id to the first candidate name that _animGroup reports as existing.
 * Candidates are built as role_animationId or role_state_animationId, trying the roles of
 * _fallbackRole in order. When no candidate exists it logs an error with the last name tried and
 * returns null.
 */
using System.Text;
using UnityEngine;

namespace SYDENOR
{
    [CreateAssetMenu(menuName = ("Tools/AnimNameGen"))]
    public class AnimNameGen : ScriptableObject
    {
        [SerializeField] string[] _fallbackRole;
        [SerializeField] string _defaultState = "normal";
        [SerializeField] AnimaGroup _animGroup;

        /// <summary>
        /// Example: roles {"hero","base"} and id "run" try "hero_run", then "base_run". An empty
        /// _fallbackRole logs with a null name.
        /// </summary>
        public string GetAnimtionName(string animationId)
        {
            string animName = null;
            for (int i = 0; i < _fallbackRole.Length; ++i)
            {
                animName = get_anim_string(_fallbackRole[i], animationId);
                if (_animGroup.CheckAnimationExists(animName))
                {
                    return animName;
                }
            }
            SLog.Error("AnimNameGen", "没有找到动画名称 : " + animName);
            return null;
        }

        /// <summary>
        /// For each role the requested state is tried before the default state, then the next role.
        /// With state "angry", default "normal" and roles {"hero","base"} the order is
        /// hero_angry_run, hero_normal_run, base_angry_run, base_normal_run. When st equals the
        /// default, the second try is skipped.
        /// </summary>
        public string GetAnimtionName(string st, string animationId)
        {
            string animName = null;
            for (int i = 0; i < _fallbackRole.Length; ++i)
            {
                string role = _fallbackRole[i];
                animName = get_anim_string(role, st, animationId);
                if (_animGroup.CheckAnimationExists(animName))
                {
                    return animName;
                }
                if (st != _defaultState)
                {
                    animName = get_anim_string(role, _defaultState, animationId);

                    if (_animGroup.CheckAnimationExists(animName))
                    {
                        return animName;
                    }
                }
            }
            SLog.Error("AnimNameGen", "没有找到动画名称 : " + animName);
            return null;
        }

        static string get_anim_string(string role, string st, string animationId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(role).Append('_').Append(st).Append('_').Append(animationId);
            return sb.ToString();
        }

        static string get_anim_string(string role, string animationId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(role).Append('_').Append(animationId);
            return sb.ToString();
        }
    }
}
