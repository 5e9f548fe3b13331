namespace Rendavio
{
    /// <summary>
    /// A pack sold through the store, as IAPManager sees it.
    /// </summary>
    public interface IIapPack
    {
        /// <summary>
        /// The store's product id.
        /// </summary>
        string GetSku();

        float GetIAPPrice();

        /// <summary>
        /// True for a pack that can be bought only once.
        /// </summary>
        bool IsOneTime();
    }
}
