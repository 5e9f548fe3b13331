/*
 * Applies an effect to one target chosen at once, either the caster or its target, with no pools
 * or decals. StartForm resolves the source character and picks the target. It records the target's
 * position in a reused report and applies the effect to that target alone.
 */
using UnityEngine;
using System;

using Rendavio;

namespace WelroLor
{
    public class TargetFormLogic : ActionFormLogic
    {
        #region Fields

        protected ActionFormReport m_sourceActionFormReport = new ActionFormReport();

        #endregion

        #region Constructors

        public TargetFormLogic(TargetForm form)
            : base(form)
        {
        }

        #endregion

        #region Overriden methods

        public override void CreateSpawnedPrefabPools()
        {
        }

        public override void StartForm(IMightyActionSource src, ActionEffectLogic effect)
        {
            ushort srcId = src.GetCharacterId();
            // Id 0 or an unknown character stops before anything is applied.
            if (srcId == 0)
            {
                return;
            }

            GameCharacter character = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetCharacter(srcId);
            if (character == null)
            {
                return;
            }

            var form = (TargetForm)m_form;

            Targetable target = null;
            switch (form.m_target)
            {
                case TargetTypes.Self:
                    {
                        target = character.GetTargetable();
                        break;
                    }

                case TargetTypes.Target:
                    {
                        // The AI target is preferred, then the current target.
                        target = character.TargetComponent.AITarget;
                        if (target == null)
                        {
                            target = character.TargetComponent.CurrentTarget;
                        }
                        break;
                    }

                default:
                    // Only Self and Target are supported; other types throw.
                    throw new NotSupportedException();
            }

            if (target == null)
            {
                return;
            }

            m_sourceActionFormReport.Position = target.transform.position;

            // Targets left from an earlier use are cleared so the effect hits just this one; the
            // report's Radius is never set here.
            effect.ClearTargets();
            effect.AddTarget(target);

            effect.ApplyActionEffectToTargets(src.GetCurrentStats(), srcId, m_sourceActionFormReport);
        }

        public override void StartDecal(IMightyActionSource src, float animationDuration)
        {
        }

        public override void StopDecal()
        {
        }

        public override void Reset()
        {
        }
        #endregion
    }
}
