/*
 * Marks a room's entrance object: MightyRoom adds this component and calls Reset, which stores the
 * entrance's tile index for TileIndex. In the editor, OnDrawGizmos draws an orange box above the
 * marker and an entrance icon placed one unit nearer the current camera, returning early while
 * m_tileIndex is null.
 */
using UnityEngine;

namespace WelroLor
{
    public class MightyRoomEntrance : MonoBehaviour
    {
        static readonly Color GizmoColor = new Color32(255, 128, 0, 255);
        IntVector2 m_tileIndex;

        #region Public properties
        public IntVector2 TileIndex { get { return m_tileIndex; } }
        #endregion
        #region Public methods

		void Start () 
		{
		
		}
		
		void Update () 
		{
		
		}

        public void Reset(RoomEntranceInfo entranceInfo)
        {
            m_tileIndex = entranceInfo.Transform.TileIndex;
        }

        // Used for debug purposes
        public void OnDrawGizmos()
        {
            if (m_tileIndex == null)
                return;

            Gizmos.color = GizmoColor;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(new Vector3(0f, 1.5f, 0f), new Vector3(0.5f, 1.5f, 0.5f));

            var p = Camera.current.WorldToScreenPoint(transform.position + new Vector3(0f, 1.3f, 0f));
            var point = Camera.current.ScreenToWorldPoint(new Vector3(p.x, p.y, p.z - 1.0f));
            Gizmos.DrawIcon(point, "icon-entrance.png");
        }

        #endregion
    }
}
