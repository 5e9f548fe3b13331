using UnityEngine;

using UnityEngine.UI;
using Rendavio;

/// <summary>
/// Steps m_Value through m_Values, with m_Times[i] being when value i takes effect; it loops after
/// the last one.
/// </summary>
public class Mock_UI_InGame_TrackedValue {
	
	public float m_Value;

	public float[] m_Values = new float[]{ 0, 365, 8500, 9560, 9565.0f, 10260 };
	public float[] m_Times = new float[]{ 1.0f, 2.0f, 3.0f, 4.0f, 5.0f, 8.0f };

	private float m_Timer;
	private int m_TimeIndex;
	public float m_TimeFactor = 1.0f;

	public void Update()
	{
		float deltaTime = TimeManager.GUIDeltaTime;
		// Holds the value while GUI time is paused.
		if (deltaTime == 0)
			return;
		m_Timer += m_TimeFactor * deltaTime;
		if (m_Timer >= m_Times[m_TimeIndex])
		{
			m_Value = m_Values[m_TimeIndex];
			++m_TimeIndex;
			// m_Values must be at least as long as m_Times; with the defaults the cycle restarts
			// after 8 seconds.
			if (m_TimeIndex == m_Times.Length)
			{
				m_TimeIndex=0;
				m_Timer = 0;
			}
		}
	}
}
