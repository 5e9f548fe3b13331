/*
 * Camera shot for a boss introduction. Start fixes a final position five units back from the boss
 * along the player-to-boss line and a look target above the boss. Each update damps the camera
 * toward both, and it raises the StopBossIntro signal on every update once close enough.
 */
using Rendavio;
using UnityEngine;

namespace WelroLor
{
    public sealed class BossIntroCamera : CameraMan
    {
        private HumanGamePlayer m_player;
        private Vector3 m_playerPosition;
        private Vector3 m_bossPosition;
        private Vector3 m_finalPos;
        private Vector3 m_finalTarget;

        public BossIntroCamera(CameraManager manager, GameObject linkedEntity)
            : base(manager, linkedEntity)
        {
            m_player = (HumanGamePlayer)linkedEntity.GetComponent<GameCharacter>();
        }

        public override void Start(ref Vector3 newPos, ref Vector3 newTarget)
        {
            // The approach direction comes from where the player stands now.
            m_playerPosition = m_player.transform.position;
            // The boss position is read once here and is not followed later.
            m_bossPosition = SingletonMonoBehaviour<WelroLorEntitiesManager>.Instance.GetBossPosition();

            m_finalPos = new Vector3(m_bossPosition.x, 1.0f, m_bossPosition.z);
            m_finalTarget = new Vector3(m_bossPosition.x, 2.5f, m_bossPosition.z);

            // Includes the vertical difference, so height changes shift the final point. If player
            // and boss share a position, the normalized vector is zero and the camera heads
            // straight for the boss.
            Vector3 direction = (m_bossPosition - m_playerPosition).normalized;

            // For example, with the boss at (10,0,0) and the player at the origin, the final
            // position is (5,1,0).
            m_finalPos = m_finalPos - direction * 5.0f;
        }

        public override void Stop()
        {

        }

        public override void ManualUpdate(GameObject linkedEntity,
                                          ref Vector3 newPos,
                                          ref Vector3 newTarget)
        {
            newPos = ExtendedMath.Damping(newPos, m_finalPos, Time.deltaTime, 1.0f);
            newTarget = ExtendedMath.Damping(newTarget, m_finalTarget, Time.deltaTime, 1.0f);

            // A squared distance under 2.5 means within about 1.58 units.
            if ((newPos - m_finalPos).sqrMagnitude < 2.5f)
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.SetSignal(GameSignals.StopBossIntro);
            }
        }
    }
}
