/*
 * Builds a room's scene objects from a RoomInfo layout and a PresetInfo tile set, and tracks
 * whether the room has been cleared. The three-argument Reset stores the index and door flag. The
 * two-argument Reset then clears the previous objects and rebuilds the entrance, exit,
 * environments, collision boxes, door blockers, bounds and ground base in that order, with later
 * steps reading what earlier ones placed. Tile transforms become positions by scaling the tile
 * index and in-tile offset by the preset's tile size, and WorldPositionToRoomPosition reverses
 * that. A spawner count, raised by AddSpawner and lowered by RemoveSpawner, reopens the doors and
 * can end the level when it reaches zero.
 */
using Mighty.Tools.Utils;
using Rendavio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    public class MightyRoom : MonoBehaviour
    {
        /// <summary>
        /// Objects created by Reset and owned by this room: Clear destroys everything in these
        /// three lists, so anything added here is torn down on the next rebuild or editor reset.
        /// </summary>
        private List<GameObject> m_environments    = new List<GameObject>();
        private List<GameObject> m_roomAccessBlockers    = new List<GameObject>();
        private List<GameObject> m_collisionBoxes    = new List<GameObject>();

        /// <summary>
        /// Set by Reset and nulled by Clear, so members that read them, such as Pivot, the position
        /// conversions and ComputeBounds, need a completed Reset first.
        /// </summary>
        private RoomInfo m_roomInfo;
        private PresetInfo m_presetInfo;

        // Game objects
        private GameObject m_groundBase;
        /// <summary>
        /// Empty marker objects recreated on each Reset; the door blockers are instantiated at
        /// their positions.
        /// </summary>
        private GameObject m_entrance;
        private GameObject m_exit;

        private MightyRoomEntrance m_entranceComponent;
        private MightyRoomExit m_exitComponent;

        /// <summary>
        /// Created only when m_closeDoors is set; every use below is guarded by that flag, so
        /// otherwise they are never touched.
        /// </summary>
        private RoomAccessBlocker m_entranceBlocker;
        private RoomAccessBlocker m_exitBlocker;

        /// <summary>
        /// Comes from RoomInFloorInfo in the three-argument Reset and is not changed by Clear, so
        /// calling the two-argument Reset directly reuses whatever value was last stored.
        /// </summary>
        private bool m_closeDoors;

        /// <summary>
        /// Room dimensions in tiles; y counts tiles along the local z axis.
        /// </summary>
        private IntVector2 m_size;
        /// <summary>
        /// Room-local box filled by ComputeBounds and read by the gizmos, Contains and the ground
        /// base placement.
        /// </summary>
        private Bounds m_bounds = new Bounds();
        /// <summary>
        /// World position offset one tile from the entrance along the axis of its side, set by
        /// ResetEntrance.
        /// </summary>
        private Vector3 m_entranceConnexionPoint;
        private int m_roomIndex;
        /// <summary>
        /// Live spawner count; when it drops to zero or below, the room counts as cleared.
        /// </summary>
        private int m_nbSpawners;
        /// <summary>
        /// Set only by SetLastDungeonRoom and never reset here, not even by Clear.
        /// </summary>
        private bool m_isDungeonLastRoom;

        // Public properties

        public int RoomIndex { get { return m_roomIndex; } }
        public Vector3 Pivot { get { return m_roomInfo.Pivot; } }
        public IntVector2 Size { get { return m_size; } }
        public Bounds LocalBounds { get { return m_bounds; } }
        public Vector3 EntranceConnexionPoint { get { return m_entranceConnexionPoint; } }
        public bool CloseDoors { get { return m_closeDoors; } }
        public List<GameObject> Environments { get { return m_environments; } }
        public MightyRoomEntrance RoomEntrance { get { return m_entranceComponent; } }
        public MightyRoomExit    RoomExit { get { return m_exitComponent; } }
        public RoomInfo          RoomInfo { get { return m_roomInfo; } }
        public PresetInfo        Preset { get { return m_presetInfo; } }

        public GameObject        GroundBase { get { return m_groundBase; } }

        #region Public methods
        /// <summary>
        /// Draws the bounds as a rectangle on the room's local ground plane (y = 0) through the
        /// room transform, so the outline follows the room's position and rotation.
        /// </summary>
        void OnDrawGizmos()
        {
            float minX = m_bounds.min.x;
            float maxX = m_bounds.max.x;
            float minZ = m_bounds.min.z;
            float maxZ = m_bounds.max.z;
            float offsetY = 0.0f;

            Color rectangleColor = Color.cyan;

            Gizmos.color = rectangleColor;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawLine(new Vector3(minX, offsetY, minZ), new Vector3(maxX, offsetY, minZ));
            Gizmos.DrawLine(new Vector3(minX, offsetY, maxZ), new Vector3(maxX, offsetY, maxZ));
            Gizmos.DrawLine(new Vector3(maxX, offsetY, minZ), new Vector3(maxX, offsetY, maxZ));
            Gizmos.DrawLine(new Vector3(minX, offsetY, minZ), new Vector3(minX, offsetY, maxZ));
        }

        /// <summary>
        /// Same outline in red, drawn when the room is selected, on top of the cyan one.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            float minX = m_bounds.min.x;
            float maxX = m_bounds.max.x;
            float minZ = m_bounds.min.z;
            float maxZ = m_bounds.max.z;
            float offsetY = 0.0f;

            Color rectangleColor = Color.red;

            Gizmos.color = rectangleColor;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawLine(new Vector3(minX, offsetY, minZ), new Vector3(maxX, offsetY, minZ));
            Gizmos.DrawLine(new Vector3(minX, offsetY, maxZ), new Vector3(maxX, offsetY, maxZ));
            Gizmos.DrawLine(new Vector3(maxX, offsetY, minZ), new Vector3(maxX, offsetY, maxZ));
            Gizmos.DrawLine(new Vector3(minX, offsetY, minZ), new Vector3(minX, offsetY, maxZ));
        }

        /// <summary>
        /// Unity editor reset callback; destroys the generated objects and forgets the room data.
        /// </summary>
        void Reset()
        {
            Clear();
        }

        public bool HasSpawner()
        {
            return (m_nbSpawners > 0);
        }

        public void AddSpawner()
        {
            m_nbSpawners++;
        }

        public void SetLastDungeonRoom()
        {
            m_isDungeonLastRoom = true;
        }

        /// <summary>
        /// Lowers the count and runs RoomCleared whenever the count ends at zero or below, so a
        /// further call with no spawners left runs it again.
        /// </summary>
        public void RemoveSpawner(ITrackedObject lastTrackedObject)
        {
            m_nbSpawners--;
            if(!HasSpawner())
            {
                RoomCleared(lastTrackedObject);
            }
        }

        /// <summary>
        /// Signals level completion first when this is the last room, then reopens the doors if
        /// this room closes them; the last tracked object goes only to LevelComplete.
        /// </summary>
        void RoomCleared(ITrackedObject lastTrackedObject)
        {
            // The room has no spawners left, we can open the doors if there are some closing at the moment

            if (m_isDungeonLastRoom)
            {
                SingletonMonoBehaviour<MightyBaseGame>.Instance.LevelComplete(lastTrackedObject);
            }

            if (m_closeDoors)
                OpenDoors();

        }

        /// <summary>
        /// Reached only when m_closeDoors is set, which is exactly when both blockers were created.
        /// </summary>
        private void OpenDoors()
        {
            m_entranceBlocker.OpenDoor();
            m_exitBlocker.OpenDoor();
        }

        public void StartClosingDoors()
        {
            // This actually just start closing them..
            if (m_closeDoors)
            {
                m_entranceBlocker.CloseDoor();
                m_exitBlocker.CloseDoor();
            }
        }

        /// <summary>
        /// True as soon as either blocker reports closed and false for rooms that don't close
        /// doors; the flag check also keeps null blockers from being touched.
        /// </summary>
        public bool AreDoorsClosed()
        {
            return m_closeDoors && (m_entranceBlocker.IsClosed() || m_exitBlocker.IsClosed());
        }

        /// <summary>
        /// Floor-level entry point: m_closeDoors has to be set before the build, because
        /// ResetRoomAccessBlockers reads it.
        /// </summary>
        public void Reset(RoomInFloorInfo roomInfo, PresetInfo presetInfo, int index)
        {
            m_roomIndex = index;
            m_closeDoors = roomInfo.CloseDoors;
            Reset(roomInfo.Room, presetInfo);
        }

        /// <summary>
        /// Rebuilds the room from scratch and requires both arguments. The steps run in a fixed
        /// order because the blockers need the entrance and exit already placed, and the ground
        /// base needs the bounds.
        /// </summary>
        public void Reset(RoomInfo roomInfo, PresetInfo presetInfo)
        {
            if (roomInfo == null)
            {
                throw new ArgumentNullException("MightyRoom.Reset() - roomInfo");
            }

            if (presetInfo == null)
            {
                throw new ArgumentNullException("MightyRoom.Reset() - presetInfo");
            }

            // Destroys earlier objects and nulls m_roomInfo and m_presetInfo, which is why the
            // preset and room data are stored again just after.
            Clear();

            m_entrance = new GameObject("Entrance");
            m_exit = new GameObject("Exit");
            m_groundBase = null;

            m_entranceBlocker = null;
            m_exitBlocker = null;

            m_presetInfo = presetInfo;

            m_environments.Clear();
            m_roomAccessBlockers.Clear();
            m_collisionBoxes.Clear();

            m_size = roomInfo.Size;

            // Datas
            ResetRoomData(roomInfo);

            // Doors - needs to be initialized early because it changes the shape of the arena (by offsetting them a little)
            ResetEntrance(m_presetInfo, roomInfo);
            ResetExit(m_presetInfo, roomInfo);

            // Environment
            ResetEnvironments(m_presetInfo, roomInfo);

            // Nav mesh...
            ResetCollisionBoxes(m_presetInfo, roomInfo);
            ResetRoomAccessBlockers(m_presetInfo, roomInfo);

            // Rest...
            gameObject.name = roomInfo.Name;

            // Must follow ResetRoomData, since Pivot reads m_roomInfo, and must precede
            // ResetGroundBase, which centres the ground on these bounds.
            ComputeBounds();
            ResetGroundBase(m_presetInfo);
        }

        // Normally we should only have to call this when a room is instantiated as a prefab and
        // added to the World. For room edition, the shadows will recomputed with the Reset() methods
        public void EnableShadows()
        {
            // Turns on one of four shadow objects for each environment that has
            // EnvironmentMeshWithShadows, chosen by its yaw snapped to the nearest quarter turn,
            // so Shadows needs at least four entries.
            for (int i = 0; i < m_environments.Count; ++i)
            {
                GameObject go = m_environments[i];
                EnvironmentMeshWithShadows emws = go.GetComponent<EnvironmentMeshWithShadows>();
                if (emws != null)
                {
                    float angle = go.transform.rotation.eulerAngles.y;

                    // to have positive angle
                    if (angle < 0.0f)
                    {
                        angle += 360.0f;
                    }                    
                    // there are only 4 shadows set for 4 sides. Based on the euler angle, we take the corresponcing shadow to enable 
                    angle /= 90.0f;
                    // Mathf.Round sends halves to the even number: 45° gives 0.5 and index 0, and
                    // 135° gives 1.5 and index 2. 350° gives 3.89, which rounds to 4 and wraps to
                    // 0 on the next line.
                    angle = Mathf.Round(angle);
                    angle %= 4;
                    emws.Shadows[(int)angle].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Room-local position of a tile transform, computed with the preset stored by Reset.
        /// </summary>
        public Vector3 RoomPositionToLocalPosition(MightyTileTransform transform)
        {
            Vector3 position = ComputePosition(transform, m_presetInfo, m_roomInfo);
            return position;
        }

        /// <summary>
        /// Same position carried through the room's local-to-world matrix.
        /// </summary>
        public Vector3 RoomPositionToWorldPosition(MightyTileTransform transform)
        {
            Vector3 position = ComputePosition(transform, m_presetInfo, m_roomInfo);
            return this.transform.localToWorldMatrix.MultiplyPoint(position);
        }

        /// <summary>
        /// Adds orientation and scale to the tile position. The orientation is the world rotation
        /// turned a further -180° about up, which for a pure yaw cancels the half turn
        /// ResetEnvironments gives placed environments. The scale is the world lossyScale.
        /// </summary>
        public MightyTileTransform WorldPositionToRoomPosition(Transform worldTransform)
        {
            MightyTileTransform transform = WorldPositionToRoomPosition(worldTransform.transform.position);
            transform.LocalOrientation = Quaternion.AngleAxis(-180.0f, Vector3.up) * worldTransform.rotation;
            transform.LocalScale = worldTransform.lossyScale;

            return transform;
        }

        /// <summary>
        /// Inverse of ComputePosition for x and z: the tile index is the nearest whole tile, and
        /// the remainder is kept in tile units, rounded to two decimals. With tile width 2 and
        /// local x 5.3, 2.65 rounds to 3, then (5.3 - 6) / 2 gives -0.35. An exact half such as 2.5
        /// rounds to the even 2, leaving an offset of 0.5. Height and orientation stay at their
        /// defaults.
        /// </summary>
        public MightyTileTransform WorldPositionToRoomPosition(Vector3 worldPosition)
        {
            Vector3 position = this.transform.worldToLocalMatrix.MultiplyPoint(worldPosition);
            Vector3 tileSize = m_presetInfo.GetTileSize();

            MightyTileTransform transform = new MightyTileTransform();
            transform.TileIndex.x = Mathf.RoundToInt(position.x / tileSize.x);
            transform.TileIndex.y = Mathf.RoundToInt(position.z / tileSize.z);
            transform.LocalPosition.x = (float) System.Math.Round((position.x - transform.TileIndex.x * tileSize.x) / tileSize.x, 2);
            transform.LocalPosition.z = (float) System.Math.Round((position.z - transform.TileIndex.y * tileSize.z) / tileSize.z, 2);

            return transform;
        }

        /// <summary>
        /// Tests the point in room-local space against the bounds grown by reduce on x and z;
        /// negative values shrink the box. Bounds.Expand changes size by the amount, so clamping to
        /// -extents stops shrinking at half size. With extents 5 (size 10), reduce -4 gives size 6,
        /// while reduce -8 is clamped to -5 and gives size 5. Height is unchanged, so the point
        /// must also fit in the 3-unit-tall box.
        /// </summary>
        public bool Contains(Vector3 worldPosition, float reduce)
        {
            Bounds bounds = m_bounds;
            Vector3 position = transform.worldToLocalMatrix.MultiplyPoint(worldPosition);

            float expandX = Mathf.Max(reduce, -bounds.extents.x);
            float expandZ = Mathf.Max(reduce, -bounds.extents.z);
            bounds.Expand(new Vector3(expandX, 0.0f, expandZ));

            return bounds.Contains(position);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The centre is the pivot scaled per axis by tile size. Width and depth are tile counts
        /// times tile size, and the height is fixed at 3. Size (4, 6) with tile (2, 1, 2) gives 8
        /// by 3 by 12.
        /// </summary>
        void ComputeBounds()
        {
            Vector3 tileSize = m_presetInfo.GetTileSize();
            m_bounds.center = VectorUtils.multiply(Pivot, tileSize);
            m_bounds.size = new Vector3(Size.x * tileSize.x, 3f, Size.y * tileSize.z);
        }

        /// <summary>
        /// Destroys every object created by Reset and forgets the room data, preset and spawner
        /// count. m_closeDoors, the room index, the last-room flag and the blocker and marker
        /// component references are kept.
        /// </summary>
        public void Clear()
        {
            ObjectHelpers.DestroyObjects(m_environments);
            ObjectHelpers.DestroyObjects(m_collisionBoxes);
            ObjectHelpers.DestroyObjects(m_roomAccessBlockers);

            ObjectHelpers.DestroyObject(m_entrance);
            ObjectHelpers.DestroyObject(m_exit);
            ObjectHelpers.DestroyObject(m_groundBase);


            m_environments.Clear();
            m_collisionBoxes.Clear();
            m_roomAccessBlockers.Clear();

            m_roomInfo = null;
            m_presetInfo = null;

            m_nbSpawners = 0;
        }
        void ResetRoomData(RoomInfo roomInfo)
        {
            m_roomInfo = roomInfo;
        }

        /// <summary>
        /// With doors enabled, places one blocker at the entrance marker and one at the exit
        /// marker, so it must run after ResetEntrance and ResetExit.
        /// </summary>
        void ResetRoomAccessBlockers(PresetInfo presetInfo, RoomInfo roomInfo)
        {
            if (m_closeDoors)
            {
                m_entranceBlocker = ResetAccessBlocker(presetInfo, true);
                m_exitBlocker = ResetAccessBlocker(presetInfo, false);
            }
        }

        /// <summary>
        /// Instantiates the preset's door prefab at the entrance or exit marker and adds the
        /// blocker, a box collider and a nav mesh obstacle. It registers the object in
        /// m_roomAccessBlockers so Clear destroys it.
        /// </summary>
        private RoomAccessBlocker ResetAccessBlocker(PresetInfo presetInfo, bool isEntrance)
        {
            GameObject accessBlocker;

            if (isEntrance)
            {
                accessBlocker = ObjectHelpers.InstanciatePrefab(presetInfo.Door, m_entrance.transform.position, m_entrance.transform.localRotation);
            }
            else
            {
                accessBlocker = ObjectHelpers.InstanciatePrefab(presetInfo.Door, m_exit.transform.position, m_exit.transform.localRotation);
            }

            RoomAccessBlocker roomAccessBlocker = accessBlocker.AddComponent<RoomAccessBlocker>();
            BoxCollider boxCollider = accessBlocker.AddComponent<BoxCollider>();
            NavMeshObstacle navMeshObstacle = accessBlocker.AddComponent<NavMeshObstacle>();

            // Two tiles wide, 5 high and half a tile deep: a 2 by 2 tile gives a 4 by 5 by 1 box,
            // which the obstacle copies.
            boxCollider.size = new Vector3(m_presetInfo.GetTileSize().x * 2, 5.0f, m_presetInfo.GetTileSize().z / 2);
            accessBlocker.layer = MightyGlobals.GetEnvironmentCollisionLayer();

            if (navMeshObstacle != null)
            {
                navMeshObstacle.size = boxCollider.size;
                // Carving cuts the obstacle out of the nav mesh, so agents path around the door.
                navMeshObstacle.carving = true;
            }
            accessBlocker.transform.SetParent(transform);

            roomAccessBlocker.SetBlockerType(isEntrance, presetInfo);
            roomAccessBlocker.ApplyMaterial();

            m_roomAccessBlockers.Add(accessBlocker);

            return roomAccessBlocker;
        }

        /// <summary>
        /// Places the ground prefab at the bounds' centre at height 0, scaled on x and z by tile
        /// count over 10: a 20 by 30 room gives scale (2, 1, 3).
        /// </summary>
        void ResetGroundBase(PresetInfo presetInfo)
        {
            IntVector2 size = m_roomInfo.Size;
            Vector3 max = new Vector3(((float)size.x) / 10.0f, 1.0f, ((float)size.y) / 10.0f);
            Vector3 center = LocalBounds.center;
            MeshRenderer meshRenderer = null;

            // Play on the height only for the moment
            center.y = 0.0f;
            m_groundBase = ObjectHelpers.InstanciatePrefab(presetInfo.GroundBase, center, Quaternion.identity);
            m_groundBase.transform.SetParent(transform);
            m_groundBase.transform.localScale = max;

            meshRenderer = m_groundBase.GetComponentInChildren<MeshRenderer>();
            // The environment material is applied only when the prefab has a MeshRenderer
            // somewhere in its hierarchy.
            if (meshRenderer != null)
                meshRenderer.sharedMaterial = SingletonMonoBehaviour<MightyDataManager>.Instance.GetMaterialFromAlias(MightyMaterialAlias.Environment, false);
        }

        /// <summary>
        /// Instantiates each environment entry from the preset at its computed position and
        /// orientation, parents it to the room and gives it a half turn about its own up axis.
        /// Entries the preset can't instantiate are skipped and never tracked.
        /// </summary>
        void ResetEnvironments(PresetInfo presetInfo, RoomInfo roomInfo)
        {
            for (int i = 0; i < roomInfo.Environments.Count; i++)
            {
                EnvironmentInfo environment = roomInfo.Environments[i];
                MightyTileTransform transform = environment.Transform;

                Vector3 position = ComputePosition(transform, presetInfo, roomInfo);
                Quaternion orientation = ComputeOrientation(transform, ShouldHaveSnappedOrientation(presetInfo, environment));

                GameObject element = presetInfo.InstanciatePrefab(SingletonMonoBehaviour<MightyDataManager>.Instance, environment.Alias, environment.ElementIndex, position, orientation);
                if (element == null)
                {
                    continue;
                }

                element.transform.SetParent(gameObject.transform);
                element.transform.Rotate(0.0f, 180.0f, 0.0f);
                m_environments.Add(element);
            }
        }

        /// <summary>
        /// Props snap to quarter turns only when their preset element is a caster; every other
        /// alias always snaps.
        /// </summary>
        static bool ShouldHaveSnappedOrientation(PresetInfo preset, EnvironmentInfo environment)
        {
            // Snapped orientations are made so that they look axis aligned on the grid. However
            // for shadow casters, this hides them behind subsequent tiles.
            if (environment.Alias == EnvironmentAliases.Prop)
                return IsShadowCaster(preset, environment);
                
            return true;
        }

        /// <summary>
        /// Returns false when the preset, the environment or the matching preset element is
        /// missing.
        /// </summary>
        static bool IsShadowCaster(PresetInfo preset, EnvironmentInfo environment)
        {
            bool res = false;
            if(preset != null && environment != null)
            {
                PresetElement presetElement = preset.GetElement(environment.Alias, environment.ElementIndex);
                if(presetElement != null)
                {
                    res = presetElement.Caster;
                }
            }

            return res;
            
        }

        /// <summary>
        /// Builds the entrance marker and its connexion point. Unlike the exit, the entrance info
        /// is used without a null check, so every RoomInfo passed to Reset needs one.
        /// </summary>
        void ResetEntrance(PresetInfo presetInfo, RoomInfo roomInfo)
        {
            RoomEntranceInfo entranceInfo = roomInfo.Entrance;
            m_entranceComponent = m_entrance.AddComponent<MightyRoomEntrance>();

            // Determine the direction
            CardinalDirectionHelper.CardinalDirections direction = CardinalDirectionHelper.FindDirection(this, entranceInfo.Transform.TileIndex);

            // Reset component
            m_entranceComponent.Reset(entranceInfo);

            // Applying transformation on the game object
            m_entrance.transform.SetParent(gameObject.transform);
            ApplyTransform(entranceInfo.Transform, presetInfo, roomInfo, m_entrance);

            // Address connexion point
            Vector3 position = m_entrance.transform.position;
            // Shifts the entrance's world position one tile along the axis of its side: Top
            // subtracts tile x, Bottom adds it, Left subtracts tile z and Right adds it. With tile
            // x 2, a Top entrance at (10, 0, 4) gives (8, 0, 4); any other direction leaves the
            // position unchanged.
            switch (direction)
            {
                case CardinalDirectionHelper.CardinalDirections.Top:
                    position.x -= presetInfo.GetTileSize().x;
                    break;

                case CardinalDirectionHelper.CardinalDirections.Bottom:
                    position.x += presetInfo.GetTileSize().x;
                    break;

                case CardinalDirectionHelper.CardinalDirections.Left:
                    position.z -= presetInfo.GetTileSize().z;
                    break;

                case CardinalDirectionHelper.CardinalDirections.Right:
                    position.z += presetInfo.GetTileSize().z;
                    break;

                default:
                    // Should'nt be here
                    break;
            }
            m_entranceConnexionPoint = position;
        }

        /// <summary>
        /// The exit is optional: without exit info, no exit component is added and the marker is
        /// neither parented nor placed.
        /// </summary>
        void ResetExit(PresetInfo presetInfo, RoomInfo roomInfo)
        {
            if (roomInfo.Exit != null)
            {
                m_exitComponent = m_exit.AddComponent<MightyRoomExit>();

                m_exitComponent.Reset(roomInfo.Exit);                       // Reset component
                m_exit.transform.SetParent(gameObject.transform);           
                ApplyTransform(roomInfo.Exit.Transform, presetInfo, roomInfo, m_exit);        // Applying transformation on the game object
            }
        }

        /// <summary>
        /// Creates one box collider and one carving nav mesh obstacle per collision box, grouped
        /// under a CollisionBoxes object. The group is tracked too, so Clear destroys it along with
        /// its children.
        /// </summary>
        void ResetCollisionBoxes(PresetInfo presetInfo, RoomInfo roomInfo)
        {
            GameObject collisionBoxes = new GameObject("CollisionBoxes");
            
            foreach (CollisionBoxInfo collisionBoxInfo in roomInfo.CollisionBoxes)
            {
                GameObject collisionBox = new GameObject("CollisionBox");
                BoxCollider boxCollider = collisionBox.AddComponent<BoxCollider>();
                NavMeshObstacle navMeshObstacle = collisionBox.AddComponent<NavMeshObstacle>();

                Vector3 tileSize = presetInfo.GetTileSize();
                // Footprint from the info's Size scaled by tile width, with a flat 0.1 height
                // shared by the collider and the obstacle.
                Vector3 size = new Vector3(collisionBoxInfo.Size.x * tileSize.x, 0.1f, collisionBoxInfo.Size.z * tileSize.x);
                
                m_collisionBoxes.Add(collisionBox);
                // Placement is set in world space before parenting; SetParent keeps world position
                // by default, so the placement survives both parent steps.
                ApplyTransform(collisionBoxInfo.Transform, presetInfo, roomInfo, collisionBox);


                collisionBox.transform.SetParent(collisionBoxes.transform);

                boxCollider.size = size;

                navMeshObstacle.carving = true;
                navMeshObstacle.shape = NavMeshObstacleShape.Box;
                navMeshObstacle.size = size;

                // An exact match on BlockProjectile picks the full environment layer; any other
                // flag value uses the layer without projectile collision.
                if (collisionBoxInfo.ColliderFlags == CollisionBoxInfo.BlockProjectile)
                    collisionBox.layer = MightyGlobals.GetEnvironmentCollisionLayer();
                else
                    collisionBox.layer = MightyGlobals.GetEnvironmentMinusProjectileCollisionLayer();
            }

            collisionBoxes.transform.SetParent(gameObject.transform, true);
            m_collisionBoxes.Add(collisionBoxes);
        }

        /// <summary>
        /// Writes world-space position and rotation, not local ones.
        /// </summary>
        static void ApplyTransform(MightyTileTransform transform, PresetInfo preset, RoomInfo roomInfo, GameObject obj, bool snapOrientation = true)
        {
            obj.transform.position = ComputePosition(transform, preset, roomInfo);
            obj.transform.rotation = ComputeOrientation(transform, snapOrientation);
        }

        /// <summary>
        /// Room-local position: the tile index times tile size on x and z (TileIndex.y maps to z),
        /// plus the in-tile offset scaled per axis. Tile (3, 2) with offset (0.5, 0, -0.25) and
        /// tile size (2, 1, 2) gives (6, 0, 4) + (1, 0, -0.5) = (7, 0, 3.5).
        /// </summary>
        static Vector3 ComputePosition(MightyTileTransform transform, PresetInfo preset, RoomInfo roomInfo)
        {
            Vector3 tileSize = preset.GetTileSize();

            // y-axis is not treated as a tile-base transform
            Vector3 abs = new Vector3(transform.TileIndex.x * tileSize.x, 0.0f, transform.TileIndex.y * tileSize.z);
            Vector3 rel = VectorUtils.multiply(transform.LocalPosition, tileSize);

            return abs + rel;
        }

        /// <summary>
        /// Without snapping, returns the stored orientation as is; otherwise keeps Euler x and z
        /// and rounds the yaw to a multiple of 90°. Yaw 100° gives 1.11, rounds to 1 and yields
        /// 90°. Yaw 315° gives 3.5, which Mathf.Round sends to the even 4, wrapping to 0°.
        /// </summary>
        static Quaternion ComputeOrientation(MightyTileTransform transform, bool snapOrientation = true)
        {
            if (!snapOrientation)
                return transform.LocalOrientation;
            
            // Snap rotations onto angles multiple of 90deg
            Vector3 euler = transform.LocalOrientation.eulerAngles;

            float angle = euler.y;

            // to have positive angle
            if (angle < 0.0f)
            {
                angle += 360.0f;
            }
            angle /= 90.0f;
            angle = Mathf.Round(angle);
            angle %= 4;

            angle *= 90.0f;

            euler.y = angle;

            return Quaternion.Euler(euler);
        }
        #endregion
    }
}
