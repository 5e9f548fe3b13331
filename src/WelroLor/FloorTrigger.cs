/*
 * Reports a floor change the first time the player's collider enters the box trigger, then
 * disables itself.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    [RequireComponent(typeof(BoxCollider))]
    public class FloorTrigger : MonoBehaviourExtended
    {
        /// <summary>
        /// Unity still sends trigger messages to disabled scripts, so this flag is what makes the
        /// trigger fire once.
        /// </summary>
        private bool usedOnceAlready = false;

        /* Unity */
        void OnTriggerEnter(Collider collider)
        {
            if (!usedOnceAlready)
            {
                if (WelroLorEntitiesManager.Instance.IsPlayersCollider(collider))
                {
                    MightyBaseGame.Instance.FloorChangeTriggered();
                    this.enabled = false;
                    this.usedOnceAlready = true;
                }
            }
        }
    }
}
