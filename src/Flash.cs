/*
 * Collects this object plus every descendant up to great-grandchildren that has a SpriteRenderer.
 * Flashing sets _FlashAmount to 1 on each collected material, waits wait seconds, then sets it
 * back to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Flash : MonoBehaviour {
	public List<GameObject> Sprites;
	public float wait;
	public bool UI;

	void Start () {
		// Any inspector value for wait is replaced with 0.1 seconds here.
		wait = 0.1f;
		// The root is added without a renderer check, so it needs a SpriteRenderer for Flashing
		// and the UI loop.
		Sprites.Add(transform.gameObject);
		for (int k = 0; k < transform.childCount;k++) {
			if(transform.GetChild(k).GetComponent<SpriteRenderer>() != null) {
				Sprites.Add(transform.GetChild(k).gameObject);
				}
		if(transform.GetChild(k).childCount >0) {
		
			for(int j = 0; j < transform.GetChild(k).childCount;j++) {
		// Grandchildren and lower are added only with a SpriteRenderer, like the children.
		if(transform.GetChild(k).GetChild(j).GetComponent<SpriteRenderer>() != null)
		Sprites.Add(transform.GetChild(k).GetChild(j).gameObject);
	if(transform.GetChild(k).GetChild(j).childCount >0) {
		for(int i = 0; i < transform.GetChild(k).GetChild(j).childCount;i++) {
			if(transform.GetChild(k).GetChild(j).GetChild(i).GetComponent<SpriteRenderer>() != null)
			Sprites.Add(transform.GetChild(k).GetChild(j).GetChild(i).gameObject);
		}
	}
		}
	}
	}
	// In UI mode, every collected renderer is reset to sorting order 0.
	if (UI) {
	for (int l = 0; l < Sprites.Count; l++) {
					Sprites[l].GetComponent<SpriteRenderer>().sortingOrder = 0;
				}
	}
	}
	public IEnumerator Flashing () {
	for (int k = 0; k < Sprites.Count; k++) {
					// Because material returns a per-renderer instance, the flash affects only
					// these sprites.
					Sprites[k].GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount",1f);
				}
	yield return new WaitForSeconds(wait);
	for (int k = 0; k < Sprites.Count; k++) {
					Sprites[k].GetComponent<SpriteRenderer>().material.SetFloat("_FlashAmount",0f);
				}
	}
	void Update () {
		// Pressing T triggers a flash.
		if (Input.GetKeyDown("t")) {
		StartCoroutine(Flashing());
		}
	}
}
