using UnityEngine;
using System;

namespace WelroLor
{
	/// <summary>
	/// The AfflictionLiabilitiesComponent serves two purposes :
	/// - If it is the component of a character it allows to quickly check if the character
	///   should be afflicted by a given ActionFormEffectData.
	/// - If it is the component set in an ActionFormEffect, it can greatly modulate which
	///   characters are affected by the effects.
	/// </summary>
	[Serializable]
	public sealed class AfflictionLiabilitiesComponent
	{
		/// <summary>
		/// This is a bit field with one bit per AfflictionType value, so it can only hold types
		/// numbered 0 to 30.
		/// </summary>
		[SerializeField]
		int m_AfflictionLiabilities;
		
        public AfflictionLiabilitiesComponent()
		{
		}

		public void SetAfflictionLiability(AfflictionType afflictionLiability, bool isLiable)
		{
			SetAfflictionLiability((int)afflictionLiability, isLiable);
		}

		public void SetAfflictionLiability(int afflictionLiabilityIndex, bool isLiable)
		{
			int index = afflictionLiabilityIndex;
			int mask = 0;
			if (isLiable)
			{
				mask = 1 << index;
				m_AfflictionLiabilities |= mask;
			}
			else
			{
				// Clearing a flag uses an AND with the inverted bit, which leaves every other flag
				// unchanged.
				mask = ~(1 << index);
				m_AfflictionLiabilities &= mask;
			}
		}

		public void SetAllAfflictionLiability(bool isLiable)
		{
			if (isLiable)
			{
				// int.MaxValue sets bits 0 to 30. IsLiableToAll checks for exactly this value, so
				// setting those bits one at a time also counts as liable to all.
				m_AfflictionLiabilities = int.MaxValue;
			}
			else
			{
				m_AfflictionLiabilities = 0;
			}
		}

		public bool IsLiableTo(AfflictionType afflictionLiability)
		{
			return (m_AfflictionLiabilities & (1 << GetAfflictionByteIndex(afflictionLiability))) != 0;
		}

		public bool IsLiableToAll()
		{
			return m_AfflictionLiabilities == int.MaxValue;
		}
		
		private int GetAfflictionByteIndex(AfflictionType afflictionLiability)
		{
			return (int)afflictionLiability;
		}
	}
}
