using System;

/// <summary>
/// A stat curve read from one row of the enemy stats sheet. The input (a level) is optionally
/// clamped to [minXValue, maxXValue], placed on [inputMin, inputMax] as a fraction, and that
/// fraction is mapped onto the function's definition interval [intervalStart, intervalEnd]. The
/// function, chosen by the formula type, is evaluated there and rescaled so that the interval's
/// start gives outputMin and its end outputMax. Gain then scales and bias offsets the result, so
/// a gain of 1 and a bias of 0 leave the curve as it is. Inputs outside [inputMin, inputMax]
/// extrapolate along the curve unless clamped.
/// </summary>
public class GenericFormula
{
    public enum FormulaType
    {
        Linear,
        Exponential,
        Logarithmic,
        Sigmoid
    }

    private float m_inputMin;
    private float m_inputMax;
    private float m_outputMin;
    private float m_outputMax;
    private float m_bias;
    private float m_gain;
    private float m_intervalStart;
    private float m_intervalEnd;
    private float m_minXValue;
    private float m_maxXValue;
    private FormulaType m_formulaType;
    private bool m_clampInput;

    public GenericFormula(float inputMin, float inputMax, float outputMin, float outputMax, float bias, float gain,
        float intervalStart, float intervalEnd, float minXValue, float maxXValue, FormulaType formulaType, bool clampInput)
    {
        m_inputMin = inputMin;
        m_inputMax = inputMax;
        m_outputMin = outputMin;
        m_outputMax = outputMax;
        m_bias = bias;
        m_gain = gain;
        m_intervalStart = intervalStart;
        m_intervalEnd = intervalEnd;
        m_minXValue = minXValue;
        m_maxXValue = maxXValue;
        m_formulaType = formulaType;
        m_clampInput = clampInput;
    }

    /// <summary>
    /// Reads a formula type by name, ignoring case ("linear", "Exponential"...). An unknown name
    /// throws FormatException.
    /// </summary>
    public static FormulaType GetFormulaType(string name)
    {
        FormulaType formulaType;
        if (name != null && Enum.TryParse(name.Trim(), true, out formulaType) && Enum.IsDefined(typeof(FormulaType), formulaType))
        {
            return formulaType;
        }
        throw new FormatException("Unknown formula type \"" + name + "\".");
    }

    public float GetValue(float input)
    {
        double x = input;
        if (m_clampInput)
        {
            x = Math.Max(m_minXValue, Math.Min(m_maxXValue, x));
        }

        // Fraction of the input range; a zero-width range puts every input at its start.
        double inputRange = m_inputMax - m_inputMin;
        double t = (inputRange != 0.0) ? (x - m_inputMin) / inputRange : 0.0;

        double start = Evaluate(m_intervalStart);
        double end = Evaluate(m_intervalEnd);
        double value = Evaluate(m_intervalStart + t * (m_intervalEnd - m_intervalStart));

        // A function flat over its interval falls back to the straight line.
        double normalized = (end != start) ? (value - start) / (end - start) : t;

        double output = m_outputMin + normalized * (m_outputMax - m_outputMin);
        return (float)(output * m_gain + m_bias);
    }

    private double Evaluate(double u)
    {
        switch (m_formulaType)
        {
            case FormulaType.Exponential:
                return Math.Exp(u);
            case FormulaType.Logarithmic:
                // Defined for u > 0 only; the interval must lie on the positive side.
                return Math.Log(u);
            case FormulaType.Sigmoid:
                return 1.0 / (1.0 + Math.Exp(-u));
            default:
                return u;
        }
    }
}
