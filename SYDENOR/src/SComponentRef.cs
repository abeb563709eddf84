/*
 * Lazily caches a component looked up on a GameObject, so repeated Get calls skip GetComponent.
 */
using UnityEngine;
namespace SYDENOR
{
    public class SComponentRef<T> where T : MonoBehaviour
    {
        [System.NonSerialized]
        private T _value;
        public T Get(GameObject go)
        {
            // Only a non-null result is cached; once it is cached, the go argument is ignored.
            if (_value == null)
            {
                _value = go.GetComponent<T>();
            }
            return _value;
        }
    }

}
