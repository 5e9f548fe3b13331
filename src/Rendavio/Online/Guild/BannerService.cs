/*
 * Loads a banner texture by name from Unity's Resources folder under guild_icon; the constructor,
 * Init and Release do nothing.
 */
using UnityEngine;


namespace Rendavio.Online.Guild
{
    public sealed class BannerService
    {
        public BannerService()
        {
        }

        public void Init()
        {
        }

        public void Release()
        {
        }

        public Texture GetImage(string banner)
        {
            return Resources.Load<Texture>("guild_icon/" + banner);
        }
    }
}
