/*
 * Gives this background sprite one of the first two BG sprites of the parent block's background
 * prefab, chosen at random, and mirrors it horizontally when the parent's x scale is negative.
 */
using UnityEngine;

public class BGFlip : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<SpriteRenderer>().sprite = transform.parent.GetComponent<BlockScript>().background.GetComponent<RandomBackground>().BG[Random.Range(0,2)];
        if(transform.parent.localScale.x < 0)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }
}
