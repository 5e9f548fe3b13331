/*
 * Declares a serializable dictionary type from GameStats keys to int values.
 */
using UnityEngine;
using System;

namespace WelroLor
{
	[Serializable]
	public class EnemyStatsLevelDictionary : SerializableDictionary<GameStats,int> { }
}
