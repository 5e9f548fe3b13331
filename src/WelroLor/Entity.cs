namespace WelroLor
{
    /// <summary>
    /// Character-wide indices: SkillIndex is the slot of a skill in the player's equipped skills.
    /// </summary>
    public class Entity
    {
        public enum SkillIndex
        {
            CHARGE_SKILL = 0,
            SPELL_SKILL = 1,
        }
    }
}
