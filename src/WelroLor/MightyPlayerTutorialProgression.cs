/*
 * Tracks which tutorials a player has finished, as two flag arrays indexed by the primary and
 * secondary tutorial enum values, plus a switch that turns tutorials on. Initialize sizes the
 * arrays when they are missing or empty, so CompleteTutorial and any query made while tutorials
 * are allowed depend on it having run. While tutorials are not allowed, every tutorial reads as
 * completed. The next primary tutorial is the first uncompleted one in enum order, and the Count
 * value means none remain.
 */
using UnityEngine;


namespace WelroLor
{
  [System.Serializable]
  public class MightyPlayerTutorialProgression
  {
    //Attributes.

    public bool m_areTutorialsAllowed = false;
    public bool[] m_primaryTutorialCompletions;
    public bool[] m_secondaryTutorialCompletions;

    //Setup functions.

    public void Initialize()
    {
      m_areTutorialsAllowed = true;
      if (m_primaryTutorialCompletions == null || m_primaryTutorialCompletions.Length == 0)
      {
        // Both arrays are created together only when the primary one is missing or empty; a
        // primary array that already has entries keeps its stored values, and the secondary array
        // is then left as it is.
        m_primaryTutorialCompletions = new bool[(int)TutorialPrimary.Count];
        m_secondaryTutorialCompletions = new bool[(int)TutorialSecondary.Count];
      }
    }

    //Actions.

    public bool IsPrimaryTutorialCompleted()
    {
      // True once no primary is left undone, since the helper returns Count in that case.
      return (TutorialPrimary.Count == GetNextPrimaryTutorial_Unsafe());
    }

    public bool AreSecondaryTutorialsCompleted()
    {
      int lNumberOfSecondaries = (int)TutorialSecondary.Count;
      for (int i = 0; i < lNumberOfSecondaries; ++i)
      {
        if (!IsTutorialCompleted((TutorialSecondary)i))
        {
          return false;
        }
      }

      return true;
    }

    public bool IsTutorialCompleted(TutorialPrimary tutorialId)
    {
      // With tutorials disabled the array is never indexed, because the || short-circuits, so
      // every check reports completed.
      return !m_areTutorialsAllowed || m_primaryTutorialCompletions[(int)tutorialId];
    }

    public bool IsTutorialCompleted(TutorialSecondary tutorialId)
    {
      return !m_areTutorialsAllowed || m_secondaryTutorialCompletions[(int)tutorialId];
    }

    public void CompleteTutorial(TutorialPrimary tutorialId)
    {
      m_primaryTutorialCompletions[(int)tutorialId] = true;
    }

    public void CompleteTutorial(TutorialSecondary tutorialId)
    {
      m_secondaryTutorialCompletions[(int)tutorialId] = true;
    }

    public TutorialPrimary GetNextPrimaryTutorial()
    {
      TutorialPrimary lTutorialId = GetNextPrimaryTutorial_Unsafe();

      return lTutorialId;
    }

    //Helpers.

    private TutorialPrimary GetNextPrimaryTutorial_Unsafe()
    {
      int lNumberOfPrimaries = (int)TutorialPrimary.Count;
      for (int i = 0; i < lNumberOfPrimaries; ++i)
      {
        if (!IsTutorialCompleted((TutorialPrimary)i))
        {
          return (TutorialPrimary)i;
        }
      }

      // Count acts as the none-left marker; for example, with three primaries all completed the
      // loop finds nothing and Count is returned.
      return TutorialPrimary.Count;
    }
  }
}
