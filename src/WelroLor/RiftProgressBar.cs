/*
 * Drives two bars on a rift display, one for a timer and one for completion, each with an icon
 * that follows the bar's fill edge. Callers push new values through the two change handlers, which
 * only store them. ManualUpdate then applies the stored values once per tick through Refresh,
 * which does nothing while GUI time is stopped or the object is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

namespace WelroLor
{	
	public class RiftProgressBar : MonoBehaviourExtended
	{ 
		[SerializeField]
		private ProgressBar m_CompletionProgressBar;
		[SerializeField]
		private ProgressBar m_TimerProgressBar;
		[SerializeField]
		private RectTransform m_CompletionIcon;
		[SerializeField]
		private RectTransform m_TimerIcon;
		[SerializeField]
		private float m_FillAmountStart = 0.13f;
		[SerializeField]
		private float m_FillAmountEnd = 0.87f;
		/// <summary>
		/// Starts at -1 so the first Refresh with any progress in 0–1 counts as a change and draws
		/// the bar.
		/// </summary>
		private float m_TimerProgress = -1;
		private float m_TimerProgressLatest;
		private float m_CompletionProgress = -1;
		private float m_CompletionProgressLatest;

		private void Awake()
		{
		}

		public void OnTimerProgressChanged(float timerProgress)
		{
			m_TimerProgressLatest = timerProgress;
		}
	
		public void OnCompletionProgressChanged(float completionProgress)
		{
			m_CompletionProgressLatest = completionProgress;
		}

		public override void ManualUpdate()
		{
			Refresh(m_TimerProgressLatest, m_CompletionProgressLatest);
		}

		public void Refresh(float timerProgress, float completionProgress)
		{
			float deltaTime = TimeManager.GUIDeltaTime;
			if (deltaTime == 0 || gameObject.activeInHierarchy == false)
			{
				return;
			}

			if (m_TimerProgress != timerProgress)
			{
				m_TimerProgress = timerProgress;
				// Maps progress into the visible band of the bar. Lerp clamps to 0–1, so with the
				// default band 0 gives 0.13, 0.5 gives 0.5 and 1 gives 0.87.
				float fill = Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_TimerProgress);
				m_TimerProgressBar.Update(fill);
				// Both horizontal anchors are pinned to the fill value so the icon sits on the
				// bar's edge, while the vertical anchors are kept.
				m_TimerIcon.anchorMin = new Vector2(fill, m_TimerIcon.anchorMin.y);
				m_TimerIcon.anchorMax = new Vector2(fill, m_TimerIcon.anchorMax.y);
			}
			
			if (m_CompletionProgress != completionProgress)
			{
				m_CompletionProgress = completionProgress;
				float fill = Mathf.Lerp(m_FillAmountStart, m_FillAmountEnd, m_CompletionProgress);
				m_CompletionProgressBar.Update(fill);
				m_CompletionIcon.anchorMin = new Vector2(fill, m_CompletionIcon.anchorMin.y);
				m_CompletionIcon.anchorMax = new Vector2(fill, m_CompletionIcon.anchorMax.y);
			}
		}
	}
}
