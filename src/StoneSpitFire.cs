/*
 * Moves this object toward the trajectory object and grows it toward a square scale of MaxSize.
 * Each changes by at most 0.1 units per physics step, until both match exactly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneSpitFire : MonoBehaviour
{
    public GameObject trajectory;
    public float MaxSize;
    void Start()
    {
    }

    void FixedUpdate()
    {
        if (transform.position != trajectory.transform.position || transform.localScale != new Vector3(MaxSize, MaxSize, 1))
        {
            transform.position = Vector3.MoveTowards(transform.position, trajectory.transform.position, 0.1f);
            transform.localScale = Vector3.MoveTowards(transform.localScale, new Vector3(MaxSize, MaxSize, 1), 0.1f);
        }
    }

    IEnumerator Reset()
    {
        yield return new WaitForSeconds(1);
        // Puts the object back at its parent's origin at scale 0.3 once a second, which restarts
        // the growth.
        transform.localPosition = Vector3.zero;
        transform.localScale = new Vector3(0.3f,0.3f, 1);
        StartCoroutine(Reset());
    }
}
