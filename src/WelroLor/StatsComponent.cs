/*
 * Holds six combat stats as public floats and offers arithmetic over them, in place or through
 * operators, always field by field, plus lookup by name or by stat enum. Damage rolls use a random
 * generator given through SetCriticalRNG or copied by Reset(StatsComponent), and
 * ComputeAttackDamage needs one set first. Chance, crit damage, defense and block are treated as
 * fractions, while strength and hit points are flat, as IsPercentStat reports. The operators
 * always return a new instance that has no generator.
 */
using UnityEngine;


namespace WelroLor
{
  public class StatsComponent
  {
    public float STR;
    public float CHC;
    public float CHD;
    public float HP;
    public float DEF;
    public float BLOCK;
    
    private System.Random m_criticalRNG;

    public StatsComponent() {}

    public StatsComponent
    (
      float str,
      float chc,
      float chd,
      float hp,
      float def,
      float block
    )
    {
      STR = str;
      CHC = chc;
      CHD = chd;
      HP = hp;
      DEF = def;
      BLOCK = block;
    }

    /// <summary>
    /// Copies the six stats only; the generator is not copied, unlike Reset(StatsComponent).
    /// </summary>
    public StatsComponent(StatsComponent s)
    {
      STR = s.STR;
      CHC = s.CHC;
      CHD = s.CHD;
      HP = s.HP;
      DEF = s.DEF;
      BLOCK = s.BLOCK;
    }

    public void SetCriticalRNG(System.Random criticalRNG)
    {
      m_criticalRNG = criticalRNG;
    }

    /// <summary>
    /// Zeroes the stats but keeps the current generator.
    /// </summary>
    public void Reset()
    {
      STR = 0;
      CHC = 0;
      CHD = 0;
      HP = 0;
      DEF = 0;
      BLOCK = 0;
    }

    public void Reset(StatsComponent s)
    {
      STR = s.STR;
      CHC = s.CHC;
      CHD = s.CHD;
      HP = s.HP;
      DEF = s.DEF;
      BLOCK = s.BLOCK;
      
      // A source without a generator leaves this instance's generator in place.
      if (s.m_criticalRNG != null)
      {
        m_criticalRNG = s.m_criticalRNG;
      }
    }

    public void SetStatFromName(string statName, float value)
    {
      // Names are matched exactly and case-sensitively; an unknown name logs an error and changes
      // nothing, whereas GetStatFromName throws for it.
      if (statName.Equals("STR"))
      {
        STR = value;
      }
      else if (statName.Equals("CHC"))
      {
        CHC = value;
      }
      else if (statName.Equals("CHD"))
      {
        CHD = value;
      }
      else if (statName.Equals("HP"))
      {
        HP = value;
      }
      else if (statName.Equals("DEF"))
      {
        DEF = value;
      }
      else if (statName.Equals("BLOCK"))
      {
        BLOCK = value;
      }
      else
      {
        Debug.LogError("Unknown stat " + statName);
      }
    }

    public void SetStatFromType(GameStats stat, float value)
    {
      switch (stat)
      {
      case GameStats.STR:
        STR = value;
        break;
      case GameStats.CHC:
        CHC = value;
        break;
      case GameStats.CHD:
        CHD = value;
        break;
      case GameStats.HP:
        HP = value;
        break;
      case GameStats.DEF:
        DEF = value;
        break;
      case GameStats.BLOCK:
        BLOCK = value;
        break;
      // Enum values outside the six stats are ignored without any message.
      default:
        break;
      }
    }

    public float GetStat(GameStats stat)
    {
      switch (stat)
      {
      case GameStats.STR:
        return STR;
      case GameStats.CHC:
        return CHC;
      case GameStats.CHD:
        return CHD;
      case GameStats.HP:
        return HP;
      case GameStats.DEF:
        return DEF;
      case GameStats.BLOCK:
        return BLOCK;
      default:
        // Enum values outside the six stats read as zero.
        return 0;
      }
    }

    public void AddInPlace(StatsComponent s)
    {
      STR += s.STR;
      CHC += s.CHC;
      CHD += s.CHD;
      HP += s.HP;
      DEF += s.DEF;
      BLOCK += s.BLOCK;
    }

    public void MultInPlace(StatsComponent s)
    {
      STR *= s.STR;
      CHC *= s.CHC;
      CHD *= s.CHD;
      HP  *= s.HP;
      DEF *= s.DEF;
      BLOCK *= s.BLOCK;
    }

    public float ComputeAttackDamage(out bool isCritical)
    {
      float lDamage = STR;
      // Next(101) returns 0 to 100 inclusive, and the roll is critical when it is at most CHC*100.
      // Example: CHC 0.25 is critical for rolls 0 to 25, that is 26 of 101 outcomes, and STR 10
      // with CHD 0.5 then deals 15.
      int rnd = m_criticalRNG.Next(101);
      if(rnd <= CHC*100.0f)
      {
        isCritical = true;
        lDamage *= (1.0f+CHD);
      }
      else
      {
        isCritical = false;
      }
      return lDamage;
    }

    public float ComputeDPS()
    {
      // Average damage with crits weighted by their chance: STR 10, CHC 0.2 and CHD 0.5 give 10 *
      // (1 + 0.1) = 11.
      return STR * (1 + CHC * CHD);
    }

    public float ComputeToughness()
    {
      // Hit points divided by the fractions left after DEF and BLOCK: HP 100, DEF 0.2 and BLOCK
      // 0.5 give 100 / (0.8 * 0.5) = 250. A DEF or BLOCK of exactly 1 divides by zero, which under
      // float rules yields infinity for positive HP rather than an exception.
      return HP / ((1 - DEF) * (1 - BLOCK));
    }

    public float Sum()
    {
      // These sums add fractional and flat stats together, so a small percent stat weighs little
      // against HP or STR.
      return STR + CHC + CHD + HP + DEF + BLOCK;
    }

    public float OffensiveSum()
    {
      return STR + CHC + CHD;
    }

    public float DefensiveSum()
    {
      return HP + DEF + BLOCK;
    }

    public static GameStats GetStatFromName(string name)
    {
      switch (name)
      {
      case "STR" : return GameStats.STR;
      case "CHC" : return GameStats.CHC;
      case "CHD" : return GameStats.CHD;
      case "HP" : return GameStats.HP;
      case "DEF" : return GameStats.DEF;
      case "BLOCK" : return GameStats.BLOCK;
      default : throw new System.Exception ("Unknown stat " + name);
      }
    }

    public static bool IsPercentStat(GameStats stat)
    {
      // Every value other than STR and HP, including unknown ones through the default branch,
      // counts as a percent stat.
      switch (stat)
      {
      case GameStats.STR  :
      case GameStats.HP   : return false;
      case GameStats.CHC  :
      case GameStats.CHD  :
      case GameStats.DEF  :
      case GameStats.BLOCK:
      default             : return true;
      }
    }

    public static StatsComponent operator +(StatsComponent s1, StatsComponent s2)
    {
      return new StatsComponent
      (
        s1.STR + s2.STR
      , s1.CHC + s2.CHC
      , s1.CHD + s2.CHD
      , s1.HP + s2.HP
      , s1.DEF + s2.DEF
      , s1.BLOCK + s2.BLOCK
      );
    }

    public static StatsComponent operator -(StatsComponent s1, StatsComponent s2)
    {
      return new StatsComponent
      (
        s1.STR - s2.STR
      , s1.CHC - s2.CHC
      , s1.CHD - s2.CHD
      , s1.HP - s2.HP
      , s1.DEF - s2.DEF
      , s1.BLOCK - s2.BLOCK
      );
    }

    public static StatsComponent operator *(StatsComponent s1, StatsComponent s2)
    {
      return new StatsComponent
      (
        s1.STR * s2.STR
      , s1.CHC * s2.CHC
      , s1.CHD * s2.CHD
      , s1.HP * s2.HP
      , s1.DEF * s2.DEF
      , s1.BLOCK * s2.BLOCK
      );
    }

    public static StatsComponent operator *(StatsComponent s, float f)
    {
      return new StatsComponent
      (
        s.STR * f
      , s.CHC * f
      , s.CHD * f
      , s.HP * f
      , s.DEF * f
      , s.BLOCK * f
      );
    }

    /// <summary>
    /// A zero field in the divisor gives infinity or NaN for that field under float rules rather
    /// than an exception.
    /// </summary>
    public static StatsComponent operator /(StatsComponent s1, StatsComponent s2)
    {
      return new StatsComponent
      (
        s1.STR / s2.STR
      , s1.CHC / s2.CHC
      , s1.CHD / s2.CHD
      , s1.HP / s2.HP
      , s1.DEF / s2.DEF
      , s1.BLOCK / s2.BLOCK
      );
    }

    public static StatsComponent operator /(StatsComponent s, float f)
    {
      return new StatsComponent
      (
        s.STR / f
      , s.CHC / f
      , s.CHD / f
      , s.HP / f
      , s.DEF / f
      , s.BLOCK / f
      );
    }
  }
}
