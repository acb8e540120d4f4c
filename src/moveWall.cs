/*
 * Once a second, lifts the wall 600 units whenever the player is more than 200 units above it.
 */
using UnityEngine;
using System.Collections;

public class moveWall : MonoBehaviour {

	void Start () 
	{
        StartCoroutine(moveIT());

    }

    IEnumerator moveIT()
    {
        if(PlayerScript._PlayerInstance.transform.position.y - transform.position.y > 200)
        {
            transform.position += new Vector3(0, 600, 0);
        }

        yield return new WaitForSeconds(1);

        StartCoroutine(moveIT());
    }
	
}
