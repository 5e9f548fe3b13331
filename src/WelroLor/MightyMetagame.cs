/*
 * Binds the story castles set in the inspector to their menu castles and builds the shared story
 * data from them. Awake gives each MenuCastle its CastleData. InitializeStoryData creates a
 * StoryData listing the castles in m_storyCastles order, initializes it and stores it in the
 * global data. It does nothing if story data already exists there.
 */
using System.Collections.Generic;

using Rendavio;

using UnityEngine;

namespace WelroLor
{
    public class MightyMetagame : MonoBehaviour
    {
        //****************************************************************************
        // sub-types
        //****************************************************************************

        [System.Serializable]
        public struct StoryCastleBinding
        {
            /// <summary>
            /// Castle asset paired with the menu object that shows it.
            /// </summary>
            public CastleData castleData;
            public MenuCastle menuCastle;
        }

        //****************************************************************************
        // variables
        //****************************************************************************

        public List<StoryCastleBinding> m_storyCastles;

        //****************************************************************************
        // public methods
        //****************************************************************************

        public StoryData StoryData
        {
            get
            {
                return SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData;
            }
        }

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void Awake()
        {
            InitializeStoryCastles();
        }

        //****************************************************************************
        // protected methods
        //****************************************************************************

        protected void InitializeStoryCastles()
        {
            for( int i = 0; i < m_storyCastles.Count; ++i )
            {
                // The binding is a struct, but menuCastle is a reference, so setting Castle
                // through the list's copy still reaches the component.
                m_storyCastles[i].menuCastle.Castle = m_storyCastles[i].castleData;
            }
        }

        //****************************************************************************
        // public methods
        //****************************************************************************

        public void InitializeStoryData()
        {
            // Story data already present, whether loaded or built earlier, is kept as is.
            if( SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData != null )
            {
                return;
            }

            StoryData storyData = new StoryData();

            for( int i = 0; i < m_storyCastles.Count; ++i )
            {
                // Castles enter the list in m_storyCastles order.
                storyData.CastleList.Add( m_storyCastles[i].castleData );
            }

            // Setup the dependency from CastleData object to CastleData object
            storyData.Initialize();

            // Set into the Global Data as the SaveManager iterates over those Savables by name
            SingletonMonoBehaviour<MightyGlobalData>.Instance.StoryData = storyData;
        }
    }
}
