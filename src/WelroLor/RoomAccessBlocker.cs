using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// Wall piece that rises from below the floor to close a room and sinks to open it. It stays
    /// inactive while open.
    /// </summary>
    public class RoomAccessBlocker : MonoBehaviour
    {
        /// <summary>
        /// Y position at which it starts appearing.
        /// </summary>
        private float m_initialYPosition = -3.5f;

        /// <summary>
        /// Duration of the appear effect.
        /// </summary>
        private float m_appearDuration = 0.3f;

        /// <summary>
        /// Blocker appear progression.
        /// 1 when it appears.
        /// -1 when it disappears
        /// </summary>
        private float m_blockerProgression = 1.0f;

        /// <summary>
        /// Appear timer.
        /// </summary>
        private float m_appearTimer = 0.0f;

        /// <summary>
        /// Defines if the blocker is transition.
        /// </summary>
        private bool m_isTransitioning = false;

        private ComposedVfx m_doorOpeningVfx = null;

        /// <summary>
        /// Unity awake.
        /// </summary>
        void Awake()
        {
            // Move the blocker down.
            SetPosition(m_initialYPosition);

            // The VFX is created as a child here; Start moves it to the parent so that it stays
            // active when this object deactivates.
            ComposedVfx.AttachComposedVFX(InGameVFX.Instance.DoorClosing, this.transform, out m_doorOpeningVfx);

            this.gameObject.SetActive(false);
        }


        /// <summary>
        /// Unity Start.
        /// </summary>
        void Start()
        {
            m_doorOpeningVfx.transform.SetParent(transform.parent);
            Vector3 pos = m_doorOpeningVfx.transform.position;
            // Placed at floor level, whatever the blocker's current height.
            m_doorOpeningVfx.transform.position = new Vector3(pos.x, 0.0f, pos.z);
        }

        /// <summary>
        /// Set the blocker type.
        /// Makes them appear on the correct side.
        /// </summary>
        public void SetBlockerType(bool isEntrance, PresetInfo presetInfo)
        {
            // Shifts the blocker half a tile, one way for an entrance and the other for an exit;
            // with a tile width of 4 the shift is 2 units.
            float xMultiplier = isEntrance ? .5f : -.5f;
            this.gameObject.transform.Translate(-Vector3.right * xMultiplier * presetInfo.GetTileSize().x);
        }

        /// <summary>
        /// Apply material to the blocker.
        /// </summary>
        public void ApplyMaterial()
        {
            PresetInfo.ApplyMaterials(MightyDataManager.Instance, MightyMaterialAlias.Environment, true, gameObject);
        }

        /// <summary>
        /// Set position regarding to a y value.
        /// </summary>
        private void SetPosition(float yPos)
        {
            Vector3 currentPosition = this.gameObject.transform.position;
            this.gameObject.transform.position = new Vector3(currentPosition.x, yPos, currentPosition.z);
        }

        /// <summary>
        /// Lauches the open door transition.
        /// </summary>
        public void OpenDoor()
        {
            // Opening starts fully raised with the timer at its full length, and then counts down.
            SetPosition(0.0f);
            m_appearTimer = m_appearDuration;
            m_blockerProgression = -1.0f;
            m_isTransitioning = true;

            m_doorOpeningVfx.ActivateVFX();
        }

        /// <summary>
        /// Launches the close door transition.
        /// </summary>
        public void CloseDoor()
        {
            // Must be activated before the transition, since Update only runs while the object is
            // active.
            this.gameObject.SetActive(true);
            SetPosition(m_initialYPosition);
            m_appearTimer = 0.0f;
            m_blockerProgression = 1.0f;
            m_isTransitioning = true;

            m_doorOpeningVfx.ActivateVFX();
        }

        /// <summary>
        /// Tells if the door is closed or in a closing state.
        /// </summary>
        public bool IsClosed()
        {
            // The object stays active until the sink is complete, so a door that is still opening
            // counts as closed.
            return (gameObject.activeSelf);
        }

        /// <summary>
        /// Unity Update.
        /// </summary>
        void Update()
        {
            if (m_isTransitioning)
            {
                // The sign of progression sets the direction; Clamp01 below makes sure both ends
                // reach exactly 0 or 1.
                m_appearTimer += Time.deltaTime * m_blockerProgression;

                float appearTime = Mathf.Clamp01(m_appearTimer / m_appearDuration);
                float newYPos = Mathf.Lerp(m_initialYPosition, 0.0f, appearTime);
                SetPosition(newYPos);

                if (appearTime == 0.0f || appearTime == 1.0f)
                {
                    m_isTransitioning = false;

                    m_doorOpeningVfx.EndVfx();

                    // Only a fully sunk door is deactivated; a raised one stays active as a wall.
                    if (appearTime == 0.0f)
                        this.gameObject.SetActive(false);
                }
            }
        }
    }
}
