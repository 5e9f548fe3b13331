/*
 * A weighted drop table, loaded from Resources under "Data/DropTables/", whose entries each name
 * either a concrete drop, the "Null" entry, or another table by ID. LoadFromSave copies the
 * authored entries into a working list, restores or resets each entry's counters from the saved
 * player profile, and then builds the normalized random table. RefreshRules resets counters by
 * their refresh rule and re-evaluates entry conditions. GenerateDrops draws entries one at a time,
 * adjusting counters and weights after each draw, and then turns every picked entry into drops,
 * recursing into nested tables through the DropManager. The weight scratch collections are static,
 * shared by every instance and cleared at the start of each computation.
 */
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class MightyDropTable : DropTable
    {
        /// <summary>
        /// Key for this table's saved progression data and for its counters in the dropResults
        /// dictionaries.
        /// </summary>
        public string m_ID;

        /// <summary>
        /// Authored entries. Each ID is resolved first as a concrete drop and otherwise as the ID
        /// of another table.
        /// </summary>
        public DropDescription[] m_lootDescriptions;


        /// <summary>
        /// Holds the same DropDescription references as m_lootDescriptions, so the counters written
        /// through this list are written on those objects.
        /// </summary>
        private List<DropDescription> m_currentLootDescriptions;

        /// <summary>
        /// Optional override hooks. When one is set, its check replaces the profile-based check.
        /// </summary>
        public static CheckConditionDelegate TutorialFinishedDelegate;

        public static CheckConditionDelegate PlayerLevelDelegate;

        public static CheckConditionDelegate QuestFinishedDelegate;

        public static CheckConditionDelegate MoneySpentDelegate;


        /// <summary>
        /// Both parameters default to 0, so the tutorial check can call the delegate with no
        /// arguments.
        /// </summary>
        public delegate bool CheckConditionDelegate(int param1 = 0, int param2 = 0);

        public MightyDropTable()
        {
        }

        /// <summary>
        /// Random table built by DropTools.CreateRandomTable from the positive current weights. It
        /// is empty when no entry has a positive weight, and GenerateDrops then stops drawing.
        /// </summary>
        private List<KeyThresholdPair<DropDescription>> m_normWeights = new List<KeyThresholdPair<DropDescription>>();
        /// <summary>
        /// Indexes of the entries whose guarantee is in progress, rebuilt on each ComputeRules.
        /// </summary>
        private static List<int> s_guarantedItemIndexes = new List<int>();
        /// <summary>
        /// Entry ID that yields no drop.
        /// </summary>
        private static string s_nullValue = "Null";
        /// <summary>
        /// Scratch input for the random table, shared by all tables.
        /// </summary>
        private static Dictionary<DropDescription, float> s_weights = new Dictionary<DropDescription, float>();

        private static string s_path = "Data/DropTables/";

        /// <summary>
        /// The dictionary doubles as a visited set, and the table is added before its children are
        /// walked, so a table that refers back to an ancestor stops the recursion. IDs with no
        /// table asset, such as concrete drops or "Null", come back null from Resources.Load and
        /// are skipped.
        /// </summary>
        public static void RecursiveLoadFromId(string dropTableID, ref Dictionary<string, MightyDropTable> dictionary)
        {
            if (dictionary.ContainsKey(dropTableID))
            {
                return;
            }

            string path = s_path + dropTableID;
            MightyDropTable dropTable = Resources.Load<MightyDropTable>(path);

            if (dropTable == null)
            {
                return;
            }

            // Each table is made ready to draw as it is loaded: its working list and weights are
            // built here.
            dropTable.LoadFromSave();

            dictionary.Add(dropTableID, dropTable);

            for (int i = 0; i < dropTable.m_lootDescriptions.Length; i++)
            {
                string id = dropTable.m_lootDescriptions[i].ID;
                RecursiveLoadFromId(id, ref dictionary);
            }
        }


        /// <summary>
        /// Builds a zeroed counter for each description of this table and of every nested table.
        /// GenerateDrops increments these counters when dropResults is passed. An entry whose ID
        /// resolves to a concrete drop, or is "Null", is a leaf. Any other ID is followed as a
        /// table.
        /// </summary>
        public static void RecursiveGetDropsFromId(string dropTableID, ref Dictionary<string, Dictionary<DropDescription, int>> dropResults)
        {
            string path = s_path + dropTableID;
            MightyDropTable dropTable = Resources.Load<MightyDropTable>(path);

            for (int i = 0; i < dropTable.m_lootDescriptions.Length; i++)
            {
                DropDescription dropDescription = dropTable.m_lootDescriptions[i];
                string id = dropDescription.ID;
                int count = 0;

                // The table's key is added inside the loop, so a table with no descriptions gets
                // no entry.
                if (!dropResults.ContainsKey(dropTableID))
                {
                    dropResults.Add(dropTableID, new Dictionary<DropDescription, int>());
                }

                if (!dropResults[dropTableID].ContainsKey(dropDescription))
                {
                    dropResults[dropTableID].Add(dropDescription, count);
                }

                if (id == s_nullValue)
                {
                    continue;
                }

                Drop drop = Drop.GetDrop(id, 1);
                if (drop != null)
                {
                    continue;
                }

                RecursiveGetDropsFromId(id, ref dropResults);
            }
        }


        /// <summary>
        /// Only the authored array changes. The working list and weights stay as they were until
        /// LoadFromSave runs again.
        /// </summary>
        public void SetLootDescriptions(DropDescription[] array)
        {
            m_lootDescriptions = array;
        }

        /// <summary>
        /// Rebuilds the working list from the authored array. Entries with saved data get their
        /// counters back through AssignData, and the rest start fresh. Weights are then recomputed.
        /// </summary>
        public void LoadFromSave()
        {
            if (m_currentLootDescriptions == null)
            {
                m_currentLootDescriptions = new List<DropDescription>(m_lootDescriptions.Length);
            }
            else
            {
                m_currentLootDescriptions.Clear();
            }

            for (int i = 0; i < m_lootDescriptions.Length; i++)
            {
                m_currentLootDescriptions.Add(m_lootDescriptions[i]);
            }

            string dropTableId = m_ID;
            DropTableSavedData savedData = null;

            // Without the global data singleton, no saved data is looked up, so every entry starts
            // fresh.
            if (SingletonMonoBehaviour<MightyGlobalData>.IsCreated())
            {
                savedData = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.DropTableProgression.GetDropTableSavedData(dropTableId);
            }

            for (int i = 0; i < m_currentLootDescriptions.Count; i++)
            {
                DropDescription dropDescriptionData = m_currentLootDescriptions[i];

                DropDescriptionSavedData savedDataDescription = null;
                if (savedData != null)
                {
                    savedDataDescription = savedData.GetDropDescriptionSavedData(dropDescriptionData);
                }

                if (savedDataDescription != null)
                {
                    savedDataDescription.AssignData(dropDescriptionData);
                }
                else
                {
                    // Stamping the current time means a Daily rule does not reset these counters
                    // until the next calendar day.
                    dropDescriptionData.ReplacementTime = DateTime.Now;
                    dropDescriptionData.GuarantedTime = DateTime.Now;

                    dropDescriptionData.DrawCountSincePicked = 0;
                    dropDescriptionData.PickedCount = 0;
                }
                // Conditions count as met until RefreshRules evaluates them.
                dropDescriptionData.ConditionFullfiled = true;
            }

            ComputeWeights();
        }

        /// <summary>
        /// Needs the MightyGlobalData instance. An entry is saved only if at least one of its rules
        /// is not CurrentDraw, because counters under CurrentDraw are reset on every RefreshRules
        /// anyway.
        /// </summary>
        public void Save()
        {
            DropTableProgression progression = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.DropTableProgression;

            foreach (DropDescription desc in m_currentLootDescriptions)
            {
                bool decsriptionNeedsSaving = desc.GuarantedRefreshRule != DropTableRefreshRule.CurrentDraw || desc.ReplacementRefreshRule != DropTableRefreshRule.CurrentDraw;
                if (decsriptionNeedsSaving)
                {
                    progression.SaveData(m_ID, desc);
                }
            }

        }

        private static bool CheckTutorialFinished()
        {
            if (TutorialFinishedDelegate != null)
            {
                return TutorialFinishedDelegate();
            }
            else
            {
                return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.TutorialProgression.IsPrimaryTutorialCompleted();
            }

        }

        /// <summary>
        /// Both bounds are strict, and a bound of zero or less is ignored. Example with min 5 and
        /// max 10: levels 6 to 9 pass, while 5 and 10 fail. With min 0 and max 10, every level
        /// below 10 passes.
        /// </summary>
        private static bool CheckPlayerLevel(int minValue, int maxValue)
        {
            if (PlayerLevelDelegate != null)
            {
                return PlayerLevelDelegate(minValue, maxValue);
            }
            else
            {
                int playerLevel = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.Experience.CurrentLevel;

                bool minCondition = minValue > 0 ? playerLevel > minValue : true;
                bool maxCondition = maxValue > 0 ? playerLevel < maxValue : true;
                return minCondition && maxCondition;
            }

        }

        /// <summary>
        /// The castle number is padded to three digits, so 7 becomes "Castle_007". The quest is
        /// always checked on NORMAL difficulty.
        /// </summary>
        private static bool CheckQuestFinished(int castle, int quest)
        {
            if (QuestFinishedDelegate != null)
            {
                return QuestFinishedDelegate(castle, quest);
            }
            else
            {
                string castleUUID = string.Format("Castle_{0:D3}", castle);
                return SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsStoryQuestCompleted(castleUUID, StoryCastleDifficulty.NORMAL, quest);
            }
        }

        /// <summary>
        /// With no delegate set, this check always fails, so a MoneySpent entry gets a weight of 0.
        /// </summary>
        private static bool CheckMoneySpent(int minValue, int maxValue)
        {
            if (MoneySpentDelegate != null)
            {
                return MoneySpentDelegate(minValue, maxValue);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only counters that are nonzero, on entries that use the matching mechanism, are touched.
        /// CurrentDraw resets them on every call. Daily resets them once the stored date is earlier
        /// than today's local date, and then restamps it. Weights are rebuilt if any counter was
        /// reset, any condition changed, or any condition is unmet.
        /// </summary>
        public void RefreshRules()
        {
            bool needsWeightRefresh = false;

            DateTime now = DateTime.Now;
            DateTime today = now.Date;

            for (int i = 0; i < m_currentLootDescriptions.Count; i++)
            {
                DropDescription dropDescriptionData = m_currentLootDescriptions[i];

                if (dropDescriptionData.ReplacementDiffWeight > 0 && dropDescriptionData.PickedCount > 0)
                {
                    if (dropDescriptionData.ReplacementRefreshRule == DropTableRefreshRule.CurrentDraw)
                    {
                        dropDescriptionData.PickedCount = 0;
                        needsWeightRefresh = true;
                    }
                    else if (dropDescriptionData.ReplacementRefreshRule == DropTableRefreshRule.Daily)
                    {
                        if (dropDescriptionData.ReplacementTime.Date < today)
                        {
                            dropDescriptionData.PickedCount = 0;
                            dropDescriptionData.ReplacementTime = DateTime.Now;
                            needsWeightRefresh = true;
                        }
                    }
                }

                if (dropDescriptionData.RollsNeededToGuarantee > 0 && dropDescriptionData.DrawCountSincePicked > 0)
                {

                    if (dropDescriptionData.GuarantedRefreshRule == DropTableRefreshRule.CurrentDraw)
                    {
                        dropDescriptionData.DrawCountSincePicked = 0;
                        needsWeightRefresh = true;
                    }
                    else if (dropDescriptionData.GuarantedRefreshRule == DropTableRefreshRule.Daily)
                    {
                        if (dropDescriptionData.GuarantedTime.Date < today)
                        {
                            dropDescriptionData.DrawCountSincePicked = 0;
                            dropDescriptionData.GuarantedTime = DateTime.Now;
                            needsWeightRefresh = true;
                        }
                    }
                }




                // Rules not listed in the switch leave the entry always eligible.
                bool conditionFullfilled = true;
                switch (dropDescriptionData.ConditionalRule)
                {
                    case DropTableConditionalRule.TutorialFinished:
                        conditionFullfilled = CheckTutorialFinished();
                        break;
                    case DropTableConditionalRule.TutorialNotFinished:
                        conditionFullfilled = !CheckTutorialFinished();
                        break;
                    case DropTableConditionalRule.PlayerLevel:
                        conditionFullfilled = CheckPlayerLevel(dropDescriptionData.ConditionalParameter1, dropDescriptionData.ConditionalParameter2);
                        break;
                    case DropTableConditionalRule.QuestFinished:
                        conditionFullfilled = CheckQuestFinished(dropDescriptionData.ConditionalParameter1, dropDescriptionData.ConditionalParameter2);
                        break;
                    case DropTableConditionalRule.MoneySpent:
                        conditionFullfilled = CheckMoneySpent(dropDescriptionData.ConditionalParameter1, dropDescriptionData.ConditionalParameter2);
                        break;
                    default:
                        break;
                }
                bool conditionChanged = dropDescriptionData.ConditionFullfiled != conditionFullfilled;
                dropDescriptionData.ConditionFullfiled = conditionFullfilled;
                needsWeightRefresh = needsWeightRefresh || !conditionFullfilled || conditionChanged;
            }

            if (needsWeightRefresh)
            {
                ComputeWeights();
            }
        }

        /// <summary>
        /// Current weight starts as Weight minus PickedCount times ReplacementDiffWeight, floored
        /// at 0. For example, Weight 10 with penalty 3 gives 4 after 2 picks and 0 after 4 picks.
        /// An unmet condition also forces the weight to 0. Each entry still eligible with a
        /// guarantee in progress then takes a share from every other entry.
        /// </summary>
        private void ComputeRules()
        {
            s_guarantedItemIndexes.Clear();

            //brute weights
            for (int i = 0; i < m_currentLootDescriptions.Count; i++)
            {
                DropDescription dropDescriptionData = m_currentLootDescriptions[i];
                dropDescriptionData.CurrentWeight = Math.Max(0, dropDescriptionData.Weight - (dropDescriptionData.PickedCount * dropDescriptionData.ReplacementDiffWeight));
                dropDescriptionData.CurrentWeight = dropDescriptionData.ConditionFullfiled ? dropDescriptionData.CurrentWeight : 0;
                if (dropDescriptionData.CurrentWeight > 0 && dropDescriptionData.RollsNeededToGuarantee > 0 && dropDescriptionData.DrawCountSincePicked > 0)
                {
                    s_guarantedItemIndexes.Add(i);
                }
            }

            //guarantee
            for (int i = 0; i < s_guarantedItemIndexes.Count; i++)
            {
                int itemIndex = s_guarantedItemIndexes[i];
                DropDescription item = m_currentLootDescriptions[itemIndex];
                // Guarantee progress as a fraction. With 4 rolls needed and 2 draws since the
                // entry was picked, the fraction is 0.5.
                float guarantedWeight = (float)item.DrawCountSincePicked / (float)item.RollsNeededToGuarantee;

                for (int j = 0; j < m_currentLootDescriptions.Count; j++)
                {
                    if (j == itemIndex)
                    {
                        continue;
                    }
                    DropDescription currentItem = m_currentLootDescriptions[j];
                    // The reduction is scaled by each other entry's base Weight. With a fraction
                    // of 0.5, an entry of Weight 10 loses 5. With a fraction of 1, every other
                    // entry goes to 0, so the guaranteed entry is the only one left. Several
                    // guarantees stack, and guaranteed entries also reduce one another.
                    currentItem.CurrentWeight = Math.Max(0, currentItem.CurrentWeight - guarantedWeight * currentItem.Weight);
                }
            }
        }


        /// <summary>
        /// Must run after any change to counters or conditions. Entries with zero weight are left
        /// out of the random table entirely.
        /// </summary>
        private void ComputeWeights()
        {
            ComputeRules();

            s_weights.Clear();

            for (int i = 0; i < m_currentLootDescriptions.Count; i++)
            {
                DropDescription dropDescriptionData = m_currentLootDescriptions[i];
                if (dropDescriptionData.CurrentWeight > 0)
                {
                    s_weights.Add(dropDescriptionData, dropDescriptionData.CurrentWeight);
                }
            }
            DropTools.CreateRandomTable(s_weights, ref m_normWeights);
        }

        /// <summary>
        /// Works in two passes. First it draws amount entries, updating counters and rebuilding
        /// weights after each draw so that later draws see the changes. Then it resolves each
        /// picked entry into drops, which may draw from nested tables.
        /// </summary>
        public override void GenerateDrops(Dictionary<int, List<Drop>> pickedProbabilities, uint amount, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            DropDescription[] randomizedDescriptions = new DropDescription[amount];
            for (int i = 0; i < amount; ++i)
            {
                // With no eligible entries, the remaining slots stay null and are skipped in the
                // second pass.
                if (m_normWeights.Count == 0)
                {
                    break;
                }

                DropDescription dropDescriptionData = DropTools.GetFromRandomTable(m_normWeights, dropManager.RNG);

                // The position of the picked entry, so that it is skipped when the other entries'
                // guarantee counters advance.
                int pickedItemIndex = m_currentLootDescriptions.IndexOf(dropDescriptionData);

                bool needsWeightUpdate = false;

                if (dropDescriptionData.ReplacementDiffWeight > 0)
                {
                    dropDescriptionData.PickedCount += 1;
                    needsWeightUpdate = true;
                }


                // If the picked entry was in guarantee progress, its counter resets and no other
                // counter advances on this draw. Otherwise, every other entry with a positive
                // weight and a guarantee advances by one draw. For example, with 3 rolls needed
                // and two misses, that entry's counter reaches 2.
                if (dropDescriptionData.RollsNeededToGuarantee > 0 && dropDescriptionData.DrawCountSincePicked > 0)
                {
                    dropDescriptionData.DrawCountSincePicked = 0;
                    needsWeightUpdate = true;
                }
                else
                {
                    for (int j = 0; j < m_currentLootDescriptions.Count; j++)
                    {
                        if (j == pickedItemIndex)
                        {
                            continue;
                        }
                        DropDescription currentItem = m_currentLootDescriptions[j];

                        if (currentItem.CurrentWeight > 0 && currentItem.RollsNeededToGuarantee > 0)
                        {
                            currentItem.DrawCountSincePicked += 1;
                            needsWeightUpdate = true;
                        }
                    }
                }

                randomizedDescriptions[i] = dropDescriptionData;


                if (dropResults != null)
                {
                    // The counters must already exist from RecursiveGetDropsFromId, because the
                    // indexers throw KeyNotFoundException when the table or the description is
                    // missing.
                    Dictionary<DropDescription, int> dict = dropResults[m_ID];
                    dict[dropDescriptionData]++;
                }

                if (needsWeightUpdate)
                {
                    ComputeWeights();
                }
            }

            for (int i = 0; i < amount; ++i)
            {
                if (randomizedDescriptions[i] != null)
                {
                    GetDrops(randomizedDescriptions[i], pickedProbabilities, dropManager, dropResults);
                }
            }

        }

        /// <summary>
        /// A "Null" ID or an amount of 0 yields nothing. A concrete drop is added to the list for
        /// its drop type, so pickedProbabilities needs a list for each type. Any other ID is a
        /// table, and the amount then becomes the number of draws from that table.
        /// </summary>
        private void GetDrops(DropDescription descr, Dictionary<int, List<Drop>> pickedProbabilities, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            string id = descr.ID;
            uint amount = descr.Amount;

            // null item
            if (id == s_nullValue || amount == 0)
            {
                return;
            }

            Drop drop = Drop.GetDrop(id, amount);

            if (drop != null)
            {
                pickedProbabilities[(int)drop.GetDropType()].Add(drop);
            }
            else
            {
                GetLootTableDrop(id, amount, pickedProbabilities, dropManager, dropResults);
            }
        }

        /// <summary>
        /// The table comes from the DropManager, so it is that manager's loaded instance with its
        /// own counter state. This always returns true.
        /// </summary>
        private bool GetLootTableDrop(string id, uint amount, Dictionary<int, List<Drop>> pickedProbabilities, DropManager dropManager, Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
        {
            MightyDropTable lootTable = dropManager.GetDropTable(id);
            lootTable.GenerateDrops(pickedProbabilities, amount, dropManager, dropResults);
            return true;
        }

        /// <summary>
        /// Depth-first search over the authored entries, not the working list. Nested tables are
        /// loaded straight from Resources on each call.
        /// </summary>
        public bool ContainsId(string id)
        {
            for (int i = 0; i < m_lootDescriptions.Length; i++)
            {
                string currentId = m_lootDescriptions[i].ID;
                if (currentId == id)
                {
                    return true;
                }

                string path = s_path + currentId;
                MightyDropTable dropTable = Resources.Load<MightyDropTable>(path);
                if (dropTable != null && dropTable.ContainsId(id))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
