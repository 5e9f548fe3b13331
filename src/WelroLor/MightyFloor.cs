/*
 * Builds a floor's room GameObjects from a FloorInfo and lays them out end to end. Reset destroys
 * the current rooms and creates one MightyRoom per entry. UpdateRoomChain then rotates and moves
 * each room so its entrance meets the previous room's exit, recomputes flat XZ bounds and enables
 * shadows, and Reset finally static-batches the hierarchy. InsertRoom adds a room before the last
 * one and runs the chain again. Point queries find the room containing a world position, and the
 * trigger setup methods add colliders to the last room; Preset must be set before Reset because
 * room creation and trigger sizing read it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Represents a castle floor.
    /// </summary>
    public class MightyFloor : MonoBehaviour
    {
        // Default FloorIndex used when no associated floor
        public const int NullRoomIndex = int.MaxValue;

        //---------------------------------------------------------------------

        private FloorInfo m_floorInfo;              // The model that this view is based on
        /// <summary>
        /// Passed to every MightyRoom.Reset and read for tile size and landmarks, so it must be
        /// assigned before rooms are created.
        /// </summary>
        private PresetInfo m_presetInfo;            // The preset that this view is based on

        /// <summary>
        /// List order is chain order: index 0 is the start room, and the last entry receives the
        /// exit and boss triggers.
        /// </summary>
        private List<MightyRoom> m_rooms = new List<MightyRoom>();

        // Spatial bounds of the floor
        private Bounds m_bounds = default(Bounds);

        //---------------------------------------------------------------------

        public List<MightyRoom> Rooms
        {
            // Returns the live list; changes made through it are not re-laid out by
            // UpdateRoomChain.
            get { return m_rooms; }
        }

        //---------------------------------------------------------------------

        public PresetInfo Preset
        {
            get { return m_presetInfo;  }
            set { m_presetInfo = value; }
        }

        //---------------------------------------------------------------------

        public FloorInfo Model
        {
            get { return m_floorInfo; }
            set { m_floorInfo = value; }
        }

        //---------------------------------------------------------------------

        public int RoomCount
        {
            get { return m_rooms.Count; }
        }

        //---------------------------------------------------------------------

        public Bounds Bounds
        {
            // ComputeBounds sets y to 0 on both corners, so the bounds are flat; before the first
            // Reset they are the zero default.
            get { return m_bounds; }
        }

        //---------------------------------------------------------------------

        public FloorInfo FloorInfo
        {
            get { return m_floorInfo; }
        }

        //---------------------------------------------------------------------

        void OnDrawGizmos()
        {
            // Draws the XZ rectangle of the bounds at height 0.
            float iXmin = Bounds.min.x;
            float iXmax = Bounds.max.x;
            float iZmin = Bounds.min.z;
            float iZmax = Bounds.max.z;

            // Draw a rectangle
            float iY = 0.0f;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(new Vector3(iXmin, iY, iZmin), new Vector3(iXmax, iY, iZmin));
            Gizmos.DrawLine(new Vector3(iXmin, iY, iZmax), new Vector3(iXmax, iY, iZmax));
            Gizmos.DrawLine(new Vector3(iXmax, iY, iZmin), new Vector3(iXmax, iY, iZmax));
            Gizmos.DrawLine(new Vector3(iXmin, iY, iZmin), new Vector3(iXmin, iY, iZmax));
        }

        //---------------------------------------------------------------------

        public void Reset(FloorInfo floorInfo)
        {
            // Clear existing rooms
            this.RemoveRooms();

            // Only ArgumentNullException is caught and logged. Rooms added before the throw remain
            // and are still chained, while any other exception, including a null floorInfo,
            // propagates.
            try
            {
                // Add new rooms
                for (int i = 0; i < floorInfo.Rooms.Count; ++i)
                {
                    RoomInFloorInfo roomInFloorInfo = floorInfo.Rooms[i];
                    this.AddRoomImp(roomInFloorInfo);
                }
            }
            catch(ArgumentNullException e)
            {
                // We wouldn't want to throw, but rather display an error message
                Debug.LogError(e.Message, this);
            }

            // Assign new floor info
            m_floorInfo = floorInfo;

            // Array of rooms
            // Need to position each room according to the previous one

            UpdateRoomChain();

            // Runs after all rooms are positioned, since the combined meshes keep the placement
            // they have at this point.
            StaticBatchingUtility.Combine(this.gameObject);
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Insert a room at the specified position.
        /// Can only insert rooms before the boss room,thus just before the last room.
        /// </summary>        
        public int InsertRoom(int index, RoomInFloorInfo roomInFloorInfo)
        {
            // The exception reports the parameter name as "roomInfo".
            if(roomInFloorInfo == null)
            {
                throw new ArgumentNullException("roomInfo");
            }

            // The index is clamped to [0, Count-1], so the new room goes before the current last
            // room. For example, with 4 rooms, index 10 becomes 3 and -2 becomes 0; with no rooms
            // the index is 0.
            int roomIndex = InsertRoomImp(index, roomInFloorInfo);

            // Re-chaining repositions every room after the insertion and also recomputes the
            // bounds.
            UpdateRoomChain();

            return roomIndex;
        }

        //---------------------------------------------------------------------

        /// <summary>
        /// Remove rooms added to  this floor.
        /// </summary>
        public void RemoveRooms()
        {
            for (int i = 0; i < m_rooms.Count; ++i)
            {
                m_rooms[i].gameObject.DestroyObject();
            }

            m_rooms.Clear();
        }

        //---------------------------------------------------------------------

        public MightyRoom GetRoomUnder(Vector3 worldPosition)
        {
            MightyRoom roomUnder = null;

            // An index of -1 means no room contains the point, and null is returned.
            int roomIndex = GetRoomIndexUnder(worldPosition);

            if (roomIndex != -1)
            {
                roomUnder = m_rooms[roomIndex];
            }

            return roomUnder;
        }

        //---------------------------------------------------------------------

        public int GetRoomIndexUnder(Vector3 worldPosition)
        {
            for (int i = 0; i < m_rooms.Count; ++i)
            {
                // The point is converted into the room's local space and its height is dropped, so
                // only the XZ position is tested; the first matching room wins.
                Vector3 localPos = m_rooms[i].transform.worldToLocalMatrix.MultiplyPoint(worldPosition);
                localPos.y = 0.0f;

                if (m_rooms[i].LocalBounds.Contains(localPos))
                {
                    return i;
                }
            }

            return -1;
        }

        //---------------------------------------------------------------------

        public Vector3 GetStartPosition()
        {
            // Returns the entrance's local position, not its world position, and needs at least
            // one room.
            return m_rooms[0].RoomEntrance.transform.localPosition;
        }

        //---------------------------------------------------------------------

        public void SetFloorExitTrigger()
        {
            // Half a tile in x and z; the trigger height is a fixed 15.
            Vector3 tileSize = m_presetInfo.GetTileSize() / 2.0f;

            // The exit trigger goes on the last room's MightyRoomExit, which must exist or
            // AddComponent is called on null.
            MightyRoomExit iMightyRoomExit = m_rooms[m_rooms.Count - 1].GetComponentInChildren<MightyRoomExit>();

            BoxCollider iCollider = iMightyRoomExit.gameObject.AddComponent<BoxCollider>();
            iCollider.isTrigger = true;

            iCollider.size = new Vector3(tileSize.x, 15.0f, tileSize.z);

            iMightyRoomExit.gameObject.AddComponent<FloorTrigger>();
        }

        //---------------------------------------------------------------------

        public void SetBossIntroTrigger()
        {
            // Get the boss room
            MightyRoom iRoom = m_rooms[m_rooms.Count - 1];

            // Add a trigger on the room entrance
            MightyRoomEntrance iMightyRoomEntrance = iRoom.GetComponentInChildren<MightyRoomEntrance>();

            BoxCollider iCollider = iMightyRoomEntrance.gameObject.AddComponent<BoxCollider>();

            // Reads the same preset as m_presetInfo.
            Vector3 tileSize = Preset.GetTileSize() / 2.0f;

            // Moving the collider towards the room, so the game is able to switch next floor
            iMightyRoomEntrance.gameObject.transform.position += iMightyRoomEntrance.gameObject.transform.rotation * new Vector3(-tileSize.x, 0.0f, 0.0f);

            iCollider.isTrigger = true;

            // The collider size is fixed and does not depend on the tile size.
            iCollider.size = new Vector3(6.0f, 1.0f, 2.0f);

            iMightyRoomEntrance.gameObject.AddComponent<BossIntroTrigger>();
        }

        //---------------------------------------------------------------------

        private void InstanciateLandmarks()
        {
            // Landmarks are looked up by preset name; a missing key creates nothing.
            string iPresetName = m_presetInfo.Name;
            LandmarkInfoList iLandmarkInfoList;
            if (m_floorInfo.Landmarks.TryGetValue(iPresetName, out iLandmarkInfoList))
            {
                for (int i = 0, iCount = iLandmarkInfoList.Count; i < iCount; ++i)
                {
                    InstanciateLandmark(iLandmarkInfoList[i]);
                }
            }
        }

        //---------------------------------------------------------------------

        private void InstanciateLandmark(LandmarkInfo landmarkInfo)
        {
            // The landmark is instantiated, then parented under the floor with its world position
            // and rotation set again from the info.
            GameObject iLandmarPrefab = m_presetInfo.InstanciatePrefab(Rendavio.SingletonMonoBehaviour<MightyDataManager>.Instance, EnvironmentAliases.Landmark, landmarkInfo.PresetElementIndex, landmarkInfo.Position, landmarkInfo.Rotation, true);

            iLandmarPrefab.transform.SetParent(transform);
            iLandmarPrefab.transform.position = landmarkInfo.Position;
            iLandmarPrefab.transform.rotation = landmarkInfo.Rotation;
        }

        //---------------------------------------------------------------------

        private int AddRoomImp(RoomInFloorInfo roomInFloorInfo)
        {
            // Retrieve the last index before adding the new room
            int roomIndex = m_rooms.Count;

            // Because roomIndex is read before the add, it equals the room's position in the list.
            RoomInfo roomInfo = roomInFloorInfo.Room;
            GameObject roomGO = new GameObject(roomInfo.Name);

            MightyRoom mightyRoom = roomGO.AddComponent<MightyRoom>();
            mightyRoom.Reset(roomInFloorInfo, m_presetInfo, roomIndex);

            m_rooms.Add(mightyRoom);

            // Parenting happens after the room's Reset.
            roomGO.transform.SetParent(transform);

            return roomIndex;
        }

        //---------------------------------------------------------------------

        private int InsertRoomImp(int index, RoomInFloorInfo roomInFloorInfo)
        {
            // Ensure that the specified index is valid
            int roomIndex = Math.Max(0, Math.Min(index, m_rooms.Count - 1));

            RoomInfo roomInfo = roomInFloorInfo.Room;
            GameObject roomGO = new GameObject(roomInfo.Name);

            MightyRoom mightyRoom = roomGO.AddComponent<MightyRoom>();
            // Rooms already after this position keep the index they were reset with; nothing here
            // renumbers them.
            mightyRoom.Reset(roomInFloorInfo, m_presetInfo, roomIndex);

            m_rooms.Insert(roomIndex, mightyRoom);

            return roomIndex;
        }

        //---------------------------------------------------------------------

        private void EnableShadows()
        {
            // Apply appropriate shadow casting mode
            // Each room is responsible of defining the disabling shadow casting mode of the chunk they create.
            for (int i = 0; i < m_rooms.Count; ++i)
            {
                MightyRoom curRoom = m_rooms[i].GetComponent<MightyRoom>();
                curRoom.EnableShadows();
            }
        }

        //---------------------------------------------------------------------

        private void UpdateRoomChain()
        {
            // The running sum makes each room's yaw absolute relative to the floor rather than
            // relative to the previous room.
            int liRotateTotalAngle = 0;

            for (int i = 1; i < m_rooms.Count; ++i)
            {
                // Room1
                MightyRoom room1 = m_rooms[i - 1].GetComponent<MightyRoom>();
                // Room2
                MightyRoom room2 = m_rooms[i].GetComponent<MightyRoom>();

                // Entrance in room1 that will lead to room2.
                MightyRoomExit room1Exit = room1.GetComponentInChildren<MightyRoomExit>();

                // Entrance in room2 that connect to room1.
                MightyRoomEntrance room2Entrance = room2.GetComponentInChildren<MightyRoomEntrance>();

                // Compares room1's exit direction with the inverse of room2's entrance direction;
                // matching values need no rotation.
                CardinalDirectionHelper.CardinalDirections room1Direction = CardinalDirectionHelper.FindDirection(room1, room1Exit.TileIndex);
                CardinalDirectionHelper.CardinalDirections room2Direction = CardinalDirectionHelper.InvertDirection(CardinalDirectionHelper.FindDirection(room2, room2Entrance.TileIndex));

                int liRotation = 0;

                // Boss room has to be last.
                if (i < m_rooms.Count - 1 && room1Direction == CardinalDirectionHelper.CardinalDirections.Null)
                {
                    // A Null exit direction on room1 is rejected unless room2 is the last room.
                    // Exceptions from here are outside Reset's catch, so Reset stops before static
                    // batching.
                    throw new Exception("Trying to insert a Boss room at an invalid position.");
                }

                // Entry room can only be the first room of the list.
                if (i > 0 && room2Direction == CardinalDirectionHelper.CardinalDirections.Null)
                {
                    // Since i starts at 1, i > 0 always holds, so any room2 whose entrance
                    // direction is Null throws.
                    throw new Exception("Trying to insert a Entry room at an invalid position.");
                }

                if (room1Direction != room2Direction)
                {
                    // Each unit of enum difference is 90 degrees; a difference of 2 gives -180 and
                    // a difference of -1 gives +90.
                    int diffDirection = room1Direction - room2Direction;

                    // Rotating right
                    if (diffDirection > 0)
                    {
                        for (int angleIt = 0; angleIt < diffDirection; ++angleIt)
                        {
                            liRotation -= 90;
                        }
                    }
                    // Rotating left
                    else if (diffDirection < 0)
                    {
                        for (int angleIt = 0; angleIt < Math.Abs(diffDirection); ++angleIt)
                        {
                            liRotation += 90;
                        }
                    }
                }

                // Rotate to the same direction as previous chunk.
                room2.transform.localRotation = Quaternion.AngleAxis(liRotation + liRotateTotalAngle, Vector3.up);
                // Example: rotations of -90 and then +90 set the second room to -90 and the third
                // to 0.
                liRotateTotalAngle = liRotation + liRotateTotalAngle;

                // Offset of the center between the old and new transform
                Vector3 chunkEntranceOffset = room2.EntranceConnexionPoint;
                Vector3 chunkCenterOffset;
                chunkCenterOffset = new Vector3();
                // The entrance connection point is taken into world space after the new rotation,
                // so the offset reflects the turned room.
                chunkEntranceOffset = room2.transform.TransformPoint(chunkEntranceOffset);

                // We move into diffPosition, the pivot to center the rom2 on the room1's bound
                // Center point
                chunkCenterOffset.x = room1Exit.transform.position.x - chunkEntranceOffset.x;
                // Only x and z are shifted, so room2 keeps its height.
                chunkCenterOffset.z = room1Exit.transform.position.z - chunkEntranceOffset.z;

                // Compute new position
                room2.transform.position += chunkCenterOffset;
            }

            // Bounds are computed once every room has its final position, and shadows are enabled
            // last.
            ComputeBounds();

            EnableShadows();
        }

        //---------------------------------------------------------------------

        private void ComputeBounds()
        {
            // With no rooms the corners stay at these extremes.
            Vector3 iMinCorner = new Vector3(float.MaxValue, 0.0f, float.MaxValue);
            Vector3 iMaxCorner = new Vector3(float.MinValue, 0.0f, float.MinValue);

            for (int i = 0; i < m_rooms.Count; ++i )
            {
                MightyRoom roomItr = m_rooms[i].GetComponent<MightyRoom>();

                // Compute the world center position of the room
                Vector3 worldCenter = m_rooms[i].transform.TransformPoint(roomItr.LocalBounds.center);

                // Uses the world center plus or minus the local extents; a center x of 10 with an
                // extent of 4 spans 6 to 14.
                iMinCorner.x = Math.Min(worldCenter.x - roomItr.LocalBounds.extents.x, iMinCorner.x);
                iMaxCorner.x = Math.Max(worldCenter.x + roomItr.LocalBounds.extents.x, iMaxCorner.x);

                iMinCorner.z = Math.Min(worldCenter.z - roomItr.LocalBounds.extents.z, iMinCorner.z);
                iMaxCorner.z = Math.Max(worldCenter.z + roomItr.LocalBounds.extents.z, iMaxCorner.z);
            }

            // Both corners have y set to 0, so the resulting bounds have no height.
            m_bounds.SetMinMax(iMinCorner, iMaxCorner);
        }
    }
}
