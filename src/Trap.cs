/*
 * Hides the trap for scds seconds, then shows it for scds seconds, repeating forever by restarting
 * the coroutine each cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Trap : MonoBehaviour
{
    public GameObject trap;
    public float scds;
    void Start()
    {
        StartCoroutine(Activate());
    }

    IEnumerator Activate()
    {
        trap.SetActive(false);
        yield return new WaitForSeconds(scds);
        trap.SetActive(true);
        yield return new WaitForSeconds(scds);
        StartCoroutine(Activate());
    }
}
