/*
 * Follow camera for normal play. The camera sits at a fixed offset from the player, scaled by a
 * zoom factor, and looks at a point slightly toward the camera side of the player. Each update
 * damps the position and target toward those goals. Horizontal movement input pulls the camera
 * back by up to 30 percent.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class GameCamera : CameraMan
    {
        private const float MAX_DEZOOM_OFFSET = 1.3f;
        private const float MIN_DEZOOM_OFFSET = 1.0f;

        private Vector3             m_cameraDirection;
        private Vector3             m_cameraPosOffset           = new Vector3(9.5f, 12.6f, 8.7f);
        private float               m_cameraTargetOffsetFactor  = 1.745f;
        private HumanGamePlayer     m_characterRef;
        private float               m_zoomOffset                = MIN_DEZOOM_OFFSET;
        
        public GameCamera(CameraManager manager, GameObject linkedEntity)
            : base(manager, linkedEntity)
        {
            m_characterRef = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
            // The horizontal part of the offset, normalized, which is about (0.738, 0, 0.675).
            m_cameraDirection = m_cameraPosOffset;
            m_cameraDirection.y = 0.0f;
            m_cameraDirection = m_cameraDirection.normalized;
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            Vector3 characterPos = m_characterRef.transform.position;

            newPos = characterPos + m_cameraPosOffset * m_zoomOffset;
            // The look point sits 1.745 units from the character toward the camera side.
            newTarget = characterPos + m_cameraDirection * m_cameraTargetOffsetFactor;
        }

        public override void Stop()
        {
            
        }

        public override void ManualUpdate(GameObject linkedEntity,
                                          ref Vector3 newPos,
                                          ref Vector3 newTarget)
        {
            Vector2 moveDir = m_characterRef.InputMode.MoveOffset2D.normalized;

            // Zoom changes only while there is input, so the last value holds when the player
            // stands still.
            if (moveDir.sqrMagnitude > 0.0f)
            {
                // The factor is the size of the input's x component. Pure x gives a goal of 1.3,
                // pure y gives 1.0, and a diagonal gives about 1.21.
                float NDotU = Mathf.Abs(Vector2.Dot(moveDir, Vector2.right));
                float offset = NDotU * (MAX_DEZOOM_OFFSET - MIN_DEZOOM_OFFSET);

                m_zoomOffset = ExtendedMath.Damping(m_zoomOffset, 1.0f + offset,
                                                    TimeManager.GameDeltaTime, 0.9f);
            }

            // Here the entity passed in is followed, while Start reads the stored player.
            Vector3 characterPos = linkedEntity.transform.position;
            newPos = ExtendedMath.Damping(newPos, characterPos + m_cameraPosOffset * m_zoomOffset,
                                          TimeManager.GameDeltaTime, 0.01f);

            newTarget = ExtendedMath.Damping(newTarget, characterPos + m_cameraDirection * m_cameraTargetOffsetFactor,
                                             TimeManager.GameDeltaTime, 0.01f);
        }
    }
}
