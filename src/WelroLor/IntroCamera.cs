/*
 * Opening camera shot. Start places the camera at a fixed offset from the player, looking along a
 * set direction. Each update moves it backward along that direction at half a unit per second.
 * After two seconds it asks the game to stop the intro sequence.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class IntroCamera : CameraMan
    {
        private float               m_introDuration     = 2.0f;
        private float               m_introTimer        = 2.0f;
        private bool                m_fadeStarted       = false;
        private Vector3             m_targetNorm        = Vector3.zero;
        private HumanGamePlayer     m_characterRef;

        public IntroCamera(CameraManager manager, GameObject linkedEntity)
            : base(manager, linkedEntity)
        {
            m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 characterPos = m_characterRef.transform.position;

            newPos = characterPos + new Vector3(8.5f, 5.2f, 3.4f);
            newTarget = characterPos + new Vector3(7.6f, 4.7f, 3.2f);

            // The viewing direction is fixed here, so later updates leave the target where Start
            // put it.
            m_targetNorm = (newTarget - newPos).normalized;

            m_introTimer = m_introDuration;
            m_fadeStarted = false;
        }

        public override void Stop()
        {
            
        }

        public override void ManualUpdate(GameObject linkedEntity,
                                          ref Vector3 newPos,
                                          ref Vector3 newTarget)
        {
            // Subtracting the view direction moves the camera away from its target.
            newPos = newPos - m_targetNorm * TimeManager.GameDeltaTime * 0.5f;

            m_introTimer -= TimeManager.GameDeltaTime;
            // The flag makes StopIntroSequence run once per Start even as the timer keeps falling.
            if (m_introTimer <= 0.0f && !m_fadeStarted)
            {
                m_fadeStarted = true;
                SingletonMonoBehaviour<MightyBaseGame>.Instance.StopIntroSequence();
            }
        }
    }
}
