/*
 * Connects pool events to the Enemy on the same object. Leaving the pool re-initializes the enemy,
 * and returning to it resets the enemy, except while the pool is first being filled. An optional
 * callback runs once at Unity's Start.
 */
using Rendavio;

namespace WelroLor
{
    public class EnemyPoolElement : PoolElement
    {
        public delegate void OnStartDelegate();
        public OnStartDelegate onStartDelegate = null;

        private Enemy m_character = null;

        public void Awake()
        {
            m_character = GetComponent<Enemy>();
        }

        void Start()
        {
            if (onStartDelegate != null)
            {
                onStartDelegate();
            }
        }

        public override void OnBackFromPool()
        {
            base.OnBackFromPool();

            m_character.OnBackFromPool();
        }

        public override void OnReturnToPool(bool populating)
        {
            base.OnReturnToPool(populating);

            // Populating means the element is stored while the pool is being filled, so there is
            // no used enemy to reset.
            if (!populating)
            {
                m_character.OnReset();
            }
        }
    }
}
