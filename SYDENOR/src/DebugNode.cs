/*
 * Node that passes its _info text to SLog.Print at reset, at init and on each update, and finishes
 * on its first update.
 */
using UnityEngine;

namespace SYDENOR
{
    public class DebugNode : BaseNode
    {
        public string _info;

        public override void OnReset()
        {
            SLog.Print("OnReset >> " + _info);
        }

        public override void OnNodeInit()
        {
            SLog.Print("OnNodeInit >> " + _info);
        }

        public override bool OnNodeUpdate()
        {
            SLog.Print("OnNodeUpdate >> " + _info);
            return true;
        }
    }

}
