/*
 * Gives a hole piece its sprite and tint once at start, taken from the BackgroundSelect on the
 * Generation-tagged object. It uses the bottom pair when HoleBottom is set and the up pair
 * otherwise.
 */
using UnityEngine;

public class HoleSprite : MonoBehaviour
{
    public bool HoleBottom;

    // Start is called before the first frame update
    void Start()
    {
        if (HoleBottom == true)
        {
            GetComponent<SpriteRenderer>().sprite = GameObject.FindGameObjectWithTag("Generation").GetComponent<BackgroundSelect>().HoleBottom;
            GetComponent<SpriteRenderer>().color = GameObject.FindGameObjectWithTag("Generation").GetComponent<BackgroundSelect>().HoleBottomColor;
        }
        else
        {
            GetComponent<SpriteRenderer>().sprite = GameObject.FindGameObjectWithTag("Generation").GetComponent<BackgroundSelect>().HoleUp;
            GetComponent<SpriteRenderer>().color = GameObject.FindGameObjectWithTag("Generation").GetComponent<BackgroundSelect>().HoleUpColor;
        }
    }
}
