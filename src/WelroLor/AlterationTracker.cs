/*
 * Draws one alteration slot: an icon, a mask image whose fillAmount shows progress, and a label
 * for the stack size. Incoming values are only stored as latest values. ManualUpdate applies them
 * through Refresh, which writes to the UI only when a value differs from the one last applied.
 * Reset blanks the slot, and a null icon is how the coordinator recognises a free slot.
 */
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace WelroLor
{
    [RequireComponent(typeof(Image))]
    public sealed class AlterationTracker : Rendavio.MonoBehaviourExtended
    {
        #region Constants
        private static class AlterationTrackerConstants
        {
            /// <summary>
            /// The applied defaults and the latest defaults differ (-1 against 0), so the first
            /// Refresh after a Reset always writes both the fill and the label.
            /// </summary>
            public static float PROGRESS_DEFAULT_VALUE = -1.0f;
            public static float PROGRESS_LASTEST_DEFAULT_VALUE = 0.0f;

            public static int STACK_DEFAULT_VALUE = -1;
            public static int STACK_LASTEST_DEFAULT_VALUE = 0;

            /// <summary>
            /// Initial capacity of the reused builder in which the stack label is rebuilt.
            /// </summary>
            public static int STACK_STRING_BUILDER_LENGTH = 4;
            public static string STACK_STRING_BUILDER_FORMAT = "{0:D}";
        }
        #endregion


        private Image m_AlterationIcon = null;

        [SerializeField]
        private Image m_AlterationIconMask = null;

        [SerializeField]
        private Text m_AlterationStack = null;

        private StringBuilder m_AlterationStackStringBuilder = new StringBuilder(AlterationTrackerConstants.STACK_STRING_BUILDER_LENGTH);

        private float m_Progress = AlterationTrackerConstants.PROGRESS_DEFAULT_VALUE;
        private float m_ProgressLatest = AlterationTrackerConstants.PROGRESS_LASTEST_DEFAULT_VALUE;

        private int m_StackSize = AlterationTrackerConstants.STACK_DEFAULT_VALUE;
        private int m_StackSizeLatest = AlterationTrackerConstants.STACK_LASTEST_DEFAULT_VALUE;


        private void Awake()
        {
            m_AlterationIcon = GetComponent<Image>();

            // Starts the slot blank, which is what IsEmpty reports as a free slot.
            Reset();
        }

        public void SetAlterationIcon(Sprite alterationIcon)
        {
            m_AlterationIcon.sprite = alterationIcon;
            // The white tint makes the sprite visible again after Reset tinted it clear.
            m_AlterationIcon.color = Color.white;
        }

        public void Reset()
        {
            // Empties the builder and the label, hides the icon, empties the mask and returns both
            // value pairs to their defaults.
            m_AlterationStackStringBuilder.Remove(0, m_AlterationStackStringBuilder.Length);
            m_AlterationStack.text = m_AlterationStackStringBuilder.ToString();

            m_AlterationIcon.sprite = null;
            m_AlterationIcon.color = Color.clear;

            m_AlterationIconMask.fillAmount = 0.0f;

            m_Progress = AlterationTrackerConstants.PROGRESS_DEFAULT_VALUE;
            m_ProgressLatest = AlterationTrackerConstants.PROGRESS_LASTEST_DEFAULT_VALUE;

            m_StackSize = AlterationTrackerConstants.STACK_DEFAULT_VALUE;
            m_StackSizeLatest = AlterationTrackerConstants.STACK_LASTEST_DEFAULT_VALUE;
        }

        /// <summary>
        /// A null sprite marks a free slot; Reset sets it, and SetAlterationIcon clears it unless
        /// it is given null.
        /// </summary>
        public bool IsEmpty()
        {
            return m_AlterationIcon.sprite == null;
        }

        /// <summary>
        /// Copies the icon and the last applied progress and stack into the target's latest values;
        /// the target draws them on its next ManualUpdate.
        /// </summary>
        public void CloneDataTo(AlterationTracker alterationTracker)
        {
            alterationTracker.SetAlterationIcon(m_AlterationIcon.sprite);
            alterationTracker.OnAlterationProgressChanged(m_Progress, (byte)m_StackSize);
        }

        /// <summary>
        /// Only stores the values; nothing is drawn until ManualUpdate.
        /// </summary>
        public void OnAlterationProgressChanged(float alterationProgress, byte stackSize = 1)
        {
            m_ProgressLatest = alterationProgress;
            m_StackSizeLatest = stackSize;
        }

        // MightyGUIController updates with Rendavio framework
        public override void ManualUpdate()
        {
            Refresh(m_ProgressLatest, m_StackSizeLatest);
        }

        public void Refresh(float progressValue, int stackSizeValue)
        {
            // Skipped with a zero GUI delta time or when the object is inactive; the latest values
            // stay stored and are applied later.
            if (Rendavio.TimeManager.GUIDeltaTime == 0.0f ||
                !gameObject.activeInHierarchy)
                return;

            if (m_Progress != progressValue)
            {
                m_Progress = progressValue;

                // Unity keeps fillAmount within 0 to 1, so progress is expected in that range.
                m_AlterationIconMask.fillAmount = m_Progress;
            }

            if (m_StackSize != stackSizeValue)
            {
                m_StackSize = stackSizeValue;

                m_AlterationStackStringBuilder.Remove(0, m_AlterationStackStringBuilder.Length);
                
                // A stack of 0 or 1 leaves the label empty; a stack of 3 shows "3".
                if (m_StackSize > 1)
                {
                    m_AlterationStackStringBuilder.AppendFormat(CultureInfo.InvariantCulture, AlterationTrackerConstants.STACK_STRING_BUILDER_FORMAT, m_StackSize);
                }
                
                m_AlterationStack.text = m_AlterationStackStringBuilder.ToString();
            }
        }
    }
}
