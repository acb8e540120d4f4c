/*
 * Render mode that BlendModeEffect passes, with ObjectType, to BlendMaterials.GetMaterial.
 */
namespace BlendModes
{
  public enum RenderMode
  {
    Grab,
    Framebuffer,
    Overlay
  }
}
