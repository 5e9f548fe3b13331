/*
 * A shop pack that hands out a list of progression rewards and then reports the purchase under its
 * SKU to the ShopManager. One-time packs stop being available once that SKU is recorded as
 * purchased.
 */
using System;
using System.Collections.Generic;

namespace WelroLor
{
    public class CommonShopPack : MenuShopPack
    {
        public String m_shopSku = c_default_shopId;
        public List<ProgressionReward> m_rewardList = new List<ProgressionReward>();
        public bool m_isOneTime;

        public const String c_default_shopId = "com.mighty.defaultPurchaseId";


        public override ShopPackType GetShopPackType()
        {
            return ShopPackType.Common;
        }

        public override bool IsPackAvailable()
        {
            ShopManager shopManager = MightyGlobalData.Instance.ShopManager;
            // Repeatable packs stay available whatever the purchase history.
            if (m_isOneTime && shopManager.HasBeenPurchased(m_shopSku))
            {
                return false;
            }
            return true;
        }

        public override string GetSku()
        {
            return m_shopSku;
        }

        public override bool IsOneTime()
        {
            return m_isOneTime;
        }


        public override void GivePack()
        {
            // Gives every reward in list order before the purchase is reported.
            var rewardListCount = m_rewardList.Count;
            for (int i = 0; i < rewardListCount; i++)
            {
                var progressionRow = m_rewardList[i];
                progressionRow.GiveReward();
            }

            // A null or empty SKU is overwritten on this instance with the default id, so the
            // notification below still carries an id.
            if (m_shopSku == null || m_shopSku == String.Empty)
            {
                this.m_shopSku = c_default_shopId;
                global::Debug.LogError("Rewarding a shop item with no shop id !");
            }

            MightyGlobalData.Instance.ShopManager.NotifyPurchase(m_shopSku);
        }
    }

    public class EmptyShopPack : ShopPack
    {
        public override void GivePack()
        {
        }
    }
}
