using UnityEngine;

using Rendavio;

namespace NavTestings
{
	/// <summary>
	/// Starts the wall in the shown state and turns the object off once its animator reaches
	/// Hidden.
	/// </summary>
	public class NavBigWallFSM : MonoBehaviour {

		private Animator m_Animator;

		// Use this for initialization
		void Awake () {
			m_Animator = GetComponent<Animator>();
			m_Animator.SetBool("ShouldHide", false);
			m_Animator.SetBool("ShouldShow", true);
		}

		// Update is called once per frame
		void Update () {
			if (m_Animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden"))
				gameObject.SetActive(false);
		}
	}
}
