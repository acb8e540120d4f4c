/*
 * Raises a pit under the player while it sits more than 1.5 units below the camera. It does
 * nothing for one second after spawn, and it only starts rising on a tap made after the player is
 * above y 0.
 */
using UnityEngine;
using System.Collections;

public class MovingPIT : MonoBehaviour {

    GameObject cam;
    public float speed;
	public float maxpos;

    bool wait;
    bool tapped;

	void Start () 
	{
        cam = GameObject.FindGameObjectWithTag("MainCamera");

        StartCoroutine(Wait());
    }

    IEnumerator Wait()
    {
        yield return new WaitForSeconds(1);
        wait = true;
    }

    // Update is called once per frame
    void Update ()
    {
        // A tap is seen on its rendered frame and kept for the next physics step.
        if (Input.GetMouseButtonDown(0))
        {
            tapped = true;
        }
    }

    void FixedUpdate () 
	{
        if (speed == 0 && tapped)
        {
            if(PlayerScript.Instance.gameObject.transform.position.y > 0)
            {
                speed = 1;
            }
        }
        // Cleared every physics step, so a tap while the player is at or below 0 is dropped.
        tapped = false;

        if(transform.position.y < cam.transform.position.y -1.5f  && wait && PlayerScript.Instance.health > 0 && !PlayerScript.Instance.squish)
        {
            // At speed 1 the pit climbs 0.002 units per step, which is 0.1 units per second at a
            // 0.02-second step.
            transform.position = new Vector3(transform.position.x, transform.position.y + 0.002f * speed, transform.position.z);

        }

		// Never lets the pit trail the player by more than maxpos.
		if (PlayerScript.Instance.gameObject.transform.position.y - transform.position.y > maxpos && PlayerScript.Instance.gameObject.activeSelf && wait) 
		{
			transform.position = new Vector3 (transform.position.x, PlayerScript.Instance.gameObject.transform.position.y - maxpos, transform.position.z);

		}
	
	}
}
