/*
 * Runs one enemy in a 2D Unity game, and inspector flags pick its behaviour: dashing at the player
 * (Dash), dashing back and forth on a timer (DashConstant), firing projectiles from wands that may
 * rotate (Throw, throwConstant, rotate), growing spikes after a stun (Spiky, Kaktus), or exploding
 * when killed (Bomb). Collisions and calls from other scripts (Attack, Stun, Damage, GetDamaged,
 * Fall, Squish) set shared flags such as stunned, attack, fall, dead and squish. The coroutines
 * check those flags before acting, and several of them restart themselves to form loops. Dying by
 * squish, fall, death or explosion parks the parent far below the level, clears animator flags and
 * deactivates the parent. OnEnable then resets the enemy for reuse, but only from the second
 * enable on, as counted by enab. Sounds play only while the enemy is in a vertical band around the
 * main camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EnemyScript : MonoBehaviour
{
    public float TestSpreadX;
    public float TestSpreadY;
    /// <summary>
    /// Combo this enemy carries while knocked around. Anything it hits during that time gets
    /// comboDamaged + 1, and the value is also copied to DropLoot.combo.
    /// </summary>
    public int comboDamaged = 1;

    //Animators/Flash
    public Animator anim;
    public Flash flash;
    /// <summary>
    /// True while CoGetDamaged runs: the enemy is still moving fast after a hit, and its contacts
    /// hurt what they touch.
    /// </summary>
    public bool damaged;
    /// <summary>
    /// When set, CoGetDamaged prints the vertical velocity on every frame it waits.
    /// </summary>
    public bool thisone;
    public SpriteRenderer sprt;
    /// <summary>
    /// Cleared by OnEnable and by Stunin; no code here sets it.
    /// </summary>
    public bool OnFire;

    //Kaktus
    public bool Spiky;
    /// <summary>
    /// Seconds dashConstant waits before calling Stun when a Spiky enemy is stunned.
    /// </summary>
    public float spikyTime;
    /// <summary>
    /// While true, contacts with the player, enemies or props deal strengh damage and a strong
    /// knockback. For Spiky enemies GetSpiky sets it, and recovery or death clears it.
    /// </summary>
    public bool Kaktus;
    /// <summary>
    /// Damage dealt by spiky contacts and by the bomb blast.
    /// </summary>
    public int strengh;

    //Thrower
    public bool Throw;
    public bool throwConstant;
    /// <summary>
    /// Pause between volleys, passed to ThrowConstant. Stunin also waits this long before
    /// restarting the volleys.
    /// </summary>
    public float timeThrow;

    public bool rotate;
    /// <summary>
    /// Value of rotate at Start. StopVolley and the end of each volley restore rotate from it.
    /// </summary>
    bool rotateStart;
    /// <summary>
    /// Degrees each wand turns around z per physics step. ChangeRotate flips its sign every
    /// timeChange seconds.
    /// </summary>
    public float speedRotate;
    public bool changeRotate;
    public float timeChange;

    /// <summary>
    /// Prefab copied once per wand into spells at Start. spells[i] sits on the tip of wand[i].
    /// </summary>
    public GameObject Spell;
    /// <summary>
    /// Prefab for shots. Shots are pooled under projectileList and matched to this prefab by name.
    /// </summary>
    public GameObject projectile;
    GameObject proj;
    public GameObject projectileList;
    RaycastHit2D hitWand;
    /// <summary>
    /// Handle to the ThrowConstant run now scheduled, kept so StopVolley can stop the chain.
    /// </summary>
    Coroutine volley;

    //MentalMonkey

    public bool Dash;
    /// <summary>
    /// timeMin and timeMax bound the random wait before a Dash attack looks for the player.
    /// </summary>
    public float timeMin;
    public float timeMax;

    public bool DashConstant;
    public float TimeStart;
    /// <summary>
    /// TimeBetweenMin and TimeBetweenMax bound the random pause between dashConstant dashes.
    /// </summary>
    public float TimeBetweenMin;
    public float TimeBetweenMax;

    /// <summary>
    /// Dash direction for DashConstant. Start mirrors its x when the parent is flipped, and each
    /// dash negates it, so dashes alternate sides.
    /// </summary>
    public Vector3 direction;
    int p;
    public GameObject sprites;
    public HealthScript healthScript;

    //Other
    public List<GameObject> spells;
    /// <summary>
    /// One transform per wand. Child 0 of each marks the tip, where spells sit and shots spawn.
    /// </summary>
    public GameObject[] wand;
    Rigidbody2D rb2d;
    public LayerMask playerLayer;
    public LayerMask wallLayer;
    public bool stunned;
    public int health;
    public int healthStart;
    bool attack;
    bool fall;
    bool dead;
    bool squish;
    float fallspeed;
    /// <summary>
    /// Counts OnEnable calls. The first call, which comes before Start, skips the reset.
    /// ThrowConstant treats enab == 1 as the first activation.
    /// </summary>
    public int enab;
    /// <summary>
    /// Largest random offset added to each axis of a normalized aim or dash direction before it is
    /// normalized again.
    /// </summary>
    public float spread;
    /// <summary>
    /// Multiplied by 100 to give the force for dashes and shots, so a value of 3 pushes with 300.
    /// </summary>
    public float strenghSpeed;
    public RaycastHit2D hit;

    //Bomb
    public bool Bomb;
    /// <summary>
    /// Shown while a bomb counts down; OnEnable hides it again.
    /// </summary>
    public GameObject range;
    /// <summary>
    /// Fuse in seconds between BlowUp starting and the blast. bombwaitstart keeps the first value
    /// for reuse.
    /// </summary>
    public float bombwait;
    float bombwaitstart;
    bool blowing;
    bool exploding;
    public GameObject[] Enemies;
    public GameObject[] Props;
    GameObject cam;
    public DropLoot dropScript;

    AudioSource audi01;
    AudioSource audi02;
    AudioSource audi03;
    /// <summary>
    /// -1 means the whisper source's volume has not been stored yet.
    /// </summary>
    float whisperVolume = -1;

    public List<AudioClip> audioFalling;
    public AudioClip bounce;
    public List<AudioClip> audioDash;
    public List<AudioClip> audioAttack;
    public List<AudioClip> audioDamaged;
    public List<AudioClip> audioDestroyed;
    public List<AudioClip> audioDisappear;
    public List<AudioClip> audioMouthOpen;
    public AudioClip audioDeSpike;
    public AudioClip audioExplode;
    public AudioClip audioCast;
    /// <summary>
    /// Static, so every enemy shares it. Start reloads it from PlayerPrefs.
    /// </summary>
    public static float soundMultiplier;

    /// <summary>
    /// Plays only when the enemy's y lies between 7 units below and 10 units above the camera. With
    /// the camera at y 5, an enemy at y 14 is heard and one at y 16 is silent. Nothing plays while
    /// cam is null, which it is until Start runs.
    /// </summary>
    void PlaySound(AudioSource source, AudioClip sound, float pitch, float volume)
    {
        if (cam != null)
        {
            if (this.transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y)
            {
                if (this.transform.position.y > (cam.transform.position + new Vector3(0, -7, 0)).y)
                {
                    source.clip = sound;
                    source.volume = volume * soundMultiplier;
                    source.pitch = pitch;
                    source.Play();
                }
            }
        }
    }

    /// <summary>
    /// Each miss waits one second and starts a fresh copy of itself, so the polling goes on until
    /// the enemy is less than 10 units above the camera.
    /// </summary>
    IEnumerator StartWhispers()
    {
        if (transform.position.y < (cam.transform.position + new Vector3(0, 10, 0)).y)
        {
            // The first volume is kept, so each restart scales it by the current soundMultiplier.
            if (whisperVolume < 0) whisperVolume = audi03.volume;
            audi03.volume = whisperVolume * soundMultiplier;
            audi03.Play();
        }
        else
        {
            yield return new WaitForSeconds(1);
            StartCoroutine(StartWhispers());
        }
    }

    /// <summary>
    /// The combo is taken only when the enemy is not already damaged, so a hit during a running
    /// chain keeps the current combo. Every call starts another CoGetDamaged. Calls before Start,
    /// while rb2d is null, are ignored.
    /// </summary>
    public void GetDamaged(int combo)
    {
        if (rb2d != null)
        {
            if (!damaged)
            {
                comboDamaged = combo;
                dropScript.combo = comboDamaged;
            }
            StartCoroutine(CoGetDamaged());
        }
    }

    /// <summary>
    /// The short first wait lets the knockback from the same hit reach the body's velocity before
    /// the speed test runs.
    /// </summary>
    IEnumerator CoGetDamaged()
    {
        damaged = true;
        dropScript.damaged = true;
        yield return new WaitForSeconds(0.05f);
        // The enemy counts as damaged, and deals chain hits in OnCollisionEnter2D, until its speed
        // falls to 3 or less on both axes, in either direction.
        while (Mathf.Abs(rb2d.velocity.y) > 3 || Mathf.Abs(rb2d.velocity.x) > 3)
        {
            yield return null;
            if (thisone)
            {
                print(rb2d.velocity.y);
            }
        }
        // DropLoot keeps its damaged flag 0.1 s longer than this script does.
        damaged = false;
        yield return new WaitForSeconds(0.1f);
        dropScript.damaged = false;
    }

    // Use this for initialization
    void Start()
    {
        // Saved so OnEnable can restore the fuse after an explosion.
        bombwaitstart = bombwait;

        rotateStart = rotate;

        healthStart = health;
        audi01 = GetComponent<AudioSource>();

        // GetInt returns 1 when the key is missing. The stored integer becomes the multiplier
        // directly.
        soundMultiplier = PlayerPrefs.GetInt("VolumeSound", 1);

        if (transform.childCount > 0)
        {
            // The first child holds the second audio source. Throwers, rotators and bombs take a
            // third source from the second child.
            audi02 = transform.GetChild(0).GetComponent<AudioSource>();
        }
        dropScript = GetComponent<DropLoot>();
        rb2d = GetComponent<Rigidbody2D>();
        cam = GameObject.FindGameObjectWithTag("MainCamera");
        // Keeps the enemy on z 0, the plane where shots and spells are placed.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        //Throw
        if (Spell != null)
        {
            // One hidden Spell copy per wand, parented beside the enemy. Index i assumes spells
            // starts empty.
            for (int i = 0; i < wand.Length; i++)
            {
                spells.Add(Instantiate(Spell, transform.parent));
                spells[i].SetActive(false);
            }
        }

        //DashConst
        if (transform.parent.localScale.x < 0)
        {
            // A parent with negative x scale faces left, so the dash direction is mirrored to
            // match.
            direction = new Vector3(-direction.x, direction.y, direction.z);
        }
        if (DashConstant)
        {
            // dashConstant restarts itself, so one start keeps the dash loop running while the
            // enemy stays active.
            StartCoroutine(dashConstant());
        }
        if (throwConstant || rotate)
        {
            // Constant throwers and rotators keep their spells visible on the wand tips from the
            // start, and whisper.
            audi03 = transform.GetChild(1).GetComponent<AudioSource>();
            StartCoroutine(StartWhispers());
            for (int i = 0; i < spells.Count; i++)
            {
                spells[i].transform.position = wand[i].transform.GetChild(0).position;
                spells[i].SetActive(true);
            }
            if (throwConstant)
            {
                volley = StartCoroutine(ThrowConstant(timeThrow));
            }
        }
        if (Bomb)
        {
            audi03 = transform.GetChild(1).GetComponent<AudioSource>();
        }
        // The rotation sign flips on a timer for as long as the object stays active.
        if (changeRotate)
        {
            StartCoroutine(ChangeRotate());
        }

        //Normal Throw
        if (Throw)
        {
            audi03 = transform.GetChild(1).GetComponent<AudioSource>();
            StartCoroutine(StartWhispers());
            //Wand Placement
            if (transform.parent.localScale.x < 0)
            {
                if (wand[0].transform.GetChild(0).localPosition.x > 0)
                {
                    wand[0].transform.GetChild(0).localPosition = new Vector3(-wand[0].transform.GetChild(0).localPosition.x, wand[0].transform.GetChild(0).localPosition.y, wand[0].transform.GetChild(0).localPosition.z);
                }
            }
            else if (transform.parent.localScale.x > 0)
            {
                if (wand[0].transform.GetChild(0).localPosition.x < 0)
                {
                    wand[0].transform.GetChild(0).localPosition = new Vector3(-wand[0].transform.GetChild(0).localPosition.x, wand[0].transform.GetChild(0).localPosition.y, wand[0].transform.GetChild(0).localPosition.z);
                }
            }
        }
    }

    /// <summary>
    /// Each run waits timeChange, flips speedRotate and starts the next run. Deactivating the
    /// object stops the chain, and OnEnable starts it again.
    /// </summary>
    IEnumerator ChangeRotate()
    {
        yield return new WaitForSeconds(timeChange);
        speedRotate = -speedRotate;
        StartCoroutine(ChangeRotate());
    }

    void OnEnable()
    {
        if (Throw)
        {
            //Wand Placement
            if (transform.parent.localScale.x < 0)
            {
                if (wand[0].transform.GetChild(0).localPosition.x > 0)
                {
                    wand[0].transform.GetChild(0).localPosition = new Vector3(-wand[0].transform.GetChild(0).localPosition.x, wand[0].transform.GetChild(0).localPosition.y, wand[0].transform.GetChild(0).localPosition.z);
                }
            }
            else if (transform.parent.localScale.x > 0)
            {
                if (wand[0].transform.GetChild(0).localPosition.x < 0)
                {
                    wand[0].transform.GetChild(0).localPosition = new Vector3(-wand[0].transform.GetChild(0).localPosition.x, wand[0].transform.GetChild(0).localPosition.y, wand[0].transform.GetChild(0).localPosition.z);
                }
            }
        }
        // Skipped on the first enable because Start has not run yet and sets everything up itself.
        if (enab > 0)
        {
            comboDamaged = 1;
            fallspeed = 0;
            bombwait = bombwaitstart;
            // BlowUp makes the body kinematic, so a reused bomb needs it back to dynamic.
            GetComponent<Rigidbody2D>().isKinematic = false;
            if (range != null)
            {
                range.SetActive(false);
            }
            damaged = false;
            dropScript.damaged = false;
            blowing = false;
            exploding = false;
            OnFire = false;
            stunned = false;
            attack = false;
            if (Spiky)
            {
                Kaktus = false;
            }
            anim.SetBool("Falling", false);
            anim.SetBool("Explode", false);
            anim.SetBool("Squish", false);
            anim.enabled = false;
            // Puts the enemy back on its parent's origin, undoing drift from knockbacks.
            transform.localPosition = Vector3.zero;
            health = healthStart;
            healthScript.ResetHearts();
            fall = false;
            dead = false;
            squish = false;
            GetComponent<CircleCollider2D>().enabled = true;
            anim.enabled = true;
            // Deactivating the object stopped every coroutine, so the dash, volley, whisper and
            // rotation loops are started again here.
            if (DashConstant)
            {
                StartCoroutine(dashConstant());
            }
            if (throwConstant || rotate)
            {
                StartCoroutine(StartWhispers());
                for (int i = 0; i < spells.Count; i++)
                {
                    spells[i].SetActive(true);
                    spells[i].transform.position = wand[i].transform.GetChild(0).position;
                }
                if (throwConstant)
                {
                    volley = StartCoroutine(ThrowConstant(timeThrow));
                }
            }
            if (Throw)
            {
                StartCoroutine(StartWhispers());
            }
            if (changeRotate)
            {
                StartCoroutine(ChangeRotate());
            }
        }
        enab++;
    }

    public void Squish()
    {
        StartCoroutine(CoSquish());
    }

    /// <summary>
    /// Attackin and Stunin are stopped by name, as both are started by name.
    /// </summary>
    IEnumerator CoSquish()
    {
        // Attackin leaves attack set when stopped mid-way, so it is cleared by hand here, as at
        // every other place that stops it.
        StopCoroutine("Attackin");
        attack = false;
        StopCoroutine("Stunin");
        squish = true;
        anim.SetBool("Squish", true);
        GetComponent<CircleCollider2D>().enabled = false;
        // Loot for a squish is handled by DropLoot.
        dropScript.DropSquish();
        yield return new WaitForSeconds(0.7f);
        // Parks the parent far out of play: Random.Range with ints excludes the top value, so x
        // falls between 200000 and 999000, with y at -1000.
        transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000f, 0);
        anim.SetBool("Dead", false);
        anim.SetBool("Falling", false);
        anim.SetBool("Stunned", false);
        if (Bomb)
        {
            anim.SetBool("StunnedBomb", false);
        }
        anim.SetBool("Explode", false);
        anim.SetBool("Attack", false);
        anim.SetBool("Squish", false);
        // Bools are cleared first so the Restart trigger returns the animator to its starting
        // state.
        anim.SetTrigger("Restart");
        yield return new WaitForSeconds(0.7f);
        // Deactivated here; the next activation runs the reset in OnEnable.
        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting fall blocks Stun, Attack and the removal part of Death, and makes FixedUpdate damp
    /// the body. audioFalling must hold at least one clip, since an empty list has no index 0.
    /// </summary>
    public void Fall()
    {
        fall = true;
        StopCoroutine("Attackin");
        attack = false;
        StopCoroutine("Stunin");
        DeactivateSpells();
        anim.SetBool("Falling", true);
        PlaySound(audi01, audioFalling[Random.Range(0, audioFalling.Count)], 1, 0.3f);
        if (audioMouthOpen.Count > 0)
        {
            PlaySound(audi02, audioMouthOpen[Random.Range(0, audioMouthOpen.Count)], 1, 0.3f);
        }
        // Falling enemies are removed by FallDeactivate after 3 seconds, not by Death.
        StartCoroutine(FallDeactivate());
        dropScript.DropFall();
    }

    IEnumerator FallDeactivate()
    {
        yield return new WaitForSeconds(3);
        anim.SetBool("Dead", false);
        anim.SetBool("Falling", false);
        anim.SetBool("Stunned", false);
        if (Bomb)
        {
            anim.SetBool("StunnedBomb", false);
        }
        anim.SetBool("Explode", false);
        anim.SetBool("Attack", false);
        anim.SetBool("Squish", false);
        anim.SetTrigger("Restart");
        yield return new WaitForSeconds(0.5f);
        transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored once a bomb's explosion has begun. Every hit stuns, which blocks Attackin and the
    /// volleys until Stun runs Stunin. At zero health or below, a normal enemy starts Death unless
    /// it is being squished, and a bomb starts BlowUp only once, guarded by blowing.
    /// </summary>
    public void Damage(int amount)
    {
        if (!exploding)
        {
            // The flash plays only when its object is active.
            if (flash.gameObject.activeSelf)
            {
                flash.StartCoroutine("Flashing");
            }
            health -= amount;
            stunned = true;
            if (audi01 != null)
            {
                PlaySound(audi01, audioDamaged[Random.Range(0, audioDamaged.Count)], Random.Range(0.7f, 1f), 0.3f);
            }
            if (!Bomb)
            {
                anim.SetBool("Stunned", true);
            }
            else
            {
                anim.SetBool("StunnedBomb", true);
            }
            healthScript.TakingDamage();
            if (health <= 0)
            {
                if (!Bomb)
                {
                    if (!squish)
                    {
                        // Each lethal hit starts another Death. Only the first run to reach the
                        // dead check after its 0.5 s wait removes the enemy.
                        StartCoroutine("Death");
                    }
                }
                else
                {
                    if (!blowing)
                    {
                        StartCoroutine(BlowUp());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plays the death sound, silences the whisper source and hides spells, then disables the
    /// collider after 0.5 s. The removal runs only when the enemy has not fallen, because
    /// FallDeactivate removes falling enemies, and only once, guarded by dead.
    /// </summary>
    IEnumerator Death()
    {
        if (audi01 != null)
        {
            PlaySound(audi01, audioDestroyed[Random.Range(0, audioDestroyed.Count)], Random.Range(0.7f, 1f), 0.23f);
        }
        if (audi03 != null)
        {
            audi03.Pause();
        }
        if (Spiky && Kaktus)
        {
            Kaktus = false;
        }
        DeactivateSpells();
        anim.SetBool("Dead", true);
        yield return new WaitForSeconds(0.5f);
        GetComponent<CircleCollider2D>().enabled = false;
        if (!fall && !dead)
        {
            // Mouth sounds are optional, so an empty list is skipped; audioDisappear must hold at
            // least one clip.
            if (audioMouthOpen.Count > 0)
            {
                PlaySound(audi01, audioMouthOpen[Random.Range(0, audioMouthOpen.Count)], 1, 0.3f);
            }
            PlaySound(audi02, audioDisappear[Random.Range(0, audioDisappear.Count)], 1, 0.2f);
            dead = true;
            StopCoroutine("Attackin");
            attack = false;
            anim.SetBool("Explode", true);
            // Loot for a normal death is handled by DropLoot.
            dropScript.DropDeath();
            yield return new WaitForSeconds(0.7f);
            transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000f, 0);
            anim.SetBool("Dead", false);
            anim.SetBool("Falling", false);
            anim.SetBool("Stunned", false);
            if (Bomb)
            {
                anim.SetBool("StunnedBomb", false);
            }
            anim.SetBool("Explode", false);
            anim.SetBool("Attack", false);
            anim.SetBool("Squish", false);
            anim.SetTrigger("Restart");
            yield return new WaitForSeconds(0.5f);
            transform.parent.gameObject.SetActive(false);
        }
    }

    public void Attack()
    {
        StartCoroutine(CoAttack());
    }

    /// <summary>
    /// Waits one physics step, then starts Attackin only when the object is still active and not
    /// falling. It is started by name so other code can stop it by name.
    /// </summary>
    IEnumerator CoAttack()
    {
        yield return new WaitForFixedUpdate();
        if (gameObject.activeSelf)
        {
            if (!fall)
            {
                StartCoroutine("Attackin");
            }
        }
    }

    /// <summary>
    /// Hides every visible spell copy; enemies without a Spell prefab have none.
    /// </summary>
    void DeactivateSpells()
    {
        if (Spell != null)
        {
            for (int i = 0; i < spells.Count; i++)
            {
                if (spells[i].activeSelf)
                {
                    spells[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs in two independent parts. First, while spiky or damaged, the enemy hurts and pushes
    /// what it touches. Then it reacts to the tag of what it touched, which usually means stopping
    /// its attack and becoming stunned.
    /// </summary>
    void OnCollisionEnter2D(Collision2D coll)
    {
        //Kaktus
        if (Kaktus || damaged)
        {
            if (coll.transform.tag == "Player")
            {
                if (Kaktus)
                {
                    // A missing Object reference compares equal to false, so only enemies without
                    // a projectile prefab shove what they touch.
                    if (projectile == false)
                    {
                        // a is the unit vector from this enemy to the player. Zeroing the velocity
                        // first makes the full 600 force set the rebound, whatever the player's
                        // earlier motion.
                        Vector2 a = coll.transform.position - this.transform.position;
                        a.Normalize();
                        coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(a * 600);
                    }

                    coll.transform.GetComponent<PlayerScript>().Damage(strengh);
                }
            }
            else if (coll.transform.tag == "Enemy")
            {
                if (projectile == false)
                {
                    Vector2 a = coll.transform.position - this.transform.position;
                    a.Normalize();
                    if (Kaktus)
                    {
                        coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(a * 400);
                    }
                    else
                    {
                        coll.transform.GetComponent<Rigidbody2D>().AddForce(a * 50);
                    }
                }
                if (Kaktus)
                {
                    coll.transform.GetComponent<EnemyScript>().Damage(strengh);
                    // A spiky hit adds 1 to the other enemy's loot combo directly, without
                    // starting a damaged chain on it.
                    coll.transform.GetComponent<EnemyScript>().dropScript.combo += 1;
                }
                else
                {
                    coll.transform.GetComponent<EnemyScript>().Damage(1);
                    // Passes the chain on with one more combo. If this enemy carries combo 2, the
                    // enemy it hits gets 3, unless that enemy is already in a chain of its own.
                    coll.transform.GetComponent<EnemyScript>().GetDamaged(comboDamaged + 1);

                }
            }
            else if (coll.transform.tag == "Props")
            {
                if (projectile == false)
                {
                    if (coll.transform.GetComponent<Rigidbody2D>() != null)
                    {
                        Vector2 a = coll.transform.position - this.transform.position;
                        a.Normalize();
                        if (Kaktus)
                        {
                            coll.transform.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
                            coll.transform.GetComponent<Rigidbody2D>().AddForce(a * 400);
                        }
                        else
                        {
                            coll.transform.GetComponent<Rigidbody2D>().AddForce(a * 50);
                        }
                    }
                }
                if (Kaktus)
                {
                    // Props are expected to carry a Cactus component, with its own Damage,
                    // GetDamaged and dropScript.
                    coll.transform.GetComponent<Cactus>().Damage(strengh);
                    coll.transform.GetComponent<Cactus>().dropScript.combo += 1;
                }
                else
                {
                    coll.transform.GetComponent<Cactus>().Damage(1);
                    coll.transform.GetComponent<Cactus>().GetDamaged(comboDamaged + 1);

                }
            }
        }

        //Sword
        if (coll.transform.tag == "Player" && health > 0)
        {
            if (attack)
            {
                PlaySound(audi02, audioAttack[Random.Range(0, audioAttack.Count)], 1, 0.3f);
            }

            if (coll.transform.GetComponent<PlayerScript>().sword)
            {
                StopCoroutine("Attackin");
                // Attacks and volleys are stopped together, and attack is cleared by hand because
                // stopping Attackin leaves it set.
                StopVolley();
                attack = false;
                anim.SetBool("Attack", false);
                attack = false;
                stunned = true;
                anim.SetBool("Stunned", true);
                DeactivateSpells();
                // A Spiky enemy grows its spikes one physics step after a stun, through GetSpiky.
                if (Spiky && !Kaktus)
                {
                    StartCoroutine(GetSpiky());
                }
            }
            else if (!coll.transform.GetComponent<PlayerScript>().sword)
            {
                coll.transform.GetComponent<PlayerScript>().Damage(0);
            }
        }
        else if (coll.transform.tag == "Enemy" && health > 0)
        {
            if (attack)
            {
                PlaySound(audi02, audioAttack[Random.Range(0, audioAttack.Count)], 1, 0.3f);
            }

            // Equal to !Dash || !attack. A Dash enemy in mid-dash bounces off enemies and props
            // without being stunned; every other case is stunned.
            if ((Dash && !attack) || !Dash)
            {
                PlaySound(audi02, bounce, Random.Range(0.7f, 1f), 0.2f);
                StopCoroutine("Attackin");
                StopVolley();
                attack = false;
                anim.SetBool("Attack", false);
                attack = false;
                stunned = true;
                anim.SetBool("Stunned", true);
                DeactivateSpells();
                if (Spiky && !Kaktus)
                {
                    StartCoroutine(GetSpiky());
                }
            }
        }
        else if (coll.transform.tag == "Props" && health > 0)
        {
            if (attack)
            {
                PlaySound(audi02, audioAttack[Random.Range(0, audioAttack.Count)], 1, 0.3f);
            }
            if ((Dash && !attack) || !Dash)
            {
                PlaySound(audi02, bounce, Random.Range(0.7f, 1f), 0.2f);
                StopCoroutine("Attackin");
                StopVolley();
                attack = false;
                anim.SetBool("Attack", false);
                attack = false;
                stunned = true;
                anim.SetBool("Stunned", true);
                DeactivateSpells();
                if (Spiky && !Kaktus)
                {
                    StartCoroutine(GetSpiky());
                }

            }
        }
        else
        {
            // Reached for any other tag, and also for a player, enemy or prop when this enemy has
            // no health left; only the bounce sound plays.
            PlaySound(audi02, bounce, Random.Range(0.7f, 1f), 0.2f);
        }
    }

    /// <summary>
    /// Ends the running volley chain; its wands resume rotating as the chain would have let them.
    /// </summary>
    void StopVolley()
    {
        if (volley != null)
        {
            StopCoroutine(volley);
        }
        // Restores the rotation the volley may have stopped.
        rotate = rotateStart;
    }

    //Throw
    IEnumerator ThrowConstant(float timeBetween)
    {
        // Only on the first activation, the first volley yields once before reading wand
        // positions.
        if (enab == 1)
        {
            yield return new WaitForSeconds(0.0001f);
        }
        for (int i = 0; i < spells.Count; i++)
        {
            hitWand = Physics2D.Raycast(wand[i].transform.GetChild(0).transform.position, wand[i].transform.GetChild(0).transform.position - transform.position, 0.3f, wallLayer);
            if (!hitWand)
            {
                if (rotate)
                {
                    rotate = false;
                }
                anim.SetBool("Attack", true);
                yield return new WaitForSeconds(0.1f);
            }
            Vector3 pos = wand[i].transform.GetChild(0).transform.position;
            if (!stunned && !dead)
            {
                Vector3 diff = pos - transform.position;
                diff.Normalize();
                bool projFound = false;
                for (int a = 0; a < projectileList.transform.childCount; a++)
                {
                    // A blocked wand spends one frame per pool child here and takes no shot.
                    if (hitWand)
                    {
                        yield return null;
                    }
                    else if (projectileList.transform.GetChild(a).name == projectile.name && !projectileList.transform.GetChild(a).gameObject.activeSelf && !projFound)
                    {
                        // Children 0 and 1 of a pooled shot are moved back to its root before the
                        // root moves to the tip. Child 1 carries the Rigidbody2D that later gets
                        // the force.
                        projectileList.transform.GetChild(a).GetChild(1).localPosition = Vector3.zero;
                        projectileList.transform.GetChild(a).GetChild(0).localPosition = Vector3.zero;
                        projectileList.transform.GetChild(a).position = new Vector3(wand[i].transform.GetChild(0).position.x, wand[i].transform.GetChild(0).position.y, 0);
                        projectileList.transform.GetChild(a).gameObject.SetActive(true);
                        proj = projectileList.transform.GetChild(a).gameObject;
                        projFound = true;

                    }
                }
                if (!projFound && !hitWand)
                {
                    proj = Instantiate(projectile, new Vector3(wand[i].transform.GetChild(0).position.x, wand[i].transform.GetChild(0).position.y, 0), Quaternion.identity, projectileList.transform);
                    proj.name = projectile.name;
                }
                projFound = false;

                // Aim is the outward line from the enemy's centre through the wand tip, so shots
                // fly along the wand.
                Vector3 vect = pos - transform.position;
                vect = vect.normalized;
                vect = new Vector3(vect.x + Random.Range(-spread, spread), vect.y + Random.Range(-spread, spread), vect.z);
                vect = vect.normalized;
                float multi = strenghSpeed * 100f;

                // The force is applied after the next physics step.
                yield return new WaitForFixedUpdate();
                if (proj != null && !hitWand)
                {
                    PlaySound(audi01, audioCast, 1, 0.1f);
                    PlaySound(audi02, audioAttack[Random.Range(0, audioAttack.Count)], 1, 0.4f);
                    proj.transform.GetChild(1).GetComponent<Rigidbody2D>().AddForce(new Vector2(vect.x * multi, vect.y * multi));
                }
            }
        }
        // The volley repeats every 0.5 + timeBetween seconds for as long as the enemy is alive and not
        // stunned. A stun ends the chain, and Stunin starts it again.
        yield return new WaitForSeconds(0.5f);
        if (health > 0)
        {
            // Rotation resumes only for enemies that started out rotating.
            if (!rotate && rotateStart)
            {
                rotate = true;
            }
            anim.SetBool("Attack", false);
            yield return new WaitForSeconds(timeBetween);
            if (!stunned)
            {
                volley = StartCoroutine(ThrowConstant(timeBetween));
            }
        }
    }

    /// <summary>
    /// Spikes turn on one physics step later, and only if the enemy is still alive.
    /// </summary>
    IEnumerator GetSpiky()
    {
        yield return new WaitForFixedUpdate();
        if (health > 0)
        {
            Kaktus = true;
        }
    }
    //DashConstant
    IEnumerator dashConstant()
    {
        if (stunned && !Spiky)
        {
            yield return new WaitForSeconds(0.3f);
            Stun();
        }
        else if (stunned && Spiky)
        {
            yield return new WaitForSeconds(spikyTime);
            Stun();
            PlaySound(audi01, audioDeSpike, 1, 0.2f);
        }
        else
        {
            if (health > 0 && !fall && !stunned)
            {
                direction = -direction;
                anim.SetBool("Attack", true);
                yield return new WaitForSeconds(0.1f);
                PlaySound(audi01, audioDash[Random.Range(0, audioDash.Count)], Random.Range(0.7f, 1f), 0.2f);
                Vector3 vect = direction;
                vect = new Vector3(vect.x + Random.Range(-spread, spread), vect.y + Random.Range(-spread, spread), vect.z);
                vect = vect.normalized;
                float multi = strenghSpeed * 100f;
                rb2d.AddForce(new Vector2(vect.x * multi, vect.y * multi));
                yield return new WaitForSeconds(0.5f);
                // The wait ends as soon as either axis slows to 0.1 or less. A velocity of (5,
                // 0.05) ends it.
                while (Mathf.Abs(rb2d.velocity.x) > 0.1f && Mathf.Abs(rb2d.velocity.y) > 0.1f)
                {
                    yield return null;
                }
                anim.SetBool("Attack", false);
                // A stun during the dash skips the pause, so the next run takes the stunned branch
                // at once.
                if (!stunned)
                {
                    yield return new WaitForSeconds(Random.Range(TimeBetweenMin, TimeBetweenMax));
                }
                StartCoroutine(dashConstant());
            }
        }
    }

    void FixedUpdate()
    {
        //Spells

        if (rotate)
        {
            
            // Each spell is placed at its tip's position from before this step's rotation. spells
            // must hold at least as many entries as wand.
            for (int i = 0; i < wand.Length; i++)
            {
                spells[i].transform.position = wand[i].transform.GetChild(0).position;
                wand[i].transform.Rotate(new Vector3(0, 0, speedRotate));
            }
        }

        // Caps speed: any axis faster than 30 loses half its value each step, so 40 becomes 20.
        if (Mathf.Abs(rb2d.velocity.y) > 30)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x, rb2d.velocity.y - rb2d.velocity.y / 2);
        }

        if (Mathf.Abs(rb2d.velocity.x) > 30)
        {
            rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y);
        }

        if (fall)
        {
            // While falling, velocity is damped and fallspeed builds a growing downward pull of -0.1 per
            // step. After 10 steps the pull is -1 per step.
            if (Mathf.Abs(rb2d.velocity.x) > 7 || rb2d.velocity.y > 3)
            {
                rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 2, rb2d.velocity.y - rb2d.velocity.y / 2 + fallspeed);
                fallspeed -= 0.1f;
            }
            else
            {
                rb2d.velocity = new Vector2(rb2d.velocity.x - rb2d.velocity.x / 10, rb2d.velocity.y - rb2d.velocity.y / 10 + fallspeed);
                fallspeed -= 0.1f;
            }
        }
    }

    /// <summary>
    /// Entry point for recovery. It does nothing while falling, while inactive (an inactive object
    /// cannot start coroutines) or at zero health. Stunin is started by name so collisions and
    /// deaths can stop it by name.
    /// </summary>
    public void Stun()
    {
        if (!fall)
        {
            if (gameObject.activeSelf)
            {
                if (health > 0)
                {
                    StartCoroutine("Stunin");
                }
            }
        }
    }

    /// <summary>
    /// Waits until either axis slows to 0.1 or less. If the enemy is then still stunned, alive and
    /// not falling, it drops spikes and fire and clears the stun. It then shows the spells of
    /// constant throwers and rotators again, after 0.2 s for rotators that don't fire constantly.
    /// Finally it restarts the dash loop after 1 s and the volley chain after timeThrow.
    /// </summary>
    IEnumerator Stunin()
    {
        yield return new WaitForFixedUpdate();
        while (Mathf.Abs(rb2d.velocity.x) > 0.1f && Mathf.Abs(rb2d.velocity.y) > 0.1f)
        {
            yield return null;
        }
        if (stunned && !fall)
        {
            if (health > 0)
            {
                if (Kaktus && Spiky)
                {
                    Kaktus = false;
                }
                OnFire = false;
                stunned = false;
                anim.SetBool("Stunned", false);
                if (Spell != null)
                {
                    if (throwConstant || rotate)
                    {
                        if (!throwConstant)
                        {
                            yield return new WaitForSeconds(0.2f);
                        }


                        if (!stunned)
                        {
                            for (int i = 0; i < wand.Length; i++)
                            {
                                spells[i].SetActive(true);
                            }
                        }

                    }
                }
                if (DashConstant)
                {
                    yield return new WaitForSeconds(1f);
                    StartCoroutine(dashConstant());
                }
                if (throwConstant)
                {
                    yield return new WaitForSeconds(timeThrow);
                    volley = StartCoroutine(ThrowConstant(timeThrow));
                }
            }
        }
    }

    /// <summary>
    /// Makes a single attack, and only when the enemy is neither stunned nor already attacking.
    /// attack is cleared at the end, or by whoever stops this coroutine.
    /// </summary>
    IEnumerator Attackin()
    {
        if (!stunned)
        {
            if (!attack)
            {
                if (Dash)
                {
                    yield return new WaitForSeconds(Random.Range(timeMin, timeMax));
                    // Casts up to 10 units toward the player on playerLayer. Any hit marks the
                    // attack, but only a collider tagged Player starts the dash.
                    hit = Physics2D.Raycast(transform.position, PlayerScript._PlayerInstance.transform.position - transform.position, 10, playerLayer);
                    if (hit.collider != null && !attack)
                    {
                        attack = true;
                        if (hit.collider.tag == "Player" && health > 0 && !fall)
                        {
                            anim.SetBool("Attack", true);
                            Vector3 vect = PlayerScript._PlayerInstance.transform.position - transform.position;
                            vect = vect.normalized;
                            vect = new Vector3(vect.x + Random.Range(-spread, spread), vect.y + Random.Range(-spread, spread), vect.z);
                            vect = vect.normalized;
                            float multi = strenghSpeed * 100f;
                            PlaySound(audi02, audioDash[Random.Range(0, audioDash.Count)], 1, 0.2f);
                            rb2d.AddForce(new Vector2(vect.x * multi, vect.y * multi));
                            yield return new WaitForSeconds(0.3f);
                            // Waits until either axis slows to 0.05 or less.
                            while (Mathf.Abs(rb2d.velocity.x) > 0.05f && Mathf.Abs(rb2d.velocity.y) > 0.05f)
                            {
                                yield return null;
                            }
                        }
                    }
                    anim.SetBool("Attack", false);
                }
                else if (Throw)
                {
                    // A thrower only looks 6 units toward the player.
                    hit = Physics2D.Raycast(transform.position, PlayerScript._PlayerInstance.transform.position - transform.position, 6, playerLayer);
                    if (hit)
                    {
                        if (hit.collider.tag == "Player")
                        {
                            anim.SetBool("Attack", true);
                        }
                        if (!stunned && hit.collider.tag == "Player" && !attack)
                        {
                            attack = true;
                            PlaySound(audi01, audioCast, 1, 0.2f);
                            PlaySound(audi02, audioAttack[Random.Range(0, audioAttack.Count)], 1, 0.2f);
                            Vector3 pos = PlayerScript._PlayerInstance.transform.position;
                            Vector3 vect = pos - transform.position;
                            vect = vect.normalized;
                            vect = new Vector3(vect.x + Random.Range(-spread, spread), vect.y + Random.Range(-spread, spread), vect.z);
                            vect = vect.normalized;
                            float multi = strenghSpeed * 100f;
                            Vector3 diff = pos - transform.position;
                            diff.Normalize();
                            // Angle of the aim in degrees, for example 90 for a player straight
                            // above, so wand[0] points at the player.
                            float rot_z = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
                            wand[0].transform.rotation = Quaternion.Euler(0f, 0f, rot_z);
                            spells[0].SetActive(true);
                            spells[0].transform.position = wand[0].transform.GetChild(0).position;
                            yield return new WaitForSeconds(0.15f);
                            bool projFound = false;
                            for (int i = 0; i < projectileList.transform.childCount; i++)
                            {
                                if (projectileList.transform.GetChild(i).name == projectile.name && !projectileList.transform.GetChild(i).gameObject.activeSelf && !projFound)
                                {
                                    projectileList.transform.GetChild(i).GetChild(1).localPosition = Vector3.zero;
                                    projectileList.transform.GetChild(i).GetChild(0).localPosition = Vector3.zero;
                                    projectileList.transform.GetChild(i).position = new Vector3(wand[0].transform.GetChild(0).position.x, wand[0].transform.GetChild(0).position.y, 0);
                                    projectileList.transform.GetChild(i).gameObject.SetActive(true);
                                    proj = projectileList.transform.GetChild(i).gameObject;
                                    projFound = true;

                                }
                            }
                            if (!projFound)
                            {
                                proj = Instantiate(projectile, wand[0].transform.GetChild(0).position, Quaternion.identity, projectileList.transform);
                                proj.transform.position = new Vector3(wand[0].transform.GetChild(0).position.x, wand[0].transform.GetChild(0).position.y, 0);
                                proj.name = projectile.name;
                            }

                            // Unlike ThrowConstant, the force is applied at once, on the same
                            // frame the shot is placed.
                            proj.transform.GetChild(1).GetComponent<Rigidbody2D>().AddForce(new Vector2(vect.x * multi, vect.y * multi));
                        }

                        // The spell stays visible for half a second after the cast before it is
                        // hidden.
                        yield return new WaitForSeconds(0.5f);

                        if (spells[0].activeSelf)
                        {
                            spells[0].SetActive(false);
                        }
                        if (health > 0)
                        {
                            anim.SetBool("Attack", false);
                        }
                    }
                }
                attack = false;
            }
        }
    }

    //Bomb
    IEnumerator BlowUp()
    {
        range.SetActive(true);
        PlaySound(audi03, audioExplode, 1, 0.3f);
        blowing = true;
        yield return new WaitForSeconds(bombwait);
        GetComponent<CircleCollider2D>().enabled = false;
        GetComponent<Rigidbody2D>().isKinematic = true;
        exploding = true;
        anim.SetTrigger("Explode");
        yield return new WaitForSeconds(0.2f);
        cam.GetComponent<CamFollow>().StartScreenShake(0.2f, 0.2f);
        iOSHapticFeedback.Instance.Trigger(iOSHapticFeedback.iOSFeedbackType.ImpactHeavy);
        if (!fall)
        {
            Enemies = GameObject.FindGameObjectsWithTag("Enemy");
            Props = GameObject.FindGameObjectsWithTag("Props");
            // Distance is measured in 2D, so z differences are ignored.
            if (Vector2.Distance(transform.position, PlayerScript._PlayerInstance.transform.position) < 1.7f)
            {
                Vector2 a = PlayerScript._PlayerInstance.transform.position - transform.position;
                a.Normalize();
                PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                PlayerScript._PlayerInstance.transform.GetComponent<Rigidbody2D>().AddForce(a * 1000);
                PlayerScript._PlayerInstance.transform.GetComponent<PlayerScript>().Damage(strengh);
            }
            for (int i = 0; i < Enemies.Length; i++)
            {
                if (Vector2.Distance(transform.position, Enemies[i].transform.position) < 1.7f)
                {
                    Vector2 a = Enemies[i].transform.position - transform.position;
                    a.Normalize();
                    Enemies[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    Enemies[i].transform.GetComponent<Rigidbody2D>().AddForce(a * 1000);
                    Enemies[i].transform.GetComponent<EnemyScript>().Damage(strengh);
                    // Enemies caught in the blast start a damage chain one combo higher than the
                    // bomb's.
                    Enemies[i].transform.GetComponent<EnemyScript>().GetDamaged(comboDamaged + 1);
                }
            }
            for (int i = 0; i < Props.Length; i++)
            {
                if (Vector2.Distance(transform.position, Props[i].transform.position) < 1.7f)
                {
                    Vector2 a = Props[i].transform.position - transform.position;
                    a.Normalize();
                    if (Props[i].transform.GetComponent<Rigidbody2D>() != null)
                    {
                        Props[i].transform.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                        Props[i].transform.GetComponent<Rigidbody2D>().AddForce(a * 1000);
                    }
                    // Every Props-tagged object in range must carry a Cactus component.
                    Props[i].transform.GetComponent<Cactus>().Damage(strengh);
                    Props[i].transform.GetComponent<Cactus>().GetDamaged(comboDamaged + 1);
                }
            }
            yield return new WaitForSeconds(1f);
            transform.parent.position = new Vector3(1000 * Random.Range(200, 1000), -1000f, 0);
            anim.SetBool("Dead", false);
            anim.SetBool("Falling", false);
            anim.SetBool("Stunned", false);
            if (Bomb)
            {
                anim.SetBool("StunnedBomb", false);
            }
            anim.SetBool("Explode", false);
            anim.SetBool("Attack", false);
            anim.SetBool("Squish", false);
            anim.SetTrigger("Restart");
            // The body is made dynamic again before the parent deactivates, matching the reset in
            // OnEnable.
            GetComponent<Rigidbody2D>().isKinematic = false;
            yield return new WaitForSeconds(0.5f);
            range.SetActive(false);
            transform.parent.gameObject.SetActive(false);
        }
    }
}
