/*
 * Moves a character through its Unity CharacterController and applies timed speed alterations.
 * Every movement path scales speed by game delta time, the scaling factor and
 * ApplySpeedAlteration, which sums the active alterations. StartSnapToTarget and Roll set up state
 * that SnapToTarget and UpdateRoll use frame by frame. A roll turns off collisions between the
 * player and monster layers until its timer runs out. ManualUpdate only ages the speed alterations
 * and removes expired ones, ending their vfx.
 */
using UnityEngine;
using System.Collections.Generic;
using Rendavio;

namespace WelroLor
{
    public class CharacterMovementComponent : CharacterBaseComponent
    {
        /// <summary>
        /// One active alteration: its effect, the time since it last started, and its vfx.
        /// </summary>
        public class SpeedAlterationData
        {
            public MovementEffectData EffectData;
            public ushort SourceId;
            public float Timer;
            public PoolableComposedVfx Vfx;
        }

        /// <summary>
        /// Initialize sets the controller height to the larger of this minimum and radius times the
        /// multiplier: radius 0.4 gives 1.4, so the height is 2, while radius 1 gives 3.5.
        /// </summary>
        private const float c_characterControllerMinHeight = 2.0f;
        private const float c_characterControllerRadiusToHeightMultiplier = 3.5f;

        /// <summary>
        /// Holds -1 until the constructor reads the player and monster layers, which a roll
        /// toggles.
        /// </summary>
        int                             m_playerCollisionLayer = -1;
        int                             m_monsterCollisionLayer = -1;

        List<SpeedAlterationData>       m_speedAlterations;
        /// <summary>
        /// Multiplies every move speed and the roll distances; it stays 1 until Initialize sets it.
        /// </summary>
        float                           m_scalingFactor = 1;

        CharacterController             m_controller;
        // snap (move character towards target)
        float                           m_snapStartTime;
        /// <summary>
        /// True from StartSnapToTarget until SnapToTarget finds no distance left.
        /// </summary>
        bool                            m_snapStarted;
        Vector3                         m_translationToTargetPos;
        /// <summary>
        /// Remaining snap distance; Roll also stores its total distance here, so starting a roll
        /// overwrites any snap in progress.
        /// </summary>
        float                           m_distanceToTargetPos;

        // Roll Update
        Vector3                         m_rollDirection;
        float                           m_rollTimer;
        float                           m_rollDuration;
        float                           m_rollInitialSpeed;
        float                           m_rollFinalSpeed;

        float                           __debugDistance;
        protected float                 m_maxSpeed = 8.5f;
        /// <summary>
        /// Speed in units per second; StartSnapToTarget overwrites it each time.
        /// </summary>
        float m_snapSpeed = 24;

        /// <summary>
        /// Set by MoveAction and UpdateRoll, and cleared only by StopMovement.
        /// </summary>
        bool m_isMoving = false;

        public float MaxSpeed { get { return m_maxSpeed; } set { m_maxSpeed = value; } }
        public CharacterController Controller { get { return m_controller; } }
        public bool IsMoving { get { return m_isMoving; } }

        public CharacterMovementComponent(GameCharacter character) : base(character)
        {
            m_controller = character.GetComponent<CharacterController>();
            m_speedAlterations = new List<SpeedAlterationData>();
                
            m_playerCollisionLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Human);
            m_monsterCollisionLayer = MightyGlobals.GetBaseCollisionLayer(TargetableSide.Monster);
        }

        public void Initialize(float scalingFactor)
        {
            m_controller.enabled = true;
            // Uses the example on the height constants above; Initialize must run before the
            // scaling factor takes effect.
            m_controller.height = Mathf.Max(c_characterControllerMinHeight, m_controller.radius * c_characterControllerRadiusToHeightMultiplier);
            m_scalingFactor = scalingFactor;
        }

        public void Reset()
        {
            ClearSpeedAlterations();
        }

        /// <summary>
        /// Moves without turning and without a max speed factor. The step is translation times game
        /// delta time times the altered scaled speed.
        /// </summary>
        public void RawMove(Vector3 translation, float speed)
        {
            m_controller.Move(translation * TimeManager.GameDeltaTime * ApplySpeedAlteration(m_scalingFactor * speed));
        }

        /// <summary>
        /// Also turns the character to face translation, so translation should be non-zero. It
        /// returns the step that was asked for, not the distance the controller actually travelled
        /// after collisions, and snap and roll subtract this asked-for length.
        /// </summary>
        public Vector3 Move(Vector3 translation, float speed, float maxSpeed)
        {
            transform.rotation = Quaternion.LookRotation(translation);
            Vector3 vec = translation * TimeManager.GameDeltaTime * ApplySpeedAlteration(m_scalingFactor * speed) * maxSpeed;
            m_controller.Move(vec);
            return vec;
        }

        /// <summary>
        /// The visual side gets the altered speed without the scaling factor, while the physical
        /// move uses both.
        /// </summary>
        public void MoveAction(Vector3 translation, float speed)
        {
            Move(translation, speed, m_maxSpeed);
            GameCharacter character = this.character as GameCharacter;
            character.VisualComponent.Move(ApplySpeedAlteration(speed));

            m_isMoving = true;
        }

        public void TurnToTarget(Targetable curTarget)
        {
            if (curTarget != null)
            {
                Vector3 target = curTarget.transform.position - transform.position;
                // The height difference is dropped so the turn happens only around the vertical
                // axis.
                target.y = 0;
                transform.rotation = Quaternion.LookRotation(target);
            }
        }

        public bool IsSnappingToTarget(MightyCharacterAction action, Targetable curTarget)
        {
            // Snapping counts only while a snap is running and the action allows it for the
            // current case, with or without a target.
            return m_snapStarted && (curTarget ? action.SnapToTarget : action.SnapWithNoTarget);
        }

        public void SnapToTarget(Targetable curTarget)
        {
            // The start delay counts down in Time.deltaTime, while the moves use the game's delta
            // time.
            m_snapStartTime -= Time.deltaTime;
            if (m_snapStartTime < 0)
            {
                // Each active frame moves snap speed times game delta time along the stored
                // direction. The snap ends on the first call after the distance left is zero or
                // less, so the last step can overshoot. For example, distance 3, speed 24 and
                // delta 0.05 give steps of 1.2, leaving -0.6 after three frames.
                if (m_distanceToTargetPos > 0)
                {
                    // If we have no target yet
                    if(curTarget == null)
                    {
                        // Move using forward is better than using zero-vector
                        m_translationToTargetPos = transform.forward;
                    }

                    // The speed argument is 1, so the step speed comes from m_snapSpeed through
                    // the max speed parameter.
                    Vector3 vec = Move(m_translationToTargetPos, 1, m_snapSpeed);
                    m_distanceToTargetPos -= vec.magnitude;
                }
                else
                {
                    m_snapStarted = false;
                }
            }
        }

        public void StartSnapToTarget(Targetable curTarget, float snapDistance, float snapDuration, float snapStartTime)
        {
            Vector3 direction;
            float distance;
            if (curTarget != null)
            {
                Vector3 targetPos = curTarget.transform.position;
                direction = (targetPos - transform.position);
                direction.Set(direction.x, 0, direction.z);
                // Stops 2 units short of the target's centre and clamps the result to 0 to
                // snapDistance. A target 6 away with snapDistance 3 gives 3. A target 1.5 away
                // gives 0, so the snap ends on its first active call.
                distance = direction.magnitude - 2.0f;
                distance = Mathf.Clamp(distance, 0, snapDistance);
            }
            else
            {
                direction = transform.forward;
                distance = snapDistance;
            }

            // Speed comes from the full snapDistance even when the clamped distance is shorter, so
            // short snaps end early; snapDistance 3 over 0.125 s gives 24.
            m_snapSpeed = snapDistance / snapDuration;
            m_snapStartTime = snapStartTime;
            m_translationToTargetPos = direction.normalized;
            m_distanceToTargetPos = distance;
            m_snapStarted = true;
        }

        public void StopMovement()
        {
            // The visual side is set to zero speed as well as the moving flag cleared.
            GameCharacter character = this.character as GameCharacter;
            character.VisualComponent.Move(0f);
            m_isMoving = false;
        }

        // Roll Method
        public void Roll(Vector3 direction)
        {
            // Storing roll vector
            m_rollDirection = direction;

            // Gathering datas
            GameData gameData = MightyBaseGame.GameData;
            // Each phase's speed is its unscaled distance over its duration, as Move applies the
            // scaling; for example 3 units over 0.2 s gives 15 units per second.
            float rollInitialDistance = gameData.m_rollInitialDistance * m_scalingFactor;
            // Only the distances are scaled here, because Move scales the speeds.
            float rollFinalDistance = gameData.m_rollFinalDistance * m_scalingFactor;
            float rollDistance = rollInitialDistance + rollFinalDistance;

            m_rollInitialSpeed = gameData.m_rollInitialDistance / gameData.m_rollInitialDuration;
            m_rollFinalSpeed = gameData.m_rollFinalDistance / gameData.m_rollFinalDuration;
    
            __debugDistance = rollDistance;
            // UpdateRoll subtracts each frame's step from this distance, but the roll ends by
            // time, not by distance.
            m_distanceToTargetPos = rollDistance;
            m_rollTimer = 0.0f;
            m_rollDuration = gameData.m_rollInitialDuration + gameData.m_rollFinalDuration;

			// Physics.IgnoreLayerCollision is global, so every player-layer and monster-layer
			// object stops colliding until UpdateRoll turns it back on.
			Physics.IgnoreLayerCollision(m_playerCollisionLayer, m_monsterCollisionLayer, true);
        }

        public void UpdateRoll()
        {
            // Records whether the roll was still running before this frame, so collisions are
            // turned back on only once, on the frame the timer passes the duration.
            bool _tmpFinishing = m_rollTimer < m_rollDuration;

            // Updating roll logic
            m_rollTimer += Time.deltaTime;

            // No movement is applied on the frame the timer passes the duration.
            if(m_rollTimer < m_rollDuration)
            {
                // Retrieving current phase of roll
                float rollInitialPhaseDuration = MightyBaseGame.GameData.m_rollInitialDuration;
                // This is negative during the initial phase. On the frame the final phase begins,
                // the speed is blended. For example, an initial phase of 0.2 s with the timer
                // going from 0.18 to 0.21 (delta 0.03) gives 0.01 elapsed, a ratio of about 0.33,
                // so one third final speed and two thirds initial speed.
                float rollFinalPhaseElapsedTime = m_rollTimer - rollInitialPhaseDuration;

                // Initializing speed to Final ones (Default behaviour)
                float speedToUse = m_rollFinalSpeed;

                // Check whether we are still on the initial phase of roll
                if (m_rollTimer < rollInitialPhaseDuration)
                {
                    // Using initial speed
                    speedToUse = m_rollInitialSpeed;
                }
                else
                {
                    // If we don't, we will check whether the new final phase will start on this frame
                    if(rollFinalPhaseElapsedTime > 0.0f && rollFinalPhaseElapsedTime < Time.deltaTime)
                    {
                        // Lerp between initial and Finalphase will be applied
                        // Interpolation Ratio will be the part of this current frame which was spent on Final phase
                        float interpolationRatio = rollFinalPhaseElapsedTime / Time.deltaTime;
                        // Culculating and applying interpolated speed
                        speedToUse = interpolationRatio * m_rollFinalSpeed + (1.0f - interpolationRatio) * m_rollInitialSpeed;
                    }
                }

                // Moving at roll speed
                Vector3 vec = Move(m_rollDirection.normalized, 1.0f, speedToUse);

                // Culculating travelled distance this frame
                float vecValue = vec.magnitude;
                // Updating distance to target "position"
                m_distanceToTargetPos -= vecValue;
                // The roll leaves the moving flag set; only StopMovement clears it.
                m_isMoving = true;
            }

            // Checking if we have ended roll.
            _tmpFinishing = _tmpFinishing && m_rollTimer >= m_rollDuration;

            // If roll finish this frame
            if (_tmpFinishing)
            {
				// Undoes the layer change made in Roll.
				Physics.IgnoreLayerCollision(m_playerCollisionLayer, m_monsterCollisionLayer, false);
            }
        }

        /// <summary>
        /// Only speed alterations are aged here; snaps and rolls are driven by their own calls.
        /// </summary>
        public void ManualUpdate()
        {
            UpdateSpeedAlteration();
        }

        public float GetRadius()
        {
            return m_controller.radius;
        }

        /// <summary>
        /// Lookup matches on effect data only, so the same effect from another source restarts the
        /// existing entry's timer instead of adding a second one.
        /// </summary>
        public void StartSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            SpeedAlterationData data = FindSpeedAlterationData(movementAlterationData, sourceId);

            if (data != null)
            {
                data.Timer = 0.0f;
            }
            else
            {
                data = new SpeedAlterationData();
                data.EffectData = movementAlterationData;
                data.Timer = 0.0f;
                // A vfx object is created for every entry, even when the effect has no vfx.
                data.Vfx = new PoolableComposedVfx();
                StartSpeedAlterationVfx(data);

                m_speedAlterations.Add(data);
            }
        }

        void StartSpeedAlterationVfx(SpeedAlterationData speedAlterationData)
        {
            // Without a vfx prefab nothing starts, and the stop path then skips it because it is
            // not running.
            if (speedAlterationData.EffectData.Vfx == null)
            {
                return;
            }

            speedAlterationData.Vfx.Initialize(speedAlterationData.EffectData.Vfx);
            PoolableComposedVfx vfx = speedAlterationData.Vfx;
            // After Initialize, the vfx is attached and activated only if it has its mandatory
            // data.
            if (!vfx.HasMandatoryData())
            {
                return;
            }

            // Attaches to the character at the controller's bounds with no offset.
            vfx.Attach(transform, m_controller.bounds, Vector3.zero);
            vfx.ActivateVFX();
        }

        /// <summary>
        /// Ends the vfx before removing the entry; callers walk backwards because of the RemoveAt.
        /// </summary>
        void StopSpeedAlteration(int speedAlterationIndex)
        {
            SpeedAlterationData speedAlterationData = m_speedAlterations[speedAlterationIndex];
            StopSpeedAlterationVfx(speedAlterationData);
            m_speedAlterations.RemoveAt(speedAlterationIndex);
        }

        /// <summary>
        /// Does nothing when the effect is no longer present.
        /// </summary>
        public void StopSpeedAlteration(MovementEffectData movementAlterationData, ushort sourceId)
        {
            // Matches on effect data alone, like the start path.
            SpeedAlterationData speedAlterationData = FindSpeedAlterationData(movementAlterationData, sourceId);
            if (speedAlterationData == null)
            {
                return;
            }
            StopSpeedAlterationVfx(speedAlterationData);
            m_speedAlterations.Remove(speedAlterationData);
        }

        void StopSpeedAlterationVfx(SpeedAlterationData speedAlterationData)
        {
            PoolableComposedVfx vfx = speedAlterationData.Vfx;
            // Skips entries whose vfx never started or has already ended.
            if (vfx == null || !vfx.IsRunning())
            {
                return;
            }

            vfx.Detach();
            speedAlterationData.Vfx.EndVfx();
        }

        void ClearSpeedAlterations()
        {
            int speedAlterationCount = m_speedAlterations.Count;
            // Backwards so each removal leaves the unvisited indices valid.
            for (int i = speedAlterationCount - 1; i >= 0; --i)
            {
                StopSpeedAlteration(i);
            }
        }

        SpeedAlterationData FindSpeedAlterationData(MovementEffectData movementAlterationData, ushort sourceId)
        {
            // Returns the first entry holding the same effect data reference; sourceId plays no
            // part in the match.
            for (int i = m_speedAlterations.Count, j = 0; j < i; ++j)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[j];
                if (speedAlterationData.EffectData == movementAlterationData)
                {
                    return speedAlterationData;
                }
            }
            return null;
        }

        void UpdateSpeedAlteration()
        {
            int speedAlterationCount = m_speedAlterations.Count;
            for (int i = speedAlterationCount - 1; i >= 0; --i)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[i];
                // The timer counts game time and the entry is removed once it is strictly greater
                // than Duration. With Duration 2 and steps of 0.5, the timer reaches 2.0 on the
                // fourth update and the entry goes on the fifth.
                speedAlterationData.Timer += Rendavio.TimeManager.GameDeltaTime;
                if (speedAlterationData.Timer > speedAlterationData.EffectData.Duration)
                {
                    StopSpeedAlteration(i);
                }
            }
        }

        /// <summary>
        /// Each alteration is measured against the original speed, not the running result. A
        /// relative one adds (Value - 1) times speed and an absolute one adds Value. For example,
        /// speed 10 with relative 0.5 and absolute -2 gives 10 - 5 - 2 = 3, and two relative 0.5
        /// entries give 0 because the result is clamped at zero.
        /// </summary>
        public float ApplySpeedAlteration(float speed)
        {
            float alteration = 0;
            for (int i = m_speedAlterations.Count, j = 0; j < i; ++j)
            {
                SpeedAlterationData speedAlterationData = m_speedAlterations[j];
                if (speedAlterationData.EffectData.IsRelative)
                {
                    alteration += (speedAlterationData.EffectData.Value - 1.0f) * speed;
                }
                else
                {
                    alteration += speedAlterationData.EffectData.Value;
                }
            }

            return Mathf.Max(0.0f, speed + alteration);
        }
    }
}
