/*
 * Runs the end-of-tower reward chest. On start it parks the pit and clock, sets the diamond price
 * from the medal, picks a gold or diamond reward, and reports the tower achievement. The first
 * collision moves the chest to a spot above the camera and shows the glows. After half a second,
 * taps are accepted: the first two shake the chest, and the third opens it, reveals the reward and
 * the final UI, and pays out gold. Update drives both the tap counting and the easing toward
 * chestTarget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class FinalChest : MonoBehaviour {
	/// <summary>
	/// duration is the shake length in seconds, and magnitude is the largest offset on each axis.
	/// </summary>
	public float duration = 1f;
	public float magnitude = 1f;
    public Text RewardValueText;
    public List<GameObject> Rewards;

	public GameObject GoldIcon;
    public List<int> GoldrewardValues;
    public List<GameObject> GoldObj;
    public GameObject DiamondIcon;
    public List<int> DiamondrewardValues;
    public List<GameObject> DiamondObj;

    /// <summary>
    /// rewardnumb selects gold (0) or diamonds (1), and rewardchosen is the tier index from 0 to 2
    /// into the matching value and object lists.
    /// </summary>
    private float rewardRarity;
    private float rewardChoice;
    public int rewardchosen;
    private int rewardnumb;

    public int level;
	public GameObject reward;
	public GameObject grad;
	public GameObject glow01;
	public GameObject glow02;
	public GameObject glow03;
	public GameObject cam;
	private Vector3 chestTarget;
	private bool chestReady;
	/// <summary>
	/// Counts taps from 0 to 3, and the third tap opens the chest.
	/// </summary>
	private int numberRumble;
    private bool gothere;
    private int numbertriesFinal;
    private DataScript data;
    /// <summary>
    /// Makes only the first collision end the level.
    /// </summary>
    private bool collided;
	private AudioSource audi;
	public AudioClip collide;
	public AudioClip tap;
	public AudioClip Open;
	public AudioClip Spring;
	private float soundMultiplier;
    private int DiamondValue;
    private reset SaveScript;
    private GameObject diamondButton;

	void Start () {
		audi = GetComponent<AudioSource>();
		// The stored integer volume setting, 1 by default, scales every clip played here.
		soundMultiplier = PlayerPrefs.GetInt("VolumeSound",1);
		cam = GameObject.FindGameObjectWithTag("MainCamera");
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        SaveScript = GameObject.FindGameObjectWithTag("Respawn").GetComponent<reset>();
        GameObject.FindGameObjectWithTag("Pit").GetComponent<MovingPIT>().enabled = false;
        GameObject.FindGameObjectWithTag("Pit").transform.position = new Vector3(0f, -9f, 0f);
        GameObject.FindGameObjectWithTag("Clock").GetComponent<ClockScript>().enabled = false;
        GameObject.FindGameObjectWithTag("Clock").GetComponent<ClockScript>().pitSpeed = 0f;
        GameObject.FindGameObjectWithTag("Respawn").GetComponent<reset>().level = level;
		// Plays one randomly chosen interlude clip once in place of the ambient loop.
		GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>().clip = GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>().Interlude[Random.Range(0, GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioAmbiance>().Interlude.Count)]; 
        GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>().loop = false;
        GameObject.FindGameObjectWithTag("AudioAmbiance").GetComponent<AudioSource>().Play();
        diamondButton = GameObject.FindGameObjectWithTag("FinalLevelUI").transform.GetChild(0).transform.GetChild(2).gameObject;
        // A Medal of 0 sets the diamond price to 10, a Medal of 1 sets it to 50, and a Medal of 2
        // or more sets it to 100. A negative Medal matches no branch and leaves both prices
        // unchanged.
        if(data.Medal == 0) {
            DiamondValue = 10;
            SaveScript.DiamondValue = 10;
        }
        else if(data.Medal == 1) {
            DiamondValue = 50;
            SaveScript.DiamondValue = 50;
        }
        else if (data.Medal >=2) {
            DiamondValue = 100;
            SaveScript.DiamondValue = 100;
        }

        diamondButton.transform.GetChild(0).GetComponent<Text>().text = DiamondValue.ToString();

        // Tower 4 makes the diamond option free: price 0, a FREE label, the icon and the other
        // button hidden, and the diamond button moved.
        if(PlayerPrefs.GetInt("Tower") == 4) {
            DiamondValue = 0;
            SaveScript.DiamondValue = DiamondValue;
            diamondButton.transform.GetChild(0).GetComponent<Text>().text = "FREE";
            diamondButton.transform.GetChild(0).localPosition = new Vector3(4.2f, -9.3f, 0f);
            diamondButton.transform.GetChild(1).gameObject.SetActive(false);
            GameObject.FindGameObjectWithTag("FinalLevelUI").transform.GetChild(0).transform.GetChild(1).gameObject.SetActive(false);
            diamondButton.transform.localPosition = new Vector3(0, -340, 0);

        }
		SelectReward();

        // Tower indices 0 to 4 each report one completion achievement, and any other value reports
        // nothing.
        if (PlayerPrefs.GetInt("Tower") == 0)
        {
            ReportAchievements("Prairie_Tower_Completed");
        }
        else if (PlayerPrefs.GetInt("Tower") == 1)
        {
            ReportAchievements("Forest_Tower_Completed");
        }
        else if (PlayerPrefs.GetInt("Tower") == 2)
        {
            ReportAchievements("Desert_Tower_Completed");
        }
        else if (PlayerPrefs.GetInt("Tower") == 3)
        {
            ReportAchievements("Night_Tower_Completed");
        }
        else if (PlayerPrefs.GetInt("Tower") == 4)
        {
            ReportAchievements("Cloud_Tower_Completed");
        }

    }

    /// <summary>
    /// Waits 0.1 seconds, then stops the gameplay recording only if one is running.
    /// </summary>
    IEnumerator StopRecord() {
		yield return new WaitForSeconds(0.1f);
		if(Everyplay.IsRecording()){ 
			Everyplay.StopRecording();
		}
	} 
	private void PlaySound(AudioClip sound) {
        audi.volume *= soundMultiplier;
        audi.clip = sound;
		audi.Play();
    }

    /// <summary>
    /// The player is stopped and has its collider and PlayerScript disabled, so it cannot move or
    /// hit anything again.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll) {
        if (!collided) {
            collided = true;
        PlaySound(collide);
        StartCoroutine("EndLevel");
		if(coll.transform.tag == "Player") {
        coll.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        coll.transform.GetComponent<CircleCollider2D>().enabled = false;
        coll.transform.GetComponent<PlayerScript>().enabled = false;
        }

        StartCoroutine(EndLevel());
        }
    }

    void ReportAchievements(string achievementName)
    {
        // Reports full progress only when the local user is signed in, and the result is only
        // logged.
        if (Social.localUser.authenticated)
        {
            Social.ReportProgress(achievementName, 100.0f, (bool result) => {
                if (result)
                {
                    //showing message while achieved
                    Debug.Log("Reported achievement");
                }
                else
                {
                    //showing message if not achieved
                    Debug.Log("Failed to report achievement");
                }
            });
        }
    }

    /// <summary>
    /// Adds the gold through data, then shows the new total and pulses its panel.
    /// </summary>
    void GiveGold (int gold) {
        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator goldAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();

        data.EarnGold(gold);

        goldText.text = data.Gold.ToString();
        goldAnim.SetTrigger("Pulse");
    }
	
	private IEnumerator EndLevel() {
		// Moving the sprite to the UI sorting layer draws the chest over the scene.
		transform.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "UI";
		// The target is 2.5 units above the camera and 1 unit further along z.
		chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 2.5f, cam.transform.position.z + 1f);
		grad.SetActive(true);
		glow01.SetActive(true);
		glow02.SetActive(true);
		glow03.SetActive(true);
        StartCoroutine(Timer());
        gothere = true;
        yield return null;
	}
	
	/// <summary>
	/// After 0.5 seconds, glows 1 and 2 are unparented so they stay where they are, and taps become
	/// accepted.
	/// </summary>
	private IEnumerator Timer() {
		yield return new WaitForSeconds(0.5f);
		glow01.transform.parent = null;
		glow02.transform.parent = null;
		chestReady = true;
	} 
	
	/// <summary>
	/// A rewardChoice above 0.33 gives gold, and anything else gives diamonds. For the tier, a
	/// rewardRarity above 0.95 gives 2, above 0.7 gives 1, and anything else gives 0. For example,
	/// choice 0.5 with rarity 0.8 gives gold tier 1.
	/// </summary>
	private void SelectReward() {
        rewardChoice = Random.value;
        rewardRarity = Random.value;
        // The first completed tower forces choice 0 and rarity 1, which gives diamond tier 2. The
        // flag is saved so this happens once.
        if (!data.FirstCompletedTower) {
            rewardChoice = 0f;
            rewardRarity = 1f;
            data.FirstCompletedTower = true;
            data.Save();
        }
        if (rewardChoice > 0.33f) {
            rewardnumb = 0;
            if (rewardRarity > 0.95f) {
                rewardchosen = 2;
            }
            else if (rewardRarity > 0.7f) {
                rewardchosen = 1;
            }
            else {
                rewardchosen = 0;
            }
    
            RewardValueText.text = "x" + GoldrewardValues[rewardchosen].ToString();
            GoldObj[rewardchosen].SetActive(true);

            // Gold values of 100 or more move the icon 0.08 units left.
            if (GoldrewardValues[rewardchosen] >= 100) {
                GoldIcon.transform.position = GoldIcon.transform.position - new Vector3(0.08f, 0f, 0f);
            }
        }
        else {
            rewardnumb = 1;
            if (rewardRarity > 0.95f) {
                rewardchosen = 2;
            }
            else if (rewardRarity > 0.7f) {
                rewardchosen = 1;
            }
            else {
                rewardchosen = 0;
            }
            
            RewardValueText.text = "x" + DiamondrewardValues[rewardchosen].ToString();
            DiamondObj[rewardchosen].SetActive(true);

            // Diamond values of 10 or more move the icon 0.08 units left.
            if (DiamondrewardValues[rewardchosen] >= 10) {
                DiamondIcon.transform.position = DiamondIcon.transform.position - new Vector3(0.08f, 0f, 0f);
            }
        }
        Rewards[rewardnumb].SetActive(true);
	}
	
	private IEnumerator Rumble() {
		// Update raises the count before starting this coroutine, and the check runs before the
		// first yield, so the third tap takes this branch.
		if(numberRumble == 3) {
		    transform.GetChild(0).GetComponent<Animator>().SetTrigger("Open");
		    PlaySound(Open);
            yield return new WaitForSeconds(0.5f);
		    transform.GetChild(2).gameObject.SetActive(true);
		    cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);

            yield return new WaitForSeconds(0.1f);
		    reward.SetActive(true);
            yield return new WaitForSeconds(1f);
		    // Shows the final UI one second after the reward appears, and Tower 4 also shows a
		    // second panel.
		    GameObject.FindGameObjectWithTag("FinalLevelUI").transform.GetChild(0).gameObject.SetActive(true);
            if(PlayerPrefs.GetInt("Tower") == 4) {
                GameObject.FindGameObjectWithTag("FinalLevelUI").transform.GetChild(1).gameObject.SetActive(true);
            }
            if (rewardnumb == 0) {
                GiveGold(GoldrewardValues[rewardchosen]);
            }
            else if(rewardnumb == 1) {
            }
        }
		else {
			PlaySound(tap);
			float elapsed = 0.0f;
			Vector3 shakeCentre = chestTarget;
			
			while (elapsed < duration) {
			elapsed += Time.deltaTime;          
			
			float percentComplete = elapsed / duration;         
			// The damper stays at 1 for the first 75% of the shake, then falls linearly to 0. For
			// example, at 87.5% it is 1 - (3.5 - 3) = 0.5, and at 100% it is 0.
			float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);
	
			// Each frame picks a random offset in the range -1 to 1 on each axis around
			// chestTarget.
			float x = Random.value * 2.0f - 1.0f;
			float y = Random.value * 2.0f - 1.0f;
			x *= magnitude * damper;
			y *= magnitude * damper;
	
			transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);
	
			yield return null;
			}
		// After shaking, the chest waits 0.3 seconds and snaps back to the target.
		yield return new WaitForSeconds(0.3f);
		transform.position = chestTarget;

		}
	}
		
	void Update () {
		// Taps count only after Timer has set chestReady, and no more than three are counted.
		if(Input.GetMouseButtonDown(0) && chestReady && numberRumble < 3) {
			numberRumble ++;
			StartCoroutine(Rumble());
			}
		// Each frame the chest covers 10% of the remaining distance and scale toward the target.
		// It stops once its position or its 2x scale reaches the goal.
		if(transform.position != chestTarget && transform.localScale != new Vector3(2f,2f,1f) && gothere) {
			transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(2f,2f,1f), 0.1f);
			transform.position = Vector3.Lerp(transform.position, chestTarget, 0.1f);
		}
	}
}
