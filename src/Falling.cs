/*
 * Detects when an object drops into a hole using two sibling Falling colliders. Each one sets
 * touching when it enters a Hole or HolePit trigger. When both touch, the parent's followBall
 * starts the fall and records the hole.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Falling : MonoBehaviour {
	public GameObject other;
	public bool touching;
	public bool done;
	private bool init;
	private bool pit;
	
	void Start () {
		
	}
		void OnDisable() {
	touching = false;
	done = false;
	init = false;
}
	void OnEnable() {
	touching = false;
	done = false;
	StartCoroutine(Initialize());
}
	
	IEnumerator Initialize() {
		// Trigger entries during the first 0.1 seconds after enabling do not count as touching.
		yield return new WaitForSeconds(0.1f);
		init = true;
	}
	
void OnTriggerEnter2D(Collider2D coll) {
	if(coll.tag == "Hole" || coll.tag == "HolePit") {
	if(!done && init) {
	touching = true;
		}
	}
	// The partner collider must also touch, and done makes the fall fire only once per enable.
	if(other.GetComponent<Falling>().touching && !done) {
	if(coll.transform.tag == "Hole" || coll.transform.tag == "HolePit") {
		pit = coll.transform.tag == "HolePit";
		transform.parent.GetComponent<followBall>().Falling(pit);
		transform.parent.GetComponent<followBall>().hole = coll.transform.gameObject;
		done = true;
		}
	}
}
	
	void OnTriggerExit2D(Collider2D coll) {
		if(coll.tag == "Hole" || coll.tag == "HolePit") {
		touching = false;
		}
	}
}
