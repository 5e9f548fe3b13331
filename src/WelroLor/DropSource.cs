using Rendavio;
using System.Collections.Generic;
using UnityEngine;

namespace WelroLor
{
    /// <summary>
    /// What one enemy, chest, destructible or mimic will drop: the DropsPack the level's drop
    /// manager handed it, spawned by the game drop manager around the source when it dies or opens.
    /// </summary>
    public class DropSource
    {
        private DropsPack m_dropsPack = new DropsPack();

        public DropsPack DropsPack
        {
            get { return m_dropsPack; }
            set { m_dropsPack = value != null ? value : new DropsPack(); }
        }

        /// <summary>
        /// Takes the next pack for this kind of source from the current game system's drop manager
        /// (an empty pack when there is none). A type the manager holds no packs for throws
        /// KeyNotFoundException, as the callers expect.
        /// </summary>
        public void Initialize(GameplayElementType sourceType)
        {
            m_dropsPack = new DropsPack();

            if (!SingletonMonoBehaviour<WelroLorSystem>.IsCreated())
            {
                return;
            }

            GameDropManager dropManager = SingletonMonoBehaviour<WelroLorSystem>.Instance.DropManager;
            if (dropManager == null)
            {
                return;
            }

            DropsPack = dropManager.RetrieveDropsPack(sourceType);
        }

        public int GetDropCount()
        {
            if (m_dropsPack == null || m_dropsPack.Drops == null)
            {
                return 0;
            }
            return m_dropsPack.Drops.Count;
        }

        /// <summary>
        /// Spawns the first drop of the pack, landing on one of the destinations.
        /// </summary>
        public void Drop(Vector3 position, ref List<Vector3> destinations)
        {
            if (GetDropCount() == 0)
            {
                return;
            }

            EnsureDestinations(position, 1, ref destinations);
            SingletonMonoBehaviour<WelroLorSystem>.Instance.DropManager.Drop(m_dropsPack, position, ref destinations);
        }

        /// <summary>
        /// Spawns every drop of the pack, each landing on its own destination.
        /// </summary>
        public void DropAll(Vector3 position, ref List<Vector3> destinations)
        {
            int dropCount = GetDropCount();
            if (dropCount == 0)
            {
                return;
            }

            EnsureDestinations(position, dropCount, ref destinations);
            SingletonMonoBehaviour<WelroLorSystem>.Instance.DropManager.DropAll(m_dropsPack, position, ref destinations);
        }

        /// <summary>
        /// Each spawned drop consumes a destination: missing ones land on the source itself.
        /// </summary>
        private static void EnsureDestinations(Vector3 position, int count, ref List<Vector3> destinations)
        {
            if (destinations == null)
            {
                destinations = new List<Vector3>(count);
            }

            while (destinations.Count < count)
            {
                destinations.Add(position);
            }
        }
    }
}
