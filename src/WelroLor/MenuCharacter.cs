/*
 * Menu display character that a rotation controller can turn and that then eases back.
 * StartControlledRotation stores the starting rotation, RotateAroundUp spins it about the up axis,
 * and StopControlledRotation starts a timed return that ManualUpdate drives; input is ignored
 * while it returns.
 */
using UnityEngine;

namespace WelroLor
{
    [SelectionBase]
    public class MenuCharacter : BaseCharacter, MightyRotationController.IMRCTarget
    {
        /*public stuffs*/
        public override bool HasEquipment { get { return true; } }
        public override Material CharacterMaterial { get { return m_characterMaterial; } }
        public override bool HasShadow { get { return false; } }

        /*protected & private stuffs*/
        [SerializeField]
        private Material m_characterMaterial = null;
        /// <summary>
        /// The return lasts 0.8 s, so the timer gains 1.25 per second.
        /// </summary>
        private static float s_resetDuration = 1.0f / 1.25f;
        private static float s_resetTimerRatio = 1.0f / s_resetDuration;

        private bool m_isResetingRotation = false;
        private float m_resetRotationTimer = 0f;
        private Quaternion m_startRotation = Quaternion.identity;

        //-----------------------------------------------------------------
        // BEHAVIORS
        //-----------------------------------------------------------------
        #region behaviors
        public override void ManualUpdate()
        {
            base.ManualUpdate();
             UpdateMRCTarget();
        }

        public override void UnEquipSlot(GearSlot gearSlot)
        {
            base.UnEquipSlot(gearSlot);

            // Without a main-hand item, the visuals fall back to the one-hand sword type.
            if (gearSlot == GearSlot.MainHand)
            {
                VisualComponent.SetWeaponType(GearType.OneHandSword);
            }
        }

        public void StartControlledRotation()
        {
            // Ignored while returning, so the stored start is not replaced in the middle of a
            // return.
            if(m_isResetingRotation) return;

            m_startRotation = transform.rotation;
        }

        public void RotateAroundUp(float angle)
        {
            if(m_isResetingRotation) return;
            
            transform.rotation *= Quaternion.AngleAxis(angle, Vector3.up);
        }

        public void StopControlledRotation()
        {
            m_isResetingRotation = true;
            m_resetRotationTimer = 0.0f;
        }

        private void UpdateMRCTarget()
        {
            if (m_isResetingRotation)
            {
                // At 60 frames per second the timer gains about 0.021 per frame and reaches 1
                // after 48 frames.
                m_resetRotationTimer = Mathf.Clamp01(m_resetRotationTimer + Time.deltaTime * s_resetTimerRatio);
                
                // Slerps from the current rotation each frame, so the turn eases out before the
                // final snap.
                transform.rotation = Quaternion.SlerpUnclamped(transform.rotation, m_startRotation, m_resetRotationTimer);

                if (m_resetRotationTimer >= 1f)
                {
                    m_isResetingRotation = false;
                    // Snaps exactly to the start rotation to remove any leftover gap.
                    transform.rotation = m_startRotation;
                }
            }
        }
        #endregion //behaviors  
    }
}
