/*
 * A shop pack that opens a gacha when given; when HoursToWait is above zero it is a timed pack
 * whose last opening is saved in the player profile, and GetTimeSpan reports the cooldown left.
 */
using System;
using Rendavio;
using UnityEngine;

namespace WelroLor
{
	public sealed class GachaShopPack : MenuShopPack
	{
		public GachaType GachaType; // only to save the last opening time

		public uint HoursToWait;

		public GachaData GachaData;

		public int MultipleIndex = 0;
		public GachaData MultipleGachaData;
		public ShopPackPrice[] MultiplePrices;

		public override ShopPackType GetShopPackType()
		{
			return ShopPackType.Gacha;
		}

		public override void GivePack()
		{
			if ( HoursToWait > 0 ) {
				MightyPlayerProfile playerProfile = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile;
				// Only timed packs record the opening time; GiveMultiplePack never does.
				playerProfile.GachaProgression.SaveData( GachaType, DateTime.Now );
				playerProfile.IsDirty = true;
			}
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.GachaManager.OpenGacha( GachaData );
		}

		public ShopPackPrice GetLastMultiplePrice()
		{
			// Throws if MultiplePrices is empty.
			return MultiplePrices[MultiplePrices.Length - 1];
		}

		public void GiveMultiplePack()
		{
			SingletonMonoBehaviour<MightyMenuSystem>.Instance.GachaManager.OpenGacha( MultipleGachaData );
		}

		public TimeSpan GetTimeSpan()
		{
			GachaProgression gachaProgression = SingletonMonoBehaviour<MightyGlobalData>.Instance.PlayerProfile.GachaProgression;
			DateTime lastGachaTime = gachaProgression.GetLastOpeningTime( GachaType );
			TimeSpan remaining = new TimeSpan( (int)HoursToWait, 0, 0 );
			remaining -= DateTime.Now - lastGachaTime;
			// Rebuilding from whole components drops milliseconds: 24 hours with 20:30:15.7
			// elapsed gives 03:29:44.
			remaining = new TimeSpan( remaining.Days, remaining.Hours, remaining.Minutes, remaining.Seconds );
			// For example, 24 hours with 25 elapsed gives minus one hour, clamped to zero.
			if ( remaining < TimeSpan.Zero ) {
				remaining = TimeSpan.Zero;
			}
			return remaining;
		}
	}
}
