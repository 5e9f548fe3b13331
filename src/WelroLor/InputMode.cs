/*
 * Turns the touches of one finger into move, hold, tap-attack and swipe commands sent to a
 * CommandsReceiver. The first pressed touch is claimed as the move touch, and other touches are
 * ignored until it is released. Its offset from the press point drives NotifyMove with a speed
 * factor, while staying near the press point leads to holds. Recent samples of that touch are kept
 * for a short window, so a release can be tested for a swipe by its speed.
 */
using System.Collections.Generic;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
    public class InputMode : Controllable
    {
        /// <summary>
        /// Offset length at which the move speed factor reaches 1.
        /// </summary>
        private const float c_maxSpeedDistance 		 = 0.5f;
        /// <summary>
        /// Squared offset length above which the touch counts as movement.
        /// </summary>
        private const float c_swipePrecision			= 0.15f;
        /// <summary>
        /// Seconds a touch must stay in place to become a hold; also the window for tap attacks and
        /// for holds right after an attack.
        /// </summary>
        private const float c_holdDurationMin 		  = 0.45f;
        private const float c_swipeMinInchDistanceSqr 	 = 0.45f;
        /// <summary>
        /// Seconds of movement samples kept for the swipe test.
        /// </summary>
        private const float c_swipeTimeThreshold 		 = 0.25f;
        /// <summary>
        /// Speed a release must reach over the kept samples to count as a swipe.
        /// </summary>
        private const float c_targetSpeedToSwipe 				 = 2.5f;

        private CommandsReceiver m_commandsReceiver;

        public InputMode( CommandsReceiver commandsReceiver )
        {
            m_commandsReceiver = commandsReceiver;
            Initialize();
        }

        private Vector2 m_moveOffset2D = Vector2.zero;
        public Vector2 MoveOffset2D { get { return m_moveOffset2D; } }

        private bool m_isMoving = false;
        /// <summary>
        /// -1 while no touch is claimed.
        /// </summary>
        private int m_moveTouchId = -1;
        /// <summary>
        /// Reset on every real movement, so holds are timed from the last movement and not only
        /// from the press.
        /// </summary>
        private float m_initialHoldTimeStamp = -1f;
        private float m_lastAttackTimeStamp = -1f;

        /// <summary>
        /// Samples of the move touch from the last c_swipeTimeThreshold seconds, oldest first.
        /// </summary>
        List<TapInput> m_moveInputs = new List<TapInput>();

        private void Initialize()
        {
            m_isMoving = false;
            m_moveTouchId = -1;
        }

        public override void ResetInputs()
        {
            m_moveInputs.Clear();
            m_moveOffset2D = Vector2.zero;
            m_moveTouchId = -1;
            m_isMoving = false;
            m_commandsReceiver.NotifyStopMovement();
        }

        public override void NotifyInputHeld( int inputId, Vector2 position, float timeStamp )
        {
            if( m_moveTouchId == inputId )
            {
                //only if no movement has been done
                if( m_moveOffset2D.sqrMagnitude <= c_swipePrecision )
                {
                    float holdDuration = timeStamp - m_recordedInputs[inputId].InitialTimestamp;
                    if( holdDuration > c_holdDurationMin )
                    {
                        m_commandsReceiver.NotifyHold();

                        base.NotifyInputHeld( inputId, position, timeStamp );
                    }
                }
                else
                {
                    // A held touch that has already moved past the threshold is handled as a move,
                    // so direction and speed keep updating.
                    NotifyInputMoved( inputId, position, timeStamp );
                }
            }
        }

        public override void NotifyInputMoved( int inputId, Vector2 position, float timeStamp )
        {
            if( m_moveTouchId == inputId )
            {
                m_moveOffset2D = ControlManager.GetCmPosition( position - m_recordedInputs[inputId].InitialPosition );

                m_moveInputs.Add( new TapInput( inputId, position, timeStamp ) );

                if( m_moveOffset2D.sqrMagnitude > c_swipePrecision )
                {
                    var move3D = ConvertMove2DTo3D( m_moveOffset2D );
                    m_isMoving = true;

                    // Example: an offset of length 0.25 gives 0.5, and any length of 0.5 or more
                    // gives full speed.
                    float speedMultiplier = Mathf.Min( m_moveOffset2D.magnitude, c_maxSpeedDistance ) / c_maxSpeedDistance;
                    m_commandsReceiver.NotifyMove( move3D.normalized, speedMultiplier );
                    m_initialHoldTimeStamp = Time.realtimeSinceStartup;

                    base.NotifyInputMoved( inputId, position, timeStamp );
                }
                else
                {
                    float timeSinceLastAttack = timeStamp - m_lastAttackTimeStamp;
                    float timeSinceHoldComputed = timeStamp - m_initialHoldTimeStamp;
                    // Inside the threshold, the touch holds if an attack happened recently or it
                    // has stayed still long enough; otherwise movement stops.
                    if( ( timeSinceLastAttack <= c_holdDurationMin ) || ( timeSinceHoldComputed > c_holdDurationMin ) )
                    {
                        m_commandsReceiver.NotifyHold();
                    }
                    else
                    {
                        m_commandsReceiver.NotifyStopMovement();
                    }
                }

                // Drops samples older than the window. The sample just added carries the current
                // timestamp, so the list never empties here.
                while( ( timeStamp - m_moveInputs[0].Timestamp ) > c_swipeTimeThreshold )
                {
                    m_moveInputs.RemoveAt( 0 );
                }
            }
        }

        public override void NotifyInputPressed( int inputId, Vector2 position, float timeStamp )
        {
            if( m_moveTouchId == -1 )
            {
                m_moveTouchId = inputId;

                base.NotifyInputPressed( inputId, position, timeStamp );
                // Reads the entry the base call has just recorded, seeding both the sample list
                // and the hold timer with the press.
                m_moveInputs.Add( m_recordedInputs[inputId] );
                m_initialHoldTimeStamp = m_recordedInputs[inputId].InitialTimestamp;
            }
        }

        public override void NotifyInputReleased( int inputId, Vector2 position, float timeStamp )
        {
            if( m_moveTouchId == inputId )
            {
                Vector2 move;

                if( HasSwiped( position, timeStamp, out move ) )
                {
                    NotifySwipeInput( ConvertMove2DTo3D( move ) );
                }

                base.NotifyInputReleased( inputId, position, timeStamp );
                m_commandsReceiver.NotifyStopMovement();
                // A quick release without any real movement counts as a tap attack, and the attack
                // time is recorded for the hold rule.
                if( !m_isMoving && ( timeStamp - m_initialHoldTimeStamp ) <= c_holdDurationMin )
                {
                    m_commandsReceiver.NotifyAttack();
                    m_lastAttackTimeStamp = Time.realtimeSinceStartup;
                }

                // Clears tracking so the next press can claim the move touch.
                m_moveTouchId = -1;
                m_isMoving = false;
                m_moveOffset2D = Vector2.zero;
                m_moveInputs.Clear();
            }
        }

        bool HasSwiped( Vector2 position, float timeStamp, out Vector2 move )
        {
            // Speed is measured from the oldest kept sample, so only the last c_swipeTimeThreshold
            // seconds of motion count. Example: a 300 pixel move at 300 dpi over 0.2 s gives 1 /
            // 0.2 = 5, which is a swipe.
            TapInput firstTap = m_moveInputs[0];

            float timeElapsedSinceFirstTap = timeStamp - firstTap.InitialTimestamp;

            move = position - firstTap.InitialPosition;

            Vector2 moveInCm = move / Screen.dpi;

            float speed = moveInCm.magnitude / timeElapsedSinceFirstTap;
            bool swiped = speed >= c_targetSpeedToSwipe;

            return swiped;
        }

        public override void NotifySwipeInput( Vector3 worldDirection )
        {
            m_commandsReceiver.NotifySwipe( worldDirection );
        }
    }
}
