/*
 * Starts a Rift-mode quest using the castle and quest index of an assigned story quest, at normal
 * difficulty and with no summon.
 */
using UnityEngine;
using WelroLor;
using Rendavio;
using WelroLor.Cheats;

namespace WelroLor
{
	public class Debug_RiftLauncher : MonoBehaviourExtended
	{
		public		MenuStoryQuest		menuStoryQuest;


		public void LaunchRiftStage()
		{
			// The quest index is cast to byte, so values above 255 wrap around.
			MightyMenuSystem.Instance.StartQuest(
				new LevelDescriptor(
					GameModes.Rift,
					menuStoryQuest.m_castleData,
					(byte)menuStoryQuest.m_questIndex,
					StoryCastleDifficulty.NORMAL,
					(SummonData)null)
				);		
		}
	}
}
