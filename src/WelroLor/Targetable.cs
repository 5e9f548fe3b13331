/*
 * Entity-side hook class that lets other systems hit, heal, afflict, buff, shield, spawn or alter
 * the movement of an entity without knowing its concrete type. Each action method forwards to a
 * delegate set through a property and does nothing while that delegate is unset, and the two
 * getter methods fall back to fixed defaults. Initialize stores the side and priority, after which
 * RegisterTargetable and UnregisterTargetable add and remove this object in the shared
 * TargetManager under that side. Unregistering also notifies and then drops every watcher, which
 * is how a Targetter learns that its cached target has gone.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;
using BehaviorDesigner.Runtime;

namespace WelroLor
{
    public class Targetable : MonoBehaviourExtended
    {
        /// <summary>
        /// Invoked directly by TargetManager.GetTarget and Targetter.NeedToRefreshTarget with no
        /// null check, so a registered targetable needs this set before any target search runs;
        /// returning false keeps it registered but skips it as a candidate.
        /// </summary>
        public IsTargetableDelegate IsTargetable
        {
            get
            {
                return m_isTargetableDelegate;
            }
            set
            {
                m_isTargetableDelegate = value;
            }
        }

        /// <summary>
        /// Handler for Hit; it receives the AttackReport by reference, so what it writes reaches
        /// the caller's copy.
        /// </summary>
        public HitDelegate OnHitDelegate
        {
            get
            {
                return m_onHitDelegate;
            }
            set
            {
                m_onHitDelegate = value;
            }
        }

        public HealDelegate OnHealDelegate
        {
            get
            {
                return m_onHealDelegate;
            }
            set
            {
                m_onHealDelegate = value;
            }
        }

        public AfflictDelegate OnAfflictDelegate
        {
            get
            {
                return m_onAfflictDelegate;
            }
            set
            {
                m_onAfflictDelegate = value;
            }
        }

        public BuffDelegate OnBuffDelegate
        {
            get
            {
                return m_onBuffDelegate;
            }
            set
            {
                m_onBuffDelegate = value;
            }
        }

        public ShieldDelegate OnShieldDelegate
        {
            get
            {
                return m_onShieldDelegate;
            }
            set
            {
                m_onShieldDelegate = value;
            }
        }

        public StopShieldDelegate OnStopShieldDelegate
        {
            get
            {
                return m_onStopShieldDelegate;
            }

            set
            {
                m_onStopShieldDelegate = value;
            }
        }

        public StartMovementAlterationDelegate OnStartMovementAlterationDelegate
        {
            get
            {
                return m_onStartMovementAlterationDelegate;
            }
            set
            {
                m_onStartMovementAlterationDelegate = value;
            }
        }

        public StopMovementAlterationDelegate OnStopMovementAlterationDelegate
        {
            get
            {
                return m_onStopMovementAlterationDelegate;
            }
            set
            {
                m_onStopMovementAlterationDelegate = value;
            }
        }

        /// <summary>
        /// Read by GetHitVFXScale, which returns 1 while this is unset.
        /// </summary>
        public GetScaleDelegate GetHitVFXScaleDelegate
        {
            get
            {
                return m_getScaleDelegate;
            }

            set
            {
                m_getScaleDelegate = value;
            }
        }

        /// <summary>
        /// Read by GetHitTimeStamp, which returns 0 while this is unset.
        /// </summary>
        public GetHitTimeStampDelegate GetHitTimeStampDelegate
        {
            get
            {
                return m_getHitTimeStampDelegate;
            }

            set
            {
                m_getHitTimeStampDelegate = value;
            }
        }

        public SpawnDelegate OnSpawnDelegate
        {
            get
            {
                return m_onSpawnDelegate;
            }

            set
            {
                m_onSpawnDelegate = value;
            }
        }

        public DespawnDelegate OnDespawnDelegate
        {
            get
            {
                return m_onDespawnDelegate;
            }

            set
            {
                m_onDespawnDelegate = value;
            }
        }

        public DropCoinsDelegate OnDropCoinsDelegate
        {
            get
            {
                return m_onDropCoinsDelegate;
            }

            set
            {
                m_onDropCoinsDelegate = value;
            }
        }

        /// <summary>
        /// Exposed only through this property; callers read and invoke it themselves.
        /// </summary>
        public GetAudioComponentDelegate GetAudioComponentDelegate
        {
            get
            {
                return m_getAudioComponentDelegate;
            }

            set
            {
                m_getAudioComponentDelegate = value;
            }
        }

        /// <summary>
        /// Set only by Initialize and used as the dictionary key for both registering and
        /// unregistering, so calling Initialize with another side between the two leaves the old
        /// entry in place and logs a warning.
        /// </summary>
        public TargetableSide Side
        {
            get
            {
                return m_side;
            }
        }

        /// <summary>
        /// Initialize resets this to 1; no parameter sets it.
        /// </summary>
        public float Radius
        {
            get
            {
                return m_radius;
            }
        }

        /// <summary>
        /// Multiplies the rule score in TargetManager.GetTarget, where lower wins, so values under
        /// 1 make this entity preferred and values above 1 make it less likely to be picked.
        /// </summary>
        public float PriorityFactor
        {
            get
            {
                return m_priorityFactor;
            }
        }

        public void Awake()
        {
        }
		
		/// <summary>
		/// Must run before RegisterTargetable, because registration uses the side stored here;
		/// until then the side is the enum's zero value, and a key of 0 never matches any side
		/// bitwise, so the entity would never be found.
		/// </summary>
		public void Initialize(TargetableSide side, float priorityFactor = 1f)
		{
			m_side = side;
            m_radius = 1;
            m_priorityFactor = priorityFactor;
		}

        public void RegisterTargetable()
        {
            MightyTargetManager.RegisterTargetable(this, m_side);
        }

        public void UnregisterTargetable()
        {
            // The manager entry is removed before watchers run, so a watcher that searches again
            // right away cannot be handed this entity through that side.
            MightyTargetManager.UnregisterTargetable(this, m_side);
            for(int i = 0; i < UnregisterTargetableWatcher.Count; i++)
            {
                UnregisterTargetableWatcher[i](this);
            }
            // Watchers fire once and are dropped; anything that wants to hear about a later
            // unregistration must add itself again, as Targetter does each time it picks a target.
            UnregisterTargetableWatcher.Clear();
        }

        public void Hit(ActionEffectTypes damageType, float damage, bool isCritical, ushort sourceId, float shakeFactor, ref AttackReport attackReport)
        {
            if(OnHitDelegate != null)
            {
                OnHitDelegate(damageType, damage, isCritical, sourceId, shakeFactor, ref attackReport);
            }
        }

        public static bool CanHit(TargetableSide sourceSide, TargetableSide targetSide)
        {
			// True when the two sides share at least one flag bit; CanAfflict delegates here, so
			// the two rules stay identical.
			return (sourceSide & targetSide) != 0;
        }

        public float GetHitTimeStamp()
        {
            if (GetHitTimeStampDelegate != null)
            {
                return GetHitTimeStampDelegate();
            }

            return 0;
        }

        public void Heal(float heal)
        {
            if (OnHealDelegate != null)
            {
                OnHealDelegate(heal);
            }
        }
        public static bool CanHeal(TargetableSide sourceSide, TargetableSide targetSide)
        {
            // Same overlap test as CanHit, written on the int values with a greater-than-zero
            // check.
            return ((int)sourceSide & (int)targetSide) > 0;
        }

        public void Afflict(AfflictionData afflictionData, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId = 0)
        {
            if (OnAfflictDelegate != null)
            {
                OnAfflictDelegate(afflictionData, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);
            }
        }

        public static bool CanAfflict(TargetableSide sourceSide, TargetableSide targetSide)
        {
            return CanHit(sourceSide, targetSide);
        }

        public void Buff(BuffData buffData)
        {
            if(OnBuffDelegate != null)
            {
                OnBuffDelegate(buffData);
            }
        }

        public void StartMovementAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            if (OnStartMovementAlterationDelegate != null)
            {
                OnStartMovementAlterationDelegate(movementAlterationData, sourceId);
            }
        }

        public void StopMovementAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            if (OnStopMovementAlterationDelegate != null)
            {
                OnStopMovementAlterationDelegate(movementAlterationData, sourceId);
            }
        }

        /// <summary>
        /// The unregister callback is passed through untouched to the shield handler.
        /// </summary>
        public void Shield(ShieldData shieldData , ushort sourceId, UnregisterShieldTargetable unregisterTargetableDelegate)
        {
            if(OnShieldDelegate != null)
            {
                OnShieldDelegate(shieldData, sourceId, unregisterTargetableDelegate);
            }
        }

        public void StopShield(ShieldData shieldData, ushort sourceId)
        {
            if (OnStopShieldDelegate != null)
            {
                OnStopShieldDelegate(shieldData, sourceId);
            }
        }

        public float GetHitVFXScale()
        {
            if(GetHitVFXScaleDelegate != null)
            {
                return GetHitVFXScaleDelegate();
            }

            return 1f;
        }

        public void Spawn(GameObject enemy, Vector3 position, int spawnDataIndex, SpawnedCharacterDeathDelegate deathDelegate)
        {
            if(OnSpawnDelegate != null)
            {
                OnSpawnDelegate(enemy, position, spawnDataIndex, deathDelegate);
            }
        }

        public void Despawn()
        {
            if(OnDespawnDelegate != null)
            {
                OnDespawnDelegate();
            }
        }

        public void DropCoins()
        {
            if(OnDropCoinsDelegate != null)
            {
                OnDropCoinsDelegate();
            }
        }

        /// <summary>
        /// Callbacks run by UnregisterTargetable in insertion order with this entity as argument;
        /// public so a Targetter can add to it directly. Duplicates are not filtered, so a callback
        /// added twice runs twice.
        /// </summary>
        public List<UnregisterTargetableDelegate> UnregisterTargetableWatcher = new List<UnregisterTargetableDelegate>();

        private IsTargetableDelegate m_isTargetableDelegate;
        private HitDelegate m_onHitDelegate;
        private HealDelegate m_onHealDelegate;
        private AfflictDelegate m_onAfflictDelegate;
        private BuffDelegate m_onBuffDelegate;
        private ShieldDelegate m_onShieldDelegate;
        private StopShieldDelegate m_onStopShieldDelegate;
        private StartMovementAlterationDelegate m_onStartMovementAlterationDelegate;
        private StopMovementAlterationDelegate m_onStopMovementAlterationDelegate;
        private GetScaleDelegate m_getScaleDelegate;
        private GetHitTimeStampDelegate m_getHitTimeStampDelegate;
        private SpawnDelegate m_onSpawnDelegate;
        private DespawnDelegate m_onDespawnDelegate;
        private DropCoinsDelegate m_onDropCoinsDelegate;
        private GetAudioComponentDelegate m_getAudioComponentDelegate;
        private TargetableSide m_side;
        private float m_radius;
        /// <summary>
        /// Starts at 1, leaving rule scores unscaled until Initialize supplies another factor.
        /// </summary>
        private float m_priorityFactor = 1;
    }
}
