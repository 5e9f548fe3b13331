/*
 * Moves a pooled object along an arc from a start point to a destination over a fixed time. It
 * then reports the landing point through a callback and returns itself to the pool.
 * StartProjectedZoneEffect builds four control points once, and Update evaluates the curve at the
 * elapsed fraction of the flight time.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class ProjectedZoneEffect : PoolElement
    {
        private ZoneEffectData m_zoneEffectData;

        private float m_timeToImpact;

        private float m_maxHeight;

        private float m_timer;

        private OnProjectedZoneEffectEnd m_onProjectedZoneEffectEndDelegate;

        private Vector3 m_p0;

        private Vector3 m_p1;

        private Vector3 m_p2;

        private Vector3 m_p3;

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();
        }

        public override void OnReturnToPool(bool populating)
        {
            base.OnReturnToPool(populating);
            m_zoneEffectData = null;
            m_onProjectedZoneEffectEndDelegate = null;
            m_timer = 0f;
        }

        public void StartProjectedZoneEffect(ZoneEffectData data, Vector3 position, Vector3 destination, float timeToImpact, float maxHeight, OnProjectedZoneEffectEnd deleg)
        {
            m_zoneEffectData = data;
            m_timeToImpact = timeToImpact;
            m_maxHeight = maxHeight;
            m_timer = 0f;
            m_onProjectedZoneEffectEndDelegate = deleg;

            this.transform.position = position;
            // The inner control points sit a third of the horizontal distance from each end and
            // are lifted to maxHeight. Example: from (0,0,0) to (9,0,0) with height 6 they are
            // (2.97,6,0) and (6.03,6,0).
            Vector3 middleDiff = 0.33f * (destination - position);
            middleDiff.y = 0f;

            m_p0 = position;
            m_p1 = position + middleDiff;
            m_p2 = destination - middleDiff;
            m_p3 = destination;
            m_p1.y = m_maxHeight;
            m_p2.y = m_maxHeight;
        }

        private void Update()
        {
            m_timer += TimeManager.GameDeltaTime;
            float ratio = Mathf.Clamp01(m_timer / m_timeToImpact);

            Vector3 position = ExtendedMath.ComputeCubicalBezierCurve(m_p0, m_p1, m_p2, m_p3, ratio);

            // Facing is taken from the step just made, before the position is updated, so the
            // object points along its path.
            this.transform.rotation = Quaternion.LookRotation(position - this.transform.position);
            this.transform.position = position;

            // Clamp01 makes the ratio exactly 1 once the timer reaches timeToImpact, so landing
            // happens on the first frame at or beyond impact.
            if (ratio == 1f)
            {
                m_onProjectedZoneEffectEndDelegate(m_p3);

                ReturnToPool();
            }
        }
    }
}
