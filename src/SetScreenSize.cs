/*
 * Its Start method is empty, so the component has no effect.
 */
using UnityEngine;

public class SetScreenSize : MonoBehaviour
{
    void Start()
    {
    }
}
