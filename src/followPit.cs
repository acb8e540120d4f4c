/*
 * Eases 5% of the gap toward PIT each physics step. This happens always when revive is set,
 * otherwise only while below PIT and the player isn't falling.
 */
using UnityEngine;

public class followPit : MonoBehaviour {
	public GameObject PIT;
	public bool revive;
	
	void Start () {
		
	}
	
	void FixedUpdate () {
		if(revive) {
		transform.position = Vector3.Lerp(transform.position, PIT.transform.position, 0.05f);
		}
		else if(transform.position.y < PIT.transform.position.y && !PlayerScript.Instance.fall) {
			transform.position = Vector3.Lerp(transform.position, PIT.transform.position, 0.05f);
		}
	}
}
