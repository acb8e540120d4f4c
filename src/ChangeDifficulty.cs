/*
 * Swaps which of two objects is active each time ChangeDiff runs.
 */
using UnityEngine;


public class ChangeDifficulty : MonoBehaviour
{
    public GameObject Normal;
    public GameObject Expert;
    void Start()
    {
        
    }

    public void ChangeDiff()
    {
        // Normal is checked first, so if both are active the result is Expert alone; if neither is
        // active nothing changes.
        if (Normal.activeSelf)
        {
            Normal.SetActive(false);
            Expert.SetActive(true);
        }
        else if (Expert.activeSelf)
        {
            Normal.SetActive(true);
            Expert.SetActive(false);
        }
    }

  
}
