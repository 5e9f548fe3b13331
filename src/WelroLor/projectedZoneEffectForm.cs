/*
 * Serializable inspector settings for a projected zone effect, covering the zone itself, its
 * projectile and decal prefabs, and launch and arc parameters. CreateActionFormLogic wraps this
 * instance in a ProjectedZoneEffectFormLogic.
 */
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class ProjectedZoneEffectForm : ActionForm
    {
        public int                  m_zoneEffectNumber = 1;

        public Vector2              m_randomMinOffsetXY;

        public Vector2              m_randomMaxOffsetXY;

        public ZoneEffectData       m_zoneEffectData = new ZoneEffectData();

        public GameObject           m_projectedZoneEffect;

        public Vector3              m_offsetPosition;

        public float                m_maxHeight;

        public float                m_timeToImpact;

        public GameObject           m_decal;

        public ProjectedZoneEffectForm()
        {
            
        }

        public override ActionFormLogic CreateActionFormLogic()
        {
            return new ProjectedZoneEffectFormLogic(this);
        }
    }
}
