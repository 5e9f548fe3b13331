/*
 * Stores one set of reverb parameters as a Unity asset and copies them onto an AudioReverbFilter.
 * Each parameter is a private serialized field exposed by a plain get/set property. Reset fills in
 * the values a new asset starts with, and Apply writes all fourteen onto a filter in one pass.
 */
using UnityEngine;

/// <summary>
/// This is a Unity version of the Audio environment format described in ERR_TR005559_1.0_EAXREVERB.pdf
/// </summary>
public class RoomAudioInfo : ScriptableObject
{
	/// <summary>
	/// The Range attribute only bounds the inspector slider. The property setters store any value,
	/// so code can set values outside these limits.
	/// </summary>
	[SerializeField]
	[Range(-10000.0f, 0.0f)]
	float m_dryLevel;
	public float DryLevel { get { return m_dryLevel; } set { m_dryLevel = value; } }

	[SerializeField]
	[Range(0.1f, 2.0f)]
	float m_decayHFRatio;
	public float DecayHFRatio { get { return m_decayHFRatio; } set { m_decayHFRatio = value; } }


	[SerializeField]
	[Range(0.1f, 20.0f)]
	float m_decayTime;
	public float DecayTime { get { return m_decayTime; } set { m_decayTime = value; } }

	[SerializeField]
	[Range(0.0f, 100.0f)]
	float m_density;
	public float Density { get { return m_density; } set { m_density = value; } }


	[SerializeField]
	[Range(0.0f, 100.0f)]
	float m_diffusion;
	public float Diffusion { get { return m_diffusion; } set { m_diffusion = value; } }


	[SerializeField]
	[Range(20.0f, 20000.0f)]
	float m_HFReference;
	public float HFReference { get { return m_HFReference; } set { m_HFReference = value; } }

	[SerializeField]
	[Range(20.0f, 1000.0f)]
	float m_LFReference;
	public float LFReference { get { return m_LFReference; } set { m_LFReference = value; } }

	[SerializeField]
	[Range(-10000.0f, 1000.0f)]
	float m_reflections;
	public float Reflections { get { return m_reflections; } set { m_reflections = value; } }

	[SerializeField]
	[Range(-10000.0f, 2000.0f)]
	float m_reflectionsDelay;
	public float ReflectionsDelay { get { return m_reflectionsDelay; } set { m_reflectionsDelay = value; } }

	[SerializeField]
	[Range(-10000.0f, 2000.0f)]
	float m_reverb;
	public float Reverb { get { return m_reverb; } set { m_reverb = value; } }

	[SerializeField]
	[Range(0.0f, 0.1f)]
	float m_reverbDelay;
	public float ReverbDelay { get { return m_reverbDelay; } set { m_reverbDelay = value; } }

	[SerializeField]
	[Range(-10000.0f, 0.0f)]
	float m_room;
	public float Room { get { return m_room; } set { m_room = value; } }

	[SerializeField]
	[Range(-10000.0f, 0.0f)]
	float m_roomHF;
	public float RoomHF { get { return m_roomHF; } set { m_roomHF = value; } }

	[SerializeField]
	[Range(-10000.0f, 0.0f)]
	float m_roomLF;
	public float RoomLF { get { return m_roomLF; } set { m_roomLF = value; } }


	/// <summary>
	/// The defaults a new asset starts from (Reset runs in the editor only, so loaded values stay).
	/// </summary>
	void Reset()
	{
		m_dryLevel = 0.0f;
		m_decayHFRatio = 0.5f;
		m_decayTime = 1.0f;
		m_density = 100.0f;
		m_diffusion = 100.0f;
		m_HFReference = 5000.0f;
		m_LFReference = 250.0f;
		// -10000 is the lowest value the Range allows for reflections and room, so a new asset
		// starts with both of those levels at their floor.
		m_reflections = -10000.0f;
		m_reflectionsDelay = 0.02f;
		m_reverb = 0.0f;
		m_reverbDelay = 0.04f;
		m_room = -10000.0f;
		m_roomHF = 0.0f;
		m_roomLF = 0.0f;
	}

	/// <summary>
	/// Overwrites every reverb property on the filter, so anything set on it earlier is replaced.
	/// The filter must not be null, since the first assignment dereferences it.
	/// </summary>
	public void Apply(AudioReverbFilter reverb)
	{
		reverb.dryLevel = m_dryLevel;
		reverb.decayHFRatio = m_decayHFRatio;
		reverb.decayTime = m_decayTime;
		reverb.density = m_density;
		reverb.diffusion = m_diffusion;
		reverb.hfReference = m_HFReference;
		reverb.lfReference = m_LFReference;
		// The names differ from the filter's here: m_reflections feeds reflectionsLevel and
		// m_reverb feeds reverbLevel.
		reverb.reflectionsLevel = m_reflections;
		reverb.reflectionsDelay = m_reflectionsDelay;
		reverb.reverbLevel = m_reverb;
		reverb.reverbDelay = m_reverbDelay;
		reverb.room = m_room;
		reverb.roomHF = m_roomHF;
		reverb.roomLF = m_roomLF;
	}
}
