/*
 * SObjectPool subclass for SMicroAction objects, fetched from SPools under a fixed id.
 * ObtainAction registers the requested action type with _option the first time that type is
 * requested, then returns an instance from its sub-pool.
 */
using UnityEngine;

namespace SYDENOR
{
    /// <summary>
    /// 微操作对象池
    /// </summary>
    public class SMicroActionPool : SObjectPool
    {
        public const string PoolId = "MicroActionPool";
        public SPoolOption _option;

        public static SMicroActionPool Instance
        {
            get
            {
                return (SMicroActionPool)SPools.ObjectPools[PoolId];
            }
        }

        public override void Awake()
        {
            // The name is set before base.Awake hands this pool to SPools.
            _poolName = PoolId;
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        //===============================================
        /// <summary>
        /// 从池中获取一个对象
        /// </summary>
        public T ObtainAction<T>() where T : SMicroAction
        {
            // 构造池
            if (ContainsType<T>() == false)
            {
                Register<T>(_option);
            }

            //从池中获取一个对象
            return Obtain<T>();
        }
    }
}
