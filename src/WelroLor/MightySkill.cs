/*
 * Pairs a MightyCharacterAction with a skill index and turns the action's parameterless cooldown
 * callback into a skill callback that carries that index.
 */
namespace WelroLor
{
    public class MightySkill
    {
        private int m_SkillIndex;
        private MightyCharacterAction m_SkillAction;

        protected OnSkillCooldownProgressChanged m_OnSkillCooldownProgressChanged;


        public MightySkill(MightyCharacterAction action) {
            m_SkillAction = action;
        }

        public MightyCharacterAction SkillAction
        {
            get{ return m_SkillAction; }
        }

        public int SkillIndex { get { return m_SkillIndex; } }

        /// <summary>
        /// Without a skillIndex argument the index is int.MinValue.
        /// </summary>
        public void Initialize(GameCharacter character, int skillIndex = int.MinValue, OnSkillCooldownProgressChanged onSkillCooldownProgressChanged = null) {
            // The action is initialized before the index and skill callback are stored, so on a
            // first Initialize a cooldown notification raised during this call finds no skill
            // callback yet.
            m_SkillAction.Initialize(character, OnActionCooldownProgressChanged);
            m_SkillIndex = skillIndex;
            m_OnSkillCooldownProgressChanged = onSkillCooldownProgressChanged;
        }

        protected void OnActionCooldownProgressChanged() {
            if (m_OnSkillCooldownProgressChanged != null) {
                m_OnSkillCooldownProgressChanged(m_SkillIndex);
            }
        }

    }
}
