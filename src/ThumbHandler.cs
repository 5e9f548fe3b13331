/*
 * Draws a drag indicator that follows one pointer. A press fades in two sprites at the touch
 * point, and moving the pointer stretches the right sprite and turns the parent toward it. Release
 * plays one of three closing animations. Input arrives through the IControllable callbacks, which
 * convert screen positions into canvas units and restart a private state machine; its states read
 * and write the handler's fields through a back reference. Initialize must run before any callback
 * or ManualUpdate, because it finds the child objects, builds the machine and registers with
 * ControlManager. Animations advance only when ManualUpdate is called, using
 * TimeManager.GUIDeltaTime.
 */
using UnityEngine;
using UnityEngine.UI;
using Rendavio;

/// <summary>
/// Class that handles the thumb effect
/// </summary>
public class ThumbHandler : Rendavio.MonoBehaviourExtended, IControllable
{
    /// <summary>
    /// Keys of the state machine; None has no state registered in ThumbFSM.
    /// </summary>
    private enum ThumbStateIndex
    {
        None = 0,
        Hidden = 1,
        FadeIn,
        Hold,
        Retract,
        Bounce,
        FadeOut,
        ExpandFade
    }

	/// <summary>
	/// Registers one instance of every state except None, all sharing the same handler. The state
	/// constructors read the handler's sprites and parent, so these must already be found, which
	/// Initialize does before building this.
	/// </summary>
	private class ThumbFSM : FSM<ThumbStateIndex>
	{
		public ThumbFSM(ThumbHandler handler) : base()
		{
			m_StateMap.Add(ThumbStateIndex.Hidden, new HiddenState(handler));
			m_StateMap.Add(ThumbStateIndex.FadeIn, new FadeInState(handler));
			m_StateMap.Add(ThumbStateIndex.Hold, new HoldState(handler));
			m_StateMap.Add(ThumbStateIndex.Retract, new RetractState(handler));
			m_StateMap.Add(ThumbStateIndex.Bounce, new BounceState(handler));
			m_StateMap.Add(ThumbStateIndex.FadeOut, new FadeOutState(handler));
			m_StateMap.Add(ThumbStateIndex.ExpandFade, new ExpandFadeState(handler));
		}
	}

    private abstract class ThumbState : FSMState<ThumbStateIndex>
    {
        protected ThumbHandler handlerRef;
        public ThumbState(ThumbHandler handler)
        {
            handlerRef = handler;
        }
    }

    private class HiddenState : ThumbState
    {
        public HiddenState(ThumbHandler handler) : base(handler)
        {
            handlerRef = handler;
        }

        /// <summary>
        /// Entering Hidden deactivates both sprites and leaving it reactivates them, which is how
        /// they become visible when a press moves the machine on.
        /// </summary>
        public override void Enter()
        {
            handlerRef.m_rightSprite.SetActive(false);
            handlerRef.m_leftSprite.SetActive(false);
        }

        public override void Exit()
        {
            handlerRef.m_rightSprite.SetActive(true);
            handlerRef.m_leftSprite.SetActive(true);
        }
    }

    private class FadeInState : ThumbState
    {
        float currentTimer;
        Material thumbMaterial;
        Color baseColor;
        RectTransform rectRef;
        /// <summary>
        /// Caches the right sprite's Image material and its colour at construction. FadeOut and
        /// ExpandFade cache the same way and write only the alpha, so the RGB shown is the colour
        /// the material had when the machine was built.
        /// </summary>
        public FadeInState(ThumbHandler handler) : base(handler)
        {
            handlerRef = handler;
            Image img = handler.m_rightSprite.GetComponent<Image>();
            thumbMaterial = img.material;
            baseColor = thumbMaterial.color;
            rectRef = handlerRef.m_ThumbParent.GetComponent<RectTransform>();
        }
        /// <summary>
        /// Resets what a previous gesture may have left: alpha to 0, the parent at the press point
        /// and the right sprite at its unstretched width. NotifyInputPressed sets m_startPosition
        /// before starting this state, and that order must stay.
        /// </summary>
        public override void Enter()
        {
            currentTimer = 0;
            baseColor.a = 0;
            thumbMaterial.color = baseColor;
            rectRef.anchoredPosition = handlerRef.m_startPosition;
            RectTransform rect = (RectTransform)handlerRef.m_rightSprite.transform;
            rect.sizeDelta = new Vector2(handlerRef.m_initialWidth, rect.sizeDelta.y);
        }
        public override void ManualUpdate()
        {
            currentTimer += Rendavio.TimeManager.GUIDeltaTime;
            // Linear ramp clamped at 1: with m_fadeTime 0.1, alpha is 0.5 after 0.05 s.
            baseColor.a = Mathf.Min(currentTimer / handlerRef.m_fadeTime, 1);
            thumbMaterial.color = baseColor;
        }
        public override void Exit()
        {

        }
        /// <summary>
        /// Moves on to Hold once the full fade time has passed.
        /// </summary>
        public override bool GetNextState(ref ThumbStateIndex nextState)
        {
            if (currentTimer >= handlerRef.m_fadeTime)
            {
                nextState = ThumbStateIndex.Hold;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Adds no behaviour of its own; while it runs, NotifyInputMoved does the stretching and
    /// NotifyInputReleased picks the next state.
    /// </summary>
    private class HoldState : ThumbState
    {
        public HoldState(ThumbHandler handler) : base(handler)
        {

        }
    }

    /// <summary>
    /// Shrinks the stretch left by the last drag back along m_RetractCurve over m_retractTime, then
    /// hands over to Bounce.
    /// </summary>
    private class RetractState : ThumbState
    {
        private float animationTimer;
        public RetractState(ThumbHandler handler) : base(handler)
        {

        }
        public override void Enter()
        {
            animationTimer = 0;
        }

        public override void ManualUpdate()
        {
            animationTimer += Rendavio.TimeManager.GUIDeltaTime;
            float percent = Mathf.Min(animationTimer / handlerRef.m_retractTime, 1);
            RectTransform rect = (RectTransform)handlerRef.m_rightSprite.transform;
            // Width is the initial width plus the last drag length scaled by the curve, with the
            // added amount kept at or above -0.5. Example: a 200-unit drag and a curve value of
            // 0.25 give m_initialWidth + 50, and a curve value of 0 gives the initial width.
            rect.sizeDelta = new Vector2(handlerRef.m_initialWidth + Mathf.Max(handlerRef.m_stretchLength * handlerRef.m_RetractCurve.Evaluate(percent),-0.5f), rect.sizeDelta.y);
        }

        public override void Exit()
        {

        }

        public override bool GetNextState(ref ThumbStateIndex nextState)
        {
            // The comparison is strict, so the state runs at least one frame past m_retractTime,
            // where percent is already clamped to 1.
            if (animationTimer <= handlerRef.m_retractTime)
                return false;
            nextState = ThumbStateIndex.Bounce;
            return true;
        }
    }

    /// <summary>
    /// Squashes and stretches the two sprites horizontally along m_bounceCurve over m_bouncingTime.
    /// </summary>
    private class BounceState : ThumbState
    {
        float animationTime;
        public BounceState(ThumbHandler handler) : base(handler)
        {

        }

        public override void Enter()
        {
            animationTime = 0;
        }

        public override void ManualUpdate()
        {
            animationTime += Rendavio.TimeManager.GUIDeltaTime;
            // percent isn't clamped, so on the last frame the curve may be evaluated slightly past
            // 1.
            float percent = animationTime / handlerRef.m_bouncingTime;
            float animationValue = handlerRef.m_bounceCurve.Evaluate(percent);

            Vector3 vectValue = Vector3.one;
            // The right sprite rests mirrored (x scale -1) and the left at +1; a curve value v
            // gives them -v and 2 - v. Example: v = 1.2 yields -1.2 and 0.8, while v = 1 yields
            // the rest pose that Exit restores.
            vectValue.x *= -animationValue;
            handlerRef.m_rightSprite.transform.localScale = vectValue;
            vectValue = Vector3.one;
            vectValue.x *= 2 - animationValue;
            handlerRef.m_leftSprite.transform.localScale = vectValue;
        }

        public override void Exit()
        {
            handlerRef.m_leftSprite.transform.localScale = Vector3.one;
            handlerRef.m_rightSprite.transform.localScale = new Vector3(-1, 1, 1);
        }

        public override bool GetNextState(ref ThumbStateIndex nextState)
        {
            // Ends on the first frame where the time reaches m_bouncingTime, then fades out.
            if (animationTime < handlerRef.m_bouncingTime)
                return false;
            nextState = ThumbStateIndex.FadeOut;
            return true;
        }
    }

    private class FadeOutState : ThumbState
    {
        float currentTimer;
        Material thumbMaterial;
        Color baseColor;
        public FadeOutState(ThumbHandler handler) : base(handler)
        {
            handlerRef = handler;
            Image img = handler.m_rightSprite.GetComponent<Image>();
            thumbMaterial = img.material;
            baseColor = thumbMaterial.color;
        }

        /// <summary>
        /// Starts from full opacity whatever alpha the previous state left.
        /// </summary>
        public override void Enter()
        {
            currentTimer = 0;
            baseColor.a = 1;
            thumbMaterial.color = baseColor;
        }
        public override void ManualUpdate()
        {
            currentTimer += Rendavio.TimeManager.GUIDeltaTime;
            // Mirrors FadeIn and shares m_fadeTime with it.
            baseColor.a = 1 - Mathf.Min(currentTimer / handlerRef.m_fadeTime, 1);
            thumbMaterial.color = baseColor;
        }
        public override void Exit()
        {

        }
        /// <summary>
        /// Goes back to Hidden, which deactivates the sprites.
        /// </summary>
        public override bool GetNextState(ref ThumbStateIndex nextState)
        {
            if (currentTimer >= handlerRef.m_fadeTime)
            {
                nextState = ThumbStateIndex.Hidden;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Quick-tap feedback: the whole indicator grows from scale 1 to 2 while the alpha drops from 1
    /// to 0 over m_expandTime, then it returns to Hidden.
    /// </summary>
    private class ExpandFadeState : ThumbState
    {
        float animationTime;
        Material thumbMaterial;
        Color baseColor;
        public ExpandFadeState(ThumbHandler handler) : base(handler)
        {
            thumbMaterial = handlerRef.m_rightSprite.GetComponent<Image>().material;
            baseColor = thumbMaterial.color;
        }
        public override void Enter()
        {
            animationTime = 0;
        }

        public override void ManualUpdate()
        {
            animationTime += Rendavio.TimeManager.GUIDeltaTime;
            float percent = Mathf.Min(animationTime / handlerRef.m_expandTime, 1);
            // Example: with m_expandTime 1, at 0.25 s the scale is 1.25 and the alpha 0.75.
            handlerRef.m_ThumbParent.transform.localScale = Vector3.one * (1 + percent);
            baseColor.a = 1 - percent;
            thumbMaterial.color = baseColor;
        }

        public override void Exit()
        {
            // Restores the parent scale so the next FadeIn starts at normal size; alpha is reset
            // by FadeIn's Enter instead.
            handlerRef.m_ThumbParent.transform.localScale = new Vector3(1,1,1);
        }

        public override bool GetNextState(ref ThumbStateIndex nextState)
        {
            if (animationTime < handlerRef.m_expandTime)
                return false;
            nextState = ThumbStateIndex.Hidden;
            return true;
        }
    }

	private FSM<ThumbStateIndex> m_thumbFSM;

    [SerializeField] float m_fadeTime = 0.1f;
    [SerializeField] float m_retractTime = 0.1f;
    [SerializeField] float m_bouncingTime = 0.5f;

    [SerializeField] AnimationCurve m_RetractCurve;
    [SerializeField] AnimationCurve m_bounceCurve;
    /// <summary>
    /// A release closer than this to the press point, in canvas units, counts as a tap rather than
    /// a drag.
    /// </summary>
    [SerializeField] float m_tapDragDistanceThreshold = 5;
    /// <summary>
    /// Seconds between press and release below which a tap counts as quick.
    /// </summary>
    [SerializeField] float m_tapTimeThreshold = 0.5f;

    GameObject m_ThumbParent;
    GameObject m_leftSprite;
    GameObject m_rightSprite;
    [SerializeField] float m_expandTime = 1.0f;

    /// <summary>
    /// Canvas units per screen pixel on each axis; every input position is multiplied by it.
    /// </summary>
    Vector2 m_screenSizeFactor;
    /// <summary>
    /// Width of the left sprite's rect at Initialize, used as the right sprite's unstretched width.
    /// </summary>
    float m_initialWidth;
    /// <summary>
    /// Drag length from the last move event; Retract animates from it.
    /// </summary>
    float m_stretchLength;
    Vector2 m_startPosition;
    Vector2 m_currentPosition;
    float m_tapDate;
    bool m_pressed = false;
    /// <summary>
    /// Pointer being tracked; move and release events from other pointers are ignored.
    /// </summary>
    int m_inputId = -1;

    public void Initialize(Canvas canvas)
    {
        m_ThumbParent = transform.FindChild("ThumbIndicator").gameObject;
        Vector2 size = ((RectTransform)canvas.transform).sizeDelta;
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        // Example: a 1920x1080 canvas on a 960x540 screen gives (2, 2), so a press at pixel (100,
        // 50) is placed at (200, 100).
        m_screenSizeFactor = new Vector2( size.x / screenSize.x, size.y / screenSize.y);
        m_leftSprite = m_ThumbParent.transform.Find("LeftThumb").gameObject;
        m_rightSprite = m_ThumbParent.transform.Find("RightThumb").gameObject;
        m_leftSprite.SetActive(false);
        m_rightSprite.SetActive(false);
        m_thumbFSM = new ThumbFSM(this);
        m_thumbFSM.Start(ThumbStateIndex.Hidden);
        ControlManager.Instance.AddControllable(this);

        // Set after the machine starts in Hidden, which doesn't read it; FadeIn and Retract, which
        // do, only run after a press.
        m_initialWidth = ((RectTransform)m_leftSprite.transform).rect.width;
    }

    public void ManualUpdate()
    {
        m_thumbFSM.ManualUpdate();
    }

    /// <summary>
    /// Drops any gesture in progress: the indicator returns to Hidden and the next press from any
    /// pointer is accepted.
    /// </summary>
    public void ResetInputs()
    {
        m_thumbFSM.Start(ThumbStateIndex.Hidden);
        m_pressed = false;
    }

    /// <summary>
    /// Only the first pointer down starts a gesture; further presses are ignored until release or
    /// ResetInputs clears m_pressed.
    /// </summary>
    public void NotifyInputPressed(int inputId, Vector2 position, float timeStamp)
    {
        if (!m_pressed)
        {
            m_startPosition = m_currentPosition = new Vector2( position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);
            m_thumbFSM.Start(ThumbStateIndex.FadeIn);
            // Press time comes from Time.fixedTime and is compared against the same clock on
            // release.
            m_tapDate = Time.fixedTime;
            m_pressed = true;
            m_inputId = inputId;
        }
    }

    public void NotifyInputHeld(int inputId, Vector2 position, float timeStamp)
    {

    }

    public void NotifyInputMoved(int inputId, Vector2 position, float timeStamp)
    {

        if (m_pressed && inputId == m_inputId)
        {
            position.Set(position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);
            m_currentPosition = position;
            // The right sprite widens by the drag length; for example, a drag from (0, 0) to (30,
            // 40) adds 50 units.
            Vector2 direction = (m_currentPosition - m_startPosition);
            m_stretchLength = direction.magnitude;
            RectTransform rectComp = (RectTransform)m_rightSprite.transform;
            rectComp.sizeDelta = new Vector2(m_initialWidth + m_stretchLength, rectComp.sizeDelta.y);
            // Dividing both axes by the same value leaves the direction unchanged once normalized.
            direction.x /= Screen.height;
            direction.y /= Screen.height;
            direction.Normalize();
            // acos of the unit x gives 0 to 180 degrees, and the sign of y picks the half-plane,
            // turning the indicator toward the pointer. Example: (0, 1) gives 90 and (-0.707,
            // -0.707) gives -135. Unity's Mathf.Sign returns 1 for 0, so a straight left drag
            // gives 180.
            float angle = (Mathf.Acos(direction.x) * Mathf.Sign(direction.y)) / Mathf.PI * 180.0f;
            m_ThumbParent.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public void NotifyInputReleased(int inputId, Vector2 position, float timeStamp)
    {
        if (m_pressed && inputId == m_inputId)
        {
            position.Set(position.x * m_screenSizeFactor.x, position.y * m_screenSizeFactor.y);
            // True when less than m_tapTimeThreshold seconds have passed since the press.
            bool quickTap = !((Time.fixedTime - m_tapDate) >= m_tapTimeThreshold);
            // A drag at least m_tapDragDistanceThreshold long retracts; a shorter one expands and
            // fades when quick, and otherwise just fades. Example with the defaults: released 3
            // units away after 0.2 s gives ExpandFade, after 0.8 s FadeOut, and 20 units away
            // gives Retract.
            ThumbStateIndex nextState = ThumbStateIndex.Retract;
            if ((position - m_startPosition).magnitude < m_tapDragDistanceThreshold)
            {
                if (quickTap)
                {
                    nextState = ThumbStateIndex.ExpandFade;
                }
                else
                {
                    nextState = ThumbStateIndex.FadeOut;
                }
            }
            m_thumbFSM.Start(nextState);
            m_pressed = false;
        }
    }

}
