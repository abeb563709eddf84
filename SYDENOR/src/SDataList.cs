using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// Asset holding a list of other assets, read by index.
    /// </summary>
    [CreateAssetMenu(menuName = "SF/SDataList")]
    public class SDataList : ScriptableObject
    {
        public List<Object> _dataList = new List<Object>();

        public int Count
        {
            get { return _dataList.Count; }
        }

        public T Get<T>(int index) where T : Object
        {
            return _dataList[index] as T;
        }
    }
}
