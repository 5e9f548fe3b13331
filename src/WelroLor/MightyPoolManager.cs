namespace WelroLor
{
	using System;
	using Rendavio;
	using UnityEngine;

	/// <summary>
	/// Mighty pool manager class.
	/// </summary>
	[Serializable]
	public class MightyPoolManager : PoolManager
	{
		/// <summary>
		/// Every overload forwards to the pool manager on the entities manager singleton, so that
		/// manager must exist and be initialized first.
		/// </summary>
		public static GameObject GetFreeElement( string poolname , BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance.PoolManager.GetElement( poolname , beforeBackFromPool );
		}

		/// <summary>
		/// Returns an instance of a prefab
		/// If an instancied pool is available with free instances, returns an element in the pool
		/// Else, instatiate a new GameObject and return it.
		/// </summary>
		/// <param name="prefab">Prefab.</param>
		/// <param name="beforeBackFromPool">Before back from pool.</param>
		public static GameObject GetFreeElement( GameObject prefab , BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance.PoolManager.GetElement( prefab , beforeBackFromPool );
		}

		public static ComponentType GetFreeElement< ComponentType >( string poolname , BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance.PoolManager.GetElement< ComponentType >( poolname , beforeBackFromPool );
		}

		public static ComponentType GetFreeElement< ComponentType >( GameObject prefab , BeforeBackFromPoolDelegate beforeBackFromPool = null )
		{
			return SingletonMonoBehaviour< WelroLorEntitiesManager >.Instance.PoolManager.GetElement< 
				ComponentType >( prefab , beforeBackFromPool );
		}

		/// <summary>
		/// Returns every element in use to its pools; called before a new floor loads.
		/// </summary>
		public static void ReturnUsedPoolElements()
		{
			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.ReturnUsedElements();
		}

		/// <summary>
		/// Defaults to a pool of 5 that grows by doubling when empty.
		/// </summary>
		public static void _CreatePoolIfNeeded(UnityEngine.GameObject prefab, string poolName = null, Rendavio.PoolEmptyStrategy poolEmptyStrategy = Rendavio.PoolEmptyStrategy.Extend_Double, int poolSize = 5)
		{
			SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.PoolManager.CreatePoolIfNeeded(prefab, poolName, poolEmptyStrategy, poolSize);
		}
	}
}
