/*
 * Defines the data and pooled runtime behaviour of an area effect that applies an action effect to
 * eligible targets inside a shape for a limited time. Form logic fetches a shape subclass through
 * GetZoneEffect and calls StartZoneEffect. That call stores the data, starts visuals and sound,
 * and switches a two-state FSM to Alive. Entering Alive gathers candidates of the target side.
 * Each Alive update rechecks them, hands the newly matching ones to the effect and applies it,
 * then advances the timer; the timer regathers on each tick and returns the object to the pool
 * after Duration.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [System.Serializable]
    public class ZoneEffectData
    {
        public ZoneEffectShapes ShapeType;

        /// <summary>
        /// ZoneEffectFormLogic asks the action source to turn this into the side whose targets are
        /// gathered.
        /// </summary>
        public TargetTypes      TargetType = TargetTypes.Enemy;

        public bool             MultipleParameters;

        public bool             ExcludeCaster;

        public float            Radius;

        public float            Angle;

        /// <summary>
        /// Lifetime in game seconds; OnAliveUpdate returns the zone to the pool once its timer
        /// reaches this value.
        /// </summary>
        public float            Duration = 0.20f;

        /// <summary>
        /// Interval between regathers; zero or less disables regathering, so each target is hit at
        /// most once for the whole lifetime.
        /// </summary>
        public float            TickFrequency;

        public PoolableChainedComposedVfx Vfx = new PoolableChainedComposedVfx();

        public SoundData Sfx;
    }

    /// <summary>
    /// Abstract class for all Zone Effect Types.
    /// </summary>
    public abstract class ZoneEffect : PoolElement
    {
        /// <summary>
        /// Used as a set of targets hit since the last gather; every value is true, and
        /// IsValidTargettable rejects any key already present.
        /// </summary>
        public Dictionary<Targetable, bool> m_targettableMap = new Dictionary<Targetable, bool>();

        protected sealed class ZoneEffectFSM : FlexibleFSM
        {
            public enum ZoneEffectStates
            {
                Dead,
                Alive
            }

            private ZoneEffect m_ZoneEffectRef;

            public ZoneEffectFSM(ZoneEffect zoneEffectRef)
            {
                m_ZoneEffectRef = zoneEffectRef;

                // Starts Dead, so nothing runs until StartZoneEffect switches the state to Alive.
                InitialState = (int)ZoneEffectStates.Dead;
                CreateStatesFromEnum(typeof(ZoneEffectStates));
            }

            private void OnEnterAlive()
            {
                m_ZoneEffectRef.GatherPotentialTargettableList();
                m_ZoneEffectRef.OnAliveEnter();
            }

            private void OnUpdateAlive()
            {
                m_ZoneEffectRef.UpdateTargettableList();
                m_ZoneEffectRef.OnAliveUpdate();
            }

            private void OnLeaveAlive()
            {
                m_ZoneEffectRef.OnAliveExit();
            }
        }

        protected ZoneEffectData m_data;

        private PoolableChainedComposedVfx m_vfx = new PoolableChainedComposedVfx();

        private float m_Timer;

        /// <summary>
        /// Count of ticks already handled, compared against elapsed time divided by TickFrequency.
        /// </summary>
        private int m_hasTicked;

        private AudioComponent m_sfx;

        private ActionEffectLogic m_effect;

        private TargetableSide m_targetSide;

        public TargetableSide TargetSide
        {
            get { return m_targetSide; }
        }

        private Targetable m_caster;

        private StatsComponent m_sourceStats = new StatsComponent();

        protected ActionFormReport m_sourceActionFormReport = new ActionFormReport();

        private List<Targetable> m_potentialTargettables = new List<Targetable>();

        protected ZoneEffectFSM m_FSM;

        public delegate bool IsValidTargettableDelegate(Targetable t);

        public delegate void OnValidTargettableFoundDelegate(Targetable t);

        private IsValidTargettableDelegate m_isValidTargettable;

        private OnValidTargettableFoundDelegate m_onValidTargettableFound;

        /// <summary>
        /// Maps a shape to its pooled subclass by pool name; any shape other than Cone or Circle
        /// throws.
        /// </summary>
        public static ZoneEffect GetZoneEffect(ZoneEffectShapes shape)
        {
            switch (shape)
            {
                case ZoneEffectShapes.Cone:
                    return MightyPoolManager.GetFreeElement<ZoneEffectCone>("ZoneEffectCone");
                case ZoneEffectShapes.Circle:
                    return MightyPoolManager.GetFreeElement<ZoneEffectCircle>("ZoneEffectCircle");
                default:
                    throw new Exception("Shape type : \"" + shape.ToString() + "\" is not currently supported by ZoneEffectForm!");
            }
        }

        /// <summary>
        /// Passed to the effect when it is applied; the form logic sets it after StartZoneEffect.
        /// </summary>
        public ushort SourceId
        {
            protected get;
            set;
        }

        public void SetSourceStats(StatsComponent currentStats)
        {
            m_sourceStats.Reset(currentStats);
        }

        public ZoneEffect()
        {
            // Bound once, so the per-frame check reuses the same delegates; because
            // IsValidTargettable is virtual, the bound delegate calls the subclass override.
            m_isValidTargettable = IsValidTargettable;
            m_onValidTargettableFound = OnValidTargettableFound;
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
            m_targettableMap.Clear();
        }

        public void ReturnToPoolCustom()
        {
            // Vfx and sfx must stop before ReturnToPool, because OnReturnToPool clears m_data,
            // which StopZoneEffectSfx reads.
            StopZoneEffectVfx();
            StopZoneEffectSfx();

            ReturnToPool();
        }

        public override void OnReturnToPool(bool populating)
        {
            base.OnReturnToPool(populating);
            m_data = null;
            m_caster = null;
            m_effect = null;

            this.transform.SetParent(null);
            this.transform.position = Vector3.zero;
            this.transform.rotation = Quaternion.identity;

            // Leaves the pooled object Dead until its next StartZoneEffect.
            m_FSM.State = (int)ZoneEffectFSM.ZoneEffectStates.Dead;
        }

        void Awake()
        {
            m_FSM = new ZoneEffectFSM(this);
            m_sfx = new AudioComponent(transform);
        }

        void Update()
        {
            m_FSM.ManualUpdate();
        }

        public void StartZoneEffect(ZoneEffectData data, ActionEffectLogic effect, TargetableSide side, Targetable caster)
        {
            m_data = data;
            m_targetSide = side;
            m_caster = caster;
            m_effect = effect;

            StartZoneEffectVfx();
            StartZoneEffectSfx();

            m_FSM.State = (int)ZoneEffectFSM.ZoneEffectStates.Alive;
        }

        private void StartZoneEffectVfx()
        {
            m_vfx.Initialize(m_data.Vfx);

            if (m_vfx.HasMandatoryData())
            {
                // The bounds are centred on the zone and span the diameter on X and Z with a
                // height of 2; for example, radius 3 gives 6 x 2 x 6.
                m_vfx.Attach(transform, new Bounds(transform.position, new Vector3(m_data.Radius, 1.0f, m_data.Radius) * 2.0f), Vector3.zero);
                m_vfx.ActivateVFX();
            }
        }

        public void StopZoneEffectVfx()
        {
            if (m_vfx.IsRunning())
            {
                m_vfx.Detach();
                m_vfx.EndVfx();
            }
        }

        private void StartZoneEffectSfx()
        {
            if (m_data.Sfx)
            {
                m_sfx.Play(m_data.Sfx);
            }
        }

        public void StopZoneEffectSfx()
        {
            if (m_sfx.IsPlaying(m_data.Sfx))
            {
                m_sfx.StopSoft(m_data.Sfx);
                m_sfx.Detach(m_data.Sfx);
            }
        }

        public void GatherPotentialTargettableList()
        {
            // Clearing the map here is what lets targets still inside be hit again after a tick.
            m_targettableMap.Clear();
            m_potentialTargettables.Clear();

            MightyTargetManager.AppendTargetableEntities(m_targetSide, m_potentialTargettables);

            if (m_data.ExcludeCaster)
            {
                // The caster is removed from the candidates, so it is never checked, even when its
                // side matches.
                m_potentialTargettables.Remove(m_caster);
            }
        }

        /// <summary>
        /// Calls the found delegate for each entry that passes the validity delegate, in list
        /// order; a null list does nothing.
        /// </summary>
        public static void _CheckTargettables(ref List<Targetable> potentialTargettables, IsValidTargettableDelegate isValidTargettableDelegate, OnValidTargettableFoundDelegate onValidTargettableFoundDelegate)
        {
            if (potentialTargettables == null)
            {
                return;
            }

            for (int i = 0; i < potentialTargettables.Count; i++)
            {
                if (isValidTargettableDelegate(potentialTargettables[i]))
                {
                    onValidTargettableFoundDelegate(potentialTargettables[i]);
                }
            }
        }

        public static bool _IsValidTargettable(Targetable targettable, TargetableSide targetSide)
        {
            return Targetable.CanHit(targettable.Side, targetSide);
        }

        protected virtual bool IsValidTargettable(Targetable potentialTargettable)
        {
            if (!_IsValidTargettable(potentialTargettable, m_targetSide))
            {
                return false;
            }

            if (m_targettableMap.ContainsKey(potentialTargettable))
            {
                return false;
            }

            return true;
        }

        private void OnValidTargettableFound(Targetable targettable)
        {
            // Add throws on a duplicate key, which IsValidTargettable prevents by rejecting
            // targets already in the map.
            m_targettableMap.Add(targettable, true);
            m_effect.AddTarget(targettable);
        }

        private void UpdateTargettableList()
        {
            // The report carries the zone's current position, so an attached zone reports where it
            // is now.
            m_sourceActionFormReport.Position = transform.position; // Position Update
            // Clearing first means the effect receives only targets newly found this frame, not
            // those hit earlier since the last gather.
            m_effect.ClearTargets();
            _CheckTargettables(ref m_potentialTargettables, m_isValidTargettable, m_onValidTargettableFound);
            m_effect.ApplyActionEffectToTargets(m_sourceStats, SourceId, m_sourceActionFormReport);
        }

        protected void OnAliveEnter()
        {
            m_Timer = 0f;
            m_hasTicked = 0;
        }

        protected void OnAliveUpdate()
        {
            m_Timer += TimeManager.GameDeltaTime;

            if (m_data.TickFrequency > 0f)
            {
                // Number of whole intervals elapsed; for example, TickFrequency 0.5 at 1.2 seconds
                // gives 2.
                int halfDurationTickCount = (int)Mathf.Floor(m_Timer / m_data.TickFrequency);

                // At most one tick is handled per frame, so a frame spanning several intervals
                // catches up over the following frames.
                if (m_hasTicked < halfDurationTickCount)
                {
                    GatherPotentialTargettableList();

                    // Tick has been validated
                    m_hasTicked++;
                }
            }


            if (m_Timer >= m_data.Duration)
            {
                ReturnToPoolCustom();
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called from the FSM's Alive leave handler.
        /// </summary>
        protected virtual void OnAliveExit()
        {
        }
    }
}
