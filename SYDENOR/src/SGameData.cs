/*
 * ScriptableObject base whose GetId returns the asset name unless a subclass overrides it.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SGameData : ScriptableObject
    {
        public virtual string GetId()
        {
            return name;
        }
    }
}
