using System;

namespace WelroLor
{
    /// <summary>
    /// Colour data of a card back, one per rarity in MightyCardData.BackCardColors. The code reads
    /// none of its members.
    /// </summary>
    [Serializable]
    public struct BackCardColor
    {
    }
}
