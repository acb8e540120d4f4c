/*
 * Keeps a sprite object on its ball's x and y every physics step and flips its first child to face
 * the ball's horizontal direction. Falling, called once both hole colliders touch, switches z to
 * the hole's depth. It then hands the fall to the ball's player, enemy or prop script according to
 * this object's tag and disables the ball's collider.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class followBall : MonoBehaviour {

	public GameObject ball;
	public GameObject hole;
	public bool DontTurn;
	public bool fall;
	private Camera cam;
	
	// Use this for initialization
	void Start () {
		cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
		// z is set from this object's own viewport height, so sprites lower on screen get smaller
		// z. For example, viewport y 0.2 gives z 0.2.
		transform.position = new Vector3(ball.transform.position.x, ball.transform.position.y, cam.WorldToViewportPoint(transform.position).y);
	}
	void OnEnable() {
		fall = false;
	}

	void FixedUpdate () {
		
		if(!fall)
		{
				transform.position = new Vector3(ball.transform.position.x, ball.transform.position.y, cam.WorldToViewportPoint(transform.position).y);
		}
		else if (transform.position != ball.transform.position && fall == true)
		{
			transform.position = new Vector3(ball.transform.position.x, ball.transform.position.y, hole.transform.position.z);
		}
		// Speeds between -0.7 and 0.7 keep the current facing. lossyScale is checked so that flips
		// from parents also count.
		if(!DontTurn && ball.GetComponent<Rigidbody2D>() != null) {
			if(ball.GetComponent<Rigidbody2D>().velocity.x < -0.7f) {
				if(transform.GetChild(0).lossyScale.x > 0) {
					transform.GetChild(0).localScale = new Vector3(-transform.GetChild(0).localScale.x, transform.GetChild(0).localScale.y, 1);
				}
			}
			else if(ball.GetComponent<Rigidbody2D>().velocity.x > 0.7f) {
				if(transform.GetChild(0).lossyScale.x < 0) {
					transform.GetChild(0).localScale = new Vector3(-transform.GetChild(0).localScale.x, transform.GetChild(0).localScale.y, 1);
				}
			}
		}
	}
	public void Falling (bool pit) {
		StartCoroutine(FALLING());
		if(tag == "Character") {
			ball.GetComponent<PlayerScript>().Fall(pit);
			ball.GetComponent<CircleCollider2D>().enabled = false;
			}
		else if(tag == "EnemySprite") {
			if(pit){
			// Enemies set the pit flag without a null check, so falling enemies need DropLoot when
			// pit is true.
			ball.GetComponent<DropLoot>().Pit = true;
			}
			ball.GetComponent<EnemyScript>().Fall();
			ball.GetComponent<CircleCollider2D>().enabled = false;
			}
		else if(tag == "PropSprite") {
			if(pit && ball.GetComponent<DropLoot>()!=null){
			ball.GetComponent<DropLoot>().Pit = true;
			}
			ball.GetComponent<Cactus>().Fall();
			// Props disable whichever of a circle or box collider they have.
			if(ball.GetComponent<CircleCollider2D>() != null)
			ball.GetComponent<CircleCollider2D>().enabled = false;
			else if(ball.GetComponent<BoxCollider2D>() != null)
			ball.GetComponent<BoxCollider2D>().enabled = false;
			
		}
	}
	
	private IEnumerator FALLING() {
		// fall is set before the first yield, so the next FixedUpdate already uses the hole's z.
		fall = true;
		yield return null;
	}
}
