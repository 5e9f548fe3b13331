/*
 * Serializable settings for a zone effect placed relative to its source, either parented to it or
 * in world space. Its targeting distance is the zone radius, and CreateActionFormLogic returns a
 * ZoneEffectFormLogic.
 */
using UnityEngine;
using System;
using Rendavio;

namespace WelroLor
{
    [Serializable]
    public class ZoneEffectForm : ActionForm
    {
        public bool           m_attached;

        public Vector3        m_positionOffset;

        public ZoneEffectData m_zoneEffectData = new ZoneEffectData();

        public GameObject m_decal;

        public ZoneEffectForm()
        {
            
        }

        public override float TargetingDistance
        {
            get
            {
                return m_zoneEffectData.Radius;
            }
        }

        public override ActionFormLogic CreateActionFormLogic()
        {
            return new ZoneEffectFormLogic(this);
        }
    }
}
