/*
 * Fires the Blinking animation trigger at random intervals of three to ten seconds. When a Cactus
 * is linked, blinking is skipped while it has fallen or has no health left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EyeScript : MonoBehaviour {

	public bool EyeThing;
	public Animator anim;
	private Cactus cactusScript;
    void OnEnable () {
		if(!EyeThing && cactusScript == null) {
			// Eyes without EyeThing read their Cactus from the second child of their grandparent.
			cactusScript = transform.parent.parent.GetChild(1).GetComponent<Cactus>();
		}
		anim = GetComponent<Animator>();
        StartCoroutine("EyeBlink");
    }
	private IEnumerator EyeBlink() { 
		if(cactusScript != null) {
			if(!cactusScript.fall && cactusScript.health > 0 ) {
				 anim.SetTrigger("Blinking");
			} 
		}
		else {
			anim.SetTrigger("Blinking");
		}
		// Each run waits, then starts a fresh copy of itself, so blinking continues until the
		// object is disabled.
		yield return new WaitForSeconds(Random.Range(3f,10f));
		 StartCoroutine("EyeBlink");
	}
}
