/*
 * Watches a game character on the same object each frame for one chosen state and fires a one-shot
 * callback when that state is seen. RegisterConsumableCallback stores the callback and picks a
 * check method, and Update runs the current check. The first check that succeeds clears both the
 * check and the callback before invoking it, so each registration fires at most once. A new
 * registration replaces any earlier one that has not fired yet.
 */
using UnityEngine;


namespace WelroLor
{
  public delegate void OnTutorialMilestoneReached();



  public sealed class MightyTutorialCharacterWatcherComponent : Rendavio.MonoBehaviourExtended
  {
    //Inner class.

    public enum TutorialCharacterState
    {
      HasTarget,
      IsPreparingAttack,
      IsMoving,
      IsRolling,
      IsAttacking
    }

    private delegate void WatchCharacter();

    //Attributes.

    private GameCharacter m_character;
    private WatchCharacter m_callbackWatchCharacter;
    private OnTutorialMilestoneReached m_callbackMilestoneReached;

    //Main flow callbacks.

    void Awake()
    {
      m_character = gameObject.GetComponent<GameCharacter>();
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
      // Null when nothing is registered or after the milestone has fired, so Update does nothing
      // then.
      if (m_callbackWatchCharacter != null)
      {
        m_callbackWatchCharacter();
      }
    }

    //Setup functions.

    public void RegisterConsumableCallback(OnTutorialMilestoneReached callback, TutorialCharacterState tutorialCharacterState)
    {
      // A state that the switch does not handle keeps whatever check was already set, and that
      // check would then fire this new callback.
      m_callbackMilestoneReached = callback;

      switch (tutorialCharacterState)
      {
        case TutorialCharacterState.HasTarget:
          m_callbackWatchCharacter = CheckCharacterHasTarget;
          break;
        case TutorialCharacterState.IsPreparingAttack:
          m_callbackWatchCharacter = CheckCharacterIsPreparingAttack;
          break;
        case TutorialCharacterState.IsMoving:
          m_callbackWatchCharacter = CheckCharacterIsMoving;
          break;
        case TutorialCharacterState.IsRolling:
          m_callbackWatchCharacter = CheckCharacterIsRolling;
          break;
        case TutorialCharacterState.IsAttacking:
          m_callbackWatchCharacter = CheckCharacterIsAttacking;
          break;

        default:
            break;
      }
    }

    //Callbacks.

    private void OnTutorialMilestoneReached()
    {
      // The check is cleared and the callback is copied and cleared before it runs, so a callback
      // that registers a new watch keeps that new registration.
      m_callbackWatchCharacter = null;

      if (m_callbackMilestoneReached != null)
      {
        OnTutorialMilestoneReached lCallback = m_callbackMilestoneReached;
        m_callbackMilestoneReached = null;

        lCallback();
      }
    }

    //Helper functions.

    private void CheckCharacterHasTarget()
    {
      if (m_character.TargetComponent.AITarget != null)
      {
        OnTutorialMilestoneReached();
      }
    }

    private void CheckCharacterIsPreparingAttack()
    {
      if (m_character.IsPreparingSkill)
      {
        OnTutorialMilestoneReached();
      }
    }

    private void CheckCharacterIsMoving()
    {
      if (m_character.MovementComponent.IsMoving)
      {
        OnTutorialMilestoneReached();
      }
    }

    private void CheckCharacterIsRolling()
    {
      if (m_character.MovementComponent.IsMoving)
      {
        OnTutorialMilestoneReached();
      }
    }

    private void CheckCharacterIsAttacking()
    {
      // Only actions found in the character's attack list count; any other current action, or
      // none, keeps the watch waiting.
      if
      (
        m_character.CurrentAction != null
          && m_character.Attacks.Contains(m_character.CurrentAction)
      )
      {
        OnTutorialMilestoneReached();
      }
    }
  }
}
