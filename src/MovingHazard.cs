/*
 * Spawns the hazard prefab at the first point and animates its second child. In translate mode the
 * child walks through the points in a loop, pausing wait seconds at each. In rotate mode points[1]
 * spins while the body is pinned to points[0].
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MovingHazard : MonoBehaviour {

    public bool translate;
    public bool rotate;
    public float speed;
    public float wait;
    public GameObject hazard;
    private GameObject movingPart;
    public List<GameObject> points;
    int targetPoint;
    bool done;
    
	private Rigidbody2D rb2d;

    // Use this for initialization
	void Start () 
	{
        targetPoint = 1;
        GameObject hold = Instantiate(hazard, points[0].transform.position, Quaternion.identity);
        hold.transform.localScale = transform.localScale * 0.9f;

        // The prefab needs at least two children; the one at index 1 is moved.
        movingPart = hold.transform.GetChild(1).gameObject;

		rb2d = movingPart.GetComponent<Rigidbody2D> ();

        for (int i = 0; i < points.Count; i++)
        {
            points[i].GetComponent<SpriteRenderer>().enabled = false;
        }

    }
	
	// Update is called once per frame
	void FixedUpdate ()
    {
        if (translate)
        {
            if (movingPart.transform.position != points[targetPoint].transform.position)
            {
                // The step per physics tick is speed / 100 plus deltaTime. For example, speed 50
                // at a 0.02-second step moves 0.52 units.
                movingPart.transform.position = Vector3.MoveTowards(movingPart.transform.position, points[targetPoint].transform.position, speed / 100f + Time.deltaTime);
            }
            else if (movingPart.transform.position == points[targetPoint].transform.position && !done)
            {
                StartCoroutine(Wait());
            }
        }

        if (rotate && rb2d.GetComponent<CircleCollider2D>().enabled)
        {
            points[1].transform.Rotate(new Vector3(0, 0, speed * Time.deltaTime));

            rb2d.MovePosition(points[0].transform.position);

        }

    }

    /// <summary>
    /// Advances to the next point after the pause, wrapping to 0 after the last one.
    /// </summary>
    IEnumerator Wait()
    {
        done = true;
        yield return new WaitForSeconds(wait);
        targetPoint++;
        if (targetPoint >= points.Count)
        {
            targetPoint = 0;
        }
        done = false;
    }
}
