/*
 * Singleton base for game data tables. createGeneralData turns an SDataList into a _GeneralData
 * lookup keyed by each object's name, and the indexer resolves ids from that lookup.
 */
using System;
using System.Collections.Generic;


namespace SYDENOR
{
    /// <summary>
    /// 遊戲資料管理
    /// </summary>
    public class SGameDataManager<E> : PureSingleton<E> where E : PureSingletonBase
    {
        public static bool DebugFlag = false;

        protected _GeneralData<T> createGeneralData<T>(SDataList dataList, Action<T> handleFunc = null) where T : UnityEngine.ScriptableObject
        {
            _GeneralData<T> data = new _GeneralData<T>();

            // Addlist
            for (int i = 0; i < dataList.Count; i++)
            {
                T stage_data = dataList.Get<T>(i);
                string id = stage_data.name;

                if (DebugFlag)
                {
                    // The message says WeaponData whatever T is.
                    SLog.Print("add WeaponData > " + id);
                }

                if (handleFunc != null)
                {
                    handleFunc(stage_data);
                }

                // Dictionary.Add throws on a duplicate name, leaving the table unbuilt; handleFunc
                // has already run for the earlier items.
                data._dict.Add(id, stage_data);
            }

            data._list = dataList;
            return data;
        }
    }

    public class _GeneralData<T>
    {
        public SDataList data_src
        {
            get
            {
                return _list;
            }
        }

        internal SDataList _list;

        internal Dictionary<string, T> _dict =
        new Dictionary<string, T>();

        public T this[string id]
        {
            get
            {
                T data = default(T);
                // A missing id is reported through SLog.Error and yields default(T), which is null
                // for reference types, so callers must check the result.
                if (_dict.TryGetValue(id, out data) == false)
                {
                    SLog.Error("gamedata not found > " + id);
                }

                return data;
            }
        }

    }

}
