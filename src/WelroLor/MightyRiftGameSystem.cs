/*
 * Runs the timed rift mode. It tracks two progress values: the timer fraction m_timer / m_duration
 * and the completion fraction of defeated over total enemies. Each value is pushed to its own list
 * of watcher delegates whenever it changes. The enemy-death event is subscribed in Start and
 * unsubscribed in OnDestroy. The timer advances only through outside calls to UpdateTimer, and
 * OnRetry resets both values.
 */
namespace WelroLor
{
	using System.Collections.Generic;
	using UnityEngine;
	using Rendavio;

	/// <summary>
	/// Mighty rift game system class.
	/// </summary>
	public sealed class MightyRiftGameSystem : WelroLorSystem
	{
		#region public members
		public override GameDropManager			DropManager
		{
			get
			{
				return m_dropManager;
			}
		}

		public override StoryObjectiveManager	ObjectiveManager
		{
			get
			{
				return m_objectivesManager;
			}
		}

		public float TimerProgress
		{
			get
			{
				// UpdateTimer clamps m_timer to m_duration, so after updates this stays within
				// 0..1; for example, 22.5 / 45 = 0.5.
				return m_timer / m_duration;
			}
		}

		public float CompletionProgress
		{
			get
			{
				// The float cast avoids integer division: 3 defeated of 10 gives 0.3. With an
				// enemy count of 0 the float division gives NaN or Infinity rather than throwing.
				return m_DefeatedEnemyCount / (float) m_EnemyCount;
			}
		}

		public void RegisterTimerProgressWatcher(OnTimerProgressChanged watcher)
		{
			m_TimerProgressWatchers.Add(watcher);
			// New watchers are called at once with 0, not with the current progress.
			watcher(0.0f);
		}

		public void RegisterCompletionProgressWatcher(OnCompletionProgressChanged watcher)
		{
			m_CompletionProgressWatchers.Add(watcher);
			watcher(0.0f);
		}

		public void ClearWatchers()
		{
			m_TimerProgressWatchers.Clear();
			m_CompletionProgressWatchers.Clear();
		}

		public void OnTimerProgressChanged(float timerProgress)
		{
			// Watchers are called in registration order; a delegate registered twice is called
			// twice.
			for (int i = 0; i < m_TimerProgressWatchers.Count; ++i)
			{
				m_TimerProgressWatchers[i](timerProgress);
			}
		}

		public void OnCompletionProgressChanged(float completionProgress)
		{
			for (int i = 0; i < m_CompletionProgressWatchers.Count; ++i)
			{
				m_CompletionProgressWatchers[i](completionProgress);
			}
		}

		#endregion

		/// <summary>
		/// Rift creates no collectible drop pools; the base Start still calls this before
		/// DistributeDrops.
		/// </summary>
		protected override void InitializeCollectibleDropsPools()
		{
		}

		#region MonoBehaviour Methods
		protected override void Start()
		{
			base.Start();

			// Subscribes after base.Start, which has already set up drops and collectibles.
			GameEvent.d_OnEnemyDeath += EnemyDeath;
		}

		public override void OnDestroy()
		{
			// Unsubscribes before base teardown, so the event no longer holds this object.
			GameEvent.d_OnEnemyDeath -= EnemyDeath;
			base.OnDestroy();
		}
		#endregion

		public override void OnRetry()
		{
			base.OnRetry();

			this.ResetTimer();
			this.ResetDefeatedEnemyCount();
		}

		public void ResetTimer()
		{
			m_timer = 0.0f;
			OnTimerProgressChanged(TimerProgress);
		}

		public void ResetDefeatedEnemyCount()
		{
			// The total comes from the current level's dungeon and is read again on every reset.
			m_EnemyCount = SingletonMonoBehaviour<MightyBaseGame>.Instance.CurrentLevel.Dungeon.EnemyCount;
			m_DefeatedEnemyCount = 0;
			OnCompletionProgressChanged(CompletionProgress);
		}

		public void UpdateTimer(float deltaTime)
		{
			// Clamped at m_duration: with 44 elapsed of 45, adding 2 gives 45, not 46.
			m_timer = Mathf.Min(m_duration, m_timer + deltaTime);
			OnTimerProgressChanged(TimerProgress);
		}

		private void EnemyDeath(EnemyData eData, bool isSpawnedEnemy)
		{
			// Enemies reported as spawned are not counted, since the total comes from the
			// dungeon's enemy count.
			if (isSpawnedEnemy)
			{
				return;
			}

			m_DefeatedEnemyCount++;
			OnCompletionProgressChanged(CompletionProgress);
		}

		#region private members
		[SerializeField]
		private RiftDropManager				m_dropManager;

		[SerializeField]
		private StoryObjectiveManager		m_objectivesManager;

		[SerializeField]
		private float m_duration = 45.0f;

		[SerializeField]
		private float m_timer = 0.0f;

		/// <summary>
		/// Both counters are unsigned; m_EnemyCount stays 0 until ResetDefeatedEnemyCount runs.
		/// </summary>
		private uint m_EnemyCount;
		private uint m_DefeatedEnemyCount;

		private List<OnTimerProgressChanged> m_TimerProgressWatchers = new List<OnTimerProgressChanged>();
		private List<OnCompletionProgressChanged> m_CompletionProgressWatchers = new List<OnCompletionProgressChanged>();
		#endregion
	}
}
