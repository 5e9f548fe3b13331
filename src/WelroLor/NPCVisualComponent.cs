/*
 * Extends the in-game visual for non-player characters with a death fade and an attack rim flash.
 * StartDeath puts a shared alpha material on every renderer. EnemyDeath then damps that material's
 * alpha toward zero once per ManualUpdate, and calls the supplied delegate when the alpha drops
 * below 0.01.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class NPCVisualComponent : InGameVisualComponent
    {
        Material m_fadeMaterial = null;

        EndFadeDelegate m_fadeDelegate = null;
        bool m_isFading = false;

        float m_alpha = 1.0f;
        float m_fadeDampingFactor = 1.0f;

        float m_enemyDeathDampingFactor = 0.1f;

        public NPCVisualComponent(BaseCharacter character) : base(character)
        {
            // Each NPC gets its own copy of the alpha material, so fading one enemy does not fade
            // the others.
            m_fadeMaterial = new Material(SingletonMonoBehaviour<MightyDataManager>.Instance.CharacterAlphaMaterial);
        }

        public override void Reset()
        {
            base.Reset();

            EnableRenderers();

            m_isFading = false;
        }

        void EnableRenderers()
        {
            for (int i = 0; i < m_renderers.Count; ++i)
            {
                m_renderers[i].enabled = true;
            }
        }

        public void DisableRenderers()
        {
            for (int i = 0; i < m_renderers.Count; ++i)
            {
                m_renderers[i].enabled = false;
            }
        }

        /// <summary>
        /// The rim flash is skipped while any buff is active. The target color keeps the RGB with
        /// alpha 0, so the rim fades out at the attack damping rate.
        /// </summary>
        public void EnemyAttack()
        {
            if (m_currentBuffs.Count == 0)
            {
                m_rimColor = m_enemyAttackRimColor;
                m_rimColorTarget = new Color(m_enemyAttackRimColor.r, m_enemyAttackRimColor.g, m_enemyAttackRimColor.b, 0.0f);

                m_rimDampingFactor = m_enemyAttackDampingFactor;
            }
        }

        public override void StartDeath()
        {
            base.StartDeath();

            for (int i = 0; i < m_renderers.Count; ++i)
            {
                m_renderers[i].sharedMaterial = m_fadeMaterial;
            }

            m_alpha = 1.0f;
            m_fadeMaterial.SetFloat("_Alpha", m_alpha);
        }

        /// <summary>
        /// Only arms the fade. StartDeath must already have set the fade material and the full
        /// alpha.
        /// </summary>
        public void EnemyDeath(EndFadeDelegate fct)
        {
            m_fadeDelegate = fct;
            m_fadeDampingFactor = m_enemyDeathDampingFactor;
            m_isFading = true;
        }

        public override void ManualUpdate()
        {
            base.ManualUpdate();

            UpdateFade();
        }

        /// <summary>
        /// Once the alpha drops below 0.01, fading stops before the delegate runs, so the delegate
        /// is called once per fade.
        /// </summary>
        void UpdateFade()
        {
            if (m_isFading)
            {
                m_alpha = ExtendedMath.Damping(m_alpha, 0f, TimeManager.GameDeltaTime, m_fadeDampingFactor);

                m_fadeMaterial.SetFloat("_Alpha", m_alpha);

                if (m_alpha < .01)
                {
                    m_isFading = false;

                    m_fadeDelegate();
                }
            }
        }
    }
}
