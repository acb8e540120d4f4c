using UnityEngine;

/// <summary>
/// Keeps the sprite's colour at start so other code can restore it later.
/// </summary>
public class StartingColor : MonoBehaviour
{
    public Color baseColor;

    // Start is called before the first frame update
    void Start()
    {
        // Objects without a SpriteRenderer keep the Inspector value.
        if (this.GetComponent<SpriteRenderer>() != null)
        {
            baseColor = this.GetComponent<SpriteRenderer>().color;
        }
    }
}
