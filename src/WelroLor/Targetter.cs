/*
 * Chooses and caches one target for the transform it is initialized with, querying the shared
 * target manager lazily. ManualUpdate only marks the cache stale; the next GetCurrentTarget call
 * then searches with the closest-entity rule and subscribes to the chosen target's unregister
 * watchers so the cache clears if that target leaves. Initialize must run before GetCurrentTarget,
 * which reads the stored transform.
 */
using UnityEngine;


namespace WelroLor
{
    public class Targetter
    {
        public Targetter()
        {
            m_targetRule = GetClosestEntity;
            m_onLostTargetDelegate = OnLostTarget ;
            m_refreshTargetDelegate = DefaultRefreshTargetDelegate;
            // Default range of 10 units, stored squared so it compares directly with squared
            // distances.
            m_minTargettingDistanceSqr = 10*10;
        }

        public void Initialize(Transform transform, TargetableSide side)
        {
            m_targettingSide = side;
            m_transform = transform ;
        }

        public void SetTargetingDistance(float targetingDistance)
        {
            m_minTargettingDistanceSqr = targetingDistance * targetingDistance;
        }

        public void SetRefreshTargetDelegate(RefreshTargetDelegate refreshTargetDelegate)
        {
            m_refreshTargetDelegate = refreshTargetDelegate;
        }

        public Targetable GetCurrentTarget()
        {
            if(m_isTargetDeprecated)
            {
                m_currentTarget = MightyTargetManager.GetTarget(m_transform, m_targettingSide, m_targetRule);
                if (null != m_currentTarget)
                {
                    m_currentTarget.UnregisterTargetableWatcher.Add(m_onLostTargetDelegate);
                }
                m_isTargetDeprecated = false;
            }
            return m_currentTarget;
        }

        public bool DefaultRefreshTargetDelegate(Targetable targetable)
        {
            return false;
        }

        public void OnLostTarget(Targetable targetable)
        {
            if(targetable == m_currentTarget )
            {
                m_currentTarget = null;
            }
        }

        public bool NeedToRefreshTarget(Targetable targetable)
        {
            if(targetable == null)
            {
                return true;
            }
            return !targetable.IsTargetable();
        }


        public void ManualUpdate()
        {
            // Short-circuits, so the refresh delegate is only consulted when the current target
            // exists and is still targetable; the flag stays set until GetCurrentTarget clears it.
            m_isTargetDeprecated = m_isTargetDeprecated || NeedToRefreshTarget(m_currentTarget) || m_refreshTargetDelegate(m_currentTarget);
        }
        private float GetClosestEntity(Transform origin, Targetable target)
        {
            float result = 0;
            result = Vector3.SqrMagnitude(origin.position - target.transform.position); 
            // Out-of-range targets score -1 so GetTarget discards them: with range 10, a target 6
            // units away scores 36, while one 12 away gives 144 > 100 and so -1.
            return result <= m_minTargettingDistanceSqr ? result : -1f;
        }

        private Targetable m_currentTarget;
        private bool m_isTargetDeprecated;
        private Transform m_transform;
        private TargetableSide m_targettingSide;
        private TargetRule m_targetRule;
        private float m_minTargettingDistanceSqr;
        private UnregisterTargetableDelegate m_onLostTargetDelegate;
        private RefreshTargetDelegate m_refreshTargetDelegate;
    }
}
