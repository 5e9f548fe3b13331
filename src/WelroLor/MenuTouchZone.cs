/*
 * Turns vertical swipes over a touch zone into scrolling of the castle map, and taps on an
 * unlocked castle into opening its quest selection. The scroll position is a normalized time in
 * ScrollAnimation, played on a set of Animators. The input callbacks record press positions,
 * detect when a touch becomes a drag, and set a velocity. ManualUpdate moves the shared normalized
 * time by that velocity, adds damped inertia, eases back inside the margins after release, and
 * replays every animator at the result. On release, a tap is checked before all input state is
 * cleared. While SetActive(false) holds, nothing scrolls and taps do nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public sealed class MenuTouchZone : TouchZone, IControllable
    {
        // Serialized

        [SerializeField]
        private List<Animator> m_scrollAnimators = new List<Animator>();

        /// <summary>
        /// Compared directly with the squared screen-relative distance from the first touch, so
        /// 0.001 means a move of about 3.2 percent of the screen (the square root of 0.001 is about
        /// 0.032) starts a drag.
        /// </summary>
        [Range( 0f, 0.1f )]
        [SerializeField]
        private float m_scrollThreshold = 0.001f;

        [Range( 0f, float.PositiveInfinity )]
        [SerializeField]
        private float m_dragSpeed = 0.5f;

        [SerializeField]
        private float m_minVelocity = 0f;

        [SerializeField]
        private float m_maxVelocity = 0.1f;

        [SerializeField]
        private float m_scrollDamping = 0.2f;

        /// <summary>
        /// Resting range of the normalized time; outside the two margins the scroll eases back
        /// after release, while a drag may reach anywhere from 0 to 0.99999.
        /// </summary>
        [Range( 0f, 1f )]
        [SerializeField]
        private float m_minMargin = 0.01f;

        [Range( 0f, 1f )]
        [SerializeField]
        private float m_maxMargin = 0.99f;

        [SerializeField]
        private float m_marginDampingTime = 0.2f;

        // Privates

        private Vector2 m_prevTouchPosition = Vector2.zero;
        /// <summary>
        /// Both positions are zero when no press is being tracked, and the move handler uses that
        /// as its not-pressed test.
        /// </summary>
        private Vector2 m_firstTouchPosition = Vector2.zero;

        private bool m_hasPressed;
        private bool m_isDragging;
        private bool m_isActive;

        /// <summary>
        /// Position in ScrollAnimation, shared by every scroll animator.
        /// </summary>
        private float m_animationNormTime;
        /// <summary>
        /// Screen-relative movement per input event, scaled by m_dragSpeed; only y is used for
        /// scrolling.
        /// </summary>
        private Vector2 m_velocity = Vector2.zero;

        private RaycastHit m_hit = new RaycastHit();

        private const string SCROLL_ANIMATION_NAME = "ScrollAnimation";

        // Accessors

        public float DragSpeed
        {
            get { return m_dragSpeed; }
            set { m_dragSpeed = value; }
        }

        public float MinVelocity
        {
            get { return m_minVelocity; }
            set { m_minVelocity = value; }
        }
        
        public float MaxVelocity
        {
            get { return m_maxVelocity; }
            set { m_maxVelocity = value; }
        }

        public float ScrollDamping
        {
            get { return m_scrollDamping; }
            set { m_scrollDamping = value; }
        }

        public void Awake()
        {
            ResetAnimationNormTime();
        }

        // Interface

        public void SetActive ( bool isActive )
        {
            m_isActive = isActive;
        }
        
        public void NotifyInputHeld ( int inputId, Vector2 position, float timeStamp ) { }
        
        public void NotifyInputMoved ( int inputId, Vector2 position, float timeStamp )
        {
            // Zero means no press inside the zone was recorded, so moves from touches that began
            // elsewhere are ignored.
            if ( m_prevTouchPosition == Vector2.zero ) {
                return;
            }
            
            Vector2 deltaPosition = position - m_firstTouchPosition;
            Vector2 relativePosition = new Vector2(
                deltaPosition.x / Screen.width,
                deltaPosition.y / Screen.height);

            if (!m_isDragging)
            {
                // Once set, dragging stays on until release, so moving back near the start still
                // counts as a drag and suppresses the tap.
                float sqrMagnitude = relativePosition.sqrMagnitude;
                 if (sqrMagnitude >= m_scrollThreshold)
                {
                    
                    m_isDragging = true;
                }
            }

            // Velocity uses the step since the previous event, not since the first touch; for
            // example, a 20 pixel upward move on a 2000 pixel tall screen with drag speed 0.5
            // gives a y velocity of 0.005.
            deltaPosition = position - m_prevTouchPosition;
            relativePosition = new Vector2(
                deltaPosition.x / Screen.width,
                deltaPosition.y / Screen.height);

            m_velocity = relativePosition * m_dragSpeed;
            m_prevTouchPosition = position;

            MenuStoryQuest menuStoryQuest = SingletonMonoBehaviour<MenuStoryQuest>.Instance;
            // While the story menu is in level selection, every move event also pops one entry
            // from the menu history.
            if ( menuStoryQuest.State == MenuStoryState.LevelSelection ) {
                SingletonMonoBehaviour<MightyMenuSystem>.Instance.HistoryPop();
            }
        }
        
        public void NotifyInputPressed ( int inputId, Vector2 position, float timeStamp )
        {
            // Presses outside the zone leave m_hasPressed false, so their release cannot select a
            // castle.
            if ( Contains( position ) ) {
                m_prevTouchPosition = position;
                m_firstTouchPosition = position;

                m_hasPressed = true;
            }
        }
        
        public void NotifyInputReleased ( int inputId, Vector2 position, float timeStamp )
        {
            // The tap check must run before ResetInputs, because it reads the press and drag flags
            // that the reset clears.
            TryTouchCastle( position );
            
            ResetInputs();
        }
        
        public void ResetInputs()
        {
            m_isDragging = false;
            m_hasPressed = false;

            m_prevTouchPosition = Vector3.zero;
            m_firstTouchPosition = Vector3.zero;
        }

        void ResetAnimationNormTime ()
        {
            m_animationNormTime = m_minMargin;

            for ( int i = 0; i < m_scrollAnimators.Count; i++ )
            {
                m_scrollAnimators[i].Play( SCROLL_ANIMATION_NAME, -1, m_animationNormTime );
            }
        }
        
        void TryTouchCastle(Vector3 position)
        {
            // A tap counts only if the press began inside the zone, the touch never became a drag,
            // and the zone is active.
            if ( !m_hasPressed || m_isDragging || !m_isActive) {
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay( position );

            // The ray reaches 100 units from the main camera, and a hit without a MenuCastle
            // component is ignored.
            if (Physics.Raycast(ray, out m_hit, 100f))
            {
                MenuCastle menuCastle = m_hit.collider.gameObject.GetComponent<MenuCastle>();
                if (menuCastle == null)
                {
                    return;
                }

                bool isUnlocked = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.IsStoryCastleUnlocked(menuCastle.Castle.CastleId);
                if (isUnlocked)
                {
                    SingletonMonoBehaviour<MightyMenuSystem>.Instance.MainMenuAudio.PlayButtonReleased(false);

                    // Tapping the castle already loaded in MenuStoryQuest plays the sound but does
                    // not reopen its quest selection.
                    if (SingletonMonoBehaviour<MenuStoryQuest>.Instance.m_castleData != menuCastle.Castle)
                    {
                        SingletonMonoBehaviour<MightyMenuSystem>.Instance.ShowQuestSelection( menuCastle.Castle );
                    }
                }
            }
        }

        // Methods

        public void Reset()
        {
            ResetAnimationNormTime();

            m_velocity = Vector2.zero;
            ResetInputs();
        }
        
        public override void ManualUpdate()
        {
            if ( !m_isActive ) {
                return;
            }

            // A positive y velocity, from an upward move, lowers the normalized time.
            if ( m_isDragging )
            {
                m_animationNormTime = Mathf.
                    Clamp( m_animationNormTime - m_velocity.y, 0f, 0.99999f );
            }
            else
            {
                float clampedAnimationNormalizedTime
                    = Mathf.Clamp(m_animationNormTime, m_minMargin, m_maxMargin);

                // Outside the margins, inertia is dropped and the time eases toward the nearest
                // margin. The SmoothDamp velocity starts at zero on every call, so each frame's
                // step begins from rest, with m_marginDampingTime as the smoothing time.
                if (clampedAnimationNormalizedTime != m_animationNormTime)
                {
                    m_velocity = Vector2.zero;

                    float velocity = 0f;

                    m_animationNormTime
                        = Mathf.SmoothDamp(m_animationNormTime, clampedAnimationNormalizedTime, ref velocity, m_marginDampingTime);
                }

                float sqrMagnitude = m_velocity.sqrMagnitude;
                // The squared magnitude is compared to the squared limits; a faster speed is
                // clamped to maxVelocity.
                if ( sqrMagnitude > m_minVelocity * m_minVelocity )
                {
                    if ( sqrMagnitude > m_maxVelocity * m_maxVelocity )
                    {
                        m_velocity = Vector3.Normalize( m_velocity ) * m_maxVelocity;
                    }

                    m_animationNormTime = Mathf.
                        Clamp( m_animationNormTime - m_velocity.y, 0f, 0.99999f );
                    m_velocity = ExtendedMath.Damping( m_velocity, Vector2.zero, Time.deltaTime, m_scrollDamping );
                    // Speeds that decay to the minimum or below are snapped to zero, so the
                    // inertia ends instead of creeping on.
                    if ( m_velocity.sqrMagnitude <= m_minVelocity * m_minVelocity )
                    {
                        m_velocity = Vector2.zero;
                    }
                }
            }

            // Every animator is replayed at the same time on each active update, which keeps all
            // scrolled layers in step.
            for ( int i = 0; i < m_scrollAnimators.Count; i++ )
            {
                m_scrollAnimators[i].Play( SCROLL_ANIMATION_NAME, -1, m_animationNormTime );
            }

            SingletonMonoBehaviour<MightyMenuSystem>.Instance.UpdateCastleUI_Billboards();
        }
    }
}
