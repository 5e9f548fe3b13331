// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, Sprite and Mesh, blank placeholder assets.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4,
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class RenderTexture : Texture
    {
        // Temporary textures handed back by ReleaseTemporary, reused by a matching GetTemporary.
        static readonly List<RenderTexture> s_temporaryPool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            antiAliasing = 1;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            for (int i = 0; i < s_temporaryPool.Count; i++)
            {
                RenderTexture pooled = s_temporaryPool[i];
                if (pooled.width == width && pooled.height == height && pooled.depth == depthBuffer && pooled.format == format)
                {
                    s_temporaryPool.RemoveAt(i);
                    return pooled;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_temporaryPool.Contains(temp))
            {
                s_temporaryPool.Add(temp);
            }
        }

        // No pixels are kept, so there is nothing to discard.
        public void DiscardContents()
        {
        }
    }

    public sealed class Sprite : Object
    {
    }

    // Placeholder geometry: its bounds are a unit cube unless set.
    public sealed class Mesh : Object
    {
        public Mesh()
        {
            bounds = new Bounds(new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
        }

        public Bounds bounds { get; set; }
    }
}
