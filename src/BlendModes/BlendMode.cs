/*
 * Blend mode choices for BlendModes; only Normal is defined.
 */
namespace BlendModes
{
  public enum BlendMode
  {
    Normal
  }
}
