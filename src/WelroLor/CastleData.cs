using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{

	/// <summary>
	/// Castle data.
	/// Is the description of the set of quests present in this castle.
	/// </summary>
	public sealed class CastleData : MightyScriptableObject
	{
		

		/// <summary>
		/// Castle description.
		/// </summary>
		public List<QuestData> Quests = new List<QuestData>();

		/// <summary>
		/// Armor element. As of 2017/05, each quest wears the same element within a castle.
		/// </summary>
		public GearElement			Element;

		/// <summary>
		/// Name string localization ID.
		/// </summary>
		public string NameLocalizationId;

		#region Accessors
		public string CastleId
		{
			get { return Guid; }
		}

		/// <summary>
		/// The index is a byte, so at most 256 quests can be addressed.
		/// </summary>
		public QuestData GetQuest(byte index)
		{
			// An index at or beyond Count throws instead of returning null.
			if (Quests.Count <= index)
			{
				throw new IndexOutOfRangeException("index " + index + " is out of range.");
			}
			return Quests[index];
		}
		#endregion
	}
}
