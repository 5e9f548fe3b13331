/*
 * Moves every collected target straight to a stored position when the effect is applied.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class TeleportEffectLogic : ActionEffectLogic
    {
        #region Fields

        /// <summary>
        /// Must be set through TeleportPosition before applying; if left unset it stays at the
        /// world origin.
        /// </summary>
        private Vector3 m_teleportPosition = default(Vector3);

        #endregion

        #region Properties

        public Vector3 TeleportPosition
        {
            get
            {
                return m_teleportPosition;
            }
            set
            {
                m_teleportPosition = value;
            }
        }
        #endregion

        #region Constructors

        public TeleportEffectLogic(TeleportEffect effect)
            : base(effect)
        {
        }

        #endregion

        #region Overriden methods

        public override void Initialize(IMightyActionSource source)
        {
        }

        public override void ApplyActionEffectToTargets(StatsComponent sourceStats, ushort sourceId, ActionFormReport sourceActionFormReport)
        {
            int targetCount = m_effectTargets.Count;

            for (int i = 0; i < targetCount; i++)
            {
                var targetable = m_effectTargets[i];
                // The transform is set directly, so every target lands on exactly the same point.
                targetable.transform.position = m_teleportPosition;
            }
        }

        public override void Reset()
        {
        }

        #endregion
    }
}
