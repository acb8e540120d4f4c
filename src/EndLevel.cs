/*
 * Runs the end-of-floor chest. When the player hits it, the player, pit and clock are frozen, the
 * chest grows toward a spot near the camera, opens, and shows a reward. After the reward appears,
 * a tap outside uiMask pays the gold and slides the reward away. CoReset then advances and saves
 * the level, reports it to analytics and hands control to OverGame. Start must run first, since
 * the collision handler and Update use the camera, pit, clock and animators it finds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Facebook.Unity;

public class EndLevel : MonoBehaviour
{
    public List<GameObject> Rewards;
    public List<Sprite> SpriteChest;
    public GameObject GoldIcon;
    public List<int> GoldrewardValues;
    public List<GameObject> GoldObj;
    public GameObject DiamondIcon;
    public List<int> DiamondrewardValues;
    public List<GameObject> DiamondObj;
    public GameObject HeartIcon;
    public GameObject HeartShieldIcon;
    public List<int> HeartrewardValues;
    public List<GameObject> HeartObj;
    public List<int> TempHeartrewardValues;
    public List<GameObject> TempHeartObj;
    private float rewardRarity;
    private float rewardChoice;
    public int rewardchosen;
    private int rewardnumb;
    private bool lastfloor;
    private int goldReward;
    public Text RewardValueText;
    public GameObject playerSpot;
    public GameObject hole;
    private Camera cam;
    private GameObject pit;
    private GameObject clock;
    private Animator anim;
    private Animator animChest;
    private GameObject reward;
    public LayerMask uiMask;
    private int continueUsed;
    private DataScript data;
    private int lvl;
    public GameObject grad;
    private Vector3 chestTarget;
    /// <summary>
    /// Setting gothere starts the chest's move toward chestTarget and stops the depth tracking in
    /// Update.
    /// </summary>
    private bool gothere;
    private bool moveSide;
    /// <summary>
    /// rewardGot is true only from the end of the opening sequence until the continue tap.
    /// </summary>
    private bool rewardGot;
    /// <summary>
    /// Counts requests to open. Rumble opens the chest when this is exactly 1 and ignores later
    /// calls.
    /// </summary>
    private int numberRumble;
    /// <summary>
    /// duration is the shake length in seconds, and magnitude is its largest offset in world units.
    /// </summary>
    private float duration = 0.2f;
    private float magnitude = 0.15f;
    private bool chestReady;
    private AudioSource audi;
    public AudioClip collide;
    public AudioClip tap;
    public AudioClip Open;
    public AudioClip Spring;
    private float soundMultiplier;
    private HighScore highscoreScript;

    private void Start()
    {
        audi = GetComponent<AudioSource>();
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        pit = GameObject.FindGameObjectWithTag("Pit");
        highscoreScript = GameObject.FindGameObjectWithTag("Generation").GetComponent<HighScore>();

        anim = transform.parent.GetComponent<Animator>();
        animChest = transform.GetChild(0).GetComponent<Animator>();
        clock = GameObject.FindGameObjectWithTag("Clock");
        reward = transform.GetChild(3).gameObject;
        lvl = PlayerPrefs.GetInt("Level");
        // Stays off until CoReset enables it to play Bounce.
        anim.enabled = false;
    }

    void PlaySound(AudioClip sound)
    {
        audi.volume *= soundMultiplier;
        audi.clip = sound;
        audi.Play();
    }

    void GiveGold(int gold)
    {
        Text goldText = GameObject.FindGameObjectWithTag("Gold").GetComponent<Text>();
        Animator goldsAnim = GameObject.FindGameObjectWithTag("Gold").transform.parent.GetComponent<Animator>();
        data.EarnGold(gold);
        goldText.text = data.Gold.ToString();
        goldsAnim.SetTrigger("Pulse");
    }

    void RestoreHealth(int health)
    {
        GameObject.FindGameObjectWithTag("HeartPlayer").GetComponent<HealthScript>().RestoreHearts(health);
    }


    void AddTempHeart(int hearts)
    {
        GameObject.FindGameObjectWithTag("HeartPlayer").GetComponent<HealthScript>().AddTempHeart(hearts);
        PlayerPrefs.SetInt("HealthTemp", hearts);
    }

    void SelectReward()
    {
        Rewards[rewardnumb].SetActive(true);
    }



    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.transform.tag == "Player")
        {
            PlaySound(collide);
            // The integer overload excludes the upper bound, so the reward is 30 to 59 gold.
            goldReward = Random.Range(30, 60);
            RewardValueText.text = "x" + goldReward;
            // The player's parent now rides under playerSpot. Its body is stopped and made
            // kinematic, its collider and script are disabled, it is marked invincible, and two of
            // its child objects are hidden.
            coll.transform.parent.SetParent(playerSpot.transform);
            transform.GetChild(0).GetComponent<SpriteRenderer>().sortingLayerName = "UI";
            coll.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
            coll.transform.GetComponent<Rigidbody2D>().isKinematic = true;
            coll.transform.GetComponent<CircleCollider2D>().enabled = false;
            coll.transform.GetComponent<PlayerScript>().enabled = false;
            coll.transform.GetComponent<PlayerScript>().invicible = true;
            coll.transform.parent.GetChild(0).GetChild(1).gameObject.SetActive(false);
            coll.transform.parent.GetChild(0).GetChild(2).gameObject.SetActive(false);
            // Disabling the chest's own collider keeps this handler from running twice. The pit is
            // moved 10 units down and stopped, and the clock is stopped and disabled.
            GetComponent<CircleCollider2D>().enabled = false;
            pit.GetComponent<MovingPIT>().enabled = false;
            pit.transform.position = new Vector3(pit.transform.position.x, pit.transform.position.y - 10, pit.transform.position.z);
            clock.GetComponent<ClockScript>().StopTimer();
            clock.GetComponent<ClockScript>().enabled = false;
            StartCoroutine(FloorChest());

        }
    }

    IEnumerator FloorChest()
    {
        // The target is one unit above the camera and one unit further along z.
        chestTarget = new Vector3(cam.transform.position.x, cam.transform.position.y + 1f, cam.transform.position.z + 1f);
        transform.GetChild(1).gameObject.SetActive(true);
        grad.SetActive(true);
        gothere = true;
        chestReady = true;
        yield return new WaitForSeconds(0.1f);
        // Sets numberRumble to 1 and opens the chest. If a tap during the 0.1 s wait already did
        // this, this call sees 2 and Rumble returns at once, so the chest opens only once either
        // way.
        numberRumble++;
        StartCoroutine(Rumble());
    }

    void AnalyticEndFloor()
    {
        ClockScript time = GameObject.FindGameObjectWithTag("Clock").GetComponent<ClockScript>();
        if (PlayerPrefs.GetInt("Continue") > 0)
        {
            continueUsed = 100;
        }
    }

    void SendLevelCompleted(int level)
    {
        string name = "Level_Completed";

        var parameters = new Dictionary<string, object>();
        parameters.Add("Level", level);

        // Send analytics using Unity Analytics.
        Analytics.CustomEvent(name, parameters);

        // Send analytics using Facebook Analytics.
        if (FB.IsInitialized)
        {
            FB.LogAppEvent(name, parameters: parameters);
        }
    }

    void Reset()
    {
        StartCoroutine(CoReset());
    }

    IEnumerator CoReset()
    {
        // The level advances in both DataScript and PlayerPrefs and is saved before the one-frame
        // wait and the photo. The analytics event carries the new level number.
        data.level += 1;
        PlayerPrefs.SetInt("Level", PlayerPrefs.GetInt("Level") + 1);
        data.CurrentScore = highscoreScript.scoreDisplay;
        SendLevelCompleted(data.level);
        data.Save(); 
        yield return null;
        PlayerScript.Instance.getPhoto();
        anim.enabled = true;
        anim.SetTrigger("Bounce");
        PlaySound(Spring);
        // Enables the hole's collider and flags OverGame as levelCompleted before enabling it.
        hole.GetComponent<PolygonCollider2D>().enabled = true;
        GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().levelCompleted = true;
        GameObject.FindGameObjectWithTag("GameOver").GetComponent<OverGame>().enabled = true;
    }

    private IEnumerator GoUp()
    {
        // Only reward index 0 pays out goldReward here.
        if (rewardnumb == 0)
        {
            GiveGold(goldReward);
        }
        grad.GetComponent<OpacityUp>().Opa();
        moveSide = true;
        yield return new WaitForSeconds(0.2f);
        // Reset runs after the reward has slid for 0.2 s.
        Reset();
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (rewardGot)
            {
                // A tap counts as continue only when a short ray from the tap point hits nothing
                // on uiMask. Clearing rewardGot makes GoUp run once.
                RaycastHit2D hitUp = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.right, 0.1f, uiMask);
                if (!hitUp)
                {
                    rewardGot = false;
                    StartCoroutine(GoUp());
                }
            }
        }

        // Until the chest starts moving, its z follows its viewport y: 0 at the bottom edge of the
        // screen and 1 at the top.
        if (transform.position != new Vector3(transform.position.x, transform.position.y, cam.WorldToViewportPoint(transform.position).y) && !gothere)
        {
            transform.position = new Vector3(transform.position.x, transform.position.y, cam.WorldToViewportPoint(transform.position).y);
        }

        if (moveSide)
        {
            // Lerping 10% toward a point 5 units to the right moves the reward a constant 0.5
            // units right each frame.
            reward.transform.position = Vector3.Lerp(reward.transform.position, reward.transform.position + (Vector3.right * 5f), 0.1f);
        }

        if(Input.GetMouseButtonDown(0))
        {
            // Taps start Rumble only while numberRumble is 0, so after the chest has opened they
            // do nothing here.
            if(chestReady)
            {
                if (numberRumble < 1)
                {
                    numberRumble++;
                    StartCoroutine(Rumble());
                }
            }
        }

        // Each frame the chest covers 10% of the remaining gap to chestTarget and to scale (2, 2,
        // 1). It stops once either value matches.
        if (transform.position != chestTarget)
        {
            if (transform.localScale != new Vector3(2f, 2f, 1f))
            {
                if (gothere)
                {
                    transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(2f, 2f, 1f), 0.1f);
                    transform.position = Vector3.Lerp(transform.position, chestTarget, 0.1f);
                }
            }
        }
    }

    IEnumerator Rumble()
    {
        // There are three cases: 1 opens the chest, a value above 1 returns at once, and 0 or less
        // shakes the chest around chestTarget.
        if (numberRumble == 1)
        {
            animChest.SetTrigger("Open");
            PlaySound(Open);
            yield return new WaitForSeconds(0.5f);
            transform.GetChild(2).gameObject.SetActive(true);
            transform.GetChild(1).gameObject.SetActive(false);
            cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);
            yield return new WaitForSeconds(0.1f);
            reward.SetActive(true);
            yield return new WaitForSeconds(0.3f);
            // Opening order: the Open animation and sound play first. After 0.5 s child 2 replaces
            // child 1 with a camera shake, after 0.1 s more the reward appears, and 0.3 s later
            // taps can continue.
            rewardGot = true;
        }
        else if (numberRumble > 1)
        {
            yield break;
        }
        else
        {
            PlaySound(tap);
            float elapsed = 0.0f;
            Vector3 shakeCentre = chestTarget;

            while (elapsed < duration)
            {

                elapsed += Time.deltaTime;

                float percentComplete = elapsed / duration;
                // The damper stays at 1 for the first 75% of the shake, then falls linearly to 0.
                // At 90% done it is 1 - (3.6 - 3) = 0.4, so offsets are at most 0.06 units.
                float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

                float x = Random.value * 2.0f - 1.0f;
                float y = Random.value * 2.0f - 1.0f;
                x *= magnitude * damper;
                y *= magnitude * damper;

                transform.position = new Vector3(shakeCentre.x + x, shakeCentre.y + y, shakeCentre.z);

                yield return null;
            }
            yield return new WaitForSeconds(0.3f);
            // After a 0.3 s pause the chest snaps back exactly to chestTarget.
            transform.position = chestTarget;
        }   
    }
}
