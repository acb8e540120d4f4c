/*
 * Runs a timed vanish for a pooled object. After disTime it hides the trail, plays the disappear
 * animation and a quiet sound, and disables the collider. It then moves the object far off screen
 * and finally deactivates its parent. OnEnable re-enables the collider and clears Restart, so a
 * reused object can run the sequence again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Disappear : MonoBehaviour
{
    public Animator anim;
    public GameObject trail;
    public float disTime;
    private AudioSource audi01;
    public static float soundMultiplier;

    void PlaySound(AudioSource source, float pitch, float volume)
    {
        source.volume = volume * soundMultiplier;
        source.pitch = pitch;
        source.Play();
    }

    private void Start()
    {
        audi01 = GetComponent<AudioSource>();
        // This is a static field, so the last value read applies to the sounds of every instance.
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);

        StartCoroutine(Disapear());
    }

    private void OnEnable()
    {
        GetComponent<CircleCollider2D>().enabled = true;
        anim.SetBool("Restart", false);
        StartCoroutine(Disapear());
        StartCoroutine(ActivateTrail());
    }

    IEnumerator ActivateTrail()
    {
        yield return new WaitForFixedUpdate();
        trail.SetActive(true);
    }

    IEnumerator Disapear()
    {
        yield return new WaitForSeconds(disTime);
        trail.SetActive(false);
        anim.SetTrigger("Disapear");
        GetComponent<CircleCollider2D>().enabled = false;
        PlaySound(audi01, 1f, 0.1f);
        yield return new WaitForSeconds(0.5f);
        transform.position = new Vector3(-1000, -1000, 0);
        yield return new WaitForFixedUpdate();
        anim.SetBool("Restart", true);
        yield return new WaitForSeconds(0.3f);
        // Deactivating the parent also stops coroutines on this object, so the sequence ends here
        // until the next enable.
        transform.parent.gameObject.SetActive(false);
    }
}
