/*
 * Reads and edits one section of a player's online profile, either the "public" or the "private"
 * JSON object, through a table of named, typed properties with defaults. A subclass supplies the
 * table through GetDefault and picks the section through IsPublic; MightyPublicFederatedProfile
 * below lists the public fields. Writes through the indexer go only into the local m_data overlay.
 * Reads check that overlay first, then the owner's profile section, then the default. Commit sends
 * the changed values to the guild service and clears the overlay when the request's Then callback
 * runs, while Revert drops it at once.
 */
using System.Collections.Generic;
using System.Linq;
using WelroLor;
using SimpleJSON;
using Rendavio.Online;
using Rendavio.Online.Guild;
using Rendavio.Online.OMS;
using Rendavio.Online.RendezVous;
using UnityEngine;

namespace WelroLor
{
	public abstract class FederatedProfileAccessor : IProfileAccessor 
	{
		private MightyOnlineProfile m_owner = null;
		/// <summary>
		/// Pending local edits keyed by property name; none of them reaches the owner's profile
		/// until Commit.
		/// </summary>
		private MetaDataCollection m_data = new MetaDataCollection();
		
		public FederatedProfileAccessor(MightyOnlineProfile owner)
		{
			m_owner = owner;
		}
		
		protected abstract Dictionary<string, PropertyInfo> GetDefault ();
		
		protected abstract bool IsPublic();
		
		private static ContentType Int { get; set; }
		
		/// <summary>
		/// Returns a list of all the editable properties names.
		/// </summary>
		/// <returns>List of all the editable propertiesnames.</returns>
		public List<string> GetEditablePropertyNames()
		{
			List<string> propertyNames = new List<string>();
			foreach( var kvp in GetDefault() )
			{
				propertyNames.Add(kvp.Key);
			}
			return propertyNames;
		}

		/// <summary>
		/// Gets the type of the property.
		/// </summary>
		/// <returns>The type of property accessor registered with this name.</returns>
		/// <param name="propertyName">Name of the property.</param>
		public PropertyInfo GetPropertyType(string propertyName)
		{
			PropertyInfo propertyInfo = null;
			// Leaves propertyInfo null for an unknown name, so callers such as the indexer treat
			// null as not registered.
			GetDefault().TryGetValue(propertyName, out propertyInfo);
			return propertyInfo;
		}

		public bool ContainsKey(string propertyName)
		{
			return GetDefault().ContainsKey(propertyName);
		}
		
		public object this[string propertyName]
		{
			get {
				// An unregistered name yields null even if the profile section holds a value for
				// it.
				PropertyInfo info = GetPropertyType(propertyName);
				if ( info == null )
					return null;
				object defaultValue = info.DefaultValue;
				
				// First, we try to return a value that is in our local modified data
				if ( m_data.ContainsKey(propertyName) )
				{
					return m_data[propertyName];
				}
				
				var fp = m_owner.FederatedProfile;
				// Then the value stored in the owner's profile
				if ( fp == null )
				{
					return defaultValue;
				}
				JSONNode data = fp[IsPublic() ? "public" : "private"];
				if ( data == null )
				{
					return defaultValue;
				}
				JSONNode value = data[propertyName];
				// Uses == because SimpleJSON overloads == and reports missing nodes
				// as equal to null.
				if ( value == null )
				{
					return defaultValue;
				}
				
				// The node is converted by the registered ContentType, not by its JSON type; for
				// example an Int property stored as "5" reads back as 5 through AsInt.
				if ( info.ContentType == ContentType.Int )
				{
					return value.AsInt;
				}
				else if ( info.ContentType == ContentType.String )
				{
					return value.Value;
				}
				else if ( info.ContentType == ContentType.Float )
				{
					return value.AsFloat;
				}
				// Reached only for a ContentType other than Int, String or Float.
				return null;
			}
			set {
				// Any object is accepted here without a type check; Commit later sends only int,
				// string and float values.
				m_data[propertyName] = value;
			}
		}

		public void Revert()
		{
			m_data.Clear();
		}

		public bool HasDefaultValue(string propertyName)
		{
			if ( m_owner.FederatedProfile == null )
			{
				return false;
			}
			// Reads through the overlay, so a pending edit is compared rather than the stored
			// value alone.
			object currentValue = this[propertyName];
			if ( currentValue == null )
			{
				return true;
			}
			JSONData currentValueAsJsonData = null;
			if ( currentValue is int )
			{
				currentValueAsJsonData = new JSONData( (int)currentValue );
			}
			if ( currentValue is string )
			{
				currentValueAsJsonData = new JSONData( (string) currentValue );
			}
			if ( currentValue is float )
			{
				currentValueAsJsonData = new JSONData( (float) currentValue );
			}
			var @public = IsPublic() ? "public" : "private";
			var otherValue = m_owner.FederatedProfile[@public][propertyName];
			// Values are compared by their JSON text; a null current value, or one equal to what
			// the profile section stores, counts as default.
			if ( otherValue != null && currentValueAsJsonData != null &&
			    otherValue.ToString() == currentValueAsJsonData.ToString() )
			{
				return true;
			}
			return false;
		}
		
		public void Commit()
		{
			var fp = m_owner.FederatedProfile;
			var @public = IsPublic() ? "public" : "private";
			if ( fp == null )
				return;
			if ( m_data.Count > 0 )
			{
				GuildService guildService = OnlineMainProcess.GuildService;
				Dictionary<string, string> parameters = new Dictionary<string,string>();
				JSONClass data = new JSONClass();
				// Only int, string and float values are converted; values of other types are left
				// out of the request.
				foreach( var v in m_data )
				{
					if ( v.Value is int )
					{
						data.Add(v.Key, new JSONData( (int)v.Value ) );
					}
					if ( v.Value is string )
					{
						data.Add(v.Key, new JSONData( (string)v.Value ) );
					}
					if ( v.Value is float )
					{
						data.Add(v.Key, new JSONData( (float)v.Value ) );
					}
				}
				List<string> valuesToBeRemoved = new List<string>();
				foreach( var kvp in data )
				{
					var fpValue = m_owner.FederatedProfile[@public][kvp.Key];
					// Drops keys whose value already equals the stored one, and keys the profile
					// section does not contain; for example, with Level stored as 3, setting it to
					// 3 sends nothing.
					if ( fpValue == null || fpValue.ToString() == kvp.Value.ToString() )
					{
						valuesToBeRemoved.Add(kvp.Key);
					}
				}
				foreach( var s in valuesToBeRemoved )
				{
					data.Remove(s);
				}
				// Returning here keeps m_data, so the dropped edits stay in the overlay and reads
				// still return them.
				if ( data.Children.Count() == 0 )
					return;
				parameters["data"] = JsonHelper.ToJson( data );
				parameters["public"] = IsPublic() ? "1" : "0";
				var request = guildService.OnlineMobileServices.SetPlayerFederatedProfileGameData( parameters );
				// The overlay is cleared only in the Then callback, so reads keep using the local
				// values until the request reports back.
				request.Then += 
					() => {
						m_data.Clear();
					};
			}
		}
	}
	
	public class MightyPublicFederatedProfile : FederatedProfileAccessor {
		
		/// <summary>
		/// Shared by all instances and filled once by the static constructor.
		/// </summary>
		protected static Dictionary<string, PropertyInfo> m_default;
		protected static bool m_public;
		
		public MightyPublicFederatedProfile (MightyOnlineProfile owner) : base(owner)
		{
		}
		
		protected override Dictionary<string, PropertyInfo> GetDefault ()
		{
			return m_default;
		}
		
		protected override bool IsPublic ()
		{
			return m_public;
		}
		
		static MightyPublicFederatedProfile ()
		{
			m_default = new Dictionary<string, PropertyInfo> ();
			m_public = true;
			m_default["Version"] = new PropertyInfo("0.1.2016113001");
			m_default["Name"] = new PropertyInfo(string.Empty);
			m_default["Metascore"] = new PropertyInfo(0f);
			m_default["Level"] = new PropertyInfo(0);
			m_default["Experience"] = new PropertyInfo(0);
			m_default["AP"] = new PropertyInfo(0);
			m_default["Skills"] = new PropertyInfo("[]");
			
			// Adds one empty-string entry for each gear slot with enum values 1 to 8, named by
			// EquipedGearAccessor.PropertyName.
			for ( int i = 1; i < 9; ++i)
			{
				GearSlot gearSlot = (GearSlot)i;
				m_default[EquipedGearAccessor.PropertyName(gearSlot)] = new PropertyInfo(string.Empty);
			}
			
			// Fifteen material entries (enum values 0 to 14) defaulting to "[]" and six game-stat
			// entries (0 to 5) defaulting to 0f follow the same pattern.
			for ( int i = 0; i < 15; ++i)
			{
				MaterialType materialSlot = (MaterialType)i;
				m_default[MaterialsAccessor.PropertyName(materialSlot)] = new PropertyInfo("[]");
			}
			
			for ( int i = 0; i < 6; ++i)
			{
				GameStats gameStatsSlot = (GameStats)i;
				m_default[GameStatsAccessor.PropertyName(gameStatsSlot)] = new PropertyInfo(0f);
			}
		}
	}
}
