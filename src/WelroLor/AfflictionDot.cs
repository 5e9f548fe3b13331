/*
 * Damage over time. Each Start adds a stack whose damage comes from the source's stats or a fixed
 * amount; the stacks are summed and split evenly across the tick count, and the tick timer
 * restarts. Update advances that timer, deals one magical hit per tick interval, and stops the
 * whole affliction once the duration has elapsed. A tick count of 1 bypasses stacking and deals a
 * single immediate hit. Every hit goes through a reused AttackReport and is reported to
 * MightyBaseGame for tracking.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    ///     Damage over time stack
    /// </summary>
    public sealed class AfflictionDot : SimpleAffliction<AfflictionDotEffectData>
    {
        private AttackReport m_AttackReportBuffer;
        /// <summary>
        /// Per-stack damage, oldest first, holding at most m_StackSize entries because Start
        /// dequeues before enqueuing once the limit is reached.
        /// </summary>
        private Queue<float> m_Stack;
        /// <summary>
        /// Damage dealt per tick: the sum of the queued stacks divided by the tick count.
        /// </summary>
        private float m_Damage;

        private StatsComponent m_DamageModifier;

        private float m_TickTimer;
        /// <summary>
        /// Interval between ticks, set by InitializeTicks on every multi-tick Start.
        /// </summary>
        private float m_TickDuration = float.PositiveInfinity;

        public AfflictionDot(AfflictionData afflictionData, AfflictionDotEffectData afflictionEffectData) : base(afflictionData, afflictionEffectData) {
            m_Stack = new Queue<float>(afflictionData.m_StackSize);
            m_DamageModifier = new StatsComponent();
            m_AttackReportBuffer = new AttackReport();
        }

        public override float GetProgress()
        {
            return Mathf.Min(m_TickTimer, m_AfflictionEffectData.m_Duration) / m_AfflictionEffectData.m_Duration;
        }

        public override void Reset() {
            base.Reset();
            m_Stack.Clear();
        }

        /// <summary>
        /// Deals m_Damage as one magical hit credited to m_SourceId, then reports the resulting
        /// damages against the stored markers; the same report buffer is passed by ref for every
        /// tick.
        /// </summary>
        public void TriggerDotTick(GameCharacter character) {
            character.Hit(ActionEffectTypes.Magical, m_Damage, false, m_SourceId, 0.0f, ref m_AttackReportBuffer);

            MightyBaseGame.Instance.TrackDamage(m_SourceActionTrackingMarkers, m_AttackReportBuffer.Damages);
        }

        public override void Start(GameCharacter character, StatsComponent sourceStats, ActionFormReport sourceActionFormReport, MightyActionTrackingMarkers sourceActionTrackingMarkers, ushort sourceId) {
            // With one tick the effect is an instant hit of the raw m_Damage, whatever
            // m_DamageParametersType says; base.Start is skipped, so there is no stack,
            // notification or cosmetics.
            if (HasSingleTick()) {
                m_SourceId = sourceId;
                m_SourceActionTrackingMarkers = sourceActionTrackingMarkers;
                m_Damage = m_AfflictionEffectData.m_Damage;
                TriggerDotTick(character);
                return;
            }

            base.Start(character, sourceStats, sourceActionFormReport, sourceActionTrackingMarkers, sourceId);

            // At the limit the oldest stack is dropped and the count stays. For example, with
            // limit 2 and stacks 10 and 20, a new 30 leaves 20 and 30.
            if (m_StackCount == m_AfflictionData.m_StackSize) {
                m_Stack.Dequeue();
            }
            else {
                m_StackCount++;
            }


            m_Stack.Enqueue(ComputeStackDamage(sourceStats));
            // Every new stack restarts the tick timer, so the full duration and tick count begin
            // again from this application.
            InitializeTicks();

            ComputeAfflictionDamage();
        }

        public override void Update(GameCharacter character) {
            // Checked before the timer advances, so the stop happens on the Update after the timer
            // reaches the duration.
            if (AreTicksConsumed()) {
                Stop(character);
                return;
            }

            float dt = TimeManager.GameDeltaTime;

            m_TickTimer += dt;

            // Example: duration 2 and tick count 3 give a 1 s interval. The first Update, with
            // timer = dt, ticks because dt % 1 <= dt, and later ticks land as the timer passes 1
            // and 2.
            if (ShouldTriggerTick(dt)) {
                TriggerDotTick(character);
            }

            base.Update(character);
        }

        public override void Stop(GameCharacter character) {
            // Unlike the other afflictions, a stop clears every stack at once, so base.Stop always
            // completes the deactivation.
            m_StackCount = 0;
            m_Stack.Clear();

            base.Stop(character);
        }


        /// <summary>
        /// Example: stacks 10 and 20 with tick count 3 give (10 + 20) / 3 = 10 per tick.
        /// </summary>
        public void ComputeAfflictionDamage() {
            //Adding up stack damage
            m_Damage = 0.0f;

            Queue<float>.Enumerator stackEnumerator = m_Stack.GetEnumerator();
            while (stackEnumerator.MoveNext()) {
                m_Damage += stackEnumerator.Current;
            }

            //Dividing across all ticks
            m_Damage /= m_AfflictionEffectData.m_TickCount;
        }

        /// <summary>
        /// Damage of one new stack: the fixed amount, or the source's attack damage scaled by
        /// m_Damage; any other parameter type gives 0.
        /// </summary>
        public float ComputeStackDamage(StatsComponent sourceStats) {
            float damage = 0.0f;

            switch (m_AfflictionEffectData.m_DamageParametersType) {
                case DamageParametersType.Fixed:
                    damage = m_AfflictionEffectData.m_Damage;
                    break;

                case DamageParametersType.Stats:
                    bool isCritical = false;

                    m_DamageModifier.Reset(sourceStats);
                    // CHC is zeroed on the scratch component before computing damage, and the
                    // isCritical result is discarded.
                    m_DamageModifier.CHC = 0.0f;

                    damage = m_DamageModifier.ComputeAttackDamage(out isCritical) * m_AfflictionEffectData.m_Damage;
                    break;
            }

            return damage;
        }


        private bool HasSingleTick() {
            return m_AfflictionEffectData.m_TickCount == 1;
        }

        private bool HasMultipleTicks() {
            return m_AfflictionEffectData.m_TickCount > 1;
        }

        private void InitializeTicks() {
            // Dividing by tickCount - 1 puts the first and last ticks at both ends of the
            // duration; a count of 1 returns earlier in Start, so this never divides by zero for
            // it.
            m_TickDuration = m_AfflictionEffectData.m_Duration / (m_AfflictionEffectData.m_TickCount - 1);
            m_TickTimer = 0;
        }

        private bool ShouldTriggerTick(float dt) {
            return ExtendedMath.FloatLessOrEquals(m_TickTimer % m_TickDuration, dt);
        }

        private bool AreTicksConsumed() {
            return ExtendedMath.FloatGreaterOrEquals(m_TickTimer, m_AfflictionEffectData.m_Duration);
        }
    }
}
