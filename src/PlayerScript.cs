/*
 * Drives the player body in a 2D drag-and-release game: a one-finger drag sets aim and power, and
 * releasing launches the Rigidbody2D the opposite way. Collisions while the sword flag is up
 * damage enemies and props. Start finds the scene objects by tag and runs StartThrow, which lifts
 * the player and sets started; drag updates and releases are only handled once started is true.
 * Throw opens a clock turn, raises the sword and spawns a trail, then ends the turn when the body
 * slows. Fatal Damage, Fall and Squish stop the clock and enable OverGame, and Health and
 * HealthTemp are kept in PlayerPrefs between scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class PlayerScript : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so the last PlayerScript to wake replaces any earlier one in both static
    /// fields.
    /// </summary>
    static PlayerScript _instance;
    public static GameObject _PlayerInstance;

    public static PlayerScript Instance { get { return _instance; } }

    public LayerMask UImask;

    /// <summary>
    /// World-space x values at 15% and 85% of the viewport width, computed once in Start from the
    /// inner camera.
    /// </summary>
    float limitLeft;
    float limitRight;

    public float wait;
    bool turn;
    /// <summary>
    /// Handle of the running Throw coroutine, kept so a new release can stop the previous throw.
    /// </summary>
    Coroutine throwing;

    public Animator anim;
    public Flash flash;
    /// <summary>
    /// Start always resets this to 1, whatever the inspector holds.
    /// </summary>
    public int healthStart = 1;

    /// <summary>
    /// Start sets this to 1.7; it both shrinks the drag limit (350 / 1.7 ≈ 205.9 normalized pixels)
    /// and scales DIST and the throw force.
    /// </summary>
    private float multiplierForce = 1;
    /// <summary>
    /// Screen DPI divided by 300, so drag distances are measured in the same units on every screen;
    /// at 450 dpi it is 1.5.
    /// </summary>
    private float DPImultiplier = 1;
    /// <summary>
    /// Only used by StartThrow: 3000 * 0.65 gives an upward force of 1950.
    /// </summary>
    private float waitforce = 0.65f;

    GameObject clock;
    ClockScript clockScript;
    public HealthScript healthScript;

    void Awake()
    {
        _instance = this;
        _PlayerInstance = gameObject;

        // The player can't lose health until the first Throw clears this flag.
        invicible = true;

    }

    Rigidbody2D rb2d;

    Vector3 startPos;
    Vector3 endPos;

    public GameObject traj;

    public GameObject particleDeathObj;
    public GameObject particleLaunchObj;

    public GameObject TrailGroupObj;
    public float trailFrequency;
    public int trailNumber;

    GameObject TrailGroup;
    GameObject particleLaunch;
    GameObject particleDeath;

    public GameObject particle;
    public float particledist;
    public float particleWait;
    public bool particleRotate;
    public bool particleParent;

    /// <summary>
    /// While true, Damage still plays the stunned pose but changes no health.
    /// </summary>
    public bool invicible;

    public int health;
    /// <summary>
    /// Temporary health, read from PlayerPrefs in Start; Damage takes from it before touching
    /// health, and Fall clears it.
    /// </summary>
    public int healthTemp;
    public float strenghPush;
    public float strenghMove;
    public int strenghAttack;

    //Throwing Variables
    public bool myTurn;

    public bool aiming;

    public bool sword;

    public float x;
    public float y;


    /// <summary>
    /// Blocks repeated health loss; set by Damage and cleared when a new touch begins.
    /// </summary>
    private bool damaged;

    public bool fall;
    public bool squish;
    /// <summary>
    /// False until StartThrow finishes; OnDisable also sets it so aiming checks don't stay blocked.
    /// </summary>
    public bool started;
    bool startThrow;

    /// <summary>
    /// Added to the vertical speed each frame while falling and lowered by 0.1 each frame, so the
    /// drop speeds up over time.
    /// </summary>
    public float fallspeed;

    GameObject gameover;
    GameObject cam;
    Camera camcam;
    public GameObject touchControl;
    LineRenderer line;

    PlayerAudioScript PAS;

    GameObject damageScreen;

    GameObject scaleGO;

    /// <summary>
    /// Result of the UI-layer raycast at the last mouse press; it stays set for the rest of that
    /// touch, so a press that starts on UI never aims.
    /// </summary>
    RaycastHit2D hit;
    DataScript data;

    /// <summary>
    /// True for 1.5 seconds after a character launch sound, during which launches use the generic
    /// sounds instead.
    /// </summary>
    bool basicSound;

    GameObject EventSyst;

    void Start()
    {
        EventSyst = GameObject.FindGameObjectWithTag("EventSystem");
        print("DPI is = " + Screen.dpi);
        // For example, 450 dpi gives 1.5 and 150 dpi gives 0.5; a device that reports 0 dpi gives
        // 0 here.
        DPImultiplier = Screen.dpi / 300;
        // Overwrites any inspector value with a mask holding only the UI layer bit.
        UImask = 1 << LayerMask.NameToLayer("UI");
        // Trail, launch and death effects are each instantiated once here and reused later by
        // activating and deactivating them.
        if (TrailGroupObj != null)
        {
            TrailGroup = Instantiate(TrailGroupObj);
        }
        if (particleLaunchObj != null)
        {
            particleLaunch = Instantiate(particleLaunchObj);
        }
        if (particleDeathObj != null)
        {
            particleDeath = Instantiate(particleDeathObj);
        }
        data = GameObject.FindGameObjectWithTag("gameData").GetComponent<DataScript>();

        // The parent's first child is the visual that gets squashed while aiming and is used as
        // the effect spawn point.
        scaleGO = transform.parent.GetChild(0).gameObject;
        healthStart = 1;

        damageScreen = GameObject.FindGameObjectWithTag("DamageScreen").transform.GetChild(0).gameObject;
        damageScreen.SetActive(false);

        PAS = GameObject.FindGameObjectWithTag("PlayerAudio").GetComponent<PlayerAudioScript>();
        touchControl = GameObject.FindGameObjectWithTag("TouchControl").transform.GetChild(0).gameObject;
        touchControl.SetActive(false);

        line = touchControl.transform.GetChild(2).GetComponent<LineRenderer>();

        multiplierForce = 1.7f;

        healthScript = GameObject.FindGameObjectWithTag("HeartPlayer").GetComponent<HealthScript>();
        healthScript.player = this;
        healthScript.enabled = true;

        // A stored Health of zero or less means no saved value, so the player starts with 1.
        if (PlayerPrefs.GetInt("Health") > 0)
        {
            health = PlayerPrefs.GetInt("Health");
        }
        else
        {
            health = 1;
        }

        healthTemp = PlayerPrefs.GetInt("HealthTemp");

        cam = GameObject.FindGameObjectWithTag("MainCamera");
        camcam = cam.transform.GetChild(0).GetComponent<Camera>();
        clock = GameObject.FindGameObjectWithTag("Clock");
        clockScript = clock.GetComponent<ClockScript>();
        gameover = GameObject.FindGameObjectWithTag("GameOver").transform.gameObject;

        rb2d = gameObject.GetComponent<Rigidbody2D>();

        StartCoroutine(StartThrow());


        // These limits come from the camera's position at Start and are not refreshed later.
        limitLeft = camcam.ViewportToWorldPoint(new Vector3(0.15f, 0, 0)).x;
        limitRight = camcam.ViewportToWorldPoint(new Vector3(0.85f, 0, 0)).x;

    }

    private void OnDisable()
    {
        // Hiding the aim visuals and setting started keeps a disabled player from leaving the
        // trajectory or touch pad on screen.
        traj.SetActive(false);
        if (touchControl != null)
        {
            touchControl.SetActive(false);
        }
        started = true;
    }

    IEnumerator DamageScreenAppear()
    {
        // Flashes the damage overlay for one 0.1 s window after a 0.1 s delay.
        yield return new WaitForSeconds(0.1f);
        damageScreen.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        damageScreen.SetActive(false);
    } //Damage screen flash

    IEnumerator PlayBasicSoundInstead()
    {
        basicSound = true;
        yield return new WaitForSeconds(1.5f);
        basicSound = false;
    }


    /// <summary>
    /// Waits 0.3 s, then lifts the player with a fixed upward force and waits for it to slow before
    /// following with the camera and allowing aim.
    /// </summary>
    IEnumerator StartThrow() //Initial Thrust
    {
		yield return new WaitForSeconds(0.3f);
        anim.SetBool("Dash", true);
        PAS.PlaySound (PAS.soundAudioLaunch, PAS.LaunchMedium [0], 1 * PAS.pitchChara, 0.3f);
        rb2d.AddForce (new Vector2 (0, 3000 * waitforce));
        yield return new WaitForSeconds (0.05f);
        // The loop keeps waiting only while both velocity components exceed 0.2, so it ends as
        // soon as either axis drops to 0.2 or below.
        while (Mathf.Abs (rb2d.velocity.x) > 0.2f && Mathf.Abs (rb2d.velocity.y) > 0.2f) {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        anim.SetBool("Dash", false);
        cam.GetComponent<CamFollow> ().enabled = true;

        // Drag moves and releases in Update are ignored until this is set.
        started = true;

    }

    IEnumerator StopSword()
    {
        yield return new WaitForSeconds(0.2f);
        anim.SetBool("Attack", false);
    }

    /// <summary>
    /// Activates pooled trail children one at a time, each trailFrequency seconds apart, placing
    /// each at the player 0.01 closer to the camera in z so it draws on top.
    /// </summary>
    IEnumerator CreateTrail()
    {
        int numberOfPart = 0;

        // Already active children are skipped but still cost one physics step, so a busy pool
        // delays the next trail piece.
        for (int i = 0; i < TrailGroup.transform.childCount; i++)
        {
            if (TrailGroup.transform.GetChild(i).gameObject.activeSelf == false)
            {
                yield return new WaitForSeconds(trailFrequency);
                TrailGroup.transform.GetChild(i).gameObject.SetActive(true);
                TrailGroup.transform.GetChild(i).position = scaleGO.transform.position - new Vector3(0, 0, 0.01f);
                numberOfPart++;
                // Stops after trailNumber pieces or once |vx| + |vy| falls below 5; for example a
                // velocity of (3, -1.5) sums to 4.5 and ends the trail.
                if (numberOfPart >= trailNumber || Mathf.Abs(rb2d.velocity.y) + Mathf.Abs(rb2d.velocity.x) < 5)
                {
                    yield break;
                }
            }
            yield return new WaitForFixedUpdate();
        }

    }

    /// <summary>
    /// Shows the single reusable hit particle toward the struck object, and does nothing if it is
    /// still showing from an earlier hit.
    /// </summary>
    IEnumerator CreateParticle(Vector3 vect, Collision2D coll)
    {
        if (particle.activeSelf == false)
        {
            particle.SetActive(true);
            if (PAS.AttackParticle.Count > 0)
            {
                PAS.PlaySound(PAS.soundAudioAttackParticle, PAS.AttackParticle[UnityEngine.Random.Range(0, PAS.AttackParticle.Count)], 1, 1.3f);
            }
            if (particleRotate)
            {
                // Angle of the hit direction in degrees; a hit straight to the right gives 0 and
                // straight up gives 90.
                float angle = Mathf.Atan2(vect.y, vect.x) * Mathf.Rad2Deg;
                particle.transform.rotation = Quaternion.Euler(0, 0, angle);
            }
            else if (!particleParent)
            {
                // Without rotation and parenting, the particle copies the scale of the inner
                // visual so it mirrors the same way the character does.
                particle.transform.localScale = transform.parent.GetChild(0).GetChild(0).localScale;
            }
            if (particle.GetComponent<FollowTarget>() != null)
            {
                particle.GetComponent<FollowTarget>().target = coll.transform.gameObject;
            }
            // Placed particledist world units along the unit direction from the player toward the
            // target.
            particle.transform.position = transform.position + vect * particledist;
            yield return new WaitForSeconds(particleWait);
            particle.SetActive(false);
        }
    }

    /// <summary>
    /// Ends the run when the player is crushed: the collider is turned off, the clock stops,
    /// OverGame is enabled and this component disables itself so Update stops reading input.
    /// </summary>
    public void Squish()
    {
        squish = true;
        GetComponent<CircleCollider2D>().enabled = false;
        anim.SetBool("Squish", true);
        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);

        cam.GetComponent<CamFollow>().DeathShake();
        // If the stored CharaCount equals 21 and entry 38 is still locked, that entry is unlocked,
        // CharaRandom is set to 0 and CharaCount becomes 38.
        if (PlayerPrefs.GetInt("CharaCount") == 21 && !data.CharactersUnlocked[38])
        {
            data.CharactersUnlocked[38] = true;
            PlayerPrefs.SetInt("CharaRandom", 0);
            PlayerPrefs.SetInt("CharaCount", 38);
        }
        cam.GetComponent<CamFollow>().StartScreenShake(0.17f, 0.17f);
        clockScript.timerRun = false;
        clockScript.StopTimer();
        gameover.GetComponent<OverGame>().enabled = true;
        enabled = false;
        traj.SetActive(false);
    }

    /// <summary>
    /// With sword up, enemies and props that are not flagged Kaktus take strenghAttack damage and a
    /// push of strenghPush * 100 along the hit direction. Any tag other than Enemy or Props bounces
    /// with sound. An Enemy or Props hit that fails its inner check does nothing at all.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.transform.tag == "Enemy" && sword) //Damage Enemy
        {
            if (!coll.transform.GetComponent<EnemyScript>().Kaktus)
            {
                iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
                cam.GetComponent<CamFollow>().StartScreenShake(0.05f, 0.05f);
                anim.SetBool("Attack", true);
                StartCoroutine(GetDeathPos(0.07f));
                PAS.PlaySound(PAS.soundAudioAttack, PAS.Attack[UnityEngine.Random.Range(0, PAS.Attack.Count)], 1, 1.3f);
                StartCoroutine(StopSword());
                Vector2 direction = coll.transform.position - transform.position;
                direction.Normalize();

                if (particle != null)
                {
                    StartCoroutine(CreateParticle(direction, coll));
                }

                // The push uses the unit vector from player to target, so a strenghPush of 5 adds
                // a force of magnitude 500.
                coll.transform.GetComponent<Rigidbody2D>().AddForce(direction * strenghPush * 100);
                coll.transform.GetComponent<EnemyScript>().Damage(strenghAttack);
                coll.transform.GetComponent<EnemyScript>().GetDamaged(1);
                // Every hit that acts slows the player by a third of its speed; a velocity of (9,
                // 6) becomes (6, 4).
                rb2d.velocity = rb2d.velocity / 1.5f;
            }
        }
        else if (coll.transform.tag == "Props" && sword) //Damage Props
        {
            // Props are read through the Cactus component, so a Props-tagged object needs one.
            if (!coll.transform.GetComponent<Cactus>().Kaktus)
            {

                iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
                anim.SetBool("Attack", true);

                PAS.PlaySound(PAS.soundAudioAttack, PAS.Attack[UnityEngine.Random.Range(0, PAS.Attack.Count)], 1, 1.3f);
                StartCoroutine(StopSword());
                Vector2 direction = coll.transform.position - transform.position;
                direction.Normalize();

                if (particle != null)
                {
                    StartCoroutine(CreateParticle(direction, coll));
                }

                coll.transform.GetComponent<Rigidbody2D>().AddForce(direction * strenghPush * 100);
                coll.transform.GetComponent<Cactus>().Damage(strenghAttack);
                coll.transform.GetComponent<Cactus>().GetDamaged(1);
                rb2d.velocity = rb2d.velocity / 1.5f;
            }
        }

        else
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactLight);
            rb2d.velocity = rb2d.velocity / 1.5f;

            PAS.PlaySound(PAS.soundAudioBounce, PAS.Bounce[UnityEngine.Random.Range(0, PAS.Bounce.Count)], 1 * PAS.pitchChara, 0.25f);
        }
    }

    /// <summary>
    /// Starts the fall-to-abyss state; pit only decides whether fallTotal is counted. The component
    /// stays enabled, so Update keeps applying the fall speed-up while input is blocked by the fall
    /// flag.
    /// </summary>
    public void Fall(bool pit)
    {
        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);

        // Stopping by name works because Throw starts CreateTrail by name.
        StopCoroutine("CreateTrail");

        anim.SetBool("Falling", true);

        PAS.PlaySound(PAS.soundAudioLaunch, PAS.Fall[UnityEngine.Random.Range(0, PAS.Fall.Count)], 1 * PAS.pitchChara, 0.7f);

        StartCoroutine(GetDeathPos(0.3f));

        fall = true;
        // Any temporary health is lost on a fall, and the heart display and PlayerPrefs are
        // updated to match.
        if (healthTemp > 0)
        {
            healthTemp = 0;
            healthScript.TakingDamage();
            PlayerPrefs.SetInt("HealthTemp", 0);
        }

        clockScript.timerRun = false;
        clockScript.StopTimer();
        if (!pit)
        {
            data.fallTotal++;
        }
        gameover.GetComponent<OverGame>().enabled = true;
        // Turning off camera follow lets the player drop out of view.
        cam.GetComponent<CamFollow>().enabled = false;
        traj.SetActive(false);
    }

    public bool photoTaken;
    bool firstThrow;
    /// <summary>
    /// Asks for one thumbnail; once photoTaken is set, further calls do nothing here, though other
    /// callers can still start GetDeathPos.
    /// </summary>
    public void getPhoto()
    {
        if (!photoTaken)
        {
            StartCoroutine(GetDeathPos(0f));
        }
    }

    /// <summary>
    /// With a wait of zero it runs in the same frame. The stored Y is relative to the camera so the
    /// recording can place the player on screen.
    /// </summary>
    IEnumerator GetDeathPos(float wait){
        if(wait > 0){
            yield return new WaitForSeconds(wait);
        }
        photoTaken = true;
        GameObject.FindGameObjectWithTag("Recording").GetComponent<RecordingScript>().PlayerPosX = transform.position.x;
        GameObject.FindGameObjectWithTag("Recording").GetComponent<RecordingScript>().PlayerPosY = transform.position.y - cam.transform.position.y;
        Everyplay.TakeThumbnail();
    }

    /// <summary>
    /// Any call shows the stunned pose and stops the trail, but health only changes when not
    /// already damaged this throw, amount is positive and not invincible. The damaged flag is cleared on
    /// the next touch press.
    /// </summary>
    public void Damage(int amount)
    {
        StopCoroutine("CreateTrail");
        anim.SetBool("Stunned", true);
        // All three conditions must hold; for example a hit for 0 or a hit while invicible still
        // shows Stunned but skips everything below.
        if (!damaged && amount > 0 && !invicible)
        {
            iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.Failure);
            damaged = true;
            PAS.PlaySound(PAS.soundAudioLaunch, PAS.GetHit[UnityEngine.Random.Range(0, PAS.GetHit.Count)], 1 * PAS.pitchChara, 0.25f);

            StartCoroutine(GetDeathPos(0.05f));
            // Temporary health absorbs the hit first and is clamped at 0; with healthTemp 1 and
            // amount 2 it becomes 0 and health is left unchanged.
            if (healthTemp > 0)
            {
                StartCoroutine(DamageScreenAppear());
                healthTemp = healthTemp - amount;
                if (healthTemp < 0)
                {
                    healthTemp = 0;
                }
            }
            else
            {
                health = health - amount;
                StartCoroutine(DamageScreenAppear());
            }

            healthScript.TakingDamage();
            // Both values are saved on every damaging hit so the next scene starts with them.
            PlayerPrefs.SetInt("Health", health);
            PlayerPrefs.SetInt("HealthTemp", healthTemp);
            // Death is only checked after health itself drops, so a hit absorbed by temporary
            // health never kills.
            if (health <= 0)
            {
                if (particleDeath != null)
                {
                    // If the pooled death effect is still showing, a new copy is instantiated and
                    // replaces the stored one.
                    if (particleDeath.activeSelf == false)
                    {
                        particleDeath.SetActive(true);
                        particleDeath.transform.position = scaleGO.transform.position;
                    }
                    else
                    {
                        particleDeath = Instantiate(particleDeathObj);
                        particleDeath.SetActive(true);
                        particleDeath.transform.position = scaleGO.transform.position;
                    }
                }

                StartCoroutine(StopTime());

                clockScript.timerRun = false;
                clockScript.StopTimer();
                // Turning OverGame off before on makes Unity run its disable and enable callbacks
                // again even if a fall or squish already enabled it.
                if (gameover.GetComponent<OverGame>().enabled)
                {
                    gameover.GetComponent<OverGame>().enabled = false;
                }
                gameover.GetComponent<OverGame>().enabled = true;
                anim.SetTrigger("Dead01");
                anim.SetBool("Dead", true);
                PAS.PlaySound(PAS.soundAudioLaunch, PAS.Death[UnityEngine.Random.Range(0, PAS.Death.Count)], 1 * PAS.pitchChara, 0.7f);
                traj.SetActive(false);
                data.deathTotal++;
            }
        }
    }

    /// <summary>
    /// A hit-stop: after two physics steps time freezes for 0.25 real seconds, then resumes with a
    /// short shake.
    /// </summary>
    IEnumerator StopTime()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        // WaitForSecondsRealtime is needed here because scaled-time waits would never finish at a
        // time scale of 0.
        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(0.25f);
        Time.timeScale = 1;
        cam.GetComponent<CamFollow>().StartScreenShake(0.1f, 0.1f);


    }


    /// <summary>
    /// Shows the dot once DIST passes threshold and hides it at or below it, only calling SetActive
    /// when the state changes.
    /// </summary>
    void TrajDot(float DIST, float threshold, GameObject dot)  //Trajectory points toggle on/off based on velocity
    {
        if (DIST > threshold && dot.activeSelf == false)
        {
            dot.SetActive(true);
        }
        else if (DIST <= threshold && dot.activeSelf == true)
        {
            dot.SetActive(false);
        }
    }


    //Camera edge Limit on Aim
    void MoveCamera(float x, float y, float dist)
    {
        //Move Left
        if (x < limitLeft && camcam.transform.localPosition.x >= -1.5 && (x - limitLeft) - 0.5f >= -1.5f)
        {
            camcam.transform.localPosition = new Vector3((x - limitLeft), camcam.transform.localPosition.y, camcam.transform.localPosition.z);
        }
        else if (camcam.transform.localPosition.x < -1.5f)
        {
            camcam.transform.localPosition = new Vector3(-1.5f, camcam.transform.localPosition.y, camcam.transform.localPosition.z);
        }
        //Move Right
        else if (x > limitRight && camcam.transform.localPosition.x <= 1.5 && (x - limitRight) + 0.5f <= 1.5f)
        {
            camcam.transform.localPosition = new Vector3((x - limitRight), camcam.transform.localPosition.y, camcam.transform.localPosition.z);
        }
        else if (camcam.transform.localPosition.x > 1.5f)
        {
            camcam.transform.localPosition = new Vector3(1.5f, camcam.transform.localPosition.y, camcam.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Nearly freezes the game for 0.3 real seconds, then restores normal speed.
    /// </summary>
    IEnumerator SlowTime()
    {
        Time.timeScale = 0.0001f;
        yield return new WaitForSecondsRealtime(0.3f);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Caps speeds every physics step by scaling components down, not by clamping.
    /// </summary>
    void FixedUpdate()
    {
        // Any downward speed above 5 loses a tenth per step; vy -60 becomes -54 here.
        if (rb2d.velocity.y < -5)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x, rb2d.velocity.y - rb2d.velocity.y / 10);
        }


        // Then speeds over 50 in either direction lose a fifth, so that -54 becomes -43.2 in the
        // same step.
        if (Mathf.Abs(rb2d.velocity.y) > 50)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x, rb2d.velocity.y - rb2d.velocity.y / 5);
        }


        // Horizontal speed over 30 is halved; 40 becomes 20.
        if (Mathf.Abs(rb2d.velocity.x) > 30)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y);
        }
    }
    void Update()
    {
        // While the trajectory is hidden, the squashed visual eases back to normal scale by 0.1
        // per frame, along with its child offset.
        if (scaleGO.transform.localScale != Vector3.one && !traj.activeSelf)
        {
            scaleGO.transform.localScale = Vector3.MoveTowards(scaleGO.transform.localScale, Vector3.one, 0.1f);
            scaleGO.transform.GetChild(0).localPosition = Vector3.MoveTowards(scaleGO.transform.GetChild(0).localPosition, Vector3.zero, 0.1f);
        }

        // Before the launch finishes, the trajectory follows the player 10 units toward the
        // camera.
        if (!started)
        {
            traj.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 10);
        }

        // When the mouse button is not held, the inner camera eases back to its centered local
        // position, covering 20% of the gap each frame.
        if (camcam.transform.localPosition != Vector3.zero && !Input.GetMouseButton(0))
        {
            camcam.transform.localPosition = Vector3.Lerp(camcam.transform.localPosition, Vector3.zero, 0.2f);
        }


        //=======================
        if (fall && (Mathf.Abs(rb2d.velocity.x) > 7 || rb2d.velocity.y > 5)) //Fall to Abbyss Speed Up
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y - rb2d.velocity.y / 2 + fallspeed);
            fallspeed = fallspeed - 0.1f;
        }
        else if (fall)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 10, rb2d.velocity.y - rb2d.velocity.y / 10 + fallspeed);
            fallspeed = fallspeed - 0.1f;
        }
        //=======================

        //Aiming Stuff

        if (Input.GetMouseButtonDown(0))
        {
            // Only presses that start on the UI layer are recorded here; the result gates throwing
            // for the rest of the touch.
            hit = Physics2D.Raycast(camcam.ScreenToWorldPoint(Input.mousePosition), Vector3.forward, float.PositiveInfinity, UImask);
        }
        // Input is read only with exactly one touch, so a second finger pauses aiming and its
        // phases are not seen.
        if (Input.touchCount == 1)
        {

#region TROWING

            if (!fall && health > 0 && !hit && EventSyst.activeSelf) //Throwing
            {

#region TouchControl
                //Touch
                Touch t = Input.GetTouch(0);


                // A new touch shows the touch pad at the finger, plays the prep sound and clears
                // Stunned and the damaged flag, so the next hit can hurt again.
                if (t.phase == TouchPhase.Began)
                {
                    // Recording starts on the first touch that reaches this point in this
                    // component's lifetime.
                    if (!firstThrow) {
                        firstThrow = true;
                        RecordingScript.Instance.StartRecord ();
                    }
                    line.SetPosition(0, Vector3.zero);
                    line.SetPosition(1, Vector3.zero);
                    touchControl.SetActive(true);
                    touchControl.transform.position = camcam.ScreenToWorldPoint(Input.mousePosition);
                    touchControl.transform.GetChild(1).transform.position = camcam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 10);

                    anim.SetBool("Prep", true);

                    PAS.PlaySound(PAS.soundAudioLaunch, PAS.PrepLaunch[UnityEngine.Random.Range(0, PAS.PrepLaunch.Count)], 1 * PAS.pitchChara, 0.3f);
                    anim.SetBool("Stunned", false);

                    damaged = false;
                    GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CamFollow>().Pos = GameObject.FindGameObjectWithTag("MainCamera").transform.position;
                    startPos = t.position;
                    aiming = true;

                }
                else if (t.phase == TouchPhase.Moved && !fall && health > 0 && Time.timeScale != 0 && started)
                {
                    {
                        GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CamFollow>().Pos = GameObject.FindGameObjectWithTag("MainCamera").transform.position;
                        // The drag is limited to 350 / multiplierForce normalized pixels; at 1.7
                        // and 450 dpi that is about 205.9 * 1.5 ≈ 308.8 screen pixels.
                        if (Vector3.Distance(t.position, startPos) / DPImultiplier < 350 / multiplierForce)
                        {
                            endPos = t.position;

                        }
                        else
                        {
                            // Beyond the limit, the end point is kept on the circle of that radius
                            // in the drag direction.
                            Vector3 a = (Vector3)t.position - startPos;
                            a = a.normalized;
                            a = a * 350 / multiplierForce * DPImultiplier;

                            endPos = startPos + a;

                        }

                        x = (endPos.x - startPos.x) / DPImultiplier;
                        y = (endPos.y - startPos.y) / DPImultiplier;

                        traj.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 10);
                        Vector3 Final = new Vector2(traj.transform.position.x + x, traj.transform.position.y + y);
                        // Multiplying by multiplierForce scales the clamped drag back up, so DIST
                        // tops out near 350.
                        float DIST = Vector3.Distance(Final, traj.transform.position) * multiplierForce;

                        // At DIST 350 the visual is stretched to about 1.156 wide and 0.86 tall,
                        // and its child drops by about 0.117.
                        scaleGO.transform.localScale = new Vector3(1 + DIST / 2250, 1 - DIST / 2500, 1); //Squash and Stretch effect
                        scaleGO.transform.GetChild(0).localPosition = new Vector3(0, 0 - DIST / 3000, 0);

                        // The whole trajectory shows past a DIST of 40 and its dots appear at 60,
                        // 130, 170 and 250, so longer drags light more dots.
                        TrajDot(DIST, 40, traj);
                        TrajDot(DIST, 60, traj.transform.GetChild(2).gameObject);
                        TrajDot(DIST, 130, traj.transform.GetChild(3).gameObject);
                        TrajDot(DIST, 170, traj.transform.GetChild(4).gameObject);
                        TrajDot(DIST, 250, traj.transform.GetChild(5).gameObject);

                        // The first child slides outward with power, from 0.5 at DIST 0 to about
                        // 1.45 at DIST 350.
                        traj.transform.GetChild(0).localPosition = new Vector3(DIST / 370 + .5f, 0, -1);

                        // The direction points from the drag end back to the player, so the
                        // trajectory faces where the throw will go, opposite the drag.
                        Vector3 sub = traj.transform.position - Final;
                        sub.Normalize();

                        float angle = Mathf.Atan2(sub.y, sub.x) * Mathf.Rad2Deg;

                        traj.transform.rotation = Quaternion.Euler(0, 0, angle);


                        if (DIST > 40)
                        {


                            // The knob points from the pad's center toward the finger, with length
                            // DIST / 270, at most about 1.3 units.
                            Vector3 mouse = -(touchControl.transform.position + Vector3.forward * 10 - camcam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 10)) / 2;
                            mouse = mouse.normalized * DIST / 270;
                            touchControl.transform.GetChild(1).transform.localPosition = new Vector3(mouse.x, mouse.y, 10);

                            line.SetPosition(0, touchControl.transform.GetChild(0).transform.position);
                            line.SetPosition(1, touchControl.transform.GetChild(1).transform.position);
                        }
                        else
                        {
                            touchControl.transform.GetChild(1).transform.localPosition = Vector3.zero + Vector3.forward * 10;
                            line.SetPosition(0, Vector3.zero);
                            line.SetPosition(1, Vector3.zero);
                        }

                    }
                }
                else if (t.phase == TouchPhase.Ended && aiming && !fall && health > 0 && Time.timeScale != 0 && started)
                {

                    // Releasing hides the controls; the throw below only happens if the release is
                    // stronger than the 40 threshold.
                    touchControl.SetActive(false);
                    anim.SetBool("Prep", false);
                    if (started)
                    {
                        traj.SetActive(false);
                    }


                    // Repeats the drag clamp from the Moved phase so a release without a final
                    // move still uses the same limit.
                    if (Vector3.Distance(t.position, startPos) / DPImultiplier < 350 / multiplierForce)
                    {
                        endPos = t.position;

                    }
                    else
                    {
                        Vector3 a = (Vector3)t.position - startPos;
                        a = a.normalized;
                        a = a * 350 / multiplierForce * DPImultiplier;

                        endPos = startPos + a;

                    }


                    x = (endPos.x - startPos.x) / DPImultiplier;
                    y = (endPos.y - startPos.y) / DPImultiplier;

                    traj.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z - 10);
                    Vector2 Final = new Vector2(traj.transform.position.x + x, traj.transform.position.y + y);
                    float DIST = Vector3.Distance(Final, traj.transform.position) * multiplierForce;

                    if (DIST > 40)
                    {
                        // A throw still moving is stopped, so only the new one ends its turn.
                        if (throwing != null) StopCoroutine(throwing);
                        // The drag vector is negated so the player flies opposite to the drag.
                        throwing = StartCoroutine(Throw(-x, -y)); //THROW

                        // The first release plays a character sound sized by power, with DIST 200
                        // picking the medium list; releases within the next 1.5 s use the generic
                        // clips with pitch between 0.7 and 1.
                        if (!basicSound)
                        {
                            if (DIST > 300)
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchHigh[UnityEngine.Random.Range(0, PAS.LaunchHigh.Count)], 1 * PAS.pitchChara, 0.3f);
                            }
                            else if (DIST > 150)
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchMedium[UnityEngine.Random.Range(0, PAS.LaunchMedium.Count)], 1 * PAS.pitchChara, 0.3f);
                            }
                            else
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchLow[UnityEngine.Random.Range(0, PAS.LaunchLow.Count)], 1 * PAS.pitchChara, 0.3f);
                            }
                            StartCoroutine(PlayBasicSoundInstead());
                        }
                        else
                        {
                            if (DIST > 300)
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchBasic[2], UnityEngine.Random.Range(0.7f, 1), 0.3f);
                            }
                            else if (DIST > 150)
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchBasic[1], UnityEngine.Random.Range(0.7f, 1), 0.3f);
                            }
                            else
                            {
                                PAS.PlaySound(PAS.soundAudioLaunch, PAS.LaunchBasic[0], UnityEngine.Random.Range(0.7f, 1), 0.3f);
                            }
                        }
                    }

                    // Cleared on every counted release, so a release without a new Began is
                    // ignored.
                    aiming = false;

                }
                else if (t.phase == TouchPhase.Ended)
                {
                    traj.SetActive(false);
                    touchControl.SetActive(false);
                }
#endregion

            }
#endregion
        }
    }
    /// <summary>
    /// Keeps sword true from launch until the body slows: it first waits until both axes pass 0.01,
    /// then until both are at or below 1.5.
    /// </summary>
    IEnumerator SwordON() //Sword works only at Speed
    {

        sword = true;
        while (Mathf.Abs(rb2d.velocity.x) < 0.01f || Mathf.Abs(rb2d.velocity.y) < 0.01f)
        {
            yield return null;
        }
        while (Mathf.Abs(rb2d.velocity.x) > 1.5f || Mathf.Abs(rb2d.velocity.y) > 1.5f)
        {
            yield return null;
        }
        sword = false;
    }

    /// <summary>
    /// Starts one throw: effects restart, velocity is zeroed so the force acts from rest, and a
    /// clock turn opens until the body slows.
    /// </summary>
    IEnumerator Throw(float x, float y)
    {
        // The first throw ends the spawn invincibility for the rest of the run.
        if (invicible)
        {
            invicible = false;
        }
        if (TrailGroup != null)
        {
            StopCoroutine("CreateTrail");
            StartCoroutine("CreateTrail");
        }

        if (particleLaunch != null)
        {
            particleLaunch.SetActive(false);
            // Turning the launch effect off then on restarts it at the new spawn point.
            particleLaunch.SetActive(true);
            particleLaunch.transform.position = scaleGO.transform.position;
        }


        if (traj.activeSelf)
        {
            traj.SetActive(false);
        }

        anim.SetBool("Dash", true);
        // SwordON is started by name so this call can stop the previous one before a new sword
        // window opens.
        StopCoroutine("SwordON");
        rb2d.velocity = Vector2.zero;
        clockScript.StartTurn();
        turn = true;
        StartCoroutine("SwordON");

        // With x -100, y -50, strenghMove 10 and multiplierForce 1.7, the force is (-1700, -850).
        rb2d.AddForce(new Vector2(x * strenghMove, y * strenghMove) * multiplierForce);

        yield return new WaitForSeconds(0.05f);

        // Same exit rule as StartThrow: waiting ends once either axis is at or below 0.2.
        while (Mathf.Abs(rb2d.velocity.x) > 0.2f && Mathf.Abs(rb2d.velocity.y) > 0.2f)
        {
            yield return null;
        }
        anim.SetBool("Dash", false);
        // The turn flag makes EndTurn run at most once per opened turn.
        if(turn){
            clockScript.EndTurn();
            turn = false;
        }

    }


}
