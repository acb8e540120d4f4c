/*
 * Rotates this object about the z axis toward a target angle that changes in 20-degree steps, and
 * wraps its child towers around the ends. MOVELeft and MOVERight step angle and remember the
 * result in angleStart, and MOVECenter puts angle back to that remembered value. Every frame
 * Update eases the real rotation toward angle and calls InfiniteTowers. FixA waits for the easing
 * to come within 10 degrees, then snaps the rotation exactly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SelectTower : MonoBehaviour
{
    /// <summary>
    /// Target z rotation in degrees that Update eases toward; the step methods keep it between 0
    /// and maxAngle.
    /// </summary>
    public float angle;
    public float maxAngle;
    public List<GameObject> Towers;
    public List<GameObject> bgChara;
    /// <summary>
    /// Last stepped or snapped angle, which MOVECenter restores; after FixAngle it holds 0..360, so
    /// -20 is stored as 340.
    /// </summary>
    float angleStart;
    float timestart;
    public bool moving;
    float posStart, posEnd;
    float rotStart;
    float pos;

    public void MOVELeft()
    {
          // The bound is checked before the step, so a multiple of 20 stops exactly at 0 rather
          // than going below it.
          if(angle>0)
                {
                    angle -= 20;
                }
                angleStart = angle;    
    }
    public void MOVERight()
    {
        if(angle <  maxAngle)
                {
                    angle += 20;
                }
                angleStart = angle;
    }

    public void MOVECenter()
    {
         angle = angleStart;
    }
    public void FixA()
    {
        StartCoroutine(FixAngle());
    }

    private IEnumerator FixAngle()
    {
        float eAngle = transform.eulerAngles.z;
        if (eAngle > 180)
        {
            eAngle = eAngle - 360;
        }
        // Both angles are read in -180..180, so 350 and -10 compare as equal.
        while (Mathf.Abs(eAngle - angle) > 10)
        {
            yield return null;
            eAngle = transform.eulerAngles.z;
            if (eAngle > 180)
            {
                eAngle = eAngle - 360;
            }
            if (angle > 180)
            {
                angle = angle - 360;
            }
        }
        yield return new WaitForSeconds(0.7f);
        transform.eulerAngles = new Vector3(0, 0, angle);
        angleStart = transform.rotation.eulerAngles.z;
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Eases the z rotation a fifth of the way toward angle each frame (both read in -180..180)
    /// and wraps the towers, so FixAngle's wait ends.
    /// </summary>
    void Update()
    {
        float eAngle = transform.eulerAngles.z;
        if (eAngle > 180)
        {
            eAngle = eAngle - 360;
        }
        float target = angle > 180 ? angle - 360 : angle;
        transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(eAngle, target, 0.2f));
        InfiniteTowers();
    }

    /// <summary>
    /// A child whose world z passes 41 degrees either way is reset to the parent's origin, turned
    /// to the opposite edge and moved 20 units along its own up axis. For example, a child at 318
    /// (-42) jumps to 40, while one at 320 (-40) is left alone.
    /// </summary>
    void InfiniteTowers()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).rotation.eulerAngles.z > 180)
            {
                if (transform.GetChild(i).rotation.eulerAngles.z < 319)
                {
                    transform.GetChild(i).localPosition = Vector3.zero;
                    transform.GetChild(i).transform.eulerAngles = new Vector3(0, 0, 40);
                    transform.GetChild(i).Translate(new Vector3(0, 1, 0) * 20);
                    continue;
                }
            }

            if (transform.GetChild(i).rotation.eulerAngles.z < 180)
            {
                if (transform.GetChild(i).rotation.eulerAngles.z > 41)
                {
                    transform.GetChild(i).localPosition = Vector3.zero;
                    transform.GetChild(i).transform.eulerAngles = new Vector3(0, 0, -40);
                    transform.GetChild(i).Translate(new Vector3(0, 1, 0) * 20);
                }

            }
        }    
    }
}
