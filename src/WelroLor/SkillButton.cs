/*
 * Runs a skill button whose look comes from an Animator that is frozen and stepped by hand.
 * Initialize either binds a skill index and icon or marks the slot empty and disabled. A progress
 * value pushed through OnSkillProgressChanged is applied each tick by ManualUpdate via Refresh,
 * which fires triggers for reload, partial charge and readiness. QuickRefresh snaps to the latest
 * value instead, and TryCastSkill sends the bound index to the command receiver.
 */
using Rendavio;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
	[RequireComponent(typeof(CommandsEmitter), typeof(Button), typeof(Animator))]
	public class SkillButton : MonoBehaviourExtended
	{
		protected static class SkillButtonConstants
		{
			/// <summary>
			/// Triggers are kept as hashed IDs so SetTrigger does not hash the name on each call.
			/// </summary>
			public static int ANIMATOR_PARAMETER_ONBUMP = Animator.StringToHash("OnBump");
			public static int ANIMATOR_PARAMETER_ONRELOAD = Animator.StringToHash("OnReload");
			public static int ANIMATOR_PARAMETER_ONREADY = Animator.StringToHash("OnReady");
			public static int ANIMATOR_PARAMETER_ONQUICKREADY = Animator.StringToHash("OnQuickReady");
			public static int ANIMATOR_PARAMETER_ONDISABLE = Animator.StringToHash("OnDisable");
		}
		
		[SerializeField]
		private Image[] m_skillIconContainers = new Image[4];
		
		private CommandsEmitter m_CommandsEmitter;
		private Button m_Button;
		public bool IsEnabled { get { return m_Button.enabled; } }
		
		public RuntimeAnimatorController m_AnimatorAsset;
		public ProgressBar m_MainBar;
		public ProgressBar m_SecondaryBar;
		private Animator m_Animator;
		
		private int m_SkillIndex = int.MinValue;
		public bool IsEmpty { get { return m_SkillIndex == int.MinValue; } }
		public int SkillIndex { get { return m_SkillIndex; } }

		private float m_ProgressLatest;
		private float m_Progress;

		void Awake()
		{
			m_Button = GetComponent<Button>();
			m_CommandsEmitter = GetComponent<CommandsEmitter>();
			m_Animator = GetComponent<Animator>();
		}
		
		public void Initialize(int skillIndex, SkillData skillData)
		{
			if (skillData != null)
			{
				m_SkillIndex = skillIndex;
				Initialize_Enabled(skillData);
			}
			else
			{
				// Resetting to the sentinel makes IsEmpty true for a slot with no skill.
				m_SkillIndex = int.MinValue;
				Initialize_Disabled();
			}
		}

		protected void Initialize_Enabled(SkillData skillData)
		{
			if (skillData.m_icon != null)
			{
				// Every container gets the same sprite; a null icon leaves the existing sprites in
				// place.
				for (int i = 0; i < m_skillIconContainers.Length; ++i)
				{
					m_skillIconContainers[i].sprite = skillData.m_icon;
				}
			}

			m_Animator.runtimeAnimatorController = m_AnimatorAsset;
			// Speed 0 freezes the animator so it advances only when Refresh or QuickRefresh steps
			// it.
			m_Animator.speed = 0;
			
			QuickRefresh();
		}

		protected void Initialize_Disabled()
		{
			m_Animator.runtimeAnimatorController = m_AnimatorAsset;
			m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONDISABLE);
			m_Button.enabled = false;
		}

		public void TryCastSkill()
		{
			CommandsReceiver commandsController = m_CommandsEmitter.CommandsController;
			if (commandsController == null)
			{
				return;
			}

			// Progression is recorded only when the receiver accepts the cast. With no receiver,
			// nothing is sent.
			bool canSkill = commandsController.NotifySkill(m_SkillIndex, false);
			if (canSkill)
			{
				SingletonMonoBehaviour<MightyGlobalData>.Instance.ProgressionMonitor.NotifyProgression(TrackedProgressionValue.SkillUsed, null, false);
			}
		}

		public void OnSkillProgressChanged(float skillProgress)
		{
			m_ProgressLatest = skillProgress;
		}

		public override void ManualUpdate()
		{
			Refresh(m_ProgressLatest);
		}

		public void Refresh(float progressValue)
		{
			float deltaTime = TimeManager.GUIDeltaTime;
			if (deltaTime == 0 || gameObject.activeInHierarchy == false)
			{
				return;
			}
			
			if (m_Progress != progressValue)
			{
				// A drop in progress means the charge restarted, so the reload state plays and the
				// button locks. Going from 1 to 0.2 fires OnReload and then OnBump; going from 1
				// to 0 fires only OnReload.
				if (m_Progress > progressValue)
				{
					m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONRELOAD);
					m_Button.enabled = false;
				}

				m_Progress = progressValue;

				if (m_Progress > 0)
				{
					// Only an exact 1 re-enables the button; any value strictly between 0 and 1
					// bumps the charge animation.
					if(m_Progress == 1)
					{
						m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONREADY);
						m_Button.enabled = true;
					}
					else
					{
						m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONBUMP);
					}
				}
			}
			m_MainBar.Update(m_Progress);
			m_SecondaryBar.Update(m_Progress);
			
			// The animator runs for 1 frame, then is stopped again.
			m_Animator.speed = 1;
			// Stepping by the GUI delta time ties the animation to the GUI clock rather than the
			// animator's own timing.
			m_Animator.Update(deltaTime);
			m_Animator.speed = 0;
		}
		
		public void QuickRefresh()
		{
			// Adopts the latest pushed value directly, so the next Refresh sees no change unless
			// progress moves again.
			m_Progress = m_ProgressLatest;
			if (m_Progress == 1)
			{
				m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONQUICKREADY);
				m_Button.enabled = true;
			}
			else
			{
				m_Animator.SetTrigger(SkillButtonConstants.ANIMATOR_PARAMETER_ONRELOAD);
				m_Button.enabled = false;
			}

			m_MainBar.QuickFill(m_Progress);
			m_SecondaryBar.QuickFill(m_Progress);
			
			// The animator runs for 1 frame, then is stopped again.
			m_Animator.speed = 1;
			// A fixed small step lets the chosen trigger take effect without depending on the GUI
			// delta time.
			m_Animator.Update(0.01f);
			m_Animator.speed = 0;
		}
	}
}
