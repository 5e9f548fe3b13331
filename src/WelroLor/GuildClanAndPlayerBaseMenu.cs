/*
 * Base menus that keep shared online guild and profile data bound while enabled. On each enable
 * they take the objects and subscribe ContentUpdated to their Changed events; on disable they
 * unsubscribe and drop the references, so a menu redraws only while shown. The first variant
 * follows the player guild, the second the player guild and profile, and the third the player
 * profile plus a guild it creates and requests itself from a stored id.
 */
namespace WelroLor
{
	public class GuildPlayerClanBaseMenu : GuildBaseMenu
	{
		/*----------------------------------------------------------------------------------------*/
		protected MightyGuild m_guild;

		/*----------------------------------------------------------------------------------------*/
		public override void OnEnable()
		{
			base.OnEnable();
			
			// Kept in a field so OnDisable unsubscribes from the same object it subscribed to.
			m_guild = OnlineMainProcess.Instance.PlayerGuild;
			m_guild.Changed += ContentUpdated;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public override void OnDisable()
		{
			base.OnDisable();
			
			m_guild.Changed -= ContentUpdated;
			// Cleared so no reference to the guild is held while the menu is hidden.
			m_guild = null;
		}
	}

	public class GuildClanAndPlayerBaseMenu : GuildBaseMenu
	{
		/*----------------------------------------------------------------------------------------*/
		protected MightyGuild m_guild;
		protected MightyOnlineProfile m_profile;

		/*----------------------------------------------------------------------------------------*/
		public override void OnEnable()
		{
			base.OnEnable();
			
			m_profile = OnlineMainProcess.Instance.PlayerProfile;
			m_profile.Changed += ContentUpdated;

			m_guild = OnlineMainProcess.Instance.PlayerGuild;
			m_guild.Changed += ContentUpdated;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public override void OnDisable()
		{
			base.OnDisable();
			
			m_profile.Changed -= ContentUpdated;
			m_profile = null;
			m_guild.Changed -= ContentUpdated;
			m_guild = null;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public void Request()
		{
			// Reissues both requests; the results arrive through the Changed events. Works only
			// while enabled, since the fields are null otherwise.
			m_profile.Request();
			m_guild.Request();
		}
	}

	/// <summary>
	/// A menu which selects a clan by its id, follows the player profile and requests the clan data
	/// </summary>
	public class GuildSelectedClanAndPlayerBaseMenu : GuildBaseMenu
	{
		/*----------------------------------------------------------------------------------------*/
		protected MightyGuild m_guild;
		protected MightyOnlineProfile m_profile;

		/// <summary>
		/// Stays -1 until GuildId is set; the value is read only in OnEnable.
		/// </summary>
		private long m_guildId = -1;

		/*----------------------------------------------------------------------------------------*/
		public long GuildId { set { m_guildId = value; } }

		/*----------------------------------------------------------------------------------------*/
		public override void OnEnable()
		{
			base.OnEnable();
			
			m_profile = OnlineMainProcess.Instance.PlayerProfile;
			m_profile.Changed += ContentUpdated;

			// A new guild object is created on every enable, so the id must be set before the menu
			// is shown, and a later change waits until the next enable.
			m_guild = new MightyGuild();
			m_guild.GuildId = m_guildId;
			m_guild.Changed += ContentUpdated;
			// The request goes out at once; the menu redraws when Changed fires.
			m_guild.Request();
		}
		
		/*----------------------------------------------------------------------------------------*/
		public override void OnDisable()
		{
			base.OnDisable();
			
			m_profile.Changed -= ContentUpdated;
			m_profile = null;
			m_guild.Changed -= ContentUpdated;
			m_guild = null;
		}
		
		/*----------------------------------------------------------------------------------------*/
		public void Request()
		{
			m_profile.Request();
			m_guild.Request();
		}
	}
}
