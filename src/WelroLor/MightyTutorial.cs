/*
 * Base for a single tutorial whose steps run in a state machine that the subclass builds. The
 * constructor stores the manager and then calls the abstract CreateFSM, so subclass fields
 * assigned in their own constructor bodies are not yet set when it runs. The owner calls Start
 * once and then ManualUpdate each frame. CompleteTutorial reports this tutorial's kind and id to
 * the manager and asks it to start the next one.
 */
using UnityEngine;
using Rendavio;


namespace WelroLor
{
  public abstract class MightyTutorial
  {
    //Attributes.

    protected MightyTutorialManager m_managerReference;

    protected FlexibleFSM m_FSM;

    //Setup functions.

    public MightyTutorial(MightyTutorialManager managerReference, bool shouldSkipSceneInitilizationWaiting)
    {
      m_managerReference = managerReference;

      m_FSM = CreateFSM(shouldSkipSceneInitilizationWaiting);
    }

    //Derivable functions.

    public abstract bool IsPrimaryTutorial();

    public abstract bool IsTutorialReady();

    public abstract int GetTutorialId();

    protected abstract FlexibleFSM CreateFSM(bool shouldSkipSceneInitilizationWaiting);

    //Getters/Setters.

    public MightyTutorialManager TutorialManager
    {
      get { return m_managerReference; }
    }

    //Main flow callbacks.

    public void ManualUpdate()
    {
      m_FSM.ManualUpdate();
    }

    public void Start()
    {
      m_FSM.Start();

      return;
    }

    //Helper functions.

    protected void CompleteTutorial()
    {
      m_managerReference.CompleteTutorial(IsPrimaryTutorial(), GetTutorialId());
      m_managerReference.StartNextTutorial();
    }
  }
}
