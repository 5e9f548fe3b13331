/*
 * Base menus that follow the target guild or the target player profile of the online main process
 * rather than the player's own. Each subscribes ContentUpdated to the object's Changed event on
 * enable and unsubscribes and clears the reference on disable, so the menu redraws only while
 * shown.
 */
namespace WelroLor
{
    /// <summary>
    /// A menu which follows the target Clan
	/// </summary>
	public class GuildTargetClanBaseMenu : GuildBaseMenu
	{
		/*----------------------------------------------------------------------------------------*/
		protected MightyGuild m_guild;

		/*----------------------------------------------------------------------------------------*/
		public override void OnEnable()
		{
			base.OnEnable();
			
			// The target is read at each enable, so a new target takes effect the next time the
			// menu is shown.
			m_guild = OnlineMainProcess.Instance.TargetGuild;
			m_guild.Changed += ContentUpdated;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public override void OnDisable()
		{
			base.OnDisable();
			
			// Unsubscribes from the stored object, the same one subscribed in OnEnable.
			m_guild.Changed -= ContentUpdated;
			m_guild = null;
		}
	}

	/// <summary>
	/// A menu which follows the target player profile
	/// </summary>
	public class GuildPlayerTargetClanBaseMenu : GuildBaseMenu
	{
		/*----------------------------------------------------------------------------------------*/
		protected MightyOnlineProfile m_profile;

		/*----------------------------------------------------------------------------------------*/
		public override void OnEnable()
		{
			base.OnEnable();
			
			m_profile = OnlineMainProcess.Instance.TargetProfile;
			m_profile.Changed += ContentUpdated;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public override void OnDisable()
		{
			base.OnDisable();
			
			m_profile.Changed -= ContentUpdated;
			m_profile = null;
		}
	}
}
