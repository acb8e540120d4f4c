/*
 * Creates and caches blend-mode materials, loading a shader from Resources by enum names when none
 * is passed and enabling one keyword for the blend mode. The cache is a static list shared by all
 * callers and searched linearly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BlendModes
{
  public static class BlendMaterials
  {
    private static List<BlendMaterial> cachedMaterials = new List<BlendMaterial>();

    public static Material GetMaterial( ObjectType objectType, RenderMode renderMode = RenderMode.Grab, BlendMode blendMode = BlendMode.Normal, Shader shader = null )
    {
      // In the editor, Framebuffer is swapped for Grab before keying, so editor lookups share the
      // Grab entry.
      if ( Application.isEditor && renderMode == RenderMode.Framebuffer )
        renderMode = RenderMode.Grab;

      var blendMaterial = new BlendMaterial( objectType, renderMode, blendMode );
      // Overlay, MeshDefault and ParticleDefault always get a new material and are never reused
      // from the cache, so they are not kept in it either.
      var reusable = renderMode != RenderMode.Overlay && objectType != ObjectType.MeshDefault && objectType != ObjectType.ParticleDefault;
      // A cache hit returns the stored material even if a different shader was passed, because the
      // shader is not part of the key.
      if ( reusable && cachedMaterials.Exists( m => m.IsEqual( blendMaterial ) ) )
        return cachedMaterials.Find( m => m.IsEqual( blendMaterial ) ).Material;

      var material = new Material( shader ? shader : Resources.Load<Shader>( string.Format( "BlendModes/{0}/{1}", objectType, renderMode ) ) );
      material.hideFlags = HideFlags.HideAndDontSave;
      // The keyword is "Bm" plus the blend-mode name, e.g. BmNormal for the default.
      material.EnableKeyword( "Bm" + blendMode );
      blendMaterial.Material = material;
      if ( reusable )
        cachedMaterials.Add( blendMaterial );

      return material;
    }
  }
}
