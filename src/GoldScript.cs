/*
 * A coin that resets its state each time it is enabled. It then checks the player's distance every
 * 0.05 s, first after 0.35 s, and once the player is within chaseDistance, FixedUpdate moves it
 * toward the player. Touching the player credits value once to the run counter and to saved gold,
 * updates the gold label, plays a sound and hides the parent after 0.2 s. A Hole contact blocks
 * the distance trigger and starts the chase after 0.6 s instead; a HolePit contact hides the coin
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GoldScript : MonoBehaviour
{
	public int value;

	private DataScript data;
    private Text goldText;
    private Animator goldTextAnim;

	public Animator anim;

	public bool chase;
	private float chaseSpeed;

	private bool hole;
	private bool got;

	private AudioSource audi;

	void PlaySound(AudioSource source, float pitch, float volume)
	{
		// The sound plays only when the coin is between 7 units below and 10 units above the
		// camera. Volume is scaled by the shared soundMultiplier, which Start loads from
		// VolumeSound (default 1).
		if (transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y)
		{
			if (transform.position.y > (cam.transform.position + new Vector3(0, -7, 0)).y)
			{
				source.volume = volume * soundMultiplier;
				source.pitch = pitch;
				source.Play();
			}
		}
	}

	private GameObject cam;

	private HighScore scoreScript;

	public float chaseDistance;

	public static float soundMultiplier;

	void Start()
	{
		// Zeroes the parent's local z and keeps its x and y.
		transform.parent.localPosition = new Vector3(transform.parent.localPosition.x, transform.parent.localPosition.y, 0);

		scoreScript = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();
		cam = GameObject.FindGameObjectWithTag("MainCamera");
		soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);

		audi = GetComponent<AudioSource>();
	}

    // Use this for initialization
    void OnEnable()
	{
		// A chaseDistance left at 0 becomes 1.7.
		if (chaseDistance == 0)
        {
			chaseDistance = 1.7f;
        }
		chaseSpeed = 0.3f;
		chase = false;
		hole = false;
		got = false;


        // The lookups run only on the first enable; later enables reuse the cached references.
        if (data == null)
        {
			data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
			goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
			goldTextAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
		}
		// Puts the coin back at its parent's origin on every enable.
		transform.localPosition = new Vector3(0,0,0);

		StartCoroutine(CloseEnough(0.35f));
	}

	void OnTriggerEnter2D(Collider2D coll)
	{
		if (coll.tag == "Player")
		{
            // got stops a second credit if the trigger fires again before Disappear hides the
            // parent.
            if (got == false)
			{
				got = true;

				scoreScript.CoinsCollected += value;
				data.EarnGold(value);
				goldText.text = data.Gold.ToString();
				goldTextAnim.SetTrigger("Pulse");

				StartCoroutine(Disappear());
			}
		}
		if (coll.tag == "Hole")
		{
			hole = true;
			StartCoroutine(OnHole());
		}
		if(coll.tag == "HolePit")
        {
			transform.parent.gameObject.SetActive(false);
        }
	}

	IEnumerator Disappear()
	{
		PlaySound(audi, Random.Range(0.85f, 1.1f), 0.6f);
        anim.SetTrigger("Disapear");
        yield return new WaitForSeconds(0.2f);
        transform.parent.gameObject.SetActive(false);
		chase = false;
	}

	IEnumerator OnHole()
	{
		yield return new WaitForSeconds(0.6f);
		chase = true;
		chaseSpeed = 0.3f;
	}

	/// <summary>
	/// Uses the same delayed chase as a hole, but leaves hole false.
	/// </summary>
	public void OnSquish()
    {
		StartCoroutine(OnHole());
    }

	IEnumerator CloseEnough(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Chase starts only if the player is within chaseDistance and no Hole was hit. Otherwise a
        // new coroutine checks again 0.05 s later.
        if (Vector2.Distance(transform.position, PlayerScript._PlayerInstance.transform.position) < chaseDistance && hole == false)
        {
            chase = true;
			yield break;
        }
        StartCoroutine(CloseEnough(0.05f));
    }

    void FixedUpdate()
    {
        if (chase == true)
        {
            // The step per fixed update is chaseSpeed plus the frame time. With a 0.02 s fixed
            // step that is 0.3 + 0.02 = 0.32 units.
            transform.position = Vector3.MoveTowards(transform.position, PlayerScript._PlayerInstance.transform.position, chaseSpeed + Time.deltaTime);
        }
		
    }
}
