/*
 * Accessor for the private profile section, with two integer currency properties, SoftCurrency and
 * HardCurrency, both defaulting to 0; IsPublic returns false, so the base class reads the
 * "private" JSON object.
 */
using System.Collections.Generic;
using WelroLor;
using Rendavio.Online.OMS;
using UnityEngine;

namespace WelroLor
{
	public class MightyPrivateFederatedProfile : FederatedProfileAccessor {

		protected static Dictionary<string, PropertyInfo> m_default;
		protected static bool m_public = false;
		
		public MightyPrivateFederatedProfile (MightyOnlineProfile owner) : base(owner)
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
		
		static MightyPrivateFederatedProfile ()
		{
			m_default = new Dictionary<string, PropertyInfo>();
			m_public = false;
			m_default["SoftCurrency"] = new PropertyInfo(0);
			m_default["HardCurrency"] = new PropertyInfo(0);
			m_public = false;
		}
	}
}
