/*
 * Asks Unity to render at 60 frames per second once this component starts.
 */
using UnityEngine;


public class Cam60 : MonoBehaviour
{
 
    void Start()
    {
        Application.targetFrameRate = 60;
    }
}
