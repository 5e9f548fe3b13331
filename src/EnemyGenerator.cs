/*
 * Builds one GenericFormula per stat from the enemy stats CSV, kept in a static dictionary, and
 * evaluates a stat's formula at a given level. Initialize must run once before any GetStat call,
 * because the dictionary stays null until then.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;
using WelroLor;

public class EnemyGenerator {

	private static bool m_initialized = false;


	public EnemyGenerator(){
	}

	static Dictionary<GameStats, GenericFormula> m_stats = null;
	public static void Initialize()
	{
		if (m_initialized == false)
		{
			m_stats = new Dictionary<GameStats, GenericFormula>();
			// The outer keys are read as stat names, and the inner keys as column headers such as
			// InputMin.
			Dictionary<string, Dictionary<string, string>> enemyStats = CSVParser.ParseCSVFileToStringDictionary(MightyGlobalData.Instance.EnemyStats);
			
			foreach (string key in enemyStats.Keys)
			{
				Dictionary<string, string> statInfos = enemyStats[key];
				// Add throws if two rows name the same GameStats. A missing column throws
				// KeyNotFoundException.
				m_stats.Add(StatsComponent.GetStatFromName(key),
				            new GenericFormula(CSVParser.ConvertToFloat(statInfos["InputMin"]),
				                               CSVParser.ConvertToFloat(statInfos["InputMax"]),
				                               CSVParser.ConvertToFloat(statInfos["OutputMin"]),
				                               CSVParser.ConvertToFloat(statInfos["OutputMax"]),
				                               CSVParser.ConvertToFloat(statInfos["Bias"]),
				                               CSVParser.ConvertToFloat(statInfos["Gain"]),
				                               CSVParser.ConvertToFloat(statInfos["FunctionDefinitionIntervalStart"]),
				                               CSVParser.ConvertToFloat(statInfos["FunctionDefinitionIntervalEnd"]),
				                               CSVParser.ConvertToFloat(statInfos["MinXValue"]),
				                               CSVParser.ConvertToFloat(statInfos["MaxXValue"]),
				                               GenericFormula.GetFormulaType(statInfos["FormulaType"]),
				                               CSVParser.ConvertToBool(statInfos["ClampInput"]))
				            );
			}
			// The flag is set only after every row has loaded. If a row fails, the flag stays
			// false and the next call rebuilds the dictionary from scratch.
			m_initialized = true;
		}
	}

	public static float GetStat(GameStats stat, int level)
	{
		// Throws KeyNotFoundException for a stat that has no CSV row.
		return m_stats[stat].GetValue(level);
	}
}
