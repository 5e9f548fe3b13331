/*
 * Attached to each chat or notification row, this script keeps the bucket entry the row was built
 * from. On click it opens the guild profile context menu for that entry's TargetProfileId, placed
 * under the MenuUI object found at Start, and it ignores clicks when no entry was set.
 */
using Rendavio.Online.OMS;
using UnityEngine;

namespace WelroLor
{
	public class GuildChatMessageBehaviourScript : MonoBehaviour 
	{
		private GameObject m_canvas;

		void Start()
		{
			m_canvas = GameObject.Find("/MenuUI");
		}

		void Update () 
		{
			
		}

        public GameSessionBucketData Message
        {
            get;
            set;
        }

		public void OnButtonClicked()
		{
            if(Message == null)
            {
                return;
            }

            var profileId = Message["data"]["TargetProfileId"].Value;
			GuildProfileContextMenu.Show(m_canvas, profileId, null);
		}
	}
}
