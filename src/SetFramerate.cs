/*
 * Asks Unity for 60 frames per second once, when the component starts.
 */
using UnityEngine;

public class SetFramerate : MonoBehaviour
{
    void Start()
    {
        Application.targetFrameRate = 60;
    }
}
