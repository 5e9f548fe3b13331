/*
 * Abstract asset for one effect inside an AfflictionData; each subclass reports its AfflictionType
 * and builds the matching affliction. m_Duration is a divisor in several GetProgress overrides.
 */
using UnityEngine;

namespace WelroLor
{
    public abstract class AfflictionEffectData : ScriptableObject
    {
        public float m_Duration = 1.0f;
        public bool m_IsSourceSpecific;
        public GameObject m_VfxPrefab;
        public Vector3 m_VfxAttachmentOffsetFactor;

        public abstract AfflictionType GetAfflictionType();
        public abstract IAffliction GenerateAffliction(AfflictionData afflictionData);
    }
}
