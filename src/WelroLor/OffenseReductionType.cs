namespace WelroLor
{
    /// <summary>
    /// How a shield reduces incoming offense.
    /// </summary>
    public enum OffenseReductionType
    {
        DamagePercentage,
        DamageAmount,
        HpPercentage
    }
}
