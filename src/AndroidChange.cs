using UnityEngine;

public class AndroidChange : MonoBehaviour
{
    public Sprite change; 

    // Start is called before the first frame update
    void Start()
    {
        // Overrides the sprite set in the scene; fails if no SpriteRenderer is attached.
        GetComponent<SpriteRenderer>().sprite = change;
    }
}
