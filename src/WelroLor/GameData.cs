/*
 * Holds tuning values as a scriptable asset: roll distances and durations for an initial and a
 * final phase, screen-shake damping, duration and per-hit factors, a STR buff boost factor and a
 * roll-distance debug flag.
 */
using UnityEngine;
using Rendavio;

namespace WelroLor
{
	public class GameData : MightyScriptableObject
	{
        public bool DebugRollDistance = false;
		[Header ("Roll Data")]
		public float m_rollInitialDistance = 4.0f;
		public float m_rollInitialDuration = 0.23f;
        public float m_rollFinalDistance = 1.0f;
		public float m_rollFinalDuration = 0.15f;

        [Header("Shake Data")]
        public float m_baseShakeDamping = 0.1f;
        public float m_baseShakeDuration = 0.2f;
        public float m_baseShakeFactorCriticalHit = 0.4f;
        public float m_baseShakeFactorRegularHit = 0.2f;

        public float m_boostFactorSTRBuff = 2.0f;
	}
}
