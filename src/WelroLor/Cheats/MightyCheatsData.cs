/*
 * Asset holding two buff effects, one for invincibility and one for one-shot attacks.
 */
using UnityEngine;

namespace WelroLor.Cheats
{
	public class MightyCheatsData : MightyScriptableObject
	{
		public BuffEffect			InvincibilityBuffData;
		public BuffEffect			OneShotAttackBuffData;
	}
}
