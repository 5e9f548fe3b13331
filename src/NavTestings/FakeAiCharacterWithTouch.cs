using System.Diagnostics;      
using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Walks to the point where a left click or tap meets the ground plane, and waits for input
	/// again after a failed path or on arrival.
	/// </summary>
	public class FakeAiCharacterWithTouch : MonoBehaviour {

		public enum eFakeAiState
		{
			eFakeAi_WaitInput,
			eFakeAi_ChosePath,
			eFakeAi_Move
		}
		
		private eFakeAiState m_State;
		private NavMeshAgent m_Agent;
		private Vector3 m_NextPosition;

		void Start () { 
			m_Agent = GetComponent<NavMeshAgent>();
		}

		void ComputeTargetPosition()
		{
		}
	
		void SetState(eFakeAiState newState)
		{		
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_WaitInput: OnLeaveWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnLeaveChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnLeaveMove(); break;
			default: break;
			}
			
			m_State = newState;
			
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_WaitInput: OnEnterWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnEnterChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnEnterMove(); break;
			default: break;
			}
		}
		void Update() {
			switch (m_State)
			{
			case eFakeAiState.eFakeAi_WaitInput: OnUpdateWait(); break;
			case eFakeAiState.eFakeAi_ChosePath: OnUpdateChosePath(); break;
			case eFakeAiState.eFakeAi_Move: OnUpdateMove(); break;
			default: break;
			}

			// ON CLICK, move to mouse
			if (Input.GetMouseButtonDown(0))
			{
				// get Ray from mouse
				Ray mouseRay = Camera.allCameras[0].ScreenPointToRay(Input.mousePosition);

				// The click point is stored before entering ChosePath, whose enter handler sends
				// it to the agent.
				PickPosition(mouseRay, out m_NextPosition);

				SetState(eFakeAiState.eFakeAi_ChosePath);
			}

			// on set MoveSpeed parameter so the animator will switch from Walk to Run
			float moveSpeedNormalized = m_Agent.velocity.magnitude / m_Agent.speed;
			// Animators are fetched again every frame, so children added at runtime are picked up
			// too.
			Animator[] animators = GetComponentsInChildren<Animator>();
			foreach (Animator a in animators)
			{
				a.SetFloat("MoveSpeed", moveSpeedNormalized);
			}
		}

		/// <summary>
		/// Clears any leftover path so the agent stops when it goes back to waiting for input.
		/// </summary>
		void OnEnterWait()
		{
			// hard reset the path
			m_Agent.ResetPath();
		}

		/// <summary>
		/// Intersects the ray with the horizontal plane through the world origin, taking the camera
		/// position as the ray start.
		/// </summary>
		void PickPosition(Ray ray, out Vector3 pickedPosition)
		{
			Vector3 n = ray.direction.normalized;
			
			float dn = Vector3.Dot(Vector3.up, n);
			// A ray parallel to the ground never meets the plane, so it falls back to the camera
			// position with z cleared.
			if (0 != dn)
			{
				float d = Vector3.Dot(Vector3.up, ray.origin);
				// Distance along the ray to the plane; for example, an origin at height 10 and a
				// direction with y -0.5 gives 20.
				float dCoeff = -d / dn;
				
				pickedPosition = Camera.allCameras[0].transform.position + n * dCoeff;
			}
			else
			{
				pickedPosition = Camera.allCameras[0].transform.position;
				pickedPosition.z = 0;
			}
		}

		void OnUpdateWait()
		{
		}
		void OnLeaveWait()
		{
		}
		
		void OnEnterChosePath()
		{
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
				print("fail");
				SetState(eFakeAiState.eFakeAi_WaitInput);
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
			// Leaves Move as soon as the path is partial or invalid.
			if (m_Agent.pathStatus != NavMeshPathStatus.PathComplete)
			{
				SetState(eFakeAiState.eFakeAi_WaitInput);
				return;
			}

			// debug line on targeted destination
			UnityEngine.Debug.DrawLine(m_NextPosition, m_NextPosition + new Vector3(0,15,0), Color.red);
			
			// reached destination, go back in WaitInput
			if (m_Agent.remainingDistance <= 2)
			{
				SetState(eFakeAiState.eFakeAi_WaitInput);
			}
		}
		void OnLeaveMove()
		{
		}
	}
}
