/*
 * Serializable form holding only a target type; CreateActionFormLogic returns a TargetFormLogic
 * built around it.
 */
using System;
using UnityEngine;

namespace WelroLor
{
    [Serializable]
    public class TargetForm : ActionForm
    {
        public TargetTypes  m_target;

        public TargetForm()
        {
            
        }

        public override ActionFormLogic CreateActionFormLogic()
        {
            return new TargetFormLogic(this);
        }
    }
}
