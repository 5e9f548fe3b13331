/*
 * Sets a color and texture on decal quads through per-renderer property blocks, so quads that
 * share a material can differ. Decal sets up its static and animated data in Awake. It can also
 * play a named progression animation whose speed is 1 / animDuration.
 */
using System;
using UnityEngine;
using Rendavio;

namespace WelroLor
{
  [Serializable]
  public class DecalData
  {
    public MeshRenderer m_quad        = null;
    public Texture      m_texture     = null;
    public Color        m_color;
    [NonSerialized]
    public MaterialPropertyBlock m_block;
    
    private static class DecalUniforms
    {
      public const string Color = "_Color";
      public const string MainTex = "_MainTex";
    }

    public void SetDecal()
    {
      // With no quad or no texture, nothing is set and m_block stays as it was.
      if (m_quad == null || m_texture == null)
        return;

      m_block = new MaterialPropertyBlock();

      // Reads the renderer's current block first, so properties set elsewhere survive when it is
      // written back.
      m_quad.GetPropertyBlock(m_block);

      m_block.SetColor(DecalUniforms.Color, m_color);
      m_block.SetTexture(DecalUniforms.MainTex, m_texture);


      m_quad.SetPropertyBlock(m_block);
    }
  }

  public class Decal : PoolElement
  {
    private const string ANIMATION_NAME = "DecalProgression";
    public Animation      m_animationComponent  = null;
    public DecalData      m_decal               = new DecalData();
    public DecalData      m_animatedDecal       = new DecalData();

    private void Awake()
    {
      m_decal.SetDecal();
      m_animatedDecal.SetDecal();
    }
    
    public void StartAnimation(float animDuration)
    {
      if(m_animationComponent)
      {
        m_animationComponent.Play();
        // Speed is the reciprocal of animDuration: 2 gives 0.5, so a one-second clip takes two
        // seconds.
        m_animationComponent[ANIMATION_NAME].speed = 1.0f / animDuration;
      }
    }
  }
}
