/*
 * Switches the BlendModeEffect to Grab rendering. On low-end devices it either swaps in a plain
 * sprite material, with an optional replacement sprite and tint, or hides the object, depending on
 * deactivateBlend.
 */
using UnityEngine;

public class BlendModeToGrab : MonoBehaviour
{
    public bool deactivateBlend;
    public Material spriteDefault;
    public Sprite spriteAndroid;
    public Color newColor;
    /// <summary>
    /// Static, so the gameData lookup is done once and shared by every instance.
    /// </summary>
    static DataScript data;
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<BlendModes.BlendModeEffect>().RenderMode = BlendModes.RenderMode.Grab;
        if(data == null)
        {
            data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        }
        if(data.lowEndDevice)
        {
            if(deactivateBlend)
            {
                GetComponent<BlendModes.BlendModeEffect>().enabled = false;
                GetComponent<SpriteRenderer>().material = spriteDefault;
                if(spriteAndroid != null)
                {
                    GetComponent<SpriteRenderer>().sprite = spriteAndroid;
                    GetComponent<SpriteRenderer>().color = newColor;
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
