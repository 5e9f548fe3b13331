/*
 * Edits the profile's equipped-skill array in place so that slot 0 holds the tutorial skill and
 * every other slot is null; MightyTutorialGame calls it after base initialization.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public sealed class MightyTutorialGameSystem : MightyStoryGameSystem
    {
        public void InitializeTutorialSkill()
        {
            SkillData[] equippedSkills = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.EquippedSkills;
            equippedSkills[0] = m_tutorialSkill;
            for (int i = 1; i < equippedSkills.Length; ++i)
            {
                equippedSkills[i] = null;
            }
        }

        [SerializeField]
        SkillData m_tutorialSkill;
    }
}
