/*
 * Holds currencies in an array indexed by currency type and materials in a grid indexed by
 * material type and element. It can test whether it covers another pack, add a pack or a single
 * currency, and compute the shortfall against a cost. It pays costs either by throwing when short
 * or by returning false. The Currencies and Materials properties return the backing arrays
 * themselves, so writes through them change this pack.
 */
using System;
using UnityEngine;

namespace WelroLor
{
	/// <summary>
	/// Handles currencies and materials
	/// </summary>
	[Serializable]
	public class MightyResourcesPack
	{
		public const int MaterialCount = 15;
		public const int MaterialElementCount = 5;
		public const int CurrencyCount = 8;
    
		public uint[] Currencies		{ get { return m_currencies; } }
		public uint SoftCurrency		{ get { return Currencies[((int)MightyCurrencyType.Soft)]; } }
		public uint HardCurrency		{ get { return Currencies[((int)MightyCurrencyType.Hard)]; } }
		public uint ShardCurrency		{ get { return Currencies[((int)MightyCurrencyType.Shard)]; } }
		public uint ExperienceCurrency	{ get { return Currencies[((int)MightyCurrencyType.Experience)]; } }
		public uint[,] Materials		{ get { return m_materials; } }
		
		public void Reset()
		{
			for (int i = CurrencyCount-1; i >= 0; i--)
			{
				this.m_currencies[i] = 0;
			}

			for (int i = 0; i < MaterialElementCount; i++)
			{
				for (int j=0; j<MaterialCount; j++)
				{
					this.m_materials[j, i] = 0;
				}
			}
		}

		/// <summary>
		/// Returns true only when every currency and material entry here is at least the matching
		/// entry in the argument. The first shortfall returns false.
		/// </summary>
		public bool Contains(MightyResourcesPack resources)
		{
			// Check currencies
			for (int i = 0; i < CurrencyCount; i++)
			{
				if (resources.Currencies[i] > this.Currencies[i])
				{
					return false;
				}
			}

			// Check materials
			for (int i=0; i<MaterialCount; i++)
			{
				for (int j=0; j<MaterialElementCount; j++)
				{
					if (resources.Materials[i,j] > this.Materials[i,j])
					{
						return false;
					}
				}
			}

			return true;
		}

		public void AddResources(MightyResourcesPack pack)
		{
			// Add currencies
			for (int i = 0; i < CurrencyCount; i++)
			{
				m_currencies[i] += pack.Currencies[i];
			}

			// Add materials
			for (int i = 0; i < MaterialCount; i++)
			{
				for (int j = 0; j < MaterialElementCount; j++)
				{
					m_materials[i, j] += pack.Materials[i, j];
				}
			}
		}

		public void AddCurrency(MightyCurrencyType currencyType, uint quantity)
		{
			m_currencies[((int)currencyType)] += quantity;
		}
                    
		/// <summary>
		/// Compute the "debt" of resource to pay for the paid resource given the current resource pack
		/// </summary>
		public static void ComputeDebts(MightyResourcesPack resources, MightyResourcesPack cost, ref MightyResourcesPack debts)
		{
			// Compute debts for currencies
			for (int i = 0; i < CurrencyCount; i++)
			{
				// Only positive shortfalls are written: a cost of 100 against 30 held stores 70,
				// while a cost of 100 against 120 held leaves that debts entry as it was.
				int debt = (int)cost.Currencies[i]-(int)resources.Currencies[i];
				if (debt > 0)
				{
					debts.Currencies[i] = (uint)debt;
				}
			}

			// Compute debts for materials
			for (int i = 0; i < MaterialCount; i++)
			{
				for (int j = 0; j < MaterialElementCount; j++)
				{
					int debt = (int)cost.Materials[i,j] - (int)resources.Materials[i,j];
					if (debt > 0)
					{
						debts.Materials[i, j] = (uint)debt;
					}
				}
			}
		}

		public void SetupFromDefault(MightyResourcesPack defaultResourcePack)
		{
			// Clone gives this pack its own arrays, so later spending does not change the default
			// pack.
			m_currencies = (uint[])defaultResourcePack.Currencies.Clone();
			m_materials = (uint[,])defaultResourcePack.Materials.Clone();
		}

		/// <summary>
		/// Throws when short instead of returning false as SpendCurrency does.
		/// </summary>
		public void PayCost(uint softCurrencyCost)
		{
			if (m_currencies[(int)MightyCurrencyType.Soft] < softCurrencyCost)
			{
				throw new Exception("Not enough currency!");
			}

			m_currencies[(int)MightyCurrencyType.Soft] -= softCurrencyCost;
			
		}

		public void PayCost(MightyResourcesPack cost)
		{
			// Do not continue if we cannot pay this cost - That should never happen *except* if a producer/consumer is 
			// badly implemented and does not check this first (because we cannot atomically check one's inventory state 
			// and pay the price)

			// Pay currency cost
			for (int i = 0; i < CurrencyCount; i++)
			{
				// Each entry is checked and deducted in the same pass. An exception partway
				// through leaves the earlier entries already deducted.
				uint qCost = cost.Currencies[i];
				if (qCost > Currencies[i])
				{
					throw new Exception("Could not afford cost : " + ((MightyCurrencyType)i).ToString() + " x" + qCost);
				}

				Currencies[i] -= qCost;
			}

			// Pay material cost
			for (int i=0; i<MaterialCount; i++)
			{
				for (int j=0; j<MaterialElementCount; j++)
				{
					uint qCost = cost.Materials[i, j];
					if (qCost > Materials[i,j])
					{
						throw new Exception("Could not afford cost : " + ((MaterialType)i).ToString() + " (" + ((MaterialElement)j).ToString() + ") x" + qCost);
					}

					Materials[i, j] -= qCost;
				}
			}
			
		}

		public bool HasEnoughtCurrency (MightyCurrencyType ct, uint quantity)
		{
			return m_currencies [(int)ct] >= quantity;
		}

		/// <summary>
		/// When short, returns false and leaves the balance unchanged. Otherwise it deducts and
		/// returns true.
		/// </summary>
		public bool SpendCurrency (MightyCurrencyType ct, uint quantity)
		{
			if (!HasEnoughtCurrency (ct, quantity)) {
				return false;
			}
			m_currencies [(int)ct] -= quantity;
			return true;
		}

		public override string ToString()
		{
			// Lists only non-zero entries, one per line, under the two headings.
			string ret = string.Empty;
			ret += "Currencies:\n";

			for (int i = 0; i < CurrencyCount; i++)
			{
				uint qty = Currencies[i];
				if (qty > 0)
				{
					ret += ((MightyCurrencyType)i).ToString() + " x" + qty + "\n";
				}
			}

			ret += "Materials:\n";

			for (int i=0; i< MaterialCount; i++)
			{
				for (int j=0; j< MaterialElementCount; j++)
				{
					uint qty = Materials[i, j];
					if (qty > 0)
					{
						ret += ((MaterialType)i).ToString() + "(" + ((MaterialElement)j).ToString() + ") x" + qty + "\n";
					}
				}
			}

			return ret;
		}

        [UnityEngine.SerializeField]
		private uint[] m_currencies = new uint[CurrencyCount];
        /// <summary>
        /// The first index is MaterialType and the second is MaterialElement, matching the casts
        /// used in the messages.
        /// </summary>
        [UnityEngine.SerializeField]
		private uint[,] m_materials = new uint[MaterialCount, MaterialElementCount];
	}
}
