/*
 * Base asset for batch steps that an SCatcher runs; the default handler does nothing until a
 * subclass overrides it.
 */
using UnityEngine;

namespace SYDENOR
{
    public class SCatchBatchProcess : ScriptableObject
    {
        public string _batchProcessName;
        public virtual void OnBatchProcessing(SCatcher catcher, string argString, bool argBool, Vector3 argFloats)
        {

        }
    }

}
