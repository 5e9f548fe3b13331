using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Drives the particle systems of a UI effect (loot counter, card preview) as one: play, stop,
    /// and show or hide them without touching their state.
    /// </summary>
    public class GUIParticleSystem : MonoBehaviour
    {
        private ParticleSystem[] m_particleSystems = null;
        private bool m_isHidden = false;

        /// <summary>
        /// The particle systems on this object and its children, active or not.
        /// </summary>
        public ParticleSystem[] ParticleSystems
        {
            get
            {
                if (m_particleSystems == null)
                {
                    m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
                }
                return m_particleSystems;
            }
        }

        public void PlayParticles()
        {
            ParticleSystem[] particleSystems = ParticleSystems;
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                particleSystems[i].Play();
            }
        }

        public void StopParticles()
        {
            ParticleSystem[] particleSystems = ParticleSystems;
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                particleSystems[i].Stop();
            }
        }

        public void ShowParticles()
        {
            SetParticlesRendered(true);
        }

        public void HideParticles()
        {
            SetParticlesRendered(false);
        }

        private void SetParticlesRendered(bool rendered)
        {
            m_isHidden = !rendered;
            ParticleSystem[] particleSystems = ParticleSystems;
            for (int i = 0; i < particleSystems.Length; ++i)
            {
                Renderer particleRenderer = particleSystems[i].GetComponent<Renderer>();
                if (particleRenderer != null)
                {
                    particleRenderer.enabled = !m_isHidden;
                }
            }
        }
    }
}
