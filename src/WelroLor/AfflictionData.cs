/*
 * Data asset for one affliction: stack limit, icon, serialized type and the list of effects.
 * GenerateAffliction builds a ComposedAffliction when there is more than one effect; otherwise it
 * lets the single effect build its own affliction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class AfflictionData : MightyScriptableObject
    {
        public int m_StackSize = 1;
        public List<AfflictionEffectData> m_EffectsData;
        public Sprite m_Icon;

        [SerializeField]
        private AfflictionType m_AfflictionType;

        #region Constructors

        public AfflictionData() { }

        #endregion
        public AfflictionType GetAfflictionType() {
            return m_AfflictionType;
        }

        public IAffliction GenerateAffliction() {
            if (IsComposedAffliction()) {
                return new ComposedAffliction(this);
            }

            // An empty effect list makes this index throw; a null list already fails in
            // IsComposedAffliction.
            return m_EffectsData[0].GenerateAffliction(this);
        }


        public bool IsComposedAffliction() {
            return m_EffectsData.Count > 1;
        }
    }
}
