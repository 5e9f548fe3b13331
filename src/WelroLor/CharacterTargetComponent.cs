/*
 * Links a character to targeting in both directions. A Targetable added to the character's game
 * object is bound to the character's own hit, heal, buff, shield, movement, coin and spawn
 * methods, so that other characters can target it. A Targetter picks this character's current
 * target from the attacking side. SetSides must run before Initialize, because Initialize hands
 * the stored sides to both objects. The AI target is held apart from the Targetter's target and is
 * cleared when that targetable unregisters.
 */
using UnityEngine;

namespace WelroLor
{
    public class CharacterTargetComponent : CharacterGameComponent
    {
        Targetable m_targetable = null;
        Targetter m_targetter = null;

        Targetable m_aiTarget = null;

        TargetableSide m_characterSide;
        TargetableSide m_attackingSide;

        float m_TargetingMinDistance = 4.0f;
        float m_TargettingMaxDistance = 10.0f;

        /// <summary>
        /// One delegate instance is kept so that every AI target gets the same watcher object.
        /// </summary>
        UnregisterTargetableDelegate m_unregisterDelegate;

        public CharacterTargetComponent(GameCharacter character) : base(character)
        {
            m_targetter = new Targetter();

            m_targetable = gameObject.AddComponent<Targetable>();
            m_targetable.IsTargetable = IsTargettable;
            m_targetable.OnHitDelegate = character.Hit;
            m_targetable.OnHealDelegate = character.Heal;
            m_targetable.OnAfflictDelegate = character.AfflictionComponent.Afflict;
            m_targetable.OnBuffDelegate = character.StartBuff;
            m_targetable.OnShieldDelegate = character.StartShield;
            m_targetable.OnStopShieldDelegate = character.StopShield;
            m_targetable.OnStartMovementAlterationDelegate = character.StartSpeedAlteration;
            m_targetable.OnStopMovementAlterationDelegate = character.StopSpeedAlteration;
            m_targetable.GetHitVFXScaleDelegate = character.GetHitVFXScale;
            m_targetable.GetHitTimeStampDelegate = character.GetHitTimeStamp;
            m_targetable.OnDropCoinsDelegate = character.DropCoins;
            m_targetable.GetAudioComponentDelegate = character.GetAudioComponent;
            // Only characters that can despawn get a despawn callback. For the others,
            // OnDespawnDelegate stays at whatever the Targetable holds by default.
            if(character.CanDespawn)
            {
                m_targetable.OnDespawnDelegate = character.Despawn;
            }
            m_targetable.OnSpawnDelegate = character.Spawn;

            m_unregisterDelegate = OnTargetUnregistered;
        }

        public Targetter Targetter
        {
            get { return m_targetter; }
        }

        public Targetable Targetable
        {
            get { return m_targetable; }
        }

        public Targetable CurrentTarget { get { return m_targetter.GetCurrentTarget(); } }
        public Targetable AITarget { get { return m_aiTarget; } }

        public TargetableSide CharacterSide { get { return m_characterSide; } }
        public TargetableSide AttackingSide { get { return m_attackingSide; } }

        /// <summary>
        /// Reads the sides set by SetSides. If SetSides has not been called, both sides are the
        /// enum's default value.
        /// </summary>
        public void Initialize()
        {
            m_targetable.Initialize(m_characterSide);
            m_targetable.RegisterTargetable();
            m_targetter.Initialize(transform, m_attackingSide);
        }

        /// <summary>
        /// Only unregisters the targetable. The targetter and the AI target are left as they are.
        /// </summary>
        public void Reset()
        {
            m_targetable.UnregisterTargetable();
        }
        public void ManualUpdate()
        {
            m_targetter.ManualUpdate();
        }

        /// <summary>
        /// The watcher clears m_aiTarget if the new target unregisters. The character's OnTarget
        /// runs before m_aiTarget changes, so it still sees the previous AI target, which Enemy
        /// uses to tell a first acquisition apart. Passing null clears the target without notifying
        /// the character.
        /// </summary>
        public void SetAITarget(Targetable target)
        {
            if (null != target)
            {
                target.UnregisterTargetableWatcher.Add(m_unregisterDelegate);

                character.OnTarget();
            }

            m_aiTarget = target;
        }

        public void SetSides(TargetableSide characterSide, TargetableSide attackingSide)
        {
            m_characterSide = characterSide;
            m_attackingSide = attackingSide;

            // The collision layer follows the character's own side, not the side it attacks.
            gameObject.layer = MightyGlobals.GetBaseCollisionLayer(characterSide);
        }

        public void SetDistances(float min, float max)
        {
            m_TargetingMinDistance = min;
            m_TargettingMaxDistance = max;
        }

        /// <summary>
        /// Each snap parameter is taken from the with-target set or the no-target set of the
        /// action, depending on whether the targetter has a current target. The start time is
        /// normalized and becomes seconds: 0.25 of a 0.8 s animation is 0.2 s. The targeting
        /// distance is clamped to the configured range, so an action value of 12 with the default 4
        /// to 10 becomes 10. TurnToTarget is called even when CurrentTarget is null.
        /// </summary>
        public void FollowTarget(MightyCharacterAction action, float animDuration)
        {

            bool hasEnemyTarget = (CurrentTarget != null);

            float targetingDistance = action.TargetingDistance;

            float snapDistance = hasEnemyTarget ? action.SnapDistance : action.SnapNoTargetDistance;
            float snapDuration = hasEnemyTarget ? action.SnapDuration : action.SnapNoTargetDuration;
            float snapStartTime = hasEnemyTarget ? action.SnapStartNormTime * animDuration : action.SnapNoTargetStartNormTime * animDuration;
            bool snapToTarget = hasEnemyTarget ? action.SnapToTarget : action.SnapWithNoTarget;

            m_targetter.SetTargetingDistance(Mathf.Clamp(targetingDistance, m_TargetingMinDistance, m_TargettingMaxDistance));
            character.MovementComponent.TurnToTarget(CurrentTarget);

            if (snapToTarget)
            {
                character.MovementComponent.StartSnapToTarget(CurrentTarget, snapDistance, snapDuration, snapStartTime);
            }
        }

        /// <summary>
        /// Called through the watcher by any target that was once set as AI target. It clears the
        /// AI target only if it is still that same target.
        /// </summary>
        public void OnTargetUnregistered(Targetable target)
        {
            if (m_aiTarget == target)
            {
                m_aiTarget = null;
            }
        }

        /// <summary>
        /// A character stops being targetable as soon as it starts dying, not only once it is
        /// removed.
        /// </summary>
        public bool IsTargettable()
        {
            return (character.IsDying == false);
        }
    }
}
