/*
 * Reads gear tuning variables and per-type stat distributions from CSV in the constructor, then
 * derives an item's stats from a target metascore that grows with level. GetItemInfo gets a whole
 * stat budget and per-stat metascore weights for the level from
 * ComputeWantedGlobalStatsStandardAlignment. It scales them by the gear type's distribution, then
 * moves metascore between the offensive and defensive sides according to alignment.
 * GenerateNewGear picks a random matching visual from the stuff database, builds the Gear,
 * prefills its rank from the reward source when there is one, and refreshes its scores. All tuning
 * values are static fields set by the constructor, so every other method relies on it having run.
 */
using System;
using System.Collections.Generic;
using Rendavio;
using WelroLor;
using UnityEngine;
using System.Linq;

public class GearGenerator : Singleton<GearGenerator>
{
    #region Attributes

    /// <summary>
    /// Metascore worth of one point of DPS. With the next three fields it sets the STR and HP unit
    /// weights.
    /// </summary>
    static float m_oneDPSMetavalue;
    static float m_oneToughnessMetavalue;
    static float m_oneSTRDPSvalue;
    static float m_oneHPToughnessValue;
    /// <summary>
    /// With m_levelPerRarities, this sets the span of one quality step: levels per quality =
    /// rarities × levels per rarity.
    /// </summary>
    static int m_numberOfRarities;
    static int m_levelPerRarities;
    /// <summary>
    /// Added to the upgrade factor once per full quality step.
    /// </summary>
    static float m_metascoreQualityJump;
    /// <summary>
    /// Added to the upgrade factor for each level above 1.
    /// </summary>
    static float m_metascoreLevelUpGain;
    /// <summary>
    /// The level at which CHC, CHD, DEF and BLOCK reach their final values.
    /// </summary>
    static int m_levelMax;
    /// <summary>
    /// Upper bound on the alignment shift of the offensive and defensive ratios in GetItemInfo.
    /// </summary>
    static float m_maxAlignmentVariationGap;
    /// <summary>
    /// Per-type multiplier for each of the six stats. Only types up to Shield that have a row in
    /// the gear stats CSV get an entry.
    /// </summary>
    static Dictionary<GearType, StatsComponent> m_gearStatDistribution;
    static Dictionary<GameStats, float> m_initialStats;
    /// <summary>
    /// Holds final values only for the four ratio stats. STR and HP are instead solved from the
    /// target metascore at each level.
    /// </summary>
    static Dictionary<GameStats, float> m_finalStats;
    /// <summary>
    /// Metascores of the initial stats. The level's upgrade factor scales them into targets.
    /// </summary>
    static float m_initialOffensiveMetascore;
    static float m_initialDefensiveMetascore;

    // Maps a gear rank (stars, starting at 1) to the tier of stuff visuals to pick from.
    static byte[] s_rankToTier =
    {
        1, 1, 2, 3, 4
    };

    /// <summary>
    /// Reading must come first, because ComputeDataFromCSVData needs m_initialStats and the
    /// metavalues that it fills.
    /// </summary>
    public GearGenerator()
    {
        ReadDataFromCSVs();
        ComputeDataFromCSVData();
    }
    #endregion

    #region Properties

    public int LevelMax
    {
        get { return m_levelMax; }
    }


    /// <summary>
    /// Static, unlike LevelMax, so it can be read without an instance.
    /// </summary>
    public static int LevelPerRarities
    {
        get { return m_levelPerRarities; }
    }

    #endregion

    #region Metascore / Stats generation

    /// <summary>
    /// Builds the stats an item of this level would have at neutral alignment, then shifts
    /// metascore between the offensive and defensive sides according to alignment, keeping the
    /// total metascore. The stats level is the gear's own unless one is given.
    /// </summary>
    public void GetItemInfo(Gear gear, out float itemMetascore, out StatsComponent itemStats, int? statsLevel = null)
    {
        var level = statsLevel ?? gear.StatsLevel;
        var type = gear.EquipmentType;
        var alignment = gear.Alignment;
        StatsComponent wantedItemGlobalStats;
        StatsComponent statsUnitMetascoreValue;

        // Yields the neutral item's stat points and, for each stat, the metascore that one point
        // is worth.
        ComputeWantedGlobalStatsStandardAlignment(level, out wantedItemGlobalStats,
            out statsUnitMetascoreValue);

        // Types that come before Shield in the enum use their own distribution directly. Shield
        // and any later type take the branch below.
        if (type < GearType.Shield)
        {
            StatsComponent statDistribution = m_gearStatDistribution[type];
            itemStats = wantedItemGlobalStats * statDistribution;
        }
        else
        {
            // A shield gets a OneHandSword share of the budget, plus its own share with the
            // metascore swapped between sides.
            var dpsToughnessShieldRatio = m_gearStatDistribution[GearType.OneHandSword] *
                                          wantedItemGlobalStats;
            var FinalShieldStats = m_gearStatDistribution[GearType.Shield] * wantedItemGlobalStats;
            var FinalshieldToughness = FinalShieldStats * statsUnitMetascoreValue;

            // The constructor order is STR, CHC, CHD, HP, DEF, BLOCK, as in
            // ComputeDataFromCSVData. So the shield's HP, DEF and BLOCK metascore lands in STR,
            // CHC and CHD, and its STR, CHD and CHC metascore lands in HP, DEF and BLOCK.
            var finalShieldAsWeaponStats = new StatsComponent(FinalshieldToughness.HP,
                FinalshieldToughness.DEF, FinalshieldToughness.BLOCK,
                FinalshieldToughness.STR, FinalshieldToughness.CHD, FinalshieldToughness.CHC);

            // Dividing by the unit weights turns the swapped metascore back into points of the
            // receiving stats.
            var convertedShieldStats = finalShieldAsWeaponStats / statsUnitMetascoreValue;

            itemStats = dpsToughnessShieldRatio + convertedShieldStats;

        }
        // From here on the values are in metascore units, where offensive and defensive stats can
        // be compared.
        var itemStatsNormalized = itemStats * statsUnitMetascoreValue;
        float offensiveMetaScore = itemStatsNormalized.OffensiveSum();
        float defensiveMetaScore = itemStatsNormalized.DefensiveSum();
        itemMetascore = itemStatsNormalized.Sum();

        // Example: 60 offensive and 40 defensive out of 100 give ratios of 0.6 and 0.4.
        float offensiveAlignementRatio = offensiveMetaScore / (itemMetascore);
        float defensiveAlignementRatio = defensiveMetaScore / (itemMetascore);

        // Ratio in stats inside same type (offensive VS offensive. defensive VS defensive)
        StatsComponent itemStatsRatio = new StatsComponent();
        // Each stat's share within its own side is kept, so the side totals can change while the
        // mix inside each side stays the same.
        itemStatsRatio.STR = itemStatsNormalized.STR / offensiveMetaScore;
        itemStatsRatio.CHC = itemStatsNormalized.CHC / offensiveMetaScore;
        itemStatsRatio.CHD = itemStatsNormalized.CHD / offensiveMetaScore;
        itemStatsRatio.HP = itemStatsNormalized.HP / defensiveMetaScore;
        itemStatsRatio.DEF = itemStatsNormalized.DEF / defensiveMetaScore;
        itemStatsRatio.BLOCK = itemStatsNormalized.BLOCK / defensiveMetaScore;

        // The cap of twice each ratio keeps both ratios at or above 0 for alignment in 0..1. With
        // ratios 0.6/0.4 and a CSV gap of 0.5, the gap is min(1.2, 0.8, 0.5) = 0.5.
        float realAlignementGap = Mathf.Min(
            new float[] { offensiveAlignementRatio * 2, defensiveAlignementRatio * 2, m_maxAlignmentVariationGap });
        // Alignment below 0.5 moves metascore to offense, and above 0.5 to defense. The same
        // amount leaves the other side, so the total holds. Example: alignment 0.1 with gap 0.5
        // moves 0.2, giving 0.8 and 0.2.
        offensiveAlignementRatio += (0.5f - alignment) * realAlignementGap;
        defensiveAlignementRatio -= (0.5f - alignment) * realAlignementGap;

        offensiveMetaScore = offensiveAlignementRatio * (itemMetascore);
        defensiveMetaScore = defensiveAlignementRatio * (itemMetascore);

        // Each stat gets its kept in-side share of its side's new total.
        itemStatsNormalized.STR = itemStatsRatio.STR * offensiveMetaScore;
        itemStatsNormalized.CHC = itemStatsRatio.CHC * offensiveMetaScore;
        itemStatsNormalized.CHD = itemStatsRatio.CHD * offensiveMetaScore;

        itemStatsNormalized.HP = itemStatsRatio.HP * defensiveMetaScore;
        itemStatsNormalized.DEF = itemStatsRatio.DEF * defensiveMetaScore;
        itemStatsNormalized.BLOCK = itemStatsRatio.BLOCK * defensiveMetaScore;

        // itemMetascore keeps the total from before the shift, which the shift does not change.
        itemStats = itemStatsNormalized / statsUnitMetascoreValue;
    }

    /// <summary>
    /// Generates a new instance of the Gear class from a drop, with a random alignment and a random matching visual.
    /// RS null -> No post generation process is applied.
    /// RS not null -> The post generation process (stars prefill) is applied based on RS.
    /// </summary>
    /// <param name="drop"></param>
    /// <param name="rng"></param>
    /// <param name="newVisual"></param>
    /// <param name="rewardSource"></param>
    /// <returns>new Gear</returns>
    public Gear GenerateNewGear(GearDrop drop, System.Random rng,
        out StuffVisual newVisual, RewardSource rewardSource)
    {
        // Ranks start at 1. The visual lookup indexes the rank table with RankLevelMax - 1.
        if (drop.RankLevelMax < 1)
            throw new ArgumentOutOfRangeException("rankLevelMax must be >= 1");

        // The visual is picked before the gear is built so that its Guid can be stored on it. This
        // also draws from rng before the alignment does, so with a seeded rng the call order
        // decides which values each draw gets.
        newVisual = GetRandomVisual(drop.GearType, drop.RankLevelMax, drop.Element, rewardSource, rng);

        // Alignment is uniform in [0, 1) from NextDouble.
        Gear newGear = GenerateNewGear((float)rng.NextDouble(), drop.RankLevelMax, drop.AffixLevelMax,
            drop.GearType, newVisual.Guid, drop.Element);

        // Non-critical error handling.
        if (null == rewardSource)
        {
            // A missing reward source is only logged. The gear is still scored and returned, just
            // without rank prefill.
            Debug.LogWarning("RewardSource not set! Cannot apply PostGearGenerationProcess.");
        }
        else
        {
            PostGearGenerationProcess(newGear, ref rewardSource.m_postGearGenerationProcessParameters);
        }

        // Update scores.
        newGear.UpdateGearScores();

        return newGear;
    }

    /// <summary>
    /// Creates a new Gear instance without setting any random data (rank, affixes).
    /// </summary>
    /// <param name="alignment"></param>
    /// <param name="rankMax"></param>
    /// <param name="affixLevelMax"></param>
    /// <param name="gearType"></param>
    /// <param name="visualGuid"></param>
    /// <returns></returns>
    public static Gear GenerateNewGear(float alignment, byte rankMax, byte affixLevelMax,
        GearType gearType, string visualGuid, GearElement gearElement)
    {
        // Sets only the given fields. Rank level and stats level keep whatever a new Gear starts
        // with.
        Gear newGear = new Gear()
        {
            RankLevelMax = rankMax,
            AffixLevelMax = affixLevelMax,
            EquipmentType = gearType,
            Alignment = alignment,
            VisualGUID = visualGuid,
            Element = gearElement,
        };

        return newGear;
    }
    /// <summary>
    /// Returns the smaller of rankLevelMax × PercentageMin / 100 rounded up and rankLevelMax ×
    /// PercentageCap / 100 rounded down. Example: max 5, min 50 and cap 40 give ceil(2.5) = 3 and
    /// floor(2.0) = 2, so the result is 2.
    /// </summary>
    public static byte ComputePrefilledRankLevel(ref PostGearGenerationProcessParameters postGearGenerationProcessParameters
                                                , byte rankLevelMax)
    {
        byte rankLevelMin = (byte)Mathf.CeilToInt(rankLevelMax * postGearGenerationProcessParameters.m_starsPrefillParameters.PercentageMin * 0.01f);
        byte rankLevelCap = (byte)Mathf.FloorToInt(rankLevelMax * postGearGenerationProcessParameters.m_starsPrefillParameters.PercentageCap * 0.01f);

        return System.Math.Min(rankLevelMin, rankLevelCap);
    }

    /// <summary>
    /// Applies all the post generation gear adjustments that may be needed for some sources of randomness.
    /// </summary>
    /// <param name="gear"></param>
    private void PostGearGenerationProcess(Gear gear, ref PostGearGenerationProcessParameters postGearGenerationProcessParameters)
    {
        // Prefill stars.
        byte rankLevel = ComputePrefilledRankLevel(ref postGearGenerationProcessParameters, gear.RankLevelMax);
        // Overwrites any rank level already on the gear.
        gear.RankLevel = rankLevel;
    }




    // ### RNG Distribution Functions ###

    /// <summary>
    /// Gets the identifiers of all the stuff visuals matching the given parameters, or null if none matches.
    /// </summary>
    /// <param name="gearType"></param>
    /// <param name="rankMax"></param>
    /// <param name="element"></param>
    /// <param name="rewardSource"></param>
    /// <returns></returns>
    public List<string> GetStuffVisualGUIDsInRange(GearType gearType, byte rankMax, GearElement element, RewardSource rewardSource)
    {
        List<string> outputList = new List<string>();

        // The tier lookup below only accepts rankMax 1 to 5, the length of s_rankToTier. Any other
        // value throws IndexOutOfRangeException.
        MightyStuffDataDictionary database = MightyDatabase<GearType, StuffVisual, MightyStuffDataDictionary>.GetAsset(gearType, "Data/StuffDatabase");

        // Stuff Data tiers are not the same as RankMax number, so we need to correctly convert to its number
        byte tier = s_rankToTier[rankMax - 1];


        foreach (KeyValuePair<string, MightyStuffData> pair in database)
        {
            MightyStuffData stuff = pair.Value;

            // Visuals are filtered by tier, element and reward source, not by rank directly.
            if (stuff.Matches(tier, element, rewardSource))
            {
                outputList.Add(pair.Key); // pair.Key is Guid of *stuff*
            }
        }

        // Returns null, not an empty list, when nothing matches, after logging the gear type,
        // rank, tier and element.
        if (outputList.Count == 0)
        {
            Debug.LogWarningFormat("No visual found for gear type {0}, rank {1} (tier {2}) and element {3}",
                gearType, rankMax, tier, element);
            return null;
        }

        return outputList;
    }

    public StuffVisual GetStuffVisualFromGUID(string guid)
    {
		// The explicit cast throws InvalidCastException if the asset under that Guid is not a
		// StuffVisual.
		StuffVisual visual = (StuffVisual)MightyDatabase<string, string, MightyScriptableObject>.GetAsset(guid, "Data/AssetDatabase");
		return visual;
    }

    /// <summary>
    /// Returns a stuff visual randomly.
    /// </summary>
    /// <returns></returns>
    private StuffVisual GetRandomVisual(GearType gearType, byte rankMax, GearElement element, RewardSource rewardSource, System.Random rng)
    {
        List<string> matchingGuids = GetStuffVisualGUIDsInRange(gearType, rankMax, element, rewardSource);

        // Pick one random visual
        int index = rng.Next(matchingGuids.Count);
        // rng.Next(count) returns 0 to count-1, so every matching visual is equally likely.
        var guid = matchingGuids[index];

        if (guid == null)
            throw new ArgumentNullException("Guid",
                string.Format("No visual found for gear type {0}, rank {1} and element {2}", gearType, rankMax, element));

        return GetStuffVisualFromGUID(guid);
    }
    #endregion
    /// <summary>
    /// Both scores scale one derived figure by its CSV metavalue. This puts them in the same units
    /// as the unit weights built in ComputeWantedGlobalStatsStandardAlignment.
    /// </summary>
    public static float ComputeOffensiveMetascore(StatsComponent stats)
    {
        return stats.ComputeDPS() * m_oneDPSMetavalue;
    }
    public static float ComputeDefensiveMetascore(StatsComponent stats)
    {

        return stats.ComputeToughness() * m_oneToughnessMetavalue;

    }

    #region Data computations

    /// <summary>
    /// Every variable name read below must be in the variables CSV, or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    void ReadDataFromCSVs()
    {
        // Variables
        List<string[]> data = CSVParser.ParseCSVFileToStringArray(MightyGlobalData.Instance.GearVariables);
        Dictionary<string, float> variablesDictionary = new Dictionary<string, float>();
        // Starts at row 1 to skip the header row. A duplicate variable name makes Add throw.
        for (int i = 1; i < data.Count; ++i)
        {
            variablesDictionary.Add(data[i][0], CSVParser.ConvertToFloat(data[i][1]));
        }

        m_oneDPSMetavalue = variablesDictionary["One_DPS_MetaValue"];
        m_oneToughnessMetavalue = variablesDictionary["One_Toughness_MetaValue"];
        m_oneSTRDPSvalue = variablesDictionary["One_STR_DPSValue"];
        m_oneHPToughnessValue = variablesDictionary["One_HP_ToughnessValue"];
        // Counts are stored as floats in the CSV and truncated to int here.
        m_numberOfRarities = (int)variablesDictionary["NumberOfRarities"];
        m_levelPerRarities = (int)variablesDictionary["ItemLevelsPerRarity"];
        m_levelMax = (int)variablesDictionary["LevelMax"];
        m_metascoreQualityJump = variablesDictionary["QualityJump"];
        m_metascoreLevelUpGain = variablesDictionary["LevelUpGain"];
        m_maxAlignmentVariationGap = variablesDictionary["MAX_AlignementVariationGap"];

        // stats
        m_initialStats = new Dictionary<GameStats, float>();
        m_initialStats.Add(GameStats.STR, variablesDictionary["InitialSTR"]);
        m_initialStats.Add(GameStats.CHC, variablesDictionary["InitialCHC"]);
        m_initialStats.Add(GameStats.CHD, variablesDictionary["InitialCHD"]);
        m_initialStats.Add(GameStats.HP, variablesDictionary["InitialHP"]);
        m_initialStats.Add(GameStats.DEF, variablesDictionary["InitialDEF"]);
        m_initialStats.Add(GameStats.BLOCK, variablesDictionary["InitialBLOCK"]);

        m_finalStats = new Dictionary<GameStats, float>();
        m_finalStats.Add(GameStats.CHC, variablesDictionary["FinalCHC"]);
        m_finalStats.Add(GameStats.CHD, variablesDictionary["FinalCHD"]);
        m_finalStats.Add(GameStats.DEF, variablesDictionary["FinalDEF"]);
        m_finalStats.Add(GameStats.BLOCK, variablesDictionary["FinalBLOCK"]);

        Dictionary<string, Dictionary<string, float>> gearStatsDatas =
            CSVParser.ParseCSVFileToStringDictionary<float>(MightyGlobalData.Instance.GearStats, CSVParser.ConvertToFloat);

        m_gearStatDistribution = new Dictionary<GearType, StatsComponent>();
        // Goes through every GearType but keeps only those up to Shield that have a row.
        // GetItemInfo throws KeyNotFoundException for a type left out here.
        foreach (GearType type in Enum.GetValues(typeof(GearType)))
        {
            if (type <= GearType.Shield)
            {
                string gearKey = Enum.GetName(typeof(GearType), type);
                if (gearStatsDatas.ContainsKey(gearKey))
                {
                    m_gearStatDistribution[type] = new StatsComponent();
                    // Treats GameStats values 0 to 5 as the six stats. Each one needs a column
                    // named exactly after its enum name.
                    for (int i = 0; i < 6; ++i)
                    {
                        GameStats stat = (GameStats)i;
                        string statKey = Enum.GetName(typeof(GameStats), stat);
                        m_gearStatDistribution[type].SetStatFromName(statKey, gearStatsDatas[gearKey][statKey]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps level 1 to 0 and m_levelMax to 1 linearly. With LevelMax 50, level 25 gives 24/49 ≈
    /// 0.49.
    /// </summary>
    float GetProgressionIndexFromLevel(int level)
    {
        return (float)(level - 1) / (float)(m_levelMax - 1);
    }
    /// <summary>
    /// The multiplier is 1, plus one quality jump per full quality step, plus a linear per-level
    /// gain. The division inside Floor is integer division, so it already truncates. Example: 3
    /// rarities × 10 levels, jump 0.5 and gain 0.02 at level 31 give 1 + 1·0.5 + 30·0.02 = 2.1.
    /// </summary>
    float GetUpgradeFactorFromLevel(int level)
    {
        return 1.0f + Mathf.Floor((float)((level - 1) / (m_numberOfRarities * m_levelPerRarities))) * m_metascoreQualityJump + (level - 1) * m_metascoreLevelUpGain;
    }

    [ObsoleteAttribute("New Item System will remove this function!")]
    public int GetUpgradeLevelFromQualityAndRarity(int quality, int rarity)
    {
        // Example: quality 1 and rarity 1 with 3 rarities of 10 levels each give 1 + 30 + 10 = 41.
        return 1 + quality * m_numberOfRarities * m_levelPerRarities + rarity * m_levelPerRarities;
    }

    [ObsoleteAttribute("New Item System will remove this function!")]
    public int GetQualityFromUpgradeLevel(int upgradeLevel)
    {
        // Level 45 with 3 rarities of 10 levels gives floor(44 / 30) = 1.
        return (int)Mathf.Floor((float)(upgradeLevel - 1) / (float)(m_numberOfRarities * m_levelPerRarities));
    }

    [ObsoleteAttribute("New Item System will remove this function!")]
    public int GetRarityFromUpgradeLevel(int upgradeLevel)
    {
        var rarityStep = Mathf.Floor((float)(upgradeLevel - 1) / (float)(m_levelPerRarities));
        // Takes the rarity step modulo the rarity count. Level 45 gives step floor(44 / 10) = 4,
        // and 4 - floor(4/3)·3 = 1.
        return (int)(rarityStep - Mathf.Floor(rarityStep / m_numberOfRarities) * m_numberOfRarities);
    }

    /// <summary>
    /// Needs m_initialStats and the metavalues, so it must run after ReadDataFromCSVs.
    /// </summary>
    void ComputeDataFromCSVData()
    {
        StatsComponent initialRPGstat = new StatsComponent(m_initialStats[GameStats.STR],
            m_initialStats[GameStats.CHC], m_initialStats[GameStats.CHD],
            m_initialStats[GameStats.HP],
            m_initialStats[GameStats.DEF], m_initialStats[GameStats.BLOCK]);

        m_initialOffensiveMetascore = ComputeOffensiveMetascore(initialRPGstat);
        m_initialDefensiveMetascore = ComputeDefensiveMetascore(initialRPGstat);
    }

    /// <summary>
    /// The target grows from the level-1 metascore by the level's upgrade factor.
    /// </summary>
    float ComputeWantedGlobalOffensiveMetascoreStandardAlignment(int level)
    {
        return m_initialOffensiveMetascore * GetUpgradeFactorFromLevel(level);
    }
    float ComputeWantedGlobalDefensiveMetascoreStandardAlignment(int level)
    {
        return m_initialDefensiveMetascore * GetUpgradeFactorFromLevel(level);
    }

    // total le stat sur lesquelles les formules à la con s'appliquent selon l'alignement fixe
    void ComputeWantedGlobalStatsStandardAlignment(int level, out StatsComponent stats,
        out StatsComponent statsUnitMetascoreValue)
    {
        // CHC, CHD, DEF and BLOCK move linearly from their initial to their final values. STR and
        // HP are then solved so that offense and defense hit this level's target metascores.
        float offensiveMetascore = ComputeWantedGlobalOffensiveMetascoreStandardAlignment(level);
        float defensiveMetascore = ComputeWantedGlobalDefensiveMetascoreStandardAlignment(level);
        float progressionIndex = GetProgressionIndexFromLevel(level);

        // unit value
        statsUnitMetascoreValue = new StatsComponent();
        // The STR and HP unit weights are fixed. The other four are fitted below for this level.
        statsUnitMetascoreValue.STR = m_oneSTRDPSvalue * m_oneDPSMetavalue;
        statsUnitMetascoreValue.HP = m_oneHPToughnessValue * m_oneToughnessMetavalue;

        // stats value
        stats = new StatsComponent();

        // Critical
        stats.CHC = m_initialStats[GameStats.CHC] + progressionIndex * (m_finalStats[GameStats.CHC] - m_initialStats[GameStats.CHC]);
        stats.CHD = m_initialStats[GameStats.CHD] + progressionIndex * (m_finalStats[GameStats.CHD] - m_initialStats[GameStats.CHD]);
        // Solves target = STR · unitSTR · (1 + CHC·CHD) for STR.
        stats.STR = offensiveMetascore / (statsUnitMetascoreValue.STR * (1 + stats.CHC * stats.CHD));

        // Defensive
        stats.DEF = m_initialStats[GameStats.DEF] + progressionIndex * (m_finalStats[GameStats.DEF] - m_initialStats[GameStats.DEF]);
        stats.BLOCK = m_initialStats[GameStats.BLOCK] + progressionIndex * (m_finalStats[GameStats.BLOCK] - m_initialStats[GameStats.BLOCK]);
        // Solves target = HP · unitHP / ((1 - DEF)(1 - BLOCK)) for HP. DEF and BLOCK must stay
        // below 1 for this to be finite.
        stats.HP = defensiveMetascore / (statsUnitMetascoreValue.HP * ((1.0f) / ((1.0f - stats.DEF) * (1.0f - stats.BLOCK))));

        // reconstitution unit stat value by method / division
        statsUnitMetascoreValue.CHC = (offensiveMetascore - (stats.STR * statsUnitMetascoreValue.STR)) / (2 * stats.CHC);
        statsUnitMetascoreValue.CHD = statsUnitMetascoreValue.CHC * (stats.CHC / stats.CHD);
        // DEF and BLOCK share one weight, so the defensive remainder splits in proportion to their
        // values rather than evenly.
        statsUnitMetascoreValue.DEF = (defensiveMetascore - (stats.HP * statsUnitMetascoreValue.HP)) / (stats.DEF + stats.BLOCK);
        statsUnitMetascoreValue.BLOCK = statsUnitMetascoreValue.DEF;
    }

    #endregion
}
