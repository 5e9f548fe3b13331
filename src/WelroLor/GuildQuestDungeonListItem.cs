/*
 * Holds an input field and a dropdown for one dungeon quest row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor {
    public class GuildQuestDungeonListItem : MonoBehaviour {
        public InputField InputField;
        public Dropdown Dropdown;
    }
}
