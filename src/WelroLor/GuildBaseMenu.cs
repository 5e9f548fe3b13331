/*
 * Base for guild menus that refresh lazily: whatever changes the content calls ContentUpdated to
 * set a dirty flag, and Update calls RefreshUI once and clears it. Awake and OnEnable both mark
 * the menu dirty, so it draws on its first active frame and again each time it is re-enabled.
 * Subclasses override RefreshUI to draw and the lifecycle methods to subscribe to data.
 */
using UnityEngine;

namespace WelroLor
{
	public class GuildBaseMenu : MonoBehaviour
	{
		/*----------------------------------------------------------------------------------------*/
		bool m_dirty = true;

		/*----------------------------------------------------------------------------------------*/
		public virtual void Awake()
		{
			ContentUpdated();
		}

		/*----------------------------------------------------------------------------------------*/
		public virtual void OnEnable()
		{
			ContentUpdated();
		}

		/*----------------------------------------------------------------------------------------*/
		public virtual void OnDisable()
		{
		}

		/*----------------------------------------------------------------------------------------*/
		public void ContentUpdated()
		{
			// Several calls within one frame collapse into a single refresh.
			m_dirty = true;
		}

		/*----------------------------------------------------------------------------------------*/
		private void Update()
		{
			// Update runs only while the component is enabled, so changes made while hidden wait
			// until it is shown again.
			if (m_dirty)
			{
				// The flag is cleared before RefreshUI, so a ContentUpdated raised during the
				// refresh schedules another one on the next frame instead of being lost.
				m_dirty = false;
				RefreshUI();
			}
		}

		/*----------------------------------------------------------------------------------------*/
		public virtual void RefreshUI()
		{
			
		}

		/*----------------------------------------------------------------------------------------*/
		public static GameObject InstantiateInGameObject(GameObject parent, GameObject prefab)
		{
			// Created at the origin, then parented with worldPositionStays false and scale reset
			// to one, so it sits in the parent's local space.
			GameObject listItem = Instantiate(prefab, Vector3.zero, Quaternion.identity);
			listItem.transform.SetParent(parent.transform, false);
			listItem.transform.localScale = Vector3.one;
			return listItem;
		}
	}
}
