using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Passes the agent's normalized speed to every child Animator so the blend can switch from
	/// walk to run.
	/// </summary>
	public class LinkNavMeshAgentToAnimator : MonoBehaviour {

		NavMeshAgent m_navMeshAgent;

		void Start () {
			m_navMeshAgent = GetComponent<NavMeshAgent> ();
		}

		void Update () {
			// on set MoveSpeed parameter so the animator will switch from Walk to Run
			float moveSpeedNormalized = m_navMeshAgent.velocity.magnitude / m_navMeshAgent.speed;
			Animator[] animators = GetComponentsInChildren<Animator>();
			foreach (Animator a in animators)
			{
				a.SetFloat("MoveSpeed", moveSpeedNormalized);
			}
		}
	}
}
