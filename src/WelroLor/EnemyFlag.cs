namespace WelroLor
{
    /// <summary>
    /// Tag of an enemy (EnemyData.m_EnemyFlags, StoryObjective.m_enemyFlags). The code names
    /// no value; the data assets carry the numbers.
    /// </summary>
    public enum EnemyFlag
    {
    }
}
