/*
 * A trail effect shown and hidden by toggling its own game object: hidden at Start, shown by
 * ActivateVFX and hidden again by EndVfx. Attach parents it to a target, and Detach moves it under
 * the entities manager.
 */
#region using directives

using UnityEngine;
using Rendavio;

#endregion // using directives


namespace WelroLor
{
    public class TrailVfx : MonoBehaviourExtended, VfxComponentBase
    {
        #region Public Member Vars
        #endregion // Public Member Vars
        #region Private/Protected Member Vars

        public void Start()
        {
            this.gameObject.SetActive(false);
        }
        #endregion // Private/Protected Member Vars
        #region Properties
        #endregion // Properties
        #region Public Member Funcs
        public void ActivateVFX()
        {
            this.gameObject.SetActive(true);
        }
        public void EndVfx()
        {
            this.gameObject.SetActive(false);
        }
        public GameObject GetGameObject()
        {
            return this.gameObject;
        }
        public void Attach(Transform attachmentTransform, Bounds attachmentWorldBounds, Vector3 attachmentOffsetFactor)
        {
            // The local position is zeroed and the parent is set without keeping the world pose,
            // so the trail sits at the target's origin.
            transform.localPosition = Vector3.zero;
            transform.SetParent(attachmentTransform, false);
        }
        public void Detach()
        {
            // The world pose is kept, so the trail stays where it was when its target lets it go.
            transform.SetParent(WelroLorEntitiesManager.Instance.transform, true);
        }
        #endregion // Public Member Funcs
        #region External Member Funcs
        #endregion // External Member Funcs
        #region Private/Protected Member Funcs
        #endregion // Private/Protected Member Funcs
    }
}
