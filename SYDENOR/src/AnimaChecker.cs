/*
 * Plays a configured Animator state once on Awake, using the first Animator found on this object
 * or its children. Nothing happens when the name is empty or no Animator is found.
 */
using UnityEngine;


namespace SYDENOR
{
    public class AnimaChecker : MonoBehaviour
    {

        public AnimaGroup _animaGroup;
        public bool _playOnAwake = true;
        public string _playAnimName = "";

        private void Awake()
        {
            if (_playOnAwake && !string.IsNullOrEmpty(_playAnimName))
            {
                Animator ani = GetComponentInChildren<Animator>();
                if (ani != null)
                {
                    ani.Play(_playAnimName);
                }
            }

        }
    }
}
