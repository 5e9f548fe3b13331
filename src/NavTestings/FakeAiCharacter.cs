using System;
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Wanders forever: wait, pick a random point, walk there, then wait again.
	/// </summary>
	[RequireComponent(typeof(NavMeshAgent))]
	public class FakeAiCharacter : MonoBehaviour {

		private float m_Speed = 2.0f;
		private float m_WaitDuration = 0.5f;

		public enum eFakeAiState
		{
			eFakeAi_Wait,
			eFakeAi_ChosePath,
			eFakeAi_Move
		}

		private eFakeAiState m_State;
		private NavMeshAgent m_Agent;
		private float m_WaitRemainingDuration;
		private Vector3 m_NextPosition;
		private int m_FailCount;
		private Animator[] m_animators;

		// Use this for initialization
		void Start () { 
			m_Agent = GetComponent<NavMeshAgent>();
			m_animators = GetComponentsInChildren<Animator>();
		}

		void ComputeTargetPosition()
		{
			// The direction is normalized, so the target is always exactly m_Speed * 8 away, 16
			// units at the default speed of 2.
			Vector2 targetPosSlow= UnityEngine.Random.insideUnitCircle.normalized*m_Speed*8;
			m_NextPosition = transform.position + new Vector3(targetPosSlow.x, 0, targetPosSlow.y);
		}

		/// <summary>
		/// Runs the leave handler of the current state before the enter handler of the new one, so
		/// enter code sees the new state.
		/// </summary>
		void SetState(eFakeAiState newState)
		{		
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_Wait: OnLeaveWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnLeaveChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnLeaveMove(); break;
			default: break;
			}
			
			m_State = newState;
			
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_Wait: OnEnterWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnEnterChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnEnterMove(); break;
			default: break;
			}
		}

		// Update is called once per frame
		void Update() {
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_Wait: OnUpdateWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnUpdateChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnUpdateMove(); break;
			default: break;
			}

			// on set MoveSpeed parameter so the animator will switch from Walk to Run
			float moveSpeedNormalized = m_Agent.velocity.magnitude / m_Agent.speed;
			foreach (Animator animator in m_animators)
			{
				animator.SetFloat("MoveSpeed", moveSpeedNormalized);
			}
		}

		void OnEnterWait()
		{
			m_WaitRemainingDuration = m_WaitDuration;
		}
		void OnUpdateWait()
		{
			m_WaitRemainingDuration -= Time.deltaTime;
			if (m_WaitRemainingDuration <= 0)
			{
				SetState(eFakeAiState.eFakeAi_ChosePath);
			}
		}
		void OnLeaveWait()
		{
		}
		
		void OnEnterChosePath()
		{
			// Each retry happens on a later frame, so a point off the mesh just costs one more
			// frame.
			m_FailCount = 0;
			ComputeTargetPosition();
			m_Agent.destination = m_NextPosition;
		}
		void OnUpdateChosePath()
		{
			if (m_Agent.pathStatus == NavMeshPathStatus.PathComplete)
			{
				SetState(eFakeAiState.eFakeAi_Move);
			}
			else
			{
				m_FailCount ++;
				ComputeTargetPosition();
				m_Agent.destination = m_NextPosition;
			}
		}
		void OnLeaveChosePath()
		{
		}
		
		void OnEnterMove()
		{
		}
		void OnUpdateMove()
		{
			// A 0.5 unit margin counts as arrival so the agent does not stall short of the exact
			// point.
			if (m_Agent.remainingDistance <= 0.5)
			{
				SetState(eFakeAiState.eFakeAi_Wait);
			}
		}
		void OnLeaveMove()
		{
		}

	}
}
