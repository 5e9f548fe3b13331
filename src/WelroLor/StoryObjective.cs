/*
 * Defines story objectives for a level and the manager that tracks progress toward them. Each
 * StoryObjective is built from serialized condition factories: its Initialize turns them into
 * condition objects and resolves its reward drops for a quest and difficulty, and GetCompletion is
 * true only when every condition holds. StoryObjectiveManager.Initialize resets the tracked
 * counters, initializes the level's objectives, seeds enemy and chest totals from the dungeon and
 * subscribes to game events that update the counters during play. Conditions read those counters
 * through the global system instance, so the manager must be initialized before they are
 * evaluated. NotifyEndDungeon grants drops for completed objectives and records them in the player
 * profile.
 */
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using System;

namespace WelroLor
{
  [System.Serializable]
  public class ObjectiveRewardDescription
  {
    public string QuestID;
    public byte Difficulty;
    public List<SerializedDrop> ObjectiveRewards = new List<SerializedDrop>();
  }

  [System.Serializable]
  public class ConditionFactory
  {
    public enum StoryCondition
    {
      ValueChecker,
      EnemyDeathObjective,
    }

    public StoryCondition       m_condition;
    public StoryTrackedValueType       m_trackedValueType;
    public float                m_targetValue;
    public StoryComparator    m_comparator;
    public List<EnemyFlag>      m_enemyFlags = new List<EnemyFlag>();

    public I_Condition GetCondition()
    {
      switch (m_condition)
      {
        case StoryCondition.ValueChecker : return new ValueCheckCondition(m_trackedValueType, m_comparator, m_targetValue);

        case StoryCondition.EnemyDeathObjective :
          // The chosen flags are combined with bitwise OR into one mask. An empty list gives mask
          // 0, which every kill record satisfies in GetKillCountByFlag, so all kills count.
          int lFlag = 0;
          for (int i = 0, max = m_enemyFlags.Count; i < max; ++i)
          {
            lFlag |= (int)m_enemyFlags[i];
          }
            
          return new EnemyDeathCheckCondition(lFlag, m_targetValue);
        default : Debug.LogError("Story Condition with an unknown type this will break something !"); return null;
      }
    }
     
  }

  [System.Serializable]
  public class ValueCheckCondition : I_Condition
  {
    public ValueCheckCondition(StoryTrackedValueType trackedValue, StoryComparator comparator, float referenceValue) {
      m_trackedValue = trackedValue;
      m_comparator = comparator;
      m_referenceValue = referenceValue;
    }
    public StoryTrackedValueType           m_trackedValue;
    public StoryComparator        m_comparator;
    public float       m_referenceValue;

    public bool Evaluate()
    {
      // StoryObjectiveManager.Initialize creates an entry for every tracked value type, so
      // evaluation relies on it having run for the current level.
      float lValue = 
        WelroLorSystem
          .Instance
          .ObjectiveManager
            .TrackedValues[m_trackedValue] ;

      switch (m_comparator)
      {
        case StoryComparator.Inferior      : return lValue <  m_referenceValue;
        case StoryComparator.InferiorEqual : return lValue <= m_referenceValue;
        // Equal is exact float equality; the counters shown here change by whole units, so a
        // whole-number target can be hit exactly.
        case StoryComparator.Equal         : return lValue == m_referenceValue;
        case StoryComparator.SuperiorEqual : return lValue >= m_referenceValue;
        case StoryComparator.Superior      : return lValue >  m_referenceValue;    
        default : return false;
      }
    }
  }

  [System.Serializable]
  public class EnemyDeathCheckCondition : I_Condition
  {
    public EnemyDeathCheckCondition(int enemyFlags, float deathTarget)
    {
      m_enemyFlags = enemyFlags;
      m_deathTarget = deathTarget;
    }

    int     m_enemyFlags;
    [SerializeField]
    float m_deathTarget;



    public bool Evaluate()
    {
      int lCount = 
      WelroLorSystem
       .Instance
        .ObjectiveManager
         .GetKillCountByFlag(m_enemyFlags);
      
      // The integer kill count is compared against the float target; a target of 5 is met at the
      // fifth matching kill.
      return lCount >= m_deathTarget;
    }
  }

  [System.Serializable]
  public class StoryObjective : MightyScriptableObject
  {
    public const string c_storyDataPath = "Data/StoryObjectives/";

    public string             m_storyDescription = string.Empty;
    public string StoryDescription { get { return this.m_storyDescription; } }

    public ObjectiveRewardDescription[] m_objectiveRewardDescriptions;

    public List<ConditionFactory>   m_conditionFactories = new List<ConditionFactory>(1);

    /// <summary>
    /// Built in Initialize from the factories; GetCompletion needs Initialize to have run first.
    /// </summary>
    private List<I_Condition>     m_conditionList;

    private List<Drop>              m_objectiveDrops = new List<Drop>();
    /// <summary>
    /// Filled by Initialize with the drops resolved for the current quest and difficulty.
    /// </summary>
    public List<Drop>               ObjectiveDrops { get { return m_objectiveDrops; } }



    public void Initialize(string questId, byte difficulty)
    {
      m_conditionList = new List<I_Condition>(m_conditionFactories.Count);

      for (int i = 0; i < m_conditionFactories.Count; ++i)
      {
        m_conditionList.Add(m_conditionFactories[i].GetCondition());
      }

      // Cleared on each call so initializing the same asset for another level does not pile up
      // drops.
      m_objectiveDrops.Clear();

      // Objectives given this quest id get no drops at all.
      if (questId != "DefaultQuestId")
      {
        List<SerializedDrop> lSerializedDrops = this.GetObjectiveReward(questId, difficulty);
        foreach (var lSerializedDrop in lSerializedDrops)
        {
          // Entries that Drop.GetDrop does not resolve to a drop are left out.
          Drop lDrop = Drop.GetDrop(lSerializedDrop.ID, lSerializedDrop.Amount);
          if (lDrop != null)
          {
            m_objectiveDrops.Add(lDrop);
          }
        }

      }
    }

    /// <summary>
    /// Returns the first description whose quest id and difficulty both match, or null if none
    /// does.
    /// </summary>
    public List<SerializedDrop> GetObjectiveReward(string questId, byte difficulty)
    {
      foreach (var lObjectiveRewardDescription in m_objectiveRewardDescriptions)
      {
        if (lObjectiveRewardDescription.QuestID == questId && lObjectiveRewardDescription.Difficulty == difficulty)
        {
          return lObjectiveRewardDescription.ObjectiveRewards;
        }
      }

      return null;
    }

        

    /// <summary>
    /// An objective with no conditions counts as complete.
    /// </summary>
    public bool GetCompletion()
    {
      for (int i = 0, max = m_conditionList.Count; i < max; ++i)
      {
        if (!m_conditionList[i].Evaluate())
        {
          return false;
        }
      }

      return true;
    }
    
  }

  [System.Serializable]
  public class StoryObjectiveManager
  {
    /// <summary>
    /// Matches the three objective slots that NotifyEndDungeon reads.
    /// </summary>
    public const int c_objectivesNumber = 3;


    private SerializableDictionary<StoryTrackedValueType, float>      m_trackedValues = new SerializableDictionary<StoryTrackedValueType, float>();
    public  SerializableDictionary<StoryTrackedValueType, float>      TrackedValues { get { return m_trackedValues; } }


    /// <summary>
    /// Kill counts keyed by the OR of each killed enemy's flags, so enemies with the same flag set
    /// share one entry.
    /// </summary>
    private SerializableDictionary<int, int>                    m_enemyKilledByFlag = new SerializableDictionary<int, int>();
    public  SerializableDictionary<int, int>                    EnemyKilled { get { return m_enemyKilledByFlag; } }


    [SerializeField]
    private List<StoryObjective>                                m_currentObjectives = new List<StoryObjective>(c_objectivesNumber);
    public  List<StoryObjective>                                CurrentObjectives { get { return m_currentObjectives; } }


    public StoryObjectiveManager()
    {
      
    }

    public void Initialize(EmptyMightyLevel currentLevel)
    {
      List<StoryObjective> lObjectives = currentLevel.LevelObjectives;
      // Every enum value gets an entry reset to zero, so conditions find a value even for counters
      // that no event changes.
      System.Array lArray = System.Enum.GetValues(typeof(StoryTrackedValueType));

      string lQuestId = currentLevel.QuestId;
      // The reward lookup uses the castle difficulty value plus one; for example, a difficulty
      // stored as 0 matches reward descriptions whose Difficulty is 1.
      int lDifficulty = (int)currentLevel.CastleDifficulty + 1;

      for (int i = 0; i < lArray.Length; ++i)
      {
        m_trackedValues[(StoryTrackedValueType)(int)lArray.GetValue(i)] = 0;
      }

      // A fresh dictionary drops the kill records of the previous level.
      m_enemyKilledByFlag = new SerializableDictionary<int, int>();

      m_currentObjectives.Clear();

      for (int i = 0; i < lObjectives.Count; ++i)
      {
        // Null slots are kept so list positions stay aligned with the objective keys 0 to 2.
        m_currentObjectives.Add(lObjectives[i]);

        if (m_currentObjectives[i] != null)
        {
          m_currentObjectives[i].Initialize(lQuestId, (byte)lDifficulty);
        }
      }

      // Runs after the reset loop so these two counters start at the dungeon's totals instead of
      // zero.
      this.CountElements();

      GameEventSystem lGameEvent = WelroLorSystem.Instance.GameEvent;
      // Each call adds these handlers again, so Deinitialize must run before a second Initialize
      // or each event would be counted twice.
      lGameEvent.d_OnEnemyDeath += this.EnemyDeath;
      lGameEvent.d_OnPlayerDeath += this.CharacterDeath;
      lGameEvent.d_OnPropsActivated += this.OnRewardingPropActivated;
    }

    private void CountElements()
    {
      EmptyMightyLevel lLevel = MightyBaseGame.Instance.CurrentLevel;

      IDictionary<GameplayElementType, uint> gameplayElements = lLevel.Dungeon.GameplayElementsCount;
      // The not-killed and not-opened counters start at these totals and count down as matching
      // events arrive.
      m_trackedValues[StoryTrackedValueType.EnemiesNotKilled] = gameplayElements[GameplayElementType.Enemy];
      m_trackedValues[StoryTrackedValueType.ChestNotOpened] = gameplayElements[GameplayElementType.Chest];
    }

    public void Deinitialize()
    {
      GameEventSystem lGameEvent = WelroLorSystem.Instance.GameEvent;
      lGameEvent.d_OnEnemyDeath -= this.EnemyDeath;
      lGameEvent.d_OnPlayerDeath -= this.CharacterDeath;
      lGameEvent.d_OnPropsActivated -= this.OnRewardingPropActivated;
    }


    public void NotifyEndDungeon()
    {
      // The finished counter goes up before the objectives are checked, so conditions on it
      // already include this run.
      DungeonFinished();

      MightyBaseGame lBaseGame = MightyBaseGame.Instance;
      EmptyMightyLevel lLevel = lBaseGame.CurrentLevel;

      if (lLevel.CastleId != "DefaultCastleId")
      {
        MightyGlobalData         lGlobalData         = MightyGlobalData.Instance;
        MightyPlayerProfile      lPlayerProfile      = lGlobalData.PlayerProfile;

        string                  lCastleID            = lLevel.CastleId;
        StoryCastleDifficulty   lDifficulty          = lLevel.CastleDifficulty;

        int                     lQuestIndex          = lLevel.QuestIndex;
        
        // Reads positions 0 to 2 of the current objectives, so the level must supply three
        // entries, with null in unused slots.
        this.ComputeStoryQuest(lPlayerProfile, lCastleID, lDifficulty, lQuestIndex, 0);
        this.ComputeStoryQuest(lPlayerProfile, lCastleID, lDifficulty, lQuestIndex, 1);
        this.ComputeStoryQuest(lPlayerProfile, lCastleID, lDifficulty, lQuestIndex, 2);
      }
    }

    void ComputeStoryQuest(MightyPlayerProfile playerProfile, string castle, StoryCastleDifficulty difficulty, int questIndex, int objectiveKey)
    {
      StoryObjective lObjective = m_currentObjectives[objectiveKey];
      //Check if there's an objective, since we have 3 objectives per quest, but some quest do have only one objective.
      if (lObjective != null && lObjective.GetCompletion())
      {
        // Read before the unlock is written below, so it reflects only earlier runs.
        bool lIsNotifyRequired = playerProfile.IsStoryQuestObjectiveUnlocked(castle, difficulty, questIndex, objectiveKey);

        // Set for every completed objective, whether or not it was already unlocked.
        WelroLorSystem.Instance.RewardPack.SetObjectivePrevState(objectiveKey, true);

        //We only reward the player with the objectives if he didn't already accomplished it.
        if (!lIsNotifyRequired)
        {
          for (int i = 0, lMax = lObjective.ObjectiveDrops.Count; i < lMax; ++i)
          {
            WelroLorSystem.Instance.RewardPack.GatherDrop(lObjective.ObjectiveDrops[i]);
          }
        }


        playerProfile.SetStoryQuestObjectiveUnlocked(castle, difficulty, questIndex, objectiveKey);
        playerProfile.IsDirty = true;
      }
    }

    public bool IsObjectiveCompleted(int objectiveIndex)
    {
      // The index must point at a non-null objective, since no null check is made here.
      return m_currentObjectives[objectiveIndex].GetCompletion();
    }

    private void EnemyDeath(EnemyData eData, bool isSpawnedEnemy)
    {
      // Enemies spawned during play are left out, which keeps EnemiesNotKilled consistent with the
      // dungeon total it started from.
      if(isSpawnedEnemy)
      {
        return;
      }

      m_trackedValues[StoryTrackedValueType.EnemiesKilled]     += 1;
      m_trackedValues[StoryTrackedValueType.EnemiesNotKilled]  -= 1;


      int lFlag = 0;
      // Enemies without a flag array still update the two counters above but add no kill record.
      if (eData.m_EnemyFlags != null)
      {
        for (int i = 0; i < eData.m_EnemyFlags.Length; ++i)
        {
          lFlag |= (int)eData.m_EnemyFlags[i];
        }

        if (!m_enemyKilledByFlag.ContainsKey(lFlag))
        {
          m_enemyKilledByFlag[lFlag] = 1;
        }
        else
        {
          m_enemyKilledByFlag[lFlag]++;
        }
      }
    }

    public int GetKillCountByFlag(int enemyFlags)
    {
      int lKill = 0;

      // Sums every record whose key contains all requested bits. Example: records {0b011: 2,
      // 0b001: 3}; a query for 0b001 gives 5, and a query for 0b011 gives 2.
      foreach (var lKvp in m_enemyKilledByFlag)
      {
        if ((lKvp.Key & enemyFlags) == enemyFlags)
        {
          lKill += lKvp.Value;
        }
      }

      return lKill;
    }

    private void CharacterDeath()
    {
      m_trackedValues[StoryTrackedValueType.Death] += 1;
    }

    private void DungeonFinished()
    {
      m_trackedValues[StoryTrackedValueType.DungeonFinished] += 1;
    }

    private void OnRewardingPropActivated(RewardingProp.RewardingPropType t)
    {
      switch (t)
      {
      case RewardingProp.RewardingPropType.Chest :
        m_trackedValues[StoryTrackedValueType.ChestOpened] += 1;
        m_trackedValues[StoryTrackedValueType.ChestNotOpened] -= 1;
        break;

      case RewardingProp.RewardingPropType.Destructible :
        m_trackedValues[StoryTrackedValueType.BarrelBroken] += 1;
        break;

      // Only COUNT throws; any other value not listed here is ignored.
      case RewardingProp.RewardingPropType.COUNT :
        throw(new System.Exception("Unexpected prop type"));
      }
    }
  }
}
