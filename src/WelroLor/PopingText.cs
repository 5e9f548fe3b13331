/*
 * Pooled floating text that pops from a world position, arcs sideways and falls under a fake
 * gravity while fading along a curve, then returns itself to the pool. OnBackFromPool parents it
 * to the game's in-world canvas and activates it. StartPoping then sets the text, color, scale and
 * initial velocity, and Unity's Update integrates the motion on GUI time until the animation
 * duration passes. Successive pops alternate sides through a shared static flag, and LateUpdate
 * keeps the text facing the camera.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using Rendavio;

namespace WelroLor
{
    /// <summary>
    /// Text that pop when you hit a critical. This class get called more than WelroLorPopManager.
    /// </summary>
    public class PopingText : Rendavio.PoolElement
    {
        /**********************************************************************************
        * Member
        */
        [SerializeField] Vector3 m_offset = Vector3.zero;
        /// <summary>
        /// Applied along the camera's up axis, so a negative value pulls the text down the screen.
        /// </summary>
        [SerializeField] float m_fakeGravityForce = -8;
        private Vector3 m_fakeVelocity = new Vector3(0, 0, 0);
        private Vector3 m_fakeGravity;
        /// <summary>
        /// x is the sideways speed and y the upward speed, both along camera axes.
        /// </summary>
        [SerializeField] private Vector2 m_impulseVector = new Vector2(0.5f,6 );

        [SerializeField] private AnimationCurve m_alphaCurve;

        private Vector3 m_poppedPosition;
        /// <summary>
        /// Displacement from the popped position, built up by the fake physics each frame.
        /// </summary>
        private Vector3 m_currentOffset;

        private Vector3 m_originalScale = Vector3.one;

        [SerializeField] private float m_animationDuration = 1.0f;
        private float m_animationTimer;
        
        private RectTransform m_rect;
        private Text m_textRef;
        private Color m_textColor;

        private Camera m_mainCameraRef;

        /**********************************************************************************
        * Methods
        */

        void Awake()
        {
            m_rect = GetComponent<RectTransform>();
            m_textRef = GetComponent<Text>();
            m_textColor = Color.red;
            // Captured once, so scaleFactor multiplies the prefab scale instead of compounding
            // across reuses.
            m_originalScale = transform.localScale;
            m_mainCameraRef = Camera.main;
        }

        private void Initialize()
        {
            var inWorldCanvas = SingletonMonoBehaviour<MightyBaseGame>.Instance.InWorldCanvas;
            if( null == inWorldCanvas )
            {
                // The text cannot be placed without the in-world canvas, so this throws rather
                // than leaving the text unparented.
                throw new System.Exception("m_InWorldCanvas not set ?");
            }
            transform.SetParent(inWorldCanvas.transform, false);
        }

        /// <summary>
        /// Make the text appear offseted to the world position
        /// </summary>
        /// <param name="worldPosition">Enemy position</param>
        /// <param name="text">Text that will appear</param>
        /// <param name="color">Color you want. No alpha required, or would be ignored.</param>
        /// <param name="scaleFactor">Size of the text</param>
        public void StartPoping(Vector3 worldPosition, System.Text.StringBuilder text, Color color, float scaleFactor = 1.0f)
        {
            // The offset is in camera space, so an offset of (0,1,0) always lifts the text up the
            // screen from the hit point.
            m_poppedPosition = worldPosition + m_mainCameraRef.transform.TransformDirection(m_offset);

            m_currentOffset = Vector3.zero;            
            // Alpha starts at 0 and each Update replaces it with the curve value, so any alpha
            // passed in is discarded.
            color.a = 0.0f;
            m_textColor = color;
            m_textRef.color = color;
            m_rect.position = m_poppedPosition;
            transform.localScale = m_originalScale * scaleFactor;
            m_textRef.text = text.ToString();
            m_animationTimer = 0;

            // "Fake-Physics" simulation initialization.
            s_popLeft = !s_popLeft;
            // A true flag gives +1 and a false flag gives -1 along camera right; with the default
            // impulse (0.5, 6) each pop starts at 6 units/s up and 0.5 sideways, switching sides
            // each time.
            m_fakeVelocity = m_mainCameraRef.transform.up * m_impulseVector.y + m_mainCameraRef.transform.right * ( s_popLeft ? 1 : -1) * m_impulseVector.x;
            m_fakeGravity = m_mainCameraRef.transform.up * m_fakeGravityForce;
        }

        /// <summary>
        /// Static, so the alternation is shared by every instance rather than kept per text.
        /// </summary>
        private static bool s_popLeft = false;
        
        #region PoolElement
        public override void OnBackFromPool()
        {
            Initialize();
            gameObject.SetActive(true);
        }

        public override void OnReturnToPool(bool populating)
        {
            gameObject.SetActive(false);
        }
        #endregion

        public void Update()
        {
            float dt = TimeManager.GUIDeltaTime;

            // Update "Fake-Physics"
            m_fakeVelocity += m_fakeGravity * dt;
            // Velocity takes gravity first and the offset then uses the new velocity: with the
            // defaults and dt 0.1, upward speed goes from 6 to 5.2 and the offset rises by 0.52.
            m_currentOffset += m_fakeVelocity * dt;
            m_rect.position = m_poppedPosition + m_currentOffset;
            
            m_animationTimer +=dt;
            // Clamped so the alpha curve is sampled inside [0,1] even on the frame after the end.
            float ratio = Mathf.Clamp( m_animationTimer / m_animationDuration, 0.0f, 1.0f );
            m_textColor.a = m_alphaCurve.Evaluate(ratio);
            m_textRef.color = m_textColor;
            
            // We set the own object as destroyed in the end.
            if( m_animationTimer > m_animationDuration )
            {
                // The test is strictly greater, so with a 1 s duration and 0.25 s frames the text
                // returns on the fifth frame, at 1.25 s.
                ReturnToPool();
            }
        }

        private void LateUpdate()
        {
            // Orient to camera direction
            var mainCameraTransform = Camera.main.transform;
            transform.rotation = Quaternion.LookRotation(mainCameraTransform.forward, mainCameraTransform.up);
        }
    }
}
