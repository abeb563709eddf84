/*
 * Base class for a component attached under a parent transform; it gets start, per-frame update
 * and stop callbacks while attached and destroys its own object when detached.
 */
using UnityEngine;
namespace SYDENOR
{
    public class SChildInvControl : MonoBehaviour
    {
        protected Transform _parent;

        public virtual void OnControlStart()
        {

        }

        public virtual void OnControlUpdate()
        {

        }

        public virtual void OnControlStop()
        {

        }

        public void RemoveFromParent()
        {
            if (_parent != null)
            {
                // OnControlStop runs while _parent is still set, so overrides can read it;
                // clearing it afterwards makes a second call do nothing, and Destroy takes effect
                // at the end of the frame.
                OnControlStop();
                _parent = null;
                Destroy(gameObject);
            }
        }

        public void AddToParent(Transform argParent, string name)
        {
            // The parent is stored, and the object reparented and renamed, before OnControlStart
            // so the hook sees the final state.
            _parent = argParent;
            transform.SetParent(_parent);
            this.name = name;
            OnControlStart();
        }

        void Update()
        {
            if (_parent != null)
            {
                OnControlUpdate();
            }
            else
            {
                RemoveFromParent();
            }
        }
    }
}
