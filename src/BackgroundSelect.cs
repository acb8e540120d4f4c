using UnityEngine;

/// <summary>
/// Background prefab and hole art of the current dungeon, set in the Inspector on the object
/// tagged Generation, so they are ready before any BlockScript or HoleSprite starts.
/// </summary>
public class BackgroundSelect : MonoBehaviour
{
    public GameObject background;
    public Sprite HoleBottom;
    public Sprite HoleUp;
    public Color HoleBottomColor;
    public Color HoleUpColor;
}
