/*
 * Returns a pooled effect to its pool once none of its child particle systems is alive. Update
 * checks this every frame against the array cached in Awake.
 */
using UnityEngine;
using WelroLor;
using Rendavio;

namespace WelroLor
{
    public class VFXPoolElement : PoolElement
    {
        private ParticleSystem[] m_particleSystems = null;
    
        private void Awake()
        {
            // Cache the particles
            m_particleSystems = GetComponentsInChildren<ParticleSystem>();
        }

        /// <summary>
        /// With no ParticleSystem under the object the array is empty, so IsPlaying returns false
        /// and the first Update returns the object to the pool.
        /// </summary>
        private bool IsPlaying()
        {
            if (m_particleSystems == null)
                return false;
            
            var particlesCount = m_particleSystems.Length;
            for(int p = 0; p < particlesCount; p++)
            {
                if (m_particleSystems[p].IsAlive())
                    return true;
            }
            
            return false;
        }

        private void Update()
        {
            if (!IsPlaying())
                ReturnToPool();	
        }
    }
}
