using UnityEngine;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Dungeon Icon in the level map.
    /// </summary>
    public class FloorComponent : MonoBehaviourExtended
    {
        /********************************************
         * Member
         */
        [SerializeField] private GameObject m_active;
        [SerializeField] private GameObject m_inactive;

        /********************************************
         * Methods
         */

        /// <summary>
        /// Tell us if the dungeon is unlocked
        /// </summary>
        public void SetDungeonInfo(bool isCurrentFloor)
        {
            // Exactly one of the two icon objects is active at any time.
            m_active.SetActive(isCurrentFloor);
            // Both states are always set together so an icon never shows both or neither.
            m_inactive.SetActive(!isCurrentFloor);
        }
    }
}
