/*
 * Serialized description of a summon: its name, level and equipped gear, with a combined score
 * over that gear. RefreshMetascore asks each gear item to recompute its scores, and GetMetascore
 * then adds up each item's Metascore, returning 0 when no gear array is set.
 */
using UnityEngine;

namespace WelroLor
{
  [System.Serializable]
  public class SummonData
  {
    [SerializeField]
    Gear[]   m_summonEquippedStuff = null;
    public Gear[] SummonEquippedStuff {
      get { return m_summonEquippedStuff;}
    }


    [SerializeField]
    string    m_summonName = "Summon Veil";
    public string SummonName {
      get { return m_summonName; }
    }

    [SerializeField]
    short m_summonLevel = 1;
    public short SummonLevel {
      get { return m_summonLevel; }
    }

    public void RefreshMetascore()
    {
      if (m_summonEquippedStuff == null) {
        return;
      }

      // Every entry must be non-null, since each one is called directly.
      for (int i = 0; i < m_summonEquippedStuff.Length; ++i)
      {
        m_summonEquippedStuff[i].UpdateGearScores();
      }
    }

    public float GetMetascore()
    {
      if (m_summonEquippedStuff == null)
      {
        return 0;
      }

      float lMetascore = 0f;

      for (int i = 0; i < m_summonEquippedStuff.Length; ++i)
      {
        lMetascore += m_summonEquippedStuff[i].Metascore;
      }

      return lMetascore;
    }

  }
}
