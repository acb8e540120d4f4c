/*
 * Hides its GameObject a set time after each enable. A wait of zero counts as one second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetInactive : MonoBehaviour
{
    public float wait;
    void OnEnable()
    {
        if (wait == 0)
            wait = 1f;
        StartCoroutine(WaitAndDisappear());
    }
    IEnumerator WaitAndDisappear()
    {
        yield return new WaitForSeconds(wait);
        gameObject.SetActive(false);
    }
}
