/*
 * Pairs a serializable form asset with a runtime logic object. Each ActionForm subclass builds its
 * matching ActionFormLogic, which keeps the form and is driven through pool creation, decal start
 * and stop, StartForm with an effect logic, and Reset. ActionFormReport carries a position and
 * radius from a form to its effect.
 */
using UnityEngine;

namespace WelroLor
{
    [System.Serializable]
    public abstract class ActionForm : ScriptableObject
    {
        #region Properties

        /// <summary>
        /// Subclasses that need a range override this; the base reports 0.
        /// </summary>
        public virtual float TargetingDistance
        {
            get
            {
                return 0;
            }
        }

        #endregion
        #region Public methods

        public abstract ActionFormLogic CreateActionFormLogic();

        #endregion
    }

    public class ActionFormReport
    {
        public float Radius;
        public Vector3 Position = Vector3.zero;
    }

    public abstract class ActionFormLogic
    {
        #region Fields

        protected ActionForm m_form;

        #endregion

        #region Constructors

        public ActionFormLogic(ActionForm form)
        {
            m_form = form;
        }

        #endregion

#region Abstract methods

        public abstract void StartForm(IMightyActionSource src, ActionEffectLogic effect);

        public abstract void CreateSpawnedPrefabPools();

        public abstract void StartDecal(IMightyActionSource src, float animationDuration);

        public abstract void StopDecal();

        public abstract void Reset(); 

        #endregion

    }
}
