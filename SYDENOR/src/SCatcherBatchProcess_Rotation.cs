/*
 * Gives each collected transform its own random world rotation. Each Euler axis is drawn
 * independently between the matching components of _eulerStart and _eulerEnd, and the step's
 * arguments aren't read.
 */
using UnityEngine;


namespace SYDENOR
{
    [UnityEngine.CreateAssetMenu(menuName = "SF/Tools/CatchBatchProcess/Rotation")]
    public class SCatcherBatchProcess_Rotation : SCatchBatchProcess
    {
        public Vector3 _eulerStart;
        public Vector3 _eulerEnd;

        public Vector3 randomEuler
        {
            get
            {
                float x = Random.Range(_eulerStart.x, _eulerEnd.x);
                float y = Random.Range(_eulerStart.y, _eulerEnd.y);
                float z = Random.Range(_eulerStart.z, _eulerEnd.z);
                return new Vector3(x, y, z);
            }
        }
        public override void OnBatchProcessing(SCatcher catcher, string argString, bool argBool, Vector3 argFloats)
        {
            var arr = catcher._results;
            for (int i = 0; i < arr.Length; i++)
            {
                // A fresh value is drawn per element. For example, start (0,0,0) and end (0,360,0)
                // turns each object to its own arbitrary yaw.
                Quaternion rot = Quaternion.Euler(randomEuler);
                arr[i].rotation = rot;
            }
        }
    }

}
