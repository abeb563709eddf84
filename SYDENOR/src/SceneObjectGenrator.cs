/*
 * On Start, clones _srcObject under this object and lays the clones out on a grid in local space.
 * Lines run along negative x spaced by cell_x, and positions within a line run along z spaced by
 * cell_y.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public class SceneObjectGenrator : MonoBehaviour
    {
        public bool _removeCloneString = true;
        public GameObject _srcObject;

        public float cell_x = 0.5f;
        public float cell_y = 0.5f;
        public int countX = 10; // x方向上的对象数量
        public int countZ = 10; // z方向上的对象数量

        public int count = 1;

        // Use this for initialization
        void Start()
        {
            if (_srcObject == null)
            {
                return;
            }

            create_objects();
        }

        private Transform createObject(GameObject src)
        {
            GameObject obj = Instantiate(src, transform);
            if (_removeCloneString)
            {
                SUtils.RemoveCloneString(obj);
            }

            return obj.transform;
        }

        private void create_objects()
        {
            List<Transform> instances = new List<Transform>();
            int c = countX * countZ;
            // A count of 0 or more overrides the grid size. Only a negative count uses countX *
            // countZ; for example, -1 with the defaults makes 100 clones.
            if (count >= 0)
            {
                c = count;
            }

            for (int i = 0; i < c; i++)
            {
                instances.Add(createObject(_srcObject));
            }

            set_instances_pos(instances);
        }

        private void set_instances_pos(List<Transform> instances)
        {
            int index = 0;
            // Fills z first, so with countZ 3, index 3 starts the next x line at (-cell_x, 0, 0).
            // Clones past countX * countZ keep the position Instantiate gave them.
            for (int x = 0; x < countX; x++)
            {
                for (int z = 0; z < countZ; z++)
                {
                    if (index < instances.Count)
                    {
                        // Local y is set to 0 for every placed clone.
                        instances[index].localPosition = new Vector3(-x * cell_x, 0, z * cell_y);
                        index++;
                    }
                }
            }
        }
    }
}
