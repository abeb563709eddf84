using UnityEngine;


namespace SYDENOR
{
	/// <summary>
	/// Objects reused by a pool, toggled active instead of being created and destroyed.
	/// </summary>
	public interface PoolInterface
	{
		void SetActiveInPool (bool active);

		/// <summary>
		/// 是否激活，这样可以判断是否已经销毁
		/// </summary>
		bool IsActiveInPool ();

		/// <summary>
		/// 销毁
		/// </summary>
		void DestroyInPool ();
	}
}
