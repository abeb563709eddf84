/*
 * Sets the public enabled property of one component type on each collected transform; argString
 * names the type and argBool gives the value. When the name is empty, the type or component is
 * missing, or the property isn't found, the problem is logged and that element is skipped.
 */
using UnityEngine;
using System.Reflection;

namespace SYDENOR
{
    [UnityEngine.CreateAssetMenu(menuName = "SF/Tools/CatchBatchProcess/SetEnable")]
    public class SCatcherBatchProcess_SetEnable : SCatchBatchProcess
    {

        /// <summary>
        /// Lookup uses Assembly.GetType, which needs the namespace-qualified full name and finds
        /// only types defined in this assembly.
        /// </summary>
        public string _assemblyName = "UnityEngine.CoreModule";
        public override void OnBatchProcessing(SCatcher catcher, string argString, bool argBool, Vector3 argFloats)
        {
            var arr = catcher._results;
            for (int i = 0; i < arr.Length; i++)
            {
                if (string.IsNullOrEmpty(argString))
                {
                    SLog.Error("argString is null !");
                    continue;
                }
                var trans = arr[i];
                var assembly = System.Reflection.Assembly.Load(_assemblyName);
                var type = assembly.GetType(argString);
                if (type == null)
                {
                    SLog.Error("comp not found : " + argString);
                    continue;
                }
                var comp = trans.GetComponent(type);
                if (comp == null)
                {
                    SLog.Error("comp not found : " + argString);
                    continue;
                }
                // The property is found through reflection, so any component type with a public
                // instance enabled property can be toggled, not only Behaviour subclasses.
                var prop = type.GetProperty("enabled", BindingFlags.Public
                        | BindingFlags.Instance);
                if (prop == null)
                {
                    SLog.Error("property (enabled) not found : " + argString);
                    continue;
                }
                prop.SetValue(comp, argBool);
            }
        }
    }

}
