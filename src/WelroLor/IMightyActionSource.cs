using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Whatever casts an action (a character, a projectile): who it is, which side it is on and
    /// attacks, its current stats, and where its effects start from.
    /// </summary>
    public interface IMightyActionSource
    {
        ushort GetCharacterId();
        TargetableSide GetCharacterSide();
        TargetableSide GetCharacterAttackingSide();
        TargetableSide GetTargetSideFromTargetType(TargetTypes targetType);
        StatsComponent GetCurrentStats();
        Targetable GetTargetable();
        Transform GetTransform();
        Transform GetMainHandTransform();
        AudioComponent GetAudioComponent();
    }
}
