/*
 * Loads gear progression tables from five CSV assets and answers stats, level, cost and fuse
 * questions about gear. Construction calls Reset, which fills the singleton from the CSVs held by
 * MightyGlobalData through nested loader classes. It then runs _Initialize to derive cumulative
 * bonus rows and per-rank level ranges. The static helpers read these derived arrays through the
 * singleton instance, so Reset or Initialize must run again after the raw tables change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class FusePointsConversionDictionary : Dictionary< FusePointsConversionDictionaryKey, byte >
    {
        public FusePointsConversionDictionary() { }
        public FusePointsConversionDictionary( int capacity ) : base( capacity ) { }

        /// <summary>
        /// Builds a key from the gear's three levels. A combination missing from the table throws
        /// ArgumentOutOfRangeException instead of returning zero, so every gear state that can be
        /// fused needs a CSV row.
        /// </summary>
        public byte GetFusePoints( Gear gear )
        {
            FusePointsConversionDictionaryKey key = new FusePointsConversionDictionaryKey()
            {
                AffixLevel = gear.AffixLevel,
                RankLevel = gear.RankLevel,
                RankLevelMax = gear.RankLevelMax,
            };

            byte fusePoints;
            if( false == TryGetValue( key, out fusePoints ) )
            {
                throw new ArgumentOutOfRangeException( string.Format( "No entry for Affix level {0}, Rank level {1} and Rank level max {2}!"
                    , key.AffixLevel, key.RankLevel, key.RankLevelMax
                    ));
            }

            return fusePoints;
        }

        /// <summary>
        /// Parameters come in the order rank maximum, rank, affix, which differs from the CSV
        /// column order. An existing key is overwritten, so with duplicate CSV rows the last one
        /// wins.
        /// </summary>
        public void SetFusePoints( byte RankLevelMax, byte RankLevel, byte AffixLevel, byte fusePoints )
        {
            FusePointsConversionDictionaryKey key = new FusePointsConversionDictionaryKey()
            {
                AffixLevel = AffixLevel,
                RankLevel = RankLevel,
                RankLevelMax = RankLevelMax,
            };

            if( false == ContainsKey( key ) )
            {
                Add( key, fusePoints );
            }
            else
            {
                this[key] = fusePoints;
            }
        }
    }

    public class GearSystemData : Singleton<GearSystemData>
    {
        /// <summary>
        /// Upgrade count per rank as read from the CSV. Index 0 is a placeholder rank, so the
        /// length minus one is the highest rank.
        /// </summary>
        public ushort[] UpgradesPerRank;
        public byte BestAvailableRank;
        /// <summary>
        /// Zero means the best available rank has no upgrades of its own. A nonzero value raises
        /// BestRankMax by one rank and caps the upgrade level at this value minus one.
        /// </summary>
        public ushort MaximumUpgradeAtBestAvailableRank;

        static GearTypeNameDictionary s_gearTypeNameDictionary;

        /// <summary>
        /// Per-rank, per-affix-level increments as written in the CSV, with one more row than
        /// UpgradesPerRank has entries. _Initialize turns a copy of it into running totals.
        /// </summary>
        public short[,] RawBonusLevelPerAffixLevel;

        public byte BestRankMax;
        public byte AffixLevelMax;

        byte MaxRank;
        /// <summary>
        /// Cumulative form of RawBonusLevelPerAffixLevel: each row from 1 to MaxRank holds the sum
        /// of all raw rows up to and including it.
        /// </summary>
        short[,] BonusLevelPerAffixLevel;


        /// <summary>
        /// Starting upgrade level of each rank, with one extra slot for MaxRank.
        /// </summary>
        ushort[] MinLevelPerRank;
        /// <summary>
        /// Last upgrade level of each rank below MaxRank.
        /// </summary>
        ushort[] MaxLevelPerRank;

        /// <summary>
        /// Indexed [affix level maximum, overall upgrade level] because the loader transposes the
        /// CSV.
        /// </summary>
        uint[,] GearUpgradeCosts;
        /// <summary>
        /// Indexed [element, rank index]. Slots for ranks whose CSV row lists no materials keep
        /// their default value.
        /// </summary>
        GearRankUpRecipe[,] GearRankUpRecipes;
        FuseRequirementsDictionary GearFuseRequirements;
        FusePointsConversionDictionary GearFusePointsConversion;

        public GearSystemData()
        {
            Reset();
        }

        /// <summary>
        /// Fills display names keyed by the int value of each GearType. A type not listed here has
        /// no name entry.
        /// </summary>
        static GearSystemData()
        {
            GearTypeNameDictionary gearTypeNameDictionary = new GearTypeNameDictionary();
            gearTypeNameDictionary.Add( (int)GearType.Boots, "Boots" );
            gearTypeNameDictionary.Add( (int)GearType.Chest, "Chest" );
            gearTypeNameDictionary.Add( (int)GearType.Gauntlets, "Gauntlets" );
            gearTypeNameDictionary.Add( (int)GearType.Helmet, "Helmet" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandAxe, "One-hand Axe" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandHammer, "One-hand Hammer" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandSpear, "One-hand Spear" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandStaff, "One-hand Staff" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandSword, "One-hand Sword" );
            gearTypeNameDictionary.Add( (int)GearType.OneHandWand, "One-hand Wand" );
            gearTypeNameDictionary.Add( (int)GearType.Pants, "Pants" );
            gearTypeNameDictionary.Add( (int)GearType.Shield, "Shield" );
            gearTypeNameDictionary.Add( (int)GearType.Shoulder, "Shoulder" );
            gearTypeNameDictionary.Add( (int)GearType.TwoHandsHammer, "Two-hands Hammer" );
            s_gearTypeNameDictionary = gearTypeNameDictionary;
        }

        public static GearTypeNameDictionary GearTypeNameDictionary
        {
            get { return s_gearTypeNameDictionary; }
        }

        public void LoadGearUpgradesFromCSV( TextAsset csvFile )
        {
            GearUpgradesCSVLoader.LoadCSV( csvFile, this );
        }

        public void LoadGearUpgradeCostsFromCSV( TextAsset csvFile )
        {
            GearUpgradeCosts = GearUpgradeCostsCSVLoader.LoadCSV( csvFile );
        }

        public void LoadGearRankUpRecipesFromCSV( TextAsset csvFile )
        {
            GearRankUpRecipes = GearRankUpRecipesCSVLoader.LoadCSV( csvFile, this );
        }

        public void LoadGearFuseRequirementsFromCSV( TextAsset csvFile )
        {
            GearFuseRequirements = GearFuseRequirementsCSVLoader.LoadCSV( csvFile, this );
        }

        public void LoadGearFusePointsConversionFromCSV( TextAsset csvFile )
        {
            GearFusePointsConversion = GearFusePointsConversionCSVLoader.LoadCSV( csvFile, this );
        }

        /// <summary>
        /// The upgrades CSV is loaded first because the recipe loader sizes its array from
        /// BestAvailableRank and both fuse loaders read AffixLevelMax. The derived tables are
        /// rebuilt only after all five loads.
        /// </summary>
        public void Reset()
        {
            LoadGearUpgradesFromCSV( MightyGlobalData.Instance.GearUpgrades );
            LoadGearUpgradeCostsFromCSV( MightyGlobalData.Instance.GearUpgradeCostsSC );
            LoadGearRankUpRecipesFromCSV( MightyGlobalData.Instance.GearRankUpRecipes );
            LoadGearFuseRequirementsFromCSV( MightyGlobalData.Instance.GearFuseRequirements );
            LoadGearFusePointsConversionFromCSV( MightyGlobalData.Instance.GearFusePointsConversion );

            _Initialize();
        }

        /// <summary>
        /// Rebuilds the derived tables from the current raw fields without reloading any CSV.
        /// </summary>
        public static void Initialize()
        {
            Instance._Initialize();
        }

        void _Initialize()
        {
            MaxRank = (byte)( UpgradesPerRank.Length - 1 ); //there is a "null" rank at the beginning
            MinLevelPerRank = new ushort[ MaxRank + 1 ];
            MaxLevelPerRank = new ushort[ MaxRank ];

            // Example: BestAvailableRank 3 with MaximumUpgradeAtBestAvailableRank 5 gives 4, and
            // Math.Min keeps that no higher than MaxRank. With the maximum at 0 the value stays 3.
            BestRankMax = MaximumUpgradeAtBestAvailableRank > 0 ? (byte)( BestAvailableRank + 1 ) : BestAvailableRank;
            BestRankMax = Math.Min( BestRankMax, MaxRank );

            // Works on a clone so the raw table keeps its per-rank increments. A later _Initialize
            // call then starts from the raw values instead of adding the totals a second time.
            BonusLevelPerAffixLevel = (short[,])RawBonusLevelPerAffixLevel.Clone();

            //RawBonusLevelPerAffixLevel contains values instead of eventually consolidated values. This operation allows to compute real bonus value instead
            for( int rank = 1; rank <= MaxRank; ++rank )
            {
                for( int affixLevel = 0; affixLevel <= AffixLevelMax; ++affixLevel )
                {
                    // Running total down each affix column: raw values 2, 3 and 5 for ranks 0, 1
                    // and 2 become 2, 5 and 10.
                    BonusLevelPerAffixLevel[ rank, affixLevel ] += BonusLevelPerAffixLevel[ rank - 1, affixLevel ];
                }
            }

            MinLevelPerRank[ 0 ] = 1; //UpgradesPerRank[0] is null, so no keep this state, which makes it inaccessible anyway
            MaxLevelPerRank[ 0 ] = (ushort)( UpgradesPerRank[ 0 ] - 1 ); //first element is null, ignore it
            // From rank 2 on, each rank starts at the previous rank's last level. Example with
            // UpgradesPerRank {1, 10, 20, 30}: MinLevelPerRank becomes {1, 1, 10, 30} and
            // MaxLevelPerRank {0, 10, 29}.
            for( int i = 1; i < MaxRank; ++i )
            {
                MinLevelPerRank[ i ] = (ushort)( MinLevelPerRank[ i - 1 ] + UpgradesPerRank[ i - 1 ] - 1 );
                MaxLevelPerRank[ i ] = (ushort)( MinLevelPerRank[ i ] + UpgradesPerRank[ i ] - 1 );
            }

            // The top rank has no MaxLevelPerRank slot. Its start is one past the previous rank's
            // start plus span, so 10 + 20 = 30 in the example above.
            MinLevelPerRank[ MaxRank ] = (ushort)( MinLevelPerRank[ MaxRank - 1 ] + UpgradesPerRank[ MaxRank - 1 ] );
        }

        public static bool IsAttachmentSlot( GearSlot slot )
        {
            return slot == GearSlot.MainHand || slot == GearSlot.OffHand;
        }

        /// <summary>
        /// Gives the stats level of a gear fully upgraded within its rank cap. At BestRankMax with
        /// a nonzero upgrade cap, the result is computed as the rank below at that cap minus one.
        /// At BestRankMax with a zero cap, the upgrade level stays 0. Any other rank uses its last
        /// upgrade, UpgradesPerRank[rank] minus one. A rank below 1 throws.
        /// </summary>
        public static int ComputePotentialStatsLevel( byte rankLevelMax, byte affixLevelMax )
        {
            if( rankLevelMax < 1 )
            {
                throw new ArgumentOutOfRangeException( "rankLevelMax must be >= 1" );
            }

            ushort upgradeLevel = 0;
            if( rankLevelMax == Singleton<GearSystemData>.Instance.BestRankMax )
            {
                if( Singleton<GearSystemData>.Instance.MaximumUpgradeAtBestAvailableRank != 0 )
                {
                    upgradeLevel = (ushort)( Singleton<GearSystemData>.Instance.MaximumUpgradeAtBestAvailableRank - 1 );
                    --rankLevelMax;
                }
            }
            else
            {
                upgradeLevel = (ushort)( Singleton<GearSystemData>.Instance.UpgradesPerRank[ rankLevelMax ] - 1 );
            }

            return ComputeStatsLevel( rankLevelMax, upgradeLevel, affixLevelMax );
        }

        public static int ComputeStatsLevel( byte rankLevel, ushort upgradeLevel, byte affixLevelMax )
        {
            return Singleton<GearSystemData>.Instance._ComputeStatsLevel( rankLevel, upgradeLevel, affixLevelMax );
        }

        /// <summary>
        /// At MaxRank the start is one past the last level of the rank below. Elsewhere it is read
        /// from MinLevelPerRank. With {1, 10, 20, 30}, rank 3 gives 30 and rank 2 gives 10.
        /// </summary>
        public static ushort GetUpgradeLevelMin( byte rankLevel )
        {
            ushort upgradeLevelMin = 0;

            if( rankLevel == Singleton<GearSystemData>.Instance.MaxRank )
            {
                upgradeLevelMin = (ushort)( Singleton<GearSystemData>.Instance.MaxLevelPerRank[ Singleton<GearSystemData>.Instance.MaxRank - 1 ] + 1 );
            }
            else
            {
                upgradeLevelMin = Singleton<GearSystemData>.Instance.MinLevelPerRank[ rankLevel ];
            }

            return upgradeLevelMin;
        }

        /// <summary>
        /// Adds the cumulative affix bonus for the rank, the upgrade level and the rank's starting
        /// level. Example with the tables above and a bonus of 10: rank 2 at upgrade 5 gives 10 + 5
        /// + 10 = 25.
        /// </summary>
        private int _ComputeStatsLevel( byte rankLevel, ushort upgradeLevel, byte affixLevelMax )
        {
            ushort upgradeLevelMin = GetUpgradeLevelMin( rankLevel );
            short bonusLevel = BonusLevelPerAffixLevel[ rankLevel, affixLevelMax ];

            return bonusLevel + upgradeLevel + upgradeLevelMin;
        }

        public static void UpgradeGearToBestOverallStatsLevel( ref Gear gear )
        {
            Singleton<GearSystemData>.Instance._UpgradeGearToBestOverallStatsLevel( ref gear );
        }

        /// <summary>
        /// UpgradeLevel is computed from the RankLevel assigned just before it, and AffixLevel
        /// copies the AffixLevelMax assigned just before it, so these assignments must keep their
        /// order.
        /// </summary>
        void _UpgradeGearToBestOverallStatsLevel( ref Gear gear )
        {
            gear.RankLevelMax = BestRankMax;
            gear.RankLevel = gear.GetBestRankUpLevel();
            gear.UpgradeLevel = GetMaxUpgrade( gear.RankLevel );
            gear.AffixLevelMax = AffixLevelMax;
            gear.AffixLevel = gear.AffixLevelMax;
        }

        /// <summary>
        /// Stats level of a gear at BestAvailableRank with its maximum upgrade and the highest
        /// affix level.
        /// </summary>
        public static int BestOverallStatsLevel
        {
            get
            {
                var data = Singleton<GearSystemData>.Instance;
                return data._ComputeStatsLevel( data.BestAvailableRank, GetMaxUpgrade( data.BestAvailableRank ), data.AffixLevelMax );
            }
        }

        public static ushort GetMaxUpgrade( byte rankLevel )
        {
            return Singleton<GearSystemData>.Instance._GetMaxUpgrade( rankLevel );
        }

        /// <summary>
        /// BestAvailableRank is checked first, so its cap overrides the table entry. Example:
        /// UpgradesPerRank[2] = 20 gives 19, and a rank past the end of the table gives 0.
        /// </summary>
        ushort _GetMaxUpgrade( byte rankLevel )
        {
            if( rankLevel == BestAvailableRank )
            {
                if( MaximumUpgradeAtBestAvailableRank == 0 )
                {
                    return MaximumUpgradeAtBestAvailableRank;
                }
                else
                {
                    return (ushort)( MaximumUpgradeAtBestAvailableRank - 1 );
                }
            }
            else if( rankLevel >= UpgradesPerRank.Length )
            {
                return 0;
            }
            else
            {
                return (ushort)( UpgradesPerRank[ rankLevel ] - 1 );
            }
        }

        public static GearPlaystyle GetPlaystyleFromGearType( GearType gearType )
        {
            switch( gearType )
            {
                case GearType.OneHandSword:
                case GearType.OneHandHammer:
                case GearType.OneHandAxe:
                    return GearPlaystyle.OneHandSlash;
                case GearType.OneHandSpear:
                    return GearPlaystyle.OneHandThrust;
                case GearType.OneHandStaff:
                case GearType.OneHandWand:
                    return GearPlaystyle.OneHandCast;
                case GearType.TwoHandsHammer:
                    return GearPlaystyle.TwoHands;
                default:
                    // Armour and shields have no playstyle, so callers must pass weapon types
                    // only.
                    throw new InvalidOperationException( gearType + " is not a weapon!" );
            }
        }

        public static GearSlot GetSlotFromGearType( GearType gearType )
        {
            switch( gearType )
            {
                case GearType.Helmet:
                    return GearSlot.Helmet;
                case GearType.Shoulder:
                    return GearSlot.Shoulder;
                case GearType.Chest:
                    return GearSlot.Chest;
                case GearType.Gauntlets:
                    return GearSlot.Gauntlets;
                case GearType.Pants:
                    return GearSlot.Pants;
                case GearType.Boots:
                    return GearSlot.Boots;
                case GearType.OneHandSword:
                case GearType.OneHandHammer:
                case GearType.OneHandAxe:
                case GearType.OneHandSpear:
                case GearType.OneHandStaff:
                case GearType.OneHandWand:
                case GearType.TwoHandsHammer:
                    // Every weapon, the two-hands hammer included, goes to the main hand slot.
                    return GearSlot.MainHand;
                case GearType.Shield:
                    return GearSlot.OffHand;
                default:
                    throw new Exception( string.Format( "gear type {0} is not managed yet!", gearType.ToString() ) );
            }
        }

        /// <summary>
        /// The gear's affix level maximum picks the column and its overall upgrade level picks the
        /// line of the cost CSV.
        /// </summary>
        public static uint ComputeUpgradeCost( Gear gear )
        {
            int upgradeLevel = ComputeGearUpgradeLevel( gear );
            return Singleton<GearSystemData>.Instance.GearUpgradeCosts[(int)gear.AffixLevelMax, upgradeLevel];
        }

        static int ComputeGearUpgradeLevel( Gear gear )
        {
            return GetUpgradeLevelMin( gear.RankLevel ) + gear.UpgradeLevel + gear.RankLevel - 1;
        }

        /// <summary>
        /// Clears the pack first so repeated calls do not add up. The recipe is read at index
        /// RankLevel, which holds the row the CSV lists as rank RankLevel + 1, because the loader
        /// stores CSV rank r at index r - 1.
        /// </summary>
        public static void GetRankUpCost( Gear gear, ref MightyResourcesPack costPack )
        {
            costPack.Reset();
            costPack.AddCurrency( MightyCurrencyType.Soft, ComputeUpgradeCost( gear ) );
            Singleton<GearSystemData>.Instance.GearRankUpRecipes[(int)gear.Element, (int)gear.RankLevel].AddToResourcesPack( ref costPack );
        }

        public ushort GetFuseRequirement( Gear gear )
        {
            // Looks up the requirement for the next affix level, so a gear at affix level 2 gets
            // the entry for 3.
            return GearFuseRequirements.GetFuseRequirement( gear.AffixLevelMax, (byte)( gear.AffixLevel + 1 ) );
        }

        public byte GetFusePoints( Gear gear )
        {
            return GearFusePointsConversion.GetFusePoints( gear );
        }

        static class GearUpgradesCSVLoader
        {
            /// <summary>
            /// Target instance shared by the static line readers; LoadCSV sets it before any reader
            /// runs.
            /// </summary>
            static GearSystemData newGearSystemData = null;
            /// <summary>
            /// The first word of a CSV line selects the reader. A line starting with any other word
            /// makes the dictionary indexer throw KeyNotFoundException.
            /// </summary>
            static Dictionary<string, Action<string[]>> LineReaders = new Dictionary<string, Action<string[]>>()
            {
                { "UpgradesPerRank",                   ReadUpgradesPerRank },
                { "AffixLevelMax",                     ReadAffixLevelMax },
                { "RankUpBonusPerAffixLevel",          ReadRankUpBonusPerAffixLevel },
                { "BestAvailableRank",                 ReadBestAvailableRank},
                { "MaximumUpgradeAtBestAvailableRank", ReadMaximumUpgradeAtBestAvailableRank },
            };

            public static void LoadCSV( TextAsset gearUpgradesCSV, GearSystemData _newGearSystemData )
            {
                newGearSystemData = _newGearSystemData;

                List<string[]> DatabaseAsWords = CSVParser.ParseCSVFileToStringArray( gearUpgradesCSV );

                foreach( string[] words in DatabaseAsWords )
                {
                    // Empty lines are skipped.
                    if( 0 < words.Length )
                    {
                        LineReaders[words[0]]( words );
                    }
                }
            }

            static void ReadMaximumUpgradeAtBestAvailableRank( string[] words )
            {
                newGearSystemData.MaximumUpgradeAtBestAvailableRank = ushort.Parse( words[1] );
            }

            private static void ReadBestAvailableRank( string[] words )
            {
                newGearSystemData.BestAvailableRank = byte.Parse( words[1] );
            }

            /// <summary>
            /// Must come after the UpgradesPerRank and AffixLevelMax lines in the CSV, since it
            /// sizes the table from them. Values follow the label row by row: with 4 rank entries
            /// and AffixLevelMax 2 it reads 5 × 3 = 15 numbers.
            /// </summary>
            static void ReadRankUpBonusPerAffixLevel( string[] words )
            {
                int rankCount = newGearSystemData.UpgradesPerRank.Length;

                if( 0 == rankCount )
                {
                    throw new Exception( "no rank?" );
                }
                if( 0 == newGearSystemData.AffixLevelMax )
                {
                    throw new Exception( "affix level max 0?" );
                }

                newGearSystemData.RawBonusLevelPerAffixLevel = new short[rankCount + 1, newGearSystemData.AffixLevelMax + 1];

                int currentIndex = 0;
                for( int rank = 0; rank <= rankCount; ++rank )
                {
                    for( int affixLevel = 0; affixLevel <= newGearSystemData.AffixLevelMax; ++affixLevel )
                    {
                        ++currentIndex;

                        newGearSystemData.RawBonusLevelPerAffixLevel[rank, affixLevel] = short.Parse( words[currentIndex] );
                    }
                }
            }

            static void ReadAffixLevelMax( string[] words )
            {
                newGearSystemData.AffixLevelMax = byte.Parse( words[1] );
            }

            static void ReadUpgradesPerRank( string[] words )
            {
                // Every value after the label becomes one rank entry, the placeholder at index 0
                // included.
                newGearSystemData.UpgradesPerRank = new ushort[words.Length - 1];
                for( int wordsIndex = 1; wordsIndex < words.Length; ++wordsIndex )
                {
                    newGearSystemData.UpgradesPerRank[wordsIndex - 1] = ushort.Parse( words[wordsIndex] );
                }
            }
        }

        static class GearUpgradeCostsCSVLoader
        {
            /// <summary>
            /// The first line's width sets the column count for all lines. A cell that does not
            /// parse as uint is logged and stored as 0 instead of stopping the load.
            /// </summary>
            public static uint[,] LoadCSV( TextAsset csvFile )
            {
                List<string[]> allWords = CSVParser.ParseCSVFileToStringArray( csvFile );
                int columnCount = allWords[0].Length;
                int lineCount = allWords.Count;

                uint[,] costMatrix = new uint[columnCount, lineCount];

                for( int lineIndex = 0; lineIndex < lineCount; ++lineIndex )
                {
                    for( int columnIndex = 0; columnIndex < columnCount; ++columnIndex )
                    {
                        string word = allWords[lineIndex][columnIndex];

                        uint thisCost = 0;

                        try
                        {
                            thisCost = uint.Parse( word );
                        }
                        catch( FormatException exception )
                        {
                            Debug.LogError( string.Format( "Not uint in {0} @ column {1}, line {2} : {3}", csvFile.name, columnIndex, lineIndex, word ) + " " + exception.Message + exception.StackTrace );
                        }

                        //invert indexes on purpose:
                        // first index is better stored as columns indexes
                        // second index is better stored as line indexes
                        costMatrix[columnIndex, lineIndex] = thisCost;
                    }
                }

                return costMatrix;
            }
        }

        static class GearRankUpRecipesCSVLoader
        {
            /// <summary>
            /// Size of the first array dimension; the element index parsed from the CSV must be
            /// below it.
            /// </summary>
            const int c_elementCount = 4;

            const int c_headerWidth = 2; //id+rank
            const int c_materialDescWidth = 2; //id+count

            public static GearRankUpRecipe[,] LoadCSV( TextAsset csvFile, GearSystemData gearSystemData )
            {
                List<string[]> allWords = CSVParser.ParseCSVFileToStringArray( csvFile );

                byte bestAvailableRank = gearSystemData.BestAvailableRank;
                // One slot per rank up to BestAvailableRank. CSV rank r lands at index r - 1, and
                // rows with higher ranks are dropped.
                GearRankUpRecipe[,] gearRankUpRecipes = new GearRankUpRecipe[c_elementCount, bestAvailableRank];

                for( int line = 0; line < allWords.Count; ++line )
                {
                    string[] words = allWords[line];

                    int wordCount = words.Length;
                    // Each row is an element name and a rank, followed by pairs of material id and
                    // count, so the word count must be even.
                    if( wordCount < c_headerWidth || ( wordCount % c_materialDescWidth != 0 ) )
                    {
                        throw new Exception( string.Format( "Invalid columns count in \"{0}\" at line {1} : {2}. There should be at least {3} columns, and the count should be even ([gearElement + rank] + n pairs of [materialID + count])", csvFile.name, line, wordCount, c_headerWidth ) );
                    }

                    int gearRankIndex = Int32.Parse( words[1] ) - 1;
                    if( gearRankIndex < bestAvailableRank )
                    {
                        int missingMaterialCount = 0;

                        //count missing materials
                        for( int i = c_headerWidth; i < wordCount; i += c_materialDescWidth )
                        {
                            if( ( ( words[i] == string.Empty ) && ( words[i + 1] == string.Empty ) ) )
                            {
                                break;
                            }

                            ++missingMaterialCount;
                        }

                        //if no element, just skip it
                        if( 0 < missingMaterialCount )
                        {
                            // The element name is matched to GearElement ignoring case, and its
                            // numeric value becomes the first index.
                            int gearElement = (int)Enum.Parse( typeof( GearElement ), words[0], true );
                            gearRankUpRecipes[gearElement, gearRankIndex].m_requiredMaterials = new GearRankUpRecipe.RankUpRecipeMaterialDescription[missingMaterialCount];

                            for( int missingMaterialIndex = 0; missingMaterialIndex < missingMaterialCount; ++missingMaterialIndex )
                            {
                                // The shift doubles the index, so material 1 reads words 4 and 5.
                                int wordIndex = c_headerWidth + ( missingMaterialIndex << 1 );
                                gearRankUpRecipes[gearElement, gearRankIndex].m_requiredMaterials[missingMaterialIndex] = new GearRankUpRecipe.RankUpRecipeMaterialDescription( words[wordIndex], words[wordIndex + 1] );
                            }
                        }
                    }
                }

                return gearRankUpRecipes;
            }
        }

        static class GearFuseRequirementsCSVLoader
        {
            const int c_elementCount = 4;

            const int c_headerWidth = 2; //id+rank
            const int c_materialDescWidth = 2; //id+count

            public static FuseRequirementsDictionary LoadCSV( TextAsset csvFile, GearSystemData gearSystemData )
            {
                List<string[]> rawData = CSVParser.ParseCSVFileToStringArray( csvFile );

                // Capacity hint of n(n+1)/2 entries; AffixLevelMax 4 gives 10.
                int dataCount = ( gearSystemData.AffixLevelMax * ( gearSystemData.AffixLevelMax + 1 ) ) >> 1;

                FuseRequirementsDictionary gearFuseRequirements = new FuseRequirementsDictionary( dataCount );

                for( int i = 0; i < rawData.Count; ++i )
                {
                    string[] rawLine = rawData[i];

                    if( 3 != rawLine.Length )
                    {
                        throw new FormatException( string.Format( "line {0} in csv \"{1}\" does not contain 3 elements", i, csvFile.name ) );
                    }

                    byte newQuality = byte.Parse( rawLine[0] );
                    if( newQuality < 2 )
                    {
                        throw new OverflowException( string.Format( "line {0} in csv \"{1}\" has a quality < 2 ({2}). Quality must always be > 2", i, csvFile.name, newQuality ) );
                    }

                    // The CSV quality is one above the affix level stored in the table, so quality
                    // 2 becomes 1. Rows that end up above AffixLevelMax are skipped.
                    --newQuality;

                    if( newQuality > gearSystemData.AffixLevelMax )
                    {
                        continue;
                    }

                    byte requirementUpgradeOrRank = byte.Parse( rawLine[1] );
                    ushort fuseRequirement = ushort.Parse( rawLine[2] );
                    gearFuseRequirements.SetFuseRequirement( newQuality, requirementUpgradeOrRank, fuseRequirement );
                }

                return gearFuseRequirements;
            }
        }

        static class GearFusePointsConversionCSVLoader
        {
            const int c_elementCount = 4;

            const int c_headerWidth = 2; //id+rank
            const int c_materialDescWidth = 2; //id+count

            public static FusePointsConversionDictionary LoadCSV( TextAsset csvFile, GearSystemData gearSystemData )
            {
                List<string[]> rawData = CSVParser.ParseCSVFileToStringArray( csvFile );

                int dataCount = ( gearSystemData.AffixLevelMax * ( gearSystemData.AffixLevelMax + 1 ) ) >> 1;

                FusePointsConversionDictionary gearFusePointsConversion = new FusePointsConversionDictionary( dataCount );

                for( int i = 0; i < rawData.Count; ++i )
                {
                    string[] rawLine = rawData[i];

                    if( 4 != rawLine.Length )
                    {
                        throw new FormatException( string.Format( "line {0} in csv \"{1}\" does not contain 4 elements", i, csvFile.name ) );
                    }

                    // Columns are rank, rank maximum, affix level and points. SetFusePoints takes
                    // the rank maximum first.
                    byte RankLevel = byte.Parse( rawLine[0] );
                    byte RankLevelMax = byte.Parse( rawLine[1] );

                    byte AffixLevel = byte.Parse( rawLine[2] );

                    byte fusePoints = byte.Parse( rawLine[3] );

                    gearFusePointsConversion.SetFusePoints( RankLevelMax, RankLevel, AffixLevel, fusePoints );
                }

                return gearFusePointsConversion;
            }
        }
    }
}
