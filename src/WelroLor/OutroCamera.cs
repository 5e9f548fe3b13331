/*
 * Closing camera shot. Start records the current camera pose and picks a goal behind the player at
 * a fixed height, looking at the player. Each update damps a counter from 3.5 toward zero and
 * blends from the recorded pose to the goal by the fraction used up.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class OutroCamera : CameraMan
    {
        private const float MAX_DAMP = 3.5f;
        private HumanGamePlayer m_characterRef;
        private Vector3 m_destinationPos;
        private Vector3 m_destinationTarget;
        private Vector3 m_initialPos;
        private Vector3 m_initialTarget;
        private float m_damp;

        public OutroCamera(CameraManager manager, GameObject linkedEntity)
            : base(manager, linkedEntity)
        {
            m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 forwardDir    = m_cameraManager.transform.forward;
            // This is not renormalized, so when the camera is tilted the backoff below is under
            // five units.
            forwardDir = new Vector3(forwardDir.x, 0.0f, forwardDir.z);

            m_initialPos    = newPos;
            m_initialTarget = newTarget;

            Vector3 characterPos  = m_characterRef.transform.position;
            m_destinationPos = characterPos - forwardDir * 5.0f;
            m_destinationPos.Set(m_destinationPos.x, 2.5f, m_destinationPos.z);
            m_destinationTarget  = characterPos;
            m_destinationTarget.Set(m_destinationTarget.x, 1.5f, m_destinationTarget.z);

            m_damp  = MAX_DAMP;
        }

        public override void Stop()
        {

        }

        public override void ManualUpdate(GameObject linkedEntity, 
                                          ref Vector3 newPos, 
                                          ref Vector3 newTarget)
        {
            m_damp = ExtendedMath.Damping(m_damp, 0.0f, Time.deltaTime, 0.1f);

            // Runs from 0 at start toward 1. For example, a damp of 1.75 gives 0.5, halfway to the
            // goal.
            float lerpValue = 1.0f - m_damp / MAX_DAMP;

            newPos = Vector3.Lerp(m_initialPos, m_destinationPos, lerpValue);
            newTarget = Vector3.Lerp(m_initialTarget, m_destinationTarget, lerpValue);
        }
    }
}
