namespace WelroLor
{
    /// <summary>
    /// Cheat commands. MightyCheats keeps one bundle per value, indexed by the value, so
    /// the values run from 0 with no gap.
    /// </summary>
    public enum MightyCheatCode
    {
        UnlockAllCastleAllQuest,
        UnlockAllCastleAllQuestAllDifficulty,
        UnlockAllCastleAllDifficulty,
        Add100StuffsToStash,
        AddAllStuffVisualsToStash,
        UpgradeAllEquippedStuffToMaxPotential,
        AddSmallQuantityOfSoftCurrency,
        AddMediumQuantityOfSoftCurrency,
        AddLargeQuantityOfSoftCurrency,
        AddXLargeQuantityOfSoftCurrency,
        AddSmallQuantityOfHardCurrency,
        AddMediumQuantityOfHardCurrency,
        AddLargeQuantityOfHardCurrency,
        AddSmallQuantityOfRiftCurrency,
        AddMediumQuantityOfRiftCurrency,
        AddLargeQuantityOfRiftCurrency,
        AddSmallQuantityOfExperience,
        AddMediumQuantityOfExperience,
        AddLargeQuantityOfExperience,
        AddLargeRangeOfMaterials,
        CompleteStage,
        CompleteFloor,
        KillFloorEnemies,
        KillPlayer,
        PlayerInvincible,
        SummonInvincible,
        EnemiesInvincible,
        PlayerOneShotAttack,
        SummonOneShotAttack,
        PlayerNoSkillCooldown,
        SummonNoSkillCooldown,
        EnemiesNoSkillCooldown,
        EnemiesNoAttack
    }
}
