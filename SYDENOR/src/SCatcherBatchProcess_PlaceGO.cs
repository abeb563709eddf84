/*
 * Arranges the catcher's results in a row measured from the catcher's position. Only the Line
 * layout is acted on; the other layouts leave objects unchanged. Spacing, centring and random
 * jitter come from this asset's fields, and the step's own arguments aren't read.
 */
using UnityEngine;

namespace SYDENOR
{
    [UnityEngine.CreateAssetMenu(menuName = "SF/Tools/CatchBatchProcess/PlaceGO")]
    public class SCatcherBatchProcess_PlaceGO : SCatchBatchProcess
    {
        public enum PlaceType
        {
            Line,
            RectXZ,
            RectYZ,
            RectXY,
        }

        public string _des = "按照指定的方式排列所选择GO";
        public PlaceType _placeType;
        [Range(-0.5f, 0.5f)]
        public float _centerPos = 0;
        public float _random_1;
        public float _random_2;
        public float _offset_1;

        public float random_1()
        {
            return Random.Range(0, _random_1);
        }

        public float random_2()
        {
            return Random.Range(0, _random_2);
        }

        public override void OnBatchProcessing(SCatcher catcher, string argString, bool argBool, Vector3 argFloats)
        {
            if (_placeType == PlaceType.Line)
            {
                place_line(catcher.transform, catcher._results);
            }
        }

        private Vector3 get_transform_offset(Transform trans)
        {
            return new Vector3(0, 0, 0);
        }
        public Vector3 _direct = new Vector3(0, 0, 1);
        void place_line(Transform user, Transform[] elements)
        {
            int len = elements.Length;
            float length = _offset_1 * len;
            float currLength = 0;

            Vector3 startPos = user.position;
            // A zero vector can't be normalized, so it is reset to forward, and the reset is
            // written back into the asset field.
            if (_direct == new Vector3(0, 0, 0))
            {
                _direct = new Vector3(0, 0, 1);
            }
            Vector3 dir1 = _direct.normalized;
            // The sideways axis is the direction turned 90 degrees around the catcher's up; the
            // second random range offsets elements along it.
            Vector3 dir2 = Quaternion.AngleAxis(90, user.up) * dir1;
            // Example with 4 elements, _offset_1 of 2 and no jitter: length is 8. _centerPos 0
            // gives offset -4 and positions -4, -2, 0, 2, so the row is centred. 0.5 starts the
            // row at the catcher, and -0.5 ends it there.
            float offset = length * (_centerPos - 0.5f);
            for (int i = 0; i < len; i++)
            {
                var element = elements[i];
                float randomStep = random_1();
                Vector3 tempPos = dir1 * (currLength + offset + randomStep);
                tempPos += dir2 * random_2();

                element.position = startPos + tempPos;
                // The along-line jitter is added to the running length, so each random step also
                // pushes every later element further out.
                currLength += _offset_1 + randomStep;
            }
        }
    }

}
