namespace SYDENOR
{
	/// <summary>
	/// 游戏模块管理器接口
	/// </summary>
	public interface IGameSystem
	{
		/// <summary>
		/// 初始化模块
		/// </summary>
		void InitSystem ();

		/// <summary>
		/// 程序开始运行时的处理
		/// </summary>
		void StartSystem ();

		/// <summary>
		/// unity程序在更新时的处理
		/// </summary>
		void UpdateSystem ();

		/// <summary>
		/// unity FixedUpdate刷新
		/// </summary>
		void FixedUpdateSystem ();

		/// <summary>
		/// 接口相统一的删除接口
		/// </summary>
		void DestroySystem ();

		/// <summary>
		/// 事件回调统一接口
		/// </summary>
		void HandleEvent (string ev, object[] args);

		/// <summary>
		/// 优先级
		/// 
		/// 用优先级决定调用的顺序，因为模块之间有些依赖，比如input模块的输入需要让场景管理器在Update之前有效，否则一帧的
		/// 时间就浪费了
		/// </summary>
		int GetPriority ();
	}
}
