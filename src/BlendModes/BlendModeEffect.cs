using UnityEngine;

namespace BlendModes
{
  /// <summary>
  /// Gives its renderer the blend material for ObjectType and RenderMode, on enable and again
  /// whenever RenderMode is set. When disabled, the material is left to the caller.
  /// </summary>
  public class BlendModeEffect : MonoBehaviour
  {
    public ObjectType ObjectType;
    private RenderMode renderMode;

    public RenderMode RenderMode
    {
      get { return renderMode; }
      set
      {
        renderMode = value;
        SetMaterial();
      }
    }

    private void OnEnable()
    {
      SetMaterial();
    }

    private void SetMaterial()
    {
      GetComponent<Renderer>().material = BlendMaterials.GetMaterial( ObjectType, renderMode );
    }
  }
}
