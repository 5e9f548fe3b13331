/*
 * Each frame, sets the directional light's color from m_thunderIntensity and switches the global
 * _ShadowColor between m_shadowColor and the preset's shadow color. Initialize must run before
 * Update, because it fetches the light and records the starting shadow color.
 */
using UnityEngine;

using WelroLor;

public class Thunder : MonoBehaviour
{
	public Color m_thunderColor;
	public Color m_shadowColor;
	[Range(0.0f, 1.0f)]
	public float m_thunderIntensity = 0.0f;
	
	private Color m_currentShadowColor;
	private Color m_initialShadowColor;
	
	private Light m_light = null;
	
	public void Initialize(PresetVariationInfo variation)
	{
		m_light = MightyDataManager.Instance.DirectionalLight;
		
		m_initialShadowColor = variation.ShadowColor;
		m_currentShadowColor = variation.ShadowColor;
	}
	
	void Update()
	{
		float value = m_thunderIntensity * 1;
		// The thunder color with alpha forced to 1 is scaled by intensity, so 0.5 halves every
		// channel and 0 makes the light black.
		m_light.color = new Color(m_thunderColor.r, m_thunderColor.g, m_thunderColor.b, 1) * value;
		
		
		// Intensity of 0.01 or more selects the thunder shadow color. m_currentShadowColor
		// remembers the last value sent, so the global is written only when it changes.
		if (value >= 1/100.0f && m_currentShadowColor != m_shadowColor)
		{
			Shader.SetGlobalColor("_ShadowColor", m_shadowColor);
			m_currentShadowColor = m_shadowColor;
		}
		else if(value < 1/100.0f && m_currentShadowColor != m_initialShadowColor)
		{
			Shader.SetGlobalColor("_ShadowColor", m_initialShadowColor);
			m_currentShadowColor = m_initialShadowColor;
		}
	}
}
