/*
 * Provides an abstract singleton base for game-mode systems. Start sets up drops in a fixed order
 * (initialize, load tables, generate, create pools, distribute), then builds the reward pack and
 * collectibles, initializes the enemy generator and finally the UI. Subclasses supply the drop and
 * objective managers and the pool setup hook. GameEventSystem holds delegates for enemy death,
 * player death and prop activation, and raises each one only when it has subscribers.
 */
namespace WelroLor
{
	using Rendavio;

	using UnityEngine;

	/// <summary>
	/// Welrolor system class.
	/// </summary>
	public abstract class WelroLorSystem : SingletonMonoBehaviour < WelroLorSystem >
	{
		#region public members

		/// <summary>
		/// Replaced by a new pack in every Start.
		/// </summary>
		public StoryRewardPack RewardPack;

		/// <summary>
		/// Supplied by each subclass; the base Start and ManualUpdate call it directly, so it must
		/// not be null.
		/// </summary>
		public abstract GameDropManager DropManager
		{
			get;
		}

		public abstract StoryObjectiveManager	ObjectiveManager
		{
			get;
		}

		public CollectibleManager CollectibleManager
		{
			get
			{
				return m_CollectibleManager;
			}
		}

		public GameEventSystem GameEvent
		{
			get
			{
				return m_gameEventSystem;
			}
		}

		#endregion

		/// <summary>
		/// Sets up collectibles, drops and progression system (if needed).
		/// </summary>
		protected virtual void Start()
		{
			MightyBaseGame			gameKind = SingletonMonoBehaviour < MightyBaseGame >.Instance;
			EmptyMightyLevel		level = gameKind.CurrentLevel;

			this.DropManager.Initialize();
			this.DropManager.LoadDropTables(level.DropDefinitions);
			// Drops are generated before the pools exist; they are placed later by
			// DistributeDrops.
			this.DropManager.GenerateDrops(null);

			this.InitializeCollectibleDropsPools();

			this.DropManager.DistributeDrops(); // Must be called after InitializeCollectibleDropsPools.

			this.RewardPack = new StoryRewardPack();
			// The pack is initialized from the serialized m_rewardSource.
			this.RewardPack.Initialize(m_rewardSource);

			this.CollectibleManager.Initialize(level.CollectibleDistributorsData);
			// Cleared after collectibles are set up, so the pack starts the level empty.
			this.RewardPack.Clear();

			EnemyGenerator.Initialize();

			// Runs last, after drops, rewards, collectibles and enemies are ready.
			gameKind.InitializeUI();
		}

		#region Base Modification, modules

		protected abstract void InitializeCollectibleDropsPools( );
		#endregion

		public override void ManualUpdate()
		{
			this.DropManager.ManualUpdate();
			this.CollectibleManager.ManualUpdate();
		}

		/// <summary>
		/// Subclasses extend this; the rift system calls it first and then resets its own timer and
		/// counters.
		/// </summary>
		public virtual void OnRetry()
		{
			this.DropManager.ResetDrops();
			this.RewardPack.Clear();
		}

		public void OnDropCollected(Drop drop)
		{
			HumanGamePlayer		humanPlayer = SingletonMonoBehaviour < WelroLorEntitiesManager >.Instance.HumanPlayer;

			// The drop still goes into the reward pack when no human player exists.
			if (humanPlayer)
			{
				humanPlayer.OnCollect(drop);
			}

			this.RewardPack.GatherDrop(drop);
		}

		public void OnBeforeLoadingFloor()
		{
			// Outstanding drops are collected before the floor changes, then collectibles are told
			// about the floor.
			this.DropManager.ForceCollectDrops();
			this.CollectibleManager.OnFloorLoaded();
		}
		#region private members

		[SerializeField]
		private RewardSource	m_rewardSource;

		private CollectibleManager	m_CollectibleManager = new CollectibleManager();

		private GameEventSystem m_gameEventSystem = new GameEventSystem();
		#endregion

	}

	/// <summary>
	/// Game event system class.
	/// </summary>
	public class GameEventSystem
	{
		public delegate void D_EnemyDeathEvent( EnemyData argument1 , bool argument2 );
		public D_EnemyDeathEvent	d_OnEnemyDeath;

		public delegate void D_playerDeath();
		public D_playerDeath	d_OnPlayerDeath;

		public void OnEnemyDeath( EnemyData eData , bool isSpawnedEnemy )
		{
			// The null check avoids a NullReferenceException when nobody is subscribed.
			if( d_OnEnemyDeath != null )
				d_OnEnemyDeath( eData , isSpawnedEnemy );
		}

		public void OnPlayerDeath()
		{
			if( d_OnPlayerDeath != null )
				d_OnPlayerDeath();
		}

		public delegate void D_propsActivaed( RewardingProp.RewardingPropType propsType );
		public D_propsActivaed	d_OnPropsActivated;

		public void OnPropsActivated( RewardingProp.RewardingPropType propT )
		{
			// The null check avoids a NullReferenceException when nobody is subscribed.
			if( d_OnPropsActivated != null)
				d_OnPropsActivated( propT );
				
		}
	}
}
