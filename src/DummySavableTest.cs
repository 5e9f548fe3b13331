using UnityEngine;
using Rendavio;
using WelroLor;

/// <summary>
/// Test screen that shows the soft currency of one profile and lets UI buttons change, save and
/// reload it.
/// </summary>
public class DummySavableTest : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		m_profile = new MightyPlayerProfile();
	}
	
	// Update is called once per frame
	void Update () {
		if (m_profile != null)
			XPText.text = "" + m_profile.Resources.SoftCurrency;
		else
			XPText.text = "No savable";
	}
	public void LoadFromSave()
	{

		Rendavio.SaveManager.Instance.loadSavable(m_profile);
	}
	public void SaveToFile()
	{
		Rendavio.SaveManager.Instance.Save(m_profile, true);
	}
	public void Increment()
	{
		m_profile.Resources.AddCurrency(MightyCurrencyType.Soft, 1);
		// Marking the profile dirty after each change lets the save path tell it has unsaved
		// edits.
		m_profile.IsDirty = true;
	}
	public void decrement()
	{
		m_profile.Resources.SpendCurrency(MightyCurrencyType.Soft, 1);
		m_profile.IsDirty = true;
	}
	public UnityEngine.UI.Text XPText;
	public MightyPlayerProfile m_profile;
}
