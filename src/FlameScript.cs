/*
 * The trap's state is held in Cactus.flame, which flameON updates after a delay so the hazard lags
 * the animation. Each loop starts its next step at the end, so it repeats until the object is
 * disabled. Sounds play only while the trap is near the camera vertically.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flame trap. Cactus.flame being true means the flame burns. flameStone spits fire along the
/// flames list, otherwise the flame grows and shrinks on a timer.
/// </summary>
public class FlameScript : MonoBehaviour {
public bool projectile;
public bool flameStone;
public LayerMask stoneLayers;
public bool flameMove;

public List<GameObject> flames;
public bool startUp;

public float timeUp;
public float timeDown;
public Animator anim;
bool restart;
private GameObject cam;

	private AudioSource audi01;
	private AudioSource audi02;
	public AudioClip audioFlameUp;
	public AudioClip audioFlameDown;
	public AudioClip FlameLoop;
	private GameObject genObj;
    /// <summary>
    /// soundMultiplier is static and shared by every flame. It is re-read from prefs whenever a new
    /// instance first enables.
    /// </summary>
    private static AudioSource gen;
public static float soundMultiplier;

	private void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume) {
		// Sound plays only when the trap lies between 7 units below and 10 units above the camera.
		if(transform.position.y < (cam.transform.position + new Vector3(0,10,0)).y) {
			if(transform.position.y > (cam.transform.position + new Vector3(0,-7,0)).y) {
				source.clip = sound;
				source.volume = volume * soundMultiplier;
				source.pitch = pitch;
				source.Play();
			}
		}
	}
	
	/// <summary>
	/// With restart set, ChangeSize only waits, so the flame stays big and Cactus.flame keeps its
	/// value until OnEnable clears restart.
	/// </summary>
	public void Restart () {
	restart = true;
	anim.SetBool("GoSmall", false);
	anim.SetBool("GoBig", true);
	}
	void OnEnable () {
		if(cam == null) {
			cam = GameObject.FindGameObjectWithTag("MainCamera");
			soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
			audi01 = GetComponent<AudioSource>();
			audi02 = transform.GetChild(0).GetComponent<AudioSource>();
		}
		restart = false;
		if(!flameStone) {
				// A flameMove trap without a stone starts no loop here.
				if(!flameMove) {
					if(startUp) {
					// startUp sets flame to false (off) so the first ChangeSize or Fire turns it
					// on, and the reverse.
					transform.GetComponent<Cactus>().flame = false;
					}
					else {
					transform.GetComponent<Cactus>().flame = true;
					}
				    StartCoroutine(ChangeSize());
				}
			}
			
		else {
			if(flameStone) {
				if(startUp) {
				transform.GetComponent<Cactus>().flame = false;
				}
				else {
				transform.GetComponent<Cactus>().flame = true;
				}
				Fire();
			}
		}
	}
	
    public void Fire() {
		// The activeSelf check prevents starting coroutines on an inactive object, where Unity
		// refuses them.
		if(transform.GetComponent<Cactus>().flame == false && gameObject.activeSelf) {
				StartCoroutine(SpitFire());
		}
		else if(gameObject.activeSelf) {
			StartCoroutine(StopFire());
		}
	}
	
	IEnumerator SpitFire () {
		anim.SetBool("Open", true);
		// Cactus.flame turns on 0.3 seconds after opening. Each flame lights 0.15 seconds after
		// the previous one, so three flames take 0.45 seconds, then a 1 second hold follows before
		// toggling.
		StartCoroutine(flameON(0.3f, true));
		int a = 0;
			while (a < flames.Count){
				PlaySound(audi01, audioFlameDown, 1f, 0.2f);
				flames[a].SetActive(true);
				yield return new WaitForSeconds(0.15f);
				a++;
			}
			audi02.volume = (0.05f) * soundMultiplier;
			yield return new WaitForSeconds(1f);
		Fire();
	}
	
	IEnumerator StopFire () {
		anim.SetBool("Open", false);
		// The hazard turns off almost at once, after 0.05 seconds, while the flames clear one by
		// one.
		StartCoroutine(flameON(0.05f, false));
		int a = 0;
			while (a < flames.Count){
				PlaySound(audi01, audioFlameDown, 1f, 0.2f);
				// Each flame is returned to its parent's origin before it is hidden.
				flames[a].transform.localPosition = Vector3.zero;
				flames[a].SetActive(false);
				yield return new WaitForSeconds(0.15f);
				a++;
			}
			audi02.volume = 0f;
			yield return new WaitForSeconds(1f);
		Fire();
	}
	
    IEnumerator ChangeSize () {
			// When neither branch runs because restart is set, the step waits timeUp.
			float wait = timeUp;
			if(transform.GetComponent<Cactus>().flame == true && !restart) {
		PlaySound(audi01, audioFlameDown, 1f, 0.2f);
		audi02.volume = 0f;
		anim.SetBool("GoBig", false);
		anim.SetBool("GoSmall", true);
		StartCoroutine(flameON(0f, false));
		wait = timeDown;
		}
		else if(!restart) {
		PlaySound(audi01, audioFlameUp, 1f, 0.2f);
		audi02.volume = (0.07f) * soundMultiplier;
		anim.SetBool("GoSmall", false);
		anim.SetBool("GoBig", true);
		StartCoroutine(flameON(0.3f, true));
		}
		// The flame stays up for timeUp and down for timeDown; a restart waits timeUp.
		yield return new WaitForSeconds(wait);
		StartCoroutine(ChangeSize());
    }
	
	IEnumerator flameON (float delay, bool on) {
		// A zero delay applies the value in the same frame with no yield.
		if(delay > 0)
		yield return new WaitForSeconds(delay);
		transform.GetComponent<Cactus>().flame = on;
	}
}
