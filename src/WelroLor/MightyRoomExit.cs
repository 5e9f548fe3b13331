/*
 * Marks a room's exit object: MightyRoom adds this component only when the room has exit info,
 * then calls Reset, which stores the exit's tile index. OnDrawGizmos draws a dark red box above
 * the marker and an exit icon placed one unit nearer the current camera, returning early while
 * m_tileIndex is null.
 */
using UnityEngine;

namespace WelroLor
{
    public class MightyRoomExit : MonoBehaviour
    {
        static readonly Color GizmoColor = new Color32(64, 0, 0, 255);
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

        public void Reset(RoomExitInfo exitInfo)
        {
            m_tileIndex = exitInfo.Transform.TileIndex;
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
            Gizmos.DrawIcon(point, "icon-exit.png");
        }

		#endregion
    }
}
