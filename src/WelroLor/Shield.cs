/*
 * Declares an empty Skill MonoBehaviour and two shield asset types. ShieldData lists shield
 * effects with an icon, and each ShieldEffectData describes which offense is reduced, how, by how
 * much and for how long, plus an optional VFX.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

public class Skill : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}

namespace WelroLor
{
    public class ShieldData : MightyScriptableObject
    {
        public List<ShieldEffectData> m_EffectsData = null;
        public Sprite m_Icon = null;
    }

    public class ShieldEffectData : ScriptableObject
    {
        public ActionEffectTypes m_OffenseType = ActionEffectTypes.None;
        public OffenseReductionType m_OffenseReductionType = OffenseReductionType.DamagePercentage;
        /// <summary>
        /// Its meaning depends on m_OffenseReductionType; the default type is a damage percentage.
        /// </summary>
        public float m_OffenseReduction = 0f;
        public float m_Duration = 1f;

        public bool m_IsLimited = false;

        public GameObject m_VfxPrefab = null;
        public Vector3 m_VfxAttachmentOffsetFactor = Vector3.zero;
    }
}
