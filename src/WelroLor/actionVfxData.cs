using UnityEngine;
using System;

namespace WelroLor
{
    [Serializable]
    public class ActionVfxData
    {
        /// <summary>
        /// The object is taken from the pool rather than instantiated.
        /// </summary>
        public GameObject m_fxObject; // Reference to the game object we want to start (it's in the pool)
        public GearSlot m_attachedSlot; // On which weapon the Vfx will be attached (The player knows all weapons)
        public ExoticAttachSlot m_exoticAttachedSlot; // On which Exotic the Vfx will be attached
        public bool m_isAttached = true; // Should attach to our weapon? (Weapon perspective rotation)
        public Vector3 m_attachedSlotRotation = Vector3.zero; // Rotation for effect (Look default direction)
        public Vector3 m_attachedSlotOffset = Vector3.zero; // Offset position due to raw rotation
    }

    [Serializable]
    public class PrepareVfxData : ActionVfxData
    {
        public PrepareVfxType m_startDuringAnim;
    }

    [Serializable]
    public class EffectVfxData : ActionVfxData
    {
        public bool m_cameraOriented; // Billboard option
        [Range(0, 1)]
        public float m_startTimeStamp; // When the action takes place in the animation (0.15 triggers at 15% of the animation Max 1)
        [Range(0, 1)]
        public float m_endTimeStamp; // If the animation is longer than the effect duration, stop the effect gameobject (0 or < to end mean effect until the end of the animation)
    }
}
