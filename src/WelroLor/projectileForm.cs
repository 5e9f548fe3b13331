/*
 * Serializable settings for a projectile action: an external behavior tree that sequences
 * emission, the projectile prefabs and attachment options.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rendavio;
using BehaviorDesigner.Runtime;

namespace WelroLor
{
    [Serializable]
    public class ProjectileForm : ActionForm
    {
        public ExternalBehaviorTree         m_ProjectileEmitterSequence;

        public List<GameObject>             m_ProjectilePrefabs;

        public bool                         m_Attached;

        public Vector3                      m_AttachmentOffsetFactor;


        public ProjectileForm()
        {

        }

        public override ActionFormLogic CreateActionFormLogic()
        {
            return new ProjectileFormLogic(this);
        }

        public override float TargetingDistance
        {
            get
            {
                // The targeting distance is not stored here; it is read from the behavior tree's
                // life-max variable, and the cast requires that variable to be a SharedFloat.
                SharedFloat lifeMaxRef = (SharedFloat)m_ProjectileEmitterSequence.GetVariable(ProjectileEmitterConst.BehaviorTree.LifeMaxReference);                
                return lifeMaxRef.Value;
            }
        }
    }
}
