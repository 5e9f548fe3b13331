/*
 * When the player's collider enters the box trigger, sets the boss intro signal and deactivates
 * the GameObject, so it fires once until reactivated.
 */
using UnityEngine;
using Rendavio;
using MightyAttributes;

namespace WelroLor
{
    [RequireComponent(typeof(BoxCollider))]
    public class BossIntroTrigger : MonoBehaviourExtended
    {
        /* Unity */
        void OnTriggerEnter(Collider collider)
        {
            if (WelroLorEntitiesManager.Instance.IsPlayersCollider(collider))
            {
                MightyBaseGame.Instance.SetSignal(GameSignals.StartBossIntro);
                gameObject.SetActive(false);
            }
        }
    }
}
