using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hole background: shows the sprite BG[rdm]. BlockScript sets rdm right after Instantiate, so
/// both copies in one hole match; BG needs at least two sprites.
/// </summary>
public class RandomBackground : MonoBehaviour
{
    public List<Sprite> BG;
    public int rdm;

    void Start()
    {
        // Read in Start, since Awake runs inside Instantiate before rdm is set.
        GetComponent<SpriteRenderer>().sprite = BG[rdm];
    }
}
