/*
 * Snapshot of a player's equipped gear and skills. Both arrays are cloned shallowly, so replacing
 * entries in the source arrays later leaves this snapshot unchanged.
 */
namespace WelroLor
{
    public class WelroLorPlayerInfo
    {
        public Gear[] EquippedStuff;
        public SkillData[] EquippedSkills;

        public WelroLorPlayerInfo() { }

        public WelroLorPlayerInfo( Gear[] equippedStuff )
        {
            EquippedStuff = (Gear[])equippedStuff.Clone();
            EquippedSkills = new SkillData[0];
        }

        public void UpdateGamePlayerInfo( MightyPlayerProfile playerProfile )
        {
            playerProfile.Stash.CloneEquippedStuff( out EquippedStuff );
            EquippedSkills = (SkillData[])playerProfile.EquippedSkills.Clone();
        }
    }
}
