/*
 * Checks once a second and deactivates this object once the player is more than 17 units above it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Connection_Disappear : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(Disappear());
    }

    IEnumerator Disappear()
    {
        yield return new WaitForSeconds(1f);
        
        if(PlayerScript._PlayerInstance.transform.position.y - transform.position.y > 17)
        {
            gameObject.SetActive(false);
            this.enabled = false;

            yield break;
        }

        // Each check starts a fresh coroutine instead of looping; the chain ends when the object
        // is deactivated.
        StartCoroutine(Disappear());
    }
}
