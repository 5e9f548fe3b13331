/*
 * Heals every collected target by the value from its HealEffect settings.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class HealEffectLogic : ActionEffectLogic
    {
        #region Constructors

        public HealEffectLogic(HealEffect effect)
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
            var effect = (HealEffect)m_effect;

            int targetCount = m_effectTargets.Count;

            // None heals nothing. Relative, Fixed and any unknown type all pass the configured
            // value unchanged to each target's Heal, so this method treats them alike.
            switch (effect.m_HealParametersType)
            {
                case HealParametersType.None:
                    break;

                case HealParametersType.Relative:
                    for (int i = 0; i < targetCount; i++)
                    {
                        var targetable = m_effectTargets[i];
                        targetable.Heal(effect.m_HealParametersValue);
                    }
                    break;

                default:
                case HealParametersType.Fixed:
                    for (int i = 0; i < targetCount; i++)
                    {
                        var targetable = m_effectTargets[i];
                        targetable.Heal(effect.m_HealParametersValue);
                    }
                    break;
            }
          }

        public override void Reset()
        {
        }

        #endregion
    }
}
