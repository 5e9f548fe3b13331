/*
 * Asset holding the serialized list of daily quest descriptors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WelroLor {

	public class DailyQuestsHolder : MightyScriptableObject {
        [SerializeField]
        public List<DailyQuestDescriptor> QuestList;
	}
}
