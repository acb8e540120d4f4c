/*
 * Moves toward target by at most 0.15 units per physics step, and does nothing without a target.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour {
	public GameObject target;
	
	void Start () {
		
	}
	
	void FixedUpdate () {
		if(target != null) {
			transform.position = Vector3.MoveTowards(transform.position, target.transform.position, 0.15f);
		}
	}
}
